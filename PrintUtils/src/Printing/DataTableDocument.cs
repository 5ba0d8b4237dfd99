using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Data;

namespace Printing
{
    /// <summary>
    /// Defines elements common to all derived print documents.  parameterize the specific creation of certaqin objects.
    /// </summary>
    public abstract class DataTableDocument : FlowDocument
    {
        /// <summary>
        /// Used in render method to set appropriate text size depanding on the resolution
        /// </summary>
        public abstract ReportVisual.PageLayout Theme { get; }
        /// <summary>
        /// attaches graph to a drawing context
        /// </summary>
        /// <param name="graphContext">target context</param>
        /// <param name="topLeft">where to start drawing</param>
        /// <param name="graphId">which graph to render</param>
        public abstract void DrawRow(DrawingContext graphContext, Rect topLeft, int graphId);
        /// <summary>
        /// attaches table to a drawing context
        /// </summary>
        /// <param name="tableContext">target context</param>
        /// <param name="topLeft">where to start drawing</param>
        /// <param name="tableId">which table to render</param>
        public abstract void DrawGrid(DrawingContext tableContext, Rect topLeft, int tableId);
        /// <summary>
        /// Protected constructor
        /// </summary>
        protected DataTableDocument()
            : base()
        {
        }

        /// <summary>
        /// Sets up the columnns of a flowdocument's table
        /// </summary>
        /// <param name="dataTable">DataTable containing all column information for source data</param>
        /// <returns>flowdocument table having all columns in dataTable</returns>
        protected Table CreateTable(DataTable dataTable)
        {
            Table table = new Table();
            table.CellSpacing = 1;
            // With CellSpacing 1 this background shows through the gaps between cells, drawing the
            // grid lines.
            table.Background = Theme.DefaultStyle.TableCaptionBackgroundColor;

            
            // One TableColumn per data column, so header and data rows line up by index.
            for (int column = 0; column < dataTable.Columns.Count; column += 1)
            {
                TableColumn tableColumn = new TableColumn();
                table.Columns.Add(tableColumn);
            }

            // Provide a TableRowGroup
            table.RowGroups.Add(new TableRowGroup());

            
            // Group 0 holds only the header row and group 1 holds the data rows; the indexes used
            // below depend on this order.
            table.RowGroups.Add(new TableRowGroup());
            // Create the first row of table.
            TableRow tableRow = new TableRow();
            table.RowGroups[0].Rows.Add(tableRow);

            for (int column = 0; column < dataTable.Columns.Count; column += 1)
            {
                // Header styling is set on the row, so every header cell inherits it; setting it
                // inside the loop repeats the same assignment per column.
                tableRow.FontSize = Theme.DefaultStyle.TableFontSizeName;
                tableRow.FontWeight = FontWeights.Bold;
                tableRow.FontFamily = Theme.DefaultStyle.DatapointFont;
                Paragraph paragraphSource = new Paragraph(new Run(dataTable.Columns[column].ColumnName));
                paragraphSource.KeepTogether = true;
                TableCell sourceCell = new TableCell(paragraphSource);
                sourceCell.TextAlignment = TextAlignment.Center;
                tableRow.Cells.Add(sourceCell);
            }



            // Iterate over the rows of data set and print out column data.
            for (int row = 0; row < dataTable.Rows.Count; row += 1)
            {
                tableRow = new TableRow();
                table.RowGroups[1].Rows.Add(tableRow);

                tableRow.FontSize = Theme.DefaultStyle.TableFontSizeName;
                tableRow.FontFamily = Theme.DefaultStyle.DatapointFont;

                // Alternate the row colors.
                if (row % 2 == 0)
                {
                    tableRow.Background = Theme.DefaultStyle.TableRowBackgroundColor;
                }
                else
                {
                    tableRow.Background = Theme.DefaultStyle.TableColumnBackgroundColor;
                }


                for (int column = 0; column < dataTable.Columns.Count; column += 1)
                {
                    Paragraph paragraphs = null;
                    // Only columns typed as a WPF Color become swatches; any other type, including
                    // a Color stored as text, prints its ToString value.
                    if (dataTable.Columns[column].DataType != typeof(System.Windows.Media.Color))
                    {
                        paragraphs = new Paragraph(new Run(dataTable.Rows[row][column].ToString()));
                    }
                    else
                    {
                        // The Color's ToString form, such as "#FFFF0000", is parsed back into a
                        // brush; a DBNull value gives an empty string and makes ConvertFromString
                        // throw.
                        BrushConverter converter = new BrushConverter();
                        // Five spaces give the run a width so its background shows as a colour
                        // swatch.
                        Run run = new Run("     ");
                        run.Background = (Brush)(converter.ConvertFromString(dataTable.Rows[row][column].ToString()));
                        paragraphs = new Paragraph(run);
                    }

                    // Keeps a cell's text from splitting across a page break.
                    paragraphs.KeepTogether = true;
                    tableRow.Cells.Add(new TableCell(paragraphs));

                }
            }
            return table;
        }
    }
}
