/*
 * Plain data record for one fault. ToString shows ID, Code and Name but leaves out Type.
 */
using System;

namespace GalbeVan
{
	public class FaultDescription
	{
		public int ID { get; set; }

		public UInt16 Code { get; set; }

		public Int16 Type { get; set; }

		public String Name { get; set; }

		public override string ToString()
		{
			return ID.ToString() + " - " + Code.ToString() + " - " + Name;
		}
	}
}
