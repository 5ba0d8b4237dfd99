// Stand-in for the maker's communication framework: HMI.HMIMain, the HMI protocol over a byte
// link, and HMI.HMIFrame, its frame format (shared with the simulated drive).
//
// Frame: STX (0x02), frame type, sequence number, then for BLOCK/LBLOCK: object, message type,
// data length (2 bytes, big-endian), data; every frame ends with a CRC-16 (big-endian) over all
// bytes after STX. A request BLOCK is acknowledged (ACK, or NAK on a bad CRC); a READ or
// WRITE_RESPONSE is answered by an ANSWER block that the requester acknowledges.
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using CommInterfaces;
using CommUtils;

namespace HMI
{
    public partial class HMIFrame
    {
        public const byte STX = 0x02;
        public const int MaxDataLength = 0xFFFF;

        public HMIMain.HMIFrameType FrameType;
        public byte Sequence;
        public byte Object;
        public byte MessageType;
        public byte[] Data = new byte[0];

        private static readonly Dictionary<HMIMain.HMIFrameType, byte> s_codes = new Dictionary<HMIMain.HMIFrameType, byte>
        {
            { HMIMain.HMIFrameType.BLOCK, 0x10 },
            { HMIMain.HMIFrameType.LBLOCK, 0x11 },
            { HMIMain.HMIFrameType.NULL_M, 0x20 },
            { HMIMain.HMIFrameType.NULL_NX, 0x21 },
            { HMIMain.HMIFrameType.ACK, 0x06 },
            { HMIMain.HMIFrameType.NAK, 0x15 }
        };

        public bool IsBlock
        {
            get { return FrameType == HMIMain.HMIFrameType.BLOCK || FrameType == HMIMain.HMIFrameType.LBLOCK; }
        }

        public static HMIFrame Block(byte sequence, byte obj, byte messageType, byte[] data)
        {
            data = data ?? new byte[0];
            return new HMIFrame
            {
                FrameType = data.Length > 255 ? HMIMain.HMIFrameType.LBLOCK : HMIMain.HMIFrameType.BLOCK,
                Sequence = sequence,
                Object = obj,
                MessageType = messageType,
                Data = data
            };
        }

        public static HMIFrame Control(HMIMain.HMIFrameType type, byte sequence)
        {
            return new HMIFrame { FrameType = type, Sequence = sequence };
        }

        public byte[] ToBytes()
        {
            List<byte> bytes = new List<byte> { STX, s_codes[FrameType], Sequence };
            if (IsBlock)
            {
                bytes.Add(Object);
                bytes.Add(MessageType);
                bytes.Add((byte)(Data.Length >> 8));
                bytes.Add((byte)Data.Length);
                bytes.AddRange(Data);
            }
            byte[] body = bytes.ToArray();
            ushort crc = new Crc16().ComputeChecksum(body, 1, body.Length - 1);
            bytes.Add((byte)(crc >> 8));
            bytes.Add((byte)crc);
            return bytes.ToArray();
        }

        public static HMIMain.HMIFrameType TypeOfCode(byte code)
        {
            foreach (KeyValuePair<HMIMain.HMIFrameType, byte> pair in s_codes)
            {
                if (pair.Value == code)
                {
                    return pair.Key;
                }
            }
            return HMIMain.HMIFrameType.Unknown;
        }

        /// <summary>Cuts complete frames off the front of a receive buffer. Bytes before an STX
        /// are dropped; a frame with a bad CRC comes back with crcError set.</summary>
        public static HMIFrame TryParse(List<byte> buffer, out bool crcError, out byte[] raw)
        {
            crcError = false;
            raw = null;
            while (buffer.Count > 0 && buffer[0] != STX)
            {
                buffer.RemoveAt(0);
            }
            if (buffer.Count < 3)
            {
                return null;
            }
            HMIMain.HMIFrameType type = TypeOfCode(buffer[1]);
            if (type == HMIMain.HMIFrameType.Unknown)
            {
                buffer.RemoveAt(0);
                return TryParse(buffer, out crcError, out raw);
            }
            int length;
            if (type == HMIMain.HMIFrameType.BLOCK || type == HMIMain.HMIFrameType.LBLOCK)
            {
                if (buffer.Count < 7)
                {
                    return null;
                }
                length = 7 + ((buffer[5] << 8) | buffer[6]) + 2;
            }
            else
            {
                length = 3 + 2;
            }
            if (buffer.Count < length)
            {
                return null;
            }
            raw = buffer.GetRange(0, length).ToArray();
            buffer.RemoveRange(0, length);
            ushort crc = new Crc16().ComputeChecksum(raw, 1, length - 3);
            HMIFrame frame = new HMIFrame { FrameType = type, Sequence = raw[2] };
            if (((raw[length - 2] << 8) | raw[length - 1]) != crc)
            {
                crcError = true;
            }
            if (frame.IsBlock)
            {
                frame.Object = raw[3];
                frame.MessageType = raw[4];
                frame.Data = new byte[length - 9];
                Array.Copy(raw, 7, frame.Data, 0, frame.Data.Length);
            }
            return frame;
        }
    }

