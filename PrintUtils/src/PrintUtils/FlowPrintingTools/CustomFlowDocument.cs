/*
 * Builds a WPF flow Table from a DataTable, styled from the document's print Definition. It also
 * declares what each concrete document must supply: the layout Definition and the header and
 * footer drawing routines that the paginator calls for each page. Subclasses add the returned
 * Table to Blocks in their constructors.
 */
using System.Windows.Documents;
using System.Data;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace PrintUtils.FlowPrintingTools
{
    public abstract class CustomFlowDocument : FlowDocument
    {
        public abstract CustomPaginator.Definition Definition { get;}

        public abstract void DrawFooter(DrawingContext context, Rect bounds, int pageNr);

        public abstract void DrawHeader(DrawingContext context, Rect bounds, int pageNr);

        /// <summary>
        /// Requires Definition to be non-null, because every style value comes from
        /// Definition.TableStyle. The table gets one column per DataTable column. Row group 0 holds
        /// a single bold header row of column names, and row group 1 holds one row per data row, in
        /// DataTable order; cell text comes from ToString on each value.
        /// </summary>
        protected Table ConvertDataTableToTable(DataTable dt)
        {
            Table doctable = new Table();
            doctable.CellSpacing = 4;
            // The whole table is painted with the header brush, so with a CellSpacing of 4 the
            // gaps between cells show that colour.
            doctable.Background = Definition.TableStyle.TableHeaderBackgroud;

            for (int x = 0; x < dt.Columns.Count; x++)
            {
                TableColumn tc = new TableColumn();
                doctable.Columns.Add(tc);
            }

            doctable.RowGroups.Add(new TableRowGroup());
            doctable.RowGroups.Add(new TableRowGroup());

            TableRow Headerrow = new TableRow();
            doctable.RowGroups[0].Rows.Add(Headerrow);

            for (int i = 0; i < dt.Columns.Count; i++)
            {
                Headerrow.FontSize = Definition.TableStyle.FontSize;
                Headerrow.FontWeight = FontWeights.Bold;
                Headerrow.FontFamily = Definition.TableStyle.FontFamily;
                Paragraph p = new Paragraph(new Run(dt.Columns[i].ColumnName));
                p.KeepTogether = true;
                TableCell tc = new TableCell(p);
                tc.TextAlignment = TextAlignment.Left;
                Headerrow.Cells.Add(tc);
            }

            for (int j = 0; j < dt.Rows.Count; j++)
            {
                TableRow tr = new TableRow();
                doctable.RowGroups[1].Rows.Add(tr);
                tr.FontSize = Definition.TableStyle.FontSize;
                tr.FontFamily = Definition.TableStyle.FontFamily;
                // Even indexes use TableRow1Color, so the first data row (j = 0) gets colour 1,
                // the second gets colour 2, and so on alternately.
                if (j % 2 == 0)
                {
                    tr.Background = Definition.TableStyle.TableRow1Color;
                }
                else
                {
                    tr.Background = Definition.TableStyle.TableRow2Color;
                }

                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    Paragraph p = new Paragraph(new Run(dt.Rows[j][i].ToString()));
                    p.KeepTogether = true;

                    tr.Cells.Add(new TableCell(p));
                }
            }

            return doctable;
        }
    }
}
