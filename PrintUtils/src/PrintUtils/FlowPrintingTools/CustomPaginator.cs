/*
 * Re-paginates a FlowDocument for printing. The document's own paginator lays the content into
 * pages the size of the content area, and GetPage wraps each of those pages in a full paper-size
 * visual, offset by the margin and header band, with header and footer drawn by the Definition's
 * delegates. When RepeatTableHeaders is set, a table that runs past a page break has its header
 * row moved to the top of the next page, and the content is squeezed vertically to make room. The
 * header found at the end of one page is kept in fields for the next call, so this relies on pages
 * being requested one after another in ascending order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;

namespace PrintUtils.FlowPrintingTools
{
    public class CustomPaginator : DocumentPaginator
    {
        /// <summary>
        /// The wrapped document's own paginator; page count, validity, size and source are all
        /// passed through to it.
        /// </summary>
        private DocumentPaginator _paginator;
        private Definition _definition;

        // Remember current header. This is only needed if the header or footer changes over 
        // the length of the document.
        private ContainerVisual _currentHeader;

        /// <summary>
        /// The table whose header row is held in _currentHeader; it is compared with the table at
        /// the top of a page to tell whether the same table continues.
        /// </summary>
        private ContainerVisual _currentTable;

        #region Constructor


        /// <summary>
        /// Modifies the FlowDocument in place. Page width and height become the content-area size,
        /// padding becomes zero, and ColumnWidth is set to Double.MaxValue so the text flows in one
        /// column across the full width.
        /// </summary>
        public CustomPaginator(FlowDocument document, Definition def)
        {
            FlowDocument flowDoc = document as FlowDocument;
            _paginator = ((IDocumentPaginatorSource)flowDoc).DocumentPaginator;
            _definition = def;

            // Set the generator's PageSize to the content size to create pagination 
            // boundaries for the content. 
            _paginator.PageSize = def.ContentSize;

            // Set up automatic pagination for width and height. 
            flowDoc.ColumnWidth = Double.MaxValue;
            flowDoc.PageWidth = _definition.ContentSize.Width;
            flowDoc.PageHeight = _definition.ContentSize.Height;
            flowDoc.PagePadding = new Thickness(0);
        }

        #endregion

        #region GetPage

        /// <summary>
        /// Writes the visual tree below obj to the console, one indented line per visual. Depths 0
        /// to 6 are printed; anything deeper is cut off by the check below.
        /// </summary>
        private void PrintVisualTree(int depth, DependencyObject obj)
        {
            if (depth >= 7)
            {
                return;
            }

            Console.WriteLine("(" + depth + ") " + new string(' ', depth) + obj);
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                PrintVisualTree(depth + 1, VisualTreeHelper.GetChild(obj, i));
            }
        }

        /// <summary>
        /// pageNumber is zero-based and is passed unchanged to the header and footer delegates. The
        /// header and footer visuals are added after the page content, so they draw on top of it
        /// where the two overlap.
        /// </summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            Visual visual = _paginator.GetPage(pageNumber).Visual;

            // Create a ContainerVisual that can be transformed
            ContainerVisual mainContainer = new ContainerVisual();

            // Add the FlowDocument visual into the container (containers have no content of their own)
            ContainerVisual flowContent = new ContainerVisual();
            flowContent.Transform = new TranslateTransform(_definition.ContentOrigin.X, _definition.ContentOrigin.Y);
            flowContent.Children.Add(visual);
            mainContainer.Children.Add(flowContent);

            // Draw the header and footer
            if (_definition.Header != null)
            {
                mainContainer.Children.Add(CreateHeaderFooterVisual(_definition.Header, _definition.HeaderRect, pageNumber));
            }

            if (_definition.Footer != null)
            {
                mainContainer.Children.Add(CreateHeaderFooterVisual(_definition.Footer, _definition.FooterRect, pageNumber));
            }

            // There are three cases. If the page starts with a table from the previous page, its
            // header is copied to the top. If the page ends inside a table, that table's header is
            // remembered for the next call. Otherwise the remembered header is forgotten.
            if (_definition.RepeatTableHeaders)
            {
                ContainerVisual tableVisual;

                // This needs a header left by the previous call. The start check only looks for a
                // row along the first-child path and does not compare the table with
                // _currentTable.
                if (PageStartsWithTable(visual, out tableVisual) && _currentHeader != null)
                {
                    Rect headerRect = VisualTreeHelper.GetDescendantBounds(_currentHeader);
                    Rect tableRect = VisualTreeHelper.GetDescendantBounds(_currentTable);

                    // copyBounds spans the table's full width, from its top down to the bottom of
                    // the header row plus this 3-unit allowance. For example, a table top of 0 and
                    // a header bottom of 20 give a strip 23 high.
                    double borderOffset = 3;

                    // Copy header with full width, but limited height
                    Rect copyBounds = new Rect(tableRect.TopLeft,
                                               new Point(tableRect.Right,
                                                         headerRect.Bottom + borderOffset));

                    Vector headerOffset = VisualTreeHelper.GetOffset(_currentHeader);

                    // Transform to fit table top
                    ContainerVisual headerCopy = CreateDrawingVisualRectangle(copyBounds);
                    headerCopy.Transform = new TranslateTransform(_definition.ContentOrigin.X,
                                                                   _definition.ContentOrigin.Y - copyBounds.Top);

                    // Make room for real page
                    double yScale = ((_definition.ContentSize.Height - copyBounds.Height) / _definition.ContentSize.Height);
                    // The scale leaves exactly copyBounds.Height free at the top. With a content
                    // height of 896 and a strip of 23, yScale = 873 / 896 ≈ 0.974, and the content
                    // is drawn 23 units lower. Inside a TransformGroup the scale is applied before
                    // the translation, so the offset itself is not scaled.
                    TransformGroup tg = new TransformGroup();
                    tg.Children.Add(new ScaleTransform(1, yScale));
                    tg.Children.Add(new TranslateTransform(_definition.ContentOrigin.X,
                                                           _definition.ContentOrigin.Y + copyBounds.Height));

                    flowContent.Transform = tg;

                    // Transfer the header visual to the copy visual
                    ContainerVisual parent = VisualTreeHelper.GetParent(_currentHeader) as ContainerVisual;
                    // A WPF visual can have only one parent, so the header row is taken out of the
                    // previous page's tree before it is attached to the strip. From then on the
                    // previous page's visual no longer contains it.
                    parent?.Children.Remove(_currentHeader);
                    headerCopy.Children.Add(_currentHeader);

                    // This transform replaces the one set above; it adds the content's vertical
                    // scale so the copied header matches the squeezed rows below it.
                    TransformGroup tgg = new TransformGroup();
                    tgg.Children.Add(new ScaleTransform(1, yScale));
                    tgg.Children.Add(new TranslateTransform(_definition.ContentOrigin.X,
                                                            _definition.ContentOrigin.Y - copyBounds.Top));
                    headerCopy.Transform = tgg;

                    mainContainer.Children.Add(headerCopy);
                }

                // startTable keeps the table found at the top of this page, or null if there was
                // none, because tableVisual is reused as an out variable in the next call.
                ContainerVisual startTable = tableVisual;
                if (PageEndsWithTable(visual, out tableVisual, out ContainerVisual headerVisual))
                {
                    // If a different table reaches the page end, it replaces the remembered one.
                    // If the same table simply continues, the existing header is kept.
                    if (_currentHeader != null && tableVisual != startTable)
                    {
                        _currentTable = tableVisual;
                        _currentHeader = headerVisual;
                    }
                    // This is the first page of a table that runs over. Its header is remembered,
                    // and this page's content is also shrunk by the strip height (using a 1-unit
                    // allowance here) but not shifted, which leaves the free band at the bottom.
                    if (_currentHeader == null)
                    {
                        _currentTable = tableVisual;
                        _currentHeader = headerVisual;

                        Rect headerRect = VisualTreeHelper.GetDescendantBounds(_currentHeader);
                        Rect tableRect = VisualTreeHelper.GetDescendantBounds(_currentTable);


                        double borderOffset = 1;

                        // Copy header with full width, but limited height
                        Rect copyBounds = new Rect(tableRect.TopLeft, new Point(tableRect.Right,
                                                                                headerRect.Bottom + borderOffset));


                        // Make room for real page
                        double yScale = ((_definition.ContentSize.Height - copyBounds.Height) / _definition.ContentSize.Height);
                        TransformGroup tg = new TransformGroup();
                        tg.Children.Add(new ScaleTransform(1, yScale));
                        tg.Children.Add(new TranslateTransform(_definition.ContentOrigin.X,
                                                               _definition.ContentOrigin.Y));

                        flowContent.Transform = tg;
                    }
                }
                else
                {
                    // Reset current table and header
                    _currentHeader = null;
                    _currentTable = null;
                }
            }

            // The page is the full paper size, with the bleed box equal to the page and the
            // content box set to the content area.
            return new DocumentPage(mainContainer, _definition.PageSize, new Rect(new Point(), _definition.PageSize),
                                    new Rect(_definition.ContentOrigin, _definition.ContentSize));
        }

        /// <summary>
        /// Fills the rectangle with the table header brush and draws no outline. The moved header
        /// row is later added as a child, so it draws over this fill.
        /// </summary>
        private DrawingVisual CreateDrawingVisualRectangle(Rect rectangle)
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            // Retrieve the DrawingContext in order to create new drawing content.
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            // Create a rectangle and draw it in the DrawingContext.
            drawingContext.DrawRectangle(_definition.TableStyle.TableHeaderBackgroud, null, rectangle);
            // Persist the drawing content.
            drawingContext.Close();

            return drawingVisual;
        }

        /// <summary>
        /// Disposing the DrawingContext at the end of the using block is what commits the
        /// delegate's drawing into the visual.
        /// </summary>
        private Visual CreateHeaderFooterVisual(DrawHeaderFooter draw, Rect bounds, int pageNumber)
        {
            DrawingVisual vis = new DrawingVisual();
            using (DrawingContext context = vis.RenderOpen())
            {
                draw(context, bounds, pageNumber);
            }
            return vis;
        }

        /// <summary>
        /// Walks the page's visual tree towards its end, looking for a visual whose runtime type
        /// name is RowVisual. On a match, the row's parent is taken as the table and that parent's
        /// first child as the header row. A plain ContainerVisual has its children searched from
        /// last to first until one matches; any other visual type only follows its last child.
        /// </summary>
        private bool PageEndsWithTable(DependencyObject element, out ContainerVisual tableVisual,
                                       out ContainerVisual headerVisual)
        {
            tableVisual = null;
            headerVisual = null;

            if (element.GetType().Name == "RowVisual")
            {
                tableVisual = (ContainerVisual)VisualTreeHelper.GetParent(element);
                headerVisual = (ContainerVisual)VisualTreeHelper.GetChild(tableVisual, 0);
                return true;
            }
            else
            {
                int numChildren = VisualTreeHelper.GetChildrenCount(element);

                if (element.GetType() == typeof(ContainerVisual))
                {
                    for (int i = numChildren - 1; i >= 0; i--)
                    {
                        DependencyObject child = VisualTreeHelper.GetChild(element, i);
                        if (PageEndsWithTable(child, out tableVisual, out headerVisual))
                        {
                            return true;
                        }
                    }
                }
                else if (numChildren > 0)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(element, numChildren - 1);
                    if (PageEndsWithTable(child, out tableVisual, out headerVisual))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Follows only the first child at each level, so a page counts as starting with a table
        /// only if that first-child path reaches a RowVisual. The row's parent is returned as the
        /// table.
        /// </summary>
        private bool PageStartsWithTable(DependencyObject element, out ContainerVisual tableVisual)
        {
            tableVisual = null;

            if (element.GetType().Name == "RowVisual")
            {
                tableVisual = (ContainerVisual)VisualTreeHelper.GetParent(element);
                return true;
            }
            if (VisualTreeHelper.GetChildrenCount(element) > 0)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, 0);
                if (PageStartsWithTable(child, out tableVisual))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region DocumentPaginator Members

        public override bool IsPageCountValid
        {
            get { return _paginator.IsPageCountValid; }
        }

        public override int PageCount
        {
            get { return _paginator.PageCount; }
        }

        /// <summary>
        /// This sets the inner paginator's page size, which the constructor set to the content size
        /// rather than to the paper size that GetPage outputs.
        /// </summary>
        public override Size PageSize
        {
            get { return _paginator.PageSize; }
            set { _paginator.PageSize = value; }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return _paginator.Source; }
        }

        #endregion

        /// <summary>
        /// Contains specification for print layout
        /// </summary>
        public class Definition
        {
            private Size _PageSize;
            /// <summary>
            /// 96 device-independent units make one inch, so the default margin is one inch on
            /// every side.
            /// </summary>
            private Thickness _Margins = new Thickness(96);
            private bool _RepeatTableHeaders = true;
            private TableStyle _tableStyle = new TableStyle();
            private double _HeaderHeight;
            private double _FooterHeight;

            /// <summary>
            /// Creating a PrintDialog reads the default printer's printable area, and PageSize
            /// starts as that area; callers may overwrite it afterwards.
            /// </summary>
            public Definition()
            {
                PrintDialog pd = new PrintDialog();
                _PageSize = new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight);
            }

            /// <summary>
            /// PageSize is the paper size retrieved from 
            /// the System.Windows.Controls.PrintDialog class. 
            /// </summary>
            public Size PageSize
            {
                get { return _PageSize; }
                set { _PageSize = value; }
            }

            /// <summary>
            /// Margins define the distance from paper edge to content 
            /// </summary>
            public Thickness Margins
            {
                get { return _Margins; }
                set { _Margins = value; }
            }

            /// <summary>
            /// The delegate method will draw the header. 
            /// </summary>
            public DrawHeaderFooter Header;

            /// <summary>
            /// The delegate medthod will draw the footer. 
            /// </summary>
            public DrawHeaderFooter Footer;

            /// <summary>
            /// Height of header area
            /// </summary>
            public double HeaderHeight
            {
                get { return _HeaderHeight; }
                set { _HeaderHeight = value; }
            }

            /// <summary>
            /// Height of footer area
            /// </summary>
            public double FooterHeight
            {
                get { return _FooterHeight; }
                set { _FooterHeight = value; }
            }

            /// <summary>
            /// Per default the table header will be repeated to visualize tables flow
            /// </summary>
            public bool RepeatTableHeaders
            {
                get { return _RepeatTableHeaders; }
                set { _RepeatTableHeaders = value; }
            }

            /// <summary>
            /// Defines the style of the tables being printed
            /// </summary>
            public TableStyle TableStyle
            {
                get { return _tableStyle; }
                set { _tableStyle = value; }
            }

            #region Internal properties

            /// <summary>
            /// Size of content area
            /// </summary>
            internal Size ContentSize
            {
                get
                {
                    // The content height is what remains after both margins and both bands. For
                    // example, a page of 816 x 1056 with margins of 30, a header of 70 and a
                    // footer of 30 gives 756 x 896. Size throws on a negative dimension, so
                    // margins and bands larger than the page make this getter fail.
                    return Subtract(
                        PageSize,
                        new Size(Margins.Left + Margins.Right,
                                 Margins.Top + Margins.Bottom + HeaderHeight + FooterHeight));
                }
            }

            private Size Subtract(Size s1, Size s2)
            {
                return new Size(s1.Width - s2.Width, s1.Height - s2.Height);
            }

            /// <summary>
            /// Offset of content area from top left corner
            /// </summary>
            internal Point ContentOrigin
            {
                // In the example above the content starts at (30, 100): the left margin across,
                // and the top margin plus the header height down.
                get { return new Point(Margins.Left, Margins.Top + HeaderRect.Height); }
            }

            /// <summary>
            /// Get rectangle where header should be drawn
            /// </summary>
            internal Rect HeaderRect
            {
                // The header band lies just below the top margin and is as wide as the content,
                // e.g. (30, 30, 756, 70).
                get { return new Rect(Margins.Left, Margins.Top, ContentSize.Width, HeaderHeight); }
            }

            /// <summary>
            /// Get rectangle where footer should be drawn
            /// </summary>
            internal Rect FooterRect
            {
                get {
                    // The footer band starts right below the content, e.g. y = 100 + 896 = 996.
                    // With a height of 30 it ends at 1026, which leaves the 30-unit bottom margin
                    // of the 1056 page.
                    return new Rect(Margins.Left, ContentOrigin.Y + ContentSize.Height, ContentSize.Width, FooterHeight);
                }
            }

            #endregion
        }

        /// <summary>
        /// Draw header or footer
        /// </summary>
        /// <param name="context">Drawing context for drawing commands</param>
        /// <param name="bounds">Size of rectangle available for header</param>
        public delegate void DrawHeaderFooter(DrawingContext context, Rect bounds, int pageNr);
    }
}
