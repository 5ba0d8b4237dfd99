namespace GalbeVan
{
	#region usings
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Reflection;
	using System.Threading;
	using CommInterfaces;
	using CommUtils;
	using GalbeVan.VCX_RENLATOR;
	using RendaNia;
	using RendaNia.EventReporting;
	using EMI;
	using FileHandler;
	using HMI;
	using DataLogger;
	using GalbeVan.MCA;
    using DeviceScan;
	#endregion

	/// <summary>
	/// Handles communication with the drive.
	/// Parses menu structure and gets/sets item values.
	/// </summary>
	[Serializable]
	public class DriveCommunication
	{
		#region constants
		const string m_attributeMenuText = "Menu";
		#if DEBUG
		private static bool _DEBUG = false;
		#else
		private static bool _DEBUG = false;
		#endif
		#endregion

		#region members
		CommUtils.IECTypeConverter m_typeConverter = new CommUtils.IECTypeConverter();

		Drive m_drive;

		ExternalMessageInterface2 m_extMsgIntf;

		CommInterfaces.ICommunication m_comm = null;

		IDataTables m_dataTableInterface = null;
		ModuleList m_moduleList = null;

		List<MicroCommunicationHandler> m_MicroCommunicationHandlers = new List<MicroCommunicationHandler>();		
		List<VCXCommunicationHandler> m_FileCommunicationHandlers = new List<VCXCommunicationHandler>();

		MicroCommunicationHandler m_MicroCom = null;
		MondeoCommunicationHandler m_MondeoCom = null;

		public delegate void GroupReadyEventDelegate(ItemGroup group);
		public event GroupReadyEventDelegate GroupReadyEvent;
		private TimerCallback m_TItimerCallback;
		private Timer m_TItimer;
		private bool m_TIOnline;
		private int m_TItimerCount;
		private int m_TITimeout = 4900;
        private bool m_loadAllVarsAtOnce = true;
		private Byte m_TIHandle;
		int m_userID;
		private bool m_abortLoading;
		private BackgroundWorker m_appVariableLoader;
		private BackgroundWorker m_fwVariableLoader;
		private BackgroundWorker m_faultDescriptionLoader;
		private SortedList<string, VariableDescription> m_appVariableList;
		private SortedList<string, VariableDescription> m_fwVariableList;
		private List<FaultDescription> m_faultDescriptions; 
		private static int m_varCounter;
		#endregion

		#region properties
		public static bool Debug
		{
			get { return _DEBUG; }
			set { _DEBUG = value; }
		} 

		private static bool _HMIDebug = false;

		/// <summary>
		/// Determines if HMI event logging will be enabled.
		/// </summary>
		public static bool HMIDebug
		{
			get { return DriveCommunication._HMIDebug; }
			set { DriveCommunication._HMIDebug = value; }
		}

        private static HMIOptions _HMIoptions = new HMIOptions();
        public class HMIOptions
        {
            public HMIOptions()
            {
            }

            public HMIOptions(uint sendDelay, uint ackTimeout, Byte retries)
            {
                _messageSendDelayMs = sendDelay;
                _ackTimeoutMs = ackTimeout;
                _retries = retries;
            }
            private uint _messageSendDelayMs = 0;
            public uint MessageSendDelayMs
            {
                get { return _messageSendDelayMs; }
                set { _messageSendDelayMs = value; }
            }
            private uint _ackTimeoutMs = 200;
            public uint AckTimeoutMs
            {
                get { return _ackTimeoutMs; }
                set { _ackTimeoutMs = value; }
            }
            private Byte _retries = 5;
            public Byte Retries
            {
                get { return _retries; }
                set { _retries = value; }
            }
        };
        public static HMIOptions HMIoptions
        {
            get { return _HMIoptions; }
            set { _HMIoptions = value; }
        }
		#endregion

		/// <summary>
		/// Saves all used renlator files. Call with a thread on application close.
		/// </summary>
		public void SaveUsedFiles()
		{
			try
			{
				if (m_MicroCommunicationHandlers.Count > 0)
				{
					List<MicroCommunicationHandler> missingHandlers = new List<MicroCommunicationHandler>();

					foreach (MicroCommunicationHandler handler in m_MicroCommunicationHandlers)
					{
						if (handler.FileCommunication != null)
						{
							PackageManager.SavePackage(handler.FileCommunication);
						}
						else
						{
							missingHandlers.Add(handler);
						}
					}
					if (missingHandlers.Count > 0)
					{
						// Save exsisting info to new RENLATOR	
						PackageWrapper packageWrapper = new PackageWrapper();
						RENLATORIdentification VCGinfo = new RENLATORIdentification();
						VCGinfo.MCode = m_drive.CommunicationSettings.Info.MCode;
						VCGinfo.DeviceType = m_drive.CommunicationSettings.Info.DeviceType;
						packageWrapper.RENLATORFile = new RENLATOR(VCGinfo);

						foreach (MicroCommunicationHandler handler in missingHandlers)
						{
							if (handler.FileList.Count > 0)
							{
								switch (handler.Module)
								{
									case MicroModuleType.Application:
										if (m_drive.CommunicationSettings.Info.MicroVersionInfos.MicroAppId == null
											|| m_drive.CommunicationSettings.Info.MicroVersionInfos.ApplicationID == string.Empty
											|| m_drive.CommunicationSettings.Info.MicroVersionInfos.ApplicationRevision == string.Empty)
										{
											continue;
										}
										VCGinfo.MicroAppId = m_drive.CommunicationSettings.Info.MicroVersionInfos.MicroAppId;
										VCGinfo.ApplicationID = m_drive.CommunicationSettings.Info.MicroVersionInfos.ApplicationID;
										VCGinfo.ApplicationRevision = m_drive.CommunicationSettings.Info.MicroVersionInfos.ApplicationRevision;
										break;
									case MicroModuleType.System:										
										if (m_drive.CommunicationSettings.Info.MicroVersionInfos.APISWID == string.Empty
											|| m_drive.CommunicationSettings.Info.MicroVersionInfos.APISWVersion == string.Empty)
										{
											continue;
										}
										VCGinfo.APISWID = m_drive.CommunicationSettings.Info.MicroVersionInfos.APISWID;
										VCGinfo.APISWVersion = m_drive.CommunicationSettings.Info.MicroVersionInfos.APISWVersion;
										break;
									case MicroModuleType.Option:										
										if (m_drive.CommunicationSettings.Info.MicroVersionInfos.FB1 == string.Empty
											|| m_drive.CommunicationSettings.Info.MicroVersionInfos.FB2 == string.Empty
											|| m_drive.CommunicationSettings.Info.MicroVersionInfos.FB3 == string.Empty
											|| m_drive.CommunicationSettings.Info.MicroVersionInfos.FB4 == string.Empty
											|| m_drive.CommunicationSettings.Info.MicroVersionInfos.FB5 == string.Empty)
										{
											continue;
										}
										VCGinfo.FB1 = m_drive.CommunicationSettings.Info.MicroVersionInfos.FB1;
										VCGinfo.FB2 = m_drive.CommunicationSettings.Info.MicroVersionInfos.FB2;
										VCGinfo.FB3 = m_drive.CommunicationSettings.Info.MicroVersionInfos.FB3;
										VCGinfo.FB4 = m_drive.CommunicationSettings.Info.MicroVersionInfos.FB4;
										VCGinfo.FB5 = m_drive.CommunicationSettings.Info.MicroVersionInfos.FB5;
										break;
								}

								packageWrapper.RENLATORFile.IdentificationInfo.ModuleFolderList.Add(new ModuleFolderPair(handler.Module, handler.ActualTableListBaseAddress.ToString()));                              
								foreach (SessionFile item in handler.FileList.Values)
								{
									packageWrapper.RENLATORFile.AddFile(handler.ActualTableListBaseAddress.ToString(), ((VBNFile)item.File).ID.ToString(), item.File);									
								}
							}
						}
						if (packageWrapper.RENLATORFile.FileCount > 0)
						{
							PackageManager.SavePackage(packageWrapper);
						}
					}
				}
				else if (m_MondeoCom != null)
				{
					// Save exsisting info to new VDB
					bool missingAppHandler = false;
					bool missingSystemHandler = false;

					if (m_MondeoCom.ApplicationFileCommunication != null)
					{
						PackageManager.SavePackage(m_MondeoCom.ApplicationFileCommunication);
					}
					else
					{
						missingAppHandler = true;
					}

					if (m_MondeoCom.SystemSWFileCommunication != null)
					{
						PackageManager.SavePackage(m_MondeoCom.SystemSWFileCommunication);
					}
					else
					{
						missingSystemHandler = true;
					}

					if (missingAppHandler || missingSystemHandler)
					{
						PackageWrapper packageWrapper = new PackageWrapper();
						RENLATORIdentification VCGinfo = new RENLATORIdentification();
						VCGinfo.MCode = m_drive.CommunicationSettings.Info.MCode;
						VCGinfo.DeviceType = m_drive.CommunicationSettings.Info.DeviceType;
						if (missingAppHandler)
						{
							VCGinfo.DefineVDB = m_drive.CommunicationSettings.Info.MondeoVersionInfos.DefineVDB;
							if (VCGinfo.DefineVDB == null)
							{
								missingAppHandler = false;
							}
						}

						if (missingSystemHandler)
						{
							VCGinfo.UUID = m_drive.CommunicationSettings.Info.MondeoVersionInfos.UUID;
							VCGinfo.SWPackageID = m_drive.CommunicationSettings.Info.MondeoVersionInfos.SWPackageID;
							VCGinfo.SWPackageVersion = m_drive.CommunicationSettings.Info.MondeoVersionInfos.SWPackageVersion;
							if (VCGinfo.SWPackageID == "" && VCGinfo.SWPackageVersion == "")
							{
								missingSystemHandler = false;
							}
						}
						packageWrapper.RENLATORFile = new RENLATOR(VCGinfo);

						foreach (ushort module in m_MondeoCom.FileList.Keys)
						{
							foreach (string id in m_MondeoCom.FileList[module].Keys)
							{
								packageWrapper.RENLATORFile.AddFile(module.ToString(), id, m_MondeoCom.FileList[module][id].File);
							}
						}

						if (missingAppHandler || missingSystemHandler)
						{
							if (packageWrapper.RENLATORFile.FileCount > 0)
							{
								PackageManager.SavePackage(packageWrapper);
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				if (_DEBUG == true)
				{
					EventStorage.AddEvent(new DCTEvent("Failed to save used VCX/RENLATOR packages. " + e.Message, DCTEvent.EventType.Error));
				}
			}
		}
		
		/// <summary>
		/// Closes Communication between drive and PC.
		/// Also Save all ussed VCX/RENLATOR files in a thread.
		/// </summary>
		public void Close()
		{
			// stop any ongoing uploads.
			m_abortLoading = true;

			Thread thread = new Thread(new ThreadStart(SaveUsedFiles));
			thread.Start();
		}

		public bool AbortLoading
		{
            get { return m_abortLoading; }
            set { m_abortLoading = value; }
		}

		/// <summary>
		/// Reports an event unless loading has been aborted.
		/// </summary>
		/// <param name="newEvent">Event to report.</param>
		private void AddEvent(DCTEvent newEvent)
		{
			if (!m_abortLoading)
			{
				EventStorage.AddEvent(newEvent);
			}
		}

		/// <summary>
		/// Creates a data logger interface for the drive.
		/// </summary>
		/// <param name="number">Data logger number.</param>
		/// <returns>Data logger interface.</returns>
		public DLObjectInterface GetDataLoggerInstance(byte number)
		{
			return new DLObjectInterface(number, m_extMsgIntf);
		}

		#region variable and fault descriptions
		/// <summary>
		/// Gets application variable descriptions. Starts loading them in the background if not yet loaded.
		/// </summary>
		/// <returns>Loaded descriptions or null if not yet available.</returns>
		public SortedList<string, VariableDescription> GetApplicationVariableDescriptions()
		{
			if (m_drive.CommunicationSettings.Model != DriveModel.Mondeo)
			{
				return null;
			}

			if (m_appVariableList != null)
			{
				return m_appVariableList;
			}

			if (m_appVariableLoader != null)
			{
				if (m_appVariableLoader.IsBusy)
				{
					return null;
				}
				m_appVariableLoader = null;
			}

			m_appVariableLoader = new BackgroundWorker();
			m_appVariableLoader.DoWork += new DoWorkEventHandler(AppWorker_DoWork);
			m_appVariableLoader.RunWorkerAsync(this);
			return m_appVariableList;
		}

		/// <summary>
		/// Gets firmware variable descriptions. Starts loading them in the background if not yet loaded.
		/// </summary>
		/// <returns>Loaded descriptions or null if not yet available.</returns>
		public SortedList<string, VariableDescription> GetFirmwareVariableDescriptions()
		{
			if (m_drive.CommunicationSettings.Model != DriveModel.Mondeo)
			{
				return null;
			}

			if (m_fwVariableList != null)
			{
				return m_fwVariableList;
			}

			if (m_fwVariableLoader != null)
			{
				if (m_fwVariableLoader.IsBusy)
				{
					return null;
				}
				m_fwVariableLoader = null;
			}

			m_fwVariableLoader = new BackgroundWorker();
			m_fwVariableLoader.DoWork += new DoWorkEventHandler(FWWorker_DoWork);
			m_fwVariableLoader.RunWorkerAsync(this);
			return m_fwVariableList;
		}

		/// <summary>
		/// Collects the numeric variables referenced from a table.
		/// </summary>
		/// <param name="module">Module of the table.</param>
		/// <param name="table">Table ID.</param>
		/// <returns>List of found variables.</returns>
		private List<VariableDescription> FindVariablesFromTable(int module, int table)
		{
			List<VariableDescription> variables = new List<VariableDescription>();
			DataTable dataTable = m_dataTableInterface.GetDataTable(module, table, true, Guid.NewGuid());
			if (dataTable != null)
			{
				for (int i = 0; i < dataTable.Rows.Count; i++)
				{
					VariableDescription variable = FindVariable(module, table, i + 1);
					if (variable != null && !variable.Name.StartsWith("-") && !variable.Name.StartsWith("[") && variable.Address != 0 && m_typeConverter.IsNumeric((int)variable.Type))
					{
						variables.Add(variable);
					}
				}
			}
			return variables;
		}

		/// <summary>
		/// Follows a row reference until a variable table row is found.
		/// </summary>
		/// <param name="module">Module of the row.</param>
		/// <param name="table">Table of the row.</param>
		/// <param name="row">Row number (1 based).</param>
		/// <returns>Variable description or null if not found.</returns>
		private VariableDescription FindVariable(int module, int table, int row)
		{
			DataTable dataTable = m_dataTableInterface.GetDataTable(module, table, true, Guid.NewGuid());
			if (dataTable != null)
			{
				if (table == 80 || table == 79)
				{
					VariableDescription variable = new FWVariableDescription();
					variable.Name = dataTable.Rows[row - 1]["VarName"].ToString();
					variable.Type = short.Parse(dataTable.Rows[row - 1]["Type"].ToString());
					variable.Address = uint.Parse(dataTable.Rows[row - 1]["Address"].ToString());
					variable.Module = module;
					variable.Table = table;
					variable.Row = row;
					return variable;
				}

				int varModule = int.Parse(dataTable.Rows[row - 1]["Var_MODULE"].ToString());
				int varTable = int.Parse(dataTable.Rows[row - 1]["Var_TABLE"].ToString());
				int varRow = int.Parse(dataTable.Rows[row - 1]["Var"].ToString());
				if (varModule != 0 && varTable != 0 && varRow != 0)
				{
					return FindVariable(varModule, varTable, varRow);
				}
			}
			return null;
		}

		/// <summary>
		/// Gets fault descriptions. Starts loading them in the background if not yet loaded.
		/// </summary>
		/// <returns>Loaded descriptions or null if not yet available.</returns>
		internal List<FaultDescription> GetFaultDescriptions()
		{
			if (m_drive.CommunicationSettings.Model != DriveModel.Mondeo)
			{
				return null;
			}

			if (m_faultDescriptions != null)
			{
				return m_faultDescriptions;
			}

			if (m_faultDescriptionLoader != null)
			{
				if (m_faultDescriptionLoader.IsBusy)
				{
					return null;
				}
				m_faultDescriptionLoader = null;
			}

			m_faultDescriptionLoader = new BackgroundWorker();
			m_faultDescriptionLoader.DoWork += new DoWorkEventHandler(FaultWorker_DoWork);
			m_faultDescriptionLoader.RunWorkerAsync(this);
			return m_faultDescriptions;
		}

		private void FWWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				DataTable tableList = m_dataTableInterface.GetDataTable(3, 92, true, Guid.NewGuid());
				if (tableList != null)
				{
					List<VariableDescription> variables = new List<VariableDescription>();
					for (int i = 0; i < tableList.Rows.Count; i++)
					{
						int module = int.Parse(tableList.Rows[i]["Table_MODULE"].ToString());
						int table = int.Parse(tableList.Rows[i]["Table_TABLE"].ToString());
						if (module != 0)
						{
							if (table == 0)
							{
								variables.AddRange(FindVariablesFromTable(module, 1));
								variables.AddRange(FindVariablesFromTable(module, 2));
								variables.AddRange(FindVariablesFromTable(module, 79));
								variables.AddRange(FindVariablesFromTable(module, 14));
							}
							else
							{
								variables.AddRange(FindVariablesFromTable(module, table));
							}
						}
					}

					SortedList<string, VariableDescription> sortedVariables = new SortedList<string, VariableDescription>();
					foreach (VariableDescription variable in variables)
					{
						if (!sortedVariables.ContainsKey(variable.Name))
						{
							sortedVariables.Add(variable.Name, variable);
						}
					}
					m_fwVariableList = sortedVariables;
				}
			}
			catch (Exception ex)
			{
				EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM25") + EventDefinitionManager.FormatException(ex.Message), DCTEvent.EventType.Warning));
			}
		}

		private void AppWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				DataTable varTable = m_dataTableInterface.GetDataTable(4, 80, true, Guid.NewGuid());
				if (varTable != null)
				{
					SortedList<string, VariableDescription> variables = new SortedList<string, VariableDescription>();
					for (int i = 0; i < varTable.Rows.Count; i++)
					{
						VariableDescription variable = new AppVariableDescription();
						variable.Name = varTable.Rows[i]["VarName"].ToString();
						variable.Type = short.Parse(varTable.Rows[i]["Type"].ToString());
						variable.Address = uint.Parse(varTable.Rows[i]["Address"].ToString());
						variable.Module = 4;
						variable.Table = 80;
						variable.Row = i + 1;
						if (!variables.ContainsKey(variable.Name) && !variable.Name.StartsWith("-") && !variable.Name.StartsWith("[") && variable.Address != 0 && m_typeConverter.IsNumeric((int)variable.Type))
						{
							variables.Add(variable.Name, variable);
						}
					}
					m_appVariableList = variables;
				}
			}
			catch (Exception ex)
			{
				EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM24") + EventDefinitionManager.FormatException(ex.Message), DCTEvent.EventType.Warning));
			}
		}

		private void FaultWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				DataTable faultTable = m_dataTableInterface.GetDataTable(31, 550, true, Guid.NewGuid());
				if (faultTable != null)
				{
					List<FaultDescription> faults = new List<FaultDescription>();
					foreach (DataRow row in faultTable.Rows)
					{
						FaultDescription fault = new FaultDescription();
						fault.Code = ushort.Parse(row["Code"].ToString());
						fault.ID = int.Parse(row["ID"].ToString());
						fault.Type = short.Parse(row["Type"].ToString());
						int nameModule = int.Parse(row["Name_MODULE"].ToString());
						int nameTable = int.Parse(row["Name_TABLE"].ToString());
						int nameRow = int.Parse(row["Name"].ToString());
						DataTable textTable = m_dataTableInterface.GetDataTable(nameModule, nameTable, true, Guid.NewGuid());
						if (textTable != null)
						{
							fault.Name = textTable.Rows[nameRow - 1]["Text"].ToString();
							faults.Add(fault);
						}
					}
					m_faultDescriptions = faults;
				}
			}
			catch (Exception ex)
			{
				EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM26") + EventDefinitionManager.FormatException(ex.Message), DCTEvent.EventType.Warning));
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes the DriveCommunication object.
		/// </summary>
		/// <param name="parentDrive">Parent drive of this object.</param>
		/// <param name="Communication">Communication initialization object.</param>
		/// <param name="userID">Initialized user identifier.</param>
		public DriveCommunication(Drive parentDrive, CommunicationManager Communication, int userID)
        {
            m_drive = parentDrive;
            m_userID = userID;

            m_TItimerCallback = new TimerCallback(TITimerEvent); // timer callback for updating fault value
            m_TItimer = new Timer(m_TItimerCallback);
            m_TItimer.Change(0, 10); // update timer at 100Hz

            m_comm = Communication.CommunicationObject;
            m_extMsgIntf = new ExternalMessageInterface2(Communication.CommunicationObject);

            m_extMsgIntf.ErrorReceivedEvent += new ExternalMessageInterface.EMIErrorEventHandler(EMIErrorHandler);

            int languageNumber = 0;
            int.TryParse(m_drive.CommunicationSettings.Info.MondeoVersionInfos.CurrentLanguageNumber, out languageNumber);
            m_dataTableInterface = new MondeoCommunicationHandler(m_extMsgIntf, userID, languageNumber);

            if (Communication.CommunicationObject is HMIMain)
            {
                HMIMain HMI = Communication.CommunicationObject as HMIMain;
                HMI.ACKTimeout = _HMIoptions.AckTimeoutMs;
                HMI.ResendCount = _HMIoptions.Retries;
                HMI.MessageSendDelay = _HMIoptions.MessageSendDelayMs;
                HMI.FrameReceivedEvent += new HMIMain.HMIFrameEventHandler(m_HMI_FrameReceivedEvent);
                HMI.FrameSentEvent += new HMIMain.HMIFrameEventHandler(m_HMI_FrameSentEvent);
                HMI.DebugInfoEvent += new HMIMain.HMIDebugInfoEventHandler(m_HMI_DebugInfoEvent);
                HMI.CommLinkObject.ErrorInfoEvent += new ErrorEventDelegate(CommLinkObject_ErrorInfoEvent);
            }
        }
		#endregion

		void TITimerEvent(object obj)
		{
			m_TItimerCount += 10;
			if (m_TItimerCount >= m_TITimeout)
			{
				m_TIOnline = false;
            }
        }

		private byte[] GetFile(string filePath)
		{
			FileActions fileAction = new FileActions(m_extMsgIntf);

			byte[] file = null;

			if (fileAction.GetFile(filePath, ref file))
			{
				return file;
			}
			
			return null;
		}

		
		private bool CompareArrays(byte[] first, byte[] second)
		{
			if (first.Length != second.Length)
			{
				return false;
			}

			for (int i = 0; i < first.Length; i++)
			{
				if (first[i] != second[i])
				{
					return false;
				}
			}

			return true;
		}


		private bool VisibleToDCT(DataRow row)
		{
			foreach (DataColumn column in row.Table.Columns)
			{
				if (column.ColumnName.Equals("Attributes"))
				{
					int val = 0;
					if (int.TryParse(row[column].ToString(), out val))
					{
						// if TABLE_SPECIAL or HID (hide)	
						if ((val & 0x1) != 0)
						{
							return false;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Launches a thread to collect menu structure from a drive.
		/// </summary>
		/// <param name="rootGroup">Root group that will contain the menu structure.</param>
		/// <param name="moduleID">ID of the loaded module.</param>
		/// <param name="tableID">ID of the loaded table.</param>
		/// <param name="downloadWholeTreeStructure">Determines if the structure will be loaded from drive.
		/// if false the structure will be loaded from drive when group is opened.</param>
		/// <param name="UseStoredInfo">Determines if info will be collected from drive before
		/// making a request... Not used in this context. Always set to false..</param>
		/// <returns>True if successful.</returns>
		public bool UploadGroupFromDrive(ref ItemGroup rootGroup, int moduleID, int tableID, ref bool downloadWholeTreeStructure, bool UseStoredInfo)
		{
			return UploadGroupFromDrive(ref rootGroup, moduleID, tableID, ref downloadWholeTreeStructure, UseStoredInfo, Guid.NewGuid());
		}

		/// <summary>
		/// Launches a thread to collect menu structure from a drive.
		/// </summary>
		/// <param name="rootGroup">Root group that will contain the menu structure.</param>
		/// <param name="moduleID">ID of the loaded module.</param>
		/// <param name="tableID">ID of the loaded table.</param>
		/// <param name="downloadWholeTreeStructure">Determines if the structure will be loaded from drive.
		/// if false the structure will be loaded from drive when group is opened.</param>
		/// <param name="UseStoredInfo">Determines if info will be collected from drive before
		/// making a request... Not used in this context. Always set to false..</param>
		/// <param name="sessionID">EMI session ID</param>
		/// <returns>True if successful.</returns>
		private bool UploadGroupFromDrive(ref ItemGroup rootGroup, int moduleID, int tableID, ref bool downloadWholeTreeStructure, bool UseStoredInfo, Guid sessionID)
		{
			try
			{
				bool useStoredInfo = UseStoredInfo;

				Dictionary<Int32, ItemGroup> groups = new Dictionary<Int32, ItemGroup>();				
				Dictionary<Int32, Item> items = new Dictionary<Int32, Item>();

				// force micro apps not to to use stored info.
				// some micro app vars have been deleted at runtime...
				// MUST ALWAYS MAKE A REQUEST!
				if (moduleID == 111 && tableID == 110 ||
					rootGroup.HasParentWithModuleTableNumber(111, 110))
				{
					useStoredInfo = false;
				}
				
                if (m_drive.CommunicationSettings.Model != DriveModel.Mondeo)
                {
                    MicroModuleType moduleType = MicroModuleType.NoModule;
                    switch (rootGroup.Module)
                    {
                        case 4:
                            moduleType = MicroModuleType.Application;
                            break;
                        case 70:
                            moduleType = MicroModuleType.System;
                            break;
                        case 45:
                            moduleType = MicroModuleType.Option;
                            break;
                    }

                    SetMicroCommunication(rootGroup.FlashHeaderBaseAddress, rootGroup.TableListBaseAddress, rootGroup.TableListTableCount, moduleType);
                }

				StoreDebugInfo("Loading group M" + moduleID.ToString() + " T" + tableID.ToString() + " from drive. Using stored info = " + useStoredInfo.ToString());

				if (GroupReadyEvent != null)
				{
					GroupReadyEvent(rootGroup);
				}
				
				// get the datatable and datarow for the item
				System.Data.DataTable dT = m_dataTableInterface.GetDataTable(moduleID, tableID, useStoredInfo, sessionID);
				rootGroup.DataTable = dT;

				string FlagvalueToConversionName = string.Empty;
				string FlagStringToConversionName = string.Empty;
				string slot = string.Empty;

				ItemGroup newgroup = null;
				Item newItem = null;
				int rowNumber = 0;

				if (m_drive.CommunicationSettings.Model != DriveModel.Mondeo)
				{
					for (int i = 0; i < dT.Rows.Count; i++)
                    {
                        DataRow currentRow = dT.Rows[i];                        
                        Element newElement = null;
                        byte letter = 0;

						if (Byte.TryParse(currentRow["Letter"].ToString(), out letter))
						{
							char type = Convert.ToChar(letter);

                            ItemAttribute typeAttribute = new ItemAttribute(m_drive, 0, 0, 0, "Letter");
                            typeAttribute.Value = type;

                            switch (type)
							{
								case '-':
								case 'P':
								case 'S':
									if (Convert.ToInt32(currentRow["Var"]) == 0)
									{
                                        newElement = this.AddHiddenItemToGroup(rootGroup, rootGroup.Module,
                                                                    1,
                                                                    Convert.ToInt32(currentRow["Var"]));
									}
									else
									{
                                        newElement = UploadItemFromDrive(rootGroup, rootGroup.Module,
									                                        1,
									                                        Convert.ToInt32(currentRow["Var"]),
									                                        useStoredInfo, sessionID);
									}
                                    if (newElement != null)
                                    {
                                        items.Add(i, (Item)newElement);
                                    }
									break;
								case 'V':
									if (Convert.ToInt32(currentRow["Var"]) == 0)
									{
                                        newElement = AddHiddenItemToGroup(rootGroup, rootGroup.Module,
                                                                    2,
																	Convert.ToInt32(currentRow["Var"]));
									}
									else
									{
                                        newElement = UploadItemFromDrive(rootGroup, rootGroup.Module,
                                                                    2,
                                                                    Convert.ToInt32(currentRow["Var"]),
                                                                    useStoredInfo, sessionID);
									}
                                    if (newElement != null)
                                    {
                                        items.Add(i, (Item)newElement);
                                    }
									break;
								case 'M':
									newgroup = new ItemGroup(m_drive, rootGroup.Module, Convert.ToInt32(currentRow["Var"]), 0);

									// optional parameter (Expert mode type menu)
									if (currentRow.Table.Columns.Contains("OptVar") &&
										Convert.ToInt32(currentRow["OptVar"]) != 0)
									{
										UploadAttributeFromDrive(newgroup, 0, 80,
																 Convert.ToInt32(currentRow["OptVar"]), "OptVar",
																 UseStoredInfo, sessionID);
									}
									groups.Add(i, newgroup);
									newgroup.GroupLoadedFromDrive = false;
                                    newElement = (Element)newgroup;
									break;
								default:
									newElement = AddHiddenItemToGroup(rootGroup, rootGroup.Module, 2, Convert.ToInt32(currentRow["Var"]));
									if (newElement != null)
									{
										items.Add(i, (Item)newElement);
									}
									break;
							}

                            if (newElement != null)
							{
                                if (currentRow.Table.Columns.Contains("TextIndex"))
                                {
                                    ItemAttribute attribute = new ItemAttribute(m_drive, 0, 0, 0, "MenuTextIndex");
                                    attribute.Value = currentRow["TextIndex"].ToString();
                                    newElement.AddElement(attribute);
                                }

                                if (currentRow.Table.Columns.Contains("Text"))
                                {
                                    ItemAttribute attribute = new ItemAttribute(m_drive, 0, 0, 0, "MenuText");
                                    attribute.Value = currentRow["Text"].ToString();
                                    newElement.AddElement(attribute);
                                }

								if (currentRow.Table.Columns.Contains("HelpText"))
								{
									ItemAttribute attribute = new ItemAttribute(m_drive, 0, 0, 0, "MenuHelpText");
									attribute.Value = currentRow["HelpText"].ToString();
									newElement.AddElement(attribute);
								}

								if (currentRow.Table.Columns.Contains("Help"))
								{
									ItemAttribute attribute = new ItemAttribute(m_drive, 0, 0, 0, "MenuHelp");
									attribute.Value = currentRow["Help"].ToString();
									newElement.AddElement(attribute);
								}

								newElement.AddElement(typeAttribute);
							}
							else
							{
								return false;
							}
						}
					}

					for (int i = 0; i < dT.Rows.Count; i++)
					{
						if (items.ContainsKey(i))
						{
							rootGroup.AddElement(items[i]);
						}
						if (groups.ContainsKey(i))
						{
							rootGroup.AddElement(groups[i]);
						}
					}

					foreach (Element elem in rootGroup.Children)
					{
						if (elem is ItemGroup)
						{
							if (!elem.Visible)
							{
								((ItemGroup)elem).GroupLoadedFromDrive = true;
							}
						}
					}
					rootGroup.GroupLoadedFromDrive = true;

					//Recursion for add group children
					foreach (Element elem in rootGroup.Children)
					{
						if (downloadWholeTreeStructure)
						{
							if (elem is ItemGroup && elem.Visible)
							{
								ItemGroup group = (ItemGroup)elem;
								if (!UploadGroupFromDrive(ref group, group.Module, group.Table, ref downloadWholeTreeStructure, useStoredInfo, sessionID))
								{
									return false;
								}
							}
						}
					}

					return true;
				}
				else
				{
                    for (int row = 0; row < dT.Rows.Count; row++)
                    {
                        DataRow currentRow = dT.Rows[row];
                        newgroup = null;
                        newItem = null;

                        //Read using datarows
                        foreach (DataColumn column in dT.Columns)
                        {
                            if (!column.ColumnName.ToString().Contains("_MODULE") &&
                                !column.ColumnName.ToString().Contains("_TABLE"))
                            {
                                FlagvalueToConversionName = currentRow[column].ToString();

                                //0 = zero value coming from data row
                                if (column.ColumnName.ToString() != "0")
                                {
                                    if (dT.Columns.Contains(column.ColumnName.ToString() + "_MODULE"))
                                    {
                                        FlagStringToConversionName = currentRow[column.ColumnName.ToString() + "_MODULE"].ToString();
                                    }

                                    if (dT.Columns.Contains(column.ColumnName.ToString() + "_TABLE"))
                                    {
                                        slot = currentRow[column.ColumnName.ToString() + "_TABLE"].ToString();
                                    }
                                    //Check if moduleN is 0 then give "MasterValue" n value

                                    if (FlagStringToConversionName.ToString() == "0")
                                    {
                                        FlagStringToConversionName = moduleID.ToString();
                                    }

                                    //If columnName is Var the do create ItemGroup or Item

                                    if (column.ColumnName.ToString() == "Var")
                                    {
                                        if (FlagvalueToConversionName == "0") //This creates ItemGroup
                                        {
                                            newgroup = new ItemGroup(m_drive, Convert.ToInt32(FlagStringToConversionName), Convert.ToInt32(slot), 0);
                                            if (newgroup != null)
                                            {
                                                groups.Add(row, newgroup);
                                            }

                                            if (CommUtils.WelvoviaDefinitions.IsDownloadableTable(Convert.ToInt32(slot),
                                                                                 Convert.ToInt32(FlagStringToConversionName)) &&
                                                VisibleToDCT(currentRow) && slot != "0")
                                            {
                                                newgroup.GroupLoadedFromDrive = false;
                                            }
                                            else
                                            {
                                                newgroup.GroupLoadedFromDrive = true;
                                            }
                                        }
                                        else //This creates items
                                        {
                                            // Upload item
                                            newItem = UploadItemFromDrive(rootGroup,
                                                                            Convert.ToInt32(FlagStringToConversionName),
                                                                            Convert.ToInt32(slot),
                                                                            Convert.ToInt32(FlagvalueToConversionName),
                                                                            useStoredInfo, sessionID);
                                            //Check if upload failed, then it does return (upload failed)
                                            if (newItem == null)
                                            {
                                                return false;
                                            }

                                            //New item to items
                                            items.Add(row, newItem);
                                        }
                                    }
                                    else if (FlagStringToConversionName != String.Empty && slot != String.Empty)
                                    {
                                        // Special treatment for "OWN MenuLink" overridden
                                        // e.g. Application vars
                                        if (FlagStringToConversionName == "-1" || FlagStringToConversionName == "65535")
                                        {
                                            short moduleSCUPDTable = Convert.ToInt16(slot);
                                            short moduleSCUPDRow = Convert.ToInt16(FlagvalueToConversionName);

                                            int module = moduleSCUPDTable << 16;
                                            module += moduleSCUPDRow & 0xFFFF;

                                            FlagvalueToConversionName = Convert.ToString(module);

                                            if (newgroup != null)
                                            {
                                                ItemAttribute attribute = new ItemAttribute(m_drive, moduleID, tableID, rowNumber, column.ColumnName.ToString());
                                                attribute.Value = FlagvalueToConversionName.ToString();
                                                newgroup.AddElement(attribute);
                                            }
                                            else if (newItem != null)
                                            {
                                                ItemAttribute attribute = new ItemAttribute(m_drive, moduleID, tableID, rowNumber, m_attributeMenuText + column.ColumnName.ToString());
                                                attribute.Value = FlagvalueToConversionName.ToString();
                                                newItem.AddElement(attribute);
                                            }
                                        }
                                        else if (slot != "0" && FlagvalueToConversionName != "0")
                                        {
                                            //these are for elements that have "own" moduleLink for an attribute or ConvPairTableIndex LinkExist
                                            if (newgroup != null)
                                            {
                                                UploadAttributeFromDrive(newgroup, Convert.ToInt32(FlagStringToConversionName),
                                                                         Convert.ToInt32(slot),
                                                                         Convert.ToInt32(FlagvalueToConversionName),
                                                                         column.ColumnName.ToString(), useStoredInfo, sessionID);
                                            }
                                            else if (newItem != null)
                                            {
                                                UploadAttributeFromDrive(newItem, Convert.ToInt32(FlagStringToConversionName),
                                                                         Convert.ToInt32(slot),
                                                                         Convert.ToInt32(FlagvalueToConversionName),
                                                                         m_attributeMenuText + column.ColumnName.ToString(), useStoredInfo, sessionID);
                                            }
                                        }
                                    }
                                    else if (newgroup != null)
                                    {
                                        //This one is if there aren't any special attributes or params
                                        ItemAttribute attribute = new ItemAttribute(m_drive, moduleID, tableID, rowNumber, m_attributeMenuText + column.ColumnName.ToString());
                                        attribute.Value = FlagvalueToConversionName.ToString();
                                        newgroup.AddElement(attribute);
                                    }
                                    else if (newItem != null)
                                    {
                                        ItemAttribute attribute = new ItemAttribute(m_drive, moduleID, tableID, rowNumber, m_attributeMenuText + column.ColumnName.ToString());
                                        attribute.Value = FlagvalueToConversionName.ToString();
                                        newItem.AddElement(attribute);
                                    }
                                    //reset values
                                    FlagvalueToConversionName = "";
                                    slot = "";
                                    FlagStringToConversionName = "";
                                }
                            }
                        } //foreach (DataColumn column in dT.Columns) END

                        rowNumber++;
                    } //for (int row = 0; row < dT.Rows.Count; row++) END

                    //Add groups and items
                    for (int row = 0; row < dT.Rows.Count; row++)
                    {
                        if (items.ContainsKey(row))
                        {
                            rootGroup.AddElement(items[row]);
                        }
                        if (groups.ContainsKey(row))
                        {
                            rootGroup.AddElement(groups[row]);
                        }
                    }

					if (m_loadAllVarsAtOnce == true)
					{
						List<Element> varAttributes = new List<Element>();
						varAttributes.AddRange(rootGroup.Children);
						foreach (Element element in rootGroup.Children.FindAll(e => !(e is ItemAttribute)))
						{
							varAttributes.AddRange(element.Children.FindAll(e => e is ItemAttribute));
						}
						// upload all table values at once.
						if (!GetValuesFromVarTable(varAttributes))
						{
							return false;
						}
					}

					foreach (Element elem in rootGroup.Children)
					{
						if (elem is ItemGroup)
						{
							if (elem.Visible == false)
							{
								((ItemGroup)elem).GroupLoadedFromDrive = true;
							}
						}
					}
					rootGroup.GroupLoadedFromDrive = true;

					foreach (Element elem in rootGroup.Children)
					{
						if (downloadWholeTreeStructure)
						{
							if (elem is ItemGroup)
							{
								if (elem.Visible == true)
								{
									ItemGroup group = (ItemGroup)elem;
									if (!UploadGroupFromDrive(ref group, group.Module, group.Table, ref downloadWholeTreeStructure, useStoredInfo, sessionID))
									{
										return false;
									}
								}
							}
						}
					}

					return true;
				}
			}
			catch (Exception e)
			{
				if (!(e is ThreadAbortException))
				{
					AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM15") + " (M=" + moduleID + ", T=" + tableID + ")" + EventDefinitionManager.FormatException(e.Message), m_drive.DriveName, DCTEvent.EventType.Error));
				}
				return false;
			}
		}

		/// <summary>
		/// Collects conversion pairs from the drive.
		/// </summary>
		/// <param name="moduleID">ID of conversion pair table.</param>
		/// <param name="tableID">ID of conversion pair table.</param>
		/// <param name="UseStoredInfo">Determines if informaion is collected from the drive
		/// or locally stored memory.</param>
		/// <param name="sessionID">EMI session ID</param>
		private void UploadConvPairTableFromDrive(int moduleID, int tableID, bool UseStoredInfo, Guid sessionID)
		{
			try
			{
				ConvPairTable ConvPairTable = new ConvPairTable(moduleID, tableID);

				if (UseStoredInfo == true)
				{
					if (m_drive.ConvPairTableStorage.GetConvPairTable(moduleID, tableID, ref ConvPairTable))
					{
						return;
					}
				}
				System.Data.DataTable dT = null;

				dT = m_dataTableInterface.GetDataTable(moduleID, tableID, UseStoredInfo, sessionID);

                if (m_drive.CommunicationSettings.Model != DriveModel.Mondeo)
                {
                    foreach (DataRow row in dT.Rows)
                    {
                        ConvPairTable.AddPair(Convert.ToInt32(row["Value"]), 0, 0, 0, Convert.ToString(row["Text"]), string.Empty);
                    }

                    m_drive.ConvPairTableStorage.AddConvPairTable(ConvPairTable);
                }
                else
                {
                    if (!dT.Columns.Contains("TextValue"))
                    {
                        dT.Columns.Add("TextValue");
                    }

                    string value = string.Empty;
                    foreach (DataRow row in dT.Rows)
                    {
                        value = string.Empty;
                        if (row["Text_MODULE"].ToString() == "0" && row["Text_TABLE"].ToString() == "0")
                        {
                            // no text
                        }
                        else
                        {
                            if (row["Text_MODULE"].ToString() == "0")
                            {
                                row["Text_MODULE"] = moduleID.ToString();
                            }

                            if (m_extMsgIntf.GetCellAsString(m_userID, Convert.ToInt32(row["Text_MODULE"]), Convert.ToInt32(row["Text_TABLE"]), Convert.ToInt32(row["Text"]), "Text", ref value))
                            {
                                row["TextValue"] = value;
                            }
                        }
                    }

                    if (!dT.Columns.Contains("VisibleLockValue"))
                    {
                        dT.Columns.Add("VisibleLockValue");
                    }

                    string value2 = string.Empty;
                    foreach (DataRow row in dT.Rows)
                    {
                        if (row.Table.Columns.Contains("VisibleLock"))
                        {
                            value2 = string.Empty;
                            if (row["VisibleLock_MODULE"].ToString() == "0")
                            {
                                row["VisibleLock_MODULE"] = moduleID.ToString();
                            }

                            if (row["VisibleLock_TABLE"].ToString() == "0")
                            {
                                row["VisibleLockValue"] = row["VisibleLock"];
                            }
                            else if (GetValueFromVarTableAsString(ref value2, Convert.ToInt32(row["VisibleLock_MODULE"]), Convert.ToInt32(row["VisibleLock_TABLE"]), Convert.ToInt32(row["VisibleLock"]), UseStoredInfo, sessionID))
                            {
                                row["VisibleLockValue"] = value2;
                            }
                        }
                    }

                    foreach (DataRow row in dT.Rows)
                    {
                        int module = 0;
                        int table = 0;
                        int var = 0;

                        if (dT.Columns.Contains("Text_MODULE")
                            && dT.Columns.Contains("Text_TABLE")
                            && dT.Columns.Contains("Text"))
                        {
                            int.TryParse(row["Text_MODULE"].ToString(), out module);
                            int.TryParse(row["Text_TABLE"].ToString(), out table);
                            int.TryParse(row["Text"].ToString(), out var);
                        }
                        ConvPairTable.AddPair(Convert.ToInt32(row["Value"]), module, table, var, Convert.ToString(row["TextValue"]), Convert.ToString(row["VisibleLockValue"]));
                    }

                    m_drive.ConvPairTableStorage.AddConvPairTable(ConvPairTable);
                }
			}
			catch (Exception e)
			{
				AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM16") + " (M=" + moduleID + ", T=" + tableID + ")" + EventDefinitionManager.FormatException(e.Message), m_drive.DriveName, DCTEvent.EventType.Error));
			}
		}
		
		/// <summary>
		/// Collects special format text from the drive.
		/// </summary>
		/// <param name="moduleID">ID of text table.</param>
		/// <param name="tableID">ID of text table</param>
		/// <param name="rowID">ID of text table</param>
		/// <param name="UseStoredInfo">Determines if informaion is collected from the drive
		/// or locally stored memory.</param>
		/// <param name="sessionID">EMI session ID</param>
		private void UploadSpecialFormatStringFromDrive(int moduleID, int tableID, int rowID, bool UseStoredInfo, Guid sessionID)
		{
			try
			{
				string formatterString = "";
				ItemAttribute attrib = new ItemAttribute(m_drive, moduleID, tableID, rowID, "Format");
				if (FindCorrectAttributeValue(ref attrib, moduleID, tableID, rowID, attrib.Name, 0, UseStoredInfo, sessionID))
				{
					foreach (AttributeValue child in attrib.Children)
					{
						if (child.Name.Equals("Text"))
						{
							formatterString = (string)child.Value;
						}
					}
				}
				m_drive.SDTFormatManager.AddFormatterString(moduleID, tableID, rowID, formatterString);
			}
			catch (Exception e)
			{
				AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM17") + " (M=" + moduleID + ", T=" + tableID + ", R=" + rowID + ")" + EventDefinitionManager.FormatException(e.Message), m_drive.DriveName, DCTEvent.EventType.Error));
			}
		}

		/// <summary>
		/// Collects special format text from the drive.
		/// </summary>
		/// <param name="moduleID">ID of text table.</param>
		/// <param name="tableID">ID of text table</param>
		/// <param name="rowID">ID of text table</param>
		/// <param name="UseStoredInfo">Determines if informaion is collected from the drive
		/// or locally stored memory.</param>
		/// <param name="sessionID">EMI session ID</param>
		private void UploadSpecialFormatTextFromDrive(int moduleID, int tableID, int rowID, bool UseStoredInfo, Guid sessionID)
		{
			try
			{
				string formatterText = "";
				ItemAttribute attrib = new ItemAttribute(m_drive, moduleID, tableID, rowID, "Text");
				if (FindCorrectAttributeValue(ref attrib, moduleID, tableID, rowID, attrib.Name, 0, UseStoredInfo, sessionID))
				{
					foreach (AttributeValue child in attrib.Children)
					{
						if (child.Name.Equals("Text"))
						{
							formatterText = (string)child.Value;
						}
					}
				}
				m_drive.SDTFormatManager.AddFormatterText(moduleID, tableID, rowID, formatterText);
			}
			catch (Exception e)
			{
				AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM18") + " (M=" + moduleID + ", T=" + tableID + ", R=" + rowID + ")" + EventDefinitionManager.FormatException(e.Message), m_drive.DriveName, DCTEvent.EventType.Error));
			}
		}

		/// <summary>
		/// Gets all min and max MTRs of an item, following its variable references.
		/// </summary>
		/// <param name="moduleID">ID of module.</param>
		/// <param name="tableID">ID of table.</param>
		/// <param name="rowID">ID of row.</param>
		/// <param name="min">List of found min MTRs.</param>
		/// <param name="max">List of found max MTRs.</param>
		/// <param name="useStoredInfo">Determines if informaion is collected from the drive
		/// or locally stored memory.</param>
		/// <param name="sessionID">EMI session ID.</param>
		private void FindAllItemMinMaxValues(int moduleID, int tableID, int rowID, ref List<clsMtr> min, ref List<clsMtr> max, bool useStoredInfo, Guid sessionID)
		{
			clsMtr MTR;
			if (GetItemAttributeMTR(moduleID, tableID, rowID, "Min", out MTR, useStoredInfo, sessionID))
			{
				AddToList(min, MTR);
			}
			if (GetItemAttributeMTR(moduleID, tableID, rowID, "Max", out MTR, useStoredInfo, sessionID))
			{
				AddToList(max, MTR);
			}

			int var_MODULE = 0;
			int var_TABLE = 0;
			int var = 0;

			GetItemAttributeMTRValue(moduleID, tableID, rowID, "Var", out var_MODULE, out var_TABLE, out var, useStoredInfo, sessionID);
			if (var_TABLE != 0)
			{
				if (var_MODULE == 0)
				{
					var_MODULE = moduleID;
				}
				//check for ones locked to tools for example
				if (var_MODULE > 0 && var_MODULE != 0xFFFF)
				{
					FindAllItemMinMaxValues(var_MODULE, var_TABLE, var, ref min, ref max, useStoredInfo, sessionID);
				}
			}
		}

		/// <summary>
		/// Finds an item attribute MTR. 
		/// Searches all variables until it gets them all or none.
		/// Attempt to imitate how drive FW works. Ie. only needs one valid MTR.
		/// </summary>
		/// <param name="moduleID">ID of module.</param>
		/// <param name="tableID">ID of table.</param>
		/// <param name="rowID">ID of row.</param>
		/// <param name="value">Value MTR of the attribute.</param>
		/// <param name="useStoredInfo">Determines if informaion is collected from the drive
		/// or locally stored memory.</param>
		/// <param name="sessionID">EMI session ID.</param>
		/// <returns>True if succesful.</returns>
		private bool FindItemAttributeMTR(int moduleID, int tableID, int rowID, ref clsMtr value, string MTR, bool useStoredInfo, Guid sessionID)
		{
			value = null;
			if (GetItemAttributeMTR(moduleID, tableID, rowID, MTR, out value, useStoredInfo, sessionID))
			{
				return true;
			}

			int var_MODULE = 0;
			int var_TABLE = 0;
			int var = 0;

			GetItemAttributeMTRValue(moduleID, tableID, rowID, "Var", out var_MODULE, out var_TABLE, out var, useStoredInfo, sessionID);
			if (var_TABLE != 0)
			{
				if (var_MODULE == 0)
				{
					var_MODULE = moduleID;
				}
				//check for ones locked to tools for example
				if (var_MODULE > 0 && var_MODULE != 0xFFFF)
				{
					return FindItemAttributeMTR(var_MODULE, var_TABLE, var, ref value, MTR, useStoredInfo, sessionID);
				}
			}

			return false;
		}

		/// <summary>
		/// Adds a variable to the variable list.
		/// If variable already exists the function will return without adding.
		/// </summary>
		/// <param name="MTRs">Variable list.</param>
		/// <param name="MTR">Variable to be added to the list.</param>
		private void AddToList(List<clsMtr> MTRs, clsMtr MTR)
		{
			if (MTRs.Exists(x => x.m_Module == MTR.m_Module && x.m_Table == MTR.m_Table && x.m_Row == MTR.m_Row))
			{
				return;
			}

			MTRs.Add(MTR);
		}

		/// <summary>
		/// Gets an attribute value mtr.
		/// </summary>
		/// <param name="moduleID">ID of module.</param>
		/// <param name="tableID">ID of table.</param>
		/// <param name="rowID">ID of row.</param>
		/// <param name="attributeName">Name of the attribute.</param>
		/// <param name="module">MTR module.</param>
		/// <param name="table">MTR table.</param>
		/// <param name="row">MTR row.</param>
		/// <param name="useStoredInfo">Determines if informaion is collected from the drive
		/// or locally stored memory.</param>
		/// <param name="sessionID">EMI session ID.</param>
		private void GetItemAttributeMTRValue(int moduleID, int tableID, int rowID, string attributeName, out int module, out int table, out int row, bool useStoredInfo, Guid sessionID)
		{
			DataRow dR = m_dataTableInterface.GetDataTableRow(moduleID, tableID, rowID, useStoredInfo, sessionID);
			module = 0;
			table = 0;
			row = 0;

			if (!dR.Table.Columns.Contains(attributeName + "_MODULE") || !int.TryParse(dR[attributeName + "_MODULE"].ToString(), out module))
			{
				module = 0;
			}
			if (!dR.Table.Columns.Contains(attributeName + "_TABLE") || !int.TryParse(dR[attributeName + "_TABLE"].ToString(), out table))
			{
				table = 0;
			}
			if (!dR.Table.Columns.Contains(attributeName) || !int.TryParse(dR[attributeName].ToString(), out row))
			{
				row = 0;
			}
		}

		/// <summary>
		/// Gets attribute value MTR.
		/// </summary>
		/// <param name="moduleID">ID of module.</param>
		/// <param name="tableID">ID of table.</param>
		/// <param name="rowID">ID of row.</param>
		/// <param name="attributeName">Attribute name.</param>
		/// <param name="MTR">MTR value of the attribute.</param>
		/// <param name="useStoredInfo">Determines if informaion is collected from the drive
		/// or locally stored memory.</param>
		/// <param name="sessionID">EMI session ID.</param>
		/// <returns>True if succesfull.</returns>
		private bool GetItemAttributeMTR(int moduleID, int tableID, int rowID, string attributeName, out clsMtr MTR, bool useStoredInfo, Guid sessionID)
		{
			MTR = new clsMtr();
			DataRow dR = m_dataTableInterface.GetDataTableRow(moduleID, tableID, rowID, useStoredInfo, sessionID);
			if (dR != null)
			{
                int module = 0;
                int table = 0;
                int row = 0;
                bool retVal = true;
                retVal = dR.Table.Columns.Contains(attributeName + "_MODULE") && int.TryParse(dR[attributeName + "_MODULE"].ToString(), out module);
                if (retVal)
				{
                    retVal = dR.Table.Columns.Contains(attributeName + "_TABLE") && int.TryParse(dR[attributeName + "_TABLE"].ToString(), out table);
                }
                if (retVal)
				{
                    retVal = dR.Table.Columns.Contains(attributeName) && int.TryParse(dR[attributeName].ToString(), out row);
                }
                if (retVal)
				{
					if(module == 0)
					{
                        if (table == 0)
                        {
                            // for instance Decimal Symbol doesn't use _MODULE _TABLE since it's always the same. 0 row should point to ".".
                            return false;
                        }
						else
						{
							module = moduleID;
						}
					}
					MTR = new clsMtr(module, table, row);

					// ignore 0x00 0x00 and 0xFF 0xFF
					if (table != 0 && module > 0 && module != 0xFFFF)
					{
						ItemAttribute attribute = new ItemAttribute(m_drive, module, table, row, attributeName);
						if (FindCorrectAttributeValue(ref attribute, module, table, row, attribute.Name, 0, useStoredInfo, sessionID))
						{
							MTR = new clsMtr(attribute.Module, attribute.Table, attribute.Row);
						}
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Creates attributes from MTR lists and sorts them by value.
		/// </summary>
		/// <param name="MTRs">List of MTRs to create and sort.</param>
		/// <param name="attributeName">Name of the attribute.</param>
		/// <returns></returns>
		private List<Element> CreateAttributesAndSort(List<clsMtr> MTRs, string attributeName)
		{
			List<Element> attributes = new List<Element>();

			// get attributes from MTRS
			foreach (clsMtr MTR in MTRs)
			{
				ItemAttribute attribute = new ItemAttribute(m_drive, MTR.m_Module, MTR.m_Table, MTR.m_Row, attributeName);
				attributes.Add(attribute);

				// 0xFF, 0xFF denotes FieldBusVariableTable
				if (MTR.m_Module == -1 || MTR.m_Module == 65535)
				{
					try
					{
						int moduleSCUPDTable = Convert.ToInt32(MTR.m_Table);
						int moduleSCUPDRow = Convert.ToInt32(MTR.m_Row);

						int module = moduleSCUPDTable << 16;
						module += moduleSCUPDRow & 0xFFFF;

						attribute.Value = module.ToString();

					}
					catch(Exception e)
					{
						AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM19") + attribute.Name.ToString() + EventDefinitionManager.FormatException(e.Message), m_drive.DriveName, DCTEvent.EventType.Error));
						attribute.Value = "Error";
					}
				}
			}

			GetValuesFromVarTable(attributes);
			// sorted by value
			attributes.Sort((e1, e2) => Convert.ToInt32(((ItemAttribute)e1).Value).CompareTo(Convert.ToInt32(((ItemAttribute)e2).Value)));
			return attributes;
		}

		/// <summary>
		/// Downloads a single item from drive.
		/// </summary>
		/// <param name="rootGroup">Root group the new item will belong to.</param>
		/// <param name="moduleID">ID of module.</param>
		/// <param name="tableID">ID of table.</param>
		/// <param name="rowID">ID of row.</param>
		/// <param name="UseStoredInfo">Determines if informaion is collected from the drive
		/// or locally stored memory.</param>
		/// <param name="sessionID">EMI session ID.</param>
		/// <returns>Created item.</returns>
		private Item UploadItemFromDrive(ItemGroup rootGroup, int moduleID, int tableID, int rowID, bool UseStoredInfo, Guid sessionID)
		{
			try
			{
				if (m_abortLoading)
				{
					return null;
				}

				string FlagvalueToConversionName = string.Empty;
				string FlagStringToConversionName = string.Empty;
				string slot = string.Empty;
				string columnName = string.Empty;

				DataRow currentRow = m_dataTableInterface.GetDataTableRow(moduleID, tableID, rowID, UseStoredInfo, sessionID);

				Item newItem = new Item(m_drive, moduleID, tableID, rowID);

				if (m_drive.CommunicationSettings.Model != DriveModel.Mondeo)
				{
					foreach (DataColumn column in currentRow.Table.Columns)
					{
						if (m_abortLoading)
						{
							return null;
						}

                        //Check if hidden parameter
                        if (currentRow.Table.Columns.Contains(column.ColumnName + "Table"))
						{
							if (Convert.ToInt16(currentRow[column.ColumnName + "Table"]) != 0xFF)
							{
								UploadAttributeFromDrive(newItem, 0,
														 Convert.ToInt32(currentRow[column.ColumnName + "Table"]),
														 Convert.ToInt32(currentRow[column]), column.ColumnName.ToString(), UseStoredInfo, sessionID);
								continue;
							}
						}
						//if "parametertable and var"
                        else if (column.ColumnName.ToString() == "UnitCPVar")
						{
                            if (Convert.ToInt16(currentRow["UnitCPVar"]) == 0)
							{
								continue;
							}

                            UploadAttributeFromDrive(newItem, 0, 80,
													 Convert.ToInt32(currentRow["UnitCPVar"]), column.ColumnName.ToString(),
													 UseStoredInfo, sessionID);
							continue;
						}

                        ItemAttribute attribute = new ItemAttribute(m_drive, moduleID, tableID, rowID, column.ColumnName.ToString());
                        if (column.ColumnName.ToString() == "UnitText" ||
							column.ColumnName.ToString() == "UnitTextIndex")
						{
                            if (currentRow.Table.Columns.Contains("UnitCPVar") &&
								Convert.ToInt16(currentRow["UnitCPVar"]) != 0)
							{
                                UploadConvPairTableFromDrive(moduleID, Convert.ToInt16(currentRow["UnitTextIndex"]),
															 UseStoredInfo, sessionID);
							}

                            AttributeValue values = new AttributeValue(m_drive, moduleID, tableID, rowID, "Text", currentRow[column].ToString());

							attribute.AddElement(values);
						}
						else
						{
							attribute.Value = currentRow[column].ToString();
						}

						newItem.AddElement(attribute);
					}

					return newItem;
				}

				foreach (DataColumn column in currentRow.Table.Columns)
				{
					if (m_abortLoading)
					{
						return null;
					}

					if (currentRow.Table.Columns.IndexOf(column) != 0)
					{
						columnName = currentRow.Table.Columns[currentRow.Table.Columns.IndexOf(column) - 1].ColumnName;
					}

					if (column.ColumnName.ToString().Contains("_MODULE"))
					{
						FlagStringToConversionName = currentRow[column].ToString();
					}
					else if (column.ColumnName.ToString().Contains("_TABLE"))
					{
						slot = currentRow[column].ToString();
						if (column.ColumnName.ToString().Contains("ConvPairTable") ||
							column.ColumnName.ToString().Contains("UnitConvPair") ||
							column.ColumnName.ToString().Contains("ActStateConvPair"))
						{
							//adding attributes for convpairtables
							if (slot.ToString() != "0")
							{
								if (FlagStringToConversionName.ToString() == "0")
								{
									FlagStringToConversionName = moduleID.ToString();
								}
                                ItemAttribute attribute = new ItemAttribute(m_drive, Convert.ToInt32(FlagStringToConversionName),
															  Convert.ToInt32(slot), 0,
                                                              column.ColumnName.ToString().Substring(0, column.ColumnName.ToString().Length - 6));
								attribute.Value = 0;
								newItem.AddElement(attribute);

								UploadConvPairTableFromDrive(Convert.ToInt32(FlagStringToConversionName),
															 Convert.ToInt32(slot), UseStoredInfo, sessionID);
							}

							//reset values
							FlagvalueToConversionName = string.Empty;
							slot = string.Empty;
							FlagStringToConversionName = string.Empty;
						}
					}
					else
					{
						FlagvalueToConversionName = currentRow[column].ToString();

						if (!columnName.Contains(column.ColumnName))
						{
							FlagStringToConversionName = slot = string.Empty;
						}

						//0 = zero value coming from data row
						if (column.ColumnName.ToString() != "0")
						{
							//this queries min max values if table is not var nor para table
							if (FlagStringToConversionName == "0" && slot == "0" && FlagvalueToConversionName == "0")
							{
								clsMtr value = new clsMtr();
								if (FindItemAttributeMTR(moduleID, tableID, rowID, ref value, column.ColumnName.ToString(), UseStoredInfo, sessionID))
								{
									FlagStringToConversionName = value.m_Module.ToString();
									slot = value.m_Table.ToString();
									FlagvalueToConversionName = value.m_Row.ToString();
								}
							}

							//if moduleN is 0 then give "MasterValue" n value
							if (FlagStringToConversionName.ToString() == "0")
							{
								FlagStringToConversionName = moduleID.ToString();
							}

							if (FlagStringToConversionName != string.Empty && slot != string.Empty)
							{
								//Scope min and max are values
								//0xFF, 0xFF denotes FieldBusVariableTable
								if (FlagStringToConversionName == "-1" || FlagStringToConversionName == "65535")
								{
                                    ItemAttribute attribute = new ItemAttribute(m_drive, moduleID, tableID, rowID, column.ColumnName.ToString());
                                    
									try
									{
										int moduleSCUPDTable = Convert.ToInt32(slot);
										int moduleSCUPDRow = Convert.ToInt32(FlagvalueToConversionName);
										int module = moduleSCUPDTable << 16;
										module += moduleSCUPDRow & 0xFFFF;
										FlagvalueToConversionName = Convert.ToString(module);
										attribute.Value = FlagvalueToConversionName.ToString();

									}
									catch (Exception e)
									{
										AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM19") + attribute.Name.ToString() + EventDefinitionManager.FormatException(e.Message), m_drive.DriveName, DCTEvent.EventType.Error));
                                        attribute.Value = "Error";
									}

									// Load special format handling strings because format conversions are dependent of them
									if (attribute.Name == "Format")
									{
										byte format = 0;
										if (Byte.TryParse(attribute.Value.ToString(), out format) && format < 10)
										{
											LoadSpecialFormatHandler(format);
										}
									}

									newItem.AddElement(attribute);
								}
									//Parameter and Variable attributes
								else if (slot != "0" &&
										FlagvalueToConversionName != "")
								{
									UploadAttributeFromDrive(newItem,
															 Convert.ToInt32(FlagStringToConversionName),
															 Convert.ToInt32(slot),
															 Convert.ToInt32(FlagvalueToConversionName),
															 column.ColumnName.ToString(), UseStoredInfo, sessionID)
										;
								}
							}
							else
							{
								//This one is if there aren't any special attributes or params
                                ItemAttribute attribute = new ItemAttribute(m_drive, moduleID, tableID, rowID, column.ColumnName.ToString());
                                
								attribute.Value = FlagvalueToConversionName.ToString();                                

								// Load special format handling strings because format conversions are dependent of them
								if (attribute.Name == "Format")
								{
									byte format = 0;
									if (Byte.TryParse(attribute.Value.ToString(), out format) && format < 10)
									{
										LoadSpecialFormatHandler(format);
									}
								}

								newItem.AddElement(attribute);
							}
							//reset values
							FlagvalueToConversionName = string.Empty;
							slot = string.Empty;
							FlagStringToConversionName = string.Empty;
						}
					}
				}

				#region CheckMINandMAX for Items
				try
				{
					List<clsMtr> MIN = new List<clsMtr>();
					List<clsMtr> MAX = new List<clsMtr>();
					FindAllItemMinMaxValues(newItem.Module, newItem.Table, newItem.Row, ref MIN, ref MAX, UseStoredInfo,
											sessionID);

					if (MIN.Count > 0)
					{
						List<Element> MINVARS = CreateAttributesAndSort(MIN, "Min");
						newItem.ReplaceAttribute((ItemAttribute)MINVARS[MINVARS.Count - 1]);
					}

					if (MAX.Count > 0)
					{
						List<Element> MAXVARS = CreateAttributesAndSort(MAX, "Max");
						newItem.ReplaceAttribute((ItemAttribute)MAXVARS[0]);
					}
				}
				catch (Exception e)
				{
					EventStorage.AddEvent(
										   new DCTEvent("Min/Max parser problem." +
														EventDefinitionManager.FormatException(e.Message),
														m_drive.DriveName, DCTEvent.EventType.Warning));
				}
				#endregion

				return newItem;
			}
			catch (Exception e)
			{
				AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM20") + " (M=" + moduleID + ", T=" + tableID + ", R=" + rowID + ")" + EventDefinitionManager.FormatException(e.Message), m_drive.DriveName, DCTEvent.EventType.Error));
				return null;
			}
		}

		/// <summary>
		/// Collects a single attribute from a drive and adds it to the parent element.
		/// If attribute already exists in parent, replaces the attribute.
		/// Attributes are used by elements and contain values only i.e. values are not read
		/// from the drive when this function is called.
		/// Once the attribute is found it will be determined if its a public, device or
		/// custom formats and a value will be read from the drive accordingly.
		/// Also built in macros such as _vars__, _tables__ will be read from the drive.
		/// </summary>
		/// <param name="parent">Element to which the attribute will be added.</param>
		/// <param name="moduleID">ID of table where the item is.</param>
		/// <param name="tableID">ID of table where the item is.</param>
		/// <param name="rowID">ID of table where the item is.</param>
		/// <param name="name">Name of the attribute.</param>
		/// <param name="UseStoredInfo">Determines if informaion is collected from the drive
		/// or locally stored memory.</param>
		private void UploadAttributeFromDrive(Element parent, int moduleID, int tableID, int rowID, string name, bool UseStoredInfo, Guid sessionID)
		{
			// abort if group and abort loading..
			if (m_abortLoading && !(parent is ItemGroup))
            {
                return;
            }
			string elementType = string.Empty;
			if (parent is ItemGroup)
			{
				elementType = "group";
			}
			else if (parent is Item)
			{
				elementType = "item ID" + ((Item)parent).ItemID;
			}
			else
			{
				elementType = "element";
			}

			StoreDebugInfo("Loading attribute to " + elementType + ", M" + parent.Module + ", T" + parent.Table + ", R" + parent.Row + ", from M" + moduleID.ToString() + ", T" + tableID.ToString() + ", R" + rowID.ToString() + ", name " + name + ".");

			try
			{
				ItemAttribute attribute = new ItemAttribute(m_drive, moduleID, tableID, rowID, name);

				if (!FindCorrectAttributeValue(ref attribute, moduleID, tableID, rowID, name, 0, UseStoredInfo, sessionID))
				{
					throw(new Exception("Failed to find attribute."));
				}

				// Load special format handling strings because format conversions are dependent of them
				Byte format = 0;
				if (attribute.Name == "Format" && attribute.Value != null && Byte.TryParse(attribute.Value.ToString(), out format) && format < 10)
				{
					LoadSpecialFormatHandler(format);
				}

				parent.AddElement(attribute);
			}
			catch (Exception e)
			{
				AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM21") + "(" + elementType + ", M=" + parent.Module + ", T=" + parent.Table + ", R=" + parent.Row + ") " + EventDefinitionManager.FormatException(e.Message), m_drive.DriveName, DCTEvent.EventType.Warning));
			}
		}

		/// <summary>
		/// Finds the correct vale for an attribute. The attribute is searched until a non
		/// attribute or non-reference value (i.e. const value) is found.
		/// Once the attribute is found it will be determined if its a public, device or
		/// custom formats and a value will be read from the drive accordingly.
		/// Also built in macros such as _vars__, _tables__ will be read from the drive.
		/// </summary>
		/// <param name="attribute">Attribute to be found.
		/// Special format strings need to be loaded before this function is called.</param>
		/// <param name="moduleID">ID of table where the item is.</param>
		/// <param name="tableID">ID of table where the item is.</param>
		/// <param name="rowID">ID of table where the item is.</param>
		/// <param name="circularCounter">Circualr loop counter.</param>
		/// <param name="name">Name of the attribute.</param>
		/// <param name="UseStoredInfo">Determines if informaion is collected from the drive
		/// or locally stored memory.</param>
		/// <returns>True if value found. False if value was not found.
		/// If value was not found the attribute will not be changed.</returns>
		private bool FindCorrectAttributeValue(ref ItemAttribute attribute, int moduleID, int tableID, int rowID, string name, int circularCounter, bool UseStoredInfo, Guid sessionID)
		{
			try
			{
				if (circularCounter >= 8)
				{
					throw(new Exception("Circular reference found from M" + moduleID + " T" + tableID + " R" + rowID + " name " + name + "."));
				}

				// remove menu tag, because it's not WELVOVIA tag and it calls this function too..
				string realName = name.Replace(m_attributeMenuText, "");
				switch (realName)
				{
					case "Format":
						if (CommUtils.WelvoviaDefinitions.IsTextTable(tableID))
						{
							if (GetValueFromTextTable(ref attribute, moduleID, tableID, rowID, UseStoredInfo, sessionID))
							{
								if (attribute.Children.Count > 0)
								{
									string formatString = ((AttributeValue)attribute.Children[0]).Value.ToString();

									FormatRuleManager tempManager = new FormatRuleManager(m_drive.SDTFormatManager, formatString);
									foreach (FormatRule rule in tempManager.Rules)
									{
										int linkModule = 0;
										int linkTable = 0;
										int row = 0;
										int linkAmount;
										for (linkAmount = rule.ConvPairLinkAmount; linkAmount > 0; linkAmount--)
										{
											rule.GetConvPairLink(linkAmount, ref linkModule, ref linkTable);
											UploadConvPairTableFromDrive(linkModule, linkTable, UseStoredInfo, sessionID);
										}
										if (rule.GetTextLink(ref linkModule, ref linkTable, ref row))
										{
											UploadSpecialFormatTextFromDrive(linkModule, linkTable, row, UseStoredInfo, sessionID);
										}
										for (linkAmount = rule.FormatLinkAmount; linkAmount > 0; linkAmount--)
										{
											rule.GetFormatLink(linkAmount, ref linkModule, ref linkTable, ref row);
											UploadSpecialFormatStringFromDrive(linkModule, linkTable, row, UseStoredInfo, sessionID);
										}
									}
								}
								return true;
							}
							return false;
						}
						//If ID is variable or parameter id then get value from the variable or parameter table
						if (tableID == 80 || tableID == 79)
						{
							return GetValueFromVarTable(ref attribute, moduleID, tableID, rowID, UseStoredInfo, sessionID);
						}
						break;
					case "Var":
					case "OptVar":
					case "UnitCPVar":
					case "VisibleLock":
					case "ActualState":
					case "Conceal":
					case "Min":
					case "Max":
						if (tableID == 80 || tableID == 79)
						{
							if (GetValueFromVarTable(ref attribute, moduleID, tableID, rowID, UseStoredInfo, sessionID))
							{
								return true;
							}
							return false;
						}
						break;
					case "Text":
					case "UnitText":
						if (CommUtils.WelvoviaDefinitions.IsTextTable(tableID))
						{
							return GetValueFromTextTable(ref attribute, moduleID, tableID, rowID, UseStoredInfo, sessionID);
						}
						break;
				}

				DataRow dR = m_dataTableInterface.GetDataTableRow(moduleID, tableID, rowID, UseStoredInfo, sessionID);

				//If ID is Const type
				if (IsConstTable(dR))
				{
					return ParseValueFromConstTable(ref attribute, moduleID, tableID, rowID, dR);
				}

				//If ID is Text type
				if (CommUtils.WelvoviaDefinitions.IsTextTable(tableID))
				{
					return GetValueFromTextTable(ref attribute, moduleID, tableID, rowID, UseStoredInfo, sessionID);
				}

				//if ID is Parameter Type or Variable Type        
				string module = string.Empty;
				string table = string.Empty;
				string var = string.Empty;

				foreach (DataColumn column in dR.Table.Columns)
				{
					if (column.ColumnName == "Var_MODULE")
					{
						module = dR[column].ToString();
					}
					else if (column.ColumnName == "Var_TABLE")
					{
						table = dR[column].ToString();
					}
					else if (column.ColumnName == "Var")
					{
						var = dR[column].ToString();
					}
				}

				//if data is in ROM for master, basically this means numbers
				if (module == string.Empty || module == "0" && table == "0")
				{
					attribute.Value = var;
					return true;
				}

				//if data is in master RAM
				if (module == "-1" || module == "65535")
				{
					try
					{
						int moduleSCUPDTable = Convert.ToInt32(table);
						int moduleSCUPDRow = Convert.ToInt32(var);

						int module2 = moduleSCUPDTable << 16;
						module2 += moduleSCUPDRow & 0xFFFF;

						attribute.Value = module2.ToString();
					}
                    catch (Exception e)
                    {
                        AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM19") + name + EventDefinitionManager.FormatException(e.Message), m_drive.DriveName, DCTEvent.EventType.Error));
                        attribute.Value = "Error";
                        return false;
                    }

					return true;
				}
				//if zero then give module value ID value
				if (module == "0")
				{
					module = moduleID.ToString();
				}

				// try again
				return FindCorrectAttributeValue(ref attribute, Convert.ToInt32(module), Convert.ToInt32(table),
													Convert.ToInt32(var), name, circularCounter + 1, UseStoredInfo, sessionID);
			}
			catch (Exception e)
			{
				throw(new Exception("Could not find attribute value M" + moduleID + " T" + tableID + " R" + rowID + " name " +
								   name + ". " + e.Message));
			}
		}

		/// <summary>
		/// Checks of a data row has the parameters required to determine of an item is a Const item.
		/// </summary>
		/// <param name="row">Data row.</param>
		/// <returns>True if item is const type.</returns>
		private bool IsConstTable(DataRow row)
		{
			foreach (DataColumn column in row.Table.Columns)
			{
				if (column.ColumnName == "Value")
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Parses EN/SFS item structure to attributes.
		/// These attributed will also be attributes of the parent element.
		/// </summary>
		/// <param name="attribute">Attribute to add to.</param>
		/// <param name="moduleID">Module ID.</param>
		/// <param name="tableID">Table ID.</param>
		/// <param name="rowID">Row ID.</param>
		/// <param name="row">Data row.</param>
		/// <returns>True if parsing was successful.</returns>
		private bool ParseValueFromConstTable(ref ItemAttribute attribute, int moduleID, int tableID, int rowID, DataRow row)
		{
			foreach (DataColumn column in row.Table.Columns)
			{
				AttributeValue attr = new AttributeValue(m_drive, moduleID, tableID, rowID, column.ColumnName.ToString(), row[column].ToString());
				attribute.AddElement(attr);
			}

			byte[] value =  null;

			if (m_typeConverter.IsSpecialType(Convert.ToInt32(row["Type"])) &&
				GetItemValueAsArrayForSpecialType(moduleID, tableID, rowID, Convert.ToInt32(row["Type"]), ref value))
			{
				attribute.Value = value;
				return true;
			}
			else if (m_extMsgIntf.GetParameterValue(m_userID, moduleID, tableID, rowID, m_typeConverter.GetIECSize(Convert.ToInt32(row["Type"])), ref value))
			{
                string newValue = string.Empty;
				if (m_typeConverter.ConvertToType(value, Convert.ToInt32(row["Type"]), ref newValue))
				{
					attribute.Value = newValue;
					return true;
				}
			}

			attribute.Value = row["Value"].ToString();
			StoreDebugInfo("Const M" + moduleID.ToString() + ", T" + tableID.ToString() + ", R" + rowID.ToString() + ", value " + attribute.Value + ".");
			return true;
		}

		/// <summary>
		/// Handles variable table attributes.
		/// </summary>
		/// <param name="value">Value that is being collected from drive.</param>
		/// <param name="moduleID">ID of table.</param>
		/// <param name="tableID">ID of table.</param>
		/// <param name="rowID">ID of table.</param>
		/// <param name="UseStoredInfo">Determines if informaion is collected from the drive
		/// or locally stored memory.</param>
		/// <returns>True if successful.</returns>
		private bool GetValueFromVarTableAsString(ref string value, int moduleID, int tableID, int rowID, bool UseStoredInfo, Guid sessionID)
		{
			int varType = 0;
			int varAddress = 0;

			if ((tableID != 80) && (tableID != 79))
			{
				return false;
			}

			DataRow dR = m_dataTableInterface.GetDataTableRow(moduleID, tableID, rowID, UseStoredInfo, sessionID);
			varType = Convert.ToInt32(dR["Type"]);
            varAddress = Convert.ToInt32(dR["Address"]);

			if (GetItemValueAsString(moduleID, tableID, rowID, varType, ref value))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Handles variable table attributes.
		/// </summary>
		/// <param name="attribute">Attribute that is being collected from drive.</param>
		/// <param name="moduleID">ID of table.</param>
		/// <param name="tableID">ID of table.</param>
		/// <param name="rowID">ID of table.</param>
		/// <param name="UseStoredInfo">Determines if informaion is collected from the drive
		/// or locally stored memory.</param>
		/// <returns>True if successful.</returns>
		private bool GetValueFromVarTable(ref ItemAttribute attribute, int moduleID, int tableID, int rowID, bool UseStoredInfo, Guid sessionID)
		{
		    string value = string.Empty;
			attribute.SetMTR(moduleID, tableID, rowID);
			int varType = 0;
			int varAddress = 0;

			DataRow dR = m_dataTableInterface.GetDataTableRow(moduleID, tableID, rowID, UseStoredInfo, sessionID);
			
			foreach (DataColumn column in dR.Table.Columns)
			{
				AttributeValue element = new AttributeValue(m_drive, moduleID, tableID, rowID, column.ColumnName.ToString(), dR[column].ToString());
				attribute.AddElement(element);
			}

			varType = Convert.ToInt32(dR["Type"]);
			varAddress = Convert.ToInt32(dR["Address"]);

            if (m_drive.CommunicationSettings.Model == DriveModel.Mondeo)
			{
				// Variables have already been loaded during download
				if (m_loadAllVarsAtOnce)
				{
					return true;
				}

				if (!m_typeConverter.IsSpecialType(varType))
				{
                    string stringValue = "";
                    if (GetItemValueAsString(moduleID, tableID, rowID, varType, ref stringValue))
					{
						attribute.Value = stringValue;
					}
					else
					{
						throw(new Exception("Could not load value from var table row M" + moduleID + " T" + tableID + " R" + rowID + ", IECType " + varType + "."));
					}
				}
				else
				{
					byte[] byteValue = null;
					if (GetItemValueAsArrayForSpecialType(moduleID, tableID, rowID, varType, ref byteValue))
					{
						attribute.Value = byteValue;
					}
					else
					{
						throw(new Exception("Could not load special type value from var table row M" + moduleID + " T" + tableID + " R" + rowID + ", IECType " + varType + "."));
					}
				}
			}
			else
			{
                attribute.Value = GetVarValueFromMicro((byte)varType, (ushort)varAddress);
			}

            StoreDebugInfo("Var M" + moduleID.ToString() + ", T" + tableID.ToString() + ", R" + rowID.ToString() + ", value " + value + ".");
            return true;
		}

		/// <summary>
		/// Gets values for var table attributes using ReadVariableList method of EMI.
		/// </summary>
		/// <param name="attributes">Var attributes to go through. Now sent to this function are
		/// all attributes in an item. Could be optimized to contain just the group.</param>
		/// <returns>True if successful.</returns>
		private bool GetValuesFromVarTable(List<Element> attributes)
		{
			List<clsMtr> MTRs = new List<clsMtr>();
			List<ItemAttribute> varAttributes = new List<ItemAttribute>();

			List<IECDataTypes> dataTypes = new List<IECDataTypes>();
			List<byte[]> dataValues = new List<byte[]>();

			foreach (Element element in attributes)
			{
				if (element is ItemAttribute)
				{
					if (element.Table == 80 ||
						element.Table == 79)
					{
						MTRs.Add(new clsMtr(element.Module, element.Table, element.Row));
						varAttributes.Add((ItemAttribute) element);
					}
				}
			}

			if (varAttributes.Count == 0)
			{
				return true;
			}

			if (m_extMsgIntf.GetVariables(MTRs, ref dataTypes, ref dataValues))
			{
				for (int i = 0; i < MTRs.Count; i++)
				{
					if (!m_typeConverter.IsSpecialType((int) dataTypes[i]))
					{
						string value = string.Empty;
						if (m_typeConverter.ConvertToType(dataValues[i], (int) dataTypes[i], ref value))
						{
							varAttributes[i].Value = value;
						}
					}
					else
					{
						LoadSpecialDataTypeInfo((int) dataTypes[i]);
						varAttributes[i].Value = dataValues[i];
					}
				}
				m_varCounter += MTRs.Count;

				return true;
			}

			// Couldnt use ReadVariables so read the values normally
			for (int i = 0; i < MTRs.Count; i++)
			{
				if (!m_typeConverter.IsSpecialType(varAttributes[i].Type))
				{
                    string value = "";
                    if (GetItemValueAsString(varAttributes[i].Module, varAttributes[i].Table, varAttributes[i].Row, varAttributes[i].Type, ref value))
					{
						varAttributes[i].Value = value;
					}
					else if (m_drive.Mode == (int)DriveMode.Tuning)
					{
						return false;
					}
				}
				else
				{
					byte[] value = null;
					if (GetItemValueAsArrayForSpecialType(varAttributes[i].Module, varAttributes[i].Table, varAttributes[i].Row, varAttributes[i].Type, ref value))
					{
						varAttributes[i].Value = value;
					}
					else if (m_drive.Mode == (int)DriveMode.Tuning)
					{
						return false;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Gets a variable value from a micro drive
		/// </summary>
		/// <param name="IECType">Variable IEC type.</param>
		/// <param name="address">Variable address.</param>
		/// <returns></returns>
		private string GetVarValueFromMicro(byte IECType, ushort address)
		{
			Byte[] dataBuffer = null;
			string valueString = String.Empty;

			if (m_MicroCom.ReadMicroRam(address, (UInt16)m_typeConverter.GetIECSize(IECType), ref dataBuffer) && 
				m_typeConverter.ConvertToType(dataBuffer, IECType, ref valueString))
			{
				return valueString;
			}

			throw(new Exception("Could not load value from memory."));
		}

		/// <summary>
		/// Handles text type attribute values.
		/// </summary>
		/// <param name="attribute">Attribute.</param>
		/// <param name="moduleID">Module ID of the datatable.</param>
		/// <param name="tableID">Table ID of the datatable.</param>
		/// <param name="rowID">Row ID of the datatable.</param>
		/// <param name="UseStoredInfo">Determines if informaion is collected from the drive
		/// or locally stored memory.</param>
		/// <returns></returns>
		private bool GetValueFromTextTable(ref ItemAttribute attribute, int moduleID, int tableID, int rowID, bool UseStoredInfo, Guid sessionID)
		{
			string value = string.Empty;

			attribute.SetMTR(moduleID, tableID, rowID);

			DataRow dR = m_dataTableInterface.GetDataTableRow(moduleID, tableID, rowID, UseStoredInfo, sessionID);

			foreach (DataColumn column in dR.Table.Columns)
			{
				AttributeValue element = new AttributeValue(m_drive, moduleID, tableID, rowID, column.ColumnName.ToString(), dR[column].ToString());
				attribute.AddElement(element);
			}

			return true;
		}

		/// <summary>
		/// Opens the tool interface for all other item communication.
		/// If this is not called then all commands will fail with error 0x31, 0x07 TI handle not found or timeout.
		/// </summary>
		/// <returns></returns>
		private bool OpenToolInterface()
		{
			byte status = 0;

			if (!m_TIOnline)
			{
				if (!m_extMsgIntf.OpenTool(ref m_TIHandle, ref status))
				{
					AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM3"), m_drive.DriveName, DCTEvent.EventType.Error));
					return false;
				}
				m_TItimerCount = 0;
				m_TIOnline = true;
				if (Debug)
				{
					AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM4"), m_drive.DriveName, DCTEvent.EventType.Info));
				}
				return true;
			}
			else
			{
				m_TItimerCount = 0;
				return true;
			}
		}

		/// <summary>
		/// Closes the tool interface.
		/// Should always be called before ending all communication with a drive.
		/// </summary>
		/// <returns></returns>
		public bool CloseToolIterface()
		{
			if (m_TIOnline)  // only if driveconnection is online
			{
				byte status = 0;
				if (m_extMsgIntf.CloseTool(m_TIHandle, ref status))
				{
					m_TIOnline = false;
					AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM5"), m_drive.DriveName, DCTEvent.EventType.Info));
					return true;
				}
				else
				{
					if (Debug)
					{
						AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM6"), m_drive.DriveName, DCTEvent.EventType.Warning));
					}
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gets information about where the fault history should be written.
		/// </summary>
		/// <param name="module"></param>
		/// <param name="table"></param>
		/// <param name="mask1"></param>
		/// <param name="mask2"></param>
		/// <returns></returns>
		public bool GetFaultHistoryAddress(ref UInt16 module, ref UInt16 table, UInt32 mask1, UInt32 mask2)
		{
			try
			{
				if (!OpenToolInterface())
				{
					return false;
				}

				byte retValStatus = 0;
				StoreDebugInfo("Getting fault info address. Mask1 " + mask1 + " Mask2 " + mask2);
				if (!m_extMsgIntf.UpdateFaultHistory(m_TIHandle, mask1, mask2, ref retValStatus, ref module, ref table))
				{
					m_TIOnline = false;
					AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM7") + retValStatus.ToString(), m_drive.DriveName, DCTEvent.EventType.Warning));
					return false;
				}
				else
				{
					StoreDebugInfo("Fault history address MTR" + module.ToString() + " " + table.ToString());
				}

				return true;
			}
			catch (Exception e)
			{
				AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM8") + EventDefinitionManager.FormatException(e.Message), m_drive.DriveName, DCTEvent.EventType.Warning));
			}
			m_TIOnline = false;
			return false;
		}

		/// <summary>
		/// Resets active faults of the drive.
		/// </summary>
		/// <param name="model"></param>
		/// <returns></returns>
		public bool ClearActiveFaults(DriveModel model)
		{
			try
			{
				switch (model)
				{
					case DriveModel.Micro:
					case DriveModel.Twenty:
						return ResetActiveFaults();
					case DriveModel.Mondeo:
						InitializePCControlAndResetActiveFaults();
						return true;
					default:
						throw(new Exception("Drive model not defined."));
				}
			}
			catch (Exception e)
			{
				AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM9") + EventDefinitionManager.FormatException(e.Message), m_drive.DriveName, DCTEvent.EventType.Warning));
			}
			return false;
		}

        private void InitializePCControlAndResetActiveFaults()
        {
            // send ow process data with reset active faults bit on
            // this protects the motor from starting
            uint data = 0;
            byte count = 1;

            if (m_drive.GetMotorRunning() == 2)
            {
                data |= 0x01;
            }

            if (m_drive.GetMotorDirection() == 2) //motor direction currently not used by anything
            {
                data |= 0x02;
            }

            if (m_drive.GetPCControl())
            {
                data |= 0x300; // Set PC Ctrl, PC Ref 1 in CPA
            }

            byte[] controlData = new byte[count * 4];
            for (int i = 3; i >= 0; i--)
            {
                if (i == 3)
                {
                    controlData[i] = (byte)data;
                }
                else
                {
                    controlData[i] = (byte)(data >> ((3 - i) * 8));
                }
            }

            if (!WriteProcessData(1, count, controlData))
            {
                AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM11"), m_drive.DriveName, DCTEvent.EventType.Warning));
            }

            // wait a second to make FC notice the start bit
            System.Threading.Thread.Sleep(1000);

            if (m_drive.GetMotorRunning() == 2)
            {
                data |= 0x01;
            }

            if (m_drive.GetPCControl())
            {
                data |= 0x300; // Set PC Ctrl, PC Ref 1 in CPA
            }
            // reset faults
            data |= 0x04;

            controlData = new byte[count * 4];
            for (int i = 3; i >= 0; i--)
            {
                if (i == 3)
                {
                    controlData[i] = (byte)data;
                }
                else
                {
                    controlData[i] = (byte)(data >> ((3 - i) * 8));
                }
            }

            if (!WriteProcessData(1, count, controlData))
            {
                AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM11"), m_drive.DriveName, DCTEvent.EventType.Warning));
            }
        }

        private void ClosePCControl()
        {
            // Release pc control
            uint data = 0;
            byte count = 1;

            if (m_drive.GetMotorRunning() == 2)
            {
                data |= 0x01;
            }

            data &= 0xFFFFFCFF; // Release PC Ctrl, PC Ref 1 in CPA

            byte[] controlData = new byte[count * 4];
            for (int i = 3; i >= 0; i--)
            {
                if (i == 3)
                {
                    controlData[i] = (byte)data;
                }
                else
                {
                    controlData[i] = (byte)(data >> ((3 - i) * 8));
                }
            }

            if (!WriteProcessData(1, count, controlData))
            {
                AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM11"), m_drive.DriveName, DCTEvent.EventType.Warning));
            }
        }
		/// <summary>
		/// Clears the fault history for Mondeo (using PC control) and Twenty & Micro drives.
		/// </summary>
		/// <param name="model">Drive model.</param>
		/// <returns>True if successful.</returns>
		public bool ClearFaultHistory(DriveModel model)
		{
			byte status;
			try
			{
				switch (model)
				{
					case DriveModel.Micro:
					case DriveModel.Twenty:
						return ResetFaultHistory();
					case DriveModel.Mondeo:
						if (!OpenToolInterface())
						{
							return false;
						}
						status = 0;
						if (!m_extMsgIntf.ClearFaultHistory(m_TIHandle, ref status))
						{
							m_TIOnline = false;
							return false;
						}
						return true;
					default:
						throw(new Exception("Drive model not defined."));
				}
			}
			catch (Exception e)
			{
				AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM10") + EventDefinitionManager.FormatException(e.Message), m_drive.DriveName, DCTEvent.EventType.Warning));
			}
			m_TIOnline = false;
			return false;
		}

		/// <summary>
		/// Writes a process data message to drive. Requires that Open Tool Command has been issued successfully before.
		/// </summary>
		/// <param name="index">Offset</param>
		/// <param name="count">Number of words</param>
		/// <param name="data">Data array. Offset*4 bytes (32 bit PD).</param>
		/// <returns>True if successful.</returns>
		public bool WriteProcessData(byte index, byte count, byte[] data)
		{
			byte status = 0;
			try
			{
				if (!OpenToolInterface())
				{
					return false;
				}

				if (!m_extMsgIntf.WritePD(m_TIHandle, index, count, data, ref status))
				{
					m_TIOnline = false;
					return false;
				}
				return true;
			}
			catch (Exception e)
			{
				AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM11") + EventDefinitionManager.FormatException(e.Message), m_drive.DriveName, DCTEvent.EventType.Warning));
			}
			m_TIOnline = false;
			return false;
		}

		public bool WriteProcessDataToTwenty(byte command, IList<byte> data)
		{
			return m_extMsgIntf.WriteFWCommand(command, data);
		}

		private DataTable GetDefinitionsTable()
		{
			DataTable faultDef = null;
			IDataTables handler = null;

			try
			{
				foreach (MicroCommunicationHandler item in m_MicroCommunicationHandlers)
				{
					if (item.Module == MicroModuleType.Application)
					{
						handler = item;
					}
				}

				if (handler != null)
				{
					faultDef = handler.GetDataTable(0, 12, true, Guid.NewGuid());
				}
			}
			catch
			{
			}
			return faultDef;
		}

		public List<V20Fault> V20FaultActive()
		{
			DataTable definitionTable = GetDefinitionsTable();

			List<V20Fault> result = new List<V20Fault>();
			Byte index = 1;

			List<byte> data = null;

			while (m_extMsgIntf.GetActiveFault(index, ref data))
			{
				// Entry found
				if (data[0] >= index)
				{
					// Remove index and create object
					data.RemoveAt(0);
					result.Add(new V20Fault(data));
					result[result.Count - 1].FaultDef = definitionTable;
				}
				// All entries read
				else if (data[0] < index)
				{
					break;
				}
				index++;
			}
			return result;
		}

		public List<V20Fault> V20FaultHistory()
		{
			DataTable definitionTable = GetDefinitionsTable();

			List<V20Fault> result = new List<V20Fault>();
			Byte index = 1;

			List<byte> data = null;

			while (m_extMsgIntf.GetHistoryFault(index, ref data))
			{
				// Entry found
				if (data[0] >= index)
				{
					// Remove index and create object
					data.RemoveAt(0);
					result.Add(new V20Fault(data));
					result[result.Count - 1].FaultDef = definitionTable;
				}
				// All entries read
				else if (data[0] < index)
				{
					break;
				}
				index++;
			}
			return result;
		}

		/// <summary>
		/// Struct data to datatable. For test use only.
		/// </summary>
		/// <param name="faults">List of structs containing same properties.</param>
		/// <returns>DataTable with values and properties from structs.</returns>
		private DataTable CreateTableFromStruct(List<V20Fault> faults)
		{
			DataTable table = new DataTable();
			PropertyInfo[] myPropertyInfo = faults[0].GetType().GetProperties();
			foreach (PropertyInfo item in myPropertyInfo)
			{
				table.Columns.Add(item.Name);
			}

			foreach (V20Fault item in faults)
			{
				DataRow row = table.NewRow();

				foreach (PropertyInfo info in myPropertyInfo)
				{
					row[info.Name] = info.GetValue(item, null);
				}
				table.Rows.Add(row);
			}

			return table;
		}

		/// <summary>
		/// Reads a process data message from drive. Requires that Open Tool Command has been issued successfully before.
		/// </summary>
		/// <param name="index">Offset</param>
		/// <param name="count">Number of words</param>
		/// <param name="data">Data array.</param>
		/// <returns>True if successful.</returns>
		public bool ReadProcessData(byte index, byte count, ref byte[] data)
		{
			byte status = 0;
			try
			{
				if (!OpenToolInterface())
				{
					return false;
				}

				if (!m_extMsgIntf.ReadPD(m_TIHandle, index, count, ref data, ref status))
				{
					m_TIOnline = false;
					return false;
				}
				return true;
			}
			catch (Exception e)
			{
				AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM12") + EventDefinitionManager.FormatException(e.Message), m_drive.DriveName, DCTEvent.EventType.Warning));
			}
			m_TIOnline = false;
			return false;
		}

		/// <summary>
		/// Gets MC_CONTROL_STATUS variable (0,629,0).
		/// </summary>
		/// <param name="IECType">Variable IEC type.</param>
		/// <param name="data">Vairable contents.</param>
		/// <returns>True if successful.</returns>
		public bool ReadMCControlStatus(ref byte IECType, ref byte[] data)
		{
			return m_extMsgIntf.ReadVariable(0, 629, 0, ref IECType, ref data);
		}

		/// <summary>
		/// Gets active fault (0,21,0) address.
		/// </summary>
		/// <param name="value">Vairable contents.</param>
		/// <returns>True if successful.</returns>
		public bool ReadActiveFault(ref string value)
		{
			byte status = 0;
			byte[] data = null;
			if (m_extMsgIntf.ReadVariable(0, 21, 0, ref status, ref data))
			{
				Endianness endian = new Endianness();
				data = endian.SwapBytes(data);
				if (m_typeConverter.ConvertToType(data, status, ref value))
				{
					return true;
				}
			}
			return false;
		}

		public bool ReadAPIFirmwareInterface(ref string value)
		{
			byte status = 0;
			byte[] data = null;
			if (m_extMsgIntf.ReadSystemVariable(27, ref status, ref data))
			{
				Endianness endian = new Endianness();
				data = endian.SwapBytes(data);
				if (m_typeConverter.ConvertToType(data, status, ref value))
				{
					return true;
				}
			}
			return false;
		}

		public bool ReadActiveFaulCode(ref string value)
		{
			byte status = 0;
			byte[] data = null;
			if (m_extMsgIntf.ReadVariable(0, 383, 0, ref status, ref data))
			{
				Endianness endian = new Endianness();
				data = endian.SwapBytes(data);
				if (m_typeConverter.ConvertToType(data, status, ref value))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets control place (0,614,0) address.
		/// </summary>
		/// <param name="value">Vairable contents.</param>
		/// <returns>True if successful.</returns>
		public bool ReadControlPlace(ref string value)
		{
			byte status = 0;
			byte[] data = null;
			if (m_extMsgIntf.ReadVariable(0, 614, 0, ref status, ref data))
			{
				Endianness endian = new Endianness();
				data = endian.SwapBytes(data);
				if (m_typeConverter.ConvertToType(data, status, ref value))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets actual speed value from drive.
		/// </summary>
		/// <param name="speed">Actual speed.</param>
		/// <returns>True if successful.</returns>
		public bool ReadActualSpeed(out ushort speed)
		{
			return m_extMsgIntf.ReadSCActualSpeed(out speed);
		}

		/// <summary>
		/// Writes value 1 to active fault reset variable (0, 23, 0).
		/// </summary>
		/// <returns>True if successful.</returns>
		public bool ResetActiveFaults()
		{
			byte[] data = { 0x01 };
			return m_extMsgIntf.WriteVariable(0, 23, data);
		}

		/// <summary>
		/// Writes value 1 to fault history reset variable (0, 24, 0).
		/// </summary>
		/// <returns>True if successful.</returns>
		public bool ResetFaultHistory()
		{
			byte[] data = { 0x01 };
			return m_extMsgIntf.WriteVariable(0, 24, data);
		}

		/// <summary>
		/// Gets an item value from the drive
		/// </summary>
		/// <param name="moduleID">MTR item module</param>
		/// <param name="tableID">MTR item table</param>
		/// <param name="rowID">MTR item row</param>
		/// <param name="IECtype">Items IEC type</param>
		/// <param name="value">Value as string</param>
		/// <returns>True if success</returns>
		public bool GetItemValueAsString(int moduleID, int tableID, int rowID, int IECtype, ref string value)
		{
			byte[] data = null;
			int size = m_typeConverter.GetIECSize(IECtype);
			if (m_extMsgIntf.GetParameterValue(m_userID, moduleID, tableID, rowID, size, ref data))
			{
				if (m_typeConverter.ConvertToType(data, IECtype, ref value))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets an item value from drive as byte array to be used with special data types (IEC 12 - 15 & +32767).
		/// </summary>
		/// <param name="moduleID">MTR item module</param>
		/// <param name="tableID">MTR item table</param>
		/// <param name="rowID">MTR item row</param>
		/// <param name="IECtype">Items IEC type</param>
		/// <param name="value">Value as byte array</param>
		/// <returns>True if success</returns>
		public bool GetItemValueAsArrayForSpecialType(int moduleID, int tableID, int rowID, int IECtype, ref byte[] value)
		{
			// Actual data type is stored in special data type table and not in IECTypes
			if (m_typeConverter.IsSpecialType(IECtype))
			{
				SpecialDataTypeFormatInfo info = LoadSpecialDataTypeInfo(IECtype);
				int size = info.Size;
				if (m_extMsgIntf.GetParameterValue(m_userID, moduleID, tableID, rowID, size, ref value))
				{
					return true;
				}
			}
			else
			{
				throw(new Exception("Only use GetItemValueAsArray with Special types!"));
			}
			return false;
		}

		/// <summary>
		/// Loads special data type format info. 
		/// 1023 is subtracted from the IECType to get row in TPS table 440
		/// </summary>
		/// <param name="IECtype">Items IEC type</param>
		/// <returns></returns>
		private SpecialDataTypeFormatInfo LoadSpecialDataTypeInfo(int IECtype)
		{
			try
			{
				if (m_drive.CommunicationSettings.Model == DriveModel.Micro)
				{
					throw(new Exception("Datatype " + IECtype + " is not supported."));
				}

				// Datatypes 12 - 15 use special data type 1022
				if (IECtype >= 12 && IECtype <= 15)
				{
					IECtype = 1022;
				}

				SpecialDataTypeFormatInfo res = m_drive.SDTFormatManager.GetSpecialDataTypeFormatInformation(IECtype);
				if (res != null)
				{
					return res;
				}

				int moduleOfInfo = 4;
				int tableOfInfo = IECtype;
				int moduleOfDesc = 4;					// Module of description table
				int tableOfDesc = 440;					// Table of description table
				int rowNumberOfDesc = IECtype - 1023;	// Row of description in description table

				if (tableOfInfo >= 950 && tableOfInfo <= 1023)
				{
					moduleOfInfo = 304;
					moduleOfDesc = 171;
					rowNumberOfDesc = 1024 - IECtype;
				}

				// Special Datatype format table
				DataTable dtInfo = m_dataTableInterface.GetDataTable(moduleOfInfo, tableOfInfo, true, Guid.NewGuid());

				// Special Datatype description string
				DataRow rowDesc = null;
				try
				{
					rowDesc = m_dataTableInterface.GetDataTableRow(moduleOfDesc, tableOfDesc, rowNumberOfDesc, true, Guid.NewGuid());
				}
				catch (Exception e)
				{
					AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM13") + IECtype + EventDefinitionManager.FormatException(e.Message), m_drive.DriveName, DCTEvent.EventType.Info));
				}

				SpecialDataTypeFormatInfo info = null;
				if (rowDesc != null)
				{
					info = new SpecialDataTypeFormatInfo(IECtype, dtInfo, rowDesc["Text"].ToString(), m_drive.SDTFormatManager);
				}
				else
				{
					info = new SpecialDataTypeFormatInfo(IECtype, dtInfo, "", m_drive.SDTFormatManager);
				}

				m_drive.SDTFormatManager.SpecialDataTypeDefaultFormatInformation.Add(info);
				return info;
			}
			catch (Exception e)
			{
				throw(new Exception("Error loading datatype info for IEC type " + IECtype + ". " + e.Message));
			}
		}

		/// <summary>
		/// Loads from drive the associated special format string for a value.
		/// </summary>
		/// <param name="specialFormatNumber">Number of the special format.</param>
		private void LoadSpecialFormatHandler(byte specialFormatNumber)
		{
			// If we are using custom format, load special format handling macro
			LoadSpecialDataTypeInfo(1012);

			// Get special handling rule
			int moduleOfFormatMacro = 0;
			int tableOfFormatMacro = 0;
			int rowOfFormatMacro = 0;
			CommUtils.WelvoviaDefinitions.GetFormatHandlingMTR(ref moduleOfFormatMacro, ref tableOfFormatMacro, ref rowOfFormatMacro, specialFormatNumber);
			UploadSpecialFormatStringFromDrive(moduleOfFormatMacro, tableOfFormatMacro, rowOfFormatMacro, true, Guid.NewGuid());
		}

		/// <summary>
		/// Writes an item value to the drive.
		/// </summary>
		/// <param name="moduleID">MTR item module</param>
		/// <param name="tableID">MTR item table</param>
		/// <param name="rowID">MTR item row</param>
		/// <param name="IECtype">Items IEC type</param>
		/// <param name="value">Value as string</param>
		/// <param name="status">Status response from the drive</param>
		/// <returns>True if success</returns>
		public bool SetItemValueAsString(int moduleID, int tableID, int rowID, int IECtype, string value, ref byte status)
		{
			Byte[] data = null;

			if (m_typeConverter.ConvertToType(value, IECtype, ref data))
			{
				if (m_extMsgIntf.SetParameterValue(m_userID, moduleID, tableID, rowID, data.Length, data, ref status))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Writes an item value to the drive.
		/// </summary>
		/// <param name="value">Data as byte array.
		/// Use WelvoviaDefinition class for special data type values.</param>
		/// <param name="status">Retun value from the drive.</param>
		/// <returns>True if success</returns>
		public bool SetItemValueAsArray(int moduleID, int tableID, int rowID, byte[] value, ref byte status)
		{
			if (m_extMsgIntf.SetParameterValue(m_userID, moduleID, tableID, rowID, value.Length, value, ref status))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes an item value to the drive.
		/// </summary>
		/// <param name="ID">MTR item ID</param>
		/// <param name="value">Data as byte array.
		/// Use WelvoviaDefinition class for special data type values.</param>
		/// <param name="status">Status return from the drive.</param>
		/// <returns>True if success</returns>
		public bool SetItemValueAsArray(int ID, byte[] value, ref byte status)
		{
			return SetItemValueAsArray(-2, 0, ID, value, ref status);
		}

		/// <summary>
		/// Writes an item value to the drive.
		/// </summary>
		/// <param name="ID">MTR item ID</param>
		/// <param name="IECtype">Value IEC type</param>
		/// <param name="value">Value as string</param>
		/// <param name="status">Status retun from the drive.</param>
		/// <returns>True if success</returns>
		public bool SetItemValueAsString(int ID, int IECtype, string value, ref byte status)
		{
			return SetItemValueAsString(-2, 0, ID, IECtype, value, ref status);
		}

		/// <summary>
		/// Writes an items value to drive.
		/// </summary>
		/// <param name="item">Item of which to write.</param>
		/// <param name="downloadByID">If true the ID stored in the item
		/// will be used in communication. Setting to false will attempt to use
		/// the MTR based on parent scope information.</param>
		/// <param name="status">Writing status from the drive.</param>
		/// <returns>True if successful.</returns>
		public bool SetItemValueToDrive(Item item, bool downloadByID, ref byte status)
		{
			object value = 0;
			int IECType = 0;
			int size = 0;
			int itemID = item.ItemID;
			int type = 0;

            if (!item.GetValue(ref value))
			{
				return false;
			}

			if (m_drive.CommunicationSettings.Model != DriveModel.Mondeo)
			{
				Endianness endian = new Endianness();

				if (!item.GetValueIECType(ref type))
				{
					return false;
				}

				byte[] data = null;
				if (!m_typeConverter.ConvertToType(Convert.ToString(value), type, ref data))
				{
					return false;
				}

				data = endian.SwapBytes(data);
				if (WriteVariable(item, 1, (ushort)item.ItemID, data, ref status))
				{
					return true;
				}
			}
			else
			{
				if (!item.GetValueIECType(ref IECType))
				{
					throw(new Exception("Value IEC type not found."));
				}

				if (m_typeConverter.IsSpecialType(IECType))
				{
					if (!(value is byte[]))
					{
						throw(new Exception("Unable to write value. Special type not stored as byte array."));
					}

					if (downloadByID)
					{
                        if (SetItemValueAsArray(itemID, (byte[])value, ref status))
						{
							return true;
						}
					}
					else
					{
                        if (SetItemValueAsArray(item.Module, item.Table, item.Row, (byte[])value, ref status))
						{
							return true;
						}
					}
					return false;
				}

				size = m_typeConverter.GetIECSize(IECType);
				if (size == 0)
				{
					return false;
				}

				if (downloadByID)
				{
					if (SetItemValueAsString(itemID, IECType, Convert.ToString(value), ref status))
					{
						return true;
					}
				}
				else
				{
					if (SetItemValueAsString(item.Module, item.Table, item.Row, IECType, Convert.ToString(value), ref status))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Writes a variable to the drive either using response-less variable write or response-full variable write.
		/// </summary>
		/// <param name="item">Item to write.</param>
		/// <param name="writeCommand">0 = Write request, no response</param>
		/// <param name="index">Variable address</param>
		/// <param name="value">Variable value</param>
		/// <param name="status">Variable write status</param>
		/// <returns></returns>
		public bool WriteVariable(Item item, byte writeCommand, ushort index, byte[] value, ref byte status)
		{
			status = 0;
			int number = 0;
			int.TryParse(m_drive.CommunicationSettings.Info.MicroVersionInfos.MCASWVersion, out number);

			if (number < 18)
			{
				bool res = m_extMsgIntf.WriteVariable(writeCommand, index, value);
				if (!res)
				{
					return false;
				}

				object resultValue = String.Empty;

				if (GetItemValueFromDrive(item, ref resultValue))
				{
					Endianness endian = new Endianness();
					string resultString = String.Empty;

					byte[] swappedCheckBytes = endian.SwapBytes(value);

					m_typeConverter.ConvertToType(swappedCheckBytes, item.ItemIECType, ref resultString);
					if (Convert.ToString(resultValue) == resultString)
					{
						return true;
					}
					return false;
				}
				return false;
			}
			else
			{
				return m_extMsgIntf.WriteVariableWithResponse(writeCommand, index, value, ref status);
			}
		}

		#region public
		/// <summary>
		/// Different value locks in parameters menu.
		/// </summary>
		/// 
		public enum MicroWriteValueStatus : int
		{
			OK = 0,
			VALUE_LOCKED = 0x01,
			ID_NOT_FOUND = 0x02,
			NOT_PARAMETER = 0x03,
			VALUE_IS_PASSWORD_PROTECT = 0x04,
			EEPROM_ERROR = 0x05,
			NO_SLOT_FOUND = 0x06,
			UNKNOWN_TYPE = 0x07,
			VALUE_IS_OUT_OF_RANGE = 0x08,
			DATA_LENGTH_ERROR = 0x09,
			UNKNOWN_CLASS = 0x0A,
			UNKNOWN_COMMAND = 0x0B,
		}

		/// <summary>
		/// Different value locks in parameters menu.
		/// </summary>
		/// 
		public enum MondeoWriteValueStatus : int
		{
			OK = 0,
			ParameterLocked = 0x0000000D,
			OutOfLimits = 0x0000004B,
			UnknownError = 0x000000FF

		}

        public ICommunication HMICommunication
        {
            get { return m_comm; }
        }

		/// <summary>
		/// Gets a variable from a 20 drive
		/// </summary>
		/// <param name="name">Drive var name</param>
		/// <returns>MTR of variable 999,ID,0</returns>
		public clsMtr GetVariableMTR(string name)
		{
			List<clsMtr> MTRs = new List<clsMtr>();

			if (m_extMsgIntf.GetVariableMtrs(new List<string>() { name }, ref MTRs) && MTRs.Count > 0)
			{
				return MTRs[0];
			}

			return null;
		}

		/// <summary>
		/// Gets a variable from a 20 drive
		/// </summary>
		/// <param name="name">Drive var name</param>
		/// <param name="module">Module of the variable</param>
		/// <returns>MTR of variable 999,ID,0</returns>
		public clsMtr GetVariableMTR(string name, int module)
		{
			List<clsMtr> MTRs = new List<clsMtr>();

			if (m_extMsgIntf.GetVariableMtrs(new List<string>() { name }, new List<int>() {module}, null, ref MTRs) && MTRs.Count > 0)
			{
				return MTRs[0];
			}

			return null;
		}

		/// <summary>
		/// Sets the value of a variable in 20 FW
		/// </summary>
		/// <param name="MTR">Variable MTR 999,ID,0</param>
		/// <param name="value">Value to write</param>
		/// <returns>True if success</returns>
		public bool SetVariableValue(clsMtr MTR, string value)
		{
			return m_extMsgIntf.SetVariablesAsString(new List<clsMtr>() { MTR }, new List<string>() { value });
		}

		/// <summary>
		/// Gets a signal type from a Twenty/Micro drive.
		/// </summary>
		/// <param name="signal">For types Name the datalogger name is used,
		/// for types Mtr and Int the signal value.</param>
		/// <returns>Int Value of the signal if successful.
		/// 0 if signal type is not found.</returns>
		public int GetSignalType(DLSignal signal)
		{
            if (signal == null)
            {
                return 0;
            }

			if (signal.SignalType != 0)
			{
				return signal.SignalType;
			}

			List<IECDataTypes> dataTypes = new List<IECDataTypes>();
			List<byte[]> values = new List<byte[]>();
			List<clsMtr> messages = new List<clsMtr>();

			switch (signal.ActualCategory)
			{
				case SignalCategoryType.ID:
					int ID = 0;
					if (int.TryParse(signal.Signal, out ID))
					{
						messages.Add(new clsID(ID));
					}
					break;
				case SignalCategoryType.MTR:
					int row = 0;
					string[] split = signal.Signal.Split(':');
					if (split.Length == 3)
					{
						int module;
						int table;
						if (int.TryParse(split[0], out module) && int.TryParse(split[1], out table) && int.TryParse(split[2], out row))
						{
							messages.Add(new clsMtr(module, table, row));
						}
					}
					break;
				case SignalCategoryType.VariableName:
					if (!m_extMsgIntf.GetVariableMtrs(new List<string>() { signal.Signal }, ref messages))
					{
						return 0;
					}
					break;
				case SignalCategoryType.Constant:
					return signal.SignalType;
				default:
					break;
			}

			if (messages.Count == 1)
			{
				if (m_extMsgIntf.GetVariables(messages, ref dataTypes, ref values) && dataTypes.Count > 0)
				{
					return (int)dataTypes[0];
				}
			}
			return 0;
		}
        /// <summary>
        /// Checks so all the signals are valid and gets the proper int value for them.
        /// </summary>
        /// <param name="settings">Datalogger settings containing the signals to check.</param>
        /// <param name="invalidSignals">List of signals that could not be found on the drive.</param>
        /// <returns></returns>
		public bool ValidateDataLoggerSettingSignals(DLSettings settings, out List<DLSignal> invalidSignals)
		{
			bool result = true;

			invalidSignals = new List<DLSignal>();

			List<IECDataTypes> dataTypes = new List<IECDataTypes>();
			List<byte[]> values = new List<byte[]>();
			List<clsMtr> messages = new List<clsMtr>();

			foreach (DLSignal signal in settings.Signals)
			{
				if (signal.ActualCategory == SignalCategoryType.Constant)
				{
					continue;
				}

				if (GetSignalType(signal) == 0)
				{
					result = false;
					invalidSignals.Add(signal);
					continue;
				}
			}

			if (settings.TriggerVariable != null && settings.TriggerVariable.ActualCategory != SignalCategoryType.Constant)
			{
				if (GetSignalType(settings.TriggerVariable) == 0)
				{
					result = false;
					invalidSignals.Add(settings.TriggerVariable);
				}
			}
			return result;
		}

		/// <summary>
		/// Closes a communication to FW V 5.18.
		/// </summary>
		public void ClearCommunicationHandlers()
		{
			m_moduleList = null;
			m_MicroCommunicationHandlers.Clear();
		}

		public void RemoveCommunicationHandler(uint? tableListBaseAddress, uint? flashHeaderBaseAddress)
		{
			lock (m_MicroCommunicationHandlers)
			{
				foreach (MicroCommunicationHandler handler in m_MicroCommunicationHandlers)
				{
					if (handler.TableListBaseAddress != null && handler.TableListBaseAddress != null && tableListBaseAddress == handler.TableListBaseAddress)
					{
						m_MicroCommunicationHandlers.Remove(handler);
						return;
					}
					if (handler.FlashHeaderBaseAddress != null && handler.FlashHeaderBaseAddress != null && flashHeaderBaseAddress == handler.FlashHeaderBaseAddress)
					{
						m_MicroCommunicationHandlers.Remove(handler);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Handles all micro drives communication handelers.
		/// </summary>
		/// <param name="flashHeaderBaseAddress">Flash header base address</param>
		/// <param name="tableListBaseAddress">Table list address</param>
		/// <param name="tableCount">Module tabel count</param>
		/// <param name="moduleType">Module ID</param>
		/// <returns>Communication handler according to parameters.</returns>
		public MicroCommunicationHandler SetMicroCommunication(uint? flashHeaderBaseAddress, uint? tableListBaseAddress, UInt16 tableCount, MicroModuleType moduleType)
		{
			m_comm.MaxBlockDataSize = 16;
			m_comm.MaxMessageDataSize = 16;

			MicroCommunicationHandler newHandler = null;
			if (tableListBaseAddress != null)
			{
				// Try finding
				foreach (MicroCommunicationHandler handler in m_MicroCommunicationHandlers)
				{
					if (handler.TableListBaseAddress == tableListBaseAddress)
					{
						if (m_MicroCom.FileCommunication == null)
						{
							// try find the file communication again..
							// this scenario might happen if upload was cancelled and
							// then restarted..
							FindSupportingFile(handler);
						}

						m_dataTableInterface = handler;
						m_MicroCom = handler;
						return m_MicroCom;
					}
				}
				// Create new
				newHandler = new MicroCommunicationHandler(m_extMsgIntf, tableListBaseAddress.Value, tableCount, moduleType);
				
				FindSupportingFile(newHandler);
            }
			if (newHandler == null)
			{
				// Try find
				foreach (MicroCommunicationHandler handler in m_MicroCommunicationHandlers)
				{
					if (handler.FlashHeaderBaseAddress == flashHeaderBaseAddress)
					{
						if (m_MicroCom.FileCommunication == null)
						{
							// try find the file communication again..
							// this scenario might happen if upload was cancelled and
							// then restarted..
							FindSupportingFile(handler);
						}

						m_dataTableInterface = handler;
						m_MicroCom = handler;
						return m_MicroCom;
					}
				}
				// Create new
                newHandler = new MicroCommunicationHandler(m_extMsgIntf, flashHeaderBaseAddress.Value, moduleType);
                if (m_drive.CommunicationSettings.Model == DriveModel.Twenty)
                {
                    newHandler.ReadTempDataLength = 60;
                }
				
				FindSupportingFile(newHandler);
			}

			m_MicroCommunicationHandlers.Add(newHandler);
			m_dataTableInterface = newHandler;
			m_MicroCom = newHandler;
			return m_MicroCom;
		}

		private void FindSupportingFile(IDataTables handler)
		{
			try
			{
				DriveFileInfo DFileInfo = new DriveFileInfo();
				DFileInfo.Identification.MCode = m_drive.CommunicationSettings.Info.MCode;
				DFileInfo.Identification.DeviceType = m_drive.CommunicationSettings.Info.DeviceType;

				if (handler is MicroCommunicationHandler)
				{
					switch(((MicroCommunicationHandler)handler).Module)
					{
						case MicroModuleType.Application:								
							DFileInfo.Identification.MicroAppId = m_drive.CommunicationSettings.Info.MicroVersionInfos.MicroAppId;
							DFileInfo.Identification.ApplicationID = m_drive.CommunicationSettings.Info.MicroVersionInfos.ApplicationID;
							DFileInfo.Identification.ApplicationRevision = m_drive.CommunicationSettings.Info.MicroVersionInfos.ApplicationRevision;
							break;
						case MicroModuleType.System:									
							DFileInfo.Identification.APISWID = m_drive.CommunicationSettings.Info.MicroVersionInfos.APISWID;
							DFileInfo.Identification.APISWVersion = m_drive.CommunicationSettings.Info.MicroVersionInfos.APISWVersion;
							break;
						case MicroModuleType.Option:									
							DFileInfo.Identification.FB1 = m_drive.CommunicationSettings.Info.MicroVersionInfos.FB1;
							DFileInfo.Identification.FB2 = m_drive.CommunicationSettings.Info.MicroVersionInfos.FB2;
							DFileInfo.Identification.FB3 = m_drive.CommunicationSettings.Info.MicroVersionInfos.FB3;
							DFileInfo.Identification.FB4 = m_drive.CommunicationSettings.Info.MicroVersionInfos.FB4;
							DFileInfo.Identification.FB5 = m_drive.CommunicationSettings.Info.MicroVersionInfos.FB5;
							break;
					}
					((MicroCommunicationHandler)handler).FileCommunication = PackageManager.FindRENLATORPackage(DFileInfo);
				}
				else if (handler is MondeoCommunicationHandler)
				{
					DFileInfo.Identification.DefineVDB = m_drive.CommunicationSettings.Info.MondeoVersionInfos.DefineVDB;
					((MondeoCommunicationHandler)handler).ApplicationFileCommunication = PackageManager.FindRENLATORPackage(DFileInfo);

					DFileInfo = new DriveFileInfo();
					DFileInfo.Identification.UUID = m_drive.CommunicationSettings.Info.MondeoVersionInfos.UUID;
					DFileInfo.Identification.SWPackageID = m_drive.CommunicationSettings.Info.MondeoVersionInfos.SWPackageID;
					DFileInfo.Identification.SWPackageVersion = m_drive.CommunicationSettings.Info.MondeoVersionInfos.SWPackageVersion;
					((MondeoCommunicationHandler)handler).SystemSWFileCommunication = PackageManager.FindRENLATORPackage(DFileInfo);
				}
			}
			catch (Exception)
			{
				Console.WriteLine("Error finding package..");
			}
		}

		/// <summary>
		/// Initializes Mondeo drive communication.
		/// </summary>
		public void InitModeoCommunication()
		{
			// Change temporarily to higher numbers because we are using csv files in this case.
			this.m_comm.MaxBlockDataSize = 512;
			this.m_comm.MaxMessageDataSize = 512;

			int languageNumber = 0;
			int.TryParse(m_drive.CommunicationSettings.Info.MondeoVersionInfos.CurrentLanguageNumber, out languageNumber);

			m_MondeoCom = new MondeoCommunicationHandler(m_extMsgIntf, m_userID, languageNumber);
			m_dataTableInterface = m_MondeoCom;

			FindSupportingFile(m_MondeoCom);
		}

		/// <summary>
		/// Sets the communication handler to be the defined VCX communication handler.
		/// </summary>
		/// <param name="package"></param>
		public void SetFileCommunication(VCXPackage package)
		{
			foreach (VCXCommunicationHandler item in m_FileCommunicationHandlers)
			{
				if (item.Package == package)
				{
					m_dataTableInterface = item;
					return;
				}
			}

			VCXCommunicationHandler newItem = new VCXCommunicationHandler(package);
			m_FileCommunicationHandlers.Add(newItem);
			m_dataTableInterface = newItem;
			return;
		}
		#endregion
		#region HMILogging

		private void m_HMI_FrameSentEvent(object sender, HMIEventArgs e)
		{
			if (_HMIDebug)
			{
				LogHMIFrameEvent(e);
			}
		}

		private void m_HMI_FrameReceivedEvent(object sender, HMIEventArgs e)
		{
			if (_HMIDebug)
			{
				LogHMIFrameEvent(e);
			}
		}

		private void m_HMI_DebugInfoEvent(object sender, string debugInfo)
		{
			if (_HMIDebug)
			{
				AddEvent(new DCTEvent("HMI debug: " + debugInfo, m_drive.DriveName, DCTEvent.EventType.Info));
			}
		}

		private void LogHMIFrameEvent(HMIEventArgs e)
		{
			string txt = "HMI info: ";

			if (e.MessageType == HMIEventArgs.MessageTypes.Received)
			{
				txt += "Received frame ";
			}
			else
			{
				txt += "Sent frame ";
			}

			switch (e.FrameType)
			{
				case HMIMain.HMIFrameType.BLOCK:
					txt += "BLOCK ";
					break;
				case HMIMain.HMIFrameType.LBLOCK:
					txt += "LBLOCK ";
					break;
				case HMIMain.HMIFrameType.NULL_M:
					txt += "NULL_M ";
					break;
				case HMIMain.HMIFrameType.NULL_NX:
					txt += "NULL_NX ";
					break;
				case HMIMain.HMIFrameType.ACK:
					txt += "ACK ";
					break;
				case HMIMain.HMIFrameType.NAK:
					txt += "NAK ";
					break;
				case HMIMain.HMIFrameType.Unknown:
					txt += "UNKNOWN ";
					break;
			}
			
			if (e.MessageFrame != null)
			{
				txt += " [" + e.MessageFrame.Length + "]: ";
				foreach (Byte b in e.MessageFrame)
				{
					txt += " " + b.ToString("X2");
				}
			}

			AddEvent(new DCTEvent(txt, m_drive.DriveName, DCTEvent.EventType.Info));
		}
		#endregion

		/// <summary>
		/// Creates an item with "Conceal" attribute set to 1. This will be defined as invisible.
		/// </summary>
		/// <param name="parentGroup">Parent group for this "dummy/error item..</param>
		/// <param name="moduleID">Module ID of item.</param>
		/// <param name="tableID">Table ID of item.</param>
		/// <param name="rowID">Row ID of item.</param>
		/// <returns></returns>
		private Item AddHiddenItemToGroup(ItemGroup parentGroup, int moduleID, int tableID, int rowID)
		{
			Item item = new Item(m_drive, moduleID, tableID, rowID);
			ItemAttribute attribute = new ItemAttribute(m_drive, 0, 0, 0, "Conceal");
			attribute.Value = 1;
			item.AddElement(attribute);
			return item;
		}

		/// <summary>
		/// Handles extensive situation debug data.
		/// </summary>
		/// <param name="info">String containing info</param>
		private void StoreDebugInfo(String info)
		{
			if (_HMIDebug)
			{
				AddEvent(new DCTEvent("Drive Communication info: " + info, m_drive.DriveName, DCTEvent.EventType.Info));
			}
		}
		#region drive info
		/// <summary>
		/// Reads values for (20) drive info VT.
		/// </summary>
		/// <param name="driveInfos">List of drive info items.</param>
		public void ReadMicroDriveInfoValues(List<DriveInfoItem> driveInfos)
		{
			foreach (DriveInfoItem item in driveInfos)
			{
				byte[] data = null;
				string stringValue = string.Empty;
				Endianness endianness = new Endianness();
				byte IECType = 0;

				if (m_extMsgIntf.ReadVariable(1, (ushort)item.MTR.ID, 1, ref IECType, ref data))
				{
					if (data != null)
					{
						data = endianness.SwapBytes(data);
						m_typeConverter.ConvertToType(data, IECType, ref stringValue);
						item.Value = stringValue;
						item.FailedToRead = false;
					}
				}
				else
				{
					item.FailedToRead = true;
				}
			}
		}

		/// <summary>
		/// Reads software identification information. For twenty drive type 100 use
		/// ReadTwentyDriveInfoValues()
		/// </summary>
		/// <param name="driveType">Drive type of the drive.</param>
		/// <returns>Drive identfication information.</returns>
        public DriveIdentification GetDriveIdentificationInformation(int driveType, IdentificationStructure identfication)
		{
			if (driveType == 1)
			{
                MCAIdentification MCAidentification = new MCAIdentification();
                IdentificationChecker MCAidentificationChecker = new IdentificationChecker(m_comm);
                IdentificationStructure mcaIDStructure;
                if (MCAidentificationChecker.GetIdentificationStructure((byte)11, out mcaIDStructure))
                {
                    MCAidentification.MCASWID = mcaIDStructure.VS_id.ToString();
                    MCAidentification.MCASWVersion = mcaIDStructure.VS_rev.ToString();
                }

				MemoryHeader header = GetMCAMemoryHeader();
                if (header != null)
                {
                    MCAidentification.APISWID = header.SystemID.ToString();
                    MCAidentification.APISWVersion = header.SystemVersion.ToString();
                    MCAidentification.ApplicationID = header.AppID.ToString();
                    MCAidentification.ApplicationRevision = header.AppVersion.ToString();
                    MCAidentification.DeviceType = header.ControlType.ToString();
                }

				return MCAidentification;
			}
			if (driveType != 100)
			{
				MicroIdentification identification = new MicroIdentification();
				object value = null;

				if (GetItemValueFromDriveForMicro(2314, ref value))
				{
					identification.APISWID = value.ToString();
				}
				if (GetItemValueFromDriveForMicro(835, ref value))
				{
					identification.APISWVersion = value.ToString();
				}
				if (GetItemValueFromDriveForMicro(2315, ref value))
				{
					identification.PowerSWID = value.ToString();
				}
				if (GetItemValueFromDriveForMicro(834, ref value))
				{
					identification.PowerSWVersion = value.ToString();
				}
				if (GetItemValueFromDriveForMicro(837, ref value))
				{
					identification.ApplicationID = value.ToString();
				}
				if (GetItemValueFromDriveForMicro(838, ref value))
				{
					identification.ApplicationRevision = value.ToString();
                }
                IdentificationChecker MCAidentificationChecker = new IdentificationChecker(m_comm);
                IdentificationStructure mcaIDStructure;
                if (MCAidentificationChecker.GetIdentificationStructure((byte)11, out mcaIDStructure))
                {
                    identification.MCASWID = mcaIDStructure.VS_id.ToString();
                    identification.MCASWVersion = mcaIDStructure.VS_rev.ToString();
                }

				string APIFirmwareInterface = string.Empty;

				if (ReadAPIFirmwareInterface(ref APIFirmwareInterface))
				{
					identification.APIFirmwareInterface = APIFirmwareInterface;
				}

				uint? tableListBaseAddress = 0x0300;
				uint? flashHeaderBaseAddress = null;
              	ushort tableCount = 0;
              	try
              	{
              		var tableListAddress = TargetInfo.GetModuleListRAMAddress(MCAidentificationChecker.GetAsString(identfication.WelvoviaCode), identfication.DeviceType);
					if(tableListAddress != null)
					{
						ModuleList moduleList = GetModuleList(TargetInfo.GetModuleListRAMAddress(MCAidentificationChecker.GetAsString(identfication.WelvoviaCode), identfication.DeviceType).Value);
						flashHeaderBaseAddress = moduleList.ModuleListEntries[0].Address;
						tableCount = moduleList.ModuleListEntries[0].TableCount;
					}
              	}
              	catch
              	{
              	}
              	MicroCommunicationHandler comm = SetMicroCommunication(tableListBaseAddress, flashHeaderBaseAddress, tableCount, MicroModuleType.Application);

				try
				{
					comm.UseFileCommunication = false;
					VBNFile file = comm.GetVBNFile(79, true, Guid.NewGuid());
					identification.MicroAppId = file.GetAsBinary();

					DataTable dt = file.AsDataTable;

					foreach (DataRow row in dt.Rows)
					{
						switch (row["ID"].ToString())
						{
							case "-1":
								identification.Date = row["V"].ToString();
								break;
							case "-2":
								identification.Time = row["V"].ToString();
								break;
							default:
								// not used
								break;
						}
					}
				}
				catch
				{
				}
				comm.UseFileCommunication = true;
				
				return identification;
			}
			else
			{
				MondeoIdentification identification = new MondeoIdentification();

				List<clsMtr> MTRs = new List<clsMtr>();
				//0 = Package ID
				//1 = Package Version
				//2 = Package RC
				//3 = Package Name
				//4 = FWApplicationNumber
				//5 = Language number
				MTRs.Add(new clsID(833));
				MTRs.Add(new clsID(840));
				MTRs.Add(new clsID(841));
				MTRs.Add(new clsMtr(301, 2, 2));
				MTRs.Add(new clsMtr(302, 1, 1));
				MTRs.Add(new clsMtr(170, 80, 1));

				List<string> values = null;

				if (ReadMultipleValuesFromDrive(MTRs, ref values))
				{
					identification.SWPackageID = values[0];
					identification.SWPackageVersion = values[1];
					identification.SWPackageRC = values[2];
					identification.SWPackageName = values[3];
                    identification.CurrentApplicationNumber = values[4];
					identification.CurrentLanguageNumber = values[5];
				}

				MTRs.Clear();
				MTRs.Add(new clsMtr(301, 80, 13));
				
				if (ReadMultipleValuesFromDrive(MTRs, ref values))
				{
					identification.UUID = values[0];
				}

				try
				{
					byte[] fData = GetFile("/flash0/application/appl" + identification.CurrentApplicationNumber + "/define.vdb");
					identification.DefineVDB = fData;
					
					VDBFile currentFile = new VDBFile(fData);
					foreach (DataRow item in currentFile.FileContent.Tables[0].Rows)
					{
						switch (item["SYMBOL"].ToString().ToUpper())
						{
							case "APPLVCXGENTIMESTR":
								identification.Date = item["VALUE"].ToString();
								break;

							case "RCUSER_COMPILEDBY":
								identification.CompiledBy = item["VALUE"].ToString();
								break;

							case "PKGID":
								identification.ApplicationID = item["VALUE"].ToString();
								break;

							case "PKGVER":
								identification.ApplicationRevision = item["VALUE"].ToString();
								break;

							case "CONTACT INFORMATION":
								identification.Info = item["VALUE"].ToString();
								break;
						}
					}
				}
				catch
				{
				}

				// get serial number
				try
				{
					GetSerialNumber(identification, 5);
				}
				catch (Exception)
				{
				}
				return identification;
			}
		}

		/// <summary>
		/// Gets Mondeo drive serial number
		/// </summary>
		/// <param name="identf">Mondeo Idenfitication structure to add the serial number to.</param>
		/// <param name="maxRetrys">Maximum retries to get the serial number.</param>
		private void GetSerialNumber(MondeoIdentification identf, int maxRetrys)
		{
			DataTable table = m_dataTableInterface.GetDataTable(344, 1505, false, Guid.NewGuid(), false);

			foreach (DataRow item in table.Rows)
			{
				if (item["DI"].ToString().Equals("S"))
				{
					identf.SerialNumber = item["value"].ToString();
				}
			}

			// if no serial number was received and retries remain
			if (identf.SerialNumber.Equals(string.Empty) && maxRetrys > 0)
			{
				maxRetrys--;
				Thread.Sleep(500);
				GetSerialNumber(identf, maxRetrys);
			}
		}

		/// <summary>
		/// Collects Micro (20) drive module table
		/// </summary>
		/// <param name="address">Address of module table</param>
		/// <returns>Module table for drive</returns>
		public ModuleList GetModuleList(uint address)
		{
			if (m_moduleList == null)
			{
				MicroCommunicationHandler comm = SetMicroCommunication(0x00000000, null, 0, MicroModuleType.NoModule);
				byte[] data = null;
				
				comm.ReadMicroRam(address, 15, ref data);
				m_moduleList = new ModuleList(data);
			}
			return m_moduleList;
		}

		private string ParseDatatableValuesToString(DataTable Dt, string sRowSeparataor)
		{
			string sTableValues = "";
			if (Dt != null && sRowSeparataor != null)
			{
				foreach (DataRow dr in Dt.Rows)
				{
					if (!string.IsNullOrEmpty(dr["Value"].ToString()))
					{
						sTableValues = sTableValues + dr["value"].ToString() + sRowSeparataor;
					}
				}
			}
			return sTableValues;
		}

		/// <summary>
		/// Gets extra information. E.g. product, slot and power label.
		/// </summary>
		/// <param name="driveInfos">List of drive info items to fill in.</param>
		public void ReadReadMondeoExtraInfo(List<DriveInfoItem> driveInfos)
		{
			try
			{
				DataTable DtValues = m_dataTableInterface.GetDataTable(338, 1501, false, Guid.NewGuid());
				foreach (DataRow dr in DtValues.Rows)
				{
					if (!string.IsNullOrEmpty(dr["Value"].ToString()))
					{
						DriveInfoItem item = GetSpecialItemFromListOrDummy(driveInfos, DriveInfoItem.DriveInfoItemType.CONTROL_BoardLabel);                        
                        item.Value += dr["value"].ToString() + " ";
					}
				}
			}
			catch (Exception)
			{
			}

			try
			{
				DataTable DtValues = m_dataTableInterface.GetDataTable(338, 1503, false, Guid.NewGuid());
				foreach (DataRow dr in DtValues.Rows)
				{
					if (!string.IsNullOrEmpty(dr["Value"].ToString()))
					{
                        DriveInfoItem item = GetSpecialItemFromListOrDummy(driveInfos, DriveInfoItem.DriveInfoItemType.CONTROL_ModuleLabel);
                        item.Value += dr["value"].ToString() + " ";                        
					}
				}
			}
			catch (Exception)
			{ 
			}

			try
			{
				DataTable DtValues = m_dataTableInterface.GetDataTable(338, 1504, false, Guid.NewGuid());
				foreach (DataRow dr in DtValues.Rows)
				{
					if (!string.IsNullOrEmpty(dr["Value"].ToString()))
					{                        
                        DriveInfoItem item = GetSpecialItemFromListOrDummy(driveInfos, DriveInfoItem.DriveInfoItemType.CONTROL_ProductLabel);
                        item.Value += dr["value"].ToString() + " ";
					}
				}
			}
			catch (Exception)
			{
			}

			try
			{
				DataTable DtValues = m_dataTableInterface.GetDataTable(348, 1504, false, Guid.NewGuid());
				foreach (DataRow dr in DtValues.Rows)
				{
					// option module language/regular version
					if (dr["DI"].ToString().Equals("1P"))
					{
						GetSpecialItemFromListOrDummy(driveInfos, DriveInfoItem.DriveInfoItemType.SLOTC_Name).Value = dr["value"].ToString();
					}
				}

				DtValues = m_dataTableInterface.GetDataTable(348, 1501, false, Guid.NewGuid());
				foreach (DataRow dr in DtValues.Rows)
				{
					// option module Serial number
					if (dr["DI"].ToString().Equals("S"))
					{
						GetSpecialItemFromListOrDummy(driveInfos, DriveInfoItem.DriveInfoItemType.SLOTC_Serial).Value = dr["value"].ToString();
					}
				}
			}
			catch (Exception)
			{
			}

			try
			{
				DataTable DtValues = m_dataTableInterface.GetDataTable(349, 1504, false, Guid.NewGuid());
				foreach (DataRow dr in DtValues.Rows)
                {
					// option module language/regular version
					if (dr["DI"].ToString().Equals("1P"))
					{
						GetSpecialItemFromListOrDummy(driveInfos, DriveInfoItem.DriveInfoItemType.SLOTD_Name).Value = dr["value"].ToString();
					}
				}

				DtValues = m_dataTableInterface.GetDataTable(349, 1501, false, Guid.NewGuid());
				foreach (DataRow dr in DtValues.Rows)
				{
					// option module Serial number
					if (dr["DI"].ToString().Equals("S"))
					{
						GetSpecialItemFromListOrDummy(driveInfos, DriveInfoItem.DriveInfoItemType.SLOTD_Serial).Value = dr["value"].ToString();
					}
				}
			}
			catch (Exception)
			{ 
			}

			try
			{
				DataTable DtValues = m_dataTableInterface.GetDataTable(350, 1504, false, Guid.NewGuid());
				foreach (DataRow dr in DtValues.Rows)
				{
					// option module language/regular version
					if (dr["DI"].ToString().Equals("1P"))
					{
						GetSpecialItemFromListOrDummy(driveInfos, DriveInfoItem.DriveInfoItemType.SLOTE_Name).Value = dr["value"].ToString();
					}
				}

				DtValues = m_dataTableInterface.GetDataTable(350, 1501, false, Guid.NewGuid());
				foreach (DataRow dr in DtValues.Rows)
				{
					// option module Serial number
					if (dr["DI"].ToString().Equals("S"))
					{
						GetSpecialItemFromListOrDummy(driveInfos, DriveInfoItem.DriveInfoItemType.SLOTE_Serial).Value = dr["value"].ToString();
					}
				}
			}
			catch (Exception)
			{
			}

			try
			{
                DataTable DtValues = m_dataTableInterface.GetDataTable(339, 1501, false, Guid.NewGuid());
                string Power1Label = ParseDatatableValuesToString(DtValues, " ");
                if (!string.IsNullOrEmpty(Power1Label))
				{
                    GetSpecialItemFromListOrDummy(driveInfos, DriveInfoItem.DriveInfoItemType.POWER1_BoardLabel).Value = Power1Label;
                }

                DtValues = m_dataTableInterface.GetDataTable(339, 1503, false, Guid.NewGuid());
                string Power1ModulLabel = ParseDatatableValuesToString(DtValues, " ");
                if (!string.IsNullOrEmpty(Power1Label))
                {
                    GetSpecialItemFromListOrDummy(driveInfos, DriveInfoItem.DriveInfoItemType.POWER1_ModuleLabel).Value = Power1ModulLabel;
                }

                DtValues = m_dataTableInterface.GetDataTable(339, 1504, false, Guid.NewGuid());
                string Power1ProductLabel = ParseDatatableValuesToString(DtValues, " ");
                if (!string.IsNullOrEmpty(Power1Label))
                {
                    GetSpecialItemFromListOrDummy(driveInfos, DriveInfoItem.DriveInfoItemType.POWER1_ProductLabel).Value = Power1ProductLabel;
                }

                DtValues = m_dataTableInterface.GetDataTable(344, 1505, false, Guid.NewGuid());
                string Power1FreqConverterProductLabel = ParseDatatableValuesToString(DtValues, " ");
                if (!string.IsNullOrEmpty(Power1Label))
                {
                    GetSpecialItemFromListOrDummy(driveInfos, DriveInfoItem.DriveInfoItemType.POWER1_FreqConverterProductLabel).Value = Power1FreqConverterProductLabel;
                }
			}
			catch (Exception)
			{
			}

            foreach (DriveInfoItem item in driveInfos)
            {
                item.Value = item.Value;   
            }
		}

		private DriveInfoItem GetSpecialItemFromListOrDummy(List<DriveInfoItem> driveInfos, DriveInfoItem.DriveInfoItemType type)
		{
			foreach (DriveInfoItem item in driveInfos)
			{
				if (item.Type == type)
				{
					return item;
				}
			}
			return new DriveInfoItem("", "", "", new clsID(0), false);
		}

		/// <summary>
		/// Collects values for (20). 
		/// </summary>
		/// <param name="driveInfos"></param>
		public void ReadMondeoDriveInfoValues(List<DriveInfoItem> driveInfos)
		{
			List<clsMtr> MTRs = new List<clsMtr>();
			List<IECDataTypes> dataType = new List<IECDataTypes>();
			List<byte[]> dataValues = new List<byte[]>();

			foreach (DriveInfoItem item in driveInfos)
			{
				MTRs.Add(item.MTR);
			}

			if (m_extMsgIntf.GetVariables(MTRs, ref dataType, ref dataValues))
			{
				if (dataValues.Count == driveInfos.Count && dataType.Count == driveInfos.Count)
				{
					for (int i = 0; i < dataValues.Count; i++)
					{
						string value = string.Empty;
						if (m_typeConverter.IsSpecialType((int)dataType[i]))
						{
							value = LoadSpecialDataTypeInfo((int)dataType[i]).GetFormattedValue(dataValues[i], "");
							driveInfos[i].Value = value;
						}
						else
						{
							if (m_typeConverter.ConvertToType(dataValues[i], (int)dataType[i], ref value))
							{
								driveInfos[i].Value = value;
							}
						}
					}
				}
			}
			else
			{
				// failed to read using read multiple method.
				for (int i = 0; i < MTRs.Count; i++)
				{
					List<clsMtr> tempMTRs = new List<clsMtr>();
					tempMTRs.Add(MTRs[i]);

					if (m_extMsgIntf.GetVariables(tempMTRs, ref dataType, ref dataValues))
					{
						// Bug in Mondeo FW - If application is not built correctly
						// the slot C package values (73, 2, x) may read as all zeros; hide them.
						if (MTRs[i].m_Module == 73 && MTRs[i].m_Table == 2 && MTRs[i].m_Row == 9)
						{
							if (ShouldHideSlotPackageid(dataValues))
							{
								driveInfos[i].FailedToRead = true;
							}
						}
						else if (MTRs[i].m_Module == 73 && MTRs[i].m_Table == 2 && MTRs[i].m_Row == 1)
						{
							if (ShouldHideSlotPackageid(dataValues))
							{
								driveInfos[i].FailedToRead = true;
							}
						}
						else if (MTRs[i].m_Module == 73 && MTRs[i].m_Table == 2 && MTRs[i].m_Row == 2)
						{
							if (ShouldHideSlotPackageid(dataValues))
							{
								driveInfos[i].FailedToRead = true;
							}
						}

						string value = string.Empty;
						if (m_typeConverter.IsSpecialType((int)dataType[0]))
						{
							value = LoadSpecialDataTypeInfo((int)dataType[0]).GetFormattedValue(dataValues[0], "");
							driveInfos[i].Value = value;
						}
						else
						{
							if (m_typeConverter.ConvertToType(dataValues[0], (int)dataType[0], ref value))
							{
								driveInfos[i].Value = value;
							}
						}
					}
					else
					{
						driveInfos[i].FailedToRead = true;
					}
				}
			}
		}

		private bool ShouldHideSlotPackageid(List<byte[]> arrays)
		{
			bool val = false;
			if (arrays[0].Length != 0)
			{
				byte val2 = 0x00;
				for (int i = 0; i < arrays[0].Length; i++)
				{
					val2 = (byte)(val2 | (byte)arrays[0][i]);
				}
				if (val2 == 0x00)
				{
					val = true;
				}
			}
			return val;
		}



		/// <summary>
		/// Reads multiple drive values from drive given the mtrs. Optionally the method uses formatting
		/// when reading values from the drive.
		/// </summary>
		/// <param name="MTRs"></param>
		/// <param name="values"></param>
		/// <returns></returns>
		public bool ReadMultipleValuesFromDrive(List<clsMtr> MTRs, ref List<string> values)
		{
			values = new List<string>();
			
			List<IECDataTypes> dataTypes = new List<IECDataTypes>();
			List<byte[]> dataValues = new List<byte[]>();

			if (m_extMsgIntf.GetVariables(MTRs, ref dataTypes, ref dataValues))
			{
				for (int i = 0; i < dataValues.Count; i++)
				{
					string value = String.Empty;
					if (m_typeConverter.IsSpecialType((int)dataTypes[i]))
					{
						value = LoadSpecialDataTypeInfo((int)dataTypes[i]).GetFormattedValue(dataValues[i], "");
						values.Add(value);
					}	
					else if (m_typeConverter.ConvertToType(dataValues[i], (int)dataTypes[i], ref value))
					{
						values.Add(value);
					}
				}

				if (values.Count == MTRs.Count)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reads multiple drive values from drive given the mtrs. This method does not format the values.
		/// To get formatted values use the string list overload.
		/// </summary>
		/// <param name="MTRs"></param>
		/// <param name="values"></param>
		/// <returns></returns>
		public bool ReadMultipleValuesFromDrive(List<clsMtr> MTRs, ref List<byte[]> values)
		{
			values = new List<byte[]>();

			List<IECDataTypes> dataTypes = new List<IECDataTypes>();
			List<byte[]> dataValues = new List<byte[]>();

			if (m_extMsgIntf.GetVariables(MTRs, ref dataTypes, ref dataValues))
			{
				for (int i = 0; i < dataValues.Count; i++)
				{
					values.Add(dataValues[i]);
				}

				if (values.Count == MTRs.Count)
				{
					return true;
				}
			}
			return false;
		}
		#endregion
		#region mca

		public MemoryHeader GetMCAMemoryHeader()
		{
			try
			{
				MicroCommunicationHandler comm = SetMicroCommunication(0x00000000, null, 0, MicroModuleType.NoModule);
				MemoryParser mcaMemParser = new MemoryParser(comm);
				return mcaMemParser.GetMemoryHeader();
			}
			catch
			{
				return null;
			}
		}

		public ParameterSetStructure GetMCAParameterSet()
		{
			MicroCommunicationHandler comm = SetMicroCommunication(0x00000000, null, 0, MicroModuleType.NoModule);
			MemoryParser mcaMemParser = new MemoryParser(comm);
			return mcaMemParser.GetParameterSet();
		}
        public bool SetMCAParameterSet(ParameterSetStructure parameterSet)
		{
			MicroCommunicationHandler comm = SetMicroCommunication(0x00000000, null, 0, MicroModuleType.NoModule);
			MemoryParser mcaMemParser = new MemoryParser(comm);
			return mcaMemParser.SetParameterSet(parameterSet); 
		}
		#endregion

		#region Debug
		public void DebugPrint()
		{
			if (_HMIDebug && m_comm is HMIMain)
			{
				AddEvent(new DCTEvent("HMICounters:", m_drive.DriveName, DCTEvent.EventType.Info));
				DataTable table = ((HMIMain)m_comm).GetCounters();
				foreach (DataRow row in table.Rows)
				{
					AddEvent(new DCTEvent(row[0].ToString() + " " + row[1].ToString(), m_drive.DriveName, DCTEvent.EventType.Info));
				}
			}
		}

		/// <summary>
		/// Gets HMI counters. Should only be called if communication is used.
		/// </summary>
		/// <returns>HMI counter table.</returns>
		public DataTable GetHMICounters()
		{
			if (m_comm != null && m_comm is HMIMain)
			{
				return ((HMIMain)m_comm).GetCounters();
			}
			return null;
		}

		public UInt32 GetHMICounter(int counter)
		{
			if (m_comm != null && m_comm is HMIMain)
			{
				return ((HMIMain)m_comm).GetCounter((HMIMain.DiagnosticCounter)counter);
			}
			return 0;
		}

		#endregion
		#region ExternalMessageInterface
		/// <summary>
		/// Handles and reports errors from EMI.
		/// </summary>
		/// <param name="o">EMI Object.</param>
		/// <param name="message">Message received from EMI.</param>
		/// <param name="type">EMI error type.</param>
		private void EMIErrorHandler(object o, string message, ExternalMessageInterface.EMIErrorType type)
		{
			if (_DEBUG)
			{
				if (type == ExternalMessageInterface.EMIErrorType.Warning)
				{
					AddEvent(new DCTEvent("EMI/HMI error: " + message, m_drive.DriveName, DCTEvent.EventType.Warning));
				}
				else if (type == ExternalMessageInterface.EMIErrorType.Error)
				{
					AddEvent(new DCTEvent("EMI/HMI error: " + message, m_drive.DriveName, DCTEvent.EventType.Error));
				}
				else if (type == ExternalMessageInterface.EMIErrorType.Info)
				{
					AddEvent(new DCTEvent("EMI/HMI error: " + message, m_drive.DriveName, DCTEvent.EventType.Info));
				}
			}
		}
		#endregion

		#region HMIErrorHandling
		/// <summary>
		/// Handles events where the HMI wants CommLink to report an error as it is transferring a message.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="info">Error information from CommLink</param>
		private void CommLinkObject_ErrorInfoEvent(object sender, string info)
		{
			AddEvent(new DCTEvent(info, m_drive.DriveName, DCTEvent.EventType.Error));
		}

		public bool GetItemValueFromDrive(Item item, bool updateVars)
		{
			object value = null;
			if (updateVars)
			{
				foreach (ItemAttribute var in item.GetItemVars())
				{
					if (GetElementValueFromDrive(var, ref value))
					{
						var.Value = value;
					}
					else
					{
						return false;
					}
				}
			}

			if (!item.Visible)
			{
			    return true;
			}
			
			if (GetItemValueFromDrive(item, ref value))
			{
				item.SetValue(value);
				if (item.TriggerSpecialFunctionAfterValueChange && item.HasValueChanged)
				{
					m_drive.TriggerStructureUpdate();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads an item value from the drive.
		/// </summary>
		/// <param name="item">Item to read.</param>
		/// <param name="value">Read value.</param>
		/// <returns>True if successful.</returns>
		private bool GetItemValueFromDrive(Item item, ref object value)
		{
			Endianness endian = new Endianness();
			int IECType = 0;
			int module = 0;
			int table = 0;
			int row = 0;

			try
			{
				if (m_drive.CommunicationSettings.Model != DriveModel.Mondeo)
				{
					byte type = 0;
					byte[] data = null;
					string microValue = "";

					if (m_extMsgIntf.ReadVariable(1, (ushort)item.ItemID, 1, ref type, ref data))
					{
						if (data == null)
						{
							return false;
						}

						data = endian.SwapBytes(data);
						if (m_typeConverter.ConvertToType(data, type, ref microValue))
						{
							value = microValue;
							return true;
						}
					}
					return false;
				}

				foreach (ItemAttribute attribute in item.Children)
				{
					if (attribute.Name == "Var")
					{
						foreach (AttributeValue attributeValue in attribute.Children)
						{
							if (attributeValue.Name.Equals("Type"))
							{
								IECType = Convert.ToInt32(attributeValue.Value);
								break;
							}
						}

						module = Convert.ToInt32(attribute.Module);
						table = Convert.ToInt32(attribute.Table);
						row = Convert.ToInt32(attribute.Row);

						if (!m_typeConverter.IsSpecialType(IECType))
						{
							string stringValue = "";
							if (!GetItemValueAsString(module, table, row, IECType, ref stringValue))
							{
								continue;
							}
							value = stringValue;
							return true;
						}

						byte[] arrayValue = null;
						if (GetItemValueAsArrayForSpecialType(module, table, row, IECType, ref arrayValue))
						{
							value = arrayValue;
							return true;
						}
					}
				}
			}
			catch (Exception e)
			{
				AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM22").Replace("#ID#", item.ItemID.ToString()) + EventDefinitionManager.FormatException(e.Message), m_drive.DriveName, DCTEvent.EventType.Warning));
			}
			return false;
		}

		/// <summary>
		/// Reads an element value from the drive.
		/// </summary>
		/// <param name="element">Element to read.</param>
		/// <param name="value">Read value.</param>
		/// <returns>True if successful.</returns>
		public bool GetElementValueFromDrive(Element element, ref object value)
		{
			int IECType = 0;
			int module = 0;
			int table = 0;
			int row = 0;

			try
			{
				if (m_drive.CommunicationSettings.Model != DriveModel.Mondeo)
				{
					byte type = 0;
					ushort address = 0;

					foreach (AttributeValue attributeValue in element.Children.FindAll(e => e is AttributeValue))
					{
						switch (attributeValue.Name)
						{
							case "Type":
								type = Convert.ToByte(attributeValue.Value);
								break;
							case "Address":
								address = Convert.ToUInt16(attributeValue.Value);
								break;
						}
					}

					if (type == 0 || address == 0)
					{
						return false;
					}

					value = GetVarValueFromMicro(type, address);
					return true;
				}

				foreach (AttributeValue attributeValue in element.Children.FindAll(e => e is AttributeValue))
				{
					if (attributeValue.Name.Equals("Type"))
					{
						IECType = Convert.ToInt32(attributeValue.Value);
						break;
					}
				}

				if (IECType == 0)
				{
					return true;
				}

				module = Convert.ToInt32(element.Module);
				table = Convert.ToInt32(element.Table);
				row = Convert.ToInt32(element.Row);

				if (!m_typeConverter.IsSpecialType(IECType))
				{
					string stringValue = "";
					if (GetItemValueAsString(module, table, row, IECType, ref stringValue))
					{
						value = stringValue;
						return true;
					}
				}
				else
				{
					byte[] arrayValue = null;
					if (GetItemValueAsArrayForSpecialType(module, table, row, IECType, ref arrayValue))
					{
						value = arrayValue;
						return true;
					}
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Reads a value by ID from a micro drive.
		/// </summary>
		/// <param name="ID">Item ID.</param>
		/// <param name="value">Read value.</param>
		/// <returns>True if successful.</returns>
		public bool GetItemValueFromDriveForMicro(ushort ID, ref object value)
		{
			try
			{
				Endianness endian = new Endianness();
				if (m_drive.CommunicationSettings.Model != DriveModel.Mondeo)
				{
					byte IECType = 0;
					byte[] data = null;
					string stringValue = "";

					if (m_extMsgIntf.ReadVariable(1, ID, 1, ref IECType, ref data))
					{
						if (data == null)
						{
							return false;
						}

						data = endian.SwapBytes(data);
						if (m_typeConverter.ConvertToType(data, IECType, ref stringValue))
						{
							value = stringValue;
							return true;
						}
					}
				}
			}
			catch (Exception e)
			{
				AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM22").Replace("#ID#", ID.ToString()) + EventDefinitionManager.FormatException(e.Message), m_drive.DriveName, DCTEvent.EventType.Warning));
			}
			return false;
		}

		/// <summary>
		/// Reads the values of several items from the drive.
		/// </summary>
		/// <param name="items">Items to read.</param>
		/// <param name="values">Read values.</param>
		/// <returns>True if successful.</returns>
		public bool GetItemValuesFromDrive(List<Item> items, ref List<string> values)
		{
			List<clsMtr> MTRs = new List<clsMtr>();
			foreach (Item item in items)
			{
				MTRs.Add(new clsMtr(item.Module, item.Table, item.Row));
			}
			return GetItemValuesFromDrive(MTRs, ref values);
		}

		/// <summary>
		/// Reads the values of several MTRs from the drive.
		/// </summary>
		/// <param name="items">MTRs to read.</param>
		/// <param name="values">Read values.</param>
		/// <returns>True if successful.</returns>
		public bool GetItemValuesFromDrive(List<clsMtr> items, ref List<string> values)
		{
			try
			{
				if (m_drive.CommunicationSettings.Model != DriveModel.Mondeo)
				{
					return false;
				}

				values = new List<string>();
				List<IECDataTypes> dataTypes = new List<IECDataTypes>();
				List<byte[]> dataValues = new List<byte[]>();

				if (!m_extMsgIntf.GetVariables(items, ref dataTypes, ref dataValues))
				{
					return false;
				}

				if (dataValues.Count != items.Count || dataTypes.Count != items.Count)
				{
					return false;
				}

				for (int i = 0; i < dataValues.Count; i++)
				{
					string value = string.Empty;
					if (m_typeConverter.ConvertToType(dataValues[i], (int)dataTypes[i], ref value))
					{
						values.Add(value);
					}
					else
					{
						return false;
					}
				}
				return true;
			}
			catch (Exception e)
			{
				AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM23") + EventDefinitionManager.FormatException(e.Message), m_drive.DriveName, DCTEvent.EventType.Warning));
			}
			return false;
		}
		#endregion
	}
}
