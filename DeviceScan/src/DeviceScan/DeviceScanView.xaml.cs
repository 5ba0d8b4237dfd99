/*
 * Shows a window that looks for drives on serial ports and over Ethernet, and lets the user pick
 * one or more of them. The constructor builds the Ethernet scanner and starts a looping thread.
 * Loading the window or pressing Scan clears the old results, starts a display timer and runs a
 * short worker that asks that loop to list serial ports and restarts the Ethernet scanner. The
 * loop turns each port or Ethernet notification into a Connection in m_PortList, identifies it,
 * and posts a TargetDevice to the bound list through the dispatcher. Choosing a device fills
 * SelectedList, and closing the window aborts the loop and closes every connection still held.
 */
namespace DeviceScan
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Documents;
	using System.Windows.Media;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Windows.Threading;
	using System.Linq;
	using System.Threading;
	using System.Windows.Data;
	using System.Collections.ObjectModel;
	using System.Xml;
	using HMI;
	using IDataLink = CommInterfaces.ICommLink;
	using ICommObject = CommInterfaces.ICommunication;
	using SerialSettings = Serial.SerialPortSettings;

	public partial class DeviceScanView : Window
	{
		/// <summary>
		/// Narrowest width, in WPF layout units, that Thumb_DragDelta lets a column be dragged to.
		/// </summary>
		private const int COLUMN_MIN_WIDTH = 20;

		/// <summary>
		/// Raised by ExceptionHandler when ClearScan fails to close a connection; with no
		/// subscriber the error is dropped.
		/// </summary>
		public event ThrowExceptionDelegate ThrowExceptionEvent;

		#region Member Variables
		private bool m_ScanEthernet;
		private bool m_ScanSerial;
		/// <summary>
		/// When true, devices flagged InBootMode can also be selected and returned; read by
		/// TargetView_SelectionChanged and btnSelect_Click.
		/// </summary>
		private bool m_AllowSelectingDevicesInBootMode = false;

		/// <summary>
		/// Created only when Ethernet scanning is on and a brand ID list is given; otherwise it
		/// stays null and every Ethernet step checks for that.
		/// </summary>
		private Scanner m_EthernetScanner = null;
		/// <summary>
		/// Bound as ItemsSource of m_TargetView and changed only through AddTargetToList and
		/// ClearScan, both of which run on the UI thread.
		/// </summary>
		private ObservableCollection<TargetDevice> m_TargetList = new ObservableCollection<TargetDevice>();

		/// <summary>
		/// Serial ports that threw UnauthorizedAccessException while being probed; the scan thread
		/// fills it and each timer tick lists it in the status label.
		/// </summary>
		private List<string> m_NoAccessPorts = new List<string>();

		/// <summary>
		/// Every connection found in the current scan, shared by the scan thread and the UI thread;
		/// code that walks or changes it locks on the list itself.
		/// </summary>
		private List<Connection> m_PortList = new List<Connection>();
		private List<TargetDevice> m_SelectedList = new List<TargetDevice>();
		/// <summary>
		/// Ethernet scanner notifications waiting to be processed: Scanner_NewMessage appends and
		/// the scan thread removes.
		/// </summary>
		private List<EthernetHMIScannerNotificationMessage> m_EthernetMessages = new List<EthernetHMIScannerNotificationMessage>();

		private DispatcherTimer m_Timer;

		/// <summary>
		/// Maximum time in milliseconds spent for scanning devices.
		/// </summary>
		private int timeScan;
		/// <summary>
		/// Minimum time to spend in seconds between two scans of the same target device.
		/// </summary>
		private int minTimeBetweenScans;
		/// <summary>
		/// Milliseconds since the last ScanDevices call, raised by m_TimerInterval on each tick.
		/// </summary>
		private int m_TimePassed;
		/// <summary>
		/// Interval of the scan timer in milliseconds.
		/// </summary>
		private int m_TimerInterval;
		/// <summary>
		/// Serial port that is probed before all others on a new scan, if it is among the available
		/// ports.
		/// </summary>
		private string m_PreviousPort;
		/// <summary>
		/// Timeout handed to new TCP comm objects and to the identification checker; when null, TCP
		/// objects get 1000 instead.
		/// </summary>
		private int? m_CommTimeout;

		private string m_TitleString;
		private string m_BootLoaderString;
		private string m_SelectString;
		private string m_ScanningString;
		private string m_ScanString;
		private string m_NotConnectedString;
		private string m_ConnectionString;
		private string m_ScanContentString;
		private string m_Typename;
		private string m_VCI;

		/// <summary>
		/// True while DidTheScanThings runs; ScanDevices returns early while it is set.
		/// </summary>
		private bool m_DataLoaded = false;

		private Thread m_ScanThread;
		/// <summary>
		/// Matched against by GetDriveInfo to fill in name, type and brand of identified drives.
		/// </summary>
		private List<DeviceIdentification> m_FactoryDriveList;
		/// <summary>
		/// Set by DidTheScanThings to ask the scan thread for one serial port pass; the thread
		/// clears it after that pass.
		/// </summary>
		private bool m_ScanNewSerialPorts;
		#endregion

		#region Constructors
		public DeviceScanView(bool multiSelection, IList<string> BrandIDList, List<DeviceIdentification> deviceList, VisibleColumns columns, XmlDataProvider LanguageProvider, bool scanEthernet, bool scanSerial)
		{
			#region paths and strings
			// With 500 ms ticks and a 10000 ms scan time, the title switches to the finished text
			// after 20 ticks, that is 10 seconds.
			this.timeScan = 10000;
			this.minTimeBetweenScans = 5;
			this.m_TimerInterval = 500;
			this.m_TitleString = "Device scan";
			this.m_BootLoaderString = "No device found";
			this.m_SelectString = "Select device";
			this.m_ScanningString = "Scan finished";
			this.m_ScanString = "Scanning";
			this.m_NotConnectedString = "Not connected";
			this.m_ConnectionString = "Connection could not be closed";
			this.m_ScanContentString = "No access";
			this.m_Typename = "Bootloader";
			this.m_VCI = "VCI";
			#endregion
			this.m_ScanEthernet = scanEthernet;
			this.m_ScanSerial = scanSerial;
			this.m_FactoryDriveList = deviceList;

			// Without a brand ID list no scanner is made, even when Ethernet scanning is
			// requested, so Ethernet devices are never found.
			if (m_ScanEthernet)
			{
				if (BrandIDList != null)
				{
					// The scanner class is chosen to match the bitness of the running process.
					if (!this.Environment64Bit)
					{
						this.m_EthernetScanner = new Scanner_x86();
					}
					else
					{
						this.m_EthernetScanner = new Scanner_x64();
					}
					m_EthernetScanner.SetBrandIDFactoryScanSetting(BrandIDList);
					m_EthernetScanner.NewMessage += new EthernetHMIScannerNotificationMessageInterface(Scanner_NewMessage);
				}
			}

			// Must run before anything touches m_TargetView or the buttons, since the markup
			// creates them.
			InitializeComponent();
			// Language setup runs before columns are removed because it addresses columns 8 and 9
			// by their markup position; after removals those indexes could shift or not exist.
			SetLanguageResourceDictionary(LanguageProvider);
			SetVisibilityOfColumns(columns);
			m_TargetView.ItemsSource = m_TargetList;
			// Passing true as the last argument makes the handler run even for drag events the
			// column header has already marked handled.
			m_TargetView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), true);
			m_TargetView.AddHandler(Control.MouseDoubleClickEvent, new RoutedEventHandler(TargetView_DoubleClick));

			if (multiSelection)
			{
				m_TargetView.SelectionMode = SelectionMode.Extended;
			}
			else
			{
				m_TargetView.SelectionMode = SelectionMode.Single;
			}
			#region set timer and start thread
			// The timer is only prepared here; ScanDevices starts it.
			m_Timer = new DispatcherTimer();
			m_Timer.Interval = new TimeSpan(0, 0, 0, 0, this.m_TimerInterval);
			m_Timer.Tick += new EventHandler(m_Timer_Tick);
			// The thread starts at once but does little until a scan sets m_ScanNewSerialPorts or
			// the Ethernet scanner queues messages.
			m_ScanThread = new Thread(() => ScanDevicesLoop());
			m_ScanThread.Start();
			#endregion
		}

		public DeviceScanView(Style windowStyle, bool multiSelection, IList<string> BrandIDList, List<DeviceIdentification> deviceList, VisibleColumns columns, XmlDataProvider LanguageProvider, bool scanEthernet, bool scanSerial)
			: this(multiSelection, BrandIDList, deviceList, columns, LanguageProvider, scanEthernet, scanSerial)			
		{
			// Assigned after the chained constructor has run, so it replaces any style set before.
			this.Style = windowStyle;
		}

		public DeviceScanView(String previousPort, Style windowStyle, bool multiSelection, IList<string> BrandIDList, List<DeviceIdentification> deviceList, VisibleColumns columns, XmlDataProvider LanguageProvider, bool scanEthernet, bool scanSerial)
			: this(windowStyle, multiSelection, BrandIDList, deviceList, columns, LanguageProvider, scanEthernet, scanSerial)
		{
			this.m_PreviousPort = previousPort;
		}

		public DeviceScanView(int? communicationTimeout, String previousPort, Style windowStyle, bool multiSelection, IList<string> BrandIDList, List<DeviceIdentification> deviceList, VisibleColumns columns, XmlDataProvider LanguageProvider, bool scanEthernet, bool scanSerial) 
			: this(previousPort, windowStyle, multiSelection, BrandIDList, deviceList, columns, LanguageProvider, scanEthernet, scanSerial)			
		{
			// These values are assigned after the scan thread is already running; the loop reads
			// them only once a scan has started, which happens when the window loads.
			this.m_CommTimeout = communicationTimeout;
		}
		#endregion

		private bool Environment64Bit
		{
			get
			{
				// IntPtr.Size is 4 in a 32-bit process, so the property is true for any other
				// pointer size.
				if (IntPtr.Size == 4)
				{
					return false;
				}
				return true;
			}
		}

		#region Events
		#region Window
		/// <summary>
		/// Handles the Loaded event of the Window control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Loading the window starts the first scan with no user action.
			this.ScanDevices();
		}

		/// <summary>
		/// Handles the Closed event of the Window control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void Window_Closed(object sender, EventArgs e)
		{
			//Aborts the scan thread if its active
			if (m_ScanThread.ThreadState != System.Threading.ThreadState.Stopped)
			{
				// The loop thread never leaves its while loop by itself, so it is aborted here
				// unless it has already stopped.
				m_ScanThread.Abort();
			}

			//Close ethernet
			if (m_EthernetScanner != null)
			{
				m_EthernetScanner.Close();
			}

			// ClearScan closes every connection still in m_PortList; connections handed to the
			// caller were taken out of it in btnSelect_Click, so they stay open.
			this.ClearScan();
			// Detaches the tick handler.
			m_Timer.Tick -= new EventHandler(m_Timer_Tick);
		}

		void m_Timer_Tick(object sender, EventArgs e)
		{
			m_TimePassed += this.m_TimerInterval;

			// Once the scan time is reached the title shows the result on every later tick:
			// m_BootLoaderString for no device, or m_ScanningString, with the single row selected
			// when exactly one device was found.
			if (m_TimePassed >= this.timeScan)
			{
				if (m_TargetList.Count == 0)
				{
					Title = this.m_BootLoaderString;
				}
				else if (m_TargetList.Count == 1)
				{
					Title = this.m_ScanningString;
					m_TargetView.SelectedIndex = 0;
				}
				else
				{
					Title = this.m_ScanningString;
				}
			}
			else
			{
				// Animates the title while scanning: it alternates between m_ScanString and that
				// text with a slash, for example Device scan, Device scan/, Scanning, Scanning/,
				// Scanning.
				if (Title.Contains("/"))
				{
					Title = this.m_ScanString;
				}
				else
				{
					Title = Title + "/";
				}
			}
			// The label is rebuilt from scratch on every tick, for example ports A and B give the
			// no-access text followed by " (A, B".
			if (m_NoAccessPorts.Count > 0)
			{
				m_ScanContent.Content = (this.m_ScanContentString + " (");
				lock (m_NoAccessPorts)
				{
					for (int i = 0; i < m_NoAccessPorts.Count; i++)
					{
						m_ScanContent.Content += m_NoAccessPorts[i];
						if (i + 1 < m_NoAccessPorts.Count)
							m_ScanContent.Content += ", ";
					}
				}
			}
		}
		#endregion
		#region Ethernet
		private void Scanner_NewMessage(EthernetHMIScannerNotificationMessage Message)
		{
			// Runs on the scanner's side; the lock guards against the scan thread removing entries
			// at the same time.
			lock (m_EthernetMessages) { m_EthernetMessages.Add(Message); }
		}
		#endregion
		#region Targetlist
		private void TargetView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Disabled first so that a selection holding only boot-mode devices, with boot-mode
			// selection off, leaves the button off.
			m_BtnSelect.IsEnabled = false;
			if (m_TargetView.SelectedItems.Count > 0)
			{
				// With boot-mode selection allowed, any non-empty selection is enough.
				if (this.AllowSelectingDevicesInBootMode)
				{
					m_BtnSelect.IsEnabled = true;
					return;
				}
				foreach (TargetDevice target in m_TargetView.SelectedItems)
				{
					if (!target.Connection.InBootMode)
					{
						m_BtnSelect.IsEnabled = true;
					}
				}
			}
		}

		private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
		{

			// The handler is attached to the whole list view, so only thumbs inside a column
			// header go on to the width check.
			Thumb senderAsThumb = e.OriginalSource as Thumb;
			GridViewColumnHeader senderHeader = senderAsThumb.TemplatedParent as GridViewColumnHeader;

			if (senderHeader == null)
				return;

			// Snaps a column dragged below the minimum back to COLUMN_MIN_WIDTH.
			if (senderHeader.Column.ActualWidth < COLUMN_MIN_WIDTH)
			{
				senderHeader.Column.Width = COLUMN_MIN_WIDTH;
			}
		}

		private void TargetView_DoubleClick(object sender, RoutedEventArgs e)
		{
			// Walks up the visual tree from the clicked element to the list view; only a
			// double-click inside a row finds a ListViewItem, so clicks on headers or empty space
			// do nothing.
			DependencyObject original = e.OriginalSource as DependencyObject;
			if (original != null)
				for (DependencyObject i = original; i != null && i != m_TargetView; i = VisualTreeHelper.GetParent(i))
				{
					ListViewItem item = i as ListViewItem;
					if (item != null)
					{
						// The row is selected before the select handler runs, because that handler
						// reads SelectedItems.
						item.IsSelected = true;
						btnSelect_Click(this, null);
					}
				}
		}
		#endregion
		#region Buttons
		private void btnScan_Click(object sender, RoutedEventArgs e)
		{
			this.ScanDevices();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void btnSelect_Click(object sender, RoutedEventArgs e)
		{

			// Ignores calls before the window has loaded.
			if (!this.IsLoaded)
				return;

			if (m_SelectedList != null)
			{
				m_SelectedList.Clear();
				foreach (TargetDevice target in m_TargetView.SelectedItems)
				{
					// Applies the same boot-mode rule as TargetView_SelectionChanged, so
					// disallowed boot-mode devices are dropped from the result.
					if ((target.Connection.InBootMode && this.AllowSelectingDevicesInBootMode) || !target.Connection.InBootMode)
					{
						//Remove Connection to the target if chosen
						lock (m_PortList)
						foreach (Connection connection in m_PortList)
						{
							// Taking the chosen connection out of m_PortList keeps ClearScan,
							// which runs on close, from closing the link handed to the caller.
							if (connection == target.Connection)
							{
								m_PortList.Remove(connection);
								break;
							}
						}

						m_SelectedList.Add(target);
					}
				}

				// DialogResult is true only when at least one device made it into SelectedList.
				if (m_SelectedList.Count > 0)
				{
					DialogResult = true;
				}
				else
				{
					DialogResult = false;
				}
			}
			else
			{
				DialogResult = false;
			}

			this.Close();

		}

		private void ExceptionHandler(Exception e)
		{
			// Without a subscriber the exception is silently dropped.
			if (ThrowExceptionEvent != null)
			{
				ThrowExceptionEvent(e);
			}
		}
		#endregion
		#endregion

		#region Threads
		private void ScanDevicesLoop()
		{
			while (true)
			{
				#region Serial scan
				// One serial pass runs per request; later loop passes skip it until
				// DidTheScanThings sets the flag again.
				if (m_ScanNewSerialPorts)
				{
					List<string> portList = new SerialPortScanner().ScanForOpenAvailablePorts().ToList();

					if (!string.IsNullOrEmpty(m_PreviousPort))
					{
						// Moves the previous port to the front, for example COM1, COM4, COM7 with
						// previous port COM4 become COM4, COM1, COM7.
						if (portList.Contains(m_PreviousPort))
						{
							portList.Remove(m_PreviousPort);
							portList.Insert(0, m_PreviousPort);
						}
					}
					foreach (string port in portList)
					{
						try
						{
							Connection connection = new Connection();
							connection.Port = port;
							connection.Opened = false;
							bool inBootMode;
							// Probes the port and returns the detected device; a failure here
							// skips the rest of this port.
							connection.Device = Utils.GetCurrentDevice(port, out inBootMode);
							// inBootMode is true when the port could be opened; such a port gets a
							// data link and protocol detector here and is added to m_PortList. The
							// detector then tells boot mode from a normal drive.
							if (inBootMode)
							{
								connection.Type = Connection.ConnectionType.Serial;
								SerialSettings settings = new SerialSettings();
								settings.PortName = port;
								connection.DataLink = new Serial.SerialComm(settings);
								connection.ProtocolDetector = new ProtocolDetector(connection.DataLink);
								// The detector's result arrives in
								// ProtocolDetector_NewMessageDetected, which decides whether the
								// connection is identified as a drive or shown as a bootloader.
								connection.ProtocolDetector.NewMessageDetected += new ProtocolDetectedHandler(ProtocolDetector_NewMessageDetected);
								lock (m_PortList) { m_PortList.Add(connection); }
							}
						}
						catch (Exception ex)
						{
							// Only access-denied ports are recorded for the status label; other
							// failures skip the port without notice.
							if (ex is UnauthorizedAccessException)
							{
								m_NoAccessPorts.Add(port);
							}
						}
					}
					m_ScanNewSerialPorts = false;
				}
				#endregion

				#region Init
				bool done = false;

				if (m_EthernetScanner != null)
				{
					// Ethernet notifications are processed only while the scanner reports it is
					// not done; without a scanner the message list stays empty.
					done = m_EthernetScanner.IsDone();
				}

				if (!done)
				{
					//Circle through messages
					for (int i = 0; i < m_EthernetMessages.Count; i++)
					{
						EthernetHMIScannerNotificationMessage message = m_EthernetMessages[i];
						// Each message is taken off the shared list under its lock before its
						// connection is built.
						lock (m_EthernetMessages) { m_EthernetMessages.Remove(message); }

						try
						{
							lock (m_PortList)
							{
								EASerialCommHMI HMIConnection;
								TCPHMICommObject HMIComObject;
								// Without a configured timeout the TCP comm object gets 1000; the
								// other arguments are the same in both branches.
								if (this.m_CommTimeout.HasValue)
								{
									HMIComObject = new TCPHMICommObject(message.IpAddress, (int)message.Port, Consts.INVOKING_PRIORITY_MEDIUM_LOW_WORKER, 100, this.m_CommTimeout.Value);
								}
								else
								{
									HMIComObject = new TCPHMICommObject(message.IpAddress, (int)message.Port, Consts.INVOKING_PRIORITY_MEDIUM_LOW_WORKER, 100, 1000);
								}
								HMIConnection = new EASerialCommHMI(HMIComObject);
								//Creates a connection and adds it to the target list
								Connection connection = new Connection();
								// Marked opened at once, so the identification stage below skips
								// Ethernet connections; the row shows the name from the
								// notification with blank type and brand.
								connection.Opened = true;

								connection.Port = message.IpAddress;
								connection.EthernetPort = message.Port;
								connection.Device = message.DeviceID;
								connection.Type = Connection.ConnectionType.Ethernet;
								connection.HMIConnection = new ServoCommObject(HMIConnection);
								m_PortList.Add(connection);

								TargetDevice target = new TargetDevice(connection);

								target.DriveName = message.FriendlyName;
								target.DriveType = "";
								target.Brand = "";

								// Posting to the dispatcher keeps changes to the bound target list
								// on the UI thread.
								this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action_TargetDevice(AddTargetToList), target);
							}
						}
						catch (Exception)
						{
						}
					}
				}
				#endregion

				#region Check identification
				// Every pass walks all connections not yet opened; each one is shown at most once,
				// because it is marked opened when its row is posted.
				lock (m_PortList)
				for (int i = 0; i < m_PortList.Count; i++)
				{
					Connection connection = m_PortList[i];
					if (!connection.Opened)
					{
						// A serial connection with no HMI connection is still waiting for its
						// protocol detector.
						if (connection.HMIConnection == null)
						{
							// InBootMode is set by the detector, so such a device is listed as a
							// bootloader with m_Typename and m_VCI and no identification.
							if (connection.InBootMode)
							{
								TargetDevice target = new TargetDevice(connection);
								target.DriveType = this.m_Typename;
								target.Info = this.m_VCI;
								connection.Opened = true;
								this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action_TargetDevice(AddTargetToList), target);
							}
						}
						else
						{
							ServoCommObject servoCom = connection.HMIConnection;
							// An HMI connection here was made by the detector's error result;
							// identification is tried only when its status is OK.
							if (servoCom.GetStatus() == ServoCommObject.STATUS_OK)
							{
								TargetDevice target = new TargetDevice(connection);
								IdentificationChecker identificationChecker = new IdentificationChecker((ICommObject)servoCom, m_CommTimeout);

								#region Check identification
								IdentificationStructure identification = new IdentificationStructure();
								// A connection is tried when no wait is needed or when more than
								// minTimeBetweenScans seconds have passed, for example after 3
								// seconds it is skipped and after 6 it is tried; exactly 5 still
								// waits.
								if (!connection.NeedsWaitTime || (connection.TimeFromLastScanInSec > this.minTimeBetweenScans))
								{
									if (identificationChecker.CheckIdentification(out identification))
									{
										target.DriveIdentity = identification;
										string driveName = string.Empty;
										string drivetype = string.Empty;
										string brand = string.Empty;
										int driveModelType = short.MinValue;
										int descriptionNumber = UInt16.MinValue;
										int customerCode;
										int segmentLabel;
										// Looks up the identified M-code and device type in the
										// factory list; the row is posted only when a match is
										// found.
										if (identificationChecker.GetDriveInfo(m_FactoryDriveList, target.MCode, target.DeviceType, out descriptionNumber, out driveName, out drivetype, out brand, out driveModelType, out segmentLabel, out customerCode))
										{
											//Adds the found informations to the targets
											target.DriveName = driveName;
											target.DriveType = drivetype;
											target.DriveModelType = driveModelType;
											target.DescriptionNumber = descriptionNumber;
											target.SegmentLabel = segmentLabel;
											target.CustomerCode = customerCode;
											target.Brand = brand;

											connection.Opened = true;

											this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action_TargetDevice(AddTargetToList), target);
										}
										else
										{
											// The connection stays unopened and its scan time is
											// tagged, so a later pass tries again once the wait
											// condition above allows it.
											connection.TagScanTime();
											Console.WriteLine("No drive information found at port " + connection.Port);
										}
									}
								}
								#endregion
							}
						}
					}
				}//End for-loop
				#endregion

				//Wait
				Thread.Sleep(500);
			}//End while-loop
		}
		#endregion
		#region Protocol Detector
		private void ProtocolDetector_NewMessageDetected(IDataLink sender, ProtocolDetectorResult result)
		{
			// Finds the connection by reference to the data link that raised the result.
			Connection connection = this.m_PortList.Find(delegate(Connection c) { return c.DataLink == sender; });

			if (result == ProtocolDetectorResult.Error)
			{
				// A detector error leads to an HMI connection on the same data link, which the
				// scan loop then identifies as a normal drive.
				connection.HMIConnection = new ServoCommObject(connection.DataLink);
			}
			else if (result == ProtocolDetectorResult.MessageDetected)
			{
				// A detected message marks the connection as boot mode, which the scan loop shows
				// as a bootloader row; other results change nothing.
				connection.InBootMode = true;
			}
		}
		#endregion

		#region Invoke methods
		private delegate void Action_TargetDevice(TargetDevice target);

		private void AddTargetToList(TargetDevice target)
		{
			// Replaces any row for the same connection, compared by reference, so a connection
			// posted again updates its row rather than adding a second one.
			foreach (TargetDevice item in m_TargetList)
			{
				if (item.Connection == target.Connection)
				{
					m_TargetList.Remove(item);
					break;
				}
			}

			this.m_TargetList.Add(target);
			// Widths are reset after each added row so columns grow to fit the new data.
			this.DataLoadedInvoke();
		}
		#endregion

		#region methods
		/// <summary>
		/// NaN makes each column autosize to its content. It is reapplied after every added row so
		/// widths follow the new data. Every column still present is reset.
		/// </summary>
		private void DataLoadedInvoke()
		{
			foreach (GridViewColumn column in ((GridView)m_TargetView.View).Columns)
			{
				column.Width = double.NaN;
			}
		}

		/// <summary>
		/// Sets the visibility of specified columns.
		/// </summary>
		/// <param name="columns">The specified columns</param>
		private void SetVisibilityOfColumns(VisibleColumns columns)
		{
			// Each removal shifts later columns left. Columns are therefore removed from the
			// highest index down, so every index still refers to its position in the markup.
			if (columns == null) { return; }
			if (!columns.Device) { ((GridView)m_TargetView.View).Columns.Remove(((GridView)m_TargetView.View).Columns[7]); }
			if (!columns.Port) { ((GridView)m_TargetView.View).Columns.Remove(((GridView)m_TargetView.View).Columns[6]); }
			if (!columns.Media) { ((GridView)m_TargetView.View).Columns.Remove(((GridView)m_TargetView.View).Columns[5]); }
			if (!columns.Brand) { ((GridView)m_TargetView.View).Columns.Remove(((GridView)m_TargetView.View).Columns[4]); }
			if (!columns.DriveType) { ((GridView)m_TargetView.View).Columns.Remove(((GridView)m_TargetView.View).Columns[3]); }
			if (!columns.DriveName) { ((GridView)m_TargetView.View).Columns.Remove(((GridView)m_TargetView.View).Columns[2]); }
		}

		/// <summary>
		/// Sets the language depending on the locale infomations - labels in the menu
		/// </summary>
		private void SetLanguageResourceDictionary(XmlDataProvider LanguageProvider)
		{
			// Without a dictionary the English defaults stay; only the headers of columns 8 and 9
			// change, and only when exactly one medium is scanned.
			if (LanguageProvider == null)
			{
				if (!this.m_ScanEthernet && this.m_ScanSerial)
				{
					((GridView)m_TargetView.View).Columns[9].Header = "Serial";
					((GridView)m_TargetView.View).Columns[8].Header = "Drive type";
					return;
				}
				if (this.m_ScanEthernet && !this.m_ScanSerial)
				{
					((GridView)m_TargetView.View).Columns[9].Header = "Ethernet";
					((GridView)m_TargetView.View).Columns[8].Header = "Model type";
				}
				return;
			}
			// A missing node makes InnerText throw; the catch then skips every later assignment,
			// so texts not yet reached keep their defaults.
			try
			{
				this.m_BtnScan.Content = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3506\"]").InnerText;
				this.m_BtnSelect.Content = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3507\"]").InnerText;
				this.m_BtnCancel.Content = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3508\"]").InnerText;
				this.m_ScanContentString = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3509\"]").InnerText;
				((GridView)m_TargetView.View).Columns[8].Header = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3513\"]").InnerText;
				((GridView)m_TargetView.View).Columns[0].Header = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3514\"]").InnerText;
				((GridView)m_TargetView.View).Columns[9].Header = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3515\"]").InnerText;
				((GridView)m_TargetView.View).Columns[1].Header = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3521\"]").InnerText;
				m_TitleString = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3500\"]").InnerText;
				m_BootLoaderString = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3522\"]").InnerText;
				m_SelectString = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3503\"]").InnerText;
				m_ScanningString = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3502\"]").InnerText;
				m_ScanString = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3501\"]").InnerText;
				// The title is replaced only when a dictionary is given.
				Title = m_TitleString;
				string ser = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3511\"]").InnerText;
				string eth = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3510\"]").InnerText;
				string driveType = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3519\"]").InnerText;
				string modelType = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3518\"]").InnerText;
				// The headers of columns 8 and 9 name the medium being scanned; when both are
				// scanned the texts are joined with a slash, and when neither is scanned the
				// headers set above stay.
				if (this.m_ScanEthernet && !this.m_ScanSerial)
				{
					((GridView)m_TargetView.View).Columns[9].Header = eth;
					((GridView)m_TargetView.View).Columns[8].Header = modelType;
				}
				else if (!this.m_ScanEthernet && this.m_ScanSerial)
				{
					((GridView)m_TargetView.View).Columns[9].Header = ser;
					((GridView)m_TargetView.View).Columns[8].Header = driveType;
				}
				else if (this.m_ScanEthernet && this.m_ScanSerial)
				{
					((GridView)m_TargetView.View).Columns[9].Header = ser + " / " + eth;
					((GridView)m_TargetView.View).Columns[8].Header = driveType + " / " + modelType;
				}
				this.m_NotConnectedString = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3535\"]").InnerText;
				this.m_ConnectionString = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3536\"]").InnerText;
				// These two nodes are checked for null, so the dictionary may omit them without
				// ending the method.
				XmlNode xmlNode = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3539\"]");
				if (xmlNode != null)
				{
					this.m_Typename = xmlNode.InnerText;
				}
				xmlNode = LanguageProvider.Document.SelectSingleNode("/TextDictionary/text[@no=\"3540\"]");
				if (xmlNode != null)
				{
					this.m_VCI = xmlNode.InnerText;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Scans for devices at the serial and ethernet ports.
		/// </summary>
		private void ScanDevices()
		{
			// Returns early while DidTheScanThings is still running, so a second Scan click during
			// that time is ignored.
			if (this.m_DataLoaded)
				return;

			//Resets the status label
			m_ScanContent.Content = string.Empty;
			// The list of denied ports is emptied here on the UI thread; the scan thread refills
			// it.
			m_NoAccessPorts.Clear();

			//Starts Timer.
			m_TimePassed = 0;
			// Counting restarts at zero so the title animation runs for a full scan time again.
			m_Timer.Start();

			//Resets the targetlist, closes opened and unused connections.
			ClearScan();

			//Starts scans
			Thread work = new Thread(DidTheScanThings);
			// Marked as a background thread, so it does not keep the process alive.
			work.IsBackground = true;
			work.Start();

		}
		private void DidTheScanThings()
		{
			m_DataLoaded = true;

			if (m_ScanSerial)
			{
				//Scans for Serial devices
				m_ScanNewSerialPorts = true;
			}


			if (m_ScanEthernet && this.m_EthernetScanner != null)
			{
				//scanning via ethernet
				m_EthernetScanner.StopScanner();
				// Stopping first makes a new scan start from a fresh state even if the scanner was
				// still running.
				m_EthernetScanner.StartScanner();
			}

			// The flag is cleared as soon as the requests are made, not when the scans finish.
			m_DataLoaded = false;
		}

		private void ClearScan()
		{
			lock (this.m_PortList)
			{
				foreach (Connection connection in this.m_PortList)
				{
					try
					{
						if (connection.HMIConnection != null)
						{
							// Both links are closed for each connection; a failure is wrapped with
							// m_ConnectionString, reported and the loop goes on with the next
							// connection.
							connection.HMIConnection.Close();
						}
						if (connection.ProtocolDetector != null)
						{
							connection.ProtocolDetector.Close();
						}
					}
					catch (Exception e)
					{
						ExceptionHandler(new Exception(m_ConnectionString, e));
					}
				}
				// Both lists are cleared inside the lock, so the scan thread never sees a
				// half-cleared port list.
				this.m_TargetList.Clear();
				this.m_PortList.Clear();
			}

		}
		#endregion

		#region properties
		public bool AllowSelectingDevicesInBootMode
		{
			get { return m_AllowSelectingDevicesInBootMode; }
			// Takes effect on the next selection change or select click; rows already selected
			// keep the button state they had.
			set { m_AllowSelectingDevicesInBootMode = value; }
		}
		public List<TargetDevice> SelectedList
		{
			// Filled by btnSelect_Click; the list object is the same one for the window's whole
			// life.
			get { return m_SelectedList; }
		}
		#endregion

		private void TargetView_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Uses the path of the column's DisplayMemberBinding as the sort property; a
				// header without a column or without a Binding throws, the catch ends the click
				// and the order is unchanged.
				GridViewColumnHeader clickedHeader = e.OriginalSource as GridViewColumnHeader;
				if (clickedHeader == null) { return; }
				String clickedHearderName = ((Binding)clickedHeader.Column.DisplayMemberBinding).Path.Path;

				SortListView(m_TargetView, clickedHearderName);
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Sorts the view.
		/// </summary>
		/// <param name="lw">The list view</param>
		/// <param name="clickedHeaderName">Name of the clicked header.</param>
		public static void SortListView(ListView lw, String clickedHeaderName)
		{
			// get the default view.
			ICollectionView dataView = CollectionViewSource.GetDefaultView(lw.ItemsSource);

			// make a sort description.
			ListSortDirection newDir = ListSortDirection.Ascending;

			// Only the first sort description is checked: clicking the same column again flips
			// ascending to descending, and any other click sorts ascending, so three clicks on one
			// column give ascending, descending, ascending.
			if (dataView.SortDescriptions.Count > 0)
			{
				SortDescription currSort = dataView.SortDescriptions[0];
				if (currSort.PropertyName == clickedHeaderName)
				{
					if (dataView.SortDescriptions[0].Direction == ListSortDirection.Ascending)
						newDir = ListSortDirection.Descending;
				}
			}

			// clear the existing sort order and add the new one.
			dataView.SortDescriptions.Clear();
			// The old order is replaced, so only one column sorts at a time.
			SortDescription sd = new SortDescription(clickedHeaderName, newDir);
			dataView.SortDescriptions.Add(sd);
			dataView.Refresh();
		}

		/// <summary>
		/// Removes the sort descriptions.
		/// </summary>
		/// <param name="lw">The lw.</param>
		public static void RemoveSortDescriptions(ListView lw)
		{
			try
			{
				ICollectionView dataView = CollectionViewSource.GetDefaultView(lw.ItemsSource);
				// Returns the view to the order of the underlying list; errors are ignored.
				dataView.SortDescriptions.Clear();
			}
			catch (Exception) { }
		}
	}
}
