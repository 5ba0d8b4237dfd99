/*
 * Records a chart's point data sources into a ContinuousMonitor. Initialize gathers the devices
 * and signals of every source and hands them, with a description of the current chart view, to the
 * monitor. It then keeps the collection, source, break point and device change events subscribed,
 * so that later changes are forwarded to the monitor as writes, updates or deletes. New samples
 * are pulled per signal through GetPoints, and a per-signal record of the last position sent makes
 * each request start one tick after it. Stop pushes device updates, drops every subscription and
 * closes the monitor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Recording.Models;
using Signal = Callbacks.SignalContext;
using Device = Callbacks.IDevice;
using Utils.Core.GUI.Trending.Data;
using Utils.Core.GUI.Trending.Utils;
using Utils.Core.IO.Monitoring;
using Utils.Core.IO.Monitoring.Enums;


namespace Utils.GUI.Trending.AsyncWriter
{
    public class PointSourceCollectionRecorder
    {
        private readonly ILogger log;
        private readonly IPointDataSourceCollection collection;
        private readonly ISession session;
        private readonly ContinuousMonitor monitor;
        private ContinuousMonitor.ErrorOccured errorOccured;
        private bool isRecording;
        private readonly IChartState chartState;
        private TickUnit tickUnit = TickUnit.SECOND;
        /// <summary>
        /// Holds, for each signal, the position in seconds of the last sample written for it.
        /// OnPointsChanged creates an entry at 0 before its first request, and Callback drops
        /// batches for signals that have no entry.
        /// </summary>
        private readonly Dictionary<Signal, double> _signalToLastSendSeconds = new Dictionary<Signal, double>();

        public PointSourceCollectionRecorder(IPointDataSourceCollection collection, IChartState state, ILogger logger, ISession session, TickUnit tickUnit = TickUnit.SECOND)
        {
            this.tickUnit = tickUnit;
            log = logger;
            this.collection = collection;
            this.session = session;

            // The monitor only gets the logger here; its sessions, devices and signals are
            // supplied in Initialize.
            monitor = new ContinuousMonitor(log);
            chartState = state;
        }

        /// <summary>
        /// Subscriptions go to the private errorOccured delegate, which OnErrorOccured invokes when
        /// the monitor reports an error through the callback given in Initialize.
        /// </summary>
        public event ContinuousMonitor.ErrorOccured ContinuousMonitorErrorOccured
        {
            add { errorOccured += value; }
            remove { errorOccured -= value; }
        }

        public bool IsRecording
        {
            get { return isRecording; }
            set { isRecording = value; }
        }

        public bool Initialize()
        {
            // Without a session nothing is subscribed and IsRecording keeps its value.
            if (session == null)
                return false;

            IList<Device> devices = new List<Device>();
            IList<Signal> signals = new List<Signal>();

            SubscribeUpdates(collection);

            foreach (IPointDataSource datasource in collection.DataSources)
            {
                // Every source must use the recorder's tick unit, because samples are written with
                // their raw ticks; a mismatch throws out of Initialize.
                if (datasource.PointTickUnit != tickUnit)
                    throw new NotImplementedException("Different tick unit is not supported for AsyncWriter");

                SubscrideDatasourceUpdate(datasource);

                foreach (Device dev in datasource.Devices)
                {
                    devices.Add(dev);
                }

                foreach (Signal signal in datasource.Signals)
                {
                    signals.Add(signal);
                }
            }

            // The monitor receives the given session, a GeneralInfo built from the current chart
            // view, the gathered devices and signals, and OnErrorOccured as its error callback;
            // the result also becomes IsRecording.
            bool result = monitor.Initialize(session, createSession(), devices, signals, 5000, 30000, OnErrorOccured);
            IsRecording = result;

            if (!result)
            {
                // On failure the collection and per-source subscriptions are removed again, so no
                // handler goes on sending to a monitor that did not start.
                UnSubscribeUpdates(collection);

                foreach (IPointDataSource datasource in collection.DataSources)
                {
                    UnSubscrideDatasourceUpdate(datasource);
                }
            }

            return result;
        }

        private void OnBreakPointsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Added break points are written and removed ones deleted; Replace, Move and Reset are
            // ignored.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (DataItem point in e.NewItems)
                    {
                        monitor.Write(point);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (DataItem point in e.OldItems)
                    {
                        bool res = monitor.Delete(point);
                    }
                    break;
            }
        }

        private void OnDeviceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only added devices are forwarded; removals and resets do not reach the monitor.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (Device device in e.NewItems)
                    {
                        monitor.Write(device);
                    }
                    break;
            }
        }

        public void Stop()
        {
            UnSubscribeUpdates(collection);
            // Each device of each source is sent through Update before that source is
            // unsubscribed, and the monitor is closed only after all sources are done.
            foreach (IPointDataSource datasource in collection.DataSources)
            {
                foreach (Device device in datasource.Devices)
                {
                    bool b = monitor.Update(device);
                }

                UnSubscrideDatasourceUpdate(datasource);
            }
            monitor.Close();
            IsRecording = false;
        }

        private void SubscribeUpdates(IPointDataSourceCollection coll)
        {
            coll.DataSourceSignalsAdded += OnDatasourceSignalsAdded;
            coll.DataSourceRemoved += OnDatasourceRemoved;
            coll.DataSourceAdded += OnDatasourceAdded;
            coll.DataSourceSignalsRemoved += OnDatasourceSignalsRemoved;
        }

        private void UnSubscribeUpdates(IPointDataSourceCollection coll)
        {
            coll.DataSourceSignalsAdded -= OnDatasourceSignalsAdded;
            coll.DataSourceRemoved -= OnDatasourceRemoved;
            coll.DataSourceAdded -= OnDatasourceAdded;
            coll.DataSourceSignalsRemoved -= OnDatasourceSignalsRemoved;
        }

        private void SubscrideDatasourceUpdate(IPointDataSource datasource)
        {
            // BreakPoints and Devices must implement INotifyCollectionChanged, otherwise the cast
            // throws InvalidCastException.
            datasource.PointsChanged += OnPointsChanged;
            ((INotifyCollectionChanged)datasource.BreakPoints).CollectionChanged += OnBreakPointsChanged;
            ((INotifyCollectionChanged)datasource.Devices).CollectionChanged += OnDeviceChanged;
        }

        private void UnSubscrideDatasourceUpdate(IPointDataSource datasource)
        {
            datasource.PointsChanged -= OnPointsChanged;
            ((INotifyCollectionChanged)datasource.BreakPoints).CollectionChanged -= OnBreakPointsChanged;
            ((INotifyCollectionChanged)datasource.Devices).CollectionChanged -= OnDeviceChanged;
        }

        private void OnDatasourceSignalsRemoved(IPointDataSource sender, IList<Signal> removedSignals)
        {
            // Removed signals are flagged Deleted and then sent through Update.
            foreach (Signal signal in removedSignals)
            {
                signal.Deleted = true;
                bool b = monitor.Update(signal);
            }
        }

        private void OnDatasourceAdded(IPointDataSourceCollection sender, IPointDataSource addedSource)
        {
            // A source added after Initialize gets the same tick unit check. Its devices are
            // written and its events subscribed, while its signals reach the monitor only through
            // later sample batches.
            if (addedSource.PointTickUnit != tickUnit)
                throw new NotImplementedException("Different tick unit is not supported for AsyncWriter");

            foreach (Device device in addedSource.Devices)
            {
                monitor.Write(device);
            }

            SubscrideDatasourceUpdate(addedSource);
        }

        private void OnDatasourceRemoved(IPointDataSourceCollection sender, IPointDataSource addedSource)
        {
            // The parameter holds the removed source; its signals are flagged Deleted and sent
            // through Write, not Update.
            foreach (Signal signal in addedSource.Signals)
            {
                signal.Deleted = true;
                bool b = monitor.Write(signal);
            }

            UnSubscrideDatasourceUpdate(addedSource);
        }

        private void OnDatasourceSignalsAdded(IPointDataSource sender, IList<Signal> addedSignals)
        {
            foreach (Signal signal in addedSignals)
            {
                bool b = monitor.Write(signal);
            }
        }

        private void OnPointsChanged(IPointDataSource sender)
        {
            // Every signal of the source that changed is requested again, starting one tick past
            // its last sent position. For a new signal the entry is 0, so from equals the length
            // of one tick in seconds; with a stored 12.0 and a tick worth 0.001 seconds, from is
            // 12.001.
            foreach (Signal signal in sender.Signals)
            {
                double lastLoadedSec = 0;

                if (!_signalToLastSendSeconds.ContainsKey(signal))
                {
                    // The entry is added before GetPoints runs, so Callback accepts the answer
                    // whether the source replies at once or later.
                    _signalToLastSendSeconds.Add(signal, 0);
                }
                else
                    lastLoadedSec = _signalToLastSendSeconds[signal];

                double from = lastLoadedSec + DataSourceUtils.FromTickToSeconds(sender.PointTickUnit, 1);
                // MaxTick is passed unchanged as the end of the range.
                double to = sender.MaxTick;

                sender.GetPoints(signal, from, to, Callback);
            }
        }

        public void Callback(IPointDataSource sender, Signal signal,
            IList<SamplePoint> points)
        {
            // Batches are accepted only for signals that OnPointsChanged has already registered.
            if (_signalToLastSendSeconds.ContainsKey(signal))
            {
                // A source answers a range without new samples with an empty list; nothing is
                // sent then and the last sent position stays.
                if (points.Count == 0)
                    return;
                // The stored value is in seconds, converted from the last tick of this batch.
                _signalToLastSendSeconds[signal] = DataSourceUtils.FromTickToSeconds(sender.PointTickUnit, points[points.Count - 1].Tick);
                foreach (SamplePoint point in points)
                {
                    // Each sample keeps its raw tick and value and is wrapped together with its
                    // signal.
                    bool b = monitor.Write(new SignalSample(point.Tick, point.Value, signal));
                }
            }
            else
            {
                // Samples for an unregistered signal are not written; only this error is logged.
                log.ErrorWithFormat("Signal {0} was not loaded with all points, it will be written when all the points will be loaded", signal.Name);
            }
        }

        private void OnErrorOccured(ContinuousMonitor.ContinuousMonitorError error)
        {
            // The error reaches subscribers only if at least one handler is attached.
            if (errorOccured != null) errorOccured(error);
        }

        private GeneralInfo createSession()
        {
            // The view description starts at the current local time, uses a fixed common Y range
            // of -4 to 4 and the recorder's tick unit. The scroll position and axis width are
            // converted from the chart view's seconds into ticks. Convert rounds each value to the
            // nearest integer, with halves going to the even one, and throws OverflowException for
            // values that do not fit, such as a width below -0.5.
            return new ChartViewOptions
                   {
                       StartTime = TimeStampConverter.ToTimeStamp(DateTime.Now),
                       CommonYMax = 4,
                       CommonYMin = -4,
                       TickUnit = tickUnit,
                       ScrollPositionTick = Convert.ToInt64(DataSourceUtils.FromSecondsToTick(tickUnit, chartState.ViewAreaXmin)),
                       XAxisWidthTick = Convert.ToUInt64(DataSourceUtils.FromSecondsToTick(tickUnit, chartState.ViewAreaWidth)),
                   };
        }
    }
}
