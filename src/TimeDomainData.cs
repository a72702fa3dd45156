/*
 * Holds one time-domain capture: a time axis plus analog and counter channel arrays, stored as
 * passed in.
 */
namespace HighSpeedDataAnalyzer
{
    class TimeDomainData
    {
       public double[] time;
       public double[][] analogChannels;
       public double[][] counterChannels;

        public TimeDomainData (double[] time, double[][] analogChannels, double[][] counterChannels)
        {
            this.time = time;
            this.analogChannels = analogChannels;
            this.counterChannels = counterChannels;
        }


    }
}
