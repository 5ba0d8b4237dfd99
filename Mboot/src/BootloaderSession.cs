/*
 * Runs a serial bootloader session over an ISerialPort with two background threads and a periodic
 * timer. The port's data handler queues raw byte arrays on inputQueue, and the receiver thread
 * appends them to receiveBuffer. In NormalOperation mode the receiver thread decodes transport
 * frames from that buffer and raises events for them. In ResetAndHandshake mode it only records
 * the detected handshake in lastReceivedType, which ProcessCommand polls until that field matches
 * or the timer-driven elapsed counter reaches its timeout. Frames passed to EnqueueResponse go
 * through outputQueue to the sender thread, while SendCommand and ProcessCommand write fixed byte
 * arrays to the port directly.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using Bootloader;
using Protocol;

namespace Mboot
{
    public partial class MbootMain : BaseSession
    {
        public event MbootSriptCommandFrameEventHandler SriptCommandFrameReceivedEvent;
        public event MbootDataFrameEventHandler DataFrameReceivedEvent;
        public event TransferFrameHandler TransferFrameReceived;
        public event MbootErrorEventHandler ErrorReceivedEvent;
        public event MbootLogicDebugInfoEventDelegate MbootDebugInfoEvent;
        /// <summary>
        /// Read by the receiver thread once per pass and written by ProcessCommand, so a change of
        /// mode takes effect on the receiver's next pass.
        /// </summary>
        private receiverMode mode;
        /// <summary>
        /// Shared between threads: the receiver thread writes a newly detected handshake here, and
        /// ProcessCommand reads it and resets it after acting on it.
        /// </summary>
        private ProtocolEngine.receivedType lastReceivedType;
        /// <summary>
        /// Holds raw byte arrays from the port's data event until the receiver thread drains them.
        /// </summary>
        private FrameQueue inputQueue;
        /// <summary>
        /// Bytes waiting to be decoded, in arrival order; every access in the shown code locks on
        /// this list except the Count checks.
        /// </summary>
        private List<byte> receiveBuffer;
        /// <summary>
        /// TransportFrame objects queued by EnqueueResponse and written to the port by the sender
        /// thread.
        /// </summary>
        private FrameQueue outputQueue;
        private Thread receiverThread;
        private Thread senderThread;
        private ISerialPort port;
        private CommandCatalog frameFactory;
        private ProtocolEngine protocol;
        /// <summary>
        /// Each timer tick adds a fixed step to these three counters; ProcessCommand bounds its
        /// wait with elapsed and EnqueueResponse resets responseElapsed.
        /// </summary>
        private uint tickCounter;
        private uint responseElapsed;
        private uint elapsed;
        private TimerCallback timerCallback;
        private Timer timer;
        /// <summary>
        /// Controls whether LogFrame and LogReceivedData produce output. It is separate from the
        /// protocol's LoggingEnabled.
        /// </summary>
        private bool traceFrames;

        /// <summary>
        /// Both threads are started and the timer is armed before the port is opened. The catalog
        /// at frameDefinitionPath supplies the command frames used by ProtocolEngine and
        /// CreateFrame.
        /// </summary>
        public MbootMain(ISerialPort serialPort, string frameDefinitionPath)
        {
            lastReceivedType = (ProtocolEngine.receivedType)IntTable.Get(1012);
            inputQueue = new FrameQueue();
            receiveBuffer = new List<byte>();
            outputQueue = new FrameQueue();
            traceFrames = IntTable.Get(1016) != 0;

            try
            {
                frameFactory = new CommandCatalog(frameDefinitionPath);
                protocol = new ProtocolEngine(frameFactory);
                receiverThread = new Thread(ReceiverThreadRun);
                senderThread = new Thread(SenderThreadRun);
                receiverThread.Start();
                senderThread.Start();
                timerCallback = TimerTick;
                timer = new Timer(timerCallback);
                // The due time and period both come from IntTable, and they set how fast the
                // elapsed counters advance.
                timer.Change(IntTable.Get(1020), IntTable.Get(1024));
                port = serialPort;
                port.DataReceived += OnPortDataReceived;
                port.ErrorOccurred += OnPortError;

                // Only for one port kind, matched by its ToString text, is a status code written
                // into the port settings before Open; other kinds are opened unchanged.
                if (port.GetPortKind().ToString() == Utils.Get(2794))
                {
                    PortSettings f = (PortSettings)port.GetSettings();
                    f.StatusCode = IntTable.Get(1028);
                    port.ApplySettings(f);
                }
                port.Open();
            }
            catch (Exception ex)
            {
                // Any failure stops whichever threads were already created. A new exception
                // carrying only the original message is then thrown.
                StopThreads();
                throw new Exception(ex.Message);
            }
        }

        private void TimerTick(object state)
        {
            // uint addition wraps instead of throwing, because the default context is unchecked.
            tickCounter += (uint)IntTable.Get(468);
            elapsed += (uint)IntTable.Get(472);
            responseElapsed += (uint)IntTable.Get(476);
        }

        /// <summary>
        /// Runs for the life of the session. Each pass drains inputQueue into receiveBuffer and
        /// then handles the buffer according to the current mode.
        /// </summary>
        private void ReceiverThreadRun()
        {
            int f;
            byte g;
            TransportFrame h = null;
            CommandPacket i = null;
            ScriptCommandFrame j = null;
            DataFrame k = null;
            LogMessage(Utils.Get(2152));

            while (true)
            {
                byte[] l = null;
                // Dequeues until the queue returns null, so bytes from several port events end up
                // joined in receiveBuffer in the order they arrived.
                do
                {
                    l = (byte[])inputQueue.Dequeue();
                    if (l == null)
                    {
                        break;
                    }
                    lock (receiveBuffer)
                    {
                        receiveBuffer.AddRange(l);
                    }
                } while (l != null);

                // With nothing buffered the loop sleeps and starts over, skipping the mode
                // handling below.
                if (receiveBuffer.Count == 0)
                {
                    Thread.Sleep(IntTable.Get(480));
                    continue;
                }

                // The mode is copied once, so a whole pass uses a single mode even if
                // ProcessCommand changes the field meanwhile.
                receiverMode o = mode;
                switch (o)
                {
                    case receiverMode.NormalOperation:
                        lock (receiveBuffer)
                        {
                            // Decode works on the shared buffer under the lock and fills h through
                            // ref. Its return code decides between the frame path and the error
                            // report below.
                            f = protocol.Decode(receiveBuffer, ref h);
                        }
                        if (f == IntTable.Get(484))
                        {
                            LogMessage(Utils.Get(2201));
                            // Subscribers see every decoded transport frame, including ones
                            // filtered out by the type check that follows.
                            if (TransferFrameReceived != null)
                            {
                                TransferFrameReceived(this, h);
                            }
                            // Frames of this transport type are logged and not parsed further. The
                            // continue also skips the sleep at the end of the loop.
                            if (h.Type == IntTable.Get(488))
                            {
                                LogMessage(Utils.Get(2248));
                                continue;
                            }
                            g = protocol.GetFrameType(h.Payload);
                            byte q = g;
                            // The payload's frame-type byte minus a base value picks the parser:
                            // offset 0 parses a command packet into i, offset 1 parses into the
                            // DataFrame k, and any other offset sets an error code.
                            switch (q - IntTable.Get(492))
                            {
                                case 0:
                                    f = protocol.ParseCommandPacket(h.Payload, ref i);
                                    break;
                                case 1:
                                    f = protocol.ParseScriptFrame(h.Payload, ref k);
                                    break;
                                default:
                                    LogMessage(Utils.Get(2287));
                                    f = IntTable.Get(496);
                                    break;
                            }
                            if (f == IntTable.Get(500))
                            {
                                if (g == IntTable.Get(504))
                                {
                                    LogMessage(Utils.Get(2312));
                                    // A parsed command packet is converted into a
                                    // ScriptCommandFrame. This overwrites f, so a failed
                                    // conversion is reported by the error check below.
                                    f = protocol.ToScriptCommandFrame(i, ref j);
                                    if (f == IntTable.Get(508))
                                    {
                                        LogMessage(Utils.Get(2351));
                                        if (SriptCommandFrameReceivedEvent != null)
                                        {
                                            // The level and type passed to handlers come from the
                                            // transport frame, not from the parsed payload.
                                            SriptCommandFrameReceivedEvent(this, h.Level, h.Type, j);
                                        }
                                    }
                                    else
                                    {
                                        LogMessage(
                                            string.Concat(Utils.Get(2404), ((ParserCodes)f).ToString()));
                                    }
                                }
                                else if (g == IntTable.Get(512))
                                {
                                    LogMessage(Utils.Get(2485));
                                    if (f == IntTable.Get(516) && DataFrameReceivedEvent != null)
                                    {
                                        DataFrameReceivedEvent(this, h.Level, h.Type, k);
                                    }
                                }
                            }
                            // Any code that differs from this value is reported, whether it came
                            // from a parser, the default branch or the conversion.
                            if (f != IntTable.Get(520) && ErrorReceivedEvent != null)
                            {
                                ErrorReceivedEvent(this, f);
                            }
                        }
                        else if (f != 0 && ErrorReceivedEvent != null)
                        {
                            ErrorReceivedEvent(this, f);
                        }
                        break;

                    case receiverMode.ResetAndHandshake:
                        {
                            ProtocolEngine.receivedType m = (ProtocolEngine.receivedType)IntTable.Get(524);
                            lock (receiveBuffer)
                            {
                                // In this mode the buffer is only checked for a handshake reply;
                                // no frame events are raised.
                                m = protocol.DetectHandshake(receiveBuffer);
                            }
                            // Only a result that differs from this table value is stored, and
                            // ProcessCommand polls that field.
                            if ((int)m != IntTable.Get(528))
                            {
                                lastReceivedType = m;
                                LogMessage(
                                    string.Concat(Utils.Get(2520), m.ToString(), Utils.Get(2539)));
                            }
                            break;
                        }
                }
                Thread.Sleep(IntTable.Get(532));
            }
        }

        /// <summary>
        /// Converts each queued frame to bytes, writes it and traces it. An empty dequeue only
        /// leads to the sleep.
        /// </summary>
        private void SenderThreadRun()
        {
            TransportFrame f = null;
            while (true)
            {
                f = (TransportFrame)outputQueue.Dequeue();
                if (f != null)
                {
                    IFrame g = new ByteFrame(f.GetFrameAsByteArray());
                    // Each TransportFrame is turned into raw bytes here, on this thread, not when
                    // it is queued.
                    port.SendFrame(g);
                    LogFrame(g);
                }
                Thread.Sleep(IntTable.Get(536));
            }
        }

        /// <summary>
        /// Threads that were never created are skipped, and a thread whose state equals the table
        /// value is left alone.
        /// </summary>
        private void StopThreads()
        {
            if (receiverThread != null)
            {
                if ((int)receiverThread.ThreadState != IntTable.Get(540))
                {
                    receiverThread.Abort();
                }
            }

            if (senderThread != null)
            {
                if ((int)senderThread.ThreadState != IntTable.Get(544))
                {
                    senderThread.Abort();
                }
            }
        }

        /// <summary>
        /// When tracing is on, builds one log line from a prefix, the byte count and each byte
        /// formatted with a fixed format and separator.
        /// </summary>
        private void LogFrame(IFrame frame)
        {
            if (traceFrames)
            {
                if (frame != null)
                {
                    byte[] f = frame.Data;
                    string g = string.Concat(Utils.Get(2542), f.Length, Utils.Get(2581));
                    for (int h = IntTable.Get(548); h < f.Length; h += IntTable.Get(552))
                    {
                        g = string.Concat(g, f[h].ToString(Utils.Get(2588)), Utils.Get(2593));
                    }
                    LogMessage(g);
                }
            }
        }

        /// <summary>
        /// Same format as LogFrame with a different prefix. Called for incoming port data.
        /// </summary>
        private void LogReceivedData(byte[] data)
        {
            if (traceFrames)
            {
                if (data != null)
                {
                    byte[] f = data;
                    string g = string.Concat(Utils.Get(2596), f.Length, Utils.Get(2581));
                    for (int h = IntTable.Get(556); h < f.Length; h += IntTable.Get(560))
                    {
                        g = string.Concat(g, f[h].ToString(Utils.Get(2588)), Utils.Get(2593));
                    }
                    LogMessage(g);
                }
            }
        }

        /// <summary>
        /// Adds a fixed prefix. It runs on the caller's thread, so handlers can be called from the
        /// receiver thread, the port event thread or the caller of ProcessCommand.
        /// </summary>
        protected void LogMessage(string message)
        {
            if (MbootDebugInfoEvent != null)
            {
                MbootDebugInfoEvent(this, string.Concat(Utils.Get(2629), message));
            }
        }

        /// <summary>
        /// If a queue or the buffer has grown past its limit, it is discarded before the frame is
        /// queued: cleared input drops received bytes not yet decoded, and a cleared buffer drops
        /// undecoded bytes.
        /// </summary>
        public void EnqueueResponse(TransportFrame frame)
        {
            if (inputQueue.Count > IntTable.Get(564))
            {
                inputQueue.Clear();
                LogMessage(Utils.Get(2644));
            }
            if (receiveBuffer.Count > IntTable.Get(568))
            {
                lock (receiveBuffer)
                {
                    receiveBuffer.Clear();
                }
                LogMessage(Utils.Get(2711));
            }
            // Resetting this counter restarts the response timing measured by TimerTick.
            responseElapsed = (uint)IntTable.Get(572);
            outputQueue.Enqueue(frame);
        }

        /// <summary>
        /// The threads are stopped before the port is closed. A null port is skipped.
        /// </summary>
        public void StopSession()
        {
            StopThreads();
            if (port != null)
            {
                port.Close();
            }
        }

        /// <summary>
        /// Changes the status code only for the same port kind the constructor checks; for any
        /// other kind the call does nothing. Failures are rethrown with a prefix added to the
        /// message.
        /// </summary>
        public void SendStatusCode(int statusCode)
        {
            try
            {
                if (port.GetPortKind().ToString() == Utils.Get(2794))
                {
                    PortSettings f = (PortSettings)port.GetSettings();
                    f.StatusCode = statusCode;
                    port.ApplySettings(f);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Concat(Utils.Get(2829), ex.Message));
            }
        }

        /// <summary>
        /// Each of the two recognised command strings writes its own fixed byte array straight to
        /// the port, bypassing outputQueue and the sender thread. Any other string sends nothing.
        /// </summary>
        public void SendCommand(string command)
        {
            if (command == Utils.Get(2912))
            {
                LogMessage(Utils.Get(2919));
                // Any index not assigned below keeps the array's default value of zero.
                byte[] f = new byte[IntTable.Get(576)];
                f[IntTable.Get(580)] = (byte)IntTable.Get(584);
                f[IntTable.Get(588)] = (byte)IntTable.Get(592);
                f[IntTable.Get(596)] = (byte)IntTable.Get(600);
                f[IntTable.Get(604)] = (byte)IntTable.Get(608);
                f[IntTable.Get(612)] = (byte)IntTable.Get(616);
                f[IntTable.Get(620)] = (byte)IntTable.Get(624);
                f[IntTable.Get(628)] = (byte)IntTable.Get(632);
                f[IntTable.Get(636)] = (byte)IntTable.Get(640);
                f[IntTable.Get(644)] = (byte)IntTable.Get(648);
                IFrame g = new ByteFrame(f);
                port.SendFrame(g);
                LogFrame(g);
            }
            else if (command == Utils.Get(2956))
            {
                LogMessage(Utils.Get(2963));
                byte[] h = new byte[IntTable.Get(652)];
                h[IntTable.Get(656)] = (byte)IntTable.Get(660);
                h[IntTable.Get(664)] = (byte)IntTable.Get(668);
                h[IntTable.Get(672)] = (byte)IntTable.Get(676);
                h[IntTable.Get(680)] = (byte)IntTable.Get(684);
                h[IntTable.Get(688)] = (byte)IntTable.Get(692);
                h[IntTable.Get(696)] = (byte)IntTable.Get(700);
                h[IntTable.Get(704)] = (byte)IntTable.Get(708);
                h[IntTable.Get(712)] = (byte)IntTable.Get(716);
                h[IntTable.Get(720)] = (byte)IntTable.Get(724);
                h[IntTable.Get(728)] = (byte)IntTable.Get(732);
                h[IntTable.Get(736)] = (byte)IntTable.Get(740);
                h[IntTable.Get(744)] = (byte)IntTable.Get(748);
                h[IntTable.Get(752)] = (byte)IntTable.Get(756);
                IFrame i = new ByteFrame(h);
                port.SendFrame(i);
                LogFrame(i);
            }
        }

        /// <summary>
        /// Resets elapsed, lastReceivedType and mode, then polls lastReceivedType until a
        /// completion value shows up or elapsed reaches timeout. Because only TimerTick advances
        /// elapsed, the timeout is measured in that counter's steps. The mode is reset again before
        /// every return.
        /// </summary>
        public bool ProcessCommand(string command, int timeout)
        {
            traceFrames = IntTable.Get(760) != 0;
            elapsed = (uint)IntTable.Get(764);
            lastReceivedType = (ProtocolEngine.receivedType)IntTable.Get(768);
            mode = (receiverMode)IntTable.Get(772);
            LogMessage(string.Concat(Utils.Get(3000), mode.ToString()));
            LogMessage(string.Concat(Utils.Get(3029), command));
            if (command == Utils.Get(2912))
            {
                // pingSent marks a two-stage exchange: the first matching reply sends a short
                // frame, and the next matching reply sends the full command through SendCommand.
                bool pingSent = (byte)IntTable.Get(776) != 0;
                while (elapsed < timeout)
                {
                    if (!pingSent)
                    {
                        if ((int)lastReceivedType == IntTable.Get(780) || (int)lastReceivedType == IntTable.Get(784))
                        {
                            // Each time a reply is handled, lastReceivedType is reset, so a single
                            // detection from the receiver thread is acted on only once.
                            lastReceivedType = (ProtocolEngine.receivedType)IntTable.Get(788);
                            LogMessage(Utils.Get(3098));
                            pingSent = (byte)IntTable.Get(792) != 0;
                            LogMessage(Utils.Get(3163));
                            byte[] g = new byte[IntTable.Get(796)];
                            g[IntTable.Get(800)] = (byte)IntTable.Get(804);
                            g[IntTable.Get(808)] = (byte)IntTable.Get(812);
                            IFrame h = new ByteFrame(g);
                            port.SendFrame(h);
                            LogFrame(h);
                            Thread.Sleep(IntTable.Get(816));
                            continue;
                        }
                    }
                    if (pingSent)
                    {
                        if ((int)lastReceivedType == IntTable.Get(820) || (int)lastReceivedType == IntTable.Get(824))
                        {
                            lastReceivedType = (ProtocolEngine.receivedType)IntTable.Get(828);
                            LogMessage(Utils.Get(3188));
                            pingSent = (byte)IntTable.Get(832) != 0;
                            SendCommand(command);
                            continue;
                        }
                    }
                    // A value of zero makes the loop reset the field and send a two-byte frame. In
                    // all three command branches this step is the same.
                    if ((int)lastReceivedType == 0)
                    {
                        lastReceivedType = (ProtocolEngine.receivedType)IntTable.Get(836);
                        LogMessage(Utils.Get(3255));
                        LogMessage(Utils.Get(3328));
                        byte[] i = new byte[IntTable.Get(840)];
                        i[IntTable.Get(844)] = (byte)IntTable.Get(848);
                        i[IntTable.Get(852)] = (byte)IntTable.Get(856);
                        IFrame j = new ByteFrame(i);
                        port.SendFrame(j);
                        LogFrame(j);
                    }
                    else
                    {
                        // The completion value resets the field, waits, switches the receiver mode
                        // and returns immediately.
                        if ((int)lastReceivedType == IntTable.Get(860))
                        {
                            lastReceivedType = (ProtocolEngine.receivedType)IntTable.Get(864);
                            LogMessage(Utils.Get(3409));
                            Thread.Sleep(IntTable.Get(868));
                            mode = (receiverMode)IntTable.Get(872);
                            LogMessage(string.Concat(Utils.Get(3000), mode.ToString()));
                            return IntTable.Get(876) != 0;
                        }
                        Thread.Sleep(IntTable.Get(880));
                    }
                }
            }
            else if (command == Utils.Get(2956))
            {
                // This command is sent once before the wait loop begins. The loop then only
                // answers a zero value or waits for completion.
                SendCommand(command);
                while (elapsed < timeout)
                {
                    if ((int)lastReceivedType == 0)
                    {
                        lastReceivedType = (ProtocolEngine.receivedType)IntTable.Get(884);
                        LogMessage(Utils.Get(3255));
                        LogMessage(Utils.Get(3328));
                        byte[] k = new byte[IntTable.Get(888)];
                        k[IntTable.Get(892)] = (byte)IntTable.Get(896);
                        k[IntTable.Get(900)] = (byte)IntTable.Get(904);
                        IFrame l = new ByteFrame(k);
                        port.SendFrame(l);
                        LogFrame(l);
                    }
                    else
                    {
                        if ((int)lastReceivedType == IntTable.Get(908))
                        {
                            lastReceivedType = (ProtocolEngine.receivedType)IntTable.Get(912);
                            LogMessage(Utils.Get(3409));
                            Thread.Sleep(IntTable.Get(916));
                            mode = (receiverMode)IntTable.Get(920);
                            LogMessage(string.Concat(Utils.Get(3000), mode.ToString()));
                            return IntTable.Get(924) != 0;
                        }
                        Thread.Sleep(IntTable.Get(928));
                    }
                }
            }
            else
            {
                // Any other command sends nothing here. The loop only answers a zero value or
                // waits for completion.
                while (elapsed < timeout)
                {
                    if ((int)lastReceivedType == 0)
                    {
                        lastReceivedType = (ProtocolEngine.receivedType)IntTable.Get(932);
                        LogMessage(Utils.Get(3255));
                        LogMessage(Utils.Get(3328));
                        byte[] m = new byte[IntTable.Get(936)];
                        m[IntTable.Get(940)] = (byte)IntTable.Get(944);
                        m[IntTable.Get(948)] = (byte)IntTable.Get(952);
                        IFrame n = new ByteFrame(m);
                        port.SendFrame(n);
                        LogFrame(n);
                    }
                    else
                    {
                        if ((int)lastReceivedType == IntTable.Get(956))
                        {
                            lastReceivedType = (ProtocolEngine.receivedType)IntTable.Get(960);
                            LogMessage(Utils.Get(3409));
                            Thread.Sleep(IntTable.Get(964));
                            mode = (receiverMode)IntTable.Get(968);
                            LogMessage(string.Concat(Utils.Get(3000), mode.ToString()));
                            return IntTable.Get(972) != 0;
                        }
                        Thread.Sleep(IntTable.Get(976));
                    }
                }
            }

            // Reached only when elapsed reaches timeout in one of the loops. The mode is restored
            // before the result is returned.
            LogMessage(Utils.Get(3506));
            mode = (receiverMode)IntTable.Get(980);
            LogMessage(string.Concat(Utils.Get(3000), mode.ToString()));
            return IntTable.Get(984) != 0;
        }

        public int GetProtocolVersion()
        {
            return IntTable.Get(988);
        }

        /// <summary>
        /// Gives callers the same port instance that the session reads from and writes to.
        /// </summary>
        public ISerialPort Port
        {
            get
            {
                return port;
            }
        }

        /// <summary>
        /// Looks up a command frame by name in the catalog loaded from the constructor's path.
        /// </summary>
        public ScriptCommandFrame CreateFrame(String name)
        {
            return frameFactory.FindCommandByName(name);
        }

        /// <summary>
        /// Looks up a command frame by numeric id in the same catalog.
        /// </summary>
        public ScriptCommandFrame CreateFrame(ushort code)
        {
            return frameFactory.FindCommandById(code);
        }

        /// <summary>
        /// Only SerialErrorReceivedEventArgs are logged, with their EventType; any other event args
        /// are ignored.
        /// </summary>
        private void OnPortError(object sender, System.EventArgs e)
        {
            if (e is SerialErrorReceivedEventArgs)
            {
                LogMessage(string.Concat(
                        Utils.Get(3557),
                        ((SerialErrorReceivedEventArgs)e).EventType.ToString()));
            }
        }

        /// <summary>
        /// Runs on the port's event thread and reads all available bytes. Only arrays longer than
        /// the table threshold are queued for the receiver thread and traced.
        /// </summary>
        private void OnPortDataReceived(object sender, System.EventArgs e)
        {
            byte[] f = port.ReadAll();
            if (f != null)
            {
                if (f.Length > IntTable.Get(992))
                {
                    inputQueue.Enqueue(f);
                    LogReceivedData(f);
                }
            }
        }

        /// <summary>
        /// Forwards to the ProtocolEngine. This does not affect traceFrames.
        /// </summary>
        public bool LoggingEnabled
        {
            get
            {
                return protocol.LoggingEnabled;
            }
            set
            {
                protocol.LoggingEnabled = value;
            }
        }

        /// <summary>
        /// level and type come from the enclosing transport frame.
        /// </summary>
        public delegate void MbootDataFrameEventHandler(object sender, byte level, byte type, DataFrame scFrame);

        public delegate void TransferFrameHandler(object sender, TransportFrame tFrame);

        public delegate void MbootErrorEventHandler(object sender, int errorcode);

        public delegate void MbootSriptCommandFrameEventHandler(object sender, byte level, byte type, ScriptCommandFrame scFrame);

        /// <summary>
        /// The receiver thread reads this to choose between full frame decoding and handshake
        /// detection only.
        /// </summary>
        private enum receiverMode
        {
            NormalOperation = 0,
            ResetAndHandshake = 1
        }
    }
}
