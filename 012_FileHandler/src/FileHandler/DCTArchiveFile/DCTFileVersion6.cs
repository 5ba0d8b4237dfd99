using FileHandler.DCTArchiveFile.DTO;
using System;

namespace FileHandler.DCTArchiveFile
{
    /// <summary>
    /// Version 6
    /// Version Diamond4.3
    /// 
    /// Added XML DataTable files. <see cref="AddXMLDataTable(string, byte[])"/>
    /// </summary>
    public class DCTFileVersion6 : DCTFileVersion5
    {
        /// <summary>
        /// The trailing backslash lets a table name be appended directly to give a path inside this
        /// folder.
        /// </summary>
        public const string XMLDataTableDirectoryName = "XMLDataTables\\";

        /// <summary>
        /// Used for a new archive, so the version is recorded at creation.
        /// </summary>
        internal DCTFileVersion6(A.c9eabae1b1848adf4907e63028ea0a9c1 archive)
            : this(new VersionInfo { Version = A.c2c7c8f0872d8455c57bdf2e2c92b48f3.c3a6ec435a77c2afd1b081f56478074c6(76) }, archive)
        {}
        /// <summary>
        /// Subclasses call this to record their own version instead.
        /// </summary>
        internal DCTFileVersion6(VersionInfo versionInfo, A.c9eabae1b1848adf4907e63028ea0a9c1 archive)
            : base(versionInfo, archive)
        {
            
        }
        internal DCTFileVersion6(A.c17826d91a3d01e8f6bb764a7a481ff5e existingFile, A.c9eabae1b1848adf4907e63028ea0a9c1 archive) 
            : base(existingFile, archive)
        {}

        /// <summary>
        /// Add Buffer Table Data in XML format to the DCT file.
        /// </summary>
        public void AddXMLDataTable(string dataTableName, byte[] data)
        {
            // The table name is appended unchanged, so the caller's name sets the entry name.
            var c = SetFileContent(A.c18509eb3a4f8df0a304c42cbe71da681.c4c446bed00b1407ab5c407f4f65bdd66(1130) + dataTableName, data);
        }
    }
}
