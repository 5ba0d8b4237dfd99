/*
 * Represents one reported event with its message, type, optional drive name and creation time, in
 * a form a WPF list can bind to. Index gives the event's 1-based position in the list set through
 * Parent, Image picks an icon by type, and Visible raises PropertyChanged so bindings refresh when
 * it changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Media.Imaging;

namespace RendaNia.EventReporting
{
    public class DCTEvent : INotifyPropertyChanged
    {
        public enum EventType
        {
            /// <summary>
            /// The aliases share values with the six main types, so an event created as Light or
            /// ERROR reports Type == Error and cannot be told apart from one created as Error.
            /// </summary>
            Error = 0, Warning = 1, Message = 2, SessionLoad = 3, SessionUserAction = 4, SessionDebug = 5,
            // Other names the callers use for the same types.
            ERROR = Error, SYSTEM_ERROR = Error, SYSTEM = Error, Light = Error, Unknown = Error, CommunicationAlarm = Error,
            WARN = Warning, WARNING = Warning,
            Info = Message, Information = Message, MESSAGE = Message,
            USER = SessionUserAction, Debug = SessionDebug
        }

        /// <summary>
        /// Names of the types as written in logs; the aliases above share values, so ToString
        /// would not tell which name is given.
        /// </summary>
        private static readonly string[] m_typeNames = { "Error", "Warning", "Message", "SessionLoad", "SessionUserAction", "SessionDebug" };

        /// <summary>
        /// List the event belongs to, set through the write-only Parent property and used only to
        /// compute Index.
        /// </summary>
        private List<DCTEvent> m_parent;

        /// <summary>
        /// Cached 1-based position; 0 means the position has not been found yet.
        /// </summary>
        private int m_index;
        private string m_message;
        private string m_module = string.Empty;
        private string m_method = string.Empty;
        private string m_driveName = "";
        private EventType m_type;
        private bool m_visible;
        private DateTime m_timestamp;
        /// <summary>
        /// The timestamp is local time taken when the event is constructed; this constructor leaves
        /// the drive name empty.
        /// </summary>
        public DCTEvent(string message, EventType type)
        {
            m_message = message;
            m_type = type;
            m_timestamp = DateTime.Now;
        }

        public DCTEvent(string message, string driveName, EventType type)
        {
            m_message = message;
            m_driveName = driveName;
            m_type = type;
            m_timestamp = DateTime.Now;
        }


        /// <summary>
        /// Reads the icon file on each call, since Image does not cache it. Only Error, Warning and
        /// Message get an icon; SessionLoad, SessionUserAction and SessionDebug return null.
        /// </summary>
        private BitmapFrame GetImage()
        {
            switch (m_type)
            {
                case EventType.Error:
                    return WPFTools.LoadIconFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images\\msg_error.png"));
                case EventType.Warning:
                    return WPFTools.LoadIconFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images\\msg_warning.png"));
                case EventType.Message:
                    return WPFTools.LoadIconFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images\\msg_info.png"));
                default:
                    return null;
            }
        }


        #region PropertyChanged


        public event PropertyChangedEventHandler PropertyChanged;

        #endregion PropertyChanged

        #region Properties

        public List<DCTEvent> Parent
        {
            set
            {
                m_parent = value;
            }
        }

        public int Index
        {
            get
            {
                // Parent must be set before Index is read. The first read finds the event's
                // position (the third item gives 3) and caches it, so later reordering of the list
                // does not change the value. While the event is not in the list the result stays 0
                // and the search repeats on each read.
                if (m_index == 0 && m_parent.Contains(this))
                {
                    m_index = m_parent.IndexOf(this) + 1;
                }
                return m_index;
            }
        }
        public string Message
        {
            get
            {
                return m_message;
            }
        }

        public EventType Type
        {
            get
            {
                return m_type;
            }
        }

        public string TypeAsString
        {
            get
            {
                // Works because the enum values run from 0 to 5 in the same order as m_typeNames;
                // an event made with USER (value 4) gives "SessionUserAction".
                return m_typeNames[(int)m_type];
            }
        }

        public string Module
        {
            get
            {
                return m_module;
            }
        }

        public string Method
        {
            get
            {
                return m_method;
            }
        }

        public string Timestamp
        {
            get
            {
                // Time of day only, with a colon before the milliseconds, e.g. "14:05:09:042".
                return m_timestamp.ToString("HH:mm:ss:fff");
            }
        }

        public DateTime Time
        {
            get
            {
                return m_timestamp;
            }
        }

        public BitmapFrame Image
        {
            get
            {
                return GetImage();
            }
        }

        public string DriveName
        {
            get
            {
                return m_driveName;
            }
        }

        public bool Visible
        {
            get
            {
                return m_visible;
            }

            set
            {
                m_visible = value;
                // Only Visible raises PropertyChanged; changes to the other properties, such as a
                // newly cached Index, are not announced to bindings.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Visible"));
                }

            }
        }
        #endregion Properties

    }
}
