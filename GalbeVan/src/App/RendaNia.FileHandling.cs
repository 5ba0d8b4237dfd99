namespace App
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Xml.Serialization;
	using FileHandler;

	public static class RenlatorFileCache
	{
		#region Constants

		private const string RENLATORIndexFileFileName = "RENLATORIndexFile.xml";
		private const string VCXIndexFileFileName = "VCXIndexFile.xml";
		private const string RENLATORExtension         = "renlator";
		private const string VCXExtension         = "vcx";

		#endregion

		#region Fields

		private static List<DriveFileInfo> renlatorFiles = new List<DriveFileInfo>();
		private static List<DriveFileInfo> vcxFiles = new List<DriveFileInfo>();

		private static readonly string applicationDataLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), StringResources.ReadString(22270));

		#endregion

		#region Properties

		public static List<DriveFileInfo> DriveFiles
		{
			get
			{
				// Each read rescans the disk and may rewrite the index file.
				refreshFileLists();
				return renlatorFiles;
			}
		}

		public static string VCXLocation
		{
			private get;
			set;
		}

		public static string VCXIndexFileLocation
		{
			get;
			set;
		}

		public static string RENLATORLocation
		{
			get;
			set;
		}

		public static string CLIVCGLocation
		{
			get;
			set;
		}

		public static Version Version
		{
			private get;
			set;
		}

		#endregion

		public static PackageDocument LoadRenlatorFile(DriveFileInfo pMatch)
		{
			Stopwatch lRENLATORWatch = Profiler.SWStart();

			refreshFileLists();
			PackageDocument lContainer = BisectSearch_RENLATOR(pMatch);

			Profiler.SWStop(lRENLATORWatch, "Time to extract RENLATOR:");
			return lContainer;
		}

		public static PackageDocument LoadVcxFile(DriveFileInfo pMatch)
		{
			refreshFileLists();
			PackageDocument lContainer = BisectSearch_VCX(pMatch);

			return lContainer;
		}

		public static void SavePackage(PackageDocument container)
		{
			Stopwatch stopwatch = Profiler.SWStart();

			if (container.RENLATORFile != null)
			{
				IApplicationTextProvider textsProvider = null;
				if (container.RENLATORFile.IdentificationInfo.MicroAppId != null)
				{
					if (!container.RENLATORFile.IdentificationInfo.ContainsTexts)
					{
						textsProvider = TextProviders.GetApplicationProvider(container.RENLATORFile.IdentificationInfo.MicroAppId);
						if (textsProvider != null)
						{
							// This replaces any earlier PackageChanged value. It is set only when
							// the identification carries no texts and a text provider exists, and
							// is true when the application version differs from the provider's
							// platform version.
							container.PackageChanged = (container.RENLATORFile.IdentificationInfo.MicroAppId.GetApplicationState().ApplicationVersion != textsProvider.PlatformVersion);
						}
					}
				}

				// In command-line mode every save makes a new copy; RENLATORPath and the cached list
				// are left unchanged.
				if (!string.IsNullOrEmpty(CLIVCGLocation))
				{
					if (!Directory.Exists(CLIVCGLocation))
					{
						DirectoryInfo dirInfo = Directory.CreateDirectory(CLIVCGLocation);
					}

					// The GUID keeps two saves within the same second from sharing a name.
					string RENLATORCopy = Path.Combine(CLIVCGLocation, DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss") + "_" + Guid.NewGuid() + "." + RENLATORExtension);
					container.RENLATORFile.SaveFileToPath(RENLATORCopy, textsProvider);
				}
				else if ((container.RENLATORPath == null) || Path.GetFullPath(applicationDataLocation).Equals(Path.GetFullPath(Path.GetDirectoryName(container.RENLATORPath))))
				{
					// Packages with no path, or loaded from the application-data folder, are
					// written as a new copy rather than overwritten. The path and the in-memory
					// list are updated so the next lookup finds it without a rescan.
					string RENLATORCopy = Path.Combine(RENLATORLocation, DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss") + "_" + Guid.NewGuid() + "." + RENLATORExtension);
					container.RENLATORFile.SaveFileToPath(RENLATORCopy, textsProvider);
					container.RENLATORPath = RENLATORCopy;
					renlatorFiles.Add(new DriveFileInfo(container.RENLATORFile.IdentificationInfo, RENLATORCopy, File.GetLastWriteTime(RENLATORCopy)));
				}
				else
				{
					// A package that already has its own file is rewritten in place only when
					// marked changed.
					if (container.PackageChanged)
					{
						container.RENLATORFile.SaveFileToPath(container.RENLATORPath, textsProvider);
					}
				}
			}

			Profiler.SWStop(stopwatch, string.Format("Time to extract and create copy if needed and rewrite renlator full duration :  {0}", container.RENLATORPath));
		}

		#region Private Methods

		private static void refreshFileLists()
		{
			Stopwatch lSwatch = Profiler.SWStart();
			// A null location leaves the previous list in place.
			if (RENLATORLocation != null)
			{
				renlatorFiles = refreshRENLATORList();
			}

			Profiler.SWStop(lSwatch, "Time to refresh RENLATOR List:");

			lSwatch = Profiler.SWStart();
			if (VCXLocation != null)
			{
				vcxFiles = refreshVCXList();
			}

			Profiler.SWStop(lSwatch, "Time to refresh VCX List:");
		}

		private static DriveFileInfos LoadVCGVCXFilesFromIndex(string pIndexFileLocation)
		{
			// A missing or unreadable index gives an empty list, which forces a full rebuild
			// whenever any files exist.
			DriveFileInfos lLoadReturn = new DriveFileInfos(new List<DriveFileInfo>(), string.Empty);

			try
			{
				if (File.Exists(pIndexFileLocation))
				{
					XmlSerializer lDeserializer = new XmlSerializer(typeof(DriveFileInfos));
					TextReader lTextReader      = new StreamReader(pIndexFileLocation);
					lLoadReturn = (DriveFileInfos)lDeserializer.Deserialize(lTextReader);
					lTextReader.Close();
				}
			}
			catch (Exception)
			{
			}

			return lLoadReturn;
		}

		private static void SaveFilesInIndex(DriveFileInfos pDriveFiles, string pIndexFileLocation)
		{
			lock (pDriveFiles)
			{
				try
				{
					if (!Directory.Exists(Path.GetDirectoryName(pIndexFileLocation)))
					{
						DirectoryInfo folderInfo = Directory.CreateDirectory(Path.GetDirectoryName(pIndexFileLocation));
					}

					// serialize
					XmlSerializer serializer = new XmlSerializer(typeof(DriveFileInfos));
					TextWriter    textWriter = new StreamWriter(pIndexFileLocation);
					serializer.Serialize(textWriter, pDriveFiles);
					textWriter.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		private static PackageDocument BisectSearch_RENLATOR(DriveFileInfo driveFile)
		{
			PackageDocument container = null;
			DriveFileInfo renlatorFileInfo = null;
			// Files outside the application-data folder win: the loop stops at the first such
			// match. If every match is in that folder, the last one in list order is used.
			List<DriveFileInfo> lResultStructures = renlatorFiles.FindAll(renlatorPredicate => driveFile.IsConditionsEqual((IVCGIdentification)renlatorPredicate.Identification));
			foreach (DriveFileInfo info in lResultStructures)
			{
				renlatorFileInfo = info;
				if (!info.FilePath.Contains(applicationDataLocation))
				{
					break;
				}
			}

			if (renlatorFileInfo != null)
			{
				try
				{
					Stopwatch swatch = Profiler.SWStart();
					container         = new PackageDocument();
					container.RENLATORPath = renlatorFileInfo.FilePath;
					container.RENLATORFile = new RENLATOR(renlatorFileInfo.FilePath);
					Profiler.SWStop(swatch, "Time to parse searched file:" + container.RENLATORPath);
				}
				catch (Exception)
				{
					// A file that fails to parse yields null; other matches are not tried.
					container = null;
				}
			}

			return container;
		}

		private static PackageDocument BisectSearch_VCX(DriveFileInfo driveFile)
		{
			PackageDocument container = null;

			// Unlike the RENLATOR lookup, this returns the first matching VCX that parses; matches that
			// throw are skipped and the search goes on.
			foreach (DriveFileInfo info in vcxFiles)
			{
				if (driveFile.IsConditionsEqual((IVCGIdentification)info.Identification))
				{
					try
					{
						container         = new PackageDocument();
						container.VCXFile = new VCX(info.FilePath);
						break;
					}
					catch (Exception)
					{
						container = null;
					}
				}
			}

			return container;
		}

		private static List<DriveFileInfo> refreshRENLATORList()
		{
			List<FileInfo> lFiles = new List<FileInfo>();

			// do not cache if working in command-line mode
			if (!string.IsNullOrEmpty(CLIVCGLocation)) 
			{
				return new List<DriveFileInfo>();
			}

			if (Directory.Exists(RENLATORLocation))
			{
				lFiles = FileSearch.GetFiles(RENLATORLocation, "*." + RENLATORExtension, SearchOption.AllDirectories);
			}

			if (Directory.Exists(applicationDataLocation))
			{
				// Only the top level of the application-data folder is scanned, not its
				// subfolders.
				lFiles.AddRange(FileSearch.GetFiles(applicationDataLocation, "*." + RENLATORExtension, SearchOption.TopDirectoryOnly));
			}

			string indexFile         = Path.Combine(RENLATORLocation, RENLATORIndexFileFileName);
			List<DriveFileInfo> lRVal = LoadVCGVCXFilesFromIndex(indexFile).Infos;

			if (!listsAreEqual(lFiles, lRVal))
			{
				return updateRENLATORLists(lFiles, lRVal);
			}

			return lRVal;
		}

		private static List<DriveFileInfo> refreshVCXList()
		{
			List<FileInfo> lFiles = new List<FileInfo>();
			if (Directory.Exists(VCXLocation))
			{
				lFiles = FileSearch.GetFiles(VCXLocation, "*." + VCXExtension, SearchOption.AllDirectories);
			}

			if (Directory.Exists(applicationDataLocation))
			{
				lFiles.AddRange(FileSearch.GetFiles(applicationDataLocation, "*." + VCXExtension, SearchOption.TopDirectoryOnly));
			}

			// The VCX index has its own location, while the RENLATOR index sits inside RENLATORLocation.
			string indexFile         = Path.Combine(VCXIndexFileLocation, VCXIndexFileFileName);
			List<DriveFileInfo> lRVal = LoadVCGVCXFilesFromIndex(indexFile).Infos;

			if (!listsAreEqual(lFiles, lRVal))
			{
				return updateVCXLists(lFiles, lRVal);
			}

			return lRVal;
		}

		private static bool listsAreEqual(List<FileInfo> pDriveInfoList, List<DriveFileInfo> pStoredInfos)
		{
			// Files found on disk are compared with the index; any count difference forces a
			// rebuild.
			if (pDriveInfoList.Count != pStoredInfos.Count)
			{
				return false;
			}

			foreach (FileInfo lInfo in pDriveInfoList)
			{
				// An entry is current only if both its path and its last write time match the
				// disk, so a file touched without edits is still re-read.
				if (!pStoredInfos.Exists(vFileinfo => vFileinfo.FilePath.Equals(lInfo.FullName) && vFileinfo.ModificationTime.Equals(File.GetLastWriteTime(lInfo.FullName))))
				{
					return false;
				}
			}

			return true;
		}

		private static void cleanRENLATORFiles(List<FileInfo> pDriveInfoList, List<DriveFileInfo> pStoredDriveInfos)
		{
			List<DriveFileInfo> lRemovedItems = new List<DriveFileInfo>();
			foreach (DriveFileInfo pInfo in pStoredDriveInfos)
			{
				if (!pDriveInfoList.Exists(vFileinfo => vFileinfo.FullName.Equals(pInfo.FilePath) && pInfo.ModificationTime.Equals(File.GetLastWriteTime(vFileinfo.FullName))))
				{
					lRemovedItems.Add(pInfo);
				}
			}

			foreach (DriveFileInfo pInfo in lRemovedItems)
			{
				pStoredDriveInfos.Remove(pInfo);
			}
		}

		private static List<DriveFileInfo> updateRENLATORLists(List<FileInfo> pDriveInfoList, List<DriveFileInfo> pStoredDriveInfos)
		{
			foreach (FileInfo lInfo in pDriveInfoList)
			{
				try
				{
					if (!pStoredDriveInfos.Exists(vFileinfo => vFileinfo.FilePath.Equals(lInfo.FullName) && vFileinfo.ModificationTime.Equals(File.GetLastWriteTime(lInfo.FullName))))
					{
						DriveFileInfo lInfoStruct = new DriveFileInfo(FileHandler.RENLATOR.GetIdentificationInfo(lInfo.FullName), lInfo.FullName, File.GetLastWriteTime(lInfo.FullName));
						pStoredDriveInfos.Add(lInfoStruct);
					}
				}
				catch (Exception Ex)
				{
					Logger.ShowMessage(new LogEntry("problem with file: " + Ex.Message, LogEntry.LogLevel.LOG));
					try
					{
						// A file whose identification cannot be read is deleted, so the next
						// refresh does not hit it again.
						File.Delete(lInfo.FullName);
						Logger.ShowMessage(new LogEntry("deleted file: " + lInfo.FullName, LogEntry.LogLevel.LOG));
					}
					catch (Exception)
					{
					}
				}
			}

			// Runs after new entries are added, so a modified file briefly has an old and a new
			// entry, and only the old one is dropped here.
			cleanRENLATORFiles(pDriveInfoList, pStoredDriveInfos); // removes every entry that no longer matches a file on the drive.
			SaveFilesInIndex(new DriveFileInfos(pStoredDriveInfos, Version.ToString()), Path.Combine(RENLATORLocation, RENLATORIndexFileFileName)); // saves the current list of entries as an xml file.
			return pStoredDriveInfos;
		}

		private static List<DriveFileInfo> updateVCXLists(List<FileInfo> pDriveInfoList, List<DriveFileInfo> pStoredDriveInfos)
		{
			foreach (FileInfo lInfo in pDriveInfoList)
			{
				try
				{
					if (!pStoredDriveInfos.Exists(vFileinfo => vFileinfo.FilePath.Equals(lInfo.FullName) && vFileinfo.ModificationTime.Equals(File.GetLastWriteTime(lInfo.FullName))))
					{
						VCX lGenVCX               = new VCX(lInfo.FullName);
						DriveFileInfo lInfoStruct = new DriveFileInfo(lGenVCX, lInfo.FullName, File.GetLastWriteTime(lInfo.FullName));
						pStoredDriveInfos.Add(lInfoStruct);
					}
				}
				catch (Exception Ex)
				{
					System.Console.WriteLine("problem with file: " + Ex.Message);
					try
					{
						File.Delete(lInfo.FullName);
						System.Console.WriteLine("deleted file: " + lInfo.FullName);
					}
					catch (Exception)
					{
					}
				}
			}

			cleanRENLATORFiles(pDriveInfoList, pStoredDriveInfos);
			SaveFilesInIndex(new DriveFileInfos(pStoredDriveInfos, Version.ToString()), Path.Combine(VCXIndexFileLocation, VCXIndexFileFileName));
			return pStoredDriveInfos;
		}
		#endregion
	}
}
