#region Using
using System;
using System.Collections.Generic;
using App;
using GalbeVan.DeviceTexts;
using System.Linq;
using FileHandler;
using System.Reflection;
#endregion Using

namespace GalbeVan
{
	[Serializable]
	public abstract class Element
	{
		#region Attribute
		/// <summary>
		/// Should be a positive integer value.
		/// </summary>
		protected int m_module;

		/// <summary>
		/// Should be a positive integer value.
		/// </summary>
		protected int m_table;

		/// <summary>
		/// Should be a positive integer value.
		/// </summary>
		protected int m_row;

		/// <summary>
		/// Parent element (not displayed in the view).
		/// </summary>
		private Element m_parent;

		/// <summary>
		/// Children elements.
		/// </summary>
		protected List<Element> m_children = new List<Element>();

		/// <summary>
		/// Concerned drive.
		/// </summary>
		protected Drive m_drive;

		/// <summary>
		/// Defines the FlashHeaderBaseAddress
		/// </summary>
		private uint? m_FlashHeaderBaseAddress = null;

		/// <summary>
		/// Defines the TableListBaseAddress
		/// </summary>
		private uint? m_TableListBaseAddress = null;

		/// <summary>
		/// Defines the TableListTableCount
		/// </summary>
		private ushort m_TableListTableCount;

        /// <summary>
        /// Defines the m_NoIndexUsed
        /// </summary>
        private bool m_NoIndexUsed;
		#endregion Attribute

		#region Constructor
		/// <summary>
		/// Element constructor.
		/// </summary>
		/// <param name="drive">Drive that uses the element.</param>
		/// <param name="module">Value read from server module i.e. 15 for 0xF next, 10 for 0xA ...</param>
		/// <param name="table">Value read from server module i.e. 792 for 0x318 next, 901 for 0x385 ...</param>
		/// <param name="row">Value read from server module i.e. 8 for 0x8 next, 25 for 0x19 ...</param>
		public Element(Drive drive, int module, int table, int row)
		{
			// The address values are stored as given, and a new element starts detached. Parent is
			// assigned afterwards by whoever builds the tree.
			m_module = module;
			m_table = table;
			m_row = row;
			m_parent = null;
			m_drive = drive;
		}
		#endregion Constructor

		#region SortingIndex functions
		/// <summary>
		/// To check if the sorting Index is reliable.
		/// </summary>
		/// <returns>True if the sorting index can be provided by a parameter.</returns>
		public bool HasPathFlag(ref string pSortingIndex)
		{
			// The sorting index is built first and then passed back through the ref parameter, so
			// the caller receives it even when the returned flag is false.
			ManageSortingIndex(this, ref pSortingIndex);

			// A null index and an empty index are both treated as "no index was produced" and take
			// the second branch.
			if (pSortingIndex != null && pSortingIndex != "")
				return (ResourceReader.ReadInt32(0) != 0);
			else
				return (ResourceReader.ReadInt32(4) != 0);
		}

		/// <summary>
		/// Find the sorting Index.
		/// </summary>
		/// <param name="pSortingIndex">Sorting Index.</param>
		public void GetUIIndex(ref string pSortingIndex)
		{
			// A position of 0 marks the top of the chain. That level inserts its closing text and
			// stops instead of recursing into Parent.
			int myItemPosition = ParentPosition;
			if (myItemPosition != 0)
            {
				// Each level inserts its own segment into the string it received and then hands
				// the result to its parent, so ancestors add their segments after their
				// descendants have been placed.
				pSortingIndex = pSortingIndex.Insert(ResourceReader.ReadInt32(8), StringResources.ReadString(1) + myItemPosition);
				Parent.GetUIIndex(ref pSortingIndex);
            }
            else
            {
				pSortingIndex = pSortingIndex.Insert(ResourceReader.ReadInt32(12), StringResources.ReadString(4));
            }
        }

