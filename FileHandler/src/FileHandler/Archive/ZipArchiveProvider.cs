/*
 * Reads and writes ZIP data through SharpZipLib, turning it into ZipArchive objects held fully in
 * memory and back again. Each OpenArchive overload wraps its source (a file, an entry's bytes or a
 * caller's stream) and hands it to InnerOpenArchive, which copies every file entry's bytes and
 * builds the archive. The overloads without a password pass null. Each SaveArchive overload writes
 * through InnerSaveArchive to a file or a memory buffer, and errors inside the inner methods are
 * logged and reported as false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VFC.CommInterfaces;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace FileHandler.Archive
{
    public class ZipArchiveProvider : IArchiveProvider
    {
        private ILog m_Logger;
        public ZipArchiveProvider(ILog logger)
        {
            m_Logger = logger;
        }
        public bool OpenArchive(string path, out IArchive archive)
        {
           return this.OpenArchive(path,null, out archive);
        }
        public bool OpenArchive(string path, string password,out IArchive archive)
        {
            bool ret = false;
            try
            {
                // Opens read-write first and, if access is denied, retries the same path read-only
                // so read-only files still open; other FileStream errors, such as a missing file,
                // are not caught here.
                ret = this.InnerOpenArchive(new FileStream(path, FileMode.Open), password, out archive);
            }
            catch (UnauthorizedAccessException)
            {
                ret = this.InnerOpenArchive(new FileStream(path, FileMode.Open, FileAccess.Read), password, out archive);
            }
            return ret;
        }
        public bool OpenArchive(IArchiveEntry entry, out IArchive archive)
        {
            return this.OpenArchive(entry,null, out archive);
        }
        public bool OpenArchive(IArchiveEntry entry, string password,out IArchive archive)
        {
            // The entry's bytes are wrapped as a non-writable stream, so a nested archive is read
            // without writing it to disk.
            return this.InnerOpenArchive(new MemoryStream(entry.Content, false), password, out archive);
        }
        public bool OpenArchive(Stream stream, out IArchive archive)
        {
            return OpenArchive(stream,null, out archive);
        }
        public bool OpenArchive(Stream stream, string password, out IArchive archive)
        {
            return InnerOpenArchive(stream, password, out archive);
        }
        public bool SaveArchive(string path, IArchive archive)
        {
            return SaveArchive(path,null,archive);
        }
        public bool SaveArchive(string path,string password, IArchive archive)
        {
            // FileMode.Create overwrites any existing file at the path.
            using (var fileStream = new FileStream(path, FileMode.Create))
            {
                return InnerSaveArchive(fileStream, password, archive);
            }
        }
        public bool SaveArchive(IArchive archive ,out MemoryStream archiveStream)
        {
            return SaveArchive(archive, null, out archiveStream);
        }
        public bool SaveArchive(IArchive archive,string password ,out MemoryStream archiveStream)
        {
            MemoryStream tempStream = new MemoryStream();
            bool ret = InnerSaveArchive(tempStream, password, archive);
            if (ret)
            {
                // InnerSaveArchive leaves tempStream open, and its bytes are copied into a new
                // MemoryStream positioned at zero, ready to be read.
                archiveStream = new MemoryStream(tempStream.ToArray());
            }
            else
            {
                archiveStream = null;
            }
            return ret;
        }
        private bool InnerSaveArchive(Stream stream,string password ,IArchive archive)
        {
            try
            {
                using (ZipOutputStream s = new ZipOutputStream(stream))
                {
                    // Level 9 is the strongest compression SharpZipLib offers.
                    s.SetLevel(9);
                    // Entry names are written as the archive holds them (for example
                    // "Faults\bup.bin"), so GetEntry finds them again after opening.
                    s.NameTransform = null;
                    // With a password set, entries written after this point are encrypted.
                    if (password != null)
                    {
                        s.Password = password;
                    }
                    foreach (var pathInArchive in archive.GetEntryList())
                    {
                        var file = archive.GetEntry(pathInArchive);
                        ZipEntry entry = new ZipEntry(file.PathInArchive);
                        // Each entry gets the save time, because InnerOpenArchive hands only the
                        // name and content to ArchiveEntry, so no time is carried over from an
                        // opened archive.
                        entry.DateTime = DateTime.Now;
                        s.PutNextEntry(entry);
                        StreamUtils.Copy(new MemoryStream(file.Content), s, new byte[4096]);
                        s.CloseEntry();
                    }
                    // Clearing ownership before Close finishes the ZIP data without closing the
                    // target stream, which the caller still reads.
                    s.IsStreamOwner = false;
                    s.Close();
                    return true;
                }
            }
            catch (Exception ex)
            {
                archive = null;
                m_Logger.ErrorWithFormat(StringDefine.B1cf852415584c19864040e445808efc, ex.Message,ex.StackTrace);
                return false;

            }
        }
        private bool InnerOpenArchive(Stream stream, string password, out IArchive archive)
        {
            archive = null;
            IList<IArchiveEntry> files = new List<IArchiveEntry>();
            ZipFile testFile = null;
            try
            {
                using (var fileTemp = testFile = new ZipFile(stream))
                {
                    if (password != null)
                    {
                        testFile.Password = password;
                    }
                    foreach (ZipEntry zipEntry in testFile)
                    {
                        // Directory entries are skipped; each file entry is read completely into
                        // memory.
                        if (zipEntry.IsFile)
                        {
                            MemoryStream tempStream = new MemoryStream();

                            StreamUtils.Copy(testFile.GetInputStream(zipEntry), tempStream, new byte[4096]);
                            files.Add(new ArchiveEntry(zipEntry.Name, tempStream.ToArray(),m_Logger));
                        }
                    }
                    // Two entries with the same name make the ZipArchive constructor throw, which
                    // the catch below turns into false.
                    archive = new ZipArchive(m_Logger,files);
                    return true;
                }
            }
            catch (Exception ex)
            {
                archive = null;
                m_Logger.ErrorWithFormat(StringDefine.B1cf852415584c19864040e445808efc, ex.Message, ex.StackTrace);
                return false;
            }
            finally
            {
                testFile?.Close();
            }
        }
    }
}
