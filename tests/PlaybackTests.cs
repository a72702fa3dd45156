/*
 * Writes recordings with CsvDataLogger into a temporary file and loads them into the Analyze
 * page's DataPlayBack through its Load File button and an answered dialog, then checks the file
 * info, seeking, playing and the replayed data. Each test shows a main form, the constructor
 * switches it to the Analyze page, and Dispose closes the form and deletes the file. Cylinder
 * derives every value from its cycle and firing order, so any replayed cell can be traced back to
 * the cylinder that produced it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HighSpeedDataAnalyzer;
using Xunit;

namespace ECHO.Tests
{
    /// <summary>
    /// Recordings written by CsvDataLogger, replayed by the Analyze page's DataPlayBack.
    /// </summary>
    public class PlaybackTests : IDisposable
    {
        private readonly EchoForm form = Ui.ShowMainForm();
        private readonly DataPlayBack playback;
        private readonly string file = Path.GetTempFileName();

        public PlaybackTests()
        {
            Ui.Click(form, "ButtonAnalyze_ClickEventHandler");
            playback = Ui.Get<DataPlayBack>(form, "dataplayback");
        }

        public void Dispose()
        {
            Ui.Close(form);
            File.Delete(file);
        }

        /// <summary>
        /// FileInfo is the first row of the playback data set's first table, where File Type, Total
        /// Duration and the current position are read.
        /// </summary>
        private DataRow FileInfo => Ui.Get<DataSet>(playback, "playback_datasSet").Tables[0].Rows[0];

        private void Load()
        {
            // The answer is armed before the click because the open dialog appears while the click
            // is handled.
            Func<string> dialog = Ui.AnswerDialog("Open", file);
            Ui.Click(playback, "ButtonLoadFile_ClickEventHandler");
            dialog();
        }

        private void Seek(int value)
        {
            Ui.Run(() => Ui.Get<TrackBar>(playback, "trackbarCurrentPosition").Value = value);
            // Setting a TrackBar's Value in code does not raise Scroll, so the scroll handler is
            // called explicitly.
            Ui.Click(playback, "TrackbarCurrentPosition_Scroll_EventHanlder");
        }

        private static CylinderData Cylinder(uint cycle, uint firingOrder)
        {
            // value joins cycle and firing order: cycle 2, firing order 3 gives 23, so maxPressure
            // is 73, crankAngle50 is 23 and netImep is 8.23.
            double value = 10 * cycle + firingOrder;
            var result = new AnalysisResult { maxPressure = 50 + value, crankAngle50 = value, netImep = 8 + value / 100 };
            // Each array starts at offset plus value and rises by 0.001 per index, rounded to
            // three decimals.
            Func<int, double, double[]> array = (length, offset) => Enumerable.Range(0, length).Select(i => Math.Round(offset + value + i / 1000.0, 3)).ToArray();
            return new CylinderData(cycle, firingOrder, result, array(1440, -360), array(1440, 1), array(720, -180), array(720, 2), array(720, 3), array(720, 4));
        }

        [Fact]
        public void CrankDomainRecordingReplaysItsCycles()
        {
            var cycles = new CycleData[3];
            for (uint cycle = 0; cycle < 3; cycle++)
            {
                cycles[cycle] = new CycleData(4, 1);
                for (uint fo = 0; fo < 4; fo++)
                {
                    cycles[cycle].addCylinder(Cylinder(cycle, fo));
                }
                // Cycle c's shared analog channel is 2.5 + c at every index, so cycle 2 reads 4.5
                // anywhere.
                cycles[cycle].addSharedAnalog(new[] { Enumerable.Repeat(2.5 + cycle, 1440).ToArray() }, 1);
            }
            // A comma culture changes neither the file nor what is read back from it.
            using (Ui.Culture("de-DE"))
            {
                new CsvDataLogger().logData(file, "test.csv", cycles, 3, 4, new List<string> { "Manifold Pressure CH5" });
                Load();
            }

            Assert.Equal("Crank Domain File", FileInfo["File Type"]);
            // Three logged cycles give a total duration of "3 (cycle)".
            Assert.Equal("3 (cycle)", FileInfo["Total Duration"]);
            // Seeking to 2 shows the third and last cycle written.
            Seek(2);
            DataGridView results = Ui.Get<DataGridView>(playback, "crankDomainDataGridView");
            Assert.Equal(4, Ui.Run(() => results.Rows.Count));
            // The rebuilt grid keeps its results read-only and formatted, and a click on the
            // check column's header selects nothing.
            Assert.True(Ui.Run(() => results.Columns[6].ReadOnly && results.Columns[6].DefaultCellStyle.Format == "N3"));
            // Row index -1 is the header row, so this raises a value change for the header cell of
            // column 0.
            Ui.Run(() => typeof(CrankDomainDGV).GetMethod("CellValueChanged_EventHandler", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(results, new object[] { results, new DataGridViewCellEventArgs(0, -1) }));
            // Row 3 is firing order 3 of cycle 2: 50 + 23 = 73 in column 6 and crankAngle50 23 in
            // column 2.
            Assert.Equal(73.0, Ui.Run(() => results.Rows[3].Cells[6].Value));
            Assert.Equal(23.0, Ui.Run(() => results.Rows[3].Cells[2].Value));
            CylinderData replayed = Ui.Get<CycleData[]>(playback, "cycleDataArray")[2].getCylinders()[3];
            // The arrays must come back element for element, so three-decimal values survive the
            // round trip.
            Assert.Equal(Cylinder(2, 3).heatReleaseRateArray, replayed.heatReleaseRateArray);
            Assert.Equal(Cylinder(2, 3).ringingIntensityArray, replayed.ringingIntensityArray);
            Assert.Equal(4.5, Ui.Get<CycleData[]>(playback, "cycleDataArray")[2].GetSharedAnalog()[0][700]);

            Ui.Click(playback, "ButtonPlay_ClickEventHandler");
            // Play must move the current position to 1.0 within the wait.
            Assert.True(Ui.WaitFor(() => (double)FileInfo["Current Postion"] == 1.0));
            // Pausing leaves no playback running when Dispose closes the form.
            Ui.Click(playback, "ButtonPause_ClickEventHandler");
        }

        [Fact]
        public void TimeDomainRecordingReplaysItsSamples()
        {
            // wave(k) is a sine shifted by k samples and rounded to three decimals, so the eight
            // channels differ and compare exactly after reading back.
            Func<int, double[]> wave = offset => Enumerable.Range(0, 1000).Select(i => Math.Round(Math.Sin((i + offset) / 50.0), 3)).ToArray();
            var data = new TimeDomainData(new double[1000], Enumerable.Range(0, 8).Select(wave).ToArray(),
                new[] { Enumerable.Range(0, 1000).Select(i => (double)(i / 30)).ToArray(), new double[1000] });
            new CsvDataLogger().logData(file, "test.csv", data, 4);
            Load();

            Assert.Equal("Time Domain File", FileInfo["File Type"]);
            // 1000 samples shown as 0.02 s means 50000 samples per second.
            Assert.Equal("0.02 (sec)", FileInfo["Total Duration"]);
            // After seeking to sample 500, row 0 holds channel 0's value in column 1 and channel
            // 7's in column 8.
            Seek(500);
            DataGridView statistics = Ui.Get<DataGridView>(playback, "timeDomainDataGridView");
            Assert.Equal(wave(0)[500], Ui.Run(() => statistics.Rows[0].Cells[1].Value));
            Assert.Equal(wave(7)[500], Ui.Run(() => statistics.Rows[0].Cells[8].Value));
            Assert.Equal(data.counterChannels[0], Ui.Get<TimeDomainData>(playback, "timeDomainData").counterChannels[0]);
        }

        [Fact]
        public void PlayNeedsARecordingAndOtherFilesAreRefused()
        {
            // Play with nothing loaded must warn instead of playing.
            Func<string> warning = Ui.AnswerDialog("OK");
            Ui.Click(playback, "ButtonPlay_ClickEventHandler");
            Assert.Contains("Please load a data file.", warning());

            // The header is well formed but its File Type names no recording, so the file is read
            // and then refused.
            File.WriteAllLines(file, new[] { "File Type,Engine Configuration", "File Name,x", "Time Recorded,2026-01-01_10-00-00", "Total,1", "Cylinders,4", "Channels,4", "Version,1" });
            Load();
            Ui.AssertStatus(form, "Unrecognized file.");

            // A file without that header cannot be read at all and gives a different status.
            File.WriteAllText(file, "Engine Name,Test\n");
            Load();
            Ui.AssertStatus(form, "Failed to read file.");
        }
    }
}
