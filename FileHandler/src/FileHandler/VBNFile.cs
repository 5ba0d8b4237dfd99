using System;
using System.Collections.Generic;
using System.Data;
using CommUtils;

namespace FileHandler
{
    /// <summary>
    /// Handles data of a VBN file.
    /// </summary>
    public class VBNFile : VFile
    {
        private VBNHeader header;
        private DataTable table;
        private uint id;
        private byte[] rawData;
        private IECTypeConverter typeConverter = new IECTypeConverter();

        public VBNFile(uint ID, byte[] data) : this(ID, ParseHeader(data), ExtractData(ParseHeader(data), data)) { }

        public VBNFile(uint ID, VBNHeader header, byte[] data)
        {
            try
            {
                this.rawData = data;
                this.id = ID;
                this.header = header;
                this.table = new DataTable(ID.ToString());
                foreach (TableColumn column in this.header.Columns)
                {
                    if (this.table.Columns.Contains(column.Name))
                    {
                        this.table.Columns.Add(new DataColumn(column.Name + "Dupe"));
                        Console.WriteLine(string.Concat(new object[] { "File ", this.id, " has two columns named ", column.Name, " this behavior is unsupported. Use caution in working with this file." }));
                    }
                    else
                    {
                        this.table.Columns.Add(new DataColumn(column.Name));
                    }
                }
                int i = 0;
                while (i < data.Length)
                {
                    DataRow row = this.table.NewRow();
                    byte[] dst = null;
                    string item = string.Empty;
                    int num2 = 0;
                    using (List<TableColumn>.Enumerator enumerator2 = this.header.Columns.GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            TableColumn current = enumerator2.Current;
                            dst = new byte[current.Size];
                            Array.Copy(data, i, dst, 0, dst.Length);
                            i += dst.Length;
                            this.typeConverter.ConvertToType(dst, (int) current.IECType, ref item);
                            row[num2++] = item;
                        }
                    }
                    this.table.Rows.Add(row);
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Could not get Table from VBNFile:" + exception.Message);
            }
        }

        private static VBNHeader ParseHeader(byte[] fileData)
        {
            VBNHeader header = new VBNHeader(fileData, 12);
            byte[] dst = new byte[header.TotalHeaderSize - 6];
            Array.Copy(fileData, 6, dst, 0, dst.Length);
            header.AddColumns(dst);
            return header;
        }

        private static byte[] ExtractData(VBNHeader fileHeader, byte[] fileData)
        {
            byte[] dst = new byte[fileData.Length - fileHeader.TotalHeaderSize];
            Array.Copy(fileData, (int) fileHeader.TotalHeaderSize, dst, 0, dst.Length);
            return dst;
        }

        public byte[] GetAsBinary()
        {
            byte[] destinationArray = new byte[this.header.Data.Length + this.rawData.Length];
            Array.Copy(this.header.Data, destinationArray, this.header.Data.Length);
            Array.Copy(this.rawData, 0, destinationArray, this.header.Data.Length, this.rawData.Length);
            return destinationArray;
        }

        public DataTable AsDataTable
        {
            get { return this.table; }
        }

        public uint ID
        {
            get { return this.id; }
        }

        public VBNHeader Header
        {
            get { return this.header; }
        }
    }
}
