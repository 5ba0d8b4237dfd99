/*
 * Reads a byte array that starts with a header structure, unmarshals a run of fixed-layout entry
 * records after it, then a run of 32-bit integer indexes, and uses those indexes to pick entries
 * that become rows of a DataTable. Load fills the entry, index and selected lists, and is skipped
 * once the entry list holds anything. BuildTable calls Load on first use, adds the columns,
 * converts each selected entry's fields to cells and caches the table. Version triples are turned
 * into text by a caller-supplied resolver or, when none is given, by a shared default. ToCsv hands
 * the cached table to a formatter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;

namespace Core
{
	/// <summary>
	/// バイト列に格納されたレコードを読み込み、DataTable に変換するクラス
	/// </summary>
	public class TableReader
	{
		/// <summary>
		/// バージョン情報から表示名を返す⇒string name, int module, int table, int row
		/// </summary>
		/// <param name="module"></param>
		/// <param name="table"></param>
		/// <param name="row"></param>
		/// <returns></returns>
		public delegate string TokenResolver(int module, int table, int row);

		/// <summary>
		/// Twelve ints plus a flags word, marshalled in declaration order inside ExtendedInfo;
		/// BuildTable scales and formats each of the twelve ints, while Flags is not read there.
		/// </summary>
		private struct Descriptor
		{
			public int FirstValue;
			public int SecondValue;
			public int ThirdValue;
			public int FourthValue;
			public uint Flags;
			public int FifthValue;
			public int SixthValue;
			public int SeventhValue;
			public int EighthValue;
			public int NinthValue;
			public int TenthValue;
			public int EleventhValue;
			public int TwelfthValue;
		}

		/// <summary>
		/// Marshal.SizeOf of this layout is the smallest record size Load accepts, so adding or
		/// reordering fields changes both which bytes feed which column and which records are
		/// rejected.
		/// </summary>
		private struct Entry
		{
			public uint Token;
			public ushort Kind;
			public VersionInfo FirstVersion;
			public VersionInfo SecondVersion;
			public VersionInfo ThirdVersion;
			public VersionInfo FourthVersion;
			public VersionInfo FifthVersion;
			public VersionInfo SixthVersion;
			public byte Scope;
			public byte Visibility;
			[MarshalAs(UnmanagedType.Struct)]
			public ExtendedInfo Extended;
		}

		/// <summary>
		/// Read from offset 0 of the array; EntrySize sets each record's byte length and EndOffset
		/// bounds both read loops in Load.
		/// </summary>
		private struct ImageHeader
		{
			public uint Signature;
			public uint EntrySize;
			public uint EndOffset;
			public uint Reserved1;
			public uint Reserved2;
			public uint Reserved3;
			public uint Reserved4;
			public uint Reserved5;
			public uint Reserved6;
		}

		/// <summary>
		/// The three shorts are widened to int and passed as the three TokenResolver arguments.
		/// </summary>
		private struct VersionInfo
		{
			public short Major;
			public short Minor;
			public short Build;
		}

		/// <summary>
		/// Id is used as a count of seconds added to a base time, and the three version triples go
		/// through the resolver like those in Entry.
		/// </summary>
		private struct ExtendedInfo
		{
			public uint Id;
			public uint Revision;
			[MarshalAs(UnmanagedType.Struct)]
			public Descriptor Range;
			public uint Owner;
			public uint Group;
			public uint Locale;
			[MarshalAs(UnmanagedType.Struct)]
			public VersionInfo StartVersion;
			[MarshalAs(UnmanagedType.Struct)]
			public VersionInfo EndVersion;
			[MarshalAs(UnmanagedType.Struct)]
			public VersionInfo CreatedVersion;
		}

		/// <summary>
		/// Kept by reference and read lazily, so changes to the array before the first BuildTable
		/// call affect the result.
		/// </summary>
		private byte[] dataset;
		private ImageHeader head;

		/// <summary>
		/// カラム構築情報
		/// </summary>
		private DataTable couList;

		/// <summary>
		/// Static, so one delegate to DefaultName is created on first need and reused by every
		/// instance.
		/// </summary>
		private static TokenResolver defaultResolver;

		/// <summary>
		/// 定義されているデータカラムの情報
		/// </summary>
		private List<Entry> columnList = new List<Entry>();
		/// <summary>
		/// Filled in the order of the index list; a repeated index adds the same entry again.
		/// </summary>
		private List<Entry> selectedColumns = new List<Entry>();
		/// <summary>
		/// Integers read right after the entry records, each treated as an index into columnList.
		/// </summary>
		private List<int> columnOffsets = new List<int>();

		public TableReader(byte[] bytes)
		{
			this.dataset = bytes;
		}

		private void Load()
		{
			// dataset テーブルを読み込む
			if (this.columnList.Count == 0)
			{
				// The header is copied to unmanaged memory and unmarshalled; Marshal.Copy throws
				// if the array is shorter than the header.
				int headSize = Marshal.SizeOf(typeof(ImageHeader));
				IntPtr unmanaged_ptr2 = Marshal.AllocHGlobal(headSize);
				Marshal.Copy(dataset, 0, unmanaged_ptr2, headSize);
				this.head = (ImageHeader)Marshal.PtrToStructure(unmanaged_ptr2, typeof(ImageHeader));
				Marshal.FreeHGlobal(unmanaged_ptr2);

				// One cursor serves both loops, so the index list starts directly after the last
				// entry record.
				int pos = headSize;
				int entrySize = (int)this.head.EntrySize;
				int entryStructSize = Marshal.SizeOf(typeof(Entry));
				// The iteration count comes from EndOffset with constant start and step values,
				// not from the array length; i itself is not used inside.
				for (int i = Constants.GetInt32(116); i < (long)this.head.EndOffset; i += Constants.GetInt32(120))
				{
					// Rejects a record smaller than the Entry layout, which would make
					// PtrToStructure read past the copied block, and one running past the array's
					// end.
					if (entrySize < entryStructSize || entrySize > dataset.Length - pos)
					{
						throw new InvalidDataException();
					}
					IntPtr unmanaged_ptr = Marshal.AllocHGlobal(entrySize);
					Marshal.Copy(dataset, pos, unmanaged_ptr, entrySize);
					// Advancing by EntrySize rather than the struct size skips any extra bytes a
					// record carries beyond the Entry layout.
					pos += entrySize;
					Entry ds = (Entry)Marshal.PtrToStructure(unmanaged_ptr, typeof(Entry));
					Marshal.FreeHGlobal(unmanaged_ptr);
					this.columnList.Add(ds);
				}

				for (int i = Constants.GetInt32(124); i < (long)this.head.EndOffset; i += Constants.GetInt32(132))
				{
					// BitConverter reads in the machine's byte order.
					int offset = BitConverter.ToInt32(dataset, pos);
					pos += Constants.GetInt32(128);
					this.columnOffsets.Add(offset);
				}

				// 検索
				foreach (int index in this.columnOffsets)
				{
					// An index below the constant threshold, or at or past the entry count, is
					// skipped instead of reaching the list indexer.
					if (index >= Constants.GetInt32(136))
					{
						if (this.columnList.Count > index)
						{
							this.selectedColumns.Add(this.columnList[index]);
						}
					}
				}
			}
		}

		/// <summary>
		/// フィールド情報を取得する
		/// </summary>
		/// <returns></returns>
		public DataTable BuildTable()
		{
			// Passing null makes the other overload fall back to the default resolver.
			return this.BuildTable(null);
		}

		/// <summary>
		/// フィールド情報を取得する
		/// </summary>
		/// <returns></returns>
		public DataTable BuildTable(TokenResolver func)
		{
			if (func == null)
			{
				if (defaultResolver == null)
				{
					defaultResolver = new TokenResolver(DefaultName);
				}
				func = defaultResolver;
			}
			// The table is built once; later calls return the same instance, so a resolver passed
			// after the first call has no effect.
			if (this.couList == null)
			{
				this.Load();
				// Cells below are set by column name, so each name used there must match one added
				// here.
				DataTable dt = new DataTable();
				dt.Columns.Add(Messages.GetString(1200));
				dt.Columns.Add(Messages.GetString(1205));
				dt.Columns.Add(Messages.GetString(1214));
				dt.Columns.Add(Messages.GetString(1231));
				dt.Columns.Add(Messages.GetString(1248));
				dt.Columns.Add(Messages.GetString(1277));
				dt.Columns.Add(Messages.GetString(1286));
				dt.Columns.Add(Messages.GetString(1295));
				dt.Columns.Add(Messages.GetString(1308));
				dt.Columns.Add(Messages.GetString(1319));
				dt.Columns.Add(Messages.GetString(1328));
				dt.Columns.Add(Messages.GetString(1335));
				dt.Columns.Add(Messages.GetString(1348));
				dt.Columns.Add(Messages.GetString(1373));
				dt.Columns.Add(Messages.GetString(1394));
				dt.Columns.Add(Messages.GetString(1421));
				dt.Columns.Add(Messages.GetString(1442));
				dt.Columns.Add(Messages.GetString(1459));
				dt.Columns.Add(Messages.GetString(1478));
				dt.Columns.Add(Messages.GetString(1497));
				dt.Columns.Add(Messages.GetString(1516));
				dt.Columns.Add(Messages.GetString(1539));
				dt.Columns.Add(Messages.GetString(1566));
				dt.Columns.Add(Messages.GetString(1581));
				dt.Columns.Add(Messages.GetString(1610));
				dt.Columns.Add(Messages.GetString(1639));
				dt.Columns.Add(Messages.GetString(1658));
				dt.Columns.Add(Messages.GetString(1677));
				dt.Columns.Add(Messages.GetString(1696));
				dt.Columns.Add(Messages.GetString(1717));
				dt.Columns.Add(Messages.GetString(1738));

				// DataTableの作成
				foreach (Entry col in this.selectedColumns)
				{
					DataRow dr = dt.NewRow();
					// Enum casts store the raw value even when it matches no defined member.
					dr[Messages.GetString(1759)] = (ResultCode)col.Token;
					dr[Messages.GetString(1205)] = (BufferLimit)col.Kind;
					dr[Messages.GetString(1214)] = func(col.FirstVersion.Major, col.FirstVersion.Minor, col.FirstVersion.Build);
					dr[Messages.GetString(1231)] = func(col.SecondVersion.Major, col.SecondVersion.Minor, col.SecondVersion.Build);
					dr[Messages.GetString(1248)] = func(col.ThirdVersion.Major, col.ThirdVersion.Minor, col.ThirdVersion.Build);
					dr[Messages.GetString(1277)] = func(col.FourthVersion.Major, col.FourthVersion.Minor, col.FourthVersion.Build);
					dr[Messages.GetString(1286)] = func(col.FifthVersion.Major, col.FifthVersion.Minor, col.FifthVersion.Build);
					dr[Messages.GetString(1295)] = func(col.SixthVersion.Major, col.SixthVersion.Minor, col.SixthVersion.Build);
					dr[Messages.GetString(1308)] = (Phase)col.Scope;
					dr[Messages.GetString(1319)] = (Priority)col.Visibility;

					// Id is added as seconds to a constant base time; an Id of 90 shows one minute
					// thirty seconds after the base, formatted with a pattern from Messages.
					DateTime baseTime = new DateTime(Constants.GetInt32(140), Constants.GetInt32(144), Constants.GetInt32(148), Constants.GetInt32(152), Constants.GetInt32(156), Constants.GetInt32(160));
					DateTime created = baseTime.AddSeconds(col.Extended.Id);
					dr[Messages.GetString(1328)] = created.ToString(Messages.GetString(1764));
					dr[Messages.GetString(1335)] = col.Extended.Revision;

					Descriptor range = col.Extended.Range;
					// Each range int is divided by its own double constant before formatting, so a
					// value of 1234 with a divisor of 100 becomes 12.34.
					dr[Messages.GetString(1348)] = (range.FirstValue / Constants.GetDouble(164)).ToString(Messages.GetString(1767));
					dr[Messages.GetString(1373)] = (range.SecondValue / Constants.GetDouble(172)).ToString(Messages.GetString(1767));
					dr[Messages.GetString(1394)] = (range.ThirdValue / Constants.GetDouble(180)).ToString(Messages.GetString(1767));
					dr[Messages.GetString(1421)] = (range.FourthValue / Constants.GetDouble(188)).ToString(Messages.GetString(1767));
					dr[Messages.GetString(1442)] = range.FirstValue;
					dr[Messages.GetString(1459)] = (range.FifthValue / Constants.GetDouble(196)).ToString(Messages.GetString(1767));
					dr[Messages.GetString(1478)] = (range.SixthValue / Constants.GetDouble(204)).ToString(Messages.GetString(1767));
					dr[Messages.GetString(1497)] = (range.SeventhValue / Constants.GetDouble(212)).ToString(Messages.GetString(1767));
					dr[Messages.GetString(1516)] = (range.EighthValue / Constants.GetDouble(220)).ToString(Messages.GetString(1767));
					dr[Messages.GetString(1539)] = (range.NinthValue / Constants.GetDouble(228)).ToString(Messages.GetString(1767));
					dr[Messages.GetString(1566)] = (range.TenthValue / Constants.GetDouble(236)).ToString(Messages.GetString(1767));
					dr[Messages.GetString(1581)] = (range.EleventhValue / Constants.GetDouble(244)).ToString(Messages.GetString(1767));
					dr[Messages.GetString(1610)] = (range.TwelfthValue / Constants.GetDouble(252)).ToString(Messages.GetString(1767));

					// Owner, Group and Locale are stored as raw uint values without conversion.
					dr[Messages.GetString(1639)] = col.Extended.Owner;
					dr[Messages.GetString(1658)] = col.Extended.Group;
					dr[Messages.GetString(1677)] = col.Extended.Locale;
					// Start, end and created version triples are resolved to text just like the
					// six triples above.
					dr[Messages.GetString(1696)] = func(col.Extended.StartVersion.Major, col.Extended.StartVersion.Minor, col.Extended.StartVersion.Build);
					dr[Messages.GetString(1717)] = func(col.Extended.EndVersion.Major, col.Extended.EndVersion.Minor, col.Extended.EndVersion.Build);
					dr[Messages.GetString(1738)] = func(col.Extended.CreatedVersion.Major, col.Extended.CreatedVersion.Minor, col.Extended.CreatedVersion.Build);
					dt.Rows.Add(dr);
				}
				// Caching here is what makes later calls skip Load and the column setup.
				this.couList = dt;
			}
			return this.couList;
		}

		/// <summary>
		/// フィールド情報を文字列で取得する
		/// </summary>
		/// <returns></returns>
		public string ToCsv()
		{
			// Uses the default resolver only when no table has been built yet.
			return DataTableFormatter.ToFormattedString(BuildTable(null));
		}

		/// <summary>
		/// フィールド情報を文字列で取得する
		/// </summary>
		/// <param name="func"></param>
		/// <returns></returns>
		public string ToCsv(TokenResolver func)
		{
			// The resolver takes effect only if this is the first call that builds the table.
			return DataTableFormatter.ToFormattedString(BuildTable(func));
		}

		/// <summary>
		/// Joins the three numbers with underscores, so (3, 12, 7) gives 3_12_7.
		/// </summary>
		private static string DefaultName(int module, int table, int row)
		{
			return string.Format("{0}_{1}_{2}", module, table, row);
		}
	}
}
