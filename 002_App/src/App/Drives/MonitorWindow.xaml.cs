using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using GalbeVan;

namespace App.Drives
{
    public partial class MonitorWindow : LiveUserControlBase, IMonitorSignalHost, IDataBindings, IPrintableView
    {
        /// <summary>
        /// Fixed palette of 15 distinct colours for signal traces. Code picking by index must stay
        /// within 0 to 14.
        /// </summary>
        static readonly System.Windows.Media.Color[] m_GoodEnoughColors = new[]{System.Windows.Media.Colors.Red, System.Windows.Media.Colors.Green, System.Windows.Media.Colors.Blue,
                                                                                System.Windows.Media.Colors.Purple, System.Windows.Media.Colors.Brown, System.Windows.Media.Colors.Cyan,
                                                                                System.Windows.Media.Colors.DarkRed, System.Windows.Media.Colors.DarkGreen, System.Windows.Media.Colors.DarkOrange,
                                                                                System.Windows.Media.Colors.DarkBlue, System.Windows.Media.Colors.Lime, System.Windows.Media.Colors.DarkGray,
                                                                                System.Windows.Media.Colors.Teal, System.Windows.Media.Colors.Maroon, System.Windows.Media.Colors.Fuchsia};

        #region Properties

        #region Commands

        ICommand _settingsCommand;
        /// <summary>
        /// Each command is created on first access and then cached. Bindings and callers always
        /// receive the same instance.
        /// </summary>
        public ICommand SettingsCommand
        {
            get
            {
                return _settingsCommand ??
                       (_settingsCommand = new RelayCommand(ExecuteCommand01));
            }
        }

        ICommand _startCommand;
        /// <summary>
        /// Start, pause, stop and clear each have their own can-execute check, so the toolbar
        /// enables them independently.
        /// </summary>
        public ICommand StartCommand
        {
            get
            {
                return _startCommand ??
                       (_startCommand = new RelayCommand(ExecuteCommand02, CanExecuteCommand01));
            }
        }

        ICommand _pauseCommand;
        public ICommand PauseCommand
        {
            get
            {
                return _pauseCommand ??
                       (_pauseCommand = new RelayCommand(ExecuteCommand03, CanExecuteCommand02));
            }
        }

        ICommand _stopCommand;
        public ICommand StopCommand
        {
            get
            {
                return _stopCommand ??
                       (_stopCommand = new RelayCommand(ExecuteCommand04, CanExecuteCommand03));
            }
        }

        ICommand _clearCommand;
        public ICommand ClearCommand
        {
            get
            {
                return _clearCommand ??
                       (_clearCommand = new RelayCommand(ExecuteCommand05, CanExecuteCommand04));
            }
        }

        ICommand _zoomRulerCommand;
        public ICommand ZoomRulerCommand
        {
            get
            {
                return _zoomRulerCommand ??
                       (_zoomRulerCommand = new RelayCommand(ExecuteCommand06));
            }
        }

        ICommand _autoscrollCommand;
        public ICommand AutoscrollCommand
        {
            get
            {
                return _autoscrollCommand ??
                       (_autoscrollCommand = new RelayCommand(ExecuteCommand07, CanExecuteCommand05));
            }
        }

        ICommand _zoomResetCommand;
        public ICommand ZoomResetCommand
        {
            get
            {
                return _zoomResetCommand ??
                       (_zoomResetCommand = new RelayCommand(ExecuteCommand08, CanExecuteCommand06));
            }
        }

        ICommand _rulersToScreenCommand;
        public ICommand RulersToScreenCommand
        {
            get
            {
                return _rulersToScreenCommand ??
                       (_rulersToScreenCommand = new RelayCommand(ExecuteCommand09));
            }
        }

        ICommand _hRulersEnableCommand;
        public ICommand HRulersEnableCommand
        {
            get
            {
                return _hRulersEnableCommand ??
                       (_hRulersEnableCommand = new RelayCommand(ExecuteCommand10, CanExecuteCommand07));
            }
        }

