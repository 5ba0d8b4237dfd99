using System.Collections.Generic;
using System.IO;
using System.Text;
using global::FileHandler.Archive;
using GalbeVan;
using DCT.Tests.GalbeVan;
using Xunit;

namespace DCT.Tests.Views
{
    public class DriveFileOpenerTests
    {
        [Fact]
        public void ArchiveOpensIntoItsFilesThatEachOpenAsTheirKind()
        {
            using (var tmp = new GalbeVanTempFolder())
            {
                Drive source = DriveModelFixture.NewDrive();
                ItemGroup root = new ItemGroup(source, 0, 0, 0);
                ItemGroup group = new ItemGroup(source, 1, 1, 0);
                group.DefaultName = "Motor";
                root.AddElement(group);
                group.AddElement(DriveModelFixture.NewItem(source, 3, 102, "Nominal speed", 6, "1450"));
                string parameters = tmp.File("parameters.xml");
                ItemXMLParser writer = new ItemXMLParser(ItemXMLParser.Mode.WRITE, source.CommunicationSettings.Info, ItemXMLParser.DocumentType.USER_SET, "1.0");
                writer.Parse(root, source.ConvPairTableStorage, source.SDTFormatManager, null);
                writer.WriteXML(parameters);

                // A .dct as the drive's files are stored in it: the user set, a data logger
                // recording and the archive's own information.
                var zipProvider = new ZipArchiveProvider(new Updater.UpdateLogger());
                var archive = new ZipArchive(new Updater.UpdateLogger());
                archive.AddEntry("userset.dfv", File.ReadAllBytes(parameters));
                archive.AddEntry("datalogger0.vdl", Encoding.ASCII.GetBytes("recording"));
                archive.AddEntry("DriveInfo.xml", Encoding.ASCII.GetBytes("<DriveInfo />"));
                string path = tmp.File("Pump 3.dct");
                Assert.True(zipProvider.SaveArchive(path, archive));

                Assert.True(DriveFileOpener.IsArchive(path));
                List<string> files = DriveFileOpener.ExtractArchive(path);

                Assert.Equal(new[] { "Pump 3 userset.dfv", "Pump 3 datalogger0.vdl" }, files.ConvertAll(Path.GetFileName).ToArray());
                Assert.Equal("recording", File.ReadAllText(files[1]));
                Assert.True(DriveFileOpener.IsDriveFile(files[0]));
                Drive drive = DriveFileOpener.Open(files[0]);
                Assert.Equal(DriveProperties.DriveType.USERSET, drive.DriveProperties.Type);
                Item speed = (Item)((ItemGroup)drive.RootGroup.Children[0]).Children[0];
                Assert.Equal("1450", speed.ItemValue);

                // The parts are temporary files, deleted when the program ends.
                global::RendaNia.TempFileManager.DeleteTempFiles();
                Assert.False(File.Exists(files[0]) || File.Exists(files[1]));
            }
        }
    }
}
