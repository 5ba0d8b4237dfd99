/*
 * Maps the integer values of an enumerated parameter to display texts and visibility locks.
 * ConvPairTable keeps one ConversionPair per value in a dictionary, and adding a value again
 * replaces its pair. Lookups go from value to text, from text to value, or from value to lock.
 * When the application-language mode is on, the text lookup can swap in a text from the general
 * language provider.
 */
using System;
using System.Collections.Generic;
using FileHandler;

namespace GalbeVan
{
	public class ConversionPair
	{
		public ConversionPair(int value, int textM, int textT, int textR, string text, string visibleLock)
		{
			Value = value;
			TextModule = textM;
			TextTable = textT;
			TextRow = textR;
			Text = text;
			VisibleLock = visibleLock;
		}

        public int Value { get; private set; }
        public int TextModule { get; private set; }
        public int TextTable { get; private set; }
        public int TextRow { get; private set; }
        public string Text { get; private set; }
        public string VisibleLock { get; private set; }
	}

	//ConversionPairs are used with enumerated values
	public class ConvPairTable
	{
		private int m_moduleID;
		private int m_tableID;
		private Dictionary<int, ConversionPair> _conversionPairs = new Dictionary<int, ConversionPair>();

		public ConvPairTable(int moduleID, int tableID)
		{
			m_moduleID = moduleID;
			m_tableID = tableID;
		}

		/// <summary>
		/// Returns false and leaves text untouched when value is unknown; otherwise returns true
		/// with either a localized text or the stored Text.
		/// </summary>
		public bool GetText(int value, ref string text)
		{
			if (_conversionPairs.ContainsKey(value))
			{
				//  Return localized text from general language file in case of appware
                if (DeviceTexts.DeviceTextManager.UseAppLanguageWithDrive)
				{
                    ITextProvider generalTextProvider = DeviceTexts.DeviceTextManager.GeneralTextProvider;
                    // The substitution applies only to pairs whose text points at module 171,
                    // table 430 with a nonzero row; that row is looked up in the general provider,
                    // and a null from it falls through to the stored Text.
                    if (generalTextProvider != null && _conversionPairs[value].TextRow != 0 && _conversionPairs[value].TextModule == 171 && _conversionPairs[value].TextTable == 430)
					{
                        string generalTextProviderText = generalTextProvider.GetText(_conversionPairs[value].TextRow);
						if (generalTextProviderText != null)
						{
                            text = generalTextProviderText;
                            return true;
						}
					}
				}
				text = _conversionPairs[value].Text;
				return true;
			}
			return false;
		}

		public string GetVisibleLock(int value)
		{
			if (_conversionPairs.ContainsKey(value))
			{
				return _conversionPairs[value].VisibleLock;
			}
			return string.Empty;
		}

		/// <summary>
		/// The sense is inverted: a value is hidden only when it is known and its VisibleLock is
		/// neither "0" nor empty, and unknown values count as visible. For example, lock "0" gives
		/// true and lock "5" gives false.
		/// </summary>
		public bool IsVisible(int value)
		{
			if (_conversionPairs.ContainsKey(value)
				&& !_conversionPairs[value].VisibleLock.Equals("0")
				&& !_conversionPairs[value].VisibleLock.Equals(""))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Linear search with an exact, case-sensitive match against the stored Text, not the
		/// localized text GetText may return; if texts repeat, the first pair met while enumerating
		/// wins.
		/// </summary>
		public bool GetValue(string text, ref int value)
		{
			foreach (ConversionPair pair in _conversionPairs.Values)
			{
				if (pair.Text == text)
				{
					value = pair.Value;
					return true;
				}
			}
			return false;
		}

		public SortedList<int, int> GetSortedValues()
		{
			// Key and value are both the pair's Value, so the list works as an ascending set of
			// values; the ContainsKey check keeps SortedList.Add from throwing on a repeated key.
			SortedList<int,int> values = new SortedList<int,int>();
			foreach (KeyValuePair< int, ConversionPair> pair in _conversionPairs)
			{
				if (!values.ContainsKey(pair.Value.Value))
					values.Add(pair.Value.Value, pair.Value.Value);
			}
			return values;
		}

		public List<int> GetValues()
		{
			List<int> values = new List<int>();
			foreach (ConversionPair pair in _conversionPairs.Values)
			{
				values.Add(pair.Value);
			}
			return values;
		}

		public List<ConversionPair> GetPairs()
		{
			List<ConversionPair> list = new List<ConversionPair>();
			foreach (KeyValuePair<int, ConversionPair> kvp in _conversionPairs)
			{
				list.Add(kvp.Value);
			}
			return list;
		}

		/// <summary>
		/// Removing first means a repeated value replaces the earlier pair instead of making
		/// Dictionary.Add throw, so the last definition wins.
		/// </summary>
		public void AddPair(int value, int textM, int textT, int textR, string text, string visibleLock)
		{
			if (_conversionPairs.ContainsKey(value))
			{
				_conversionPairs.Remove(value);
			}

			_conversionPairs.Add(value, new ConversionPair(value, textM, textT, textR, text, visibleLock));
		}

		#region public properties
		public int Module
		{
			set { m_moduleID = value; }
			get { return m_moduleID; }
		}

		public int Table
		{
			set { m_tableID = value; }
			get { return m_tableID; }
		}
		#endregion
	}

}
