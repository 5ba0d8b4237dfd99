/*
 * Command handlers and their can-execute checks for the main drive window: closing a drive tab
 * with save and confirmation prompts, saving print preview geometry and zoom, and edit,
 * copy/paste, undo, focus, refresh and view-opening actions on the selected drive. Most handlers
 * find the selected drive through GetSelectedDrive or GetSelectedKey. They then look up its window
 * set in driveWindows.Windows or WindowManager.Windows and act on the active content or the
 * selected tab's content. Copy and paste share the CopyPasteTempStream field: CaptureCopyStream
 * fills it and PasteFromStream reads it. Several execute methods index by the selected drive
 * without a null check, while their paired can-methods do check it.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Data;

using GalbeVan;
using GalbeVan.DriveProperties;
using DCT;
using DCT.Settings;
using VFC;

namespace App.Drives
{
    public partial class MainWindow3 : Window, IDriveHost, IDriveStateListener, IDriveCommandTarget, IComponentConnector
    {
        private void ConfirmTabClose(DCT.TabItemWithClose tab)
        {
            // doClose stays true throughout and serves only as the value the save dialog's result
            // is compared against below.
            bool doClose = true;
            GalbeVan.Drive drive = null;
            // Scans every drive for the one whose side tab is this tab; the loop stops at the
            // first match, so drive stays null for tabs that belong to no drive.
            foreach (GalbeVan.Drive curPad in DriveManager.Drives)
            {
                if (driveWindows.Windows[curPad].SideTab == tab)
                {
                    drive = curPad;
                    break;
                }
            }

            if (null != drive)
            {
                // Save prompts apply only to normal-mode tabs; other modes go straight to the
                // close confirmation.
                if (tab.TabMode == TabItemMode.Normal)
                {
                    // A drive without a file type is checked through IsModified instead of the
                    // file-modified flag, and a false result aborts the close with no further
                    // prompt.
                    if (drive.DriveProperties.TypeOfFile == GalbeVan.DriveProperties.FileType.NONE)
                    {
                        MessageBoxResult fileModResult;
                        if (!IsModified(tab, out fileModResult))
                        {
                            return;
                        }
                    }
                    // If the file has been modified, ask if the user wants to save the changes
                    // before we destroy the drive.
                    //
                    else if (drive.DriveProperties.FileModified)
                    {
                        UnsavedChangesWindow ms = new UnsavedChangesWindow();
                        ms.Owner = this;
                        string saveFileName = drive.DriveProperties.FileName;
                        // A drive that has never been saved has no file name yet, so the dialog
                        // lists it by its drive name.
                        if (string.IsNullOrEmpty(saveFileName))
                        {
                            saveFileName = drive.DriveName;
                        }
                        ms.AddUnsavedItem(saveFileName);

                        bool? dialogReturn = ms.ShowDialog();

                        if (dialogReturn.HasValue)
                        {
                            // A false result aborts the close unless the user chose not to save,
                            // in which case closing continues with the changes discarded.
                            if (!dialogReturn.Value)
                            {
                                if (!ms.DoNotSaveItems)
                                {
                                    return;
                                }
                            }
                            else if (dialogReturn.Value == doClose)
                            {
                                // Reached when the dialog returned true, since doClose is true;
                                // the content is saved before the confirmation and removal that
                                // follow.
                                SaveContent(null);
                            }
                        }
                        else
                        {
                            throw new Exception("Shouldn't get here.");
                        }
                    }
                }

                // confirmDriveClose decides whether the user is asked at all; when it is false,
                // the else branch removes the drive without a prompt.
                if (confirmDriveClose)
                {
                    MessageBoxResult result = MessageBox.Show("Do you really want to close " + drive.DriveName + "?", "DCT", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                    // Only Yes removes the drive; No keeps it open.
                    if (result == MessageBoxResult.Yes)
                    {
                        // A second question follows a Yes answer, and the drive is removed
                        // whichever button is pressed there.
                        MessageBoxResult closeResult = MessageBox.Show("Should this device also be removed from configuration?", "Tool Updater", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        RemoveDrive(drive);
                        return;
                    }
                    else if (result == MessageBoxResult.No)
                    {
                        return;
                    }
                    else if (result == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                }
                else
                {
                    RemoveDrive(drive);
                    return;
                }

                // at this point we will not close the tab
            }
            else
            {
                // No drive owns this tab, so it is closed directly without any save or
                // confirmation prompt.
                OnTabClosed(tab);
            }
        }

        /// <summary>
        /// Print Preview Window 'Loaded' handler.
        /// </summary>
        /// <param name="sender">The object generating the event.</param>
        /// <param name="e">Event arguments.</param>
        private void PrintPreviewWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Window previewWindow = sender as Window;
                // Only a saved maximized state is restored on load; the stored height, width, top
                // and left are not applied here.
                PrintWindowResize printWindowResize = new PrintWindowResize();

                if (printWindowResize.WindowState == WindowState.Maximized)
                {
                    previewWindow.WindowState = printWindowResize.WindowState;
                }
            }
            catch (Exception) // we don't want the user to know that if we fail the window doesn't resize how he wants
            {

            }
        }

        /// <summary>
        /// Print Preview Window 'Closing' handler.
        /// </summary>
        /// <param name="sender">The object generating the event.</param>
        /// <param name="e">Event arguments.</param>
        private void PrintPreviewWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                Window previewWindow = sender as Window;
                // Records the preview window's size, position and state so the Loaded handler can
                // read the state back next time.
                PrintWindowResize printWindowResize = new PrintWindowResize();
                printWindowResize.WindowHeight = previewWindow.Height;
                printWindowResize.WindowWidth = previewWindow.Width;
                printWindowResize.WindowTop = previewWindow.Top;
                printWindowResize.WindowLeft = previewWindow.Left;
                printWindowResize.WindowState = previewWindow.WindowState;
                printWindowResize.Save();

                // Zoom and pages-across come from the host's document viewer and go to
                // XPSSettings. Both saves share one try block, so if the geometry save throws,
                // this save is skipped too.
                XPSSettings xpsSettings = new XPSSettings();
                xpsSettings.PrintWindowZoom = ((PrintPreviewHost)(object)(previewWindow)).DocViewer.Zoom;
                xpsSettings.PrintWindowMaxPagesAcross = ((PrintPreviewHost)(object)(previewWindow)).DocViewer.MaxPagesAcross;
                xpsSettings.Save();
            }
            catch (Exception) // we don't want the user to know that if we fail the window doesn't resize how he wants
            {

            }
        }

        /// <summary>
        /// Print Preview Window 'Closed' handler.
        /// </summary>
        /// <param name="sender">The object generating the event.</param>
        /// <param name="e">Event arguments.</param>
        private void PrintPreviewWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    // The print window is removed from the window set of the drive selected when
                    // the window closes. Any exception, including one from a missing selection, is
                    // ignored.
                    driveWindows.Windows[GetSelectedDrive()].RemovePrintWindow((Window)sender);
                }
            }
            catch (Exception)
            {
            }
        }

        private void toolbarTray_LayoutUpdated(object sender, EventArgs e)
        {
            // Forces the main grid to re-measure whenever the toolbar tray's layout changes.
            mainGrid.UpdateLayout();
        }

        private void clickEventReportErrors(object sender, MouseButtonEventArgs e)
        {
            // Help is requested on every click, before the check for selected errors and whatever
            // its result.
            AppSettings.MessageBus.RequestHelp(HelpLauncher.HelpTopicId.Topic2, this);
            if (ErrorLog.SelectedErrors.Count > 0)
            // if an error selected, open the window to see the error details
            {
                // The wait cursor covers only the construction of the error window, which reads
                // the ErrorsList resource, and is reset before the modal dialog appears.
                this.Cursor = Cursors.Wait;
                ReportErrorsWindow errDetails = new ReportErrorsWindow(this.Style, null, (XmlDataProvider)FindResource("ErrorsList"), ReportErrorsWindow.ReportMode.ShowMultipleErrors, this.Title);
                this.Cursor = Cursors.Arrow;
                errDetails.Owner = this;

                bool? showErrDetails = errDetails.ShowDialog();
            }
        }

        /// <summary>
        /// Handles the catching of the selection change event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tabDrives_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Keeps the status bar pointed at the newly selected drive; marking the routed event
            // handled stops it bubbling further up to parent elements.
            statusBarState.StatusDrive = GetSelectedDrive();
            e.Handled = true;
        }

        private void ClearStatus()
        {
            ((AppSettings)System.Windows.Application.Current).Test(string.Empty);
        }

        private void ResetCursorAsync()
        {
            // On the UI thread the cursor is set directly. From any other thread, ResetCursor is
            // queued on the dispatcher and this method returns without waiting.
            if (Dispatcher.CheckAccess())
            {
                Cursor = Cursors.Arrow;
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(ResetCursor), new object[] { });
            }
        }

        private void CheckCurrentDrive()
        {
            Drive drive = GetCurrentDrive();
        }

        /// <summary>
        /// Refreshes the given view, or the active view of the selected drive.
        /// </summary>
        /// <param name="parameter"></param>
        private void OpenDriveFromArgument(object parameter)
        {
            try
            {
                LiveUserControlBase content = parameter as LiveUserControlBase;

                // Any parameter that is not a LiveUserControlBase, null included, falls back to
                // the active content of the selected drive's window.
                if (!(parameter is LiveUserControlBase))
                {
                    content = WindowManager.Windows[GetSelectedDrive()].GetActiveContent();
                }

                LiveUserControlBase selectedContent = content;

                RefreshView(selectedContent);
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing window entry, is logged as an error under the
                // selected drive's name instead of being rethrown.
                ErrorLog.ReportError(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(36823)) + TextHelper.FormatMessage(ex.Message), GetSelectedDrive().DriveName, LogEntry.LogSeverity.ERROR));
            }
        }

        private bool CanOpenDrive(object parameter)
        {
            LiveUserControlBase content = parameter as LiveUserControlBase;

            // An explicit content parameter is checked directly; otherwise the selected drive's
            // active content is used.
            if (null != content)
            {
                return HasActiveGroup(content);
            }

            Drive drive = GetSelectedDrive();
            if (null != drive)
            {
                content = WindowManager.Windows[GetSelectedDrive()].GetActiveContent();
            }

            // When no drive is selected, content is still null here, so the result depends on how
            // HasActiveGroup treats null.
            return HasActiveGroup(content);
        }

        private void RefreshWindowContent()
        {
            bool refreshed = RefreshContent(WindowManager.Windows[GetSelectedDrive()].GetActiveContent());
        }

        private bool IsDriveContentAvailable()
        {
            // Starts false, so having no selected drive means no content is available.
            bool available = false;

            Drive drive = GetSelectedDrive();
            if (null != drive)
            {
                available = HasActiveGroup(WindowManager.Windows[drive].GetActiveContent());
            }

            return available;
        }

        private void SelectDriveContent(object parameter)
        {
            LiveUserControlBase content = parameter as LiveUserControlBase;

            if (null == content)
            {
                // The window set is found by the selected DriveKey rather than the drive; with no
                // key, null content is passed on.
                DriveKey key = GetSelectedKey();
                if (null != key)
                {
                    content = WindowManager.Windows[key].GetActiveContent();
                }
            }

            InvokeOnDispatcher(content);
        }

        /// <summary>
        /// Resolves content the same way as SelectDriveContent, then leaves the decision to
        /// IsTargetEnabled.
        /// </summary>
        private bool CanSelectContent(object parameter)
        {
            LiveUserControlBase content = parameter as LiveUserControlBase;

            if (null != content)
            {
                return IsTargetEnabled(content);
            }

            DriveKey key = GetSelectedKey();
            if (null != key)
            {
                content = WindowManager.Windows[key].GetActiveContent();
            }

            return IsTargetEnabled(content);
        }

        /// <summary>
        /// The user pressed Close.
        /// </summary>
        private void CloseWindow()
        {
            Close();
        }

        private void ExecuteEditCommand(object parameter)
        {
            LiveUserControlBase content = parameter as LiveUserControlBase;

            if (!(parameter is LiveUserControlBase))
            {
                content = WindowManager.Windows[GetSelectedDrive()].GetActiveContent();
            }

            LiveUserControlBase selectedContent = content;

            // Only content that implements IStreamHolder is flushed; for any other content the
            // command does nothing.
            IStreamHolder holder = selectedContent as IStreamHolder;

            if (null != holder)
            {
                holder.Flush();
            }
        }

        /// <summary>
        /// Enabled only when the resolved content is an IStreamHolder whose IsValid is true; null
        /// or other content gives false.
        /// </summary>
        private bool CanExecuteEditCommand(object parameter)
        {
            LiveUserControlBase content = parameter as LiveUserControlBase;

            if (null == content)
            {
                Drive drive = GetSelectedDrive();
                if (null != drive)
                {
                    content = WindowManager.Windows[GetSelectedDrive()].GetActiveContent();
                }
            }

            IStreamHolder holder = content as IStreamHolder;

            if (null != holder)
            {
                return holder.IsValid();
            }

            return false;
        }

        #region Copy/Paste

        /// <summary>
        /// The user pressed Copy
        /// </summary>
        private void CaptureCopyStream()
        {
            TabControl selectedTabControl = driveWindows.Windows[GetSelectedDrive()].DriveTabControl;

            // Takes the stream from the selected tab's content, which CanCopyFromTab has checked
            // is an IStreamHolder, and replaces any stream copied earlier.
            CopyPasteTempStream = ((IStreamHolder)selectedTabControl.SelectedContent).GetStream();
        }

        private bool CanCopyFromTab()
        {
            bool canCopy = false;

            var selectedDrive = GetSelectedDrive();

            if (null != selectedDrive)
            {
                TabControl selectedTabControl = driveWindows.Windows[selectedDrive].DriveTabControl;

                // Copy is offered for any stream holder, whatever its current state.
                if (selectedTabControl.SelectedContent is IStreamHolder)
                {
                    canCopy = true;
                }
            }

            return canCopy;
        }

        /// <summary>
        /// The user pressed paste
        /// </summary>
        private void PasteFromStream()
        {
            TabControl selectedTabControl = driveWindows.Windows[GetSelectedDrive()].DriveTabControl;

            // Nothing happens until something has been copied. This method leaves the stream in
            // place, so the same stream can be pasted more than once.
            if (CopyPasteTempStream != null)
            {
                ((IStreamHolder)selectedTabControl.SelectedContent).SetStream(CopyPasteTempStream);
            }
        }

        private bool CanPasteContent()
        {
            bool canPaste = false;

            var selectedDrive = GetSelectedDrive();

            if (null != selectedDrive)
            {
                TabControl selectedTabControl = driveWindows.Windows[selectedDrive].DriveTabControl;

                if (selectedTabControl.SelectedContent is IStreamHolder)
                {
                    // Paste is enabled by the target's HasChanges, not by whether a stream has
                    // been copied, which is why PasteFromStream still checks for null.
                    canPaste = ((IStreamHolder)selectedTabControl.SelectedContent).HasChanges();
                }
            }

            return canPaste;
        }

        private void ExecuteContentAction()
        {
            TabControl selectedTabControl = driveWindows.Windows[GetSelectedDrive()].DriveTabControl;

            // Calls UpdateState on the selected content; the paired check enables this only when
            // that content reports CanUndo.
            if (selectedTabControl.SelectedContent is LiveUserControlBase)
            {
                ((LiveUserControlBase)selectedTabControl.SelectedContent).UpdateState();
            }
        }

        private bool CanExecuteContentAction()
        {
            bool canUndo = false;

            var selectedDrive = GetSelectedDrive();

            if (null != selectedDrive)
            {
                TabControl selectedTabControl = driveWindows.Windows[selectedDrive].DriveTabControl;

                if (selectedTabControl.SelectedContent is LiveUserControlBase)
                {
                    canUndo = ((LiveUserControlBase)selectedTabControl.SelectedContent).CanUndo();
                }
            }

            return canUndo;
        }

        private void FocusSelectedContent()
        {
            TabControl selectedTabControl = driveWindows.Windows[GetSelectedDrive()].DriveTabControl;

            // Focus goes to the search box only when the selected content is a MainWindow4. Other
            // LiveUserControlBase content passes CanFocusContent but receives no focus.
            if (selectedTabControl.SelectedContent is MainWindow4)
            {
                bool focus = ((MainWindow4)selectedTabControl.SelectedContent).SearchTextBox.Focus();
            }
        }

        private bool CanFocusContent()
        {
            bool canFocus = false;

            var selectedDrive = GetSelectedDrive();

            if (null != selectedDrive)
            {
                TabControl selectedTabControl = driveWindows.Windows[selectedDrive].DriveTabControl;

                if (selectedTabControl.SelectedContent is LiveUserControlBase)
                {
                    canFocus = true;
                }
            }

            return canFocus;
        }

        #endregion Copy/Paste

        private void ShowDriveContent()
        {
            // get the current drive
            var selectedDrive = GetSelectedDrive();

            var dct = driveWindows.Windows[selectedDrive];

            // A drive with no connection gets the parameter copy view, and a connected drive gets
            // the drive view. If a view already exists, it is brought to the front instead of
            // creating a second one.
            if (selectedDrive.CommunicationSettings.Connection == CommunicationSettings.ConnectionType.NONE)
            {
                if (null == dct.ParameterCopy)
                {
                    ParameterCopyView parameterCopyView = dct.CreateParameterCopyView(selectedDrive);
                }
                else
                {
                    dct.ParameterCopy.BringToFront();
                }
            }
            else
            {
                if (null == dct.DriveView)
                {
                    MainWindow4 driveView = dct.CreateDriveView(selectedDrive);
                    // Window states are refreshed only after a new drive view is created, not when
                    // an existing one is brought forward.
                    RefreshDriveWindowStates();
                }
                else
                {
                    dct.DriveView.BringToFront();
                }
            }
        }

        private bool IsDriveTypeSupported()
        {
            GalbeVan.Drive selectedDrive = GetSelectedDrive();

            bool supported = true;

            // A null selection and VFC11 drives always count as supported. Any other drive is
            // unsupported if it is a FAST_DRIVE or its file is DCM3. For example, a FAST_DRIVE
            // fails, while a VFC11 with a DCM3 file passes.
            if ((null != selectedDrive) && (selectedDrive.DriveProperties.Type != DriveKind.VFC11))
            {
                if ((selectedDrive.DriveProperties.Type == DriveKind.FAST_DRIVE) ||
                    (selectedDrive.DriveProperties.TypeOfFile == GalbeVan.DriveProperties.FileType.DCM3))
                {
                    supported = false;
                }
            }
            return supported;
        }

        private void ReloadDriveWindow2()
        {
            GalbeVan.Drive selectedDrive = GetSelectedDrive();

            // Unlike the other view commands, this one does not check for an existing monitor view
            // before calling CreateMonitorView, and it resets the drive views afterwards.
            MonitorView monitorView = driveWindows.Windows[selectedDrive].CreateMonitorView(selectedDrive, false);

            ResetDriveViews();
        }

        private bool CanUseCommunication()
        {
            // Starts true, so the command is enabled when no drive is selected. A FAST_DRIVE type
            // or a NONE connection turns it off, and null CommunicationSettings leaves only the
            // type check in effect.
            bool canUse = true;

            GalbeVan.Drive selectedDrive = GetSelectedDrive();

            if (null != selectedDrive)
            {
                if (selectedDrive.DriveProperties.Type == DriveKind.FAST_DRIVE)
                {
                    canUse = false;
                }

                if (null != selectedDrive.CommunicationSettings)
                {
                    if (selectedDrive.CommunicationSettings.Connection == CommunicationSettings.ConnectionType.NONE)
                    {
                        canUse = false;
                    }
                }
            }

            return canUse;
        }

        public MultiMonitorPanel CreateDriveWindow(bool isFloating)
        {
            string title = AppSettings.MessageCatalog.GetString(StringPool.ReadString(36836));
            string separator = StringPool.ReadString(5255);
            // Post-increment: this window takes the counter's current value and the next call gets
            // one more, so titles are numbered in creation order.
            int number = _multimonitorCounter++;

            // The title joins the localized text, the separator and the number. The tab is
            // inserted before its panel is created, and both use the same TabModel as the key.
            TabModel tabModel = new TabModel(string.Concat(title, separator, number), "");
            InsertTab(driveWindows.CreateTab(tabModel));

            return driveWindows.Windows[tabModel].CreateMultiMonitorPanel(tabModel, isFloating);
        }

        private void CreateDriveWindowOnStart()
        {
            MultiMonitorPanel panel = CreateDriveWindow(false);
        }

        private bool IsEnabledByDefault()
        {
            return true;
        }

        private void ApplyDriveSettings()
        {
            var selectedDrive = GetSelectedDrive();
            // Each drive's settings view is created on first use; later calls bring the existing
            // view forward.
            if (null == driveWindows.Windows[selectedDrive].SettingsView)
            {
                driveWindows.Windows[selectedDrive].CreateSettingsView(selectedDrive, null);
            }
            else
            {
                driveWindows.Windows[selectedDrive].SettingsView.BringToFront();
            }
        }

        private bool CanOpenDriveRemote()
        {
            bool canOpen = false;

            GalbeVan.Drive selectedDrive = GetSelectedDrive();

            if (null != selectedDrive)
            {
                // True only for a selected drive with no connection that is a FAST_DRIVE or has a
                // DCM3 file. Unlike CanUseCommunication, a missing connection is what enables this
                // command.
                if (selectedDrive.CommunicationSettings.Connection == CommunicationSettings.ConnectionType.NONE)
                {
                    if ((selectedDrive.DriveProperties.Type == DriveKind.FAST_DRIVE) ||
                        (selectedDrive.DriveProperties.TypeOfFile == GalbeVan.DriveProperties.FileType.DCM3))
                    {
                        canOpen = true;
                    }
                }
            }

            return canOpen;
        }
    }
}
