/*
 * Finds language files on disk, switches the application's active language, and answers text
 * lookups from the active language document. ReloadLanguages scans the review folder and fills the
 * catalog. ChangeLanguage then takes the selected document from the catalog and points the main
 * window's "Strings" data provider at its file. It also rebuilds the parameter texts from the
 * destination folder, sets the test-signal description texts and refreshes the bindings.
 * LookupText and SelectText read from the document chosen by ChangeLanguage. Until ChangeLanguage
 * has run they log an error and return an empty string. The public methods that touch shared state
 * lock on this instance.
 */
using MultiMonitor.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Xml;

namespace App.Drives
{
    public class LocalizationManager : LocalizationBase
    {
        private const string ParameterTexts = "ParameterTexts";
        private const string ParameterText = "ParameterText";
        private const string ParameterUnits = "ParameterUnits";
        private const string ParameterUnit = "ParameterUnit";
        private const string ParameterGroups = "ParameterGroups";
        private const string ParameterGroup = "ParameterGroup";
        private const string ID = "ID";
        private const string Module = "Module";
        private const string Table = "Table";
        private const string Text = "Text";
        private const string HelpText = "HelpText";
        private const string Unit = "Unit";
        private const string Name = "Name";
        private const string LanguageTextEventBasePath = "lang_text_event_";
        private const string Language = "Language";

        /// <summary>
        /// Catalog of language files found on disk. ReloadLanguages fills it; GetLanguages and
        /// GetLanguageText read it, and ChangeLanguage takes the selected language from it.
        /// </summary>
        private LanguageCatalog dctLanguageInfo;
        /// <summary>
        /// Active language; null until ChangeLanguage succeeds. Every lookup through SelectText
        /// queries its Document.
        /// </summary>
        private LanguageFile dctLanguageDocuments;
        private Strings strings;

        /// <summary>
        /// Folder scanned for language XML files, resolved once in the constructor against the
        /// application base directory.
        /// </summary>
        private string multilanguagereviewfolder = string.Empty;

        /// <summary>
        /// Folder holding the per-group parameter text files that LoadParameterTexts reads.
        /// </summary>
        private string multilanguagedestinationfolder = string.Empty;

        public LocalizationManager()
        {
            // The constructor only resolves the folders and creates an empty catalog; nothing is
            // read from disk until ReloadLanguages is called. A failure is rethrown carrying only
            // the original message, not as an inner exception.
            try
            {
                dctLanguageInfo = new LanguageCatalog();

                multilanguagereviewfolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringPool.ReadString(65902));
                multilanguagedestinationfolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringPool.ReadString(65929));

