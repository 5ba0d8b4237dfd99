using System;
using System.IO;

namespace GalbeVan
{
    [System.Serializable]
    public class ParameterDataWrapper
    {
        private App.IecValueRecord _data;
        private Drive _drive;

        public ParameterDataWrapper(App.IecValueRecord data, Drive drive)
        {
            this._drive = drive;
            this._data = data;
        }

        public ushort ValueID
        {
            get
            {
                return _data.ValueID;
            }
        }

        public string IEC_TypeString
        {
            get
            {
                return _data.IecTypeName;
            }
        }

        public string IEC_ValueString
        {
            get
            {
                return _data.DisplayValue;
            }
        }
       
        public string VariableText
        {
            get
            {
                DeviceScan.DeviceIdentification d = null;
                if (this._drive != null)
                {
                    // Text is only produced when the drive has version infos; otherwise, or for an
                    // unknown device type, it is empty.
                    if (this._drive.CommunicationSettings.LastUsedVersionInfos.MCAVersionInfos != null)
                    {
                        foreach (DeviceScan.DeviceIdentification tmpDevice in DeviceScan.DeviceList.SupportedDevices)
                        {
                            // Device types are matched by comparing the enum's string form with
                            // the stored DriveIDDeviceType text.
                            if (tmpDevice.DeviceType.ToString() == this._drive.CommunicationSettings.LastUsedVersionInfos.MCAVersionInfos.DriveIDDeviceType)
                            {
                                d = tmpDevice;
                                break;
                            }
                        }
                        if (d == null)
                        {
                            return string.Empty;
                        }
                        if (d.DriveType == DeviceScan.Devices.NGInt)
                        {
                            // For NGInt the label is looked up by the value ID as a decimal string
                            // in the device's language file.
                            return App.LabelTable.ReturnTitleFromLED(d.LanguageFileID).ReturnValue(this.ValueID.ToString());
                        }
                        else if (d.DriveType == DeviceScan.Devices.MCIF)
                        {
                            return "MCIF: Firmware Update possible";
                        }
                    }
                }
                return string.Empty;
            }
        }

        public bool IsSystemParameter
        {
            get
            {
                // A parameter counts as system only when its parent is a SystemParameters
                // instance.
                return (this._data.Parent is App.SystemParameters);
            }
        }
    }
}
