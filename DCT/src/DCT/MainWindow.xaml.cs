using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalbeVan;
using RendaNia.EventReporting;
using EventDefinitionManager = RendaNia.EventDefinitionManager;

namespace DCT
{
    /// <summary>
    /// The main window of DCT: the menus and the tool bar, the drives on the left and the views of
    /// the selected drive on the right. The drives are kept in DriveManager; each drive has a tab on
    /// the left whose Tag is the drive. The views of a drive (DriveWindows) are joined in
    /// MainWindow.Views.cs.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Commands

        public static RoutedUICommand NewDriveCmd = new RoutedUICommand("New drive", "NewDrive", typeof(MainWindow));
        public static RoutedUICommand CommunicationSettingsCmd = new RoutedUICommand("Communication settings", "CommunicationSettings", typeof(MainWindow));
        public static RoutedUICommand ParameterBrowserCmd = new RoutedUICommand("Parameter browser", "ParameterBrowser", typeof(MainWindow));
        public static RoutedUICommand UserSetCmd = new RoutedUICommand("User set", "UserSet", typeof(MainWindow));
        public static RoutedUICommand MonitorCmd = new RoutedUICommand("Monitor", "Monitor", typeof(MainWindow));
        public static RoutedUICommand FaultDiagnosticsCmd = new RoutedUICommand("Fault diagnostics", "FaultDiagnostics", typeof(MainWindow));
        public static RoutedUICommand DataloggerCmd = new RoutedUICommand("Data logger", "Datalogger", typeof(MainWindow));
        public static RoutedUICommand LLPCmd = new RoutedUICommand("LLP", "LLP", typeof(MainWindow));
        public static RoutedUICommand CompareCmd = new RoutedUICommand("Compare", "Compare", typeof(MainWindow));
        public static RoutedUICommand OperatingBarCmd = new RoutedUICommand("Operating bar", "OperatingBar", typeof(MainWindow));
        public static RoutedUICommand DriveInfoCmd = new RoutedUICommand("Drive information", "DriveInfo", typeof(MainWindow));
        public static RoutedUICommand ServiceInfoCmd = new RoutedUICommand("Service information", "ServiceInfo", typeof(MainWindow));
        public static RoutedUICommand OptionsCmd = new RoutedUICommand("Options", "Options", typeof(MainWindow));
        public static RoutedUICommand CustomizeCmd = new RoutedUICommand("Customize", "Customize", typeof(MainWindow));
        public static RoutedUICommand ReloadBrandCmd = new RoutedUICommand("Reload brand", "ReloadBrand", typeof(MainWindow));
        public static RoutedUICommand AboutCmd = new RoutedUICommand("About", "About", typeof(MainWindow));
        public static RoutedUICommand CheckForUpdatesCmd = new RoutedUICommand("Check for updates", "CheckForUpdates", typeof(MainWindow));

        /// <summary>
        /// Opens a multi-monitoring view for the selected drive.
        /// </summary>
        public ICommand ViewMultiMonitoringCommand
        {
            get
            {
                return _viewMultiMonitoringCommand ?? (_viewMultiMonitoringCommand = new global::App.Drives.RelayCommand(
                            param => OpenView("MONITOR1", () => CurrentDriveWindows.CreateMultiMonitorPanel()),
                            param => GetCurrentDrive() != null));
            }
        }
        private ICommand _viewMultiMonitoringCommand;

        #endregion

        #region Fields

        private DriveManager m_driveManager = new DriveManager();
        private List<Drive> m_availableOnlineDrives = new List<Drive>();
        private List<string> m_unsavedItems = new List<string>();
        private TabItemGroup m_drivesHeading;
        private TabItemGroup m_filesHeading;

        #endregion

        public MainWindow()
        {
            InitializeComponent();
            Title = App.GetProductName() + " " + App.GetVersion();

            // The tabs on the left: drives reached over a connection, then the drives opened from
            // files, each group under its heading.
            m_drivesHeading = new TabItemGroup(TabItemGroup.Mode.Drives);
            m_filesHeading = new TabItemGroup(TabItemGroup.Mode.Files);
            SideTabs.Items.Add(m_drivesHeading);
            SideTabs.Items.Add(m_filesHeading);

            // The data logger and LLP are offered only when their switch is given.
            App app = (App)Application.Current;
            if (!app.EnableDatalogger)
            {
                menuDatalogger.Visibility = Visibility.Collapsed;
            }
            if (!app.EnableLLP)
            {
                menuLLP.Visibility = Visibility.Collapsed;
            }

            InitializeViews();
        }

