using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using CommUtils;

namespace GalbeVan
{
    /// <summary>
    /// Class containing format information for single special datatype.
    /// </summary>
    public class SpecialDataTypeFormatInfo
    {
        private SpecialDataTypeFormatManager m_SDTFManager;
        private FormatRuleManager m_formatRuleManager;

        /// <summary>
        /// IEC Type of the SDT.
        /// </summary>
        private int m_IECType;
        /// <summary>
        /// List of members.
        /// </summary>
        private List<TypeMemberInfo> m_members = new List<TypeMemberInfo>();
        /// <summary>
        /// Format string defining how to format values contained inside this object.
        /// </summary>
        private string m_formatString = string.Empty;
        /// <summary>
        /// Converter object.
        /// </summary>
        private IECTypeConverter m_converter = new IECTypeConverter();

        /// <summary>
        /// Constructor building object from datatable.
        /// </summary>
        /// <param name="IECType">IEC Type of the SDT.</param>
        /// <param name="formatTable">Datatable containing 
        /// information about members of type.</param>
        /// <param name="formatString">Format string defining how to format values contained inside this object.</param>
        /// <param name="manager">Special datatype format manager.</param>
        public SpecialDataTypeFormatInfo(int IECType, DataTable formatTable, string formatString, 
                                            SpecialDataTypeFormatManager manager)
        {
            m_IECType = IECType;
            foreach (DataRow rw in formatTable.Rows)
            {
                m_members.Add(new TypeMemberInfo(Convert.ToInt32(rw["Offset"]),
                    Convert.ToInt32(rw["Type"]), Convert.ToInt32(rw["TableSize"]),
                    rw["MemberName"].ToString()));
            }
            m_formatString = formatString;
            m_formatRuleManager = new FormatRuleManager(manager, formatString);
            m_SDTFManager = manager;
        }

        /// <summary>
        /// Constructor building object from datatable.
        /// </summary>
        /// <param name="IECType">IEC Type of the SDT.</param>
        /// <param name="members">List containing information about type members.</param>
        /// <param name="formatString">Format string defining how to format values contained inside this object.</param>
        /// <param name="manager">Special datatype format manager.</param>
        public SpecialDataTypeFormatInfo(int IECType, List<TypeMemberInfo> members,
                                            string formatString, SpecialDataTypeFormatManager manager)
        {
            m_IECType = IECType;
            // The caller's list is kept by reference, so later changes to it also change Members
            // and Size.
            m_members = members;
            m_formatString = formatString;
            m_formatRuleManager = new FormatRuleManager(manager, formatString);
            m_SDTFManager = manager;
        }

        /// <summary>
        /// Gets one member's value as a string.
        /// </summary>
        /// <param name="valueInArray">Value subArray that contains special datatype.</param>
        /// <param name="formatString">Format string to get Members offset and type information.</param>
        /// <param name="memberNumber">Member number to read.</param>
        /// <returns>Members value as a string.</returns>
        public string GetMemberValueAsString(byte[] valueInArray, string formatString, int memberNumber)
        {
            // Clear format
            FormatRuleManager FRM = m_formatRuleManager;

            // Different than default format?
            if (formatString != "")
                FRM = new FormatRuleManager(m_SDTFManager, formatString);

            // Member numbers are 1-based, as given by the format's element selectors; a number not
            // listed there is rejected before any bytes are read.
            List<int> elements = FRM.GetMElementSelectorValues();
            if (!elements.Contains(memberNumber))
                throw new Exception("Invalid member number!");

            int type;
            int offset = 0;
            int size = 0;
            string value = String.Empty;

            //NO TABLE
            if (!IsTable())
            {
                // Struct members take their type and offset from the member list at the 1-based
                // position.
                type = Members[memberNumber - 1].Type;
                if (m_converter.IsSpecialType(type))
                    throw new NotImplementedException("Can not edit special types inside special types");
                size = m_converter.GetIECSize(type);
                offset = Members[memberNumber - 1].Offset;
                if (!m_converter.ConvertToType(valueInArray, offset,
                                                size, type, ref value))
                    throw new Exception("Failed to convert struct member " + memberNumber + ".");

            }
            else
            {
                // In a table every element has the first member's type, and element n starts at (n
                // - 1) * size; for example element 3 of 2-byte items starts at offset 4.
                type = Members[0].Type;
                if (m_converter.IsSpecialType(type))
                    throw new NotImplementedException("Can not edit special types inside special types");
                size = m_converter.GetIECSize(type);
                offset = size * (memberNumber - 1);
                if (!m_converter.ConvertToType(valueInArray, offset,
                                                size, type, ref value))
                    throw new Exception("Failed to convert table member " + memberNumber + ".");
            }
            return value;
        }

