using System;
using System.Collections;
using System.Collections.Generic;
using App;

namespace GalbeVan
{
    /// <summary>
    /// Stores TextGroup tables under one combined key built from the group's two keys.
    /// </summary>
    [Serializable]
    public class ConvPairTables
    {
        Hashtable ConvPairTableStorage = new Hashtable();

        public ConvPairTables()
        {
        }

        public bool TryGetPair(int DCTId, int groupId, ref TextGroup convPairTable)
        {
            // Key is (DCTId << 16) + groupId, so DCTId 3 and groupId 5 give 196613; a groupId of
            // 65536 or more, or a negative one, can collide with another DCTId.
            if (ConvPairTableStorage.ContainsKey((DCTId << 16) + groupId))
            {
                convPairTable = (TextGroup)ConvPairTableStorage[(DCTId << 16) + groupId];
                return true;
            }
            else
            {
                return false;
            }
        }

        public void SetPair(TextGroup convPairTable)
        {
            int dctid = convPairTable.FirstKey;
            int gid = convPairTable.SecondKey;
            // A table with the same two keys replaces the stored one instead of making Add throw.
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

        public List<TextGroup> GetAllPairs()
        {
            List<TextGroup> cpList = new List<TextGroup>();
            // The order of the returned list follows the Hashtable and is not sorted by key.
            foreach (TextGroup cp in ConvPairTableStorage.Values)
            {
                cpList.Add(cp);
            }
            return cpList;
        }

        public void ClearPairs()
        {
            ConvPairTableStorage.Clear();
        }
    }
}
