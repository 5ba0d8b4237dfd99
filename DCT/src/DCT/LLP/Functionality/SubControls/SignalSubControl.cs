/*
 * Shows and edits a value item whose meaning is set by a separate mode item. Mode "1" or "2"
 * treats the value as the ID of a signal picked from a combo box, "3" treats it as a constant
 * typed into a text box, and "0" or anything else means not used. The constructor fills the combo
 * box with one SignalComboBoxItem per given item and preselects one. The mode is read again on
 * every call, so the display, the editing control and the save all follow its current value. Only
 * the value item is watched; a change queues a control refresh and then the ModeChanged
 * notification on the current thread's dispatcher.
 */
using GalbeVan;
using RendaNia.UIComponents;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;
using CommUtils;
using FSC = RendaNia.UIComponents.MultiControlGrid.SubControls;
using System.ComponentModel;
using InputMode = App.Drives.EditorMode;

namespace DCT.LLP.Functionality.SubControls
{
    internal class SignalSubControl : MultiControlGrid
    {
        private Item m_valueItem;
        /// <summary>
        /// Read only through GetMode; this class does not subscribe to its changes.
        /// </summary>
        private Item m_modeItem;

        public delegate void ModeChangedEventHandler(object sender);
        public event ModeChangedEventHandler ModeChanged;

        public SignalSubControl(Item valueItem, Item modeItem, List<Item> items)
        {
            m_valueItem = valueItem;
            m_valueItem.PropertyChanged += new PropertyChangedEventHandler(m_valueItem_PropertyChanged);
            m_modeItem = modeItem;
            InitComboBox(items);
            UpdateTextBlockText();
        }

        #region helper methods

        /// <summary>
        /// Any unlisted value, including null, falls to the default and maps to NotUsed.
        /// </summary>
        private InputMode GetMode()
        {
            switch (m_modeItem.ItemValue)
            {
                case ("0"):
                    return InputMode.NotUsed;
                case ("1"):
                    return InputMode.ID;
                case ("2"):
                    return InputMode.IDAndBit;
                case ("3"):
                    return InputMode.Constant;
                default:
                    return InputMode.NotUsed;
            }
        }

        #endregion //helper methods

        #region init

        private void InitComboBox(List<Item> items)
        {
            SignalComboBoxItem newScbi;
            foreach (Item item in items)
            {
                newScbi = new SignalComboBoxItem(item);
                m_comboBox.Items.Add(newScbi);
            }
            // The initial selection compares each signal item's ItemValue with this item's value;
            // with no match the first entry is selected.
            m_comboBox.SelectedItem = GetCBIWithItemValue(m_valueItem.ItemValue);
        }

        /// <summary>
        /// Because of the fallback to the first entry, a value that matches nothing still yields a
        /// selection. Only an empty item list throws, and that makes the constructor throw.
        /// </summary>
        private SignalComboBoxItem GetCBIWithItemValue(string itemValue)
        {
            foreach (SignalComboBoxItem scbi in m_comboBox.Items)
            {
                if (scbi.Item.ItemValue.Equals(itemValue))
                {
                    return scbi;
                }
            }
            if (m_comboBox.Items.Count > 0)
            {
                return m_comboBox.Items[0] as SignalComboBoxItem;
            }
            else
            {
                throw new System.Exception("Signal combobox has no items!");
            }
        }

        private SignalComboBoxItem GetCBIWithItemID(string itemID)
        {
            foreach (SignalComboBoxItem scbi in m_comboBox.Items)
            {
                // IDs are compared as strings, so an ItemID of 17 matches the value "17".
                if (scbi.Item.ItemID.ToString().Equals(itemID))
                {
                    return scbi;
                }
            }
            if (m_comboBox.Items.Count > 0)
            {
                return m_comboBox.Items[0] as SignalComboBoxItem;
            }
            else
            {
                throw new System.Exception("Signal combobox has no items!");
            }
        }

        private SignalComboBoxItem GetCBIWithSignalName(string signalName)
        {
            foreach (SignalComboBoxItem scbi in m_comboBox.Items)
            {
                // Matches on ItemName, with the same first-entry fallback and empty-list exception
                // as the lookups above.
                if (scbi.Item.ItemName.Equals(signalName))
                {
                    return scbi;
                }
            }
            if (m_comboBox.Items.Count > 0)
            {
                return m_comboBox.Items[0] as SignalComboBoxItem;
            }
            else
            {
                throw new System.Exception("Signal combobox has no items!");
            }
        }

