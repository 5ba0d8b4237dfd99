/*
 * Holds the state of one device connection during a scan: the HMI communication object, the
 * protocol detector and data link it uses, whether it is open or in boot mode, its serial port
 * name or Ethernet port number, and its device string. It also times scans. It measures the
 * seconds elapsed since the last call to TagScanTime, or since construction if that was never
 * called.
 */
using System;
using CommInterfaces;
using HMI;

namespace DeviceScan
{
    public class Connection
    {
        #region Attributes

        private bool waitTimeExpected = false;
        private bool inBootMode = false;
        private ServoCommObject hmiConnection;
        private ProtocolDetector protocolDetector;
        private ICommLink dataLink;        
        private bool opened = false;
        private string port;
        private UInt16 ethernetPort;
        private string device;
        private ConnectionType type = ConnectionType.Unknown;
        /// <summary>
        /// Set when the object is created, so TimeFromLastScanInSec counts from construction until
        /// TagScanTime is first called.
        /// </summary>
        private DateTime dateTimeLastScan = DateTime.Now; 

        #endregion

        #region Constructor

        public Connection()
        {
            type = ConnectionType.Unknown;
        }

        #endregion
    
        #region Properties

        public bool InBootMode
        {
            get { return inBootMode; }
            set { inBootMode = value; }
        }

        public ServoCommObject HMIConnection
        {
            get { return this.hmiConnection; }
            set { this.hmiConnection = value; }
        }

        public ProtocolDetector ProtocolDetector
        {
            get { return protocolDetector; }
            set { protocolDetector = value; }
        }

        public ICommLink DataLink
        {
            get { return dataLink; }
            set { dataLink = value; }
        }

        public bool Opened
        {
            get { return this.opened; }
            set { this.opened = value; }
        }

        public string Port
        {
            get { return port; }
            set { port = value; }
        }

        public UInt16 EthernetPort
        {
            get { return ethernetPort; }
            set { ethernetPort = value; }
        }

        public string Device
        {
            get { return device; }
            set { device = value; }
        }

        public ConnectionType Type
        {
            get { return type; }
            set { type = value; }
        }

        #endregion

        #region Methodes

        /// <summary>
        /// Marks a scan as done now. It restamps the scan time, which restarts the elapsed-seconds
        /// count at zero, and clears the flag that NeedsWaitTime reports.
        /// </summary>
        public void TagScanTime()
        {
            waitTimeExpected = false;
            this.dateTimeLastScan = DateTime.Now;
        }

        /// <summary>
        /// Subtracts the stamp from the current wall-clock time, so a change of the system clock
        /// shifts the result; a scan tagged two and a half seconds ago gives 2.5.
        /// </summary>
        public double TimeFromLastScanInSec
        {
            get
            {
                TimeSpan timeSpan = DateTime.Now - dateTimeLastScan;
                return timeSpan.TotalSeconds;
            }
        }

        /// <summary>
        /// Reports waitTimeExpected, which starts false and is reset to false by each TagScanTime
        /// call.
        /// </summary>
        public bool NeedsWaitTime
        {
            get
            {
                return waitTimeExpected;
            }
        }

        public enum ConnectionType
        {
            Unknown,
            Serial,
            Ethernet
        }

        #endregion
    }
}
