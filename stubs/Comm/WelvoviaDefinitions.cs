// Stand-in for the maker's communication framework: CommUtils.WelvoviaDefinitions, the fixed
// numbering of a drive's tables (text tables, downloadable parameter tables, format macros) and
// language names.
using System;

namespace CommUtils
{
    public static partial class WelvoviaDefinitions
    {
        public static bool IsTextTable(int tableID) { throw new NotImplementedException(); }
        public static bool IsDownloadableTable(int table, int module) { throw new NotImplementedException(); }
        public static void GetFormatHandlingMTR(ref int module, ref int table, ref int row, byte specialFormatNumber) { throw new NotImplementedException(); }

        /// <summary>Language of a language file name ("English", "english.xml").</summary>
        public static Language LanguageStringToEnum(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return Language.Unknown;
            }
            string plain = name.Trim();
            if (plain.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
            {
                plain = plain.Substring(0, plain.Length - 4);
            }
            Language language;
            if (Enum.TryParse(plain, true, out language) && Enum.IsDefined(typeof(Language), language))
            {
                return language;
            }
            return Language.Unknown;
        }
    }
}
