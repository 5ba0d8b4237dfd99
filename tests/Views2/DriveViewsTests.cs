using System.Collections.Generic;
using System.IO;
using System.Linq;
using DriveSimulation;
using GalbeVan;
using ICSharpCode.SharpZipLib.Zip;
using DCT.Tests.GalbeVan;
using Xunit;
using ServiceInfos = App.Drives.ServiceKind;

namespace DCT.Tests.Views2
{
    /// <summary>
    /// The simulated drives of these tests run after the parallel tests, so their threads do not
    /// slow the device scan's connection tries.
    /// </summary>
    [CollectionDefinition("Views2 simulated drive", DisableParallelization = true)]
    public class Views2SimulatedDriveCollection
    {
    }

    /// <summary>
    /// The drive calls that FaultDiagnosticsView, OperatingBar and ServiceInfoView make (the views
    /// themselves are WPF controls and do not load under Mono), against the simulated drive.
    /// </summary>
    [Collection("Views2 simulated drive")]
    public class DriveViewsTests
    {
        private static int FaultCount(Drive drive)
        {
            return drive.FaultGroup.Children.OfType<ItemGroup>().Count();
        }

        /// <summary>
        /// Command word and speed reference as OperatingBar.GenerateAndWritePD sends them: bit 0
        /// run, 0x300 PC control, the slider's percent times 10000, most significant byte first.
        /// </summary>
        private static byte[] ProcessDataWords(uint command, uint speedReference)
        {
            return new byte[]
            {
                (byte)(command >> 24), (byte)(command >> 16), (byte)(command >> 8), (byte)command,
                (byte)(speedReference >> 24), (byte)(speedReference >> 16), (byte)(speedReference >> 8), (byte)speedReference
            };
        }

        [Fact]
        public void FaultDiagnostics_AllActiveAndHistoryLoaded_EachShownAsTheFaultTree()
        {
            using (OnlineDrive online = new OnlineDrive().Connect())
            {
                Drive drive = online.Drive;
                bool loadWholeTreeStructure = true;
                List<ItemGroup> shown = new List<ItemGroup>();
                drive.FaultGroupChangedEvent += g => shown.Add(g);

                // WorkerState.UploadTree with each of the three buttons. Clearing
                // (ClearActiveFaultsFromDrive) picks its call by CommunicationSettings.Model, which
                // reads the hidden pool, so it is not run here.
                Assert.True(drive.UploadFaultsFromDrive(Drive.FaultType.AllFaults, ref loadWholeTreeStructure));
                Assert.Equal(3, FaultCount(drive));
                Assert.True(drive.UploadFaultsFromDrive(Drive.FaultType.ActiveFaults, ref loadWholeTreeStructure));
                Assert.Equal(1, FaultCount(drive));
                Assert.True(drive.UploadFaultsFromDrive(Drive.FaultType.FaultHistory, ref loadWholeTreeStructure));
                Assert.Equal(2, FaultCount(drive));
                Assert.Equal(3, shown.Count);
                Assert.Same(drive.FaultGroup, shown.Last());
            }
        }

        [Fact]
        public void OperatingBar_StartAtHalfSpeedThenStop_ReachTheDrive()
        {
            using (OnlineDrive online = new OnlineDrive().Connect())
            {
                Drive drive = online.Drive;
                online.Simulation.Image.ActiveFaults.Clear();

                // Start with PC control, slider at 50 %: two words from index 1
                Assert.True(drive.WriteProcessData(1, 2, ProcessDataWords(0x301, 500000)));
                Assert.Equal(0x301u, online.Simulation.Image.ProcessData[1]);
                Assert.Equal(500000u, online.Simulation.Image.ProcessData[2]);
                Assert.Equal((int)Drive.DriveState.Running, drive.GetMotorRunning());

                // Stop: the command word alone, run bit cleared
                Assert.True(drive.WriteProcessData(1, 1, ProcessDataWords(0x300, 0).Take(4).ToArray()));
                Assert.Equal(0x300u, online.Simulation.Image.ProcessData[1]);
                Assert.Equal((int)Drive.DriveState.Stopped, drive.GetMotorRunning());
            }
        }

