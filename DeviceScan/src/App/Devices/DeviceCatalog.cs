namespace App.Devices
{
    using System.Collections.Generic;
    using DeviceScan;

    public static class DeviceCatalog
    {
        private static List<DeviceIdentification> supportedDevices;

        static DeviceCatalog()
        {
            DeviceCatalog.SupportedDevices = CatalogSource.LoadDevices();
        }

        public static List<DeviceIdentification> SupportedDevices
        {
            get
            {
                return DeviceCatalog.supportedDevices;
            }
            private set
            {
                DeviceCatalog.supportedDevices = value;
            }
        }

        public static bool ContainsDevice(int driveType, string brand, string mCode, int deviceType)
        {
            foreach (DeviceIdentification deviceIdentification in DeviceCatalog.SupportedDevices)
            {
                if (deviceIdentification.DriveType == driveType)
                {
                    if (deviceIdentification.Brand == brand)
                    {
                        if (deviceIdentification.MCode == mCode)
                        {
                            if (deviceIdentification.DeviceType == deviceType)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        public static string FindDescription(string mCode, int deviceType, string driveTypeName)
        {
            DeviceIdentification deviceIdentification = null;
            foreach (DeviceIdentification deviceIdentification2 in DeviceCatalog.SupportedDevices)
            {
                if (deviceIdentification2.MCode == mCode)
                {
                    if (deviceIdentification2.DeviceType == deviceType)
                    {
                        if (deviceIdentification2.DriveTypeName != null)
                        {
                            if (deviceIdentification2.DriveTypeName == driveTypeName)
                            {
                                deviceIdentification = deviceIdentification2;
                                break;
                            }
                        }
                        if (deviceIdentification2.DriveTypeName == null)
                        {
                            deviceIdentification = deviceIdentification2;
                        }
                    }
                }
            }
            if (deviceIdentification != null)
            {
                if (deviceIdentification.Description != null)
                {
                    return deviceIdentification.Description;
                }
            }
            return string.Empty;
        }
    }
}
