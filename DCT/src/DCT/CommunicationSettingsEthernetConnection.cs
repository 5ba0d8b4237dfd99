/*
 * Holds one Ethernet connection target: an address, a port and a selection flag, with change
 * notifications for the address and the selection. It round-trips this target through a connection
 * string of the form "address:port". The string constructor splits that string, and Connection
 * rebuilds it, leaving out the port when it equals the default HMI TCP port. Connection and
 * ImageSource are computed on each read and are excluded from XML serialization.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using App.Drives;


namespace DCT
{
    [Serializable]
    public class CommunicationSettingsEthernetConnection : ObservableBase
    {
        #region Member variables

        private bool _isSelected;
        private string _ipAddress = "";

        #endregion Member variables

        #region Constructors

        /// <summary>
        /// Leaves Port null and IsSelected false; XmlSerializer requires a public parameterless
        /// constructor like this one.
        /// </summary>
        public CommunicationSettingsEthernetConnection()
        {
            ;
        }

        /// <summary>
        /// The address is written to the field directly, so only IsSelected raises a notification
        /// here.
        /// </summary>
        public CommunicationSettingsEthernetConnection(string IpAddress, string Port, bool IsSelected)
        {
            _ipAddress = IpAddress;
            this.Port = Port;
            this.IsSelected = IsSelected;
        }

        public CommunicationSettingsEthernetConnection(string connectionString, bool IsSelected)
        {
            if (connectionString.Contains(":"))
            {
                // For "plc1:502" the parts are "plc1" and "502"; any parts after the second are
                // ignored, and ":502" gives an empty address.
                string[] arrConnection = connectionString.Split(':');
                if (arrConnection.Length >= 2)
                {
                    _ipAddress = arrConnection[0];
                    Port = arrConnection[1];
                }
            }
            else
            {
                // With no colon, the whole string is the address and the default port is assumed,
                // so Connection returns the same string back.
                _ipAddress = connectionString;
                Port = App.Options.CommOptions.DefaultHMITCPPort;
            }
            this.IsSelected = IsSelected;
        }
        #endregion Constructors

        #region Properties
        public string IpAddress
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                _ipAddress = value;
                RaisePropertyChangedFor(() => this.IpAddress);
            }
        }

        [XmlIgnore]
        public string Connection
        {
            get
            {
                // Leaving out the default port gives the colon-free form, which the string
                // constructor maps back to the default port.
                if (Port == App.Options.CommOptions.DefaultHMITCPPort)
                {
                    return IpAddress;
                }
                return IpAddress + ":" + Port;
            }
        }

        [XmlIgnore]
        public string ImageSource
        {
            get
            {
                // Looks for Controller.png in the application base directory on every read and
                // returns an empty string when the file is missing.
                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                string imagePath = Path.Combine(baseDirectory, "Controller.png");
                if (File.Exists(imagePath))
                {
                    return imagePath;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Unlike IpAddress and IsSelected, setting Port raises no change notification.
        /// </summary>
        public string Port { get; set; }


        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {

                _isSelected = value;

                RaisePropertyChangedFor(() => this.IsSelected);
            }
        }

        #endregion  Properties
    }
}
