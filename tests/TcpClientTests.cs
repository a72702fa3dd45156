using System.Data;
using System.Linq;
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
                device.Client.updateNumAveCycleRequired(3);
                device.Client.startRecording(3, false);
                for (int cycle = 0; cycle < 3; cycle++)
                {
                    for (uint fo = 0; fo < 4; fo++)
                    {
                        device.Send(ScriptedDevice.FMessage(fo, 10 * (cycle + 1) + fo));
                    }
                }

                Assert.True(Ui.WaitFor(() => device.Client.IsAngularDomainDataAvailable));
                CylinderData[] cylinders = device.Client.getLastCycleData().getCylinders();
                for (uint fo = 0; fo < 4; fo++)
                {
                    Assert.Equal(20 + fo, cylinders[fo].analysisResult.maxPressure, 3);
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
                device.Send(ScriptedDevice.VMessage(new uint[] { 476, 4, 0x19, 7, 2, 300, 1 }, new double[] { 1800, 250, 120 }));
                Assert.True(Ui.WaitFor(() => device.Client.getVseMessage() != null));

                DiagnosticsForm diagnostics = Ui.Run(() => new DiagnosticsForm());
                Ui.Run(() => diagnostics.ProcessNewStatusEvent(device.Client.getVseMessage()));
                DataSet status = Ui.Get<DataSet>(diagnostics, "statusDataSet");
                DataRow vse = status.Tables["Vse"].Rows[0];
                Assert.Equal("SN-TEST", vse["Serial Number"]);
                Assert.Equal(VseMessage.HsdaState.RUNNING, (VseMessage.HsdaState)(int)vse["State"]);
                Assert.Equal(VseMessage.HsdaFaultCode.CRANK_SYNC_FAILED, (VseMessage.HsdaFaultCode)(int)vse["Last Fault"]);
                Assert.Equal(300u, vse["CAN Sent"]);
                Assert.Equal(1800.0, status.Tables["Analytics_Table"].Rows[0]["Engine RPM"]);
                Assert.Equal(250.0, status.Tables["Analytics_Table"].Rows[0]["Real-time Analysis Time (µs)"]);
                Ui.Run(() => diagnostics.Dispose());
            }
        }

        [Fact]
        public void MalformedMessagesEndTheConnectionWithTheirCode()
        {
            using (var device = new ScriptedDevice())
            {
                device.Send(ScriptedDevice.StaticMessage("Some Other Device"));
                Assert.True(Ui.WaitFor(() => !device.Connected));
                Assert.Equal(402, device.StatusCodes.Single());
                Assert.Equal(0, device.CalibrationsArrived);
            }

            using (var device = new ScriptedDevice())
            {
                device.Send(ScriptedDevice.StaticMessage());
                byte[] shortCrankAngleMessage = ScriptedDevice.FMessage(0, 50).Take(2000).Concat(new[] { (byte)'|' }).ToArray();
                device.Send(ScriptedDevice.VMessage(new uint[7], new double[3]), shortCrankAngleMessage);
                Assert.True(Ui.WaitFor(() => !device.Connected));
                Assert.Equal(1, device.CalibrationsArrived);
                Assert.Equal(409, device.StatusCodes.Single());
            }
        }
    }
}
