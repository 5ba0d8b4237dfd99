using System;
using System.Collections.Generic;
using System.Windows;

namespace RendaNia.EventReporting
{
    /// <summary>
    /// Static store shared by the whole process. Every event lands in exactly one of two lists by
    /// type: errors, warnings and messages go to the visible list, the three session types go to
    /// the hidden list.
    /// </summary>
    public static class EventStorage
    {
        private static List<DCTEvent> m_HiddenEvents;      // These events will be hidden and will be shown only when writing log file
        private static List<DCTEvent> m_VisibleEvents;     // These events will be shown to the user
        private static int m_ErrorCount;
        private static int m_WarningCount;
        private static int m_InfoCount;
        private static int m_sessionLoadCount;
        private static int m_sessionUserActionCount;
        private static int m_sessionDebugCount;

        private static string m_logPath;

        private static event ReportNowEvent m_reportEvent;
        /// <summary>
        /// Reports event to parent, parent checks what kind of event it is. Reporting is done with events.
        /// </summary>
        public static event ReportNowEvent ReportEvent
        {
            add { m_reportEvent += value; }
            remove { m_reportEvent -= value; }
        }

        private static event EventAdded m_eventAdded;  // EventStorage - Parent reports event was added
        public static event EventAdded EventAdded
        {
            add { m_eventAdded += value; }
            remove { m_eventAdded -= value; }
        }

        /// <summary>
        /// If true, all Thread was being aborted. exceptions will be hidden from the user
        /// </summary>
        public static bool HideThreadingExceptions = true;
        
        /// <summary>
        /// Initializes new instance of EventStorage with two lists
        /// for visible and hidden events and zeroes event counters.
        /// </summary>
        static EventStorage()
        {
            m_HiddenEvents = new List<DCTEvent>();
            m_VisibleEvents = new List<DCTEvent>();
            m_logPath = string.Empty;

            m_ErrorCount = 0;
            m_WarningCount = 0;
            m_InfoCount = 0;

            m_sessionLoadCount = 0;
            m_sessionUserActionCount = 0;
        }

        /// <summary>
        /// Adds the event to either visible or hidden event list. Increases event count accordingly.
        /// </summary>
        public static void AddEvent(DCTEvent newEvent)
        {
            if (newEvent != null)
            {
                // A thread-abort message is turned into a SessionUserAction event before sorting
                // by type. That moves it to the hidden list and counts it as a user action, not an
                // error. It keeps its message and drive name, but its time is set again by the new
                // event.
                if(HideThreadingExceptions && newEvent.Message.Contains("Thread was being aborted."))
                {
                    newEvent = new DCTEvent(newEvent.Message, newEvent.DriveName, DCTEvent.EventType.SessionUserAction);
                }

                // A type outside these six cases is stored in neither list and counted nowhere.
                // Subscribers to EventAdded are still told about it.
                switch(newEvent.Type)
                {
                    case DCTEvent.EventType.Error:
                        m_ErrorCount++;
                        AddVisibleEvent(newEvent);
                        break;
                    case DCTEvent.EventType.Message:
                        m_InfoCount++;
                        AddVisibleEvent(newEvent);
                        break;
                    case DCTEvent.EventType.Warning:
                        m_WarningCount++;
                        AddVisibleEvent(newEvent);
                        break;
                	case DCTEvent.EventType.SessionLoad:
                        m_sessionLoadCount++;
                        AddHiddenEvent(newEvent);
                        break;
                    case DCTEvent.EventType.SessionUserAction:
                        m_sessionUserActionCount++;
                        AddHiddenEvent(newEvent);
                        break;
                    case DCTEvent.EventType.SessionDebug:
                        m_sessionDebugCount++;
                        AddHiddenEvent(newEvent);
                        break;
                }

                // Subscribers get the event that was stored, so a rewritten thread-abort event
                // arrives already changed to SessionUserAction.
                if (m_eventAdded != null)
                {
                    m_eventAdded(newEvent);
                }


            }

            

        }

        /// <summary>
        /// Adds the event to the list of visible events.
        /// </summary>
        private static void AddVisibleEvent(DCTEvent newEvent)
        {
            // The lock covers only the Add and Parent assignment. The counters, ClearEvents and
            // the Events and AllEvents getters run without it.
            lock (m_VisibleEvents)
            {
                m_VisibleEvents.Add(newEvent);
                // Parent is set to the live list that now holds the event.
                newEvent.Parent = m_VisibleEvents;
            }
        }

        /// <summary>
        /// Adds the event to the list of hidden events.
        /// </summary>
        private static void AddHiddenEvent(DCTEvent newEvent)
        {
            lock (m_HiddenEvents)
            {
                m_HiddenEvents.Add(newEvent);
                newEvent.Parent = m_HiddenEvents;
            }
        }

        /// <summary>
        /// Only raises ReportEvent. It does not store or count the event. Null events, and the case
        /// of no subscribers, are ignored.
        /// </summary>
        public static void Report(DCTEvent newEvent)
        {
            if (newEvent != null)
            {
                if (m_reportEvent != null)
                {
                    m_reportEvent(newEvent);
                }
            }
        }

