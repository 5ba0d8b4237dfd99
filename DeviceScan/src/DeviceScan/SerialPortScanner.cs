using System;
using System.Collections.Generic;
using System.Linq;
using Serial;

namespace DeviceScan
{
    /// <summary>
    /// Lists the serial ports of this machine for the device scan.
    /// </summary>
    internal class SerialPortScanner
    {
        /// <summary>
        /// Port names the communication framework offers, each once and in name order ("COM2"
        /// before "COM10").
        /// </summary>
        public IEnumerable<string> ScanForOpenAvailablePorts()
        {
            return new SerialPortSettings().SerialPortNames
                .Distinct()
                .OrderBy(port => port.Length)
                .ThenBy(port => port, StringComparer.OrdinalIgnoreCase);
        }
    }

    internal static class Utils
    {
        /// <summary>
        /// Opens the port once through the communication framework to see whether a device can be
        /// reached on it and returns the name shown in the scan list. A port in use by another
        /// program throws UnauthorizedAccessException, which the scan reports as "No access".
        /// inBootMode is true when the port could be opened, so the protocol detector then decides
        /// between the bootloader and a drive.
        /// </summary>
        public static string GetCurrentDevice(string port, out bool inBootMode)
        {
            SerialPortSettings settings = new SerialPortSettings();
            settings.PortName = port;
            SerialComm link = new SerialComm(settings);
            link.Open();
            inBootMode = link.IsOpen;
            link.Close();
            return settings.GetSerialPortFriendlyName(port);
        }
    }
}
