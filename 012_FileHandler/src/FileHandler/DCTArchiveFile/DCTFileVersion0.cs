using System;
using FileHandler.DCTArchiveFile.DTO;

namespace FileHandler.DCTArchiveFile
{
    /// <summary>
    /// Implementation of DCT-File, File Format Version 0.
    /// </summary>
    public class DCTFileVersion0 : DCTFileBase
    {
        internal DCTFileVersion0(VersionInfo versionInfo, Interface.ILogger logger)
            : base(versionInfo, logger)
        {
        }
        /// <summary>
        /// Opens an existing archive instead of starting a new one.
        /// </summary>
        internal DCTFileVersion0(Interface.IARCHV3Archiv input, Interface.ILogger logger)
            : base(input, logger)
        {
        }

        #region Public Methods

        /// <summary>
        ///     Holt das Dataloggerfile mit angegebenen Nummer aus dem Archiv.
        /// </summary>
        /// <param name="number">Nummer des zu holenden Datalogger Files: 0, 1, 2, 3, ...</param>
        /// <returns>Datalogger Filedaten in einem n Byte-Array</returns>
        public byte[] GetDataloggerFile(uint number)
        {
            // The number is inserted into Constants.DataLoggerFileWithNumber, so each number
            // addresses its own entry. Numbers are not checked against any range.
            var file = GetFile(string.Format(Constants.DataLoggerFileWithNumber, number));
            if (file == null)
            {
                // A missing entry yields null rather than an empty array, so callers must check
                // before using the bytes.
                return null;
            }
            return file.Content;
        }

        /// <summary>
        ///     Schreibt das Dataloggerfile mit angegebenen Nummer in das Archiv.
        /// </summary>
        /// <param name="number">Nummer des zu schreibenden Datalogger Files: 0, 1, 2, 3, ...</param>
        /// <param name="content">Datalogger Filedaten in einem n Byte-Array</param>
        public void SetDataloggerFile(uint number, byte[] content)
        {
            // The result of SetFileContent is not passed on, so the caller cannot tell whether the
            // write took place.
            var result = SetFileContent(string.Format(Constants.DataLoggerFileWithNumber, number), content);
        }
        #endregion

        #region Public File Properties
        /// <summary>
        /// Datalogger type 1
        /// </summary>
        public File DataLoggerFile1
        {
            get { return GetFile(Constants.DataLatmaxLoggerFileTypeOne); }
            // Only the Content of the given File is stored. A null value throws
            // NullReferenceException here, and the same holds for the other File setters below.
            set { var result = SetFileContent(Constants.DataLatmaxLoggerFileTypeOne, value.Content); }
        }

        /// <summary>
        /// Datalogger type 2
        /// </summary>
        public File DataLoggerFile2
        {
            get { return GetFile(Constants.DataLatmaxLoggerFileTypeTwo); }
            set { var result = SetFileContent(Constants.DataLatmaxLoggerFileTypeTwo, value.Content); }
        }

        /// <summary>
        ///     Gets the parameter file, which represents the CON/PMS Files on the device
        /// </summary>
        public File ParameterFile
        {
            get { return GetFile(Constants.ParameterFile); }
            set { var result = SetFileContent(Constants.ParameterFile, value.Content); }
        }

        /// <summary>
        ///     Gets the UserSet file, which represent the files on the device
        /// </summary>
        public File UserSetFile
        {
            get { return GetFile(Constants.UserSetFile); }
            set { var result = SetFileContent(Constants.UserSetFile, value.Content); }
        }

        /// <summary>
        ///     Gets the monitoring file, which represent the files on the device
        /// </summary>
        public File MonitoringFile
        {
            get { return GetFile(Constants.MonitoringFile); }
            set { var result = SetFileContent(Constants.MonitoringFile, value.Content); }
        }

        /// <summary>
        ///     Gets the fault file, which represent the files on the device
        /// </summary>
        public File FaultFile
        {
            get { return GetFile(Constants.FaultFile); }
            set { var result = SetFileContent(Constants.FaultFile, value.Content); }
        }
        #endregion
    }
}
