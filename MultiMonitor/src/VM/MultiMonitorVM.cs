using System;
using System.Linq;
using System.Windows.Threading;
using Utils.Core.IO.Monitoring;
using Utils.Core.GUI.Trending.Data;

namespace MultiMonitor.VM
{
    /// <summary>
    /// The multi-monitoring view: chart state, renderer, overlay and vertical axes of one point
    /// source collection. The timer refreshes the signals' live values.
    /// </summary>
    public class MultiMonitorVM : ViewModelBase
    {
        private readonly DispatcherTimer timer;
        private bool isHistogramVisible = true;

        public MultiMonitorVM(PointDataSourceCollection dataSources, ChartState state, IRenderer renderer, ILogger logger,
            MonitorOverlayVM overlayVm, VerticalAxisVM verticalAxisVm, DispatcherTimer timer)
        {
            DataSources = dataSources;
            State = state;
            Renderer = renderer;
            Logger = logger;
            OverlayVm = overlayVm;
            VerticalAxisVm = verticalAxisVm;
            this.timer = timer;
            if (timer != null)
            {
                timer.Tick += OnTimerTick;
                timer.Start();
            }
        }

        public PointDataSourceCollection DataSources { get; private set; }

        public ChartState State { get; private set; }

        public IRenderer Renderer { get; private set; }

        public ILogger Logger { get; private set; }

        public MonitorOverlayVM OverlayVm { get; private set; }

        public VerticalAxisVM VerticalAxisVm { get; private set; }

        public bool IsHistogramVisible
        {
            get { return isHistogramVisible; }
            set
            {
                isHistogramVisible = value;
                NotifyPropertyChanged(() => IsHistogramVisible);
            }
        }

        /// <summary>
        /// Stops the timer and the chart state's polling, and detaches the overlay's handlers.
        /// </summary>
        public void TearDown()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Tick -= OnTimerTick;
            }
            if (OverlayVm != null)
                OverlayVm.TearDown();
            State.TearDown();
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            foreach (SignalVM signal in DataSources.DataSourcesVm.SelectMany(d => d.SignalsVM))
                signal.UpdateActual();
        }
    }
}
