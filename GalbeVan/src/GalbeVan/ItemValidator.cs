using System;
using RendaNia;
using DeviceScan;
using CommUtils;

namespace GalbeVan
{
    /// <summary>
    /// Validates the given value. This class can be used to compare the given value to the 
    /// given min and max values. IEC data types checked supported.
    /// </summary>
    public class ItemValidator
    {
        private string m_value = string.Empty;
        private string m_min = string.Empty;
        private string m_max = string.Empty;

        private object m_parsedValue;
        private object m_parsedMin;
        private object m_parsedMax;

        private int m_IECDataType;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ItemValidator()
        {
        }

        /// <summary>
        /// Changes the given strings to object types defined by iec data type. This must be done before range checking.
        /// </summary>
        /// <param name="errorMsg">possible error message</param>
        /// <param name="errorTitle">possible error message title</param>
        /// <returns>true, if the strings are succesfuly changed object types. False otherwise, in this case error message and title is set.</returns>
        /// <exception cref="System.Exception">thrown if error occurs while attempting to parse the range</exception>
        private bool CheckValueType(ref string errorMsg, ref string errorTitle)
        {
            // The value, min and max are all parsed with the same IEC data type, so the casts in
            // CheckValueRange match as long as the converter returns a single CLR type for a given
            // data type.
            IECTypeConverter converter = new IECTypeConverter();

            string errorDetails = string.Empty;
            // A bad user value is reported through errorMsg and errorTitle, while a bad min or max
            // throws, because the range comes from the definition and not from user input.
            if (!converter.ValidateValue(m_IECDataType, m_value, ref m_parsedValue, ref errorDetails))
            {
                if(errorDetails != string.Empty)
                {                    
                    errorMsg = errorDetails;
                }
                else
                {
                    errorMsg = "Check value. Only numbers are allowed.";
                }
                
                errorTitle = "Invalid value";
                return false;
            }
            
            errorDetails = string.Empty;
            if (!converter.ValidateValue(m_IECDataType, m_min, ref m_parsedMin, ref errorDetails))
            {
                throw new Exception("Failed to parse min value.");
            }

            errorDetails = string.Empty;
            if (!converter.ValidateValue(m_IECDataType, m_max, ref m_parsedMax, ref errorDetails))
            {
                throw new Exception("Failed to parse max value.");
            }

            return true;
        }

        /// <summary>
        /// Checks that the objects given in CheckValueType exists to checks if the value is between min and max. This
        /// function can be called after CheckValueType has been called.
        /// </summary>
        /// <returns>true if value is between min and max, false if not</returns>
        /// <exception cref="System.Exception">thrown if object types in the private members do not have a type corresponding the types supported by MMIT</exception>
        private bool CheckValueRange()
        {
            // Each branch casts min and max to the value's type. If the converter produced
            // different boxed types for them, the cast throws InvalidCastException. Both bounds
            // are inclusive.
            if (m_parsedValue is byte)
            {
                if ((byte)m_parsedValue >= (byte)m_parsedMin && (byte)m_parsedValue <= (byte)m_parsedMax) { return true; }
                else { return false; }
            }
            else if(m_parsedValue is sbyte)
            {
                if ((sbyte)m_parsedValue >= (sbyte)m_parsedMin && (sbyte)m_parsedValue <= (sbyte)m_parsedMax) { return true; }
                else { return false; }
            }
            else if (m_parsedValue is ushort)
            {
                if ((ushort)m_parsedValue >= (ushort)m_parsedMin && (ushort)m_parsedValue <= (ushort)m_parsedMax) { return true; }
                else { return false; }
            }
            else if (m_parsedValue is short)
            {
                if ((short)m_parsedValue >= (short)m_parsedMin && (short)m_parsedValue <= (short)m_parsedMax) { return true; }
                else { return false; }
            }
            else if (m_parsedValue is uint)
            {
                if ((uint)m_parsedValue >= (uint)m_parsedMin && (uint)m_parsedValue <= (uint)m_parsedMax) { return true; }
                else { return false; }
            }
            else if (m_parsedValue is int)
            {
                if ((int)m_parsedValue >= (int)m_parsedMin && (int)m_parsedValue <= (int)m_parsedMax) { return true; }
                else { return false; }
            }
            else if (m_parsedValue is ulong)
            {
                if ((ulong)m_parsedValue >= (ulong)m_parsedMin && (ulong)m_parsedValue <= (ulong)m_parsedMax) { return true; }
                else { return false; }
            }
            else if (m_parsedValue is long)
            {
                if ((long)m_parsedValue >= (long)m_parsedMin && (long)m_parsedValue <= (long)m_parsedMax) { return true; }
                else { return false; }
            }
            else if (m_parsedValue is decimal)
            {
                if ((decimal)m_parsedValue >= (decimal)m_parsedMin && (decimal)m_parsedValue <= (decimal)m_parsedMax) { return true; }
                else { return false; }
            }
            else if (m_parsedValue is float)
            {
                // For float and double, a NaN value fails both comparisons, so it is reported as
                // out of range.
                if ((float)m_parsedValue >= (float)m_parsedMin && (float)m_parsedValue <= (float)m_parsedMax) { return true; }
                else { return false; }
            }
            else if (m_parsedValue is double)
            {
                if ((double)m_parsedValue >= (double)m_parsedMin && (double)m_parsedValue <= (double)m_parsedMax) { return true; }
                else { return false; }
            }
            else
            {
                throw new Exception("Unidentified value type detected while trying to compare values.");
            }
        }
    }
}
