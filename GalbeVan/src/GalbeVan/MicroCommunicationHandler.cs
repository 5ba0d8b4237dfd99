/*
 * Talks to a micro module's memory through an ExternalMessageInterface, reading in even-sized
 * chunks and writing in 8-byte chunks, with a limited number of retries per chunk. VBN tables are
 * located through a table list. That list comes either from a 20-byte flash header or from a base
 * address and count given at construction, and both are read lazily and cached. Each loaded table
 * is cached by ID together with the session ID that loaded it. When a package wrapper is attached,
 * each table is also mirrored into it. GetVBNFile chooses between this cache, the package and a
 * fresh flash read depending on loadFromDrive and the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FileHandler;
using EMI;
using System.Data;
using CommUtils;
using System.Threading;
using GalbeVan.VCX_RENLATOR;
using VFC.HMI;

namespace GalbeVan
{
    public class MicroCommunicationHandler : IDataTables
    {
        public MicroModuleType Module { get; private set; }
        /// <summary>
        /// While UseFileCommunication is false the getter returns null, which switches off every
        /// package lookup and mirroring below. Assigning a wrapper immediately pushes already
        /// cached tables into it.
        /// </summary>
        public VCX_RENLATOR.PackageWrapper FileCommunication
        {
            get
            {
                if (UseFileCommunication)
                {
                    return m_FileCommunication;
                }
                return null;
            }
            set { m_FileCommunication = value; IntegrateFilesToRENLATOR(); }
        }
        /// <summary>
        /// Exposes the live cache dictionary itself rather than a copy.
        /// </summary>
        public Dictionary<uint, SessionFile> FileList
        {
            get { return m_VBNFileList; }
        }
        /// <summary>
        /// Write-only chunk size for reads; ReadMicroMemory throws on an odd value.
        /// </summary>
        public byte ReadTempDataLength
        {
            set { m_readTempDataLength = value; }
        }

        #region Private members
        /// <summary>
        /// Size of the fixed leading part of a VBN header, read first to learn the table's full
        /// header size.
        /// </summary>
        private const byte m_VBNHeaderSize = 6;
        /// <summary>
        /// Maximum number of bytes sent per write request; a 17-byte MCA header goes out as 8 + 8 +
        /// 1 bytes.
        /// </summary>
        private const byte m_writeTempDataLength = 8;
        /// <summary>
        /// Even by default; see ReadMicroMemory for why it must stay even.
        /// </summary>
        private byte m_readTempDataLength = 14;                // Note: There's no point to read more than 64 bytes per time, since EMI doesn't handle more.
        /// <summary>
        /// Memory area codes handed to the EMI read and write calls, one per memory kind.
        /// </summary>
        private const byte m_flashMemoryType = 2;
        private const byte m_ramMemoryType = 3;
        private const byte m_mcaEepromMemoryType = 6;
        private const byte m_apiInternalEepromMemoryType = 8;
        private const byte m_apiExternalEepromMemoryType = 10;
        private const byte m_memoryBlockSize = 64;             // Note: This size is determined mainly in MyMCPTask.c file
        /// <summary>
        /// A failing chunk is tried at most three times: the first attempt plus two retries.
        /// </summary>
        private const byte m_maxRetryCount = 2;
        /// <summary>
        /// Collects the DataTable of each loaded table, added once per table name.
        /// </summary>
        private DataSet m_debugDataSet = new DataSet("TableSet");
        /// <summary>
        /// When true, flash reads are served from m_fileMemoryAccess instead of the EMI link.
        /// </summary>
        private bool m_useFileDebug = false;
        private MicroFileMemoryDebug m_fileMemoryAccess = new MicroFileMemoryDebug("C:\\Projects\\V\\DCT\\trunk\\documents\\customer\\DCT_Micro_Adaptation\\debug data\\app.bin");

        VCX_RENLATOR.PackageWrapper m_FileCommunication = null;
        ExternalMessageInterface m_extMsgIntf = null;
        /// <summary>
        /// Cache of loaded tables keyed by table ID, holding each table together with the session
        /// ID that loaded it.
        /// </summary>
        Dictionary<uint, SessionFile> m_VBNFileList = new Dictionary<uint, SessionFile>();

        #endregion
        #region Public members
        public bool UseFileCommunication = true;
        #endregion

        #region Cached values
        /// <summary>
        /// Filled on first use by FlashHeader and TableList and never cleared, so later table
        /// lookups do not re-read flash.
        /// </summary>
        MicroFlashHeader m_header = null;
        TableList m_tableList = null;
        #endregion

        /// <summary>
        /// Leaves the table list address unset, so the table list is found through the flash header
        /// at flashHeaderBaseAddress.
        /// </summary>
        public MicroCommunicationHandler(ExternalMessageInterface EMI, UInt32 flashHeaderBaseAddress, MicroModuleType module)
        {
            Module = module;
            m_flashHeaderBaseAddress = flashHeaderBaseAddress;
            m_extMsgIntf = EMI;
        }

        /// <summary>
        /// Leaves the flash header address unset; the table list is read directly as tableCount
        /// six-byte entries.
        /// </summary>
        public MicroCommunicationHandler(ExternalMessageInterface EMI, UInt32 tableListBaseAddress, UInt16 tableCount, MicroModuleType module)
        {
            Module = module;
            m_tableListBaseAddress = tableListBaseAddress;
            m_tableCount = tableCount;
            m_extMsgIntf = EMI;
        }



        /// <summary>
        /// moduleID is not used. The table ID is truncated to a byte, and UseStoredTables is
        /// inverted into loadFromDrive, so false forces a fresh read.
        /// </summary>
        public System.Data.DataTable GetDataTable(int moduleID, int tableID, bool UseStoredTables, Guid sessionID)
        {
            return GetVBNFile((byte)tableID, !UseStoredTables, sessionID).AsDataTable;
        }

        /// <summary>
        /// loadIndexingTable is not used; the call is the same as the four-argument overload.
        /// </summary>
        public DataTable GetDataTable(int moduleID, int tableID, bool useStoredTables, Guid sessionID, bool loadIndexingTable)
        {
            return GetDataTable(moduleID, tableID, useStoredTables, sessionID);
        }

        /// <summary>
        /// rowID is 1-based: with 3 rows, rowID 3 returns Rows[2], while 0 or 4 throw.
        /// </summary>
        public System.Data.DataRow GetDataTableRow(int moduleID, int tableID, int rowID, bool UseStoredTables, Guid sessionID)
        {
            DataTable dt = GetVBNFile((byte)tableID, !UseStoredTables, sessionID).AsDataTable;
            if (dt.Rows.Count >= rowID && rowID != 0)
            {
                return dt.Rows[rowID - 1];
            }
            else
            {
                throw new Exception("Table " + tableID + ", row " + rowID + " could not be found!");
            }
        }

        /// <summary>
        /// Looks in the cache first, then in the attached package under the table-list base address
        /// and the ID as strings. A table found only in the package is returned without being added
        /// to the cache.
        /// </summary>
        private VBNFile GetFile(byte ID)
        {
            VBNFile retValue = null;
            if (m_VBNFileList.ContainsKey(ID))
            {
                retValue = (VBNFile)m_VBNFileList[ID].File;
            }
            else
            {
                if (FileCommunication != null && FileCommunication.RENLATORFile != null)
                {
                    VFile tmpFile = FileCommunication.RENLATORFile.GetFile(ActualTableListBaseAddress.ToString(), ID.ToString());
                    if (tmpFile != null && tmpFile is VBNFile)
                    {
                        retValue = (VBNFile)tmpFile;
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Consults only the cache, because the session ID is stored nowhere else.
        /// </summary>
        private SessionFile GetSessionFile(byte ID)
        {
            SessionFile retValue = null;
            if (m_VBNFileList.ContainsKey(ID))
            {
                retValue = m_VBNFileList[ID];
            }
            return retValue;
        }

        /// <summary>
        /// Replaces any cached entry with the same ID, then adds the file to the package and marks
        /// the package changed so the wrapper knows to persist it.
        /// </summary>
        private void SetFile(UInt32 ID, SessionFile file)
        {
            if (m_VBNFileList.ContainsKey(ID))
            {
                m_VBNFileList.Remove(ID);
            }
            m_VBNFileList.Add(ID, file);
            if (FileCommunication != null && FileCommunication.RENLATORFile != null)
            {
                FileCommunication.RENLATORFile.AddFile(ActualTableListBaseAddress.ToString(), ID.ToString(), file.File);
                FileCommunication.PackageChanged = true;
            }
        }

        /// <summary>
        /// Adds only the cached tables the package does not already have. Reading
        /// ActualTableListBaseAddress can load the table list from flash if it is not cached yet.
        /// </summary>
        private void IntegrateFilesToRENLATOR()
        {
            if (FileCommunication != null && FileCommunication.RENLATORFile != null)
            {
                foreach (UInt32 fileID in m_VBNFileList.Keys)
                {
                    // Cache keys come from byte table IDs, so narrowing to ushort loses nothing,
                    // and the ushort converts back to the same uint key for the lookup below.
                    ushort vbnID = (ushort)fileID;
                    if (FileCommunication.RENLATORFile.GetFile(ActualTableListBaseAddress.ToString(), vbnID.ToString()) == null)
                    {
                        FileCommunication.RENLATORFile.AddFile(ActualTableListBaseAddress.ToString(), vbnID.ToString(), m_VBNFileList[vbnID].File);
                        FileCommunication.PackageChanged = true;
                    }
                }
            }
        }


        public VBNFile GetVBNFile(byte ID, bool loadFromDrive, Guid sessionID)
        {
            #region Check that asked VBN table is on TableList
            // The loop does not stop at a match, so if IDs repeat, the last entry with this ID
            // wins.
            TableListEntry tableListEntry = null;
            foreach (TableListEntry entry in TableList.TableListEntries)
            {
                if (entry.ID == ID)
                {
                    tableListEntry = entry;
                }
            }
            if (tableListEntry == null)
            {
                throw new Exception("Table with ID " + ID + " can not be found from memory!");
            }
            #endregion
            #region Load VBN from memory (if needed & possible)
            // Without a forced reload, any copy from the cache or the package is returned as is.
            if (!loadFromDrive && GetFile(ID) != null)                  // Checks if VBN is already loaded into memory and we don't need to reload from drive
            {
                return GetFile(ID);
            }
            else
            {
                SessionFile sf = GetSessionFile(ID);
                // A forced reload is skipped when the same session already read this table, so
                // repeated forced loads within one session hit the flash only once.
                if (loadFromDrive && sf != null && sf.SessionID == sessionID)             // Checks if we need to load VBN from drive and if it was already loaded from drive (major performance improvement)
                {
                    return (VBNFile)sf.File;
                }
                else
                {
                    VBNFile file = null;
                    #region Read and pars VBN from micro memory
                    byte[] memoryData = null;
                    VBNHeader vbnHeader = null;
                    // Reads the 6-byte fixed header part first, because the full header size is
                    // only known after parsing it.
                    if (ReadMicroFlash(tableListEntry.Address, m_VBNHeaderSize, ref memoryData))
                    {
                        try
                        {
                            #region Load and pars header
                            vbnHeader = new VBNHeader(memoryData, tableListEntry.RowCount);
                            // Reads the rest of the header directly after the fixed part. For
                            // example, a TotalHeaderSize of 30 reads 24 bytes at Address + 6.
                            if (ReadMicroFlash(tableListEntry.Address + m_VBNHeaderSize, (ushort)(vbnHeader.TotalHeaderSize - m_VBNHeaderSize), ref memoryData))
                            {
                                vbnHeader.AddColumns(memoryData);
                            }
                            else
                            {
                                throw new Exception("Could not read " + (vbnHeader.TotalHeaderSize - m_VBNHeaderSize) + " bytes from flash address " + (tableListEntry.Address + m_VBNHeaderSize));
                            }
                            #endregion
                            #region Load and pars data
                            // Row data follows the full header. For example, 10 rows of 12 bytes
                            // read 120 bytes at Address + TotalHeaderSize; the product is cast to
                            // ushort and wraps above 65535.
                            if (ReadMicroFlash(tableListEntry.Address + vbnHeader.TotalHeaderSize, (ushort)(vbnHeader.RowCount * vbnHeader.RowSize), ref memoryData))
                            {
                                file = new VBNFile(tableListEntry.ID, vbnHeader, memoryData);
                            }
                            else
                            {
                                throw new Exception("Could not read " + (vbnHeader.RowCount * vbnHeader.RowSize) + " bytes from flash address " + (tableListEntry.Address + vbnHeader.TotalHeaderSize));
                            }
                            #endregion
                        }
                        catch (Exception e)
                        {
                            // Any failure inside, including the wrapped exceptions from
                            // ReadMicroFlash, is rethrown with the table ID prepended to its
                            // message.
                            throw new Exception("Failed to parse table ID " + tableListEntry.ID + " from memory. " + e.Message);
                        }
                    }
                    else
                    {
                        throw new Exception("Could not read " + m_VBNHeaderSize + " bytes from flash address " + tableListEntry.Address);
                    }
                    System.Console.Out.WriteLine("VBN loaded, ID " + file.ID + " unpacked " + file.Header.Unpacked + " multiple " + file.Header.MultipleTables);
                    #endregion
                    // Caches the table with this session ID, which the session check above relies
                    // on, and mirrors it into the package if one is attached.
                    SetFile(ID, new SessionFile(file, sessionID));
                    // Only the first table with a given name enters the debug set; later reloads
                    // under the same name are not added.
                    if (!m_debugDataSet.Tables.Contains(file.AsDataTable.TableName))
                    {
                        m_debugDataSet.Tables.Add(file.AsDataTable);
                    }
                    return file;
                }
            }
            #endregion
        }

        /// <summary>
        /// Reports success in every case; the buffer is allocated at the requested size before
        /// reading.
        /// </summary>
        private bool ReadMicroFlashFromFile(uint address, UInt16 count, ref byte[] data)
        {
            data = new byte[count];
            m_fileMemoryAccess.read(address, count, data);
            return true;
        }
        // Reads indata from flash
        public bool ReadMicroFlash(uint address, UInt16 count, ref byte[] data)
        {
            if (m_useFileDebug)
            {
                return ReadMicroFlashFromFile(address, count, ref data);
            }
            // Flash contents are byte-swapped in 16-bit units after each chunk is read.
            return ReadMicroMemory(address, count, m_flashMemoryType, true, ref data);
        }
        // Reads indata from ram
        public bool ReadMicroRam(uint address, UInt16 count, ref byte[] data)
        {
            return ReadMicroMemory(address, count, m_ramMemoryType, true, ref data);
        }
        // Reads indata from internal memory
        public bool ReadMicroInternalEeprom(uint address, UInt16 count, ref byte[] data)
        {
            return ReadMicroMemory(address, count, m_apiInternalEepromMemoryType, true, ref data);
        }
        // Reads indata from external memory
        public bool ReadMicroExternalEeprom(uint address, UInt16 count, ref byte[] data)
        {
            return ReadMicroMemory(address, count, m_apiExternalEepromMemoryType, true, ref data);
        }
        // Reads indata from MCAs eeprom
        public bool ReadMCAEeprom(uint address, UInt16 count, ref byte[] data)
        {
            // Unlike the other readers this one does not swap bytes, so the MCA header and
            // parameter records are parsed in the order the EMI returns them.
            return ReadMicroMemory(address, count, m_mcaEepromMemoryType, false, ref data);
        }
        // Writes outdata to MCAs eeprom
        public bool WriteMCAEeprom(uint address, byte[] data)
        {
            return WriteMicroMemory(address, m_mcaEepromMemoryType, data);
        }

        /// <summary>
        /// Sends data in chunks of up to 8 bytes at consecutive addresses, pausing 10 ms before
        /// every attempt, retries included. The retry counter resets after each successful chunk,
        /// so the limit applies per chunk. A false return can leave earlier chunks already written.
        /// Empty data returns true without writing anything.
        /// </summary>
        private bool WriteMicroMemory(uint address, byte memoryType, byte[] data)
        {
            byte retryCounter = 0;

            try
            {
                byte[] writeData = null;
                int index = 0;
                while (index < data.Length)
                {
                    if ((data.Length - index) < m_writeTempDataLength)
                    {
                        writeData = new byte[data.Length - index];
                    }
                    else
                    {
                        writeData = new byte[m_writeTempDataLength];
                    }
                    Array.Copy(data, index, writeData, 0, writeData.Length);

                    Thread.Sleep(10);
                    if (m_extMsgIntf.WriteMemoryImage((uint)(address + index), memoryType, writeData))
                    {
                        index += writeData.Length;
                        retryCounter = 0;
                    }
                    else
                    {
                        if (retryCounter < m_maxRetryCount)
                        {
                            retryCounter += 1;
                            System.Console.Out.WriteLine("Failed to write memory address " + address + ". Retry " + retryCounter);
                        }
                        else return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to write memory address " + address + ". " + e.Message);
            }
        }

        /// <summary>
        /// Fills a new count-byte buffer chunk by chunk. The buffer is assigned before any read, so
        /// on a false return the caller still receives it, filled only up to the last good chunk. A
        /// count of 0 returns an empty array and true. Every exception, including the odd-size
        /// check, is rethrown with the start address.
        /// </summary>
        private bool ReadMicroMemory(uint address, UInt16 count, byte memoryType, bool swapBytes, ref byte[] data)
        {
            byte retryCounter = 0;
            byte prevRetryCounter = 1;

            try
            {
                CommUtils.Endianness endianness = new Endianness();
                byte[] readData = null;
                int index = 0;
                data = new byte[count];
                bool startNotAlignedToEven = false;
                int prevIndex = -1;

                // An even chunk keeps every request after an odd start on an even address. For
                // example, start 0x101 with chunk 14: the first read at 0x100 yields 13 useful
                // bytes, and the next read starts at 0x101 + 13 = 0x10E.
                if (m_readTempDataLength % 2 != 0)
                {
                    throw new Exception("Use only even size for memory reading!");
                }
                if ((address % 2) != 0)
                {
                    startNotAlignedToEven = true;
                }

                while (index < count)
                {
                    // Catches a successful read that returned no bytes: the index did not move and
                    // no retry was counted, so without this the loop would spin forever.
                    if ((index == prevIndex) && (prevRetryCounter == retryCounter))
                    {
                        throw new Exception("More data could not be loaded.");
                    }
                    prevRetryCounter = retryCounter;
                    prevIndex = index;
                    if (startNotAlignedToEven && (index == 0))
                    {
                        // An odd start address is read from the byte before it, and byte 0 of the
                        // response is dropped below.
                        if (m_extMsgIntf.ReadMemoryImage((uint)(address + index - 1), m_readTempDataLength, memoryType, out readData))
                        {
                            if (swapBytes)
                            {
                                readData = endianness.Swap16Endian(readData);
                            }
                            // The whole request fits in the first chunk. For example, count 5 with
                            // chunk 14 copies response bytes 1 to 5.
                            if (data.Length < readData.Length)
                            {
                                Array.Copy(readData, 1, data, index, data.Length);
                                index += data.Length;
                            }
                            else
                            {
                                Array.Copy(readData, 1, data, index, readData.Length - 1);
                                index += readData.Length - 1;
                            }
                            retryCounter = 0;
                        }
                        else
                        {
                            if (retryCounter < m_maxRetryCount)
                            {
                                retryCounter += 1;
                                System.Console.Out.WriteLine("Failed to read memory address " + address + ". Retry " + retryCounter);
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        if (m_extMsgIntf.ReadMemoryImage((uint)(address + index), m_readTempDataLength, memoryType, out readData))
                        {
                            if (swapBytes)
                            {
                                readData = endianness.Swap16Endian(readData);
                            }

                            // The last chunk is trimmed to the space left, but index still
                            // advances by the full chunk length, which exits the loop.
                            if ((index + readData.Length) > data.Length)
                            {
                                int copyLength = data.Length - index;
                                Array.Copy(readData, 0, data, index, copyLength);
                                index += readData.Length;
                                retryCounter = 0;
                            }
                            else
                            {
                                Array.Copy(readData, 0, data, index, readData.Length);
                                index += readData.Length;
                                retryCounter = 0;
                            }
                        }
                        else
                        {
                            if (retryCounter < m_maxRetryCount)
                            {
                                retryCounter += 1;
                                System.Console.Out.WriteLine("Failed to read memory address " + address + ". Retry " + retryCounter);
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to read memory address " + address + ". " + e.Message);
            }
        }

        /// <summary>
        /// Reads 20 bytes at the flash header address once and caches the result. It also copies
        /// the header's table list address and size into the fields the second constructor fills,
        /// so TableListBaseAddress reports them afterwards. Calling it on an instance built without
        /// a flash header address throws, because .Value is read on a null nullable.
        /// </summary>
        private MicroFlashHeader FlashHeader
        {
            get
            {
                if (m_header == null)
                {
                    byte[] data = null;
                    if (ReadMicroFlash(m_flashHeaderBaseAddress.Value, 20, ref data))
                    {
                        m_header = new MicroFlashHeader(data);
                        m_tableListBaseAddress = m_header.TableListHeaderAddress;
                        m_tableCount = m_header.TableListHeaderSize;
                    }
                    else
                    {
                        throw new Exception("Flash header could not be loaded!");
                    }
                }
                return m_header;
            }
        }

        /// <summary>
        /// Built once. Without a known table list address it reads the list described by the flash
        /// header, using 5-byte entries, or 6-byte entries when the header version is 5. Otherwise
        /// it reads m_tableCount × 6 bytes, for example 24 bytes for 4 entries.
        /// </summary>
        private TableList TableList
        {
            get
            {
                if (m_tableList == null)
                {
                    byte[] data = null;
                    if (!m_tableListBaseAddress.HasValue)
                    {
                        if (ReadMicroFlash(FlashHeader.TableListHeaderAddress, FlashHeader.TableListHeaderSize, ref data))
                        {
                            byte entrySize = 5;
                            if (FlashHeader.Version == 5)
                            {
                                entrySize = 6;
                            }
                            m_tableList = new TableList(data, entrySize, FlashHeader.TableListHeaderAddress);
                        }
                        else
                        {
                            throw new Exception("Table list could not be loaded!");
                        }
                    }
                    else
                    {
                        if (ReadMicroFlash(m_tableListBaseAddress.Value, (ushort)(m_tableCount*6), ref data))
                        {
                            m_tableList = new TableList(data, 6, m_tableListBaseAddress.Value);
                        }
                        else
                        {
                            throw new Exception("Table list could not be loaded!");
                        }
                    }
                }
                return m_tableList;
            }
        }

        public UInt32? FlashHeaderBaseAddress
        {
            get
            {
                return m_flashHeaderBaseAddress;
            }
        }

        /// <summary>
        /// Forces the table list to load, so it can read flash and throw on failure.
        /// </summary>
        public UInt32 ActualTableListBaseAddress
        {
            get
            {
                return TableList.BaseAddress;
            }
        }

        /// <summary>
        /// Null until the table list is loaded through the flash header on an instance built with
        /// the first constructor.
        /// </summary>
        public UInt32? TableListBaseAddress
        {
            get
            {
                return m_tableListBaseAddress;
            }
        }

        UInt32? m_flashHeaderBaseAddress = null;
        UInt32? m_tableListBaseAddress = null;
        UInt16 m_tableCount = 0;
    }
}
