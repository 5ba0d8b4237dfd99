using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace App
{
    public enum StepId
    {
        Backup,
        CollectFiles,
        CreatePackage,
        ValidatePackage,
        Cleanup
    }

    public enum StepState
    {
        Pending,
        InProgress,
        Completed,
        Failed
    }

    /// <summary>
    /// One step of the support export and how far it got.
    /// </summary>
    public class ExportStep : ObservableBase
    {
        private StepState m_state = StepState.Pending;

        public ExportStep(StepId id)
        {
            Id = id;
        }

        public StepId Id { get; private set; }

        public StepState State
        {
            get { return m_state; }
            set { m_state = value; OnPropertyChanged(() => State); }
        }
    }

    /// <summary>
    /// Zip packages of the support export.
    /// </summary>
    public class SUTCompression
    {
        /// <summary>Packs every file of a folder (with its subfolders) into a new zip.</summary>
        public void CompressDirectory(string folder, string zipPath)
        {
            if (File.Exists(zipPath))
            {
                File.Delete(zipPath);
            }
            ZipFile.CreateFromDirectory(folder, zipPath, CompressionLevel.Optimal, false);
        }

        /// <summary>Packs the given files into a new zip, side by side.</summary>
        public void CompressFiles(IEnumerable<string> files, string zipPath)
        {
            if (File.Exists(zipPath))
            {
                File.Delete(zipPath);
            }
            using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (string file in files)
                {
                    archive.CreateEntryFromFile(file, Path.GetFileName(file), CompressionLevel.Optimal);
                }
            }
        }
    }

    public abstract class PathValidator
    {
        public abstract bool Validate(string packagePath, string sourceFolder);
    }

    /// <summary>
    /// A package is valid when it holds every file of the folder it was made from, each with
    /// the same length.
    /// </summary>
    public class ZipPathValidator : PathValidator
    {
        public override bool Validate(string packagePath, string sourceFolder)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(packagePath))
                {
                    string root = Path.GetFullPath(sourceFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    foreach (string file in Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories))
                    {
                        string name = Path.GetFullPath(file).Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/');
                        ZipArchiveEntry entry = archive.GetEntry(name);
                        if (entry == null || entry.Length != new FileInfo(file).Length)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// The folder where files for the support export are collected (logs, reports, backups).
    /// </summary>
    public static class ExportFiles
    {
        private static string s_exportDirectory = Path.Combine(Path.GetTempPath(), "SUT", "Export");

        public static string ExportDirectory
        {
            get
            {
                Directory.CreateDirectory(s_exportDirectory);
                return s_exportDirectory;
            }
            set { s_exportDirectory = value; }
        }

        /// <summary>The files collected so far.</summary>
        public static List<FileInfo> Files
        {
            get { return new List<FileInfo>(new DirectoryInfo(ExportDirectory).GetFiles()); }
        }

        public static void CopyFile(string sourcePath)
        {
            CopyFile(sourcePath, Path.GetFileName(sourcePath));
        }

        /// <summary>
        /// Copies a file into the export folder under the given name; characters a file name
        /// cannot hold (such as the colons of a time) become '-'.
        /// </summary>
        public static void CopyFile(string sourcePath, string targetName)
        {
            string name = Path.GetFileName(targetName);
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '-');
            }
            name = name.Replace(':', '-');
            File.Copy(sourcePath, Path.Combine(ExportDirectory, name), true);
        }

        /// <summary>
        /// Packs the log files of the log folder into Logs.zip in the export folder.
        /// </summary>
        public static void ArchiveLogFile(string logDirectory, SUTCompression compression)
        {
            if (!Directory.Exists(logDirectory))
            {
                return;
            }
            string[] logs = Directory.GetFiles(logDirectory, "*.log");
            if (logs.Length == 0)
            {
                return;
            }
            compression.CompressFiles(logs, Path.Combine(ExportDirectory, "Logs.zip"));
        }

        /// <summary>
        /// Keeps a copy of the export folder as it is now, as a zip beside it.
        /// </summary>
        public static void RunTempBackup()
        {
            string backup = Path.Combine(Path.GetDirectoryName(ExportDirectory.TrimEnd(Path.DirectorySeparatorChar)), "ExportBackup.zip");
            new SUTCompression().CompressDirectory(ExportDirectory, backup);
        }

        /// <summary>
        /// Packs the collected files of a folder into a support package in the export folder's
        /// parent; gives its path.
        /// </summary>
        public static string CreatePackage(string folder, string productName)
        {
            string package = Path.Combine(Path.GetDirectoryName(ExportDirectory.TrimEnd(Path.DirectorySeparatorChar)),
                productName + "_Support_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zip");
            new SUTCompression().CompressDirectory(folder, package);
            return package;
        }
    }

    /// <summary>
    /// Opens the user's mail program with a new message (mailto:); the attachment's path is named
    /// in the body, since mailto cannot attach files.
    /// </summary>
    public static class MailComposer
    {
        public static void OpenMailToApplication(string to, string body, string subject, string attachment)
        {
            string text = body + Environment.NewLine + attachment;
            string uri = "mailto:" + Uri.EscapeDataString(to) + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(text);
            System.Diagnostics.Process.Start(uri);
        }
    }
}
