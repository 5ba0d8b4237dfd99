/*
 * Serializable wrapper that exposes an MCA.ParameterData's ID and IEC type and value strings. It
 * also derives a display label from an optional Drive, and reports whether the data belongs to
 * system data. Each property reads through to the wrapped data on every access, so nothing is
 * cached.
 */
using System;
using System.IO;

namespace GalbeVan
{
    [System.Serializable]
    public class ParameterDataWrapper
    {
        /// <summary>
        /// The constructor does not check for null, and every getter dereferences this field, so a
        /// null data throws when a property is read.
        /// </summary>
        private MCA.ParameterData _data;
        private Drive _drive;

        public ParameterDataWrapper(MCA.ParameterData data, Drive drive)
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
                return _data.IEC_TypeString;
            }
        }

        public string IEC_ValueString
        {
            get
            {
                return _data.IEC_ValueString;
            }
        }
       
        /// <summary>
        /// Returns an empty string when there is no drive, no version infos, or no supported device
        /// whose DeviceType text matches. It also returns empty for a matched drive type other than
        /// NGInt or MCIF.
        /// </summary>
        public string VariableText
        {
            get
            {
                DeviceScan.DeviceIdentification d = null;
                if (this._drive != null)
                {
                    if (this._drive.CommunicationSettings.Info.MCAVersionInfos != null)
                    {
                        // The first supported device whose DeviceType string equals the drive's
                        // reported type is used.
                        foreach (DeviceScan.DeviceIdentification tmpDevice in DeviceScan.DeviceList.SupportedDevices)
                        {
                            if (tmpDevice.DeviceType.ToString() == this._drive.CommunicationSettings.Info.MCAVersionInfos.DeviceType)
                            {
                                d = tmpDevice;
                                break;
                            }
                        }
                        if (d == null)
                        {
                            return string.Empty;
                        }
                        if (d.DriveTypeName == "NGInt")
                        {
                            // For NGInt the label is the device text of the value ID.
                            return DeviceTexts.DeviceTextManager.GeneralTextProvider == null ? string.Empty : DeviceTexts.DeviceTextManager.GeneralTextProvider.GetText(this.ValueID);
                        }
                        else if (d.DriveTypeName == "MCIF")
                        {
                            // An MCIF device gets this fixed label whatever the value ID.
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
                // The is test is false for a null Parent, so data without a parent counts as
                // non-system.
                return (this._data.Parent is MCA.SystemData);
            }
        }
    }
}
