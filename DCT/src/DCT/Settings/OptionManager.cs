/*
 * Loads and saves user options as XML and keeps the current Options instance behind a lock.
 * LoadOptions reads the file into a temporary object. If that object was saved by an older
 * assembly version, it is upgraded through ApplyUpdates, and only on success does it replace the
 * current options. Failures are logged to EventStorage and reported as false, leaving the previous
 * options in place. VersionOptions stores the assembly version string that drives this upgrade
 * comparison.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using RendaNia;
using RendaNia.EventReporting;

namespace DCT.Settings
{
    class OptionManager
    {
        private Options m_options;

        public OptionManager()
        {
            // The starting options carry the running assembly's version, which LoadOptions uses as
            // the upgrade baseline.
            m_options = new Options(false);
        }

        public bool LoadOptions(string filePath)
        {
            Options tempOptions;

            try
            {
                // A missing file returns false without logging and keeps the current options.
                if (File.Exists(filePath) == false)
                    return false;

                XmlSerializer serializer = new XmlSerializer(typeof(Options));
                TextReader reader = new StreamReader(filePath);
                tempOptions = (Options)serializer.Deserialize(reader);
                reader.Close();

                // Check if there are new options to be applied on this version
                Version loadedSettingsVersion = new Version(tempOptions.VersionOptions.Version);
                Version currentVersion = new Version(this.m_options.VersionOptions.Version);
                if (loadedSettingsVersion.CompareTo(currentVersion) < 0)
                    tempOptions.ApplyUpdates();
            }
            catch (Exception oLoadEx)
            {
                EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("OPT2") + EventDefinitionManager.FormatException(oLoadEx.Message), DCTEvent.EventType.SessionDebug));
                return false;
            }

            // The swap happens only after deserialization and upgrade both succeed, so readers
            // never see a half-built object.
            lock (m_options)
            {
                m_options = tempOptions;
            }

            return true;
        }

        public bool SaveOptions(string filePath)
        {
            lock (m_options)
            {
                try
                {
                    // Create options directory if it does not exist
                    string directoryPath = filePath.Substring(0, filePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
                    // A path with no directory separator makes LastIndexOf return -1, so Substring
                    // throws and the save reports false.
                    if (!Directory.Exists(directoryPath))
                    {
                        DirectoryInfo info = Directory.CreateDirectory(directoryPath);
                    }

                    XmlSerializer serializer = new XmlSerializer(typeof(Options));
                    // StreamWriter overwrites any existing file at this path.
                    TextWriter writer = new StreamWriter(filePath);
                    serializer.Serialize(writer, m_options);
                    writer.Close();
                }
                catch (Exception oSaveEx)
                {
                    EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("OPT3") + EventDefinitionManager.FormatException(oSaveEx.Message), DCTEvent.EventType.SessionDebug));
                    return false;
                }
            }

            return true;
        }

        public Options Options
        {
            get
            {
                // Returns the shared live instance, so changes callers make to it are what
                // SaveOptions writes.
                lock (m_options)
                {
                    return m_options;
                }
            }
        }
    }

    /// <summary>
    /// Serialized under the root element name "UserOptions".
    /// </summary>
    [Serializable]
    [XmlRoot("UserOptions")]
    public class Options
    {
        public VersionOptions VersionOptions = new VersionOptions();
        public ParameterValueOptions ParameterAndValueOptions = new ParameterValueOptions();
        public MonitoringOptions MonitorOptions = new MonitoringOptions();
        public DataLoggerOptions DataLoggerOptions = new DataLoggerOptions();
        public ApplicationOptions AppOptions = new ApplicationOptions();
        public CommunicationOptions CommOptions = new CommunicationOptions();
        public FaultDiagnosticOptions FaultOptions = new FaultDiagnosticOptions();
        public DebugOptions DebugOptions = new DebugOptions();

        /// <summary>
        /// XmlSerializer needs this constructor. The field initializers give every group an object,
        /// so groups missing from an older file keep those initial objects.
        /// </summary>
        public Options()
        { }

        public Options(bool initDefaults)
        {
            this.VersionOptions = new VersionOptions(initDefaults);
            this.ParameterAndValueOptions = new ParameterValueOptions(initDefaults);
            this.MonitorOptions = new MonitoringOptions(initDefaults);
            this.DataLoggerOptions = new DataLoggerOptions(initDefaults);
            this.AppOptions = new ApplicationOptions(initDefaults);
            this.CommOptions = new CommunicationOptions(initDefaults);
            this.FaultOptions = new FaultDiagnosticOptions(initDefaults);
            this.DebugOptions = new DebugOptions(initDefaults);
        }

        /// <summary>
        /// This function is called when an old version of settings are loaded. This way new options may be added on the structure when needed.
        /// It must be guaranteed that all new options added are backwards compatible.
        /// </summary>
        public void ApplyUpdates()
        {
            // Appends the ASSIGNED_VALUE column only when no existing column has that name, so
            // repeated upgrades don't add duplicates.
            bool found = false;
            foreach (ColumnOption eachOption in this.ParameterAndValueOptions.TableColumns)
            {
                if (eachOption.Name == RendaNia.ColumnName.ASSIGNED_VALUE)
                    found = true;
            }
            if (!found)
                this.ParameterAndValueOptions.TableColumns.Add(new ColumnOption(false, false, 50, RendaNia.ColumnName.ASSIGNED_VALUE, DCTSettingsForm.ParamOnlineValue) { UIName = "Assigned Value" });


            // Stamps the current version so the next load of the saved file skips these updates.
            this.VersionOptions = new VersionOptions(false);
        }
    }

    /// <summary>
    /// Contains the configured version of the option files.
    /// Whenever this version is detected to be less than the current version, apply the corresponding update functions on this options 
    /// </summary>
    [Serializable]
    public class VersionOptions
    {
        public VersionOptions()
        {
        }

        public VersionOptions(bool initDefaults)
        {
            Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Stored as a string for XML and parsed into System.Version when loading.
        /// </summary>
        public string Version
        {
            get;
            set;
        }
    }
}
