// Stand-in for the maker's communication framework: CommUtils.WelvoviaDefinitions, the fixed
// numbering of a drive's tables (text tables, downloadable parameter tables, format macros) and
// language names.
using System;

namespace CommUtils
{
    public static partial class WelvoviaDefinitions
    {
        /// <summary>Text tables (one per language) are tables 230 to 249.</summary>
        public const int FirstTextTable = 230;
        public const int LastTextTable = 249;

        /// <summary>Module and table of the format macros of special data types.</summary>
        public const int FormatMacroModule = 1;
        public const int FormatMacroTable = 250;

        public static bool IsTextTable(int tableID)
        {
            return tableID >= FirstTextTable && tableID <= LastTextTable;
        }

        /// <summary>Menu and parameter tables (1 to 199) of any module are loaded from the drive;
        /// text, index and macro tables are not.</summary>
        public static bool IsDownloadableTable(int table, int module)
        {
            return module >= 0 && table >= 1 && table < 200;
        }

        /// <summary>Address of the format macro of a special format number: its row in the macro table.</summary>
        public static void GetFormatHandlingMTR(ref int module, ref int table, ref int row, byte specialFormatNumber)
        {
            module = FormatMacroModule;
            table = FormatMacroTable;
            row = specialFormatNumber;
        }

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
