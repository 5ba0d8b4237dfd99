using System;

namespace Mboot
{
    /// <summary>
    /// Kinds of transport frame: plain data and encrypted (LSCSH) data.
    /// </summary>
    public enum TransportFrameDefinitions : byte
    {
        STANDARD = 0,
        LSCSH = 1
    }

    /// <summary>
    /// The outer frame on the line: start byte, type, route level the frame is addressed to,
    /// payload length (big-endian), payload and, when the route uses it, a CRC-16 over everything
    /// after the start byte.
    /// </summary>
    public class TransportFrame
    {
        public const byte StartByte = 0x02;
        public const int HeaderLength = 5;

        private byte m_type;
        private byte m_level;
        private byte[] m_payload;
        private bool m_crc;

        public TransportFrame(byte type, byte level, byte[] payload)
        {
            m_type = type;
            m_level = level;
            m_payload = payload ?? new byte[0];
        }

        public byte Type
        {
            get { return m_type; }
        }

        public byte Level
        {
            get { return m_level; }
        }

        public byte[] Payload
        {
            get { return m_payload; }
        }

        /// <summary>
        /// True when the frame carries the CRC-16 trailer.
        /// </summary>
        public bool Crc
        {
            get { return m_crc; }
            set { m_crc = value; }
        }

        public byte[] GetFrameAsByteArray()
        {
            int length = HeaderLength + m_payload.Length + (m_crc ? 2 : 0);
            byte[] frame = new byte[length];
            frame[0] = StartByte;
            frame[1] = m_type;
            frame[2] = m_level;
            frame[3] = (byte)(m_payload.Length >> 8);
            frame[4] = (byte)m_payload.Length;
            Array.Copy(m_payload, 0, frame, HeaderLength, m_payload.Length);
            if (m_crc)
            {
                byte[] sum = new Cipher(Cipher.CipherKind.Crc16).Compute(frame, 1, HeaderLength - 1 + m_payload.Length);
                frame[length - 2] = sum[0];
                frame[length - 1] = sum[1];
            }
            return frame;
        }
    }
}
