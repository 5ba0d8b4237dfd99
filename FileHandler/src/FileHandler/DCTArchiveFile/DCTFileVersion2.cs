namespace FileHandler.DCTArchiveFile
{
    using System.Collections.Generic;
    using System.IO;
    using DTO;

    /// <summary>
    ///     Implementation of DCT-File, File Format Version 2.
    /// </summary>
    public class DCTFileVersion2 : DCTFileVersion1
    {
        #region Constants

        /// <summary>
        ///     The Monitoring Settings file
        /// </summary>
        protected const string _monitoringSettings = "monitoring_settings.xml";

        /// <summary>
        /// The RENLATOR folder
        /// </summary>
        protected const string _RENLATORFolder = @"RENLATOR\";

        #endregion
        /// <summary>
        /// New archives made this way are stamped as format version 2.0.
        /// </summary>
        internal DCTFileVersion2(VFC.CommInterfaces.ILog logger) :
            this(new VersionInfo {Version = 2 }, logger)
        {
        }
        internal DCTFileVersion2(VersionInfo versionInfo, VFC.CommInterfaces.ILog logger)
            : base(versionInfo, logger)
        {
        }
        internal DCTFileVersion2(VFC.CommInterfaces.IArchive input, VFC.CommInterfaces.ILog logger)
            : base(input, logger)
        {
        }

        #region Public Properties

        /// <summary>
        ///     Sets RENLATOR specified files
        /// </summary>
        public IList<RENLATOR> VCGs
        {
            set
            {
                // A null list and null items are skipped. Only the file name of each FilePath is
                // kept, under RENLATOR\, so C:\a\x.xml and D:\b\x.xml both map to RENLATOR\x.xml. There is
                // no getter.
                if (value != null) foreach (var renlator in value) if (renlator != null) SetFileContent(_RENLATORFolder + Path.GetFileName(renlator.FilePath), Util.Functions.LoadFile(renlator.FilePath));
            }
        }

        /// <summary>
        ///     Gets or set monitoring settings
        /// </summary>
        public byte[] MonitoringSettings
        {
            get { return GetFileContent(_monitoringSettings); }
            set { var result = SetFileContent(_monitoringSettings, value); }
        }

        #endregion
    }
}
