/*
 * Talks to a high-speed data analyzer board over TCP. ConnectToServer resolves the host, connects
 * and sends a greeting, blocking on two static events, and then starts a read thread. That thread
 * parses one text message of static calibration data, then binary frames that open with '|' and a
 * type byte and close with '|'. V frames refresh the version and state block, T frames go to the
 * Oscilloscope, and F frames carry per-cylinder results that feed averaging, recording and the
 * analysis-result buffer. The UI thread polls getters and sends calibration commands on the same
 * socket; the only lock is around analysisResultArray.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;

namespace HighSpeedDataAnalyzer
{
    class TcpClient
    {
        /// <summary>
        /// Number of shared analog channel blocks at the end of each F frame. It sets the F frame
        /// length in getMessageLength and the number of blocks processAnalysisResults reads, so it
        /// has to match what the board sends or frame boundaries are misread.
        /// </summary>
        public int numberOfSharedAnalogCh = 0;
        /// <summary>
        /// ConnectToServer waits on these until ConnectCallback and SendCallback set them. Being
        /// static, they are shared by every instance.
        /// </summary>
        static ManualResetEvent connectDone = new ManualResetEvent(false);
        static ManualResetEvent sendDone = new ManualResetEvent(false);

        public const string HOSTANME = "hsda.local";
        private const int PORT_NUM = 8080;
        /// <summary>
        /// Capacity of cycleDataArray and analysisResultArray, and the cap startRecording puts on a
        /// recording length.
        /// </summary>
        public const int MAX_NUMBER_OF_CYCLES = 5001;
        public const int MAX_AVE_CYCLE_SIZE = 50;
        public const int NUMBER_OF_CYLINDERS = 4;
        public const int MAX_NUMBER_OF_CHANNELS = 8;
        public const int NUMBER_OF_ANALYSIS_CAL = 10;
        public const int NUMBER_OF_ENGINE_CAL = 9;
        public const int NUMBER_OF_CHANNEL_CAL = 8;
        /// <summary>
        /// 1440 pressure samples at 0.5 degree steps starting at -360 cover -360 to 359.5; 720
        /// heat-release samples starting at -180 cover -180 to 179.5.
        /// </summary>
        public const int PRESSURE_ARRAY_SIZE = 1440;
        public const int HEAT_RELEASE_ARRAY_SIZE = 720;
        /// <summary>
        /// Length of an F frame when numberOfSharedAnalogCh is 0; getMessageLength adds 4 * 1441
        /// bytes for each shared channel.
        /// </summary>
        private const int TCP_FULL_SIZE_BYTES = 37583;
        /// <summary>
        /// 2 bytes of header, ten 4-byte fields, 20 skipped bytes and the '|' tail: 2 + 40 + 20 + 1
        /// = 63. The block part ends at offset 62, where T and F frames continue.
        /// </summary>
        private const int TCP_VSE_MESSAGE_SIZE_BYTES = 63;
        public const int TCP_MAX_SIZE_BYTES = 60000;
        /// <summary>
        /// Per-trace sample count; each trace of doubles is 8,000,000 bytes.
        /// </summary>
        private const int MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER = 1000000;

        // Host name resolution error
        private const string HOSTNAME_RESOLUTION_ERROR = "Unable to connect. Make sure ECHO is plugged in and powered on. Or try to restart.";

        /// <summary>
        /// Each code goes to updateStatusCallback with the message string above it, so the UI can
        /// tell which check failed.
        /// </summary>
        private const int HOSTNAME_RESOLUTION_ERROR_ID1 = 101;

        // Connection error
        private const string CONNECTION_ERROR = "Unable to connect. Restart software and ECHO. Then try again.";

        private const int CONNECTION_ERROR_ID1 = 201;

        // TCP Client error
        private const string COMMUNICATION_ERROR = "Communication error. Restart software and ECHO. Then try again.";
        private const int COMMUNICATION_ERROR_ID1 = 301; // Obsolete
        /// <summary>
        /// 302 is a failed EndConnect, 306 a calibration Send that returned no bytes, 307 a failed
        /// EndSend.
        /// </summary>
        private const int COMMUNICATION_ERROR_ID2 = 302;
        private const int COMMUNICATION_ERROR_ID6 = 306;
        private const int COMMUNICATION_ERROR_ID7 = 307;

        // Message processing error
        private const string DATA_PROCESSING_ERROR = "Error processing data. Please restart the application. Ethernet connector might be loose. Or Check software and firmware compatibility.";
        /// <summary>
        /// 401 is any unexpected exception in the read loop, 402 a wrong banner, 403 a bracketed
        /// entry with the wrong field count, 404 a bad or overrunning shared channel block, 405 and
        /// 406 number parse failures, 407 static data with no analysis items, 408 a short block,
        /// 409 a short F frame.
        /// </summary>
        private const int DATA_PROCESSING_ERROR_ID1 = 401;
        private const int DATA_PROCESSING_ERROR_ID2 = 402;
        private const int DATA_PROCESSING_ERROR_ID3 = 403;
        private const int DATA_PROCESSING_ERROR_ID4 = 404;
        private const int DATA_PROCESSING_ERROR_ID5 = 405;
        private const int DATA_PROCESSING_ERROR_ID6 = 406;
        private const int DATA_PROCESSING_ERROR_ID7 = 407;
        private const int DATA_PROCESSING_ERROR_ID8 = 408;
        private const int DATA_PROCESSING_ERROR_ID9 = 409;

        // Read data thread error
        private const string READ_DATA_THREAD_ERROR = "Stopped. ";
        /// <summary>
        /// Reported when the read loop ends on a SocketException.
        /// </summary>
        private const int READ_DATA_THREAD_ERROR_ID1 = 501;

        /// <summary>
        /// Called with the connection state: the connect result, and false on every stop path.
        /// </summary>
        private Action<bool> updateConnectionStatus;
        private Action<string, int> updateStatusCallback;
        /// <summary>
        /// Receives the parsed analysis and channel calibration lists once the static message is
        /// accepted. It runs on the read thread.
        /// </summary>
        private Action<IList<CalItem>, IList<CalItem>> connectionStatusCallback;
        /// <summary>
        /// Called on the read thread when an angular recording reaches numberOfCyclesToRecord.
        /// </summary>
        private Action recordingDoneCallback;
        /// <summary>
        /// Called through ScopeStatusEventHandler when the scope delivers a capture.
        /// </summary>
        private Action<TimeDomainData> recordingDoneCallbackTD;

        private IPAddress hsdaIPAddress;
        private Socket clientSocket;
        /// <summary>
        /// Replaced with a new array whenever an incomplete frame is carried over, so it is not
        /// always the array the thread started with.
        /// </summary>
        private byte[] receiveBuffer;
        /// <summary>
        /// Count of bytes of an incomplete frame held at the start of receiveBuffer; the next
        /// Receive writes after them.
        /// </summary>
        private int bytesPending;
        /// <summary>
        /// Parse cursor shared by the extract and process methods. Each frame type sets it to 2,
        /// and the readers advance it by 4 per field.
        /// </summary>
        private int messagePosition;
        /// <summary>
        /// The read loop runs while this is true; it is set on a successful connect and cleared by
        /// TCP_Stop or when the peer closes.
        /// </summary>
        private bool isConnected;
        private bool isTcpAlive;
        /// <summary>
        /// Switches the read loop from text static-data parsing to binary frame parsing. TCP_Stop
        /// clears it, so a new connection expects static data again.
        /// </summary>
        private bool receivedStaticData;
        private VseMessage vseMessage;
        private CycleData[] cycleDataArray;
        /// <summary>
        /// Latest cycle shown to the UI: raw cylinders when not averaging, or averaged cylinders
        /// once an averaging round completes.
        /// </summary>
        private CycleData lastCycleData;
        /// <summary>
        /// Overwritten in place by every F frame, so readers see the most recent cycle's channel
        /// data.
        /// </summary>
        private double[][] sharedAnalogDataArray;
        /// <summary>
        /// Replaced by the second field of the static message and copied into every VseMessage.
        /// </summary>
        private string receivedSerialNumber = "12345678";
        /// <summary>
        /// Running per-cylinder sums for averaging, seeded on the first cycle of each round.
        /// </summary>
        private CycleData sumOfCycleData;
        private uint numCyclesAveraged = 0;
        /// <summary>
        /// Number of cycles per averaging round; only used when isAveraging is true.
        /// </summary>
        private uint numCyclesAveragedRequired = 1;
        private bool isAveraging = false;
        /// <summary>
        /// True while a round is being collected. When false, the next F frame only resets the
        /// counters.
        /// </summary>
        private bool isWaitingForNewCylinderData = true;
        private bool isWaitingForNewAverageCycle = true;
        /// <summary>
        /// Firing orders 0 to this value minus 1 are accepted, and the last one closes a cycle for
        /// averaging and recording.
        /// </summary>
        public int actualNumOfCylinders = NUMBER_OF_CYLINDERS;
        private TimeDomainData timeDomainData;

        private bool isRecording = false;
        /// <summary>
        /// Index of the cycle slot being filled in cycleDataArray, and the cycle number stamped
        /// into each CylinderData.
        /// </summary>
        private uint numCyclesRecorded = 0;
        private uint numberOfCyclesToRecord;
        /// <summary>
        /// Recording starts only at a firing order 0, so a recording never begins mid-cycle.
        /// </summary>
        private bool isWaitingForNewCycle = true;

        // fresh data refresh flag
        private bool freshAngularDataAvailable = false;

        // scope-related members
        private Oscilloscope scope;

        // Analysis result buffer
        private AnalysisResult[] analysisResultArray;
        /// <summary>
        /// Same start-at-firing-order-0 rule for analysis results; GetAnalysisResultBuffer sets it
        /// back to true.
        /// </summary>
        private bool isWaitingForNewARcycle = true;
        private bool isAnalysisResultAvailable = false;
        /// <summary>
        /// Next write index into analysisResultArray, which is also the count returned by
        /// GetAnalysisResultBuffer.
        /// </summary>
        private int numOfAnalysisResultBuffer = 0;

        // Ethernet read thread
        private Thread clientReadThread;

        public TcpClient(Action<bool> updateConnectionStatus,
                         Action<string,int> updateStatusCallback,
                         Action<IList<CalItem>, IList<CalItem>> connectionStatusCallback,
                         Action recordingDoneCallback,
                         Action<TimeDomainData> recordingDoneCallbackTD)
        {
            this.updateConnectionStatus = updateConnectionStatus;
            this.updateStatusCallback = updateStatusCallback;
            this.connectionStatusCallback = connectionStatusCallback;
            this.recordingDoneCallback = recordingDoneCallback;
            this.recordingDoneCallbackTD = recordingDoneCallbackTD;

            this.isConnected = false;
            this.isTcpAlive = true;
            this.receivedStaticData = false;
            this.messagePosition = 0;

            // Slots are created only when a cycle is recorded into them, so unused slots stay
            // null.
            this.cycleDataArray = new CycleData[MAX_NUMBER_OF_CYCLES];
            lastCycleData = new CycleData(actualNumOfCylinders);
            sumOfCycleData = new CycleData(actualNumOfCylinders);

            numCyclesAveraged = 0;
            numCyclesAveragedRequired = 1;
            isAveraging = false;
            isWaitingForNewCylinderData = true;
            isWaitingForNewAverageCycle = true;

            analysisResultArray = new AnalysisResult[MAX_NUMBER_OF_CYCLES];
            isWaitingForNewARcycle = true;
            isAnalysisResultAvailable = false;
            numOfAnalysisResultBuffer = 0;

            numCyclesRecorded = 0;
            numCyclesAveraged = 0;

            isRecording = false;
            isWaitingForNewCycle = true;

            // initialize time-domain message-related members
            double[] time = new double[MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER];
            // Eight channel traces, the time array and two trigger traces come to 11 × 8,000,000
            // bytes, about 88 MB, allocated at construction.
            double[][] analogTrace = new double[MAX_NUMBER_OF_CHANNELS][];
            double[][] analogTriggerDetectTrace = new double[2][];
            sharedAnalogDataArray = new double[MAX_NUMBER_OF_CHANNELS][];
            for (int iCh = 0; iCh < MAX_NUMBER_OF_CHANNELS; iCh++)
            {
                analogTrace[iCh] = new double[MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER];
                // Sized for eight channels here; UpdateNumberOfSharedAnalog replaces it with one
                // array per configured channel.
                sharedAnalogDataArray[iCh] = new double[PRESSURE_ARRAY_SIZE];
            }

            // always 2 for now (Trigger-in channel and/or pseudo pressure channel)
            for (int iCh = 0; iCh < 2; iCh++)
                analogTriggerDetectTrace[iCh] = new double[MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER];

            timeDomainData = new TimeDomainData(time, analogTrace, analogTriggerDetectTrace);

            // The scope reports finished captures through ScopeStatusEventHandler.
            scope = new Oscilloscope(ScopeStatusEventHandler);
        }

        // 1. Called from MainForm
        public void StartConnection()
        {
            // ConnectToServer runs on the caller's thread and blocks until both the connect and
            // the greeting send have finished.
            isTcpAlive = true;
            ConnectToServer();
        }

        private void ConnectToServer()
        {
            try
            {
                // The last IPv4 address in the list wins. If there is none, hsdaIPAddress stays as
                // it was, and a null address makes IPEndPoint throw ArgumentNullException, which
                // is reported as CONNECTION_ERROR.
                foreach (IPAddress ip in Dns.GetHostEntry(HOSTANME).AddressList)
                {
                    // Look for IPv4 only
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                        hsdaIPAddress = ip;
                }

                IPEndPoint remoteEP = new IPEndPoint(hsdaIPAddress, PORT_NUM);

                // A new socket is made for each connection attempt, and TCP_Stop closes the
                // previous one.
                clientSocket = new Socket(hsdaIPAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                // The events are static and shared by every connection, so they are reset before
                // each connect; otherwise the waits on a reconnect would return at once.
                connectDone.Reset();
                sendDone.Reset();
                clientSocket.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), clientSocket);
                connectDone.WaitOne();

                // The greeting is sent even if the connect failed. In that case Send's catch sets
                // sendDone so the wait below returns.
                Send(clientSocket, "ECHO Client App");
                sendDone.WaitOne();

                // When ConnectCallback failed, isConnected stays false, the connection is reported
                // as down and the read loop exits at once.
                updateConnectionStatus(isConnected);

                // The thread is not marked as a background thread. It owns all receiving and
                // parsing until isConnected turns false or an exception ends it.
                clientReadThread = new Thread(new ThreadStart(readDataFromServer));
                clientReadThread.Start();
            }
            catch (SocketException e)
            {
                // DNS resolution failures from Dns.GetHostEntry arrive here as SocketException.
                updateStatusCallback(HOSTNAME_RESOLUTION_ERROR, HOSTNAME_RESOLUTION_ERROR_ID1);
            }
            catch(System.ArgumentNullException e)
            {
                updateStatusCallback(CONNECTION_ERROR, CONNECTION_ERROR_ID1);
            }
            catch(Exception e)
            {

            }
        }

        /// <summary>
        /// Runs on a thread pool thread. isConnected is set before connectDone so the waiting
        /// thread sees the result, and both paths set the event so ConnectToServer is released.
        /// </summary>
        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                Socket client = (Socket)ar.AsyncState;
                client.EndConnect(ar);
                isConnected = true;
                connectDone.Set();
            }
            catch(Exception e)
            {
                connectDone.Set();
                updateStatusCallback(COMMUNICATION_ERROR, COMMUNICATION_ERROR_ID2);
            }
        }

        // 2. After a connection is made, send 'ECHO Client App' to connected host
        private void Send(Socket client, String data)
        {
            // The text is sent as ASCII bytes. A synchronous failure still sets sendDone so
            // ConnectToServer does not stay blocked.
            try
            {
                byte[] byteData = Encoding.ASCII.GetBytes(data);
                client.BeginSend(byteData, 0, byteData.Length, 0, new AsyncCallback(SendCallback), client);
            }
            catch(Exception e)
            {
                sendDone.Set();
            }
        }
        
        /// <summary>
        /// Completes the greeting send and releases ConnectToServer whether EndSend succeeds or
        /// throws.
        /// </summary>
        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                Socket client = (Socket)ar.AsyncState;
                int bytesSent = client.EndSend(ar);
                sendDone.Set();
            }
            catch(Exception e)
            {
                sendDone.Set();
                updateStatusCallback(COMMUNICATION_ERROR, COMMUNICATION_ERROR_ID7);
            }
        }

        /// <summary>
        /// Can be called from the UI thread or from the read thread. Closing the socket makes a
        /// Receive blocked on the read thread fail, which ends the loop.
        /// </summary>
        public void TCP_Stop()
        {
            isConnected = false;
            updateConnectionStatus(false);

            // Sometimes, this throws an exception
            try
            {
                if (clientSocket != null)
                {
                    if (clientSocket.Connected)
                        clientSocket.Shutdown(SocketShutdown.Both);
                    clientSocket.Close();
                }
            }
            catch(Exception e)
            {

            }

            // With receivedStaticData cleared, the next connection expects the static message
            // before any binary frames.
            isTcpAlive = false;
            receivedStaticData = false;
        }

        /* === TCP Client Thread === */
        // 3. Called right after a successful connection with the HSDA board by 'ConnectToServer()'
        private void readDataFromServer()
        {
            // Each connection starts with an empty 60000-byte buffer and nothing pending.
            receiveBuffer = new byte[TCP_MAX_SIZE_BYTES];
            bytesPending = 0;

            try
            {
                while (isConnected)
                {
                    // A return of 0 means the peer closed the connection. TCP_Stop clears
                    // isConnected, so the loop ends after the continue. A message that the last
                    // read cut short waits at the start of the buffer, and this read is appended.
                    int bytesReceived = clientSocket.Receive(receiveBuffer, bytesPending, receiveBuffer.Length - bytesPending, SocketFlags.None);
                    if (bytesReceived == 0)
                    {
                        isConnected = false;
                        updateConnectionStatus(false);
                        TCP_Stop();
                        continue;
                    }

                    // The initial message should be a static data set. This static data contains static
                    // analysis calibration constants, and those are displayed on the 'Engine Setup' dialog box.
                    // So, the program needs to receive the static data once.
                    if (!receivedStaticData)
                        processStaticData(receiveBuffer, bytesReceived);
                    else
                        processMessage(receiveBuffer, bytesPending + bytesReceived);
                }
            }
            catch (SocketException e)
            {
                // Includes the failure of a blocked Receive after TCP_Stop closed the socket,
                // which shows the "Stopped." status.
                updateStatusCallback(READ_DATA_THREAD_ERROR, READ_DATA_THREAD_ERROR_ID1);
            }
            catch (MessageProcessingException e)
            {
                // Carries the message string and code chosen at the throw site.
                updateStatusCallback(e.getStatus(), e.getCode());
                updateConnectionStatus(false);

                TCP_Stop();
            }
            catch (Exception e)
            {
                updateStatusCallback(DATA_PROCESSING_ERROR, DATA_PROCESSING_ERROR_ID1);
                updateConnectionStatus(false);

                TCP_Stop();
            }
            finally
            {
                // After TCP_Stop the socket is already closed and Connected is false, so this only
                // acts when the loop ended some other way.
                if (clientSocket.Connected)
                {
                    clientSocket.Shutdown(SocketShutdown.Both);
                    clientSocket.Close();
                }
            }
        }

        // A static data message is sent after startup.
        private void processStaticData(byte[] array, int bytesReceived)
        {
            // Expected text: "||High Speed Data Analyzer|serial|" followed by '|'-separated
            // entries in angle brackets.
            string sArray = System.Text.Encoding.ASCII.GetString(array, 0, bytesReceived);

            // Short or unheaded input returns without error, so the read loop keeps waiting for a
            // proper static message.
            if (sArray.Length < 5)
                return;
            if (sArray[0] != '|')
                return;
            if (sArray[1] != '|')
                return;

            char[] messageSeparators = { '|' };
            // RemoveEmptyEntries drops the empty pieces from the leading "||", so the banner lands
            // at index 0. If only the banner is present, msgArray[1] throws and the loop reports
            // code 401.
            string[] msgArray = sArray.Split(messageSeparators, 1000, StringSplitOptions.RemoveEmptyEntries);

            if (!msgArray[0].Equals("High Speed Data Analyzer"))
                throw new MessageProcessingException(DATA_PROCESSING_ERROR, DATA_PROCESSING_ERROR_ID2);

            receivedSerialNumber = msgArray[1];

            int startOfStaticData = 2;
            IList<CalItem> analysisCalList = new List<CalItem>();
            IList<CalItem> channelCalList = new List<CalItem>();

            try
            {
                char[] analysisSeparators = { ',', '<', '>' };
                for (int i = startOfStaticData; i < msgArray.Length; i++)
                {
                    // Entries not wrapped in '<' and '>' are skipped. RemoveEmptyEntries ensures
                    // each entry has at least one character.
                    if (msgArray[i].Substring(0, 1).Equals("<") && msgArray[i].Substring(msgArray[i].Length - 1, 1).Equals(">"))
                    {
                        // For example "<3,name,86.0>" splits into "3", "name", "86.0": three
                        // fields make an analysis item, six fields a channel item, and any other
                        // count throws 403.
                        string[] analysisData = msgArray[i].Split(analysisSeparators, 1000, StringSplitOptions.RemoveEmptyEntries);
                        if (analysisData.Length == 3) // Analysis calibration data
                        {
                            // Numbers are parsed with the invariant culture, so the board's
                            // decimal point is read correctly on any system locale.
                            analysisCalList.Add(new CalItem(Convert.ToInt32(analysisData[0]), analysisData[1], Convert.ToDouble(analysisData[2], CultureInfo.InvariantCulture)));
                        }
                        else if (analysisData.Length == 6) // Channel conditioning calibration data
                        {
                            int index = Convert.ToInt32(analysisData[0]);
                            string name = analysisData[1];
                            string sensorType = analysisData[2];
                            int assignedFO = Convert.ToInt32(analysisData[3]);
                            double gain = Convert.ToDouble(analysisData[4], CultureInfo.InvariantCulture);
                            double offset = Convert.ToDouble(analysisData[5], CultureInfo.InvariantCulture);

                            channelCalList.Add(new CalItem(index, name, sensorType, assignedFO,gain,offset));
                        }
                        else
                        {
                            throw new MessageProcessingException(DATA_PROCESSING_ERROR, DATA_PROCESSING_ERROR_ID3);
                        }
                    }
                }
            }
            catch (FormatException e)
            {
                throw new MessageProcessingException(DATA_PROCESSING_ERROR, DATA_PROCESSING_ERROR_ID5);
            }
            catch (OverflowException e)
            {
                throw new MessageProcessingException(DATA_PROCESSING_ERROR, DATA_PROCESSING_ERROR_ID6);
            }

            // This is IMPORTANT. If the initial message is corrupted, this 'static' message gets never processed.
            if (analysisCalList.Count == 0)
                throw new MessageProcessingException(DATA_PROCESSING_ERROR, DATA_PROCESSING_ERROR_ID7);

            receivedStaticData = true;
            // Only reached when at least one analysis item parsed. A throw above leaves
            // receivedStaticData false and ends the connection through the read loop.
            connectionStatusCallback(analysisCalList, channelCalList);
        }

        // Recursively handle the messages.
        private void processMessage(byte[] array, int bytesReceived)
        {
            // Cleared first, so every return below except the incomplete-frame branch drops any
            // carry-over, and the next Receive writes at offset 0.
            bytesPending = 0;
            // Check for header
            if (array[0] != '|') return;
            // A message that has not fully arrived is kept at the start of a new receive buffer
            // until the next read completes it; the old buffer may still be parsed by the scope.
            int messageLength = getMessageLength(array, bytesReceived);
            // Example: with 2 shared channels an F frame is 49111 bytes. If 30000 arrive first,
            // they are moved to a new buffer with bytesPending = 30000, and the next Receive adds
            // the remaining 19111.
            if (bytesReceived < messageLength)
            {
                receiveBuffer = new byte[TCP_MAX_SIZE_BYTES];
                Array.Copy(array, 0, receiveBuffer, 0, bytesReceived);
                bytesPending = bytesReceived;
                return;
            }
            // Check for tail
            if (array[messageLength - 1] != '|') return;

            if (array[1] == (byte)'V')
            {
                // Skips the '|' header and the type byte, so the readers start at the first field.
                messagePosition = 2;
                processVersionStateErrorMessage(array);
            }
            else if(array[1] == (byte)'F')
            {
                messagePosition = 2;
                processAnalysisResults(array);
            }
            else if (array[1] == (byte)'T') 
            {
                messagePosition = 2;
                processTimeDomainMessage(array);
            }
            else
            {
                // Unknown type bytes are dropped together with the rest of the buffer.
                return;
            }

            // Steps past the trailing '|' of the message just parsed, so messagePosition now
            // points at the next message if several arrived in one Receive call.
            messagePosition = messageLength;

            // Several messages may share one receive buffer; the remainder is copied and parsed
            // again. Each level of recursion handles one message; a message whose tail is not '|'
            // is silently dropped by the checks at the top, and an incomplete one is kept.
            if(bytesReceived > messagePosition)
            {
                // The remainder is copied into an array of its exact length starting at 0. An
                // incomplete trailing frame therefore reaches the carry-over branch correctly
                // aligned.
                int remainBytes = bytesReceived - messagePosition;
                byte[] remainMessage = new byte[remainBytes];
                Array.Copy(array, messagePosition, remainMessage, 0, remainBytes);
                processMessage(remainMessage, remainBytes);
            }
        }

        /// <summary>
        /// The whole length of the message at the start of array: V is the 63-byte block, F the
        /// full analysis message plus an index and 1440 samples per shared channel, and T gives
        /// its word count after the block. int.MaxValue while too few bytes have arrived to tell.
        /// </summary>
        private int getMessageLength(byte[] array, int bytesReceived)
        {
            if (bytesReceived < 2)
                return int.MaxValue;
            if (array[1] == (byte)'V')
                return TCP_VSE_MESSAGE_SIZE_BYTES;
            if (array[1] == (byte)'F')
                return TCP_FULL_SIZE_BYTES + numberOfSharedAnalogCh * 4 * (PRESSURE_ARRAY_SIZE + 1);
            // The word count sits at offset 62, so 66 bytes are needed to read it. Example: a
            // count of 100 gives 63 + 4 + 400 = 467 bytes.
            if (array[1] == (byte)'T')
                return bytesReceived < TCP_VSE_MESSAGE_SIZE_BYTES + 3 ? int.MaxValue : TCP_VSE_MESSAGE_SIZE_BYTES + 4 + 4 * (int)BitConverter.ToUInt32(array, TCP_VSE_MESSAGE_SIZE_BYTES - 1);
            // For an unknown type the tail check tests the last received byte, and processMessage
            // then drops the buffer.
            return bytesReceived;
        }

        private void processVersionStateErrorMessage(byte[] array)
        {
            vseMessage = extractVseMessage(array);
        }

        private VseMessage extractVseMessage(byte[] array)
        {
            // processMessage passes a message on only once all of its bytes have arrived, so the
            // array length suffices here.
            if (array.Length < TCP_VSE_MESSAGE_SIZE_BYTES)
                throw new MessageProcessingException(DATA_PROCESSING_ERROR, DATA_PROCESSING_ERROR_ID8);

            // Ten 4-byte fields start at messagePosition (2 for every caller), and 20 more bytes
            // are skipped, leaving the cursor at 62. BitConverter reads in the host's byte order.
            VseMessage vse = new VseMessage();
            vse.serialNumber = receivedSerialNumber;

            vse.firmwareVersion = BitConverter.ToUInt32(array, messagePosition);
            messagePosition = messagePosition + 4;

            vse.state = (VseMessage.HsdaState)BitConverter.ToUInt32(array, messagePosition);
            messagePosition = messagePosition + 4;

            vse.lastFaultCode = (VseMessage.HsdaFaultCode)BitConverter.ToUInt32(array, messagePosition);
            messagePosition = messagePosition + 4;

            vse.numberOfSyncAttempts = BitConverter.ToUInt32(array, messagePosition);
            messagePosition = messagePosition + 4;

            vse.numberOfSyncFailures = BitConverter.ToUInt32(array, messagePosition);
            messagePosition = messagePosition + 4;

            vse.numberOfCanSent = BitConverter.ToUInt32(array, messagePosition);
            messagePosition = messagePosition + 4;

            vse.numberOfCanFailed = BitConverter.ToUInt32(array, messagePosition);
            messagePosition = messagePosition + 4;

            // Speed and the two timing fields go through scaleData; the counters and codes above
            // are kept as raw integers.
            vse.engineRPM = scaleData(BitConverter.ToUInt32(array, messagePosition));
            messagePosition = messagePosition + 4;

            vse.realtimeAnalysisTime = scaleData(BitConverter.ToUInt32(array, messagePosition));
            messagePosition = messagePosition + 4;

            vse.postAnalysisTime = scaleData(BitConverter.ToUInt32(array, messagePosition));
            messagePosition = messagePosition + 4;
            messagePosition = messagePosition + 20; // Remaining dwords

            return vse;
        }

        private void processTimeDomainMessage(byte[] array)
        {
            vseMessage = extractVseMessage(array);
            // The scope receives the whole array and offset 62, where the T frame's word count
            // begins.
            scope.ProcessNewTimeDomainMessage(array, messagePosition);
        }

        private void processAnalysisResults(byte[] array)
        {
            if (array.Length < TCP_FULL_SIZE_BYTES)
                throw new MessageProcessingException(DATA_PROCESSING_ERROR, DATA_PROCESSING_ERROR_ID9);
            vseMessage = extractVseMessage(array);
            // Firing order is the first field after the block, at offset 62.
            uint firingOrder = BitConverter.ToUInt32(array, messagePosition);
            messagePosition = messagePosition + 4;

            // TCP packet might arrive out of order. We don't want those out-of-order cylinders
            // in the analysis. This causes lastCycleData to have invalid cylinder index.
            // Currently, the Maximum number of cylinders is 4 cylinders (may change in the future)
            if (firingOrder < 0 || firingOrder >= actualNumOfCylinders)
                return;

            // Fifteen scaled fields follow, from offset 66 to 125.
            AnalysisResult ar = new AnalysisResult();
            ar.firingOrder = firingOrder;
            ar.engineSpeed = scaleData(BitConverter.ToUInt32(array, messagePosition));
            messagePosition = messagePosition + 4;
            ar.pressureManifold = scaleData(BitConverter.ToUInt32(array, messagePosition));
            messagePosition = messagePosition + 4;
            ar.pressureShift = scaleData(BitConverter.ToUInt32(array, messagePosition));
            messagePosition = messagePosition + 4;
            ar.maxPressure = scaleData(BitConverter.ToUInt32(array, messagePosition));
            messagePosition = messagePosition + 4;
            ar.maxPressureAngle = scaleData(BitConverter.ToUInt32(array, messagePosition));
            messagePosition = messagePosition + 4;
            ar.maxPressureRiseRate = scaleData(BitConverter.ToUInt32(array, messagePosition));
            messagePosition = messagePosition + 4;
            ar.heatRelease50 = scaleData(BitConverter.ToUInt32(array, messagePosition));
            messagePosition = messagePosition + 4;
            ar.crankAngle50 = scaleData(BitConverter.ToUInt32(array, messagePosition));
            messagePosition = messagePosition + 4;
            ar.grossImep = scaleData(BitConverter.ToUInt32(array, messagePosition));
            messagePosition = messagePosition + 4;
            ar.netImep = scaleData(BitConverter.ToUInt32(array, messagePosition));
            messagePosition = messagePosition + 4;
            ar.pumpingLoss = scaleData(BitConverter.ToUInt32(array, messagePosition));
            messagePosition = messagePosition + 4;
            ar.intakeValveDuration = scaleData(BitConverter.ToUInt32(array, messagePosition));
            messagePosition = messagePosition + 4;
            ar.intakeValveShift = scaleData(BitConverter.ToUInt32(array, messagePosition));
            messagePosition = messagePosition + 4;
            ar.exhaustValveDuration = scaleData(BitConverter.ToUInt32(array, messagePosition));
            messagePosition = messagePosition + 4;
            ar.exhaustValveShift = scaleData(BitConverter.ToUInt32(array, messagePosition));
            messagePosition = messagePosition + 4;

            // && binds before ||, so this means storing starts at a firing order 0 after a flush
            // and continues for every frame until the next GetAnalysisResultBuffer.
            if (isWaitingForNewARcycle && firingOrder == 0 || isWaitingForNewARcycle == false)
            {
                isWaitingForNewARcycle = false; // Once the new cycle is found, there is no need to check this again until new cycle comes
                lock (analysisResultArray)
                {
                    // At 5001 entries the index wraps to 0 and later entries overwrite the oldest
                    // ones.
                    analysisResultArray[numOfAnalysisResultBuffer++] = ar;

                    if (numOfAnalysisResultBuffer >= MAX_NUMBER_OF_CYCLES)
                        numOfAnalysisResultBuffer = 0;

                    // Results count as available once one cycle's worth is stored, for example 4
                    // entries for 4 cylinders.
                    if (numOfAnalysisResultBuffer >= actualNumOfCylinders)
                        isAnalysisResultAvailable = true;
                }
            }

            // Pressure and heat release data
            double pressureAngle = -360;
            double[] pressureAngleArray = new double[PRESSURE_ARRAY_SIZE];
            double[] pressureArray = new double[PRESSURE_ARRAY_SIZE];
            for (int i = 0; i < PRESSURE_ARRAY_SIZE; i++)
            {
                pressureAngleArray[i] = pressureAngle;
                pressureArray[i] = scaleData(BitConverter.ToUInt32(array, messagePosition));
                messagePosition = messagePosition + 4;
                pressureAngle = pressureAngle + 0.5;
            }
            
            // Heat-release index i maps to -180 + 0.5 × i; the rise-rate and ringing arrays below
            // share this angle grid.
            pressureAngle = -180;
            double[] hrAngleArray = new double[HEAT_RELEASE_ARRAY_SIZE];
            double[] hrArray = new double[HEAT_RELEASE_ARRAY_SIZE];
            double[] pressureRiseRateArray = new double[HEAT_RELEASE_ARRAY_SIZE];
            double[] ringingArray = new double[HEAT_RELEASE_ARRAY_SIZE];
            for (int i = 0; i < HEAT_RELEASE_ARRAY_SIZE; i++)
            {
                hrAngleArray[i] = pressureAngle;
                hrArray[i] = scaleData(BitConverter.ToUInt32(array, messagePosition));
                messagePosition = messagePosition + 4;
 
                pressureAngle = pressureAngle + 0.5;
            }

            for (int i = 0; i < HEAT_RELEASE_ARRAY_SIZE; i++)
            {
                pressureRiseRateArray[i] = scaleData(BitConverter.ToUInt32(array, messagePosition));
                messagePosition = messagePosition + 4;
            }

            for (int i = 0; i < HEAT_RELEASE_ARRAY_SIZE; i++)
            {
                ringingArray[i] = scaleData(BitConverter.ToUInt32(array, messagePosition));
                messagePosition = messagePosition + 4;
            }
            // The ringing intensity reported per cylinder is the largest of the 720 ringing
            // samples.
            ar.maxRingingIntensity = ringingArray.Max();

            // Each block is a 4-byte channel index plus 1440 samples, 5764 bytes, which matches
            // the 4 × (1440 + 1) per channel in getMessageLength.
            for (int i = 0; i < numberOfSharedAnalogCh; i++)
            {
                if (messagePosition + 4 + PRESSURE_ARRAY_SIZE * 4 > array.Length)
                    throw new MessageProcessingException(DATA_PROCESSING_ERROR, DATA_PROCESSING_ERROR_ID4);
                // The index is encoded like the data, so a raw 1002000 scales to 2.0 and is cast
                // to channel 2.
                int channelIndex = (int)scaleData(BitConverter.ToUInt32(array, messagePosition));
                messagePosition = messagePosition + 4;
                // Indices beyond the array set by UpdateNumberOfSharedAnalog are rejected along
                // with negative ones.
                if (channelIndex < 0 || channelIndex >= sharedAnalogDataArray.Length || sharedAnalogDataArray[channelIndex] == null)
                    throw new MessageProcessingException(DATA_PROCESSING_ERROR, DATA_PROCESSING_ERROR_ID4);
                for (int j = 0; j < PRESSURE_ARRAY_SIZE; j++)
                {
                    sharedAnalogDataArray[channelIndex][j] = scaleData(BitConverter.ToUInt32(array, messagePosition));
                    messagePosition = messagePosition + 4;
                }
            }

            // Add firing order, RPM, IMEP, IMAX, PO, etc.
            CylinderData cyData = new CylinderData(numCyclesRecorded, firingOrder, ar, pressureAngleArray, pressureArray,
                                                    hrAngleArray, hrArray, pressureRiseRateArray, ringingArray);

            // Example with 3 required cycles and 4 cylinders: cycle 0 seeds the sums, cycle 1 adds
            // to them, and during cycle 2 each cylinder's sum is divided by 3 into lastCycleData.
            // Firing order 3 of cycle 2 then ends the round.
            if (isAveraging)
            {
                if (isWaitingForNewCylinderData)
                {
                    if (isWaitingForNewAverageCycle && firingOrder == 0 || isWaitingForNewAverageCycle == false)
                    {
                        isWaitingForNewAverageCycle = false;
                        // The sums are added into the seed, and cyData may also be recorded, so
                        // the seed is a copy of it (its average over one cycle).
                        if (numCyclesAveraged == 0)
                        {
                            sumOfCycleData.addCylinder(cyData);
                            sumOfCycleData.addCylinder(sumOfCycleData.averageSumData(firingOrder, 1));
                        }
                        else
                            sumOfCycleData.sumCylinderData(cyData);

                        if (numCyclesAveraged == numCyclesAveragedRequired - 1)
                        {
                            lastCycleData.addCylinder(sumOfCycleData.averageSumData(cyData.firingOrder, numCyclesAveragedRequired));
                            freshAngularDataAvailable = true;
                        }

                        if (firingOrder == (actualNumOfCylinders - 1))
                        {
                            numCyclesAveraged++;
                            if (numCyclesAveraged == numCyclesAveragedRequired)
                                isWaitingForNewCylinderData = false;
                        }
                    }
                }
                else
                {
                    // The frame that arrives after a finished round is not summed; it only resets
                    // the counters, and the next round waits for a firing order 0.
                    numCyclesAveraged = 0;
                    isWaitingForNewCylinderData = true;
                    isWaitingForNewAverageCycle = true;
                }
            }
            else
            {
                lastCycleData.addCylinder(cyData);
                freshAngularDataAvailable = true;
            }

            /*
             *  For recording data. If not recording, forget about the angular
             *  domain data, and just return to the while loop (in readDataFromServer())
             */
            if (isRecording)
            {
                // Same rule as above: recording starts at a firing order 0 and then takes every
                // frame.
                if (isWaitingForNewCycle && firingOrder == 0 || isWaitingForNewCycle == false)
                {
                    isWaitingForNewCycle = false;
                    // A slot from an earlier recording is reused rather than replaced.
                    if (cycleDataArray[numCyclesRecorded] == null)
                        cycleDataArray[numCyclesRecorded] = new CycleData(actualNumOfCylinders, numberOfSharedAnalogCh);

                    cycleDataArray[numCyclesRecorded].addCylinder(cyData);

                    // Add the shared analog channel data, but do it only once per cycle (use the last FO segment)
                    if(firingOrder == (actualNumOfCylinders - 1))
                    {
                        // Shared channel data is taken once per cycle, at the last firing order,
                        // and then the cycle counts as recorded.
                        cycleDataArray[numCyclesRecorded].addSharedAnalog(sharedAnalogDataArray, numberOfSharedAnalogCh);
                        numCyclesRecorded++;
                        isWaitingForNewCycle = true;

                        // startRecording caps the target at 5001, the array length, so the slot
                        // index stays in range. A target of 0 still records one cycle before
                        // stopping.
                        if (numCyclesRecorded >= numberOfCyclesToRecord)
                        {
                            isRecording = false;
                            recordingDoneCallback();
                        }
                    }
                }
            }
        }

        private double scaleData(uint value)
        {
            // Example: a raw 1234567 gives 1234.567 - 1000 = 234.567, and a raw 0 gives -1000.
            double scaledData = (value) / 1000.0 - 1000; // Integer to float with +/- 1000 offset

            return scaledData;
        }

        public void startRecording(uint numberOfCyclesToRecord, bool isRecordingScope)
        {
            // The cap keeps numCyclesRecorded within cycleDataArray. These flags are read by the
            // read thread without a lock.
            this.numberOfCyclesToRecord = Math.Min(MAX_NUMBER_OF_CYCLES, numberOfCyclesToRecord);
            numCyclesRecorded = 0;
            isWaitingForNewCycle = true;
            isRecording = true;
            scope.isRecording = isRecordingScope;
        }
        
        public void stopRecording()
        {
            // Cycles recorded so far stay in cycleDataArray and in the recorded count.
            isRecording = false;
            scope.isRecording = false;
        }

        public void processCalChanges(CalItem calItem)
        {
            // The single-item command starts with "||,", then index, value and name, each followed
            // by a comma. The value is written with a decimal point whatever the culture.
            string[] temp = {"||,", calItem.calIndex.ToString(), ",", 
                             calItem.value.ToString(CultureInfo.InvariantCulture), ",", calItem.name, ","};
            // Example: index 3, value 1.5, name "X" gives "||,3,1.5,X,". Send runs synchronously
            // on the caller's thread while the read thread may be blocked in Receive.
            byte[] byteData = Encoding.ASCII.GetBytes(String.Join("", temp));
            int retValue = clientSocket.Send(byteData);
            if(retValue <= 0)
            {
                updateStatusCallback(COMMUNICATION_ERROR, COMMUNICATION_ERROR_ID6);
            }
        }

        public bool processEngineCalChanges(IList<CalItem> calItems)
        {
            // Frame layout: "|E," then index, value and name for each item, each followed by a
            // comma, for example "|E,1,2.5,a,2,0.1,b,".
            byte[] flatList = Encoding.ASCII.GetBytes("|E,");

            foreach (CalItem calItem in calItems)
            {
                string[] temp = {calItem.calIndex.ToString(), ",",
                                calItem.value.ToString(CultureInfo.InvariantCulture), ",", calItem.name, ","};
                byte[] byteData = Encoding.ASCII.GetBytes(String.Join("", temp));
                // Each Concat copies the whole list built so far into a new array.
                flatList = flatList.Concat(byteData).ToArray();
            }
            
            // A return of 0 bytes counts as failure and the method returns false; exceptions from
            // Send are not caught here.
            int retValue = clientSocket.Send(flatList);
            if (retValue <= 0)
            {
                updateStatusCallback(COMMUNICATION_ERROR, COMMUNICATION_ERROR_ID6);
                return false;
            }

            return true;
        }

        public bool processChannelCalChanges(IList<CalItem> calItems)
        {
            // Frame layout: "|C," then index, name, sensor type, assigned firing order, value and
            // offset for each item, each followed by a comma.
            byte[] flatList = Encoding.ASCII.GetBytes("|C,");

            foreach (CalItem calItem in calItems)
            {
                string[] temp = {calItem.calIndex.ToString(), ",", calItem.name, ",", calItem.sensorType, ",",
                                calItem.assignedFO.ToString(), ",",
                                calItem.value.ToString(CultureInfo.InvariantCulture), ",",
                                calItem.offset.ToString(CultureInfo.InvariantCulture), ","};
                byte[] byteData = Encoding.ASCII.GetBytes(String.Join("", temp));
                flatList = flatList.Concat(byteData).ToArray();
            }

            int retValue = clientSocket.Send(flatList);
            if (retValue <= 0)
            {
                updateStatusCallback(COMMUNICATION_ERROR, COMMUNICATION_ERROR_ID6);
                return false;
            }

            return true;
        }

        public VseMessage getVseMessage()
        {
            return vseMessage;
        }

        public CycleData getLastCycleData()
        {
            // Clears the fresh flag and returns the live object that the read thread keeps
            // updating.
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

        public CycleData[] getRecordedCycles()
        {
            // Returns the whole 5001-slot array; only the first getNumberOfCyclesRecorded slots
            // belong to the latest recording.
            return cycleDataArray;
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

        public void updateNumAveCycleRequired(uint num)
        {
            // A value of 1 or less turns averaging off and leaves the required count unchanged. A
            // larger value restarts averaging from the next firing order 0, and it is not capped
            // by MAX_AVE_CYCLE_SIZE here.
            if (num > 1)
            {
                isAveraging = true;
                numCyclesAveraged = 0;
                numCyclesAveragedRequired = num;
                isWaitingForNewCylinderData = true;
                isWaitingForNewAverageCycle = true;
                freshAngularDataAvailable = false;
            }
            else isAveraging = false;

        }

        public void updateActualNumOfCylinders(int num)
        {
            // Firing orders at or above the new count are dropped from then on.
            actualNumOfCylinders = num;

            Init_Cycle_Data_Parameters();
        }

        private void Init_Cycle_Data_Parameters()
        {
            // Both cycle objects are rebuilt for the new cylinder count; existing recording slots
            // keep the count they were created with.
            lastCycleData = new CycleData(actualNumOfCylinders);
            sumOfCycleData = new CycleData(actualNumOfCylinders);
        }

        /*
        1. For times domain data
        */
        public void UpdateScopeDuration(double duration)
        {
            // The calls below only forward settings to the scope, which holds the time-domain
            // state.
            scope.UpdateTotalDurationRequired(duration);
        }
        /*
        Update the trigger mode
        0: Trigger-in mode
        1: CURRENT engine pressure mode
        */
        public void UpdateTriggerMode(int mode)
        {
            scope.UpdateTriggerMode(mode);
        }

        /*
        Update the trigger edge
        0: Rising
        1: Falling
        */
        public void UpdateTriggerEdge(int edge)
        {
            scope.UpdateTriggerEdge(edge);
        }

        /*
        Update the trigger channel when the trigger mode is 1
        */
        public void UpdateTriggerChannelNumber(int chNum)
        {
            scope.UpdateTriggerChannelNumber(chNum);
        }

        /*
        Update the trigger level when the trigger mode is 1 or 2 (33333-36666, 0-33333)
        */
        public void UpdateTriggerLevel(double level)
        {
            scope.UpdateTriggerLevel(level);
        }

        public bool IsNewDataAvaible
        {
            get { return scope.isNewDataAvailable;  }
        }

        public TimeDomainStats[] GetTimeDomainStats()
        {
            return scope.GetTimeDomainStats().GetTimeDomainStatsArray();
        }


        public void TcpResetScope()
        {
            scope.ResetScope();
        }

        public void UpdateNumberOfSharedAnalog(int num)
        {
            // This also changes the F frame length used for framing; for example, 2 channels give
            // 37583 + 2 × 4 × 1441 = 49111 bytes.
            numberOfSharedAnalogCh = num;
            // The array is replaced, so arrays returned earlier by GetSharedAnalogdata are no
            // longer updated.
            sharedAnalogDataArray = new double[num][];
            for (int iCh = 0; iCh < num; iCh++)
                sharedAnalogDataArray[iCh] = new double[PRESSURE_ARRAY_SIZE];
        }

        public int NumberOfSharedAnalogs
        {
            get { return numberOfSharedAnalogCh; }
        }

        public double[][] GetSharedAnalogdata()
        {
            // Returns the live arrays that each F frame overwrites in place.
            return sharedAnalogDataArray;
        }

        public AnalysisResult[] GetAnalysisResultBuffer()
        {
            // Returns a copy of the entries written since the last call, then restarts the buffer
            // at index 0 and waits for the next firing order 0. The read thread stores no entry
            // meanwhile.
            lock (analysisResultArray)
            {
                AnalysisResult[] returnArray = new AnalysisResult[numOfAnalysisResultBuffer];

                for (int iBuf = 0; iBuf < numOfAnalysisResultBuffer; iBuf++)
                    returnArray[iBuf] = analysisResultArray[iBuf];

                isAnalysisResultAvailable = false;
                isWaitingForNewARcycle = true; // Instead of calling 'updateAnalysisResult()'

                // Flush out the buffer
                numOfAnalysisResultBuffer = 0;

                return returnArray;
            }
        }

        public bool IsAnalysisResultAvailable
        {
            get { return isAnalysisResultAvailable; }
        }

        /// <summary>
        /// Passes the scope's capture to the UI and also ends angular recording, without calling
        /// recordingDoneCallback.
        /// </summary>
        private void ScopeStatusEventHandler(TimeDomainData data)
        {
            recordingDoneCallbackTD(data);
            isRecording = false;
        }

        public void CloseScope()
        {
            // Only sets the scope's flag; the TCP connection is left as it is.
            scope.isScopeAlive = false;
        }
    }
}
