using System;
using System.Collections.Generic;

namespace App
{
	/// <summary>
	/// Class to maintain a split index and compare it for order.
	/// </summary>
	public class IndexKey : IComparable
	{
		#region Private_Fields
		private string pIndex;
		private IList<int> pSplitIndex;
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor used to parse string Index.
		/// </summary>
		public IndexKey(string index)
		{
			this.Index = index;
			try
			{
				// Split index parts are converted to int; any part that fails conversion throws
				// and sends the key to the fallback index below.
				SplitIndex = ParseString<int>(Index, StringResources.ReadString(1));

			}
			catch
			{
				// The fallback string is parsed without a guard, so it must itself convert cleanly
				// or the constructor throws.
				Index = StringResources.ReadString(369);
				SplitIndex = ParseString<int>(Index, StringResources.ReadString(1));
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Index of the table.
		/// </summary>
		public string Index
		{
			get
			{
				return this.pIndex;
			}

			private set
			{
				this.pIndex = value;
			}
		}

		/// <summary>
		///  Index split at its separator.
		/// </summary>
		internal IList<int> SplitIndex
		{
			get
			{
				return pSplitIndex;
			}

			private set
			{
				pSplitIndex = value;
			}
		}
		#endregion

		#region Private_Methods
		private List<T> ParseString<T>(string list, string c)
		{
			string[] suffixes = new string[] { c };
			string[] items = list.Split(suffixes, (StringSplitOptions)ResourceReader.ReadInt32(7873));

			List<T> newList = new List<T>();
			foreach (string str in items)
			{
				newList.Add((T)Convert.ChangeType(str, typeof(T)));
			}
			return newList;
		}

		/// <summary>
		/// Padding mutates both keys' SplitIndex lists in place, so after a comparison the shorter
		/// key stays lengthened for later comparisons.
		/// </summary>
		private int CompareIndices(IList<int> SplitIndex, IList<int> OtherSplitIndex)
		{
			while (SplitIndex.Count < OtherSplitIndex.Count)
			{
				SplitIndex.Add(ResourceReader.ReadInt32(7885));
			}
			while (OtherSplitIndex.Count < SplitIndex.Count)
			{
				OtherSplitIndex.Add(ResourceReader.ReadInt32(7889));
			}
			// Parts are compared in order and the first difference decides; equal parts all the
			// way give the resource-defined equal result.
			for (int i = ResourceReader.ReadInt32(7893); i < SplitIndex.Count; i += ResourceReader.ReadInt32(7905))
			{
				if (SplitIndex[i] > OtherSplitIndex[i])
				{
					return ResourceReader.ReadInt32(7897);
				}
				else if (OtherSplitIndex[i] > SplitIndex[i])
				{
					return ResourceReader.ReadInt32(7901);
				}
			}
			return ResourceReader.ReadInt32(7909);
		}
		#endregion

		#region IComparable_Members
		/// <summary>
		/// Compares current IndexKey instance with other object for order.
		/// </summary>
		/// <param name="obj">The object used for comparison.</param>
		public int CompareTo(object obj)
		{
			IndexKey tab = obj as IndexKey;
			// Anything that is not an IndexKey, including null, returns a fixed resource value
			// rather than throwing.
			if (tab == null) return ResourceReader.ReadInt32(7913);
			else
			{
				return CompareIndices(this.SplitIndex, tab.SplitIndex);
			}
		}
		#endregion
	}
}
