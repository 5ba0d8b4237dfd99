using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace App
{
    /// <summary>
    /// The program's event log. Every entry is kept; LogEvent, ReportError and Show also raise
    /// ErrorLogged, which the main window answers with a message box in interactive runs.
    /// </summary>
    public static class Dialogs
    {
        private static readonly List<ErrorInfo> s_events = new List<ErrorInfo>();

        public static event ErrorLogHandler ErrorLogged;

        /// <summary>Title used for the written log and reports.</summary>
        public static string Caption { get; set; } = string.Empty;

        public static List<ErrorInfo> Events
        {
            get
            {
                lock (s_events)
                {
                    return new List<ErrorInfo>(s_events);
                }
            }
        }

        public static int ErrorCount
        {
            get { return Count(ErrorInfo.Level.Error); }
        }

        public static int WarningCount
        {
            get { return Count(ErrorInfo.Level.Warning); }
        }

        public static int InfoCount
        {
            get { return Count(ErrorInfo.Level.Information); }
        }

        private static int Count(ErrorInfo.Level level)
        {
            int count = 0;
            foreach (ErrorInfo info in Events)
            {
                if (info.Severity == level)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>Records an entry without telling the user.</summary>
        public static void Report(ErrorInfo info)
        {
            lock (s_events)
            {
                s_events.Add(info);
            }
            System.Diagnostics.Trace.WriteLine(info.ToString());
        }

        public static void Log(ErrorInfo info)
        {
            Report(info);
        }

        /// <summary>Records an entry and tells the user.</summary>
        public static void LogEvent(ErrorInfo info)
        {
            Report(info);
            ErrorLogHandler handler = ErrorLogged;
            if (handler != null)
            {
                handler(info);
            }
        }

        public static void ReportError(ErrorInfo info)
        {
            LogEvent(info);
        }

        public static void Show(ErrorInfo info)
        {
            LogEvent(info);
        }

        public static void Clear()
        {
            lock (s_events)
            {
                s_events.Clear();
            }
        }

        /// <summary>
        /// The entries of the chosen levels as text, one a line, under the title.
        /// </summary>
        public static string GetReport(bool errors, bool warnings, bool information, string title)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine(title);
            foreach (ErrorInfo info in Events)
            {
                if ((errors && info.Severity == ErrorInfo.Level.Error) ||
                    (warnings && info.Severity == ErrorInfo.Level.Warning) ||
                    (information && (info.Severity == ErrorInfo.Level.Information || info.Severity == ErrorInfo.Level.Empty)))
                {
                    text.AppendLine(info.ToString());
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// Writes the entries of the chosen levels to the log file of an unattended run.
        /// </summary>
        public static void WriteLogFile(bool errors, bool warnings, bool information, string path, string title)
        {
            File.WriteAllText(path, GetReport(errors, warnings, information, title));
        }

        /// <summary>Writes a report to a file.</summary>
        public static void SaveReport(string path, ReportData report)
        {
            File.WriteAllText(path, report.Text);
        }

        /// <summary>
        /// Shows a report: the listeners of ReportShown show it; with none it goes to the log.
        /// </summary>
        public static void ShowReport(bool errors, bool warnings, bool information, string text, string title)
        {
            Action<string, string> handler = ReportShown;
            string report = text + Environment.NewLine + GetReport(errors, warnings, information, title);
            if (handler != null)
            {
                handler(report, title);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(report);
            }
        }

        public static event Action<string, string> ReportShown;
    }

    /// <summary>
    /// The text of a report of the current event log.
    /// </summary>
    public class ReportData
    {
        public ReportData(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public static ReportData Current()
        {
            return new ReportData(Dialogs.GetReport(true, true, true, Dialogs.Caption));
        }
    }
}
