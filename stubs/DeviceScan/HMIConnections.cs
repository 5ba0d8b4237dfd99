// Stand-in for the maker's communication framework: the connection types the device scan builds
// (ServoCommObject, the HMI connection to a drive; TCPHMICommObject and EASerialCommHMI, the
// Ethernet link below it; Consts, the worker priorities) and the protocol detector that tells a
// board in its bootloader from a drive on a serial link. They sit on the HMI stand-in of
// stubs/Comm (HMIMain over an ICommLink).
using System;
using System.Threading;
using CommInterfaces;
using TcpIp;

namespace HMI
{
    public static class Consts
    {
        /// <summary>Priority of the worker that serves a scanned connection.</summary>
        public const int INVOKING_PRIORITY_MEDIUM_LOW_WORKER = 2;
    }

    /// <summary>The HMI connection to one drive over a link.</summary>
    public class ServoCommObject : HMIMain
    {
        public const int STATUS_OK = 0;
        public const int STATUS_CLOSED = -1;

        public ServoCommObject(ICommLink link) : base(link)
        {
        }

        /// <summary>STATUS_OK while the link can be used (closed links open on the next request),
        /// STATUS_CLOSED after CloseConnection.</summary>
        public int GetStatus()
        {
            return m_closed ? STATUS_CLOSED : STATUS_OK;
        }

        public void CloseConnection()
        {
            m_closed = true;
            Close();
        }

        private volatile bool m_closed;
    }

    /// <summary>The TCP link of the HMI connection to a drive on Ethernet.</summary>
    public class TCPHMICommObject : TCPComm
    {
        public TCPHMICommObject(string ipAddress, int port, int invokingPriority, int pollTimeMs, int timeoutMs)
            : base(new TCPCommSettings(ipAddress, port) { Timeout = timeoutMs })
        {
        }
    }

    /// <summary>Carries the HMI frames of a drive over an Ethernet link, as over a serial line.</summary>
    public class EASerialCommHMI : ICommLink
    {
        private readonly ICommLink m_link;

        public EASerialCommHMI(ICommLink link)
        {
            m_link = link;
        }

        public event ErrorEventDelegate ErrorInfoEvent
        {
            add { m_link.ErrorInfoEvent += value; }
            remove { m_link.ErrorInfoEvent -= value; }
        }

        public bool IsOpen { get { return m_link.IsOpen; } }

        public void Open() { m_link.Open(); }

        public void Close() { m_link.Close(); }

        public void Write(byte[] data) { m_link.Write(data); }

        public int Read(byte[] buffer, int offset, int count, int timeoutMs) { return m_link.Read(buffer, offset, count, timeoutMs); }

        public void DiscardInBuffer() { m_link.DiscardInBuffer(); }

        public string GetPortName() { return m_link.GetPortName(); }
    }

    public enum ProtocolDetectorResult
    {
        /// <summary>Nothing a bootloader sends came in: the link leads to a drive.</summary>
        Error,
        /// <summary>A bootloader announced itself on the link.</summary>
        MessageDetected
    }

    public delegate void ProtocolDetectedHandler(ICommLink sender, ProtocolDetectorResult result);

    /// <summary>
    /// Listens on a link for a while after opening it. A board in its bootloader sends on its own,
    /// a drive stays silent until asked: bytes within DetectionTimeMs report MessageDetected, none
    /// report Error. The link stays open for whoever uses it next.
    /// </summary>
    public class ProtocolDetector
    {
        public static int DetectionTimeMs = 1000;

        private readonly ICommLink m_link;
        private readonly Thread m_thread;
        private volatile bool m_closed;

        public event ProtocolDetectedHandler NewMessageDetected;

        public ProtocolDetector(ICommLink link)
        {
            m_link = link;
            m_link.Open();
            m_thread = new Thread(Listen);
            m_thread.IsBackground = true;
            m_thread.Start();
        }

        public void Close()
        {
            m_closed = true;
            m_link.Close();
        }

        private void Listen()
        {
            ProtocolDetectorResult result = ProtocolDetectorResult.Error;
            DateTime end = DateTime.UtcNow.AddMilliseconds(DetectionTimeMs);
            byte[] buffer = new byte[64];
            try
            {
                while (!m_closed && DateTime.UtcNow < end)
                {
                    if (m_link.Read(buffer, 0, buffer.Length, 100) > 0)
                    {
                        result = ProtocolDetectorResult.MessageDetected;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                result = ProtocolDetectorResult.Error;
            }
            if (m_closed)
            {
                return;
            }
            // Raised from this thread, maybe before the caller subscribed: wait for a handler.
            while (!m_closed && NewMessageDetected == null)
            {
                Thread.Sleep(10);
            }
            ProtocolDetectedHandler handler = NewMessageDetected;
            if (handler != null)
            {
                handler(m_link, result);
            }
        }
    }
}
