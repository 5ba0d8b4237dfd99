using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Utils.Core.GUI.Trending;
using System.IO;
using System.Xml.Serialization;

namespace DCT.Settings
{
    /// <summary>
    ///  contains all options for the multimonitor trending module
    /// </summary>
    [Serializable()]
    public class MonitoringOptions
    {
        /// <summary>
        /// The int field is what gets serialized through StopCriteriaOption. It defaults to
        /// RecordPredefinedTime even when the parameterless constructor is used for XML
        /// deserialization.
        /// </summary>
        private int m_stopCriteria = Convert.ToInt32(StopCriteria.RecordPredefinedTime);

        /// <summary>
        /// The numeric values are persisted as ints in the settings XML, so reordering or
        /// renumbering these members changes the meaning of stored files.
        /// </summary>
        public enum StopCriteria { Automatically = 0, RecordPredefinedTime = 1, UseMaxSize = 2 };

        /// <summary>
        /// true if the symbolic names of the grid signals should be printed
        /// </summary>
        public bool ShowSymbolsInPrint { get; set; }

        /// <summary>
        /// true if a warning should be shown if the sampling rate is too small and the data might be incorrect
        /// </summary>
        public bool ShowWarningIfSmallSamplingInterval { get; set; }

        /// <summary>
        /// true if a warning should be shown if too many signals are selected p.e. to record
        /// </summary>
        public bool ShowWarningIfTooManySignals { get; set; }

        /// <summary>
        /// true = the signal properties window will be shown automatically when a signal is added
        /// </summary>
        public bool EnableSignalPropertiesWindow { get; set; }

        /// <summary>
        /// true if the sample rate shown in the "Sample" column of the signal table should correspond to the one of the signal in the drive,
        /// in case different i.e. trace signals with different sample rates are recorded
        /// </summary>
        public bool ShowActualSampleRate { get; set; }

        /// <summary>
        /// The default sample rate is the rate that should be set when new signals are added to the recorder table.  "null" if the default sample rate is equal to the drive's.
        /// </summary>
        public ushort? DefaultSampleRateMs { get; set; }

        /// <summary>
        /// true if the measurement points, as opposed to the non-interpolated piecewise-linear points, are shown in the graphs of the multimonitor trending
        /// </summary>
        public bool ShowMeasurementPoints { get; set; }

        /// <summary>
        /// The option from the stop criteria
        /// </summary>
        public int StopSelection { get; set; }

        /// <summary>
        /// The required free space on the disk in Mb.  The trending will be stopped if less space than this remains on the hard drive on which the trending is being saved.
        /// </summary>
        public double FreeSpaceLeftMb { get; set; }

        /// <summary>
        /// The amount of space in Mb to which the trending file can grow.  The trending will be stopped if it exceeds this value.
        /// </summary>
        public double FileMaxSizeMb { get; set; }

        /// <summary>
        /// The time at which the trending collection should stop
        /// </summary>
        public string StopTime { get; set; }

        /// <summary>
        /// The place where the trending data is saved to
        /// </summary>
        public string RecordingFilePath { get; set; } 
        
        /// <summary>
        /// the default prefix for snapshot files
        /// </summary>
        public string SnapName { get; set; }

        /// <summary>
        /// the place where the trending data is saved to
        /// </summary>
        public string SnapFilePath { get; set; }

        /// <summary>
        /// True if the vertical ruler position type should be absolute in the multimonitor trending, false if it should be relative
        /// </summary>
        public bool VerticalRulerPositionTypeIsAbsolute { get; set; }
        
        /// <summary>
        /// the selected visible columns position and stuff
        /// </summary>
        [XmlArray("MonitorTrendSignalTableColumns")]
        public List<MonitorTrendSignalTableColumn> MonitorTrendSignalTableColumns { get; set; }

