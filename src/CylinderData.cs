/*
 * Bundles one firing order's data for one cycle: its scalar AnalysisResult, two crank angle
 * arrays, and the pressure, heat release rate, pressure rise rate and ringing intensity arrays.
 * All fields are public, and CycleData reads and rewrites them.
 */
namespace HighSpeedDataAnalyzer
{
    class CylinderData
    {
        public uint cycleNumber;
        public uint firingOrder;
        public AnalysisResult analysisResult = null;

        public double[] crankAngleArray;
        public double[] pressureArray;
        public double[] crankAngleArray180;
        public double[] heatReleaseRateArray;
        public double[] pressureRiseRateArray;
        public double[] ringingIntensityArray;

        /// <summary>
        /// Keeps every argument by reference without copying. CycleData.sumCylinderData later adds
        /// into the stored AnalysisResult in place, so a caller holding that object sees the
        /// running totals.
        /// </summary>
        public CylinderData(uint cycleNumber, uint firingOrder, AnalysisResult analysisResult,
            double[] crankAngleArray, double[] pressureArray, double[] crankAngleArray180,
            double[] heatReleaseRateArray, double[] pressureRiseRateArray, double[] ringingIntensityArray)
        {
            this.cycleNumber = cycleNumber;
            this.firingOrder = firingOrder;
            this.analysisResult = analysisResult;
            this.crankAngleArray = crankAngleArray;
            this.pressureArray = pressureArray;
            this.crankAngleArray180 = crankAngleArray180;
            this.heatReleaseRateArray = heatReleaseRateArray;
            this.pressureRiseRateArray = pressureRiseRateArray;
            this.ringingIntensityArray = ringingIntensityArray;
        }
    }
}
