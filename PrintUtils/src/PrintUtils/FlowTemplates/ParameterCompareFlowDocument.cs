/*
 * Builds a print document holding one table converted from a DataTable. Page width and height are
 * swapped, and the table font is set to 8 before the table is built, since ConvertDataTableToTable
 * reads that size.
 */
using System.Windows.Documents;
using System.Data;
using System.Windows;

namespace PrintUtils.FlowTemplates
{
    public class ParameterCompareFlowDocument : DCTBaseFlowDocument
    {
        private bool _useHardCodedColumnWidths;

        public ParameterCompareFlowDocument()
        {

        }

        public ParameterCompareFlowDocument(HeaderData header, DataTable table, bool useHardcodedColumnWidths)
            : base(header)
        {
            _useHardCodedColumnWidths = useHardcodedColumnWidths;
            Definition.PageSize = new System.Windows.Size(Definition.PageSize.Height, Definition.PageSize.Width);
            Definition.TableStyle.FontSize = 8;
            Table = table;
        }

        private DataTable Table
        {
            set
            {
                Table doctable = ConvertDataTableToTable(value);

                Blocks.Add(doctable);
            }
        }
    }
}
