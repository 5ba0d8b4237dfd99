/*
 * Builds a print document whose content is a single paragraph holding the given images inline, one
 * after another, under the standard header and footer.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PrintUtils.FlowTemplates
{
    public class BlockProgrammingFlowDocument : DCTBaseFlowDocument
    {
        public BlockProgrammingFlowDocument()
        {

        }
        /// <summary>
        /// Assigning Canvases adds the paragraph. The parameterless constructor adds no content and
        /// creates no Definition.
        /// </summary>
        public BlockProgrammingFlowDocument(HeaderData header, List<Image> networks)
            : base(header)
        {
            Canvases = networks;
        }

        private List<Image> Canvases
        {
            set
            {

                Paragraph p = new Paragraph();
                foreach (Image c in value)
                {
                    p.Inlines.Add(c);
                }


                Blocks.Add(p);
            }
        }
    }
}