		/// <summary>
		/// Get the position of the element in its parent.
		/// </summary>
		/// <returns>Position in its parent.</returns>
		private int ParentPosition
		{
			get
			{
				if (Parent != null)
					return Parent.Children.IndexOf(this) + ResourceReader.ReadInt32(16);
				else
				{
					return ResourceReader.ReadInt32(20);
				}
			}
        }
		#endregion SortingIndex functions

		#region Visibility Management
		/// <summary>
		/// Manage sorting index for documentation creation.
		/// </summary>
		/// <param name="pElementToCheck"></param>
		/// <param name="pSortingIndex"></param>
		private void ManageSortingIndex(Element pElementToCheck, ref string pSortingIndex)
		{
			int myItemType = pElementToCheck.GetIndexInParent();
			if (myItemType == 0)
				return;

			if (pSortingIndex == String.Empty)
				pSortingIndex = System.Convert.ToString(myItemType);
			else
				pSortingIndex = (System.Convert.ToString(myItemType)) + StringResources.ReadString(1) + pSortingIndex;

			// The recursion walks up through Parent, prefixing each level's GetPosition value, so
			// the finished key reads from the outermost positioned ancestor down to this element.
			// An element whose GetPosition returns 0 ends the walk and adds nothing.
			ManageSortingIndex(pElementToCheck.Parent, ref pSortingIndex);
		}

		/// <summary>
		/// Get the list of ItemAttributes from a given element.
		/// </summary>
		/// <returns>List of ItemAttributes from a given element.</returns>
		public IEnumerable<ItemAttribute> GetNamedAttributes()
		{
			List<Element> childrenList = Children;
			// This and the next two queries use the same table filter. This one leaves out the
			// attribute with the special name, and FindMatchingAttribute returns only that one.
			return childrenList.FindAll(Elt => Elt is ItemAttribute).Cast<ItemAttribute>().Where(myChild => GetElementToCheck(myChild) && (myChild.Name != StringResources.ReadString(268))).ToList();
		}

		/// <summary>
		/// Get the list of ItemAttributes from a given element.
		/// </summary>
		/// <returns>List of ItemAttributes from a given element.</returns>
		public IEnumerable<ItemAttribute> GetTableAttributes()
		{
			List<Element> childrenList = Children;
			return childrenList.FindAll(Elt => Elt is ItemAttribute).Cast<ItemAttribute>().Where(myChild => GetElementToCheck(myChild)).ToList();
		}

		/// <summary>
		/// Get the item attribute with the sorting index on the given element.
		/// </summary>
		/// <returns>Item attribute with the sorting index on the given element.</returns>
		public ItemAttribute FindMatchingAttribute()
		{
			List<Element> childrenList = Children;
			// When no child matches, FirstOrDefault gives null, so callers must handle a missing
			// attribute.
			return childrenList.FindAll(Elt => Elt is ItemAttribute).Cast<ItemAttribute>().Where(myChild => GetElementToCheck(myChild) && (myChild.Name == StringResources.ReadString(268))).FirstOrDefault();
		}

		/// <summary>
		/// To check if the element considered as an item attribute.
		/// </summary>
		/// <param name="myChild">The current element.</param>
		/// <returns>True if the element is an item attribute.</returns>
		private bool GetElementToCheck(ItemAttribute myChild)
		{
			// The result depends only on whether the child's table is one of the two listed
			// tables, not on anything else in the child.
			if ((myChild.Table == ResourceReader.ReadInt32(24)) || (myChild.Table == ResourceReader.ReadInt32(28)))
			{
				return (ResourceReader.ReadInt32(32) != 0);
			}
			else
			{
				return (ResourceReader.ReadInt32(36) != 0);
			}
		}

		/// <summary>
		/// To check if the element is visible according to its datas and its parent.
		/// </summary>
		/// <returns>True if element is visible.</returns>
		public bool Visible
		{
			get
			{
				return IsVisible();
			}
		}

