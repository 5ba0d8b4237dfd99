using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Callbacks;
using MultiMonitor.VM.Core;
using Utils.Core.GUI.Trending;
using Utils.Core.GUI.Trending.Data;
using Utils.Core.GUI.Trending.Utils;

namespace MultiMonitor.VM
{
    /// <summary>
    /// The point sources one chart shows, with view models of their sources and break points.
    /// MinTick and MaxTick (seconds) span all sources, each moved by its offset.
    /// </summary>
    public class PointDataSourceCollection : ViewModelBase, IPointDataSourceCollection
    {
        private readonly uint maxDataSources;
        private readonly List<IPointDataSource> dataSources = new List<IPointDataSource>();
        private readonly ObservableCollection<PointDataSourceVM> dataSourcesVm = new ObservableCollection<PointDataSourceVM>();
        private readonly ObservableCollection<BreakPointVm> breakPoints = new ObservableCollection<BreakPointVm>();
        private readonly IList<IBaseValueConverter<double, SignalContext>> converters;
        private double minTick;
        private double maxTick;

        /// <param name="maxDataSources">how many sources the chart takes, 0 for any number</param>
        public PointDataSourceCollection(uint maxDataSources)
            : this(maxDataSources, null)
        {
        }

        public PointDataSourceCollection(uint maxDataSources, IList<IBaseValueConverter<double, SignalContext>> converters)
        {
            this.maxDataSources = maxDataSources;
            this.converters = converters;
            DataSourcesVm = new ReadOnlyObservableCollection<PointDataSourceVM>(dataSourcesVm);
            BreakPointsVm = new BreakPointVmCollection(breakPoints);
        }

        public event DataSourceChangedEvent DataSourceAdded;
        public event DataSourceChangedEvent DataSourceRemoved;
        public event DataSourceSignalsChangedEvent DataSourceSignalsAdded;
        public event DataSourceSignalsChangedEvent DataSourceSignalsRemoved;
        public event DatasourceVmChanged DataSourceVmAdded;
        public event DatasourceVmChanged DataSourceVmRemoved;

        public IList<IPointDataSource> DataSources
        {
            get { return dataSources.AsReadOnly(); }
        }

        public ReadOnlyObservableCollection<PointDataSourceVM> DataSourcesVm { get; private set; }

        public BreakPointVmCollection BreakPointsVm { get; private set; }

        /// <summary>
        /// The type of the first source; Trend while there is none.
        /// </summary>
        public PointDataSourceType Type
        {
            get { return dataSources.Count > 0 ? dataSources[0].Type : PointDataSourceType.Trend; }
        }

        public double MinTick
        {
            get { return minTick; }
            private set
            {
                if (minTick == value)
                    return;
                minTick = value;
                NotifyPropertyChanged(() => MinTick);
            }
        }

        public double MaxTick
        {
            get { return maxTick; }
            private set
            {
                if (maxTick == value)
                    return;
                maxTick = value;
                NotifyPropertyChanged(() => MaxTick);
            }
        }

        public bool AddDataSource(IPointDataSource source)
        {
            if (source == null || dataSources.Contains(source))
                return false;
            return AddDataSource(new PointDataSourceVM(source, converters));
        }

        /// <summary>
        /// Adds a source with the view model made for it.
        /// </summary>
        public bool AddDataSource(PointDataSourceVM vm)
        {
            IPointDataSource source = vm.DataSource;
            if (dataSources.Contains(source))
                return false;
            if (maxDataSources != 0 && dataSources.Count >= maxDataSources)
                return false;

            dataSources.Add(source);
            dataSourcesVm.Add(vm);
            source.PointsChanged += OnPointsChanged;
            source.SignalsAdded += OnSignalsAdded;
            source.SignalsRemoved += OnSignalsRemoved;
            source.BreakPoints.CollectionChanged += OnBreakPointsChanged;
            vm.PropertyChanged += OnDataSourceVmChanged;
            foreach (IBreakPoint breakPoint in source.BreakPoints)
                AddBreakPoint(vm, breakPoint);
            UpdateRange();

            if (DataSourceAdded != null)
                DataSourceAdded(this, source);
            if (DataSourceVmAdded != null)
                DataSourceVmAdded(this, vm);
            return true;
        }

