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
        internal DCTFileVersion6(VFC.CommInterfaces.ILog archive)
            : this(new VersionInfo { Version = Core.Constants.GetInt32(76) }, archive)
        {}
        /// <summary>
        /// Subclasses call this to record their own version instead.
        /// </summary>
        internal DCTFileVersion6(VersionInfo versionInfo, VFC.CommInterfaces.ILog archive)
            : base(versionInfo, archive)
        {
            
        }
        internal DCTFileVersion6(VFC.CommInterfaces.IArchive existingFile, VFC.CommInterfaces.ILog archive) 
            : base(existingFile, archive)
        {}

        /// <summary>
        /// Add Buffer Table Data in XML format to the DCT file.
        /// </summary>
        public void AddXMLDataTable(string dataTableName, byte[] data)
        {
            // The table name is appended unchanged, so the caller's name sets the entry name.
            var c = SetFileContent(XMLDataTableDirectoryName + dataTableName, data);
        }
    }
}
