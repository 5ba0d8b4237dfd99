/*
 * Builds a snapshot archive of a drive's data, one section at a time, while a list view shows the
 * progress of each step. The constructor stores the options. InitializeServiceInfoList fills the
 * rows and sets the DCTProfile flags that decide which sections run. Window_Loaded then starts a
 * worker thread that runs CreateSnapshot, which fills a DCTFileVersion7 in memory, asks for a
 * target path, saves the file and reports the result. Each section is guarded on its own, so a
 * failure marks its row as Error and the run goes on. The worker and the UI thread share
 * ParameterServiceInfo and the row list, and every UI change made from the worker goes through the
 * Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using System.Xml.Serialization;
using FileHandler;
using FileHandler.Archive;
using FileHandler.DCTArchiveFile;
using FileHandler.DCTArchiveFile.DTO;
using GalbeVan;
using DCT;

namespace App.Drives
{
    /// <summary>
    /// Interaction logic for ExportWindow.xaml
    /// </summary>
    public partial class ExportWindow : Window
    {
        #region members

        /// <summary>
        /// Lower limit for column widths. It is the floor when the user drags a header, and also
        /// the interim width that ResizeListViewColumns sets before switching back to automatic
        /// width.
        /// </summary>
        private const int COLUMN_MIN_WIDTH = 20;
        /// <summary>
        /// Column names read from each counter row in CreateStatisticsCountersTable. inUse filters
        /// the rows, Cols, MinX and MaxX give the bin layout, and Data plus a 1-based index names
        /// each bin's value column, for example Data1 to Data4 when Cols is 4.
        /// </summary>
        private const string StatisticCounterStringInUse = "inUse";
        private const string StatisticCounterStringName = "Name";
        private const string StatisticCounterStringUnit = "Unit";
        private const string StatisticCounterStringCols = "Cols";
        private const string StatisticCounterStringMinX = "MinX";
        private const string StatisticCounterStringMaxX = "MaxX";
        private const string StatisticCounterStringData = "Data";
        private const string StatisticCounterStringTable = "_TABLE";
        private const string StatisticCounterStringModule = "_MODULE";
        private const string StatisticCounterStringCounter = "Counter";
        /// <summary>
        /// First line of the statistics text, followed by a blank line before the first counter
        /// block.
        /// </summary>
        private const string StatisticCounterStringHelp = "To draw chart from counter data: Select cells from Counter-cell to the last data cell of the selected counter.";
        /// <summary>
        /// Separator written after every cell of the statistics output, which gives
        /// semicolon-separated rows.
        /// </summary>
        private const string StatisticCounterStringCommma = ";";

        /// <summary>
        /// Section switches read by CreateSnapshot; each flag that is true runs one section.
        /// InitializeServiceInfoList resets Information, RENLATOR, Fault, DriveInfo and Logger from
        /// the kind of drive. The constructor sets Attachments, and EventReport and GeneralInfo
        /// keep their initial value of true.
        /// </summary>
        private bool DCTProfileInformation = false;
        private bool DCTProfileRENLATOR = false;
        private bool DCTProfileFault = false;
        private bool DCTProfileEventReport = true;
        private bool DCTProfileDriveInfo = false;
        private bool DCTProfileGeneralInfo = true;
        private bool DCTProfileAttachments = false;
        private bool DCTProfileLogger = false;

        /// <summary>
        /// Worker thread that runs CreateSnapshot. Window_Closing aborts it when the window closes.
        /// </summary>
        private Thread ValueFetcherThread;
        private Drive _drive;
        /// <summary>
        /// Rows shown in the list view, added once per ServiceKind and looked up by kind with
        /// FindService.
        /// </summary>
        private ServiceRegistry ListView_ServiceInfo_Source;
        /// <summary>
        /// Row of the step that is running now. UpdateServiceInfo sets it, and
        /// UpdateServiceInfoStatus, UpdateServiceInfoResultText and every catch block in
        /// CreateSnapshot act on it. It must therefore point at the step's row before that step's
        /// status is changed.
        /// </summary>
        private ServiceInfo ParameterServiceInfo;
        private string _Filename;
        private string _driveName;
        /// <summary>
        /// Unique folder under the user's temp path, made per window; the event report file is
        /// written inside it.
        /// </summary>
        private string _tempDirectoryName;
        /// <summary>
        /// Target path of the snapshot. When it is empty, saving, the result message and the work
        /// of the email and open folder buttons are all skipped.
        /// </summary>
        private string _dsdPath;
        /// <summary>
        /// Starts true and is cleared after saving if any row ended in Error. It chooses between
        /// the success and the failure message.
        /// </summary>
        private bool _creationSucceeded = true;
        private bool _protectProfile;
        private string _saveFileName;
        /// <summary>
        /// When true, the window closes itself at the end instead of showing a result message.
        /// </summary>
        private bool _closeWindow;
        /// <summary>
        /// When true, the loggers are released after their contents have been read.
        /// </summary>
        private bool _stopDataLogger;
        private ILogger _systemLogger;

        public ExportWindow(string filename, string driveName, Drive drive, bool protectProfile, string saveFileName, bool showRemoveOldDriveInfosMessage,
            bool closeWindow, bool stopDataLogger, ILogger dctLogger)
        {
            // The string fields are cleared first. _Filename and _driveName are then overwritten
            // from the arguments, while _tempDirectoryName and _dsdPath stay empty until later
            // steps set them.
            _Filename = string.Empty;
            _driveName = string.Empty;
            _tempDirectoryName = string.Empty;
            _dsdPath = string.Empty;
            _systemLogger = dctLogger;
            _stopDataLogger = stopDataLogger;
            _saveFileName = saveFileName;
            // Attachments are copied into the snapshot only when the caller does not ask for the
            // remove-old-drive-infos message. For example, showRemoveOldDriveInfosMessage false
            // sets DCTProfileAttachments to true.
            DCTProfileAttachments = showRemoveOldDriveInfosMessage == false;
            _closeWindow = closeWindow;
            _Filename = filename;
            _driveName = driveName;
            _protectProfile = protectProfile;

            this._drive = drive;
            if (this._drive != null)
            {
                // While the DetermineDriveInformation or ReadAndStoreFaultHistory step is running,
                // group changes reported by the drive show their group name after the step label
                // in the status line.
                this._drive.FaultGroupChanged += new Drive.DriveFaultHandler(CommandMenuTemplateChanged);
            }
            // InitializeUI sets texts and sources on named controls that InitializeComponent
            // creates, so it has to run second.
            InitializeComponent();
            InitializeUI();
        }

        /// <summary>
        /// Shorter form for callers that need no save file name, no closing at the end and no
        /// logger release. Those options become null or false, and the remove-old-drive-infos flag
        /// is false, which turns attachments on.
        /// </summary>
        public ExportWindow(string filename, string driveName, Drive drive, bool protectProfile, ILogger dctLogger)
            : this(filename, driveName, drive, protectProfile, null, false,
                false, false, dctLogger)
        {
        }

        /// <summary>
        /// Set only after the file has been saved without error. It stays null when no path is
        /// chosen or saving fails.
        /// </summary>
        public string SavedDsdFilePath { get; private set; }
        #endregion

        #region private methods
        /// <summary>
        /// Sets the icon, logo and translated texts, creates the temp folder, builds the columns
        /// and rows, and binds the rows to the list view.
        /// </summary>
        private void InitializeUI()
        {
            this.Icon = ImageLoader.LoadImage(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, StringPool.ReadString(2341)));

            this.logoImage.Source = ImageLoader.LoadImage(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, StringPool.ReadString(2341)));
            string Title = AppSettings.MessageCatalog.Translate("DriveCommWindow_Title");
            this.Title = Title;
            this.titleTextBlock.Text = Title;
            this.emailButton.Content = AppSettings.MessageCatalog.Translate("DriveCommWindow_EmailBtn");
            this.openFolderButton.Content = AppSettings.MessageCatalog.Translate("DriveCommWindow_OpenFolderBtn");
            this.cancelButton.Content = AppSettings.MessageCatalog.Translate("DriveCommWindow_CancelBtn");
            // A fresh GUID makes the folder name unique. The existence check and delete clear
            // anything already at that path before the folder is created.
            _tempDirectoryName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            if (Directory.Exists(_tempDirectoryName))
            {
                Directory.Delete(_tempDirectoryName, true);
            }
            DirectoryInfo tempDirectory = Directory.CreateDirectory(_tempDirectoryName);
            ListView_ServiceInfo_Source = new ServiceRegistry();
            InitializeListViewColumns();
            InitializeServiceInfoList();
            this.serviceListView.ItemsSource = ListView_ServiceInfo_Source.Services;
            // Registered with handledEventsToo set to true, so Thumb_DragDelta still sees header
            // drags after the header has marked them handled. This is what lets it enforce the
            // minimum column width.
            this.serviceListView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), true);
        }

        /// <summary>
        /// Adds two columns bound to each row's TaskDescription and StatusText.
        /// ResizeListViewColumns relies on these two columns being at indexes 0 and 1.
        /// </summary>
        private void InitializeListViewColumns()
        {
            GridViewColumn column = null;
            column = new GridViewColumn();
            column.Header = AppSettings.MessageCatalog.Translate("DriveCommWindow_ServiceInfoHeader");
            column.DisplayMemberBinding = new Binding("TaskDescription");
            ((GridView)this.serviceListView.View).Columns.Add(column);

            column = new GridViewColumn();
            column.Header = AppSettings.MessageCatalog.Translate("DriveCommWindow_StatusInfoHeader");
            column.DisplayMemberBinding = new Binding("StatusText");
            ((GridView)this.serviceListView.View).Columns.Add(column);
        }

        /// <summary>
        /// Fills the rows in the order they run and sets the section flags that CreateSnapshot
        /// checks. A real drive adds the connection and drive information rows, the data logger row
        /// for MICRO models and the fault history row for online devices. An offline DSD file adds
        /// fault history, and an offline DRV file adds drive information. Any given drive adds
        /// SaveDriveInformation, and the final six rows are added even when no drive is given.
        /// </summary>
        private void InitializeServiceInfoList()
        {
            // CreateNewFile is added first here. CreateSnapshot marks it complete as soon as the
            // in-memory file exists.
            ListView_ServiceInfo_Source.Services.Add(new ServiceInfo(ServiceKind.CreateNewFile));
            // The flags are reset here so that only the checks below turn sections on.
            DCTProfileInformation = false;
            DCTProfileDriveInfo = false;
            DCTProfileFault = false;
            DCTProfileRENLATOR = false;
            DCTProfileLogger = false;
            if (_drive != null)
            {
                if (_drive.DriveProperties.Type == TypeOfDriveEnum.Real)
                {
                    ListView_ServiceInfo_Source.Services.Add(new ServiceInfo(ServiceKind.ConnectDrive));
                    DCTProfileInformation = true;

                    ListView_ServiceInfo_Source.Services.Add(new ServiceInfo(ServiceKind.DetermineDriveInformation));
                    DCTProfileRENLATOR = true;

                    if (_drive.CommunicationSettings.SelectedDeviceInfo.Model == Model.MICRO)
                    {
                        ListView_ServiceInfo_Source.Services.Add(new ServiceInfo(ServiceKind.ReadAndStoreDataLogger));
                        DCTProfileLogger = true;
                    }
                    if (_drive.CommunicationSettings.SelectedDeviceInfo.IsOnlineDevice())
                    {
                        ListView_ServiceInfo_Source.Services.Add(new ServiceInfo(ServiceKind.ReadAndStoreFaultHistory));
                        DCTProfileFault = true;
                    }
                }
                else if (_drive.DriveProperties.Type == TypeOfDriveEnum.Offline)
                {
                    if (_drive.DriveProperties.TypeOfFile == TypeOfFileEnum.DSD)
                    {
                        ListView_ServiceInfo_Source.Services.Add(new ServiceInfo(ServiceKind.ReadAndStoreFaultHistory));
                        DCTProfileFault = true;
                    }
                    else if (_drive.DriveProperties.TypeOfFile == TypeOfFileEnum.DRV)
                    {
                        ListView_ServiceInfo_Source.Services.Add(new ServiceInfo(ServiceKind.DetermineDriveInformation));
                        DCTProfileRENLATOR = true;
                    }
                }
                // Set only inside the drive null check. The StoreDriveInfo section of
                // CreateSnapshot depends on this, because it reads _drive directly.
                ListView_ServiceInfo_Source.Services.Add(new ServiceInfo(ServiceKind.SaveDriveInformation));
                DCTProfileDriveInfo = true;
            }
            ListView_ServiceInfo_Source.Services.Add(new ServiceInfo(ServiceKind.ReadAndStoreGeneralInformation));
            ListView_ServiceInfo_Source.Services.Add(new ServiceInfo(ServiceKind.GenerateEventReportFile));
            // The CopyApplicationFile row is listed even when DCTProfileAttachments is false; in
            // that case CreateSnapshot does not update it.
            ListView_ServiceInfo_Source.Services.Add(new ServiceInfo(ServiceKind.CopyApplicationFile));
            ListView_ServiceInfo_Source.Services.Add(new ServiceInfo(ServiceKind.SaveDebugLogFile));
            ListView_ServiceInfo_Source.Services.Add(new ServiceInfo(ServiceKind.ProtectTheProfileVersion5));
            ListView_ServiceInfo_Source.Services.Add(new ServiceInfo(ServiceKind.SaveDSDFileProtected));
        }
        #region resize listview based on content
        /// <summary>
        /// Setting a fixed width and then NaN makes each GridView column drop its old width and
        /// measure its content again. Columns then grow or shrink as the status texts change.
        /// </summary>
        private void ResizeListViewColumns()
        {
            ((GridView)this.serviceListView.View).Columns[0].Width = COLUMN_MIN_WIDTH;
            ((GridView)this.serviceListView.View).Columns[0].Width = double.NaN;
            ((GridView)this.serviceListView.View).Columns[1].Width = COLUMN_MIN_WIDTH;
            ((GridView)this.serviceListView.View).Columns[1].Width = double.NaN;
        }
        #endregion

        /// <summary>
        /// Ends the run on the UI thread. When _closeWindow is set it closes the window at once.
        /// Otherwise it shows a success or failure message and, on success, enables the email and
        /// open folder buttons.
        /// </summary>
        private void SetDialogResult()
        {
            if (_closeWindow == true)
            {
                Close();
                return;
            }
            string message = string.Empty;
            string title = string.Empty;
            MessageBoxImage img;
            if (_creationSucceeded == true)
            {
                message = AppSettings.MessageCatalog.Translate(StringPool.ReadString(77183));
                title = AppSettings.MessageCatalog.Translate(StringPool.ReadString(77220));
                img = MessageBoxImage.Information;
                // Both buttons act on _dsdPath, so they are enabled only after a successful save.
                emailButton.IsEnabled = true;
                openFolderButton.IsEnabled = true;
            }
            else
            {
                message = AppSettings.MessageCatalog.Translate(StringPool.ReadString(77257));
                title = AppSettings.MessageCatalog.Translate(StringPool.ReadString(77294));
                img = MessageBoxImage.Error;
            }
            // The box offers only OK, so its result decides nothing.
            MessageBoxResult result = MessageBoxService.Show(this, title, message, MessageBoxButton.OK, img);
        }

        /// <summary>
        /// Closes the window, which makes Window_Closing abort the worker thread.
        /// </summary>
        private void _WorkerThreadCancel()
        {
            Close();
        }

        #region Profile creation methods

        /// <summary>
        /// Starts a DriveInfoWindow monitor and waits until its drive information is ready or about
        /// ten seconds have passed, then stops the monitor. timeOut starts at 60 and grows by 100
        /// per 100 ms sleep, so the loop ends after at most 100 passes, when it reaches 10060.
        /// </summary>
        private void PrepareDriveConnection()
        {
            DriveInfoWindow dlg = new DriveInfoWindow(_drive);
            dlg.StartMonitorIfNeeded();
            int timeOut = 60;
            while (!dlg.DriveInfoReady)
            {
                System.Threading.Thread.Sleep(100);
                timeOut = timeOut + 100;
                if (timeOut >= 10000)
                {
                    break;
                }
            }
            dlg.StopMonitor();
        }

        /// <summary>
        /// Points ParameterServiceInfo at the row for the given kind and resets the status line to
        /// that step's label. From the worker thread the text update is queued with BeginInvoke, so
        /// it runs later on the UI thread without blocking the worker.
        /// </summary>
        private void UpdateServiceInfo(ServiceKind serviceInfoItem)
        {
            ParameterServiceInfo = ListView_ServiceInfo_Source.FindService(serviceInfoItem);

            if (this.Dispatcher.CheckAccess())
            {
                UpdateServiceInfoResultText(string.Empty);
            }
            else
            {
                DispatcherOperation result = this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new StatusTextHandler(UpdateServiceInfoResultText), string.Empty);
            }
        }

        /// <summary>
        /// Sets the current row's status directly from the calling thread, then resizes the columns
        /// on the UI thread to fit the new status text.
        /// </summary>
        private void UpdateServiceInfoStatus(ItemState value)
        {
            ParameterServiceInfo.Status = value;

            if (this.Dispatcher.CheckAccess())
            {
                ResizeListViewColumns();
            }
            else
            {
                DispatcherOperation result = this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new StatusRefreshHandler(ResizeListViewColumns));
            }
        }

        /// <summary>
        /// Text for the communication interface line of the general information. CAN gives a
        /// translated label and Ethernet gives the address text. An unset mode, any other mode or a
        /// missing drive gives an empty string.
        /// </summary>
        private string GetCommunicationInformation()
        {
            if (_drive != null)
            {
                switch (_drive.CommunicationSettings.CommunicationModeInUse)
                {
                    case CommunicationModes.CommunicationMode.CAN:
                        return AppSettings.MessageCatalog.Translate("HeaderCommunicationCan");
                    case CommunicationModes.CommunicationMode.ETHERNET:
                        return _drive.CommunicationSettings.GetAddressText(_drive.CommunicationSettings.EthernetSettings);
                    case CommunicationModes.CommunicationMode.NOT_SET:
                    default:
                        return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Shows or hides the progress bar and the status text together. Hidden keeps their layout
        /// space, so the window does not shift when they disappear.
        /// </summary>
        private void SetGrayRectangleVisibility(bool value)
        {
            progressBar.IsIndeterminate = value;

            if (value == true)
            {
                progressBar.Visibility = Visibility.Visible;
                statusTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                progressBar.Visibility = Visibility.Hidden;
                statusTextBlock.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Builds the status line from the current row's kind. Only DetermineDriveInformation and
        /// ReadAndStoreFaultHistory append text after their label, which is where group names from
        /// CommandMenuTemplateChanged appear. Kinds without a case, such as CreateNewFile and
        /// SaveDSDFileProtected, leave the line empty.
        /// </summary>
        private void UpdateServiceInfoResultText(string text)
        {
            string infoText = string.Empty;
            switch (ParameterServiceInfo.ServiceInfoEnum)
            {
                case ServiceKind.ConnectDrive:
                    infoText = AppSettings.MessageCatalog.Translate("DriveCommWindow_ConnectDrive");
                    break;

                case ServiceKind.DetermineDriveInformation:
                    infoText = AppSettings.MessageCatalog.Translate("DriveCommWindow_DetermineDriveInformation") + " " + text;
                    break;

                case ServiceKind.ReadAndStoreDataLogger:
                    infoText = AppSettings.MessageCatalog.Translate(StringPool.ReadString(77405));
                    break;

                case ServiceKind.ReadAndStoreFaultHistory:
                    infoText = AppSettings.MessageCatalog.Translate("DriveCommWindow_ReadAndStoreFaultHistory") + " " + text;
                    break;

                case ServiceKind.SaveDriveInformation:
                    infoText = AppSettings.MessageCatalog.Translate("DriveCommWindow_SaveDriveInformation");
                    break;

                case ServiceKind.ReadAndStoreGeneralInformation:
                    infoText = AppSettings.MessageCatalog.Translate("DriveCommWindow_ReadAndStoreGeneralInformation");
                    break;

                case ServiceKind.GenerateEventReportFile:
                    infoText = AppSettings.MessageCatalog.Translate("DriveCommWindow_SaveEvenReportFile");
                    break;

                case ServiceKind.CopyApplicationFile:
                    infoText = AppSettings.MessageCatalog.Translate("DriveCommWindow_CopyApplicationFile");
                    break;

                case ServiceKind.SaveDebugLogFile:
                    infoText = AppSettings.MessageCatalog.Translate("DriveCommWindow_StoreToLog");
                    break;

                case ServiceKind.ProtectTheProfileVersion5:
                    infoText = AppSettings.MessageCatalog.Translate("DriveCommWindow_SaveDSDFileProtected");
                    break;
            }
            statusTextBlock.Text = infoText;
        }

        /// <summary>
        /// Runs on the worker thread and builds the snapshot. Each section has its own try block: a
        /// failure marks the current row as Error, logs it and moves on, so the other sections
        /// still reach the file. After the sections it asks for the target path, saves, hides the
        /// progress display and reports the outcome. windowTitle is the main window title, read on
        /// the UI thread and passed to each ArchiveJob.
        /// </summary>
        private void CreateSnapshot(string windowTitle)
        {
            // Cleared when no target path is chosen. The file is then not saved and no result
            // message is shown.
            bool saveFile = true;

            // The same zip provider backs the DCT file. It is reused below to pack logger sessions
            // and debug logs into byte arrays.
            ZipArchiveProvider zipArchiveProvider = new ZipArchiveProvider(_systemLogger);
            DCTFileProvider dctFileProvider = new DCTFileProvider(zipArchiveProvider, _systemLogger);
            DCTFileVersion7 file = dctFileProvider.CreateNewFile();
            if (_drive != null)
            {
                // Drive information is set here and again in the StoreDriveInfo section, so it is
                // present even when that section is off or fails.
                file.DriveInfo = _drive.DriveInformation;
            }

            // This CheckAccess pattern recurs through the method. It calls directly when already
            // on the UI thread and otherwise dispatches, because WPF controls may only be touched
            // from the thread that created them.
            if (this.Dispatcher.CheckAccess())
            {
                SetGrayRectangleVisibility(true);
            }
            else
            {
                DispatcherOperation result = this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ProgressVisibleHandler(SetGrayRectangleVisibility), true);
            }

            #region CreateNewFile
            // The file object exists now, so its row is completed without further work. It is set
            // directly and is not made the current row.
            ListView_ServiceInfo_Source.FindService(ServiceKind.CreateNewFile).Status = ItemState.Completed;
            #endregion

            #region ConnectDrive
            // ConnectDrive section: writes the drive tooltip and a table of communication
            // diagnostics into a text entry.
            if (DCTProfileInformation == true)
            {
                try
                {
                    this.UpdateServiceInfo(ServiceKind.ConnectDrive);
                    this.UpdateServiceInfoStatus(ItemState.InProgress);

                    StringBuilder diagnostics = new StringBuilder();
                    diagnostics.Append(_drive.TabTooltip);
                    // AppendLine with NewLine as its text adds two line breaks, leaving a blank
                    // line between the tooltip and the diagnostics.
                    diagnostics.AppendLine(Environment.NewLine);
                    if (_drive.DriveCommunication.GetCommunicationDiagnostics() != null)
                    {
                        diagnostics.AppendLine(AppSettings.MessageCatalog.Translate(StringPool.ReadString(43236)) + Environment.NewLine);
                        DataTable diagnosticsTable = _drive.DriveCommunication.GetCommunicationDiagnostics();
                        for (int row = 0; row < diagnosticsTable.Rows.Count; row++)
                        {
                            // Each diagnostics row becomes one line: the first column, a separator
                            // string from the pool, then the second column.
                            diagnostics.AppendLine(diagnosticsTable.Rows[row].ItemArray[0].ToString() + StringPool.ReadString(12027) + diagnosticsTable.Rows[row].ItemArray[1].ToString());
                        }
                    }
                    // ASCII encoding turns any character outside the ASCII range into a question
                    // mark.
                    file.CommunicationDiagnosticsTxt = Encoding.ASCII.GetBytes(diagnostics.ToString());

                    this.UpdateServiceInfoStatus(ItemState.Completed);
                }
                catch (Exception ex)
                {
                    this.ParameterServiceInfo.Status = ItemState.Error;
                    ErrorLog.Log(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(77708)) + TextHelper.FormatMessage(ex.Message), LogEntry.LogSeverity.Error));
                }
            }
            #endregion

            #region DetermineDriveInformation
            // DetermineDriveInformation section. It refreshes drive data when the drive is online
            // and stores the parameter tree. It then collects the RENLATOR files and, for
            // MondeoCom drives, the values of selected data tables.
            if (DCTProfileRENLATOR == true)
            {
                try
                {
                    this.UpdateServiceInfo(ServiceKind.DetermineDriveInformation);
                    this.UpdateServiceInfoStatus(ItemState.InProgress);

                    if ((_drive != null))
                    {
                        // The drive is read again only when it is online and in OnLine mode.
                        // Otherwise the values it already holds are stored.
                        if (_drive.IsOnline)
                        {
                            if (_drive.Mode == DriveModeEnum.OnLine)
                            {
                                _drive.DetermineDriveInformation();
                            }
                        }
                    }
                    if (_drive != null && _drive.RootGroup != null)
                    {
                        // Serializes the root parameter group, with its conversion tables, formats
                        // and comments, into the parameter entry of the file.
                        ArchiveJob memoryWriter = new ArchiveJob(ArchiveJob.WriterMode.DriveInformation, _drive.CommunicationSettings.SelectedDeviceInfo, ArchiveJob.WriterTarget.None, windowTitle);
                        memoryWriter.AddGroupToProfile(_drive.RootGroup, _drive.ConvPairTableStorage, _drive.SDTFormatManager, _drive.Comments);

                        file.ParameterFile = new ArchiveEntry(null, memoryWriter.CreateProfile(), _systemLogger);
                    }
                    if (_drive != null)
                    {
                        if (_drive.IsOnline)
                        {
                            if (_drive.Mode == DriveModeEnum.OnLine)
                            {
                                _drive.DriveCommunication.DetermineDriveParameter();
                            }
                        }
                    }
                    if (_drive != null && _drive.DriveCommunication != null)
                    {
                        _drive.DriveCommunication.RecalculateMemoryBlocks();

                        // RENLATOR files are keyed by file path, so a file shared by system software
                        // and application, or by several handlers, is stored only once.
                        Dictionary<string, RENLATOR> vcgs = new Dictionary<string, RENLATOR>();
                        // MondeoCom drives give one RENLATOR file each for system software and
                        // application, while MicroCom drives give one per handler. Null files are
                        // skipped.
                        if (_drive.DriveCommunication.MondeoCom != null)
                        {
                            RENLATOR checkedRENLATOR = _drive.DriveCommunication.MondeoCom.SystemSWFileCommunication.RENLATORFile;
                            if (checkedRENLATOR != null)
                            {
                                if (!vcgs.ContainsKey(checkedRENLATOR.FilePath))
                                {
                                    vcgs.Add(checkedRENLATOR.FilePath, checkedRENLATOR);
                                }
                            }
                            checkedRENLATOR = _drive.DriveCommunication.MondeoCom.ApplicationFileCommunication.RENLATORFile;
                            if (checkedRENLATOR != null)
                            {
                                if (!vcgs.ContainsKey(checkedRENLATOR.FilePath))
                                {
                                    vcgs.Add(checkedRENLATOR.FilePath, checkedRENLATOR);
                                }
                            }

                            #region Determine all data table values

                            // Buffers reused for each table. signalEntries holds the current
                            // batch, values gathers one string per row across batches, and
                            // valuesFromCycle receives the results of each read.
                            List<SignalReference> signalEntries = new List<SignalReference>();
                            List<string> values = new List<string>();
                            List<string> valuesFromCycle = null;

                            List<DataTableValue> dataTableValues = new List<DataTableValue>();

                            // Read all group tables loaded from the content data and append them as DTO XML
                            IList<ContsDatGroups> groupTables = _drive.DriveCommunication.MondeoCom.GetLoadedContsDatGroups();

                            if (groupTables.Count > 0)
                            {
                                for (int i = 0; i < groupTables.Count; i++)
                                {
                                    // Only tables whose ParentId matches one of two ids from the
                                    // constant pool are read. That id is also carried into the XML
                                    // entry name.
                                    if (
                                        (groupTables[i].ParentId == ConstantPool.ReadInt32(24155))
                                        ||
                                        (groupTables[i].ParentId == ConstantPool.ReadInt32(24159))
                                        )
                                    {
                                        signalEntries.Clear();
                                        values.Clear();

                                        // Rows are read in batches. A batch is sent once it holds
                                        // more entries than the limit from the constant pool, or
                                        // at the last row. With a limit L, each full batch has L +
                                        // 1 entries and the last batch holds the rest. The array
                                        // index is the row index plus an offset from the pool.
                                        for (int index = 0; index < groupTables[i].GroupTableValues.Rows.Count; index++)
                                        {
                                            signalEntries.Add(new SignalReference(groupTables[i].DisplayName, groupTables[i].ParentId, index + ConstantPool.ReadInt32(24167)));

                                            if (signalEntries.Count > ConstantPool.ReadInt32(24171) || index == groupTables[i].GroupTableValues.Rows.Count - 1)
                                            {
                                                // A successful batch read appends its results in row
                                                // order.
                                                if (_drive.DriveCommunication.ProcessDataByType(signalEntries, ref valuesFromCycle))
                                                {
                                                    values.AddRange(valuesFromCycle);
                                                }
                                                else
                                                {
                                                    // When a batch read fails, each entry is read again
                                                    // on its own, starting at the batch's first array
                                                    // index. Entries that still fail add the text null,
                                                    // so values keeps one item per row.
                                                    int entryCount = signalEntries.Count;
                                                    int startIndex = signalEntries[0].ArrayIndex;
                                                    for (int count = 0; count < entryCount; count++)
                                                    {
                                                        valuesFromCycle.Clear();
                                                        signalEntries.Clear();

                                                        signalEntries.Add(new SignalReference(groupTables[i].DisplayName, groupTables[i].ParentId, startIndex + count));

                                                        if (_drive.DriveCommunication.ProcessDataByType(signalEntries, ref valuesFromCycle))
                                                        {
                                                            values.AddRange(valuesFromCycle);
                                                        }
                                                        else
                                                        {
                                                            values.Add("null");
                                                        }
                                                    }
                                                }
                                                signalEntries.Clear();
                                            }
                                        }

                                        // Cleared for every table, so each XML entry holds only
                                        // its own table's rows.
                                        dataTableValues.Clear();

                                        // Store the data table and all its values as XML
                                        if (values.Count > 0)
                                        {
                                            // The table is written only when there is exactly one
                                            // value per row. If the counts differ, values cannot
                                            // be matched to rows and the table is left out.
                                            if (values.Count == groupTables[i].GroupTableValues.Rows.Count)
                                            {
                                                for (int index = 0; index < groupTables[i].GroupTableValues.Rows.Count; ++index)
                                                {
                                                    DataTableValue dataTableValue = new DataTableValue();

                                                    // Type, Address and Textname come from the table
                                                    // row, and the value comes from the same position in
                                                    // values.
                                                    dataTableValue.Type = groupTables[i].GroupTableValues.Rows[index]["Type"].ToString();
                                                    dataTableValue.Address = groupTables[i].GroupTableValues.Rows[index]["Address"].ToString();
                                                    dataTableValue.VarName = groupTables[i].GroupTableValues.Rows[index]["Textname"].ToString();
                                                    dataTableValue.Value = values[index];

                                                    dataTableValues.Add(dataTableValue);
                                                }
                                                // The writer is flushed and closed before ToArray,
                                                // so all serialized text is in the stream. ToArray
                                                // still returns the bytes of a closed MemoryStream.
                                                MemoryStream memoryStream = new MemoryStream();
                                                StreamWriter writer = new StreamWriter(memoryStream);
                                                XmlSerializer serializer = new XmlSerializer(typeof(List<DataTableValue>));

                                                serializer.Serialize(writer, dataTableValues);
                                                writer.Flush();
                                                writer.Close();
                                                // The entry name joins display name, _TABLE, parent
                                                // id and _MODULE. For example, display name Motor
                                                // and parent id 5 give Motor_TABLE5_MODULE.
                                                file.AddXMLDataTable(groupTables[i].DisplayName + "_TABLE" + groupTables[i].ParentId + "_MODULE", memoryStream.ToArray());
                                            }
                                        }
                                    }
                                }
                            }
                            #endregion Determine all data table values
                        }
                        else if (_drive.DriveCommunication.MicroCom != null)
                        {
                            foreach (MicroCommunicationHandler handler in _drive.DriveCommunication.MicroCommunicationHandlers)
                            {
                                if (handler.RenlatorCommunication != null)
                                {
                                    RENLATOR checkedRENLATOR = handler.RenlatorCommunication.RENLATORFile;
                                    if (checkedRENLATOR != null)
                                    {
                                        if (!vcgs.ContainsKey(checkedRENLATOR.FilePath))
                                        {
                                            vcgs.Add(checkedRENLATOR.FilePath, checkedRENLATOR);
                                        }
                                    }
                                }
                            }
                        }

                        // RENLATOR files are copied into an array in whatever order the dictionary
                        // returns them.
                        RENLATOR[] tmpRENLATORList = new RENLATOR[vcgs.Count];
                        vcgs.Values.CopyTo(tmpRENLATORList, 0);
                        // The file gets each distinct RENLATOR file found, one per path.
                        file.VCGs = tmpRENLATORList;
                    }

                    this.UpdateServiceInfoStatus(ItemState.Completed);
                }
                catch (Exception ex)
                {
                    this.ParameterServiceInfo.Status = ItemState.Error;
                    ErrorLog.Log(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(77810)) + TextHelper.FormatMessage(ex.Message), LogEntry.LogSeverity.Error));
                }
            }
            #endregion

            #region ReadAndStoreDataLogger
            // ReadAndStoreDataLogger section: saves every logger session as its own zip entry in
            // the snapshot.
            if (DCTProfileLogger)
            {
                ElapsedTimer.Start();

                try
                {
                    this.UpdateServiceInfo(ServiceKind.ReadAndStoreDataLogger);
                    this.UpdateServiceInfoStatus(ItemState.InProgress);

                    if (_drive != null)
                    {
                        if (_drive.IsOnline)
                        {
                            if (_drive.Mode == DriveModeEnum.OnLine)
                            {
                                DataLoggerService dataLogger = _drive.GetDataLogger();
                                Result<List<string>> loggerNames = dataLogger.GetLoggerNames();
                                // Incremented only when a session archive is saved. Stored logger
                                // files therefore get consecutive indexes from 0, even when some
                                // loggers are skipped.
                                uint fileIndex = 0;
                                foreach (string loggerName in loggerNames.ReturnValue)
                                {
                                    Result<ArchiveSession> session = dataLogger.OpenSession(loggerName);
                                    if (session.OperationSuccessful)
                                    {
                                        // When a session has a trigger and the drive reports that
                                        // trigger's signal in the state given by the pool
                                        // constant, the trigger is reset before the session is
                                        // written.
                                        if (session.ReturnValue.Settings.Trigger != null)
                                        {
                                            if (_drive.DriveCommunication.GetSignalState((SignalInfo)session.ReturnValue.Settings.Trigger) == ConstantPool.ReadInt32(24263))
                                            {
                                                session.ReturnValue.Settings.ResetTrigger();
                                            }
                                        }
                                    }
                                    if (!session.OperationSuccessful)
                                    {
                                        continue;
                                    }
                                    // Each logger gets a fresh archive, passed by ref so that
                                    // WriteToArchive may replace it. SaveArchive then turns it
                                    // into bytes, and a logger whose archive cannot be saved is
                                    // left out.
                                    IArchive loggerArchive = new ZipArchive(_systemLogger);
                                    // A logger whose OpenSession reports that it failed is
                                    // skipped and not written to the archive.
                                    session.ReturnValue.WriteToArchive(ref loggerArchive);
                                    MemoryStream loggerStream;
                                    if (zipArchiveProvider.SaveArchive(loggerArchive, out loggerStream))
                                    {
                                        file.SetDataloggerFile(fileIndex++, loggerStream.ToArray());
                                    }
                                }
                                // Loggers are released only after all sessions have been read, and
                                // only when the caller asked for it.
                                if (_stopDataLogger)
                                {
                                    LogLevel releaseResult = dataLogger.ReleaseLoggers();
                                }
                            }
                        }
                    }

                    this.UpdateServiceInfoStatus(ItemState.Completed);
                }
                catch (Exception ex)
                {
                    this.ParameterServiceInfo.Status = ItemState.Error;
                    ErrorLog.Log(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(77835)) + TextHelper.FormatMessage(ex.Message), LogEntry.LogSeverity.Error));
                }
                // Placed after the try block, so the elapsed time is logged whether or not reading
                // succeeded.
                ErrorLog.Log(new LogEntry(string.Format(StringPool.ReadString(77862), ElapsedTimer.GetElapsed()), _drive.DriveName, LogEntry.LogSeverity.Information));
            }
            #endregion

            #region ReadAndStoreFaultHistory
            // ReadAndStoreFaultHistory section. It refreshes the fault state when the drive is
            // online and stores the fault group. For MICRO models it also adds the raw fault
            // history and a CSV made from it.
            if (DCTProfileFault)
            {
                try
                {
                    this.UpdateServiceInfo(ServiceKind.ReadAndStoreFaultHistory);
                    this.UpdateServiceInfoStatus(ItemState.InProgress);

                    bool faultStateRead = false;

                    if (_drive != null)
                    {
                        if (_drive.IsOnline)
                        {
                            if (_drive.Mode == DriveModeEnum.OnLine)
                            {
                                _drive.DetermineDriveState(Drive.DriveState.Fault, ref faultStateRead);
                            }
                        }
                    }

                    if (_drive != null && _drive.FaultGroup != null)
                    {
                        ArchiveJob memoryWriter = new ArchiveJob(ArchiveJob.WriterMode.Fault, _drive.CommunicationSettings.SelectedDeviceInfo, ArchiveJob.WriterTarget.None, windowTitle);
                        memoryWriter.AddGroupToProfile(_drive.FaultGroup, _drive.ConvPairTableStorage, _drive.SDTFormatManager, _drive.Comments);

                        file.FaultFile = new ArchiveEntry(null, memoryWriter.CreateProfile(), _systemLogger);
                    }

                    // The inner try keeps a failed history read from marking the row as Error. The
                    // failure only goes to the system log, and the fault group entry above stays
                    // in the file.
                    if (_drive.CommunicationSettings.SelectedDeviceInfo.Model == Model.MICRO)
                    {
                        try
                        {
                            _systemLogger.Debug("Determining fault history");
                            byte[] binaryFile = _drive.DriveCommunication.ReadFaultHistory("B");
                            file.FaultHistoryBinary = binaryFile;

                            _systemLogger.Debug("Determining fault csv");
                            // The CSV is parsed from the same bytes that were stored, so both
                            // entries describe the same read.
                            FaultBinaryFile processor = new FaultBinaryFile(binaryFile);
                            string csv = processor.GetAsCSV();
                            file.FaultHistoryCSV = Encoding.UTF8.GetBytes(csv);
                            _systemLogger.Debug("Determined fault history - csv file created");
                        }
                        catch (Exception ex)
                        {
                            _systemLogger.Error(StringPool.ReadString(78233), ex);
                        }
                    }

                    this.UpdateServiceInfoStatus(ItemState.Completed);
                }
                catch (Exception ex)
                {
                    this.ParameterServiceInfo.Status = ItemState.Error;
                    ErrorLog.Log(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(78306)) + TextHelper.FormatMessage(ex.Message), LogEntry.LogSeverity.Error));
                }
            }
            #endregion

            #region StoreDriveInfo
            // StoreDriveInfo section. It stores drive information and scope settings text, power
            // component data for NANO drives whose segment label matches the pool value, cycle
            // counters for MICRO models, statistics counters and the debug log archive.
            if (DCTProfileDriveInfo == true)
            {
                try
                {
                    this.UpdateServiceInfo(ServiceKind.SaveDriveInformation);
                    this.UpdateServiceInfoStatus(ItemState.InProgress);

                    // _drive is used without a null check here, because DCTProfileDriveInfo is
                    // only set when a drive was given.
                    file.DriveInfo = _drive.DriveInformation;
                    file.DriveInfoTxt = Encoding.UTF8.GetBytes(_drive.CommunicationSettings.ScopeSettingsData.GetAsString());

                    /* Power component information */
                    if (_drive.CommunicationSettings.SelectedDeviceInfo.Model == Model.NANO)
                    {
                        if (_drive.CommunicationSettings.SelectedDeviceInfo.SegmentLabel == ConstantPool.ReadInt32(24343))
                        {
                            file.PowerComponentInfo = _drive.DriveCommunication.ReadPowerComponentInfo();
                        }
                    }

                    /* Cycle counters */
                    if (_drive.CommunicationSettings.SelectedDeviceInfo.Model == Model.MICRO)
                    {
                        string cylceCountersTxt = "";
                        List<string> values = new List<string>();
                        List<SignalReference> cycleCounterSearchExpressions = new List<SignalReference>();
                        // Six signal references from the constant pool. ReadCycleCounters fills
                        // values in the same order, and each value is written on its own line
                        // after a label from the pool.
                        cycleCounterSearchExpressions.Add(new SignalReference(ConstantPool.ReadInt32(24351), ConstantPool.ReadInt32(24355), ConstantPool.ReadInt32(24359)));
                        cycleCounterSearchExpressions.Add(new SignalReference(ConstantPool.ReadInt32(24363), ConstantPool.ReadInt32(24367), ConstantPool.ReadInt32(24371)));
                        cycleCounterSearchExpressions.Add(new SignalReference(ConstantPool.ReadInt32(24375), ConstantPool.ReadInt32(24379), ConstantPool.ReadInt32(24383)));
                        cycleCounterSearchExpressions.Add(new SignalReference(ConstantPool.ReadInt32(24387), ConstantPool.ReadInt32(24391), ConstantPool.ReadInt32(24395)));
                        cycleCounterSearchExpressions.Add(new SignalReference(ConstantPool.ReadInt32(24399), ConstantPool.ReadInt32(24403), ConstantPool.ReadInt32(24407)));
                        cycleCounterSearchExpressions.Add(new SignalReference(ConstantPool.ReadInt32(24411), ConstantPool.ReadInt32(24415), ConstantPool.ReadInt32(24419)));

                        // The text entry is written only when the read succeeds; otherwise the
                        // file has no cycle counter entry.
                        if (_drive.DriveCommunication.ReadCycleCounters(cycleCounterSearchExpressions, ref values))
                        {
                            cylceCountersTxt += StringPool.ReadString(78331) + values[0] + Environment.NewLine;
                            cylceCountersTxt += StringPool.ReadString(78424) + values[1] + Environment.NewLine;
                            cylceCountersTxt += StringPool.ReadString(78517) + values[2] + Environment.NewLine;
                            cylceCountersTxt += StringPool.ReadString(78610) + values[3] + Environment.NewLine;
                            cylceCountersTxt += StringPool.ReadString(78703) + values[4] + Environment.NewLine;
                            cylceCountersTxt += StringPool.ReadString(78796) + values[5] + Environment.NewLine;

                            file.CycleCountersTxt = Encoding.UTF8.GetBytes(cylceCountersTxt);
                        }
                    }

                    // Null means there was no counter table or nothing was written, and the entry
                    // is then left out.
                    string outputString = CreateStatisticsCountersTable();
                    if (outputString != null)
                        file.StatisticCounters = Encoding.UTF8.GetBytes(outputString);

                    /* Logger data */
                    IArchive archive = CreateDebugLogArchive();
                    // A null archive means collecting debug logs failed or produced nothing.
                    // CreateDebugLogArchive logs this, and the section still completes.
                    if (archive != null)
                    {
                        MemoryStream stream;
                        // The archive is packed as CurrentLog.zip and stored as bytes in the
                        // snapshot.
                        if (zipArchiveProvider.SaveArchive(archive, "CurrentLog.zip", out stream))
                        {
                            file.DebugLogArchive = stream.ToArray();
                        }
                        else
                        {
                            _systemLogger.Error("Could not create log archive.");
                        }
                    }

                    this.UpdateServiceInfoStatus(ItemState.Completed);
                }
                catch (Exception ex)
                {
                    this.ParameterServiceInfo.Status = ItemState.Error;
                    ErrorLog.Log(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(78973)) + TextHelper.FormatMessage(ex.Message), LogEntry.LogSeverity.Error));
                }
            }
            #endregion //StoreDriveInfo

            #region ReadAndStoreGeneralInformation
            // ReadAndStoreGeneralInformation section. It writes a short text with the file name,
            // creation time, operating system and application version, communication interface and
            // drive type.
            if (DCTProfileGeneralInfo)
            {
                try
                {
                    this.UpdateServiceInfo(ServiceKind.ReadAndStoreGeneralInformation);
                    this.UpdateServiceInfoStatus(ItemState.InProgress);

                    StringBuilder txt = new StringBuilder();
                    txt.AppendLine(AppSettings.MessageCatalog.Translate("DriveCom_GeneralInformationOfDrive") + " " + _Filename);
                    // Local time as year-month-day with 24-hour hours, minutes and seconds.
                    txt.AppendLine(AppSettings.MessageCatalog.Translate("DriveCom_DriveSnapshotCreationTime") + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                    // Operating System
                    txt.AppendLine(AppSettings.MessageCatalog.Translate("DriveCom_OperatingSystem") + " " + System.Environment.OSVersion.VersionString + StringPool.ReadString(79072) + AppInfo.Current.VersionText);

                    // Connected drive address
                    txt.AppendLine(AppSettings.MessageCatalog.Translate("DriveCom_ComInterface") + " " + GetCommunicationInformation());

                    // Drive type
                    txt.AppendLine(AppSettings.MessageCatalog.Translate("DriveCom_DriveType") + " " + (string)System.Windows.Application.Current.Resources["TopoFlatBitmapFile"]);

                    // ASCII, as in ConnectDrive, so non-ASCII characters in paths or translations
                    // become question marks.
                    byte[] infoTxt = Encoding.ASCII.GetBytes(txt.ToString());
                    file.GeneralInfoTxt = infoTxt;

                    this.UpdateServiceInfoStatus(ItemState.Completed);
                }
                catch (Exception ex)
                {
                    this.ParameterServiceInfo.Status = ItemState.Error;
                    ErrorLog.Log(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(79163)) + TextHelper.FormatMessage(ex.Message), LogEntry.LogSeverity.Error));
                }
            }
            #endregion //ReadAndStoreGeneralInformation

            #region EventReportTxt
            // EventReportTxt section. The event report is built from the error log with three
            // options from the constant pool, each nonzero value meaning true. It is written to a
            // file in the temp folder named by the current row's FileName.
            if (DCTProfileEventReport)
            {
                try
                {
                    this.UpdateServiceInfo(ServiceKind.GenerateEventReportFile);
                    this.UpdateServiceInfoStatus(ItemState.InProgress);

                    // ParameterServiceInfo is the GenerateEventReportFile row here, because
                    // UpdateServiceInfo has just selected it.
                    file.EventReportTxt = ErrorLog.CreateEventReport(ConstantPool.ReadInt32(24511) != 0, ConstantPool.ReadInt32(24515) != 0, ConstantPool.ReadInt32(24519) != 0, Path.Combine(_tempDirectoryName, ParameterServiceInfo.FileName), _driveName);

                    this.UpdateServiceInfoStatus(ItemState.Completed);
                }
                catch (Exception ex)
                {
                    this.ParameterServiceInfo.Status = ItemState.Error;
                    ErrorLog.Log(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(79188)) + TextHelper.FormatMessage(ex.Message), LogEntry.LogSeverity.Error));
                }
            }
            #endregion //EventReportTxt

            #region ApplicationFile
            // ApplicationFile section. It restores and archives backups, then adds each file of
            // the attachment folder as an entry under its file name.
            if (DCTProfileAttachments == true)
            {
                try
                {
                    this.UpdateServiceInfo(ServiceKind.CopyApplicationFile);
                    this.UpdateServiceInfoStatus(ItemState.InProgress);

                    BackupService.RestoreBackup();
                    BackupService.ArchiveSourceFile();
                    List<FileInfo> attachments = AttachmentFolder.Files;
                    foreach (FileInfo attachment in attachments)
                    {
                        bool added = file.AddEntry(attachment.Name, FileContentReader.ReadAllBytes(attachment.FullName));
                    }

                    this.UpdateServiceInfoStatus(ItemState.Completed);
                }
                catch (Exception ex)
                {
                    this.ParameterServiceInfo.Status = ItemState.Error;
                    ErrorLog.Log(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(79213)) + TextHelper.FormatMessage(ex.Message), LogEntry.LogSeverity.Error));
                }
            }
            #endregion //ApplicationFile

            // The SaveDebugLogFile row covers asking for the target path. RequestSaveFilePath runs
            // on the UI thread through Invoke, which blocks the worker until it returns, so
            // _dsdPath can be read right after.
            try
            {
                this.UpdateServiceInfo(ServiceKind.SaveDebugLogFile);
                this.UpdateServiceInfoStatus(ItemState.InProgress);

                if (this.Dispatcher.CheckAccess())
                {
                    RequestSaveFilePath();
                }
                else
                {
                    object statusBarResult = this.Dispatcher.Invoke(DispatcherPriority.Send, new InvokeHandler(RequestSaveFilePath));
                }

                // An empty path means there is no target: saving and the final message are
                // skipped, but this row still completes.
                if (_dsdPath.Equals(string.Empty))
                {
                    saveFile = false;
                    this.UpdateServiceInfoStatus(ItemState.Completed);
                }
                else
                {
                    this.UpdateServiceInfoStatus(ItemState.Completed);
                }
            }
            catch (Exception ex)
            {
                this.ParameterServiceInfo.Status = ItemState.Error;
                ErrorLog.Log(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(79240)) + TextHelper.FormatMessage(ex.Message), LogEntry.LogSeverity.Error));
            }

            #region Save DriveInfofiles
            // Save section, shown under the ProtectTheProfileVersion5 row. It writes the file to
            // _dsdPath and records the path in SavedDsdFilePath. Selecting the row first means the
            // catch block marks this row, and without a path the row goes back to NotStarted.
            try
            {
                this.UpdateServiceInfo(ServiceKind.ProtectTheProfileVersion5);

                if (saveFile)
                {
                    if (_dsdPath.Equals(string.Empty))
                    {
                        throw new Exception("No file selected.");
                    }

                    this.UpdateServiceInfoStatus(ItemState.InProgress);

                    // A false result from SaveFile is turned into an exception, so the catch block
                    // marks the row and logs it like any other failure.
                    if (!dctFileProvider.SaveFile(_dsdPath, file))
                    {
                        throw new Exception("Error during snapshot creation.");
                    }

                    this.UpdateServiceInfoStatus(ItemState.Completed);
                    this.SavedDsdFilePath = _dsdPath;
                }
                else
                {
                    this.UpdateServiceInfoStatus(ItemState.NotStarted);
                }
            }
            catch (Exception ex)
            {
                this.ParameterServiceInfo.Status = ItemState.Error;
                ErrorLog.Log(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(79389)) + TextHelper.FormatMessage(ex.Message), LogEntry.LogSeverity.Error));
            }

            // The SaveDSDFileProtected row does no work of its own; it is marked in progress and
            // then complete.
            this.UpdateServiceInfo(ServiceKind.SaveDSDFileProtected);
            this.UpdateServiceInfoStatus(ItemState.InProgress);
            this.UpdateServiceInfoStatus(ItemState.Completed);

            if (this.Dispatcher.CheckAccess())
            {
                SetGrayRectangleVisibility(false);
            }
            else
            {
                DispatcherOperation result = this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ProgressVisibleHandler(SetGrayRectangleVisibility), false);
            }

            // Only a saved file gets a verdict, and any row in Error makes the run count as
            // failed. SetDialogResult runs on the UI thread through Invoke, so the worker waits
            // until the message box is dismissed or the window closes.
            if (saveFile)
            {
                foreach (ServiceInfo serviceInfo in ListView_ServiceInfo_Source.Services)
                {
                    if (serviceInfo.Status == ItemState.Error)
                    {
                        _creationSucceeded = false;
                        break;
                    }
                }

                if (this.Dispatcher.CheckAccess())
                {
                    SetDialogResult();
                }
                else
                {
                    object dialogResult = this.Dispatcher.Invoke(DispatcherPriority.Send, new CloseHandler(SetDialogResult));
                }
            }

            #endregion
        }

        /// <summary>
        /// Builds a semicolon-separated text of the drive's statistics counters, fetching all
        /// counter, name and unit tables with one shared GUID. For each counter in use it writes a
        /// bin header row, then a row with the counter name and one value per bin. An exception is
        /// logged and ends the loop, and the text written so far is still returned. Null comes back
        /// when the first table is missing or nothing was written.
        /// </summary>
        private string CreateStatisticsCountersTable()
        {
            StringBuilder stringBuilder = new StringBuilder();
            try
            {
                Guid tableGuid = Guid.NewGuid();

                DataTable dtblCounter = _drive.DriveCommunication.RuntimeInformation.GetCounterTable(ConstantPool.ReadInt32(24647), ConstantPool.ReadInt32(24651), ConstantPool.ReadInt32(24655) != 0, tableGuid);
                if (dtblCounter == null)
                {
                    return null;
                }

                stringBuilder.AppendLine(StatisticCounterStringHelp);
                stringBuilder.AppendLine();

                foreach (DataRow rowCounter in dtblCounter.Rows)
                {
                    // Rows whose inUse column is 0 are skipped.
                    if (Convert.ToInt32(rowCounter[StatisticCounterStringInUse]) != 0)
                    {
                        stringBuilder.Append(StringPool.ReadString(79647));
                        // Name and unit come from other counter tables chosen by ids in the row.
                        // The row's index into those tables is 1-based, hence the minus one.
                        DataTable tblName = _drive.DriveCommunication.RuntimeInformation.GetCounterTable(Convert.ToInt32(rowCounter[StringPool.ReadString(79664)]), Convert.ToInt32(rowCounter[StringPool.ReadString(79687)]), ConstantPool.ReadInt32(24659) != 0, tableGuid);
                        string name = tblName.Rows[Convert.ToInt32(rowCounter[StringPool.ReadString(2409)]) - 1][ConstantPool.ReadInt32(24667)].ToString();
                        DataTable tblUnit = _drive.DriveCommunication.RuntimeInformation.GetCounterTable(Convert.ToInt32(rowCounter[StringPool.ReadString(79708)]), Convert.ToInt32(rowCounter[StringPool.ReadString(79731)]), ConstantPool.ReadInt32(24671) != 0, tableGuid);
                        string unit = tblUnit.Rows[Convert.ToInt32(rowCounter[StringPool.ReadString(8519)]) - 1][ConstantPool.ReadInt32(24679)].ToString();
                        int cols = Convert.ToInt32(rowCounter[StatisticCounterStringCols]);
                        int minX = Convert.ToInt32(rowCounter[StatisticCounterStringMinX]);
                        int maxX = Convert.ToInt32(rowCounter[StatisticCounterStringMaxX]);

                        // Bin edges use integer division of the range by the column count. For
                        // MinX 0, MaxX 100 and Cols 4 the width is 25: bins start at 0, 25, 50 and
                        // 75, and each of the first three ends at its start plus 24 with the unit.
                        // With MinX 0, MaxX 10 and Cols 3 the width truncates to 3, so the last
                        // bin starts at 6. A Cols of 0 writes no bins and no values.
                        for (int i = 1; i <= cols; i++)
                        {
                            int tempVal = ((maxX - minX) / cols) * i + minX - 1;
                            int tempVal2 = ((maxX - minX) / cols) * (i - 1) + minX;

                            string toWrite;
                            string unitToWrite;
                            // The last bin shows only its start, the unit and a closing string
                            // from the pool; the others show start, a separator from the pool, end
                            // and unit.
                            if (i == cols)
                            {
                                toWrite = tempVal2 + unit;
                                unitToWrite = StringPool.ReadString(79779);
                            }
                            else
                            {
                                toWrite = tempVal2.ToString();
                                unitToWrite = StringPool.ReadString(58489) + tempVal + unit;
                            }
                            stringBuilder.Append(toWrite + unitToWrite + StatisticCounterStringCommma);
                        }

                        stringBuilder.Append(Environment.NewLine);
                        stringBuilder.Append(name + StatisticCounterStringCommma);
                        for (int i = 1; i <= cols; i++)
                        {
                            // Values come from columns Data1 through DataN in bin order.
                            stringBuilder.Append(Convert.ToInt32(rowCounter[StatisticCounterStringData + i]) + StatisticCounterStringCommma);
                        }
                        stringBuilder.AppendLine();
                    }
                }
            }
            catch (Exception ex)
            {
                _systemLogger.Error(StringPool.ReadString(79793), ex);
            }
            // Checks the length rather than whether an exception occurred, so a failure after the
            // help line still returns the partial text.
            if (stringBuilder.Length == 0)
                return null;
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Creates the archive holding the debug logs
        /// </summary>
        /// <returns>The archive, or null if it could not be created</returns>
        private IArchive CreateDebugLogArchive()
        {
            try
            {
                IArchive archive = new ZipArchive(_systemLogger);

                // DebugLogCollector fills the archive through the ref parameter. A false result is
                // logged at debug level and null is returned, as it is after an exception.
                DebugLogCollector logProvider = new DebugLogCollector(_drive, _systemLogger);

                if (logProvider.ProvideDebugLogArchive(ref archive))
                {
                    return archive;
                }
                else
                {
                    _systemLogger.Debug(StringPool.ReadString(79862));
                }

            }
            catch (Exception ex)
            {
                _systemLogger.Error(StringPool.ReadString(79913), ex);
            }

            return null;
        }

        #endregion //Profile creation methods

        #endregion //private methods

        /// <summary>
        /// Resizes the columns and starts the snapshot on a worker thread, so the window stays
        /// responsive. The main window title is read here on the UI thread, because the worker may
        /// not touch WPF objects, and is handed to CreateSnapshot. The apartment state is set
        /// before Start, since SetApartmentState only takes effect on a thread that has not
        /// started.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ResizeListViewColumns();

            MainWindow3 w = System.Windows.Application.Current.MainWindow as MainWindow3;
            string wTitle = w.Title;
            ValueFetcherThread = new Thread(delegate()
            {
                CreateSnapshot(wTitle);
            });
            ValueFetcherThread.SetApartmentState(ApartmentState.STA);
            ValueFetcherThread.Start();
        }

        /// <summary>
        /// Closing the window, by the cancel button or at the end of a run, aborts the worker
        /// thread if one was started, which stops a snapshot in progress.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            lock (this)
            {
                if (ValueFetcherThread != null)
                {
                    ValueFetcherThread.Abort();
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Keeps a dragged column from becoming narrower than COLUMN_MIN_WIDTH. Drags whose thumb
        /// does not belong to a column header are ignored.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Thumb thumb = e.OriginalSource as Thumb;
            GridViewColumnHeader header = thumb.TemplatedParent as GridViewColumnHeader;
            if (header == null)
            {
                return;
            }

            if (header.Column.ActualWidth < COLUMN_MIN_WIDTH)
            {
                header.Column.Width = COLUMN_MIN_WIDTH;
            }
        }

        #region eventhandling

        /// <summary>
        /// Handler for the drive's FaultGroupChanged event, which it accepts on any thread. It
        /// shows the group name in the current step's status line through the UI thread.
        /// </summary>
        private void CommandMenuTemplateChanged(GalbeVan.ItemGroup itemGroup)
        {
            if (this.Dispatcher.CheckAccess())
            {
                UpdateServiceInfoResultText(itemGroup.GroupName);
            }
            else
            {
                DispatcherOperation statusBarResult = this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new StatusTextHandler(UpdateServiceInfoResultText), itemGroup.GroupName);
            }
        }
        #endregion

        #region email, open folder button
        /// <summary>
        /// Opens a new mail with the saved file attached, but only when that file exists. The
        /// recipient is left empty, and the subject carries the product name, version and file
        /// name. Errors go to the error log instead of reaching the user.
        /// </summary>
        private void EmailButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists(_dsdPath))
                {
                    string recipient = "";
                    string subject = AppSettings.GetProductName() + " " + AppSettings.GetProductVersion() + StringPool.ReadString(79964) + Path.GetFileName(_dsdPath);
                    EmailHandler.CreateMailWithAttachment(recipient, subject, StringPool.ReadString(79997), _dsdPath);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Log(new LogEntry(ex.Message, LogEntry.LogSeverity.Error));
            }
        }

        /// <summary>
        /// Starts Explorer with /select, so the folder opens with the saved file highlighted; the
        /// quotes keep paths with spaces intact. Nothing happens when no file exists at _dsdPath.
        /// </summary>
        private void OpenFolderButton_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(_dsdPath))
            {
                string arguments = "/select, \"" + _dsdPath + "\"";
                Process shell = Process.Start("explorer", arguments);
            }
        }
        #endregion email, open folder button

        /// <summary>
        /// Delegate types matching the methods sent through the Dispatcher, since BeginInvoke and
        /// Invoke take a Delegate.
        /// </summary>
        private delegate void StatusTextHandler(string message);
        private delegate void StatusRefreshHandler();
        private delegate void InvokeHandler();
        private delegate void ProgressVisibleHandler(bool enabled);
        private delegate void VoidHandler();
        private delegate void CloseHandler();
        private delegate void RefreshHandler();
    }
}
