using System.Collections.Generic;
using System.Linq;
using GalbeVan;
using Xunit;

namespace DCT.Tests.GalbeVan
{
    public class FaultUploadTests
    {
        /// <summary>
        /// The fault groups FaultDiagnosticsView.CreateFaultDataTable makes rows of: child groups
        /// loaded from the drive, with items (the view is WPF and does not load under Mono; item
        /// visibility reads the hidden pool).
        /// </summary>
        private static List<ItemGroup> TableRows(ItemGroup root)
        {
            return root.Children.OfType<ItemGroup>().Where(g => g.GroupLoadedFromDrive && g.Children.Any(e => e is Item)).ToList();
        }

        [Fact]
        public void UploadedFaults_AndTheirSavedFile_GiveTheFaultTableRows()
        {
            using (OnlineDrive online = new OnlineDrive().Connect())
            using (var tmp = new GalbeVanTempFolder())
            {
                Drive drive = online.Drive;
                bool loadWholeTreeStructure = true;
                Assert.True(drive.UploadFaultsFromDrive(Drive.FaultType.AllFaults, ref loadWholeTreeStructure));
                Assert.True(drive.FaultGroup.GroupLoadedFromDrive);
                Assert.Equal(3, TableRows(drive.FaultGroup).Count);

                // SaveAs FAULT_DFD, then FaultDiagnosticsView.LoadFaultFile
                string path = tmp.File("faults.dfd");
                ItemXMLParser writer = new ItemXMLParser(ItemXMLParser.Mode.WRITE, drive.CommunicationSettings.Info, ItemXMLParser.DocumentType.FAULT, "1.0");
                writer.Parse(drive.FaultGroup, drive.ConvPairTableStorage, drive.SDTFormatManager, null);
                writer.WriteXML(path);
                Drive offline = new Drive(DriveProperties.DriveType.File);
                ItemXMLParser reader = new ItemXMLParser(ItemXMLParser.Mode.READ, offline.CommunicationSettings.Info, ItemXMLParser.DocumentType.FAULT, "");
                ItemGroup opened = null;
                ConvPairTables tables = null;
                reader.OpenXML(path, offline, ref opened, ref tables);
                Assert.Equal(3, TableRows(opened).Count);
            }
        }
    }
}
