/*
 * Wraps a connection to a logger device reached through a NativeDriver and turns its status-code
 * driver calls into FileResult and OperationResult values. Connect asks the server for a device
 * number and stores it. The driver's commands, info-file requests and data requests then pass that
 * number, and Disconnect replaces it with a configured value. File-oriented methods first ask the
 * driver for a path through InfoFileRequest, then read or write that path through a FileStore
 * built on the same driver. The Read* data methods unpack big-endian reply bytes from RequestData
 * into the nested structs, and all command and selector codes come from AppConfig.GetInt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommUtils;

namespace Acquisition
{
    /// <summary>
    /// Representation of Logger
    /// </summary>
    public abstract class DeviceSession
    {

        public const string SettingsFolder = "settings"; 
		/// <summary>
		/// GetFileNames replaces every occurrence of this folder name in each returned path with
		/// the literal "&lt;1&gt;".
		/// </summary>
		public const string MetadataFolder = "metadata"; 
		public const string LogDataFolder = "logdata"; 
		public const string VdbExtension = ".vdb"; 
		public const string VbnExtension = ".vbn";

        /// <summary>
        /// The single connection object: every driver call casts it to NativeDriver, and the
        /// FileStore is built on it too.
        /// </summary>
        private ConnectionSettings commObjectFactory;
        /// <summary>
        /// All local loads, saves, existence checks and directory listings go through this store,
        /// which shares the driver object above.
        /// </summary>
        protected FileStore fileStore;
        /// <summary>
        /// Set by GetServerStatus in Connect and passed to each SendCommand, InfoFileRequest and
        /// RequestData call. Disconnect overwrites it with one of two configured values, depending
        /// on whether the close succeeded.
        /// </summary>
        private byte emiDeviceNumber;        
        private bool isConnectionOpen;
        /// <summary>
        /// One converter is shared by all ReadTable calls; it turns each channel's declared length
        /// into the number of payload bytes to copy.
        /// </summary>
        private IECTypeConverter iecTypeConverter = new IECTypeConverter();
        /// <summary>
        /// Logger id that Connect hands to GetServerStatus.
        /// </summary>
        protected byte deviceId;
        
        public DeviceSession(byte loggerID, ConnectionSettings commFactory)
        {
            deviceId = loggerID;
            commObjectFactory = commFactory;
            // The settings object is cast to NativeDriver here and in every call below, so passing
            // an object of another type makes the constructor throw InvalidCastException.
            fileStore = new FileStore((NativeDriver)commObjectFactory);
        }

        /// <summary>
        /// Only this class and subclasses can change the flag; Connect and Disconnect read it to
        /// skip driver calls that would repeat the current state.
        /// </summary>
        public bool IsConnectionOpen
        {
            get
            {
                return isConnectionOpen;
            }
            protected set { isConnectionOpen = value; }
        }

        /// <summary>
        /// Returns success without contacting the server when the flag is already set, so a second
        /// Connect keeps the first device number. Otherwise GetServerStatus supplies both the
        /// status byte and the device number. Only a true result sets the flag. A false result
        /// returns the status byte alone, and an exception is returned inside the result rather
        /// than thrown.
        /// </summary>
        protected virtual FileResult Connect()
        {
            if (IsConnectionOpen)
                return new FileResult(true);
            try
            {
                byte emiStatus = 0;

                if (!((NativeDriver)commObjectFactory).GetServerStatus(deviceId, out emiStatus, out emiDeviceNumber))
                {
                    return new FileResult(false, emiStatus);
                }
                LogMessage(string.Concat(StringResources.GetText(1), emiDeviceNumber));
                IsConnectionOpen = true;
                return new FileResult(true);
            }
            catch (Exception e)
            {
                return new FileResult(false, e);
            }
        }

        protected virtual FileResult Disconnect()
        {
            if (!IsConnectionOpen)
                return new FileResult(true);

            LogMessage(string.Concat(StringResources.GetText(76), emiDeviceNumber));
            // The flag is cleared before the close is attempted, so a failed or throwing close
            // still leaves the session marked closed, and the next Connect queries the server
            // again.
            IsConnectionOpen = false;
            try
            {
                byte emiStatus = 0;
                // A failed close resets the device number to one configured value and returns the
                // driver status; a successful close uses a different configured value.
                if (!((NativeDriver)commObjectFactory).CloseServerConnection(out emiStatus, emiDeviceNumber))
                {
                    emiDeviceNumber = (byte)AppConfig.GetInt(36);
                    return new FileResult(false, emiStatus);
                }
                else
                {
                    emiDeviceNumber = (byte)AppConfig.GetInt(44);
                    return new FileResult(true);
                }
            }
            catch (Exception e)
            {
                return new FileResult(false, e);
            }
        }

        /// <summary>
        /// On success the major and minor bytes from GetVersion become a FirmwareVersion; on
        /// failure ReturnValue keeps its default. No status byte is recorded, and with no try
        /// block, driver exceptions reach the caller.
        /// </summary>
        protected OperationResult<FirmwareVersion> GetFirmwareVersion()
        {
            OperationResult<FirmwareVersion> r = new OperationResult<FirmwareVersion>();
            byte major, minor;
            if (!((NativeDriver)commObjectFactory).GetVersion(out major, out minor))
            {
                r.OperationSuccessful = false;
            }
            else
            {
                r.OperationSuccessful = true;
                r.ReturnValue = new FirmwareVersion(major, minor);
            }
            return r;
        }

        /// <summary>
        /// return log file names
        /// </summary>
        public OperationResult<List<string>> GetFileNames()
        {
            // Post-processes ListFileNames by rewriting each path: "metadata/A1.vdb\r" becomes
            // "<1>/A1.vdb\n". Failed results pass through unchanged.
            OperationResult<List<string>> r = ListFileNames();
            if (r.OperationSuccessful)
            {
                List<string> splittedNames = new List<string>();
                foreach (string name in r.ReturnValue)
                {
                    splittedNames.Add(name.Replace(MetadataFolder, "<1>").Replace("\r", "\n"));                    
                }
                r.ReturnValue = splittedNames;
            }
            return r;
        }

        /// <summary>
        /// Get log files
        /// </summary>
        public OperationResult<List<string>> ListFileNames()
        {
            OperationResult<List<string>> r = new OperationResult<List<string>>();
            try
            {
                List<string> lastFiles = new List<string>();
                // The three bytes are never read afterwards. The request only acts as a gate, and
                // its failure is copied into the result before any file name is requested.
                OperationResult<ByteTriple> byteTripleResult = ReadByteTriple();
                if (byteTripleResult.OperationSuccessful)
                {
                    OperationResult<string> serverDataLoggerTimeResult = GetCurrentFileName();
                    if (serverDataLoggerTimeResult.OperationSuccessful)
                    {
                        // When the file-name part of the server's path is empty, the directory
                        // scan is skipped and the method still reports success with an empty list.
                        if (Path.GetFileName(serverDataLoggerTimeResult.ReturnValue) != string.Empty)
                        {
                            string localPath, date, extension;
                            int fileNumber;
                            //get file neme & extension
                            ExtractDataFromInfo(serverDataLoggerTimeResult.ReturnValue, out localPath, out date, out extension, out fileNumber);

                            List<string> directoryFiles = new List<string>();
                            // If the listing returns false, the call fails with an exception whose
                            // message is "IsConnected".
                            if (!fileStore.GetDirectoryFiles(localPath, ref directoryFiles))
                            {
                                r.OperationSuccessful = false;
                                r.Exception = new Exception("IsConnected");
                                return r;
                            }

                            foreach (string tmpFileName in directoryFiles)
                            {
                                // Keeps only names containing the date prefix. Each is cut just
                                // after the first occurrence of the extension and prefixed with
                                // localPath, so "ABC124.vdb.tmp" becomes "logs/ABC124.vdb".
                                if (tmpFileName.Contains(date))
                                {
                                    lastFiles.Add(string.Concat(localPath, tmpFileName.Remove(tmpFileName.IndexOf(extension) + extension.Length)));
                                }
                            }
                            // Rotates the list until the server's current file is first while
                            // keeping the cyclic order: [A, B, C] with current B becomes [B, C,
                            // A]. The Contains check guarantees the loop ends. If the current file
                            // is absent, the list stays in directory order.
                            if (lastFiles.Contains(serverDataLoggerTimeResult.ReturnValue))
                            {
                                while (lastFiles[0] != serverDataLoggerTimeResult.ReturnValue)
                                {
                                    string tmpFile = lastFiles[0];
                                    lastFiles.RemoveAt(0);
                                    lastFiles.Add(tmpFile);
                                }
                            }
                        }
                        r.OperationSuccessful = true;
                        r.ReturnValue = lastFiles;
                    }
                    else
                    {
                        r.CopyErrorFrom(serverDataLoggerTimeResult);
                    }
                }
                else
                {
                    r.CopyErrorFrom(byteTripleResult);
                }
            }
            catch (Exception ex)
            {
                r.OperationSuccessful = false;
                r.Exception = ex;
            }
            return r;
        }

        /// <summary>
        /// Get last file written by the server
        /// </summary>
        public OperationResult<string> GetCurrentFileName()
        {
            // Returns the path the driver gives for a configured info code, unchanged. EMIStatus
            // is filled on both success and failure, and exceptions are not caught here, so
            // ListFileNames's catch handles them.
            OperationResult<string> r = new OperationResult<string>();
            byte emiStatus = 0;
            string info = string.Empty;
            if (!((NativeDriver)commObjectFactory).InfoFileRequest(emiDeviceNumber, (byte)AppConfig.GetInt(92), out emiStatus, out info))
            {
                r.OperationSuccessful = false;
            }
            else
            {
                r.OperationSuccessful = true;
                r.ReturnValue = info;
            }
            r.EMIStatus = emiStatus;
            return r;
        }

        /// <summary>
        /// Brackets a local read with two device commands: a first command carrying the file number
        /// parsed from the path, the FileStore load, then a second command with the same number.
        /// The result is successful only when all three steps succeed. A failed load sets a
        /// message, while a failed command leaves only the status byte.
        /// </summary>
        protected virtual OperationResult<byte[]> ReadFile(string filePath)
        {
            OperationResult<byte[]> r = new OperationResult<byte[]>();
            try
            {
                byte emiStatus = 0;
                byte[] rb;
                string f_ext = string.Empty;
                int dummy_loggerID = 0;
                // Only the number is used; the three string outputs all land in one throwaway
                // variable. Casting the number to byte in the default unchecked context keeps the
                // low eight bits, so file number 300 is sent as 44.
                ExtractDataFromInfo(filePath, out f_ext, out f_ext, out f_ext, out dummy_loggerID);
                if (((NativeDriver)commObjectFactory).SendCommand(emiDeviceNumber, (byte)AppConfig.GetInt(112), (byte)dummy_loggerID, out emiStatus))
                {
                    if (fileStore.LoadFileFromLocalHardDrive(filePath, out rb))
                    {
                        // If this second command fails, the loaded bytes are dropped, and the
                        // method falls through to the failure path carrying this command's status.
                        if (((NativeDriver)commObjectFactory).SendCommand(emiDeviceNumber, (byte)AppConfig.GetInt(116), (byte)dummy_loggerID, out emiStatus))
                        {
                            r.EMIStatus = emiStatus;
                            r.OperationSuccessful = true;
                            r.ReturnValue = rb;
                            return r;
                        }
                    }
                    else
                    {
                        r.Message = "Error in retrieving file " + filePath;
                    }
                }
                r.EMIStatus = emiStatus;
                r.OperationSuccessful = false;
            }
            catch (Exception ex)
            {
                r.OperationSuccessful = false;
                r.Exception = ex;
            }
            return r;
        }

        /// <summary>
        /// Sends one configured command and argument pair and reports the driver's boolean together
        /// with the status byte. The other Read*State methods below follow this same shape with
        /// their own pair of codes.
        /// </summary>
        public FileResult ReadLockState()
        {
            byte emiStatus = 0;
            if (((NativeDriver)commObjectFactory).SendCommand(emiDeviceNumber, (byte)AppConfig.GetInt(136), (byte)AppConfig.GetInt(140), out emiStatus))
                return new FileResult(true, emiStatus);
            else
                return new FileResult(false, emiStatus);
        }

        public FileResult ReadBackupState()
        {
            byte emiStatus = 0;
            // SendCommand returns nothing but success and a status byte, so callers can see the
            // device's state only through EMIStatus on the returned FileResult.
            if (((NativeDriver)commObjectFactory).SendCommand(emiDeviceNumber, (byte)AppConfig.GetInt(156), (byte)AppConfig.GetInt(160), out emiStatus))
                return new FileResult(true, emiStatus);
            else
                return new FileResult(false, emiStatus);
        }

        public FileResult ReadWriteState()
        {
            byte emiStatus = 0;
            if (((NativeDriver)commObjectFactory).SendCommand(emiDeviceNumber, (byte)AppConfig.GetInt(176), (byte)AppConfig.GetInt(180), out emiStatus))
                return new FileResult(true, emiStatus);
            else
                return new FileResult(false, emiStatus);
        }

        public FileResult ReadCalibrationState()
        {
            byte emiStatus = 0;
            if (((NativeDriver)commObjectFactory).SendCommand(emiDeviceNumber, (byte)AppConfig.GetInt(196), (byte)AppConfig.GetInt(200), out emiStatus))
                return new FileResult(true, emiStatus);
            else
                return new FileResult(false, emiStatus);
        }

        public FileResult ReadTestState()
        {
            byte emiStatus = 0;
            if (((NativeDriver)commObjectFactory).SendCommand(emiDeviceNumber, (byte)AppConfig.GetInt(216), (byte)AppConfig.GetInt(220), out emiStatus))
                return new FileResult(true, emiStatus);
            else
                return new FileResult(false, emiStatus);
        }

        public FileResult ReadAlarmState()
        {
            byte emiStatus = 0;
            if (((NativeDriver)commObjectFactory).SendCommand(emiDeviceNumber, (byte)AppConfig.GetInt(236), (byte)AppConfig.GetInt(240), out emiStatus))
                return new FileResult(true, emiStatus);
            else
                return new FileResult(false, emiStatus);
        }

        /// <summary>
        /// Asks the driver which path holds the data block, then reads that path from local storage
        /// through ReadFileBytes. That result is returned as is, without the info request's status
        /// byte. There is no try block, so an exception from InfoFileRequest reaches the caller.
        /// </summary>
        protected virtual OperationResult<byte[]> ReadDataBlock()
        {
            OperationResult<byte[]> r = new OperationResult<byte[]>();
            byte emiStatus = 0;
            string fileName = string.Empty;
            if (((NativeDriver)commObjectFactory).InfoFileRequest(emiDeviceNumber, (byte)AppConfig.GetInt(256), out emiStatus, out fileName))
            {
                return ReadFileBytes(fileName);
            }
            r.OperationSuccessful = false;
            r.EMIStatus = emiStatus;
            return r;
        }

        /// <summary>
        /// Succeeds only when the driver names a file and FileStore finds it. The success result
        /// carries no status; a false from either step returns the info request's status byte.
        /// </summary>
        public virtual FileResult CheckFileExists()
        {
            byte emiStatus = 0;
            string fileName = string.Empty;
            if (((NativeDriver)commObjectFactory).InfoFileRequest(emiDeviceNumber, (byte)AppConfig.GetInt(268), out emiStatus, out fileName))
            {
                if (fileStore.FileExists(fileName))
                {
                    return new FileResult(true);
                }
            }
            return new FileResult(false, emiStatus);
        }

        /// <summary>
        /// Asks the driver for the target path and saves the whole buffer there through FileStore.
        /// EMIStatus is set on every path, and a failed save also gets a message made of a string
        /// resource followed by the path.
        /// </summary>
        protected virtual FileResult WriteFile(byte[] data)
        {
            FileResult r = new FileResult();
            byte emiStatus = 0;
            string fileName = string.Empty;
            if (((NativeDriver)commObjectFactory).InfoFileRequest(emiDeviceNumber, (byte)AppConfig.GetInt(284), out emiStatus, out fileName))
            {
                if (fileStore.SaveFileToLocalHardDrive(fileName, data))
                {
                    r.OperationSuccessful = true;
                }
                else
                {
                    r.OperationSuccessful = false;
                    r.Message = string.Concat(StringResources.GetText(305), fileName);
                }
            }
            else
            {
                r.OperationSuccessful = false;
            }
            r.EMIStatus = emiStatus;
            return r;
        }

        /// <summary>
        /// Works only on local storage and sends no device command. A false load sets a message
        /// naming the path, and exceptions are captured in the result instead of thrown.
        /// </summary>
        protected virtual OperationResult<byte[]> ReadFileBytes(string filePath)
        {
            OperationResult<byte[]> r = new OperationResult<byte[]>();
            try
            {
                byte[] rb;
                if (fileStore.LoadFileFromLocalHardDrive(filePath, out rb))
                {
                    r.OperationSuccessful = true;
                    r.ReturnValue = rb;
                }
                else
                {
                    r.OperationSuccessful = false;
                    r.Message = "Error in retrieving file " + filePath;
                }
            }
            catch (Exception ex)
            {
                r.Exception = ex;
                r.OperationSuccessful = false;
            }
            return r;
        }

        /// <summary>
        /// Follows the same flow as ReadDataBlock with its own configured info code, but wraps the
        /// driver call in a try block, so exceptions become a failed result.
        /// </summary>
        protected virtual OperationResult<byte[]> ReadDeviceFile()
        {
            OperationResult<byte[]> r = new OperationResult<byte[]>();
            try
            {
                byte emiStatus = 0;
                string fileName = string.Empty;
                if (((NativeDriver)commObjectFactory).InfoFileRequest(emiDeviceNumber, (byte)AppConfig.GetInt(316), out emiStatus, out fileName))
                {
                    return ReadFileBytes(fileName);
                }
                r.OperationSuccessful = false;
                r.EMIStatus = emiStatus;
            }
            catch (Exception ex)
            {
                r.Exception = ex;
                r.OperationSuccessful = false;
            }           
            return r;
        }

        /// <summary>
        /// Follows the same flow as WriteFile with a different configured info code. The two
        /// methods write to whichever paths the driver returns for their codes.
        /// </summary>
        protected virtual FileResult WriteDeviceFile(byte[] data)
        {
            FileResult r = new FileResult();
            byte emiStatus = 0;
            string fileName = string.Empty;
            if (((NativeDriver)commObjectFactory).InfoFileRequest(emiDeviceNumber, (byte)AppConfig.GetInt(332), out emiStatus, out fileName))
            {
                if (fileStore.SaveFileToLocalHardDrive(fileName, data))
                {
                    r.OperationSuccessful = true;
                }
                else
                {
                    r.OperationSuccessful = false;
                    r.Message = string.Concat(StringResources.GetText(305), fileName);
                }
            }
            else
            {
                r.OperationSuccessful = false;
            }
            r.EMIStatus = emiStatus;
            return r;
        }

        /// <summary>
        /// Parses a big-endian reply: two bytes of status flags, one count byte, then for each
        /// channel an id byte, a two-byte length and a payload. A reply starting 0x01 0x02 0x01
        /// 0x05 0x00 0x03 gives flags 258 and one channel with id 5 and length 3. A reply shorter
        /// than its own lengths throws while indexing or copying, and the catch turns that into a
        /// failed result without a status byte.
        /// </summary>
        public virtual OperationResult<RecordTable> ReadTable()
        {
            OperationResult<RecordTable> r = new OperationResult<RecordTable>();
            ushort v;
            byte emiStatus = 0;
            byte n = 0;
            List<ChannelValue> values = new List<ChannelValue>();
            byte[] data = null;
            try
            {
                if (((NativeDriver)commObjectFactory).RequestData(emiDeviceNumber, (byte)AppConfig.GetInt(356), (byte)AppConfig.GetInt(360), out emiStatus, out data))
                {
                    v = (ushort)(data[0] << 8);
                    v += ((byte)data[1]);
                    n = data[2];
                    int i = 3;

                    for (int k = 0; k < n; k++)
                    {
                        ChannelValue channelValue = new ChannelValue();
                        channelValue.ChannelId = data[i++];
                        channelValue.Length = (ushort)(data[i++] << 8);
                        channelValue.Length = (ushort)(channelValue.Length + data[i++]);
                        // The declared length is not used as the byte count directly; the
                        // converter maps it. The offset i advances by the mapped count, which
                        // keeps the next channel header aligned.
                        int payloadLength = iecTypeConverter.GetCharBytesAmount(channelValue.Length);                        
                        channelValue.Payload = new byte[payloadLength];
                        Buffer.BlockCopy(data, i, channelValue.Payload, 0, payloadLength);
                        PayloadDecoder payloadDecoder = new PayloadDecoder();
                        // The copied bytes are replaced by their decoded form, so Payload holds
                        // converted bytes while Length keeps the value from the reply.
                        channelValue.Payload = payloadDecoder.ConvertBytesToIECString(channelValue.Payload);
                        i += payloadLength;
                        values.Add(channelValue);
                    }
                    r.OperationSuccessful = true;
                    // The flag word is stored raw; RecordTable.Flags decodes it on each access.
                    r.ReturnValue = new RecordTable(values, v);
                }
                else
                {
                    r.OperationSuccessful = false;
                }
                r.EMIStatus = emiStatus;
            }
            catch (Exception e)
            {
                r.OperationSuccessful = false;
                r.Exception = e;
            }
            return r;
        }

        /// <summary>
        /// Combines the first two reply bytes big-endian, so 0x12 then 0x34 give 0x1234 (4660). Any
        /// later bytes are ignored, and a reply shorter than two bytes throws into the catch.
        /// </summary>
        protected virtual OperationResult<ushort> ReadUInt16()
        {
            OperationResult<ushort> r = new OperationResult<ushort>();
            try
            {
                ushort tot = 0;
                byte emiStatus = 0;
                byte[] data = null;
                if (((NativeDriver)commObjectFactory).RequestData(emiDeviceNumber, (byte)AppConfig.GetInt(432), (byte)AppConfig.GetInt(436), out emiStatus, out data))
                {
                    tot = (ushort)(data[0] << 8);
                    tot += data[1];
                    r.OperationSuccessful = true;
                    r.ReturnValue = tot;
                }
                else
                {
                    r.OperationSuccessful = false;
                }
                r.EMIStatus = emiStatus;
            }
            catch (Exception e)
            {
                r.OperationSuccessful = false;
                r.Exception = e;
            }
            return r;
        }

        /// <summary>
        /// Reads two big-endian 32-bit values from the first eight reply bytes, the first into
        /// First and the second into Second. For example, bytes 00 00 01 00 give 256 for First.
        /// </summary>
        protected virtual OperationResult<UInt32Pair> ReadUInt32Pair()
        {
            OperationResult<UInt32Pair> r = new OperationResult<UInt32Pair>();
            try
            {
                uint time;
                uint date;
                byte emiStatus;
                byte[] data;
                if (((NativeDriver)commObjectFactory).RequestData(emiDeviceNumber, (byte)AppConfig.GetInt(464), (byte)AppConfig.GetInt(468), out emiStatus, out data))
                {
                    time = (uint)data[0] << 24;
                    time += (uint)data[1] << 16;
                    time += (uint)data[2] << 8;
                    time += data[3];
                    date = (uint)data[4] << 24;
                    date += (uint)data[5] << 16;
                    date += (uint)data[6] << 8;
                    date += data[7];
                    r.OperationSuccessful = true;
                    r.ReturnValue = new UInt32Pair(time, date);
                }
                else
                {
                    r.OperationSuccessful = false;
                }
                r.EMIStatus = emiStatus;
            }
            catch (Exception e)
            {
                r.OperationSuccessful = false;
                r.Exception = e;
            }
            return r;
        }

        /// <summary>
        /// Returns the first three reply bytes unchanged and unparsed; ListFileNames looks only at
        /// whether this call succeeded.
        /// </summary>
        protected virtual OperationResult<ByteTriple> ReadByteTriple()
        {
            OperationResult<ByteTriple> r = new OperationResult<ByteTriple>();
            try
            {
                byte first, second, third;
                byte emiStatus;
                byte[] data = null;
                if (((NativeDriver)commObjectFactory).RequestData(emiDeviceNumber, (byte)AppConfig.GetInt(540), (byte)AppConfig.GetInt(544), out emiStatus, out data))
                {
                    first = data[0];
                    second = data[1];
                    third = data[2];
                    r.OperationSuccessful = true;
                    r.ReturnValue = new ByteTriple(first, second, third);
                }
                else
                {
                    r.OperationSuccessful = false;
                }
                r.EMIStatus = emiStatus;
            }
            catch (Exception e)
            {
                r.OperationSuccessful = false;
                r.Exception = e;
            }
            return r;
        }

        protected virtual OperationResult<long> ReadInt64()
        {
            OperationResult<long> r = new OperationResult<long>();
            try
            {
                long l = 0;
                byte emiStatus = 0;
                byte[] data = null;
                if (((NativeDriver)commObjectFactory).RequestData(emiDeviceNumber, (byte)AppConfig.GetInt(580), (byte)AppConfig.GetInt(584), out emiStatus, out data))
                {
                    r.OperationSuccessful = true;
                    r.ReturnValue = l;
                    throw new NotImplementedException("You actually have to set the correct value ...");
                }
                r.OperationSuccessful = false;
                r.EMIStatus = emiStatus;
            }
            catch (Exception e)
            {
                r.OperationSuccessful = false;
                r.Exception = e;
            }
            return r;
        }

        protected void LogMessage(string message)
        {
        }

        /// <summary>
        /// Splits a path into folder, name prefix, extension and number. Backslashes become forward
        /// slashes only for the name and extension lookups, and a configured character swap is
        /// applied to each. Every digit in the name is gathered into one string, and the prefix is
        /// whatever precedes that string's first occurrence: "ABC123" gives date "ABC" and number
        /// 123. Any failure, including an empty name or no digits, is rethrown as one exception
        /// quoting the path.
        /// </summary>
        private void ExtractDataFromInfo(string filePath, out string localPath, out string date, out string extension, out int fileNumber)
        {
            try
            {
                fileNumber = 0;
                string tmp = Path.GetFileNameWithoutExtension(filePath.Replace('\\', '/')).Replace((char)AppConfig.GetInt(612), (char)AppConfig.GetInt(616));
                if (tmp == string.Empty) throw new Exception("no loggerID included");
                string extention = Path.GetExtension(filePath.Replace('\\', '/')).Replace((char)AppConfig.GetInt(628), (char)AppConfig.GetInt(632));
                string fileNumberStr = string.Empty;
                // Digits are collected from the whole name, not from a single run. With "A1B2" the
                // string is "12", IndexOf finds no match, and Remove throws, which the catch
                // rewraps.
                for (int i = 0; i < tmp.Length; i++)
                {
                    if (tmp[i] >= '0')
                        if (tmp[i] <= '9')
                            fileNumberStr = fileNumberStr + tmp[i];
                }
                if (fileNumberStr == string.Empty) throw new Exception("no file number");
                date = tmp.Remove(tmp.IndexOf(fileNumberStr));
                // A digit string above int range, such as ten nines, makes Convert.ToInt32 throw
                // OverflowException, which is rewrapped like any other failure.
                fileNumber = Convert.ToInt32(fileNumberStr);
                // localPath is cut from the original, unnormalised path by deleting every
                // occurrence of the name and of the extension, so "logs/ABC123.vdb" yields
                // "logs/".
                localPath = filePath.Replace(tmp, "").Replace(extention, "");
                extension = extention;
            }
            catch (Exception ex)
            {
                throw new Exception("no valid remote pathname format for filePath=" + filePath + " exNoExact:" + ex.Message);
            }
        }

        public struct FirmwareVersion
        {
            public byte Major;
            public byte Minor;

            public FirmwareVersion(byte major, byte minor)
            {
                Major = major;
                Minor = minor;
            }

            /// <summary>
            /// Joins the two bytes with a slash, so major 2 and minor 5 print as "2/5".
            /// </summary>
            public override string ToString()
            {
                return string.Concat(Major, "/", Minor);
            }
        }

        /// <summary>
        /// Result of ReadTable: the decoded channels in reply order, plus the flag word exactly as
        /// received.
        /// </summary>
        public struct RecordTable
        {
            public List<ChannelValue> Records;
            public ushort RawFlags;

            public RecordTable(List<ChannelValue> records, ushort rawFlags)
            {
                Records = records;
                RawFlags = rawFlags;
            }

            public StatusFlags Flags
            {
                get
                {
                    return new StatusFlags(RawFlags);
                }
            }
        }

        public struct StatusFlags
        {
            public RunState Mode;
            public TriggerState Level;
            public TriggerState Channel;
            public AcquisitionState Range;
            public AcquisitionState Gain;
            public bool IsEnabled;

            /// <summary>
            /// Each field is the flag word masked with a configured mask and, except Mode, shifted
            /// right by a configured amount. For instance, a mask of 0x0030 with a shift of 4 would
            /// turn 0x0025 into 2. IsEnabled is true when any bit of its mask is set.
            /// </summary>
            public StatusFlags(ushort rawFlags)
            {
                Mode = (RunState)(rawFlags & AppConfig.GetInt(716));
                Level = (TriggerState)((rawFlags & AppConfig.GetInt(720)) >> AppConfig.GetInt(724));
                Channel = (TriggerState)((rawFlags & AppConfig.GetInt(728)) >> AppConfig.GetInt(732));
                Range = (AcquisitionState)((rawFlags & AppConfig.GetInt(736)) >> AppConfig.GetInt(740));
                Gain = (AcquisitionState)((rawFlags & AppConfig.GetInt(744)) >> AppConfig.GetInt(748));
                if ((rawFlags & AppConfig.GetInt(752)) != 0)
                    IsEnabled = true;
                else
                    IsEnabled = false;
            }

            /// <summary>
            /// Prints one labelled line per field, with labels from string resources; IsEnabled is
            /// not included.
            /// </summary>
            public override string ToString()
            {
                return string.Concat(new string[]
                {
                    StringResources.GetText(642), Mode.ToString(), Environment.NewLine,
                    StringResources.GetText(683), Level.ToString(), Environment.NewLine,
                    StringResources.GetText(724), Channel.ToString(), Environment.NewLine,
                    StringResources.GetText(765), Range.ToString(), Environment.NewLine,
                    StringResources.GetText(792), Gain.ToString()
                });
            }
        }
        
        public struct UInt32Pair
        {
            public uint First;
            public uint Second;
            public UInt32Pair(uint first, uint second)
            {
                First = first;
                Second = second;
            }
            /// <summary>
            /// The third value is First * Second in uint arithmetic, which wraps past 4294967295 in
            /// an unchecked context.
            /// </summary>
            public override string ToString()
            {
                return string.Concat(new object[]
                {
                    First,
                    StringResources.GetText(819),
                    Second,
                    StringResources.GetText(830),
                    (First * Second).ToString(),
                    StringResources.GetText(837)
                });
            }
        }

        /// <summary>
        /// Holds three raw reply bytes in their received order; no meaning is attached to them
        /// here.
        /// </summary>
        public struct ByteTriple
        {
            public byte First;
            public byte Second;
            public byte Third;
            public ByteTriple(byte first, byte second, byte third)
            {
                First = first;
                Second = second;
                Third = third;
            }
        }
    }
}
