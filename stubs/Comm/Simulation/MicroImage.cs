// Stand-in for a drive: the memory image of a Micro drive, built from the simulated drive's
// tables. Flash (memory type 2) holds a flash header, a table list and the tables as VBN images;
// RAM (type 3) holds the module list. Both keep each 16-bit word byte-swapped, as the drive
// stores them (the reader swaps them back).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using CommUtils;

namespace DriveSimulation
{
    public class MicroVbn
    {
        public byte ID;
        public int Module;
        public int Table;
    }

    public partial class MicroImageLayout
    {
        public const byte FlashMemory = 2;
        public const byte RamMemory = 3;
        public const int FlashHeaderSize = 20;
        public const int TableListEntrySize = 6;
        public const int ModuleListEntries = 3;

        public uint FlashHeaderAddress = 0x0100;
        public uint TableListAddress = 0x0300;
        public uint ModuleListAddress = 0x0040;
        public uint TablesAddress = 0x0400;
        public ushort HeaderVersion = 5;
        public List<MicroVbn> Tables = new List<MicroVbn>();

        private static readonly IECTypeConverter s_converter = new IECTypeConverter();

        /// <summary>Writes the flash header, table list, VBN tables and module list into the image.</summary>
        public void Build(DriveImage image)
        {
            List<byte[]> vbns = Tables.Select(t => Vbn(image, t)).ToList();
            byte[] tableList = new byte[Tables.Count * TableListEntrySize];
            uint address = TablesAddress;
            for (int i = 0; i < Tables.Count; i++)
            {
                SimTable table = image.FindTable(Tables[i].Module, Tables[i].Table);
                int entry = i * TableListEntrySize;
                tableList[entry] = Tables[i].ID;
                tableList[entry + 1] = (byte)address;
                tableList[entry + 2] = (byte)(address >> 8);
                tableList[entry + 3] = (byte)(address >> 16);
                tableList[entry + 4] = (byte)table.Rows.Count;
                tableList[entry + 5] = (byte)(table.Rows.Count >> 8);
                Put(image, FlashMemory, address, vbns[i]);
                address += (uint)(vbns[i].Length + (vbns[i].Length % 2));
            }

            byte[] header = new byte[FlashHeaderSize];
            header[0] = (byte)HeaderVersion;
            header[1] = (byte)(HeaderVersion >> 8);
            header[2] = FlashHeaderSize;
            header[12] = (byte)TableListAddress;
            header[13] = (byte)(TableListAddress >> 8);
            header[14] = (byte)tableList.Length;
            header[15] = (byte)(tableList.Length >> 8);
            Put(image, FlashMemory, FlashHeaderAddress, header);
            Put(image, FlashMemory, TableListAddress, tableList);

            byte[] moduleList = new byte[ModuleListEntries * 5];
            moduleList[0] = (byte)FlashHeaderAddress;
            moduleList[1] = (byte)(FlashHeaderAddress >> 8);
            moduleList[2] = (byte)(FlashHeaderAddress >> 16);
            moduleList[3] = (byte)Tables.Count;
            moduleList[4] = (byte)(Tables.Count >> 8);
            Put(image, RamMemory, ModuleListAddress, moduleList);
        }

        /// <summary>A table as a VBN image: options, row size and header rows (little-endian) and
        /// the column count; per column its type and size (little-endian), name length and name;
        /// the header padded to whole rows; then the rows, each cell little-endian.</summary>
        public static byte[] Vbn(DriveImage image, MicroVbn vbn)
        {
            SimTable table = image.FindTable(vbn.Module, vbn.Table);
            if (table == null)
            {
                throw new InvalidOperationException("Micro table M" + vbn.Module + "T" + vbn.Table + " is not defined.");
            }
            int rowSize = table.Columns.Sum(c => c.Size);
            List<byte> columns = new List<byte>();
            foreach (SimColumn column in table.Columns)
            {
                columns.Add((byte)column.Type);
                columns.Add((byte)(column.Type >> 8));
                columns.Add((byte)column.Size);
                columns.Add((byte)(column.Size >> 8));
                columns.Add((byte)column.Name.Length);
                columns.AddRange(Encoding.ASCII.GetBytes(column.Name));
            }
            int headerRows = (6 + columns.Count + rowSize - 1) / rowSize;
            List<byte> bytes = new List<byte> { 0, (byte)rowSize, (byte)(rowSize >> 8), (byte)headerRows, (byte)(headerRows >> 8), (byte)table.Columns.Count };
            bytes.AddRange(columns);
            while (bytes.Count < headerRows * rowSize)
            {
                bytes.Add(0);
            }
            foreach (string[] row in table.Rows)
            {
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    byte[] cell = null;
                    if (!s_converter.ConvertToType(row[c], table.Columns[c].Type, ref cell))
                    {
                        cell = new byte[table.Columns[c].Size];
                    }
                    Array.Resize(ref cell, table.Columns[c].Size);
                    bytes.AddRange(cell);
                }
            }
            return bytes.ToArray();
        }

        /// <summary>Stores logical bytes at an even-based address with each 16-bit word swapped.</summary>
        private static void Put(DriveImage image, byte memoryType, uint address, byte[] data)
        {
            byte[] memory = image.MemoryOf(memoryType);
            for (int i = 0; i < data.Length; i++)
            {
                uint logical = address + (uint)i;
                memory[logical ^ 1] = data[i];
            }
        }
    }
}
