/*
 * Holds six trigger and recording settings and converts them to and from a two-column key/value
 * DataTable. The constructor walks the table rows, picks a field by its key text and turns the
 * value text into a number or enum through the private Parse helpers. ToDataTable writes one row
 * per field in a fixed order, using the matching ToText helpers. The texts come from
 * StringResources and the parsed enum values from AppConfig. The operator lookup table is built
 * once and kept in the shared LookupTables.ChannelIndex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Acquisition
{
	public class AcquisitionSettings
	{
		private const string DefineKey = "Define";

		private const string ValueKey = "Value";

		private const string SampleRateKey = "SampleRate";

		private const string OperatorKey = "Operator";

		private const string TriggerPositionKey = "TriggerPosition";

		private const string ModeKey = "Mode";

		private const string OverWriteKey = "OverWrite";

		private const string DiskKey = "Disk";

		/// <summary>
		/// Written out as its decimal text and read back with Convert.ToUInt16, so only 0..65535
		/// survives the round trip.
		/// </summary>
		public ushort DefineCode;

		public TriggerCondition OperatorType;

		/// <summary>
		/// Read with Convert.ToByte, so a row value outside 0..255, such as "300", makes the whole
		/// constructor fail.
		/// </summary>
		public byte TriggerPositionIndex;

		public TriggerMode ModeKind;

		public EnableFlag OverWriteMode;

		public MemoryKind DiskLocation;

		/// <summary>
		/// Throws ArgumentException when OperatorType is not one of the ten members that
		/// OperatorToText maps.
		/// </summary>
		public string OperatorName
		{
			get
			{
				return OperatorToText(OperatorType);
			}
		}

		/// <summary>
		/// Rows are matched on the exact text of the key column. Rows with unknown keys are
		/// skipped, a key seen twice keeps its last value, and fields with no row keep their
		/// defaults.
		/// </summary>
		public AcquisitionSettings(DataTable table)
		{
			try
			{
				IEnumerator enumerator = table.Rows.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						DataRow dataRow = (DataRow)enumerator.Current;
						string text = dataRow[StringResources.GetText(842)].ToString();
						if (text != StringResources.GetText(866))
						{
							if (text != StringResources.GetText(887))
							{
								if (text != StringResources.GetText(904))
								{
									if (text != StringResources.GetText(935))
									{
										if (text != StringResources.GetText(944))
										{
											if (text != StringResources.GetText(963))
											{
												continue;
											}
											DiskLocation = ParseDisk(dataRow[StringResources.GetText(855)].ToString());
											continue;
										}
										OverWriteMode = ParseOverWrite(dataRow[StringResources.GetText(855)].ToString());
										continue;
									}
									ModeKind = ParseMode(dataRow[StringResources.GetText(855)].ToString());
									continue;
								}
								TriggerPositionIndex = Convert.ToByte(dataRow[StringResources.GetText(855)]);
								continue;
							}
							OperatorType = ParseOperator(dataRow[StringResources.GetText(855)].ToString());
							continue;
						}
						DefineCode = Convert.ToUInt16(dataRow[StringResources.GetText(855)]);
					}
				}
				finally
				{
					IDisposable disposable = enumerator as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, including a missing column or an exception from a parse helper, is
				// rethrown as ArgumentException that carries only the original message appended to
				// a fixed prefix.
				throw new ArgumentException(StringResources.GetText(1317) + ex.Message);
			}
		}

		/// <summary>
		/// Leaves every field at its default of zero, for callers that set the fields directly.
		/// </summary>
		public AcquisitionSettings()
		{
		}

		public DataTable ToDataTable()
		{
			try
			{
				// The columns are created without a type, so they hold strings. A DefineCode of
				// 500 becomes the text "500", which the constructor parses back.
				DataTable dataTable = new DataTable();
				dataTable.Columns.Add(new DataColumn(StringResources.GetText(842)));
				dataTable.Columns.Add(new DataColumn(StringResources.GetText(855)));
				// Rows are written in a fixed order, using the same key texts that the constructor
				// matches on.
				DataRow dataRow = dataTable.NewRow();
				dataRow[StringResources.GetText(842)] = StringResources.GetText(866);
				dataRow[StringResources.GetText(855)] = DefineCode;
				dataTable.Rows.Add(dataRow);
				dataRow = dataTable.NewRow();
				dataRow[StringResources.GetText(842)] = StringResources.GetText(887);
				dataRow[StringResources.GetText(855)] = OperatorToText(OperatorType);
				dataTable.Rows.Add(dataRow);
				dataRow = dataTable.NewRow();
				dataRow[StringResources.GetText(842)] = StringResources.GetText(904);
				dataRow[StringResources.GetText(855)] = TriggerPositionIndex;
				dataTable.Rows.Add(dataRow);
				dataRow = dataTable.NewRow();
				dataRow[StringResources.GetText(842)] = StringResources.GetText(935);
				dataRow[StringResources.GetText(855)] = ModeToText(ModeKind);
				dataTable.Rows.Add(dataRow);
				dataRow = dataTable.NewRow();
				dataRow[StringResources.GetText(842)] = StringResources.GetText(944);
				dataRow[StringResources.GetText(855)] = OverWriteToText(OverWriteMode);
				dataTable.Rows.Add(dataRow);
				dataRow = dataTable.NewRow();
				dataRow[StringResources.GetText(842)] = StringResources.GetText(963);
				dataRow[StringResources.GetText(855)] = DiskToText(DiskLocation);
				dataTable.Rows.Add(dataRow);
				return dataTable;
			}
			catch (Exception ex)
			{
				// If an enum field holds a value with no text, its ToText helper throws, and that
				// exception is rewrapped here with a different prefix.
				throw new ArgumentException(StringResources.GetText(972) + ex.Message);
			}
		}

		/// <summary>
		/// Accepts exactly one of two texts, compared ordinally and case-sensitively, and returns
		/// the enum value configured for it. Any other value, null included, throws with the value
		/// appended to the message.
		/// </summary>
		private MemoryKind ParseDisk(string value)
		{
			if (value != StringResources.GetText(1035))
			{
				if (value != StringResources.GetText(1046))
				{
					throw new ArgumentException(StringResources.GetText(1053) + value);
				}
				return (MemoryKind)AppConfig.GetInt(796);
			}
			return (MemoryKind)AppConfig.GetInt(792);
		}

		/// <summary>
		/// Only Flash and RAM have a text here; any other MemoryKind value throws.
		/// </summary>
		private string DiskToText(MemoryKind value)
		{
			switch (value)
			{
			case MemoryKind.Flash:
				return StringResources.GetText(1035);
			case MemoryKind.RAM:
				return StringResources.GetText(1046);
			default:
				throw new ArgumentException(StringResources.GetText(1053) + value);
			}
		}

		/// <summary>
		/// Uses the same two-text scheme as ParseDisk, applied to the overwrite flag.
		/// </summary>
		private EnableFlag ParseOverWrite(string value)
		{
			if (value != StringResources.GetText(1092))
			{
				if (value != StringResources.GetText(1099))
				{
					throw new ArgumentException(StringResources.GetText(1104) + value);
				}
				return (EnableFlag)AppConfig.GetInt(804);
			}
			return (EnableFlag)AppConfig.GetInt(800);
		}

		/// <summary>
		/// Only Disabled and Enabled produce a text; any other EnableFlag value throws.
		/// </summary>
		private string OverWriteToText(EnableFlag value)
		{
			switch (value)
			{
			case EnableFlag.Disabled:
				return StringResources.GetText(1092);
			case EnableFlag.Enabled:
				return StringResources.GetText(1099);
			default:
				throw new ArgumentException(StringResources.GetText(1104) + value);
			}
		}

		/// <summary>
		/// Uses the same two-text scheme, applied to the Single and Auto trigger modes.
		/// </summary>
		private TriggerMode ParseMode(string value)
		{
			if (value != StringResources.GetText(1153))
			{
				if (value != StringResources.GetText(1166))
				{
					throw new ArgumentException(StringResources.GetText(1175) + value);
				}
				return (TriggerMode)AppConfig.GetInt(812);
			}
			return (TriggerMode)AppConfig.GetInt(808);
		}

		private string ModeToText(TriggerMode value)
		{
			switch (value)
			{
			case TriggerMode.Single:
				return StringResources.GetText(1153);
			case TriggerMode.Auto:
				return StringResources.GetText(1166);
			default:
				throw new ArgumentException(StringResources.GetText(1175) + value);
			}
		}

		/// <summary>
		/// A null value skips straight to the throw. Otherwise the text is looked up in the shared
		/// table to get an index, and the index selects the configured TriggerCondition. A text
		/// missing from the table, or one whose configured index falls outside 0..9, also reaches
		/// the throw.
		/// </summary>
		private TriggerCondition ParseOperator(string value)
		{
			if (value != null)
			{
				// The table is filled only while the shared slot is null. After that, every later
				// call from any instance reuses the same texts and indexes.
				if (LookupTables.ChannelIndex == null)
				{
					Dictionary<string, int> operatorTable = new Dictionary<string, int>(AppConfig.GetInt(816));
					operatorTable.Add(StringResources.GetText(1220), AppConfig.GetInt(820));
					operatorTable.Add(StringResources.GetText(1225), AppConfig.GetInt(824));
					operatorTable.Add(StringResources.GetText(1228), AppConfig.GetInt(828));
					operatorTable.Add(StringResources.GetText(1233), AppConfig.GetInt(832));
					operatorTable.Add(StringResources.GetText(1236), AppConfig.GetInt(836));
					operatorTable.Add(StringResources.GetText(1241), AppConfig.GetInt(840));
					operatorTable.Add(StringResources.GetText(1246), AppConfig.GetInt(844));
					operatorTable.Add(StringResources.GetText(1251), AppConfig.GetInt(848));
					operatorTable.Add(StringResources.GetText(1256), AppConfig.GetInt(852));
					operatorTable.Add(StringResources.GetText(1263), AppConfig.GetInt(856));
					LookupTables.ChannelIndex = operatorTable;
				}
				int index;
				if (LookupTables.ChannelIndex.TryGetValue(value, out index))
				{
					switch (index)
					{
					case 0:
						return (TriggerCondition)AppConfig.GetInt(860);
					case 1:
						return (TriggerCondition)AppConfig.GetInt(864);
					case 2:
						return (TriggerCondition)AppConfig.GetInt(868);
					case 3:
						return (TriggerCondition)AppConfig.GetInt(872);
					case 4:
						return (TriggerCondition)AppConfig.GetInt(876);
					case 5:
						return (TriggerCondition)AppConfig.GetInt(880);
					case 6:
						return (TriggerCondition)AppConfig.GetInt(884);
					case 7:
						return (TriggerCondition)AppConfig.GetInt(888);
					case 8:
						return (TriggerCondition)AppConfig.GetInt(892);
					case 9:
						return (TriggerCondition)AppConfig.GetInt(896);
					}
				}
			}
			throw new ArgumentException(StringResources.GetText(1270) + value);
		}

		/// <summary>
		/// Returns the same ten texts that ParseOperator uses as dictionary keys, so an operator
		/// written by ToDataTable is found again when the table is read back.
		/// </summary>
		private string OperatorToText(TriggerCondition value)
		{
			switch (value)
			{
			case TriggerCondition.GreaterOrEqual:
				return StringResources.GetText(1220);
			case TriggerCondition.GreaterThan:
				return StringResources.GetText(1225);
			case TriggerCondition.LessOrEqual:
				return StringResources.GetText(1228);
			case TriggerCondition.LessThan:
				return StringResources.GetText(1233);
			case TriggerCondition.Equal:
				return StringResources.GetText(1236);
			case TriggerCondition.Different:
				return StringResources.GetText(1241);
			case TriggerCondition.Rising:
				return StringResources.GetText(1246);
			case TriggerCondition.Falling:
				return StringResources.GetText(1251);
			case TriggerCondition.LessThanOneAndGreaterThanTwo:
				return StringResources.GetText(1256);
			case TriggerCondition.GreaterThanOneOrLessThanTwo:
				return StringResources.GetText(1263);
			default:
				throw new ArgumentException(StringResources.GetText(1270) + value);
			}
		}
	}
}
