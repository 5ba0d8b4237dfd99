using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using RendaNia.Diagramming.Connectors;
using GalbeVan;

// The Template.rt that connected with this class are persistent, from that reason all changes performed with this class
// need to be aligned with the Template.rt and vice versa.

namespace DCT.LLP.Functionality.Blocks
{
    /// <summary>
    /// Block that shows the current value of an item: the value of an input row, or the output of
    /// a section. A section's output block can be routed, from its context menu, to an input line
    /// of the sections given to Init.
    /// </summary>
    public class LLPCurrentValueBlock : RendaNia.Diagramming.BasicShape
    {
        #region Events

        public delegate void RouteToEventHandler(LLPCurrentValueBlock source, LLPInputLineBlock target);
        public event RouteToEventHandler RouteTo;

        public delegate void RemoveRouteEventHandler(LLPCurrentValueBlock source);
        public event RemoveRouteEventHandler RemoveRoute;

        #endregion

        private GalbeVan.Item m_item;

        private delegate void UpdateValueDelegate();

        #region Constructor

        public LLPCurrentValueBlock() : base()
        {
            // Empty constructor
        }

        /// <summary>
        /// A block of at least the given width.
        /// </summary>
        public LLPCurrentValueBlock(int minWidth) : base()
        {
            this.MinWidth = minWidth;
        }

        #endregion

        #region Properties

        public GalbeVan.Item ValueItem
        {
            get
            {
                return m_item;
            }
        }

        /// <summary>
        /// Input line this block is routed to, null when not routed.
        /// </summary>
        public LLPInputLineBlock LLPInputLineBlock { get; set; }

        /// <summary>
        /// Signal block whose output this block shows; set by LLPSignalBlock.LLPCurrentValueBlock.
        /// </summary>
        public LLPSignalBlock LLPSignalBlock { get; set; }

        /// <summary>
        /// Route line drawn to the input line, null when not routed.
        /// </summary>
        public ShapeConnectorBase Connection { get; set; }

        #endregion

        #region Init this instance

        /// <summary>
        /// Shows the value of the given item and follows its changes.
        /// </summary>
        public void Init(GalbeVan.Item item)
        {
            m_item = item;

            if (m_item != null)
            {
                m_item.PropertyChanged += new PropertyChangedEventHandler(m_item_PropertyChanged);
            }

            UpdateValue();
        }

        /// <summary>
        /// Shows the section's output item (its only value item) and offers the input lines of
        /// the given function blocks as route targets. Returns the output item, null when the
        /// section has none.
        /// </summary>
        public GalbeVan.Item Init(ItemGroup itemGroup, List<LLPFunctionBlock> functionBlocks)
        {
            IList<Element> itemsOfTypeOutput = itemGroup.Children.FindAll
                (e => e is GalbeVan.Item && ((GalbeVan.Item)e).IsValue());

            Init(itemsOfTypeOutput.Count == 1 ? (GalbeVan.Item)itemsOfTypeOutput[0] : null);

            ContextMenu menu = new ContextMenu();

            foreach (LLPFunctionBlock functionBlock in functionBlocks)
            {
                if (functionBlock.LLPInputLineBlocks == null)
                    continue;

                foreach (LLPInputLineBlock lineBlock in functionBlock.LLPInputLineBlocks)
                {
                    RouteToMenuItem routeItem = new RouteToMenuItem(lineBlock);
                    routeItem.Click += new RoutedEventHandler(routeItem_Click);
                    menu.Items.Add(routeItem);
                }
            }

            MenuItem removeItem = new MenuItem();
            removeItem.Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_llp_0004");
            removeItem.Click += new RoutedEventHandler(removeItem_Click);
            menu.Items.Add(removeItem);

            this.ContextMenu = menu;

            return m_item;
        }

        #endregion

        #region Event handling

        private void routeItem_Click(object sender, RoutedEventArgs e)
        {
            RouteToMenuItem routeItem = sender as RouteToMenuItem;

            if (RouteTo != null && routeItem != null)
            {
                RouteTo(this, routeItem.InputLineBlock);
            }
        }

        private void removeItem_Click(object sender, RoutedEventArgs e)
        {
            // Only a routed block has a route to remove.
            if (RemoveRoute != null && LLPInputLineBlock != null)
            {
                RemoveRoute(this);
            }
        }

        /// <summary>
        /// Values are read by the polling thread; the text is updated on the UI thread.
        /// </summary>
        private void m_item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                UpdateValue();
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateValueDelegate(UpdateValue));
            }
        }

        private void UpdateValue()
        {
            TextBlock valueTextBlock = Template == null ? null : (TextBlock)Template.FindName("ValueTextBlock", this);

            if (valueTextBlock != null)
            {
                valueTextBlock.Text = m_item == null ? string.Empty : m_item.ItemFormattedValue;
            }
        }

        #endregion
    }
}
