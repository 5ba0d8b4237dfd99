using System.ComponentModel;

namespace DCT
{
    /// <summary>
    /// Parts of a service-info package, in the order ServiceInfoView collects them.
    /// </summary>
    public enum ServiceInfos
    {
        UserComment,
        CommunicationDiagnostics,
        ParametersAndValues,
        Faults,
        DriveInfo,
        GeneralInfo,
        Events,
        SessionFiles,
        ZipFilePath,
        Zip,
        DeleteTemp
    }

    public enum ServiceInfoStatus
    {
        Waiting,
        Loading,
        Ready,
        Failed
    }

    /// <summary>
    /// One row of ServiceInfoView's list: a part of the package, the file it is saved to in the
    /// package's folder, and how far its collection has come.
    /// </summary>
    public class ServiceInfo : INotifyPropertyChanged
    {
        private ServiceInfos m_serviceInfo;
        private ServiceInfoStatus m_status = ServiceInfoStatus.Waiting;

        public event PropertyChangedEventHandler PropertyChanged;

        public ServiceInfo(ServiceInfos serviceInfo)
        {
            m_serviceInfo = serviceInfo;
        }

        public ServiceInfos ServiceInfoEnum
        {
            get { return m_serviceInfo; }
        }

        /// <summary>
        /// Name of the file the part is written to; empty for the steps that write none.
        /// </summary>
        public string FileName
        {
            get
            {
                switch (m_serviceInfo)
                {
                    case ServiceInfos.CommunicationDiagnostics:
                        return "CommunicationDiagnostics.txt";
                    case ServiceInfos.ParametersAndValues:
                        return "ParametersAndValues.dpd";
                    case ServiceInfos.Faults:
                        return "Faults.dfd";
                    case ServiceInfos.DriveInfo:
                        return "DriveInfo.txt";
                    case ServiceInfos.GeneralInfo:
                        return "GeneralInfo.txt";
                    case ServiceInfos.Events:
                        return "Events.txt";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Text of the list's first column.
        /// </summary>
        public string Info
        {
            get { return m_serviceInfo.ToString(); }
        }

        public ServiceInfoStatus Status
        {
            get { return m_status; }
            set
            {
                m_status = value;
                OnPropertyChanged("Status");
                OnPropertyChanged("StatusMessage");
            }
        }

        /// <summary>
        /// Text of the list's second column; nothing while the part waits.
        /// </summary>
        public string StatusMessage
        {
            get { return m_status == ServiceInfoStatus.Waiting ? string.Empty : m_status.ToString(); }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
