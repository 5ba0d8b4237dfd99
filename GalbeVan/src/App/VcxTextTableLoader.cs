/*
 * Fills a text table for the current language from packages inside a VCX container, with an
 * English table as fallback. LoadTable picks a file path fragment by mode, scans root packages
 * named by language number, parses each matching VDB file and takes a named table from it. The
 * English table it finds is stored as the application text or help table. That English table is
 * also returned in place of the language table when none was found for the current language.
 */
using System;
using System.Data;
using FileHandler;

namespace App
{
    public class VcxTextTableLoader : TextProviderBase
    {
        /// <summary>
        /// Joined with a language number to form a package path; language 3 gives "lang-3".
        /// </summary>
        private const string LangFileName = "lang-";
        private const string TextFile = "/texts.vdb";
        private const string HelpFile = "/helptexts.vdb";

        private VCX xmlFile;

        public VcxTextTableLoader(VCX lDbFile)
        {
            xmlFile = lDbFile;
        }

        /// <summary>
        /// Takes language of app and assigns the texts from the correct text table.
        /// </summary>
        protected override bool LoadTable(Mode mode, ref System.Data.DataTable languageTable)
        {
            // An already loaded table is kept, and the call reports success without reading the
            // container.
            if (languageTable == null)
            {
                string lookFor = string.Empty;
                switch (mode)
                {
                    case Mode.Default:
                        lookFor = TextFile;
                        break;
                    case Mode.Alternate:
                        lookFor = HelpFile;
                        break;
                    default:
                        // Modes other than Default and Alternate load nothing but still report
                        // success.
                        return true;
                }
                try
                {
                    DataTable tempLData = null;
                    foreach (VCXFileSystemElement fsElement in xmlFile.RootFolder.Children)
                    {
                        // The package path must match exactly. When several files in the package
                        // contain the fragment, the last one read wins.
                        if (fsElement is VCXPackage && fsElement.Path.Equals(LangFileName + (int)CurrentLanguage))
                        {
                            foreach (VCXFileSystemElement dleElement in fsElement.Children)
                            {
                                if (dleElement is VCXFile)
                                {
                                    if (dleElement.Path.Contains(lookFor))
                                    {
                                        VDBFile tempTElem = new VDBFile(((VCXFile)dleElement).Content);
                                        languageTable = tempTElem.FileContent.Tables["TextViewNormal"];
                                    }
                                }
                            }
                            // Skips the English check below unless the current language is 0, so
                            // the English fallback is still filled from this package.
                            if ((int)CurrentLanguage != 0)
                            {
                                continue;
                            }
                        }
                        // For language 3, the "lang-3" package fills languageTable and a separate
                        // "lang-0" package fills tempLData. For language 0, one package fills
                        // both.
                        if (fsElement is VCXPackage && fsElement.Path.Equals(LangFileName + 0))
                        {
                            foreach (VCXFileSystemElement dleElement in fsElement.Children)
                            {
                                if (dleElement is VCXFile)
                                {
                                    if (dleElement.Path.Contains(lookFor))
                                    {
                                        VDBFile tempTElem = new VDBFile(((VCXFile)dleElement).Content);
                                        tempLData = tempTElem.FileContent.Tables["TextViewNormalEn"];
                                    }
                                }
                            }
                        }
                    }
                    // The English result is stored here even when it is null.
                    switch (mode)
                    {
                        case Mode.Default:
                            ApplicationTextTable = tempLData;
                            break;
                        case Mode.Alternate:
                            ApplicationHelpTable = tempLData;
                            break;
                    }
                    if (languageTable != null)
                    {
                        return true;
                    }
                    // When no table was found for the current language, the English one is handed
                    // back instead.
                    if (tempLData != null)
                    {
                        languageTable = tempLData;
                        return true;
                    }
                }
                catch (Exception)
                {
                    // Any exception while reading or parsing the container makes the load report
                    // failure.
                    return false;
                }
                return false;
            }
            return true;
        }
    }
}
