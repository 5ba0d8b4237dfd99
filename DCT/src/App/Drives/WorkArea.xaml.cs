/*
 * Shows a drive's parameter items in a tree and a list, and exposes commands for uploading,
 * downloading, filtering, going online or offline and syncing time. The constructor reads settings
 * and pool constants, builds the XAML tree, hooks drive and DriveCommands events, starts a thread
 * running RunStateMachine, loads either the drive's root group or a template stream, and starts
 * the communication timeout timer. Each command is created on its first get and cached, pairing a
 * Run or Apply method with its matching Can predicate through RelayCommand. Printing is offered
 * only while the list holds at least one item.
 */
namespace App.Drives
{
    using System; using System.Linq;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Printing;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls; using ListView = System.Windows.Controls.ListView;
    using System.Windows.Controls.Primitives;
    using UserControl = System.Windows.Controls.UserControl;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Threading;
    using GalbeVan;
    using RendaNia;
    using RendaNia.Comparers;
    using Microsoft.Win32;
    using Utils.Core.IO.Monitoring;
    using VFC.CommInterfaces;
    using VFC.CommUtils;

    public partial class MainWindow4 : LiveUserControlBase, IStreamHolder
    {
        /// <summary>
        /// Subscriptions go straight to the private valuesLoaded delegate, so adding the same
        /// handler twice makes it run twice, and each remove takes off one copy.
        /// </summary>
        public event DriveEventHandler ValuesLoadedToDrive
        {
            add { valuesLoaded += value; }
            remove { valuesLoaded -= value; }
        }

        #region commands

        public ICommand UploadTreeCommand
        {
            // The ?? assignment builds the RelayCommand on the first get and returns that same
            // instance afterwards, so every binding shares one command object; the properties
            // below follow the same pattern.
            get { return _uploadTreeCommand ??  (_uploadTreeCommand = new RelayCommand(RunPrimaryAction, CanRunPrimaryAction))
                ; }
        }

        public ICommand ReloadSelectedGroupCommand
        {
            get { return _reloadSelectedGroupCommand ?? (_reloadSelectedGroupCommand = new RelayCommand(RunSecondaryAction, CanRunSecondaryAction)); }
        }

        public ICommand DownloadAllCommand
        {
            get { return _downloadAllCommand ?? (_downloadAllCommand = new RelayCommand(RunThirdAction, CanRunThirdAction)); }
        }

        public ICommand DownloadSelectedCommand
        {
            get { return _downloadSelectedCommand ?? (_downloadSelectedCommand = new RelayCommand(RunFourthAction, CanRunFourthAction)); }
        }

        public ICommand UploadAllCommand
        {
            get { return _uploadAllCommand ?? (_uploadAllCommand = new RelayCommand(RunFifthAction, CanRunFifthAction)); }
        }

        public ICommand UploadSelectedCommand
        {
            get { return _uploadSelectedCommandCommand ?? (_uploadSelectedCommandCommand = new RelayCommand(RunSixthAction, CanRunSixthAction)); }
        }

        public ICommand UploadValuesCommand
        {
            get { return _uploadValuesCommand ?? (_uploadValuesCommand = new RelayCommand(RunSeventhAction, CanRunSeventhAction)); }
        }

        public ICommand ShowParamValueCommand
        {
            // The three show commands route to ApplyFilterOne, Two and Three and their Can
            // predicates, not to the Run actions used by the transfer commands.
            get { return _showParamValueCommand ?? (_showParamValueCommand = new RelayCommand(ApplyFilterOne, CanApplyFilterOne)); }
        }

        public ICommand ShowParamCommand
        {
            get { return _showParamCommand ?? (_showParamCommand = new RelayCommand(ApplyFilterTwo, CanApplyFilterTwo)); }
        }

        public ICommand ShowValueCommand
        {
            get { return _showValueCommand ?? (_showValueCommand = new RelayCommand(ApplyFilterThree, CanApplyFilterThree)); }
        }

