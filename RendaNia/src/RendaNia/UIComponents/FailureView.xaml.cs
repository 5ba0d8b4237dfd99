/*
 * Dialog listing failure rows in a ListView bound to FailureRowsData. The parameterized
 * constructor sets the title, description, column headers and OK button text; clicking a known
 * column header sorts the list through ListViewSorter, and OK sets DialogResult to true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RendaNia.UIComponents
{
    /// <summary>
    /// Interaction logic for FailureView.xaml
    /// </summary>
    public partial class FailureView : System.Windows.Window
    {
        /// <summary>
        /// Bound once in Init; assigning a new collection later does not rebind listView, so rows
        /// should be added to the existing instance.
        /// </summary>
        public FailureRows FailureRowsData { get; set; }

        public FailureView()
        {
            InitializeComponent();

            FailureRowsData = new FailureRows();
            Init();
        }

        public FailureView(string title, string description, string idColumnHeaderText, string nameColumnHeaderText, string descriptionHeaderText, string okButtonContent)
        {
            InitializeComponent();

            Title = title;

            // A null or empty description collapses the text block so it takes no space.
            if (!string.IsNullOrEmpty(description))
            {
                DescriptionTextBlock.Text = description;
            }
            else
            {
                DescriptionTextBlock.Visibility = Visibility.Collapsed;
            }

            IDColumn.Header = idColumnHeaderText;
            NameColumn.Header = nameColumnHeaderText;
            DescriptionColumn.Header = descriptionHeaderText;
            OKButton.Content = okButtonContent;

            FailureRowsData = new FailureRows();
            Init();
        }

        private void Init()
        {
            listView.ItemsSource = FailureRowsData;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog, which then returns true.
            DialogResult = true;
        }

        private void listView_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GridViewColumnHeader column = (e.OriginalSource as GridViewColumnHeader);
                if (column == null)
                    return;

                string header = null;
                // These strings are passed to ListViewSorter as sort keys; the description column
                // sorts by "Result". Clicks on other headers are ignored, and sorting failures are
                // swallowed.
                if (column.Column == NameColumn) { header = "Name"; }
                else if (column.Column == IDColumn) { header = "ID"; }
                else if (column.Column == DescriptionColumn) { header = "Result"; }

                if (header != null)
                {
                    ListViewSorter.SortListView(listView, header);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
