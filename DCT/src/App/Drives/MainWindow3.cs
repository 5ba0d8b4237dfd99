/*
 * Part of the main window that exposes its menu commands as lazily created RelayCommand objects
 * and re-applies application options to every open drive. A timer tick invalidates WPF's command
 * requery so the commands' CanExecute predicates are evaluated again. RefreshWorkspace is the
 * central refresh path. It runs help state (which also rebuilds tab headers), keyboard settings,
 * CAN log and multi-monitor views, fault diagnostics and monitor ruler settings in that order,
 * each finding a drive's windows in driveWindows.Windows by casting the drive to DriveKey. Each
 * step rewraps its failure with its own message prefix and RefreshWorkspace reports the first one,
 * so the steps after it are skipped. Smaller helpers show the new-drive dialog, check dropped
 * files, write a registry value and keep a rewindable copy/paste stream.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;

using Microsoft.Win32;

using GalbeVan;
using DCT;
using DCT.GUI;

using RENBERA.Services;

using VFC.CommInterfaces;

using Utils.Controls;
using DCT.GUI.ReplaceParameters;
using VFC.CommUtils;
using Utils.GUI.Trending.Base;

namespace App.Drives
{
    public partial class MainWindow3 : Window, IDriveHost, IDriveStateListener, IDriveCommandTarget
    {

        #region Properties

        /// <summary>
        /// Command for new drive
        /// </summary>
        public ICommand DriveNewDriveCommand
        {
            // Created on first read and cached in the backing field, so every binding gets the
            // same command instance. This command has no CanExecute predicate, so it is always
            // enabled.
            get
            {
                if (_driveNewDriveCommand == null)
                {
                    _driveNewDriveCommand = new RelayCommand(param => this.DriveNewDriveMethod(param));
                }
                return _driveNewDriveCommand;
            }
        }

        /// <summary>
        /// Command for workspace settings
        /// </summary>
        public ICommand DriveSettingsCommand
        {
            get
            {
                if (_driveSettingsCommand == null)
                {
                    // The second lambda is the CanExecute predicate, so the settings item is
                    // enabled only while CanDriveSettings returns true. It is re-queried when the
                    // timer invalidates requery.
                    _driveSettingsCommand = new RelayCommand(param => this.DriveSettingsMethod(param), param => this.CanDriveSettings(param));
                }
                return _driveSettingsCommand;
            }
        }

        /// <summary>
        /// Command for drive diagnostics
        /// </summary>
        public ICommand DriveDiagnosticsCommand
        {
            get
            {
                if (_driveDiagnosticsCommand == null)
                {
                    // As with the settings command, availability depends on CanDriveDiagnostics,
                    // which is checked again on each requery.
                    _driveDiagnosticsCommand = new RelayCommand(param => this.DriveDiagnosticsMethod(param), param => this.CanDriveDiagnostics(param));
                }
                return _driveDiagnosticsCommand;
            }
        }

        /// <summary>
        /// Command for drive settings dependant on Connection status
        /// </summary>
        public ICommand DriveInformationCommand
        {
            get
            {
                if (_driveInformationCommand == null)
                {
                    // The predicate CanDriveInformation decides availability, which lets the item
                    // follow the connection state that the summary mentions.
                    _driveInformationCommand = new RelayCommand(param => this.DriveInformationMethod(param), param => this.CanDriveInformation(param));
                }
                return _driveInformationCommand;
            }
        }

        /// <summary>
        /// Command for drive service information
        /// </summary>
        public ICommand DriveServiceInfoCommand
        {
            get
            {
                if (_driveServiceInfoCommand == null)
                {
                    // Enabled only while CanDriveServiceInfo returns true.
                    _driveServiceInfoCommand = new RelayCommand(param => this.DriveServiceInfoMethod(param), param => this.CanDriveServiceInfo(param));
                }
                return _driveServiceInfoCommand;
            }
        }

        /// <summary>
        /// Command for launching loading tool
        /// </summary>
        public ICommand ToolsLaunchLoadingToolCommand
        {
            get
            {
                if (_toolsLaunchLoadingToolCommand == null)
                {
                    // Built without a predicate, so launching the loading tool is never disabled
                    // by the command itself.
                    _toolsLaunchLoadingToolCommand = new RelayCommand(param => this.ToolsLaunchLoadingToolMethod(param));
                }
                return _toolsLaunchLoadingToolCommand;
            }
        }        

        /// <summary>
        /// Command for about
        /// </summary>
        public ICommand HelpAboutCommand
        {
            get
            {
                if (_helpAboutCommand == null)
                {
                    _helpAboutCommand = new RelayCommand(param => this.HelpAboutMethod(param));
                }
                return _helpAboutCommand;
            }
        }

        /// <summary>
        /// Command for checking for updates
        /// </summary>
        public ICommand HelpCheckForUpdatesCommand
        {
            get
            {
                if (_helpCheckForUpdatesCommand == null)
                {
                    _helpCheckForUpdatesCommand = new RelayCommand(param => this.HelpCheckForUpdatesMethod(param));
                }
                return _helpCheckForUpdatesCommand;
            }
        }


        /// <summary>
        /// Reloads the brand through ReloadBrandMethod. Like the other commands it is created once
        /// and has no CanExecute predicate.
        /// </summary>
        public ICommand ReloadBrandCommand
        {
            get
            {
                if (_reloadBrandCommand == null)
                {
                    _reloadBrandCommand = new RelayCommand(param => this.ReloadBrandMethod(param));
                }
                return _reloadBrandCommand;
            }
        }

        /// <summary>
        /// Opens a brand through OpenBrandMethod, using the same lazy, cached creation as the other
        /// commands.
        /// </summary>
        public ICommand OpenBrandCommand
        {
            get
            {
                if (_openBrandCommand == null)
                {
                    _openBrandCommand = new RelayCommand(param => this.OpenBrandMethod(param));
                }
                return _openBrandCommand;
            }
        }
        
        public ICommand PrintAllCommand
        {
            get
            {
                if (_printAllCommand == null)
                {
                    // Availability comes from CanPrintAll, so print-all is greyed out whenever
                    // that predicate returns false.
                    _printAllCommand = new RelayCommand(param => this.PrintAllMethod(param),
                                                        param => this.CanPrintAll(param));
                }
                return _printAllCommand;
            }
        }

        /// <summary>
        /// Holds the automatic fault diagnostics setting, kept apart from the printing flag;
        /// RefreshFaultDiagnostics sets it on every workspace refresh.
        /// </summary>
        public bool ShowFaultDiagnosticsWindow
        {
            // Written only inside this class, by RefreshFaultDiagnostics, so other code can read
            // the setting but not change it.
            get;
            private set;
        }
 
        /// <summary>
        /// Gets the stream
        /// </summary>
        private System.IO.Stream CopyPasteTempStream
        {
            get
            {
                // Rewinds on every read, so each consumer reads the stored data from the start
                // even if an earlier reader left the position at the end.
                copyPasteTempStream.Position = 0;
                return copyPasteTempStream;
            }
            set
            {
                // The previous stream is disposed before being replaced, so this class owns
                // whatever stream is assigned. Any caller that still holds the old stream must not
                // use it after a new assignment.
                if (copyPasteTempStream != null)
                {
                    copyPasteTempStream.Dispose();
                }
                copyPasteTempStream = value;
            }
        }

        /// <summary>
        /// Gets the logger
        /// </summary>
        public ILogger Logger
        {
            get
            {
                // The logger is the archiveSource object itself, so writing to Logger and writing
                // to archiveSource reach the same sink.
                return this.archiveSource;
            }
        }

        #endregion

        //*******************
        // Private Methods
        //*******************
        #region Private Methods

        
        /// <summary>
        /// Event Handler: Executes every tick.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dispatcherTimer_Tick(object sender, System.EventArgs e)
        {
            // Makes the CommandManager raise RequerySuggested, so command sources that listen to
            // it call CanExecute again. Without the tick, predicates such as CanPrintAll would
            // only be re-checked on WPF's own input-driven requeries.
            CommandManager.InvalidateRequerySuggested();
        }        

        /// <summary>
        /// Stores FilePaths.RENLATORLocation under the current user's configuration subkey. The key
        /// is built from resource strings joined with a backslash.
        /// </summary>
        private void SaveRenlatorLocationToRegistry()
        {
            try
            {
                // The true argument opens the key for writing. If the key does not exist,
                // OpenSubKey returns null and the next line throws; the empty catch swallows that
                // and any other failure, so the value is silently left unsaved.
                RegistryKey oRegLocation = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(DCT.Properties.Resources.SHIMMONITOR_CONFIG_SUBKEY +
                                                                                           DCT.Properties.Resources.PATH_SEPARATOR_BACKWARDSLASH +
                                                                                           DCT.Properties.Resources.SHIMMONITOR_CONFIG, true);
                oRegLocation.SetValue(DCT.Properties.Resources.RENLATOR_LOCATION, FilePaths.RENLATORLocation);
                oRegLocation.Close();

            }
            catch
            {
            }
        }

        /// <summary>
        /// Checks the state of the selected drive.
        /// </summary>
        /// <returns></returns>
        private Boolean IsActiveDriveCommunicating()
        {
            // Defaults to true, so with no selected drive, or with any drive that is not of type
            // PULSE, the method reports that the drive is communicating.
            Boolean value = true;

            GalbeVan.Drive drive = GetSelectedDrive();
            if (drive != null)
            {
                if (drive.DriveProperties.Type == DriveType.PULSE)
                {
                    // Only a PULSE drive whose communication settings report
                    // HardwarePreventServoOn is treated as not communicating.
                    if (drive.CommunicationSettings.Settings.HardwarePreventServoOn())
                    {
                        value = false;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Shows the dialog and enables the drive load when it is confirmed.
        /// </summary>
        private void ShowNewDriveDialog()
        {
            try
            {
                OnlineDialog onlineDialog = new OnlineDialog();
                onlineDialog.Owner = this;
                onlineDialog.ShowInTaskbar = false;
                onlineDialog.Icon = Icon;
                // ShowDialog returns a nullable bool: true means the dialog was confirmed, false
                // means it was cancelled or closed, and null falls into the final branch.
                var result = onlineDialog.ShowDialog();

                if (result == true)
                {
                    // Loading is enabled only on an explicit confirmation.
                    EnableDriveLoad();
                }
                else if (result == false)
                {
                    // Execute no command if the user closed the window with the X button
                    return;
                }
                else
                {
                    // throw exception if we somehow don't know which button was pressed
                    throw new Exception(DCT.Properties.Resources.MessageBox_ThereIsAProblemWithTheLoadingTool);
                }
            }
            catch (Exception ex)
            {
                // Also catches the exception thrown in the null branch above. In that case the
                // shown text is the loading-tool problem prefix followed by that same message.
                ErrorLog.ShowError(new LogEntry(TextHelper.PrefixText(DCT.Properties.Resources.MessageBox_ThereIsAProblemWithTheLoadingTool) + TextHelper.FormatMessage(ex.Message), LogEntry.LogSeverity.Error));
            }
        }

        /// <summary>
        /// Validates if the string path is a valid drive file.
        /// </summary>
        /// <param name="e">DragEventArgs</param>
        /// <returns>string</returns>
        private string GetDroppedFilePath(DragEventArgs e)
        {
            // The true argument allows converted formats, so data that can be turned into a file
            // drop list is accepted too.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop, true) as string[];

                // Only a single dropped item counts. Two or more files, or a zero-length list,
                // give null.
                if (files.Length == 1)
                {
                    // File.Exists is false for directories, so a dropped folder also gives null.
                    if (System.IO.File.Exists(files[0]))
                    {
                        return files[0];
                    }
                }
            }
            return null;
        }

        #region Preset methods

        /// <summary>
        /// Applies the options and preferences to all the open drives.
        /// </summary>
        private void RefreshWorkspace()
        {
            // The sub-steps throw wrapped exceptions, so the first one that fails stops the rest.
            // For example, if ResetDriveViews throws, fault diagnostics, ruler settings and the
            // language update below are all skipped.
            try
            {
                RefreshDriveHelpState();
                RefreshDriveWindowStates();
                ResetDriveViews();
                RefreshFaultDiagnostics();
                RefreshDriveItems();

                // Reached only after all five refreshes succeed, so a failed refresh also leaves
                // the cache language unchanged.
                VcxCache.Language = AppSettings.AppConfig.AppOptions.Language;

                // If the window has been initialized...
                if (this.IsLoaded)
                {
                    // Print a debugging string
                    string logString = AppSettings.GeneralLogFile;
                    // Before the window has loaded, no backup is made. The backup is named with
                    // the current time's default string form, a space, and the log file's name
                    // without its folder.
                    DateTime now = DateTime.Now;
                    BackupService.Save(logString, now.ToString() + ASCIIText.C_SPACE + System.IO.Path.GetFileName(AppSettings.GeneralLogFile));
                }
            }
            catch (Exception ex)
            {
                // ReportError is used here, while the new-drive dialog uses ShowError. The message
                // is the updating-tabs prefix plus the inner, already prefixed, message.
                ErrorLog.ReportError(new LogEntry(TextHelper.PrefixText(DCTText.PresetsUpdateTabs) + TextHelper.FormatMessage(ex.Message), LogEntry.LogSeverity.Error));
            }
        }

        /// <summary>
        /// Applies the help options, rebuilds tab headers through RefreshDocumentTabs, and then
        /// pushes the help settings to each drive's text and fault adapters.
        /// </summary>
        private void RefreshDriveHelpState()
        {
            try
            {
                // Apply Automatic help setting
                AppSettings.MessageBus.HelpOnRequest = AppSettings.AppConfig.AppOptions.AutomaticHelp;   
                
                // Apply Check for Updates button visibility
                helpCheckForUpdatesMenuItem.Visibility = AppSettings.AppConfig.AppOptions.CheckForUpdatesVisibility;

                // Runs before the per-drive loop, so a failure while processing tabs leaves the
                // adapters with their old help settings.
                RefreshDocumentTabs();

                foreach (GalbeVan.Drive d in drives.Items)
                {
                    // Null entries in drives.Items are skipped. An adapter that does not exist yet
                    // is also skipped, because each one is tested for null before use.
                    if (d != null)
                    {
                        if (driveWindows.Windows[(DriveKey)d].TextAdapter != null)
                        {
                            driveWindows.Windows[(DriveKey)d].TextAdapter.ApplyHelpSettings();
                        }
                        if (driveWindows.Windows[(DriveKey)d].FaultAdapter != null)
                        {
                            driveWindows.Windows[(DriveKey)d].FaultAdapter.ApplyHelpSettings();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(DCTText.PresetsApplyOptionsAndPreferences + ex.Message);
            }
        }

        /// <summary>
        /// Refreshes all Keyboard mode settings (NumLock, Chars, CapsLock, shortcuts, etc.)
        /// </summary>
        private void RefreshDriveWindowStates()
        {
            // Reloads key settings for the text and hex adapters of every drive. Adapters that are
            // null are skipped.
            try
            {
                foreach (GalbeVan.Drive d in drives.Items)
                {
                  
                    if (driveWindows.Windows[(DriveKey)d].TextAdapter != null)
                    {
                        driveWindows.Windows[(DriveKey)d].TextAdapter.ReloadKeySettings();
                    }
                    if (driveWindows.Windows[(DriveKey)d].HexAdapter != null)
                    {
                        driveWindows.Windows[(DriveKey)d].HexAdapter.ReloadKeySettings();
                    }
                    
                }
            }
            catch (Exception ex)
            {
                throw new Exception(DCTText.PresetsApplySettings + ex.Message);
            }
        }


        /// <summary>
        /// Refreshes all CAN log settings.
        /// </summary>
        private void ResetDriveViews()
        {
            try
            {
                foreach (GalbeVan.Drive d in drives.Items)
                {
                    // The foreach casts each entry of CanLogViews to MonitorView, so each view
                    // re-applies its options.
                    foreach (MonitorView canLogView in driveWindows.Windows[(DriveKey)d].CanLogViews)
                    {
                        canLogView.ApplyOptions();
                    }
                }

                // Multi-monitor panels are refreshed only when the feature is enabled. Each
                // element of OpenContents is cast to MultiMonitorPanel, and an element of any
                // other type would throw and be rewrapped below.
                if (AppSettings.IsMultiMonitorEnabled)
                {
                    foreach (MultiMonitorPanel panel in driveWindows.OpenContents)
                    {
                        panel.ApplyRendererOptions();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(DCTText.PresetsApplyCanLogSettings + ex.Message);
            }
        }

        /// <summary>
        /// Automatically opens the Fault Diagnostics panel according to the 'Fault diagnostics' setting.
        /// </summary>
        public void RefreshFaultDiagnostics()
        {
            try
            {
                // The setting value is stored in the property's own backing value.
                ShowFaultDiagnosticsWindow = AppSettings.AppConfig.FaultOptions.OpenAutomatically;

                // After the setting is stored, every drive with a fault adapter re-applies its
                // asynchronous fault settings.
                foreach (GalbeVan.Drive d in drives.Items)
                {
                    if (driveWindows.Windows[(DriveKey)d].FaultAdapter != null)
                    {
                        driveWindows.Windows[(DriveKey)d].FaultAdapter.ApplyAsyncFaultsSettings();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(DCTText.PresetsApplyAsyncFaultsSettings + ex.Message);
            }
        }


		/// <summary>
		/// Reloads the ruler settings of the monitor windows of every drive.
		/// </summary>
		private void RefreshDriveItems()
		{
			try
			{
				// For each drive, every monitor window reloads its ruler settings. Drives whose
				// MonitorWindows list is null are skipped.
				for (int i = 0; i < drives.Items.Count; i++)
				{
					GalbeVan.Drive d = drives.Items[i];
					List<MonitorWindow> monitorWindows = driveWindows.Windows[(DriveKey)d].MonitorWindows;
					if (monitorWindows != null)
					{
						for (int j = 0; j < monitorWindows.Count; j++)
						{
							monitorWindows[j].LoadRulerSettings();
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(DCTText.PresetsUpdateOffsetBasedOnPreferredXVarsOffset + ex.Message);
			}
		}


        #endregion Preset methods

        #region Tabs methods


        /// <summary>
        /// Processes the settings and refreshes the tab headers.
        /// </summary>
        private void RefreshDocumentTabs()
        {
            // Offset parameter settings are processed before the headers are rebuilt. If
            // processing throws, the headers are left as they were.
            try
            {
                AppSettings.MessageCatalog.ProcessOffsetParameterSettings();
                UpdateTabHeaders();
            }
            catch (Exception ex)
            {
                throw new Exception("Could not process offset parameter settings: " + ex.Message);
            }
        }

        /// <summary>
        /// Refreshes the language of all the TabItemWithClose.
        /// </summary>
        private void UpdateTabHeaders()
        {
            try
            {
                // Only tabs of type TabItemWithClose are handled; plain TabItems are left alone.
                // Each one first gets its inner view headers renamed and its tab-hosted monitor
                // views reloaded.
                foreach (TabItem tabItem in SideTabs.Items)
                {
                    if (tabItem is TabItemWithClose)
                    {
                        UpdateTabHeaderNumbers((TabItemWithClose)tabItem);
                        UpdateTabPanelViews((TabItemWithClose)tabItem);

                        if (((TabItemWithClose)tabItem).TabMode == TabItemMode.Drive_Background)
                        {
                            // A drive background tab with no matching drive is an error, and it
                            // aborts the update of all remaining tabs.
                            GalbeVan.Drive d = FindDriveByTab((TabItemWithClose)tabItem);
                            if (d == null)
                            {
                                throw new Exception(DCTText.PresetsTabItemWithCloseDriveNull);
                            }

                            if (d.DriveProperties.Type == DriveType.NORMAL)
                            {
                                // The tab is renamed only for a NORMAL drive with an empty file
                                // path.
                                if (d.DriveProperties.FilePath.Equals(string.Empty))
                                {
                                    // No name dcp, so I can add '_xx' at the end
                                    string tmp = ((TabItemWithClose)tabItem).Header.ToString();
                                    // The header is split at its last space. For example, "Drive
                                    // 3" gives "3", which parses to 3, so the header becomes the
                                    // localized HOST_DCT text, a space and 3. With no space,
                                    // LastIndexOf returns -1 and the whole header is parsed. A
                                    // non-numeric last part leaves the header unchanged.
                                    int hifen = tmp.LastIndexOf(ASCIIText.C_SPACE);
                                    string lastpart = tmp.Substring(hifen + 1);

                                    int i = 0;
                                    if (int.TryParse(lastpart, out i))
                                    {
                                        ((TabItemWithClose)tabItem).Header = AppSettings.MessageCatalog.GetText(DCTText.HOST_DCT) + ASCIIText.C_SPACE + i;
                                    }
                                }
                            }
                        }
                        else if (((TabItemWithClose)tabItem).TabMode == TabItemMode.Monitor_Background)
                        {
                            ((TabItemWithClose)tabItem).NotifyDriveProperties();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure, including the inner wrapped exceptions, with the
                // language-changed prefix.
                throw new Exception(DCTText.PresetsTabItemWithCloseLanguageChanged + ex.Message);
            }
        }

        /// <summary>
        /// Reloads the monitor views that are placed in tabs.
        /// </summary>
        /// <param name="tabItemWithClose"></param> 
        private void UpdateTabPanelViews(TabItemWithClose tabItemWithClose)
        {
            try
            {
                // A tab with no drive is skipped without error, unlike in UpdateTabHeaders.
                GalbeVan.Drive d = FindDriveByTab(tabItemWithClose);
                if (d == null)
                {
                    return;
                }

                List<LiveUserControlBase> DriveViews = driveWindows.Windows[(DriveKey)d].DriveViews;

                foreach (LiveUserControlBase driveView in DriveViews)
                {
                    if (driveView is LlpMonitorView)
                    {
                        // Only LlpMonitorView instances that sit directly inside a TabItem are
                        // reloaded. Views hosted anywhere else are left alone.
                        if (driveView.Parent is TabItem)
                        {
                            ((LlpMonitorView)driveView).Reload();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(DCTText.PresetsUpdateXVarsElements + ex.Message);
            }
        }

        /// <summary>
        /// Update tabItem name based on language.
        /// </summary>
        /// <param name="tabItemWithClose"></param> 
        private void UpdateTabHeaderNumbers(TabItemWithClose tabItemWithClose)
        {
            try
            {
                // Renames the tabs that directly host a MonitorView or MonitorWindow of this
                // drive, keeping each tab's trailing number.
                GalbeVan.Drive d = FindDriveByTab(tabItemWithClose);
                if (d == null)
                {
                    return;
                }

                List<LiveUserControlBase> DriveViews = driveWindows.Windows[(DriveKey)d].DriveViews;

                foreach (LiveUserControlBase driveView in DriveViews)
                {
                    if (driveView is MonitorView || driveView is MonitorWindow)
                    {

                        if (driveView.Parent is TabItem)
                        {
                            TabItem tabItem = (driveView.Parent as TabItem);

                            string tmp = tabItem.Header.ToString();
                            // The same last-space parse as in UpdateTabHeaders. For example,
                            // "Monitor 2" keeps 2 and becomes the XGSResource text plus " 2" for a
                            // MonitorView. Headers without a numeric last part are not renamed.
                            int hifen = tmp.LastIndexOf(ASCIIText.C_SPACE);
                            string lastpart = tmp.Substring(hifen + 1);
                            int i = 0;
                            if (int.TryParse(lastpart, out i))
                            {
                                if (driveView is MonitorView)
                                {
                                    tabItem.Header = AppSettings.MessageCatalog.GetText(DCTText.XGSResource) + ASCIIText.C_SPACE + i;
                                }
                                else if (driveView is MonitorWindow)
                                {
                                    // MonitorWindow tabs get the DrivenResource text instead.
                                    // Because MonitorView is tested first, it takes precedence.
                                    tabItem.Header = AppSettings.MessageCatalog.GetText(DCTText.DrivenResource) + ASCIIText.C_SPACE + i;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure here propagates through UpdateTabHeaders, which wraps it again and
                // stops processing the remaining tabs.
                throw new Exception(DCTText.PresetsTabItemWithCloseChangeNameBasedOnLanguage + ex.Message);
            }
        }

        #endregion Tabs methods

        #endregion Private Methods
    }
}
