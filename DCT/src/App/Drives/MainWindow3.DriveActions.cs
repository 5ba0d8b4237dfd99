/*
 * Drive-related actions of the main window, each working on the drive returned by
 * GetSelectedDrive. Some open a view in that drive's view manager held in driveWindows.Windows,
 * adding the view only when it is absent and otherwise bringing the existing one forward. Others
 * answer a yes/no question about the selection or the drive list and, in one case, set control
 * visibility. Saving a DSD file resets or stops the drive's live views, asks for an optional
 * comment and hands over to an export window. Opening one reads a folder and file name from the
 * current user's registry and launches the result.
 */
namespace App.Drives
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Windows;
  using System.Windows.Input;
  using Microsoft.Win32;
  using GalbeVan;

  public partial class MainWindow3 : Window, IDriveHost, IDriveStateListener, IDriveCommandTarget
  {
    private void ShowDriveView()
    {
      // A diagnostics view is added only while none exists, under a wait cursor that is set back
      // to the arrow afterwards; otherwise the first existing one is brought to the front.
      if (driveWindows.Windows[GetSelectedDrive()].FirstDiagnosticsView == null)
      {
        Cursor = Cursors.Wait;
        driveWindows.Windows[GetSelectedDrive()].AddDiagnosticsView(GetSelectedDrive());
        Cursor = Cursors.Arrow;

        return;
      }

      driveWindows.Windows[GetSelectedDrive()].FirstDiagnosticsView.BringToFront();
    }

    /// <summary>
    /// Shows the fault-diagnostics menu item and the reload button only when every check passes: a
    /// drive is selected, LLP is enabled in settings, the drive communicates from the UI, it is a
    /// logic-layer profile or an LLPDSD file, and its copied root group was loaded from the drive
    /// UI and is visible. Any failed check collapses both controls. The returned flag matches the
    /// visibility chosen, and reloadButton is null-checked.
    /// </summary>
    private bool ApplyDriveVisibility()
    {
      bool enable = false;
      var drive = GetSelectedDrive();
      if (drive != null)
      {
        if (AppSettings.LLPEnabled)
        {
          if (drive.CommunicationSettings.Type == DriveProperties.Communication.CommFromUI)
          {
            if (drive.DriveProperties.Type == GalbeVan.DriveProperties.DriveKind.LogicLayerProfile ||
                drive.DriveProperties.TypeOfFile == GalbeVan.DriveProperties.BME_DCTFileType.LLPDSD)
            {
              // The load and visibility tests run on the group returned by CopyGroup; a null copy
              // leaves enable false.
              var drivegroup = LlpMonitorView.CopyGroup(drive.RootGroup);
              if (drivegroup != null)
                if (drivegroup.GroupLoadedFromDriveUI)
                  if (drivegroup.Visible) enable = true;
            }
          }
        }
      }
      if (!enable)
      {
        faultDiagnosticsMenuItem.Visibility = Visibility.Collapsed;
        if (reloadButton != null)
        {
          reloadButton.Visibility = Visibility.Collapsed;
        }
      }
      else
      {
        faultDiagnosticsMenuItem.Visibility = Visibility.Visible;
        if (reloadButton != null)
        {
          reloadButton.Visibility = Visibility.Visible;
        }
      }
      return enable;
    }

    /// <summary>
    /// Requires a selected drive, since its properties are read without a null check. A data-table
    /// drive with no archive view gets one in its own window. In every other case, whether a
    /// data-table drive that already has an archive view or any other drive kind, a new data-table
    /// drive is created, given a tab through AddDriveTab, and an archive view is added for it.
    /// </summary>
    private void ReloadDriveWindow()
    {
      GalbeVan.Drive drive = GetSelectedDrive();
      var type = drive.DriveProperties.Type;
      if (type == DriveProperties.DriveKind.DataTable)
      {
        if (driveWindows.Windows[drive].DefaultArchiveView == null)
        {
          driveWindows.Windows[drive].AddArchiveView(drive);
          return;
        }

        drive = new Drive(GalbeVan.DriveProperties.DriveKind.DataTable);
        AddDriveTab(drive);
        driveWindows.Windows[drive].AddArchiveView(drive);
        return;
      }

      drive = new Drive(GalbeVan.DriveProperties.DriveKind.DataTable);
      AddDriveTab(drive);
      driveWindows.Windows[drive].AddArchiveView(drive);
    }

    /// <summary>
    /// Starts from HasDrives(). A selected drive whose file type is LLPDCT or LLPDSD forces false;
    /// otherwise the HasDrives result stands. For example, drives exist and the selection is an
    /// LLPDSD file: false. Drives exist and nothing is selected: true.
    /// </summary>
    private bool IsDsdFileType()
    {
      Drive drive = GetSelectedDrive();
      bool enable = HasDrives();
      if (drive != null)
      {
        var type = drive.DriveProperties.TypeOfFile;
        if ((type == DriveProperties.BME_DCTFileType.LLPDCT) ||
            (type == DriveProperties.BME_DCTFileType.LLPDSD))
        {
          enable = false;
        }
      }
      return enable;
    }

    /// <summary>
    /// Fault diagnostics are refreshed only when a new stream view is added, not when an existing
    /// one is brought forward.
    /// </summary>
    private void ShowDriveSettings()
    {
      GalbeVan.Drive drive = GetSelectedDrive();
      if (driveWindows.Windows[drive].FirstStreamView == null)
      {
        driveWindows.Windows[drive].AddStreamView(drive);
        RefreshFaultDiagnostics();
        return;
      }

      driveWindows.Windows[drive].FirstStreamView.BringToFront();
    }

    /// <summary>
    /// True only when the selected drive's connection reports a valid status and the drive is a
    /// logic-layer profile or an LLPDSD file. Unlike ApplyDriveVisibility, this does not check the
    /// LLP setting or the communication type.
    /// </summary>
    private bool IsCommunicationEnabled()
    {
      var drive = GetSelectedDrive();
      var enable = false;

      if (drive != null)
      {
        if (drive.CommunicationSettings.Connection.CommunicationStatusValid())
        {
          var type = drive.DriveProperties.Type;
          if (type == DriveProperties.DriveKind.LogicLayerProfile ||
                  drive.DriveProperties.TypeOfFile == DriveProperties.BME_DCTFileType.LLPDSD)
          {
            enable = true;
          }
        }
      }
      return enable;
    }

    private void NotifyDriveChanged()
    {
      var drive = GetSelectedDrive();
      // The selected drive is passed both as the lookup key and as the argument to
      // ToggleOperatingBar.
      driveWindows.Windows[drive].ToggleOperatingBar(drive);
    }

    private bool IsDriveCommandAllowed()
    {
      return IsActiveDriveCommunicating();
    }

    /// <summary>
    /// Requests load on (true) for the selected drive through SetDriveLoad, with this window as the
    /// last argument.
    /// </summary>
    private void EnableDriveLoad()
    {
      GalbeVan.Drive drive = GetSelectedDrive();
      bool ret = SetDriveLoad(drive, true, this);
    }

    /// <summary>
    /// Same call as EnableDriveLoad, with false for load off.
    /// </summary>
    private void DisableDriveLoad()
    {
      GalbeVan.Drive drive = GetSelectedDrive();
      bool ret = SetDriveLoad(drive, false, this);
    }

    private bool IsNoDriveSelected()
    {
      return GetSelectedDrive() == null;
    }

    private void ShowDriveInfoDialog()
    {
      // Built from the whole drives collection, not just the selection, and shown modeless with
      // this window as owner.
      var dialog = new DriveInfoDialog(drives);
      dialog.Owner = this;
      dialog.Show();
    }

    /// <summary>
    /// Stops at the first item of Inverter kind. An empty collection gives false.
    /// </summary>
    private bool ContainsDriveType()
    {
      var enable = false;

      foreach (var item in drives.Items)
      {
        if (item.DriveProperties.Type == DriveProperties.DriveKind.Inverter)
        {
          enable = true;
          break;
        }
      }
      return enable;
    }

    /// <summary>
    /// Any exception while creating or showing the properties window is written to the error log
    /// and not rethrown.
    /// </summary>
    private void OpenDriveProperties()
    {
      try
      {
        var window = new DriveInfoWindow(GetSelectedDrive());
        window.Owner = this;
        window.Show();
      }
      catch (Exception exp)
      {
        ErrorLog.Write(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(36885)) + TextHelper.FormatMessage(exp.Message), LogEntry.LogSeverity.Error));
      }
    }

    private bool HasSelectedDrive()
    {
      var enable = false;
      var drive = GetSelectedDrive();
      if (drive != null)
      {
        enable = true;
      }
      return enable;
    }

    /// <summary>
    /// Each failure inside, including the deliberate throws, ends in the catch below as a logged
    /// error. With a drive selected, the user first confirms with OK/Cancel, and Cancel aborts
    /// before any view is touched.
    /// </summary>
    private void SaveDsdFile()
    {
      try
      {
        GalbeVan.Drive drive = GetSelectedDrive();

        if (drive != null)
        {
          string title = AppSettings.MessageCatalog.GetText(StringPool.ReadString(36896));
          string questionMsg = AppSettings.MessageCatalog.GetText(StringPool.ReadString(36933));
          MessageBoxResult result = MessageBoxService.Show(this, questionMsg, title, MessageBoxButton.OKCancel, MessageBoxImage.Question);
          if (result == MessageBoxResult.Cancel)
          {
            return;
          }

          DriveViewManager csContext = driveWindows.Windows[drive];

          // A missing view manager throws, so the save is abandoned and logged.
          if (csContext == null)
            throw new Exception(StringPool.ReadString(36970));

          // Before export, the drive's views are reset in this order: archive worker restarted,
          // stream refresh thread restarted, editable view's online state initialised, then each
          // non-null signal view stops monitoring.
          if (csContext.OtherArchiveView != null) csContext.OtherArchiveView.RestartWorker();

          if (csContext.FirstStreamView != null) csContext.FirstStreamView.RestartRefreshThread();

          if (csContext.FirstEditableView != null) csContext.FirstEditableView.InitializeOnlineState();

          foreach (var item in csContext.SignalViews)
          {
            if (item != null) item.StopMonitoring();
          }
        }

        // The comment dialog also runs when no drive is selected; drive then stays null and is
        // passed as null to the export window.
        string comment = string.Empty;

        var commentDialog = new CommentDialog(
          AppSettings.MessageCatalog.GetText(StringPool.ReadString(33807)),
          AppSettings.MessageCatalog.GetText(StringPool.ReadString(33844)),
          AppSettings.MessageCatalog.GetText(StringPool.ReadString(2372)),
          AppSettings.MessageCatalog.GetText(StringPool.ReadString(5750)),
          AppSettings.MessageCatalog.GetText(StringPool.ReadString(33881)),
          AppSettings.MessageCatalog.GetText(StringPool.ReadString(14948)));
        commentDialog.Owner = this;
        bool? dialogResult = commentDialog.ShowDialog();

        // A null dialog result is an error, while false ends the save silently.
        if (!dialogResult.HasValue)
          throw new Exception(StringPool.ReadString(34003));

        if (!dialogResult.Value)
          return;

        // A Result of None throws and is logged, rather than being treated like a cancel.
        switch (commentDialog.Result)
        {
          case CommentDialog.CommentResult.WithComment:
            comment = commentDialog.Comment;
            break;
          case CommentDialog.CommentResult.WithoutComment:
            comment = string.Empty;
            break;
          case CommentDialog.CommentResult.None:
            throw new Exception(StringPool.ReadString(33918));
        }

        // True only for a selected drive that is online in ParameterValueList mode. The same test
        // appears in IsDriveWritable, but here no selection gives false.
        bool isOnlineValueList = false;
        if (drive != null)
        {
          if (drive.IsOnline)
          {
            if (drive.Mode == GalbeVan.Drive.DCTDriveMode.ParameterValueList)
            {
              isOnlineValueList = true;
            }
          }
        }

        var exportWindow = new ExportWindow(comment, Title, drive, isOnlineValueList, Logger);
        exportWindow.Owner = this;
        bool? r = exportWindow.ShowDialog();

        // The saved path goes to the recent-file list whatever the export dialog returned.
        recentFileManager.Add(exportWindow.SavedDsdFilePath);
      }
      catch (Exception exp)
      {
        ErrorLog.Write(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(37015)) + TextHelper.FormatMessage(exp.Message), LogEntry.LogSeverity.Error));
      }
    }

    /// <summary>
    /// True when no drive is selected, or when the selected drive is online in ParameterValueList
    /// mode. An offline drive or any other mode gives false.
    /// </summary>
    private bool IsDriveWritable()
    {
      var enable = false;
      var drive = GetSelectedDrive();
      if (drive != null)
      {
        if (drive.IsOnline)
        {
          if (drive.Mode == GalbeVan.Drive.DCTDriveMode.ParameterValueList)
          {
            enable = true;
          }
        }
      }
      else
      {
        enable = true;
      }
      return enable;
    }

    private void RefreshDrives()
    {
      OpenSettingsDialog();
    }

    private void ClearDriveSelection()
    {
      RefreshWorkspace();
    }

    private void OpenSavedDsdFile()
    {
      try
      {
        GalbeVan.Drive drive = GetSelectedDrive();

        if (drive != null)
        {
          // The drive kind is compared as an integer against a pooled constant. Only an online
          // drive of that kind triggers the Yes/No prompt, which defaults to No. Yes reinitialises
          // the online state of the archive view when one exists; either answer continues to the
          // file lookup.
          if ((int)drive.DriveProperties.Type == ConstantPool.ReadInt32(7788))
          {
            if (drive.IsOnline)
            {
              string driveName = drive.DriveName;
              string message = AppSettings.MessageCatalog.GetText(StringPool.ReadString(37040)).Replace(StringPool.ReadString(37077), driveName) + StringPool.ReadString(37092) + AppSettings.MessageCatalog.GetText(StringPool.ReadString(37097));
              string caption = AppSettings.MessageCatalog.GetText(StringPool.ReadString(37134));
              MessageBoxResult result = MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
              if (result == MessageBoxResult.Yes)
              {
                var archiveView = driveWindows.Windows[drive].OtherArchiveView;
                if (archiveView != null)
                {
                  archiveView.InitializeOnlineState();
                }
              }
            }
          }
        }

        // A two-step lookup: the key built from the company and product names supplies a product
        // key value, and that value names the second key. If the first key is missing, productKey
        // stays empty.
        RegistryKey key = Registry.CurrentUser.OpenSubKey(StringPool.ReadString(31282) + AppSettings.GetCompanyName() + StringPool.ReadString(31301) + AppSettings.GetProductName());
        string filePath = string.Empty;
        string fileName = string.Empty;
        string productKey = string.Empty;
        if (key != null)
        {
          string[] values = key.GetValueNames();
          for (int i = 0; i < values.Length; i++)
          {
            if (values[i].Equals(StringPool.ReadString(37171)))
            {
              productKey = (string)key.GetValue(values[i], "");
            }
          }
        }

        key = Registry.CurrentUser.OpenSubKey(StringPool.ReadString(31282) + AppSettings.GetCompanyName() + StringPool.ReadString(31301) + productKey);
        if (key != null)
        {
          string[] values = key.GetValueNames();
          for (int i = 0; i < values.Length; i++)
          {
            if (values[i].Equals(StringPool.ReadString(37186)))
            {
              filePath = (string)key.GetValue(values[i], "");
            }
            if (values[i].Equals(StringPool.ReadString(37217)))
            {
              fileName = (string)key.GetValue(values[i], "");
            }
          }
          // A missing name combines as empty. For example, a folder with no file name yields just
          // the folder, and neither value yields an empty path, which File.Exists rejects, so the
          // default path is used.
          filePath = Path.Combine(filePath, fileName);
        }

        if (!File.Exists(filePath))
        {
          filePath = GetDefaultDsdFilePath();
        }

        // If the default path does not exist either, nothing is opened and nothing is reported.
        if (File.Exists(filePath))
        {
          bool opened = TryOpenFile(filePath);
        }
      }
      catch (Exception exp)
      {
        // Unlike the other actions, failures here go through ErrorLog.ReportError rather than
        // ErrorLog.Write.
        ErrorLog.ReportError(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(37246)) + TextHelper.FormatMessage(exp.Message), LogEntry.LogSeverity.Error));
      }
    }

    /// <summary>
    /// Uses the path as the process file name. Returns false only when Start throws, after logging
    /// the error and closing the Process object; otherwise it returns true without looking at
    /// Start's result.
    /// </summary>
    private bool TryOpenFile(string filePath)
    {
      var process = new Process();
      try
      {
        process.StartInfo.FileName = filePath;
        bool started = process.Start();
      }
      catch (Exception exp)
      {
        ErrorLog.Write(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(37246)) + TextHelper.FormatMessage(exp.Message), LogEntry.LogSeverity.Error));
        process.Close();
        return false;
      }
      return true;
    }
  }
}
