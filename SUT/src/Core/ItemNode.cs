using System;
using System.Collections.Generic;

namespace App
{
    /// <summary>
    /// An element of a project's item tree, found by name.
    /// </summary>
    public abstract class FilterElement
    {
        private readonly List<FilterElement> m_children = new List<FilterElement>();

        public string Name { get; set; } = string.Empty;

        public List<FilterElement> Children
        {
            get { return m_children; }
        }
    }

    /// <summary>
    /// What a node does when it is programmed: an action of SUTMbootLogic (SendFile, EraseFlash,
    /// ExecuteXml, GetProperty(...)) with its file, target path and key.
    /// </summary>
    public class ProgramAction
    {
        public string Name { get; set; } = string.Empty;
        public string File { get; set; } = string.Empty;
        public string Path { get; set; } = string.Empty;
        public string Key { get; set; } = string.Empty;
    }

    /// <summary>
    /// A segment of a project: a group of items or an item with its actions. Selected marks it
    /// for programming; the control bit flags are what the filter list rules look at.
    /// </summary>
    public class ItemNode : FilterElement
    {
        private readonly List<ProgramAction> m_actions = new List<ProgramAction>();

        public ItemNode Parent { get; set; }

        public List<ProgramAction> Actions
        {
            get { return m_actions; }
        }

        /// <summary>Marked for programming.</summary>
        public bool Selected { get; set; }

        public bool IsRadioButton { get; set; }
        public string Group { get; set; } = string.Empty;
        public bool IsDefault { get; set; }
        public ItemFlags Flags { get; set; }

        /// <summary>The segment's parameters are given by the configuration.</summary>
        public bool IsParameterized { get; set; }

        /// <summary>Treated as control bits rather than enabled or disabled as a group.</summary>
        public bool IsControlBits { get; set; }

        /// <summary>The control bits of the segment; null when it has none.</summary>
        public string ControlBits { get; set; }

        public bool HasControlBits
        {
            get { return ControlBits != null; }
        }

        public bool ControlBitsEmpty
        {
            get { return ControlBits != null && ControlBits.Trim().Length == 0; }
        }

        /// <summary>A parameterized multi-scan segment that is switched by disable bits.</summary>
        public bool IsParamMultiScanSegMultiDisableBits { get; set; }

        /// <summary>Number of disable bits of the segment.</summary>
        public int DisableBitCount { get; set; }

        public bool HasMultipleDisableBits
        {
            get { return DisableBitCount > 1; }
        }

        /// <summary>Enabled and disabled as a group when the scan order is used.</summary>
        public bool IsGroupEnableDisable { get; set; }

        public void Add(ItemNode child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        /// <summary>This node and all below it, depth first.</summary>
        public IEnumerable<ItemNode> Descendants()
        {
            yield return this;
            foreach (FilterElement child in Children)
            {
                ItemNode node = child as ItemNode;
                if (node != null)
                {
                    foreach (ItemNode below in node.Descendants())
                    {
                        yield return below;
                    }
                }
            }
        }
    }

    [Flags]
    public enum ItemFlags
    {
        None = 0,
        Checked = 1,
        Disabled = 2,
        Hidden = 4
    }

    public enum ItemType
    {
        CheckBox,
        RadioButton
    }

    /// <summary>
    /// A project's item tree as the rules see it.
    /// </summary>
    public class RuleSource
    {
        public RuleSource(ItemNode root)
        {
            RootNode = root;
        }

        public ItemNode RootNode { get; private set; }
    }

    /// <summary>
    /// Marks segments for programming.
    /// </summary>
    public static class RuleApplier
    {
        /// <summary>
        /// Marks the segment and everything below it; in debug mode each mark is logged.
        /// </summary>
        public static void Apply(ItemNode node, bool value, bool debug)
        {
            foreach (ItemNode item in node.Descendants())
            {
                item.Selected = value;
                if (debug)
                {
                    Dialogs.Report(new ErrorInfo((value ? "Selected " : "Deselected ") + item.Name, ErrorInfo.Level.Empty));
                }
            }
        }

        /// <summary>
        /// Selects one item; a radio button item clears the other items of its group.
        /// </summary>
        public static void Select(ItemNode node, bool value, bool isRadioButton)
        {
            if (value && isRadioButton && node.Parent != null)
            {
                foreach (FilterElement sibling in node.Parent.Children)
                {
                    ItemNode other = sibling as ItemNode;
                    if (other != null && other != node && other.IsRadioButton && other.Group == node.Group)
                    {
                        Apply(other, false, false);
                    }
                }
            }
            Apply(node, value, false);
        }
    }

    /// <summary>
    /// Tells whether a segment is one that the scan order enables or disables as a group.
    /// </summary>
    public static class RuleMatcher
    {
        public static bool Matches(ItemNode node)
        {
            return node.IsGroupEnableDisable;
        }
    }

    /// <summary>
    /// An item of the options tree over an item node.
    /// </summary>
    public class ItemModel
    {
        private readonly ItemNode m_node;

        public ItemModel(ItemNode node)
        {
            m_node = node;
        }

        public ItemNode Node
        {
            get { return m_node; }
        }

        public string Name
        {
            get { return m_node.Name; }
        }

        public ItemType Type
        {
            get { return m_node.IsRadioButton ? ItemType.RadioButton : ItemType.CheckBox; }
        }

        public string Group
        {
            get { return m_node.Group; }
        }

        public bool IsDefault
        {
            get { return m_node.IsDefault; }
        }

        public ItemFlags Flags
        {
            get { return m_node.Flags; }
        }

        public bool IsChecked { get; set; }

        /// <summary>Marks the item's node for programming, or clears it.</summary>
        public void SetChecked(bool value)
        {
            RuleApplier.Select(m_node, value, m_node.IsRadioButton);
        }
    }
}
