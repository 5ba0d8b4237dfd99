using System.IO;

namespace FileHandler.DCTArchiveFile
{
    /// <summary>
    /// Implementation of DCT-File, File Format Version 3.
    /// </summary>
    public class DCTFileVersion3 : DCTFileVersion2
    {
        #region Constants
        /// <summary>
        /// The Fault History File Binary
        /// </summary>
        protected const string _faultHistoryBinary = "bup.bin";

        /// <summary>
        /// The Fault History File CSV
        /// </summary>
        protected const string _faultHistoryCSV = "bup.csv";

        /// <summary>
        /// The Fault History folder
        /// </summary>
        protected const string _faultHistoryFolder = @"Faults\";
        #endregion

        /// <summary>
        /// New archives made this way are stamped as format version 3.0.
        /// </summary>
        internal DCTFileVersion3(VFC.CommInterfaces.ILog logger) :
            this(new DTO.VersionInfo { Version = 3 }, logger)
        {
        }
        internal DCTFileVersion3(DTO.VersionInfo versionInfo, VFC.CommInterfaces.ILog logger)
            : base(versionInfo, logger)
        {
        }
        internal DCTFileVersion3(VFC.CommInterfaces.IArchive input, VFC.CommInterfaces.ILog logger)
            : base(input, logger)
        {
        }

        #region Public File Properties

        /// <summary>
        ///     Gets or sets fault log book binary file
        /// </summary>
        public byte[] FaultHistoryBinary
        {
            // _faultHistoryFolder already ends in a separator, so Path.Combine adds none:
            // "Faults\" and "bup.bin" give "Faults\bup.bin". Getter and setter build the same
            // name, so they address one entry.
            get { return GetFileContent(Path.Combine(_faultHistoryFolder, _faultHistoryBinary)); }
            set { var result = SetFileContent(Path.Combine(_faultHistoryFolder, _faultHistoryBinary), value); }
        }

        /// <summary>
        ///     Gets or sets fault log book CSV file
        /// </summary>
        public byte[] FaultHistoryCSV
        {
            // Same rule as the binary file, giving "Faults\bup.csv".
            get { return GetFileContent(Path.Combine(_faultHistoryFolder, _faultHistoryCSV)); }
            set { var result = SetFileContent(Path.Combine(_faultHistoryFolder, _faultHistoryCSV), value); }
        }

        #endregion
    }
}
