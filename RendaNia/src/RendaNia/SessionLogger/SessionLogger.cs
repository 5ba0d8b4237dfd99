using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace RendaNia.SessionLogger
{
    /// <summary>
    /// Keeps the files of one application session (options, event report, ...) in a folder of
    /// its own under the Sessions folder. Saving the session packs that folder into a zip file
    /// of the same name; only the newest MaxSessionAmount zip files are kept.
    /// </summary>
    public static class SessionLogger
    {
        private static string m_sessionsFolderPath = string.Empty;
        private static string m_currentSessionFolderPath = string.Empty;
        private static ushort m_maxSessionAmount = 10;

        /// <summary>
        /// Starts a new session in a folder named by the start time under
        /// applicationDataLocation\Sessions.
        /// </summary>
        public static void StartNewSession(string applicationDataLocation)
        {
            m_sessionsFolderPath = Path.Combine(applicationDataLocation, "Sessions");
            m_currentSessionFolderPath = Path.Combine(m_sessionsFolderPath, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"));
            Directory.CreateDirectory(m_currentSessionFolderPath);
        }

        /// <summary>
        /// Copies a file into the current session under its own name.
        /// </summary>
        public static void AddFileToSession(string sourceFilePath)
        {
            AddFileToSession(sourceFilePath, Path.GetFileName(sourceFilePath));
        }

        /// <summary>
        /// Copies a file into the current session under the given name; a full path is taken as
        /// it is. A file of the same name is overwritten.
        /// </summary>
        public static void AddFileToSession(string sourceFilePath, string destinationFilename)
        {
            File.Copy(sourceFilePath, Path.Combine(m_currentSessionFolderPath, destinationFilename), true);
        }

        /// <summary>
        /// Packs the current session folder into a zip file, removes the folder and deletes the
        /// oldest saved sessions beyond MaxSessionAmount. Files can be added again only after
        /// StartNewSession.
        /// </summary>
        public static void SaveCurrentSession()
        {
            string archive = m_currentSessionFolderPath + ".zip";
            if (File.Exists(archive))
            {
                File.Delete(archive);
            }
            ZipFile.CreateFromDirectory(m_currentSessionFolderPath, archive);
            Directory.Delete(m_currentSessionFolderPath, true);

            List<FileInfo> files = SessionFiles;
            while (files.Count > m_maxSessionAmount)
            {
                files[0].Delete();
                files.RemoveAt(0);
            }
        }

        /// <summary>
        /// Folder of the running session.
        /// </summary>
        public static string CurrentSessionFolderPath
        {
            get { return m_currentSessionFolderPath; }
        }

        /// <summary>
        /// Saved sessions (zip files), oldest first.
        /// </summary>
        public static List<FileInfo> SessionFiles
        {
            get
            {
                List<FileInfo> files = new List<FileInfo>();
                if (Directory.Exists(m_sessionsFolderPath))
                {
                    foreach (string file in Directory.GetFiles(m_sessionsFolderPath, "*.zip"))
                    {
                        files.Add(new FileInfo(file));
                    }
                }
                // The names are start times in sortable form.
                files.Sort(delegate(FileInfo x, FileInfo y) { return string.CompareOrdinal(x.Name, y.Name); });
                return files;
            }
        }

        /// <summary>
        /// Number of saved sessions kept.
        /// </summary>
        public static ushort MaxSessionAmount
        {
            get { return m_maxSessionAmount; }
            set { m_maxSessionAmount = value; }
        }
    }
}
