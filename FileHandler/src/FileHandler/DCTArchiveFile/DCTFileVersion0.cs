using System;
using FileHandler.DCTArchiveFile.DTO;
using File = VFC.CommInterfaces.IArchiveEntry;

namespace FileHandler.DCTArchiveFile
{
    /// <summary>
    /// Implementation of DCT-File, File Format Version 0.
    /// </summary>
    public class DCTFileVersion0 : DCTFileBase
    {
        internal DCTFileVersion0(VersionInfo versionInfo, VFC.CommInterfaces.ILog logger)
            : base(versionInfo, logger)
        {
        }
        /// <summary>
        /// Opens an existing archive instead of starting a new one.
        /// </summary>
        internal DCTFileVersion0(VFC.CommInterfaces.IArchive input, VFC.CommInterfaces.ILog logger)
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
            // The number is inserted into _dlFileName, so each number
            // addresses its own entry. Numbers are not checked against any range.
            var file = GetFile(string.Format(_dlFileName, number));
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
            var result = SetFileContent(string.Format(_dlFileName, number), content);
        }
        #endregion

        #region Public File Properties
        /// <summary>
        /// Datalogger type 1
        /// </summary>
        public File DataLoggerFile1
        {
            get { return GetFile(_dl1FileName); }
            // Only the Content of the given File is stored. A null value throws
            // NullReferenceException here, and the same holds for the other File setters below.
            set { var result = SetFileContent(_dl1FileName, value.Content); }
        }

        /// <summary>
        /// Datalogger type 2
        /// </summary>
        public File DataLoggerFile2
        {
            get { return GetFile(_dl2FileName); }
            set { var result = SetFileContent(_dl2FileName, value.Content); }
        }

        /// <summary>
        ///     Gets the parameter file, which represents the CON/PMS Files on the device
        /// </summary>
        public File ParameterFile
        {
            get { return GetFile(_parameterFileName); }
            set { var result = SetFileContent(_parameterFileName, value.Content); }
        }

        /// <summary>
        ///     Gets the UserSet file, which represent the files on the device
        /// </summary>
        public File UserSetFile
        {
            get { return GetFile(_userSetFileName); }
            set { var result = SetFileContent(_userSetFileName, value.Content); }
        }

        /// <summary>
        ///     Gets the monitoring file, which represent the files on the device
        /// </summary>
        public File MonitoringFile
        {
            get { return GetFile(_monitoringFileName); }
            set { var result = SetFileContent(_monitoringFileName, value.Content); }
        }

        /// <summary>
        ///     Gets the fault file, which represent the files on the device
        /// </summary>
        public File FaultFile
        {
            get { return GetFile(_faultsFileName); }
            set { var result = SetFileContent(_faultsFileName, value.Content); }
        }
        #endregion
    }
}
