/*
 * Keeps in-memory indexes of RENLATOR and VCX package files and finds or saves packages through
 * them. Each find first rescans the configured folder plus a Packages folder beside the executing
 * assembly. It compares the files' paths and last-write times with the index loaded from an XML
 * file; on any difference it parses only new or changed files, drops stale entries and writes the
 * index back. The find then opens the first indexed file that matches the caller's DriveFileInfo.
 * The static locations and Version must be set before use, since a rebuild writes Version into the
 * saved index.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using FileHandler;
using RendaNia;
using RendaNia.EventReporting;
using GalbeVan.DeviceTexts;
using System.Xml.Linq;

namespace GalbeVan.VCX_RENLATOR
{
    public static class PackageManager
    {
        /// <summary>
        /// Replaced on each rescan; SavePackage also appends newly written files here so finds can
        /// see them before the next rescan.
        /// </summary>
        private static List<DriveFileInfo> m_renlatorFileInfos = new List<DriveFileInfo>();
        private static List<DriveFileInfo> m_vcxFileInfos = new List<DriveFileInfo>();
        /// <summary>
        /// Support files are indexed together with the user folders, but they are never deleted
        /// after a failed parse and never rewritten by SavePackage.
        /// </summary>
        private static string m_supportFileLocation = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Packages");
        private const string m_VCGindexFileName = "RENLATORIndexFile.xml";
        private const string m_VCXindexFileName = "VCXIndexFile.xml";
        private const string m_RENLATORExtension = "renlator";
        private const string m_VCXExtension = "vcx";
        public static string VCXLocation { private get; set; }
        public static string VCXIndexFileLocation { private get; set; }
        public static string RENLATORLocation { get; set; }
        public static string CLIVCGLocation { get; set; }
        public static Version Version { private get; set; }


        /// <summary>
        /// Each search rescans first, so every call can read files and may rewrite the index.
        /// </summary>
        public static PackageWrapper FindRENLATORPackage(DriveFileInfo conditions)
        {
            UpdateDriveFileInfos();
            PackageWrapper package = FindRENLATOR(conditions);
            return package;
        }

        public static PackageWrapper FindVCXPackage(DriveFileInfo conditions)
        {
            UpdateDriveFileInfos();
            PackageWrapper package = FindVCX(conditions);
            return package;
        }

        /// <summary>
        /// A package with no RENLATOR file is ignored. A new package gets a timestamp plus GUID file
        /// name, so two saves in the same second still produce distinct files.
        /// </summary>
        public static void SavePackage(PackageWrapper package)
        {
            if (null != package.RENLATORFile)
            {
                IApplicationTextProvider atp = null;
                // When the RENLATOR has a micro app id but carries no texts, the app's text
                // provider goes into the save. Finding a provider marks the package changed, so a
                // known file is rewritten with the texts.
                if (null != package.RENLATORFile.IdentificationInfo.MicroAppId
                    && !package.RENLATORFile.IdentificationInfo.ContainsTexts)
                {
                    atp = DeviceTextManager.GetApplicationTextProvider(package.RENLATORFile.IdentificationInfo.MicroAppId);
                    if (null != atp)
                        package.PackageChanged = true;
                }

                // A CLI location replaces the normal targets: each save writes a new file there
                // and leaves the index untouched.
                if (!string.IsNullOrEmpty(CLIVCGLocation))
                {
                    if (!Directory.Exists(CLIVCGLocation))
                    {
                        Directory.CreateDirectory(CLIVCGLocation);
                    }
                    string saveLocation = Path.Combine(CLIVCGLocation, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + " " + Guid.NewGuid().ToString() + "." + m_RENLATORExtension);
                    package.RENLATORFile.SaveFileToPath(saveLocation, atp);
                }
                else
                {
                    // A package not loaded from disk is written as a new file in RENLATORLocation
                    // and appended to the index at once.
                    if (package.RENLATORPath == null)
                    {
                        string saveDirectory = RENLATORLocation;
                        string saveFilename = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + " " + Guid.NewGuid().ToString() + "." + m_RENLATORExtension;
                        string saveLocation = Path.Combine(saveDirectory, saveFilename);
                        package.RENLATORFile.SaveFileToPath(saveLocation, atp);

                        m_renlatorFileInfos.Add(new DriveFileInfo(package.RENLATORFile, saveLocation, File.GetLastWriteTime(saveLocation)));
                    }
                    else if (package.PackageChanged)
                    {
                        if (package.RENLATORPath != null)
                        {
                            // A package loaded from the support folder is never written back, even
                            // when it has changed.
                            if (m_supportFileLocation.Equals(Path.GetDirectoryName(package.RENLATORPath)))
                            {
                                return;
                            }
                            package.RENLATORFile.SaveFileToPath(package.RENLATORPath, atp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null location leaves that index as it was, so finds keep searching the previous list.
        /// </summary>
        private static void UpdateDriveFileInfos()
        {
            if (null != RENLATORLocation)
                m_renlatorFileInfos = BuildRENLATORInfos();

            if (null != VCXLocation)
                m_vcxFileInfos = BuildVCXInfos();
        }

        /// <summary>
        /// A missing or unreadable index file yields an empty list; if any files exist, the count
        /// check then fails and a full rebuild follows.
        /// </summary>
        private static DriveFileInfos LoadInfos(string filename)
        {
            DriveFileInfos result = new DriveFileInfos(new List<DriveFileInfo>(), string.Empty);

            try
            {
                if (File.Exists(filename))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(DriveFileInfos));
                    TextReader reader = new StreamReader(filename);
                    result = (DriveFileInfos)deserializer.Deserialize(reader);
                    reader.Close();
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Write errors are swallowed, so the index file on disk can lag behind the in-memory list
        /// that the caller gets.
        /// </summary>
        private static void SaveInfos(DriveFileInfos infos, string filename)
        {
            lock (infos)
            {
                try
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(DriveFileInfos));
                    TextWriter writer = new StreamWriter(filename);
                    deserializer.Serialize(writer, infos);
                    writer.Close();

                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The first matching entry wins. If that file fails to open, the loop goes on to the next
        /// match, and null means no match could be opened. The path is kept so SavePackage can
        /// write back to it.
        /// </summary>
        private static PackageWrapper FindRENLATOR(DriveFileInfo searchCriteria)
        {
            PackageWrapper package = null;
            foreach (DriveFileInfo infos in m_renlatorFileInfos)
            {
                if (searchCriteria.IsConditionsEqual(infos))
                {
                    try
                    {
                        package = new PackageWrapper();
                        package.RENLATORPath = infos.FilePath;
                        package.RENLATORFile = new FileHandler.RENLATOR(infos.FilePath);
                        break;
                    }
                    catch (Exception)
                    {
                        package = null;
                    }
                }
            }

            return package;
        }

        /// <summary>
        /// Same search as for RENLATOR files, but only the parsed VCX is kept; its path is not
        /// recorded.
        /// </summary>
        private static PackageWrapper FindVCX(DriveFileInfo searchCriteria)
        {
            PackageWrapper package = null;
            foreach (DriveFileInfo infos in m_vcxFileInfos)
            {
                if (searchCriteria.IsConditionsEqual(infos))
                {
                    try
                    {
                        package = new PackageWrapper();
                        package.VCXFile = new FileHandler.VCX(infos.FilePath);
                        break;
                    }
                    catch (Exception)
                    {
                        package = null;
                    }
                }
            }

            return package;
        }

        /// <summary>
        /// With a CLI location set, no RENLATOR files are indexed, so FindRENLATORPackage always returns null
        /// in that mode.
        /// </summary>
        private static List<DriveFileInfo> BuildRENLATORInfos()
        {
            List<FileInfo> renlatorFiles = new List<FileInfo>();
            if (!string.IsNullOrEmpty(CLIVCGLocation))
            {
                return new List<DriveFileInfo>();
            }

            // A missing RENLATORLocation folder still lets the support files be indexed.
            if (Directory.Exists(RENLATORLocation))
            {
                renlatorFiles = FileReadWrite.GetFiles(RENLATORLocation, "*." + m_RENLATORExtension, SearchOption.TopDirectoryOnly);
            }
            if (Directory.Exists(m_supportFileLocation))
            {
                renlatorFiles.AddRange(FileReadWrite.GetFiles(m_supportFileLocation, "*." + m_RENLATORExtension, SearchOption.TopDirectoryOnly));
            }

            // The index is read from and written to RENLATORLocation even though it also lists
            // support-folder files.
            List<DriveFileInfo> infos = LoadInfos(Path.Combine(RENLATORLocation, m_VCGindexFileName)).Infos;
            if (!DoesInfosMatch(renlatorFiles, infos))
            {
                return RebuildAndSaveRENLATORInfos(renlatorFiles, infos);
            }
            else
                return infos;
        }

        private static List<DriveFileInfo> BuildVCXInfos()
        {
            List<FileInfo> vcxFiles = new List<FileInfo>();

            if (Directory.Exists(VCXLocation))
            {
                vcxFiles = FileReadWrite.GetFiles(VCXLocation, "*." + m_VCXExtension, SearchOption.TopDirectoryOnly);
            }
            if (Directory.Exists(m_supportFileLocation))
            {
                vcxFiles.AddRange(FileReadWrite.GetFiles(m_supportFileLocation, "*." + m_VCXExtension, SearchOption.TopDirectoryOnly));
            }

            // VCXIndexFileLocation must be set whenever VCXLocation is, because Path.Combine
            // throws on null; the index may live apart from the VCX folder.
            List<DriveFileInfo> infos = LoadInfos(Path.Combine(VCXIndexFileLocation, m_VCXindexFileName)).Infos;
            if (!DoesInfosMatch(vcxFiles, infos))
            {
                return RebuildAndSaveVCXInfos(vcxFiles, infos);
            }
            else
                return infos;
        }

        /// <summary>
        /// Paths are compared with case-sensitive ordinal equality. For example, with files A and B
        /// on disk and an index holding A and an older time for B, B finds no equal entry, so the
        /// result is false and a rebuild follows.
        /// </summary>
        private static bool DoesInfosMatch(List<FileInfo> files, List<DriveFileInfo> infos)
        {
            if (files.Count != infos.Count)
                return false;

            foreach (FileInfo file in files)
            {
                if (!infos.Exists(i => i.FilePath.Equals(file.FullName)
                                        && i.ModificationTime.Equals(File.GetLastWriteTime(file.FullName))))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Entries are collected first and removed afterwards, because a List cannot be changed
        /// while it is being enumerated. For a changed file F, the rebuild has already added (F,
        /// new time), so only the (F, old time) entry fails this check and goes.
        /// </summary>
        private static void RemoveOldInfos(List<FileInfo> files, List<DriveFileInfo> infos)
        {
            List<DriveFileInfo> removeMe = new List<DriveFileInfo>();
            foreach (DriveFileInfo info in infos)
            {
                if (!files.Exists(f => f.FullName.Equals(info.FilePath)
                                        && info.ModificationTime.Equals(File.GetLastWriteTime(f.FullName))))
                    removeMe.Add(info);
            }
            foreach (DriveFileInfo info in removeMe)
            {
                infos.Remove(info);
            }
        }

        /// <summary>
        /// Only new or changed files are parsed. A user file that cannot be parsed is deleted from disk
        /// so it is not retried on every scan.
        /// </summary>
        private static List<DriveFileInfo> RebuildAndSaveRENLATORInfos(List<FileInfo> files, List<DriveFileInfo> infos)
        {
            // Entries already in the index with the same path and write time are skipped, so only
            // new or changed files are parsed.
            foreach (FileInfo FI in files)
            {
                try
                {
                    if (!infos.Exists(i => i.FilePath.Equals(FI.FullName)
                                            && i.ModificationTime.Equals(File.GetLastWriteTime(FI.FullName))))
                    {
                        FileHandler.RENLATOR renlator = new FileHandler.RENLATOR(FI.FullName);
                        DriveFileInfo info = new DriveFileInfo(renlator, FI.FullName, File.GetLastWriteTime(FI.FullName));
                        infos.Add(info);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error handling file!" + ex.Message);
                    // Files that failed with an IO or access error are kept, as are support-folder
                    // files. A kept file never enters the index, so each later scan sees a count
                    // mismatch and tries it again.
                    if (!(ex is IOException) && !(ex is UnauthorizedAccessException) && !m_supportFileLocation.Equals(FI.DirectoryName))
                    try
                    {
                        File.Delete(FI.FullName);
                        Console.WriteLine("Deleted: " + FI.FullName);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            RemoveOldInfos(files, infos);

            // Version is dereferenced here, so a null Version throws out of the find that
            // triggered the rebuild.
            DriveFileInfos infoFile = new DriveFileInfos(infos, Version.ToString());
            SaveInfos(infoFile, Path.Combine(RENLATORLocation, m_VCGindexFileName));
            
            return infos;
        }

        /// <summary>
        /// Mirrors the RENLATOR rebuild, with VCX parsing, the same deletion rules and the separate
        /// VCX index location.
        /// </summary>
        private static List<DriveFileInfo> RebuildAndSaveVCXInfos(List<FileInfo> files, List<DriveFileInfo> infos)
        {
            foreach (FileInfo FI in files)
            {
                try
                {
                    if (!infos.Exists(i => i.FilePath.Equals(FI.FullName)
                                            && i.ModificationTime.Equals(File.GetLastWriteTime(FI.FullName))))
                    {
                        FileHandler.VCX vcx = new FileHandler.VCX(FI.FullName);
                        DriveFileInfo info = new DriveFileInfo(vcx, FI.FullName, File.GetLastWriteTime(FI.FullName));
                        infos.Add(info);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error handling file!" + ex.Message);
                    if (!(ex is IOException) && !(ex is UnauthorizedAccessException) && !m_supportFileLocation.Equals(FI.DirectoryName))
                    try
                    {
                        File.Delete(FI.FullName);
                        Console.WriteLine("Deleted: " + FI.FullName);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            RemoveOldInfos(files, infos);

            DriveFileInfos infoFile = new DriveFileInfos(infos, Version.ToString());
            SaveInfos(infoFile, Path.Combine(VCXIndexFileLocation, m_VCXindexFileName));
            
            return infos;
        }
    }

    /// <summary>
    /// Holds either a RENLATOR with its path or a VCX; the VCX path is not recorded.
    /// </summary>
    public class PackageWrapper
    {
        /// <summary>
        /// Set only for packages found through the RENLATOR index; null makes SavePackage create a
        /// new file.
        /// </summary>
        public string RENLATORPath { get; set; }
        public FileHandler.RENLATOR RENLATORFile { get; set; }
        public FileHandler.VCX VCXFile { get; set; }
        /// <summary>
        /// An existing RENLATOR file is rewritten only when this is true; SavePackage sets it when
        /// device texts are available to add.
        /// </summary>
        public bool PackageChanged { get; set; }
    }
}
