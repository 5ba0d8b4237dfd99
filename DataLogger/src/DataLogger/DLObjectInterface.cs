/*
 * Wraps the base DataLogger calls in an object-style facade that caches the device's current
 * settings and base interval, and can poll status on a BackgroundWorker. The settings cache
 * m_currentSettings is shared by the public settings methods, the polling loop and the completion
 * handler: it is filled by reading the device, refilled after a successful write, and cleared by
 * default settings, by SetCurrentSettings(null) and when polling ends. Callers receive DLSettings
 * objects rebuilt from the cached bytes, not the cached instance. Failures come back as
 * DLFacadeReturn objects, and polling reports them through Stopped.
 */
using System;
using System.ComponentModel;
using System.Threading;
namespace DataLogger
{
    public class DLObjectInterface : DataLogger
    {
        /// <summary>
        /// StatusAndSignalValuesReceived is raised on the polling worker's thread;
        /// CurrentSettingsUpdated is raised on whichever thread reads the settings, including the
        /// worker.
        /// </summary>
        public delegate void StatusAndSignalValuesReceivedEventHandler(StatusAndSignalValues ret);
        public delegate void CurrentSettingsUpdatedEventHandler(DLSettings ret);
        public delegate void StoppedEventHandler(DLFacadeReturn ret);
        public delegate void ErrorEventHandler(DLFacadeReturn ret);

        public event StoppedEventHandler Stopped;
        public event StatusAndSignalValuesReceivedEventHandler StatusAndSignalValuesReceived;
        public event CurrentSettingsUpdatedEventHandler CurrentSettingsUpdated;
        public event ErrorEventHandler ErrorOccured;

        /// <summary>
        /// Worker for the polling loop; a new instance is created each time StartStatusPolling runs
        /// while no earlier worker is busy.
        /// </summary>
        private BackgroundWorker m_bgWorker;

        /// <summary>
        /// (0, 0) marks the base interval as not yet read; DataLoggerBaseInterval replaces it on
        /// the first successful device query.
        /// </summary>
        private DataLogger.BaseInterval m_baseInterval = new DataLogger.BaseInterval(0, 0);

        /// <summary>
        /// Cached device settings; null means they must be read from the device again before use.
        /// </summary>
        private DLSettings m_currentSettings;

        public DLObjectInterface(byte number, PELDEBEX.EMI.ExternalMessageInterface2 EMI) : base(number, EMI)
        {
            // Field initializers run before this body, so m_defaultPollTimeMs is already 500 here
            // and the signal poll time starts at 500 ms.
            SignalDataUpdateTimeMs = m_defaultPollTimeMs;
        }

        /// <summary>
        /// Sleep between polls while UpdateSignalData is true; a value of 0 makes Thread.Sleep only
        /// yield the thread.
        /// </summary>
        public ushort SignalDataUpdateTimeMs { get; set; }

        public bool UpdateSignalData { get; set; }

        private ushort m_defaultPollTimeMs = 500;

        /// <summary>Returns the datalogger version</summary>
        public DataLogger.Version DataLoggerVersion
        {
            get
            {
                // Queries the device on every read; nothing is cached.
                DLFacadeReturn<Version> ret = GetVersion();
                if (ret.OperationSuccessful)
                {
                    return ret.ReturnValue;
                }
                // A failed query is not reported; the caller only sees default(Version).
                return default(Version);
            }
        }

        /// <summary>Returns the datalogger base interval.</summary>
        public DataLogger.BaseInterval DataLoggerBaseInterval
        {
            get
            {
                // Queries the device only while the cached value is still (0, 0); if the query
                // fails or the device reports (0, 0), the next read queries again.
                if (m_baseInterval.Interval == 0 && m_baseInterval.Multiple == 0)
                {
                    DLFacadeReturn<DataLogger.BaseInterval> ret = Status_GetBaseInterval();
                    if (ret.OperationSuccessful)
                    {
                        m_baseInterval = ret.ReturnValue;
                    }
                }
                return m_baseInterval;
            }
        }

        /// <summary> Sets the data logger to its default settings and clears the cached current settings.
        /// </summary> 
        //============================================================================
        public DLFacadeReturn SetDefaultSettings()
        {
            //Set the data logger settings to default settings.
            DLFacadeReturn ret = Settings_SetDefaultSettings();
            // A failed call returns at once and keeps the cache; a null result falls through,
            // clears the cache and is returned as null.
            if (ret != null && ret.OperationSuccessful == false)
            {
                return ret;
            }
            // The device now holds defaults, so the cached settings are stale and are reread by
            // the next GetCurrentSettings or poll cycle.
            m_currentSettings = null;
            return ret;
        }

