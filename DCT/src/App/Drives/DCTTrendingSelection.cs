using GalbeVan;
using RendaNia;

namespace App.Drives
{
    /// <summary>
    /// Represents all data for selecting a Item Collection
    /// </summary>
    public class ItemNode : IItemLocation
    {
        /// <summary>
        /// Set once in the constructor; the setter is private so the node always refers to the same
        /// item.
        /// </summary>
        private Item _item;

        public ItemNode(Item item)
        {
            Item = item;
        }

        /// <summary>
        /// Selected Item
        /// </summary>
        public Item Item
        {
            get { return _item; }
            private set { _item = value; }
        }

        /// <summary>
        /// Name, ID, IDText and Path all dereference Item, so they throw when the node was built
        /// with null; only ToString checks for that.
        /// </summary>
        public string Name
        {
            get
            {
                return Item.ItemName;
            }
        }
        /// <summary>
        /// Shows ID of Item
        /// </summary>
        public string ID
        {
            get
            {
                return Item.ItemID.ToString();
            }
        }
        public string IDText
        {
            get
            {
                // Produces display text such as "ID: 42" for an ItemID of 42.
                return "ID: " + Item.ItemID.ToString();
            }
        }
        /// <summary>
        /// Shows Path of Item
        /// </summary>
        public string Path
        {
            get
            {
                return Item.ParentName;
            }
        }

        public override string ToString()
        {
            // Falls back to the type name when there is no item, so list rendering still works.
            if (Item != null)
                return Name;

            return base.ToString();
        }
    }

    /// <summary>
    /// Represents all data for selecting a Variable Collection
    /// </summary>
    public class VariableNode : IItemLocation
    {
        private ItemLocation _variable;

        public VariableNode(ItemLocation variable)
        {
            Variable = variable;
        }

        /// <summary>
        /// Selected Variable
        /// </summary>
        public ItemLocation Variable
        {
            get { return _variable; }
            private set { _variable = value; }
        }

        public string Name
        {
            get
            {
                return Variable.VariableName;
            }
        }

        /// <summary>
        /// Shows ID of Variable
        /// </summary>
        public string ID { get { return string.Empty; } }

        public string IDText { get { return string.Empty; } }
  
        /// <summary>
        /// Shows Path of Variable
        /// </summary>
        public string Path { get { return string.Empty; } }

        

        /// <summary>
        /// Unlike ItemNode, this does not check for null and throws if the node holds no variable.
        /// </summary>
        public override string ToString()
        {
            return Variable.VariableName;
        }
    }   
}
