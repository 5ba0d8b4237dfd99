/*
 * Carries HMI requests between a local client and a remote HMI server as single lines of ASCII
 * text over a stream. WrapperHMI implements the communication interface: it opens a stream (its
 * own TCP socket to localhost, or streams the caller gives), sends an OPEN message, and then runs
 * every call through sendAndReceive, which holds a mutex while it writes one request line and
 * reads one reply line. SimpleFormatter turns each csRemoteHMIMsg into a line that starts with an
 * operation token such as ">sr" or "<sa" and ends with the client name, and parses reply lines
 * back into messages. RemoteSettingConverter renders serial or TCP settings as the connection URI
 * that an OPEN message carries.
 */
using System;
using System.Text;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;
using System.Net.Sockets;

using HMI;
using Welvovia.Environment.CommandLineUtils;
using Welvovia.NorvatiaBaseUtils;
using Welvovia.UserMessages;

using Welvovia.Environment;

using System.Windows.Forms;



namespace Welvovia.RemoteHMI


{
    /// <summary>
    /// Connection description sent in OPEN messages; two settings count as the same connection when
    /// their URI strings match.
    /// </summary>
    public interface ICommSettings
    {
        string ConnUri { get; }
        bool IsSameConnection(ICommSettings other);
    }

    public class RemoteSettingConverter : ICommSettings
    {
        private string m_connUri = "N/A";

        public RemoteSettingConverter(object settings)
        {
            if (settings is Serial.SerialPortSettings)
            {
                this.m_connUri = "COM://" + ((Serial.SerialPortSettings)settings).PortName + "," + ((Serial.SerialPortSettings)settings).BaudRate.ToString();
            }
            else if (settings is TcpIp.TCPCommSettings)
            {
                this.m_connUri = "TCP://" + ((TcpIp.TCPCommSettings)settings).HostName + ":" + ((TcpIp.TCPCommSettings)settings).Port;
            }
        }

        public string ConnUri
        {
            get { return m_connUri; }
        }


        public bool IsSameConnection(ICommSettings other)
        {
            return other.ConnUri.Equals(this.ConnUri);
        }
    }
    /// <summary>
    /// Line-based text formatter. Only Serialize and Deserialize of IFormatter work; the Binder,
    /// Context and SurrogateSelector members throw NotSupportedException.
    /// </summary>
    public class SimpleFormatter : IFormatter
    {
        /// <summary>
        /// Appended as the last token of every outgoing line. Deserialize overwrites it when an
        /// incoming &gt;op or &gt;ctrl line has a third token, so a receiving formatter puts the
        /// sender's name on its own replies.
        /// </summary>
        private string m_ClientName;
        public SimpleFormatter(string clientName)
        {
            m_ClientName = clientName;
        }


        public string ClientName
        {
            get { return m_ClientName; }
        }
        #region IFormatter Members

        public System.Runtime.Serialization.SerializationBinder Binder
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public System.Runtime.Serialization.StreamingContext Context
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }
       /// <summary>
       /// Static, so it is shared by every formatter. When true, each serialized line is also
       /// written to the debug log.
       /// </summary>
       public static bool s_DebugSocketMsgs = true;
        /// <summary>
        /// Reads one line byte by byte until '\n' or the end of the stream, drops every '\r' and
        /// maps each byte to one char. For example, "&lt;op 0 app\r\n" becomes "&lt;op 0 app". An
        /// empty line, or a stream that ends at once, yields null, and sendAndReceive treats null
        /// as no reply.
        /// </summary>
        public object Deserialize(System.IO.Stream serializationStream)
        {
            string instr = "";
            int readbyte;
            do
            {
                readbyte = serializationStream.ReadByte();

                if (readbyte < 0)
                    break;
                if (readbyte == '\n')
                    break;

                if (readbyte != '\r')
                    instr += (char)readbyte;
            }
            while (readbyte != '\n');
            if (instr == "")
                return null;
            return Deserialize(instr);
        }