        ICommand _vRulersEnableCommand;
        public ICommand VRulersEnableCommand
        {
            get
            {
                return _vRulersEnableCommand ??
                       (_vRulersEnableCommand = new RelayCommand(ExecuteCommand11, CanExecuteCommand08));
            }
        }

        ICommand _saveSnapshotCommand;
        public ICommand SaveSnapshotCommand
        {
            get
            {
                return _saveSnapshotCommand ??
                       (_saveSnapshotCommand = new RelayCommand(DoNothing, AlwaysAllow));
            }
        }

        ICommand _onlineCommand;
        /// <summary>
        /// Online and offline use separate commands with separate can-execute checks.
        /// </summary>
        public ICommand OnlineCommand
        {
            get
            {
                return _onlineCommand ??
                       (_onlineCommand = new RelayCommand(ExecuteCommand12, CanExecuteCommand09));
            }
        }

        ICommand _offlineCommand;
        public ICommand OfflineCommand
        {
            get
            {
                return _offlineCommand ??
                       (_offlineCommand = new RelayCommand(ExecuteCommand13, CanExecuteCommand10));
            }
        }

        ICommand _LoadAndDeleteCommand;
        public ICommand LoadAndDeleteCommand
        {
            get
            {
                return _LoadAndDeleteCommand ??
                       (_LoadAndDeleteCommand = new RelayCommand(ExecuteCommand14, CanExecuteCommand11));
            }
        }

        ICommand _DLStartCommand;
        /// <summary>
        /// The data logger commands below (start, continuous start, settings, metadata, force
        /// trigger) each carry their own enable condition.
        /// </summary>
        public ICommand DLStartCommand
        {
            get
            {
                return _DLStartCommand ??
                       (_DLStartCommand = new RelayCommand(ExecuteCommand15, CanExecuteCommand12));
            }
        }

        ICommand _DLStartContinuousCommand;
        public ICommand DLStartContinuousCommand
        {
            get
            {
                return _DLStartContinuousCommand ??
                       (_DLStartContinuousCommand = new RelayCommand(ExecuteCommand16, CanExecuteCommand13));
            }
        }

        ICommand _DLSettingsCommand;
        public ICommand DLSettingsCommand
        {
            get
            {
                return _DLSettingsCommand ??
                       (_DLSettingsCommand = new RelayCommand(ExecuteCommand17, CanExecuteCommand14));
            }
        }

        ICommand _DLMetadataCommandCommand;
        public ICommand DLMetadataCommand
        {
            get
            {
                return _DLMetadataCommandCommand ??
                       (_DLMetadataCommandCommand = new RelayCommand(ExecuteCommand18, CanExecuteCommand15));
            }
        }

        ICommand _DLForceTriggerCommand;
        public ICommand DLForceTriggerCommand
        {
            get
            {
                return _DLForceTriggerCommand ??
                       (_DLForceTriggerCommand = new RelayCommand(ExecuteCommand19, CanExecuteCommand16));
            }
        }
        #endregion

        #endregion

        List<String> axisLabels = new List<String>();

        int previousSignalIndex;
        bool isLoaded;

        Drive drive2;
        DataLoggerService dataLogger;
        SignalSettings2 chartData;
        ArchiveSession currentLog;
        DriveStatusValue.StatusInfo connectionState;
        DriveStatusValue.SignalSelection? lastSelection;
        DateTime lastPollTime;
        double pollIntervalSeconds;
        GridLength rulerColumnWidth;

        /// <summary>
        /// Points kept per chart line, keyed by LineRef.
        /// </summary>
        Dictionary<LineRef, List<Point>> signalPointHistory;

        PollingState lassoState;
        bool isLassoActive;

