/*
 * Writes drive items to a semicolon-separated file in three steps that must run in order. First
 * the column list is chosen from the save type, then the file is opened and a General block and
 * header row are written, then group and item rows are added. Items come either from a flat list,
 * where a group row is written whenever the parent group changes, or from a tree walked
 * depth-first over visible elements. The column list and writer are fields shared by every step.
 * Each failure is rethrown with its step's text prepended, so messages read as a chain of steps.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using GalbeVan;
using System.IO;
using System.Text;
using RendaNia;

namespace DCT
{
    /// <summary>
    /// Each public save call rebuilds the column list and opens a new writer, so the fields only
    /// hold state for the save in progress.
    /// </summary>
    public class CSVManager
    {
        /// <summary>
        /// Column order here sets both the header text and the order of fields in every group and
        /// item row.
        /// </summary>
        private List<ColumnHeader> m_columns;
        private TextWriter m_txtWriter;
        /// <summary>
        /// Only used between fields; the leading ";" on every row and in the General block is
        /// written as a literal, so both would need changing to switch separators.
        /// </summary>
        private string m_separatingCharacter = ";";
        /// <summary>
        /// Selects which column marks the group name in group rows: Fault when set, Group
        /// otherwise.
        /// </summary>
        private bool m_IsFaultFile;

        public CSVManager()
        {
        }
        #region enums

        /// <summary>
        /// Member names double as header text through ToString and as the names Enum.Parse looks up
        /// from the column options, so renaming one changes the file header and can make a
        /// configured option fail to parse.
        /// </summary>
        private enum ColumnHeader
        {
            Fault,
            Index,
            Group,
            VariableText,
            Value,
            Default,
            Unit,
            Min,
            Max,
            ID,
            Color,
            Type,
            Signal_Name,
            Symbol,
            LeftRuler,
            RightRuler,
            TopRuler,
            BottomRuler,
            RulerDeltaX,
            RulerDeltaY
        }
        #endregion

        #region csv file creation

        /// <summary>
        /// Both parameter-style types start with Group then Type, so Group always has a column
        /// after it; AddGroupLine relies on that. Any option whose name is not a member of
        /// ColumnHeader makes Enum.Parse throw, which ends up here as a wrapped failure.
        /// </summary>
        private void InitializeColumnNames(SaveAs.Type type)
        {
            try
            {
                m_columns = new List<ColumnHeader>();
                switch (type)
                {
                    case SaveAs.Type.PARAM_CSV:
                    case SaveAs.Type.USER_SET_CSV:
                        #region add columns

                        m_columns.Add(ColumnHeader.Group);

                        Settings.ColumnOption option = null;

                        m_columns.Add(ColumnHeader.Type);

                        // Appends columns one by one for as long as NextColumn returns true, in
                        // the order it hands them out.
                        while (App.Options.ParameterAndValueOptions.NextColumn(out option))
                        {
                            m_columns.Add((ColumnHeader)Enum.Parse(typeof(ColumnHeader), option.Name.ToString()));
                        }
                        break;

                        #endregion add columns
                    case SaveAs.Type.FAULT_CSV:
                        #region add columns
                        m_IsFaultFile = true;
                        m_columns.Add(ColumnHeader.Index);
                        m_columns.Add(ColumnHeader.Fault);
                        m_columns.Add(ColumnHeader.VariableText);
                        m_columns.Add(ColumnHeader.Value);
                        m_columns.Add(ColumnHeader.Unit);

                        break;
                        #endregion add columns
                    default:
                        // Rethrown by the catch below, so the caller sees "Failed to initialize
                        // column names. Only CSV types allowed here."
                        throw new Exception("Only CSV types allowed here.");
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to initialize column names. " + e.Message);
            }
        }

        /// <summary>
        /// Needs m_columns already filled, because the header row is built from it.
        /// </summary>
        private void InitializeCSVDocument(TargetInfo targetInfo, SaveAs.Type type, string filePath)
        {
            try
            {
                // The false argument overwrites any existing file instead of appending to it.
                m_txtWriter = new StreamWriter(filePath, false, Encoding.UTF8);

                #region csv build

                // general information
                m_txtWriter.WriteLine("General:");
                // Every row starts with ";", which leaves the first spreadsheet column empty; item
                // and group rows follow the same layout.
                m_txtWriter.WriteLine(";Name;Value");
                m_txtWriter.WriteLine(";Drive type;" + targetInfo.DriveType);
                m_txtWriter.WriteLine(";Brand;" + targetInfo.Brand);
                m_txtWriter.WriteLine(";MCode;" + targetInfo.MCode);
                m_txtWriter.WriteLine(";Device type;" + targetInfo.DeviceType.ToString());
                m_txtWriter.WriteLine(";Type;" + type.ToString());                                
                m_txtWriter.WriteLine(";Date;" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                m_txtWriter.WriteLine();

                // item information
                m_txtWriter.WriteLine("Items:");

                // Joins the column names with the separator and no trailing one. For a fault file
                // this gives ";Index;Fault;VariableText;Value;Unit" once the leading ";" is added.
                string headers = string.Empty;
                for (int i = 0; i < m_columns.Count; i++)
                {
                    if (i < m_columns.Count - 1)
                    {
                        headers += m_columns[i].ToString() + m_separatingCharacter;
                    }
                    else
                    {
                        headers += m_columns[i].ToString();
                    }
                }

                m_txtWriter.WriteLine(";" + headers);
                AddEmptyLine();

                #endregion csv build
            }
            catch(Exception e)
            {
                throw new Exception("Failed to initialize CSV document. " + e.Message);
            }
        }

        private void AddEmptyLine()
        {
            try
            {
                m_txtWriter.WriteLine();
            }
            catch (Exception e)
            {
                throw new Exception("Failed to add an empty line to the document. " + e.Message);
            }
        }

        /// <summary>
        /// Group rows are written only when the parent differs from the previous item's parent, so
        /// the collection is expected to be ordered by group; a group that reappears after another
        /// one gets a second group row. DummyILO entries produce no output and do not reset the
        /// current group.
        /// </summary>
        private void AddItemsToDocument(ItemCollection itemCollection)
        {
            try
            {
                ItemGroup currentGroup = null;

                for (int i = 0; i < itemCollection.Count; i++)
                {
                    if (itemCollection[i] is DummyILO)
                    {
                        continue;
                    }

                    if (currentGroup != null)
                    {
                        // Only checked after the first item; the first item's parent is cast
                        // without this check.
                        if (!(((ItemListObject)itemCollection[i]).Item.Parent is ItemGroup))
                        {
                            throw new Exception("Invalid Element. ItemGroup expected.");
                        }

                        if ((ItemGroup)((ItemListObject)itemCollection[i]).Item.Parent != currentGroup)
                        {
                            AddGroupLine((ItemGroup)((ItemListObject)itemCollection[i]).Item.Parent);
                            currentGroup = (ItemGroup)((ItemListObject)itemCollection[i]).Item.Parent;
                        }
                    }
                    else
                    {
                        currentGroup = (ItemGroup)((ItemListObject)itemCollection[i]).Item.Parent;
                        AddGroupLine((ItemGroup)((ItemListObject)itemCollection[i]).Item.Parent);
                    }

                    AddLine(((ItemListObject)itemCollection[i]).Item);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to add items to the document. " + e.Message);
            }
        }

        /// <summary>
        /// Recurses depth-first: each visible group writes its own row and then its children. An
        /// invisible group skips its whole subtree. Children that are neither Item nor ItemGroup
        /// are ignored.
        /// </summary>
        private void AddItemsToDocument(ItemGroup rootGroup)
        {
            try
            {
                foreach (Element e in rootGroup.Children)
                {
                    if (!e.Visible)
                    {
                        continue;
                    }

                    if (e is Item)
                    {
                        AddLine((Item)e);
                    }
                    else if (e is ItemGroup)
                    {
                        AddGroupLine((ItemGroup)e);

                        if (((ItemGroup)e).Children.Count > 0)
                        {
                            AddItemsToDocument((ItemGroup)e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to add items to the document. " + e.Message);
            }
        }

        /// <summary>
        /// Builds fields up to and including the group-name column and stops there, so group rows
        /// are shorter than item rows. The row is written on the loop pass after the name column is
        /// reached, which is why a column must follow it. Fault example: Index " 3" gives " 3;",
        /// Fault adds "Name;", and the next pass writes "; 3;Name;".
        /// </summary>
        private void AddGroupLine(ItemGroup parentGroup)
        {
            try
            {
                string s = string.Empty;    
                bool found = false;

                // if this is a fault file, some columns have to be skipped
                if (!m_IsFaultFile)
                {
                    // In parameter files Group is the first column, so the row becomes ";Name;".
                    // An Index column taken from the options comes after Group, so it is never
                    // reached here.
                    foreach (ColumnHeader col in m_columns)
                    {
                        if (found)
                        {
                            m_txtWriter.WriteLine(";" + s);
                            break;
                        }

                        switch (col)
                        {

                            case ColumnHeader.Index:
                                {
                                    string itemIndex = string.Empty;
                                    parentGroup.GetUIIndex(ref itemIndex);
                                    // Assigns rather than appends, which drops any separators
                                    // collected before the Index column.
                                    s = " " + itemIndex + m_separatingCharacter; // extra space causes xls not to interpret as a date..
                                }
                                break;
                            case ColumnHeader.Group:
                                {
                                    s += parentGroup.GroupName + m_separatingCharacter;
                                    found = true;
                                    break;
                                }
                            default:
                                {
                                    s += m_separatingCharacter;
                                }
                                break;
                        }
                    }
                }
                else
                {
                    foreach (ColumnHeader col in m_columns)
                    {
                        if (found)
                        {
                            m_txtWriter.WriteLine(";" + s);
                            break;
                        }
                        switch (col)
                        {

                            case ColumnHeader.Index:
                                {
                                    string itemIndex = string.Empty;
                                    parentGroup.GetUIIndex(ref itemIndex);
                                    s = " " + itemIndex + m_separatingCharacter; // extra space causes xls not to interpret as a date..
                                }
                                break;
                            case ColumnHeader.Fault:
                                {
                                    s += parentGroup.GroupName + m_separatingCharacter;
                                    found = true;
                                    break;
                                }
                            default:
                                {
                                    s += m_separatingCharacter;
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to add group line. " + e.Message);
            }
        }

        /// <summary>
        /// Every field, including the last, ends with the separator, so item rows carry a trailing
        /// ";". Columns not handled here, such as Group and Fault, become empty fields. Fault
        /// example: Index 12, name "Name", value 42, unit V gives "; 12;;Name;42;V;".
        /// </summary>
        private void AddLine(Item item)
        {
            try
            {
                string s = string.Empty;

                foreach (ColumnHeader col in m_columns)
                {
                    switch (col)
                    {
                        case ColumnHeader.Type:
                            s += item.TypeChar + m_separatingCharacter;
                            break;
                        case ColumnHeader.Index:
                            s += " " + item.ItemIndex + m_separatingCharacter; // extra space causes xls not to interpret as a date..
                            break;
                        case ColumnHeader.ID:
                            s += item.ItemID + m_separatingCharacter;
                            break;
                        case ColumnHeader.VariableText:
                            s += item.ItemName + m_separatingCharacter;
                            break;
                        case ColumnHeader.Value:
                            {
                                bool found = false;
                                ConvPairTable convPairTable = null;
                                // Only the first "ConvPairTable" attribute with a nonzero Table is
                                // used, because of the break. Without one, the plain formatted
                                // value is written.
                                foreach (ItemAttribute child in item.Children)
                                {
                                    if (child.Name.Equals("ConvPairTable") && child.Table != 0)
                                    {
                                        // Module is passed as the first lookup argument and Table
                                        // as the second.
                                        int table = Convert.ToInt32(child.Module);
                                        int unit = Convert.ToInt32(child.Table);
                                        if (item.Drive.ConvPairTableStorage.GetConvPairTable(table, unit, ref convPairTable))
                                        {
                                            string str = string.Empty;
                                            int value = 0;
                                            if (!Int32.TryParse(item.ItemValue, out value))
                                            {
                                                s += item.ItemFormattedValue + m_separatingCharacter;
                                            }
                                            else
                                            {
                                                // When the value is not an integer or has no text in
                                                // the table, the formatted value is written instead,
                                                // so the following fields keep their columns.
                                                if (convPairTable.GetText(value, ref str))
                                                {
                                                    // For example a raw value 2 with table text "Stop"
                                                    // is written as "2 = Stop".
                                                    s += item.ItemValue + " = " + str + m_separatingCharacter;
                                                }
                                                else
                                                {
                                                    s += item.ItemFormattedValue + m_separatingCharacter;
                                                }                                                 
                                            }
                                        }
                                        else
                                        {
                                            // A failed table lookup writes a fixed definition text
                                            // in place of the value.
                                            s += EventDefinitionManager.GetDefinitionText("MCC3") + m_separatingCharacter;
                                        }
                                        found = true;
                                        break;
                                    }
                                }

                                if (!found)
                                {
                                    s += item.ItemFormattedValue + m_separatingCharacter;
                                }
                            }
                            break;
                        case ColumnHeader.Default:
                            s += item.ItemFormattedDefault + m_separatingCharacter;
                            break;
                        case ColumnHeader.Unit:
                            s += item.ItemUnit + m_separatingCharacter;
                            break;
                        case ColumnHeader.Min:
                            s += item.ItemMin + m_separatingCharacter;
                            break;
                        case ColumnHeader.Max:
                            s += item.ItemMax + m_separatingCharacter;
                            break;
                        default:
                            s += m_separatingCharacter;
                            break;
                    }
                }
                m_txtWriter.WriteLine(";" + s);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to add line. " + e.Message);
            }
        }

        /// <summary>
        /// Call order matters: the columns must exist before the header is written, and the writer
        /// must exist before rows are added. Flush and Close run only when every step succeeds.
        /// </summary>
        public void SaveToCSV(TargetInfo targetInfo, SaveAs.Type type, string filePath, ItemCollection itemCollection)
        {
            try
            {
                InitializeColumnNames(type);
                InitializeCSVDocument(targetInfo, type, filePath);
                AddItemsToDocument(itemCollection);
                
                m_txtWriter.Flush();
                m_txtWriter.Close();
            }
            catch (Exception e)
            {
                throw new Exception("Failed to save items to CSV. " + e.Message);
            }
        }

        /// <summary>
        /// Same sequence as the collection overload, but the rows come from a recursive walk of the
        /// group tree.
        /// </summary>
        public void SaveToCSV(TargetInfo targetInfo, SaveAs.Type type, string filePath, ItemGroup rootGroup)
        {
            try
            {
                InitializeColumnNames(type);
                InitializeCSVDocument(targetInfo, type, filePath);
                AddItemsToDocument(rootGroup);

                m_txtWriter.Flush();
                m_txtWriter.Close();
            }
            catch (Exception e)
            {
                throw new Exception("Failed to save items to CSV. " + e.Message);
            }
        }
        #endregion csv file creation
    }
}