        /// <summary>
        /// The XmlEnum names fix the text written to XML, so renaming a member in code keeps old
        /// files readable only while the Name attribute stays unchanged.
        /// </summary>
        public enum TrendSignalTableColumn
        {
            [XmlEnum(Name = "ColumnVisible")]
            ColumnVisible,
            [XmlEnum(Name = "ColumnColor")]
            ColumnColor,
            [XmlEnum(Name = "ColumnType")]
            ColumnType,
            [XmlEnum(Name = "ColumnId")]
            ColumnId,
            [XmlEnum(Name = "ColumnName")]
            ColumnName,
            [XmlEnum(Name = "ColumnActual")]
            ColumnActual,
            [XmlEnum(Name = "ColumnUnit")]
            ColumnUnit,
            [XmlEnum(Name = "ColumnMin")]
            ColumnMin,
            [XmlEnum(Name = "ColumnMax")]
            ColumnMax,
            [XmlEnum(Name = "ColumnAutoscale")]
            ColumnAutoscale,
            [XmlEnum(Name = "ColumnLeftRuler")]
            ColumnLeftRuler,
            [XmlEnum(Name = "ColumnRightRuler")]
            ColumnRightRuler,
            [XmlEnum(Name = "ColumnRulerDeltaX")]
            ColumnRulerDeltaX,
            [XmlEnum(Name = "ColumnTopRuler")]
            ColumnTopRuler,
            [XmlEnum(Name = "ColumnBottomRuler")]
            ColumnBottomRuler,
            [XmlEnum(Name = "ColumnRulerDeltaY")]
            ColumnRulerDeltaY,
            [XmlEnum(Name = "Unknown")]
            Unknown
        };

        [Serializable()]
        public class MonitorTrendSignalTableColumn
        {
            public MonitorTrendSignalTableColumn()
            {

            }

            public MonitorTrendSignalTableColumn(TrendSignalTableColumn column, bool visible)
            {
                Visible = visible;
                Column = column;               
            }

            public bool Visible { get; set; }

            public TrendSignalTableColumn Column { get; set; }
        }

        /// <summary>
        /// Stored as an int through SnapShotFormat (PNG = 0, DMD = 1). Adding members requires
        /// widening the range check in the setter.
        /// </summary>
        public enum SnapShotFormats { PNG, DMD };

		/// <summary>
		/// SnapShotFormat as enum value ( Obsoltete see SnapShotFromat wich is used for serialization)
		/// </summary>
		[XmlIgnore]
        public SnapShotFormats SnapShotFormatOption
        {
            get { return (SnapShotFormats)m_SnapShotFormat; }
        }

		/// <summary>
		/// returns the SnapShotFormat (Only for serialization compatibility, use SnapShotFormatOption instead)
		/// </summary>
        public int SnapShotFormat
        {
            get { return m_SnapShotFormat; }
            set
            {
                // Out-of-range values such as 2 or -1 are silently dropped, so
                // SnapShotFormatOption never casts to an undefined enum member.
                if (value >= Convert.ToInt32(SnapShotFormats.PNG))
                    if (value <= Convert.ToInt32(SnapShotFormats.DMD))
                        m_SnapShotFormat = value;
            }
        }

        /// <summary>
        /// The StopOption as enum (Obsoltete see StopCriteriaOption wich is used for serialization)
        /// </summary>
        [XmlIgnore]
        public StopCriteria StopOption
        {
            get { return (StopCriteria)m_stopCriteria; }
        }

		/// <summary>
		/// StopCriteria for data trending  (Only for serialization compatibility, use StopOption instead)
		/// </summary>
		public int StopCriteriaOption
		{
			get { return m_stopCriteria; }
			set
			{
				// Only 0..2 are accepted. Anything else read from XML leaves the
				// RecordPredefinedTime default in place.
				if (value >= Convert.ToInt32(StopCriteria.Automatically))
					if (value <= Convert.ToInt32(StopCriteria.UseMaxSize))
						m_stopCriteria = value;
			}
		}

		/// <summary>
		/// The drawing style as enum Value  (Obsoltete see DrawingStyle wich is used for serialization)
		/// </summary>
        [XmlIgnore]
        public DrawingStyle DrawStyle
        {
            get { return (DrawingStyle)m_drawingStyle; }
        }

