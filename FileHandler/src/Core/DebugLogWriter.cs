/*
 * Adds write-only properties that store debug-log and statistic-counter bytes through the
 * inherited StoreBytes, each under an entry name read from Messages.
 */
using FileHandler.DCTArchiveFile.DTO;

namespace Core
{
    public class DebugLogWriter : PowerComponentsWriter
    {
        public const string DebugLogFile = "DebugLog.zip";
        public const string StatisticCountersFile = "StatisticCounters.csv";

        internal DebugLogWriter
        (VersionInfo versionInfo, 
                EntryOwner log)
            : base(versionInfo, log)
        { }
        internal DebugLogWriter
        (StoreBase store, 
                EntryOwner log)
            : base(store, log)
        { } 
        /// <summary>
        /// Stored under the name from Messages index 1062.
        /// </summary>
        public byte[] DebugLogData
        {
            set
            {
                bool stored = StoreBytes(Messages.GetString(1062), value);
            }
        }

        /// <summary>
        /// Stored under the name from Messages index 1087.
        /// </summary>
        public byte[] StatisticCountersData
        {
            set
            {
                bool stored = StoreBytes(Messages.GetString(1087), value);
            }
        }
    }
}
