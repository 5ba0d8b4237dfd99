/*
 * Reads per-item format strings from the drive's data rows and hands them to the drive's SDT
 * format manager, and gathers or searches for keyed variables by following a chain of linked item
 * positions. Each item is addressed by group, number and index, and the lookups pass two flags and
 * a context id through to the data source. CollectFormatItems and FindFormatItem share the same
 * walk: check the current position, read the next position from the row's columns with
 * ReadItemPosition, then recurse. BuildElementList turns a variable list into attribute elements
 * and sorts them with a comparison delegate cached in a field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GalbeVan;
using CommUtils;

namespace App {
    public partial class DriveItemLoader {
        /// <summary>
        /// Loads the item's row into a new attribute and takes the format from the child whose
        /// label matches the resource key; if several children match, the last one wins. Any
        /// exception is logged with the item's coordinates and the format is not stored.
        /// </summary>
        private void StoreFormatValue(int group, int number, int index, bool primaryFlag, bool secondaryFlag, Guid contextId) {
            try {
                // The empty default means the manager still receives a value when the row fails to
                // load or no child matches.
                string format = "";
                ItemAttribute attribute = new ItemAttribute(drive, group, number, index, StringResources.ReadString(5470));
                if (LoadItemRow(ref attribute, group, number, index, attribute.Name, ResourceReader.ReadInt32(3673), primaryFlag, secondaryFlag, contextId)) {
                    foreach (DriveElement element in attribute.Children) {
                        if (element.Label.Equals(StringResources.ReadString(191))) {
                            // A non-string value throws InvalidCastException here, which the catch
                            // below logs; a null value casts to null and is stored as null.
                            format = (string)element.Value;
                        }
                    }
                }
                // Runs even when LoadItemRow returns false, so in that case the manager receives
                // the empty string.
                drive.SDTFormatManager.SetFormatValue(group, number, index, format);
            }
            catch (Exception ex) {
                // The message is built from a localized prefix, the group, number and index with
                // separators, and the formatted exception message, then logged at Error level
                // under the drive name.
                WriteLog(new LogEntry(TextFormatter.Localize(StringResources.ReadString(5483))
                                                                                                + StringResources.ReadString(5224)
                                                                                                + group
                                                                                                + StringResources.ReadString(5233)
                                                                                                + number
                                                                                                + StringResources.ReadString(5496) + index
                                                                                                + StringResources.ReadString(5242)
                                                  + TextFormatter.FormatText(ex.Message), drive.DriveName, LogEntry.LogLevel.Error));
            }
        }

        /// <summary>
        /// Same flow as StoreFormatValue but with a different attribute name and integer argument,
        /// and the result goes to SetSecondaryFormatValue.
        /// </summary>
        private void StoreSecondaryFormatValue(int group, int number, int index, bool primaryFlag, bool secondaryFlag, Guid contextId) {
            try {
                string format = "";
                ItemAttribute attribute = new ItemAttribute(drive, group, number, index, StringResources.ReadString(191));
                if (LoadItemRow(ref attribute, group, number, index, attribute.Name, ResourceReader.ReadInt32(3721), primaryFlag, secondaryFlag, contextId)) {
                    foreach (DriveElement element in attribute.Children) {
                        if (element.Label.Equals(StringResources.ReadString(191))) {
                            format = (string)element.Value;
                        }
                    }
                }
                // Also reached when nothing was loaded, passing the empty string.
                drive.SDTFormatManager.SetSecondaryFormatValue(group, number, index, format);
            }
            catch (Exception ex) {
                WriteLog(new LogEntry(TextFormatter.Localize(StringResources.ReadString(5505))
                                                                                                + StringResources.ReadString(5224)
                                                                                                + group
                                                                                                + StringResources.ReadString(5233)
                                                                                                + number
                                                                                                + StringResources.ReadString(5496) + index
                                                                                                + StringResources.ReadString(5242)
                                                  + TextFormatter.FormatText(ex.Message), drive.DriveName, LogEntry.LogLevel
                                                      .Error));
            }
        }

        /// <summary>
        /// Both lists are shared by every level of the recursion, so variables found anywhere along
        /// the chain accumulate in one pair of lists without duplicates. The walk ends only when
        /// the checks on the next position fail.
        /// </summary>
        private void CollectFormatItems(int group, int number, int index, ref List<DriveVariable> primaryItems, ref List<DriveVariable> secondaryItems, bool primaryFlag, bool secondaryFlag, Guid contextId) {
            DriveVariable variable;
            if (TryGetVariable(group, number, index, StringResources.ReadString(5518), out variable, primaryFlag, secondaryFlag, contextId)) {
                AddUniqueItem(primaryItems, variable);
            }
            if (TryGetVariable(group, number, index, StringResources.ReadString(5525), out variable, primaryFlag, secondaryFlag, contextId)) {
                AddUniqueItem(secondaryItems, variable);
            }
            int nextGroup = ResourceReader.ReadInt32(3769);
            int nextNumber = ResourceReader.ReadInt32(3773);
            int nextIndex = ResourceReader.ReadInt32(3777);
            // All three out values are always assigned here. A missing or unparsable column falls
            // back to a resource default, so the initial values above never reach the checks.
            ReadItemPosition(group, number, index, StringResources.ReadString(268), out nextGroup, out nextNumber, out nextIndex, primaryFlag, secondaryFlag, contextId);
            if (nextNumber != ResourceReader.ReadInt32(3781) || nextNumber != ResourceReader.ReadInt32(3785)) {
                if (nextNumber != 0) {
                    // A zero group means the link stays in the current group; for example, at
                    // group 5 a row giving group 0 and number 12 continues at group 5, number 12.
                    if (nextGroup == 0) {
                        nextGroup = group;
                    }
                    // Recursion is limited to groups above a lower bound and different from one
                    // excluded group, both read from resources.
                    if (nextGroup > ResourceReader.ReadInt32(3789) && nextGroup != ResourceReader.ReadInt32(3793)) {
                        CollectFormatItems(nextGroup, nextNumber, nextIndex, ref primaryItems, ref secondaryItems, primaryFlag, secondaryFlag, contextId);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the same chain as CollectFormatItems but stops at the first position where the key
        /// resolves, leaving that variable in the ref parameter. Both the found result and the
        /// end-of-chain result are resource integers compared with zero.
        /// </summary>
        private bool FindFormatItem(int group, int number, int index, ref DriveVariable variable, string key, bool primaryFlag, bool secondaryFlag, Guid contextId) {
            variable = null;
            if (TryGetVariable(group, number, index, key, out variable, primaryFlag, secondaryFlag, contextId)) {
                return ResourceReader.ReadInt32(3797) != 0;
            }
            int nextGroup = ResourceReader.ReadInt32(3801);
            int nextNumber = ResourceReader.ReadInt32(3805);
            int nextIndex = ResourceReader.ReadInt32(3809);
            ReadItemPosition(group, number, index, StringResources.ReadString(268), out nextGroup, out nextNumber, out nextIndex, primaryFlag, secondaryFlag, contextId);
            if (nextNumber != ResourceReader.ReadInt32(3813) || nextNumber != ResourceReader.ReadInt32(3817)) {
                if (nextNumber != 0) {
                    if (nextGroup == 0) {
                        nextGroup = group;
                    }
                    if (nextGroup > ResourceReader.ReadInt32(3821) && nextGroup != ResourceReader.ReadInt32(3825)) {
                        // The deeper call's result is returned unchanged, so the first match along
                        // the chain decides both the result and the variable.
                        return FindFormatItem(nextGroup, nextNumber, nextIndex, ref variable, key, primaryFlag, secondaryFlag, contextId);
                    }
                }
            }
            return ResourceReader.ReadInt32(3829) != 0;
        }

        /// <summary>
        /// Adds the item only when no existing entry satisfies KeyMatcher.MatchesKey against it, so
        /// the first instance added is the one kept.
        /// </summary>
        private void AddUniqueItem(List<DriveVariable> items, DriveVariable item) {
            KeyMatcher matcher = new KeyMatcher();
            matcher.ExpectedKey = item;
            if (!items.Exists(matcher.MatchesKey)) {
                items.Add(matcher.ExpectedKey);
            }
        }

        /// <summary>
        /// Reads the next item's position from three columns of the current item's row: the column
        /// name plus one suffix gives the group, plus another suffix gives the number, and the bare
        /// name gives the index. A DBNull cell becomes an empty string, which fails TryParse and so
        /// also takes the default.
        /// </summary>
        private void ReadItemPosition(int group, int number, int index, string columnName, out int nextGroup, out int nextNumber, out int nextIndex, bool primaryFlag, bool secondaryFlag, Guid contextId) {
            DataRow row = dataSource.FindItem(group, number, index, primaryFlag, secondaryFlag, contextId);

            if (!row.Table.Columns.Contains(columnName + StringResources.ReadString(5141)) || !Int32.TryParse(row[columnName + StringResources.ReadString(5141)].ToString(), out nextGroup)) {
                nextGroup = ResourceReader.ReadInt32(3833);
            }
            if (!row.Table.Columns.Contains(columnName + StringResources.ReadString(5156)) || !Int32.TryParse(row[columnName + StringResources.ReadString(5156)].ToString(), out nextNumber)) {
                nextNumber = ResourceReader.ReadInt32(3837);
            }
            if (!row.Table.Columns.Contains(columnName) || !Int32.TryParse(row[columnName].ToString(), out nextIndex)) {
                nextIndex = ResourceReader.ReadInt32(3841);
            }
        }

        /// <summary>
        /// Creates one attribute per variable in input order. For two special groups, the value is
        /// computed from the number and index instead of a row; other variables have their row's
        /// columns turned into elements that are checked against the attribute. The list is then
        /// processed and sorted.
        /// </summary>
        private List<Element> BuildElementList(List<DriveVariable> variables, string attributeName, int valueType, bool lookupFlag, bool secondaryFlag, Guid contextId) {
            List<Element> elements = new List<Element>();
            foreach (DriveVariable variable in variables) {
                ItemAttribute attribute = new ItemAttribute(drive, variable.Group, variable.Number, variable.Index, attributeName);
                elements.Add(attribute);
                if (variable.Group == ResourceReader.ReadInt32(3897) || variable.Group == ResourceReader.ReadInt32(3901)) {
                    try {
                        // A number or index that cannot be converted to Int32 throws; the catch
                        // logs it and gives the attribute a fallback display value.
                        int number = Convert.ToInt32(variable.Number);
                        int index = Convert.ToInt32(variable.Index);
                        long combined = ComposeLong(number, index, valueType);
                        attribute.Value = typeConverter.ToDisplayValue(combined.ToString(), valueType);
                    }
                    catch (Exception ex) {
                        WriteLog(new LogEntry(TextFormatter.Localize(StringResources.ReadString(5532)) + attribute.Name.ToString() + TextFormatter.FormatText(ex.Message), drive.DriveName, LogEntry.LogLevel
                                                                                                                                                                                          .Error));
                        attribute.Value = StringResources.ReadString(5545);
                    }
                    // Skips the row lookup, which these groups do not use.
                    continue;
                }
                DataRow row = dataSource.FindItem(variable.Group, variable.Number, variable.Index, lookupFlag, secondaryFlag, contextId);
                foreach (DataColumn column in row.Table.Columns) {
                    DriveElement element = new DriveElement(drive, variable.Group, variable.Number, variable.Index, column.ColumnName.ToString(), row[column].ToString());
                    bool related = attribute.IsRelatedTo(element);
                }
            }
            bool processed = ProcessElements(elements);
            // The comparison delegate is created on the first call and reused by later calls
            // through the field.
            if (compareElements == null) {
                compareElements = CompareItemValues;
            }
            // List.Sort is unstable, so elements that compare as equal may not keep their input
            // order.
            elements.Sort(compareElements);
            return elements;
        }
    }
}
