using System;
using System.Xml.Serialization;

namespace SUT.Settings
{
    /// <summary>
    /// SUT's settings as saved by SettingsManager (XML).
    /// </summary>
    [Serializable]
    public class Options
    {
        public Options()
            : this(false)
        {
        }

        /// <summary>
        /// Default settings, with debug output on or off.
        /// </summary>
        public Options(bool debug)
        {
            DebugOptions = new DebugOptions();
            DebugOptions.Enabled = debug;
            HMIOptions = new HMIOptions();
            GeneralOptions = new GeneralOptions();
        }

        public DebugOptions DebugOptions { get; set; }
        public HMIOptions HMIOptions { get; set; }
        public GeneralOptions GeneralOptions { get; set; }
    }

    [Serializable]
    public class DebugOptions
    {
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Values handed to the programming run; 0 keeps the project's own value.
    /// </summary>
    [Serializable]
    public class HMIOptions
    {
        public uint Setting1 { get; set; }
        public uint Setting2 { get; set; }
        public uint Setting3 { get; set; }
    }

    [Serializable]
    public class GeneralOptions
    {
        public bool AutoCheckForUpdates { get; set; }
        public bool ShowCheckForUpdates { get; set; } = true;
        public bool UpdaterDebug { get; set; }
        public bool ShowReviewPage { get; set; } = true;
        public bool AutoScan { get; set; }
        public bool AutoClose { get; set; }

        [XmlIgnore]
        public System.Windows.Visibility CheckForUpdatesVisibility
        {
            get { return ShowCheckForUpdates ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }
        }
    }
}
