using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Linq;

namespace Welvovia.UserMessages
{

    public delegate void DebugMessageEventDelegate(MessageBoxIcon MsgType, string caption, string message, object userObj);

    /// <summary>
    /// Static logger: every debug message goes to the registered handlers and then to every added
    /// stream as one ASCII line. None of this is locked, so register and remove handlers or streams
    /// from a single thread.
    /// </summary>
    public class clsUserMessage
    {
        //Singelton class to be able to make static usage of public functions
        //Used mainly to send messages to debug file
        private static clsUserMessage s_MsgHandler;

        static clsUserMessage()
        {
            s_MsgHandler = new clsUserMessage();
        }

        // Default value for caption. Can be modified with SetDefaultCaption function
        private string m_DefaultCaption = "No caption";
        private List<Stream> m_MsgStreams = new List<Stream>();
        private bool m_TimestampToLog = true;

        private List<KeyValuePair<DebugMessageEventDelegate, object>> m_DebugMsgEventHandlers = new List<KeyValuePair<DebugMessageEventDelegate, object>>();

        //This protected constuctor is to prevent undesired creation of instances of this class
        protected clsUserMessage()
        {
        }
        /// <summary>
        /// Turning timestamps off is logged first, so the log shows where they stop.
        /// </summary>
        public static bool TimestampToLogRow
        {
            get { return s_MsgHandler.m_TimestampToLog; }
            set
            {
                if (value == false)
                    DebugMessage("Removing timestamps from log.");
                s_MsgHandler.m_TimestampToLog = value;
            }

        }
        //
        // This "call" is only for tracing purposes
        //  - to trace whether disabled features are used or not
        //
        public static bool DisabledBranch
        {
            // Logs the calling location and always returns false, so an if on it never runs its
            // branch.
            get
            {
                string stackTrace = getStackTraceStr(1);
                DebugMessage(string.Format("Disabled branch at: {0}", stackTrace));
                return false;
            }
        }
        //
        // This "call" is only for tracing purposes
        //  - to trace whether used features are used or not
        //
        public static bool TrueAllways
        {
            // Logs the calling location and always returns true.
            get
            {
                string stackTrace = getStackTraceStr(1);
                DebugMessage(string.Format("Branch allways executed at: {0}", stackTrace));
                return true;
            }
        }



        public static void SetDefaultCaption(string defaultCaption)
        {
            s_MsgHandler.m_DefaultCaption = defaultCaption;
        }
        /// <summary>
        /// Adds a stream to the handler. Messages will be written to the added stream
        /// </summary>
        /// <param name="debugStream">Stream to be added</param>
        public static void AddDebugStream(Stream debugStream)
        {
            s_MsgHandler.m_MsgStreams.Add(debugStream);
        }
        /// <summary>
        /// Removes stream from the handler. 
        /// </summary>
        /// <param name="debugStream">Stream to be removed</param>
        public static void RemoveDebugStream(Stream debugStream)
        {
            s_MsgHandler.m_MsgStreams.Remove(debugStream);
        }
        /// <summary>
        /// Function to close all added and opened debug streams
        /// </summary>
        public static void CloseAllDebugStreams()
        {
            // Flush or close errors are ignored so every stream is still removed.
            while (s_MsgHandler.m_MsgStreams.Count() > 0)
            {
                Stream strm = s_MsgHandler.m_MsgStreams[0];
                try
                {
                    strm.Flush();
                    strm.Close();
                }
                catch { }
                s_MsgHandler.m_MsgStreams.RemoveAt(0);
            }

        }

        public static void AddDebugEventHandler(DebugMessageEventDelegate eventHandler, object userObj)
        {
            KeyValuePair<DebugMessageEventDelegate, object> eventAndObject = new KeyValuePair<DebugMessageEventDelegate, object>(eventHandler, userObj);
            s_MsgHandler.m_DebugMsgEventHandlers.Add(eventAndObject);
        }
        public static void RemoveDebugEventHandler(DebugMessageEventDelegate eventHandler, object userObj)
        {
            KeyValuePair<DebugMessageEventDelegate, object> eventAndObject = new KeyValuePair<DebugMessageEventDelegate, object>(eventHandler, userObj);
            // Removal matches both the delegate and the same user object as when it was added.
            s_MsgHandler.m_DebugMsgEventHandlers.Remove(eventAndObject);
        }
        public static void DebugMessage(string message)
        {
            DebugMessage(MessageBoxIcon.Asterisk, message);
        }