        #region Hooks of the drive views (MainWindow.Views.cs)

        /// <summary>Adds the command bindings of the drive views.</summary>
        partial void InitializeViews();

        /// <summary>Creates the views of a drive that was added.</summary>
        partial void CreateDriveWindows(Drive drive, TabItem sideTab);

        /// <summary>Closes the views of a drive that is removed.</summary>
        partial void RemoveDriveWindows(Drive drive);

        /// <summary>Shows a drive opened from a file in the view its file kind belongs to.</summary>
        partial void ShowOpenedFile(Drive drive, string extension);

        /// <summary>Opens a file that is no parameter file (monitor, data logger) in its view.</summary>
        partial void OpenViewFile(string path, ref bool handled);

        /// <summary>Saves the drives in UnsavedItems through their views.</summary>
        partial void SaveUnsavedItems();

        /// <summary>Passes the options just applied on to the open views.</summary>
        partial void ApplySettingsToViews();

        /// <summary>Shows the selected drive in the status bar.</summary>
        partial void CurrentDriveChanged(Drive drive);

        /// <summary>Starts the online work: the communication settings of a new drive.</summary>
        partial void StartOnline();

        #endregion

        #region Properties

        public DriveManager DriveManager
        {
            get { return m_driveManager; }
        }

        /// <summary>
        /// The drives found online by the last scan.
        /// </summary>
        public List<Drive> AvailableOnlineDrives
        {
            get { return m_availableOnlineDrives; }
        }

        /// <summary>
        /// True while the window closes and waits for the unsaved items to be saved.
        /// </summary>
        public bool MainIsClosing { get; private set; }

        /// <summary>
        /// The names of the items still to be saved before the window closes.
        /// </summary>
        public List<string> UnsavedItems
        {
            get { return m_unsavedItems; }
        }

        /// <summary>
        /// Set when the unsaved items have been dealt with, so closing does not ask again.
        /// </summary>
        public bool UnsavedItemsHandled { get; set; }

        #endregion

        #region Drives

        /// <summary>
        /// The drive of the selected tab on the left, or null.
        /// </summary>
        public Drive GetCurrentDrive()
        {
            TabItem tab = SideTabs.SelectedItem as TabItem;
            if (tab != null)
            {
                return tab.Tag as Drive;
            }
            return null;
        }

        /// <summary>
        /// Adds a drive to the workspace: to DriveManager and as a tab on the left, and selects it.
        /// </summary>
        public void AddDrive(Drive drive)
        {
            lock (m_driveManager.Drives)
            {
                m_driveManager.Drives.Add(drive);
            }

            TabItem sideTab = NewSideTab(drive);
            if (IsFileDrive(drive))
            {
                SideTabs.Items.Add(sideTab);
            }
            else
            {
                SideTabs.Items.Insert(SideTabs.Items.IndexOf(m_filesHeading), sideTab);
            }
            CreateDriveWindows(drive, sideTab);
            SideTabs.SelectedItem = sideTab;
        }

        /// <summary>
        /// Drives opened from a parameter, fault or user set file.
        /// </summary>
        private static bool IsFileDrive(Drive drive)
        {
            DriveProperties.DriveType type = drive.DriveProperties.Type;
            return type == DriveProperties.DriveType.File || type == DriveProperties.DriveType.USERSET || type == DriveProperties.DriveType.OFFLINE;
        }

        /// <summary>
        /// Adds drives found by a scan. With addToWorkspace false they are only offered as online
        /// drives.
        /// </summary>
        public void AddNewDrives(List<Drive> drives, bool addToWorkspace)
        {
            foreach (Drive drive in drives)
            {
                lock (m_availableOnlineDrives)
                {
                    m_availableOnlineDrives.Add(drive);
                }
                if (addToWorkspace)
                {
                    AddDrive(drive);
                }
            }
        }

