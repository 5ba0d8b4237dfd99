using System;
using App;
using DeviceScan;
using System.Xml.Serialization;

namespace GalbeVan
{
    /*
     * @class   TargetInfo
     * 
     * @brief   Classes for Standard Device Infos
     * 
     * 
     */
    [Serializable]
    public class TargetInfo
    {
        public TargetInfo()
        {
        }

        /**
        * @brief Constructor
        * 
        * @param finalDriveType device type of drive
        * @param driveName drive name
        * @param brand brand of drive
        * @param driveType drive type
        * @param mcode  M code number of device (e.g MDR-020-S-0-E-2)
        * @param serialNumber  serial number of drive
        * @param descriptionNumber description number of the drive (e.g. 200:101:5:7:0)
        * @param deviceType device type of the drive
        * @param customerCode  customer code of drive
        * @param segmentLabel  segment label of drive
        *
        */
        public TargetInfo(int finalDriveType, String driveName, String brand, String driveType,
                     String mcode, String serialNumber, int descriptionNumber, UInt16 deviceType, int customerCode,
                     int segmentLabel)
        {
            DriveModelType = finalDriveType;
            DriveName = driveName;
            Brand = brand;
            DriveType = driveType;
            MCode = mcode;
            SerialNumber = serialNumber;
            DeviceType = deviceType;
            DescriptionNumber = descriptionNumber;
            CustomerCode = customerCode;
            SegmentLabel = segmentLabel;
        }

        /**
        * @brief Constructor for a scanned device: serial number, description number, customer
        * code and segment label stay unset.
        */
        public TargetInfo(int finalDriveType, String driveName, String brand, String driveType,
                     String mcode, UInt16 deviceType)
            : this(finalDriveType, driveName, brand, driveType, mcode, String.Empty, 0, deviceType, 0, 0)
        {
        }

        /**
		* @brief This property holds the "model"(Do not mix up with the MFC model objects used to save files! ) object corresponding to the drive type id
		*
		*/
        [XmlIgnore]
        public DriveModel Model
        {
            // Maps the model type id to a DriveModel; any id not listed gets the final fallback
            // value.
            get 
            {
                if (this.DriveModelType == ResourceReader.ReadInt32(360) )
                    return (DriveModel)ResourceReader.ReadInt32(364); 
                
                if (this.DriveModelType == ResourceReader.ReadInt32(368))
                    return (DriveModel)ResourceReader.ReadInt32(372);
                
                if (this.DriveModelType == ResourceReader.ReadInt32(376))
                    return (DriveModel)ResourceReader.ReadInt32(380);
                
                if (this.DriveModelType == ResourceReader.ReadInt32(384))
                    return (DriveModel)ResourceReader.ReadInt32(388);
                
                return (DriveModel)ResourceReader.ReadInt32(392);
            }
        }
        /**
		* @brief This Event is raised each time the DriveName is set
		*
        */
        public static event ErrorHandler DriveNameChanged;

        /**
		* @brief This property holds the info object containing version infos
		*        this object is a kind of VersionInfos object
		*/
        [XmlIgnore]
        public DriveIdentification VersionInfos
        {
            get { return this.m_infos; }
            set { this.m_infos = value;}
        }

        /**
		* @brief This property holds the info object containing version infos
		*        only used for Digipro or Nidrive drives
		*/
        [XmlIgnore]
        public MondeoIdentification MondeoVersionInfos
        {
            get {
                // Each typed view below returns a new empty object when m_infos is of another
                // type, never null; changes to that object are not kept.
                if (this.m_infos is MondeoIdentification) { return this.m_infos as MondeoIdentification; }
                return new MondeoIdentification();
            }
        }

        /**
        * @brief This property holds the info object containing version infos
        *        only used for MCA drives
        */
        [XmlIgnore]
        public MCAIdentification MCAVersionInfos
        {
            get {
                if (this.m_infos is MCAIdentification) { return (this.m_infos as MCAIdentification); }
                return new MCAIdentification();
            }
        }

        /**
        * @brief This property holds the info object containing version infos
        *        only used for uDrives 
        */
        [XmlIgnore]
        public MicroIdentification MicroVersionInfos
        {
            get {
                if (this.m_infos is MicroIdentification) { return (this.m_infos as MicroIdentification); }
                return new MicroIdentification();
            }
        }

        DriveIdentification m_infos;

        #region "IO Access"
        public int DriveModelType { get; set; }
		public int DescriptionNumber { get; set; }
		public int SegmentLabel { get; set; }
		public int CustomerCode { get; set; }

        string m_driveName = String.Empty;
        public string DriveName
        {
            get { return m_driveName; }
            set 
            { 
                m_driveName = value;
                // Raised on every assignment, even when the value is unchanged.
                if (DriveNameChanged != null)
                    DriveNameChanged();
            }
        }

        public string Brand { get; set; }
        public string DriveType { get; set; }
        public string MCode { get; set; }
        /// <summary>
        /// Empty when no version infos are set; otherwise the language file id depends on MCode,
        /// DeviceType and the infos' display name.
        /// </summary>
        public string LanguageID { get { return m_infos == null ? String.Empty : DeviceList.GetLanguageFileID(MCode, DeviceType, m_infos.ApplicationID); } }
       
        public UInt16 DeviceType { get; set; }
        public string SerialNumber { get; set; }

        #endregion

