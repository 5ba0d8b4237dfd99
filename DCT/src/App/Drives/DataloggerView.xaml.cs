/*
 * Shows a drive's data logger in a live monitor view: it takes the logger from the drive's
 * connection, subscribes to its events, and turns each received status-and-signal sample into
 * status labels and plot points. Logger callbacks are handed to the Dispatcher, so label and plot
 * updates run on the UI thread. A polling state, stored in lassoState, decides whether the logger
 * sends signal data and whether points are drawn or values shown. A loop gated by isStopRequested
 * and pauseEvent waits for status flags to release it, then saves the latest logger session to an
 * indexed file in snapshotFolder.
 */
using DCT.Monitoring;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using DataLogger;
using RendaNia;
using RendaNia.EventReporting;
using App.Drives;

namespace DCT
{
    public partial class DataloggerView : LiveUserControlBase
    {
        #region MonitorControl viewer mode props

        /// <summary>
        /// Stored in isSnapshotPending; while it is true, DataLogger returns null, so PollingData
        /// reports its no-logger state and its setter leaves the logger untouched.
        /// </summary>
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
        public DLObjectInterface DataLogger
        {
            get
            {
                // Returns null while a snapshot is shown in viewer mode, no drive is set or the
                // drive has had no connection yet, so every caller must check for null.
                if (drive2 != null && !IsInViewerMode)
                {
                    // The view takes logger 1 of the drive's connection once and keeps it.
                    DLObjectInterface dataLogger = this.dataLogger ?? (drive2.DriveCommunication != null ? drive2.DriveCommunication.GetDataLoggerInstance(1) : null);

                    // Handlers are attached only when a different logger instance is seen.
                    // Repeated reads therefore never subscribe twice to the same logger.
                    if (dataLogger != null && this.dataLogger != dataLogger)
                    {
                        // Each newly attached logger takes the sample rate from the current
                        // options, so a later change to the option does not reach a logger that is
                        // already attached.
                        dataLogger.SignalDataUpdateTimeMs = App.Options.DataLoggerOptions.SampleRateMs;
                        dataLogger.ErrorOccured                  += new DLObjectInterface.ErrorEventHandler(HandleLoggerError);
                        dataLogger.StatusAndSignalValuesReceived += new DLObjectInterface.StatusAndSignalValuesReceivedEventHandler(HandleSampleReceived);
                        dataLogger.Stopped                       += new DLObjectInterface.StoppedEventHandler(HandleLoggerError);
                        dataLogger.CurrentSettingsUpdated        += new DLObjectInterface.CurrentSettingsUpdatedEventHandler(HandleDataUpdateRequested);
                    }

                    this.dataLogger = dataLogger;
                    return this.dataLogger;
                }

                return null;
            }
        }

