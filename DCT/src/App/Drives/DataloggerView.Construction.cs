/*
 * Sets up a chart view that monitors and logs drive signals: lazily built command properties link
 * toolbar actions to handler methods, the fields hold the state the view's other members share,
 * and the constructor prepares the chart, signal list and options. Each command property creates
 * its RelayCommand on first read and keeps it in a backing field. The constructor's order matters:
 * the data context is set before the markup loads, chart settings are applied only after
 * InitializeComponent has created the chart, and the pause event is created last from the lasso
 * setting chosen earlier. Threads share the state through the volatile flags and the pause event.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using GalbeVan;
using DataLogger;
using App.Drives;

namespace DCT
{
    public partial class DataloggerView : LiveUserControlBase
    {
        /// <summary>
        /// Fifteen fixed chart colors; the field is static and readonly, so every instance shares
        /// the same array.
        /// </summary>
        static readonly System.Windows.Media.Color[] m_GoodEnoughColors = new[]{System.Windows.Media.Colors.Red, System.Windows.Media.Colors.Green, System.Windows.Media.Colors.Blue,
                                                                                System.Windows.Media.Colors.Purple, System.Windows.Media.Colors.Brown, System.Windows.Media.Colors.Cyan,
                                                                                System.Windows.Media.Colors.DarkRed, System.Windows.Media.Colors.DarkGreen, System.Windows.Media.Colors.DarkOrange,
                                                                                System.Windows.Media.Colors.DarkBlue, System.Windows.Media.Colors.Lime, System.Windows.Media.Colors.DarkGray,
                                                                                System.Windows.Media.Colors.Teal, System.Windows.Media.Colors.Maroon, System.Windows.Media.Colors.Fuchsia};

        #region Properties

        #region Commands

        ICommand _settingsCommand;
        public ICommand SettingsCommand
        {
            get
            {
                // The ?? operator builds the command only when the field is still null and stores
                // it, so later reads return that same instance; where a second delegate is passed,
                // it decides whether the command may run.
                return _settingsCommand ??
                       (_settingsCommand = new RelayCommand(p => OpenViewSettings()));
            }
        }

        ICommand _startCommand;
        public ICommand StartCommand
        {
            get
            {
                // Starting is allowed only while IsPollingPaused returns true.
                return _startCommand ??
                       (_startCommand = new RelayCommand(p => UpdatePollingState(), p => IsPollingPaused()));
            }
        }

        ICommand _pauseCommand;
        public ICommand PauseCommand
        {
            get
            {
                return _pauseCommand ??
                       (_pauseCommand = new RelayCommand(p => TogglePollingState(), p => UpdatePollingCheckBox()));
            }
        }

        ICommand _stopCommand;
        public ICommand StopCommand
        {
            get
            {
                // Stopping is gated by IsPollingStopped, so the button's enabled state comes from
                // that method.
                return _stopCommand ??
                       (_stopCommand = new RelayCommand(p => SetPollingStopped(), p => IsPollingStopped()));
            }
        }

        ICommand _clearCommand;
        public ICommand ClearCommand
        {
            get
            {
                // Clearing the lines is allowed only while IsViewerModeOn returns true.
                return _clearCommand ??
                       (_clearCommand = new RelayCommand(p => ResetLines(), p => IsViewerModeOn()));
            }
        }

        ICommand _zoomRulerCommand;
        public ICommand ZoomRulerCommand
        {
            get
            {
                return _zoomRulerCommand ??
                       (_zoomRulerCommand = new RelayCommand(p => ClearMonitor()));
            }
        }

        ICommand _autoscrollCommand;
        public ICommand AutoscrollCommand
        {
            get
            {
                return _autoscrollCommand ??
                       (_autoscrollCommand = new RelayCommand(p => ToggleAutoscroll(), p => UpdateAutoscrollCheckBox()));
            }
        }

        ICommand _zoomResetCommand;
        public ICommand ZoomResetCommand
        {
            get
            {
                return _zoomResetCommand ??
                       (_zoomResetCommand = new RelayCommand(p => ResetMonitorView(), p => IsZoomComplete()));
            }
        }

        ICommand _rulersToScreenCommand;
        public ICommand RulersToScreenCommand
        {
            get
            {
                return _rulersToScreenCommand ??
                       (_rulersToScreenCommand = new RelayCommand(p => FitMonitorToData()));
            }
        }

        ICommand _hRulersEnableCommand;
        public ICommand HRulersEnableCommand
        {
            get
            {
                return _hRulersEnableCommand ??
                       (_hRulersEnableCommand = new RelayCommand(p => ToggleHorizontalRulers(), p => UpdateHorizontalRulerCheckBox()));
            }
        }

        ICommand _vRulersEnableCommand;
        public ICommand VRulersEnableCommand
        {
            get
            {
                return _vRulersEnableCommand ??
                       (_vRulersEnableCommand = new RelayCommand(p => ToggleVerticalRulers(), p => UpdateVerticalRulerCheckBox()));
            }
        }

        ICommand _saveSnapshotCommand;
        public ICommand SaveSnapshotCommand
        {
            get
            {
                return _saveSnapshotCommand ??
                       (_saveSnapshotCommand = new RelayCommand(p => { }, p => true));
            }
        }

        ICommand _onlineCommand;
        public ICommand OnlineCommand
        {
            get
            {
                return _onlineCommand ??
                       (_onlineCommand = new RelayCommand(p => Refresh(), p => IsLoggerReady()));
            }
        }

        ICommand _offlineCommand;
        public ICommand OfflineCommand
        {
            get
            {
                return _offlineCommand ??
                       (_offlineCommand = new RelayCommand(p => OnLoggerChanged(), p => IsLoggerConnected()));
            }
        }

        ICommand _LoadAndDeleteCommand;
        public ICommand LoadAndDeleteCommand
        {
            get
            {
                return _LoadAndDeleteCommand ??
                       (_LoadAndDeleteCommand = new RelayCommand(p => OpenSettingsDialog(), p => HasOpenConnection()));
            }
        }

        ICommand _DLStartCommand;
        public ICommand DLStartCommand
        {
            get
            {
                return _DLStartCommand ??
                       (_DLStartCommand = new RelayCommand(p => CheckLoggerOperation(), p => IsPollingActive()));
            }
        }

        ICommand _DLStartContinuousCommand;
        public ICommand DLStartContinuousCommand
        {
            get
            {
                return _DLStartContinuousCommand ??
                       (_DLStartContinuousCommand = new RelayCommand(p => VerifyLoggerStart(), p => IsPollingRunning()));
            }
        }

        ICommand _DLSettingsCommand;
        public ICommand DLSettingsCommand
        {
            get
            {
                return _DLSettingsCommand ??
                       (_DLSettingsCommand = new RelayCommand(p => OpenSignalSettings(), p => CanShowSignalDialog()));
            }
        }

        ICommand _DLMetadataCommandCommand;
        public ICommand DLMetadataCommand
        {
            get
            {
                return _DLMetadataCommandCommand ??
                       (_DLMetadataCommandCommand = new RelayCommand(p => ShowSignalContextMenu(), p => HasMetadata()));
            }
        }

        ICommand _DLForceTriggerCommand;
        public ICommand DLForceTriggerCommand
        {
            get
            {
                return _DLForceTriggerCommand ??
                       (_DLForceTriggerCommand = new RelayCommand(p => ForceTrigger(), p => CanInteract()));
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Filled by the constructor with every other letter, lower case first and then upper case.
        /// </summary>
        List<String> axisLabels = new List<String>();

        int previousSignalIndex;
        bool isLoaded;

        Drive drive2;
        DLObjectInterface dataLogger;
        DLSettings chartData;
        DLSession currentLog;
        DLObjectInterface.DataLoggerStatus connectionState;
        /// <summary>
        /// Nullable struct, so it starts as null until a value is stored.
        /// </summary>
        DLObjectInterface.StatusAndSignalValues? lastSelection;
        DateTime lastPollTime;
        double pollIntervalSeconds;
        GridLength rulerColumnWidth;

        /// <summary>
        /// Points kept per chart line, keyed by the line.
        /// </summary>
        Dictionary<Monitor.Line, List<Point>> signalPointHistory;

        PollingState lassoState;
        bool isLassoActive;

        /// <summary>
        /// Seeded from the tick count, so instances created at different ticks draw different
        /// sequences.
        /// </summary>
        Random colorRandom = new Random(Environment.TickCount);
        int instanceNumber;

        /// <summary>
        /// Created at the end of the constructor; a thread waiting on it passes only while it is
        /// signaled.
        /// </summary>
        ManualResetEvent pauseEvent;
        Thread acquisitionThread;
        /// <summary>
        /// The volatile flags can be written on one thread and read on another without a stale
        /// cached value.
        /// </summary>
        volatile bool isAcquiring;
        volatile bool isStopRequested;
        string snapshotFolder;
        volatile bool isPaused;
        int samplesCollected;
        bool isDirty;
        MonitorView.MonitorViewTextBoxNavigator logger2 = new MonitorView.MonitorViewTextBoxNavigator();

        bool isRulersVisible;
        bool isSnapshotPending;
        DCT.Monitoring.MonitorSignalGroup monitorSignalGroup;

        public DataloggerView(Drive curDrive, bool _isInViewerMode)
            : base(curDrive)
        {
            // Set before InitializeComponent so the markup's bindings, such as those to the
            // command properties above, resolve against this control as soon as they load.
            DataContext = this;

            InitializeComponent();

            // Set right after InitializeComponent, because the setter reaches the chart, which the
            // markup creates.
            LassoEnabled = _isInViewerMode ? true : false;

            // The signal group is built from the drive's communication info, and the list view
            // shows its MonitorSignals collection directly.
            MonitorSignalGroup = new DCT.Monitoring.MonitorSignalGroup(curDrive.CommunicationSettings.Info);
            signalListView.ItemsSource = MonitorSignalGroup.MonitorSignals;

            // Post-increment: this view takes the drive's count before it is raised, so the first
            // view on a drive gets 0 and the next gets 1.
            instanceNumber = curDrive.DataLoggerCount++;

            // Stored after LassoEnabled, which was set from the parameter directly; the checks
            // further down read this property.
            IsInViewerMode = _isInViewerMode;
            drive2 = curDrive;
            // Starts empty; one list of points per chart line is kept here.
            signalPointHistory = new Dictionary<Monitor.Line, List<Point>>();

            BuildContextMenus();
            LoadButtonIcons();

            // Chart colors come from the data logger options, and the measurement points come from
            // the monitor options.
            Monitor.BackgroundColor = App.Options.DataLoggerOptions.ColorBackGround;
            Monitor.GridLineColor = App.Options.DataLoggerOptions.ColorGridLines;
            Monitor.SeparatorColor = App.Options.DataLoggerOptions.ColorSeparators;
            Monitor.EnableMeasurePoints = App.Options.MonitorOptions.ShowMeasurementPoints;

            // In debug mode the diagnostic labels are shown too; otherwise they keep the
            // visibility from the markup.
            if (((App)Application.Current).Debug)
            {
                infoLabel.Visibility = System.Windows.Visibility.Visible;
                timeLabel.Visibility = System.Windows.Visibility.Visible;
                rateLabel.Visibility = System.Windows.Visibility.Visible;
                headerLabel.Visibility = System.Windows.Visibility.Visible;
                valueLabel2.Visibility = System.Windows.Visibility.Visible;
            }

            // Steps by two from 'a'; 'z' lies 25 past 'a', an odd distance, so the loop adds a, c,
            // e and on to y, 13 labels, and the second loop adds A to Y the same way, 26 in total.
            for (int c = (int)('a'); c <= (int)('z'); c += 2)
            {
                axisLabels.Add(((Char)c).ToString());
            }
            for (int c = (int)('A'); c <= (int)('Z'); c += 2)
            {
                axisLabels.Add(((Char)c).ToString());
            }
            // The chart reports changed min/max limits to UpdateSignalRange and moved rulers to
            // RefreshRulerLabels.
            Monitor.MinMaxLimitsChanged += new global::Monitor.LineAxisValuesChangedHandler(UpdateSignalRange);
            Monitor.RulerPositionChanged += new global::Monitor.RulerPositionChangedHandler(RefreshRulerLabels);
            // Multiple selection lets the user pick several signals at once.
            signalListView.SelectionMode = SelectionMode.Multiple;
            // Shrinks the list's font by one from its current value.
            signalListView.FontSize -= 1;

            // Autoscroll is switched on only for live views; a viewer keeps the chart's own
            // setting.
            if (!IsInViewerMode)
                Monitor.EnableAutoscroll = true;
            // Caps the chart's data buffer at the configured maximum file size, cast to long.
            Monitor.MaxDataBufferSize((long)App.Options.MonitorOptions.FileMaxSizeMb);
            infoLabel.Content = string.Empty;


            // A viewer has no live logger, so its toolbar is collapsed; a live view instead calls
            // RefreshDataLogger straight away.
            if (IsInViewerMode)
                viewerToolBar.Visibility = System.Windows.Visibility.Collapsed;
            else
            {
                RefreshDataLogger();
            }

            // Key presses on the view go to DataloggerView_KeyDown.
            this.KeyDown += new System.Windows.Input.KeyEventHandler(DataloggerView_KeyDown);
            
            // Gives the control a name that UI automation and accessibility tools can report.
            System.Windows.Automation.AutomationProperties.SetName(this, "Data Monitor Interface");

            // The event starts signaled when LassoEnabled is true and unsignaled otherwise, so a
            // thread waiting on it blocks until Set is called; LassoEnabled was set from the
            // viewer-mode flag at the top of the constructor.
            pauseEvent = new ManualResetEvent(this.LassoEnabled == true ? true : false);
        }
    }
}
