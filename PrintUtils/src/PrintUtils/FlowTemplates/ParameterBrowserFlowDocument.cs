/*
 * Builds a landscape flow document that lists items in a table, with rows for their parent groups
 * placed before them. The constructor sets the table font size, swaps page width and height, maps
 * each requested column name onto a ColumnHeader by name and passes the result to CreateTable. The
 * finished table is appended to Blocks through the write-only ParameterTable setter. CreateTable
 * walks the items in order, and whenever an item's parent group differs from the previous item's,
 * AddGroupLine asks GetGroupsToPrint for that group and its unprinted ancestors, outermost first,
 * and adds one AddGroup row for each before the AddLine row of the item. The printedGroups list is
 * shared by all these calls and decides which ancestors are skipped.
 */
using System.Collections.Generic;
using System;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;
using System.Resources;
using System.Reflection;
using System.Windows.Controls;
using GalbeVan;
using RendaNia;
using RendaNia.EventReporting;
using System.Data;
using RendaNia.DocumentTemplate;

namespace PrintUtils.FlowTemplates
{
    using ColumnHeader = DocumentTemplate.ColumnHeader;

    /// <summary>
    /// This template contains a header, a footer, a table with column headers and parameter rows
    /// </summary>
    public class ParameterBrowserFlowDocument : DCTBaseFlowDocument
    {
        #region " Constructors "

        /// <summary>
        /// This constructor will create the template at runtime, without additional information
        /// </summary>
        public ParameterBrowserFlowDocument()
            : base()
        {
        }
        /// <summary>
        /// Creates the document from a header, parameters and columns.
        /// </summary>
        public ParameterBrowserFlowDocument(HeaderData header, List<Item> items, IList<ColumnName> columns)
            : base(header)
        {
            // This is set before CreateTable runs because AddLine and AddGroup copy the font size
            // into every row they build; the next step swaps width and height, so a page 800 wide
            // and 1100 high becomes 1100 wide and 800 high.
            Definition.TableStyle.FontSize = 8;

            //Reverse pagesize...
            Definition.PageSize = new System.Windows.Size(Definition.PageSize.Height , Definition.PageSize.Width);

            List<ColumnHeader> headers = new List<ColumnHeader>();
            ColumnHeader temp;
            // Enum.Parse matches by member name, so every ColumnName must have a ColumnHeader
            // member with the same name, or an ArgumentException ends the constructor; the list
            // order becomes the column order.
            foreach (RendaNia.ColumnName name in columns)
            {
                temp = (ColumnHeader)System.Enum.Parse(typeof(ColumnHeader), name.ToString());
                headers.Add(temp);
            }

            // Assigning the property appends the table to Blocks; there is no getter to read it
            // back.
            ParameterTable = CreateTable(items, headers);
        }
        #endregion

        #region " Properties "
        /// <summary>
        /// This property adds a <c>Table</c> object to the <c>Blocks</c> property.
        /// The block takes an XAML <c>Table</c> as input.
        /// </summary>
        private Table ParameterTable
        {
            set
            { 
                // Each assignment appends another block and nothing earlier is replaced.
                Blocks.Add(value);
            }

        }
        #endregion

