using System.Collections.Generic;
using System.Text;
using global::FileHandler.Archive;
using global::FileHandler.DCTArchiveFile;
using global::FileHandler.DCTArchiveFile.DTO;
using VFC.CommInterfaces;
using Xunit;

namespace DCT.Tests.FileHandler
{
    public class DctArchiveTests
    {
        // CreateNewFile stamps the version number read from the FileHandler pool, whose resource is
        // not in the repository.
        [Fact(Skip = "needs the hidden file-version constant of the FileHandler pool")]
        public void CreateNewFile_SaveFile_OpenFile_ReadsEverythingBackAsVersion7()
        {
            using (var tmp = new TempFolder())
            {
                var log = new RecordingLog();
                var provider = new DCTFileProvider(new ZipArchiveProvider(log), log);
                DCTFileVersion7 file = provider.CreateNewFile();
                file.ParameterFile = new ArchiveEntry(null, Encoding.ASCII.GetBytes("params"), log);
                file.SetDataloggerFile(2, new byte[] { 1, 2, 3 });
                file.DriveInfo = new global::FileHandler.DCTArchiveFile.DTO.DriveInfo
                {
                    Infos = new List<DriveInfoObject> { new DriveInfoObject { Type = DriveInfoType.MonitorStorageTargetInfo_DriveName, Value = "Drive 7" } }
                };
                file.FaultHistoryBinary = new byte[] { 9, 8 };
                file.PowerComponentInfo = new PowerComponentsDto { PowerComponents = new List<PowerComponentInfo> { new PowerComponentInfo(3, "board", "module", "product", "spare") } };
                file.AddXMLDataTable("table1.xml", Encoding.ASCII.GetBytes("<t/>"));
                file.CycleCountersTxt = Encoding.ASCII.GetBytes("cycles");
                string path = tmp.File("drive.dct");
                Assert.True(provider.SaveFile(path, file));

                DCTFileVersion0 read = provider.OpenFile(path);

                var v7 = Assert.IsType<DCTFileVersion7>(read);
                Assert.Equal("params", Encoding.ASCII.GetString(v7.ParameterFile.Content));
                Assert.Equal(new byte[] { 1, 2, 3 }, v7.GetDataloggerFile(2));
                Assert.Null(v7.GetDataloggerFile(1));
                Assert.Equal("Drive 7", v7.DriveInfo.Infos[0].Value);
                Assert.Equal(DriveInfoType.MonitorStorageTargetInfo_DriveName, v7.DriveInfo.Infos[0].Type);
                Assert.Equal(new byte[] { 9, 8 }, v7.FaultHistoryBinary);
                Assert.Equal("spare", v7.PowerComponentInfo.PowerComponents[0].PowerComponentSparePartLabel);
                Assert.Equal("<t/>", Encoding.ASCII.GetString(v7.BaseArchive.GetEntry(DCTFileVersion6.XMLDataTableDirectoryName + "table1.xml").Content));
                Assert.Equal("cycles", Encoding.ASCII.GetString(v7.BaseArchive.GetEntry(DCTFileVersion7.CycleCountersName).Content));
                Assert.Empty(log.Errors);
            }
        }

        [Fact]
        public void OpenFile_PackageWithoutVersionInfo_KeepsVersion0Reader()
        {
            using (var tmp = new TempFolder())
            {
                var log = new RecordingLog();
                var zipProvider = new ZipArchiveProvider(log);
                var archive = new ZipArchive(log);
                archive.AddEntry("parameters_and_values.dpd", new byte[] { 5 });
                string path = tmp.File("old.dct");
                Assert.True(zipProvider.SaveArchive(path, archive));

                DCTFileVersion0 read = new DCTFileProvider(zipProvider, log).OpenFile(path);

                Assert.Equal(typeof(DCTFileVersion0), read.GetType());
                Assert.Equal(new byte[] { 5 }, read.ParameterFile.Content);
            }
        }
    }
}
