// Stand-in for the maker's communication framework: the members of CommUtils.IECTypeConverter that
// present a monitored value by its IEC type (the value as the type holds it, and as a technological
// factor) and give the value range of a type.
using System;
using System.Globalization;

namespace CommUtils
{
    public partial class IECTypeConverter
    {
        /// <summary>
        /// The value as the IEC type holds it: rounded and limited to the range of an integer
        /// type, TRUE/FALSE for BOOL, unchanged for REAL and LREAL.
        /// </summary>
        public string Present(double value, int type)
        {
            switch ((IECDataTypes)type)
            {
                case IECDataTypes.BOOL:
                    return value != 0 ? "TRUE" : "FALSE";
                case IECDataTypes.REAL:
                    return ((float)value).ToString(CultureInfo.CurrentCulture);
                case IECDataTypes.LREAL:
                    return value.ToString(CultureInfo.CurrentCulture);
            }
            if (!IsNumeric(type))
                return value.ToString(CultureInfo.CurrentCulture);
            double limited = Math.Max(GetMinValue(type), Math.Min(GetMaxValue(type), Math.Round(value)));
            return limited.ToString("0", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The value as a technological factor in percent: 16-bit types give 100 % at 0x4000,
        /// 32-bit types at 0x40000000; other types are presented as they are.
        /// </summary>
        public string PresentFactor(double value, int type)
        {
            double full;
            switch ((IECDataTypes)type)
            {
                case IECDataTypes.SINT16:
                case IECDataTypes.UINT16:
                case IECDataTypes.WORD:
                    full = 0x4000;
                    break;
                case IECDataTypes.SINT32:
                case IECDataTypes.UINT32:
                case IECDataTypes.DWORD:
                    full = 0x40000000;
                    break;
                default:
                    return Present(value, type);
            }
            return (value * 100.0 / full).ToString("0.###", CultureInfo.CurrentCulture) + " %";
        }

        /// <summary>Smallest value of a numeric IEC type; 0 for the others.</summary>
        public double GetMinValue(int type)
        {
            switch ((IECDataTypes)type)
            {
                case IECDataTypes.SINT8: return sbyte.MinValue;
                case IECDataTypes.SINT16: return short.MinValue;
                case IECDataTypes.SINT32: return int.MinValue;
                case IECDataTypes.SINT64: return long.MinValue;
                case IECDataTypes.REAL: return float.MinValue;
                case IECDataTypes.LREAL: return double.MinValue;
                default: return 0;
            }
        }

        /// <summary>Largest value of a numeric IEC type; 0 for the others.</summary>
        public double GetMaxValue(int type)
        {
            switch ((IECDataTypes)type)
            {
                case IECDataTypes.BOOL: return 1;
                case IECDataTypes.SINT8: return sbyte.MaxValue;
                case IECDataTypes.SINT16: return short.MaxValue;
                case IECDataTypes.SINT32: return int.MaxValue;
                case IECDataTypes.SINT64: return long.MaxValue;
                case IECDataTypes.UINT8:
                case IECDataTypes.BYTE: return byte.MaxValue;
                case IECDataTypes.UINT16:
                case IECDataTypes.WORD: return ushort.MaxValue;
                case IECDataTypes.UINT32:
                case IECDataTypes.DWORD:
                case IECDataTypes.TIME:
                case IECDataTypes.DATE:
                case IECDataTypes.TIME_OF_DAY:
                case IECDataTypes.DATE_AND_TIME: return uint.MaxValue;
                case IECDataTypes.UINT64:
                case IECDataTypes.LWORD: return ulong.MaxValue;
                case IECDataTypes.REAL: return float.MaxValue;
                case IECDataTypes.LREAL: return double.MaxValue;
                default: return 0;
            }
        }
    }
}
