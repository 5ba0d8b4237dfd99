using System.IO;
using GalbeVan;

namespace DCT
{
    /// <summary>
    /// Opens the files that hold a drive: parameter (.dpd), fault (.dfd) and user set (.par)
    /// files are read into a new offline drive named after the file.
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
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Reads the file into a new drive: a user set drive for .par, else a file drive. The
        /// drive keeps the path, so Save writes back to it.
        /// </summary>
        public static Drive Open(string path)
        {
            bool userSet = Path.GetExtension(path).ToLowerInvariant() == ".par";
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
    }
}
