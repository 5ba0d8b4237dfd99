/*
 * Groups devices under one subsystem of a ProjectDocument, identified by an id, a name and a bus
 * category, all free strings with no checks.
 */
using System.Collections.Generic;

namespace App.Drives
{
	public class Subsystem
	{
		#region Members
		#region Properties

		private string _Id;
		public string Id
		{
			get { return _Id; }
			set { _Id = value; }
		}

		private string _Name;
		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}

		private string _BusCategory;
		public string BusCategory
		{
			get { return _BusCategory; }
			set { _BusCategory = value; }
		}

		/// <summary>
		/// Null until assigned, so iterate it only after the list has been set.
		/// </summary>
		private List<Device> _DeviceList;
		/// <summary>
		/// List of devices in a group or the same type
		/// </summary>
		public List<Device> DeviceList
		{
			get { return _DeviceList; }
			set { _DeviceList = value; }
		}

		#endregion

		#endregion
	}
}