        /// <summary>
        /// Gets formatted value based on format settings.
        /// </summary>
        /// <param name="valueInArray">Value subarray for single special datatype object.</param>
        /// <param name="formatString">Format string.</param>
        /// <returns>Formatted string.</returns>
        public string GetFormattedValue(byte[] valueInArray, string formatString)
        {
            try
            {
                FormatRuleManager FRM = m_formatRuleManager;

                // Different than default format?
                if (formatString != "")
                    FRM = new FormatRuleManager(m_SDTFManager, formatString);

                string fString = FRM.StartCharacters;
                List<int> elements = FRM.GetMElementSelectorValues();

                foreach (int m in elements)
                {
                    FormatRule rule = FRM.GetRule(m);
                    if (rule == null)
                        throw new Exception("FormatRule cannot be null.");
                    // The original formatString is passed on, not FRM, so an empty string makes
                    // the member lookup use the default rules too.
                    string strValue = GetMemberValueAsString(valueInArray, formatString, m);
                    if (rule.HasFormatters)
                        rule.FormatValue(ref strValue);
                    // Each value is followed by its rule's separator, including after the last
                    // element.
                    fString += strValue + rule.SeparatingString;
                }
                return fString;
            }
            catch (Exception ex)
            {
                // Only the inner message is kept; the inner exception and its stack trace are
                // dropped.
                throw new Exception("Failed to get formatted value. " + ex.Message);
            }
        }

        /// <summary>
        /// Checks if format struct has table definition 
        /// (first member has not zero in its TableSize member).
        /// </summary>
        /// <returns>Returns true if is table-like else return false.</returns>
        public bool IsTable()
        {
            // This throws when there are no members; Size checks for that case but IsTable does
            // not.
            if (m_members[0].TableSize == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Returns IEC Type of current SDT.
        /// </summary>
        public int IECType
        {
            get
            {
                return m_IECType;
            }
        }

        /// <summary>
        /// Returns format string of current SDT.
        /// </summary>
        public string FormatString
        {
            get
            {
                return m_formatString;
            }
        }

        /// <summary>
        /// Returns byte-size of current SDT.
        /// </summary>
        public int Size
        {
            get
            {
                if (m_members.Count == 0)
                    return 0;

                if (m_members[0].TableSize != 0)
                {
                    if (m_converter.IsSpecialType(m_members[0].Type))
                    {
                        throw new NotImplementedException("Unable to count size of special type inside special type.");
                    }
                    // A table's size is the element count times the element size; for example 4
                    // elements of 2 bytes gives 8.
                    return m_members[0].TableSize * m_converter.GetIECSize(m_members[0].Type);
                }

                // A struct's size is taken from its last member's offset plus that member's size,
                // so this assumes members are listed in offset order.
                int lastmemberPlace = m_members.Count - 1;
                return m_members[lastmemberPlace].Offset + 
                    m_converter.GetIECSize(m_members[lastmemberPlace].Type);
            }
        }

        /// <summary>
        /// Get members of this type
        /// </summary>
        public List<TypeMemberInfo> Members { get { return m_members; } }

    }

    /// <summary>
    /// Member data of special datatype.
    /// </summary>
    public struct TypeMemberInfo
    {
        public int Offset;
        public int Type;
        public int TableSize;
        public string MemberName;
        public TypeMemberInfo(int offset, int type, int tableSize, string memberName)
        {
            Offset = offset;
            Type = type;
            TableSize = tableSize;
            MemberName = memberName;
        }
    }
}
