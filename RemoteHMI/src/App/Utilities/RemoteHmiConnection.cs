/*
 * Carries remote HMI commands between this process and a helper application by serializing request
 * objects onto a stream with a formatter and reading back one response object per request. Two
 * constructors start the helper application and connect to it over TCP, while a third takes
 * streams from the caller; the public one with settings and the stream constructor then run a
 * CommConfig handshake that sets the state to Connected or Failed. The send methods wrap caller
 * data in an HmiMessage through CreateMessage and pass it to Exchange, which holds a mutex for one
 * write-then-read round trip so concurrent callers cannot interleave replies. Close and Dispose
 * take the same mutex before closing the streams.
 */
namespace App.Utilities
{
    using System;
    using System.IO;
    using System.Net.Sockets;
    using System.Runtime.Serialization;
    using System.Threading;
    using System.Windows.Forms;
    using VFC.CommInterfaces;
    using NORVATIA.RemoteHMI;

    /// <summary>
    ///     Represents data transfer for remote HMI. Miscellaneous data can be sent by one
    ///     "end" (Client or Server).
    ///     And received on the other "end".
    ///     Serialization is used to send the data.
    /// </summary>
    public class RemoteHmiConnection : ICommunication, IDisposable
    {
        /// <summary>
        /// Assigned only by the public settings constructor and handed to the helper application
        /// when it starts; it stays null otherwise.
        /// </summary>
        private readonly string dialogTitle;
        /// <summary>
        /// These four counters change only in Exchange, and only for HmiMessage calls with a
        /// non-null payload. The byte counts add up payload lengths, not serialized sizes.
        /// </summary>
        private ulong sentMessageCount;
        private ulong receivedMessageCount;
        private ulong sentByteCount;
        private ulong receivedByteCount;
        /// <summary>
        /// Exchange runs only in Connected, apart from the CommConfig handshake request. The
        /// default value is Initializing, the first enum member.
        /// </summary>
        private ConnectionState state;
        /// <summary>
        /// Created in Handshake and shared by Exchange and Close, so a request and its reply always
        /// finish before another call can use the streams.
        /// </summary>
        private Mutex mutex;
        /// <summary>
        /// readStream and writeStream may refer to the same stream object; Close compares them so
        /// it does not close one stream twice.
        /// </summary>
        private Stream readStream;
        private Stream writeStream;
        private IFormatter formatter;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first GetErrorCode call always queries the remote
        /// end.
        /// </summary>
        private DateTime lastContactTime;
        private uint maxMessageDataSize;
        private uint maxBlockDataSize;
        /// <summary>
        /// Holds the last code fetched by GetErrorCode; -1 until one has been fetched.
        /// </summary>
        private int cachedErrorCode = -1;

        /// <summary>
        ///     Starts the helper application and opens the connection without a handshake.
        /// </summary>
        internal RemoteHmiConnection()
        {
            Socket socket = null;

            Initialize();

            bool started;
            started = ProcessManager.StartApplication(
                true, FormWindowState.Minimized, true, 5000, null);

            try
            {
                socket = new Socket(
                    AddressFamily.InterNetwork,
                    SocketType.Stream,
                    ProtocolType.Tcp);
                // Connects to the address from the string table on the fixed port. Any exception,
                // including a refused connection, is caught below and sets Failed.
                socket.Connect(StringTable.GetString(2080), 65381);
                // The stream owns the socket, so closing the stream also closes the socket; the
                // same stream serves both directions.
                writeStream = new NetworkStream(socket, true);
                readStream = writeStream;
            }
            catch
            {
                // No handshake runs in this constructor, so on success the state stays
                // Initializing and Exchange accepts only CommConfig requests until Handshake is
                // called.
                state = ConnectionState.Failed;
            }
        }

        /// <summary>
        ///     Open connection and do handshake.
        /// </summary>
        /// <param name="commSettings">Destination address.</param>
        /// <param name="connectionInfo">
        ///     This string is passed to the message formatter
        ///     as a connection information.
        /// </param>
        /// <param name="dialogTitle">
        ///     Title passed to the helper application when it is started.
        /// </param>
        public RemoteHmiConnection(
            CommSettings commSettings,
            string connectionInfo, string dialogTitle = null)
        {
            this.dialogTitle = dialogTitle;
            Socket socket = null;

            Initialize();

            bool started = ProcessManager.StartApplication(
                true, FormWindowState.Minimized, true, 5000, this.dialogTitle);
            try
            {
                socket = new Socket(
                    AddressFamily.InterNetwork,
                    SocketType.Stream,
                    ProtocolType.Tcp);
                socket.Connect(StringTable.GetString(2080), 65381);
                writeStream = new NetworkStream(socket, true);
                readStream = writeStream;
            }
            catch
            {
                // Returning here skips the handshake, so the Failed state stands and every later
                // exchange is refused.
                state = ConnectionState.Failed;
                return;
            }

            Handshake(commSettings, connectionInfo); // try handshake
        }

