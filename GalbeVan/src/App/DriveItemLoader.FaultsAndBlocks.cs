/*
 * Reads drive faults, parameter blocks, encoded strings and formatted data through the shared
 * `protocol` object, cast to `DataSource` on each call. `ReadFaults` and `ReadFaultsWithBuffer`
 * walk fault indices upward from zero and attach one definition table from `CreateFaultTable` to
 * every fault they build. String readers fetch a parameter range, pass the bytes through a new
 * `CommSession` decoder and hand them to `typeConverter`. `TryReadFormattedData` sizes its read
 * from a `CodeTable` that `GetOrCreateSdtTable` either finds in the drive's format manager or
 * builds from `dataSource` and then caches there.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.IO;
using System.Reflection;
using GalbeVan;
namespace App
{
    public partial class DriveItemLoader
    {
        /// <summary>
        /// Returns null when no handler has the `PrmMicro` module or when any step throws, because
        /// the empty catch swallows the error, so callers must accept a null definition table.
        /// </summary>
        private DataTable CreateFaultTable()
        {
            DataTable result = null;
            IItemRepository hMachSMicroCommunicationHandler = null;
            try
            {
                // The loop does not stop at a match, so if several handlers have the `PrmMicro`
                // module, the last one is used.
                foreach (TableArchive handler in MicroCommunicationHandlers)
                {
                    if (handler.Module == GalbeVan.Module.PrmMicro)
                    {
                        hMachSMicroCommunicationHandler = handler;
                    }
                }

                if (hMachSMicroCommunicationHandler != null)
                {

                    result = hMachSMicroCommunicationHandler.GetItems(13, 10, true, Guid.NewGuid());
                }
            }
            catch
            {
            }
            return result;
        }
        /// <summary>
        /// Scans faults in read order and reports only the first one whose class is 11. When none
        /// matches, `faultCode` stays 0 and the result is false.
        /// </summary>
        public bool TryGetFaultCode(out int faultCode)
        {
            faultCode = 0;
            List<GalbeVan.V20Fault> faults = ReadFaults();
            foreach (GalbeVan.V20Fault fault in faults)
            {
                if (fault.Fclass == 11)
                {
                    faultCode = fault.Fcode;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The fault definition table is built once and shared by every fault in the result, so it
        /// may be null for all of them.
        /// </summary>
        public List<GalbeVan.V20Fault> ReadFaults()
        {
            DataTable faultDef = CreateFaultTable();

            List<GalbeVan.V20Fault> faults = new List<GalbeVan.V20Fault>();
            Byte index = 0;
            List<byte> fault;
            // Reading stops when the device read fails or when the device answers with an
            // identifier below the requested index. For example, after indices 0, 1 and 2 succeed,
            // a request for 3 that returns identifier 0 ends the loop with three faults.
            while (((DataSource)protocol).TryReadFault(index, out fault))
            {
                // An identifier equal to or above the index is accepted, so the loop still
                // advances by exactly one index per accepted fault.
                if (fault[0] >= index)
                {
                    fault.RemoveAt(0);//First byte has just a indentifier
                    faults.Add(new V20Fault(fault));

                    faults[faults.Count - 1].FaultDef = faultDef;
                }
                else if (fault[0] < index)
                {
                    break;
                }
                index += 1;
            }

            return faults;
        }
        /// <summary>
        /// Follows the same index walk as `ReadFaults`, but passes `fault` by ref to the buffered
        /// read, starting from null.
        /// </summary>
        public List<GalbeVan.V20Fault> ReadFaultsWithBuffer()
        {

            DataTable faultDef = CreateFaultTable();

            List<GalbeVan.V20Fault> faults = new List<GalbeVan.V20Fault>();
            Byte index = 0;
            List<byte> fault = null;
            while (((DataSource)protocol).TryReadFaultBuffered(index, ref fault))
            {
                if (fault[0] >= index)
                {
                    fault.RemoveAt(0);//First byte has just a indentifier
                    faults.Add(new V20Fault(fault));

                    faults[faults.Count - 1].FaultDef = faultDef;
                }
                else if (fault[0] < index)
                {
                    break;
                }
                index += 1;
            }

            return faults;
        }
        /// <summary>
        /// Builds one column per public property, using the runtime type of the first element, so
        /// the list must contain at least one fault or `faults[0]` throws.
        /// </summary>
        private DataTable FaultsToDataTable(List<V20Fault> faults)
        {
            DataTable dt = new DataTable();
            PropertyInfo[] Props = faults[0].GetType().GetProperties();
            foreach (PropertyInfo prop in Props)
            {
                var col = dt.Columns.Add(prop.Name);
            }
            foreach (V20Fault key in faults)
            {
                var row = dt.NewRow();
                foreach (PropertyInfo prop in Props)
                {
                    // Each cell is filled by reflection from the property with the same name as
                    // its column.
                    row[prop.Name] = prop.GetValue(key, null);
                }
                dt.Rows.Add(row);
            }
            return dt;
        }
        /// <summary>
        /// Authentication must succeed before any block read. An authentication failure returns
        /// false without setting `commFailed`, while a failed read or any exception does set it.
        /// </summary>
        public bool TryReadBlock(byte index, byte subIndex, ref byte[] data)
        {
            try
            {
                if (!TryAuthenticate())
                {
                    return false;
                }

                // The length starts at 5 and is passed by ref, so the protocol read can change it.
                byte length = 5;
                if (!((DataSource)protocol).TryReadBlock(deviceAddress, index, subIndex, ref  data, ref length))
                {
                    commFailed = true;
                    return false;
                }


                return true;
            }
            catch (Exception err)
            {
                // The exception is logged under the drive's name and not rethrown. Control then
                // falls through to mark the failure.
                WriteLog(new LogEntry("SDT Communication Manager :" + "SDT communication error" + ":" + err.Message, drive.DriveName, LogEntry.LogLevel.SDT_COM_ERROR));
            }

            commFailed = true;
            return false;
        }
        public bool TryReadParameter(ref byte length, ref byte[] data)
        {
            // Reads area 0x8 from 0 to 512. The caller's `length` and `data` go in and come back
            // by ref.
            return ((DataSource)protocol).TryReadParameterRange(0x8, 0, 512, ref length, ref  data);
        }
        /// <summary>
        /// Reads area 0x8 from 0 to 100, decodes the bytes, then converts them to text using
        /// `length`, which the read may have updated.
        /// </summary>
        public bool TryReadDecodedString(ref string value)
        {
            byte length = 10;
            byte[] toRead = null;
            if (((DataSource)protocol).TryReadParameterRange(0x8, 0, 100, ref length, ref toRead))
            {
                // A new decoder is created for each call, so no decoding state carries over
                // between reads.
                CommSession decoder = new CommSession();
                toRead = decoder.Decode(toRead);
                if (typeConverter.TryConvertToString(toRead, length, ref value))
                {
                    return true;
                }

            }

            return false;

        }
        /// <summary>
        /// Uses an index-based string read at index 0 with a starting length of 28, followed by the
        /// same decode-and-convert step as the range readers.
        /// </summary>
        public bool TryReadDecodedStringByIndex(ref string value)
        {
            byte length = 28;
            byte[] toRead = null;
            if (((DataSource)protocol).TryReadStringByIndex(0, ref length, ref toRead))
            {

                CommSession decoder = new CommSession();
                toRead = decoder.Decode(toRead);
                if (typeConverter.TryConvertToString(toRead, length, ref value))
                {
                    return true;
                }

            }


            return false;

        }
        /// <summary>
        /// Same pattern as `TryReadDecodedString`, over the range 100 to 200 with a starting length
        /// of 25.
        /// </summary>
        public bool TryReadDecodedStringAlt(ref string value)
        {
            byte length = 25;
            byte[] toRead = null;
            if (((DataSource)protocol).TryReadParameterRange(0x8, 100, 200, ref length, ref toRead))
            {
                CommSession decoder = new CommSession();
                toRead = decoder.Decode(toRead);
                if (typeConverter.TryConvertToString(toRead, length, ref value))
                {
                    return true;
                }

            }

            return false;
        }
        /// <summary>
        /// Same pattern over the range 200 to 240 with a starting length of 3.
        /// </summary>
        public bool TryReadDecodedStringBank(ref string value)
        {
            byte length = 3;
            byte[] toRead = null;
            if (((DataSource)protocol).TryReadParameterRange(0x8, 200, 240, ref length, ref toRead))
            {
                CommSession decoder = new CommSession();
                toRead = decoder.Decode(toRead);

                if (typeConverter.TryConvertToString(toRead, length, ref value))
                {
                    return true;
                }

            }

            return false;
        }
        public bool TryGetStatusWord(out ushort statusWord)
        {
            return ((DataSource)protocol).TryGetStatusWord(out statusWord);
        }
        /// <summary>
        /// Writes the single byte 0x8 to address 60 on area 0 and returns whether the write
        /// succeeded.
        /// </summary>
        public bool TryWriteStartCommand()
        {
            byte[] data = { 0x8 };
            return ((DataSource)protocol).WriteBytes(0, 60, data);
        }
        /// <summary>
        /// Writes the single byte 0x55 to address 49 on area 0.
        /// </summary>
        public bool TryWriteStopCommand()
        {
            byte[] data = { 0x55 };
            return ((DataSource)protocol).WriteBytes(0, 49, data);
        }
        public bool TryReadFormattedString(int area, int index, int subIndex, int format, ref string value)
        {
            byte[] toRead = null;
            // The read size comes from the format's bit length. The same format then drives the
            // conversion to text.
            int tilty = typeConverter.GetBitLength(format);
            if (((DataSource)protocol).ReadData(channelId, area, index, subIndex, tilty, ref toRead))
            {
                if (typeConverter.TryConvertToString(toRead, format, ref value))
                {
                    return true;
                }

            }

            return false;
        }
        public bool TryReadRawData(int area, int index, int subIndex, int bitLength, ref Byte[] value)
        {
            return ((DataSource)protocol).ReadData(channelId, area, index, subIndex, bitLength, ref  value);
        }
        /// <summary>
        /// A format rejected by `IsValidFormat` throws instead of returning false. Exceptions from
        /// `GetOrCreateSdtTable` also propagate to the caller.
        /// </summary>
        public bool TryReadFormattedData(int area, int index, int subIndex, int format, ref Byte[] value)
        {
            if (typeConverter.IsValidFormat(format))
            {
                CodeTable table = GetOrCreateSdtTable(format);
                // The read size is the total bit count of the format's code table, not a fixed
                // length.
                int tilty = table.TotalBits;
                if (((DataSource)protocol).ReadData(channelId, area, index, subIndex, tilty, ref  value))
                {
                    return true;
                }
                return false;
            }
            else
                throw new Exception("Invalid format defined");
        }
        /// <summary>
        /// Every failure inside, including the deliberate throw for `HMachS` drives, is rethrown as
        /// a new exception that carries only the original message text.
        /// </summary>
        private CodeTable GetOrCreateSdtTable(int slot)
        {
            try
            {
                if (drive.CommunicationSettings.DriveType == Drive.DriveType.HMachS)
                {
                    throw new Exception("No slots available in drive, for slot " + slot + ".");
                }

                int driveslot = slot;
                // Slots 0x10 to 0x19 (16 to 25) are looked up and stored under 0xFF, while
                // `driveslot` keeps the requested value for loading rows.
                if ((slot >= 0x10) && (slot <= 0x19))
                {
                    slot = 0xFF;
                }

                CodeTable existingEntry = drive.SDTFormatManager.GetSDTFormat(slot);
                if (existingEntry != null)
                {
                    return existingEntry;
                }
                else
                {
                    int drivenumber = 21;
                    int tiltySlotNum = 107;
                    int tiltyindex = 2;
                    // Outside the remapped range, the name index is the slot minus 16. For
                    // example, slot 40 loads item 21 and name item 107 at position 24.
                    int tiltydataindex_from = slot - 16;

                    // driveslot is copied before the 0xFF remap, so this branch is taken for
                    // a remapped slot.
                    if ((driveslot >= 0x10) && (driveslot <= 0x19))
                    {
                        drivenumber = 31;
                        tiltySlotNum = 109;
                        // Inside the range, the position counts down from 25. For example, a
                        // request for slot 0x12 (18) gives item 31, name item 109 and position 7.
                        tiltydataindex_from = 25 - driveslot;
                    }




                    DataTable Sdtformat = dataSource.GetItems(drivenumber, driveslot, false, Guid.NewGuid());
                    DataRow tiltyName = null;

                    // A failure to load the name is only logged, so the table is still built, with
                    // an empty name.
                    try
                    {
                        tiltyName = dataSource.FindItem(tiltySlotNum, tiltyindex, tiltydataindex_from, false, false, Guid.NewGuid());
                    }
                    catch (Exception ex)
                    {
                        WriteLog(new LogEntry("HMachSCommunicationManager :" + "tilty name load error" + slot + ":" + ex.Message, drive.DriveName, LogEntry.LogLevel.SDT_COM_ERROR));
                    }

                    CodeTable addSDTFormat = null;

                    if (tiltyName != null)
                    {
                        // A name row with no columns is accepted only for slots 22 and 35. For any
                        // other slot, reading the `name` column from such a row fails, and the
                        // outer catch rewraps that error.
                        if (tiltyName.ItemArray.Length == 0 && (slot == 22 || slot == 35))//To support old names
                        {
                            addSDTFormat = new CodeTable(slot, Sdtformat, "",
                                                             drive.SDTFormatManager);
                        }
                        else
                        {
                            addSDTFormat = new CodeTable(slot, Sdtformat, tiltyName["name"].ToString(),
                                                        drive.SDTFormatManager);
                        }

                    }
                    else
                    {
                        addSDTFormat = new CodeTable(slot, Sdtformat, "",
                                                     drive.SDTFormatManager);
                    }

                    // The new table is added to the manager's list, so a later request for the
                    // same slot value finds it instead of building it again.
                    drive.SDTFormatManager.SDTFormats.Add(addSDTFormat);
                    return addSDTFormat;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("HMachSCommunicationManager :" + "SDT format build error for slot " + slot + ":" + ex.Message);
            }
        }
    }
}
