using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using System.Collections;

namespace RendaNia.EventReporting
{
    /// <summary>
    /// Each constructor opens, writes and closes one file in a single step. The writer is closed
    /// only if nothing throws before the close.
    /// </summary>
    class LogWriter
    {
        private TextWriter tw;
        private string m_path = string.Empty;
        private string m_name = "N/A";

        /// <summary>
        /// Writes empty log file used to output debug events.
        /// </summary>
        public LogWriter(string path, DCTEvent newEvent)
        {
            m_path = path;

            // An empty path starts a new file with the debug header. Any other path appends to an
            // existing file with no header, and that file is written in UTF-8 without a BOM.
            if (m_path.Equals(string.Empty))
            {
                string date = System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
                InitializeWriter(WriteDebugInfo(date));
            }
            else
            {
                OpenFile();
            }

            LogEvent(newEvent);

            tw.Close();
        }

        /// <summary>
        /// Writes log file with selected log items.
        /// </summary>
        /// <param name="saveErrors">if true saves error messages from the list.</param>
        /// <param name="saveWarnings">if true saves warnings from the list.</param>
        /// <param name="saveMessages">if true saves messages from the list.</param>
        /// <param name="path">if not empty, writes file to indicated path. If empty, writes file to default path.</param>
        /// <param name="applicationName">name of the application that created log file.</param>
        public LogWriter(bool saveErrors, bool saveWarnings, bool saveMessages, string path, string applicationName)
        {
            m_path = path;
            m_name = applicationName;

            // This date appears in the header. GetPath formats its own timestamp separately for
            // the file name, so the two can differ by a second.
            string date = System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");

            // Passing false for the three session flags leaves their counts out of the header.
            InitializeWriter(WriteLogInfo(saveErrors, saveWarnings, saveMessages, false, false, false, date));
            WriteLogToFile(saveErrors, saveWarnings, saveMessages, false, false, EventStorage.Events);

            tw.Close();
        }

        /// <summary>
        /// Writes log file with selected log items, taken from all events so that the selected
        /// session types can be written too.
        /// </summary>
        public LogWriter(bool saveErrors, bool saveWarnings, bool saveMessages, bool saveSessionLoads, bool saveSessionUserActions, string path, string applicationName)
        {
            m_path = path;
            m_name = applicationName;

            string date = System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");

            InitializeWriter(WriteLogInfo(saveErrors, saveWarnings, saveMessages, saveSessionLoads, saveSessionUserActions, false, date));
            WriteLogToFile(saveErrors, saveWarnings, saveMessages, saveSessionLoads, saveSessionUserActions, EventStorage.AllEvents);

            tw.Close();
        }

        /// <summary>
        /// Writes log file of the session.
        /// </summary>
        /// <param name="path">if not empty, writes file to indicated path. If empty, writes file to default path.</param>
        /// <param name="applicationName">name of the application that created log file.</param>
        public LogWriter(string path, string applicationName)
        {
            m_path = path;
            m_name = applicationName;

            string date = System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");

            InitializeWriter(WriteLogInfo(true, true, true, true, true, true, date));
            WriteLogToFile(EventStorage.AllEvents);

            tw.Close();
        }
        
        /// <summary>
        /// Initializes text writer and writes  header information.
        /// </summary>
        private void InitializeWriter(ArrayList info)
        {
            // append is false, so a file already at the path is overwritten.
            tw = new StreamWriter(GetPath(), false, Encoding.UTF8);

            foreach (string item in info)
            {
                tw.WriteLine(item);
            }
        }

        /// <summary>
        /// Opens file to write debug events.
        /// </summary>
        private void OpenFile()
        {
            // append is true, so the file is created if it is missing.
            tw = new StreamWriter(GetPath(), true);
        }

        /// <summary>
        /// Retrieves log file header information.
        /// </summary>
        /// <param name="date">current date.</param>
        private ArrayList WriteLogInfo(bool saveErrors, bool saveWarnings, bool saveMessages, bool saveSessionLoads, bool saveSessionUserActions, bool saveSessionDebug, string date)
        {
            ArrayList list = new ArrayList();

            list.Add("Application name: " + m_name);
            list.Add("");
            list.Add("Date: " + date);
            list.Add("");
            list.Add("Operating system: " + Environment.OSVersion.VersionString);
            list.Add("");
            list.Add("");
            list.Add("---------------------------------------------");
            list.Add("");
            list.Add("Error log:");
            list.Add("");

            if (saveErrors)
            {
                list.Add("Errors: " + EventStorage.ErrorCount.ToString());
            }

            if (saveWarnings)
            {
                list.Add("Warnings: " + EventStorage.WarningCount.ToString());
            }

            if (saveMessages)
            {
                list.Add("Messages: " + EventStorage.InfoCount.ToString());
            }


            if (saveSessionLoads)
            {
                list.Add("Session loads: " + EventStorage.SessionLoadCount.ToString());
            }

            if (saveSessionUserActions)
            {
                list.Add("Session user actions: " + EventStorage.SessionUserActionCount.ToString());
            }

            if (saveSessionDebug)
            {
                list.Add("Session debug messages: " + EventStorage.SessionDebugCount.ToString());
            }

            list.Add("");

            // The selection note appears only when at least one of the three types is left out.
            // Example: errors and messages selected, so i is 2, giving "...following items were
            // logged: Errors, Messages". If none are selected the list after the colon is empty.
            if (!saveErrors || !saveWarnings || !saveMessages)
            {
                string saved = string.Empty;
                int i = 0;

                if (saveErrors) { i++; }
                if (saveWarnings) { i++; }
                if (saveMessages) { i++; }

                if (i > 1)
                {
                    saved = "User selection applied. Only following items were logged: ";
                }
                else
                {
                    saved = "User selection applied. Only following item was logged: ";
                }

                string errorTypes = string.Empty;
                if (saveErrors) { errorTypes += "Errors"; }
                if (saveWarnings)
                {
                    if (errorTypes.Equals(string.Empty))
                    {
                        errorTypes += "Warnings";
                    }
                    else
                    {
                        errorTypes += ", Warnings";
                    }
                }
                if (saveMessages)
                {
                    if (errorTypes.Equals(string.Empty))
                    {
                        errorTypes += "Messages";
                    }
                    else
                    {
                        errorTypes += ", Messages";
                    }
                }
                list.Add(saved + errorTypes);
            }
            else
            {
                list.Add("");
            }

            list.Add("");

            return list;
        }

