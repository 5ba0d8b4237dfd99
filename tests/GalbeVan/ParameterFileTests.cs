using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GalbeVan;
using Xunit;

namespace DCT.Tests.GalbeVan
{
    public class ParameterFileTests
    {
        private static string WriteParameterFile(Drive drive, ItemGroup root, string path)
        {
            ItemXMLParser writer = new ItemXMLParser(ItemXMLParser.Mode.WRITE, drive.CommunicationSettings.Info, ItemXMLParser.DocumentType.PARAM, "1.2");
            writer.Parse(root, drive.ConvPairTableStorage, drive.SDTFormatManager, drive.Comments);
            writer.WriteXML(path);
            return path;
        }

        private static ItemGroup NewTree(Drive drive)
        {
            ItemGroup root = new ItemGroup(drive, 0, 0, 0);
            ItemGroup group = new ItemGroup(drive, 1, 1, 0);
            group.DefaultName = "Motor";
            root.AddElement(group);
            Item speed = DriveModelFixture.NewItem(drive, 3, 102, "Nominal speed", 6, "1450");
            ItemAttribute unit = DriveModelFixture.Add(speed, Item.TABLE_COLUMN_NAME_CONVPAIRTABLE, "0");
            unit.SetMTR(1, 40, 0);
            group.AddElement(speed);
            group.AddElement(DriveModelFixture.NewItem(drive, 4, 832, "Password", 6, "4711"));
            return root;
        }

        [Fact]
        public void WrittenFile_OpensIntoAnOfflineDriveNamedAfterIt_TreeTablesAndCommentsBack_PasswordWrittenAsZero()
        {
            using (var tmp = new GalbeVanTempFolder())
            {
                Drive drive = DriveModelFixture.NewDrive();
                ConvPairTable modes = new ConvPairTable(1, 40);
                modes.AddPair(0, 0, 0, 0, "Stop", "0");
                modes.AddPair(1450, 0, 0, 0, "Run", "0");
                drive.ConvPairTableStorage.AddConvPairTable(modes);
                drive.Comments = new List<string> { "commissioned" };
                List<TypeMemberInfo> members = new List<TypeMemberInfo> { new TypeMemberInfo(0, (int)CommUtils.IECDataTypes.UINT8, 0, "Hour") };
                drive.SDTFormatManager.SpecialDataTypeDefaultFormatInformation.Add(new SpecialDataTypeFormatInfo(1001, members, "%[M:1]h", drive.SDTFormatManager));
                drive.SDTFormatManager.AddFormatterString(1, 41, 2, "%[M:1][L:2,2]h");
                ItemGroup root = NewTree(drive);

                string path = WriteParameterFile(drive, root, tmp.File("Pump 3.dpd"));

                // The main window opens a parameter file into a new offline drive.
                Drive opened = DCT.DriveFileOpener.Open(path);

                Assert.Equal("Pump 3", opened.DriveName);
                Assert.Equal(DriveProperties.DriveType.File, opened.DriveProperties.Type);
                Assert.Equal(path, opened.DriveProperties.FilePath);
                Assert.Equal("1.2", opened.DriveProperties.Version);
                Assert.Equal(DriveModelFixture.MCode, opened.CommunicationSettings.Info.MCode);
                ItemGroup group = (ItemGroup)opened.RootGroup.Children[0];
                Assert.Equal("Motor", group.DefaultName);
                Item speed = (Item)group.Children[0];
                Assert.Same(opened, speed.Drive);
                Assert.Equal(102, speed.ItemID);
                Assert.Equal("Nominal speed", speed.ItemName);
                Assert.Equal("1450", speed.ItemValue);
                Assert.Equal(6, speed.ItemIECType);
                Assert.Equal("Run", speed.ItemFormattedValue);
                Assert.Equal(new List<string> { "commissioned" }, opened.Comments);
                SpecialDataTypeFormatInfo format = opened.SDTFormatManager.GetSpecialDataTypeFormatInformation(1001);
                Assert.Equal("%[M:1]h", format.FormatString);
                Assert.Equal("7h", format.GetFormattedValue(new byte[] { 7 }, ""));
                Assert.Equal("%[M:1][L:2,2]h", opened.SDTFormatManager.GetSpecialDataTypeFormatString(1, 41, 2));
                // The password item's value never reaches the file, and stays in the drive.
                Assert.Equal("0", ((Item)group.Children[1]).ItemValue);
                Assert.Equal("4711", ((Item)((ItemGroup)root.Children[0]).Children[1]).ItemValue);
            }
        }

        [Fact]
        public void OpenXML_FileWithoutConversionTables_DoesNotLoad()
        {
            using (var tmp = new GalbeVanTempFolder())
            {
                Drive drive = DriveModelFixture.NewDrive();
                string path = WriteParameterFile(drive, NewTree(drive), tmp.File("drive.dpd"));
                XmlDocument document = new XmlDocument();
                document.Load(path);
                XmlNode tablesNode = document.SelectSingleNode("//ConvPairTables");
                tablesNode.ParentNode.RemoveChild(tablesNode);
                document.Save(path);

                ItemGroup openedRoot = null;
                ConvPairTables tables = null;
                Exception e = Assert.ThrowsAny<Exception>(() =>
                    new ItemXMLParser(ItemXMLParser.Mode.READ, null, ItemXMLParser.DocumentType.UNDEFINED, null)
                        .OpenXML(path, new Drive(DriveProperties.DriveType.File), ref openedRoot, ref tables));
                Assert.Contains("ConvPairTables missing", e.Message);
            }
        }

        [Fact]
        public void TargetInfoBlock_AddTargetInfo_GetTargetInfo_KeepsMicroIdentification()
        {
            TargetInfo info = new TargetInfo(0x0A, "Pump 3", "Brand", "Micro", "M012", "S9", 200, 4, 0, 0);
            MicroIdentification micro = new MicroIdentification();
            micro.ApplicationID = "APP7";
            micro.APISWVersion = "2.1";
            micro.MicroAppId = new byte[] { 1, 2, 3 };
            info.VersionInfos = micro;
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("ROOT");
            document.AppendChild(root);

            TargetInfoXMLWrapper wrapper = new TargetInfoXMLWrapper();
            wrapper.AddTargetInfo(info, ref document, ref root);
            TargetInfo read = wrapper.GetTargetInfo(root.FirstChild);

            Assert.Equal(0x0A, read.DriveModelType);
            Assert.Equal("Pump 3", read.DriveName);
            Assert.Equal("M012", read.MCode);
            Assert.Equal((ushort)4, read.DeviceType);
            Assert.Equal("APP7", read.MicroVersionInfos.ApplicationID);
            Assert.Equal("2.1", read.MicroVersionInfos.APISWVersion);
            Assert.Equal(new byte[] { 1, 2, 3 }, read.MicroVersionInfos.MicroAppId);
        }
    }
}