		/// <summary>
		/// The drawing style, mappend to MultimonitorSettings (Options)
		/// </summary>
		[XmlIgnore]
		public SignalDrawMode MultiMonitorDrawMode
		{
			get
			{
				// CenteredSteps has no counterpart in SignalDrawMode and is drawn as plain Steps.
				// The default branch is unreachable while the setter enforces the 0..3 range.
				switch ((DrawingStyle)m_drawingStyle)
				{
					case DrawingStyle.Automatic:
						return SignalDrawMode.Automatic;
					case DrawingStyle.Linear:
						return SignalDrawMode.Linear;
					case DrawingStyle.Steps:
					case DrawingStyle.CenteredSteps:
						return SignalDrawMode.Steps;
					default:
						return SignalDrawMode.Linear;
				}
			}
		}

		/// <summary>
		/// The signal draw style, mappend to MultimonitorSettings (Options)
		/// </summary>
		[XmlIgnore]
		public SignalDrawStyle MultiMonitorDrawStyle
		{
			get
			{
				if (ShowMeasurementPoints)
				{
					return SignalDrawStyle.MeasurementPoints;
				}
				return SignalDrawStyle.None;
			}
		}

		/// <summary>
		/// Stored DrawingStyle value (only for serialization)
		/// </summary>
		public enum DrawingStyle { Linear, Steps, CenteredSteps, Automatic };
        
		/// <summary>
		/// DrawingStyle (only for serialization compatibility, use DrawStyleOption instead)
		/// </summary>
		public int DrawingStyleOption
		{
			get { return m_drawingStyle; }
			set
			{
				// Accepts only 0..3 (Linear..Automatic). Other values keep the previous style,
				// which starts out as Automatic.
				if (value >= Convert.ToInt32(DrawingStyle.Linear))
					if (value <= Convert.ToInt32(DrawingStyle.Automatic))
						m_drawingStyle = value;
			}
		}
		private int m_drawingStyle = Convert.ToInt32(DrawingStyle.Automatic);
		
		/// <summary>
		/// true -> time of Chart will start with 0
		/// false -> time will be real drive time
		/// </summary>
		public bool TimeFromZero { get; set; }

        private int m_SnapShotFormat = Convert.ToInt32(SnapShotFormats.PNG);

        public MonitoringOptions()
        {}
        
        /// <summary>
        /// The flag is not read. Any call to this overload applies the defaults, while the
        /// parameterless overload is for the XmlSerializer and keeps only the field initialisers.
        /// </summary>
        public MonitoringOptions(bool initDefaults)
        {
            m_stopCriteria = Convert.ToInt32(StopCriteria.RecordPredefinedTime);
            m_drawingStyle = Convert.ToInt32(DrawingStyle.Automatic);
            m_SnapShotFormat = Convert.ToInt32(SnapShotFormats.PNG);
            _colorBackGround = Colors.White;
            _colorGridLines = Colors.Gray;
            _colorSeparators = Colors.DarkGray;

            FreeSpaceLeftMb = 0;
            FileMaxSizeMb = 100;
            // The stop time is stored as a culture-formatted long time string, one hour after
            // creation (for example 14:30:00 gives 15:30:00). Parsing it under a different culture
            // may fail.
            StopTime = System.DateTime.Now.AddHours(1).ToLongTimeString();

            RecordingFilePath = System.IO.Path.GetTempPath();
            SnapName = "Trend-data";
            SnapFilePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            // Goes through the range-checked setter. The value equals the one assigned directly on
            // line 294.
            StopCriteriaOption = Convert.ToInt32(StopCriteria.RecordPredefinedTime);

            ShowSymbolsInPrint = true;
            EnableSignalPropertiesWindow = true;

            ShowWarningIfTooManySignals = true;
            ShowWarningIfSmallSamplingInterval = true;
            
            // Starts empty. Column entries are added elsewhere, and an empty list is what gets
            // saved if none are added.
            MonitorTrendSignalTableColumns = new List<MonitorTrendSignalTableColumn>();
            VerticalRulerPositionTypeIsAbsolute = true;
        }

