/*
 * Handles sampling and recording for the monitor view. Signal change handlers copy each signal's
 * range, colour, scaling and visibility onto its chart line, then refresh the drive properties.
 * RecordSample uses MonitorState to decide where a point goes: it is drawn on the line at once, or
 * held in the shared signalPoints dictionary under a lock until FlushPendingPoints replays it.
 * While RecordingEnabled is set and InitializeWriter has created continuousMonitor, each point and
 * each trigger splitter is also written to that writer. CloseWriter finishes the writer and drops
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Utils.GUI.Trending.AsyncWriter;

namespace App.Drives
{
    public partial class MonitorView : LiveUserControlBase, IMonitorSignalHost, IDataBindings, IPrintableView
    {
        /// <summary>
        /// Updates only the first signal in the group whose Line matches. MonitorMinChanged is
        /// detached around the two assignments so OnSignalRangeChanged does not fire and reset the
        /// axis partway through. Drive properties are refreshed even when no signal matched.
        /// </summary>
        private void ApplySignalRange(LineRef line, double min, double max)
        {
            DCT.Monitoring.MonitorSignal signal;
            foreach(var monSig in this.MonitorSignalGroup.MonitorSignals)
            {
                signal = monSig;
                if (signal.Line == line)
                {
                    signal.MonitorMinChanged -= OnSignalRangeChanged;
                    signal.MonitorMin = min;
                    signal.MonitorMax = max;
                    signal.MonitorMinChanged += OnSignalRangeChanged;
                    break;
                }
            }
            RefreshDriveProperties();
        }
        /// <summary>
        /// Copies the signal's Min and Max onto its line's axis, then refreshes the drive
        /// properties.
        /// </summary>
        private void OnSignalRangeChanged(object sender)
        {
            DCT.Monitoring.MonitorSignal signal = sender as DCT.Monitoring.MonitorSignal;
            signal.Line.Axis.SetRange(signal.Min, signal.Max);
            RefreshDriveProperties();
        }
        private void OnSignalColorChanged(object sender)
        {
            DCT.Monitoring.MonitorSignal signal = sender as DCT.Monitoring.MonitorSignal;
            signal.Line.Color = signal.Color;
            RefreshDriveProperties();
        }
        private void OnSignalScaleChanged(object sender)
        {
            DCT.Monitoring.MonitorSignal signal = sender as DCT.Monitoring.MonitorSignal;
            // With Scale set, the line autoscales once now and its Autoscale flag comes from a
            // pooled constant. Otherwise the axis returns to the user's range and the flag comes
            // from a second pooled constant.
            if (signal.Scale)
            {
                signal.Line.AutoScale();
                signal.Line.Autoscale = ConstantPool.ReadInt32(20983) != 0;
            }
            else
            {
                signal.Line.Axis.SetRange(signal.UserMin, signal.UserMax);
                signal.Line.Autoscale = ConstantPool.ReadInt32(20987) != 0;
            }
            RefreshDriveProperties();
        }
        private void OnSignalVisibilityChanged(object sender)
        {
            DCT.Monitoring.MonitorSignal signal = sender as DCT.Monitoring.MonitorSignal;
            signal.Line.IsVisible = signal.IsVisible;
            RefreshDriveProperties();
        }
        /// <summary>
        /// MonitorState picks the route. One pooled state draws the point immediately, another
        /// buffers it for FlushPendingPoints, and any other state keeps it off the chart. Writing
        /// to the recorder does not depend on the state; it needs only RecordingEnabled and a
        /// non-null continuousMonitor.
        /// </summary>
        public void RecordSample(DCT.Monitoring.MonitorSignal monSig, double tValue, double yValue)
        {
            if ((int)this.MonitorState == ConstantPool.ReadInt32(20991))
            {
                monSig.Line.AddPoint(tValue, yValue);
            }
            else if ((int)this.MonitorState == ConstantPool.ReadInt32(20995))
            {
                // The lock pairs with the one in FlushPendingPoints so buffering and draining
                // never touch the dictionary at the same time. A signal gets its list on its first
                // buffered point.
                lock (this.signalPoints)
                {
                    if (!this.signalPoints.ContainsKey(monSig))
                    {
                        this.signalPoints[monSig] = new System.Collections.Generic.List<System.Windows.Point>();
                    }
                    this.signalPoints[monSig].Add(new System.Windows.Point(tValue, yValue));
                }
            }
            if (this.RecordingEnabled && continuousMonitor != null)
            {
                continuousMonitor.Write(monSig.GetSignal(), tValue, yValue);
            }
        }
        public void ResetState()
        {
            StopMonitoring();
        }
        public void StartMonitoring(DCT.Monitoring.MonitorSignal monSig)
        {
            // The splitter label joins the signal name, the localised caption and the current long
            // time, with the same pooled separator between each part.
            string text = string.Concat(monSig.Name, StringPool.ReadString(5255), localizer.LookupText(StringPool.ReadString(72597)), StringPool.ReadString(5255), System.DateTime.Now.ToLongTimeString());
            ChartSplitter splitter = null;
            if (monSig.TriggerAuto)
            {
                splitter = chart.AddSplitter(this.MonitorTime, System.DateTime.Now, text, ConstantPool.ReadInt32(21023) != 0);
            }
            else
            {
                // Any earlier trigger timer is stopped and unhooked before a new one is made, so
                // the old one cannot also fire and end monitoring.
                if (refreshTimer != null)
                {
                    refreshTimer.Stop();
                    refreshTimer.Tick -= TriggerTimer_Tick;
                }
                refreshTimer = new System.Windows.Threading.DispatcherTimer();
                // The last TimeSpan argument is milliseconds, so TriggerPostSamples sets the
                // millisecond part of the delay. The days, hours, minutes and seconds come from
                // pooled constants.
                refreshTimer.Interval = new System.TimeSpan(ConstantPool.ReadInt32(21027), ConstantPool.ReadInt32(21031), ConstantPool.ReadInt32(21035), ConstantPool.ReadInt32(21039), monSig.TriggerPostSamples);
                refreshTimer.Tick += TriggerTimer_Tick;
                refreshTimer.Start();
                // Remembered so TriggerTimer_Tick can put the signal's name in its message.
                selectedSignal = monSig;
                splitter = chart.AddSplitter(this.MonitorTime, System.DateTime.Now, text, ConstantPool.ReadInt32(21043) != 0);
            }
            // The splitter is also written into the recording as a sample. A failed write is
            // logged, not thrown.
            if (this.RecordingEnabled && continuousMonitor != null && splitter != null)
            {
                if (!continuousMonitor.Write((IChannelState)splitter.CreateSample(drive.DatabaseDrive)))
                {
                    ErrorLog.Add(new LogEntry(StringPool.ReadString(72650), (LogEntry.LogSeverity)ConstantPool.ReadInt32(21047)));
                }
            }
        }
        /// <summary>
        /// Backed by lastTickTicks. Each set raises a change notification for bindings.
        /// </summary>
        public long RealSampleRate
        {
            set
            {
                lastTickTicks = value;
                RaisePropertyChangedFor(() => RealSampleRate);
            }
            get
            {
                return lastTickTicks;
            }
        }
        /// <summary>
        /// Backed by isDirty. RecordSample and StartMonitoring write to the recorder only while
        /// this is true and continuousMonitor is non-null.
        /// </summary>
        public bool RecordingEnabled
        {
            get
            {
                return isDirty;
            }
            set
            {
                isDirty = value;
                RaisePropertyChangedFor(() => RecordingEnabled);
            }
        }
        /// <summary>
        /// The setter also notifies the colour, tooltip and percent properties, because all three
        /// are computed from BufferUsage and would otherwise show stale values.
        /// </summary>
        public long BufferUsage
        {
            set
            {
                bufferUsage = value;
                RaisePropertyChangedFor(() => BufferUsage);
                RaisePropertyChangedFor(() => BufferUsageColor);
                RaisePropertyChangedFor(() => BufferUsageToolTip);
                RaisePropertyChangedFor(() => BufferUsagePercent);
            }
            get
            {
                return bufferUsage;
            }
        }
        public System.Windows.Media.Brush BufferUsageColor
        {
            get
            {
                // The higher pooled threshold is checked first. Usage at or above it is red, at or
                // above the lower one is yellow, and anything else is green.
                if (BufferUsage >= ConstantPool.ReadInt32(21075))
                {
                    return System.Windows.Media.Brushes.Red;
                }
                else if (BufferUsage >= ConstantPool.ReadInt32(21079))
                {
                    return System.Windows.Media.Brushes.Yellow;
                }
                return System.Windows.Media.Brushes.Green;
            }
        }
        public string BufferUsageToolTip
        {
            get
            {
                // Without a localizer the tooltip is just the percent text.
                if (localizer != null)
                {
                    var toolTip = localizer.LookupText(StringPool.ReadString(72755));
                    toolTip += StringPool.ReadString(12027) + this.BufferUsagePercent;
                    return toolTip;
                }
                return this.BufferUsagePercent;
            }
        }
        public string BufferUsagePercent
        {
            get
            {
                // Below the pooled minimum, a fixed placeholder string is shown instead of the
                // number. Otherwise the number gets a pooled suffix.
                if (BufferUsage < ConstantPool.ReadInt32(21083))
                {
                    return StringPool.ReadString(72808);
                }
                return BufferUsage.ToString() + StringPool.ReadString(72815);
            }
        }
        /// <summary>
        /// The timer acts once. It is stopped and cleared before StopMonitoring, so the next
        /// StartMonitoring builds a fresh one. The placeholder in the localised message is replaced
        /// by the remembered signal's name, or removed when there is none. selectedSignal is then
        /// cleared.
        /// </summary>
        private void TriggerTimer_Tick(object sender, System.EventArgs e)
        {
            refreshTimer.Stop();
            refreshTimer = null;
            StopMonitoring();
            var text = localizer.LookupText(StringPool.ReadString(72818));
            var caption = localizer.LookupText(StringPool.ReadString(72597));
            if (selectedSignal != null)
            {
                text = text.Replace(StringPool.ReadString(71555), selectedSignal.Name);
                System.Windows.MessageBox.Show(text, caption, (MessageBoxButton)ConstantPool.ReadInt32(21087), (MessageBoxImage)ConstantPool.ReadInt32(21091));
            }
            else
            {
                text = text.Replace(StringPool.ReadString(71555), "");
                System.Windows.MessageBox.Show(text, caption, (MessageBoxButton)ConstantPool.ReadInt32(21095), (MessageBoxImage)ConstantPool.ReadInt32(21099));
            }
            selectedSignal = null;
        }
        /// <summary>
        /// Runs a WMI query and uses only the first result, dividing its raw value by a pooled
        /// divisor. An exception, or no results, returns the pooled fallback value.
        /// </summary>
        private double GetCpuUsage()
        {
            try
            {
                var searcher = new System.Management.ManagementObjectSearcher(StringPool.ReadString(22346));
                foreach(ManagementObject queryObj in searcher.Get())
                {
                    var value = System.Convert.ToDouble(queryObj[StringPool.ReadString(22415)]);
                    var usage = value / ConstantPool.ReadDouble(21103);
                    return usage;
                }
            }
            catch (System.Exception)
            {
            }
            return ConstantPool.ReadDouble(21111);
        }
        /// <summary>
        /// Follows the trigger tick's pattern: a one-shot stop, the timer cleared, then a localised
        /// notice.
        /// </summary>
        private void TimedStopTimer_Tick(object sender, System.EventArgs e)
        {
            timedStopTimer.Stop();
            timedStopTimer = null;
            StopMonitoring();
            var text = localizer.LookupText(StringPool.ReadString(72871));
            var caption = localizer.LookupText(StringPool.ReadString(72924));
            System.Windows.MessageBox.Show(text, caption, (MessageBoxButton)ConstantPool.ReadInt32(21119), (MessageBoxImage)ConstantPool.ReadInt32(21123));
        }
        private void RequestFlush()
        {
            StartMonitoring();
        }
        /// <summary>
        /// Replays each buffered point, in list order, onto its signal's line while holding the
        /// lock. Null lists are skipped. Afterwards the dictionary is cleared and set to null, so a
        /// second call does nothing.
        /// </summary>
        private void FlushPendingPoints()
        {
            if (signalPoints != null)
            {
                DCT.Monitoring.MonitorSignal signal;
                System.Collections.Generic.List<System.Windows.Point> points;
                lock (signalPoints)
                {
                    foreach (var pair in signalPoints)
                    {
                        signal = pair.Key;
                        points = pair.Value;
                        if (points != null)
                        {
                            foreach(var item in points)
                            {
                                signal.Line.AddPoint(item.X, item.Y);
                            }
                        }
                    }
                }
                signalPoints.Clear();
                signalPoints = null;
            }
        }
        private bool CanRecord2()
        {
            bool result = ConstantPool.ReadInt32(21139) != 0;
            // && binds tighter than ||, so this reads as (a drive is present and its mode differs
            // from the pooled mode) or the view is read-only. A null drive alone leaves the
            // default in place.
            if (drive != null && drive.Mode != ConstantPool.ReadInt32(21143) || isReadOnly)
            {
                result = ConstantPool.ReadInt32(21147) != 0;
            }
            return result;
        }
        /// <summary>
        /// Starts from a pooled default, and any failing check overrides it: MonitorState in either
        /// of two pooled states, an empty signal list, or a drive mode different from the pooled
        /// mode. A null group or null drive skips its check.
        /// </summary>
        private bool IsRunnable()
        {
            bool result = ConstantPool.ReadInt32(21151) != 0;
            if ((int)MonitorState == ConstantPool.ReadInt32(21155) || (int)MonitorState == ConstantPool.ReadInt32(21159))
            {
                result = ConstantPool.ReadInt32(21163) != 0;
            }
            if (MonitorSignalGroup != null)
            {
                if (MonitorSignalGroup.MonitorSignals.Count == 0)
                {
                    result = ConstantPool.ReadInt32(21167) != 0;
                }
            }
            if (drive != null)
            {
                if (drive.Mode != ConstantPool.ReadInt32(21171))
                {
                    result = ConstantPool.ReadInt32(21175) != 0;
                }
            }
            return result;
        }
        private bool CanRecordNow()
        {
            return CanRecord2();
        }
        /// <summary>
        /// Turns each monitor signal into an ISignal and creates a new writer before the archive
        /// lookup, so continuousMonitor is non-null even when this method fails. The early return
        /// happens only when the entry is found and Initialize succeeds. Otherwise RecordingEnabled
        /// and the return value both come from pooled constants.
        /// </summary>
        private bool InitializeWriter(string filePath)
        {
            GeneralDatabase general = DataBaseGeneral;
            DatabaseDriver databaseDrive = drive.DatabaseDrive;
            System.Collections.Generic.IList<ISignal> signals = System.Linq.Enumerable.ToList<ISignal>(System.Linq.Enumerable.Select<DCT.Monitoring.MonitorSignal, ISignal>(MonitorSignalGroup.MonitorSignals, CreateSignalItem));
            continuousMonitor = new Utils.GUI.Trending.AsyncWriter.ContinuousMonitor((ILogger2)driveInfo);
            ArchiveReader reader = new ArchiveReader((ILogger2)driveInfo);
            ArchiveEntry2 entry;
            if (reader.TryGetEntry(filePath, StringPool.ReadString(72977), out entry, ConstantPool.ReadInt32(21203) != 0))
            {
                DocumentFile document = reader.OpenDocument(entry, ConstantPool.ReadInt32(21207) != 0);
                // The writer receives a one-drive list, the signal list, two pooled numeric
                // settings and HandleRecorderError as its error callback.
                bool initialized = continuousMonitor.Initialize(document, general, new System.Collections.Generic.List<DatabaseDriver>
                            {
                                databaseDrive
                            }, signals, ConstantPool.ReadInt32(21211), (long)ConstantPool.ReadInt32(21215), HandleRecorderError);
                if (initialized)
                {
                    return ConstantPool.ReadInt32(21219) != 0;
                }
            }
            RecordingEnabled = ConstantPool.ReadInt32(21223) != 0;
            return ConstantPool.ReadInt32(21227) != 0;
        }
        /// <summary>
        /// The writer is given the general database snapshot before Close. It is then set to null
        /// so that RecordSample and StartMonitoring stop writing to it.
        /// </summary>
        private void CloseWriter()
        {
            if (continuousMonitor != null)
            {
                continuousMonitor.Update((DataSnapshot)DataBaseGeneral);
                continuousMonitor.Close();
                continuousMonitor = null;
                RecordingEnabled = ConstantPool.ReadInt32(21231) != 0;
            }
        }
    }
}
