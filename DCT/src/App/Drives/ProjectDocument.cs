/*
 * Top of the data tree for one PLC configuration: document-level settings held as strings, plus a
 * list of Subsystem entries that hold devices, which in turn hold modules and parameters. Every
 * property is a plain getter and setter with no checks or defaults, so strings and lists stay null
 * until a caller assigns them. Any loader or writer decides their format.
 */
using System.Collections.Generic;

namespace App.Drives
{
	public class ProjectDocument // PROJECT INFO
	{
		#region Members

		#region Properties

		private string _DocumentInfoVersion;
		public string DocumentInfoVersion
		{
			get { return _DocumentInfoVersion; }
			set { _DocumentInfoVersion = value; }
		}

		private string _ConformanceClass;
		public string ConformanceClass
		{
			get { return _ConformanceClass; }
			set { _ConformanceClass = value; }
		}

		/// <summary>
		/// Starts as null, so null and an empty list are different states that readers must each
		/// handle.
		/// </summary>
		private List<string> _OptionalFeatures;
		/// <summary>
		/// List of optional features (CIP etc.).  
		/// </summary>
		public List<string> OptionalFeatures
		{
			get { return _OptionalFeatures; }
			set { _OptionalFeatures = value; }
		}

		private string _CurrentLanguage;
		public string CurrentLanguage
		{
			get { return _CurrentLanguage; }
			set { _CurrentLanguage = value; }
		}

		private string _SelectedEntryPoint;
		public string SelectedEntryPoint
		{
			get { return _SelectedEntryPoint; }
			set { _SelectedEntryPoint = value; }
		}

		private string _CommServerProgID;
		public string CommServerProgID
		{
			get { return _CommServerProgID; }
			set { _CommServerProgID = value; }
		}

		private string _ProjectRelatedPath;
		public string ProjectRelatedPath
		{
			get { return _ProjectRelatedPath; }
			set { _ProjectRelatedPath = value; }
		}

		private string _PlcID;
		public string PlcID
		{
			get { return _PlcID; }
			set { _PlcID = value; }
		}

		private string _PlcName;
		public string PlcName
		{
			get { return _PlcName; }
			set { _PlcName = value; }
		}

		private string _SchemaPath;
		public string SchemaPath
		{
			get { return _SchemaPath; }
			set { _SchemaPath = value; }
		}

		private string _DisplayNameES;
		public string DisplayNameES
		{
			get { return _DisplayNameES; }
			set { _DisplayNameES = value; }
		}


		/// <summary>
		/// Each entry is a separate subsystem section of this configuration; assigning a new list
		/// replaces the whole set rather than merging with it.
		/// </summary>
		private List<Subsystem> _SubsystemList;
		/// <summary>
		/// List of subsystem sections for one PLC configuration
		/// </summary>
		public List<Subsystem> SubsystemList
		{
			get { return _SubsystemList; }
			set { _SubsystemList = value; }
		}
		#endregion

		#endregion
	}
}
