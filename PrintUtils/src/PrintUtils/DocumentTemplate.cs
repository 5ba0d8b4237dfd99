using System;
using System.Text;
using System.Collections;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Collections.Generic;

using GalbeVan;

using RendaNia;
using RendaNia.EventReporting;

namespace PrintUtils
{
	/// <summary>
	/// This class contains all the elements of a template that are placed on a page. This template has been created in a
	/// portrait orientation format with A4 size. Printing margins are considered. Currently this template can be used with
	/// two different column header sets. The used enumeration for column headers is ColumnHeader. The template will need
	/// to be edited if different column header combinations will be used in the future. For now: 
	/// 3 column headers: Index, VariableText, Value. 
	/// 10 column headers: Index, VariableText, Value, Default, Unit, Min, Max, Help, ID and Color. 
	/// </summary>
	public class DocumentTemplate
	{
		#region Enumerations
		/// <summary>
		/// Column header enumeration.
		/// </summary>
		public enum ColumnHeader
		{
			/// <summary>
			/// Index column header.
			/// </summary>
			Index,

			/// <summary>
			/// Variable text column header.
			/// </summary>
			VariableText,

			/// <summary>
			/// Value column header.
			/// </summary>
			Value,

			/// <summary>
			/// Default column header.
			/// </summary>
			Default,

			/// <summary>
			/// Unit column header.
			/// </summary>
			Unit,

			/// <summary>
			/// Min column header.
			/// </summary>
			Min,

			/// <summary>
			/// Max column header.
			/// </summary>
			Max,

			/// <summary>
			/// ID column header.
			/// </summary>
			ID,

			/// <summary>
			/// Color column header.
			/// </summary>
			Color,

			/// <summary>
			/// Signal type column header.
			/// </summary>
			Type,

			/// <summary>
			/// Signal name column header.
			/// </summary>
			Signal_Name,

			/// <summary>
			/// Symbol column header.
			/// </summary>
			Symbol,

			/// <summary>
			/// Left ruler column header.
			/// </summary>
			LeftRuler,

			/// <summary>
			/// Right ruler column header.
			/// </summary>
			RightRuler,

			/// <summary>
			/// Top ruler column header.
			/// </summary>
			TopRuler,

			/// <summary>
			/// Bottom ruler column header.
			/// </summary>
			BottomRuler,

			/// <summary>
			/// Ruler delta x column header.
			/// </summary>
			RulerDeltaX,

			/// <summary>
			/// Ruler delta y column header.
			/// </summary>
			RulerDeltaY,

			/// <summary>
			/// Help column header
			/// </summary>
			Help
		}

		/// <summary>
		/// Template type.
		/// </summary>
		public enum Template
		{
			/// <summary>
			/// Parameter template.
			/// </summary>
			Parameter,

			/// <summary>
			/// Fault diagnostics template.
			/// </summary>
			Fault,
            
			/// <summary>
			/// Monitor template.
			/// </summary>
			Monitor,

			/// <summary>
			/// LLP template.
			/// </summary>
			LLP
		}
		#endregion Enumerations

		#region Structs

		//Following structure was defined to be able to describe groups.
		//Used in print utilities.
		private class GroupTextBlock : TextBlock
		{
		}

		//Following structure was defined to be able to remove speed comparison in group calculation.
		//Used in print utilities.
		private class FixedTextBlock : TextBlock
		{
		}

		#endregion Structs

		#region Constants

		/// <summary>
		/// Header font size.
		/// </summary>
		private const double m_headerFontSize = 12.0;

		/// <summary>
		/// Column header font size.
		/// </summary>
		private const double m_columnHeaderFontSize = 10.0;

		/// <summary>
		/// Main font size.
		/// </summary>
		private const double m_mainFontSize = 10.0;

		/// <summary>
		/// Footer font size.
		/// </summary>
		private const double m_footerFontSize = 10.0;

		/// <summary>
		/// Global horizontal line spacing.
		/// </summary>
		private const int m_globalHorizontalLineSpacing = 10;

		/// <summary>
		/// Row line spacing.
		/// </summary>
		private const int m_lineSpacing = 5;

		/// <summary>
		/// Global column width.
		/// </summary>
		private const int m_globalColumnWidth = 55;
		#endregion Constants

		/// <summary>
		/// The current page number that is written.
		/// </summary>
		private int m_currentPageNumber;

		/// <summary>
		/// Total number of pages that will be written to the file.
		/// </summary>
		private int m_totalNumberOfPages;

