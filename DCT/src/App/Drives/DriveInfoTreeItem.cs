/*
 * Builds a WPF tree item for a drive node and, through the constructor, one item for each of its
 * child nodes, so a whole subtree exists once the top item is made. Each refresh rebuilds the
 * header as a DockPanel. The panel holds a label, then either a navy value block for an entry or a
 * translated empty message for a group with no visible children. Property changes on the node are
 * queued through the Dispatcher at ApplicationIdle priority to RefreshVisibility. That method
 * hides entries that failed to read or have no value, then asks the parent item to re-check its
 * group visibility.
 */
using System;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;

namespace App.Drives
{
    public class DriveInfoTreeItem : TreeViewItem
    {
        #region Constructor

        /// <summary>
        /// Set once in the constructor and read by the header, visibility and Node members.
        /// </summary>
        private DriveNode node;

        /// <summary>
        /// Children are built before this item's own RefreshVisibility runs, so a group can already
        /// count its visible children. Each child is added to Items only after its own constructor
        /// has run, so its first refresh sees no Parent and does not walk up.
        /// </summary>
        public DriveInfoTreeItem(DriveNode element)
        {
            if (element == null)
                throw new System.Exception(StringPool.ReadString(58495));

            node = element;
            // Subscribed for the life of the item; the handler only queues work on the UI
            // dispatcher, so the event may be raised from any thread.
            element.PropertyChanged += new PropertyChangedEventHandler(element_PropertyChanged);
            AddChildren(element);
            RefreshVisibility();

            IsExpanded = (ConstantPool.ReadInt32(15568) != 0);
            

            Selected += new System.Windows.RoutedEventHandler(DriveInfoTreeItem_Selected);
        }

        /// <summary>
        /// Both the new selection state and whether the routed event is marked handled come from
        /// pooled flags; when it is handled, ancestor items do not run their Selected handlers.
        /// </summary>
        private void DriveInfoTreeItem_Selected(object sender, System.Windows.RoutedEventArgs e)
        {
            IsSelected = (ConstantPool.ReadInt32(15544) != 0);
            e.Handled = (ConstantPool.ReadInt32(15548) != 0);
        }

        public void RefreshVisibility()
        {
            // The header is rebuilt on every refresh so label and value follow the node's current
            // state; it becomes null if building it throws.
            Header = HeaderContent;

            // Entries use Hidden, which keeps their layout space, while groups below use
            // Collapsed.
            if (node is DriveInfoEntry)
            {
                if (((DriveInfoEntry)node).FailedToRead
                    || string.IsNullOrEmpty(((DriveInfoEntry)node).Value))
                    Visibility = System.Windows.Visibility.Hidden;
                else
                    Visibility = System.Windows.Visibility.Visible;

                // Only an entry walks up: the parent is refreshed once, and because that parent is
                // a group its branch does not walk further.
                if (Parent != null)
                {
                    if (Parent is DriveInfoTreeItem)
                    {
                        ((DriveInfoTreeItem)Parent).RefreshVisibility();
                    }
                }
            }
            else if (node is GroupNode2)
            {
                // A group with visible children is shown again, so a group that was collapsed
                // earlier reappears here.
                if (((GroupNode2)node).HasVisibleChildren() == true)
                {
                    Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // A group with no visible children that may not be hidden keeps whatever
                    // Visibility it had before.
                    if (((GroupNode2)node).CanBeHiddenIfChildrenHidden == true)
                        Visibility = System.Windows.Visibility.Collapsed;
                }
            }

        }

        #endregion


