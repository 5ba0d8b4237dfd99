/*
 * Loads a byte table from an embedded manifest resource once, in the static constructor, and
 * serves strings out of it by offset. CommSettingsInfo uses those strings to build a readable
 * description of serial or TCP settings. Each GetString call reads a length prefix at the given
 * offset and decodes the UTF-16 bytes after it, so an offset must point at the start of an entry.
 */
using System;
using App.Utilities;
using System.Text;

namespace App.Utilities
{
    internal class StringTable
    {
        internal static readonly byte[] StringData;
        static StringTable()
        {
            if (StringData == null)
            {
                string s = "UmVtb3RlSE1JJA==";
                byte[] bytes = Convert.FromBase64String(s);
                s = new System.Text.UTF8Encoding().GetString(bytes, 0, bytes.Length);
                // The resource name is the Base64 text decoded as UTF-8, and the resulting stream
                // goes straight to ResourceDecoder.
                var s1 = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(s);

                StringData = ResourceDecoder.Decode(0, s1);
            }
        }

        // Replacements for strings
        internal static string GetString(int index)
        {
            // The length prefix is 1, 2 or 4 bytes, chosen by the top bits of the first byte:
            // 0xxxxxxx gives 0 to 127, 10xxxxxx plus one byte gives 14 bits (0x81 0x2C gives 300),
            // and 11xxxxxx plus three bytes gives 30 bits; index then moves past the prefix.
            int num = 0;
            if ((StringTable.StringData[
    index] & 128) == 0)
            {
                num = StringTable.StringData[
    index];
                index++;
            }
            else if ((StringTable.StringData[
    index] & 64) == 0)
            {
                num = (StringTable.StringData[
    index] & ~128) << 8;
                num |= StringTable.StringData[
    index + 1];
                index += 2;
            }
            else
            {
                num = (StringTable.StringData[
    index] & ~192) << 24;
                num |= StringTable.StringData[
    index + 1] << 16;
                num |= StringTable.StringData[
    index + 2] << 8;
                num |= StringTable.StringData[
    index + 3];
                index += 4;
            }
            // The length counts bytes, not characters, so a prefix of 10 yields 5 UTF-16
            // characters; a zero length returns an empty string without reading any data.
            if (num < 1)
                return String.Empty;
            String val = System.Text.Encoding.Unicode.GetString(
                StringTable.StringData,
                index, num);
            // Interning makes repeated lookups of the same entry return one shared string
            // instance.
            return String.Intern(val);
        }
    }

    public class CommSettingsInfo : CommSettings
    {
        /// <summary>
        /// This default text is kept when settings is neither SerialSettings nor TcpSettings.
        /// </summary>
        string description = StringTable.GetString(0xf17);

        public CommSettingsInfo(object settings)
        {
            if (settings is SerialSettings) {
                this.description = StringTable.GetString(0xf1e) +
                    ((SerialSettings)settings).PortName +
                    StringTable.GetString(0xf2b) +
                    ((SerialSettings)settings).BaudRate.ToString();
            }
            else if (settings is TcpSettings)
            {
                this.description = string.Concat(
                StringTable.GetString(0xf2e),
                ((TcpSettings)settings).IpAddress,
                StringTable.GetString(0x31f),
                ((TcpSettings)settings).Port);
            }
        }

        public string Description
        {
            get {
                return description;
            }
        }

        /// <summary>
        /// Equality rests on the description text alone, so two settings with the same port and
        /// rate, or the same address and port, match.
        /// </summary>
        public bool HasSameDescription(CommSettings other)
        {
            return other.Description.Equals(Description);
        }
    }
}
