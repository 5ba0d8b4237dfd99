using System;
using System.ComponentModel;
using GalbeVan;

namespace DCT
{
    /// <summary>
    /// One row of a parameter list: the item with the texts its columns show, and the editor its
    /// value cell (MultiComponentCell) opens. Changes of the item are passed on as changes of the
    /// row.
    /// </summary>
    [Serializable()]
    public class ItemListObject : INotifyPropertyChanged
    {
        private Drive m_drive;
        private Item m_item;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public ItemListObject(Drive parentDrive, Item parentItem)
        {
            m_drive = parentDrive;
            m_item = parentItem;

            if (m_item != null)
            {
                m_item.PropertyChanged += new PropertyChangedEventHandler(m_item_PropertyChanged);
            }
        }

        private void m_item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("Value"));
            }
        }

        /// <summary>
        /// The row itself, for bindings that hand the whole row to a cell.
        /// </summary>
        public ItemListObject This
        {
            get { return this; }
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
        /// Editor of the value cell: text for what cannot be written and for special types (the
        /// cell opens their editor itself), a button for triggers, a combo box for items with a
        /// conversion table, else an edit box.
        /// </summary>
        public MultiComponentCell.CellComponentsTypes ComponentType
        {
            get
            {
                if (m_item == null)
                    return MultiComponentCell.CellComponentsTypes.Invalid;
                if (!m_item.IsWritable)
                    return MultiComponentCell.CellComponentsTypes.Text;
                if (m_item.ISSpecialType)
                    return MultiComponentCell.CellComponentsTypes.Text;
                if (m_item.IsTrigger)
                    return MultiComponentCell.CellComponentsTypes.Button;
                if (m_item.IsComboBox)
                    return MultiComponentCell.CellComponentsTypes.Combo;
                return MultiComponentCell.CellComponentsTypes.Edit;
            }
        }

        /// <summary>
        /// Conversion table of the item, null when it has none.
        /// </summary>
        public ConvPairTable CPTable
        {
            get
            {
                ConvPairTable table = null;
                if (m_item != null && m_item.GetConvPairTable(ref table))
                    return table;
                return null;
            }
        }

        public string Index
        {
            get { return m_item == null ? string.Empty : m_item.ItemIndex; }
        }

        public string VariableText
        {
            get { return m_item == null ? string.Empty : m_item.ItemName; }
        }

        public string ID
        {
            get { return m_item == null ? string.Empty : m_item.ItemID.ToString(); }
        }

        public string Unit
        {
            get { return m_item == null ? string.Empty : m_item.ItemUnit; }
        }

        public string Default
        {
            get { return m_item == null ? string.Empty : m_item.ItemFormattedDefault; }
        }

        public string Min
        {
            get { return m_item == null ? string.Empty : m_item.ItemMin; }
        }

        public string Max
        {
            get { return m_item == null ? string.Empty : m_item.ItemMax; }
        }

        public string Help
        {
            get { return m_item == null ? string.Empty : m_item.GetItemHelp(); }
        }

        /// <summary>
        /// The value as shown; setting it stores an edited value (scaled by the item's decimals).
        /// </summary>
        public string Value
        {
            get { return m_item == null ? string.Empty : m_item.ItemFormattedValue; }
            set
            {
                m_item.ItemEditableValue = value;
            }
        }

        /// <summary>
        /// The value as the drive holds it.
        /// </summary>
        public string UnformattedValue
        {
            get { return m_item == null ? string.Empty : m_item.ItemValue; }
        }

        /// <summary>
        /// The item's type letter (P, S, V, ...).
        /// </summary>
        public string Type
        {
            get { return m_item == null ? string.Empty : m_item.TypeChar.ToString(); }
        }

        /// <summary>
        /// The default value as the drive holds it.
        /// </summary>
        public string UnformattedDefault
        {
            get { return m_item == null ? string.Empty : m_item.UnformattedDefault; }
        }

        /// <summary>
        /// True when the item's value is concealed.
        /// </summary>
        public bool IsValueHidden()
        {
            return m_item.IsHidden;
        }

        /// <summary>
        /// The raw bytes of a special-type value.
        /// </summary>
        public byte[] ValueAsArray
        {
            get
            {
                object value = null;
                if (m_item != null && m_item.GetValue(ref value))
                    return value as byte[];
                return null;
            }
            set
            {
                m_item.SetValueFromBytes(value);
            }
        }
    }
}
