// Stand-in for the maker's archive and logging contracts (VFC.CommInterfaces: IArchive,
// IArchiveEntry, IArchiveProvider, ILog, ArchiveEntry, StringDefine), with the members used by
// FileHandler (ZipArchive, ZipArchiveProvider, DCTFileProvider, DCTFileBase and its versions).
using System.Collections.Generic;
using System.IO;

namespace VFC.CommInterfaces
{
    /// <summary>
    /// Logging sink handed through the archive classes.
    /// </summary>
    public interface ILog
    {
        void ErrorWithFormat(string format, params object[] args);
    }

    /// <summary>
    /// One file of an archive: its path inside the archive and its content.
    /// </summary>
    public interface IArchiveEntry
    {
        string PathInArchive { get; }
        byte[] Content { get; }
    }

    /// <summary>
    /// A set of entries keyed by their path inside the archive.
    /// </summary>
    public interface IArchive
    {
        IArchiveEntry GetEntry(string pathInArchive);
        IList<string> GetEntryList();
        bool AddEntry(IArchiveEntry file);
        bool AddEntry(string pathInArchive, byte[] entryContent);
        void RemoveEntry(string pathInArchive);
    }

    /// <summary>
    /// Reads archives from files, entries or streams and writes them back.
    /// </summary>
    public interface IArchiveProvider
    {
        bool OpenArchive(string path, out IArchive archive);
        bool OpenArchive(string path, string password, out IArchive archive);
        bool OpenArchive(IArchiveEntry entry, out IArchive archive);
        bool OpenArchive(IArchiveEntry entry, string password, out IArchive archive);
        bool OpenArchive(Stream stream, out IArchive archive);
        bool OpenArchive(Stream stream, string password, out IArchive archive);
        bool SaveArchive(string path, IArchive archive);
        bool SaveArchive(string path, string password, IArchive archive);
        bool SaveArchive(IArchive archive, out MemoryStream archiveStream);
        bool SaveArchive(IArchive archive, string password, out MemoryStream archiveStream);
    }

    /// <summary>
    /// An archive entry held in memory.
    /// </summary>
    public class ArchiveEntry : IArchiveEntry
    {
        private readonly ILog m_Logger;

        public ArchiveEntry(string pathInArchive, byte[] content, ILog logger)
        {
            PathInArchive = pathInArchive;
            Content = content;
            m_Logger = logger;
        }

        public string PathInArchive { get; private set; }

        public byte[] Content { get; private set; }
    }

    /// <summary>
    /// Message formats of the archive classes.
    /// </summary>
    public static class StringDefine
    {
        /// <summary>
        /// Error while reading or writing an archive: {0} is the message, {1} the stack trace.
        /// </summary>
        public const string B1cf852415584c19864040e445808efc = "Archive error: {0}\r\n{1}";
    }
}
