/*
 * Saves the selected drive's contents to disk and supports the checks made before tabs are closed.
 * The one-argument SaveFile first settles which view to save from and sends read-only files to
 * SaveFileAs. It then picks a save kind, item group and target path from the view type, renames
 * the existing file to an "_ori" backup, and hands off to the overload. That overload builds a
 * DriveSaver and runs it on a new thread, and for files other than .f2d it also updates the
 * drive's path, name and modified flag. AreTabItemsUnmodified scans the side tabs for unsaved
 * work, and ConfirmSaveChanges asks the user about one tab and saves through SaveFileAs on Yes.
 */
using DCT;
using GalbeVan;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.Drives
{
    public partial class MainWindow3 : Window, IDriveHost, IDriveStateListener, IDriveCommandTarget
    {
        /// <summary>
        /// Resolves the view to save from, chooses kind, group and path from it, and backs up the
        /// existing file before starting the save; any failure is rethrown wrapped, after the
        /// backup has been moved back where one was made.
        /// </summary>
        private void SaveFile(LiveUserControlBase view)
        {
            var drive = GetSelectedDrive();

            // With no view given, the active view of the selected drive's window is used, and a
            // comparison view is swapped by drive type: type 2 gives the data view; type 3 gives
            // the data view for a Data file and the parameter view for a Free file; other types
            // give the parameter view. A type 3 drive with neither file kind keeps the comparison
            // view.
            if (view == null)
            {
                view =
                    WindowManager.Windows[(DriveKey)drive]
                        .GetActiveView();

                if (view is DriveComparisonView)
                {
                    if ((int)drive.DriveProperties.Type == 2)
                    {
                        view = WindowManager.Windows[(DriveKey)drive].DataView;
                    }
                    else if ((int)drive.DriveProperties.Type == 3)
                    {
                        if (drive.DriveProperties.TypeOfFile == DriveProperties.FileKind.Data)
                        {
                            view = WindowManager.Windows[(DriveKey)drive].DataView;
                        }
                        else if (drive.DriveProperties.TypeOfFile == DriveProperties.FileKind.Free)
                        {
                            view = WindowManager.Windows[(DriveKey)drive].ParameterView;
                        }
                    }
                    else
                    {
                        view = WindowManager.Windows[(DriveKey)drive].ParameterView;
                    }
                }
            }
            else if (view is LlpMonitorView)
            {
                view = WindowManager.Windows[(DriveKey)drive].ParameterView;
            }

            // Read-only files are not overwritten: SaveFileAs is offered only when the error box
            // returns OK, and the method returns either way.
            if (drive.DriveProperties.ReadOnly)
            {
                if (MessageBoxService.Show(this,
                    AppSettings.MessageCatalog.Translate("Die Datei ist schreibgeschützt!"),
                    AppSettings.MessageCatalog.Translate("Hinweis"),
                    MessageBoxButton.OK, MessageBoxImage.Error) == MessageBoxResult.OK)
                {
                    bool savedAs = SaveFileAs(view);
                }

                return;
            }

            // Both paths start empty so the catch block can tell whether a backup exists and where
            // the original belonged.
            var filePath = string.Empty;
            var backupPath = string.Empty;

            try
            {
                // A view matching none of the types below keeps these defaults, leaves filePath
                // empty and so ends in SaveFileAs.
                DriveSaver.SaveFileKind kind = DriveSaver.SaveFileKind.Load;
                ItemGroup group = null;

                // MainWindow4 with Type 0 saves as Recorded and with any other Type as Free, both
                // with the root group.
                if (view is MainWindow4)
                {
                    if ((int)(view as MainWindow4).Type == 0)
                    {
                        kind = DriveSaver.SaveFileKind.Recorded;
                        group = drive.RootGroup;
                        filePath = drive.DriveProperties.FilePath;
                    }
                    else
                    {
                        kind = DriveSaver.SaveFileKind.Free;
                        group = drive.RootGroup;
                        filePath = drive.DriveProperties.FilePath;
                    }
                }
                else
                {
                    if (view is FaultTreeWindow)
                    {
                        kind = DriveSaver.SaveFileKind.Fault;
                        group = drive.FaultGroup;
                        filePath = drive.DriveProperties.FilePath;
                    }
                    else
                    {
                        // MonitorView and monitor windows without a data source set no group, so
                        // null is passed on.
                        if (view is MonitorView)
                        {
                            kind = DriveSaver.SaveFileKind.User;
                            filePath = drive.DriveProperties.FilePath;
                        }
                        else
                        {
                            if (view is MonitorWindow)
                            {
                                if (!(view as MonitorWindow)
                                    .HasDataSource())
                                {
                                    kind = DriveSaver.SaveFileKind.Monitor;
                                    filePath = drive.DriveProperties.FilePath;
                                }
                                else
                                {
                                    // With a data source and a known path nothing is written: the
                                    // drive is only marked unmodified and the path added to the
                                    // recent list. With an empty path this falls through to
                                    // SaveFileAs below.
                                    filePath = drive.DriveProperties.FilePath;

                                    if (!string.IsNullOrEmpty(filePath))
                                    {
                                        string displayName =
                                            (view as MonitorWindow)
                                            .GetDisplayName(filePath);

                                        drive.DriveProperties.FileModified = false;

                                        recentFileManager.AddRecentFile(filePath);
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                if (view is LlpMonitorView)
                                {
                                    kind = DriveSaver.SaveFileKind.View;
                                    group = drive.RootGroup;
                                    filePath = drive.DriveProperties.FilePath;
                                }
                            }
                        }
                    }
                }

                // With no path to write to, saving goes through SaveFileAs instead.
                if (filePath.Equals(string.Empty))
                {
                    bool savedAs = SaveFileAs(view);
                    return;
                }

                // The backup name is built in the directory of the original file; for
                // "C:\d\a.f2d" it is "C:\d\a_ori.f2d".
                backupPath = Path.Combine(Path.GetDirectoryName(filePath),
                             Path.GetFileNameWithoutExtension(filePath) +
                             "_ori" + Path.GetExtension(filePath));

                // The original is moved aside rather than copied, freeing the target path for the
                // new write; if the move throws an IOException, the save still goes ahead without
                // a backup, the user gets a short message and the full details go to the system
                // log.
                try
                {
                    System.IO.File.Move(filePath, backupPath);
                }
                catch (IOException ex)
                {
                    backupPath = string.Empty;

                    ErrorLog.ReportError(
                        new LogEntry(
                            AppSettings.MessageCatalog.Translate(
                                "Die Datei konnte nicht umbenannt werden"),
                        LogEntry.LogSeverity.Benutzer));

                    ErrorLog.WriteLog(
                        new LogEntry(
                            "Fehlermeldung: " +
                            ex.Message + "\r\n" + ex.StackTrace,
                            LogEntry.LogSeverity.System));
                }

                // SaveFile only starts the save on a foreground thread and returns; the backup is
                // deleted on that thread once the file is written, and kept if the save fails.
                SaveFile(view, filePath,
                    kind,
                    group, backupPath);

                // Cleared right after the save is started, not when the save thread finishes.
                drive.DriveProperties.FileModified = false;
            }
            catch (Exception ex)
            {
                // The original is restored only when a backup was made; if this Move throws, its
                // exception replaces the wrapped one.
                if (!backupPath.Equals(string.Empty)
                    && !filePath.Equals(string.Empty))
                {
                    System.IO.File.Move(backupPath, filePath);
                }

                throw new Exception("MainWindow.SaveFile: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a DriveSaver matching the file extension and save kind, runs its Save on a new
        /// foreground thread, and for files other than .f2d records the path and name on the drive.
        /// </summary>
        public void SaveFile(LiveUserControlBase view,
            string filePath, DriveSaver.SaveFileKind kind,
            ItemGroup group, string backupPath)
        {
            try
            {
                Drive drive = GetSelectedDrive();

                var tabControl = driveWindows.Windows[(DriveKey)drive].DriveTabControl;
                var extension = Path.GetExtension(filePath);
                bool isDriveFile = false;
                DriveSaver saver = null;

                // The match ignores case; a path without an extension yields an empty string and
                // takes the default branch.
                switch (extension.ToLower(new CultureInfo("de-DE", false)))
                {
                    case ".f2d":
                        isDriveFile = true;

                        // For a drive file each accepted kind is mapped to its drive file
                        // counterpart: the parameter, fault and monitor kinds passed in by the
                        // first SaveFile go with Load/New, FaultProcess and MonitorProcess; any
                        // other kind throws.
                        switch (kind)
                        {
                            case DriveSaver.SaveFileKind.Load:
                            case DriveSaver.SaveFileKind.New:
                            case DriveSaver.SaveFileKind.Recorded:
                            case DriveSaver.SaveFileKind.Free:
                            case DriveSaver.SaveFileKind.View:
                                kind = DriveSaver.SaveFileKind.Recorded;
                                break;
                            case DriveSaver.SaveFileKind.Process:
                                kind = DriveSaver.SaveFileKind.Running;
                                break;
                            case DriveSaver.SaveFileKind.FaultProcess:
                            case DriveSaver.SaveFileKind.Fault:
                                kind = DriveSaver.SaveFileKind.RunningFault;
                                break;
                            case DriveSaver.SaveFileKind.MonitorProcess:
                            case DriveSaver.SaveFileKind.User:
                            case DriveSaver.SaveFileKind.Monitor:
                                kind = DriveSaver.SaveFileKind.MonitorRunning;
                                break;
                            default:
                                throw new Exception("Der FileMode ist nicht zulässig!");
                        }

                        // The casts to FaultTreeWindow and IMonitorSignalHost throw when the view
                        // does not match the mapped kind, and the catch below wraps that. For
                        // example, Fault from a FaultTreeWindow becomes RunningFault and saves
                        // that window's parameter table, while Recorded, Free and View save the
                        // given group.
                        if (kind == DriveSaver.SaveFileKind.RunningFault)
                        {
                            saver =
                                new DriveSaver(
                                    ((FaultTreeWindow)view).GetParameterTable(),
                                    drive,
                                    this,
                                    kind,
                                    filePath);
                        }
                        else if (kind == DriveSaver.SaveFileKind.MonitorRunning)
                        {
                            saver =
                                new DriveSaver(
                                    (IMonitorSignalHost)view,
                                    drive,
                                    this,
                                    kind,
                                    filePath);
                        }
                        else
                        {
                            saver =
                                new DriveSaver(
                                    drive,
                                    this,
                                    kind,
                                    filePath, group);
                        }
                        break;
                    // Any other extension keeps the kind as passed in; monitor views save through
                    // their signal host and all other views save the item group.
                    default:
                        if (view is MonitorView
                            || view is MonitorWindow)
                        {
                            saver =
                                new DriveSaver(
                                    (IMonitorSignalHost)view,
                                    drive,
                                    this,
                                    kind,
                                    filePath);
                        }
                        else
                        {
                            saver =
                                new DriveSaver(
                                    drive,
                                    this,
                                    kind,
                                    filePath, group);
                        }
                        break;
                }

                if (saver != null)
                {
                    // ResetCursorAsync is subscribed first, so the wait cursor set below is reset
                    // when the saver completes, before the backup handler runs.
                    saver.Completed += ResetCursorAsync;

                    if (!backupPath.Equals(string.Empty))
                    {
                        // The backup is deleted only when Saved is true, so a failed write leaves
                        // the "_ori" file beside the target.
                        saver.Completed += () => { if (saver.Saved) System.IO.File.Delete(backupPath); };
                    }
                }

                Thread saveThread = null;
                saveThread = new Thread(saver.Save);

                if (saveThread != null)
                {
                    // A foreground thread keeps the process alive until Save returns, so closing
                    // the application does not cut off a write in progress.
                    saveThread.IsBackground = false;
                    saveThread.Start();
                    Cursor = Cursors.Wait;
                }

                // Only non-.f2d saves update the drive's path, name and modified flag here; .f2d
                // saves also stay off the recent file list.
                if (!isDriveFile)
                {
                    if (drive.DriveProperties.TypeOfFile != DriveProperties.FileKind.Data)
                    {
                        drive.DriveProperties.FilePath =
                            filePath;

                        drive.DriveProperties.Attributes =
                            FileAttributes.Normal;

                        drive.DriveName =
                            GetBaseFileName(
                                filePath);

                        drive.DriveProperties.FileModified =
                            false;
                    }
                    else
                    {
                        // A Data file keeps its current path unless it is saved from a MainWindow4
                        // of Type 0, which also turns the drive into a Free file.
                        if (view is MainWindow4)
                        {
                            if ((int)(view as MainWindow4).Type
                                == 0)
                            {
                                drive.DriveProperties.FilePath =
                                    filePath;

                                drive.DriveProperties.Attributes =
                                FileAttributes.Normal;

                                drive.DriveName =
                                    GetBaseFileName(
                                        filePath);

                                drive.DriveProperties.FileModified =
                                    false;

                                drive.DriveProperties.TypeOfFile = DriveProperties.FileKind.Free;
                            }
                        }
                    }

                    recentFileManager.AddRecentFile(filePath);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a failed cast while setting up the saver, is rethrown as
                // a new Exception carrying only the message, so the original type and stack trace
                // are lost.
                throw new Exception("MainWindow.OpenTabFile: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when no side tab holds unsaved work, and true as well when there are
        /// no side tabs; a tab with no matching drive is an error unless it is Empty.
        /// </summary>
        private bool AreTabItemsUnmodified()
        {
            try
            {
                for (int index = 0;
                    index < SideTabs.Items.Count;
                    index++)
                {
                    if (SideTabs.Items[index] is TabItemWithClose)
                    {
                        var tab =
                            (TabItemWithClose)SideTabs.Items[index];

                        Drive tabDrive = null;

                        // The tab's drive is found by comparing each drive window's SideTab
                        // reference with the tab.
                        foreach (Drive drive in DriveManager.Drives)
                        {
                            if (driveWindows.Windows[(DriveKey)drive].SideTab == tab)
                            {
                                tabDrive = drive;
                                break;
                            }
                        }

                        if (tabDrive == null)
                        {
                            if (tab.TabMode != TabItemWithClose.TabModeKind.Empty)
                            {
                                throw new Exception(
                                    "Das Laufwerk kann nicht geschlossen werden, da die Datei, die es repräsentiert, nicht gefunden wurde!");
                            }
                            else
                            {
                                continue;
                            }
                        }

                        switch (tab.TabMode)
                        {
                            case TabItemWithClose.TabModeKind.Empty:
                                continue;
                            // An Open tab counts as saved only if its drive is unmodified and its
                            // file is not of the Data kind; a Data file tab always reports
                            // unsaved, even with FileModified false.
                            case TabItemWithClose.TabModeKind.Open:
                                if (!tabDrive.DriveProperties.FileModified)
                                {
                                    if (tabDrive.DriveProperties
                                            .TypeOfFile != DriveProperties.FileKind.Data)
                                    {
                                        continue;
                                    }
                                }

                                return false;
                            case TabItemWithClose.TabModeKind.Modified:
                                return false;
                            // Any tab mode other than Empty, Open or Modified is an error, which
                            // the catch below wraps.
                            default:
                                throw new Exception(
                                    "Der TabItem muss entweder '.Empty' oder '.Open' sein!");
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("MainWindow.TabItemsUnmodified: " + ex.Message);
            }
        }

        /// <summary>
        /// Asks whether to save one tab's changes. Returns true when the caller may go on, which
        /// covers No and Yes followed by SaveFileAs returning true. Returns false on Cancel or when
        /// SaveFileAs returns false, and result gives the button pressed.
        /// </summary>
        private bool ConfirmSaveChanges(TabItemWithClose tab,
            out MessageBoxResult result)
        {
            var message = AppSettings.MessageCatalog.Translate(
                "Sie haben ungespeicherte Änderungen vorgenommen. Möchten Sie die Änderungen speichern?");

            // The header is cast to TextBlock, so a tab with any other header type throws here.
            var caption = ((TextBlock)tab.Header).Text + "\r\n" + AppSettings.MessageCatalog.Translate(" Datei ist nicht gespeichert");

            var dialog = new ConfirmDialog(this,
                message, caption,
                MessageBoxButton.YesNoCancel);

            result = dialog.ShowResult();

            switch (result)
            {
                case MessageBoxResult.Yes:
                    // The tab is selected before GetSelectedDrive is read; a type 3 drive then
                    // saves from its data view, while other types pass null to SaveFileAs.
                    tab.IsSelected = true;

                    if ((int)GetSelectedDrive().DriveProperties.Type == 3)
                    {
                        return SaveFileAs(
                            driveWindows.Windows[(DriveKey)GetSelectedDrive()].DataView);
                    }
                    else
                    {
                        return SaveFileAs(null);
                    }
                case MessageBoxResult.No:
                    return true;
                // Cancel, or a dialog closed without a choice, returns false so the caller can
                // stop.
                default:
                    return false;
            }
        }
    }
}
