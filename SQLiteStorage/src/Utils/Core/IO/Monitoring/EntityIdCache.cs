using System.Collections.Generic;

namespace Utils.Core.IO.Monitoring
{
    /// <summary>
    /// Row ids of the identification entries, per device row id and key.
    /// </summary>
    public class EntityIdCache
    {
        private readonly Dictionary<long, Dictionary<uint, long>> ids = new Dictionary<long, Dictionary<uint, long>>();

        public void CacheEntity(long deviceId, uint key, long databaseId)
        {
            Dictionary<uint, long> keys;
            if (!ids.TryGetValue(deviceId, out keys))
            {
                keys = new Dictionary<uint, long>();
                ids.Add(deviceId, keys);
            }
            keys[key] = databaseId;
        }

        /// <summary>
        /// The row id, -1 when it is not cached.
        /// </summary>
        public long GetDatabaseId(long deviceId, uint key)
        {
            Dictionary<uint, long> keys;
            long databaseId;
            if (ids.TryGetValue(deviceId, out keys) && keys.TryGetValue(key, out databaseId))
                return databaseId;
            return -1;
        }
    }
}
