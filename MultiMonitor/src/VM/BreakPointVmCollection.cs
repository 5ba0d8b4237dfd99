using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace MultiMonitor.VM
{
    /// <summary>
    /// Read-only view of the break points of a collection whose CollectionChanged can be
    /// subscribed to directly.
    /// </summary>
    public class BreakPointVmCollection : ReadOnlyObservableCollection<BreakPointVm>
    {
        public BreakPointVmCollection(ObservableCollection<BreakPointVm> list)
            : base(list)
        {
        }

        public new event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { base.CollectionChanged += value; }
            remove { base.CollectionChanged -= value; }
        }
    }
}
