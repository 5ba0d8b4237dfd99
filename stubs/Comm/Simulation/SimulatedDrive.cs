// Stand-in for a drive: the simulated drive behind the communication framework. It answers HMI
// frames carrying EMI requests from its DriveImage, over TCP on this machine (127.0.0.1 and a
// port the caller chooses; 0 picks a free one), over a serial port the caller names, or over an
// in-process link. With Answering off it stays silent, as a drive that does not answer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CommInterfaces;
using EMI;
using HMI;

namespace DriveSimulation
{
    public partial class SimulatedDrive : IDisposable
    {
        private readonly DriveService m_service;
        private readonly List<FrameServer> m_servers = new List<FrameServer>();
        private TcpListener m_listener;
        private Thread m_acceptThread;
        private volatile bool m_stopping;

        public SimulatedDrive() : this(DriveImage.LoadDefault())
        {
        }

        public SimulatedDrive(DriveImage image)
        {
            m_service = new DriveService(image);
            Answering = true;
        }

        public DriveImage Image
        {
            get { return m_service.Image; }
        }

        /// <summary>False makes the drive take frames without answering them.</summary>
        public bool Answering { get; set; }

        /// <summary>Number of the next request frames the drive loses (takes without answering),
        /// as on a noisy line.</summary>
        public int DropNextFrames
        {
            get { return m_dropNextFrames; }
            set { m_dropNextFrames = value; }
        }

        private int m_dropNextFrames;

        internal bool DropFrame()
        {
            while (true)
            {
                int left = m_dropNextFrames;
                if (left <= 0)
                {
                    return false;
                }
                if (Interlocked.CompareExchange(ref m_dropNextFrames, left - 1, left) == left)
                {
                    return true;
                }
            }
        }

        /// <summary>TCP port the drive listens on, once started.</summary>
        public int Port { get; private set; }

