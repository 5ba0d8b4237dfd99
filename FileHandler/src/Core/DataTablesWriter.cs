/*
 * Adds a method that stores a named data table's bytes through the inherited StoreBytes.
 */
using System.Text;
using FileHandler.DCTArchiveFile.DTO;
using System.Xml.Serialization;

namespace Core
{
    public class DataTablesWriter : DebugLogWriter
    {
        public const string XmlDataTablesFolder = "XMLDataTables\\";

        internal DataTablesWriter
        (VersionInfo versionInfo, 
                EntryOwner log)
            : base(versionInfo, log)
        { }
        internal DataTablesWriter
        (StoreBase store, 
                EntryOwner log)
            : base(store, log)
        { } 
        /// <summary>
        /// The entry name comes from formatting the Messages string at index 1130 with tableName,
        /// so each table name gets its own entry.
        /// </summary>
        public void WriteDataTable(string tableName, byte[] packedData)
        {
            bool stored = StoreBytes(string.Format(Messages.GetString(1130), tableName), packedData);
        }
    }
}
