/*
 * Reads drive item values for ItemAttribute objects and attaches each source row's columns to
 * them. Each method first locates a record through dataSource.FindItem or takes a DataRow
 * directly, then links every column to the attribute as a DriveElement. Values are then read in
 * one of three ways: a formatted read by item location, a protocol read (one item or a batch), or
 * decoding of the row's own data column. The row's type code picks between byte-array and string
 * handling. Failures fall back to the row text, are logged, or throw, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CommUtils;
using GalbeVan;

namespace App
{
	public partial class DriveItemLoader
	{
		private bool TryReadItemValue(ref ItemAttribute theAttribute, int moduleId, int recordTableId, int recordRowId, DataRow theRow)
		{
			// Every column of the row becomes a related DriveElement before any value is read, so
			// the attribute keeps its metadata even when every value read below fails.
			foreach (DataColumn column in theRow.Table.Columns)
			{
				DriveElement theElement = new DriveElement(drive, moduleId, recordTableId, recordRowId, column.ColumnName.ToString(), theRow[column].ToString());
				theAttribute.IsRelatedTo(theElement);
			}
			byte[] value = null;
			// Double-word type codes go through TryReadFormattedData and keep the raw bytes. If
			// that read fails, control still falls through to the protocol read below.
			if (typeConverter.IsDoubleWordType(Convert.ToInt32(theRow[StringResources.ReadString(4634)])) && TryReadFormattedData(moduleId, recordTableId, recordRowId, Convert.ToInt32(theRow[StringResources.ReadString(4634)]), ref value))
			{
				theAttribute.Value = value;
				return ResourceReader.ReadInt32(4477) != 0;
			}
			// The read size comes from the basic size of the row's type code. The protocol is cast
			// to DataSource for this call, so it throws InvalidCastException if the protocol is
			// some other kind.
			if (((DataSource)protocol).ReadInterpretedValue(channelId, moduleId, recordTableId, recordRowId, typeConverter.GetSizeOfBasicType(Convert.ToInt32(theRow[StringResources.ReadString(4634)])), ref value))
			{
				string stringFromValue = string.Empty;
				if (typeConverter.GetStringFromValue(value, Convert.ToInt32(theRow[StringResources.ReadString(4634)]), ref stringFromValue))
				{
					theAttribute.Value = stringFromValue;
					return ResourceReader.ReadInt32(4481) != 0;
				}
			}
			// Last resort: the attribute takes the text of another column of the same row, and the
			// fallback is logged with the module, table and row.
			theAttribute.Value = theRow[StringResources.ReadString(5278)].ToString();
			object[] values = new object[ResourceReader.ReadInt32(4485)];
			values[ResourceReader.ReadInt32(4489)] = StringResources.ReadString(6177);
			values[ResourceReader.ReadInt32(4493)] = moduleId.ToString();
			values[ResourceReader.ReadInt32(4497)] = StringResources.ReadString(5881);
			values[ResourceReader.ReadInt32(4501)] = recordTableId.ToString();
			values[ResourceReader.ReadInt32(4505)] = StringResources.ReadString(5888);
			values[ResourceReader.ReadInt32(4509)] = recordRowId.ToString();
			values[ResourceReader.ReadInt32(4513)] = StringResources.ReadString(6192);
			values[ResourceReader.ReadInt32(4517)] = theAttribute.Value;
			values[ResourceReader.ReadInt32(4521)] = StringResources.ReadString(1);
			LogDebug(string.Concat(values));
			return ResourceReader.ReadInt32(4525) != 0;
		}

		private bool TryLoadFieldValue(ref string theValue, int moduleId, int recordTableId, int recordRowId, bool readValueFromDevice, bool refreshValueFromDevice, Guid updateRateID)
		{
			int num = ResourceReader.ReadInt32(4529);
			// Only two record tables are handled here. For any other table the method returns at
			// once, without calling FindItem.
			if (recordTableId != ResourceReader.ReadInt32(4533) && recordTableId != ResourceReader.ReadInt32(4537))
			{
				return ResourceReader.ReadInt32(4541) != 0;
			}
			DataRow record = dataSource.FindItem(moduleId, recordTableId, recordRowId, readValueFromDevice, refreshValueFromDevice, updateRateID);
			// num2 is read from the row, but only num, the type code, is passed to the formatted
			// string read.
			num = Convert.ToInt32(record[StringResources.ReadString(4634)]);
			int num2 = Convert.ToInt32(record[StringResources.ReadString(4643)]);
			if (TryReadFormattedString(moduleId, recordTableId, recordRowId, num, ref theValue))
			{
				return ResourceReader.ReadInt32(4545) != 0;
			}
			return ResourceReader.ReadInt32(4549) != 0;
		}

		private bool FillItemFromRow(ref ItemAttribute theAttribute, int moduleId, int recordTableId, int recordRowId, bool readValueFromDevice, bool refreshValueFromDevice, Guid updateRateID)
		{
			string loggedValue = string.Empty;
			// The location is set before FindItem, so the attribute is placed even if the lookup
			// or conversion below throws.
			theAttribute.SetLocation(moduleId, recordTableId, recordRowId);
			int num = ResourceReader.ReadInt32(4553);
			int num2 = ResourceReader.ReadInt32(4557);
			DataRow record = dataSource.FindItem(moduleId, recordTableId, recordRowId, readValueFromDevice, refreshValueFromDevice, updateRateID);
			foreach (DataColumn column in record.Table.Columns)
			{
				DriveElement theElement = new DriveElement(drive, moduleId, recordTableId, recordRowId, column.ColumnName.ToString(), record[column].ToString());
				theAttribute.IsRelatedTo(theElement);
			}
			num = Convert.ToInt32(record[StringResources.ReadString(4634)]);
			num2 = Convert.ToInt32(record[StringResources.ReadString(4643)]);
			// Which branch runs depends on the drive's communication medium. One medium reads the
			// value by item location. Every other medium decodes the row's own data column.
			if ((int)drive.CommunicationSettings.CommunicationMedium == ResourceReader.ReadInt32(4561))
			{
				// In enhanced mode the method returns right after linking the columns, and no
				// value is assigned to the attribute.
				if (isEnhancedMode)
				{
					return ResourceReader.ReadInt32(4565) != 0;
				}
				if (!typeConverter.IsDoubleWordType(num))
				{
					string theValue = "";
					if (TryReadFormattedString(moduleId, recordTableId, recordRowId, num, ref theValue))
					{
						theAttribute.Value = theValue;
					}
					else
					{
						object[] values = new object[ResourceReader.ReadInt32(4569)];
						values[ResourceReader.ReadInt32(4573)] = StringResources.ReadString(6209);
						values[ResourceReader.ReadInt32(4577)] = moduleId;
						values[ResourceReader.ReadInt32(4581)] = StringResources.ReadString(164);
						values[ResourceReader.ReadInt32(4585)] = recordTableId;
						values[ResourceReader.ReadInt32(4589)] = StringResources.ReadString(169);
						values[ResourceReader.ReadInt32(4593)] = recordRowId;
						values[ResourceReader.ReadInt32(4597)] = StringResources.ReadString(6292);
						values[ResourceReader.ReadInt32(4601)] = num;
						values[ResourceReader.ReadInt32(4605)] = StringResources.ReadString(1);
						// A failed string read throws instead of falling back, and the message
						// carries module, table, row and type code.
						throw new Exception(string.Concat(values));
					}
				}
				else
				{
					byte[] theData = null;
					if (TryReadFormattedData(moduleId, recordTableId, recordRowId, num, ref theData))
					{
						theAttribute.Value = theData;
					}
					else
					{
						object[] values = new object[ResourceReader.ReadInt32(4609)];
						values[ResourceReader.ReadInt32(4613)] = StringResources.ReadString(6313);
						values[ResourceReader.ReadInt32(4617)] = moduleId;
						values[ResourceReader.ReadInt32(4621)] = StringResources.ReadString(164);
						values[ResourceReader.ReadInt32(4625)] = recordTableId;
						values[ResourceReader.ReadInt32(4629)] = StringResources.ReadString(169);
						values[ResourceReader.ReadInt32(4633)] = recordRowId;
						values[ResourceReader.ReadInt32(4637)] = StringResources.ReadString(6292);
						values[ResourceReader.ReadInt32(4641)] = num;
						values[ResourceReader.ReadInt32(4645)] = StringResources.ReadString(1);
						throw new Exception(string.Concat(values));
					}
				}
			}
			else
			{
				// The casts keep only the low bits: a type code of 0x1A5 becomes the byte 0xA5,
				// and data above 65535 is cut to 16 bits before decoding.
				theAttribute.Value = DecodeValueOrThrow((byte)num, (ushort)num2);
			}
			// The debug line is built from loggedValue, not from the value just assigned to the
			// attribute.
			string[] message = new string[ResourceReader.ReadInt32(4649)];
			message[ResourceReader.ReadInt32(4653)] = StringResources.ReadString(6422);
			message[ResourceReader.ReadInt32(4657)] = moduleId.ToString();
			message[ResourceReader.ReadInt32(4661)] = StringResources.ReadString(5881);
			message[ResourceReader.ReadInt32(4665)] = recordTableId.ToString();
			message[ResourceReader.ReadInt32(4669)] = StringResources.ReadString(5888);
			message[ResourceReader.ReadInt32(4673)] = recordRowId.ToString();
			message[ResourceReader.ReadInt32(4677)] = StringResources.ReadString(6192);
			message[ResourceReader.ReadInt32(4681)] = loggedValue;
			message[ResourceReader.ReadInt32(4685)] = StringResources.ReadString(1);
			LogDebug(string.Concat(message));
			return ResourceReader.ReadInt32(4689) != 0;
		}

		private bool ProcessElements(List<Element> elements)
		{
			// variables and attributes are filled in step, so index k in one matches index k in
			// the other. The batch results in types and data are read by those same indices.
			List<DriveVariable> variables = new List<DriveVariable>();
			List<ItemAttribute> attributes = new List<ItemAttribute>();
			List<IECDataTypes> types = new List<IECDataTypes>();
			List<byte[]> data = new List<byte[]>();
			foreach (Element element in elements)
			{
				// Only ItemAttribute elements in the two value tables are batched. Other elements
				// are skipped without notice.
				if (element is ItemAttribute && (element.Table == ResourceReader.ReadInt32(4693) || element.Table == ResourceReader.ReadInt32(4697)))
				{
					variables.Add(new DriveVariable(element.Module, element.Table, element.Row));
					attributes.Add((ItemAttribute)element);
				}
			}
			if (attributes.Count == 0)
			{
				return ResourceReader.ReadInt32(4701) != 0;
			}
			// If the batch read fails, each attribute is read one at a time by its own stored
			// type.
			if (!protocol.ReadVariables(variables, out types, out data))
			{
				for (int k = ResourceReader.ReadInt32(4705); k < variables.Count; k += ResourceReader.ReadInt32(4717))
				{
					if (!typeConverter.IsDoubleWordType(attributes[k].Type))
					{
						string theValue = "";
						if (TryReadFormattedString(attributes[k].Module, attributes[k].Table, attributes[k].Row, attributes[k].Type, ref theValue))
						{
							attributes[k].Value = theValue;
						}
						else if (drive.Mode == 0)
						{
							return ResourceReader.ReadInt32(4709) != 0;
						}
					}
					else
					{
						byte[] theData = null;
						if (TryReadFormattedData(attributes[k].Module, attributes[k].Table, attributes[k].Row, attributes[k].Type, ref theData))
						{
							attributes[k].Value = theData;
						}
						else if (drive.Mode == 0)
						{
							return ResourceReader.ReadInt32(4713) != 0;
						}
					}
				}
			}
			else
			{
				for (int n = ResourceReader.ReadInt32(4721); n < variables.Count; n += ResourceReader.ReadInt32(4725))
				{
					// On success the type codes come from the protocol reply, not from the
					// attributes. Attributes whose string conversion fails are left unchanged,
					// without an error.
					if (!typeConverter.IsDoubleWordType((int)types[n]))
					{
						string stringFromValue = string.Empty;
						if (typeConverter.GetStringFromValue(data[n], (int)types[n], ref stringFromValue))
						{
							attributes[n].Value = stringFromValue;
						}
					}
					else
					{
						// A table is looked up or created for the double-word type before the raw
						// bytes are stored. This lets later code resolve the structure of that
						// type.
						GetOrCreateSdtTable((int)types[n]);
						attributes[n].Value = data[n];
					}
				}
				// instanceCount grows by the whole batch size only after a successful batch read.
				// It does not grow on the fallback path.
				instanceCount += variables.Count;
			}
			return ResourceReader.ReadInt32(4729) != 0;
		}

		private string DecodeValueOrThrow(byte type, ushort data)
		{
			byte[] theData = null;
			string stringFromValue = string.Empty;
			// Both steps must succeed: data is expanded to the basic size of the type, then turned
			// into text. If either step fails, the exception below is thrown.
			if (MicroCom.GetValueFromData(data, (ushort)typeConverter.GetSizeOfBasicType(type), ref theData) && typeConverter.GetStringFromValue(theData, type, ref stringFromValue))
			{
				return stringFromValue;
			}
			throw new Exception(StringResources.ReadString(6433));
		}

		/// <summary>
		/// The same location-and-column linking as FillItemFromRow, but no value is read. The
		/// attribute's Value is left as it was.
		/// </summary>
		private bool FillItemColumns(ref ItemAttribute theAttribute, int moduleId, int recordTableId, int recordRowId, bool readValueFromDevice, bool refreshValueFromDevice, Guid updateRateID)
		{
			theAttribute.SetLocation(moduleId, recordTableId, recordRowId);
			DataRow record = dataSource.FindItem(moduleId, recordTableId, recordRowId, readValueFromDevice, refreshValueFromDevice, updateRateID);
			foreach (DataColumn column in record.Table.Columns)
			{
				DriveElement theElement = new DriveElement(drive, moduleId, recordTableId, recordRowId, column.ColumnName.ToString(), record[column].ToString());
				theAttribute.IsRelatedTo(theElement);
			}
			return ResourceReader.ReadInt32(4733) != 0;
		}
	}
}
