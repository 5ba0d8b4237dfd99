/*
 * Finds the XML language files under Languages\DCT in the application folder, keeps one Language
 * per file, and applies the chosen one to the user interface and to the parameter and event text
 * tables. Initialize must run first to fill the storage. UpdateToCurrentLanguage then picks the
 * language from the application options, points the main window's Language data provider at its
 * file, and reloads the micro and event definitions from its document. Text lookups by ID read the
 * selected document and depend on that selection. The public methods lock on the instance, and
 * most failures are rethrown with a message prefix naming the step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using CommUtils;
using RendaNia.EventReporting;
using System.IO;
using System.Windows.Data;

namespace DCT
{
    /// <summary>
    /// Errors are wrapped once per layer, so a failure while reading group entries surfaces as
    /// "Failed to set language. Failed to update language. Failed to update micro definitions. ..."
    /// with the original message at the end.
    /// </summary>
    public class LanguageManager
    {
        /// <summary>
        /// Root element names, searched anywhere in the document with "//" XPath queries; each root
        /// holds one child per parameter text, unit or group.
        /// </summary>
        private const string m_parameterTextsRootName = "ParameterTexts";
        private const string m_parameterTextName = "ParameterText";

        private const string m_parameterUnitsRootName = "ParameterUnits";
        private const string m_parameterUnitName = "ParameterUnit";

        private const string m_parameterGroupsRootName = "ParameterGroups";
        private const string m_parameterGroupName = "ParameterGroup";

        /// <summary>
        /// Attribute names read from the child entries; ID and Parameter are required on text
        /// entries, ID and Unit on unit entries, and Tooltip is optional.
        /// </summary>
        private const string m_IDAttributeName = "ID";
        private const string m_ModuleAttributeName = "Module";
        private const string m_TableAttributeName = "Table";
        private const string m_ParameterAttributeName = "Parameter";
        private const string m_TooltipAttributeName = "Tooltip";
        private const string m_UnitAttributeName = "Unit";
        private const string m_NameAttributeName = "Name";
        /// <summary>
        /// IDs containing this text become event definitions, keyed by the ID with the text
        /// removed.
        /// </summary>
        private const string m_eventDefinitionIDprefix = "lang_text_event_";
        /// <summary>
        /// Name of the document root, and also the resource key of the main window's
        /// XmlDataProvider.
        /// </summary>
        private const string m_rootNode = "Language";

        #region Private Attributes

        /// <summary>
        /// Filled by ReadLanguageFiles; the order of languages follows the directory listing.
        /// </summary>
        private LanguageStorage m_languageStorage;
        /// <summary>
        /// Null until UpdateToCurrentLanguage succeeds; text lookups read its document.
        /// </summary>
        private Language m_selectedLanguage;
        private string m_pathToLanguageFiles = string.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public LanguageManager()
        {
            try
            {
                m_languageStorage = new LanguageStorage();
                // Only the path is set here; no file is read until Initialize.
                m_pathToLanguageFiles = AppDomain.CurrentDomain.BaseDirectory + @"\Languages\DCT";
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create language manager. " + ex.Message);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads language files from file system and adds them
        /// to the language storage.
        /// </summary>
        private void ReadLanguageFiles()
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(m_pathToLanguageFiles);
                // Only files matching *.xml are taken; one file whose root lacks a LanguageName
                // aborts the scan, leaving the languages added before it in storage.
                foreach (FileInfo file in dir.GetFiles("*.xml"))
                {
                    string fileName = file.Name;
                    // The culture name is the file name up to the first ".xml", e.g. "fi-FI.xml"
                    // gives "fi-FI".
                    string cultureName = fileName.Substring(0, fileName.IndexOf(".xml"));
                    string filePath = GetLanguageFileAbsolutePath(fileName);
                    string languageCountryRegion = GetLanguageCountryRegion(filePath);
                    // The document is read here only for its root attribute; Language loads it
                    // again on first use of File.
                    Language language = new Language(cultureName, languageCountryRegion, filePath);
                    m_languageStorage.AddLanguage(language);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to read language files. " + ex.Message);
            }
        }

        /// <summary>
        /// Gets language from language file.
        /// </summary>
        /// <param name="filePath">Path to the language file</param>
        /// <returns>Language country / region</returns>
        private string GetLanguageCountryRegion(string filePath)
        {
            try
            {
                string language = string.Empty;
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                doc.XmlResolver = null;
                doc.Load(filePath);
                XmlElement languageRootNode = doc.DocumentElement;
                if (languageRootNode == null)
                {
                    throw new Exception("Root element not found.");
                }
                // The root must carry a non-empty LanguageName attribute; its value becomes the
                // language's country / region text.
                XmlAttribute languageAttribute = languageRootNode.Attributes["LanguageName"];
                if (languageAttribute == null)
                {
                    throw new Exception("LanguageName attribute missing.");
                }
                language = languageAttribute.Value;
                if (language.Equals(string.Empty))
                {
                    throw new Exception("Language name missing.");
                }

                return language;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get language - country / region. " + ex.Message);
            }
        }

        /// <summary>
        /// Gets the absolute path to language file.
        /// </summary>
        /// <param name="languageFileName">Language file 
        /// name</param>
        /// <returns>Absolute path to language file</returns>
        private string GetLanguageFileAbsolutePath(string languageFileName)
        {
            try
            {
                string filePath = m_pathToLanguageFiles;
                filePath += @"\";
                filePath += languageFileName;

                return filePath;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get absolute path of the language " + languageFileName + ". " + ex.Message);
            }
        }

        /// <summary>
        /// Updates the language to new one.
        /// </summary>
        private void UpdateLanguage()
        {
            lock (this)
            {
                try
                {
                    string filePath = m_selectedLanguage.FilePath;
                    XmlDataProvider xmlDataProvider = null;

                    // Without a main window the data provider step is skipped and only the
                    // definitions are reloaded.
                    if (Application.Current.MainWindow != null)
                    {
                        MainWindow mw = Application.Current.MainWindow as MainWindow;
                        // The resource keyed "Language" must be an XmlDataProvider; setting its
                        // Source makes it load the new file for the bindings that use it.
                        xmlDataProvider = (XmlDataProvider)mw.FindResource(m_rootNode);
                        xmlDataProvider.Source = new Uri(filePath, UriKind.Absolute);
                    }

                    // Both reloads read the cached document of the selected language, not the data
                    // provider's copy.
                    UpdateMicroDefinitions(m_selectedLanguage.File);
                    UpdateEventDefinitions(m_selectedLanguage.File);
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to update language. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Updates selected language to microdefinitions.
        /// </summary>
        /// <param name="file">Language file</param>
        private void UpdateMicroDefinitions(XmlDocument file)
        {
            try
            {
                string xpath = string.Empty;
                XmlNode node = null;

                // Cleared first so texts of the previously selected language do not remain for IDs
                // the new file lacks.
                MicroDefinitionsManager.ClearDefinitions();

                xpath = "//" + m_parameterTextsRootName;
                node = file.SelectSingleNode(xpath);
                if (node != null)
                {
                    foreach (XmlNode parameterTextNode in node.ChildNodes)
                    {
                        // Every child of ParameterTexts needs ID and Parameter attributes; a child
                        // without them throws, which ends the whole reload.
                        MicroDefinitionsManager.AddParameterDefinition(parameterTextNode.Attributes[m_IDAttributeName].Value, parameterTextNode.Attributes[m_ParameterAttributeName].Value);

                        if (parameterTextNode.Attributes[m_TooltipAttributeName] != null)
                        {
                            MicroDefinitionsManager.AddToolTipDefinition(parameterTextNode.Attributes[m_IDAttributeName].Value, parameterTextNode.Attributes[m_TooltipAttributeName].Value);
                        }
                    }
                }

                xpath = "//" + m_parameterUnitsRootName;
                node = file.SelectSingleNode(xpath);
                if (node != null)
                {
                    foreach (XmlNode parameterUnitNode in node.ChildNodes)
                    {
                        MicroDefinitionsManager.AddUnitDefinition(parameterUnitNode.Attributes[m_IDAttributeName].Value, parameterUnitNode.Attributes[m_UnitAttributeName].Value);
                    }
                }

                //------------------------------------------------------------
                // Group translations
                //------------------------------------------------------------

                //Add General title
                string generalTitle = GetValueFromLanguageFileByID("lang_text_dct_0100");
                // Group 0/0 gets the general title, read by ID from the selected language's file,
                // so a missing entry yields an empty title and an error event rather than an
                // exception.
                MicroDefinitionsManager.AddGroupDefinition("0", "0", generalTitle);

                xpath = "//" + m_parameterGroupsRootName;
                node = file.SelectSingleNode(xpath);

                if (node != null)
                {
                    foreach (XmlNode parameterGroupNode in node.ChildNodes)
                    {
                        // Comments and entries with two or fewer attributes are skipped; the rest
                        // must have Module, Table and Name.
                        if (parameterGroupNode.NodeType != XmlNodeType.Comment && parameterGroupNode.Attributes.Count > 2)
                        {
                            MicroDefinitionsManager.AddGroupDefinition(
                                parameterGroupNode.Attributes[m_ModuleAttributeName].Value,
                                parameterGroupNode.Attributes[m_TableAttributeName].Value,
                                parameterGroupNode.Attributes[m_NameAttributeName].Value);

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Failed to update micro definitions. " + ex.Message);
            }
        }

        /// <summary>
        /// Updates the events from selected language.
        /// </summary>
        /// <param name="file">Language file.</param>
        private void UpdateEventDefinitions(XmlDocument file)
        {
            try
            {
                string xpath = string.Empty;
                XmlNode node = null;

                // Only the direct children of the first Language element are scanned for event
                // IDs.
                xpath = "//" + m_rootNode;
                node = file.SelectSingleNode(xpath);

                if (node == null)
                {
                    throw new Exception("Language node not found.");
                }

                foreach (XmlNode parameterTextNode in node.ChildNodes)
                {
                    // Non-element children such as comments have no attribute collection, hence
                    // the null check; entries without an ID are ignored.
                    if (parameterTextNode.Attributes != null && parameterTextNode.Attributes[m_IDAttributeName] != null && parameterTextNode.Attributes[m_IDAttributeName].Value.Contains(m_eventDefinitionIDprefix))
                    {
                        // The key is the ID with every occurrence of the prefix removed, e.g.
                        // "lang_text_event_X12" gives "X12"; the value is the entry's full inner
                        // text.
                        RendaNia.EventDefinitionManager.AddDefinition(parameterTextNode.Attributes[m_IDAttributeName].Value.Replace(m_eventDefinitionIDprefix, ""), parameterTextNode.InnerText);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to update event definitions. " + ex.Message);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the language manager.
        /// </summary>
        public void Initialize()
        {
            lock (this)
            {
                try
                {
                    // Must run before UpdateToCurrentLanguage; with an empty folder the storage
                    // stays empty and the later selection throws.
                    ReadLanguageFiles();
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to initialize language manager. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Updates the language to current and updates all translations.
        /// </summary>
        public void UpdateToCurrentLanguage()
        {
            lock (this)
            {
                try
                {
                    // The selection is stored before UpdateLanguage runs, so a failed update still
                    // leaves the new language selected for later lookups.
                    m_selectedLanguage = m_languageStorage.GetCurrentLanguage();
                    UpdateLanguage();
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to set language. " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns available languages.
        /// </summary>
        /// <returns>Available languages</returns>
        public List<Language> GetAvailableLanguages()
        {
            try
            {
                // Returns the storage's own list, so changes made by the caller affect the stored
                // languages.
                return m_languageStorage.Languages;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get available languages. " + ex.Message);
            }
        }

        /// <summary>
        /// Gets culture name.
        /// </summary>
        /// <param name="languageCountryRegion">Language - country / region</param>
        /// <returns>Culture name</returns>
        public string GetCultureName(string languageCountryRegion)
        {
            try
            {
                foreach (Language language in m_languageStorage.Languages)
                {
                    // Matches the argument against each language's file name, extension included,
                    // e.g. "fi-FI.xml" returns "fi-FI"; no match throws.
                    if (language.FileName.Equals(languageCountryRegion))
                    {
                        return language.CultureName;
                    }
                }
                throw new Exception("Correct language not found.");
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get culture name. " + ex.Message);
            }
        }

        /// <summary>
        /// Gets translation value from language file by searching ID attribute.
        /// </summary>
        /// <param name="ID">ID to search from language file</param>
        /// <returns>Value from language file</returns>
        public string GetValueFromLanguageFileByID(string ID)
        {
            // The path is relative to the document, so it finds Text children of the root Language
            // element whose ID equals the argument.
            String xpath = "Language/Text[@ID='" + ID + "']";
            return GetValueFromLanguageFile(xpath);
        }


        /// <summary>
        /// Gets value from language file.
        /// </summary>
        /// <param name="xpath">Xpath to value</param>
        /// <returns>Value from language file</returns>
        public string GetValueFromLanguageFile(String xpath)
        {
            // This is the same lock that UpdateToCurrentLanguage takes; because the lock is
            // reentrant, calls made from inside a language update do not block.
            lock (this)
            {
                try
                {
                    String value = String.Empty;

                    // If no language has been selected yet, this throws a null reference, which
                    // the catch below turns into an event and an empty result.
                    XmlNode node = m_selectedLanguage.File.SelectSingleNode(xpath);
                    if (node == null)
                    {
                        throw new Exception("Node not found, Xpath was " + xpath + ".");
                    }
                    value = node.InnerText;
                    return value;
                }
                catch (Exception ex)
                {
                    EventStorage.AddEvent(new DCTEvent(RendaNia.EventDefinitionManager.GetDefinitionText("LANG1") + RendaNia.EventDefinitionManager.FormatException(ex.Message), DCTEvent.EventType.Error));
                    // Callers get an empty string, not an exception, for a missing node or any
                    // other failure.
                    return String.Empty;
                }
            }
        }


        #endregion
    }

    /// <summary>
    /// Manages languages.
    /// </summary>
    public class LanguageStorage
    {
        #region Private Attributes

        /// <summary>
        /// Holds languages in the order they were added; duplicates are not checked.
        /// </summary>
        private List<Language> m_languages = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public LanguageStorage()
        {
            m_languages = new List<Language>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds language to storage.
        /// </summary>
        /// <param name="language">Language</param>
        public void AddLanguage(Language language)
        {
            try
            {
                m_languages.Add(language);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to add language to the storage. " + ex.Message);
            }
        }

        /// <summary>
        /// Returns current language.
        /// </summary>
        /// <returns>Current language</returns>
        public Language GetCurrentLanguage()
        {
            try
            {
                foreach (Language language in m_languages)
                {
                    // The options store the file name, so the match is on names such as
                    // "fi-FI.xml".
                    if (language.FileName == App.Options.AppOptions.Language)
                    {
                        return language;
                    }
                }


                // Reached when the stored option names no known file; the error is logged before a
                // fallback is chosen.
                EventStorage.AddEvent(new DCTEvent(RendaNia.EventDefinitionManager.GetDefinitionText("LANG2"), DCTEvent.EventType.Error));
                if (m_languages.Count > 0)
                {
                    foreach (Language language in m_languages)
                    {
                        // Check if system language will has precedense in the selecting of default language
                        if (((App)System.Windows.Application.Current).GetCustomLanguage() == language.FileName)
                        {
                            // The language named by the application's GetCustomLanguage wins over
                            // list order, and the choice is written back to the options so the
                            // next call matches directly.
                            App.Options.AppOptions.Language = language.FileName;
                            return language;
                        }
                    }
                    // Otherwise the first language found in the folder is used and saved to the
                    // options.
                    App.Options.AppOptions.Language = m_languages[0].FileName;
                    return m_languages[0];

                }

                // Only an empty storage ends here.
                throw new Exception("Language storage is empty.");
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get language. " + ex.Message);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the languages available.
        /// </summary>
        public List<Language> Languages
        {
            get
            {
                return m_languages;
            }
        }

        #endregion

    }

    /// <summary>
    /// Defines language.
    /// </summary>
    public class Language
    {
        #region Private Attributes

        private string m_filePath = string.Empty;
        private string m_languageCountryRegion = string.Empty;
        private string m_cultureName = string.Empty;
        /// <summary>
        /// Created on the first read of File and reused for every later read, including the
        /// definition reloads and text lookups.
        /// </summary>
        private XmlDocument _XMLDoc = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="cultureName">Culture name</param>
        /// <param name="languageCountryRegion">Language</param>
        /// <param name="filePath">Language definition file absolute path</param>
        public Language(string cultureName, string languageCountryRegion, string filePath)
        {
            m_cultureName = cultureName;
            m_languageCountryRegion = languageCountryRegion;
            m_filePath = filePath;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the culture name.
        /// </summary>
        public string CultureName
        {
            get
            {
                return m_cultureName;
            }
        }

        /// <summary>
        /// Gets the language - country / region;
        /// </summary>
        public string LanguageCountryRegion
        {
            get
            {
                return m_languageCountryRegion;
            }
        }

        /// <summary>
        /// Gets the language file path.
        /// </summary>
        public string FilePath
        {
            get
            {
                return m_filePath;
            }
        }

        /// <summary>
        /// Gets the language file.
        /// </summary>
        public XmlDocument File
        {
            get
            {
                if (_XMLDoc == null)
                {
                    _XMLDoc = new XmlDocument();
                    _XMLDoc.XmlResolver = null;
                    _XMLDoc.Load(FilePath);
                }
                return _XMLDoc;
            }
        }


        /// <summary>
        /// Gets the language file name.
        /// </summary>
        public string FileName
        {
            get
            {
                // File name with extension, taken from the full path, e.g. "fi-FI.xml"; this is
                // the value compared with the language option.
                return Path.GetFileName(m_filePath);
            }
        }

        #endregion
    }
}
