/*
 * Holds archive entries in memory in a dictionary keyed by each entry's path in the archive, so
 * one path maps to at most one entry. Entries come from the constructor list or from AddEntry,
 * which replaces an entry already stored at the same path. GetEntry and RemoveEntry treat a
 * missing path as a null result or a no-op.
 */
using System.Collections.Generic;
using System.Linq;
using VFC.CommInterfaces;

namespace FileHandler.Archive
{
    public class ZipArchive : IArchive
    {
        private ILog m_Logger;
        private readonly Dictionary<string,IArchiveEntry> m_Entries = new Dictionary<string, IArchiveEntry>();
        public ZipArchive(ILog logger)
        {
            m_Logger = logger;
        }
        /// <summary>
        /// 构造一个ZipArchive对象
        /// </summary>
        public ZipArchive(ILog logger,IList<IArchiveEntry> files):this(logger)
        {
            // Dictionary.Add throws on a repeated or null path, so a list holding two entries with
            // the same path fails here instead of keeping one.
            foreach (var file in files)
            {
                m_Entries.Add(file.PathInArchive,file);
            }
        }

        public IArchiveEntry GetEntry(string pathInArchive)
        {
            if (m_Entries.Keys.Contains(pathInArchive))
            {
                return m_Entries[pathInArchive];
            }
            else
            {
                return null;
            }
        }

        public IList<string> GetEntryList()
        {
            // Returns a copied array, so callers can add or remove entries while walking the list.
            return m_Entries.Keys.ToArray();
        }

        public bool AddEntry(IArchiveEntry file)
        {
            // Entries without a path or without content are refused with false and never stored.
            if (file == null||string.IsNullOrEmpty(file.PathInArchive)||file.Content == null)
            {
                return false;
            }
            else
            {
                // An existing entry at the same path is dropped first, so adding "a.txt" twice
                // keeps only the second content.
                if (m_Entries.Keys.Contains(file.PathInArchive))
                {
                    var ret = m_Entries.Remove(file.PathInArchive);
                }
                m_Entries.Add(file.PathInArchive, file);
                return true;
            }
        }

        public bool AddEntry(string pathInArchive, byte[] entryContent)
        {
            return this.AddEntry(new ArchiveEntry(pathInArchive, entryContent, m_Logger));
        }

        public void RemoveEntry(string pathInArchive)
        {
            if (m_Entries.Keys.Contains(pathInArchive))
            {
                var ret = m_Entries.Remove(pathInArchive);
            }
        }
    }
}