        #region " Public and protected methods "
        /// <summary>
        /// This method creates a <c>Table</c> with one column per header and a row for each item,
        /// preceded by rows for the groups of the item that are not printed yet.
        /// </summary>
        /// <param name="items">The items to list in the table.</param>
        /// <param name="headers">The columns of the table.</param>
        /// <returns>A <c>Table</c> containing the groups and items.</returns>
        public Table CreateTable(List<Item> items, List<ColumnHeader> headers)
        {
            // Create the DataTable
            System.Data.DataTable dataTable = new System.Data.DataTable();
            // The DataTable only carries column names and no rows; the Table converted from it
            // must have its columns in header order and a first row group, because the width loop
            // and the row loop below index into both.
            foreach (ColumnHeader header in headers)
            {
                dataTable.Columns.Add(header.ToString());
            }

            Table table = ConvertDataTableToTable(dataTable);

            // Only the VariableText column (150) and the Help column (250) get fixed widths; all
            // other columns keep the width the conversion gave them.
            for (int index = 0;index < headers.Count; index++)
            {
                if (headers[index] == ColumnHeader.VariableText)
                {
                    table.Columns[index].Width = new System.Windows.GridLength(150);
                }
                else if (headers[index] == ColumnHeader.Help)
                {
                    table.Columns[index].Width = new System.Windows.GridLength(250);
                }
            }

            // A new run of group rows starts whenever the parent changes; for items whose parents
            // are A, A, B, the rows for A come before item 1, none before item 2, and the rows for
            // B before item 3. The direct group is printed again if it returns later, while its
            // ancestors are printed only once.
            ItemGroup  printedGroup = null;      //one level up group must be printed always, other objects only if group is not printed earlier....
            List<ItemGroup> printedGroups = new List<ItemGroup>();
            for (int i = 0; i < items.Count; i++)
            {
                if (printedGroup != null)
                {
                    if ((ItemGroup)items[i].Parent != printedGroup)
                    {
                        AddGroupLine((ItemGroup)items[i].Parent, printedGroups, headers, table.RowGroups[0]);
                        printedGroup = (ItemGroup)items[i].Parent;
                    }
                }
                else
                {
                    // The first item always gets its group rows, since there is no previous group
                    // to compare with; each item's Parent is cast to ItemGroup here.
                    printedGroup = (ItemGroup)items[i].Parent;
                    AddGroupLine((ItemGroup)items[i].Parent, printedGroups, headers, table.RowGroups[0]);
                }

                // The item row is added after any group rows, so each group heading sits directly
                // above its items.
                table.RowGroups[0].Rows.Add(AddLine(items[i], headers));

            }
            return table;
        }

        /// <summary>
        /// Adds one row for the group and for each of its ancestors that is not in printedGroups,
        /// outermost first, and then records them all as printed.
        /// </summary>
        public void AddGroupLine(ItemGroup parentGroup, List<ItemGroup> printedGroups, List<ColumnHeader> headers, TableRowGroup group)
        {
            List<ItemGroup> groups = new List<ItemGroup>();
            GetGroupsToPrint(parentGroup, out groups, ref printedGroups);
            

            for (int j = 0; j < groups.Count; j++)
            {
                // The count passed runs down from the number of groups to 1; for three groups the
                // rows get 3, 2 and 1.
                group.Rows.Add(AddGroup(groups[j], groups.Count - j, headers));
            }
            // Groups are recorded only after their rows are added, so later calls stop climbing at
            // any of them.
            foreach (ItemGroup group2 in groups)
            {
                printedGroups.Add(group2);
            }       
        }
        #endregion


        #region " Private methods "

        private TableRow AddLine(Item item, List<ColumnHeader> headers)
        {
            // Item rows use TableRow1Color and group rows use TableRow2Color, which sets the two
            // kinds apart; one cell is added per header in header order, and headers without a
            // case get an empty cell.
            TableRow tr = new TableRow();

            tr = new TableRow();
            tr.FontSize = Definition.TableStyle.FontSize;
            tr.FontFamily = Definition.TableStyle.FontFamily;
            tr.Background = Definition.TableStyle.TableRow1Color;

            //For each header, check value
            string cellValue;
            foreach (ColumnHeader header in headers)
            {
                cellValue = string.Empty;

                switch (header)
                {
                    case ColumnHeader.Index:
                        // The leading space matches the one that AddGroup puts before a group's
                        // index.
                        cellValue = " " + item.ItemIndex;
                        break;
                    case ColumnHeader.VariableText:
                        cellValue = item.ItemName;
                        break;

                    // Takes the first child attribute named "ConvPairTable" whose Table is not
                    // empty; Module and Table must convert to integers. When the table is found
                    // and ItemValue parses as an integer that it knows, the cell shows both, e.g.
                    // value "2" with text "Off" gives "2 = Off". When the table is not found, the
                    // cell shows the MCC3 definition text.
                    case ColumnHeader.Value:
                        {
                            bool foundConvPair = false;
                            ConvPairTable cPTable = null;   //tables can be set uninitialized.....

                            foreach (Element child in item.Children)
                            {
                                if (((ItemAttribute)child).Name.Equals("ConvPairTable"))
                                {
                                    if (((ItemAttribute)child).Table.ToString() != "")
                                    {
                                        int module = Convert.ToInt32(((ItemAttribute)child).Module);
                                        int table = Convert.ToInt32(((ItemAttribute)child).Table); 

                                        if (item.Drive.ConvPairTableStorage.GetConvPairTable(module, table,
                                                                                             ref cPTable))
                                        {
                                            int key = 0;

                                            if (Int32.TryParse(item.ItemValue, out key))
                                            {
                                                if (cPTable.GetText(key, ref cellValue))
                                                {
                                                    cellValue = item.ItemValue + " = " + cellValue;
                                                }
                                            }
                                        }
                                        else
                                            cellValue = EventDefinitionManager.GetDefinitionText(
                                                EventDefinitionManager.DefinitionKey.MCC3);

                                        // Once a matching attribute is found, the formatted value
                                        // is not used, even if the number or the key lookup
                                        // failed.
                                        foundConvPair = true;

                                        break;
                                    }
                                }
                            }

                            // Reached when no child is a "ConvPairTable" attribute with a
                            // non-empty table, and then the plain formatted value is shown.
                            if (!foundConvPair)
                            {
                                cellValue = item.ItemFormattedValue;
                            }
                        }
                        break;                  
                        
                    case ColumnHeader.Default:
                        cellValue = item.ItemFormattedDefault;
                        break;
                            
                    case ColumnHeader.Unit:
                        cellValue = item.ItemUnit;
                        break;
                            
                    case ColumnHeader.Min:
                        cellValue = item.ItemMin;
                        break;
                            
                    case ColumnHeader.Max:
                        cellValue = item.ItemMax;
                        break;
                            
                    case ColumnHeader.ID:
                        string strID = string.Empty;
                        // A failed conversion is logged as an error event and the cell stays
                        // empty, so the row is still built.
                        try
                        {
                            strID = System.Convert.ToString(item.ItemID);
                        }
                        catch(Exception except)
                        {
                            EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText(EventDefinitionManager.DefinitionKey.US2) + EventDefinitionManager.FormatException(except.Message),DCTEvent.EventType.ERROR));
                        }
                        cellValue = strID;
                        break;
                            
                    case ColumnHeader.Help:
                        cellValue = item.GetItemHelp();
                        break;
                               
                    default:
                        break;
                }

