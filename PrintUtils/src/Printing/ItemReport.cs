/*
 * Builds printable flow-document reports: an item table where group header rows come before the
 * items of each group, a three-column parameter table, and a canvas that assembles a chart
 * printout. Both report classes derive from PageHeaderBase and append their finished tables to
 * Blocks. They rely on CreateTable for the columns and at least two row groups, and put every data
 * row in the second one. ChartCanvas draws the header, ruler and coordinate label when it is
 * constructed, so Render only has to place the scaled image.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RendaNia;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GalbeVan;
using System.Data;
using System.Printing;
using System.Windows.Controls.Primitives;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using ColumnHeader = Printing.ItemTable.ColumnHeader;

namespace Printing
{
	public class ItemTableReport : PageHeaderBase
	{
		public ItemTableReport()
		{
		}

		public ItemTableReport(PrintRequest printRequest, List<Item> items, IList<ColumnName> columns) :
			base(printRequest)
		{
			// Set before any row is built, because ItemToTableRow and GroupToTableRow read the
			// font size from this style.
			ReportStyle.DefaultStyle.FontSize = 16;
			// Swapping height and width turns the page sideways, giving the wide item table more
			// horizontal room.
			Theme.PageSize = new Size(Theme.PageSize.Height, Theme.PageSize.Width);
			var headers = new List<ColumnHeader>();
			foreach (var column in columns)
			{
				// Enum.Parse needs each column name to match a ColumnHeader member exactly,
				// including case; an unknown name throws ArgumentException and no table is built.
				var header = (ColumnHeader) Enum.Parse(typeof (ColumnHeader), column.ToString());
				headers.Add(header);
			}

			ReportTable = BuildTable(items, headers);
		}

		/// <summary>
		/// Write-only: each assignment appends another table to Blocks rather than replacing an
		/// earlier one.
		/// </summary>
		private Table ReportTable
		{
			set { Blocks.Add(value); }
		}

		/// <summary>
		/// DataTable columns are added in header order, so table column i always belongs to
		/// ColumnHeaders[i].
		/// </summary>
		public Table BuildTable(List<Item> exportList, List<ColumnHeader> ColumnHeaders)
		{
			var dt = new DataTable();
			foreach (var columnHeader in ColumnHeaders)
			{
				var col = dt.Columns.Add(columnHeader.ToString());
			}

			var table = CreateTable(dt);
			// set column widths
			for (int i = 0; i < ColumnHeaders.Count; i++)
			{
				// Only Value and Unit get fixed widths, of 120 and 45 device-independent pixels;
				// other columns keep the widths CreateTable gave them.
				if (ColumnHeaders[i] == ColumnHeader.Value)
				{
					table.Columns[i].Width = new GridLength(120);
				}
				else if (ColumnHeaders[i] == ColumnHeader.Unit)
				{
					table.Columns[i].Width = new GridLength(45);
				}
			}

			// Example: items A1 and A2 under group A, then B1 under group B, with A and B both
			// under root R. A1 emits header rows R then A. A2 adds no header. For B1 the upward
			// walk stops at R, which is already recorded, so only B is added.
			ItemGroup LastGroup = null;
			var NewGroupList = new List<ItemGroup>();
			for (int i = 0; i < exportList.Count; i++)
			{
				// With nothing recorded yet, the first item always emits its full chain of
				// ancestor groups.
				if (LastGroup == null)
				{
					LastGroup = (ItemGroup) exportList[i].Parent;
					AddRowGroups((ItemGroup) exportList[i].Parent, NewGroupList, ColumnHeaders,
						table.RowGroups[1]);
				}
				else if ((ItemGroup)exportList[i].Parent != LastGroup)
				{
					AddRowGroups((ItemGroup) exportList[i].Parent, NewGroupList, ColumnHeaders, table.RowGroups[1]);
					LastGroup = (ItemGroup) exportList[i].Parent;
				}

				// Item rows and group header rows both go into RowGroups[1], so
				// CreateTable must make at least two row groups.
				table.RowGroups[1].Rows.Add(ItemToTableRow(exportList[i], ColumnHeaders));
			}

			return table;
		}

		/// <summary>
		/// Rows are added in Groups order, from the top-most new ancestor down to the item's own
		/// group. For the chain [R, A], R is passed the count 2 and A the count 1.
		/// </summary>
		public void AddRowGroups(ItemGroup group, List<ItemGroup> CompleteExportList, List<ColumnHeader> ColumnHeaders, TableRowGroup Rows)
		{
			var Groups = new List<ItemGroup>();
			FillGroupList(group, ref Groups, ref CompleteExportList);
			for (int i = 0; i < Groups.Count; i++)
			{
				Rows.Rows.Add(GroupToTableRow(Groups[i], Groups.Count - i, ColumnHeaders));
			}

			// Recording the emitted groups makes later upward walks stop at them, so a shared
			// ancestor gets only one header row.
			foreach (var newGroup in Groups)
			{
				CompleteExportList.Add(newGroup);
			}

			return;
		}

		/// <summary>
		/// Produces one right-aligned cell per header, in the same order as the table's columns.
		/// </summary>
		private TableRow ItemToTableRow (Item item, List<ColumnHeader> ColumnHeaders)
		{
			TableRow row = new TableRow();
			row = new TableRow();
			row.FontSize = ReportStyle.DefaultStyle.FontSize;
			row.FontFamily = ReportStyle.DefaultStyle.FontFamily;
			row.Background = ReportStyle.DefaultStyle.PrintTableItemBackground;
			foreach (var header in ColumnHeaders)
			{
				var itemText = string.Empty;
				switch (header)
				{
					case ColumnHeader.Index:
						itemText = "Indexer" + item.ItemIndex;
						break;
					case ColumnHeader.VariableText:
						itemText = item.ItemName;
						break;
					case ColumnHeader.Value:
						// valueSet stays true unless a child attribute named AD06_0 with a nonzero
						// Table is found. Checkbox items never look for one.
						bool valueSet = true;
						ConversionLookup cp = null;
						if (!item.IsCheckboxItem)
						{
							foreach (var attrib in ((Element)item).Children)
							{
								if (((ItemAttribute)attrib).Name.Equals("AD06_0"))
								{
									if (attrib.Table != 0)
									{
										int module = Convert.ToInt32(attrib.Module);
										int table = Convert.ToInt32(attrib.Table);
										// A found table only changes the text when the value
										// parses as an int and has a designation. Otherwise
										// itemText stays empty and the formatted value is used.
										if (((Element)item).Drive.ConvPairTableStorage.TryGetConvPairTable(module, table, ref cp))
										{
											int value = 0;
											if (int.TryParse(item.ItemValue, out value))
											{
												if (cp.TryGetDesignation(value, ref itemText))
												{
													// Example: ItemValue "3" with designation "Off"
													// gives "3", then the localized divider, then "Off".
													itemText = item.ItemValue + Localizer.GetString("Seperator_Divider") + itemText;
												}
											}
										}
										else
										{
											itemText = Localizer.GetString("No_Conversion_Pair_Table");
										}
										valueSet = false;
										// This break leaves the loop over child attributes, not
										// the switch, so only the first qualifying attribute is
										// used.
										break;
									}
								}
							}
						}

						// Falls back to the formatted value when no attribute qualified, or when
						// the lookup produced no text.
						if (valueSet || string.IsNullOrEmpty(itemText))
						{
							itemText = item.ItemFormattedValue;
						}

						break;
					case ColumnHeader.Default:
						itemText = item.ItemFormattedDefault;
						break;
					case ColumnHeader.Unit:
						itemText = item.ItemUnit;
						break;
					case ColumnHeader.Min:
						itemText = item.ItemMin;
						break;
					case ColumnHeader.Max:
						itemText = item.ItemMax;
						break;
					case ColumnHeader.ID:
						var id = String.Empty;
						// Reading ItemID can throw. The error is logged and the cell is left
						// empty, so one bad item does not stop the report.
						try
						{
							id = item.ItemID.ToString();
						}
						catch (Exception e)
						{
							ErrorLog.Write(new LogEntry(Localizer.GetString("Exception_in_Getting") + Localizer.TranslateText(e.Message), LogEntry.LogLevel.Error));
						}
						itemText = id;
						break;
					default:
						itemText = item.ToString();
						break;
				}

				// KeepTogether asks the paginator not to split this paragraph across pages.
				var p = new Paragraph(new Run(itemText));
				p.KeepTogether = true;
				TableCell cell = new TableCell(p);
				cell.TextAlignment = TextAlignment.Right;
				row.Cells.Add(cell);
			}

			return row;
		}
		/// <summary>
		/// Only the Index and VariableText columns get text. Every other column gets an empty cell,
		/// so the row still has one cell per table column.
		/// </summary>
		private TableRow GroupToTableRow(ItemGroup group, int ItemNumber, List<ColumnHeader> ColumnHeaders)
		{
			TableRow row = new TableRow();
			row.FontSize = ReportStyle.DefaultStyle.FontSize;
			row.FontFamily = ReportStyle.DefaultStyle.FontFamily;
			row.Background = ReportStyle.DefaultStyle.PrintTableGroupBackground;
			foreach (var header in ColumnHeaders)
			{
				var itemText = string.Empty;
				switch (header)
				{
					case ColumnHeader.Index:
						string ind = string.Empty;
						// The index text comes back through ind, and the "Indexer" prefix is added
						// whatever TryIndexCross returns.
						var indexingResult = ((Element)group).TryIndexCross(ref ind);
						itemText = "Indexer" + ind;
						break;
					case ColumnHeader.VariableText:
						itemText = group.GroupName;
						break;
				}

				var p = new Paragraph(new Run(itemText));
				p.KeepTogether = true;
				TableCell cell = new TableCell(p);
				cell.TextAlignment = TextAlignment.Right;
				row.Cells.Add(cell);
			}
			return row;
		}

		/// <summary>
		/// Recurses into the parent before adding the group, so target ends up ordered from the
		/// top-most new ancestor down to the group itself. The walk stops at a null parent or at a
		/// parent already in compare. A parent that is not an ItemGroup throws
		/// InvalidCastException.
		/// </summary>
		private void FillGroupList (ItemGroup group, ref List<ItemGroup> target, ref List<ItemGroup> compare)
		{
			if (group.Parent != null)
			{
				if (compare.Contains((ItemGroup)group.Parent) == false)
				{
					FillGroupList((ItemGroup)group.Parent, ref target, ref compare);
				}
			}

			target.Add(group);
		}
	}

	public class ParameterTableReport : PageHeaderBase
	{
		public ParameterTableReport()
		{
		}

		public ParameterTableReport(PrintRequest printRequest, IList<ParameterDataWrapper> parameterData) : base(printRequest)
		{
			ReportStyle.DefaultStyle.FontSize = 14;
			ParameterData = parameterData;
		}

		/// <summary>
		/// Assigning this property builds a complete table and appends it to Blocks. A null list
		/// throws in the foreach.
		/// </summary>
		private IList<ParameterDataWrapper> ParameterData
		{
			set
			{
				var dt = new DataTable();
				var idCol = dt.Columns.Add("ValueID");
				var valueCol = dt.Columns.Add("Value");
				var typeCol = dt.Columns.Add("Type");
				var table = CreateTable(dt);

				foreach (var data in value)
				{
					TableRow row = new TableRow();
					row = new TableRow();
					row.FontSize = ReportStyle.DefaultStyle.FontSize;
					row.FontFamily = ReportStyle.DefaultStyle.FontFamily;
					// System parameters reuse the group-row background so they stand out from
					// ordinary rows.
					if (data.IsSystemParameter)
					{
						row.Background = ReportStyle.DefaultStyle.PrintTableGroupBackground;
					}
					else
					{
						row.Background = ReportStyle.DefaultStyle.PrintTableItemBackground;
					}

					var p = new Paragraph(new Run(data.ValueID.ToString()));
					p.KeepTogether = true;
					TableCell cell = new TableCell(p);
					cell.TextAlignment = TextAlignment.Right;
					row.Cells.Add(cell);

					p = new Paragraph(new Run(data.IEC_ValueString));
					p.KeepTogether = true;
					cell = new TableCell(p);
					cell.TextAlignment = TextAlignment.Right;
					row.Cells.Add(cell);

					p = new Paragraph(new Run(data.IEC_TypeString));
					p.KeepTogether = true;
					cell = new TableCell(p);
					cell.TextAlignment = TextAlignment.Right;
					row.Cells.Add(cell);

					// Like the item report, rows go into the second row group that CreateTable
					// provides.
					table.RowGroups[1].Rows.Add(row);
				}
				Blocks.Add(table);
			}
		}
	}

	public class ChartCanvas
	{
		private PrintLayout _exportHandler;
		private Canvas _screenShotCanvas;

		public ChartCanvas(int ActualWidth, int ActualHeight, string visuMappDisplayName, string visuMappItemName, string visuMappAlias, string htmlLabel)
		{
			Initialize(ActualWidth, ActualHeight, visuMappDisplayName, visuMappItemName, visuMappAlias, htmlLabel);
		}

		private void Initialize(int ActualWidth, int ActualHeight, string visuMappDisplayName, string visuMappItemName, string visuMappAlias, string htmlLabel)
		{
			// The Visualization layout mode draws onto one canvas; this constructor passes null as
			// its second argument.
			_exportHandler = new PrintLayout(PrintLayout.LayoutMode.Visualization, null);
			_screenShotCanvas = new Canvas();
			// The header, ruler and coordinate label are drawn onto the same canvas in this order,
			// before Render adds the image.
			_exportHandler.AddHeaderBlock(ref _screenShotCanvas, visuMappDisplayName, visuMappItemName, visuMappAlias, htmlLabel);
			_exportHandler.AddRuler(ref _screenShotCanvas, null);
			_exportHandler.AddCoordinateLabel(ref _screenShotCanvas, ActualWidth, ActualHeight);
		}

		public void Render(Image image)
		{
			_exportHandler.PlaceImageScaled(ref _screenShotCanvas, image, true);
		}

		/// <summary>
		/// The width and height come from the layout handler, not from the canvas itself.
		/// </summary>
		public int GetWidth()
		{
			return _exportHandler.GetWidth();
		}

		public int GetHeight()
		{
			return _exportHandler.GetHeight();
		}

		public Canvas Surface
		{
			get { return _screenShotCanvas; }
		}
	}
}
