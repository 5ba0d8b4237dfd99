/*
 * Checks whether a value lies between a minimum and a maximum, all three given as text and
 * converted to one data type. ConvertValues turns the three texts into boxed objects through
 * IECTypeConverter, and IsInRange then compares those objects, so conversion has to run first. A
 * bad value text is reported back through the error message and caption, while a bad minimum or
 * maximum throws.
 */
using System;
using CommInterfaces;
using CommUtils;

namespace App
{
    /// <summary>
    /// Checks that a value lies between a minimum and a maximum of the same data type.
    /// </summary>
    public class RangeValidator
    {
        /// <summary>
        /// Filled by ConvertValues and read by IsInRange, which expects all three to hold the same
        /// boxed numeric type.
        /// </summary>
        private object value;
        private object minimum;
        private object maximum;
        /// <summary>
        /// The same type code is passed to all three conversions, so the value and both bounds come
        /// back as one type.
        /// </summary>
        private int dataType;
        private string valueText = string.Empty;
        private string minimumText = string.Empty;
        private string maximumText = string.Empty;

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the RangeValidator class.
        /// </summary>
        public RangeValidator()
        {
            
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns false only when the value text fails to convert, filling errorMessage with the
        /// converter's text or the fallback message, and the caption with "Range Validation". The
        /// bounds are converted only after the value succeeds, and a failure on either bound throws
        /// instead of returning false.
        /// </summary>
        private bool ConvertValues(ref string errorMessage, ref string errorCaption)
        {
            IECTypeConverter converter = new IECTypeConverter();
            string conversionError = string.Empty;

            if (!converter.c6f7a5a0d4293716087307c848efbcebc(dataType, valueText, ref value, out conversionError))
            {
                if (conversionError != string.Empty)
                    errorMessage = conversionError;
                else
                    errorMessage = "Value Not Valid ";
                errorCaption = "Range Validation";
                return false;
            }
            conversionError = string.Empty;
            if (!converter.c6f7a5a0d4293716087307c848efbcebc(dataType, minimumText, ref minimum, out conversionError))
            {
                throw new Exception("Range Validation rule: Invalid Minimum");
            }
            conversionError = string.Empty;
            if (!converter.c6f7a5a0d4293716087307c848efbcebc(dataType, maximumText, ref maximum, out conversionError))
            {
                throw new Exception("Range Validation rule: Invalid Maximum");
            }
            return true;
        }
        /// <summary>
        /// Both bounds are inclusive: for bytes, value 5 with minimum 5 and maximum 10 gives true,
        /// while value 11 gives false. The value's runtime type picks the branch, and unboxing
        /// needs an exact match, so a minimum or maximum boxed as another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        private bool IsInRange()
        {
            if (value is byte)
            {
                if ((byte)value >= (byte)minimum && (byte)value <= (byte)maximum)
                    return true;
                return false;
            }
            else if (value is sbyte)
            {
                if ((sbyte)value >= (sbyte)minimum && (sbyte)value <= (sbyte)maximum)
                    return true;
                return false;
            }
            else if (value is ushort)
            {
                if ((ushort)value >= (ushort)minimum && (ushort)value <= (ushort)maximum)
                    return true;
                return false;
            }
            else if (value is short)
            {
                if ((short)value >= (short)minimum && (short)value <= (short)maximum)
                    return true;
                return false;
            }
            else if (value is uint)
            {
                if ((uint)value >= (uint)minimum && (uint)value <= (uint)maximum)
                    return true;
                return false;
            }
            else if (value is int)
            {
                if ((int)value >= (int)minimum && (int)value <= (int)maximum)
                    return true;
                return false;
            }
            else if (value is ulong)
            {
                if ((ulong)value >= (ulong)minimum && (ulong)value <= (ulong)maximum)
                    return true;
                return false;
            }
            else if (value is long)
            {
                if ((long)value >= (long)minimum && (long)value <= (long)maximum)
                    return true;
                return false;
            }
            else if (value is decimal)
            {
                if ((decimal)value >= (decimal)minimum && (decimal)value <= (decimal)maximum)
                    return true;
                return false;
            }
            else if (value is float)
            {
                // A NaN value fails both comparisons, so it gives false.
                if ((float)value >= (float)minimum && (float)value <= (float)maximum)
                    return true;
                return false;
            }
            else if (value is double)
            {   
                if ((double)value >= (double)minimum && (double)value <= (double)maximum)
                    return true;
                return false;
            }
            // Reached when the value is null or of a type with no branch above.
            throw new Exception("Range Validation rule: Invalid Value for the Comparison");
           
        }
        #endregion
    }
}
