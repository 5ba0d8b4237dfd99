/*
 * Handles a drive view's context-menu commands and its search box. The menu commands take the
 * current selection and remove it from the tree, export it into a new or existing user-set tab, or
 * add it as signals to monitoring and multi-monitoring panels. For the "to existing" commands, the
 * target tab or panel is the one whose name equals the routed command's Name. The search box keeps
 * a localized placeholder in sync with the filterEnabled flag, and its text changes start
 * searchTimer, whose tick refreshes the items view. Shared state is the drive field,
 * filterEnabled, searchTimer and SearchTextBox, plus helpers for the compare dialog and for
 * reloading drive info.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalbeVan;
using RendaNia.UIComponents;

namespace App.Drives {
    public partial class MainWindow4 : LiveUserControlBase, IStreamHolder, System.Windows.Markup.IComponentConnector {

        /// <summary>
        /// True only when the drive has a root group and both flags equal the current display
        /// options. With ShowValues true and ShowParameters false, the call (false, true) returns
        /// true and (true, true) returns false.
        /// </summary>
        private bool IsDisplayStateMatch(bool showParameters, bool showValues) {
            if (this.drive.RootGroup == null) {
                return false;
            }
            if (displayOptions.ShowValues == showValues) {
                return displayOptions.ShowParameters == showParameters;
            }
            
            return false;
        }

        #region Eventhandling

        /// <summary>
        /// Asks the user to confirm, with the message built from the current time in the thread's
        /// culture. On OK it sends a fresh DateTimeRecord's bytes to the drive through SetDateTime.
        /// A refused call is logged as an error against this drive; Cancel does nothing.
        /// </summary>
        private void ConfirmAndResetDrive() {
            // status is passed by ref into SetDateTime, so the drive call can overwrite this
            // starting value.
            byte status = (byte)ConstantPool.ReadInt32(28515);
            string messageFormat = AppSettings.MessageCatalog.LookupText(StringPool.ReadString(82620));
            string message = string.Format(messageFormat, DateTime.Now.ToString(new CultureInfo(Thread.CurrentThread.CurrentCulture.Name)));

            string caption = AppSettings.MessageCatalog.LookupText(StringPool.ReadString(82657));

            MessageBoxResult result = MessageBoxService.Show(Application.Current.MainWindow,
                                                                                   message, caption,
                                                                                   MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if ( result == MessageBoxResult.OK ) {
                var dateTimeRecord = new DateTimeRecord();
                if (!this.drive.DriveCommunication.SetDateTime(
                            ConstantPool.ReadInt32(28531),
                                                            ConstantPool.ReadInt32(28535),
                                                            ConstantPool.ReadInt32(28539),
                                                            dateTimeRecord.ToBytes, ref status)) {
                    ErrorLog.Add(new LogEntry(StringPool.ReadString(82694), 
                    this.drive.DriveName, 
                    LogEntry.LogSeverity.msgErr));
                }
            }
            
        }

        #region context menu remove items
        /// <summary>
        /// Each condition nests inside the previous one, so the result is true only when all of
        /// them hold: the drive exists, uses CAN, its type and mode equal the pooled constants, and
        /// it is online.
        /// </summary>
        private bool IsDriveReady() {
            bool result = false;
            if(this.drive != null) {
                if(this.drive.CommunicationSettings.CommunicationType == CommunicationType.Can){
                    if((int)this.drive.DriveProperties.Type == ConstantPool.ReadInt32(28555)) {
                        if(this.drive.IsOnline) {
                            if(this.drive.Mode == ConstantPool.ReadInt32(28559)) {
                                result = true;
                            }

                        }

                    }

                }

            }
            return result;
        }
        /// <summary>
        /// Detaches every selected item from its parent's Children collection. It then flags the
        /// drive file as modified so the change counts as unsaved, and refreshes the current
        /// selection view if one exists.
        /// </summary>
        private void ctxRemoveSelectedExecute(object sender, ExecutedRoutedEventArgs e) {
            List<Item> lstToRemove = GetSelectedItems();
            foreach(Item itemToRemove in lstToRemove) {
                itemToRemove.Parent.Children.Remove(itemToRemove);
            }
            this.drive.DriveProperties.FileModified = true;
            if(currentSelection != null){
                currentSelection.Refresh();
            }
        }

        /// <summary>
        /// Always enabled, whatever the selection or drive state.
        /// </summary>
        private void ctxRemoveSelectedCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        #endregion

        /// <summary>
        /// The first tree entry is cast to FilterState, so the tree's items must be of that type.
        /// An empty tree is skipped.
        /// </summary>
        private void ExpandFirstTreeItem() {
            if ( itemTree.Items.Count != 0 ) {
                ((FilterState)itemTree.Items[0]).SetExpanded(true);
            }
        }

        #region menu actions - usersets new

        /// <summary>
        /// Opens a new online drive tab that reuses this drive's connection name. It then streams
        /// the selected items into that tab's explorer, if the tab has one.
        /// </summary>
        private void ctxNewUserSetExecute(object sender, ExecutedRoutedEventArgs e) {
            MainWindow3 mainWindow = Application.Current.MainWindow as MainWindow3;
            var drive = new Drive(GalbeVan.DriveProperties.DriveKind.Online);
            drive.CommunicationSettings.ConnectionName = this.drive.CommunicationSettings.ConnectionName;
            mainWindow.AddDriveTab(drive);
            // The window for the new drive is looked up right after AddDriveTab, which must have
            // registered it under this drive key.
            var view = mainWindow.WindowManager.Windows[drive].GetExplorer(drive);
            if ( view != null ) {
                // The exported stream is disposed by the using block once the explorer has loaded
                // it.
                using ( Stream objectPropsDataPtr = ExportSelectedItems() ) {
                    if ( !objectPropsDataPtr.Equals(String.Empty) ) {
                        view.LoadStream(objectPropsDataPtr);
                    }
                }
                
            }
        }

        private void ctxNewUserSetCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = this.HasSelectedItems();;
        }
        #endregion

        #region menu actions - usersets to

        /// <summary>
        /// The target drive is identified by matching the routed command's Name to a DriveName.
        /// Only drives that already have an explorer are considered, and the break stops at the
        /// first match.
        /// </summary>
        private void ctxToUserSetExecute(object sender, ExecutedRoutedEventArgs e) {
            MainWindow3 mainWindow = Application.Current.MainWindow as MainWindow3;

            foreach (var drive in mainWindow.DriveManager.Drives) {
                if ( mainWindow.WindowManager.Windows[drive].Explorer != null ) {
                    if ( ((RoutedCommand)e.Command).Name == drive.DriveName ) {
                        using (Stream objectPropsDataPtr = ExportSelectedItems())
                        {
                            // A null export stream means there is nothing to load, so the explorer
                            // is left unchanged.
                            if ( objectPropsDataPtr != null ) {
                                mainWindow.WindowManager.Windows[drive].Explorer.LoadStream(objectPropsDataPtr);
                            }
                        }
                        break;
                    }
                }
            }
        }

        private void ctxToUserSetCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = this.HasSelectedItems();
        }
        
        #endregion

        #region menu actions - multi monitoring

        #region multi new
        /// <summary>
        /// Nothing happens without a MainWindow3 or with no eligible items, so no empty panel is
        /// created. Each item becomes a signal in the new panel, with this drive as its source.
        /// </summary>
        private void ctxNewMultiMonitoringExecute(object sender, ExecutedRoutedEventArgs e) {
            MainWindow3 mainWindow = Application.Current.MainWindow as MainWindow3;
            if ( mainWindow == null ) return;
            IList<Item> lstToMultiMonitoring = GetSelectedItems2();
            if ( lstToMultiMonitoring.Count <= 0 ) return;
            MultiMonitorPanel multiMonitorWindow = mainWindow.CreateDriveWindow(true);
            foreach(var item in lstToMultiMonitoring) {
                multiMonitorWindow.CreateSignalFromItem(item, this.drive);
            }
        }

        private void ctxNewMultiMonitoringCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }
	#endregion

        #region multi add to existing
        /// <summary>
        /// Only open panels whose PanelName equals the command's Name are taken. The outer break
        /// means just the first such panel receives the items.
        /// </summary>
        private void ctxToMultiMonitoringExecute(object sender, ExecutedRoutedEventArgs e) {
            MainWindow3 mainWindow = Application.Current.MainWindow as MainWindow3;
            if ( mainWindow == null ) return;
            IList<Item> lstToMultiMonitoring = GetSelectedItems2();
            if ( lstToMultiMonitoring.Count <= 0 ) return;
            foreach(MultiMonitorPanel multiMonitorWindow in mainWindow.WindowManager.MultiMonitorPanels.Where(m => !m.IsClosed && ((RoutedCommand)e.Command).Name.Equals(m.PanelName))) {
                foreach (var item in lstToMultiMonitoring) {
                    multiMonitorWindow.CreateSignalFromItem(item, this.drive);
                }
                    break;
            }
        }

        private void ctxToMultiMonitoringCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }
        #endregion
        #endregion

        #region menu actions - monitoring
        #region monitor new

        /// <summary>
        /// GetMonitorView with true obtains a monitor view for this drive.
        /// </summary>
        private void ctxNewMonitoringExecute(object sender, ExecutedRoutedEventArgs e) {
            MainWindow3 mainWindow = Application.Current.MainWindow as MainWindow3;
            if ( mainWindow == null ) return;
            IList<Item> lstToMonitoring = GetSelectedItems2();
            if ( lstToMonitoring.Count <= 0 ) return;
            MonitorView monitorWindow = mainWindow.WindowManager.Windows[this.drive].GetMonitorView(this.drive, true);
            
            foreach ( var item in lstToMonitoring ) {
                // Adding stops at the first signal the view refuses, so later items in the
                // selection are not tried.
                if ( !monitorWindow.AddSignal(item) ) {
                    break;
                }
            }
        }


        private void ctxNewMonitoringCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }
	#endregion
        #region monitor add to existing
        /// <summary>
        /// Looks in this drive's monitor views for the first one whose MonitorName equals the
        /// command's Name. It adds items there with the same stop-on-refusal rule, and the outer
        /// break limits the work to that one view.
        /// </summary>
        private void ctxToMonitoringExecute(object sender, ExecutedRoutedEventArgs e) {
            MainWindow3 mainWindow = Application.Current.MainWindow as MainWindow3;
            if ( mainWindow == null ) return;
            IList<Item> lstToMonitoring = GetSelectedItems2();
            if ( lstToMonitoring.Count <= 0 ) return;
            foreach ( MonitorView monitorWindow in mainWindow.WindowManager.Windows[this.drive].MonitorViews.Where(m => ((RoutedCommand)e.Command).Name == m.MonitorName)) {
                foreach ( var item in lstToMonitoring ) {
                    if ( !monitorWindow.AddSignal(item) ) {
                        break;
                    }
                }
                break;
            }
        }

        private void ctxToMonitoringCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        /// <summary>
        /// Builds the list used by the monitoring commands. Special-type items are not added; each
        /// is reported as an info log entry with its name, and the rest are collected in selection
        /// order. An empty list comes back when the main window is not a MainWindow3.
        /// </summary>
        private IList<Item> GetSelectedItems2() {
            var lstToMonitorItem = new List<Item>();
            var mainWindow = Application.Current.MainWindow as MainWindow3;
            if ( mainWindow == null ) {
                return lstToMonitorItem;
            }
            foreach (ParameterCell viewLstItem in SelectedListViewItems) {
                if ( viewLstItem.Item.IsSpecialType ) {
                    ErrorLog.Add(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(82757)) + viewLstItem.Item.ItemName, this.drive.DriveName, LogEntry.LogSeverity.msgInfo));
            }
               else {
                    lstToMonitorItem.Add(viewLstItem.Item);
                }
            }
            return lstToMonitorItem;
        }
        #endregion
        #endregion

        #region client search field
        
        /// <summary>
        /// Searches at once, but only when the box holds real text: both an empty box and the
        /// placeholder text are ignored.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e) {
            if ( !this.SearchTextBox.Text.Equals(String.Empty) ) {
                if ( !SearchTextBox.Text.Equals(localizer.LookupText(StringPool.ReadString(23231))) ) {
                    RunSearch();
                }
            }

        }

        private void textFind_TextChanged(object sender, TextChangedEventArgs e) {
            // filterEnabled becomes true when the box shows the placeholder or contains any text,
            // and false only when it is empty.
            this.filterEnabled = this.SearchTextBox.Text.Equals(localizer.LookupText(StringPool.ReadString(23231))) || this.SearchTextBox.Text.Equals(string.Empty) == false;
            StartSearchTimer();

        }
        
        #region Timer
        
        /// <summary>
        /// Stopping the timer after the search makes each start produce exactly one search.
        /// </summary>
        private void _searchTimer_Tick(object sender, EventArgs e) {
            RunSearch();
            this.searchTimer.Stop();
        }

        #endregion
        #region textbox

        /// <summary>
        /// Getting focus clears the placeholder text and turns the filter off; a typed search term
        /// stays.
        /// </summary>
        private void ClearSearchPlaceholder() {
            if ( this.SearchTextBox.Text.Equals(localizer.LookupText(StringPool.ReadString(23231))) ) {
                filterEnabled = false;
                this.SearchTextBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// The focus handlers clear the placeholder. e.Handled stays false so the event keeps
        /// going to other handlers.
        /// </summary>
        private void textFind_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            ClearSearchPlaceholder();
            e.Handled = false;
        }

        private void textFind_GotFocus(object sender, RoutedEventArgs e) {
            ClearSearchPlaceholder();
            e.Handled = false;
        }

        private void textFind_GotMouseCapture(object sender, MouseEventArgs e) {
            ClearSearchPlaceholder();
            e.Handled = false;
        }

        /// <summary>
        /// An empty box on losing focus gets the placeholder back, and filterEnabled is set to true
        /// to match.
        /// </summary>
        private void textFind_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            if ( this.SearchTextBox.Text.Equals(string.Empty) ) {
                filterEnabled = true;
                this.SearchTextBox.Text = localizer.LookupText(StringPool.ReadString(23231));
            }
        }

        #endregion

        /// <summary>
        /// Searching is just a refresh of the items view, which is expected to apply the current
        /// search text.
        /// </summary>
        private void RunSearch() {
            RefreshItemsView();
        }

        /// <summary>
        /// A running timer is not restarted. For example, several keystrokes in quick succession
        /// lead to a single search, one interval after the first keystroke.
        /// </summary>
        private void StartSearchTimer() {
            if ( this.searchTimer.IsEnabled == false ) {
                this.searchTimer.Start();
            }
        }

        #endregion

        #endregion

        #region other methods

        /// <summary>
        /// Creates a configured compare dialog for showing differing parameters.
        /// </summary>
        /// <returns>Configured compare dialog</returns>
        private CompareDialogWindow CreateCompareWindow() {
            // The third constructor argument is passed as an empty string; the other texts are
            // localized lookups.
            CompareDialogWindow compareError = new CompareDialogWindow(
                    localizer.LookupText(StringPool.ReadString(82766)),
                    localizer.LookupText(StringPool.ReadString(82823)),
                    String.Empty,
                    localizer.LookupText(StringPool.ReadString(82880)),
                    localizer.LookupText(StringPool.ReadString(82937)),
                    localizer.LookupText(StringPool.ReadString(7050)),
                    localizer.LookupText(StringPool.ReadString(6944)),
                    localizer.LookupText(StringPool.ReadString(6997)),
                    localizer.LookupText(StringPool.ReadString(82994)),
                    localizer.LookupText(StringPool.ReadString(5750)),
                    localizer.LookupText(StringPool.ReadString(14948))
                    );
            var mainWindow = Application.Current.MainWindow as MainWindow3;
            // The owner and icon come from the main window, so the dialog belongs to and looks
            // like the application window.
            compareError.Owner = mainWindow;
            compareError.Icon = mainWindow.Icon;
            return compareError;
        }

        /// <summary>
        /// The rows are copied into the dialog before ShowDialog, because that call blocks until
        /// the dialog closes. The nullable result is the dialog's outcome.
        /// </summary>
        private bool? ShowCompareDialog(List<CompareRow> compareRows) {
            CompareDialogWindow compareError = CreateCompareWindow();
            foreach (CompareRow row in compareRows) {
                compareError.CompareRowsData.Add(row);
            }

            return compareError.ShowDialog();
        }

        private void RefreshMainWindow2() {
            var mainWindow = Application.Current.MainWindow as MainWindow3;
            // The null-conditional call makes this a no-op when the main window is not a
            // MainWindow3.
            mainWindow?.ActivateDrive(this.drive);
        }

        /// <summary>
        /// Applies the drive's target info first, then updates and refreshes the drive info, so the
        /// rebuild sees the applied target. The CompareResult from ApplyTargetChange is returned to
        /// the caller.
        /// </summary>
        private CompareResult LoadDriveInfo() {
            this.drive.isDriveLoadingTargetOrDriveInfo = false;
            CompareResult predicate = this.ApplyTargetChange(this.drive.GetTargetInfo());
            DriveInfoBuilder.UpdateDriveInfo(this.drive);
            bool children = DriveInfoBuilder.RefreshDrive(this.drive, true);
            this.drive.isDriveLoadingTargetOrDriveInfo = false;
            return predicate;
        }

        #endregion
    }
}
