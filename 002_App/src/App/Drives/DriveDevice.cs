using GalbeVan;

namespace App.Drives
{
    /// <summary>
    /// The trend device of a drive: what the multi-monitoring sources and recordings name the
    /// drive's signals by.
    /// </summary>
    public static class DriveDevice
    {
        /// <summary>
        /// Identification 0 is the device name (A.Device.DeviceName), here the drive's name.
        /// </summary>
        public static A.Device GetDevice(this Drive drive)
        {
            A.Device device = new A.Device();
            device.Identification[0] = drive.DriveName;
            return device;
        }
    }
}
