using GalbeVan;
using Xunit;
using DriveType = GalbeVan.DriveProperties.DriveType;

namespace DCT.Tests.GalbeVan
{
    public class DriveKindTests
    {
        [Fact]
        public void DrivesAsTheViewsCreateThem_AreTheKindsTheViewsTest()
        {
            // The communication settings dialog creates Servo drives and the scan Normal ones; the
            // parameter browser goes online for COMMUNICATION, InfoBox polls Device, LLP polls Real.
            foreach (DriveType created in new[] { DriveType.Servo, DriveType.Normal })
            {
                DriveType type = new Drive(created).DriveProperties.Type;
                Assert.Equal(DriveType.COMMUNICATION, type);
                Assert.Equal(DriveType.Device, type);
                Assert.Equal(DriveType.Real, type);
            }
            // A parameter file opens as File, which the browser downloads from as OFFLINE.
            Assert.Equal(DriveType.OFFLINE, new Drive(DriveType.File).DriveProperties.Type);
            // A user set: DriveWindows.UserSet looks for AFE, InfoBox shows it as Monitor.
            DriveType userSet = new Drive(DriveType.USERSET).DriveProperties.Type;
            Assert.Equal(DriveType.AFE, userSet);
            Assert.Equal(DriveType.Monitor, userSet);
            Assert.NotEqual(DriveType.COMMUNICATION, userSet);
            Assert.NotEqual(DriveType.File, userSet);
        }
    }
}
