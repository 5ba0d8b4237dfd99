/*
 * Moves whole files between disk and byte arrays, lists a folder's matching files or direct
 * subfolders as lists, and wraps bytes in an in-memory stream; the helpers share no state and need
 * no call order.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.CommUtils;

namespace FileHandler
{
	public static class FileReadWrite
	{

		#region BASIC FILE READ/WRITE

		public static void SaveFile(string filePath, byte[] file)
		{
			// FileMode.Create truncates any existing file, so no old trailing bytes remain after a
			// shorter write.
			FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
			BinaryWriter w = new BinaryWriter(fs);
			try {
				//write the Byte array
				w.Write(file);
			} finally {
				w.Close();
				fs.Close();
			}
		}

		public static byte[] ReadFile(string filePath)
		{
			byte[] file;
			FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
			try {

				int bufferLen = (int)fs.Length;
				file = new byte[bufferLen];
				// Read may return fewer bytes than requested, so the loop keeps filling from the
				// running offset until Read returns 0; an empty file yields an empty array.
				int bytesRead;
				//total # of bytes buffered.
				int totalBufferedBytes = 0;

				//until nothing more is read
				while ((bytesRead = fs.Read(file, totalBufferedBytes, bufferLen - totalBufferedBytes)) > 0) {
					totalBufferedBytes += bytesRead;
				}

			} finally {
				fs.Close();
			}
			return file;
		}


		public static List<FileInfo> GetFiles(string folderPath, string extension, SearchOption searchOption)
		{
			DirectoryInfo folderInfo = new DirectoryInfo(folderPath);
			// The extension is passed without a dot: "txt" becomes the pattern "*.txt".
			return folderInfo.GetFiles("*." + extension, searchOption).ToList();
		}

		public static List<DirectoryInfo> GetFolders(string folderPath)
		{
			string[] dirs = Directory.GetDirectories(folderPath);
			List<DirectoryInfo> result = new List<DirectoryInfo>();
			foreach (string dir in dirs) {
				result.Add(new DirectoryInfo(dir));
			}
			return result;
		}

		public static Stream ConvertByteArrayToStream(byte[] bytes)
		{
			return new MemoryStream(bytes);
		}
		#endregion

	}
}
