/*
 * Holds a settable list of DataTableEntry items.
 */
namespace Core 
{
	using System.Collections.Generic;

    public class InfoCollection
	{
        /// <summary>
        /// Stays null until assigned; the constructor does not create a list.
        /// </summary>
        private List<DataTableEntry> infos;

        public InfoCollection()
        { 

        }

        public List<DataTableEntry> Infos {
            get { return infos; }
            set { infos = value; }
        }
	}
}
