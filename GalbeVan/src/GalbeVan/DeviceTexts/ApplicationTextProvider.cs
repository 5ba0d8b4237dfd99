using System.Collections.Generic;
using System.Data;
using FileHandler;

namespace GalbeVan.DeviceTexts
{
	/// <summary>
	/// Provides language files from application package
	/// </summary>
	public class ApplicationTextProvider : TextProviderBase, IApplicationTextProvider
	{
		private VDBFile _languageLinkFile;
		Dictionary<int, DCTLanguage> _DCTLanguages;

		/// <summary>
		/// Application package file constructor
		/// </summary>
		/// <param name="VCX">VCX package holding the language link file and the language files</param>
		public ApplicationTextProvider(VCX VCX)
		{
			_languageLinkFile = VCX.RootFolder.DCTLanguageLinkFile;
			_DCTLanguages = VCX.RootFolder.DCTLanguages;
		}

		/// <summary>
		/// Application package file constructor
		/// </summary>
		/// <param name="RENLATOR">RENLATOR package holding the language link file and the language files</param>
		public ApplicationTextProvider(RENLATOR RENLATOR)
		{
			_languageLinkFile = RENLATOR.GetLanguageLinkFile();
			_DCTLanguages = RENLATOR.GetLanguageFiles();
		}

		/// <summary>
		/// Reloads on every call and never uses the cached table; fills the default tables as a
		/// side effect for the English fallback in the base class.
		/// </summary>
		protected override bool GetTextTable(TextType type, ref DataTable table)
		{
			if (DCTLanguages == null)
			{
				return false;
			}

			//First try to get correct language file
			if (DCTLanguages.ContainsKey((int)_currentLanguage))
			{
				switch (type)
				{
					case TextType.Text:
						table = DCTLanguages[(int)_currentLanguage].TextFile.FileContent.Tables[0];
						break;
					case TextType.HelpText:
						table = DCTLanguages[(int)_currentLanguage].HelpTextFile.FileContent.Tables[0];
						break;
				}
			}

			//Then fetch the default language file - English
			if (DCTLanguages.ContainsKey((int)_defaultLanguage))
			{
				switch (type)
				{
					case TextType.Text:
						_defaultTextTable = DCTLanguages[(int)_defaultLanguage].TextFile.FileContent.Tables[0];
						// Without the current language, English becomes the primary table as well.
						if (table == null)
						{
							table = _defaultTextTable;
						}
						break;
					case TextType.HelpText:
						_defaultHelpTextTable = DCTLanguages[(int)_defaultLanguage].HelpTextFile.FileContent.Tables[0];
						if (table == null)
						{
							table = _defaultHelpTextTable;
						}
						break;
				}
			}

			// False only when neither the current language nor English is present.
			if (table != null)
			{
				return true;  // We have at least something that we could use
			}
			return false;
		}

		public VDBFile LanguageLinkFile
		{
			get { return _languageLinkFile; }
		}

		public Dictionary<int, DCTLanguage> DCTLanguages
		{
			get { return _DCTLanguages; }
		}

	}
}
