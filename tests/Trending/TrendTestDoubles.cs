using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Callbacks;
using Recording.Models;
using Utils.Core.GUI.Trending;
using Utils.Core.GUI.Trending.Data;
using Utils.Core.GUI.Trending.Utils;

namespace DCT.Tests.Trending
{
    internal static class NativeSqlite
    {
        /// <summary>
        /// xunit runs a shadow copy of System.Data.SQLite.dll, and Mono looks for the native
        /// SQLite.Interop beside the assembly it runs: the build's copy is put there too.
        /// </summary>
        public static void PlaceBesideShadowCopy()
        {
            string native = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libSQLite.Interop.so");
            string dir = System.IO.Path.GetDirectoryName(typeof(System.Data.SQLite.SQLiteConnection).Assembly.Location);
            string target = System.IO.Path.Combine(dir, "libSQLite.Interop.so");
            if (System.IO.File.Exists(native) && !System.IO.File.Exists(target))
                System.IO.File.Copy(native, target);
        }
    }

    /// <summary>
    /// Logger that keeps the errors.
    /// </summary>
    internal class ListLogger : Utils.Core.IO.Monitoring.ILogger
    {
        public readonly List<string> Errors = new List<string>();

        public void Debug(string message) { }
        public void Warning(string message) { }
        public void Error(string message) { lock (Errors) Errors.Add(message); }
        public void Error(string message, Exception exception) { Error(message + " " + exception.Message); }
        public void ErrorWithFormat(string format, params object[] args) { Error(string.Format(format, args)); }
        public void FatalError(string message, Exception exception) { Error(message + " " + exception.Message); }
    }

    /// <summary>
    /// Point source holding its samples in memory; ticks and range in seconds.
    /// </summary>
    internal class MemoryPointSource : IModifiablePointDataSource
    {
        public readonly Dictionary<SignalContext, List<SamplePoint>> Samples = new Dictionary<SignalContext, List<SamplePoint>>();
        private double maxTick;

        public MemoryPointSource(PointDataSourceType type = PointDataSourceType.Trend)
        {
            Type = type;
        }

        public event PointsChangedEvent PointsChanged;
        public event SignalsChangedEvent SignalsAdded;
        public event SignalsChangedEvent SignalsRemoved;

        public string Description { get { return "memory"; } }
        public PointDataSourceType Type { get; private set; }
        public TickUnit PointTickUnit { get { return TickUnit.SECOND; } }
        public double MinTick { get; set; }
        public double MaxTick { get { return maxTick; } }
        public ObservableCollection<IDevice> Devices { get; } = new ObservableCollection<IDevice>();
        public ObservableCollection<SignalContext> Signals { get; } = new ObservableCollection<SignalContext>();
        public ObservableCollection<IBreakPoint> BreakPoints { get; } = new ObservableCollection<IBreakPoint>();

        public void AddSignal(SignalContext signal)
        {
            Signals.Add(signal);
            Samples[signal] = new List<SamplePoint>();
            if (SignalsAdded != null)
                SignalsAdded(this, new List<SignalContext> { signal });
        }

        public void RemoveSignal(SignalContext signal)
        {
            Signals.Remove(signal);
            if (SignalsRemoved != null)
                SignalsRemoved(this, new List<SignalContext> { signal });
        }

        public void Sample(SignalContext signal, long tick, double value)
        {
            Samples[signal].Add(new SamplePoint(tick, value) { Owner = signal });
            maxTick = Math.Max(maxTick, tick);
        }

        /// <summary>
        /// Moves the newest tick and tells the listeners.
        /// </summary>
        public void SetMaxTick(double tick)
        {
            maxTick = tick;
            FirePointsChanged();
        }

        public void FirePointsChanged()
        {
            if (PointsChanged != null)
                PointsChanged(this);
        }

        public int GetPointsCalls;

        public void GetPoints(SignalContext signal, double from, double to, SignalPointsReadEvent callback)
        {
            GetPointsCalls++;
            callback(this, signal, Samples[signal].Where(p => p.Tick >= from && p.Tick <= to).ToList());
        }
    }

    /// <summary>
    /// Renderer buffer that appends beyond the visible area, so the chart state never fetches.
    /// </summary>
    internal class AppendingBuffer : IDataSourceBuffer
    {
        public event BufferRangeChangedEvent lenghtOrPositionChanged;
        public bool AllowDataAppendOverVisibleArea { get { return true; } }
        public double? MinTickBuffer { get { return null; } }
        public double? MaxTickBuffer { get { return null; } }
        public bool InitFetch(double from, double to) { return true; }
        public void ClearSignalPointData() { }
    }
}
