/*
 * Wraps two kinds of source objects behind the common ItemDescriptor shape, and pairs such a
 * descriptor with a selectable value so a selector list can show the same name, ID and index
 * fields whatever the item's origin.
 */
using System;
using GalbeVan;
using Utils.GUI.Common.Controls.ViewModels;
using ItemLocation = GalbeVan.VariableDescription;

namespace App.Drives
{
    internal class DomainItemDescriptor : ItemDescriptor
    {
        private Item item;

        internal DomainItemDescriptor(Item item)
        {
            this.item = item;
        }

        public string Name
        {
            get { return item.ItemName; }
        }

        public string ID
        {
            // ItemID is converted to text on every read, so the result follows the wrapped item
            // rather than a stored copy.
            get { return item.ItemID.ToString(); }
        }

        public string Index
        {
            get { return item.ItemIndex; }
        }
    }

    internal class NamedItemDescriptor : ItemDescriptor
    {
        private ItemLocation location;

        internal NamedItemDescriptor(ItemLocation location)
        {
            this.location = location;
        }

        public string Name
        {
            get { return location.Name; }
        }

        public string ID
        {
            // A named location carries no ID or index, so both fields return empty text rather
            // than null.
            get { return String.Empty; }
        }

        public string Index
        {
            get { return String.Empty; }
        }
    }

    internal class ItemSelectorViewModel : ValueSelectorVM<object>
    {
        private ItemDescriptor view;

        /// <summary>
        /// The descriptor is set once here; the private setter keeps it fixed for the life of the
        /// selector entry.
        /// </summary>
        internal ItemSelectorViewModel(object value, string displayText, ItemDescriptor view)
            : base(value, displayText)
        {
            View = view;
        }

        public ItemDescriptor View
        {
            get { return view; }
            private set { view = value; }
        }
    }
}
