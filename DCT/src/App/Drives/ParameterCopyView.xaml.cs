/*
 * A WPF control that shows a drive's parameter set in a three-column list and moves that set
 * between the drive, the clipboard and other drives' views. A background thread reads
 * `workerState`, which the UI thread also writes. `UploadAll` sets it to Dispatching; the thread
 * then reads the set from the drive and hands the result back through the Dispatcher to the
 * `MCAParameterSet` setter, which rebuilds `Parameters`. `SetParameterSet` assigns a set directly
 * and sets Done, so the thread runs one scope check and returns to Polling. Toolbar commands are
 * created lazily, and their can-execute checks depend on the drive's online state and version
 * info.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GalbeVan;

namespace App.Drives
{
    public partial class ParameterCopyView : LiveUserControlBase
    {
        /// <summary>
        /// Backing fields for the command properties below, each created on its first get and
        /// reused after that.
        /// </summary>
        ICommand _uploadAllCommand;
        ICommand _goOnlineCommand;
        ICommand _goOfflineCommand;
        ICommand _copyToDriveCommand;

        /// <summary>
        /// Non-null only while `RequestOnlineSwitch` is showing its confirm dialog, so a second
        /// call during that time returns at once.
        /// </summary>
        private ConfirmDialog _onlineSwitchDialog = null;

        /// <summary>
        /// Backing field of `MCAParameterSet`, holding whatever the setter stored. `CanCopyToDrive`
        /// enables copying only when it is non-null.
        /// </summary>
        private ParameterPayload set = null;

        /// <summary>
        /// Started at the end of the constructor and looping with no exit condition. `IsBackground`
        /// lets the process end while this thread is still running.
        /// </summary>
        private System.Threading.Thread _mcaparameterWorker;

        /// <summary>
        /// Written by the UI thread (`UploadAll`, `SetParameterSet`) and read and reset by the
        /// worker thread. It starts as Polling because that is the enum's first member, value 0.
        /// </summary>
        private WorkerState workerState;

        /// <summary>
        /// Item source of `ParameterList`, cleared and refilled by the `MCAParameterSet` setter.
        /// </summary>
        public ObservableCollection<ParameterDataWrapper> Parameters = new ObservableCollection<ParameterDataWrapper>();

        public ParameterCopyView(Drive drive)
            : base(drive)
        {
            // Set before `InitializeComponent` so the XAML bindings to the command properties
            // resolve against this instance.
            DataContext = this;
            InitializeComponent();

            KeyDown += ParameterCopyView_KeyDown;

            CreateParametersGrid();
            InitializeWhatsThis();
            CreateToolbarButtons();

            // For FTD drives the online-state prompt runs while the view is being constructed.
            if (this.drive.DriveProperties.Type == DriveType.FTD)
            {
                ChangeOnlineState();
            }
            _mcaparameterWorker = new System.Threading.Thread(() =>
            {
                while (true)
                {
                    // Only Done falls through to the scope check after the switch. Polling and
                    // Dispatching `continue` the loop, and so does any other value through the
                    // default case.
                    switch (workerState)
                    {
                        case WorkerState.Polling:
                            // While online, an address with no `VersionInfos` is replaced by the
                            // drive's current channel, so the version details get filled in.
                            if (this.drive.IsOnline)
                            {
                                if (this.drive.CommunicationSettings.ActualAddress.VersionInfos == null)
                                {
                                    this.drive.CommunicationSettings.ActualAddress = this.drive.GetCurrentCommunictionChannel();
                                }
                            }

                            // Sleeps for 500 ms and then clears the progress message. A state
                            // change made by `UploadAll` is therefore picked up after at most
                            // about half a second.
                            System.Threading.Thread.Sleep(500);
                            this.drive.UpdateProgressMessage(Drive.DriveCommand.ParameterCopy, null, false);
                            continue;
                        case WorkerState.Dispatching:
                            this.drive.UpdateProgressMessage(Drive.DriveCommand.ParameterCopy, AppSettings.MessageCatalog.Translate(StringPool.GetResourceString(76052)), true);
                            // Runs on this worker thread. The result reaches the UI through the
                            // Dispatcher, and the state then goes back to Polling.
                            ReadParameterSet();
                            workerState = WorkerState.Polling;
                            continue;
                        case WorkerState.Done:
                            break;
                        default:
                            continue;
                    }

                    this.drive.UpdateProgressMessage(Drive.DriveCommand.ParameterCopy, AppSettings.MessageCatalog.Translate(StringPool.GetResourceString(76109)), true);

                    try
                    {
                        // Checks the set that `SetParameterSet` stored. A failed check is thrown
                        // as an `IOException` and caught just below, so it ends up as a logged
                        // error naming this drive rather than escaping the thread.
                        if (!this.drive.DriveCommunication.IsCmdExistsInScope(MCAParameterSet))
                        {
                            throw new System.IO.IOException(StringPool.GetResourceString(76166));
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ReportError(new LogEntry(string.Concat(TextHelper.PrefixText(StringPool.GetResourceString(76227)).Replace(StringPool.GetResourceString(37077), this.drive.DriveName), TextHelper.FormatMessage(ex.Message)), this.drive.DriveName, LogSeverity.Error));
                    }
                    // Returning to Polling makes the check above run once for each
                    // `SetParameterSet` call.
                    workerState = WorkerState.Polling;
                }
            }
            );
            _mcaparameterWorker.IsBackground = true;
            _mcaparameterWorker.Start();
        }

        public ICommand UploadAllCommand
        {
            get
            {
                // Creates the command once. WPF calls `CanUploadAll` whenever it re-queries
                // whether the command can execute.
                this._uploadAllCommand = this._uploadAllCommand ?? new RelayCommand(param => UploadAll(), param => CanUploadAll());
                return this._uploadAllCommand;
            }
        }

        public ICommand GoOnlineCommand
        {
            get { return this._goOnlineCommand = this._goOnlineCommand ?? new RelayCommand(param => GoOnline(), param => CanGoOnline()); }
        }

        public ICommand GoOfflineCommand
        {
            get
            {
                return this._goOfflineCommand = this._goOfflineCommand ?? new RelayCommand(param => GoOffline(), param => CanGoOffline());
            }
        }

        public ICommand CopyToDriveCommand
        {
            get
            {
                return this._copyToDriveCommand = this._copyToDriveCommand ?? new RelayCommand(param => CopyToDrive(), param => CanCopyToDrive());
            }
        }

        private ParameterPayload MCAParameterSet
        {
            get { return set; }
            // Stores `value.Copy` rather than `value`. A null value clears `set` but leaves the
            // existing rows in `Parameters`. The change notification is raised in both cases.
            set
            {
                if (value != null)
                {
                    set = value.Copy;
                }
                else
                {
                    set = null;
                }
                if (set != null)
                {
                    // The list is rebuilt from scratch, one wrapper per item, in the order
                    // `GetParameters` returns them.
                    Parameters.Clear();
                    foreach (ParameterItem parameterData in set.GetParameters())
                    {
                        Parameters.Add(new ParameterDataWrapper(parameterData, drive));
                    }

                    // When the current address has version info, its device, firmware, app and
                    // controller fields are overwritten from the payload's `DeviceInfo`.
                    if (drive.CommunicationSettings.ActualAddress != null)
                    {
                        if (drive.CommunicationSettings.ActualAddress.MCAVersionInfos != null)
                        {
                            drive.CommunicationSettings.ActualAddress.MCAVersionInfos.DeviceID = set.DeviceInfo.SystemID.ToString();
                            drive.CommunicationSettings.ActualAddress.MCAVersionInfos.FirmwareVersion = set.DeviceInfo.SystemVersion.ToString();
                            drive.CommunicationSettings.ActualAddress.MCAVersionInfos.AppID = set.DeviceInfo.AppID.ToString();
                            drive.CommunicationSettings.ActualAddress.MCAVersionInfos.AppVersion = set.DeviceInfo.AppVersion.ToString();
                            drive.CommunicationSettings.ActualAddress.MCAVersionInfos.ControllerType = set.DeviceInfo.ControlType.ToString();
                        }
                    }
                }
                RaisePropertyChangedFor(() => Parameters);
            }
        }

        private void ParameterCopyView_KeyDown(object sender, KeyEventArgs e)
        {
            // Matches only when Control is the sole modifier, so Ctrl+Shift+C is not handled here.
            if (e.Key == Key.C)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    string toCopy = string.Empty;
                    // The first line is the three translated column headers joined by the
                    // separator string. Each selected row then adds a line with ID, value and type
                    // in the same order.
                    toCopy = toCopy
                        + AppSettings.MessageCatalog.Translate(StringPool.GetResourceString(19229)) + StringPool.GetResourceString(75419)
                        + AppSettings.MessageCatalog.Translate(StringPool.GetResourceString(18944)) + StringPool.GetResourceString(75419)
                        + AppSettings.MessageCatalog.Translate(StringPool.GetResourceString(44137)) + Environment.NewLine;
                    // Rows follow the `SelectedItems` order. With nothing selected, only the
                    // header line is copied.
                    foreach (ParameterDataWrapper dataWrapper in ParameterList.SelectedItems)
                    {
                        toCopy += dataWrapper.ValueID + StringPool.GetResourceString(75419) + dataWrapper.IEC_ValueString + StringPool.GetResourceString(75419) + dataWrapper.IEC_TypeString + Environment.NewLine;
                    }
                    Clipboard.SetText(toCopy);
                    // Marking the event handled stops further processing of this Ctrl+C.
                    e.Handled = true;
                }
            }
        }

        private void CreateParametersGrid()
        {
            CreateColumns(ParameterList);
            ParameterList.ItemsSource = Parameters;
        }

        private void CreateColumns(ListView listView)
        {
            GridView gridView = (GridView)listView.View;
            // Clearing first keeps repeated calls from adding duplicate columns. Each column takes
            // its width from `ConstantPool` and its binding path from a resource string.
            lock (gridView)
            {
                gridView.Columns.Clear();

                AutoResizeColumn column = new AutoResizeColumn();
                column.Name = StringPool.GetResourceString(2762);
                column.Header = AppSettings.MessageCatalog.Translate(StringPool.GetResourceString(19229));
                column.Width = ConstantPool.ReadDouble(23627);
                column.DisplayMemberBinding = new Binding(StringPool.GetResourceString(75422));
                gridView.Columns.Add(column);

                column = new AutoResizeColumn();
                column.Name = StringPool.GetResourceString(2418);
                column.Header = AppSettings.MessageCatalog.Translate(StringPool.GetResourceString(18944));
                column.Width = ConstantPool.ReadDouble(23635);
                column.DisplayMemberBinding = new Binding(StringPool.GetResourceString(75437));
                gridView.Columns.Add(column);

                column = new AutoResizeColumn();
                column.Name = StringPool.GetResourceString(2558);
                column.Header = AppSettings.MessageCatalog.Translate(StringPool.GetResourceString(44137));
                column.Width = ConstantPool.ReadDouble(23643);
                column.DisplayMemberBinding = new Binding(StringPool.GetResourceString(75468));
                gridView.Columns.Add(column);
            }
        }

        private void CreateToolbarButtons()
        {
            try
            {
                // Image files are resolved against the application base directory, not the working
                // directory.
                string programPath = AppDomain.CurrentDomain.BaseDirectory;

                SetImageToButton(RefreshButton, System.IO.Path.Combine(programPath, StringPool.GetResourceString(2967)));
                SetImageToButton(GoOnlineButton, System.IO.Path.Combine(programPath, StringPool.GetResourceString(55730)));
                SetImageToButton(GoOfflineButton, System.IO.Path.Combine(programPath, StringPool.GetResourceString(75497)));
                SetImageToButton(UploadAllButton, System.IO.Path.Combine(programPath, StringPool.GetResourceString(3339)));
                SetImageToButton(SelectToggle, System.IO.Path.Combine(programPath, StringPool.GetResourceString(75540)));
                SetImageToButton(CopyToDriveButton, System.IO.Path.Combine(programPath, StringPool.GetResourceString(75575)));
                SetImageToButton(SettingsButton, System.IO.Path.Combine(programPath, StringPool.GetResourceString(3047)));
                SetImageToButton(CloseButton, System.IO.Path.Combine(programPath, StringPool.GetResourceString(3084)));
            }
            catch (Exception ex)
            {
                // Any load failure is rethrown as a plain `Exception` carrying only the prefix and
                // the original message.
                throw new Exception(StringPool.GetResourceString(3596) + ex.Message);
            }
        }

        private void SetImageToButton(System.Windows.Controls.Primitives.ButtonBase aButton, string aPath)
        {
            var aImage = ImageLoader.LoadFromFile(aPath);
            // When the loader returns null, the button keeps its XAML content. Otherwise the image
            // gets the shared `ButtonImage` style and replaces that content.
            if (aImage != null)
            {
                aImage.Style = (System.Windows.Style)System.Windows.Application.Current.Resources["ButtonImage"];
                aButton.Content = aImage;
            }
        }

        private void InitializeWhatsThis()
        {
            try
            {
                // If the main window is not a `MainWindow3`, this is null, and the next
                // `FindResource` call throws into the catch below.
                MainWindow3 mainWindow = System.Windows.Application.Current.MainWindow as MainWindow3;
                System.Windows.Data.Binding binding = null;
                // Each button gets its own Binding. All of them share the same XML data provider,
                // with a different XPath for each tooltip.
                binding = new System.Windows.Data.Binding();
                binding.Source = (System.Windows.Data.XmlDataProvider)mainWindow.FindResource("WhatsThisDescriptionsXml");
                binding.XPath = StringPool.GetResourceString(4259);
                RefreshButton.SetBinding(ToolTipProperty, binding);
                binding = new System.Windows.Data.Binding();
                binding.Source = (System.Windows.Data.XmlDataProvider)mainWindow.FindResource("WhatsThisDescriptionsXml");
                binding.XPath = StringPool.GetResourceString(55845);
                GoOnlineButton.SetBinding(ToolTipProperty, binding);
                binding = new System.Windows.Data.Binding();
                binding.Source = (System.Windows.Data.XmlDataProvider)mainWindow.FindResource("WhatsThisDescriptionsXml");
                binding.XPath = StringPool.GetResourceString(75614);
                GoOfflineButton.SetBinding(ToolTipProperty, binding);
                binding = new System.Windows.Data.Binding();
                binding.Source = (System.Windows.Data.XmlDataProvider)mainWindow.FindResource("WhatsThisDescriptionsXml");
                binding.XPath = StringPool.GetResourceString(3732);
                UploadAllButton.SetBinding(ToolTipProperty, binding);
                binding = new System.Windows.Data.Binding();
                binding.Source = (System.Windows.Data.XmlDataProvider)mainWindow.FindResource("WhatsThisDescriptionsXml");
                binding.XPath = StringPool.GetResourceString(75695);
                SelectToggle.SetBinding(ToolTipProperty, binding);
                binding = new System.Windows.Data.Binding();
                binding.Source = (System.Windows.Data.XmlDataProvider)mainWindow.FindResource("WhatsThisDescriptionsXml");
                binding.XPath = StringPool.GetResourceString(75776);
                CopyToDriveButton.SetBinding(ToolTipProperty, binding);
                binding = new System.Windows.Data.Binding();
                binding.Source = (System.Windows.Data.XmlDataProvider)mainWindow.FindResource("WhatsThisDescriptionsXml");
                binding.XPath = StringPool.GetResourceString(75857);
                SettingsButton.SetBinding(ToolTipProperty, binding);
                binding = new System.Windows.Data.Binding();
                binding.Source = (System.Windows.Data.XmlDataProvider)mainWindow.FindResource("WhatsThisDescriptionsXml");
                binding.XPath = StringPool.GetResourceString(4198);
                CloseButton.SetBinding(ToolTipProperty, binding);
            }
            catch (Exception ex)
            {
                throw new Exception("Error initializing controls: " + ex.Message);
            }
        }

        void ChangeOnlineState()
        {
            // Defaults to Yes, so with online/offline switching disabled the refresh happens
            // without a prompt.
            MessageBoxResult result = MessageBoxResult.Yes;
            if (AppSettings.AppConfig.AppOptions.OnlineOfflineSwitching)
            {
                MainWindow3 mainWindow = System.Windows.Application.Current.MainWindow as MainWindow3;
                ConfirmDialog dialog = new ConfirmDialog(mainWindow, AppSettings.MessageCatalog.Translate(StringPool.GetResourceString(23096)), AppSettings.MessageCatalog.Translate(StringPool.GetResourceString(75938)));
                result = dialog.ShowConfirm();
            }
            if (result == MessageBoxResult.Yes)
            {
                MainWindow3 mainWindow = System.Windows.Application.Current.MainWindow as MainWindow3;
                if (mainWindow != null)
                {
                    // The main window does the actual state refresh for this drive; the command is
                    // a no-op when the main window is not a `MainWindow3`.
                    mainWindow.RefreshDriveState(drive);
                }
            }
        }

        public void RequestOnlineSwitch()
        {
            // Drops the request while a confirm dialog from an earlier call is still open.
            if (_onlineSwitchDialog != null)
            {
                return;
            }
            MessageBoxResult result = MessageBoxResult.Yes;
            if (AppSettings.AppConfig.AppOptions.OnlineOfflineSwitching)
            {
                MainWindow3 mainWindow = System.Windows.Application.Current.MainWindow as MainWindow3;
                _onlineSwitchDialog = new ConfirmDialog(mainWindow, AppSettings.MessageCatalog.Translate(StringPool.GetResourceString(23096)), AppSettings.MessageCatalog.Translate(StringPool.GetResourceString(75995)));
                // `ShowConfirm` returns the user's choice, and only Yes forwards the switch to the
                // drive.
                result = _onlineSwitchDialog.ShowConfirm();
            }
            if (result == MessageBoxResult.Yes)
            {
                drive.RequestOnlineSwitch();
            }
            // Cleared on every path that reaches this point, so the next request can show a dialog
            // again.
            _onlineSwitchDialog = null;
        }

        private void ReadParameterSet()
        {
            try
            {
                // The read blocks this worker thread. On an exception nothing is assigned, the
                // current set stays, and the error is logged.
                ParameterPayload setToApply = drive.DriveCommunication.ReadParameterMCO();
                // The setter changes an `ObservableCollection` bound to the UI, so the assignment
                // is queued onto the UI thread instead of running here.
                Dispatcher.BeginInvoke((Action)(() => MCAParameterSet = setToApply));
            }
            catch (Exception ex)
            {
                ErrorLog.Write(new LogEntry(TextHelper.PrefixText(StringPool.GetResourceString(76234)) + TextHelper.FormatMessage(ex.Message), LogSeverity.Error));
            }
        }

        public override bool CanSaveDocument()
        {
            return false;
        }

        public override void PrintContent()
        {
            // Ends the background worker thread if one was created.
            if (_mcaparameterWorker != null)
            {
                _mcaparameterWorker.Abort();
            }
        }

        public override void RefreshView()
        {
            // Opens the help topic for this view through the message bus, passing the floating
            // window.
            AppSettings.MessageBus.RequestHelp(HelpLauncher.HelpTopicId.Topic13, floatingWindow);
        }

        public override void UpdateState()
        {
            // Renders `CaptureGrid` at its current pixel size and 96 dpi, then puts the bitmap on
            // the clipboard.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)CaptureGrid.ActualWidth, (int)CaptureGrid.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Default);
            bmp.Render(CaptureGrid);
            Clipboard.SetDataObject(new DataObject(System.Windows.DataFormats.Bitmap, bmp));
        }

        public override bool CanUndo()
        {
            return true;
        }

        private void GoOnline()
        {
            ChangeOnlineState();
        }

        private bool CanGoOnline()
        {
            bool toReturn = false;
            // True only for an FTD drive that is currently offline.
            if (drive != null)
            {
                if (drive.DriveProperties.Type == DriveType.FTD)
                {
                    if (!drive.IsOnline)
                    {
                        toReturn = true;
                    }
                }
            }
            return toReturn;
        }

        private void GoOffline()
        {
            RequestOnlineSwitch();
        }

        private bool CanGoOffline()
        {
            if (drive != null)
            {
                // Enabled exactly when the drive reports online.
                return drive.IsOnline;
            }
            return true;
        }

        private bool CanCopyToDrive()
        {
            return set != null;
        }

        private void CopyToDrive()
        {
            // The selection window is built from this drive's current address and owned by the
            // parent window. Only a true dialog result triggers the copy.
            DriveSelectionWindow2 cpd = new DriveSelectionWindow2(drive.CommunicationSettings.ActualAddress);
            cpd.Owner = ParentWindow;
            var dialogResult = cpd.ShowDialog();
            if (dialogResult.HasValue)
            {
                if (dialogResult.Value)
                {
                    var mainWindow = (System.Windows.Application.Current.MainWindow as MainWindow3);
                    foreach (Drive driveToCopy in cpd.SelectedDrives)
                    {
                        // For each chosen drive the open `ParameterView` is preferred and the
                        // `ParameterCopyView` is the fallback. When the drive has neither, an
                        // error naming it is logged.
                        if (mainWindow.WindowManager.Windows[driveToCopy].ParameterView != null)
                        {
                            var toCopyView = mainWindow.WindowManager.Windows[driveToCopy].ParameterView;
                            toCopyView.ApplyValueUpdates(set);
                        }
                        else if (mainWindow.WindowManager.Windows[driveToCopy].ParameterCopyView != null)
                        {
                            var toCopyView = mainWindow.WindowManager.Windows[driveToCopy].ParameterCopyView;
                            toCopyView.ApplyValueUpdates(set);
                        }
                        else
                        {
                            ErrorLog.Write(new LogEntry(TextHelper.PrefixText(StringPool.GetResourceString(76227)).Replace(StringPool.GetResourceString(37077), driveToCopy.DriveName), LogSeverity.Error));
                        }
                    }
                }
            }
        }

        public void SetParameterSet(ParameterPayload parameters)
        {
            // Rejects the set only when version info exists and is marked unsupported. A drive
            // with no version info accepts it.
            if (drive.CommunicationSettings.ActualAddress.MCAVersionInfos != null)
            {
                if (!drive.CommunicationSettings.ActualAddress.MCAVersionInfos.IsSupported)
                {
                    throw new Exception(StringPool.GetResourceString(76241));
                }
            }
            MCAParameterSet = parameters;
            // Done makes the worker run the scope check on the set just stored.
            workerState = WorkerState.Done;
        }

        private bool CanUploadAll()
        {
            // Keeps `SelectToggle` in step with the worker state as a side effect of each
            // CanExecute query: checked while a read is queued.
            if (workerState == WorkerState.Dispatching)
            {
                SelectToggle.IsChecked = new Nullable<bool>(true);
            }
            else
            {
                SelectToggle.IsChecked = new Nullable<bool>(false);
            }
            // Upload is allowed only when the drive is online and its address has version info
            // marked supported.
            if (drive.IsOnline)
            {
                if (drive.CommunicationSettings.ActualAddress.MCAVersionInfos != null)
                {
                    if (drive.CommunicationSettings.ActualAddress.MCAVersionInfos.IsSupported)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        void UploadAll()
        {
            // Only queues the read. The worker thread performs it on its next loop iteration.
            workerState = WorkerState.Dispatching;
        }

        /// <summary>
        /// Polling comes first, so it is the default value of `workerState`.
        /// </summary>
        enum WorkerState { Polling, Done, Dispatching };
    }
}
