/*
 * Adds a write-only property that stores cycle-counter bytes through the inherited StoreBytes.
 */
namespace Core
{
    public class CycleCounterWriter : DataTablesWriter
    {
        public const string CycleCountersFile = "CycleCounters.txt";

        internal CycleCounterWriter
        (VersionInfo versionInfo, 
                EntryOwner log)
            : base(versionInfo, log)
        { }
        internal CycleCounterWriter
        (StoreBase store, 
                EntryOwner log)
            : base(store, log)
        { } 
        /// <summary>
        /// The bytes are stored under the entry name read from Messages at index 1159.
        /// </summary>
        public byte[] CycleCountersData
        {
            set { bool stored = StoreBytes(Messages.GetString(1159), value); }
        }
    }
}
