/*
 * Samples device signals into a trend data source using two worker threads. The trigger thread
 * paces samples against the time source and the configured sample interval, records connected and
 * disconnected break points as the device goes online or offline, and signals the read thread
 * through an auto-reset event while the device is online. The read thread waits for that signal,
 * then reads every channel either in one bulk Ethernet request or with one call per variable. It
 * stores each parsed value as a trend point and as the channel's current value, and passes changes
 * on to trigger checks. Start and Stop create and join the threads, and a shared manual-reset stop
 * event ends both loops.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CommUtils;
using GalbeVan;
using ISignal = Callbacks.SignalContext;

namespace App.Drives
{
    partial class SignalSampler
    {
        private readonly ITimeSource timeSource;
        private readonly DriveTrendDataSource dataSource;
        private readonly MultiMonitor.VM.SamplingSettings samplingSettings;

        private Thread triggerThread;
        private Thread readThread;

        /// <summary>
        /// Manual-reset, so once Stop sets it, it stays set and both loops and the per-signal check
        /// in ReadSignals all see it until Start resets it.
        /// </summary>
        private readonly ManualResetEvent stopEvent;
        /// <summary>
        /// Auto-reset: each Set lets one wait in ReadLoop through, and several Sets made while
        /// nothing waits collapse into a single pending pass.
        /// </summary>
        private readonly AutoResetEvent readEvent;

        /// <summary>
        /// Runs from the start of one read pass to the start of the next, giving the measured
        /// interval written to ActualSampleIntervalMs.
        /// </summary>
        private readonly Stopwatch sampleStopwatch;
        
        // Time of the last sample in milliseconds of the time source, the unit AddPoint takes.
        private double sampleTimeSec;
        /// <summary>
        /// While set, reads skip CheckTrigger for every channel; Start clears it.
        /// </summary>
        private Boolean monitorTriggered;
        public SignalSampler(ITimeSource timeSource, DriveTrendDataSource dataSource, MultiMonitor.VM.SamplingSettings samplingSettings)
        {
            this.timeSource = timeSource;
            this.dataSource = dataSource;
            this.samplingSettings = samplingSettings;
            sampleStopwatch = new Stopwatch();
            stopEvent = new ManualResetEvent(false);
            readEvent = new AutoResetEvent(false);
        }
        private Boolean MonitorTriggered
        {
            get
            {
                return monitorTriggered;
            }
            set
            {
                monitorTriggered = value;
            }
        }
        /// <summary>
        /// A second call while the read thread exists returns without effect. The events are reset
        /// so a stop signal left over from the last Stop does not end the new loops at once.
        /// </summary>
        public void Start()
        {
            if (readThread != null)
                return;

            MonitorTriggered = false;

            stopEvent.Reset();
            readEvent.Reset();

            readThread = new Thread(ReadLoop) { Name = "ReadVariablesThread" };
            readThread.Start();

            triggerThread = new Thread(TriggerCheckLoop) { Name = "TriggerCheckThread" };
            triggerThread.Start();
        }
        public void Stop()
        {
            if (readThread == null)
                return;

            // Setting readEvent ends a pending 10 ms wait in ReadLoop at once instead of letting
            // it time out.
            readEvent.Set();
            stopEvent.Set();

            // The worker threads are joined before the fields are cleared, so no pass from this
            // run is still going when Start resets the events.
            readThread.Join();
            triggerThread.Join();
            readThread = null;
            triggerThread = null;
        }
        public Boolean IsStopped
        {
            // True only after Stop has cleared the read thread; a read thread that ended on its
            // own still counts as running.
            get { return (readThread == null) == (true); }
        }
        private void TriggerCheckLoop()
        {
            double lastTime = timeSource.CurrentTimeMs;

            Boolean disconnected = true;
            // The 9 ms stop wait runs once per outer pass, between ticks.
            while (!stopEvent.WaitOne((9), (true)))
            {
                if (timeSource.Started)
                {
                    double interval, elapsed, factor;
                    // Sleeps in 500 ms steps until elapsed times 0.7 reaches the interval, so a
                    // tick comes after at least interval/0.7 ms. With SampleIntervalMs 1000,
                    // elapsed 500 (350) and 1000 (700) keep looping, and at 1500 (1050 ≥ 1000) it
                    // ends after three sleeps. The interval is reread on each step, so a settings
                    // change applies to the current wait.
                    do
                    {
                        Thread.Sleep((500));
                        var elapsedSinceLast = timeSource.CurrentTimeMs - lastTime;

                        if (timeSource.Started == (false))
                            break;
                        if (stopEvent.WaitOne((0), (true)))
                            break;

                        interval = samplingSettings.SampleIntervalMs;
                        elapsed = elapsedSinceLast;
                        factor = (0.7);
                    } while (interval > elapsed * factor);
                    // lastTime is the time stamp for break points and the start of the next wait;
                    // a break out of the inner loop also lands here.
                    lastTime = timeSource.CurrentTimeMs;
                }
                else
                {
                    // The time source is started without advancing lastTime, and the device check
                    // below still runs in this pass.
                    timeSource.Start();
                }

                // disconnected starts true, so the first online pass records a connected break
                // point and no disconnected break point precedes it. While online, each pass sets
                // readEvent and skips the offline branch.
                if (dataSource.Device != null)
                        if (dataSource.Device.IsOnline)
                        {
                            if (disconnected == true)
                            {
                                disconnected = false;
                                dataSource.AddConnectedBreakPoint(lastTime);
                            }
                            readEvent.Set();
                            continue;
                        }
                // A null Device counts as offline here.
                if (disconnected == false)
                {
                    disconnected = true;
                    dataSource.AddDisconnectedBreakPoint(lastTime);
                }
            }
        }
        private void ReadLoop()
        {
            while (!stopEvent.WaitOne((50), (true)))
            {
                // The read pass is skipped if no tick signal arrives within 10 ms of its 50 ms wait.
                // The thread ends when CanRead fails; readThread then stays non-null, so Start
                // does nothing until Stop is called.
                if (!readEvent.WaitOne((10), (true)))
                    continue;
                if (CanRead())
                {
                    ReadSignals();
                }
                else
                {
                    return;
                }
            }
        }
        /// <summary>
        /// With no signals a pass is allowed even when offline; otherwise an offline device makes
        /// ReadLoop end.
        /// </summary>
        private bool CanRead()
        {
            if (dataSource.Signals.Count == 0)
                return true;
            else
                return dataSource.Device.IsOnline;
        }
        private void ReadSignals()
        {
            // The first pass only starts the stopwatch; later passes store the time since the
            // previous pass began, so passes begun 1500 ms apart give 1500.
            if (sampleStopwatch.IsRunning)
            {
                sampleStopwatch.Stop();
                samplingSettings.ActualSampleIntervalMs = (ulong)sampleStopwatch.ElapsedMilliseconds;
                sampleStopwatch.Reset();
            }
            sampleStopwatch.Start();

            // Ethernet reads all signals in one bulk request. Other connection types read one
            // variable per call.
            if (dataSource.Device.CommunicationSettings.Media == CommunicationSettings.CommunicationType.Ethernet)
            {
                ReadSignalsTcp();
            }
            else
            {
                // Only the first pass sets StartTime.
                if (dataSource.StartTime.HasValue == false)
                    dataSource.StartTime = DateTime.Now;

                // Iterating a ToList copy keeps this pass on a fixed list of signals.
                List<ISignal> signals = dataSource.Signals.ToList();
                foreach (var signal in signals)
                {
                    // Stop is checked before each signal, so a pass can end partway;
                    // NotifyIfRefreshDue still runs after such a break.
                    if (stopEvent.WaitOne((1), (false)))
                        break;

                    // Signals that are not ChannelSettings are skipped.
                    if (signal is ChannelSettings channel)
                    {
                        // Each channel gets its own time stamp, taken before its read.
                        sampleTimeSec = timeSource.CurrentTimeMs;
                        // previousValue holds the value from the prior successful read and stays
                        // null for a channel's first value.
                        double? previousValue = null;
                        if (channel.CurrentValue != null)
                        {
                            var currentValue = channel.CurrentValue.Value;
                            previousValue = currentValue;
                        }

                        var text = string.Empty;
                        if (dataSource.Device.ReadValueToMonitor((int)channel.VariableID, ref text))
                        {
                            // Text that does not parse records nothing for this signal, as a
                            // failed read does.
                            if (!double.TryParse(text, out double value))
                                continue;
                            channel.CurrentValue = value;
                            dataSource.AddPoint(channel, sampleTimeSec, value);
                            // The first stored value and its time become the channel's derivative
                            // baseline; later values leave it unchanged.
                            if (channel.DerivateTimeSec == null)
                            {
                                channel.DerivateTimeSec = sampleTimeSec;
                                channel.TriggerDerivateValue = value;
                            }
                            // CheckTrigger runs only for channels with a trigger mode, from their
                            // second value on, and while MonitorTriggered is false.
                            if (channel.TriggerMode != TriggerMode.None)
                            {
                                if (previousValue.HasValue)
                                {
                                    if (!MonitorTriggered)
                                    {
                                        CheckTrigger(channel, value, previousValue);
                                    }
                                }
                            }
                        }
                    }
                }
                dataSource.NotifyIfRefreshDue();
            }
        }
        private void ReadSignalsTcp()
        {
            List<string> values = new List<string>();
            var signals = dataSource.Signals.ToList();
            // One module/table/row reference per signal, non-channel signals included, so
            // values[index] lines up with signals[index].
            var references = signals.Select(signal => new clsMtr((int)signal.VariableModule, (int)signal.VariableTable, (int)signal.VariableRow)).ToList();

            if (dataSource.StartTime.HasValue == false)
                dataSource.StartTime = DateTime.Now;

            // One time stamp is shared by every value of the bulk read.
            sampleTimeSec = timeSource.CurrentTimeMs;

            // When the bulk read fails, nothing is recorded and NotifyIfRefreshDue is not called,
            // unlike the per-variable path.
            if (dataSource.Device.ReadValuesToMonitor(references, ref values))
            {
                for (int index = 0; index < signals.Count; index += 1)
                {
                    if (signals[index] is ChannelSettings channel)
                    {
                        double? previousValue = null;
                        if (channel.CurrentValue != null)
                        {
                            var currentValue = channel.CurrentValue.Value;
                            previousValue = currentValue;
                        }

                        if (!double.TryParse(values[index], out double value))
                            continue;
                        channel.CurrentValue = value;
                        dataSource.AddPoint(channel, sampleTimeSec, value);
                        if (channel.DerivateTimeSec == null)
                        {
                            channel.DerivateTimeSec = sampleTimeSec;
                            channel.TriggerDerivateValue = value;
                        }
                        if (channel.TriggerMode != TriggerMode.None)
                        {
                            if (previousValue.HasValue)
                            {
                                if (!MonitorTriggered)
                                {
                                    CheckTrigger(channel, value, previousValue);
                                }
                            }
                        }
                    }
                }
                dataSource.NotifyIfRefreshDue();
            }
        }
    }
}
