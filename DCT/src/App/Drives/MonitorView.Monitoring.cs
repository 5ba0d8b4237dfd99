/*
 * Runs a live monitoring session in the monitor view: starting, pausing, resuming and stopping
 * sampling on the drive, and building per-signal data for the chart. StartMonitoring can arm a
 * time-limited stop timer and a step timer, then starts the chart updater and sends the start
 * command to the drive. StopMonitoring and ToggleMonitoring stop or suspend that work and flush
 * buffered points into the chart. These methods share MonitorState, autoStart and the timers, and
 * autoStart carries the chart's autoscroll choice across a stop or pause into the next start or
 * resume. Both AddSignal overloads follow one path: an optional warning at 32 signals, a new
 * MonitorSignal with its own Y axis and event handlers, a colour, and a notice to the chart
 * updater that the signal set changed.
 */
namespace App.Drives
{
    using DCT.Monitoring;
    using GalbeVan;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for MonitorView.xaml
    /// </summary>
    public partial class MonitorView : LiveUserControlBase, IMonitorSignalHost, IDataBindings, IPrintableView, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Immediately start monitoring
        /// </summary>
        public void StartMonitoring()
        {
            // Both the running state and the requested state return early, so a repeated call does
            // not rearm timers or resend the start command.
            if (MonitorState == ColumnSettings.Monitoring)
            {
                return;
            }

            if (MonitorState == ColumnSettings.Requested)
            {
                return;
            }

            // A non-zero MonitorTime means the chart already holds an earlier run, so a start
            // marker is written at the current time. On the first run the X axis origin is set
            // from the drive's time and the axis is redrawn instead.
            if (MonitorTime != 0)
            {
                // Clear graphs
                WriteRecord(chartUpdater.GetCurrentTime());
            }
            else
            {
                chart.XAxis.OriginTime = chartUpdater.GetDriveTime(drive);
                chart.XAxis.InvalidateVisual();
            }

            // DerivateTime is cleared on every signal before the chart updater is started further
            // down, so the reset is in place when the new run begins sampling.
            foreach (MonitorSignal signal in MonitorSignalGroup.MonitorSignals)
            {
                // Clear derivate
                signal.DerivateTime = null;
            }

            if (AppSettings.AppConfig.MonitorOptions.StopOption == MonitorService.MonitorOptions.DefinitionEnum.TimeLimited)
            {
                string stopTime = AppSettings.AppConfig.MonitorOptions.StopTime;
                // The stop time must be exactly eight characters with three colon-separated
                // fields, for example "01:30:00", which gives TimeSpan(1, 30, 0), or ninety
                // minutes. Any other length arms no stop timer.
                if (stopTime.Length == 8)
                {
                    string[] split = stopTime.Split(':');
                    this.timedStopTimer = new DispatcherTimer();
                    // The TimeSpan(hours, minutes, seconds) overload is used, so the three
                    // colon-separated fields map onto it in the same order. Int32.Parse throws if a
                    // field is not numeric.
                    this.timedStopTimer.Interval = new System.TimeSpan(Int32.Parse(split[0]), Int32.Parse(split[1]), Int32.Parse(split[2]));
                    // DispatcherTimer raises TimedStopTimer_Tick on the dispatcher thread once the
                    // interval has elapsed after Start.
                    this.timedStopTimer.Tick += this.TimedStopTimer_Tick;
                    this.timedStopTimer.Start();
                }
            }
            else
            {
                // When the stop option is not time limited, any timer left from an earlier run is
                // stopped and dropped so it cannot end this run.
                if (timedStopTimer != null)
                {
                    timedStopTimer.Stop();
                    timedStopTimer = null;
                }
            }

            // Restores the autoscroll choice that StopMonitoring and ToggleMonitoring save from
            // the chart into autoStart.
            this.chart.EnableAutoscroll = autoStart;

            if (Settings.StepType == MonitorStepType.TimeIntervals)
            {
                this.pulseStepTimer = new DispatcherTimer();
                // The five-argument TimeSpan constructor reads StepInterval as milliseconds after
                // the cast to int, so 250 gives a step tick every quarter second.
                this.pulseStepTimer.Interval = new System.TimeSpan(0, 0, 0, 0, (int)Settings.StepInterval);
                this.pulseStepTimer.Tick += this.PulseStepTimer_Tick;
                this.pulseStepTimer.Start();
            }

            // Set the sampling interval and start monitoring
            bool success = chartUpdater.Start(MonitorSignalGroup.SamplingInterval);

            // The drive is told to start only after the chart updater has been started with the
            // group's sampling interval.
            drive.SetControllerCommand(GalbeVan.Drive.DriveCommand.Monitoring_Start, localizer.LookupText("MeasuringStarted"), false);

            // Setting Monitoring last makes the early-return guard at the top of the method apply
            // to any later call.
            MonitorState = ColumnSettings.Monitoring;
        }

