/*
 * Shows an item's integer value as text from its conversion table and lets the user pick it from a
 * combo box of that table's visible texts. The constructor subscribes to the item's
 * PropertyChanged event, fills the combo box and preselects the entry whose text matches the
 * current value. When the item changes, the handler turns the value into text. It then queues
 * UpdateUI, followed by the ModeChanged notification, on the current thread's dispatcher. Saving
 * returns the selected entry's text rather than its number.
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
using System.Windows;

namespace DCT.LLP.Functionality.SubControls
{
    public class ModeSubControl : MultiControlGrid
    {
        private Item m_modeItem;

        public delegate void ModeChangedEventHandler(object sender);
        public event ModeChangedEventHandler ModeChanged;

        public ModeSubControl(Item modeItem)
        {
            m_modeItem = modeItem;
            // Any property change on the item reaches the handler, not only a change of its value.
            m_modeItem.PropertyChanged += new PropertyChangedEventHandler(m_modeItem_PropertyChanged);
            InitComboBox();
            UpdateTextBlockText();
        }

        #region init

        /// <summary>
        /// With no conversion table the combo box stays empty, and GetCBI then throws when it is
        /// called.
        /// </summary>
        private void InitComboBox()
        {
            ConvPairTable convTable = null;
            if (m_modeItem.GetConvPairTable(ref convTable))
            {
                List<int> values = convTable.GetValues();
                ComboBoxItem cbi;
                for (int i = 0; i < values.Count; ++i)
                {
                    if (convTable.IsVisible(values[i]))
                    {
                        string text = string.Empty;
                        // The text is looked up by the entry's value, values[i].
                        convTable.GetText(values[i], ref text);
                        cbi = new ComboBoxItem();
                        cbi.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                        cbi.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                        cbi.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        cbi.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                        // The name suffix is the index in the full value list, so hidden entries
                        // leave gaps: if the value at index 1 is hidden, the names run ModeCBI_0,
                        // ModeCBI_2.
                        cbi.Name = "ModeCBI_" + i;
                        cbi.Content = text;
                        m_comboBox.Items.Add(cbi);
                        string textSelected = string.Empty;
                        int currentModeIntValue = 0;
                        // Selection is by text, not by number: with ItemValue "2", the text for 2
                        // is looked up and the entry showing that same text is selected. If two
                        // values share a text, the later entry wins, and a non-numeric ItemValue
                        // selects nothing.
                        if (int.TryParse(m_modeItem.ItemValue, out currentModeIntValue) && convTable.GetText(currentModeIntValue, ref textSelected) && text == textSelected)
                        {
                            m_comboBox.SelectedItem = cbi;
                        }
                    }
                }
            }
        }

        #endregion //init

        #region Implementation of abstract methods

        public override void ChangeToEditingControl()
        {
            ChangeControl(FSC.COMBOBOX);
        }

        /// <summary>
        /// Gets the combobox item that is selected
        /// </summary>
        /// <returns></returns>
        public override ComboBoxItem GetCBI()
        {
            // Matches entries by their text against the text block, so the text block must already
            // hold the current text; with no match the first entry is returned.
            foreach (ComboBoxItem cbi in m_comboBox.Items)
            {
                if (cbi.Content.Equals(m_textBlock.Text))
                {
                    return cbi;
                }
            }
            if (m_comboBox.Items.Count > 0)
            {
                return m_comboBox.Items[0] as ComboBoxItem;
            }
            else
            {
                throw new Exception("Mode combobox has no items!");
            }
        }

        public override string GetTextForBlockText()
        {
            ConvPairTable convTable = null;
            m_modeItem.GetConvPairTable(ref convTable);
            string update = string.Empty;
            int modeIntValue = 0;
            // A non-numeric ItemValue leaves modeIntValue at 0, so the text for value 0 is shown.
            int.TryParse(m_modeItem.ItemValue, out modeIntValue);
            convTable.GetText(modeIntValue, ref update);
            return update;
        }

        public override string GetTextForSave()
        {
            if (m_comboBox.SelectedItem != null)
            {
                // Returns the display text, not the integer value; InitComboBox sets each entry's
                // Content to a string.
                return (m_comboBox.SelectedItem as ComboBoxItem).Content as string;
            }
            else
            {
                return string.Empty;
            }
        }

        #endregion //Implementation of abstract methods

        #region Event Handlers

        private void m_modeItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ConvPairTable convTable = null;
            string update = string.Empty;

            // If the table, the parse or the text lookup fails, no UI update is queued, but
            // ModeChanged is still raised below.
            if (m_modeItem.GetConvPairTable(ref convTable))
            {
                int modeIntValue = 0;
                if (int.TryParse(m_modeItem.ItemValue, out modeIntValue))
                {
                    if (convTable.GetText(modeIntValue, ref update))
                    {
                        Dispatcher.CurrentDispatcher.BeginInvoke(new UpdateUIDelegate(UpdateUI), update);
                    }
                }
            }

            // Both calls are queued at the same priority, so this runs after UpdateUI and
            // listeners read the updated text and selection.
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

        private delegate void UpdateUIDelegate(string text);
        private void UpdateUI(string text)
        {
            // The text must be set first, because GetCBI finds the entry by comparing with this
            // text.
            m_textBlock.Text = text;
            m_comboBox.SelectedItem = GetCBI();
        }
    }
}
