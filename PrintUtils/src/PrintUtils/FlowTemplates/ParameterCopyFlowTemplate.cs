/*
 * Builds a flow document holding a three-column table of ID, value and type, with one row per
 * parameter wrapper. The constructor sets the font size and then assigns Parameters, whose
 * write-only setter builds the whole table and appends it to Blocks. System parameters are shaded
 * with the second row color and all others with the first.
 */
using System.Collections.Generic;
using System;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;
using System.Resources;
using System.Windows.Controls;
using GalbeVan;
using RendaNia;
using RendaNia.EventReporting;
using System.Data;
using RendaNia.DocumentTemplate;

namespace PrintUtils.FlowTemplates
{
    /// <summary>
    /// This template contains a header, a footer, a table with column headers and parameter rows
    /// </summary>
    public class ParameterCopyFlowTemplate : DCTBaseFlowDocument
    {
        #region " Constructors "

        /// <summary>
        /// This constructor will create the template at runtime, without additional information
        /// </summary>
        public ParameterCopyFlowTemplate()
            : base()
        {
        }
        /// <summary>
        /// Creates the document from a header and parameters.
        /// </summary>
        public ParameterCopyFlowTemplate(HeaderData header, IList<ParameterDataWrapper> parameters)
            : base( header)
        {
            // This must come before the Parameters assignment, because the setter copies the font
            // size into each row as it builds it.
            Definition.TableStyle.FontSize = 8;
            Parameters = parameters;
        }
        #endregion

        #region " Properties "
        /// <summary>
        /// This property builds a <c>Table</c> from the parameters and adds it to the <c>Blocks</c> property.
        /// </summary>
        private IList<ParameterDataWrapper> Parameters
        {
            set
            {
                // The DataTable only supplies the three column names; each row below adds its
                // cells in the same ID, Value, Type order.
                System.Data.DataTable dataTable = new System.Data.DataTable();
                dataTable.Columns.Add("ID");
                dataTable.Columns.Add("Value");
                dataTable.Columns.Add("Type");

                Table table = ConvertDataTableToTable(dataTable);

                foreach (ParameterDataWrapper wrapper in value)
                {
                    TableRow tr = new TableRow();

                    tr = new TableRow();
                    tr.FontSize = Definition.TableStyle.FontSize;
                    tr.FontFamily = Definition.TableStyle.FontFamily;
                    // System parameters get TableRow2Color and all others get TableRow1Color,
                    // which sets them apart in print.
                    if (wrapper.IsSystemParameter)
                    {
                        tr.Background = Definition.TableStyle.TableRow2Color;
                    }
                    else
                    {
                        tr.Background = Definition.TableStyle.TableRow1Color;
                    }

                    Paragraph p1 = new Paragraph(new Run(wrapper.ValueID.ToString()));
                    p1.KeepTogether = true;
                    TableCell rowCell = new TableCell(p1);
                    rowCell.TextAlignment = TextAlignment.Left;
                    tr.Cells.Add(rowCell);

                    p1 = new Paragraph(new Run(wrapper.IEC_ValueString));
                    p1.KeepTogether = true;
                    rowCell = new TableCell(p1);
                    rowCell.TextAlignment = TextAlignment.Left;
                    tr.Cells.Add(rowCell);

                    p1 = new Paragraph(new Run(wrapper.IEC_TypeString));
                    p1.KeepTogether = true;
                    rowCell = new TableCell(p1);
                    rowCell.TextAlignment = TextAlignment.Left;
                    tr.Cells.Add(rowCell);

                    // Rows go into the first row group of the converted table, which the code
                    // expects to exist.
                    table.RowGroups[0].Rows.Add(tr);
                }
                

                // Each assignment appends one more table; with an empty list the table is still
                // appended, only without rows.
                Blocks.Add(table);
            }

        }
        #endregion
    }
}
