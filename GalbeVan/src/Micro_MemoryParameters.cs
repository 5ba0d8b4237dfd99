/*
 * Parses packed entry tables read from micro flash. A module list is a sequence of 5-byte entries,
 * each holding a 24-bit address and a 16-bit table count. A table list uses 5-byte or 6-byte
 * entries holding a table ID, an address and a row count. Every multi-byte number is
 * little-endian. Both list constructors reject data whose length is not a whole number of entries
 * and accept empty data as an empty list. They cut the data into entries with one reused buffer,
 * which works because each entry copies its values out immediately.
 */
using System;
using System.Collections.Generic;

public class ModuleList
{
    private List<ModuleListEntry> m_moduleListEntries = new List<ModuleListEntry>();
    private byte m_moduleListEntrySize = 5;

    /// <summary>
    /// For example, 10 bytes give two entries, while 7 bytes throw.
    /// </summary>
    public ModuleList(byte[] data)
    {
        int index = 0;
        if ((data.Length % m_moduleListEntrySize) != 0)
        {
            throw new Exception("Invalid ModuleList size!");
        }
        byte[] tempdata = new byte[m_moduleListEntrySize];
        while (index < data.Length)
        {
            Array.Copy(data, index, tempdata, 0, tempdata.Length);
            ModuleListEntry mle = new ModuleListEntry(tempdata);
            m_moduleListEntries.Add(mle);
            index += m_moduleListEntrySize;
        }
    }

    public List<ModuleListEntry> ModuleListEntries
    {
        get
        {
            return m_moduleListEntries;
        }
    }
}

public class ModuleListEntry
{
    private uint m_address;
    private UInt16 m_tableCount;

    /// <summary>
    /// Bytes 0 to 2 form the address, least significant byte first, and bytes 3 to 4 form the
    /// count. For example, 00 10 02 03 00 gives address 0x021000 and count 3.
    /// </summary>
    public ModuleListEntry(byte[] data)
    {
        // Address
        m_address = ((UInt32)data[2]) << 16;
        m_address += ((UInt32)data[1]) << 8;
        m_address += ((UInt32)data[0]);
        // Table Count
        m_tableCount = (UInt16)(data[4] << 8);
        m_tableCount += (UInt16)data[3];
    }

    public uint Address
    {
        get
        {
            return m_address;
        }
    }

    public UInt16 TableCount
    {
        get
        {
            return m_tableCount;
        }
    }
}

class TableList
{
    private List<TableListEntry> m_tableListEntries = new List<TableListEntry>();
    private byte m_tableListEntrySize = 5;

    /// <summary>
    /// entrySize must be 5 or 6 to produce real entries. Any other size that divides the data
    /// yields entries whose fields are all zero.
    /// </summary>
    public TableList(byte[] data, byte entrySize, uint baseAddress)
    {
        BaseAddress = baseAddress;
        int index = 0;
        m_tableListEntrySize = entrySize;
        if ((data.Length % m_tableListEntrySize) != 0)
        {
            throw new Exception("Invalid TableList size!");
        }
        byte[] tempdata = new byte[m_tableListEntrySize];
        while (index < data.Length)
        {
            Array.Copy(data, index, tempdata, 0, tempdata.Length);
            TableListEntry mle = new TableListEntry(tempdata);
            m_tableListEntries.Add(mle);
            index += m_tableListEntrySize;
        }
    }

    public List<TableListEntry> TableListEntries
    {
        get
        {
            return m_tableListEntries;
        }
    }

    /// <summary>
    /// The flash address the list was read from, used as the package folder name when tables are
    /// mirrored.
    /// </summary>
    public UInt32 BaseAddress { get; private set; }
}

class TableListEntry
{
    private byte m_ID;
    private UInt32 m_address;
    private UInt16 m_rowCount;

    /// <summary>
    /// Byte 0 is the ID in both layouts. A 5-byte entry has a 16-bit address in bytes 1 to 2 and
    /// the row count in bytes 3 to 4; for example, 07 00 40 0A 00 gives ID 7, address 0x4000 and 10
    /// rows.
    /// </summary>
    public TableListEntry(byte[] data)
    {
        if (data.Length == 5)
        {
            // ID
            m_ID = data[0];
            // Address
            m_address = (UInt16)(data[2] << 8);
            m_address += (UInt16)data[1];
            // Row Count
            m_rowCount = (UInt16)(data[4] << 8);
            m_rowCount += (UInt16)data[3];
        }
        // A 6-byte entry widens the address to 24 bits in bytes 1 to 3 and moves the row count to
        // bytes 4 to 5. For example, 07 00 40 01 0A 00 gives address 0x014000 and 10 rows.
        if (data.Length == 6)
        {
            // ID
            m_ID = data[0];
            // Address
            m_address = ((UInt32)data[3]) << 16;
            m_address += ((UInt32)data[2]) << 8;
            m_address += ((UInt32)data[1]);
            // Row Count
            m_rowCount = (UInt16)(data[5] << 8);
            m_rowCount += (UInt16)data[4];
        }
    }

    public byte ID
    {
        get
        {
            return m_ID;
        }
    }

    public UInt32 Address
    {
        get
        {
            return m_address;
        }
    }

    public UInt16 RowCount
    {
        get
        {
            return m_rowCount;
        }
    }
}
