using FileHandler;
using System;
using System.IO;

namespace App.Drives
{
  public static class BackupService
  {
    /// <summary>
    /// Name of the application whose events are exported
    /// </summary>
    private static string applicationName;

    /// <summary>
    /// Archive the data folder and keep a time-stamped copy of the source file
    /// </summary>
    public static void ArchiveSourceFile()
    {
      try
      {
        // The data folder is archived even when the source file is missing; only the time-stamped
        // copy depends on the file existing.
        AttachmentFolder.ArchiveSourceFile(AppSettings.GetDataFolder(),
          new ZipProvider());
        // Without this check a missing source file would throw inside Save and be logged as a
        // failure.
        if (!File.Exists(AppSettings.SourceFilePath))
          return;
        // The copy name is the current time, a separator and the source file name, so repeated
        // backups do not overwrite each other.
        AttachmentFolder.Save(AppSettings.SourceFilePath,
          DateTime.Now.ToString(StringPool.ReadString(31415)) + StringPool.ReadString(5255) +
          Path.GetFileName(AppSettings.SourceFilePath));
      }
      catch (Exception ex)
      {
        // Every failure is only logged and never rethrown, so callers cannot tell whether the
        // backup happened.
        ErrorLog.Write(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(57456)) + TextHelper.FormatMessage(ex.Message), (LogEntry.LogSeverity)ConstantPool.ReadInt32(15352)));
      }
    }

    /// <summary>
    /// Save a time-stamped copy of the source file and the event log
    /// </summary>
    public static void RestoreBackup()
    {
      try
      {
        string zipProvider =
          AppSettings.SourceFilePath;
        // Unlike ArchiveSourceFile, this copy is made without checking that the source file
        // exists, so a missing file ends up in the catch below.
        AttachmentFolder.Save(zipProvider,
          DateTime.Now.ToString(StringPool.ReadString(31415)) + StringPool.ReadString(5255) +
          Path.GetFileName(AppSettings.SourceFilePath));
        // The event log is first written to a temporary file so it can be saved into the
        // attachment folder like any other file.
        string empty = Path.GetTempFileName();
        // Exports the events of the name set through ApplicationName, which may still be null if
        // never assigned.
        ErrorLog.ExportToFile(empty, applicationName);
        AttachmentFolder.Save(empty,
          Path.Combine(AttachmentFolder.FolderPath, StringPool.ReadString(57485)));
        // The temporary file is deleted only on success; if a step above throws, it is left
        // behind.
        File.Delete(empty);
        // Runs last, after the source copy and event log are saved.
        AttachmentFolder.RestoreBackup();
      }
      catch (Exception ex)
      {
        ErrorLog.Write(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(57518)) + TextHelper.FormatMessage(ex.Message), (LogEntry.LogSeverity)ConstantPool.ReadInt32(15356)));
      }
    }

    /// <summary>
    /// Save a file
    /// </summary>
    /// <param name="filePath"></param>
    public static void Save(string filePath)
    {
      try
      {
        AttachmentFolder.Save(filePath);
      }
      catch (Exception ex)
      {
        ErrorLog.Write(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(57547)) + TextHelper.FormatMessage(ex.Message), (LogEntry.LogSeverity)ConstantPool.ReadInt32(15360)));
      }
    }

    /// <summary>
    /// Save a file under the given destination
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="destination"></param>
    public static void Save(
      string filePath,
      string destination)
    {
      try
      {
        AttachmentFolder.Save(filePath,
          destination);
      }
      catch (Exception ex)
      {
        ErrorLog.Write(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(57547)) + TextHelper.FormatMessage(ex.Message), (LogEntry.LogSeverity)ConstantPool.ReadInt32(15364)));
      }
    }

    /// <summary>
    /// Must be set before RestoreBackup so the exported log covers the right application.
    /// </summary>
    public static string ApplicationName
    {
      get
      {
        return applicationName;
      }
      set
      {
        applicationName = value;
      }
    }
  }
}
