using System.Collections.Generic;
using System.Linq;
using GalbeVan;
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
    /// The drive calls that FaultDiagnosticsView and OperatingBar make (the views themselves are
    /// WPF controls and do not load under Mono), against the simulated drive.
    /// </summary>
    [Collection("Views2 simulated drive")]
    public class DriveViewsTests
    {
        private static int FaultCount(Drive drive)
        {
            return drive.FaultGroup.Children.OfType<ItemGroup>().Count();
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

                // Start with PC control, slider at 50.5 %: command word 0x301 and speed reference
                // 505000 (0x0007B4A8) from index 1, most significant byte first.
                Assert.True(drive.WriteProcessData(1, 2, new byte[] { 0, 0, 0x03, 0x01, 0, 0x07, 0xB4, 0xA8 }));
                Assert.Equal((int)Drive.DriveState.Running, drive.GetMotorRunning());
                Assert.Equal(50.5, drive.GetSpeedReference());

                // Stop: the command word alone, run bit cleared
                Assert.True(drive.WriteProcessData(1, 1, new byte[] { 0, 0, 0x03, 0x00 }));
                Assert.Equal((int)Drive.DriveState.Stopped, drive.GetMotorRunning());
            }
        }
    }
}
