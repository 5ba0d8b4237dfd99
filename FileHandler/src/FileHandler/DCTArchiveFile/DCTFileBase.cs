using VFC.CommInterfaces;
using VFCArchive = VFC.CommInterfaces.IArchive;
using VFCArchiveEntry = VFC.CommInterfaces.IArchiveEntry;
using DriveInfo = FileHandler.DCTArchiveFile.DTO.DriveInfo;
using System.Xml.Serialization;
using System.IO;
using FileHandler.Archive;
using FileHandler.DCTArchiveFile.DTO;
using System;

namespace FileHandler.DCTArchiveFile
{
    /// <summary>
    /// Base for package readers. It holds the archive and exposes the version and drive info XML
    /// entries as cached, deserialized objects.
    /// </summary>
    public abstract class DCTFileBase
    {
        // static properties
        protected const string _dlFileName = "datalogger{0}.vdl";
        /// <summary>
        /// These match _dlFileName formatted with 1 and 2. For example, string.Format(_dlFileName,
        /// 2) gives "datalogger2.vdl".
        /// </summary>
        protected const string _dl1FileName = "datalogger1.vdl";
        protected const string _dl2FileName = "datalogger2.vdl";
        protected const string _parameterFileName = "parameters_and_values.dpd";
        protected const string _userSetFileName = "userset.dfv";
        protected const string _monitoringFileName = "monitoring.dmd";
        protected const string _faultsFileName = "faults.dfd";

        protected const string _versionInfoFileName = "VersionInfo.xml";
        protected const string _driveInfoFileName = "DriveInfo.xml";

        protected ILog _logger;

        //instance objects
        DriveInfo _drivInfo;
        VersionInfo _versionInfo;

        VFCArchive _archive;

        // constructors
        internal DCTFileBase(VFCArchive archive, ILog logger)
        {
            this.BaseArchive = archive;
            _logger = logger;
        }

        /// <summary>
        /// A new package starts from an empty zip archive. The version info entry is written at
        /// once, so a saved package carries the version that OpenFile reads back.
        /// </summary>
        internal DCTFileBase(VersionInfo info, ILog logger)
            : this(new ZipArchive(logger), logger)
        {
            VersionInfoBase = info;
        }

        // private & protected properties

        /// <summary>
        /// The underlying VFC.CommInterfaces.IArchive
        /// </summary>
        public VFCArchive BaseArchive
        {
            get { return _archive; }
            private set { this._archive = value; }
        }

        private byte[] _driveInfoFile
        {
            get { return GetFileContent(_driveInfoFileName); }
            // The archive's success flag is dropped, so a failed write is not reported to the
            // caller.
            set { bool v = SetFileContent(_driveInfoFileName, value); }
        }

        private byte[] _versionInfoFile
        {
            get { return GetFileContent(_versionInfoFileName); }
            set { bool v = SetFileContent(_versionInfoFileName, value); }
        }

        // protected methods

        /// <summary>
        ///  Set or add a file to the archive
        /// </summary>
        /// <param name="entry">a VFC.CommIntefaces.IArchiveEntry object that repensent the name and the content of the file</param>
        /// <returns>true on success, false otherwise</returns>
        protected bool SetFile(VFCArchiveEntry entry)
        {
            return BaseArchive.AddEntry(entry);
        }

        /// <summary>
        /// Get a file from the archive
        /// </summary>
        /// <param name="path">the path/name of the file in the archive</param>
        /// <returns>a VFC.CommIntefaces.IArchiveEntry or null is the file doesn't exist</returns>
        protected VFCArchiveEntry GetFile(string path)
        {
            return BaseArchive.GetEntry(path);
        }

        /// <summary>
        /// Set or add a file in the archive
        /// </summary>
        /// <param name="path">the path/name of the file in the archive</param>
        /// <param name="file">the file content as a byte array</param>
        /// <returns>true on success, false otherwise</returns>
        protected bool SetFileContent(string path, byte[] file)
        {
            return BaseArchive.AddEntry(path, file);
        }

        /// <summary>
        /// Get a file content from the archive
        /// </summary>
        /// <param name="path">the path/name of the file in the archive</param>
        /// <returns>the file content as a byte array</returns>
        protected byte[] GetFileContent(string path)
        {
            var file = BaseArchive.GetEntry(path);
            // A missing entry gives null, which the info properties treat as not present.
            return (file != null) ? file.Content : null;
        }

        // properties

        /// <summary>
        /// DriveInfo objects
        /// </summary>
        protected DriveInfo DriveInfoBase
        {
            // Once read or set, the cached object is returned and the entry is not parsed again.
            get
            {
                if (_drivInfo != null) return _drivInfo;
                if (_driveInfoFile != null)
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(DriveInfo));
                        TextReader readeur = new StreamReader(new MemoryStream(_driveInfoFile));

                        _drivInfo = (DriveInfo)serializer.Deserialize(readeur);
                        readeur.Close();
                    }
                    catch (Exception e)
                    {
                        // On a malformed entry the error is logged and null is returned. The field
                        // stays null, so the next get parses the entry again.
                        _logger.ErrorWithFormat("Unable to deserialize driveInfoFile {0}", e.Message);
                    }
                }
                return _drivInfo;
            }
            set
            {
                // The cache takes the new value before serializing, so it holds even if writing
                // the entry fails.
                _drivInfo = value;
                // Assigning null clears only the cache. The stored entry stays in the archive and
                // is read back on the next get.
                if (_drivInfo != null)
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(DriveInfo));
                        MemoryStream ms = new MemoryStream();
                        TextWriter writer = new StreamWriter(ms);
                        serializer.Serialize(writer, _drivInfo);

                        _driveInfoFile = ms.ToArray();

                        writer.Close();
                    }
                    catch (Exception e)
                    {
                        _logger.ErrorWithFormat("Unable to serialize versionInfoFile {0}", e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// VersionInfo infos
        /// </summary>
        protected internal VersionInfo VersionInfoBase
        {
            // This is protected internal so DCTFileProvider can read the version. Within this
            // class only the new-package constructor sets it.
            get
            {
                if (_versionInfo != null) return _versionInfo;
                if (_versionInfoFile != null)
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(VersionInfo));
                        TextReader readeur = new StreamReader(new MemoryStream(_versionInfoFile));

                        _versionInfo = (VersionInfo)serializer.Deserialize(readeur);
                        readeur.Close();
                    }
                    catch (Exception e)
                    {
                        _logger.ErrorWithFormat("Unable to deserialize versionInfoFile {0}", e.Message);
                    }
                }
                return _versionInfo;
            }
            // This follows the same rules as DriveInfoBase: the cache is updated first, and a null
            // value leaves the stored entry untouched.
            private set
            {
                _versionInfo = value;
                if (_versionInfo != null)
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(VersionInfo));
                        MemoryStream ms = new MemoryStream();
                        TextWriter writer = new StreamWriter(ms);
                        serializer.Serialize(writer, _versionInfo);

                        _versionInfoFile = ms.ToArray();

                        writer.Close();
                    }
                    catch (Exception e)
                    {
                        _logger.ErrorWithFormat("Unable to serialize versionInfoFile {0}", e.Message);
                    }
                }
            }
        }
    }
}
