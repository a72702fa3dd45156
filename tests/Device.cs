using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using HighSpeedDataAnalyzer;
using Xunit;

namespace ECHO.Tests
{
    /// <summary>
    /// Runs stubs/EchoDevice, the device stand-in, on port 8080 for one test, and keeps what it
    /// prints, so a test can see which commands reached it.
    /// </summary>
    sealed class DeviceStandIn : IDisposable
    {
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        private readonly List<string> lines = new List<string>();
        private Process process;

        public DeviceStandIn()
        {
            Start();
        }

        private static string FindRoot(string folder) =>
            Directory.Exists(Path.Combine(folder, "stubs")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/')));

        public void Start()
        {
            string exe = Directory.GetFiles(Path.Combine(Root, "stubs", "EchoDevice", "bin"), "EchoDevice.exe", SearchOption.AllDirectories).First();
            var listening = new ManualResetEvent(false);
            process = new Process { StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" \"{Path.Combine(Root, "src", "firmware")}\"") { UseShellExecute = false, RedirectStandardOutput = true } };
            process.OutputDataReceived += (sender, e) =>
            {
                lock (lines)
                {
                    lines.Add(e.Data ?? "");
                }
                if (e.Data != null && e.Data.Contains("listening"))
                {
                    listening.Set();
                }
            };
            process.Start();
            process.BeginOutputReadLine();
            Assert.True(listening.WaitOne(15000), "the device stand-in did not start; is port 8080 free?");
        }

        public bool Received(string command)
        {
            Thread.Sleep(300);
            lock (lines)
            {
                return lines.Any(line => line.Contains(command));
            }
        }

        public void Stop()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
        }

        public void Dispose() => Stop();
    }

    /// <summary>
    /// A main form, shown as src/Program.cs shows it, and the device stand-in for one test.
    /// </summary>
    public abstract class FormWithDevice : IDisposable
    {
        internal readonly DeviceStandIn device = new DeviceStandIn();
        internal readonly EchoForm form = Ui.ShowMainForm();

        public void Dispose()
        {
            Ui.Close(form);
            device.Dispose();
        }

        internal System.Windows.Forms.DataGridView Grid(string name) => Ui.Get<System.Windows.Forms.DataGridView>(form, name);

        /// <summary>
        /// Runs and waits until the form has taken the device's first message in.
        /// </summary>
        internal void Run()
        {
            Func<int> running = () => Ui.Get<System.Windows.Forms.ListBox>(form, "statusListBox").Items.Cast<string>().Count(item => item.EndsWith("Running."));
            int before = Ui.Run(running);
            Ui.Click(form, "ButtonRun_ClickEventHandler");
            Assert.True(Ui.WaitFor(() => running() > before), "no calibration arrived");
        }
    }

    /// <summary>
    /// A TcpClient, built with callbacks as the form builds it, whose reader thread runs on a socket
    /// of the test's own, so that a test sends the device's messages itself.
    /// </summary>
    sealed class ScriptedDevice : IDisposable
    {
        public readonly HighSpeedDataAnalyzer.TcpClient Client;
        public readonly List<int> StatusCodes = new List<int>();
        public bool Connected = true;
        public int CalibrationsArrived;
        public IList<CalItem> Calibrations, Channels;
        private readonly Socket device;

        public ScriptedDevice()
        {
            Client = new HighSpeedDataAnalyzer.TcpClient(connected => Connected = connected, (status, code) => StatusCodes.Add(code),
                (calItems, channelItems) => { Calibrations = calItems; Channels = channelItems; CalibrationsArrived++; }, () => { }, data => { });
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(listener.LocalEndpoint);
            device = listener.AcceptSocket();
            listener.Stop();
            Ui.Set(Client, "clientSocket", socket);
            Ui.Set(Client, "isConnected", true);
            MethodInfo read = typeof(HighSpeedDataAnalyzer.TcpClient).GetMethod("readDataFromServer", BindingFlags.NonPublic | BindingFlags.Instance);
            new Thread(() => read.Invoke(Client, null)) { IsBackground = true }.Start();
        }

        public void Send(params byte[][] messages)
        {
            device.Send(messages.SelectMany(message => message).ToArray());
            Thread.Sleep(50);
        }

        /// <summary>
        /// What the client has sent to the device since the last call.
        /// </summary>
        public string Received()
        {
            Thread.Sleep(100);
            var buffer = new byte[4096];
            return Encoding.ASCII.GetString(buffer, 0, device.Receive(buffer));
        }

        public void Dispose()
        {
            Client.TCP_Stop();
            Client.CloseScope();
            device.Close();
        }

        public static byte[] StaticMessage(string header = "High Speed Data Analyzer") =>
            Encoding.ASCII.GetBytes("||" + header + "|SN-TEST|<0,Force Time Domain,0>|<0,Number of Cylinders,4>|<0,CH1,Cylinder Pressure,0,20,0>|");

        private static IEnumerable<byte> Scaled(double value) => BitConverter.GetBytes((uint)((value + 1000) * 1000));

        /// <summary>
        /// Firmware version, state, last fault, sync attempts and failures, CAN sent and failed,
        /// then RPM and the two analysis times, then 20 reserved bytes.
        /// </summary>
        public static List<byte> StatusBlock(uint[] counts, double[] values)
        {
            var block = counts.SelectMany(BitConverter.GetBytes).Concat(values.SelectMany(Scaled)).ToList();
            block.AddRange(new byte[20]);
            return block;
        }

        public static byte[] Message(char type, IEnumerable<byte> body) =>
            new[] { (byte)'|', (byte)type }.Concat(body).Concat(new[] { (byte)'|' }).ToArray();

        public static byte[] VMessage(uint[] counts, double[] values) => Message('V', StatusBlock(counts, values));

        /// <summary>
        /// A crank-angle message whose results hold maxPressure and whose 1440 pressures all equal
        /// it, padded to the full 37583 bytes.
        /// </summary>
        public static byte[] FMessage(uint firingOrder, double maxPressure)
        {
            var body = StatusBlock(new uint[] { 1, 4, 0, 1, 0, 0, 0 }, new double[] { 1500, 10, 5 });
            body.AddRange(BitConverter.GetBytes(firingOrder));
            body.AddRange(new double[] { 1500, 1, 0, maxPressure, 15, 2, 500, 10, 9, 8.9, 0.1, 0, 0, 0, 0 }.SelectMany(Scaled));
            body.AddRange(Enumerable.Repeat(maxPressure, 1440).Concat(new double[2160]).SelectMany(Scaled));
            body.AddRange(new byte[37583 - 3 - body.Count]);
            return Message('F', body);
        }
    }
}
