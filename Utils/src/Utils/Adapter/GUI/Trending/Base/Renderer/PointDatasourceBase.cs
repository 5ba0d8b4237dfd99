using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Callbacks;
using Utils.Core.GUI.Trending;
using Utils.Core.GUI.Trending.Data;
using Utils.Core.GUI.Trending.Utils;
using Utils.GUI.Common.MVVM;

namespace Utils.Adapter.GUI.Trending.Base.Renderer
{
    /// <summary>
    /// Base of the point sources: keeps their devices, signals and break points, colours added
    /// signals from a palette, and tells the renderer when new points can be loaded.
    /// </summary>
    public abstract class PointDatasourceBase : ModelBase, IModifiablePointDataSource, IDisposable
    {
        private readonly ColorPalette palette;
        private bool isBusy;
        private bool isVisible = true;

        protected PointDatasourceBase(ColorPalette palette)
        {
            this.palette = palette;
            Devices = new ObservableCollection<IDevice>();
            Signals = new ObservableCollection<SignalContext>();
            BreakPoints = new ObservableCollection<IBreakPoint>();
        }

        public event PointsChangedEvent PointsChanged;
        public event SignalsChangedEvent SignalsAdded;
        public event SignalsChangedEvent SignalsRemoved;

        public abstract string Description { get; }
        public abstract PointDataSourceType Type { get; }
        public abstract TickUnit PointTickUnit { get; }
        public abstract double MinTick { get; }
        public abstract double MaxTick { get; }

        public ObservableCollection<IDevice> Devices { get; private set; }
        public ObservableCollection<SignalContext> Signals { get; private set; }
        public ObservableCollection<IBreakPoint> BreakPoints { get; private set; }

        /// <summary>
        /// True while the source loads points.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                NotifyPropertyChanged(() => IsBusy);
            }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
                NotifyPropertyChanged(() => IsVisible);
            }
        }

        public abstract void GetPoints(SignalContext signal, double from, double to, SignalPointsReadEvent callback);

        public virtual void AddSignal(SignalContext signal)
        {
            if (palette != null)
                signal.Color = palette.NextColor();
            Signals.Add(signal);
            SignalsChangedEvent handler = SignalsAdded;
            if (handler != null)
                handler(this, new List<SignalContext> { signal });
        }

        public virtual void RemoveSignal(SignalContext signal)
        {
            if (!Signals.Remove(signal))
                return;
            SignalsChangedEvent handler = SignalsRemoved;
            if (handler != null)
                handler(this, new List<SignalContext> { signal });
        }

        /// <summary>
        /// Tells the listeners that new points can be loaded.
        /// </summary>
        protected void FirePointsChanged()
        {
            PointsChangedEvent handler = PointsChanged;
            if (handler != null)
                handler(this);
        }

        public virtual void Dispose()
        {
            BreakPoints.Clear();
            Signals.Clear();
            Devices.Clear();
        }
    }
}