        /// <summary>
        /// Add a start marker to the chart and record it
        /// </summary>
        /// <param name="dateTime"></param>
        internal void WriteRecord(DateTime dateTime)
        {
            // Set the timestamp for monitor
            ChartSplitter monitorLinedata
                                = chart.AddMeasurement(
                                    MonitorTime,
                                    dateTime,
                                    string.Concat(AppSettings.MessageCatalog.LookupText("SigStart"), StringPool.ReadString(12027), dateTime.ToLongTimeString()),
                                    true);

            // The marker is always added to the chart. It goes into the continuous record only
            // when recording is enabled, a continuousMonitor exists and AddMeasurement returned a
            // splitter.
            if (this.RecordingEnabled)
            {
                if (this.continuousMonitor != null && monitorLinedata != null)
                {
                    // The splitter becomes a time-stamped DataTable built with the drive's
                    // database drive. A false result from Write is logged at low severity and does
                    // not stop monitoring.
                    bool writeSuccessfullt = this.continuousMonitor.Write(monitorLinedata.ToDataTableWithTime((DatabaseDriver)drive.DatabaseDrive));
                    if (!writeSuccessfullt)
                    {
                        ErrorLog.Write(new LogEntry("ErrorDevreInf", LogEntry.LogSeverity.Low));
                    }
                }
            }
        }

        /// <summary>
        /// Manual stop button pressed
        /// </summary>
        public void StopMonitoring()
        {
            // The state becomes StopRequested. This method does not move it on to any other state.
            MonitorState = ColumnSettings.StopRequested;

            // Sampling is stopped first, then each timer, and only then are buffered points
            // flushed into the chart.
            chartUpdater.Stop();

            if (this.timedStopTimer != null)
            {
                this.timedStopTimer.Stop();
                this.timedStopTimer = null;
            }

            if (this.refreshTimer != null)
            {
                this.refreshTimer.Stop();
                this.refreshTimer = null;
            }

            // pulseStepTimer is stopped but keeps its reference. StartMonitoring creates a new
            // instance on the next start with time-interval steps.
            if (this.pulseStepTimer != null)
            {
                pulseStepTimer.Stop();
            }

            this.FlushPendingPoints();

            // The current autoscroll choice is saved so that the next StartMonitoring or resume
            // restores it.
            this.autoStart = chart.EnableAutoscroll;

            // Stop monitoring
            drive.SetControllerCommand(GalbeVan.Drive.DriveCommand.Monitoring_Stop, "", false);
        }

        /// <summary>
        /// Pause monitoring, or resume it when it was paused
        /// </summary>
        public void ToggleMonitoring()
        {
            // Any state other than TempStored counts as running and is paused. Only TempStored
            // resumes.
            if (MonitorState != ColumnSettings.TempStored)
            {
                this.autoStart = this.chart.EnableAutoscroll;

                // signalPoints starts over as an empty dictionary keyed by signal when the view
                // pauses.
                this.signalPoints = new Dictionary<MonitorSignal, List<Point>>();

                // Stop monitoring
                drive.SetControllerCommand(GalbeVan.Drive.DriveCommand.Monitoring_Stop, localizer.LookupText("MeasuringStopped"), false);

                // Returning here keeps the resume steps below from running in the same call.
                MonitorState = ColumnSettings.TempStored;
                return;
            }

            // On resume the autoscroll setting saved at pause is restored, and buffered points are
            // flushed before the drive is told to start again.
            this.chart.EnableAutoscroll = this.autoStart;

            this.FlushPendingPoints();

            // Resume monitoring
            drive.SetControllerCommand(GalbeVan.Drive.DriveCommand.Monitoring_Start, localizer.LookupText("MeasuringStarted"), false);

            MonitorState = ColumnSettings.Monitoring;
        }

        /// <summary>
        /// Refresh only flushes buffered points. It changes neither the monitoring state nor the
        /// drive.
        /// </summary>
        public void Refresh()
        {
            FlushPendingPoints();
        }