        /// <summary>Listens on 127.0.0.1 at port (0: a free port); returns the port.</summary>
        public int StartTcp(int port)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            m_acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "SimulatedDrive TCP" };
            m_acceptThread.Start();
            return Port;
        }

        /// <summary>Serves on a serial port (the far end of the port the program opens).</summary>
        public void StartSerial(string portName, int baudRate)
        {
            Serve(new Serial.SerialComm(new Serial.SerialPortSettings(portName, baudRate)));
        }

        /// <summary>A link to this drive inside the process, for an HMIMain to open.</summary>
        public ICommLink CreateLink()
        {
            InProcessLink.Pair pair = InProcessLink.CreatePair("SimulatedDrive");
            Serve(pair.Far);
            return pair.Near;
        }

        private void AcceptLoop()
        {
            while (!m_stopping)
            {
                try
                {
                    TcpClient client = m_listener.AcceptTcpClient();
                    client.NoDelay = true;
                    Serve(new AcceptedTcpLink(client));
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

        private void Serve(ICommLink link)
        {
            FrameServer server = new FrameServer(link, this);
            lock (m_servers)
            {
                m_servers.Add(server);
            }
            server.Start();
        }

        internal byte[] Answer(byte[] request)
        {
            return m_service.Handle(request);
        }

        internal bool Stopping
        {
            get { return m_stopping; }
        }

        public void Stop()
        {
            m_stopping = true;
            if (m_listener != null)
            {
                m_listener.Stop();
            }
            lock (m_servers)
            {
                foreach (FrameServer server in m_servers)
                {
                    server.Stop();
                }
                m_servers.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>Reads frames from one link and answers them.</summary>
        private class FrameServer
        {
            private readonly ICommLink m_link;
            private readonly SimulatedDrive m_drive;
            private readonly List<byte> m_buffer = new List<byte>();
            private Thread m_thread;
            private byte m_sequence;
            private HMIFrame m_lastAnswer;
            private HMIFrame m_lastRequest;

            public FrameServer(ICommLink link, SimulatedDrive drive)
            {
                m_link = link;
                m_drive = drive;
            }

            public void Start()
            {
                m_link.Open();
                m_thread = new Thread(Run) { IsBackground = true, Name = "SimulatedDrive " + m_link.GetPortName() };
                m_thread.Start();
            }

            public void Stop()
            {
                try
                {
                    m_link.Close();
                }
                catch (Exception)
                {
                }
            }

            private void Run()
            {
                byte[] chunk = new byte[1024];
                try
                {
                    while (!m_drive.Stopping && m_link.IsOpen)
                    {
                        int read = m_link.Read(chunk, 0, chunk.Length, 100);
                        for (int i = 0; i < read; i++)
                        {
                            m_buffer.Add(chunk[i]);
                        }
                        bool crcError;
                        byte[] raw;
                        HMIFrame frame;
                        while ((frame = HMIFrame.TryParse(m_buffer, out crcError, out raw)) != null)
                        {
                            if (frame.FrameType == HMIMain.HMIFrameType.NAK && m_lastAnswer != null && frame.Sequence == m_lastAnswer.Sequence && !crcError)
                            {
                                // The tool got the answer garbled: send it again.
                                m_link.Write(m_lastAnswer.ToBytes());
                                continue;
                            }
                            if (!m_drive.Answering || !frame.IsBlock || m_drive.DropFrame())
                            {
                                continue;
                            }
                            if (crcError)
                            {
                                m_link.Write(HMIFrame.Control(HMIMain.HMIFrameType.NAK, frame.Sequence).ToBytes());
                                continue;
                            }
                            m_link.Write(HMIFrame.Control(HMIMain.HMIFrameType.ACK, frame.Sequence).ToBytes());
                            if (m_lastRequest != null && frame.Sequence == m_lastRequest.Sequence && frame.Object == m_lastRequest.Object
                                && frame.MessageType == m_lastRequest.MessageType && frame.Data.SequenceEqual(m_lastRequest.Data))
                            {
                                // The same request again (our acknowledge got lost): answer it
                                // again without doing it twice.
                                if (frame.MessageType != (byte)HMIMessageTypes.WRITE && m_lastAnswer != null)
                                {
                                    m_link.Write(m_lastAnswer.ToBytes());
                                }
                                continue;
                            }
                            m_lastRequest = frame;
                            if (frame.MessageType == (byte)HMIMessageTypes.WRITE)
                            {
                                m_drive.Answer(frame.Data);
                            }
                            else if (frame.MessageType == (byte)HMIMessageTypes.READ || frame.MessageType == (byte)HMIMessageTypes.WRITE_RESPONSE)
                            {
                                byte[] answer = frame.Object == EMIObject.Number ? m_drive.Answer(frame.Data) : new[] { EMIResult.UnknownService };
                                m_lastAnswer = HMIFrame.Block(++m_sequence, frame.Object, (byte)HMIMessageTypes.ANSWER, answer);
                                m_link.Write(m_lastAnswer.ToBytes());
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // The other end went away.
                }
                finally
                {
                    Stop();
                }
            }
        }

        /// <summary>The drive's end of an accepted TCP connection.</summary>
        private class AcceptedTcpLink : StreamLink
        {
            private readonly TcpClient m_client;

            public AcceptedTcpLink(TcpClient client)
            {
                m_client = client;
            }

            public override string GetPortName()
            {
                return m_client.Client.RemoteEndPoint == null ? "tcp" : m_client.Client.RemoteEndPoint.ToString();
            }

            protected override Stream OpenStream()
            {
                return m_client.GetStream();
            }

            protected override void CloseStream()
            {
                m_client.Close();
            }

            protected override int ReadWithTimeout(byte[] buffer, int offset, int count, int timeoutMs)
            {
                NetworkStream stream = (NetworkStream)Stream;
                if (!stream.DataAvailable && !m_client.Client.Poll(Math.Max(1, timeoutMs) * 1000, SelectMode.SelectRead))
                {
                    return 0;
                }
                int read = stream.Read(buffer, offset, count);
                if (read == 0)
                {
                    throw new IOException("Connection closed.");
                }
                return read;
            }

            public override void DiscardInBuffer()
            {
            }
        }
    }

    /// <summary>Two link ends joined inside the process.</summary>
    public class InProcessLink : ICommLink
    {
        public class Pair
        {
            public InProcessLink Near;
            public InProcessLink Far;
        }

        private readonly string m_name;
        private readonly BlockingCollection<byte> m_in;
        private readonly BlockingCollection<byte> m_out;
        private bool m_open;

        private InProcessLink(string name, BlockingCollection<byte> input, BlockingCollection<byte> output)
        {
            m_name = name;
            m_in = input;
            m_out = output;
        }

        public static Pair CreatePair(string name)
        {
            BlockingCollection<byte> a = new BlockingCollection<byte>();
            BlockingCollection<byte> b = new BlockingCollection<byte>();
            return new Pair { Near = new InProcessLink(name, a, b), Far = new InProcessLink(name + " (drive)", b, a) };
        }

        public event ErrorEventDelegate ErrorInfoEvent;

        public bool IsOpen
        {
            get { return m_open; }
        }

        public string GetPortName()
        {
            return m_name;
        }

        public void Open()
        {
            m_open = true;
        }

        public void Close()
        {
            m_open = false;
        }

        public void Write(byte[] data)
        {
            if (!m_open)
            {
                throw new IOException(m_name + " is not open.");
            }
            foreach (byte b in data)
            {
                m_out.Add(b);
            }
        }

        public int Read(byte[] buffer, int offset, int count, int timeoutMs)
        {
            int read = 0;
            byte b;
            if (count > 0 && m_in.TryTake(out b, timeoutMs))
            {
                buffer[offset + read++] = b;
                while (read < count && m_in.TryTake(out b))
                {
                    buffer[offset + read++] = b;
                }
            }
            return read;
        }

        public void DiscardInBuffer()
        {
            byte b;
            while (m_in.TryTake(out b))
            {
            }
        }
    }
}
