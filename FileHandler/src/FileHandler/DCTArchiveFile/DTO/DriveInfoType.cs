/*
 * Lists the kinds of drive identification and status fields an archive entry can hold, each tied
 * to a fixed integer code. The codes are set explicitly and do not follow declaration order, so a
 * stored or exchanged number maps to a member only by its value.
 */
namespace FileHandler.DCTArchiveFile.DTO
{
    public enum DriveInfoType
    {
        /// <summary>
        /// Zero is the default of the enum, so a field that is never set reads as Undefined.
        /// </summary>
        Undefined = 0,
        MonitorStorageTargetInfo_DriveModelType = 1,
        MonitorStorageTargetInfo_DriveName = 2,
        MonitorStorageTargetInfo_DriveType = 4,
        MonitorStorageTargetInfo_MCode = 5,
        MonitorStorageTargetInfo_DeviceType = 6,
        MonitorStorageTargetInfo_DescriptionNumber = 7,
        MonitorStorageTargetInfo_CustomerCode = 12,
        MonitorStorageTargetInfo_SegmentLabel = 13,
        MonitorStorageTargetInfo_IdentificationFile = 14, // Name of the parameter file in the drive. This is for example: PARAM.P0  (Sample file name, no other significance)

        /// <summary>
        /// Brand takes code 3, which falls between the drive name and drive type codes above;
        /// moving lines does not change any code.
        /// </summary>
        Brand = 3,

        ApplicationID = 8,
        ApplicationRevision = 9,
        SWPackageID = 10,
        SWPackageVersion = 11,
        /// <summary>
        /// The API software fields use 39 and 40, not the next free numbers after 11.
        /// </summary>
        APISWID = 39,
        APISWVersion = 40,

        SLOTC_Name = 15,
        SLOTC_Serial = 16,
        SLOTC_PackageID = 17,
        SLOTD_Name = 18,
        SLOTD_Serial = 19,
        SLOTD_PackageID = 20,
        SLOTE_Name = 21,
        SLOTE_Serial = 22,
        SLOTE_PackageID = 23,
        SLOTE_PackageVersion = 24,

        CONTROL_BoardLabel = 25,
        CONTROL_ModuleLabel = 26,
        CONTROL_ProductLabel = 27,
        CONTROL_BootVersion = 28,
        CONTROL_BootID = 29,

        POWER1_BoardLabel = 30,
        POWER1_ModuleLabel = 31,
        POWER1_ProductLabel = 32,
        POWER1_FreqConverterProductLabel = 33,
        POWER1_SparePart = 34,

        Name = 35,
        Type = 36,
        CommunicationInfo = 37,
        APIFirmwareInterface = 38,

        PowerSWID = 41,
        PowerSWversion = 42,
        MCASWID = 43,
        MCASWVersion = 44,
        Date = 45,
        Time = 46,
        Info = 47,
        SerialNumber = 48,
        SystemLoad = 49,
        MWhCounter = 50,
        PowerOnDays = 51,
        PowerOnHours = 52,

        SWPackageRC = 53,
        SWPackageName = 54,
        ApplicationName = 55,
        ApplicationSoftwarePackage = 56,
        ApplicationPackageID = 57,
        ApplicationPackageVersion = 58,
        ApplicationContactInformation = 59,
        ApplicationDescription = 60,
        ApplicationChangeLog = 61,
        EnergyCounter = 62,
        OperatingTime = 63,

        MCADriveType = 64,

        FileName = 65,
        FilePath = 66,
        FileDate = 67,

        Basic_IO_BoardLabel = 68,

        /// <summary>
        /// The second to sixth power units have no FreqConverterProductLabel, so codes 72, 77, 82,
        /// 87 and 92 stay unused while each block keeps a stride of five.
        /// </summary>
        POWER2_BoardLabel = 69,
        POWER2_ModuleLabel = 70,
        POWER2_ProductLabel = 71,
        POWER2_SparePart = 73,

        POWER3_BoardLabel = 74,
        POWER3_ModuleLabel = 75,
        POWER3_ProductLabel = 76,
        POWER3_SparePart = 78,

        POWER4_BoardLabel = 79,
        POWER4_ModuleLabel = 80,
        POWER4_ProductLabel = 81,
        POWER4_SparePart = 83,

        POWER5_BoardLabel = 84,
        POWER5_ModuleLabel = 85,
        POWER5_ProductLabel = 86,
        POWER5_SparePart = 88,

        POWER6_BoardLabel = 89,
        POWER6_ModuleLabel = 90,
        POWER6_ProductLabel = 91,
        POWER6_SparePart = 93,

        LatestKeypad = 94,

        /// <summary>
        /// Keypad codes 95 to 97 are the highest; casting an integer that matches no member still
        /// succeeds but prints as the number.
        /// </summary>
        KeypadSWVersion = 95,
        KeypadSerialNumber = 96,
        KeypadType = 97,
    }
}
