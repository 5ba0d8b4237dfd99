using System;

namespace Mboot
{
    /// <summary>
    /// The two-byte check value of a frame (big-endian): none, a 16-bit sum of the bytes, or
    /// CRC-16/CCITT (polynomial 0x1021, start 0xFFFF).
    /// </summary>
    public class Cipher
    {
        public enum CipherKind
        {
            None = 0,
            Sum16 = 1,
            Crc16 = 2
        }

        private CipherKind m_kind;

        public Cipher(CipherKind kind)
        {
            m_kind = kind;
        }

        public CipherKind Kind
        {
            get { return m_kind; }
        }

        /// <summary>
        /// The check value of the first count bytes of data.
        /// </summary>
        public byte[] Compute(byte[] data, int count)
        {
            return Compute(data, 0, count);
        }

        public byte[] Compute(byte[] data, int offset, int count)
        {
            ushort value = 0;
            switch (m_kind)
            {
                case CipherKind.None:
                    break;
                case CipherKind.Sum16:
                    for (int i = offset; i < offset + count; i++)
                    {
                        value += data[i];
                    }
                    break;
                case CipherKind.Crc16:
                    value = 0xFFFF;
                    for (int i = offset; i < offset + count; i++)
                    {
                        value ^= (ushort)(data[i] << 8);
                        for (int bit = 0; bit < 8; bit++)
                        {
                            value = (value & 0x8000) != 0 ? (ushort)((value << 1) ^ 0x1021) : (ushort)(value << 1);
                        }
                    }
                    break;
                default:
                    throw new Exception("Unknown check value kind " + m_kind + ".");
            }
            return new byte[] { (byte)(value >> 8), (byte)value };
        }
    }
}
