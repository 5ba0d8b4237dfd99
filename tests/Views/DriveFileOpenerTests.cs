using GalbeVan;
using DCT.Tests.GalbeVan;
using Xunit;

namespace DCT.Tests.Views
{
    public class DriveFileOpenerTests
    {
        [Fact]
        public void ParameterFileOpensIntoAnOfflineDriveNamedAfterTheFile()
        {
            using (var tmp = new GalbeVanTempFolder())
            {
                Drive source = DriveModelFixture.NewDrive();
                ConvPairTable modes = new ConvPairTable(1, 40);
                modes.AddPair(0, 0, 0, 0, "Stop", "0");
                source.ConvPairTableStorage.AddConvPairTable(modes);
                ItemGroup root = new ItemGroup(source, 0, 0, 0);
                ItemGroup group = new ItemGroup(source, 1, 1, 0);
                group.DefaultName = "Motor";
                root.AddElement(group);
                group.AddElement(DriveModelFixture.NewItem(source, 3, 102, "Nominal speed", 6, "1450"));
                string path = tmp.File("Pump 3.dpd");
                ItemXMLParser writer = new ItemXMLParser(ItemXMLParser.Mode.WRITE, source.CommunicationSettings.Info, ItemXMLParser.DocumentType.PARAM, "1.0");
                writer.Parse(root, source.ConvPairTableStorage, source.SDTFormatManager, null);
                writer.WriteXML(path);

                Assert.True(DriveFileOpener.IsDriveFile(path));
                Drive drive = DriveFileOpener.Open(path);

                Assert.Equal("Pump 3", drive.DriveName);
                Assert.Equal(DriveProperties.DriveType.File, drive.DriveProperties.Type);
                Assert.Equal(path, drive.DriveProperties.FilePath);
                Item speed = (Item)((ItemGroup)drive.RootGroup.Children[0]).Children[0];
                Assert.Same(drive, speed.Drive);
                Assert.Equal("1450", speed.ItemValue);
                ConvPairTable table = null;
                Assert.True(drive.ConvPairTableStorage.GetConvPairTable(1, 40, ref table));
                Assert.False(DriveFileOpener.IsDriveFile(tmp.File("trend.dmd")));
            }
        }
    }
}
