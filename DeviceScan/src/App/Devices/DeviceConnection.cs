namespace App.Devices
{
    using System;

    public class DeviceConnection
    {
        private bool isInitialized;
        private bool inBootMode;
        private HmiConnection hmiConnection;
        private ProtocolDetector protocolDetector;
        private DataLink dataLink;
        private bool opened;
        private string port;
        private ushort ethernetPort;
        private string device;
        private ConnectionType type;
        private DateTime lastUpdate = DateTime.Now;

        public DeviceConnection()
        {
            this.Type = ConnectionType.Unknown;
        }

        public bool InBootMode
        {
            get
            {
                return this.inBootMode;
            }
            set
            {
                this.inBootMode = value;
            }
        }

        public HmiConnection HMIConnection
        {
            get
            {
                return this.hmiConnection;
            }
            set
            {
                this.hmiConnection = value;
            }
        }

        public ProtocolDetector ProtocolDetector
        {
            get
            {
                return this.protocolDetector;
            }
            set
            {
                this.protocolDetector = value;
            }
        }

        public DataLink DataLink
        {
            get
            {
                return this.dataLink;
            }
            set
            {
                this.dataLink = value;
            }
        }

        public bool Opened
        {
            get
            {
                return this.opened;
            }
            set
            {
                this.opened = value;
            }
        }

        public string Port
        {
            get
            {
                return this.port;
            }
            set
            {
                this.port = value;
            }
        }

        public ushort EthernetPort
        {
            get
            {
                return this.ethernetPort;
            }
            set
            {
                this.ethernetPort = value;
            }
        }

        public string Device
        {
            get
            {
                return this.device;
            }
            set
            {
                this.device = value;
            }
        }

        public ConnectionType Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

        public void Refresh()
        {
            this.isInitialized = true;
            this.lastUpdate = DateTime.Now;
        }

        public double SecondsSinceUpdate
        {
            get
            {
                DateTime now = DateTime.Now;
                return new TimeSpan(now.Ticks - this.lastUpdate.Ticks).TotalSeconds;
            }
        }

        public bool IsInitialized
        {
            get
            {
                return this.isInitialized;
            }
        }

        public enum ConnectionType
        {
            Unknown,
            Serial,
            Ethernet
        }
    }
}
