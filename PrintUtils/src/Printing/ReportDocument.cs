/*
 * Builds a flow document that reports monitoring points, their devices and their signals. It walks
 * the source's item list once, in order, and carries the current point, table, header group and
 * signal counter from one item to the next. A point item adds its description and a coloured
 * separator line. A device item prepares a caption and an empty table. The first visible signal
 * after a device adds that caption and table with a header row. Each visible signal then adds a
 * data row and a spacer row. The columns come from GetPrintableItems.
 */
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

using MultiMonitor.VM;

namespace Printing
{
    /// <summary>
    /// Класс для печати параметров и сигналов пунктов мониторинга на странице выбранного формата
    /// </summary>
    public class ReportDocument : PrintablePage
    {
        readonly IDocumentSource _ObjectVM;

        /// <summary>
        /// The base constructor receives the inverse of isPortrait, not the value itself.
        /// </summary>
        public ReportDocument(PrintRequest request, IDocumentSource source, bool isPortrait,
            Size pageSize)
            : base(request, source, !isPortrait, pageSize)
        {
            _ObjectVM = source;
            HeaderNameInfo = "Информация";
        }

        public override PrintTicket CreatePrintTicket()
        {
            // This changes the shared default style, so every later reader of
            // ReportStyle.DefaultStyle, including both cell helpers below, uses size 15.
            ReportStyle.DefaultStyle.FontSize = 15;
            var result = base.CreatePrintTicket();
            // The list order drives the layout: each signal belongs to the last device seen, and
            // each device belongs to the last point seen.
            var pointsVM = _ObjectVM.GetItems();
            var headers = _ObjectVM.GetPrintableItems();
            PointDataSourceVM pointDataSourceVM = null;
            TableRowGroup headergroup = null;
            int pointcount = 0;
            Table mainTable = null;
            Paragraph paragraphtext = null;

            // Devices and signals that come before any point item are skipped, because
            // pointDataSourceVM is still null.
            for (var i = 0; i < pointsVM.Count; i++)
            {
                if (pointsVM[i] is PointDataSourceVM)
                {
                    pointDataSourceVM = (PointDataSourceVM)pointsVM[i];
                    // Если точка установлена в Видимо
                    if (pointDataSourceVM.IsVisible)
                    {
                        var run = new Run(pointDataSourceVM.Description);
                        var paragraph = new Paragraph(run);
                        paragraph.TextAlignment = TextAlignment.Left;
                        paragraph.Margin = new Thickness(30, 10, 30, 0);
                        paragraph.FontSize = ReportStyle.DefaultStyle.FontSize;
                        paragraph.FontFamily = ReportStyle.DefaultStyle.FontFamily;
                        Blocks.Add(paragraph);
                        // This empty paragraph is drawn as a thin box with a 2-unit border in the
                        // point's colour, acting as a separator line. FontSize 5 keeps it short.
                        var paragraphline = new Paragraph()
                        {
                            Margin = new Thickness(0, 20, 0, 30),
                            BorderBrush = new SolidColorBrush(pointDataSourceVM.Color),
                            BorderThickness = new Thickness(2),
                            FontSize = 5
                        };

                        Blocks.Add(paragraphline);
                    }
                }
                else if (pointsVM[i] is DeviceVm && pointDataSourceVM != null)
                {
                    // Если точка установлена в Видимо
                    if (pointDataSourceVM.IsVisible)
                    {
                        // Resetting the counter makes the next visible signal attach this device's
                        // caption and table. A device with no visible signals therefore leaves no
                        // empty table in the document.
                        pointcount = 0;
                        var pointName = (DeviceVm)pointsVM[i];
                        var run = new Run(string.Format("Устройство: {0}", pointName.DeviceName));
                        paragraphtext = new Paragraph(run) ;
                        paragraphtext.FontSize = ReportStyle.DefaultStyle.FontSize;
                        paragraphtext.FontFamily = ReportStyle.DefaultStyle.FontFamily;
                        paragraphtext.TextAlignment = TextAlignment.Left;
                        paragraphtext.Margin = new Thickness(15);

                        mainTable = new Table();
                        mainTable.BorderBrush = ReportStyle.DefaultStyle.AccentBrush;
                        mainTable.BorderThickness = new Thickness(1);
                        mainTable.Margin = new Thickness(5, 10, 5, 0);
                        mainTable.CellSpacing = 0;
                    }
                }
                else if (pointsVM[i] is SignalVM && pointDataSourceVM != null)
                {
                    //Если точка установлена в Видимо
                    if (pointDataSourceVM.IsVisible)
                    {
                        var sig = (SignalVM)pointsVM[i];

                        if (sig.Visible)
                        {
                            // For example, a device with signals A (hidden), B and C: A is
                            // skipped, B adds the caption, table, header and its row, making
                            // pointcount 1, and C adds only its row.
                            if (pointcount == 0 && mainTable != null)
                            {
                                Blocks.Add(paragraphtext);
                                Blocks.Add(mainTable);
                                headergroup = new TableRowGroup();
                                var firstHeaderRow = new TableRow();
                                firstHeaderRow.FontSize = ReportStyle.DefaultStyle.FontSize;
                                firstHeaderRow.FontFamily = ReportStyle.DefaultStyle.FontFamily;
                                firstHeaderRow.Background = ReportStyle.DefaultStyle.AccentBrush;
                                firstHeaderRow.FontWeight = FontWeights.Bold;

                                // There is one header cell per printable item, in the order
                                // GetPrintableItems returns them, and the data rows follow the
                                // same order.
                                foreach (var header in headers)
                                {
                                    var headercell = GetStandartTableCell(header.ColumnHeaderText);
                                    firstHeaderRow.Cells.Add(headercell);
                                }
                                headergroup.Rows.Add(firstHeaderRow);

                                mainTable.RowGroups.Add(headergroup);
                            }

                            pointcount++;

                            // headergroup stays null until the first header row is created, so a
                            // visible signal seen before that adds nothing.
                            if (headergroup != null)
                            {
                                var businessRow = new TableRow();

                                foreach (var header in headers)
                                {
                                    TableCell businessCell = null;

                                    // Each column kind maps to one signal property. A kind not
                                    // listed here yields no cell, which leaves that row shorter
                                    // than the header row.
                                    switch (header.HeaderType)
                                    {
                                        case PrintLayout.ColumnKind.InSignal:
                                            businessCell = GetStandartTableCell(sig.Symbol, sig.SignalColor);
                                            break;
                                        case PrintLayout.ColumnKind.SignalName:
                                            businessCell = GetStandartTableCell(sig.Name);
                                            break;
                                        case PrintLayout.ColumnKind.SignalTypeName:
                                            businessCell = GetStandartTableCell(sig.TypeText);
                                            break;
                                        case PrintLayout.ColumnKind.SignalValueUnit:
                                            businessCell = GetStandartTableCell(sig.Unit);
                                            break;
                                        case PrintLayout.ColumnKind.SignalMinValue:
                                            businessCell = GetStandartTableCell(sig.MinValue);
                                            break;
                                        case PrintLayout.ColumnKind.SignalMaxValue:
                                            businessCell = GetStandartTableCell(sig.MaxValue);
                                            break;
                                        case PrintLayout.ColumnKind.CursorsRulerLeft:
                                            businessCell = GetStandartTableCell(sig.LeftRuler.Formatted);
                                            break;
                                        case PrintLayout.ColumnKind.CursorsRulerRight:
                                            businessCell = GetStandartTableCell(sig.RightRuler.Formatted);
                                            break;
                                        case PrintLayout.ColumnKind.RulersDeltaX:
                                            businessCell = GetStandartTableCell(sig.RulerDeltaX.Formatted);
                                            break;
                                        case PrintLayout.ColumnKind.RulersY1:
                                            businessCell = GetStandartTableCell(sig.TopRuler);
                                            break;
                                        case PrintLayout.ColumnKind.RulersY2:
                                            businessCell = GetStandartTableCell(sig.BottomRuler);
                                            break;
                                        case PrintLayout.ColumnKind.RulersDeltaY:
                                            businessCell = GetStandartTableCell(sig.RulerDeltaY);
                                            break;
                                    }

                                    if (businessCell != null)
                                    {
                                        businessRow.Cells.Add(businessCell);
                                    }
                                }

                                headergroup.Rows.Add(businessRow);

                                // The spacer spans every column through ColumnSpan =
                                // headers.Count, is filled with the accent brush, and its font
                                // size of 10 sets its height.
                                var spacerRow = new TableRow();
                                spacerRow.FontSize = 10;
                                spacerRow.Background = ReportStyle.DefaultStyle.AccentBrush;
                                spacerRow.Cells.Add(
                                    new TableCell {ColumnSpan = headers.Count});
                                headergroup.Rows.Add(spacerRow);
                            }
                        }
                    }
                }
            }

            // The returned ticket is the base one unchanged; the report content is a side effect,
            // added to this document's Blocks, so repeated calls append the content again.
            return result;
        }

