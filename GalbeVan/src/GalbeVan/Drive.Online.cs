using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DeviceScan;
using HMI;
using RendaNia;
using RendaNia.EventReporting;

namespace GalbeVan
{
	/// <summary>
	/// The online side of a drive: its connection and the work it hands on to its
	/// DriveCommunication.
	/// </summary>
	public partial class Drive
	{
		private CommunicationManager m_communicationManager = new CommunicationManager();

		[NonSerialized]
		private DriveCommunication m_driveCommunication;

		private bool m_isOnline;
		private uint m_lastStatusWord;
		private global::DataLogger.DataLogger.DataLoggerStatus? m_dataLoggerStatus;

		/// <summary>
		/// A drive opened from a .dct archive; the archive stays with it for the files it holds
		/// (parameters, faults, data logger recordings).
		/// </summary>
		public Drive(DriveProperties.DriveType type, FileHandler.DCTArchiveFile.DCTFileVersion0 archive)
			: this(type, (int?)null)
		{
			Archive = archive;
		}

		public FileHandler.DCTArchiveFile.DCTFileVersion0 Archive { get; private set; }

		public CommunicationManager CommunicationManager
		{
			get { return m_communicationManager; }
			set { m_communicationManager = value; }
		}

		public DriveCommunication DriveCommunication
		{
			get { return m_driveCommunication; }
		}

		#region Online
		public bool IsOnline
		{
			get { return m_isOnline; }
			private set
			{
				m_isOnline = value;
				Mode = value ? (int)GalbeVan.DriveMode.Online : (int)GalbeVan.DriveMode.Offline;
				NotifyPropertyChanged("IsOnline");
				RaiseDriveStatusChanged();
			}
		}

		/// <summary>
		/// Opens the connection given by CommunicationSettings (or takes the one already handed to
		/// the CommunicationManager), starts talking to the drive and identifies it. Throws when
		/// the connection cannot be opened or the drive does not answer.
		/// </summary>
		public void Connect()
		{
			if (m_isOnline)
				return;

			if (m_communicationManager.CommunicationObject == null)
			{
				m_communicationManager.OpenCommunication(m_communicationSettings.CreateConnectionSettings(CommunicationTimeout), m_communicationSettings.UseHMIServer);
				if (m_communicationManager.CommunicationObject == null)
					throw new Exception(EventDefinitionManager.GetDefinitionText("COMM1"));
			}
			HMIMain hmi = m_communicationManager.CommunicationObject as HMIMain;
			if (hmi != null && hmi.GetMode() < 0)
				hmi.Open();

			m_driveCommunication = new DriveCommunication(this, m_communicationManager, USER_ID);
			m_driveCommunication.GroupReadyEvent += OnGroupReady;
			if (!Identify(m_communicationSettings.Info))
				throw new TimeoutException("Drive " + DriveName + " does not answer.");
			IsOnline = true;
		}

		/// <summary>
		/// Reads the identification structure of the drive and fills the target info from it and
		/// from the supported device it names. False when the drive does not answer.
		/// </summary>
		private bool Identify(TargetInfo info)
		{
			int? timeoutMs = CommunicationTimeout.HasValue ? CommunicationTimeout.Value * 1000 : (int?)null;
			IdentificationChecker checker = new IdentificationChecker(m_communicationManager.CommunicationObject, timeoutMs);
			IdentificationStructure identification;
			if (!checker.CheckIdentification(out identification))
				return false;

			info.MCode = checker.GetAsString(identification.WelvoviaCode);
			info.DeviceType = identification.DeviceType;
			info.SerialNumber = checker.GetAsString(identification.SerialNumber);
			DeviceIdentification device = TargetInfo.FindDevice(info.MCode, info.DeviceType);
			if (device != null)
			{
				info.DriveModelType = device.DriveType;
				info.Brand = device.Brand;
				info.DriveType = device.DriveTypeName;
				info.DescriptionNumber = device.DescriptionNumber;
			}
			// Version values the drive does not give leave the identification as it was; the drive
			// stays usable.
			try
			{
				info.VersionInfos = m_driveCommunication.GetDriveIdentificationInformation(info.DriveModelType, identification);
			}
			catch (Exception e)
			{
				EventStorage.AddEvent(new DCTEvent("Version information of " + DriveName + " not read. " + EventDefinitionManager.FormatException(e.Message), DriveName, DCTEvent.EventType.Warning));
			}
			return true;
		}

