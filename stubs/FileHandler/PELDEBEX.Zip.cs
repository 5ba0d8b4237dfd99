// Stand-in for the maker's zip-handler contracts (PELDEBEX.CommUtils.Data.ZipFileHandler,
// PELDEBEX.CommInterfaces.ZIPFileHandlerProvider), with the members FileHandler.Zip and
// ZipProvider use.
namespace PELDEBEX.CommUtils.Data
{
    /// <summary>
    /// Creates, extracts and edits zip files.
    /// </summary>
    public interface ZipFileHandler
    {
        string Password { get; set; }
        bool CreateZip(string zipFilePath, string sourceFilePath);
        bool UnZip(string zipFilePath, string destinationFilePath, bool recursive);
        bool AddFileToZip(string zipFilePath, string filePath);
        bool AddFolderToZip(string zipFilePath, string folderPath);
        void GetFileFromZip(string zipFilePath, string targetFile, out byte[] bytes);
    }
}

namespace PELDEBEX.CommInterfaces
{
    using PELDEBEX.CommUtils.Data;

    /// <summary>
    /// Hands out zip handlers.
    /// </summary>
    public interface ZIPFileHandlerProvider
    {
        ZipFileHandler NewZipFileHandler();
    }
}

namespace PELDEBEX.CommInterfaces.IVDBFiles
{
    /// <summary>
    /// Protection of a package's content; Plain is an unprotected package.
    /// </summary>
    public enum ProtocolType
    {
        Plain
    }
}
