namespace DeviceScan
{
    /// <summary>
    /// Which optional columns the device scan view shows. The program takes it from the
    /// "DeviceScanVisibleColumns" resource of the brand file, so it needs a parameterless
    /// constructor and settable properties; a column the brand file does not name stays shown.
    /// </summary>
    public class VisibleColumns
    {
        public VisibleColumns()
        {
            DriveName = true;
            DriveType = true;
            Brand = true;
            Media = true;
            Port = true;
            Device = true;
        }

        public bool DriveName { get; set; }

        public bool DriveType { get; set; }

        public bool Brand { get; set; }

        public bool Media { get; set; }

        public bool Port { get; set; }

        public bool Device { get; set; }
    }
}