        /// <summary> Returns a copy of the current settings, reading them from the data logger if needed.</summary> 
        //============================================================================
        public DLFacadeReturn<DLSettings> GetCurrentSettings()
        {
            // Only the first call after the cache was cleared talks to the device and raises
            // CurrentSettingsUpdated; later calls are served from the cache.
            if (m_currentSettings == null)
            {
                DLFacadeReturn<DLSettings> ret = Settings_GetCurrentSettings();
                if (ret.OperationSuccessful)
                {
                    m_currentSettings = ret.ReturnValue;
                    ReportCurrentSettingUpdate();
                }
                else
                {
                    return ret;
                }
            }

            DLFacadeReturn<DLSettings> temp = new DLFacadeReturn<DLSettings>();
            temp.OperationSuccessful = true;
            if (m_currentSettings != null)
            {
                // Rebuilding from bytes gives the caller its own DLSettings object, so changes to
                // it do not reach the cache.
                temp.ReturnValue = new DLSettings(m_currentSettings.GetAsBinary());
            }

            return temp;
        }

        /// <summary>
        /// Writes the given settings to the data logger, or clears the cached current settings when null.
        /// </summary>
        //============================================================================
        public DLFacadeReturn SetCurrentSettings(DLSettings value)
        {
            // Null only drops the cache, without touching the device or raising
            // CurrentSettingsUpdated, and reports success.
            if (value == null)
            {
                m_currentSettings = null;
            }
            else
            {
                //Set the data logger settings to custom value 
                DLFacadeReturn ret = Settings_SetCurrentSettings(value);
                // Write, then reset, then read back: the cache is filled from what the device
                // reports after the reset, not from value.
                if (ret.OperationSuccessful)
                {
                    //The data logger has been set to a custom setting so now we need to rest it.
                    ret = Settings_ResetSettings();
                    if (ret.OperationSuccessful == false)
                    {
                        // If the reset fails the device is returned to defaults; a failure there
                        // is returned first, otherwise the cache is cleared and the reset failure
                        // is returned.
                        DLFacadeReturn retDefault = Settings_SetDefaultSettings();
                        if (retDefault != null && retDefault.OperationSuccessful == false)
                        {
                            return retDefault;
                        }
                        m_currentSettings = null;
                        return ret;
                    }

                    DLFacadeReturn<DLSettings> retSettings = Settings_GetCurrentSettings();
                    if (retSettings.OperationSuccessful)
                    {
                        m_currentSettings = retSettings.ReturnValue;
                        ReportCurrentSettingUpdate();
                    }
                    else
                    {
                        // Write and reset succeeded, but the failed read-back is returned and the
                        // cache keeps its previous content.
                        return retSettings;
                    }
                }
                else
                {
                    return ret;
                }
            }

            return new DLFacadeReturn(true);
        }

        /// <summary>
        /// Opens the connection to the data logger.
        /// </summary>	
        //============================================================================
        public DLFacadeReturn OpenConnection()
        {
            return base.OpenConnection();
        }

        private void Datalogger_DoWork(object sender, DoWorkEventArgs e)
        {
            // StartStatusPolling passes this object as the worker argument, so di and this refer
            // to the same instance.
            DLObjectInterface di = e.Argument as DLObjectInterface;

            DLFacadeReturn ret = di.OpenConnection();
            if (ret.OperationSuccessful)
            {
                DLFacadeReturn<DLSettings> val;
                //The status information that is being recieved from the datalogger.
                DLFacadeReturn<StatusAndSignalValues> status;
                // Cancellation is checked once per cycle, so after StopStatusPolling the loop can
                // still finish a status query and a full sleep before it ends.
                while (!m_bgWorker.CancellationPending)
                {
                    // Settings are reread whenever the cache was cleared, for example by
                    // SetDefaultSettings while polling runs.
                    if (m_currentSettings == null)
                    {
                        val = Settings_GetCurrentSettings();
                        if (val.OperationSuccessful)
                        {
                            this.m_currentSettings = val.ReturnValue;
                            this.ReportCurrentSettingUpdate();

                        }
                        else
                        {
                            // Any failed query ends the loop and is stored as the worker result,
                            // which RunWorkerCompleted hands to Stopped.
                            e.Result = val;
                            break;
                        }
                    }
                    status = di.Status_GetStatusAndSignalValues();
                    if (status.OperationSuccessful == false)
                    {
                        e.Result = status;
                        break;
                    }
                    else
                    {
                        if (this.StatusAndSignalValuesReceived != null)
                        {
                            // Handlers run on the worker thread and hold up the polling loop until
                            // they return.
                            this.StatusAndSignalValuesReceived(status.ReturnValue);
                        }
                    }
                    //We need to check if the signal data should be polled.
                    if (this.UpdateSignalData)
                    {
                        //If the signal data is updated then the polling of the
                        //datalogger is done with the signal data poll time.
                        Thread.Sleep((int)this.SignalDataUpdateTimeMs);
                    }
                    else
                    {
                        //If the signal data isn't updated then the polling of the
                        //datalogger is done with the default poll time.
                        Thread.Sleep(this.m_defaultPollTimeMs);
                    }
                }
                // The connection is closed however the loop ended; a close failure is stored only
                // if no earlier failure was.
                DLFacadeReturn retDl = di.CloseConnection();
                if (retDl.OperationSuccessful == false && e.Result == null)
                {
                    e.Result = retDl;
                }
            }
            else
            {
                // If the connection never opened, nothing is closed and the open failure becomes
                // the result.
                e.Result = ret;
            }
        }

