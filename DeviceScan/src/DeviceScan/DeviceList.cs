/*
 * Keeps one process-wide list of supported device descriptions, created empty when the class is
 * first used and filled by callers through SupportedDevices. IsDeviceAllowed and GetLanguageFileID
 * search it linearly in list order.
 */
using System;
using System.Collections.Generic;

namespace DeviceScan
{
    public static class DeviceList
    {
        static DeviceList()
        {
            SupportedDevices = new List<DeviceIdentification>();
        }

        public static List<DeviceIdentification> SupportedDevices { get; private set; }

        /// <summary>
        /// Returns true at the first entry whose drive type, brand, M code and device type all
        /// equal the arguments, with strings compared case-sensitively; an empty list gives false.
        /// </summary>
        public static bool IsDeviceAllowed(int driveType, string brand, string mCode, int deviceType)
        {
            foreach (DeviceIdentification device in SupportedDevices)
            {
                if ((device.DriveType == driveType)
                    && (device.Brand.Equals(brand))
                    && (device.MCode.Equals(mCode))
                    && (device.DeviceType.Equals(deviceType)))
                {
                    return (0 == 0);
                }
            }
            return (0 != 0);
        }

        /// <summary>
        /// A matching entry with an equal ApplicationID wins at once; otherwise the last matching
        /// entry without an ApplicationID is used. E.g. entries with ApplicationID null and "A"
        /// give the second for "A" and the first for "B". Returns an empty string when nothing fits
        /// or the chosen entry has no LanguageFileID.
        /// </summary>
        public static string GetLanguageFileID(string mCode, int deviceType, string applicationID)
        {
            DeviceIdentification foundDevice = null;
            foreach (DeviceIdentification candidate in SupportedDevices)
            {
                if ((candidate.MCode == mCode) && (candidate.DeviceType == deviceType))
                {
                    if ((candidate.ApplicationID != null) && (candidate.ApplicationID.Equals(applicationID)))
                    {
                        foundDevice = candidate;
                        break;
                    }
                    else if (candidate.ApplicationID == null)
                    {
                        foundDevice = candidate;
                    }
                }
            }
            if ((foundDevice != null) && (foundDevice.LanguageFileID != null))
            {
                return foundDevice.LanguageFileID;
            }
            return string.Empty;
        }
    }
}
