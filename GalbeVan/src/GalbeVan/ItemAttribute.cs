using System;
using App;

namespace GalbeVan
{
	[Serializable]
	public class ItemAttribute : Element
	{
		string m_name;
		Object m_value = 0;
		public ItemAttribute(Drive drive, Int32 module, Int32 table, Int32 row, String name )
			: base (drive, module, table, row )
		{
			m_name = name;
		}
		/// <summary>
		/// Adopts only AttributeValue children: sets their parent and adds them. Any other child is
		/// not attached, and the result only reports whether it already has a parent.
		/// </summary>
		public override bool AddElement(Element child)
		{
		    if (child is AttributeValue)
		    {
		        child.Parent = this;
		        m_children.Add(child);
		        return child.Parent != null;
		    }
		    return child.Parent != null;
		}
        public override void Traverse(ITreeFillListener listener)
        {
        }
		public override int GetIndexInParent()
		{
			return 0;
		}
		public AttributeValue FindChildByName( string name )
		{
			AttributeValue match = null;
			
			foreach( Element c in m_children)
			{
				// Assumes every child is an AttributeValue; the first child whose name matches wins,
				// and the result is null when none match.
				if( ((AttributeValue)c).Name.Equals(name))
				{
					match = (AttributeValue)c;
					break;
				}
			}
			
			return match;
		}
		public void SetMTR( Int32 module, Int32 table, Int32 row )
		{
			m_module = module;
			m_table = table;
			m_row = row;
		}
		public bool IsTargetRow()
		{
		    // True only for the single location module 0, table 1, row 2014.
		    return Module == 0 && Table == 1 && Row == 2014;
        }
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}
		public Object Value
		{
			get { return m_value; }
			set 
			{ 
				m_value = value;
				// The value is stored even without an Item parent; the owner is told only when it
				// is an Item.
				Item owner = Parent as Item; 
				if( owner != null )
				{
					if ( Name.Contains(Item.TABLE_COLUMN_NAME_VAR) )
						owner.RefreshAndNotifyUI( "ItemFormattedValue" );
					else if ( Name.Contains(Item.TABLE_COLUMN_NAME_DEFAULT) )
						owner.RefreshAndNotifyUI( "ItemFormattedDefault" );
					else if ( Name.Equals(Item.TABLE_COLUMN_NAME_MIN) || Name.Equals(Item.TABLE_COLUMN_NAME_MAX) )
					{
						owner.RefreshAndNotifyUI("ItemMin");
						owner.RefreshAndNotifyUI("ItemMax");
					}
					else
						owner.RefreshAndNotifyUI( Name );
				}
			}
		}
		public Int32 Type {
			get { 
                // Falls back to no IEC type when no type child exists.
                if(FindChildByName(Item.ATTRIBUTE_NAME_TYPE)!= null)
                {
                    AttributeValue e = FindChildByName(Item.ATTRIBUTE_NAME_TYPE);
                    return Convert.ToInt32(e.Value);
                }
                return Item.IEC_TYPE_NONE; 
            }
        }
	}
}