        /// <summary>
        /// Start printing process
        /// </summary>
        /// <returns></returns>
        System.Windows.Controls.Image IPrintableView.Convert(System.Windows.Size size)
        {
            // The chart renders into an image of the requested size and draws symbols only if the
            // monitor options ask for them in print.
            return chart.Convert(AppSettings.AppConfig.MonitorOptions.ShowSymbolsInPrint, size, false);
        }

        void IPrintableView.PrintView()
        {
            PrintView();
        }

        /*The following variables are included in the "Other info" part
        1.Column name = "color associated with the signal"
        2.Column name = "Min value"
        3.Column name = "Max value"
        4.Column name = "Symbol"
        5.Column name = "Signal type"
        6.Column name = "Signal Name"
        7.Column name = "Signal unit"*/

        public System.Data.DataTable BuildSignalTable()
        {
            // Column names are the ColumnHeader enum names. Only the colour column is given a
            // type; DataColumnCollection.Add(name) makes the other columns strings. One row is
            // added per monitored signal, in list order.
            System.Data.DataTable signalSet = new System.Data.DataTable();

            System.Data.DataColumn column;

            column = signalSet.Columns.Add(ColumnHeaders.ColumnHeader.ColorColumn.ToString(), typeof(System.Windows.Media.Color));
            column = signalSet.Columns.Add(ColumnHeaders.ColumnHeader.MinValColumn.ToString());
            column = signalSet.Columns.Add(ColumnHeaders.ColumnHeader.MaxValColumn.ToString());
            column = signalSet.Columns.Add(ColumnHeaders.ColumnHeader.SymbolColumn.ToString());
            column = signalSet.Columns.Add(ColumnHeaders.ColumnHeader.SignalTypeColumn.ToString());
            column = signalSet.Columns.Add(ColumnHeaders.ColumnHeader.NameColumn.ToString());
            column = signalSet.Columns.Add(ColumnHeaders.ColumnHeader.UnitColumn.ToString());

            for (int i = 0; i < MonitorSignalGroup.MonitorSignals.Count; i++)
            {
                String signalName, signalMinVal, signalMaxVal, signalSymbol, signalType, signalUnit; System.Windows.Media.Color signalColor;

                signalName = MonitorSignalGroup.MonitorSignals[i].Name;
                signalColor = MonitorSignalGroup.MonitorSignals[i].Color;
                signalSymbol = MonitorSignalGroup.MonitorSignals[i].Symbol;
                signalType = MonitorSignalGroup.MonitorSignals[i].SignalType;
                signalUnit = MonitorSignalGroup.MonitorSignals[i].Unit;
                // Min and Max are rounded to four decimal places before conversion to text, so
                // 12.345678 becomes "12.3457".
                signalMinVal = System.Math.Round(MonitorSignalGroup.MonitorSignals[i].Min,(4)).ToString();
                signalMaxVal = System.Math.Round(MonitorSignalGroup.MonitorSignals[i].Max,(4)).ToString();

                System.Data.DataRow dataRow = signalSet.NewRow();

                dataRow[ColumnHeaders.ColumnHeader.ColorColumn.ToString()] = signalColor;
                dataRow[ColumnHeaders.ColumnHeader.SymbolColumn.ToString()] = signalSymbol;
                dataRow[ColumnHeaders.ColumnHeader.SignalTypeColumn.ToString()] = signalType;
                dataRow[ColumnHeaders.ColumnHeader.NameColumn.ToString()] = signalName;
                dataRow[ColumnHeaders.ColumnHeader.UnitColumn.ToString()] = signalUnit;
                dataRow[ColumnHeaders.ColumnHeader.MinValColumn.ToString()] = signalMinVal;
                dataRow[ColumnHeaders.ColumnHeader.MaxValColumn.ToString()] = signalMaxVal;

                signalSet.Rows.Add(dataRow);
            }

            return signalSet;
        }