                // The string resources are built around this manager, so their texts resolve
                // through its lookups.
                strings = new Strings(new StringResources(this));
            }
            catch (Exception ex)
            {
                throw new Exception("MultiLanguageSupportClass failed : " + ex.Message);
            }
        }

        /// <summary>
        /// For each *.xml file in the review folder, the file name up to its first dot becomes the
        /// language key. The root element's Language attribute becomes the content, and both are
        /// added to the catalog with the full path. For example, "de.xml" gives the key "de".
        /// </summary>
        private void readMultiLanguageXMLFilesFromDisk()
        {
            try
            {
                DirectoryInfo multiLanguageFolder = new DirectoryInfo(multilanguagereviewfolder);
                FileInfo[] multilanguagefilesinfo = multiLanguageFolder.GetFiles("*.xml");

                for (int i = 0; i < multilanguagefilesinfo.Length; i++)
                {
                    string multilanguagefilename = multilanguagefilesinfo[i].Name;
                    // Every name matched by "*.xml" contains a dot, so IndexOf finds one.
                    string language = multilanguagefilename.Substring(0, multilanguagefilename.IndexOf("."));

                    // The path is rebuilt from the review folder and the bare file name rather
                    // than taken from FileInfo.FullName.
                    string multilanguagereviewfile = getMultilanguageFile(multilanguagefilename);

                    string content = readMultiLanguageXMLFile(multilanguagereviewfile);

                    dctLanguageInfo.AddDCTLanguage(new LanguageFile(language, content, multilanguagereviewfile));
                }
            }
            catch (Exception ex)
            {
                throw new Exception("readMultiLanguageXMLFilesFromDisk failed : " + ex.Message);
            }
        }

        public IStrings Strings
        {
            get
            {
                return strings;
            }
        }

        /// <summary>
        /// Loads the whole file and returns only the root element's Language attribute. A missing
        /// attribute or an empty value throws. The messages are wrapped at each level: a file
        /// without the attribute surfaces from ReloadLanguages as "initializeMultiLanguageSupport
        /// failed : readMultiLanguageXMLFilesFromDisk failed : readMultiLanguageXMLFile failed :
        /// Could not find attribute Language".
        /// </summary>
        private string readMultiLanguageXMLFile(string multilanguagereviewfile)
        {
            try
            {
                string content = string.Empty;

                XmlDocument xmlDocument = new XmlDocument();

                xmlDocument.Load(multilanguagereviewfile);

                XmlElement rootNode = xmlDocument.DocumentElement;

                if (rootNode == null)
                {
                    throw new Exception("Could not find rootnode");
                }

                XmlAttribute attribute = rootNode.Attributes[Language];

                if (attribute == null)
                {
                    throw new Exception("Could not find attribute Language");
                }

                content = attribute.Value;

                // An attribute present but set to "" counts as missing.
                if (content.Equals(string.Empty))
                {
                    throw new Exception("Language attribute content is empty");
                }

                return content;
            }
            catch (Exception ex)
            {
                throw new Exception("readMultiLanguageXMLFile failed : " + ex.Message);
            }
        }

        /// <summary>
        /// Joins the review folder, a backslash and the file name; a folder F and the name "de.xml"
        /// give F\de.xml.
        /// </summary>
        private string getMultilanguageFile(string multilanguagefilename)
        {
            try
            {
                string multilanguagefile = multilanguagereviewfolder;
                multilanguagefile += @"\";
                multilanguagefile += multilanguagefilename;

                return multilanguagefile;
            }
            catch (Exception ex)
            {
                throw new Exception("getMultilanguageFile failed : " + multilanguagefilename + " - " + ex.Message);
            }
        }

        /// <summary>
        /// The order of steps matters. The data provider is repointed first. Parameter texts are
        /// loaded next; they call LookupText against the already-replaced active document. Then the
        /// description texts are set, and UpdateBindings runs last so bindings refresh only after
        /// every text has changed.
        /// </summary>
        private void changeLanggaugeUsingMultiLangauageDocuments()
        {
            lock (this)
            {
                try
                {
                    string p = dctLanguageDocuments.AbsoluteFilePathLocation;

                    XmlDataProvider stringsXmlData = null;

                    // With no main window, the data provider step is skipped, but the parameter
                    // and description texts are still loaded.
                    if (Application.Current.MainWindow != null)
                    {
                        // The main window must be a MainWindow3 holding a resource keyed
                        // "Strings". Otherwise FindResource fails and the whole switch is reported
                        // as failed.
                        var mainWindow = Application.Current.MainWindow as MainWindow3;
                        stringsXmlData = (XmlDataProvider)mainWindow.FindResource("Strings");
                        // The path is passed with UriKind.RelativeOrAbsolute.
                        stringsXmlData.Source = new Uri(p, UriKind.RelativeOrAbsolute);
                    }

                    // The catalog's language string is parsed into the code used to pick parameter
                    // files.
                    LoadParameterTexts(LanguageNames.Parse(dctLanguageDocuments.Language));

                    setMultilanguagetestsignaldescription(dctLanguageDocuments.Document);
                    MultiMonitor.Resources.Strings.UpdateBindings();
                }
                catch (Exception ex)
                {
                    throw new Exception("changeLanggaugeUsingMultiLangauageDocuments failed : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Clears the registry and rebuilds it from the destination folder. Then the group id to
        /// display name table is rebuilt from texts in the active language.
        /// </summary>
        private void LoadParameterTexts(LanguageCode language)
        {
            try
            {
                LanguageRegistry.Clear();

                DirectoryInfo destinationFolder = new DirectoryInfo(multilanguagedestinationfolder);
                List<FileInfo> parameterFiles = new List<FileInfo>();

                // If the folder is missing or cannot be listed, the method returns quietly. The
                // registry stays cleared and the group names are not set.
                try
                {
                    FileInfo[] defaultFiles = destinationFolder.GetFiles(StringPool.ReadString(63867) + LanguageNames.GetName((LanguageCode)ConstantPool.ReadInt32(16152)) + ".");
                    FileInfo[] languageFiles = destinationFolder.GetFiles(StringPool.ReadString(63867) + LanguageNames.GetName(language) + ".");

                    foreach (FileInfo languageFile in languageFiles)
                    {
                        parameterFiles.Add(languageFile);
                    }

                    // Default-language files fill the gaps. A default file is skipped when its
                    // name, with the default language name removed, equals some selected-language
                    // file's name with that language removed. This lets a language-specific file
                    // take the place of its default counterpart for the same group.
                    foreach (FileInfo defaultFile in defaultFiles)
                    {
                        if (!parameterFiles.Exists(f => defaultFile.Name.Replace(LanguageNames.GetName((LanguageCode)ConstantPool.ReadInt32(31299)), "").Equals(f.Name.Replace(LanguageNames.GetName(language), ""))))
                        {
                            parameterFiles.Add(defaultFile);
                        }
                    }
                }
                catch
                {
                    return;
                }

                foreach (FileInfo parameterFile in parameterFiles)
                {
                    // File names are split on a separator character. Only names yielding the
                    // expected number of parts are registered; all others are ignored.
                    string[] nameParts = parameterFile.Name.Split(new char[] { (char)ConstantPool.ReadInt32(16180) });

                    if (nameParts.Length == ConstantPool.ReadInt32(16184))
                    {
                        string groupName = nameParts[ConstantPool.ReadInt32(16188)];
                        // Dots are stripped from the language part so it can be matched inside the
                        // file name below.
                        string languageName = nameParts[ConstantPool.ReadInt32(16192)].Replace(".", "");

                        XmlDocument document = new XmlDocument();
                        document.Load(parameterFile.FullName);
                        ParameterSet parameters = ReadParameterSet(document);
                        ParameterSet defaultParameters;

                        // For a language other than the default, the matching default-language
                        // file is loaded as well. This way each group is registered with both its
                        // own set and the default set.
                        if (language != (LanguageCode)ConstantPool.ReadInt32(16196))
                        {
                            document = new XmlDocument();
                            // Replace swaps every occurrence of the language name in the file
                            // name only; folder names are kept.
                            document.Load(Path.Combine(parameterFile.DirectoryName, parameterFile.Name.Replace(languageName, LanguageNames.GetName((LanguageCode)ConstantPool.ReadInt32(16200)))));
                            defaultParameters = ReadParameterSet(document);
                        }
                        else
                        {
                            // For the default language, the same set serves as both.
                            defaultParameters = parameters;
                        }

                        // The group name taken from the file name is the registry key for both
                        // sets.
                        LanguageRegistry.Register(groupName, parameters, defaultParameters);
                    }
                }

                // Each group id gets its display text from the active language document. A missing
                // entry gives an empty name, because LookupText logs rather than throws. A
                // repeated id would make Dictionary.Add throw, which is wrapped below.
                Dictionary<int, string> groupNames = new Dictionary<int, string>();
                groupNames.Add(ConstantPool.ReadInt32(16204), LookupText(StringPool.ReadString(22893)));
                groupNames.Add(ConstantPool.ReadInt32(16208), LookupText(StringPool.ReadString(63870)));
                groupNames.Add(ConstantPool.ReadInt32(16212), LookupText(StringPool.ReadString(63919)));
                groupNames.Add(ConstantPool.ReadInt32(16216), LookupText(StringPool.ReadString(47966)));
                groupNames.Add(ConstantPool.ReadInt32(16220), LookupText(StringPool.ReadString(63968)));
                groupNames.Add(ConstantPool.ReadInt32(16224), LookupText(StringPool.ReadString(64017)));
                groupNames.Add(ConstantPool.ReadInt32(16228), LookupText(StringPool.ReadString(64066)));
                groupNames.Add(ConstantPool.ReadInt32(16232), LookupText(StringPool.ReadString(64115)));
                groupNames.Add(ConstantPool.ReadInt32(16236), LookupText(StringPool.ReadString(64164)));
                groupNames.Add(ConstantPool.ReadInt32(16240), LookupText(StringPool.ReadString(64213)));
                groupNames.Add(ConstantPool.ReadInt32(16244), LookupText(StringPool.ReadString(64262)));
                groupNames.Add(ConstantPool.ReadInt32(16248), LookupText(StringPool.ReadString(64311)));
                groupNames.Add(ConstantPool.ReadInt32(16252), LookupText(StringPool.ReadString(64360)));
                groupNames.Add(ConstantPool.ReadInt32(16256), LookupText(StringPool.ReadString(64409)));
                groupNames.Add(ConstantPool.ReadInt32(16260), LookupText(StringPool.ReadString(64458)));
                groupNames.Add(ConstantPool.ReadInt32(16264), LookupText(StringPool.ReadString(64507)));
                groupNames.Add(ConstantPool.ReadInt32(16268), LookupText(StringPool.ReadString(64556)));
                groupNames.Add(ConstantPool.ReadInt32(16272), LookupText(StringPool.ReadString(64605)));
                groupNames.Add(ConstantPool.ReadInt32(16276), LookupText(StringPool.ReadString(64654)));
                groupNames.Add(ConstantPool.ReadInt32(16280), LookupText(StringPool.ReadString(64703)));
                groupNames.Add(ConstantPool.ReadInt32(16284), LookupText(StringPool.ReadString(64752)));
                groupNames.Add(ConstantPool.ReadInt32(16288), LookupText(StringPool.ReadString(64801)));
                groupNames.Add(ConstantPool.ReadInt32(16292), LookupText(StringPool.ReadString(64850)));
                groupNames.Add(ConstantPool.ReadInt32(16296), LookupText(StringPool.ReadString(64899)));
                groupNames.Add(ConstantPool.ReadInt32(16300), LookupText(StringPool.ReadString(64948)));
                groupNames.Add(ConstantPool.ReadInt32(16304), LookupText(StringPool.ReadString(64997)));

                LanguageRegistry.SetGroupNames(groupNames);
            }
            catch (Exception ex)
            {
                throw new Exception(StringPool.ReadString(65046) + ex.Message);
            }
        }

        /// <summary>
        /// Reads the children of /master/MultilanguageText/Text/Text. For each child whose ID
        /// contains a marker string, the marker is removed from the ID and the rest is used as the
        /// key for the child's inner text. An ID made of the marker plus "Foo" sets the text for
        /// key "Foo". Replace removes every occurrence of the marker, not only a leading one.
        /// </summary>
        private void setMultilanguagetestsignaldescription(XmlDocument multilanguagetestsignaldescription)
        {
            try
            {
                XmlNode node = null;
                string xmlPath = string.Empty;
                xmlPath = "/master/MultilanguageText/Text/Text";

                node = multilanguagetestsignaldescription.SelectSingleNode(xmlPath);

                // A document without this section fails the whole language switch.
                if (node == null)
                {
                    throw new Exception("Could not find rootnode");
                }

                foreach (XmlNode xmlDocumentNode in node.ChildNodes)
                {
                    // Children without an ID attribute are passed over.
                    if (xmlDocumentNode.Attributes["ID"] != null)
                    {
                        if (xmlDocumentNode.Attributes["ID"].Value.Contains(StringPool.ReadString(65377)))
                        {
                            var multilanguageDcttextdescription = xmlDocumentNode.Attributes["ID"].Value.Replace(StringPool.ReadString(65377), "");

                            TextHelper.SetText(multilanguageDcttextdescription, xmlDocumentNode.InnerText);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("setMultilanguagetestsignaldescription failed : " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the available language files so that the language can be switched quickly
        /// </summary>
        public void ReloadLanguages()
        {
            lock (this)
            {
                try
                {
                    // ChangeLanguage takes its document from the catalog filled here, so this has
                    // to run first.
                    readMultiLanguageXMLFilesFromDisk();
                }
                catch (Exception ex)
                {
                    throw new Exception("initializeMultiLanguageSupport failed : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Switches the active viewing language to the language selected in the catalog
        /// </summary>
        public void ChangeLanguage()
        {
            lock (this)
            {
                try
                {
                    // The active document is replaced before the switch runs. If a later step
                    // throws, lookups already use the new document.
                    dctLanguageDocuments = dctLanguageInfo.getDCTLanguageXMLDocuments();
                    changeLanggaugeUsingMultiLangauageDocuments();
                }
                catch (Exception ex)
                {
                    throw new Exception("setLanguage failed : " + ex.Message);
                }
            }
        }

        public List<LanguageFile> GetLanguages()
        {
            try
            {
                // Hands out the catalog's dctLanguages list as it stands.
                return dctLanguageInfo.dctLanguages;
            }
            catch (Exception ex)
            {
                throw new Exception("getAvailableLanguages failed " + ex.Message);
            }
        }

        /// <summary>
        /// Linear search by Name using case-sensitive Equals; the first match wins. No match throws
        /// "translateLanguagestring Could not find key".
        /// </summary>
        public string GetLanguageText(string key)
        {
            try
            {
                foreach (LanguageFile d in dctLanguageInfo.dctLanguages)
                {
                    if (d.Name.Equals(key))
                    {
                        return d.Language;
                    }
                }
                throw new Exception("Could not find key");
            }
            catch (Exception ex)
            {
                throw new Exception("translateLanguagestring " + ex.Message);
            }
        }

        /// <summary>
        /// The key is placed unescaped inside single quotes, so it must not contain an apostrophe.
        /// Such a key makes the expression invalid, which SelectText logs and answers with an empty
        /// string.
        /// </summary>
        public string LookupText(string key)
        {
            string searchStr = "/master/Strings/String[@Language='" + key + "']";

            return SelectText(searchStr);
        }

        /// <summary>
        /// Lookup failures do not reach the caller: a missing node, a missing active document or an
        /// invalid expression is written to the error log and returned as an empty string.
        /// </summary>
        public string SelectText(string xmlpath)
        {
            lock (this)
            {
                XmlNode node;

                string foundText;

                try
                {
                    foundText = string.Empty;

                    // Only the first matching node is used, and its full inner text is returned.
                    node = dctLanguageDocuments.Document.SelectSingleNode(xmlpath);

                    if (node == null)
                    {
                        throw new Exception("Could not find rootnode " + xmlpath + StringPool.ReadString(7971));
                    }

                    foundText = node.InnerText;
                    return foundText;
                }
                catch (Exception ex)
                {
                    ErrorLog.Write(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(65891)) + TextHelper.FormatMessage(ex.Message), (LogEntry.LogSeverity)ConstantPool.ReadInt32(16316)));
                    return String.Empty;
                }
            }
        }

        #region private help methods

        /// <summary>
        /// Builds a parameter set from a document's text, unit and group sections. Each section is
        /// optional. The method calls LookupText, so the active language document must already be
        /// set.
        /// </summary>
        private ParameterSet ReadParameterSet(XmlDocument document)
        {
            ParameterSet parameters = new ParameterSet();
            string xmlPath = string.Empty;
            XmlNode node = null;

            xmlPath = StringPool.ReadString(65119);
            node = document.SelectSingleNode(xmlPath);

            if (node != null)
            {
                foreach (XmlNode textNode in node.ChildNodes)
                {
                    // Each text entry must carry both an ID and a text attribute. A missing one
                    // throws here, and the failure surfaces through LoadParameterTexts. A help
                    // text is added only when its attribute exists.
                    parameters.AddText(textNode.Attributes["ID"].Value, textNode.Attributes[StringPool.ReadString(65152)].Value);

                    if (textNode.Attributes[StringPool.ReadString(65161)] != null)
                    {
                        parameters.AddHelpText(textNode.Attributes["ID"].Value, textNode.Attributes[StringPool.ReadString(65161)].Value);
                    }
                }
            }

            xmlPath = StringPool.ReadString(65178);
            node = document.SelectSingleNode(xmlPath);

            if (node != null)
            {
                foreach (XmlNode unitNode in node.ChildNodes)
                {
                    parameters.AddUnit(unitNode.Attributes["ID"].Value, unitNode.Attributes[StringPool.ReadString(8519)].Value);
                }
            }

            // A fixed group is added before the groups read from the document, with its display
            // text taken from the active language.
            parameters.AddGroup(StringPool.ReadString(1223), StringPool.ReadString(1223), LookupText(StringPool.ReadString(65211)));

            xmlPath = StringPool.ReadString(65248);
            node = document.SelectSingleNode(xmlPath);

            if (node != null)
            {
                foreach (XmlNode groupNode in node.ChildNodes)
                {
                    // Nodes of one node type are skipped, and of the rest only those with more
                    // attributes than a set count are read as groups.
                    if (groupNode.NodeType != (XmlNodeType)ConstantPool.ReadInt32(16308))
                    {
                        if (groupNode.Attributes.Count > ConstantPool.ReadInt32(16312))
                        {
                            parameters.AddGroup(groupNode.Attributes[StringPool.ReadString(65283)].Value, groupNode.Attributes[StringPool.ReadString(65296)].Value, groupNode.Attributes[StringPool.ReadString(2409)].Value);
                        }
                    }
                }
            }

            return parameters;
        }
        #endregion
    }
}
