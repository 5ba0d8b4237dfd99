using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalbeVan;
using Xunit;

namespace DCT.Tests.Views2
{
    /// <summary>
    /// The fault file as FaultDiagnosticsView opens it: written the way SaveAs saves a .dfd,
    /// read back with the view's parser call.
    /// </summary>
    public class FaultFileTests
    {
        private static ItemGroup FaultTree(Drive drive)
        {
            List<byte> record = new List<byte>(new byte[119]);
            record[0] = 7;      // code
            record[1] = 2;      // class
            record[2] = 0x52;   // type
            record[3] = 4;      // counter
            byte[] text = System.Text.Encoding.UTF8.GetBytes("Overcurrent");
            for (int i = 0; i < text.Length; i++)
                record[4 + i] = text[i];
            record[64] = 0xE9; record[65] = 0x07;   // year 2025
            record[72] = 0x88; record[73] = 0x13;   // output frequency 5000 = 50 Hz
            record[74] = 1;                          // frequency format
            record[77] = 1;                          // current format
            record[117] = 0x34; record[118] = 0x12; // sub code

            ItemGroup root = new ItemGroup(drive, 0, 0, 0);
            root.AddElement(new V20Fault(record).BuildFaultItems(drive));
            return root;
        }

        [Fact]
        public void SavedFaultFile_OpenedAsTheViewOpensIt_GivesTheFaultRowsBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), "views2-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                Drive drive = DCT.Tests.GalbeVan.DriveModelFixture.NewDrive();
                string path = Path.Combine(folder, "faults.dfd");

                // SaveAs, FAULT_DFD
                ItemXMLParser writer = new ItemXMLParser(ItemXMLParser.Mode.WRITE, drive.CommunicationSettings.Info, ItemXMLParser.DocumentType.FAULT, "1.0");
                writer.Parse(FaultTree(drive), drive.ConvPairTableStorage, drive.SDTFormatManager, null);
                writer.WriteXML(path);

                // FaultDiagnosticsView.LoadFaultFile
                Drive offline = new Drive(DriveProperties.DriveType.File);
                ItemXMLParser itemXMLParser = new ItemXMLParser(ItemXMLParser.Mode.READ, offline.CommunicationSettings.Info,
                    ItemXMLParser.DocumentType.FAULT, "");
                ItemGroup newRoot = null;
                ConvPairTables convPairTables = null;
                itemXMLParser.OpenXML(path, offline, ref newRoot, ref convPairTables);

                ItemGroup fault = (ItemGroup)newRoot.Children[0];
                Dictionary<string, string> values = fault.Children.OfType<Item>().ToDictionary(i => i.ItemName, i => i.ItemValue);
                Assert.Equal("7", values["Num"]);
                Assert.Equal("2025", values["Year"]);
                Assert.Equal("4660", values["SUB"]);
                Assert.Equal(50.0.ToString(), values["F"]);
                Assert.Equal("Overcurrent", values["Fault Text"]);
                Assert.NotNull(convPairTables);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
