using System;
using System.Collections.Generic;
using CommUtils;

namespace GalbeVan
{
    /// <summary>
    /// Acts as a container for SDT formatting information.
    /// </summary>
    public class SpecialDataTypeFormatManager
    {
        private ConvPairTables m_CPTables;

        /// <summary>
        /// List containing information about special datatypes.
        /// </summary>
        private List<SpecialDataTypeFormatInfo> m_specialDataTypeInfos =
            new List<SpecialDataTypeFormatInfo>();
        /// <summary>
        /// List containing format strings for individual param IDs.
        /// </summary>
        private List<FormatterString> m_formatterStrings =
            new List<FormatterString>();
        /// <summary>
        /// List containing format text for individual param IDs.
        /// </summary>
        private List<FormatterText> m_formatterTexts =
            new List<FormatterText>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tables">Conversion Pair tables.</param>
        public SpecialDataTypeFormatManager(ConvPairTables tables)
        {
            m_CPTables = tables;
        }

        /// <summary>
        /// Checks if object contains any SDT format data
        /// </summary>
        /// <returns>True if data exists. False if not.</returns>
        private bool IsThereFormatDataAvailable()
        {
            // Any one non-empty list is enough for data to count as available.
            if (m_specialDataTypeInfos.Count > 0)
                return true;
            if (m_formatterTexts.Count > 0)
                return true;
            if (m_formatterStrings.Count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Returns requested SpecialDataTypeFormatInformation instance.
        /// </summary>
        /// <param name="IECType">IEC Type of SDT.</param>
        /// <returns>SpecialDataTypeFormatInformation describing requested SDT.
        /// Returns null if not found.</returns>
        public SpecialDataTypeFormatInfo
                    GetSpecialDataTypeFormatInformation(int IECType)
        {
            // Every explicit string type in this range shares the single format entry registered
            // under __EXPLICIT_VISIBLE_STRING.
            if (IECType >= (int)DataTypes.__EXPLICIT_STRING &&
                IECType <= (int)DataTypes.__EXPLICIT_UNICODE)
                IECType = (int)DataTypes.__EXPLICIT_VISIBLE_STRING;
            // This is a linear search, and the first entry with a matching type wins if there are
            // duplicates.
            foreach (SpecialDataTypeFormatInfo SDTFI in
                                    m_specialDataTypeInfos)
            {
                if (SDTFI.IECType == IECType)
                    return SDTFI;
            }
            return null;
        }

        /// <summary>
        /// Returns requested SDT's format string.
        /// </summary>
        /// <param name="module">Module.</param>
        /// <param name="table">Table.</param>
        /// <param name="row">Row.</param>
        /// <returns>String containing format information.
        /// Returns null if not found.</returns>
        public string GetSpecialDataTypeFormatString(int module, int table, int row)
        {
            // Check if the module is found
            foreach (FormatterString FSO in m_formatterStrings)
            {
                // The first entry matching module, table and row wins; AddFormatterString stops a
                // second one being added through that method.
                if (FSO.Module == module &&
                    FSO.Table == table &&
                    FSO.Row == row)
                {
                    return FSO.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns requested SDT's custom format text.
        /// </summary>
        /// <param name="module">Module.</param>
        /// <param name="table">Table.</param>
        /// <param name="row">Row.</param>
        /// <returns>String containing format information.
        /// Returns null if not found.</returns>
        public string GetSpecialDataTypeFormatText(int module, int table, int row)
        {
            // Check if the module is found
            foreach (FormatterText FTO in m_formatterTexts)
            {
                if (FTO.Module == module &&
                    FTO.Table == table &&
                    FTO.Row == row)
                {
                    return FTO.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds FormatterText instance to list if it doesn't
        /// already exist.
        /// </summary>
        /// <param name="moduleID">Module id.</param>
        /// <param name="tableID">Table id.</param>
        /// <param name="rowID">Row id.</param>
        /// <param name="value">FormatterText value.</param>
        public void AddFormatterText(int moduleID, int tableID,
                                        int rowID, string value)
        {
            // Check that instance doesn't already exist.
            foreach (FormatterText f in FormatterTexts)
            {
                // When an entry exists the new value is ignored, not overwritten, so the first
                // value added for a key is kept.
                if (f.Module == moduleID &&
                    f.Table == tableID &&
                    f.Row == rowID)
                {
                    return;
                }
            }

            // Add instance
            FormatterText FTO =
                    new FormatterText(moduleID, tableID,
                                        rowID, value);
            FormatterTexts.Add(FTO);
        }

        /// <summary>
        /// Adds FormatterString instance to list if it doesn't
        /// already exist.
        /// </summary>
        /// <param name="moduleID">Module id.</param>
        /// <param name="tableID">Table id.</param>
        /// <param name="rowID">Row id.</param>
        /// <param name="value">FormatterString value.</param>
        public void AddFormatterString(int moduleID, int tableID, int rowID,
                                        string value)
        {
            // Check that instance doesn't already exist.
            foreach (FormatterString f in FormatterStrings)
            {
                // As with texts, the first value added for a key is kept and later values are
                // silently dropped.
                if (f.Module == moduleID &&
                    f.Table == tableID &&
                    f.Row == rowID)
                {
                    return;
                }
            }

            // Add instance
            FormatterString FSO =
                    new FormatterString(moduleID, tableID,
                                            rowID, value);
            FormatterStrings.Add(FSO);
        }

        /// <summary>
        /// Property for getting and setting default format value list.
        /// </summary>
        public List<SpecialDataTypeFormatInfo>
                    SpecialDataTypeDefaultFormatInformation
        {
            set
            {
                // Replaces the list by reference, so the manager and the caller share the same
                // list afterwards.
                m_specialDataTypeInfos = value;
            }
            get
            {
                return m_specialDataTypeInfos;
            }
        }

        /// <summary>
        /// Property getting and setting FormatterString list.
        /// </summary>
        public List<FormatterString> FormatterStrings
        {
            set
            {
                m_formatterStrings = value;
            }
            get
            {
                return m_formatterStrings;
            }
        }

        /// <summary>
        /// Property getting and setting FormatterText.
        /// </summary>
        public List<FormatterText> FormatterTexts
        {
            set
            {
                m_formatterTexts = value;
            }
            get
            {
                return m_formatterTexts;
            }
        }

        /// <summary>
        /// Check-only porperty indicating if there are
        /// any format infos saved.
        /// </summary>
        public bool DataAvailable
        {
            get
            {
                return IsThereFormatDataAvailable();
            }
        }

        public ConvPairTables ConversionPairs
        {
            get
            {
                return m_CPTables;
            }
        }
    }
}
