/*
 * Extends the version 6 archive format with a cycle-counter entry. The write-only CycleCountersTxt
 * property passes its bytes to the inherited SetFileContent under a fixed entry name. The
 * constructors either create a new file with its own version number or wrap an existing archive.
 */
using FileHandler.DCTArchiveFile.DTO;
using System;

namespace FileHandler.DCTArchiveFile
{
    /// <summary>
    /// Version 7
    /// 
    /// Cycle Counter file added.
    /// </summary>
    public class DCTFileVersion7 : DCTFileVersion6
    {
        /// <summary>
        /// Unlike version 6 XML data tables, this name gets no directory prefix, so the entry sits
        /// at the archive root.
        /// </summary>
        public const string CycleCountersName = "CycleCounters.txt";

        

        /// <summary>
        /// Builds the VersionInfo from Core.Constants and chains to the constructor below.
        /// </summary>
        internal DCTFileVersion7(VFC.CommInterfaces.ILog archive)
            : this(new VersionInfo { Version = Core.Constants.GetInt32(80) }, archive)
        { }
        internal DCTFileVersion7(VersionInfo versionInfo, VFC.CommInterfaces.ILog archive)
            : base(versionInfo, archive)
        {

        }
        internal DCTFileVersion7(VFC.CommInterfaces.IArchive existingFile, VFC.CommInterfaces.ILog archive)
            : base(existingFile, archive)
        { }

        /// <summary>
        /// Add Cycle Counters to DCT file.
        /// </summary>
        public byte[] CycleCountersTxt
        {
            set
            {
                var c = SetFileContent(CycleCountersName, value);
            }
        }
    }
}
