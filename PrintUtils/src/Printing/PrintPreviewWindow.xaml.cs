/*
 * Shows an XPS document for preview in a DocumentViewer. The document is either handed in
 * ready-made or opened read-only from a file path when the window loads. Whichever way it arrived,
 * it is closed when the window closes. The print command is enabled at all times, and the viewer
 * is exposed so callers can reach it.
 */
using System;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace Printing
{
    public partial class PrintPreviewWindow: Window
    {
        /// <summary>
        /// The document is not opened here; Window_Loaded opens it from filepath because
        /// xpsDocument is still null at that point.
        /// </summary>
        public PrintPreviewWindow(PrintQueue printQueue, string windowName, string filepath, string docname)
        {
            InitializeComponent();
            _Printqueue = printQueue;
            
            Title = windowName;
            _docfullpath = filepath;
            _docname = docname;
           
            // Установка значка приложения
            Icon = ImageLoader.Get(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                @"Resources\Icons\FenroTor_Logo_2.ico"));
        }

        /// <summary>
        /// With a document supplied, Window_Loaded skips opening a file, and Title, the path and
        /// the queue keep their defaults.
        /// </summary>
        public PrintPreviewWindow(System.Windows.Xps.Packaging.XpsDocument document)
        {
            InitializeComponent();
            xpsDocument = document;
        }

        System.Windows.Xps.Packaging.XpsDocument xpsDocument = null;
        // Printqueue для печати
        System.Printing.PrintQueue _Printqueue;
        // Документ для печати, который создается
        FixedDocumentSequence _fixedDocSeq;
        string _docfullpath = string.Empty;
        string _docname = string.Empty;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // This branch runs only for the path constructor; a document passed in is used as
                // is.
                if (xpsDocument== null)
                {
                    // Opened read-only and uncompressed, so the path must name an existing XPS
                    // package.
                    xpsDocument = new System.Windows.Xps.Packaging.XpsDocument(_docfullpath, System.IO.FileAccess.Read, System.IO.Packaging.CompressionOption.NotCompressed);
                }

                _fixedDocSeq = xpsDocument.GetFixedDocumentSequence();

                documentViewer.Document = _fixedDocSeq;
                documentViewer.Focus();
            }
            catch (Exception exc)
            {
                // Only the message of the caught exception is carried into the new one; its stack
                // and type are not attached.
                throw new Exception("Не удалось загрузить файл для печати! " + exc.Message);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // This also closes a document the caller passed in, so it cannot be reused after the
            // window closes.
            if (xpsDocument != null)
            {
                xpsDocument.Close();
            }
        }

        private void CanExecutePrint(object sender, CanExecuteRoutedEventArgs e)
        {
            // Printing is allowed unconditionally, with no check that a document is loaded.
            e.CanExecute = true;
        }


        public System.Windows.Controls.DocumentViewer DocViewer
        {
            get { return documentViewer; }
        }
    }
    // class PrintPreviewWindow
}
