using System.Collections.ObjectModel;
using GalbeVan;

namespace App
{
	/// <summary>
	/// Drive List
	/// </summary>
	public class DriveListHolder
	{
		/// <summary>
		/// List of drives
		/// </summary>
		private ObservableCollection<Drive> drives;

		/// <summary>
		/// Default constructor
		/// </summary>
		public DriveListHolder()
		{
			// The collection is created once and never replaced, so bindings to Drives keep seeing
			// the same instance.
			drives = new ObservableCollection<Drive>();
		}

		/// <summary>
		/// Property to return the drive list
		/// </summary>
		public ObservableCollection<Drive> Drives
		{
			get
			{
				return drives;
			}
		}
	}
}
