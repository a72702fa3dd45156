/*
 * Keeps one CylinderData per firing order and builds per-firing-order averages across cycles.
 * addCylinder stores an entry at the index given by its firing order. sumCylinderData then adds
 * later cycles' scalar results and curves into that stored entry. averageSumData divides those
 * totals by a cycle count and returns a new CylinderData. Shared analog channels live in separate
 * buffers of 1440 samples each, and only the two-argument constructor allocates them.
 */
using System;
using System.Linq;

namespace HighSpeedDataAnalyzer
{
    /// <summary>
    /// Store all the analysis results for each cylinder in single 720 cycle 
    /// </summary>
    class CycleData
    {
        /// <summary>
        /// Indexed by firing order; each slot stays null until addCylinder fills it.
        /// </summary>
        CylinderData[] cylinderDataArray;
        private double[][] sharedAnalogArray;


        /// <summary>
        /// This constructor leaves sharedAnalogArray null, so on objects built this way
        /// addSharedAnalog would throw and GetSharedAnalog returns null.
        /// </summary>
        public CycleData(int numOfCylinder)
        {
            cylinderDataArray = new CylinderData[numOfCylinder];
        }
       
        public CycleData(int numOfCylinder, int numOfSharedAnalogs)
        {
            cylinderDataArray = new CylinderData[numOfCylinder];
            sharedAnalogArray = new double[numOfSharedAnalogs][];
            for (int i = 0; i < numOfSharedAnalogs; i++)
            {
                sharedAnalogArray[i] = new double[1440];
            }            
        }

        public void addCylinder(CylinderData cylinder)
        {
            // firingOrder must be below numOfCylinder. Any entry already at that index is
            // replaced.
            cylinderDataArray[cylinder.firingOrder] = cylinder;
        }

        public void addSharedAnalog(double[][] array, int numOfCh)
        {
            // Copies exactly 1440 values per channel into buffers owned by this object. Each
            // source array needs at least 1440 elements, numOfCh may not exceed the number of
            // buffers, and later changes to the source do not reach the stored data.
            for (int ch = 0; ch < numOfCh; ch++)
            {
                Array.Copy(array[ch], sharedAnalogArray[ch], 1440);
            }
        }

        public CylinderData[] getCylinders()
        {
            // Returns the internal array itself, so changes made by the caller change this
            // object's contents.
            return cylinderDataArray;
        }

        public double[][] GetSharedAnalog()
        {
            return sharedAnalogArray;
        }

        public CylinderData getCurrentCylinder(uint firingOrder)
        {
            return cylinderDataArray[firingOrder];
        }


        /// <summary>
        /// addCylinder must already have stored an entry for this firing order, otherwise
        /// oldCylinder is null. oldCylinder and the array slot are the same object, so each scalar
        /// is added in place into its AnalysisResult. The four curve arrays are replaced by newly
        /// built sums, while the crank angle arrays keep their first-cycle values.
        /// </summary>
        public void sumCylinderData(CylinderData newCylinder)
        {
            uint curFiringOrder = newCylinder.firingOrder;

            CylinderData oldCylinder = cylinderDataArray[curFiringOrder];
            AnalysisResult oldAnalysisResult = oldCylinder.analysisResult;

            AnalysisResult newAnalysisResult = newCylinder.analysisResult;

            cylinderDataArray[curFiringOrder].analysisResult.engineSpeed = 
                oldAnalysisResult.engineSpeed + newAnalysisResult.engineSpeed;

            cylinderDataArray[curFiringOrder].analysisResult.pressureShift = 
                oldAnalysisResult.pressureShift + newAnalysisResult.pressureShift;

            cylinderDataArray[curFiringOrder].analysisResult.pressureManifold = 
                oldAnalysisResult.pressureManifold + newAnalysisResult.pressureManifold;

            cylinderDataArray[curFiringOrder].analysisResult.maxPressure = 
                oldAnalysisResult.maxPressure + newAnalysisResult.maxPressure;

            cylinderDataArray[curFiringOrder].analysisResult.maxPressureAngle = 
                oldAnalysisResult.maxPressureAngle + newAnalysisResult.maxPressureAngle;

            cylinderDataArray[curFiringOrder].analysisResult.maxPressureRiseRate = 
                oldAnalysisResult.maxPressureRiseRate + newAnalysisResult.maxPressureRiseRate;

            cylinderDataArray[curFiringOrder].analysisResult.heatRelease50 = 
                oldAnalysisResult.heatRelease50 + newAnalysisResult.heatRelease50;

            cylinderDataArray[curFiringOrder].analysisResult.crankAngle50 = 
                oldAnalysisResult.crankAngle50 + newAnalysisResult.crankAngle50;

            cylinderDataArray[curFiringOrder].analysisResult.grossImep = 
                oldAnalysisResult.grossImep + newAnalysisResult.grossImep;

            cylinderDataArray[curFiringOrder].analysisResult.netImep = 
                oldAnalysisResult.netImep + newAnalysisResult.netImep;

            cylinderDataArray[curFiringOrder].analysisResult.pumpingLoss = 
                oldAnalysisResult.pumpingLoss + newAnalysisResult.pumpingLoss;

            cylinderDataArray[curFiringOrder].analysisResult.maxRingingIntensity = 
                oldAnalysisResult.maxRingingIntensity + newAnalysisResult.maxRingingIntensity;

            cylinderDataArray[curFiringOrder].pressureArray = 
                sumTwoArray(oldCylinder.pressureArray, newCylinder.pressureArray);

            cylinderDataArray[curFiringOrder].heatReleaseRateArray = 
                sumTwoArray(oldCylinder.heatReleaseRateArray, newCylinder.heatReleaseRateArray);

            cylinderDataArray[curFiringOrder].pressureRiseRateArray = 
                sumTwoArray(oldCylinder.pressureRiseRateArray, newCylinder.pressureRiseRateArray);

            cylinderDataArray[curFiringOrder].ringingIntensityArray = 
                sumTwoArray(oldCylinder.ringingIntensityArray, newCylinder.ringingIntensityArray);

        }

