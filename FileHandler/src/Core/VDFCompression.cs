/*
 * Opens ZIP-based data files through an ArchiveBase parser and wraps each opened StoreBase in a
 * DataFile, or in a subclass picked by the Class value read from the archive's VersionInfo.xml
 * entry. DataFileBase reads and writes named archive entries as byte arrays. It also turns the
 * VersionInfo.xml and DriveInfo.xml entries into objects through XmlSerializer, caches those
 * objects per instance and writes them back as XML when they are set. DataFile adds numbered
 * blocks and six fixed entries whose names come from Messages.GetString. Saving and exporting hand
 * BaseArchive back to the same parser.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Data;

using VFC.CommInterfaces;
using VFC.CommUtils;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib;


namespace Core
{
    /// <summary>
    /// Holds the parser and the messenger once and passes them to every file it opens or saves, so
    /// all files from one factory share both.
    /// </summary>
    public class DataFileFactory
    {
        private ArchiveBase m_ZipParser;
        private EntryOwner m_Messenger;

        public DataFileFactory(ArchiveBase zipParser, EntryOwner messenger)
        {
            this.m_ZipParser = zipParser;
            this.m_Messenger = messenger;
        }

        public DataFile Open(string filePath)
        {
            // The stream is opened read-only and handed to the Stream overload, so both overloads
            // create files the same way.
            return Open(new FileStream(filePath, FileMode.Open, FileAccess.Read));
        }

        public DataFile Open(Stream fileStream)
        {
            StoreBase zipFile;
            // When OpenZip returns false, no wrapper is built and the method returns null.
            if (m_ZipParser.OpenZip(fileStream, out zipFile))
            {
                // A plain DataFile is built first only to read Parameters from the archive; if
                // Parameters is null (entry missing or XML unreadable) or Class matches no case,
                // this plain instance is returned.
                DataFile newVDF = new DataFile(zipFile, m_Messenger);

                if (newVDF.Parameters != null)
                {
                    switch (newVDF.Parameters.Class)
                    {
                        case FileFormatClass.classDFT:
                            // Each subclass wraps the same zipFile. Its Parameters cache starts
                            // empty, so it deserializes VersionInfo.xml again on first use.
                            newVDF = new ReportWriterBase(zipFile, m_Messenger);
                            break;
                        case FileFormatClass.classVDL:
                            newVDF = new MonitoringConfigWriter(zipFile, m_Messenger);
                            break;
                        case FileFormatClass.classVDL3:
                            newVDF = new FaultBackupWriter(zipFile, m_Messenger);
                            break;
                        case FileFormatClass.classVDS:
                            newVDF = new PowerComponentsWriter(zipFile, m_Messenger);
                            break;
                        case FileFormatClass.classDPD:
                            newVDF = new DebugLogWriter(zipFile, m_Messenger);
                            break;
                        case FileFormatClass.classDFD:
                            newVDF = new DataTablesWriter(zipFile, m_Messenger);
                            break;
                    }
                }

                return newVDF;
            }
            return null;
        }

        public CycleCounterWriter CreateWriter()
        {
            // The writer gets only the messenger and no archive.
            return new CycleCounterWriter(m_Messenger);
        }

        public bool Save(string filePath, DataFile fileToSave)
        {
            // Only BaseArchive is written, so objects cached in Parameters or UserSettings count
            // only if their setters already stored them as entries.
            return m_ZipParser.SaveZip(filePath, fileToSave.BaseArchive);
        }

        public bool TryExport(DataFile fileToSave, out MemoryStream resultStream)
        {
            // Same as Save but the archive goes to a MemoryStream; the bool comes straight from
            // the parser.
            return m_ZipParser.SaveZip(fileToSave.BaseArchive, out resultStream);
        }
    }

    public abstract class DataFileBase
    {
        #region members

        /// <summary>
        /// Formatting with 1 gives "datalogger1.vdl", the same name as DataLogger1File; 2 gives
        /// DataLogger2File.
        /// </summary>
        protected const string LoggerFilePattern = "datalogger{0}.vdl";
        protected const string DataLogger1File = "datalogger1.vdl";
        protected const string DataLogger2File = "datalogger2.vdl";
        protected const string ParametersFile = "parameters_and_values.dpd"; // Parameterdatei für ein Gerät
        protected const string UserSettingsFile = "userset.dfv"; // Nutzerwerteliste für ein Gerät
        protected const string MonitoringFile = "monitoring.dmd"; // Monitoringdatei für ein Gerät
        protected const string FaultsFile = "faults.dfd"; // Fehlerdatei für ein Gerät
        protected const string VersionInfoFile = "VersionInfo.xml"; // VersionInfo Anteil in der ZIP Datei
        protected const string DriveInfoFile = "DriveInfo.xml";

        /// <summary>
        /// Protected so derived classes can report through the same messenger.
        /// </summary>
        protected EntryOwner Log;

        /// <summary>
        /// Backing cache for UserSettings; null means DriveInfo.xml has not yet been read
        /// successfully.
        /// </summary>
        private InfoCollection m_DataloggerObject;

        /// <summary>
        /// Backing cache for Parameters; null means VersionInfo.xml has not yet been read
        /// successfully.
        /// </summary>
        private VersionInfo m_VersionInfoObject;

        private StoreBase baseArchive;

        #endregion

        #region publics

        internal DataFileBase(StoreBase ZipParser, EntryOwner messenger)
        {
            this.BaseArchive = ZipParser;
            this.Log = messenger;
        }

        /// <summary>
        /// Chains to a fresh EntryStore first, because the Parameters setter stores VersionInfo.xml
        /// through BaseArchive and needs an archive to exist.
        /// </summary>
        internal DataFileBase(VersionInfo versionInfo, EntryOwner messenger)
            : this(new EntryStore(messenger), messenger)
        {
            this.Parameters = versionInfo;
        }

        #region properties

        /// <summary>
        /// Returns the base zip archive
        /// </summary>
        public StoreBase BaseArchive
        {
            get
            {
                return baseArchive;
            }
            private set
            {
                baseArchive = value;
            }
        }


        #region archive entrie properties

        /// <summary>
        /// Not cached: every get searches the archive again, and every set replaces the
        /// VersionInfo.xml entry.
        /// </summary>
        private byte[] FormatFile
        {
            get
            {
                return GetBytes(VersionInfoFile);
            }
            set
            {
                StoreBytes(VersionInfoFile, value);
            }
        }

        /// <summary>
        /// Raw bytes of the DriveInfo.xml entry that back UserSettings; each get is a new archive
        /// lookup.
        /// </summary>
        private byte[] DataFile
        {
            get
            {
                return GetBytes(DriveInfoFile);
            }
            set
            {
                StoreBytes(DriveInfoFile, value);
            }
        }

        #endregion

        #region file methods

        /// <summary>
        /// Adds an archive entry to this ZIP Archive
        /// </summary>
        protected bool Store(StoreEntry entry)
        {
            return BaseArchive.AddEntry(entry);
        }

        /// <summary>
        /// Returns the ArchiveEntry which matches the path or null if no match was found
        /// </summary>
        protected StoreEntry GetEntry(string innerFilePath)
        {
            return BaseArchive.FindEntry(innerFilePath);
        }

        /// <summary>
        /// Assigns an arbitrary bytearray as filecontent to the archive-entry which matches the innerFilepath
        /// </summary>
        protected bool StoreBytes(string innerFilePath, byte[] newContent)
        {
            // Writes by name only; whether an existing entry with that name is replaced depends on
            // AddEntry.
            return BaseArchive.AddEntry(innerFilePath, newContent);
        }

        /// <summary>
        /// Extracts the ArchiveEntry which matches the path to a byte array or null if no match was found
        /// </summary>
        protected byte[] GetBytes(string innerFilePath)
        {
            // Returns null rather than throwing when no entry has this name.
            StoreEntry entry = BaseArchive.FindEntry(innerFilePath);
            if (entry != null)
                return entry.DataAsByteArray;
            else
                return null;
        }

        #endregion

        #endregion
        #endregion

        #region Properties

        /// <summary>
        /// Version Info File content object
        /// </summary>
        protected internal VersionInfo Parameters
        {
            get
            {
                // Once a value has been read, it is served from the cache and later changes to the
                // VersionInfo.xml bytes are not seen.
                if (m_VersionInfoObject != null)
                    return m_VersionInfoObject;

                //Restore File Format entry
                if (this.FormatFile != null)
                {
                    try
                    {

                        System.Xml.Serialization.XmlSerializer versionXMLDeserializer = new XmlSerializer(typeof(VersionInfo));
                        TextReader whObjReader = new StreamReader(new MemoryStream(FormatFile));
                        // On success the result is cached. On an exception the error is logged,
                        // the field stays null and the next get tries again.
                        m_VersionInfoObject = (VersionInfo)versionXMLDeserializer.Deserialize(whObjReader);
                        whObjReader.Close();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteMessage(LoggingResource.RestoreVersionInfoFailed, new object[] { ex.ToString() });
                    }
                }

                return m_VersionInfoObject;
            }
            // A null value clears the cache but leaves VersionInfo.xml in the archive, so the next
            // get reads the old entry back.
            private set
            {
                m_VersionInfoObject = value;
                if (m_VersionInfoObject != null)
                {
                    //Store File Format entry
                    try
                    {
                        XmlSerializer versionXMLSerializer = new XmlSerializer(typeof(VersionInfo));
                        MemoryStream versionMemStream = new MemoryStream();
                        TextWriter whObjWriter = new StreamWriter(versionMemStream);
                        versionXMLSerializer.Serialize(whObjWriter, m_VersionInfoObject);
                        // The entry is rewritten from the serialized stream on each non-null set;
                        // a serialization failure is logged, and the cache still keeps the new
                        // value.
                        this.FormatFile = versionMemStream.ToArray();
                        whObjWriter.Close();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteMessage(LoggingResource.SerializeVersionInfoFailed, new object[] { ex.ToString() });
                    }
                }
            }
        }


        /// <summary>
        /// File content object.
        /// </summary>
        protected InfoCollection UserSettings
        {
            get
            {
                // Same lazy pattern as Parameters: return the cached object, otherwise try
                // DriveInfo.xml.
                if (m_DataloggerObject != null)
                    return m_DataloggerObject;

                if (this.DataFile != null)
                {
                    try
                    {
                        XmlSerializer driveXMLDeserializer = new XmlSerializer(typeof(InfoCollection));
                        TextReader driveObjReader = new StreamReader(new MemoryStream(DataFile));
                        // A failed deserialization is logged and returns null without caching, so
                        // each later get tries to read the entry again.
                        this.m_DataloggerObject = (InfoCollection)driveXMLDeserializer.Deserialize(driveObjReader);
                        driveObjReader.Close();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteMessage(LoggingResource.RestoreDatalogFailed, new object[] { ex.ToString() });
                    }
                }

                return m_DataloggerObject;
            }
            set
            {
                // As with Parameters, null only clears the cache and leaves the DriveInfo.xml
                // entry in the archive.
                m_DataloggerObject = value;
                if (m_DataloggerObject != null)
                {
                    try
                    {
                        XmlSerializer driveXMLSerializer = new XmlSerializer(typeof(InfoCollection));
                        MemoryStream driveMemStream = new MemoryStream();
                        TextWriter driveObjWriter = new StreamWriter(driveMemStream);
                        driveXMLSerializer.Serialize(driveObjWriter, m_DataloggerObject);
                        // Stores the XML in DriveInfo.xml through the DataFile property; on
                        // failure the cache keeps the value but the archive is not updated.
                        DataFile = driveMemStream.ToArray();
                        driveObjWriter.Close();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteMessage(LoggingResource.RestoreDatalogFailed, new object[] { ex.ToString() });
                    }
                }
            }
        }

        #endregion Properties
    }

    /// <summary>
    /// Concrete file type that the factory returns when no subclass matches; it adds block and
    /// named-entry access on top of the base entry helpers.
    /// </summary>
    public class DataFile : DataFileBase
    {
        internal DataFile(VersionInfo versionInfo, EntryOwner Messenger) : base(versionInfo, Messenger)
        {
        }

        internal DataFile(StoreBase ZipStream, EntryOwner Messenger) : base(ZipStream, Messenger)
        {
        }

        /// <summary>
        /// Returns the content of the numbered block or null if the block is missing
        /// </summary>
        public byte[] ReadBlock(uint blockNumber)
        {
            // The entry name comes from formatting the same Messages string that WriteBlock uses,
            // so a block written under a number is found again under that number.
            StoreEntry entry = GetEntry(string.Format(Messages.GetString(363), blockNumber));
            if (entry == null)
                return null;
            return entry.DataAsByteArray;
        }

        /// <summary>
        /// Stores the content of the numbered block
        /// </summary>
        public void WriteBlock(uint blockNumber, byte[] content)
        {
            // Writes content under the name built from blockNumber, through the same AddEntry path
            // as every other byte write.
            StoreBytes(string.Format(Messages.GetString(363), blockNumber), content);
        }

        /// <summary>
        /// The getter returns the archive's entry object itself; the setter copies only value's
        /// bytes under the fixed name, so value must not be null.
        /// </summary>
        public StoreEntry Header
        {
            get
            {
                return GetEntry(Messages.GetString(398));
            }
            set
            {
                StoreBytes(Messages.GetString(398), value.DataAsByteArray);
            }
        }

        /// <summary>
        /// Same pattern as Header with a different Messages key: read the entry object, or store
        /// the given entry's bytes.
        /// </summary>
        public StoreEntry Body
        {
            get
            {
                return GetEntry(Messages.GetString(429));
            }
            set
            {
                StoreBytes(Messages.GetString(429), value.DataAsByteArray);
            }
        }

        /// <summary>
        /// Same get/set pattern as Header, using the entry name from Messages key 460.
        /// </summary>
        public StoreEntry Trailer
        {
            get
            {
                return GetEntry(Messages.GetString(460));
            }
            set
            {
                StoreBytes(Messages.GetString(460), value.DataAsByteArray);
            }
        }

        /// <summary>
        /// Same get/set pattern as Header, using the entry name from Messages key 511.
        /// </summary>
        public StoreEntry Index
        {
            get
            {
                return GetEntry(Messages.GetString(511));
            }
            set
            {
                StoreBytes(Messages.GetString(511), value.DataAsByteArray);
            }
        }

        /// <summary>
        /// Same get/set pattern as Header, using the entry name from Messages key 534.
        /// </summary>
        public StoreEntry Summary
        {
            get
            {
                return GetEntry(Messages.GetString(534));
            }
            set
            {
                StoreBytes(Messages.GetString(534), value.DataAsByteArray);
            }
        }

        /// <summary>
        /// Same get/set pattern as Header, using the entry name from Messages key 563.
        /// </summary>
        public StoreEntry Footer
        {
            get
            {
                return GetEntry(Messages.GetString(563));
            }
            set
            {
                StoreBytes(Messages.GetString(563), value.DataAsByteArray);
            }
        }
    }
}