        /// <summary>
        /// Retrieves debug file header information.
        /// </summary>
        /// <param name="date">current date.</param>
        private ArrayList WriteDebugInfo(string date)
        {
            ArrayList list = new ArrayList();

            list.Add("Application name: " + m_name);
            list.Add("");
            list.Add("Date: " + date);
            list.Add("");
            list.Add("Operating system: " + Environment.OSVersion.VersionString);
            list.Add("");
            list.Add("");
            list.Add("---------------------------------------------");
            list.Add("");
            list.Add("Debug messages:");
            list.Add("");
            list.Add("");
            
            return list;
        }

        /// <summary>
        /// Writes events from list of visible events to the log file.
        /// </summary>
        private void WriteLogToFile(bool saveErrors, bool saveWarnings, bool saveMessages, bool saveSessionLoads, bool saveSessionUserActions, List<DCTEvent> list)
        {
            string logItem = string.Empty;
            bool logged = false;

            for (int i = 0; i < list.Count; i++)
            {
                DCTEvent e = list[i];

                // Reset on every event, so only entries whose type matches its flag are written.
                // Session debug entries always fall through to default and are skipped.
                logged = false;

                switch (e.Type)
                {
                    case (DCTEvent.EventType.Error):
                        if (saveErrors) { logged = true; }
                        break;
                    case (DCTEvent.EventType.Warning):
                        if (saveWarnings) { logged = true; }
                        break;
                    case (DCTEvent.EventType.Message):
                        if (saveMessages) { logged = true; }
                        break;
                    case (DCTEvent.EventType.SessionLoad):
                        if (saveSessionLoads) { logged = true; }
                        break;
                    case (DCTEvent.EventType.SessionUserAction):
                        if (saveSessionUserActions) { logged = true; }
                        break;
                    default:
                        break;
                }

                if (logged)
                {
                    logItem = "[" + e.Timestamp + "] ";
                    logItem = logItem + e.DriveName + " ";
                    logItem = logItem + e.TypeAsString + ": ";
                    logItem += e.Message;

                    tw.WriteLine(logItem);
                }
            }
        }

        /// <summary>
        /// Writes events to the log file.
        /// </summary>
        private void WriteLogToFile(List<DCTEvent> list)
        {
            string logItem = string.Empty;

            for (int i = 0; i < list.Count; i++)
            {
                DCTEvent e = list[i];
                
                logItem = "[" + e.Timestamp + "] ";
                logItem = logItem + e.DriveName + " ";
                logItem = logItem + e.TypeAsString + ": ";
                logItem += e.Message;

                tw.WriteLine(logItem);
            }
        }

        /// <summary>
        /// Logs a single event in debug file.
        /// </summary>
        private void LogEvent(DCTEvent newEvent)
        {
            string logItem = string.Empty;

            logItem = "[" + newEvent.Timestamp + "] ";
            // Unlike the full log lines, debug lines leave out DriveName.
            logItem = logItem + newEvent.TypeAsString + ": ";
            logItem += newEvent.Message;

            tw.WriteLine(logItem);

        }

        /// <summary>
        /// Gets the desired path for the log file.
        /// </summary>
        /// <returns>log file path as a string.</returns>
        private string GetPath()
        {
            // The default file goes in a Log folder next to the executing assembly. It is named by
            // the time to the second, so two logs in the same second would use the same file.
            if(m_path.Equals(string.Empty))
            {
                string date = System.DateTime.Now.ToString("dd_MM_yyyy HH_mm_ss");
                string currentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);

                currentPath += @"\Log";
                if (!Directory.Exists(currentPath))
                {
                    Directory.CreateDirectory(currentPath);
                }

                string logName = "ErrorLog " + date + ".txt";

                currentPath = currentPath + @"\" + logName;

                EventStorage.LogPath = currentPath;
            
                return currentPath;
            }
            else
            {
                // A bare file name is made relative to the current directory so that it has a
                // directory part to split off.
                if(!m_path.Contains(@"\") && !m_path.Contains("/"))
                {
                    m_path = @".\" + m_path;
                }

                // Both backslashes and forward slashes are treated as separators, so the last one
                // of either kind splits off the directory part.
                int lastSlash = m_path.LastIndexOfAny(new char[] { '\\', '/' });
                string dir = m_path.Substring(0, lastSlash);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                return m_path;
            }

        }
    }
}
