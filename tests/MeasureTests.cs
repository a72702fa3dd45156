/*
 * Drives the Measure page of a main form against an EchoDevice process that FormWithDevice starts
 * for each test, calling the form's private handlers by name and reading its controls on the UI
 * thread through Ui.Run. Most tests start with Run, which clicks Run and waits for a new
 * "Running." status, so the configuration tables are filled before anything is checked. Device
 * data comes in on a background connection, so later results are polled with Ui.WaitFor instead of
 * read once. Tests that record write into a fresh temporary folder set as savePath and delete it
 * at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HighSpeedDataAnalyzer;
using Xunit;

namespace ECHO.Tests
{
    /// <summary>
    /// The Measure page against the device stand-in, driven through the form's own handlers.
    /// </summary>
    public class MeasureTests : FormWithDevice
    {
        [Fact]
        public void RunFillsTheTablesAndShowsLiveResults()
        {
            Run();
            Assert.Equal("Number of Cylinders", Ui.Run(() => Grid("engineConfigGridView").Rows[0].Cells[0].Value));
            Assert.Equal(4.0, Ui.Run(() => Grid("engineConfigGridView").Rows[0].Cells[1].Value));
            // Row 4 is CH5, since row 5 is CH6 in the channel messages; it must be a shared
            // manifold pressure channel rather than a cylinder.
            Assert.Equal("Manifold Pressure", Ui.Run(() => Grid("channelConfigGridView").Rows[4].Cells[1].Value));
            Assert.Equal("Shared", Ui.Run(() => Grid("channelConfigGridView").Rows[4].Cells[2].Value));

            DataGridView results = Grid("resultsGridView");
            // WaitFor is needed because the results fill only as analyzed cycles arrive; all four
            // rows must carry a max pressure above 20 before the row count is checked.
            Assert.True(Ui.WaitFor(() => results.Rows.Cast<DataGridViewRow>().All(row => row.Cells[6].Value is double maxPressure && maxPressure > 20)));
            Assert.Equal(4, Ui.Run(() => results.Rows.Count));
        }

        [Fact]
        public void RunWithNoDeviceReportsTheErrorAndRunAgainConnects()
        {
            // With the process stopped, nothing listens on port 8080 when Run is clicked.
            device.Stop();
            Ui.Click(form, "ButtonRun_ClickEventHandler");
            Ui.AssertStatus(form, "Restart software and ECHO");
            // The Run button must come back enabled after the failure, otherwise the second Run
            // below could not be clicked.
            Assert.True(Ui.WaitFor(() => Ui.Get<Button>(form, "buttonRun").Enabled));

            // Starting the same process again shows the form reconnects without being restarted.
            device.Start();
            Run();
        }

        [Fact]
        public void CalibrationEditsAreClampedAndForceTimeDomainShowsAndRecordsTheScope()
        {
            Run();
            Ui.Click(form, "ButtonShowCal_ClickEventHandler");
            DataGridView calibrations = Grid("calGridView");
            Assert.True(Ui.Run(() => calibrations.Visible));

            // Typing 7 into row 0 leaves 2 in the cell, and the device receives 2, not the typed
            // value.
            Ui.Run(() => calibrations.Rows[0].Cells[1].Value = 7.0);
            Assert.Equal(2.0, Ui.Run(() => calibrations.Rows[0].Cells[1].Value));
            Assert.True(device.Received("||,0,2,Cyl Pressure Filter Type,"));

            // Setting Force Time Domain to 1 on row 7 must hide the results grid and show the
            // time-domain statistics instead.
            Ui.Run(() => calibrations.Rows[7].Cells[1].Value = 1.0);
            Assert.True(device.Received("||,7,1,Force Time Domain,"));
            DataGridView statistics = Ui.Get<DataGridView>(form, "timeDomainDataGridView");
            Assert.True(Ui.WaitFor(() => statistics.Visible && !Grid("resultsGridView").Visible));
            // CH1 carries cylinder pressure over gain 20: its maximum lies above its minimum.
            Assert.True(Ui.WaitFor(() => (double)statistics.Rows[1].Cells[1].Value > (double)statistics.Rows[2].Cells[1].Value + 1));

            // Normal mode centres each window on a rising edge of CH1 through the 1.5 V level.
            Ui.Run(() => Ui.Get<LabelAndComboBox>(form, "triggerModeInput").comboBox.SelectedIndex = 2);
            // Row 0 of the statistics must settle within 0.2 of the 1.5 V trigger level.
            Assert.True(Ui.WaitFor(() => Math.Abs((double)statistics.Rows[0].Cells[1].Value - 1.5) < 0.2));

            // A unique folder keeps Directory.GetFiles(...).Single() true whatever else sits in
            // the temp path.
            string folder = Path.Combine(Path.GetTempPath(), "echo-record-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            Ui.Set(form, "savePath", folder);
            Ui.Click(form, "ButtonRecord_ClickEventHandler");
            Ui.AssertStatus(form, "Saved data to");
            string[] lines = File.ReadAllLines(Directory.GetFiles(folder).Single());
            Assert.Equal(new[] { "File Type,Time Domain File", "Total Duration (sec),0.2" }, new[] { lines[0], lines[3] });
            // All but ten lines are samples: 10000 samples over 0.2 s is 50000 per second.
            Assert.Equal(10000, lines.Length - 10);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AveragedCyclesAndTriggerLevelBoxesLeaveTheirSettingOnTextThatIsNoNumber()
        {
            // pressEnter calls a private key handler directly with a null sender and an Enter key,
            // as if Enter were pressed in the box.
            Action<string> pressEnter = handler => Ui.Run(() => typeof(EchoForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] { null, new KeyEventArgs(Keys.Enter) }));
            HighSpeedDataAnalyzer.TcpClient client = Ui.Get<HighSpeedDataAnalyzer.TcpClient>(form, "tcpClient");
            Ui.Run(() => Ui.Get<TextBox>(form, "averageCycleInput").Text = "2.5");
            pressEnter("AverageCycleChanged_EventHandler");
            // "2.5" is no whole number, so the setting keeps 1; "5" then replaces it.
            Assert.Equal(1u, Ui.Get<uint>(client, "numCyclesAveragedRequired"));
            Ui.Run(() => Ui.Get<TextBox>(form, "averageCycleInput").Text = "5");
            pressEnter("AverageCycleChanged_EventHandler");
            Assert.Equal(5u, Ui.Get<uint>(client, "numCyclesAveragedRequired"));

            Ui.Run(() => Ui.Get<LabelAndTextBox>(form, "triggerLevelInput").inputTextBox.Text = "-");
            pressEnter("TriggerLevelChanged_EventHandler");
            // A lone "-" parses as no number, so the scope's trigger level stays at
            // Oscilloscope.DEFAULT_LEVEL.
            Assert.Equal(Oscilloscope.DEFAULT_LEVEL, Ui.Get<double>(Ui.Get<Oscilloscope>(client, "scope"), "triggerLevel"));
        }

        [Fact]
        public void CrankPlotsKeepTheirXAxesInStep()
        {
            Run();
            DataLinePlot pressure = Ui.Get<DataLinePlot>(form, "presPlot");
            DataLinePlot heatRelease = Ui.Get<DataLinePlot>(form, "hrrPlot");
            // Waiting for isFirstPlot to clear means data has already been plotted before the axes
            // are edited.
            Assert.True(Ui.WaitFor(() => !Ui.Get<bool>(form, "isFirstPlot")));

            // The text sets x from -100 to 100 and y from 0 to 60; only the x range must carry
            // over to the heat-release plot.
            Func<string> dialog = Ui.AnswerDialog("OK", "-100,100,0,60");
            Ui.Run(() => typeof(DataLinePlot).GetMethod("CustomPlot_MouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(pressure, new object[] { pressure, new MouseEventArgs(MouseButtons.Left, 2, 100, 100, 0) }));
            Assert.Contains("Axis Adjustment", dialog());
            Assert.Equal(new double[] { -100, 100, 0, 60 }, Ui.Run(() => pressure.plt.Axis()));
            Assert.Equal(new double[] { -100, 100 }, Ui.Run(() => heatRelease.plt.Axis().Take(2)));

            // A wheel delta of 120 over the middle of the heat-release plot zooms in, so its x
            // span must shrink below 200 and the pressure plot must follow it.
            Ui.Run(() => typeof(Control).GetMethod("OnMouseWheel", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(heatRelease, new object[] { new MouseEventArgs(MouseButtons.None, 0, heatRelease.Width / 2, 10, 120) }));
            double[] zoomed = Ui.Run(() => heatRelease.plt.Axis());
            Assert.True(zoomed[1] - zoomed[0] < 200);
            Assert.Equal(zoomed.Take(2), Ui.Run(() => pressure.plt.Axis().Take(2)));

            ToolStripItem[] menu = Ui.Run(() => pressure.ContextMenuStrip.Items.Cast<ToolStripItem>().ToArray());
            Assert.Equal(new[] { "Copy Image", "Help", "Reset Scale" }, menu.Select(item => item.Text));
            // Reset Scale restores the full -360 to 360 crank range.
            Ui.Run(() => menu[2].PerformClick());
            Assert.Equal(new double[] { -360, 360 }, Ui.Run(() => pressure.plt.Axis().Take(2)));
            // Clearing the clipboard first proves that Copy Image is what put the image there.
            Ui.Run(() => Clipboard.Clear());
            Ui.Run(() => menu[0].PerformClick());
            Assert.True(Ui.Run(() => Clipboard.ContainsImage()));
        }

        [Fact]
        public void RecordWritesTheRequestedCyclesAndRefusesOutOfRangeSettings()
        {
            Run();
            string folder = Path.Combine(Path.GetTempPath(), "echo-record-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            Ui.Set(form, "savePath", folder);
            DataGridView settings = Grid("recordSettingGridView");

            Func<string> refusal = Ui.AnswerDialog("OK");
            // Zero cycles is refused and the cell reverts to 200, the value it held before.
            Ui.Run(() => settings.Rows[0].Cells[1].Value = 0u);
            Assert.Contains("outside of allowed range", refusal());
            Assert.Equal(200u, Ui.Run(() => settings.Rows[0].Cells[1].Value));
            refusal = Ui.AnswerDialog("OK");
            // 10 s lies outside 0.01 to 5, so the duration cell reverts to 0.2.
            Ui.Run(() => settings.Rows[0].Cells[2].Value = 10.0);
            Assert.Contains("outside of allowed range [0.01 to 5]", refusal());
            Assert.Equal(0.2, Ui.Run(() => settings.Rows[0].Cells[2].Value));

            Ui.Run(() => settings.Rows[0].Cells[1].Value = 3u);
            Ui.Click(form, "ButtonRecord_ClickEventHandler");
            Ui.AssertStatus(form, "Saved data to");
            string[] lines = File.ReadAllLines(Directory.GetFiles(folder).Single());
            Assert.Equal("Total Num of Cycles,3", lines[3]);
            Assert.Equal(new[] { "1", "2", "3" }, lines[9].Split(',').Skip(1).Where(cell => cell != "").Distinct());
            Directory.Delete(folder, true);
        }
    }
}
