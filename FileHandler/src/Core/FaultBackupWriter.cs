/*
 * Reads and writes two byte entries through the inherited GetBytes and StoreBytes. Each entry name
 * joins a shared prefix string (Messages index 794) with a per-entry name (809 or 824). The getter
 * and setter of each property build the same name, so a read returns the bytes last stored there.
 */
using System.Xml.Serialization;
using FileHandler.DCTArchiveFile.DTO;
using ICSharpCode.SharpZipLib.Zip;

namespace Core
{
    public class FaultBackupWriter : MonitoringConfigWriter
    {
        protected const string BupBinFile = "bup.bin";
        protected const string BupCsvFile = "bup.csv";
        protected const string FaultsFolder = "Faults\\";

        internal FaultBackupWriter
        (VersionInfo versionInfo, 
                EntryOwner log)
            : base(versionInfo, log)
        { }
        internal FaultBackupWriter
        (StoreBase store, 
                EntryOwner log)
            : base(store, log)
        { }
        /// <summary>
        /// The key is the Messages 794 prefix followed by the 809 name.
        /// </summary>
        public byte[] BupBinData
        {
            get { return GetBytes(string.Concat(Messages.GetString(794), Messages.GetString(809))); }
            set
            {
                bool stored = StoreBytes(string.Concat(Messages.GetString(794), Messages.GetString(809)), value);
            }
        }
        /// <summary>
        /// The key is the Messages 794 prefix followed by the 824 name.
        /// </summary>
        public byte[] BupCsvData
        {
            get { return GetBytes(string.Concat(Messages.GetString(794), Messages.GetString(824))); }
            set
            {
                bool stored = StoreBytes(string.Concat(Messages.GetString(794), Messages.GetString(824)), value);
            }
        }
    }
}
