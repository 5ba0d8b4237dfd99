using System;
using System.Collections.Generic;

namespace FileHandler
{
    /// <summary>
    /// Handles data of a VBN file's header.
    /// </summary>
	public class VBNHeader
	{
		private byte options;
		private ushort rowSize;
		private ushort headerRows;
		private ushort rowCount;
		private byte columnCount;
		private List<TableColumn> columns;

        public VBNHeader(byte options, ushort dataRowSize, List<TableColumn> columns, byte colCount, ushort rowCount) : this(BuildHeaderData(options, dataRowSize, columns, colCount), rowCount) { this.columns = columns; }

		/// <summary>
		/// The fixed header is 6 bytes: options, row size (2 bytes, low first), header rows (2 bytes,
		/// low first) and column count; the column descriptions follow up to headerRows * rowSize.
		/// </summary>
		public VBNHeader(byte[] headerData, ushort rowCount)
		{
			columns = new List<TableColumn>();
			try
			{
				this.rowCount = rowCount;
				if (headerData.Length < 6)
				{
					throw new Exception("The header is too small to be a VBN header");
				}
				this.options = headerData[0];
				if (this.Unpacked)
				{
					throw new Exception("Unpacked VBN Files are not supported by this version of VBNViewer");
				}
				if (this.MultipleTables)
				{
					throw new Exception("VBNViewer does not presently support VBN files with more than one index.");
				}
				this.rowSize = (ushort) (headerData[2] << 8);
				this.rowSize = (ushort) (this.rowSize + headerData[1]);
				this.headerRows = (ushort) (headerData[4] << 8);
				this.headerRows = (ushort) (this.headerRows + headerData[3]);
				this.columnCount = headerData[5];
			}
			catch (Exception exception)
			{
				throw new Exception("Error parsing columns of the VBN file : " + exception.Message);
			}
		}

		public ushort GetColumnIECType(string name)
		{
			foreach (TableColumn column in columns)
			{
				if (column.Name == name)
				{
					return column.IECType;
				}
			}
			return 0;
		}

		public void AddColumns(byte[] data)
		{
			ushort index = 0;
			while (columns.Count < columnCount)
			{
				TableColumn item = new TableColumn();
				item.IECType = data[index++];
				item.IECType = (ushort) (item.IECType + ((ushort) (data[index++] << 8)));
				item.Size = data[index++];
				item.Size = (ushort) (item.Size + ((ushort) (data[index++] << 8)));
				byte num2 = data[index++];
				for (int i = 0; i < num2; i++)
				{
					item.Name = item.Name + ((char) data[index++]);
				}
				columns.Add(item);
			}
		}

		private byte[] BuildFixedHeader()
		{
			byte[] dst = new byte[6];
			dst[0] = this.options;
			dst[1] = (byte) this.rowSize;
			dst[2] = (byte) (this.rowSize >> 8);
			dst[3] = (byte) this.headerRows;
			dst[4] = (byte) (this.headerRows >> 8);
			dst[5] = this.columnCount;
			return dst;
		}

		public byte[] Data
		{
			get
			{
				byte[] dst = new byte[this.TotalHeaderSize];
				Array.Copy(this.FixedHeaderBytes, dst, this.FixedHeaderBytes.Length);
				Array.Copy(this.ColumnDefinitionBytes, 0, dst, this.FixedHeaderBytes.Length, this.ColumnDefinitionBytes.Length);
				return dst;
			}
		}

		private byte[] FixedHeaderBytes
		{
			get
			{
				return this.BuildFixedHeader();
			}
		}

		private byte[] ColumnDefinitionBytes
		{
			get
			{
				return BuildColumnDefinitions(columns, rowSize);
			}
		}

		private static byte[] BuildHeaderData(byte headerOptions, ushort dataRowSize, List<TableColumn> columnList, byte colCount)
		{
			ushort num = (ushort) ((BuildColumnDefinitions(columnList, dataRowSize).Length + 6) / dataRowSize);
			byte[] buffer = new byte[6];
			buffer[0] = headerOptions;
			buffer[1] = (byte) dataRowSize;
			buffer[2] = (byte) (dataRowSize >> 8);
			buffer[3] = (byte) num;
			buffer[4] = (byte) (num >> 8);
			buffer[5] = colCount;
			return buffer;
		}

		private static byte[] BuildColumnDefinitions(List<TableColumn> columnList, ushort blockSize)
		{
			byte[] array = new byte[0];
			byte[] buffer2 = null;

			ushort index = 0;
			foreach (TableColumn column in columnList)
			{
				index = 0;
				byte[] dst = new byte[5 + column.Name.Length];
				dst[index++] = (byte) column.IECType;
				dst[index++] = (byte) (column.IECType >> 8);
				dst[index++] = (byte) column.Size;
				dst[index++] = (byte) (column.Size >> 8);
				dst[index++] = (byte) column.Name.Length;
				for (int i = 0; i < column.Name.Length; i++)
				{
					dst[index++] = (byte) column.Name[i];
				}
				buffer2 = new byte[array.Length + dst.Length];
				Array.Copy(array, buffer2, array.Length);
				Array.Copy(dst, 0, buffer2, array.Length, dst.Length);
				array = buffer2;
			}
			ushort num2 = (ushort) ((array.Length + 6) % blockSize);
			if (num2 != 0)
			{
				buffer2 = new byte[array.Length + (blockSize - num2)];
				Array.Copy(array, buffer2, array.Length);
				array = buffer2;
			}
			return array;
		}

		public bool LittleEndian
		{
			get
			{
				if ((this.options & 1) != 0)
				{
					return ((this.options & 0x80) != 0);
				}
				return ((this.options & 0x40) != 0);
			}
		}

		public bool ReadOnly
		{
			get
			{
				if ((this.options & 2) != 0)
				{
					return ((this.options & 8) != 0);
				}
				return ((this.options & 4) != 0);
			}
		}

		public bool Unpacked
		{
			get
			{
				if ((this.options & 0x10) != 0)
				{
					return ((this.options & 0x20) != 0);
				}
				return ((this.options & 0x20) != 0);
			}
		}

		public bool MultipleTables
		{
			get
			{
				if ((this.options & 0x40) != 0)
				{
					return ((this.options & 0x80) != 0);
				}
				return ((this.options & 0x80) != 0);
			}
		}

		public byte VersionNumber
		{
			get
			{
				return (byte) ((this.options >> 8) & 1);
			}
		}

		public ushort RowSize
		{
			get
			{
				return this.rowSize;
			}
		}

		public ushort RowCount
		{
			get
			{
				return this.rowCount;
			}
		}

		public ushort TotalHeaderSize
		{
			get
			{
				return (ushort) (this.headerRows * this.rowSize);
			}
		}

		public List<TableColumn> Columns
		{
			get
			{
				return this.columns;
			}
		}
    }

    public class TableColumn
    {
        private ushort iecType;
        private string name = string.Empty;
        private ushort size;

        public ushort IECType
        {
            get { return this.iecType; }
            set { this.iecType = value; }
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public ushort Size
        {
            get { return this.size; }
            set { this.size = value; }
        }
    }
}
