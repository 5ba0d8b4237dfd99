/*
 * Models a node of the drive parameter tree that holds items, nested groups and attribute
 * children, and derives its display name, help text and loaded state from those children. Children
 * are attached through AddElement, which sets their parent, raises NewChild and, when a name
 * attribute arrives, reports a UIText change through PropertyChanged. FindGroup, FindFirstGroup
 * and FindFirstItem walk the children depth-first in list order, recursing into nested groups. The
 * name comes from display text, a text provider, the name attribute or a stored name. The loaded
 * state offered to the UI combines this group's own flag with the flags of every nested group
 * below it.
 */
using System;
using System.Collections.Generic;
using FileHandler;
using GalbeVan.DeviceTexts;
using System.Data;
using System.ComponentModel;

namespace GalbeVan
{
	[Serializable]
	public class ItemGroup : Element , INotifyPropertyChanged
	{
        public delegate void ChildAddedHandler(ItemGroup sender, Element child);
        /// <summary>
        /// Raised after the child is attached, so handlers already see the child's Parent set to
        /// this group.
        /// </summary>
        public event ChildAddedHandler NewChild;
		/// <summary>
		/// Backs GroupLoadedFromDrive; starts false for a new group.
		/// </summary>
		bool m_groupLoaded;
		public ItemGroup(Drive drive, Int32 module, Int32 table, Int32 row)
			: base( drive, module, table, row )
		{
			m_groupLoaded = false;
			// An empty stored name makes GetName fall back to display text or the name attribute.
			m_name = string.Empty;
		}
        public DataTable DataTable { get; set; }
		/// <summary>
		/// Lists an element here without taking it from its own parent, as a copy to drag or
		/// save keeps the items of the tree it comes from.
		/// </summary>
	    public bool AddDragDropItem(Element child)
		{
			m_children.Add(child);
			return child.Parent != null;
		}
		public override bool AddElement(Element child)
		{
			// Only attributes, items and groups are adopted; any other element is left unattached,
			// and the result only reports whether it already has a parent.
			if( child is ItemAttribute || child is Item || child is ItemGroup )
			{
				child.Parent = this;
				m_children.Add(child);
				if( NewChild != null )
				{
					NewChild(this, child );
				}
				// Adding the name attribute changes GroupName, so UIText listeners are told to
				// re-read it.
				if( child is ItemAttribute )
				{
					if( ((ItemAttribute)child).Name.Equals(Item.TABLE_COLUMN_NAME_NAME) )
						RefreshAndNotifyUI( "UIText" );
				}
				return child.Parent != null;
			}
			return child.Parent != null;
		}
        public override void Traverse(ITreeFillListener listener)
        {
            // Passes the parent only when it is itself a group, otherwise null, so the listener
            // can place this group before its children are reported.
            listener.AddItemGroup(Parent as ItemGroup, this);
            // The count is read once, so children added while the listener runs are not visited in
            // this pass.
            for (int i = 0, Count = m_children.Count; i < Count; i+=((int)ExecuteType.NextItem))
            {
                m_children[i].Traverse(listener);
            }
        }
        public override int GetIndexInParent()
		{
	        if (IsFirstParent)
	            return ((int)ExecuteType.Reset);
	        // Scans the parent's children and counts only Item and ItemGroup siblings, so
	        // attribute siblings do not shift the index; the count includes this group when it is
	        // reached.
	        int groupChildIndex = ((int)ExecuteType.Reset);
	        int paramIndex = ((int)ExecuteType.NextItem);
	        while (paramIndex < Parent.Children.Count)
	        {
	            Element element = Parent.Children[paramIndex];
	            if (element is Item || element is ItemGroup )
	                groupChildIndex+=((int)ExecuteType.NextItem);
	            if (element == this)
	                return groupChildIndex;
	            paramIndex++;
	        }
	        // Reached only when this group is not among the scanned children of its parent.
	        return ((int)ExecuteType.NextItem);
		}
		string m_name;

		/// <summary>Marks the start of a group's short name and closes its path description.</summary>
		private const string GROUP_SHORT_NAME_SEPARATOR = "";
		private const string WRAPPER_CHARACTERS_RIGHT = " ";

