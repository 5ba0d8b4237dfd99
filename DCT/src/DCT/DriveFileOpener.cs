using System;
using System.Collections.Generic;
using System.IO;
using FileHandler.Archive;
using FileHandler.DCTArchiveFile;
using GalbeVan;
using RendaNia;

namespace DCT
{
    /// <summary>
    /// Opens the files that hold a drive: parameter (.dpd), fault (.dfd) and user set (.par, and
    /// .dfv as a .dct archive names it) files are read into a new offline drive named after the
    /// file. A .dct or .dsd archive holds such files, with monitor and data logger files.
    /// </summary>
    public static class DriveFileOpener
    {
        /// <summary>
        /// True for the extensions that open into a drive.
        /// </summary>
        public static bool IsDriveFile(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".dpd":
                case ".dfd":
                case ".par":
                case ".dfv":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True for the archives: a drive's .dct file and the .dsd file of a service export.
        /// </summary>
        public static bool IsArchive(string path)
        {
            string extension = Path.GetExtension(path).ToLowerInvariant();
            return extension == ".dct" || extension == ".dsd";
        }

        /// <summary>
        /// Reads the file into a new drive: a user set drive for .par and .dfv, else a file drive.
        /// The drive keeps the path, so Save writes back to it.
        /// </summary>
        public static Drive Open(string path)
        {
            string extension = Path.GetExtension(path).ToLowerInvariant();
            bool userSet = extension == ".par" || extension == ".dfv";
            Drive drive = new Drive(userSet ? DriveProperties.DriveType.USERSET : DriveProperties.DriveType.File);
            ItemGroup root = null;
            ConvPairTables tables = null;
            ItemXMLParser parser = new ItemXMLParser(ItemXMLParser.Mode.READ, null, ItemXMLParser.DocumentType.UNDEFINED, null);
            parser.OpenXML(path, drive, ref root, ref tables);
            drive.ConvPairTableStorage = tables;
            drive.SetRootGroup(root);
            drive.DriveName = Path.GetFileNameWithoutExtension(path);
            drive.DriveProperties.FilePath = path;
            return drive;
        }

        /// <summary>
        /// Reads a .dct or .dsd archive and writes the files it holds that open on their own
        /// (parameter, user set, fault, monitor and data logger files) to a temporary folder, each
        /// named after the archive and the file; returns their paths in the archive's order. The
        /// files are deleted when the program ends.
        /// </summary>
        public static List<string> ExtractArchive(string path)
        {
            Updater.UpdateLogger log = new Updater.UpdateLogger();
            DCTFileVersion0 archive = new DCTFileProvider(new ZipArchiveProvider(log), log).OpenFile(path);
            if (archive == null)
            {
                throw new Exception("Not an archive: " + path);
            }
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            List<string> files = new List<string>();
            foreach (string entry in archive.BaseArchive.GetEntryList())
            {
                string extension = Path.GetExtension(entry).ToLowerInvariant();
                if (IsDriveFile(entry) || extension == ".dmd" || extension == ".vdl")
                {
                    string file = Path.Combine(folder, Path.GetFileNameWithoutExtension(path) + " " + Path.GetFileName(entry));
                    File.WriteAllBytes(file, archive.BaseArchive.GetEntry(entry).Content);
                    TempFileManager.AddFile(file);
                    files.Add(file);
                }
            }
            return files;
        }
    }
}