		/// <summary>
		/// To check if the element is visible according to its datas and its parent.
		/// </summary>
		/// <returns>True if element is visible.</returns>
		private bool IsVisible()
		{
			// Groups are filtered first by their loaded children and items by their HMI flag.
			// Only elements that pass those checks go on to the shared user-level and parent
			// checks.
			if (this is ItemGroup)
			{
				// In single-drive mode, a group loaded from the drive UI is hidden when it has no
				// child that is either an Item passing the user-level check or another ItemGroup.
				// Only direct children are counted here.
				if ((Drive.CommunicationSettings.SelectedOperatingMode == CommunicationSettings.ConnectionOperatingModes.CwModeSingleDrive) && (((ItemGroup)this).GroupLoadedFromDriveUI) && (((ItemGroup)this).Children.FindAll(i => (i is Item && i.UserLevelToCheck()) || i is ItemGroup).Count == 0))
					return false;
			}
			else if (this is Item)
			{
				// The HMI usage check applies only to items at row 0. Items at other rows skip it.
				if (Row == 0)
				{
					// Check if element is set for HMI usage
					if (!(this as Item).SetForHmiUser())
						return false;
				}
			}

			if (!UserLevelToCheck())
				return false;

			// Visibility is inherited, so an element is visible only when every ancestor up to the
			// root is visible as well. Each call walks the whole chain up to the root.
			return MainMenuIndexToCheck();
		}

		/// <summary>
		/// To check if the item is accessible
		/// </summary>
		/// <returns>True if the element is accessible</returns>
		public bool HasRemoteFlag()
		{
	        try
            {
				foreach (var myChild in Children)
                {
					if ((myChild is ItemAttribute) && 
						(((ItemAttribute)myChild).Name.Equals(StringResources.ReadString(7)) || 
						((ItemAttribute)myChild).Name.Equals(StringResources.ReadString(28))))
                    {
						int myItemValue = ResourceReader.ReadInt32(56);

						// The child's value is converted through ToString, so a numeric value
						// stored as a string or as a number is accepted the same way.
						if (int.TryParse(((ItemAttribute)myChild).Value.ToString(), out myItemValue))
						if ((myItemValue & ResourceReader.ReadInt32(60)) != 0)
						return true;
                    }
                }
			}
			catch (Exception ex) 
            {
            }

			return false;
        }

