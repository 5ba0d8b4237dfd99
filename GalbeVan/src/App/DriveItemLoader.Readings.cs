/*
 * Reads drive variables through the loader's protocol and writes their values as text into
 * DriveEntry objects, alongside helpers for string reads, parameter header/set exchange, debug
 * logging and data-source status. ApplyReadings first gathers one state value per item of the
 * loader's addresses list, then reads the entries' own variables, and for a few module/table/row
 * combinations lets ShouldFlagFailed turn those states into FailedToRead. Text conversion goes
 * through typeConverter, except SDT types, which are formatted by a table from
 * GetOrCreateSdtTable. Loop bounds, byte offsets, divisors and boolean results all come from
 * ResourceReader lookups, so their values are not visible in this code.
 */
using System;

namespace App
{
    public partial class DriveItemLoader
    {
        #region Public Methods
        /// <summary>
        /// Updates each entry in place. Entries, variables and the raw values of a batch read share
        /// positions, so entries[i] belongs to variables[i] and rawValues[i].
        /// </summary>
        public void ApplyReadings(System.Collections.Generic.List<DriveEntry> entries)
        {
            // Protocol reads below need the communication setup, so InitMondeo runs first whenever
            // MondeoCom is null.
            if (MondeoCom == null)
            {
                InitMondeo();
            }

            System.Collections.Generic.List<DriveVariable> variables = new System.Collections.Generic.List<DriveVariable>();
            System.Collections.Generic.List<CommUtils.IECDataTypes> dataTypes = new System.Collections.Generic.List<CommUtils.IECDataTypes>();
            System.Collections.Generic.List<System.Byte[]> rawValues = new System.Collections.Generic.List<System.Byte[]>();
            // One int per item of the addresses list, taken from a single byte of its reply.
            // ShouldFlagFailed indexes this list by position, so its order must match addresses.
            System.Collections.Generic.List<int> moduleStates = new System.Collections.Generic.List<int>();

            // Built in the same order as entries so that positions line up with the replies.
            foreach (DriveEntry entry in entries)
            {
                variables.Add(entry.MTR);
            }

            // This first read uses the loader's addresses list, not the entries. Its out
            // parameters replace dataTypes and rawValues.
            if (protocol.ReadValues(addresses, out dataTypes, out rawValues))
            {
                // A single byte is taken from each reply at a fixed offset. Casting a Byte to
                // Int32 gives a state from 0 to 255.
                for (Int32 index = ResourceReader.ReadInt32(6809); index < rawValues.Count; index += ResourceReader.ReadInt32(6817))
                {
                    moduleStates.Add((Int32)rawValues[index][ResourceReader.ReadInt32(6813)]);
                }
            }
            else
            {
                // The batch read failed, so each address is sent alone in a reused one-element
                // list. One unreadable address then does not lose the states of the others.
                System.Collections.Generic.List<DriveVariable> batch = new System.Collections.Generic.List<DriveVariable>();
                for (Int32 addressIndex = ResourceReader.ReadInt32(6821); addressIndex < addresses.Count; addressIndex += ResourceReader.ReadInt32(6837))
                {
                    batch.Add(addresses[addressIndex]);
                    if (protocol.ReadValues(batch, out dataTypes, out rawValues))
                    {
                        // The one-element reply is read at a fixed item index and byte offset.
                        moduleStates.Add((Int32)rawValues[ResourceReader.ReadInt32(6825)][ResourceReader.ReadInt32(6829)]);
                    }
                    else
                    {
                        // A placeholder state from ResourceReader is added for a failed address.
                        // This keeps moduleStates aligned with addresses, so the fixed indexes
                        // used by ShouldFlagFailed still point at the same address.
                        moduleStates.Add(ResourceReader.ReadInt32(6833));
                    }
                    // Cleared so the next pass sends exactly one address.
                    batch.Clear();
                }
            }

            dataTypes.Clear();

            // Reads all entry variables in one request.
            if (protocol.ReadValues(variables, out dataTypes, out rawValues))
            {
                // Values are written only when both reply lists match the entry count. If the read
                // succeeds but a count differs, no entry changes and the per-variable fallback
                // below does not run either.
                if (rawValues.Count == entries.Count)
                {
                    if (dataTypes.Count == entries.Count)
                    {
                        for (Int32 valueIndex = ResourceReader.ReadInt32(6841); valueIndex < rawValues.Count; valueIndex += ResourceReader.ReadInt32(6881))
                        {
                            String text = System.String.Empty;
                            // SDT types are formatted by a table cached per type. Other types go
                            // through TryConvertToString, and if that conversion fails the entry's
                            // Value stays as it was.
                            if (typeConverter.IsSdtType((Int32)dataTypes[valueIndex]))
                            {
                                text = GetOrCreateSdtTable((Int32)dataTypes[valueIndex]).Format(rawValues[valueIndex], "");
                                entries[valueIndex].Value = text;
                            }
                            else if (typeConverter.TryConvertToString(rawValues[valueIndex], (Int32)dataTypes[valueIndex], ref text))
                            {
                                // For one data type the converted text is discarded. Instead, an
                                // Int32 is read from the raw bytes at an offset and divided by a
                                // double constant. For instance, 1500 and a divisor of 100 give
                                // "15". The double's ToString follows the current culture.
                                if ((Int32)dataTypes[valueIndex] == ResourceReader.ReadInt32(6845))
                                {
                                    entries[valueIndex].Value = (System.BitConverter.ToInt32(rawValues[valueIndex], ResourceReader.ReadInt32(6849)) / ResourceReader.ReadDouble(6853)).ToString();
                                }
                                else
                                {
                                    entries[valueIndex].Value = text;
                                }
                            }

                            // Only variables with this module, this table and one of three rows
                            // get FailedToRead recomputed. All other entries keep their previous
                            // flag.
                            if (variables[valueIndex].Module == ResourceReader.ReadInt32(6861))
                                if (variables[valueIndex].Table == ResourceReader.ReadInt32(6865))
                                    if (variables[valueIndex].Row == ResourceReader.ReadInt32(6869) || variables[valueIndex].Row == ResourceReader.ReadInt32(6873)
                                        || variables[valueIndex].Row == ResourceReader.ReadInt32(6877))
                                        entries[valueIndex].FailedToRead = ShouldFlagFailed(moduleStates, variables[valueIndex]);

                        }
                        // Return after the batch path, so the per-variable loop runs only when the
                        // batch read itself reports failure.
                        return;
                    }
                }
            }
            else
                for (int variableIndex = ResourceReader.ReadInt32(6885); variableIndex < variables.Count; variableIndex += ResourceReader.ReadInt32(6957))
                {
                    // A new one-element list is made for each variable, so each read succeeds or
                    // fails on its own. When the read fails, Value is left untouched and
                    // FailedToRead is set from a ResourceReader flag.
                    System.Collections.Generic.List<DriveVariable> single = new System.Collections.Generic.List<DriveVariable>();
                    single.Add(variables[variableIndex]);
                    if (protocol.ReadValues(single, out dataTypes, out rawValues))
                    {
                        String singleText = System.String.Empty;
                        // The reply holds one item, read at fixed indexes. Its conversion rules
                        // are the same as in the batch path.
                        if (typeConverter.IsSdtType((Int32)dataTypes[ResourceReader.ReadInt32(6889)]))
                        {
                            singleText = GetOrCreateSdtTable((Int32)dataTypes[ResourceReader.ReadInt32(6893)]).Format(rawValues[ResourceReader.ReadInt32(6897)], "");
                            entries[variableIndex].Value = singleText;
                        }
                        else if (typeConverter.TryConvertToString(rawValues[ResourceReader.ReadInt32(6901)], (Int32)dataTypes[ResourceReader.ReadInt32(6905)], ref singleText))
                        {
                            if ((Int32)dataTypes[ResourceReader.ReadInt32(6909)] == ResourceReader.ReadInt32(6913))
                            {
                                entries[variableIndex].Value = (System.BitConverter.ToInt32(rawValues[ResourceReader.ReadInt32(6917)], ResourceReader.ReadInt32(6921)) / ResourceReader.ReadDouble(6925)).ToString();
                            }
                            else
                            {
                                entries[variableIndex].Value = singleText;
                            }


                        }
                        // Same module/table/row filter as the batch path, using the states
                        // gathered at the start.
                        if (variables[variableIndex].Module == ResourceReader.ReadInt32(6933))
                            if (variables[variableIndex].Table == ResourceReader.ReadInt32(6937))
                                if (variables[variableIndex].Row == ResourceReader.ReadInt32(6941) || variables[variableIndex].Row == ResourceReader.ReadInt32(6945)
                                    || variables[variableIndex].Row == ResourceReader.ReadInt32(6949))
                                    entries[variableIndex].FailedToRead = ShouldFlagFailed(moduleStates, variables[variableIndex]);

                    }
                    else
                        entries[variableIndex].FailedToRead = ResourceReader.ReadInt32(6953) != 0;
                }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Failed to Read should be set in a joint module case.
        /// </summary>
        private Boolean ShouldFlagFailed(System.Collections.Generic.List<Int32> moduleStates, DriveVariable variable)
        {
            // There are three checks, each tied to one module/table/row and one moduleStates
            // position (firstIndex, retryDelay, shutdownDelay, used here as list indexes). The
            // first check whose state is zero returns its flag. Otherwise control reaches the
            // default result at the end.
            if (variable.Module == ResourceReader.ReadInt32(6961))
            {
                if (variable.Table == ResourceReader.ReadInt32(6965) &&
                    variable.Row == ResourceReader.ReadInt32(6969))
                {
                    // This guards against a short state list. If fewer states were collected than
                    // the index needs, this check is skipped instead of throwing.
                    if (moduleStates.Count > firstIndex)
                    {
                        if (moduleStates[firstIndex] == 0)
                        {
                            return ResourceReader.ReadInt32(6973) != 0;
                        }
                    }
                }
            }

            if (variable.Module == ResourceReader.ReadInt32(6977) &&
                variable.Table == ResourceReader.ReadInt32(6981) &&
                variable.Row == ResourceReader.ReadInt32(6985))
            {
                // retryDelay serves only as a position in moduleStates here.
                if (moduleStates.Count > retryDelay)
                {
                    if (moduleStates[retryDelay] == 0)
                    {
                        return ResourceReader.ReadInt32(6989) != 0;
                    }
                }
            }

            if (variable.Module == ResourceReader.ReadInt32(6993) &&
                variable.Table == ResourceReader.ReadInt32(6997) &&
                variable.Row == ResourceReader.ReadInt32(7001))
            {
                // shutdownDelay is likewise used only as a position in moduleStates.
                if (moduleStates.Count > shutdownDelay)
                {
                    if (moduleStates[shutdownDelay] == 0)
                    {
                        return ResourceReader.ReadInt32(7005) != 0;
                    }
                }
            }

            // Reached when no check matched or the matching state was nonzero.
            return ResourceReader.ReadInt32(7009) != 0;
        }

        /// <summary>
        /// ORs together every byte of one payload, selected by a ResourceReader index. For example,
        /// {0,0,0} ORs to 0 and switches the result, while {0,4,0} ORs to 4 and keeps the default.
        /// An empty payload also keeps the default.
        /// </summary>
        private Boolean IsZeroPayload(System.Collections.Generic.List<System.Byte[]> payloads)
        {
            Boolean result = ResourceReader.ReadInt32(7013) != 0;
            if (payloads[ResourceReader.ReadInt32(7017)].Length != 0)
            {
                Byte combined = (Byte)ResourceReader.ReadInt32(7021);
                for (Int32 byteIndex = ResourceReader.ReadInt32(7025); byteIndex < payloads[ResourceReader.ReadInt32(7037)].Length; byteIndex += ResourceReader.ReadInt32(7033))
                {
                    combined |= payloads[ResourceReader.ReadInt32(7029)][byteIndex];
                }
                if (combined == 0)
                {
                    result = ResourceReader.ReadInt32(7041) != 0;
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Replaces the caller's list, sends one read request and converts each reply to text.
        /// Reports success only when every variable produced a string.
        /// </summary>
        public Boolean TryReadStrings(System.Collections.Generic.List<DriveVariable> variables, ref System.Collections.Generic.List<String> values)
        {
            values = new System.Collections.Generic.List<String>();
            System.Collections.Generic.List<CommUtils.IECDataTypes> dataTypes = new System.Collections.Generic.List<CommUtils.IECDataTypes>();
            System.Collections.Generic.List<System.Byte[]> rawValues = new System.Collections.Generic.List<System.Byte[]>();

            if (protocol.ReadValues(variables, out dataTypes, out rawValues))
            {
                for (int index = ResourceReader.ReadInt32(7045); index < rawValues.Count; index += ResourceReader.ReadInt32(7049))
                {
                    String text = String.Empty;
                    // An exception while formatting an SDT value is swallowed and that value is
                    // dropped. Failed items add nothing, so later strings move down one position.
                    if (typeConverter.IsSdtType((Int32)dataTypes[index]))
                    {
                        try
                        {
                            text = GetOrCreateSdtTable((Int32)dataTypes[index]).Format(rawValues[index], "");
                            values.Add(text);
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                    else if (typeConverter.TryConvertToString(rawValues[index], (Int32)dataTypes[index], ref text))
                    {
                        values.Add(text);
                    }
                }
                // The count check detects any dropped item. For example, with 3 variables and 1
                // failed conversion, values holds 2 strings and the failure flag is returned, but
                // the 2 strings stay in the list.
                if (values.Count == variables.Count)
                {
                    return ResourceReader.ReadInt32(7053) != 0;
                }
            }

            return ResourceReader.ReadInt32(7057) != 0;
        }

        #region Drive comm methods
        /// <summary>
        /// This method is used to read the parameter header from the drive.
        /// </summary>
        /// <returns>ParameterHeader instance, or null if the read fails</returns>
        public ParameterHeader CreateMeterSession()
        {
            // Any exception, from building the archive or from reading the header, becomes a null
            // result. The two methods below do not catch, so their exceptions reach the caller.
            try
            {
                TableArchive archive = GetMicroCommunication((System.UInt32)ResourceReader.ReadInt32(7061), null, (System.UInt16)ResourceReader.ReadInt32(7065), (FileHandler.MicroModuleType)ResourceReader.ReadInt32(7069));
                ParameterReader reader = new ParameterReader(archive);
                return reader.ReadHeader();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// This method is used to read the parameter set from the drive.
        /// </summary>
        /// <returns>ParameterMessage instance</returns>
        public ParameterMessage GetDeviceInfo()
        {
            // Each call builds a fresh archive from a ResourceReader-supplied id, word and module
            // type.
            TableArchive archive = GetMicroCommunication((System.UInt32)ResourceReader.ReadInt32(7073), null, (System.UInt16)ResourceReader.ReadInt32(7077), (FileHandler.MicroModuleType)ResourceReader.ReadInt32(7081));
            ParameterReader reader = new ParameterReader(archive);
            return reader.ReadParameterSet();
        }

        /// <summary>
        /// This method is used to verify a parameter set against the drive.
        /// </summary>
        /// <param name="message">ParameterMessage instance</param>
        /// <returns>true if the operation is successfull</returns>
        public Boolean CheckDevice(ParameterMessage message)
        {
            // Uses the same archive and reader steps as GetDeviceInfo, but verifies the given set
            // instead of reading one.
            TableArchive archive = GetMicroCommunication((System.UInt32)ResourceReader.ReadInt32(7085), null, (System.UInt16)ResourceReader.ReadInt32(7089), (FileHandler.MicroModuleType)ResourceReader.ReadInt32(7093));
            ParameterReader reader = new ParameterReader(archive);
            return reader.VerifyParameterSet(message);
        }
        #endregion

        /// <summary>
        /// Logs the item data of the drive when debugging is enabled.
        /// </summary>
        public void LogDriveData()
        {
            // Logging happens only in debug mode and only when the channel is a DriveDataSource.
            // It writes a header line, then one line per item row that joins two columns with a
            // separator string.
            if (HMIDebug)
            {
                if ((System.Object)communicationObject is DriveDataSource)
                {
                    WriteLog(new LogEntry(StringResources.ReadString(8045), drive.DriveName, (LogEntry.LogLevel)ResourceReader.ReadInt32(7097)));

                    System.Data.DataTable table = ((DriveDataSource)communicationObject).GetItemTable();
                    foreach (System.Data.DataRow row in table.Rows)
                    {
                        WriteLog(new LogEntry(row[ResourceReader.ReadInt32(7101)].ToString() + StringResources.ReadString(6729) + row[ResourceReader.ReadInt32(7105)].ToString(),
                                                                      drive.DriveName, (LogEntry.LogLevel)ResourceReader.ReadInt32(7109)));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the data table of the current data source.
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable GetDataTable()
        {
            // Returns null when there is no channel or the channel is some other kind of source.
            if (communicationObject != null)
                if (communicationObject is DriveDataSource)
                    return ((DriveDataSource)communicationObject).GetItemTable();
            return null;
        }

        /// <summary>
        /// statusKind is cast to the enum without a range check. When no DriveDataSource is
        /// present, a fixed value from ResourceReader is returned.
        /// </summary>
        public UInt32 GetDriveStatus(Int32 statusKind)
        {
            if (communicationObject != null)
                if (communicationObject is DriveDataSource)
                    return ((DriveDataSource)communicationObject).GetStatus((DriveDataSource.StatusKind)statusKind);

            return (System.UInt32)ResourceReader.ReadInt32(7113);
        }

        /// <summary>
        /// Exposes the live channel object itself, which may be null before a source is set.
        /// </summary>
        public CommunicationChannel CurrentDataSource
        {
            get
            {
                return communicationObject;
            }
        }

        #region Private Methods - LINQ comparision conditions
        /// <summary>
        /// Compares 1 or 0 to a ResourceReader value, so this matches attributes or non-attributes
        /// depending on that value.
        /// </summary>
        private static Boolean IsItemAttributeFlag(GalbeVan.Element element) =>
            (element is GalbeVan.ItemAttribute ? 1 : 0) == ResourceReader.ReadInt32(7117);

        private static Boolean IsItemAttribute(GalbeVan.Element element) =>
            element is GalbeVan.ItemAttribute;

        /// <summary>
        /// Both elements must be ItemAttribute, or the cast throws. Their Value text must parse as
        /// Int64, or Convert.ToInt64 throws FormatException.
        /// </summary>
        private static Int32 CompareItemValues(GalbeVan.Element first, GalbeVan.Element second)
        {
            Int64 firstValue = System.Convert.ToInt64(((GalbeVan.ItemAttribute)first).Value.ToString());
            return firstValue.CompareTo(System.Convert.ToInt64(((GalbeVan.ItemAttribute)second).Value.ToString()));
        }

        /// <summary>
        /// True for DriveElement instances, subclasses included.
        /// </summary>
        private static Boolean IsReadingElement(GalbeVan.Element element) =>
            element is DriveElement;

        private static Boolean IsReadingElementCheck(GalbeVan.Element element) =>
            element is DriveElement;

        private static Boolean IsReadingElementTest(GalbeVan.Element element) =>
            element is DriveElement;

        /// <summary>
        /// Builds a drive address from an attribute's module, table and row.
        /// </summary>
        private static DriveVariable ToObjectAddress(GalbeVan.ItemAttribute attribute) =>
            new DriveVariable(attribute.Module, attribute.Table, attribute.Row);
        #endregion
        /// <summary>
        /// Pairs a module and table with a DriveInfoType. Its private setters are only called from
        /// the constructor, so a record does not change after it is built.
        /// </summary>
        private class DriveInfoRecord
        {
            private Int32 moduleNumber;
            private Int32 tableNumber;
            private FileHandler.DCTArchiveFile.DTO.DriveInfoType typeInfo;

            public DriveInfoRecord(Int32 module, Int32 table, FileHandler.DCTArchiveFile.DTO.DriveInfoType type)
            {
                Module = module;
                Table = table;
                Type = type;
            }

            public Int32 Module
            {
                get
                {
                    return moduleNumber;
                }
                private set
                {
                    moduleNumber = value;
                }
            }

            public Int32 Table
            {
                get
                {
                    return tableNumber;
                }
                private set
                {
                    tableNumber = value;
                }
            }

            public FileHandler.DCTArchiveFile.DTO.DriveInfoType Type
            {
                get
                {
                    return typeInfo;
                }
                private set
                {
                    typeInfo = value;
                }
            }

        }

        public partial class ReadState
        {
            public ReadState()
            {
            }
            /// <summary>
            /// readCount starts at zero by default. The starting values of length and flags come
            /// from ResourceReader when an instance is created.
            /// </summary>
            private UInt32 readCount;
            private UInt32 length = (UInt32)ResourceReader.ReadInt32(7477);
            private Byte flags = (Byte)ResourceReader.ReadInt32(7481);
        }
    }
}
