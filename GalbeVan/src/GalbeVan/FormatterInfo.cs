/*
 * Holds a format value keyed by module, table and row; the key and value are fixed at construction
 * and exposed read-only. FormatterText and FormatterString add no members. Their only role is to
 * let SpecialDataTypeFormatManager keep the two kinds in separate typed lists. There, the first
 * entry added for a key wins, and lookups compare all three numbers.
 */
namespace GalbeVan
{
    public class FormatterInfo
    {
        private int m_module;
        private int m_table;
        private int m_row;
        /// <summary>
        /// The constructor overwrites this initializer, so Value holds whatever was passed in, null
        /// included.
        /// </summary>
        private string m_value = string.Empty;
        public FormatterInfo(int module, int table, int row, string value)
        {
            m_module = module;
            m_table = table;
            m_row = row;
            m_value = value;
        }

        /// <summary>
        /// Module of setting.
        /// </summary>
        public int Module
        {
            get
            {
                return m_module;
            }
        }

        /// <summary>
        /// Table of setting.
        /// </summary>
        public int Table
        {
            get
            {
                return m_table;
            }
        }

        /// <summary>
        /// Row of setting.
        /// </summary>
        public int Row
        {
            get
            {
                return m_row;
            }
        }

        /// <summary>
        /// Format string for a SDT value.
        /// </summary>
        public string Value
        {
            get
            {
                return m_value;
            }
        }
    }

    public class FormatterText : FormatterInfo
    {
        public FormatterText(int module, int table, int row, string value)
            : base(module, table, row, value)
        {

        }
    }

    public class FormatterString : FormatterInfo
    {
        public FormatterString(int module, int table, int row, string value)
            : base(module, table, row, value)
        {

        }
    }

}
