/*
 * Turns report documents into WPF flow content and XPS files for preview and printing.
 * ShowPrintPreview and SaveToTempFile both pass through SaveAsXps, which serializes a ReportVisual
 * built from the document into an XPS package at a given path. The document classes fill Blocks:
 * ImageDocument puts its images in one paragraph, while TableDocument and ColumnLayoutDocument
 * swap the page's width and height and add a table built from a DataTable. PaginatedTableDocument
 * waits until CreatePrintTicket to fetch its data, and PrintRequest carries four strings to the
 * base constructors.
 */
using System.IO;
using System.IO.Packaging;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;

namespace Printing {
    public static class PrintHelper    {

        /// <summary>
        /// Writes the document to a temporary XPS file, then sets the orientation on the default
        /// print queue's user ticket and shows a modal preview. A null orientation is assigned to
        /// the ticket as it is.
        /// </summary>
        public static void ShowPrintPreview(DataTableDocument document, string title, string description, PageOrientation? orientation)        {
            // Path.GetTempFileName creates an empty file and returns its path, and SaveAsXps then
            // overwrites that file through FileMode.Create.
            var tempFile = Path.GetTempFileName();
            SaveAsXps(tempFile, document);

            var printQueue = LocalPrintServer.GetDefaultPrintQueue();
            printQueue.UserPrintTicket.PageOrientation = orientation;

            // The window gets the file path, not a loaded document, so the file has to exist for
            // as long as the window is open.
            Window previewWindow = new PrintPreviewWindow(printQueue, title, tempFile, description);

            previewWindow.ShowInTaskbar = false;
            previewWindow.Topmost = false;

            previewWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;


            // ShowDialog blocks until the window closes, so the delete below runs only after the
            // preview has finished with the file.
            var dialogResult = previewWindow.ShowDialog();

            File.Delete(tempFile);

        }


        /// <summary>
        /// Nothing here deletes the returned file, so the caller owns it and must remove it.
        /// </summary>
        public static string SaveToTempFile(DataTableDocument document)        {
            var tempFile = Path.GetTempFileName();
            SaveAsXps(tempFile, document);
            return tempFile;
        }

        /// <summary>
        /// Works for any path, despite the parameter name. FileMode.Create truncates an existing
        /// file, and the two using blocks dispose the XpsDocument before the Package, which
        /// completes the write.
        /// </summary>
        public static void SaveAsXps(string tempFile, DataTableDocument document)        {
            using (var package = Package.Open(tempFile, FileMode.Create))
            using (var xpsDocument = new XpsDocument(package, CompressionOption.Maximum))
            {
                // The second argument turns batch mode off, so the single SaveAsXaml call below
                // serializes the whole visual at once.
                var serializationManager = new XpsSerializationManager(new XpsPackagingPolicy(xpsDocument), false);
                serializationManager.SaveAsXaml(new ReportVisual(document, document.Theme));
            }
        }
    }




    /// <summary>
    /// Lays out a list of images inline, one after another, in a single paragraph.
    /// </summary>
    public class ImageDocument : PageHeaderBase    {
        public ImageDocument() : base()
        {
        }

        /// <summary>
        /// Assigning Images runs its setter, which adds the paragraph. The parameterless
        /// constructor adds no content.
        /// </summary>
        public ImageDocument(PrintRequest request, System.Collections.Generic.List<Image> images) : base(request)        {
            Images = images;
        }

        /// <summary>
        /// Write-only. Each assignment appends a new paragraph rather than replacing one, an empty
        /// list adds an empty paragraph, and a null list throws in the foreach.
        /// </summary>
        System.Collections.Generic.List<Image> Images        {
            set
            {
                var paragraph = new Paragraph();
                foreach (var image in value)
                {
                    paragraph.Inlines.Add(image);
                }
                Blocks.Add(paragraph);
            }
        }
    }



    /// <summary>
    /// Keeps its own reference to the provider so that the table is read from it when a print
    /// ticket is requested, not when the document is constructed.
    /// </summary>
    public class PaginatedTableDocument : PrintablePage    {
        private System.Data.DataTable dataTable;
        private readonly ITableProvider tableProvider;

        public PaginatedTableDocument(PrintRequest request, ITableProvider provider, bool applyColumnWidths, Size pageSize) : base(request, provider, applyColumnWidths, pageSize)        {
            tableProvider = provider;
        }

