/*
 * Keeps one channel's voltage at the trigger, maximum, minimum and average, and returns any of
 * them by a numeric index.
 */
namespace HighSpeedDataAnalyzer
{
    class TimeDomainStats
    {
        public int channelNumber;
        public double voltAtTrigger, voltMax, voltMin, voltAve;

        public TimeDomainStats(int channelNumber, double voltAtTrigger, double voltMax, double voltMin, double voltMean)
        {
            this.channelNumber = channelNumber;
            this.voltAtTrigger = voltAtTrigger;
            this.voltMax = voltMax;
            this.voltMin = voltMin;
            // The constructor's voltMean argument is stored as voltAve.
            this.voltAve = voltMean;
        }

        /// <summary>
        /// Index 0 is the trigger voltage, 1 the maximum, 2 the minimum and 3 the average; any
        /// other index gives 0.0.
        /// </summary>
        public double GetStats(int index)
        {
            double ret;
            switch(index)
            {
                case 0:
                    {
                        ret = voltAtTrigger;
                        break;
                    }
                case 1:
                    {
                        ret = voltMax;
                        break;
                    }
                case 2:
                    {
                        ret = voltMin;
                        break;
                    }
                case 3:
                    {
                        ret = voltAve;
                        break;
                    }
                default:
                    {
                        ret = 0.0;
                        break;
                    }
            }

            return ret;
        }
    }
}
