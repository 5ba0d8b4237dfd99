/*
 * Saves and loads DCT files whose datalogger settings are stored as a zip archive nested inside
 * the DCT file. SaveDctFile creates a new version-7 file carrying the drive's information. It then
 * has the session write its settings into a fresh zip archive, turns that archive into bytes and
 * stores them as the first datalogger entry before writing the file. OpenDctFile reverses this: it
 * unpacks the nested archive when the entry exists, and otherwise uses the file's base archive.
 * Each call builds its own context, provider and file handler, so no state is shared between
 * calls.
 */
using System.IO;
using System.Linq;
using System.Windows;
using GalbeVan;
using FileHandler.Archive;
using FileHandler.DCTArchiveFile;




namespace App.Drives
{
    internal static class DctFileStorage
    {
        public static bool SaveDctFile(string file, Drive drive, ArchiveSession dataloggerGUISettings)
        {
            var logger = new ArchiveContext();
            var archive = new ZipArchiveProvider(logger);
            var fileHandler = new DCTFileProvider(archive, logger);
            DCTFileVersion7 dctFile = fileHandler.CreateNewFile();
            dctFile.DriveInfo = drive.DriveInformation;

            IArchive fileArchive = new FileHandler.Archive.ZipArchive(logger);

            // The parameter is passed by ref, so SaveFile may swap in a different archive
            // instance, and the swapped-in archive is the one serialized below.
            dataloggerGUISettings.SaveFile(ref fileArchive);


            MemoryStream saveMemoryStream;
            // If the archive cannot be serialized, no file is written and false is returned.
            if (archive.SaveArchive(fileArchive, out saveMemoryStream))
            {
                dctFile.DataLoggerFile1 = new ArchiveEntry(null, saveMemoryStream.ToArray(), logger);


                return fileHandler.SaveFile(file, dctFile);
            }

            return false;
        }

        public static ArchiveSession OpenDctFile(string file)
        {
            var logger = new ArchiveContext();
            var archive = new  ZipArchiveProvider(logger);
            var fileHandler = new DCTFileProvider(archive, logger);
            var dctFile = fileHandler.OpenFile(file);

            // Returns null when the file cannot be opened or when the nested datalogger archive
            // fails to open.
            if (dctFile != null)
            {
                if (dctFile.DataLoggerFile1 != null)
                {
                    IArchive fileArchive;
                    if (archive.OpenArchive(dctFile.DataLoggerFile1, out fileArchive))
                    {

                        return new ArchiveSession(fileArchive);
                    }
                }
                else
                {
                    return new ArchiveSession(dctFile.BaseArchive);
                }
            }
            return null;
        }
    }
}
