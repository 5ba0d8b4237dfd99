using System;

namespace App
{
	/// <summary>
	/// Header of the flash program file : contains global and specific info about the following Flash Sequence
	/// </summary>
	public class StackEntry
	{
		#region Private members
		
		/// <summary>
		/// Pair of Data received from the EMI Target: Node, Data
		/// </summary>
		private GalbeVan.Item target;

		/// <summary>
		/// Expected value of Data: stored in the flash loader program file
		/// </summary>
		private object state;
		
		#endregion Private members
		
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="node">Pair of Data received from the EMI Target: Node, Data</param>
		/// <param name="Expected">Expected value of the Data</param>
		public StackEntry(GalbeVan.Item node, object Expected)
		{
			// Null for either argument throws at construction, so Target and State are never null
			// afterwards.
			if(node != null)
				this.target = node;
			else
				throw new Exception("The binary file header data item is null");

			if(Expected != null)
				this.state = Expected;
			else
				throw new Exception("The binary file header data expected value is null");
		}

		#endregion Constructors

		#region Public Property

		/// <summary>
		/// Pair of Data received from the EMI Target: Node, Data
		/// </summary>
		public GalbeVan.Item Target
		{
			get { return this.target; }
		}
		
		/// <summary>
		/// Expected value of Data: stored in the flash loader program file
		/// </summary>
		public object State
		{
			get { return this.state; }
		}

		#endregion Public Property
	}
}