        /// <summary>
        /// This variant draws bold text in the given colour; it is used for the signal symbol
        /// column.
        /// </summary>
        TableCell GetStandartTableCell(string firstTableCell, Color color)
        {
            var result = new TableCell();
            var textRun = new Run(firstTableCell);
            var paragraph =new Paragraph(textRun);
            paragraph.FontSize = ReportStyle.DefaultStyle.FontSize;
            paragraph.FontFamily = ReportStyle.DefaultStyle.FontFamily;
            paragraph.Foreground = new SolidColorBrush(color);
            paragraph.FontWeight = FontWeights.Bold;
            paragraph.Margin = new Thickness(5);
            result.Blocks.Add(paragraph);

            return result;
        }


        /// <summary>
        /// This is the plain variant: default style and a 5-unit margin, with no colour or weight
        /// override.
        /// </summary>
        TableCell GetStandartTableCell(string firstTableCell)
        {
            var result = new TableCell();
            var textRun = new Run(firstTableCell);
            var paragraph = new Paragraph(textRun);
            paragraph.FontSize = ReportStyle.DefaultStyle.FontSize;
            paragraph.FontFamily = ReportStyle.DefaultStyle.FontFamily;
            paragraph.Margin = new Thickness(5);
            result.Blocks.Add(paragraph);

            return result;
        }
    }
}
