/*
 * Builds archive and power-component data from device and table sources, keeping the last archive
 * read cached in the shared fields activeMicro and activeMicroFileId. GetArchiveFile reads raw
 * bytes through a micro communication object and wraps them in a RecordSet. BuildPowerComponents
 * walks a range of indexes, fetches four tables per index from dataSource and flattens each one
 * with JoinColumnValues into a separator-joined string.
 */
using System;
using System.Data;
using FileHandler;
using FileHandler.DCTArchiveFile.DTO;
using FileHandler.Interfaces;
namespace App
{
    public partial class DriveItemLoader
    {
        /// <summary>
        /// Reads the archive while nothing is cached or fileId is not the cached file's id, else
        /// returns the cached RecordSet; a failed read returns null and caches nothing.
        /// </summary>
        public   RecordSet GetArchiveFile(uint fileId)
        {
            if (activeMicro == null || activeMicroFileId != fileId)
            {
                // The device settings and the read's ushort argument come from ResourceReader
                // entries, not from parameters, and a new communication object is built for every
                // uncached read.
                var archive = GetMicroCommunication(new uint?((uint)ResourceReader.ReadInt32(6461)), null, (ushort)ResourceReader.ReadInt32(6465), (MicroModuleType)ResourceReader.ReadInt32(6469));
                byte[] rawData = null;
                var readResult = archive.ReadRaw(fileId, (ushort)ResourceReader.ReadInt32(6473), ref rawData);
                // Only a successful read is cached; after a failed one the next call reads again.
                activeMicro = readResult ? new RecordSet(rawData) : null;
                // The id is stored even after a failed read, but activeMicro is then null, so the
                // first condition still forces a new read next time.
                activeMicroFileId = fileId;
            }
            return activeMicro;
        }

        /// <summary>
        /// Returns an empty string when the table or the separator is null, and also when no row
        /// passes the filter.
        /// </summary>
        private string JoinColumnValues(DataTable table, string separator)
        {
            string subStr = "";
            if (table != null)
            {
                if (separator != null)
                {
                    foreach (DataRow item in table.Rows)
                    {
                        // DBNull values turn into empty strings through ToString, so rows whose
                        // filter column is null are skipped.
                        if (!string.IsNullOrEmpty(item[StringResources.ReadString(5278)].ToString()))
                        {
                            // Each kept value is followed by the separator, so the result ends
                            // with it. For example, values A and B give "A;B;" when the separator
                            // is ";".
                            subStr += item[StringResources.ReadString(8026)].ToString() + separator;
                        }

                    }
                }
            }
            return subStr;
        }

        public PowerComponentsDto BuildPowerComponents()
        {
            PowerComponentsDto tmpPowerComponentsDto = new PowerComponentsDto();
            int offset = ResourceReader.ReadInt32(6477);
            // The bounds and both step sizes are read again from resources on every pass. The
            // offset advances with the index, even on passes that are skipped.
            for (int index = ResourceReader.ReadInt32(6481); index <= ResourceReader.ReadInt32(6525); index += ResourceReader.ReadInt32(6521), offset += ResourceReader.ReadInt32(6517))
            {
                DataTable codeTable = dataSource.GetItems(index, ResourceReader.ReadInt32(6485), ResourceReader.ReadInt32(6489) != 0, Guid.NewGuid());
                DataTable idTable = dataSource.GetItems(index, ResourceReader.ReadInt32(6493), ResourceReader.ReadInt32(6497) != 0, Guid.NewGuid());
                DataTable latitudeTable = dataSource.GetItems(index, ResourceReader.ReadInt32(6501), ResourceReader.ReadInt32(6505) != 0, Guid.NewGuid());
                DataTable longitudeTable = dataSource.GetItems(index, ResourceReader.ReadInt32(6509), ResourceReader.ReadInt32(6513) != 0, Guid.NewGuid());

                string powerComponentCode = JoinColumnValues(codeTable, StringResources.ReadString(6729));
                string powerComponentId = JoinColumnValues(idTable, StringResources.ReadString(6729));
                string powerComponentLatitude = JoinColumnValues(latitudeTable, StringResources.ReadString(6729));
                string powerComponentLongitude = JoinColumnValues(longitudeTable, StringResources.ReadString(6729));

                // An index is dropped only when all four joined strings are empty.
                if (string.IsNullOrEmpty(powerComponentCode) && string.IsNullOrEmpty(powerComponentId) && string.IsNullOrEmpty(powerComponentLatitude) && string.IsNullOrEmpty(powerComponentLongitude))
                    continue;

                PowerComponentInfo tmpPowerComponentInfo = new PowerComponentInfo(offset, powerComponentCode, powerComponentLatitude, powerComponentLongitude, powerComponentId);
                tmpPowerComponentsDto.PowerComponents.Add(tmpPowerComponentInfo);
            }
            return tmpPowerComponentsDto;
        }
    }
}
