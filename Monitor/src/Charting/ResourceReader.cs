/*
 * Loads a byte array from an embedded manifest resource once, in the static constructor, and reads
 * typed values from it at byte offsets. The numeric reads reinterpret bytes in place with
 * BitConverter, in the machine's byte order. CopyBlob copies a length-prefixed block into a
 * caller's array.
 */
namespace Charting
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Text;

    internal class ResourceReader
    {
        internal static readonly byte[] payload;
        internal readonly int offset;

        static ResourceReader()
        {
            if (payload == null)
            {
                // The resource name is a Base64 literal decoded as UTF-8. The stream is handed to
                // ResourceStreamHelper.LoadPayload together with 0x61.
                byte[] bytes = Convert.FromBase64String("TW9uaXRvciU=");
                string str = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(str);
                payload = ResourceStreamHelper.LoadPayload(0x61L, manifestResourceStream);
            }
        }

        public ResourceReader()
        {
        }

        internal static int ReadInt32(int position)
        {
            // The read fails if fewer than four bytes remain at the position.
            return BitConverter.ToInt32(payload, position);
        }

        internal static long ReadInt64(int position)
        {
            return BitConverter.ToInt64(payload, position);
        }

        internal static float ReadSingle(int position)
        {
            return BitConverter.ToSingle(payload, position);
        }

        internal static double ReadDouble(int position)
        {
            return BitConverter.ToDouble(payload, position);
        }

        internal static void CopyBlob(Array destination, int position)
        {
            int num;
            // The length prefix takes one byte when the top bit is clear (0 to 127), two bytes
            // when the top bits are 10, and four bytes when they are 11. Example: 0x81 0x02 gives
            // (0x01 << 8) | 0x02, which is 258.
            if ((payload[position] & 0x80) == 0)
            {
                num = payload[position];
                position++;
            }
            else if ((payload[position] & 0x40) == 0)
            {
                num = (payload[position] & -129) << 8;
                num |= payload[position + 1];
                position += 2;
            }
            else
            {
                num = (payload[position] & -193) << 0x18;
                num |= payload[position + 1] << 0x10;
                num |= payload[position + 2] << 8;
                num |= payload[position + 3];
                position += 4;
            }
            if (num >= 1)
            {
                // BlockCopy counts bytes, whatever the destination's element type.
                Buffer.BlockCopy(payload, position, destination, 0, num);
            }
        }
    }
}
