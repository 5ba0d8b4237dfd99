using System;
using FileHandler.DCTArchiveFile.DTO;

namespace FileHandler.DCTArchiveFile
{
    /// <summary>
    /// Implementation of DCT-File, File Format Version 1.
    /// </summary>
    public class DCTFileVersion1 : DCTFileVersion0
    {
        #region Constants
        /// <summary>
        /// The Communication Diagnostics file
        /// </summary>
        protected const string _cdName = "communication_diagnostics.txt";

        /// <summary>
        /// The Drive Information file
        /// </summary>
        protected const string _diName = "drive_info.txt";

        /// <summary>
        /// The General Information file
        /// </summary>
        protected const string _giName = "general_info.txt";

        /// <summary>
        /// The Event Report file
        /// </summary>
        protected const string _erName = "event_report.txt";

        #endregion

        /// <summary>
        /// New archives made this way are stamped as format version 1.0.
        /// </summary>
        internal DCTFileVersion1(VFC.CommInterfaces.ILog logger) :
            this(new VersionInfo { Version = 1 }, logger)
        {
        }
        internal DCTFileVersion1(VersionInfo versionInfo, VFC.CommInterfaces.ILog logger)
            : base(versionInfo, logger)
        {
        }
        internal DCTFileVersion1(VFC.CommInterfaces.IArchive input, VFC.CommInterfaces.ILog logger)
            : base(input, logger)
        {
        }

        #region Public Properties
        /// <summary>
        ///     Get or Set the general DCT-File informations
        /// </summary>
        public DriveInfo DriveInfo
        {
            // Get and set both forward to DriveInfoBase, so this property and the base member
            // always show the same drive information.
            get { return DriveInfoBase; }
            set { DriveInfoBase = value; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Stores under any path given. Unlike the property setters, it returns the result of
        /// SetFileContent, so callers can see whether the entry was written.
        /// </summary>
        public bool AddEntry(string path, byte[] content)
        {
            return SetFileContent(path, content);
        }

        #endregion

        #region Public File Properties

        /// <summary>
        ///     Sets communication diagnostics file
        /// </summary>
        public byte[] CommunicationDiagnosticsTxt
        {
            // The four text reports are write-only here. This class offers no way to read them
            // back.
            set { var result = SetFileContent(_cdName, value); }
        }

        /// <summary>
        ///     Sets drive information file
        /// </summary>
        public byte[] DriveInfoTxt
        {
            set { var result = SetFileContent(_diName, value); }
        }

        /// <summary>
        ///     Sets general information file
        /// </summary>
        public byte[] GeneralInfoTxt
        {
            set { var result = SetFileContent(_giName, value); }
        }

        /// <summary>
        ///     Sets event report file
        /// </summary>
        public byte[] EventReportTxt
        {
            set { var result = SetFileContent(_erName, value); }
        }

        #endregion
    }
}
