/*
 * Shows an item's integer value as text from its conversion table and lets the user pick it from a
 * combo box of that table's visible texts. The entry whose text matches the current value is
 * preselected. An item without a conversion table gets a disabled, empty combo box and an empty
 * text block. Any property change on the item queues a refresh of the current control on the
 * current thread's dispatcher; no event is raised. Saving returns the selected entry's text, not
 * its number.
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

namespace DCT.LLP.Functionality.SubControls
{
    public class TypeSubControl : MultiControlGrid
    {
        private Item m_item;

        public TypeSubControl(Item item)
        {
            m_item = item;
            m_item.PropertyChanged += new PropertyChangedEventHandler(m_item_PropertyChanged);
            InitComboBox();
            UpdateTextBlockText();
        }

        #region init

        private void InitComboBox()
        {
            ConvPairTable convTable = null;
            if (m_item.GetConvPairTable(ref convTable))
            {
                List<int> values = convTable.GetValues();
                ComboBoxItem cbi;
                for (int i = 0; i < values.Count; ++i)
                {
                    if (convTable.IsVisible(values[i]))
                    {
                        string text = string.Empty;
                        // The text is looked up by the entry's value.
                        convTable.GetText(values[i], ref text);
                        cbi = new ComboBoxItem();
                        cbi.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                        cbi.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                        cbi.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        cbi.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                        // The suffix is the index in the full value list, so hidden values leave
                        // gaps in the names.
                        cbi.Name = "TypeCBI_" + i;
                        cbi.Content = text;
                        m_comboBox.Items.Add(cbi);
                        string textSelected = string.Empty;
                        int currentModeIntValue = 0;
                        // The entry is selected by comparing texts: the current value is turned
                        // into text and the entry showing that text is picked. A non-numeric value
                        // selects nothing.
                        if (int.TryParse(m_item.ItemValue, out currentModeIntValue) && convTable.GetText(currentModeIntValue, ref textSelected) && text == textSelected)
                        {
                            m_comboBox.SelectedItem = cbi;
                        }
                    }
                }
            }
            else
            {
                // The combo box stays empty here, so GetCBI would throw if called.
                m_comboBox.IsEnabled = false;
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
            foreach (ComboBoxItem cbi in m_comboBox.Items)
            {
                // Compares with the text block, so it finds the entry only once the text block
                // holds the current text; otherwise it returns the first entry.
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
                throw new Exception("Type combobox has no items!");
            }
        }

        public override string GetTextForBlockText()
        {
            ConvPairTable convTable = null;
            // Needs a conversion table here; when there is none, no text is shown.
            string update = string.Empty;
            if (!m_item.GetConvPairTable(ref convTable))
            {
                return update;
            }
            int itemIntValue = 0;
            // A non-numeric value leaves itemIntValue at 0, so the text for 0 is shown.
            int.TryParse(m_item.ItemValue, out itemIntValue);
            convTable.GetText(itemIntValue, ref update);
            return update;
        }

        public override string GetTextForSave()
        {
            if (m_comboBox.SelectedItem != null)
            {
                // Saves the shown text, not the integer value.
                return (m_comboBox.SelectedItem as ComboBoxItem).Content as string;
            }
            else
            {
                return string.Empty;
            }
        }

        #endregion //Implementation of abstract methods

        #region Event Handlers

        private void m_item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reapplies the control already shown; the handler does not check which property
            // changed.
            Dispatcher.CurrentDispatcher.BeginInvoke(new UpdateControlDelegate(UpdateControl));
        }

        #endregion //Event Handlers

        private delegate void UpdateControlDelegate();
        private void UpdateControl()
        {
            ChangeControl(CurrentControl);
        }
    }
}
