/*
 * Writes drive parameter exports as semicolon-separated text appended to a file, taking rows from
 * a list of UI parameter cells, a tree of item groups, or a DataTable. Each public Export call
 * follows one order: SetColumns picks the column list for the save kind (the DataTable path skips
 * it), WriteHeader opens the writer and writes the metadata block and column line, a WriteContent
 * overload writes group and item rows, then the writer is flushed and closed. The columns, writer
 * and isCodesys fields carry state between these steps, so one instance runs one export at a time.
 * Failures are rethrown as plain exceptions with the inner message appended.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;

namespace App.Drives {
    public class ItemExporter {
        /// <summary>
        /// Ordered column list built by SetColumns; WriteHeader, WriteGroup and WriteItem each walk
        /// it in the same order, so header cells and row cells line up by position.
        /// </summary>
        private List<ColumnHeader> columns;
        /// <summary>
        /// Opened by WriteHeader and closed by the Export overload that called it; the WriteContent
        /// and Write helpers assume it is open.
        /// </summary>
        private TextWriter writer;
        /// <summary>
        /// Set for the CODESYS save kind; WriteGroup reads it to let the Fault column also take the
        /// group name.
        /// </summary>
        private bool isCodesys = false;

        /// <summary>
        /// Cell delimiter for every line; text containing it is rewritten with spaces in
        /// TableToText and in help text so cells stay aligned.
        /// </summary>
        private string separator = ";";

        #region Export

        /// <summary>
        /// Rebuilds the column list for a save kind. CODESYS uses a fixed five-column layout.
        /// CONVERTER starts with ID and Fault, then appends one column per configured option by
        /// exact enum-name match, so an option name that is not a ColumnHeader member makes
        /// Enum.Parse throw and the export fails. Any other kind throws, and the catch below wraps
        /// that error again.
        /// </summary>
        private void SetColumns(DriveSaver.SaveFileKind kind) {
            try {
                columns = new List<ColumnHeader>();
                switch (kind) {
                    case DriveSaver.SaveFileKind.CODESYS:
                        this.isCodesys = true;
                        this.columns.Add(ColumnHeader.ID);
                        this.columns.Add(ColumnHeader.Type);
                        this.columns.Add(ColumnHeader.Group);
                        this.columns.Add(ColumnHeader.Signal_Name);
                        this.columns.Add(ColumnHeader.Symbol);
                        break; 
                    case DriveSaver.SaveFileKind.CONVERTER:
                        this.columns.Add(ColumnHeader.ID);
                        DCT.Settings.ColumnOption columnOption = null;
                        this.columns.Add(ColumnHeader.Fault);
                        // NextColumn yields configured options until it returns false; nothing
                        // here filters repeats, so a repeated option becomes a repeated column.
                        while (AppSettings.AppConfig.ParameterAndValueOptions.NextColumn(out columnOption))
                        {
                            this.columns.Add((ColumnHeader)System.Enum.Parse(typeof(ColumnHeader), columnOption.Name.ToString()));
                        }
                        // Signal_Name is added only when the options did not supply Symbol, so a
                        // layout without Symbol still ends with Signal_Name.
                        if (!this.columns.Contains(ColumnHeader.Symbol))
                        {
                            this.columns.Add(ColumnHeader.Signal_Name);
                        }
                        break;
                    default:
                        // The catch below wraps this, so the message appears twice in the rethrown
                        // exception.
                        throw new System.Exception("Error when setting Group placeholder.");
                }
            } catch (System.Exception e) {
                throw new System.Exception("Error when setting Group placeholder - " + e.Message);
            }
        }

        /// <summary>
        /// Opens the file in append mode with UTF-8, so an existing file keeps its content and this
        /// export follows it. It then writes the fixed metadata lines, a blank line, the
        /// "Parameter" marker and the column line.
        /// </summary>
        private void WriteHeader(GalbeVan.TargetInfo targetInfo,
                                 DriveSaver.SaveFileKind kind,
                                 string path) {
            try {
                this.writer = new StreamWriter(path, true, System.Text.Encoding.UTF8);                
                this.writer.WriteLine("EasyDriveTool");
                this.writer.WriteLine("DriveParameter");
                this.writer.WriteLine("Device: " + targetInfo.DriveType);
                this.writer.WriteLine("Brand: " + targetInfo.Brand);
                this.writer.WriteLine("MCode: " + targetInfo.MCode);
                this.writer.WriteLine("Device Type: " + targetInfo.DeviceType);
                this.writer.WriteLine("Export info: " + kind);
                // The time part uses hyphens instead of colons.
                this.writer.WriteLine("Created: " + string.Format("{0:yyyy-MM-dd HH-mm-ss}", System.DateTime.Now));

                this.writer.WriteLine();
                this.writer.WriteLine("Parameter");
                string columnnames = string.Empty;
                // The column line is skipped when no column list exists, as for the DataTable
                // overload on an instance that never ran SetColumns.
                if (this.columns != null) {
                    // Joins names with the separator and no trailing one: columns ID, Type, Group
                    // give "ID;Type;Group". The line is written as ";ID;Type;Group" because every
                    // row starts with an empty first cell.
                    for (int i = 0; i < this.columns.Count; i++) {
                        if (i < this.columns.Count - 1) {
                            columnnames = columnnames + this.columns[i] + separator;
                        } else {
                            columnnames += this.columns[i];
                        }
                    }
                    this.writer.WriteLine(separator + columnnames);
                }
                this.WriteInfoHeader();
            } catch (System.Exception o) {
                throw new System.Exception("Error while exporting info."
                                           + o.Message);
            }
        }

        /// <summary>
        /// Writes the blank line that separates the header block from the rows.
        /// </summary>
        private void WriteInfoHeader() {
            try { 
                this.writer.WriteLine();
            } catch (System.Exception d) {
                throw new System.Exception("Error while exporting infoheader."
                                           + d.Message);
            }
        }

        /// <summary>
        /// Writes the whole table as the single line built by TableToText; the table's own column
        /// names form its header, and the column list is not used.
        /// </summary>
        private void WriteContent(System.Data.DataTable table) {

            //Column names

            this.writer.WriteLine(this.TableToText(table));
        }

        /// <summary>
        /// Builds one string holding the header and then every row. Cells are joined by the
        /// separator, and the last cell of the header and of each row is followed by a tab instead,
        /// so tabs, not line breaks, mark row ends. Inside a cell the separator, tabs and
        /// Environment.NewLine sequences become spaces. Example: columns A, B and one row ("x;y",
        /// "z") give "A;B\tx y;z\t".
        /// </summary>
        private string TableToText(System.Data.DataTable table) {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < table.Columns.Count; i++) {
                (stringBuilder.Append(table.Columns[i].ColumnName)).Append((i == table.Columns.Count - 1) ? "\t" : separator);
            }
            foreach (System.Data.DataRow datarow in table.Rows) {
                for (int j = 0; j < table.Columns.Count; j++) {
                    (stringBuilder.Append(datarow[j].ToString().Replace(separator, " ")
                                          .Replace("\t", System.Environment.NewLine).Replace(System.Environment.NewLine, " "))).Append((j == table.Columns.Count - 1) ? "\t" : separator);

                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Writes rows for the UI cells in display order, skipping EmptyParameterCell entries and
        /// treating every other entry as a ParameterCell whose item has an ItemGroup parent. A
        /// group row is written before the first item and whenever the parent differs from the
        /// previous item's. A run of items under one group therefore shares one group row, while a
        /// group that reappears after another gets a second row.
        /// </summary>
        private void WriteContent(System.Windows.Controls.ItemCollection items) {
            try {
                GalbeVan.ItemGroup itemGroup = null;
                for (int i = 0; i < items.Count; i++) {
                    if (!(items[i] is EmptyParameterCell)) {
                        if (itemGroup != null) {
                            // After the first item, a parent that is not an ItemGroup aborts the
                            // export; for the first item the parent is only cast, which throws for
                            // a non-group as well.
                            if (!(((GalbeVan.Element)((ParameterCell)items[i]).Item).Parent is GalbeVan.ItemGroup)) {
                                throw new System.Exception("Error while exporting info.");
                            }
                            if (((GalbeVan.Element)((ParameterCell)items[i]).Item).Parent != itemGroup) {
                                this.WriteGroup((GalbeVan.ItemGroup)((GalbeVan.Element)((ParameterCell)items[i]).Item).Parent);
                                itemGroup = (GalbeVan.ItemGroup)((GalbeVan.Element)((ParameterCell)items[i]).Item).Parent;
                            }
                        } else {
                            itemGroup = (GalbeVan.ItemGroup)((GalbeVan.Element)((ParameterCell)items[i]).Item).Parent;
                            this.WriteGroup((GalbeVan.ItemGroup)((GalbeVan.Element)((ParameterCell)items[i]).Item).Parent);
                        }
                        this.WriteItem(((ParameterCell)items[i]).Item);
                    }
                }
            } catch (System.Exception o) {
                throw new System.Exception("Error while exporting info." + o.Message);
            }
        }

        /// <summary>
        /// Writes a group's subtree depth-first: each visible child, or hidden child forced into
        /// export, becomes an item row, or a group row followed by that group's own children. The
        /// group passed in gets no row of its own, and children that are neither Item nor ItemGroup
        /// are skipped.
        /// </summary>
        private void WriteContent(GalbeVan.ItemGroup group) {
            try {
                foreach (GalbeVan.Element element in ((GalbeVan.Element)group).Children) {
                    if (!element.Visible && !element.IsExportForced()) {
                        continue;
                    }
                    if (element is GalbeVan.Item) {
                        this.WriteItem((GalbeVan.Item)element);
                    } else if (element is GalbeVan.ItemGroup) {
                        this.WriteGroup((GalbeVan.ItemGroup)element);
                        // Recursion happens only for non-empty groups; an empty group still gets
                        // its row.
                        if (element.Children.Count > 0) {
                            this.WriteContent((GalbeVan.ItemGroup)element);
                        }
                    }
                }
            } catch (System.Exception e) {
                throw new System.Exception("Error while exporting info." + e.Message);
            }
        }

        /// <summary>
        /// Builds a group row by adding one empty cell per column until the group-name slot, then
        /// writes the row on the next iteration and returns, so no cells follow the name. If the
        /// slot is the last column, or the layout has no slot column, the loop ends with nothing
        /// written. Example for the CODESYS layout ID, Type, Group, Signal_Name, Symbol: ID and
        /// Type add ";" each, Group adds the name, and at Signal_Name the line ";;;Name;" is
        /// written.
        /// </summary>
        private void WriteGroup(GalbeVan.ItemGroup group) {
            try {
                string text = string.Empty;
                bool flag = false;
                foreach (ColumnHeader columnHeader in this.columns) {
                    if (flag) {
                        this.writer.WriteLine(separator + text);
                        return;
                    }
                    // In CODESYS mode the group name goes into the Fault or Group column slot,
                    // whichever comes first; otherwise it goes into the Group column.
                    if (!this.isCodesys) {
                        switch (columnHeader) {
                            // Assignment rather than append: cells built for earlier columns are
                            // dropped and the row restarts with a tab and the element's parameter
                            // name, whatever GetParaName returns. This tab is written as-is,
                            // unlike in WriteItem.
                            case ColumnHeader.Index:
                                string sParaName = System.String.Empty;
                                bool ret = ((GalbeVan.Element)group).GetParaName(ref sParaName);
                                text = "\t" + sParaName + separator;
                                break;
                            case ColumnHeader.Group:
                                text = text + group.GroupName + separator;
                                flag = true;
                                break;
                            default:
                                text += separator;
                                break;
                        }
                    } else {
                        switch (columnHeader) {
                            case ColumnHeader.Index:
                                string sParaName = System.String.Empty;
                                bool ret = ((GalbeVan.Element)group).GetParaName(ref sParaName);
                                text = "\t" + sParaName + separator;
                                break;
                            case ColumnHeader.Group:
                            case ColumnHeader.Fault:
                                text = text + group.GroupName + separator;
                                flag = true;
                                break;
                            default:
                                text += separator;
                                break;
                        }
                    }
                }                
            } catch (System.Exception groupNameException) {
                throw new System.Exception("Error while exporting info." + groupNameException.Message);
            }
        }

        /// <summary>
        /// Builds one item row with one cell per column in column order, then collapses tabs and
        /// line breaks to spaces and writes it after an empty first cell. Columns without a case
        /// here, such as Fault, Group or Symbol, give an empty cell.
        /// </summary>
        private void WriteItem(GalbeVan.Item item) {
            try {
                string text = string.Empty;
                foreach (ColumnHeader columnHeader in this.columns) {
                    switch (columnHeader) {
                        case ColumnHeader.Index:
                            // The tab marks the index cell only while the row is built; the final
                            // replace turns it into a space.
                            text = text + "\t" + item.ItemIndex + separator;
                            break;
                        case ColumnHeader.VariableText:
                            text = text + item.ItemName + separator;
                            break;
                        // A child attribute named IsMapped with a nonzero Table means the value is
                        // a code, shown with its text from the drive's conversion table. Every
                        // child is cast to ItemAttribute, so a child of another type ends the
                        // export with an exception.
                        case ColumnHeader.Value:
                            bool mapped = false;
                            FlagSet iavt = null;
                            foreach (GalbeVan.Element element in item.Children) {
                                if (((GalbeVan.ItemAttribute)(object)element).Name.Equals("IsMapped")) {
                                    if (((GalbeVan.Element)(GalbeVan.ItemAttribute)(object)element).Table != 0) {
                                        int module = System.Convert.ToInt32(((GalbeVan.Element)(GalbeVan.ItemAttribute)(object)element).Module);
                                        int table = System.Convert.ToInt32(((GalbeVan.Element)(GalbeVan.ItemAttribute)(object)element).Table);
                                        if (item.Drive.ConvPairTableStorage.TryGetTable(module, table, ref iavt)) {
                                            string temp = string.Empty;
                                            int tempInt = 0;
                                            // An unparseable value falls back to 0 for the lookup,
                                            // while the cell still shows the raw ItemValue.
                                            // Example: value "3" with table text "Ramp" gives "3 -
                                            // Ramp;".
                                            int.TryParse(item.ItemValue, out tempInt);
                                            if (iavt.TryGetText(tempInt, ref temp)) {
                                                text = text + item.ItemValue + " - " + temp + separator;
                                            } else
                                                text = text + item.ItemValue + separator;
                                        } else
                                            text = text + TextHelper.Translate("No textfile available.") + separator;
                                        mapped = true;
                                        break;
                                    }
                                }
                            }
                            // This continue moves to the next column, skipping the hidden and
                            // formatted value cases because the mapped cell is already written.
                            if (mapped)
                                continue;
                            // Hidden values get a placeholder instead of the formatted value.
                            if (item.IsValueHidden()) {
                                text += "<No Value>" + separator;
                                break;
                            }
                            text = text + item.ItemFormattedValue + separator;
                            break;
                        case ColumnHeader.Default:
                            text = text + item.ItemFormattedDefault + separator;
                            break;
                        case ColumnHeader.Unit:
                            text = text + item.ItemUnit + separator;
                            break;
                        case ColumnHeader.Min:
                            text = text + item.ItemMin + separator;
                            break;
                        case ColumnHeader.Max:
                            text = text + item.ItemMax + separator;
                            break;
                        case ColumnHeader.ID:
                            text = text + item.ItemID.ToString() + separator;
                            break;
                        case ColumnHeader.Type:
                            text = text + item.TypeChar + separator;
                            break;
                        case ColumnHeader.Help:
                            // Separators inside help text become spaces so the help stays in one
                            // cell.
                            text = text + item.GetHelpText().Replace(separator, " ") + separator;
                            break;
                        default:
                            text += separator;
                            break;
                    }
                }
                // The leading separator gives the empty first cell that matches the header's
                // column line.
                this.writer.WriteLine(separator + text.Replace("\t", System.Environment.NewLine).Replace(System.Environment.NewLine, " "));
            }
            catch (System.Exception forceGroupOptionException) {
                throw new System.Exception("Error while exporting info." + forceGroupOptionException.Message);
            }
        }

        #endregion

        #region API

        /// <summary>
        /// Exports the items shown in a UI list: builds columns, writes the header, writes rows,
        /// then flushes. The inner catch wraps any failure once more, and the finally closes the
        /// writer whether or not the export succeeded, so the file handle is released on error too.
        /// </summary>
        public void Export(GalbeVan.TargetInfo targetInfo,
                           DriveSaver.SaveFileKind kind,
                           string path,
                           System.Windows.Controls.ItemCollection
                               items) {
            try {
                try {
                    this.SetColumns(kind);
                    this.WriteHeader(targetInfo,
                                     kind,
                                     path);
                    this.WriteContent(items);
                    this.writer.Flush();
                }
                catch (System.Exception exception) {
                    throw new System.Exception("Error while exporting info."
                                               + exception.Message);
                }
            } finally {
                // Null only when no writer was ever opened on this instance, for example when
                // SetColumns threw during the first export.
                if (this.writer != null) {
                    this.writer.Close();
                }
            }
        }

        /// <summary>
        /// Same sequence as the list overload, with rows taken from a group tree instead.
        /// </summary>
        public void Export(GalbeVan.TargetInfo targetInfo,
                           DriveSaver.SaveFileKind kind,
                           System.String path,
                           GalbeVan.ItemGroup group) {
            try {
                try {
                    this.SetColumns(kind);
                    this.WriteHeader(targetInfo,
                                     kind,
                                     path);
                    this.WriteContent(group);
                    this.writer.Flush();
                }
                catch (System.Exception exception) {
                    throw new System.Exception("Error while exporting info."
                                               + exception.Message);
                }
            } finally {
                if (this.writer != null) {
                    this.writer.Close();
                }
            }
        }

        /// <summary>
        /// Exports a DataTable without calling SetColumns. The header's column line therefore comes
        /// from the list left by an earlier export on this instance, or is omitted if there is
        /// none, while the table supplies its own column names.
        /// </summary>
        public void Export(GalbeVan.TargetInfo targetInfo,
                           DriveSaver.SaveFileKind kind,
                           System.String path,
                           System.Data.DataTable table) {
            try {
                try {                    
                    this.WriteHeader(targetInfo,
                                     kind,
                                     path);
                    this.WriteContent(table);
                    this.writer.Flush();
                }
                catch (System.Exception exception) {
                    throw new System.Exception("Error while exporting info."
                                               + exception.Message);
                }
            } finally {
                if (this.writer != null) {
                    this.writer.Close();
                }
            }
        }

        /// <summary>
        /// Column identifiers. Their names are written verbatim in the column line and must match
        /// the configured option names for CONVERTER exports; their numeric values are not written
        /// by this class.
        /// </summary>
        private enum ColumnHeader : int {
            Fault = 0,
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
            RulerDeltaY,
            Help
        }
        #endregion
    }
}
