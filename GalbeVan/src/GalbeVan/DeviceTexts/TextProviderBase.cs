/*
 * Base for text lookups by 1-based row. Each GetText or GetHelpText call first syncs its language
 * with DeviceTextManager. It then asks the subclass's GetTextTable for the table, passing a cached
 * field by ref so the table can be kept between calls. The text is read from column 0 of the row,
 * and an empty cell falls back to the default-language table.
 */
using System.Data;
using FileHandler;

namespace GalbeVan.DeviceTexts
{
	/// <summary>
	/// Abstract class for specifying text providers
	/// </summary>
	public abstract class TextProviderBase : ITextProvider
	{
		#region Protected
		protected const CommUtils.Language _defaultLanguage = CommUtils.Language.English;
		protected CommUtils.Language _currentLanguage = CommUtils.Language.English;
		protected DataTable _currentTextTable = null;
		protected DataTable _currentHelpTextTable = null;
		protected DataTable _defaultTextTable;
		protected DataTable _defaultHelpTextTable;

		protected abstract bool GetTextTable(TextType type, ref DataTable table);
		#endregion
	
		private string GetText(TextType type, int row, ref DataTable table)
		{
			// A language change clears both cached tables, so the next GetTextTable call reloads
			// them for the new language.
			if (_currentLanguage != DeviceTextManager.CurrentLanguage)
			{
				_currentTextTable = null;
				_currentHelpTextTable = null;
				_currentLanguage = DeviceTextManager.CurrentLanguage;
			}

			// Rows are 1-based: row 5 reads DataTable index 4. Row 0 or below, a failed table load
			// or an out-of-range row gives null.
			if (--row >= 0)
			{
				if (GetTextTable(type, ref table))
				{
					string text = string.Empty;
					if (table.Rows.Count > row && table.Rows[row].Table.Columns.Count > 0)
					{
						text = table.Rows[row][0].ToString();
						// The fallback reads the default tables, which GetTextTable fills as a
						// side effect of loading.
						if (text.Equals(string.Empty))
						{
							// If no context exists, try to get context in default language (English)
							switch (type)
							{
								case TextType.Text:
									if (_defaultTextTable.Rows.Count > row && _defaultTextTable.Rows[row].Table.Columns.Count > 0)
									{
										return _defaultTextTable.Rows[row][0].ToString();
									}
									break;
								case TextType.HelpText:
									if (_defaultHelpTextTable.Rows.Count > row && _defaultHelpTextTable.Rows[row].Table.Columns.Count > 0)
									{
										return _defaultHelpTextTable.Rows[row][0].ToString();
									}
									break;
							}
						}
						return text;
					}
				}
			}
			return null;
		}

		public string GetText(int row)
		{
			return GetText(TextType.Text, row, ref _currentTextTable);
		}

		public string GetHelpText(int row)
		{
			return GetText(TextType.HelpText, row, ref _currentHelpTextTable);
		}
	}
}
