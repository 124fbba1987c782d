using System;
using System.IO;

namespace RFID.Logging
{
    /// <summary>
    /// Writes the library's log lines to rfidlog.txt beside the RFID assembly.
    /// </summary>
    internal static class Log
    {
        #region Public Enumerations
        /// <summary>
        /// Kind of a log line.
        /// </summary>
        internal enum LogType
        {
            Debug,
            Error,
            Exception
        }
        #endregion

        /// <summary>
        /// Beside the assembly where it was installed (CodeBase, as RFIDModule names it), not a
        /// shadow copy.
        /// </summary>
        private static readonly string filepath = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Log).Assembly.CodeBase).LocalPath), "rfidlog.txt");
        private static readonly object writeLock = new object();

        /// <summary>
        /// Appends one line with the time, the type and the message.
        /// </summary>
        /// <param name="message">The text to log.</param>
        /// <param name="type">The kind of line.</param>
        internal static void Write(string message, LogType type)
        {
            // The open, receive, timer and power threads all log, so one line is written at a time.
            lock (writeLock)
            {
                File.AppendAllText(filepath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + type + ": " + message + Environment.NewLine);
            }
        }
    }
}
