namespace DeviceScan
{
    using System;
    using System.IO;
    using System.Xml.Serialization;

    [Serializable]
    public class DeviceIdentification
    {
        public DeviceIdentification()
        {
        }

        public DeviceIdentification(string MCode, int DeviceType, int DescriptionNumber, string Description, string Brand, int DriveType, string DriveTypeName)
        {
            this.MCode = MCode;
            this.DeviceType = DeviceType;
            this.DescriptionNumber = DescriptionNumber;
            this.Description = Description;
            this.Brand = Brand;
            this.DriveType = DriveType;
            this.DriveTypeName = DriveTypeName;
        }

        public DeviceIdentification(string MCode, int DeviceType, int DescriptionNumber, string Description,
            string Brand, int DriveType, string DriveTypeName, int? FixedIndexTableNumber)
            : this(MCode, DeviceType, DescriptionNumber, Description, Brand, DriveType, DriveTypeName)
        {
            this.FixedIndexTableNumber = FixedIndexTableNumber;
        }

        public string MCode { get; set; }

        public int DeviceType { get; set; }

        public string Description { get; set; }

        public int DescriptionNumber { get; set; }

        public int CustomerCode { get; set; }

        public int SegmentLabel { get; set; }

        public string Brand { get; set; }

        public int DriveType { get; set; }

        public string DriveTypeName { get; set; }

        public int DefaultBR { get; set; }

        public bool OT { get; set; }

        public bool FD { get; set; }

        public bool VCXTexts { get; set; }

        public bool UseIndexCharFromDevice { get; set; }

        public bool Password { get; set; }

        public String LanguageFileID { get; set; }

        public String ApplicationID { get; set; }

        [XmlIgnore()]
        public int? FixedIndexTableNumber { get; set; }

        [XmlIgnore()]
        public uint? ModuleListRAMAddress { get; set; }

        public bool IsInDescriptionNumberArea(int descriptionNumber)
        {
            if (descriptionNumber >= this.DescriptionNumber)
            {
                if (descriptionNumber <= this.DescriptionNumber + 9)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
