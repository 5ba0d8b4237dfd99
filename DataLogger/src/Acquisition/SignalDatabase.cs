/*
 * Holds a data logger configuration in memory as a list of SignalRecord entries, a list of
 * SignalTag triggers and an AcquisitionSettings object, and converts it to and from a VDBFile
 * whose DataSet carries one table for each part. The VDBFile and byte-array constructors load
 * through FillLoggerConfigFile, and ToVdbFile and ToBinary save through BuildDataSet. Validate
 * checks the trigger list's length and categories against values read from AppConfig, and
 * BuildDescription produces text only when Validate passes. The private getters and setters find
 * condition values by matching a trigger's category against configured values. The scaling methods
 * read those values, convert them and write them back into the same trigger objects.
 */
using System;
using System.Data;
using System.Collections.Generic;

using FileHandler;
using CommUtils;

namespace Acquisition
{
    public class SignalDatabase
    {
        #region Constants

        /// <summary>
        /// Table names shared by FillLoggerConfigFile and BuildDataSet, so a DataSet written here
        /// is read back under the same names.
        /// </summary>
        private const String C_DL_CONFIG_DATATABLE_SIGNALS = "DL_SIGNALS";
        private const String C_DL_CONFIG_DATATABLE_TRIGGERED_SIGNALS = "DL_TRIGGERS";
        private const String C_DL_CONFIG_TALBE_CONFIG = "DL_CONFIG";

        /// <summary>
        /// Column names used when reading rows; BuildDataSet adds its columns with literal strings
        /// of the same text, so renaming only one side breaks the round trip.
        /// </summary>
        private const String C_DL_DATATABLE_COLUMN_SIGNAL = "Signal";
        private const String C_DL_DATATABLE_COLUMN_SIGNAL_TYPE = "SignalType";
        private const String C_DL_DATATABLE_COLUMN_CATEGORY = "Category";
        private const String C_DL_DATATABLE_COLUMN_COMMENT = "Comment";

        #endregion 

        #region Fields

        /// <summary>
        /// The lists start empty so the parameterless constructor gives a usable, empty
        /// configuration and loading can append to them directly.
        /// </summary>
        List<SignalRecord> mLstSignals = new List<SignalRecord>();
        List<SignalTag> mLstTriggers = new List<SignalTag>();
        AcquisitionSettings mLogSettings = new AcquisitionSettings();

        #endregion

        #region Constructors

        public SignalDatabase()
        {        
        }

        /// <summary>
        /// Loading appends to the field-initialised lists and replaces the settings; any failure
        /// surfaces as an ArgumentException from FillLoggerConfigFile.
        /// </summary>
        public SignalDatabase(VDBFile DlConfig)
        {
            FillLoggerConfigFile(DlConfig);
        }

        /// <summary>
        /// Wraps the bytes in a VDBFile and chains to the VDBFile constructor, so loading and error
        /// behaviour are the same as for that constructor.
        /// </summary>
        public SignalDatabase(Byte[] DlConfig)
            : this(new VDBFile(DlConfig))
        {
        }

        #endregion 

        #region Properties

        /// <summary>
        /// Returns the live list rather than a copy, so a caller's edits change what Validate,
        /// BuildDescription and BuildDataSet see.
        /// </summary>
        public  List<SignalRecord> Signals
        {
            get { return mLstSignals; }
            set { mLstSignals = value; }
        }

        /// <summary>
        /// Also the live list; the private getters and setters and the scaling methods all search
        /// it in order, so the position of entries matters.
        /// </summary>
        public  List<SignalTag> Triggers
        {
            get { return mLstTriggers; }
            set { mLstTriggers = value; }
        }

