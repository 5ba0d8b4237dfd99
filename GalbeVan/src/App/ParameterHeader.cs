/*
 * Represents the fixed header of a parameter set: a set type, a control type and seven 16-bit
 * values, among them the system and application parameter counts, followed by a CRC byte. A header
 * is either created empty and filled through its setters, or parsed from a block that must pass
 * Crc16.IsValid. RawBytes turns the current fields back into a block that ends in a newly computed
 * CRC. ParameterReader.ReadParameterSet parses the header first and uses its counts to size the
 * data read that follows.
 */
namespace App
{
    using System;

    public class ParameterHeader
    {
        #region Constants

        /// <summary>
        /// Size of the header in bytes
        /// </summary>
        public const byte HeaderSize = 0x11;

        #endregion

        #region Private Fields

        /// <summary>
        /// Fields are listed in the order that RawBytes lays them out and the parsing constructor
        /// reads them.
        /// </summary>
        private byte parameterSetType;

        private byte controlType;

        private ushort systemId;

        private ushort systemVersion;

        private ushort appId;

        private ushort appVersion;

        private ushort systemParameterCount;

        private ushort applicationParameterCount;

        private ushort reserved;

        /// <summary>
        /// True if data is invalid
        /// </summary>
        private bool isDataInvalid;

        /// <summary>
        /// Cyclic Redundancy Check for this set
        /// </summary>
        private Crc16 crc = new Crc16();

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every field at zero and IsDataInvalid false, so a header can be built through the
        /// setters and then serialized with RawBytes.
        /// </summary>
        public ParameterHeader()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data"></param>
        public ParameterHeader(byte[] data)
        {
            crc = new Crc16();

            // When the CRC check fails, nothing is parsed and all values stay zero.
            // ParameterReader skips the parameter data read when IsDataInvalid is true.
            if (crc.IsValid(data))
            {
                // BitConverter.ToUInt16 throws if an offset leaves fewer than two bytes in data,
                // so data must cover the whole layout even after it passes the CRC check.
                ParameterSetType = data[ResourceReader.ReadInt32(10477)];
                ControlType = data[ResourceReader.ReadInt32(10481)];
                SystemID = BitConverter.ToUInt16(data, ResourceReader.ReadInt32(10485));
                SystemVersion = BitConverter.ToUInt16(data, ResourceReader.ReadInt32(10489));
                AppID = BitConverter.ToUInt16(data, ResourceReader.ReadInt32(10493));
                AppVersion = BitConverter.ToUInt16(data, ResourceReader.ReadInt32(10497));
                // ReadParameterSet multiplies these two counts by per-parameter sizes to get the
                // number of data bytes to request. That product is cast to ushort, so a large
                // total wraps around.
                SystemParameterCount = BitConverter.ToUInt16(data, ResourceReader.ReadInt32(10501));
                ApplicationParameterCount = BitConverter.ToUInt16(data, ResourceReader.ReadInt32(10505));
                Reserved = BitConverter.ToUInt16(data, ResourceReader.ReadInt32(10509));
            }
            else
            {
                IsDataInvalid = ResourceReader.ReadInt32(10513) != 0;
            }
        }

        #endregion

        #region Getters/Setters

        public byte ParameterSetType
        {
            get { return parameterSetType; }
            set { parameterSetType = value; }
        }

        public byte ControlType
        {
            get { return controlType; }
            set { controlType = value; }
        }

        public ushort SystemID
        {
            get { return systemId; }
            set { systemId = value; }
        }

        public ushort SystemVersion
        {
            get { return systemVersion; }
            set { systemVersion = value; }
        }

        public ushort AppID
        {
            get { return appId; }
            set { appId = value; }
        }

        public ushort AppVersion
        {
            get { return appVersion; }
            set { appVersion = value; }
        }

        public ushort SystemParameterCount
        {
            get { return systemParameterCount; }
            set { systemParameterCount = value; }
        }

        public ushort ApplicationParameterCount
        {
            get { return applicationParameterCount; }
            set { applicationParameterCount = value; }
        }

        /// <summary>
        /// Reserved is carried through unchanged: the parsing constructor reads it and RawBytes
        /// writes it back.
        /// </summary>
        public ushort Reserved
        {
            get { return reserved; }
            set { reserved = value; }
        }

        /// <summary>
        /// Only the parsing constructor sets this, so a header made with the parameterless
        /// constructor reports false.
        /// </summary>
        public bool IsDataInvalid
        {
            get { return isDataInvalid; }
            private set { isDataInvalid = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds a new array on each call, so setter changes show up in the next result. Each
        /// ushort becomes two bytes through BitConverter.GetBytes in the machine's byte order; on a
        /// little-endian machine a SystemID of 0x1234 is written as 0x34 then 0x12.
        /// </summary>
        public byte[] RawBytes
        {
            get
            {
                byte[] bytes = new byte[ResourceReader.ReadInt32(10369)];
                bytes[ResourceReader.ReadInt32(10373)] = ParameterSetType;
                bytes[ResourceReader.ReadInt32(10377)] = ControlType;

                Array.Copy(BitConverter.GetBytes(SystemID), ResourceReader.ReadInt32(10381), bytes, ResourceReader.ReadInt32(10385), ResourceReader.ReadInt32(10389));
                Array.Copy(BitConverter.GetBytes(SystemVersion), ResourceReader.ReadInt32(10393), bytes, ResourceReader.ReadInt32(10397), ResourceReader.ReadInt32(10401));
                Array.Copy(BitConverter.GetBytes(AppID), ResourceReader.ReadInt32(10405), bytes, ResourceReader.ReadInt32(10409), ResourceReader.ReadInt32(10413));
                Array.Copy(BitConverter.GetBytes(AppVersion), ResourceReader.ReadInt32(10417), bytes, ResourceReader.ReadInt32(10421), ResourceReader.ReadInt32(10425));
                Array.Copy(BitConverter.GetBytes(SystemParameterCount), ResourceReader.ReadInt32(10429), bytes, ResourceReader.ReadInt32(10433), ResourceReader.ReadInt32(10437));
                Array.Copy(BitConverter.GetBytes(ApplicationParameterCount), ResourceReader.ReadInt32(10441), bytes, ResourceReader.ReadInt32(10445), ResourceReader.ReadInt32(10449));
                Array.Copy(BitConverter.GetBytes(Reserved), ResourceReader.ReadInt32(10453), bytes, ResourceReader.ReadInt32(10457), ResourceReader.ReadInt32(10461));

                // The CRC range here is a fixed start and count read from ResourceReader, whereas
                // IecValueRecord derives its count from bytes.Length. If the header array length
                // changes, this count must change with it.
                bytes[bytes.Length - ResourceReader.ReadInt32(10465)] = crc.Calculate(bytes, ResourceReader.ReadInt32(10469), ResourceReader.ReadInt32(10473));

                return bytes;
            }
        }

        #endregion
    }
}