        /// <summary>
        /// Stores the event before reporting it, so handlers of ReportEvent already see it in the
        /// lists and counts. A thread-abort event that AddEvent rewrites is still reported in its
        /// original form, because Report is given the original reference.
        /// </summary>
        public static void AddAndReport(DCTEvent newEvent)
        {
            AddEvent(newEvent);
            Report(newEvent);
        }

        /// <summary>
        /// Clears all visible events and zeroes event counters.
        /// </summary>
        public static void ClearEvents()
        {
            // Only the visible side is reset. Hidden events and the session counters are kept, so
            // a later session log still has the whole history.
            m_ErrorCount = 0;
            m_WarningCount = 0;
            m_InfoCount = 0;

            m_VisibleEvents.Clear();
        }

        /// <summary>
        /// Writes log file with selected log items.
        /// </summary>
        /// <param name="saveErrors">if true saves error messages from the list.</param>
        /// <param name="saveWarnings">if true saves warnings from the list.</param>
        /// <param name="saveMessages">if true saves messages from the list.</param>
        /// <param name="path">if not empty, writes file to indicated path. If empty, writes file to default path.</param>
        /// <param name="applicationName">name of the application that created log file.</param>
        public static void WriteLogFile(bool saveErrors, bool saveWarnings, bool saveMessages, string path, string applicationName)
        {
            // The constructor does all the work and closes the file. The object is not kept.
            new LogWriter(saveErrors, saveWarnings, saveMessages, path, applicationName);
        }

        /// <summary>
        /// Writes log file with selected log items, the session loads and user actions among them.
        /// </summary>
        /// <param name="saveSessionLoads">if true saves session load events.</param>
        /// <param name="saveSessionUserActions">if true saves session user action events.</param>
        public static void WriteLogFile(bool saveErrors, bool saveWarnings, bool saveMessages, bool saveSessionLoads, bool saveSessionUserActions, string path, string applicationName)
        {
            new LogWriter(saveErrors, saveWarnings, saveMessages, saveSessionLoads, saveSessionUserActions, path, applicationName);
        }

        /// <summary>
        /// Writes log file of the session.
        /// </summary>
        /// <param name="path">if not empty, writes file to indicated path. If empty, writes file to default path.</param>
        /// <param name="applicationName">name of the application that created log file.</param>
        public static void WriteSessionLogFile(string path, string applicationName)
        {
            new LogWriter(path, applicationName);
        }

        /// <summary>
        /// Logs event to empty log file. Used to output debug events.
        /// </summary>
        public static void LogEvent(DCTEvent newEvent)
        {
            if (newEvent != null)
            {
                // An empty m_logPath makes LogWriter create a new timestamped file. Creating it
                // also sets m_logPath, so later calls append to that same file.
                new LogWriter(m_logPath, newEvent);
            }
        }

        #region Properties

        /// <summary>
        /// Gets a list of visible events for the user.
        /// </summary>
        public static List<DCTEvent> Events
        {
            get
            {
                // Returns the live list, not a copy.
                return m_VisibleEvents;
            }
        }

        /// <summary>
        /// Gets a list of all events (hidden and visible).
        /// </summary>
        public static List<DCTEvent> AllEvents
        {
            get
            {
                List<DCTEvent> allEvents = new List<DCTEvent>();
                
                foreach (DCTEvent ev in m_VisibleEvents)
                {
                    allEvents.Add(ev);
                }

                foreach (DCTEvent ev in m_HiddenEvents)
                {
                    allEvents.Add(ev);
                }

                // Merges both lists and orders them by Time. Events with equal times keep no set
                // order, because List.Sort is not stable.
                allEvents.Sort(delegate(DCTEvent x, DCTEvent y) { return DateTime.Compare(x.Time, y.Time); });

                return allEvents;
            }
        }

        #region Count properties

        /// <summary>
        /// Gets the amount of errors in visible events list.
        /// </summary>
        public static int ErrorCount
        {
            get
            {
                return m_ErrorCount;
            }
        }

        /// <summary>
        /// Gets the amount of warnings in visible events list.
        /// </summary>
        public static int WarningCount
        {
            get
            {
                return m_WarningCount;
            }
        }

        /// <summary>
        /// Gets the amount of information messages in visible events list.
        /// </summary>
        public static int InfoCount
        {
            get
            {
                return m_InfoCount;
            }
        }

        /// <summary>
        /// Gets the amount of session load events in hidden event list.
        /// </summary>
        public static int SessionLoadCount
        {
            get
            {
                return m_sessionLoadCount;
            }
        }

        public static int SessionUserActionCount
        {
            get
            {
                return m_sessionUserActionCount;
            }
        }

        /// <summary>
        /// Gets the amount of session debug messages in hidden event list.
        /// </summary>
        public static int SessionDebugCount
        {
            get
            {
                return m_sessionDebugCount;
            }
        }

        #endregion

        /// <summary>
        /// Sets the path of the log file to save debug events.
        /// </summary>
        public static string LogPath
        {
            set
            {
                // Set by LogWriter.GetPath whenever it creates a default file. That makes the most
                // recent default log the target for later debug events.
                m_logPath = value;
            }
        }
        #endregion
    }
}
