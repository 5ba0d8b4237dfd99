// Stand-in for the IEC type conversion of the maker's communication framework
// (CommUtils.IECTypeConverter, CommUtils.CConvert): IEC 61131 elementary types by code, name and
// size, values converted between text and little-endian bytes. Only the members 006 and 013 call;
// declared partial so the framework stand-in on branch comm can join it.
using System;
using System.Globalization;
using System.Text;

namespace CommUtils
{
    public partial class IECTypeConverter
    {
        /// <summary>
        /// Codes 1..21 are elementary types; an array of a type is 0x100 plus the element code.
        /// </summary>
        private static readonly string[] s_names =
        {
            "", "BOOL", "SINT", "INT", "DINT", "LINT", "USINT", "UINT", "UDINT", "ULINT", "REAL", "LREAL",
            "TIME", "DATE", "TOD", "DT", "STRING", "BYTE", "WORD", "DWORD", "LWORD", "WSTRING"
        };

        private static readonly int[] s_sizes =
        {
            0, 1, 1, 2, 4, 8, 1, 2, 4, 8, 4, 8, 4, 4, 4, 8, 0, 1, 2, 4, 8, 0
        };

        public const int ArrayFlag = 0x100;

        private string BootTypeName(int code)
        {
            int element = code & 0xFF;
            if (element <= 0 || element >= s_names.Length)
            {
                return string.Empty;
            }
            return (code & ArrayFlag) != 0 ? "ARRAY_OF_" + s_names[element] : s_names[element];
        }

        private int BootTypeCode(string name)
        {
            string text = name.ToUpperInvariant();
            int flag = 0;
            if (text.StartsWith("ARRAY_OF_"))
            {
                flag = ArrayFlag;
                text = text.Substring(9);
            }
            int index = Array.IndexOf(s_names, text);
            return index <= 0 ? -1 : index | flag;
        }

        private int BootTypeSize(int code)
        {
            int element = code & 0xFF;
            return element < s_sizes.Length ? s_sizes[element] : 0;
        }

        private int BootElementType(int code)
        {
            return code & 0xFF;
        }

        /// <summary>Size in bytes of one value of the type.</summary>
        public int c68468149207a9b1e6d305e1776f44a66(int code)
        {
            return BootTypeSize(code);
        }

        /// <summary>Element type of an array type.</summary>
        public int c2d2d719270fa61b2441b7aa22764cd88(int code)
        {
            return BootElementType(code);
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

        /// <summary>Encodes text as a value of the type, little-endian.</summary>
        public bool c804aa5089af91313831752861538a48c(string text, int code, ref byte[] encoded)
        {
            try
            {
                int element = code & 0xFF;
                switch (BootTypeName(element))
                {
                    case "STRING": encoded = Encoding.ASCII.GetBytes(text); return true;
                    case "WSTRING": encoded = Encoding.Unicode.GetBytes(text); return true;
                    case "BOOL": encoded = new byte[] { (byte)(text == "1" || text.ToLower() == "true" ? 1 : 0) }; return true;
                    case "REAL": encoded = BitConverter.GetBytes(float.Parse(text, CultureInfo.InvariantCulture)); break;
                    case "LREAL": encoded = BitConverter.GetBytes(double.Parse(text, CultureInfo.InvariantCulture)); break;
                    case "SINT": case "INT": case "DINT": case "LINT": case "TIME":
                        encoded = BitConverter.GetBytes(long.Parse(text, CultureInfo.InvariantCulture)); break;
                    default:
                        encoded = BitConverter.GetBytes(ulong.Parse(text, CultureInfo.InvariantCulture)); break;
                }
                int size = BootTypeSize(element);
                if (size == 0)
                {
                    return false;
                }
                if (!BitConverter.IsLittleEndian)
                {
                    Array.Reverse(encoded);
                }
                Array.Resize(ref encoded, size);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Decodes a little-endian value of the type to text.</summary>
        public bool c804aa5089af91313831752861538a48c(byte[] data, int code, ref string text)
        {
            try
            {
                int element = code & 0xFF;
                string name = BootTypeName(element);
                if (name == "STRING") { text = Encoding.ASCII.GetString(data).TrimEnd('\0'); return true; }
                if (name == "WSTRING") { text = Encoding.Unicode.GetString(data).TrimEnd('\0'); return true; }
                int size = BootTypeSize(element);
                if (size == 0 || data.Length < size)
                {
                    return false;
                }
                byte[] buffer = new byte[8];
                Array.Copy(data, buffer, size);
                switch (name)
                {
                    case "REAL": text = BitConverter.ToSingle(buffer, 0).ToString(CultureInfo.InvariantCulture); return true;
                    case "LREAL": text = BitConverter.ToDouble(buffer, 0).ToString(CultureInfo.InvariantCulture); return true;
                    case "BOOL": text = buffer[0] != 0 ? "1" : "0"; return true;
                    case "SINT": case "INT": case "DINT": case "LINT": case "TIME":
                        long value = BitConverter.ToInt64(buffer, 0);
                        int shift = 64 - 8 * size;
                        text = ((value << shift) >> shift).ToString(CultureInfo.InvariantCulture);
                        return true;
                    default:
                        text = BitConverter.ToUInt64(buffer, 0).ToString(CultureInfo.InvariantCulture);
                        return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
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

namespace VFC.CommUtils
{
    /// <summary>
    /// The same conversions under the framework's other namespace.
    /// </summary>
    public partial class IECTypeConverter : global::CommUtils.IECTypeConverter
    {
    }
}
