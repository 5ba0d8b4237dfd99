// Stand-in for part of the maker's communication framework: CommUtils.CConvert (hex and decimal
// 16-bit values of command files).
using System;
using System.Globalization;
using System.Text;

namespace CommUtils
{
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
