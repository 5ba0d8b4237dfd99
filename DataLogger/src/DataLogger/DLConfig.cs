/*
 * Converts data-logger configuration between a two-column DataTable of name/value rows and typed
 * fields. The table constructor walks the rows and uses the Define cell to pick one field to fill,
 * turning text codes into enums through the private string-to-enum helpers. GetAsDataTable goes
 * the other way with the matching enum-to-string helpers, so a table it produces can be fed back
 * to the constructor. Both directions wrap any failure in an ArgumentException that carries the
 * original message. Fields the table does not name keep their default values.
 */
using System;
using System.Data;

namespace DataLogger
{
    public class DLConfig
    {
        /// <summary>
        /// Column names shared by the reader and the writer; a table passed to the constructor must
        /// use exactly these names, or the row indexer throws and parsing fails.
        /// </summary>
        private const string m_defineColumnName = "Define";
        private const string m_valueColumnName = "Value";

        /// <summary>
        /// Keys in the Define column; each selects one field, and matching is exact and
        /// case-sensitive because they are used as switch labels.
        /// </summary>
        private const string m_sampleRateName = "SampleRate";
        private const string m_operatorName = "Operator";
        private const string m_triggerPositionName = "TriggerPosition";
        private const string m_modeName = "Mode";
        private const string m_overWriteName = "OverWrite";
        private const string m_diskName = "Disk";

        public ushort SampleRate;
        public OperatorType Operator;
        public byte TriggerPosition;
        public TriggerMode Mode;
        public OverWriteType OverWrite;
        public MemoryType Disk;

        /// <summary>
        /// Gives the operator as its symbol text, e.g. GreaterOrEqual reads as "&gt;=", and throws
        /// ArgumentException for an enum value outside the mapped ones.
        /// </summary>
        public string OperatorStr { get { return OperatorEnumToString(Operator); } }

