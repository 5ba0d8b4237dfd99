// Stand-in for the maker's communication framework: the connection settings (VFCComSettings, the
// serial port settings of namespace Serial, the TCP settings of namespace TcpIp). What the user
// enters (COM port and baud rate, or host and port) is what the channel opens.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace VFC.CommUtils
{
    /// <summary>Settings of one connection to a drive.</summary>
    [Serializable]
    public abstract partial class VFCComSettings
    {
        /// <summary>Answer timeout of one request, in milliseconds.</summary>
        public int Timeout { get; set; } = 1000;

        /// <summary>The connection as an URI-like text ("COM://COM1,57600", "TCP://host:port").</summary>
        public abstract string ConnectionString { get; }

        /// <summary>True when other describes the same connection.</summary>
        public bool IsSameConnection(VFCComSettings other)
        {
            return other != null && string.Equals(ConnectionString, other.ConnectionString, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return ConnectionString;
        }
    }
}

namespace Serial
{
    /// <summary>Serial port settings, with the ports and baud rates this machine offers.</summary>
    [Serializable]
    public partial class SerialPortSettings : VFC.CommUtils.VFCComSettings
    {
        private static readonly int[] s_baudRates = { 9600, 19200, 38400, 57600, 115200 };

        public SerialPortSettings()
        {
            PortName = string.Empty;
            BaudRate = 57600;
        }

        public SerialPortSettings(string portName, int baudRate)
        {
            PortName = portName;
            BaudRate = baudRate;
        }

        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public Parity Parity { get; set; } = Parity.None;
        public int DataBits { get; set; } = 8;
        public StopBits StopBits { get; set; } = StopBits.One;

        public override string ConnectionString
        {
            get { return "COM://" + PortName + "," + BaudRate; }
        }

        /// <summary>Names of the serial ports of this machine.</summary>
        public string[] SerialPortNames
        {
            get
            {
                try
                {
                    return SerialPort.GetPortNames().Distinct().OrderBy(n => n).ToArray();
                }
                catch (Exception)
                {
                    return new string[0];
                }
            }
        }

        /// <summary>Names to show for the ports; a port has no other description here, so the
        /// friendly name is the port name.</summary>
        public string[] SerialPortFriendlyNames
        {
            get { return SerialPortNames; }
        }

        public string GetSerialPortName(string friendlyName)
        {
            return friendlyName;
        }

        public string GetSerialPortFriendlyName(string portName)
        {
            return portName;
        }

        public int[] BaudRateOptions
        {
            get { return (int[])s_baudRates.Clone(); }
        }
    }
}

namespace TcpIp
{
    /// <summary>TCP settings: host name or IP address and port of the drive.</summary>
    [Serializable]
    public partial class TCPCommSettings : VFC.CommUtils.VFCComSettings
    {
        public TCPCommSettings()
        {
            HostName = string.Empty;
        }

        public TCPCommSettings(string hostName, int port)
        {
            HostName = hostName;
            Port = port;
        }

        public string HostName { get; set; }
        public int Port { get; set; }

        public override string ConnectionString
        {
            get { return "TCP://" + HostName + ":" + Port; }
        }
    }
}
