/*
 * Holds the tree's top-level nodes and lets callers set their checked state in bulk.
 */
using System.Collections.ObjectModel;

namespace App
{
    class TreeRoot : ObservableBase
    {
        private ObservableCollection<TreeNodeBase> _items;
        public TreeRoot(ObservableCollection<TreeNodeBase> items = null)
        {
            Items = items;
        }
        public void SetCheckedRecursive(bool state)
        {
            // Only top-level Items are visited. If Items is null, which the default constructor
            // argument allows, the foreach throws.
            foreach (TreeNodeBase container in Items)
            {
                if (container == null)
                {
                    continue;
                }

                // Hidden or disabled nodes keep their current state, and null entries are skipped.
                if (container.IsHidden == false && container.IsDisabled == false)
                {
                    container.IsChecked = state;
                }
            }
        }
        public ObservableCollection<TreeNodeBase> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                OnPropertyChanged(() => Items);
            }
        }
    }
}
