using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using DCT.Monitoring;
using GalbeVan;
using Utils.Core.IO.Monitoring;

namespace App.Drives
{
    internal partial class SignalMonitor
    {
        [DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceCounter")]
        private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        [DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceFrequency")]
        private static extern Boolean QueryPerformanceFrequency(out Int64 lpFreq);

        #region Private Member
        /// <summary>
        /// Snapshot of the view's monitor signals. It is rebuilt on the reader thread at start and
        /// whenever SignalsChangedEvent is set, and it is read in order by both read paths.
        /// </summary>
        private List<MonitorSignal> _Signals;
        /// <summary>
        /// Measures the gap between successive ReadValues calls; each gap in milliseconds goes to
        /// View.RealSampleRate.
        /// </summary>
        private Stopwatch _watch;
        /// <summary>
        /// How far the local clock is ahead of the drive clock. GetCurrentTime subtracts it from
        /// DateTime.Now.
        /// </summary>
        private TimeSpan _OffsetTimeTicks;

        private Drive _TheDrive;
        private MonitorView _View;

        private Thread _TheTimerThread;
        private Thread _TheThread;
        /// <summary>
        /// Manual reset, so once Stop sets it, it stays signaled and both loops see it on their
        /// next check.
        /// </summary>
        private ManualResetEvent _StopEvent;
        /// <summary>
        /// Auto reset: the timer thread sets it once per elapsed interval while the drive is
        /// online, and each wait or poll by the reader consumes it.
        /// </summary>
        private AutoResetEvent _ReadValuesEvent;
        /// <summary>
        /// Set by NotifySignalsChanged; the reader polls and clears it before each read to rebuild
        /// _Signals.
        /// </summary>
        private AutoResetEvent _SignalsChangedEvent;

        /// <summary>
        /// Performance-counter value at the previous sample. The next time step is measured from it
        /// to advance View.MonitorTime.
        /// </summary>
        private long _LastCounterValue = 0;
        private long _SamplesCollectedSinceLastStop = 0;
        /// <summary>
        /// Together with SamplesCollectedSinceLastStop, this gives the average returned by
        /// SampleRate.
        /// </summary>
        private long _SampleRateSum = 0;
        /// <summary>
        /// While false, each trigger-enabled signal that has an unformatted value is passed to
        /// StartTrigger after it is read.
        /// </summary>
        private Boolean _MonitorTriggered = false;
        #endregion

        public SignalMonitor(MonitorView view)
        {
            // Starting at zero means GetCurrentTime returns plain local time until GetDriveTime
            // reads a drive clock.
            _OffsetTimeTicks = new TimeSpan(0);
            _watch = new Stopwatch();
            View = view;
            StopEvent = new ManualResetEvent(false);
            SignalsChangedEvent = new AutoResetEvent(false);
            ReadValuesEvent = new AutoResetEvent(false);
        }

        #region Private Properties
        private Drive TheDrive
        {
            get { return _TheDrive; }
            set { _TheDrive = value; }
        }

        private MonitorView View
        {
            get { return _View; }
            set { _View = value; }
        }

        private Thread TheTimerThread
        {
            get { return _TheTimerThread; }
            set { _TheTimerThread = value; }
        }

        private Thread TheThread
        {
            get { return _TheThread; }
            set { _TheThread = value; }
        }

        private ManualResetEvent StopEvent
        {
            get { return _StopEvent; }
            set { _StopEvent = value; }
        }

        private AutoResetEvent ReadValuesEvent
        {
            get { return _ReadValuesEvent; }
            set { _ReadValuesEvent = value; }
        }

        private AutoResetEvent SignalsChangedEvent
        {
            get { return _SignalsChangedEvent; }
            set { _SignalsChangedEvent = value; }
        }

        private long LastCounterValue
        {
            get { return _LastCounterValue; }
            set { _LastCounterValue = value; }
        }

        private long SamplesCollectedSinceLastStop
        {
            get { return _SamplesCollectedSinceLastStop; }
            set { _SamplesCollectedSinceLastStop = value; }
        }

        private long SampleRateSum
        {
            get { return _SampleRateSum; }
            set { _SampleRateSum = value; }
        }

        private Boolean MonitorTriggered
        {
            get { return _MonitorTriggered; }
            set { _MonitorTriggered = value; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns false without doing anything when a reader thread already exists. Otherwise it
        /// clears the counters and the stop and read events, then starts the reader thread before
        /// the timer thread.
        /// </summary>
        public Boolean Start(Int32 Offset)
        {
            if (TheThread == null)
            {
                MonitorTriggered = false;
                SamplesCollectedSinceLastStop = 0;
                SampleRateSum = 0;

                StopEvent.Reset();
                ReadValuesEvent.Reset();
                TheThread = new Thread(TheThreadFunction);
                TheThread.Name = "DriveMonitorWriteValuesThread";
                TheThread.Start();

                TheTimerThread = new Thread(TheTimerFunction);
                TheTimerThread.Name = "DriveMonitorWriteValuesTimerThread";
                TheTimerThread.Start();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets ReadValuesEvent as well as StopEvent, so a reader blocked in WaitAny wakes.
        /// Clearing the thread fields also ends each loop through its Thread.CurrentThread check.
        /// The threads are not joined, so they finish on their own.
        /// </summary>
        public void Stop()
        {
            if (TheThread != null)
            {
                StopEvent.Set();
                ReadValuesEvent.Set();
                TheThread = null;
                TheTimerThread = null;
            }
        }

        public void NotifySignalsChanged()
        {
            SignalsChangedEvent.Set();
        }

        public void ResetSampleCounters()
        {
            SamplesCollectedSinceLastStop = 0;
            SampleRateSum = 0;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Copies the view's signals into a new list. The drive is taken from the first signal, so
        /// an empty group leaves TheDrive null.
        /// </summary>
        private void GetMonitorSignalsFromTreeView()
        {
            _Signals = new List<MonitorSignal>();
            foreach (MonitorSignal Signal in View.MonitorSignalGroup.MonitorSignals)
            {
                _Signals.Add(Signal);
            }
            if (_Signals.Count > 0)
                TheDrive = _Signals[0].ParentDrive;
            else
                TheDrive = null;
        }

        /// <summary>
        /// Raw tick count; dividing a tick difference by GetFrequency gives seconds.
        /// </summary>
        private Int64 GetCounterValue()
        {
            Int64 counter = 0;
            QueryPerformanceCounter(out counter);
            return (counter);
        }

        private Int64 GetFrequency()
        {
            Int64 freq = 0;
            QueryPerformanceFrequency(out freq);
            return (freq);
        }

        /// <summary>
        /// Integer average: a sum of 300 over 3 samples gives 100. It returns 0 when no samples are
        /// counted, which avoids dividing by zero.
        /// </summary>
        private Int64 SampleRate()
        {
            if (SamplesCollectedSinceLastStop > 0)
                return (SampleRateSum / SamplesCollectedSinceLastStop);
            else
                return (0);
        }

        /// <summary>
        /// For a null or non-Ethernet drive, the existing offset is kept. Otherwise the drive's
        /// date record is read, and the offset becomes local now minus drive time. For example,
        /// local 12:00:05 against drive 12:00:00 gives 5 s, so GetCurrentTime runs 5 s behind
        /// local. A failed or throwing read leaves the offset unchanged.
        /// </summary>
        public DateTime GetDriveTime(Drive TheDrive)
        {
            if ((TheDrive == null) || (TheDrive.CommunicationSettings.CommunicationProtocol != GalbeVan.CommunicationProtocol.Ethernet))
            {
                return GetCurrentTime();
            }

            try
            {
                Byte[] Data = null;
                if (TheDrive.DriveCommunication.ReadData(100, 0, 1000, ValueType.VT_DATE, ref Data))
                {
                    MainWindow4.DateTimeRecord DateTimeValue = new MainWindow4.DateTimeRecord(Data);
                    _OffsetTimeTicks = DateTime.Now - new DateTime((Int32)DateTimeValue.Year, (Int32)DateTimeValue.Month, (Int32)DateTimeValue.Day, (Int32)DateTimeValue.Hour, (Int32)DateTimeValue.Minute, (Int32)DateTimeValue.Second);
                }
            }
            catch (Exception Error)
            {
                // The log entry joins the localized clock-read message with the formatted
                // exception and is tagged with the drive's name.
                ErrorLog.ReportError(new LogEntry(CultureResources.GetValue("DCTControl.MonitorViewModel.ErrorReadingClock") + TextHelper.FormatMessage(Error), TheDrive.DriveName, LogEntry.LogSeverity.Error));
            }
            return GetCurrentTime();
        }

        public DateTime GetCurrentTime()
        {
            return DateTime.Now - _OffsetTimeTicks;
        }

        /// <summary>
        /// Paces sampling. Each interval busy-waits, yielding with Sleep(0), until
        /// View.SampleInterval milliseconds have passed since CurrentCounterValue. At 10,000,000
        /// ticks per second and a 100 ms interval, the wait ends after 1,000,000 ticks.
        /// </summary>
        private void TheTimerFunction()
        {
            Int64 CurrentCounterValue = GetCounterValue();
            Double time = 0;

            Boolean playSounds = false;
            Action action = null;

            while (!StopEvent.WaitOne(0, false) && (Thread.CurrentThread == TheTimerThread))
            {
                time = 0.0;
                do
                {
                    Thread.Sleep(0);
                    // Elapsed ticks divided by the frequency gives seconds, and the loop condition
                    // scales that to milliseconds.
                    time = (Double)(GetCounterValue() - CurrentCounterValue) / GetFrequency();
                }
                while ( 
                    View.SampleInterval > time * 1000);

                // The next interval is measured from the end of this wait.
                CurrentCounterValue = GetCounterValue();

                // On the first online interval after one or more offline intervals,
                // RefreshNetworkClock is posted to the UI dispatcher. The delegate is created once
                // and reused.
                if ((TheDrive != null) && (TheDrive.Mode == DriveMode.Real) && (TheDrive.IsOnline))
                {
                    if (playSounds)
                    {
                        playSounds = false;
                        Dispatcher dispObj = View.Dispatcher;
                        if (action == null)
                        {
                            action = new Action(RefreshNetworkClock);
                        }
                        DispatcherOperation op = dispObj.BeginInvoke(action);
                    }

                    ReadValuesEvent.Set();
                    continue;
                }

                // While the drive is offline, the time base is kept at the latest tick, and the
                // next online interval is flagged to refresh the clock.
                LastCounterValue = CurrentCounterValue;
                playSounds = true;
            }
        }

        /// <summary>
        /// Consumer loop: it takes the signal snapshot, sets the time base, then performs one read
        /// for each timer signal until the loop is stopped or no longer runs.
        /// </summary>
        private void TheThreadFunction()
        {
            GetMonitorSignalsFromTreeView();

            LastCounterValue = GetCounterValue();
            Boolean FirstPass = true;

            while (!StopEvent.WaitOne(0, false) && (Thread.CurrentThread == TheThread))
            {
                // The first pass waits for the timer's first interval. After that the event is
                // polled with no wait. If the timer has not set it since the last read, this
                // thread resets the view and ends.
                if (FirstPass)
                {
                    FirstPass = false;
                    // WaitAny returns index 1 when StopEvent fires first. The continue then lets
                    // the loop condition see the stop and exit.
                    if (WaitHandle.WaitAny(new WaitHandle[] { ReadValuesEvent, StopEvent }) != 0)
                    {
                        continue;
                    }
                }
                else if (!ReadValuesEvent.WaitOne(0, false))
                {
                    // Invoke runs synchronously, so the view is reset before this thread ends.
                    View.Dispatcher.Invoke(DispatcherPriority.Send, new RefreshCallback(View.ResetState));
                    break;
                }

                // The signal list is rebuilt before the trigger check, so a changed group is
                // checked and read in the same pass.
                if (SignalsChangedEvent.WaitOne(0, false))
                {
                    GetMonitorSignalsFromTreeView();
                }

                // An empty signal list or a non-Real drive resets the view and ends the reader.
                if (TriggerEvent())
                {
                    ReadValues();
                }
                else
                {
                    View.Dispatcher.Invoke(DispatcherPriority.Normal, new RefreshCallback(View.ResetState));
                    break;
                }
            }
        }

        /// <summary>
        /// True only when at least one signal exists and the drive is in Real mode.
        /// </summary>
        private Boolean TriggerEvent()
        {
            if (_Signals.Count == 0)
            {
                return false;
            }
            if (TheDrive.Mode != DriveMode.Real)
            {
                return false;
            }

            return true;
        }

        private void ReadValues()
        {
            // The first call only starts the stopwatch. Each later call reports the time since the
            // previous call; calls 120 ms apart give 120.
            if (_watch.IsRunning)
            {
                _watch.Stop();
                View.RealSampleRate = _watch.ElapsedMilliseconds;
                _watch.Reset();
            }
            _watch.Start();

            // Ethernet drives are read in one block request; other protocols are read one signal
            // at a time.
            if (TheDrive.CommunicationSettings.CommunicationProtocol == GalbeVan.CommunicationProtocol.Ethernet)
            {
                ReadValuesBlock();
            }
            else
            {
                foreach (MonitorSignal Signal in _Signals)
                {
                    // Each signal advances MonitorTime, in seconds, by its own step. For example,
                    // 25,000 ticks at 10,000,000 per second is 2.5 ms, adding 0.0025.
                    Int64 CurrentCounterValue = GetCounterValue();
                    Double TimeDiff = (Double)(CurrentCounterValue - LastCounterValue) / GetFrequency() * 1000.0;
                    LastCounterValue = CurrentCounterValue;
                    View.MonitorTime = View.MonitorTime + TimeDiff / 1000;


                    // The unformatted value is taken before SetValue runs on this signal.
                    Double? ValueWithoutFormatting = null;
                    if (Signal.ValueWithoutFormating != null)
                    {
                        ValueWithoutFormatting = (Double)Signal.ValueWithoutFormating;
                    }

                    String FormattedValue = String.Empty;
                    Double FormattedValueD = 0.0;
                    Boolean ReadValue = TheDrive.ReadDSPData(Signal.ID, ref FormattedValue);
                    // A failed read or unparsable text records nothing for this signal in this
                    // pass, as a failed block read does below.
                    Boolean HasValue = Double.TryParse(FormattedValue, out FormattedValueD);
                    if (!ReadValue || !HasValue)
                        continue;
                    // Scales by the editable decimal count: text "1234" with 2 decimals becomes
                    // 12.34.
                    FormattedValueD /= Math.Pow(10, Signal.EditableDesimals);


                    Signal.SetValue(FormattedValueD);
                    if (Signal.IsVisible(View.LineDrawStyle))
                    {
                        if (ValueWithoutFormatting != null)
                        {
                            // Visible signals with an unformatted value also post that value at
                            // Send priority. The formatted value below is posted for every signal
                            // that was read, visible or not. The arguments are captured when
                            // posting, including the current MonitorTime.
                            View.Dispatcher.BeginInvoke(DispatcherPriority.Send, (SignalPositionHandler)View.RecordSample, Signal, View.MonitorTime, ValueWithoutFormatting);
                        }
                    }
                    View.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (SignalPositionHandler)View.RecordSample, Signal, View.MonitorTime, FormattedValueD);

                    // The first recorded value and its time become the signal's derivative
                    // baseline and are not overwritten later.
                    if (Signal.DerivateTime == null)
                    {
                        Signal.DerivateTime = View.MonitorTime;
                        Signal.DerivateValue = FormattedValueD;
                    }

                    if (Signal.TriggerEnabled)
                    {
                        if (ValueWithoutFormatting != null)
                        {
                            if (!_MonitorTriggered)
                            {
                                StartTrigger(Signal, FormattedValueD, ValueWithoutFormatting);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the address list in _Signals order, and the returned strings are matched to the
        /// signals by index. MonitorTime advances once, before the request, so every signal in the
        /// block shares one timestamp. A failed block read records nothing, but time has still
        /// advanced.
        /// </summary>
        private void ReadValuesBlock()
        {
            List<SignalReference> AddressPairs = new List<SignalReference>();
            List<String> driveValues = new List<String>();

            foreach (var signal in _Signals)
                AddressPairs.Add(new SignalReference(signal.Module, signal.Table, signal.Row));

            Int64 CurrentCounterValue = GetCounterValue();
            Double TimeDiff = (Double)(CurrentCounterValue - LastCounterValue) / GetFrequency() * 1000.0;
            LastCounterValue = CurrentCounterValue;
            View.MonitorTime = View.MonitorTime + TimeDiff / 1000;

            if (TheDrive.ReadDSPData(AddressPairs, ref driveValues))
            {
                for (int i = 0; i < _Signals.Count; i++)
                {
                    var signal = _Signals[i];
                    Double? ValueWithoutFormatting = null;
                    if (signal.ValueWithoutFormating != null)
                    {
                        ValueWithoutFormatting = (Double)signal.ValueWithoutFormating;
                    }

                    Double FormattedValueD = 0.0;

                    Boolean HasValue = Double.TryParse(driveValues[i], out FormattedValueD);
                    // Unparsable text skips only this signal; the others in the block are still
                    // recorded.
                    if (!HasValue)
                        continue;
                    FormattedValueD /= Math.Pow(10, signal.EditableDesimals);

                    signal.SetValue(FormattedValueD);
                    if (signal.IsVisible(View.LineDrawStyle))
                    {
                        if (ValueWithoutFormatting != null)
                        {
                            View.Dispatcher.BeginInvoke(DispatcherPriority.Send, (SignalPositionHandler)View.RecordSample, signal, View.MonitorTime, ValueWithoutFormatting);
                        }
                    }
                    View.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (SignalPositionHandler)View.RecordSample, signal, View.MonitorTime, FormattedValueD);

                    if (signal.DerivateTime == null)
                    {
                        signal.DerivateTime = View.MonitorTime;
                        signal.DerivateValue = FormattedValueD;
                    }

                    if (signal.TriggerEnabled)
                    {
                        if (ValueWithoutFormatting != null)
                        {
                            if (!_MonitorTriggered)
                            {
                                StartTrigger(signal, FormattedValueD, ValueWithoutFormatting);
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher and writes the drive-corrected current
        /// time.
        /// </summary>
        private void RefreshNetworkClock()
        {
            View.WriteRecord(GetCurrentTime());
        }
        #endregion

    }
}
