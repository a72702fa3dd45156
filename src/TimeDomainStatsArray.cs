/*
 * Keeps one TimeDomainStats per channel, indexed by channel number.
 */
namespace HighSpeedDataAnalyzer
{
    class TimeDomainStatsArray
    {
        TimeDomainStats[] timeDomainStatsArray;
        public TimeDomainStatsArray(int numOfChannels)
        {
            timeDomainStatsArray = new TimeDomainStats[numOfChannels];
        }

        public void updateChannelStats(TimeDomainStats channelStats)
        {
            // Replaces any earlier entry for the same channel; a channel number outside the array
            // throws IndexOutOfRangeException.
            timeDomainStatsArray[channelStats.channelNumber] = channelStats;
        }

        public TimeDomainStats[] GetTimeDomainStatsArray()
        {
            // Slots never updated are null.
            return timeDomainStatsArray;
        }
    }
}
