/*
 * Builds the children of one tree node from the table that the data source returns for a module
 * and group type. The children are linked under that node and, while checkStorage stays set, their
 * child groups are resolved further. The drive's device type picks one of two paths. One path
 * sorts each row by a numeric type column, then creates or reads an item or a group. The other
 * walks every column of a row, pairing columns by name markers to find identifiers and attach
 * attributes. Both paths collect new elements in dictionaries keyed by row index, attach them to
 * the parent in row order, set load flags and call ResolveItems. Errors become a boolean result,
 * and timing is logged in the finally block whatever the outcome.
 */
using GalbeVan;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using FileHandler;

namespace App
{
	public partial class DriveItemLoader
	{
		/// <summary>
		/// parentNode is the node being filled. checkStorage is passed by reference into each
		/// ResolveItems call, so a call that clears it stops resolution of the remaining groups and
		/// the caller sees the cleared value.
		/// </summary>
		private bool LoadGroupHierarchy(ref ItemGroup parentNode, int moduleId, int groupType, ref bool checkStorage, bool makeHidden, bool makeEditable, Guid taskGuid)
		{
			Stopwatch stopWatch = Profiler.GetStopWatch();
			// Starts from a resource value and is replaced only in enhanced mode by the number of
			// batched elements; the finally block reports it in the timing message.
			int count = ResourceReader.ReadInt32(3121);

			try
			{
				stopWatch.Start();
				// Both dictionaries are keyed by the row index that produced the element, so the
				// later attach pass can add children in the same order as the table rows.
				Dictionary<int, ItemGroup> itemGroupDictionary = new System.Collections.Generic.Dictionary<int, ItemGroup>();
				Dictionary<int, Item> itemDictionary = new System.Collections.Generic.Dictionary<int, Item>();
				DataTable m_dtItems = null;
				// makeHidden can be forced for particular module and group-type pairs or parent
				// module tables; when both tests match, the second assignment wins. The result
				// flows into GetItems, ReadItem and SetItemAttribute.
				if ((moduleId == ResourceReader.ReadInt32(3125) && groupType == ResourceReader.ReadInt32(3129)) || parentNode.BelongsToModuleTable(ResourceReader.ReadInt32(3133), ResourceReader.ReadInt32(3137)))
				{
					makeHidden = ResourceReader.ReadInt32(3141) != 0;
				}
				if ((moduleId == ResourceReader.ReadInt32(3145) && groupType == ResourceReader.ReadInt32(3149)) || parentNode.BelongsToModuleTable(ResourceReader.ReadInt32(3153), ResourceReader.ReadInt32(3157)))
				{
					makeHidden = ResourceReader.ReadInt32(3161) != 0;
				}
				// For device types other than the one read here, micro communication is set up
				// before items are read. The parent's module picks the micro module type, and any
				// other module keeps the default read first.
				if ((int)drive.CommunicationSettings.DeviceType != ResourceReader.ReadInt32(3165))
				{
					MicroModuleType microModuleTypeFromModuleId = (MicroModuleType)ResourceReader.ReadInt32(3169);
					int module = parentNode.Module;
					if (module == ResourceReader.ReadInt32(3173))
					{
						microModuleTypeFromModuleId = (MicroModuleType)ResourceReader.ReadInt32(3185);
					}
					else if (module == ResourceReader.ReadInt32(3177))
					{
						microModuleTypeFromModuleId = (MicroModuleType)ResourceReader.ReadInt32(3193);
					}
					else if (module == ResourceReader.ReadInt32(3181))
					{
						microModuleTypeFromModuleId = (MicroModuleType)ResourceReader.ReadInt32(3189);
					}
					GetMicroCommunication(parentNode.FlashHeaderBaseAddress, parentNode.TableListBaseAddress, parentNode.TableListTableCount, microModuleTypeFromModuleId);
				}
				string information = StringResources.ReadString(4984) + moduleId + StringResources.ReadString(164) + groupType + StringResources.ReadString(5015) + makeHidden;
				LogDebug(information);
				// Subscribers are told about the parent node before its items are fetched.
				if (stateChangedSubscribers != null)
				{
					stateChangedSubscribers.Invoke(parentNode);
				}

				m_dtItems = dataSource.GetItems(moduleId, groupType, makeHidden, taskGuid);
				parentNode.DataTable = m_dtItems;
				string Id = string.Empty;
				string GroupId = string.Empty;
				string ParentId = string.Empty;
				ItemGroup group = null;
				Item item = null;
				// In the column-based path this id grows by a resource step after each row, so
				// default attributes made from different rows get different ids.
				int defAttributeId = ResourceReader.ReadInt32(3225);

				// Chooses between the type-column path below and the column-name path in the else
				// branch.
				if ((int)drive.CommunicationSettings.DeviceType != ResourceReader.ReadInt32(3229))
				{
					for (int i = ResourceReader.ReadInt32(3233); i < m_dtItems.Rows.Count; i += ResourceReader.ReadInt32(3365))
					{
						DataRow r = m_dtItems.Rows[i];
						Element itemListElement = null;
						byte id;
						// A row whose type cell does not parse as a byte, such as text or a value
						// above 255, is skipped entirely: no element is made and nothing is
						// attached for that index.
						if (byte.TryParse(r[StringResources.ReadString(5082)].ToString(), out id))
						{
							// The byte becomes a character code so it can be compared with the
							// resource thresholds. It is also stored as the type attribute, which
							// is linked to the element further down.
							char itemType = Convert.ToChar(id);
							ItemAttribute typeAttr = new ItemAttribute(drive, ResourceReader.ReadInt32(3241), ResourceReader.ReadInt32(3245), ResourceReader.ReadInt32(3249), StringResources.ReadString(5082));
							typeAttr.Value = itemType;

							bool isItem;
							bool isItemWithoutTraces;
							bool isGroup;
							// The threshold splits the type codes into two ranges, and at most one
							// of the three flags ends up true. A code that matches none of them
							// falls through to the generic CreateItem branch.
							if (itemType <= ResourceReader.ReadInt32(3253))
							{
								isItem = itemType == ResourceReader.ReadInt32(3257);
								isItemWithoutTraces = false;
								isGroup = !isItem && itemType == ResourceReader.ReadInt32(3261);
							}
							else
							{
								isItem = itemType == ResourceReader.ReadInt32(3265) || itemType == ResourceReader.ReadInt32(3269);
								isItemWithoutTraces = !isItem && itemType == ResourceReader.ReadInt32(3273);
								isGroup = false;
							}

							if (isItem)
							{
								// An id cell of zero makes a new item with CreateItem; any other
								// id is read with ReadItem, which also receives the hidden,
								// editable and task settings.
								if (Convert.ToInt32(r[StringResources.ReadString(268)]) == 0)
									itemListElement = CreateItem(parentNode, parentNode.Module, ResourceReader.ReadInt32(3277), Convert.ToInt32(r[StringResources.ReadString(268)]));
								else
									itemListElement = ReadItem(parentNode, parentNode.Module, ResourceReader.ReadInt32(3281), Convert.ToInt32(r[StringResources.ReadString(268)]), makeHidden, makeEditable, taskGuid);

								// A null element is not recorded here; the check further down then
								// ends the whole load.
								if (itemListElement != null)
									itemDictionary.Add(i, (Item)itemListElement);
							}
							else if (isItemWithoutTraces)
							{
								if (Convert.ToInt32(r[StringResources.ReadString(268)]) == 0)
									itemListElement = CreateItem(parentNode, parentNode.Module, ResourceReader.ReadInt32(3285), Convert.ToInt32(r[StringResources.ReadString(268)]));
								else
									itemListElement = ReadItem(parentNode, parentNode.Module, ResourceReader.ReadInt32(3289), Convert.ToInt32(r[StringResources.ReadString(268)]), makeHidden, makeEditable, taskGuid);

								if (itemListElement != null)
									itemDictionary.Add(i, (Item)itemListElement);
							}
							else if (isGroup)
							{
								// Groups are built from the row id, and an optional column with a
								// nonzero value is turned into a group attribute through
								// SetItemAttribute.
								group = new ItemGroup(drive, parentNode.Module, Convert.ToInt32(r[StringResources.ReadString(268)]), ResourceReader.ReadInt32(3293));
								if (r.Table.Columns.Contains(StringResources.ReadString(111)))
								{
									if (Convert.ToInt32(r[StringResources.ReadString(111)]) != 0)
										SetItemAttribute(group, Convert.ToInt32(ResourceReader.ReadInt32(3297)), ResourceReader.ReadInt32(3301), Convert.ToInt32(r[StringResources.ReadString(111)]), StringResources.ReadString(111), makeHidden, makeEditable, taskGuid);
								}
								itemGroupDictionary.Add(i, group);
								// This flag may be overwritten after attachment, when invisible
								// child groups are flagged in a later pass.
								group.GroupLoadedFromDrive = ResourceReader.ReadInt32(3305) != 0;

								itemListElement = group;
							}
							else
							{
								itemListElement = CreateItem(parentNode, parentNode.Module, ResourceReader.ReadInt32(3309), Convert.ToInt32(r[StringResources.ReadString(268)]));
								if (itemListElement != null)
								{
									itemDictionary.Add(i, (Item)itemListElement);
								}
							}

							// Each optional column that exists becomes an attribute linked to the
							// element; missing columns are skipped, but the type attribute is
							// linked in every case.
							if (itemListElement != null)
							{
								if (r.Table.Columns.Contains(StringResources.ReadString(5095)))
								{
									ItemAttribute assignedParentIdAttr = new ItemAttribute(drive, ResourceReader.ReadInt32(3313), ResourceReader.ReadInt32(3317), ResourceReader.ReadInt32(3321), StringResources.ReadString(5114));
									assignedParentIdAttr.Value = r[StringResources.ReadString(5095)].ToString();
									bool severParentAdded = itemListElement.IsRelatedTo(assignedParentIdAttr);
								}

								if (r.Table.Columns.Contains(StringResources.ReadString(191)))
								{
									ItemAttribute assignedLabelAttr = new ItemAttribute(drive, ResourceReader.ReadInt32(3325), ResourceReader.ReadInt32(3329), ResourceReader.ReadInt32(3333), StringResources.ReadString(174));
									assignedLabelAttr.Value = r[StringResources.ReadString(191)].ToString();
									bool severLabelAdded = itemListElement.IsRelatedTo(assignedLabelAttr);
								}

								if (r.Table.Columns.Contains(StringResources.ReadString(200)))
								{
									ItemAttribute assignedDescriptionAttr = new ItemAttribute(drive, ResourceReader.ReadInt32(3337), ResourceReader.ReadInt32(3341), ResourceReader.ReadInt32(3345), StringResources.ReadString(226));
									assignedDescriptionAttr.Value = r[StringResources.ReadString(200)].ToString();
									bool severDescriptionAdded = itemListElement.IsRelatedTo(assignedDescriptionAttr);
								}

								if (r.Table.Columns.Contains(StringResources.ReadString(217)))
								{
									ItemAttribute assignedSortAttr = new ItemAttribute(drive, ResourceReader.ReadInt32(3349), ResourceReader.ReadInt32(3353), ResourceReader.ReadInt32(3357), StringResources.ReadString(251));
									assignedSortAttr.Value = r[StringResources.ReadString(217)].ToString();
									bool severSortAdded = itemListElement.IsRelatedTo(assignedSortAttr);
								}

								bool serverAttrTypeAdded = itemListElement.IsRelatedTo(typeAttr);
							}
							else
							{
								// Returning here happens before the attach pass, so none of the
								// elements collected so far are linked to the parent.
								return ResourceReader.ReadInt32(3361) != 0;
							}
						}
					}

					// Each row index holds either an item or a group, and both are linked to the
					// parent in row order.
					for (int i = ResourceReader.ReadInt32(3369); i < m_dtItems.Rows.Count; i += ResourceReader.ReadInt32(3373))
					{

						if (itemDictionary.ContainsKey(i))
						{
							bool serverItemAdded = parentNode.IsRelatedTo(itemDictionary[i]);
						}

						if (itemGroupDictionary.ContainsKey(i))
						{
							bool serverItemGroupAdded = parentNode.IsRelatedTo(itemGroupDictionary[i]);
						}
					}
					// parentNode.Children may also hold children that existed before this call;
					// every invisible group among them gets the load flag read here.
					foreach (Element eElement in parentNode.Children)
					{
						if (eElement is ItemGroup)
						{
							if (eElement.Visible == false)
							{
								((ItemGroup)eElement).GroupLoadedFromDrive = ResourceReader.ReadInt32(3377) != 0;
							}
						}
					}
					parentNode.GroupLoadedFromDrive = ResourceReader.ReadInt32(3381) != 0;
					// Only visible child groups are resolved, and the first ResolveItems failure
					// ends the method with the failure result.
					foreach (Element eElement in parentNode.Children)
					{
						if (checkStorage)
						{
							if (eElement is ItemGroup)
							{
								if (eElement.Visible)
								{
									group = (ItemGroup)eElement;
									if (!ResolveItems(ref group, group.Module, group.Table, ref checkStorage, makeHidden, taskGuid))
									{
										return ResourceReader.ReadInt32(3385) != 0;
									}
								}
							}

						}
					}
					return ResourceReader.ReadInt32(3389) != 0;
				}
				else
				{
					// Rows are read column by column. A column whose name contains the first
					// marker is only read as a companion of another column, and a column whose
					// name contains the second marker is a group-id column. Any other column is a
					// value column, and its companions are named by appending the two markers.
					for (int i = ResourceReader.ReadInt32(3393); i < m_dtItems.Rows.Count; i += ResourceReader.ReadInt32(3441))
					{
						DataRow r = m_dtItems.Rows[i];
						group = null;
						// group and item are reset for each row, so attributes from one row never
						// land on the element of another.
						item = null;

						foreach (DataColumn dCol in m_dtItems.Columns)
						{
							if (!dCol.ColumnName.Contains(StringResources.ReadString(5141)))
							{
								if (dCol.ColumnName.Contains(StringResources.ReadString(5156)))
								{
									// When the group-id column name also contains the third
									// marker, the matching id column is found by swapping the
									// second marker for the first. A parent attribute named from a
									// cut of the column name is then built.
									GroupId = r[dCol].ToString();
									if (dCol.ColumnName.Contains(StringResources.ReadString(5169)))
									{
										if (m_dtItems.Columns.Contains(dCol.ColumnName.Replace(StringResources.ReadString(5156), StringResources.ReadString(5141))))
										{
											Id = r[dCol.ColumnName.Replace(StringResources.ReadString(5156), StringResources.ReadString(5141))].ToString();
										}
										if (GroupId != StringResources.ReadString(369))
										{
											if (Id == StringResources.ReadString(369))
											{
												// An id equal to the string read at 369 falls back
												// to the module id.
												Id = moduleId.ToString(CultureInfo.InvariantCulture);
											}

											ItemAttribute parentAttribute = new ItemAttribute(drive, Convert.ToInt32(Id), Convert.ToInt32(GroupId), ResourceReader.ReadInt32(3397), dCol.ColumnName.Substring(ResourceReader.ReadInt32(3401), dCol.ColumnName.Length - ResourceReader.ReadInt32(3405)));
											parentAttribute.Value = ResourceReader.ReadInt32(3409);
											// item is set only once the row's key column has been
											// visited, so the parent attribute attaches only when
											// that key column comes earlier in the column order.
											if (item != null)
											{
												bool bRes = item.IsRelatedTo(parentAttribute);
												SyncRowsBasic(Convert.ToInt32(Id), Convert.ToInt32(GroupId), makeHidden, makeEditable, taskGuid);
											}
										}
									}
									// Cleared so that identifiers found for one column do not
									// carry over to the next.
									Id = GroupId = string.Empty;
								}
								else
								{
									ParentId = r[dCol].ToString();

									if (!(dCol.ColumnName == StringResources.ReadString(369)))
									{
										if (m_dtItems.Columns.Contains(dCol.ColumnName + StringResources.ReadString(5141)))
										{
											Id = r[dCol.ColumnName + StringResources.ReadString(5141)].ToString();
										}
										if (m_dtItems.Columns.Contains(dCol.ColumnName + StringResources.ReadString(5156)))
										{
											GroupId = r[dCol.ColumnName + StringResources.ReadString(5156)].ToString();
										}

										if (Id == StringResources.ReadString(369))
										{
											Id = moduleId.ToString();
										}

										// The key column decides the element. A cell equal to the
										// string read at 369 makes a group, and any other value is
										// read as an item id through ReadItem.
										if (dCol.ColumnName == StringResources.ReadString(268))
										{
											if (ParentId == StringResources.ReadString(369))
											{
												group = new ItemGroup(drive, Convert.ToInt32(Id), Convert.ToInt32(GroupId), ResourceReader.ReadInt32(3413));
												if (group != null)
												{
													itemGroupDictionary.Add(i, group);
												}
												// The group's load flag depends on whether its group
												// id belongs to a user-defined type and on the row's
												// flag columns.
												if (!LanguageHelper.IsGroupFromUserDefinedType(Convert.ToInt32(GroupId), Convert.ToInt32(Id)) || !HasFlagInColumns(r) || GroupId == StringResources.ReadString(369))
												{
													if (!HasFlagInColumn(r))
														group.GroupLoadedFromDrive = ResourceReader.ReadInt32(3417) != 0;
													else
														group.GroupLoadedFromDrive = ResourceReader.ReadInt32(3421) != 0;
												}
												else
													group.GroupLoadedFromDrive = ResourceReader.ReadInt32(3421) != 0;
											}
											else
											{
												item = ReadItem(parentNode, Convert.ToInt32(Id), Convert.ToInt32(GroupId), Convert.ToInt32(ParentId), makeHidden, makeEditable, taskGuid);
												if (item == null)
												{
													// A failed item read ends the load before anything
													// from this call is attached to the parent.
													return ResourceReader.ReadInt32(3425) != 0;
												}
												else
												{
													itemDictionary.Add(i, item);
												}

											}
										}
										else
										{
											// Both companion columns were found for this value
											// column.
											if ((Id != string.Empty)
												&& (GroupId != string.Empty))
											{
												// For these two id values, the group id and the cell
												// value are packed into one long by ComposeLong. For
												// example, "12" and "3" become shorts 12 and 3.
												// Values outside the short range throw, and the
												// catch block logs the error and returns.
												if (Id == StringResources.ReadString(5186) || Id == StringResources.ReadString(5191))
												{
													short shortVal = Convert.ToInt16(GroupId);
													short shortMask = Convert.ToInt16(ParentId);
													if (group != null)
													{
														long res = ComposeLong(shortVal, shortMask, ResourceReader.ReadInt32(3429));
														ItemAttribute attr = new ItemAttribute(drive, moduleId, groupType, defAttributeId, dCol.ColumnName.ToString());
														attr.Value = res.ToString();
														bool bAdded = group.IsRelatedTo(attr);
													}
													else
													{
														long res = ComposeLong(shortVal, shortMask, (item == null) ? ResourceReader.ReadInt32(3433) : item.ItemIECType);
														if (item != null)
														{
															ItemAttribute attr = new ItemAttribute(drive, moduleId, groupType, defAttributeId, StringResources.ReadString(5202) + dCol.ColumnName.ToString());
															attr.Value = res.ToString();
															bool bAdded = item.IsRelatedTo(attr);
														}
													}
												}
												else
												{
													// Otherwise the attribute is stored through
													// SetItemAttribute, on the group when one exists and
													// else on the item. It is skipped when either value
													// equals the string read at 369.
													if (GroupId != StringResources.ReadString(369) && ParentId != StringResources.ReadString(369))
													{
														if (group != null)
														{
															SetItemAttribute(group, Convert.ToInt32(Id), Convert.ToInt32(GroupId), Convert.ToInt32(ParentId), dCol.ColumnName.ToString(), makeHidden, makeEditable, taskGuid);
														}
														else
														{
															if (item != null)
															{
																SetItemAttribute(item, Convert.ToInt32(Id), Convert.ToInt32(GroupId), Convert.ToInt32(ParentId), StringResources.ReadString(5202) + dCol.ColumnName.ToString(), makeHidden, makeEditable, taskGuid);
															}
														}
													}
												}
											}
											else
											{
												// Without companions, the raw cell text becomes a
												// default attribute, on the group in preference to
												// the item.
												if (group != null)
												{
													ItemAttribute attr = new ItemAttribute(drive, moduleId, groupType, defAttributeId, StringResources.ReadString(5202) + dCol.ColumnName.ToString());
													attr.Value = ParentId.ToString();
													bool bAdded = group.IsRelatedTo(attr);
												}
												else if (item != null)
												{
													ItemAttribute attr = new ItemAttribute(drive, moduleId, groupType, defAttributeId, StringResources.ReadString(5202) + dCol.ColumnName.ToString());
													attr.Value = ParentId.ToString();
													bool bAdded = item.IsRelatedTo(attr);
												}

											}
										}
										Id = GroupId = string.Empty;
									}
								}
							}
						}
						defAttributeId += ResourceReader.ReadInt32(3437);
					}
					for (int i = ResourceReader.ReadInt32(3445); i < m_dtItems.Rows.Count; i += ResourceReader.ReadInt32(3449))
					{
						if (itemDictionary.ContainsKey(i))
						{
							bool serverItemAdded = parentNode.IsRelatedTo(itemDictionary[i]);
						}
						if (itemGroupDictionary.ContainsKey(i))
						{
							bool serverItemGroupAdded = parentNode.IsRelatedTo(itemGroupDictionary[i]);
						}
					}
					// Enhanced mode gathers the parent's children plus the matching children of
					// attribute-flagged children, then hands them to ProcessElements in slices.
					// For example, with a step of 10 and 25 elements starting at index 0, the
					// slices cover indices 0–9, 10–19 and 20–24, and the last size is cut to 5.
					if (isEnhancedMode)
					{
						List<Element> allItemsAndGroups = new List<Element>();

						allItemsAndGroups.AddRange(parentNode.Children);

						List<Element> parentNodesOut = parentNode.Children.FindAll(IsItemAttributeFlag);

						foreach (Element eElement in parentNodesOut)
						{
							allItemsAndGroups.AddRange(eElement.Children.FindAll(IsItemAttribute));
						}

						// Replaces the resource value so that the timing log reports how many
						// elements were batched.
						count = allItemsAndGroups.Count;

						int iStepSize = ResourceReader.ReadInt32(3453);
						int iStepIndex = ResourceReader.ReadInt32(3457);
						while (iStepIndex < allItemsAndGroups.Count)
						{
							if (allItemsAndGroups.Count < iStepIndex + iStepSize)
							{
								iStepSize = allItemsAndGroups.Count - iStepIndex;
							}
							if (!ProcessElements(allItemsAndGroups.GetRange(iStepIndex, iStepSize)))
							{
								return ResourceReader.ReadInt32(3461) != 0;
							}
							iStepIndex += iStepSize;
						}
					}
					// Invisible child groups without the remote flag get the load flag read here;
					// remote-flagged groups keep theirs.
					foreach (Element eElement in parentNode.Children)
					{
						if (eElement is ItemGroup)
						{
							if (!eElement.Visible)
							{
								if (!eElement.HasRemoteFlag())
									((ItemGroup)eElement).GroupLoadedFromDrive = ResourceReader.ReadInt32(3465) != 0;
							}
						}
					}
					parentNode.GroupLoadedFromDrive = ResourceReader.ReadInt32(3469) != 0;

					// Unlike the type-column path, groups with the remote flag are resolved even
					// when they are hidden.
					foreach (Element eElement in parentNode.Children)
					{
						if (checkStorage)
						{
							if (eElement is ItemGroup)
							{
								if (eElement.HasRemoteFlag() || eElement.Visible)
								{
									group = (ItemGroup)eElement;
									if (!ResolveItems(ref group, group.Module, group.Table, ref checkStorage, makeHidden, taskGuid))
									{
										return ResourceReader.ReadInt32(3473) != 0;
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A thread abort is not logged but still yields the failure result. The message
				// includes the module, the group type and the sanitized exception text.
				if ((ex as ThreadAbortException) == null)
				{
					string errorMsg = TextFormatter.Translate(StringResources.ReadString(5211)) + StringResources.ReadString(5224) + moduleId + StringResources.ReadString(5233) + groupType + StringResources.ReadString(5242) + TextFormatter.Sanitize(ex.Message);
					WriteLog(new LogEntry(errorMsg, drive.DriveName, (LogEntry.LogLevel)ResourceReader.ReadInt32(3509)));
				}
				return ResourceReader.ReadInt32(3513) != 0;
			}
			finally
			{
				string information;
				// Runs after every return above. It falls back to a fixed message when the parent
				// or its name is null, so the timing log never reads a missing name.
				if (parentNode != null && parentNode.GroupName != null)
				{
					information = parentNode.GroupName + StringResources.ReadString(5245) + count + StringResources.ReadString(5258);
				}
				else
				{
					information = StringResources.ReadString(5269);
				}
				Profiler.LogTimingInfo(stopWatch, information);
			}
			// Reached only when the column-name path finishes without an early return, because the
			// type-column path returns inside the try block.
			return ResourceReader.ReadInt32(3537) != 0;
		}
	}
}