        /// <summary>
        /// Builds the table and adds it to Blocks when the print ticket is requested; the base call
        /// first clears the blocks of an earlier call.
        /// </summary>
        public override System.Printing.PrintTicket CreatePrintTicket()        {
            var printTicket = base.CreatePrintTicket();
            // Data is fetched again on every call, and the field holds only the latest table.
            dataTable = tableProvider.GetDataTable();
            var table = CreateTable(dataTable);
            // The loop's start and step come from ResourceReader. The same index is used on both
            // dataTable and table, so table must have at least as many columns as dataTable.
            for (var index = ResourceReader.ReadInt(1380); index < dataTable.Columns.Count; index += ResourceReader.ReadInt(1456))
            {
                // Each branch casts an int from ResourceReader to an ItemTable.ColumnHeader and
                // compares its name with the column name. The first match sets the width, and
                // columns with no match keep the width CreateTable gave them.
                if (dataTable.Columns[index].ColumnName == ((ItemTable.ColumnHeader)ResourceReader.ReadInt(1384)).ToString())
                {
                    // GridLength(double) gives a fixed width in device-independent units.
                    table.Columns[index].Width = new GridLength(ResourceReader.ReadDouble(1388));
                }
                else if (dataTable.Columns[index].ColumnName == ((ItemTable.ColumnHeader)ResourceReader.ReadInt(1396)).ToString())
                {
                    table.Columns[index].Width = new GridLength(ResourceReader.ReadDouble(1400));
                }
                else if (dataTable.Columns[index].ColumnName == ((ItemTable.ColumnHeader)ResourceReader.ReadInt(1408)).ToString())
                {
                    table.Columns[index].Width = new GridLength(ResourceReader.ReadDouble(1412));
                }
                else if (dataTable.Columns[index].ColumnName == ((ItemTable.ColumnHeader)ResourceReader.ReadInt(1420)).ToString())
                {
                    table.Columns[index].Width = new GridLength(ResourceReader.ReadDouble(1424));
                }
                else if (dataTable.Columns[index].ColumnName == ((ItemTable.ColumnHeader)ResourceReader.ReadInt(1432)).ToString())
                {
                    table.Columns[index].Width = new GridLength(ResourceReader.ReadDouble(1436));
                }
                else if (dataTable.Columns[index].ColumnName == ((ItemTable.ColumnHeader)ResourceReader.ReadInt(1444)).ToString())
                {
                    table.Columns[index].Width = new GridLength(ResourceReader.ReadDouble(1448));
                }
            }
            // The table is added only after its widths are set.
            Blocks.Add(table);
            return printTicket;
        }
    }



    /// <summary>
    /// Builds a single table from a DataTable and adds it to the document without changing column
    /// widths.
    /// </summary>
    public class TableDocument : PageHeaderBase    {
        private bool applyColumnWidths;

        public TableDocument() : base()
        {
        }

        public TableDocument(PrintRequest request, System.Data.DataTable dataTable, bool columnWidths) : base(request)        {
            applyColumnWidths = columnWidths;
            // Swaps width and height, so 816 by 1056 becomes 1056 by 816. This happens before Data
            // is assigned.
            Theme.PageSize = new Size(Theme.PageSize.Height, Theme.PageSize.Width);
            // Writes to ReportStyle.DefaultStyle, not to any field of this document.
            ReportStyle.DefaultStyle.Orientation = ResourceReader.ReadDouble(1460);
            Data = dataTable;
        }

        /// <summary>
        /// Write-only. Each assignment appends another table.
        /// </summary>
        System.Data.DataTable Data        {
            set
            {
                var table = CreateTable(value);
                Blocks.Add(table);
            }
        }
    }

    /// <summary>
    /// Holds four strings with no validation. The parameterless constructor leaves all four null.
    /// </summary>
    public class PrintRequest    {
        string comment;
        string driveName;
        string filePath;
        string viewName;

        public PrintRequest()
        {
        }

        public PrintRequest(string commentText, string drive, string path, string view)        {
            Comment = commentText;
            DriveName = drive;
            FilePath = path;
            ViewName = view;
        }

        public string Comment {
            get
            {
                return comment;
            }
            set
            {
                comment = value;
            }
        }

        public string DriveName {
            get
            {
                return driveName;
            }
            set
            {
                driveName = value;
            }
        }

        public string FilePath {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
            }
        }

        public string ViewName {
            get
            {
                return viewName;
            }
            set
            {
                viewName = value;
            }
        }
    }




    /// <summary>
    /// Works like TableDocument but can fix the widths of seven columns, at indexes and values read
    /// from ResourceReader.
    /// </summary>
    public class ColumnLayoutDocument : PageHeaderBase    {
        private bool applyColumnWidths;

        public ColumnLayoutDocument() : base()
        {
        }

        public ColumnLayoutDocument(PrintRequest request, System.Data.DataTable dataTable, bool columnWidths) : base(request)        {
            applyColumnWidths = columnWidths;
            // Swaps width and height the same way as TableDocument, before Data is assigned.
            Theme.PageSize = new Size(Theme.PageSize.Height, Theme.PageSize.Width);
            ReportStyle.DefaultStyle.Orientation = ResourceReader.ReadDouble(1556);
            Data = dataTable;
        }

        System.Data.DataTable Data        {
            set
            {
                var table = CreateTable(value);
                // Widths are set only when the flag is true and the column count is greater than a
                // threshold from ResourceReader. That threshold must exceed every index used
                // below, or indexing table.Columns throws.
                if (applyColumnWidths)
                {
                    if (table.Columns.Count > ResourceReader.ReadInt(1468))
                    {
                        table.Columns[ResourceReader.ReadInt(1472)].Width = new GridLength(ResourceReader.ReadDouble(1476));
                        table.Columns[ResourceReader.ReadInt(1484)].Width = new GridLength(ResourceReader.ReadDouble(1488));
                        table.Columns[ResourceReader.ReadInt(1496)].Width = new GridLength(ResourceReader.ReadDouble(1500));
                        table.Columns[ResourceReader.ReadInt(1508)].Width = new GridLength(ResourceReader.ReadDouble(1512));
                        table.Columns[ResourceReader.ReadInt(1520)].Width = new GridLength(ResourceReader.ReadDouble(1524));
                        table.Columns[ResourceReader.ReadInt(1532)].Width = new GridLength(ResourceReader.ReadDouble(1536));
                        table.Columns[ResourceReader.ReadInt(1544)].Width = new GridLength(ResourceReader.ReadDouble(1548));
                    }
                }
                // The table is added whether or not widths were applied.
                Blocks.Add(table);
            }
        }
    }
}
