/*
 * Wraps SharpZipLib's FastZip and ZipFile behind IArchiver operations: compressing a directory or
 * folder, extracting, removing from an archive and reading one entry into bytes. Each public
 * method delegates to a private Core method after any preparation step, and both layers catch
 * every exception and throw a new one built by Wicket from message text plus the inner exception's
 * text, so failures surface wrapped at least twice. Before compressing or reading, a value
 * obtained from the instance through Basalt is applied only when SealedHolder54 returns false for
 * it.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security;
using Base;
using ICSharpCode.SharpZipLib.Zip;
using Utils;

namespace Core
{
	public class ZipArchiver : IArchiver
	{
		private string password;

		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				password = value;
			}
		}

		/// <summary>
		/// Calls Quill only when PathExistenceChecker reports the path, so CompressDirectory also
		/// proceeds when nothing exists at zipPath yet.
		/// </summary>
		private void DeleteIfExists(string path)
		{
			if (PathExistenceChecker.Invoke(path))
			{
				Quill.Invoke(path);
			}
		}

		/// <summary>
		/// When SharedHolder63 returns false the directory goes to DirectoryCreator and nothing
		/// else runs; otherwise each path Anchor returns gets new attributes from SealedHolder07
		/// before ZenithHolder is called on the directory.
		/// </summary>
		private void PrepareTargetDirectory(string targetDirectory)
		{
			if (!SharedHolder63.Invoke(targetDirectory))
			{
				DirectoryCreator.Invoke(targetDirectory);
				return;
			}
			string[] array = Anchor.Invoke(targetDirectory, Messages.Get(4293), (SearchOption)Constants.GetInt32(1628));
			string[] array2 = array;
			for (int i = Constants.GetInt32(1632); i < array2.Length; i += Constants.GetInt32(1640))
			{
				string path = array2[i];
				SharedHolder07.Invoke(path, (FileAttributes)Constants.GetInt32(1636));
			}
			ZenithHolder.Invoke(targetDirectory, Constants.GetInt32(1644) != 0);
		}

		/// <summary>
		/// Builds a new FastZip for each call and passes it, with zipPath, sourceDirectory, a flag
		/// and an empty filter string, to Oasis.
		/// </summary>
		private bool CompressDirectoryCore(string zipPath, string sourceDirectory)
		{
			try
			{
				FastZip item = SealedHolder11.Invoke();
				if (!SealedHolder54.Invoke(Basalt.Invoke(this)))
				{
					SealedHolder44.Call(item, Basalt.Invoke(this));
				}
				Oasis.Call(item, zipPath, sourceDirectory, Constants.GetInt32(1648) != 0, string.Empty);
				return Constants.GetInt32(1652) != 0;
			}
			catch (Exception innerException)
			{
				// The six slots alternate fixed message text with zipPath, sourceDirectory and the
				// inner exception's text; PlumeHolder turns the array into the message for Wicket.
				string[] obj = new string[Constants.GetInt32(1656)];
				obj[Constants.GetInt32(1660)] = Messages.Get(4300);
				obj[Constants.GetInt32(1664)] = zipPath;
				obj[Constants.GetInt32(1668)] = Messages.Get(4343);
				obj[Constants.GetInt32(1672)] = sourceDirectory;
				obj[Constants.GetInt32(1676)] = Messages.Get(4370);
				obj[Constants.GetInt32(1680)] = SlateHolder.Call(innerException);
				throw Wicket.Invoke(PlumeHolder.Invoke(obj));
			}
		}

		private bool CompressFolderCore(string zipPath, string targetDirectory, bool recursive)
		{
			try
			{
				FastZip item = SealedHolder11.Invoke();
				if (!SealedHolder54.Invoke(Basalt.Invoke(this)))
				{
					SealedHolder44.Call(item, Basalt.Invoke(this));
				}
				SealedHolder74.Call(item, zipPath, targetDirectory, string.Empty);
				// With recursive set, each FileInfo from Kindle leads to a nested
				// CompressFolderCore call whose zip path comes from UmbraHolder and whose target
				// joins targetDirectory, a separator text and a name taken from the file; nested
				// failures are wrapped again by this catch.
				if (recursive)
				{
					DirectoryInfo item2 = SealedHolder70.Invoke(targetDirectory);
					FileInfo[] array = Kindle.Call(item2, Messages.Get(4375));
					if (array.Length > Constants.GetInt32(1684))
					{
						FileInfo[] array2 = array;
						for (int i = Constants.GetInt32(1688); i < array2.Length; i += Constants.GetInt32(1696))
						{
							FileInfo fileInfo = array2[i];
							CompressFolderCore(UmbraHolder.Call(fileInfo), SealedHolder60.Invoke(targetDirectory, Messages.Get(3549), SealedHolder87.Invoke(SharedHolder13.Call(fileInfo))), Constants.GetInt32(1692) != 0);
						}
					}
				}
				return Constants.GetInt32(1700) != 0;
			}
			catch (Exception innerException)
			{
				string[] obj = new string[Constants.GetInt32(1704)];
				obj[Constants.GetInt32(1708)] = Messages.Get(4386);
				obj[Constants.GetInt32(1712)] = zipPath;
				obj[Constants.GetInt32(1716)] = Messages.Get(4433);
				obj[Constants.GetInt32(1720)] = targetDirectory;
				obj[Constants.GetInt32(1724)] = Messages.Get(4370);
				obj[Constants.GetInt32(1728)] = SlateHolder.Call(innerException);
				throw Wicket.Invoke(PlumeHolder.Invoke(obj));
			}
		}

		private bool ExtractCore(string zipPath, string filePath)
		{
			try
			{
				if (!PathExistenceChecker.Invoke(zipPath))
				{
					throw Wicket.Invoke(SealedHolder60.Invoke(Messages.Get(4466), zipPath, Messages.Get(4485)));
				}
				if (!PathExistenceChecker.Invoke(filePath))
				{
					throw Wicket.Invoke(SealedHolder60.Invoke(Messages.Get(4518), filePath, Messages.Get(4485)));
				}
				// Yew runs only when Pebble and SharedHolder23 succeed, since this method has no
				// finally block.
				ZipFile item = Citadel.Invoke(zipPath);
				Pebble.Call(item, filePath);
				SharedHolder23.Call(item);
				Yew.Call(item);
				return Constants.GetInt32(1732) != 0;
			}
			catch (Exception innerException)
			{
				throw Wicket.Invoke(Velvet.Invoke(Messages.Get(4529), SlateHolder.Call(innerException)));
			}
		}

		private bool RemoveFromArchiveCore(string zipPath, string directoryPath)
		{
			try
			{
				if (!PathExistenceChecker.Invoke(zipPath))
				{
					throw Wicket.Invoke(SealedHolder60.Invoke(Messages.Get(4466), zipPath, Messages.Get(4485)));
				}
				if (!SharedHolder63.Invoke(directoryPath))
				{
					throw Wicket.Invoke(SealedHolder60.Invoke(Messages.Get(4594), directoryPath, Messages.Get(4485)));
				}
				ZipFile item = Citadel.Invoke(zipPath);
				LumenHolder.Call(item, directoryPath);
				SharedHolder23.Call(item);
				Yew.Call(item);
				return Constants.GetInt32(1736) != 0;
			}
			catch (Exception innerException)
			{
				throw Wicket.Invoke(Velvet.Invoke(Messages.Get(4529), SlateHolder.Call(innerException)));
			}
		}

		private void ReadEntryCore(string zipPath, string entryName, out byte[] data)
		{
			// Opened outside both try blocks, so an open failure gets no cleanup; once open, Yew
			// and then OakHolder always run.
			ZipFile item = Citadel.Invoke(zipPath);
			try
			{
				try
				{
					if (!SealedHolder54.Invoke(Basalt.Invoke(this)))
					{
						Drift.Call(item, Basalt.Invoke(this));
					}
					ZipEntry zipEntry = Quarter.Call(item, entryName);
					if (zipEntry == null)
					{
						throw Wicket.Invoke(SealedHolder60.Invoke(Messages.Get(3552), entryName, Messages.Get(3577)));
					}
					StreamBytesReader item2 = new StreamBytesReader();
					// YewHolder is called once for the reader and once for GetEntrySize, which
					// wraps its argument and hands the wrapper to OakHolder when done.
					data = item2.ReadBytes(YewHolder.Call(item, zipEntry), GetEntrySize(YewHolder.Call(item, zipEntry)));
				}
				finally
				{
					Yew.Call(item);
				}
			}
			finally
			{
				if (item != null)
				{
					OakHolder.Call(item);
				}
			}
		}

		/// <summary>
		/// Returns SealedHolder50's reading of the stream when it differs from a constant;
		/// otherwise sums repeated SealedHolder85 results until one is not above a constant. The
		/// (int) casts keep only a long's low 32 bits in the default unchecked context.
		/// </summary>
		private int GetEntrySize(Stream stream)
		{
			ZipInputStream val = Xenon.Invoke(stream);
			try
			{
				long num = Constants.GetInt32(1740);
				long num2 = Constants.GetInt32(1744);
				if (SealedHolder50.Call(stream) != Constants.GetInt32(1748))
				{
					return (int)SealedHolder50.Call(stream);
				}
				do
				{
					num2 = SealedHolder85.Call(val, Constants.GetInt64(1752));
					num += num2;
				}
				while (num2 > Constants.GetInt32(1760));
				return (int)num;
			}
			finally
			{
				if (val != null)
				{
					OakHolder.Call(val);
				}
			}
		}

		/// <summary>
		/// DeleteIfExists runs first so Oasis never meets an earlier file at zipPath; failures of
		/// either step are wrapped once more here.
		/// </summary>
		public bool CompressDirectory(string zipPath, string sourceDirectory)
		{
			try
			{
				DeleteIfExists(zipPath);
				return CompressDirectoryCore(zipPath, sourceDirectory);
			}
			catch (Exception innerException)
			{
				string[] obj = new string[Constants.GetInt32(1764)];
				obj[Constants.GetInt32(1768)] = Messages.Get(4609);
				obj[Constants.GetInt32(1772)] = zipPath;
				obj[Constants.GetInt32(1776)] = Messages.Get(4644);
				obj[Constants.GetInt32(1780)] = sourceDirectory;
				obj[Constants.GetInt32(1784)] = Messages.Get(4681);
				obj[Constants.GetInt32(1788)] = SlateHolder.Call(innerException);
				throw Wicket.Invoke(PlumeHolder.Invoke(obj));
			}
		}

		public bool CompressFolder(string zipPath, string targetDirectory, bool recursive)
		{
			try
			{
				// A missing targetDirectory is created, and an existing one has its entries'
				// attributes changed, before SealedHolder74 reads it.
				PrepareTargetDirectory(targetDirectory);
				return CompressFolderCore(zipPath, targetDirectory, recursive);
			}
			catch (Exception innerException)
			{
				throw Wicket.Invoke(Fennel.Invoke(Messages.Get(4688), zipPath, Messages.Get(4681), SlateHolder.Call(innerException)));
			}
		}

		public bool Extract(string zipPath, string filePath)
		{
			try
			{
				return ExtractCore(zipPath, filePath);
			}
			catch (Exception innerException)
			{
				throw Wicket.Invoke(Velvet.Invoke(Messages.Get(4529), SlateHolder.Call(innerException)));
			}
		}

		public bool RemoveFromArchive(string zipPath, string directoryPath)
		{
			try
			{
				return RemoveFromArchiveCore(zipPath, directoryPath);
			}
			catch (Exception innerException)
			{
				throw Wicket.Invoke(Velvet.Invoke(Messages.Get(4731), SlateHolder.Call(innerException)));
			}
		}

		public void ReadEntry(string zipPath, string entryName, out byte[] data)
		{
			try
			{
				ReadEntryCore(zipPath, entryName, out data);
			}
			catch (Exception innerException)
			{
				throw Wicket.Invoke(Velvet.Invoke(Messages.Get(4800), SlateHolder.Call(innerException)));
			}
		}

		/// <summary>
		/// Static, so no instance value is applied and nothing is caught; the filter wraps
		/// BrookHolder's result between two message texts.
		/// </summary>
		public static void CreateArchive(string archivePath, string filePath)
		{
			string text = SealedHolder60.Invoke(Messages.Get(4859), BrookHolder.Invoke(filePath), Messages.Get(4864));
			FastZip item = SealedHolder11.Invoke();
			Oasis.Call(item, archivePath, SealedHolder32.Invoke(filePath), Constants.GetInt32(1792) != 0, text);
		}
	}
}
