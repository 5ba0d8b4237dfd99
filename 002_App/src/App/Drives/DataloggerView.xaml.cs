using DCT.Monitoring;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace App.Drives
{
    public partial class MonitorWindow : LiveUserControlBase, IMonitorSignalHost, IDataBindings, IPrintableView
    {
        #region MonitorControl viewer mode props

        public bool IsInViewerMode
        {
            get
            {
                return isSnapshotPending;
            }
            set
            {
                isSnapshotPending = value;
            }
        }

        #endregion

        /// <summary>
        /// Gets the data logger.
        /// </summary>
        /// <value>The data logger.</value>
        public DataLoggerService DataLogger
        {
            get
            {
                // Returns null while a snapshot is shown in viewer mode or no drive is set, so
                // every caller must check for null.
                if (drive2 != null && !IsInViewerMode)
                {
                    DataLoggerService dataLogger = drive2.GetDataLogger();

                    // Handlers are attached only when the drive hands back a different logger
                    // instance. Repeated reads therefore never subscribe twice to the same logger.
                    if (dataLogger != null && this.dataLogger != dataLogger)
                    {
                        // The sample rate from the settings is applied once, when a new logger is
                        // first seen.
                        dataLogger.SignalDataUpdateTimeMs = AppSettings.AppConfig.DataLoggerOptions.SampleRateMs;
                        dataLogger.LoggerError          += new DataLoggerService.LoggerErrorHandler(HandleLoggerError);
                        dataLogger.SampleReceived       += new DataLoggerService.SampleReceivedHandler(HandleSampleReceived);
                        dataLogger.MessageLogged        += new DataLoggerService.MessageLoggedHandler(LogMessage);
                        dataLogger.DataUpdateRequested  += new DataLoggerService.DataUpdateRequestedHandler(HandleDataUpdateRequested);
                    }

                    this.dataLogger = dataLogger;
                    return this.dataLogger;
                }

                return null;
            }
        }

        /// <summary>
        /// Reading this property can change the stored state. When the logger is not updating
        /// signal data, two of the states collapse into a third, so the shown state follows the
        /// logger.
        /// </summary>
        public PollingState PollingData
        {
            get
            {
                // Without a logger, a fixed state is returned and the stored state is left as it
                // is.
                if (DataLogger == null)
                {
                    return (PollingState)ConstantPool.ReadInt32(14020);
                }

                if (!DataLogger.UpdateSignalData)
                {
                    if ((int)lassoState == ConstantPool.ReadInt32(14024) || (int)lassoState == ConstantPool.ReadInt32(14028))
                        lassoState = (PollingState)ConstantPool.ReadInt32(14032);
                }

                return lassoState;
            }
            // The new state is always stored first. The logger's update flag is then derived from
            // it, but only when a logger exists.
            private set
            {
                lassoState = value;

                if (DataLogger != null)
                {
                    if ((int)lassoState == ConstantPool.ReadInt32(14036) || (int)lassoState == ConstantPool.ReadInt32(14040))
                    {
                        DataLogger.UpdateSignalData = ConstantPool.ReadInt32(14044) != 0;
                    }
                    else
                    {
                        DataLogger.UpdateSignalData = ConstantPool.ReadInt32(14048) != 0;
                    }
                }

            }
        }

        #region Grid Signal Splitter control / Setup, Actions

        private bool VerticalRulersPositioningAbsolute
        {
            get
            {
                return isLassoActive;
            }
            set
            {
                // Storing the flag also switches the ruler value mode of the monitor control, so
                // the two stay in step.
                isLassoActive = value;
                if (isLassoActive)
                {
                    MonitorControl.VerticalRulerValueMode = (RulerValueMode)ConstantPool.ReadInt32(14052);
                }
                else
                {
                    MonitorControl.VerticalRulerValueMode = (RulerValueMode)ConstantPool.ReadInt32(14056);
                }
            }
        }

        public double GridSignaltableHeight { get { return AppSettings.AppConfig.DataLoggerOptions.GridSignalTableHeight; } }

        private void GridSplitter_OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The splitter row height is saved into the settings after each drag, so the table
            // height is kept.
            AppSettings.AppConfig.DataLoggerOptions.GridSignalTableHeight = splitterRow.ActualHeight;
        }

        #endregion

        public void DataloggerView_KeyDown(object sender, KeyEventArgs e)
        {
            //Keyboard shortcuts
            if ((int)e.Key == ConstantPool.ReadInt32(14060))
            {
                if (IsPollingPaused())
                {
                    UpdatePollingState();
                    return;
                }
            }
            if ((int)e.Key == ConstantPool.ReadInt32(14064))
            {
                if (UpdatePollingCheckBox())
                {
                    TogglePollingState();
                    return;
                }
            }
            if ((int)e.Key == ConstantPool.ReadInt32(14068))
            {
                if (IsPollingStopped())
                {
                    SetPollingStopped();
                }
            }
        }

        #region DataLogger event handlers

        private void HandleDataUpdateRequested(SignalSettings2 signal)
        {
            DispatchClosure closure = new DispatchClosure();
            closure.Signal = signal;
            closure.View = this;
            // The update runs later on the UI thread through the dispatcher. The closure carries
            // the signal and this view to that thread.
            Dispatcher.BeginInvoke(new Action(closure.Apply), new object[ConstantPool.ReadInt32(14072)]);
        }

        /// <summary>
        /// Hands out the axis labels in turn. Once the index passes the end, it restarts from a
        /// fixed position. The list must not be empty at that point, or indexing throws.
        /// </summary>
        private string NextSymbolName()
        {
            if (previousSignalIndex < axisLabels.Count)
            {
                int index = previousSignalIndex;
                previousSignalIndex += ConstantPool.ReadInt32(14076);
                return axisLabels[index];
            }

            previousSignalIndex = ConstantPool.ReadInt32(14080);
            int first = previousSignalIndex;
            previousSignalIndex += ConstantPool.ReadInt32(14084);
            return axisLabels[first];
        }

        private void RegisterMonitorSignal(MonitorSignal monitorSignal)
        {
            //Symbolic signal name
            if (monitorSignal.Symbol == "")
            {
                // A signal with an empty symbol gets the next label in the cycle.
                monitorSignal.Symbol = NextSymbolName();
            }

            // The symbol is added only once, so the label list holds no duplicates.
            if (!axisLabels.Contains(monitorSignal.Symbol))
            {
                axisLabels.Add(monitorSignal.Symbol);
            }


            monitorSignal.Line.PrintSymbol = monitorSignal.Symbol;

            if (!axisLabels.Contains(monitorSignal.Symbol))
            {
                axisLabels.Add(monitorSignal.Symbol);
            }
        }

        private void HandleSampleReceived(DriveStatusValue.SignalSelection e)
        {
            // The pause flags are updated on the calling thread, before the label update is
            // queued. This lets the polling loop be woken without waiting for the UI.
            UpdatePollingFlags(e);

            Dispatcher.BeginInvoke((DispatcherPriority)ConstantPool.ReadInt32(14088), new ResultHandler(UpdateLabels), e);
        }

        /// <summary>
        /// Each pass blocks on the pause event, polls once and then resets the event. The next pass
        /// therefore waits until a new sample sets it again.
        /// </summary>
        private void ProcessPollingLoop()
        {
            while (isStopRequested)
            {
                pauseEvent.WaitOne();
                // The acquiring flag is checked both before and after the poll, so the loop can
                // end on either side of a poll that may take long.
                if (isAcquiring)
                    return;
                PollOnce();
                isPaused = ConstantPool.ReadInt32(14092) != 0;
                if (isAcquiring)
                    return;
                pauseEvent.Reset();
            }
        }

        private void PollOnce()
        {
            if (isStopRequested)
            {
                PollingClosure closure = new PollingClosure();
                closure.Owner = this;
                // The state is read once before the file read, so the status update at the end
                // uses the state from the start of this poll.
                PollingState pollingData = PollingData;
                closure.IsPrinting = ConstantPool.ReadInt32(14096) != 0;
                try
                {
                    Result<string> quality = DataLogger.ReadSignalDataQuality();
                    if (quality.OperationSuccessful)
                    {
                        // A snapshot file is written only when both the quality read and the
                        // result step succeed. Each snapshot goes to the next indexed path in the
                        // snapshot folder.
                        Result<ArchiveSession> returnData = DataLogger.SetReadSignalQualityResult(quality.ReturnValue);
                        if (returnData.OperationSuccessful)
                            DctFileStorage.SaveDctFile(global::FileHandler.FileBuffer.GetNextIndexedFilePath(snapshotFolder), drive2, returnData.ReturnValue);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are reported to the error log and only mark the closure. The loop
                    // keeps running.
                    ErrorLog.Report(new LogEntry(AppSettings.MessageCatalog.Translate(StringPool.ReadString(54906)) + TextHelper.FormatMessage(ex), drive.DriveName, (LogEntry.LogSeverity)ConstantPool.ReadInt32(14100)));
                    closure.IsPrinting = ConstantPool.ReadInt32(14104) != 0;
                }

                if (pollingData != default(PollingState))
                    Dispatcher.Invoke(new Action(closure.UpdateStatus), new object[ConstantPool.ReadInt32(14108)]);
            }
        }

        private void UpdatePollingFlags(DriveStatusValue.SignalSelection e)
        {
            DriveStatusValue.StatusInfo status = e.Status;
            if (isStopRequested)
            {
                // On the listed start or stop edges, the pause flag is set and the event is not
                // signalled, so the loop stays blocked.
                if ((int)status.StartEdge == ConstantPool.ReadInt32(14112) || (int)status.StartEdge == ConstantPool.ReadInt32(14116) ||
                    (int)status.StopEdge == ConstantPool.ReadInt32(14120) || (int)status.StopEdge == ConstantPool.ReadInt32(14124))
                {
                    isPaused = ConstantPool.ReadInt32(14128) != 0;
                    return;
                }

                if (isPaused)
                {
                    pauseEvent.Set();
                }
            }
            else
            {
                // When no stop is requested, the pause flag is simply set to a fixed value.
                isPaused = ConstantPool.ReadInt32(14132) != 0;
            }
        }

        private void UpdateLabels(DriveStatusValue.SignalSelection e)
        {
            Monitor.XAxis.Unit = (TrendAxis.AxisUnit)ConstantPool.ReadInt32(14136);
            connectionState = e.Status;

            infoLabel.Content = StringPool.ReadString(54965) + e.Status.Level.ToString();
            timeLabel.Content = StringPool.ReadString(54978) + FormatValue(e.Status.StartSource, e.Status.StartEdge);
            rateLabel.Content = StringPool.ReadString(54997) + FormatValue(e.Status.StopSource, e.Status.StopEdge);

            string labelText = string.Empty;
            if (connectionState.IsTriggered)
            {
                labelText = AppSettings.MessageCatalog.Translate(StringPool.ReadString(55016));
            }
            else if ((int)connectionState.StartEdge == ConstantPool.ReadInt32(14140) || (int)connectionState.StartEdge == ConstantPool.ReadInt32(14144) ||
                     (int)connectionState.StopEdge == ConstantPool.ReadInt32(14148) || (int)connectionState.StopEdge == ConstantPool.ReadInt32(14152))
            {
                labelText = AppSettings.MessageCatalog.Translate(StringPool.ReadString(55075));
            }
            else if (connectionState.Level == default(FaultLevel))
            {
                labelText = AppSettings.MessageCatalog.Translate(StringPool.ReadString(55134));
            }
            else if ((int)connectionState.Level == ConstantPool.ReadInt32(14156))
            {
                labelText = AppSettings.MessageCatalog.Translate(StringPool.ReadString(55193));

                if (drive != null)
                {
                    TimeSpan? t = drive.TimeSinceLastDLTrigger;
                    if (t.HasValue)
                        labelText += StringPool.ReadString(2270) + string.Format(AppSettings.MessageCatalog.Translate(StringPool.ReadString(55252)), drive.TimeSinceLastDLTrigger.Value.TotalMinutes.ToString(StringPool.ReadString(55311)));
                }
            }
            valueLabel1.Content = labelText;

            if (PollingData != default(PollingState))
            {
                // X values are seconds added up between UI updates. Samples 0.5 s and then 0.7 s
                // apart give X = 0.5 and then X = 1.2.
                TimeSpan delta = DateTime.Now - lastPollTime;
                lastPollTime = DateTime.Now;
                pollIntervalSeconds += delta.TotalSeconds;

                for (int i = ConstantPool.ReadInt32(14160); i < MonitorSignalGroup.MonitorSignals.Count; i += ConstantPool.ReadInt32(14168))
                {
                    // A signal without a matching value in this sample is skipped. This guards
                    // against samples that carry fewer values than there are signals.
                    if (e.Values.Count > i)
                    {
                        if (!signalPointHistory.ContainsKey(MonitorSignalGroup.MonitorSignals[i].Line))
                            signalPointHistory[MonitorSignalGroup.MonitorSignals[i].Line] = new List<Point>();

                        if (MonitorSignalGroup.MonitorSignals[i].IsEnabled(AppSettings.AppConfig.MonitorOptions.DrawStyle))
                        {
                            // For enabled signals, the previous reading is added again at the new
                            // X before the current one. Each change then draws as a vertical step
                            // rather than a slope.
                            if (lastSelection.HasValue)
                            {
                                signalPointHistory[MonitorSignalGroup.MonitorSignals[i].Line].Add(new Point(pollIntervalSeconds, MonitorSignalGroup.MonitorSignals[i].Scalar * lastSelection.Value.Values[i].RawValue));
                            }
                        }

                        signalPointHistory[MonitorSignalGroup.MonitorSignals[i].Line].Add(new Point(pollIntervalSeconds, MonitorSignalGroup.MonitorSignals[i].Scalar * e.Values[i].RawValue));


                        // In one state, points are still recorded but the shown value is not
                        // updated.
                        if ((int)PollingData != ConstantPool.ReadInt32(14164))
                            MonitorSignalGroup.MonitorSignals[i].UpdateValue(MonitorSignalGroup.MonitorSignals[i].Scalar * e.Values[i].RawValue);
                    }
                }
                // The previous reading is kept for the step drawing in the next update.
                lastSelection = e; //remember current reading
            }

            // Buffered points are handed to their lines and then cleared, so each point is plotted
            // once. In the excluded state they stay buffered until a later flush.
            if ((int)PollingData != ConstantPool.ReadInt32(14172))
            {
                foreach (KeyValuePair<LineRef, List<Point>> a in signalPointHistory)
                    foreach (var data in a.Value)
                        a.Key.AddPoint(data.X, data.Y);

                foreach (KeyValuePair<LineRef, List<Point>> b in signalPointHistory)
                    b.Value.Clear();
            }
        }

        private string FormatValue(TriggerSourceType srcType, TriggerEdgeType edgeType)
        {
            string s = srcType.ToString();
            s += StringPool.ReadString(29352) + edgeType.ToString();

            return s;
        }

        private void HandleLoggerError(LogLevel e)
        {
            // Null errors are ignored. Others are logged under the drive name.
            if (e != null)
                ErrorLog.Report(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(55316)) + Environment.NewLine + TextHelper.FormatMessage(e.ToString()), drive2.DriveName, (LogEntry.LogSeverity)ConstantPool.ReadInt32(14176)));
        }

        #endregion
    }
}
