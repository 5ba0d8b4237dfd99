// Stand-in for the remote HMI server, the helper process that the RemoteHMI part starts and talks
// to over TCP on this machine: it takes the text lines of the remote HMI protocol (">op URI",
// ">sr"/">sw"/">swr" object, data as hex pairs joined by '-', wait time; ">gm"; ">cl"; ">ctrl")
// and answers each with one line ("<op", "<sa", "<gm", "<cl", "<ctrl"), relaying the HMI requests
// over an HMI connection (HMI.HMIMain) to the drive that the OPEN line names ("TCP://host:port" or
// "COM://port,baud"). It runs inside the process and listens on 127.0.0.1 at Port.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CommInterfaces;
using HMI;

namespace RemoteHMIServer
{
    public class RemoteHmiServer : IDisposable
    {
        /// <summary>The port the RemoteHMI part connects to.</summary>
        public const int DefaultPort = 65381;

        private readonly List<TcpClient> m_clients = new List<TcpClient>();
        private TcpListener m_listener;
        private Thread m_acceptThread;
        private volatile bool m_stopping;

        public RemoteHmiServer() : this(DefaultPort)
        {
        }

        public RemoteHmiServer(int port)
        {
            Port = port;
        }

        /// <summary>The port on 127.0.0.1 the server listens on (0 before Start: a free one).</summary>
        public int Port { get; private set; }

        public void Start()
        {
            m_listener = new TcpListener(IPAddress.Loopback, Port);
            m_listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_listener.Start();
            Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            m_acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "RemoteHmiServer" };
            m_acceptThread.Start();
        }

        public void Stop()
        {
            m_stopping = true;
            if (m_listener != null)
            {
                m_listener.Stop();
            }
            lock (m_clients)
            {
                foreach (TcpClient client in m_clients)
                {
                    client.Close();
                }
                m_clients.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void AcceptLoop()
        {
            while (!m_stopping)
            {
                try
                {
                    TcpClient client = m_listener.AcceptTcpClient();
                    client.NoDelay = true;
                    lock (m_clients)
                    {
                        m_clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "RemoteHmiServer session" }.Start();
                }
                catch (Exception)
                {
                    if (m_stopping)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>One client: one HMI connection to the drive, one request line at a time.</summary>
        private void Serve(TcpClient client)
        {
            HMIMain hmi = null;
            try
            {
                NetworkStream stream = client.GetStream();
                string line;
                while ((line = ReadLine(stream)) != null)
                {
                    string answer = Handle(line, ref hmi);
                    if (answer != null)
                    {
                        byte[] bytes = Encoding.ASCII.GetBytes(answer + "\n");
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            catch (Exception)
            {
                // The client went away.
            }
            finally
            {
                if (hmi != null)
                {
                    hmi.Close();
                }
                client.Close();
                lock (m_clients)
                {
                    m_clients.Remove(client);
                }
            }
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return line.Length > 0 ? line.ToString() : null;
                }
                if (b == '\n')
                {
                    return line.ToString();
                }
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
        }

        private static string Handle(string line, ref HMIMain hmi)
        {
            string[] tokens = line.Split(' ');
            switch (tokens[0].ToLowerInvariant())
            {
                case ">op":
                    if (hmi != null)
                    {
                        hmi.Close();
                        hmi = null;
                    }
                    ICommLink link = tokens.Length > 1 ? LinkFor(tokens[1]) : null;
                    if (link == null)
                    {
                        return "<op " + HMIMain.ERROR_NOT_OPEN;
                    }
                    try
                    {
                        hmi = new HMIMain(link);
                        hmi.Open();
                        return "<op " + HMIMain.OK;
                    }
                    catch (Exception)
                    {
                        hmi = null;
                        return "<op " + HMIMain.ERROR_LINK;
                    }

                case ">cl":
                    if (hmi != null)
                    {
                        hmi.Close();
                        hmi = null;
                    }
                    return "<cl " + HMIMain.OK;

                case ">gm":
                    return "<gm " + (hmi == null ? -1 : hmi.GetMode());

                case ">sr":
                case ">sw":
                case ">swr":
                    return Transfer(tokens, hmi);

                case ">ctrl":
                    return "<ctrl " + HMIMain.OK;

                default:
                    return null;
            }
        }

        private static string Transfer(string[] tokens, HMIMain hmi)
        {
            byte obj = byte.Parse(tokens[1], CultureInfo.InvariantCulture);
            HMIMessage request = new HMIMessage { Object = obj, DataField = ParseHex(tokens[2]) };
            int wait = int.Parse(tokens[3], CultureInfo.InvariantCulture);
            HMIMessage answer = new HMIMessage { Object = obj };
            int result;
            if (hmi == null)
            {
                result = HMIMain.ERROR_NOT_OPEN;
            }
            else if (tokens[0].ToLowerInvariant() == ">sr")
            {
                result = hmi.SendReceive(obj, request, answer, wait);
            }
            else if (tokens[0].ToLowerInvariant() == ">swr")
            {
                result = hmi.SendWriteWithResponse(obj, request, answer, wait);
            }
            else
            {
                result = hmi.SendWrite(obj, request);
            }
            string data = answer.DataField == null ? "" : BitConverter.ToString(answer.DataField);
            return "<sa " + result + " " + obj + " " + data;
        }

        private static byte[] ParseHex(string text)
        {
            if (text.Length == 0)
            {
                return new byte[0];
            }
            string[] parts = text.Split('-');
            byte[] bytes = new byte[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                bytes[i] = byte.Parse(parts[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return bytes;
        }

        /// <summary>The link to the drive that a connection text names, or null.</summary>
        private static ICommLink LinkFor(string uri)
        {
            int separator = uri.IndexOf("://", StringComparison.Ordinal);
            if (separator < 0)
            {
                return null;
            }
            string kind = uri.Substring(0, separator).ToUpperInvariant();
            string rest = uri.Substring(separator + 3);
            int value;
            if (kind == "TCP")
            {
                int colon = rest.LastIndexOf(':');
                if (colon < 0 || !int.TryParse(rest.Substring(colon + 1), out value))
                {
                    return null;
                }
                return new TcpIp.TCPComm(new TcpIp.TCPCommSettings(rest.Substring(0, colon), value));
            }
            if (kind == "COM")
            {
                int comma = rest.LastIndexOf(',');
                if (comma < 0 || !int.TryParse(rest.Substring(comma + 1), out value))
                {
                    return null;
                }
                return new Serial.SerialComm(new Serial.SerialPortSettings(rest.Substring(0, comma), value));
            }
            return null;
        }
    }
}
