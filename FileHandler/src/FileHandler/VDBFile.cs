/*
 * Converts between a tab-separated text format holding several named tables and a DataSet. Reading
 * splits the text into lines and finds the header lines that carry the table delimiter. The
 * column-name line after each header, plus the data lines up to the next marker or the end of the
 * text, become one VDBTable. Writing walks the DataSet's tables and emits the same layout as UTF-8
 * bytes, turning line breaks inside cells into lone carriage returns so they survive the row split
 * on reading. FileContent is the shared state: the constructors set it and GetAsBinary reads it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Linq;
using System.IO;

namespace FileHandler
{
    public class VDBFile : VFile
    {
        #region Constants

        /// <summary>
        /// Holds a backslash followed by $TABLE; any line containing this text is taken as a table
        /// header.
        /// </summary>
        private const string DELIMITER = "\\$TABLE";
        /// <summary>
        /// Holds the tab character, which separates header fields, column names and cells.
        /// </summary>
        private const char SEMICOLON = '\t';
        private const char NEWLINE = '\n';
        /// <summary>
        /// Written in place of line breaks inside cells, so a cell never splits a row.
        /// </summary>
        private const char CARRIAGERETURN = '\r';

        #endregion

        #region Fields

        private string _fileName = string.Empty;

        #endregion

        #region Constructors

        /// <summary>
        /// Stores the given DataSet as it is; Name stays empty.
        /// </summary>
        public VDBFile(DataSet data)
        {
            FileContent = data;
        }

        /// <summary>
        /// Reads the bytes with an empty name, so Name and any error message carry no file name.
        /// </summary>
        public VDBFile(byte[] file)
            : this(new StreamReader(new MemoryStream(file)), string.Empty)
        {
        }

        public VDBFile(byte[] file, string name)
            : this(new StreamReader(new MemoryStream(file)), name)
        {
        }

        /// <summary>
        /// Parses the whole stream into FileContent and closes the reader. Any failure during
        /// reading or parsing is rethrown as a plain Exception whose message joins the file name
        /// and the original message.
        /// </summary>
        public VDBFile(StreamReader reader, string name)
        {
            try
            {
                _fileName = name;
                var array = StreamReaderToListString(reader);
                LoadStringListInto3DModel(array);
            }
            catch (Exception e)
            {
                throw new Exception("Specified in file: " + name + " - " + e.Message);
            }
        }

        #endregion

        #region Read In

        private IList<string> StreamReaderToListString(StreamReader content)
        {
            var listString = new List<string>();

            // A row ends at a line feed or a carriage return and line feed; a lone carriage return
            // is a line break inside a cell.
            var text = content.ReadToEnd().Replace("\r\n", NEWLINE.ToString());
            // Dropping one trailing line feed keeps the split from yielding an empty last row; for
            // example, "a\nb\n" gives ["a","b"].
            listString.AddRange((text.EndsWith(NEWLINE.ToString()) ? text.Remove(text.Length - 1) : text).Split(NEWLINE));

            content.Close();

            return listString;
        }

        private void LoadStringListInto3DModel(IList<string> array)
        {
            // Starts a fresh DataSet, then adds one table for each header line, in the order the
            // headers are found.
            FileContent = new DataSet();

            var tablePositions = GetTableLocations(array);

            foreach (var p in tablePositions)
            {
                var tableLine = array[p];
                // A header such as "\$TABLE\tOrders\t3" gives the name Orders and the attribute 3.
                // A header without a second tab makes Substring throw, and a non-integer last
                // field throws the message below.
                var indexDelimiter = tableLine.IndexOf(SEMICOLON);
                var tableDesciption = tableLine.Substring(indexDelimiter + 1);
                indexDelimiter = tableDesciption.IndexOf(SEMICOLON);
                var tableName = tableDesciption.Substring(0, indexDelimiter);
                var attribute = tableDesciption.Substring(indexDelimiter + 1);
                
                var attributeNumber = 0;
                if (!Int32.TryParse(attribute, out attributeNumber))
                {
                    throw new Exception("Table attribute has to be a number");
                }

                var dbGroup = new VDBTable(tableName, attributeNumber);

                // The line right after the header holds the column names; a header on the last
                // line makes this index throw.
                var columnNamePosition = array[p + 1];
                var columnNames = ParseTabDelimitedStringToList(columnNamePosition);
                // An empty column-name line leaves the table with no columns and no rows, and the
                // lines after it are not read as rows.
                if (columnNames.Count != 0)
                {
                    dbGroup.AddColumns(columnNames);

                    int l = p + 1;

                    // Reads data lines from p+2 until the end of the list or a line containing
                    // $TABLE, which starts the next table and is not added as a row.
                    do
                    {
                        l = l + 1;
                        if (l == array.Count)
                            break;

                        var cellValues = ParseTabDelimitedStringToList(array[l]);
                        if (!array[l].Contains("$TABLE"))
                        {
                            dbGroup.AddRowCells(cellValues);
                        }
                    } while (!array[l].Contains("$TABLE"));
                }

                FileContent.Tables.Add(dbGroup);
            } 
        }

        private List<int> GetTableLocations(IList<string> array)
        {
            var tablePosition = new List<int>();

            foreach (var value in array)
            {
                if (value.Contains(DELIMITER))
                {
                    tablePosition.Add(array.IndexOf(value));
                }
            }

            return tablePosition;
        }

        /// <summary>
        ///     Converts a tab delimited string into a list of strings.
        /// </summary>
        /// <param name="stringBuffer">the tab delimited string</param>
        /// <returns>a list of strings.</returns>
        private List<string> ParseTabDelimitedStringToList(string stringBuffer)
        {
            var parsedValues = new List<string>();
            var currentParsedValue = string.Empty;

            // For example, "a\t\tb" gives ["a","","b"], while "a\tb\t" gives ["a","b"] because a
            // trailing empty value is not added. An empty line gives no values at all.
            foreach (char c in stringBuffer)
            {
                switch (c)
                {
                    case SEMICOLON:
                        {
                            // Carriage returns inside a value become line feeds, which undoes the
                            // encoding done in GetAsBinary.
                            parsedValues.Add(currentParsedValue.Replace(CARRIAGERETURN, NEWLINE));
                            currentParsedValue = string.Empty;
                        }
                        break;

                    default:
                        {
                            currentParsedValue = currentParsedValue + c;                            
                        }
                        break;
                }
            }

            if (currentParsedValue.Length > 0)
            {
                parsedValues.Add(currentParsedValue.Replace(CARRIAGERETURN, NEWLINE));
            }

            return parsedValues;
        }

        private List<string> GetTableDelimiters()
        {
            var delimiters = new List<string>();
            foreach (DataTable table in FileContent.Tables)
            {
                delimiters.Add(table.TableName);
            }

            return delimiters;
        }

        #endregion

        #region WriteOut

        /// <summary>
        /// Serialises FileContent in the layout the constructors read and returns it as UTF-8
        /// bytes.
        /// </summary>
        public byte[] GetAsBinary()
        {
            var stringBuilder = new StringBuilder();
            foreach (DataTable table in FileContent.Tables)
            {
                // The attribute field is always written as 0, whatever number the table was read
                // with.
                stringBuilder.AppendLine(DELIMITER + SEMICOLON + table.TableName + SEMICOLON + "0");
                foreach (DataColumn column in table.Columns)
                {
                    stringBuilder.Append(column.ColumnName);

                    if (table.Columns.IndexOf(column) != table.Columns.Count - 1)
                    {
                        stringBuilder.Append(SEMICOLON);
                    }
                }

                // Environment.NewLine may be CRLF; reading turns CRLF back into a single row
                // break.
                stringBuilder.Append(Environment.NewLine);
                foreach (DataRow row in table.Rows)
                {
                    foreach (DataColumn column in row.Table.Columns)
                    {
                        // A cell "a\r\nb" is written as "a\rb" and read back as "a\nb", so line
                        // breaks inside cells never split rows.
                        stringBuilder.Append(row[column].ToString().Replace("\r\n", NEWLINE.ToString())
                                                     .Replace(NEWLINE, CARRIAGERETURN));

                        if (table.Columns.IndexOf(column) != table.Columns.Count - 1)
                        {
                            stringBuilder.Append(SEMICOLON);
                        }
                    }

                    // Every row ends with a newline except the last row of the last table. The
                    // output therefore has no trailing newline unless that table has no rows.
                    if (!FileContent.Tables[FileContent.Tables.Count - 1].Equals(table) ||
                        !table.Rows[table.Rows.Count - 1].Equals(row))
                    {
                        stringBuilder.Append(Environment.NewLine);
                    }
                }
            }

            return Encoding.UTF8.GetBytes(stringBuilder.ToString());
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set by the constructors and read by GetAsBinary; each parse replaces it entirely.
        /// </summary>
        public DataSet FileContent { get; private set; }

        /// <summary>
        /// The name of the file on the filesystem
        /// </summary>
        public string Name { get { return _fileName; } }

        #endregion
    }
}