        /// <summary>
        /// Seeded from the tick count, so colour choices differ between runs.
        /// </summary>
        Random colorRandom = new Random(Environment.TickCount);
        int instanceNumber;

        ManualResetEvent pauseEvent;
        Thread acquisitionThread;
        /// <summary>
        /// Flags marked volatile are read and written across the UI and acquisition threads. Each
        /// read sees the latest write.
        /// </summary>
        volatile bool isAcquiring;
        volatile bool isStopRequested;
        string snapshotFolder;
        volatile bool isPaused;
        int samplesCollected;
        bool isDirty;
        MonitorView.CursorTracker logger2 = new MonitorView.CursorTracker();

        bool isRulersVisible;
        bool isSnapshotPending;
        DCT.Monitoring.MonitorSignalGroup monitorSignalGroup;

        #region Layout

        internal ToolBar mainToolBar;
        internal Button ZoomInButton;
        internal CheckBox GridCheckBox;
        internal Button ZoomOutButton;
        internal Button ResetViewButton;
        internal Button ExportButton;
        internal Button PrintButton;
        internal CheckBox AutoScaleCheckBox;
        internal Button SaveButton;
        internal Button LoadButton;
        internal CheckBox RulerCheckBox;
        internal CheckBox HorizontalRulerCheckBox;
        internal CheckBox AutoscrollCheckBox;
        internal Button ClearButton;
        internal Button CopyButton;
        internal Button PauseButton;
        internal Button StartButton;
        internal Button StopButton;
        internal Button ApplyButton;
        internal Button HelpButton;
        internal Button ContextMenuButton;
        internal ToolBar viewerToolBar;
        internal Button PlayButton;
        internal Button RecordButton;
        internal ToggleButton LockToggleButton;
        internal Button ConfigButton;
        internal Button CloseButton;
        internal Grid chartGrid;
        internal ProgressBar progressBar;
        internal TextBlock statusText;
        internal Label valueLabel1;
        internal Label valueLabel2;
        internal Label headerLabel;
        internal Label infoLabel;
        internal Label timeLabel;
        internal Label rateLabel;
        internal StackPanel controlPanel;
        internal ToggleButton HideToggleButton;
        internal Grid ContentGrid;
        internal RowDefinition splitterRow;
        internal Monitor.Monitor Monitor;
        internal GridSplitter SignalGridSplitter;
        internal DockPanel signalDockPanel;
        internal ListView signalListView;
        internal GridViewColumn nameColumn;
        internal GridViewColumn valueColumn;
        internal GridViewColumn unitColumn;
        internal GridViewColumn minColumn;
        internal GridViewColumn maxColumn;
        internal GridViewColumn averageColumn;
        internal GridViewColumn timestampColumn;
        internal GridViewColumn colorColumn;
        internal GridViewColumn visibleColumn;
        internal GridViewColumn stateColumn;
        internal GridViewColumn commentColumn;
        internal GridViewColumn idColumn;
        internal GridViewColumn sourceColumn;

        #endregion