        /// <summary>
        /// Closes the connection to the data logger.
        /// </summary>
        //============================================================================
        public DLFacadeReturn CloseConnection()
        {
            return base.CloseConnection();
        }
        //============================================================================
        public DLFacadeReturn StartLogger()
        {
            return Control_StartDataLogger();
        }

        /// <summary>
        /// Starts polling the status and signal values of the data logger in the background.
        /// </summary>
        public void StartStatusPolling()
        {
            // A busy worker makes this call do nothing, so two polling loops never run at once; a
            // finished worker is discarded and replaced.
            if (m_bgWorker != null)
            {
                if (this.m_bgWorker.IsBusy)
                {
                    return;
                }
                else
                {
                    m_bgWorker = null;
                }
            }

            m_bgWorker = new BackgroundWorker();
            m_bgWorker.WorkerSupportsCancellation = true;
            m_bgWorker.DoWork += new DoWorkEventHandler(this.Datalogger_DoWork);
            m_bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.Datalogger_RunWorkerCompleted);
            // Returns at once; opening, the poll loop and closing run on a thread-pool thread.
            m_bgWorker.RunWorkerAsync(this);
        }
        //============================================================================
        //============================================================================
        public void StopStatusPolling()
        {
            if (m_bgWorker != null)
            {
                // Only requests cancellation; the loop stops at its next check and Stopped follows
                // later from RunWorkerCompleted.
                m_bgWorker.CancelAsync();
            }
        }
        public DLFacadeReturn StopLogger()
        {
            return Control_StopDataLogger();
        }
        //============================================================================
        public DLFacadeReturn<DLSettings> Settings_GetSettingsFile(string path)
        {
            // Turns the base call's raw bytes into DLSettings; GetSettings carries any failure
            // status over.
            return GetSettings(base.Settings_GetSettingsFile(path));
        }
        //============================================================================
        public DLFacadeReturn<DLSettings> Settings_GetUserSettings()
        {
            return GetSettings(base.Settings_GetUserSettings());
        }
        //============================================================================
        public DLFacadeReturn Settings_SetUserSettings(DLSettings settings)
        {
            DLFacadeReturn ret = new DLFacadeReturn();
            try
            {
                // Exceptions from serializing the settings, including a null settings argument,
                // become a failed result instead of propagating.
                return base.Settings_SetUserSettings(settings.GetAsBinary());
            }
            catch (System.Exception exc)
            {
                ret.Exception = exc;
                ret.OperationSuccessful = false;
            }
            return ret;
        }

        //============================================================================
        void Datalogger_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (Stopped != null)
            {
                // An exception thrown in the DoWork handler arrives as e.Error and is wrapped; a
                // loop ended by cancellation leaves no result, so Stopped receives null.
                if (e.Error != null)
                {
                    DLFacadeReturn err = new DLFacadeReturn();
                    err.Exception = e.Error;
                    err.OperationSuccessful = false;
                    Stopped(err);
                }
                else if (e.Result != null)
                {
                    Stopped(e.Result as DLFacadeReturn);
                }
                else
                {
                    Stopped(null);
                }
            }

