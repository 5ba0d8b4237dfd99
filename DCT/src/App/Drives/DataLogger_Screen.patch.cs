/*
 * Partial of the WPF DataloggerView that drives a data logger and its Monitor chart: it reports
 * whether commands may run, starts and triggers the logger, keeps MonitorSignal entries and chart
 * lines in step, and switches chart features such as rulers, autoscroll and lasso zoom. Most
 * predicates share one shape: they check for a DataLogger (and sometimes drive2 or viewer mode),
 * then compare live state with an integer read from ConstantPool, or return a ConstantPool flag
 * outright. Polling is tracked in the shared PollingData, pollIntervalSeconds and lastPollTime
 * fields, which ResetLines and UpdatePollingState both write. The three dialogs are modal, and two
 * of them re-query WPF commands once they close.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DCT.Monitoring;
using DataLogger;
using App.Drives;

namespace DCT
{
    public partial class DataloggerView : LiveUserControlBase
    {
        #region Logger

        /// <summary>
        /// Goes to the connection-open test only when a DataLogger exists and drive2 is online;
        /// otherwise it returns a fixed ConstantPool flag. Outside viewer mode the open state, as 0
        /// or 1, is compared with a pooled integer.
        /// </summary>
        private bool IsLoggerReady()
        {
            if (DataLogger != null && drive2.IsOnline)
            {
                if (!IsInViewerMode)
                    return (DataLogger.IsConnectionOpen ? 1 : 0) == ConstantPool.ReadInt32(14472);
                return ConstantPool.ReadInt32(14476) != 0;
            }
            return ConstantPool.ReadInt32(14480) != 0;
        }

        /// <summary>
        /// Any logger change simply stops status polling through ResetLogger.
        /// </summary>
        private void OnLoggerChanged()
        {
            ResetLogger();
        }

        public void ResetLogger()
        {
            // DataLogger is dereferenced without a null check, so callers must make sure a logger
            // is set, or a NullReferenceException follows.
            DataLogger.StopStatusPolling();
        }

        /// <summary>
        /// Same shape as IsLoggerReady, but drive2's online state is not consulted.
        /// </summary>
        private bool IsLoggerConnected()
        {
            if (DataLogger != null)
            {
                if (!IsInViewerMode)
                    return DataLogger.IsConnectionOpen;
                return ConstantPool.ReadInt32(14484) != 0;
            }
            return ConstantPool.ReadInt32(14488) != 0;
        }

        private void OpenSettingsDialog()
        {
            DataLoggerOpenDialog dialog = new DataLoggerOpenDialog(drive2, DataLogger)
            {
                Owner = ParentWindow
            };
            // ShowDialog blocks until the dialog closes, so the requery below sees whatever
            // connection state the dialog left behind.
            dialog.ShowDialog();
            // Makes WPF run CanExecute again for bound commands, since the predicates in this
            // class read state the dialog can change.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Unlike IsLoggerConnected, viewer mode plays no part here.
        /// </summary>
        private bool HasOpenConnection()
        {
            if (DataLogger != null)
                return DataLogger.IsConnectionOpen;
            return ConstantPool.ReadInt32(14496) != 0;
        }

        public bool HasDataSource()
        {
            // Turns "no current log" into 0 or 1 and compares it with a pooled integer.
            return (currentLog == null ? 1 : 0) == ConstantPool.ReadInt32(14500);
        }

        /// <summary>
        /// Starts the logger exactly as VerifyLoggerStart does; a refused start passes the whole
        /// DLFacadeReturn to LogMessage.
        /// </summary>
        private void CheckLoggerOperation()
        {
            DLFacadeReturn result = DataLogger.StartLogger();

            if (!result.OperationSuccessful)
                LogMessage(result);
        }

        private void VerifyLoggerStart()
        {
            DLFacadeReturn result = DataLogger.StartLogger();

            if (!result.OperationSuccessful)
                LogMessage(result);
        }

        /// <summary>
        /// Triggers the logger at once; a refused trigger is reported like a refused start.
        /// </summary>
        private void ForceTrigger()
        {
            // Needs a non-null DataLogger, like the start methods.
            DLFacadeReturn result = DataLogger.Control_ForceTrigger();

            if (!result.OperationSuccessful)
                LogMessage(result);
        }

        /// <summary>
        /// The view's settings dialog on the data logger options: the chart's colours and the
        /// logger's sample rate. OK keeps them in the options and applies them to the chart and
        /// the logger; line colours are set on the signals by the dialog itself.
        /// </summary>
        private void OpenViewSettings()
        {
            // The dialog is seeded from the stored options, so cancelling leaves both the options
            // and the chart untouched.
            DataLoggerViewSettingsDialog dialog = new DataLoggerViewSettingsDialog(MonitorSignalGroup.MonitorSignals)
            {
                Owner = ParentWindow,
                ColorBackGround = App.Options.DataLoggerOptions.ColorBackGround,
                ColorGridLines = App.Options.DataLoggerOptions.ColorGridLines,
                ColorSeparators = App.Options.DataLoggerOptions.ColorSeparators,
                SampleInterval = App.Options.DataLoggerOptions.SampleRateMs
            };
            // ShowDialog returns a nullable bool; only an explicit true applies the values, while
            // false or null discards them.
            if (dialog.ShowDialog() == true)
            {
                // Chained assignment: the Monitor property takes the dialog value first, and the
                // options entry then gets that same value.
                App.Options.DataLoggerOptions.ColorBackGround = Monitor.BackgroundColor = dialog.ColorBackGround;
                App.Options.DataLoggerOptions.ColorGridLines = Monitor.GridLineColor = dialog.ColorGridLines;
                App.Options.DataLoggerOptions.ColorSeparators = Monitor.SeparatorColor = dialog.ColorSeparators;
                App.Options.DataLoggerOptions.SampleRateMs = dialog.SampleInterval;
                // Without a logger the interval is still kept in the options; only the live logger
                // update is skipped.
                if (DataLogger != null)
                    DataLogger.SignalDataUpdateTimeMs = dialog.SampleInterval;
            }
        }

        /// <summary>
        /// Same shape as IsLoggerConnected, with its own pooled fallback values.
        /// </summary>
        private bool CanInteract()
        {
            if (DataLogger != null)
            {
                if (!IsInViewerMode)
                    return DataLogger.IsConnectionOpen;
                return ConstantPool.ReadInt32(14560) != 0;
            }
            return ConstantPool.ReadInt32(14564) != 0;
        }

        #endregion

        #region Polling

        /// <summary>
        /// With an open connection, MainDataLoggerState is cast to int and compared with a pooled
        /// value; viewer mode is not checked.
        /// </summary>
        private bool IsPollingActive()
        {
            if (DataLogger != null)
            {
                if (DataLogger.IsConnectionOpen)
                    return (int)connectionState.MainDataLoggerState == ConstantPool.ReadInt32(14528);
                return ConstantPool.ReadInt32(14532) != 0;
            }
            return ConstantPool.ReadInt32(14536) != 0;
        }

        /// <summary>
        /// Adds a labelled splitter to the chart only when PollingData differs from one pooled
        /// state and the stored interval exceeds a pooled double; the timestamp and state reset
        /// below run on every call.
        /// </summary>
        private void UpdatePollingState()
        {
            if ((int)PollingData != ConstantPool.ReadInt32(14540))
            {
                if (pollIntervalSeconds > ConstantPool.ReadDouble(14544))
                {
                    // DateTime.Now is read separately for the splitter position and the label
                    // text, so the two can differ slightly; the label joins a language string, a
                    // separator string and the long time.
                    Monitor.AddAxisSplitter(pollIntervalSeconds, DateTime.Now,
                        string.Concat(App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(55501)), StringPool.ReadString(12027), DateTime.Now.ToLongTimeString()),
                        ConstantPool.ReadInt32(14552) != 0);
                }
            }
            lastPollTime = DateTime.Now;
            PollingData = (PollingState)ConstantPool.ReadInt32(14556);
        }

        /// <summary>
        /// Needs both non-viewer mode and an open connection before PollingData is compared; any
        /// other case yields a pooled flag.
        /// </summary>
        private bool IsPollingPaused()
        {
            if (DataLogger != null)
            {
                if (!IsInViewerMode && DataLogger.IsConnectionOpen)
                    return (int)PollingData == ConstantPool.ReadInt32(14604);
                return ConstantPool.ReadInt32(14608) != 0;
            }
            return ConstantPool.ReadInt32(14612) != 0;
        }

        /// <summary>
        /// Same test as IsPollingActive, against different pooled values.
        /// </summary>
        private bool IsPollingRunning()
        {
            if (DataLogger != null)
            {
                if (DataLogger.IsConnectionOpen)
                    return (int)connectionState.MainDataLoggerState == ConstantPool.ReadInt32(14616);
                return ConstantPool.ReadInt32(14620) != 0;
            }
            return ConstantPool.ReadInt32(14624) != 0;
        }

        private void TogglePollingState()
        {
            // Switches on PollingData's offset from a pooled base value: offsets 0 and 1 each set
            // a pooled state, and any other offset leaves PollingData as it is.
            switch ((int)PollingData - ConstantPool.ReadInt32(14628))
            {
                case 0:
                    PollingData = (PollingState)ConstantPool.ReadInt32(14632);
                    return;
                case 1:
                    PollingData = (PollingState)ConstantPool.ReadInt32(14636);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Query with a side effect: GridCheckBox is updated from PollingData before the comparison
        /// result is returned.
        /// </summary>
        private bool UpdatePollingCheckBox()
        {
            GridCheckBox.IsChecked = (int)PollingData == ConstantPool.ReadInt32(14640);
            return ((int)PollingData == ConstantPool.ReadInt32(14644) ? 1 : 0) == ConstantPool.ReadInt32(14648);
        }

        private void SetPollingStopped()
        {
            PollingData = (PollingState)ConstantPool.ReadInt32(14652);
        }

        private bool IsPollingStopped()
        {
            return ((int)PollingData == ConstantPool.ReadInt32(14656) ? 1 : 0) == ConstantPool.ReadInt32(14660);
        }

        #endregion

        #region Signals

        /// <summary>
        /// The args parameter is unused; every signal's four ruler readings are taken from its own
        /// line, left and right stored as strings, top and bottom as returned.
        /// </summary>
        private void RefreshRulerLabels(global::Monitor.Ruler args)
        {
            foreach (MonitorSignal signal in MonitorSignalGroup.MonitorSignals)
            {
                signal.RulerLeft = Monitor.GetRulerValueAt(signal.Line, (global::Monitor.RulerType)ConstantPool.ReadInt32(14664)).ToString();
                signal.RulerRight = Monitor.GetRulerValueAt(signal.Line, (global::Monitor.RulerType)ConstantPool.ReadInt32(14668)).ToString();
                signal.RulerTop = Monitor.GetRulerValueAt(signal.Line, (global::Monitor.RulerType)ConstantPool.ReadInt32(14672));
                signal.RulerBottom = Monitor.GetRulerValueAt(signal.Line, (global::Monitor.RulerType)ConstantPool.ReadInt32(14676));
            }
            UpdateFileModified();
        }

        /// <summary>
        /// Matches the signal whose Line is the same object as line, by reference, and stops at the
        /// first match.
        /// </summary>
        private void UpdateSignalRange(Monitor.Line line, double minimum, double maximum)
        {
            foreach (MonitorSignal signal in MonitorSignalGroup.MonitorSignals)
            {
                if (ReferenceEquals(signal.Line, line))
                {
                    // The handler is detached while Min and Max are set, so that if these setters
                    // raise EventLimitsChange, OnSignalRangeChanged does not push the limits back
                    // into the axis; it is attached again afterwards.
                    signal.EventLimitsChange -= OnSignalRangeChanged;
                    signal.Min = minimum;
                    signal.Max = maximum;
                    signal.EventLimitsChange += OnSignalRangeChanged;
                    break;
                }
            }
            // Counted on every call, whether or not a signal matched; once the total passes the
            // signal count (for example above 3 with three signals), every later call marks the
            // file modified.
            samplesCollected += ConstantPool.ReadInt32(14680);
            if (samplesCollected > MonitorSignalGroup.MonitorSignals.Count)
            {
                UpdateFileModified();
            }
        }

        /// <summary>
        /// This handler and the three below cast sender to MonitorSignal and copy one property to
        /// its chart line; any other sender gives null and then a NullReferenceException.
        /// </summary>
        private void OnSignalRangeChanged(object sender)
        {
            MonitorSignal signal = sender as MonitorSignal;
            signal.Line.Axis.SetMinMax(signal.Min, signal.Max);
        }

        private void OnSignalColorChanged(object sender)
        {
            MonitorSignal signal = sender as MonitorSignal;
            signal.Line.Color = signal.Color;
        }

        private void OnSignalAutoscaleChanged(object sender)
        {
            MonitorSignal signal = sender as MonitorSignal;
            // The line is fitted to its data before Autoscale is switched on.
            if (signal.Scale)
                signal.Line.ScaleToFit();

            signal.Line.Autoscale = signal.Scale;
        }

        private void OnSignalVisibilityChanged(object sender)
        {
            MonitorSignal signal = sender as MonitorSignal;
            signal.Line.Visible = signal.IsVisible;
        }

        private void OpenSignalSettings()
        {
            // chartData is created once and reused, so settings made in the dialog carry over to
            // the next time it opens.
            if (chartData == null)
            {
                chartData = new DLSettings();
            }

            DataLoggerSettings dialog = new DataLoggerSettings(drive2, DataLogger, chartData)
            {
                Owner = ParentWindow
            };
            dialog.ShowDialog();
            CommandManager.InvalidateRequerySuggested();
        }

        private bool CanShowSignalDialog()
        {
            if (DataLogger != null)
                return DataLogger.IsConnectionOpen;
            return ConstantPool.ReadInt32(14684) != 0;
        }

        /// <summary>
        /// Needs currentLog and its Metadata to be non-null; HasMetadata tests the same references.
        /// </summary>
        private void ShowSignalContextMenu()
        {
            ListView dataColumns = new ListView()
            {
                View = new GridView()
            };

            // The metadata table supplies both the grid columns and the rows of the list.
            BindDataTableColumns(currentLog.Metadata.GetAsDataTable(), dataColumns);

            MenuItem columnsItem = new MenuItem
            {
                Name = StringPool.ReadString(55554),
                Header = dataColumns,
                IsHitTestVisible = ConstantPool.ReadInt32(14688) != 0
            };

            ContextMenu contextMenu = new ContextMenu()
            {
                Name = StringPool.ReadString(55597),
                PlacementTarget = ContextMenuButton
            };

            contextMenu.Items.Add(columnsItem);
            // IsOpen is set once on the new menu and once more after it is attached to
            // ContextMenuButton.
            contextMenu.IsOpen = ConstantPool.ReadInt32(14692) != 0;
            ContextMenuButton.ContextMenu = contextMenu;
            ContextMenuButton.ContextMenu.IsOpen = ConstantPool.ReadInt32(14696) != 0;
            // ActualWidth is filled in by WPF only after a layout pass; a pooled double is added
            // to it.
            ContextMenuButton.ContextMenu.Width = dataColumns.ActualWidth + ConstantPool.ReadDouble(14700);
        }

        /// <summary>
        /// Rebuilds the grid with one column per DataColumn, headed and bound by column name.
        /// </summary>
        private void BindDataTableColumns(DataTable dataColumns, ListView lv)
        {
            ((GridView)lv.View).Columns.Clear();

            foreach (DataColumn dc in dataColumns.Columns)
            {
                GridViewColumn col = new GridViewColumn();
                col.Header = dc.ColumnName;
                col.DisplayMemberBinding = new Binding(dc.ColumnName);
                ((GridView)lv.View).Columns.Add(col);
            }


            // A Binding with no path binds ItemsSource to the DataContext itself, here the
            // DataTable, so each row becomes a list item.
            Binding binding = new Binding();
            lv.DataContext = dataColumns;
            lv.SetBinding(ItemsControl.ItemsSourceProperty, binding);
        }

        /// <summary>
        /// Like HasDataSource, a null test turned into 0 or 1 and compared with a pooled integer.
        /// </summary>
        private bool HasMetadata()
        {
            if (currentLog != null)
                return (currentLog.Metadata == null ? 1 : 0) == ConstantPool.ReadInt32(14708);
            return ConstantPool.ReadInt32(14712) != 0;
        }

        #endregion

        #region Monitor

        /// <summary>
        /// Resets the polling timestamp and interval together with the chart data, so
        /// UpdatePollingState starts again from fresh values.
        /// </summary>
        private void ResetLines()
        {
            lastPollTime = DateTime.Now;
            pollIntervalSeconds = ConstantPool.ReadDouble(14716);

            foreach (Monitor.Line line in Monitor.Lines)
            {
                line.ClearData();
            }

            Monitor.Clear();
        }

        private bool IsViewerModeOn()
        {
            return (IsInViewerMode ? 1 : 0) == ConstantPool.ReadInt32(14724);
        }

        /// <summary>
        /// Only starts the ruler zoom; nothing is cleared here.
        /// </summary>
        private void ClearMonitor()
        {
            Monitor.StartRulerZoom();
        }

        /// <summary>
        /// Backed by isDirty. The setter toggles lasso zoom only when the Monitor's current state
        /// differs, so setting the same value twice does not flip it back; NotifyChanged fires on
        /// every set.
        /// </summary>
        public bool LassoEnabled
        {
            get
            {
                return isDirty;
            }
            set
            {
                isDirty = value;
                if (Monitor.IsLassoZooming != isDirty)
                    Monitor.StartStopLassoZoom();
                NotifyChanged("LassoEnabled");
            }
        }

        private void ToggleAutoscroll()
        {
            // Sets the flag by comparing its current value, as 0 or 1, with a pooled integer.
            Monitor.EnableAutoscroll = (Monitor.EnableAutoscroll ? 1 : 0) == ConstantPool.ReadInt32(14732);
        }

        /// <summary>
        /// Copies the autoscroll state to its check box when a Monitor exists; the return value
        /// depends only on viewer mode.
        /// </summary>
        private bool UpdateAutoscrollCheckBox()
        {
            if (Monitor != null)
            {
                AutoscrollCheckBox.IsChecked = Monitor.EnableAutoscroll;
            }
            return (IsInViewerMode ? 1 : 0) == ConstantPool.ReadInt32(14736);
        }

        private void ResetMonitorView()
        {
            Monitor.UndoLastZoom();
        }

        /// <summary>
        /// Reports the Monitor's zoom state, or a pooled flag when there is no Monitor.
        /// </summary>
        private bool IsZoomComplete()
        {
            if (Monitor != null)
                return Monitor.IsZoomingDone;
            return ConstantPool.ReadInt32(14740) != 0;
        }

        private void FitMonitorToData()
        {
            Monitor.ResetRulers();
        }

        private void ToggleHorizontalRulers()
        {
            // Toggles like autoscroll, through a comparison with a pooled integer.
            Monitor.EnableHorizontalRulers = (Monitor.EnableHorizontalRulers ? 1 : 0) == ConstantPool.ReadInt32(14744);
        }

        /// <summary>
        /// Updates the check box, then returns a fixed pooled flag.
        /// </summary>
        private bool UpdateHorizontalRulerCheckBox()
        {
            if (Monitor != null)
            {
                HorizontalRulerCheckBox.IsChecked = Monitor.EnableHorizontalRulers;
            }
            return ConstantPool.ReadInt32(14748) != 0;
        }

        private void ToggleVerticalRulers()
        {
            // Same toggle pattern for vertical rulers.
            Monitor.EnableVerticalRulers = (Monitor.EnableVerticalRulers ? 1 : 0) == ConstantPool.ReadInt32(14752);
        }

        /// <summary>
        /// Updates the check box, then returns a fixed pooled flag.
        /// </summary>
        private bool UpdateVerticalRulerCheckBox()
        {
            if (Monitor != null)
            {
                RulerCheckBox.IsChecked = Monitor.EnableVerticalRulers;
            }
            return ConstantPool.ReadInt32(14756) != 0;
        }

        /// <summary>
        /// Handles the Checked event of the HideButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void HideButton_Checked(object sender, RoutedEventArgs e)
        {
            // The row's current height must be saved before the row is resized, because
            // HideButton_Unchecked restores exactly this GridLength.
            rulerColumnWidth = new GridLength(ContentGrid.RowDefinitions[ConstantPool.ReadInt32(14760)].ActualHeight);
            ContentGrid.RowDefinitions[ConstantPool.ReadInt32(14764)].Height = new GridLength(ConstantPool.ReadDouble(14768));
            SignalGridSplitter.IsEnabled = ConstantPool.ReadInt32(14776) != 0;

            // e.Handled comes from a pooled flag, which decides whether the routed event travels
            // further.
            e.Handled = ConstantPool.ReadInt32(14780) != 0;

            HideToggleButton.Content = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(55624));
        }

        /// <summary>
        /// Handles the Unchecked event of the HideButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void HideButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Restores the height saved by HideButton_Checked; before any Checked event,
            // rulerColumnWidth still holds its initial value.
            ContentGrid.RowDefinitions[ConstantPool.ReadInt32(14784)].Height = rulerColumnWidth;
            SignalGridSplitter.IsEnabled = ConstantPool.ReadInt32(14788) != 0;

            e.Handled = ConstantPool.ReadInt32(14792) != 0;

            HideToggleButton.Content = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(55677));
        }

        #endregion

        /// <summary>
        /// The base-class close check here returns a fixed pooled flag and does not look at the
        /// view's state.
        /// </summary>
        public override bool IsClosingViewOK()
        {
            return ConstantPool.ReadInt32(14796) != 0;
        }
    }
}
