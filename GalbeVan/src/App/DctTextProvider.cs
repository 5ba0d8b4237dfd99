/*
 * Supplies the text and help-text tables for one language-keyed content set, taken either from a
 * VCX root folder or from a RENLATOR file. Both constructors capture the language dictionary and
 * the link file once. LoadTable, called by the base class for each lookup, picks the table for the
 * current language. It also loads the German table as the fallback that the base class reads when
 * a cell is empty.
 */
using System.Collections.Generic;
using System.Data;

using FileHandler;

namespace App
{
    public class DctTextProvider : TextProviderBase, IApplicationTextProvider
	{
        #region Variablen
        private VDBFile languageLinkFile = null;
        private Dictionary<int, DCTLanguage> languages = null;
        #endregion
		#region Konstruktoren
        public DctTextProvider(VCX vcx)
        {
            languageLinkFile = vcx.RootFolder.DCTLanguageLinkFile;
            languages = vcx.RootFolder.DCTLanguages;
        }

        public DctTextProvider(RENLATOR renlator)
        {
            languageLinkFile = renlator.GetLanguageLinkFile();
            languages = renlator.GetLanguageFiles();
        }
		#endregion

        #region Methoden
        /// <summary>
        /// Returns false when no language dictionary exists. Keys are LanguageId values cast to
        /// int. The switch first writes the current language's table (column set "TextInformation"
        /// or "Text") into the caller's field. The German table is then stored as
        /// ApplicationTextTable or ApplicationHelpTable and fills the field only if it is still
        /// null. Example: the current language is missing from the dictionary and German is
        /// present, so the caller receives the German table and true.
        /// </summary>
        protected override bool LoadTable(Mode ALanguageType, ref DataTable textinformation)
        {
            if (DCTLanguages == null)
            {
                return false;
            }

            if (DCTLanguages.ContainsKey((int)CurrentLanguage))
            {
                switch (ALanguageType)
                {
                    case Mode.Default:
                        textinformation = DCTLanguages[(int)CurrentLanguage].TextFile.FileContent.Tables["TextInformation"];
                        break;
                    case Mode.Alternate:
                        textinformation = DCTLanguages[(int)CurrentLanguage].HelpTextFile.FileContent.Tables["Text"];
                        break;
                }
            }

            if (DCTLanguages.ContainsKey((int)LanguageId.German))
            {
                switch (ALanguageType)
                {
                    case Mode.Default:
                        ApplicationTextTable = DCTLanguages[(int)LanguageId.German].TextFile.FileContent.Tables["TextInformation"];
                        if (textinformation == null) textinformation = ApplicationTextTable;
                        break;
                    case Mode.Alternate:
                        ApplicationHelpTable = DCTLanguages[(int)LanguageId.German].HelpTextFile.FileContent.Tables["Text"];
                        if (textinformation == null) textinformation = ApplicationHelpTable;
                        break;
                }
            }

            // True only if one of the two branches produced a table.
            if (textinformation != null) return true;

            return false;
        }
		#endregion
        #region Eigenschaften

        public VDBFile LanguageLinkFile
        {
            get { return languageLinkFile; }
        }

        public Dictionary<int, DCTLanguage> DCTLanguages
        {
            get { return languages; }
        }
        #endregion
    }
}