    public partial class HMIMain : ICommunication, IDisposable
    {
        /// <summary>Return values of the send calls.</summary>
        public const int OK = 0;
        public const int ERROR_NOT_OPEN = -1;
        public const int ERROR_NO_ACK = -2;
        public const int ERROR_NO_ANSWER = -3;
        public const int ERROR_LINK = -4;

        private readonly ICommLink m_link;
        private readonly object m_sendLock = new object();
        private readonly List<byte> m_receiveBuffer = new List<byte>();
        private readonly uint[] m_counters = new uint[Enum.GetValues(typeof(DiagnosticCounter)).Length];
        private byte m_sequence;
        private bool m_online;

        public HMIMain(ICommLink link)
        {
            m_link = link;
            ACKTimeout = 200;
            ResendCount = 5;
            MessageSendDelay = 0;
            MaxMessageDataSize = 512;
            MaxBlockDataSize = 512;
        }

        /// <summary>Time to wait for the acknowledge of a sent block, in milliseconds.</summary>
        public uint ACKTimeout { get; set; }
        /// <summary>How often a block is sent again when no acknowledge comes.</summary>
        public byte ResendCount { get; set; }
        /// <summary>Pause before each sent block, in milliseconds.</summary>
        public uint MessageSendDelay { get; set; }
        public uint MaxMessageDataSize { get; set; }
        public uint MaxBlockDataSize { get; set; }

        /// <summary>The byte link this connection runs over.</summary>
        public ICommLink CommLinkObject
        {
            get { return m_link; }
        }

        public void Open()
        {
            m_link.Open();
            m_online = true;
        }

