using GalbeVan;
using MultiMonitor.VM;
using MultiMonitor.VM.Core;
using Utils.Adapter.GUI.Trending.Base.Renderer;
using Utils.Core.GUI.Trending;
using Utils.Core.GUI.Trending.Data;
using Utils.Core.GUI.Trending.Utils.Buffer;
using Utils.Core.IO.Monitoring.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils.Core.IO.Monitoring;
using App.UnixTime;
using Callbacks;
using Recording.Models;
using Utils.Core.GUI.Trending.Utils;
using ISignal = Callbacks.SignalContext;
using ITrendPoint = Recording.Models.SamplePoint;
using TrendPoint = Recording.Models.SignalSample;
using ArchiveRecord = Recording.Models.DataItem;
namespace App.Drives {
    /// <summary>
    /// The Datasource will be added to a trending renderer.
    /// The renderer will fire updates in a defined interval. After that the actual updates of the drawn points can be set by firing <see cref="PointDatasourceBase.FirePointsChanged">FirePointsChanged</see>.
    /// </summary>
    public class DriveTrendDataSource
        : PointDatasourceBase, IControllableDataSource<Drive> {
        #region constants

        // [ms]
        private const int MaxSampleIntervalMs = 10000;
        // [ms]
        private const int DefaultSampleIntervalMs = 500;

        #endregion

        #region fields

        private readonly ITimeSource _timeSource;
        private readonly ILogger _logger;
        private readonly SignalSampler _sampler;  // read signals
        // maximum tick
        private double _maxTick;
        // minimum tick
        private double _minTick;
        // last known update
        private double _lastUpdate;
        private bool _restartPending;
        private DateTime? _startTime;
        private Drive _device;
        private ISamplingSettings _settings;
        private readonly Dictionary<ISignal, SafeBuffer<ITrendPoint>> _buffers = new Dictionary<ISignal, SafeBuffer<ITrendPoint>>();

        #endregion

        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public DriveTrendDataSource(Drive drive,
                                    ColorPalette palette,
                                    ITimeSource hmi,
                                    ILogger logger)
            : base(palette) {
            this._timeSource = hmi;
            this._logger = logger;
            Device = drive;
            // Breakpoints use Devices[0], so this entry must be added before any of them is
            // created.
            Devices.Add(drive.GetDevice());

            Settings = new SamplingSettings {
                SampleIntervalMs = (ulong)DefaultSampleIntervalMs
            };

            _sampler = new SignalSampler(hmi, this, (SamplingSettings)Settings);
            // The range starts empty, with min and max both at the construction time.
            _lastUpdate = _minTick = _maxTick = hmi.CurrentTimeMs;
            _logger.Debug(string.Format("#### PowerCurveRenderer_{0}(): Ticks: {1}/{2}",
                Device.DriveName,
                _minTick,
                _maxTick));
        }

        #endregion

        /// <summary>
        /// Sample frequency in seconds (unit ticks).
        /// </summary>
        private double UpdateFregSec {
            get {
                if (Settings.ActualSampleIntervalMs > 1000) {
                    return (ulong)((long)Settings.ActualSampleIntervalMs + 500/2) / (double)TimeSpan.TicksPerSecond;
                }
                return 1; // 1ms
            }
        }

        public DateTime? StartTime {
            get => _startTime;
            set {
                _startTime = value;
                // notify property changed
                StartTimeChanged?.Invoke(this, value ?? new DateTime());
            }
        }

        public Drive Device {
            get => _device;
            private set => _device = value;
        }

        public ISamplingSettings Settings {
            get => _settings;
            private set => _settings = value;
        }

        public void Start() {
            _sampler.Start(); // starts the read-out process
            // The marker is added only when starting after a Stop or Reset. The very first Start
            // adds none.
            if (_restartPending) {
                _restartPending = false;
                BreakPoints.Add(new ArchiveRecord {
                    Device = Devices[0],
                    Description = "Line charts start",
                    Tick = (long)(_timeSource.CurrentTimeMs * TimeSpan.TicksPerMillisecond),
                    RealTime = UnixTimeConverter.ToUnixSeconds(DateTime.Now),
                    Type = BreakPointType.System
                });
            }
        }

        public void Stop() {
            // Makes the next Start record a "Line charts start" breakpoint.
            _restartPending = true;
            _sampler.Stop(); // stops the read-out
        }

        public void Reset() {
            // Collapses the time range to the current time, matching the empty buffers below.
            _lastUpdate = _minTick = _maxTick = _timeSource.CurrentTimeMs;
            _restartPending = true;
            _logger.Debug(string.Format("#### StopAndClear(): {0}, ticks: {1}/{2}",
                Device.DriveName,
                _minTick,
                _maxTick));

            foreach (var kvp in _buffers) {
                kvp.Value.Clear();
            }
            this.StartTime = default;
        }
        /// <summary>
        /// Called by <see cref="SignalSampler">DataLogger</see> whether new sample points are existing.
        /// </summary>
        /// <param name="signal">Actual signal</param>
        /// <param name="timeStampMsec">Timestamp [msec]</param>
        /// <param name="yValue">y-Axis value</param>
        public void AddPoint(ISignal signal, double timeStampMsec, double yValue) {
            // Only signals registered through AddSignal have a buffer. Samples for any other
            // signal, or for one already removed, are discarded.
            if (!_buffers.ContainsKey(signal)) {
                return;
            }
            // Points are dropped until StartTime holds a value. Reset sets it back to null, so
            // sampling after a Reset records nothing until StartTime is set again.
            if (!StartTime.HasValue) {
                return;
            }
            // Milliseconds become ticks at 10000 per ms, so 1.5 ms gives 15000. The cast truncates
            // anything below one tick.
            var point = new TrendPoint((long)(timeStampMsec * TimeSpan.TicksPerMillisecond),
                                                yValue,
                                                signal);
            _buffers[signal].AddLast(point);

            // Only the upper bound moves here. MinTick stays at the time of construction or of the
            // last Reset.
            if (timeStampMsec > _maxTick)    // Upper tick
                _maxTick = timeStampMsec;
        }

        /// <summary>
        /// Called by the <see cref="SignalSampler">DataLogger's</see> thread after all signals passed.
        /// </summary>
        public void NotifyIfRefreshDue() {
            // Throttles FirePointsChanged so the chart refreshes at most once per UpdateFregSec.
            // Calls that come sooner do nothing.
            if (_timeSource.CurrentTimeMs - _lastUpdate < UpdateFregSec) { // current time - last know update
                return;
            }

            FirePointsChanged();
            // The time is read again after the notification, so the next interval is counted from
            // when the handlers return.
            _lastUpdate = _timeSource.CurrentTimeMs;
        }

        /// <summary>
        /// Called by the trending renderer's background thread (in most cases). Here are the points getting asynchronous loaded and passed to the renderer.
        /// </summary>
        /// <param name="signal">Signal for those points should be loaded.</param>
        /// <param name="from">Start tick.</param>
        /// <param name="to">EndTick.</param>
        /// <param name="callback">Callback which should be called after loading has been completed.</param>
        public override void GetPoints(ISignal signal, double from, double to, SignalPointsReadEvent callback) {
            IsBusy = true;
            if (_buffers.ContainsKey(signal)) {
                // The range arrives in seconds, as the recorder and the chart ask for it, while
                // points hold ticks, so both ends are scaled. For example, from=2 and to=3 keep
                // ticks 20000000 to 30000000 inclusive. The filter runs on a list built from the
                // buffer, not on the buffer itself.
                callback(this, signal, _buffers[signal].ToList().FindAll(c => c.Tick >= from * TimeSpan.TicksPerSecond && c.Tick <= to * TimeSpan.TicksPerSecond));
            }
            else {
                // A signal without a buffer is answered with null rather than an empty list.
                callback(this, signal, null);
            }
            IsBusy = false;
        }

        public override string Description => BuildDescription();

        public string BuildDescription() {
            var description = string.Empty;
            // Ethernet links are described as label, address, label and port joined by '='.
            // Serial links are described as COM port and baud rate. Any other link type gives an
            // empty string.
            if (Device.CommunicationSettings.Media == CommunicationSettings.CommunicationType.Ethernet) {
                description += "IP" + "=";
                description += Device.CommunicationSettings.IP + "=";
                description += "PORT" + "=";
                description += Device.CommunicationSettings.Port;
            }
            else if (Device.CommunicationSettings.Media == CommunicationSettings.CommunicationType.Serial) {
                description += "COM";
                description += Device.CommunicationSettings.ComPort;
                description += "; ";
                description += Device.CommunicationSettings.Baudrate;
            }
            return description;
        }

        public override TickUnit PointTickUnit => TickUnit.Ticks;

        public override PointDataSourceType Type => PointDataSourceType.Digital;

        // The range is kept in milliseconds and given in seconds, the unit of its callers.
        public override double MaxTick => _maxTick / 1000;

        public override double MinTick => _minTick / 1000;

        public override void AddSignal(ISignal signal) {
            if (!_buffers.ContainsKey(signal)) {
                // A buffer is created only once per signal, so adding a signal twice keeps its
                // existing points.
                _buffers.Add(signal, new SafeBuffer<ITrendPoint>(10000));
            }
            base.AddSignal(signal);
        }

        public override void RemoveSignal(ISignal signal) {
            // The base class drops the signal first, and then its buffered points are released.
            base.RemoveSignal(signal);
            if (_buffers.ContainsKey(signal)) {
                _buffers.Remove(signal);
            }
        }

        public void AddConnectedBreakPoint(double timeStampMsec) {
            BreakPoints.Add(new ArchiveRecord {
                Device = Devices[0],
                Description = "Loggerstart " + Device,
                Tick = (long)(timeStampMsec * TimeSpan.TicksPerMillisecond),
                RealTime = UnixTimeConverter.ToUnixSeconds(DateTime.Now),
                Type = BreakPointType.System
            });
            // Lets bindings re-read IsOnline after a logger breakpoint.
            base.NotifyPropertyChanged(() => IsOnline);
        }

        public void AddDisconnectedBreakPoint(double timeStampMsec) {
            BreakPoints.Add(new ArchiveRecord {
                Device = Devices[0],
                Description = "Loggerstart " + Device + "connected",
                Tick = (long)(timeStampMsec * TimeSpan.TicksPerMillisecond),
                RealTime = UnixTimeConverter.ToUnixSeconds(DateTime.Now),
                Type = BreakPointType.System
            });
            base.NotifyPropertyChanged(() => IsOnline);
        }

        /// <summary>
        /// Marks where a channel's trigger fired (see SignalSampler.CheckTrigger).
        /// </summary>
        public void AddTriggerBreakPoint(ISignal signal, double timeStampMsec) {
            BreakPoints.Add(new ArchiveRecord {
                Device = Devices[0],
                Description = "Trigger " + signal.Name,
                Tick = (long)(timeStampMsec * TimeSpan.TicksPerMillisecond),
                RealTime = UnixTimeConverter.ToUnixSeconds(DateTime.Now),
                Type = BreakPointType.System
            });
        }

        public void OnSignalChanged(ChannelSettings signal) {
        }

        public bool IsStarted => !_sampler.IsStopped;

        public bool IsOnline => Device.IsOnline;

        public override void Dispose() {
            // Stop first so the sampler stops delivering points before the base class is disposed.
            Stop();
            base.Dispose();
        }

        public event DataSourceStartTimeChangedEvent StartTimeChanged;

    }
}