        private Color _colorBackGround = Colors.White;

        /// <summary>
        /// color of the multimonitor background
        /// </summary>
        public System.Windows.Media.Color ColorBackGround
        {
            get { return _colorBackGround; }
            set { _colorBackGround = value; }
        }
      
        private Color _colorGridLines = Colors.Gray;

        /// <summary>
        /// color of the multimonitor grid lines
        /// </summary>
        public System.Windows.Media.Color ColorGridLines
        {
            get { return _colorGridLines; }
            set { _colorGridLines = value; }
        }

        private Color _colorSeparators = Colors.DarkGray;

        /// <summary>
        /// color of the multimonitor separators
        /// </summary>
        public System.Windows.Media.Color ColorSeparators
        {
            get { return _colorSeparators; }
            set { _colorSeparators = value; }
        }
    }
    
    /// <summary>
    ///  contains the relevant options for the data logger
    /// </summary>
    [Serializable()]
    public class DataLoggerOptions
    {
        private double _gridSignalTableHeight;

        /// <summary>
        /// the grid signal table height for the recorder at last screen height (im percent)
        /// </summary>
        public double GridSignalTableHeight
        {
            get
            {
                // NaN, or any stored height of 4 percent or less, reads back as 30 percent, so a
                // collapsed or uninitialised table is restored to a usable size. The raw value is
                // still what gets stored.
                if (Double.IsNaN(_gridSignalTableHeight) || _gridSignalTableHeight <= 4.0)
                    return 30.0;

                return _gridSignalTableHeight;
            }
            set { _gridSignalTableHeight = value; }
        }


        /// <summary>
        /// The parameterless constructor used by deserialization gives 100 ms, while the defaults
        /// constructor sets 200 ms. The two paths differ for missing XML elements.
        /// </summary>
        private ushort _sampleRateMs = 100;

        /// <summary>
        /// the default saple rate in ms for the data logger
        /// </summary>
        public ushort SampleRateMs
        {
            get { return _sampleRateMs; }
            set { _sampleRateMs = value; }
        }

        private Color _colorBackGround = Colors.White;

        /// <summary>
        /// color of the data logger background
        /// </summary>
        public System.Windows.Media.Color ColorBackGround
        {
            get { return _colorBackGround; }
            set { _colorBackGround = value; }
        }

        private Color _colorGridLines = Colors.Gray;

        /// <summary>
        /// color of the data logger grid lines
        /// </summary>
        public System.Windows.Media.Color ColorGridLines
        {
            get { return _colorGridLines; }
            set { _colorGridLines = value; }
        }

        private Color _colorSeparators = Colors.DarkGray;

        /// <summary>
        /// color of the data logger separators
        /// </summary>
        public System.Windows.Media.Color ColorSeparators
        {
            get { return _colorSeparators; }
            set { _colorSeparators = value; }
        }

        public DataLoggerOptions()
        {}

        public DataLoggerOptions(bool initDefaults)
        {
            _sampleRateMs = 200;
            _colorBackGround = Colors.White;
            _colorGridLines = Colors.Gray;
            _colorSeparators = Colors.DarkGray;
        }
    }

    /// <summary>
    /// contains the application options
    /// </summary>
    [Serializable()]
    public class ApplicationOptions
	{

        /// <summary>
        /// language mode of the tool, used for serialization ( ObsolteteUseAppLanguageWithDrive is for public access)
        /// </summary>
		public bool UseAppLanguageWithDrive
		{
			// There is no backing field. The value lives in the shared DeviceTextManager, so
			// deserializing this object writes into it, and every instance reads the same value.
			get { return GalbeVan.DeviceTexts.DeviceTextManager.UseAppLanguageWithDrive; }
			set { GalbeVan.DeviceTexts.DeviceTextManager.UseAppLanguageWithDrive = value; }
		}