        public void Close()
        {
            m_online = false;
            m_link.Close();
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>1 while the link is open and the drive answered the last request, 0 when it
        /// did not, -1 when the link is closed.</summary>
        public int GetMode()
        {
            if (!m_link.IsOpen)
            {
                return -1;
            }
            return m_online ? 1 : 0;
        }

        public int SendReceive(int MsgObject, IProtocolMessage outMessage, IProtocolMessage inMessage, int waittimeInMs)
        {
            return Transfer(MsgObject, HMIMessageTypes.READ, outMessage, inMessage, waittimeInMs);
        }

        public int SendWriteWithResponse(int MsgObject, IProtocolMessage outMessage, IProtocolMessage inMessage, int waittimeInMs)
        {
            return Transfer(MsgObject, HMIMessageTypes.WRITE_RESPONSE, outMessage, inMessage, waittimeInMs);
        }

        public int SendWrite(int MsgObject, IProtocolMessage outMessage)
        {
            return Transfer(MsgObject, HMIMessageTypes.WRITE, outMessage, null, 0);
        }

        public DataTable GetCounters()
        {
            DataTable table = new DataTable("HMICounters");
            table.Columns.Add("Counter", typeof(string));
            table.Columns.Add("Value", typeof(uint));
            lock (m_counters)
            {
                foreach (DiagnosticCounter counter in Enum.GetValues(typeof(DiagnosticCounter)))
                {
                    table.Rows.Add(counter.ToString(), m_counters[(int)counter]);
                }
            }
            return table;
        }

        public uint GetCounter(DiagnosticCounter counter)
        {
            lock (m_counters)
            {
                return m_counters[(int)counter];
            }
        }

        public void ResetCounters()
        {
            lock (m_counters)
            {
                Array.Clear(m_counters, 0, m_counters.Length);
            }
        }

        private void Count(DiagnosticCounter counter, int amount = 1)
        {
            lock (m_counters)
            {
                m_counters[(int)counter] += (uint)amount;
            }
        }

        private int Transfer(int msgObject, HMIMessageTypes type, IProtocolMessage outMessage, IProtocolMessage inMessage, int waitMs)
        {
            lock (m_sendLock)
            {
                if (!m_link.IsOpen)
                {
                    try
                    {
                        Open();
                    }
                    catch (Exception ex)
                    {
                        Debug("Open failed: " + ex.Message);
                        return ERROR_NOT_OPEN;
                    }
                }
                try
                {
                    // Whatever is still on the line belongs to an earlier request.
                    m_receiveBuffer.Clear();
                    m_link.DiscardInBuffer();
                    byte sequence = ++m_sequence;
                    HMIFrame request = HMIFrame.Block(sequence, (byte)msgObject, (byte)type, outMessage.DataField);
                    bool acknowledged = false;
                    for (int attempt = 0; attempt <= ResendCount && !acknowledged; attempt++)
                    {
                        if (attempt > 0)
                        {
                            Count(DiagnosticCounter.Resends);
                        }
                        if (MessageSendDelay > 0)
                        {
                            Thread.Sleep((int)MessageSendDelay);
                        }
                        SendFrame(request);
                        HMIFrame reply = WaitFrame(f => !f.IsBlock && f.Sequence == sequence, (int)ACKTimeout);
                        if (reply == null)
                        {
                            Count(DiagnosticCounter.AckTimeouts);
                        }
                        else if (reply.FrameType == HMIFrameType.NAK)
                        {
                            Count(DiagnosticCounter.NaksReceived);
                        }
                        else
                        {
                            acknowledged = reply.FrameType == HMIFrameType.ACK;
                        }
                    }
                    if (!acknowledged)
                    {
                        m_online = false;
                        Debug("No acknowledge for object " + msgObject + ".");
                        return ERROR_NO_ACK;
                    }
                    if (type == HMIMessageTypes.WRITE)
                    {
                        m_online = true;
                        return OK;
                    }
                    HMIFrame answer = WaitFrame(f => f.IsBlock && f.MessageType == (byte)HMIMessageTypes.ANSWER && f.Object == (byte)msgObject, Math.Max(waitMs, (int)ACKTimeout));
                    if (answer == null)
                    {
                        Count(DiagnosticCounter.AnswerTimeouts);
                        m_online = false;
                        Debug("No answer for object " + msgObject + ".");
                        return ERROR_NO_ANSWER;
                    }
                    SendFrame(HMIFrame.Control(HMIFrameType.ACK, answer.Sequence));
                    if (inMessage != null)
                    {
                        inMessage.DataField = answer.Data;
                    }
                    m_online = true;
                    return OK;
                }
                catch (Exception ex)
                {
                    m_online = false;
                    Debug("Link error: " + ex.Message);
                    return ERROR_LINK;
                }
            }
        }

        private void SendFrame(HMIFrame frame)
        {
            byte[] bytes = frame.ToBytes();
            m_link.Write(bytes);
            Count(DiagnosticCounter.FramesSent);
            Count(DiagnosticCounter.BytesSent, bytes.Length);
            HMIFrameEventHandler handler = FrameSentEvent;
            if (handler != null)
            {
                handler(this, new HMIEventArgs(HMIEventArgs.MessageTypes.Sent, frame.FrameType, bytes));
            }
        }

        /// <summary>Reads frames until one matches or the time is up. Blocks that arrive are
        /// acknowledged only when they match; a block with a bad CRC is answered with NAK.</summary>
        private HMIFrame WaitFrame(Func<HMIFrame, bool> match, int timeoutMs)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            byte[] chunk = new byte[1024];
            while (true)
            {
                bool crcError;
                byte[] raw;
                HMIFrame frame;
                while ((frame = HMIFrame.TryParse(m_receiveBuffer, out crcError, out raw)) != null)
                {
                    Count(DiagnosticCounter.FramesReceived);
                    HMIFrameEventHandler handler = FrameReceivedEvent;
                    if (handler != null)
                    {
                        handler(this, new HMIEventArgs(HMIEventArgs.MessageTypes.Received, frame.FrameType, raw));
                    }
                    if (crcError)
                    {
                        Count(DiagnosticCounter.CrcErrors);
                        if (frame.IsBlock)
                        {
                            SendFrame(HMIFrame.Control(HMIFrameType.NAK, frame.Sequence));
                        }
                        continue;
                    }
                    if (match(frame))
                    {
                        return frame;
                    }
                }
                int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                if (left <= 0)
                {
                    return null;
                }
                int read = m_link.Read(chunk, 0, chunk.Length, Math.Min(left, 50));
                if (read > 0)
                {
                    Count(DiagnosticCounter.BytesReceived, read);
                    for (int i = 0; i < read; i++)
                    {
                        m_receiveBuffer.Add(chunk[i]);
                    }
                }
            }
        }

        private void Debug(string text)
        {
            HMIDebugInfoEventHandler handler = DebugInfoEvent;
            if (handler != null)
            {
                handler(this, text);
            }
        }
    }
}
