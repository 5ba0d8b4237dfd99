/*
 * Binds an Item whose value is an enum number to a WPF combo box and keeps the two in step. The
 * constructor fills the box from the item's enum list and selects the entry whose text matches the
 * item's current value. It then follows the item's "ItemValue" changes, queuing a reselection on
 * the dispatcher and raising ValueChanged. User actions on the box (drop-down closed, selection
 * changed) only refresh the usage state. Selection is matched by display text throughout, not by
 * enum number.
 */
using GalbeVan;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RendaNia;
using DCT;
using System.ComponentModel;

namespace App.Drives
{
    public class ComboItemBinder : IItemEditor
    {
        // Events and Delegates
        private delegate void RefreshAction();
        /// <summary>
        /// Signature used with Dispatcher.BeginInvoke to pass the looked-up text to
        /// Change_SelectedCombobox_Item.
        /// </summary>
        private delegate void TextSetter(string text);

        /// <summary>
        /// Raised whenever the bound item's ItemValue changes, before the queued reselection has
        /// run.
        /// </summary>
        public event ValueChangedHandler ValueChanged;
        public delegate void ValueChangedHandler(object sender);


        //Private Members
        private Item m_comboItem;

        public ComboItemBinder(Item comboItem)
        {
            m_comboItem = comboItem;
            // Subscribes before the list is built; Detach removes this subscription.
            m_comboItem.PropertyChanged += new PropertyChangedEventHandler(ComboItem_PropertyChanged);
            getEnumList();
            initializeControl();
            // The control handlers are attached only after getEnumList has set the initial
            // selection, so that selection does not run comboBoxControlSelectionChanged.
            comboBoxControlControlManager.DropDownClosed += new EventHandler(comboBoxControlDropDownClosed);
            comboBoxControlControlManager.SelectionChanged += new SelectionChangedEventHandler(comboBoxControlSelectionChanged);
        }

        /// <summary>
        /// Fills the box from the item's enum list, which is read as pairs: the even index is the
        /// enum number and the next value is a flag passed as a bool. For example, [3,1,5,0] adds
        /// number 3 with true and number 5 with false, unless UseEnumNumber rejects one.
        /// </summary>
        private void getEnumList()
        {
            FlagSet enumHelp = null;
            if (m_comboItem.getEnumListStucture(ref enumHelp))
            {
                List<int> numList = enumHelp.GetEnumListNumbers();
                for (int i = 0; i < numList.Count; i += 2)
                {
                    if (enumHelp.UseEnumNumber(numList[i]))
                    {
                        string enumResult = string.Empty;
                        // Text is looked up by the enum number here, the same key the selection
                        // check below uses.
                        bool enumSucess = enumHelp.GetEnumListItemText(numList[i], ref enumResult);
                        CPComboItem ans = new CPComboItem(enumResult, numList[i], numList[i + 1] != 0);

                        ComboBoxItem myControl = new CpComboBoxItem(ans);
                        myControl.HorizontalContentAlignment = HorizontalAlignment.Left;
                        myControl.VerticalContentAlignment = VerticalAlignment.Center;
                        myControl.HorizontalAlignment = HorizontalAlignment.Stretch;
                        myControl.VerticalAlignment = VerticalAlignment.Stretch;
                        // Names come from the pair's even index, giving "_0", "_2" and so on.
                        myControl.Name = "_"+i.ToString();
                        int iRetItem = comboBoxControlControlManager.Items.Add(myControl);
                        string find = string.Empty;
                        int bordVal = -1;
                        // When ItemValue is not an integer, nothing is selected here.
                        if (int.TryParse(m_comboItem.ItemValue, out bordVal))
                        {
                            if (enumHelp.GetEnumListItemText(bordVal, ref find))
                            {
                                // An entry is selected when its text equals the text of the
                                // current value, so entries with duplicate texts may each be
                                // selected in turn, leaving the last one.
                                if (enumResult == find)
                                {
                                    comboBoxControlControlManager.SelectedItem = myControl;
                                    
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Stops following the item; the new delegate compares equal to the one added in the
        /// constructor, so it is removed.
        /// </summary>
        public void Detach()
        {
            m_comboItem.PropertyChanged -= new PropertyChangedEventHandler(ComboItem_PropertyChanged);
        }


        protected override void ResetState()
        {
            setUseIndicatorEvent(UpdateReason.Default);
        }


        /// <summary>
        /// Returns the first entry whose content equals UiText.Text, otherwise the first entry;
        /// throws when the box has no entries.
        /// </summary>
        public override ComboBoxItem FindSelectedItem()
        {
            foreach (CpComboBoxItem item in comboBoxControlControlManager.Items)
            {
                if (item.ComboItem.Content.Equals(UiText.Text))
                {
                    return item;
                }
            }

            if (comboBoxControlControlManager.Items.Count > 0)
                return comboBoxControlControlManager.Items[0] as ComboBoxItem;
            else
                throw new Exception("comboBoxControlControlManager item count < 0");
        }

        /// <summary>
        /// Returns the Displayed Text of the ComboBox
        /// </summary>
        /// <returns>String of the Displayed Text</returns>
        public override String GetValueText()
        {
            // Read from the item's value through the enum lookup, not from the control; empty when
            // there is no item.
            string result = string.Empty;
            if (m_comboItem != null)
            {
                FlagSet enumHelp = null;
                bool retEnum = m_comboItem.getEnumListStucture(ref enumHelp);
                int enumNum = -1;
                // On a failed parse TryParse leaves enumNum at 0, and that number is looked up.
                bool iconvert = int.TryParse(m_comboItem.ItemValue, out enumNum);
                bool iret = enumHelp.GetEnumListItemText(enumNum, ref result);
            }

            return result;
        }

        public override string GetSelectedText()
        {
            string itemvalue = string.Empty;

            if(comboBoxControlControlManager.SelectedItem!=null)
                return (comboBoxControlControlManager.SelectedItem as ComboBoxItem).Content as string;

            return itemvalue;
        }

        private void ComboItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ItemValue")
            {
                FlagSet enumHelp = null;
                string find = string.Empty;
                if (m_comboItem.getEnumListStucture(ref enumHelp))
                {
                    int enumNum = -1;
                    if (int.TryParse(m_comboItem.ItemValue, out enumNum))
                    {
                        if (enumHelp.GetEnumListItemText(enumNum, ref find))
                        {
                            // The selection change is queued on the current thread's dispatcher,
                            // so it runs after this handler returns.
                            System.Windows.Threading.Dispatcher thisDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
                            thisDispatcher.BeginInvoke(new TextSetter(Change_SelectedCombobox_Item), find);
                        }
                    }
                }
                // Raised for every ItemValue change, even when the lookup fails and no reselection
                // is queued.
                updateChangedValue();
            }
        }

        private void comboBoxControlDropDownClosed(object sender, EventArgs e)
        {
            setUseIndicatorEvent(UpdateReason.Default);
            setControlUsageState();
        }


        private void comboBoxControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            setUseIndicatorEvent(UpdateReason.Default);
            setControlUsageState();
        }

        public override object GetSelectedItem()
        {
            if (comboBoxControlControlManager.SelectedItem != null)
                return (comboBoxControlControlManager.SelectedItem as ComboBoxItem).Content as CPComboItem;

            return null;
        }

        private void updateChangedValue()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this);
            }
        }


        private void Change_SelectedCombobox_Item(string text)
        {
            // UiText must be set first, because FindSelectedItem matches against it.
            UiText.Text = text;
            this.comboBoxControlControlManager.SelectedItem = this.FindSelectedItem();

        }
    }
}
