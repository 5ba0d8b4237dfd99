/*
 * Stores ConvPairTable objects in a serializable Hashtable keyed by one integer packed from module
 * and table ids. AddConvPairTable inserts or replaces an entry, and GetConvPairTable looks one up
 * by the same pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GalbeVan
{
    [Serializable]
    public class ConvPairTables
    {
        Hashtable ConvPairTableStorage = new Hashtable();

        public ConvPairTables()
        {
        }

        public bool GetConvPairTable(int DCTId, int groupId, ref ConvPairTable convPairTable)
        {
            // The key is DCTId shifted left 16 bits plus groupId, so 3 and 7 give 196615.
            // AddConvPairTable packs Module and Table the same way, so DCTId matches Module.
            if (ConvPairTableStorage.ContainsKey((DCTId << 16) + groupId))
            {
                convPairTable = (ConvPairTable)ConvPairTableStorage[(DCTId << 16) + groupId];
                return true;
            }
            else
            {
                return false;
            }
        }

        public void AddConvPairTable(ConvPairTable convPairTable)
        {
            int dctid = convPairTable.Module;
            int gid = convPairTable.Table;
            // The existing entry under the same key is removed first, because Hashtable.Add throws
            // on a duplicate key.
            if (ConvPairTableStorage.ContainsKey((dctid << 16) + gid))
            {
                ConvPairTableStorage.Remove((dctid << 16) + gid);
                ConvPairTableStorage.Add((dctid << 16) + gid, convPairTable);
            }
            else
            {
                ConvPairTableStorage.Add((dctid << 16) + gid, convPairTable);
            }
        }

        public List<ConvPairTable> GetConvPairTables()
        {
            List<ConvPairTable> cpList = new List<ConvPairTable>();
            foreach (ConvPairTable cp in ConvPairTableStorage.Values)
            {
                cpList.Add(cp);
            }
            return cpList;
        }

        public void ClearConvPairTables()
        {
            ConvPairTableStorage.Clear();
        }
    }
}
