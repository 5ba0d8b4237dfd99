using System;
using System.Data;
using FileHandler;

namespace GalbeVan
{
	/// <summary>
	/// Class to handle the Text Files that are in use with Micro profiling.
	/// </summary>
	public class MicroTextProvider
	{
		private const string m_AppTexts = "ApplicationTexts";
		private const string m_Row = "R";
		private const string m_Table = "T";
		private const string m_Texts = "TEXTS";
		private const string m_Text = "Text";
		private const string m_TextRow = "TEXTR";
		private const string m_UnitTextRow = "UNITTEXTR";

		private IApplicationTextProvider m_textProvider;
		private VDBFile m_TextFile;
		private VDBFile m_LinkFile;
		private int m_languageNumber;

		/// <summary>
		/// Constructs a new instance of MicroTextProvider.
		/// </summary>
		/// <param name="textProvider">
		/// Text Provider that contains the Language Link File and Text File.
		/// </param>
		/// <param name="languageNumber">
		/// Language number.
		/// </param>
		public MicroTextProvider(IApplicationTextProvider textProvider, int languageNumber)
		{
			m_textProvider = textProvider;
			LanguageNumber = languageNumber;

			// The link file is kept only if it has every column GetText reads. Otherwise
			// m_LinkFile stays null and every lookup returns null.
			if (textProvider.LanguageLinkFile.FileContent.Tables.Contains(m_AppTexts) &&
				textProvider.LanguageLinkFile.FileContent.Tables[m_AppTexts].Columns.Contains(m_Table) &&
				textProvider.LanguageLinkFile.FileContent.Tables[m_AppTexts].Columns.Contains(m_Row) &&
				textProvider.LanguageLinkFile.FileContent.Tables[m_AppTexts].Columns.Contains(m_TextRow) &&
				textProvider.LanguageLinkFile.FileContent.Tables[m_AppTexts].Columns.Contains(m_UnitTextRow))
			{
				m_LinkFile = textProvider.LanguageLinkFile;
			}
		}

		private void SetLanguageFile()
		{
			// Language number 100 is the fallback when the requested number is missing.
			if (m_textProvider.DCTLanguages.ContainsKey(m_languageNumber))
			{
				DCTLanguage language = m_textProvider.DCTLanguages[m_languageNumber];
				if (language.TextFile.FileContent.Tables.Contains(m_Texts) &&
					language.TextFile.FileContent.Tables[m_Texts].Columns.Contains(m_Text))
				{
					// If the chosen file lacks TEXTS/Text, m_TextFile keeps whatever value it had
					// before.
					m_TextFile = language.TextFile;
				}
			}
			else if (m_textProvider.DCTLanguages.ContainsKey(100))
			{
				DCTLanguage language = m_textProvider.DCTLanguages[100];
				if (language.TextFile.FileContent.Tables.Contains(m_Texts) &&
					language.TextFile.FileContent.Tables[m_Texts].Columns.Contains(m_Text))
				{
					m_TextFile = language.TextFile;
				}
			}
		}

		/// <summary>
		/// Get the text for a specific table and row from the language link file and text file.
		/// </summary>
		/// <param name="table">Table number</param>
		/// <param name="row">Row number</param>
		/// <returns>Found text if it exists, otherwise null.</returns>
		public string GetText(int table, int row)
		{
			return GetText(table, row, m_TextRow);
		}

		/// <summary>
		/// Get the unit text for a specific table and row from the 
		/// language link file and text file.
		/// </summary>
		/// <param name="table">Table number</param>
		/// <param name="row">Row number</param>
		/// <returns>Found text if it exists, otherwise null.</returns>
		public string GetUnitText(int table, int row)
		{
			return GetText(table, row, m_UnitTextRow);
		}

		/// <summary>
		/// Scans link rows in order and returns the first match whose text index is usable. A row
		/// with a blank or bad index is skipped, and the scan continues to later rows.
		/// </summary>
		private string GetText(int table, int row, string type)
		{
			if (m_LinkFile != null && m_TextFile != null)
			{
				foreach (DataRow dr in m_LinkFile.FileContent.Tables[m_AppTexts].Rows)
				{
					// Cells are compared as strings, so a stored "05" does not match table 5.
					if (dr[m_Table].ToString() == table.ToString() &&
						dr[m_Row].ToString() == row.ToString())
					{
						int textRow = 0;
						if (int.TryParse(dr[type].ToString(), out textRow))
						{
							// A link value of 1 maps to text row 0. A value of 0 becomes -1 and is
							// rejected.
							textRow--; // Text rows are 0-based, link file is 1-based
							if (textRow >= 0 && m_TextFile.FileContent.Tables[m_Texts].Rows.Count > textRow)
							{
								return m_TextFile.FileContent.Tables[m_Texts].Rows[textRow][m_Text].ToString();
							}
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Sets the Language used.
		/// </summary>
		public int LanguageNumber
		{
			set
			{
				m_languageNumber = value;
				// The text file is resolved again on every assignment. This is why the constructor
				// sets it after storing m_textProvider.
				SetLanguageFile();
			}
		}
	}
}
