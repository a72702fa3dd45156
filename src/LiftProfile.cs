/*
 * Loads valve lift and piston profiles from embedded CSV resources and rescales the valve timing
 * to a requested duration and shift. The constructor reads each resource into an array and builds
 * a fixed piston angle axis. It then finds, for each valve, the first and last angles whose lift
 * lies inside a fixed window, plus a pivot sample, and stores negated copies of the lift curves
 * for plotting. getActualProfileAngles stretches the angles around that pivot by the ratio of
 * requested to reference duration, and GetProfilePairs hands back angle and lift arrays by number.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace HighSpeedDataAnalyzer
{
    class LiftProfile
    {
        public double[] intakeProfileAngles;
        public double[] intakeValveProfile;
        public double[] intakeValveProfileInverted;
        /// <summary>
        /// Number of values read, which equals the length of the matching profile array.
        /// </summary>
        public int intakeProfileSize;

        public double[] exhaustProfileAngles;
        public double[] exhaustValveProfile;
        public double[] exhaustValveProfileInverted;
        public int exhaustProfileSize;

        public double[] pistonAngles;
        public double[] pistonProfile;

        public double[] cylinderVolume;

        /// <summary>
        /// Only samples with lift strictly between these bounds count when finding the reference
        /// angles; the bounds themselves are excluded.
        /// </summary>
        const double liftLowerBound = 0.9;
        const double liftUpperBound = 1.0;
        double intakeValveOpenRef;
        double intakeValveCloseRef;
        /// <summary>
        /// Index of the qualifying intake sample with the smallest angle; intake angles are
        /// stretched around it.
        /// </summary>
        int intakeValveOpenPivotIndex;

        double exhaustValveOpenRef;
        double exhaustValveCloseRef;
        /// <summary>
        /// Index of the qualifying exhaust sample with the largest angle; exhaust angles are
        /// stretched around it.
        /// </summary>
        int exhaustValveClosePivotIndex;

        public LiftProfile()
        {
            (intakeValveProfile, intakeProfileSize) = readCsvFile("intake_lift_profile");
            (intakeProfileAngles, _) = readCsvFile("intake_lift_angles");
            (exhaustValveProfile, exhaustProfileSize) = readCsvFile("exhaust_lift_profile");
            (exhaustProfileAngles, _) = readCsvFile("exhaust_lift_angles");
            (pistonProfile, _) = readCsvFile("piston_profile");

            // 1440 steps of 0.5 starting at -360 give angles from -360.0 to 719.5.
            pistonAngles = new double[1440];
            double cur = -360.0;
            for (int i = 0; i < 1440; i++)
            {
                pistonAngles[i] = cur;
                cur += 0.5;
            }

            (cylinderVolume, _) = readCsvFile("cylinder_volume");

            (intakeValveOpenRef, intakeValveCloseRef, intakeValveOpenPivotIndex) = findReferenceAnglesAndPivotIndex(intakeProfileAngles, intakeValveProfile, intakeProfileSize, true);
            (exhaustValveOpenRef, exhaustValveCloseRef, exhaustValveClosePivotIndex) = findReferenceAnglesAndPivotIndex(exhaustProfileAngles, exhaustValveProfile, exhaustProfileSize, false);

            // Have to create a new array from Select since lambda expressions are lazy-evaluated
            intakeValveProfileInverted = intakeValveProfile.Select(d => d * -1).ToArray();
            exhaustValveProfileInverted = exhaustValveProfile.Select(d => d * -1).ToArray();
            // pistonProfile is replaced by its negated values, so GetProfilePairs returns the
            // piston curve negated, like the valve curves.
            pistonProfile = pistonProfile.Select(d => d * -1).ToArray();
            
        }

        (double[], int) readCsvFile(string fileName)
        {
            // Room for at most 1440 values; a resource with more lines throws
            // IndexOutOfRangeException.
            double[] arr = new double[1440];
            int size = 0;

            // If no resource has this name, GetManifestResourceStream returns null and the
            // StreamReader constructor throws ArgumentNullException.
            string resourceName = "ECHO.valve_profile." + fileName + ".csv";
            
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // One number per line, with a decimal point whatever the culture; a blank or
                    // non-numeric line throws FormatException.
                    arr[size] = Double.Parse(line, CultureInfo.InvariantCulture);
                    size++;
                }
            }

            // Trims the array to the values actually read, so its length equals size.
            arr = arr.Take(size).ToArray();

            return (arr, size);
        }

        (double, double, int) findReferenceAnglesAndPivotIndex(double[] profileAngle, double[] profileLift, int profileSize, Boolean isIntake)
        {
            // Start values placed so that the first qualifying sample with an angle between -1000
            // and 1000 replaces both.
            double refOpening = 1000;
            double refClosing = -1000;

            int idx = 0;

            // Samples outside the window are skipped, so the references and the pivot always come
            // from qualifying samples; if none qualifies, the references stay at their start
            // values and the pivot stays 0.
            for (int i = 0; i < profileSize; i++)
            {
                double tmpAngle;
                if (profileLift[i] > liftLowerBound && profileLift[i] < liftUpperBound)
                {
                    tmpAngle = profileAngle[i];
                }
                else
                {
                    continue;
                }
                // Strict comparisons keep the first sample on ties, for both the smallest and the
                // largest angle.
                if (tmpAngle < refOpening)
                {
                    refOpening = tmpAngle;
                    if (isIntake)
                    {
                        idx = i;
                    }
                }
                if (tmpAngle > refClosing)
                {
                    refClosing = tmpAngle;
                    if (!isIntake)
                    {
                        idx = i;
                    }
                }
            }

            // Example: lifts 0.5, 0.95, 0.98, 0.92, 0.3 at angles 10 to 50 give opening 20 and
            // closing 40, with pivot 1 for intake and 3 for exhaust.
            return (refOpening, refClosing, idx);
        }

        
        
        /// <summary>
        /// Returns the stretched and shifted intake and exhaust angle arrays, then the shifted
        /// intake pivot angle and the shifted exhaust pivot angle. The lift values stay the same,
        /// so each returned angle array pairs with the original lift array.
        /// </summary>
        public (double[], double[], double, double) getActualProfileAngles(double intakeValveDuration, double intakeValveShift, double exhaustValveDuration, double exhaustValveShift)
        {
            double[] actualIntakeValveAngles = new double[intakeProfileSize];
            double[] actualExhaustValveAngles = new double[exhaustProfileSize];

            // Calculate compression factor
            var intakeCompFactor = intakeValveDuration / (intakeValveCloseRef - intakeValveOpenRef);
            // Requested duration over reference duration: a reference span of 20 with a requested
            // 30 gives 1.5. At least two qualifying samples with different angles are needed, or
            // the span is zero.
            var exhaustCompFactor = exhaustValveDuration / (exhaustValveCloseRef - exhaustValveOpenRef);

            // compress exhaust
            for (int i = 0; i < exhaustProfileSize; i++)
            {
                // Each angle keeps its side of the pivot while its distance from the pivot is
                // multiplied by the factor. With pivot 20, factor 1.5 and shift 5, angle 50
                // becomes 20 + 1.5 * 30 + 5 = 70.
                if (i < exhaustValveClosePivotIndex)
                {
                    actualExhaustValveAngles[i] = exhaustProfileAngles[exhaustValveClosePivotIndex] -
                        exhaustCompFactor * (exhaustProfileAngles[exhaustValveClosePivotIndex] - exhaustProfileAngles[i]) + exhaustValveShift;
                }
                else if (i > exhaustValveClosePivotIndex)
                {
                    actualExhaustValveAngles[i] = exhaustProfileAngles[exhaustValveClosePivotIndex] +
                        exhaustCompFactor * (exhaustProfileAngles[i] - exhaustProfileAngles[exhaustValveClosePivotIndex]) + exhaustValveShift;
                }
                else
                {
                    // The pivot angle is only shifted, never stretched.
                    actualExhaustValveAngles[exhaustValveClosePivotIndex] = exhaustProfileAngles[exhaustValveClosePivotIndex] + exhaustValveShift;
                }
            }

            for (int i = 0; i < intakeProfileSize; i++)
            {
                if (i < intakeValveOpenPivotIndex)
                {
                    actualIntakeValveAngles[i] = intakeProfileAngles[intakeValveOpenPivotIndex] -
                        intakeCompFactor * (intakeProfileAngles[intakeValveOpenPivotIndex] - intakeProfileAngles[i]) + intakeValveShift;
                }
                else if (i > intakeValveOpenPivotIndex)
                {
                    actualIntakeValveAngles[i] = intakeProfileAngles[intakeValveOpenPivotIndex] +
                        intakeCompFactor * (intakeProfileAngles[i] - intakeProfileAngles[intakeValveOpenPivotIndex]) + intakeValveShift;
                }
                else
                {
                    actualIntakeValveAngles[intakeValveOpenPivotIndex] = intakeProfileAngles[intakeValveOpenPivotIndex] + intakeValveShift;
                }
            }
            // The pivot samples' final angles, returned so callers know where each stretched
            // profile is anchored.
            var exhaustBDC = actualExhaustValveAngles[exhaustValveClosePivotIndex];
            var intakeBDC = actualIntakeValveAngles[intakeValveOpenPivotIndex];

            return (actualIntakeValveAngles, actualExhaustValveAngles, intakeBDC, exhaustBDC);
        }

        /// <summary>
        /// 0 and 1 give the exhaust pair, 2 and 3 the intake pair, and any other number the piston
        /// pair. The class's own arrays are returned, so a caller that changes them changes them
        /// here too.
        /// </summary>
        public (double[], double[]) GetProfilePairs(int num)
        {
            

            switch (num)
            {
                case 0:
                    {
                        return (exhaustProfileAngles, exhaustValveProfileInverted);
                    }

                case 1:
                    {
                        return (exhaustProfileAngles, exhaustValveProfileInverted);
                    }
                case 2:
                    {
                        return (intakeProfileAngles, intakeValveProfileInverted);
                    }

                case 3:
                    {
                        return (intakeProfileAngles, intakeValveProfileInverted);
                    }

                default:
                    {
                        return (pistonAngles, pistonProfile);
                    }
            }
        }
    }
}
