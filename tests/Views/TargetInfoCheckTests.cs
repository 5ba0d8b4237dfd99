using GalbeVan;
using DCT.Tests.GalbeVan;
using Xunit;

namespace DCT.Tests.Views
{
    /// <summary>
    /// The parameter browser's worker reads the drive's identification again (CheckDriveInformation)
    /// and compares it with the one it holds: a model type of 0 means the drive gave none.
    /// </summary>
    public class TargetInfoCheckTests
    {
        [Fact]
        public void OnlineDrive_IdentificationReadAgain_SameModelAndCode()
        {
            using (OnlineDrive online = new OnlineDrive().Connect())
            {
                TargetInfo info = online.Drive.CheckDriveInformation();

                Assert.Equal("SIMDRIVE01", info.MCode);
                Assert.Equal(online.Drive.CommunicationSettings.Info.DriveModelType, info.DriveModelType);
                Assert.Equal(online.Drive.CommunicationSettings.Info.DriveName, info.DriveName);
            }
        }

        [Fact]
        public void OfflineDrive_GivesNoModelType()
        {
            using (OnlineDrive online = new OnlineDrive().Connect())
            {
                online.Drive.GoOffline();

                Assert.Equal(0, online.Drive.CheckDriveInformation().DriveModelType);
            }
        }
    }
}
