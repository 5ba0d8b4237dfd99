/*
 * Loads a second embedded resource in the same way as ResourceReader. ReadString decodes
 * length-prefixed UTF-16 strings from it and interns them, so equal strings share one instance.
 */
namespace Charting
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Text;

    internal class StringTable
    {
        internal static readonly byte[] payload;

        static StringTable()
        {
            if (payload == null)
            {
                byte[] bytes = Convert.FromBase64String("TW9uaXRvciQ=");
                string str = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(str);
                payload = ResourceStreamHelper.LoadPayload(0x61L, manifestResourceStream);
            }
        }

        public StringTable()
        {
        }

        internal static string ReadString(int position)
        {
            int stringLength;
            // The prefix uses the same one-, two- or four-byte length encoding as CopyBlob. It
            // counts bytes, not characters: 6 bytes decode to 3 UTF-16 characters.
            if ((payload[position] & 0x80) == 0)
            {
                stringLength = payload[position];
                position++;
            }
            else if ((payload[position] & 0x40) == 0)
            {
                stringLength = (payload[position] & -129) << 8;
                stringLength |= payload[position + 1];
                position += 2;
            }
            else
            {
                stringLength = (payload[position] & -193) << 0x18;
                stringLength |= payload[position + 1] << 0x10;
                stringLength |= payload[position + 2] << 8;
                stringLength |= payload[position + 3];
                position += 4;
            }
            // A zero-length prefix returns an empty string without decoding anything.
            if (stringLength < 1)
            {
                return string.Empty;
            }
            string str = Encoding.Unicode.GetString(payload, position, stringLength);
            return string.Intern(str);
        }
    }
}
