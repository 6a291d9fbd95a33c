/*
 * Availability result with the workgroup, a message, the longest wait as a TimeSpan and a logging
 * flag.
 */
using System;

namespace Chat.Models
{
    public class ChatLongestWaitTimeResponse
    {
        public bool IsChatAvailable { get; set; }
        public string Workgroup { get; set; }
        public string Message { get; set; }
        public TimeSpan WaitTime { get; set; }
        public bool UtteranceLogging { get; set; }
    }
}
