using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DCT.Monitoring;
using DCT.Monitoring.Enums;
using Utils.GUI.Trending.AsyncWriter;

namespace App.Drives {
  public partial class MonitorView : LiveUserControlBase, IMonitorSignalHost, IDataBindings, IDockableView {

    #region Properties

    /// <summary>
    /// Gets or sets lasso status.
    /// </summary>
    public bool LassoEnabled {
      get => isMonitoring;

      // The lasso flag shares its backing field with isMonitoring, so setting it also changes that
      // field, not only the chart's lasso mode.
      set {
        isMonitoring = value;
        chart.SetLassoEnabled(isMonitoring);
        RaisePropertyChangedFor(() => LassoEnabled);
      }
    }

    #endregion

    /// <summary>
    /// Logs the state reported by the continuous recorder
    /// </summary>
    /// <param name="state"></param>
    private void HandleRecorderError(ContinuousMonitor.ContinuousMonitorError state) {
      switch (state) {
        case ContinuousMonitor.ContinuousMonitorError.RECORDING_STARTED:
          ErrorLog.Add(new LogEntry(localizer.LookupText("DCT.strMonitorRecordStarting"), LogEntry.LogSeverity.Info));
          // Only the start state turns RecordingEnabled on; the error and off states only log.
          RecordingEnabled = true;
          break;
        case ContinuousMonitor.ContinuousMonitorError.RECORDING_ERROR:
          ErrorLog.Add(new LogEntry(localizer.LookupText("DCT.strMonitorRecordError"), LogEntry.LogSeverity.Error));
          break;
        case ContinuousMonitor.ContinuousMonitorError.NO_RECORDING:
          ErrorLog.Add(new LogEntry(localizer.LookupText("DCT.strMonitorRecordOff"), LogEntry.LogSeverity.Info));
          break;
      }
    }

    /// <summary>
    /// Can reset the view
    /// </summary>
    /// <returns></returns>
    private bool CanResetView() => IsRunnable();

    /// <summary>
    /// Reloads the signals by toggling the monitor
    /// </summary>
    private void ReloadSignals() => ToggleMonitoring();

    /// <summary>
    /// Checks if the monitor is running or paused
    /// </summary>
    /// <returns></returns>
    private bool IsMonitorRunning() {
      // The log check box is synced as a side effect; it is checked only while running, not while
      // paused.
      LogCheckBox.IsChecked = MonitorState == DCTMonitoringState.RUNNING;
      if (MonitorState != DCTMonitoringState.RUNNING) {
        return MonitorState == DCTMonitoringState.PAUSED;
      }

      return true;
    }

    /// <summary>
    /// Stops the monitor
    /// </summary>
    private void ResetMonitor() => StopMonitoring();

    /// <summary>
    /// Checks if the monitor is not stopped
    /// </summary>
    /// <returns></returns>
    private bool IsMonitorPaused() => MonitorState != DCTMonitoringState.STOPPED;

    private void ShowTimeDialog() {
      MessageBoxResult export = MessageBoxResult.Yes;

      MainWindow3 main = Application.Current.MainWindow as MainWindow3;

      ConfirmDialog custom = new ConfirmDialog(main, AppSettings.MessageCatalog.LookupText("DCT.strZeroPoint"), AppSettings.MessageCatalog.LookupText("DCT.strMonitorExportMessage"));

      export = custom.ShowMessageBox();

      // Only on Yes are all lines saved to the logger and the monitor time reset from the saved
      // setting; any other answer leaves both unchanged.
      if (export == MessageBoxResult.Yes) {
        chart.SaveToLoggerAll();
        MonitorTime = Settings.Default.Monitor_MonitorTime;
      }
    }

    /// <summary>
    /// Can record
    /// </summary>
    /// <returns></returns>
    private bool CanRecord() {
      // Recording can only be started from the stopped state and only when not already recording.
      if (MonitorState == DCTMonitoringState.STOPPED) {
        return !RecordingEnabled;
      }

      return false;
    }

    /// <summary>
    /// Clears the chart
    /// </summary>
    private void ClearChart() => chart.Clear();

    /// <summary>
    /// Handles the enable disable state of the autoscroll
    /// </summary>
    private void ToggleAutoscroll() {
      chart.EnableAutoscroll = !chart.EnableAutoscroll;
    }

