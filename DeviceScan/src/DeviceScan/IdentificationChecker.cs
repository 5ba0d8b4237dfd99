/*
 * Reads a device's identification record and its drive description over an HMI communication link.
 * GetIdentificationStructure asks the device for its identification bytes through the external
 * message interface, maps them onto IdentificationStructure and byte-swaps its 16-bit fields;
 * CheckIdentification does this for device 0x01. GetDriveInfo takes an M code and device type, and
 * for one M code first reads name, description number, segment label and customer code from the
 * device. It then looks up a matching entry in a supplied device list to fill name, type, brand
 * and drive type.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using CommUtils;
using CommInterfaces;
using EMI;
using System.Linq;

namespace DeviceScan
{
    public class IdentificationChecker
    {
        private ICommunication hmi;
        /// <summary>
        /// Null means no timeout was given; GetIdentificationStructure then passes 10000 ms, while
        /// GetDriveInfo uses the interface's one-argument constructor.
        /// </summary>
        private int? timeoutInMs;

        public IdentificationChecker(ICommunication hmi) : this(hmi, null)
        {
        }

        public IdentificationChecker(ICommunication hmi, int? timeoutInMs)
        {
            this.hmi = hmi;
            this.timeoutInMs = timeoutInMs;
        }

        public bool CheckIdentification(out IdentificationStructure Identification)
        {
            return GetIdentificationStructure(0x01, out Identification);
        }

        /// <summary>
        /// Returns false with a default structure when the request fails, the response holds 2
        /// bytes or fewer, or any exception is thrown.
        /// </summary>
        public bool GetIdentificationStructure(byte device, out IdentificationStructure Identification)
        {
            try
            {
                ExternalMessageInterface2 GExE = (!timeoutInMs.HasValue) ? new ExternalMessageInterface2(hmi, 10000) : new ExternalMessageInterface2(hmi, timeoutInMs.Value);
                List<byte> responseBytes = new List<byte>();
                if (GExE.GetIdentification(device, out responseBytes))
                {
                    if (responseBytes.Count > 2)
                    {
                        // The first response byte is dropped and the rest become the structure's
                        // bytes; e.g. a 45-byte response yields 44 bytes.
                        byte[] emis = new byte[(responseBytes.Count - 1)];
                        for (int I = 0; I < emis.Length; I += 1)
                        {
                            emis[I] = responseBytes[(I + 1)];
                        }
                        Identification = default(IdentificationStructure);
                        // The unmanaged buffer is at least 44 bytes, and only as many bytes as
                        // both the payload and the buffer hold are copied, so a longer payload is
                        // cut to the buffer size.
                        int bufferSize = Math.Max(44, Marshal.SizeOf(typeof(IdentificationStructure)));
                        IntPtr Buffer = Marshal.AllocHGlobal(bufferSize);
                        Marshal.Copy(emis, 0, Buffer, Math.Min(emis.Length, bufferSize));
                        Identification = (IdentificationStructure)Marshal.PtrToStructure(Buffer, typeof(IdentificationStructure));
                        Marshal.FreeHGlobal(Buffer);
                        // Each 16-bit field is byte-swapped after marshaling; e.g. a CC_id read as
                        // 0x3412 becomes 0x1234.
                        Identification.CC_id = ConvertEndian(Identification.CC_id);
                        Identification.DeviceType = ConvertEndian(Identification.DeviceType);
                        Identification.ExtraDataRev = ConvertEndian(Identification.ExtraDataRev);
                        Identification.PropertiesType = ConvertEndian(Identification.PropertiesType);
                        Identification.VB_id = ConvertEndian(Identification.VB_id);
                        Identification.VS_id = ConvertEndian(Identification.VS_id);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            Identification = default(IdentificationStructure);
            return false;
        }

        /// <summary>
        /// segmentLabel and customerCode stay -32768 unless read from the device. Every return path
        /// assigns name, type, brand and driveType.
        /// </summary>
        public bool GetDriveInfo(List<DeviceIdentification> deviceList, string mCode, UInt16 deviceType, out int descriptionNumber,
                                 out string name, out string type, out string brand, out int driveType, out int segmentLabel, out int customerCode)
        {
            descriptionNumber = 0;
            name = string.Empty;
            segmentLabel = -32768;
            customerCode = -32768;
            bool CustomerSegmentActive = false;
            // Only for this one M code are values read from the device; for any other,
            // descriptionNumber stays 0 and the list is searched by description-number area.
            if (mCode.Equals("MCODE_PLACEHOLDER"))
            {
                ExternalMessageInterface2 GExE = (timeoutInMs.HasValue) ? new ExternalMessageInterface2(hmi, timeoutInMs.Value) : new ExternalMessageInterface2(hmi);
                List<clsMtr> reqCollection = new List<clsMtr>();
                List<IECDataTypes> types = new List<IECDataTypes>();
                List<byte[]> data = new List<byte[]>();
                List<clsMtr> reqColCust = new List<clsMtr>();
                reqCollection.Add(new clsMtr(970, 973, 977));
                reqCollection.Add(new clsMtr(980, 983, 987));
                ExternalMessageInterface2 obj = GExE;
                List<string> devlist = new List<string>();
                devlist.Add("2372516209");
                devlist.Add("1606070385");
                // Extra requests from GetVariableMtrs are appended only when that call succeeds,
                // so a failure leaves just the two fixed requests.
                if (obj.GetVariableMtrs(devlist, out reqColCust))
                {
                    reqCollection.AddRange(reqColCust);
                }
                if (GExE.GetVariables(reqCollection, out types, out data))
                {
                    name = GetAsString(data[1]);
                    IECTypeConverter converter = new IECTypeConverter();
                    string strval = string.Empty;
                    converter.ConvertToType(data[2], (int)types[2], ref strval);
                    // int.TryParse sets 0 on failure, so an unparsable value counts as description
                    // number 0.
                    int.TryParse(strval, out descriptionNumber);
                    if (data.Count > 2)
                    {
                        string valueSegmentLabel = string.Empty;
                        converter.ConvertToType(data[2], (int)types[2], ref valueSegmentLabel);
                        int.TryParse(valueSegmentLabel, out segmentLabel);
                    }
                    // A customer code that is missing, fails to parse (giving 0) or equals 0
                    // leaves the customer segment off, so matching falls back to
                    // description-number areas.
                    if (data.Count > 3)
                    {
                        string valueCustomerCode = string.Empty;
                        converter.ConvertToType(data[3], (int)types[3], ref valueCustomerCode);
                        int.TryParse(valueCustomerCode, out customerCode);
                        if (customerCode != 0)
                        {
                            CustomerSegmentActive = true;
                        }
                    }
                }
                else
                {
                    // When reading the variables fails, all text outputs are emptied and no list
                    // lookup is made.
                    driveType = 0;
                    name = string.Empty;
                    type = string.Empty;
                    brand = string.Empty;
                    return false;
                }
            }
            // Entries are tried in list order, and the first match returns. With a customer code
            // set, an entry must equal both segment label and customer code; otherwise the
            // description number must lie in the entry's area. A name read from the device is
            // kept, and only an empty one is replaced by the entry's Description.
            foreach (var Info in deviceList)
            {
                if (Info.MCode == mCode
                    && Info.DeviceType == deviceType)
                {
                    if (CustomerSegmentActive)
                    {
                        if ((Info.SegmentLabel == segmentLabel)
                             && (Info.CustomerCode == customerCode))
                        {
                            if (string.IsNullOrEmpty(name))
                            {
                                name = Info.Description;
                            }
                            // Joins the brand and the drive-type name with a fixed separator
                            // string.
                            type = Info.Brand + "SEPARATOR_PLACEHOLDER" + Info.DriveTypeName;
                            brand = Info.Brand;
                            driveType = Info.DriveType;
                            return true;
                        }
                    }
                    else if (Info.IsInDescriptionNumberArea(descriptionNumber))
                    {
                        if (string.IsNullOrEmpty(name))
                        {
                            name = Info.Description;
                        }
                        type = Info.Brand + "SEPARATOR_PLACEHOLDER" + Info.DriveTypeName;
                        brand = Info.Brand;
                        driveType = Info.DriveType;
                        return true;
                    }
                }
            }
            // No entry matched, so all text outputs and driveType are cleared, discarding any name
            // read from the device.
            name = string.Empty;
            type = string.Empty;
            brand = string.Empty;
            driveType = 0;
            return false;
        }

        /// <summary>
        /// Swaps the two bytes of a 16-bit value whatever the machine byte order; e.g. 0x1234
        /// becomes 0x3412.
        /// </summary>
        private ushort ConvertEndian(ushort value)
        {
            byte[] valebyte = BitConverter.GetBytes(value);
            Array.Reverse(valebyte);
            return BitConverter.ToUInt16(valebyte, 0);
        }

        /// <summary>
        /// Cuts the text at the first NUL character; e.g. the chars A, B, NUL, C give "AB", and
        /// text without a NUL is returned whole.
        /// </summary>
        public string GetAsString(char[] array)
        {
            string Value = new string(array);
            if (Value.Contains((char)0))
            {
                return Value.Substring(0, Value.IndexOf((char)0));
            }
            else
            {
                return Value;
            }
        }

        /// <summary>
        /// Decodes the bytes as UTF-8, then cuts at the first NUL like the char overload; a buffer
        /// starting with 0 gives an empty string.
        /// </summary>
        public string GetAsString(byte[] array)
        {
            string Value = System.Text.Encoding.UTF8.GetString(array);
            if (Value.Contains((char)0))
            {
                return Value.Substring(0, Value.IndexOf((char)0));
            }
            else
            {
                return Value;
            }
        }
    }
}
