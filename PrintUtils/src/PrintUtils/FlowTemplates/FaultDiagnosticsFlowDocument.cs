/*
 * Builds a print document holding one table converted from a DataTable. The page is turned by
 * swapping its width and height, and the table font is reduced to 8.
 */
using System.Data;
using System.Windows;
using System.Windows.Documents;
using PrintUtils.FlowPrintingTools;

namespace PrintUtils.FlowTemplates
{
    public class FaultDiagnosticsFlowDocument : DCTBaseFlowDocument
    {
        private bool _useHardCodedColumnWidths ;

        public FaultDiagnosticsFlowDocument()
        {
            
        }

        public FaultDiagnosticsFlowDocument(HeaderData header, DataTable faultTable, bool useHardcodedColumnWidths)
            : base(header)
        {
            // The page and font settings are made before FaultTable is assigned, because
            // ConvertDataTableToTable reads the font size while building rows. Each Definition has
            // its own TableStyle, so this change affects only this document.
            _useHardCodedColumnWidths = useHardcodedColumnWidths;
            // Default printing orientation is Landscape, fault logger printing is portrait
            Definition.PageSize = new System.Windows.Size(Definition.PageSize.Height, Definition.PageSize.Width);
            // table text is a little bit longer -> smaller fontsize
            Definition.TableStyle.FontSize = 8;
            FaultTable = faultTable;
        }

        private DataTable FaultTable
        {
            set
            {
                Table faultsTable = ConvertDataTableToTable(value);
                // Fixed widths are applied only to the first seven columns, and only when there
                // are at least seven; any further columns keep automatic widths.
                if (_useHardCodedColumnWidths && faultsTable.Columns.Count > 6)
                {
                    faultsTable.Columns[0].Width = new GridLength(75);
                    faultsTable.Columns[1].Width = new GridLength(25);
                    faultsTable.Columns[2].Width = new GridLength(25);
                    faultsTable.Columns[3].Width = new GridLength(40);
                    faultsTable.Columns[4].Width = new GridLength(50);
                    faultsTable.Columns[5].Width = new GridLength(45);
                    faultsTable.Columns[6].Width = new GridLength(45);
                }

                Blocks.Add(faultsTable);
            }
        }
    }
}
