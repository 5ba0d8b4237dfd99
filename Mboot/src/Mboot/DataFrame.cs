using System;

namespace Mboot
{
    /// <summary>
    /// A numbered block of data for an address: the data packet type byte, the block number, the
    /// address (big-endian) and the data.
    /// </summary>
    public class DataFrame
    {
        public const int HeaderLength = 6;

        private byte m_blockNumber;
        private uint m_address;
        private byte[] m_data;
        private bool m_encrypted;

        public DataFrame(byte blockNumber, uint address, byte[] data, bool encrypted)
        {
            m_blockNumber = blockNumber;
            m_address = address;
            m_data = data ?? new byte[0];
            m_encrypted = encrypted;
        }

        public byte BlockNumber
        {
            get { return m_blockNumber; }
        }

        public uint Address
        {
            get { return m_address; }
        }

        public byte[] Data
        {
            get { return m_data; }
        }

        public bool Encrypted
        {
            get { return m_encrypted; }
        }

        public byte[] GetFrameAsByteArray()
        {
            byte[] frame = new byte[HeaderLength + m_data.Length];
            frame[0] = ProtocolEngine.DataPacketType;
            frame[1] = m_blockNumber;
            frame[2] = (byte)(m_address >> 24);
            frame[3] = (byte)(m_address >> 16);
            frame[4] = (byte)(m_address >> 8);
            frame[5] = (byte)m_address;
            Array.Copy(m_data, 0, frame, HeaderLength, m_data.Length);
            return frame;
        }
    }
}
