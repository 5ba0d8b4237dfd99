/*
 * Lets callers move data-logger files between the device and local files. Each Get method asks the
 * base class for the file's bytes and passes the result to SaveFileFromReturnValue, which writes
 * the bytes to the destination path only when the device read succeeded. Each Set method reads a
 * local file with FileReadWrite and passes its bytes to the base upload. Errors come back inside a
 * DLFacadeReturn rather than as exceptions. OpenConnection must succeed first, since the base
 * device calls pass the handle it obtains.
 */
using System;
using System.Linq;
using EMI;
using CommUtils;
using FileHandler;


namespace DataLogger
{
    /* This class handles only whole bytes w/o requiring any conversions (like endianess)
     */
    public class DLFileInterface : DataLogger
    {
        public DLFileInterface(byte number, ExternalMessageInterface2 EMI)
            : base(number, EMI)
        {

        }

        /// <summary>
        /// Exposes the base class's protected connection methods publicly; both calls simply
        /// delegate.
        /// </summary>
        public DLFacadeReturn OpenConnection()
        {
            return base.OpenConnection();
        }

        public DLFacadeReturn CloseConnection()
        {
            return base.CloseConnection();
        }

        #region ReceiveFiles
        public DLFacadeReturn Log_GetLogFile(string sourcePath, string destinationPath)
        {
            return SaveFileFromReturnValue(base.Log_GetLogFile(sourcePath), destinationPath);
        }

        /// <summary>
        /// Saves a specified datalogger settings file to a given external destination path
        /// </summary>
        public DLFacadeReturn Settings_GetSettingsFile(string sourcePath, string destinationPath)
        {
            return SaveFileFromReturnValue(base.Settings_GetSettingsFile(sourcePath), destinationPath);
        }

        public DLFacadeReturn Settings_GetUserSettins(string destinationPath)
        {
            return SaveFileFromReturnValue(base.Settings_GetUserSettings(), destinationPath);
        }
        #endregion
        #region SendFiles
        /// <summary>
        /// Loads a file from a given external source path, which will then be loaded to the datalogger.
        /// _Datalogger needs to be restarted_ after sending so it will take effect.
        /// </summary>
        public DLFacadeReturn Settings_SetUserSettings(string sourcePath)
        {
            try
            {
                // A missing or unreadable source file is caught below and returned as a failed
                // result, and nothing is sent to the device in that case.
                byte[] file = FileReadWrite.ReadFile(sourcePath);
                return base.Settings_SetUserSettings(file);
            }
            catch (Exception exc)
            {
                return new DLFacadeReturn(false, exc);
            }
        }

        public DLFacadeReturn Settings_GetCurrentSettings(string destinationPath)
        {
            return SaveFileFromReturnValue(base.Settings_GetCurrentSettings(), destinationPath);
        }

        public DLFacadeReturn Settings_SetCurrentSettings(string sourcePath)
        {
            try
            {
                byte[] file = FileReadWrite.ReadFile(sourcePath);
                return base.Settings_SetCurrentSettings(file);
            }
            catch (Exception exc)
            {
                return new DLFacadeReturn(false, exc);
            }
        }
        #endregion

        /// <summary>
        /// Reuses the device result object. A failed read is returned as it is, without touching
        /// the disk. A failed write marks the object unsuccessful and attaches the write exception,
        /// so the caller sees one status covering both steps.
        /// </summary>
        private DLFacadeReturn SaveFileFromReturnValue(DLFacadeReturn<byte[]> returnValue, string destinationPath)
        {
            if (returnValue.OperationSuccessful)
            {
                try
                {
                    FileReadWrite.SaveFile(destinationPath, returnValue.ReturnValue);
                    returnValue.OperationSuccessful = true;
                }
                catch (Exception e)
                {
                    returnValue.OperationSuccessful = false;
                    returnValue.Exception = e;
                }
            }
            return returnValue;
        }
    }
}