            // Runs even with no Stopped subscriber; clearing the cache makes the next poll or
            // GetCurrentSettings reread settings from the device.
            this.SetCurrentSettings(null);
        }
        //============================================================================
        public DLFacadeReturn <DLSession> Log_GetDataLoggerSession(string path)
        {
            // A session needs three files fetched in order, the log, then settings and metadata;
            // the first failure is copied into the result and later files are not fetched.
            DLFacadeReturn<DLSession> ret = new DLFacadeReturn<DLSession>();
            ret.OperationSuccessful = true;
            try
            {
                //Get the log file.
                DLFacadeReturn<byte[]> logFile = Log_GetLogFile(path);
                // The settings path below is the lowercased log path with LogFileName replaced by
                // SettingsFileName and LogFileExtension by SettingsFileExtension; Replace is
                // case-sensitive, so only text matching the lowercased path changes.
                if (logFile.OperationSuccessful == false)
                {
                    ret.CopyStatus(logFile);
                    return ret;
                }

                //Get the settings that were used in the given logfile.
                DLFacadeReturn<byte[]> settings = base.Settings_GetSettingsFile(path.ToLower().Replace(this.LogFileName, this.SettingsFileName)
                    .Replace(this.LogFileExtension, this.SettingsFileExtension));
                if (settings.OperationSuccessful == false)
                {
                    ret.CopyStatus(settings);
                    return ret;
                }

                //Get the meta data that belongs to the log file.
                DLFacadeReturn<byte[]> metaData = base.Settings_GetSettingsFile(path.ToLower().Replace(this.LogFileName, this.MetadataFileName)
                    .Replace(this.LogFileExtension, this.SettingsFileExtension));
                // The metadata path uses MetadataFileName but the settings extension, and is read
                // through the same settings-file call.
                if (metaData.OperationSuccessful == false)
                {
                    ret.CopyStatus(metaData);
                    return ret;
                }

                //We try to create a data logger session from the files.
                ret.ReturnValue = new DLSession(new FileHandler.VBNFile(0, logFile.ReturnValue), new DLSettings(settings.ReturnValue),
                                                new DLMetadata(metaData.ReturnValue));                
            }
            catch (Exception exc)
            {
                // Parse errors from VBNFile, DLSettings or DLMetadata, including DLMetadata's
                // ArgumentException, land here as a failed result.
                ret.Exception = exc;
                ret.OperationSuccessful = false;
            }
            return ret;
        }

        /// <summary>
        /// Same path derivation as for the session's metadata, but only the metadata file is
        /// fetched and parsed.
        /// </summary>
        public DLFacadeReturn<DLMetadata> Log_GetDataLoggerMetadata(string path)
        {
            DLFacadeReturn<DLMetadata> ret = new DLFacadeReturn<DLMetadata>();
            ret.OperationSuccessful = true;
            try
            {
                //Get the meta data that belongs to the log file.
                DLFacadeReturn<byte[]> metaData = base.Settings_GetSettingsFile(path.ToLower().Replace(this.LogFileName, this.MetadataFileName)
                    .Replace(this.LogFileExtension, this.SettingsFileExtension));
                if (metaData.OperationSuccessful == false)
                {
                    ret.CopyStatus(metaData);
                    return ret;
                }
                //We try to create a metadata object from the metadata.
                ret.ReturnValue = new DLMetadata(metaData.ReturnValue);
            }
            catch (Exception exc)
            {
                ret.Exception = exc;
                ret.OperationSuccessful = false;
            }
            return ret;
        }
        #region Implementation
        /// <summary>
        /// Returns the current settings.
        /// </summary>
        private DLFacadeReturn<DLSettings> Settings_GetCurrentSettings()
        {
            // Reads the device every time, bypassing the cache; callers store the result
            // themselves.
            return GetSettings(base.Settings_GetCurrentSettings());
        }

        private void ReportCurrentSettingUpdate()
        {
            if (this.CurrentSettingsUpdated != null)
            {
                if (this.m_currentSettings == null)
                {
                    this.CurrentSettingsUpdated(null);
                }
                else
                {
                    // Each call gets a fresh DLSettings rebuilt from the cached bytes.
                    this.CurrentSettingsUpdated(new DLSettings(this.m_currentSettings.GetAsBinary()));
                }
            }
        }

        private void ReportError(DLFacadeReturn error)
        {
            if (this.ErrorOccured != null)
            {
                this.ErrorOccured(error);
            }
        }
        //============================================================================
        private DLFacadeReturn Settings_SetCurrentSettings(DLSettings settings)
        {
            DLFacadeReturn ret = new DLFacadeReturn();
            try
            {
                // Serialization exceptions become a failed result, which SetCurrentSettings
                // returns as is.
                return base.Settings_SetCurrentSettings(settings.GetAsBinary());
            }
            catch (System.Exception exc)
            {
                ret.Exception = exc;
                ret.OperationSuccessful = false;
            }
            return ret;
        }
        #endregion

        //============================================================================
        //============================================================================
        DLFacadeReturn<DLSettings> GetSettings(DLFacadeReturn<byte[]> settingsBinary)
        {
            DLFacadeReturn<DLSettings> ret = new DLFacadeReturn<DLSettings>();
            try
            {
                // A failed byte read has its status copied over and ReturnValue stays null; bytes
                // that do not parse as DLSettings give a failure carrying the exception.
                if (settingsBinary.OperationSuccessful)
                {
                    DLSettings settings = new DLSettings(settingsBinary.ReturnValue);
                    ret.ReturnValue = settings;
                    ret.OperationSuccessful = true;
                }
                else
                {
                    ret.CopyStatus(settingsBinary);
                }
            }
            catch (System.Exception exc)
            {
                ret.Exception = exc;
                ret.OperationSuccessful = false;
            }
            return ret;
        }
        //============================================================================	
    }
}
