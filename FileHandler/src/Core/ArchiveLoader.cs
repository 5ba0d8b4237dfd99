/*
 * Reads and writes ZIP archives as in-memory collections of named byte entries. Every TryLoad
 * overload, whether it starts from a file path, a stored entry's bytes or a caller's stream, ends
 * in LoadFromStream. That method copies the contents of each file entry into a NamedBytesEntry and
 * wraps them in an EntryStore bound to the owner. TrySave overloads end in SaveToStream, which
 * writes each named entry at maximum compression. Exceptions inside these two stream helpers are
 * logged through the owner and reported as a false result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using PELDEBEX.CommInterfaces;
using PELDEBEX.CommUtils;

namespace Core
{
    public class ArchiveLoader : ArchiveBase
    {
        /// <summary>
        /// Passed to every loaded entry and store, and used to log load and save errors.
        /// </summary>
        private EntryOwner owner;

        public ArchiveLoader(EntryOwner owner)
        {
            this.owner = owner;
        }

        public bool TryLoad(string path, out StoreBase collection)
        {
            return this.TryLoad(path, null, out collection);
        }

        public bool TryLoad(string path, string comment, out StoreBase collection)
        {
            bool result = true;
            try
            {
                // File.Open uses read-write access by default. If that access is refused, the
                // catch retries read-only, so read-only files can still load. The retry itself is
                // not inside a try.
                result = this.LoadFromStream(File.Open(path, FileMode.Open), comment, out collection);
            }
            catch (UnauthorizedAccessException)
            {
                result = this.LoadFromStream(File.Open(path, FileMode.Open, FileAccess.Read), comment, out collection);
            }
            return result;
        }

        public bool TryLoad(StoreEntry entry, out StoreBase collection)
        {
            return this.TryLoad(entry, null, out collection);
        }

        public bool TryLoad(StoreEntry entry, string comment, out StoreBase collection)
        {
            // Wrapping the entry's bytes in a MemoryStream lets an archive stored inside another
            // archive be loaded directly.
            return this.LoadFromStream(new MemoryStream(entry.GetData()), comment, out collection);
        }

        public bool TryLoad(Stream stream, out StoreBase collection)
        {
            return this.TryLoad(stream, null, out collection);
        }

        public bool TryLoad(Stream stream, string comment, out StoreBase collection)
        {
            return this.LoadFromStream(stream, comment, out collection);
        }

        public bool TrySave(string path, StoreBase collection)
        {
            return this.TrySave(path, null, collection);
        }

        public bool TrySave(string path, string comment, StoreBase collection)
        {
            // FileMode.Create truncates any existing file. The using block closes the file even
            // when SaveToStream returns false.
            using (Stream stream = File.Open(path, FileMode.Create))
            {
                return this.SaveToStream(stream, comment, collection);
            }
        }

        public bool TrySave(StoreBase collection, out MemoryStream output)
        {
            return this.TrySave(collection, null, out output);
        }

        public bool TrySave(StoreBase collection, string comment, out MemoryStream output)
        {
            MemoryStream memoryStream = new MemoryStream();
            if (this.SaveToStream(memoryStream, comment, collection))
            {
                // The copy is a fresh stream positioned at 0, ready to read. The written stream
                // was left positioned at its end.
                output = new MemoryStream(memoryStream.ToArray());
                return true;
            }
            output = null;
            return false;
        }

        private bool SaveToStream(Stream output, string comment, StoreBase collection)
        {
            try
            {
                ZipOutputStream zipOutputStream = new ZipOutputStream(output);
                try
                {
                    // Level 9 is the highest Deflate compression, trading speed for size.
                    zipOutputStream.SetLevel(9);
                    if (comment != null)
                        zipOutputStream.SetComment(comment);
                    // Entries are written in GetNames order. Each name is resolved with FindEntry,
                    // and the ZIP entry takes the entry's own GetName.
                    foreach (string name in collection.GetNames())
                    {
                        StoreEntry entry = collection.FindEntry(name);
                        ZipEntry zipEntry = new ZipEntry(entry.GetName());
                        // Every entry is stamped with the current UTC time, not any time carried
                        // by the source entry.
                        zipEntry.DateTime = DateTime.UtcNow;
                        zipOutputStream.PutNextEntry(zipEntry);
                        // Copies through a 4096-byte buffer.
                        StreamUtils.Copy(new MemoryStream(entry.GetData()), zipOutputStream, new byte[4096]);
                        zipOutputStream.CloseEntry();
                    }
                    // Clearing IsStreamOwner first lets Close finish the archive's trailing
                    // directory without closing the caller's stream. This keeps memoryStream
                    // readable for ToArray in TrySave, and leaves the file stream to its using
                    // block.
                    zipOutputStream.IsStreamOwner = false;
                    zipOutputStream.Close();
                    return true;
                }
                finally
                {
                    zipOutputStream?.Dispose();
                }
            }
            catch (Exception ex)
            {
                collection = null;
                // Logs a fixed message along with the exception's message and stack trace, then
                // falls through to return false.
                this.owner.LogError("事件批次明細檔（EVENTDTLLIST.xml）資料匯出失敗-HISTORY", new object[2]
                {
                    ex.Message,
                    ex.StackTrace
                });
            }
            return false;
        }

        private bool LoadFromStream(Stream input, string comment, out StoreBase collection)
        {
            collection = null;
            List<StoreEntry> list = new List<StoreEntry>();
            ZipFile zipFile = null;
            try
            {
                ZipFile zipFile1 = zipFile = new ZipFile(input);
                try
                {
                    if (comment != null)
                        zipFile1.SetComment(comment);
                    foreach (ZipEntry zipEntry in zipFile1)
                    {
                        // Directory entries are skipped, so only file contents become store
                        // entries. An archive with no files still yields an empty store and true.
                        if (zipEntry.IsFile)
                        {
                            MemoryStream memoryStream = new MemoryStream();
                            StreamUtils.Copy(zipFile1.GetInputStream(zipEntry), memoryStream, new byte[4096]);
                            list.Add(new NamedBytesEntry(zipEntry.Name, memoryStream.ToArray(), this.owner));
                        }
                    }
                    // The store is built only after every entry has been read. A failure partway
                    // through therefore leaves collection null.
                    collection = new EntryStore(this.owner, list);
                    return true;
                }
                finally
                {
                    zipFile1?.Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception while opening or reading the archive, including a stream that is
                // not a valid ZIP, ends here with a null collection and a false result.
                collection = null;
                this.owner.LogError("事件批次明細檔（EVENTDTLLIST.xml）資料匯出失敗-HISTORY", new object[2]
                {
                    ex.Message,
                    ex.StackTrace
                });
            }
            finally
            {
                zipFile?.Close();
            }
            return false;
        }
    }
}
