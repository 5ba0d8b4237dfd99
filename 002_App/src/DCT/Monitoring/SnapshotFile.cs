using System;
using System.IO;

namespace DCT.Monitoring
{
	/// <summary>
	/// Names of the monitor's snapshot files.
	/// </summary>
	public static class SnapshotFile
	{
		/// <summary>
		/// Numbered names with six digits are tried in turn, snap000000.png and upward, until the
		/// name is unused, so existing snapshots are never overwritten.
		/// </summary>
		public static string NextFreeName(string snapPath, string snapBaseName, string extension)
		{
			string snapName;
			int fileIndex = 0;
			String snapNameNoPath;
			do
			{
				snapNameNoPath = snapBaseName;
				snapNameNoPath += String.Format("{0:000000}", fileIndex);
				snapNameNoPath += ".";
				snapNameNoPath += extension;
				snapName = Path.Combine(snapPath, snapNameNoPath);
				fileIndex++;
			}
			while (File.Exists(snapName));
			return snapName;
		}
	}
}