        private string GetSignalName(string itemID)
        {
            foreach (SignalComboBoxItem scbi in m_comboBox.Items)
            {
                if (scbi.Item.ItemID.ToString().Equals(itemID))
                {
                    // Returns ItemName, while the combo box entries display SignalName.
                    return scbi.Item.ItemName;
                }
            }
            // With no matching ID the raw value is shown as it is, so a value "99" with no entry
            // of ID 99 displays "99".
            return itemID;
        }

        #endregion //init

        #region Implementation of abstract methods

        public override void ChangeToEditingControl()
        {
            // In NotUsed mode the control is left as it is.
            switch (GetMode())
            {
                case (InputMode.ID):
                case (InputMode.IDAndBit):
                    ChangeControl(MultiControlGrid.SubControls.COMBOBOX);
                    break;
                case (InputMode.Constant):
                    ChangeControl(MultiControlGrid.SubControls.TEXTBOX);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Gets the combobox item that is selected
        /// </summary>
        /// <returns></returns>
        public override ComboBoxItem GetCBI()
        {
            switch (GetMode())
            {
                case (InputMode.ID):
                case (InputMode.IDAndBit):
                    // Looks up by ItemID, so the selection follows the stored ID; other modes have
                    // no combo entry and return null.
                    return GetCBIWithItemID(m_valueItem.ItemValue);
                default:
                    return null;
            }
        }

        public override string GetTextForBlockText()
        {
            switch (GetMode())
            {
                case (InputMode.NotUsed):
                    return string.Empty;
                case (InputMode.ID):
                case (InputMode.IDAndBit):
                    return GetSignalName(m_valueItem.ItemValue);
                case (InputMode.Constant):
                    // A constant is shown as the stored value itself.
                    return m_valueItem.ItemValue;
                default:
                    return string.Empty;
            }
        }

        public override string GetTextForBoxText()
        {
            if (m_valueItem != null)
            {
                // Returns the raw stored value whatever the mode.
                return m_valueItem.ItemValue;
            }
            return string.Empty;
        }

        public override string GetTextForSave()
        {
            switch (GetMode())
            {
                case (InputMode.ID):
                case (InputMode.IDAndBit):
                    // In these modes the selected entry's ID is saved, as a string; the text box
                    // is used only in Constant mode.
                    return (m_comboBox.SelectedItem as SignalComboBoxItem).Item.ItemID.ToString();
                case (InputMode.Constant):
                    return m_textBox.Text;
                default:
                    // NotUsed mode has nothing to save, so callers must not save in it; the
                    // message carries the mode name, for example "NotUsed not supported."
                    throw new System.Exception(GetMode().ToString() + " not supported.");
            }
        }

        #endregion //Implementation of abstract methods

        #region Event Handlers

        private void m_valueItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both calls are queued at the same priority, so the control refresh runs before
            // ModeChanged listeners are called.
            Dispatcher.CurrentDispatcher.BeginInvoke(new UpdateControlDelegate(UpdateControl));
            Dispatcher.CurrentDispatcher.BeginInvoke(new IndicateModeChangedDelegate(IndicateModeChanged));
        }

        #endregion //Event Handlers

        private delegate void IndicateModeChangedDelegate();
        private void IndicateModeChanged()
        {
            if (ModeChanged != null)
            {
                ModeChanged(this);
            }
        }

        private delegate void UpdateControlDelegate();
        private void UpdateControl()
        {
            // Passes the control already shown back to ChangeControl rather than switching to
            // another one.
            ChangeControl(CurrentControl);
        }

        #region public properties
        /// <summary>
        /// Computed from the mode item on each read.
        /// </summary>
        public InputMode CurrentMode { get { return GetMode(); } }
        #endregion //public properties
    }

    /// <summary>
    /// Keeps the Item it shows, so the selected entry maps back to that item's ID and value.
    /// </summary>
    internal class SignalComboBoxItem : ComboBoxItem
    {
        public SignalComboBoxItem(Item item)
        {
            Item = item;
            this.Content = item.SignalName;
        }

        public Item Item { get; set; }
    }
}
