using global::System;
using global::System.Reflection;
using global::System.Collections.Generic;
using global::System.ComponentModel;
using global::System.Diagnostics;
using global::System.IO;
using global::System.Resources;
using global::System.Text;
using global::System.Runtime.CompilerServices;
using global::System.Runtime.Serialization;
using global::System.Runtime.InteropServices;
using global::System.Runtime.Versioning;
using global::Microsoft.Win32;
namespace Printing {
    /// <summary>
    /// Holds the program's packed strings, read from an embedded resource,
    /// and hands them out by their offset.
    /// </summary>
    internal class StringPool {
        /// <summary>
        /// Filled once by the static constructor; GetString assumes it is non-null and holds
        /// length-prefixed UTF-16 entries.
        /// </summary>
        internal static readonly byte[] StringData = null;
        static StringPool () {
            if (StringData == null)
                StringData = ResourceDecoder.LoadResource(97L, Assembly.GetExecutingAssembly().GetManifestResourceStream(Encoding.UTF8.GetString(Convert.FromBase64String("UHJpbnRVdGlscyQ="))));
        }
        /// <summary>
        /// Reads the entry starting at byte offset index. The prefix gives the byte count, not the
        /// character count. For example, the prefix 0x81 0x04 is the two-byte form: (0x01 &lt;&lt;
        /// 8) | 0x04 = 260 bytes, which is 130 UTF-16 characters.
        /// </summary>
        internal static string GetString (int index) {
            int count;
            // check if the leading bit is 0
            if ((StringPool.StringData[index] & 0x80) == 0) {
                // just one byte to read and we are done
                count = StringPool.StringData[index];
                // Skip the one prefix byte. Lengths from 0 to 127 fit here.
                index++;
            } else if ((StringPool.StringData[index] & 0x40) == 0) {
                // two bytes to read, the length is encoded very simply
                count = (StringPool.StringData[index] & 0x7f) << 8;
                // The first byte is 10xxxxxx, so its low six bits plus bit 6 (always 0) give the
                // high part of a 15-bit length.
                count |= StringPool.StringData[index + 1];
                index = index + 2;
            } else {
                // four bytes to read, parse out the length, and skip them
                count = (StringPool.StringData[index] & 0x3f) << 24;
                count |= StringPool.StringData[index + 1] << 16;
                count |= StringPool.StringData[index + 2] << 8;
                count |= StringPool.StringData[index + 3];
                // The first byte is 11xxxxxx. It supplies six bits of a 30-bit length, followed by
                // three more bytes in big-endian order.
                index = index + 4;
            }
           // read the string out
            if (count < 1)
                return string.Empty;
            // The count is in bytes. An odd count leaves the last byte for the decoder to handle
            // as an incomplete character.
            var value = Encoding.Unicode.GetString(StringPool.StringData, index, count);
            // Interning makes repeated lookups of the same offset return one shared instance.
            return string.Intern(value);
        }
    } // class
} // namespace
