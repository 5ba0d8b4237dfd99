namespace Printing
{
        /// <summary>
        /// Used to describe columns
        /// </summary>
        public class ColumnHeader2
        {
            /// <summary>
            /// Stringistic representation of the information we store about this column
            /// </summary>
            private string columnHeaderText;

            /// <summary>
            /// the column header type should be one of the values defined in ColumnKind
            /// </summary>
            private PrintLayout.ColumnKind headerType;

            /// <summary>
            /// constructor
            /// </summary>
            /// <param name="text">column heading text</param>
            /// <param name="type">type of column</param>
            public ColumnHeader2(string text, PrintLayout.ColumnKind type)
            {
                // Goes through the properties so the constructor keeps any logic later added to
                // their setters.
                ColumnHeaderText = text;
                HeaderType = type;
            }

            public string ColumnHeaderText
            {
                get { return columnHeaderText; }
                set { columnHeaderText = value; }
            }

            /// <summary>
            /// Holds one of the values defined in PrintLayout.ColumnKind; nothing here checks that
            /// the value is a defined member.
            /// </summary>
            public PrintLayout.ColumnKind HeaderType
            {
                get { return headerType; }
                set { headerType = value; }
            }
        }
}
