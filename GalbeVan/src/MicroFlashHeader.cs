/*
 * Decodes the fixed leading fields of a Micro flash header from a raw byte array into read-only
 * properties. The constructor checks for at least 20 bytes, then builds each multi-byte field
 * little-endian, with the lowest index as the least significant byte. Byte 3 and any bytes after
 * index 19 are not read.
 */
using System;

internal class MicroFlashHeader
{
	private ushort m_version;
	private byte m_headerSize;
	private uint m_softwareStart;
	private uint m_specialTaskStart;
	private ushort m_tableListAddress;
	private ushort m_tableListSize;
	private uint m_aciTaskStart;

	/// <summary>
	/// Minimum length accepted; the highest index read is 19.
	/// </summary>
	private byte m_MicroFlashHeaderSize = 20; // Atleast 20-byte Micro header is returned

	public MicroFlashHeader(byte[] data)
	{
		if(data.Length < m_MicroFlashHeaderSize)
		{
			throw new Exception("Invalid Flash header size!");
		}

		// Version - 2 bytes
		this.m_version += (ushort)(data[1] << 8);
		// Example: data[0]=0x34 and data[1]=0x12 give Version 0x1234.
		this.m_version += (data[0]);

		// HeaderSize
		this.m_headerSize = data[2];

		// Reserved (Alignment) - 1 byte

		// Software Start Address - 4 bytes
		this.m_softwareStart += (uint)((uint)(data[7]) << 24);
		// Bytes 4 to 7 form the address, with data[7] as the most significant byte.
		this.m_softwareStart += (uint)((uint)(data[6]) << 16);
		this.m_softwareStart += (uint)((uint)(data[5]) << 8);
		this.m_softwareStart += (data[4]);

		// Special Task Start Address - 4 bytes
		this.m_specialTaskStart += (uint)((uint)(data[11]) << 24);
		this.m_specialTaskStart += (uint)((uint)(data[10]) << 16);
		this.m_specialTaskStart += (uint)((uint)(data[9]) << 8);
		this.m_specialTaskStart += (data[8]);

		// Table List Header Address - 2 bytes
		this.m_tableListAddress += (ushort)(data[13] << 8);
		// Bytes 12 and 13; the size follows in bytes 14 and 15.
		this.m_tableListAddress += (data[12]);
		// Table List Header Size - 2 bytes
		this.m_tableListSize += (ushort)(data[15] << 8);
		this.m_tableListSize += (data[14]);

		// ACI task Start Address - 4 bytes
		this.m_aciTaskStart += (uint)((uint)(data[19]) << 24);
		this.m_aciTaskStart += (uint)((uint)(data[18]) << 16);
		this.m_aciTaskStart += (uint)((uint)(data[17]) << 8);
		// Bytes 16 to 19 are the last bytes the length check guarantees.
		this.m_aciTaskStart += (data[16]);
	}

	public ushort Version
	{
		get{ return this.m_version; }
	}

	public byte HeaderSize
	{
		get{ return this.m_headerSize; }
	}

	public uint SoftwareStartAddress
	{
		get{ return this.m_softwareStart; }
	}

	public uint SpecialTaskStartAddress
	{
		get{ return this.m_specialTaskStart; }
	}

	public ushort TableListHeaderSize
	{
		get{ return this.m_tableListSize; }
	}

	public ushort TableListHeaderAddress
	{
		get{ return this.m_tableListAddress; }
	}

	public uint AciTaskStartAddress
	{
		get{ return this.m_aciTaskStart; }
	}
}
