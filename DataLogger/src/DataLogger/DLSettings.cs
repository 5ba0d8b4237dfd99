/*
 * Holds one data logger setup: the signals to log, an ordered list of trigger conditions and a
 * config, and converts it to and from a VDB file through a DataSet with three named tables.
 * Triggers are checked by position (a variable or a fault, then compare values, then an optional
 * fault). The compare constants are found by scanning for the Constant category, not by index, and
 * are turned into a readable expression. Helpers rescale those constants by 10000 to and from
 * whole numbers. DLSignal and DLTrigger keep source tags and markers inside the Comment string,
 * and StatusSignalValue decodes logged bytes into doubles.
 */
using System;
using System.Collections.Generic;
using FileHandler;
using System.Data;

namespace DataLogger
{
    public class DLSettings
    {
        /// <summary>
        /// The setter stores the given list itself. ParseSettingsFromVDB appends to this list, so
        /// it is empty only because parsing runs from the constructor.
        /// </summary>
        private List<DLSignal>  m_signals = new List<DLSignal>();
        public List<DLSignal> Signals
        {
            get { return m_signals; }
            set { m_signals = value; }
        }

        /// <summary>
        /// Order is meaningful: ValidateTriggerConditions judges slots 0 to 3 by index, and
        /// GetTriggerAsString takes the compared variable from slot 0.
        /// </summary>
        private List<DLTrigger> m_triggers = new List<DLTrigger>();
        public List<DLTrigger> Triggers
        {
            get { return m_triggers; }
            set { m_triggers = value; }
        }

        /// <summary>
        /// Supplies Operator and OperatorStr to validation and string building. Parsing replaces it
        /// with a new DLConfig built from the config table.
        /// </summary>
        private DLConfig m_config = new DLConfig();
        public DLConfig Config
        {
            get { return m_config; }
            set { m_config = value; }
        }

        #region Table and column names for finding properties from db
        /// <summary>
        /// GetAsDataSet writes these table names and ParseSettingsFromVDB reads them, so both sides
        /// must keep the same names for a file to load back.
        /// </summary>
        private const string m_signalTableName      = "DL_SIGNALS";
        private const string m_triggersTableName    = "DL_TRIGGERS";
        private const string m_configTableName      = "DL_CONFIG";

        /// <summary>
        /// The signal and trigger tables share these column names.
        /// </summary>
        private const string m_signalColumnName     = "Signal";
        private const string m_signalTypeColumnName = "SignalType";
        private const string m_categoryColumnName   = "Category";
        private const string m_commentColumnName    = "Comment";
        #endregion

        //Constructors
        public DLSettings()
        {
        }

        /// <summary>
        /// Parsing runs in the constructor, so a bad file surfaces here as the ArgumentException
        /// thrown by ParseSettingsFromVDB.
        /// </summary>
        public DLSettings(VDBFile file)
        {
            ParseSettingsFromVDB(file);
        }

        /// <summary>
        /// The bytes are decoded by VDBFile and then parsed through the VDBFile constructor.
        /// </summary>
        public DLSettings(byte[] file)
            : this(new VDBFile(file))
        {
        }

        //Public methods
        public VDBFile GetAsVDB()
        {
            // Builds a new DataSet on each call, so the returned file reflects the lists only as
            // they were at the time of the call.
            return new VDBFile(GetAsDataSet());
        }

        public byte[] GetAsBinary()
        {
            // Uses the same DataSet as GetAsVDB and returns it in serialized form.
            return new VDBFile(GetAsDataSet()).GetAsBinary();
        }