		/// <summary>
		/// Vertical position where the table is written. This attribute will be incremented by 
		/// calling AddNormalLine method.
		/// </summary>
		private int m_currentWritePosition;

		/// <summary>
		/// Canvas object that other UI elements are added to.
		/// </summary>
		private Canvas m_canvas;

		/// <summary>
		/// Global left page margin position.
		/// </summary>
		private int m_globalLeftMargin;

		/// <summary>
		/// Global right page margin position.
		/// </summary>
		private int m_globalRightMargin;

		/// <summary>
		/// Global document center.
		/// </summary>
		private int m_globalDocumentCenter;

		/// <summary>
		/// Top margin position of the document header element.
		/// </summary>
		private int m_headerTopMargin;

		/// <summary>
		/// Top margin position of the column header of the main document element.
		/// </summary>
		private int m_columnHeaderTopMargin;

		/// <summary>
		/// Top margin position of the main document element.
		/// </summary>
		private int m_mainTopMargin;

		/// <summary>
		/// TOp margin position of the document footer element.
		/// </summary>
		private int m_footerTopMargin;
		private int m_diagramMaxHeight;

		/// <summary>
		/// Global page font family.
		/// </summary>
		private FontFamily m_globalFont;

		/// <summary>
		/// Global page font color.
		/// </summary>
		private Brush m_globalFontColor;

		/// <summary>
		/// Background color of the group line in parameter / fault diagnostics templates.
		/// </summary>
		private Brush m_globalGroupBackground;
		private Hashtable m_labellists;

		/// <summary>
		/// Comment of the document.
		/// </summary>
		private string m_comment = string.Empty;

		/// <summary>
		/// Drive name.
		/// </summary>
		private string m_driveName = string.Empty;

		/// <summary>
		/// File location.
		/// </summary>
		private string m_filePath = string.Empty;

		/// <summary>
		/// Name of the printed view.
		/// </summary>
		private string m_viewName = string.Empty;

		/// <summary>
		/// Column headers set.
		/// </summary>
		protected List<ColumnHeader> m_headers = new List<ColumnHeader>();

		/// <summary>
		/// Constructor for document template.
		/// </summary>
		/// <param name="currentPageNumber">Current page number</param>
		/// <param name="totalNumberOfPages">Total pages</param>
		/// <param name="comment">Comment text of the printed view</param>
		/// <param name="driveName">Drive name</param>
		/// <param name="filePath">File path of the printed view</param>
		/// <param name="viewName">Printed view's name</param>
		public DocumentTemplate(int currentPageNumber, int totalNumberOfPages, string comment, string driveName, string filePath, string viewName)
		{
			try
			{
				m_currentPageNumber = currentPageNumber;
				m_totalNumberOfPages = totalNumberOfPages;
				m_comment = comment;
				m_driveName = driveName;
				m_filePath = filePath;
				m_viewName = viewName;

				// Set default values.
				m_globalFont = new FontFamily("Arial");
				m_globalFontColor = Brushes.Black;
				m_globalGroupBackground = Brushes.LightGray;
				m_canvas = new Canvas();
			}
			catch (Exception exc)
			{
				// Throw exception for upper level.
				throw new Exception("Failed to create template for parameters. Reason: " + exc.Message);
			}
		}

