/*
 * Window that shows a CustomFlowDocument in its viewer; the button opens a landscape print preview
 * of that document through FlowDocumentPrinter.
 */
using System.Windows;

using PrintUtils.FlowPrintingTools;


namespace PrintUtils
{
	/// <summary>
	/// Interaction logic for FlowDocumentViewer.xaml
	/// </summary>
	public partial class FlowDocumentViewer : Window
	{
		///<summary>
		/// constructor
		///</summary>
        public FlowDocumentViewer()
		{
			InitializeComponent();
		}

        public CustomFlowDocument Document
        {
            set { TheViewer.Document = value; }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A click does nothing unless the viewer holds a CustomFlowDocument, for example
            // before Document has been set.
            if (TheViewer.Document is CustomFlowDocument)
            {
                FlowDocumentPrinter.OpenPrintPreview((CustomFlowDocument)TheViewer.Document, "title", "description", System.Printing.PageOrientation.Landscape);
            }
        }
	}
}
