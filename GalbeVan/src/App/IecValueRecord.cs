/*
 * Holds one parameter value as an ID, an IEC type byte and a value buffer, tied to the
 * ParameterSetBase that owns it. A record is built either from text, which IECTypeConverter turns
 * into bytes, or from a raw block checked with Crc16. RawBytes writes the fields back into a block
 * that ends in a CRC byte, and DisplayValue turns the buffer back into text.
 */
namespace App
{
    using System;
    using CommUtils;

    public class IecValueRecord
    {
        #region Constants

        /// <summary>
        /// Size of a record in bytes
        /// </summary>
        public const byte FixedLength = 0x08;

        #endregion

        #region Private Fields

        /// <summary>
        /// Reference to the set containing this record
        /// </summary>
        private ParameterSetBase parent;

        /// <summary>
        /// True if data is invalid
        /// </summary>
        private bool isDataInvalid;

        /// <summary>
        /// These three fields are the record's content, and RawBytes serializes them in this order:
        /// ID, type, value.
        /// </summary>
        private ushort valueId;
        private byte iecType;
        private byte[] iecValue;

        private IECTypeConverter converter = new IECTypeConverter();

        private Crc16 crc = new Crc16();

        #endregion

        public IecValueRecord(ushort valueId, byte iecType, string value, ParameterSetBase parent)
        {
            Parent = parent;
            ValueID = valueId;
            IEC_Type = iecType;

            // The buffer is passed to TryConvert by ref, so the converter may fill it or hand back
            // another array. The copy below uses the length of whichever array comes back.
            byte[] bytes = new byte[ResourceReader.ReadInt32(10625)];
            bool converted = converter.TryConvert(value, IEC_Type, ref bytes);

            IEC_Value = new byte[ResourceReader.ReadInt32(10629)];
            // Array.Copy throws if bytes holds more than IEC_Value can take from the destination
            // offset, so the configured lengths must fit each other.
            Array.Copy(bytes, ResourceReader.ReadInt32(10633), IEC_Value, ResourceReader.ReadInt32(10637), bytes.Length);
        }

        public IecValueRecord(byte[] data, ParameterSetBase parent)
        {
            converter = new IECTypeConverter();
            crc = new Crc16();

            Parent = parent;
            IEC_Value = new byte[ResourceReader.ReadInt32(10641)];

            // If the CRC check fails, ValueID and IEC_Type stay zero and IEC_Value stays a
            // zero-filled buffer; only IsDataInvalid records the failure.
            if (crc.IsValid(data))
            {
                // BitConverter reads the ID in the machine's byte order, which matches what
                // RawBytes writes with GetBytes on the same machine.
                ValueID = BitConverter.ToUInt16(data, ResourceReader.ReadInt32(10645));
                IEC_Type = data[ResourceReader.ReadInt32(10649)];
                Array.Copy(data, ResourceReader.ReadInt32(10653), IEC_Value, ResourceReader.ReadInt32(10657), ResourceReader.ReadInt32(10661));
            }
            else
            {
                IsDataInvalid = ResourceReader.ReadInt32(10665) != 0;
            }
        }

        #region Getters/Setters

        public ParameterSetBase Parent
        {
            get { return parent; }
            private set { parent = value; }
        }

        public bool IsDataInvalid
        {
            get { return isDataInvalid; }
            private set { isDataInvalid = value; }
        }
        public ushort ValueID
        {
            get { return valueId; }
            set { valueId = value; }
        }

        public byte IEC_Type
        {
            get { return iecType; }
            set { iecType = value; }
        }

        public byte[] IEC_Value
        {
            get { return iecValue; }
            set { iecValue = value; }
        }

        public string IecTypeName
        {
            get { return converter.GetTypeName(IEC_Type); }
        }

        public string DisplayValue
        {
            get
            {
                string text = string.Empty;

                if (IEC_Value != null)
                {
                    bool converted = converter.TryConvert(IEC_Value, IEC_Type, ref text);
                }

                // A ValueID equal to the configured ID replaces the converted text with a fixed
                // resource string, even when conversion succeeded.
                if (ValueID == ResourceReader.ReadInt32(10577))
                {
                    text = StringResources.ReadString(16661);
                }

                return text;
            }
        }

        #endregion

        #region Methods

        public byte[] RawBytes
        {
            get
            {
                byte[] bytes = new byte[ResourceReader.ReadInt32(10581)];

                Array.Copy(BitConverter.GetBytes(ValueID), ResourceReader.ReadInt32(10585), bytes, ResourceReader.ReadInt32(10589), ResourceReader.ReadInt32(10593));
                bytes[ResourceReader.ReadInt32(10597)] = IEC_Type;
                // A null IEC_Value makes Array.Copy throw here, although DisplayValue accepts
                // null.
                Array.Copy(IEC_Value, ResourceReader.ReadInt32(10601), bytes, ResourceReader.ReadInt32(10605), ResourceReader.ReadInt32(10609));

                bytes[bytes.Length - ResourceReader.ReadInt32(10613)] = crc.Calculate(bytes, ResourceReader.ReadInt32(10617), bytes.Length - ResourceReader.ReadInt32(10621));

                return bytes;
            }
        }

        #endregion
    }
}
