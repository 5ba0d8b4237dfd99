using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using RendaNia;
using RendaNia.EventReporting;

namespace GalbeVan
{
	/// <summary>
	/// Modes a drive works in (Drive.Mode holds one of them as a number).
	/// </summary>
	public enum DriveMode
	{
		Offline = 0,
		Online = 1,
		Tuning = 2,
		Monitoring = 3
	}

	/// <summary>
	/// A drive: a file (parameters, faults, user set) or a drive reached over a connection. It
	/// holds the item tree, the conversion tables and formats of the tree, and, when online,
	/// hands its work on to its DriveCommunication.
	/// </summary>
	[Serializable]
	public partial class Drive : INotifyPropertyChanged
	{
		#region Types
		public enum WorkingStatusSource
		{
			NONE,
			Drive,
			TAB_WINDOW,
			Monitoring,
			MONITOR,
			LLP,
			LLPControl,
			USERSET,
			PARAMETER_BROWSER,
			FAULT_DIAGNOSTICS,
			COMPARE
		}

		public enum FaultType
		{
			ActiveFaults,
			FaultHistory,
			AllFaults,
			ALL = AllFaults
		}

		/// <summary>
		/// Control word commands of the operating bar (process data word 0).
		/// </summary>
		public enum DriveCommand : uint
		{
			Stop = 0x0000,
			Run = 0x0001,
			Reverse = 0x0002,
			ResetFault = 0x0004,
			PCControl = 0x0300
		}

		public enum DriveState
		{
			Stopped = 0,
			Running = 2
		}

		/// <summary>States shown on a drive's tab.</summary>
		public enum DriveRunning { unknown, idle, running }
		public enum DriveReady { unknown, setOnOperate, setOnLocalMode }
		public enum DriveFault { unknown, noFault, off2Active }
		public enum DriveAlarm { unknown, noAlarm, isAlarmed }

		public delegate void RootGroupChanged(ItemGroup newRoot);
		public delegate void GroupReadyEventDelegate(ItemGroup group);
		public delegate void DriveStatusChangedDelegate(Drive drive);
		#endregion

		#region Constants
		/// <summary>Address of the drive's main menu table.</summary>
		public const int ROOT_MODULE = 0;
		public const int ROOT_TABLE = 0;

		/// <summary>Identifier of this tool towards the drive.</summary>
		private const int USER_ID = 1;

		/// <summary>Process data words (4 bytes each, most significant first): status word,
		/// control word, speed reference, actual speed.</summary>
		private const byte PD_STATUS_INDEX = 0;
		private const byte PD_SPEED_REFERENCE_INDEX = 2;

		/// <summary>Bits of the status word; running and reverse are the bits of the control word
		/// that command them.</summary>
		private const int STATUS_RUNNING = 0x0001;
		private const int STATUS_REVERSE = 0x0002;
		private const int STATUS_READY = 0x0004;
		private const int STATUS_FAULT = 0x0008;
		private const int STATUS_ALARM = 0x0080;
		private const int STATUS_PC_CONTROL = 0x0100;
		#endregion

		#region Members
		private readonly DriveProperties m_driveProperties;
		private readonly CommunicationSettings m_communicationSettings = new CommunicationSettings();
		private ItemGroup m_rootGroup;
		private ItemGroup m_faultGroup;
		private ConvPairTables m_convPairTables = new ConvPairTables();
		private SpecialDataTypeFormatManager m_SDTFormatManager;
		private List<string> m_comments = new List<string>();

		private readonly Dictionary<WorkingStatusSource, string> m_workingStatus = new Dictionary<WorkingStatusSource, string>();
		#endregion

		#region Constructors
		public Drive(DriveProperties.DriveType type)
			: this(type, (int?)null)
		{
		}

		public Drive(DriveProperties.DriveType type, int? communicationTimeout)
		{
			m_driveProperties = new DriveProperties(type, m_communicationSettings);
			CommunicationTimeout = communicationTimeout;
			m_SDTFormatManager = new SpecialDataTypeFormatManager(m_convPairTables);
		}

		#endregion

		#region Configuration
		public CommunicationSettings CommunicationSettings
		{
			get { return m_communicationSettings; }
		}

