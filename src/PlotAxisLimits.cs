/*
 * Pairs a plot's index with its axis limits, stored as xMin, xMax, yMin, yMax as plt.Axis()
 * returns them.
 */
namespace HighSpeedDataAnalyzer
{
    public class PlotAxisLimits
    {
        public int plotIndex;
        public double[] limits;

        public PlotAxisLimits(int plotIndex, double[] limits)
        {
            this.plotIndex = plotIndex;
            this.limits = limits;
        }
    }
}
