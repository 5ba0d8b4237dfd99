using System.Collections.Generic;
using System.Windows.Media;
using Utils.Core.IO.Monitoring;
using Callbacks;
using MultiMonitor.VM.Core;

namespace MultiMonitor.VM
{
    /// <summary>
    /// A source whose sampling can be controlled, as shown in the chart: the device it reads and
    /// the colour of its curves.
    /// </summary>
    public class ControllablePointDataSourceVM<TDevice> : PointDataSourceVM
    {
        private Color color;

        public ControllablePointDataSourceVM(IControllableDataSource<TDevice> dataSource, IList<IBaseValueConverter<double, SignalContext>> converters, ILogger logger)
            : base(dataSource, converters)
        {
            ControllableDataSource = dataSource;
        }

        public IControllableDataSource<TDevice> ControllableDataSource { get; private set; }

        public TDevice Device
        {
            get { return ControllableDataSource.Device; }
        }

        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                NotifyPropertyChanged(() => Color);
            }
        }

        /// <summary>
        /// Stops the sampling of the source.
        /// </summary>
        public override void Dispose()
        {
            ControllableDataSource.Stop();
        }
    }
}
