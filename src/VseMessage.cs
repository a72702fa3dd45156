/*
 * Holds one status snapshot from the device: its run state, last fault code, serial and firmware
 * numbers, sync and CAN message counts, engine speed, and realtime and post analysis times.
 */
namespace HighSpeedDataAnalyzer
{
    class VseMessage
    {
        public enum HsdaState
        {
            STARTING,
            CAN_CONNECTED,
            DAQ_CONNECTED,
            STARTING_SYNC,
            RUNNING,
            STOPPED,
            TIME_DOMAIN_MODE
        }

        public enum HsdaFaultCode
        {
            NO_ERROR = 0,
            DAQ_DEVICE_CONNECTION_ERROR = 1,
            /// <summary>
            /// Fault codes have explicit numeric values, so each name maps to a fixed number.
            /// </summary>
            UNEXPECTED_NUM_OF_CRK_TEETH = 0x15,
            VERY_SHARP_TRANSIENTS = 0x16,
            ENGINE_SPEED_TOO_LOW = 0x17,
            ENGINE_SPEED_TOO_HIGH = 0x18,
            CRANK_SYNC_FAILED = 0x19,
            CAM_SYNC_FAILED = 0x1A,
            UNEXPECTED_NUM_OF_CAM_TEETH = 0x1B,
            SYNC_LOST = 0x28,
            CRITICAL_FAULT = 0x3E8

        }

        public string serialNumber;
        public uint firmwareVersion;
        public HsdaState state;
        public HsdaFaultCode lastFaultCode;
        public uint numberOfSyncAttempts;
        public uint numberOfSyncFailures;
        public uint numberOfCanSent;
        public uint numberOfCanFailed;
        public double engineRPM;
        public double realtimeAnalysisTime;
        public double postAnalysisTime;
    }
}
