/*
 * Pairs a parameter name with its value, both kept as strings, for the parameter lists of devices
 * and modules.
 */
namespace App.Drives
{
	public class ProjectParameter
	{
		#region Members

		#region Properties

		private string _Name;
		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}

		private string _Value;
		public string Value
		{
			get { return _Value; }
			set { _Value = value; }
		}
		#endregion
		#endregion

		/// <summary>
		/// Constructor of DCT_Parameter.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public ProjectParameter(string name, string value)
		{
			// Assigns through the property setters, so null is accepted for either argument.
			Name = name;
			Value = value;
		}
	}
}