        /// <summary>
        ///     Do handshake over the given streams.
        ///     If no write stream is given, the read stream is used for writing too.
        /// </summary>
        public RemoteHmiConnection(
            Stream inputStream, Stream outputStream,
            CommSettings commSettings, string connectionInfo)
        {
            Initialize();

            readStream = inputStream;
            // With a null output stream, the input stream also carries writes, as with the
            // NetworkStream in the other constructors.
            if (outputStream != null)
            {
                writeStream = outputStream;
            }
            else
            {
                writeStream = readStream;
            }

            Handshake(commSettings, connectionInfo); // try handshake
        }

        /// <summary>
        ///    The number of messages sent.
        /// </summary>
        public ulong SentMessageCount
        {
            get { return sentMessageCount; }
        }

        /// <summary>
        ///    The number of messages received.
        /// </summary>
        public ulong ReceivedMessageCount
        {
            get { return receivedMessageCount; }
        }

        /// <summary>
        ///    The accumulated amount of payload data in the messages sent.
        /// </summary>
        public ulong SentByteCount
        {
            get { return sentByteCount; }
        }

        /// <summary>
        ///    The accumulated amount of payload data in the messages received.
        /// </summary>
        public ulong ReceivedByteCount
        {
            get { return receivedByteCount; }
        }

        private void Initialize()
        {
        }

        /// <summary>
        /// Sets up the mutex and the formatter, then sends the CommConfig request. The state
        /// becomes Connected only if that round trip succeeds, otherwise Failed.
        /// </summary>
        internal void Handshake(CommSettings commSettings, string connectionInfo)
        {
            // Session
            mutex = new Mutex();
            state = ConnectionState.Initializing;
            formatter = new RemoteHmiMessageFormatter(connectionInfo);

            // handshake
            csRemoteHMIMsg request = new csRemoteHMIMsg(csRemoteHMIMsg.CallKind.CommConfig);
            request.CommSettings = commSettings;

            csRemoteHMIMsg hmiMsg;
            // A timeout of 0 makes Lock try the mutex without waiting.
            bool rc = Exchange(request,
                out hmiMsg, 0);
            if (!rc)
            {
                state = ConnectionState.Failed;
                return; // failure
            }

            state = ConnectionState.Connected;
        }


        /// <summary>
        /// Waits up to one second for any exchange in progress. If the mutex is not obtained, the
        /// failure is logged and the streams stay open.
        /// </summary>
        public void Close()
        {
            if (!Lock(1000))
            {
                Logger.Fail(new Exception(StringTable.GetString(4641)));
            }

            else if (state == ConnectionState.Connected)
            {
                // The state is set before the streams close, so it reads Closed even if closing
                // throws, and later exchanges are refused.
                state = ConnectionState.Closed;
                try
                {
                    readStream.Close();
                    if (readStream != writeStream)
                    {
                        writeStream.Close();
                    }
                }
                catch (Exception ex1)
                {
                    Logger.Fail(ex1);
                }
            }

            bool released = Unlock();
        }

        /// <summary>
        /// Returns the remote error code and limits queries to one per two seconds. For example, if
        /// the last contact was 1.5 s ago, the cached value is returned without any traffic.
        /// </summary>
        public int GetErrorCode()
        {
            // Sends and receives also update lastContactTime, so a recent SendReceive makes this
            // return the cached code, which may still be -1.
            if ((DateTime.Now - lastContactTime).TotalSeconds < 2)
            {
                return cachedErrorCode;
            }

            bool success;
            csRemoteHMIMsg request = new csRemoteHMIMsg(csRemoteHMIMsg.CallKind.Failed);
            csRemoteHMIMsg hmiMsg;
            success = Exchange(request, // return code
                out hmiMsg, 0);
            // Updated even when the exchange fails, so for the next two seconds callers get the
            // previously cached code, not -1.
            lastContactTime = DateTime.Now;

            if (success)
            {
                cachedErrorCode = hmiMsg.IntRetval;
                return hmiMsg.IntRetval;
            }

            return -1;
        }

