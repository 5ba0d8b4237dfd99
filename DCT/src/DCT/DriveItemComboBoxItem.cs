/*
 * A ComboBox entry that holds either a drive item or an item type, depending on which constructor
 * built it; the other property keeps its default until it is set.
 */
using System.Windows.Controls;
using GalbeVan;

namespace DCT
{
    public class DriveItemComboBoxItem : ComboBoxItem
    {
        public GalbeVan.Item Item { get; set; }
        public Item.ItemType ItemType { get; set; }

        public DriveItemComboBoxItem(Item.ItemType itemtype)
            : base()
        {
            ItemType = itemtype;
        }

        public DriveItemComboBoxItem(Item item)
            : base()
        {
            Item = item;
        }
    }
}
