/*
 * Collects file paths in one static list and later deletes those that still exist on disk. AddPath
 * appends without checking for duplicates or null, and the list is never cleared, so each
 * ProcessPaths call revisits every path registered so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.Runtime.CompilerServices;
using VFC.CommInterfaces;

namespace App
{
    /// <summary>
    /// Keeps a list of registered file paths
    /// </summary>
    public static class PathRegistry
    {
        private static List<string> sourceFiles;

        static PathRegistry()
        {
            sourceFiles = new List<string>();
        }

        /// <summary>
        /// Register a path
        /// </summary>
        /// <param name="providedFilename"></param>
        public static void AddPath(string providedFilename)
        {
            try
            {
                sourceFiles.Add(providedFilename);
            }
            catch (Exception exc)
            {
                // Only the message of the original error is carried into the new exception.
                throw new Exception(string.Concat("An error occurred in AddPath : ", exc.Message));
            }
        }

        /// <summary>
        /// Delete every registered file that still exists
        /// </summary>
        public static void ProcessPaths()
        {
            try
            {
                foreach (string tmpStr in sourceFiles)
                {
                    // File.Exists returns false for a missing file or a null path, so those
                    // entries are skipped.
                    if (File.Exists(tmpStr))
                    {
                        // A failed delete, such as on a locked file, ends the loop and leaves
                        // later paths undeleted.
                        File.Delete(tmpStr);
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception(string.Concat("An error occurred in ProcessPaths : ", exc.Message));
            }
        
        }
    }
}
