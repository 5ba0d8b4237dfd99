using System;
using System.IO;
using System.Collections.Generic;

namespace RendaNia
{
    public static class TempFileManager
    {
        private static List<string> m_files;

        static TempFileManager()
        {
            m_files = new List<string>();
        }

        /// <summary>
        /// Adds new file to the list of temp files.
        /// </summary>
        public static void AddFile(string file)
        {
            try
            {
                // The list allows duplicates and nulls, and it is not locked.
                m_files.Add(file);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to add temporary file. " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes all temporary files. Should be called AFTER doing any reading/copying operations on the said files.
        /// </summary>
        public static void DeleteTempFiles()
        {
            try
            {
                // The list is never emptied, so the same paths are checked again on every call.
                // The first failed delete stops the loop and leaves the remaining files in place.
                foreach (string file in m_files)
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to delete temporary files. " + ex.Message);
            }
        }
    }
}