		/// <summary>
		/// Connects; a failure is reported as an event and gives false.
		/// </summary>
		public bool TryConnect()
		{
			try
			{
				Connect();
				return true;
			}
			catch (Exception e)
			{
				EventStorage.AddEvent(new DCTEvent(e.Message, DriveName, DCTEvent.EventType.Error));
				CloseConnection();
				return false;
			}
		}

		public Task<bool> ConnectDeviceAsync()
		{
			return Task.Run(() => TryConnect());
		}

		/// <summary>
		/// Ends the session with the drive (tool interface first) and closes the connection.
		/// </summary>
		public void GoOffline()
		{
			if (!m_isOnline)
				return;
			CloseConnection();
			IsOnline = false;
		}

		public void Close()
		{
			GoOffline();
		}

		private void CloseConnection()
		{
			if (m_driveCommunication != null)
			{
				m_driveCommunication.CloseToolIterface();
				m_driveCommunication.GroupReadyEvent -= OnGroupReady;
				m_driveCommunication.Close();
				m_driveCommunication = null;
			}
			m_communicationManager.CloseCommunication();
		}

		private DriveCommunication OnlineCommunication
		{
			get
			{
				if (!m_isOnline || m_driveCommunication == null)
					throw new InvalidOperationException("Drive " + DriveName + " is not online.");
				return m_driveCommunication;
			}
		}

		/// <summary>
		/// Reads the identification of the drive again; a drive that does not answer gives a
		/// target info without model type (0).
		/// </summary>
		public TargetInfo CheckDriveInformation()
		{
			TargetInfo info = new TargetInfo();
			info.DriveName = m_communicationSettings.Info.DriveName;
			if (m_isOnline && m_driveCommunication != null)
				Identify(info);
			return info;
		}

		/// <summary>
		/// Uploads the menu structure from the drive into a new root group.
		/// </summary>
		public bool UploadTreeFromDrive(ref bool loadWholeTreeStructure, bool useStoredInfo)
		{
			ItemGroup root = new ItemGroup(this, ROOT_MODULE, ROOT_TABLE, 0);
			if (!OnlineCommunication.UploadGroupFromDrive(ref root, ROOT_MODULE, ROOT_TABLE, ref loadWholeTreeStructure, useStoredInfo))
				return false;
			SetRootGroup(root);
			return true;
		}

		/// <summary>
		/// Uploads one group (and, when loadWholeTreeStructure is set, its subgroups).
		/// </summary>
		public bool LoadGroupFromDrive(ItemGroup group, ref bool loadWholeTreeStructure, bool useStoredInfo)
		{
			if (group.GroupLoadedFromDrive)
				return true;
			group.Children.RemoveAll(e => e is Item || e is ItemGroup);
			return OnlineCommunication.UploadGroupFromDrive(ref group, group.Module, group.Table, ref loadWholeTreeStructure, useStoredInfo);
		}

		/// <summary>
		/// Uploads the groups not yet loaded; without a tree, the tree.
		/// </summary>
		public bool LoadUnloadedGroupsFromDrive(ref bool loadWholeTreeStructure, bool useStoredInfo)
		{
			if (m_rootGroup == null)
				return UploadTreeFromDrive(ref loadWholeTreeStructure, useStoredInfo);
			return LoadAllUnloadedGroups(m_rootGroup, ref loadWholeTreeStructure, useStoredInfo);
		}

