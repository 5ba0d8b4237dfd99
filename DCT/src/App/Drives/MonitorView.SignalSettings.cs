/*
 * Keeps a chart's signal list, its axes and an optional recorder in step while signals are added,
 * swapped, cleared or loaded from saved settings. AddSignal wires a signal's change events and
 * gives it an axis; OnSignalItemSelected swaps a signal in place, reusing its chart line;
 * RefreshSignals tears all of it down and starts an empty group. The three loaders follow one
 * order: set Initializing, reset through RefreshSignals, show the wait cursor, load through a
 * DocumentStore, record axisKind, copy the group's sampling interval into Settings, apply display
 * settings, and clear Initializing in a finally block.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting.Contexts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;
using DCT;
using DCT.Monitoring;
using Microsoft.Win32;
using Monitor;
using VFC.CommInterfaces;
using VFC.CommUtils;
using System.IO;
using FileHandler.DCTArchiveFile;
using System.Xml;
using System.Xml.Serialization;
using Utils.GUI.Common.Controls;
using System.Collections.Specialized;
using System.Windows.Threading;
using Utils.GUI.Trending.AsyncWriter;
using System.Windows.Media.Effects;
using Utils.GUI.Trending.Base;

namespace App.Drives
{
    public partial class MonitorView : LiveUserControlBase, IMonitorSignalHost, IDataBindings, IPrintableView
    {

        #region MonitoringMethods

        public void AddSignal(MonitorSignal sigItem)
        {
            // The four change events are hooked before the axis exists, so later edits to scale,
            // color, range or visibility reach the chart through the OnSignal handlers.
            sigItem.ScaleChanged += OnSignalScaleChanged;
            sigItem.ColorChanged += OnSignalColorChanged;
            sigItem.RangeChanged += OnSignalRangeChanged;
            sigItem.VisibilityChanged += OnSignalVisibilityChanged;

            // The axis starts at the signal's Min/Max, and its color, visibility and autoscale are
            // copied once from the signal; after that only the event handlers keep them in step.
            sigItem.Line = chart.AddNewAxis(sigItem.Min, sigItem.Max);
            sigItem.Line.LineColor = sigItem.Color;
            sigItem.Line.Visible = sigItem.IsVisible;
            sigItem.Line.Autoscale = sigItem.Scale;

            // The signal joins the group before SnapshotSignalList and RegisterSignalSymbol run,
            // so both see it.
            MonitorSignalGroup.MonitorSignals.Add(sigItem);

            SnapshotSignalList();

            RegisterSignalSymbol(sigItem);

            ((UIElement)chart).UpdateLayout();
            // Layout is updated before the updater is told, so the chart has its new axis measured
            // when the updater next reacts.
            chartUpdater.NotifySignalsChanged();
        }

        /// <summary>
        /// Starts the recording / logging of the specified signal.
        /// </summary>
        /// <param name="monitorSignal">The signal to be recorded.</param>
        private bool WriteSample(MonitorSignal monitorSignal, int signalItemIndex = 0)
        {
            // Returns true whenever nothing needs writing, that is when recording is off or no
            // continuous monitor exists; it returns false only when the signal has no parent drive
            // (reported) or the writer rejects the item (notified). signalItemIndex picks which
            // item GetMonitorSignalItem hands to the writer.
            if (RecordingEnabled)
            {
                if (this.continuousMonitor != null)
                {
                    if (monitorSignal.ParentDrive == null)
                    {
                        ErrorLog.Report(new LogEntry("Parent drive is NULL - no recording initiated",
                                                     LogEntry.LogSeverity.Error));
                        return false;
                    }

                    if (!this.continuousMonitor.Write(monitorSignal.GetMonitorSignalItem(signalItemIndex)))
                    {
                        ErrorLog.Notify(new LogEntry("Adding the parent drive failed - no recording initiated",
                                                     LogEntry.LogSeverity.Error));
                        return false;
                    }
                }
            }

            return true;
        }

        public void RefreshSignals()
        {
            // Monitoring is stopped and the writer closed first, so no sample lands on an axis
            // that is about to be removed.
            if (MonitorState != EMonitorState.Stopped)
            {
                StopMonitoring();
            }

            if (RecordingEnabled && continuousMonitor != null)
            {
                CloseWriter();
            }

            foreach (var item in MonitorSignalGroup.MonitorSignals)
            {
                chart.RemoveAxis(item.Line);
                // One cursor text box is removed per signal, always at index 0, so the list shifts
                // forward each time; with three signals the first three boxes go.
                cursorTracker.RemoveTextBoxAt(0);
            }

            // A new group object replaces the old one instead of being cleared, so signalList must
            // be pointed at the new collection next or it would keep showing the old signals.
            MonitorSignalGroup = new MonitorSignalGroup(drive.CommunicationSettings.TargetInfo);

            signalList.ItemsSource = MonitorSignalGroup.MonitorSignals;

            chart.SetAllLogsToZero();
            MonitorTime = 0.0;

            isReadOnly = false;
            SaveColumnsFromView();
        }

        public bool CanStart()
        {
            // CanStart and CanStop test the same state the opposite way, so exactly one of them is
            // true at any time.
            return MonitorState == EMonitorState.Stopped;
        }

        public bool CanStop()
        {
            return MonitorState != EMonitorState.Stopped;
        }
        
        #endregion MonitoringMethods



        public void LoadSettingsFromArchive(DCTFileVersion0 logFile)
        {
            try
            {
                Initializing = true;

                MonitorSignalGroup dMS = null;

                // Autoscroll is turned off before loading here, while the stream and file loaders
                // turn it off only after loading.
                chart.EnableAutoscroll = false;


                // Only version 2 archives carry serialized monitoring settings; for older versions
                // dMS stays null.
                if (logFile is DCTFileVersion2)
                {
                    //Get monitoring settings
                    byte[] settings = ((DCTFileVersion2)logFile).MonitoringSettings;

                    try
                    {
                        var ser = new XmlSerializer(typeof(DCT.Monitoring.Settings.MonitoringSettings));

                        TextReader tr = new StreamReader(new MemoryStream(settings));
                        // DTD processing is prohibited and no XmlResolver is set, so the reader
                        // neither processes DTDs nor resolves external entities.
                        var monSettings = (DCT.Monitoring.Settings.MonitoringSettings)ser.Deserialize(
                            XmlReader.Create(tr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));

                        tr.Close();

                        // Only the first drive's signal group is used; an empty DriveSettings list
                        // throws here, is logged below, and leaves dMS null with the drive's
                        // target info unchanged.
                        dMS = monSettings.DriveSettings[0].MonitoringSignals;

                        //Set target Info (connectorID (IP:port) and remotePath) in Communication Settings
                        drive.CommunicationSettings.TargetInfo = dMS.TargetInfo;

                        // Marks the settings as read; a successful LoadSignalGroup below overrides
                        // this with ImportWell.
                        axisKind = DocumentStore.DataSource.ImportDCT;
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorWithFormat(
                                "The file contained settings of an incompatible (old) version and thus could not be loaded. Error: {0}",
                                ex.Message);
                    }

                }


                IArchiveEntry displayFile;
                if ((displayFile = logFile.MonitoringFile) != null)
                {
                    try
                    {
                        // RefreshSignals builds its new group from
                        // drive.CommunicationSettings.TargetInfo, so calling it after the settings
                        // were parsed gives the fresh group the archive's target info.
                        RefreshSignals();

                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                        var rService = new DocumentStore(drive, this);

                        // dMS is passed even when it is null, that is when the archive had no
                        // readable settings.
                        if (rService.LoadSignalGroup(new MemoryStream(displayFile.Content), dMS))
                        {
                            axisKind = DocumentStore.DataSource.ImportWell;
                        }
                        GC.Collect();

                        // The interval is read from MonitorSignalGroup after loading, so Settings
                        // follows whatever the loaded group holds.
                        Settings.SampleInterval = MonitorSignalGroup.SamplingInterval;

                        ApplyDisplaySettings();
                        isReadOnly = false;
                    }
                    finally
                    {
                        // The cursor is restored even when loading throws; the exception still
                        // goes on to the outer finally, which clears Initializing.
                        Mouse.OverrideCursor = null;
                    }
                }
                else
                {
                    // The signal group is applied only when the archive held readable settings.
                    if (dMS != null)
                    {
                        // This branch skips RefreshSignals, so the target info and signals go into
                        // the group that is already shown.
                        MonitorSignalGroup.TargetInfo = dMS.TargetInfo; //set target info even if empty
                        ApplySignalGroup(dMS);
                    }

                    // The information entry is reported whether or not the archive's settings were
                    // applied.
                    ErrorLog.Report(new LogEntry(
                                        AppSettings.MessageCatalog.Translate(
                                            "The loaded file does not contain LogViewer signal information."),
                                        drive.DriveName, LogEntry.LogSeverity.Information));
                }
            }
            finally
            {
                Initializing = false;
            }

       }

        public void LoadSettingsFromStream(Stream logFile)
        {
            try
            {
                Initializing = true;
                // A null stream loads nothing, but autoscroll is still turned off and the view
                // made editable below.
                if (logFile != null)
                {
                    try
                    {
                        RefreshSignals();

                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                        var rService = new DocumentStore(drive, this);
                        // No separate settings are passed, so the group comes from the stream
                        // alone; a true result marks the source as ImportDCT and a false one
                        // leaves axisKind unchanged.
                        if (rService.LoadSignalGroup(logFile, null))
                        {
                            axisKind = DocumentStore.DataSource.ImportDCT;
                        }
                        GC.Collect();

                        Mouse.OverrideCursor = null;

                        Settings.SampleInterval = MonitorSignalGroup.SamplingInterval;

                        ApplyDisplaySettings();
                    }
                    catch (Exception ex)
                    {
                        // The wait cursor is cleared before the exception leaves the method;
                        // Initializing is still reset by the outer finally.
                        Mouse.OverrideCursor = null;
                        throw ex;
                    }
                }

                chart.EnableAutoscroll = false;
                isReadOnly = false;
            }
            finally
            {
                Initializing = false;
            }
        }

        public void LoadSettingsFromSource(string fileName, DocumentStore.DataSource importOption)
        {
            try
            {
                Initializing = true;
                // A null or empty name skips loading, but autoscroll and the read-only flag are
                // still set below.
                if (!string.IsNullOrEmpty(fileName))
                {
                    try
                    {
                        RefreshSignals();

                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                        var rService = new DocumentStore(drive, this);
                        // Any option other than ImportDCT or ImportWell loads nothing after the
                        // reset, yet the sampling interval and display settings are still applied.
                        if (importOption == DocumentStore.DataSource.ImportDCT)
                        {
                            if (rService.LoadSignalGroup(fileName))
                            {
                                axisKind = DocumentStore.DataSource.ImportDCT;
                            }
                        }
                        else if (importOption == DocumentStore.DataSource.ImportWell)
                        {
                            // A failed well load throws; the catch below restores the cursor and
                            // rethrows it to the caller. The cast throws if driveInfo does not
                            // implement ILogger2.
                            if (!rService.LoadArchiveSource(fileName, new ArchiveReader((ILogger2)driveInfo)))
                            {
                                GC.Collect();
                                throw new Exception("Well file loading failed!");
                            }
                            GC.Collect();
                            axisKind = DocumentStore.DataSource.ImportWell;
                        }
                        GC.Collect();

                        Mouse.OverrideCursor = null;

                        Settings.SampleInterval = MonitorSignalGroup.SamplingInterval;

                        ApplyDisplaySettings();
                    }
                    catch (Exception ex)
                    {
                        Mouse.OverrideCursor = null;
                        throw ex;
                    }
                }

                chart.EnableAutoscroll = false;
                isReadOnly = false;
            }
            finally
            {
                Initializing = false;
            }
        }

        #region UIHandlers
        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only added columns cause the column layout to be saved; removals, moves and resets
            // are ignored.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                SaveColumnsFromView();
            }
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Thumb senderAsThumb = e.OriginalSource as Thumb;
            GridViewColumnHeader header = senderAsThumb.TemplatedParent as GridViewColumnHeader;
            if (header == null) return;
            // Any column dragged below 80 units is pushed back to 80; drags whose thumb is not
            // inside a column header are ignored.
            if (header.Column.ActualWidth < 80)
                header.Column.Width = 80;
        }

        private void SignalEditingKeyUp(object sender, KeyEventArgs e)
        {
            // Enter or E ends editing for every signal and unhooks both combos, so the handlers
            // are hooked afresh the next time a signal type is picked.
            if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.E)
            {
                foreach (MonitorSignal sigItem in MonitorSignalGroup.MonitorSignals)
                {
                    if (sigItem.SignalListItemCombo != null)
                        ((Selector)sigItem.SignalListItemCombo).SelectionChanged -= OnSignalItemSelected;
                    if (sigItem.SignalListTypeCombo != null)
                        sigItem.SignalListTypeCombo.SelectionChanged -= SignalListTypeCombo_SelectionChanged;
                    sigItem.IsEditing = false;
                }
            }
        }

        private void SignalListTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marking the event handled stops the selection change from bubbling to parent
            // selectors.
            e.Handled = true;
            MonitorSignal synchronizedMonSignal = ((ComboBox)sender).DataContext as MonitorSignal;
            if (synchronizedMonSignal != null)
            {
                logger.Debug("Editing started on signal: " + synchronizedMonSignal.Name);
                FillItemsSource(synchronizedMonSignal.SignalListTypeCombo, synchronizedMonSignal.SignalListItemCombo);

                // Unhooking before hooking keeps a single ItemSelected handler however often the
                // type is changed.
                synchronizedMonSignal.SignalListItemCombo.ItemSelected -= OnSignalItemSelected;
                synchronizedMonSignal.SignalListItemCombo.ItemSelected += OnSignalItemSelected;
            }
        }

        private void OnSignalItemSelected(object sender, object selectedItem)
        {
            IItemLocation selectedCombo = selectedItem as IItemLocation;
            if (selectedCombo != null)
            {
                MonitorSignal monSignal = ((ComboBox) sender).DataContext as MonitorSignal;
                // The signal's list position is kept so the replacement can take the same slot
                // below.
                int index = MonitorSignalGroup.MonitorSignals.IndexOf(monSignal);

                // Index 0 is treated as the reference signal and cannot be swapped; the selection
                // is dropped with a warning.
                if (index == 0)
                {
                    ErrorLog.Notify(new LogEntry("Changing reference signals is not supported" + monSignal.Name,
                                                 LogEntry.LogSeverity.Warning));
                    return;
                }

                if (RecordingEnabled && continuousMonitor != null)
                {
                    // While recording, the outgoing signal's item is handed to the recorder's
                    // Update before the signal is replaced.
                    bool removed = this.continuousMonitor.Update(monSignal.GetMonitorSignalItem(true));
                }

                LineRef line = monSignal.Line;
                // The old signal's points are cleared because the same LineRef is handed to the
                // replacement, whose data must start on an empty line.
                line.ClearPoints();

                MonitorSignal newMonSignal = null;
                if (selectedCombo is ItemNode)
                {
                    if (((ItemNode) selectedCombo).Item != null)
                    {
                        newMonSignal = new MonitorSignal(((ItemNode) selectedCombo).Item, line);
                    }
                }
                else if (selectedCombo is VariableNode)
                {
                    newMonSignal = new MonitorSignal(((VariableNode) selectedCombo).Variable, drive,
                                                     line);
                }

                if (newMonSignal != null)
                {
                    logger.Debug("Editing finished on signal: " + newMonSignal.Name);

                    newMonSignal.Line = line;
                    // Only the color is carried over from the old signal, so the chart line keeps
                    // its color; the other display values are whatever the new signal holds.
                    newMonSignal.Color = monSignal.Color;

                    newMonSignal.SignalListTypeCombo = monSignal.SignalListTypeCombo;
                    newMonSignal.SignalListItemCombo = monSignal.SignalListItemCombo;

                    // Replacing at the same index keeps the list order, so the reference signal
                    // stays first.
                    MonitorSignalGroup.MonitorSignals[index] = newMonSignal;

                    newMonSignal.ScaleChanged += OnSignalScaleChanged;
                    newMonSignal.ColorChanged += OnSignalColorChanged;
                    newMonSignal.RangeChanged += OnSignalRangeChanged;
                    newMonSignal.VisibilityChanged += OnSignalVisibilityChanged;

                    if (RecordingEnabled && continuousMonitor != null)
                    {
                        bool added = this.continuousMonitor.Write(newMonSignal.GetMonitorSignalItem());
                    }
                }

                monSignal.IsEditing = false;

                // The old signal still points at the shared line, so this clears the same LineRef
                // again.
                monSignal.Line.ClearPoints();

                // The discarded signal's handlers are removed so it can no longer drive the chart.
                // When no replacement was built, the old signal stays in the list but loses these
                // handlers.
                monSignal.ScaleChanged -= OnSignalScaleChanged;
                monSignal.ColorChanged -= OnSignalColorChanged;
                monSignal.RangeChanged -= OnSignalRangeChanged;
                monSignal.VisibilityChanged -= OnSignalVisibilityChanged;

                SnapshotSignalList();
                UpdateMonitorSignals();
                RefreshDriveProperties();

                ((UIElement)chart).UpdateLayout();
                chartUpdater.NotifySignalsChanged();
            }
        }

        private void UpdateRulers(RulerChangeArgs aMode)
        {
            foreach (MonitorSignal item in MonitorSignalGroup.MonitorSignals)
            {
                // Each signal's nearest chart points at the four ruler kinds are stored; left and
                // right are kept as strings, top and bottom as the values GetNearestPoint returns.
                item.RulerLeft = chart.GetNearestPoint(item.Line, RulerKind.Left).ToString();
                item.RulerRight = chart.GetNearestPoint(item.Line, RulerKind.Right).ToString();
                item.RulerTop = chart.GetNearestPoint(item.Line, RulerKind.Top);
                item.RulerBottom = chart.GetNearestPoint(item.Line, RulerKind.Bottom);
            }
        }
        #endregion UIHandlers    
    }
}
