// Stand-in for the maker's communication framework: CommUtils.IECTypeConverter, the conversions
// between IEC-typed values as bytes (little-endian, as the PC holds them after the swap from the
// wire) and as text, with sizes, type tests and validation.
using System;
using System.Globalization;
using System.Text;

namespace CommUtils
{
    public partial class IECTypeConverter
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Unspecified);
        private const string DateFormat = "yyyy-MM-dd";
        private const string TimeOfDayFormat = "HH:mm:ss.fff";
        private const string DateAndTimeFormat = "yyyy-MM-dd HH:mm:ss";

        #region type tests

        /// <summary>Explicit strings: code 800 + length in characters (one byte each), 801..899.</summary>
        public const int ExplicitStringBase = 800;
        public const int ExplicitStringLast = 899;

        public bool IsBaseType(int type)
        {
            return type >= (int)IECDataTypes.BOOL && type <= (int)IECDataTypes.WSTRING
                && type != (int)IECDataTypes.STRING && type != (int)IECDataTypes.WSTRING;
        }

        public bool IsStringType(int type)
        {
            return type == (int)IECDataTypes.STRING || type == (int)IECDataTypes.WSTRING
                || (type > ExplicitStringBase && type <= ExplicitStringLast);
        }

        private static bool IsWide(int type)
        {
            return type == (int)IECDataTypes.WSTRING;
        }

        /// <summary>Encoding of the byte strings (STRING and the explicit strings, which the drive
        /// also reports as STRING): one byte a character, so that an explicit string's size
        /// (type - 800) is its length in characters.</summary>
        private static readonly Encoding ByteText = Encoding.GetEncoding(28591);

        /// <summary>A drive-defined structure type: positive, neither a base nor a string type.</summary>
        public bool IsSpecialType(int type)
        {
            return type > 0 && !IsBaseType(type) && !IsStringType(type);
        }

        public bool IsNumeric(int type)
        {
            switch ((IECDataTypes)type)
            {
                case IECDataTypes.SINT8:
                case IECDataTypes.SINT16:
                case IECDataTypes.SINT32:
                case IECDataTypes.SINT64:
                case IECDataTypes.UINT8:
                case IECDataTypes.UINT16:
                case IECDataTypes.UINT32:
                case IECDataTypes.UINT64:
                case IECDataTypes.REAL:
                case IECDataTypes.LREAL:
                case IECDataTypes.BYTE:
                case IECDataTypes.WORD:
                case IECDataTypes.DWORD:
                case IECDataTypes.LWORD:
                case IECDataTypes.TIME:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Types whose text sorts by value in a table (numbers and times).</summary>
        public bool isTableComparableFormat(int type)
        {
            return IsNumeric(type);
        }

        #endregion

        #region sizes and names

        /// <summary>Byte size of a value of the type; 0 for STRING and WSTRING (their size comes
        /// with the value) and for special or unknown types.</summary>
        public int GetIECSize(int type)
        {
            switch ((IECDataTypes)type)
            {
                case IECDataTypes.BOOL:
                case IECDataTypes.SINT8:
                case IECDataTypes.UINT8:
                case IECDataTypes.BYTE:
                    return 1;
                case IECDataTypes.SINT16:
                case IECDataTypes.UINT16:
                case IECDataTypes.WORD:
                    return 2;
                case IECDataTypes.SINT32:
                case IECDataTypes.UINT32:
                case IECDataTypes.DWORD:
                case IECDataTypes.REAL:
                case IECDataTypes.TIME:
                case IECDataTypes.DATE:
                case IECDataTypes.TIME_OF_DAY:
                case IECDataTypes.DATE_AND_TIME:
                    return 4;
                case IECDataTypes.SINT64:
                case IECDataTypes.UINT64:
                case IECDataTypes.LWORD:
                case IECDataTypes.LREAL:
                    return 8;
            }
            if (type > ExplicitStringBase && type <= ExplicitStringLast)
            {
                return type - ExplicitStringBase;
            }
            return 0;
        }

        public int GetTypeSize(int type)
        {
            return GetIECSize(type);
        }

        /// <summary>Element type of a string type (a byte or a 16-bit character); a base type is
        /// its own element.</summary>
        public int GetElementType(int type)
        {
            if (IsWide(type))
            {
                return (int)IECDataTypes.WORD;
            }
            if (IsStringType(type))
            {
                return (int)IECDataTypes.BYTE;
            }
            return type;
        }

        /// <summary>Name of a type code ("SINT16", "STRING", "STRING20" for an explicit string);
        /// the number for an unknown code.</summary>
        public string IecToString(int type)
        {
            if (type >= (int)IECDataTypes.BOOL && type <= (int)IECDataTypes.WSTRING)
            {
                return ((IECDataTypes)type).ToString();
            }
            if (type > ExplicitStringBase && type <= ExplicitStringLast)
            {
                return "STRING" + (type - ExplicitStringBase);
            }
            return type.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Type code of a name written by IecToString; -1 if the name is unknown.</summary>
        public short IecToShort(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return -1;
            }
            name = name.Trim().ToUpperInvariant();
            IECDataTypes type;
            if (!char.IsDigit(name[0]) && Enum.TryParse(name, out type) && Enum.IsDefined(typeof(IECDataTypes), type))
            {
                return (short)type;
            }
            int length;
            if (name.StartsWith("STRING") && int.TryParse(name.Substring(6), NumberStyles.Integer, CultureInfo.InvariantCulture, out length)
                && length > 0 && length <= ExplicitStringLast - ExplicitStringBase)
            {
                return (short)(ExplicitStringBase + length);
            }
            short code;
            if (short.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
            {
                return code;
            }
            return -1;
        }

        /// <summary>Type name shown to the user.</summary>
        public string GetDatatypeNameForUI(int type)
        {
            if (IsSpecialType(type))
            {
                return "STRUCT" + type.ToString(CultureInfo.InvariantCulture);
            }
            return IecToString(type);
        }

        #endregion

        #region bytes to text

        public bool ConvertToType(byte[] value, int type, ref string result)
        {
            if (value == null)
            {
                return false;
            }
            return ConvertToType(value, 0, value.Length, type, ref result);
        }

        /// <summary>Text of the value of the given type that starts at offset in data.</summary>
        public bool ConvertToType(byte[] data, int offset, int size, int type, ref string result)
        {
            try
            {
                if (data == null || offset < 0)
                {
                    return false;
                }
                if (IsStringType(type))
                {
                    int length = Math.Min(size, data.Length - offset);
                    if (length < 0)
                    {
                        return false;
                    }
                    string text = IsWide(type)
                        ? Encoding.Unicode.GetString(data, offset, length - (length % 2))
                        : ByteText.GetString(data, offset, length);
                    int end = text.IndexOf('\0');
                    result = end >= 0 ? text.Substring(0, end) : text;
                    return true;
                }
                int needed = GetIECSize(type);
                if (needed == 0 || data.Length - offset < needed)
                {
                    return false;
                }
                switch ((IECDataTypes)type)
                {
                    case IECDataTypes.BOOL: result = data[offset] != 0 ? "1" : "0"; break;
                    case IECDataTypes.SINT8: result = ((sbyte)data[offset]).ToString(CultureInfo.InvariantCulture); break;
                    case IECDataTypes.UINT8:
                    case IECDataTypes.BYTE: result = data[offset].ToString(CultureInfo.InvariantCulture); break;
                    case IECDataTypes.SINT16: result = BitConverter.ToInt16(data, offset).ToString(CultureInfo.InvariantCulture); break;
                    case IECDataTypes.UINT16:
                    case IECDataTypes.WORD: result = BitConverter.ToUInt16(data, offset).ToString(CultureInfo.InvariantCulture); break;
                    case IECDataTypes.SINT32:
                    case IECDataTypes.TIME: result = BitConverter.ToInt32(data, offset).ToString(CultureInfo.InvariantCulture); break;
                    case IECDataTypes.UINT32:
                    case IECDataTypes.DWORD: result = BitConverter.ToUInt32(data, offset).ToString(CultureInfo.InvariantCulture); break;
                    case IECDataTypes.SINT64: result = BitConverter.ToInt64(data, offset).ToString(CultureInfo.InvariantCulture); break;
                    case IECDataTypes.UINT64:
                    case IECDataTypes.LWORD: result = BitConverter.ToUInt64(data, offset).ToString(CultureInfo.InvariantCulture); break;
                    case IECDataTypes.REAL: result = BitConverter.ToSingle(data, offset).ToString("R", CultureInfo.InvariantCulture); break;
                    case IECDataTypes.LREAL: result = BitConverter.ToDouble(data, offset).ToString("R", CultureInfo.InvariantCulture); break;
                    case IECDataTypes.DATE: result = Epoch.AddDays(BitConverter.ToUInt32(data, offset)).ToString(DateFormat, CultureInfo.InvariantCulture); break;
                    case IECDataTypes.TIME_OF_DAY: result = Epoch.AddMilliseconds(BitConverter.ToUInt32(data, offset)).ToString(TimeOfDayFormat, CultureInfo.InvariantCulture); break;
                    case IECDataTypes.DATE_AND_TIME: result = Epoch.AddSeconds(BitConverter.ToUInt32(data, offset)).ToString(DateAndTimeFormat, CultureInfo.InvariantCulture); break;
                    default: return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region text to bytes

        /// <summary>Bytes of the text as a value of the given type.</summary>
        public bool ConvertToType(string value, int type, ref byte[] result)
        {
            object parsed;
            string error;
            if (!TryParse(type, value, out parsed, out error))
            {
                return false;
            }
            result = ToBytes(type, parsed);
            return result != null;
        }

        /// <summary>Bytes of a string of a string type: an explicit string padded with zeros to
        /// its size, STRING and WSTRING as long as the text with a closing zero.</summary>
        public byte[] StringToBinary(string value, int type)
        {
            byte[] text = IsWide(type) ? Encoding.Unicode.GetBytes(value ?? string.Empty) : ByteText.GetBytes(value ?? string.Empty);
            int size = GetIECSize(type);
            if (size == 0)
            {
                size = text.Length + (IsWide(type) ? 2 : 1);
            }
            byte[] result = new byte[size];
            Array.Copy(text, result, Math.Min(size, text.Length));
            return result;
        }

        private byte[] ToBytes(int type, object value)
        {
            if (IsStringType(type))
            {
                return StringToBinary((string)value, type);
            }
            switch ((IECDataTypes)type)
            {
                case IECDataTypes.BOOL: return new byte[] { (bool)value ? (byte)1 : (byte)0 };
                case IECDataTypes.SINT8: return new byte[] { unchecked((byte)(sbyte)value) };
                case IECDataTypes.UINT8:
                case IECDataTypes.BYTE: return new byte[] { (byte)value };
                case IECDataTypes.SINT16: return BitConverter.GetBytes((short)value);
                case IECDataTypes.UINT16:
                case IECDataTypes.WORD: return BitConverter.GetBytes((ushort)value);
                case IECDataTypes.SINT32:
                case IECDataTypes.TIME: return BitConverter.GetBytes((int)value);
                case IECDataTypes.UINT32:
                case IECDataTypes.DWORD: return BitConverter.GetBytes((uint)value);
                case IECDataTypes.SINT64: return BitConverter.GetBytes((long)value);
                case IECDataTypes.UINT64:
                case IECDataTypes.LWORD: return BitConverter.GetBytes((ulong)value);
                case IECDataTypes.REAL: return BitConverter.GetBytes((float)value);
                case IECDataTypes.LREAL: return BitConverter.GetBytes((double)value);
                case IECDataTypes.DATE: return BitConverter.GetBytes((uint)((DateTime)value - Epoch).TotalDays);
                case IECDataTypes.TIME_OF_DAY: return BitConverter.GetBytes((uint)((DateTime)value).TimeOfDay.TotalMilliseconds);
                case IECDataTypes.DATE_AND_TIME: return BitConverter.GetBytes((uint)((DateTime)value - Epoch).TotalSeconds);
            }
            return null;
        }

        #endregion

        #region validation

        /// <summary>Parses text as a value of the type: the CLR value on success, else the reason.</summary>
        public bool ValidateValue(int type, string value, ref object parsedValue, out string errorText)
        {
            object parsed;
            if (TryParse(type, value, out parsed, out errorText))
            {
                parsedValue = parsed;
                return true;
            }
            return false;
        }

        /// <summary>Parses text as a value of the type; the result has the type's CLR type
        /// (sbyte, short, int, long, byte, ushort, uint, ulong, float, double, bool, DateTime or string).</summary>
        public bool TryConvert(int type, string value, out object result)
        {
            string error;
            return TryParse(type, value, out result, out error);
        }

        private bool TryParse(int type, string text, out object result, out string error)
        {
            result = null;
            error = string.Empty;
            if (text == null)
            {
                error = "No value.";
                return false;
            }
            if (IsStringType(type))
            {
                int max = GetIECSize(type) == 0 ? int.MaxValue : GetIECSize(type);
                if (text.Length > max)
                {
                    error = "Text is longer than " + max + " characters.";
                    return false;
                }
                result = text;
                return true;
            }
            string s = text.Trim();
            NumberStyles integer = NumberStyles.Integer;
            CultureInfo inv = CultureInfo.InvariantCulture;
            bool hex = s.StartsWith("16#", StringComparison.Ordinal) || s.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
            string digits = hex ? s.Substring(s.StartsWith("16#") ? 3 : 2).Replace("_", "") : s;
            if (hex)
            {
                integer = NumberStyles.AllowHexSpecifier;
            }
            bool ok;
            switch ((IECDataTypes)type)
            {
                case IECDataTypes.BOOL:
                    if (s == "1" || s.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) { result = true; return true; }
                    if (s == "0" || s.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) { result = false; return true; }
                    error = "Value must be 0 or 1.";
                    return false;
                case IECDataTypes.SINT8: { sbyte v; ok = sbyte.TryParse(digits, integer, inv, out v); result = v; break; }
                case IECDataTypes.UINT8:
                case IECDataTypes.BYTE: { byte v; ok = byte.TryParse(digits, integer, inv, out v); result = v; break; }
                case IECDataTypes.SINT16: { short v; ok = short.TryParse(digits, integer, inv, out v); result = v; break; }
                case IECDataTypes.UINT16:
                case IECDataTypes.WORD: { ushort v; ok = ushort.TryParse(digits, integer, inv, out v); result = v; break; }
                case IECDataTypes.SINT32:
                case IECDataTypes.TIME: { int v; ok = int.TryParse(digits, integer, inv, out v); result = v; break; }
                case IECDataTypes.UINT32:
                case IECDataTypes.DWORD: { uint v; ok = uint.TryParse(digits, integer, inv, out v); result = v; break; }
                case IECDataTypes.SINT64: { long v; ok = long.TryParse(digits, integer, inv, out v); result = v; break; }
                case IECDataTypes.UINT64:
                case IECDataTypes.LWORD: { ulong v; ok = ulong.TryParse(digits, integer, inv, out v); result = v; break; }
                case IECDataTypes.REAL: { double d = 0; ok = !hex && TryParseReal(s, out d) && !float.IsInfinity((float)d); result = ok ? (object)(float)d : null; break; }
                case IECDataTypes.LREAL: { double d = 0; ok = !hex && TryParseReal(s, out d); result = d; break; }
                case IECDataTypes.DATE: { DateTime v; ok = DateTime.TryParseExact(s, DateFormat, inv, DateTimeStyles.None, out v) && v >= Epoch; result = v; break; }
                case IECDataTypes.TIME_OF_DAY: { DateTime v; ok = DateTime.TryParseExact(s, new[] { TimeOfDayFormat, "HH:mm:ss", "HH:mm" }, inv, DateTimeStyles.None, out v); result = v; break; }
                case IECDataTypes.DATE_AND_TIME: { DateTime v; ok = DateTime.TryParseExact(s, DateAndTimeFormat, inv, DateTimeStyles.None, out v) && v >= Epoch; result = v; break; }
                default:
                    error = "Type " + type + " is not a base type.";
                    return false;
            }
            if (!ok)
            {
                result = null;
                error = "'" + text + "' is not a valid " + IecToString(type) + " value.";
            }
            return ok;
        }

        /// <summary>A real number in invariant or current culture notation.</summary>
        private static bool TryParseReal(string s, out double value)
        {
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                || double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }

        #endregion
    }
}
