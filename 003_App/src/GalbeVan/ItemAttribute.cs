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
		/// Adopts only DriveElement children: sets their parent and adds them. Any other child is
		/// not attached, and the result only reports whether it already has a parent.
		/// </summary>
		public override bool IsRelatedTo(Element child)
		{
		    if (child is DriveElement)
		    {
		        child.Parent = this;
		        m_children.Add(child);
		        return child.Parent != null;
		    }
		    return child.Parent != null;
		}
        public override void Accept(IItemGroupOperations operations)
        {
        }
		public override int GetPosition()
		{
			return 0;
		}
		public DriveElement FindChildByName( string name )
		{
			DriveElement match = null;
			
			foreach( Element c in m_children)
			{
				// Assumes every child is a DriveElement; the first child whose label matches wins,
				// and the result is null when none match.
				if( ((DriveElement)c).Label.Equals(name))
				{
					match = (DriveElement)c;
					break;
				}
			}
			
			return match;
		}
		public void SetLocation( Int32 module, Int32 table, Int32 row )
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
					if ( Name.Contains(Table1.USR_OP_PAR_1_IN) )
						owner.RefreshAndNotifyUI( Table1.USR_OP_PAR_1_IN );
					else if ( Name.Contains(Table1.USR_OP_PAR_2_OF) )
						owner.RefreshAndNotifyUI( Table1.USR_OP_PAR_2_IN );
					else if ( Name.Equals(Table1.COMMENT_1) || Name.Equals(Table1.COMMENT_2) )
					{
						owner.RefreshAndNotifyUI(Table1.COMMENT_1);
						owner.RefreshAndNotifyUI(Table1.COMMENT_2);
					}
					else
						owner.RefreshAndNotifyUI( Name );
				}
			}
		}
		public Int32 Type {
			get { 
                // Falls back to the passive type when no type child exists.
                if(FindChildByName(Table1.TYPE)!= null)
                {
                    DriveElement e = FindChildByName(Table1.TYPE);
                    return Convert.ToInt32(e.Value);
                }
                return Table1.TYPE_PASSIVE; 
            }
        }
	}
}
