/*
 * Connects the monitoring page's WPF surface to its state. Bindable commands are created on first
 * read and then reused, and the key handlers start, pause, resume or stop monitoring according to
 * MonitorState. The signal table's column order and visibility are copied between the grid view
 * and AppSettings. The current signal group is written to and read from an XML file, and an
 * imported group is applied by re-resolving its signal addresses against the connected drive
 * before adding each signal. Counters such as colorIndex and rowLimit are shared with AddSignal
 * and NextEntryName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;
using DCT.Monitoring;
using DCT.Settings;
using GalbeVan;
using Enums = DCT.Monitoring.Enums;
using MonitorTrendSignalTableColumn = DCT.Settings.MonitoringOptions.MonitorTrendSignalTableColumn;
using Resources = DCT.Properties.Resources;

namespace App.Drives
{
    /// <summary>
    /// Represents the Monitoring page
    /// </summary>
    public partial class MonitorView : LiveUserControlBase, IMonitorSignalHost, IDataBindings, IPrintableView
    {
        #region User Commands

        /// <summary>
        /// Gets the zoom reset command.
        /// </summary>
        public ICommand ZoomResetCommand
        {
            // Creates the RelayCommand on first read and stores it in the backing field. Every
            // later read returns the same instance, so bindings and CanExecute re-queries always
            // see one object.
            get
            {
                if (_zoomResetCommand == null)
                {
                    _zoomResetCommand = new RelayCommand(ExecuteZoomReset, CanExecuteZoomReset);
                }
                return _zoomResetCommand;
            }
        }

        /// <summary>
        /// Sets the rulers to screen command.
        /// </summary>
        public ICommand RulersToScreenCommand
        {
            get
            {
                if (_rulersToScreenCommand == null)
                {
                    // Created without a can-execute callback, unlike the zoom and ruler-enable
                    // commands.
                    _rulersToScreenCommand = new RelayCommand(ExecuteRulersToScreen);
                }
                return _rulersToScreenCommand;
            }
        }

        /// <summary>
        /// Gets the horizontal rulers enable command.
        /// </summary>
        public ICommand HRulersEnableCommand
        {
            get
            {
                if (_hRulersEnableCommand == null)
                {
                    _hRulersEnableCommand = new RelayCommand(ExecuteHRulersEnable, CanExecuteHRulersEnable);
                }
                return _hRulersEnableCommand;
            }
        }

        /// <summary>
        /// Gets the vertical rulers enable command.
        /// </summary>
        public ICommand VRulersEnableCommand
        {
            get
            {
                if (_vRulersEnableCommand == null)
                {
                    _vRulersEnableCommand = new RelayCommand(ExecuteVRulersEnable, CanExecuteVRulersEnable);
                }
                return _vRulersEnableCommand;
            }
        }

        /// <summary>
        /// Gets the save snapshot command.
        /// </summary>
        public ICommand SaveSnapshotCommand
        {
            get
            {
                if (_saveSnapshotCommand == null)
                {
                    _saveSnapshotCommand = new RelayCommand(ExecuteSaveSnapshot, CanExecuteSaveSnapshot);
                }
                return _saveSnapshotCommand;
            }
        }
        /// <summary>
        /// Gets the next book mark command.
        /// </summary>
        public ICommand NextBookMarkCommand
        {
            get
            {
                if (_nextBookMarkCommand == null)
                {
                    _nextBookMarkCommand = new RelayCommand(ExecuteNextBookMark, CanExecuteNextBookMark);
                }
                return _nextBookMarkCommand;
            }
        }

        /// <summary>
        /// Gets the previous book mark command.
        /// </summary>
        public ICommand PreviousBookMarkCommand
        {
            get
            {
                if (_previousBookMarkCommand == null)
                {
                    _previousBookMarkCommand = new RelayCommand(ExecutePreviousBookMark, CanExecutePreviousBookMark);
                }
                return _previousBookMarkCommand;
            }
        }

        /// <summary>
        /// Lazily created like the commands above: the first read stores a RelayCommand in
        /// _moveItemUpCommand and later reads reuse it.
        /// </summary>
        public ICommand MoveItemUpCommand
        {
            get
            {
                if (_moveItemUpCommand == null)
                {
                    _moveItemUpCommand = new RelayCommand(ExecuteMoveItemUp, CanExecuteMoveItemUp);
                }
                return _moveItemUpCommand;
            }
        }

        /// <summary>
        /// Same lazy pattern, backed by _moveItemDownCommand and guarded by CanExecuteMoveItemDown.
        /// </summary>
        public ICommand MoveItemDownCommand
        {
            get
            {
                if (_moveItemDownCommand == null)
                {
                    _moveItemDownCommand = new RelayCommand(ExecuteMoveItemDown, CanExecuteMoveItemDown);
                }
                return _moveItemDownCommand;
            }
        }

#region REPORTING

        /// <summary>
        /// Created without a can-execute callback, so only ExecuteResetLimits decides what happens.
        /// </summary>
        public ICommand ResetLimitsCommand
        {
            get
            {
                if (_resetLimitsCommand == null)
                {
                    _resetLimitsCommand = new RelayCommand(ExecuteResetLimits);
                }
                return _resetLimitsCommand;
            }
        }
        #endregion

        /// <summary>
        /// Backed by the field _removeLineDownCommand, even though the property is
        /// RemoveLineCommand.
        /// </summary>
        public ICommand RemoveLineCommand
        {
            get
            {
                if (_removeLineDownCommand == null)
                {
                    _removeLineDownCommand = new RelayCommand(ExecuteRemoveLine, CanExecuteRemoveLine);
                }
                return _removeLineDownCommand;
            }
        }
        
        #endregion

        #region Properties

        /// <summary>
        /// Backed by columnSettings. MonitorView_KeyDown compares it with ColumnSettings.Stopped,
        /// Running and Paused to decide which transition a key triggers.
        /// </summary>
        public ColumnSettings MonitorState
        {
            get { return columnSettings; }
            private set { columnSettings = value; }
        }

        /// <summary>
        /// Gets the monitor signal group.
        /// </summary>
        public MonitorSignalGroup MonitorSignalGroup
        {
            get { return signalGroup; }
            private set { signalGroup = value; }
        }

        /// <summary>
        /// Gets the settings
        /// </summary>
        public StepSettings Settings
        {
            get { return monitorSettings; }
            private set { monitorSettings = value; }
        }
        
        /// <summary>
        /// Gets the line draw style
        /// </summary>
        public MonitoringOptions.DrawingStyle LineDrawStyle
        {
            get { return drawingStyle; }
            private set { drawingStyle = value; }
        }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public int Index
        {
            // Reads and writes the field sampleCounter directly, with no range check.
            get { return sampleCounter; }
            set { sampleCounter = value; }
        }

        /// <summary>
        /// Gets or sets the monitor time.
        /// </summary>
        /// <value>
        /// The monitor time.
        /// </value>
        public double MonitorTime
        {
            // Reads and writes the field scaleFactor directly.
            get { return scaleFactor; }
            set { scaleFactor = value; }
        }

        #endregion

        #region UI elements events

        /// <summary>
        /// Handles the KeyDown event of the signal list.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void listSignals_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Delete moves the selected signals rather than deleting them outright. Marking the
            // event handled stops later handlers on the route from reacting to the same key press.
            if (e.Key == Key.Delete)
            {
                MoveSelectedSignalsToGroup();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Sets the type of the vertical rulers value.
        /// </summary>
        private bool VerticalRulersPositioningAbsolute
        {
            get
            {
                return lassoAllowed;
            }

            set
            {
                lassoAllowed = value;
                // True selects RulerValueMode.Real on the chart's vertical rulers and false
                // selects RulerValueMode.Threshold. The flag is stored in lassoAllowed, so that
                // field and the ruler mode always change together.
                if (lassoAllowed)
                {
                    MonitorControl.VerticalRulerValueMode = RulerValueMode.Real;
                }
                else
                {
                    MonitorControl.VerticalRulerValueMode = RulerValueMode.Threshold;
                }

            }
        }

        /// <summary>
        /// Handles the MonitorView keyboard events.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        public void MonitorView_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

            // In WPF, Key.Enter and Key.Return are the same enum value, so one Enter press reaches
            // both this branch and the next one. When monitoring is stopped and runnable, the
            // return after StartMonitoring keeps the pause toggle from also firing.
            if (e.Key == Key.Enter) // Start monitoring
            {
                if (MonitorState == ColumnSettings.Stopped)
                {
                    if (IsRunnable())
                    {
                        StartMonitoring();
                        return;
                    }
                }
            }
            // Only reached when the start branch did not return, for example when monitoring is
            // already Running or Paused. In that case Enter toggles between those two states.
            if (e.Key == Key.Return) // Pause or resume monitoring
            {
                if (MonitorState == ColumnSettings.Running || MonitorState == ColumnSettings.Paused)
                {
                    ToggleMonitoring();
                    return;
                }
            }
            if (e.Key == Key.Escape) // Stop monitoring
            {
                // Escape stops monitoring from any state other than Stopped, so pressing it while
                // already stopped does nothing.
                if (MonitorState != ColumnSettings.Stopped) StopMonitoring();
            }
        }
        
        private void LoadColumnsIntoView()
        {
            // The view is rebuilt only when the stored column list has exactly columnsCount
            // entries. With a different count, such as after SaveColumnsFromView stored fewer
            // columns, the grid keeps its current columns.
            if (AppSettings.AppConfig.MonitorOptions.MonitorTrendSignalTableColumns.Count == columnsCount)
            {
                GridView view = signalList.View as GridView;
                // Clearing first means the columns are added back in the order stored in settings,
                // which is how a saved column order is restored.
                view.Columns.Clear();

                foreach (MonitorTrendSignalTableColumn colPref in AppSettings.AppConfig.MonitorOptions.MonitorTrendSignalTableColumns)
                {
                    GridViewColumn col = CreateColumnFor(colPref);
                    // A setting whose column kind has no mapping in CreateColumnFor returns null
                    // and is skipped, so the rebuilt grid can end up with fewer columns than the
                    // settings list.
                    if (col != null)
                    {
                        view.Columns.Add(col);
                    }
                }
            }
        }

        private void ApplyColumnVisibility()
        {
            foreach (MonitorTrendSignalTableColumn colPref in AppSettings.AppConfig.MonitorOptions.MonitorTrendSignalTableColumns)
            {
                GridViewColumn col = null;
                // Only hidden preferences are processed; visible columns are left untouched.
                if (!colPref.Visible)
                {
                    col = CreateColumnFor(colPref);
                    if (col is VisibilityGridViewColumn)
                    {
                        (col as VisibilityGridViewColumn).Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private GridViewColumn CreateColumnFor(MonitorTrendSignalTableColumn column)
        {
            GridViewColumn gridColumn = null;
            // Maps each column kind to one of the view's existing signalValueLabel column fields
            // rather than constructing a new column, so repeated calls return the same
            // GridViewColumn instance for a given kind.
            switch (column.Column)
            {
                case MonitoringOptions.TrendSignalTableColumn.ColumnActual:
                    gridColumn = signalValueLabel06;
                    break;
                case MonitoringOptions.TrendSignalTableColumn.ColumnAutoscale:
                    gridColumn = signalValueLabel10;
                    break;
                case MonitoringOptions.TrendSignalTableColumn.ColumnBottomRuler:
                    gridColumn = signalValueLabel15;
                    break;
                case MonitoringOptions.TrendSignalTableColumn.ColumnColor:
                    gridColumn = signalValueLabel02;
                    break;
                case MonitoringOptions.TrendSignalTableColumn.ColumnRulerDeltaY:
                    gridColumn = signalValueLabel16;
                    break;
                case MonitoringOptions.TrendSignalTableColumn.ColumnId:
                    gridColumn = signalValueLabel04;
                    break;
                case MonitoringOptions.TrendSignalTableColumn.ColumnLeftRuler:
                    gridColumn = signalValueLabel11;
                    break;
                case MonitoringOptions.TrendSignalTableColumn.ColumnMax:
                    gridColumn = signalValueLabel09;
                    break;
                case MonitoringOptions.TrendSignalTableColumn.ColumnMin:
                    gridColumn = signalValueLabel08;
                    break;
                case MonitoringOptions.TrendSignalTableColumn.ColumnName:
                    gridColumn = signalValueLabel05;
                    break;
                case MonitoringOptions.TrendSignalTableColumn.ColumnRightRuler:
                    gridColumn = signalValueLabel12;
                    break;
                case MonitoringOptions.TrendSignalTableColumn.ColumnRulerDeltaX:
                    gridColumn = signalValueLabel13;
                    break;
                case MonitoringOptions.TrendSignalTableColumn.ColumnTopRuler:
                    gridColumn = signalValueLabel14;
                    break;
                case MonitoringOptions.TrendSignalTableColumn.ColumnVisible:
                    gridColumn = signalValueLabel01;
                    break;
                case MonitoringOptions.TrendSignalTableColumn.ColumnType:
                    gridColumn = signalValueLabel03;
                    break;
                case MonitoringOptions.TrendSignalTableColumn.ColumnUnit:
                    gridColumn = signalValueLabel07;
                    break;
                // Any kind not listed above yields null, which callers treat as "no column".
                default:
                    gridColumn = null;
                    break;
            }
            return gridColumn;
        }

        /// <summary>
        /// Saves the columns of the signal list and their visibility to the settings.
        /// </summary>
        private void SaveColumnsFromView()
        {
            // The stored list is cleared before the loop, so settings afterwards mirror the
            // current grid order exactly. If no grid column is a SignalRowControl, the list stays
            // empty.
            AppSettings.AppConfig.MonitorOptions.MonitorTrendSignalTableColumns.Clear();
            GridView view = signalList.View as GridView;
            for (int i = 0; i < view.Columns.Count; i++)
            {
                GridViewColumn column = view.Columns[i];
                // Columns that are not SignalRowControl are not saved at all, so they cannot be
                // restored by LoadColumnsIntoView.
                if (column is SignalRowControl)
                {
                    MonitoringOptions.TrendSignalTableColumn columnType = ((SignalRowControl)column).Column;
                    // Each saved entry records the column kind plus a visible flag taken from the
                    // column's current Visibility. Collapsed or Hidden both store false.
                    if (((VisibilityGridViewColumn)column).Visibility == Visibility.Visible)
                    {
                        AppSettings.AppConfig.MonitorOptions.MonitorTrendSignalTableColumns.Add(new MonitorTrendSignalTableColumn(columnType, true));
                    }
                    else
                    {
                        AppSettings.AppConfig.MonitorOptions.MonitorTrendSignalTableColumns.Add(new MonitorTrendSignalTableColumn(columnType, false));
                    }
                }
            }
        }

        #endregion

#region Persistence
        private void UpdateMonitorSignals()
        {
            try
            {
                // An empty group returns early, before the recording update and before
                // SaveSignalGroup, so an empty group never overwrites the file at
                // defaultGroupPath.
                if (MonitorSignalGroup.MonitorSignals.Count == 0) return;

                // Continuous recording is fed only when RecordingEnabled is set and
                // continuousMonitor exists. Each signal passes its own list index to
                // GetMonitorSignalReader, and the result is cast to DataSnapshot.
                if (RecordingEnabled)
                {
                    if (continuousMonitor != null)
                    {
                        for (int i = 0; i < MonitorSignalGroup.MonitorSignals.Count; i++)
                        {
                            bool status = continuousMonitor.Update((DataSnapshot)MonitorSignalGroup.MonitorSignals[i].GetMonitorSignalReader(i));
                        }
                    }
                }

                // Persists the group after any recording update. Serialization failures thrown by
                // SaveSignalGroup are caught below instead of reaching the caller.
                SaveSignalGroup(MonitorSignalGroup, defaultGroupPath);
            }

            catch (Exception ex)
            {
                // Failures are only written to the console, prefixed with the
                // MonitoringViewStatusInitDB resource text. The caller gets no error signal.
                Console.WriteLine(Resources.MonitoringViewStatusInitDB + ex.Message);
            }
        }

        /// <summary>
        /// Has no exception handling of its own, so I/O and serialization errors propagate to the
        /// caller. StreamWriter(path) replaces any existing file content at that path.
        /// </summary>
        private void SaveSignalGroup(MonitorSignalGroup configuration, string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(MonitorSignalGroup));
            TextWriter writer = new StreamWriter(path);
            serializer.Serialize(writer, configuration);
            writer.Close();

        }

        private MonitorSignalGroup LoadSignalGroup(string path)
        {
            // Stays null when the file does not exist or when reading or deserializing throws.
            // Callers therefore receive null for both "no saved group" and "unreadable group".
            MonitorSignalGroup config = null;
            try
            {
                if (File.Exists(path))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(MonitorSignalGroup));
                    TextReader reader = new StreamReader(path);
                    // Reads through an XmlReader with DTD processing prohibited and no
                    // XmlResolver. A document that contains a DTD makes Deserialize throw, which
                    // lands in the catch and yields null.
                    XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                    config = (MonitorSignalGroup)serializer.Deserialize(xmlReader);
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(Resources.MonitoringViewStatusInitDB + ex.Message);
            }

            return config;
        }

#endregion

        #region Import(s)

        private MonitorSignalGroup ResolveSignalAddresses(MonitorSignalGroup source)
        {
            // A null group is returned unchanged. Otherwise the same instance is edited in place
            // and returned.
            if (source == null)
            {
                return source;
            }

            ItemComboBoxPopulator itemPopulator = new ItemComboBoxPopulator();
            List<Item.ItemKind> itemKinds = new List<Item.ItemKind> { Item.ItemKind.Parameter, Item.ItemKind.Value };
            // Collects every Parameter and Value item under the drive's RootGroup once. Each
            // Parameter or Value signal is then matched against this list by ItemID.
            List<Item> ltsItems = itemPopulator.CollectItems(drive.RootGroup, itemKinds, true);

            SortedList<string, ItemLocation> dictFirmwareInfoItems = drive.FirmwareInformationItems();
            SortedList<string, ItemLocation> dictAppInfoItems = drive.ApplicationInformationItems();

            int signalIndex = 0;
            // Uses a while loop with a manual index because unresolved signals are removed
            // mid-walk. For example, with signals [A, B, C] where B cannot be resolved: at index 1
            // B is removed and the index drops to 0, then the shared increment brings it back to
            // 1, which now holds C.
            while (signalIndex < source.MonitorSignals.Count)
            {
                MonitorSignal selectedSignal = source.MonitorSignals[signalIndex];

                // Every signal starts marked for removal. Only a successful match in one of the
                // cases below keeps it.
                bool signalNeedsToBeRemoved = true;

                switch (selectedSignal.Type)
                {
                    case Enums.MonitorSignalType.Parameter:
                    case Enums.MonitorSignalType.Value:

                        // An ID of 0 never matches, so such a signal is dropped.
                        if (selectedSignal.ID == 0)
                            break;

                        foreach (GalbeVan.Item item in ltsItems)
                        {
                            if (selectedSignal.ID == item.ItemID)
                            {
                                // A matching item is cast to Element to copy its Module, Table and
                                // Row into the signal, and its EditableDecimals are copied too.
                                // The first match wins.
                                selectedSignal.Module = ((Element)item).Module;
                                selectedSignal.Table = ((Element)item).Table;
                                selectedSignal.Row = ((Element)item).Row;
                                selectedSignal.EditableDesimals = item.EditableDecimals;

                                signalNeedsToBeRemoved = false;
                                break;
                            }
                        }

                        break;

                    case Enums.MonitorSignalType.Firmware:
                        // Firmware signals are matched by Name, not by ID, against the drive's
                        // firmware information items. When that list is null, every Firmware
                        // signal is removed.
                        if (dictFirmwareInfoItems != null)
                        {
                            foreach (var firmwareItem in dictFirmwareInfoItems)
                            {
                                if (selectedSignal.Name == firmwareItem.Value.Name)
                                {
                                    selectedSignal.Module = firmwareItem.Value.Module;
                                    selectedSignal.Table = firmwareItem.Value.Table;
                                    selectedSignal.Row = firmwareItem.Value.Row;
                                    signalNeedsToBeRemoved = false;
                                    break;
                                }
                            }
                        }
                        break;

                    case Enums.MonitorSignalType.Application:
                        // Application signals are matched by Name against the drive's application
                        // information items, and are removed when that list is null.
                        if (dictAppInfoItems != null)
                        {
                            foreach (var appItem in dictAppInfoItems)
                            {
                                if (selectedSignal.Name == appItem.Value.Name)
                                {
                                    selectedSignal.Module = appItem.Value.Module;
                                    selectedSignal.Table = appItem.Value.Table;
                                    selectedSignal.Row = appItem.Value.Row;
                                    signalNeedsToBeRemoved = false;
                                    break;
                                }
                            }
                        }
                        break;

                    // Undefined and unrecognised signal types keep the removal flag and are always
                    // dropped.
                    case Enums.MonitorSignalType.Undefined:
                    default:
                        break;
                }

                if (signalNeedsToBeRemoved)
                {
                    bool signalRemoved = source.MonitorSignals.Remove(selectedSignal);
                    signalIndex -= 1;
                }

                signalIndex += 1;
            }

            return source;
        }

        public void ApplySignalGroup(MonitorSignalGroup trendConfiguration)
        {
            if (trendConfiguration != null)
            {

                // All later changes, including address resolution and removals, are made on the
                // object returned by ObjectCloner.Clone, not on the trendConfiguration argument.
                MonitorSignalGroup loadedGroup = ObjectCloner.Clone<MonitorSignalGroup>(trendConfiguration);
                // The group is applied only when both the MCode and the DeviceType of its
                // TargetInfo match the current group's. Any mismatch returns without changing
                // anything.
                if (MonitorSignalGroup.TargetInfo.MCode == loadedGroup.TargetInfo.MCode)
                {
                    if (MonitorSignalGroup.TargetInfo.DeviceType == loadedGroup.TargetInfo.DeviceType)
                    {
                        // The chained assignment copies the loaded sampling interval into both the
                        // current group and Settings.SampleInterval, so the two stay equal.
                        Settings.SampleInterval = MonitorSignalGroup.SamplingInterval = loadedGroup.SamplingInterval;

                        // Addresses are re-resolved only with a connected drive that has a root
                        // group and properties, and whose property Type equals the integer read
                        // from ConstantPool. Otherwise the loaded addresses are used as stored.
                        if (drive != null && drive.RootGroup != null && drive.DriveProperties != null
                            && (int)drive.DriveProperties.Type == ConstantPool.ReadInt32(20263))
                        {
                            loadedGroup = ResolveSignalAddresses(loadedGroup);
                        }

                        // The chart updater is reset before any signal is added.
                        chartUpdater.Reset();

                            // Each signal is attached to the current drive before AddSignal.
                            // colorIndex and rowLimit advance once per signal, and NextEntryName
                            // also reads rowLimit to pick labels.
                            foreach (MonitorSignal msig in loadedGroup.MonitorSignals)
                            {
                                msig.ParentDrive = drive;
                                AddSignal(msig);
                                colorIndex += 1;
                                rowLimit += 1;
                            }

                            // Display settings are applied once, after all signals have been
                            // added.
                            ApplyDisplaySettings();
                    }
                }
            }
        }

        private string NextEntryName()
        {
            // Returns the label at rowLimit and then advances it. Once rowLimit reaches the end of
            // letterLabels it wraps: with 3 labels and rowLimit 3, it resets to 0, returns
            // letterLabels[0] and leaves rowLimit at 1.
            if (rowLimit < letterLabels.Count)
            {
                return letterLabels[rowLimit++];
            }
            else
            {
                rowLimit = 0;
                return letterLabels[rowLimit++];
            }
        }
#endregion

    }
}
