/*
 * Abstract base for nodes of an observable tree. It keeps display text and a child collection, and
 * each raises a property-change notification through ObservableBase when assigned. Check,
 * disabled, hidden and radio-button state, and the ItemModel, are left to derived classes.
 * Initialize is an empty virtual hook.
 */
using System.Collections.ObjectModel;

namespace App
{
    abstract class TreeNodeBase : ObservableBase
    {
        private ObservableCollection<TreeNodeBase> _children;
        private string _text;
        public abstract bool IsChecked { get; set; }
        public abstract bool IsDisabled { get; set; }
        public abstract bool IsHidden { get; set; }
        protected abstract void SetChecked(bool value);
        public abstract ItemModel Model { get; }

        protected TreeNodeBase()
        {
        }
        public string Text 
        { 
            get { return _text; } 
            set { _text = value; OnPropertyChanged(() => Text); } 
        }
        public ObservableCollection<TreeNodeBase> Children
        {
            get { return _children; }
            // Only replacing the whole collection raises this notification; adds and removes
            // inside it are reported by ObservableCollection itself.
            set { _children = value; OnPropertyChanged(() => Children); }
        }
        protected internal virtual void Initialize()
        {
        }
        public abstract bool IsRadioButton { get; set; }
    }
}
