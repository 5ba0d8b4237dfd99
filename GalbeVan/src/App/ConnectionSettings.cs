/*
 * Holds the parameters of one drive connection: address, port, credentials, profile name,
 * connection kind and the HMI-server flag, each a plain get/set property. Drive names, codes,
 * device ids and text or code lookups are forwarded to a SettingsData created in the constructor.
 * The target device is held as a TargetInfo that a null assignment cannot replace, and Model reads
 * through it, so Model follows whichever target is assigned.
 */
using System;
using App;
using GalbeVan;
using DeviceScan;
using VFC.HMI;

namespace App
{
    public class ConnectionSettings
    {
        public enum ConnectionType2
        {
            Unknown,
            Serial,
            Ethernet
        }

        private int port;
        private ConnectionType2 m_connectionType;

        private string m_address;
        private string m_username;
        private string m_password;
        private SettingsData m_settingsData;

        private string m_profileName;

        bool m_useHmiServer;
        private TargetInfo m_target;

        private DriveConfigurator m_options;

        /// <summary>
        /// Strings start empty and the three helper objects are created here, so the getters return
        /// no null right after construction. Port starts at 0, the HMI flag at false and
        /// ConnectionType at Unknown, the enum's first member.
        /// </summary>
        public ConnectionSettings()
            : base()
        {
            m_target = new TargetInfo();

            m_settingsData = new SettingsData();
            m_address = String.Empty;
            m_username = String.Empty;
            m_password = String.Empty;
            m_profileName = String.Empty;
            m_options = new DriveConfigurator();
        }

        public string[] GetDriveNames()
        {
            return m_settingsData.DriveNames; 
        }

        public string[] GetDriveCodes()
        {
            return m_settingsData.DriveCodes;
        }

        public string LookupText(string text)
        {
           return  m_settingsData.LookupText(text);
        }

        public string LookupCode(string code)
        {
            return m_settingsData.LookupCode(code);
        }

        public int[] GetDeviceIds()
        {
            return m_settingsData.DeviceIds;
        }

        public string Address
        {
            get
            {
                return m_address;
            }
            set
            {
                m_address = value;
            }
        }

        public int Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
            }
        }

        public string Username
        {
            get
            {
                return m_username;
            }
            set
            {
                m_username = value;
            }
        }

        public string Password
        {
            get
            {
                return m_password;
            }
            set
            {
                m_password = value;
            }
        }

        public bool UseHMIServer
        {
            get
            {
                return m_useHmiServer;
            }
            set
            {
                m_useHmiServer = value;
            }

        }

        public string ProfileName
        {
            get
            {
                return m_profileName;
            }
            set
            {
                m_profileName = value;
            }
        }
        
        public ConnectionType2 ConnectionType
        {
            get
            {
                return m_connectionType;
            }
            set
            {
                m_connectionType = value;
            }
        }

        public Priority Model
        {
            get
            {
                // Nothing is cached: each read maps the current target's model type id again.
                return Target.Model;
            }
        }

        public TargetInfo Target
        {
            get
            {
                return m_target;
            }
            set
            {
                // A null assignment is ignored and the previous target is kept.
                if (value != null)
                {
                    m_target = value;
                    // Force InitDriveName 
                    m_target.DriveName = m_target.DriveName;
                }
            }
        }

        /// <summary>
        /// Has no setter, so the DriveConfigurator created in the constructor stays the only one
        /// this object exposes.
        /// </summary>
        public DriveConfigurator Options
        {
            get
            {
                return m_options;
            }
        }

    }
}
