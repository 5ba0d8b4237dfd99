// Stand-in for the maker's IEC 61131 value converter (CommUtils.IECTypeConverter): the one
// conversion FileHandler.VBNFile calls, from the raw little-endian bytes of a value and its IEC
// type code (BOOL 1, SINT 2, INT 3, DINT 4, LINT 5, USINT 6, UINT 7, UDINT 8, ULINT 9, REAL 10,
// LREAL 11, STRING 16, BYTE 17, WORD 18, DWORD 19, LWORD 20) to its text. The communication
// stand-in (stubs/Comm) owns the rest of this class.
using System;
using System.Globalization;
using System.Text;

namespace CommUtils
{
    public partial class IECTypeConverter
    {
        /// <summary>
        /// Converts the bytes of one value to its text; false for an unknown type or too few bytes.
        /// </summary>
        public bool c63dbdce511fc05db0064f0a413efe684(byte[] data, int iecType, ref string value)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            int need;
            switch (iecType)
            {
                case 1: case 2: case 6: case 17: need = 1; break;
                case 3: case 7: case 18: need = 2; break;
                case 4: case 8: case 10: case 19: need = 4; break;
                case 5: case 9: case 11: case 20: need = 8; break;
                case 16: need = 0; break;
                default: return false;
            }
            if (data == null || data.Length < need)
                return false;
            switch (iecType)
            {
                case 1: value = (data[0] != 0) ? "1" : "0"; break;
                case 2: value = ((sbyte)data[0]).ToString(inv); break;
                case 3: value = BitConverter.ToInt16(data, 0).ToString(inv); break;
                case 4: value = BitConverter.ToInt32(data, 0).ToString(inv); break;
                case 5: value = BitConverter.ToInt64(data, 0).ToString(inv); break;
                case 6: case 17: value = data[0].ToString(inv); break;
                case 7: case 18: value = BitConverter.ToUInt16(data, 0).ToString(inv); break;
                case 8: case 19: value = BitConverter.ToUInt32(data, 0).ToString(inv); break;
                case 9: case 20: value = BitConverter.ToUInt64(data, 0).ToString(inv); break;
                case 10: value = BitConverter.ToSingle(data, 0).ToString("R", inv); break;
                case 11: value = BitConverter.ToDouble(data, 0).ToString("R", inv); break;
                case 16: value = Encoding.ASCII.GetString(data).TrimEnd('\0'); break;
            }
            return true;
        }
    }
}
