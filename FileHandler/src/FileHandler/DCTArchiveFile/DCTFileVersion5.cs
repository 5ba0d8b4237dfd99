using System;
using System.IO;
namespace FileHandler.DCTArchiveFile
{
    /// <summary>
    /// Implementation of DCT-File, File Format Version 5.
    /// </summary>
    public class DCTFileVersion5 : DCTFileVersion4
    {
        #region Constants
        /// <summary>
        /// Name of the debug log archive
        /// </summary>
        public const string DebugLogArchiveName = "DebugLog.zip";
        /// <summary>
        /// Name of the statistic counters archive
        /// </summary>
        public const string StatisticCountersArchiveName = "StatisticCounters.csv";
        #endregion

        /// <summary>
        /// New archives made this way are stamped as format version 5.0.
        /// </summary>
        internal DCTFileVersion5(VFC.CommInterfaces.ILog logger) :
            this(new DTO.VersionInfo { Version = 5 }, logger)
        {
        }
        internal DCTFileVersion5(DTO.VersionInfo versionInfo, VFC.CommInterfaces.ILog logger)
            : base(versionInfo, logger)
        {
        }

        internal DCTFileVersion5(VFC.CommInterfaces.IArchive input, VFC.CommInterfaces.ILog logger)
            : base(input, logger)
        {
        }

        #region Public File Properties

        /// <summary>
        /// Sets debug log archive
        /// </summary>
        public byte[] DebugLogArchive
        {
            // Write-only: the debug log and statistic counters can be added to an archive, but
            // this class offers no way to read them back.
            set { var result = SetFileContent(DebugLogArchiveName, value); }
        }

        /// <summary>
        /// Sets statistic counters
        /// </summary>
        public byte[] StatisticCounters
        {
            set { var result = SetFileContent(StatisticCountersArchiveName, value); }
        }

        #endregion
    }
}
