/*
 * Loads one byte buffer from an embedded assembly resource the first time the class is used, then
 * serves numbers and byte blocks read out of it at given byte offsets. The resource name is kept
 * Base64-encoded and decoded to ASCII before lookup, and ResourceLoader.ReadResourceData turns the
 * resource stream into the buffer. The numeric getters read fixed-width values with BitConverter.
 * CopyPrefixedBlock reads a variable-length size prefix first and then copies that many bytes.
 */
namespace Core
{
    using System;

    internal class Constants
    {
        /// <summary>
        /// Filled once by the static constructor; every accessor below indexes into it by byte
        /// offset.
        /// </summary>
        internal static readonly byte[] packedData = null;
        internal readonly int offset;

        static Constants()
        {
            if (packedData == null)
            {
                // Held in Base64 form; the next two lines decode it to the manifest resource name.
                string resourceName = "RmlsZUhhbmRsZXIl";
                byte[] nameBytes = System.Convert.FromBase64String(resourceName);
                resourceName = System.Text.Encoding.ASCII.GetString(nameBytes, 0, nameBytes.Length);
                System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                packedData = ResourceLoader.ReadResourceData(0, stream);
            }         
        }

        /// <summary>
        /// Reads four bytes starting at byte offset index, in the machine's byte order as
        /// BitConverter does; the index is a byte position, not an item number.
        /// </summary>
        internal static int GetInt32(int index)
        {
            return BitConverter.ToInt32(packedData, index);
        }

        internal static long GetInt64(int index)
        {
            return BitConverter.ToInt64(packedData, index);
        }

        internal static float GetSingle(int index)
        {
            return BitConverter.ToSingle(packedData, index);
        }

        internal static double GetDouble(int index)
        {
            return BitConverter.ToDouble(packedData, index);
        }

        /// <summary>
        /// The high bits of the first byte choose the prefix size: 0xxxxxxx is a 1-byte length (0
        /// to 127), 10xxxxxx a 2-byte length of 14 bits, and 11xxxxxx a 4-byte length of 30 bits;
        /// for example 0x81 0x02 gives (0x01 &lt;&lt; 8) | 0x02 = 258, and the data starts at index
        /// + 2.
        /// </summary>
        internal static void CopyPrefixedBlock(Array destination, int index)
        {
            int length = 0;

            if ((packedData[index] & 0x80) == 0)
            {
                // Length is 1 byte
                length = packedData[index];
                index++;
            }
            else if ((packedData[index] & 0x40) == 0)
            {
                // Length is 2 bytes
                length =
                    (packedData[index] & ~0x80) << 8
                    | packedData[index + 1];
                index += 2;
            }
            else
            {
                // Length is 4 bytes
                length =
                    (packedData[index] & ~0xc0) << 24
                    | packedData[index + 1] << 16
                    | packedData[index + 2] << 8
                    | packedData[index + 3];
                index += 4;
            }

            // A zero length copies nothing and leaves destination unchanged.
            if (length < 1) return;

            // Buffer.BlockCopy counts bytes, so destination must be an array of a primitive type
            // holding at least length bytes, and it is filled from its start.
            Buffer.BlockCopy(packedData, index, destination, 0, length);
        }
    }
}
