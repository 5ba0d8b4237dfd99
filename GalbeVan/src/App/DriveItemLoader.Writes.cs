/*
 * Writes parameter values to a drive through the protocol object (cast to DataSource) and can then
 * check the result on the drive. WriteItem is the main entry point. In one communication mode it
 * converts the value to bytes and sends a frame addressed by item ID through WriteItemBytes.
 * Otherwise it goes through WriteBytes or WriteText, addressed by module, table and row. After a
 * successful write, one of the two ApplyValue overloads checks the value, either by re-reading
 * attributes via ProcessAttributes or by reading the value back via ReadValue. Result flags, modes
 * and thresholds come from ResourceReader and StringResources, so each return's actual truth value
 * depends on those stored entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace App
{
    public partial class DriveItemLoader
    {
        private void ReportState(byte channel)
        {
            // The table lookup or creation happens before the address parts are read and stored.
            // AdjustAddress takes module, table and row by ref, so the values passed to
            // StoreFormatValue can differ from the stored ones depending on channel.
            this.GetOrCreateSdtTable(ResourceReader.ReadInt32(5545));
            int module = ResourceReader.ReadInt32(5549);
            int table = ResourceReader.ReadInt32(5553);
            int row = ResourceReader.ReadInt32(5557);
            LanguageHelper.AdjustAddress(ref module, ref table, ref row, channel);
            this.StoreFormatValue(module, table, row, ResourceReader.ReadInt32(5561) != 0, ResourceReader.ReadInt32(5565) != 0, Guid.NewGuid());
        }

        /// <summary>
        /// If TryConvert fails, nothing is sent and status keeps its incoming value. The length
        /// passed to WriteParameter is taken from the converted bytes, not from the string.
        /// </summary>
        public bool WriteText(int module, int table, int row, int iecType, string value, ref byte status)
        {
            byte[] data = null;
            if (this.typeConverter.TryConvert(value, iecType, ref data))
            {
                if (((DataSource)this.protocol).WriteParameter(this.channelId, module, table, row, data.Length, data, ref status))
                {
                    return ResourceReader.ReadInt32(5569) != 0;
                }
            }
            return ResourceReader.ReadInt32(5573) != 0;
        }

        public bool WriteBytes(int module, int table, int row, byte[] value, ref byte status)
        {
            // value.Length is read before sending, so a null array throws here instead of
            // returning a flag.
            if (((DataSource)this.protocol).WriteParameter(this.channelId, module, table, row, value.Length, value, ref status))
            {
                return ResourceReader.ReadInt32(5577) != 0;
            }
            return ResourceReader.ReadInt32(5581) != 0;
        }

        /// <summary>
        /// Module and table come from stored entries and only the row varies; WriteItem passes the
        /// item ID as that row when useItemId is set.
        /// </summary>
        public bool WriteBytes(int row, byte[] value, ref byte status)
        {
            return this.WriteBytes(ResourceReader.ReadInt32(5585), ResourceReader.ReadInt32(5589), row, value, ref status);
        }

        public bool WriteText(int row, int iecType, string value, ref byte status)
        {
            return this.WriteText(ResourceReader.ReadInt32(5593), ResourceReader.ReadInt32(5597), row, iecType, value, ref status);
        }

        public bool WriteFrame(ushort address, byte[] value)
        {
            byte status = (byte)ResourceReader.ReadInt32(5601);
            int version;
            // If the version string does not parse, TryParse leaves version at 0, and 0 is what
            // gets compared with the threshold.
            int.TryParse(this.drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.Version, out version);
            // Devices below the version threshold, or whose brand matches the stored string, get a
            // frame with no reply. All others use the reply variant, whose status stays local to
            // this method.
            if (version < ResourceReader.ReadInt32(5605) || this.drive.CommunicationSettings.DeviceInfo.Brand.Equals(StringResources.ReadString(139)))
            {
                return ((DataSource)this.protocol).SendFrame((byte)ResourceReader.ReadInt32(5609), address, value);
            }
            return ((DataSource)this.protocol).SendFrameWithReply((byte)ResourceReader.ReadInt32(5613), address, value, ref status);
        }

        public bool WriteItem(GalbeVan.Item item, bool useItemId, ref byte status)
        {
            // value starts as a boxed int from the resource store and is only meaningful after
            // TryGetValue succeeds. rawType and iecType are kept apart because each branch reads
            // the type into its own variable.
            object value = ResourceReader.ReadInt32(5617);
            int iecType = ResourceReader.ReadInt32(5621);
            int typeSize = ResourceReader.ReadInt32(5625);
            int itemId = item.ItemID;
            int rawType = ResourceReader.ReadInt32(5629);
            if (!item.TryGetValue(ref value))
            {
                return ResourceReader.ReadInt32(5633) != 0;
            }
            // Any mode other than the stored one takes the frame path keyed by item ID. Here
            // failures return flags, while the address path further down throws when the IEC type
            // is missing.
            if ((int)this.drive.CommunicationSettings.CommunicationMode != ResourceReader.ReadInt32(5637))
            {
                CommSession session = new CommSession();
                if (!item.TryGetIecType(ref rawType))
                {
                    return ResourceReader.ReadInt32(5641) != 0;
                }
                byte[] data = null;
                if (!this.typeConverter.TryConvert(Convert.ToString(value), rawType, ref data))
                {
                    return ResourceReader.ReadInt32(5645) != 0;
                }
                // The bytes are reordered before sending, mirroring ReadValue, which reorders
                // bytes after reading a frame.
                data = session.ConvertByteOrder(data);
                if (this.WriteItemBytes(item, (byte)ResourceReader.ReadInt32(5649), (ushort)item.ItemID, data, ref status))
                {
                    return ResourceReader.ReadInt32(5653) != 0;
                }
                return ResourceReader.ReadInt32(5657) != 0;
            }
            if (!item.TryGetIecType(ref iecType))
            {
                throw new Exception(StringResources.ReadString(7091));
            }
            if (this.typeConverter.IsByteArrayType(iecType))
            {
                // For byte-array IEC types the item's value must already be a byte[]; no text
                // conversion is attempted.
                if (!(value is byte[]))
                {
                    throw new Exception(StringResources.ReadString(7142));
                }
                if (useItemId)
                {
                    if (this.WriteBytes(itemId, (byte[])value, ref status))
                    {
                        return this.ApplyValue(item, value);
                    }
                }
                else if (this.WriteBytes(item.Module, item.Table, item.Row, (byte[])value, ref status))
                {
                    return this.ApplyValue(item, value);
                }
                return ResourceReader.ReadInt32(5661) != 0;
            }
            // A type size of 0 from the converter means no write is attempted, and the method
            // falls through to the final stored flag.
            typeSize = this.typeConverter.GetTypeSize(iecType);
            if (typeSize != 0)
            {
                if (useItemId)
                {
                    if (this.WriteText(itemId, iecType, Convert.ToString(value), ref status))
                    {
                        return this.ApplyValue(item, value);
                    }
                }
                else if (this.WriteText(item.Module, item.Table, item.Row, iecType, Convert.ToString(value), ref status))
                {
                    return this.ApplyValue(item, value);
                }
            }
            return ResourceReader.ReadInt32(5665) != 0;
        }

        /// <summary>
        /// Verification used after address-based writes; overload resolution picks it whenever
        /// value is typed as object.
        /// </summary>
        private bool ApplyValue(GalbeVan.Item item, object value)
        {
            // Items that do not ask for an update after writing skip verification and return the
            // stored flag directly.
            if (!item.UpdateParameterValueAfterWrite)
            {
                return ResourceReader.ReadInt32(5669) != 0;
            }
            // Attributes are re-read from the drive before the item's current value is fetched for
            // the comparison.
            if (!this.ProcessAttributes(item, ResourceReader.ReadInt32(5673) != 0))
            {
                return ResourceReader.ReadInt32(5677) != 0;
            }
            object current = null;
            if (!item.TryGetValue(ref current))
            {
                return ResourceReader.ReadInt32(5681) != 0;
            }
            byte[] expected = value as byte[];
            byte[] actual = current as byte[];
            // Byte arrays are compared by length first and then element by element, using a start
            // index and step read from resources. Any other values are compared through their
            // ToString text.
            if (expected != null && actual != null)
            {
                if (expected.Length != actual.Length)
                {
                    return ResourceReader.ReadInt32(5685) != 0;
                }
                for (int index = ResourceReader.ReadInt32(5689); index < expected.Length; index += ResourceReader.ReadInt32(5697))
                {
                    if (expected[index] != actual[index])
                    {
                        return ResourceReader.ReadInt32(5693) != 0;
                    }
                }
                return ResourceReader.ReadInt32(5701) != 0;
            }
            return current.ToString().Equals(value.ToString());
        }

        public bool WriteItemBytes(GalbeVan.Item item, byte command, ushort address, byte[] value, ref byte status)
        {
            // status is reset first so a caller never sees a stale value from an earlier call,
            // even on the no-reply path.
            status = (byte)ResourceReader.ReadInt32(5705);
            int version;
            int.TryParse(this.drive.CommunicationSettings.DeviceInfo.MicroVersionInfos.Version, out version);
            if (version < ResourceReader.ReadInt32(5709) || this.drive.CommunicationSettings.DeviceInfo.Brand.Equals(StringResources.ReadString(139)))
            {
                // On the no-reply path, verification runs after a successful send whether or not
                // UpdateParameterValueAfterWrite is set. On the reply path, verification depends
                // on that flag.
                if (((DataSource)this.protocol).SendFrame(command, address, value))
                {
                    return this.ApplyValue(item, value);
                }
                return ResourceReader.ReadInt32(5713) != 0;
            }
            if (!((DataSource)this.protocol).SendFrameWithReply(command, address, value, ref status))
            {
                return ResourceReader.ReadInt32(5717) != 0;
            }
            if (item.UpdateParameterValueAfterWrite)
            {
                return this.ApplyValue(item, value);
            }
            return ResourceReader.ReadInt32(5721) != 0;
        }

        /// <summary>
        /// Verification for frame writes, chosen because WriteItemBytes passes a byte[]. It reads
        /// the value back from the drive, reorders and converts the sent bytes to text using the
        /// item's IEC type, and compares the two strings.
        /// </summary>
        private bool ApplyValue(GalbeVan.Item item, byte[] value)
        {
            object current = string.Empty;
            if (!this.ReadValue(item, ref current))
            {
                return ResourceReader.ReadInt32(5725) != 0;
            }
            CommSession session = new CommSession();
            string text = string.Empty;
            byte[] converted = session.ConvertByteOrder(value);
            // The result of TryConvert is not checked, so a failed conversion leaves text as
            // produced by the converter and the comparison decides the outcome.
            this.typeConverter.TryConvert(converted, item.ItemIECType, ref text);
            return Convert.ToString(current) == text;
        }

        public bool ProcessAttributes(GalbeVan.Item item, bool allAttributes)
        {
            // With allAttributes the item's table attributes are used. Otherwise only the single
            // matching attribute is used, and a missing match returns a stored flag before any
            // read.
            List<GalbeVan.ItemAttribute> list = new List<GalbeVan.ItemAttribute>();
            if (allAttributes)
            {
                list = item.GetTableAttributes().ToList<GalbeVan.ItemAttribute>();
            }
            else
            {
                GalbeVan.ItemAttribute attribute = item.FindMatchingAttribute();
                if (attribute == null)
                {
                    return ResourceReader.ReadInt32(5729) != 0;
                }
                list.Add(attribute);
            }
            // The batch size depends on the communication mode.
            int batchSize = ResourceReader.ReadInt32(5733);
            if ((int)this.drive.CommunicationSettings.CommunicationMode != ResourceReader.ReadInt32(5737))
            {
                batchSize = ResourceReader.ReadInt32(5741);
            }
            int i = ResourceReader.ReadInt32(5745);
            while (i < list.Count)
            {
                // Only the last batch is shortened. For example, with a start index of 0, a batch
                // size of 3 and seven attributes, the ranges read are 0–2, 3–5 and then 6 alone.
                if (list.Count < i + batchSize)
                {
                    batchSize = list.Count - i;
                }
                // The first failing batch stops processing, so later attributes are not read and
                // no structure update is raised.
                if (!this.TryReadAttributes(list.GetRange(i, batchSize)))
                {
                    return ResourceReader.ReadInt32(5749) != 0;
                }
                i += batchSize;
            }
            // A group structure update is raised only when the item both requests it and reports a
            // changed value.
            if (item.TriggerSpecialFunctionAfterValueChange)
            {
                if (item.HasValueChanged)
                {
                    this.drive.RaiseStartGroupStructureUpdate();
                }
            }
            return ResourceReader.ReadInt32(5753) != 0;
        }

        private bool ReadValue(GalbeVan.Item item, ref object value)
        {
            CommSession session = new CommSession();
            int iecType = ResourceReader.ReadInt32(5757);
            int module = ResourceReader.ReadInt32(5761);
            int table = ResourceReader.ReadInt32(5765);
            int row = ResourceReader.ReadInt32(5769);
            try
            {
                // In the frame mode the value is read by item ID, and the data type reported by
                // the device, not the item's own type, drives the conversion.
                if ((int)this.drive.CommunicationSettings.CommunicationMode != ResourceReader.ReadInt32(5773))
                {
                    byte dataType = (byte)ResourceReader.ReadInt32(5777);
                    byte[] array = null;
                    string text = "";
                    if (((DataSource)this.protocol).ReadFrame((byte)ResourceReader.ReadInt32(5781), (ushort)item.ItemID, (ushort)ResourceReader.ReadInt32(5785), ref dataType, ref array))
                    {
                        // A successful read that returns no bytes yields its own stored flag
                        // instead of a conversion attempt.
                        if (array == null)
                        {
                            return ResourceReader.ReadInt32(5789) != 0;
                        }
                        array = session.ConvertByteOrder(array);
                        if (this.typeConverter.TryConvert(array, (int)dataType, ref text))
                        {
                            value = text;
                            return ResourceReader.ReadInt32(5793) != 0;
                        }
                    }
                    return ResourceReader.ReadInt32(5797) != 0;
                }
                // Every child is cast to ItemAttribute and its children to DriveElement. A child
                // of another type throws InvalidCastException, which the catch below logs.
                foreach (GalbeVan.Element element in item.Children)
                {
                    if (((GalbeVan.ItemAttribute)element).Name == StringResources.ReadString(268))
                    {
                        foreach (GalbeVan.Element child in ((GalbeVan.ItemAttribute)element).Children)
                        {
                            if (((DriveElement)child).Label.Equals(StringResources.ReadString(4634)))
                            {
                                iecType = Convert.ToInt32(((DriveElement)child).Value);
                                // break leaves only the inner loop, so the address of this
                                // attribute is still read afterwards.
                                break;
                            }
                        }
                        module = Convert.ToInt32(((GalbeVan.ItemAttribute)element).Module);
                        table = Convert.ToInt32(((GalbeVan.ItemAttribute)element).Table);
                        row = Convert.ToInt32(((GalbeVan.ItemAttribute)element).Row);
                        // Non-byte-array types are read as formatted text and byte-array types as
                        // raw data. A failed read does not return; scanning goes on to later
                        // attributes with the same name.
                        if (!this.typeConverter.IsByteArrayType(iecType))
                        {
                            string text2 = "";
                            if (this.TryReadFormattedString(module, table, row, iecType, ref text2))
                            {
                                value = text2;
                                return ResourceReader.ReadInt32(5801) != 0;
                            }
                        }
                        else
                        {
                            byte[] array2 = null;
                            if (this.TryReadFormattedData(module, table, row, iecType, ref array2))
                            {
                                value = array2;
                                return ResourceReader.ReadInt32(5805) != 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The item ID is inserted into a stored message template before logging. The
                // method then returns the final stored flag just like an unsuccessful read.
                this.WriteLog(new LogEntry(string.Concat(TextFormatter.PrepareTemplate(StringResources.ReadString(7265)).Replace(StringResources.ReadString(7278), item.ItemID.ToString()), TextFormatter.FormatSuffix(ex.Message)), this.drive.DriveName, (LogEntry.LogLevel)ResourceReader.ReadInt32(5809)));
            }
            return ResourceReader.ReadInt32(5813) != 0;
        }
    }
}
