using System.ComponentModel;
using App.Drives;

namespace DCT
{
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
        private ServiceKind m_serviceInfo;
        private ServiceInfoStatus m_status = ServiceInfoStatus.Waiting;

        public event PropertyChangedEventHandler PropertyChanged;

        public ServiceInfo(ServiceKind serviceInfo)
        {
            m_serviceInfo = serviceInfo;
        }

        public ServiceKind ServiceInfoEnum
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
                    case ServiceKind.CommunicationDiagnostics:
                        return "CommunicationDiagnostics.txt";
                    case ServiceKind.ParametersAndValues:
                        return "ParametersAndValues.dpd";
                    case ServiceKind.Faults:
                        return "Faults.dfd";
                    case ServiceKind.DriveInfo:
                        return "DriveInfo.txt";
                    case ServiceKind.GeneralInfo:
                        return "GeneralInfo.txt";
                    case ServiceKind.Events:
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
