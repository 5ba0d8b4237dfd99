#pragma warning disable 1591

namespace App.Drives {
    public class GroupDetailsView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {

        private GalbeVan.Item statusItem;

        private GalbeVan.Item valueItem;

        private GalbeVan.Item thirdItem;

        private GalbeVan.Item detailItem;

        private GalbeVan.ItemGroup itemGroup;

        internal System.Windows.Controls.Border IndexBorder;

        internal System.Windows.Controls.Grid RootGrid;

        internal System.Windows.Controls.Label TitleLabel;

        internal System.Windows.Controls.ComboBox StatusComboBox;

        internal System.Windows.Controls.Label StatusLabel;

        internal System.Windows.Controls.Label IdLabel;

        internal System.Windows.Controls.Label TypeLabel;

        internal System.Windows.Controls.ComboBox TypeComboBox;

        internal System.Windows.Controls.Label ValueLabel;

        internal System.Windows.Controls.ComboBox ValueComboBox;

        private bool contentLoaded;

        public GroupDetailsView() {
            this.InitializeComponent();
        }

        public void ShowGroup(GalbeVan.ItemGroup group) {
            itemGroup = group;
            System.Collections.Generic.IList<GalbeVan.Element> primaryItems = group.Children.FindAll(element => (element is GalbeVan.Item) ? (((GalbeVan.Item)(object)element).Type == 1500) : false);
            System.Collections.Generic.IList<GalbeVan.Element> secondaryItems = group.Children.FindAll(element => (element is GalbeVan.Item) ? (((GalbeVan.Item)(object)element).Type == 1600) : false);
            if (primaryItems.Count != 3) {
                throw new System.Exception(StringPool.ReadString(39191));
            }
            statusItem = ((GalbeVan.Item)(primaryItems[0]));
            valueItem = ((GalbeVan.Item)(primaryItems[1]));
            thirdItem = ((GalbeVan.Item)(primaryItems[2]));
            if (secondaryItems.Count != 1) {
                throw new System.Exception(StringPool.ReadString(39284));
            }
            detailItem = ((GalbeVan.Item)(secondaryItems[0]));
            this.IdLabel.Content = this.valueItem.ItemFormattedValue;
            GroupLayoutView.PopulateComboBox(ref this.StatusComboBox, ref this.statusItem);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                case 1:
                    this.IndexBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 2:
                    this.RootGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 3:
                    this.TitleLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 4:
                    this.StatusComboBox = ((System.Windows.Controls.ComboBox)(target));
                    return;
                case 5:
                    this.StatusLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 6:
                    this.IdLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 7:
                    this.TypeLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 8:
                    this.TypeComboBox = ((System.Windows.Controls.ComboBox)(target));
                    return;
                case 9:
                    this.ValueLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 10:
                    this.ValueComboBox = ((System.Windows.Controls.ComboBox)(target));
                    return;
            }
            this.contentLoaded = true;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(StringPool.ReadString(66952), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
    }
}
