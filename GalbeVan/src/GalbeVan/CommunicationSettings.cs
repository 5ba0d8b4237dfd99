using System;
using VFC.Serial;
using GalbeVan;

namespace GalbeVan
{
	/// <summary>
	/// Class to store current communication settings
	/// </summary>
	public class CommunicationSettings
	{
		/// <summary>
		/// Working with one drive or with several drives at once.
		/// </summary>
		public enum ConnectionOperatingModes
		{
			CwModeSingleDrive,
			GlobalModeMultiDrive
		}

		// Type of comm. - serial, TCP/IP,... 
		public enum CommunicationType
		{
			Unknown,
			Serial,
			Ethernet
		}

		#region public properties
		public string ComPort
		{
			set { m_comPort = value; }
			get { return m_comPort; }
		}

		public int Baudrate
		{
			set { m_baudrate = value; }
			get { return m_baudrate; }
		}

		/// <summary>
		/// IP address of drive.
		/// </summary>
		public string IP
		{
			set { m_ip = value; }
			get { return m_ip; }
		}

		/// <summary>
		/// Port where to hook in.
		/// </summary>
		public string Port
		{
			set { m_port = value; }
			get { return m_port; }
		}

		/// <summary>
		/// Serial number of the drive, for addressing it by that number instead of its IP address.
		/// </summary>
		public string SerialNumber { get; set; }

		/// <summary>
		/// Product code of the drive to reach, as the launching tool names it.
		/// </summary>
		public string ProductCode { get; set; }

		/// <summary>
		/// Determines whether a HMI Server should be used
		/// </summary>
		public bool UseHMIServer { get; set; }

		/// <summary>
		/// Whether this drive is worked with alone or together with other drives.
		/// </summary>
		public ConnectionOperatingModes SelectedOperatingMode { get; set; }

		/// <summary>
		/// Whether group names show their module and table numbers instead of their texts.
		/// </summary>
		public bool IncludeModuleTableValues { get; set; }

		/// <summary>
		/// Device address by modem.
		/// </summary>
		public string Device
		{
			set { m_device = value; }
			get { return m_device; }
		}

		/// <summary>
		/// Type of communication
		/// </summary>
		public CommunicationType Media
		{
			set { m_media = value; }
			get { return m_media; }
		}

		/// <summary>
		/// Model of drive
		/// </summary>
        public DriveModel Model
		{
			// Model reads straight from Info, which the Info setter keeps non-null.
			get { return Info.Model; }
		}

        /// <summary>
        /// Assigning null is ignored, so Info never becomes null once constructed.
        /// </summary>
        public TargetInfo Info 
        {
            get
            {
                return m_info;
            }

            set
            {
                if (value != null)
                {
                    m_info = value;
                    // For backwards compatibility:
                    m_info.DriveName = m_info.DriveName;
                }
            }        
        }

		#endregion

		#region constructor
		/// <summary>
		/// Constructor.
		/// </summary>
		public CommunicationSettings()
		{
			// All serial port queries below delegate to this object, so it must exist before any
			// of them is called.
			m_SPS = new SerialPortSettings();
		}
		#endregion

		#region public methods
		/// <summary>
		/// Get available COM port names.
		/// </summary>
		/// <returns>An array of COM port names.</returns>
		public string[] GetSerialPortNames()
		{
			return m_SPS.SerialPortNames;
		}

		public string[] GetSerialPortFriendlyNames()
		{
			return m_SPS.SerialPortFriendlyNames;
		}

		public string GetSerialPortName(string friendlyName)
		{
			return m_SPS.GetSerialPortName(friendlyName);
		}

		public string GetSerialPortFriendlyName(string portName)
		{
			return m_SPS.GetSerialPortFriendlyName(portName);
		}

		public int[] GetAvailableBaudrates()
		{
			return m_SPS.BaudRateOptions;
		}

		/// <summary>
		/// Contains information about the target/drive type (TDD file contents)
		/// </summary>
		/// <summary>
		/// The settings of the channel to open: the serial port and baud rate, or the IP address
		/// and port. timeoutSeconds (null: the channel's default) is how long an answer is waited
		/// for.
		/// </summary>
		public VFC.CommUtils.VFCComSettings CreateConnectionSettings(int? timeoutSeconds)
		{
			VFC.CommUtils.VFCComSettings settings;
			if (m_media == CommunicationType.Ethernet)
				settings = new TcpIp.TCPCommSettings(m_ip, Convert.ToInt32(m_port));
			else
				settings = new Serial.SerialPortSettings(m_comPort, m_baudrate);
			if (timeoutSeconds.HasValue)
				settings.Timeout = timeoutSeconds.Value * 1000;
			return settings;
		}

		public DriveInfoManager DriveInfoManager
		{
			get { return m_driveInfoManager; }
		}

		#endregion

		#region private members
		/// <summary>
		/// String settings start empty rather than null so callers can compare them without null
		/// checks.
		/// </summary>
		private string m_comPort = string.Empty;
		private int m_baudrate;
		private string m_ip = string.Empty;
		private string m_port = String.Empty;
		private string m_device = String.Empty;
		/// <summary>
		/// Media starts as Unknown, the first enum member, until it is set.
		/// </summary>
		private CommunicationType m_media;
		private SerialPortSettings m_SPS;
        private TargetInfo m_info = new TargetInfo();
		private DriveInfoManager m_driveInfoManager = new DriveInfoManager();
		#endregion
	}

}