                // KeepTogether stops the cell text from being split across a page break.
                Paragraph p1 = new Paragraph(new Run(cellValue));
                p1.KeepTogether = true;
                TableCell rowCell = new TableCell(p1);
                rowCell.TextAlignment = TextAlignment.Left;
                tr.Cells.Add(rowCell);
            }

            return tr;
        }


        /// <summary>
        /// Recursive!
        /// </summary>
        private void GetGroupsToPrint(ItemGroup group, out List<ItemGroup> groups, ref List<ItemGroup> printedGroups)
        {
            // Climbs the Parent chain while the parent exists and is not yet printed, and builds
            // the list outermost first, ending with the group itself. For Root > A > B with
            // nothing printed it returns [Root, A, B]; if A is already printed it returns only [B]
            // and does not look past A.
            groups = new List<ItemGroup>();
            if (group.Parent != null && !printedGroups.Contains((ItemGroup)group.Parent ))
            {
                List<ItemGroup> groups2;
                GetGroupsToPrint((ItemGroup)group.Parent , out groups2, ref printedGroups);
                foreach(ItemGroup groupToAdd in groups2)
                {
                    groups.Add(groupToAdd);
                }
            }
            groups.Add(group);
        }

        private TableRow AddGroup(ItemGroup parentGroup, int groupAmount, List<ColumnHeader> headers)
        {

            // Group rows fill only the Index and VariableText columns; every other column gets an
            // empty cell so that the row still has one cell per header.
            TableRow tr = new TableRow();

            tr = new TableRow();
            tr.FontSize = Definition.TableStyle.FontSize;
            tr.FontFamily = Definition.TableStyle.FontFamily;
            tr.Background = Definition.TableStyle.TableRow2Color;

            //For each header, check value
            string cellValue;
            foreach (ColumnHeader header in headers)
            {
                cellValue = string.Empty;

                switch (header)
                {
                    case ColumnHeader.Index:
                        string index = string.Empty;
                        // HasPathFlag writes the group's index into the string passed by ref, and
                        // the text is shown with the same leading space as item indexes.
                        parentGroup.HasPathFlag(ref index);
                        cellValue = " " + index;
                        break;
                       
                    case ColumnHeader.VariableText:
                        cellValue = parentGroup.GroupName;
                        break;
                               
                    default:
                        break;
                }

                Paragraph p1 = new Paragraph(new Run(cellValue));
                p1.KeepTogether = true;
                TableCell rowCell = new TableCell(p1);
                rowCell.TextAlignment = TextAlignment.Left;
                tr.Cells.Add(rowCell);
            }

            return tr;
        }

        #endregion
    }
}