        public ICommand GoOnlineCommand
        {
            get { return _goOnlineCommand ?? (_goOnlineCommand = new RelayCommand(RunEighthAction, CanRunEighthAction)); }
        }

        public ICommand GoOfflineCommand
        {
            get { return _goOfflineCommand ?? (_goOfflineCommand = new RelayCommand(RunNinthAction, CanRunNinthAction)); }
        }

        public ICommand SyncTimeCommand
        {
            get { return _syncTimeCommand ?? (_syncTimeCommand = new RelayCommand(RunTenthAction, CanRunTenthAction)); }
        }
        #endregion commands

        private const int COLUMN_MIN_WIDTH = 20;

        #region private Fields

        /// <summary>
        /// Backing delegate for ValuesLoadedToDrive; it stays null until the first handler is
        /// added.
        /// </summary>
        private DriveEventHandler valuesLoaded;

        private ICommand _uploadTreeCommand;
        private ICommand _reloadSelectedGroupCommand;
        private ICommand _downloadAllCommand;
        private ICommand _downloadSelectedCommand;
        private ICommand _uploadAllCommand;
        private ICommand _uploadSelectedCommandCommand;
        private ICommand _uploadValuesCommand;
        private ICommand _showParamValueCommand;
        private ICommand _showParamCommand;
        private ICommand _showValueCommand;
        private ICommand _goOnlineCommand;
        private ICommand _goOfflineCommand;
        private ICommand _syncTimeCommand;

        private ConfirmDialog settings;

        private DisplayMode displayMode;

        private List<Item> items;

        private LocalizationManager localizer;
        private ChangeHistory changeHistory;
        private FilterState currentSelection;

        /// <summary>
        /// The byte holds values 0 to 255 and the ushort 0 to 65535.
        /// </summary>
        private byte selectionDepth;
        private ushort lastItemCount;

        private string tempDirectory;
        private bool isBusy;

        private DisplayOptions displayOptions;

        private bool autoLoadEnabled;
        private bool isOnline;
        private bool loadWholeTree;
        private bool isUploading;
        private bool isDownloading;
        private bool isPendingReset;

        /// <summary>
        /// Non-generic lists that accept any object type; the constructor creates both empty.
        /// </summary>
        public ArrayList UploadQueue;
        public ArrayList DownloadQueue;

        /// <summary>
        /// Created and started in the constructor; since IsBackground is not set, it is a
        /// foreground thread and keeps the process alive while RunStateMachine runs.
        /// </summary>
        private Thread backgroundThread;

        private ViewMode currentViewMode;
        private ViewMode downloadTask;

        /// <summary>
        /// The constructor fills these by casting Int32 pool values to ushort in an unchecked
        /// context, so a value outside 0 to 65535 wraps, for example 65536 becomes 0.
        /// </summary>
        private ushort timeoutSeconds;
        private ushort retryCount;
        private ushort maxRetries;

        private DispatcherTimer commTimeoutTimer;
        private int commTimeoutTicks;
        private int searchDelay;

        private DispatcherTimer searchTimer;
        private DispatcherTimer parRestoreTimer;

        private bool isDragArmed;
        private bool filterEnabled;

        /// <summary>
        /// Named XAML elements, assigned by InitializeComponent; they are null until it runs.
        /// </summary>
        internal DockPanel MainDockPanel;
        internal ToolBar MainToolBar;
        internal Button ParametersButton;
        internal Button ToolBarButton2;
        internal ToggleButton ShowParametersToggle;
        internal ToggleButton ShowValuesToggle;
        internal ToggleButton FilterToggle;
        internal ToggleButton GroupToggle;
        internal ToggleButton SortToggle;
        internal ToggleButton ExpandToggle;
        internal ToggleButton CollapseToggle;
        internal Button ActionButton1;
        internal Button ActionButton2;
        internal Button ActionButton3;
        internal Button ActionButton4;
        internal Button ActionButton5;
        internal Button ActionButton6;
        internal Button ActionButton7;
        internal Button ActionButton8;
        internal Button ActionButton9;
        internal Button ActionButton10;
        internal Button ActionButton11;
        internal TextBox SearchTextBox;
        internal Button ActionButton12;
        internal Image PreviewImage;
        internal Grid ContentGrid;
        internal TreeView itemTree;
        internal GridSplitter ContentSplitter;
        internal ListView ItemList;
        internal GridView ItemGridView;