        public MonitorWindow(Drive curDrive, bool _isInViewerMode)
            : base((DriveKey)curDrive)
        {
            // Set before InitializeComponent so bindings created from the markup see the final
            // value on first evaluation.
            LassoEnabled = _isInViewerMode ? true : false;
            // DataContext is this control itself, so command and property bindings in the markup
            // resolve against the members declared here.
            DataContext = this;

            InitializeComponent();

            // Must follow InitializeComponent, because signalListView is only assigned there. The
            // group is keyed by the drive's current machine name from its communication settings.
            MonitorSignalGroup = new DCT.Monitoring.MonitorSignalGroup(drive.CommunicationSettings.CurrentMachineCACName);
            signalListView.ItemsSource = MonitorSignalGroup.MonitorSignals;

            // Post-increment: this view takes the drive's current count as its number (0 for the
            // first), and the drive's counter moves on for the next view.
            instanceNumber = curDrive.DataLoggerCount++;

            // IsInViewerMode is assigned after InitializeComponent. Bindings on it must tolerate a
            // change after load.
            IsInViewerMode = _isInViewerMode;
            drive2 = curDrive;
            signalPointHistory = new Dictionary<LineRef, List<Point>>();

            BuildContextMenus();
            LoadButtonIcons();

            // Chart colours come from the data logger options, while measure points come from the
            // monitor options.
            Monitor.BackgroundColor = AppSettings.AppConfig.DataLoggerOptions.ColorBackGround;
            Monitor.GridLineColor = AppSettings.AppConfig.DataLoggerOptions.ColorGridLines;
            Monitor.SeparatorColor = AppSettings.AppConfig.DataLoggerOptions.ColorSeparators;
            Monitor.EnableMeasurePoints = AppSettings.AppConfig.MonitorOptions.ShowMeasurementPoints;

            // Users who are not regular users also see the diagnostic labels. Regular users keep
            // the visibility from the markup.
            if (!((AppSettings)Application.Current).IsRegularUser)
            {
                infoLabel.Visibility = System.Windows.Visibility.Visible;
                timeLabel.Visibility = System.Windows.Visibility.Visible;
                rateLabel.Visibility = System.Windows.Visibility.Visible;
                headerLabel.Visibility = System.Windows.Visibility.Visible;
                valueLabel2.Visibility = System.Windows.Visibility.Visible;
            }

            // Step 2 keeps every other letter: a, c, e … y, then A, C … Y. That gives 13 lowercase
            // and 13 uppercase labels, 26 in all, in that order.
            for (int c = (int)('a'); c <= (int)('z'); c += 2)
            {
                axisLabels.Add(((Char)c).ToString());
            }
            for (int c = (int)('A'); c <= (int)('Z'); c += 2)
            {
                axisLabels.Add(((Char)c).ToString());
            }
            // Chart events feed back into this view: limit changes update the signal range, and
            // ruler moves refresh the ruler labels.
            Monitor.MinMaxLimitsChanged += new MinMaxLimitsChangedHandler(UpdateSignalRange);
            Monitor.RulerPositionChanged += new RulerPositionChangedHandler(RefreshRulerLabels);
            // Multiple mode lets a click toggle a signal's selection without clearing the others.
            signalListView.SelectionMode = SelectionMode.Multiple;
            // One unit smaller than the inherited font size, relative rather than fixed.
            signalListView.FontSize -= 1;

            // In viewer mode autoscroll keeps the chart's own default. The comparison with true
            // means only an explicit true setting turns it on.
            if (!IsInViewerMode)
                Monitor.EnableAutoscroll = AppSettings.AppConfig.MonitorOptions.DefaultAutoscrolling == true;
            // The chart's buffer limit comes from the configured maximum file size in megabytes,
            // cast to long.
            Monitor.MaxDataBuffer = (long)AppSettings.AppConfig.MonitorOptions.FileMaxSizeMb;
            infoLabel.Content = string.Empty;


            // Viewer mode collapses the viewer toolbar and skips RefreshDataLogger, so no data
            // logger state is read from the drive.
            if (IsInViewerMode)
                viewerToolBar.Visibility = System.Windows.Visibility.Collapsed;
            else
            {
                RefreshDataLogger();
            }

            // Keyboard shortcuts are handled on this control, so they fire only while focus is
            // inside it.
            this.KeyDown += new System.Windows.Input.KeyEventHandler(DataloggerView_KeyDown);
            
            // Gives UI automation clients a fixed name for this control.
            System.Windows.Automation.AutomationProperties.SetName(this, "Data Monitor Interface");

            // Starts signalled only when LassoEnabled is true, which follows viewer mode. Threads
            // waiting on it then pass straight through. Otherwise it starts reset, so waiters
            // block until it is set.
            pauseEvent = new ManualResetEvent(this.LassoEnabled == true ? true : false);
        }
    }
}
