/*
 * Generates synthetic engine data on a background thread in place of a device connection, with no
 * network I/O. StartConnection starts a loop that first reports a fixed calibration set through a
 * callback. It then builds one message about every 20 ms: in analysis mode, an AnalysisResult plus
 * pressure, heat-release, pressure-rise-rate and ringing curves made from CSV reference curves
 * with random noise, advancing the firing order one cylinder per message; in time-domain mode,
 * only the status message is refreshed. Each result goes to a buffer drained by
 * GetAnalysisResultBuffer, to lastCycleData directly or after averaging, and to the recording
 * array while recording. Scope settings and time-domain data pass through to an Oscilloscope.
 * Callers read flags and arrays that the generator thread writes; only the result buffer is
 * locked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Linq;

namespace HighSpeedDataAnalyzer
{
    class MockTcpClient
    {
        /// <summary>
        /// Divisor for the firing-order rotation and size for newly created recorded cycles;
        /// lastCycleData and sumOfCycleData keep the size they had at construction.
        /// </summary>
        public int actualNumOfCylinders = NUMBER_OF_CYLINDERS;
        public int numberOfSharedAnalogCh;

        public const string HOSTANME = "hsda.local";
        /// <summary>
        /// Capacity of both the result buffer and the recording array; startRecording clamps
        /// requests to it so the recording index stays in range.
        /// </summary>
        public const int MAX_NUMBER_OF_CYCLES = 5001;
        public const int MAX_AVE_CYCLE_SIZE = 50;
        public const int NUMBER_OF_CYLINDERS = 4;
        public const int MAX_NUMBER_OF_CHANNELS = 8;
        public const int NUMBER_OF_ANALYSIS_CAL = 10;
        public const int NUMBER_OF_ENGINE_CAL = 9;
        public const int NUMBER_OF_CHANNEL_CAL = 8;
        public const int NUMBER_OF_ANALOG_INPUTS = 8;
        public const int NUMBER_OF_COUNTER_INPUTS = 2;
        /// <summary>
        /// 1440 points at 0.5-degree steps cover the -360 to 359.5 degree pressure trace; 720
        /// points cover -180 to 179.5 for heat release.
        /// </summary>
        public const int PRESSURE_ARRAY_SIZE = 1440;
        public const int HEAT_RELEASE_ARRAY_SIZE = 720;

        private const int MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER = 1000000;
        private const string DATA_PROCESSING_ERROR = "Error processing data. Check software and firmware compatibility.";
        private const int DATA_PROCESSING_ERROR_ID1 = 401;

        private CycleData[] cycleDataRecordingArray;
        private uint firingOrder;
        private System.Action<bool> updateConnectionStatus;
        private System.Action<string, int> updateStatusCallback;
        private System.Action<IList<CalItem>, IList<CalItem>> updateCalCallback;
        private System.Action recordingDoneCallback;
        private System.Action<TimeDomainData> recordingDoneCallbackTD;
        private bool isRunning;
        private bool receivedStaticData;
        private bool isConnected;
        private bool isTcpAlive;
        private VseMessage vseMessage;
        private CycleData lastCycleData;
        /// <summary>
        /// One 1440-point row per shared channel, indexed by firing order; null until
        /// UpdateNumberOfSharedAnalog creates it.
        /// </summary>
        private double[][] sharedAnalogDataArray;
        private CycleData sumOfCycleData;
        /// <summary>
        /// Full cycles summed so far in the current averaging block; compared against
        /// numCyclesAveragedRequired, which starts at 1 while averaging stays off until
        /// updateNumAveCycleRequired gets more than 1.
        /// </summary>
        private uint numCyclesAveraged;
        private uint numCyclesAveragedRequired;
        private bool isAveraging;
        /// <summary>
        /// Averaging gate: true while the current block is still collecting cylinders, false for
        /// the one message after a block completes, which then resets the block.
        /// </summary>
        private bool isWaitingForNewCylinderData;
        /// <summary>
        /// Stays true until a firing-order-0 message arrives, so each averaging block starts with
        /// the first cylinder; isWaitingForNewCycle does the same for recording.
        /// </summary>
        private bool isWaitingForNewAverageCycle;
        private bool isRecording;
        private uint numCyclesRecorded;
        private uint numberOfCyclesToRecord;
        private bool isWaitingForNewCycle;
        private bool freshAngularDataAvailable;
        private bool timeDomain;

        private double[] pressure = new double[PRESSURE_ARRAY_SIZE];
        /// <summary>
        /// Reference curves of 360 points each, placed in the middle half of the 720-point output
        /// arrays.
        /// </summary>
        private double[] hr = new double[HEAT_RELEASE_ARRAY_SIZE / 2];
        private double[] prr = new double[HEAT_RELEASE_ARRAY_SIZE / 2];
        private double[] ri = new double[HEAT_RELEASE_ARRAY_SIZE / 2];
        /// <summary>
        /// Rows 0-4 and both counter rows are filled from up to 5000 lines of TimeDom.csv; rows 5-7
        /// stay zero.
        /// </summary>
        private double[,] analogIn = new double[NUMBER_OF_ANALOG_INPUTS, 5000];
        private int[,] counterIn = new int [NUMBER_OF_COUNTER_INPUTS, 5000];
        private Random rand;
        private Oscilloscope scope;

        /// <summary>
        /// Results are written at numOfAnalysisResultBuffer by the generator thread and read from
        /// index 0 by GetAnalysisResultBuffer, both under a lock on this array.
        /// </summary>
        private AnalysisResult[] analysisResultArray;
        private bool isAnalysisResultAvailable;
        private int numOfAnalysisResultBuffer;


        public MockTcpClient(System.Action<bool> updateConnectionStatus,
            System.Action<string, int> updateStatusCallback,
            System.Action<IList<CalItem>, IList<CalItem>> updateCalCallback,
            System.Action recordingDoneCallback,
            System.Action<TimeDomainData> recordingDoneCallbackTD)
        {
            isRunning = false;
            receivedStaticData = false;
            this.updateConnectionStatus = updateConnectionStatus;
            this.updateStatusCallback = updateStatusCallback;
            this.updateCalCallback = updateCalCallback;
            this.recordingDoneCallback = recordingDoneCallback;
            this.recordingDoneCallbackTD = recordingDoneCallbackTD;
            lastCycleData = new CycleData(actualNumOfCylinders);
            sumOfCycleData = new CycleData(actualNumOfCylinders);
            numCyclesAveraged = 0;
            numCyclesAveragedRequired = 1;
            isAveraging = false;
            isWaitingForNewCylinderData = true;
            isWaitingForNewAverageCycle = true;
            analysisResultArray = new AnalysisResult[MAX_NUMBER_OF_CYCLES];
            isAnalysisResultAvailable = false;
            numOfAnalysisResultBuffer = 0;
            cycleDataRecordingArray = new CycleData[MAX_NUMBER_OF_CYCLES];
            numCyclesRecorded = 0;
            isRecording = false;
            isWaitingForNewCycle = true;
            rand = new Random();

            // A missing file or unparsable line throws here, out of the constructor.
            readMockData();

            double[] tmp = new double[MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER];
            double[][] analoTimeDom = new double[NUMBER_OF_ANALOG_INPUTS][];
            double[][] counterTimeDom = new double[NUMBER_OF_COUNTER_INPUTS][];
            for (int i = 0; i < NUMBER_OF_ANALOG_INPUTS; i++)
            {
                analoTimeDom[i] = new double[MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER];
            }
            for (int i = 0; i < NUMBER_OF_COUNTER_INPUTS; i++)
            {
                counterTimeDom[i] = new double[MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER];
            }

            // The scope reports finished captures through ScopeStatusEventHandler, which forwards
            // them to recordingDoneCallbackTD.
            scope = new Oscilloscope(ScopeStatusEventHandler);
        }

        /// <summary>
        /// Each call starts a new thread; it is a foreground thread, so it keeps the process alive
        /// until TCP_Stop clears isRunning.
        /// </summary>
        public void StartConnection()
        {
            isTcpAlive = true;
            isRunning = true;
            Thread bgThread = new Thread(readDataFromServer);
            bgThread.Start();
        }

        /// <summary>
        /// The loop ends after its current pass, not at once; clearing receivedStaticData makes the
        /// next StartConnection send the calibration set again.
        /// </summary>
        public void TCP_Stop()
        {
            isConnected = false;
            isTcpAlive = false;
            isRunning = false;
            receivedStaticData = false;
            updateConnectionStatus(false);
        }

        /// <summary>
        /// Any exception ends the loop and the thread: a MessageProcessingException reports its own
        /// status and code, anything else the generic error with code 401.
        /// </summary>
        private void readDataFromServer()
        {
            try
            {
                while (isRunning)
                {
                    if (!receivedStaticData)
                    {
                        processStaticData();
                    }
                    else
                    {
                        processMessage();
                        // About 50 messages per second, so with four cylinders a full cycle takes
                        // at least 80 ms.
                        Thread.Sleep(20);
                    }
                }
            }
            catch (MessageProcessingException me)
            {
                updateStatusCallback(me.getStatus(), me.getCode());
            }
            catch (Exception e)
            {
                updateStatusCallback(DATA_PROCESSING_ERROR, DATA_PROCESSING_ERROR_ID1);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Runs once per connection and hands both lists to updateCalCallback; the first list mixes
        /// ten analysis items indexed 0-9 with engine items that all carry index 0.
        /// </summary>
        private void processStaticData()
        {
            /* CalItem(index, name, value) */
            IList<CalItem> analysisWindows = new List<CalItem>();
            analysisWindows.Add(new CalItem(0, "Cyl Pressure Filter Type", 1));
            analysisWindows.Add(new CalItem(1, "Heat Release Analysis Lower Bound", -15));
            analysisWindows.Add(new CalItem(2, "Heat Release Analysis Upper Bound", 30));
            analysisWindows.Add(new CalItem(3, "Intake Temperature (degC)", 40));
            analysisWindows.Add(new CalItem(4, "Gamma", 1.35));
            analysisWindows.Add(new CalItem(5, "Enable E-Stop", 1));
            analysisWindows.Add(new CalItem(6, "E-Stop Cyl Pressure Limit (bar)", 180));
            analysisWindows.Add(new CalItem(7, "Force Time Domain", 0));
            analysisWindows.Add(new CalItem(8, "Unique CAM Edge Shift (ATDC)", 0));
            analysisWindows.Add(new CalItem(9, "TDC Shift (ATDC)", 0));
            analysisWindows.Add(new CalItem(0, "Number of Cylinders", 4));
            analysisWindows.Add(new CalItem(0, "Engine Bore (mm)", 85.4));
            analysisWindows.Add(new CalItem(0, "Engine Stroke (mm)", 96));
            analysisWindows.Add(new CalItem(0, "Compression Ratio", 17.3));
            analysisWindows.Add(new CalItem(0, "R Ratio (L/a)", 3.35));
            analysisWindows.Add(new CalItem(0, "Number of Regular CRANK Tooth", 58));
            analysisWindows.Add(new CalItem(0, "Number of Missing CRANK Tooth", 2));
            analysisWindows.Add(new CalItem(0, "Firing Order #1 TDC Location (deg)", 108));
            analysisWindows.Add(new CalItem(0, "Significant CAM Tooth Location (deg)", 70));
            /* CalItem(index, name, sensorType, assignedFO, value, offset) */
            IList<CalItem> sensors = new List<CalItem>();
            // The four cylinder-pressure channels get firing orders 0-3, one each; the other
            // channels all use firing order 0.
            sensors.Add(new CalItem(0, "CH1", "Cylinder Pressure", 0, 20, 0));
            sensors.Add(new CalItem(1, "CH2", "Cylinder Pressure", 1, 20, 0));
            sensors.Add(new CalItem(2, "CH3", "Cylinder Pressure", 2, 20, 0));
            sensors.Add(new CalItem(3, "CH4", "Cylinder Pressure", 3, 20, 0));
            sensors.Add(new CalItem(4, "CH5", "Manifold Pressure", 0, 1, 0));
            sensors.Add(new CalItem(5, "CH6", "Current Probe", 0, 1, 0));
            sensors.Add(new CalItem(6, "CH7", "Current Probe", 0, 1, 0));
            sensors.Add(new CalItem(7, "CH8", "Current Probe", 0, 1, 0));
            receivedStaticData = true;
            updateCalCallback(analysisWindows, sensors);
        }

        private void processMessage()
        {
            // timeDomain is set by processCalChanges from the 'Force' calibration item.
            if (!timeDomain) { // Analysis Mode
                processAnalysisResults();
            }
            else // Time-Domain Mode
            {
                processTimeDomainMessage();
            }
        }

        private void processVersionStateErrorMessage()
        {
            vseMessage = extractVseMessage();
        }

        private VseMessage extractVseMessage()
        {
            VseMessage vseMsg = new VseMessage();
            vseMsg.serialNumber = "E10D12MKS";
            // Composed as 4·1000 + 1·100 + 0 = 4100.
            vseMsg.firmwareVersion = (4 * 1000 + 1 * 100 + 0 * 1);
            vseMsg.state = VseMessage.HsdaState.RUNNING;
            vseMsg.lastFaultCode = VseMessage.HsdaFaultCode.NO_ERROR;
            vseMsg.numberOfSyncAttempts = 1;
            vseMsg.numberOfSyncFailures = 0;
            vseMsg.numberOfCanSent = 7131;
            vseMsg.numberOfCanFailed = 0;
            // Jitter below 0.01 makes consecutive messages differ, e.g. 1800.004.
            vseMsg.engineRPM = 1800 + rand.NextDouble() / 100;
            vseMsg.realtimeAnalysisTime = 324 + rand.NextDouble() / 100;
            vseMsg.postAnalysisTime = 627 + rand.NextDouble() / 100;
            return vseMsg;
        }

        private void processTimeDomainMessage()
        {
            vseMessage = extractVseMessage();
        }

        private void readMockData()
        {
            string line;
            // histogram data from pressure
            StreamReader sr = new StreamReader(@"C:\Users\devuser\Documents\GitHub\Echo\TestData\mock_data\MockP.csv");
            int i = 0;
            while ((line = sr.ReadLine()) != null)
            {
                pressure[i] = Double.Parse(line);
                i++;
            }
            sr.Close();
            sr = new StreamReader(@"C:\Users\devuser\Documents\GitHub\Echo\TestData\mock_data\MockHR.csv");
            i = 0;
            while ((line = sr.ReadLine()) != null)
            {
                hr[i] = Double.Parse(line);
                i++;
            }
            sr.Close();
            sr = new StreamReader(@"C:\Users\devuser\Documents\GitHub\Echo\TestData\mock_data\MockPRR.csv");
            i = 0;
            while ((line = sr.ReadLine()) != null)
            {
                prr[i] = Double.Parse(line);
                i++;
            }
            sr.Close();
            sr = new StreamReader(@"C:\Users\devuser\Documents\GitHub\Echo\TestData\mock_data\TimeDom.csv");
            i = 0;
            // Columns 0-4 go to analog rows 0-4 and columns 5-6 to the two counters; reading stops
            // after 5000 rows, and a row with fewer than seven fields throws.
            while ((line = sr.ReadLine()) != null && i < 5000)
            {
                string[] data = line.Split(',');
                analogIn[0, i] = Double.Parse(data[0]);
                analogIn[1, i] = Double.Parse(data[1]);
                analogIn[2, i] = Double.Parse(data[2]);
                analogIn[3, i] = Double.Parse(data[3]);
                analogIn[4, i] = Double.Parse(data[4]);
                counterIn[0, i] = Int32.Parse(data[5]);
                counterIn[1, i] = Int32.Parse(data[6]);
                i++;
            }
            sr.Close();
            sr = new StreamReader(@"C:\Users\devuser\Documents\GitHub\Echo\TestData\mock_data\MockRI.csv");
            i = 0;
            while ((line = sr.ReadLine()) != null)
            {
                ri[i] = Double.Parse(line);
                i++;
            }
            sr.Close();
        }

        private void processAnalysisResults()
        {
            vseMessage = extractVseMessage();
            // firingOrder starts at 0, so with four cylinders the sequence is 1, 2, 3, 0, 1; a
            // cylinder count of 0 makes this throw and end the loop.
            firingOrder = (firingOrder + 1) % ((uint)actualNumOfCylinders);
            if (firingOrder >= 0 && firingOrder < actualNumOfCylinders)
            {
                AnalysisResult ar = new AnalysisResult();
                ar.firingOrder = firingOrder;
                ar.engineSpeed = (2000 + firingOrder + rand.NextDouble());
                ar.pressureManifold = (0.003 + 0.2 * rand.NextDouble());
                ar.pressureShift = (-0.257 + 0.2 * rand.NextDouble());
                ar.maxPressure = (81.6 + 0.2 * rand.NextDouble());
                ar.maxPressureAngle = (6 + 0.2 * rand.NextDouble());
                ar.maxPressureRiseRate = (7.092 + 0.2 * rand.NextDouble());
                ar.heatRelease50 = (233.753+2*rand.NextDouble());
                ar.crankAngle50 = (3.858 + 0.1 * rand.NextDouble());
                ar.grossImep = (2.898 + 0.1 * rand.NextDouble());
                ar.netImep = (2.523 + 0.1 * rand.NextDouble());
                ar.pumpingLoss = (ar.grossImep - ar.netImep);
                ar.intakeValveDuration = 170d;
                ar.intakeValveShift = 10d;
                ar.exhaustValveDuration = 186d;
                ar.exhaustValveShift = -10d;

                // The index wraps to 0 after 5001 entries, so results not drained in time are
                // overwritten from the start.
                lock (analysisResultArray)
                {
                    analysisResultArray[numOfAnalysisResultBuffer++] = ar;
                    if (numOfAnalysisResultBuffer >= MAX_NUMBER_OF_CYCLES)
                    {
                        numOfAnalysisResultBuffer = 0;
                    }

                    isAnalysisResultAvailable = true;
                }
                // Each pressure point takes the reference shifted by a random 0-4 samples plus up
                // to 0.5 of noise; for example, i = 1438 with rn = 3 gives n = 1441, clamped to
                // the last index 1439.
                double theta = -360;
                double[] pTheta = new double[PRESSURE_ARRAY_SIZE];
                double[] pValue = new double[PRESSURE_ARRAY_SIZE];
                int rn = rand.Next(5);
                for (int i = 0; i < PRESSURE_ARRAY_SIZE; i++)
                {
                    int n = i + rn;
                    if (n > 1439)
                    {
                        n = 1439;
                    }
                    pTheta[i] = theta;
                    pValue[i] = pressure[n] + 0.5 * rand.NextDouble();
                    theta += 0.5;
                }
                theta = -180;
                double[] hrTheta = new double[HEAT_RELEASE_ARRAY_SIZE];
                double[] hrValue = new double[HEAT_RELEASE_ARRAY_SIZE];
                double[] prrValue = new double[HEAT_RELEASE_ARRAY_SIZE];
                double[] riValue = new double[HEAT_RELEASE_ARRAY_SIZE];
                // The 360 reference points fill i = 180 to 539, i.e. -90 to 89.5 degrees; the rest
                // is noise only.
                for (int i = 0; i < HEAT_RELEASE_ARRAY_SIZE; i++)
                {
                    hrTheta[i] = theta;
                    double r = rand.NextDouble();
                    int n = i - 180;
                    if (n >= 0 && n < 360)
                    {
                        hrValue[i] = (hr[n] + 2 * r);
                        prrValue[i] = (prr[n] + 0.5 * r);
                        riValue[i] = (ri[n] + 0.1 * r);
                    }
                    else
                    {
                        hrValue[i] = (2 * r);
                        prrValue[i] = (0.5 * r);
                        riValue[i] = (0.1 * r);
                    }
                    theta += 0.5;
                }

                // Generate shared analog data
                int no_offset = (int)firingOrder;
                // Precondition: UpdateNumberOfSharedAnalog must have created at least
                // actualNumOfCylinders rows; otherwise the exception reaches readDataFromServer's
                // generic catch and generation stops.
                for (int i = 0; i < PRESSURE_ARRAY_SIZE; i++)
                {
                    sharedAnalogDataArray[no_offset][i] = (pValue[i] + rand.NextDouble()) / 100.0;
                }

                ar.maxRingingIntensity = riValue.Max<double>();

                // numCyclesRecorded is stamped as the cycle number even when not recording.
                CylinderData cd = new CylinderData(numCyclesRecorded, firingOrder, ar, pTheta, pValue, hrTheta, hrValue, prrValue, riValue);
                // Example with 3 required and 4 cylinders: messages are skipped until firing order
                // 0; the first cycle's cylinders are added, the next two cycles are summed, and
                // during the third each cylinder's average goes into lastCycleData. After cylinder
                // 3 of that cycle the gate closes; the next message only resets the block and its
                // data is dropped, so the next block starts one cycle later.
                if (isAveraging)
                {
                    if (isWaitingForNewCylinderData)
                    {
                        if ((isWaitingForNewAverageCycle && firingOrder == 0) || !isWaitingForNewAverageCycle)
                        {
                            isWaitingForNewAverageCycle = false;
                            if (numCyclesAveraged == 0)
                            {
                                sumOfCycleData.addCylinder(cd);
                            }
                            else
                            {
                                sumOfCycleData.sumCylinderData(cd);
                            }
                            if (numCyclesAveraged == (numCyclesAveragedRequired - 1))
                            {
                                lastCycleData.addCylinder(sumOfCycleData.averageSumData(cd.firingOrder, numCyclesAveragedRequired));
                                freshAngularDataAvailable = true;
                            }
                            if (firingOrder == actualNumOfCylinders - 1)
                            {
                                numCyclesAveraged++;
                                if (numCyclesAveraged == numCyclesAveragedRequired)
                                {
                                    isWaitingForNewCylinderData = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        numCyclesAveraged = 0;
                        isWaitingForNewCylinderData = true;
                        isWaitingForNewAverageCycle = true;
                    }
                }
                else
                {
                    lastCycleData.addCylinder(cd);
                    freshAngularDataAvailable = true;
                }

                if (isRecording)
                {
                    // Recording also waits for firing order 0 so each stored CycleData begins with
                    // the first cylinder; shared-analog rows are copied once, after the last
                    // cylinder.
                    if ((isWaitingForNewCycle && firingOrder == 0) || !isWaitingForNewCycle)
                    {
                        isWaitingForNewCycle = false;
                        // Entries from an earlier recording are not cleared, so an existing one is
                        // reused and added to.
                        if (cycleDataRecordingArray[numCyclesRecorded] == null)
                        {
                            cycleDataRecordingArray[numCyclesRecorded] = new CycleData(actualNumOfCylinders, numberOfSharedAnalogCh);
                        }
                        cycleDataRecordingArray[numCyclesRecorded].addCylinder(cd);

                        if (firingOrder == actualNumOfCylinders - 1)
                        {
                            cycleDataRecordingArray[numCyclesRecorded].addSharedAnalog(sharedAnalogDataArray, numberOfSharedAnalogCh);
                            numCyclesRecorded++;
                            isWaitingForNewCycle = true;
                            // A zero target ends the recording after the first cycle.
                            if (numCyclesRecorded >= numberOfCyclesToRecord)
                            {
                                isRecording = false;
                                // Called on the generator thread.
                                recordingDoneCallback();
                            }
                        }
                    }
                }
            }
        }

        public void startRecording(uint numberOfCyclesToRecord)
        {
            // 5001 is the array length, so numCyclesRecorded never indexes past the end before
            // recording stops.
            this.numberOfCyclesToRecord = Math.Min(MAX_NUMBER_OF_CYCLES, numberOfCyclesToRecord);
            numCyclesRecorded = 0;
            isWaitingForNewCycle = true;
            isRecording = true;
        }

        public void stopRecording()
        {
            isRecording = false;
        }

        public void processCalChanges(CalItem calItem)
        {
            // A value above 0 switches the generator to time-domain mode, and 0 or below switches
            // it back to analysis mode.
            if (calItem.name.StartsWith("Force"))
            {
                timeDomain = calItem.value > 0.0;
            }
            byte[] bytesToSend = ASCIIEncoding.ASCII.GetBytes("||," + calItem.calIndex.ToString() + "," + calItem.value.ToString() + "," + calItem.name + ",");
        }

        /// <summary>
        /// Returns true for any list, empty included.
        /// </summary>
        public bool processEngineCalChanges(IList<CalItem> calItems)
        {
            byte[] bytesToSend = ASCIIEncoding.ASCII.GetBytes("|C,");
            foreach (CalItem calItem in calItems)
            {
                byte[] body = ASCIIEncoding.ASCII.GetBytes(calItem.calIndex.ToString() + "," + calItem.value.ToString() + "," + calItem.name + ",");
                bytesToSend = bytesToSend.Concat(body).ToArray();
            }
            return true;
        }

        public bool processChannelCalChanges(IList<CalItem> calItems)
        {
            byte[] bytesToSend = ASCIIEncoding.ASCII.GetBytes("|C,");
            foreach (CalItem calItem in calItems)
            {
                byte[] body = ASCIIEncoding.ASCII.GetBytes(calItem.calIndex.ToString() + "," + calItem.name + "," + calItem.sensorType + "," +
                    calItem.assignedFO.ToString() + "," + calItem.value.ToString() + ",");
                bytesToSend = bytesToSend.Concat(body).ToArray();
            }
            return true;
        }

        public VseMessage getVseMessage()
        {
            return vseMessage;
        }

        /// <summary>
        /// Returns the live object the generator thread keeps updating, not a snapshot.
        /// </summary>
        public CycleData getLastCycleData()
        {
            freshAngularDataAvailable = false;
            return lastCycleData;
        }

        public TimeDomainData GetTimeDomainData()
        {
            return scope.GetTimeDomainData();
        }

        public bool IsAngularDomainDataAvailable
        {
            get { return freshAngularDataAvailable; }
        }

        /// <summary>
        /// Returns all 5001 entries; only the first getNumberOfCyclesRecorded belong to the latest
        /// recording.
        /// </summary>
        public CycleData[] getRecordedCycles()
        {
            return cycleDataRecordingArray;
        }

        public uint getNumberOfCyclesRecorded()
        {
            return numCyclesRecorded;
        }

        public bool getIsRecording()
        {
            return isRecording;
        }

        public int getMaxAveCycleSize()
        {
            return MAX_AVE_CYCLE_SIZE;
        }

        /// <summary>
        /// A value of 0 or 1 turns averaging off without touching the block counters; a larger
        /// value restarts collection at the next firing order 0 and hides data until the first
        /// average is ready.
        /// </summary>
        public void updateNumAveCycleRequired(uint num)
        {
            if (num > 1)
            {
                isAveraging = true;
                numCyclesAveraged = 0;
                numCyclesAveragedRequired = num;
                isWaitingForNewCylinderData = true;
                isWaitingForNewAverageCycle = true;
                freshAngularDataAvailable = false;

            }
            else
            {
                isAveraging = false;
            }
        }

        /// <summary>
        /// Takes effect on the next message's modulo and on newly created recorded cycles;
        /// CycleData objects already built keep their size.
        /// </summary>
        public void updateActualNumOfCylinders(int num)
        {
            actualNumOfCylinders = num;
        }

        public void UpdateScopeDuration(double duration)
        {
            scope.UpdateTotalDurationRequired(duration);
        }

        public void UpdateTriggerMode(int mode)
        {
            scope.UpdateTriggerMode(mode);
        }

        public void UpdateTriggerEdge(int edge)
        {
            scope.UpdateTriggerEdge(edge);
        }

        public void UpdateTriggerChannelNumber(int chNum)
        {
            scope.UpdateTriggerChannelNumber(chNum);
        }

        public void UpdateTriggerLevel(double level)
        {
            scope.UpdateTriggerLevel(level);
        }

        public bool IsNewDataAvaible
        {
            get { return scope.isNewDataAvailable; }
        }

        public TimeDomainStats[] GetTimeDomainStats()
        {
            TimeDomainStats[] temp = scope.GetTimeDomainStats().GetTimeDomainStatsArray();
            return temp;
        }

        public void TcpResetScope()
        {
            scope.ResetScope();
        }

        /// <summary>
        /// Replaces all rows with new zeroed 1440-point arrays, discarding earlier data; the row
        /// count must cover every firing order the generator produces.
        /// </summary>
        public void UpdateNumberOfSharedAnalog(int num)
        {
            numberOfSharedAnalogCh = num;
            sharedAnalogDataArray = new double[num][];
            for (int j = 0; j < num; j++)
            {
                sharedAnalogDataArray[j] = new double[PRESSURE_ARRAY_SIZE];
            }
        }

        public int NumberOfSharedAnalogs
        {
            get { return numberOfSharedAnalogCh; }
        }

        public double[][] GetSharedAnalogdata()
        {
            return sharedAnalogDataArray;
        }

        /// <summary>
        /// Returns a copy of the results pending since the last call, then empties the buffer.
        /// After a wrap, only entries after index 0 are counted, so older ones are lost. The
        /// generator thread stores no result meanwhile.
        /// </summary>
        public AnalysisResult[] GetAnalysisResultBuffer()
        {
            lock (analysisResultArray)
            {
                AnalysisResult[] result = new AnalysisResult[numOfAnalysisResultBuffer];
                for (int i = 0; i < numOfAnalysisResultBuffer; i++)
                {
                    result[i] = analysisResultArray[i];
                }
                isAnalysisResultAvailable = false;
                numOfAnalysisResultBuffer = 0;
                return result;
            }
        }

        public bool IsAnalysisResultAvailable
        {
            get { return isAnalysisResultAvailable; }
        }

        private void ScopeStatusEventHandler(TimeDomainData data)
        {
            recordingDoneCallbackTD(data);
        }

        public void CloseScope()
        {
            scope.isScopeAlive = false;
        }
    }
}
