/*
 * Backs one signal row of the data logger settings window, which is either picked from a list of
 * drive items or typed as plain text. When the signal's comment is "DCT", the constructor fills
 * the list by walking the drive's item tree with a listener that keeps visible, non-special
 * parameter and value items. It then selects the list entry matching the stored signal. Picking an
 * entry rebuilds the signal from that entry, so FixSignal and FindCorrect encode and decode the
 * same three text forms. The template selector shows a combobox when the list has entries and an
 * edit box otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using GalbeVan;
using DataLogger;

namespace DCT
{
    public class DataLoggerSettingsSignal : INotifyPropertyChanged
    {
        private ComboItemWrapper m_selected;

        public ObservableCollection<ComboItemWrapper> Signals { get; set; }

        public ComboItemWrapper SelectedItem
        {
            get
            {
                return m_selected;
            }
            set
            {
                m_selected = value;
                // Every assignment rebuilds Signal from the chosen entry; assigning null keeps the
                // current Signal.
                FixSignal(m_selected);
            }
        }

        public string SignalName
        {
            get
            {
                return Signal.Signal;
            }
            set
            {
                // Writes into the current DLSignal object, which a later selection replaces with a
                // new one.
                Signal.Signal = value;
            }
        }
        
        public DLSignal Signal
        {
            get;
            set;
        }

        public string Type
        {
            get
            {
                string value = string.Empty;
                // The "Menu - " prefix only appears when a dropdown entry is selected, e.g. "Menu
                // - VariableName".
                if (SelectedItem != null)
                    value = "Menu - ";
                value += Signal.ActualCategory.ToString();
                return value;
            }
        }

        private Drive m_Drive;
        private bool m_IsTrigger;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="drive"></param>
        public DataLoggerSettingsSignal(Drive drive, DLSignal signal)
        {
            m_Drive = drive;
            Signal = signal;
            Signals = new ObservableCollection<ComboItemWrapper>();
            UpdateSignals();
        }

        /// <summary>
        /// Updates the signals based on DCT signal info.
        /// </summary>
        internal void UpdateSignals()
        {
            // Only signals marked "DCT" get a drive item list; others keep an empty list and are
            // edited as text.
            if (Signal.Comment == "DCT")
            {
                Signals.Clear();
                // Fill in the combobox items
                DriveItemFillerHelper fillHelper = new DriveItemFillerHelper();
                fillHelper.FillItems(m_Drive, Signals);
                // select the data item that was stored in data logger settings
                SelectedItem = FindCorrect(Signals, Signal);
            }
            // Raised in both cases, so the view re-picks its template after a refresh.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Signals"));
        }
        
        /// <summary>
        /// If a combo box item was changed, updates the signal name.
        /// </summary>
        /// <param name="item"></param>
        private void FixSignal(ComboItemWrapper item)
        {
            if (item != null)
            {
                // The variable name wins, then a nonzero ID, and otherwise the module, table and
                // row. For example, module 2, table 5 and row 7 give "2:5:7". The "DCT" comment
                // marks the new signal so UpdateSignals builds the list again for it.
                if (item.Item.ItemVarName != string.Empty)
                    Signal = new DataLogger.DLSignal(item.Item.ItemVarName, SignalCategoryType.VariableName, "DCT");
                else if(item.Item.ItemID != 0)
                {
                    Signal = new DataLogger.DLSignal(item.Item.ItemID.ToString(), SignalCategoryType.ID, "DCT");
                }
                else
                    Signal = new DataLogger.DLSignal(item.Item.Module.ToString() + ":" + item.Item.Table.ToString() + ":" + item.Item.Row.ToString(), SignalCategoryType.MTR, "DCT");
                // Only Type is announced; bindings on SignalName or Signal are not told of the
                // replacement.
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Type"));
            }
        }

        public ComboItemWrapper FindCorrect(ICollection<ComboItemWrapper> items, DLSignal signal)
        {
            foreach(ComboItemWrapper it in items)
            {
                // The category comes from the Signal property, while the compared text comes from
                // the argument; UpdateSignals passes Signal itself, so both agree there. The first
                // entry that matches is returned.
                switch(Signal.ActualCategory)
                {
                    case SignalCategoryType.VariableName:
                        if (it.Item.ItemVarName == signal.Signal)
                            return it;
                        break;
                    case SignalCategoryType.ID:
                        if (it.Item.ItemID.ToString() == signal.Signal)
                            return it;
                        break;
                    case SignalCategoryType.MTR:
                        // "2:5:7" splits into "2", "5" and "7", each compared as text with the
                        // entry's numbers; any other part count matches nothing.
                        string[] parts = signal.Signal.Split(':');
                        if (parts.Length == 3)
                        {
                            if (parts[0] == it.Item.Module.ToString() && parts[1] == it.Item.Table.ToString() && parts[2] == it.Item.Row.ToString())
                                return it;
                        }
                        break;
                }
            }
            // With no match, SelectedItem is null, so Type drops the "Menu - " prefix.
            return null;
        }

        public bool IsTrigger
        {
            get
            {
                return m_IsTrigger;
            }
            set
            {
                m_IsTrigger = value;
                // Raised on every assignment, even when the value does not change.
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsTrigger"));
            }
        }

    }

    /// <summary>
    /// Decides which type of control should be displayed in DataLoggerSettingsWindow.
    /// </summary>
    public class SignalTemplateSelector:System.Windows.Controls.DataTemplateSelector
    {
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            // Any DataLoggerSettingsSignal item is assumed to come with a ContentPresenter
            // container, since FindResource is called on it.
            System.Windows.Controls.ContentPresenter presenter = container as System.Windows.Controls.ContentPresenter;
            if (item != null && item is DataLoggerSettingsSignal)
            {
                DataLoggerSettingsSignal settingsItem = item as DataLoggerSettingsSignal;
                // If there are any signals to be openen so they can be selected.
                if (settingsItem.Signals.Count > 0)
                    return presenter.FindResource("dtCombobox") as System.Windows.DataTemplate;
                else
                    return presenter.FindResource("dtEditbox") as System.Windows.DataTemplate;
            }
            // Let default template be selected.
            return null;
        }
    }

    /// <summary>
    /// Data item wrapper that has ToString() so it can be used as combobox item.
    /// </summary>
    public class ComboItemWrapper
    {
        public ComboItemWrapper(Item item)
        {
            Item = item;
        }

        public Item Item
        {
            get;
            private set;
        }

        public override string ToString()
        {
            // The item name is the text shown in the combobox.
            return Item.ItemName;
        }
    }

    /// <summary>
    /// Helps filling in Combobox in DataLoggerSettingsWindow.
    /// </summary>
    public class DriveItemFillerHelper : ITreeFillListener
    {
        ObservableCollection<ComboItemWrapper> m_Items;

        public void FillItems(Drive drive, ObservableCollection<ComboItemWrapper> items)
        {
            // Stores the target list for the AddItem callbacks made during traversal; entries are
            // appended, and UpdateSignals clears the list beforehand.
            m_Items = items;
            if(drive.RootGroup != null)
                drive.RootGroup.Traverse(this);
        }

        #region ITreeFillListener Members

        public void AddItem(ItemGroup parent, Item item)
        {
            // Keeps only parameter or value items that are visible and not a special type;
            // everything else in the tree is skipped.
            if (item.IsParameter() || item.IsValue())
            {
                if(item.ISSpecialType == false)
                    if(item.Visible == true)
                        m_Items.Add(new ComboItemWrapper(item));
            }
        }

        /// <summary>
        /// Groups, attributes and attribute values add nothing to the list; only the AddItem
        /// callback collects entries.
        /// </summary>
        public void AddItemGroup(ItemGroup parent, ItemGroup group)
        {

        }

        public void AddAttribute(ItemGroup parent, ItemAttribute attribute)
        {

        }
        public void AddAttribute(Item parent, ItemAttribute attribute)
        {

        }
        #endregion

        #region ITreeFillListener Members


        public void AddAttributeValue(ItemAttribute parent, AttributeValue attributeValue)
        {
        }

        #endregion
    }
}