        /// <summary>
        /// This function return a device identification.
        /// It scans the list of all supported devices and return the right device identification.
        /// </summary>
        /// <param name="mcode">MCODE</param>
        /// <param name="deviceType">DivieType</param>
        /// <param name="descriptionNumber">DescriptionNumber</param>
        /// <param name="customerCode">CustomerCode</param>
        /// <param name="segmentLabel">SegmentLabel</param>
        /// For more detail to identification read documentation.
        /// <returns> 
        /// This function terurn a DeviceIdentification.
        /// If no right device is found it retruns the device found by MCODE and DeviceType (or null)
        /// </returns>
        public static DeviceIdentification FindDevice(string mcode, UInt16 deviceType, int descriptionNumber, int customerCode, int segmentLabel)
        {
            // Matches MCode and DeviceType first; the first device in list order that also passes
            // the extra check wins.
            foreach (DeviceIdentification device in DeviceList.SupportedDevices)
            {
                // Is M012, M013, M015 ??
                if (device.MCode == mcode)
                {
                    if (device.DeviceType == deviceType)
                    {
                        /*
                        *  M012 devices are identified using this numbers. All informations come already with the upload.vtf
                        */
                        if (customerCode != 0)
                        {
                            // we have M013 digital
                            if (device.SegmentLabel == segmentLabel && 
                                    device.CustomerCode == customerCode)
                                return device;
                        }
                        else
                        {
                            if (device.IsInDescriptionNumberArea(descriptionNumber))
                                return device;
                        }
                    }
                } // End of M012 M013
            }

            // Without a precise match, the first device with the same MCode and DeviceType is
            // taken, or null.
            return FindDevice(mcode, deviceType);
        }

        /// <summary>
        /// This function return a device identification.
        /// It scans the list of all supported devices and return the right device identification.
        /// </summary>
        /// <param name="mcode">MCODE of device</param>
        /// <param name="deviceType">DivieType of device</param>
        /// <returns> 
        /// This function terurn a DeviceIdentification or null if no DeviceIdentification was found.
        /// </returns>
        public static DeviceIdentification FindDevice(string mcode, UInt16 deviceType)
        {
            // Returns the first match in list order, so duplicate entries after it are never seen.
            foreach (DeviceIdentification device in DeviceList.SupportedDevices)
            {
                // Is MCode MCODE??
                if (device.MCode == mcode)
                {
                    if (device.DeviceType == deviceType)
                        return device;
                }
            }

            return null;
        }

        /// <summary>
        /// This function return a device's RAM address where the RAM addresses of the 
        /// selected cyclic parameters list are stored.
        /// It is stored in a TI instead like of a register in a Ctrl device 
        /// For more detail read documentation and see catalog ref. RAMADR(s)_info_table
        /// </summary>
        /// <param name="mcode">MCODE of device</param>
        /// <param name="deviceType">DivieType of device</param>
        /// <returns>Nullable<uInt32></returns>
        public static uint? GetModuleListRAMAddress(string mcode, UInt16 deviceType)
        {
            var device = FindDevice(mcode, deviceType);
            if (device != null)
            {
                return device.ModuleListRAMAddress;
            }

            return null;
                
        }

        /// <summary>
        /// Same lookup as the static overload, using this target's MCode and DeviceType.
        /// </summary>
        public uint? GetModuleListRamAddress()
        {
            var device = FindDevice(this.MCode, this.DeviceType);
            if (device != null)
            {
                return device.ModuleListRAMAddress;
            }

            return null;

        }

        /**
		* @brief It returns the default baud rate for the device.
		* 
		*/
        public int GetDefaultBr()
        {
            // Uses the full identification, so devices sharing MCode and DeviceType can have
            // different default baud rates.
            DeviceIdentification device = FindDevice(this.MCode, this.DeviceType, this.DescriptionNumber, this.CustomerCode, this.SegmentLabel);
            if (device != null)
            {
                return device.DefaultBR;
            }

            // Fallback baud rate for a device not found in the supported list.
            return ResourceReader.ReadInt32(396);
        }

        /// <summary>
        /// The flag lookups below use only MCode and DeviceType and return a resource-held default
        /// when no device matches.
        /// </summary>
        public bool HasOtFlag()
        {
            DeviceIdentification device = FindDevice(this.MCode, this.DeviceType);
            if (device != null)
            {
                return device.OT;
            }

            return ResourceReader.ReadInt32(400) != 0;
        }

        public bool GetPasswordAlloved()
        {
            DeviceIdentification device = FindDevice(this.MCode, this.DeviceType);
            if (device != null)
            {
                return device.Password;
            }

            return ResourceReader.ReadInt32(404) != 0;
        }

        public bool HasFd()
        {
            DeviceIdentification device = FindDevice(this.MCode, this.DeviceType);
            if (device != null)
            {
                return device.FD;
            }

            return ResourceReader.ReadInt32(408) != 0;
        }

        public bool HasVcxTexts()
        {
            DeviceIdentification device = FindDevice(this.MCode, this.DeviceType);
            if (device != null)
            {
                return device.VCXTexts;
            }

            return ResourceReader.ReadInt32(412) != 0;
        }

        public bool UsesIndexCharFromDevice()
        {
            DeviceIdentification device = FindDevice(this.MCode, this.DeviceType);
            if (device != null)
            {
                return device.UseIndexCharFromDevice;
            }

            return ResourceReader.ReadInt32(416) != 0;
        }



    }
}
