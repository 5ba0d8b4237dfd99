/*
 * Shows a dialog listing the online drives whose device type and MCode match a given target, lets
 * the user tick drives, and reports the ticked ones through SelectedDrives after OK closes it with
 * DialogResult true. The list view is bound to an ObservableCollection that UpdateItems fills at
 * construction and again on each one-second timer tick, so drives that join the main window's
 * online list while the dialog is open show up without reopening it. The Scan button runs a modal
 * device scan, builds a Drive for each found device of a known model and passes them to the main
 * window's AddNewDrives.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using GalbeVan;

using DeviceScan;

namespace DCT
{
    /// <summary>
    /// Interaction logic for SelectDrivesView.xaml
    /// </summary>
    public partial class SelectDrivesView : Window
    {
        /// <summary>
        /// Backing collection for the list view; entries are only ever appended here, so once a
        /// drive matches it stays listed while the dialog is open.
        /// </summary>
        private ObservableCollection<DrivesListItem> m_listDrives;
        /// <summary>
        /// Target whose DeviceType and MCode decide which online drives are offered.
        /// </summary>
        private TargetInfo m_targetInfo;
        private DispatcherTimer m_UpdateViewTimer;
        /// <summary>
        /// Initial tick state for each newly added list item; with true, every matching drive
        /// starts selected, so OK works without any clicks. Being static, it is shared by every
        /// instance of the dialog.
        /// </summary>
        private static bool m_selectAllAsDefault = true;
        

        /// <summary>
        /// The order matters: InitializeComponent creates the controls, the collection must exist
        /// and be bound before UpdateItems fills it and sets OKButton, and SetLanguageData needs
        /// the grid view columns. Any failure is rethrown as a new Exception that carries only the
        /// original message.
        /// </summary>
        public SelectDrivesView(TargetInfo targetInfo)
        {
            try
            {
                m_targetInfo = targetInfo;
                this.InitializeComponent();

                m_listDrives = new ObservableCollection<DrivesListItem>();
                this.DrivesListView.ItemsSource = m_listDrives;

                UpdateItems();

                
                SetLanguageData(App.Language);

                m_UpdateViewTimer = new DispatcherTimer();
                // 1000 ms, so the list is refreshed once per second.
                m_UpdateViewTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
                m_UpdateViewTimer.Tick += new EventHandler(m_UpdateViewTimer_Tick);
                m_UpdateViewTimer.Start();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create drive selection dialog. Reason: " + ex.Message);
            }
        }

        private void m_UpdateViewTimer_Tick(object sender, EventArgs e)
        {
            UpdateItems();
        }

        private void SetLanguageData(LanguageManager languageManager)
        {
            this.Title = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0270");
            this.FoundDrivesTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0271");
            
            ((GridView)this.DrivesListView.View).Columns[0].Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0272");
            ((GridView)this.DrivesListView.View).Columns[1].Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0119");
            
            this.CancelButton.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0147");
            this.OKButton.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0146");
            this.ScanButton.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0164");
            this.NewDriveButton.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0032");
        }

        /// <summary>
        /// Re-reads the main window's AvailableOnlineDrives on every call and appends each drive
        /// whose DeviceType and MCode both equal the target's and that is not yet listed. Example:
        /// with three online drives, two of the target's device type but only one with its MCode,
        /// one item is added and OK becomes enabled; the next tick finds it already listed and adds
        /// nothing.
        /// </summary>
        private void UpdateItems()
        {
            try
            {
                List<Drive> onlineDriveList = ((MainWindow)Application.Current.MainWindow).AvailableOnlineDrives;

                lock (m_listDrives)
                {
                    foreach (Drive drive in onlineDriveList)
                    {
                        if (drive.CommunicationSettings.Info.DeviceType == m_targetInfo.DeviceType)
                        {
                            if (drive.CommunicationSettings.Info.MCode == m_targetInfo.MCode)
                            {
                                // Without this check, each timer tick would add the same drive
                                // again.
                                if (!this.IsDriveInList(drive))
                                {
                                    m_listDrives.Add(new DrivesListItem(m_selectAllAsDefault, drive.DriveName, drive));
                                }
                            }
                        }
                    }
                }

                // OK is enabled by whether anything is listed, not by whether anything is ticked;
                // OKButton_Click handles the case where nothing is ticked.
                if (m_listDrives.Count > 0)
                {
                    this.OKButton.IsEnabled = true;
                }
                else
                {
                    this.OKButton.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to add items. " + ex.Message);
            }
        }

        /// <summary>
        /// Linear search comparing each item's DriveObject with == against the drive; it runs once
        /// per matching online drive on every tick.
        /// </summary>
        private bool IsDriveInList(Drive drive)
        {
            foreach (DrivesListItem listItem in m_listDrives)
            {
                if (listItem.DriveObject == drive)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a new list of ticked drives in display order; it is empty when nothing is
        /// ticked.
        /// </summary>
        private List<Drive> GetSelectedDrives()
        {
            List<Drive> selectedDrives = new List<Drive>();

            foreach (DrivesListItem listItem in m_listDrives)
            {
                if (listItem.Selected)
                {
                    selectedDrives.Add(listItem.DriveObject);
                }
            }

            return selectedDrives;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing ticked, a warning is shown and the dialog stays open instead of closing
            // with an empty selection.
            if (GetSelectedDrives().Count > 0)
            {
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                string message = "Select at least one drive to continue.";
                string caption = "Nothing selected.";
                MessageBoxImage icon = MessageBoxImage.Warning;
                MessageBoxButton button = MessageBoxButton.OK;
                MessageBox.Show(message, caption, button, icon);
            }
        }

        private void ScanButton_Click(object sender, RoutedEventArgs e)
        {
            List<string> connectionTypeVt200 = new List<string>();
            connectionTypeVt200.Add("0");
            connectionTypeVt200.Add("1");
            VisibleColumns visibleColumns = (VisibleColumns)Application.Current.Resources["DeviceScanVisibleColumns"];
            // Shown modally, so SelectedList is read only after the scan window has closed.
            DeviceScanView window = new DeviceScanView(global::App.Drives.AppSettings.CommunicationTimeout, null, this.Style, true, connectionTypeVt200, DeviceList.SupportedDevices, visibleColumns, (XmlDataProvider)Application.Current.MainWindow.FindResource("Language"), true, true);
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();

            List<GalbeVan.Drive> foundDrives = new List<Drive>();
            for (int i = 0; i < window.SelectedList.Count; ++i)
            {
                // A new Drive is built for each scanned entry, using the application's
                // communication timeout.
                Drive drive = new Drive(DriveProperties.DriveType.Normal, global::App.Drives.AppSettings.CommunicationTimeout);
                drive.CommunicationManager.SetConnection(window.SelectedList[i].Connection);

                // The baud rate follows the model: JalravoRS2 9600, JalravoMi 57600, JalravoRCM 115200. Any
                // other model is skipped entirely by the continue below.
                switch (window.SelectedList[i].DriveModelType)
                {
                    case (int)DriveProperties.DriveModelType.JalravoRS2:
                        {
                            drive.CommunicationSettings.Baudrate = 9600;
                            break;
                        }
                    case (int)DriveProperties.DriveModelType.JalravoMi:
                        {
                            drive.CommunicationSettings.Baudrate = 57600;
                            break;
                        }
                    case (int)DriveProperties.DriveModelType.JalravoRCM:
                        {
                            drive.CommunicationSettings.Baudrate = 115200;
                            break;
                        }
                    default:
                        {
                            // This continue applies to the enclosing for loop, so the drive built
                            // for an unlisted model is dropped and never added to foundDrives.
                            continue;
                        }
                }

                drive.CommunicationSettings.Info = new TargetInfo(window.SelectedList[i].DriveModelType,
                                            window.SelectedList[i].DriveName,
                                            window.SelectedList[i].Brand,
                                            window.SelectedList[i].DriveType,
                                            window.SelectedList[i].MCode,
                                            window.SelectedList[i].DeviceType);

                // Connection.Port holds the COM port for serial links and the IP address for
                // Ethernet links, where the numeric EthernetPort becomes the port string; other
                // connection types leave Media and the address fields unset.
                if (window.SelectedList[i].Connection.Type == Connection.ConnectionType.Serial)
                {
                    drive.CommunicationSettings.Media = GalbeVan.CommunicationSettings.CommunicationType.Serial;
                    drive.CommunicationSettings.ComPort = window.SelectedList[i].Connection.Port;
                }
                else if (window.SelectedList[i].Connection.Type == Connection.ConnectionType.Ethernet)
                {
                    drive.CommunicationSettings.Media = GalbeVan.CommunicationSettings.CommunicationType.Ethernet;

                    drive.CommunicationSettings.IP = window.SelectedList[i].Connection.Port;
                    drive.CommunicationSettings.Port = window.SelectedList[i].Connection.EthernetPort.ToString();
                }

                drive.CommunicationSettings.Device = window.SelectedList[i].Connection.Device;
                drive.DontLoadTreeAtStartUp = true;
                foundDrives.Add(drive);
            }

            ((MainWindow)Application.Current.MainWindow).AddNewDrives(foundDrives, true);
        }

        private void NewDriveButton_Click(object sender, RoutedEventArgs e)
        {
            // The main window's current drive and this dialog are handed to CreateCommunication.
            Drive newEmptyDrive = ((MainWindow)Application.Current.MainWindow).GetCurrentDrive();
            ((MainWindow)Application.Current.MainWindow).CreateCommunication(newEmptyDrive, true, this);
        }

        #region Properties

        /// <summary>
        /// Each read recomputes the selection from the list items, so callers get a new list
        /// reflecting the ticks at that moment.
        /// </summary>
        public List<Drive> SelectedDrives
        {
            get
            {
                return GetSelectedDrives();
            }
        }

        #endregion
    }
}
