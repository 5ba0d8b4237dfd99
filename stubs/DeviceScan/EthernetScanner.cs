// Stand-in for the native Ethernet HMI scanner (Scanner_x86 / Scanner_x64 over the native scanner
// DLLs), which finds drives on the network and reports each one as a notification message. This
// plain stand-in looks only on this machine: it tries a TCP connection to each port in ScanPorts on
// ScanHost (127.0.0.1), again and again until stopped, and reports once every port that accepts,
// which is where the simulated drive listens. The ports to look at come from the simulated drive's
// setting (DCT_SIMDRIVE_TCP_PORT) unless a caller sets ScanPorts.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace DeviceScan
{
    public delegate void EthernetHMIScannerNotificationMessageInterface(EthernetHMIScannerNotificationMessage Message);

    /// <summary>One device the scanner found.</summary>
    public class EthernetHMIScannerNotificationMessage
    {
        public EthernetHMIScannerNotificationMessage(string ipAddress, ushort port, string deviceID, string friendlyName)
        {
            IpAddress = ipAddress;
            Port = port;
            DeviceID = deviceID;
            FriendlyName = friendlyName;
        }

        public string IpAddress { get; private set; }

        public ushort Port { get; private set; }

        public string DeviceID { get; private set; }

        public string FriendlyName { get; private set; }
    }

    public abstract class Scanner
    {
        /// <summary>Host that is searched; this machine.</summary>
        public static string ScanHost = "127.0.0.1";

        /// <summary>TCP ports on ScanHost where a drive may listen.</summary>
        public static List<int> ScanPorts = PortsFromSetting();

        /// <summary>Pause between two looks for the ports not found yet.</summary>
        public static int RescanIntervalMs = 500;

        public event EthernetHMIScannerNotificationMessageInterface NewMessage;

        private readonly object m_lock = new object();
        private Thread m_thread;
        private volatile bool m_stop;
        private volatile bool m_closed;

        /// <summary>The brands whose drives the scan reports; this machine's drive is reported
        /// whatever its brand.</summary>
        public int SetBrandIDFactoryScanSetting(IList<string> brandIDs)
        {
            return brandIDs == null ? -1 : 0;
        }

        public int StartScanner()
        {
            if (m_closed)
            {
                return -1;
            }
            lock (m_lock)
            {
                if (m_thread != null && m_thread.IsAlive)
                {
                    return 0;
                }
                m_stop = false;
                m_thread = new Thread(Scan);
                m_thread.IsBackground = true;
                m_thread.Start();
            }
            return 0;
        }

        public int StopScanner()
        {
            m_stop = true;
            Thread thread = m_thread;
            if (thread != null)
            {
                thread.Join();
            }
            return 0;
        }

        /// <summary>True once the scanner has been closed; it then reports nothing more.</summary>
        public bool IsDone()
        {
            return m_closed;
        }

        public int Close()
        {
            StopScanner();
            m_closed = true;
            return 0;
        }

        /// <summary>Looks again every RescanIntervalMs for the ports not found yet, until
        /// stopped; each drive is reported once per start.</summary>
        private void Scan()
        {
            List<int> pending = new List<int>(ScanPorts);
            while (!m_stop && pending.Count > 0)
            {
                foreach (int port in new List<int>(pending))
                {
                    if (m_stop)
                    {
                        return;
                    }
                    if (Accepts(ScanHost, port))
                    {
                        pending.Remove(port);
                        string deviceID = ScanHost + ":" + port;
                        EthernetHMIScannerNotificationMessageInterface handler = NewMessage;
                        if (handler != null)
                        {
                            handler(new EthernetHMIScannerNotificationMessage(ScanHost, (ushort)port, deviceID, deviceID));
                        }
                    }
                }
                for (int waited = 0; !m_stop && pending.Count > 0 && waited < RescanIntervalMs; waited += 50)
                {
                    Thread.Sleep(50);
                }
            }
        }

        private static List<int> PortsFromSetting()
        {
            List<int> ports = new List<int>();
            int port;
            if (int.TryParse(Environment.GetEnvironmentVariable(DriveSimulation.SimulatedDriveHost.TcpPortVariable), out port))
            {
                ports.Add(port);
            }
            return ports;
        }

        private static bool Accepts(string host, int port)
        {
            DriveSimulation.SimulatedDriveHost.BeforeTcpConnect(host, port);
            try
            {
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    socket.Connect(host, port);
                    return socket.Connected;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }

    /// <summary>Scanner for a 32-bit process.</summary>
    public class Scanner_x86 : Scanner
    {
    }

    /// <summary>Scanner for a 64-bit process.</summary>
    public class Scanner_x64 : Scanner
    {
    }
}
