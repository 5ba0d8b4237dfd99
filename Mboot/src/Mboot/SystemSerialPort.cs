using System;
using System.IO.Ports;

namespace Mboot
{
    /// <summary>
    /// A serial port of this machine as the port of a bootloader session.
    /// </summary>
    public class SystemSerialPort : ISerialPort
    {
        private SerialPort m_port;
        private PortSettings m_settings;

        public event EventHandler DataReceived;
        public event EventHandler ErrorOccurred;

        public SystemSerialPort(string portName, int baudRate)
        {
            m_settings = new PortSettings();
            m_settings.PortName = portName;
            m_settings.BaudRate = baudRate;
            m_port = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
            m_port.DataReceived += delegate (object sender, SerialDataReceivedEventArgs e)
            {
                if (DataReceived != null)
                {
                    DataReceived(this, e);
                }
            };
            m_port.ErrorReceived += delegate (object sender, SerialErrorReceivedEventArgs e)
            {
                if (ErrorOccurred != null)
                {
                    ErrorOccurred(this, e);
                }
            };
        }

        public void Open()
        {
            m_port.Open();
        }

        public void Close()
        {
            m_port.Close();
        }

        public void SendFrame(IFrame frame)
        {
            m_port.Write(frame.Data, 0, frame.Data.Length);
        }

        public byte[] ReadAll()
        {
            int count = m_port.BytesToRead;
            if (count <= 0)
            {
                return null;
            }
            byte[] data = new byte[count];
            int read = m_port.Read(data, 0, count);
            if (read < count)
            {
                Array.Resize(ref data, read);
            }
            return data;
        }

        public PortKind GetPortKind()
        {
            return PortKind.Serial;
        }

        public object GetSettings()
        {
            return m_settings.Clone();
        }

        /// <summary>
        /// Applies the baud rate; the status code is driven on the DTR and RTS lines (bit 0 and 1).
        /// </summary>
        public void ApplySettings(object settings)
        {
            m_settings = ((PortSettings)settings).Clone();
            m_port.BaudRate = m_settings.BaudRate;
            if (m_port.IsOpen)
            {
                m_port.DtrEnable = (m_settings.StatusCode & 1) != 0;
                m_port.RtsEnable = (m_settings.StatusCode & 2) != 0;
            }
        }
    }
}
