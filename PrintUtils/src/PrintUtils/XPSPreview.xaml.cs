/*
 * Window that shows an XPS document in a DocumentViewer and prints it on request. It is given
 * either a file name, opened read-only when the window loads, or an XpsDocument that is already
 * open. Window_Loaded turns the document into a FixedDocumentSequence for the viewer, and
 * Window_Closing closes it. The print command sends that same sequence through a PrintDialog
 * preset from the supplied queue's ticket.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Xps.Packaging;
using System.Printing;
using System.Windows.Controls;
using RendaNia.EventReporting;
using RendaNia;
using System.IO;

namespace PrintUtils
{
    public partial class XPSPreview : Window
    {
        #region [ Variables ]
        string m_xpsFileName = string.Empty;
        XpsDocument m_xpsDocument;
        PrintQueue m_printQueue;
        string m_printDescription = string.Empty;
        System.Windows.Documents.FixedDocumentSequence m_sequence;
        #endregion

        #region [ Properties ]
        public DocumentViewer DocViewer
        {
            get
            {   return docViewer;   }
        }
        #endregion

        /// <summary>
        /// Constructor
        /// Open from XPS file
        /// </summary>
        public XPSPreview(PrintQueue printQueue, string windowTitle, string xpsFilename, string printDescription)
        {
            InitializeComponent();

            m_printQueue = printQueue;
            this.Title = windowTitle;
            m_xpsFileName = xpsFilename;
            m_printDescription = printDescription;
            this.Icon = (System.Windows.Media.ImageSource)WPFTools.LoadIconFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images\\print_preview.png"));
        }
        
        /// <summary>
        /// Constructor
        /// Open from existing XPS document
        /// </summary>
        public XPSPreview(XpsDocument xpsDocument)
        {
            // This constructor leaves the print queue, title and icon unset, and the description
            // empty, so printing uses the dialog's own defaults.
            InitializeComponent();

            m_xpsDocument = xpsDocument;
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the file-name constructor leaves m_xpsDocument null, so the file is opened
                // here at load time.
                if (m_xpsDocument == null)
                {
                    m_xpsDocument = new XpsDocument(m_xpsFileName, FileAccess.Read, System.IO.Packaging.CompressionOption.NotCompressed);
                }

                m_sequence = m_xpsDocument.GetFixedDocumentSequence();
                docViewer.Document = m_sequence;
                docViewer.Focus();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to load XPS document into preview. Reason: " + ex.Message);
            }
        }

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_xpsDocument != null)
            {
                // This also closes a document passed to the second constructor, so the caller
                // cannot keep using it after the window closes.
                m_xpsDocument.Close();
            }
        }

        void CanExecutePrint(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        void ExecutedPrint(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                PrintDialog dlg = new PrintDialog();
                if (m_printQueue != null)
                {
                    // The dialog's queue and ticket are all set from the supplied queue's
                    // UserPrintTicket, so the dialog opens with that queue's user settings.
                    dlg.PrintQueue.DefaultPrintTicket = m_printQueue.UserPrintTicket;
                    dlg.PrintQueue.UserPrintTicket = m_printQueue.UserPrintTicket;
                    dlg.PrintTicket = m_printQueue.UserPrintTicket;
                }

                if (dlg.ShowDialog() == true)
                {
                    // Prints the sequence that Window_Loaded assigned, with m_printDescription as
                    // the job description.
                    dlg.PrintDocument(m_sequence.DocumentPaginator, m_printDescription);
                }
            }
            catch (Exception ex)
            {
                // Print failures are reported through EventStorage as a system error instead of
                // being rethrown, so the preview stays open.
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("MAIN9") + EventDefinitionManager.FormatException(ex.Message), DCTEvent.EventType.SYSTEM_ERROR));
            }
        }
    }
}
