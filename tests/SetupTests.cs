/*
 * Drives the Setup page of a main form with an EchoDevice process running, checking configuration
 * file loading, updates sent to the device and the refusal of invalid settings. Answered arms a
 * dialog answer, clicks a handler and returns the shown text, for confirmations that open during
 * the click. What reached the device is checked through DeviceStandIn.Received, which waits
 * briefly and then searches the process's printed lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HighSpeedDataAnalyzer;
using Xunit;

namespace ECHO.Tests
{
    /// <summary>
    /// The Setup page's configuration jobs, driven through the form's own handlers and dialogs.
    /// </summary>
    public class SetupTests : FormWithDevice
    {
        private string Answered(string answer, string handler)
        {
            Func<string> dialog = Ui.AnswerDialog(answer);
            Ui.Click(form, handler);
            return dialog();
        }

        [Fact]
        public void LoadConfigFileFillsBothGridsAndReportsUnknownLines()
        {
            Ui.Click(form, "ButtonSetup_ClickEventHandler");
            string file = Path.GetTempFileName();
            // The file holds 9 engine parameters valued 10 to 18, then CH1 to CH6 as cylinder
            // pressure on firing orders 0 to 5 and CH7 and CH8 as current probes on -10, with
            // gains 20 to 27, and a last line with an unknown name.
            File.WriteAllLines(file, new[] { "Engine Name,Test Engine", "Comment,bench 2" }
                .Concat(Enumerable.Range(0, 9).Select(i => $"Engine Configuration,Parameter {i},{10 + i}"))
                .Concat(Enumerable.Range(0, 8).Select(i => $"Channel Setting,CH{i + 1},{(i < 6 ? "Cylinder Pressure" : "Current Probe")},{(i < 6 ? i : -10)},{20 + i},0.5"))
                .Concat(new[] { "Bogus,1" }));
            Func<string> dialog = Ui.AnswerDialog("Open", file);
            Ui.Click(form, "ButtonLoadEngineConfig_ClickEventHandler");
            dialog();

            // The unknown line is reported, yet the load still succeeds.
            Ui.AssertStatus(form, "Unrecognized calibration name: Bogus");
            Ui.AssertStatus(form, "Loading Configuration file success.");
            Assert.Equal("Parameter 8", Ui.Run(() => Grid("engineConfigGridView").Rows[8].Cells[0].Value));
            Assert.Equal(18.0, Ui.Run(() => Grid("engineConfigGridView").Rows[8].Cells[1].Value));
            // CH8 shows gain 20 + 7 = 27, offset 0.5 and its -10 assignment displayed as Shared.
            Assert.Equal(new object[] { "Current Probe", "Shared", 27.0, 0.5 }, Ui.Run(() => Grid("channelConfigGridView").Rows[7].Cells.Cast<DataGridViewCell>().Skip(1).Select(c => c.Value).ToArray()));
            // CH6's firing order 5 is shown one-based as FO#6.
            Assert.Equal("FO#6", Ui.Run(() => Grid("channelConfigGridView").Rows[5].Cells[2].Value));

            // "four" is no number, so the whole load fails.
            File.WriteAllLines(file, new[] { "Engine Configuration,Number of Cylinders,four" });
            dialog = Ui.AnswerDialog("Open", file);
            Ui.Click(form, "ButtonLoadEngineConfig_ClickEventHandler");
            dialog();
            Ui.AssertStatus(form, "Loading Configuration file failed.");
            File.Delete(file);
        }

        [Fact]
        public void EngineAndChannelUpdatesReachTheDeviceAndShowAfterReconnecting()
        {
            Run();
            DataGridView results = Grid("resultsGridView");
            Assert.True(Ui.WaitFor(() => results.Rows[0].Cells[6].Value is double));
            // The first max pressure is kept to compare once the engine has six cylinders.
            double maxPressure = Ui.Run(() => (double)results.Rows[0].Cells[6].Value);

            Ui.Click(form, "ButtonSetup_ClickEventHandler");
            Ui.Run(() =>
            {
                Grid("engineConfigGridView").Rows[0].Cells[1].Value = 6.0;
                Grid("engineConfigGridView").Rows[3].Cells[1].Value = 12.0;
            });
            Assert.Contains("Send new engine configuration", Answered("Yes", "ButtonUpdateEngineConfig_ClickEventHandler"));
            // Each engine row goes out as index, value and name; rows 1 and 2 keep bore 85.4 and
            // stroke 96, and row 3 carries the new 12.
            Assert.True(device.Received("|E,0,6,Number of Cylinders,1,85.4,Engine Bore (mm),2,96,Engine Stroke (mm),3,12,Compression Ratio,"));

            Ui.Run(() =>
            {
                DataGridView channels = Grid("channelConfigGridView");
                channels.Rows[5].Cells[1].Value = "Not Used";
                channels.Rows[5].Cells[2].Value = "N/A";
                channels.Rows[6].Cells[1].Value = "Manifold Pressure";
                channels.Rows[6].Cells[2].Value = "Shared";
            });
            Answered("Yes", "ButtonUpdateChannelConfig_ClickEventHandler");
            Ui.AssertStatus(form, "Channel setting update success.");
            // A channel set to Not Used is sent with -100 and a shared one with -10, the same code
            // the load file uses for Shared.
            Assert.True(device.Received("5,CH6,Not Used,-100,1,0,6,CH7,Manifold Pressure,-10,1,0,"));

            Ui.Click(form, "ButtonMeasure_ClickEventHandler");
            Run();
            // Six cylinders must give six result rows once all of them have a max pressure.
            Assert.True(Ui.WaitFor(() => results.Rows.Count == 6 && results.Rows[5].Cells[6].Value is double));
            // Row 0's max pressure must now lie more than 5 below the value kept before the
            // change.
            Assert.True(Ui.Run(() => (double)results.Rows[0].Cells[6].Value) < maxPressure - 5);
            Assert.Equal("Not Used", Ui.Run(() => Grid("channelConfigGridView").Rows[5].Cells[1].Value));
            Assert.Equal("Manifold Pressure", Ui.Run(() => Grid("channelConfigGridView").Rows[6].Cells[1].Value));
        }

        [Fact]
        public void OutOfRangeSettingsAreRefusedAndNothingIsSent()
        {
            Ui.Click(form, "ButtonSetup_ClickEventHandler");
            Assert.True(Ui.Run(() => Grid("engineConfigGridView").Rows.Cast<DataGridViewRow>().All(row => row.Cells[1].Value is double)));
            // Before any Run the channel settings are incomplete, so the update is refused.
            Answered("Yes", "ButtonUpdateChannelConfig_ClickEventHandler");
            Ui.AssertStatus(form, "Each channel needs an assignment, a gain and an offset.");
            Run();
            Ui.Run(() => Grid("engineConfigGridView").Rows[0].Cells[1].Value = 12.0);
            Answered("Yes", "ButtonUpdateEngineConfig_ClickEventHandler");
            // 12 cylinders lies outside the allowed 1 to 8.
            Ui.AssertStatus(form, "'Num of Cylinders' is outside range (1-8).");

            Ui.Run(() => Grid("channelConfigGridView").Rows[0].Cells[2].Value = "Shared");
            Answered("Yes", "ButtonUpdateChannelConfig_ClickEventHandler");
            // A cylinder pressure channel assigned to Shared has no firing order, so the update is
            // refused.
            Ui.AssertStatus(form, "'Cylinder Pressure' sensor must match a firing order.");
            // Neither refused update may have sent an engine or a channel message to the device.
            Assert.False(device.Received("|E,") || device.Received("|C,"));
        }
    }
}
