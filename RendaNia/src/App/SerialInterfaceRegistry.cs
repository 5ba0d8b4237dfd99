/*
 * Sets the SerInterface value to zero in the Device Parameters subkey of every port subkey under a
 * fixed HKLM path. The single public method does all the work and keeps no state.
 */
using Microsoft.Win32;

namespace App
{
    public static class SerialInterfaceRegistry
    {
        private const string PortsKeyPath = "SYSTEM\\CurrentControlSet\\Enum\\mxuport\\com";
        private const string DeviceParametersKey = "Device Parameters";
        private const string SerInterfaceValueName = "SerInterface";

        public static void ResetSerialInterfaces()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(PortsKeyPath);
            // A missing parent key means nothing is written.
            if (key != null)
            {
                string[] portNames = key.GetSubKeyNames();
                if (portNames.Length >= 1)
                {
                    string portName;
                    string[] ports = portNames;
                    for (int i = 0; i < ports.Length; i += 1)
                    {
                        portName = ports[i];
                        // Opens with write access, which the read-only parent handle does not
                        // give; writing under HKLM normally needs administrator rights.
                        key = Registry.LocalMachine.OpenSubKey(
                            System.IO.Path.Combine(System.IO.Path.Combine(PortsKeyPath, portName), DeviceParametersKey),
                            true);
                        // A boxed int is stored as a REG_DWORD value.
                        key.SetValue(SerInterfaceValueName, (object)0);
                    }
                }
            }
        }
    }
}
