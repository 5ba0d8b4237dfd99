/*
 * Lays out printable report pages on a WPF Canvas, placing header text, column headers, data rows,
 * diagrams, horizontal rules and a page footer at fixed coordinates chosen by the template type
 * given to the constructor. The constructor's initializer fills the font, margin and spacing
 * fields that every drawing method reads. A vertical cursor, m_currentWritePosition, is shared
 * between calls: CreateColumnHeaders, AddLine, AddDiagram and the public CreateHorizontalLine all
 * move it. A page is therefore built by calling the header and column header methods first, then
 * AddLine per row until it returns false. Column x-positions come from per-index offset tables
 * shared by headers and rows.
 */
using System;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace PrintUtils
{
    /// <summary>
    /// One instance holds one layout plus its moving cursor, so its layout fields are not fixed
    /// after construction; CreateColumnHeaders raises m_columnHeaderTopMargin for the fault layout
    /// on every call.
    /// </summary>
    public class TemplateTools
    {
        #region Column headers

        /// <summary>
        /// Names columns for the ParameterBrowser and Monitoring branch of CreateColumnHeaders,
        /// where the member name itself (via ToString) becomes the printed header text. LeftRuler
        /// through RulerDeltaY have no offset case there and reach the default branch, which
        /// throws.
        /// </summary>
        public enum ColumnHeader
        {
            Index = 0,
            VariableText = 1,
            Value = 2,
            Default = 3,
            Unit = 4,
            Min = 5,
            Max = 6,
            ID = 7,
            Color = 8,
            Type = 9,
            Signal_Name = 10,
            Symbol = 11,
            LeftRuler = 12,
            RightRuler = 13,
            TopRuler = 14,
            BottomRuler = 15,
            RulerDeltaX = 16,
            RulerDeltaY = 17
        }

        #endregion Column headers

        #region Class variables

        /// <summary>
        /// Overwritten by the constructor; selects the branch taken in CreateColumnHeaders and
        /// AddLine.
        /// </summary>
        private TemplateType m_templateType = TemplateType.ParameterBrowser;

        // Formatting related variables
        private FontFamily m_font = null;
        private Brush m_fontColor = null;
        private double m_headerFontSize = 0.0;
        private double m_columnHeaderFontSize = 0.0;
        private double m_mainFontSize = 0.0;
        private double m_footerFontSize = 0.0;
        private int m_globalLeftMargin = 0;
        private int m_globalRightMargin = 0;
        /// <summary>
        /// Half the span between the margins, an offset from the left margin rather than an
        /// absolute x; the footer adds m_globalLeftMargin back. Fault layout: (1040 - 20) / 2 =
        /// 510.
        /// </summary>
        private int m_globalDocumentCenter = 0;
        private int m_headerTopMargin = 0;
        private int m_columnHeaderTopMargin = 0;
        private int m_mainTopMargin = 0;
        private int m_footerTopMargin = 0;
        /// <summary>
        /// Maximum character count of the file path in the header before FormatFileLocation
        /// shortens it.
        /// </summary>
        private int m_reservedSpaceForFilePath = 0;
        /// <summary>
        /// Vertical cursor in canvas units for the next row. The fault, compare and LLP
        /// initializers start it at m_mainTopMargin (150); AddLine advances it before drawing, and
        /// the other methods move or reset it as noted at each.
        /// </summary>
        private int m_currentWritePosition = 0;
        private int m_horizontalLineSpacing = 0;
        /// <summary>
        /// Added to the main font size for each row step: 5 + 10 = 15 units per row in every shown
        /// layout.
        /// </summary>
        private int m_lineSpacing = 5;                  	// default value
        /// <summary>
        /// Base step for column placement; the offset tables add to or subtract from it per column
        /// index.
        /// </summary>
        private int m_columnWidth = 0;
        private Brush m_globalGroupBackground = null;

        // Column headers
        private List<TemplateTools.ColumnHeader> m_headers = new List<TemplateTools.ColumnHeader>();

        // Fault diagnostics parameters
        private List<FaultColum> m_faultColumns = new List<FaultColum>();

        // Compare template parameters
        private List<string> m_compareColumns = new List<string>();

        #endregion Class variables

        #region Class constructors

        /// <summary>
        /// Stores the template type and runs its initializer. columnHeaders is required only for
        /// FaultDiagnostics, where a null or empty list throws before any layout field is set;
        /// Compare copies it and the other types ignore it. A value outside the switch leaves every
        /// layout field at its zero or null default.
        /// </summary>
        public TemplateTools(TemplateType templateType, List<string> columnHeaders)
        {
            m_templateType = templateType;

            switch (m_templateType)
            {
                case TemplateType.ParameterBrowser:
                    InitializeParameterBrowserTemplate();
                    break;
                case TemplateType.FaultDiagnostics:
                    if (columnHeaders == null || columnHeaders.Count == 0)
                        throw new Exception("Fault Diagnostics template headers missing.");

                    InitializeFaultDiagnosticsTemplate(columnHeaders);
                    break;
                case TemplateType.Monitoring:
                    InitializeMonitoringTemplate();
                    break;
                case TemplateType.Compare:
                    InitializeCompareTemplate(columnHeaders);
                    break;
                case TemplateType.LLP:
                    InitializeLLPTemplate();
                    break;
                default:
                    break;
            }
        }

        #endregion Class constructors

        #region Private functions

        private void InitializeParameterBrowserTemplate()
        {
            throw new NotSupportedException("Parameter Browser template initializing not implemented yet!");
        }

        /// <summary>
        /// Creates one FaultColum per header, named C1, C2, … in list order, so each short name is
        /// tied to its column position while the caller's text becomes the Definition. Then sets
        /// the wide layout: margins 20 to 1040 and the footer rule at 750.
        /// </summary>
        private void InitializeFaultDiagnosticsTemplate(List<string> headers)
        {
            int counter = 1;
            foreach(string header in headers)
            {
                m_faultColumns.Add(new FaultColum("C" + counter.ToString(), header));
                counter++;
            }

            // Font selection
            m_font = new FontFamily("Arial");
            m_fontColor = Brushes.Black;

            // font sizes
            m_headerFontSize = 12.0;
            m_columnHeaderFontSize = 10.0;
            m_mainFontSize = 10.0;
            m_footerFontSize = 10.0;

            // Global margins
            m_globalLeftMargin = 20;
            m_globalRightMargin = 1040;
            m_globalDocumentCenter = (m_globalRightMargin - m_globalLeftMargin)/2;

            // local margins
            m_headerTopMargin = 40;
            m_columnHeaderTopMargin = 120;
            m_mainTopMargin = 150;
            m_footerTopMargin = 750;

            m_reservedSpaceForFilePath = 120;
            // The cursor starts at the main area top, 150; CreateColumnHeaders later adds 120 to
            // it for this template.
            m_currentWritePosition = m_mainTopMargin;
            m_horizontalLineSpacing = 10;
            m_lineSpacing = 5;

            m_columnWidth = 60;

            m_globalGroupBackground = Brushes.LightGray;
        }

        private void InitializeCompareTemplate(List<string> headers)
        {
            // The list is copied, so later changes to the caller's list do not alter the printed
            // headers.
            m_compareColumns = new List<string>(headers);

            // Global margins
            m_globalLeftMargin = 80;
            // Narrower and taller page than the fault layout: margins 80 to 750 give a center
            // offset of 335, and the footer sits at 990.
            m_globalRightMargin = 750;
            m_globalDocumentCenter = (m_globalRightMargin - m_globalLeftMargin) / 2;

            // local margins
            m_headerTopMargin = 40;
            m_columnHeaderTopMargin = 120;
            m_mainTopMargin = 150;
            m_footerTopMargin = 990;

            // Font selection
            m_font = new FontFamily("Arial");
            m_fontColor = Brushes.Black;

            // font sizes
            m_headerFontSize = 12.0;
            m_columnHeaderFontSize = 10.0;
            m_mainFontSize = 10.0;
            m_footerFontSize = 10.0;

            m_reservedSpaceForFilePath = 120;
            m_currentWritePosition = m_mainTopMargin;
            m_horizontalLineSpacing = 10;
            m_lineSpacing = 5;

            m_columnWidth = 60;

            m_globalGroupBackground = Brushes.LightGray;
        }

        private void InitializeMonitoringTemplate()
        {
            throw new NotSupportedException("Monitoring template initializing not implemented yet!");
        }

        /// <summary>
        /// Uses the same numbers as the fault layout but builds no column list, so neither column
        /// list gets entries for this template.
        /// </summary>
        private void InitializeLLPTemplate()
        {
            // Font selection
            m_font = new FontFamily("Arial");
            m_fontColor = Brushes.Black;

            // font sizes
            m_headerFontSize = 12.0;
            m_columnHeaderFontSize = 10.0;
            m_mainFontSize = 10.0;
            m_footerFontSize = 10.0;

            // Global margins
            m_globalLeftMargin = 20;
            m_globalRightMargin = 1040;
            m_globalDocumentCenter = (m_globalRightMargin - m_globalLeftMargin) / 2;

            // local margins
            m_headerTopMargin = 40;
            m_columnHeaderTopMargin = 120;
            m_mainTopMargin = 150;
            m_footerTopMargin = 750;

            m_reservedSpaceForFilePath = 120;
            m_currentWritePosition = m_mainTopMargin;
            m_horizontalLineSpacing = 10;
            m_lineSpacing = 5;

            m_columnWidth = 60;

            m_globalGroupBackground = Brushes.LightGray;
        }

        #region Miscellaneous functions

        /// <summary>
        /// Builds a 1-unit rule spanning the global margins at one y, drawn with the font brush.
        /// X1, X2, Y1 and Y2 are set directly, so the coordinates are absolute within the canvas;
        /// the caller adds the line to the canvas.
        /// </summary>
        private Line CreateHorizontalLine(int yPosition)
        {
            try
            {
                Line line = new Line();
                line.Stroke = m_fontColor;
                line.StrokeThickness = 1.0;
                line.X1 = m_globalLeftMargin;
                line.X2 = m_globalRightMargin;
                line.Y1 = yPosition;
                line.Y2 = yPosition;
                line.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                line.VerticalAlignment = VerticalAlignment.Stretch;
                return line;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create horizontal line element. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Shortens a path longer than reservedSpace by keeping the file name and replacing the end
        /// of the directory part with "\...". Trace for "C:\a\b\c\file.txt" (17 characters) with
        /// reservedSpace 12: the tail is "\file.txt" (9). 12 - 9 = 3 gives "C:\". The first
        /// backslash cut gives "C:", and the second finds none. The result is "C:\...\file.txt".
        /// </summary>
        private string FormatFileLocation(int reservedSpace, string fileLocation)
        {
            try
            {
                if (fileLocation.Length > reservedSpace)
                {
                    string newFilePath = string.Empty;
                    string tempFileName = string.Empty;

                    int indexPosition = 0;
                    int currentIndexSpace = 0;

                    // With no backslash there is no file name to keep apart, so the long text is
                    // returned unchanged.
                    indexPosition = fileLocation.LastIndexOf("\\");
                    if (indexPosition < 0)
                        return fileLocation;
                    // The kept tail includes its leading backslash, so it joins directly after the
                    // "\..." marker.
                    tempFileName = fileLocation.Substring(indexPosition, fileLocation.Length - indexPosition);

                    // Room left for the directory part once the tail is reserved.
                    currentIndexSpace = reservedSpace - tempFileName.Length;
                    newFilePath = fileLocation.Substring(0, currentIndexSpace);

                    // Cutting back to the last backslash drops the folder name that the length cut
                    // split partway through.
                    indexPosition = newFilePath.LastIndexOf("\\");
                    if (indexPosition >= 0)
                        newFilePath = newFilePath.Substring(0, indexPosition);

                    // A second cut drops one more whole folder, making room for the four-character
                    // "\..." marker.
                    indexPosition = newFilePath.LastIndexOf("\\");
                    if (indexPosition >= 0)
                        newFilePath = newFilePath.Substring(0, indexPosition);

                    newFilePath = newFilePath + "\\..." + tempFileName;

                    return newFilePath;
                }
                else
                    return fileLocation;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to format file location. " + ex.Message);
            }
        }

        private void CreateColumnDefinitions(ref Canvas canvas)
        {
            int definitionHeight = 0;
            StringBuilder definitions = new StringBuilder();
            foreach (FaultColum value in m_faultColumns)
            {
                definitions.Append(value.Header + ":");
                definitions.AppendFormat("\t\t");
                definitions.Append(value.Definition);
                definitions.Append(Environment.NewLine);
                definitionHeight += Convert.ToInt32(m_headerFontSize);
            }
 	
            TextBlock textBlock = new TextBlock();
            textBlock.Foreground = m_fontColor;
            textBlock.FontFamily = m_font;
            textBlock.FontSize = m_headerFontSize;
            textBlock.FontWeight = FontWeights.Bold;
            textBlock.Text = definitions.ToString();
            Thickness margin = new Thickness();
            margin.Left = m_globalLeftMargin;
            margin.Top = m_columnHeaderTopMargin;

            textBlock.Margin = margin;
            canvas.Children.Add(textBlock);
            m_columnHeaderTopMargin = m_columnHeaderTopMargin + definitionHeight + 60;
            m_currentWritePosition = (m_columnHeaderTopMargin + m_horizontalLineSpacing + Convert.ToInt32(m_columnHeaderFontSize) + m_horizontalLineSpacing);
        }

        /// <summary>
        /// Advances leftMargin past column columnIndex of the compare layout; headers and rows both
        /// call it, so editing an offset here moves both together. Starting at 80, columns 0 to 7
        /// begin at 80, 120, 190, 390, 440, 550, 660 and 720. Indexes above 6 add nothing, so any
        /// further columns share the x of column 7.
        /// </summary>
        private void UpdateCompareTemplateLeftMargin( ref int leftMargin, int columnIndex)
        {
            switch (columnIndex)                                    
            {
                case 0:
                    leftMargin = leftMargin + (m_columnWidth - 20);
                    break;
                case 1:
                    leftMargin = leftMargin + (m_columnWidth + 10);
                    break;
                case 2:
                    leftMargin = leftMargin + (m_columnWidth + 140);
                    break;
                case 3:
                    leftMargin = leftMargin + (m_columnWidth - 10);
                    break;
                case 4:
                    leftMargin = leftMargin + (m_columnWidth + 50);
                    break;
                case 5:
                    leftMargin = leftMargin + (m_columnWidth + 50);
                    break;
                case 6:
                    leftMargin = leftMargin + (m_columnWidth);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Advances leftMargin past column columnIndex of the fault layout, used by both headers
        /// and rows. Column k starts at m_globalLeftMargin plus the offsets of indexes 0 to k-1.
        /// From 20, column 1 starts at 130, column 2 at 170, and column 16 at 970. Indexes above 16
        /// add nothing, so further columns share one x.
        /// </summary>
        private void UpdateFaultTemplateLeftMargin(ref int leftMargin, int columnIndex)
        {
            switch (columnIndex)
            {
                case 0:
                    leftMargin = leftMargin + (m_columnWidth + 50);
                    break;
                case 1:
                    leftMargin = leftMargin + (m_columnWidth - 20);
                    break;
                case 2:
                    leftMargin = leftMargin + (m_columnWidth - 10);
                    break;
                case 3:
                    leftMargin = leftMargin + (m_columnWidth + 10);
                    break;
                case 4:
                    leftMargin = leftMargin + (m_columnWidth + 10);
                    break;
                case 5:
                    leftMargin = leftMargin + (m_columnWidth + 10);
                    break;
                case 6:
                    leftMargin = leftMargin + (m_columnWidth);
                    break;
                case 7:
                    leftMargin = leftMargin + (m_columnWidth - 10);
                    break;
                case 8:
                    leftMargin = leftMargin + (m_columnWidth - 10);
                    break;
                case 9:
                    leftMargin = leftMargin + (m_columnWidth - 10);
                    break;
                case 10:
                    leftMargin = leftMargin + (m_columnWidth - 10);
                    break;
                case 11:
                    leftMargin = leftMargin + (m_columnWidth - 10);
                    break;
                case 12:
                    leftMargin = leftMargin + (m_columnWidth - 10);
                    break;
                case 13:
                    leftMargin = leftMargin + (m_columnWidth - 10);
                    break;
                case 14:
                    leftMargin = leftMargin + (m_columnWidth);
                    break;
                case 15:
                    leftMargin = leftMargin + (m_columnWidth + 10);
                    break;
                case 16:
                    leftMargin = leftMargin + (m_columnWidth);
                    break;
                default:
                    break;
            }
        }

        #endregion Miscellaneous functions

        #endregion Private functions

        #region Public functions

        #region Write related functions

        /// <summary>
        /// Builds one bold multi-line TextBlock at the left margin and header top margin. It holds
        /// a "Printed" line with the view name and current local time, an optional comment line,
        /// the drive name and an optional shortened file location. It does not move the row cursor.
        /// </summary>
        public void CreateHeaderElement(ref Canvas canvas, string comment, string driveName, string filePath, string viewName)
        {
            try
            {
                StringBuilder newRow = null;

                newRow = new StringBuilder();
                newRow.Append("Printed:");
                newRow.AppendFormat("\t\t");
                newRow.Append(viewName + " - ");
                // Day.month.year with a 24-hour clock, taken at the moment the header is built.
                newRow.Append(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
                newRow.Append(Environment.NewLine);

                // An empty comment omits the line. comment is dereferenced here, so null throws
                // inside the try and comes back as the wrapped Exception below.
                if (!comment.Equals(string.Empty))
                {
                    newRow.Append("Comment:");
                    newRow.AppendFormat("\t");
                    newRow.Append(comment);
                    newRow.Append(Environment.NewLine);
                }

                newRow.Append("Drive name:");
                newRow.AppendFormat("\t");
                newRow.Append(driveName);
                newRow.Append(Environment.NewLine);

                // A null or empty path omits the file location line entirely.
                if (!string.IsNullOrEmpty(filePath))
                {
                    newRow.Append("File location:");
                    newRow.AppendFormat("\t");
                    newRow.Append(FormatFileLocation(m_reservedSpaceForFilePath, filePath));
                    newRow.Append(Environment.NewLine);
                }

                TextBlock textBlock = new TextBlock();
                textBlock.Foreground = m_fontColor;
                textBlock.FontFamily = m_font;
                textBlock.FontSize = m_headerFontSize;
                textBlock.FontWeight = FontWeights.Bold;
                textBlock.Text = newRow.ToString();
                Thickness margin = new Thickness();
                margin.Left = m_globalLeftMargin;
                margin.Top = m_headerTopMargin;

                textBlock.Margin = margin;
                canvas.Children.Add(textBlock);
            }
            catch (Exception ex)
            {
                // Rethrown as a plain Exception whose message embeds the inner message; the inner
                // exception is not attached.
                throw new Exception("Failed to create header element. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Draws a rule, one text per column, then a second rule below the headers. Fault trace:
        /// the top rule is at 120, the shift below moves the headers to 250 and the bottom rule to
        /// 270, and the cursor goes from 150 to 270. Compare trace: the rule is at 120, the headers
        /// at 130 and the bottom rule at 150.
        /// </summary>
        public void CreateColumnHeaders(ref Canvas canvas)
        {
            try
            {
                // Drawn before the FaultDiagnostics branch shifts m_columnHeaderTopMargin, so for
                // that layout the top rule stays 120 units above the headers.
                canvas.Children.Add(CreateHorizontalLine(m_columnHeaderTopMargin));

                TextBlock textBlock;
                int leftMargin = m_globalLeftMargin;

                // LLP and unlisted types match no case, so only the two rules are drawn.
                switch (m_templateType)
                {
                    case TemplateType.ParameterBrowser:
                    case TemplateType.Monitoring:
                        foreach (ColumnHeader value in m_headers)
                        {
                            textBlock = new TextBlock();
                            textBlock.Foreground = m_fontColor;
                            textBlock.FontFamily = m_font;
                            textBlock.FontSize = m_headerFontSize;
                            textBlock.FontWeight = FontWeights.Bold;
                            textBlock.Text = value.ToString();
                            Thickness margin = new Thickness();
                            margin.Left = leftMargin;
                            margin.Top = m_headerTopMargin + m_horizontalLineSpacing;

                            textBlock.Margin = margin;
                            canvas.Children.Add(textBlock);

                            // The advance depends on which header was just drawn, not on its place
                            // in the list; a member without a case throws and aborts the rest of
                            // the header row.
                            switch (value)
                            {
                                case TemplateTools.ColumnHeader.Index:
                                    leftMargin = leftMargin + m_columnWidth;
                                    break;
                                case TemplateTools.ColumnHeader.VariableText:
                                    leftMargin = leftMargin + m_columnWidth + 40;
                                    break;
                                case TemplateTools.ColumnHeader.Value:
                                    leftMargin = leftMargin + m_columnWidth;
                                    break;
                                case TemplateTools.ColumnHeader.Default:
                                    leftMargin = leftMargin + m_columnWidth - 30;
                                    break;
                                case TemplateTools.ColumnHeader.Unit:
                                    leftMargin = leftMargin + m_columnWidth - 50;
                                    break;
                                case TemplateTools.ColumnHeader.Min:
                                    leftMargin = leftMargin + m_columnWidth - 20;
                                    break;
                                case TemplateTools.ColumnHeader.Max:
                                    leftMargin = leftMargin + m_columnWidth - 20;
                                    break;
                                case TemplateTools.ColumnHeader.ID:
                                    leftMargin = leftMargin + m_columnWidth;
                                    break;
                                case TemplateTools.ColumnHeader.Color:
                                    leftMargin = leftMargin + m_columnWidth;
                                    break;
                                case TemplateTools.ColumnHeader.Symbol:
                                    leftMargin = leftMargin + m_columnWidth;
                                    break;
                                case TemplateTools.ColumnHeader.Type:
                                    leftMargin = leftMargin + m_columnWidth;
                                    break;
                                case TemplateTools.ColumnHeader.Signal_Name:
                                    leftMargin = leftMargin + m_columnWidth + 20;
                                    break;
                                default:
                                    throw new Exception("Unidentified column header detected while creating page content.");
                            }
                        }
                        break;
                    case TemplateType.FaultDiagnostics:
                        // Both values move together, keeping the first row just below the bottom
                        // rule. A second call on the same instance shifts them another 120.
                        m_columnHeaderTopMargin += 120;
                        m_currentWritePosition += 120;
                        for (int index = 0; index < m_faultColumns.Count; index++ )
                        {
                            FaultColum myColumn = m_faultColumns[index];

                            textBlock = new TextBlock();
                            textBlock.Foreground = m_fontColor;
                            textBlock.FontFamily = m_font;
                            textBlock.FontSize = m_headerFontSize;
                            textBlock.FontWeight = FontWeights.Bold;
                            textBlock.Text = myColumn.Definition;
                            Thickness margin = new Thickness();
                            margin.Left = leftMargin;
                            margin.Top = m_columnHeaderTopMargin + m_horizontalLineSpacing;

                            textBlock.Margin = margin;
                            // A negative angle turns the text counterclockwise about its top-left
                            // corner (the default render origin), so long definitions rise upward
                            // from their anchor instead of running across neighbouring columns.
                            textBlock.RenderTransform = new RotateTransform(-70);                       // Horizontal to vertical
                            canvas.Children.Add(textBlock);

                            // Advances after drawing, using the same table as AddLine, so each
                            // cell lines up under its header.
                            UpdateFaultTemplateLeftMargin(ref leftMargin, index);
                        }

                        break;
                    case TemplateType.Compare:
                        for (int index = 0; index < m_compareColumns.Count; index++)
                        {
                            textBlock = new TextBlock();
                            textBlock.Foreground = m_fontColor;
                            textBlock.FontFamily = m_font;
                            textBlock.FontSize = m_headerFontSize;
                            textBlock.FontWeight = FontWeights.Bold;
                            textBlock.Text = m_compareColumns[index];
                            Thickness margin = new Thickness();
                            margin.Left = leftMargin;
                            margin.Top = m_columnHeaderTopMargin + m_horizontalLineSpacing;

                            textBlock.Margin = margin;
                            canvas.Children.Add(textBlock);

                            UpdateCompareTemplateLeftMargin(ref leftMargin, index);
                        }
                        break;
                }

                // The bottom rule's y is the header top plus spacing, the column header font size
                // and spacing again: 120 + 10 + 10 + 10 = 150 for compare, which equals the
                // starting cursor.
                canvas.Children.Add(CreateHorizontalLine(m_columnHeaderTopMargin + m_horizontalLineSpacing + Convert.ToInt32(m_columnHeaderFontSize) + m_horizontalLineSpacing));
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create column header element. Reason: "+ex.Message);
            }
        }

        /// <summary>
        /// Draws a rule at the footer top and "Page n / m" 20 units below it, starting at x = left
        /// margin + center offset - 20. That is 20 + 510 - 20 = 510 for the fault layout and 80 +
        /// 335 - 20 = 395 for compare. Page numbers are printed as given, without any range check.
        /// </summary>
        public void CreateFooterElement(ref Canvas canvas, int currentPageNumber, int totalNumberOfPages)
        {
            try
            {
                canvas.Children.Add(CreateHorizontalLine(m_footerTopMargin));

                TextBlock textBlock = new TextBlock();
                textBlock.Foreground = m_fontColor;
                textBlock.FontFamily = m_font;
                textBlock.FontSize = m_footerFontSize;
                textBlock.Text = "Page " + currentPageNumber.ToString() + " / " + totalNumberOfPages.ToString();
                Thickness margin = new Thickness();
                margin.Left = m_globalLeftMargin + m_globalDocumentCenter - 20;
                margin.Top = m_footerTopMargin + 20;

                textBlock.Margin = margin;
                canvas.Children.Add(textBlock);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create footer element. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// An explicit y draws the rule there and leaves the cursor alone. Null draws at the cursor
        /// and advances it by 20, so the next AddLine row lands 20 + 15 units below the rule.
        /// </summary>
        public void CreateHorizontalLine(ref Canvas canvas, int? yPosition)
        {
            int writePosition;

            if (yPosition != null)
                writePosition = yPosition.Value;
            else
            {
                writePosition = m_currentWritePosition;
                m_currentWritePosition += 20;
            }
            canvas.Children.Add(CreateHorizontalLine(writePosition));
        }

        /// <summary>
        /// Draws one data row at the advanced cursor and returns true, or returns false without
        /// drawing when the row would reach the footer. Fault trace: a cursor of 270 becomes 285,
        /// and 285 + 15 = 300 &lt; 750, so the row is drawn. Rows stop once the advanced cursor
        /// reaches 735. The cursor has already moved when false is returned. Cells use the header
        /// font size.
        /// </summary>
        public bool AddLine(ref Canvas canvas, object obj)
        {
            try
            {
                // Advancing first places the row one step below the previous row or below the
                // bottom header rule.
                m_currentWritePosition = m_currentWritePosition + m_lineSpacing + Convert.ToInt32(m_mainFontSize);

                // Looks one step ahead, so the row's lower edge must stay above the footer rule.
                int newWritePosition = m_currentWritePosition + (m_lineSpacing + Convert.ToInt32(m_mainFontSize));
                if (newWritePosition >= m_footerTopMargin)
                    return false;

                TextBlock textBlock;
                int leftMargin = m_globalLeftMargin;

                switch (m_templateType)
                {
                    case TemplateType.ParameterBrowser:
                    case TemplateType.Monitoring:
                        throw new NotSupportedException();
                    case TemplateType.FaultDiagnostics:
                        for (int index = 0; index < m_faultColumns.Count; index++)
                        {
                            textBlock = new TextBlock();
                            textBlock.Foreground = m_fontColor;
                            textBlock.FontFamily = m_font;
                            textBlock.FontSize = m_headerFontSize;
                            textBlock.FontWeight = FontWeights.Bold;
                            // obj must be a DataRow with at least as many items as fault columns;
                            // item i goes under column Ci. DBNull items print as empty text.
                            textBlock.Text = ((DataRow)obj).ItemArray[index].ToString();
                            Thickness margin = new Thickness();
                            margin.Left = leftMargin;
                            margin.Top = m_currentWritePosition;

                            textBlock.Margin = margin;
                            canvas.Children.Add(textBlock);

                            UpdateFaultTemplateLeftMargin(ref leftMargin, index);
                        }
                        break;
                    case TemplateType.Compare:
                        // Iterates the row's own table columns rather than m_compareColumns, so
                        // the cell count follows the data; cells past index 7 share column 7's x.
                        for (int index = 0; index < ((DataRow)obj).Table.Columns.Count; index++)
                        {
                            textBlock = new TextBlock();
                            textBlock.Foreground = m_fontColor;
                            textBlock.FontFamily = m_font;
                            textBlock.FontSize = m_headerFontSize;
                            textBlock.FontWeight = FontWeights.Bold;
                            textBlock.Text = ((DataRow)obj).ItemArray[index].ToString();
                            Thickness margin = new Thickness();
                            margin.Left = leftMargin;
                            margin.Top = m_currentWritePosition;

                            textBlock.Margin = margin;
                            canvas.Children.Add(textBlock);

                            UpdateCompareTemplateLeftMargin(ref leftMargin, index);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to add line to the template. " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Stretches the image to the margin span and places it at the cursor. Afterwards the
        /// cursor is set to m_columnHeaderTopMargin + 30, independent of the image height; for the
        /// compare layout that is 120 + 30 = 150.
        /// </summary>
        public void AddDiagram(ref Canvas canvas, Image diagram)
        {
            diagram.Width = m_globalRightMargin - m_globalLeftMargin;
            Canvas.SetTop(diagram, m_currentWritePosition);
            Canvas.SetLeft(diagram, m_globalLeftMargin);
            canvas.Children.Add(diagram);

            m_currentWritePosition = m_columnHeaderTopMargin + 30;
        }

        /// <summary>
        /// Same placement and cursor reset as the other overload, but the width is changed only
        /// when scaleDiagram is true; otherwise the image keeps its own width.
        /// </summary>
        public void AddDiagram(ref Canvas canvas, Image diagram, bool scaleDiagram)
        {
            if (scaleDiagram)
                diagram.Width = m_globalRightMargin - m_globalLeftMargin;
            Canvas.SetTop(diagram, m_currentWritePosition);
            Canvas.SetLeft(diagram, m_globalLeftMargin);
            canvas.Children.Add(diagram);

            m_currentWritePosition = m_columnHeaderTopMargin + 30;
        }

        #endregion Write related functions

        #region Miscellaneous functions

        // Get the maximum width of the diagram considering the document margins
        public int GetDiagramMaxWidth()
        {
            // 1040 - 20 = 1020 for the fault and LLP layouts; 750 - 80 = 670 for compare.
            return m_globalRightMargin - m_globalLeftMargin;
        }

        // Get the maximum height of the diagram considering the document margins
        public int GetDiagramMaxHeight()
        {
            // 750 - 150 - 40 = 560 for the fault and LLP layouts; 990 - 150 - 40 = 800 for
            // compare.
            return m_footerTopMargin - m_mainTopMargin - 40;
        }

        #endregion Miscellaneous functions

        #endregion Public functions

        #region Public enums

        /// <summary>
        /// Chooses the initializer in the constructor and the branch taken by CreateColumnHeaders
        /// and AddLine.
        /// </summary>
        public enum TemplateType
        {
            ParameterBrowser,
            FaultDiagnostics,
            Compare,
            Monitoring,
            LLP
        }

        #endregion Public enums
    }

    /// <summary>
    /// Pairs a generated short name (C1, C2, …) with the caller's header text; CreateColumnHeaders
    /// prints Definition as the rotated column title.
    /// </summary>
    class FaultColum
    {
        #region Constructors

        public FaultColum(string columnName, string definition)
        {
            Header = columnName;
            Definition = definition;
        }

        #endregion Constructors

        #region Public variables

        public string Header { get; set; }
        public string Definition { get; set; }
        
        #endregion Public variables

    }
}
