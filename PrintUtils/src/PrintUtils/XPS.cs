/*
 * Builds a WPF FixedDocument whose page size follows the print queue's orientation and writes it
 * to an XPS file in the user temp directory. Each caller-supplied Canvas is pinned at the origin
 * of a FixedPage, wrapped in PageContent and appended by AddPage. DocumentIsReady then writes
 * every page added so far to a GUID-named file and registers that path with
 * RendaNia.TempFileManager. The call order is: construct, AddPage once per page, DocumentIsReady,
 * then read FilePath.
 */
using System;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

using RendaNia;

namespace PrintUtils
{
    /// <summary>
    /// This class provides all required methods of creating an XML Paper Specification (XPS) file.
    /// </summary>
    public class XPS
    {
        #region Class variables

        /// <summary>
        /// The single document every AddPage appends to; created in the constructor with the page
        /// size already set.
        /// </summary>
        private FixedDocument m_fixedDocument;
        /// <summary>
        /// Page size in WPF device-independent units; landscape swaps the portrait width and
        /// height.
        /// </summary>
        private double m_width;
        private double m_height;
        /// <summary>
        /// Set in the constructor, but the file exists only after DocumentIsReady.
        /// </summary>
        private string m_filePath = string.Empty;

        #endregion Class variables

        #region Class constructors

        /// <summary>
        /// Class constructor. Initializes class variables based on the selected paper orientation.
        /// </summary>
        /// <param name="pq">Selected print queue object.</param>
        public XPS(PrintQueue pq)
        {
            // Read from the queue's user print ticket. Any other value, including an unset one,
            // reaches the default branch and throws, so no instance is created.
            switch (pq.UserPrintTicket.PageOrientation)
            {
                case System.Printing.PageOrientation.Portrait:
                    m_width = 816;
                    m_height = 1056;
                    break;
                case System.Printing.PageOrientation.Landscape:
                    m_width = 1056;
                    m_height = 816;
                    break;
                default:
                    throw new Exception(pq.UserPrintTicket.PageOrientation + " not supported.");
            }

            // The new GUID gives each instance its own file name, so separate documents never
            // write to the same file.
            m_filePath = Path.GetTempPath() + "\\PrintXPSDocument_" + System.Guid.NewGuid().ToString() + ".xps";

            // Created last, after m_width and m_height hold the chosen size.
            m_fixedDocument = CreateFixedDocument();
        }

        #endregion Class constructors

        #region Private functions

        #region Document

        private void WriteXPSDocumentIntoTemp(FixedDocument fixedDocument)
        {
            try
            {
                // Opens or creates the package at m_filePath. Close must run before the path is
                // registered so the written package is complete on disk.
                XpsDocument xpsd = new XpsDocument(m_filePath, FileAccess.ReadWrite);
                XpsDocumentWriter xw = XpsDocument.CreateXpsDocumentWriter(xpsd);
                xw.Write(fixedDocument);
                xpsd.Close();
                // Reached only when writing succeeded, so failed writes leave the path
                // unregistered.
                RendaNia.TempFileManager.AddFile(m_filePath);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to write XPS document into the user temporary directory. Reason: "+ex.Message);
            }
        }

        private FixedDocument CreateFixedDocument()
        {
            try
            {
                FixedDocument fd = new FixedDocument();
                // Sets the paginator's page size so every page of the document is reported with
                // the orientation's dimensions.
                fd.DocumentPaginator.PageSize = new Size(m_width, m_height);
                return fd;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create fixed document. Reason: " + ex.Message);
            }
        }

        #endregion Document

        #region Page

        /// <summary>
        /// Attaches the page through IAddChild, the child route PageContent exposes for a
        /// FixedPage.
        /// </summary>
        private PageContent CreatePageContent(PrintQueue pq, Canvas canvas)
        {
            PageContent pc = new PageContent();
            FixedPage fp = CreateFixedPage(canvas);
            ((IAddChild)pc).AddChild(fp);
            return pc;
        }

        /// <summary>
        /// Pins the canvas at 0,0 on a page of the document's size. A WPF element can have only one
        /// parent, so each canvas can be used for a single page.
        /// </summary>
        private FixedPage CreateFixedPage(Canvas canvas)
        {
            FixedPage fp = new FixedPage();
            UIElement element = canvas;
            FixedPage.SetLeft(element, 0);
            FixedPage.SetTop(element, 0);
            fp.Width = m_width;
            fp.Height = m_height;
            fp.Children.Add(element);

            return fp;
        }

        private void PerformTransform(ref FixedPage fp, PrintQueue pq)
        {
            try
            {
                double leftAndRightMargins = 120;
                double topandBottomMargins = 96;

                PrintTicket pt = pq.UserPrintTicket;
                double width = pt.PageMediaSize.Width.Value;
                double height = pt.PageMediaSize.Height.Value;

                double actualWidth = (width - leftAndRightMargins * 2) / width;
                double actualHeight = (height - topandBottomMargins * 2) / height;

                fp.RenderTransform = new MatrixTransform(actualWidth,   // Scales the width of the viewport.
                                                         0,             // Skews the width toward the height.
                                                         0,             // Skews the height toward the width.
                                                         actualHeight,  // Scales the height of the viewport.
                                                         leftAndRightMargins,  // Translates the viewport in the x-direction.
                                                         topandBottomMargins); // Translates the viewport in the y-direction.
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to perform transform to the fixed document. Reason: " + ex.Message);
            }
        }

        #endregion Page

        #endregion Private functions

        #region Public functions

        /// <summary>
        /// Pages appear in the document in the order of the calls.
        /// </summary>
        public void AddPage(PrintQueue pq, Canvas canvas)
        {
            try
            {
                PageContent pc = CreatePageContent(pq, canvas);
                m_fixedDocument.Pages.Add(pc);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to add page into the fixed document. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes every page added so far; call it after the last AddPage, before reading FilePath
        /// to print or open the file.
        /// </summary>
        public void DocumentIsReady()
        {
            try
            {
                WriteXPSDocumentIntoTemp(m_fixedDocument);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        #endregion Public functions

        #region Public variables

        /// <summary>
        /// Available from construction, though the file it names exists only after DocumentIsReady.
        /// </summary>
        public string FilePath
        {
            get { return m_filePath; }
        }

        /// <summary>
        /// Returns the live document, so pages added later also appear through this reference.
        /// </summary>
        public FixedDocument Document
        {
            get { return m_fixedDocument; }
        }

        #endregion Public variables
    }
}
