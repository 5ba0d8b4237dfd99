namespace App.Drives
{
    /// <summary>
    /// Texts of the drive commands (DriveCommandBase, OpenDriveCommand): the command's name and
    /// help, its options and what it traces. An option is given with or without its leading '-'.
    /// </summary>
    internal static class Messages
    {
        public const string INVALID = "invalid";

        public const string DRIVE_INFO = "DriveInfo";
        public const string DRIVE_INFO_DESCRIPTION = "Connects to a drive over Ethernet and shows it online.";
        public const string DRIVE_INFO_USAGE = "DriveInfo -host <IP address> -timeout <TCP port> [-port <profile host> -module <profile>]";

        // DriveCommandBase stores -timeout in Port, -host in Address, -port in Host and -module in
        // ProfileName; the help texts say what OpenDriveCommand does with each.
        public const string TIMEOUT = "-timeout";
        public const string TIMEOUT_OPT = "-timeout: TCP port of the drive.";
        public const string HOST = "-host";
        public const string HOST_OPT = "-host: IP address of the drive.";
        public const string PORT = "-port";
        public const string PORT_OPT = "-port: host of the connection profile given with -module.";
        public const string MODULE = "-module";
        public const string MODULE_OPT = "-module: connection profile to reach the drive by, instead of its address.";

        public const string ADDRESS_MISSING = "Give the IP address of the drive (-host) or a connection profile (-module).";
        public const string CONNECT_ADDRESS = "Connecting to drive at {0}, port {1}";
        public const string CONNECT_PROFILE = "Connecting to drive by profile {0} on {1}";
    }
}
