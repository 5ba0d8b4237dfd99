// Stand-in for the maker's serial port layer that the Mboot library sat on (the port interface,
// its settings and the raw frame it sends), with the members Mboot and SUT call;
// a real port wraps System.IO.Ports.SerialPort, the board stand-in (BootBoard) answers in memory.
using System;

namespace Mboot
{
    /// <summary>
    /// The kind of line a port drives; the bootloader session changes the status code only on some
    /// kinds.
    /// </summary>
    public enum PortKind
    {
        Serial,
        Usb,
        Memory
    }

    /// <summary>
    /// Raw bytes handed to a port in one write.
    /// </summary>
    public interface IFrame
    {
        byte[] Data { get; }
    }

    /// <summary>
    /// A frame that is just its bytes.
    /// </summary>
    public class ByteFrame : IFrame
    {
        private byte[] m_data;

        public ByteFrame(byte[] data)
        {
            m_data = data;
        }

        public byte[] Data
        {
            get { return m_data; }
        }
    }

    /// <summary>
    /// Line settings of a port; StatusCode is the value the port drives on its status lines.
    /// </summary>
    public class PortSettings
    {
        public string PortName = "COM1";
        public int BaudRate = 9600;
        public int StatusCode;

        public PortSettings Clone()
        {
            return (PortSettings)MemberwiseClone();
        }
    }

    /// <summary>
    /// A byte port: frames go out with SendFrame, DataReceived tells that ReadAll has bytes.
    /// </summary>
    public interface ISerialPort
    {
        event EventHandler DataReceived;
        event EventHandler ErrorOccurred;

        void Open();
        void Close();
        void SendFrame(IFrame frame);
        byte[] ReadAll();
        PortKind GetPortKind();
        object GetSettings();
        void ApplySettings(object settings);
    }
}
