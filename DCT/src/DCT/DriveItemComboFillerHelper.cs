/*
 * Walks a drive's item tree as an ITreeFillListener and picks out items that are visible, not
 * special, and of a requested type. Traverse calls AddItem back for each item, and the group and
 * attribute callbacks do nothing. FillItems stores the target ComboBox and type list and adds
 * matches straight into the combo. GetItems switches the helper into list mode, collects matches
 * into a new list, and can drop items whose ID is zero. GetComboBoxItems wraps that list for
 * binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalbeVan;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace DCT
{
    public class DriveItemComboFillerHelper : ITreeFillListener
    {
        private ComboBox m_ComboTarget;
        private IList<Item.ItemType> m_ItemTypes;
        /// <summary>
        /// Chooses where AddItem puts matches: false adds to m_ComboTarget, true adds to m_items.
        /// Only GetItems sets it.
        /// </summary>
        private bool m_getItems = false;
        private bool m_filterZeroID;
        private List<Item> m_items;

        public void FillItems(GalbeVan.Drive drive, ComboBox combo, IList<Item.ItemType> itemTypes)
        {
            m_ComboTarget = combo;
            m_ItemTypes = itemTypes;

            // A drive with no root group leaves the combo unchanged.
            if (drive.RootGroup != null)
                drive.RootGroup.Traverse(this);
        }

        /// <summary>
        /// Add the items and give a single Item.ItemType.
        /// </summary>
        /// <param name="drive">Drive</param>
        /// <param name="combo">ComboBox</param>
        /// <param name="itemType">Item.ItemType</param>
        public void FillItems(GalbeVan.Drive drive, ComboBox combo, Item.ItemType itemType)
        {
            // Wraps the single type in a list so that the list overload does the work.
            List<Item.ItemType> types = new List<Item.ItemType>();
            types.Add(itemType);

            FillItems(drive, combo, types);
        }

        /// <summary>
        /// Get the items.
        /// </summary>
        /// <param name="rootGroup">GalbeVan.ItemGroup</param>
        /// <param name="itemTypes">IList of Item.ItemType</param>
        /// <param name="filterZeroID">Do not get items with ID=0</param>
        /// <returns></returns>
        public List<Item> GetItems(ItemGroup rootGroup, IList<Item.ItemType> itemTypes, bool filterZeroID)
        {
            // These fields must be set before Traverse, because AddItem reads them on every
            // callback. Each call returns a new list.
            m_getItems = true;
            m_items = new List<Item>();
            m_ItemTypes = itemTypes;
            m_filterZeroID = filterZeroID;

            // A null root gives an empty list rather than an error.
            if (rootGroup != null)
                rootGroup.Traverse(this);
            
            return m_items;
        }
        
        /// <summary>
        /// Get the items in a format ready to bind to combobox items source.
        /// </summary>
        /// <param name="rootGroup">GalbeVan.ItemGroup</param>
        /// <param name="itemTypes">IList of Item.ItemType</param>
        /// <returns>ObservableCollection containging custom combobox objects</returns>
        public ObservableCollection<AutoCompleteComboBoxItem> GetComboBoxItems(ItemGroup rootGroup, IList<Item.ItemType> itemTypes, bool filterZeroID)
        {
            // Each item is wrapped one-to-one and keeps its traversal order.
            List<Item> items = GetItems(rootGroup, itemTypes, filterZeroID);

            ObservableCollection<AutoCompleteComboBoxItem> comboItems = new ObservableCollection<AutoCompleteComboBoxItem>();

            foreach (Item item in items)
            {
                comboItems.Add(new AutoCompleteComboBoxItem(item));
            }

            return comboItems;
        }

        public void AddItem(ItemGroup parent, Item item)
        {
            // Only visible, non-special items of a requested type pass this test; every other item
            // is skipped in both modes.
            if (m_ItemTypes.Contains(item.Type) && !item.ISSpecialType && item.Visible)
            {
                // Each passing item gets its ID label text from the language file, even when the
                // zero-ID filter then drops it.
                item.IDUIText = App.Language.GetValueFromLanguageFileByID("lang_text_dct_parameter_0013");

                if (m_getItems)
                {
                    if ((m_filterZeroID && item.ItemID == 0))
                        return; //don't add these when filtering is on
                    m_items.Add(item);
                }
                else
                {
                    DriveItemComboBoxItem driveItem = new DriveItemComboBoxItem(item);
                    driveItem.Content = item.SignalName;
                    m_ComboTarget.Items.Add(driveItem);
                    // Each added entry becomes the selection, so after the traversal the last
                    // matching item is selected.
                    m_ComboTarget.SelectedItem = driveItem;
                }
            }
        }

        /// <summary>
        /// Group and attribute callbacks are part of ITreeFillListener and do nothing here.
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

        public void AddAttributeValue(ItemAttribute parent, AttributeValue attributeValue)
        {
            
        }
    }
}
