using System;
using System.ComponentModel;
using GalbeVan;

namespace DCT
{
    /// <summary>
    /// One row of a parameter list: the item of a drive, with the texts and values the list
    /// columns and the value cell bind to. Changes of the item are passed on.
    /// </summary>
    [Serializable]
    public class ItemListObject : INotifyPropertyChanged
    {
        private Drive m_drive;
        private Item m_item;

        public ItemListObject(Drive drive, Item item)
        {
            m_drive = drive;
            m_item = item;
            if (m_item != null)
            {
                m_item.PropertyChanged += new PropertyChangedEventHandler(Item_PropertyChanged);
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("Value"));
                handler(this, e);
            }
        }

        public Item Item
        {
            get { return m_item; }
        }

        public Drive Drive
        {
            get { return m_drive; }
        }

        /// <summary>
        /// The row itself, for bindings that hand the whole row to a cell.
        /// </summary>
        public ItemListObject This
        {
            get { return this; }
        }

        /// <summary>
        /// The conversion table of the item, or null when it has none.
        /// </summary>
        public ConvPairTable CPTable
        {
            get
            {
                ConvPairTable table = null;
                if (m_item != null && m_item.GetConvPairTable(ref table))
                {
                    return table;
                }
                return null;
            }
        }

        public string Min
        {
            get { return m_item.ItemMin; }
        }

        public string Max
        {
            get { return m_item.ItemMax; }
        }

        public string UnformattedValue
        {
            get { return m_item.ItemValue; }
        }

        /// <summary>
        /// The value as shown; a value set is stored in the item as its raw value.
        /// </summary>
        public string Value
        {
            get { return m_item.ItemFormattedValue; }
            set { m_item.ItemValue = value; }
        }

        public byte[] ValueAsArray
        {
            get
            {
                object value = null;
                if (m_item.GetValue(ref value))
                {
                    return value as byte[];
                }
                return null;
            }
            set { m_item.SetValueFromBytes(value); }
        }
    }
}
