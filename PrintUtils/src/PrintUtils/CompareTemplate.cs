/*
 * Builds one printable page as a WPF Canvas for a comparison print, handing all layout to a
 * TemplateTools instance created in compare mode with the given column headers. The constructor
 * draws the header, column headers and footer once. Callers then append rows with AddLine, which
 * passes the TemplateTools result back, and take the page from PageContent.
 */
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Data;

namespace PrintUtils
{
    public class CompareTemplate
    {
        private TemplateTools m_templateTools;
        private Canvas m_canvas;

        public CompareTemplate(List<string> columnHeaders, int currentPageNumber, int totalNumberOfPages, string comment, string driveName, string filePath, string viewName)
        {
            Initialize(columnHeaders, currentPageNumber, totalNumberOfPages, comment, driveName, filePath, viewName);
        }

        private void Initialize(List<string> columnHeaders, int currentPageNumber, int totalNumberOfPages, string comment, string driveName, string filePath, string viewName)
        {
            m_templateTools = new TemplateTools(TemplateTools.TemplateType.Compare, columnHeaders);
            m_canvas = new Canvas();

            //Add header
            m_templateTools.CreateHeaderElement(ref m_canvas, comment, driveName, filePath, viewName);

            //Add Column headers
            m_templateTools.CreateColumnHeaders(ref m_canvas);

            //Add footer
            m_templateTools.CreateFooterElement(ref m_canvas, currentPageNumber, totalNumberOfPages);
        }

        public bool AddLine(DataRow DR)
        {
            // m_canvas is passed by ref, so TemplateTools may swap in a different Canvas, and
            // PageContent then returns that one.
            return m_templateTools.AddLine(ref m_canvas, DR);
        }

        public Canvas PageContent
        {
            get
            {   return m_canvas; }
        }
    }
}
