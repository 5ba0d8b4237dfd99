/*
 * Draws the header and footer of each printed report page and builds the header text from a
 * PrintRequest. The constructor that takes a header fills a PageLayout, exposed through Theme, and
 * hooks DrawGrid as its header handler and DrawRow as its footer handler. The layout then calls
 * these handlers with each page's rectangle and number. DrawGrid draws the text returned by
 * BuildHeaderText, which reads the Header property and HeaderNameInfo, so both must be set before
 * the first page is drawn.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Printing;
using System.Windows.Media;
using System.Globalization;

namespace Printing
{
    /// <summary>
    /// Derived types inherit the page layout, header and footer drawing; the parameterless
    /// constructor sets none of them, so Theme, Header and HeaderNameInfo stay null.
    /// </summary>
    public abstract class PageHeaderBase:DataTableDocument
    {
        #region Fields
        /// <summary>
        /// Page layout with header and footer handlers
        /// </summary>
        private ReportVisual.PageLayout layout;

        /// <summary>
        /// Block Header object
        /// </summary>
        private PrintRequest header;

        /// <summary>
        /// Header String value name
        /// </summary>
        private string headerNameInfo;
        #endregion

        #region Properties

        /// <summary>
        /// Block header
        /// </summary>
        public PrintRequest Header
        {
            get
            {
                return header;
            }
            set
            {
                this.header = value;
            }
        }

        /// <summary>
        /// Header String value
        /// </summary>
        protected string HeaderNameInfo
        {
            get
            {
                return this.headerNameInfo;
            }
            set
            {
                headerNameInfo = value;
            }
        }

        /// <summary>
        /// Page layout
        /// </summary>
        public override ReportVisual.PageLayout Theme
        {
            get
            {
                return this.layout;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        public PageHeaderBase()
        { }

        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="header">Print Element header object</param>
        public PageHeaderBase(PrintRequest header)
        {
            // HeaderNameInfo is loaded here because BuildHeaderText puts it in front of the drive
            // name.
            this.headerNameInfo = ResourceResolver.GetStringRessource("HeaderNameInfo");
            this.Header = header;
            this.layout = new ReportVisual.PageLayout();
            // The handlers are cross-wired by name: DrawGrid paints the header band and DrawRow
            // paints the footer band.
            this.layout.HeaderHandler = new ReportVisual.DrawHandler(DrawGrid);
            this.layout.FooterHandler = new ReportVisual.DrawHandler(DrawRow);
            // Header height, footer height, margin and the header flag are read through
            // ResourceReader by number, not from the header argument.
            this.layout.HeaderHeight = ResourceReader.ReadDouble(204);
            this.layout.FooterHeight = ResourceReader.ReadDouble(212);
            // A single value gives the same margin on all four sides.
            this.layout.Margin = new Thickness(ResourceReader.ReadDouble(220));
            // Any nonzero value turns the header on.
            this.layout.ShowHeader = ResourceReader.ReadInt(228) != 0;
        }
        #endregion

        /// <summary>
        /// Function drawing footer of current page.
        /// </summary>
        /// <param name="drawingContext">Drawing context</param>
        /// <param name="rectangle">Rectangle of the page</param>
        /// <param name="pageNumber">Page number</param>
        public override void DrawRow(DrawingContext drawingContext, System.Windows.Rect rectangle, int pageNumber)
        {
            // A 3-unit rule spans the full footer width, 10 units below its top edge.
            drawingContext.DrawLine(new Pen(Brushes.Black, 3), new Point(rectangle.TopLeft.X, rectangle.TopLeft.Y + 10), new Point(rectangle.TopRight.X, rectangle.TopRight.Y + 10));
            // The page number is zero-based, so it is printed plus one: page 0 shows "1". The text
            // starts at half the rectangle's right edge X and 15 units below the top, which puts
            // it 5 units under the rule.
            drawingContext.DrawText(new FormattedText((pageNumber + 1).ToString(), CultureInfo.GetCultureInfo(ResourceResolver.GetStringRessource("cultureInfoKey")), FlowDirection.LeftToRight, new Typeface(ResourceResolver.GetStringRessource("typeFaceKey")), 14, Brushes.Black), new Point((rectangle.BottomRight.X / 2), rectangle.Top + 15));
        }

        /// <summary>
        /// Function drawing header of current page.
        /// </summary>
        /// <param name="drawingContext">Drawing context</param>
        /// <param name="rectangle">Rectangle of the page</param>
        /// <param name="pageNumber">Page number</param>
        public override void DrawGrid(DrawingContext drawingContext, System.Windows.Rect rectangle, int pageNumber)
        {
            // The rule sits 90 units above the bottom of the header rectangle, and the text starts
            // at its top-left corner.
            drawingContext.DrawLine(new Pen(Brushes.Black, 3), new Point(rectangle.BottomLeft.X, rectangle.BottomLeft.Y - 90), new Point(rectangle.BottomRight.X, rectangle.BottomRight.Y - 90));
            drawingContext.DrawText(new FormattedText(BuildHeaderText(Header), CultureInfo.GetCultureInfo(ResourceResolver.GetStringRessource("cultureInfoKey")), FlowDirection.LeftToRight, new Typeface(ResourceResolver.GetStringRessource("typeFaceKey")), 12, Brushes.Black), rectangle.TopLeft);
        }

        /// <summary>
        /// Function that create the string containing all the header value.
        /// </summary>
        /// <param name="header">Header object</param>
        /// <returns>Returns string containing the complete header.</returns>
        protected string BuildHeaderText(PrintRequest header)
        {
            // The result is: a dashed prefix, the application key, an optional view name, and a
            // timestamp. Each non-empty comment, drive or file path then goes on a line of its
            // own.
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.Append("-------------------------------------------");
                sb.AppendFormat(" {0} ", HeaderKeys.ApplicationKey);

                // With a null header, only the prefix, the application key and the timestamp are
                // written.
                if (header != null)
                {
                    if (!String.IsNullOrEmpty(header.ViewName))
                    {
                        // StringReturnLineKey follows the view name, so the timestamp comes after
                        // it.
                        sb.Append(header.ViewName + HeaderKeys.StringReturnLineKey);
                    }
                }

                // The local time is formatted as day-month-year with a 24-hour clock and a leading
                // and trailing space.
                sb.Append(DateTime.Now.ToString(" dd-MM-yyyy, HH:mm "));
                if (header != null)
                {

                    // Null and empty fields are skipped, so no blank lines are added for them.
                    if (!String.IsNullOrEmpty(header.Comment))
                    {
                        sb.AppendLine();
                        sb.Append("-------------------------------------------");
                        sb.AppendFormat(" {0} ", HeaderKeys.CommentKey);
                        sb.Append(header.Comment);
                    }

                    if (!String.IsNullOrEmpty(header.DriveName))
                    {
                        sb.AppendLine();
                        // HeaderNameInfo is null when the parameterless constructor was used, and
                        // concatenation then treats it as empty.
                        sb.Append(HeaderNameInfo + HeaderKeys.DriveKey);
                        sb.AppendFormat(" {0} ", HeaderKeys.StringReturnLineKey);
                        sb.Append(header.DriveName);

                    }

                    if (!String.IsNullOrEmpty(header.FilePath))
                    {
                        sb.AppendLine();
                        sb.Append(HeaderKeys.FilePathKey);
                        sb.AppendFormat(" {0} ", HeaderKeys.StringReturnLineKey);
                        sb.Append(header.FilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception whose message is the resource text,
                // two spaces and the original message; the original exception is not attached.
                throw new Exception(ResourceResolver.GetStringRessource("StringBuilderException") + "  " + ex.Message);
            }

            return sb.ToString();
        }
    }
}
