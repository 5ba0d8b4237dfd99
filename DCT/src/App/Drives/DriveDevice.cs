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
        /// Identification 0 is the device name (Utils.Core.IO.Monitoring.Device.DeviceName), here the drive's name.
        /// </summary>
        public static Utils.Core.IO.Monitoring.Device GetDevice(this Drive drive)
        {
            Utils.Core.IO.Monitoring.Device device = new Utils.Core.IO.Monitoring.Device();
            device.Identification[0] = drive.DriveName;
            return device;
        }
    }
}
