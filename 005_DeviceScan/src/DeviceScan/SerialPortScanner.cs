using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace DeviceScan
{
    /// <summary>
    /// Lists the serial ports of this machine for the device scan.
    /// </summary>
    internal class SerialPortScanner
    {
        /// <summary>
        /// Port names present on this machine, each once and in name order ("COM2" before
        /// "COM10").
        /// </summary>
        public IEnumerable<string> ScanForOpenAvailablePorts()
        {
            return SerialPort.GetPortNames()
                .Distinct()
                .OrderBy(port => port.Length)
                .ThenBy(port => port, StringComparer.OrdinalIgnoreCase);
        }
    }

    internal static class Utils
    {
        /// <summary>
        /// Opens the port once to see whether a device can be reached on it and returns the name
        /// shown in the scan list. A port in use by another program throws
        /// UnauthorizedAccessException, which the scan reports as "No access". inBootMode is true
        /// when the port could be opened, so the protocol detector then decides between the
        /// bootloader and a drive.
        /// </summary>
        public static string GetCurrentDevice(string port, out bool inBootMode)
        {
            inBootMode = false;
            using (SerialPort serialPort = new SerialPort(port))
            {
                serialPort.Open();
                inBootMode = serialPort.IsOpen;
                serialPort.Close();
            }
            return port;
        }
    }
}
