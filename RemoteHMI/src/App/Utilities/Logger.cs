/*
 * Routes application messages to registered callbacks and to a list of output streams through one
 * static instance built by the static constructor. Every Report overload ends in the
 * three-argument version, which first calls each handler with the raw icon, caption and message
 * and then writes a formatted ASCII entry to each stream. ShowDialog shows a message box and logs
 * the choice, Fail turns a message into a thrown exception, and AlwaysTrue and AlwaysFalse log a
 * caller stack trace before returning a constant. Handlers and streams stay registered until
 * removed, or for streams, until CloseStreams.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System;
using System.IO;
using System.Text;

namespace App.Utilities
{
    public class Logger
    {
        protected Logger()
        {}

        /// <summary>
        /// Created once by the static constructor; every static member reads and writes this shared
        /// object.
        /// </summary>
        private static Logger instance;

        static Logger()
        {
            instance = new Logger();
        }

        private string applicationName = StringTable.GetString(3585);
        private List<Stream> streams = new List<Stream>();
        /// <summary>
        /// Here this flag only decides whether FormatEntry prefixes a timestamp; Report keeps
        /// delivering to handlers and streams when it is false.
        /// </summary>
        private bool enabled = true;
        private List<KeyValuePair<LogHandler, object>> handlers = new List<KeyValuePair<LogHandler, object>>();

        public static bool Enabled
        {
            get { return instance.enabled; }
            set 
            {
                // Reported before the flag changes, so this notice still carries a timestamp.
                if (!value)
                {
                    Report(StringTable.GetString(3287));                    
                }

                instance.enabled = value;
            }
        }

        public static bool AlwaysFalse
        {
            get 
            {
                // Skipping one frame leaves out this getter, so the trace starts at the code that
                // read the property.
                string trace = GetCallerTrace(1);
                Report(string.Format(StringTable.GetString(3346), trace));
                return false; 
            }
        }

        public static bool AlwaysTrue
        {
            get 
            {
                string trace = GetCallerTrace(1);
                Report(string.Format(StringTable.GetString(3393), trace));
                return true; 
            }
        }

        public static void SetApplicationName(string name)
        {
            instance.applicationName = name;
        }

        public static void AddStream(Stream stream)
        {
            instance.streams.Add(stream);
        }

        public static void RemoveStream(Stream stream)
        {
            // Removing a stream that was never added has no effect.
            bool removed = instance.streams.Remove(stream);
        }

        public static void CloseStreams()
        {
            // Index 0 is removed even when Flush or Close throws, so the loop always ends with an
            // empty list.
            while (instance.streams.Count > 0)
            {
                Stream stream = instance.streams[0];

                try
                {
                    stream.Flush();
                    stream.Close();
                }
                catch
                {}

                instance.streams.RemoveAt(0);               
            }
        }

        public static void AddHandler(LogHandler handler, object state)
        {
            KeyValuePair<LogHandler, object> entry = new KeyValuePair<LogHandler, object>(handler, state);
            instance.handlers.Add(entry);
        }

        public static void RemoveHandler(LogHandler handler, object state)
        {
            KeyValuePair<LogHandler, object> entry = new KeyValuePair<LogHandler, object>(handler, state);
            // Matches on both delegate and state through KeyValuePair equality, so the same pair
            // given to AddHandler must be passed; only the first equal entry is removed.
            bool removed = instance.handlers.Remove(entry);
        }

        public static void Report(string message)
        {
            Report(MessageBoxIcon.Information, message);
        }

        public static void Report(MessageBoxIcon icon, string message)
        {
            Report(icon, instance.applicationName, message);
        }

        public static void Report(MessageBoxIcon icon, string caption, string message)
        {
            string entry = FormatEntry(icon, caption, message) + StringTable.GetString(3456);            
            byte[] bytes;

            // Handlers get the unformatted caption and message plus their registered state; an
            // exception thrown by a handler propagates and leaves later handlers and all streams
            // uncalled.
            foreach (KeyValuePair<LogHandler, object> handler in instance.handlers)
            {
                handler.Key(icon, caption, message, handler.Value);
            }

            // ASCIIEncoding turns characters outside the ASCII range into question marks in the
            // stream output.
            bytes = new ASCIIEncoding().GetBytes(entry);

            foreach (Stream stream in instance.streams)
            {
                try
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                }
                catch
                {
                    // A failed write closes the stream, but it stays in the list until
                    // RemoveStream or CloseStreams.
                    try
                    {
                        stream.Close();
                    }
                    catch
                    {}
                }
            }
        }

        public static void Report(Exception exception)
        {
            Report(FormatEntry(exception));
        }

        public static void Report2(string message)
        {
            Report(message);
        }

        public static void ReportWithCaller(string message)
        {
            string trace = GetCallerTrace(1);

            if (message == null)
            {
                // A null message gets its own format that carries only the trace.
                Report(string.Format(StringTable.GetString(3461), trace));
                return;
            }

            Report(string.Format(StringTable.GetString(3502), message, trace));
        }

        public static DialogResult ShowDialog(MessageBoxIcon icon, string message, MessageBoxButtons buttons)
        {
            return ShowDialog(icon, instance.applicationName, message, buttons);
        }

        public static DialogResult ShowDialog(MessageBoxIcon icon, string caption, string message, MessageBoxButtons buttons)
        {
            DialogResult result = MessageBox.Show(message, caption, buttons, icon);
            // Logged after the user answers, with the chosen DialogResult name placed between two
            // string-table fragments.
            Report(icon, caption, message + StringTable.GetString(3555) + result.ToString() + StringTable.GetString(3582));
            return result;
        }

        public static void Fail(string message)
        {
            Fail(new Exception(message));
        }

        public static void Fail(Exception exception)
        {
            // Never returns; ConfigNode relies on this throw to stop a lookup or assignment.
            throw exception;
        }

        public static string FormatEntry(Exception exception)
        {
            return exception.ToString();
        }

        public static string FormatEntry(MessageBoxIcon icon, string caption, string message)
        {
            // The timestamp uses the current culture's default DateTime format, and one separator
            // string joins timestamp, icon name, caption and message.
            string text = instance.enabled ? DateTime.Now.ToString() + StringTable.GetString(1503) : "";
            text += icon + StringTable.GetString(1503) + caption + StringTable.GetString(1503) + message;
            return text;
        }

        private static string GetCallerTrace(int skipFrames)
        {
            try
            {
                // The extra frame skips GetCallerTrace itself, on top of the frames the caller
                // asks to drop.
                StackTrace stackTrace = new StackTrace(skipFrames + 1);
                string result = stackTrace.ToString();

                // The text Report appends after each entry is swapped for the field separator from
                // FormatEntry, and each remaining '\n' becomes a tab.
                result = result.Replace(StringTable.GetString(3456), StringTable.GetString(1503));                
                result = result.Replace('\n', '\t');
                return result;
            }catch{
                return "";
            }
        }
    }
}