        /// <summary>
        /// Parses one line into a message. Tokens are split on single spaces, so an empty data
        /// field written as two spaces becomes an empty token: "&gt;sr 5  100 app" gives tokens[2]
        /// "" and tokens[3] "100". Missing tokens or bad numbers are caught below, and the method
        /// returns a message with Except set instead of throwing. An unknown operand returns null.
        /// </summary>
        public object Deserialize(string msgString)
        {
            csRemoteHMIMsg msg = null;

            try
            {
                // Lines that start with an underscore are script commands. They skip
                // csRemoteHMIMsg parsing, so the returned object has a different type from every
                // other branch.
                if (msgString.StartsWith("_"))
                {
                    return clsScriptCommand.Deserialize(msgString);
                }

                String[] tokens = msgString.Split(" ".ToCharArray());

                // Operands are matched case-insensitively; a leading '>' marks a request and '<'
                // marks its answer.
                switch (tokens[0].ToLower())
                {
                    case ">op":	// open 
                        msg = new csRemoteHMIMsg(csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.OPEN);
                        // tokens[1] is the connection URI written by GetCommSettingsString. A URI
                        // that contains a space would shift the client-name token.
                        msg.CommSettings = GetCommunicationSettings(tokens[1]);
                        if (tokens.Length >= 3)
                        {
                            this.m_ClientName = tokens[2];
                        }
                        break;

                    case "<op":	// open
                        msg = new csRemoteHMIMsg(csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.OPEN_ANSWER);
                        msg.IntRetval = int.Parse(tokens[1]);
                        break;

                    case ">cl":	// close
                        msg = new csRemoteHMIMsg(csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.CLOSE);
                        break;

                    case "<cl":	// close
                        msg = new csRemoteHMIMsg(csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.CLOSE_ANSWER);
                        msg.IntRetval = int.Parse(tokens[1]);
                        break;

                    case ">sr":	// Send HMIMessageTypes.READ
                        msg = new csRemoteHMIMsg(csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.TRANSFER);
                        msg.HmiMsg = new HMIMessage();
                        msg.HmiMsg.Type = (byte)HMIMessageTypes.READ;
                        // Object is a single byte, so a value above 255 fails here and ends up in
                        // Except.
                        msg.HmiMsg.Object = byte.Parse(tokens[1]);
                        // tokens[2] is the hyphenated hex that GetMsgAsSerialString writes with
                        // BitConverter.ToString, for example "0A-FF"; tokens[3] is the wait time
                        // that follows it.
                        msg.HmiMsg.DataField = clsByteArrayUtils.ConvertToBytes(tokens[2]);
                        msg.WaitTimeInMs = int.Parse(tokens[3]);
                        break;

                    case ">sw":	// Send HMIMessageTypes.WRITE
                        msg = new csRemoteHMIMsg(csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.TRANSFER);
                        msg.HmiMsg = new HMIMessage();
                        msg.HmiMsg.Type = (byte)HMIMessageTypes.WRITE;
                        msg.HmiMsg.Object = byte.Parse(tokens[1]);
                        msg.HmiMsg.DataField = clsByteArrayUtils.ConvertToBytes(tokens[2]);
                        msg.WaitTimeInMs = int.Parse(tokens[3]);
                        break;

                    case ">swr":	// Send HMIMessageTypes.WRITE_RESPONSE
                        msg = new csRemoteHMIMsg(csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.TRANSFER);
                        msg.HmiMsg = new HMIMessage();
                        msg.HmiMsg.Type = (byte)HMIMessageTypes.WRITE_RESPONSE;
                        msg.HmiMsg.Object = byte.Parse(tokens[1]);
                        msg.HmiMsg.DataField = clsByteArrayUtils.ConvertToBytes(tokens[2]);
                        msg.WaitTimeInMs = int.Parse(tokens[3]);
                        break;

                    case "<sa":	// Answer to Send
                        msg = new csRemoteHMIMsg(csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.TRANSFER);
                        // int.MinValue marks an answer whose return value could not be parsed. The
                        // inner try keeps a partial answer, so parse errors in this case are only
                        // logged and never reach Except.
                        msg.IntRetval = int.MinValue;
                        msg.HmiMsg = new HMIMessage();
                        msg.HmiMsg.Type = (byte)HMIMessageTypes.ANSWER;
                        try
                        {
                            msg.IntRetval = int.Parse(tokens[1]);
                            msg.HmiMsg.Object = byte.Parse(tokens[2]);
                            msg.HmiMsg.DataField = clsByteArrayUtils.ConvertToBytes(tokens[3]);
                        }
                        catch (Exception except)
                        {
                            clsUserMessage.DebugMessage(except);
                        }
                        break;

                    case ">gm":	// Get mode
                        msg = new csRemoteHMIMsg(csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.GET_MODE);
                        break;

                    case "<gm":	// Answer to get mode
                        msg = new csRemoteHMIMsg(csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.GET_MODE_ANSWER);
                        msg.IntRetval = int.Parse(tokens[1]);
                        break;

                    case ">ctrl":	// Control command
                        msg = new csRemoteHMIMsg(csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.CONTROL);
                        // Only the first token after the operand is taken. A control string that
                        // contains a space would be cut short, and its second word would be taken
                        // as the client name.
                        msg.ControlString = tokens[1];
                        if (tokens.Length >= 3)
                        {
                            this.m_ClientName = tokens[2];
                        }
                        break;

                    case "<ctrl":	// Answer to control command
                        msg = new csRemoteHMIMsg(csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.CONTROL_ANSWER);
                        msg.IntRetval = int.Parse(tokens[1]);
                        break;

                    default:
                        // msg stays null here, so the caller gets null for an unknown operand.
                        clsUserMessage.DebugMessage("Invalid operand(" + tokens[0] + ")");
                        break;
                }
            }
            catch (Exception except)
            {
                clsUserMessage.DebugMessage(except);
                // msg is still null when the failure happened before any message object existed,
                // such as a null string or a failing script-command parse.
                if (msg == null)
                    msg = new csRemoteHMIMsg(csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.NONE);
                msg.Except = except;
            }
            return msg;
        }

