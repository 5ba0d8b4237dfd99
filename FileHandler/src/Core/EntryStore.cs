/*
 * Holds archive entries in a dictionary keyed by name, so each name has at most one entry and a
 * later one with that name replaces the earlier. Entries come from a list at construction or
 * through AddEntry, which can wrap a name and bytes with the shared logger, and are then looked
 * up, listed or removed.
 */
namespace Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    public class EntryStore : IEntryCollection
    {
        private Logger logger;
        private Dictionary<string, IArchiveEntry> entriesByName = new Dictionary<string, IArchiveEntry>();

        public EntryStore(Logger logger)
        {
            this.logger = logger;
        }

        public EntryStore(Logger logger, IList<IArchiveEntry> entries) : this(logger)
        {
            using (IEnumerator<IArchiveEntry> enumerator = entries.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    IArchiveEntry current = enumerator.Current;
                    // Assigning by key, unlike Add, lets a repeated name overwrite the earlier
                    // entry instead of throwing.
                    this.entriesByName[current.Name] = current;
                }
            }
        }

        public IArchiveEntry FindEntry(string name)
        {
            if (this.entriesByName.Keys.Contains<string>(name))
            {
                return this.entriesByName[name];
            }
            return null;
        }

        public IList<string> GetNames()
        {
            // ToArray copies the keys, so later changes to the store don't alter the returned
            // list.
            return this.entriesByName.Keys.ToArray<string>();
        }

        public bool AddEntry(string name, byte[] data)
        {
            return this.AddEntry(new ArchiveEntry(name, data, this.logger));
        }

        public bool AddEntry(IArchiveEntry entry)
        {
            // Null entries, empty names and null data are refused; empty byte arrays still pass.
            if (entry == null || (string.IsNullOrEmpty(entry.Name) || (entry.Data == null)))
            {
                return false;
            }
            if (this.entriesByName.Keys.Contains<string>(entry.Name))
            {
                this.entriesByName.Remove(entry.Name);
            }
            this.entriesByName[entry.Name] = entry;
            return true;
        }

        public void RemoveEntry(string name)
        {
            if (this.entriesByName.Keys.Contains<string>(name))
            {
                this.entriesByName.Remove(name);
            }
        }
    }
}
