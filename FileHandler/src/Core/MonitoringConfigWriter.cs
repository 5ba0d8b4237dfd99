/*
 * Stores monitoring-settings content through the inherited StoreBytes, either as a list of
 * TextArchive items with one entry each or as a single raw byte entry. In the list form, each
 * entry name comes from formatting the Messages string at index 738 with the name
 * TextArchiveConverter derives from the archive content. The raw form reads and writes one fixed
 * entry named by Messages index 747.
 */
namespace Core
{
	using System.Collections.Generic;

    public class MonitoringConfigWriter : ReportWriterBase
    {
        protected const string MonitoringSettingsFile = "monitoring_settings.xml";
        protected const string RenlatorFolder = "RENLATOR\\";

        internal MonitoringConfigWriter
        (VersionInfo versionInfo, 
                EntryOwner log)
            : base(versionInfo, log)
        { }
        internal MonitoringConfigWriter
        (StoreBase store, 
                EntryOwner log)
            : base(store, log)
        { } 

        /// <summary>
        /// A null list, and any null item in it, is skipped without error; two archives that give
        /// the same derived name are both stored under that one name.
        /// </summary>
        public IList<TextArchive> MonitoringSettings
        {
            set
            {
                if (value != null)
                {
                    foreach (TextArchive archive in value)
                    {
                        if (archive != null)
                        {
                            bool stored = StoreBytes(string.Format(Messages.GetString(738), TextArchiveConverter.GetName(archive.Content)), TextArchiveConverter.ToBytes(archive.Content));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Getter and setter share the Messages 747 name, so a read returns what was last stored.
        /// </summary>
        public byte[] MonitoringSettingsBytes
        {
            get { return GetBytes(Messages.GetString(747)); }
            set
            {
                bool stored = StoreBytes(Messages.GetString(747), value);
            }
        }
    }
}