		/// <summary>
		/// Create document header element.
		/// </summary>
		/// <param name="comment">Document comment</param>
		/// <param name="driveName">Drive by who the document was done</param>
		/// <param name="filePath">Physical location of the document</param>
		/// <param name="viewName">Printed view's name</param>
		private void
		CreateHeaderElement(string comment, string driveName, string filePath, string viewName)
		{
			try
			{
				StringBuilder sb = null;
				double yPosition = m_headerTopMargin;

				// add comment if it exists
				if (!comment.Equals(string.Empty))
				{
					sb = new StringBuilder();
					sb.Append("Comment:");
					sb.AppendFormat("\t");
					sb.Append(comment);
					m_canvas.Children.Add(CreateHeaderItem(sb.ToString(), yPosition));
					sb = null;
					yPosition += 17;
				}

				// Add drive name to the document.
				sb = new StringBuilder();
				sb.Append("Drive name:");
				sb.AppendFormat("\t");
				sb.Append(driveName);
				m_canvas.Children.Add(CreateHeaderItem(sb.ToString(), yPosition));
				sb = null;
				yPosition += 17;

				// Add datetime to the document.
				sb = new StringBuilder();
				sb.Append("Printed:");
				sb.AppendFormat("\t\t");
				sb.Append(viewName + " - ");
				// The time is taken when the header is built, so each page shows its own creation
				// time.
				sb.Append(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
				m_canvas.Children.Add(CreateHeaderItem(sb.ToString(), yPosition));
				sb = null;
				yPosition += 17;

				// Add file location to the document.
				if (!string.IsNullOrEmpty(filePath))
				{
					sb = new StringBuilder();
					sb.Append("File location:");
					sb.AppendFormat("\t");
					sb.Append(filePath);
					FixedTextBlock tb = CreateHeaderItem(sb.ToString(), yPosition);
					// Wrapped at the text width, 750 - 80 = 670, so a long path goes onto more
					// lines instead of running past the right margin.
					tb.Width = 670;
					tb.TextWrapping = TextWrapping.Wrap;
					m_canvas.Children.Add(tb);
				}
			}
			catch (Exception exc)
			{
				// Throw exception for upper level.
				throw new Exception("Failed to create header element. Reason: " + exc.Message);
			}
		}

		/// <summary>
		/// Format too long file locations that would not fit header element.
		/// </summary>
		/// <param name="fileLocation">String that contains file location</param>
		/// <returns>Formatted string</returns>
		private string 
		FormatFileLocation(string fileLocation)
		{
			try
			{
				// Set max length for string.
				int maxStringLength = 66;
				// Paths up to 66 characters are returned as they are.
				if (fileLocation.Length > maxStringLength)
				{
					// Fix the beginning.
					string lastFolderNBeforeFileName = string.Empty;
					string fileName = string.Empty;
					int breakPoint = 0;

					// Find fileName.
					int index = fileLocation.LastIndexOf("\\");
					// The file name keeps its leading backslash. If there is no backslash, index
					// is -1 and Substring throws, which is rethrown.
					fileName = fileLocation.Substring(index, fileLocation.Length - index);
					// Calculate break point.
					breakPoint = maxStringLength - fileName.Length;
					// Get characters from start that will fit the header.
					lastFolderNBeforeFileName = fileLocation.Substring(0, breakPoint);
					// fix unclear last folder like "cust" or something like that.

					// find 2nd last backlash position
					index = lastFolderNBeforeFileName.LastIndexOf("\\");
					// take everything before the backslash position
					lastFolderNBeforeFileName = lastFolderNBeforeFileName.Substring(0, index);
					// find first backlash position
					index = lastFolderNBeforeFileName.LastIndexOf("\\");
					// take everything before the backslash position
					lastFolderNBeforeFileName = lastFolderNBeforeFileName.Substring(0, index);
					// add "..." to indicate that mid-string was removed
					lastFolderNBeforeFileName += "\\...";
					
					//Create fixed name for the view.
					lastFolderNBeforeFileName += fileName;

					return lastFolderNBeforeFileName;
				}
				else
				{
					return fileLocation;
				}
			}
			catch(Exception exc)
			{
				throw new Exception("Failed to format file location. " + exc.Message);
			}
		}

		/// <summary>
		/// Create header line element.
		/// </summary>
		/// <param name="text">Text content of the header line element</param>
		/// <param name="yPosition">Vertical position in page element</param>
		/// <returns>TextBlock element</returns>
		private FixedTextBlock
		CreateHeaderItem(string text, double yPosition)
		{
			FixedTextBlock heading = new FixedTextBlock();
			heading.Foreground = m_globalFontColor;
			heading.FontFamily = m_globalFont;
			heading.FontSize = m_headerFontSize;
			heading.FontWeight = FontWeights.Bold;
			heading.Text = text;
			heading.Margin = new Thickness { Left = m_globalLeftMargin, Top = yPosition };
			return heading;
		}

		/// <summary>
		/// Create column headers to the main document element.
		/// </summary>
		private void
		CreateMainColumnHeaders()
		{
			try
			{
				// create first line
				CreateHorizontalLine(m_columnHeaderTopMargin);

				// Get left margin point.
				int colummnLeftMargin = m_globalLeftMargin;

				foreach (ColumnHeader header in m_headers)
				{
					TextBlock textBlock = new TextBlock();
					textBlock.Foreground = m_globalFontColor;
					textBlock.FontFamily = m_globalFont;
					textBlock.FontSize = m_columnHeaderFontSize;
					textBlock.FontWeight = FontWeights.Bold;
					textBlock.Text = header.ToString();
					// Header text sits 10 below the top line. The second line is at top + 10 + 10
					// + 10, i.e. 150 for the parameter and fault templates.
					textBlock.Margin = new Thickness { Left = colummnLeftMargin, Top = m_columnHeaderTopMargin + m_globalHorizontalLineSpacing };
					m_canvas.Children.Add(textBlock);

					switch (header)
					{
						case ColumnHeader.Index:
							colummnLeftMargin += m_globalColumnWidth;
							break;
						case ColumnHeader.VariableText:
							colummnLeftMargin += 95;
							break;
						case ColumnHeader.Value:
							colummnLeftMargin += m_globalColumnWidth;
							break;
						case ColumnHeader.Default:
							colummnLeftMargin += 25;
							break;
						case ColumnHeader.Unit:
							colummnLeftMargin += 5;
							break;
						case ColumnHeader.Min:
							colummnLeftMargin += 35;
							break;
						case ColumnHeader.Max:
							colummnLeftMargin += 35;
							break;
						case ColumnHeader.ID:
							colummnLeftMargin += 35;
							break;
						case ColumnHeader.Color:
							colummnLeftMargin += m_globalColumnWidth;
							break;
						case ColumnHeader.Symbol:
							colummnLeftMargin += m_globalColumnWidth;
							break;
						case ColumnHeader.Type:
							colummnLeftMargin += m_globalColumnWidth;
							break;
						case ColumnHeader.Signal_Name:
							colummnLeftMargin += 75;
							break;
						// Headers with no width listed here, such as Help and the ruler headers,
						// stop page creation.
						default:
							throw new Exception("Unidentified column header detected while creating page content.");
					}
				}

				// create second line
				CreateHorizontalLine(m_columnHeaderTopMargin + m_globalHorizontalLineSpacing + Convert.ToInt32(m_columnHeaderFontSize) + m_globalHorizontalLineSpacing);
			}
			catch (Exception exc)
			{
				// Throw exception for upper level.
				throw new Exception("Failed to create column header element. Reason: " + exc.Message);
			}
		}

		/// <summary>
		/// Create document footer element.
		/// </summary>
		/// <param name="currentPageNumber">Current page number</param>
		/// <param name="totalNumberOfPages">Total number of pages</param>
		private void
		CreateFooterElement(int currentPageNumber, int totalNumberOfPages)
		{
			try
			{
				// Create horizontal line.
				CreateHorizontalLine(m_footerTopMargin);

				// Create page number text block.
				FixedTextBlock txtBlock = new FixedTextBlock();
				txtBlock.Foreground = m_globalFontColor;
				txtBlock.FontFamily = m_globalFont;
				txtBlock.FontSize = m_footerFontSize;
				txtBlock.Text = "Page " + currentPageNumber.ToString() + " / " + totalNumberOfPages.ToString();
				// Puts the page text about 20 left of the page centre, near where it starts, so it
				// looks roughly centred.
				txtBlock.Margin = new Thickness { Left = m_globalLeftMargin + m_globalDocumentCenter - 20, Top = m_footerTopMargin + 20 };
				m_canvas.Children.Add(txtBlock);
			}
			catch (Exception exc)
			{
				// Throw exception for upper level.
				throw new Exception("Failed to create footer element. Reason: " + exc.Message);
			}
		}

		/// <summary>
		/// Create horizontal line.
		/// </summary>
		/// <param name="yPosition">Vertical position in page</param>
		private void
		CreateHorizontalLine(int yPosition)
		{
			try
			{
				// Create horizontal line.
				Line l = new Line();
				l.Stroke = m_globalFontColor;
				l.StrokeThickness = 1;
				l.X1 = m_globalLeftMargin;
				l.X2 = m_globalRightMargin;
				l.Y1 = yPosition;
				l.Y2 = yPosition;
				l.HorizontalAlignment = HorizontalAlignment.Stretch;
				l.VerticalAlignment = VerticalAlignment.Stretch;

				// Add to canvas.
				m_canvas.Children.Add(l);
			}
			catch (Exception exc)
			{
				// Throw exception for upper level.
				throw new Exception("Failed to create horizontal line element. Reason: " + exc.Message);
			}
		}

		/// <summary>
		/// Used for parameter and fault diagnostics to create backgroud for groups.
		/// </summary>
		/// <param name="yPosition"></param>
		private void
		CreateGroupLineBackground(int yPosition)
		{
			try
			{
				// Moves the 14 thick stroke down so it sits behind the 10 point group text written
				// at yPosition.
				yPosition += 5;

				// Create horizontal line.
				Line l = new Line();
				l.Stroke = m_globalGroupBackground;
				l.StrokeThickness = 14;
				l.X1 = m_globalLeftMargin;
				l.X2 = m_globalRightMargin;
				l.Y1 = yPosition;
				l.Y2 = yPosition;
				l.HorizontalAlignment = HorizontalAlignment.Stretch;
				l.VerticalAlignment = VerticalAlignment.Stretch;

				// Add to canvas.
				m_canvas.Children.Add(l);
			}
			catch(Exception exc)
			{
				throw new Exception("Failed to create group line background. " + exc.Message);
			}
		}

		/// <summary>
		/// Used for parameter and fault diagnostics to create elements for group.
		/// </summary>
		/// <param name="group">Item group</param>
		/// <param name="groups">List of prevous groups</param>
		/// <param name="printedGroups">List of all printed groups</param>
		private void
		GetGroupsToPrint(ItemGroup group, ref List<ItemGroup> groups, ref List<ItemGroup> printedGroups)
		{
			// Walks up to the nearest ancestor already printed and adds groups top-down, so
			// parents come before children. The List is shared, so ref only makes passing by
			// reference explicit.
			if (group.Parent != null && !printedGroups.Contains((ItemGroup)group.Parent))
				GetGroupsToPrint((ItemGroup)group.Parent, ref groups, ref printedGroups);
			groups.Add(group);
		}
		
		#region public methods
		/// <summary>
		/// Used in parameter and fault diagnostics. Add group line to the page.
		/// </summary>
		private bool
		AddGroup(ItemGroup parentGroup, int groupAmount)
		{
			try
			{
				// Set groupline level.
				m_currentWritePosition += m_lineSpacing + Convert.ToInt32(m_mainFontSize);

				// Check if there is enough space in this page.
				int chekPos = m_currentWritePosition + ((m_lineSpacing + Convert.ToInt32(m_mainFontSize)) * groupAmount);
				if (chekPos >= m_footerTopMargin)
				{
					return false;
				}

				// Set local margin.
				int margin = m_globalLeftMargin;

				// Create background for group line.
				CreateGroupLineBackground(m_currentWritePosition);

				foreach (ColumnHeader header in m_headers)
				{
					GroupTextBlock textBlock = new GroupTextBlock();
					textBlock.Foreground = m_globalFontColor;
					textBlock.FontFamily = m_globalFont;
					textBlock.FontSize = m_mainFontSize;
					textBlock.Margin = new Thickness { Left = margin, Top = m_currentWritePosition };

					// We do not need variable data when we are determine column width of this group.
					switch (header)
					{
						case ColumnHeader.Index:
							string sIndex = string.Empty;
							parentGroup.HasPathFlag(ref sIndex);
							textBlock.Text = " " + sIndex;
							margin += m_globalColumnWidth;
							break;
						case ColumnHeader.VariableText:
							textBlock.Text = parentGroup.GroupName;
							margin += 95;
							break;
					}

					// Add text block to page element.
					m_canvas.Children.Add(textBlock);
				}

				return true;
			}
			catch (Exception exc)
			{
				// Throw exception for upper level.
				throw new Exception("Failed to add group line to the template. " + exc.Message);
			}
		}

		/// <summary>
		/// Initializes the template so that it's ready to print normal items.
		/// </summary>
		/// <param name="template">Template type</param>
		public void
		InitializeTemplate(Template template)
		{
			switch (template)
			{
				case Template.Parameter:
				case Template.Fault:
					m_globalLeftMargin = 80;
					m_globalRightMargin = 750;
					// The half text width, (750 - 80) / 2 = 335. The footer adds the left margin
					// to it to reach the page centre.
					m_globalDocumentCenter = (m_globalRightMargin - m_globalLeftMargin) / 2;
					m_headerTopMargin = 40;
					m_columnHeaderTopMargin = 120;
					m_mainTopMargin = 150;
					// Rows stop before this line; the footer text is drawn 20 below it.
					m_footerTopMargin = 990;
					break;
				case Template.Monitor:
				case Template.LLP:
					m_globalLeftMargin = 80;
					m_globalRightMargin = 750;
					m_globalDocumentCenter = (m_globalRightMargin - m_globalLeftMargin) / 2;
					m_headerTopMargin = 40;
					m_diagramMaxHeight = 300;
					m_mainTopMargin = 120;
					// Column headers sit below the diagram area: 120 + 300 + 20 = 440.
					m_columnHeaderTopMargin = m_mainTopMargin + m_diagramMaxHeight + 20;
					m_footerTopMargin = 990;
					break;
			}
			// Must be set before any line is added. For Monitor and LLP, AddDiagram later moves it
			// below the column headers.
			m_currentWritePosition = m_mainTopMargin;

			// Create document header.
			CreateHeaderElement(m_comment, m_driveName, m_filePath, m_viewName);

			switch (template)
			{
				case Template.Parameter:
				case Template.Fault:
					// Create main column headers.
					CreateMainColumnHeaders();
					break;
				case Template.Monitor:
					break;
				case Template.LLP:
					break;
				default:
					break;
			}

			// Create document footer.
			CreateFooterElement(m_currentPageNumber, m_totalNumberOfPages);
		}

		/// <summary>
		/// Used in parameter and fault diagnostic tempaltes. Adds group line in the page.
		/// This method will also handle nested groups.
		/// </summary>
		/// <param name="parentGroup">Group item</param>
		/// <param name="printedGroups">List of printed groups</param>
		/// <returns></returns>
		public bool
		AddGroupLine(ItemGroup parentGroup, List<ItemGroup> printedGroups)
		{
			// List of groups that need to be printed.
			List<ItemGroup> groupsToPrint = new List<ItemGroup>();
			GetGroupsToPrint(parentGroup, ref groupsToPrint, ref printedGroups);
			
			// add lines
			for(int i = 0; i < groupsToPrint.Count ; i++ )
			{
				// add this group
				if (!AddGroup(groupsToPrint[i], (groupsToPrint.Count - i)))
					return false;
			}

			// close added lines
			foreach (ItemGroup pGroup in groupsToPrint)
				printedGroups.Add(pGroup);

			return true;
		}

		/// <summary>
		/// Adds normal line in the document template. Only used with parameter and fault diagnostics.
		/// </summary>
		/// <returns>True if writing was successfull, false if page limit was reached</returns>
		public bool
		AddLine(Item item)
		{
			try
			{
				// Set groupline level.
				m_currentWritePosition += m_lineSpacing + Convert.ToInt32(m_mainFontSize);

				// Check if there is enough space in this page.
				int chekPos = m_currentWritePosition + (m_lineSpacing + Convert.ToInt32(m_mainFontSize));
				if (chekPos >= m_footerTopMargin)
				{
					return false;
				}

				// Set local margin.
				int margin = m_globalLeftMargin;

				foreach (ColumnHeader header in m_headers)
				{
					// Create text block.
					TextBlock textBlock = new TextBlock();
					textBlock.Foreground = m_globalFontColor;
					textBlock.FontFamily = m_globalFont;
					textBlock.FontSize = m_mainFontSize;
					textBlock.Margin = new Thickness() { Left = margin, Top = m_currentWritePosition };
						
					switch (header)
					{
						case ColumnHeader.Index:
							textBlock.Text = " " + item.ItemIndex;
							margin += m_globalColumnWidth;
							break;
						case ColumnHeader.VariableText:
							textBlock.Text = item.ItemName;
							margin += 95;
							break;
						case ColumnHeader.Value:
							// Special case if item is ConvPairTable type:
							bool bSpecialTypeItem = false;
							ConvPairTable ConvPairTable = null;
							foreach (Element child in item.Children)
							{
								// Only the first ConvPairTable attribute with a nonzero table is
								// used. On a lookup miss or a non-integer value, the text stays
								// empty.
								if (((ItemAttribute)child).Name == "ConvPairTable" && ((ItemAttribute)child).Table != 0)
								{
									int module = Convert.ToInt32(((ItemAttribute)child).Module);
									int table = Convert.ToInt32(((ItemAttribute)child).Table);
									if (item.Drive.ConvPairTableStorage.GetConvPairTable(module, table, ref ConvPairTable))
									{
										string definitionText = string.Empty;
										int index = 0;
										if (int.TryParse(item.ItemValue, out index) && ConvPairTable.GetText(index, ref definitionText))
											textBlock.Text = item.ItemValue + " = " + definitionText;
									}
									else
									{
										// Shown when the conversion table is not found in the
										// drive's storage.
										textBlock.Text = EventDefinitionManager.GetDefinitionText("MCC3");
									}
									bSpecialTypeItem = true;
									break;
								}
							}
							if (!bSpecialTypeItem)
							{
								textBlock.Text = item.ItemFormattedValue;
							}
							margin += m_globalColumnWidth;
							break;
						case ColumnHeader.Default:
							textBlock.Text = item.ItemFormattedDefault;
							margin += 25;
							break;
						case ColumnHeader.Unit:
							textBlock.Text = item.ItemUnit;
							margin += 5;
							break;
						case ColumnHeader.Min:
							textBlock.Text = item.ItemMin;
							margin += 35;
							break;
						case ColumnHeader.Max:
							textBlock.Text = item.ItemMax;
							margin += 35;
							break;
						case ColumnHeader.ID:
							string sId = string.Empty;
							// A failing ID lookup is logged as an event and leaves the cell empty,
							// so the row is still printed.
							try
							{
								sId = item.ItemID.ToString();
							}
							catch (Exception exc)
							{
								EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("US2") + EventDefinitionManager.FormatException(exc.Message), DCTEvent.EventType.Error));
							}
							textBlock.Text = sId;

							margin += 35;
							break;
						default:
							throw new Exception("Unidentified column header detected while creating page content.");
					}

					// Add text block to the page element.
					m_canvas.Children.Add(textBlock);
				}

				return true;
			}
			catch (Exception exc)
			{
				// Throw exception for upper level.
				throw new Exception("Failed to add line to the template. " + exc.Message);
			}
		}

