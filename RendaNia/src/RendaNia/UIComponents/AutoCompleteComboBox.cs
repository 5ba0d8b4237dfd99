using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace RendaNia.UIComponents
{
    /// <summary>
    /// Editable combo box whose drop-down shows only the items whose text contains what the
    /// user typed. Choosing an item from the list, or pressing Enter on it, raises ItemSelected.
    /// </summary>
    public class AutoCompleteComboBox : ComboBox
    {
        public delegate void ItemSelectedEventHandler(object sender, object selectedItem);
        public event ItemSelectedEventHandler ItemSelected;

        private bool m_selecting = false;

        public AutoCompleteComboBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = false;
            StaysOpenOnEdit = true;
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            if (newValue != null)
            {
                ICollectionView view = CollectionViewSource.GetDefaultView(newValue);
                view.Filter = FilterItem;
            }
        }

        private bool FilterItem(object item)
        {
            string text = Text;
            if (string.IsNullOrEmpty(text) || SelectedItem != null)
            {
                return true;
            }
            return item != null && item.ToString().IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            if (e.Key == Key.Enter)
            {
                if (SelectedItem != null)
                {
                    RaiseItemSelected(SelectedItem);
                }
                return;
            }

            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Escape || ItemsSource == null)
            {
                return;
            }

            // The typed text filters the list again; the selection is dropped so that the text
            // is not replaced by a selected item.
            string text = Text;
            m_selecting = true;
            SelectedItem = null;
            Text = text;
            m_selecting = false;
            CollectionViewSource.GetDefaultView(ItemsSource).Refresh();
            IsDropDownOpen = true;

            TextBox box = GetTemplateChild("PART_EditableTextBox") as TextBox;
            if (box != null)
            {
                box.SelectionStart = text.Length;
                box.SelectionLength = 0;
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // Selections made while moving through the list with the keys wait for Enter.
            if (!m_selecting && SelectedItem != null && IsDropDownOpen && !Keyboard.IsKeyDown(Key.Up) && !Keyboard.IsKeyDown(Key.Down))
            {
                RaiseItemSelected(SelectedItem);
            }
        }

        private void RaiseItemSelected(object item)
        {
            ItemSelectedEventHandler handler = ItemSelected;
            if (handler != null)
            {
                handler(this, item);
            }
        }
    }
}
