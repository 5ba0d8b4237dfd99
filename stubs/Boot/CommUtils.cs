// Stand-in for the IEC type conversion of the maker's communication framework: the members of
// CommUtils.IECTypeConverter that 006 and 005 call under other names (joined to the conversions in
// stubs/Comm), and CommUtils.CConvert (hex and decimal 16-bit values of command files).
using System;
using System.Globalization;
using System.Text;

namespace CommUtils
{
    /// <summary>
    /// The members 006 and 005 call under their other names, on the conversions of the
    /// framework stand-in (stubs/Comm).
    /// </summary>
    public partial class IECTypeConverter
    {
        /// <summary>Size in bytes of one value of the type.</summary>
        public int c68468149207a9b1e6d305e1776f44a66(int code)
        {
            return GetTypeSize(code);
        }

        /// <summary>Element type of a string type; a base type is its own element.</summary>
        public int c2d2d719270fa61b2441b7aa22764cd88(int code)
        {
            return GetElementType(code);
        }

        /// <summary>Text of a number, invariant culture.</summary>
        public string c32cef09ab8bf4bb9ea1bc0d70d33b633(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Number from text, invariant culture.</summary>
        public double c81fc7deaff59a3aedc292832f265abd0(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>Encodes text as a value of the type.</summary>
        public bool c804aa5089af91313831752861538a48c(string text, int code, ref byte[] encoded)
        {
            return ConvertToType(text, code, ref encoded);
        }

        /// <summary>Decodes a value of the type to text.</summary>
        public bool c804aa5089af91313831752861538a48c(byte[] data, int code, ref string text)
        {
            return ConvertToType(data, code, ref text);
        }
    }

    public static partial class CConvert
    {
        /// <summary>
        /// Reads a 16-bit value written in hex ("0x1A", "1A") into value; false when it is not one.
        /// </summary>
        public static bool ToUIntegerHex(string text, ref ushort value)
        {
            string digits = text.Trim();
            if (digits.StartsWith("0x") || digits.StartsWith("0X"))
            {
                digits = digits.Substring(2);
            }
            ushort parsed;
            if (!ushort.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsed))
            {
                return false;
            }
            value = parsed;
            return true;
        }

        /// <summary>
        /// A 16-bit value from decimal text, or hex text with the 0x prefix.
        /// </summary>
        public static ushort ToComInteger(string text)
        {
            string digits = text.Trim();
            if (digits.StartsWith("0x") || digits.StartsWith("0X"))
            {
                return ushort.Parse(digits.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return ushort.Parse(digits, CultureInfo.InvariantCulture);
        }
    }
}
