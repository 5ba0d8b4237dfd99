using System;
using VFC.CommInterfaces;
using VFC.CommUtils;

namespace Protocol
{
    /// <summary>
    /// 数据包头
    /// </summary>
    internal class HeaderReader
    {
        #region 私有成员
        /// <summary>
        /// Set from which of the two accepted key values the header carries. It picks the compact
        /// layout (two-byte length, one set of ranges to reverse) or the long layout (four-byte
        /// length), and it picks which bytes ComputeChecksum overwrites. IsCompact exposes it.
        /// </summary>
        bool m_HasValue;
        /// <summary>
        /// True when the second byte-pair signature test sets it. When true, the constructor
        /// reverses byte ranges of buff in place before each read, so the little-endian assembly
        /// below gives the right values. IsExtended exposes it.
        /// </summary>
        bool m_IsBigEndian;
        /// <summary>
        /// Holds the length read from the header. In the compact layout it comes from two bytes, so
        /// it fits in 16 bits; otherwise it comes from four bytes. DataLength exposes it.
        /// </summary>
        uint m_Protocol;
        ushort m_Data_1;
        /// <summary>
        /// m_Data_2 is exposed as Height. m_Data_1 appears only in the text of Validate's failure
        /// message.
        /// </summary>
        ushort m_Data_2;
        #endregion

        #region 构造函数
        /// <summary>
        /// 读取数据包头
        /// </summary>
        /// <param name="buff">数据流</param>
        public HeaderReader(byte[] buff)
        {
            // The two signature tests are tried in order, and the first pair of bytes that matches
            // decides the byte order. If neither matches, the constructor throws, with both bytes
            // formatted into the message. buff must be long enough for every index read here, or
            // indexing throws IndexOutOfRangeException.
            if (buff[PackedDataReader.ReadInt32(2020)] == PackedDataReader.ReadInt32(2024) &&
                buff[PackedDataReader.ReadInt32(2028)] == PackedDataReader.ReadInt32(2032))
            {
                m_IsBigEndian = PackedDataReader.ReadInt32(2036) != 0;
            }
            else if (buff[PackedDataReader.ReadInt32(2040)] == PackedDataReader.ReadInt32(2044) &&
                buff[PackedDataReader.ReadInt32(2048)] == PackedDataReader.ReadInt32(2052))
            {
                m_IsBigEndian = PackedDataReader.ReadInt32(2056) != 0;
            }
            else
            {
                throw new Exception(
                    string.Format(
                        PackedStringTable.ReadString(9039),
                        buff[PackedDataReader.ReadInt32(2060)].ToString(PackedStringTable.ReadString(6812)),
                        buff[PackedDataReader.ReadInt32(2064)].ToString(PackedStringTable.ReadString(6812))));
            }

            if (m_IsBigEndian == true)
            {
                // The reversal works in place, so the caller's array is changed. It has to run
                // before the key is read, because the key is assembled as a low byte plus a
                // shifted high byte.
                ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2068), (uint)PackedDataReader.ReadInt32(2072), buff);
            }

            ushort first_key = (ushort)(buff[PackedDataReader.ReadInt32(2076)] + (buff[PackedDataReader.ReadInt32(2080)] << PackedDataReader.ReadInt32(2084)));

            // Only two key values are accepted, and each maps to one setting of the compact flag.
            // Any other key throws, with its value in the message.
            if (first_key == PackedDataReader.ReadInt32(2088))
            {
                m_HasValue = PackedDataReader.ReadInt32(2092) != 0;
            }
            else if (first_key == PackedDataReader.ReadInt32(2096))
            {
                m_HasValue = PackedDataReader.ReadInt32(2100) != 0;
            }
            else
            {
                throw new Exception(
                    string.Format(PackedStringTable.ReadString(9096),
                        first_key));
            }

