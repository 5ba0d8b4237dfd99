/*
 * Background load handlers, shaped as DoWork handlers, each query dataSource.GetItems with a fresh
 * Guid, turn the rows into a collection and store it in groupedEntries, filteredEntries or
 * pendingMessages. A field is replaced only when the query returns a table and no exception
 * occurs; otherwise the error is logged and the previous collection stays. AdvanceProgress is a
 * state callback that accumulates lastStatus toward pollIntervalMs and then sets commFailed. The
 * rest are helpers: a cached BlobReader, a byte comparison, "Flags" bit tests on a DataRow, and
 * ResolveItems overloads that all end in LoadGroupHierarchy.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using GalbeVan;

namespace App
{
	public partial class DriveItemLoader
	{
		private void LoadGroupedEntries(object sender, DoWorkEventArgs e)
		{
			try
			{
				DataTable dataTable = this.dataSource.GetItems(ResourceReader.ReadInt32(2953), ResourceReader.ReadInt32(2957), ResourceReader.ReadInt32(2961) != 0, Guid.NewGuid());
				
				if (dataTable != null)
				{
					List<DataPoint> list = new List<DataPoint>();
					
					// The loop's start and step come from ResourceReader. A non-numeric Code or
					// ListID makes int.Parse throw, which abandons the whole load.
					for (int i = ResourceReader.ReadInt32(2965); i < dataTable.Rows.Count; i += ResourceReader.ReadInt32(2985))
					{
						int num = int.Parse(dataTable.Rows[i]["Code"].ToString());
						
						int num2 = int.Parse(dataTable.Rows[i]["ListID"].ToString());
						
						// Rows with Code 0 contribute nothing.
						if (num != 0)
						{
							if (num2 != 0)
							{
								list.AddRange(this.LoadEntriesFromTable(num, num2));
							}
							else
							{
								// A ListID of 0 means the four list ids stored in resources are
								// all loaded for this Code, one after another.
								List<DataPoint> collection = this.LoadEntriesFromTable(num, ResourceReader.ReadInt32(2969));
								list.AddRange(collection);
								List<DataPoint> collection2 = this.LoadEntriesFromTable(num, ResourceReader.ReadInt32(2973));
								list.AddRange(collection2);
								List<DataPoint> collection3 = this.LoadEntriesFromTable(num, ResourceReader.ReadInt32(2977));
								list.AddRange(collection3);
								List<DataPoint> collection4 = this.LoadEntriesFromTable(num, ResourceReader.ReadInt32(2981));
								list.AddRange(collection4);
							}
						}
					}
					SortedList<String, DataPoint> sortedList = new SortedList<String, DataPoint>();
					
					// Deduplicates by Label2, keeping the first entry seen. Without the
					// ContainsKey check, SortedList.Add would throw on a repeated label and the
					// whole load would be lost.
					foreach (DataPoint current in list)
					{
						if (!sortedList.ContainsKey(current.Label2))
						{
							sortedList.Add(current.Label2, current);
						}
					}
					this.groupedEntries = sortedList;
				}
			}
			catch (Exception ex)
			{
				Logger.WriteLog(new LogEntry(TextFormatter.WithTimestamp("Exception in LoadListIODGStatusItems at ") + TextFormatter.FormatMessage(ex.Message), (LogEntry.LogLevel)ResourceReader.ReadInt32(2989)));
			}
		}

		private void LoadFilteredEntries(object sender, DoWorkEventArgs e)
		{
			try
			{
				DataTable dataTable = this.dataSource.GetItems(ResourceReader.ReadInt32(2993), ResourceReader.ReadInt32(2997), ResourceReader.ReadInt32(3001) != 0, Guid.NewGuid());
												
				if (dataTable != null)
				{
					SortedList<String, DataPoint> sortedList = new SortedList<String, DataPoint>();
					
					for (int i = ResourceReader.ReadInt32(3005); i < dataTable.Rows.Count; i += ResourceReader.ReadInt32(3021))
					{
						// Each row becomes a VariableGroup. Module and Table come from resources,
						// and Row is the loop index plus a resource offset.
						DataPoint dataPoint = new VariableGroup();
						
						dataPoint.Label2 = dataTable.Rows[i]["PlainSymbol"].ToString();
												
						dataPoint.Type = Convert.ToInt16(dataTable.Rows[i]["Type"].ToString());
						
						dataPoint.Address = Convert.ToUInt32(dataTable.Rows[i]["Address"].ToString());
						
						dataPoint.Module = ResourceReader.ReadInt32(3009);
						
						dataPoint.Table = ResourceReader.ReadInt32(3013);
						
						dataPoint.Row = i + ResourceReader.ReadInt32(3017);
												
						// A row is kept only if all four checks pass: its label is new, it does
						// not start with "_" or ".", and typeConverter supports its Type. Any
						// value Convert cannot fit into Int16 or UInt32 throws, which ends the
						// load.
						if (!sortedList.ContainsKey(dataPoint.Label2))
						{
							if (!dataPoint.Label2.StartsWith("_"))
							{
								if (!dataPoint.Label2.StartsWith("."))
								{
									if (this.typeConverter.IsSupportedType((int)dataPoint.Type))
									{
										sortedList.Add(dataPoint.Label2, dataPoint);
									}
								}
							}
						}
					}
					this.filteredEntries = sortedList;
				}
			}
			catch (Exception ex)
			{
				Logger.WriteLog(new LogEntry(TextFormatter.WithTimestamp("Exception in LoadIODGStatusItems at ") + TextFormatter.FormatMessage(ex.Message), (LogEntry.LogLevel)ResourceReader.ReadInt32(3025)));
			}
		}

		private void LoadRecords(object sender, DoWorkEventArgs e)
		{
			try
			{
				DataTable dataTable = this.dataSource.GetItems(ResourceReader.ReadInt32(3029), ResourceReader.ReadInt32(3033), ResourceReader.ReadInt32(3037) != 0, Guid.NewGuid());
				
				if (dataTable != null)
				{
					List<TableItem> list = new List<TableItem>();
					
					// For each record, the referenced table (Tbl, fld) is fetched separately, and
					// the record's Name is read from row rcid minus a resource offset.
					foreach (DataRow dataRow in dataTable.Rows)
					{
						TableItem tableItem = new TableItem();
						
						tableItem.Code = Convert.ToUInt16(dataRow["Code"].ToString());
						
						tableItem.ID = int.Parse(dataRow["ID"].ToString());
						
						tableItem.Type = Convert.ToInt16(dataRow["Type"].ToString());
						
						int Tbl = int.Parse(dataRow["Tbl"].ToString());
						
						int fld = int.Parse(dataRow["Fld"].ToString());
						
						int rcid = int.Parse(dataRow["RcId"].ToString());
						
						DataTable dataTable2 = this.dataSource.GetItems(Tbl, fld, ResourceReader.ReadInt32(3041) != 0, Guid.NewGuid());
						
						// If the lookup returns no table, the record is dropped. An rcid outside
						// the table's rows throws and aborts all records.
						if (dataTable2 != null)
						{
							tableItem.Name = dataTable2.Rows[rcid - ResourceReader.ReadInt32(3045)]["Name"].ToString();
							
							list.Add(tableItem);
						}
					}
					this.pendingMessages = list;
				}
			}
			catch (Exception ex)
			{
				Logger.WriteLog(new LogEntry(TextFormatter.WithTimestamp("Exception in LoadDeviceErrorsItems at ") + TextFormatter.FormatMessage(ex.Message), (LogEntry.LogLevel)ResourceReader.ReadInt32(3049)));
			}
		}

		private void AdvanceProgress(object state)
		{
			// lastStatus is never reset here, so once it reaches pollIntervalMs every later call
			// sets commFailed again.
			this.lastStatus += ResourceReader.ReadInt32(3053);
			
			if (this.lastStatus >= this.pollIntervalMs)
			{
				this.commFailed = (ResourceReader.ReadInt32(3057) != 0);
			}
		}

		public BlobReader Blobs
		{
			get
			{
				BlobReader result;
				BlobReader reader;
				
				// The first access creates the BlobReader from protocol and caches it, so later
				// accesses return the same instance.
				result = (reader = this.blobReader);
				if (reader == null)
				{
					result = (this.blobReader = new BlobReader(this.protocol));
				}
				return result;
			}
		}

		public byte[] ReadBlob(string key)
		{
			// Uses a new BlobReader for each call rather than the cached Blobs instance, and
			// returns null whenever ReadBlob reports failure.
			BlobReader reader = new BlobReader(this.protocol);
			byte[] nval = null;
			byte[] result;
			if (reader.ReadBlob(key, out nval))
			{
				result = nval;
				return result;
			}
			result = null;
			return result;
		}

		/// <summary>
		/// Both arrays must be non-null. Arrays of different lengths are decided without reading
		/// any elements.
		/// </summary>
		private bool BytesEqual(byte[] first, byte[] second)
		{
			bool result;
			if (first.Length != second.Length)
			{
				result = (ResourceReader.ReadInt32(3061) != 0);
			}
			else
			{
				for (int i = ResourceReader.ReadInt32(3065); i < first.Length; i += ResourceReader.ReadInt32(3073))
				{
					// The first mismatching byte returns immediately. The result after the loop
					// applies only when every byte matched.
					if (first[i] != second[i])
					{
						result = (ResourceReader.ReadInt32(3069) != 0);
						return result;
					}
				}
				result = (ResourceReader.ReadInt32(3077) != 0);
			}
			return result;
		}

		private bool HasFlagInColumns(DataRow row)
		{
			foreach (DataColumn dataColumn in row.Table.Columns)
			{
				// The column name is matched with a case-sensitive Equals. A non-numeric Flags
				// value fails TryParse and falls through to the default result.
				if (dataColumn.ColumnName.Equals("Flags"))
				{
					int num = ResourceReader.ReadInt32(3081);
					if (int.TryParse(row[dataColumn].ToString(), out num) && (num & ResourceReader.ReadInt32(3085)) != 0)
					{
						return ResourceReader.ReadInt32(3089) != 0;
					}
				}
			}
			return ResourceReader.ReadInt32(3093) != 0;
		}

		private bool HasFlagInColumn(DataRow row)
		{
			// Same test as HasFlagInColumns, but it looks up "Flags" directly, and any exception
			// is swallowed so the default result is returned.
			try
			{
				if (row.Table.Columns.Contains("Flags"))
				{
					int num = ResourceReader.ReadInt32(3097);
					if (int.TryParse(row["Flags"].ToString(), out num) && (num & ResourceReader.ReadInt32(3101)) != 0)
					{
						return ResourceReader.ReadInt32(3105) != 0;
					}
				}
			}
			catch (Exception)
			{
			}
			return ResourceReader.ReadInt32(3109) != 0;
		}

		public bool ResolveItems(ref ItemGroup itemGroup, int table, int field, ref bool found, bool recursive)
		{
			// Forwards to the public overload that takes includeHidden, with includeHidden read
			// from resources. That overload then supplies a new Guid.
			return this.ResolveItems(ref itemGroup, table, field, ref found, recursive, ResourceReader.ReadInt32(3113) != 0);
		}

		private bool ResolveItems(ref ItemGroup itemGroup, int table, int field, ref bool found, bool recursive, Guid requestId)
		{
			// For callers that already have a requestId; includeHidden comes from resources.
			return this.LoadGroupHierarchy(ref itemGroup, table, field, ref found, recursive, ResourceReader.ReadInt32(3117) != 0, requestId);
		}

		public bool ResolveItems(ref ItemGroup itemGroup, int table, int field, ref bool found, bool recursive, bool includeHidden)
		{
			return this.LoadGroupHierarchy(ref itemGroup, table, field, ref found, recursive, includeHidden, Guid.NewGuid());
		}
	}
}