        /// <summary>
        /// Writes one message as ASCII bytes. The exact runtime type is compared, so only
        /// csRemoteHMIMsg and clsScriptCommand are accepted and subclasses throw. Characters
        /// outside ASCII are written as '?'.
        /// </summary>
        public void Serialize(System.IO.Stream serializationStream, object graph)
        { 
            byte[] sme;
            string strbuf = "";
            Type type = graph.GetType();
            if (type == typeof(csRemoteHMIMsg))
            {
                // Only csRemoteHMIMsg lines get the '\n' terminator that Deserialize(Stream) reads
                // up to.
                strbuf = GetMsgAsSerialString((csRemoteHMIMsg)graph) + "\n";
                if (s_DebugSocketMsgs)
                    clsUserMessage.DebugMessage(strbuf);
            }
            else if (type == typeof(clsScriptCommand))
            {
                strbuf = ((clsScriptCommand)graph).SerializeString();
                if (s_DebugSocketMsgs)
                    clsUserMessage.DebugMessage(strbuf);
            }
            else
                clsUserMessage.ThrowException("SimpleFormatter supports only objects of csRemoteHMIMsg- or clsScriptCommand-type");
            sme = new System.Text.ASCIIEncoding().GetBytes(strbuf);
            serializationStream.Write(sme, 0, sme.Count());
        }

