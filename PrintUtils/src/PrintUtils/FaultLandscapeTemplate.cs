/*
 * Builds one fault diagnostics page as a Canvas by handing every drawing step to a TemplateTools
 * instance set up for the fault diagnostics type with the caller's column header names. The
 * constructor draws the header, column headers and footer once; after that, AddLine adds data rows
 * and PageContent returns the canvas.
 */
using RendaNia;
using System.Collections.Generic;
using System.Data;
using System.Windows.Controls;

namespace PrintUtils
{
	public class FaultLandscapeTemplate
	{
		#region private members

		private TemplateTools m_templateTools;
		private Canvas m_canvas;

		#endregion private members
	
		#region constructors
		public
			FaultLandscapeTemplate(List<string> columnHeaders,
			int currentPageNumber, int totalNumberOfPages, string comment, string driveName, string filePath, string viewName)
		{
			Initialize(columnHeaders, currentPageNumber, totalNumberOfPages, comment, driveName, filePath, viewName);
		}
		#endregion constructors

		#region private methods
		private void Initialize(List<string> columnHeaders, 
			int currentPageNumber, int totalNumberOfPages, string comment, string driveName, string filePath, string viewName)
		{
			m_templateTools = new TemplateTools(
				TemplateTools.TemplateType.FaultDiagnostics, columnHeaders);

			//Create canvas
			m_canvas = new Canvas();

			// The canvas is passed by reference, so each call works on m_canvas as the call before
			// left it; the header, column headers and footer are all drawn before any AddLine
			// call.
			m_templateTools.CreateHeaderElement(ref m_canvas, comment, driveName, filePath, viewName);
			m_templateTools.CreateColumnHeaders(ref m_canvas);
			m_templateTools.CreateFooterElement(ref m_canvas, currentPageNumber, totalNumberOfPages);
		}
		#endregion private methods

		#region public methods
		public bool AddLine(DataRow DR)
		{
			// Returns whatever TemplateTools.AddLine reports for this row.
			return m_templateTools.AddLine(ref m_canvas, DR);
		}
		#endregion public methods

		#region Interfaces
		/// <summary>
		/// Returns canvas element where controls and items can be added.
		/// </summary>
		public Canvas PageContent
		{
			get
			{
				return m_canvas;
			}
		}
		#endregion Interfaces
	}
}
