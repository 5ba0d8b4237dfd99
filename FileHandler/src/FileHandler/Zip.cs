using System;
using System.Linq;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using PELDEBEX.CommInterfaces;
using PELDEBEX.CommUtils.Data;

namespace FileHandler
{
    /// <summary>
    /// Provides methods for dealing with files which are compressed to most widely used zip compress format.
    /// </summary>
    public class Zip : ZipFileHandler
    {
        private string zipPassword;
        /// <summary>
        /// Provides methods for dealing with files which are compressed to Zip compress format.
        /// </summary>
        public Zip() { }
        /// <summary>
        /// Gets or sets password for compressed file.
        /// </summary>
        public string Password { get { return zipPassword; } set { zipPassword = value; } }
        /// <summary>
        /// Deletes zip file if zip file exist
        /// </summary>
        /// <param name="zipFilePath">Zip file path</param>
        private void CheckAndDeleteZipFile(string zipFilePath)
        {
            if (File.Exists(zipFilePath))
            {
                File.Delete(zipFilePath);
            }
        }
        /// <summary>
        /// Creates destination directory if directory does not exist
        /// </summary>
        /// <param name="destinationFilePath">Zip file path</param>
        private void CheckAndCreateDirectory(string destinationFilePath)
        {
            if (!Directory.Exists(destinationFilePath))
            {
                // A missing destination is created here, so extraction always starts from an empty
                // folder whichever branch runs.
                var createDir = Directory.CreateDirectory(destinationFilePath);
            }
            else
            {
                // Only files get their attributes reset; subdirectories keep theirs, and the
                // delete below still relies on them being removable.
                var filesInDirectory = Directory.GetFiles(destinationFilePath, "*.*", SearchOption.AllDirectories);
                foreach (var file in filesInDirectory)
                {
                    // Read-only or hidden files make the recursive delete below throw, so every
                    // file is reset to Normal attributes first.
                    File.SetAttributes(file, FileAttributes.Normal);
                }
                // Deleting the whole destination tree means a second extraction never mixes with
                // files left from an earlier one; anything already in that folder is lost.
                Directory.Delete(destinationFilePath, true);
                //No need to create destinationFilePath directory as FastZip class creates it 
            }
        }
        /// <summary>
        /// Creates Zip file from given parameters
        /// </summary>
        /// <param name="zipFilePath">Zip file path to be created</param>
        /// <param name="sourceFilePath">Source file or directory that input file creates zip from </param>
        /// <returns>True  if zip file is created succesfully,  otherwise False</returns>
        private bool CreateZipFile(string zipFilePath, string sourceFilePath)
        {
            try
            {
                FastZip zip = new FastZip();
                // An empty or null Password produces an archive without encryption.
                if (!string.IsNullOrEmpty(Password))
                {
                    zip.Password = Password;
                }
                // A single file is taken alone from its folder by OnlyFileFilter; for a folder the
                // true argument makes the walk include subfolders, and the empty filter takes every
                // file.
                if (File.Exists(sourceFilePath))
                {
                    zip.CreateZip(zipFilePath, Path.GetDirectoryName(Path.GetFullPath(sourceFilePath)), false, OnlyFileFilter(sourceFilePath));
                }
                else
                {
                    zip.CreateZip(zipFilePath, sourceFilePath, true, string.Empty);
                }
                return true;
            }
            catch (Exception ex)
            {
                // The inner exception is flattened into the message text, so its type and stack
                // trace are lost to the caller.
                throw new Exception("Error in creating Zip file" + "Zip file path: " + zipFilePath + "\n" + "Source file or directory:" + sourceFilePath + "\n" + "Message:" + ex.Message);
            }
        }
        /// <summary>
        /// Extract Zip file from given parameters
        /// </summary>
        /// <param name="zipFilePath">Zip file path to be extracted</param>
        /// <param name="destinationFilePath"> Destination file or directory that we want to extract files to</param>
        /// <returns>True  if extraction is succesfull, otherwise False</returns>
        private bool ExtractZipFile(string zipFilePath, string destinationFilePath, bool recursive)
        {
            try
            {
                FastZip zip = new FastZip();
                if (!string.IsNullOrEmpty(Password))
                {
                    zip.Password = Password;
                }
                // An empty filter extracts every entry. The destination was already emptied by
                // CheckAndCreateDirectory, and FastZip creates the folder again when needed.
                zip.ExtractZip(zipFilePath, destinationFilePath, string.Empty);

                // Only archives in the top folder of each extraction are unpacked again; .zip
                // files in subfolders are left packed.
                if (recursive)
                {
                    DirectoryInfo di = new DirectoryInfo(destinationFilePath);
                    FileInfo[] fileInfoArray = di.GetFiles("*.zip");
                    if (fileInfoArray.Length > 0)
                    {
                        foreach (var fileInfo in fileInfoArray)
                        {
                            // Each nested archive is unpacked into a folder named after it beside
                            // the archive itself, so a.zip becomes folder a. Nested archives use
                            // the same password as the outer one, and the result flag is never
                            // checked because any failure throws instead.
                            bool Result = ExtractZipFile(fileInfo.FullName, Path.Combine(destinationFilePath, Path.GetFileNameWithoutExtension(fileInfo.Name)), true);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("Error in unzipping files" + "Zip file path: " + zipFilePath + "\n" + "Destination file or directory:" + destinationFilePath + "\n" + "Message:" + ex.Message);
            }
        }
        /// <summary>
        /// Add file to existing zip file
        /// </summary>
        /// <param name="zipFilePath">Full path to zip file</param>
        /// <param name="filePath">Full path to file which will be added</param>
        /// <returns>True if the operation succeeded</returns>
        private bool AddFile(string zipFilePath, string filePath)
        {
            try
            {
                // The archive must already exist, because ZipFile opens it for update and never
                // creates it.
                if (!File.Exists(zipFilePath))
                {
                    throw new Exception("File path " + zipFilePath + " cannot be found.");
                }
                else if (!File.Exists(filePath))
                {
                    throw new Exception("File path " + filePath + " cannot be found.");
                }
                // A set Password encrypts the added file like the rest of the archive.
                var zipFile = new ZipFile(zipFilePath);
                if (!string.IsNullOrEmpty(Password))
                {
                    zipFile.Password = Password;
                }
                zipFile.BeginUpdate();
                zipFile.Add(filePath);
                // Changes are written only at CommitUpdate; when an exception comes before Close,
                // the file handle stays open.
                zipFile.CommitUpdate();
                zipFile.Close();
                return true;
            }
            catch (Exception e)
            {
                throw new Exception("Error in adding file to zip file:" + e.Message);
            }
        }
        /// <summary>
        /// Add folder to an existing zip
        /// </summary>
        /// <param name="zipFilePath">Full path to zip file</param>
        /// <param name="folderPath">Full path to folder to be added</param>
        /// <returns>True if the operation succeeded</returns>
        private bool AddFolder(string zipFilePath, string folderPath)
        {
            try
            {
                //Check if needed files exists
                if (!File.Exists(zipFilePath))
                {
                    throw new Exception("File path " + zipFilePath + " cannot be found.");
                }
                else if (!Directory.Exists(folderPath))
                {
                    throw new Exception("Directory path " + folderPath + " cannot be found.");
                }

                var zipFile = new ZipFile(zipFilePath);
                if (!string.IsNullOrEmpty(Password))
                {
                    zipFile.Password = Password;
                }
                // Entry names start at the folder's own name. AddDirectory adds only the directory
                // entry, so the folder's files, subfolders included, are added one by one.
                var folder = new DirectoryInfo(folderPath);
                zipFile.NameTransform = new ZipNameTransform(folder.Parent.FullName);
                zipFile.BeginUpdate();
                zipFile.AddDirectory(folder.FullName);
                foreach (var file in folder.GetFiles("*", SearchOption.AllDirectories))
                {
                    zipFile.Add(file.FullName);
                }
                zipFile.CommitUpdate();
                zipFile.Close();
                return true;
            }
            catch (Exception e)
            {
                throw new Exception("Error in adding file to zip file:" + e.Message);
            }
        }
        /// <summary>
        /// Get raw file from zip file
        /// </summary>
        /// <param name="zipFilePath">Full path to zip file to get file from</param>
        /// <param name="targetFile">The file to fetch from zip file. The file must be supplied without prefixed path e.g. "myFile.txt"</param>
        /// <param name="bytes">Out parameter. Raw data content of target file</param>
        private void GetFileFromZipFile(string zipFilePath, string targetFile, out byte[] bytes)
        {
            using (ZipFile outerZipFile = new ZipFile(zipFilePath))
            {
                try
                {                        
                    // Encrypted entries are readable only when the password is set before the
                    // input stream is opened.
                    if (!string.IsNullOrEmpty(zipPassword))
                    {
                        outerZipFile.Password = zipPassword;
                    }

                    // GetEntry matches the full entry name stored in the archive, so a file inside
                    // a folder of the archive is found only when its folder prefix is part of
                    // targetFile.
                    ZipEntry innerZipEntry = outerZipFile.GetEntry(targetFile);

                    // A missing entry raises an exception rather than returning an empty array, so
                    // callers never receive a null bytes value.
                    if (innerZipEntry == null)
                    {
                        throw new Exception("Error in finding file: " + targetFile + " from Zip file");
                    }

                    StreamConverter converter = new StreamConverter();

                    // The returned array length is the entry size that getSizeOfZipEntry
                    // reports.
                    bytes = converter.GetFileAsByteArray(outerZipFile.GetInputStream(innerZipEntry), getSizeOfZipEntry(innerZipEntry));
                }
                finally
                {
                    // Close in the finally block runs before the using block disposes the ZipFile,
                    // so the archive handle is released whether or not the read succeeded.
                    outerZipFile.Close();
                }
            }
        }
        /// <summary>
        /// Get the length of the given entry
        /// </summary>
        /// <param name="zipEntry"></param>
        /// <returns>The size of the requested zip entry </returns>
        private int getSizeOfZipEntry(ZipEntry zipEntry)
        {
            // The uncompressed size comes from the archive's central directory. The long size is
            // cast to int, so a size above int.MaxValue overflows into a wrong value.
            return (int)zipEntry.Size;
        }
        #region ZipFileHandler Members     
        /// <summary>
        /// Creates Zip file from input file named zipFilePath  
        /// </summary>
        /// <param name="zipFilePath">Zip file path </param>
        /// <param name="sourceFilePath">Source file path</param>
        /// <returns>True  if zip file is created succesfully, otherwise False</returns>
        public bool CreateZip(string zipFilePath, string sourceFilePath)
        {
            try
            {
                // Any existing archive at the target path is deleted first, so the result never
                // holds entries from an older archive.
                CheckAndDeleteZipFile(zipFilePath);
                return CreateZipFile(zipFilePath, sourceFilePath);

            }
            catch (Exception e)
            {
                throw new Exception("Error in creating file. " + "Target zip file:" + zipFilePath + "Source file/folder:" + sourceFilePath + "Message: " + e.Message);
            }
        }
        /// <summary>
        ///Extract Zip file from  zipFilePath to destinationFilePath   
        /// </summary>
        /// <param name="zipFilePath">Zip file path</param>
        /// <param name="destinationFilePath">Destination file path</param>
        /// <returns>True if unzip file is extracted succesfully, otherwise False </returns>
        public bool UnZip(string zipFilePath, string destinationFilePath, bool recursive)
        {
            try
            {
                // The destination is cleared before extraction, so everything already in that
                // folder is lost even when the extraction fails afterwards.
                CheckAndCreateDirectory(destinationFilePath);
                return ExtractZipFile(zipFilePath, destinationFilePath, recursive);
            }
            catch (Exception e)
            {
                throw new Exception("Error in extracting file. " + "File or Folder:" + zipFilePath + "Message: " + e.Message);
            }
        }
        public bool AddFileToZip(string zipFilePath, string filePath)
        {
            try
            {
                return AddFile(zipFilePath, filePath);
            }
            catch (Exception e)
            {
                throw new Exception("Error in adding file to zip file:" + e.Message);
            }
        }
        public bool AddFolderToZip(string zipFilePath, string folderPath)
        {
            try
            {
                return AddFolder(zipFilePath, folderPath);
            }
            catch (Exception e)
            {
                throw new Exception("Error in adding file to zip file:" + e.Message);
            }
        }
        /// <summary>
        /// Get raw file from zip file
        /// </summary>
        /// <param name="zipFilePath">Full path to zip file to get file from</param>
        /// <param name="targetFile">The file to fetch from zip file. The file must be supplied without
        /// prefixed path e.g. "myFile.txt", no prefix file path allowed.</param>
        /// <param name="bytes">Raw data content of target file</param>
        public void GetFileFromZip(string zipFilePath, string targetFile, out byte[] bytes)
        {
            try
            {
                GetFileFromZipFile(zipFilePath, targetFile, out bytes);
            }
            catch (Exception e)
            {
                throw new Exception("Error in getting file from zip file:" + e.Message);
            }
        }
        /// <summary>
        /// FastZip reads its filter as a regular expression over the full path of each file in the
        /// source directory, so the anchored, escaped full path takes this file alone.
        /// </summary>
        private static string OnlyFileFilter(string filePath)
        {
            return "^" + System.Text.RegularExpressions.Regex.Escape(Path.GetFullPath(filePath)) + "$";
        }
        public static void ZipOneFile(string targetFilePath, string filePath)
        {
            string tempPath = OnlyFileFilter(filePath);
            FastZip fz = new FastZip();
            // The archive is built from the file's whole folder with subfolders included, and only
            // names that match the filter are taken. No password is applied because the method is
            // static.
            fz.CreateZip(targetFilePath, Path.GetDirectoryName(filePath), true, tempPath);
        }
        #endregion
    }
}
