/*
 * A dialog lists drives taken from the main window, either its file-based drives or its online
 * drives. It shows only those matching the target type given at construction, and lets the user
 * tick which ones to add. A DispatcherTimer re-runs LoadAvailableDrivesList every 1.5 seconds,
 * appending newly appeared matching drives and re-deciding whether OK is enabled. Scanning and
 * creating drives are handed to the main window, so their results reach this list only through
 * that polling. After the dialog returns true, callers read SelectedDrives. ItemCollector2 is a
 * separate visitor that gathers the visible items of one kind from an ItemGroup tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Threading;
using DCT;
using GalbeVan;
using GalbeVan.Utils;
using DeviceScan;
using Monitor.Common;
using Monitor.Event;
using Monitor.Event.Data;
using Monitor.Event.Filter;

namespace App.Drives
{
    /// <summary>
    /// Interaction logic for DriveSelectionWindow.xaml
    /// </summary>
    public partial class DriveSelectionWindow : Window
    {
        /// <summary>
        /// Rows bound to drivesListView; rows are only ever added, by LoadAvailableDrivesList, and
        /// each wraps one Drive object.
        /// </summary>
        private ObservableCollection<DrivesListItem> m_listItems;
        /// <summary>
        /// Static, so it is shared by every dialog instance; being false, new rows start unticked.
        /// </summary>
        private static bool m_selectAllAsDefault = false;
        private TargetInfo m_targetInfo; //contains the target characteristics of the current drive
        private DispatcherTimer m_UpdateViewTimer; //Timer that is used to update the content of the view.
        /// <summary>
        /// True selects the main window's AvailableFiles as the source and relaxes matching to
        /// DeviceType alone; false selects AvailableOnlineDrives.
        /// </summary>
        private bool m_Offline;
        
        public DriveSelectionWindow(TargetInfo ti, bool offLine)
        {
            try
            {
                m_Offline = offLine;
                m_targetInfo = ti;
                // note: InitializeComponent must be called here

                InitializeComponent();
                // note: The drivesList is not created in the designer

                m_listItems = new ObservableCollection<DrivesListItem>();

                drivesListView.ItemsSource = m_listItems;

                LoadAvailableDrivesList();

                LoadLanguage(AppSettings.MessageCatalog);

                m_UpdateViewTimer = new DispatcherTimer();
                m_UpdateViewTimer.Interval = new TimeSpan(0, 0, 0, 1, 500);
                m_UpdateViewTimer.Tick += new EventHandler(m_UpdateViewTimer_Tick);
                m_UpdateViewTimer.Start();
                // Stopping the timer on Closed ends the periodic reloads once the window is gone.
                this.Closed += (s, args) => m_UpdateViewTimer.Stop();
            }
            catch (Exception ex)
            {
                // Any failure in setup, including the first list load, surfaces as a new Exception
                // carrying only the original message text.
                throw new Exception("Exception in DriveListDialog constructor: " + ex.Message);
            }
        }

        /// <summary>
        /// Defaults to offline mode, listing the main window's file-based drives.
        /// </summary>
        public DriveSelectionWindow(TargetInfo ti)
            :
            this(ti, true)
        {

        }
        void m_UpdateViewTimer_Tick(object sender, EventArgs e)
        {
            LoadAvailableDrivesList();
        }
        /// <summary>
        /// Texts are looked up by their English wording; column 0 is the drive name and column 1
        /// the connection.
        /// </summary>
        void LoadLanguage(LocalizationManager selectedLanguage)
        {
            Title = selectedLanguage.LookupText("Add drives");
            descriptionText.Text = selectedLanguage.LookupText("Please select the drives you want to add to your network:");

            ((GridView)drivesListView.View).Columns[0].Header = selectedLanguage.LookupText("Drive");
            ((GridView)drivesListView.View).Columns[1].Header = selectedLanguage.LookupText("Connection");
            
            cancelButton.Content = selectedLanguage.LookupText("Cancel");
            okButton.Content = selectedLanguage.LookupText("OK");
            scanButton.Content = selectedLanguage.LookupText("Scan...");
            newDriveButton.Content = selectedLanguage.LookupText("New drive");

        }

        private void LoadAvailableDrivesList()
        {
            try
            {
                List<Drive> openDriveList;
                // Both sources are read from the main window cast to MainWindow3; a failed cast is
                // caught below and rewrapped.
                if (m_Offline) openDriveList = ((MainWindow3)Application.Current.MainWindow).AvailableFiles;
                else openDriveList = ((MainWindow3)Application.Current.MainWindow).AvailableOnlineDrives;
                
                lock (m_listItems)
                {
                    foreach (Drive drive in openDriveList)
                    {
                        // Already listed drives are skipped, so repeated ticks never add a drive
                        // twice.
                        if (!DriveExists(drive))
                        {
                            // Three ways to match: same DeviceType and MCode; an MCx drive for an
                            // MCx00 or MCx20 target; or, offline only, same DeviceType with any
                            // MCode. For example, a target with MCode A and a drive of the same
                            // DeviceType with MCode B is listed offline but skipped online.
                            if (drive.CommunicationSettings.TargetInfo.DeviceType == m_targetInfo.DeviceType &&
                                drive.CommunicationSettings.TargetInfo.MCode == m_targetInfo.MCode)
                            {

                                m_listItems.Add(new DrivesListItem(m_selectAllAsDefault, drive.DriveName, drive));
                            }
                            else if (drive.CommunicationSettings.TargetInfo.Model == TargetInfo.ModelType.MCx &&
                                (m_targetInfo.Model == TargetInfo.ModelType.MCx00 || m_targetInfo.Model == TargetInfo.ModelType.MCx20))
                            {
                                m_listItems.Add(new DrivesListItem(m_selectAllAsDefault, drive.DriveName, drive));
                            }
                            else if (m_Offline)
                            {
                                if (drive.CommunicationSettings.TargetInfo.DeviceType == m_targetInfo.DeviceType)
                                {
                                    m_listItems.Add(new DrivesListItem(m_selectAllAsDefault, drive.DriveName, drive));
                                }
                            }
                        }
                    }
                }

                // OK is enabled only while no ticked drive is still loading its target or drive
                // info; with nothing ticked it stays disabled. The state is only
                // recomputed on the next tick, up to 1.5 seconds after a checkbox change.
                if (m_listItems.Count > 0 && GetSelectedDrives().Count > 0 && OneDriveIsLoading() == false)
                {
                    // Count is already above zero in this branch, so this assigns true.
                    okButton.IsEnabled = m_listItems.Count > 0;
                }
                else
                {
                    okButton.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception in LoadAvailableDrivesList: " + ex.Message);
            }
        }

        /// <summary>
        /// Linear scan comparing each row's DriveObject with == against the candidate.
        /// </summary>
        private bool DriveExists(Drive drive)
        {
            foreach (DrivesListItem item in m_listItems)
            {
                if (item.DriveObject == drive)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True as soon as one ticked drive still has isDriveLoadingTargetOrDriveInfo set; with
        /// nothing ticked the loop does not run and it returns false.
        /// </summary>
        private bool OneDriveIsLoading()
        {
            List<Drive> drivelist = GetSelectedDrives();

            foreach (Drive drive in drivelist)
            {
                if (drive.isDriveLoadingTargetOrDriveInfo == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a new list on each call, in row order, from the rows whose Selected flag is true;
        /// an empty result means nothing is ticked.
        /// </summary>
        private List<Drive> GetSelectedDrives()
        {
            List<Drive> selectedDrives = new List<Drive>();

            foreach (DrivesListItem item in m_listItems)
            {
                if (item.Selected == true)
                {
                    selectedDrives.Add(item.DriveObject);
                }
            }
            return selectedDrives;
        }
        #region GUI event handlers

        /// <summary>
        /// Checked again here because the enabled state lags up to one tick, so OK can be pressed
        /// just after the last drive was unticked.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (GetSelectedDrives().Count > 0)
            {
                // Setting DialogResult to true is what tells the caller to read SelectedDrives.
                DialogResult = true;
                Close();
            }
            else
            {
                string msg = "Please select a drive!";
                string header = "No drive selected";
                MessageBoxImage icon = MessageBoxImage.Error;
                MessageBoxButton button = MessageBoxButton.OK;
                MessageBoxResult res = MessageBox.Show(msg, header, button, icon);
            }
        }

        private void ScanButton_Click(object sender, RoutedEventArgs e)
        {
            // Passed to DeviceScanView as its list of filters.
            List<string> DriveFilter = new List<string>();
            DriveFilter.Add("DCS"); // Target filter
            DriveFilter.Add("DCS-CBA-MSCFDP-NET-CP"); // Drive Filter

            VisibleColumns visibleColumns = (VisibleColumns)(Application.Current.Resources["visibleColumns"]);
            DeviceScanView deviceScan = new DeviceScanView(
                AppSettings.CommunicationTimeout,
                AppSettings.AppConfig.CommOptions.ComPort,
                this.Style,
                true,
                DriveFilter,
                DeviceList.SupportedDevices,
                visibleColumns,
                (XmlDataProvider)Application.Current.MainWindow.FindResource("dataTranslations"),
                true,
                false);
            // ShowDialog blocks until the scan window closes, so SelectedList is read only after
            // the user has finished choosing.
            deviceScan.Owner = Application.Current.MainWindow;
            deviceScan.ShowDialog();
            List<Drive> scannedDrives = new List<Drive>();
            // Each scanned entry becomes a new Drive with its connection registered as an active
            // channel. The Drive is always created as DriveKind.Serial, and the communication
            // settings are filled in afterwards.
            for (int i = 0; i < deviceScan.SelectedList.Count; i++)
            {
                Drive tempDrive = new Drive(DriveProperties.DriveKind.Serial, AppSettings.CommunicationTimeout);
                tempDrive.CommunicationManager.AddActiveChannel(deviceScan.SelectedList[i].Connection);

                tempDrive.CommunicationSettings.TargetInfo = new TargetInfo(
                    deviceScan.SelectedList[i].DriveModelType,
                    deviceScan.SelectedList[i].DriveName,
                    deviceScan.SelectedList[i].Brand,
                    deviceScan.SelectedList[i].DriveType,
                    deviceScan.SelectedList[i].MCode,
                    deviceScan.SelectedList[i].SerialNumber,
                    deviceScan.SelectedList[i].DescriptionNumber,
                    deviceScan.SelectedList[i].DeviceType,
                    deviceScan.SelectedList[i].CustomerCode,
                    deviceScan.SelectedList[i].SegmentLabel);
                // Must follow the TargetInfo assignment above, because the connection string is
                // derived from that TargetInfo.
                tempDrive.CommunicationSettings.ConnectionString = tempDrive.CommunicationSettings.TargetInfo.GetConnectionString();

                // Serial channels store Port. Ethernet channels store the connection's Port in Ip
                // and its EthernetPort text in Mac. Any other channel type sets neither.
                if (deviceScan.SelectedList[i].Connection.Type == CommunicationMgr.CommChannel.Serial)
                {
                    tempDrive.CommunicationSettings.ConnectionType = CommunicationModes.CommunicationMode.Serial;
                    tempDrive.CommunicationSettings.Port = deviceScan.SelectedList[i].Connection.Port;
                }
                else if (deviceScan.SelectedList[i].Connection.Type == CommunicationMgr.CommChannel.Ethernet) 
                {
                    tempDrive.CommunicationSettings.ConnectionType = CommunicationModes.CommunicationMode.Ethernet;
                    tempDrive.CommunicationSettings.Ip = deviceScan.SelectedList[i].Connection.Port;
                    tempDrive.CommunicationSettings.Mac = deviceScan.SelectedList[i].Connection.EthernetPort.ToString();
                }

                tempDrive.CommunicationSettings.Device = deviceScan.SelectedList[i].Connection.Device;
                // Flags the new drive not to load its tree at startup.
                tempDrive.DontLoadTreeAtStartUp = true;
                // The collected drives go to the main window's ProcessDrives. This dialog shows
                // them only if they later appear in the list it polls.
                scannedDrives.Add(tempDrive);
            }

            ((MainWindow3)Application.Current.MainWindow).ProcessDrives(scannedDrives, true);

        }

        private void NewDriveButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes the main window's currently selected drive and this window to TryNewDrive.
            // Any drive created there also reaches this list only through the timer.
            Drive drive = ((MainWindow3)Application.Current.MainWindow).GetSelectedDrive();
            bool success = ((MainWindow3)Application.Current.MainWindow).TryNewDrive(drive, true, this);
        }
        #endregion

        /// <summary>
        /// Recomputed on every read from the current ticks rather than stored.
        /// </summary>
        public List<Drive> SelectedDrives { get { return GetSelectedDrives();} }
    }

    #region ElementTypeFilter

    /// <summary>
    /// Visitor that collects the Items of one kind from an ItemGroup tree. The group callback does
    /// nothing, so only VisitItem filters and collects.
    /// </summary>
    public class ItemCollector2 : IElementVisitor
    {
        private readonly List<Item> m_items = new List<Item>();
        private Item.ItemKind m_filterKind;
        private bool m_skipUnaccounted;

        /// <summary>
        /// Reuses and clears m_items and returns that same list, so a later call also changes a
        /// sequence returned earlier. A null root yields an empty result.
        /// </summary>
        public IEnumerable<Item> CollectItems(ItemGroup root, Item.ItemKind filterKind, bool skipUnaccounted)
        {
            m_items.Clear();
            m_filterKind = filterKind;
            m_skipUnaccounted = skipUnaccounted;
            if (root != null) root.Accept(this);
            return m_items;
        }

        #region IElementVisitor Members

        public void VisitGroup(ItemGroup obj, ItemGroup parent)
        {
        }
        public void VisitItem(ItemGroup obj, Item item)
        {
            // The kind is compared as an int against item.Type. Special-type and invisible items
            // are dropped next. For example, with skipUnaccounted true, a visible item of the
            // right kind with ItemID 0 is still dropped.
            if ((int)m_filterKind != item.Type)
                return;
            if (item.IsSpecialType)
                return;
            if (!item.Visible)
                return;
            if (m_skipUnaccounted)
            {
                if (item.ItemID == 0) //filter "unaccounted value"
                    return;
            }
            m_items.Add(item);
        }

        #endregion
    }

    #endregion ElementTypeFilter
}
