using System.Windows.Controls;
using System.Windows.Documents;
using System.Printing;
using System.Windows;

namespace Printing
{
    /// <summary>
    /// Page that shows one thumbnail image and reports its orientation through the print ticket.
    /// </summary>
    public abstract class PrintablePage:PageHeaderBase
    {
        #region Fields
        /// <summary>
        /// Image Control.
        /// </summary>
        protected Image image;
        /// <summary>
        /// Image is in Landscape.
        /// </summary>
        protected readonly bool landscape;

        /// <summary>
        /// Print Page.
        /// </summary>
        protected readonly IThumbnailProvider printContext;

        /// <summary>
        /// Image Size object format containing the image size definition.
        /// </summary>
        protected readonly System.Windows.Size pageSize = System.Windows.Size.Empty;
        #endregion

        #region Constructors
        /// <summary>
        /// Overloaded constructor.
        /// </summary>
        /// <param name="header">Print Element header object</param>
        /// <param name="page">Print Page</param>
        /// <param name="isLandscape">Whether the page is printed in landscape</param>
        /// <param name="imagesize">Image size, if no paper size is set.</param>
        protected PrintablePage(PrintRequest header,IThumbnailProvider page,bool isLandscape, System.Windows.Size imagesize):base(header)
        {
            // pageSize is passed unchanged to CreateThumbnail.
            this.pageSize = imagesize;
            this.printContext = page;
            this.landscape = isLandscape;
        }
        #endregion

        /// <summary>
        /// Get Block as PrintTicket and generate image.
        /// </summary>
        /// <returns>Print Ticket</returns>
        public virtual PrintTicket CreatePrintTicket()
        {
            var pt = new PrintTicket();

            // Refresh comes before CreateThumbnail, so the thumbnail reflects the provider's state
            // at print time.
            printContext.Refresh();

            image = printContext.CreateThumbnail(pageSize);
            if(landscape)
            {
                // For landscape, the longer side becomes the width, so repeated calls keep the
                // paper in landscape. Example: 800 x 1100 becomes 1100 x 800.
                Theme.PaperSize = new System.Windows.Size(System.Math.Max(Theme.PaperSize.Width, Theme.PaperSize.Height), System.Math.Min(Theme.PaperSize.Width, Theme.PaperSize.Height));
                pt.PageOrientation = PageOrientation.Landscape;
            }
            else
            {
                // Portrait reassigns the same size and leaves the paper as it was.
                Theme.PaperSize = new System.Windows.Size(Theme.PaperSize.Width, Theme.PaperSize.Height);
                pt.PageOrientation = PageOrientation.Portrait;
                
            }

            var pCap = new Paragraph();
            pCap.Inlines.Add(image);

            // Each call first removes the blocks of the previous call, the thumbnail and the
            // report blocks a derived page added, so repeated calls keep a single copy.
            Blocks.Clear();
            Blocks.Add(pCap);

            return pt;
        }
    }
}
