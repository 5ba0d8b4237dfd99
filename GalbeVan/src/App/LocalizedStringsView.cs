/*
 * Holds a smaller set of text entries in the SettingsBase store, using the same key indexes as
 * LocalizedStrings for the properties both share, plus a Badge entry and a derived check on
 * Subtitle.
 */
using System.Xml.Serialization;

namespace App
{
    public class LocalizedStringsView : SettingsBase
    {
        public LocalizedStringsView()
        {
        }

        /// <summary>
        /// The key index matches LocalizedStrings.Title, but the flag comes from a different
        /// ReadInt32 index, continuing after the ones used there.
        /// </summary>
        public string Title
        {
            set => SetEntry(StringResources.ReadString(8849), new LocalizedValue(value, StringResources.ReadString(8864), ResourceReader.ReadInt32(7653) != 0));
            get => GetEntry(StringResources.ReadString(8849)).Value;
        }

        public string Subtitle
        {
            set => SetEntry(StringResources.ReadString(8901), new LocalizedValue(value, StringResources.ReadString(8926), ResourceReader.ReadInt32(7657) != 0));
            get => GetEntry(StringResources.ReadString(8901)).Value;
        }

        public string Heading
        {
            set => SetEntry(StringResources.ReadString(8963), new LocalizedValue(value, StringResources.ReadString(8978), ResourceReader.ReadInt32(7661) != 0));
            get => GetEntry(StringResources.ReadString(8963)).Value;
        }

        public string Footer
        {
            set => SetEntry(StringResources.ReadString(9015), new LocalizedValue(value, StringResources.ReadString(9040), ResourceReader.ReadInt32(7665) != 0));
            get => GetEntry(StringResources.ReadString(9015)).Value;
        }

        public string Caption
        {
            set => SetEntry(StringResources.ReadString(8432), new LocalizedValue(value, StringResources.ReadString(8471), ResourceReader.ReadInt32(7669) != 0));
            get => GetEntry(StringResources.ReadString(8432)).Value;
        }

        public string Badge
        {
            set => SetEntry(StringResources.ReadString(9401), new LocalizedValue(value, StringResources.ReadString(9422), ResourceReader.ReadInt32(7673) != 0));
            get => GetEntry(StringResources.ReadString(9401)).Value;
        }

        /// <summary>
        /// True only when Subtitle parses as a 32-bit integer with int.TryParse in the current
        /// culture: " -42 " gives true, while "1.5", "3000000000" (overflow) and null give false;
        /// the parsed number is discarded.
        /// </summary>
        public bool IsNumeric
        {
            get
            {
                int i;
                var r = int.TryParse(Subtitle, out i);
                return r;
            }
        }
    }
}
