// Stand-in for the maker's communication framework: CommUtils.Endianness (byte order swaps
// between the drive's big-endian wire format and the PC's little-endian values).
using System;

namespace CommUtils
{
    public partial class Endianness
    {
        /// <summary>Returns a copy of data with the byte order reversed.</summary>
        public byte[] SwapBytes(byte[] data)
        {
            if (data == null)
            {
                return null;
            }
            byte[] result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = data[data.Length - 1 - i];
            }
            return result;
        }

        /// <summary>Returns a copy of data with the two bytes of each 16-bit word swapped; an odd
        /// last byte stays where it is.</summary>
        public byte[] Swap16Endian(byte[] data)
        {
            if (data == null)
            {
                return null;
            }
            byte[] result = (byte[])data.Clone();
            for (int i = 0; i + 1 < result.Length; i += 2)
            {
                byte b = result[i];
                result[i] = result[i + 1];
                result[i + 1] = b;
            }
            return result;
        }
    }
}