		public DriveProperties DriveProperties
		{
			get { return m_driveProperties; }
		}

		/// <summary>
		/// Seconds to wait for an answer of the drive; null for the channel's default.
		/// </summary>
		public int? CommunicationTimeout { get; set; }

		/// <summary>
		/// Mode of the drive, one of DriveMode as a number.
		/// </summary>
		public int Mode { get; set; }

		public string DriveName
		{
			get { return m_communicationSettings.Info.DriveName; }
			set
			{
				m_communicationSettings.Info.DriveName = value;
				NotifyPropertyChanged("DriveName");
			}
		}

		public string DriveTabTooltip
		{
			get
			{
				if (!string.IsNullOrEmpty(m_driveProperties.FilePath))
					return m_driveProperties.FilePath;
				return DriveName;
			}
		}

		public string TabTooltip
		{
			get { return DriveTabTooltip; }
		}

		/// <summary>
		/// Number of monitor views opened on this drive; each view takes the next number.
		/// </summary>
		public int MonitoringCount { get; set; }

		/// <summary>
		/// Number of data logger views opened on this drive; each view takes the next number.
		/// </summary>
		public int DataLoggerCount { get; set; }

		/// <summary>
		/// When set, connecting does not upload the parameter tree.
		/// </summary>
		public bool DontLoadTreeAtStartUp { get; set; }
		#endregion

		#region Model
		/// <summary>
		/// The item tree; null while no tree is loaded.
		/// </summary>
		public ItemGroup RootGroup
		{
			get { return m_rootGroup; }
		}

		public ItemGroup FaultGroup
		{
			get { return m_faultGroup; }
		}

		public void SetRootGroup(ItemGroup rootGroup)
		{
			m_rootGroup = rootGroup;
			ApplyRootGroup(rootGroup);
			if (RootGroupChangedEvent != null)
				RootGroupChangedEvent(rootGroup);
		}

		/// <summary>
		/// Makes every element of the tree belong to this drive.
		/// </summary>
		public void ApplyRootGroup(ItemGroup rootGroup)
		{
			if (rootGroup != null)
				SetDrive(rootGroup);
		}

		private void SetDrive(Element element)
		{
			element.Drive = this;
			foreach (Element child in element.Children)
				SetDrive(child);
		}

		public ConvPairTables ConvPairTableStorage
		{
			get { return m_convPairTables; }
			set { m_convPairTables = value ?? new ConvPairTables(); }
		}

		public SpecialDataTypeFormatManager SDTFormatManager
		{
			get { return m_SDTFormatManager; }
			set { m_SDTFormatManager = value ?? new SpecialDataTypeFormatManager(m_convPairTables); }
		}

		public List<string> Comments
		{
			get { return m_comments; }
			set { m_comments = value ?? new List<string>(); }
		}

		/// <summary>
		/// Items waiting to be downloaded to the drive.
		/// </summary>
		public DLList DownloadItemsBuffer { get; set; }

		/// <summary>
		/// Gives every item of the tree.
		/// </summary>
		public List<Item> GetItems()
		{
			List<Item> items = new List<Item>();
			if (m_rootGroup != null)
				CollectItems(m_rootGroup, items);
			return items;
		}

		private static void CollectItems(Element element, List<Item> items)
		{
			foreach (Element child in element.Children)
			{
				if (child is Item)
					items.Add((Item)child);
				else if (child is ItemGroup)
					CollectItems(child, items);
			}
		}

		/// <summary>
		/// Gives the item of the given ID, or null.
		/// </summary>
		public Item FindItem(int itemID)
		{
			return GetItems().Find(i => i.ItemID == itemID);
		}
		#endregion

		#region Events
		public event RootGroupChanged RootGroupChangedEvent;
		public event RootGroupChanged FaultGroupChangedEvent;
		public event GroupReadyEventDelegate GroupReadyEvent;
		public event DriveStatusChangedDelegate DriveStatusChanged;

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		private void OnGroupReady(ItemGroup group)
		{
			if (GroupReadyEvent != null)
				GroupReadyEvent(group);
		}

		private void RaiseDriveStatusChanged()
		{
			if (DriveStatusChanged != null)
				DriveStatusChanged(this);
		}

		private void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