        /// <summary>
        /// Every read and write goes through DataLogger, so using this property can attach the
        /// logger and its event handlers as a side effect.
        /// </summary>
        public PollingState PollingData
        {
            get
            {
                // Without a logger a fixed state is returned and lassoState is left as it was.
                if (DataLogger == null)
                {
                    return (PollingState)ConstantPool.ReadInt32(14020);
                }

                // When the logger no longer sends signal data, two of the states are replaced in
                // lassoState by a third, so the stored state follows the logger rather than the
                // last value written.
                if (!DataLogger.UpdateSignalData)
                {
                    if ((int)lassoState == ConstantPool.ReadInt32(14024) || (int)lassoState == ConstantPool.ReadInt32(14028))
                        lassoState = (PollingState)ConstantPool.ReadInt32(14032);
                }

                return lassoState;
            }
            // The value is stored before the logger check, so it is kept even while no logger is
            // attached.
            private set
            {
                lassoState = value;

                if (DataLogger != null)
                {
                    // Two of the states switch the logger's signal data updates one way and every
                    // other state switches them the other way.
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

        /// <summary>
        /// Stored in isLassoActive; each set also switches the monitor's vertical ruler value mode
        /// between two settings.
        /// </summary>
        private bool VerticalRulersPositioningAbsolute
        {
            get
            {
                return isLassoActive;
            }
            set
            {
                isLassoActive = value;
                if (isLassoActive)
                {
                    MonitorControl.VerticalRulerValueMode = (global::Monitor.RulerOrientation)ConstantPool.ReadInt32(14052);
                }
                else
                {
                    MonitorControl.VerticalRulerValueMode = (global::Monitor.RulerOrientation)ConstantPool.ReadInt32(14056);
                }
            }
        }

        public double GridSignaltableHeight { get { return App.Options.DataLoggerOptions.GridSignalTableHeight; } }

        private void GridSplitter_OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Saving the splitter row's height when a drag ends makes GridSignaltableHeight return
            // that height on its next read.
            App.Options.DataLoggerOptions.GridSignalTableHeight = splitterRow.ActualHeight;
        }

        #endregion

        /// <summary>
        /// The three keys are checked in turn; the first two return once they act, so a single
        /// press triggers at most one of those actions.
        /// </summary>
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

        /// <summary>
        /// Logger settings updates are handed to the UI thread through a closure holding the
        /// settings and this view; BeginInvoke queues Apply without waiting for it.
        /// </summary>
        private void HandleDataUpdateRequested(DLSettings signal)
        {
            DispatchClosure closure = new DispatchClosure();
            closure.Signal = signal;
            closure.View = this;
            Dispatcher.BeginInvoke(new Action(closure.Apply), new object[ConstantPool.ReadInt32(14072)]);
        }

        /// <summary>
        /// Hands out axisLabels entries in turn, with previousSignalIndex as the cursor; once the
        /// cursor passes the end, it is reset to a start value and the entry there is returned.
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

        /// <summary>
        /// A signal with an empty symbol is given the next axis label; the symbol is added to
        /// axisLabels only if it is not already there, keeping the labels unique, and is then used
        /// as the line's print symbol.
        /// </summary>
        private void RegisterMonitorSignal(MonitorSignal monitorSignal)
        {
            //Symbolic signal name
            if (monitorSignal.Symbol == "")
            {
                monitorSignal.Symbol = NextSymbolName();
            }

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

        private void HandleSampleReceived(DLObjectInterface.StatusAndSignalValues e)
        {
            // Flags are updated on the calling thread at once, so the polling loop can be released
            // without waiting for the UI.
            UpdatePollingFlags(e);

            Dispatcher.BeginInvoke((DispatcherPriority)ConstantPool.ReadInt32(14088), new ResultHandler(UpdateLabels), e);
        }

        /// <summary>
        /// Each pass blocks on pauseEvent until UpdatePollingFlags sets it, polls once, updates
        /// isPaused and resets the event so the next pass blocks again. isAcquiring is checked
        /// before and after the poll, so the loop can end without polling or without resetting the
        /// event.
        /// </summary>
        private void ProcessPollingLoop()
        {
            while (isStopRequested)
            {
                pauseEvent.WaitOne();
                if (isAcquiring)
                    return;
                PollOnce();
                isPaused = ConstantPool.ReadInt32(14092) != 0;
                if (isAcquiring)
                    return;
                pauseEvent.Reset();
            }
        }

        /// <summary>
        /// A failed path or session request skips saving without a report; an exception is reported
        /// as an event with the drive's name and changes the closure's printing flag.
        /// </summary>
        private void PollOnce()
        {
            if (isStopRequested)
            {
                PollingClosure closure = new PollingClosure();
                closure.Owner = this;
                // The polling state is read before the file work, so the status update below
                // follows the state as it was when the poll began.
                PollingState pollingData = PollingData;
                closure.IsPrinting = ConstantPool.ReadInt32(14096) != 0;
                try
                {
                    DLFacadeReturn<string> quality = DataLogger.Log_GetLatestLogFilePath();
                    if (quality.OperationSuccessful)
                    {
                        DLFacadeReturn<DLSession> returnData = DataLogger.Log_GetDataLoggerSession(quality.ReturnValue);
                        if (returnData.OperationSuccessful)
                            returnData.ReturnValue.SaveToFile(global::FileHandler.FileBuffer.GetNextIndexedFilePath(snapshotFolder));
                    }
                }
                catch (Exception ex)
                {
                    EventStorage.AddAndReport(new DCTEvent(App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(54906)) + EventDefinitionManager.FormatException(ex.Message), drive2.DriveName, (DCTEvent.EventType)ConstantPool.ReadInt32(14100)));
                    closure.IsPrinting = ConstantPool.ReadInt32(14104) != 0;
                }

                // Invoke is synchronous, so the polling thread waits until the status update has
                // run on the UI thread.
                if (pollingData != default(PollingState))
                    Dispatcher.Invoke(new Action(closure.UpdateStatus), new object[ConstantPool.ReadInt32(14108)]);
            }
        }

        private void UpdatePollingFlags(DLObjectInterface.StatusAndSignalValues e)
        {
            DLObjectInterface.DataLoggerStatus status = e.ActualStatus;
            // While isStopRequested is set, a matching trigger state on either buffer sets
            // isPaused and returns without releasing the loop; otherwise a paused loop is released
            // through pauseEvent.
            if (isStopRequested)
            {
                if ((int)status.Buffer1TriggerState == ConstantPool.ReadInt32(14112) || (int)status.Buffer1TriggerState == ConstantPool.ReadInt32(14116) ||
                    (int)status.Buffer2TriggerState == ConstantPool.ReadInt32(14120) || (int)status.Buffer2TriggerState == ConstantPool.ReadInt32(14124))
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
                isPaused = ConstantPool.ReadInt32(14132) != 0;
            }
        }

        /// <summary>
        /// Runs on the UI thread; it refreshes the status labels first and then adds the sample's
        /// values to the plot.
        /// </summary>
        private void UpdateLabels(DLObjectInterface.StatusAndSignalValues e)
        {
            Monitor.XAxis.AxisUnit = (global::Monitor.HorizontalAxis.HORIZONTAL_AXIS_DISPLAY_UNIT)ConstantPool.ReadInt32(14136);
            connectionState = e.ActualStatus;

            infoLabel.Content = StringPool.ReadString(54965) + e.ActualStatus.MainDataLoggerState.ToString();
            timeLabel.Content = StringPool.ReadString(54978) + FormatValue(e.ActualStatus.Buffer1State, e.ActualStatus.Buffer1TriggerState);
            rateLabel.Content = StringPool.ReadString(54997) + FormatValue(e.ActualStatus.Buffer2State, e.ActualStatus.Buffer2TriggerState);

            // The first matching case picks the message: an error comes first, then the trigger
            // states, then the default main state, then one specific main state; if none match,
            // the label is cleared.
            string labelText = string.Empty;
            if (connectionState.Error)
            {
                labelText = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(55016));
            }
            else if ((int)connectionState.Buffer1TriggerState == ConstantPool.ReadInt32(14140) || (int)connectionState.Buffer1TriggerState == ConstantPool.ReadInt32(14144) ||
                     (int)connectionState.Buffer2TriggerState == ConstantPool.ReadInt32(14148) || (int)connectionState.Buffer2TriggerState == ConstantPool.ReadInt32(14152))
            {
                labelText = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(55075));
            }
            else if (connectionState.MainDataLoggerState == default(MainState))
            {
                labelText = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(55134));
            }
            else if ((int)connectionState.MainDataLoggerState == ConstantPool.ReadInt32(14156))
            {
                labelText = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(55193));
            }
            valueLabel1.Content = labelText;