		/// <summary>
		/// Adds normal line to the template. Currently only used with monitor template.
		/// </summary>
		/// <param name="m_name">Name of the signal</param>
		/// <param name="m_signaltype">Signal type</param>
		/// <param name="m_color">Signal color</param>
		/// <param name="m_symbol">Symbol</param>
		/// <param name="m_unit">Signal unit</param>
		/// <param name="m_min">Signal minimum value</param>
		/// <param name="m_max">Signal maximum value</param>
		/// <param name="m_leftruler">Left ruler value</param>
		/// <param name="m_rightruler">Right ruler value</param>
		/// <param name="m_rulerdeltax">Ruler delta x value</param>
		/// <param name="m_rulerdeltay">Ruler delta y value</param>
		/// <param name="m_topruler">Top ruler value</param>
		/// <param name="m_bottomruler">Bottom ruler value</param>
		/// <returns></returns>
		public bool 
		AddLine(string m_name, string m_signaltype, Color m_color, string m_symbol, string m_unit, string m_min, string m_max, string m_leftruler, string m_rightruler, string m_rulerdeltax, string m_rulerdeltay, string m_topruler, string m_bottomruler)
		{
			try
			{
				// Set groupline level.
				m_currentWritePosition += m_lineSpacing + Convert.ToInt32(m_mainFontSize);

				// Check if there is enough space in this page.
				int chekPos = m_currentWritePosition + (m_lineSpacing + Convert.ToInt32(m_mainFontSize)); 
				if (chekPos >= m_footerTopMargin)
				{
					return false;
				}

				// Set local margin.
				int margin = m_globalLeftMargin;

				foreach (ColumnHeader header in m_headers)
				{
					// Create text block.
					TextBlock textBlock = new TextBlock();
					textBlock.Foreground = m_globalFontColor;
					textBlock.FontFamily = m_globalFont;
					textBlock.FontSize = m_mainFontSize;
					textBlock.Margin = new Thickness() { Left = margin, Top = m_currentWritePosition };
					
					// Create brush converter in case color-header is added.
					BrushConverter bc = new BrushConverter();

					switch (header)
					{
						case ColumnHeader.Color:
							// The blanks give the swatch a width, since a TextBlock background
							// only covers its text.
							textBlock.Text = "         ";
							textBlock.Background = (Brush)bc.ConvertFromString(m_color.ToString());
							margin += m_globalColumnWidth;
							break;
						case ColumnHeader.Symbol:
							textBlock.Text = m_symbol;
							margin += m_globalColumnWidth;
							break;
						case ColumnHeader.Type:
							textBlock.Text = m_signaltype;
							margin += m_globalColumnWidth;
							break;
						case ColumnHeader.Signal_Name:
							textBlock.Text = m_name;
							margin += 75;
							break;
						case ColumnHeader.Unit:
							textBlock.Text = m_unit;
							margin += 5;
							break;
						case ColumnHeader.Min:
							textBlock.Text = m_min;
							margin += 35;
							break;
						case ColumnHeader.Max:
							textBlock.Text = m_max;
							margin += 35;
							break;
						case ColumnHeader.LeftRuler:
							throw new Exception("Implementation for left ruler column missing.");
						case ColumnHeader.RightRuler:
							throw new Exception("Implementation for right ruler column missing.");
						case ColumnHeader.RulerDeltaX:
							throw new Exception("Implementation for ruler delta x column missing.");
						case ColumnHeader.RulerDeltaY:
							throw new Exception("Implementation for ruler delta y column missing.");
						case ColumnHeader.TopRuler:
							throw new Exception("Implementation for top ruler column missing.");
						case ColumnHeader.BottomRuler:
							throw new Exception("Implementation for bottom ruler column missing.");
						default:
							throw new Exception("Unidentified column header detected while creating page content.");
					}

					// Add text block to the page element.
					m_canvas.Children.Add(textBlock);
				}
				
				return true;
			}
			catch (Exception exc)
			{
				// Throw exception for upper level.
				throw new Exception("Failed to add line to the template. " + exc.Message);
			}
		}
		#endregion