        /// <summary>
        /// Removes a drive from the workspace and closes its views.
        /// </summary>
        public void RemoveDrive(Drive drive)
        {
            RemoveDriveWindows(drive);
            lock (m_driveManager.Drives)
            {
                m_driveManager.Drives.Remove(drive);
            }
            foreach (TabItem tab in SideTabs.Items)
            {
                if (tab.Tag == drive)
                {
                    SideTabs.Items.Remove(tab);
                    break;
                }
            }
        }

        /// <summary>
        /// Removes the drives that are not online (files and offline drives) from the workspace.
        /// </summary>
        public void RemoveOfflineDrives()
        {
            List<Drive> drives;
            lock (m_driveManager.Drives)
            {
                drives = new List<Drive>(m_driveManager.Drives);
            }
            foreach (Drive drive in drives)
            {
                if (!IsDriveOnline(drive))
                {
                    RemoveDrive(drive);
                }
            }
        }

        /// <summary>
        /// A drive counts as online only when the online part of the drive model says so.
        /// </summary>
        private bool IsDriveOnline(Drive drive)
        {
            bool online = false;
            GetDriveOnline(drive, ref online);
            return online;
        }

        partial void GetDriveOnline(Drive drive, ref bool online);

        /// <summary>
        /// The names of the drives whose file was changed and not saved.
        /// </summary>
        private void CollectUnsavedItems()
        {
            lock (m_driveManager.Drives)
            {
                foreach (Drive drive in m_driveManager.Drives)
                {
                    if (drive.DriveProperties.FileModified)
                    {
                        m_unsavedItems.Add(drive.DriveName);
                    }
                }
            }
        }

        private TabItem NewSideTab(Drive drive)
        {
            TabItemWithClose tab = new TabItemWithClose();
            tab.CloseRequested += delegate (TabItemWithClose closing) { RemoveDrive(drive); };
            tab.Tag = drive;
            tab.Header = drive.DriveName;
            // The drive's own area: its views in a tab control, its operating bar docked below.
            DockPanel driveDockPanel = new DockPanel();
            driveDockPanel.LastChildFill = true;
            driveDockPanel.Children.Add(new TabControl());
            tab.Content = driveDockPanel;
            return tab;
        }

        private void SideTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CurrentDriveChanged(GetCurrentDrive());
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        #region Files