        public System.Runtime.Serialization.ISurrogateSelector SurrogateSelector
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        #endregion
        /// <summary>
        /// Builds a line without its terminator: the operand, its fields separated by single
        /// spaces, then " " and the client name. A GET_MODE request becomes "&gt;gm app". A READ of
        /// object 5 with data {1,2} and wait 100 becomes "&gt;sr 5 01-02 100 app". A call type with
        /// no case here throws.
        /// </summary>
        private string GetMsgAsSerialString(csRemoteHMIMsg msg)
        {
            string outStr = null;
            switch (msg.CallType)
            {
                case csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.GET_MODE:
                    outStr = ">gm";
                    break;

                case csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.GET_MODE_ANSWER:
                    outStr = "<gm ";
                    outStr += msg.IntRetval;
                    break;

                case csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.OPEN:
                    outStr = ">op ";
                    outStr += GetCommSettingsString(msg.CommSettings);
                    break;

                case csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.OPEN_ANSWER:
                    outStr = "<op ";
                    outStr += msg.IntRetval.ToString();
                    break;

                case csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.CLOSE:
                    outStr = ">cl";
                    break;

                case csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.CLOSE_ANSWER:
                    outStr = "<cl ";
                    outStr += msg.IntRetval.ToString();
                    break;

                case csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.TRANSFER:
                    switch ((HMI.HMIMessageTypes)(msg.HmiMsg.Type))
                    {
                        case HMIMessageTypes.ANSWER:
                            outStr = "<sa ";
                            outStr += msg.IntRetval.ToString() + " ";
                            outStr += msg.HmiMsg.Object + " ";
                            // A null DataField leaves the field empty, which Deserialize then sees
                            // as an empty token between two spaces.
                            if (msg.HmiMsg.DataField != null)
                                outStr += BitConverter.ToString(msg.HmiMsg.DataField);
                            break;
                        case HMIMessageTypes.READ:
                            outStr = ">sr ";
                            outStr += msg.HmiMsg.Object + " ";
                            if (msg.HmiMsg.DataField != null)
                                outStr += BitConverter.ToString(msg.HmiMsg.DataField);
                            outStr += " " + msg.WaitTimeInMs.ToString();
                            break;
                        case HMIMessageTypes.WRITE:
                            outStr = ">sw ";
                            outStr += msg.HmiMsg.Object + " ";
                            if (msg.HmiMsg.DataField != null)
                                outStr += BitConverter.ToString(msg.HmiMsg.DataField);
                            outStr += " " + msg.WaitTimeInMs.ToString();
                            break;
                        case HMIMessageTypes.WRITE_RESPONSE:
                            outStr = ">swr ";
                            outStr += msg.HmiMsg.Object + " ";
                            if (msg.HmiMsg.DataField != null)
                                outStr += BitConverter.ToString(msg.HmiMsg.DataField);
                            outStr += " " + msg.WaitTimeInMs.ToString();
                            break;
                    }
                    break;

                case csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.CONTROL:
                    outStr = string.Format(">ctrl {0}", msg.ControlString);
                    break;

                case csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.CONTROL_ANSWER:
                    outStr = string.Format("<ctrl {0}", msg.IntRetval);
                    break;

                default:
                    clsUserMessage.ThrowException("Invalid callType(" + msg.CallType + ")");
                    break;
            }
            // Appended for every call type, including those with no other fields; a null name
            // leaves only a trailing space.
            outStr += " " + this.m_ClientName;
            return outStr;
        }

        private string GetCommSettingsString(ICommSettings setting)
        {
            return setting.ConnUri;
        }

