/*
 * Unpacks raw binary sample messages on a background thread into a ring buffer of two million
 * samples per channel, then hands out display windows with per-channel statistics.
 * ProcessNewTimeDomainMessage only stores the byte array and an offset and raises a flag.
 * SweepDataMethod, started by the constructor, polls that flag, converts each sample, searches the
 * trigger channel for edge crossings, records their positions in a 100-slot ring, and decides
 * whether a window is ready. GetTimeDomainData copies either the newest samples or a window
 * centred on the next unplotted trigger, then clears the ready flag. Changing a trigger setting
 * goes through ResetScope, which drops triggers not yet plotted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static HighSpeedDataAnalyzer.Utility;

namespace HighSpeedDataAnalyzer
{
    class Oscilloscope
    {
        public const int MAX_TIME_DURATION_TO_DISPLAY = 5;
        private const int MAX_TIME_DURATION_IN_MEMORY = 40;
        /// <summary>
        /// Ring capacity in samples per channel; the position arithmetic below wraps modulo this
        /// value.
        /// </summary>
        private const int MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER = 2000000; // 2 million
        /// <summary>
        /// 0 selects the rising branch of CheckTrigger and 1 the falling branch, matching the order
        /// of triggerEdgeList.
        /// </summary>
        private const int DEFAULT_EDGE = 0; // Rising
        private const int DEFAULT_CH = 0;
        public const double DEFAULT_LEVEL = 1.5; // Volts
        public const double DEFAULT_DURATION = 0.2; // 200ms

        /// <summary>
        /// Hand-off flag: ProcessNewTimeDomainMessage sets it, and the sweep thread clears it only
        /// after a whole message is parsed.
        /// </summary>
        bool isRawDataAvalible = false;
        /// <summary>
        /// Once a message arrives, this refers to the caller's array, replacing the buffer
        /// allocated in the constructor.
        /// </summary>
        byte[] rawBytes;
        int tcpPosition;

        // String of Scope Modes
        public static List<string> triggerModeList = new List<string> { "Rolling", "Auto", "Normal", "Single" };

        // List of Edges
        public static List<string> triggerEdgeList = new List<string> { "Rising", "Falling" };

        // Current Settings
        public enum TriggerMode { ROLLING, AUTO, NORMAL, SINGLE };

        // Oscilloscope Member Variables
        private TimeDomainData timeDomainData;
        public bool isScopeAlive = true;
        /// <summary>
        /// Ring index for the next sample; it can equal the capacity right after a message fills
        /// the last slot, and the next message wraps it.
        /// </summary>
        int timeDomainBufferPos;
        public TimeDomainStatsArray timeDomainStatsArray;

        /// <summary>
        /// Write position when the last window was handed out; the distance from here to
        /// timeDomainBufferPos counts samples not yet shown.
        /// </summary>
        private int lastBufferPositionDisplayed;

        // Trigger Mode
        TriggerMode triggerMode;
        int triggerEdge;
        int triggerChannelNumber;
        double triggerLevel;
        double totalDurationRequired;
        /// <summary>
        /// Window length in samples, also used as the minimum gap between accepted triggers.
        /// </summary>
        int totalSamplesRequired;
        const int TRIGGER_INDEX_ARRAY_SIZE = 100;
        /// <summary>
        /// Ring of sample indices where triggers were found, written at trigArrayIndex and read at
        /// numOftriggerPlotted; with more than 100 unplotted triggers the oldest are overwritten.
        /// </summary>
        int[] foundTriggerArray;
        int trigArrayIndex;
        int numOftriggerPlotted;
        /// <summary>
        /// Set when Auto mode stops waiting for a trigger, so the next GetTimeDomainData shows the
        /// newest samples instead of a trigger-centred window.
        /// </summary>
        bool hasAutoTimedOut;

        public bool isNewDataAvailable;
        /// <summary>
        /// While set, the sweep thread reports no new data; ResetScope clears it.
        /// </summary>
        public bool hasTriggeredSingle;
        /// <summary>
        /// When set, the next returned window is also passed once to the recording callback.
        /// </summary>
        public bool isRecording;
        private Action<TimeDomainData> recordingDoneCallbackTD;

        // Constructor
        public Oscilloscope(Action<TimeDomainData> recordingDoneCallbackTD)
        {
            this.recordingDoneCallbackTD = recordingDoneCallbackTD;
            // Public Variables
            // Trigger Mode
            triggerMode = TriggerMode.ROLLING;
            triggerEdge = DEFAULT_EDGE;
            triggerChannelNumber = DEFAULT_CH;
            triggerLevel = DEFAULT_LEVEL;
            totalDurationRequired = DEFAULT_DURATION;

            isNewDataAvailable = false;
            hasTriggeredSingle = false;

            // Truncates to whole samples; at 100000 samples per second, for example, the default
            // 0.2 s gives 20000 samples.
            totalSamplesRequired = (int)(totalDurationRequired * SAMPLING_FREQUENCY);

            // Initializing the found trigger array
            foundTriggerArray = new int[TRIGGER_INDEX_ARRAY_SIZE];
            // Every trigger slot starts at 0, so the first trigger is accepted only once more than
            // totalSamplesRequired samples lie past slot 0.
            trigArrayIndex = 0;
            numOftriggerPlotted = 0;
            hasAutoTimedOut = false;

            // Initializing TimeDomainStatsArray
            timeDomainStatsArray = new TimeDomainStatsArray(NUMBER_OF_ANALOG_INPUTS);
            
            // Each of these arrays holds two million doubles, about 16 MB apiece, allocated once
            // and reused as a ring.
            double[] time = new double[MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER];
            double[][] analogChannels = new double[NUMBER_OF_ANALOG_INPUTS][];
            double[][] counterChannels = new double[NUMBER_OF_COUNTER_INPUTS][];

            for (int i = 0; i < NUMBER_OF_ANALOG_INPUTS; i++)
            {
                analogChannels[i] = new double[MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER];
            }
            for (int i = 0; i < NUMBER_OF_COUNTER_INPUTS; i++)
            {
                counterChannels[i] = new double[MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER];
            }
            timeDomainData = new TimeDomainData(time, analogChannels, counterChannels);

            timeDomainBufferPos = 0;
            lastBufferPositionDisplayed = 0;
            isRawDataAvalible = false;
            rawBytes = new byte[TcpClient.TCP_MAX_SIZE_BYTES];
            tcpPosition = 0;

            isRecording = false;

            // Starting the thread for data sweeper
            Thread sweepDataThread = new Thread(SweepDataMethod);
            // A new Thread is a foreground thread by default, so it keeps the process running
            // until isScopeAlive is set false.
            sweepDataThread.Start();
        }

        /// <summary>
        /// No data is copied: the sweep thread reads the caller's array later, so its bytes from
        /// messagePosition on must stay unchanged until the flag is cleared; a new call replaces
        /// any message not yet taken.
        /// </summary>
        public void ProcessNewTimeDomainMessage(byte[] array, int messagePosition)
        {
            // copy pointer
            rawBytes = array;
            tcpPosition = messagePosition;
            isRawDataAvalible = true;
        }


        // This method goes through the timeDomainBuffer and checks to see when there is a trigger received
        private void SweepDataMethod()
        {
            // Reading past the end of rawBytes throws, which leaves the whole loop and reaches the
            // catch below.
            try
            {
                // Polls the flag continuously, with no sleep or wait between checks.
                while (isScopeAlive)
                {
                    if (isRawDataAvalible)
                    {
                        // Layout: a 32-bit length in the machine's byte order, then per sample one
                        // 32-bit value for each analog input followed by one for each counter
                        // input.
                        uint messageLength = BitConverter.ToUInt32(rawBytes, tcpPosition);
                        tcpPosition += 4;
                        // Integer division, so any remainder of the length is ignored.
                        int samplesInMessage = (int)(messageLength / TOTAL_NUMBER_OF_CHANNELS);
                        int indexConvert;

                        // for each New Sample, parse it
                        indexConvert = trigArrayIndex - 1;
                        // Points at the most recently found trigger, the slot before
                        // trigArrayIndex; for trigArrayIndex 0 it wraps to slot 99.
                        if (indexConvert < 0)
                        {
                            indexConvert += TRIGGER_INDEX_ARRAY_SIZE;
                        }

                        for (int i = 0; i < samplesInMessage; i++)
                        {
                            // Does this sample get put into the buffer or the next one
                            int curSampleNum = timeDomainBufferPos + i;
                            if (curSampleNum >= MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER)
                            {
                                // Rebasing lets curSampleNum continue from 0. Example: position
                                // 1999998 and 5 samples fill slots 1999998 and 1999999, then i=2
                                // sets the position to -2, giving slots 0, 1, 2, and the position
                                // ends at 3.
                                timeDomainBufferPos = -i;
                                curSampleNum = 0;
                            }

                            // Continue adding the sample at the end of the buffer
                            timeDomainData.time[curSampleNum] = curSampleNum * (1.0 / SAMPLING_FREQUENCY);

                            for (int j = 0; j < NUMBER_OF_ANALOG_INPUTS; j++) // go through each of the channels
                            {
                                double curVal = Utility.convertToVolts(BitConverter.ToUInt32(rawBytes, tcpPosition));
                                tcpPosition += 4;
                                timeDomainData.analogChannels[j][curSampleNum] = curVal;

                                // Trigger Logic
                                if (j == triggerChannelNumber)
                                {
                                    // Holdoff: an edge is tested only once more than
                                    // totalSamplesRequired samples have passed since the last
                                    // found trigger, counted modulo the capacity.
                                    int currDistanceToTrigger = curSampleNum - foundTriggerArray[indexConvert];
                                    if (currDistanceToTrigger < 0)
                                    {
                                        currDistanceToTrigger += MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER;
                                    }
                                    if (currDistanceToTrigger > totalSamplesRequired)
                                    {
                                        // At slot 0 the previous sample is the last slot, which
                                        // holds the end of the previous lap, or 0 on the first
                                        // lap.
                                        int prevSampleNum = curSampleNum - 1;
                                        if (prevSampleNum < 0)
                                        {
                                            prevSampleNum += MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER;
                                        }
                                        // Check for trigger and update the found array and the array index
                                        if (CheckTrigger(curVal, timeDomainData.analogChannels[j][prevSampleNum]))
                                        {
                                            // Moving indexConvert to the new slot restarts the
                                            // holdoff from this sample within the same message.
                                            foundTriggerArray[trigArrayIndex] = curSampleNum;
                                            indexConvert = trigArrayIndex;

                                            trigArrayIndex++;
                                            if (trigArrayIndex >= TRIGGER_INDEX_ARRAY_SIZE)
                                            {
                                                trigArrayIndex = 0;
                                            }
                                        }
                                    }
                                }
                            }
                            for (int j = 0; j < NUMBER_OF_COUNTER_INPUTS; j++) // go through each of the counter channels
                            {
                                timeDomainData.counterChannels[j][curSampleNum] = BitConverter.ToUInt32(rawBytes, tcpPosition);
                                tcpPosition += 4;
                            }
                        }
                        // After a wrap, this equals the samples written since slot 0.
                        timeDomainBufferPos += samplesInMessage;
                        
                        // Check for trigger
                        int availSamplesForDiplay = timeDomainBufferPos - lastBufferPositionDisplayed;
                        if (availSamplesForDiplay < 0)
                        {
                            availSamplesForDiplay += MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER;
                        }
                        if (triggerMode == TriggerMode.ROLLING)
                        {
                            // With a 20000-sample window, a refresh is flagged once more than 200
                            // new samples are present.
                            if (availSamplesForDiplay > totalSamplesRequired * 0.01) //just arbitrarily update when 1% of the graph is populated
                            {
                                isNewDataAvailable = true;
                            }
                        }
                        else
                        {
                            // Check to see if enough samples are available
                            int triggerSamplesForDisplay = trigArrayIndex - numOftriggerPlotted;
                            // Triggers found but not yet plotted, as the circular difference of
                            // the two cursors.
                            if (triggerSamplesForDisplay < 0)
                            {
                                triggerSamplesForDisplay += TRIGGER_INDEX_ARRAY_SIZE;
                            }

                            // Slot of the last trigger handed out; Auto mode measures its timeout
                            // from there.
                            int lastTrigIndexInArray = numOftriggerPlotted - 1;
                            if (lastTrigIndexInArray < 0)
                            {
                                lastTrigIndexInArray += TRIGGER_INDEX_ARRAY_SIZE;
                            }
                            int latestTriggerDistanceToCurrentSample = timeDomainBufferPos - foundTriggerArray[lastTrigIndexInArray];
                            if (latestTriggerDistanceToCurrentSample < 0)
                            {
                                latestTriggerDistanceToCurrentSample += MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER;
                            }
                            
                            // Two unplotted triggers are needed because the second lies more than
                            // a window after the first, so the first trigger's window is complete;
                            // the write position must also be past twice the window length.
                            bool isTriggerAvailable = triggerSamplesForDisplay > 1 && timeDomainBufferPos > totalSamplesRequired * 2;
                           
                            if (triggerMode == TriggerMode.AUTO)
                            {
                                // With 20000-sample windows, Auto forces a window once more than
                                // 160000 samples pass after the last plotted trigger.
                                if (!isTriggerAvailable && latestTriggerDistanceToCurrentSample > totalSamplesRequired * 8)
                                {
                                    isTriggerAvailable = true; // if can't find a trigger for over 8 times the totalsampled required then need to timeout auto
                                    hasAutoTimedOut = true;
                                }
                            }
                            if (hasTriggeredSingle)
                            {
                                isTriggerAvailable = false;
                            }

                            // This is an assignment, so a false result also withdraws an earlier
                            // ready flag.
                            isNewDataAvailable = isTriggerAvailable;
                        }
                        // Clearing this last means the next message is taken only after this one
                        // is fully processed.
                        isRawDataAvalible = false;
                    }
                }
            }
            catch (Exception)
            {
                // Any parsing error stops this thread. The message that failed is dropped, and a
                // fresh thread is started after a one-second pause.
                isRawDataAvalible = false;
                Thread.Sleep(1000);
                if (isScopeAlive) // start another iteration of the SweepDataThread
                {
                    Thread sweepDataThread = new Thread(SweepDataMethod);
                    sweepDataThread.Start();
                }
            }
            finally
            {
            }
        }

        public TimeDomainStatsArray GetTimeDomainStats()
        {
            return timeDomainStatsArray;
        }

        // accessor method
        public TimeDomainData GetTimeDomainData()
        {
            // Fresh arrays keep the returned window unchanged when the ring is overwritten;
            // totalSamplesRequired must be at least 1, because Max, Min and Average below throw on
            // an empty sequence.
            double[] time = new double[totalSamplesRequired];
            double[][] analogChannels = new double[NUMBER_OF_ANALOG_INPUTS][];
            double[][] counterChannels = new double[NUMBER_OF_COUNTER_INPUTS][];

            for (int i = 0; i < NUMBER_OF_ANALOG_INPUTS; i++)
            {
                analogChannels[i] = new double[totalSamplesRequired];
            }
            for (int i = 0; i < NUMBER_OF_COUNTER_INPUTS; i++)
            {
                counterChannels[i] = new double[totalSamplesRequired];
            }
            int indexStart;

            // Rolling mode, and Auto after a timeout, show the newest samples; the timeout flag is
            // consumed here.
            if (triggerMode == TriggerMode.ROLLING || hasAutoTimedOut == true)
            {
                int availSamplesForDiplay = timeDomainBufferPos - lastBufferPositionDisplayed;
                if (availSamplesForDiplay < 0)
                {
                    availSamplesForDiplay += MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER;
                }
                // Lands on timeDomainBufferPos minus the window length modulo the capacity;
                // position 5000 with a 20000-sample window starts at 1985000, and the per-sample
                // wrap below handles starts above the capacity.
                indexStart = lastBufferPositionDisplayed + availSamplesForDiplay - totalSamplesRequired;
                hasAutoTimedOut = false;
            }
            else
            {
                // Places the next unplotted trigger at index totalSamplesRequired/2; a trigger at
                // slot 30000 with 20000 samples starts at 20000.
                indexStart = foundTriggerArray[numOftriggerPlotted] - totalSamplesRequired / 2; // to have the trigger be in the middle
                numOftriggerPlotted++;
                if (numOftriggerPlotted >= TRIGGER_INDEX_ARRAY_SIZE)
                {
                    numOftriggerPlotted = 0;
                }
            }
            
            // A start just before slot 0 moves to the end of the ring, so -1000 becomes 1999000.
            if (indexStart < 0)
            {
                indexStart += MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER;
            }
             
            for (int i = 0; i < totalSamplesRequired; i++)
            {
                // The time axis always comes from slots 0 onward, so each window starts at 0
                // seconds wherever it lies in the ring.
                time[i] = timeDomainData.time[i];
                
                int indexConvert = i + indexStart;
                if (indexConvert >= MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER)
                {
                    indexConvert -= MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER;
                }
                
                for (int j = 0; j < NUMBER_OF_ANALOG_INPUTS; j++)
                {
                    analogChannels[j][i] = timeDomainData.analogChannels[j][indexConvert];
                }
                
                for (int j = 0; j < NUMBER_OF_COUNTER_INPUTS; j++)
                {
                    counterChannels[j][i] = timeDomainData.counterChannels[j][indexConvert];
                }
            }
            // Advances to the current position, so rolling mode flags new data only once more has
            // arrived since this window.
            lastBufferPositionDisplayed = timeDomainBufferPos;
            // Covers the case where the write position equals the capacity.
            if (lastBufferPositionDisplayed >= MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER)
            {
                lastBufferPositionDisplayed -= MAX_NUM_SAMPLES_IN_TIME_DOMAIN_BUFFER;
            }            

            var result = new TimeDomainData(time, analogChannels, counterChannels);

            // Calculate the stats for all channels
            for (int i = 0; i < NUMBER_OF_ANALOG_INPUTS; i++)
            {
                // The middle sample; in a triggered window this is the trigger sample itself.
                double curVal = result.analogChannels[i][totalSamplesRequired / 2];
                double maxVal = result.analogChannels[i].Max();
                double minVal = result.analogChannels[i].Min();
                double avgVal = result.analogChannels[i].Average();

                TimeDomainStats tempStats = new TimeDomainStats(i, curVal, maxVal, minVal, avgVal);

                timeDomainStatsArray.updateChannelStats(tempStats);
            }

            // The callback runs on the caller's thread before the Single and ready flags change.
            if (isRecording)
            {
                isRecording = false;
                recordingDoneCallbackTD(result);
            }

            if (triggerMode == TriggerMode.SINGLE)
            {
                hasTriggeredSingle = true;
            }
            // Cleared on each call, even when no window was flagged.
            isNewDataAvailable = false;

            return result;
        }

        /// <summary>
        /// The integer follows the enum order, 0 Rolling to 3 Single, the same order as
        /// triggerModeList.
        /// </summary>
        public void UpdateTriggerMode(int mode)
        {
            // updating the trigger mode 
            triggerMode = (TriggerMode)mode;
            ResetScope();
        }

        /// <summary>
        /// CheckTrigger acts only on 0 and 1; any other value makes it return false for every
        /// sample.
        /// </summary>
        public void UpdateTriggerEdge(int edge)
        {
            // updating the edge
            triggerEdge = edge;
            ResetScope();
        }

        public void UpdateTriggerChannelNumber(int chNum)
        {
            // updating the channel number for trigger
            triggerChannelNumber = chNum;
            ResetScope();
        }

        public void UpdateTriggerLevel(double level)
        {
            // updating the trigger level for trigger
            triggerLevel = level;
            ResetScope();
        }

        /// <summary>
        /// The new sample count also changes the trigger holdoff and the readiness thresholds used
        /// by the sweep thread.
        /// </summary>
        public void UpdateTotalDurationRequired(double duration)
        {
            // updating the duration to display
            totalDurationRequired = duration;
            totalSamplesRequired = (int)(totalDurationRequired * SAMPLING_FREQUENCY);
            ResetScope();
        }

        /// <summary>
        /// Moving the plotted cursor up to the write cursor discards pending triggers, so windows
        /// come only from triggers found after the change; the buffers keep their contents.
        /// </summary>
        public void ResetScope()
        {
            isNewDataAvailable = false;
            hasTriggeredSingle = false;
            numOftriggerPlotted = trigArrayIndex;
            hasAutoTimedOut = false;
        }

        // Tests for the trigger 
        public bool CheckTrigger(double curVal, double preVal)
        {
            // Rising: the level lies between the previous and current samples, and the signal must
            // strictly increase; with level 1.5, 1.4 then 1.6 triggers, but 1.5 then 1.5 does not.
            if (curVal >= triggerLevel && preVal <= triggerLevel && triggerEdge == 0)
            {
                return curVal > preVal;
            }
            else if (preVal >= triggerLevel && curVal <= triggerLevel && triggerEdge == 1)
            {
                // Falling mirrors it, so 1.6 then 1.4 triggers and a value held at the level never
                // does.
                if(curVal < preVal)
                    return true;
            }
            return false;
        }
    }
}