        /// <summary>
        /// Opens a file; its extension picks the view. Parameter (.dpd), fault (.dfd) and user set
        /// (.par, .dfv) files are read into a new drive of the workspace; the other kinds go to
        /// OpenViewFile.
        /// </summary>
        public void OpenFile(string path)
        {
            try
            {
                if (!DriveFileOpener.IsDriveFile(path))
                {
                    bool handled = false;
                    OpenViewFile(path, ref handled);
                    if (!handled)
                    {
                        throw new Exception("Unknown file type: " + path);
                    }
                    return;
                }

                Drive drive = DriveFileOpener.Open(path);
                AddDrive(drive);
                ShowOpenedFile(drive, Path.GetExtension(path).ToLowerInvariant());
            }
            catch (Exception err)
            {
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("MAIN1") + EventDefinitionManager.FormatException(err.Message), DCTEvent.EventType.ERROR));
            }
        }

        private void OpenCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "DCT files|*.dpd;*.dfd;*.par;*.dfv;*.dmd;*.vdl;*.dct;*.dsd|All files|*.*";
            dlg.Multiselect = true;
            if (dlg.ShowDialog(this) == true)
            {
                foreach (string file in dlg.FileNames)
                {
                    OpenFile(file);
                }
            }
        }

        /// <summary>
        /// Close removes the selected drive from the workspace.
        /// </summary>
        private void CloseCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Drive drive = GetCurrentDrive();
            if (drive != null)
            {
                RemoveDrive(drive);
            }
        }

        private void CloseCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = GetCurrentDrive() != null;
        }

        #endregion

        #region Options, help and about

        public void ExecuteOptions()
        {
            try
            {
                DCTSettingsDialog dialog = new DCTSettingsDialog(DCTSettingsDialog.SettingDialogTab.Application);
                dialog.Owner = this;
                dialog.ApplySettingsEvent += delegate () { ApplySettingsToViews(); };
                if (dialog.ShowDialog() == true)
                {
                    ApplySettingsToViews();
                }
            }
            catch (Exception err)
            {
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("MAIN11") + EventDefinitionManager.FormatException(err.Message), DCTEvent.EventType.ERROR));
            }
        }

        public bool CanHelpExecute()
        {
            return App.Help != null;
        }

        private void OptionsCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExecuteOptions();
        }

        private void CustomizeCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                CustomizeWindow window = new CustomizeWindow(MainToolBar);
                window.Owner = this;
                window.ShowDialog();
            }
            catch (Exception err)
            {
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("MAIN19") + EventDefinitionManager.FormatException(err.Message), DCTEvent.EventType.ERROR));
            }
        }

        /// <summary>
        /// Reads the brand file in use again and applies its resources.
        /// </summary>
        private void ReloadBrandCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((App)Application.Current).ReloadBrandResources(string.Empty);
        }

        private void HelpCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            App.Help.OpenPage(Help.HelpManager.HelpPages.MainWindow);
        }

        /// <summary>
        /// Asks the update servers for a newer version; the updater window opens only when there is one.
        /// </summary>
        private void CheckForUpdatesCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                DCT.Updater.UpdaterViewVM viewModel = new DCT.Updater.UpdaterViewVM(DCT.Updater.UpdateServerSettings.Servers, new DCT.Updater.UpdateLogger(), new global::App.Drives.UpdateDialogTexts(App.Language));
                if (viewModel.CheckForUpdates())
                {
                    viewModel.ParentView = new global::App.Drives.UpdaterWindow(viewModel);
                    viewModel.ParentView.Owner = this;
                    viewModel.ParentView.ShowDialog();
                }
            }
            catch (Exception err)
            {
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("MAIN26") + EventDefinitionManager.FormatException(err.Message), DCTEvent.EventType.ERROR));
            }
        }

        private void AboutCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            global::App.Drives.AboutDialog about = new global::App.Drives.AboutDialog();
            about.Owner = this;
            about.ShowDialog();
        }

        #endregion

        #region Window events

        /// <summary>
        /// Files named on the command line are opened, unless it names a command (whose files are
        /// its own and which runs by itself); without either the start-up prompt asks whether to
        /// go online.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            App app = (App)Application.Current;
            if (app.Splash != null)
            {
                app.Splash.Close(TimeSpan.Zero);
            }
            App.Language.UpdateToCurrentLanguage();

            bool command = global::App.Drives.CommandLine.CreateProcessor().Find(App.Parameters) != null;
            bool fileOpened = false;
            foreach (string param in App.Parameters)
            {
                if (!command && File.Exists(param))
                {
                    OpenFile(param);
                    fileOpened = true;
                }
            }

            if (!fileOpened && !command && !app.Silent)
            {
                StartupView startup = new StartupView();
                startup.Owner = this;
                if (startup.ShowDialog() == true)
                {
                    StartOnline();
                }
            }
        }

        /// <summary>
        /// Unsaved items are offered for saving first. Yes saves them and keeps the window open
        /// until the last save finishes (SaveAs then closes it); No closes without saving; Cancel
        /// keeps the window open.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!UnsavedItemsHandled)
            {
                m_unsavedItems.Clear();
                CollectUnsavedItems();

                if (m_unsavedItems.Count > 0)
                {
                    FilesToSaveView view = new FilesToSaveView();
                    view.Owner = this;
                    view.UnsavedItems = new List<string>(m_unsavedItems);
                    bool? result = view.ShowDialog();

                    if (result == true)
                    {
                        e.Cancel = true;
                        MainIsClosing = true;
                        SaveUnsavedItems();
                        return;
                    }
                    else if (!view.DoNotSaveItems)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            MainIsClosing = true;
            lock (m_driveManager.Drives)
            {
                foreach (Drive drive in new List<Drive>(m_driveManager.Drives))
                {
                    RemoveDriveWindows(drive);
                }
            }
        }

        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}
