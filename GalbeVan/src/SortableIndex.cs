/*
 * Orders dotted numeric indexes component by component as integers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class SortableIndex : IComparable
{
	public string Index {get; private set; }

	public SortableIndex(string index)
	{
		this.Index = index;

		// Throw Exception if index is not compatible
		try
		{
			SplitToList<int>(this.Index, ".");
		}
		catch(Exception)
		{
			// If any part does not convert to int, as in "1.2a" or an empty string, the index
			// compares as "0".
			this.Index = "0";
		}
	}

	List<T> SplitToList<T>(string s, string separator)
	{
		string[] separators = { separator };
		string[] stringArray = s.Split(separators, StringSplitOptions.None);
		
		List<T> values = new List<T>();

		foreach(string item in stringArray)
		{
			values.Add((T)Convert.ChangeType(item, typeof(T)));
		}

		return values;
	}

	public int CompareVersionNumbers(string versionA, string versionB)
	{
		List<int> a = SplitToList<int>(versionA, ".");
		List<int> b = SplitToList<int>(versionB, ".");

		// Padding with zeros makes "1.2" equal "1.2.0". Numeric comparison then ranks "1.10" above
		// "1.9".
		while(a.Count < b.Count)
		{
			a.Add(0);
		}
		while(b.Count < a.Count)
		{
			b.Add(0);
		}

		for (int i = 0; i < a.Count; i++)
		{
			if (a[i] > b[i])
				return 1;
			if (b[i] > a[i])
				return -1;
		}
		
		return 0;
	}

	public int CompareTo(object obj)
	{
		if(obj is SortableIndex)
		{
			return CompareVersionNumbers(Index, ((SortableIndex)obj).Index);
		}
		// Objects of other types compare as equal.
		return 0;
	}
}
