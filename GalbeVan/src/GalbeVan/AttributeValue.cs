/*
 * A leaf of the element tree that holds one named value for a drive position given by module,
 * table and row. It refuses children, does nothing on traversal and always reports index 0 in its
 * parent.
 */
using System;

namespace GalbeVan
{
    public class AttributeValue : Element
	{
		#region private members
		private string m_name;
		private object m_value;
		#endregion

		public AttributeValue(Drive drive, int module, int table, int row,
			string name, object value)
			: base(drive, module, table, row)
		{
			m_name = name;
			m_value = value;
		}

		public override bool AddElement(Element element)
		{
			throw new Exception("Hey! Don't add anything to leaf!");
		}

		public override void Traverse(ITreeFillListener listener)
		{
		}

		#region public methods
		public override int GetIndexInParent()
		{
			return 0;
		}
		#endregion

		#region public properties
		public object Value
		{
			// Value can be replaced after construction; Name is fixed by the constructor.
			set { m_value = value; }
			get { return m_value; }
		}

		public string Name
		{
			get { return m_name; }
		}	
		#endregion
	}	
}
