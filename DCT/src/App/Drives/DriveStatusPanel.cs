/*
 * Shows the state of one drive in a WPF status bar. Setting StatusDrive moves the
 * DriveStateChanged subscription from the old drive to the new one, and each change is queued onto
 * the UI thread through Dispatcher.BeginInvoke into UpdateStatusDisplay. The constructor binds
 * tooltips and texts to XPath attributes of the main window's "StatusBindingDrive" XML resource
 * and loads the icons. UpdateStatusDisplay then sets LED fills, texts and lock icons directly from
 * queries on the drive. When the active fault status changes, StopMotorVisibility opens or
 * refreshes the fault diagnostics window, and the error counter opens a report dialog when the
 * error queue has entries.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using GalbeVan;

namespace App.Drives
{
    /// <summary>
    /// Interaction logic for DriveStatusPanel.xaml
    /// </summary>
    public partial class DriveStatusPanel : UserControl
    {
        /// <summary>
        /// The old drive is unsubscribed before the field is replaced, so only the current drive
        /// raises refreshes here. With handheldtesting set, the field is assigned but no handler is
        /// attached, so only the single refresh queued at the end runs. The refresh is queued with
        /// BeginInvoke so the setter can be called from any thread. A null value makes
        /// UpdateStatusDisplay reset the panel to its disconnected look.
        /// </summary>
        public GalbeVan.Drive StatusDrive { get => statusDrive; set { if (!((AppSettings)Application.Current).handheldtesting) { if (statusDrive != null) { statusDrive.DriveStateChanged -= updateStatusInformation; } statusDrive = value; if (statusDrive != null) { statusDrive.DriveStateChanged += updateStatusInformation; } } else { statusDrive = value; } this.Dispatcher.BeginInvoke(new Action(() => UpdateStatusDisplay(statusDrive))); } }
        /// <summary>
        /// Handles ErrorLog.Enqueued, which may be raised off the UI thread, so the update is
        /// queued. The counter shows ErrorLog.queuecount as it is when the queued action runs, not
        /// the count at the moment entry was added; entry itself is not read.
        /// </summary>
        private void queueEventHandler(LogEntry entry)
        {
            Dispatcher.BeginInvoke(new Action(() => ErrorCountText.Text = ErrorLog.queuecount.ToString()));
        }
        public DriveStatusPanel()
        {
            // DefaultUserControl is null here, so UpdateStatusDisplay looks the active view up in
            // WindowManager unless a caller sets DefaultUserControl later.
            DefaultUserControl = null;
            InitializeComponent();
            // The constructor requires the main window to be a MainWindow3 that holds the
            // "StatusBindingDrive" resource, because FindResource is called on it below.
            MainWindow3 app = Application.Current.MainWindow as MainWindow3;
            // Keeps the error counter current between drive refreshes.
            ErrorLog.Enqueued += queueEventHandler;
            // Built inline in the same shape as MakeBinding produces; one Binding object may serve
            // two targets because it only describes the connection.
            Binding bndngToolbar = new Binding();
            bndngToolbar.Source = app.FindResource("StatusBindingDrive");
            bndngToolbar.XPath = "@DriveAddress";
            DriveProgress.SetBinding(ProgressBar.ToolTipProperty, bndngToolbar);
            StatusText.SetBinding(TextBlock.ToolTipProperty, bndngToolbar);
            // Each MakeBinding call creates a new Binding on the same XML provider; the XPath
            // selects an attribute of the provider's current node, so these values follow the XML
            // without code here.
            StateText.SetBinding(TextBlock.ToolTipProperty, MakeBinding("@TasksProgressValue"));
            // StateText.Text and the other Text properties bound here are also assigned in
            // UpdateStatusDisplay; assigning a local value to a one-way bound property replaces
            // its binding.
            StateText.SetBinding(TextBlock.TextProperty, MakeBinding("@TasksProgressValue"));
            ModeText.SetBinding(TextBlock.ToolTipProperty, MakeBinding("@TasksProgressValue"));
            ModeText.SetBinding(TextBlock.TextProperty, MakeBinding("@ProgressName"));
            AlarmLed.SetBinding(Ellipse.ToolTipProperty, MakeBinding("@ProgressName"));
            TriggerText.SetBinding(TextBlock.ToolTipProperty, MakeBinding("@errorcount"));
            TriggerText.SetBinding(TextBlock.TextProperty, MakeBinding("@errorcount"));
            OnlineText.SetBinding(TextBlock.ToolTipProperty, MakeBinding("@errorcount"));
            OnlineText.SetBinding(TextBlock.TextProperty, MakeBinding("@timeoutcount"));
            OnlineLed.SetBinding(Ellipse.ToolTipProperty, MakeBinding("@timeoutcount"));
            RelayText.SetBinding(TextBlock.ToolTipProperty, MakeBinding("@timeoutcount"));
            RelayText.SetBinding(TextBlock.TextProperty, MakeBinding("@faultcount"));
            RelayLed.SetBinding(Ellipse.ToolTipProperty, MakeBinding("@faultcount"));
            ConnectionText.SetBinding(TextBlock.ToolTipProperty, MakeBinding("@faultcount"));
            ConnectionText.SetBinding(TextBlock.TextProperty, MakeBinding("@warningcount"));
            ConnectionLed.SetBinding(Ellipse.ToolTipProperty, MakeBinding("@warningcount"));
            FaultSummaryText.SetBinding(TextBlock.ToolTipProperty, MakeBinding("@warningcount"));
            FaultSummaryText.SetBinding(TextBlock.TextProperty, MakeBinding("@statuscount"));
            FaultLed.SetBinding(Ellipse.ToolTipProperty, MakeBinding("@statuscount"));
            WarningText.SetBinding(TextBlock.ToolTipProperty, MakeBinding("@statuscount"));
            WarningText.SetBinding(TextBlock.TextProperty, MakeBinding("@faultcount"));
            WarningLed.SetBinding(Ellipse.ToolTipProperty, MakeBinding("@faultcount"));
            ReportErrorsIcon.SetBinding(Image.ToolTipProperty, MakeBinding("@warningcount"));
            ErrorCountText.SetBinding(TextBlock.ToolTipProperty, MakeBinding("@warningcount"));
            LockIcon.SetBinding(Image.ToolTipProperty, MakeBinding("@statuscount"));
            UnlockIcon.SetBinding(Image.ToolTipProperty, MakeBinding("@statuscount"));
            // BaseDirectory is the application folder, so icon paths resolve next to the
            // executable rather than against the working directory.
            string annex = AppDomain.CurrentDomain.BaseDirectory;
            ReportErrorsIcon.Source = ImageLoader.LoadBitmapImage(System.IO.Path.Combine(annex, "Resources/EditorImages/red.ico"));
            // Both lock icons are loaded once here; UpdateStatusDisplay only switches their
            // visibility.
            LockIcon.Source = ImageLoader.LoadBitmapImage(System.IO.Path.Combine(annex, "Resources/EditorImages/WarningIcon.png"));
            UnlockIcon.Source = ImageLoader.LoadBitmapImage(System.IO.Path.Combine(annex, "Resources/EditorImages/GreenCheck.png"));
        }
        /// <summary>
        /// Backing field for StatusDrive; read in UpdateStatusDisplay for timing tooltips and lock
        /// icons, which may differ from the drive passed as value.
        /// </summary>
        GalbeVan.Drive statusDrive;
        /// <summary>
        /// When non-null, this view is used for the connection check instead of looking one up in
        /// WindowManager.
        /// </summary>
        LiveUserControlBase defaultUserControl;

        internal LiveUserControlBase DefaultUserControl { get => defaultUserControl; set => defaultUserControl = value; }

        /// <summary>
        /// Refreshes the status display when the state of the drive changes.
        /// </summary>
        /// <param name="value"></param>
        private void updateStatusInformation(Drive value)
        {
            // DriveStateChanged may be raised on a worker thread; BeginInvoke queues the refresh
            // on the UI thread without blocking the drive.
            Dispatcher.BeginInvoke(new Action(() => UpdateStatusDisplay(value)));
        }
        private Binding MakeBinding(string input)
        {
            MainWindow3 app = Application.Current.MainWindow as MainWindow3;
            Binding bndngToolbar = new Binding();
            bndngToolbar.Source = app.FindResource("StatusBindingDrive");
            bndngToolbar.XPath = input;
            return bndngToolbar;
        }
        /// <summary>
        /// Updates the status information on the status bar.
        /// </summary>
        public void UpdateStatusDisplay(GalbeVan.Drive value)
        {
            Point p1 = new Point(0, 0);
            Point p2 = new Point(0, 1);

            // Brushes are read on every refresh; the as-cast yields null if a key is missing or
            // not a Brush. Below, color is the connected colour, color2 red, color3 gray and
            // color4 yellow.
            var color = Application.Current.Resources["connectedColor"] as Brush;
            var color2 = Application.Current.Resources["redColor"] as Brush;
            var color3 = Application.Current.Resources["grayColor"] as Brush;
            var color4 = Application.Current.Resources["yellowColor"] as Brush;
            MainWindow3 app = Application.Current.MainWindow as MainWindow3;
            GalbeVan.Drive.DriveCommand status;
            // Set true only for an online drive in Master mode; while false, the block before the
            // lock icons resets every indicator.
            bool masterOnline = false;

            if (value != null)
            {
                // Stays Online when the view is a MainWindow4 in a mode other than Closed or Open.
                status = GalbeVan.Drive.DriveCommand.Online;
                string statusText = String.Empty;
                LiveUserControlBase userControl = DefaultUserControl;
                // DefaultUserControl wins; otherwise the view is the one WindowManager holds for
                // this drive instance, if any.
                if (app != null && userControl == null)
                {
                    if (app.WindowManager != null)
                    {
                        if (app.WindowManager.Windows.ContainsKey(value))
                        {
                            userControl = app.WindowManager.Windows[value].GetUserControl();
                        }
                    }
                }
                if (userControl != null)
                {
                    // Maps the active view's type to the DriveCommand passed to
                    // CheckIfConnectionErrors; the first matching test wins, and any other view
                    // gives Unknown.
                    if (userControl is MainWindow4)
                    {
                        switch (((MainWindow4)userControl).Type)
                        {
                            case MainWindow4.DisplayMode.Closed:
                                status = GalbeVan.Drive.DriveCommand.WriteToMotor;
                                break;
                            case MainWindow4.DisplayMode.Open:
                                status = GalbeVan.Drive.DriveCommand.ReadFromMotor;
                                break;
                            default:
                                break;
                        }
                    }
                    else if (userControl is FaultTreeWindow)
                    {
                        status = GalbeVan.Drive.DriveCommand.EditParameter;
                    }
                    else if (userControl is MonitorView)
                    {
                        status = GalbeVan.Drive.DriveCommand.EditFault;
                    }
                    else if (userControl is DriveComparisonView)
                    {
                        status = GalbeVan.Drive.DriveCommand.PlayBackDriveLog;
                    }
                    else if (userControl is MonitorWindow)
                    {
                        status = GalbeVan.Drive.DriveCommand.PlotDriveLog;
                    }
                    else if (userControl is LlpMonitorView)
                    {
                        status = GalbeVan.Drive.DriveCommand.CompareParameterValues;
                    }
                    else if (userControl is ParameterCopyView)
                    {
                        status = GalbeVan.Drive.DriveCommand.CopyParameterValues;
                    }
                    else
                    {
                        status = GalbeVan.Drive.DriveCommand.Unknown;
                    }
                    // CheckIfConnectionErrors fills statusText through ref; when it returns true
                    // the progress bar spins and the message is shown, otherwise both are cleared.
                    if (value.CheckIfConnectionErrors(status, ref statusText))
                    {
                        if (!DriveProgress.IsIndeterminate)
                        {
                            DriveProgress.IsIndeterminate = true;
                        }
                        StatusText.Text = statusText;
                    }
                    else
                    {
                        DriveProgress.IsIndeterminate = false;
                        StatusText.Text = String.Empty;
                    }
                }
                else
                {
                    // With no view for this drive, no connection check is made and the progress
                    // area is cleared.
                    DriveProgress.IsIndeterminate = false;
                    StatusText.Text = String.Empty;
                }

            }
            if (value != null)
            {
                // Only an online drive in Master mode fills the indicators below; offline or
                // non-Master drives fall through to the reset block.
                if (value.IsOnline)
                {
                    if (value.Mode == GalbeVan.Drive.DriveMode.Master)
                    {
                        masterOnline = true;
                        OnlineText.Text = AppSettings.MessageCatalog.GetString("DriveMaster");
                        OnlineLed.Fill = color;
                        // Logging status 0 to 4 each pick a message key; any other value leaves
                        // StateText as the previous refresh set it.
                        switch (value.getLoggingStatus())
                        {
                            case 0:
                                StateText.Text = AppSettings.MessageCatalog.GetString("DataCaptureStarted");
                                break;
                            case 2:
                                StateText.Text = AppSettings.MessageCatalog.GetString("DriveTriggeredDataCapture");
                                break;
                            case 4:
                                StateText.Text = AppSettings.MessageCatalog.GetString("TimedDataCapture");
                                break;
                            case 3:
                                StateText.Text = AppSettings.MessageCatalog.GetString("SegmentedDataCapture");
                                break;
                            case 1:
                                StateText.Text = AppSettings.MessageCatalog.GetString("DataCapturePaused");
                                break;
                        }
                        // 0 shows Idle, 1 shows Wait, and every other value, such as 2 or -1,
                        // shows Active.
                        int savingStatus = value.getSavingStatus();
                        if (savingStatus == 0)
                        {
                            TriggerText.Text = AppSettings.MessageCatalog.GetString("ParameterStateIdle");
                        }
                        else if (savingStatus == 1)
                        {
                            TriggerText.Text = AppSettings.MessageCatalog.GetString("ParameterStateWait");
                        }
                        else
                        {
                            TriggerText.Text = AppSettings.MessageCatalog.GetString("ParameterStateActive");
                        }
                        // The tests run in order: no state gives a gray LED without tooltip, an
                        // active error gives red, any active or passive warning that is Positive
                        // or Negative gives yellow, then Fault gives red and FatalFault the
                        // connected colour. For example, an inactive error with ActiveWarning
                        // Positive and Level Fault shows yellow. If none match, the LED keeps its
                        // previous fill and tooltip.
                        DriveStatusValue.StatusInfo? curErrorState = value.getCurrentErrorState();
                        if (!curErrorState.HasValue)
                        {
                            AlarmLed.Fill = color3;
                            AlarmLed.ToolTip = "";
                        }
                        else if (curErrorState.Value.IsErrorActive)
                        {
                            AlarmLed.Fill = color2;
                            AlarmLed.ToolTip = AppSettings.MessageCatalog.GetString("ToolTipDriveErrorIndication");
                        }
                        else if (curErrorState.Value.ActiveWarning == WarningState.Positive
                            || curErrorState.Value.ActiveWarning == WarningState.Negative
                            || curErrorState.Value.PassiveWarning == WarningState.Positive
                            || curErrorState.Value.PassiveWarning == WarningState.Negative)
                        {
                            AlarmLed.Fill = color4;
                            AlarmLed.ToolTip = AppSettings.MessageCatalog.GetString("ToolTipDriveWarningIndication");
                        }
                        else if (curErrorState.Value.Level == FaultLevel.Fault)
                        {
                            AlarmLed.Fill = color2;
                            AlarmLed.ToolTip = AppSettings.MessageCatalog.GetString("ToolTipDriveFaultIndication");
                        }
                        else if (curErrorState.Value.Level == FaultLevel.FatalFault)
                        {
                            AlarmLed.Fill = color;
                            string tooltip = AppSettings.MessageCatalog.GetString("ToolTipFatalFault");
                            if (StatusDrive != null)
                            {
                                // Timing is read from StatusDrive, not from value.
                                TimeSpan? TimeOfLastDLTrigger = StatusDrive.TimeSinceLastDLTrigger;
                                if (TimeOfLastDLTrigger != null)
                                {
                                    // Appends the elapsed minutes in "G" format with the current
                                    // culture; 90 seconds gives TotalMinutes 1.5 and the text
                                    // "1.5" where the decimal separator is a point.
                                    tooltip += Properties.Resources.ToolTipFatalFaultTime + String.Format(AppSettings.MessageCatalog.GetString("ToolTipFatalFaultTimeInMinutes"), StatusDrive.TimeSinceLastDLTrigger.Value.TotalMinutes.ToString("G"));
                                }
                            }
                            AlarmLed.ToolTip = tooltip;
                        }
                        // Values 0 and 1 both leave RelayLed gray; only other values, for example
                        // 2, light it.
                        int warningStatus = value.getDesactivationsWarnings();
                        if (warningStatus == 0)
                        {
                            RelayLed.Fill = color3;
                        }
                        else if (warningStatus == 1)
                        {
                            RelayLed.Fill = color3;
                        }
                        else
                        {
                            RelayLed.Fill = color;
                        }
                        // Same rule for ConnectionLed: only values other than 0 and 1 light it.
                        int muteStatus = value.getFaultReaction();
                        if (muteStatus == 0)
                        {
                            ConnectionLed.Fill = color3;
                        }
                        else if (muteStatus == 1)
                        {
                            ConnectionLed.Fill = color3;
                        }
                        else
                        {
                            ConnectionLed.Fill = color;
                        }
                        // Calls StopMotorVisibility only when the active fault state changes, and
                        // before ActiveFaultOn is updated, so inside it the flag still holds the
                        // old state: false when a fault has just appeared and true when it has
                        // just cleared. Example: status 1 with the flag false calls it with false,
                        // then sets the flag true.
                        if (value.getActiveFaultStatus() == 1)
                        {
                            if (!value.ActiveFaultOn)
                            {
                                StopMotorVisibility(value);
                            }
                            value.ActiveFaultOn = true;
                            FaultLed.Fill = color2;
                        }
                        else
                        {
                            if (value.ActiveFaultOn)
                            {
                                StopMotorVisibility(value);
                            }
                            value.ActiveFaultOn = false;
                            FaultLed.Fill = color3;
                        }
                        // Only a toggle status of 1 turns WarningLed red.
                        int talkToggle = value.getDPMToggleStatus();
                        if (talkToggle == 1)
                        {
                            WarningLed.Fill = color2;
                        }
                        else
                        {
                            WarningLed.Fill = color3;
                        }
                        // The fault LED tooltip defaults to the logged-fault label and is replaced
                        // by the elapsed-minutes text when StatusDrive has a last fault trigger
                        // time.
                        string bldLbl = string.Empty;
                        FaultDetailText.Text = string.Empty;
                        // The build part and the CID part are each added only when non-empty, CID
                        // after a space; with build "A" and CID "B" the text reads "Build: A CID:
                        // B" before localisation. With only a CID, the text starts with a space.
                        if (value.DriveBuildString() != string.Empty)
                        {
                            FaultDetailText.Text = FaultDetailText.Text + AppSettings.MessageCatalog.GetString("Build: ") + value.DriveBuildString();
                        }
                        if (value.DriveBuildStringCID() != string.Empty)
                        {
                            FaultDetailText.Text = FaultDetailText.Text + " " + AppSettings.MessageCatalog.GetString("CID: ") + value.DriveBuildStringCID();
                        }
                        bldLbl = AppSettings.MessageCatalog.GetString("Number of logged fault: ");
                        if (StatusDrive != null)
                        {
                            TimeSpan? TimeOfLastFaultDL = StatusDrive.TimeSinceLastFaultTrigger;
                            if (TimeOfLastFaultDL != null)
                            {
                                bldLbl = string.Format(AppSettings.MessageCatalog.GetString("ToolTipFatalFaultTimeInMinutes"), StatusDrive.TimeSinceLastFaultTrigger.Value.TotalMinutes.ToString("G"));
                            }
                        }
                        FaultLed.ToolTip = bldLbl;
                        // Built the same way from the task manager and progress name timestamps.
                        WarningDetailText.Text = string.Empty;
                        if (value.getTaskManagerTimeStamp() != string.Empty)
                        {
                            WarningDetailText.Text = WarningDetailText.Text + AppSettings.MessageCatalog.GetString("Build: ") + value.getTaskManagerTimeStamp();
                        }
                        if (value.getProgressNameTimeStamp() != string.Empty)
                        {
                            WarningDetailText.Text = WarningDetailText.Text + " " + AppSettings.MessageCatalog.GetString("CID: ") + value.getProgressNameTimeStamp();
                        }
                    }
                }
            }
            // Reached for a null, offline or non-Master drive. The progress area is cleared only
            // for null here, because for a non-null drive the connection check above has already
            // set it.
            if (!masterOnline)
            {
                if (value == null)
                {
                    DriveProgress.IsIndeterminate = false;
                    StatusText.Text = String.Empty;
                }
                OnlineText.Text = AppSettings.MessageCatalog.GetString("DriveDisconnected");
                OnlineLed.Fill = color3;
                StateText.Text = AppSettings.MessageCatalog.GetString("DataCaptureStopped");
                TriggerText.Text = AppSettings.MessageCatalog.GetString("ParameterStateIdle");
                RelayLed.Fill = color3;
                ConnectionLed.Fill = color3;
                FaultLed.Fill = color3;
                WarningLed.Fill = color3;
                AlarmLed.Fill = color3;
                AlarmLed.ToolTip = "";
            }
            // Lock icons depend on StatusDrive. A lock or unlock icon shows only for a DCT4 drive
            // on a serial connection, chosen by whether the parameter password is enabled. Every
            // other case hides both, and Hidden keeps their layout space.
            if (StatusDrive != null)
            {
                if (StatusDrive.DriveProperties.Type == TypeDrive.DCT4)
                {
                    if (StatusDrive.CommunicationSettings.CommInterfaceData.IsConnectionSerial())
                    {
                        if (StatusDrive.ParameterPassword.isEnabled)
                        {
                            UnlockIcon.Visibility = Visibility.Hidden;
                            LockIcon.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            LockIcon.Visibility = Visibility.Hidden;
                            UnlockIcon.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        UnlockIcon.Visibility = Visibility.Hidden;
                        LockIcon.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    UnlockIcon.Visibility = Visibility.Hidden;
                    LockIcon.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                UnlockIcon.Visibility = Visibility.Hidden;
                LockIcon.Visibility = Visibility.Hidden;
            }
            // Makes WPF re-evaluate CanExecute of commands so command-bound controls follow the
            // new drive state.
            CommandManager.InvalidateRequerySuggested();
            // The error counter is also refreshed here, not only on Enqueued.
            ErrorCountText.Text = ErrorLog.queuecount.ToString();
        }
        /// <summary>
        /// Opens or refreshes the fault diagnostics window when the fault state flips on a
        /// connected drive. It does nothing when the drive has no entry in WindowManager.Windows.
        /// </summary>
        private void StopMotorVisibility(GalbeVan.Drive selectedDCT)
        {

            // Nothing happens unless the drive's interface reports a connection.
            if (selectedDCT.CommunicationSettings.CommInterfaceData.IsConnected())
            {

                MainWindow3 app = Application.Current.MainWindow as MainWindow3;
                // A drive with no window entry is ignored.
                if (!app.WindowManager.Windows.ContainsKey(selectedDCT))
                {
                    return;
                }
                // A null DesactivationControl means no fault diagnostics window exists yet for
                // this drive.
                FaultTreeWindow d = app.WindowManager.Windows[selectedDCT].DesactivationControl;
                if (d == null)
                {
                    // A new window opens only when the main window allows it and ActiveFaultOn is
                    // still false, which given the caller's order means a fault has just appeared.
                    if (app.ShowFaultDiagnosticsWindow)
                    {
                        if (!selectedDCT.ActiveFaultOn)
                        {
                            FaultTreeWindow BSD = app.WindowManager.Windows[selectedDCT].StopMotorDialog(selectedDCT);
                            app.RefreshFaultDiagnostics();
                        }
                    }
                }
                else
                {
                    // An existing window restarts its loading on either change, but is brought to
                    // the front only when a fault has just appeared and the setting allows it.
                    d.RestartIfLoading();
                    if (!selectedDCT.ActiveFaultOn)
                    {
                        if (app.ShowFaultDiagnosticsWindow)
                        {
                            d.BringToFront();
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Gets triggered when the fault indicators are right-clicked.
        /// </summary>
        private void DisplayFaultDialog(object sender, MouseButtonEventArgs e)
        {
            // The menu is rebuilt on each right-click while a fault is active, and removed in
            // every other case, including a null StatusDrive.
            if (StatusDrive != null)
            {
                if (StatusDrive.ActiveFaultOn)
                {
                    // a context menu is required only for the reset the fatal faults
                    CreateContextMenu();
                    return;
                }
            }

            DestroyContextMenu();
        }

        /// <summary>
        /// Gets triggered when the error counter or its icon is clicked.
        /// </summary>
        private void clickEventReportErrors(object sender, MouseButtonEventArgs e)
        {
            // An empty error queue makes the click do nothing.
            if (ErrorLog.dqueue.Count > 0)
            {
                // The wait cursor covers only the construction of the report window, not the time
                // it is open.
                this.Cursor = Cursors.Wait;
                MainWindow3 app = Application.Current.MainWindow as MainWindow3;
                ReportErrorsWindow qwindow = new ReportErrorsWindow(app.Style, null, (XmlDataProvider)app.FindResource("StatusBindingDrive"), ReportErrorsWindow.ReportMode.Status, Application.Current.MainWindow.Title);
                this.Cursor = Cursors.Arrow;
                // The owner keeps the modal dialog over the main window; the help topic is
                // registered before ShowDialog blocks until the dialog closes.
                qwindow.Owner = Application.Current.MainWindow;
                AppSettings.MessageBus.RequestHelp(HelpLauncher.HelpTopicId.Topic13, qwindow);
                qwindow.ShowDialog();
            }
        }

        private void MI_Click(object sender, RoutedEventArgs e)
        {
            // Acts on StatusDrive as it is at click time, which may differ from the drive when the
            // menu was built.
            StatusDrive.ResetFatalFaults();
        }

        private void CreateContextMenu()
        {
            // One ContextMenu instance is shared by all three fault elements, and each call
            // replaces the previous menu with a new one.
            ContextMenu cm = new ContextMenu();
            MenuItem mi = new MenuItem();
            mi.Header = AppSettings.MessageCatalog.GetString("ResetFatalFaultAttribute");
            mi.IsEnabled = true;
            mi.Click += MI_Click;
            cm.Items.Add(mi);
            FaultSummaryText.ContextMenu = cm;
            FaultDetailText.ContextMenu = cm;
            FaultLed.ContextMenu = cm;
        }

        private void DestroyContextMenu()
        {
            // Setting null removes the reset menu from all three fault elements.
            FaultSummaryText.ContextMenu = null;
            FaultDetailText.ContextMenu = null;
            FaultLed.ContextMenu = null;
        }
    }
}
