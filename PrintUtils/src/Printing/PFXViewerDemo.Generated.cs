using global::System.Windows.Controls;
using global::System.Windows.Controls.Primitives;
using global::System.Windows.Media;
using global::System.Windows;
using global::System.Windows.Annotations;
using global::System.Windows.Data;
using global::System.Windows.Documents;
using global::System.Windows.Ink;
using global::System.Windows.Input;
using global::System.Windows.Media.Animation;
using global::System.Windows.Media.Effects;
using global::System.Windows.Media.TextFormatting;
using global::System.Windows.Media.Imaging;
using global::System.Windows.Shapes;
using global::System.Windows.Threading;
using global::System.Windows.Navigation;
using global::System.Windows.Markup;
using global::Microsoft.Win32;
using global::System.Collections;
using global::System.Printing;
using global::System.Data;
using global::System;
using global::System.Runtime.Versioning;

namespace Printing {

    /// <summary>
    ///     Code behind for the print preview window. Shows a document
    ///     and prints it on request.
    /// </summary>
    public partial class PrintPreviewWindow2 : Window {
        /// <summary>
        /// InitializeComponent creates DocumentViewer. The Document setter depends on it, so the
        /// setter must only be used after construction.
        /// </summary>
        public PrintPreviewWindow2() {
            this.InitializeComponent();
        }

        //
        // Set the data to be rendered
        //

        public DataTableDocument Document {
            // Write-only property. Button_Click reads the document back from the viewer rather
            // than from a field.
            set {
                this.DocumentViewer.Document = value;
            }
        }

        /// <summary>
        ///     Prints the shown document when it is a data table document.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            // print the document
            if (this.DocumentViewer.Document is DataTableDocument) {
                // Only a DataTableDocument is printed. Any other document type makes the click do
                // nothing. The orientation comes from a stored integer, not from the user.
                PrintHelper.PrintDocument(
                    (DataTableDocument)this.DocumentViewer.Document,
                    StringPool.GetString(2232),
                    StringPool.GetString(2243), new PageOrientation?((PageOrientation)ResourceReader.ReadInt(1156)));
            }

            return;
        }
    }
} // namespace