        /// <summary>
        /// Add a signal for an item if we allow more signals
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool AddSignal(GalbeVan.Item item)
        {
            System.Windows.Window temp_window = Application.Current.MainWindow;
            // The warning appears only when the option is on and 32 or more signals already exist.
            // No cancels the add, Yes continues, and with the option off there is no limit.
            if (AppSettings.AppConfig.MonitorOptions.ShowWarningIfTooManySignals)
            {
                if (MonitorSignalGroup.MonitorSignals.Count >= 32)
                {
                    if (MessageBox.Show(AppSettings.MessageCatalog.LookupText("SignalWarning"), AppSettings.MessageCatalog.LookupText("WarningCaption"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                    {
                        return false;
                    }
                }
            }

            // With EtherCAT communication, an item whose ItemID is 46 is refused without any
            // message.
            if (drive.CommunicationSettings.CommunicationEnum.IsEtherCAT())
            {
                if (item.ItemID == 46)
                {
                    return false;
                }
            }

            // Add the signal to the list if we pressed yes
            MonitorSignal signal = new MonitorSignal(item, (LineRef)null);

            // Each signal gets its own Y axis scaled from its Min and Max. The returned line is
            // stored on the signal before the signal's change events are wired to the view's
            // handlers.
            signal.Line = chart.AddNewYAxis(signal.Min, signal.Max);
            signal.ScaleChanged += new SenderNotifier(OnSignalScaleChanged);
            signal.ColorChanged += new SenderSignal(OnSignalColorChanged);
            signal.RangeChanged += new SenderEventHandler(OnSignalRangeChanged);
            signal.VisibilityChanged += new SenderCallback(OnSignalVisibilityChanged);

            // The signal joins the group before SnapshotSignalList runs and before its colour is
            // set.
            MonitorSignalGroup.MonitorSignals.Add(signal);
            SnapshotSignalList();

            // Set the color and signalW
            if (colorIndex < GoodColors.Length)
            {
                signal.Color = GoodColors[colorIndex];
                colorIndex++;
            }
            else
            {
                // Get a random colour
                System.Windows.Media.Color color = new System.Windows.Media.Color();
                color.R = (byte)random.Next(50, 255);
                color.G = (byte)random.Next(50, 255);
                color.B = (byte)random.Next(50, 255);
                color.A = 255;
                signal.Color = color;
            }

            RegisterSignalSymbol(signal);

            // The signal's position after the add is passed to WriteSample. Then the chart layout
            // is updated and the updater is told the set changed, and the method returns true.
            int index = MonitorSignalGroup.MonitorSignals.IndexOf(signal);
            bool success = WriteSample(signal, index);
            chart.UpdateLayout();
            chartUpdater.NotifySignalsChanged();

            return true;
        }

        /// <summary>
        /// Add a signal for a variable location if we allow more signals
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public bool AddSignal(ItemLocation location)
        {
            // Follows the same flow as the item overload but has no EtherCAT item check, and
            // builds the signal from a variable location and the drive.
            System.Windows.Window temp_window = Application.Current.MainWindow;
            if (AppSettings.AppConfig.MonitorOptions.ShowWarningIfTooManySignals)
            {
                if (MonitorSignalGroup.MonitorSignals.Count >= 32)
                {
                    if (MessageBox.Show(AppSettings.MessageCatalog.LookupText("SignalWarning"), AppSettings.MessageCatalog.LookupText("WarningCaption"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                    {
                        return false;
                    }
                }
            }

            // Add the signal to the list if we pressed yes
            MonitorSignal signal = new MonitorSignal(location, drive, (LineRef)null);

            // As in the item overload, the new axis is created from the signal's own Min and Max.
            signal.Line = chart.AddNewYAxis(signal.Min, signal.Max);
            signal.ScaleChanged += new SenderNotifier(OnSignalScaleChanged);
            signal.ColorChanged += new SenderSignal(OnSignalColorChanged);
            signal.RangeChanged += new SenderEventHandler(OnSignalRangeChanged);
            signal.VisibilityChanged += new SenderCallback(OnSignalVisibilityChanged);

            MonitorSignalGroup.MonitorSignals.Add(signal);
            SnapshotSignalList();

            // Set the color of the signal
            if (colorIndex < GoodColors.Length)
            {
                signal.Color = GoodColors[colorIndex];
                colorIndex++;
            }
            else
            {
                // Get a random colour
                System.Windows.Media.Color color = new System.Windows.Media.Color();
                color.R = (byte)random.Next(50, 255);
                color.G = (byte)random.Next(50, 255);
                color.B = (byte)random.Next(50, 255);
                color.A = 255;
                signal.Color = color;
            }

            // RegisterSignalSymbol runs after the colour is chosen, in the same order as the item
            // overload.
            RegisterSignalSymbol(signal);

            int index = MonitorSignalGroup.MonitorSignals.IndexOf(signal);
            bool success = WriteSample(signal, index);
            chart.UpdateLayout();
            chartUpdater.NotifySignalsChanged();

            return true;
        }
    }
}