        public static void DebugMessage(System.Windows.Forms.MessageBoxIcon MsgType, string message)
        {
            DebugMessage(MsgType, s_MsgHandler.m_DefaultCaption, message);
        }
        public static void DebugMessage(System.Windows.Forms.MessageBoxIcon MsgType, string caption, string message)
        {
            string fullString = GetDebugMsg(MsgType, caption, message) + "\r\n";

            // Handlers get the raw message with no timestamp; a handler that throws stops the
            // later handlers and stream writes.
            foreach(KeyValuePair<DebugMessageEventDelegate, object> eventAndObject in s_MsgHandler.m_DebugMsgEventHandlers)
            {
                eventAndObject.Key(MsgType, caption, message, eventAndObject.Value);
            }

            // Also wrote to stream, if exist
            byte[] datax = new System.Text.ASCIIEncoding().GetBytes(fullString);
            foreach (Stream strm in s_MsgHandler.m_MsgStreams)
            {
                // A failed stream is closed but stays in the list, so every later message tries it
                // again and fails.
                try
                {
                    strm.Write(datax, 0, datax.Count());
                    strm.Flush();
                }
                catch 
                { 
                    // Error while writing data. Try to close stream. Continue executing. 
                    try
                    {
                        strm.Close();
                    }
                    catch { }
                }
            }
        }

        public static void DebugMessage(Exception ex)
        {
            DebugMessage(GetDebugMsg(ex));
        }

        /// <summary>
        /// Indicate that the support for some functionality will be implemented in future with
        /// the parameter string
        /// </summary>
        public static void TodoMessage(string message)
        {
            DebugMessage(message);
        }
        //
        // This "call" is only for tracing purposes
        //  - to trace debug features are left in the code,
        //    which should be removed in shipped SW
        //
        public static void EmptyBranch(string message)
        {
            string stackTrace = getStackTraceStr(1);
            if (message == null)
                DebugMessage(String.Format("Embty branch at: {0}", stackTrace));
            else
                DebugMessage(String.Format("Empty branch \"{0}\" at: {1}", message, stackTrace));
        }

        public static DialogResult ShowUserMessage(MessageBoxIcon MsgType, string message, MessageBoxButtons buttons)
        {
            return ShowUserMessage(MsgType, s_MsgHandler.m_DefaultCaption, message, buttons);
        }
        public static DialogResult ShowUserMessage(MessageBoxIcon MsgType, string caption, string message, MessageBoxButtons buttons)
        {
            DialogResult retval;
            retval = MessageBox.Show(message, caption, buttons, MsgType);
            DebugMessage(MsgType, caption, message + "(user answer:" + retval + ")");
            return retval;
        }

        public static void ThrowException(string exceptionString)
        {
            ThrowException(new Exception(exceptionString));
        }

        /// <summary>
        /// Throwing the given instance again resets its stack trace to this point.
        /// </summary>
        public static void ThrowException(Exception ex)
        {
            throw ex;
        }





        public static string GetDebugMsg(Exception ex)
        {
            string msgString = ex.ToString();
            return msgString;
        }



        /// <summary>
        /// The timestamp uses the current culture's default DateTime format, followed by a tab.
        /// </summary>
        public static string GetDebugMsg(System.Windows.Forms.MessageBoxIcon MsgType, string caption, string message)
        {
            string timestamp;

            DateTime tnow = DateTime.Now;
            if (s_MsgHandler.m_TimestampToLog)
                timestamp = tnow + "\t";
            else
                timestamp = "";

            string fullstr = timestamp + MsgType + "\t" + caption + "\t" + message;
            return fullstr;
        }


        /*
         * Finds out the pat inside the source code were this call is done
         */
        private static string getStackTraceStr(int skipFrames)
        {
            try
            {
                // The extra 1 skips this method itself, so skipFrames counts from its caller. Line
                // breaks become tabs so the trace stays on one log row.
                StackTrace stackTrace = new StackTrace(skipFrames + 1);
                string strStackTrace = stackTrace.ToString().Replace("\r\n", "\t").Replace('\n', '\t');
                return strStackTrace;
            }
            catch
            {
                return "";
            }
        }

    }
}
