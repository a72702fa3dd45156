/*
 * Holds the scalar results for one firing order, plus valve duration and shift values. CycleData
 * adds these up over cycles and averages them per firing order, and CrankDomainDGV shows each one
 * as a row. AnalysisResultArray is a column-wise counterpart that keeps one array per result.
 */
namespace HighSpeedDataAnalyzer
{
    class AnalysisResult
    {
        public uint firingOrder;
        public double engineSpeed;
        public double crankAngle50;
        public double grossImep;
        public double netImep;
        public double pumpingLoss;
        public double maxPressure;
        public double maxPressureAngle;
        public double maxPressureRiseRate;
        public double heatRelease50;
        public double pressureShift;
        public double pressureManifold;
        public double maxRingingIntensity;

        public double intakeValveDuration;
        public double intakeValveShift;
        public double exhaustValveDuration;
        public double exhaustValveShift;

        public AnalysisResult() { }

    }

    /// <summary>
    /// All ten arrays get length arraySize and share one index, so entry i of each array belongs to
    /// the same sample. The class leaves out firing order, pressure shift, manifold pressure and
    /// the valve values.
    /// </summary>
    class AnalysisResultArray
    {
        public double[] engineSpeed;
        public double[] crankAngle50;
        public double[] grossImep;
        public double[] netImep;
        public double[] pumpingLoss;
        public double[] maxPressure;
        public double[] maxPressureAngle;
        public double[] maxPressureRiseRate;
        public double[] heatRelease50;
        public double[] maxRingingIntensity;

        public AnalysisResultArray(int arraySize)
        {
            engineSpeed = new double[arraySize];
            crankAngle50 = new double[arraySize];
            grossImep = new double[arraySize];
            netImep = new double[arraySize];
            pumpingLoss = new double[arraySize];
            maxPressure = new double[arraySize];
            maxPressureAngle = new double[arraySize];
            maxPressureRiseRate = new double[arraySize];
            heatRelease50 = new double[arraySize];
            maxRingingIntensity = new double[arraySize];
        }
    }
}
