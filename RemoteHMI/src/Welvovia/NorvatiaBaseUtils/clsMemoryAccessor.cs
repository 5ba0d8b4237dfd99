using System;
using System.Collections.Generic;

namespace Welvovia.NorvatiaBaseUtils
{
    /// <summary>
    /// Access to values held in a memory image (a list of bytes): writes an n-byte value in the
    /// chosen byte order.
    /// </summary>
    public class clsMemoryAccessor
    {
        /// <summary>
        /// Writes a signed value; false when it lies outside the signed range of byteSize bytes.
        /// </summary>
        public static bool writeNBytesToArray(IList<byte> valBuffer, int byteSize, int offset, bool littleEndian, int value)
        {
            if (byteSize < 4 && byteSize > 0 && (value < -(1 << (byteSize * 8 - 1)) || value >= (1 << (byteSize * 8 - 1))))
            {
                return false;
            }
            return writeNBytesToArray(valBuffer, byteSize, offset, littleEndian, (long)value);
        }

        /// <summary>
        /// Writes an unsigned value; false when it lies outside the unsigned range of byteSize bytes.
        /// </summary>
        public static bool writeNBytesToArray(IList<byte> valBuffer, int byteSize, int offset, bool littleEndian, uint value)
        {
            if (byteSize < 4 && byteSize > 0 && value >= (1u << (byteSize * 8)))
            {
                return false;
            }
            return writeNBytesToArray(valBuffer, byteSize, offset, littleEndian, (long)value);
        }

        /// <summary>
        /// Writes the lowest byteSize bytes of value into valBuffer. The offset counts elements of
        /// byteSize bytes, so the first byte written is valBuffer[offset * byteSize]. Returns false
        /// when the size is not 1 to 8, the value does not fit in byteSize bytes (signed or
        /// unsigned) or the buffer is too short.
        /// </summary>
        public static bool writeNBytesToArray(IList<byte> valBuffer, int byteSize, int offset, bool littleEndian, long value)
        {
            if (byteSize < 1 || byteSize > 8 || offset < 0)
            {
                return false;
            }
            if (byteSize < 8)
            {
                long min = -(1L << (byteSize * 8 - 1));
                long max = (1L << (byteSize * 8)) - 1;
                if (value < min || value > max)
                {
                    return false;
                }
            }
            int start = offset * byteSize;
            if (start + byteSize > valBuffer.Count)
            {
                return false;
            }
            for (int i = 0; i < byteSize; i++)
            {
                byte b = (byte)(value >> (8 * i));
                if (littleEndian)
                {
                    valBuffer[start + i] = b;
                }
                else
                {
                    valBuffer[start + byteSize - 1 - i] = b;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Reads n-byte values from a list of bytes in little or big endian order. The offset is the
    /// index of the value's first byte; each method returns false when the list is too short.
    /// </summary>
    public static class clsMemoryAccessorReaders
    {
        private static bool readBytes(IList<byte> array, int offset, int byteSize, bool littleEndian, out ulong value)
        {
            value = 0;
            if (array == null || offset < 0 || offset + byteSize > array.Count)
            {
                return false;
            }
            for (int i = 0; i < byteSize; i++)
            {
                int index = littleEndian ? offset + byteSize - 1 - i : offset + i;
                value = (value << 8) | array[index];
            }
            return true;
        }

        private static bool readUnsigned(IList<byte> array, int offset, int byteSize, bool littleEndian, out uint value)
        {
            ulong raw;
            bool success = readBytes(array, offset, byteSize, littleEndian, out raw);
            value = (uint)raw;
            return success;
        }

        private static bool readSigned(IList<byte> array, int offset, int byteSize, bool littleEndian, out int value)
        {
            ulong raw;
            bool success = readBytes(array, offset, byteSize, littleEndian, out raw);
            int shift = 64 - byteSize * 8;
            value = (int)(((long)(raw << shift)) >> shift);
            return success;
        }

        public static bool readUint8FromLittleEndianArray(this IList<byte> array, int offset, out uint value) { return readUnsigned(array, offset, 1, true, out value); }
        public static bool readUint8FromBigEndianArray(this IList<byte> array, int offset, out uint value) { return readUnsigned(array, offset, 1, false, out value); }
        public static bool readUint16FromLittleEndianArray(this IList<byte> array, int offset, out uint value) { return readUnsigned(array, offset, 2, true, out value); }
        public static bool readUint16FromBigEndianArray(this IList<byte> array, int offset, out uint value) { return readUnsigned(array, offset, 2, false, out value); }
        public static bool readUint32FromLittleEndianArray(this IList<byte> array, int offset, out uint value) { return readUnsigned(array, offset, 4, true, out value); }
        public static bool readUint32FromBigEndianArray(this IList<byte> array, int offset, out uint value) { return readUnsigned(array, offset, 4, false, out value); }
        public static bool readUint64FromLittleEndianArray(this IList<byte> array, int offset, out ulong value) { return readBytes(array, offset, 8, true, out value); }
        public static bool readUint64FromBigEndianArray(this IList<byte> array, int offset, out ulong value) { return readBytes(array, offset, 8, false, out value); }
        public static bool readSint8FromLittleEndianArray(this IList<byte> array, int offset, out int value) { return readSigned(array, offset, 1, true, out value); }
        public static bool readSint8FromBigEndianArray(this IList<byte> array, int offset, out int value) { return readSigned(array, offset, 1, false, out value); }
        public static bool readSint16FromLittleEndianArray(this IList<byte> array, int offset, out int value) { return readSigned(array, offset, 2, true, out value); }
        public static bool readSint16FromBigEndianArray(this IList<byte> array, int offset, out int value) { return readSigned(array, offset, 2, false, out value); }
        public static bool readSint32FromLittleEndianArray(this IList<byte> array, int offset, out int value) { return readSigned(array, offset, 4, true, out value); }
        public static bool readSint32FromBigEndianArray(this IList<byte> array, int offset, out int value) { return readSigned(array, offset, 4, false, out value); }

        public static bool readSint64FromLittleEndianArray(this IList<byte> array, int offset, out long value)
        {
            ulong raw;
            bool success = readBytes(array, offset, 8, true, out raw);
            value = (long)raw;
            return success;
        }

        public static bool readSint64FromBigEndianArray(this IList<byte> array, int offset, out long value)
        {
            ulong raw;
            bool success = readBytes(array, offset, 8, false, out raw);
            value = (long)raw;
            return success;
        }
    }
}
