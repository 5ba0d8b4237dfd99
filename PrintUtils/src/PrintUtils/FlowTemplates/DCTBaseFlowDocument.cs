/*
 * Supplies the shared page layout and header and footer drawing for the concrete print documents.
 * The constructor that takes HeaderData creates a Definition with 30-unit margins, a 70-unit
 * header band and a 30-unit footer band. It also wires in DrawHeader and DrawFooter as delegates,
 * which CustomPaginator calls once per page. The parameterless constructor leaves Definition null.
 */
using System;
using System.Text;
using PrintUtils.FlowPrintingTools;
using System.Windows.Media;
using System.Windows;

namespace PrintUtils.FlowTemplates
{
    public abstract class DCTBaseFlowDocument : CustomFlowDocument
    {
        public HeaderData Header { get; set; }
        private CustomPaginator.Definition _definition;

        public override CustomPaginator.Definition Definition
        {
            get { return _definition; }
        }

        public DCTBaseFlowDocument()
        {

        }

        public DCTBaseFlowDocument(HeaderData header)
        {
            Header = header;

            _definition = new CustomPaginator.Definition();
            _definition.Header = DrawHeader;
            _definition.Footer = DrawFooter;
            _definition.FooterHeight = 30;
            _definition.HeaderHeight = 70;
            _definition.Margins = new Thickness(30);
            _definition.RepeatTableHeaders = true;
        }


        /// <summary>
        /// Draws a rule 10 units below the top of the footer band, and the page number (the
        /// zero-based pageNr plus one) 20 units below the top. The text's left edge is at half of
        /// the band's right-edge coordinate, e.g. x = 393 for a band running from 30 to 786.
        /// </summary>
        public override void DrawFooter(DrawingContext context, Rect bounds, int pageNr)
        {
            context.DrawLine(new Pen(Brushes.Black, 1), new Point(bounds.TopLeft.X, bounds.TopLeft.Y + 10), new Point(bounds.TopRight.X, bounds.TopRight.Y + 10));
            context.DrawText(new FormattedText((pageNr + 1).ToString(), System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                               FlowDirection.LeftToRight, new Typeface("Verdana"), 10, Brushes.Black),
                             new Point(bounds.BottomRight.X / 2, bounds.Top + 20));
        }

        /// <summary>
        /// Draws a rule 10 units above the bottom of the header band, and the multi-line header
        /// text from the band's top-left corner.
        /// </summary>
        public override void DrawHeader(DrawingContext context, Rect bounds, int pageNr)
        {
            context.DrawLine(new Pen(Brushes.Black, 1), new Point(bounds.BottomLeft.X, bounds.BottomLeft.Y - 10), new Point(bounds.BottomRight.X, bounds.BottomRight.Y - 10));
            context.DrawText(new FormattedText(CreateHeaderElement(Header), System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                               FlowDirection.LeftToRight, new Typeface("Verdana"), 10, Brushes.Black),
                             bounds.TopLeft);
        }

        /// <summary>
        /// The first line is always "Printed:" followed by the optional view name and the current
        /// time, so each page shows the time its header was drawn. Comment, drive name and file
        /// location each add a tab-separated line only when they are non-empty. Null data gives
        /// just the first line. Any exception is wrapped in a new Exception whose message carries
        /// the original message.
        /// </summary>
        protected string CreateHeaderElement(HeaderData data)
        {
            StringBuilder headerText = new StringBuilder();

            try
            {
                headerText.Append("Printed:");
                headerText.AppendFormat("\t");
                if (data != null && !string.IsNullOrEmpty(data.ViewName))
                {
                    headerText.Append(data.ViewName + " - ");
                }
                headerText.Append(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));

                if (data != null)
                {
                    if (!string.IsNullOrEmpty(data.Comment))
                    {
                        headerText.AppendLine();
                        headerText.Append("Comment:");
                        headerText.AppendFormat("\t");
                        headerText.Append(data.Comment);
                    }

                    if (!string.IsNullOrEmpty(data.DriveName))
                    {
                        headerText.AppendLine();
                        headerText.Append("Drive name:");
                        headerText.AppendFormat("\t");
                        headerText.Append(data.DriveName);
                    }

                    if (!string.IsNullOrEmpty(data.FilePath))
                    {
                        headerText.AppendLine();
                        headerText.Append("File location:");
                        headerText.AppendFormat("\t");
                        headerText.Append(data.FilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create header element. Reason: " + ex.Message);
            }

            return headerText.ToString();
        }
    }
}