        private bool hasUnmatchedConnection;

        #endregion private Fields

        #region public Methods

        /// <summary>
        /// Passes a null stream, so the constructor loads no template and only uses an existing
        /// root group.
        /// </summary>
        public MainWindow4(GalbeVan.Drive drive)
            : this(drive, null)
        {
        }

        /// <summary>
        /// The whole body sits in a try block, so a failure is logged and the control is still
        /// returned, with every step after the failing one left undone.
        /// </summary>
        public MainWindow4(Drive drive, Stream driveTemplateStream)
            : base(drive)
        {

            tempDirectory = Path.GetTempPath(); 
            displayOptions = new DisplayOptions();
            // Read once here; later changes to the application setting do not reach this instance.
            loadWholeTree = AppSettings.AppConfig.ParameterAndValueOptions.LoadWholeParameterTreeStructure;
            UploadQueue = new ArrayList();
            DownloadQueue = new ArrayList();

            timeoutSeconds = (ushort)ConstantPool.ReadInt32(29115);
            retryCount = (ushort)ConstantPool.ReadInt32(29119);
            searchDelay = ConstantPool.ReadInt32(29123);

            // Pointing DataContext at the control itself lets XAML bindings find the command
            // properties above.
            this.DataContext = this;

            try
            {
                // The drive is stored before any event is hooked so the catch block can add the
                // drive name to its log entry. If drive is null, the next line throws a
                // NullReferenceException, this.drive is still null, and the error is logged
                // without a drive name.
                this.drive = drive;
                this.drive.ValuesDownloaded += QueueAddItemGroup;
                this.drive.CommStateChanged += RefreshCurrentSelection;

                localizer = AppSettings.MessageCatalog;

                this.Name = StringPool.ReadString(84846);

                // Every later access to ItemList, itemTree, SearchTextBox and the timers' related
                // controls depends on this call having built the elements.
                InitializeComponent();

                changeHistory = new ChangeHistory();
                // Drop is allowed only when the pool value is non-zero.
                ItemList.AllowDrop = ConstantPool.ReadInt32(29127) != 0;

                // For an empty drive the tree and splitter are hidden and the grid's columns
                // cleared so the list fills the whole area; only in this case does the constructor
                // attach the drop and selection handlers.
                if (drive.DriveProperties.Type == DriveTypes.Empty)
                {
                    itemTree.Visibility = Visibility.Hidden;
                    ContentSplitter.Visibility = Visibility.Hidden;
                    ContentGrid.ColumnDefinitions.Clear();

                    displayMode = DisplayMode.Empty;

                    ItemList.PreviewDrop += listParam_PreviewDrop;
                    ItemList.SelectionChanged += listParam_SelectionChanged;
                }

                Window window = Application.Current.MainWindow;

                BindToolTips();
                Reload();
                LoadIcons();

                AutoResizeColumn.WidthChanged += ApplyColumnWidth;

                // Passing true for handledEventsToo makes Thumb_DragDelta run even for drag deltas
                // that inner controls such as the column header grips have already marked handled.
                ItemList.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(this.Thumb_DragDelta), true);

                ItemList.ContextMenu = new ContextMenu();

                // The thread starts before the root group or template is loaded and before any
                // timer exists.
                backgroundThread = new Thread(new ThreadStart(RunStateMachine));
                backgroundThread.Start();

                // does the user want to open an existing parameter tree?
                if (drive.RootGroup != null)
                {
                    // An existing root group takes precedence over a template stream; if neither
                    // is present, nothing is loaded here.
                    SaveRootGroup();
                }
                else if (driveTemplateStream != null)
                {
                    // no, but there is a template stream:
                    LoadDriveFromStream(driveTemplateStream);
                }

                DriveCommands.DriveSelected += OnDriveSelected;
                DriveCommands.DriveCommitted += OnDriveCommitted;
                DriveCommands.NameColumnWidthRequested += GetNameColumnWidth;
                DriveCommands.NameColumnWidthChanged += SetNameColumnWidth;
                DriveCommands.FocusReset += ResetFocusState;

                // find text box
                SearchTextBox.GotMouseCapture += new MouseEventHandler(textFind_GotMouseCapture);
                SearchTextBox.GotFocus += new RoutedEventHandler(textFind_GotFocus);
                SearchTextBox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(textFind_GotKeyboardFocus);
                SearchTextBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(textFind_LostKeyboardFocus);
                SearchTextBox.TextChanged += new TextChangedEventHandler(textFind_TextChanged);
                ActionButton12.Click += new RoutedEventHandler(btnSearch_Click);

                // A DispatcherTimer raises Tick on the dispatcher of the thread that created it,
                // here every 200 ms; it starts at once.
                commTimeoutTimer = new DispatcherTimer();
                commTimeoutTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                commTimeoutTimer.Tick += m_commTimeoutTimer_Tick;
                commTimeoutTimer.Start();

                // The search and parameter restore timers share the 200 ms interval but are not
                // started in the constructor.
                searchTimer = new DispatcherTimer();
                searchTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                searchTimer.Tick += _searchTimer_Tick;

                parRestoreTimer = new DispatcherTimer();
                parRestoreTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                parRestoreTimer.Tick += _parRestoreTimer_Tick;

                if (this.drive.DriveProperties.Type == DriveTypes.Online)
                {
                    // Runs last among the drive steps, after all three timers exist.
                    ConfirmOnlineSwitch();
                }

                // Forces the toolbar to re-measure after its buttons and icons have been set up.
                MainToolBar.InvalidateMeasure();
            }
            catch (System.Exception exc)
            {
                // This branch tells a failure with a known drive from one where the drive
                // parameter was null.
                if (this.drive != null)
                {
                    ErrorLog.ReportError(new LogEntry(String.Concat(TextHelper.PrefixText(StringPool.ReadString(84889)), TextHelper.FormatMessage(exc.Message)), this.drive.DriveName, LogEntry.LogSeverity.Error));
                }
                else
                {
                    ErrorLog.ReportError(new LogEntry(String.Concat(TextHelper.PrefixText(StringPool.ReadString(84889)), TextHelper.FormatMessage(exc.Message)), LogEntry.LogSeverity.Error));
                }
            }
        }

