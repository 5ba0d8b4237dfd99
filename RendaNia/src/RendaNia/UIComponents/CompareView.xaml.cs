using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace RendaNia.UIComponents
{
    /// <summary>
    /// Lists the rows of a comparison (name, the two values and whether they differ) and asks
    /// whether to continue; ShowDialog gives true for yes and false for no.
    /// </summary>
    public partial class CompareView : System.Windows.Window
    {
        public ObservableCollection<CompareRow> CompareRowsData { get; private set; }

        public CompareView(string title, string description, string description2, string nameColumnHeaderText,
            string valueColumnHeaderText, string fromColumnHeaderText, string toColumnHeaderText, string comparisonColumnHeaderText,
            string questionText, string yesButtonContent, string noButtonContent)
        {
            InitializeComponent();

            Title = title;
            SetText(DescriptionTextBlock, description);
            SetText(Description2TextBlock, description2);
            SetText(QuestionTextBlock, questionText);

            NameColumn.Header = nameColumnHeaderText;
            // Both value columns come under the value header, which is shown as their tooltip.
            OldValueColumn.Header = new System.Windows.Controls.TextBlock() { Text = fromColumnHeaderText, ToolTip = valueColumnHeaderText };
            NewValueColumn.Header = new System.Windows.Controls.TextBlock() { Text = toColumnHeaderText, ToolTip = valueColumnHeaderText };
            ComparisonColumn.Header = comparisonColumnHeaderText;
            YesButton.Content = yesButtonContent;
            NoButton.Content = noButtonContent;

            CompareRowsData = new ObservableCollection<CompareRow>();
            listView.ItemsSource = CompareRowsData;
        }

        private static void SetText(System.Windows.Controls.TextBlock textBlock, string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                textBlock.Text = text;
            }
            else
            {
                textBlock.Visibility = Visibility.Collapsed;
            }
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
