/*
 * One recorded log message with its type, time stamp and stack trace.
 */
using System;

namespace QuateVia.RobotRunner {
    [Serializable]
    public struct LogEntry {
        public LogType type;
        public DateTime timeStamp;
        public string message;
        public string stackTrace;
    }

    public enum LogType {
        Error, Assert, Warning, Log, Exception
    }
}
