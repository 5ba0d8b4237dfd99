using System.IO;
using System.Xml.Serialization;
using DeviceScan;
using Xunit;

namespace DCT.Tests.DeviceScan
{
    public class DeviceListTests
    {
        [Fact]
        public void SupportedDeviceListAllowsOnlyExactMatchesAndPicksLanguageFileByApplication()
        {
            DeviceIdentification generic = new DeviceIdentification("DLT-M1", 0x310, 0, "Drive", "BrandA", 2, "Servo") { LanguageFileID = "generic" };
            DeviceIdentification special = new DeviceIdentification("DLT-M1", 0x310, 0, "Drive", "BrandA", 2, "Servo") { LanguageFileID = "special", ApplicationID = "App7" };
            DeviceList.SupportedDevices.Add(special);
            DeviceList.SupportedDevices.Add(generic);
            try
            {
                Assert.True(DeviceList.IsDeviceAllowed(2, "BrandA", "DLT-M1", 0x310));
                Assert.False(DeviceList.IsDeviceAllowed(2, "branda", "DLT-M1", 0x310));
                Assert.False(DeviceList.IsDeviceAllowed(3, "BrandA", "DLT-M1", 0x310));

                Assert.Equal("special", DeviceList.GetLanguageFileID("DLT-M1", 0x310, "App7"));
                Assert.Equal("generic", DeviceList.GetLanguageFileID("DLT-M1", 0x310, "Other"));
                Assert.Equal(string.Empty, DeviceList.GetLanguageFileID("DLT-M1", 0x311, "App7"));
            }
            finally
            {
                DeviceList.SupportedDevices.Remove(special);
                DeviceList.SupportedDevices.Remove(generic);
            }
        }

        [Fact]
        public void DeviceIdentificationSerialisesWithoutTheIgnoredFields()
        {
            DeviceIdentification device = new DeviceIdentification("DLT-M2", 0x200, 40, "Drive 40", "BrandB", 1, "Inverter", 5);
            device.LanguageFileID = "lang";
            XmlSerializer serializer = new XmlSerializer(typeof(DeviceIdentification));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, device);

            DeviceIdentification back = (DeviceIdentification)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal("DLT-M2", back.MCode);
            Assert.Equal(0x200, back.DeviceType);
            Assert.Equal(40, back.DescriptionNumber);
            Assert.Equal("Inverter", back.DriveTypeName);
            Assert.Equal("lang", back.LanguageFileID);
            Assert.Null(back.FixedIndexTableNumber);
        }
    }
}