        private double[] sumTwoArray(double[] arrayA, double[] arrayB)
        {
            // Zip pairs elements by index and stops at the shorter input, so the result has the
            // length of the shorter array.
            return arrayA.Zip(arrayB, (first, second) => first + second).ToArray();
        }

    
        /// <summary>
        /// For example, a maxPressure total of 60 + 62 + 64 = 186 over three cycles gives 186 / 3 =
        /// 62. numberOfCycles must be at least 1, because dividing these doubles by zero yields
        /// Infinity or NaN. The stored totals are left unchanged.
        /// </summary>
        public CylinderData averageSumData(uint fo, uint numberOfCycles)
        {
            double numCycles = numberOfCycles;
       

            CylinderData oldCylinder = cylinderDataArray[fo];          

            AnalysisResult savedResult = oldCylinder.analysisResult;

            AnalysisResult newAnalysisResult = new AnalysisResult();

            newAnalysisResult.engineSpeed = savedResult.engineSpeed / numCycles;
                
            newAnalysisResult.pressureShift = savedResult.pressureShift / numCycles;

            newAnalysisResult.pressureManifold = savedResult.pressureManifold / numCycles;

            newAnalysisResult.maxPressure = savedResult.maxPressure / numCycles;

            newAnalysisResult.maxPressureAngle = savedResult.maxPressureAngle / numCycles;

            newAnalysisResult.maxPressureRiseRate = savedResult.maxPressureRiseRate / numCycles;

            newAnalysisResult.heatRelease50 = savedResult.heatRelease50 / numCycles;

            newAnalysisResult.crankAngle50 = savedResult.crankAngle50 / numCycles;

            newAnalysisResult.grossImep = savedResult.grossImep / numCycles;

            newAnalysisResult.netImep = savedResult.netImep / numCycles;

            newAnalysisResult.pumpingLoss = savedResult.pumpingLoss / numCycles;

            newAnalysisResult.maxRingingIntensity = savedResult.maxRingingIntensity / numCycles;

            // The crank angle arrays are passed on by reference, so the averaged result shares
            // them with the stored entry.
            double[] crankAngle = oldCylinder.crankAngleArray;

            double[] crankAngle180 = oldCylinder.crankAngleArray180;

            // The division assigns only to the lambda's parameter, so the stored summed array
            // keeps its totals and a new array holds the averages.
            double[] pressureArray = oldCylinder.pressureArray.Select(x => (x /= numCycles)).ToArray<double>();

            double[] heatReleaseRateArray = oldCylinder.heatReleaseRateArray.Select(x => (x /= numCycles)).ToArray<double>();

            double[] pressureRiseRateArray = oldCylinder.pressureRiseRateArray.Select(x => (x /= numCycles)).ToArray<double>();

            double[] ringingIntensityArray = oldCylinder.ringingIntensityArray.Select(x => (x /= numCycles)).ToArray<double>();

            // The averaged result gets a cycle number of 0.
            return new CylinderData(0, fo, newAnalysisResult,  
                crankAngle, pressureArray, crankAngle180,  heatReleaseRateArray, 
                pressureRiseRateArray, ringingIntensityArray);

        }

    }
}
