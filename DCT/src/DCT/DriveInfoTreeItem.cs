using System;
using System.Windows.Controls;
using System.Windows.Media;
using GalbeVan;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;

namespace DCT
{
    /// <summary>
    /// Implement a TreeItem to present a hardware unit and its child units.
    /// </summary>
    public class DriveInfoTreeItem : TreeViewItem
    {
        private DriveInfoElement m_driveInfoElement;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="element">DriveInfoElement that is presented in this tree item</param>
        public DriveInfoTreeItem(DriveInfoElement element)
        {
            if (element == null)
            {
                // The element is dereferenced immediately below and in every header build, so a
                // null is rejected here rather than failing later.
                throw new Exception("DriveInfoElement can not be null!");
            }

            m_driveInfoElement = element;
            // The handler marshals to the dispatcher, so element updates may arrive from any
            // thread.
            m_driveInfoElement.PropertyChanged += new PropertyChangedEventHandler(element_PropertyChanged);

            // Children are built recursively before this node's UI update, so each child already
            // exists when visibility is computed.
            AddItems(element);

            UpdateNodeUI();
            IsExpanded = true;

            Selected += new RoutedEventHandler(DriveInfoTreeItem_Selected);
        }

        private void DriveInfoTreeItem_Selected(object sender, RoutedEventArgs e)
        {
            // Selection is cancelled and the event marked handled, so rows never stay selected and
            // the routed Selected event does not bubble on to ancestor items.
            IsSelected = false;
            e.Handled = true;
        }

        /// <summary>
        /// Adds necessary child tree items as well.
        /// </summary>
        /// <param name="element"></param>
        private void AddItems(DriveInfoElement element)
        {
            foreach (DriveInfoElement e in element.Children)
            {
                Items.Add(new DriveInfoTreeItem(e)); // Add new DriveInfoTreeItem with element e.
            }
        }

        /// <summary>
        /// Updates not only this node but also the parent node.
        /// </summary>
        public void UpdateNodeUI()
        {
            // Item name must shown also for other than drive information elements.
            this.Header = ActualHeader;

            // Takes care about the visibility of nodes.
            if (m_driveInfoElement is DriveInfoItem)
            {
                // Fail value leaf nodes
                if (((DriveInfoItem)m_driveInfoElement).FailedToRead)
                {
                    // A leaf that failed to read is hidden instead of showing an empty or stale
                    // value.
                    Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    Visibility = System.Windows.Visibility.Visible;
                }

                // Go to parent
                if (Parent != null && Parent is DriveInfoTreeItem)
                {
                    ((DriveInfoTreeItem)Parent).UpdateNodeUI();
                }
            }
            else if (m_driveInfoElement is DriveInfoGroup)
            {
                // A group stays visible only while it contains something visible, so a group whose
                // leaves all failed to read collapses too.
                if (!((DriveInfoGroup)m_driveInfoElement).ContainsVisibleElements())
                {
                    Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Adds node information to header textblock.
        /// </summary>
        private object ActualHeader
        {
            get
            {
                DockPanel dockPanel = new DockPanel();

                TextBlock textBlock = new TextBlock();
                // Names that already carry a colon get only a space, so the header never shows two
                // colons.
                if (m_driveInfoElement.Name.Contains(":"))
                {
                    textBlock.Text = m_driveInfoElement.Name + " ";
                }
                else
                {
                    textBlock.Text = m_driveInfoElement.Name + ": ";
                }                
                dockPanel.Children.Add(textBlock);

                // Groups show only their name; leaves add the value in a separate navy block.
                if (!IsGroup)
                {
                    TextBlock valueTextBlock = new TextBlock();
                    valueTextBlock.Foreground = new SolidColorBrush(Colors.Navy);
                    valueTextBlock.Text = m_driveInfoElement.Value;
                    dockPanel.Children.Add(valueTextBlock);
                }

                return dockPanel;
            }
        }

        /// <summary>
        /// Delegate that is called when element data is changed.
        /// </summary>
        private delegate void UpdateNodeUIDelegte();

        /// <summary>
        /// Called when element value is changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void element_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Updating the UI from a non-UI thread would throw, so the update is queued on the
            // item's dispatcher instead.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateNodeUIDelegte(UpdateNodeUI));
        }

        /// <summary>
        /// Reference to DriveInfoElement (Data) that is presented by this tree item.
        /// </summary>
        public DriveInfoElement DriveInfoElement
        {
            get { return m_driveInfoElement; }
        }

        /// <summary>
        /// Return true if the item is group (that is DriveInfoGroup).
        /// </summary>
        public bool IsGroup
        {
            get { return (m_driveInfoElement is DriveInfoGroup); }
        }
    }
}
