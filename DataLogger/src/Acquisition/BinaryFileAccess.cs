/*
 * Lets a device session copy data from the device into local files and push base64-decoded content
 * from a local origin back onto the device. Each export reads an OperationResult<byte[]> from the
 * base session and hands it to SaveResult, which writes to disk only when the read succeeded.
 * Exceptions are caught and returned inside the result instead of being thrown, with the success
 * flag taken from an AppConfig lookup.
 */
using System;

using FileHandler;
using VFC.CommInterfaces;
using VFC.EMI;
using VFC.CommUtils;

namespace Acquisition
{
    public class BinaryFileAccess : DeviceSession
    {
    public BinaryFileAccess(
        byte deviceId,
        ConnectionSettings settings)
        : base(deviceId, settings)
    {
    }
        public FileResult Connect()
        {
            return base.Connect();
        }

        public FileResult Disconnect()
        {
            return base.Disconnect();
        }

        public FileResult WriteBinaryFile(
            string origin, string destination)
        {
            return SaveResult(
                base.ReadFile(origin),
                destination);
        }

        /// <summary>
        /// Same path as WriteBinaryFile, but the data comes from ReadFileBytes instead of ReadFile.
        /// </summary>
        public FileResult WriteEncodedFile(
            string origin, string destination)
        {
            return SaveResult(
                base.ReadFileBytes(origin),
                destination);
        }

        public FileResult ExportToFile(string destination)
        {
            return SaveResult(
                base.ReadDataBlock(),
                destination);
        }

        /// <summary>
        /// Decodes origin with FileIO.DecodeBase64 and writes the bytes through WriteFile; a
        /// decoding or writing exception becomes a FileResult whose success flag comes from
        /// AppConfig entry 900.
        /// </summary>
        public FileResult ReadFromBase64(
            string origin)
        {
            try
            {
                byte[] content =
                    FileIO.DecodeBase64(origin);
                return base.WriteFile(content);
            }
            catch (Exception e)
            {
                return new FileResult(AppConfig.GetInt(900) != 0, e);
            }
        }

        public FileResult ExportBackup(
            string destination)
        {
            return SaveResult(
                base.ReadDeviceFile(),
                destination);
        }

        /// <summary>
        /// Same as ReadFromBase64 except that the bytes go to WriteDeviceFile and a failure uses
        /// AppConfig entry 904.
        /// </summary>
        public FileResult ReadFromText(
            string origin)
        {
            try
            {
                byte[] content =
                    FileIO.DecodeBase64(origin);
                return base.WriteDeviceFile(content);
            }
            catch (Exception e)
            {
                return new FileResult(AppConfig.GetInt(904) != 0, e);
            }
        }

        /// <summary>
        /// A failed read comes back unchanged and nothing is written; otherwise the same result
        /// object is returned with its success flag overwritten.
        /// </summary>
        private FileResult SaveResult(
            OperationResult
                <byte[]> result, string destination)
        {
            if (result.OperationSuccessful)
            {
                try
                {
                    FileIO.SaveBytes(destination, result.ReturnValue);
                    // After a successful save the flag is not simply left true but reset from
                    // AppConfig entry 908.
                    result.OperationSuccessful = AppConfig.GetInt(908) != 0;
                }
                catch (Exception e)
                {
                    // A save failure takes its flag from entry 912 and keeps the exception so the
                    // caller can inspect it.
                    result.OperationSuccessful = AppConfig.GetInt(912) != 0;
                    result.Exception = e;
                }
            }
            return result;
        }
    }
}