		public bool OnlineOfflineSwitching { get; set; }
        public bool ApplicationChange { get; set; }
        public bool UploadParamAuto { get; set; }
        public bool ConfirmAutoUpload { get; set; }
        public bool PromptNotSupportedParams { get; set; }
        public bool DecidesCompatibleDB { get; set; }
        public bool StartAutoGen { get; set; }
        public bool StoreUserLogin { get; set; }
        public bool PrintAll { get; set; }
        public bool AutomaticHelp { get; set; }

        public string Language { get; set; }

        public string BrandFileCreationDate { get; set; }

		public Visibility CheckForUpdatesVisibility { get; set; }

        public bool AutomaticUpdateCheck { get; set; }

		public bool IgnoreBrand { get; set; }	

        public ApplicationOptions()
        {}
        
        /// <summary>
        /// Only these four members get non-default values. Every other bool stays false and
        /// BrandFileCreationDate stays null.
        /// </summary>
        public ApplicationOptions(bool initDefaults)
        {
            PrintAll = true;
            Language = "en-US";
            CheckForUpdatesVisibility = Visibility.Hidden;
            AutomaticUpdateCheck = true;
        }
    }

    /// <summary>
    ///  contains the communication options
    /// </summary>
    [Serializable()]
    public class CommunicationOptions
	{
		/// <summary>
		/// HMI server default port
		/// </summary>
		public readonly string DefaultHMITCPPort = "5503";

        /// <summary>
        /// HMIOptions is nested but serialized as a public field of CommunicationOptions. Its field
        /// initialisers (600 ms ACK timeout, 2 retries, 0 ms send delay) are the effective
        /// defaults.
        /// </summary>
        [Serializable]
		/// <summary>
        /// contains the HMI options
        /// </summary>
		public class HMIOptions
		{
			private uint _messageSendDelayMs;

			/// <summary>
			/// Message send delay in ms
			/// </summary>
			public uint MessageSendDelayMs
			{
				get { return _messageSendDelayMs; }
				set { _messageSendDelayMs = value; }
			}

			private uint _ackTimeoutMs = 600;
			
			/// <summary>
			/// ACK Message Timeout in ms
			/// </summary>
			public uint AckTimeoutMs
			{
				get { return _ackTimeoutMs; }
				set { _ackTimeoutMs = value; }
			}

			private byte _retries = 2;
			/// <summary>
			/// Retries
			/// </summary>
			public byte Retries
			{
				get { return _retries; }
				set { _retries = value; }
			}
		}

		/// <summary>
		/// HMI options for communication changed through options
		/// </summary>
		public HMIOptions HMIoptions = new HMIOptions();
		
		/// <summary>
		/// a baud rate change
		/// </summary>
		public int BaudRate { get; set; }

        /// <summary>
        /// the selected drive type form enumeration USerSettings.WWSerialConnectionDriveType
        /// </summary>
        public int DriveType { get; set; }

		/// <summary>
		/// Com port (COM Drives only)
		/// </summary>
		public string ComPort { get; set; }
        
		/// <summary>
		/// Media used (Onlyu used on C/D Drives)
		/// </summary>
		public string Media { get; set; }

		/// <summary>
		/// IP adress of TRC ( Only used on TRC Drives )
		/// </summary>
		public string IP { get; set; }

		/// <summary>
		/// Port ( only used on TRC Drives )
		/// </summary>
		public string Port { get; set; }

		/// <summary>
		/// True if the scan should find automatically connected Drives (default = true)
		/// </summary>
		public bool AutoScanOn { get; set; }
        
		/// <summary>
		/// True if the HMI server should be used for connectin TRC drives
		/// </summary>
		public bool UseHMIServer { get; set; }

		/// <summary>
        /// list of ethernet connections
        /// </summary>
        public List<CommunicationSettingsEthernetConnection> EthernetConnections { get; set; }
		
		/// <summary>
		/// Used by the XmlSerializer. EthernetConnections stays null unless the XML provides it, so
		/// readers must handle null.
		/// </summary>
		public CommunicationOptions()
        { 
        }

