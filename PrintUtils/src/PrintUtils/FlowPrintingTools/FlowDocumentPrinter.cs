/*
 * Serializes a CustomFlowDocument to XPS through CustomPaginator, either to a given path or to a
 * temporary file. The temporary file is shown in a modal preview window for the default print
 * queue and deleted once that window closes.
 */
using System.IO;
using System.Windows;
using System.IO.Packaging;
using System.Windows.Xps;
using System.Windows.Xps.Serialization;
using System.Windows.Xps.Packaging;
using System.Printing;

namespace PrintUtils.FlowPrintingTools
{
    public static class FlowDocumentPrinter
    {
        public static void OpenPrintPreview(CustomFlowDocument document, string title, string description, PageOrientation? orientation)
        {
            var tempLoc = CreateXPSDocument(document);

            var pq = LocalPrintServer.GetDefaultPrintQueue();

            // A null orientation is passed straight to the ticket, which leaves the orientation
            // unspecified.
            pq.UserPrintTicket.PageOrientation = orientation;

            Window w = new XPSPreview(pq, title, tempLoc, description);
            w.ShowInTaskbar = true;
            w.Topmost = false;
            w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            w.ShowDialog();
            File.Delete(tempLoc);
        }

        public static string CreateXPSDocument(CustomFlowDocument document)
        {
            // GetTempFileName creates an empty file, and SaveAsXps then overwrites it using
            // FileMode.Create.
            string tempFile = Path.GetTempFileName();
            SaveAsXps(tempFile, document);
            return tempFile;
        }

        public static void SaveAsXps(string path, CustomFlowDocument document)
        {
            using (Package package = Package.Open(path, FileMode.Create))
            {
                using (XpsDocument xpsDoc = new XpsDocument(package, CompressionOption.Maximum))
                {
                    XpsSerializationManager rsm = new XpsSerializationManager(new XpsPackagingPolicy(xpsDoc), false);
                    // SaveAsXaml pulls every page through the paginator. The package is written
                    // out when the using blocks dispose it.
                    rsm.SaveAsXaml(new CustomPaginator(document, document.Definition));
                }
            }
        }
    }
}
