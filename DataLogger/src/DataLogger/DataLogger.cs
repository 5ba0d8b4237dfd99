/*
 * Talks to a data logger through an ExternalMessageInterface2 link and turns its replies into
 * DLFacadeReturn results. OpenConnection stores a handle in m_handle that the control, settings,
 * status and log methods pass back to the interface, so it must run first; CloseConnection resets
 * the handle to 0. Device paths come from DataLogger_GetPath, and the files are read, written or
 * deleted through a FileActions object built on the same interface. Status replies arrive as byte
 * arrays whose big-endian fields are decoded by hand into the nested structs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EMI;
using CommUtils;
using System.IO;
using FileHandler;


namespace DataLogger
{
    public abstract class DataLogger
    {
        /// <summary>
        /// Version pair from DataLogger_GetVersion; ToString joins the two bytes with a dot, so 2
        /// and 5 give "2.5".
        /// </summary>
        public struct Version
        {
            public byte VersionNumber;
            public byte RevisionNumber;

            public Version(byte version, byte revision)
            {
                VersionNumber = version;
                RevisionNumber = revision;
            }

            public override string ToString()
            {
                return VersionNumber + "." + RevisionNumber;
            }
        }

        public struct StatusAndSignalValues
        {
            public List<StatusSignalValue> SignalValues;
            public ushort Status;

            public StatusAndSignalValues(List<StatusSignalValue> values, ushort status)
            {
                SignalValues = values;
                Status = status;
            }

            /// <summary>
            /// Decodes the raw Status word again on every read.
            /// </summary>
            public DataLoggerStatus ActualStatus { get { return new DataLoggerStatus(Status); } }
        }

        /// <summary>
        /// Unpacks the 16-bit status word. Bit 0 is the main state, bits 1-2 and 3-4 are the
        /// trigger states of buffers 1 and 2, bits 5-6 and 7-8 are their buffer states, and bit 15
        /// is the error flag. Bits 9-14 are ignored. Example: 0x8023 gives main state 1,
        /// Buffer1TriggerState 1, Buffer2TriggerState 0, Buffer1State 1, Buffer2State 0 and Error
        /// true.
        /// </summary>
        public struct DataLoggerStatus
        {
            public MainState MainDataLoggerState;
            public TriggerState Buffer1TriggerState;
            public TriggerState Buffer2TriggerState;
            public BufferState Buffer1State;
            public BufferState Buffer2State;
            public bool Error;//0 no error 1 error 

            public DataLoggerStatus(ushort status)
            {
                MainDataLoggerState = (MainState)((status & 0x0001));
                Buffer1TriggerState = (TriggerState)((status & 0x0006)>>1);
                Buffer2TriggerState = (TriggerState)((status & 0x0018)>>3);
                Buffer1State = (BufferState)((status & 0x0060)>>5);
                Buffer2State = (BufferState)((status & 0x0180)>>7);
                if ((status & 0x8000) != 0)
                    Error = true;
                else
                    Error = false;
            }

            /// <summary>
            /// The text covers the five state fields only; Error is not included.
            /// </summary>
            public override string ToString()
            {
                return "MainDataLoggerState " + MainDataLoggerState +
                    Environment.NewLine + "Buffer1TriggerState " + Buffer1TriggerState +
                    Environment.NewLine + "Buffer2TriggerState " + Buffer2TriggerState +
                    Environment.NewLine + "Buffer1State " + Buffer1State + 
                    Environment.NewLine + "Buffer2State " + Buffer2State;
            }
        }

        /// <summary>
        /// Sampling base as a microsecond interval and a multiplier; ToString shows their product,
        /// so 100 and 10 print "100us * 10 = 1000us".
        /// </summary>
        public struct BaseInterval
        {
            public uint Interval;//unit microseconds
            public uint Multiple;

            public BaseInterval(uint interval, uint multiple)
            {
                Interval = interval;
                Multiple = multiple;
            }

            public override string ToString()
            {
                return Interval + "us * " + Multiple + " = " + ((Interval * Multiple)).ToString() + "us";
            }
        }

        /// <summary>
        /// Filled from the first three bytes of the data-file status reply in
        /// Status_GetDataFileInfo.
        /// </summary>
        public struct DataFileInfo
        {
            public byte SavedFilesCounter;
            public byte LatestFileNumber;
            public byte MaxFileAmount;

            public DataFileInfo(byte savedFilesCounter, byte latestFileNumber, byte maxFileAmount)
            {
                SavedFilesCounter = savedFilesCounter;
                LatestFileNumber = latestFileNumber;
                MaxFileAmount = maxFileAmount;
            }
        }

        /// <summary>
        /// Name parts that Log_GetLoggedSettingsFilePaths swaps to turn a log file path into the
        /// matching settings file path.
        /// </summary>
        public readonly string SettingsFileName = "settings";
        public readonly string MetadataFileName = "metadata";
        public readonly string LogFileName = "logdata";
        public readonly string SettingsFileExtension = ".vdb";
        public readonly string LogFileExtension = ".vbn";

        public bool IsConnectionOpen { get; protected set; }

        private ExternalMessageInterface2 m_EMI;
        /// <summary>
        /// Used only to look up the byte size of each IEC type code while signal values are
        /// decoded.
        /// </summary>
        private IECTypeConverter m_typeConverter = new IECTypeConverter();
        protected byte m_datalogger_number = 1;
        protected FileActions m_fileLoading;
        /// <summary>
        /// Connection handle filled by DataLogger_OpenConnection. It is 0 while no connection is
        /// open and is passed to every interface call here that takes a handle.
        /// </summary>
        private byte m_handle = 0;

        /// <summary>
        /// The FileActions helper is built on the same interface object, so file transfers use the
        /// same link as the control calls.
        /// </summary>
        public DataLogger(byte number, ExternalMessageInterface2 EMI)
        {
            m_datalogger_number = number;
            m_EMI = EMI;
            m_fileLoading = new FileActions(m_EMI);
        }

        /// <summary>
        /// Returns success at once when a connection is already marked open, so repeated calls do
        /// not open a second session. On refusal the interface's status byte is returned, and on an
        /// exception the exception is returned; IsConnectionOpen stays false in both cases.
        /// </summary>
        protected virtual DLFacadeReturn OpenConnection()
        {
            if (IsConnectionOpen)
                return new DLFacadeReturn(true);
            else
            {
                try
                {
                    byte EMIStatus = 0;
                    if (!m_EMI.DataLogger_OpenConnection(m_datalogger_number, ref EMIStatus, ref m_handle))
                        return new DLFacadeReturn(false, EMIStatus);
                    else
                    {
                        LogDebugInfo("DataLogger connection opened. Handle:" + m_handle);
                        IsConnectionOpen = true;
                        return new DLFacadeReturn(true);
                    }
                }
                catch (Exception exc)
                {
                    return new DLFacadeReturn(false, exc);
                }
            }
        }

        /// <summary>
        /// Marks the connection closed before asking the device, so IsConnectionOpen is false even
        /// when the close call fails or throws. m_handle is cleared on both the success and refusal
        /// paths, but the old handle is kept if the call throws.
        /// </summary>
        protected virtual DLFacadeReturn CloseConnection()
        {
            if (!IsConnectionOpen)
            {
                return new DLFacadeReturn(true);
            }
            else
            {
                LogDebugInfo("DataLogger connection closed. Handle:" + m_handle);
                IsConnectionOpen = false;
                try
                {
                    byte EMIStatus = 0;
                    if (!m_EMI.DataLogger_CloseConnection(ref EMIStatus, m_handle))
                    {
                        m_handle = 0;
                        return new DLFacadeReturn(false, EMIStatus);
                    }
                    else
                    {
                        m_handle = 0;
                        return new DLFacadeReturn(true);
                    }
                }
                catch (Exception exc)
                {
                    return new DLFacadeReturn(false, exc);
                }
            }
        }

        /// <summary>
        /// No handle is passed and no exception is caught here, and a refused request carries no
        /// status byte.
        /// </summary>
        protected DLFacadeReturn<Version> GetVersion()
        {
            DLFacadeReturn<Version> returnValue = new DLFacadeReturn<Version>();
            byte version;
            byte revision;
            if (!m_EMI.DataLogger_GetVersion(out version, out revision))
                returnValue.OperationSuccessful = false;
            else
            {
                returnValue.OperationSuccessful = true;
                returnValue.ReturnValue = new Version(version, revision);
            }
            return returnValue;
        }

        #region High level functions
        /// <summary>
        /// Reuses the log path list and rewrites the name parts of each entry, e.g.
        /// "/dl/logdata3.vbn" becomes "/dl/settings3.vdb". Failures from the log listing are passed
        /// through unchanged.
        /// </summary>
        public DLFacadeReturn<List<string>> Log_GetLoggedSettingsFilePaths()
        {
            DLFacadeReturn<List<string>> returnValue = Log_GetLogFilePaths();
            if (returnValue.OperationSuccessful)
            {
                List<string> settingsPaths = new List<string>();
                foreach (string logpath in returnValue.ReturnValue)
                {
                    settingsPaths.Add(logpath.Replace(LogFileName, SettingsFileName).
                        Replace(LogFileExtension, SettingsFileExtension));
                }
                returnValue.ReturnValue = settingsPaths;
            }
            return returnValue;
        }
		
        /// <summary>
        /// Lists the device's log files with the latest one first. The data-file status is only
        /// checked for success; its values are not used. The latest path is split by ParseFilePath,
        /// its directory is listed, and the entries whose names contain the base name are kept.
        /// </summary>
        public DLFacadeReturn<List<string>> Log_GetLogFilePaths()
        {
            DLFacadeReturn<List<string>> returnValue = new DLFacadeReturn<List<string>>();
            try
            {
                List<string> filePaths = new List<string>();

                DLFacadeReturn<DataFileInfo> dataFileInfo = Status_GetDataFileInfo();
                if (dataFileInfo.OperationSuccessful)
                {
                    DLFacadeReturn<string> path = Log_GetLatestLogFilePath();
                    if (path.OperationSuccessful)
                    {
                        // A latest path with no file name is treated as nothing having been saved
                        // yet, and the method then succeeds with an empty list.
                        if (System.IO.Path.GetFileName(path.ReturnValue) != String.Empty)//if datalogger had saved files
                        {
                            string mainPath;
                            string name;
                            string extension;
                            int number;
                            ParseFilePath(path.ReturnValue, out mainPath, out name, out extension, out number);

                            List<string> dirList = new List<string>();
                            if (m_fileLoading.GetDirList(mainPath, ref dirList))
                            {
                                foreach (string file in dirList)
                                {
                                    if (file.Contains(name))//filter just the files
                                        filePaths.Add(mainPath + file.Remove(file.IndexOf(extension) + extension.Length));
                                }
                                // Rotates the list until the latest file is at the front while
                                // keeping the cyclic order: [logdata1, logdata2, logdata3] with
                                // logdata2 latest becomes [logdata2, logdata3, logdata1]. The
                                // Contains check guarantees the loop ends. When the latest path is
                                // absent, directory order is kept.
                                if (filePaths.Contains(path.ReturnValue))
                                {
                                    while (filePaths[0] != path.ReturnValue)
                                    {
                                        string latest = filePaths[0];
                                        filePaths.RemoveAt(0);
                                        filePaths.Add(latest);
                                    }
                                }
                            }
                            else
                            {
                                returnValue.OperationSuccessful = false;
                                returnValue.Exception = new Exception("Failed to get directory listing.");
                                return returnValue;
                            }
                        }
                        returnValue.OperationSuccessful = true;
                        returnValue.ReturnValue = filePaths;
                    }
                    else
                        returnValue.CopyStatus(path);
                }
                else
                    returnValue.CopyStatus(dataFileInfo);
            }
            catch (Exception e)
            {
                returnValue.OperationSuccessful = false;
                returnValue.Exception = e;
            }
            return returnValue;
        }

        /// <summary>
        /// No exceptions are caught; the status byte is copied into the result on both success and
        /// failure.
        /// </summary>
        public DLFacadeReturn<string> Log_GetLatestLogFilePath()
        {
            DLFacadeReturn<string> returnValue = new DLFacadeReturn<string>();
            byte EMIStatus = 0;
            string path=string.Empty;
            if (!m_EMI.DataLogger_GetPath(m_handle, 3, ref EMIStatus, ref path))
                returnValue.OperationSuccessful = false;
            else
            {
                returnValue.OperationSuccessful = true;
                returnValue.ReturnValue = path;
            }
            returnValue.EMIStatus = EMIStatus;
            return returnValue;
        }

        /// <summary>
        /// Only the file number is taken from the path, through ParseFilePath. Control command 7
        /// with that number is sent before the file is read, and command 8 after it; success
        /// requires all three steps. If the read fails, the message names the path; if either
        /// command fails, the result carries only the status byte.
        /// </summary>
        protected virtual DLFacadeReturn<byte[]> Log_GetLogFile(string path)
        {
            DLFacadeReturn<byte[]> returnValue = new DLFacadeReturn<byte[]>();
            try
            {
                byte EMIStatus = 0;
                byte[] file;

                string notNeeded=string.Empty;
                int number =0;
                ParseFilePath(path, out notNeeded, out notNeeded, out notNeeded, out number);

                if (m_EMI.DataLogger_SendControlCommand(m_handle, 7, (byte)number, ref EMIStatus))
                {
                    if (m_fileLoading.GetFile(path, out file))
                    {
                        if (m_EMI.DataLogger_SendControlCommand(m_handle, 8, (byte)number, ref EMIStatus))
                        {
                            returnValue.EMIStatus = EMIStatus;
                            returnValue.OperationSuccessful = true;
                            returnValue.ReturnValue = file;
                            return returnValue;
                        }
                    }
                    else
                        returnValue.Message = "Failed to get file " + path;
                }
                returnValue.EMIStatus = EMIStatus;
                returnValue.OperationSuccessful = false;
            }
            catch (Exception e)
            {
                returnValue.OperationSuccessful = false;
                returnValue.Exception = e;
            }
            return returnValue;
        }
        #endregion

        #region Control
        /// <summary>
        /// The control methods below differ only in the command code. Each returns the interface's
        /// status byte together with success or failure, and none catches exceptions.
        /// </summary>
        public DLFacadeReturn Log_DeleteFiles()
        {
            byte EMIStatus = 0;
            if (m_EMI.DataLogger_SendControlCommand(m_handle, 4, 0, ref EMIStatus))
                return new DLFacadeReturn(true, EMIStatus);
            else
                return new DLFacadeReturn(false, EMIStatus);
        }

        public DLFacadeReturn Control_StopDataLogger()
        {
            byte EMIStatus = 0;
            if (m_EMI.DataLogger_SendControlCommand(m_handle, 2, 0, ref EMIStatus))
                return new DLFacadeReturn(true, EMIStatus);
            else
                return new DLFacadeReturn(false, EMIStatus);
        }

        public DLFacadeReturn Control_StartDataLogger()
        {
            byte EMIStatus = 0;
            if (m_EMI.DataLogger_SendControlCommand(m_handle, 3, 0, ref EMIStatus))
                return new DLFacadeReturn(true, EMIStatus);
            else
                return new DLFacadeReturn(false, EMIStatus);
        }

        public DLFacadeReturn Control_ForceTrigger()
        {
            byte EMIStatus = 0;
            if (m_EMI.DataLogger_SendControlCommand(m_handle, 6, 0, ref EMIStatus))
                return new DLFacadeReturn(true, EMIStatus);
            else
                return new DLFacadeReturn(false, EMIStatus);
        }
        #endregion

        #region Settings
        public DLFacadeReturn Settings_SetDefaultSettings()
        {
            byte EMIStatus = 0;
            if (m_EMI.DataLogger_SendControlCommand(m_handle, 1, 0, ref EMIStatus))
                return new DLFacadeReturn(true, EMIStatus);
            else
                return new DLFacadeReturn(false, EMIStatus);
        }

        public DLFacadeReturn Settings_ResetSettings()
        {
            byte EMIStatus = 0;
            if (m_EMI.DataLogger_SendControlCommand(m_handle, 5, 0, ref EMIStatus))
                return new DLFacadeReturn(true, EMIStatus);
            else
                return new DLFacadeReturn(false, EMIStatus);
        }

        /// <summary>
        /// Resolves a path with selector 2 and downloads that file through
        /// Settings_GetSettingsFile, whose result is returned as is.
        /// </summary>
        protected virtual DLFacadeReturn<byte[]> Settings_GetUserSettings()
        {
            DLFacadeReturn<byte[]> returnValue = new DLFacadeReturn<byte[]>();
            byte EMIStatus = 0;
            string path = string.Empty;
            if (m_EMI.DataLogger_GetPath(m_handle, 2, ref EMIStatus, ref path))
            {
                return Settings_GetSettingsFile(path);
            }
            else
            {
                returnValue.OperationSuccessful = false;
                returnValue.EMIStatus = EMIStatus;
            }
            return returnValue;
        }

        /// <summary>
        /// Deletes the file at the selector-2 path, the same one the user-settings get and set
        /// methods use. If the deletion fails after a successful lookup, the failure still carries
        /// the lookup's status byte.
        /// </summary>
        public virtual DLFacadeReturn Settings_DeleteUserSettings()
        {
            byte EMIStatus = 0;
            string path = string.Empty;
            if (m_EMI.DataLogger_GetPath(m_handle, 2, ref EMIStatus, ref path))
            {
                if (m_fileLoading.DeleteFile(path))
                    return new DLFacadeReturn(true);
            }
            return new DLFacadeReturn(false, EMIStatus);
        }

        /// <summary>
        /// Uploads the bytes to the selector-2 path. A failed path lookup sets no message, so only
        /// the status byte explains it; a failed upload sets a message naming the path.
        /// </summary>
        protected virtual DLFacadeReturn Settings_SetUserSettings(byte[] settings)
        {
            DLFacadeReturn returnValue = new DLFacadeReturn();
            byte EMIStatus = 0;
            string path = string.Empty;

            if (m_EMI.DataLogger_GetPath(m_handle, 2, ref EMIStatus, ref path))
            {
                if (m_fileLoading.SendFile(path, settings))
                    returnValue.OperationSuccessful = true;
                else
                {
                    returnValue.OperationSuccessful = false;
                    returnValue.Message = "Failed to send file " + path;
                }
            }
            else
                returnValue.OperationSuccessful = false;
            returnValue.EMIStatus = EMIStatus;
            return returnValue;
        }

        /// <summary>
        /// Reads any device path without a handle or a status byte; it is the shared download step
        /// behind the user and current settings getters.
        /// </summary>
        protected virtual DLFacadeReturn<byte[]> Settings_GetSettingsFile(string path)
        {
            DLFacadeReturn<byte[]> returnValue = new DLFacadeReturn<byte[]>();
            try
            {
                byte[] file;
                if (m_fileLoading.GetFile(path, out file))
                {
                    returnValue.OperationSuccessful = true;
                    returnValue.ReturnValue = file;
                }
                else
                {
                    returnValue.OperationSuccessful = false;
                    returnValue.Message = "Failed to get file " + path;
                }

            }
            catch (Exception exc)
            {
                returnValue.Exception = exc;
                returnValue.OperationSuccessful = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Works like the user-settings getter but uses selector 1, and it also catches exceptions
        /// from the path lookup.
        /// </summary>
        protected virtual DLFacadeReturn<byte[]> Settings_GetCurrentSettings()
        {
            DLFacadeReturn<byte[]> returnValue = new DLFacadeReturn<byte[]>();
            try
            {
                byte EMIStatus = 0;
                string path = string.Empty;
                if (m_EMI.DataLogger_GetPath(m_handle, 1, ref EMIStatus, ref path))
                {
                    return Settings_GetSettingsFile(path);
                }
                else
                {
                    returnValue.OperationSuccessful = false;
                    returnValue.EMIStatus = EMIStatus;
                }
            }
            catch (Exception exc)
            {
                returnValue.Exception = exc;
                returnValue.OperationSuccessful = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Same as Settings_SetUserSettings, except that the path comes from selector 1.
        /// </summary>
        protected virtual DLFacadeReturn Settings_SetCurrentSettings(byte[] settings)
        {
            DLFacadeReturn returnValue = new DLFacadeReturn();
            byte EMIStatus = 0;
            string path = string.Empty;

            if (m_EMI.DataLogger_GetPath(m_handle, 1, ref EMIStatus, ref path))
            {
                if (m_fileLoading.SendFile(path, settings))
                    returnValue.OperationSuccessful = true;
                else
                {
                    returnValue.OperationSuccessful = false;
                    returnValue.Message = "Failed to send file " + path;
                }
            }
            else
                returnValue.OperationSuccessful = false;
            returnValue.EMIStatus = EMIStatus;
            return returnValue;
        }
        #endregion

        #region Status
        /// <summary>
        /// Reply layout: bytes 0-1 are the big-endian status word and byte 2 is the signal count.
        /// Each signal then has one index byte, a big-endian two-byte IEC type, and a value whose
        /// length comes from GetIECSize. Example: 00 01 01 05 00 02 … gives status 1 and one signal
        /// with index 5 and type 2. A reply shorter than the layout implies throws, and the
        /// exception comes back as a failed result.
        /// </summary>
        public virtual DLFacadeReturn<StatusAndSignalValues> Status_GetStatusAndSignalValues()
        {
            DLFacadeReturn<StatusAndSignalValues> returnValue = new DLFacadeReturn<StatusAndSignalValues>();
            ushort status;
            byte EMIStatus = 0;
            byte numberOfSignals = 0;
            List<StatusSignalValue> signalValues = new List<StatusSignalValue>();
            byte[] receiveArray = null;

            try
            {
                if (m_EMI.DataLogger_GetStatusInfo(m_handle, 2, 0,
                    out EMIStatus, out receiveArray))
                {
                    status = (ushort)(receiveArray[0] << 8);
                    status += (ushort)(receiveArray[1]);
                    numberOfSignals = (byte)receiveArray[2];
                    int index = 3;
                    for (int i = 0; i < numberOfSignals; i++)
                    {
                        StatusSignalValue values = new StatusSignalValue();
                        values.Index = (byte)(receiveArray[index++]);
                        values.IECType = (ushort)(receiveArray[index++] << 8);
                        values.IECType = (ushort)(values.IECType + receiveArray[index++]);
                        int size = m_typeConverter.GetIECSize(values.IECType);
                        values.Value = new byte[size];
                        // Copies exactly the type's size from the current offset and passes the
                        // bytes through Endianness.SwapBytes before storing them; index then moves
                        // past the value to the next signal's header.
                        Buffer.BlockCopy(receiveArray, index, values.Value, 0, size);
                        Endianness swap = new Endianness();
                        values.Value = swap.SwapBytes(values.Value);
                        index = index + size;
                        signalValues.Add(values);
                    }
                    returnValue.OperationSuccessful = true;
                    returnValue.ReturnValue = new StatusAndSignalValues(signalValues, status);

                }
                else
                    returnValue.OperationSuccessful = false;
                returnValue.EMIStatus = EMIStatus;
            }
            catch (Exception e)
            {
                returnValue.OperationSuccessful = false;
                returnValue.Exception = e;
            }
            return returnValue;
        }

        /// <summary>
        /// Reads only the two-byte big-endian status word, e.g. bytes 80 23 give 0x8023, which
        /// DataLoggerStatus can decode.
        /// </summary>
        protected virtual DLFacadeReturn<ushort> Status_GetStatus()
        {
            DLFacadeReturn<ushort> returnValue = new DLFacadeReturn<ushort>();
            try
            {
                ushort status = 0;
                byte EMIStatus = 0;
                byte[] receiveArray = null;

                if (m_EMI.DataLogger_GetStatusInfo(m_handle, 1, 0,
                     out EMIStatus, out receiveArray))
                {
                    status = (ushort)(receiveArray[0] << 8);
                    status += (ushort)(receiveArray[1]);
                    returnValue.OperationSuccessful = true;
                    returnValue.ReturnValue = status;
                }
                else
                    returnValue.OperationSuccessful = false;
                returnValue.EMIStatus = EMIStatus;
            }
            catch (Exception exc)
            {
                returnValue.OperationSuccessful = false;
                returnValue.Exception = exc;
            }
            return returnValue;
        }


        /// <summary>
        /// Decodes two big-endian 32-bit values: bytes 0-3 are the interval and bytes 4-7 the
        /// multiple, e.g. 00 00 00 64 gives an interval of 100.
        /// </summary>
        protected virtual DLFacadeReturn<BaseInterval> Status_GetBaseInterval()
        {
            DLFacadeReturn<BaseInterval> returnValue = new DLFacadeReturn<BaseInterval>();
            try
            {
                uint interval;
                uint multiple;
                byte EMIStatus = 0;
                byte[] receiveArray;
                if (m_EMI.DataLogger_GetStatusInfo(m_handle, 3, 0,
                     out EMIStatus, out receiveArray))
                {
                    interval = (uint)receiveArray[0] << 24;
                    interval += (uint)receiveArray[1] << 16;
                    interval += (uint)receiveArray[2] << 8;
                    interval += (uint)receiveArray[3];
                    multiple = (uint)receiveArray[4] << 24;
                    multiple += (uint)receiveArray[5] << 16;
                    multiple += (uint)receiveArray[6] << 8;
                    multiple += (uint)receiveArray[7];
                    returnValue.OperationSuccessful = true;
                    returnValue.ReturnValue = new BaseInterval(interval, multiple);
                }
                else
                    returnValue.OperationSuccessful = false;
                returnValue.EMIStatus = EMIStatus;
            }
            catch (Exception exc)
            {
                returnValue.OperationSuccessful = false;
                returnValue.Exception = exc;
            }
            return returnValue;
        }

        /// <summary>
        /// One byte per field, in the order saved-file count, latest file number, maximum file
        /// amount.
        /// </summary>
        protected virtual DLFacadeReturn<DataFileInfo> Status_GetDataFileInfo()
        {
            DLFacadeReturn<DataFileInfo> returnValue = new DLFacadeReturn<DataFileInfo>();
            try
            {
                byte savedFileCounter;
                byte latestFileNumber;
                byte maxFileAmount;
                byte EMIStatus = 0;
                byte[] receiveArray = null;

                if (m_EMI.DataLogger_GetStatusInfo(m_handle, 4, 0,
                     out EMIStatus, out receiveArray))
                {
                    savedFileCounter = (byte)(receiveArray[0]);
                    latestFileNumber = (byte)(receiveArray[1]);
                    maxFileAmount = (byte)(receiveArray[2]);
                    returnValue.OperationSuccessful = true;
                    returnValue.ReturnValue = new DataFileInfo(savedFileCounter, latestFileNumber, maxFileAmount);
                }
                else
                    returnValue.OperationSuccessful = false;
                returnValue.EMIStatus = EMIStatus;
            }
            catch (Exception exc)
            {
                returnValue.OperationSuccessful = false;
                returnValue.Exception = exc;
            }
            return returnValue;
        }
        protected virtual DLFacadeReturn<long> Status_GetBufferTime()
        {
            DLFacadeReturn<long> returnValue = new DLFacadeReturn<long>();
            try
            {
                long time = 0;
                byte EMIStatus = 0;
                byte[] receiveArray = null;
                if (m_EMI.DataLogger_GetStatusInfo(m_handle, 5, 0,
                     out EMIStatus, out receiveArray))
                {
                    returnValue.OperationSuccessful = true;
                    returnValue.ReturnValue = time;
                    throw new NotImplementedException("Specification needed to parse time value!!");
                }
                else
                    returnValue.OperationSuccessful = false;
                returnValue.EMIStatus = EMIStatus;
            }
            catch (Exception exc)
            {
                returnValue.OperationSuccessful = false;
                returnValue.Exception = exc;
            }
            return returnValue;
        }
        #endregion
        #region protected
        #endregion
        #region private
        /// <summary>
        /// Splits a device path into directory, base name, extension and number, e.g.
        /// "/dl/logdata3.vbn" gives "/dl/", "logdata", ".vbn" and 3. Any failure is rethrown with
        /// the path added to the message, including a path without a file name or one with no
        /// characters in the number range.
        /// </summary>
        private void ParseFilePath(string completeFilePath, out string path, out string name, out string extension, out int number)
        {
            try
            {
                number = 0;
                // Slashes are turned into the directory separator so that Path parses the device's
                // forward-slash paths, then turned back.
                string filenameWithNumber = Path.GetFileNameWithoutExtension(completeFilePath.Replace('/', Path.DirectorySeparatorChar)).Replace(Path.DirectorySeparatorChar, '/');
                if (filenameWithNumber == String.Empty)
                {
                    throw new Exception("Path did not contain file name.");
                }

                string extensionTemp = Path.GetExtension(completeFilePath.Replace('/', Path.DirectorySeparatorChar)).Replace(Path.DirectorySeparatorChar, '/');
                string numberTemp = string.Empty;
                // Collects every character of the name that falls in the comparison range,
                // wherever it appears; the base name is then everything before the first
                // occurrence of that collected text.
                for (int i = 0; i < filenameWithNumber.Length; i++)
                {
                    if (filenameWithNumber[i] >= '0' && filenameWithNumber[i] <= ';')
                    {
                        numberTemp += filenameWithNumber[i];
                    }
                }
                if (numberTemp == String.Empty)
                {
                    throw new Exception("Failed to parse file number from file path.");
                }
                name = filenameWithNumber.Remove(filenameWithNumber.IndexOf(numberTemp));
                number = Convert.ToInt32(numberTemp);

                // The directory is what remains after removing both the numbered file name and the
                // extension from the full path.
                path = completeFilePath.Replace(filenameWithNumber, "").Replace(extensionTemp, "");
                extension = extensionTemp;
            }
            catch (Exception exc)
            {
                throw new Exception("Failed to parse file path " + completeFilePath + ". " + exc.Message);
            }
        }

        protected void LogDebugInfo(string info)
        {
        }

        #endregion
    }
}