            // In the compact path, further ranges are reversed first, and then three 16-bit fields
            // are read. The early return keeps the four-byte path below from overwriting these
            // values.
            if (m_HasValue)
            {
                if (m_IsBigEndian)
                {
                    ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2104), (uint)PackedDataReader.ReadInt32(2108), buff);
                    ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2112), (uint)PackedDataReader.ReadInt32(2116), buff);
                }

                // The ushort cast means DataLength stays within 0 to 65535 in the compact layout.
                m_Protocol = (ushort)(buff[PackedDataReader.ReadInt32(2120)] +
                                      (buff[PackedDataReader.ReadInt32(2124)] << PackedDataReader.ReadInt32(2128)));

                m_Data_1 = (ushort)(buff[PackedDataReader.ReadInt32(2132)] +
                                    (buff[PackedDataReader.ReadInt32(2136)] << PackedDataReader.ReadInt32(2140)));

                m_Data_2 = (ushort)(buff[PackedDataReader.ReadInt32(2144)] +
                                    (buff[PackedDataReader.ReadInt32(2148)] << PackedDataReader.ReadInt32(2152)));
                return;
            }

            // In the long layout, different ranges are reversed, and the length is taken from four
            // bytes instead of two.
            if (m_IsBigEndian)
            {
                ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2156), (uint)PackedDataReader.ReadInt32(2160), buff);
                ByteArrayReverser.ReverseRange((uint)PackedDataReader.ReadInt32(2164), (uint)PackedDataReader.ReadInt32(2168), buff);
            }

            m_Protocol =
                (uint)(buff[PackedDataReader.ReadInt32(2172)] +
                       (buff[PackedDataReader.ReadInt32(2176)] << PackedDataReader.ReadInt32(2180)) +
                       (buff[PackedDataReader.ReadInt32(2184)] << PackedDataReader.ReadInt32(2188)) +
                       (buff[PackedDataReader.ReadInt32(2192)] << PackedDataReader.ReadInt32(2196)));

            m_Data_1 = (ushort)(buff[PackedDataReader.ReadInt32(2200)] +
                                (buff[PackedDataReader.ReadInt32(2204)] << PackedDataReader.ReadInt32(2208)));

            m_Data_2 = (ushort)(buff[PackedDataReader.ReadInt32(2212)] +
                                (buff[PackedDataReader.ReadInt32(2216)] << PackedDataReader.ReadInt32(2220)));
        }
        #endregion

        #region 方法
        /// <summary>
        /// 验证 数据包的校验和是否正确
        /// </summary>
        /// <param name="signBytes">数据包</param>
        public void Validate(byte[] signBytes)
        {
            // When the checksum check fails, the message is joined from string pieces, including a
            // checksum recomputed by ComputeChecksum and the value of m_Data_1. That call writes
            // into signBytes, so the caller's array is changed before the exception is thrown.
            if (InternetChecksum.Validate(signBytes) == false)
            {
                string[] strings = new string[PackedDataReader.ReadInt32(1964)];
                strings[PackedDataReader.ReadInt32(1968)] = PackedStringTable.ReadString(8893);
                ushort statuKey = this.ComputeChecksum(signBytes);
                strings[PackedDataReader.ReadInt32(1972)] = statuKey.ToString();
                strings[PackedDataReader.ReadInt32(1976)] = PackedStringTable.ReadString(8325);
                strings[PackedDataReader.ReadInt32(1980)] = m_Data_1.ToString();
                strings[PackedDataReader.ReadInt32(1984)] = PackedStringTable.ReadString(323);

                throw new Exception(string.Concat(strings));
            }
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// Overwrites two bytes of the array with fixed values, at positions chosen by the compact
        /// flag, and then computes the Internet checksum over the whole array. It depends on the
        /// constructor having already set m_HasValue.
        /// </summary>
        private ushort ComputeChecksum(byte[] destinatio)
        {
            if (m_HasValue == true)
            {
                destinatio[PackedDataReader.ReadInt32(1988)] = (byte)PackedDataReader.ReadInt32(1992);
                destinatio[PackedDataReader.ReadInt32(1996)] = (byte)PackedDataReader.ReadInt32(2000);
            }
            else
            {
                destinatio[PackedDataReader.ReadInt32(2004)] = (byte)PackedDataReader.ReadInt32(2008);
                destinatio[PackedDataReader.ReadInt32(2012)] = (byte)PackedDataReader.ReadInt32(2016);
            }

            return InternetChecksum.ComputeChecksum(destinatio);
        }
        #endregion

        #region 公开接口
        /// <summary>
        /// 是否为紧凑格式
        /// </summary>
        public bool IsCompact
        {
            get
            {
                return m_HasValue;
            }
        }
        /// <summary>
        /// 是否需要翻转字节
        /// </summary>
        public bool IsExtended
        {
            // Returns the byte-order result of the signature test.
            get
            {
                return m_IsBigEndian;
            }
        }

        /// <summary>
        /// 数据包的数据长度
        /// </summary>
        public uint DataLength
        {
            get
            {
                return m_Protocol;
            }
        }

        /// <summary>
        /// 数据包的高度
        /// </summary>
        public ushort Height
        {
            get
            {
                return m_Data_2;
            }
        }
        #endregion
    }
}
