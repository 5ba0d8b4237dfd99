using System;
using GalbeVan;

namespace App
{
    /// <summary>
    /// A parameter element bound to one drive, index, sub-index and bit, carrying a display name
    /// and a value of any type.
    /// </summary>
    public class DriveElement : Element
    {
        private string  m_name;            // Name of the Element (IND)
        private object m_value;

        /// <summary>
		/// Parameter constructor for a parameter within a drive.
        /// This function set some init settings
		/// </summary>
        public DriveElement(Drive drive, int index, int subIndex, int bit, string name, object value)
            : base(drive, index, subIndex, bit)
		{
            m_name = name;
            m_value = value;
       }


        public override bool IsRelatedTo(Element other)
        {
            // Relationship checks between parameter elements are not supported; any call throws.
            throw new Exception(StringResources.ReadString(275));
        }

        /// <summary>
        /// Visitors are ignored, so this element takes no part in group operations.
        /// </summary>
        public override void Accept(IItemGroupOperations operations)
        {
        }

        public override int GetPosition()
        {
            return ResourceReader.ReadInt32(356);
        }

        public object Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
            }
        }

        /// <summary>
        /// Read-only; the name is fixed when the element is built.
        /// </summary>
        public string Label   // Name of the Element (IND)
        {
            get
            {
                return m_name;   
            }
        }
    }
}
