using System;
using Microsoft.Win32;

namespace DCT
{
    /// <summary>
    /// Sets the serial ports of Moxa USB-to-serial adapters to 4-wire (RS-422) mode, the mode the
    /// drives are wired for. The ports keep their mode in the "Interface" value of their device
    /// parameters; ports of other makers are left alone.
    /// </summary>
    public static class MoxaRegistryChanger
    {
        private const string MOXA_ENUM_KEY = @"SYSTEM\CurrentControlSet\Enum\MXUPORT";
        private const string DEVICE_PARAMETERS = "Device Parameters";
        private const string INTERFACE_VALUE = "Interface";
        private const int INTERFACE_4WIRE = 1;

        /// <summary>
        /// Changes every Moxa port found to 4-wire mode. Throws when the registry may not be
        /// written (the caller ignores that).
        /// </summary>
        public static void ChangeAllMoxasTo4w()
        {
            using (RegistryKey moxaKey = Registry.LocalMachine.OpenSubKey(MOXA_ENUM_KEY))
            {
                if (moxaKey == null)
                    return;
                foreach (string deviceName in moxaKey.GetSubKeyNames())
                {
                    using (RegistryKey deviceKey = moxaKey.OpenSubKey(deviceName))
                    {
                        foreach (string instanceName in deviceKey.GetSubKeyNames())
                        {
                            using (RegistryKey parameters = deviceKey.OpenSubKey(instanceName + "\\" + DEVICE_PARAMETERS, true))
                            {
                                if (parameters != null && parameters.GetValue(INTERFACE_VALUE) != null)
                                    parameters.SetValue(INTERFACE_VALUE, INTERFACE_4WIRE, RegistryValueKind.DWord);
                            }
                        }
                    }
                }
            }
        }
    }
}