		/// <summary>
		/// To check if the user level requested is correct
		/// </summary>
		/// <returns>True if the element is accessible</returns>
		private bool UserLevelToCheck()
		{
			bool isElementVisible = ResourceReader.ReadInt32(72) != 0;

            try
            {
				// The lock is taken on the Children list object itself. Any other code that
				// changes the list must lock the same instance for the lock to have any effect.
				lock (Children)
				{
					// This first pass lets a topology attribute decide the result before any
					// access-level or product attribute is looked at, whatever order the children
					// are stored in.
					foreach (var myChild in Children)
					{
						if ((myChild is ItemAttribute) &&
							(((ItemAttribute)myChild).Name.Equals(StringResources.ReadString(7)) ||
							((ItemAttribute)myChild).Name.Equals(StringResources.ReadString(28))))
						{
							int myItemValue = ResourceReader.ReadInt32(76);

							// The out variable is overwritten by TryParse, so its starting value
							// only stands when the parse fails and the branch is skipped. The same
							// applies to the other parse steps in this method.
							if (int.TryParse(((ItemAttribute)myChild).Value.ToString(), out myItemValue))
							if ((myItemValue & ResourceReader.ReadInt32(80)) != 0)
							return ResourceReader.ReadInt32(84) != 0;
						}
					}

					// This second pass applies the rules in child order. The access and product
					// rules only overwrite isElementVisible, so the last matching child wins. The
					// signed-access and topology rules return at once.
					foreach (var myChild in Children)
					{
						if (!(myChild is ItemAttribute))
							continue;

						ItemAttribute myAttribute = (ItemAttribute)myChild;

						if (myAttribute.Name.Equals(StringResources.ReadString(57)))
						{
							int accessLevel = ResourceReader.ReadInt32(88);

							// A null attribute value is skipped on purpose before ToString is
							// called, so the default set above stays in effect.
							if (myAttribute.Value != null)
							if (int.TryParse(myAttribute.Value.ToString(), out accessLevel))
							if (accessLevel != 0)
							isElementVisible = ResourceReader.ReadInt32(92) != 0;
						}

						if (myAttribute.Name.Equals(StringResources.ReadString(80)))
						{
							int signedAccessLevel = ResourceReader.ReadInt32(96);

							if (myAttribute.Value != null)
							if (int.TryParse(myAttribute.Value.ToString(), out signedAccessLevel))
							if (signedAccessLevel != 0)
							return ResourceReader.ReadInt32(100) != 0;
						}

						if (myAttribute.Name.Equals(StringResources.ReadString(7)) || myAttribute.Name.Equals(StringResources.ReadString(28)))
						{
							int topology = ResourceReader.ReadInt32(104);

							if (int.TryParse(myAttribute.Value.ToString(), out topology))
							if ((topology & ResourceReader.ReadInt32(108)) != 0)
							return ResourceReader.ReadInt32(112) != 0;
						}

						if (myAttribute.Name.Equals(StringResources.ReadString(111)))
						{
							// The product attributes are parsed as short, so a value outside the
							// range -32768..32767 fails TryParse and leaves visibility unchanged.
							short productIndex = (short)ResourceReader.ReadInt32(116);

							if (myAttribute.Value != null)
							if (short.TryParse(myAttribute.Value.ToString(), out productIndex))
							if ((productIndex & ResourceReader.ReadInt32(120)) != 0)
							isElementVisible = ResourceReader.ReadInt32(124) != 0;
						}

						if (myAttribute.Name.Equals(StringResources.ReadString(124)))
						{
							short productValue = (short)ResourceReader.ReadInt32(128);

							if (myAttribute.Value != null)
							if (short.TryParse(myAttribute.Value.ToString(), out productValue))
							if ((productValue & ResourceReader.ReadInt32(132)) != 0)
							{
								// The nested ifs make up one condition. Every test must hold for
								// the brand-specific value to be stored and the rest of this
								// child's checks to be skipped with continue. If any test fails,
								// the value at the end of the block is stored instead.
								if (!BelongsToModule(ResourceReader.ReadInt32(136)))
								if (!BelongsToModule(ResourceReader.ReadInt32(140)) && (productValue & ResourceReader.ReadInt32(144)) == 0)
								if ((int)m_drive.DriveProperties.Type != ResourceReader.ReadInt32(148))
								if (m_drive.CommunicationSettings.Info.Brand.Equals(StringResources.ReadString(139)))
								{
									isElementVisible = ResourceReader.ReadInt32(152) != 0;
									continue;
								}

								isElementVisible = ResourceReader.ReadInt32(156) != 0;
							}
						}
					}
				}
            }
            catch (Exception ex)
            {
            }

			return isElementVisible;
		}

		/// <summary>
		/// To check if the main directory index is correct
		/// </summary>
		/// <returns>True if the main directory index is correct</returns>
		private bool MainMenuIndexToCheck()
		{
			if (Parent != null)
				return Parent.Visible;

			return true;
		}
		#endregion Visibility Management

