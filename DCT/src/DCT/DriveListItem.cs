using System.ComponentModel;
using GalbeVan;

namespace DCT
{
    /// <summary>
    /// A row of LoadingDrivesView: a drive that parameters are being loaded to, with its download
    /// buffer and whether the download has finished.
    /// </summary>
    public class DriveListItem : INotifyPropertyChanged
    {
        public delegate void DriveListItemReadyDelegate();
        public delegate void DriveListItemStatusChangesDelegate();

        /// <summary>
        /// Raised when the item becomes ready.
        /// </summary>
        public event DriveListItemReadyDelegate DriveListItemReadyEvent;

        /// <summary>
        /// Raised whenever Ready is set, so the list can show the new status.
        /// </summary>
        public event DriveListItemStatusChangesDelegate DriveListItemStatusChangesEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        private Drive m_drive;
        private DLList m_downloadList;
        private bool m_ready;

        public DriveListItem(Drive drive, DLList downloadList)
        {
            m_drive = drive;
            m_downloadList = downloadList;
        }

        public Drive DriveObject
        {
            get { return m_drive; }
        }

        public DLList DownloadList
        {
            get { return m_downloadList; }
        }

        public bool Ready
        {
            get { return m_ready; }
            set
            {
                m_ready = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Ready"));
                    PropertyChanged(this, new PropertyChangedEventArgs("Status"));
                }

                if (m_ready && DriveListItemReadyEvent != null)
                {
                    DriveListItemReadyEvent();
                }

                if (DriveListItemStatusChangesEvent != null)
                {
                    DriveListItemStatusChangesEvent();
                }
            }
        }

        /// <summary>
        /// Status column: how many of the buffer's items have been loaded and how many failed,
        /// once the download has finished.
        /// </summary>
        public string Status
        {
            get
            {
                if (!m_ready || m_downloadList == null)
                    return string.Empty;

                return m_downloadList.PreviouslyLoaded + "/" + m_downloadList.Items.Count +
                    (m_downloadList.PreviouslyFailed > 0 ? " (" + m_downloadList.PreviouslyFailed + ")" : string.Empty);
            }
        }
    }
}
