/*
 * Carries a status text and numeric code as an exception; MockTcpClient's reader loop catches it
 * and passes both to its status callback.
 */
using System;

namespace HighSpeedDataAnalyzer
{
    class MessageProcessingException : Exception
    {
        private string status;
        private int code;

        public MessageProcessingException(string status, int code)
        {
            this.status = status;
            this.code = code;
        }

        public string getStatus()
        {
            return status;
        }

        public int getCode()
        {
            return code;
        }
    }
}
