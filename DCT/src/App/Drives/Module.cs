/*
 * Describes one module as mutable properties, with its own parameters and a nested list of child
 * modules, so modules form a tree below a Device.
 */
using System.Collections.Generic;

namespace App.Drives
{
	public class Module
	{
		#region Members

		#region Properties

		private bool _IsSubModule;
		public bool IsSubModule
		{
			get { return _IsSubModule; }
			set { _IsSubModule = value; }
		}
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

		private string _ModuleReference;
		public string ModuleReference
		{
			get { return _ModuleReference; }
			set { _ModuleReference = value; }
		}

		private List<ProjectParameter> _ParameterList;
		public List<ProjectParameter> ParameterList
		{
			get { return _ParameterList; }
			set { _ParameterList = value; }
		}
		
		/// <summary>
		/// Null until assigned; IsSubModule is a separate flag and is not derived from whether a
		/// module sits in another module's list, so callers keep the two consistent.
		/// </summary>
		private List<Module> _SubModuleList;
		public List<Module> SubModuleList
		{
			get { return _SubModuleList; }
			set { _SubModuleList = value; }
		}
		#endregion

		#endregion
	}
}
