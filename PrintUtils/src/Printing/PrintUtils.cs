/*
 * Collects a canvas page by page into a fixed-size WPF FixedDocument and writes it to a temporary
 * XPS file, alongside small data holders and provider interfaces. FixedDocumentBuilder's
 * constructor reads the queue's page orientation to fix the page size, picks a unique temp file
 * path and creates one empty document. Each AddPage call wraps a canvas in a FixedPage inside a
 * PageContent and appends it, so pages keep call order. SaveDocument must come after all pages are
 * added; it writes the whole document to the temp path and registers that file with TempFiles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;
using System.Printing;
using System.Collections;

namespace Printing
{
    /// <summary>
    /// Pairs a header text with its definition text; the setters store any value, null included,
    /// without checks.
    /// </summary>
    class HeaderDefinition
    {
        private string header, definition;

        public HeaderDefinition(string header, string definition)
        {
            this.Header = header;
            this.Definition = definition;
        }

        public string Header
        {
            get { return header; }
            set { header = value; }
        }

        public string Definition
        {
            get { return definition; }
            set { definition = value; }
        }
    }

    public interface IThumbnailProvider
    {
        System.Windows.Controls.Image CreateThumbnail(Size size);
        void Refresh();
    }
    /// <summary>
    /// Extends a thumbnail provider with two lists: general items and ColumnHeader2 entries for
    /// printing.
    /// </summary>
    public interface IDocumentSource : IThumbnailProvider
    {
        System.Collections.Generic.IList<object> GetItems();
        System.Collections.Generic.IList<ColumnHeader2> GetPrintableItems();
    }
    public interface ITableProvider : IThumbnailProvider
    {
        System.Data.DataTable GetDataTable();
    }
    /// <summary>
    /// Bundles an XPS file path, its print ticket and a description; the constructor assigns
    /// through the properties, storing the values as given.
    /// </summary>
    public class PrintJobInfo
    {
        private string xpsFilename, description;
        private PrintTicket printTicket;
        public PrintJobInfo(string xpsFilename, PrintTicket printTicket, string description)
        {
            this.XpsFilename = xpsFilename;
            this.Printticket = printTicket;
            this.Description = description;

        }
        public string XpsFilename
        {
            get { return xpsFilename; }
            set { xpsFilename = value; }
        }
        public PrintTicket Printticket
        {
            get { return printTicket; }
            set { printTicket = value; }
        }
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
    }

    /// <summary>
    /// Builds a fixed document sized for the given print queue and saves it to an xps file
    /// </summary>
    public class FixedDocumentBuilder
    {
        /// <summary>
        /// Created once in the constructor; every added page goes into this same document, and the
        /// page size stays fixed for the builder's lifetime.
        /// </summary>
        private FixedDocument document;
        private double pageWidth, pageHeight;
        private string xpsFilePath = String.Empty;
        public FixedDocumentBuilder(PrintQueue queue)
        {
            // Landscape and portrait use the same two values with width and height swapped. Any
            // other orientation, including an unset one, throws, so a builder can't exist without
            // a known page size.
            switch (queue.UserPrintTicket.PageOrientation)
            {
                case PageOrientation.Landscape:
                    pageWidth = 1122.51771653543;
                    pageHeight = 793.70078740157;
                    break;
                case PageOrientation.Portrait:
                    pageWidth = 793.70078740157;
                    pageHeight = 1122.51771653543;
                    break;
                default:
                    throw new Exception(queue.UserPrintTicket.PageOrientation.ToString() + "PageOrientation does not exist!");
            }
            // GetTempPath ends in a separator, so plain concatenation yields a full path. The GUID
            // keeps builders from sharing a file. The path is known at once, but the file exists
            // only after SaveDocument.
            this.xpsFilePath = Path.GetTempPath() + "Xps" + Guid.NewGuid().ToString() + ".xps";
            document = CreateDocument();
        }
        /// <summary>
        /// Writes the document to the xps file
        /// </summary>
        /// <param name="fixedDocument"></param>
        private void WriteDocument(FixedDocument fixedDocument)
        {
            try
            {
                // The package must be closed before the file is complete; the file is registered
                // with TempFiles only after a successful write, and any failure is rethrown as a
                // plain Exception with the original message.
                XpsDocument xpsd = new XpsDocument(xpsFilePath, FileAccess.Write);
                XpsDocumentWriter xw = XpsDocument.CreateXpsDocumentWriter(xpsd);
                xw.Write(fixedDocument);
                xpsd.Close();
                TempFiles.Register(xpsFilePath);
            }
            catch (Exception ex)
            {
                throw new Exception("Error while traying to save the xps document: " + ex.Message);
            }
        }
        private FixedDocument CreateDocument()
        {
            try
            {
                FixedDocument fixedDocument = new FixedDocument();
                // Matches the paginator's page size to the size given to each FixedPage.
                fixedDocument.DocumentPaginator.PageSize = new Size(pageWidth, pageHeight);
                return fixedDocument;
            }
            catch (Exception ex)
            {
                throw new Exception("Error while creating document object: " + ex.Message);
            }
        }
        private PageContent CreatePageContent(PrintQueue queue, Canvas canvas)
        {
            PageContent pageContent = new PageContent();
            FixedPage fixedPage = CreateFixedPage(canvas);

            ((IAddChild)(pageContent)).AddChild(fixedPage);
            return pageContent;
        }
        private FixedPage CreateFixedPage(Canvas canvas)
        {
            FixedPage page = new FixedPage();
            // The canvas sits at the page's top-left and the page gets the builder's size. A
            // canvas can have only one parent, so adding the same canvas twice throws, surfacing
            // through AddPage's wrapper.
            UIElement element = (UIElement)canvas;
            FixedPage.SetLeft(element, 0);
            FixedPage.SetTop(element, 0);
            page.Width = pageWidth;
            page.Height = pageHeight;
            int idx = page.Children.Add(element);
            return page;
        }

        /// <summary>
        /// Scales the page by (size minus twice the margin) over size and shifts it by the margin.
        /// With both margins 0 a width of 816 gives 816/816 = 1, an identity transform; a margin of
        /// 10 would give 796/816, about 0.975, offset 10. An unset media width or height fails the
        /// cast and is rethrown.
        /// </summary>
        private void TransformPage(ref FixedPage page, PrintQueue queue)
        {
            try
            {
                double marginX = 0;
                double marginY = 0;
                PrintTicket ticket = queue.UserPrintTicket;
                double tmpWidth = (double)ticket.PageMediaSize.Width;
                double tmpHeight = (double)ticket.PageMediaSize.Height;
                double slidex = (tmpWidth - marginX * 2) / tmpWidth;
                double slidey = (tmpHeight - marginY * 2) / tmpHeight;
                page.RenderTransform = new MatrixTransform(slidex, 0, 0, slidey, marginX, marginY);
            }
            catch (Exception ex)
            {
                throw new Exception("Error trying to transform the document: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds the canvas as PageContent to the document
        /// </summary>
        /// <param name="queue"></param>
        /// <param name="canvas"></param>
        public void AddPage(PrintQueue queue, Canvas canvas)
        {
            try
            {
                PageContent pc = CreatePageContent(queue, canvas);
                // Pages append in call order, and only pages added before SaveDocument are
                // written.
                int i = document.Pages.Add(pc);
            }
            catch (Exception ex)
            {
                throw new Exception("Error while adding the canvas as pagecontent to the document: " + ex.Message);
            }
        }
        /// <summary>
        /// Saves the document to the xps file.
        /// </summary>
        public void SaveDocument()
        {
            try
            {
                WriteDocument(document);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Available right after construction, before the file has been written.
        /// </summary>
        public string XpsFilePath
        {
            get
            {
                return xpsFilePath;
            }
        }
        public FixedDocument Document
        {
            get
            {
                return document;
            }
        }
    }

    public class PrintDocumentHost
    {
        public PrintDocumentHost(FixedDocumentBuilder builder)
        {
        }
    }
}
