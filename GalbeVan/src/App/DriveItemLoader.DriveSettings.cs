/*
 * Fills a list of DriveEntry settings from drive data, one section at a time, writing each result
 * into the entry that FindOrAddSetting returns for a DriveInfoType. The first section reads three
 * MotorRecords through TryReadStrings, calls SyncDriveRows, and formats a scaled number with an
 * optional text suffix from the conversion-pair table. Later sections query dataSource.GetItems
 * and either join a column from qualifying rows or take the value of the last row whose key column
 * matches. Descriptor-driven tables go through CollectTableValues and JoinColumnValues, which
 * write only non-empty joined strings. Each section sits in its own try block, so a failure keeps
 * the settings written so far and lets the remaining sections run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using FileHandler.DCTArchiveFile.DTO;

namespace App
{
    public partial class DriveItemLoader
    {
        /// <summary>
        /// Callers pass the entries to fill. The method returns nothing and reports no errors,
        /// because every exception is swallowed inside its own section.
        /// </summary>
        public void FillDriveSettings(List<DriveEntry> lInfo)
        {
            try
            {
                // The three records are built from consecutive resource integers and handed to
                // TryReadStrings, which fills ConvOffStrings by reference.
                List<DriveVariable> ConvRecords =
                    new List<DriveVariable>()
                    {
                        new MotorRecord(ResourceReader.ReadInt32(6529)),
                        new MotorRecord(ResourceReader.ReadInt32(6533)),
                        new MotorRecord(ResourceReader.ReadInt32(6537))
                    };

                List<string> ConvOffStrings = null;
                // Everything below, including SyncDriveRows, runs only when TryReadStrings reports
                // success, so ConvOffStrings is indexed only after it has been filled.
                if (TryReadStrings(ConvRecords, ref ConvOffStrings))
                {
                    SyncDriveRows(ResourceReader.ReadInt32(6541), ResourceReader.ReadInt32(6545), ResourceReader.ReadInt32(6549) != 0, ResourceReader.ReadInt32(6553) != 0, Guid.NewGuid());
                    TextGroup convPair = null;
                    string ConvStr = string.Empty;

                    double offsetDen  = Convert.ToDouble(ConvOffStrings[ResourceReader.ReadInt32(6557)]) % ResourceReader.ReadDouble(6561);
                    double convertDen = Convert.ToDouble(ConvOffStrings[ResourceReader.ReadInt32(6569)]) / Math.Pow(ResourceReader.ReadDouble(6573), ResourceReader.ReadDouble(6581));
                    // The suffix branch needs both the pair lookup and the text lookup to succeed,
                    // and the text index is the integer parsed from a third string. The format
                    // string for convertDen is a resource prefix with offsetDen's text appended,
                    // and the separator plus ConvStr follows the number.
                    if (drive.ConvPairTableStorage.ConvPair_TryGet(ResourceReader.ReadInt32(6589), ResourceReader.ReadInt32(6593), ref convPair)
                        && convPair.TryGetText(Convert.ToInt32(ConvOffStrings[ResourceReader.ReadInt32(6597)]), ref ConvStr))
                    {
                        FindOrAddSetting(lInfo, (DriveInfoType)ResourceReader.ReadInt32(6601)).Value =
                            convertDen.ToString(StringResources.ReadString(8037) + offsetDen.ToString()) + StringResources.ReadString(6729) + ConvStr;
                    }
                    else
                    {
                        // Without a matching pair or text, only the formatted number is stored,
                        // under the type read from a separate resource value.
                        FindOrAddSetting(lInfo, (DriveInfoType)ResourceReader.ReadInt32(6605)).Value =
                            convertDen.ToString(StringResources.ReadString(8037) + offsetDen.ToString());
                    }
                }
            }
            catch (Exception) { }

            try
            {
                DataTable dt = dataSource.GetItems(ResourceReader.ReadInt32(6609), ResourceReader.ReadInt32(6613), ResourceReader.ReadInt32(6617) != 0, Guid.NewGuid());
                // The setting is cleared before the loop, so each call rebuilds the joined text
                // instead of appending to a value left from earlier.
                FindOrAddSetting(lInfo, (DriveInfoType)ResourceReader.ReadInt32(6621)).Value = string.Empty;

                foreach (DataRow row in dt.Rows)
                {
                    // Rows whose checked column is empty are skipped. Every kept value is followed
                    // by the separator, so a non-empty result always ends with one.
                    if (!string.IsNullOrEmpty(row[StringResources.ReadString(5278)].ToString()))
                        FindOrAddSetting(lInfo, (DriveInfoType)ResourceReader.ReadInt32(6625)).Value += row[StringResources.ReadString(8026)].ToString() + StringResources.ReadString(6729);
                }
            }
            catch (Exception) { }

            try
            {
                // Same clear-and-append pattern as the section above, over a different table and
                // target types.
                DataTable dt = dataSource.GetItems(ResourceReader.ReadInt32(6629), ResourceReader.ReadInt32(6633), ResourceReader.ReadInt32(6637) != 0, Guid.NewGuid());
                FindOrAddSetting(lInfo, (DriveInfoType)ResourceReader.ReadInt32(6641)).Value = string.Empty;

                foreach (DataRow row in dt.Rows)
                {
                    if (!string.IsNullOrEmpty(row[StringResources.ReadString(5278)].ToString()))
                        FindOrAddSetting(lInfo, (DriveInfoType)ResourceReader.ReadInt32(6645)).Value += row[StringResources.ReadString(8026)].ToString() + StringResources.ReadString(6729);
                }
            }
            catch (Exception) { }

            try
            {
                // Same clear-and-append pattern again, with its own table and target types.
                DataTable dt = dataSource.GetItems(ResourceReader.ReadInt32(6649), ResourceReader.ReadInt32(6653), ResourceReader.ReadInt32(6657) != 0, Guid.NewGuid());
                FindOrAddSetting(lInfo, (DriveInfoType)ResourceReader.ReadInt32(6661)).Value = string.Empty;

                foreach (DataRow row in dt.Rows)
                {
                    if (!string.IsNullOrEmpty(row[StringResources.ReadString(5278)].ToString()))
                        FindOrAddSetting(lInfo, (DriveInfoType)ResourceReader.ReadInt32(6665)).Value += row[StringResources.ReadString(8026)].ToString() + StringResources.ReadString(6729);
                }
            }
            catch (Exception) { }

            try
            {
                // Each matching row overwrites the value, so the last row whose key column equals
                // the resource string wins. If no row matches, the setting is left as it was.
                DataTable dt = dataSource.GetItems(ResourceReader.ReadInt32(6669), ResourceReader.ReadInt32(6673), ResourceReader.ReadInt32(6677) != 0, Guid.NewGuid());

                foreach (DataRow row in dt.Rows)
                {
                    if (row[StringResources.ReadString(8018)].ToString().Equals(StringResources.ReadString(8040)))
                        FindOrAddSetting(lInfo, (DriveInfoType)ResourceReader.ReadInt32(6681)).Value = row[StringResources.ReadString(8026)].ToString();
                }

                // This second query shares the try block with the first, so an exception from the
                // first query or its loop skips it.
                dt = dataSource.GetItems(ResourceReader.ReadInt32(6685), ResourceReader.ReadInt32(6689), ResourceReader.ReadInt32(6693) != 0, Guid.NewGuid());

                foreach (DataRow row in dt.Rows)
                {
                    if (row[StringResources.ReadString(8018)].ToString().Equals(StringResources.ReadString(8023)))
                        FindOrAddSetting(lInfo, (DriveInfoType)ResourceReader.ReadInt32(6697)).Value = row[StringResources.ReadString(8026)].ToString();
                }
            }
            catch (Exception) { }

            try
            {
                // Same pair of last-match-wins lookups as the section above, against two further
                // tables, with the same two key strings.
                DataTable dt = dataSource.GetItems(ResourceReader.ReadInt32(6701), ResourceReader.ReadInt32(6705), ResourceReader.ReadInt32(6709) != 0, Guid.NewGuid());

                foreach (DataRow row in dt.Rows)
                {
                    if (row[StringResources.ReadString(8018)].ToString().Equals(StringResources.ReadString(8040)))
                        FindOrAddSetting(lInfo, (DriveInfoType)ResourceReader.ReadInt32(6713)).Value = row[StringResources.ReadString(8026)].ToString();
                }

                dt = dataSource.GetItems(ResourceReader.ReadInt32(6717), ResourceReader.ReadInt32(6721), ResourceReader.ReadInt32(6725) != 0, Guid.NewGuid());

                foreach (DataRow row in dt.Rows)
                {
                    if (row[StringResources.ReadString(8018)].ToString().Equals(StringResources.ReadString(8023)))
                        FindOrAddSetting(lInfo, (DriveInfoType)ResourceReader.ReadInt32(6729)).Value = row[StringResources.ReadString(8026)].ToString();
                }
            }
            catch (Exception) { }

            try
            {
                // Another pair of last-match-wins lookups. Its failure does not affect the
                // sections already filled.
                DataTable dt = dataSource.GetItems(ResourceReader.ReadInt32(6733), ResourceReader.ReadInt32(6737), ResourceReader.ReadInt32(6741) != 0, Guid.NewGuid());

                foreach (DataRow row in dt.Rows)
                {
                    if (row[StringResources.ReadString(8018)].ToString().Equals(StringResources.ReadString(8040)))
                        FindOrAddSetting(lInfo, (DriveInfoType)ResourceReader.ReadInt32(6745)).Value = row[StringResources.ReadString(8026)].ToString();
                }

                dt = dataSource.GetItems(ResourceReader.ReadInt32(6749), ResourceReader.ReadInt32(6753), ResourceReader.ReadInt32(6757) != 0, Guid.NewGuid());

                foreach (DataRow row in dt.Rows)
                {
                    if (row[StringResources.ReadString(8018)].ToString().Equals(StringResources.ReadString(8023)))
                        FindOrAddSetting(lInfo, (DriveInfoType)ResourceReader.ReadInt32(6761)).Value = row[StringResources.ReadString(8026)].ToString();
                }
            }
            catch (Exception) { }

            try
            {
                // Descriptor lists are processed in this order, so when two descriptors share a
                // type, a later non-empty value replaces an earlier one.
                CollectTableValues(primaryDescriptors, lInfo);
                CollectTableValues(secondaryDescriptors, lInfo);
                CollectTableValues(tertiaryDescriptors, lInfo);
                CollectTableValues(quaternaryDescriptors, lInfo);
                CollectTableValues(quinaryDescriptors, lInfo);
                CollectTableValues(senaryDescriptors, lInfo);

                // Unlike the clear-and-append sections, an empty join result here leaves whatever
                // value the setting already had.
                DataTable dt = dataSource.GetItems(ResourceReader.ReadInt32(6765), ResourceReader.ReadInt32(6769), ResourceReader.ReadInt32(6773) != 0, Guid.NewGuid());
                string s = JoinColumnValues(dt, StringResources.ReadString(6729));
                if (!string.IsNullOrEmpty(s))
                    FindOrAddSetting(lInfo, (DriveInfoType)ResourceReader.ReadInt32(6777)).Value = s;

                dt = dataSource.GetItems(ResourceReader.ReadInt32(6781), ResourceReader.ReadInt32(6785), ResourceReader.ReadInt32(6789) != 0, Guid.NewGuid());
                string s2 = JoinColumnValues(dt, StringResources.ReadString(6729));
                if (!string.IsNullOrEmpty(s2))
                    FindOrAddSetting(lInfo, (DriveInfoType)ResourceReader.ReadInt32(6793)).Value = s2;
            }
            catch (Exception) { }

            foreach (DriveEntry item in lInfo)
                item.Value = item.Value;
        }

        /// <summary>
        /// Linear search that returns the first entry with the given type, so later duplicates are
        /// never returned. When nothing matches, a new DriveEntry built from resource values is
        /// returned without being inserted into lInfo.
        /// </summary>
        private DriveEntry FindOrAddSetting(List<DriveEntry> lInfo, DriveInfoType type)
        {
            foreach (DriveEntry item in lInfo)
            {
                if (item.Type == type)
                    return item;
            }
            return new DriveEntry((DriveInfoType)ResourceReader.ReadInt32(6797), "", "", "", (DriveVariable)null, ResourceReader.ReadInt32(6801) != 0);
        }

        private void CollectTableValues(List<DriveInfoRecord> sources, List<DriveEntry> lDriveInfo)
        {
            // One request id is created per call and reused for every table in sources, whereas
            // the other queries each pass a new Guid.
            Guid requestId = Guid.NewGuid();
            foreach (DriveInfoRecord fs in sources)
            {
                // Module and Table come from the descriptor. The joined text, built with the same
                // separator resource used elsewhere, is written to the descriptor's type only when
                // it is non-empty.
                DataTable dt = dataSource.GetItems(fs.Module, fs.Table, ResourceReader.ReadInt32(6805) != 0, requestId);

                string s = JoinColumnValues(dt, StringResources.ReadString(6729));
                if (!string.IsNullOrEmpty(s))
                    FindOrAddSetting(lDriveInfo, fs.Type).Value = s;
            }
        }
    }
}