        #region Event Delegates
        private delegate void UpdateHandler();
        /// <summary>
        /// BeginInvoke does not wait, so several quick changes queue several refreshes, each run
        /// when the UI thread is idle.
        /// </summary>
        private void element_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var operation = Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new UpdateHandler(RefreshVisibility));
        }
        #endregion

        /// <summary>
        /// Node children are read only here, during construction.
        /// </summary>
        private void AddChildren(DriveNode element)
        {
            foreach (DriveNode child in element.Children)
            {
                int index = Items.Add(new DriveInfoTreeItem(child));
            }
        }

        private object HeaderContent
        {
            get
            {

                try
                {
                    // Create a new DockPAnel to be added as a header item to the currend TreeItem
                    DockPanel headerPanel = new DockPanel();

                    // A fresh NameScope per header lets RegisterName work without a code-behind
                    // scope and keeps equal names in different headers apart.
                    System.Windows.NameScope.SetNameScope(headerPanel, new System.Windows.NameScope());

                    // Create a new TextBlock to be added as a child to the DockPanel
                    TextBlock labelBlock = new TextBlock();

                    // Pooled substrings are stripped only to form an element name; the shown text
                    // below still uses the full UIText.
                    string name = node.UIText.Replace(StringPool.ReadString(1334), "");
                    name = name.Replace(StringPool.ReadString(5255), "");
                    name = name.Replace(StringPool.ReadString(58489), "");
                    name = name.Replace(StringPool.ReadString(58492), "");
                    name = name.Replace(StringPool.ReadString(23082), "");

                    if (string.IsNullOrEmpty(name))//如果为空则塞入一个随机的字符串
                    {
                        // A random number never starts with a letter or underscore, so this value
                        // always falls through to the pooled fallback name in the catch below.
                        name = new Random().Next().ToString();
                    }

                    try
                    {
                        // The Name setter throws ArgumentException for text that is not a valid
                        // identifier, such as one with spaces or a leading digit.
                        labelBlock.Name = name;
                    }
                    catch (ArgumentException)//有可能name不是个变量，xaml中该变量名只能是字母或是下划线打头的
                    {
                        name = StringPool.ReadString(36359);
                        labelBlock.Name = name;
                    }
                    //-------添加元素到xaml中(因为没有代码隐藏类，所以需要进行注册)------
                    headerPanel.RegisterName(labelBlock.Name, labelBlock);

                    // The label suffix depends on whether UIText contains the first stripped
                    // substring.
                    if (node.UIText.Contains(StringPool.ReadString(1334)))
                        labelBlock.Text = node.UIText + StringPool.ReadString(5255);
                    else
                        labelBlock.Text = node.UIText + StringPool.ReadString(12027);
                    
                    int labelIndex = headerPanel.Children.Add(labelBlock);
                    // Create a TextBlock to display data
                    if (IsGroupNode == false)
                    {
                        TextBlock valueBlock = new TextBlock();

                        valueBlock.Name = labelBlock.Name + StringPool.ReadString(2418);

                        headerPanel.RegisterName(labelBlock.Name, labelBlock);

                        // Set the color
                        valueBlock.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Navy);
                        // Set the text
                        valueBlock.Text = node.Value;
                        // Add to the DockPanel
                        int valueIndex = headerPanel.Children.Add(valueBlock);
                    }
                    else if (node is GroupNode2)
                    {
                        // A group with visible children shows only its label; its children carry
                        // the values.
                        if (((GroupNode2)node).HasVisibleChildren() == true)
                        {

                        }
                        else
                        {
                            TextBlock emptyBlock = new TextBlock();

                            emptyBlock.Name = labelBlock.Name + StringPool.ReadString(2418);

                            headerPanel.RegisterName(labelBlock.Name, labelBlock);

                            // Set the color
                            emptyBlock.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Navy);
                            // Set the text
                            emptyBlock.Text = AppSettings.MessageCatalog.Translate(StringPool.ReadString(43967));
                            // Add to the DockPanel
                            int emptyIndex = headerPanel.Children.Add(emptyBlock);
                        }
                        
                    }

                    return headerPanel;

                }
                catch (System.Exception)
                {
                    // Any failure while building yields a null header rather than an exception in
                    // the refresh path.
                    return null;
                }
            }
        }

        public DriveNode Node
        {
            get
            {
                return node;
            }
        }

        public bool IsGroupNode
        {
            get
            {
                return (node is GroupNode2);
            }
        }


    }
}