        /// <summary>
        /// Returns null, and logs a debug message, when the URI is null or has no ':' separator.
        /// </summary>
        public static ICommSettings GetCommunicationSettings(string connUri)
        {
            ICommSettings settings;
            if (connUri == null)
            {
                clsUserMessage.DebugMessage("WelvoviaDeviceInterface.GetCommunicationSettings call with null connUri parameter.");
                return null;
            }

            int colPos = connUri.IndexOf(':');
            if (colPos < 0)
            {
                clsUserMessage.DebugMessage(String.Format("Invalid uri \"{0}\".", connUri));
                return null;
            }

            string connType = connUri.Substring(0, colPos);
            settings = null;

            if (settings == null)
                clsUserMessage.DebugMessage(String.Format("Cannot load communication settings from uri \"{0}\".", connUri));
            return settings;
        }
    }


    /// <summary>
    /// Client-side ICommunication that forwards every request to the remote HMI server as
    /// SimpleFormatter lines and returns the values from the server's replies.
    /// </summary>
    public class WrapperHMI : CommInterfaces.ICommunication, IDisposable
    {

        /// <summary>
        /// The status stays INITIALIZING until the OPEN exchange in postConstruct succeeds. Only
        /// READY lets non-OPEN messages through sendAndReceive, and Close acts only on a READY
        /// wrapper.
        /// </summary>
        private enum E_STATUS { INITIALIZING, INITIALIZED, READY, CLOSED, INVALID };
        /// <summary>
        /// Traffic counters, updated in sendAndReceive only for TRANSFER messages that carry a
        /// non-null DataField. The byte counts add DataField lengths, not the lengths of the text
        /// lines.
        /// </summary>
        private ulong m_ObjectMsgsSent;
        private ulong m_ObjectMsgsReceived;
        private ulong m_ObjectMsgBytesSent;
        private ulong m_ObjectMsgBytesReceived;

        public ulong ObjectMsgsSent
        {
            get { return m_ObjectMsgsSent; }
        }

        public ulong ObjectMsgsReceived
        {
            get { return m_ObjectMsgsReceived; }
        }

        public ulong ObjectMsgBytesSent
        {
            get { return m_ObjectMsgBytesSent; }
        }

        public ulong ObjectMsgBytesReceived
        {
            get { return m_ObjectMsgBytesReceived; }
        }

        private E_STATUS m_Status = E_STATUS.INITIALIZING;
        /// <summary>
        /// Holds a whole request/reply exchange, so one caller cannot read another caller's reply.
        /// A Mutex is reentrant for the thread that owns it, which lets sendAndReceive call Close
        /// while holding it.
        /// </summary>
        private System.Threading.Mutex m_MethodLock;
        private System.IO.Stream m_InputStream;
        private System.IO.Stream m_OutputStream;
        private IFormatter m_Formatter;

        /// <summary>
        /// Opens the socket but sends no OPEN. The status stays INITIALIZING, and the mutex and
        /// formatter are not created until postConstruct is called.
        /// </summary>
        internal WrapperHMI()
        {
            Socket socket = null;
            preConstruct();
            clsHMIRemoteServerCmd.StartServer(true, FormWindowState.Minimized, true, 5000);
            try
            {
                socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                socket.Connect("localhost", 65381);
                // With ownsSocket set to true, closing this stream also closes the socket. One
                // duplex stream serves as both input and output.
                m_OutputStream = new NetworkStream(socket, true);
                m_InputStream = m_OutputStream;

            }
            catch
            {
                m_Status = E_STATUS.INVALID;
            }
        }
        /// <summary>
        /// If the connection fails, the status becomes INVALID and postConstruct is skipped, so no
        /// OPEN is sent.
        /// </summary>
        public WrapperHMI(ICommSettings CommSettings, string clientName)
        {
            Socket socket = null;
            preConstruct();
            clsHMIRemoteServerCmd.StartServer(true, FormWindowState.Minimized, true, 5000);
            try
            {
                socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                socket.Connect("localhost", 65381);
                m_OutputStream = new NetworkStream(socket, true);
                m_InputStream = m_OutputStream;

            }
            catch
            {
                m_Status = E_STATUS.INVALID;
                return;
            }
            postConstruct(CommSettings, clientName);
        }

        /// <summary>
        /// Uses streams the caller supplies; with a null OutputStream, the input stream is used for
        /// both directions.
        /// </summary>
        public WrapperHMI(System.IO.Stream InputStream, System.IO.Stream OutputStream, ICommSettings CommSettings, string clientName)
        {
            preConstruct();
            m_InputStream = InputStream;
            if (OutputStream != null)
                m_OutputStream = OutputStream;
            else
                m_OutputStream = m_InputStream;
            postConstruct(CommSettings, clientName);
        }

        private void preConstruct()
        {
        }

        /// <summary>
        /// Must run once before any other call. It creates the mutex and formatter, then sends OPEN
        /// with a zero lock timeout. READY depends only on getting a parseable reply; the IntRetval
        /// of the OPEN answer is not checked.
        /// </summary>
        internal void postConstruct(ICommSettings CommSettings, string clientName)
        {
            m_MethodLock = new System.Threading.Mutex();
            m_Status = E_STATUS.INITIALIZING;

            m_Formatter = new SimpleFormatter(clientName);

            bool sendRetval;
            csRemoteHMIMsg openMsg = new csRemoteHMIMsg(csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.OPEN);
            csRemoteHMIMsg openAnswerMsg;
            openMsg.CommSettings = CommSettings;
            sendRetval = sendAndReceive(openMsg, out openAnswerMsg, 0);

            if (!sendRetval)
            {
                m_Status = E_STATUS.INVALID;
                return;
            }
            m_Status = E_STATUS.READY;
            return;
        }


        /// <summary>
        /// Waits up to one second for the lock and throws if it cannot get it. Only a READY wrapper
        /// closes its streams, so a second Close or Dispose does nothing.
        /// </summary>
        public void Close()
        {
            if (!lockObject(1000))
                clsUserMessage.ThrowException(new Exception("Internal error - cannot lock object,"));
            if (m_Status == E_STATUS.READY)
            {
                m_Status = E_STATUS.CLOSED;
                try
                {
                    m_InputStream.Close();
                    // Skips the second Close when both directions share one stream.
                    if (m_InputStream != m_OutputStream)
                        m_OutputStream.Close();
                }
                catch (System.Exception except)
                {
                    clsUserMessage.ThrowException(except);
                }
            }
            unlockObject();
        }


        /// <summary>
        /// Time of the last mode query or successful transfer. It defaults to DateTime.MinValue, so
        /// the first GetMode always asks the server.
        /// </summary>
        DateTime m_previousModeCheck;
        int m_previousMode = -1;
        /// <summary>
        /// Returns the cached mode for two seconds after the last check. A successful SendReceive
        /// or SendWriteWithResponse also restarts this timer without changing the cached value:
        /// GetMode at 0 s returns 3, a read succeeds at 1.5 s, and GetMode at 3 s still returns 3
        /// without a query. A failed query returns -1 but also restarts the timer, so calls in the
        /// next two seconds return the last good mode, or -1 if there is none.
        /// </summary>
        public int GetMode()
        {
            if ((DateTime.Now - m_previousModeCheck).TotalSeconds < 2)
            {
                return m_previousMode;
            }
            bool sendRetval;
            csRemoteHMIMsg GetModeMsg = new csRemoteHMIMsg(csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.GET_MODE);
            csRemoteHMIMsg RetMsg;
            sendRetval = sendAndReceive(GetModeMsg, out RetMsg, 0);

            m_previousModeCheck = DateTime.Now;
            if (sendRetval)
            {
                m_previousMode = RetMsg.IntRetval;
                return RetMsg.IntRetval;
            }
            return -1;
        }

        /// <summary>
        /// Sends a READ transfer; waittimeInMs is both the lock timeout and the wait time written
        /// into the line. On success it copies the reply's DataField into inMessage and returns the
        /// reply's IntRetval. Otherwise it returns -1 and leaves inMessage untouched.
        /// </summary>
        public int SendReceive(int MsgObject, CommInterfaces.IProtocolMessage outMessage, CommInterfaces.IProtocolMessage inMessage, int waittimeInMs)
        {
            int retVal = -1;
            bool sendRetval;
            csRemoteHMIMsg SendReceiveMsg = getHmiMsg(MsgObject, HMIMessageTypes.READ, outMessage, waittimeInMs);
            if (SendReceiveMsg == null)
                return -1;
            csRemoteHMIMsg RetMsg;
            sendRetval = sendAndReceive(SendReceiveMsg, out RetMsg, waittimeInMs);

            if (sendRetval)
            {
                m_previousModeCheck = DateTime.Now;
                HMIMessage inHmiMsg = RetMsg.HmiMsg;
                inMessage.DataField = inHmiMsg.DataField;
                retVal = RetMsg.IntRetval;
            }
            return retVal;
        }

        /// <summary>
        /// Same flow as SendReceive, but sends a WRITE_RESPONSE transfer.
        /// </summary>
        public int SendWriteWithResponse(int MsgObject, CommInterfaces.IProtocolMessage outMessage, CommInterfaces.IProtocolMessage inMessage, int waittimeInMs)
        {
            int retVal = -1;
            bool sendRetval;
            csRemoteHMIMsg SendWrMsg = getHmiMsg(MsgObject, HMIMessageTypes.WRITE_RESPONSE, outMessage, waittimeInMs);
            if (SendWrMsg == null)
                return -1;
            csRemoteHMIMsg RetMsg;
            sendRetval = sendAndReceive(SendWrMsg, out RetMsg, waittimeInMs);

            if (sendRetval)
            {
                m_previousModeCheck = DateTime.Now;
                HMIMessage inHmiMsg = RetMsg.HmiMsg;
                inMessage.DataField = inHmiMsg.DataField;
                retVal = RetMsg.IntRetval;
            }
            return retVal;
        }


        /// <summary>
        /// Sends a WRITE with a zero lock timeout, so it returns -1 at once if another thread holds
        /// the lock. The reply's data is discarded and only its IntRetval is returned.
        /// </summary>
        public int SendWrite(int MsgObject, CommInterfaces.IProtocolMessage outMessage)
        {
            int retVal = -1;
            bool sendRetval;
            csRemoteHMIMsg SendWriteMsg = getHmiMsg(MsgObject, HMIMessageTypes.WRITE, outMessage, 0);
            if (SendWriteMsg == null)
                return -1;
            csRemoteHMIMsg RetMsg;
            sendRetval = sendAndReceive(SendWriteMsg, out RetMsg, 0);
            if (sendRetval)
            {
                retVal = RetMsg.IntRetval;
            }
            return retVal;
        }

        public void Dispose()
        {
            Close();
        }



        /// <summary>
        /// WaitOne errors, including an AbandonedMutexException when a thread exited while holding
        /// the lock, are logged and reported as false.
        /// </summary>
        private bool lockObject(int timeOut)
        {
            bool lockAccuired;
            try
            {
                lockAccuired = m_MethodLock.WaitOne(timeOut, false);
                if (!lockAccuired)
                    return lockAccuired;
            }
            catch (System.Exception except)
            {
                clsUserMessage.DebugMessage(except);
                return false;
            }
            return true;
        }
        /// <summary>
        /// ReleaseMutex throws when the calling thread does not own the mutex; that error is logged
        /// and reported as false.
        /// </summary>
        private bool unlockObject()
        {
            try
            {
                m_MethodLock.ReleaseMutex();
            }
            catch (System.Exception except)
            {
                clsUserMessage.DebugMessage(except);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Wraps the payload in a TRANSFER message. The object number is cast to a byte, so 300 is
        /// sent as 44.
        /// </summary>
        private csRemoteHMIMsg getHmiMsg(int MsgObject, HMIMessageTypes msgType, CommInterfaces.IProtocolMessage msg, int waittimeInMs)
        {
            csRemoteHMIMsg retMsg;
            HMIMessage hmsg = new HMIMessage();


            hmsg.Type = (byte)msgType;
            hmsg.Object = (byte)MsgObject;
            hmsg.DataField = msg.DataField;

            retMsg = new csRemoteHMIMsg(csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.TRANSFER);
            retMsg.HmiMsg = hmsg;
            retMsg.WaitTimeInMs = waittimeInMs;

            return retMsg;
        }
        /// <summary>
        /// The single exchange path: lock (waiting up to waittimeInMs), send one line, read one
        /// line, unlock. Returns false if the lock is not obtained or the wrapper is not READY;
        /// OPEN is let through so that postConstruct can run before READY.
        /// </summary>
        internal bool sendAndReceive(csRemoteHMIMsg outMessage, out csRemoteHMIMsg inMessage, int waittimeInMs)
        {
            bool retval = false;
            inMessage = new csRemoteHMIMsg();

            if (!lockObject(waittimeInMs))
                return retval;
            if (m_Status == E_STATUS.READY || outMessage.CallType == csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.OPEN)
            {
                try
                {

                    m_Formatter.Serialize(m_OutputStream, outMessage);
                    if (outMessage.CallType == csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.TRANSFER
                        && outMessage.HmiMsg != null
                        && outMessage.HmiMsg.DataField != null)
                    {
                        m_ObjectMsgBytesSent += (ulong)outMessage.HmiMsg.DataField.Count();
                        m_ObjectMsgsSent++;
                    }
                    // Blocks until a full line or the end of the stream arrives.
                    inMessage = (csRemoteHMIMsg)m_Formatter.Deserialize(m_InputStream);
                    if (inMessage != null
                        && inMessage.CallType == csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.TRANSFER
                        && inMessage.HmiMsg != null
                        && inMessage.HmiMsg.DataField != null)
                    {
                        m_ObjectMsgBytesReceived += (ulong)inMessage.HmiMsg.DataField.Count();
                        m_ObjectMsgsReceived++;
                    }

                }
                catch (Exception except)
                {
                    // Any other I/O or parse failure closes the wrapper and is rethrown to the
                    // caller; a thread abort skips the close.
                    if (!(except is System.Threading.ThreadAbortException))
                    {
                        Close();
                        clsUserMessage.ThrowException(except);
                    }
                }
                if (inMessage != null && inMessage.Except != null)
                {

                    // A reply that failed to parse is raised as its stored exception.
                    clsUserMessage.ThrowException(inMessage.Except);
                }
                // No reply (end of stream or an unknown answer) is a failure.
                retval = inMessage != null;
            }
            unlockObject();
            return retval;
        }
        /// <summary>
        /// Byte-array form. outMessage[0] is the payload length and the payload follows, so
        /// {3,0x10,0x20,0x30} sends {0x10,0x20,0x30}. A two-byte reply is stored as {2, b0, b1} in
        /// inMessage, which must be large enough to hold it.
        /// </summary>
        [Obsolete("This method is depreceated. Use CommInterfaces.ICommunication.SendReceive instead.")]
        public int SendReceive(int MsgObject, byte[] outMessage, byte[] inMessage, int waittimeInMs)
        {
            int retVal, j;
            HMIMessage outHmi = new HMIMessage();
            HMIMessage inHmi = new HMIMessage();

            retVal = outMessage[0];
            outHmi.Object = (byte)MsgObject;
            outHmi.DataField = new byte[retVal];

            for (j = 0; j < retVal; j++)
            {
                outHmi.DataField[j] = outMessage[j + 1];
            }
            retVal = SendReceive(MsgObject, outHmi, inHmi, waittimeInMs);
            if (inHmi.DataField != null)
            {
                inMessage[0] = (byte)inHmi.DataField.Count();
                inHmi.DataField.CopyTo(inMessage, 1);
            }
            return retVal;
        }
        /// <summary>
        /// Unlike the byte-array SendReceive, this copies the reply from index 0 with no length
        /// prefix, while the request still uses outMessage[0] as its length.
        /// </summary>
        [Obsolete("This method is depreceated. Use CommInterfaces.ICommunication.SendWriteWithResponse instead.")]
        public int SendWriteWithResponse(int MsgObject, byte[] outMessage, byte[] inMessage, int waittimeInMs)
        {
            int retVal, j;
            HMIMessage outHmi = new HMIMessage();
            HMIMessage inHmi = new HMIMessage();

            retVal = outMessage[0];
            outHmi.Object = (byte)MsgObject;
            outHmi.DataField = new byte[retVal];

            for (j = 0; j < retVal; j++)
            {
                outHmi.DataField[j] = outMessage[j + 1];
            }

            retVal = SendWriteWithResponse(MsgObject, outHmi, inHmi, waittimeInMs);
            if (inHmi.DataField != null)
            {
                inHmi.DataField.CopyTo(inMessage, 0);
            }
            return retVal;
        }

        public uint MaxMessageDataSize { get; set; }
        public uint MaxBlockDataSize { get; set; }
    }
}
