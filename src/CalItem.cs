/*
 * Holds one calibration entry keyed by calIndex. The three-argument constructor sets only name and
 * value. The six-argument one also records sensorType, assignedFO and offset, and stores the gain
 * in value.
 */
namespace HighSpeedDataAnalyzer
{
    class CalItem
    {
        public int calIndex;
        public string name;
        public double value;
        public double offset;
        public string sensorType;
        public int assignedFO;

        public CalItem(int calIndex, string name, double value)
        {
            this.calIndex = calIndex;
            this.name = name;
            this.value = value;
        }

        public CalItem(int calIndex, string chName, string sensorType, int assignedFO, double gain, double offset)
        {
            this.calIndex = calIndex;
            this.name = chName;
            this.sensorType = sensorType;
            this.assignedFO = assignedFO;
            this.value = gain;
            this.offset = offset;
        }
    }
}
