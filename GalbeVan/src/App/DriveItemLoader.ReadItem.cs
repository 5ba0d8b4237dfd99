/*
 * Builds an Item for one station, substation and index from the data row the data source returns,
 * turning each column into an attribute attached to the item. The communication type picks the
 * path. For non-GSDML drives, each column is read on its own, apart from the computing-type, IsNA,
 * possible-values and move-to-station handling. For GSDML, "Module Index" and "Station Index"
 * columns are kept across iterations and applied to the value column that follows them, and
 * minimum and maximum indexes are resolved at the end. Any cancellation or exception returns null
 * instead of a partial item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

using GalbeVan;
using RendaNia;

using VFC.CommInterfaces;

namespace App
{
	public partial class DriveItemLoader
	{
		/// <summary>
		/// Populates the item children.
		/// </summary>
		/// <param name="parentItem">The parent item.</param>
		/// <param name="staId">The sta id.</param>
		/// <param name="subStaId">The sub sta id.</param>
		/// <param name="indexId">The index id.</param>
		/// <returns></returns>
		private Item ReadItem(ItemGroup parentItem, int staId, int subStaId, int indexId, bool populateDescription, bool conversionRequired, Guid moduleInstanceID)
		{

			// Cancellation returns null, the same result the caller gets on failure, so a
			// cancelled load is indistinguishable from an error.
			if (cancelled) return null;
			try
			{
				// These four strings carry state between column iterations in the GSDML path, so
				// one column's result can depend on the columns read before it; the non-GSDML path
				// uses only moveToStation.
				string prevColumn = string.Empty;
				string moveToStation = string.Empty;
				string indexStationFeature = string.Empty;
				string indexStationGridType = string.Empty;
				// A null row makes the later item.Table access throw, which the outer catch logs
				// before returning null.
				DataRow item = this.dataSource.FindItem(staId, subStaId, indexId, populateDescription, conversionRequired, moduleInstanceID);

				Item aItem = new Item(drive, staId, subStaId, indexId);
				if (drive.CommunicationSettings.CommunicationType != eCommunicationType.GSDML)
				{
					foreach (DataColumn itemAttribute in item.Table.Columns)
					{
						if (cancelled) return null;
						// A companion column named after this one plus
						// ComputingTypeIndicatorAppender marks how its value is computed; only
						// HEXA hands the column to SetItemAttribute and skips it, while any other
						// indicator falls through to the generic attribute handling below.
						if (item.Table.Columns.Contains(itemAttribute.ColumnName + "" + GalbeVan.Item.ComputingTypeIndicatorAppender))
						{
							if (Convert.ToInt16(item[itemAttribute.ColumnName + "" + GalbeVan.Item.ComputingTypeIndicatorAppender]) == (int)GalbeVan.Item.ComputingTypeIndicator.HEXA)
							{
								SetItemAttribute(aItem, Convert.ToInt32(GalbeVan.Item.ComputingTypeIndicator.DEC), Convert.ToInt32(item[itemAttribute.ColumnName + "" + GalbeVan.Item.ComputingTypeIndicatorAppender]), Convert.ToInt32(item[itemAttribute]), itemAttribute.ColumnName.ToString(), populateDescription, conversionRequired, moduleInstanceID);
								continue;

							}
						}
						else if (itemAttribute.ColumnName.ToString() == GalbeVan.Item.TABLE_COLUMN_NAME_IsNA)
						{
							// The IsNA column never becomes a plain attribute: a nonzero flag is
							// stored through SetItemAttribute under the NVP substation, and a zero
							// flag adds nothing.
							if (Convert.ToInt16(item[GalbeVan.Item.TABLE_COLUMN_NAME_IsNA]) != 0)
							{
								SetItemAttribute(aItem, Convert.ToInt32(GalbeVan.Item.ComputingTypeIndicator.DEC), Convert.ToInt32((byte)Module.SpecialSubstations.NVP), Convert.ToInt32(item[GalbeVan.Item.TABLE_COLUMN_NAME_IsNA]), itemAttribute.ColumnName.ToString(), populateDescription, conversionRequired, moduleInstanceID);
							}
							continue;
						}
						ItemAttribute itemAttributeNew = new ItemAttribute(drive, staId, subStaId, indexId, itemAttribute.ColumnName.ToString());
						// Both columns are wrapped as a DriveElement labelled PossibleValues under
						// the new attribute; when IsNA is nonzero, the rows of the default
						// substation are synced first.
						if (itemAttribute.ColumnName.ToString() == GalbeVan.Item.TABLE_COLUMN_NAME_PossibleValues || itemAttribute.ColumnName.ToString() == GalbeVan.Item.TABLE_COLUMN_NAME_DefaultSubStationVal)
						{
							if (item.Table.Columns.Contains(GalbeVan.Item.TABLE_COLUMN_NAME_IsNA))
							{
								if (Convert.ToInt16(item[GalbeVan.Item.TABLE_COLUMN_NAME_IsNA]) != 0)
								{
									SyncDriveRows(staId, Convert.ToInt16(item[GalbeVan.Item.TABLE_COLUMN_NAME_DefaultSubStationVal]), populateDescription, conversionRequired, moduleInstanceID);

								}
							}
							DriveElement specialPosibleValues = new DriveElement(drive, staId, subStaId, indexId, GalbeVan.Item.TABLE_COLUMN_NAME_PossibleValues, item[itemAttribute].ToString());
							bool isPossValAdded = itemAttributeNew.IsRelatedTo(specialPosibleValues);
						}

						else if (itemAttribute.ColumnName == GalbeVan.Item.TABLE_COLUMN_NAME_MoveToStation)
						{
							// The defaults are replaced by values read from a PossibleValues
							// attribute already attached to aItem, so that attribute only has
							// effect if its column precedes MoveToStation; a failed TryParse
							// writes 0, which disables the lookup below.
							int subStationN = (int)Module.SpecialSubstations.NODEF;
							int subStationM = (int)Module.SpecialSubstations.MPM;

							foreach (Element element in aItem.Children)
							{
								if (element is ItemAttribute)
								{
									if (((ItemAttribute)element).Name == GalbeVan.ItemAttribute.ATTRIBTUE_NAME_POSSIBLEVALUES)
									{
										foreach (Element child in ((ItemAttribute)element).Children)
										{
											if (child is DriveElement)
											{
												if (((DriveElement)child).Label == GalbeVan.ItemAttribute.ATTRIBTUE_NAME_MPM_VALUE)
												{
													Int32.TryParse(((DriveElement)child).Value.ToString(), out subStationM);
												}
												if (((DriveElement)child).Label == GalbeVan.ItemAttribute.ATTRIBTUE_NAME_NODEF_VALUE)
												{
													Int32.TryParse(((DriveElement)child).Value.ToString(), out subStationN);
												}
											}
										}
									}
								}
							}
							// Null makes the fallback below use the raw column value unless a
							// decode succeeds.
							moveToStation = null;
							if (subStationN != 0 && subStationM != 0)
							{
								if (drive.CommunicationSettings.CommunicationType == eCommunicationType.DRAVEVIO_CCANOPEN)
								{
									try
									{
										// The NCF_MPP substation rows of this station are scanned
										// for the row whose index equals subStationN; the 1-based
										// row position is then used as the index id, e.g. a match
										// at position 2 calls FindItem with index 3.
										DataTable indexSpecificDataTable = this.dataSource.GetItems(staId, (int)Module.SpecialSubstations.NCF_MPP, populateDescription, moduleInstanceID);
										for (int indexSpecificData = 0; indexSpecificData < indexSpecificDataTable.Rows.Count; indexSpecificData += 1)
										{
											DataRow indexspecific = indexSpecificDataTable.Rows[indexSpecificData];
											if (indexspecific[this.dataSource.IndexAttribute].ToString() == subStationN.ToString(CultureInfo.InvariantCulture))
											{
												DataRow indexspecificRow = this.dataSource.FindItem(staId, (int)(Module.SpecialSubstations.NCF_MPP), (indexSpecificData + 1), populateDescription, conversionRequired, moduleInstanceID);
												int indexspecificRowIndex = (int)Module.SpecialSubstations.NODEF;
												// A station-selection value that fails to parse
												// becomes 0, so that row is ignored; each later
												// match overwrites moveToStation.
												bool selectedStation = int.TryParse(indexspecificRow[(int)GalbeVan.Item.ColumnTypeStationSelection.MPPSTATION_SELECTION].ToString(), out indexspecificRowIndex);
												if (indexspecificRowIndex != 0)
												{
													subStationN = indexspecificRowIndex;
													moveToStation = DecodeValueOrThrow((byte)subStationM, (ushort)subStationN);
												}
											}
										}
									}
									catch
									{
									}
								}
							}
							itemAttributeNew.Value = string.IsNullOrEmpty(moveToStation) ? item[itemAttribute].ToString() : moveToStation;
						}

						else
						{
							itemAttributeNew.Value = item[itemAttribute].ToString();
						}
						bool isItemAdded = aItem.IsRelatedTo(itemAttributeNew);
					}



					// After all columns are attached, CANopen items that belong to the MinIndex
					// module get a further ProcessAttributes pass.
					if (drive.CommunicationSettings.CommunicationType == eCommunicationType.DRAVEVIO_CCANOPEN)
					{
						if (aItem.BelongsToModule(Module.TABLE_COLUMNID_MinIndex))
						{
							bool isUpdatedMinIndex = ProcessAttributes(aItem, Module.TABLE_COLUMNID_MinIndex == GalbeVan.Item.ATTRIBUTE_NAME_STATIONINDEX);
						}
					}
					return aItem;
				}
				else
				{
					foreach (DataColumn itemAttribute in item.Table.Columns)
					{
						if (cancelled) return null;
						// prevColumn holds the name of the column immediately before this one; for
						// the first column it stays empty.
						if (item.Table.Columns.IndexOf(itemAttribute) != 0)
						{
							prevColumn = item.Table.Columns[(item.Table.Columns.IndexOf(itemAttribute)) - 1].ColumnName;
						}


						// Index columns only store their value here, and the value column after
						// them consumes it.
						if (itemAttribute.ColumnName.ToString().Contains("Module Index"))
						{
							indexStationFeature = item[itemAttribute].ToString();
						}
						else if (itemAttribute.ColumnName.ToString().Contains("Station Index"))
						{
							indexStationGridType = item[itemAttribute].ToString();
							// For IDXSTAID, IDXSUBSTAID and IDXINDEXID columns with a nonzero
							// station index, an MPM attribute is added. Its name is the column
							// name without its first 11 characters and last character, and a
							// module index of "0" means the current station; all three state
							// values are reset afterwards.
							if (itemAttribute.ColumnName.ToString().Contains(@"IDXSTAID") || itemAttribute.ColumnName.ToString().Contains(@"IDXSUBSTAID") || itemAttribute.ColumnName.ToString().Contains(@"IDXINDEXID"))
							{
								if (indexStationGridType.ToString() != 0.ToString())
								{
									if (indexStationFeature.ToString() == 0.ToString())
									{
										indexStationFeature = staId.ToString();
									}
									ItemAttribute specialPosibleValues = new ItemAttribute(drive, Convert.ToInt32(indexStationFeature), Convert.ToInt32(indexStationGridType), Convert.ToByte((int)Module.SpecialSubstations.MPM), itemAttribute.ColumnName.ToString().Substring(11, itemAttribute.ColumnName.ToString().Length - 12));
									specialPosibleValues.Value = (int)Module.SpecialSubstations.MPM;
									bool isAddedMPM = aItem.IsRelatedTo(specialPosibleValues);
									SyncDriveRows(Convert.ToInt32(indexStationFeature), Convert.ToInt32(indexStationGridType), populateDescription, conversionRequired, moduleInstanceID);
								}
								moveToStation = indexStationGridType = indexStationFeature = string.Empty;
							}
						}
						else
						{
							moveToStation = item[itemAttribute].ToString();
							// The stored indexes apply only if the previous column's name contains
							// this column's name, e.g. "X Station Index" followed by "X";
							// otherwise they belong to another column and are cleared.
							if (!prevColumn.Contains(itemAttribute.ColumnName))
							{
								indexStationFeature = indexStationGridType = string.Empty;
							}
							if (itemAttribute.ColumnName.ToString() != 0.ToString())
							{
								if (indexStationFeature == 0.ToString())
								{
									if (indexStationGridType == 0.ToString())
									{
										// When module index, station index and value are all "0",
										// FindFormatItem may supply the station type, index and
										// value from the format definition instead.
										if (moveToStation == 0.ToString())
										{
											DriveVariable dnpPointSpec = new DriveVariable();
											if (FindFormatItem(staId, subStaId, indexId, ref dnpPointSpec, itemAttribute.ColumnName.ToString(), populateDescription, conversionRequired, moduleInstanceID))
											{
												indexStationFeature = dnpPointSpec.StationType.ToString();
												indexStationGridType = dnpPointSpec.StationIndex.ToString();
												moveToStation = dnpPointSpec.StationValue.ToString();
											}
										}
									}
								}
								if (indexStationFeature == 0.ToString())
								{
									indexStationFeature = staId.ToString();
								}

								if (indexStationFeature != string.Empty && indexStationGridType != string.Empty)
								{
									// For these two special substations the station index is a
									// function code and the value an offset, combined by
									// ComposeLong according to the item's IEC type. A failed
									// conversion is logged, and the attribute gets CONST_NA.
									if (indexStationFeature == ((int)Module.SpecialSubstations.SPECIFIC_PARAMETER_LL_99).ToString() || indexStationFeature == ((int)Module.SpecialSubstations.SPECIFIC_PARAMETER_ML_03).ToString())
									{
										ItemAttribute multipleAttributeItem = new ItemAttribute(drive, staId, subStaId, indexId, itemAttribute.ColumnName.ToString());
										try
										{
											int fcode = Convert.ToInt32(indexStationGridType);
											int offset = Convert.ToInt32(moveToStation);
											long valueInDec = ComposeLong(fcode, offset, aItem.ItemIECType);
											moveToStation = Convert.ToString(valueInDec);
											multipleAttributeItem.Value = moveToStation.ToString();


										}
										catch (Exception ex)
										{
											WriteLog(new LogEntry("Error occoured while converting ml/ll address, Attribute Name: " + itemAttribute.ColumnName.ToString() + ex.Message, drive.DriveName, LogEntry.LogLevel.APPERROR));
											multipleAttributeItem.Value = Constants.CONST_NA;
										}
										// Only a StationIndex attribute whose value parses as a
										// byte below 239 is passed to ReportState.
										if (multipleAttributeItem.Name == Item.ATTRIBTUE_NAME_STATIONINDEX)
										{
											byte value = new byte();
											if (byte.TryParse(multipleAttributeItem.Value.ToString(), out value) && (value < 239))
												ReportState(value);
										}
										bool isAdded = aItem.IsRelatedTo(multipleAttributeItem);
									}
									else if (indexStationGridType != 0.ToString() && moveToStation != "")
									{
										SetItemAttribute(aItem, Convert.ToInt32(indexStationFeature), Convert.ToInt32(indexStationGridType), Convert.ToInt32(moveToStation), itemAttribute.ColumnName.ToString(), populateDescription, conversionRequired, moduleInstanceID);
									}
								}
								else
								{
									// Without a module/station index pair, the column becomes a
									// plain attribute holding its raw value.
									ItemAttribute itemAttributeNew = new ItemAttribute(drive, staId, subStaId, indexId, itemAttribute.ColumnName.ToString());
									itemAttributeNew.Value = moveToStation.ToString();
									if (itemAttributeNew.Name == Item.ATTRIBTUE_NAME_STATIONINDEX)
									{
										byte value = new byte();
										if (byte.TryParse(itemAttributeNew.Value.ToString(), out value) && (value < 239))
											ReportState(value);
									}
									bool isAdded = aItem.IsRelatedTo(itemAttributeNew);
								}

								// Resetting after every value column makes the next column start
								// without inherited indexes.
								moveToStation = indexStationGridType = indexStationFeature = string.Empty;
							}
						}
					}

					try
					{
						List<DriveVariable> findingsMinIndex = new List<DriveVariable>();
						List<DriveVariable> findingsMaxIndex = new List<DriveVariable>();

						// CollectFormatItems fills the two lists. The minimum takes the last
						// element built from its findings and the maximum the first; empty lists
						// leave the attributes unchanged.
						CollectFormatItems(aItem.Module, aItem.Table, aItem.Row, ref findingsMinIndex, ref findingsMaxIndex, populateDescription, conversionRequired, moduleInstanceID);
						if (findingsMinIndex.Count > 0)
						{
							List<Element> resultsMinIndex = BuildElementList(findingsMinIndex, GalbeVan.ItemAttribute.ATTRIBTUE_NAME_MINIMUM_INDEX_VALUE, aItem.ItemIECType, populateDescription, conversionRequired, moduleInstanceID);
							aItem.updateValueByAttributeName((ItemAttribute)resultsMinIndex[resultsMinIndex.Count - 1]);

						}
						if (findingsMaxIndex.Count > 0)
						{
							List<Element> resultsMaxIndex = BuildElementList(findingsMaxIndex, GalbeVan.ItemAttribute.ATTRIBTUE_NAME_MAXIMUM_INDEX_VALUE, aItem.ItemIECType, populateDescription, conversionRequired, moduleInstanceID);
							aItem.updateValueByAttributeName((ItemAttribute)resultsMaxIndex[0]);
						}
					}
					catch (Exception Ex)
					{
						// A failure here is only logged, and the item built so far is still
						// returned.
						Logger.WriteLog(new LogEntry("Unable to resolve min/max index correctly, Exception" + Ex.Message, drive.DriveName, LogEntry.LogLevel.APPERROR));
					}

					return aItem;
				}
			}
			catch (Exception e)
			{
				// Any exception in either path is logged with the station, substation and index,
				// and the caller receives null.
				object[] messageParts = new object[]
				{
					"Exception on PopulateItemChildren() at Drive Level for Station : ",
					": ", staId,
					", sta SubStation :", subStaId,
					"  ,  Substation Index : ", indexId,
					"  ,  Exception Message  ", e.Message
				};

				WriteLog(new LogEntry(string.Concat(messageParts), drive.DriveName, LogEntry.LogLevel.APPERROR));
				return null;
			}
		}
	}
}
