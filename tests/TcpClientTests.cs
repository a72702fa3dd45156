/*
 * Exercises the TCP client against a ScriptedDevice that sends byte messages built by its static
 * helpers, polling results through Ui.WaitFor on the UI thread. Most tests start with the device's
 * static message, then cover cycle averaging, the diagnostics status table, rejection of a wrong
 * device name, reassembly of messages split across reads, point-decimal text under a comma
 * culture, and a scope message that fails to parse.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using HighSpeedDataAnalyzer;
using Xunit;

namespace ECHO.Tests
{
    public class TcpClientTests
    {
        [Fact]
        public void AveragingOverCyclesShowsTheMeanOfWhatArrived()
        {
            using (var device = new ScriptedDevice())
            {
                device.Send(ScriptedDevice.StaticMessage());
                // The averaging count is set before recording starts, and both use three cycles.
                device.Client.updateNumAveCycleRequired(3);
                device.Client.startRecording(3, false);
                for (int cycle = 0; cycle < 3; cycle++)
                {
                    for (uint fo = 0; fo < 4; fo++)
                    {
                        // Cylinder fo in cycle c carries 10 * (c + 1) + fo, so cylinder 1 sends
                        // 11, 21 and 31.
                        device.Send(ScriptedDevice.FMessage(fo, 10 * (cycle + 1) + fo));
                    }
                }

                Assert.True(Ui.WaitFor(() => device.Client.IsAngularDomainDataAvailable));
                CylinderData[] cylinders = device.Client.getLastCycleData().getCylinders();
                for (uint fo = 0; fo < 4; fo++)
                {
                    // The mean of 10, 20 and 30 is 20, plus the cylinder index, compared to three
                    // decimal places.
                    Assert.Equal(20 + fo, cylinders[fo].analysisResult.maxPressure, 3);
                    // The test expects sample 100 of the pressure trace to carry the same mean, so
                    // averaging must reach the trace and not only the result.
                    Assert.Equal(20 + fo, cylinders[fo].pressureArray[100], 3);
                }
                // Averaging leaves the cycles recorded meanwhile as they arrived.
                Assert.Equal(new double[] { 10, 20, 30 }, device.Client.getRecordedCycles().Take(3).Select(cycle => cycle.getCylinders()[0].analysisResult.maxPressure));
            }
        }

        [Fact]
        public void DiagnosticsStatusTakesTheVersionStateMessage()
        {
            using (var device = new ScriptedDevice())
            {
                device.Send(ScriptedDevice.StaticMessage());
                // The 300 and the 1800 and 250 in these arrays reappear below as CAN Sent, Engine
                // RPM and the analysis time.
                device.Send(ScriptedDevice.VMessage(new uint[] { 476, 4, 0x19, 7, 2, 300, 1 }, new double[] { 1800, 250, 120 }));
                Assert.True(Ui.WaitFor(() => device.Client.getVseMessage() != null));

                // As UpdateUI does, the status goes in from another thread while the window is shown,
                // and the grids' rows change on the UI thread alone.
                DiagnosticsForm diagnostics = Ui.Run(() =>
                {
                    var form = new DiagnosticsForm();
                    form.Show();
                    return form;
                });
                DataSet status = Ui.Get<DataSet>(diagnostics, "statusDataSet");
                // The UI thread's id is recorded so that every table write can be compared with
                // it.
                int uiThread = Ui.Run(() => Thread.CurrentThread.ManagedThreadId);
                var writers = new ConcurrentBag<int>();
                foreach (DataTable table in status.Tables)
                {
                    // ColumnChanged runs on the thread that writes the cell, so each write adds
                    // that thread's id.
                    table.ColumnChanged += (sender, change) => writers.Add(Thread.CurrentThread.ManagedThreadId);
                }
                // This is called from the test thread rather than the UI thread.
                diagnostics.ProcessNewStatusEvent(device.Client.getVseMessage());
                DataRow vse = status.Tables["Vse"].Rows[0];
                Assert.Equal("SN-TEST", vse["Serial Number"]);
                Assert.Equal(VseMessage.HsdaState.RUNNING, (VseMessage.HsdaState)(int)vse["State"]);
                Assert.Equal(VseMessage.HsdaFaultCode.CRANK_SYNC_FAILED, (VseMessage.HsdaFaultCode)(int)vse["Last Fault"]);
                Assert.Equal(300u, vse["CAN Sent"]);
                Assert.Equal(1800.0, status.Tables["Analytics_Table"].Rows[0]["Engine RPM"]);
                Assert.Equal(250.0, status.Tables["Analytics_Table"].Rows[0]["Real-time Analysis Time (µs)"]);
                // Stop is expected to set the State cell to STOPPED.
                diagnostics.Stop();
                Assert.Equal(VseMessage.HsdaState.STOPPED, (VseMessage.HsdaState)(int)vse["State"]);
                // NotEmpty confirms that the handlers fired, so the All check below cannot pass on
                // an empty bag.
                Assert.NotEmpty(writers);
                Assert.All(writers, writer => Assert.Equal(uiThread, writer));
                Ui.Run(() => diagnostics.Dispose());
            }
        }

        [Fact]
        public void MalformedMessagesEndTheConnectionWithTheirCode()
        {
            using (var device = new ScriptedDevice())
            {
                // The static message names a device other than the expected one.
                device.Send(ScriptedDevice.StaticMessage("Some Other Device"));
                Assert.True(Ui.WaitFor(() => !device.Connected));
                // Exactly one status code must arrive, and no calibration may be accepted before
                // the link ends.
                Assert.Equal(402, device.StatusCodes.Single());
                Assert.Equal(0, device.CalibrationsArrived);
            }
        }

        [Fact]
        public void CrankAngleResultsArriveWholeAcrossReadsAndOnlyForWholeCycles()
        {
            using (var device = new ScriptedDevice())
            {
                device.Send(ScriptedDevice.StaticMessage());
                byte[] first = ScriptedDevice.FMessage(0, 50), second = ScriptedDevice.FMessage(1, 51);
                // The first message is cut at byte 20000, and the second at byte 100, which
                // travels with the first message's tail, so reads cross message boundaries.
                device.Send(first.Take(20000).ToArray());
                device.Send(first.Skip(20000).ToArray(), second.Take(100).ToArray());
                device.Send(second.Skip(100).ToArray(), ScriptedDevice.FMessage(2, 52));
                // Three of the four cylinders have arrived, so no result may be available yet.
                Thread.Sleep(200);
                Assert.False(device.Client.IsAnalysisResultAvailable);

                device.Send(ScriptedDevice.FMessage(3, 53));
                Assert.True(Ui.WaitFor(() => device.Client.IsAnalysisResultAvailable));
                Assert.Equal(new double[] { 50, 51, 52, 53 }, device.Client.GetAnalysisResultBuffer().Select(result => Math.Round(result.maxPressure, 3)));
                // Reassembly must not be treated as a malformed message, so the link stays open.
                Assert.True(device.Connected);
            }
        }

        [Fact]
        public void DecimalValuesCrossTheLinkWithPointsUnderACommaCulture()
        {
            // Under de-DE the comma is the decimal separator, while the link text uses points.
            using (Ui.Culture("de-DE"))
            using (var device = new ScriptedDevice())
            {
                device.Send(Encoding.ASCII.GetBytes("||High Speed Data Analyzer|SN-TEST|<1,Engine Bore (mm),85.4>|<0,CH1,Cylinder Pressure,0,20.5,0.25>|"));
                Assert.True(Ui.WaitFor(() => device.CalibrationsArrived == 1));
                Assert.Equal(85.4, device.Calibrations[0].value);
                Assert.Equal(new[] { 20.5, 0.25 }, new[] { device.Channels[0].value, device.Channels[0].offset });

                device.Client.processCalChanges(new CalItem(1, "Engine Bore (mm)", 85.4));
                // Outgoing commands must also be written with points, and each kind has its own
                // prefix: none, E or C.
                Assert.Equal("||,1,85.4,Engine Bore (mm),", device.Received());
                device.Client.processEngineCalChanges(new[] { new CalItem(2, "Engine Stroke (mm)", 96.5) });
                Assert.Equal("|E,2,96.5,Engine Stroke (mm),", device.Received());
                device.Client.processChannelCalChanges(new[] { new CalItem(0, "CH1", "Cylinder Pressure", 0, 20.5, 0.25) });
                Assert.Equal("|C,0,CH1,Cylinder Pressure,0,20.5,0.25,", device.Received());
            }
        }

        [Fact]
        public void AScopeMessageThatFailsToParseIsDropped()
        {
            var scope = new Oscilloscope(data => { });
            try
            {
                // The word count announces two samples, but only the first one follows.
                scope.ProcessNewTimeDomainMessage(BitConverter.GetBytes(20u).Concat(new byte[40]).ToArray(), 0);
                // The private flag is read by reflection, with the wait capped at 3 seconds.
                Assert.True(Ui.WaitFor(() => !Ui.Get<bool>(scope, "isRawDataAvalible"), 3000));
            }
            finally
            {
                // The public flag is cleared even when the wait fails.
                scope.isScopeAlive = false;
            }
        }
    }
}