        /// <summary>
        /// The setter replaces the settings object whose OperatorType and OperatorName Validate and
        /// BuildDescription read.
        /// </summary>
        public  AcquisitionSettings Config
        {
            get { return mLogSettings; }
            set { mLogSettings = value; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Each call builds a fresh DataSet from the current lists, so later changes to the lists
        /// do not reach a file returned earlier.
        /// </summary>
        public VDBFile ToVdbFile()
        {
            VDBFile DlConfig = new VDBFile(BuildDataSet());
            return DlConfig;
        }

        /// <summary>
        /// Produces the same DataSet as ToVdbFile but returns it as bytes, the form the byte-array
        /// constructor reads back.
        /// </summary>
        public Byte[] ToBinary()
        {
            VDBFile DlConfig = new VDBFile(BuildDataSet());
            return DlConfig.GetAsBinary();
        }

        /// <summary>
        /// Returns a FileResult instead of throwing, and stops at the first failing check. A null
        /// or empty trigger list fails at once. The first trigger's category then chooses the path:
        /// three categories reject, two accept with no further checks, and any other category runs
        /// a chain of count and per-position checks whose indices and expected categories all come
        /// from AppConfig.
        /// </summary>
        public FileResult Validate()
        {
            if ((mLstTriggers == null) || (mLstTriggers.Count == 0))
            {
                return new FileResult(false, new ArgumentException(StringResources.GetText(2174)));
            }

            // Only the first trigger decides which branch runs; the remaining triggers are
            // examined only in the default branch.
            switch (mLstTriggers[0].TypedCategory)
            {
                case SignalCategory.Channel0:
                case SignalCategory.Channel5:
                case SignalCategory.Channel7:
                {
                    return new FileResult(false, new ArgumentException(StringResources.GetText(2215)));
                }

                case SignalCategory.Channel6:
                case SignalCategory.Channel8:
                {
                    return new FileResult(true);
                }

                default:
                {
                    // A trigger count equal to this configured value fails before any of the
                    // indexed lookups below.
                    if (mLstTriggers.Count == AppConfig.GetInt(1044))
                    {
                        return new FileResult(false, new ArgumentException(StringResources.GetText(2274)));
                    }

                    // Rejects only when both indexed triggers differ from their expected
                    // categories; a match on either one lets the chain continue.
                    if (((int)mLstTriggers[AppConfig.GetInt(1052)].TypedCategory != AppConfig.GetInt(1056)) &&
                        ((int)mLstTriggers[AppConfig.GetInt(1060)].TypedCategory != AppConfig.GetInt(1064)))
                    {
                        return new FileResult(false, new ArgumentException(StringResources.GetText(2323)));
                    }

                    // At this count the list is treated as complete: it passes unless the operator
                    // type equals one of two configured values.
                    if (mLstTriggers.Count == AppConfig.GetInt(1072))
                    {
                        if (((int)mLogSettings.OperatorType == AppConfig.GetInt(1076)) ||
                            ((int)mLogSettings.OperatorType == AppConfig.GetInt(1080)))
                        {
                            return new FileResult(false, new ArgumentException(StringResources.GetText(2380)));
                        }

                        return new FileResult(true);
                    }

                    // All four indexed triggers must mismatch for a rejection; a single match
                    // continues the chain.
                    if (((int)mLstTriggers[AppConfig.GetInt(1092)].TypedCategory != AppConfig.GetInt(1096)) &&
                        ((int)mLstTriggers[AppConfig.GetInt(1100)].TypedCategory != AppConfig.GetInt(1104)) &&
                        ((int)mLstTriggers[AppConfig.GetInt(1108)].TypedCategory != AppConfig.GetInt(1112)) &&
                        ((int)mLstTriggers[AppConfig.GetInt(1116)].TypedCategory != AppConfig.GetInt(1120)))
                    {
                        return new FileResult(false, new ArgumentException(StringResources.GetText(2431)));
                    }

                    // The opposite sense to the checks above: here the rejection happens when both
                    // indexed triggers match.
                    if (((int)mLstTriggers[AppConfig.GetInt(1128)].TypedCategory == AppConfig.GetInt(1132)) &&
                        ((int)mLstTriggers[AppConfig.GetInt(1136)].TypedCategory == AppConfig.GetInt(1140)))
                    {
                        return new FileResult(false, new ArgumentException(StringResources.GetText(2490)));
                    }

                    // Combines operator type with trigger categories and reuses the resource text
                    // of the earlier operator-type rejection.
                    if (((int)mLogSettings.OperatorType == AppConfig.GetInt(1148)) ||
                        ((int)mLogSettings.OperatorType == AppConfig.GetInt(1152)))
                    {
                        if (((int)mLstTriggers[AppConfig.GetInt(1156)].TypedCategory == AppConfig.GetInt(1160)) ||
                            ((int)mLstTriggers[AppConfig.GetInt(1164)].TypedCategory == AppConfig.GetInt(1168)))
                        {
                            return new FileResult(false, new ArgumentException(StringResources.GetText(2380)));
                        }
                    }

                    // At this count the list passes without reaching the final category check.
                    if (mLstTriggers.Count == AppConfig.GetInt(1176))
                    {
                        return new FileResult(true);
                    }

                    // Last check: a rejection if neither indexed trigger matches, otherwise the
                    // configuration passes.
                    if (((int)mLstTriggers[AppConfig.GetInt(1184)].TypedCategory != AppConfig.GetInt(1188)) &&
                        ((int)mLstTriggers[AppConfig.GetInt(1192)].TypedCategory != AppConfig.GetInt(1196)))
                    {
                        return new FileResult(false, new ArgumentException(StringResources.GetText(2533)));
                    }

                    return new FileResult(true);
                }
	        }
        }

        /// <summary>
        /// Returns an empty string when Validate fails. Otherwise all parts are computed first,
        /// each by scanning the trigger list, and a layout is chosen. Two configured categories for
        /// the first trigger return only the start-timeout or the end-timeout phrase. After that,
        /// two configured operator types each get their own layout, and any other operator type
        /// gets a name, operator and value layout.
        /// </summary>
        public string BuildDescription()
        {
            string strReturn = string.Empty;
            
            if (Validate().OperationSuccessful)
            {
                string strSignalName = mLstTriggers[0].DisplayName;
                string strConditionValue = GetConditionStartValueString();
                string strConditionLimit = GetConditionStartTimeoutString();
                // The prefix is always added, so these phrases are never compared with empty; the
                // appends below test the raw getter results instead.
                string strConditionStartTimeout = StringResources.GetText(2652) + GetConditionTimeoutString();
                string strConditionEndTimeout = StringResources.GetText(2677) + GetConditionEndTimeoutString();
                string strConditionDuration = GetConditionDurationString();
                
                if ((int)mLstTriggers[0].TypedCategory == AppConfig.GetInt(1216))
                {
                    return strConditionStartTimeout;
                }
                else if ((int)mLstTriggers[0].TypedCategory == AppConfig.GetInt(1224))
                {
                    return strConditionEndTimeout;
                }
                else if ((int)mLogSettings.OperatorType == AppConfig.GetInt(1228))
                {
                    // Seven parts: start value, separator, signal name, joiner, signal name,
                    // separator, limit, so the name appears twice between the value and the limit.
                    string[] strArray1 = new string[7];
                    strArray1[0] = strConditionValue;
                    strArray1[1] = StringResources.GetText(2706);
                    strArray1[2] = strSignalName;
                    strArray1[3] = StringResources.GetText(2713);
                    strArray1[4] = strSignalName;
                    strArray1[5] = StringResources.GetText(2706);
                    strArray1[6] = strConditionLimit;
                    strReturn = string.Concat(strArray1);

                    // At most one timeout phrase is appended, and the start timeout wins when both
                    // values exist.
                    if (GetConditionTimeoutString() != string.Empty)
                    {
                        strReturn += StringResources.GetText(2713) + strConditionStartTimeout;
                    }
                    else if (GetConditionEndTimeoutString() != string.Empty)
                    {
                        strReturn += StringResources.GetText(2713) + strConditionEndTimeout;
                    }
                }
                else if ((int)mLogSettings.OperatorType == AppConfig.GetInt(1264))
                {
                    string[] strArray1 = new string[5];
                    strArray1[0] = strConditionValue;
                    strArray1[1] = StringResources.GetText(2722);
                    // String.Replace swaps every occurrence of one resource text inside
                    // OperatorName for the signal name wrapped in separator text, so the operator
                    // name shapes this layout.
                    strArray1[2] = mLogSettings.OperatorName.Replace(StringResources.GetText(2725), StringResources.GetText(2722) + strSignalName + StringResources.GetText(2722));
                    strArray1[3] = StringResources.GetText(2722);
                    strArray1[4] = strConditionLimit;
                    strReturn = string.Concat(strArray1);
                    
                    if (GetConditionTimeoutString() != string.Empty)
                    {
                        strReturn += StringResources.GetText(2713) + strConditionStartTimeout;
                    }
                    else if (GetConditionEndTimeoutString() != string.Empty)
                    {
                        strReturn += StringResources.GetText(2713) + strConditionEndTimeout;
                    }
                }
                else
                {
                    // When a duration trigger exists, its value goes between the signal name and
                    // the operator; otherwise the layout is name, operator, value.
                    if (strConditionDuration != string.Empty)
                    {
                        string[] strArray1 = new string[7];
                        strArray1[0] = strSignalName;
                        strArray1[1] = StringResources.GetText(2728);
                        strArray1[2] = strConditionDuration;
                        strArray1[3] = StringResources.GetText(2722);
                        strArray1[4] = mLogSettings.OperatorName;
                        strArray1[5] = StringResources.GetText(2722);
                        strArray1[6] = strConditionValue;
                        strReturn = string.Concat(strArray1);
                    }
                    else
                    {
                        string[] strArray2 = new string[5];
                        strArray2[0] = strSignalName;
                        strArray2[1] = StringResources.GetText(2722);
                        strArray2[2] = mLogSettings.OperatorName;
                        strArray2[3] = StringResources.GetText(2722);
                        strArray2[4] = strConditionValue;
                        strReturn = string.Concat(strArray2);
                    }

                    if (GetConditionTimeoutString() != string.Empty)
                    {
                        strReturn += StringResources.GetText(2713) + strConditionStartTimeout;
                    }
                    else if (GetConditionEndTimeoutString() != string.Empty)
                    {
                        strReturn += StringResources.GetText(2713) + strConditionEndTimeout;
                    }
                }
            }

            return strReturn;
        }

        /// <summary>
        /// Walks the triggers in order and returns the first whose category lies in four
        /// consecutive values starting at a configured base b, meaning b through b+3. It returns
        /// null for an empty list or when none qualifies.
        /// </summary>
        public SignalTag FirstActiveTrigger 
        {
            get
            {
                foreach (SignalTag objSignalTrigger in Triggers)
                { 
                    switch ((int)objSignalTrigger.TypedCategory - AppConfig.GetInt(1348))
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                        {
                            return objSignalTrigger;
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Only success matters here: each non-empty condition string is converted with
        /// StringToBinary at MaxLength and the bytes are discarded. A false result or any exception
        /// gives false, and when both strings are empty the result is true.
        /// </summary>
        public bool CheckConversion(int MaxLength)
        {
            CommUtils.IECTypeConverter objTypeConverter = new CommUtils.IECTypeConverter();

            string strConditionValue = GetConditionStartValueString();
            string strConditionLimit = GetConditionStartTimeoutString();
            Byte[] abyData = null;

            try
            {
                if (strConditionValue != String.Empty)
                {
                    if (!objTypeConverter.StringToBinary(strConditionValue, MaxLength, ref abyData))
                    {
                        return false;
                    }
                }

                if (strConditionLimit != String.Empty)
                {
                    // The same buffer is passed again; the first conversion's bytes are not kept.
                    if (!objTypeConverter.StringToBinary(strConditionLimit, MaxLength, ref abyData))
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The Flp32 outputs keep the stored text, and the Int16 and Int32 outputs receive the
        /// scaled text, which is also written back into the triggers. The value is multiplied by
        /// 1000 and the timeout by 1000000, so "1.5" becomes 1500 and "0.002" becomes 2000. Calling
        /// it twice scales twice; ScaleDown reverses it. Exceptions are swallowed.
        /// </summary>
        public void GetScaledValues(out string ConditionValueFlp32, out string ConditionValueInt16, out string ConditionStartTimeoutFlp32, out string ConditionStartTimeoutInt32)
        {
            // Chained assignment gives both outputs the raw text first, so when a value is empty
            // or does not parse, both outputs equal the stored string and nothing is written.
            ConditionValueFlp32 = ConditionValueInt16 = GetConditionStartValueString();
            ConditionStartTimeoutFlp32 = ConditionStartTimeoutInt32 = GetConditionStartTimeoutString();

            double dblValue = 0;
            try
            {
                if (ConditionValueFlp32 != String.Empty)
                {
                    if (Double.TryParse(ConditionValueFlp32, out dblValue))
                    {
                        dblValue *= 1000;
                        // Formatted with a resource-supplied format string, then stored back so
                        // later reads see the scaled value.
                        ConditionValueInt16 = dblValue.ToString(StringResources.GetText(2735));
                        SetConditionStartValueString(ConditionValueInt16);
                    }
                }

                if (ConditionStartTimeoutFlp32 != String.Empty)
                {
                    if (Double.TryParse(ConditionStartTimeoutFlp32, out dblValue))
                    {
                        dblValue *= 1000000;
                        ConditionStartTimeoutInt32 = dblValue.ToString(StringResources.GetText(2735));
                        SetConditionStartTimeoutString(ConditionStartTimeoutInt32);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same flow as GetScaledValues without the multipliers: each parsable value is reformatted
        /// with the same format string and written back. The end-timeout outputs come from
        /// GetConditionStartTimeoutString and are stored through SetConditionStartTimeoutString.
        /// </summary>
        public void GetValues(out string ConditionValueFlp32, out string ConditionValueInt16, out string ConditionEndTimeoutFlp32, out string ConditionEndTimeoutInt32 )
        {
            ConditionValueFlp32 = ConditionValueInt16 = GetConditionStartValueString();
            ConditionEndTimeoutFlp32 = ConditionEndTimeoutInt32 = GetConditionStartTimeoutString();

            double dblValue = 0;
            try
            {
                if (ConditionValueFlp32 != String.Empty)
                {
                    if (Double.TryParse(ConditionValueFlp32, out dblValue))
                    {
                        ConditionValueInt16 = dblValue.ToString(StringResources.GetText(2735));
                        SetConditionStartValueString(ConditionValueInt16);
                    }
                }


                if (ConditionEndTimeoutFlp32 != String.Empty)
                {
                    if (Double.TryParse(ConditionEndTimeoutFlp32, out dblValue))
                    {
                        ConditionEndTimeoutInt32 = dblValue.ToString(StringResources.GetText(2735));
                        SetConditionStartTimeoutString(ConditionEndTimeoutInt32);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Inverse of GetScaledValues: the start value is divided by 1000 and the start timeout by
        /// 1000000, then stored with default formatting, so "1500" becomes "1.5" and "2000" becomes
        /// "0.002". Parsing and formatting both use the current culture.
        /// </summary>
        public void ScaleDown()
        {
            String strConditionValueINT16 = GetConditionStartValueString();
            String strConditionEndTimeoutINT32 = GetConditionStartTimeoutString();

            double dblValue = 0;
            try
            {
                if (strConditionValueINT16 != String.Empty)
                {
                    if (Double.TryParse(strConditionValueINT16, out dblValue))
                    {
                        dblValue /= 1000;
                        strConditionValueINT16 = dblValue.ToString();
                        SetConditionStartValueString(strConditionValueINT16);
                    }
                }


                if (strConditionEndTimeoutINT32 != String.Empty)
                {
                    if (Double.TryParse(strConditionEndTimeoutINT32, out dblValue))
                    {
                        dblValue /= 1000000;
                        strConditionEndTimeoutINT32 = dblValue.ToString();
                        SetConditionStartTimeoutString(strConditionEndTimeoutINT32);
                    }
                }
            }
            catch (Exception)
            {
            }
        } 

        #endregion

        #region Private methods

        /// <summary>
        /// Each private getter returns the Signal text of the first trigger whose category equals
        /// its configured value, or an empty string when none matches; here Signal carries a
        /// condition value rather than a signal name.
        /// </summary>
        private String GetConditionDurationString()
        {
            foreach (SignalTag objSignalTrigger in mLstTriggers)
            {
                if ((int)objSignalTrigger.TypedCategory == AppConfig.GetInt(1424))
                {
                    return objSignalTrigger.Signal;
                }
            }

            return String.Empty;
        }

        private String GetConditionTimeoutString()
        {
            foreach (SignalTag objSignalTrigger in mLstTriggers)
            {
                if ((int)objSignalTrigger.TypedCategory == AppConfig.GetInt(1428))
                {
                    return objSignalTrigger.Signal;
                }
            }

            return String.Empty;
        }
        
        private String GetConditionEndTimeoutString()
        {
            foreach (SignalTag objSignalTrigger in mLstTriggers)
            {
                if ((int)objSignalTrigger.TypedCategory == AppConfig.GetInt(1432))
                {
                    return objSignalTrigger.Signal;
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Reads only the first match, while SetConditionStartValueString writes every match and
        /// takes its category from a separate AppConfig key.
        /// </summary>
        private String GetConditionStartValueString()
        {
            foreach (SignalTag objSignalTrigger in mLstTriggers)
            {
                if ((int)objSignalTrigger.TypedCategory == AppConfig.GetInt(1436))
                {
                    return objSignalTrigger.Signal;
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Updates all matching triggers, so duplicates stay equal to what the getter returns.
        /// </summary>
        private  void SetConditionStartValueString(String NewValue)
        {
            foreach (SignalTag objSignalTrigger in mLstTriggers)
            {
                if ((int)objSignalTrigger.TypedCategory == AppConfig.GetInt(1440))
                {
                    objSignalTrigger.Signal = NewValue;
                }
            }
        }

        /// <summary>
        /// Skips the first trigger with the configured category and returns the second. With two
        /// matches it returns the second one's Signal; with one match or none it returns an empty
        /// string.
        /// </summary>
        private String GetConditionStartTimeoutString()
        {
            bool bFirstOccurance = false;

            foreach (SignalTag objSignalTrigger in mLstTriggers)
            {
                if ((int)objSignalTrigger.TypedCategory == AppConfig.GetInt(1448))
                {
                    if (bFirstOccurance)
                    {
                        return objSignalTrigger.Signal;
                    }

                    bFirstOccurance = true;
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// The first match is left untouched and every later match is overwritten. With three
        /// matches, the second and third change, though the getter reads only the second.
        /// </summary>
        private  void SetConditionStartTimeoutString(String NewValue)
        {
            bool bFirstOccurance = false;

            foreach (SignalTag objSignalTrigger in mLstTriggers)
            {
                if ((int)objSignalTrigger.TypedCategory == AppConfig.GetInt(1460))
                {
                    if (bFirstOccurance)
                    {
                        objSignalTrigger.Signal = NewValue;
                    }
                    else
                    {
                        bFirstOccurance = true;
                    }
                }
            }
        }

        #endregion

        #region Conversion

        #region Datafile -> Memory

        /// <summary>
        /// Reads signal rows into SignalRecord, trigger rows into SignalTag, and the config table
        /// into AcquisitionSettings, in that order. A missing table makes the Tables indexer return
        /// null and the loop throw. Any exception is rethrown as an ArgumentException whose message
        /// is a resource prefix plus the original message. Entries added before a failure stay in
        /// the lists.
        /// </summary>
        private  void FillLoggerConfigFile(VDBFile DlConfig)
        {
            try
            {
            	//insert config data into signal list
                int iConvert = 0;

                foreach(DataRow dr in DlConfig.FileContent.Tables[C_DL_CONFIG_DATATABLE_SIGNALS].Rows)
                {
                    if (dr.Table.Columns.Contains(C_DL_DATATABLE_COLUMN_SIGNAL_TYPE))
                    {
                        // Rows without a parsable SignalType, such as a missing column, DBNull or
                        // non-numeric text, fall through to the constructor that takes no type.
                        // BuildDataSet leaves the cell empty for type 0, so such rows take this
                        // path when reloaded.
                        if (Int32.TryParse(dr[C_DL_DATATABLE_COLUMN_SIGNAL_TYPE].ToString(), out iConvert))
                        {
                            // Convert.ToByte throws for a Category that is non-numeric or outside
                            // 0–255; the catch below turns that into the ArgumentException.
                            SignalRecord objSignal = new SignalRecord(dr[C_DL_DATATABLE_COLUMN_SIGNAL].ToString(), 
                                                            Convert.ToByte(dr[C_DL_DATATABLE_COLUMN_CATEGORY]), iConvert, dr[C_DL_DATATABLE_COLUMN_COMMENT].ToString());
                            mLstSignals.Add(objSignal);
                            // Skips the fallback constructor so a typed row is added only once.
                            continue;
                        }
                    }

                    SignalRecord objSignal1 = new SignalRecord(dr[C_DL_DATATABLE_COLUMN_SIGNAL].ToString(),
                                                            Convert.ToByte(dr[C_DL_DATATABLE_COLUMN_CATEGORY]), dr[C_DL_DATATABLE_COLUMN_COMMENT].ToString());
                    mLstSignals.Add(objSignal1);
                }

                foreach(DataRow dr in DlConfig.FileContent.Tables[C_DL_CONFIG_DATATABLE_TRIGGERED_SIGNALS].Rows)
                {
                    if (dr.Table.Columns.Contains(C_DL_DATATABLE_COLUMN_SIGNAL_TYPE))
                    {
                        if (Int32.TryParse(dr[C_DL_DATATABLE_COLUMN_SIGNAL_TYPE].ToString(), out iConvert))
                        {
                            SignalTag objTrigger = new SignalTag(dr[C_DL_DATATABLE_COLUMN_SIGNAL].ToString(), 
                                                                           Convert.ToByte(dr[C_DL_DATATABLE_COLUMN_CATEGORY]), iConvert, dr[C_DL_DATATABLE_COLUMN_COMMENT].ToString());
                            mLstTriggers.Add(objTrigger);
                            continue;
                        }
                    }

                    SignalTag objTrigger1 = new SignalTag(dr[C_DL_DATATABLE_COLUMN_SIGNAL].ToString(),
                                                                Convert.ToByte(dr[C_DL_DATATABLE_COLUMN_CATEGORY]), dr[C_DL_DATATABLE_COLUMN_COMMENT].ToString());
                    mLstTriggers.Add(objTrigger1);
                }

                // Replaces the settings object instead of merging into it, so loading into an
                // already-filled instance keeps none of the old settings.
                mLogSettings = new AcquisitionSettings(DlConfig.FileContent.Tables[C_DL_CONFIG_TALBE_CONFIG]);
            }
            catch (Exception ex)
            {
                throw new ArgumentException(StringResources.GetText(2869) + ex.Message);
            }
        }

        #endregion

        #region Memory -> Datafile

        /// <summary>
        /// Creates three tables named by the shared constants, in the order signals, triggers,
        /// config. Columns added by name alone default to string type, so byte categories and
        /// integer types are stored as text and parsed back by FillLoggerConfigFile.
        /// </summary>
        public DataSet BuildDataSet()
        {
            DataSet ds = new DataSet();

            #region Logger
             
            DataTable dtChannels = new DataTable(C_DL_CONFIG_DATATABLE_SIGNALS);
            DataColumn dcSignalChannel = dtChannels.Columns.Add("Signal");
            DataColumn dcSignalCategory = dtChannels.Columns.Add("Category");
            DataColumn dcSignalType = dtChannels.Columns.Add("SignalType");
            DataColumn dcSignalComment = dtChannels.Columns.Add("Comment");

            foreach(SignalRecord SigTrigger in mLstSignals)
            {
                DataRow drSignal = dtChannels.NewRow();
                drSignal[dcSignalChannel.ColumnName] = SigTrigger.Signal;
                drSignal[dcSignalCategory.ColumnName] = (byte)SigTrigger.TypedCategory;
                // A zero SignalType leaves the cell DBNull, so on reload the row is rebuilt with
                // the constructor that takes no type.
                if (SigTrigger.SignalType != 0)
                {
                    drSignal[dcSignalType.ColumnName] = SigTrigger.SignalType;
                }
                drSignal[dcSignalComment.ColumnName] = SigTrigger.Comment;

                dtChannels.Rows.Add(drSignal);
            }

            ds.Tables.Add(dtChannels);

            DataTable dtTrigger = new DataTable(C_DL_CONFIG_DATATABLE_TRIGGERED_SIGNALS);
            DataColumn dcTriggerChannel = dtTrigger.Columns.Add("Signal");
            DataColumn dcTriggerCategory = dtTrigger.Columns.Add("Category");
            DataColumn dcTriggerType = dtTrigger.Columns.Add("SignalType");
            DataColumn dcTriggerComment = dtTrigger.Columns.Add("Comment");

            // Triggers are written in list order; Validate and the condition getters depend on
            // positions, so the order must survive the round trip.
            foreach (SignalTag Trigger in mLstTriggers)
            {
                DataRow drTrigger = dtTrigger.NewRow();
                drTrigger[dcTriggerChannel.ColumnName] = Trigger.Signal;
                drTrigger[dcTriggerCategory.ColumnName] = (byte)Trigger.TypedCategory;
                if (Trigger.SignalType != 0)
                {
                    drTrigger[dcTriggerType.ColumnName] = Trigger.SignalType;
                }
                drTrigger[dcTriggerComment.ColumnName] = Trigger.Comment;

                dtTrigger.Rows.Add(drTrigger);
            }

            ds.Tables.Add(dtTrigger);

            // The table name is overwritten so the reader finds the settings under
            // C_DL_CONFIG_TALBE_CONFIG, whatever name ToDataTable gives it.
            DataTable dtLogSettings = mLogSettings.ToDataTable();
            dtLogSettings.TableName = C_DL_CONFIG_TALBE_CONFIG;
            ds.Tables.Add(dtLogSettings);

            #endregion

            return ds;
        }

        #endregion

        #endregion
    } 
}
