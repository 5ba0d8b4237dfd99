// Stand-in for the maker's file-system helpers (PELDEBEX.CommUtils.CFileSystem and
// Util.Functions), with the members FileHandler.RENLATOR and DCTFileVersion2 call.
using System.IO;

namespace PELDEBEX.CommUtils
{
    public static class CFileSystem
    {
        /// <summary>
        /// Writes the content to the file, creating or overwriting it.
        /// </summary>
        public static void SaveFileContent(string filePath, byte[] content)
        {
            File.WriteAllBytes(filePath, content);
        }
    }
}

namespace Util
{
    public static class Functions
    {
        /// <summary>
        /// Reads the whole file.
        /// </summary>
        public static byte[] LoadFile(string filePath)
        {
            return File.ReadAllBytes(filePath);
        }
    }
}
