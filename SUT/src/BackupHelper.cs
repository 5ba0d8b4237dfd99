/*
 * Static wrappers that forward log archiving and file copying to ExportFiles and turn any
 * exception into an error report through Dialogs, so nothing propagates to the caller.
 * ArchiveLogFile archives the log directory and then, if the current log exists, copies it under a
 * timestamped name. RunTempBackup copies the log the same way, writes a report to a temporary
 * file, copies that file into the export directory as Log.txt, deletes it and starts
 * ExportFiles.RunTempBackup. ApplicationName is stored, but none of these methods read it.
 */
using System;
using System.IO;
using System.Globalization;

namespace App
{
	public static class BackupHelper
	{
		#region ivar

		private static string _applicationname;

		#endregion
		
		public static string ApplicationName
		{
			get{return _applicationname;}
			set{_applicationname = value;}
		}
		public static void ArchiveLogFile()
		{
			try
			{

                ExportFiles.ArchiveLogFile(AppInfo.GetLogDirectory(), new SUTCompression());
                if (File.Exists(AppInfo.LogPath))
                {
                    string logPath = AppInfo.LogPath;
                    DateTime dateTime = DateTime.Now;
                    // The format gives names like "2024-01-05 13-45-10Z--app.log", which
                    // contain a space.
                    ExportFiles.CopyFile(logPath, dateTime.ToString("yyyy-MM-dd HH-mm-ss'Z'", CultureInfo.InvariantCulture) + "--" + Path.GetFileName(AppInfo.LogPath));
                }
			}
			catch (Exception messageString)
			{
				// Failures while archiving are reported at High level; the other methods here
				// report at Medium.
				Dialogs.ReportError(new ErrorInfo(Text.Translate("Log Init:") + Text.Plain(messageString.Message), ErrorInfo.Level.High));
			}
		}
		public static void RunTempBackup()
		{
			try
			{
                string logPath = AppInfo.LogPath;
				string tempLogPath;
                DateTime dateTime = DateTime.Now;
                // Unlike ArchiveLogFile, this copy has no File.Exists check, so a missing log
                // throws and the catch skips every later step.
                ExportFiles.CopyFile(logPath, dateTime.ToString("yyyy-MM-dd HH-mm-ss'Z'", CultureInfo.InvariantCulture) + "--" + Path.GetFileName(AppInfo.LogPath));
				// Path.GetTempFileName creates an empty file on disk, and SaveReport then writes
				// into that existing file.
				tempLogPath = Path.GetTempFileName();
                Dialogs.SaveReport(tempLogPath, ReportData.Current());
                ExportFiles.CopyFile(tempLogPath, Path.Combine(ExportFiles.ExportDirectory, "Log.txt"));
                // If SaveReport or the copy throws, this delete is skipped and the temporary file
                // stays on disk.
                File.Delete(tempLogPath);
                // Runs last, after Log.txt is already in the export directory.
                ExportFiles.RunTempBackup();
 			}
			catch(Exception messageString)
			{
				Dialogs.ReportError(new ErrorInfo(Text.Translate("Log BackUpLog():") + Text.Plain(messageString.Message), ErrorInfo.Level.Medium));
			}
		}
		public static void CopyFile(string sourcePath)
		{
			try
			{
				ExportFiles.CopyFile(sourcePath);
			}
			catch(Exception messageString)
			{
				Dialogs.ReportError(new ErrorInfo(Text.Translate("Log CopyFile():") + Text.Plain(messageString.Message), ErrorInfo.Level.Medium));
			}
		}
		public static void CopyFile(string sourcePath, string targetName)
		{
			try
			{
				ExportFiles.CopyFile(sourcePath, targetName);
			}
			catch(Exception messageString)
			{
				Dialogs.ReportError(new ErrorInfo(Text.Translate("Log CopyFile():") + Text.Plain(messageString.Message), ErrorInfo.Level.Medium));
			}
		}
	}
}
