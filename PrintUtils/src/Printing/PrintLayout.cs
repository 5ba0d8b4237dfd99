/*
 * Lays out a printed report page as WPF elements on a Canvas: a title block, a band of column
 * headings between two horizontal rules, data rows, optional rulers and images, and a page-number
 * footer. The constructor picks a layout mode and fills in fixed page measurements, and the public
 * methods then add text blocks, lines or images at positions derived from those measurements. Two
 * fields carry state between calls. _headerTop is pushed down by the definitions block and by the
 * Entries heading pass, and _currentY is a vertical cursor that rows, rulers and images read and
 * advance, so positions depend on the order of calls. RenderDataRow returns false once the next
 * row would reach the footer line, which tells the caller the page is full.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Shapes;
using System.Windows.Media;

namespace Printing
{
    public class PrintLayout
    {


        /// <summary>
        /// Chooses which Init method the constructor runs and which branch RenderContent and
        /// RenderDataRow take.
        /// </summary>
        public enum LayoutMode
        {
            /// <summary>
            /// Constructing with this mode throws NotImplementedException from InitNoneLayout.
            /// </summary>
            None = 0,
            /// <summary>
            /// Requires a non-empty name list; each name becomes a row header definition that is
            /// drawn as a rotated column heading and read back column by column from data rows.
            /// </summary>
            Entries = 1,
            /// <summary>
            /// The name list is copied as plain column heading texts.
            /// </summary>
            Lines = 2,
            /// <summary>
            /// Constructing with this mode throws NotImplementedException from InitPendingLayout.
            /// </summary>
            Pending = 3,
            /// <summary>
            /// Sets only the shared measurements. RenderContent and RenderDataRow have no branch
            /// for it, so headings and row cells are not drawn, but the rules and the row cursor
            /// still move.
            /// </summary>
            Default2 = 4
        }

        /// <summary>
        /// The numeric values matter. The advance methods compare a column's position in the row
        /// against these values, so column 0 gets the Index spacing, column 1 the VariableText
        /// spacing, and so on.
        /// </summary>
        public enum ColumnKind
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

        private LayoutMode _mode;

        private readonly List<PrintLayout.ColumnKind> _columnKinds =
            new List<PrintLayout.ColumnKind>();

        /// <summary>
        /// Filled only in Entries mode. Each item pairs a generated "Gap" label (Header) with the
        /// caller's name (Definition).
        /// </summary>
        private readonly List<HeaderDefinition> _rowHeaders = new List<HeaderDefinition>();
        //column headers for the top row
        private List<string> _columnHeaders = new List<string>();

        private System.Windows.Media.FontFamily _fontFamily;
        private System.Windows.Media.Brush _foreground;
        private double _fontSize;
        /// <summary>
        /// Height of the heading band. RenderContent and AddDefinitionsBlock add _padding above and
        /// below it, giving 5 + 23 + 5 = 33 pixels in the working modes.
        /// </summary>
        private double _headerHeight;
        private double _rowHeight;
        private double _pageFontSize;
        private int _leftMargin;
        private int _rightEdge;
        /// <summary>
        /// A quarter of the content width, (1100 - 80) / 4 = 255, used only to place the page
        /// label.
        /// </summary>
        private int _quarterWidth;
        private int _titleTop;
        /// <summary>
        /// Top of the heading band. Unlike the other measurements it changes after construction, in
        /// AddDefinitionsBlock and in the Entries branch of RenderContent.
        /// </summary>
        private int _headerTop;
        /// <summary>
        /// Every mode that does not throw overwrites this with 5.
        /// </summary>
        private int _rowSpacing = 2;

        private int _contentTop;
        /// <summary>
        /// Y of the footer rule and the lower limit for data rows: RenderDataRow refuses a row
        /// whose following row would reach it.
        /// </summary>
        private int _footerTop;
        /// <summary>
        /// Character limit handed to FormatRemarks for the Remarks line of the header block.
        /// </summary>
        private int _remarksMaxLength;
        /// <summary>
        /// Running vertical cursor shared by RenderDataRow, AddRuler, PlaceImage and
        /// PlaceImageScaled, each of which reads and advances it. It starts at _contentTop.
        /// </summary>
        private int _currentY;

        private int _padding;
        /// <summary>
        /// Base column step. The advance methods add a per-column offset to it, so the columns are
        /// not evenly spaced.
        /// </summary>
        private int _columnWidth;
        private System.Windows.Media.Brush _shadeBrush;

        /// <summary>
        /// A null or empty list is rejected only in Entries mode. None and Pending throw
        /// NotImplementedException here, so no instance is ever built in those modes.
        /// </summary>
        public PrintLayout(PrintLayout.LayoutMode mode,
            List<string> names)

        {
            _mode = mode;
            switch (_mode)
            {
                case LayoutMode.None:
                {
                    InitNoneLayout();
                    break;
                }
                case LayoutMode.Entries:
                {
                    if (names == null || names.Count == 0)
                    {
                        throw new Exception(@"Not enough parameters to print message");
                    }
                    InitEntriesLayout(names);
                    break;
                }
                case LayoutMode.Lines:
                {
                    // The list is not checked here. A null list makes the List<string> copy
                    // constructor in InitLinesLayout throw ArgumentNullException.
                    InitLinesLayout(names);
                    break;
                }
                case LayoutMode.Pending:
                {
                    InitPendingLayout();
                    break;
                }
                case LayoutMode.Default2:
                {
                    InitDefaultLayout();
                    break;
                }
            }
        }

        private void InitNoneLayout()
        {
            throw new NotImplementedException(@"Layout for message type not available.");
        }

        private void InitEntriesLayout(List<string> definitions)
        {
            // Header labels follow the series Gap55, Gap112, Gap169 and so on, stepping by 57 per
            // definition in list order.
            var gap = 55;
            foreach (var definition in definitions)
            {
                _rowHeaders.Add(new HeaderDefinition(@"Gap" + gap, definition));
                gap += 57;
            }
            _fontFamily = new System.Windows.Media.FontFamily(@"Arial Black");
            _foreground = System.Windows.Media.Brushes.Black;
            _fontSize = 15;
            _headerHeight = 23;
            _rowHeight = 22;
            _pageFontSize = 30;
            _leftMargin = 80;
            _rightEdge = 1100;
            // All three working Init methods repeat the same measurements, so changing a value in
            // one leaves the other modes on the old value.
            _quarterWidth = (_rightEdge - _leftMargin) / 4;
            _titleTop = 270;
            _headerTop = 440;
            _contentTop = 17;
            _footerTop = 680;
            _remarksMaxLength = 1360;
            // Starts the cursor at 17. RenderContent then adds 5 in this mode, and each
            // RenderDataRow call adds 27.
            _currentY = _contentTop;

            _padding = 5;
            _columnWidth = 140;
            _shadeBrush = System.Windows.Media.Brushes.LightGray;

            _rowSpacing = 5;
        }

        private void InitLinesLayout(List<string> headers)
        {
            // Copies the list, so later changes to the caller's list do not change the headings.
            _columnHeaders = new List<string>(headers);

            _leftMargin = 80;
            _rightEdge = 1100;
            _quarterWidth = (_rightEdge - _leftMargin) / 4;
            _titleTop = 270;
            _headerTop = 440;
            _contentTop = 17;
            _footerTop = 680;

            _fontFamily = new System.Windows.Media.FontFamily(@"Arial Black");
            _foreground = System.Windows.Media.Brushes.Black;
            _fontSize = 15;
            _headerHeight = 23;
            _rowHeight = 22;
            _pageFontSize = 30;
            _remarksMaxLength = 1360;
            _currentY = _contentTop;

            _padding = 5;
            _rowSpacing = 5;
            _columnWidth = 140;
            _shadeBrush = System.Windows.Media.Brushes.LightGray;
        }

        private void InitPendingLayout()
        {
            throw new NotImplementedException(@"Layout for message type not available.");
        }

        /// <summary>
        /// Carries the same measurements as the other two working Init methods but fills neither
        /// header list.
        /// </summary>
        private void InitDefaultLayout()
        {
            _fontFamily = new System.Windows.Media.FontFamily(@"Arial Black");
            _foreground = System.Windows.Media.Brushes.Black;
            _fontSize = 15;
            _headerHeight = 23;
            _rowHeight = 22;
            _pageFontSize = 30;

            _leftMargin = 80;
            _rightEdge = 1100;
            _quarterWidth = (_rightEdge - _leftMargin) / 4;
            _titleTop = 270;
            _headerTop = 440;
            _contentTop = 17;
            _footerTop = 680;
            _remarksMaxLength = 1360;
            _currentY = _contentTop;

            _padding = 5;
            _rowSpacing = 5;
            _columnWidth = 140;
            _shadeBrush = System.Windows.Media.Brushes.LightGray;
        }

        #region Private Methods

        /// <summary>
        /// Builds a 2-pixel horizontal rule in the foreground brush, running from the left margin
        /// (80) to the right edge (1100) at the given y. Every rule on the page comes from here.
        /// </summary>
        private System.Windows.Shapes.Line CreateLine(int y)
        {
            try
            {
                var line = new System.Windows.Shapes.Line();
                line.Stroke = _foreground;
                line.StrokeThickness = 2;
                line.X1 = _leftMargin;
                line.X2 = _rightEdge;
                line.Y1 = y;
                line.Y2 = y;
                line.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                line.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                return line;
            }
            catch (Exception ex)
            {
                // Only the caught exception's message is kept, after this prefix, in a plain
                // Exception.
                throw new Exception(@"Something went wrong trying to create line: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Returns remarks unchanged when it fits. Otherwise it keeps the tail from the last "&gt;"
        /// onward and trims the head back past its last two "&gt;" separators, then joins the two
        /// parts with "...". The result can reach maxLength + 3 characters because of the ellipsis.
        /// </summary>
        private string FormatRemarks(int maxLength, string remarks)
        {
            try
            {
                //if the remarks are longer than the characters we can fit,
                //we will cut off the middle and keep the last part at the end
                if (remarks.Length > maxLength)
                {
                    //first split into 2 strings, one with the last part and the other up to the allowed characters
                    string strA = string.Empty;
                    // Where a ">" is missing, that part of the text is kept without a cut at the
                    // separator.
                    string strB = string.Empty;

                    // Length of the head that fits beside the kept tail, maxLength minus the tail
                    // length. If the tail alone is longer than maxLength this is negative,
                    // Substring throws, and the error comes out wrapped.
                    int substrlen = 0;

                    //get the text after/including the last occurrence of the separator
                    int charSecs = remarks.LastIndexOf(@">");
                    // With no separator the tail is empty and the head is just the first maxLength
                    // characters.
                    if (charSecs < 0)
                    {
                        charSecs = remarks.Length;
                    }

                    strB = remarks.Substring(charSecs, remarks.Length - charSecs);


                    //First get the substring up to the allowed length
                    substrlen = maxLength - strB.Length;
                    // Example with maxLength 10 and "a>bb>ccc>dddd" (13 characters): the tail is
                    // ">dddd", substrlen is 5 and the head is "a>bb>".
                    strA = remarks.Substring(0, substrlen);

                    //Then cut back to the last two separators
                    charSecs = strA.LastIndexOf(@">");
                    if (charSecs >= 0)
                    {
                        strA = strA.Substring(0, charSecs);
                    }

                    charSecs = strA.LastIndexOf(@">");
                    if (charSecs >= 0)
                    {
                        strA = strA.Substring(0, charSecs);
                    }

                    strA += @"...";
                    strA += strB;

                    return strA;
                }

                return remarks;
            }
            catch (Exception ex)
            {
                throw new Exception(@"Something went wrong formatting remarks: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes one "label: definition" line per row header at the current heading top, then
        /// moves _headerTop and _currentY below the block. It must run before RenderContent for the
        /// heading band to sit under it.
        /// </summary>
        private void AddDefinitionsBlock(ref System.Windows.Controls.Canvas canvas)
        {
            int length = 30;
            StringBuilder sb = new StringBuilder();

            foreach (HeaderDefinition header in _rowHeaders)
            {
                sb.Append(header.Header + @": ");
                // The one-element array holds a null, which formats as an empty string, so this
                // call adds no text.
                sb.AppendFormat(@"{0}", new object[1]);
                sb.Append(header.Definition);
                sb.Append(System.Environment.NewLine);
                // Block height is estimated as 30 plus one font size (15) per line, not measured
                // from the rendered text.
                length += System.Convert.ToInt32(_fontSize);
            }

            var textBlock = new System.Windows.Controls.TextBlock();
            textBlock.Foreground = _foreground;
            textBlock.FontFamily = _fontFamily;
            textBlock.FontSize = _fontSize;
            textBlock.FontWeight = System.Windows.FontWeights.Bold;
            textBlock.Text = sb.ToString();
            textBlock.Margin = new System.Windows.Thickness() { Left = _leftMargin, Top = _headerTop };
            var childIndex = canvas.Children.Add(textBlock);

            // Example with three definitions: length is 30 + 3 × 15 = 75, so _headerTop goes from
            // 440 to 525 and _currentY becomes 525 + 5 + 23 + 5 = 558.
            _headerTop += length + 10;
            _currentY = _headerTop + (_padding + System.Convert.ToInt32(_headerHeight) +
                                                           _padding);
        }

        /// <summary>
        /// Moves x past the Lines-mode column at the given position. Starting from 80, columns 0 to
        /// 6 leave x at 210, 400, 550, 680, 830, 980 and 1120. Positions above 6 match no case and
        /// leave x unchanged.
        /// </summary>
        private void AdvanceLineColumn(ref int x, int column)
        {
            var currentColumn = column;
            switch (currentColumn)
            {
                case (int) PrintLayout.ColumnKind.Index:
                {
                    x = x + _columnWidth - 10;
                    break;
                }
                case (int) PrintLayout.ColumnKind.VariableText:
                {
                    x = x + _columnWidth + 50;
                    break;
                }
                case (int) PrintLayout.ColumnKind.Value:
                {
                    x = x + _columnWidth + 10;
                    break;
                }
                case (int) PrintLayout.ColumnKind.Default:
                {
                    x = x + _columnWidth - 10;
                    break;
                }
                case (int) PrintLayout.ColumnKind.Unit:
                {
                    x = x + _columnWidth + 10;
                    break;
                }
                case (int) PrintLayout.ColumnKind.Min:
                {
                    x = x + _columnWidth + 10;
                    break;
                }
                case (int) PrintLayout.ColumnKind.Max:
                {
                    x = x + _columnWidth;
                    break;
                }
            }
        }

        /// <summary>
        /// Moves x past the Entries-mode column at the given position. It is used by both the
        /// heading pass and the row pass, so headings and cells line up. From 80, columns 0 to 4
        /// reach 230, 360, 490, 640 and 805. Position 17 and above match no case and leave x
        /// unchanged.
        /// </summary>
        private void AdvanceEntryColumn(ref int x, int column)
        {
            var currentColumn = column;
            switch (currentColumn)
            {
                case (int) PrintLayout.ColumnKind.Index:
                {
                    x = x + _columnWidth + 10;
                    break;
                }
                case (int) PrintLayout.ColumnKind.VariableText:
                {
                    x = x + _columnWidth - 10;
                    break;
                }
                case (int) PrintLayout.ColumnKind.Value:
                {
                    x = x + _columnWidth - 10;
                    break;
                }
                case (int) PrintLayout.ColumnKind.Default:
                {
                    x = x + _columnWidth + 10;
                    break;
                }
                case (int) PrintLayout.ColumnKind.Unit:
                {
                    x = x + _columnWidth + 25;
                    break;
                }
                case (int) PrintLayout.ColumnKind.Min:
                {
                    x = x + _columnWidth + 15;
                    break;
                }
                case (int) PrintLayout.ColumnKind.Max:
                {
                    x = x + _columnWidth;
                    break;
                }
                case (int) PrintLayout.ColumnKind.ID:
                {
                    x = x + _columnWidth - 10;
                    break;
                }
                case (int) PrintLayout.ColumnKind.Color:
                {
                    x = x + _columnWidth - 10;
                    break;
                }
                case (int) PrintLayout.ColumnKind.Symbol:
                {
                    x = x + _columnWidth - 10;
                    break;
                }
                case (int) PrintLayout.ColumnKind.Type:
                {
                    x = x + _columnWidth - 10;
                    break;
                }
                case (int) PrintLayout.ColumnKind.Signal_Name:
                {
                    x = x + _columnWidth - 20;
                    break;
                }
                case (int) PrintLayout.ColumnKind.LeftRuler:
                {
                    x = x + _columnWidth - 50;
                    break;
                }
                case (int) PrintLayout.ColumnKind.RightRuler:
                {
                    x = x + _columnWidth - 50;
                    break;
                }
                case (int) PrintLayout.ColumnKind.TopRuler:
                {
                    x = x + _columnWidth;
                    break;
                }
                case (int) PrintLayout.ColumnKind.BottomRuler:
                {
                    // The extra unary plus has no effect, so this adds 190 like x + _columnWidth +
                    // 50 would.
                    x = x + +_columnWidth + 50;
                    break;
                }
                case (int) PrintLayout.ColumnKind.RulerDeltaX:
                {
                    x = x + _columnWidth;
                    break;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Draws the title block at (80, 270): a report title with today's date, an optional Email
        /// line, a Built By line and optional truncated Remarks. It does not move _headerTop or
        /// _currentY.
        /// </summary>
        public void AddHeaderBlock(ref System.Windows.Controls.Canvas canvas,
            string email, string builtBy, string remarks,
            string reportType)
        {
            try
            {
                StringBuilder sb = null;
                sb = new StringBuilder();
                sb.Append(@"SUMMARY");
                sb.AppendFormat(@"{0}", new object[1]);
                sb.Append(reportType + @" REPORT ");
                // The leading spaces are literal and push the date right. In a custom format the
                // "/" is replaced by the current culture's date separator.
                sb.Append(System.DateTime.Now.ToString(@"                                         dd/MM/yyyy"));
                sb.Append(System.Environment.NewLine);

                // Only an empty email skips the line. A null email throws on Equals and surfaces
                // as the wrapped exception, whereas a null builtBy appends nothing.
                if (!email.Equals(string.Empty))
                {
                    sb.Append(@"Email: ");
                    sb.AppendFormat(@"{0}", new object[1]);
                    sb.Append(email);
                    sb.Append(System.Environment.NewLine);
                }

                sb.Append(@"Built By: ");
                sb.AppendFormat(@"{0}", new object[1]);
                sb.Append(builtBy);
                sb.Append(System.Environment.NewLine);

                if (!string.IsNullOrEmpty(remarks))
                {

                    sb.Append(@"Remarks: ");
                    sb.AppendFormat(@"{0}", new object[1]);
                    // Truncated to _remarksMaxLength (1360) characters plus ellipsis via
                    // FormatRemarks.
                    sb.Append(FormatRemarks(_remarksMaxLength, remarks));
                    sb.Append(System.Environment.NewLine);
                }

                var textBlock = new System.Windows.Controls.TextBlock();
                textBlock.Foreground = _foreground;
                textBlock.FontFamily = _fontFamily;
                textBlock.FontSize = _fontSize;
                textBlock.FontWeight = System.Windows.FontWeights.Bold;
                textBlock.Text = sb.ToString();
                // Text blocks are placed through Margin. On a Canvas child with no Left or Top
                // set, this acts as an offset from the canvas origin.
                textBlock.Margin = new System.Windows.Thickness() { Left = _leftMargin, Top = _titleTop };
                var childIndex = canvas.Children.Add(textBlock);

            }
            catch (Exception ex)
            {
                throw new Exception(@"Something went wrong trying to create title area: " + ex.Message);
            }
        }

        /// <summary>
        /// Draws the heading band: a rule at the current _headerTop, one heading text per column,
        /// and a second rule 33 pixels lower. Calling it twice in Entries mode shifts the band by
        /// another 5 pixels, because that branch changes shared state.
        /// </summary>
        public void RenderContent(ref System.Windows.Controls.Canvas canvas)
        {
            try
            {
                // Drawn before the Entries branch adds 5 to _headerTop, so in that mode the top
                // rule stays at the old value while the headings and bottom rule move down.
                var topLineIndex = canvas.Children.Add(CreateLine(_headerTop));

                var x = _leftMargin;
                switch (_mode)
                {
                    case LayoutMode.None:
                    case LayoutMode.Pending:
                    {
                        // Writes each kind's enum name as a heading. A kind without a case here
                        // throws, which aborts the band.
                        foreach (PrintLayout.ColumnKind kind in _columnKinds)
                        {
                            var textBlock = new System.Windows.Controls.TextBlock();
                            textBlock.Foreground = _foreground;
                            textBlock.FontFamily = _fontFamily;
                            textBlock.FontSize = _fontSize;
                            textBlock.FontWeight = System.Windows.FontWeights.Bold;
                            textBlock.Text = kind.ToString();
                            textBlock.Margin = new System.Windows.Thickness() { Left = x, Top = _titleTop + _padding };
                            var childIndex = canvas.Children.Add(textBlock);
                            var currentKind = kind;
                            switch (currentKind)
                            {
                                case PrintLayout.ColumnKind.Index:
                                {
                                    x = x + _columnWidth;
                                    break;
                                }
                                case PrintLayout.ColumnKind.VariableText:
                                {
                                    x = x + _columnWidth + 50;
                                    break;
                                }
                                case PrintLayout.ColumnKind.Value:
                                {
                                    x = x + _columnWidth;
                                    break;
                                }
                                case PrintLayout.ColumnKind.Default:
                                {
                                    x = x + _columnWidth - 10;
                                    break;
                                }
                                case PrintLayout.ColumnKind.Unit:
                                {
                                    x = x + _columnWidth - 10;
                                    break;
                                }
                                case PrintLayout.ColumnKind.Min:
                                {
                                    x = x + _columnWidth - 10;
                                    break;
                                }
                                case PrintLayout.ColumnKind.Max:
                                {
                                    x = x + _columnWidth - 20;
                                    break;
                                }
                                case PrintLayout.ColumnKind.ID:
                                {
                                    x = x + _columnWidth;
                                    break;
                                }
                                case PrintLayout.ColumnKind.Color:
                                {
                                    x = x + _columnWidth;
                                    break;
                                }
                                case PrintLayout.ColumnKind.Symbol:
                                {
                                    x = x + _columnWidth;
                                    break;
                                }
                                case PrintLayout.ColumnKind.Type:
                                {
                                    x = x + _columnWidth;
                                    break;
                                }
                                case PrintLayout.ColumnKind.Signal_Name:
                                {
                                    x = x + _columnWidth + 20;
                                    break;
                                }
                                default:
                                {
                                    throw new Exception(@"Index not present on parameters");
                                }
                            }
                        }

                        break;
                    }
                    case LayoutMode.Entries:
                    {
                        // Example without a definitions block: the top rule is at 440, headings at
                        // 450, the bottom rule at 478, and the row cursor goes from 17 to 22.
                        _headerTop = _headerTop + 5;
                        _currentY += 5;
                        for (var columnIndex = 0; columnIndex < _rowHeaders.Count; columnIndex++)
                        {
                            var header = _rowHeaders[columnIndex];
                            var textBlock = new System.Windows.Controls.TextBlock();
                            textBlock.Foreground = _foreground;
                            textBlock.FontFamily = _fontFamily;
                            textBlock.FontSize = _fontSize;
                            textBlock.FontWeight = System.Windows.FontWeights.Bold;
                            textBlock.Text = header.Definition;
                            textBlock.Margin = new System.Windows.Thickness() { Left = x, Top = _headerTop + _padding };
                            // The rotation is applied after layout around the block's top-left
                            // corner, so it tilts the text without changing the space the canvas
                            // reserves for it.
                            textBlock.RenderTransform = new System.Windows.Media.RotateTransform(45);
                            var childIndex = canvas.Children.Add(textBlock);
                            AdvanceEntryColumn(ref x, columnIndex);
                        }

                        break;
                    }
                    case LayoutMode.Lines:
                    {
                        // One heading per copied name, spaced by AdvanceLineColumn, so headings
                        // past the seventh share one x.
                        for (int columnIndex = 0; columnIndex < _columnHeaders.Count; columnIndex++)
                        {
                            var textBlock = new System.Windows.Controls.TextBlock();
                            textBlock.Foreground = _foreground;
                            textBlock.FontFamily = _fontFamily;
                            textBlock.FontSize = _fontSize;
                            textBlock.FontWeight = System.Windows.FontWeights.Bold;
                            textBlock.Text = _columnHeaders[columnIndex];
                            textBlock.Margin = new System.Windows.Thickness() { Left = x, Top = _headerTop + _padding };
                            var childIndex = canvas.Children.Add(textBlock);
                            AdvanceLineColumn(ref x, columnIndex);
                        }

                        break;
                    }
                }

                // Placed at _headerTop + 5 + 23 + 5, using the value after any Entries shift.
                var bottomLineIndex = canvas.Children.Add(CreateLine(_headerTop + _padding +
                                                                             System.Convert.ToInt32(_headerHeight) +
                                                                             _padding));
            }
            catch (Exception ex)
            {
                throw new Exception(@"Something went wrong trying to create layout area: " + ex.Message);
            }
        }

        /// <summary>
        /// Draws the footer rule at 680 and a regular-weight "Page n of m" label at font size 30.
        /// Neither number is checked.
        /// </summary>
        public void AddCoordinateLabel(ref System.Windows.Controls.Canvas canvas, int pageNumber, int pageCount)
        {
            try
            {
                canvas.Children.Add(CreateLine(_footerTop));

                var textBlock = new System.Windows.Controls.TextBlock();
                textBlock.Foreground = _foreground;
                textBlock.FontFamily = _fontFamily;
                textBlock.FontSize = _pageFontSize;
                textBlock.Text = @"Page " + pageNumber.ToString() + @" of " + pageCount.ToString();
                // Left is 80 + 255 - 20 = 315 and top is 680 + 30 = 710.
                textBlock.Margin = new System.Windows.Thickness() { Left = _leftMargin + _quarterWidth - 20, Top = _footerTop + 30 };
                var childIndex = canvas.Children.Add(textBlock);
            }
            catch (Exception ex)
            {
                throw new Exception(@"Something went wrong trying to create Page: " + ex.Message);
            }
        }

        /// <summary>
        /// With no y the rule is drawn at the cursor and the cursor moves 16 pixels down. With an
        /// explicit y the cursor is left alone.
        /// </summary>
        public void AddRuler(ref System.Windows.Controls.Canvas canvas, int? y)
        {
            int lineY;
            if (y == null)
            {
                lineY = _currentY;
                _currentY += 16;
            }
            else
            {
                lineY = y.Value;
            }

            var lineIndex = canvas.Children.Add(CreateLine(lineY));
        }

        /// <summary>
        /// Adds one data row and returns true, or returns false when the row after it would reach
        /// the footer. The row must be a System.Data.DataRow; any other object fails the cast and
        /// comes out as the wrapped exception.
        /// </summary>
        public bool RenderDataRow(ref System.Windows.Controls.Canvas canvas, Object row)
        {
            try
            {
                // The cursor moves 27 pixels (5 spacing + 22 row height) before the fit check, and
                // the move stays in place even when false is returned.
                _currentY += _rowSpacing + System.Convert.ToInt32(_rowHeight);

                var nextY = _currentY + (_rowSpacing + System.Convert.ToInt32(_rowHeight));
                // Example in Entries mode: the cursor goes from 22 to 49 and nextY is 76. Rows
                // keep fitting until the advanced cursor reaches 653, since 653 + 27 = 680.
                if (nextY >= _footerTop)
                {
                    //do not exceed what can fit on the page
                    return false;
                }

                var x = _leftMargin;
                var mode = _mode;
                switch (mode)
                {
                    case LayoutMode.None:
                    case LayoutMode.Pending:
                    {
                        throw new NotImplementedException();
                    }
                    case LayoutMode.Entries:
                    {
                        for (int columnIndex = 0; columnIndex < _rowHeaders.Count; columnIndex++)
                        {
                            var textBlock = new System.Windows.Controls.TextBlock();
                            textBlock.Foreground = _foreground;
                            textBlock.FontFamily = _fontFamily;
                            textBlock.FontSize = _fontSize;
                            textBlock.FontWeight = System.Windows.FontWeights.Bold;
                            // Reads row items by position, one per definition, so the row needs at
                            // least as many items as there are definitions.
                            textBlock.Text = ((System.Data.DataRow) row).ItemArray[columnIndex].ToString();
                            textBlock.Margin = new System.Windows.Thickness() { Left = x, Top = _currentY };
                            var childIndex = canvas.Children.Add(textBlock);
                            AdvanceEntryColumn(ref x, columnIndex);
                        }

                        break;
                    }
                    case LayoutMode.Lines:
                    {
                        // The column count comes from the row's table, not from the heading list,
                        // so cells and headings can differ in number.
                        for (int columnIndex = 0; columnIndex < ((System.Data.DataRow) row).Table.Columns.Count; columnIndex++)
                        {
                            var textBlock = new System.Windows.Controls.TextBlock();
                            textBlock.Foreground = _foreground;
                            textBlock.FontFamily = _fontFamily;
                            textBlock.FontSize = _fontSize;
                            textBlock.FontWeight = System.Windows.FontWeights.Bold;
                            textBlock.Text = ((System.Data.DataRow) row).ItemArray[columnIndex].ToString();
                            textBlock.Margin = new System.Windows.Thickness() { Left = x, Top = _currentY };
                            var childIndex = canvas.Children.Add(textBlock);
                            AdvanceLineColumn(ref x, columnIndex);
                        }

                        break;
                    }
                }

                // Default2 reaches here with the cursor advanced but nothing drawn.
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(@"Something went wrong trying to create message's fields: " + ex.Message);
            }
        }

        /// <summary>
        /// Stretches the image to the content width, 1020, and puts it at _currentY. Afterwards
        /// _currentY moves below the image.
        /// </summary>
        public void PlaceImage(ref System.Windows.Controls.Canvas canvas, System.Windows.Controls.Image image)
        {
            // Uses Canvas attached Left and Top rather than Margin, unlike the text blocks.
            image.Width = _rightEdge - _leftMargin;
            System.Windows.Controls.Canvas.SetTop(image, _currentY);
            System.Windows.Controls.Canvas.SetLeft(image, _leftMargin);
            var childIndex = canvas.Children.Add(image);
            // Measuring with unlimited space fills DesiredSize, which stays zero until a measure
            // pass runs. That height is then rounded up and added to the cursor.
            image.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            _currentY += System.Convert.ToInt32(System.Math.Ceiling(image.DesiredSize.Height));
        }

        /// <summary>
        /// Like PlaceImage, but it sets the width only when fitWidth is true. Otherwise the image
        /// keeps its own size. Afterwards _currentY moves below the image.
        /// </summary>
        public void PlaceImageScaled(ref System.Windows.Controls.Canvas canvas, System.Windows.Controls.Image image, bool fitWidth)
        {
            // Without fitWidth the measured size comes from the image itself, so a wide image can
            // run past the right edge.
            if (fitWidth)
            {
                image.Width = _rightEdge - _leftMargin;
            }
            System.Windows.Controls.Canvas.SetTop(image, _currentY);
            System.Windows.Controls.Canvas.SetLeft(image, _leftMargin);
            var childIndex = canvas.Children.Add(image);
            image.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            _currentY += System.Convert.ToInt32(System.Math.Ceiling(image.DesiredSize.Height));
        }

        /// <summary>
        /// Content width between the margins, 1100 - 80 = 1020 pixels, the same width the image
        /// methods stretch to.
        /// </summary>
        public int GetWidth()
        {
            return _rightEdge - _leftMargin;
        }

        /// <summary>
        /// Height from the content top to just above the footer: 680 - 17 - 14 = 649 pixels.
        /// </summary>
        public int GetHeight()
        {
            return _footerTop - _contentTop - 14;
        }
        #endregion
    }
}