		#region General functions
		/// <summary>
		/// To check if an element is a child of the current element.
		/// </summary>
		/// <param name="element">Element to look for.</param>
		/// <returns>True if the element is a child of the current element.</returns>
		public bool ContainsDescendant(Element element)
		{
			// The direct children are checked first, and then each subtree is searched
			// depth-first.
			if (Children.Contains(element))
				return true;

			foreach (var myChild in Children)
			{
				if (myChild.ContainsDescendant(element))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Research an element by its coordinates.
		/// </summary>
		/// <param name="moduleId">Value read from server module i.e. 15 for 0xF next, 10 for 0xA ...</param>
		/// <param name="tableId">Value read from server module i.e. 792 for 0x318 next, 901 for 0x385 ...</param>
		/// <param name="rowId">Value read from server module i.e. 8 for 0x8 next, 25 for 0x19 ...</param>
		/// <returns>The element to search if exists.</returns>
		public Element FindByAddress(int moduleId, int tableId, int rowId)
		{
			// The search is depth-first and returns the first match, so when addresses repeat,
			// this element or the earlier sibling wins.
			if ((Module == moduleId) && (Table == tableId) && (Row == rowId))
				return this;

			foreach (var myChild in Children)
			{
				Element myResultElt = myChild.FindByAddress(moduleId, tableId, rowId);
				if (myResultElt != null)
					return myResultElt;
			}
			return null;
		}

		/// <summary>
		/// Set an item attribute by its coordinates.
		/// </summary>
		/// <param name="moduleId">Value read from server module i.e. 15 for 0xF next, 10 for 0xA ...</param>
		/// <param name="tableId">Value read from server module i.e. 792 for 0x318 next, 901 for 0x385 ...</param>
		/// <param name="rowId">Value read from server module i.e. 8 for 0x8 next, 25 for 0x19 ...</param>
		/// <param name="value">Value to set if the element to search if exists.</param>
		protected void UpdateAttributeValues(int moduleId, int tableId, int rowId, object value)
		{
			foreach (var myChild in Children)
			{
				if (myChild is AttributeValue)
				{
					if (((AttributeValue)myChild).Table == ResourceReader.ReadInt32(176) || ((AttributeValue)myChild).Table == ResourceReader.ReadInt32(180))
					{
						// The match is tested against the parent of the AttributeValue, cast to
						// ItemAttribute, and not against the AttributeValue itself. This code relies
						// on drive elements of those tables always sitting under an ItemAttribute.
						if (moduleId == ((ItemAttribute)myChild.Parent).Module)
						{
							if (tableId == ((ItemAttribute)myChild.Parent).Table)
							{
								if (rowId == ((ItemAttribute)myChild.Parent).Row)
									((ItemAttribute)myChild.Parent).Value = value;
							}
						}
					}
				}

				// Recursion stops at AttributeValue children, so subtrees below a AttributeValue are
				// never searched.
				if (!(myChild is AttributeValue))
				{
					myChild.UpdateAttributeValues(moduleId, tableId, rowId, value);
				}
			}
		}

		/// <summary>
		/// Displays the siblings items.
		/// </summary>
		protected void WriteAttributeReport()
		{
			foreach (var myChild in Children)
			{
				if (myChild is AttributeValue)
				{
					if (((AttributeValue)myChild).Table == ResourceReader.ReadInt32(184) || ((AttributeValue)myChild).Table == ResourceReader.ReadInt32(188))
					{
						// The array is filled as alternating label and value pieces and
						// concatenated into a single console line per matching attribute.
						object[] myArray = new object[ResourceReader.ReadInt32(192)];
						myArray[ResourceReader.ReadInt32(196)] = StringResources.ReadString(144);
						myArray[ResourceReader.ReadInt32(200)] = ((ItemAttribute)myChild.Parent).Name;
						myArray[ResourceReader.ReadInt32(204)] = StringResources.ReadString(159);
						myArray[ResourceReader.ReadInt32(208)] = Module;
						myArray[ResourceReader.ReadInt32(212)] = StringResources.ReadString(164);
						myArray[ResourceReader.ReadInt32(216)] = Table;
						myArray[ResourceReader.ReadInt32(220)] = StringResources.ReadString(169);
						myArray[ResourceReader.ReadInt32(224)] = Row;
						Console.WriteLine(String.Concat(myArray));
					}
				}

				if (!(myChild is AttributeValue))
					myChild.WriteAttributeReport();
			}
		}

		/// <summary>
		/// Check if the module index of the element is the module index searched.
		/// </summary>
		/// <param name="moduleId">The module index.</param>
		/// <returns>True if the element is found at the module index.</returns>
		public bool BelongsToModule(int moduleId)
		{
			// A match on this element or on any ancestor counts, so a child inherits module
			// membership from the elements above it.
			if(Module != moduleId)
			{
				if(Parent != null)
					return Parent.BelongsToModule(moduleId);
				else
					return false;
			}
			else
				return true;
		}

		/// <summary>
		/// Check if the element or one of its parents is at the given module and table.
		/// </summary>
		/// <param name="moduleId">Module index of the element.</param>
		/// <param name="tableId">Table index of the element.</param>
		/// <returns>True if the element or one of its parents is at the given module and table.</returns>
		public bool HasParentWithModuleTableNumber(int moduleId, int tableId)
		{
			if((Module != moduleId) || (Table != tableId))
			{
				if(Parent != null)
					return Parent.HasParentWithModuleTableNumber(moduleId, tableId);
				else
					return false;
			}
			else
				return true;
		}

		/// <summary>
		/// The definition of the Help Text.
		/// </summary>
		/// <returns> The Help Text as a string.</returns>
		protected string GetHelpText2()
		{
			if(m_drive != null)
			{
				if(m_drive.CommunicationSettings.Info.HasVcxTexts())
				{
					// The id is narrowed to ushort, so a resolved value outside 0..65535 wraps
					// around before the flag test below.
					ushort helpTextId = (ushort)ResolveRevision();
	
					if(helpTextId == 0)
						return null; // By default
					else
					{
						// It is a micro app text
						if((helpTextId & ResourceReader.ReadInt32(244)) != 0)
						{
							IApplicationTextProvider appText = DeviceTextManager.GetApplicationTextProvider(m_drive.CommunicationSettings.Info.MicroVersionInfos.MicroAppId);
							if(appText != null)
								return appText.GetHelpText(helpTextId - ResourceReader.ReadInt32(248));
						}
						else
						{
							ITextProvider commonTextProvider = DeviceTextManager.GeneralTextProvider;
							if(commonTextProvider != null)
								return commonTextProvider.GetHelpText(helpTextId);
						}

					}
				}
			}
			return null;
		}

		/// <summary>
		/// The definition of the Text for Module, Table or Attribute.
		/// </summary>
		/// <returns>The Text as a string.</returns>
		protected string GetDisplayText()
		{
            if(m_drive != null)
			{
				if(m_drive.CommunicationSettings.Info.HasVcxTexts())
				{
					ushort textId = (ushort)ResolveIndex();
					// An id of 0 means no text attribute was found. The text is then looked up by
					// table and row instead: groups use their parent's table and their own
					// position, and other elements use their own table and row.
					if(textId != 0)
					{
						// It is a micro app text
						if((textId & ResourceReader.ReadInt32(252)) != 0)
						{
							IApplicationTextProvider appText = DeviceTextManager.GetApplicationTextProvider(m_drive.CommunicationSettings.Info.MicroVersionInfos.MicroAppId);
							if(appText != null)
								return appText.GetText(textId - ResourceReader.ReadInt32(256));
						}
						else
						{
							ITextProvider commonTextProvider = DeviceTextManager.GeneralTextProvider;
							if(commonTextProvider != null)
								return commonTextProvider.GetText(textId);
						}

					}
					else
					{
						IApplicationTextProvider appText = DeviceTextManager.GetApplicationTextProvider(m_drive.CommunicationSettings.Info.MicroVersionInfos.MicroAppId);
						if(appText != null)
						{
							TextLookup myTableReader = new TextLookup(appText, (int)DeviceTextManager.CurrentLanguage);
							if(this is ItemGroup)
							{
								// A group with no parent gets no table lookup and falls through to
								// null.
								if(Parent != null)
									return myTableReader.GetText(Parent.Table, GetIndexInParent());
							}
							else
							{
								return myTableReader.GetText(Table, Row);
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The definition of the Attribute Text Id.
		/// </summary>
		/// <returns>The Attribute Text Id as an integer.</returns>
		protected int ResolveIndex()
		{
			int index = ResourceReader.ReadInt32(260);
			foreach (var myChild in Children)
			{
				// The first attribute with this name returns at once and wins over the secondary
				// attribute, even when the secondary attribute comes earlier in the list.
				if ((myChild is ItemAttribute) && (((ItemAttribute)myChild).Name.Equals(StringResources.ReadString(174))))
				{
					if (m_drive.CommunicationSettings.SelectedOperatingMode != CommunicationSettings.ConnectionOperatingModes.GlobalModeMultiDrive)
					{
						int myItemValue = ResourceReader.ReadInt32(268);
						// When the value is not a parsable string, TryParse writes 0, so 0 is
						// returned and not the initial value.
						bool tryIntParse = int.TryParse((string)((ItemAttribute)myChild).Value, out myItemValue);
						return myItemValue;
					}
					else if (m_drive.CommunicationSettings.SelectedOperatingMode == CommunicationSettings.ConnectionOperatingModes.GlobalModeMultiDrive)
					{
						// In multi-drive mode the id is taken from the attribute's row and not
						// from its value.
						return myChild.Row;
					}
				}

				if ((myChild is ItemAttribute) && (((ItemAttribute)myChild).Name.Equals(StringResources.ReadString(191))))
				{
					if (m_drive.CommunicationSettings.SelectedOperatingMode != CommunicationSettings.ConnectionOperatingModes.GlobalModeMultiDrive)
					{
						int myItemValue = ResourceReader.ReadInt32(280);
						bool tryIntParse = int.TryParse((string)((ItemAttribute)myChild).Value, out myItemValue);
						// The secondary attribute only sets the fallback index. Later matches
						// overwrite earlier ones, and a primary attribute found later still wins.
						index = myItemValue;
					}
					else if (m_drive.CommunicationSettings.SelectedOperatingMode == CommunicationSettings.ConnectionOperatingModes.GlobalModeMultiDrive)
					{
						index = myChild.Row;
					}
				}
			}
			return index;
		}

		/// <summary>
		/// The definition of the Help Text Id
		/// </summary>
		/// <returns>The Help Text Id as an integer.</returns>
		protected int ResolveRevision()
		{
			foreach (var myChild in Children)
			{
				// The first attribute matching any of the four names decides the help text id, in
				// child order.
				if ((myChild is ItemAttribute) && (
					(((ItemAttribute)myChild).Name.Equals(StringResources.ReadString(200))) ||
					(((ItemAttribute)myChild).Name.Equals(StringResources.ReadString(217))) ||
					(((ItemAttribute)myChild).Name.Equals(StringResources.ReadString(226))) ||
					(((ItemAttribute)myChild).Name.Equals(StringResources.ReadString(251))))) 
				{
					if (m_drive.CommunicationSettings.SelectedOperatingMode != CommunicationSettings.ConnectionOperatingModes.GlobalModeMultiDrive)
					{
						int myItemValue = ResourceReader.ReadInt32(292);
						bool tryIntParse = int.TryParse((string)((ItemAttribute)myChild).Value, out myItemValue);
						return myItemValue;
					}
					else if (m_drive.CommunicationSettings.SelectedOperatingMode == CommunicationSettings.ConnectionOperatingModes.GlobalModeMultiDrive)
					{
						return myChild.Row;
					}
				}
			}
			return (ResourceReader.ReadInt32(300));
		}
		#endregion General functions

		#region Properties
		/// <summary>
		/// Get the SortingIndex.
		/// </summary>
		public SortableIndex SortingIndex
		{
			get
			{
				string mySortingIndex = string.Empty;
				// The key is rebuilt from the tree on every read, so it follows the element's
				// current parent and its position among its siblings.
				GetUIIndex(ref mySortingIndex);
				return new SortableIndex(mySortingIndex);
			}
		}

		/// <summary>
		/// Get the module index.
		/// </summary>
		public int Module
		{
			get { return m_module; }
		}

		/// <summary>
		/// Get the table index.
		/// </summary>
		public int Table
		{
			get { return m_table; }
		}

		/// <summary>
		/// Get the row index.
		/// </summary>
		public int Row
		{
			get { return m_row; }
		}

		/// <summary>
		/// Get/set the parent element.
		/// </summary>
		public Element Parent
		{
			get { return m_parent; }
			set { m_parent = value; }
		}

		/// <summary>
		/// Get the element children.
		/// </summary>
		public List<Element> Children
		{
			get { return m_children; }
		}

		/// <summary>
		/// Get/set the item drive.
		/// </summary>
		public Drive Drive
		{
			get { return m_drive; }
			set { m_drive = value; }
		}

		/// <summary>
		/// Gets or sets the FlashHeaderBaseAddress
		/// </summary>
		public uint? FlashHeaderBaseAddress
		{
			get
			{
				// An unset address is inherited from the nearest ancestor that has one. It is null
				// only when no element up to the root sets it.
				if (!m_FlashHeaderBaseAddress.HasValue)
				{
					if (Parent != null)
						return Parent.FlashHeaderBaseAddress;

					return null;
				}

				return m_FlashHeaderBaseAddress;
			}

			set { m_FlashHeaderBaseAddress = value; }
		}

		/// <summary>
		/// Gets or sets the TableListBaseAddress
		/// </summary>
		public uint? TableListBaseAddress
		{
			get
			{
				if (!m_TableListBaseAddress.HasValue)
				{
					if (Parent != null)
						return Parent.TableListBaseAddress;

					return null;
				}

				return m_TableListBaseAddress;
			}

			set { m_TableListBaseAddress = value; }
		}

		/// <summary>
		/// Gets a value indicating whether HasTableListOrFlashHeaderBaseAddress
		/// </summary>
		public bool HasTableListOrFlashHeaderBaseAddress
		{
			// Only this element's own fields are checked, not the inherited values, so a child
			// that relies on its parent's address reports false.
			get { return m_TableListBaseAddress.HasValue || m_FlashHeaderBaseAddress.HasValue; }
		}

		/// <summary>
		/// Gets a value indicating whether ModuleRootParent
		/// </summary>
		public ItemGroup ModuleRootParent
		{
			get
			{
				if (Parent != null)
				{
					// The module root is the first ItemGroup on the way up whose parent has module
					// 0. The walk starts at this element.
					if ((Parent.Module == 0) && (this is ItemGroup))
						return (ItemGroup)this;


					return Parent.ModuleRootParent;
				}

				return null;
			}
		}

		/// <summary>
		/// Gets or sets the TableListTableCount
		/// </summary>
		public ushort TableListTableCount
		{
			get
			{
				// The count is inherited together with the table list address. A count set on an
				// element that has no address of its own is ignored.
				if (!m_TableListBaseAddress.HasValue)
				{
					if (Parent != null)
						return Parent.TableListTableCount;

					return (ushort)ResourceReader.ReadInt32(312);
				}

				return m_TableListTableCount;
			}

			set { m_TableListTableCount = value; }
		}

		/// <summary>
		/// Gets a value indicating whether IsFirstParent
		/// </summary>
		public bool IsFirstParent
		{
			get
			{
				if (Parent == null)
					return true;


				if (this is ItemGroup)
                {
					// A group that uses NoIndex always counts as a first parent. Otherwise the
					// default-name, table and platform test decides.
					if (m_NoIndexUsed)
						return true;

					// An empty DefaultName never qualifies, because the comparison is with
					// string.Empty.
					if (((ItemGroup)this).DefaultName != string.Empty &&
						((ItemGroup)this).Table == 32000 &&
						this.Drive.CommunicationSettings.Info.Model != DriveModel.Mondeo)
                    {
						return true;
                    }
                }

				return false;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether NoIndex is used
		/// </summary>
		public bool NoIndex
		{
			get
			{
				return m_NoIndexUsed;
			}

			set
			{
				m_NoIndexUsed = value;
			}
		}

		#endregion Properties

		#region Abstract methods
		/// <summary>
		/// Abstract method checking the relation with another element.
		/// </summary>
		/// <param name="child">An element.</param>
		/// <returns>True if the element is related to the given element.</returns>
		public abstract bool AddElement(Element child);

		/// <summary>
		/// Abstract method applying operations to the element.
		/// </summary>
		/// <param name="operations">Operations to apply.</param>
		public abstract void Traverse(ITreeFillListener listener);

		/// <summary>
		/// Abstract method for element position.
		/// </summary>
		/// <returns>The position of the element.</returns>
		public abstract int GetIndexInParent();
		#endregion Abstract methods
	}
}
