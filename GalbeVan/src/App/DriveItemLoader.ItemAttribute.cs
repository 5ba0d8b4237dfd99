/*
 * Loads one attribute row for an element from the drive and writes a debug trace before the load.
 * When the loaded row has a particular name and a small numeric value, that value is passed to
 * ReportState. Failures raised during the load or the state report are caught and logged with the
 * element's module, table and row, so they do not reach the caller.
 */
using System;
using GalbeVan;

namespace App
{
	public partial class DriveItemLoader
	{
        private void SetItemAttribute(Element element, int change, int item, int group, string module, bool requestUser, bool isBit, Guid flashStartRequester)
        {

            // Once cancelled, only ItemGroup elements continue; any other element returns before
            // logging or loading.
            if (cancelled && !(element is ItemGroup))
                return;

            string configurationItemGroup = string.Empty;

            // The label depends on the element's type: a fixed text for ItemGroup, a text plus the
            // ItemID for Item, and another fixed text for anything else.
            if (element is ItemGroup)
                configurationItemGroup = StringResources.ReadString(5790);
            else if (element is Item)
                configurationItemGroup = string.Concat(StringResources.ReadString(5801), ((Item)element).ItemID);
            else
                configurationItemGroup = StringResources.ReadString(5816);

            string variableString = string.Concat(
                StringResources.ReadString(5831), configurationItemGroup,
                StringResources.ReadString(5874), element.Module,
                StringResources.ReadString(5881), element.Table,
                StringResources.ReadString(5888), element.Row,
                StringResources.ReadString(5895), change.ToString(),
                StringResources.ReadString(5881), item.ToString(),
                StringResources.ReadString(5888), group.ToString(),
                StringResources.ReadString(5912), module,
                StringResources.ReadString(1));

            LogDebug(variableString);

            try
            {
                var pattern00 = new ItemAttribute(drive, change, item, group, module);

                // LoadItemRow fills pattern00 through the ref parameter. A false result becomes an
                // exception, so the catch block logs it the same way as any other failure.
                if (!LoadItemRow(ref pattern00, change, item, group, module, ResourceReader.ReadInt32(4153), requestUser, isBit, flashStartRequester))
                    throw new Exception(StringResources.ReadString(5927));

                if (pattern00.Name == StringResources.ReadString(5470))
                {
                    if (pattern00.Value != null)
                    {
                        byte tableGroup;

                        // The value is turned into text and parsed as a byte. Text that is not
                        // numeric or falls outside 0–255 fails the parse, and a byte not below the
                        // resource limit is skipped. For example, "7" passes only if the limit is
                        // above 7.
                        if (Byte.TryParse(pattern00.Value.ToString(), out tableGroup) && (tableGroup < ResourceReader.ReadInt32(4157)))
                        {
                            ReportState(tableGroup);
                        }
                    }
                }

                bool add = element.IsRelatedTo(pattern00);
            }
            catch (Exception ex)
            {
                string m = string.Concat(
                    TextFormatter.FormatString(StringResources.ReadString(5978)),
                    StringResources.ReadString(5991), configurationItemGroup,
                    StringResources.ReadString(5994), element.Module,
                    StringResources.ReadString(5233), element.Table,
                    StringResources.ReadString(5496), element.Row,
                    StringResources.ReadString(6003), TextFormatter.FormatMessage(ex.Message));

                // The log level is a resource integer cast to LogEntry.LogLevel, and the entry is
                // tagged with the drive's name.
                WriteLog(new LogEntry(m, drive.DriveName, (LogEntry.LogLevel)ResourceReader.ReadInt32(4209)));
            }
        }
	}
}