		/// <summary>
		/// intialize communication options with standard values
		/// </summary>
		/// <param name="initDefault">true = initialize with standard values</param>
        public CommunicationOptions(bool initDefault)
        {
            // A readonly field can be reassigned inside a constructor. This repeats the
            // initialiser value so that Port can be seeded from it on line 603.
            DefaultHMITCPPort = "5503";
            HMIoptions = new HMIOptions();       //Initialize
            EthernetConnections = new List<CommunicationSettingsEthernetConnection>();

            // The drive type and baud rate are stored as the int values of the USettings enums, so
            // those enums must keep their numeric values for saved settings to stay valid.
            DriveType = Convert.ToInt32(USettings.WWSerialConnectionDriveType.C_D);
            BaudRate = Convert.ToInt32(USettings.WWBaudRate.b19200);
            ComPort = "COM1";
            AutoScanOn = true;

            Port = DefaultHMITCPPort;
           

        }
	}

    /// <summary>
    /// contains debug options
    /// </summary>
    [Serializable()]
    public class DebugOptions
    {
        public bool LogActive { get; set; }
        
        public DebugOptions()
        {}
        
        public DebugOptions(bool initDefault)
        {
            LogActive = false;
        }

    }
    
    /// <summary>
    ///contains all options for fault diagnostic module
    /// </summary>
    [Serializable()]
    public class FaultDiagnosticOptions 
    {
        /// <summary>
        /// load all diagnostic faults at startup automatically
        /// </summary>
        public bool OpenAutomatically { get; set; }

        /// <summary>
        /// clear all diagnostic faults at end automatically
        /// </summary>
        public bool ConfirmClear { get; set; }

        /// <summary>
        /// true if all fault tree structure should laoden always at application startup
        /// </summary>
        public bool LoadWholeFaultTreeStructure { get; set; }

        private int m_defAction = Convert.ToInt32(AutoLoad.History);
        
        /// <summary>
        /// enumeration id
        /// </summary>
        public enum AutoLoad 
        {
            ///<summary>Loads none status automatically</summary>

            None, 
            ///<summary>Loads all status automatically</summary> 

            All,
            /// <summary>Loads Active status automatically</summary>
            
            Active,
            /// <summary>Loads History status automatically</summary>

            History
        };

        /// <summary>
        /// Options status to load, used for serialization (DefaultLoadingAction is for public access)
        /// </summary>
        public int DefaultAction
        {
            get { return m_defAction; }
            // Values outside None..History are ignored and the previous value is kept, so a
            // corrupt XML value falls back to the default instead of producing an undefined
            // AutoLoad cast.
            set { if (value >= Convert.ToInt32(AutoLoad.None)) if (value <= Convert.ToInt32(AutoLoad.History)) m_defAction = value; }
        }

        /// <summary>
        /// options action automatically loaded (replace for DefaultAction only for very elegant code)
        /// </summary>
        [XmlIgnore]
        public AutoLoad DefaultLoadingAction
        {
            get { return (AutoLoad)m_defAction; }
        }

        /// <summary>
        /// Column id list
        /// </summary>
        [XmlArray("TableColumns")]
        public List<ColumnOption> TableColumns = new List<ColumnOption>();
        
        public FaultDiagnosticOptions() 
        {
        }

