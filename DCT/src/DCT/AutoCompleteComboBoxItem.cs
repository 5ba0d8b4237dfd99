/*
 * Wraps a GalbeVan item for an auto-complete combo box and exposes its name, ID, an "ID "-prefixed
 * ID label and parent name as read-only strings.
 */
using GalbeVan;

namespace DCT
{
    public class AutoCompleteComboBoxItem
    {
        public GalbeVan.Item Item { get; private set; }

        public string Name { get { return Item.ItemName; } }

        public string ID { get { return Item.ItemID.ToString(); } }

        public string IDText { get { return "ID " + Item.ItemID.ToString(); } }

        public string Path { get { return Item.ParentName; } }

        public AutoCompleteComboBoxItem(GalbeVan.Item item)
        {
            Item = item;
        }

        /// <summary>
        /// The combo shows the item name; with no item set it falls back to the type name.
        /// </summary>
        public override string ToString()
        {
            if (Item != null)
                return Name;
            else
                return base.ToString();
        }
    }
}