    /// <summary>
    /// Can show the menu item
    /// </summary>
    /// <returns></returns>
    private bool SyncAutoscrollChecked() {
      if (chart != null) {
        AutoscrollCheckBox.IsChecked = chart.EnableAutoscroll;
      }

      // Offline drives report false, which disables the autoscroll menu item; the check box is
      // still synced first.
      if (drive != null) {
        if (drive.DriveProperties.Type == DriveType.Offline) {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Resets the zoom of the chart
    /// </summary>
    private void ResetZoom() => chart.ResetZoom();

    /// <summary>
    /// Checks if the chart has finished zooming
    /// </summary>
    /// <returns></returns>
    private bool IsZoomComplete() => chart != null && chart.IsZoomingDone;

    /// <summary>
    /// handles the zoom fit for the monitored signals
    /// </summary>
    private void RefreshChartView() {
      // Rulers are redrawn after the zoom fit because their positions depend on the visible range.
      chart.ZoomAll();
      UpdateRulers(null);
    }

    /// <summary>
    /// Handles the enable disable state of diagram hor ruler
    /// </summary>
    private void ToggleHorizontalRulers() {
      chart.EnableHorizontalRulers = !chart.EnableHorizontalRulers;
      UpdateRulers(null);
    }

    /// <summary>
    /// Can show the menu item
    /// </summary>
    /// <returns></returns>
    private bool SyncHorizontalRulersChecked() {
      if (chart != null) {
        HorizontalRulersCheckBox.IsChecked = chart.EnableHorizontalRulers;
      }

      return true;
    }

    /// <summary>
    /// Handles the enable disable state of diagram ver ruler
    /// </summary>
    private void ToggleVerticalRulers() {
      chart.EnableVerticalRulers = !chart.EnableVerticalRulers;
      UpdateRulers(null);
    }

    /// <summary>
    /// Can show the menu item
    /// </summary>
    /// <returns></returns>
    private bool SyncVerticalRulersChecked() {
      if (chart != null) {
        MarkerCheckBox.IsChecked = chart.EnableVerticalRulers;
      }

      return true;
    }

    /// <summary>
    /// shows as value change
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ctxViewValueAsExecute( object sender, ExecutedRoutedEventArgs e ) {
      // Left unhandled so the routed command can still reach other handlers after the display
      // format is set.
      e.Handled = false;
      if ((e.Command as RoutedCommand) != null) {
        RoutedCommand command = e.Command as RoutedCommand;
        // Every selected signal gets the same format; a command name other than Hex, Bin or Dec
        // changes nothing.
        for (int i = 0; i < signalList.SelectedItems.Count; i++) {
          MonitorSignal msig = signalList.SelectedItems[i] as MonitorSignal;
          if (msig != null) {
            if (command.Name == "Hex") {
              msig.ShowValue = ShowValueType.HEX;
            } else if (command.Name == "Bin") {
              msig.ShowValue = ShowValueType.BIN;
            } else if (command.Name == "Dec") {
              msig.ShowValue = ShowValueType.DEC;
            }
          }
        }
      }
    }

    /// <summary>
    /// Each selected signal first clears scaling on all signals and then turns its own on, so after
    /// the loop only the last selected signal keeps Scale set.
    /// </summary>
    private void ScaleSelectedSignals() {
      for (int i = 0; i < signalList.SelectedItems.Count; i++) {
        MonitorSignal monitorSignal = signalList.SelectedItems[i] as MonitorSignal;
        if (monitorSignal != null) {
          monitorSignal.TurnOffScaleAll();
          monitorSignal.Scale = true;
          RefreshDriveProperties();
        }
      }
    }

    /// <summary>
    /// Remove lines from the monitor
    /// </summary>
    private void MoveSelectedSignalsToGroup() {
      // The selection is copied to a list first because removing signals from the group changes
      // signalList.SelectedItems while it is being walked.
      IEnumerable<object> enumerable = signalList.SelectedItems.Cast<object>();
      var itemsToDelete = enumerable.Select(o => o as MonitorSignal).ToList();

      foreach (MonitorSignal signal in itemsToDelete) {
        // The index is read before the signal is removed, so the cursor text box at the same
        // position is dropped and the two lists stay aligned.
        int index = signalList.Items.IndexOf( signal );
        chart.RemoveLine(signal.Line);
        cursorTracker.RemoveTextBoxAt(index);

        // While recording, the recorder is told about the removed signal so its parameters match
        // what is still plotted.
        if (RecordingEnabled && continuousMonitor != null) {
          bool remSig = continuousMonitor.Update(signal.MonitoringParameters(true));
        }

        bool removed = MonitorSignalGroup.MonitorSignals.Remove(signal);
        chartUpdater.NotifySignalsChanged();
      }

      // The snapshot is retaken after removal so later reorders copy back the remaining signals in
      // their displayed order.
      SnapshotSignalList();
      UpdateMonitorSignals();
      RefreshDriveProperties();

      // With no signals left there is nothing to plot, so monitoring stops.
      if (MonitorSignalGroup.MonitorSignals.Count == 0) {
        StopMonitoring();
      }
    }

    /// <summary>
    /// Remove lines from the monitor
    /// </summary>
    private void MoveSelectedSignals() {
      MoveSelectedSignalsToGroup();
    }

    /// <summary>
    /// Can Remove
    /// </summary>
    /// <returns></returns>
    private bool IsNoSignalSelected() => signalList.SelectedItem != null;

    /// <summary>
    /// Moves the selected item by a step
    /// </summary>
    /// <param name="upOrDown"></param>
    private void ReorderSelectedSignal( bool upOrDown) {
      MonitorSignal msig = signalList.SelectedItem as MonitorSignal;

      ColumnSorter.ResetSorting(signalList);

      // When a snapshot of the displayed order exists, each signal is removed and re-added in that
      // order, so the group collection takes on the order the user last saw before the step is
      // applied.
      if (signalItems != MonitorSignalGroup.MonitorSignals) {
        foreach (MonitorSignal signal in signalItems) {
          bool removed = MonitorSignalGroup.MonitorSignals.Remove(signal);
          MonitorSignalGroup.MonitorSignals.Add(signal);
        }

        // From here on the snapshot and the group collection are the same object, so later moves
        // skip the copy-back.
        signalItems = MonitorSignalGroup.MonitorSignals;
      }

      // Move is applied to MonitorSignalGroup.MonitorSignals, not the sorted view, so the sort is
      // reset and the list order copied back first; CanMoveSelectedSignal guards the index against
      // running off either end.
      int index = MonitorSignalGroup.MonitorSignals.IndexOf(msig);
      MonitorSignalGroup.MonitorSignals.RemoveAt(index);

      if (upOrDown) {
        MonitorSignalGroup.MonitorSignals.Insert(--index, msig);
      } else {
        MonitorSignalGroup.MonitorSignals.Insert(++index, msig);
      }

      signalList.SelectedItem = msig;
      signalList.ScrollIntoView(msig);
      RefreshDriveProperties();
    }

    /// <summary>
    /// Keeps a copy of the listed monitor signals in their current order
    /// </summary>
    private void SnapshotSignalList() {
      signalItems = new ObservableCollection<MonitorSignal>();

      foreach (object item in signalList.Items) {
        signalItems.Add((MonitorSignal) item);
      }
    }

    /// <summary>
    /// Gets the informationof if it is possible to move the monitor signal
    /// </summary>
    /// <param name="up"></param>
    /// <returns></returns>
    private bool CanMoveSelectedSignal(bool up) {

      bool retval = false;
      if (signalList != null) {
        if (signalList.Items.Count > 1) {
          if (signalList.SelectedItems.Count == 1) {
            if (signalList.SelectedItem != null) {
              MonitorSignal msig = signalList.SelectedItem as MonitorSignal;
              // With no snapshot yet, the group collection itself serves as the reference order.
              if (signalItems == null) {
                signalItems = MonitorSignalGroup.MonitorSignals;
              }
              int index = signalItems.IndexOf(msig);
              if (up && index > 0) {
                retval = true;
              } else if (!up) {
                // Moving down is allowed only while the signal is not last; an index of -1 (signal
                // not found) also passes this test.
                if (index < (signalList.Items.Count - 1)) {
                  retval = true;
                }
              }
            }
          }
        }
      }

      return retval;
    }

    /// <summary>
    /// Hides the signal list
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void HideButton_Checked(object sender, RoutedEventArgs e) {
      // The list's current height is stored before collapsing its row to zero so unchecking can
      // restore the size the user had.
      listColumnWidth = new GridLength(chartGrid.RowDefinitions[2].ActualHeight);
      chartGrid.RowDefinitions[2].Height = new GridLength(0);
      // The splitter is disabled so the zero-height row cannot be dragged open while hidden.
      ChartSplitter.IsEnabled = false;
      e.Handled = true;
      HideToggleButton.Content = localizer.LookupText("DCT.strShow");
    }

    /// <summary>
    /// Shows the signal list again
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void HideButton_Unchecked(object sender, RoutedEventArgs e) {
      chartGrid.RowDefinitions[2].Height = listColumnWidth;
      ChartSplitter.IsEnabled = true;
      e.Handled = true;
      HideToggleButton.Content = localizer.LookupText("DCT.strHide");
    }

    /// <summary>
    /// Opens or closes the signal selection
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnAddSignal_Click(object sender, RoutedEventArgs e) {
      // Acts as a toggle: a visible editor is collapsed with its type selector, otherwise both are
      // shown, and the toggle button is kept in step.
      if (SignalEditorPanel.Visibility == Visibility.Visible) {
        AddSignalToggleButton.IsChecked = false;
        SignalEditorPanel.Visibility = Visibility.Collapsed;
        SignalTypeComboBox.Visibility = Visibility.Collapsed;
        return;
      }

      AddSignalToggleButton.IsChecked = true;
      SignalEditorPanel.Visibility = Visibility.Visible;
      SignalTypeComboBox.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Called when the signal type changed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void comboTypes_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      FillItemsSource(SignalTypeComboBox, SignalEditorPanel);
      e.Handled = true;
    }
  }
}
