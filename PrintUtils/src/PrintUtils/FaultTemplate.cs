using System;
using System.Windows;
using System.Windows.Controls;

namespace PrintUtils
{
	/// <summary>
	/// This class contains all the elements of a fault diagnostics document that will be placed on a page. The fault
	/// diagnostics template is created in portrait orientation format with A4 size. Print margins are also considered.
	/// </summary>
	public class FaultTemplate : DocumentTemplate
	{
		#region Constructors

		/// <summary>
		/// Constructor for fault diagnostics document.
		/// </summary>
		/// <param name="currentPageNumber">Current page number of the document</param>
		/// <param name="totalNumberOfPages">Total number of pages in the document</param>
		/// <param name="comment">Document's comment</param>
		/// <param name="driveName">Document's drive name</param>
		/// <param name="filePath">Document's physical path</param>
		/// <param name="viewName">Document's name</param>
		public FaultTemplate(int currentPageNumber, int totalNumberOfPages, string comment, string driveName, string filePath, string viewName) : base(currentPageNumber, totalNumberOfPages, comment, driveName, filePath, viewName)
		{
			try
			{
				// Create headers for fault diagonistics template.
				m_headers.Add(ColumnHeader.Index);
				m_headers.Add(ColumnHeader.VariableText);
				m_headers.Add(ColumnHeader.Value);
				m_headers.Add(ColumnHeader.Unit);

				// Initialize template.
				InitializeTemplate(Template.Fault);
			}
			catch (Exception exc)
			{
				// Throw exception for upper level.
				throw new Exception("Failed to create custom template for fault diagnostics. Reason: " + exc.Message);
			}
		}
		#endregion Constructors
	}
}
