/*
 * Reads table-shaped items from a block-addressed data source and hands them out as DataTables.
 * Each section entry is found by its kind in a section table. The table is located either through
 * an image header at a root offset or directly at a secondary offset with a section count. For
 * each kind it reads the header, the column bytes and the row bytes into a VBN file. Parsed files
 * are cached per kind together with a session id and are mirrored into an attached package
 * document. The header and section table are read lazily once and then reused, and all reads go
 * through a chunked loop that retries failed blocks.
 */
namespace App
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Threading;

    public class TableArchive: IItemRepository 
    {
        /// <summary>
        /// Collects each loaded DataTable once, matched by table name; later loads of the same name
        /// are not added again.
        /// </summary>
        private DataSet tableSet;
        /// <summary>
        /// Byte source used instead of the data source only while readFromFile is set (see
        /// ReadBytes).
        /// </summary>
        private FileByteAccessor fileAccessor;
        private bool readFromFile;
        /// <summary>
        /// Backing field for Package; it is only handed out while IsPackaged is true.
        /// </summary>
        private PackageDocument package;
        public bool IsPackaged;
        private DataSource packageSource;
        private ImageHeader imageHeader;
        private SectionTable sectionTable;
        /// <summary>
        /// Maps a section kind (a byte widened to uint) to the last FileSession stored for it,
        /// holding the parsed file and the session id it was loaded under.
        /// </summary>
        private Dictionary<uint, FileSession> cachedFiles;
        /// <summary>
        /// Number of bytes requested per ReadBlock call; ReadChunked throws when it is not a
        /// multiple of a resource-set divisor.
        /// </summary>
        private byte chunkSize;
        /// <summary>
        /// Set only by the first constructor; Header reads from it with .Value, so Header throws on
        /// an instance built by the second constructor.
        /// </summary>
        private uint? rootOffset;
        /// <summary>
        /// Either given to the second constructor or filled in by Header from the image header's
        /// MajorRevision; Table picks its read path from whether this has a value.
        /// </summary>
        private uint? secondaryOffset;
        private ushort sectionCount;
        private FileHandler.MicroModuleType module;

        /// <summary>
        /// Locates the section table indirectly through an image header at rootAddress; the
        /// packaging flag and chunk size come from resource integers.
        /// </summary>
        public TableArchive(DataSource source, uint rootAddress, FileHandler.MicroModuleType microModule) 
        {
            this.tableSet = new DataSet(StringResources.ReadString(0x447a));
            this.fileAccessor = new FileByteAccessor(StringResources.ReadString(0x448b));
            this.IsPackaged = ResourceReader.ReadInt32(0x2bed) != 0;
            this.cachedFiles = new Dictionary<uint, FileSession>();
            this.chunkSize = (byte) ResourceReader.ReadInt32(0x2bf1);
            this.rootOffset = null;
            this.secondaryOffset = null;
            this.Module = microModule;
            this.rootOffset = new uint?(rootAddress);
            this.packageSource = source;
        }

        /// <summary>
        /// Locates the section table directly: it is read at secondaryAddress with a length of
        /// sections times a resource-set entry size, so the image header is never needed.
        /// </summary>
        public TableArchive(DataSource source, uint secondaryAddress, ushort sections, FileHandler.MicroModuleType microModule)
        {
            this.tableSet = new DataSet(StringResources.ReadString(0x447a));
            this.fileAccessor = new FileByteAccessor(StringResources.ReadString(0x448b));
            this.IsPackaged = ResourceReader.ReadInt32(0x2bf5) != 0;
            this.cachedFiles = new Dictionary<uint, FileSession>();
            this.chunkSize = (byte) ResourceReader.ReadInt32(0x2bf9);
            this.rootOffset = null;
            this.secondaryOffset = null;
            this.Module = microModule;
            this.secondaryOffset = new uint?(secondaryAddress);
            this.sectionCount = sections;
            this.packageSource = source;
        }

        public FileHandler.MicroModuleType Module
        {
            get
            {
                return this.module;
            }
            private set
            {
                this.module = value;
            }
        }

        /// <summary>
        /// The getter yields null unless IsPackaged, which makes GetCachedFile, StoreSession and
        /// SyncPackage skip all package work. The setter immediately pushes already cached files
        /// into the new package.
        /// </summary>
        public PackageDocument Package 
        {
            get 
            {
                if (this.IsPackaged) 
                {
                    return this.package;
                }
                return null;
            }
            set 
            {
                this.package = value;
                this.SyncPackage();
            }
        }

        /// <summary>
        /// Returns the live dictionary itself, so callers that change it change what LoadFile and
        /// SyncPackage see.
        /// </summary>
        public Dictionary<uint, FileSession> CachedFiles 
        {
            get 
            {
                return this.cachedFiles;
            }
        }

        /// <summary>
        /// Write-only; it affects later ReadChunked calls and must still pass the divisibility
        /// check there.
        /// </summary>
        public byte ChunkSize 
        {
            set 
            {
                this.chunkSize = value;
            }
        }

        /// <summary>
        /// group is ignored. The reload flag becomes 0 or 1 and is compared with a resource
        /// integer, and that comparison, not the flag itself, is the reload argument passed to
        /// LoadFile.
        /// </summary>
        public DataTable GetItems(int group, int kind, bool reload, Guid sessionId) 
        {
            return this.LoadFile((byte) kind, (reload ? 1 : 0) == ResourceReader.ReadInt32(0x2a05), sessionId).AsDataTable;
        }
        
        /// <summary>
        /// The extended flag is ignored; this simply forwards to the four-argument overload.
        /// </summary>
        public DataTable GetItems(int group, int kind, bool reload, Guid sessionId, bool extended)
        {
            return this.GetItems(group, kind, reload, sessionId);
        }
        
        /// <summary>
        /// Loads the table for kind the same way GetItems does. A row of zero or above Rows.Count
        /// is rejected with an exception naming kind and row. Otherwise the index is row minus a
        /// resource-set offset.
        /// </summary>
        public DataRow FindItem(int group, int kind, int row, bool reload, bool flag, Guid sessionId) 
        {
            DataTable table = this.LoadFile((byte) kind, (reload ? 1 : 0) == ResourceReader.ReadInt32(0x2a09), sessionId).AsDataTable;
            if ((table.Rows.Count >= row) && (row != 0)) 
            {
                return table.Rows[row - ResourceReader.ReadInt32(0x2a0d)];
            }
            object[] o = new object[] { StringResources.ReadString(0x4157), kind, StringResources.ReadString(0x4164), row, StringResources.ReadString(0x4171) };
            throw new Exception(string.Concat(o));
        }

        /// <summary>
        /// This repository cannot enumerate its sources; callers must ask for a kind directly.
        /// </summary>
        public IList<DataTableSource> ListItems()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Looks in the local cache first, then in the package under the key pair (BaseAddress,
        /// kind) as strings. A package hit is returned but not copied into cachedFiles, and a file
        /// that is not a VBN file counts as a miss.
        /// </summary>
        private FileHandler.VBNFile GetCachedFile(byte kind) 
        {
            if (this.cachedFiles.ContainsKey(kind))
            {
                return (FileHandler.VBNFile)this.cachedFiles[kind].File;
            }
            if ((this.Package != null) && (this.Package.RENLATORFile != null)) 
            {
                // Reading BaseAddress forces the section table to load if it has not been read
                // yet.
                FileHandler.VFile f = this.Package.RENLATORFile.GetFile(this.BaseAddress.ToString(), kind.ToString());
                if ((f != null) && (f is FileHandler.VBNFile)) 
                {
                    return (FileHandler.VBNFile) f;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the stored session whatever its session id; LoadFile compares the id itself.
        /// </summary>
        private FileSession GetSession(byte kind) 
        {
            if (this.cachedFiles.ContainsKey(kind))
            {
                return this.cachedFiles[kind];
            }
            return null;
        }

        /// <summary>
        /// Replaces any earlier session for kind instead of throwing on the duplicate key. With a
        /// package attached, it also adds the file under (BaseAddress, kind) and sets
        /// PackageChanged from a resource integer.
        /// </summary>
        private void StoreSession(uint kind, FileSession session) 
        {
            if (this.cachedFiles.ContainsKey(kind))
            {
                this.cachedFiles.Remove(kind);
            }
            this.cachedFiles.Add(kind, session);
            if ((this.Package != null) && (this.Package.RENLATORFile != null)) 
            {
                this.Package.RENLATORFile.AddFile(this.BaseAddress.ToString(), kind.ToString(), (FileHandler.VFile) session.File);
                this.Package.PackageChanged = ResourceReader.ReadInt32(0x2a29) != 0;
            }
        }

        /// <summary>
        /// Adds only cached files that the package lacks for this BaseAddress; files already in the
        /// package are left as they are.
        /// </summary>
        private void SyncPackage() 
        {
            if ((this.Package != null) && (this.Package.RENLATORFile != null)) 
            {
                foreach (uint num in this.cachedFiles.Keys) 
                {
                    if (this.Package.RENLATORFile.GetFile(this.BaseAddress.ToString(), num.ToString()) == null) 
                    {
                        this.Package.RENLATORFile.AddFile(this.BaseAddress.ToString(), num.ToString(), (FileHandler.VFile) this.cachedFiles[num].File);
                        this.Package.PackageChanged = ResourceReader.ReadInt32(0x2a2d) != 0;
                    }
                }
            }
        }

        /// <summary>
        /// Produces the VBN file for one section kind, either from the cache or session or by
        /// reading the source. A fresh read takes three steps: a fixed-length first read parsed as
        /// the header, a read of the rest of the header bytes that supplies the columns, then the
        /// row block. Each new file replaces the cached session and is added to tableSet.
        /// </summary>
        public FileHandler.VBNFile LoadFile(byte kind, bool reload, Guid sessionId) 
        {
            SectionEntry item = null;
            // The loop does not stop at the first match, so when several entries share a kind, the
            // last one wins.
            foreach (SectionEntry entry in this.Table.Sections) 
            {
                if (entry.Kind == kind) 
                {
                    item = entry;
                }
            }
            if (item == null) 
            {
                throw new Exception(StringResources.ReadString(0x419a) + kind + StringResources.ReadString(0x41b7));
            }
            // Without reload, a cached or package copy is returned as is, whatever its session id.
            if (!reload) 
            {
                if (this.GetCachedFile(kind) != null) 
                {
                    return this.GetCachedFile(kind);
                }
            }
            FileSession session = this.GetSession(kind);
            // With reload, a file already loaded under the same session id is reused, so repeated
            // reloads within one session read the source only once.
            if ((reload && (session != null)) && (session.SessionID == sessionId)) 
            {
                return (FileHandler.VBNFile) session.File;
            }
            FileHandler.VBNFile file = null;
            byte[] destinationArray = null;
            // This first read happens outside the try, so its failure is reported by the else
            // branch and is not rewrapped.
            if (this.ReadBytes(item.Address, (ushort) ResourceReader.ReadInt32(0x2a31), ref destinationArray)) 
            {
                // Any failure while parsing or reading the rest of the file, including the two
                // read-failure exceptions thrown below, is rethrown with the item kind and the
                // inner message.
                try 
                {
                    FileHandler.VBNHeader header = new FileHandler.VBNHeader(destinationArray, item.Size);
                    // The remaining header starts at a resource-set offset past the item address,
                    // and its length is TotalHeaderSize minus a resource value; the cast to ushort
                    // wraps lengths above 65535.
                    if (!this.ReadBytes((uint) (item.Address + ResourceReader.ReadInt32(0x2a35)), (ushort) (header.TotalHeaderSize - ResourceReader.ReadInt32(0x2a39)), ref destinationArray)) 
                    {
                        object[] o = new object[] { StringResources.ReadString(0x41f4), header.TotalHeaderSize - ResourceReader.ReadInt32(0x2a49), StringResources.ReadString(0x4213), item.Address + (uint) ResourceReader.ReadInt32(0x2a55) };
                        throw new Exception(string.Concat(o));
                    }
                    header.AddColumns(destinationArray);
                    // The rows follow the header directly. For example, a 40-byte header with 10
                    // rows of 8 bytes gives a read of 80 bytes at Address + 40. The product is
                    // cast to ushort, so it wraps above 65535.
                    if (!this.ReadBytes(item.Address + header.TotalHeaderSize, (ushort) (header.RowCount * header.RowSize), ref destinationArray)) 
                    {
                        object[] o = new object[] { StringResources.ReadString(0x41f4), header.RowCount * header.RowSize, StringResources.ReadString(0x4213), item.Address + header.TotalHeaderSize };
                        throw new Exception(string.Concat(o));
                    }
                    file = new FileHandler.VBNFile((uint) item.Kind, header, destinationArray);
                } 
                catch (Exception exception1) 
                {
                    object[] o = new object[] { StringResources.ReadString(0x4248), item.Kind, StringResources.ReadString(0x427b), exception1.Message };
                    throw new Exception(string.Concat(o));
                }
            } 
            else 
            {
                object[] o = new object[] { StringResources.ReadString(0x41f4), ((byte) ResourceReader.ReadInt32(0x2a8d)), StringResources.ReadString(0x4213), item.Address };
                throw new Exception(string.Concat(o));
            }
            Console.WriteLine(StringResources.ReadString(0x4298) + file.ID + StringResources.ReadString(0x42b7) + file.Header.Unpacked + StringResources.ReadString(0x42cc) + file.Header.MultipleTables);
            // Stores the new file under the caller's session id, replacing the previous session
            // and mirroring it into the package.
            this.StoreSession(kind, new FileSession(file, sessionId));
            // A reloaded file with an existing table name is not added again, so tableSet keeps
            // the first DataTable of that name.
            if (!this.tableSet.Tables.Contains(file.AsDataTable.TableName)) 
            {
                this.tableSet.Tables.Add(file.AsDataTable);
            }
            return file;
        }

        /// <summary>
        /// Fills data with length bytes from the file accessor. The returned success value comes
        /// from a resource integer, not from ReadRange.
        /// </summary>
        private bool ReadFromFile(uint address, ushort length, ref byte[] data) 
        {
            data = new byte[length];
            this.fileAccessor.ReadRange(address, length, data);
            return ResourceReader.ReadInt32(0x2ab5) != 0;
        }

        /// <summary>
        /// Routes to the file accessor or to the data source. The data-source path uses a
        /// resource-chosen block kind and decode flag.
        /// </summary>
        public bool ReadBytes(uint address, ushort length, ref byte[] data) 
        {
            if (this.readFromFile) 
            {
                return this.ReadFromFile(address, length, ref data);
            }
            return this.ReadChunked(address, length, (byte) ResourceReader.ReadInt32(0x2ab9), ResourceReader.ReadInt32(0x2abd) != 0, ref data);
        }

        /// <summary>
        /// Like the other Read variants below, this differs only in the resource-chosen block kind
        /// and decode flag that it passes to ReadChunked.
        /// </summary>
        public bool ReadRaw(uint address, ushort length, ref byte[] data) 
        {
            return this.ReadChunked(address, length, (byte) ResourceReader.ReadInt32(0x2ac1), ResourceReader.ReadInt32(0x2ac5) != 0, ref data);
        }

        public bool ReadCompressed(uint address, ushort length, ref byte[] data) 
        {
            return this.ReadChunked(address, length, (byte) ResourceReader.ReadInt32(0x2ac9), ResourceReader.ReadInt32(0x2acd) != 0, ref data);
        }

        public bool ReadPacked(uint address, ushort length, ref byte[] data) 
        {
            return this.ReadChunked(address, length, (byte) ResourceReader.ReadInt32(0x2ad1), ResourceReader.ReadInt32(0x2ad5) != 0, ref data);
        }

        public bool ReadStreamedPlain(uint address, ushort length, ref byte[] data) 
        {
            return this.ReadChunked(address, length, (byte) ResourceReader.ReadInt32(0x2ad9), ResourceReader.ReadInt32(0x2add) != 0, ref data);
        }

        /// <summary>
        /// Writes through WriteChunked using a resource-chosen block kind.
        /// </summary>
        public bool WriteBytes(uint address, byte[] data) 
        {
            return this.WriteChunked(address, (byte) ResourceReader.ReadInt32(0x2ae1), data);
        }

        /// <summary>
        /// Splits data into pieces, writes each at address plus its offset, and pauses before every
        /// attempt. A success advances the offset and resets the retry counter. A failure bumps the
        /// counter and logs it until the counter reaches a resource-set limit, and then the method
        /// returns the failure result. Exceptions are rethrown with the address.
        /// </summary>
        private bool WriteChunked(uint address, byte kind, byte[] data) 
        {
            byte num = (byte) ResourceReader.ReadInt32(0x2ae5);
            try 
            {
                byte[] destinationArray = null;
                int i = ResourceReader.ReadInt32(0x2ae9);
                while (i < data.Length) 
                {
                    // Once fewer bytes remain than a resource-set threshold, the last piece is cut
                    // to exactly the remainder.
                    if ((data.Length - i) < ResourceReader.ReadInt32(0x2aed)) 
                    {
                        destinationArray = new byte[data.Length - i];
                    }
                    else 
                    {
                        destinationArray = new byte[ResourceReader.ReadInt32(0x2af1)];
                    }
                    Array.Copy(data, i, destinationArray, ResourceReader.ReadInt32(0x2af5), destinationArray.Length);
                    Thread.Sleep(ResourceReader.ReadInt32(0x2af9));
                    if (this.packageSource.WriteBlock((uint) (address + i), kind, destinationArray)) 
                    {
                        i += destinationArray.Length;
                        num = (byte) ResourceReader.ReadInt32(0x2afd);
                    }
                    else if (num < ResourceReader.ReadInt32(0x2b01)) 
                    {
                        num = (byte) (num + ResourceReader.ReadInt32(0x2b05));
                        object[] o = new object[] { StringResources.ReadString(0x42e1), address, StringResources.ReadString(0x4320), num };
                        Console.WriteLine(string.Concat(o));
                    }
                    else 
                    {
                        return (ResourceReader.ReadInt32(0x2b1d) != 0);
                    }
                }
                return (ResourceReader.ReadInt32(0x2b21) != 0);
            }
            catch (Exception exception1) 
            {
                object[] o = new object[] { StringResources.ReadString(0x42e1), address, StringResources.ReadString(0x181c), exception1.Message };
                throw new Exception(string.Concat(o));
            }
        }

        /// <summary>
        /// Reads length bytes starting at address, one chunkSize block at a time, into a freshly
        /// allocated data array. Each block can be decoded through CommSession first. num counts
        /// retries, num2 keeps its value from the previous pass, and num5 keeps the previous index.
        /// </summary>
        private bool ReadChunked(uint address, ushort length, byte kind, bool decode, ref byte[] data) 
        {
            byte num = (byte) ResourceReader.ReadInt32(0x2b39);
            byte num2 = (byte) ResourceReader.ReadInt32(0x2b3d);
            try 
            {
                CommSession decoder = new CommSession();
                byte[] destinationArray = null;
                int index = ResourceReader.ReadInt32(0x2b41);
                data = new byte[length];
                bool flag = (byte) ResourceReader.ReadInt32(0x2b45) != 0;
                // Precondition: chunkSize must be a multiple of a resource-set divisor, or the
                // read throws before any block is requested.
                if ((this.chunkSize % ResourceReader.ReadInt32(0x2b49)) != 0) 
                {
                    throw new Exception(StringResources.ReadString(0x4331));
                }
                // If address is not aligned to a resource-set boundary, flag makes the first block
                // read start before the address, and only the bytes from a resource offset onward
                // are copied.
                if ((address % ((uint) ResourceReader.ReadInt32(0x2b4d))) != 0) 
                {
                    flag = (byte) ResourceReader.ReadInt32(0x2b51) != 0;
                }
                int num5 = ResourceReader.ReadInt32(0x2b55);
                while (index < length) 
                {
                    // Stall guard: if neither the index nor the retry counter changed since the
                    // last pass, the loop would repeat forever, so it throws instead.
                    if ((index == num5) && (num2 == num)) 
                    {
                        throw new Exception(StringResources.ReadString(0x437e));
                    }
                    num2 = num;
                    num5 = index;
                    if (flag && (index == 0)) 
                    {
                        if (this.packageSource.ReadBlock((uint) ((address + index) - ResourceReader.ReadInt32(0x2b59)), (ushort) this.chunkSize, kind, ref destinationArray)) 
                        {
                            if (decode) 
                            {
                                destinationArray = decoder.Decode(destinationArray);
                            }
                            // If the first block alone holds more than the whole buffer, only
                            // data.Length bytes are copied and the loop ends.
                            if (data.Length < destinationArray.Length) 
                            {
                                Array.Copy(destinationArray, ResourceReader.ReadInt32(0x2b5d), data, index, data.Length);
                                index += data.Length;
                            }
                            else 
                            {
                                Array.Copy(destinationArray, ResourceReader.ReadInt32(0x2b61), data, index, destinationArray.Length - ResourceReader.ReadInt32(0x2b65));
                                index += destinationArray.Length - ResourceReader.ReadInt32(0x2b69);
                            }
                            num = (byte) ResourceReader.ReadInt32(0x2b6d);
                            continue;
                        }
                        // Retries of the unaligned first block share the same counter and limit
                        // check as ordinary blocks.
                        if (num >= ResourceReader.ReadInt32(0x2b71)) 
                        {
                            return (ResourceReader.ReadInt32(0x2bb9) != 0);
                        }
                        num = (byte) (num + ResourceReader.ReadInt32(0x2b75));
                        object[] o = new object[] { StringResources.ReadString(0x43bb), address, StringResources.ReadString(0x4320), num };
                        Console.WriteLine(string.Concat(o));
                        continue;
                    }
                    if (this.packageSource.ReadBlock((uint) (address + index), (ushort) this.chunkSize, kind, ref destinationArray)) 
                    {
                        if (decode) 
                        {
                            destinationArray = decoder.Decode(destinationArray);
                        }
                        // The last block is trimmed to the space left. The index still advances by
                        // the full block length, which pushes it to or past length and ends the
                        // loop.
                        if ((index + destinationArray.Length) > data.Length) 
                        {
                            int count = data.Length - index;
                            Array.Copy(destinationArray, ResourceReader.ReadInt32(0x2b8d), data, index, count);
                            index += destinationArray.Length;
                            num = (byte) ResourceReader.ReadInt32(0x2b91);
                        }
                        else 
                        {
                            Array.Copy(destinationArray, ResourceReader.ReadInt32(0x2b95), data, index, destinationArray.Length);
                            index += destinationArray.Length;
                            num = (byte) ResourceReader.ReadInt32(0x2b99);
                        }
                        continue;
                    }
                    // A failed block is retried at the same index while the counter is below a
                    // resource-set limit, and each retry is logged with the address.
                    if (num < ResourceReader.ReadInt32(0x2b9d)) 
                    {
                        num = (byte) (num + ResourceReader.ReadInt32(0x2ba1));
                        object[] o = new object[] { StringResources.ReadString(0x43bb), address, StringResources.ReadString(0x4320), num };
                        Console.WriteLine(string.Concat(o));
                        continue;
                    }
                    return (ResourceReader.ReadInt32(0x2bb9) != 0);
                }
                return (ResourceReader.ReadInt32(0x2bbd) != 0);
            }
            catch (Exception exception1) 
            {
                object[] o = new object[] { StringResources.ReadString(0x43bb), address, StringResources.ReadString(0x181c), exception1.Message };
                throw new Exception(string.Concat(o));
            }
        }

        /// <summary>
        /// Reads a fixed-length image header at rootOffset on first use and keeps it. As a side
        /// effect it overwrites secondaryOffset with MajorRevision and sectionCount with
        /// MinorRevision.
        /// </summary>
        private ImageHeader Header 
        {
            get 
            {
                if (this.imageHeader == null) 
                {
                    byte[] buffer = null;
                    if (!this.ReadBytes(this.rootOffset.Value, (ushort) ResourceReader.ReadInt32(0x2bd5), ref buffer)) 
                    {
                        throw new Exception(StringResources.ReadString(0x43f8));
                    }
                    this.imageHeader = new ImageHeader(buffer);
                    this.secondaryOffset = new uint?((uint) this.imageHeader.MajorRevision);
                    this.sectionCount = this.imageHeader.MinorRevision;
                }
                return this.imageHeader;
            }
        }

        /// <summary>
        /// Builds the section table on first use and keeps it. Without a secondary offset, it reads
        /// MinorRevision bytes at the MajorRevision address from the image header. Otherwise it
        /// reads sectionCount times a resource-set entry size at secondaryOffset.
        /// </summary>
        private SectionTable Table 
        {
            get 
            {
                if (this.sectionTable == null) 
                {
                    byte[] buffer = null;
                    if (!this.secondaryOffset.HasValue) 
                    {
                        // This is the first touch of Header on this path, which also fills
                        // secondaryOffset and sectionCount.
                        if (!this.ReadBytes(this.Header.MajorRevision, (ushort) this.Header.MinorRevision, ref buffer)) 
                        {
                            throw new Exception(StringResources.ReadString(0x443b));
                        }
                        // The entry format byte passed to SectionTable depends on the header's
                        // FormatVersion; it takes one resource value by default and another when
                        // FormatVersion matches a resource integer.
                        byte num = (byte) ResourceReader.ReadInt32(0x2bd9);
                        if (this.Header.FormatVersion == ResourceReader.ReadInt32(0x2bdd)) 
                        {
                            num = (byte) ResourceReader.ReadInt32(0x2be1);
                        }
                        this.sectionTable = new SectionTable(buffer, num, this.Header.MajorRevision);
                    }
                    else if (this.ReadBytes(this.secondaryOffset.Value, (ushort) (this.sectionCount * ResourceReader.ReadInt32(0x2be5)), ref buffer)) 
                    {
                        this.sectionTable = new SectionTable(buffer, (byte) ResourceReader.ReadInt32(0x2be9), this.secondaryOffset.Value);
                    }
                    else 
                    {
                        throw new Exception(StringResources.ReadString(0x443b));
                    }
                }
                return this.sectionTable;
            }
        }
        
        public uint? RootOffset
        {
            get 
            {
                return this.rootOffset;
            }
        }

        /// <summary>
        /// Forces the section table to load. It is the first half of every package key used by
        /// GetCachedFile, StoreSession and SyncPackage.
        /// </summary>
        public uint BaseAddress 
        {
            get 
            {
                return this.Table.BaseAddress;
            }
        }

        public uint? SecondaryOffset 
        {
            get 
            {
                return this.secondaryOffset;
            }
        }
    }
}