        /// <summary>
        /// An item of the LLP tree, read from the drive by its ID.
        /// </summary>
        private static Item LlpItem(Drive drive, int row, int id, string letter)
        {
            Item item = new Item(drive, 4, 0x86, row);
            DriveModelFixture.Add(item, Item.TABLE_COLUMN_NAME_ID, id.ToString());
            DriveModelFixture.Add(item, Item.TABLE_COLUMN_NAME_LETTER, letter);
            return item;
        }

        [Fact]
        public void LLP_GroupFoundInTheTree_ModeItemAndSectionOutputPicked()
        {
            {
                Drive drive = DriveModelFixture.NewDrive();
                ItemGroup root = new ItemGroup(drive, 0, 0, 0);
                ItemGroup menu = new ItemGroup(drive, 1, 1, 0);
                ItemGroup llp = new ItemGroup(drive, 4, 0x86, 0);
                ItemGroup section = new ItemGroup(drive, 4, 0x87, 0);
                llp.AddElement(LlpItem(drive, 1, 1104, "P"));      // mode item
                section.AddElement(LlpItem(drive, 2, 1101, "P"));  // function type
                section.AddElement(LlpItem(drive, 3, 1103, "V"));  // section output
                llp.AddElement(section);
                menu.AddElement(llp);
                root.AddElement(menu);
                drive.SetRootGroup(root);

                // LLPView.GetLLPRootGroup and FindLLPSignals
                ItemGroup llpRoot = drive.RootGroup.FindGroup(0x0004, 0x86);
                Assert.Same(llp, llpRoot);
                Item modeItem = (Item)Assert.Single(llpRoot.Children.FindAll(e => e is Item));
                Item output = (Item)Assert.Single(((ItemGroup)llpRoot.Children.Find(e => e is ItemGroup)).Children.FindAll(e => e is Item && ((Item)e).IsValue()));

                Assert.Equal(1104, modeItem.ItemID);
                Assert.Equal(1103, output.ItemID);
                // Polling (LLP_DoWork: Drive.ReadValue) asks Element.Visible, whose user level
                // comes from the hidden pool, so it is not run here.
            }
        }

        [Fact]
        public void ServiceInfo_PackageZip_HoldsTheCollectedParts_TempFolderDeleted()
        {
            using (OnlineDrive online = new OnlineDrive().Connect())
            using (var tmp = new GalbeVanTempFolder())
            {
                Drive drive = online.Drive;
                string directoryPath = tmp.File("collect");
                Directory.CreateDirectory(directoryPath);
                string Part(ServiceInfos kind) => Path.Combine(directoryPath, new ServiceInfo(kind).FileName);

                // The steps of ServiceInfoView.RunWorker that need no window
                System.Data.DataTable counters = drive.DriveCommunication.GetHMICounters();
                File.WriteAllText(Part(ServiceInfos.CommunicationDiagnostics), counters.Rows[0][0] + ": " + counters.Rows[0][1]);

                bool loadWholeTreeStructure = true;
                drive.UploadFaultsFromDrive(Drive.FaultType.AllFaults, ref loadWholeTreeStructure);
                ItemXMLParser faults = new ItemXMLParser(ItemXMLParser.Mode.WRITE, drive.CommunicationSettings.Info, ItemXMLParser.DocumentType.FAULT, "1.0");
                faults.Parse(drive.FaultGroup, drive.ConvPairTableStorage, drive.SDTFormatManager, null);
                faults.WriteXML(Part(ServiceInfos.Faults));

                drive.CommunicationSettings.DriveInfoManager.Init("Drive", "not available");
                drive.CommunicationSettings.DriveInfoManager.Save(Part(ServiceInfos.DriveInfo));

                string zipFilePath = tmp.File("service.zip");
                Assert.True(new global::FileHandler.Zip().CreateZip(zipFilePath, directoryPath));
                Directory.Delete(directoryPath, true);

                List<string> names = new List<string>();
                using (ZipFile zip = new ZipFile(zipFilePath))
                {
                    foreach (ZipEntry entry in zip)
                        names.Add(Path.GetFileName(entry.Name));
                }
                names.Sort();
                Assert.Equal(new[] { "CommunicationDiagnostics.txt", "DriveInfo.txt", "Faults.dfd" }, names);
                Assert.False(Directory.Exists(directoryPath));
            }
        }
    }
}