        // command is a number indicating what to do 
        public int SendReceive(int command, ICommunicationContent request, ICommunicationContent response,
            int timeoutMs)
        {
            // Sends the request as a SendReceive HmiMessage and returns the remote IntRetval, or
            // -1 if the message cannot be built or exchanged.
            int retval = -1;

            csRemoteHMIMsg msg = CreateMessage(
                /* byCommand: */ command,
                /* kind: */ HmiMsgKind.SendReceive, request,
                timeoutMs);

            if (msg == null)
            {
                return -1; // failure
            }

            bool rc;
            csRemoteHMIMsg hmiMsgResult;
            // timeoutMs bounds the wait for the mutex and is also sent to the remote end as
            // WaitTimeInMs.
            rc = Exchange(msg, out hmiMsgResult, timeoutMs);
            if (rc)
            {
                lastContactTime = DateTime.Now;

                HmiMessage hmiMsg = hmiMsgResult.HmiMsg;
                // response.Data is replaced only on success; after a failure it keeps its previous
                // content.
                response.Data = hmiMsg.Data;

                return hmiMsgResult.IntRetval; // OK
            }

            return retval; // failure
        }

        /// <summary>
        /// Same flow as SendReceive, but the message kind tells the remote end to treat it as a
        /// write that returns data.
        /// </summary>
        public int SendWriteWithResponse(int command, ICommunicationContent request, ICommunicationContent response,
            int timeoutMs)
        {
            int retval = -1;

            csRemoteHMIMsg msg = CreateMessage(
                /* byCommand: */ command,
                /* kind: */ HmiMsgKind.SendWriteWithResponse, request,
                timeoutMs);

            if (msg == null)
            {
                return -1; // failure
            }

            bool rc;
            csRemoteHMIMsg hmiMsgResult;
            rc = Exchange(msg, out hmiMsgResult, timeoutMs);
            if (rc)
            {
                lastContactTime = DateTime.Now;
                HmiMessage hmiMsg = hmiMsgResult.HmiMsg;
                response.Data = hmiMsg.Data;

                return hmiMsgResult.IntRetval; // OK
            }

            return retval; // failure
        }

