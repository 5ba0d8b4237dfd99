// Stand-in for the maker's communication framework: the value range of an IEC type as
// CommUtils.IECTypeConverter gives it (GetMinValue, GetMaxValue), by the type codes of IECDataTypes.
namespace CommUtils
{
    public partial class IECTypeConverter
    {
        /// <summary>Smallest value of a numeric or bit type; 0 for the other types.</summary>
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
            }
            return 0;
        }

        /// <summary>Largest value of a numeric or bit type (a time in milliseconds for TIME); 0 for
        /// the other types.</summary>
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
                case IECDataTypes.TIME: return uint.MaxValue;
                case IECDataTypes.UINT64:
                case IECDataTypes.LWORD: return ulong.MaxValue;
                case IECDataTypes.REAL: return float.MaxValue;
                case IECDataTypes.LREAL: return double.MaxValue;
            }
            return 0;
        }
    }
}
