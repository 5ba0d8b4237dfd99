using System;
using System.Collections.Generic;
using Bootloader;

namespace Mboot
{
    /// <summary>
    /// Results of decoding received bytes. Incomplete (0) means more bytes are needed.
    /// </summary>
    public enum ParserCodes
    {
        Incomplete = 0,
        Ok = 1,
        CrcError = 2,
        FrameTooShort = 3,
        UnknownPayload = 4,
        UnknownCommand = 5,
        ParameterError = 6
    }

    /// <summary>
    /// Turns received bytes into frames. A transport frame (see TransportFrame) carries either a
    /// command packet (type byte, code, parameter area) or a data packet (type byte, block number,
    /// address, data). While the board resets, it answers single handshake bytes instead.
    /// </summary>
    public class ProtocolEngine
    {
        public const byte CommandPacketType = 0x10;
        public const byte DataPacketType = 0x11;
        public const byte Acknowledge = 0x06;
        public const byte NotAcknowledge = 0x15;

        public enum receivedType
        {
            Nothing = 0,
            Ack = 1,
            Nak = 2,
            Unknown = 3
        }

        private CommandCatalog m_catalog;
        private bool m_crcUsed;
        private bool m_loggingEnabled;

        public ProtocolEngine(CommandCatalog catalog)
        {
            m_catalog = catalog;
        }

        public bool CrcUsed
        {
            get { return m_crcUsed; }
            set { m_crcUsed = value; }
        }

        public bool LoggingEnabled
        {
            get { return m_loggingEnabled; }
            set { m_loggingEnabled = value; }
        }

        /// <summary>
        /// Takes one transport frame from the front of buffer. Bytes before a start byte are
        /// dropped; a frame that is not complete yet stays in the buffer.
        /// </summary>
        public int Decode(List<byte> buffer, ref TransportFrame frame)
        {
            int start = buffer.IndexOf(TransportFrame.StartByte);
            if (start < 0)
            {
                buffer.Clear();
                return (int)ParserCodes.Incomplete;
            }
            buffer.RemoveRange(0, start);
            if (buffer.Count < TransportFrame.HeaderLength)
            {
                return (int)ParserCodes.Incomplete;
            }
            int length = (buffer[3] << 8) | buffer[4];
            int total = TransportFrame.HeaderLength + length + (m_crcUsed ? 2 : 0);
            if (buffer.Count < total)
            {
                return (int)ParserCodes.Incomplete;
            }
            byte[] bytes = buffer.GetRange(0, total).ToArray();
            buffer.RemoveRange(0, total);
            if (m_crcUsed)
            {
                byte[] sum = new Cipher(Cipher.CipherKind.Crc16).Compute(bytes, 1, total - 3);
                if (sum[0] != bytes[total - 2] || sum[1] != bytes[total - 1])
                {
                    return (int)ParserCodes.CrcError;
                }
            }
            byte[] payload = new byte[length];
            Array.Copy(bytes, TransportFrame.HeaderLength, payload, 0, length);
            frame = new TransportFrame(bytes[1], bytes[2], payload);
            frame.Crc = m_crcUsed;
            return (int)ParserCodes.Ok;
        }

        public byte GetFrameType(byte[] payload)
        {
            if (payload == null || payload.Length == 0)
            {
                return 0;
            }
            return payload[0];
        }

        public int ParseCommandPacket(byte[] payload, ref CommandPacket packet)
        {
            if (payload.Length < 3 || payload[0] != CommandPacketType)
            {
                return (int)ParserCodes.FrameTooShort;
            }
            byte[] area = new byte[payload.Length - 3];
            Array.Copy(payload, 3, area, 0, area.Length);
            packet = new CommandPacket((ushort)((payload[1] << 8) | payload[2]), area);
            return (int)ParserCodes.Ok;
        }

        public int ParseScriptFrame(byte[] payload, ref DataFrame frame)
        {
            if (payload.Length < DataFrame.HeaderLength || payload[0] != DataPacketType)
            {
                return (int)ParserCodes.FrameTooShort;
            }
            uint address = ((uint)payload[2] << 24) | ((uint)payload[3] << 16) | ((uint)payload[4] << 8) | payload[5];
            byte[] data = new byte[payload.Length - DataFrame.HeaderLength];
            Array.Copy(payload, DataFrame.HeaderLength, data, 0, data.Length);
            frame = new DataFrame(payload[1], address, data, false);
            return (int)ParserCodes.Ok;
        }

        /// <summary>
        /// Matches a command packet with its definition and reads its parameters.
        /// </summary>
        public int ToScriptCommandFrame(CommandPacket packet, ref ScriptCommandFrame frame)
        {
            ScriptCommandFrame template;
            try
            {
                template = m_catalog.FindCommandById(packet.Code);
            }
            catch (Exception)
            {
                return (int)ParserCodes.UnknownCommand;
            }
            try
            {
                template.Deserialize(packet.Parameters);
            }
            catch (Exception)
            {
                return (int)ParserCodes.ParameterError;
            }
            frame = template;
            return (int)ParserCodes.Ok;
        }

        /// <summary>
        /// Looks for a handshake byte in what the board sent while resetting; the buffer is
        /// emptied.
        /// </summary>
        public receivedType DetectHandshake(List<byte> buffer)
        {
            if (buffer.Count == 0)
            {
                return receivedType.Nothing;
            }
            receivedType result = receivedType.Unknown;
            foreach (byte b in buffer)
            {
                if (b == Acknowledge)
                {
                    result = receivedType.Ack;
                }
                else if (b == NotAcknowledge && result != receivedType.Ack)
                {
                    result = receivedType.Nak;
                }
            }
            buffer.Clear();
            return result;
        }
    }
}
