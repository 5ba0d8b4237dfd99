/*
 * Holds one 8-byte MCA parameter record. Bytes 0 to 1 carry the value ID and byte 2 carries the
 * IEC type code. Bytes 3 to 6 carry a 4-byte raw value, and byte 7 carries a CRC-8 over bytes 0 to
 * 6. Records are built either from EEPROM bytes, after checking that CRC, or from a type code and
 * a string value that IECTypeConverter turns into bytes. The string forms are also produced by
 * that converter.
 */
using System;
using System.Text;
using CommUtils;

namespace GalbeVan.MCA
{
    public class ParameterData
    {
        private IECTypeConverter _typeConverter = new IECTypeConverter();
        private MCACRC8 _CRCCalculator = new MCACRC8();

        /// <summary>
        /// The parameter group that created this record; ParameterSet passes itself here while
        /// splitting its data.
        /// </summary>
        public ParameterSet Parent{get;private set;}
        public bool IsDataInvalid { get; private set; }
        public UInt16 ValueID { get; set; }
        public byte IEC_Type { get; set; }
        public byte[] IEC_Value { get; set; }
        public String IEC_TypeString
        {
            get
            {
                return _typeConverter.GetDatatypeNameForUI(IEC_Type);
            }
        }
        /// <summary>
        /// Returns an empty string when there is no raw value. The MCA PIN code parameter is always
        /// shown masked, whatever its stored value.
        /// </summary>
        public String IEC_ValueString
        {
            get
            {
                string retval = string.Empty;
                if (IEC_Value != null)
                {
                    _typeConverter.ConvertToType(IEC_Value, IEC_Type, ref retval);
                }
                if (ValueID == (UInt16)ConstantsDataID.MCAPinCode)
                {
                    retval = "*****";
                }
                return retval;
            }
        }

        /// <summary>
        /// The converted bytes are copied into a fixed 4-byte buffer, so a shorter type such as a
        /// 2-byte integer leaves the upper bytes zero. A conversion longer than 4 bytes makes
        /// Array.Copy throw.
        /// </summary>
        public ParameterData(UInt16 valueID, byte iec_type, string iec_value, ParameterSet parent)
        {
            Parent = parent;
            ValueID = valueID;
            IEC_Type = iec_type;
            byte[] data = new byte[0];
            _typeConverter.ConvertToType(iec_value, IEC_Type, ref data);
            IEC_Value = new byte[4];
            Array.Copy(data, 0, IEC_Value, 0, data.Length);
        }

        public ParameterData(byte[] data, ParameterSet parent)
        {
            Parent = parent;
            // Allocated before the checksum test, so a corrupted record still has a 4-byte zero
            // value and AsByteArray can serialise it.
            IEC_Value = new byte[4];
            if (_CRCCalculator.TestChecksum(data))
            {
                ValueID = BitConverter.ToUInt16(data, 0);
                IEC_Type = data[2];
                Array.Copy(data, 3, IEC_Value, 0, 4);
            }
            else
            {
                IsDataInvalid = true;
            }
        }

        /// <summary>
        /// 2 bytes ID + 1 byte type + 4 bytes value + 1 byte checksum.
        /// </summary>
        public const byte ParameterDataLength = 8;

        public byte[] AsByteArray
        {
            get
            {
                byte[] retvalue = new byte[ParameterDataLength];

                Array.Copy(BitConverter.GetBytes(ValueID), 0, retvalue, 0, 2);
                retvalue[2] = IEC_Type;
                Array.Copy(IEC_Value, 0, retvalue, 3, 4);
                // Byte 7 becomes the checksum of bytes 0 to 6, which is what the byte-array
                // constructor verifies.
                retvalue[retvalue.Length - 1] = _CRCCalculator.CalculateChecksum(retvalue, 0, retvalue.Length - 1);

                return retvalue;
            }
        }
    }
}
