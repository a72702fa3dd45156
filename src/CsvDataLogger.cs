/*
 * Turns captured engine data into CSV text held in memory, then writes it to a file in one call,
 * using one of two layouts. The time-domain layout writes one row per sample: a computed time
 * column, the analog channels, then up to two counter channels. The crank-domain layout first
 * writes one summary row per analysis result, with one value per cylinder per cycle. It then
 * writes a table with one row per crank-angle entry, holding four columns per cylinder plus each
 * cycle's shared analog channels. Summary values line up with the table columns only through the
 * four-comma spacing and the shared-analog gap inserted after the last-firing cylinder.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace HighSpeedDataAnalyzer
{
    /// <summary>
    /// Writes captured data as CSV: a short header block, column captions, then one row per sample
    /// or crank-angle step. Numbers are written with a decimal point whatever the culture.
    /// </summary>
    class CsvDataLogger
    {
        /// <summary>
        /// Year-first, zero-padded stamp for the Time Recorded header line. It records the clock
        /// time when the text is built, not when the data was captured.
        /// </summary>
        private const string LOG_FILE_TIME_FORMAT = "yyyy-MM-dd_HH-mm-ss";

        /// <summary>
        /// Crank-domain overload: the whole file is built as one string, and File.WriteAllText
        /// creates or overwrites fullPath; fileName is only copied into the header.
        /// </summary>
        public void logData(string fullPath, string fileName, CycleData[] cycles, uint numberOfCycles, int numberOfCylinders, List<string> sharedAnalogLegend)
        {
            File.WriteAllText(fullPath, buildCsvString(fileName, cycles, numberOfCycles, numberOfCylinders, sharedAnalogLegend));
        }

        /// <summary>
        /// Time-domain overload, with the same build-then-write behaviour as the crank-domain one.
        /// </summary>
        public void logData(string fullPath, string fileName, TimeDomainData data, int numberOfCylinders)
        {
            File.WriteAllText(fullPath, buildCsvString(fileName, data, numberOfCylinders));
        }
        /// <summary>
        /// Writes the header lines, two blank lines and one caption row, then one row per entry of
        /// data.time; the caption row and every data row end with a trailing comma.
        /// </summary>
        private string buildCsvString(string fileName, TimeDomainData data, int numberOfCylinders)
        {
            StringBuilder csvString = new StringBuilder();

            csvString.Append("File Type,Time Domain File"); csvString.Append("\n");
            csvString.Append("File Name," + fileName); csvString.Append("\n");
            csvString.Append("Time Recorded," + System.DateTime.Now.ToString(LOG_FILE_TIME_FORMAT)); csvString.Append("\n");
            // Duration is the number of time samples divided by Utility.SAMPLING_FREQUENCY.
            csvString.Append("Total Duration (sec),"+ (data.time.Length / Utility.SAMPLING_FREQUENCY).ToString(CultureInfo.InvariantCulture)); csvString.Append("\n");
            csvString.Append("Number of Cylinders," + numberOfCylinders.ToString()); csvString.Append("\n");
            // The channel count comes from the constant, not from the number of analog arrays
            // actually written below.
            csvString.Append("Number of Channels," + Utility.NUMBER_OF_ANALOG_INPUTS); csvString.Append("\n");
            csvString.Append("Software Version," + EchoForm.SOFTWARE_VERSION); csvString.Append("\n");
            csvString.Append("\n" + "\n");
            csvString.Append("Time (sec),");

            for (int i = 0; i < data.analogChannels.Length; i++)
            {
                csvString.Append("CH" + (i + 1).ToString()).Append(",");
            }

            // Counter-channel captions are chosen by position; more than two counter channels
            // would index past this array and throw.
            string[] counterCh = { "CRANK", "CAM" };
            for (int i = 0; i < data.counterChannels.Length; i++)
            {
                csvString.Append(counterCh[i]).Append(",");
            }

            csvString.Append("\n");

            // Rows are driven by the length of data.time, so every analog and counter array must
            // hold at least that many samples or the indexing throws.
            for (int i = 0; i < data.time.Length; i++)
            {

                // The time column is recomputed from the sample index instead of read from
                // data.time: sample i is written as i divided by the sampling frequency.
                csvString.Append((i / Utility.SAMPLING_FREQUENCY).ToString(CultureInfo.InvariantCulture)).Append(",");
                for (int j = 0; j < data.analogChannels.Length; j++)
                {
                    csvString.Append(data.analogChannels[j][i].ToString(CultureInfo.InvariantCulture)).Append(",");
                }
                for (int j = 0; j < data.counterChannels.Length; j++)
                {
                    csvString.Append(data.counterChannels[j][i].ToString(CultureInfo.InvariantCulture)).Append(",");
                }
                csvString.Append("\n");
            }
                
            return csvString.ToString();
        }


        /// <summary>
        /// Writes the summary block, then the per-angle table, both laid out cycle by cycle: each
        /// cylinder takes four columns, and each cycle ends with one column per shared analog
        /// channel. cycles must hold at least numberOfCycles entries, and every section walks the
        /// cylinders in the same getCylinders() order.
        /// </summary>
        private string buildCsvString(string fileName, CycleData[] cycles, uint numberOfCycles, int numberOfCylinders, List<string> sharedAnalogLegend)
        {
            StringBuilder csvString = new StringBuilder();
           
            csvString.Append("File Type,Crank Domain File,"); csvString.Append("\n");
            csvString.Append("File Name," + fileName); csvString.Append("\n");
            csvString.Append("Time Recorded," + System.DateTime.Now.ToString(LOG_FILE_TIME_FORMAT)); csvString.Append("\n");
            csvString.Append("Total Num of Cycles," + numberOfCycles.ToString()); csvString.Append("\n");
            csvString.Append("Number of Cylinders," + numberOfCylinders.ToString()); csvString.Append("\n");
            // The channel count is the number of shared analog channels plus one pressure channel
            // per cylinder.
            csvString.Append("Number of Channels," + (sharedAnalogLegend.Count + numberOfCylinders)); csvString.Append("\n");
            csvString.Append("Software Version," + EchoForm.SOFTWARE_VERSION); csvString.Append("\n");
            csvString.Append("\n" + "\n");


            
            // A summary value followed by four commas fills the first of a cylinder's four table
            // columns and leaves the other three empty, which keeps each value above its
            // cylinder's pressure column.
            string sep = ",,,,";
            string sharedAnalogCommas = "";
            // One comma per shared analog channel, written after a cycle's last-firing cylinder to
            // step over that cycle's shared analog columns.
            for (int i = 0; i < sharedAnalogLegend.Count; i++) { sharedAnalogCommas += ","; }

            csvString.Append("Cycle Number").Append(",");
            for (int i = 0; i < numberOfCycles; i++)
            {
                // Example with two cylinders, one shared channel and one cycle: the row reads
                // "Cycle Number,1,,,,1,,,,,". The cells hold cylinder one's value, cylinder two's
                // value, and an empty cell under the shared channel.
                foreach (CylinderData cylinder in cycles[i].getCylinders())
                {
                    // cycleNumber is stored from zero, and the file shows it from one.
                    csvString.Append(cylinder.cycleNumber + 1).Append(sep);
                    // The gap is inserted when the cylinder with firing order numberOfCylinders -
                    // 1 is written, so it lines up with the table only if that cylinder is the
                    // last one getCylinders() returns for the cycle.
                    if (LastFO(cylinder.firingOrder, numberOfCylinders - 1))
                    {
                        csvString.Append(sharedAnalogCommas);
                    }
                }
            }
            csvString.Append("\n");

            csvString.Append("Firing Order").Append(",");
            for (int i = 0; i < numberOfCycles; i++)
            {
                foreach (CylinderData cylinder in cycles[i].getCylinders())
                {
                    // Firing order is also zero-based in memory: firing order 0 is written as FO1.
                    csvString.Append("FO" + (cylinder.firingOrder + 1).ToString()).Append(sep);
                    if (LastFO(cylinder.firingOrder, numberOfCylinders - 1))
                    {
                        csvString.Append(sharedAnalogCommas);
                    }
                }
            }
            csvString.Append("\n");

            // This and every following summary row repeat the same pattern, each reading one field
            // of the cylinder's analysisResult.
            csvString.Append("CA50 (deg ATDC)").Append(",");
            for (int i = 0; i < numberOfCycles; i++)
            {
                foreach (CylinderData cylinder in cycles[i].getCylinders())
                {
                    csvString.Append(cylinder.analysisResult.crankAngle50.ToString(CultureInfo.InvariantCulture)).Append(sep);
                    if (LastFO(cylinder.firingOrder, numberOfCylinders - 1))
                    {
                        csvString.Append(sharedAnalogCommas);
                    }
                }
            }
            csvString.Append("\n");

            csvString.Append("Gross IMEP (bar)").Append(",");
            for (int i = 0; i < numberOfCycles; i++)
            {
                foreach (CylinderData cylinder in cycles[i].getCylinders())
                {
                    csvString.Append(cylinder.analysisResult.grossImep.ToString(CultureInfo.InvariantCulture)).Append(sep);
                    if (LastFO(cylinder.firingOrder, numberOfCylinders - 1))
                    {
                        csvString.Append(sharedAnalogCommas);
                    }
                }
            }
            csvString.Append("\n");
            csvString.Append("Net IMEP (bar)").Append(",");
            for (int i = 0; i < numberOfCycles; i++)
            {
                foreach (CylinderData cylinder in cycles[i].getCylinders())
                {
                    csvString.Append(cylinder.analysisResult.netImep.ToString(CultureInfo.InvariantCulture)).Append(sep);
                    if (LastFO(cylinder.firingOrder, numberOfCylinders - 1))
                    {
                        csvString.Append(sharedAnalogCommas);
                    }
                }
            }
            csvString.Append("\n");
            csvString.Append("Pumping Loss (bar)").Append(",");
            for (int i = 0; i < numberOfCycles; i++)
            {
                foreach (CylinderData cylinder in cycles[i].getCylinders())
                {
                    csvString.Append(cylinder.analysisResult.pumpingLoss.ToString(CultureInfo.InvariantCulture)).Append(sep);
                    if (LastFO(cylinder.firingOrder, numberOfCylinders - 1))
                    {
                        csvString.Append(sharedAnalogCommas);
                    }
                }
            }
            csvString.Append("\n");

            csvString.Append("Max Pressure (bar)").Append(",");
            for (int i = 0; i < numberOfCycles; i++)
            {
                foreach (CylinderData cylinder in cycles[i].getCylinders())
                {
                    csvString.Append(cylinder.analysisResult.maxPressure.ToString(CultureInfo.InvariantCulture)).Append(sep);
                    if (LastFO(cylinder.firingOrder, numberOfCylinders - 1))
                    {
                        csvString.Append(sharedAnalogCommas);
                    }
                }
            }
            csvString.Append("\n");

            csvString.Append("Max Pressure Angle (deg ATDC)").Append(",");
            for (int i = 0; i < numberOfCycles; i++)
            {
                foreach (CylinderData cylinder in cycles[i].getCylinders())
                {
                    csvString.Append(cylinder.analysisResult.maxPressureAngle.ToString(CultureInfo.InvariantCulture)).Append(sep);
                    if (LastFO(cylinder.firingOrder, numberOfCylinders - 1))
                    {
                        csvString.Append(sharedAnalogCommas);
                    }
                }
            }
            csvString.Append("\n");

            csvString.Append("Max Pressure Rise Rate (bar/deg)").Append(",");
            for (int i = 0; i < numberOfCycles; i++)
            {
                foreach (CylinderData cylinder in cycles[i].getCylinders())
                {
                    csvString.Append(cylinder.analysisResult.maxPressureRiseRate.ToString(CultureInfo.InvariantCulture)).Append(sep);
                    if (LastFO(cylinder.firingOrder, numberOfCylinders - 1))
                    {
                        csvString.Append(sharedAnalogCommas);
                    }
                }
            }
            csvString.Append("\n");

            csvString.Append("Heat Release 50% (J)").Append(",");
            for (int i = 0; i < numberOfCycles; i++)
            {
                foreach (CylinderData cylinder in cycles[i].getCylinders())
                {
                    csvString.Append(cylinder.analysisResult.heatRelease50.ToString(CultureInfo.InvariantCulture)).Append(sep);
                    if (LastFO(cylinder.firingOrder, numberOfCylinders - 1))
                    {
                        csvString.Append(sharedAnalogCommas);
                    }
                }
            }
            csvString.Append("\n");
            csvString.Append("Engine Speed (RPM)").Append(",");
            for (int i = 0; i < numberOfCycles; i++)
            {
                foreach (CylinderData cylinder in cycles[i].getCylinders())
                {
                    csvString.Append(cylinder.analysisResult.engineSpeed.ToString(CultureInfo.InvariantCulture)).Append(sep);
                    if (LastFO(cylinder.firingOrder, numberOfCylinders - 1))
                    {
                        csvString.Append(sharedAnalogCommas);
                    }
                }
            }
            csvString.Append("\n");
            csvString.Append("Manifold Air Pressure (bar)").Append(",");
            for (int i = 0; i < numberOfCycles; i++)
            {
                foreach (CylinderData cylinder in cycles[i].getCylinders())
                {
                    csvString.Append(cylinder.analysisResult.pressureManifold.ToString(CultureInfo.InvariantCulture)).Append(sep);
                    if (LastFO(cylinder.firingOrder, numberOfCylinders - 1))
                    {
                        csvString.Append(sharedAnalogCommas);
                    }
                }
            }

            csvString.Append("\n");
            csvString.Append("Pressure Shift (bar)").Append(",");
            for (int i = 0; i < numberOfCycles; i++)
            {
                foreach (CylinderData cylinder in cycles[i].getCylinders())
                {
                    csvString.Append(cylinder.analysisResult.pressureShift.ToString(CultureInfo.InvariantCulture)).Append(sep);
                    if (LastFO(cylinder.firingOrder, numberOfCylinders - 1))
                    {
                        csvString.Append(sharedAnalogCommas);
                    }
                }
            }

            csvString.Append("\n");
            csvString.Append("Max Ringing Intensity (MW/m2)").Append(",");
            for (int i = 0; i < numberOfCycles; i++)
            {
                foreach (CylinderData cylinder in cycles[i].getCylinders())
                {
                    csvString.Append(cylinder.analysisResult.maxRingingIntensity.ToString(CultureInfo.InvariantCulture)).Append(sep);
                    if (LastFO(cylinder.firingOrder, numberOfCylinders - 1))
                    {
                        csvString.Append(sharedAnalogCommas);
                    }
                }
            }

            csvString.Append("\n");
            // A blank line separates the summary block from the per-angle table. The caption row
            // gives four captions per cylinder, with a space after the first three commas, and
            // then the shared analog legend once per cycle.
            csvString.Append("\n").Append("Crank Angle").Append(",");
            for (int i = 0; i < numberOfCycles; i++)
            {
                foreach (CylinderData cylinder in cycles[i].getCylinders())
                {
                    csvString.Append("Pressure(bar)" + ", " + "Pressure Rise Rate(bar/deg)" + ", " + "Heat Release Rate (J/deg)" + ", " + "Ringing Intensity (MW/m2)" + ",");
                }
                for (int j = 0; j < sharedAnalogLegend.Count; j++) { csvString.Append(sharedAnalogLegend[j]).Append(","); }
            }
            csvString.Append("\n");

            // Row index into the per-angle arrays, advanced once per row.
            int cycleSize = 0;
            
            // The number of rows is the length of the first cylinder's crankAngleArray in the
            // first cycle, and those angles fill the first column. Every cylinder's pressureArray
            // and every cycle's shared analog arrays must be at least as long.
            foreach (double x in cycles[0].getCylinders()[0].crankAngleArray)
            {
                // The rise-rate, heat-release and ringing values are read from entries 0 to 719,
                // matched to rows 360 to 1079. Row 360 reads entry 0 and row 1079 reads entry 719,
                // while row 100 gives -260, which falls outside the range and writes 0.
                int crankAngle = cycleSize - 360;
                csvString.Append(x.ToString(CultureInfo.InvariantCulture)).Append(",");
                for (int j = 0; j < numberOfCycles; j++)
                {
                    foreach (CylinderData cylinder in cycles[j].getCylinders())
                    {
                        csvString.Append(cylinder.pressureArray[cycleSize].ToString(CultureInfo.InvariantCulture)).Append(",");

                        double pressureRiseRate = (crankAngle >= 0 && crankAngle < 720) ? cylinder.pressureRiseRateArray[crankAngle] : 0.0;
                        csvString.Append(pressureRiseRate.ToString(CultureInfo.InvariantCulture)).Append(",");
                       
                        double heatReleaseRate = (crankAngle >= 0 && crankAngle < 720) ? cylinder.heatReleaseRateArray[crankAngle] : 0.0;
                        csvString.Append(heatReleaseRate.ToString(CultureInfo.InvariantCulture)).Append(",");

                        double ringingIntensity = (crankAngle >= 0 && crankAngle < 720) ? cylinder.ringingIntensityArray[crankAngle] : 0.0;
                        csvString.Append(ringingIntensity.ToString(CultureInfo.InvariantCulture)).Append(",");

                    }

                    for (int y = 0; y < sharedAnalogLegend.Count; y++)
                    {
                        // Shared analog values belong to the cycle, not to a cylinder, so they are
                        // written once per cycle after its cylinders, read at the same row index.
                        csvString.Append(cycles[j].GetSharedAnalog()[y][cycleSize].ToString(CultureInfo.InvariantCulture)).Append(",");
                    }
                }
                // The row ends with a trailing comma before the newline, as the caption row does.
                csvString.Append("\n");
                cycleSize++;
            }

            return csvString.ToString();

        }

        /// <summary>
        /// Compares a uint with an int, which C# evaluates as long. With zero cylinders the maximum
        /// is -1, so nothing matches and no shared analog gaps are written.
        /// </summary>
        private bool LastFO(uint firingOrder, int maxFiringOrder)
        {
            if (firingOrder == maxFiringOrder) { return true; }
            else { return false; }
        }

    }
}
