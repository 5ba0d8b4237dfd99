/*
 * Reads and writes a password-protected zip package of table files grouped by folder, with an
 * identification XML at its root. Opening from a path walks the zip entries and sorts .vbn and
 * .vdb files into Files by top-level folder and table name, and it deserializes the identification
 * entry. SaveFileToPath does the reverse: it writes Files, optional text tables and the
 * identification XML into a temporary folder and zips that folder. Both sides build the zip
 * password from the package's file name, so a renamed package is opened with a different password
 * than the one it was written with. GetLanguageFiles pairs text and help-text tables from the
 * TEXTS folder by their numbers.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml.Serialization;
using System.Globalization;
using PELDEBEX.CommUtils;

namespace FileHandler
{
    public class RENLATOR
    {
        private const string cVdbExtension = ".vdb";
        private const string cVbnExtension = ".vbn";
        private const string cIdentificationInfoName = "IdentificationInfo.xml";
        /// <summary>
        /// Folder key under which the language link table and the numbered text and help-text
        /// tables are stored.
        /// </summary>
        private const string cTextPath = "TEXTS";

        private RENLATORIdentification m_IdentificationInfo;
        private string m_FilePath;

        /// <summary>
        /// The outer key is the top-level folder in the package and the inner key is the table
        /// name. For .vbn files that name is the version number as text, and for .vdb files it is
        /// the name without extension. FileCount counts only the outer folders, so two tables in
        /// one folder give 1.
        /// </summary>
        public Dictionary<string, Dictionary<string, VFile>> Files = new Dictionary<string, Dictionary<string, VFile>>();

        /// <summary>
        /// Loads the whole package during construction. Any read failure propagates, and FilePath
        /// is set only after reading succeeds.
        /// </summary>
        public RENLATOR(string filePath)
        {
            _readRenlator(filePath);
            this.FilePath = filePath;
        }

        /// <summary>
        /// Starts with an empty Files and a null FilePath, to be filled by AddFile and written with
        /// SaveFileToPath, which serializes this identification.
        /// </summary>
        public RENLATOR(RENLATORIdentification identification)
        {
            this.IdentificationInfo = identification;
        }

        public int FileCount { get { return Files.Count; } }

        public RENLATORIdentification IdentificationInfo
        {
            get { return m_IdentificationInfo; }
            set { m_IdentificationInfo = value;}
        }

        public string FilePath
        {
            get { return m_FilePath; }
            private set { m_FilePath = value;}
        }

        /// <summary>
        /// Opens only the identification entry, with the same file-name-based password as the full
        /// reader, and loads no tables.
        /// </summary>
        public static RENLATORIdentification GetIdentificationInfo(string filePath)
        {
            using (ZipFile zf = new ZipFile(new FileStream(filePath, FileMode.Open, FileAccess.Read)))
            {
                try
                {
                    zf.Password = "test" + Path.GetFileName(filePath);
                    ZipEntry zEntry = zf.GetEntry("IdentificationInfo.xml");
                    XmlSerializer xmlS = new XmlSerializer(typeof(RENLATORIdentification));
                    return (RENLATORIdentification)xmlS.Deserialize(zf.GetInputStream(zEntry));
                }
                finally
                {
                    zf.Close(); 
                }
            }
        }
        /// <summary>
        /// Creates the folder dictionary on first use and replaces any table already stored under
        /// the same name, so the last file added for a key and table wins.
        /// </summary>
        public void AddFile(string key, string table, VFile file)
        {
            Dictionary<string, VFile> fileDic = new Dictionary<string, VFile>();
            if(this.Files.ContainsKey(key))
            {
                fileDic = this.Files[key];
            }
            else
            {
                this.Files.Add(key, fileDic);
            }

            if (fileDic.ContainsKey(table))
            {
                bool removed = fileDic.Remove(table);
            }
            
            fileDic.Add(table, file);
        }
        /// <summary>
        /// Returns null when either the folder key or the table name is missing, and adds nothing
        /// to Files.
        /// </summary>
        public VFile GetFile(string key, string table)
        {
            Dictionary<string, VFile> fileDic = new Dictionary<string, VFile>();
            if (this.Files.ContainsKey(key))
            {
                fileDic = this.Files[key];
            }
            else
            {
                return null;
            }

            if (fileDic.ContainsKey(table))
            {
                return fileDic[table];
            }
            return null;
        }

        /// <summary>
        /// The link table is looked up as "Sprachen" under TEXTS. A stored file of another VFile
        /// type makes the cast throw.
        /// </summary>
        public VDBFile GetLanguageLinkFile()
        {
            VFile retVal = this.GetFile(cTextPath, "Sprachen");
            if (retVal != null)
            {
                return (VDBFile)retVal;
            }
            return null;
        }

        /// <summary>
        /// Works in two passes. The first sorts TEXTS tables by prefix into text languages and help
        /// texts keyed by number; the second attaches each help text to the language with the same
        /// number, so table order in the folder does not matter. Help texts with no matching text
        /// table are dropped, and two text tables with the same number make Add throw.
        /// </summary>
        public Dictionary<int, DCTLanguage> GetLanguageFiles()
        {
            Dictionary<int, DCTLanguage> retVal = new Dictionary<int, DCTLanguage>();
            Dictionary<int, VDBFile> helptexts = new Dictionary<int, VDBFile>();

            if (this.Files.ContainsKey(cTextPath))
            {
                string type = string.Empty;
                int number = 0;
                // The loop variable's type casts every value stored under TEXTS to VDBFile.
                foreach (VDBFile textTable  in this.Files[cTextPath].Values)
                {
                    if (this.ParseDCTFileName(textTable.Name, out type, out number))
                    {
                        // Prefixes are compared in lower case with the German culture.
                        // "DCTText_de.3.vdb" gives type "DCTText", which matches "dcttext", and
                        // number 3.
                        if (type.ToLower(new CultureInfo("de-DE", true)).Equals("dcttext") || type.ToLower(new CultureInfo("de-DE", true)).Equals("dcttxt"))
                        {
                            retVal.Add(number, new DCTLanguage(number, textTable));
                        }
                        else if (type.ToLower(new CultureInfo("de-DE", true)).Equals("dcthtextt") || type.ToLower(new CultureInfo("de-DE", true)).Equals("dcthtextw"))
                        {
                            helptexts.Add(number, textTable);
                        }
                    }
                }
            }

            foreach (DCTLanguage language in retVal.Values)
            {
                if (helptexts.ContainsKey(language.Number))
                {
                    language.HelpTextFile = helptexts[language.Number];
                }
            }

            return retVal;
        }

        #region reading the file
        /// <summary>
        /// Splits a table file name into the text before the first '_' and the integer after the
        /// first '.' of the name without extension. For "DCTHTextT_en.12.vdb" the name is
        /// "DCTHTextT_en.12", which gives type "DCTHTextT" and number 12. A name with no '.' before
        /// the extension yields the whole name as the number text, that fails to parse, and false
        /// is returned.
        /// </summary>
        private bool ParseDCTFileName(string fileName, out string type, out int number)
        {
            number = 0;
            type = string.Empty;
            string name = Path.GetFileNameWithoutExtension(fileName);
            // Names without '_', like the language link file in the same folder, are not text
            // files.
            if (fileName.Contains(".vdb") && name.IndexOf('_') >= 0)
            {
                type = name.Substring(0, name.IndexOf('_'));
                
                // The number is the text after the first '.'.
                string sNumber = name.Substring(name.IndexOf('.') + 1, name.Length - name.IndexOf('.') - 1);
                // On failure TryParse sets number to 0, while type keeps the prefix even though
                // false is returned.
                if (int.TryParse(sNumber, out number))
                {
                    return true;
                }
            }
            return false;
        }
        private int countStream(ZipEntry entry)
        {
            // The uncompressed size of the entry comes from the archive's directory, so the entry
            // stream is not read to count it.
            return (int)entry.Size;
        }

        /// <summary>
        /// Each file entry is routed by its name, so entries other than .vbn files, .vdb files and
        /// the identification XML are skipped.
        /// </summary>
        private void _readRenlator(string filePath)
        {
            using (ZipFile zf = new ZipFile(new FileStream(filePath, FileMode.Open, FileAccess.Read)))
            {
                // Must be set before any entry stream is opened, since encrypted entries are read
                // with it.
                zf.Password = "test" + Path.GetFileName(filePath);
                
                StreamConverter sconv = new StreamConverter();
                
                try
                {
					foreach(ZipEntry entry in zf)
                    {
                        
                        if (!entry.IsFile)
                        {
                            continue; // Ignore directories
                        }
                        
                        ushort version = 0;
                        // Zip entry names use '/' (as the package is written by Zip); they are
                        // taken with backslashes, the first segment is the folder key and the rest
                        // is the table name.
                        string name = entry.Name.Replace('/', '\\');
                        // "TEXTS\Sprachen.vdb" gives key "TEXTS" and file "Sprachen.vdb", and
                        // deeper entries keep their remaining path, with backslashes, in file. A
                        // root entry such as "IdentificationInfo.xml" has no backslash, so key is
                        // the whole name and file is left unchanged.
                        string key = name.Split(new char[] { '\\' })[0];
                        string file = name.Replace(key + "\\", "");
                        if (file.Equals(cIdentificationInfoName))
                        {//the Identification File
                            // The entry is fetched again by its root name. A parse failure inside
                            // the reader is swallowed and leaves IdentificationInfo unchanged.
                            ZipEntry zEntry = zf.GetEntry(cIdentificationInfoName);
                            this._readIdentificationFile(zf.GetInputStream(zEntry));
                        }
                        else if(file.ToLower().EndsWith(".vbn"))
                        {//if is tabel beschreibungsdatei
                            // Only names that are a plain number once ".vbn" is removed are kept.
                            // "7.vbn" is stored under table "7" as version 7, while "a7.vbn" is
                            // skipped.
                            if(ushort.TryParse(file.Replace(".vbn", ""), out version))
                            {
                                // The size comes from the entry, the bytes from its stream.
                                this.AddFile(key, version.ToString(), new VBNFile((uint)version, sconv.GetFileAsByteArray(zf.GetInputStream(entry), this.countStream(entry))));
                            }
                        }
                        else if(file.ToLower().EndsWith(".vdb"))
                        {//if tabledatendatei
                            // The table key drops ".vdb", but the VDBFile keeps the full file
                            // name, which ParseDCTFileName later checks for ".vdb".
                            this.AddFile(key, file.Replace(".vdb", ""), new VDBFile(sconv.GetFileAsByteArray(zf.GetInputStream(entry), this.countStream(entry)), file));
                        }
                    }
                }
                finally
                {
                    zf.Close(); 
                }
            }
        }

        #endregion
        #region creating a file
        /// <summary>
        /// Saves without language texts, so ContainsTexts is not touched.
        /// </summary>
        public void SaveFileToPath(string fileName)
        {
            this.SaveFileToPath(fileName, null);
        }

        /// <summary>
        /// Builds the package in a fresh temp folder. If the target exists, it is read first and
        /// its tables missing here are merged into Files; then texts, Files and the identification
        /// XML are written and zipped to fileName. The password depends on the target file name,
        /// the same way the reader derives it.
        /// </summary>
        public void SaveFileToPath(string fileName, IApplicationTextProvider texts)
        {
            Zip zip = new Zip();
            zip.Password = "test" + Path.GetFileName(fileName);
            
            if (File.Exists(fileName))
            {
                // Reads the existing package and merges into Files any table this instance lacks,
                // so tables not set here are written again.
                this._deleteOldPackage(fileName);
            }

            // A new GUID folder under the temp path keeps each save's files apart. The delete
            // below only clears a leftover folder with the same name.
            string pathToCreatePackage = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            if (Directory.Exists(pathToCreatePackage))
            {
                Directory.Delete(pathToCreatePackage, true);
            }
            DirectoryInfo di = Directory.CreateDirectory(pathToCreatePackage);

            if (texts != null)
            {
                try
                {
                    if (texts.LanguageLinkFile != null)//souldn't be null because a language must at least contain DCTLanguage and vice vera
                    {
                        string langPath = Path.Combine(pathToCreatePackage, cTextPath);
                        DirectoryInfo dir = Directory.CreateDirectory(langPath);
                        string linkFilePath = Path.Combine(langPath, texts.LanguageLinkFile.Name);
                        // Each target path is checked against the temp folder because names go
                        // into Path.Combine, and a name such as "..\x" or an absolute path would
                        // land outside it. Such files are skipped silently.
                        if (_isInsideFolder(pathToCreatePackage, linkFilePath))
                        {
                            CFileSystem.SaveFileContent(linkFilePath, texts.LanguageLinkFile.GetAsBinary());
                        }
                        foreach (KeyValuePair<int, DCTLanguage> dct in texts.DCTLanguages)
                        {
                            if (dct.Value.TextFile != null)
                            {
                                string textFilePath = Path.Combine(langPath, dct.Value.TextFile.Name);
                                if (_isInsideFolder(pathToCreatePackage, textFilePath))
                                {
                                    CFileSystem.SaveFileContent(textFilePath, dct.Value.TextFile.GetAsBinary());
                                }
                            }
                            if (dct.Value.HelpTextFile != null)//optional
                            {
                                string helpFilePath = Path.Combine(langPath, dct.Value.HelpTextFile.Name);
                                if (_isInsideFolder(pathToCreatePackage, helpFilePath))
                                {
                                    CFileSystem.SaveFileContent(helpFilePath, dct.Value.HelpTextFile.GetAsBinary());
                                }
                            }
                        }
                        // Set only when a link file exists, and before the identification XML is
                        // serialized below, so the flag is written into the package.
                        this.IdentificationInfo.ContainsTexts = true;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while writing texts removes the temp folder and rethrows a
                    // wrapped exception, with the original kept as InnerException.
                    Directory.Delete(pathToCreatePackage, true);
                    throw new Exception("Error in saving texts to package " + fileName + ": " + ex.Message, ex);
                }
            }

            // Written after the texts, so a TEXTS key in Files writes into the same folder as the
            // provider's files, and a file with the same name is saved again from Files.
            foreach (string tableKey in this.Files.Keys)
            {
                string path = Path.Combine(pathToCreatePackage, tableKey);
                if (!_isInsideFolder(pathToCreatePackage, path))
                {
                    continue;
                }
                DirectoryInfo subdi = Directory.CreateDirectory(path);
                foreach (KeyValuePair<string, VFile> file in this.Files[tableKey])
                {
                    string fullPathFile = Path.Combine(path, file.Key);
                    // The extension is appended by type only when it is missing from the path.
                    // Table "12" of a VBNFile becomes "12.vbn" and a VDBFile "Sprachen" becomes
                    // "Sprachen.vdb", matching what the reader strips.
                    if (file.Value is VBNFile && !fullPathFile.ToLower(new CultureInfo("de-DE", true)).Contains(".vbn"))
                    {
                        fullPathFile += ".vbn";
                    }
                    else if (file.Value is VDBFile && !fullPathFile.ToLower(new CultureInfo("de-DE", true)).Contains(".vdb"))
                    {
                        fullPathFile += ".vdb";
                    }
                    if (!_isInsideFolder(pathToCreatePackage, fullPathFile))
                    {
                        continue;
                    }
                    CFileSystem.SaveFileContent(fullPathFile, file.Value.GetAsBinary());
                }
            }

            // The zip is written only if the identification XML was saved; otherwise the temp
            // folder is removed and the failure is thrown without setting FilePath.
            if (this._saveIdentificationInfo(pathToCreatePackage))
            {
                if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                {
                    DirectoryInfo dic = Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                }
                bool suc = zip.CreateZip(fileName, pathToCreatePackage);
            }
            else
            {
                Directory.Delete(pathToCreatePackage, true);
                throw new Exception("Error in saving " + cIdentificationInfoName + " to package " + fileName);
            }
           
            // FilePath is updated only after the identification XML was written and the zip call
            // returned.
            this.FilePath = fileName;
            Directory.Delete(pathToCreatePackage, true);
        }

        /// <summary>
        /// Both paths are made absolute, trailing separators are trimmed, and the two are compared
        /// without case. Requiring a separator after the root keeps siblings out: with root
        /// "C:\tmp\a", "C:\tmp\a\x" is inside, "C:\tmp\ab" is not, and the root itself counts as
        /// inside.
        /// </summary>
        private static bool _isInsideFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return full.Equals(root, StringComparison.OrdinalIgnoreCase)
                || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Opens the package at fileName and copies into Files every folder and table this instance
        /// does not have yet, keeping the entries already here. Any failure, such as a wrong
        /// password or an unreadable file, is ignored and leaves Files as merged so far.
        /// </summary>
        private void _deleteOldPackage(string fileName)
        {
            try
            {
                RENLATOR renlator = new RENLATOR(fileName);

                foreach (string key in renlator.Files.Keys)
                {
                    foreach (string table in renlator.Files[key].Keys)
                    {
                        if (this.GetFile(key, table) == null)
                        {
                            this.AddFile(key, table, renlator.Files[key][table]);
                        }
                    }
                }
            }
            catch (Exception)
            {
            } 
        }

        /// <summary>
        /// Serializes IdentificationInfo into the root of the temp folder, where the reader looks
        /// for it. Any error is printed to the console and reported as false instead of being
        /// thrown.
        /// </summary>
        private bool _saveIdentificationInfo(string path)
        {
            try
            {
                XmlSerializer xmlS = new XmlSerializer(typeof(RENLATORIdentification));
                TextWriter writer = new StreamWriter(Path.Combine(path, cIdentificationInfoName));
                xmlS.Serialize(writer, this.IdentificationInfo);
                writer.Close();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Wraps the bytes in a MemoryStream so both overloads share one parser.
        /// </summary>
        private bool _readIdentificationFile(byte[] content)
        {
            return this._readIdentificationFile(new MemoryStream(content));
        }

        /// <summary>
        /// Replaces IdentificationInfo on success. Any deserialization error returns false and
        /// leaves the current value unchanged.
        /// </summary>
        private bool _readIdentificationFile(Stream stream)
        {
            try
            {
                XmlSerializer xmlS = new XmlSerializer(typeof(RENLATORIdentification));
                TextReader reader = new StreamReader(stream);
                this.IdentificationInfo = (RENLATORIdentification)xmlS.Deserialize(reader);
                reader.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