		/// <summary>
		/// Fixes label alignment after all labels have been added to the page. The labels are not aligned correctly
		/// because the framework will always resize a label based on its content. Columns are fixed by moving second
		/// column of the labels if the needing is.
		/// </summary>
		public void
		FixCanvasColumns()
		{
			//Make a dictionary with keys, keys are left values of the labels
			//true all labels corresponding that left value are placed to arraylist
			m_labellists = new Hashtable();

			foreach (UIElement el in m_canvas.Children)
			{
				// Header and footer text is a FixedTextBlock and is never grouped or moved; only
				// table cells and group cells take part in column alignment.
				if (el is TextBlock && !(el is FixedTextBlock))
				{
					// Cells are grouped by exact Left margin, so every cell in a column must have
					// been placed at the same x. Any column offset change must be made in all
					// places that step the margin, or cells split into separate columns.
					if (!m_labellists.ContainsKey(((TextBlock)el).Margin.Left))
					{
						m_labellists.Add(((TextBlock)el).Margin.Left, new List<TextBlock>());
					}
					((List<TextBlock>)m_labellists[((TextBlock)el).Margin.Left]).Add((TextBlock)el);
				}
			}

			//collect the keys to arraylist
			ArrayList keys2 = new ArrayList();

			keys2.AddRange(m_labellists.Keys);

			//and sort them from smallest to top
			keys2.Sort();

			// Keys are sorted ascending, so each pass can only push the next column to the right;
			// a moved column is then checked against the one after it, so overlaps cascade left to
			// right.
			for (int i = 0; i < keys2.Count; i++)
			{

				double left = 0;
				double width = 0;

				foreach (TextBlock tb in (List<TextBlock>)m_labellists[keys2[i]])
				{

					left = tb.Margin.Left;

					// Group rows are left out of the width measure, so a long group name spanning
					// several columns does not push every later column right.
					if (!(tb is GroupTextBlock))
					{
						// Measure and Arrange force a layout pass, because blocks on a Canvas that
						// is not yet shown have no ActualWidth.
						tb.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
						tb.Arrange(new Rect(tb.DesiredSize));

						if ((tb.ActualWidth) > width)
						{
							width = tb.ActualWidth;
						}
					}
				}
				// A 10 unit gap is kept between a column's widest text and the next column. If no
				// block in a column was measured, width stays 0 and the gap alone is used.
				width += 10;

				//now check if there is big labels that will still collide with its cloumn
				//if yes move next cloumn right
				if (i < keys2.Count - 1 && left + width > (double)keys2[i + 1])
				{
					foreach (TextBlock tb1 in (List<TextBlock>)m_labellists[keys2[i + 1]])
					{
						Thickness borderedthickness = tb1.Margin;
						borderedthickness.Left = left + width;
						tb1.Margin = borderedthickness;
					}
				}
			}
		}


		public void
		AddDiagram(System.Windows.Controls.Image diagram)
		{
			// The diagram spans the text width between the margins, 750 - 80 = 670, and is capped
			// at the height reserved above the column headers.
			diagram.Width = m_globalRightMargin - m_globalLeftMargin;
			diagram.MaxHeight = m_diagramMaxHeight;
			
			diagram.SetValue(Canvas.TopProperty, (double)m_currentWritePosition);
			diagram.SetValue(Canvas.LeftProperty, (double)m_globalLeftMargin);

			m_canvas.Children.Add(diagram);

			// Column headers for Monitor and LLP pages are only drawn here, below the diagram, so
			// they are not drawn if this method is not called.
			CreateMainColumnHeaders();
			// Table rows start 30 below the column header top, which clears the two header lines:
			// 10 + 10 + 10 = 30.
			m_currentWritePosition = m_columnHeaderTopMargin + 30;
		}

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
