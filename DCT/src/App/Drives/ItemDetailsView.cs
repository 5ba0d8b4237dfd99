#pragma warning disable 1591

namespace App.Drives {
    public class ItemDetailsView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {

        private GalbeVan.Item parentItem;

        private GalbeVan.Item item;

        internal System.Windows.Controls.Label IndexLabel;

        internal System.Windows.Controls.Border IndexBorder;

        internal System.Windows.Controls.ComboBox ParentComboBox;

        internal System.Windows.Controls.Label ParentLabel;

        internal System.Windows.Controls.Border ParentBorder;

        internal System.Windows.Controls.Grid RootGrid;

        internal System.Windows.Controls.Label NameLabel;

        internal System.Windows.Controls.Label TitleLabel;

        internal System.Windows.Controls.ComboBox StatusComboBox;

        internal System.Windows.Controls.Label StatusLabel;

        internal System.Windows.Controls.Label IdLabel;

        internal System.Windows.Controls.Label TypeLabel;

        internal System.Windows.Controls.ComboBox TypeComboBox;

        internal System.Windows.Shapes.Polyline LineOne;

        internal System.Windows.Shapes.Polyline LineTwo;

        internal System.Windows.Shapes.Polyline LineThree;

        internal System.Windows.Shapes.Polyline LineFour;

        private bool contentLoaded;

        public ItemDetailsView() {
            this.InitializeComponent();
        }

        public void ShowItem(int index, GalbeVan.Item parent, GalbeVan.Item shownItem) {
            this.parentItem = parent;
            this.item = shownItem;
            IndexLabel.Content = StringPool.ReadString(66823) + index;
            NameLabel.Content = this.item.ItemName;
            IdLabel.Content = this.item.ItemID;
            GroupLayoutView.PopulateComboBox(ref this.ParentComboBox, ref this.parentItem);
            StatusComboBox.Items.Clear();
            int ce = StatusComboBox.Items.Add(StringPool.ReadString(2762));
            int ch = StatusComboBox.Items.Add(StringPool.ReadString(66854));
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                case 1:
                    this.IndexLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 2:
                    this.IndexBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 3:
                    this.ParentComboBox = ((System.Windows.Controls.ComboBox)(target));
                    return;
                case 4:
                    this.ParentLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 5:
                    this.ParentBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 6:
                    this.RootGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 7:
                    this.NameLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 8:
                    this.TitleLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 9:
                    this.StatusComboBox = ((System.Windows.Controls.ComboBox)(target));
                    return;
                case 10:
                    this.StatusLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 11:
                    this.IdLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 12:
                    this.TypeLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 13:
                    this.TypeComboBox = ((System.Windows.Controls.ComboBox)(target));
                    return;
                case 14:
                    this.LineOne = ((System.Windows.Shapes.Polyline)(target));
                    return;
                case 15:
                    this.LineTwo = ((System.Windows.Shapes.Polyline)(target));
                    return;
                case 16:
                    this.LineThree = ((System.Windows.Shapes.Polyline)(target));
                    return;
                case 17:
                    this.LineFour = ((System.Windows.Shapes.Polyline)(target));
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
            System.Uri resourceLocator = new System.Uri(StringPool.ReadString(66871), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
    }
}
