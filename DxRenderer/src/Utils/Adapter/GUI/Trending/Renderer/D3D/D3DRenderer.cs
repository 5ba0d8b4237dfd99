using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Interop;
using Utils.Core.IO.Monitoring;
using Callbacks;
using DxRenderer;
using Recording.Models;
using Utils.Core.GUI.Trending;
using Utils.Core.GUI.Trending.Data;
using Utils.Core.GUI.Trending.Utils;

namespace Utils.Adapter.GUI.Trending.Renderer.D3D
{
    /// <summary>
    /// Draws the signals of a point source collection on a Direct3D chart surface (DxRenderer): each
    /// signal a line, its points (seconds) fetched from its source as they come and for the
    /// visible area. Also the buffer of those points that the chart state asks.
    /// </summary>
    public class D3DRenderer : IRenderer, IDataSourceBuffer
    {
        private static int nextChartId;

        private readonly object sync = new object();
        private readonly int chartId = Interlocked.Increment(ref nextChartId);
        private readonly D3DImageSurface surface = new D3DImageSurface();
        private readonly IChartState state;
        private readonly ILogger logger;
        private readonly Dictionary<SignalContext, uint> lines = new Dictionary<SignalContext, uint>();
        private readonly Dictionary<SignalContext, double> lastTicks = new Dictionary<SignalContext, double>();
        private IPointDataSourceCollection collection;
        private SignalDrawStyle drawStyle;
        private double? minTick;
        private double? maxTick;
        private uint nextLineId;

        public D3DRenderer(IChartState state, ILogger logger)
        {
            this.state = state;
            this.logger = logger;
            surface.Initialize(chartId);
            Image = new D3DImage();
            state.PropertyChanged += (sender, e) => Render();
        }

        public event BufferRangeChangedEvent lenghtOrPositionChanged;

        /// <summary>
        /// The image the surface is shown in.
        /// </summary>
        public D3DImage Image { get; private set; }

        public IDataSourceBuffer Buffer
        {
            get { return this; }
        }

        public SignalDrawStyle DrawStyle
        {
            get { return drawStyle; }
            set
            {
                drawStyle = value;
                surface.SetMeasurePoints(chartId, value == SignalDrawStyle.MeasurementPoints);
            }
        }

        public SignalDrawMode DrawMode { get; set; }

        public bool DisplaySymbolsForSignals { get; set; }

        public bool AllowDataAppendOverVisibleArea
        {
            get { return true; }
        }

        public double? MinTickBuffer
        {
            get { return minTick; }
        }

        public double? MaxTickBuffer
        {
            get { return maxTick; }
        }

        public bool ChangeDataSource(IPointDataSourceCollection collection)
        {
            if (this.collection != null)
            {
                this.collection.DataSourceAdded -= OnDataSourceAdded;
                this.collection.DataSourceRemoved -= OnDataSourceRemoved;
                foreach (IPointDataSource source in this.collection.DataSources)
                    OnDataSourceRemoved(this.collection, source);
            }
            this.collection = collection;
            collection.DataSourceAdded += OnDataSourceAdded;
            collection.DataSourceRemoved += OnDataSourceRemoved;
            foreach (IPointDataSource source in collection.DataSources)
                OnDataSourceAdded(collection, source);
            return true;
        }

        public double GetYvalue(double position, SignalContext signal)
        {
            lock (sync)
            {
                uint id;
                if (!lines.TryGetValue(signal, out id))
                    return double.NaN;
                return surface.GetValueAt(chartId, id, (float)position);
            }
        }

        /// <summary>
        /// Loads the points of every signal between two times (seconds) anew.
        /// </summary>
        public bool InitFetch(double from, double to)
        {
            ClearSignalPointData();
            if (collection == null)
                return false;
            foreach (IPointDataSource source in collection.DataSources)
            {
                foreach (SignalContext signal in source.Signals)
                    source.GetPoints(signal, from, to, OnPointsRead);
            }
            Render();
            return true;
        }

        public void ClearSignalPointData()
        {
            lock (sync)
            {
                foreach (uint id in lines.Values)
                    surface.ClearData(chartId, id);
                lastTicks.Clear();
                minTick = null;
                maxTick = null;
            }
            RaiseRangeChanged();
        }

        private void OnDataSourceAdded(IPointDataSourceCollection sender, IPointDataSource source)
        {
            source.PointsChanged += OnPointsChanged;
            source.SignalsRemoved += OnSignalsRemoved;
        }

        private void OnDataSourceRemoved(IPointDataSourceCollection sender, IPointDataSource source)
        {
            source.PointsChanged -= OnPointsChanged;
            source.SignalsRemoved -= OnSignalsRemoved;
            OnSignalsRemoved(source, source.Signals);
        }

        private void OnSignalsRemoved(IPointDataSource sender, IList<SignalContext> signals)
        {
            lock (sync)
            {
                foreach (SignalContext signal in signals)
                {
                    uint id;
                    if (lines.TryGetValue(signal, out id))
                    {
                        surface.RemoveLine(chartId, id);
                        lines.Remove(signal);
                        lastTicks.Remove(signal);
                    }
                }
            }
        }

        /// <summary>
        /// Appends what a source has beyond the last point taken of each of its signals.
        /// </summary>
        private void OnPointsChanged(IPointDataSource sender)
        {
            try
            {
                foreach (SignalContext signal in new List<SignalContext>(sender.Signals))
                {
                    double last;
                    lock (sync)
                    {
                        if (!lastTicks.TryGetValue(signal, out last))
                            last = sender.MinTick;
                    }
                    sender.GetPoints(signal, last, sender.MaxTick, OnPointsRead);
                }
                Render();
            }
            catch (Exception e)
            {
                logger.Error("Drawing the new points failed", e);
            }
        }

        private void OnPointsRead(IPointDataSource sender, SignalContext signal, IList<SamplePoint> points)
        {
            if (points == null)
                return;
            lock (sync)
            {
                uint id;
                if (!lines.TryGetValue(signal, out id))
                {
                    id = nextLineId++;
                    lines.Add(signal, id);
                    surface.AddLine(chartId, id);
                }
                surface.SetLineProperties(chartId, id, signal.Visible, (float)signal.Min, (float)signal.Max, (uint)signal.Color);
                double last;
                lastTicks.TryGetValue(signal, out last);
                foreach (SamplePoint point in points)
                {
                    double seconds = DataSourceUtils.FromTickToSeconds(sender.PointTickUnit, point.Tick);
                    // The range of a fetch includes its start, which the last fetch already gave.
                    if (lastTicks.ContainsKey(signal) && seconds <= last)
                        continue;
                    surface.AppendPoint(chartId, id, (float)seconds, (float)point.Value);
                    last = seconds;
                    lastTicks[signal] = seconds;
                    minTick = minTick.HasValue ? Math.Min(minTick.Value, seconds) : seconds;
                    maxTick = maxTick.HasValue ? Math.Max(maxTick.Value, seconds) : seconds;
                }
            }
            RaiseRangeChanged();
        }

        private void Render()
        {
            lock (sync)
            {
                surface.SetChartProperties(chartId, (float)state.ViewAreaXmin, (float)state.ViewAreaxMax);
                surface.Render(chartId);
            }
        }

        private void RaiseRangeChanged()
        {
            BufferRangeChangedEvent handler = lenghtOrPositionChanged;
            if (handler != null)
                handler(minTick, maxTick);
        }
    }
}