		public bool LoadAllUnloadedGroups(ItemGroup group, ref bool loadWholeTreeStructure, bool useStoredInfo)
		{
			if (!LoadGroupFromDrive(group, ref loadWholeTreeStructure, useStoredInfo))
				return false;
			foreach (Element child in group.Children.ToArray())
			{
				if (child is ItemGroup && !LoadAllUnloadedGroups((ItemGroup)child, ref loadWholeTreeStructure, useStoredInfo))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Uploads the whole tree and the values of all its items.
		/// </summary>
		public bool LoadParametersAndValuesFromDrive()
		{
			bool whole = true;
			if (!UploadTreeFromDrive(ref whole, false))
				return false;
			bool result = true;
			foreach (Item item in GetItems())
				result &= ReadValue(item, false);
			return result;
		}

		/// <summary>
		/// Reads the value of an item from the drive.
		/// </summary>
		public bool ReadValue(Item item, bool updateVars)
		{
			bool result = OnlineCommunication.GetItemValueFromDrive(item, updateVars);
			item.FailedToRead = !result;
			return result;
		}

		/// <summary>
		/// Writes the value of an item to the drive. invalidSyntax is set when the drive refused
		/// the value.
		/// </summary>
		public bool WriteValue(Item item, bool downloadByID, ref byte status)
		{
			return WriteValue(item, downloadByID, ref status, false);
		}

		public bool WriteValue(Item item, bool downloadByID, ref byte status, bool readBack)
		{
			status = 0;
			if (!OnlineCommunication.SetItemValueToDrive(item, downloadByID, ref status))
				return false;
			item.CommitValue();
			if (readBack)
				return ReadValue(item, false);
			return true;
		}

		public bool WriteValue(Item item, bool downloadByID, ref bool invalidSyntax)
		{
			byte status = 0;
			bool result = WriteValue(item, downloadByID, ref status, false);
			invalidSyntax = status != 0;
			return result;
		}

		/// <summary>
		/// Reads a value by its ID for a monitor signal.
		/// </summary>
		public bool ReadValueToMonitor(int id, ref string value)
		{
			object result = null;
			if (!OnlineCommunication.GetItemValueFromDriveForMicro((ushort)id, ref result))
				return false;
			value = Convert.ToString(result);
			return true;
		}

		public bool ReadValuesToMonitor(List<CommUtils.clsMtr> mtrs, ref List<string> values)
		{
			return OnlineCommunication.ReadMultipleValuesFromDrive(mtrs, ref values);
		}

		/// <summary>
		/// Asks the structure to be reloaded after a trigger item changed.
		/// </summary>
		public void TriggerStructureUpdate()
		{
			if (RootGroupChangedEvent != null)
				RootGroupChangedEvent(m_rootGroup);
		}
		#endregion

		#region Process data and status
		public bool WriteProcessData(byte index, byte count, byte[] data)
		{
			return OnlineCommunication.WriteProcessData(index, count, data);
		}

		public bool ReadProcessData(byte index, byte count, ref byte[] data)
		{
			return OnlineCommunication.ReadProcessData(index, count, ref data);
		}

		/// <summary>
		/// Reads the status word (process data word 0); 0 when it cannot be read.
		/// </summary>
		private int ReadStatusWord()
		{
			uint word;
			if (!ReadProcessDataWord(PD_STATUS_INDEX, out word))
				return 0;
			if (word != m_lastStatusWord)
			{
				m_lastStatusWord = word;
				RaiseDriveStatusChanged();
			}
			return (int)word;
		}

		private bool ReadProcessDataWord(byte index, out uint word)
		{
			word = 0;
			if (!m_isOnline || m_driveCommunication == null)
				return false;
			byte[] data = null;
			if (!m_driveCommunication.ReadProcessData(index, 1, ref data) || data == null || data.Length < 4)
				return false;
			word = (uint)(data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3]);
			return true;
		}

		/// <summary>
		/// 2 when the motor runs, 0 when it stands.
		/// </summary>
		public int GetMotorRunning()
		{
			return (ReadStatusWord() & STATUS_RUNNING) != 0 ? (int)DriveState.Running : (int)DriveState.Stopped;
		}

		/// <summary>
		/// 2 when the drive is ready, 0 otherwise.
		/// </summary>
		public int GetMotorReady()
		{
			return (ReadStatusWord() & STATUS_READY) != 0 ? 2 : 0;
		}

		/// <summary>
		/// 2 for reverse, 0 for forward.
		/// </summary>
		public int GetMotorDirection()
		{
			return (ReadStatusWord() & STATUS_REVERSE) != 0 ? 2 : 0;
		}

		public bool GetMotorStatus()
		{
			return GetMotorRunning() == (int)DriveState.Running;
		}

		public bool GetPCControl()
		{
			return (ReadStatusWord() & STATUS_PC_CONTROL) != 0;
		}

		/// <summary>
		/// The status word, or null when it cannot be read.
		/// </summary>
		private int? TryReadStatusWord()
		{
			uint word;
			if (!ReadProcessDataWord(PD_STATUS_INDEX, out word))
				return null;
			return (int)word;
		}

		public DriveRunning IsRunning()
		{
			int? status = TryReadStatusWord();
			if (!status.HasValue)
				return DriveRunning.unknown;
			return (status.Value & STATUS_RUNNING) != 0 ? DriveRunning.running : DriveRunning.idle;
		}

		public DriveReady IsReady()
		{
			int? status = TryReadStatusWord();
			if (!status.HasValue)
				return DriveReady.unknown;
			return (status.Value & STATUS_READY) != 0 ? DriveReady.setOnOperate : DriveReady.setOnLocalMode;
		}

		public DriveFault IsFaulty()
		{
			int? status = TryReadStatusWord();
			if (!status.HasValue)
				return DriveFault.unknown;
			return (status.Value & STATUS_FAULT) != 0 ? DriveFault.off2Active : DriveFault.noFault;
		}

		public DriveAlarm IsAlarmed()
		{
			int? status = TryReadStatusWord();
			if (!status.HasValue)
				return DriveAlarm.unknown;
			return (status.Value & STATUS_ALARM) != 0 ? DriveAlarm.isAlarmed : DriveAlarm.noAlarm;
		}

		/// <summary>
		/// The speed reference given to the drive (process data word 2) in percent; the word
		/// holds percent × 10000, as the operating bar writes it.
		/// </summary>
		public double GetSpeedReference()
		{
			uint word;
			if (ReadProcessDataWord(PD_SPEED_REFERENCE_INDEX, out word))
				return word / 10000.0;
			return 0;
		}

		/// <summary>
		/// Control place code of the drive, -1 when unknown.
		/// </summary>
		public int GetControlPlace()
		{
			string value = string.Empty;
			int place;
			if (m_isOnline && m_driveCommunication != null && m_driveCommunication.ReadControlPlace(ref value) && int.TryParse(value, out place))
				return place;
			return -1;
		}

		/// <summary>
		/// Status of the drive's data logger as last reported to this drive; null while none was
		/// reported.
		/// </summary>
		public global::DataLogger.DataLogger.DataLoggerStatus? GetDataLoggerStatus()
		{
			return m_dataLoggerStatus;
		}

		/// <summary>
		/// Keeps the status a data logger view read from the drive.
		/// </summary>
		public void SetDataLoggerStatus(global::DataLogger.DataLogger.DataLoggerStatus? status)
		{
			m_dataLoggerStatus = status;
			RaiseDriveStatusChanged();
		}

		public void SetWorkingStatus(WorkingStatusSource source, string status, bool working)
		{
			lock (m_workingStatus)
			{
				if (working)
					m_workingStatus[source] = status ?? string.Empty;
				else
					m_workingStatus.Remove(source);
			}
			RaiseDriveStatusChanged();
		}

		/// <summary>
		/// The status text of the given source (any source for NONE); false when nothing works.
		/// </summary>
		public bool GetWorkingStatus(WorkingStatusSource source, out string status)
		{
			lock (m_workingStatus)
			{
				if (source == WorkingStatusSource.NONE)
				{
					foreach (KeyValuePair<WorkingStatusSource, string> entry in m_workingStatus)
					{
						status = entry.Value;
						return true;
					}
				}
				else if (m_workingStatus.TryGetValue(source, out status))
				{
					return true;
				}
			}
			status = string.Empty;
			return false;
		}
		#endregion

		#region Faults
		/// <summary>
		/// Uploads active faults, the fault history or both into FaultGroup.
		/// </summary>
		public bool UploadFaultsFromDrive(FaultType type, ref bool success)
		{
			ItemGroup faults = new ItemGroup(this, ROOT_MODULE, ROOT_TABLE, 0);
			faults.GroupLoadedFromDrive = true;
			success = true;
			if (type == FaultType.ActiveFaults || type == FaultType.AllFaults)
				success &= AddFaults(faults, OnlineCommunication.V20FaultActive());
			if (type == FaultType.FaultHistory || type == FaultType.AllFaults)
				success &= AddFaults(faults, OnlineCommunication.V20FaultHistory());
			LoadFaults(faults);
			return success;
		}

		private bool AddFaults(ItemGroup faults, List<V20Fault> list)
		{
			if (list == null)
				return false;
			foreach (V20Fault fault in list)
			{
				// Each fault group is read whole, so it is marked loaded: the fault table shows
				// only loaded groups, and the view would upload an unloaded one as a menu group.
				ItemGroup group = fault.BuildFaultItems(this);
				group.GroupLoadedFromDrive = true;
				faults.AddElement(group);
			}
			return true;
		}

		/// <summary>
		/// Shows a fault tree (uploaded or from a fault file).
		/// </summary>
		public void LoadFaults(ItemGroup faults)
		{
			m_faultGroup = faults;
			if (faults != null)
				ApplyRootGroup(faults);
			if (FaultGroupChangedEvent != null)
				FaultGroupChangedEvent(faults);
		}

		public void LoadFaultFile(ItemGroup faults)
		{
			LoadFaults(faults);
		}

		public bool ClearActiveFaultsFromDrive()
		{
			return OnlineCommunication.ClearActiveFaults(m_communicationSettings.Model);
		}

		public bool ClearActiveFaults()
		{
			return ClearActiveFaultsFromDrive();
		}

		public bool ClearFaultHistoryFromDrive()
		{
			return OnlineCommunication.ClearFaultHistory(m_communicationSettings.Model);
		}

		/// <summary>
		/// Code of the active fault, empty when there is none.
		/// </summary>
		public string GetFaultCodeText()
		{
			string value = string.Empty;
			if (m_isOnline && m_driveCommunication != null && m_driveCommunication.ReadActiveFaulCode(ref value) && value != "0")
				return value;
			return string.Empty;
		}

		/// <summary>
		/// Text of the active fault, empty when there is none.
		/// </summary>
		public string GetFaultIDText()
		{
			string value = string.Empty;
			if (m_isOnline && m_driveCommunication != null && m_driveCommunication.ReadActiveFault(ref value))
				return value;
			return string.Empty;
		}

		/// <summary>
		/// 2 while a fault is active, 0 otherwise.
		/// </summary>
		public int GetFault()
		{
			return IsFaulty() == DriveFault.off2Active ? 2 : 0;
		}

		/// <summary>
		/// 2 while an alarm is active, 0 otherwise.
		/// </summary>
		public int GetAlarm()
		{
			return IsAlarmed() == DriveAlarm.isAlarmed ? 2 : 0;
		}

		/// <summary>
		/// Text of the active fault (AktuelleStoerung), empty when there is none.
		/// </summary>
		public string AktuelleStoerung()
		{
			return GetFaultIDText();
		}

		/// <summary>
		/// Text of the latest fault of the history (LetzteStoerung), empty when there is none.
		/// </summary>
		public string LetzteStoerung()
		{
			if (!m_isOnline || m_driveCommunication == null)
				return string.Empty;
			List<V20Fault> history = m_driveCommunication.V20FaultHistory();
			return history != null && history.Count > 0 ? history[0].FaultText : string.Empty;
		}

		/// <summary>
		/// Text of the active alarm (AktuelleAlarm); the drives report alarms by the status word
		/// only, so there is no text.
		/// </summary>
		public string AktuelleAlarm()
		{
			return string.Empty;
		}

		/// <summary>
		/// Text of the latest alarm (LetzterAlarm); see AktuelleAlarm.
		/// </summary>
		public string LetzterAlarm()
		{
			return string.Empty;
		}
		#endregion

	}
}
