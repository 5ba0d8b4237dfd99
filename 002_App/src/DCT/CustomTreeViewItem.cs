using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using GalbeVan;

namespace DCT
{
    /// <summary>
    /// A group of the item tree in the tree of a parameter browser or fault diagnostics: a child
    /// node for each subgroup, and ListView, the rows of the items of the group and its
    /// subgroups. Groups and items that the drive adds later (NewChild, raised on the loading
    /// thread) are added on the UI thread.
    /// </summary>
    public class CustomTreeViewItem : TreeViewItem
    {
        private ItemGroup m_rootGroup;
        private ObservableCollection<ItemListObject> m_listView = new ObservableCollection<ItemListObject>();

        public CustomTreeViewItem(ItemGroup rootGroup)
        {
            m_rootGroup = rootGroup;
            rootGroup.NewChild += new ItemGroup.ChildAddedHandler(RootGroup_NewChild);
            UpdateTree();
            ResetListView();
        }

        public ItemGroup RootGroup
        {
            get { return m_rootGroup; }
        }

        /// <summary>
        /// The rows of the items under this group.
        /// </summary>
        public ObservableCollection<ItemListObject> ListView
        {
            get { return m_listView; }
        }

        /// <summary>
        /// Builds the rows again from the group.
        /// </summary>
        public void ResetListView()
        {
            m_listView.Clear();
            AddRows(m_rootGroup);
        }

        /// <summary>
        /// Builds the header and the nodes of the subgroups again from the group.
        /// </summary>
        public void UpdateTree()
        {
            Header = m_rootGroup.UIText;
            Items.Clear();
            foreach (Element child in m_rootGroup.Children)
            {
                if (child is ItemGroup)
                {
                    Items.Add(new CustomTreeViewItem((ItemGroup)child));
                }
            }
        }

        /// <summary>
        /// Removes the children of the group from the item tree and their nodes from this node, so
        /// the group can be loaded again.
        /// </summary>
        public void ClearChildren()
        {
            lock (m_rootGroup)
            {
                m_rootGroup.Children.Clear();
            }
            Items.Clear();
            m_listView.Clear();
        }

        private void AddRows(ItemGroup group)
        {
            foreach (Element child in group.Children)
            {
                if (child is Item)
                {
                    if (!((Item)child).IsHidden)
                    {
                        m_listView.Add(new ItemListObject(child.Drive, (Item)child));
                    }
                }
                else if (child is ItemGroup)
                {
                    AddRows((ItemGroup)child);
                }
            }
        }

        private void RootGroup_NewChild(ItemGroup sender, Element child)
        {
            Dispatcher.BeginInvoke(new Action(delegate ()
            {
                if (child is ItemGroup)
                {
                    Items.Add(new CustomTreeViewItem((ItemGroup)child));
                }
                else if (child is Item && !((Item)child).IsHidden)
                {
                    m_listView.Add(new ItemListObject(child.Drive, (Item)child));
                }
            }));
        }
    }
}
