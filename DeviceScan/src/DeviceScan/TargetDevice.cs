/*
 * Models one scanned drive. It keeps the Connection the drive was found on, plain descriptive
 * values that callers fill in through setters, and a raw IdentificationStructure record. Three
 * read-only properties decode that record on demand, turning its fixed-length char arrays into
 * strings through GetAsString, which stops at the first NUL. Callers must assign DriveIdentity
 * before reading MCode, DeviceType or SerialNumber. Until then the struct is default, so
 * DeviceType is zero and the null arrays come back as empty strings. CloseConnection releases the
 * underlying HMI connection when one exists.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace DeviceScan
{
    public class TargetDevice
    {
        private Connection _connection;
        private int _driveModelType;
        private int _descriptionNumber;
        private int _segmentLabel;
        private int _customerCode;
        private string _languageID;
        private string _driveName;
        private string _brand;
        private string _driveType;
        private string _info;
        private IdentificationStructure _driveIdentity;

        #region Constructors
        /// <summary>
        /// Only the connection is required at construction; every other value keeps its default
        /// until a caller sets it.
        /// </summary>
        public TargetDevice(Connection connection)
        {
            Connection = connection;
        }
        #endregion

        #region Properties
        public Connection Connection
        {
            get { return _connection; }
            private set { _connection = value; }
        }

        public int DriveModelType
        {
            get { return _driveModelType; }
            set { _driveModelType = value; }
        }

        public int DescriptionNumber
        {
            get { return _descriptionNumber; }
            set { _descriptionNumber = value; }
        }

        public int SegmentLabel
        {
            get { return _segmentLabel; }
            set { _segmentLabel = value; }
        }

        public int CustomerCode
        {
            get { return _customerCode; }
            set { _customerCode = value; }
        }

        public string LanguageID
        {
            get { return _languageID; }
            set { _languageID = value; }
        }

        public string DriveName
        {
            get { return _driveName; }
            set { _driveName = value; }
        }

        public string Brand
        {
            get { return _brand; }
            set { _brand = value; }
        }

        public string DriveType
        {
            get { return _driveType; }
            set { _driveType = value; }
        }

        public string Info
        {
            get { return _info; }
            set { _info = value; }
        }

        /// <summary>
        /// Write-only from outside, so the record is reachable only through the decoded MCode,
        /// DeviceType and SerialNumber properties below.
        /// </summary>
        public IdentificationStructure DriveIdentity
        {
            private get { return _driveIdentity; }
            set { _driveIdentity = value; }
        }

        public string MCode
        {
            get
            {
                IdentificationStructure idenStruct = DriveIdentity;
                return GetAsString(idenStruct.WelvoviaCode);
            }
        }

        public UInt16 DeviceType
        {
            get
            {
                IdentificationStructure idenStruct = DriveIdentity;
                return (idenStruct.DeviceType);
            }
        }

        public string SerialNumber
        {
            get
            {
                IdentificationStructure idenStruct = DriveIdentity;
                return GetAsString(idenStruct.SerialNumber);
            }
        }
        #endregion

        /// <summary>
        /// Builds a string from the whole array and cuts it at the first NUL, so padding after a
        /// terminator is dropped: ['A','B','\0','x'] gives "AB". An array without any NUL is
        /// returned in full, trailing spaces included, and a null or empty array gives an empty
        /// string.
        /// </summary>
        public string GetAsString(char[] array)
        {
            string str = new String(array);
            if (str.Contains('\0'))
            {
                str = str.Substring(0, str.IndexOf('\0'));
            }
            return str;
        }

        /// <summary>
        /// Does nothing when no HMI connection is attached, and the Connection reference itself is
        /// kept after closing.
        /// </summary>
        public void CloseConnection()
        {
            if (Connection.HMIConnection != null)
            {
                Connection.HMIConnection.CloseConnection();
            }
        }
    }

    /// <summary>
    /// Identification record whose arrays are marshalled inline with the lengths given by
    /// SizeConst, so the field order and array sizes fix its binary layout when marshalled.
    /// </summary>
    public struct IdentificationStructure
    {
        public UInt16 PropertiesType;       /* (2 bytes) ID-language code */
        public UInt16 DeviceType; /* (2 bytes) Device type*/
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public char[] SerialNumber; /* (20 bytes) ASCII serial number */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public char[] TestDate; /* (8 bytes) ASCII test date YYYYMMDD */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public char[] WelvoviaCode; /* (20 bytes) ASCII Device code */
        public UInt16 CC_id;             /* (2 bytes) Cc_id assosiated SW version (printed is BCD) */
        public UInt16 VB_id;             /* (2 bytes) VB assosiated SW version (printed is BCD) */
        public UInt16 VS_id;             /* (2 bytes) VS assosiated SW version (printed is BCD) */
        public byte VB_rev;          /* (1 byte) VB revision "A" = 65 */
        public byte VS_rev;          /* (1 byte) VS revision */
        public UInt16 ExtraDataRev;      /* (2 bytes) Revision number for ExtraData*/
        public UInt16 CheckSum;          /* (2 bytes) Checksum for IdentificationStructure */
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] ExtraData;    /* (64 bytes) Extra device specific data*/
    };
}
