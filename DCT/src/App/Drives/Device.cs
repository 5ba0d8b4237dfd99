/*
 * Holds one device as plain mutable properties with no validation: a name, a selection flag, two
 * reference strings, its name/value parameters and its modules. Subsystem keeps a list of these,
 * and each Module can hold further modules.
 */
using System.Collections.Generic;

namespace App.Drives
{
	public class Device // DEVICE
	{
		// DEVICE DEFINITION
		#region Properties

		private string _Name;
		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}

		private bool _IsSelected;
		public bool IsSelected
		{
			get { return _IsSelected; }
			set { _IsSelected = value; }
		}

		private string _DeviceReference;
		public string DeviceReference
		{
			get { return _DeviceReference; }
			set { _DeviceReference = value; }
		}

		private string _DeviceCommReference;
		public string DeviceCommReference
		{
			get { return _DeviceCommReference; }
			set { _DeviceCommReference = value; }
		}

		/// <summary>
		/// Null until assigned; the setter keeps the caller's list object itself, so later changes
		/// to that list show up here.
		/// </summary>
		private List<ProjectParameter> _ParameterList;
		/// <summary>
		/// List of device parameters
		/// </summary>
		public List<ProjectParameter> ParameterList
		{
			get { return _ParameterList; }
			set { _ParameterList = value; }
		}

		private List<Module> _ModuleList;
		/// <summary>
		/// List of modules for Device
		/// </summary>
		public List<Module> ModuleList
		{
			get { return _ModuleList; }
			set { _ModuleList = value; }
		}



		#endregion
	}
}
