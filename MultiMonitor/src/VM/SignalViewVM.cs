using System.Collections.Generic;
using System.Linq;
using MultiMonitor.VM.Core;

namespace MultiMonitor.VM
{
    /// <summary>
    /// The signal grid: each source's devices, each followed by its signals, and the providers
    /// that add and edit signals.
    /// </summary>
    public class SignalViewVM<TDevice, TSignal> : ViewModelBase
    {
        private readonly PointDataSourceCollection collection;

        public SignalViewVM(PointDataSourceCollection collection, ISignalSelectionProvider<TDevice, TSignal> selectionProvider,
            ISignalEditorProvider<TDevice, TSignal> editorProvider)
        {
            this.collection = collection;
            SelectionProvider = selectionProvider;
            EditorProvider = editorProvider;
            collection.DataSourceVmAdded += (sender, source) => NotifyPropertyChanged(() => DataSourcesDrivesAndSignals);
            collection.DataSourceVmRemoved += (sender, source) => NotifyPropertyChanged(() => DataSourcesDrivesAndSignals);
            collection.DataSourceSignalsAdded += (sender, signals) => NotifyPropertyChanged(() => DataSourcesDrivesAndSignals);
            collection.DataSourceSignalsRemoved += (sender, signals) => NotifyPropertyChanged(() => DataSourcesDrivesAndSignals);
        }

        public ISignalSelectionProvider<TDevice, TSignal> SelectionProvider { get; private set; }

        public ISignalEditorProvider<TDevice, TSignal> EditorProvider { get; private set; }

        /// <summary>
        /// The grid rows: a DeviceVm, then the SignalVMs of that device, for every source.
        /// </summary>
        public IList<object> DataSourcesDrivesAndSignals
        {
            get
            {
                List<object> rows = new List<object>();
                foreach (PointDataSourceVM source in collection.DataSourcesVm)
                {
                    foreach (DeviceVm device in source.DevicesVm)
                    {
                        rows.Add(device);
                        rows.AddRange(source.SignalsVM.Where(s => s.Device == device));
                    }
                    rows.AddRange(source.SignalsVM.Where(s => s.Device == null));
                }
                return rows;
            }
        }
    }
}
