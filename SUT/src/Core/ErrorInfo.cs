using System;

namespace App
{
    /// <summary>
    /// One entry of the event log: its text, how serious it is and when it happened.
    /// </summary>
    public class ErrorInfo
    {
        /// <summary>
        /// How serious an entry is. Low, Medium and High are the same levels under the names the
        /// settings and backup code use.
        /// </summary>
        public enum Level
        {
            Empty = 0,
            Information = 1,
            Warning = 2,
            Error = 3,
            Low = Information,
            Medium = Warning,
            High = Error
        }

        private string m_message;
        private Level m_severity;
        private DateTime m_time;

        public ErrorInfo(string message, Level severity)
        {
            m_message = message;
            m_severity = severity;
            m_time = DateTime.Now;
        }

        public string Message
        {
            get { return m_message; }
        }

        public Level Severity
        {
            get { return m_severity; }
        }

        public DateTime Time
        {
            get { return m_time; }
        }

        public override string ToString()
        {
            return m_time.ToString("yyyy-MM-dd HH:mm:ss") + " " + m_severity + ": " + m_message;
        }
    }

    public delegate void ErrorLogHandler(ErrorInfo info);
}
