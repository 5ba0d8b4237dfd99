/*
 * Holds a tree of setting groups whose leaf entries are found by external index, fills some of
 * them from a drive, sends them to that drive, and renders the tree as indented text. SetRoot must
 * run first, because until then Items is null and FindItem, ItemsReady and ApplyDrive walk that
 * null list. Items flattens the tree afresh on each read, and lookup, readiness and the send
 * filters all walk that flattened list. Text output recurses through AppendGroup, which decides
 * per group whether its entries are printed by asking whether any entry below it was read
 * successfully.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace App
{
    public class DriveConfigurator
    {
        private SettingGroup rootGroup;
        /// <summary>
        /// Appended after a group's heading when text export marks groups that have nothing
        /// readable; it stays empty until SetRoot supplies it.
        /// </summary>
        private string textForUndefinedValues = string.Empty;

        public DriveConfigurator()
        {
        }

        /// <summary>
        /// Stops at the first entry that is not ready; a tree with no entries counts as ready.
        /// </summary>
        private bool AreAllItemsReady()
        {
            List<DriveEntry>.Enumerator enumerator = Items.GetEnumerator();
            while (enumerator.MoveNext())
            {
                DriveEntry current = enumerator.Current;
                if (!current.IsReady)
                {
                    return false;
                }
            }
            return true;
        }

        public void SetRoot(string name, string undefinedValueText)
        {
            // Name doubles as UI text, so the root heading prints as just the name; any previous
            // tree is replaced.
            rootGroup = new SettingGroup(name, name, true);
            textForUndefinedValues = undefinedValueText;
        }

        /// <summary>
        /// Returns the first entry, in depth-first tree order, whose MTR record has this external
        /// index. Entries without a record are passed over, and a missing match raises an exception
        /// instead of returning null.
        /// </summary>
        public DriveEntry FindItem(int externalIndex)
        {
            foreach (DriveEntry current in Items)
            {
                bool flag = current.MTR == null;
                if (!flag && current.MTR.ExternalIndex == externalIndex)
                {
                    return current;
                }
            }
            throw new Exception("Unable to find object with external index " + externalIndex.ToString() + "\n");
        }

        /// <summary>
        /// Built fresh by GetAllItems on every read, so the list is a snapshot: adding to it does
        /// not change the tree. Null means no root has been set.
        /// </summary>
        public List<DriveEntry> Items
        {
            get
            {
                bool flag = rootGroup != null;
                List<DriveEntry> result;
                if (flag)
                {
                    result = rootGroup.GetAllItems();
                }
                else
                {
                    result = null;
                }
                return result;
            }
        }

        /// <summary>
        /// Entries without MTR are dropped, as are MotorRecord entries whose external index is 8192
        /// or lower; for example a MotorRecord at 100 is left out while one at 9000 is kept. With
        /// onlyUpdated set, only the remaining entries whose Update flag is true are returned.
        /// </summary>
        private List<DriveEntry> GetItemsToWrite(bool onlyUpdated)
        {
            List<DriveEntry> value = new List<DriveEntry>();
            List<DriveEntry> list;
            System.Threading.Monitor.Enter(list = Items);
            try
            {
                using (List<DriveEntry>.Enumerator enumerator2 = Items.GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        DriveEntry current = enumerator2.Current;
                        bool flag = current.MTR == null;
                        if (!flag)
                        {
                            bool flag2 = current.MTR is MotorRecord && current.MTR.ExternalIndex <= 8192u;
                            if (!flag2)
                            {
                                if (onlyUpdated)
                                {
                                    bool update = current.Update;
                                    if (update)
                                    {
                                        value.Add(current);
                                    }
                                }
                                else
                                {
                                    value.Add(current);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(list);
            }
            return value;
        }

        /// <summary>
        /// Same walk as GetItemsToWrite, but keeps every entry that has an MTR record, whatever its
        /// type, index or update flag.
        /// </summary>
        private List<DriveEntry> GetItemsWithRecord()
        {
            List<DriveEntry> value = new List<DriveEntry>();
            List<DriveEntry> list;
            System.Threading.Monitor.Enter(list = Items);
            try
            {
                using (List<DriveEntry>.Enumerator enumerator = Items.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        DriveEntry current = enumerator.Current;
                        bool flag = current.MTR != null;
                        if (flag)
                        {
                            value.Add(current);
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(list);
            }
            return value;
        }

        /// <summary>
        /// Direct connections yield the address, remote ones the username, and any other connection
        /// type an empty string.
        /// </summary>
        private string GetConnectionAddress(GalbeVan.Drive drive)
        {
            ConnectionSettings.ConnectionType2 connectionType = drive.CommunicationSettings.ConnectionType;
            switch (connectionType)
            {
            case ConnectionSettings.ConnectionType2.Direct:
                return drive.CommunicationSettings.Address;
            case ConnectionSettings.ConnectionType2.Remote:
                return drive.CommunicationSettings.Username;
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes the target's name, brand and drive type into the entries with external indexes
        /// 16, 17 and 18 before anything is sent; FindItem throws if any of them is absent, and
        /// nothing is sent then.
        /// </summary>
        public void ApplyDrive(GalbeVan.Drive drive, bool onlyUpdated)
        {
            FindItem(16).Value = drive.CommunicationSettings.Target.DriveName;
            FindItem(17).Value = drive.CommunicationSettings.Target.Brand;
            FindItem(18).Value = drive.CommunicationSettings.Target.DriveType;
            bool flag = drive.DriveProperties.Type == GalbeVan.DriveProperties.DriveKind.Emerson;
            if (flag)
            {
                // Only Emerson drives get option 35 set, to the value chosen by
                // GetConnectionAddress.
                drive.CommunicationSettings.Options.FindItem(35).Value = GetConnectionAddress(drive);
            }
            GalbeVan.DriveProperties.DriveKind type = drive.DriveProperties.Type;
            // Only Emerson drives are sent anything; other kinds, and models other than the three
            // listed, end after the value writes.
            switch (type)
            {
            case GalbeVan.DriveProperties.DriveKind.Emerson:
                switch (drive.CommunicationSettings.Model)
                {
                case Priority.Serial:
                case Priority.SerialUsb:
                    // Serial sends hold this configurator's monitor, so two serial sends through
                    // the same instance do not overlap; the TCP path takes no such lock.
                    lock (this)
                    {
                        drive.DriveCommunication.SendParameters(GetItemsToWrite(onlyUpdated));
                    }
                    break;
                case Priority.Tcp:
                    drive.DriveCommunication.SendParametersOverTcp(GetItemsToWrite(onlyUpdated));
                    // After a TCP send of only the updated entries, the full entry list goes to
                    // RefreshParameters; a full send skips this.
                    if (onlyUpdated)
                    {
                        drive.DriveCommunication.RefreshParameters(Items);
                    }
                    break;
                }
                break;
            }
        }

        /// <summary>
        /// Writes the tree as UTF-8 text and replaces any existing file. Entries with empty values
        /// are left out and groups are not marked as undefined; with no root nothing is rendered,
        /// so the file holds no settings.
        /// </summary>
        public void SaveToFile(string path)
        {
            StringBuilder stringBuilder = new StringBuilder();
            bool flag = rootGroup != null;
            if (flag)
            {
                AppendGroup(ref stringBuilder, rootGroup, 0, true, false);
            }
            TextWriter textWriter = new StreamWriter(path, false, Encoding.UTF8);
            textWriter.Write(stringBuilder.ToString());
            textWriter.Flush();
            textWriter.Close();
        }

        /// <summary>
        /// Same rendering as SaveToFile, but a group with no readable entry gets the
        /// undefined-value text after its heading.
        /// </summary>
        public string ExportText()
        {
            StringBuilder stringBuilder = new StringBuilder();
            bool flag = rootGroup != null;
            if (flag)
            {
                AppendGroup(ref stringBuilder, rootGroup, 0, true, true);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Writes the group heading, recurses into child groups one level deeper, and writes leaf
        /// entries at the group's own level, ending each group with a blank line. A heading shows
        /// Name alone when it equals UIText, otherwise Name(UIText). Leaf entries appear only when
        /// HasVisibleItems finds a readable entry somewhere under the group, so a group whose
        /// entries all failed to read prints just its heading.
        /// </summary>
        private void AppendGroup(ref StringBuilder builder, SettingGroup group, int indentLevel, bool skipEmptyValues, bool markUndefinedGroups)
        {
            string format = string.Empty;
            bool flag = group.UIText.Equals(group.Name);
            if (flag)
            {
                format = group.UIText;
            }
            else
            {
                format = string.Format("{0}({1})", group.Name, group.UIText);
            }
            AppendIndent(ref builder, indentLevel);
            if (markUndefinedGroups)
            {
                // With marking on, a group with nothing readable below it prints as its heading,
                // then " = ", then the undefined-value text.
                bool flag2 = !group.HasVisibleItems();
                if (flag2)
                {
                    builder.AppendLine(format + " = " + textForUndefinedValues);
                }
                else
                {
                    builder.AppendLine(format);
                }
            }
            else
            {
                builder.AppendLine(format);
            }
            foreach (SettingNode current in group.Children)
            {
                bool flag3 = current is SettingGroup;
                if (flag3)
                {
                    // The level is raised before the call and lowered after it, so the siblings
                    // that follow stay at this group's level.
                    AppendGroup(ref builder, (SettingGroup)current, ++indentLevel, skipEmptyValues, markUndefinedGroups);
                    indentLevel--;
                }
                else
                {
                    bool flag4 = group.HasVisibleItems();
                    if (flag4)
                    {
                        bool flag5 = current.UIText.Equals(current.Name);
                        if (flag5)
                        {
                            format = current.UIText;
                        }
                        else
                        {
                            format = string.Format("{0}({1})", current.Name, current.UIText);
                        }
                        if (skipEmptyValues)
                        {
                            // With skipping on, an entry whose value is null or empty produces no
                            // line at all.
                            bool flag6 = string.IsNullOrEmpty(current.Value);
                            if (!flag6)
                            {
                                AppendIndent(ref builder, indentLevel);
                                builder.AppendLine(format + " = " + current.Value);
                            }
                        }
                        else
                        {
                            AppendIndent(ref builder, indentLevel);
                            builder.AppendLine(format + " = " + current.Value);
                        }
                    }
                }
            }
            builder.AppendLine();
        }

        /// <summary>
        /// Adds two spaces for every two levels, rounded up: level 0 gives none, levels 1 and 2
        /// give two spaces, and level 3 gives four.
        /// </summary>
        private void AppendIndent(ref StringBuilder builder, int indentLevel)
        {
            for (int i = 0; i < indentLevel; i += 2)
            {
                builder.Append("  ");
            }
        }

        public SettingGroup RootGroup
        {
            get
            {
                return rootGroup;
            }
        }

        /// <summary>
        /// Recomputed on every read by walking all entries.
        /// </summary>
        public bool ItemsReady
        {
            get
            {
                return AreAllItemsReady();
            }
        }
    }
}
