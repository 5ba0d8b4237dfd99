/*
 * Builds one printed page as a WPF Canvas. At construction a TemplateTools helper of type LLP
 * draws the header, a horizontal line and a footer with page x of y onto it. Callers can then
 * place a diagram through the same helper and read the diagram size limits from it, and
 * PageContent hands out the canvas.
 */
using System.Windows.Controls;
using System.Windows;

namespace PrintUtils
{
    public class LLPTemplate
    {
        #region " Attributes "
        /// <summary>
        /// The helper that drew the page; the diagram methods must use this same instance.
        /// </summary>
        private TemplateTools m_templateTools;

        /// <summary>
        /// This canvas contains all elements which build the page.
        /// </summary>
        private Canvas m_canvas;
        #endregion

        #region " Constructors "
        public LLPTemplate(int currentPageNumber, int totalNumberOfPages, string comment, string driveName, string filePath,
            string viewName)
        {
            Initialize(currentPageNumber, totalNumberOfPages, comment, driveName, filePath, viewName);
        }

        private void Initialize(int currentPageNumber, int totalNumberOfPages, string comment, string driveName, string filePath,
            string viewName)
        {
            m_templateTools = new TemplateTools(TemplateTools.TemplateType.LLP, null);
            m_canvas = new Canvas();

            // The canvas field is passed by ref, so the helper may replace the instance that
            // PageContent later returns; the header, the line and the footer are drawn in that
            // order.
            m_templateTools.CreateHeaderElement(ref m_canvas, comment, driveName, filePath, viewName);
            m_templateTools.CreateHorizontalLine(ref m_canvas, null);
            m_templateTools.CreateFooterElement(ref m_canvas, currentPageNumber, totalNumberOfPages);
        }
        #endregion

        #region " Public methods "
        public void AddDiagram(Image diagram)
        {
            m_templateTools.AddDiagram(ref m_canvas, diagram, false);
        }

        /// <summary>
        /// Both limits come from the TemplateTools instance created in Initialize.
        /// </summary>
        public int GetDiagramMaxWidth()
        {
            return m_templateTools.GetDiagramMaxWidth();
        }

        public int GetDiagramMaxHeight()
        {
            return m_templateTools.GetDiagramMaxHeight();
        }

        #endregion

        #region " Properties "
        public Canvas PageContent
        {
            // Returns whatever canvas the field holds at the time of the call, including any
            // diagram already added.
            get { return m_canvas; }
        }
        #endregion
    }
}
