/*
 * Reconciles the target information a drive reports with the one stored in its communication
 * settings. When the model type or the comparable version entries differ, it shows a comparison
 * dialog and, if the user confirms, tells the application's main window to reprocess and
 * reconnect. It also shows a modal summary of per-row failure results, checks the list's selection
 * and grid columns, and loads the toolbar icons from the application directory. Every step that
 * touches the UI first calls Dispatcher.CheckAccess: it runs directly on the UI thread and is
 * marshalled through Invoke or BeginInvoke otherwise, so these methods can be called from worker
 * threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.IO;
using RendaNia;
using RendaNia.UIComponents;
using GalbeVan.DriveProperties;
using GalbeVan;

namespace App.Drives
{
    public partial class MainWindow4 : LiveUserControlBase, IStreamHolder
    {
        #region Methods
        /// <summary>
        /// Applies the target information reported by the drive and compares it with the current one.
        /// </summary>
        private CompareResult ApplyTargetChange(TargetInfo newTarget)
        {
            // The stored target is captured before any assignment, so every later comparison is
            // against the previous value. CurrentTarget is replaced only in the
            // connection-state-zero branch and in the final fall-through; the model-type and
            // version-mismatch branches return without storing the new target.
            var currentTarget = drive.CommunicationSettings.CurrentTarget;

            // When ConnectionState is zero, the new target is accepted without any comparison. The
            // window is refreshed only if the model type matches a value read from ConstantPool.
            if (drive.CommunicationSettings.ConnectionState == 0)
            {
                drive.CommunicationSettings.CurrentTarget = newTarget;
                
                if (newTarget.DriveModelType == ConstantPool.ReadInt32(28679))
                {
                    // Invoke is synchronous, so the refresh has finished before the result is
                    // returned on either thread.
                    if (Dispatcher.CheckAccess()) 
                        RefreshMainWindow2();
                    else
                        Dispatcher.Invoke((DispatcherPriority)ConstantPool.ReadInt32(28683), (Action)(RefreshMainWindow2));

                    return (CompareResult)ConstantPool.ReadInt32(28687);
                }
                
                return (CompareResult)ConstantPool.ReadInt32(28691);
            }

            // A reported model type of zero returns early, and the stored target stays unchanged.
            if (newTarget.DriveModelType == 0)
                return (CompareResult)ConstantPool.ReadInt32(28695);

            if (currentTarget.DriveModelType != newTarget.DriveModelType)
            {
                // Both names default to the same localized text, so a null DriveType on either
                // side shows that text instead of an empty cell.
                string newTypeName = localizer.LookupText(StringPool.ReadString(70869));
                string oldTypeName = newTypeName;

                if (newTarget.DriveType != null)
                    newTypeName = newTarget.DriveType;

                if (currentTarget.DriveType != null)
                    oldTypeName = currentTarget.DriveType;

                // CheckDriveReady runs synchronously here, so it completes before the comparison
                // dialog opens.
                if (Dispatcher.CheckAccess())
                    CheckDriveReady();
                else
                    Dispatcher.Invoke((DispatcherPriority)ConstantPool.ReadInt32(28699), (Action)(CheckDriveReady));

                // The model-type comparison produces exactly one row: a localized label, then the
                // old name, then the new name.
                var typeRows = new List<CompareRow>();
                typeRows.Add(new CompareRow(localizer.LookupText(StringPool.ReadString(2567)), oldTypeName, newTypeName));

                bool? typeResult = null;

                if (Dispatcher.CheckAccess())
                    typeResult = ShowCompareDialog(typeRows);
                else
                    typeResult = (bool?)Dispatcher.Invoke((DispatcherPriority)ConstantPool.ReadInt32(28703), (Func<List<CompareRow>, bool?>)ShowCompareDialog, typeRows);

                // Only an explicit true from the dialog triggers the main-window notification and
                // reconnect. False or null skips them, and the same result value is returned
                // either way.
                if (typeResult.HasValue)
                {
                    if (typeResult.Value)
                    {
                        if (Dispatcher.CheckAccess())
                        {
                            NotifyMainWindowChanged();
                            RefreshMainWindow();
                        }
                        else
                        {
                            // Off the UI thread, both calls are queued with BeginInvoke rather
                            // than run synchronously, so the method can return before they
                            // execute.
                            Dispatcher.BeginInvoke((DispatcherPriority)ConstantPool.ReadInt32(28707), (Action)(NotifyMainWindowChanged));
                            Dispatcher.BeginInvoke((DispatcherPriority)ConstantPool.ReadInt32(28711), (Action)(RefreshMainWindow));
                        }
                    }
                }

                return (CompareResult)ConstantPool.ReadInt32(28715);
            }

            // Versions are compared only when both targets carry VersionInfos. If either side is
            // null, the method falls through and accepts the new target.
            if (currentTarget.VersionInfos != null)
            {
                if (newTarget.VersionInfos != null)
                {
                    if (!currentTarget.VersionInfos.IsEqualTo(newTarget.VersionInfos))
                    {
                        var versionRows = new List<CompareRow>();

                        // The first loop covers keys of the current target. A key present on both
                        // sides adds a row when its entries differ under != and the current entry
                        // is Comparable. A key missing from the new target adds a row whose new
                        // side is a localized placeholder. For example, with key A on both sides,
                        // B only in the current target and C only in the new one, the rows are A
                        // (if different), B with the placeholder on the new side, and C, added by
                        // the second loop, with the placeholder on the old side.
                        foreach (var key in currentTarget.VersionInfos.Entries.Keys)
                        {
                            if (newTarget.VersionInfos.Entries.ContainsKey(key))
                            {
                                if (currentTarget.VersionInfos.Entries[key] != newTarget.VersionInfos.Entries[key])
                                    if (currentTarget.VersionInfos.Entries[key].Comparable)
                                        versionRows.Add(new CompareRow(AppSettings.MessageCatalog.LookupText(currentTarget.VersionInfos.Entries[key].LanguageID), currentTarget.VersionInfos.Entries[key].Value, newTarget.VersionInfos.Entries[key].Value));
                            }
                            else if (currentTarget.VersionInfos.Entries[key].Comparable)
                                versionRows.Add(new CompareRow(AppSettings.MessageCatalog.LookupText(currentTarget.VersionInfos.Entries[key].LanguageID), currentTarget.VersionInfos.Entries[key].Value, AppSettings.MessageCatalog.LookupText(StringPool.ReadString(43967))));
                        }

                        // The second loop adds keys that exist only in the new target, gated on
                        // the new entry's Comparable flag, with the placeholder on the old side.
                        foreach (var newKey in newTarget.VersionInfos.Entries.Keys)
                        {
                            if (!currentTarget.VersionInfos.Entries.ContainsKey(newKey))
                                if (newTarget.VersionInfos.Entries[newKey].Comparable)
                                    versionRows.Add(new CompareRow(AppSettings.MessageCatalog.LookupText(newTarget.VersionInfos.Entries[newKey].LanguageID), AppSettings.MessageCatalog.LookupText(StringPool.ReadString(43967)), newTarget.VersionInfos.Entries[newKey].Value));
                        }

                        // Unlike the model-type branch, this call is queued with BeginInvoke when
                        // off the UI thread. The dialog is shown even if no row passed the
                        // Comparable checks.
                        if (Dispatcher.CheckAccess())
                            CheckDriveReady();
                        else
                            Dispatcher.BeginInvoke((DispatcherPriority)ConstantPool.ReadInt32(28719), (Action)(CheckDriveReady));

                        bool? versionResult = null;

                        if (Dispatcher.CheckAccess())
                            versionResult = ShowCompareDialog(versionRows);
                        else
                            versionResult = (bool?)Dispatcher.Invoke((DispatcherPriority)ConstantPool.ReadInt32(28723), (Func<List<CompareRow>, bool?>)ShowCompareDialog, versionRows);

                        // The handling matches the model-type branch: only a confirmed dialog
                        // notifies the main window, and the returned value does not depend on the
                        // user's choice.
                        if (versionResult.HasValue)
                        {
                            if (versionResult.Value)
                            {
                                if (Dispatcher.CheckAccess())
                                {
                                    NotifyMainWindowChanged();
                                    RefreshMainWindow();
                                }
                                else
                                {
                                    Dispatcher.BeginInvoke((DispatcherPriority)ConstantPool.ReadInt32(28727), (Action)(NotifyMainWindowChanged));
                                    Dispatcher.BeginInvoke((DispatcherPriority)ConstantPool.ReadInt32(28731), (Action)(RefreshMainWindow));
                                }
                            }
                        }

                        return (CompareResult)ConstantPool.ReadInt32(28735);
                    }
                }
            }

            // Reached when the model type is unchanged and the versions are equal or absent on a
            // side; the new target silently replaces the stored one.
            drive.CommunicationSettings.CurrentTarget = newTarget;

            return (CompareResult)ConstantPool.ReadInt32(28739);
        }

        private void NotifyMainWindowChanged()
        {
            // Does nothing unless the application's main window is a MainWindow3.
            var mainWindow = Application.Current.MainWindow as MainWindow3;
            if (mainWindow != null)
                mainWindow.ProcessSelectedDrive();
        }

        private void RefreshMainWindow()
        {
            // Like NotifyMainWindowChanged, this is a no-op when the main window is not a
            // MainWindow3.
            var mainWindow = Application.Current.MainWindow as MainWindow3;
            if (mainWindow != null)
                mainWindow.ReconnectOfflineDrives();
        }

        /// <summary>
        /// Checks whether any item of the list is selected.
        /// </summary>
        /// <returns>True if an item is selected, otherwise false.</returns>
        private bool HasSelectedItems()
        {
            // A null collection, an empty one, or one holding only null entries all yield false.
            if (SelectedListViewItems != null)
                return SelectedListViewItems.Any(item => item != null);

            return false;
        }

        /// <summary>
        /// Method to set up the Faults Dialog
        /// </summary>
        /// <param name="failureRows">List of FailureRow</param>
        private void ShowFailureReport(List<FailureRow> failureRows)
        {
            // Any exception raised while building or showing the dialog is discarded, so callers
            // never see a failure from the report itself.
            try
            {
                // Null or empty input shows nothing.
                if (failureRows == null) return;
                if (failureRows.Count == 0) return;

                if (Dispatcher.CheckAccess())
                {
                    ShowFailureDialog(failureRows);
                }
                else
                {
                    // The dialog's result is ignored, but Invoke still blocks until the user
                    // closes it.
                    Dispatcher.Invoke((DispatcherPriority)ConstantPool.ReadInt32(28747), (Func<List<FailureRow>, bool?>)ShowFailureDialog, failureRows);
                }
            }
            catch (Exception) { }
        }

        private FailureDialog CreateReportWindow(string message)
        {
            // The title is a localized template with a placeholder token replaced by the drive
            // name, followed by a separator string and a second localized text. The four remaining
            // arguments are further localized texts passed after the message.
            var reportWindow = new FailureDialog(localizer.LookupText(StringPool.ReadString(83051)).Replace(StringPool.ReadString(37077), drive.DriveName) + StringPool.ReadString(2270) + localizer.LookupText(StringPool.ReadString(5660)), message, localizer.LookupText(StringPool.ReadString(2767)), localizer.LookupText(StringPool.ReadString(5713)), localizer.LookupText(StringPool.ReadString(2883)), localizer.LookupText(StringPool.ReadString(5750)));

            var mainWindow = Application.Current.MainWindow as MainWindow3;
            // Setting Owner keeps the dialog above the main window and lets it share that window's
            // icon.
            reportWindow.Owner = mainWindow;
            reportWindow.Icon = mainWindow.Icon;
            return reportWindow;
        }

        private int CountFailures(List<FailureRow> failureRows)
        {
            // The counter starts from a ConstantPool value and adds a ConstantPool increment for
            // each row whose Failed flag is set.
            int failedCount = ConstantPool.ReadInt32(28751);

            foreach (var row in failureRows)
            {
                if (row.Failed)
                {
                    failedCount += ConstantPool.ReadInt32(28755);
                }
            }

            return failedCount;
        }

        private bool? ShowFailureDialog(List<FailureRow> failureRows)
        {
            int failedCount = CountFailures(failureRows);
            // Succeeded rows are derived as the total row count minus the failed count, not
            // counted directly.
            int succeededCount = failureRows.Count - failedCount;
            var message = new StringBuilder();

            // Each summary line is appended only when its count exceeds a threshold read from
            // ConstantPool. The same placeholder token is replaced by the count in both lines, and
            // the failure line also receives the drive name.
            if (succeededCount > ConstantPool.ReadInt32(28759))
            {
                message.AppendLine(localizer.LookupText(StringPool.ReadString(83108)).Replace(StringPool.ReadString(83165), succeededCount.ToString()));
            }
            if (failedCount > ConstantPool.ReadInt32(28763))
            {
                message.AppendLine(localizer.LookupText(StringPool.ReadString(83182)).Replace(StringPool.ReadString(83165), failedCount.ToString()).Replace(StringPool.ReadString(37077), drive.DriveName));
            }

            var reportWindow = CreateReportWindow(message.ToString());

            // The rows are copied into the dialog's collection before ShowDialog, because
            // ShowDialog blocks until the user closes the window.
            foreach (var row in failureRows)
            {
                reportWindow.FailureRowsData.Add(row);
            }

            return reportWindow.ShowDialog();
        }

        /// <summary>
        /// Checks if a given column is present in the list.
        /// </summary>
        private bool ColumnExists(AutoResizeColumn searchedColumn)
        {
            try
            {
                // The cast assumes the list view is a GridView. A different view, or any other
                // error, surfaces as the exception below.
                foreach (AutoResizeColumn column in ((GridView)ItemList.View).Columns)
                {
                    if (column.Equals(searchedColumn))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                // Only the original message text is carried into the new exception, prefixed with
                // a pooled string; the original exception is not attached as the inner exception.
                throw new Exception(StringPool.ReadString(23268) + ex.Message);
            }
        }

        private void SetButtonIcon(System.Windows.Controls.Primitives.ButtonBase button, string iconPath)
        {
            // When the loader returns null, the button keeps its existing content and no error is
            // raised.
            var icon = ImageLoader.LoadImage(iconPath);
            if (icon != null)
            {
                // The image gets a shared style looked up by key in the application resources
                // before it becomes the button content.
                icon.Style = (Style)Application.Current.Resources[StringPool.ReadString(2936)];
                button.Content = icon;
            }
        }

        /// <summary>
        /// Assigns the icons of the action buttons and the preview image.
        /// </summary>
        private void LoadIcons()
        {
            try
            {
                // Paths are resolved against the application base directory, so the icons are
                // found regardless of the current working directory.
                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

                SetButtonIcon(ActionButton10, Path.Combine(baseDirectory, StringPool.ReadString(2967)));
                SetButtonIcon(ParametersButton, Path.Combine(baseDirectory, StringPool.ReadString(55730)));
                SetButtonIcon(ToolBarButton2, Path.Combine(baseDirectory, StringPool.ReadString(75497)));
                SetButtonIcon(ActionButton5, Path.Combine(baseDirectory, StringPool.ReadString(34427)));
                SetButtonIcon(ActionButton6, Path.Combine(baseDirectory, StringPool.ReadString(3339)));
                SetButtonIcon(ShowParametersToggle, Path.Combine(baseDirectory, StringPool.ReadString(83239)));
                SetButtonIcon(ShowValuesToggle, Path.Combine(baseDirectory, StringPool.ReadString(83284)));
                SetButtonIcon(FilterToggle, Path.Combine(baseDirectory, StringPool.ReadString(75575)));
                SetButtonIcon(GroupToggle, Path.Combine(baseDirectory, StringPool.ReadString(83329)));
                SetButtonIcon(SortToggle, Path.Combine(baseDirectory, StringPool.ReadString(75540)));
                SetButtonIcon(ExpandToggle, Path.Combine(baseDirectory, StringPool.ReadString(83386)));
                SetButtonIcon(CollapseToggle, Path.Combine(baseDirectory, StringPool.ReadString(67916)));
                SetButtonIcon(ActionButton1, Path.Combine(baseDirectory, StringPool.ReadString(3388)));
                SetButtonIcon(ActionButton2, Path.Combine(baseDirectory, StringPool.ReadString(3463)));
                SetButtonIcon(ActionButton3, Path.Combine(baseDirectory, StringPool.ReadString(3516)));
                SetButtonIcon(ActionButton8, Path.Combine(baseDirectory, StringPool.ReadString(34830)));
                SetButtonIcon(ActionButton7, Path.Combine(baseDirectory, StringPool.ReadString(3016)));
                SetButtonIcon(ActionButton9, Path.Combine(baseDirectory, StringPool.ReadString(3047)));
                SetButtonIcon(ActionButton11, Path.Combine(baseDirectory, StringPool.ReadString(3084)));
                SetButtonIcon(ActionButton4, Path.Combine(baseDirectory, StringPool.ReadString(83439)));
                // The preview image is loaded as an image source directly, without the shared
                // button style.
                PreviewImage.Source = ImageLoader.LoadImageSource(Path.Combine(baseDirectory, StringPool.ReadString(23571)));
            }
            catch (Exception ex)
            {
                // A failure in any single icon aborts the remaining assignments and is rethrown
                // with a pooled prefix plus the original message.
                throw new Exception(StringPool.ReadString(3596) + ex.Message);
            }
        }
        #endregion
    }
}