        /// <summary>
        /// initialize open options with standard values
        /// </summary>
        /// <param name="initDefault">true if stadard values should be initialized</param>
        public FaultDiagnosticOptions(bool initDefault) 
        {
            m_defAction = Convert.ToInt32(AutoLoad.History);
            // A fresh list drops whatever the field initialiser created, so the default columns
            // below are not appended to an existing set.
            TableColumns = new List<ColumnOption>();
            LoadWholeFaultTreeStructure = true;
            OpenAutomatically = true; 
            // This overrides the History value set on line 703, so a freshly initialised options
            // object loads nothing automatically. The field initialiser (History) still applies to
            // objects built with the parameterless constructor.
            DefaultAction = Convert.ToInt32(AutoLoad.None);

            //    visible,   active, id, name,       width
            TableColumns.Add(new ColumnOption(true, // Date
                                              true,
                                              0,
                                              RendaNia.ColumnName.Date,
                                              100));
            TableColumns.Add(new ColumnOption(true, // Time
                                              true,
                                              1,
                                              RendaNia.ColumnName.Hour,
                                              100));
            TableColumns.Add(new ColumnOption(true, // Number 
                                              true,
                                              2,
                                              RendaNia.ColumnName.Number,
                                              50));
            // Indices 3 to 7 are left free. Column lookup is by the Index value and not by list
            // position.
            TableColumns.Add(new ColumnOption(true, // Reset
                                              true,
                                              8,
                                              RendaNia.ColumnName.Reset,
                                              100));
        }
       
        /// <summary>
        /// For internal use only
        /// </summary>
        private int m_actualIndex = 0;
        
        /// <summary>
        /// returns the actual index to the visible columns
        /// </summary>
        /// <param name="tableColumn">table colum with the actual index </param>
        /// <returns></returns>
        public bool NextVisibleColumn(out ColumnOption tableColumn)
        {
            // Walks index values 0 up to the highest column Index and keeps its place in
            // m_actualIndex between calls, so callers loop "while (NextVisibleColumn(out c))" to
            // get the visible active columns in Index order. With the default columns (indices
            // 0, 1, 2, 8) indices 0..8 are checked, so the Reset column at index 8 is returned.
            while (TableColumns.Any(c => c.Index >= m_actualIndex))
            {
                // serch table column with the actual index
                ColumnOption findTableColumn = null;
                // Scans the whole list without breaking, so if two columns share the same Index
                // the last one in the list wins.
                foreach (ColumnOption testTableColumn in TableColumns)
                {
                    if (testTableColumn.Index == m_actualIndex)
                    {
                        findTableColumn = testTableColumn;
                    }
                }
                // A column is returned only when it is both Active and Visible. A missing index is
                // skipped the same way as a hidden column.
                if (findTableColumn != null && findTableColumn.Active)
                {
                    if (findTableColumn.Visible)
                    {
                        tableColumn = findTableColumn;
                        m_actualIndex++;
                        return true;
                    }
                }
                m_actualIndex++; 
            }
            // Reaching the end resets the cursor to 0, so the next call starts a new pass. A
            // caller that stops early leaves the cursor mid-list, and the next pass continues from
            // there.
            m_actualIndex = 0;
            tableColumn = null;
            return false;
        }
    }

    /// <summary>
    /// options for column id 
    /// </summary>
    [Serializable()]
    public class ColumnOption
    {
        /// <summary>
        /// visibility of column id, used for serialization ( Visible is for public access)
        /// </summary>
        [XmlIgnore]
        public bool Visible { get; set; }

        /// <summary>
        /// name of the column shown in the user interface
        /// </summary>
        [XmlIgnore]
        public string UIName { get; set; }

        /// <summary>
        /// id column is visible or not
        /// </summary>
        public bool Active { get; set; }
        
        /// <summary>
        /// index number of the id of the order
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// id name
        /// </summary>
        public RendaNia.ColumnName Name { get; set; }
       
        /// <summary>
        /// width of the column shown
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// standard constructor
        /// </summary>
        public ColumnOption()
        {
            // Deserialized columns always start visible because Visible is excluded from XML.
            Visible = true;
        }
        
        /// <summary>
        /// Constructor for setting the column with parameters
        /// </summary>
        /// <param name="visible">shown or not</param>
        /// <param name="active">active or not</param>
        /// <param name="index">index number</param>
        /// <param name="name">column name</param>
        /// <param name="width">shown width</param>
        public ColumnOption(bool visible, bool active, int index, RendaNia.ColumnName name, double width)
        {
            this.Visible = visible;
            this.Active = active;
            this.Index = index;
            this.Name = name;
            this.Width = width;
        }

    }
}
