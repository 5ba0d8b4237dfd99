/*
 * Lays out an item group inside a user control and fits its split column so the pair view has
 * room. FitColumnWidth hands child item groups, chosen by position, to three group views. It fills
 * the pair view with two typed items, measures the pair view and the control, and widens the
 * column by any shortfall. It returns either the width it was given or the control's measured
 * width. A static helper fills a combo box from an item's combo source.
 */
using System.Windows;
using System.Windows.Controls;

using GalbeVan;

using App.Drives;
using RendaNia.DTO;



namespace App.Drives
{
    public partial class GroupLayoutView : UserControl
    {
        #region [  Members  ]
        /// <summary>
        /// Set to the group passed on each FitColumnWidth call.
        /// </summary>
        private ItemGroup itemGroup;
        #endregion

        #region [  Public methods  ]
        public GroupLayoutView()
        {
            InitializeComponent();
        }

        public double FitColumnWidth(int index, double width, ItemGroup group)
        {
            /************************************************************************************/

            // initial parameters
            itemGroup = group;

            // search for sub itemgroups
            var children = group.Children;
            // Only ItemGroup children are kept, in their original order, so the indices below pick
            // sub groups by position.
            var subGroups = children.FindAll(delegate(Element element) { return element is ItemGroup; });

            // Any other count stops layout with an exception before any group view is filled.
            if (subGroups.Count != ConstantPool.ReadInt32(17092))
                throw new System.Exception(StringPool.ReadString(67017));

            // call each sub function block element
            FirstGroupView.ShowGroup((ItemGroup)subGroups[ConstantPool.ReadInt32(17096)]);
            SecondGroupView.ShowGroup((ItemGroup)subGroups[ConstantPool.ReadInt32(17100)]);
            ThirdGroupView.ShowGroup((ItemGroup)subGroups[ConstantPool.ReadInt32(17104)]);
            /************************************************************************************/

            /************************************************************************************/
            var firstItems = children.FindAll(delegate (Element element) { return element is Item ? ((Item)element).Type == ConstantPool.ReadInt32(17200) : ConstantPool.ReadInt32(17204) != 0; });
            // An Item matches on its Type, and any other child passes only if the pooled flag is
            // nonzero. The pair view is filled only when both filters give their expected counts;
            // otherwise it keeps its earlier content.
            if (firstItems.Count == ConstantPool.ReadInt32(17108))
            {
                var secondItems = children.FindAll(delegate (Element element) { return element is Item ? ((Item)element).Type == ConstantPool.ReadInt32(17208) : ConstantPool.ReadInt32(17212) != 0; });
                if (secondItems.Count == ConstantPool.ReadInt32(17112))
                {
                    PairView.ShowItem(
                        index,
                        (Item)firstItems[ConstantPool.ReadInt32(17116)],
                        (Item)secondItems[ConstantPool.ReadInt32(17120)]);
                }
            }
            /************************************************************************************/

            PairView.Measure(new System.Windows.Size(ConstantPool.ReadDouble(17124), ConstantPool.ReadDouble(17132)));

            // calculate new width
            var newWidth = width + PairView.DesiredSize.Width;

            // The control is measured after the pair view, and newWidth is the incoming width plus
            // the pair view's desired width.
            this.Measure(new System.Windows.Size(ConstantPool.ReadDouble(17140), ConstantPool.ReadDouble(17148)));

            // When newWidth is still below the control's own width, nothing is resized and the
            // incoming width is returned.
            if (newWidth < this.DesiredSize.Width)
            {
                // if new width is smaller -> return reseten with
                return width;
            }

            // set colomn width
            var columnWidth = SplitColumn.MinWidth + (newWidth - this.DesiredSize.Width);
            // The column gains exactly the shortfall. For example, width 100, pair view 80 and
            // control 150 give newWidth 180, so MinWidth rises by 30.
            if (columnWidth > SplitColumn.MinWidth)
            {
                SplitColumn.MinWidth = columnWidth;
            }

            // Layout is updated and measured again so the returned DesiredSize includes the wider
            // column.
            this.UpdateLayout();
            this.Measure(new System.Windows.Size(ConstantPool.ReadDouble(17156), ConstantPool.ReadDouble(17164)));

            // return new needed with
            return this.DesiredSize.Width;
        }


        public static void PopulateComboBox(ref ComboBox comboBox, ref Item item)
        {
            // Cleared first so repeated calls do not pile up entries.
            comboBox.Items.Clear();
            ComboSource comboSource = null;
            // Without a combo source the box stays empty and IsEnabled is set from a pooled flag.
            if (item.TryGetComboSource(ref comboSource))
            {
                var values = comboSource.GetValues();

                // Create datasource 
                for (int i = ConstantPool.ReadInt32(17172); i < values.Count; i += ConstantPool.ReadInt32(17176))
                {
                    // Unselectable values are skipped, so entry positions in the box can differ
                    // from source indices. Text is looked up by source index, and whatever
                    // TryGetText leaves in text is added whether or not it succeeded.
                    if (comboSource.IsSelectable(values[i]))
                    {
                        var text = string.Empty;
                        var found = comboSource.TryGetText(i, ref text);
                        int itemIndex = comboBox.Items.Add(text);
                    }
                }
            }
            else
                comboBox.IsEnabled = ConstantPool.ReadInt32(17180) != 0;

        }

        public void Refresh()
        {

        }

        /// <summary>
        /// Exposes the pair view that FitColumnWidth fills and measures.
        /// </summary>
        public ItemDetailsView FunctionBlockElement
        {
            get
            {
                return PairView;
            }
        }
        #endregion
    }
}
