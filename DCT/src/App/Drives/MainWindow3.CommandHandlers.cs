/*
 * Routes the window's commands to its drive, file and step helpers: each handler here forwards to
 * exactly one helper and each predicate returns exactly one check, so what a command does and when
 * it is enabled are decided in those helpers. UpdateCheckContext carries settings and the owning
 * window into an update check whose signature fits a BackgroundWorker DoWork handler; it runs the
 * check on whatever thread calls it and hands any dialog back to the window's dispatcher. The file
 * also declares private enums, the ItemCallback delegate and small static helpers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.ServiceModel;
using DCT.Updater;
using System.ComponentModel;

namespace App.Drives
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow3 : Window, IDriveHost, IDriveStateListener, IDriveCommandTarget
    {
        /// <summary>
        /// Each XxxMethod executes the XxxCommand it is named after and each CanXxx decides whether
        /// it is enabled; DriveNewDrive, ToolsLaunchLoadingTool, HelpAbout, HelpCheckForUpdates,
        /// ReloadBrand and OpenBrand have no guard here.
        /// </summary>
        private void ViewMonitoringMethod(object obj)
        {
            ReloadDriveWindow2();
        }

        private bool CanViewMonitoring(object parameter)
        {
            return CanUseCommunication();
        }

        private void ViewFaultDiagnosticsMethod(object obj)
        {
            ShowDriveSettings();
        }

        private bool CanViewFaultDiagnostics(object parameter)
        {
            return IsCommunicationEnabled();
        }

        private void ViewDataloggerMethod(object obj)
        {
            ApplyDriveSettings();
        }

        private bool CanViewDatalogger(object parameter)
        {
            return CanOpenDriveRemote();
        }

        private void ViewDriveCustomizerMethod(object obj)
        {
            ShowDriveView();
        }

        private bool CanViewDriveCustomizer(object parameter)
        {
            return ApplyDriveVisibility();
        }

        private void ViewUserSetMethod(object obj)
        {
            ReloadDriveWindow();
        }

        private bool CanViewUserSet(object parameter)
        {
            return IsDsdFileType();
        }

        private void ViewCompareMethod(object obj)
        {
            PerformStep06();
        }

        private bool CanViewCompare(object parameter)
        {
            return CanPerformStep06();
        }

        private void ViewOperatingToolbarMethod(object obj)
        {
            NotifyDriveChanged();
        }

        private bool CanViewOperatingToolbar(object parameter)
        {
            return IsDriveCommandAllowed();
        }

        private void DriveNewDriveMethod(object obj)
        {
            EnableDriveLoad();
        }

        private void DriveSettingsMethod(object obj)
        {
            DisableDriveLoad();
        }

        private bool CanDriveSettings(object parameter)
        {
            return IsNoDriveSelected();
        }

        private void DriveDiagnosticsMethod(object obj)
        {
            ShowDriveInfoDialog();
        }

        private bool CanDriveDiagnostics(object parameter)
        {
            return ContainsDriveType();
        }

        private void DriveInformationMethod(object obj)
        {
            OpenDriveProperties();
        }

        private bool CanDriveInformation(object parameter)
        {
            return HasSelectedDrive();
        }

        private void DriveServiceInfoMethod(object obj)
        {
            SaveDsdFile();
        }

        private bool CanDriveServiceInfo(object parameter)
        {
            return IsDriveWritable();
        }

        private void ToolsLaunchLoadingToolMethod(object obj)
        {
            OpenSavedDsdFile();
        }

        private void HelpAboutMethod(object obj)
        {
            PerformStep14();
        }

        private void HelpCheckForUpdatesMethod(object obj)
        {
            PerformStep15();
        }

        private void ReloadBrandMethod(object obj)
        {
            ClearStatus();
        }

        private void OpenBrandMethod(object obj)
        {
            PerformStep17();
        }

        private void PrintAllMethod(object obj)
        {
            PerformStep18();
        }

        private bool CanPrintAll(object parameter)
        {
            return HasPrintableViews();
        }

        /// <summary>
        /// Returns the cell's Item directly; a null cell throws NullReferenceException rather than
        /// returning null.
        /// </summary>
        private static GalbeVan.Item GetItem(ParameterCell cell)
        {
            return cell.Item;
        }

        /// <summary>
        /// True only for a null reference; any existing control counts as present whatever its
        /// state.
        /// </summary>
        private static bool IsMissing(LiveUserControlBase control)
        {
            return control == null;
        }

        private void ResetCursor()
        {
            // Puts the window's cursor back to the standard arrow.
            this.Cursor = Cursors.Arrow;
        }

        private sealed class UpdateCheckContext
        {
            /// <summary>
            /// Both fields must be assigned before OnDoWork runs: settings supplies the update URL,
            /// window supplies archiveSource, the dispatcher and the dialog owner.
            /// </summary>
            public ToolUpdater.Settings settings;
            public MainWindow3 window;

            public void OnDoWork(object sender, DoWorkEventArgs e)
            {
                // Times only the check itself; the result is logged under the name CheckForUpdates
                // before any dialog is shown.
                System.Diagnostics.Stopwatch measurement = ElapsedTimer.Start();

                UpdaterViewVM viewModel = new UpdaterViewVM(settings.URL.Split('/'), window.archiveSource, new UpdateDialogTexts(AppSettings.MessageCatalog));
                bool isItemFound = viewModel.CheckForUpdates();

                ElapsedTimer.Finish(measurement, "CheckForUpdates");

                // When no update is found the method ends with no UI work and nothing is queued.
                if (isItemFound)
                {
                    // The dialog is created on the window's thread via BeginInvoke, which queues
                    // the work and returns without waiting, so OnDoWork finishes before the dialog
                    // opens.
                    window.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        viewModel.ParentView = new UpdaterWindow(viewModel);
                        viewModel.ParentView.Owner = window;
                        viewModel.ParentView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        // ShowDialog blocks until the updater window closes, so the refresh check
                        // below sees any state changed by the update.
                        viewModel.ParentView.ShowDialog();

                        if (VcxCache.RefreshRequired)
                        {
                            // The workspace is refreshed only when VcxCache reports a refresh is
                            // required after the dialog.
                            window.RefreshWorkspace();
                        }
                    }));
                }
            }
        }

        private enum CheckState
        {
            /// <summary>
            /// Explicit values starting at 0 make Idle the default value of an unassigned
            /// CheckState.
            /// </summary>
            Idle = 0,
            Checking = 1,
            Completed = 2,
        }

        private enum UpdateStep
        {
            /// <summary>
            /// Values 0 to 3 follow the listed order from Start to Finish.
            /// </summary>
            Start = 0,
            Download = 1,
            Install = 2,
            Finish = 3,
        }

        private delegate void ItemCallback(LiveUserControlBase lucb);

        private enum DisplayMode
        {
            /// <summary>
            /// Default is 0, so an unassigned DisplayMode reads as Default.
            /// </summary>
            Default = 0,
            Compact = 1,
            Expanded = 2,
        }
    }
}
