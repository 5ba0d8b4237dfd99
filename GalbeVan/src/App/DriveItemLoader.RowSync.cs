/*
 * Builds a TextGroup for one group and subgroup pair from the rows returned by
 * dataSource.GetItems, and hands it to the drive's ConvPairTableStorage. Both methods return early
 * when caching is allowed and storage already has the pair. For most protocol types the rows go
 * straight into the group. For the one type that matches a resource value, three passes run over
 * the table. The first fills an added text column through a lookup, the second fills another added
 * column through TryLoadFieldValue, and the last turns each row into an entry before the group is
 * stored. Exceptions are caught and logged rather than passed to the caller.
 */
namespace App
{
    using System;
    using System.Collections;
    using System.Data;

    public partial class DriveItemLoader
    {
        // Methods
        private void SyncDriveRows(int groupNumber, int subGroupNumber, bool useCache, bool mergeValues, Guid datasetId)
        {
            // The first text comes from dataSource.FindItem when a second protocol check matches,
            // and from the protocol's TryReadValue otherwise; SyncRowsBasic has only the
            // TryReadValue route.
            try
            {
                TextGroup textGroup;
                DataTable table;
                DataRow itemRow;
                DataRow row;
                string fieldText;
                DataRow foundRow;
                string valueText;
                DataRow entryRow;
                int rowGroup;
                int rowSubGroup;
                int rowIndex;
                // The group is passed by ref to TryGet, so on a cache hit the stored instance can
                // replace it; on a miss it stays the empty group that the passes below fill.
                textGroup = new TextGroup(groupNumber, subGroupNumber);
                // With useCache false the lookup is skipped entirely, forcing a rebuild and a new
                // Store call.
                if (useCache && this.drive.ConvPairTableStorage.TryGet(groupNumber, subGroupNumber, ref textGroup))
                {
                    return;
                }
                // useCache and datasetId are passed on unchanged to the row query.
                table = this.dataSource.GetItems(groupNumber, subGroupNumber, useCache, datasetId);
                // Other protocol types take the short path. Each row becomes an entry with
                // constant coordinates, its text column as the first text and an empty second
                // text. No columns are added to the table.
                if ((int) this.drive.CommunicationSettings.ProtocolType != ResourceReader.ReadInt32(0xdd5))
                {
                    IEnumerator enumerator4 = table.Rows.GetEnumerator();
                    try
                    {
                        while (enumerator4.MoveNext())
                        {
                            itemRow = (DataRow) enumerator4.Current;
                            textGroup.SetEntry(Convert.ToInt32(itemRow[StringResources.ReadString(0x149e)]), ResourceReader.ReadInt32(0xdd9), ResourceReader.ReadInt32(0xddd), ResourceReader.ReadInt32(0xde1), Convert.ToString(itemRow[StringResources.ReadString(0xbf)]), string.Empty);
                        }
                    }
                    finally
                    {
                        // Disposes the enumerator if it supports IDisposable, as a foreach loop
                        // would, even when SetEntry throws.
                        IDisposable disposable = enumerator4 as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                    // The method returns right after storing, so the enrichment passes below run
                    // only for the matching protocol type.
                    this.drive.ConvPairTableStorage.Store(textGroup);
                    return;
                }
                // The column is added only when missing, so a table that already has it keeps its
                // values for rows the next pass does not overwrite.
                if (!table.Columns.Contains(StringResources.ReadString(0x14a9)))
                {
                    table.Columns.Add(StringResources.ReadString(0x14a9));
                }
                IEnumerator enumerator2 = table.Rows.GetEnumerator();
                try
                {
                    while (enumerator2.MoveNext())
                    {
                        row = (DataRow) enumerator2.Current;
                        // Reset for every row so that TryReadValue starts from an empty text.
                        fieldText = string.Empty;
                        // A row is skipped only when both key columns hold the sentinel text. If
                        // just the first key holds it, groupNumber is written in. For example,
                        // with groupNumber 4, a first key equal to the sentinel and a second key
                        // of "7", the row is read at (4, 7, its index).
                        if ((row[StringResources.ReadString(0x14bc)].ToString() != StringResources.ReadString(0x171)) || (row[StringResources.ReadString(0x14d3)].ToString() != StringResources.ReadString(0x171)))
                        {
                            if (row[StringResources.ReadString(0x14bc)].ToString() == StringResources.ReadString(0x171))
                            {
                                row[StringResources.ReadString(0x14bc)] = groupNumber.ToString();
                            }
                            // Both branches convert the two key columns and the index column with
                            // Convert.ToInt32. A value that is not numeric therefore throws and
                            // ends the whole sync in the catch block, with nothing stored.
                            if ((int) this.drive.CommunicationSettings.ProtocolType == ResourceReader.ReadInt32(0xde5))
                            {
                                foundRow = this.dataSource.FindItem(Convert.ToInt32(row[StringResources.ReadString(0x14bc)]), Convert.ToInt32(row[StringResources.ReadString(0x14d3)]), Convert.ToInt32(row[StringResources.ReadString(0xbf)]), useCache, mergeValues, datasetId);
                                // The text is copied only when the found row's table has that
                                // column. Otherwise the new column stays DBNull, its default after
                                // Columns.Add.
                                if (foundRow.Table.Columns.Contains(StringResources.ReadString(0xbf)))
                                {
                                    row[StringResources.ReadString(0x14a9)] = foundRow[StringResources.ReadString(0xbf)].ToString();
                                }
                            }
                            else if (((DataSource) this.protocol).TryReadValue(this.channelId, Convert.ToInt32(row[StringResources.ReadString(0x14bc)]), Convert.ToInt32(row[StringResources.ReadString(0x14d3)]), Convert.ToInt32(row[StringResources.ReadString(0xbf)]), StringResources.ReadString(0xbf), ref fieldText))
                            {
                                row[StringResources.ReadString(0x14a9)] = fieldText;
                            }
                        }
                    }
                }
                finally
                {
                    IDisposable disposable2 = enumerator2 as IDisposable;
                    if (disposable2 != null)
                    {
                        disposable2.Dispose();
                    }
                }
                // The column must exist before the pass that fills it and before the final pass
                // that reads it, so this addition has to stay ahead of both.
                if (!table.Columns.Contains(StringResources.ReadString(0x14e8)))
                {
                    table.Columns.Add(StringResources.ReadString(0x14e8));
                }
                IEnumerator enumerator3 = table.Rows.GetEnumerator();
                try
                {
                    while (enumerator3.MoveNext())
                    {
                        row = (DataRow) enumerator3.Current;
                        // This checks the table, not the row. When the value-source column is
                        // absent, the whole pass does nothing and the second text stays DBNull for
                        // every row.
                        if (row.Table.Columns.Contains(StringResources.ReadString(0x39)))
                        {
                            valueText = string.Empty;
                            // The key for this pass comes from a different column than in the
                            // first pass, but it gets the same sentinel substitution with
                            // groupNumber.
                            if (row[StringResources.ReadString(0x1509)].ToString() == StringResources.ReadString(0x171))
                            {
                                row[StringResources.ReadString(0x1509)] = groupNumber.ToString();
                            }
                            // A sentinel in the second key column means the raw value-source
                            // column is copied as is, with no lookup. Otherwise the column is set
                            // only when TryLoadFieldValue succeeds.
                            if (row[StringResources.ReadString(0x152e)].ToString() == StringResources.ReadString(0x171))
                            {
                                row[StringResources.ReadString(0x14e8)] = row[StringResources.ReadString(0x39)];
                            }
                            else if (this.TryLoadFieldValue(ref valueText, Convert.ToInt32(row[StringResources.ReadString(0x1509)]), Convert.ToInt32(row[StringResources.ReadString(0x152e)]), Convert.ToInt32(row[StringResources.ReadString(0x39)]), useCache, mergeValues, datasetId))
                            {
                                row[StringResources.ReadString(0x14e8)] = valueText;
                            }
                        }
                    }
                }
                finally
                {
                    IDisposable disposable3 = enumerator3 as IDisposable;
                    if (disposable3 != null)
                    {
                        disposable3.Dispose();
                    }
                }
                IEnumerator enumerator = table.Rows.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        entryRow = (DataRow) enumerator.Current;
                        // The resource defaults are kept only when the table lacks one of the
                        // three key columns.
                        rowGroup = ResourceReader.ReadInt32(0xde9);
                        rowSubGroup = ResourceReader.ReadInt32(0xded);
                        rowIndex = ResourceReader.ReadInt32(0xdf1);
                        if (table.Columns.Contains(StringResources.ReadString(0x14bc)) && (table.Columns.Contains(StringResources.ReadString(0x14d3)) && table.Columns.Contains(StringResources.ReadString(0xbf))))
                        {
                            // When a column exists but its text is not numeric (including DBNull,
                            // which gives an empty string), int.TryParse writes 0 to the out
                            // variable. The coordinate then becomes 0, not the resource default.
                            int.TryParse(entryRow[StringResources.ReadString(0x14bc)].ToString(), out rowGroup);
                            int.TryParse(entryRow[StringResources.ReadString(0x14d3)].ToString(), out rowSubGroup);
                            int.TryParse(entryRow[StringResources.ReadString(0xbf)].ToString(), out rowIndex);
                        }
                        // Convert.ToString turns DBNull into an empty string, so rows whose
                        // lookups failed still give entries with empty texts. The entry-number
                        // column goes through Convert.ToInt32 and must hold a number.
                        textGroup.SetEntry(Convert.ToInt32(entryRow[StringResources.ReadString(0x149e)]), rowGroup, rowSubGroup, rowIndex, Convert.ToString(entryRow[StringResources.ReadString(0x14a9)]), Convert.ToString(entryRow[StringResources.ReadString(0x14e8)]));
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                // An exception in any earlier pass skips this call, so this method stores no group
                // whose passes did not all finish.
                this.drive.ConvPairTableStorage.Store(textGroup);
            }
            catch (Exception exception)
            {
                // The array length and every slot index come from ResourceReader, so the length
                // must cover the largest index or the handler itself throws. string.Concat treats
                // any slot left null as empty.
                object[] values = new object[ResourceReader.ReadInt32(0xdf5)];
                values[ResourceReader.ReadInt32(0xdf9)] = TextFormatter.Localize(StringResources.ReadString(0x1551));
                values[ResourceReader.ReadInt32(0xdfd)] = StringResources.ReadString(0x1468);
                values[ResourceReader.ReadInt32(0xe01)] = groupNumber;
                values[ResourceReader.ReadInt32(0xe05)] = StringResources.ReadString(0x1471);
                values[ResourceReader.ReadInt32(0xe09)] = subGroupNumber;
                values[ResourceReader.ReadInt32(0xe0d)] = StringResources.ReadString(0x147a);
                values[ResourceReader.ReadInt32(0xe11)] = TextFormatter.FormatMessage(exception.Message);
                // The entry carries the drive's name at error level. The exception is not
                // rethrown, so a caller sees a failed sync only through the log or an absent
                // stored group.
                this.WriteLog(new LogEntry(string.Concat(values), this.drive.DriveName, LogEntry.LogLevel.Error));
            }
        }

        /// <summary>
        /// Runs the same cache check, short path and three passes as SyncDriveRows, with two
        /// differences. The first text is always read through the protocol's TryReadValue for
        /// this.channelId, with no FindItem branch. The entry number also comes from a different
        /// column, both in the short path and in the final pass.
        /// </summary>
        private void SyncRowsBasic(int groupNumber, int subGroupNumber, bool useCache, bool mergeValues, Guid datasetId)
        {
            try
            {
                TextGroup textGroup;
                DataTable table;
                DataRow row;
                DataRow row2;
                string fieldText;
                string valueText;
                DataRow entryRow;
                int rowGroup;
                int rowSubGroup;
                int rowIndex;
                textGroup = new TextGroup(groupNumber, subGroupNumber);
                if (useCache && this.drive.ConvPairTableStorage.TryGet(groupNumber, subGroupNumber, ref textGroup))
                {
                    return;
                }
                table = this.dataSource.GetItems(groupNumber, subGroupNumber, useCache, datasetId);
                // The protocol value compared here and the fixed coordinates of the short path
                // come from resource entries of their own, separate from those in SyncDriveRows.
                if ((int) this.drive.CommunicationSettings.ProtocolType != ResourceReader.ReadInt32(0xe19))
                {
                    IEnumerator enumerator4 = table.Rows.GetEnumerator();
                    try
                    {
                        while (enumerator4.MoveNext())
                        {
                            row = (DataRow) enumerator4.Current;
                            textGroup.SetEntry(Convert.ToInt32(row[StringResources.ReadString(0x10c)]), ResourceReader.ReadInt32(0xe1d), ResourceReader.ReadInt32(0xe21), ResourceReader.ReadInt32(0xe25), Convert.ToString(row[StringResources.ReadString(0xbf)]), string.Empty);
                        }
                    }
                    finally
                    {
                        IDisposable disposable = enumerator4 as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                    // Storing and returning here means the column-adding passes below never change
                    // the table for other protocol types.
                    this.drive.ConvPairTableStorage.Store(textGroup);
                    return;
                }
                if (!table.Columns.Contains(StringResources.ReadString(0x14a9)))
                {
                    table.Columns.Add(StringResources.ReadString(0x14a9));
                }
                IEnumerator enumerator2 = table.Rows.GetEnumerator();
                try
                {
                    while (enumerator2.MoveNext())
                    {
                        row2 = (DataRow) enumerator2.Current;
                        fieldText = string.Empty;
                        // Only rows with the sentinel in both key columns go unread; a sentinel in
                        // just the first key is replaced by groupNumber before the read.
                        if ((row2[StringResources.ReadString(0x14bc)].ToString() != StringResources.ReadString(0x171)) || (row2[StringResources.ReadString(0x14d3)].ToString() != StringResources.ReadString(0x171)))
                        {
                            if (row2[StringResources.ReadString(0x14bc)].ToString() == StringResources.ReadString(0x171))
                            {
                                row2[StringResources.ReadString(0x14bc)] = groupNumber.ToString();
                            }
                            // The protocol object is cast to DataSource with no type check, so any
                            // other runtime type throws InvalidCastException on the first row that
                            // gets this far, and the sync is then logged and dropped.
                            if (((DataSource) this.protocol).TryReadValue(this.channelId, Convert.ToInt32(row2[StringResources.ReadString(0x14bc)]), Convert.ToInt32(row2[StringResources.ReadString(0x14d3)]), Convert.ToInt32(row2[StringResources.ReadString(0xbf)]), StringResources.ReadString(0xbf), ref fieldText))
                            {
                                row2[StringResources.ReadString(0x14a9)] = fieldText;
                            }
                        }
                    }
                }
                finally
                {
                    IDisposable disposable2 = enumerator2 as IDisposable;
                    if (disposable2 != null)
                    {
                        disposable2.Dispose();
                    }
                }
                // This column has to exist before the final pass, because that pass reads it for
                // every row whether or not this pass set it.
                if (!table.Columns.Contains(StringResources.ReadString(0x14e8)))
                {
                    table.Columns.Add(StringResources.ReadString(0x14e8));
                }
                IEnumerator enumerator3 = table.Rows.GetEnumerator();
                try
                {
                    while (enumerator3.MoveNext())
                    {
                        row2 = (DataRow) enumerator3.Current;
                        if (row2.Table.Columns.Contains(StringResources.ReadString(0x39)))
                        {
                            valueText = string.Empty;
                            if (row2[StringResources.ReadString(0x1509)].ToString() == StringResources.ReadString(0x171))
                            {
                                row2[StringResources.ReadString(0x1509)] = groupNumber.ToString();
                            }
                            // A sentinel in the second key column copies the value-source column
                            // directly. Other rows keep DBNull unless TryLoadFieldValue succeeds.
                            if (row2[StringResources.ReadString(0x152e)].ToString() == StringResources.ReadString(0x171))
                            {
                                row2[StringResources.ReadString(0x14e8)] = row2[StringResources.ReadString(0x39)];
                            }
                            else if (this.TryLoadFieldValue(ref valueText, Convert.ToInt32(row2[StringResources.ReadString(0x1509)]), Convert.ToInt32(row2[StringResources.ReadString(0x152e)]), Convert.ToInt32(row2[StringResources.ReadString(0x39)]), useCache, mergeValues, datasetId))
                            {
                                row2[StringResources.ReadString(0x14e8)] = valueText;
                            }
                        }
                    }
                }
                finally
                {
                    IDisposable disposable3 = enumerator3 as IDisposable;
                    if (disposable3 != null)
                    {
                        disposable3.Dispose();
                    }
                }
                IEnumerator enumerator = table.Rows.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        entryRow = (DataRow) enumerator.Current;
                        rowGroup = ResourceReader.ReadInt32(0xe29);
                        rowSubGroup = ResourceReader.ReadInt32(0xe2d);
                        // The defaults are replaced only when all three key columns exist, and
                        // TryParse leaves 0 for any text that is not numeric.
                        rowIndex = ResourceReader.ReadInt32(0xe31);
                        if (table.Columns.Contains(StringResources.ReadString(0x14bc)) && (table.Columns.Contains(StringResources.ReadString(0x14d3)) && table.Columns.Contains(StringResources.ReadString(0xbf))))
                        {
                            int.TryParse(entryRow[StringResources.ReadString(0x14bc)].ToString(), out rowGroup);
                            int.TryParse(entryRow[StringResources.ReadString(0x14d3)].ToString(), out rowSubGroup);
                            int.TryParse(entryRow[StringResources.ReadString(0xbf)].ToString(), out rowIndex);
                        }
                        // Empty or failed lookups still give an entry here, because
                        // Convert.ToString maps DBNull to an empty string.
                        textGroup.SetEntry(Convert.ToInt32(entryRow[StringResources.ReadString(0x10c)]), rowGroup, rowSubGroup, rowIndex, Convert.ToString(entryRow[StringResources.ReadString(0x14a9)]), Convert.ToString(entryRow[StringResources.ReadString(0x14e8)]));
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                // This is reached only when every pass has finished without an exception.
                this.drive.ConvPairTableStorage.Store(textGroup);
            }
            catch (Exception exception)
            {
                // The slot indices and the array length come from resource entries of their own,
                // so the order of the message parts follows those values.
                object[] values = new object[ResourceReader.ReadInt32(0xe35)];
                values[ResourceReader.ReadInt32(0xe39)] = TextFormatter.Localize(StringResources.ReadString(0x1551));
                values[ResourceReader.ReadInt32(0xe3d)] = StringResources.ReadString(0x1468);
                values[ResourceReader.ReadInt32(0xe41)] = groupNumber;
                values[ResourceReader.ReadInt32(0xe45)] = StringResources.ReadString(0x1471);
                values[ResourceReader.ReadInt32(0xe49)] = subGroupNumber;
                values[ResourceReader.ReadInt32(0xe4d)] = StringResources.ReadString(0x147a);
                values[ResourceReader.ReadInt32(0xe51)] = TextFormatter.FormatMessage(exception.Message);
                this.WriteLog(new LogEntry(string.Concat(values), this.drive.DriveName, LogEntry.LogLevel.Error));
            }
        }
    }
}
