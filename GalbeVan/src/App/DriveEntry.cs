using System;
using FileHandler;
using FileHandler.DCTArchiveFile.DTO;

namespace App
{
	public class DriveEntry : SettingNode
	{
		#region Fields
		/// <summary>
		/// Module/Drive/Device information
		/// </summary>
		private DriveInfoType _ModuleType;

		// Stores the system module attributes.
		private string systemModuleAttributes;

		/// <summary>
		/// Connection to Drive
		/// </summary>
		private DriveVariable desMTR;

		/// <summary>
		/// Stores the status to update the Module Attributes.
		/// </summary>
		private bool updateSCR;

		/// <summary>
		/// Module information read status
		/// </summary>
		private bool isReady;

		/// <summary>
		/// Module information read failed or not
		/// </summary>
		private bool readFail;

		/// <summary>
		/// Chains to the full constructor with no drive connection, so IsReady keeps its default
		/// and is only changed later by Value or FailedToRead.
		/// </summary>
		public DriveEntry(DriveInfoType moduleType, string mdlName, string mdlAttributes, string sysAttributes, bool scr) : this(moduleType, mdlName, mdlAttributes, sysAttributes, null, scr) { }

		public DriveEntry(DriveInfoType moduleType, string mdlName, string mdlAttributes, string sysAttributes, DriveVariable mtr, bool scr)
			: base(mdlName, mdlAttributes)
		{
			systemModuleAttributes = string.Empty;

			this._ModuleType = moduleType;
			this.systemModuleAttributes = sysAttributes;
			this.desMTR = mtr;
			this.updateSCR = scr;

			// Ready state is taken from the connection only when it is a MotorRecord whose Status
			// is at or below the resource threshold; any other connection leaves IsReady at its
			// default.
			if (mtr != null)
			{
				if (mtr is MotorRecord)
				{
					if (mtr.Status <= ResourceReader.ReadInt32(7837))
					{
						isReady = ResourceReader.ReadInt32(7841) != 0;
					}
				}
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Module/Drive/Device attributes which should be shown to user
		/// </summary>
		public override string Value
		{
			set
			{
				// Setting the attributes also resets the ready flag from a resource value, so a
				// new Value and the ready state change together.
				isReady = ResourceReader.ReadInt32(7825) != 0;
				systemModuleAttributes = value;
				OnPropertyChanged(StringResources.ReadString(5278));
			}
			get
			{
				return systemModuleAttributes;
			}
		}

		public DriveInfoType Type
		{
			get
			{
				return _ModuleType;
			}
		}

		public DriveVariable MTR
		{
			get
			{
				return desMTR;
			}
		}

		public bool Update
		{
			get
			{
				return updateSCR;
			}
		}

		/// <summary>
		/// Property to check if drive information was read.
		/// </summary>
		public bool IsReady
		{
			get
			{
				return isReady;
			}
		}

		/// <summary>
		/// Property to check if reading the drive information failed.
		/// </summary>
		public bool FailedToRead
		{
			set
			{
				// Failure clears the stored attributes, which makes Value null or empty; the
				// getter then reports a resource-defined result instead of readFail.
				isReady = ResourceReader.ReadInt32(7829) != 0;
				readFail = value;
				if (readFail)
				{
					// If failed then clear the content
					systemModuleAttributes = null;
				}
				OnPropertyChanged(StringResources.ReadString(9535));
			}
			get
			{
				// An empty or null Value overrides readFail, so the getter can differ from the
				// last value set.
				if (string.IsNullOrEmpty(Value))
					return ResourceReader.ReadInt32(7833) != 0;
				return readFail;
			}
		}
		#endregion
	}
}