        /// <summary>
        /// Returns the first trigger, in list order, whose category is one of the variable kinds
        /// (VariableName, MTR, ID or RAM). Constants, faults, bit masks and NotUsed entries are
        /// skipped, and null comes back when no such trigger exists or the list is empty.
        /// </summary>
        public DLTrigger TriggerVariable
        {
            get
            {
                foreach (DLTrigger trig in Triggers)
                {
                    switch (trig.ActualCategory)
                    {
                        case SignalCategoryType.VariableName:
                        case SignalCategoryType.MTR:
                        case SignalCategoryType.ID:
                        case SignalCategoryType.RAM:
                            return trig;
                        default:
                            break;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Checks triggers by slot. Slot 0 is a variable or a fault, slot 1 a Constant or BitMask,
        /// slot 2 a Constant, BitMask or FaultID, and slot 3 a FaultID. For example, [VariableName,
        /// Constant] with a non-range operator passes, while [VariableName, BitMask, Constant] with
        /// a range operator fails, because range operators need two constants. Entries past slot 3
        /// are not inspected.
        /// </summary>
        public DLFacadeReturn ValidateTriggerConditions()
        {
            if(m_triggers == null || m_triggers.Count == 0)
                return new DLFacadeReturn(false, new ArgumentException("No triggers defined!"));

            // Variable kinds match no case and fall through to the compare-value checks. A FaultID
            // in slot 0 passes at once, whatever follows it.
            switch (m_triggers[0].ActualCategory)
            {
                case SignalCategoryType.Constant:
                case SignalCategoryType.BitMask:
                case SignalCategoryType.NotUsed:
                    return new DLFacadeReturn(false, new ArgumentException("Invalid 1st trigger category!"));
                case SignalCategoryType.FaultID:
                    return new DLFacadeReturn(true);
            }

            if (m_triggers.Count == 1)
                return new DLFacadeReturn(false, new ArgumentException("No compare value defined"));
            if (m_triggers[1].ActualCategory != SignalCategoryType.BitMask && m_triggers[1].ActualCategory != SignalCategoryType.Constant)
                return new DLFacadeReturn(false, new ArgumentException("Invalid first compare value."));

            // With only one compare value, the two range operators have no second bound, so they
            // are rejected.
            if (m_triggers.Count == 2)
            {
                if(Config.Operator == OperatorType.GreaterThanOneOrLessThanTwo || Config.Operator == OperatorType.LessThanOneAndGreaterThanTwo)
                    return new DLFacadeReturn(false, new ArgumentException("Invalid operator defined!"));
                return new DLFacadeReturn(true);
            }

            // Slot 2 may also hold a fault, which leaves only one constant compare value.
            if (m_triggers[2].ActualCategory != SignalCategoryType.BitMask && m_triggers[2].ActualCategory != SignalCategoryType.Constant && m_triggers[2].ActualCategory != SignalCategoryType.FaultID)
                return new DLFacadeReturn(false, new ArgumentException("Invalid second compare value."));

            if (m_triggers[1].ActualCategory == SignalCategoryType.BitMask && m_triggers[2].ActualCategory == SignalCategoryType.BitMask)
                return new DLFacadeReturn(false, new ArgumentException("Two bit masks defined"));

            // The range operators compare against two constants, so anything other than a constant
            // in either compare slot leaves one bound undefined.
            if ((Config.Operator == OperatorType.GreaterThanOneOrLessThanTwo ||
                 Config.Operator == OperatorType.LessThanOneAndGreaterThanTwo) &&
                 (m_triggers[1].ActualCategory != SignalCategoryType.Constant ||
                  m_triggers[2].ActualCategory != SignalCategoryType.Constant))
                return new DLFacadeReturn(false, new ArgumentException("Invalid operator defined!"));
            
            // Three entries that got this far form a complete condition.
            if (m_triggers.Count == 3)
                return new DLFacadeReturn(true);

            if (m_triggers[3].ActualCategory != SignalCategoryType.FaultID)
                return new DLFacadeReturn(false, new ArgumentException("Invalid 4th trigger condition category. Only fault allowed."));

            return new DLFacadeReturn(true);
        }

        /// <summary>
        /// Returns an empty string when validation fails. The compare values come from a category
        /// scan, so in [Var X, BitMask M, Constant 5, FaultID 12] with OperatorStr "==", the result
        /// is "X &amp; M == 5 || Fault ID == 12", where X is the DCTName of slot 0.
        /// </summary>
        public string GetTriggerAsString()
        {
            string strTrigger = string.Empty;

            if (ValidateTriggerConditions().OperationSuccessful)
            {
                string trigger      = m_triggers[0].DCTName;
                string compare1     = GetTriggerFirstCompare();
                string compare2     = GetTriggerSecondCompare();
                // Built even when no fault exists. It is appended only when GetTriggerFault finds
                // one, or returned alone when slot 0 is the fault.
                string triggerFault = "Fault ID == " + GetTriggerFault();
                string bitmask      = GetTriggerBitMask();

                //Check if condition 1 is Fault = someting
                if (m_triggers[0].ActualCategory == SignalCategoryType.FaultID)
                {
                    return triggerFault;
                }
                else
                {
                    if (Config.Operator == OperatorType.GreaterThanOneOrLessThanTwo)
                    {
                        // For constants 1 and 9 on variable X this gives "1 < X || X < 9".
                        strTrigger = compare1 + " < " + trigger + " || " + trigger + " < " + compare2;
                        if (GetTriggerFault() != string.Empty)
                            strTrigger += " || " + triggerFault;
                    }
                    else if (Config.Operator == OperatorType.LessThanOneAndGreaterThanTwo)
                    {
                        // OperatorStr is expected to hold an "x" where the variable goes. For
                        // example, "<x<" with constants 1 and 9 and variable X becomes "1 < X <
                        // 9".
                        strTrigger = compare1 + " " + Config.OperatorStr.Replace("x", " " + trigger + " ") + " " + compare2;
                        if (GetTriggerFault() != string.Empty)
                            strTrigger += " || " + triggerFault;
                    }
                    else
                    {
                        // Non-range operators use only the first constant. A bit mask, when
                        // present, is applied to the variable before the comparison.
                        if (bitmask != string.Empty)
                            strTrigger = trigger + " & " + bitmask + " " + Config.OperatorStr + " " + compare1;
                        else
                            strTrigger = trigger + " " + Config.OperatorStr + " " + compare1;

                        if (GetTriggerFault() != string.Empty)
                            strTrigger += " || " + triggerFault;
                    }
                }
            }

            return strTrigger;
        }

        /// <summary>
        /// Only tells whether each non-empty constant converts to the IEC dataType. The converted
        /// bytes are discarded, and any exception from the converter counts as false. With no
        /// constants at all the result is true.
        /// </summary>
        public bool ValidateTriggerConstants(int dataType)
        {
            CommUtils.IECTypeConverter converter = new CommUtils.IECTypeConverter();

            string compare1 = GetTriggerFirstCompare();
            string compare2 = GetTriggerSecondCompare();

            byte[] value = null;

            try
            {
                if (compare1 != string.Empty && !converter.ConvertToType(compare1, dataType, ref value))
                    return false;

                if (compare2 != string.Empty && !converter.ConvertToType(compare2, dataType, ref value))
                    return false;
            }
            catch (Exception) { return false; }
            
            return true;
        }

        /// <summary>
        /// Multiplies each constant that parses as a double by 10000, rounds it with "F0" and
        /// writes it back into its trigger, so "2.25" becomes "22500". The out pairs let a caller
        /// show the change. Empty or unparseable constants keep After equal to Before and leave the
        /// trigger untouched.
        /// </summary>
        public void ConvertConstantsToREAL4(out string firstBefore, out string firstAfter, out string secondBefore, out string secondAfter)
        {
            firstBefore = firstAfter = GetTriggerFirstCompare();
            secondBefore = secondAfter = GetTriggerSecondCompare();

            double value = 0;
            try
            {
                if (firstBefore != string.Empty && Double.TryParse(firstBefore, out value))//If not empty and a valid double remove any decimals
                {
                    // The factor of 10000 keeps four decimal digits of the entered value inside a
                    // whole number.
                    value *= 10000;

                    firstAfter = value.ToString("F0");

                    SetTriggerFirstCompare(firstAfter);
                }

                if (secondBefore != string.Empty && Double.TryParse(secondBefore, out value))//If not empty and a valid double remove any decimals
                {
                    value *= 10000;

                    secondAfter = value.ToString("F0");

                    SetTriggerSecondCompare(secondAfter);
                }
            }
            catch (Exception) { /*Do nothing*/ }
        }

        /// <summary>
        /// Like ConvertConstantsToREAL4 but without scaling, so "3.7" is rounded by "F0" to "4" and
        /// written back.
        /// </summary>
        public void RemoveConstantDesimals(out string firstBefore, out string firstAfter, out string secondBefore, out string secondAfter)
        {
            firstBefore = firstAfter = GetTriggerFirstCompare();
            secondBefore = secondAfter = GetTriggerSecondCompare();

            double value = 0;
            try
            {
                if (firstBefore != string.Empty && Double.TryParse(firstBefore, out value))//If not empty and a valid double remove any decimals
                {
                    firstAfter = value.ToString("F0");

                    SetTriggerFirstCompare(firstAfter);
                }

                if (secondBefore != string.Empty && Double.TryParse(secondBefore, out value))//If not empty and a valid double remove any decimals
                {
                    secondAfter = value.ToString("F0");

                    SetTriggerSecondCompare(secondAfter);
                }
            }
            catch (Exception) { /*Do nothing*/ }
        }

        /// <summary>
        /// The inverse of ConvertConstantsToREAL4: "22500" becomes "2.25". Each call divides again,
        /// so calling it twice on the same settings scales the constants down twice.
        /// </summary>
        public void ConvertConstantsFromREAL4()
        {
            string compare1 = GetTriggerFirstCompare();
            string compare2 = GetTriggerSecondCompare();

            double value = 0;
            try
            {
                if (compare1 != string.Empty && Double.TryParse(compare1, out value))
                {
                    value /= 10000;

                    compare1 = value.ToString();

                    SetTriggerFirstCompare(compare1);
                }
                if (compare2 != string.Empty && Double.TryParse(compare2, out value))
                {
                    value /= 10000;

                    compare2 = value.ToString();

                    SetTriggerSecondCompare(compare2);
                }
            }
            catch (Exception) { /*Do nothing*/ }
        }

        #region Private methods
        /// <summary>
        /// Returns the Signal text of the first BitMask trigger in list order, or an empty string
        /// when there is none.
        /// </summary>
        private string GetTriggerBitMask()
        {
            foreach (DLTrigger trig in m_triggers)
            {
                if (trig.ActualCategory == SignalCategoryType.BitMask)
                    return trig.Signal;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the Signal text of the first FaultID trigger in list order, or an empty string
        /// when there is none.
        /// </summary>
        private string GetTriggerFault()
        {
            foreach (DLTrigger trig in m_triggers)
            {
                if (trig.ActualCategory == SignalCategoryType.FaultID)
                    return trig.Signal;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the first Constant in list order, whatever its slot. In [Var, BitMask,
        /// Constant], that is the entry in slot 2.
        /// </summary>
        private string GetTriggerFirstCompare()
        {
            foreach (DLTrigger trig in m_triggers)
            {
                if (trig.ActualCategory == SignalCategoryType.Constant)
                    return trig.Signal;
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses the same scan as GetTriggerFirstCompare, so a write lands on the trigger that was
        /// read. It does nothing when there is no Constant.
        /// </summary>
        private void SetTriggerFirstCompare(string value)
        {
            foreach (DLTrigger trig in m_triggers)
            {
                if (trig.ActualCategory == SignalCategoryType.Constant)
                {
                    trig.Signal = value;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the second Constant in list order, or an empty string when fewer than two exist.
        /// </summary>
        private string GetTriggerSecondCompare()
        {
            bool foundFirst = false;

            foreach (DLTrigger trig in m_triggers)
            {
                if (trig.ActualCategory == SignalCategoryType.Constant)
                {
                    if(foundFirst)
                        return trig.Signal;
                    foundFirst = true;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// The loop does not stop at the match, so every Constant after the first receives the
        /// value.
        /// </summary>
        private void SetTriggerSecondCompare(string value)
        {
            bool foundFirst = false;

            foreach (DLTrigger trig in m_triggers)
            {
                if (trig.ActualCategory == SignalCategoryType.Constant)
                {
                    if (foundFirst)
                        trig.Signal = value;
                    else
                        foundFirst = true;
                }
            }
        }
        #endregion

        #region Data fetchers
        /// <summary>
        /// Appends one DLSignal per signal row and one DLTrigger per trigger row, then builds the
        /// config from its own table. A missing table, an unreadable cell or a category outside 0
        /// to 255 (Convert.ToByte overflows) ends the parse. The error is rethrown as an
        /// ArgumentException carrying the original message, and rows added before the failure stay
        /// in the lists.
        /// </summary>
        private void ParseSettingsFromVDB(VDBFile file)
        {
            try
            {
                int type = 0;

                DLSignal signal;
                foreach (DataRow row in file.FileContent.Tables[m_signalTableName].Rows)
                {
                    // SignalType is optional. When the column is absent or the cell holds no
                    // integer (for example the empty cell GetAsDataSet leaves for 0), the
                    // constructor without a type is used and SignalType stays 0.
                    if (row.Table.Columns.Contains(m_signalTypeColumnName) && int.TryParse(row[m_signalTypeColumnName].ToString(), out type))
                        signal = new DLSignal(row[m_signalColumnName].ToString(), Convert.ToByte(row[m_categoryColumnName]), type, row[m_commentColumnName].ToString());
                    else
                        signal = new DLSignal(row[m_signalColumnName].ToString(), Convert.ToByte(row[m_categoryColumnName]), row[m_commentColumnName].ToString());

                    m_signals.Add(signal);
                }

                DLTrigger trigger;
                foreach (DataRow row in file.FileContent.Tables[m_triggersTableName].Rows)
                {
                    if (row.Table.Columns.Contains(m_signalTypeColumnName) && int.TryParse(row[m_signalTypeColumnName].ToString(), out type))
                        trigger = new DLTrigger(row[m_signalColumnName].ToString(), Convert.ToByte(row[m_categoryColumnName]), type, row[m_commentColumnName].ToString());
                    else
                        trigger = new DLTrigger(row[m_signalColumnName].ToString(), Convert.ToByte(row[m_categoryColumnName]), row[m_commentColumnName].ToString());

                    m_triggers.Add(trigger);
                }

                // DLConfig reads its own table.
                m_config = new DLConfig(file.FileContent.Tables[m_configTableName]);
            }
            catch (Exception exc)
            {
                throw new ArgumentException("Failed to parse settings from VDB-file. " + exc.Message);
            }
        }
        #endregion

        /// <summary>
        /// Columns added by name only are string columns, so the category byte is stored as text
        /// and read back with Convert.ToByte. This layout matches what ParseSettingsFromVDB
        /// expects, table for table.
        /// </summary>
        public DataSet GetAsDataSet()
        {
            DataSet retVal = new DataSet();

            //Create signals table and rows
            DataTable signals   = new DataTable(m_signalTableName);
            signals.Columns.Add(m_signalColumnName);
            signals.Columns.Add(m_categoryColumnName);
            signals.Columns.Add(m_signalTypeColumnName);   
            signals.Columns.Add(m_commentColumnName);

            DataRow row;
            foreach (DLSignal signal in m_signals)
            {
                row = signals.NewRow();
                row[m_signalColumnName]         = signal.Signal;
                row[m_categoryColumnName]       = (byte)signal.ActualCategory;
                // A SignalType of 0 leaves the cell unset. The reader then fails to parse it and
                // gets 0 again, so the value survives a round trip.
                if(signal.SignalType != 0)
                    row[m_signalTypeColumnName] = signal.SignalType;
                row[m_commentColumnName]        = signal.Comment;
                
                signals.Rows.Add(row);
            }

            retVal.Tables.Add(signals);

            //Create triggers table and rows
            DataTable triggers  = new DataTable(m_triggersTableName);
            triggers.Columns.Add(m_signalColumnName);
            triggers.Columns.Add(m_categoryColumnName);
            triggers.Columns.Add(m_signalTypeColumnName);
            triggers.Columns.Add(m_commentColumnName);

            foreach (DLTrigger trigger in m_triggers)
            {
                row = triggers.NewRow();
                row[m_signalColumnName]     = trigger.Signal;
                row[m_categoryColumnName]   = (byte)trigger.ActualCategory;
                // Same rule as for signals: a type of 0 is not written.
                if (trigger.SignalType != 0)
                    row[m_signalTypeColumnName] = trigger.SignalType;
                row[m_commentColumnName]    = trigger.Comment;

                triggers.Rows.Add(row);
            }

            retVal.Tables.Add(triggers);

            //Add config table
            DataTable config = m_config.GetAsDataTable();
            // DLConfig's table is renamed so that ParseSettingsFromVDB can find it by
            // m_configTableName.
            config.TableName = m_configTableName;
            retVal.Tables.Add(config);

            return retVal;
        }
    }

    /// <summary>
    /// One logged or trigger item. Signal is the raw item text, Category holds the raw byte of a
    /// SignalCategoryType, and Comment carries ":"-separated source text plus an optional "/"
    /// marker.
    /// </summary>
    public class DLSignal
    {
        public string Signal { get; set; }
        
        /// <summary>
        /// When Comment contains ":" and its second field differs from Signal, that field is shown
        /// with Signal in brackets. For example, Comment "DCT:Speed" with Signal "S1" gives "Speed
        /// (S1)". A ":" in Comment guarantees the split yields at least two fields.
        /// </summary>
        public string DCTName
        {
            get
            {
                string retVal = Signal;

                if (!string.IsNullOrEmpty(Comment) && Comment.Contains(":"))
                {
                    if(Comment.Equals(BITMASKTEXT) ||
                       Comment.Equals(OPERANDTEXT))
                        return Signal;

                    string[] comment = Comment.Split(':');
                    if(!comment[1].Equals(Signal))
                        retVal = comment[1] + " (" + Signal + ")";
                }

                return retVal;
            }
        }

        /// <summary>
        /// Both markers start with "/", and SetTriggerType relies on that to notice a marker
        /// already present in Comment.
        /// </summary>
        protected static string BITMASKTEXT = "/Bitmask"; //Sert bitmask
        protected static string OPERANDTEXT = "/Operand"; //Operand

        /// <summary>
        /// The From properties below test these tags as substrings of Comment.
        /// </summary>
        public static string APPTEXT = "ApplicationVariable";
        public static string FWTEXT  = "FirmwareVariable";
        public static string GLBTEXT = "GlobalVariable";
        public static string MENUTEXT= "MenuVariable";
        public static string DCTTEXT = "DCT";

        /// <summary>
        /// A substring match, so the tag counts wherever it appears in Comment.
        /// </summary>
        public bool FromMenu
        {
            get { return this.Comment.Contains(MENUTEXT); }
        }

        public bool FromGlobalVariables
        {
            get { return this.Comment.Contains(GLBTEXT); }
        }

        public bool FromApplicationVariables
        {
            get { return this.Comment.Contains(APPTEXT); }
        }

        public bool FromFirmwareVariables
        {
            get { return this.Comment.Contains(FWTEXT); }
        }

        /// <summary>
        /// A signal picked from DCT's own item list carries the "DCT" source in Comment.
        /// </summary>
        public bool FromDCT
        {
            get { return this.Comment.Contains(DCTTEXT); }
        }

        /// <summary>
        /// The raw byte is kept and only cast when read through ActualCategory. A byte outside the
        /// enum's values stays as it is.
        /// </summary>
        public byte Category { private get; set; }

        
        public SignalCategoryType ActualCategory
        {
            get { return (SignalCategoryType)this.Category; }
        }

        /// <summary>
        /// 0 means no type. GetAsDataSet omits it, and ParseSettingsFromVDB restores 0 when the
        /// cell is empty.
        /// </summary>
        public int SignalType { get; set; }
        public string Comment { get; set; }
        
        public DLSignal(string signal, SignalCategoryType category, string comment) : this (signal, (byte)category, comment){
        }

        public DLSignal(string signal, SignalCategoryType category, int signalType, string comment) : this(signal, (byte)category, signalType, comment){
        }

        /// <summary>
        /// Sets Signal, Category and Comment through the three-argument constructor, then adds the
        /// type.
        /// </summary>
        public DLSignal(string signal, byte category, int signalType, string comment) : this(signal, category, comment)
        {
            SignalType  = signalType;
        }

        public DLSignal(string signal, byte category, string comment){
            Signal = signal;
            Category = category;
            Comment = comment;
        }
    }
    /// <summary>
    /// A DLSignal used as a trigger condition, adding the bit mask and operand markers that live at
    /// the end of Comment.
    /// </summary>
    public class DLTrigger : DLSignal{
        /// <summary>
        /// Builds a new trigger from the signal's Signal, category, SignalType and Comment.
        /// </summary>
        public DLTrigger(DLSignal signal) : base(signal.Signal, signal.ActualCategory, signal.SignalType, signal.Comment) { }
        public DLTrigger(string signal, byte category, string comment) : base(signal, category, comment) { }
        public DLTrigger(string signal, SignalCategoryType category, string comment) : base(signal, category, comment) { }
        public DLTrigger(string signal, byte category, int signalType, string comment) : base(signal, category, signalType, comment) { }
        public DLTrigger(string signal, SignalCategoryType category, int signalType, string comment) : base(signal, category, signalType, comment) { }

        public bool FromBitmask
        {
            get { return GetTriggerType(BITMASKTEXT); }
            set { SetTriggerType(BITMASKTEXT, value); }
        }

        public bool FromOperand
        {
            get { return GetTriggerType(OPERANDTEXT); }
            set { SetTriggerType(OPERANDTEXT, value); }
        }

        /// <summary>
        /// Treats Comment as ":"-separated with the marker as the last field, so only one marker is
        /// held at a time. Setting FromBitmask on "DCT:Speed:/Operand" gives "DCT:Speed:/Bitmask".
        /// Clearing it removes the field and gives "DCT:Speed". On "DCT:Speed" with no "/" it
        /// appends ":/Bitmask", and on an empty Comment it becomes "/Bitmask".
        /// </summary>
        private void SetTriggerType(string type, bool value)
        {
            if (!string.IsNullOrEmpty(this.Comment))
            {
                // Any "/" is taken to mean a marker already occupies the last field, which is then
                // replaced or removed.
                if (this.Comment.Contains("/"))
                {
                    string[] split = this.Comment.Split(':');

                    if (value)
                    {
                        split[split.Length - 1] = type;

                        this.Comment = string.Empty;

                        for (int i = 0; i < split.Length; i++)
                            this.Comment += split[i] + ":";

                        this.Comment = this.Comment.Remove(this.Comment.Length - 1);//Remove last ":"
                    }
                    else// If false
                    {
                        // Clearing removes the last field only when it is this marker, so clearing
                        // FromOperand leaves a bit mask marker in place.
                        if (split[split.Length - 1] == type)
                        {
                            this.Comment = string.Empty;

                            for (int i = 0; i < split.Length - 1; i++)
                                this.Comment += split[i] + ":";

                            // The check keeps Remove from running on an empty string when the
                            // marker was the only field.
                            if (this.Comment.Length >= 1)
                                this.Comment = this.Comment.Remove(this.Comment.Length - 1);//Remove last ":"
                        }
                    }
                }
                else
                {
                    if (value)
                        this.Comment += ":" + type;
                }
            }
            else// If original comment us string.empty or null
            {
                if (value)
                    this.Comment = type;
            }
        }

        /// <summary>
        /// A substring test on Comment, matching the marker anywhere in it.
        /// </summary>
        private bool GetTriggerType(string type)
        {
            return this.Comment.Contains(type);
        }

    }

    public enum StatusByte
    {
        OK                  = 0,
        InvalidHandle       = 2,
        InvalidControl      = 3,
        TooManyDataLogger   = 24,
        Unknown             = -1
    }

    public enum OverWriteType
    {
        Yes = 0,
        No  = 1
    }

    public enum SignalCategoryType
    {
        NotUsed         = 0,
        VariableName    = 1,
        MTR             = 2,
        ID              = 3,
        RAM             = 4,
        Constant        = 5,
        FaultID         = 6,
        BitMask         = 7
    }

    /// <summary>
    /// One sample time with its list of signal values. The constructor does not create Values, so
    /// callers assign the list.
    /// </summary>
    public class TimeAndValues
    {
        public List<StatusSignalValue> Values;
        public Decimal Time;

        public TimeAndValues()
        {

        }
    }

    /// <summary>
    /// One logged value as raw bytes plus its IEC type code. ActualValue turns it into a double.
    /// </summary>
    public struct StatusSignalValue
    {
        public byte Index;
        public string Name;
        public UInt16 IECType;
        public byte[] Value;

        /// <summary>
        /// A value assigned through the setter takes priority over the bytes. Otherwise the bytes
        /// are converted to text by IECTypeConverter and parsed, and a failed conversion or parse
        /// yields 0.
        /// </summary>
        public double ActualValue
        {
            get
            {
                double value = 0;
                if (m_actual.HasValue)
                    value = m_actual.Value;
                else
                {
                    CommUtils.IECTypeConverter converter  = new CommUtils.IECTypeConverter();
                    string tempValue = string.Empty;
                    if (converter.ConvertToType(this.Value, this.IECType, ref tempValue))
                        Double.TryParse(tempValue, out value);
                }

                // The division is applied on both paths, so for type 10 an assigned 22500 reads
                // back as 2.25. This matches the 10000 scaling in ConvertConstantsToREAL4.
                if (this.IECType == 10)
                    value /= 10000;

                return value;
            }
            set { m_actual = value; }
        }
        private double? m_actual;
    }

}