		public string DefaultName
		{
			get { return m_name; }
			set { m_name = value; }
		}
	    public string UIText
		{
			get
			{				
				String Desc = String.Empty;
				String ShortName = String.Empty;
				// HasPathFlag fills Desc through the ref argument; only Desc is used here.
				bool ShortDesc = HasPathFlag(ref Desc );

				if (Desc != String.Empty)
				{
					// With a description the text is separator, description, a space, then the
					// group name; without one the description and space are dropped.
					ShortName = GROUP_SHORT_NAME_SEPARATOR + Desc + WRAPPER_CHARACTERS_RIGHT + GroupName;
				}
				else
				{
					ShortName = GROUP_SHORT_NAME_SEPARATOR + GroupName;
				}

				return ShortName;
			}
		}
		public string GroupName
		{
			get { return GetName(); }
		}
        public string GroupHelp
        {
            get {

                // Looks for the help attribute, then its text value child; the first match is
                // returned and null means the group has no help text.
                foreach (Element ele in Children)
                {
                    if (ele is ItemAttribute)
                    {
                        if (((ItemAttribute)ele).Name.Equals(Item.TABLE_COLUMN_NAME_HELP))
                        {
                            foreach (Element expression in ((ItemAttribute)ele).Children)
                            {
                                if (expression is AttributeValue)
                                {
                                    if (((AttributeValue)expression).Name.Equals(Item.TABLE_COLUMN_NAME_TEXT))
                                    {
                                        return (String)((AttributeValue)expression).Value;
                                    }
                                }
                            }
                        }

                    }                    
                }
                return null;
            }
        }
		/// <summary>
		/// Lookup order: display text for indexed groups, then the stored name, then the name
		/// attribute. The application text provider for module 0, table 1
		/// wins over the attribute child.
		/// </summary>
		private string GetName()
		{
			string Value = "";
			// The stored name is the fallback result when no attribute text replaces it.
			if( m_name != string.Empty )
				Value = m_name;

			if( !NoIndex )
			{
				// Display text is used only for indexed groups; when it is missing and the drive
				// includes module and table values, the stored name is returned without consulting
				// the attributes.
				if( GetDisplayText() != null )
				{
					return GetDisplayText();
				}
				else
				{
					if( m_drive != null && m_drive.CommunicationSettings.IncludeModuleTableValues )
						return Value;
				}
			}
			foreach (Element e in m_children)
			{
			    ItemAttribute Attribute = e as ItemAttribute;
			    if (Attribute != null)
			    {
                    // Only the first name attribute is considered, because both paths below end
                    // the loop.
                    if (Attribute.Name.Equals(Item.TABLE_COLUMN_NAME_NAME))
			        {
                        if (DeviceTextManager.UseAppLanguageWithDrive)
                        {
                            ITextProvider provider = DeviceTextManager.GeneralTextProvider;
                            // Provider text is tried only for an attribute with a nonzero row at
                            // module 0, table 1; a null result falls through to the attribute's
                            // own text.
                            if (provider != null && Attribute.Row != 0)
                            {
                                if (Attribute.Module == 0 && Attribute.Table == 1)
                                {
                                    string strResourseName = provider.GetText(Attribute.Row);
                                    if (strResourseName != null)
                                    {
                                        return strResourseName;
                                    }
                                }
                            }
                        }
			            ItemAttribute NameAttribute = ((ItemAttribute) e);
                        AttributeValue Child = NameAttribute.FindChildByName(Item.TABLE_COLUMN_NAME_TEXT);
			            // Without a text child the stored name stays as the result.
			            if (Child == null)
			                break;
			            Value = (String) Child.Value;
			            break;
			        }
			    }
			}
			return Value;
		}
		public void ReplaceVars( Int32 module, Int32 table, Int32 row, Object newValue )
		{
			// Passes the module, table and row straight to the shared attribute update.
			UpdateAttributeValues(module, table, row, newValue);
		}
		public ItemGroup FindFirstGroup()
		{
			// Depth-first: this group wins when its loaded flag is set, otherwise the first nested
			// group whose search succeeds; null when none is flagged.
			if( HasGroupFlag() )
				return this;
			List<Element> nestedGroups;
			
			nestedGroups = Children;
			
			foreach (Element group in nestedGroups.FindAll(e => e is ItemGroup))
			{
				ItemGroup matchingGroup = ((ItemGroup)group).FindFirstGroup();
				
				if (matchingGroup != null)
				{
					return matchingGroup;
				}
			}
			
			return null;
		}
		/// <summary>
		/// The first group at the given module and table: this group, else the first found
		/// depth-first among the nested groups; null when there is none.
		/// </summary>
		public ItemGroup FindGroup(int module, int table)
		{
			if (Module == module && Table == table)
				return this;
			foreach (Element element in Children)
			{
				ItemGroup group = element as ItemGroup;
				if (group == null)
					continue;
				ItemGroup found = group.FindGroup(module, table);
				if (found != null)
					return found;
			}
			return null;
		}

