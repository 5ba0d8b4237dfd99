/*
 * Opens, creates and saves DCT archive files through an injected archive provider. OpenFile wraps
 * a path in a read-only FileStream, asks the provider for an archive, and reads its version info
 * through a version-0 wrapper. It then swaps that wrapper for the class that matches the stored
 * version number. Saving hands the wrapper's underlying archive back to the provider, either to a
 * path or to a memory stream.
 */
using System.IO;
using VFC.CommInterfaces;
using VFCArchive = VFC.CommInterfaces.IArchive;

namespace FileHandler.DCTArchiveFile
{
    public class DCTFileProvider
    {
        private IArchiveProvider _archiveProvider;
        private ILog _logger;

        public DCTFileProvider(IArchiveProvider archiveProvider, ILog logger)
        {
            this._archiveProvider = archiveProvider;
            this._logger = logger;
        }

        /// <summary>
        /// Open a DCT file
        /// </summary>
        /// <param name="filePath">absolute or relative path to the file (type supported .dctz )</param>
        /// <returns>A DCTFileV0 version 0 or up object</returns>
        public DCTFileVersion0 OpenFile(string filePath)
        {
            // The FileStream is passed on and not disposed here, and FileMode.Open throws if the
            // file does not exist.
            return OpenFile(new FileStream(filePath, FileMode.Open, FileAccess.Read));
        }

        /// <summary>
        /// Open a DCT file using a FileStream
        /// </summary>
        /// <param name="fileStream">a FileStream to a file </param>
        /// <returns>A DCTFileV0 version 0 or up object</returns>
        public DCTFileVersion0 OpenFile(Stream fileStream)
        {
            VFCArchive archive;
            // When the provider cannot open the archive, the method returns null rather than
            // throwing.
            if (_archiveProvider.OpenArchive(fileStream, out archive))
            {
                DCTFileVersion0 file = new DCTFileVersion0(archive, _logger);
                // Version info is read from VersionInfo.xml inside the archive; if it is missing
                // or fails to deserialize, the version-0 wrapper is returned as is.
                if (file.VersionInfoBase != null)
                {
                    // Values other than 1 to 7 keep the version-0 wrapper; for example, a stored
                    // version 3 yields a DCTFileVersion3 over the same archive.
                    switch (file.VersionInfoBase.Version)
                    {
                        case 0:
                            // nothing to do
                            break;
                        case 1:
                            file = new DCTFileVersion1(archive, _logger);
                            break;
                        case 2:
                            file = new DCTFileVersion2(archive, _logger);
                            break;
                        case 3:
                            file = new DCTFileVersion3(archive, _logger);
                            break;
                        case 4:
                            file = new DCTFileVersion4(archive, _logger);
                            break;
                        case 5:
                            file = new DCTFileVersion5(archive, _logger);
                            break;
                        case 6:
                            file = new DCTFileVersion6(archive, _logger);
                            break;
                        case 7:
                            file = new DCTFileVersion7(archive, _logger);
                            break;
                    }
                }
                return file;
            }
            return null;
        }

        /// <summary>
        /// Create a new DCT file V7
        /// </summary>
        /// <returns>A DCTFileV7</returns>
        public DCTFileVersion7 CreateNewFile()
        {
            // New files use version 7, the highest version handled in OpenFile, and do not go
            // through the archive provider.
            return new DCTFileVersion7(_logger);
        }

        /// <summary>
        /// Only the wrapper's BaseArchive is written, and the provider's success flag is returned.
        /// </summary>
        public bool SaveFile(string filePath, DCTFileVersion0 file)
        {
            return _archiveProvider.SaveArchive(filePath, file.BaseArchive);
        }

        public bool SaveFile(DCTFileVersion0 file, out MemoryStream stream)
        {
            return _archiveProvider.SaveArchive(file.BaseArchive, out stream);
        }
    }
}
