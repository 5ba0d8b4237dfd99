/*
 * Groups setting nodes into a tree and answers two recursive questions about it: which leaf
 * entries lie anywhere below, and whether any of them was read successfully. Children added
 * through AddChild get this group as their parent.
 */
using System.Collections.Generic;

namespace App
{
    public class SettingGroup : SettingNode
    {
        private bool canBeHiddenIfChildrenHidden;

        /// <summary>
        /// Defaults the hide flag to true.
        /// </summary>
        public SettingGroup(string name, string uiText) : this(name, uiText, true)
        {
        }

        public SettingGroup(string name, string uiText, bool canBeHidden) : base(name, uiText)
        {
            CanBeHiddenIfChildrenHidden = canBeHidden;
        }

        public bool CanBeHiddenIfChildrenHidden
        {
            get
            {
                return canBeHiddenIfChildrenHidden;
            }
            set
            {
                canBeHiddenIfChildrenHidden = value;
            }
        }

        /// <summary>
        /// Only groups and DriveEntry nodes are accepted; anything else is dropped silently with
        /// its Parent left unchanged. Duplicates are not checked.
        /// </summary>
        public void AddChild(SettingNode child)
        {
            bool flag = child is SettingGroup || child is DriveEntry;
            if (flag)
            {
                child.Parent = this;
                Children.Add(child);
            }
        }

        public List<DriveEntry> GetAllItems()
        {
            List<DriveEntry> list = new List<DriveEntry>();
            CollectItems(this, ref list);
            return list;
        }

        /// <summary>
        /// Appends entries depth-first in child order. Any child that is not a DriveEntry is cast
        /// to SettingGroup, which holds for children added through AddChild.
        /// </summary>
        public void CollectItems(SettingGroup group, ref List<DriveEntry> items)
        {
            foreach (SettingNode current in group.Children)
            {
                bool flag = current is DriveEntry;
                if (flag)
                {
                    items.Add((DriveEntry)current);
                }
                else
                {
                    CollectItems((SettingGroup)current, ref items);
                }
            }
        }

        /// <summary>
        /// True as soon as one entry in this group or in any nested group has FailedToRead false.
        /// An empty group, or one whose entries all failed, returns false.
        /// </summary>
        public bool HasVisibleItems()
        {
            foreach (SettingNode current in Children)
            {
                bool flag = current is DriveEntry;
                if (flag)
                {
                    bool failedToRead = ((DriveEntry)current).FailedToRead;
                    if (!failedToRead)
                    {
                        return true;
                    }
                }
                else
                {
                    bool flag2 = current is SettingGroup;
                    if (flag2)
                    {
                        bool flag3 = ((SettingGroup)current).HasVisibleItems();
                        if (flag3)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