		public bool ContainsElement( Element elem )
		{
			foreach( Element E in Children )
			{
				// Compares module, table and row, not references, so a different object with the
				// same coordinates counts as contained.
				if( elem.Module == E.Module && elem.Table == E.Table && elem.Row == E.Row )
					return true;
			}
			return false;
		}
		public void Reload()
		{
			WriteAttributeReport();
		}
		public bool GroupLoadedFromDrive
		{
			get { return m_groupLoaded; }
			set { m_groupLoaded = value;
					// The UI property aggregates nested groups, so its listeners are told whenever
					// this flag changes.
					RefreshAndNotifyUI("GroupLoadedFromDriveUI");
				}
		}

	    public bool GroupLoadedFromDriveUI
	    {
			get 
			{
			    return GetGroupLoadedFromDrive(this);
			}
	    }

		public Item FindFirstItem()
		{
			Item retVal = null;
			// Items that are not loaded are skipped, but nested groups are still searched in
			// order; the result stays null when nothing loaded is found.
			foreach( Element item in Children )
			{
				if (item is Item)
				{
					if( ((Item)item).IsLoaded() )
						return (Item)item;
				}
				if( item is ItemGroup )
				{
					Item it = ((ItemGroup)item).FindFirstItem();
					if( it != null )
						return it;
				}
			}
			return retVal;
		}
		public bool HasVisibleChildren()
		{
			return HasVisibleChildren(false, false);
		}
		public bool HasVisibleChildren(bool isServiceView, bool showReadOnly)
		{
		    // Looks only at direct Item children; nested groups never make this true on their own.
		    var Count = Children.Count;
		    for (int i = ((int)ExecuteType.Reset); i < Count; i+=((int)ExecuteType.NextItem))
			{
				Element elem = Children[i];
				Item item = elem as Item;
				if (item != null)
				{
					Item elempr = item;
					// A visible item counts unless it is a service parameter outside the service
					// view, or read-only while read-only items are hidden.
					if ((!elempr.IsServiceParameter() || isServiceView) &&
						(!elempr.IsReadOnlyParameter() || showReadOnly) &&
						elem.Visible)
							return true;
				}
			}
			return false;
		}
		public bool HasGroupFlag()
		{
		    try
		    {
		        // Locks the children list while scanning it for the attributes column.
		        lock (Children)
		        {
			        foreach (Element element in Children)
			        {
				        ItemAttribute ie = element as ItemAttribute;
				
				        if (ie != null)
				        {
					        if (ie.Name.Equals( Item.TABLE_COLUMN_NAME_ATTRIBUTES ))
					        {
					            int int32 = 0;
					            // The value is parsed from its text and tested for the loaded bit;
					            // a value of 0, the attribute default, parses but has no bits set
					            // and gives false.
					            if (int.TryParse(ie.Value.ToString(), out int32) && (int32 & Item.ATTRIBUTE_LOADED) != 0)
					            {
					                return true;
					            }
					        }
				        }
			        }
		        }
		    }
		    catch (Exception )
		    {
		    }
			
			// Also reached when reading the value throws, since the exception is swallowed.
			return false;
		}
		public event PropertyChangedEventHandler PropertyChanged;
		private void RefreshAndNotifyUI(string propertyName)
		{
			if( PropertyChanged != null )
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		bool GetGroupLoadedFromDrive( ItemGroup group )
		{
			// Every nested group, recursively, must be loaded; a group with no nested groups
			// reports just its own flag.
			foreach (Element element in group.Children.FindAll(e => e is ItemGroup))
			{
				if((!GetGroupLoadedFromDrive((ItemGroup)element)))
				{
					return false;
				}
			}
			
			return group.GroupLoadedFromDrive;
		}
	}
}
