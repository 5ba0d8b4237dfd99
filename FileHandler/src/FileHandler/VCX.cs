/*
 * Opens a VCX archive, a zip that may hold a password-protected inner zip, and builds a tree of
 * packages and files from the content.vdb descriptor at each level. The constructor picks the
 * archive to read in OpenArchive, parses the root content.vdb, recurses through ProcessContent and
 * ProcessFileContent, then closes both archives with ReleaseVCX. Every entry lookup goes through
 * m_archive, so the stream helpers work only while the constructor runs. Afterwards callers use
 * the built tree through RootFolder, UUID, SALT and the package search methods.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Collections.Generic;
using PELDEBEX.CommInterfaces.IVDBFiles;
using ICSharpCode.SharpZipLib.Zip;
using System.Globalization;
using System.Linq;

namespace FileHandler
{
    public class VCX
    {
        /// <summary>
        /// Maps an entry-name prefix to the password tried for entries starting with it;
        /// OpenArchive walks these pairs in dictionary order.
        /// </summary>
        public Dictionary<String, String> m_zipKeyPairs;
        /// <summary>
        /// m_zippArchive is the zip opened from disk, and m_archive is the one all lookups read
        /// from: either the inner zip loaded into memory or the same object as m_zippArchive.
        /// </summary>
        private ZipFile m_archive, m_zippArchive;
        private VCXPackage m_rootFolder;
        public string FilePath;
        private const string defaultPassword = "";

        private const string contentFileName = "content.vdb";

        private const string contentFolderName = "COMPONENTS";
        private const string contentPathId = "PATH";

        private enum ProjectFileLookupCode
        {
            MbootLogicDLL = 0,
            ScriptCommandsXML = 1,
        }

        private VCXFile _mbootLogicDLL;
        private VCXFile _scriptCommandsXML;

        //Summary: Processing Content of the vcx file
        //         List of all containing packages, files and subfiles
        //Version:    1.0.0
        public VCX(string filePath, bool allowAllFileExtensions)
        {
            // Filled before the try block so the key table exists before any step that can throw.
            m_zipKeyPairs = new Dictionary<string, string>();
            try
            {
                m_zipKeyPairs.Add(@"PFL_APP_2012_1", @"<ZIP_PASSWORD>");

                FilePath = filePath;
                //File Extension
                int positionLastPoint = filePath.LastIndexOf(@".");
                // If the path has no dot, LastIndexOf gives -1, so the whole path is taken as the
                // extension: "C:\p\proj.VCX" yields "VCX", while "proj" yields "proj".
                String fileExtension = filePath.Substring(positionLastPoint + 1, filePath.Length - (positionLastPoint + 1));
                if (fileExtension.ToLower( new CultureInfo("de-DE") )!= "vcx")
                {
                    // With allowAllFileExtensions true, any extension passes and the file is still
                    // opened as a zip.
                    if (!allowAllFileExtensions)
                        throw new Exception("File is not a valid vcx File!");
                }

                //Zip-Archive
                OpenArchive(filePath);

                //Initial Package
                m_rootFolder = new VCXPackage(@"", new ContentVDB(new VDBFile(GetContentFile(contentFileName), contentFileName)), false, "");
                
                //observes recursive all content vdb
                ProcessContent(m_rootFolder);
                // Closes both archives once the tree is built, so later calls into the stream
                // helpers would find m_archive null.
                ReleaseVCX();
            }
            catch (Exception ex)
            {
                // Any failure, including one from a nested package, is rethrown with this prefix
                // added to its message.
                throw new Exception("VCX::VCX(string):: " + ex.Message);
            }
        }

        public VCX(String filePath) : this(filePath, false) { }
        /// <summary>
        /// Opens the file with FileShare.None, so no other handle can open it until ReleaseVCX
        /// closes the archive.
        /// </summary>
        private void OpenArchive(String archivePath)
        {
            //Open Archive
            m_zippArchive = new ZipFile(new FileStream(archivePath, FileMode.Open, FileAccess.Read, FileShare.None));

            // Search in Archive to find the first contained vx- or ex-file
            foreach (String possibleKey in m_zipKeyPairs.Keys)
            {
                // The password is set on the outer archive before its entries are scanned, so a
                // matching entry can be read with it.
                m_zippArchive.Password = m_zipKeyPairs[possibleKey];
                
                foreach (ZipEntry zipEntry in m_zippArchive)
                {
                    if (zipEntry.Name.StartsWith(possibleKey))
                    {
                        // Contains, not EndsWith, is used after lower-casing, so ".vb" anywhere in
                        // the name matches, including names ending in ".vbn".
                        if (zipEntry.Name.ToLower( new CultureInfo( "de-DE" ) ).Contains(".vb")) 
                        { 
                            StreamConverter zipConverter = new StreamConverter();
                            // The size comes from the entry, and the bytes from its stream.
                            byte[] archiveBytes = zipConverter.GetFileAsByteArray(m_zippArchive.GetInputStream(zipEntry), (int)GetUncompressedSize(zipEntry));
                            // The first matching entry wins: the inner zip is read fully into
                            // memory and used for all lookups, while the outer archive stays open
                            // until ReleaseVCX.
                            m_archive = new ZipFile(new MemoryStream(archiveBytes));
                            return;
                        }
                    }
                }
            }
            // Normal-Archive?
            m_archive = m_zippArchive;
        }

        /// <summary>
        /// Checks the children before the package itself, returning true as soon as any package in
        /// the subtree has a UsedProtocol other than Plain.
        /// </summary>
        private bool IsProtectedVX(VCXPackage element)
        {
            //Iterating recursively all packages to find a package with new protection
            foreach (VCXFileSystemElement child in element.Children)
                if (child is VCXPackage)
                    if (IsProtectedVX((VCXPackage)child))
                        return true;
            // The protocols are compared by their enum names as strings, not by value.
            return element.ContentFile.UsedProtocol.ToString() != ProtocolType.Plain.ToString() ? true : false;

        }

        /// <summary>
        /// Fills a package's DCT tables, languages, variables, info file and global files from its
        /// "File" table and fixed loader paths.
        /// </summary>
        private void ProcessFileContent(VCXPackage package)
        {
            try
            {
                package.DCTTables = new List<DCTTable>();
                package.DCTLanguages = new Dictionary<int, DCTLanguage>();
                // A missing "File" table skips only the table loop; the later steps still run on
                // the empty lists.
                DataTable dtFiles = package.ContentFile.GetTable("File");
                if (dtFiles != null)
                {
                    foreach (DataRow rFile in dtFiles.Rows)
                    {
                        // Defaults hold when a column is absent: table number 999, ID 0 and empty
                        // name and type.
                        int tableNo = 999; int id = 0; string fullFilename = string.Empty; string dctType = string.Empty;
                        if (dtFiles.Columns.Contains("TableNo"))
                            tableNo = int.Parse(rFile["TableNo"].ToString());
                        if (dtFiles.Columns.Contains("ID"))
                            id = int.Parse(rFile["ID"].ToString());
                        if (dtFiles.Columns.Contains("Filename"))
                            fullFilename = rFile["Filename"].ToString();
                        if (dtFiles.Columns.Contains("DataType"))
                            dctType = rFile["DataType"].ToString();
                        
                        // Each GetStreamForFile call opens a new entry stream, because each
                        // reading uses one up.
                        if (GetStreamForFile(fullFilename) != null)
                        {
                            byte[] fileBytes = null;
                            // A file that is present but has an uncompressed size of 0 is skipped
                            // entirely.
                            int fileSize = GetUncompressedSize(GetEntryForFile(fullFilename));
                            if (fileSize != 0)
                            {
                                StreamConverter tableFileConverter = new StreamConverter();
                                fileBytes = tableFileConverter.GetFileAsByteArray(GetStreamForFile(fullFilename), fileSize);
                                if (fullFilename.ToLower( new CultureInfo( "de-DE" ) ).EndsWith(".vbn"))
                                {
                                    // VBN files are built from the bytes read in full, while VDB
                                    // files below read their own fresh stream.
                                    VBNFile vbnFile = new VBNFile((uint)id, fileBytes);
                                    package.DCTTables.Add(new DCTTable(tableNo, id, vbnFile, fullFilename));
                                }
                                else if (fullFilename.ToLower( new CultureInfo( "de-DE" ) ).EndsWith(".vdb"))
                                {
                                    VDBFile vdbFile = new VDBFile(new StreamReader(GetStreamForFile(fullFilename)), fullFilename);
                                    package.DCTTables.Add(new DCTTable(tableNo, id, vdbFile, fullFilename));

                                    //set the Variable File for a Package.
                                    if (dctType == "ProjectVariables")
                                        package.Variables = vdbFile;
                                }
                            }
                        }
                    }
                }
                //set the special vdbFiles
                foreach (DCTTable child in package.DCTTables)
                {
                    //handle the language links file vdb
                    if (child.TableNo == 1234567890)
                    {
                        // These checks compare table numbers and a file name against fixed values;
                        // if several tables match, the last one in list order is kept.
                        if (child.VDBFile != null)
                            package.DCTLanguageLinkFile = child.VDBFile;
                    }

                    //handle the MicroAppId file vbn
                    if (child.TableNo == 987654321)
                    {
                        if (child.VBNFile != null)
                            package.DCTMicroAppIDFile = child.VBNFile;
                    }

                    //handle the define vdbFile name
                    if (child.Name.ToLower( new CultureInfo( "de-DE" ) ) == "12444333.vdb")
                    {
                        if (child.VDBFile != null)
                            package.DCTDefineVDBFile = child.VDBFile;
                    }
                }

                //set language file
                if (package.DCTLanguageLinkFile != null)
                {
                    //iterate through translation table
                    foreach (DataRow rTranslation in package.DCTLanguageLinkFile.FileContent.Tables["LanguageLink"].Rows)
                    {
                        // Reading the language link file needs a "LanguageLink" table with
                        // PathFile and Number columns; a gap throws into the outer catch and ends
                        // this package's processing.
                        string DCTLanguageFileName = rTranslation["PathFile"].ToString();
                        DCTLanguage language = new DCTLanguage(Convert.ToInt32(rTranslation["Number"]), new VDBFile(new StreamReader(GetStreamForFile(DCTLanguageFileName)), DCTLanguageFileName));

                        // The help text file is optional: "PathFile_Helptext" is preferred over
                        // "PathFileHelptext", and any failure while loading it is ignored.
                        try
                        {
                            if (rTranslation.Table.Columns.Contains("PathFile_Helptext"))
                            {
                                DCTLanguageFileName = rTranslation["PathFile_Helptext"].ToString();
                                language.HelpTextFile = new VDBFile(new StreamReader(GetStreamForFile(DCTLanguageFileName)), DCTLanguageFileName);
                            }
                            else if (rTranslation.Table.Columns.Contains("PathFileHelptext"))
                            {
                                DCTLanguageFileName = rTranslation["PathFileHelptext"].ToString();
                                language.HelpTextFile = new VDBFile(new StreamReader(GetStreamForFile(DCTLanguageFileName)), DCTLanguageFileName);
                            }
                        }
                        catch { }//No helptext for language avalible
                        // For a duplicate language number, the first row read is kept.
                        if (!package.DCTLanguages.ContainsKey(language.Number))
                            package.DCTLanguages.Add(language.Number, language);
                    }
                }

                // Each package has its own path, so each can get its own info file. The info file
                // lives under the package's path; for the root the path is "", giving
                // "\loader\info.vdb", which GetEntryForFile also tries as "/loader/info.vdb".
                if (package.Infofile == null)
                {
                    string infoFileName = package.Path + "\\loader\\info.vdb";
                    // Starts empty, so it becomes null only when an info file was parsed but
                    // GetValueFromInfoFile found no SALT entry.
                    String AESKey = string.Empty;
                    if (GetStreamForFile(infoFileName) != null)
                    {
                        int fileSize = GetUncompressedSize(GetEntryForFile(infoFileName));
                        if (fileSize != 0)
                        {
                            StreamConverter infoFileConverter = new StreamConverter();
                            byte[] infoFileBytes = infoFileConverter.GetFileAsByteArray(GetStreamForFile(infoFileName), fileSize);
                            package.Infofile = new VDBFile(new StreamReader(GetStreamForFile(infoFileName)), infoFileName);
                        }
                        if (package.Infofile != null)
                            AESKey = GetValueFromInfoFile(package.Infofile, "SALT");
                    }
                    // The SALT value from the info file is passed as the key to VDBAESFile for the
                    // two global files below.
                    if (AESKey != null)
                    {
                        infoFileName = package.Path + "\\loader\\dct\\gvariables.vdb";
                        if (GetStreamForFile(infoFileName) != null)
                        {
                            int fileSize = GetUncompressedSize(GetEntryForFile(infoFileName));
                            if (fileSize != 0)
                            {
                                StreamConverter infoFileConverter = new StreamConverter();
                                byte[] infoFileBytes = infoFileConverter.GetFileAsByteArray(GetStreamForFile(infoFileName), fileSize);
                                package.GlobalVariables = new VDBAESFile(GetStreamForFile(infoFileName), AESKey, infoFileName);
                            }   
                        }

                        infoFileName = package.Path + "\\loader\\dct\\gscales.vdb";
                        if (GetStreamForFile(infoFileName) != null)
                        {
                            int fileSize = GetUncompressedSize(GetEntryForFile(infoFileName));
                            if (fileSize != 0)
                            {
                                StreamConverter infoFileConverter = new StreamConverter();
                                byte[] infoFileBytes = infoFileConverter.GetFileAsByteArray(GetStreamForFile(infoFileName), fileSize);
                                package.GlobalScales = new VDBAESFile(GetStreamForFile(infoFileName), AESKey, infoFileName);
                            }
                        }
                    }
                }
            }
            catch
            {
                //do nothing!
            }
        }

        //Summary: Processing Content of the ContentFile
        //         Rekursive
        //         Processing all contained packages and files to sturcture VCX-File
        //Version:    1.0.0
        private void ProcessContent(VCXPackage rootFolder)
        {
            // Files of this package are processed before its loader entries, sub-packages and
            // plain files.
            ProcessFileContent(rootFolder);
            //processing all subentries in loader code tree
            if (rootFolder.ContentFile.LoaderCode.Count > 0)
            {

                string basePath = rootFolder.Path;
                // Steps by three, so a loader list of 7 items reads indices 0, 3 and 6, taking the
                // same index from LoaderCode, LoaderPath and LoaderKey.
                for (int loaderCode = 0; loaderCode < rootFolder.ContentFile.LoaderCode.Count; loaderCode += 3)
                {
                    string stream = Path.Combine(basePath, ContentVDB.GetStringFromList(rootFolder.ContentFile.LoaderCode, loaderCode));
                    // A loader file that is not in the archive is still added, with a null stream
                    // and size 0.
                    rootFolder.LoaderFile.Add(new VCXFile(ContentVDB.GetStringFromList(rootFolder.ContentFile.LoaderCode, loaderCode),
                                               ContentVDB.GetStringFromList(rootFolder.ContentFile.LoaderPath, loaderCode),
                                               "", 
                                               ContentVDB.GetStringFromList(rootFolder.ContentFile.LoaderKey, loaderCode),
                                               "", "", "", GetStreamForFile(stream), GetEntryForFile(stream) != null ? GetUncompressedSize(GetEntryForFile(stream)) : 0));
                }
            }
            foreach (Component package in rootFolder.ContentFile.Packages)
            {
                String packagePath = Path.Combine(rootFolder.Path, package.Path);
                // A missing content.vdb in a sub-package throws from GetContentFile up through the
                // recursion to the constructor.
                ContentVDB content = new ContentVDB(new VDBFile(GetContentFile(Path.Combine(packagePath, contentFileName).Replace(@"\", @"/")), contentFileName));
                VCXPackage vcxPackage = new VCXPackage(packagePath, content, package.Optional, package.Selections);
                vcxPackage.Parent = rootFolder;
                // Depth-first: a child's whole subtree is built before the child is added to its
                // parent.
                ProcessContent(vcxPackage);
                rootFolder.AddElement(vcxPackage);
            }
            foreach (ContentFile file in rootFolder.ContentFile.Files)
            {
                // filePath uses the package path and finds the archive entry, while fullFilePath
                // joins the descriptor's own Path and Name.
                String filePath = Path.Combine(rootFolder.Path, file.Name);
                String fullFilePath = Path.Combine(file.Path, file.Name);
                int fileSize = 0;
                VCXFile element = null;
                // An empty name gets a null stream and size 0 without an archive lookup.
                if (file.Name != "" )
                {
                    if (GetStreamForFile(filePath) != null)
                    {
                        fileSize = GetUncompressedSize(GetEntryForFile(filePath));
                    }

                    element = new VCXFile(filePath, fullFilePath, file.Attrib, file.Key, file.PreHook, file.PostHook, file.Action, GetStreamForFile(filePath), fileSize);
                }
                else 
                {
                    element = new VCXFile(filePath, fullFilePath, file.Attrib, file.Key, file.PreHook, file.PostHook, file.Action, null, fileSize);
                }
                element.Parent = rootFolder;
                rootFolder.AddElement(element);
            }
        }


        //Summary: Get Archiv Item as content.vdb-File
        //Version:    1.0.0 First implemented
        private StreamReader GetContentFile(String contentFileName)
        {
            // Tries the name as given, then with '/' turned into '\', then the reverse, so
            // descriptor paths match either separator style.
            ZipEntry contentFileEntry = m_archive.GetEntry(contentFileName);
            if (contentFileEntry == null)
                contentFileEntry = m_archive.GetEntry(contentFileName.Replace(@"/", @"\"));
            if (contentFileEntry == null)
                contentFileEntry = m_archive.GetEntry(contentFileName.Replace(@"\", @"/"));
            if (contentFileEntry == null)
            {
                throw new Exception("VCX:: GetContentFile():: The given root folder of the Package \"" + contentFileName + "\" is not defined!");
            }
            else
            {
                Stream contentFileStream = m_archive.GetInputStream(contentFileEntry);
                // content.vdb text is decoded as ISO-8859-1, one byte per character.
                Encoding encoding = Encoding.GetEncoding("ISO-8859-1");

                return new StreamReader(contentFileStream, encoding);
            }
        }

        /// <summary>
        /// The uncompressed size of the entry from the archive's directory; a null entry throws.
        /// </summary>
        private int GetUncompressedSize(ZipEntry entry)
        {
            // The entry's long size is narrowed to int.
            return (int)entry.Size;
        }

        /// <summary>
        /// Returns null rather than throwing when no entry matches, so callers use it as an
        /// existence test.
        /// </summary>
        private Stream GetStreamForFile(String filename)
        {
            ZipEntry containedFileEntry = GetEntryForFile(filename);
            if (containedFileEntry == null)
                return null;
            else
                return m_archive.GetInputStream(containedFileEntry);
        }

        /// <summary>
        /// Uses the same three-way separator lookup as GetContentFile but returns null instead of
        /// throwing.
        /// </summary>
        private ZipEntry GetEntryForFile(String filename)
        {
            ZipEntry containedFileEntry = m_archive.GetEntry(filename);
            if (containedFileEntry == null)
                containedFileEntry = m_archive.GetEntry(filename.Replace(@"/", @"\"));
            if (containedFileEntry == null)
                containedFileEntry = m_archive.GetEntry(filename.Replace(@"\", @"/"));
            return containedFileEntry;
        }

        /// <summary>
        /// Stores the file in the field chosen by lfCode; m_archive must still be open, so this
        /// works only during construction.
        /// </summary>
        private void AddSpecialFileToLookupDictionary(ProjectFileLookupCode lfCode, String fileName)
        {
            // Throws if the file is absent, since the size count gets a null entry.
            int fileSize = GetUncompressedSize(GetEntryForFile(fileName));
            VCXFile element = new VCXFile(fileName, "", "", "", "", "", "", GetStreamForFile(fileName), fileSize);
            if (lfCode == ProjectFileLookupCode.MbootLogicDLL)
                _mbootLogicDLL = element;
            else if (lfCode == ProjectFileLookupCode.ScriptCommandsXML)
                _scriptCommandsXML = element;
        }

        /// <summary>
        /// Each field is set to null after closing, so a second call does nothing.
        /// </summary>
        public void ReleaseVCX()
        {
            if (m_archive != null)
                m_archive.Close();
            m_archive = null;
            if (m_zippArchive != null)
                m_zippArchive.Close();
            m_zippArchive = null;
        }

        public List<VCXPackage> GetDCTCompatiblePackages()
        {
            List<VCXPackage> packages = new List<VCXPackage>();
            // The list is filled by the root package's own recursive method.
            RootFolder.GetDCTCompatiblePackages(ref packages);
            return packages;
        }

        /// <summary>
        /// Read from the first package found with an info file; null if none exists or its "infos"
        /// table has no UUID row.
        /// </summary>
        public string UUID
        {
            get
            {
                VCXPackage package = FindGLBPackage(RootFolder);
                if (package != null)
                    return GetValueFromInfoFile(package.Infofile, "UUID");       
                return null;
            }
        }
        
        public string SALT
        {
            get
            {
                VCXPackage package = FindGLBPackage(RootFolder);
                if (package != null)
                    return GetValueFromInfoFile(package.Infofile, "SALT");
                return null;
            }
        }

        /// <summary>
        /// Returns the value of the first "infos" row whose name matches valueName exactly and
        /// case-sensitively. A null file, missing table or missing column is caught and gives null.
        /// </summary>
        public string GetValueFromInfoFile(VDBFile infoFile, string valueName)
        {
            try
            {
                foreach (DataRow infoRow in infoFile.FileContent.Tables["infos"].Rows)
                {
                    string entryName = infoRow["name"].ToString();
                    if (entryName == valueName)
                        return infoRow["value"].ToString();
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Pre-order depth-first search: the package itself is checked before its children, which
        /// are tried in order until one subtree returns a match.
        /// </summary>
        public VCXPackage FindGLBPackage(VCXPackage package)
        {
            if (package.Infofile != null)
                return package;
            foreach (VCXFileSystemElement element in package.Children)
            {
                if (element is VCXPackage)
                {
                    VCXPackage childPackage = FindGLBPackage((VCXPackage)element);
                    if (childPackage != null)
                        return childPackage;
                }
            }
            return null;
        }

        /// <summary>
        /// Null until the constructor has parsed the root content.vdb.
        /// </summary>
        public VCXPackage RootFolder { get { return m_rootFolder; } }
        /// <summary>
        /// Set only by AddSpecialFileToLookupDictionary or through this setter.
        /// </summary>
        public VCXFile MbootLogicDLL { get { return _mbootLogicDLL; } set { _mbootLogicDLL = value; } }
        public VCXFile ScriptCommandsXML { get { return _scriptCommandsXML; } set { _scriptCommandsXML = value; } }
    }
}
