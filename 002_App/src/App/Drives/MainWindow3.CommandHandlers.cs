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
        /// Each RunStepNN executes a command and each CanRunStepNN decides whether it is enabled;
        /// steps 08, 13, 14, 15, 16 and 17 have no guard here.
        /// </summary>
        private void RunStep01(object obj)
        {
            ReloadDriveWindow2();
        }

        private bool CanRunStep01(object parameter)
        {
            return CanUseCommunication();
        }

        private void RunStep02(object obj)
        {
            ShowDriveSettings();
        }

        private bool CanRunStep02(object parameter)
        {
            return IsCommunicationEnabled();
        }

        private void RunStep03(object obj)
        {
            ApplyDriveSettings();
        }

        private bool CanRunStep03(object parameter)
        {
            return CanOpenDriveRemote();
        }

        private void RunStep04(object obj)
        {
            ShowDriveView();
        }

        private bool CanRunStep04(object parameter)
        {
            return ApplyDriveVisibility();
        }

        private void RunStep05(object obj)
        {
            ReloadDriveWindow();
        }

        private bool CanRunStep05(object parameter)
        {
            return IsDsdFileType();
        }

        private void RunStep06(object obj)
        {
            PerformStep06();
        }

        private bool CanRunStep06(object parameter)
        {
            return CanPerformStep06();
        }

        private void RunStep07(object obj)
        {
            NotifyDriveChanged();
        }

        private bool CanRunStep07(object parameter)
        {
            return IsDriveCommandAllowed();
        }

        private void RunStep08(object obj)
        {
            EnableDriveLoad();
        }

        private void RunStep09(object obj)
        {
            DisableDriveLoad();
        }

        private bool CanRunStep09(object parameter)
        {
            return IsNoDriveSelected();
        }

        private void RunStep10(object obj)
        {
            ShowDriveInfoDialog();
        }

        private bool CanRunStep10(object parameter)
        {
            return ContainsDriveType();
        }

        private void RunStep11(object obj)
        {
            OpenDriveProperties();
        }

        private bool CanRunStep11(object parameter)
        {
            return HasSelectedDrive();
        }

        private void RunStep12(object obj)
        {
            SaveDsdFile();
        }

        private bool CanRunStep12(object parameter)
        {
            return IsDriveWritable();
        }

        private void RunStep13(object obj)
        {
            OpenSavedDsdFile();
        }

        private void RunStep14(object obj)
        {
            PerformStep14();
        }

        private void RunStep15(object obj)
        {
            PerformStep15();
        }

        private void RunStep16(object obj)
        {
            ClearStatus();
        }

        private void RunStep17(object obj)
        {
            PerformStep17();
        }

        private void RunStep18(object obj)
        {
            PerformStep18();
        }

        private bool CanRunStep18(object parameter)
        {
            return HasPrintableViews();
        }

        private static GalbeVan.Item GetItem(ParameterCell cell)
        {
            return cell.Item;
        }

        private static bool IsMissing(LiveUserControlBase control)
        {
            return control == null;
        }

        private void ResetCursor()
        {
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Carries the settings and the owning window into a BackgroundWorker's DoWork, which runs
        /// off the UI thread.
        /// </summary>
        private sealed class UpdateCheckContext
        {
            public ToolUpdater.Settings settings;
            public MainWindow3 window;

            public void OnDoWork(object sender, DoWorkEventArgs e)
            {
                // Times only the server check; the dialog shown later is not included.
                System.Diagnostics.Stopwatch measurement = ElapsedTimer.Start();

                // The update URL is split on '/' into segments, so "host/path/file" becomes three
                // parts.
                UpdaterViewVM viewModel = new UpdaterViewVM(settings.URL.Split('/'), window.archiveSource, new UpdateDialogTexts(AppSettings.MessageCatalog));
                bool isItemFound = viewModel.CheckForUpdates();

                ElapsedTimer.Finish(measurement, "CheckForUpdates");

                // When no update is found nothing is shown and the workspace is left untouched.
                if (isItemFound)
                {
                    // The dialog has to be created on the UI thread, so it is queued to the
                    // window's dispatcher; the worker does not wait for it.
                    window.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        viewModel.ParentView = new UpdaterWindow(viewModel);
                        viewModel.ParentView.Owner = window;
                        viewModel.ParentView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        // The refresh check runs only after the modal dialog closes, so it sees
                        // any cache change made during the update.
                        viewModel.ParentView.ShowDialog();

                        if (VcxCache.RefreshRequired)
                        {
                            window.RefreshWorkspace();
                        }
                    }));
                }
            }
        }

        private enum CheckState
        {
            Idle = 0,
            Checking = 1,
            Completed = 2,
        }

        private enum UpdateStep
        {
            Start = 0,
            Download = 1,
            Install = 2,
            Finish = 3,
        }

        private delegate void ItemCallback(LiveUserControlBase lucb);

        private enum DisplayMode
        {
            Default = 0,
            Compact = 1,
            Expanded = 2,
        }
    }
}
