using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using GalbeVan;
using RendaNia.EventReporting;
using EventDefinitionManager = RendaNia.EventDefinitionManager;

namespace DCT
{
    /// <summary>
    /// A node of a drive's group tree: shows the group's name, has a node for each subgroup, and
    /// holds the rows (ItemListObject) of the group's own items for the list beside the tree.
    /// </summary>
    public class CustomTreeViewItem : TreeViewItem
    {
        private ItemGroup m_rootGroup;
        private ObservableCollection<ItemListObject> m_listView;

        public CustomTreeViewItem(ItemGroup rootGroup)
        {
            m_rootGroup = rootGroup;
            UpdateTree();
        }

        public ItemGroup RootGroup
        {
            get { return m_rootGroup; }
        }

        /// <summary>
        /// Rows of the group's items; made when first asked for, refilled by ResetListView.
        /// </summary>
        public ObservableCollection<ItemListObject> ListView
        {
            get
            {
                if (m_listView == null)
                {
                    m_listView = new ObservableCollection<ItemListObject>();
                    FillListView();
                }
                return m_listView;
            }
        }

        private void FillListView()
        {
            lock (m_rootGroup)
            {
                foreach (Item item in m_rootGroup.Children.OfType<Item>().ToList())
                {
                    m_listView.Add(new ItemListObject(item.Drive, item));
                }
            }
        }

        /// <summary>
        /// Fills the rows again from the group's items as they are now; the collection stays the
        /// same, so a list bound to it follows.
        /// </summary>
        public void ResetListView()
        {
            if (m_listView == null)
                return;

            m_listView.Clear();
            FillListView();
        }

        /// <summary>
        /// Makes the node and its subnodes match the group tree as it is now. A group whose name
        /// can't be had is reported, and the node stays without its subnodes.
        /// </summary>
        public void UpdateTree()
        {
            Items.Clear();
            try
            {
                Header = m_rootGroup.GroupName;
            }
            catch (Exception err)
            {
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("DRIVE2") + EventDefinitionManager.FormatException(err.Message), DCTEvent.EventType.ERROR));
                return;
            }

            lock (m_rootGroup)
            {
                foreach (ItemGroup group in m_rootGroup.Children.OfType<ItemGroup>().ToList())
                {
                    Items.Add(new CustomTreeViewItem(group));
                }
            }
        }

        /// <summary>
        /// Removes the group's items and subgroups, from the group and from the tree, so the group
        /// is loaded from the drive again.
        /// </summary>
        public void ClearChildren()
        {
            Items.Clear();

            lock (m_rootGroup)
            {
                m_rootGroup.Children.RemoveAll(e => e is Item || e is ItemGroup);
                m_rootGroup.GroupLoadedFromDrive = false;
            }
        }

        public override string ToString()
        {
            return m_rootGroup.GroupName;
        }
    }
}