        public bool RemoveDataSource(IPointDataSource source)
        {
            int index = dataSources.IndexOf(source);
            if (index < 0)
                return false;

            PointDataSourceVM vm = dataSourcesVm[index];
            source.PointsChanged -= OnPointsChanged;
            source.SignalsAdded -= OnSignalsAdded;
            source.SignalsRemoved -= OnSignalsRemoved;
            source.BreakPoints.CollectionChanged -= OnBreakPointsChanged;
            vm.PropertyChanged -= OnDataSourceVmChanged;
            foreach (BreakPointVm breakPoint in breakPoints.Where(b => source.BreakPoints.Contains(b.Original)).ToList())
                breakPoints.Remove(breakPoint);
            dataSources.RemoveAt(index);
            dataSourcesVm.RemoveAt(index);
            vm.Detach();
            UpdateRange();

            if (DataSourceRemoved != null)
                DataSourceRemoved(this, source);
            if (DataSourceVmRemoved != null)
                DataSourceVmRemoved(this, vm);
            return true;
        }

        /// <summary>
        /// Removes a break point from its source.
        /// </summary>
        public bool RemoveBreakPoint(BreakPointVm breakPoint)
        {
            foreach (IPointDataSource source in dataSources)
            {
                if (source.BreakPoints.Contains(breakPoint.Original))
                    return source.BreakPoints.Remove(breakPoint.Original);
            }
            return false;
        }

        private void AddBreakPoint(PointDataSourceVM vm, IBreakPoint breakPoint)
        {
            double seconds = DataSourceUtils.FromTickToSeconds(vm.PointTickUnit, breakPoint.Tick);
            BreakPointVm breakPointVm = new BreakPointVm(breakPoint, vm.FindDevice(breakPoint.Device), seconds);
            breakPointVm.Xoffset = vm.Offset;
            breakPoints.Add(breakPointVm);
        }

        private void OnBreakPointsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PointDataSourceVM vm = dataSourcesVm.FirstOrDefault(d => d.DataSource.BreakPoints == sender);
            if (vm == null)
                return;
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (BreakPointVm breakPoint in breakPoints.Where(b => !vm.DataSource.BreakPoints.Contains(b.Original)).ToList())
                    breakPoints.Remove(breakPoint);
                return;
            }
            if (e.OldItems != null)
                foreach (IBreakPoint old in e.OldItems)
                    breakPoints.Remove(breakPoints.FirstOrDefault(b => b.Original == old));
            if (e.NewItems != null)
                foreach (IBreakPoint added in e.NewItems)
                    AddBreakPoint(vm, added);
        }

        private void OnDataSourceVmChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            PointDataSourceVM vm = (PointDataSourceVM)sender;
            if (e.PropertyName != "Offset")
                return;
            foreach (BreakPointVm breakPoint in breakPoints.Where(b => vm.DataSource.BreakPoints.Contains(b.Original)))
                breakPoint.Xoffset = vm.Offset;
            UpdateRange();
        }

        private void OnPointsChanged(IPointDataSource sender)
        {
            UpdateRange();
        }

        private void OnSignalsAdded(IPointDataSource sender, IList<SignalContext> signals)
        {
            if (DataSourceSignalsAdded != null)
                DataSourceSignalsAdded(sender, signals);
        }

        private void OnSignalsRemoved(IPointDataSource sender, IList<SignalContext> signals)
        {
            if (DataSourceSignalsRemoved != null)
                DataSourceSignalsRemoved(sender, signals);
        }

        private void UpdateRange()
        {
            if (dataSourcesVm.Count == 0)
            {
                MinTick = 0;
                MaxTick = 0;
                return;
            }
            MinTick = dataSourcesVm.Min(d => d.MinTick);
            MaxTick = dataSourcesVm.Max(d => d.MaxTick);
        }
    }
}
