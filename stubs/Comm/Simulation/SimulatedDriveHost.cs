// Stand-in for a drive: starts the simulated drive for a running program. When the environment
// names a TCP port (DCT_SIMDRIVE_TCP_PORT) the drive listens on 127.0.0.1 at that port as soon as
// a connection to this machine at that port is opened; when it names a serial port
// (DCT_SIMDRIVE_SERIAL_PORT, for instance COM9) a connection opened on that port name reaches the
// simulated drive instead of the machine's port. DCT_SIMDRIVE_DATA may name another data file.
// The program's own connection settings (host and port, or COM port and baud rate) decide where
// it connects; nothing here picks an address for it.
using System;
using System.Net;
using CommInterfaces;

namespace DriveSimulation
{
    public static partial class SimulatedDriveHost
    {
        public const string TcpPortVariable = "DCT_SIMDRIVE_TCP_PORT";
        public const string SerialPortVariable = "DCT_SIMDRIVE_SERIAL_PORT";
        public const string DataFileVariable = "DCT_SIMDRIVE_DATA";

        private static readonly object s_lock = new object();
        private static SimulatedDrive s_drive;

        /// <summary>The drive started for this process, if any.</summary>
        public static SimulatedDrive Drive
        {
            get { return s_drive; }
        }

        private static SimulatedDrive EnsureDrive()
        {
            lock (s_lock)
            {
                if (s_drive == null)
                {
                    string data = Environment.GetEnvironmentVariable(DataFileVariable);
                    s_drive = new SimulatedDrive(string.IsNullOrEmpty(data) ? DriveImage.LoadDefault() : DriveImage.LoadFile(data));
                }
                return s_drive;
            }
        }

        /// <summary>Called before a TCP connection opens: starts the drive when the connection
        /// goes to this machine at the configured port.</summary>
        public static void BeforeTcpConnect(string host, int port)
        {
            int configured;
            if (!int.TryParse(Environment.GetEnvironmentVariable(TcpPortVariable), out configured) || configured != port)
            {
                return;
            }
            IPAddress address;
            bool local = string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
                || (IPAddress.TryParse(host, out address) && IPAddress.IsLoopback(address));
            if (!local)
            {
                return;
            }
            lock (s_lock)
            {
                SimulatedDrive drive = EnsureDrive();
                if (drive.Port == 0)
                {
                    drive.StartTcp(port);
                }
            }
        }

        /// <summary>A link to the simulated drive when portName is the configured serial port, else null.</summary>
        public static ICommLink SerialLinkFor(string portName)
        {
            string configured = Environment.GetEnvironmentVariable(SerialPortVariable);
            if (string.IsNullOrEmpty(configured) || !string.Equals(configured, portName, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return EnsureDrive().CreateLink();
        }
    }
}
