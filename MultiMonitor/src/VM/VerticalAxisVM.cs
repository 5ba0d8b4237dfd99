using System.Collections.Generic;
using System.Linq;

namespace MultiMonitor.VM
{
    /// <summary>
    /// The vertical axes of the chart: one for each signal of the collection's sources.
    /// </summary>
    public class VerticalAxisVM : ViewModelBase
    {
        private readonly PointDataSourceCollection collection;

        public VerticalAxisVM(PointDataSourceCollection collection)
        {
            this.collection = collection;
            collection.DataSourceVmAdded += OnDataSourceVmChanged;
            collection.DataSourceVmRemoved += OnDataSourceVmChanged;
            collection.DataSourceSignalsAdded += (sender, signals) => NotifyPropertyChanged(() => Signals);
            collection.DataSourceSignalsRemoved += (sender, signals) => NotifyPropertyChanged(() => Signals);
        }

        public IList<SignalVM> Signals
        {
            get { return collection.DataSourcesVm.SelectMany(d => d.SignalsVM).ToList(); }
        }

        private void OnDataSourceVmChanged(PointDataSourceCollection sender, PointDataSourceVM source)
        {
            NotifyPropertyChanged(() => Signals);
        }
    }
}