        // Send Data & Receive Result
        public int SendWrite(int command, ICommunicationContent request)
        {
            // Stays -1 unless the exchange succeeds. This path does not refresh lastContactTime.
            int retval = -1;

            csRemoteHMIMsg msg = CreateMessage(
                /* byCommand: */ command,
                /* kind: */ HmiMsgKind.SendWrite, request,
                0);

            if (msg == null)
            {
                return -1; // failure
            }

            csRemoteHMIMsg hmiMsg;
            // The zero timeout means the call fails at once if another thread holds the mutex; it
            // does not queue.
            bool rc = Exchange(msg, out hmiMsg, 0);
            if (rc)
            {
                retval = hmiMsg.IntRetval;    // OK
            }

            return retval;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// WaitOne returns false on timeout. An exception, such as an abandoned mutex, is reported
        /// and also treated as failure, so callers see only true or false.
        /// </summary>
        private bool Lock(int timeoutMs)
        {
            try
            {
                bool rc = mutex.WaitOne(timeoutMs, false);
                if (!rc)
                {
                    return rc;
                }
            }
            catch (Exception ex1)
            {
                Logger.Report(ex1);
                return false;
            }

            return true;
        }

        /// <summary>
        /// ReleaseMutex throws if the calling thread does not own the mutex; that is reported and
        /// turned into false.
        /// </summary>
        private bool Unlock()
        {
            try
            {
                mutex.ReleaseMutex();
            }
            catch (Exception ex1)
            {
                Logger.Report(ex1);
                return false;
            }

            return true;    // no error
        }

        /// <summary>
        /// Kind and Command are cast to byte, so only the low eight bits go out: command 300 is
        /// sent as 44.
        /// </summary>
        private csRemoteHMIMsg CreateMessage(int command, HmiMsgKind kind,
            ICommunicationContent content, int timeoutMs)
        {
            HmiMessage message =
                new HmiMessage();
            message.Kind = (byte)kind;
            message.Command = (byte)command;
            message.Data = content.Data;

            csRemoteHMIMsg hmiMsg = new csRemoteHMIMsg(csRemoteHMIMsg.CallKind.HmiMessage);
            hmiMsg.HmiMsg = message;
            hmiMsg.WaitTimeInMs = timeoutMs;
            return hmiMsg;
        }

        /// <summary>
        /// Does one serialize-then-deserialize round trip under the mutex and returns true only if
        /// both steps complete without an exception.
        /// </summary>
        internal bool Exchange(csRemoteHMIMsg request, out csRemoteHMIMsg response,
            int timeoutMs)
        {
            bool retval = false; // failure

            // Set first so the out value is never null, even on the early return when the lock
            // fails.
            response = new csRemoteHMIMsg();

            if (!Lock(timeoutMs))
            {
                return retval; // decline or timeout -> failure.
            }

            // The CommConfig exception lets the handshake run while the state is still
            // Initializing.
            if (state == ConnectionState.Connected ||
                request.CallType == csRemoteHMIMsg.CallKind.CommConfig)
            {
                try
                {
                    // send message
                    formatter.Serialize(writeStream, request);

                    if (request.CallType == csRemoteHMIMsg.CallKind.HmiMessage)
                    {
                        if (request.HmiMsg != null)
                        {
                            if (request.HmiMsg.Data != null)
                            {
                                sentByteCount += (ulong)request.HmiMsg.Data.Length;
                                sentMessageCount++;
                            }
                        }
                    }

                    // receive message
                    response = (csRemoteHMIMsg)formatter.Deserialize(readStream);
                    // The counters check for a null result, because the deserialized object may be
                    // null while still counting as success.
                    if (response != null)
                    {
                        if (response.CallType == csRemoteHMIMsg.CallKind.HmiMessage)
                        {
                            if (response.HmiMsg != null)
                            {
                                if (response.HmiMsg.Data != null)
                                {
                                    receivedByteCount += (ulong)response.HmiMsg.Data.Length;
                                    receivedMessageCount++;
                                }
                            }
                        }
                    }

                    retval = true; // success
                }
                catch (Exception ex1)
                {
                    // A ThreadAbortException is rethrown by the runtime anyway, so it is neither
                    // logged nor used to close the connection.
                    if (!(ex1 is ThreadAbortException))
                    {
                        // Mutex is reentrant for its owning thread, so Close can take the lock
                        // here without deadlock, and its Unlock releases only that inner
                        // acquisition.
                        Close();
                        Logger.Fail(ex1);
                    }
                }

                // Any exception object the remote end sends back in the response is logged, even
                // when the round trip itself succeeded.
                if (response.Except != null)
                {
                    Logger.Fail(response.Except);
                }
            }

            bool released = Unlock();

            return retval;
        }

        /// <summary>
        ///     This method is only a bridge in order to be interface compatible with
        ///     CommInterfaces.ICommunication.
        ///     Send data and wait for a return value.
        /// </summary>
        [Obsolete("This method is depreceated. Use CommInterfaces.ICommunication.SendReceive instead.")]
        public int SendReceive(int command, byte[] request, byte[] response,
            int timeoutMs)
        {
            // Expects a length-prefixed buffer: request {3, 10, 20, 30} becomes payload {10, 20,
            // 30}. The reply is written back with its length in response[0] and the data from
            // index 1 on.
            int retval;
            HmiMessage requestMsg = new HmiMessage();
            HmiMessage responseMsg = new HmiMessage();
            int length;
            // The prefix is one byte, so a request carries at most 255 payload bytes.
            length = request[0];
            requestMsg.Command = (byte)command;
            requestMsg.Data = new byte[length];
            for (int i = 0; i < length; i++)
            {
                requestMsg.Data[i] = request[i + 1];
            }

            retval = SendReceive(command, requestMsg, responseMsg, timeoutMs);

            if (responseMsg.Data != null)
            {
                // The byte cast keeps only the low eight bits of the reply length.
                response[0] = (byte)responseMsg.Data.Length;
                responseMsg.Data.CopyTo(response, 1);
            }

            return retval;
        }

        /// <summary>
        ///     This method is only a bridge in order to be interface compatible with
        ///     CommInterfaces.ICommunication.
        /// </summary>
        [Obsolete("This method is depreceated. Use CommInterfaces.ICommunication.SendWriteWithResponse instead.")]
        public int SendWriteWithResponse(int command, byte[] request, byte[] response,
            int timeoutMs)
        {
            int retval;
            HmiMessage requestMsg = new HmiMessage();
            HmiMessage responseMsg = new HmiMessage();
            int length;
            // The request is unpacked the same way as in the byte-array SendReceive: length in
            // request[0], data after it.
            length = request[0];
            requestMsg.Command = (byte)command;
            requestMsg.Data = new byte[length];
            for (int i = 0; i < length; i++)
            {
                requestMsg.Data[i] = request[i + 1];
            }

            retval = SendWriteWithResponse(command, requestMsg, responseMsg, timeoutMs);

            if (responseMsg.Data != null)
            {
                // Unlike SendReceive, the reply is copied from index 0 with no length prefix, so
                // callers must already know its size.
                responseMsg.Data.CopyTo(response, 0);
            }

            return retval;
        }

        public uint MaxMessageDataSize
        {
            get { return maxMessageDataSize; }
            set { maxMessageDataSize = value; }
        }

        public uint MaxBlockDataSize
        {
            get { return maxBlockDataSize; }
            set { maxBlockDataSize = value; }
        }

        /// <summary>
        /// Exchange tests only for Connected; Closed and Failed both make every non-handshake call
        /// return failure.
        /// </summary>
        private enum ConnectionState
        {
            Initializing,
            Idle,
            Connected,
            Closed,
            Failed,
        }
    }
}