            if (PollingData != default(PollingState))
            {
                // The time since the last sample is added to pollIntervalSeconds, which serves as
                // the x coordinate; for example, samples 0.5 s apart move x forward by 0.5.
                TimeSpan delta = DateTime.Now - lastPollTime;
                lastPollTime = DateTime.Now;
                pollIntervalSeconds += delta.TotalSeconds;

                for (int i = ConstantPool.ReadInt32(14160); i < MonitorSignalGroup.MonitorSignals.Count; i += ConstantPool.ReadInt32(14168))
                {
                    // Signals and values are paired by position, so only signals with a value in
                    // this sample get a point.
                    if (e.SignalValues.Count > i)
                    {
                        if (!signalPointHistory.ContainsKey(MonitorSignalGroup.MonitorSignals[i].Line))
                            signalPointHistory[MonitorSignalGroup.MonitorSignals[i].Line] = new List<Point>();

                        // For step drawing, a point with the previous sample's value is added at
                        // the new time first; for example, a previous value of 3 and a new value
                        // of 5 at x = 2 give (2, 3) then (2, 5), so the line runs flat and then
                        // jumps.
                        if (MonitorSignalGroup.MonitorSignals[i].IsStepNeeded(App.Options.MonitorOptions.DrawStyle))
                        {
                            if (lastSelection.HasValue && lastSelection.Value.SignalValues.Count > i)
                            {
                                signalPointHistory[MonitorSignalGroup.MonitorSignals[i].Line].Add(new Point(pollIntervalSeconds, lastSelection.Value.SignalValues[i].ActualValue));
                            }
                        }

                        signalPointHistory[MonitorSignalGroup.MonitorSignals[i].Line].Add(new Point(pollIntervalSeconds, e.SignalValues[i].ActualValue));


                        if ((int)PollingData != ConstantPool.ReadInt32(14164))
                            MonitorSignalGroup.MonitorSignals[i].SetCurrentValue(e.SignalValues[i].ActualValue);
                    }
                }
                // The reading is kept so that the next sample can draw its step points from it.
                lastSelection = e; //remember current reading
            }

            // In one polling state the buffered points are kept rather than drawn, and they are
            // all appended on the next sample that arrives in another state; the lists are cleared
            // after drawing so no point is appended twice.
            if ((int)PollingData != ConstantPool.ReadInt32(14172))
            {
                foreach (KeyValuePair<Monitor.Line, List<Point>> a in signalPointHistory)
                    foreach (var data in a.Value)
                        a.Key.AppendData(data.X, data.Y);

                foreach (KeyValuePair<Monitor.Line, List<Point>> b in signalPointHistory)
                    b.Value.Clear();
            }
        }

        /// <summary>
        /// Joins the buffer state name and the trigger state name with a separator string from the
        /// pool.
        /// </summary>
        private string FormatValue(BufferState srcType, TriggerState edgeType)
        {
            string s = srcType.ToString();
            s += StringPool.ReadString(29352) + edgeType.ToString();

            return s;
        }

        /// <summary>
        /// Also handles the logger's Stopped event; a null argument reports nothing.
        /// </summary>
        private void HandleLoggerError(DLFacadeReturn e)
        {
            if (e != null)
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText(StringPool.ReadString(55316)) + Environment.NewLine + EventDefinitionManager.FormatException(e.ToString()), drive2.DriveName, (DCTEvent.EventType)ConstantPool.ReadInt32(14176)));
        }

        #endregion
    }
}
