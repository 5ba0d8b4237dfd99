/*
 * Converts a 17-byte MCA parameter-set header to and from its fields. Byte 0 holds the set type
 * and byte 1 the control type. Seven UInt16 values follow at offsets 2 to 15, in BitConverter's
 * host byte order. Byte 16 holds a CRC-8 over bytes 0 to 15. Parsing checks that CRC first, and
 * serialising recomputes it.
 */
using System;
using System.Text;
using CommUtils;

namespace GalbeVan.MCA
{
    public class MemoryHeader
    {
        /// <summary>
        /// Used both to verify incoming header bytes and to stamp the checksum byte in AsByteArray.
        /// </summary>
        private MCACRC8 CRCCalculator = new MCACRC8();

        public byte ParameterSetType { get; set; }
        public byte ControlType { get; set; }
        public UInt16 SystemID { get; set; }
        public UInt16 SystemVersion { get; set; }
        public UInt16 AppID { get; set; }
        public UInt16 AppVersion { get; set; }
        public UInt16 SystemParameterCount { get; set; }
        public UInt16 ApplicationParameterCount { get; set; }
        public UInt16 Reserved { get; set; }
        /// <summary>
        /// Set only by the byte-array constructor when the checksum fails; all numeric fields then
        /// keep their default of zero.
        /// </summary>
        public bool IsDataInvalid { get; private set; }

        public MemoryHeader()
        {
        }

        /// <summary>
        /// Expects at least 16 readable bytes, since the last field is read at offset 14. On a
        /// checksum mismatch nothing is parsed.
        /// </summary>
        public MemoryHeader(byte[] data)
        {
            if (CRCCalculator.TestChecksum(data))
            {
                ParameterSetType = data[0];
                ControlType = data[1];
                SystemID = BitConverter.ToUInt16(data, 2);
                SystemVersion = BitConverter.ToUInt16(data, 4);
                AppID = BitConverter.ToUInt16(data, 6);
                AppVersion = BitConverter.ToUInt16(data, 8);
                SystemParameterCount = BitConverter.ToUInt16(data, 10);
                ApplicationParameterCount = BitConverter.ToUInt16(data, 12);
                Reserved = BitConverter.ToUInt16(data, 14);
            }
            else
            {
                IsDataInvalid = true;
            }
        }

        /// <summary>
        /// Sixteen data bytes plus one checksum byte; MemoryParser also uses it as the read length
        /// at the header address.
        /// </summary>
        public const byte HeaderDataLength = 17;

        public byte[] AsByteArray
        {
            get
            {
                byte[] retvalue = new byte[HeaderDataLength];
                retvalue[0] = ParameterSetType;
                retvalue[1] = ControlType;

                Array.Copy(BitConverter.GetBytes(SystemID), 0, retvalue, 2, 2);
                Array.Copy(BitConverter.GetBytes(SystemVersion), 0, retvalue, 4, 2);
                Array.Copy(BitConverter.GetBytes(AppID), 0, retvalue, 6, 2);
                Array.Copy(BitConverter.GetBytes(AppVersion), 0, retvalue, 8, 2);
                Array.Copy(BitConverter.GetBytes(SystemParameterCount), 0, retvalue, 10, 2);
                Array.Copy(BitConverter.GetBytes(ApplicationParameterCount), 0, retvalue, 12, 2);
                Array.Copy(BitConverter.GetBytes(Reserved), 0, retvalue, 14, 2);
                // The checksum is computed over bytes 0 to 15 and written at index 16, so a header
                // round-tripped through this property passes TestChecksum in the byte-array
                // constructor.
                retvalue[retvalue.Length - 1] = CRCCalculator.CalculateChecksum(retvalue, 0, retvalue.Length-1);

                return retvalue;
            }
        }
    }
}
