/*
 * A WPF control for a drive that shows a chart of monitored signals beside a list of those
 * signals, with toolbar commands to start, record, pause, stop and clear. The three constructors
 * all end in the three-argument one, which builds the control and wires the chart's limit, ruler
 * and bookmark events. It then creates a signal group from the drive's sampling interval and binds
 * the list to that group's signals. It also creates the SignalMonitor that updates the chart and
 * applies either a supplied group or one loaded from the default file. Each command property
 * builds its RelayCommand on first read and returns that cached instance afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace App.Drives
{
/// <summary>
/// Interaction logic for MonitorView.xaml
/// </summary>
public partial class MonitorView : LiveUserControlBase, IMonitorSignalHost, IDataBindings, IPrintableView
  {
  #region Fields
  private const int COLUMN_MIN_WIDTH = 20;
  private const int COLUMN_MAX_WIDTH = 250;
  private ICommand _settingsCommand;
  private ICommand _startCommand;
  private ICommand _recordCommand;
  private ICommand _pauseCommand;
  private ICommand _stopCommand;
  private ICommand _clearCommand;
  private ICommand _zoomRulerCommand;
  private ICommand _autoscrollCommand;
  private ICommand _zoomResetCommand;
  private ICommand _rulersToScreenCommand;
  private ICommand _hRulersEnableCommand;
  private ICommand _vRulersEnableCommand;
  private ICommand _saveSnapshotCommand;
  private ICommand _nextBookMarkCommand;
  private ICommand _previousBookMarkCommand;
  private ICommand _moveItemUpCommand;
  private ICommand _moveItemDownCommand;
  private ICommand _resetLimitsCommand;
  private ICommand _removeLineDownCommand;
  private Utils.GUI.Trending.AsyncWriter.ContinuousMonitor continuousMonitor;
  private readonly MessageLogger driveInfo;
  private string defaultGroupPath;
  /// <summary>
  /// A static palette of 15 colours, shared by every instance of the view.
  /// </summary>
  static Color[] GoodColors = { Colors.Red, Colors.Green, Colors.Blue, Colors.Purple, Colors.Brown, Colors.Cyan, Colors.DarkRed, Colors.DarkGreen, Colors.DarkOrange, Colors.DarkBlue, Colors.Lime, Colors.DarkGray, Colors.Teal, Colors.Maroon, Colors.Fuchsia };
  private int colorIndex;
  private int rowLimit;
  private Random random = new Random();
  /// <summary>
  /// Filled in the constructor with 52 single-letter strings, 'a' to 'z' at indexes 0 to 25 and 'A'
  /// to 'Z' at 26 to 51.
  /// </summary>
  private List<string> letterLabels = new List<string>();
  private SignalMonitor chartUpdater;
  private DispatcherTimer refreshTimer;
  private DispatcherTimer timedStopTimer;
  private DispatcherTimer pulseStepTimer;
  private DispatcherTimer bufferUsageTimer;
  private DCT.Monitoring.MonitorSignal selectedSignal;
  private Dictionary<DCT.Monitoring.MonitorSignal, System.Collections.Generic.List<System.Windows.Point>> signalPoints;
  private bool autoStart;
  private bool isPaused;
  private GridLength listColumnWidth = default(GridLength);
  private string lastFilePath = string.Empty;
  private string lastSavePath = string.Empty;
  private int monitoringOffset;
  private bool isBusy;
  private bool isReadOnly;
  private LocalizationManager localizer;
  private CursorTracker cursorTracker;
  private int splitterIndex;
  private DocumentStore.DataSource axisKind;
  private int columnsCount;
  private bool lassoAllowed;
  private long lastTickTicks;
  private bool isDirty;
  private long bufferUsage;
  private bool isMonitoring;
  private System.Collections.ObjectModel.ObservableCollection<DCT.Monitoring.MonitorSignal> signalItems;
  private ViewSettings generalDataBase;
  private bool isLoaded;
  private ColumnSettings columnSettings;
  private DCT.Monitoring.MonitorSignalGroup signalGroup;
  private StepSettings monitorSettings;
  private DCT.Settings.MonitoringOptions.DrawingStyle drawingStyle;
  private int sampleCounter;
  private double scaleFactor;
  private bool initializingFlag;

  internal ToolBar mainToolBar;
  internal Button StartButton;
  internal CheckBox AutoScaleCheckBox;
  internal CheckBox LogCheckBox;
  internal Button ZoomInButton;
  internal Button ClearButton;
  internal Button ZoomOutButton;
  internal Button FitButton;
  internal CheckBox GridCheckBox;
  internal Button PlayButton;
  internal Button PauseButton;
  internal CheckBox MarkerCheckBox;
  internal CheckBox HorizontalRulersCheckBox;
  internal CheckBox AutoscrollCheckBox;
  internal Button ExportButton;
  internal Button SaveButton;
  internal Button ReloadButton;
  internal Button SettingsButton;
  internal Button HelpButton;
  internal Button ScreenshotButton;
  internal Button CopyButton;
  internal Button RefreshButton;
  internal StackPanel toolbarPanel;
  internal ToggleButton HideToggleButton;
  internal ToggleButton AddSignalToggleButton;
  internal ComboBox SignalTypeComboBox;
  internal ItemSelectorControl SignalEditorPanel;
  internal Button zoomInButton;
  internal Button zoomOutButton;
  internal StackPanel bookmarkPanel;
  internal Label statusLabel;
  internal Button stepButton;
  internal StackPanel sampleRatePanel;
  internal Label cursorLabel;
  internal TextBlock valueText;
  internal Label rangeLabel;
  internal Label unitLabel;
  internal ProgressBar bufferProgress;
  internal Grid chartGrid;
  internal Monitor.Monitor chart;
  internal GridSplitter ChartSplitter;
  internal DockPanel mainDock;
  internal ListView signalList;
  internal SignalRowControl signalValueLabel01;
  internal SignalRowControl signalValueLabel02;
  internal SignalRowControl signalValueLabel03;
  internal SignalRowControl signalValueLabel04;
  internal SignalRowControl signalValueLabel05;
  internal SignalRowControl signalValueLabel06;
  internal SignalRowControl signalValueLabel07;
  internal SignalRowControl signalValueLabel08;
  internal SignalRowControl signalValueLabel09;
  internal SignalRowControl signalValueLabel10;
  internal SignalRowControl signalValueLabel11;
  internal SignalRowControl signalValueLabel12;
  internal SignalRowControl signalValueLabel13;
  internal SignalRowControl signalValueLabel14;
  internal SignalRowControl signalValueLabel15;
  internal SignalRowControl signalValueLabel16;

    #endregion

    #region Commands
    public ICommand SettingsCommand
    {
        get
        {
            // Created on first access and then reused, so every binding gets the same command
            // object. No CanExecute predicate is given here, unlike most of the other commands.
            if (_settingsCommand == null)
                _settingsCommand = new RelayCommand(ExecuteSettings);
            return _settingsCommand;
        }
    }

    public ICommand StartCommand
    {
        get
        {
            // The CanExecuteStart predicate is passed alongside the action, so the bound button's
            // enabled state follows it.
            if (_startCommand == null)
                _startCommand = new RelayCommand(ExecuteStart, CanExecuteStart);
            return _startCommand;
        }
    }

    public ICommand RecordCommand
    {
        get
        {
            if (_recordCommand == null)
                _recordCommand = new RelayCommand(ExecuteRecord, CanExecuteRecord);
            return _recordCommand;
        }
    }

    public ICommand PauseCommand
    {
        get
        {
            if (_pauseCommand == null)
                _pauseCommand = new RelayCommand(ExecutePause, CanExecutePause);
            return _pauseCommand;
        }
    }

    public ICommand StopCommand
    {
        get
        {
            if (_stopCommand == null)
                _stopCommand = new RelayCommand(ExecuteStop, CanExecuteStop);
            return _stopCommand;
        }
    }

    public ICommand ClearCommand
    {
        get
        {
            if (_clearCommand == null)
                _clearCommand = new RelayCommand(ExecuteClear, CanExecuteClear);
            return _clearCommand;
        }
    }

    public ICommand ZoomRulerCommand
    {
        get
        {
            // Like SettingsCommand, this command is built without a CanExecute predicate.
            if (_zoomRulerCommand == null)
                _zoomRulerCommand = new RelayCommand(ExecuteZoomRuler);
            return _zoomRulerCommand;
        }
    }

    public ICommand AutoscrollCommand
    {
        get
        {
            if (_autoscrollCommand == null)
                _autoscrollCommand = new RelayCommand(ExecuteAutoscroll, CanExecuteAutoscroll);
            return _autoscrollCommand;
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Member <c>MonitorView()</c> is a constructor called for a new monitor view.
    /// </summary>
    public MonitorView(GalbeVan.Drive currentDrive, DCT.Monitoring.MonitorSignalGroup groupToImport)
        : this(currentDrive, true, groupToImport)
    {
    }

    /// <summary>
    /// Member <c>MonitorView()</c> is a constructor called for a new monitor view.
    /// </summary>
    public MonitorView(GalbeVan.Drive currentDrive, bool setonear)
        : this(currentDrive, setonear, null)
    {
    }

    /// <summary>
    /// Member <c>MonitorView()</c> is a constructor called for a new monitor view.
    /// </summary>
    public MonitorView(GalbeVan.Drive currentDrive, bool setonear, DCT.Monitoring.MonitorSignalGroup groupToImport)
        : base(currentDrive)
    {
        // The steps before the try block run unguarded, so an exception from these reads or from
        // AppSettings reaches the caller instead of the error log below.
        this.driveInfo = new MessageLogger();
        // Plain string concatenation adds no separator, so the folder string must already end with
        // one to form a valid file path.
        this.defaultGroupPath = AppSettings.GetSettingsFolder() + DCT.Settings.MonitoringOptions.ChartConfigurationFile;
        // These startup values are read from ConstantPool by index. Nonzero integers become true
        // for the boolean fields.
        this.autoStart = ConstantPool.ReadInt32(22079) != 0;
        this.monitoringOffset = ConstantPool.ReadInt32(22083);
        this.isBusy = ConstantPool.ReadInt32(22087) != 0;
        this.splitterIndex = ConstantPool.ReadInt32(22091);
        this.axisKind = (DocumentStore.DataSource)ConstantPool.ReadInt32(22095);

        // The control is its own data context, so the XAML bindings, such as those to the public
        // command properties, resolve against this instance.
        DataContext = this;
        System.Windows.Automation.AutomationProperties.SetName(this, Res.MONC_MainPage_DefaultName);
        try
        {
          // This call is required by the designer.
          InitializeComponent();
          // The column count is taken right after InitializeComponent, before the column helpers
          // below run.
          columnsCount = ((GridView)signalList.View).Columns.Count;
          localizer = AppSettings.MessageCatalog;

          LocalizeAndBindColumns();
          LoadColumnsIntoView();
          ApplyColumnVisibility();
          cursorTracker = new CursorTracker();
          LoadButtonImages();

          // The loop counter is an int that is cast back to char. Lowercase letters are added
          // before uppercase ones, which fixes the index order of letterLabels.
          for (int letter = 'a'; letter <= 'z'; letter++)
          {
            letterLabels.Add(((char)letter).ToString());
          }
          for (int letter = 'A'; letter <= 'Z'; letter++)
          {
            letterLabels.Add(((char)letter).ToString());
          }
          signalList.SelectionMode = SelectionMode.Extended;

          // set limit change event
          chart.MinMaxLimitsChanged += ApplySignalRange;
          // Chart events are hooked before any signal group is applied, so changes the chart
          // raises during the load below already reach these handlers.
          chart.RulerPositionChanged += UpdateRulers;
          chart.AddingBookmark += Monitor_AddingBookmark;
          chart.RemovingBookmark += ConfirmAndRemoveItem;

          // Init MonitorSignalGroup
          this.monitoringOffset = currentDrive.MonitoringCount++;
          this.drive = currentDrive;
          MonitorSignalGroup = new DCT.Monitoring.MonitorSignalGroup(currentDrive.CommunicationSettings.SamplingInterval);
          BuildContextMenus();

          PopulateStepTypes(SignalTypeComboBox);
          signalList.ItemsSource = MonitorSignalGroup.MonitorSignals;
          signalList.AddHandler(Control.MouseDoubleClickEvent, new RoutedEventHandler(listSignals_DoubleClick));
          // The view passes itself as the host to the updater. ResetSampleCounters below depends
          // on this object having been created first.
          this.chartUpdater = new SignalMonitor(this);

          Settings = new StepSettings();
          // The step settings take the group's interval, which itself came from the drive's
          // communication settings.
          Settings.SampleInterval = MonitorSignalGroup.SamplingInterval;
          chartUpdater.ResetSampleCounters();

          ApplyDisplaySettings();
          GridView view = (GridView)signalList.View;
          // The handler is subscribed only after the columns have been loaded and the display
          // settings applied, so column changes made during that setup do not reach it.
          view.Columns.CollectionChanged += this.Columns_CollectionChanged;

          this.chart.XAxis.HideOnSameTime = (true);
          this.chart.EnableAutoscroll = ConstantPool.ReadInt32(22135) != 0;
          this.LineDrawStyle = AppSettings.AppConfig.MonitorOptions.DrawStyle;
          // handledEventsToo makes Thumb_DragDelta receive column-header drag events even after
          // the header has already marked them handled.
          this.signalList.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(this.Thumb_DragDelta), handledEventsToo: true);
          // The font is made 5 units smaller than the size the list had at this point.
          this.signalList.FontSize -= 5;
          signalList.KeyDown += new KeyEventHandler(listSignals_KeyDown);
          this.KeyDown += new KeyEventHandler(MonitorView_KeyDown);

          this.ApplyOptions();
          // A supplied group takes precedence. Without one, setonear decides whether the default
          // configuration file is loaded and resolved. When setonear is false as well, no group is
          // applied.
          if (groupToImport != null)
            this.ApplySignalGroup(groupToImport);
          else if (setonear)
            this.ApplySignalGroup(ResolveSignalAddresses(LoadSignalGroup(this.defaultGroupPath)));
          //Start timer to notify about memory buffer usage
          this.bufferUsageTimer = new DispatcherTimer();
          // The buffer-usage tick runs every 10 seconds on the dispatcher from the moment the view
          // is constructed.
          this.bufferUsageTimer.Interval = new TimeSpan(0, 0, 10);
          this.bufferUsageTimer.Tick += new EventHandler(this.m_BufferUsageTimer_Tick);
          this.bufferUsageTimer.Start();
          AutomationProperties.SetName(this, Res.MONC_MainPage_DefaultName);
          LassoEnabled = true;
        }
        catch (Exception ex)
        {
          ErrorLog.ReportError(new LogEntry(TextHelper.PrefixText(Res.DCD_ReadData_Exception_MonitorRead) + TextHelper.FormatMessage(ex.Message), currentDrive.DriveName, LogEntry.LogSeverity.ExceptionError));
          PrintContent();
        }
      }
  #endregion


}
}
