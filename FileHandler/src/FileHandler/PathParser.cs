using System;

namespace FileHandler
{
	/// <summary>
	/// Class for parsing a path
	/// </summary>
	internal static class PathParser
	{
        #region Static Methods
        /// <summary>
        /// Parse the specified path.
        /// </summary>
        /// <param name="currentFolderPath">Current Folder Path.</param>
        /// <param name="newPath">New path.</param>
        public static string ParsePath(string currentFolderPath, string newPath)
        {
            string[] arrayOFolders;
            string[] arrayOfNewPath;
            string strParsedPath = string.Empty;
            int intCutOff;
            int intPosNewPath = 0;

            //we cannot do anything without the current folder
            if (currentFolderPath == string.Empty)
            {
                return newPath;
            }

            // A dot anywhere, or a trailing colon or asterisk, is taken to mean the location is a
            // file, drive or wildcard, so newPath is ignored. Empty input was handled above, so
            // LastIndexOf returning -1 cannot match here.
            if (currentFolderPath.Contains(".") || currentFolderPath.LastIndexOf(':') == currentFolderPath.Length - 1 || currentFolderPath.LastIndexOf('*') == currentFolderPath.Length - 1)
            {
                return currentFolderPath;
            }

            //break apart the folders
            arrayOFolders = currentFolderPath.Split('/');
            arrayOfNewPath = newPath.Split('/');
            // This is the index of the last folder kept. Each leading ".." moves it back by one.
            intCutOff = arrayOFolders.Length - (currentFolderPath.EndsWith("/") ? 2 : 1);

            //go into the parent folder as many times as needed
            foreach (string strFolder in arrayOfNewPath)
            {
                if (strFolder.Equals(".."))
                {
                    intCutOff--;
                    intPosNewPath++;
                }
                else
                {
                    // Only leading ".." segments count. Any ".." after the first name is copied
                    // through as text.
                    break;
                }
            }

            // A reference made only of ".." segments leaves no name to append.
            if (intPosNewPath > arrayOfNewPath.Length - 1)
            {
                throw new Exception("Invalid path reference " + newPath + " in " + currentFolderPath + ".");
            }

            //build the new string
            for (int i = 0; i <= intCutOff; i++)
            {
                strParsedPath += arrayOFolders[i] + '/';
            }

            for (int i = intPosNewPath; i <= arrayOfNewPath.Length - 1; i++)
            {
                strParsedPath += arrayOfNewPath[i] + '/';
            }

            // This drops the trailing slash. For example, "a/b/c" with "../d" keeps "a/b/" and
            // adds "d/", giving "a/b/d". The Replace collapses the empty segment that a trailing
            // slash in either input produces.
            return strParsedPath.Remove(strParsedPath.LastIndexOf('/')).Replace("//", "/");
        }
        #endregion
    }
}