        /// <summary>
        /// Rows are applied in table order, so a repeated key keeps the last row's value, and rows
        /// with an unknown key are skipped without error. Any failure is rethrown as
        /// ArgumentException with a prefixed message and without the original exception object
        /// attached. Examples are a Value of "70000" for SampleRate, which overflows ushort, or
        /// "Max" for Mode.
        /// </summary>
        public DLConfig(DataTable configTable)
        {

            try
            {
                foreach (DataRow row in configTable.Rows)
                {
                    switch (row[m_defineColumnName].ToString())
                    {
                        case m_sampleRateName:
                            // Convert accepts the cell's text or numeric content; an out-of-range
                            // number throws OverflowException, which the catch below wraps.
                            SampleRate = Convert.ToUInt16(row[m_valueColumnName]);
                            break;
                        case m_operatorName:
                            Operator = OperatorStringToEnum(row[m_valueColumnName].ToString());
                            break;
                        case m_triggerPositionName:
                            TriggerPosition = Convert.ToByte(row[m_valueColumnName]);
                            break;
                        case m_modeName:
                            Mode = ModeStringToEnum(row[m_valueColumnName].ToString());
                            break;
                        case m_overWriteName:
                            OverWrite = OverWriteStringToEnum(row[m_valueColumnName].ToString());
                            break;
                        case m_diskName:
                            Disk = DiskStringToEnum(row[m_valueColumnName].ToString());
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                throw new ArgumentException("Failed to parse config table. " + e.Message);
            }
        }
        /// <summary>
        /// Leaves every field at its default, for callers that set the fields directly before
        /// calling GetAsDataTable.
        /// </summary>
        public DLConfig()
        {
        }

        /// <summary>
        /// Builds six rows in a fixed order: SampleRate, Operator, TriggerPosition, Mode,
        /// OverWrite, Disk. The columns are created without a type, so DataColumn stores strings
        /// and numbers are kept as text. For example, SampleRate 500 becomes "500", which the
        /// constructor's Convert calls read back.
        /// </summary>
        public DataTable GetAsDataTable()
        {
            try
            {
                DataTable configTable = new DataTable();
                configTable.Columns.Add(new DataColumn(m_defineColumnName));
                configTable.Columns.Add(new DataColumn(m_valueColumnName));

                DataRow configRow = configTable.NewRow();
                configRow[m_defineColumnName] = m_sampleRateName;
                configRow[m_valueColumnName] = SampleRate;
                configTable.Rows.Add(configRow);

                configRow = configTable.NewRow();
                configRow[m_defineColumnName] = m_operatorName;
                // Enum fields are written with the same text codes the constructor accepts, which
                // keeps the table round-trippable; an unmapped enum value throws and surfaces as
                // "Failed to create config table."
                configRow[m_valueColumnName] = OperatorEnumToString(Operator);
                configTable.Rows.Add(configRow);

                configRow = configTable.NewRow();
                configRow[m_defineColumnName] = m_triggerPositionName;
                configRow[m_valueColumnName] = TriggerPosition;
                configTable.Rows.Add(configRow);

                configRow = configTable.NewRow();
                configRow[m_defineColumnName] = m_modeName;
                configRow[m_valueColumnName] = ModeEnumToString(Mode);
                configTable.Rows.Add(configRow);

                configRow = configTable.NewRow();
                configRow[m_defineColumnName] = m_overWriteName;
                configRow[m_valueColumnName] = OverWriteEnumToString(OverWrite);
                configTable.Rows.Add(configRow);

                configRow = configTable.NewRow();
                configRow[m_defineColumnName] = m_diskName;
                configRow[m_valueColumnName] = DiskEnumToString(Disk);
                configTable.Rows.Add(configRow);

                return configTable;
            }
            catch (Exception e)
            {
                throw new ArgumentException("Failed to create config table. " + e.Message);
            }
        }

        #region Conversions

        /// <summary>
        /// Each string-to-enum helper matches exact text only, e.g. "Ram" maps to RAM but "RAM" or
        /// "ram" throws ArgumentException. Its enum-to-string partner returns the same text, so
        /// each pair inverts the other.
        /// </summary>
        private MemoryType DiskStringToEnum(string str)
        {
            switch (str)
            {
                case "Flash": return MemoryType.Flash;
                case "Ram": return MemoryType.RAM;
            }
            throw new ArgumentException("Invalid disk mode: " + str);
        }

        private string DiskEnumToString(MemoryType enumerator)
        {
            switch (enumerator)
            {
                case MemoryType.Flash: return "Flash";
                case MemoryType.RAM: return "Ram";
                default: throw new ArgumentException("Invalid disk mode: " + enumerator.ToString());
            }
        }

        private OverWriteType OverWriteStringToEnum(string str)
        {
            switch (str)
            {
                case "Yes": return OverWriteType.Yes;
                case "No": return OverWriteType.No;
            } throw new ArgumentException("Invalid overwrite mode: " + str);
        }

        private string OverWriteEnumToString(OverWriteType enumerator)
        {
            switch (enumerator)
            {
                case OverWriteType.Yes: return "Yes";
                case OverWriteType.No: return "No";
                default: throw new ArgumentException("Invalid overwrite mode: " + enumerator);
            }
        }

        private TriggerMode ModeStringToEnum(string str)
        {
            switch (str)
            {
                case "Single": return TriggerMode.Single;
                case "Auto": return TriggerMode.Auto;
            }
            throw new ArgumentException("Invalid trigger mode: " + str);
        }

        private string ModeEnumToString(TriggerMode enumerator)
        {
            switch (enumerator)
            {
                case TriggerMode.Single: return "Single";
                case TriggerMode.Auto: return "Auto";
                default: throw new ArgumentException("Invalid trigger mode: " + enumerator.ToString());
            }
        }

        /// <summary>
        /// Each of the ten symbols maps to its own OperatorType member, e.g. "^=" gives Rising and
        /// "v=" gives Falling. Any other text, including text with surrounding spaces, throws.
        /// </summary>
        private OperatorType OperatorStringToEnum(string str)
        {
            switch (str)
            {
                case ">=": return OperatorType.GreaterOrEqual;
                case ">": return OperatorType.GreaterThan;
                case "<=": return OperatorType.LessOrEqual;
                case "<": return OperatorType.LessThan;
                case "==": return OperatorType.Equal;
                case "!=": return OperatorType.Different;
                case "^=": return OperatorType.Rising;
                case "v=": return OperatorType.Falling;
                case ">x>": return OperatorType.LessThanOneAndGreaterThanTwo;
                case "<x<": return OperatorType.GreaterThanOneOrLessThanTwo;

            } throw new ArgumentException("Invalid operator mode: " + str);
        }

        private string OperatorEnumToString(OperatorType enumerator)
        {
            switch (enumerator)
            {
                case OperatorType.GreaterOrEqual: return ">=";
                case OperatorType.GreaterThan: return ">";
                case OperatorType.LessOrEqual: return "<=";
                case OperatorType.LessThan: return "<";
                case OperatorType.Equal: return "==";
                case OperatorType.Different: return "!=";
                case OperatorType.Rising: return "^=";
                case OperatorType.Falling: return "v=";
                case OperatorType.LessThanOneAndGreaterThanTwo: return ">x>";
                case OperatorType.GreaterThanOneOrLessThanTwo: return "<x<";
                default: throw new ArgumentException("Invalid operator mode: " + enumerator.ToString());
            }
        }


        #endregion


    }
}
