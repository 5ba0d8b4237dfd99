using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Globalization;
using System.ComponentModel;
using GalbeVan;
using DCT.Settings;

namespace App.Drives
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow3 : Window, IDriveHost, IDriveStateListener, IDriveCommandTarget
    {
        #region Public functions

        /// <summary>
        /// Determines if the command has anything to execute.
        /// </summary>
        /// <param name="window">The window the command is executed on</param>
        /// <returns>True if a command is available to execute; otherwise false</returns>
        public bool IsTargetEnabled(LiveUserControlBase window)
        {
            // Stays false for a null window and for any view type that none of the branches below
            // recognise.
            bool canExecute = false;
            if (window != null)
            {
                // A MainWindow4 whose ListViewItems is null falls through to the later branches
                // and, matching none of them, stays disabled.
                if (window is MainWindow4 && ((MainWindow4)window).ListViewItems != null)
                {
                    if (((MainWindow4)window).ListViewItems.Count > 0)
                    {
                        canExecute = true;
                    }
                    else
                    {
                        canExecute = false;
                    }
                }
                else if (window is FaultTreeWindow && ((FaultTreeWindow)window).parameterList != null)
                {
                    if (((FaultTreeWindow)window).parameterList.Items.Count > 0)
                    {
                        canExecute = true;
                    }
                    else
                    {
                        canExecute = false;
                    }
                }
                else if (window is DriveComparisonView && ((DriveComparisonView)window).differenceList != null && ((DriveComparisonView)window).HasVisibleRows())
                {
                    if (((DriveComparisonView)window).differenceList.Items.Count > 0)
                    {
                        canExecute = true;
                    }
                    else
                    {
                        canExecute = false;
                    }
                }
                else if (window is MonitorView || window is MonitorWindow || window is MultiMonitorPanel)
                {
                    canExecute = true;
                }
                else if (window is LlpMonitorView)
                {
                    canExecute = true;
                }
                else if (window is ParameterCopyView && ((ParameterCopyView)window).Parameters != null)
                {
                    canExecute = true;
                }
            }

            return canExecute;
        }

        /// <summary>
        /// Refreshes the given view.
        /// </summary>
        /// <param name="window">The window to refresh</param>
        public void RefreshView(LiveUserControlBase window)
        {
            UpdateView(window);
        }

        #region SaveDlg_FileOk

        /// <summary>
        /// Called when save file box has been selected
        /// </summary>
        /// <param name="sender">Who sent this message</param>
        /// <param name="e">The event arguments</param>
        void SaveDlg_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling here keeps the save dialog open when the chosen file's extension does not
            // occur anywhere in the filter text. Both strings are lowercased with the same
            // culture, so the check ignores case. The match is a plain substring test against the
            // whole filter, not against each pattern separately.
            if (!saveDialog.Filter.ToLower(new CultureInfo(StringPool.ReadString(23085), false)).Contains(Path.GetExtension(saveDialog.FileName).ToLower(new CultureInfo(StringPool.ReadString(23085), false))))
            {
                e.Cancel = true;
            }
        }

        #endregion

        /// <summary>
        /// Determines if a commands has anything to execute.
        /// </summary>
        /// <param name="window">The window the command is executed on</param>
        /// <returns>True if a command is available to execute; otherwise false</returns>
        public bool HasActiveGroup(LiveUserControlBase window)
        {
            // With no selected drive, nothing is enabled, whatever the view is.
            Drive drive = GetSelectedDrive();
            if (drive == null)
            {
                return (false);
            }

            bool canExecute = false;
            if (window != null)
            {
                // The parameter list and the Llp monitor both work on the drive's root group, so
                // they share this check.
                if (window is MainWindow4 || window is LlpMonitorView)
                {
                    if (drive.RootGroup != null)
                    {
                        canExecute = true;
                    }
                    else
                    {
                        canExecute = false;
                    }
                }
                else if (window is FaultTreeWindow)
                {
                    if (drive.FaultGroup != null)
                    {
                        canExecute = true;
                    }
                    else
                    {
                        canExecute = false;
                    }
                }
                else if (window is MonitorView)
                {
                    // Assumes driveWindows already holds an entry for the selected drive. The
                    // result is taken from the monitor that equals this view; if none matches, it
                    // stays false.
                    foreach (MonitorView monitor in driveWindows.Windows[(DriveKey)drive].MonitorWindows)
                    {
                        if (window.Equals(monitor))
                        {
                            canExecute = monitor.CanStart();
                        }
                    }
                }
                else if (window is MonitorWindow)
                {
                    // A data logger can start when it has a data source, or when PollingData is
                    // zero.
                    if (((MonitorWindow)window).HasDataSource() || ((MonitorWindow)window).PollingData == 0)
                    {
                        canExecute = true;
                    }
                }
            }

            return canExecute;
        }

        /// <summary>
        /// Brings up the settings dialog box
        /// </summary>
        public void OpenSettingsDialog()
        {
            try
            {
                SettingsWindow setupParameters = new SettingsWindow(documentKind);
                // Applying settings in the dialog clears the drive selection through
                // ClearDriveSelection.
                setupParameters.ApplySettingsEvent += new ResetHandler(ClearDriveSelection);
                setupParameters.Owner = this;
                bool? result = setupParameters.ShowDialog();
                // The tab left open in the dialog is kept, so the next OpenSettingsDialog call
                // reopens on it. The workspace is refreshed whatever the dialog returned.
                documentKind = setupParameters.CurrentTab;
                RefreshWorkspace();
            }
            catch (Exception ex)
            {
                // Failures while opening the dialog are only logged; they never reach the caller.
                ErrorLog.ReportError(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(35989)) + TextHelper.FormatMessage(ex.Message), LogSeverity.Error));
            }
        }

        /// <summary>
        /// Shows the help topic that belongs to the given view.
        /// </summary>
        /// <param name="view">The view to show help for</param>
        public void ShowMessage(object view)
        {
            AppSettings.Help.ShowTopic(GetViewType(view), this);
        }

        /// <summary>
        /// Gets the help topic that belongs to the given view.
        /// </summary>
        /// <param name="view">The view to get the help topic for</param>
        /// <returns>The help topic of the view</returns>
        public HelpLauncher.HelpTopicId GetViewType(object view)
        {
            // Order matters: the first type that matches decides the topic. A view that implements
            // IDockedView gets the DockedView topic before any of the more specific checks below
            // it.
            if (view is ColumnSelectionWindow)
            {
                return HelpLauncher.HelpTopicId.ColumnSelection;
            }
            if (view is DriveComparisonView)
            {
                return HelpLauncher.HelpTopicId.DriveComparison;
            }
            if (view is SettingsWindow)
            {
                return HelpLauncher.HelpTopicId.Settings;
            }
            if (view is DriveInfoWindow)
            {
                return HelpLauncher.HelpTopicId.DriveInfo;
            }
            if (view is ConnectionWindow)
            {
                return HelpLauncher.HelpTopicId.Connection;
            }
            if (view is IDockedView)
            {
                return HelpLauncher.HelpTopicId.DockedView;
            }
            if (view is MonitorView)
            {
                return HelpLauncher.HelpTopicId.Monitor;
            }
            if (view is FaultTreeWindow)
            {
                return HelpLauncher.HelpTopicId.FaultTree;
            }
            if (view is MainWindow4)
            {
                // A MainWindow4 whose Type is neither 0 nor 1 falls through, and ends with the
                // Main topic unless a later check matches.
                if (((MainWindow4)view).Type == 0)
                {
                    return HelpLauncher.HelpTopicId.ParameterList;
                }
                if ((int)((MainWindow4)view).Type == 1)
                {
                    return HelpLauncher.HelpTopicId.ParameterGroup;
                }
            }
            if (view is ParameterCopyView)
            {
                return HelpLauncher.HelpTopicId.ParameterCopy;
            }
            if (view is SignalSettingsDialog)
            {
                return HelpLauncher.HelpTopicId.SignalSettings;
            }
            if (view is SettingsDialog)
            {
                return HelpLauncher.HelpTopicId.SettingsDialog;
            }
            if (view is TriggerSettingsDialog)
            {
                return HelpLauncher.HelpTopicId.TriggerSettings;
            }
            if (view is MonitorWindow)
            {
                return HelpLauncher.HelpTopicId.DataLogger;
            }
            if (view is LlpMonitorView)
            {
                return HelpLauncher.HelpTopicId.LlpMonitor;
            }
            // Any view not matched above, including null, gets the main help topic.
            return HelpLauncher.HelpTopicId.Main;
        }

        /// <summary>
        /// Determines if the help file is available.
        /// </summary>
        /// <returns>True if the help file exists; otherwise false</returns>
        public bool IsAutomaticCheckEnabled()
        {
            return AppSettings.Help.HelpFileExists;
        }

        #endregion Public functions

        #region Event Handlers

        /// <summary>
        /// Catches the command executed event and logs the name of the command.
        /// </summary>
        /// <param name="sender">The object that sent the message</param>
        /// <param name="args">The commands arguments</param>
        private void CmdExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            if (args.Command is RoutedCommand)
            {
                string commandName;

                // The logged name carries the owner type when there is one, and a fixed prefix
                // when there is not.
                if (((RoutedCommand)args.Command).OwnerType != null)
                {
                    commandName = ((RoutedCommand)args.Command).OwnerType.ToString() + StringPool.ReadString(36002) +
                                  ((RoutedCommand)args.Command).Name + StringPool.ReadString(36021);
                }
                else
                {
                    commandName = StringPool.ReadString(36042) + ((RoutedCommand)args.Command).Name +
                                  StringPool.ReadString(36021);
                }

                // Log buttons that are clicked
                if (commandName != m_lastCommad)
                {
                    m_lastCommad = commandName;
                    ErrorLog.Log(new LogEntry(m_lastCommad, LogSeverity.Verbose));
                }
            }
        }

        /// <summary>
        /// Handles Windows key down event
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The KeyEventArgs</param>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            Drive drive = GetSelectedDrive();
            if (drive == null)
                return;

            switch (e.Key)
            {
                case Key.Enter:
                    // Enter saves pending edits only when the parameter list is the selected tab.
                    // Passing the guard also needs the drive to have entries in both driveWindows
                    // and WindowManager.
                    if (driveWindows.Windows[(DriveKey)drive].EditView != null && WindowManager.Windows[(DriveKey)drive].GetSelectedTab() is MainWindow4)
                    {
                        driveWindows.Windows[(DriveKey)drive].EditView.SaveChanges();
                    }
                    break;
                case Key.Escape:
                    // Escape resets data collection only while the active drive is communicating.
                    if (IsActiveDriveCommunicating())
                    {
                        if (driveWindows.Windows[(DriveKey)drive].DriveOperatingBar != null)
                        {
                            driveWindows.Windows[(DriveKey)drive].DriveOperatingBar.ResetDataCollect();
                        }
                    }
                    break;
            }
            // Every key, Enter and Escape included, is then passed on to a monitor or data logger
            // if one is the selected tab.
            LiveUserControlBase data = WindowManager.Windows[(DriveKey)drive].GetSelectedTab();
            if (data != null)
            {
                if (data is MonitorView)
                {
                    ((MonitorView)data).MonitorView_KeyDown(sender, e);
                }
                else if (data is MonitorWindow)
                {
                    ((MonitorWindow)data).DataloggerView_KeyDown(sender, e);
                }
            }
        }

        /// <summary>
        /// Signal that indicates we are done loading everything.
        /// </summary>
        /// <param name="sender">The object that send the message</param>
        /// <param name="e">The events arguments</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Restore the state of the window
            MainWindowResize set = new MainWindowResize();
            // Only the maximized state is restored here; the saved size and position are not
            // applied in this method.
            if (set.WindowState == WindowState.Maximized)
            {
                WindowState = set.WindowState;
            }

            BackupService.ApplicationName = Title;
            if (AppSettings.AppConfig.AppOptions.AutomaticUpdateCheck)
            {
                CheckForUpdate(false);
            }

            if (OpenedFromTCI)
            {
                // If we were opened from TCI and there was an error, display
                // that message that TCI could not launch
                if (!string.IsNullOrEmpty(TCIErrorMessage))
                {
                    MessageBoxService.Show(this, TCIErrorMessage, AppSettings.MessageCatalog.GetString(StringPool.ReadString(36059)), MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                    // Returning here skips the update check's neighbours below: no drive files are
                    // opened and no new-drive dialog is shown.
                    return;
                }
            }
            else if (AppSettings.DrivesToOpen.Count > 0)
            {
                // Make sure they exist
                foreach( string driveName in AppSettings.DrivesToOpen )
                {
                    // Paths that do not exist are skipped silently.
                    if( File.Exists( driveName ) == true )
                    {
                        Drive drive = OpenDriveFile( driveName );
                    }
                }
            }
            else
            {
                // The new-drive dialog appears only when the app was not opened from TCI and no
                // drive files were given.
                ShowNewDriveDialog();
            }
        }

        #region Window_Closing

        /// <summary>
        /// Called when window is being closed.
        /// </summary>
        /// <param name="sender">The window that sent this message</param>
        /// <param name="e">The event arguments</param>
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // If there is unsaved data check to see if we want to lose that data
            if( IsADriveDirty())
            { 
                // The names reflect the value given to e.Cancel: false lets the close go ahead,
                // true stops it.
                const bool YES_CLOSE = false;
                const bool ABORT_CLOSE = true;

                isClosing = YES_CLOSE;

                // While busy, the user is not asked, and the close goes on even if there is
                // unsaved data.
                if (isBusy == false)
                {
                    UpdateStep answer = ConfirmUnsavedChanges();
                    switch (answer)
                    {
                        // Both YES and NO let the close continue. Any saving that YES implies is
                        // not done in this method.
                        case UpdateStep.YES:
                            break;
                        case UpdateStep.NO:
                            break;
                        case UpdateStep.CANCEL:
                            isClosing = ABORT_CLOSE;
                            e.Cancel = ABORT_CLOSE;
                            return;
                    }
                }
            }

            // Runs before the drives are removed, so the recent-file list is written while every
            // drive is still open.
            recentFileManager.Flush();

            // Close all drives
            while (DriveManager.Drives.Count > 0)
            {
                Drive drive = DriveManager.Drives[0];
                RemoveDrive(drive);
            }

            while (WindowManager.Windows.Count > 0)
            {
                // Tabs are removed last-key first until none are left. This relies on RemoveTab
                // shrinking WindowManager.Windows.
                WindowManager.RemoveTab(WindowManager.Windows.Keys.Last<DriveKey>());
            }

            // Save the window settings
            if (this.IsLoaded)
            {
                MainWindowResize set = new MainWindowResize();
                set.WindowHeight = this.Height;
                set.WindowWidth = this.Width;
                set.WindowTop = Top;
                set.WindowLeft = Left;
                set.WindowState = WindowState;
                set.Save();
            }

            EndEvents();
        }

        #endregion Window_Closing

        /// <summary>
        /// Called when the window has been closed; shuts down the application.
        /// </summary>
        /// <param name="sender">The object that sent the message</param>
        /// <param name="e">The events arguments</param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing the main window shuts down the whole application, not only this window.
            Application.Current.Shutdown();
        }

        #region Drag and Drop

        /// <summary>
        /// To check what kind of files are being Dragged Over for file exploration window
        /// </summary>
        /// <param name="sender">The object that sent this message</param>
        /// <param name="e">The drag events arguments</param>
        void Window_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (e != null)
            {
                string[] files = e.Data.GetData(System.Windows.DataFormats.FileDrop, false) as string[];
                // Drags that carry no file list leave Effects unchanged.
                if (files == null)
                {
                    return;
                }

                e.Effects = DragDropEffects.All;
            }
        }

        /// <summary>
        /// Opens each dropped file as a drive.
        /// </summary>
        /// <param name="sender">The object that sent this message</param>
        /// <param name="e">The drag events arguments</param>
        void Window_PreviewDrop(object sender, DragEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            string[] files = e.Data.GetData(System.Windows.DataFormats.FileDrop, false) as string[];
            if (files == null)
            {
                return;
            }

            // The drop is marked handled only when files were dropped, so other drops still reach
            // child controls.
            e.Handled = true;

            foreach (string file in files)
            {
                // No existence check is made here, unlike at startup; each path goes straight to
                // OpenDriveFile.
                Drive drive = OpenDriveFile(file);
            }
        }

        #endregion Drag and Drop

        #region UnhandledException Handler

        /// <summary>
        /// Allows us to log the exception and error message that is caused by a crash.
        /// </summary>
        /// <param name="sender">The object that caused the exception</param>
        /// <param name="e">Thrown exception</param>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {

            string err = e.ExceptionObject.ToString();
            string m_ErrorUI_UnexpErrorDialog_Title = "Data Drive Unexpected Error!";

            // Log the error to the Errorlog
            ErrorLog.Log(new LogEntry(m_ErrorUI_UnexpErrorDialog_Title + "\n" + err, LogSeverity.Fatal));

            // The backup is restored before the error dialog, so it runs even if the app ends
            // while the dialog is showing.
            BackupService.RestoreBackup();

            // After a timed-out command the error goes to the console instead of a modal dialog.
            if (TimedCommandBase.TimeoutCommandLaunched == false)
            {
                // Will be closing the app soon after the exception... so display the error.
                MessageBoxResult result = MessageBox.Show(err, m_ErrorUI_UnexpErrorDialog_Title);
            }
            else
            {
                Console.WriteLine(err);
            }

        }

        #endregion UnhandledException Handler

        #endregion Event Handlers
    }
}
