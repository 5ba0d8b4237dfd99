/*
 * Shows the live state of one drive in a status bar: communication mode, control place, motor
 * direction, data logger, ready, run, fault and alarm indicators, a working-status progress
 * indicator and a count of error events. Labels and tooltips are bound by XPath to the main
 * window's Language resource. Setting StatusDrive hooks that drive's status-change event (outside
 * silent mode) and queues a refresh. Each change and each new event is posted to the UI
 * dispatcher, where UpdateStatusBar reads the drive and repaints everything in one pass. The
 * m_faultOn flag set there opens the fault diagnostics window only when a fault first appears, and
 * it decides whether a click on the fault area offers a clear-faults menu.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using DataLogger;
using GalbeVan;
using Drive = GalbeVan.Drive;
using TargetInfo = GalbeVan.TargetInfo;
using DataLoggerStatus = DataLogger.DataLogger.DataLoggerStatus;
using DCT.Help;
using RendaNia.WPF;
using RendaNia;
using RendaNia.EventReporting;
using Eventtype = RendaNia.EventReporting.DCTEvent.EventType;
using MessageBox = System.Windows.MessageBox;

namespace DCT
{
    /// <summary>
    /// Interaction logic for StatusBar.xaml
    /// </summary>
    public partial class StatusBar : UserControl
    {
        /// <summary>
        /// Backing field for StatusDrive; the clear-faults menu item acts on it.
        /// </summary>
        private Drive m_drive;
        /// <summary>
        /// When set, this view decides the working-status source, and the view selected in the
        /// drive's window is ignored.
        /// </summary>
        internal LiveUserControlBase DefaultUserControl { get; set; }
        /// <summary>
        /// True while the last update saw an active fault (GetFault returned 2); any later update
        /// with no fault, or with no online drive, resets it.
        /// </summary>
        private bool m_faultOn = false;

        public Drive StatusDrive
        {
            get
            {
                return m_drive;
            }
            set
            {
                // In silent mode no drive event is hooked, so the bar changes only on explicit
                // refreshes such as the one this setter queues.
                if (!((App)App.Current).Silent)
                {
                    if (m_drive != null)
                    {
                        // Removing with a fresh delegate works because delegates compare equal by
                        // target and method, so the old drive no longer refreshes this bar.
                        m_drive.DriveStatusChanged -= new Drive.DriveStatusChangedDelegate(drive_DriveStatusChanged);
                    }

                    m_drive = value;

                    if (m_drive != null)
                    {
                        m_drive.DriveStatusChanged += new Drive.DriveStatusChangedDelegate(drive_DriveStatusChanged);
                    }
                }
                else
                {
                    m_drive = value;
                }
                // The refresh is queued, so it runs on the UI thread after the setter returns; it
                // also runs for a null drive, which clears the bar.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    UpdateStatusBar(m_drive);
                }));
            }
        }

        /// <summary>
        /// Expects Application.Current.MainWindow to already be a MainWindow that holds the
        /// Language resource, since every binding takes its source from it.
        /// </summary>
        public StatusBar()
        {
            // Initialisation at Execution
            DefaultUserControl = null;

            // Compiling StatusBar.Xaml
            InitializeComponent();
            MainWindow window = System.Windows.Application.Current.MainWindow as MainWindow;
            // Keeps the error counter in step with every event added to the shared store.
            EventStorage.EventAdded += new EventAdded(EventStorage_EventAdded);

            // Binding For ToolTip
            Binding toolTipBinding = new Binding
            {
                Source = window.FindResource("Language"),
                XPath = "Text[@ID='lang_text_dct_0065']"
            };
            // Both progress elements share one Binding instance for their tooltip; every other
            // element gets a fresh Binding from GetBinding.
            statusProgressbar.SetBinding(ToolTipProperty, toolTipBinding);
            statusProgresstext.SetBinding(ToolTipProperty, toolTipBinding);
            ControlPlace.SetBinding(ToolTipProperty, GetBinding("Text[@ID='lang_text_dct_0067']"));
            ControlPlace.SetBinding(TextBlock.TextProperty, GetBinding("Text[@ID='lang_text_dct_0066']"));
            DataloggerStatus.SetBinding(ToolTipProperty, GetBinding("Text[@ID='lang_text_dct_0074']"));
            DataloggerStatus.SetBinding(TextBlock.TextProperty, GetBinding("Text[@ID='lang_text_dct_0073']"));
            DataLoggerLed.SetBinding(ToolTipProperty, GetBinding("Text[@ID='lang_text_dct_0073']"));
            MotorDirection.SetBinding(ToolTipProperty, GetBinding("Text[@ID='lang_text_dct_0075']"));
            MotorDirection.SetBinding(TextBlock.TextProperty, GetBinding("Text[@ID='lang_text_dct_0075']"));
            CommMode.SetBinding(ToolTipProperty, GetBinding("Text[@ID='lang_text_dct_0079']"));
            CommMode.SetBinding(TextBlock.TextProperty, GetBinding("Text[@ID='lang_text_dct_0080']"));
            CommModeLed.SetBinding(ToolTipProperty, GetBinding("Text[@ID='lang_text_dct_0079']"));
            ReadyStatus.SetBinding(ToolTipProperty, GetBinding("Text[@ID='lang_text_dct_0083']"));
            ReadyStatus.SetBinding(TextBlock.TextProperty, GetBinding("Text[@ID='lang_text_dct_0082']"));
            ReadyLed.SetBinding(ToolTipProperty, GetBinding("Text[@ID='lang_text_dct_0083']"));
            RunStatus.SetBinding(ToolTipProperty, GetBinding("Text[@ID='lang_text_dct_0335']"));
            RunStatus.SetBinding(TextBlock.TextProperty, GetBinding("Text[@ID='lang_text_dct_0334']"));
            RunLed.SetBinding(ToolTipProperty, GetBinding("Text[@ID='lang_text_dct_0334']"));
            FaultStatus.SetBinding(ToolTipProperty, GetBinding("Text[@ID='lang_text_dct_0085']"));
            FaultStatus.SetBinding(TextBlock.TextProperty, GetBinding("Text[@ID='lang_text_dct_0084']"));
            LastFaultOrAlarm.SetBinding(ToolTipProperty, GetBinding("Text[@ID='lang_text_dct_0091']"));
            FaultLed.SetBinding(ToolTipProperty, GetBinding("Text[@ID='lang_text_dct_0085']"));
            AlarmStatus.SetBinding(ToolTipProperty, GetBinding("Text[@ID='lang_text_dct_0087']"));
            AlarmStatus.SetBinding(TextBlock.TextProperty, GetBinding("Text[@ID='lang_text_dct_0086']"));
            AlarmLed.SetBinding(ToolTipProperty, GetBinding("Text[@ID='lang_text_dct_0087']"));
            imageError.SetBinding(ToolTipProperty, GetBinding("Text[@ID='lang_text_reporting_0001']"));
            ErrorCounter.SetBinding(ToolTipProperty, GetBinding("Text[@ID='lang_text_reporting_0001']"));

            //Images Initialisations
            string path = AppDomain.CurrentDomain.BaseDirectory;
            // The image path is resolved against the application base directory, not the current
            // working directory.
            imageError.Source = WPFTools.LoadBitmapImageFromFile(System.IO.Path.Combine(path, "Images\\msg_error.png")) as ImageSource;
        }

        private void EventStorage_EventAdded(DCTEvent report)
        {
            // The store event may be raised off the UI thread, so the counter text is set through
            // the dispatcher.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ErrorCounter.Text = EventStorage.ErrorCount.ToString();
            }));
        }

        /// <summary>
        /// Get the binding used for setting in a statusbar
        /// </summary>
        /// <param name="xpath"></param>
        /// <returns></returns>
        private Binding GetBinding(string xpath)
        {
            // Each call builds a new Binding against the main window's Language resource,
            // selecting the element given by the XPath.
            MainWindow window = System.Windows.Application.Current.MainWindow as MainWindow;
            Binding binding = new Binding
            {
                Source = window.FindResource("Language"),
                XPath = xpath
            };
            return binding;
        }

        void drive_DriveStatusChanged(Drive drive)
        {
            // Uses the drive passed by the event rather than m_drive, so the refresh shows the
            // drive that raised the change.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateStatusBar(drive);
            }));
        }

        /// <summary>
        /// Repaints every indicator from the given drive. A null drive clears the progress
        /// indicator and greys everything. A drive that is not online in Online mode is also
        /// greyed, but it keeps whatever working status was computed just before. The four LED
        /// brushes are read from application resources on each call.
        /// </summary>
        public void UpdateStatusBar(Drive drive)
        {
            Brush StatusGreenLed = (System.Windows.Media.Brush)Application.Current.Resources["StatusbarGreenLed"];
            Brush StatusGreyLed = (System.Windows.Media.Brush)Application.Current.Resources["StatusbarGreyLed"];
            Brush StatusRedLed = (System.Windows.Media.Brush)Application.Current.Resources["StatusbarRedLed"];
            Brush StatusYellowLed = (System.Windows.Media.Brush)Application.Current.Resources["StatusbarYellowLed"];
            MainWindow window = System.Windows.Application.Current.MainWindow as MainWindow;

            

            #region DCT Asynchronous Status Event

            // If there is a drive
            if (drive != null)
            {
                // Initialisation
                // Retrieving the view linked with the Drive
                Drive.WorkingStatusSource source = Drive.WorkingStatusSource.NONE;
                string status = String.Empty;
                LiveUserControlBase currentView = DefaultUserControl;
                // DefaultUserControl wins. Only when it is null is the selected view of the
                // drive's own window used, and only if the window manager has an entry for this
                // drive.
                if (window != null && window.WindowManager != null && currentView == null && window.WindowManager.DriveWindows.ContainsKey(drive))
                    currentView = window.WindowManager.DriveWindows[drive].GetSelectedView();

                // If the is a working UserController
                if (currentView != null)
                {
                    // Function
                    if (currentView is ParameterBrowserView)
                    {
                        // A ParameterBrowserView of any other WindowType leaves the source at
                        // NONE.
                        ParameterBrowserView.WindowType type = ((ParameterBrowserView)currentView).Type;
                        switch (type)
                        {
                            case ParameterBrowserView.WindowType.ParameterBrowser:
                                source = Drive.WorkingStatusSource.PARAMETER_BROWSER;
                                break;
                            case ParameterBrowserView.WindowType.UserSet:
                                source = Drive.WorkingStatusSource.USERSET;
                                break;
                        }
                    }
                    else if (currentView is FaultDiagnosticsView)
                    {
                        source = Drive.WorkingStatusSource.FAULT_DIAGNOSTICS;
                    }

                    else if (currentView is MonitorView)
                    {
                        source = Drive.WorkingStatusSource.MONITOR;
                    }

                    else if (currentView is global::App.Drives.DriveComparisonView)
                    {
                        source = Drive.WorkingStatusSource.COMPARE;
                    }

                    else if (currentView is DataloggerView)
                    {
                        // Data logger views report under the MONITOR source, the same as
                        // MonitorView.
                        source = Drive.WorkingStatusSource.MONITOR;
                    }

                    else if (currentView is DCT.LLP.LLPView)
                    {
                        source = Drive.WorkingStatusSource.LLP;
                    }

                    else
                    {
                        source = Drive.WorkingStatusSource.NONE;
                    }

                    // Setting up the drive status
                    if (drive.GetWorkingStatus(source, out status))
                    {
                        // A true result from GetWorkingStatus means the drive is busy for this
                        // source: the bar spins and shows the returned text; IsIndeterminate is
                        // switched on only if it is not on already.
                        if (!statusProgressbar.IsIndeterminate)
                            statusProgressbar.IsIndeterminate = true;
                        statusProgresstext.Text = status;
                    }
                    else
                    {
                        statusProgressbar.IsIndeterminate = false;
                        statusProgresstext.Text = "";
                    }
                }
                else
                {
                    // Without any view there is no source to ask, so the progress indicator is
                    // cleared.
                    statusProgressbar.IsIndeterminate = false;
                    statusProgresstext.Text = "";
                }
            }
            #endregion DCT Asynchronous Status Event

            // Both conditions must hold, the drive being online and its Mode equal to
            // DriveMode.Online; otherwise the else branch resets every indicator.
            if (drive != null && drive.IsOnline && drive.Mode == (int)DriveMode.Online)
            {
                CommMode.Text = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0081");
                CommModeLed.Fill = StatusGreenLed;

                int controlPlace = drive.GetControlPlace();

                // Control place codes 0 to 4 each pick their own text; any other code leaves the
                // previous text in place.
                switch (controlPlace)
                {
                    case 0:
                        ControlPlace.Text = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0068");
                        break;
                    case 2:
                        ControlPlace.Text = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0069");
                        break;
                    case 4:
                        ControlPlace.Text = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0070");
                        break;
                    case 3:
                        ControlPlace.Text = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0071");
                        break;
                    case 1:
                        ControlPlace.Text = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0072");
                        break;
                }
                
                int dir = drive.GetMotorDirection();
                // Directions 0 and 2 have their own texts; any other value, 1 included, uses the
                // third text.
                if (dir == 0)
                {
                    MotorDirection.Text = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0076");
                }
                else if (dir == 2)
                {
                    MotorDirection.Text = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0078");
                }
                else
                {
                    MotorDirection.Text = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0077");
                }

                DataLoggerStatus? dataLoggerStatus = drive.GetDataLoggerStatus();
                // Checks run in priority order: no status gives grey, an error gives red, any
                // buffer triggered or post-triggering gives yellow, then idle gives red and
                // running gives green. A status that matches none of these leaves the LED and
                // tooltip as they were. Example: with no error, buffer 2 PostTrigging and the main
                // state Idle, the LED turns yellow because the trigger check comes first.
                if (!dataLoggerStatus.HasValue)
                {
                    DataLoggerLed.Fill = StatusGreyLed;
                    DataLoggerLed.ToolTip = "";
                }
                else if (dataLoggerStatus.Value.Error)
                {
                    DataLoggerLed.Fill = StatusRedLed;
                    DataLoggerLed.ToolTip = "Error";
                }
                else if (dataLoggerStatus.Value.Buffer1TriggerState == TriggerState.Trigged ||
                          dataLoggerStatus.Value.Buffer1TriggerState == TriggerState.PostTrigging ||
                          dataLoggerStatus.Value.Buffer2TriggerState == TriggerState.Trigged ||
                          dataLoggerStatus.Value.Buffer2TriggerState == TriggerState.PostTrigging)
                {
                    DataLoggerLed.Fill = StatusYellowLed;
                    DataLoggerLed.ToolTip = "Trigged";
                }
                else if (dataLoggerStatus.Value.MainDataLoggerState == MainState.Idle)
                {
                    DataLoggerLed.Fill = StatusRedLed;
                    DataLoggerLed.ToolTip = "Stopped";
                }
                else if (dataLoggerStatus.Value.MainDataLoggerState == MainState.Running)
                {
                    DataLoggerLed.Fill = StatusGreenLed;
                    DataLoggerLed.ToolTip = "Waiting for trigger";
                }

                // LED Ready
                int isReady = drive.GetMotorReady();
                // Values 0 and 1 both show grey; only other values light the ready LED green.
                if (isReady == 0)
                {
                    ReadyLed.Fill = StatusGreyLed;
                }
                else if (isReady == 1)
                {
                    ReadyLed.Fill = StatusGreyLed;
                }
                else
                {
                    ReadyLed.Fill = StatusGreenLed;
                }

                // LED Run
                int isRunning = drive.GetMotorRunning();
                // Same rule as the ready LED: 0 and 1 grey, anything else green.
                if (isRunning == 0)
                {
                    RunLed.Fill = StatusGreyLed;
                }
                else if (isRunning == 1)
                {
                    RunLed.Fill = StatusGreyLed;
                }
                else
                {
                    RunLed.Fill = StatusGreenLed;
                }

                // LED Fault and display of the fault window if necessary
                int isFault = drive.GetFault();
                // A fault value of 2 is the only one that lights the fault LED red. m_faultOn is
                // still false only on the first update that sees the fault, so the diagnostics
                // window is created or brought forward once per fault. This happens only if the
                // main window's setting allows it, the drive is a Neptune model and the drive has
                // a drive window.
                if (isFault == 2)
                {
                    // This branch indexes DriveWindows by the drive argument and only when an
                    // entry for it exists.
                    if (window.ShowFaultDiagnosticsWindow && !m_faultOn && drive.CommunicationSettings.Model == DriveModel.Neptune && window.WindowManager.DriveWindows.ContainsKey(drive))
                    {
                        // Active Fault
                        if (window.WindowManager.DriveWindows[drive].FaultDiagnostics == null)
                        {
                            // Display the window if it does not exist, else we do not care
                            window.WindowManager.DriveWindows[drive].CreateFaultDiagnosticsView();
                            // Settings are applied only to a newly created view, not when an
                            // existing one is brought forward.
                            window.ApplyFaultDiagnosticsSettings();
                        }
                        else
                        {
                            // Else we move the pointer to the window
                            window.WindowManager.DriveWindows[drive].FaultDiagnostics.BringToScreen();
                        }
                    }
                    // Set after the window check, so that check reads the state left by the
                    // previous update.
                    m_faultOn = true;
                    FaultLed.Fill = StatusRedLed;
                }
                else
                {
                    m_faultOn = false;
                    FaultLed.Fill = StatusGreyLed;
                }

                // LED Alarm
                int isAlarm = drive.GetAlarm();
                // As with faults, only the value 2 lights the alarm LED red.
                if (isAlarm == 2)
                {
                    AlarmLed.Fill = StatusRedLed;
                }
                else
                {
                    AlarmLed.Fill = StatusGreyLed;
                }

                //Fault / Alarm Code
                LastFaultOrAlarm.Text = String.Empty;
                // Builds the text in two optional parts, a code part and then a space plus an ID
                // part. Example: code text F12 and ID text 7 give the code prefix plus F12, then a
                // space, the ID prefix and 7. With an empty code text, the result starts with the
                // space.
                if (drive.GetFaultCodeText() != String.Empty)
                    LastFaultOrAlarm.Text += App.Language.GetValueFromLanguageFileByID("lang_text_dct_0336") + drive.GetFaultCodeText();

                if (drive.GetFaultIDText() != String.Empty)
                    LastFaultOrAlarm.Text += " " + App.Language.GetValueFromLanguageFileByID("lang_text_dct_0337") + drive.GetFaultIDText();
            }
            else
            {
                // An offline drive keeps the progress state set above; only a missing drive clears
                // it here.
                if (drive == null)
                {
                    statusProgressbar.IsIndeterminate = false;
                    statusProgresstext.Text = "";
                }

                CommMode.Text = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0080");
                CommModeLed.Fill = StatusGreyLed;
                ControlPlace.Text = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0066");
                MotorDirection.Text = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0075");
                ReadyLed.Fill = StatusGreyLed;
                RunLed.Fill = StatusGreyLed;
                // Clearing the flag also means a later click on the fault area removes the
                // clear-faults menu.
                m_faultOn = false;
                FaultLed.Fill = StatusGreyLed;
                AlarmLed.Fill = StatusGreyLed;
                DataLoggerLed.Fill = StatusGreyLed;
                DataLoggerLed.ToolTip = "";
                LastFaultOrAlarm.Text = "";
            }
            // Makes WPF re-query CanExecute on its commands after every refresh; the error counter
            // is also refreshed here, so it is current even when no event arrived.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();

            //Update ToolTip Error Count Value
            ErrorCounter.Text = EventStorage.ErrorCount.ToString();
        }

        /// <summary>
        /// The menu is decided at click time from m_faultOn: with an active fault the fault
        /// elements get a fresh clear-faults menu, otherwise their menus are removed.
        /// </summary>
        private void DisplayFaultDialog(object sender, MouseButtonEventArgs e)
        {
            if (m_faultOn)
            {
                InitializeFaultContextMenu();
            }
            else
            {
                ClearFaultContextMenu();
            }
        }


        /// <summary>
        /// Click event Report Errors
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void clickEventReportErrors(object sender, MouseButtonEventArgs e)
        {
            //Display the Help page corresponding to Event Report Error
            App.Help.UpdatePage(HelpManager.HelpPages.EventReporting);

            //Only when the is at least one event
            if (EventStorage.Events.Count > 0)
            {
                // The wait cursor covers only the construction of the view and is restored before
                // the modal ShowDialog blocks.
                this.Cursor = System.Windows.Input.Cursors.Wait;

                MainWindow window = System.Windows.Application.Current.MainWindow as MainWindow;
                Window eventReportingView = new RendaNia.EventReporting.EventReportingView(window.Style, null, (XmlDataProvider)window.FindResource("Language"), RendaNia.EventReporting.EventReportingView.EventReportingParent.MAIN, System.Windows.Application.Current.MainWindow.Title);
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                eventReportingView.Owner = System.Windows.Application.Current.MainWindow;
                eventReportingView.ShowDialog();
            }
        }

        private void MI_Click(object sender, RoutedEventArgs e)
        {
            // Acts on StatusDrive as it is when the item is clicked.
            StatusDrive.ClearActiveFaultsFromDrive();
        }

        /// <summary>
        /// A new menu is built on each call, and that one instance is shared by the three fault
        /// elements.
        /// </summary>
        private void InitializeFaultContextMenu()
        {
            ContextMenu contextMenu = new ContextMenu();

            MenuItem ct = new MenuItem();
            ct.Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_fault_0011"); //Clear faults
            ct.IsEnabled = true;
            ct.Click += new RoutedEventHandler(MI_Click);
            contextMenu.Items.Add(ct);

            FaultStatus.ContextMenu = contextMenu;
            LastFaultOrAlarm.ContextMenu = contextMenu;
            FaultLed.ContextMenu = contextMenu;
        }

        /// <summary>
        /// Removes the menu from the same three elements that InitializeFaultContextMenu sets it
        /// on.
        /// </summary>
        private void ClearFaultContextMenu()
        {
            FaultStatus.ContextMenu = null;
            LastFaultOrAlarm.ContextMenu = null;
            FaultLed.ContextMenu = null;
        }
    }
}
