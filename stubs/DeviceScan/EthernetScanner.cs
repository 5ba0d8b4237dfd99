// Stand-in for the native Ethernet HMI scanner (Scanner_x86 / Scanner_x64 over the native scanner
// DLLs), which finds drives on the network and reports each one as a notification message. This
// plain stand-in looks only on this machine: it tries a TCP connection to each port in ScanPorts on
// ScanHost (127.0.0.1) and reports every port that accepts, which is where the simulated drive
// listens.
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
        public static List<int> ScanPorts = new List<int>();

        /// <summary>Time allowed for one connection attempt.</summary>
        public static int ConnectTimeoutMs = 500;

        public event EthernetHMIScannerNotificationMessageInterface NewMessage;

        private readonly object m_lock = new object();
        private List<string> m_brandIDs = new List<string>();
        private Thread m_thread;
        private volatile bool m_stop;
        private volatile bool m_closed;

        public int SetBrandIDFactoryScanSetting(IList<string> brandIDs)
        {
            if (brandIDs == null)
            {
                return -1;
            }
            lock (m_lock)
            {
                m_brandIDs = new List<string>(brandIDs);
            }
            return 0;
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

        private void Scan()
        {
            foreach (int port in new List<int>(ScanPorts))
            {
                if (m_stop)
                {
                    return;
                }
                if (Accepts(ScanHost, port))
                {
                    string deviceID = ScanHost + ":" + port;
                    EthernetHMIScannerNotificationMessageInterface handler = NewMessage;
                    if (handler != null)
                    {
                        handler(new EthernetHMIScannerNotificationMessage(ScanHost, (ushort)port, deviceID, deviceID));
                    }
                }
            }
        }

        private static bool Accepts(string host, int port)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    IAsyncResult result = client.BeginConnect(host, port, null, null);
                    if (!result.AsyncWaitHandle.WaitOne(ConnectTimeoutMs))
                    {
                        return false;
                    }
                    client.EndConnect(result);
                    return client.Connected;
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
