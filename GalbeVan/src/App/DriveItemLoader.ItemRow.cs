/*
 * Works out an item's value for a drive by trying several lookups in turn. First it checks a
 * cleaned copy of the item text and may hand the work to column or row fill helpers. Otherwise it
 * looks up a data row, whose columns either give the value directly, give a switch pair to pack
 * into a long, or name another index, subindex and data type to load recursively. Each level of
 * recursion raises initialOffset and is checked against a bound at entry. Any exception is
 * rethrown wrapped with the current item's index, subindex, type and text, so nested failures
 * carry one prefix per level.
 */
using System;
using System.Data;

using GalbeVan;

namespace App
{        
    public partial class DriveItemLoader
    {
        private bool LoadItemRow(ref ItemAttribute retItem, int wIndex, int wSubindex, int dataType, string sItemValue, int initialOffset, 
            bool bViewText, bool bViewFormat, Guid detectedController)
        {
            try
            {
                // Stops the recursion at the end of this method with an exception once
                // initialOffset reaches a value read from resources. The outer catch wraps this
                // exception as well.
                if (initialOffset >= ResourceReader.ReadInt32(4213))
                    throw new Exception(StringResources.ReadString(6008) + wIndex + StringResources.ReadString(164) + wSubindex
                        + StringResources.ReadString(169) + dataType + StringResources.ReadString(6071) + sItemValue + StringResources.ReadString(1));

                // Strips every occurrence of one resource string before the comparisons below.
                // Those comparisons use string ==, so they are ordinal and case-sensitive.
                string conText = sItemValue.Replace(StringResources.ReadString(5202), "");
                if (conText == StringResources.ReadString(5470))
                {
                    if (LanguageHelper.IsBaseDataType(wSubindex))
                    {
                        // If the fill fails, false is returned at once and the config document is
                        // not walked.
                        if (FillItemColumns(ref retItem, wIndex, wSubindex, dataType, bViewText, bViewFormat, detectedController))
                        {
                            if (retItem.Children.Count > 0)
                            {
                                // The first child's value is taken as the file name of a config
                                // document. Each entry of that document then drives up to three
                                // kinds of row updates.
                                string otFileName = ((DriveElement)retItem.Children[0]).Value.ToString();

                                ConfigDocument sdtFile = new ConfigDocument(drive.SDTFormatManager, otFileName);
                                foreach (RecordParser oBitsDescr in sdtFile.Entries)
                                {
                                    int byteIdx = ResourceReader.ReadInt32(4317);
                                    int bitOffset = ResourceReader.ReadInt32(4321);
                                    int bit = ResourceReader.ReadInt32(4325);
                                    // Walks the entry's references from ReferenceCount downward,
                                    // using a step and a lower bound that are both read from
                                    // resources.
                                    for (int idx = oBitsDescr.ReferenceCount; idx > ResourceReader.ReadInt32(4333); idx -= ResourceReader.ReadInt32(4329))
                                    {
                                        oBitsDescr.TryGetReference(idx, ref byteIdx, ref bitOffset);
                                        SyncDriveRows(byteIdx, bitOffset, bViewText, bViewFormat, detectedController);
                                    }
                                    // The fixed position is written only when the entry reports
                                    // one. Mapped positions are walked below in the same downward
                                    // way as references.
                                    if (oBitsDescr.TryGetFixed(ref byteIdx, ref bitOffset, ref bit))
                                    {
                                        StoreSecondaryFormatValue(byteIdx, bitOffset, bit, bViewText, bViewFormat, detectedController);
                                    }
                                    for (int idx = oBitsDescr.MappedCount; idx > ResourceReader.ReadInt32(4341); idx -= ResourceReader.ReadInt32(4337))
                                    {
                                        oBitsDescr.TryGetMapped(idx, ref byteIdx, ref bitOffset, ref bit);
                                        StoreFormatValue(byteIdx, bitOffset, bit, bViewText, bViewFormat, detectedController);
                                    }
                                }
                            }
                            // Returns true even when the item has no children and no document was
                            // read.
                            return true;
                        }
                        return false;
                    }
                    else if (wSubindex == ResourceReader.ReadInt32(4353) || wSubindex == ResourceReader.ReadInt32(4357))
                    {
                        // If the text matches one of these branches but the subindex fits none of
                        // its tests, control falls through to the general row lookup below.
                        return FillItemFromRow(ref retItem, wIndex, wSubindex, dataType, bViewText, bViewFormat, detectedController);
                    }
                }
                else if (conText == StringResources.ReadString(268) || conText == StringResources.ReadString(111)
                    || conText == StringResources.ReadString(5567) || conText == StringResources.ReadString(57)
                    || conText == StringResources.ReadString(6084) || conText == StringResources.ReadString(5630)
                    || conText == StringResources.ReadString(124) || conText == StringResources.ReadString(5518)
                    || conText == StringResources.ReadString(5525))
                {
                    if (wSubindex == ResourceReader.ReadInt32(4361) || wSubindex == ResourceReader.ReadInt32(4365))
                    {
                        return FillItemFromRow(ref retItem, wIndex, wSubindex, dataType, bViewText, bViewFormat, detectedController);
                    }
                }
                else if (conText == StringResources.ReadString(191) || conText == StringResources.ReadString(5586))
                {
                    if (LanguageHelper.IsBaseDataType(wSubindex))
                    {
                        return FillItemColumns(ref retItem, wIndex, wSubindex, dataType, bViewText, bViewFormat, detectedController);
                    }
                }

                DataRow oDataRow = dataSource.FindItem(wIndex, wSubindex, dataType, bViewText, bViewFormat, detectedController);
                if (HasFlagColumn(oDataRow))
                {
                    // A row that has the flag column is read directly, and none of its conversion
                    // columns are looked at.
                    return TryReadItemValue(ref retItem, wIndex, wSubindex, dataType, oDataRow);
                }
                else if (LanguageHelper.IsBaseDataType(wSubindex))
                {
                    return FillItemColumns(ref retItem, wIndex, wSubindex, dataType, bViewText, bViewFormat, detectedController);
                }
                string cvtMethod = string.Empty;
                string sdtLabel = string.Empty;
                string sdtDescription = string.Empty;
                // Copies out the three columns that decide what happens next. A column that is
                // absent leaves its value as an empty string.
                foreach (DataColumn oColumn in oDataRow.Table.Columns)
                {
                    if (oColumn.ColumnName == StringResources.ReadString(4658))
                    {
                        cvtMethod = oDataRow[oColumn].ToString();
                    }
                    else if (oColumn.ColumnName == StringResources.ReadString(4679))
                    {
                        sdtLabel = oDataRow[oColumn].ToString();
                    }
                    else if (oColumn.ColumnName == StringResources.ReadString(268))
                    {
                        sdtDescription = oDataRow[oColumn].ToString();
                    }
                }
                // An empty method, or a method and label that both equal the same resource string,
                // means the description column already holds the final value.
                if ((cvtMethod == string.Empty) || ((cvtMethod == StringResources.ReadString(369)) && (sdtLabel == StringResources.ReadString(369))))
                {
                    retItem.Value = sdtDescription;
                    return true;
                }
                else if (cvtMethod == StringResources.ReadString(5186) || cvtMethod == StringResources.ReadString(5191))
                {
                    int switchValue;
                    int size;
                    // A label or description that cannot be parsed is logged. The item then gets a
                    // fixed resource text and the method still reports success.
                    try
                    {
                        switchValue = Convert.ToInt32(sdtLabel);
                        size = Convert.ToInt32(sdtDescription);
                    }
                    catch (Exception e)
                    {
                        WriteLog(new LogEntry(TextFormatter.FormatLabel(StringResources.ReadString(5532)) + sItemValue + TextFormatter.FormatDetail(e.Message),
                            drive.DriveName, LogEntry.LogLevel.Error));
                        retItem.Value = StringResources.ReadString(5545);
                        return true;
                    }
                    retItem.Value = ComposeLong(switchValue, size, retItem.Type);
                    return true;
                }
                // The resource string here stands for "same index". The current wIndex is reused
                // and only the subindex and type change.
                if (cvtMethod == StringResources.ReadString(369))
                {
                    cvtMethod = wIndex.ToString();
                }
                // These conversions are not guarded, so a value that is not numeric goes to the
                // outer catch and is rethrown with context.
                int nextIndex = Convert.ToInt32(cvtMethod);
                int nextSubindex = Convert.ToInt32(sdtLabel);
                int nextDataType = Convert.ToInt32(sdtDescription);
                // Moves initialOffset toward the bound checked at entry before the recursive call.
                initialOffset += ResourceReader.ReadInt32(4385);
                return LoadItemRow(ref retItem, nextIndex, nextSubindex, nextDataType, sItemValue, initialOffset, bViewText, bViewFormat, detectedController);
            }
            catch (Exception ex)
            {
                throw new Exception(StringResources.ReadString(6107) + wIndex + StringResources.ReadString(164) + wSubindex
                    + StringResources.ReadString(169) + dataType + StringResources.ReadString(6071) + sItemValue
                    + StringResources.ReadString(6172) + ex.Message);
            }
        }
        private long ComposeLong(int switchValue, int switchParams, int itemDataType)
        {
            // Keeps only the low 8 bits of switchParams. For example, switchValue 3 and
            // switchParams 0x1234 give 768 + 0x34 = 820.
            int linksw = switchValue << 8;
            linksw += switchParams & 0x00FF;

            // For type 0 or an AD integer type, the packed int is returned as it is, widened to
            // long.
            if (itemDataType == 0 || typeConverter.IsDataTypeADInt(itemDataType))
                return linksw;

            //32 bits: rebuild the data type with two integers: first switchvalue, then switchparams
            byte[] ApplDataGet = new byte[4];
            // Writes the low 16 bits of each argument high byte first. With the values above, the
            // bytes are 00 03 12 34, and any higher bits are dropped.
            ApplDataGet[0] = (byte)(switchValue >> 8);
            ApplDataGet[1] = (byte)switchValue;
            ApplDataGet[2] = (byte)(switchParams >> 8);
            ApplDataGet[3] = (byte)switchParams;
            String tmpString = null;
            _ = typeConverter.ConvertValueFromBytes(ApplDataGet, itemDataType, ref tmpString);
            // If the converted text does not parse as a long, TryParse leaves tmpLong at 0, so 0
            // is returned.
            _ = long.TryParse(tmpString, out long tmpLong);
            return tmpLong;
        }
        /// <summary>
        /// Scans the row's table columns by name for one resource-named flag column. The row's own
        /// values are not examined.
        /// </summary>
        private bool HasFlagColumn(DataRow oSDTDataRow)
        {
            foreach (DataColumn oColumn in oSDTDataRow.Table.Columns)
            {
                if (oColumn.ColumnName == StringResources.ReadString(5278))
                    return true;
            }

            return false;
        }
    }
}
