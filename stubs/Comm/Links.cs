// Stand-in for the maker's communication framework: the byte links below an HMI connection,
// Serial.SerialComm (a serial port) and TcpIp.TCPComm (a TCP socket). They open exactly the port
// or host the settings name; a port that the environment gives to the simulated drive (see
// DriveSimulation.SimulatedDriveHost) reaches that drive.
using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using CommInterfaces;

namespace CommInterfaces
{
    public partial interface ICommLink
    {
        /// <summary>Name of the port or endpoint this link uses.</summary>
        string GetPortName();
    }

    /// <summary>A link over a stream; reads wait at most the given time.</summary>
    public abstract class StreamLink : ICommLink
    {
        public event ErrorEventDelegate ErrorInfoEvent;

        protected abstract Stream OpenStream();
        protected abstract void CloseStream();
        protected Stream Stream { get; private set; }

        public abstract string GetPortName();

        public bool IsOpen
        {
            get { return Stream != null; }
        }

        public void Open()
        {
            if (Stream == null)
            {
                try
                {
                    Stream = OpenStream();
                }
                catch (Exception ex)
                {
                    ReportError("Cannot open " + GetPortName() + ": " + ex.Message);
                    throw;
                }
            }
        }

        public void Close()
        {
            if (Stream != null)
            {
                try
                {
                    CloseStream();
                }
                finally
                {
                    Stream = null;
                }
            }
        }

        public void Write(byte[] data)
        {
            if (Stream == null)
            {
                throw new IOException(GetPortName() + " is not open.");
            }
            try
            {
                WriteBytes(data);
            }
            catch (Exception ex)
            {
                ReportError("Write to " + GetPortName() + " failed: " + ex.Message);
                throw;
            }
        }

        public int Read(byte[] buffer, int offset, int count, int timeoutMs)
        {
            if (Stream == null)
            {
                throw new IOException(GetPortName() + " is not open.");
            }
            try
            {
                return ReadWithTimeout(buffer, offset, count, timeoutMs);
            }
            catch (TimeoutException)
            {
                return 0;
            }
            catch (IOException ex)
            {
                if (ex.InnerException is SocketException && ((SocketException)ex.InnerException).SocketErrorCode == SocketError.TimedOut)
                {
                    return 0;
                }
                ReportError("Read from " + GetPortName() + " failed: " + ex.Message);
                throw;
            }
        }

        protected abstract int ReadWithTimeout(byte[] buffer, int offset, int count, int timeoutMs);

        protected virtual void WriteBytes(byte[] data)
        {
            Stream.Write(data, 0, data.Length);
            Stream.Flush();
        }

        public abstract void DiscardInBuffer();

        protected void ReportError(string text)
        {
            ErrorEventDelegate handler = ErrorInfoEvent;
            if (handler != null)
            {
                handler(this, text);
            }
        }
    }
}

namespace Serial
{
    /// <summary>A serial port link.</summary>
    public partial class SerialComm : StreamLink
    {
        private readonly SerialPortSettings m_settings;
        private SerialPort m_port;

        public SerialComm(SerialPortSettings settings)
        {
            m_settings = settings;
        }

        public SerialPortSettings Settings
        {
            get { return m_settings; }
        }

        public override string GetPortName()
        {
            return m_settings.PortName;
        }

        /// <summary>The simulated drive's link when the settings name its serial port.</summary>
        private ICommLink m_simulated;

        protected override Stream OpenStream()
        {
            m_simulated = DriveSimulation.SimulatedDriveHost.SerialLinkFor(m_settings.PortName);
            if (m_simulated != null)
            {
                m_simulated.Open();
                return Stream.Null;
            }
            m_port = new SerialPort(m_settings.PortName, m_settings.BaudRate, m_settings.Parity, m_settings.DataBits, m_settings.StopBits);
            m_port.Open();
            return m_port.BaseStream;
        }

        protected override void CloseStream()
        {
            if (m_simulated != null)
            {
                m_simulated.Close();
                m_simulated = null;
                return;
            }
            m_port.Close();
            m_port = null;
        }

        protected override int ReadWithTimeout(byte[] buffer, int offset, int count, int timeoutMs)
        {
            if (m_simulated != null)
            {
                return m_simulated.Read(buffer, offset, count, timeoutMs);
            }
            m_port.ReadTimeout = Math.Max(1, timeoutMs);
            return m_port.Read(buffer, offset, count);
        }

        protected override void WriteBytes(byte[] data)
        {
            if (m_simulated != null)
            {
                m_simulated.Write(data);
                return;
            }
            base.WriteBytes(data);
        }

        public override void DiscardInBuffer()
        {
            if (m_simulated != null)
            {
                m_simulated.DiscardInBuffer();
            }
            else if (m_port != null)
            {
                m_port.DiscardInBuffer();
            }
        }
    }
}

namespace TcpIp
{
    /// <summary>A TCP link to the host and port of the settings.</summary>
    public partial class TCPComm : StreamLink
    {
        private readonly TCPCommSettings m_settings;
        private TcpClient m_client;

        public TCPComm(TCPCommSettings settings)
        {
            m_settings = settings;
        }

        public TCPCommSettings Settings
        {
            get { return m_settings; }
        }

        public override string GetPortName()
        {
            return m_settings.HostName + ":" + m_settings.Port;
        }

        protected override Stream OpenStream()
        {
            DriveSimulation.SimulatedDriveHost.BeforeTcpConnect(m_settings.HostName, m_settings.Port);
            m_client = new TcpClient();
            IAsyncResult connect = m_client.BeginConnect(m_settings.HostName, m_settings.Port, null, null);
            if (!connect.AsyncWaitHandle.WaitOne(Math.Max(1000, m_settings.Timeout)))
            {
                m_client.Close();
                throw new TimeoutException("No answer from " + GetPortName() + ".");
            }
            m_client.EndConnect(connect);
            m_client.NoDelay = true;
            return m_client.GetStream();
        }

        protected override void CloseStream()
        {
            m_client.Close();
            m_client = null;
        }

        protected override int ReadWithTimeout(byte[] buffer, int offset, int count, int timeoutMs)
        {
            m_client.ReceiveTimeout = Math.Max(1, timeoutMs);
            NetworkStream stream = (NetworkStream)Stream;
            if (!stream.DataAvailable && !m_client.Client.Poll(Math.Max(1, timeoutMs) * 1000, SelectMode.SelectRead))
            {
                return 0;
            }
            int read = stream.Read(buffer, offset, count);
            if (read == 0)
            {
                throw new IOException(GetPortName() + " closed the connection.");
            }
            return read;
        }

        public override void DiscardInBuffer()
        {
            NetworkStream stream = Stream as NetworkStream;
            byte[] scratch = new byte[256];
            while (stream != null && stream.DataAvailable)
            {
                stream.Read(scratch, 0, scratch.Length);
            }
        }
    }
}
