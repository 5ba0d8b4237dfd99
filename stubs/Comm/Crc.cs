// Stand-in for the maker's communication framework: CommUtils.Crc16 (CRC-16/CCITT of the HMI
// frames) and CommUtils.MCACRC8 (the CRC-8 that closes MCA EEPROM records).
using System;

namespace CommUtils
{
    /// <summary>CRC-16/CCITT-FALSE: polynomial 0x1021, initial value 0xFFFF, no reflection.</summary>
    public partial class Crc16
    {
        public const ushort Polynomial = 0x1021;
        public const ushort InitialValue = 0xFFFF;

        public ushort ComputeChecksum(byte[] data)
        {
            return ComputeChecksum(data, 0, data.Length);
        }

        public ushort ComputeChecksum(byte[] data, int offset, int length)
        {
            ushort crc = InitialValue;
            for (int i = offset; i < offset + length; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ Polynomial) : (ushort)(crc << 1);
                }
            }
            return crc;
        }
    }

    /// <summary>CRC-8 (polynomial 0x07, initial value 0x00) over a record; the record's last
    /// byte holds the CRC of the bytes before it.</summary>
    public partial class MCACRC8
    {
        public const byte Polynomial = 0x07;

        public byte CalculateChecksum(byte[] data, int offset, int length)
        {
            byte crc = 0;
            for (int i = offset; i < offset + length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x80) != 0 ? (byte)((crc << 1) ^ Polynomial) : (byte)(crc << 1);
                }
            }
            return crc;
        }

        /// <summary>True when the last byte of data is the CRC of the bytes before it.</summary>
        public bool TestChecksum(byte[] data)
        {
            if (data == null || data.Length < 2)
            {
                return false;
            }
            return CalculateChecksum(data, 0, data.Length - 1) == data[data.Length - 1];
        }
    }
}
