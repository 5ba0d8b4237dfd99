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
    /// A point source as shown in the chart: view models of its devices and signals. Offset shifts
    /// the whole source in time (seconds).
    /// </summary>
    public class PointDataSourceVM : ViewModelBase
    {
        private readonly IPointDataSource dataSource;
        private readonly IList<IBaseValueConverter<double, SignalContext>> converters;
        private readonly ObservableCollection<SignalVM> signals = new ObservableCollection<SignalVM>();
        private readonly ObservableCollection<DeviceVm> devices = new ObservableCollection<DeviceVm>();
        private double offset;
        private bool isVisible = true;

        public PointDataSourceVM(IPointDataSource dataSource, IList<IBaseValueConverter<double, SignalContext>> converters)
        {
            this.dataSource = dataSource;
            this.converters = converters;
            SignalsVM = new ReadOnlyObservableCollection<SignalVM>(signals);
            DevicesVm = new ReadOnlyObservableCollection<DeviceVm>(devices);

            foreach (IDevice device in dataSource.Devices)
                devices.Add(new DeviceVm(this, device));
            AddSignals(dataSource.Signals.ToList());

            dataSource.Devices.CollectionChanged += OnDevicesChanged;
            dataSource.SignalsAdded += OnSignalsAdded;
            dataSource.SignalsRemoved += OnSignalsRemoved;
        }

        internal event SignalsUpdatedHandler SignalsAdded;

        internal event SignalsUpdatedHandler SignalsRemoved;

        public IPointDataSource DataSource
        {
            get { return dataSource; }
        }

        public string Description
        {
            get { return dataSource.Description; }
        }

        public PointDataSourceType Type
        {
            get { return dataSource.Type; }
        }

        public TickUnit PointTickUnit
        {
            get { return dataSource.PointTickUnit; }
        }

        public double MinTick
        {
            get { return dataSource.MinTick + offset; }
        }

        public double MaxTick
        {
            get { return dataSource.MaxTick + offset; }
        }

        public double Offset
        {
            get { return offset; }
            set
            {
                offset = value;
                NotifyPropertyChanged(() => Offset);
            }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
                NotifyPropertyChanged(() => IsVisible);
                // A signal's Visible depends on its source.
                foreach (SignalVM signal in signals)
                    signal.IsVisible = signal.IsVisible;
            }
        }

        public ReadOnlyObservableCollection<SignalVM> SignalsVM { get; private set; }

        /// <summary>
        /// The signals of the source itself.
        /// </summary>
        public IList<SignalContext> Signals
        {
            get { return dataSource.Signals; }
        }

        public ReadOnlyObservableCollection<DeviceVm> DevicesVm { get; private set; }

        /// <summary>
        /// The view model of a device of this source, null when the device is not one of them.
        /// </summary>
        public DeviceVm FindDevice(IDevice device)
        {
            return devices.FirstOrDefault(d => d.Original == device || d == device);
        }

        /// <summary>
        /// Releases what the source holds; a plain source holds nothing.
        /// </summary>
        public virtual void Dispose()
        {
        }

        internal void Detach()
        {
            dataSource.Devices.CollectionChanged -= OnDevicesChanged;
            dataSource.SignalsAdded -= OnSignalsAdded;
            dataSource.SignalsRemoved -= OnSignalsRemoved;
            foreach (SignalVM signal in signals)
                signal.Dispose();
        }

        private IList<SignalVM> AddSignals(IList<SignalContext> added)
        {
            List<SignalVM> vms = new List<SignalVM>();
            foreach (SignalContext signal in added)
            {
                SignalVM vm = new SignalVM(this, signal, converters);
                vm.Device = FindDevice(signal.Device);
                signals.Add(vm);
                vms.Add(vm);
            }
            return vms;
        }

        private void OnSignalsAdded(IPointDataSource sender, IList<SignalContext> added)
        {
            IList<SignalVM> vms = AddSignals(added);
            SignalsUpdatedHandler handler = SignalsAdded;
            if (handler != null)
                handler(this, vms);
        }

        private void OnSignalsRemoved(IPointDataSource sender, IList<SignalContext> removed)
        {
            List<SignalVM> vms = signals.Where(s => removed.Contains(s.Original)).ToList();
            foreach (SignalVM vm in vms)
            {
                signals.Remove(vm);
                vm.Dispose();
            }
            SignalsUpdatedHandler handler = SignalsRemoved;
            if (handler != null)
                handler(this, vms);
        }

        private void OnDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (IDevice device in e.NewItems)
                    devices.Add(new DeviceVm(this, device));
            if (e.OldItems != null)
                foreach (IDevice device in e.OldItems)
                    devices.Remove(FindDevice(device));
            if (e.Action == NotifyCollectionChangedAction.Reset)
                devices.Clear();
        }
    }
}
