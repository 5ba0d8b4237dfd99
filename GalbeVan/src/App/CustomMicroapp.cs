/*
 * Keeps a set of named text values in the keyed entry store inherited from SettingsBase, with a
 * separate byte array held beside them. Each string property writes through SetEntry under a key
 * read from StringResources, wrapping the text in a LocalizedValue together with a second resource
 * string and a flag from ResourceReader, and reads back through GetEntry under the same key.
 * LocalizedValue is the record that carries those three parts.
 */
using System.Xml.Serialization;

namespace App
{
    public class LocalizedStrings : SettingsBase
    {
        /// <summary>
        /// Held in its own field and not written with SetEntry like the string properties; the
        /// getter and setter pass the same array reference in and out.
        /// </summary>
        private byte[] _microAppId;
        public LocalizedStrings()
        {
        }
        public byte[] MicroAppId
        {
            get => _microAppId;
            set => _microAppId = value;
        }
        /// <summary>
        /// The setter and getter use the same ReadString index for the key; if they differed, a
        /// value written here would be read back from another entry. The flag passed as Comparable
        /// is true only when ReadInt32 returns a nonzero value.
        /// </summary>
        public string Title
        {
            set => SetEntry(StringResources.ReadString(8849), new LocalizedValue(value, StringResources.ReadString(8864), ResourceReader.ReadInt32(7593) != 0));
            get => GetEntry(StringResources.ReadString(8849)).Value;
        }

        /// <summary>
        /// Each property reads its own ReadInt32 index for the flag, and these step by four from
        /// one property to the next here and continue in LocalizedStringsView.
        /// </summary>
        public string Subtitle
        {
            set => SetEntry(StringResources.ReadString(8901), new LocalizedValue(value, StringResources.ReadString(8926), ResourceReader.ReadInt32(7597) != 0));
            get => GetEntry(StringResources.ReadString(8901)).Value;
        }
        public string Heading
        {
            set => SetEntry(StringResources.ReadString(8963), new LocalizedValue(value, StringResources.ReadString(8978), ResourceReader.ReadInt32(7601) != 0));
            get => GetEntry(StringResources.ReadString(8963)).Value;
        }

        public string Footer
        {
            set => SetEntry(StringResources.ReadString(9015), new LocalizedValue(value, StringResources.ReadString(9040), ResourceReader.ReadInt32(7605) != 0));
            get => GetEntry(StringResources.ReadString(9015)).Value;
        }
        public string Tooltip
        {
            set => SetEntry(StringResources.ReadString(9077), new LocalizedValue(value, StringResources.ReadString(9096), ResourceReader.ReadInt32(7609) != 0));
            get => GetEntry(StringResources.ReadString(9077)).Value;
        }
        public string Message
        {
            set => SetEntry(StringResources.ReadString(9133), new LocalizedValue(value, StringResources.ReadString(9162), ResourceReader.ReadInt32(7613) != 0));
            get => GetEntry(StringResources.ReadString(9133)).Value;
        }
        public string Caption
        {
            set => SetEntry(StringResources.ReadString(8432), new LocalizedValue(value, StringResources.ReadString(8471), ResourceReader.ReadInt32(7617) != 0));
            get => GetEntry(StringResources.ReadString(8432)).Value;
        }
        public string Summary
        {
            set => SetEntry(StringResources.ReadString(9199), new LocalizedValue(value, StringResources.ReadString(9240), ResourceReader.ReadInt32(7621) != 0));
            get => GetEntry(StringResources.ReadString(9199)).Value;
        }
        public string Prompt
        {
            set => SetEntry(StringResources.ReadString(8591), new LocalizedValue(value, StringResources.ReadString(8600), ResourceReader.ReadInt32(7625) != 0));
            get => GetEntry(StringResources.ReadString(8591)).Value;
        }
        public string Hint
        {
            set => SetEntry(StringResources.ReadString(9277), new LocalizedValue(value, StringResources.ReadString(9286), ResourceReader.ReadInt32(7629) != 0));
            get => GetEntry(StringResources.ReadString(9277)).Value;
        }
        /// <summary>
        /// Note, Warning, ErrorText, SuccessText and Label all pass the same ReadString index as
        /// their second argument, so they share that language string, while each keeps its own key
        /// and flag index.
        /// </summary>
        public string Note
        {
            set => SetEntry(StringResources.ReadString(9323), new LocalizedValue(value, StringResources.ReadString(9330), ResourceReader.ReadInt32(7633) != 0));
            get => GetEntry(StringResources.ReadString(9323)).Value;
        }
        public string Warning
        {
            set => SetEntry(StringResources.ReadString(9373), new LocalizedValue(value, StringResources.ReadString(9330), ResourceReader.ReadInt32(7637) != 0));
            get => GetEntry(StringResources.ReadString(9373)).Value;
        }
        public string ErrorText
        {
            set => SetEntry(StringResources.ReadString(9380), new LocalizedValue(value, StringResources.ReadString(9330), ResourceReader.ReadInt32(7641) != 0));
            get => GetEntry(StringResources.ReadString(9380)).Value;
        }
        public string SuccessText
        {
            set => SetEntry(StringResources.ReadString(9387), new LocalizedValue(value, StringResources.ReadString(9330), ResourceReader.ReadInt32(7645) != 0));
            get => GetEntry(StringResources.ReadString(9387)).Value;
        }
        public string Label
        {
            set => SetEntry(StringResources.ReadString(9394), new LocalizedValue(value, StringResources.ReadString(9330), ResourceReader.ReadInt32(7649) != 0));
            get => GetEntry(StringResources.ReadString(9394)).Value;
        }
    }

    /// <summary>
    /// Carries one text value with its language string and Comparable flag; all three setters are
    /// private, so the values fixed by the constructor cannot be changed from outside.
    /// </summary>
    public class LocalizedValue
    {
        private string _value;
        private string _languageId;
        private bool _comparable;
        /// <summary>
        /// Assigns through the private property setters, which store straight into the backing
        /// fields; null strings are kept as given.
        /// </summary>
        public LocalizedValue(string value, string languageId, bool comparable)
        {
            Value = value;
            LanguageID = languageId;
            Comparable = comparable;
        }


        public string Value { private set => _value = value; get => _value; }

        public string LanguageID { private set => _languageId = value; get => _languageId; }

        public bool Comparable { private set => _comparable = value; get => _comparable; }
    }
}
