using System.Collections.Generic;
using System.IO;
using System.Linq;
using DriveSimulation;
using GalbeVan;
using ICSharpCode.SharpZipLib.Zip;
using DCT.Tests.GalbeVan;
using Xunit;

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
                Assert.Equal(new[] { "CommunicationDiagnostics.txt", "DriveInfo.xml", "Faults.dfd" }, names);
                Assert.False(Directory.Exists(directoryPath));
            }
        }
    }
}
