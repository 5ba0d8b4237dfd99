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
        public const string CycleCountersName = "CycleCounters.txt";

        

        /// <summary>
        /// Used for a new archive; records this class's version rather than Version 6's.
        /// </summary>
        internal DCTFileVersion7(A.c9eabae1b1848adf4907e63028ea0a9c1 archive)
            : this(new VersionInfo { Version = A.c2c7c8f0872d8455c57bdf2e2c92b48f3.c3a6ec435a77c2afd1b081f56478074c6(80) }, archive)
        { }
        /// <summary>
        /// Passes the version up through Version 6 to Version 5.
        /// </summary>
        internal DCTFileVersion7(VersionInfo versionInfo, A.c9eabae1b1848adf4907e63028ea0a9c1 archive)
            : base(versionInfo, archive)
        {

        }
        internal DCTFileVersion7(A.c17826d91a3d01e8f6bb764a7a481ff5e existingFile, A.c9eabae1b1848adf4907e63028ea0a9c1 archive)
            : base(existingFile, archive)
        { }

        /// <summary>
        /// Add Cycle Counters to DCT file.
        /// </summary>
        public byte[] CycleCountersTxt
        {
            // Write-only, so the content cannot be read back here; every assignment writes under
            // the same entry name.
            set
            {
                var c = SetFileContent(A.c18509eb3a4f8df0a304c42cbe71da681.c4c446bed00b1407ab5c407f4f65bdd66(1159), value);
            }
        }
    }
}
