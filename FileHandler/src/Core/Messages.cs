/*
 * Loads a second embedded resource into a byte buffer once, the same way Constants does, and
 * decodes strings stored in it at byte offsets. Each string is a length prefix followed by UTF-8
 * bytes, and the prefix uses the same 1-, 2- or 4-byte scheme as Constants.CopyPrefixedBlock.
 */
namespace Core
{
    using System;
    using System.Text;

    internal class Messages
    {
        internal static readonly byte[] packedData = null;

        static Messages()
        {
            if (packedData == null)
            {
                string resourceName = "RmlsZUhhbmRsZXIk";
                byte[] nameBytes = System.Convert.FromBase64String(resourceName);
                resourceName = System.Text.Encoding.ASCII.GetString(nameBytes, 0, nameBytes.Length);
                System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                packedData = ResourceLoader.ReadResourceData(0, stream);
            }         
        }

        /// <summary>
        /// The index is the byte offset of the string's length prefix; for example a first byte of
        /// 0x05 means five UTF-8 bytes follow from index + 1.
        /// </summary>
        internal static string GetString(int index)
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

            // A zero length returns string.Empty without reading past the prefix.
            if (length < 1) return string.Empty;

            string text = Encoding.UTF8.GetString(packedData, index, length);
            // Interning makes repeated calls with the same index return one shared string
            // instance.
            return string.Intern(text);   
        }
    }
}
