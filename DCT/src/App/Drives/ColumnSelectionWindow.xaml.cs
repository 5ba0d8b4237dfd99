/*
 * Builds a dialog that lets the user choose which buttons of a given toolbar are shown. At
 * construction, each toolbar Button whose ToolTip is an XmlNode becomes a ColumnItem that starts
 * out with its current visibility. A combo selection calls ChangeDataSource, which copies the
 * chosen source collection into TextForIconsSource, the collection bound to ColumnsList. Only
 * references are copied, so edits to Selected land on the same ColumnItem objects held in the
 * source collections. OK then writes each Selected flag back to its button as Visible or
 * Collapsed.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

namespace App.Drives {
    /// <summary>
    /// Interaction logic for ColumnSelectionWindow.xaml
    /// </summary>
    public partial class ColumnSelectionWindow : Window {

        private LocalizationManager Localizer;

        /// <summary>
        /// IconsSource and TextOnlySource hold the items, while TextForIconsSource only mirrors
        /// whichever of them the combo selects.
        /// </summary>
        private ObservableCollection<ColumnItem> IconsSource;
        private ObservableCollection<ColumnItem> TextOnlySource;
        private ObservableCollection<ColumnItem> TextForIconsSource;
        private ToolBar toolBar;
        /// <summary>
        /// These localized combo entries double as the keys ChangeDataSource uses to tell the
        /// sources apart, and they stay empty until LoadLocalization runs.
        /// </summary>
        private string iconsAndTextSource = string.Empty;
        private string textForIconsSource = string.Empty;

        public ColumnSelectionWindow(ToolBar toolBar) {
            InitializeComponent();
            this.toolBar = toolBar;

            // Localizer has to be set before LoadLocalization, which reads from it.
            Localizer = AppHost.Localizer;
            string AppPath = AppDomain.CurrentDomain.BaseDirectory;
            Icon = (ImageSource)ImageLoader.LoadImage(System.IO.Path.Combine(AppPath, "RENBERA.Client.Base.ExtraIcons.ico"));
            // Must run before the combo is filled, because the combo entry text is
            // iconsAndTextSource.
            LoadLocalization();

            // create the data sources
            this.IconsSource = new ObservableCollection<ColumnItem>();  // viewable when icons and text
            this.TextOnlySource = new ObservableCollection<ColumnItem>();  // hidden when using icons and text
            // Runs only after toolBar is assigned and IconsSource exists, because it reads
            // toolBar.Items and adds to IconsSource.
            InitializeDataSources();


            // create the binding source
            this.TextForIconsSource = new ObservableCollection<ColumnItem>();
            // Bound once, so later updates reach the list through the collection's change
            // notifications rather than through rebinding.
            this.ColumnsList.ItemsSource = this.TextForIconsSource;

            this.Loaded += CustomizeWindow_Loaded;

            // add all possible source options
            ToolbarCombo.Items.Add(iconsAndTextSource);
            // The list stays empty until a selection change calls ChangeDataSource, and the first
            // entry maps to IconsSource.
            ToolbarCombo.SelectedIndex = 0;

        }

        private void CustomizeWindow_Loaded(object sender, RoutedEventArgs e) {
            // Requests help for this window once it has loaded; the topic id is read from the
            // constant pool.
            AppHost.MessageBus.RequestHelp((HelpLauncher.HelpTopicId)ConstantPool.ReadInt32(15732), this);
        }

        private void LoadLocalization() {
            iconsAndTextSource = Localizer.LookupText("CustomizePane.Source.Both");
            textForIconsSource = Localizer.LookupText("CustomizePane.Source.TextOnly");
            ComboLabel.Text = Localizer.LookupText("CustomizePane.ToolbarElements");
            DescriptionLabel.Text = Localizer.LookupText("CustomizePane.TextForIcons");
            ((GridViewColumn)((GridView)ColumnsList.View).Columns[1]).Header = Localizer.LookupText("CustomizePane.Selected");
            OkButton.Content = Localizer.LookupText("CustomizePane.OK");
            CancelButton.Content = Localizer.LookupText(StringPool.ReadString(14948));
            this.Title = Localizer.LookupText("CustomizePane.Title");
        }



        /// <summary>
        /// Fills the icons data source with the buttons of the ToolBar.
        /// </summary>
        private void InitializeDataSources() {

            foreach (object obj in toolBar.Items) {
                if (obj is Button) {
                    Button button = obj as Button;
                    // Visibility becomes the initial Selected state, so both Hidden and Collapsed
                    // buttons start out unselected.
                    bool visible = button.Visibility == Visibility.Visible;

                    // get the localized name of the item
                    string itemName;
                    // Items that are not Buttons, and Buttons whose ToolTip is not an XmlNode, are
                    // skipped, so this dialog cannot change them.
                    if (button.ToolTip is XmlNode) {
                        XmlNode xmlNode = (XmlNode)button.ToolTip;
                        itemName = xmlNode.InnerText;

                        this.IconsSource.Add(new ColumnItem(visible, itemName, button));
                    }
                }
            }
        }

        /// <summary>
        /// Performs the appropriate action when the data source is changed in the ToolbarCombo.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToolbarCombo_SelectedIndexChanged(object sender, SelectionChangedEventArgs e) {

            // SelectedItem is the localized string added to the combo, so its ToString text is
            // what ChangeDataSource compares against.
            try {
                // refresh the data source
                ChangeDataSource(ToolbarCombo.SelectedItem.ToString());
            }
            catch (Exception ex) {
                throw new Exception(ex.Message);
            }

        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e) {
            // Both sources are applied whichever one is currently shown, because they hold
            // separate items.
            UpdateVisibilities(this.IconsSource);
            UpdateVisibilities(this.TextOnlySource);

            this.DialogResult = true;
            this.Close();
        }

        private void SelectAllTableColumns(object sender, EventArgs e) {
            foreach (ColumnItem source in this.TextForIconsSource) {
                source.Selected = true;
            }

            // ColumnItem raises no property-change notifications, so without this refresh the rows
            // would not redraw with the new Selected values.
            this.ColumnsList.Items.Refresh();
        }

        private void DeselectAllTableColumns(object sender, EventArgs e) {
            foreach (ColumnItem source in this.TextForIconsSource) {
                source.Selected = false;
            }

            this.ColumnsList.Items.Refresh();
        }

        private void ChangeDataSource(string selectedDataSource) {
            try {
                // remove the previous contents from the binding source
                this.TextForIconsSource.Clear();

                ObservableCollection<ColumnItem> dataSource = null;

                // get the data source to use
                if (selectedDataSource.Equals(iconsAndTextSource))
                    dataSource = this.IconsSource;
                else if (selectedDataSource.Equals(textForIconsSource))
                    dataSource = this.TextOnlySource;
                else
                    throw new Exception("Invalid data source selected in the customize form's toolbar combo box.");

                // refresh the new contents to the form
                foreach (ColumnItem entry in dataSource) {
                    // The same instances are added, so a change made in the list also changes the
                    // source collection.
                    this.TextForIconsSource.Add(entry);
                }
            }
            catch (Exception ex) {
                throw new Exception(StringPool.ReadString(59529) + ex.Message);
            }

        }

        private void UpdateVisibilities(ObservableCollection<ColumnItem> dataSource)
           {
               try
               {
                   foreach (ColumnItem source in dataSource)
                   {
                       // Unselected maps to Collapsed rather than Hidden, so the button also gives
                       // up its space in the toolbar.
                       if (source.Selected)
                       {
                           source.Element.Visibility = Visibility.Visible;
                       }
                       else
                       {
                           source.Element.Visibility = Visibility.Collapsed;
                       }
                   }
               }
               catch (Exception ex)
               {
                   throw new Exception("Failed to apply visiblity changes." + ex.Message);
               }
           }


        /// <summary>
        /// Pairs a display name and a Selected flag with the element whose Visibility that flag
        /// controls. Element can only be set inside this class, in practice by the constructor.
        /// </summary>
        public class ColumnItem {
            private bool selected;
            private string name;
            private FrameworkElement element;

            public ColumnItem(bool selected, string name, FrameworkElement element) {
                this.Selected = selected;
                this.Name = name;
                this.Element = element;
            }

            public bool Selected {
                get { return selected; }
                set { this.selected = value; }
            }

            public string Name {
                get { return name; }
                set { name = value; }
            }

            public FrameworkElement Element {
                get { return element; }
                private set { element = value; }
            }
        }

    } // class ColumnSelectionWindow

} //namespace App.Drives
