// Plain stand-in for the ECHO data-acquisition device, a host we do not have. It listens on TCP
// port 8080, answers the client's hello with the static calibration message and then streams
// crank-angle (F), status (V) and, while "Force Time Domain" is 1, time-domain (T) messages in
// the layout that src/TcpClient.cs and src/Oscilloscope.cs read. What it sends is computed from
// the engine table it holds: a single-zone model of compression, a Wiebe combustion and expansion.
// The client's calibration commands change that table. Usage: EchoDevice.exe [calibration folder]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace EchoDevice
{
    class Program
    {
        const int PORT = 8080;
        const double RPM = 1500;
        const double INTAKE_PRESSURE = 0.95, EXHAUST_PRESSURE = 1.1, ATMOSPHERE = 1.01325; // bar
        const double FUEL_ENERGY = 900; // J per cycle
        const int FULL_SIZE_BYTES = 37583, SHARED_CHANNEL_BYTES = 5764;
        const int SAMPLES_PER_SECOND = 50000, SAMPLES_PER_T_MESSAGE = 1000;
        static readonly string[] SHARED_SENSORS = { "Manifold Pressure", "Current Probe" };

        // Each item is {index, name, value} or, for channels, {index, name, sensorType, assignedFO, gain, offset}.
        static List<string[]> analysisCal, engineCal, channelCal;
        static readonly object calLock = new object();
        static readonly Random random = new Random();

        static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Path.Combine("src", "firmware");
            analysisCal = ReadCsv(Path.Combine(folder, "analysis_calibration.csv"));
            engineCal = ReadCsv(Path.Combine(folder, "engine_calibration.csv"));
            channelCal = ReadCsv(Path.Combine(folder, "channel_calibration.csv"));

            var listener = new TcpListener(IPAddress.Loopback, PORT);
            listener.Start();
            Console.WriteLine("ECHO device stand-in listening on port " + PORT);
            while (true)
            {
                Socket client = listener.AcceptSocket();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static List<string[]> ReadCsv(string path)
        {
            return File.ReadAllLines(path).Where(line => line.Trim().Length > 0).Select(line => line.Split(',')).ToList();
        }

        static double Value(List<string[]> table, string name)
        {
            lock (calLock)
            {
                return Convert.ToDouble(table.First(item => item[1] == name)[2]);
            }
        }

        static void Serve(Socket client)
        {
            try
            {
                client.NoDelay = true;
                var buffer = new byte[4096];
                client.Receive(buffer); // the client's hello, "ECHO Client App"

                int numberOfCylinders;
                int[] sharedChannels;
                lock (calLock)
                {
                    numberOfCylinders = (int)Value(engineCal, "Number of Cylinders");
                    sharedChannels = Enumerable.Range(0, channelCal.Count).Where(i => SHARED_SENSORS.Contains(channelCal[i][2])).ToArray();
                    client.Send(Encoding.ASCII.GetBytes(StaticMessage()));
                }
                new Thread(() => ReadCommands(client)) { IsBackground = true }.Start();
                // The client reads the static message alone, so the stream starts a little later.
                Thread.Sleep(300);

                double engineAngle = 0;
                long sample = 0;
                // Each message reports how long the stand-in took to compute and to send the one
                // before, in µs, as its real-time and post analysis times.
                var analysisTimes = new double[2];
                var stopwatch = new Stopwatch();
                Action<Func<byte[]>> send = build =>
                {
                    stopwatch.Restart();
                    byte[] message = build();
                    analysisTimes[0] = stopwatch.Elapsed.TotalMilliseconds * 1000;
                    stopwatch.Restart();
                    client.Send(message);
                    analysisTimes[1] = stopwatch.Elapsed.TotalMilliseconds * 1000;
                };
                for (int cycle = 0; ; cycle++)
                {
                    if (Value(analysisCal, "Force Time Domain") == 1)
                    {
                        send(() => TimeDomainMessage(ref engineAngle, ref sample, cycle, analysisTimes));
                        Thread.Sleep(1000 * SAMPLES_PER_T_MESSAGE / SAMPLES_PER_SECOND);
                        continue;
                    }
                    for (int fo = 0; fo < numberOfCylinders; fo++)
                    {
                        send(() => CrankAngleMessage(fo, sharedChannels, cycle, analysisTimes));
                        Thread.Sleep(20 / numberOfCylinders + 1);
                    }
                    if (cycle % 10 == 0)
                    {
                        send(() => Message('V', StatusBlock(4, cycle, analysisTimes)));
                        Thread.Sleep(2);
                    }
                }
            }
            catch (Exception)
            {
                // The client closed the connection.
            }
            finally
            {
                client.Close();
            }
        }

        static string StaticMessage()
        {
            var message = new StringBuilder("||High Speed Data Analyzer|ECHO-STANDIN-01|");
            foreach (string[] item in analysisCal.Concat(engineCal).Concat(channelCal))
            {
                message.Append("<" + string.Join(",", item) + ">|");
            }
            return message.ToString();
        }

        /// <summary>
        /// Applies "||,index,value,name," (analysis), "|E,index,value,name,..." (engine) and
        /// "|C,index,name,sensorType,assignedFO,gain,offset,..." (channels).
        /// </summary>
        static void ReadCommands(Socket client)
        {
            var buffer = new byte[8192];
            try
            {
                int received;
                while ((received = client.Receive(buffer)) > 0)
                {
                    string text = Encoding.ASCII.GetString(buffer, 0, received);
                    foreach (Match command in Regex.Matches(text, @"\|(\||E|C),([^|]*)"))
                    {
                        string[] fields = command.Groups[2].Value.TrimEnd(',').Split(',');
                        lock (calLock)
                        {
                            if (command.Groups[1].Value == "C")
                            {
                                for (int i = 0; i + 5 < fields.Length; i += 6)
                                {
                                    channelCal[int.Parse(fields[i])] = fields.Skip(i).Take(6).ToArray();
                                }
                            }
                            else
                            {
                                List<string[]> table = command.Groups[1].Value == "E" ? engineCal : analysisCal;
                                for (int i = 0; i + 2 < fields.Length; i += 3)
                                {
                                    table[int.Parse(fields[i])][2] = fields[i + 1];
                                }
                            }
                        }
                        Console.WriteLine("Applied |" + command.Value.Substring(1));
                    }
                }
            }
            catch (Exception)
            {
                // The client closed the connection.
            }
        }

        static double Noise()
        {
            lock (random)
            {
                return random.NextDouble() - 0.5;
            }
        }

        static byte[] Message(char type, List<byte> body)
        {
            var message = new List<byte> { (byte)'|', (byte)type };
            message.AddRange(body);
            message.Add((byte)'|');
            return message.ToArray();
        }

        static uint Scaled(double value)
        {
            return (uint)Math.Max(0, (value + 1000) * 1000);
        }

        /// <summary>
        /// The 60 bytes that follow the letter of V, F and T messages: firmware version, state,
        /// last fault, sync attempts and failures, CAN sent and failed, engine RPM, real-time and
        /// post analysis times in µs, and 20 reserved bytes.
        /// </summary>
        static List<byte> StatusBlock(uint state, int cycle, double[] analysisTimes)
        {
            var block = new List<byte>();
            foreach (uint value in new uint[] { 476, state, 0, 1, 0, (uint)cycle, 0 })
            {
                block.AddRange(BitConverter.GetBytes(value));
            }
            foreach (double value in new[] { RPM, analysisTimes[0], analysisTimes[1] })
            {
                block.AddRange(BitConverter.GetBytes(Scaled(value)));
            }
            block.AddRange(new byte[20]);
            return block;
        }

        /// <summary>
        /// Cylinder volume in m³ at a crank angle in degrees (0 = firing TDC), by the slider-crank
        /// relation.
        /// </summary>
        static double Volume(double angle, double bore, double stroke, double compressionRatio, double rRatio)
        {
            double area = Math.PI / 4 * bore * bore * 1e-6;
            double crank = stroke / 2 * 1e-3;
            double theta = angle * Math.PI / 180;
            double travel = crank * (1 - Math.Cos(theta)) + rRatio * crank - Math.Sqrt(Math.Pow(rRatio * crank, 2) - Math.Pow(crank * Math.Sin(theta), 2));
            return area * stroke * 1e-3 / (compressionRatio - 1) + area * travel;
        }

        /// <summary>
        /// One cycle of absolute pressure (bar) at -360..359.5 deg: intake, then compression and
        /// expansion with Wiebe heat release (single-zone energy balance), then exhaust; returns
        /// the volumes (m³) too.
        /// </summary>
        static double[] CylinderPressure(out double[] volume, out double gamma)
        {
            double bore = Value(engineCal, "Engine Bore (mm)"), stroke = Value(engineCal, "Engine Stroke (mm)");
            double compressionRatio = Value(engineCal, "Compression Ratio"), rRatio = Value(engineCal, "R Ratio (L/a)");
            gamma = Value(analysisCal, "Gamma");
            double energy = FUEL_ENERGY * (1 + 0.03 * Noise()), start = -8 + 2 * Noise();
            const double duration = 50;
            volume = new double[1440];
            var pressure = new double[1440];
            for (int i = 0; i < 1440; i++)
            {
                double angle = -360 + 0.5 * i;
                volume[i] = Volume(angle, bore, stroke, compressionRatio, rRatio);
                pressure[i] = angle < -180 ? INTAKE_PRESSURE : EXHAUST_PRESSURE;
            }
            double p = INTAKE_PRESSURE * 1e5;
            for (int i = 360; i <= 1080; i++)
            {
                double angle = -360 + 0.5 * i;
                double burnt = angle > start ? 1 - Math.Exp(-5 * Math.Pow((angle - start) / duration, 3)) : 0;
                double burntBefore = angle - 0.5 > start ? 1 - Math.Exp(-5 * Math.Pow((angle - 0.5 - start) / duration, 3)) : 0;
                if (i > 360)
                {
                    double dV = volume[i] - volume[i - 1];
                    double dQ = energy * (burnt - burntBefore);
                    p += ((gamma - 1) * dQ - gamma * p * dV) / volume[i];
                }
                pressure[i] = p / 1e5;
            }
            return pressure;
        }

        static byte[] CrankAngleMessage(int firingOrder, int[] sharedChannels, int cycle, double[] analysisTimes)
        {
            double[] pressure = CylinderPressure(out double[] volume, out double gamma);
            double intakeKelvin = Value(analysisCal, "Intake Temperature (degC)") + 273.15;
            double gasMass = INTAKE_PRESSURE * 1e5 * volume[360] / (287 * intakeKelvin);

            // Heat release rate (J/deg), pressure rise rate (bar/deg) and ringing intensity
            // (MW/m², from the rise rate in bar/s) at -180..179.5 deg.
            var heatReleaseRate = new double[720];
            var riseRate = new double[720];
            var ringing = new double[720];
            var cumulativeHeat = new double[720];
            for (int j = 0; j < 720; j++)
            {
                int i = j + 360;
                double dp = pressure[i + 1] - pressure[i - 1];
                double dV = volume[i + 1] - volume[i - 1];
                riseRate[j] = dp;
                heatReleaseRate[j] = (gamma / (gamma - 1) * pressure[i] * 1e5 * dV + 1 / (gamma - 1) * volume[i] * dp * 1e5);
                cumulativeHeat[j] = (j > 0 ? cumulativeHeat[j - 1] : 0) + heatReleaseRate[j] * 0.5;
                double temperature = pressure[i] * 1e5 * volume[i] / (gasMass * 287);
                double riseRatePerSecond = dp * 1e5 * RPM * 6;
                ringing[j] = Math.Pow(5e-5 * riseRatePerSecond, 2) / (2 * gamma * pressure[i] * 1e5) * Math.Sqrt(gamma * 287 * temperature) / 1e6;
            }
            double totalHeat = cumulativeHeat.Max();
            int ca50Index = Array.FindIndex(cumulativeHeat, q => q >= totalHeat / 2);
            int maxIndex = Array.IndexOf(pressure, pressure.Max());
            double displacement = volume.Max() - volume.Min();
            double grossWork = 0, netWork = 0;
            for (int i = 1; i < 1440; i++)
            {
                double work = (pressure[i] + pressure[i - 1]) / 2 * 1e5 * (volume[i] - volume[i - 1]);
                netWork += work;
                grossWork += i > 360 && i <= 1080 ? work : 0;
            }
            double grossImep = grossWork / displacement / 1e5, netImep = netWork / displacement / 1e5;

            var body = StatusBlock(4, cycle, analysisTimes);
            body.AddRange(BitConverter.GetBytes((uint)firingOrder));
            double[] results =
            {
                RPM + 5 * Noise(), INTAKE_PRESSURE, pressure[360] - INTAKE_PRESSURE,
                pressure[maxIndex] - ATMOSPHERE, -360 + 0.5 * maxIndex, riseRate.Max(), totalHeat / 2, -180 + 0.5 * ca50Index,
                grossImep, netImep, grossImep - netImep,
                190, 0, 190, 0 // valve durations and shifts (deg), fixed by the camshaft
            };
            var values = results.Concat(pressure.Select(p => p - ATMOSPHERE)).Concat(heatReleaseRate).Concat(riseRate).Concat(ringing).ToList();
            lock (calLock)
            {
                for (int s = 0; s < sharedChannels.Length; s++)
                {
                    string[] channel = channelCal[sharedChannels[s]];
                    double gain = Convert.ToDouble(channel[4]), offset = Convert.ToDouble(channel[5]);
                    values.Add(s);
                    values.AddRange(Enumerable.Range(0, 1440).Select(i => (SharedVolts(sharedChannels[s], -360 + 0.5 * i) + offset) * gain));
                }
            }
            foreach (double value in values)
            {
                body.AddRange(BitConverter.GetBytes(Scaled(value)));
            }
            body.AddRange(new byte[FULL_SIZE_BYTES + SHARED_CHANNEL_BYTES * sharedChannels.Length - 3 - body.Count]);
            return Message('F', body);
        }

        /// <summary>
        /// A plain wave (volts) for a shared channel: one period per cylinder event over the cycle.
        /// </summary>
        static double SharedVolts(int channel, double angle)
        {
            return 2.5 + Math.Sin((angle * Value(engineCal, "Number of Cylinders") / 2 + 45 * channel) * Math.PI / 180);
        }

        /// <summary>
        /// 1000 samples (20 ms) of the 8 analog channels as raw counts ((volts + 10) * 100000) and
        /// the crank-tooth and cam counters, continuing at engineAngle.
        /// </summary>
        static byte[] TimeDomainMessage(ref double engineAngle, ref long sample, int cycle, double[] analysisTimes)
        {
            double[] pressure = CylinderPressure(out _, out _);
            int numberOfCylinders = (int)Value(engineCal, "Number of Cylinders");
            double teeth = Value(engineCal, "Number of Regular CRANK Tooth") + Value(engineCal, "Number of Missing CRANK Tooth");
            string[][] channels;
            lock (calLock)
            {
                channels = channelCal.Select(c => (string[])c.Clone()).ToArray();
            }
            var body = StatusBlock(6, cycle, analysisTimes);
            body.AddRange(BitConverter.GetBytes((uint)(SAMPLES_PER_T_MESSAGE * 10)));
            for (int n = 0; n < SAMPLES_PER_T_MESSAGE; n++, sample++)
            {
                engineAngle = (engineAngle + RPM * 6.0 / SAMPLES_PER_SECOND) % 720;
                for (int ch = 0; ch < 8; ch++)
                {
                    double gain = Convert.ToDouble(channels[ch][4]), offset = Convert.ToDouble(channels[ch][5]);
                    int firingOrder = Convert.ToInt32(channels[ch][3]);
                    double volts = 0.001 * Noise();
                    if (channels[ch][2] == "Cylinder Pressure" && firingOrder >= 0)
                    {
                        double angle = (engineAngle - 720.0 * firingOrder / numberOfCylinders + 1080) % 720 - 360;
                        volts += (pressure[(int)((angle + 360) * 2)] - ATMOSPHERE) / gain - offset;
                    }
                    else if (SHARED_SENSORS.Contains(channels[ch][2]))
                    {
                        volts += SharedVolts(ch, engineAngle - 360);
                    }
                    body.AddRange(BitConverter.GetBytes((uint)((volts + 10) * 100000)));
                }
                body.AddRange(BitConverter.GetBytes((uint)Math.Floor(sample * RPM / 60 * teeth / SAMPLES_PER_SECOND)));
                body.AddRange(BitConverter.GetBytes((uint)Math.Floor(sample * RPM / 120 / SAMPLES_PER_SECOND)));
            }
            return Message('T', body);
        }
    }
}