        private string SearchFilter
        {
            get
            {
                // The placeholder is the localized text shown in an empty search box, so it has to
                // be told apart from real input.
                string placeholder = localizer.LookupText(StringPool.ReadString(23231));
                // Returns the box text only when it is neither the placeholder nor empty; typing
                // the placeholder text exactly also yields an empty filter.
                if (ItemList != null && SearchTextBox.Text != placeholder && SearchTextBox.Text != string.Empty)
                {
                    return SearchTextBox.Text;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// On each 200 ms tick while the timer runs, the hierarchic parameter download check is
        /// called only when ParRestoreOn is set.
        /// </summary>
        private void _parRestoreTimer_Tick(object sender, EventArgs e)
        {
            if (drive.CommunicationSettings.Communication.MondeoVersionInfos.ParRestoreOn != null)
            {
                bool param_sts = drive.DriveCommunication.CheckReadKduParHierarchicDownload(drive.CommunicationSettings.Communication.MondeoVersionInfos.ParRestoreOn, StringPool.ReadString(81029));
            }
        }

        /// <summary>
        /// True, wenn geöffnete Seite bedruckt werden kann
        /// </summary>
        public override bool CanBePrinted
        {
            // A null ListViewItems counts as nothing to print, the same as an empty list.
            get
            {
                if (ListViewItems != null)
                {
                    return ListViewItems.Count > 0;
                }

                return false;
            }
        }

        #endregion public Methods
    }
}
