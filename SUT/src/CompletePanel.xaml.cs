/*
 * Shows live progress for a run held in a ProgramDomain and reports how it ended. When the control
 * becomes visible, a DispatcherTimer starts. Each tick copies the overall, file and folder counts
 * and texts from the domain into three progress bars and text boxes, and puts a computed
 * percentage in front of the main window title. Ticks can be held back by a start delay while the
 * domain has not started. Once the domain stops running, the timer stops, the title is restored, a
 * report and a result message may be shown, the exit code is set, and the window either closes or
 * NextViewEvent is raised.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace App
{
    public partial class CompletePanel : UserControl
    {
        /// <summary>
        /// Backs StatusMessage; it is rewritten at construction, by SetStatusMessage, on each tick
        /// that gets past the start delay, and once more when the run ends.
        /// </summary>
        private string patchMessage;

        private ProgramDomain domain;

        private DispatcherTimer statusUpdateTimer;

        /// <summary>
        /// While set and the domain has not started, ticks only add to elapsedMs until startDelayMs
        /// is reached.
        /// </summary>
        private bool waitingForStart;

        /// <summary>
        /// Milliseconds counted toward startDelayMs, one polling interval per held-back tick.
        /// </summary>
        private uint elapsedMs;

        private uint startDelayMs;

        /// <summary>
        /// Used both as the timer interval and as the step added to elapsedMs, so the two stay in
        /// step.
        /// </summary>
        private ushort statusPollingIntervalMs;

        /// <summary>
        /// The window title captured at construction, used as the base of each percentage title and
        /// restored when the run ends.
        /// </summary>
        private string actualTitle;

        /// <summary>
        /// Raised only at the end of a run, when the result message box returns something other
        /// than the close result.
        /// </summary>
        public event NextViewEventHandler NextViewEvent;

        /// <summary>
        /// InitializeComponent must run before SetStatusMessage, because that method writes to the
        /// text boxes declared in the XAML. The title is captured before any tick changes it.
        /// </summary>
        public CompletePanel(ProgramDomain model)
        {
            this.patchMessage = ResourceStrings.Get(3576);
            this.waitingForStart = IntConstants.Get(916) != 0;
            this.startDelayMs = (uint)IntConstants.Get(920);
            this.statusPollingIntervalMs = (ushort)IntConstants.Get(924);
            this.actualTitle = string.Empty;
            InitializeComponent();
            this.SetStatusMessage();
            this.actualTitle = ((MainWindow2)Application.Current.MainWindow).Title;
            this.domain = model;
        }

        /// <summary>
        /// Resets the status message and all three text boxes to translated default texts; later
        /// ticks replace the text box contents with domain values.
        /// </summary>
        public void SetStatusMessage()
        {
            this.patchMessage = AppInfo.ResourceStrings.Translate(ResourceStrings.Get(2972));
            this.overallStatusTextBox.Text = AppInfo.ResourceStrings.Translate(ResourceStrings.Get(3009));
            this.folderNameTextBox.Text = AppInfo.ResourceStrings.Translate(ResourceStrings.Get(3046));
            this.fileStatusTextBox.Text = AppInfo.ResourceStrings.Translate(ResourceStrings.Get(3083));
        }

        private void InitializeTimer()
        {
            // Resets the start-delay state each time a timer is built, so every new timer counts
            // the delay from zero again.
            this.waitingForStart = IntConstants.Get(560) != 0;
            this.elapsedMs = (uint)IntConstants.Get(564);
            this.statusUpdateTimer = new DispatcherTimer();
            // The TimeSpan arguments are days, hours, minutes, seconds and milliseconds; the
            // milliseconds come from statusPollingIntervalMs.
            this.statusUpdateTimer.Interval = new TimeSpan(IntConstants.Get(568), IntConstants.Get(572), IntConstants.Get(576), IntConstants.Get(580), (int)this.statusPollingIntervalMs);
            this.statusUpdateTimer.Tick += statusUpdateTimer_Tick;
            this.statusUpdateTimer.Start();
        }

        /// <summary>
        /// Connecting and Waiting share one branch, and Running has its own. Only the
        /// IsIndeterminate flags of the file and folder bars are written here; a bar value that
        /// matches neither lookup, or any other enum value, changes nothing.
        /// </summary>
        private void ResetProgressBars(ProgressBars progressBar, ProgressbarConstants progressbarConstants)
        {
            switch (progressbarConstants)
            {
                case ProgressbarConstants.Connecting:
                case ProgressbarConstants.Waiting:
                    if ((int)progressBar == IntConstants.Get(584))
                    {
                        this.fileProgressBar.IsIndeterminate = IntConstants.Get(588) != 0;
                    }
                    else if ((int)progressBar == IntConstants.Get(592))
                    {
                        this.folderProgressBar.IsIndeterminate = IntConstants.Get(596) != 0;
                    }
                    break;
                case ProgressbarConstants.Running:
                    if ((int)progressBar == IntConstants.Get(600))
                    {
                        this.fileProgressBar.IsIndeterminate = IntConstants.Get(604) != 0;
                    }
                    else if ((int)progressBar == IntConstants.Get(608))
                    {
                        this.folderProgressBar.IsIndeterminate = IntConstants.Get(612) != 0;
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads no progress state; the result comes from a constant lookup alone.
        /// </summary>
        private bool IsOverallConnecting()
        {
            return IntConstants.Get(616) != 0;
        }

        /// <summary>
        /// Gives one result only when FileTotal and FileCount both equal their looked-up values and
        /// FilePending is set; every other case falls through to the second lookup.
        /// </summary>
        private bool IsFileConnecting()
        {
            if (this.domain.Progress.FileTotal == IntConstants.GetLong(620))
            {
                if (this.domain.Progress.FileCount == IntConstants.GetLong(628))
                {
                    if (this.domain.Progress.FilePending)
                    {
                        return IntConstants.Get(636) != 0;
                    }
                }
            }
            return IntConstants.Get(640) != 0;
        }

        /// <summary>
        /// Same test as IsFileConnecting, applied to the folder total, count and pending flag.
        /// </summary>
        private bool IsFolderConnecting()
        {
            if (this.domain.Progress.FolderTotal == IntConstants.GetLong(644))
            {
                if (this.domain.Progress.FolderCount == IntConstants.GetLong(652))
                {
                    if (this.domain.Progress.FolderPending)
                    {
                        return IntConstants.Get(660) != 0;
                    }
                }
            }
            return IntConstants.Get(664) != 0;
        }

        /// <summary>
        /// Sets the maximum, minimum and value of each of the three bars from lookups, before the
        /// first tick fills them from the domain.
        /// </summary>
        private void Init()
        {
            this.overallProgressBar.Maximum = IntConstants.GetLong(668);
            this.overallProgressBar.Minimum = IntConstants.GetLong(676);
            this.overallProgressBar.Value = IntConstants.GetLong(684);
            this.folderProgressBar.Maximum = IntConstants.GetLong(692);
            this.folderProgressBar.Minimum = IntConstants.GetLong(700);
            this.folderProgressBar.Value = IntConstants.GetLong(708);
            this.fileProgressBar.Maximum = IntConstants.GetLong(716);
            this.fileProgressBar.Minimum = IntConstants.GetLong(724);
            this.fileProgressBar.Value = IntConstants.GetLong(732);
        }

        /// <summary>
        /// Runs on every visibility change, not only the first one. When the panel becomes visible
        /// and no timer is running, it creates and starts a new timer, and then resets all three bars.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && (this.statusUpdateTimer == null || !this.statusUpdateTimer.IsEnabled))
            {
                InitializeTimer();
                Init();
            }
        }

        private void statusUpdateTimer_Tick(object sender, EventArgs e)
        {
            if (((MainWindow2)Application.Current.MainWindow).ShowDetailedProgress)
            {
                this.fileProgressBar.Visibility = (Visibility)IntConstants.Get(740);
                this.fileStatusTextBox.Visibility = (Visibility)IntConstants.Get(744);
                this.folderProgressBar.Visibility = (Visibility)IntConstants.Get(748);
                this.folderNameTextBox.Visibility = (Visibility)IntConstants.Get(752);
            }
            // If the domain has started, the delay is skipped. Otherwise, starting from zero with
            // a 250 ms interval and a 1000 ms delay, ticks one to three return early. The fourth
            // reaches 1000, which is not below 1000, so it goes on.
            if (!this.domain.IsStarted && this.waitingForStart)
            {
                this.elapsedMs += this.statusPollingIntervalMs;
                if (this.elapsedMs < this.startDelayMs)
                {
                    return;
                }
            }
            // Whether later ticks wait again depends on this lookup.
            this.waitingForStart = IntConstants.Get(756) != 0;
            // The division is done in double, so a zero TotalCount does not throw. For example, 30
            // of 120 gives 0.25 times the looked-up scale, and the uint cast truncates the result.
            uint num = (uint)((double)this.domain.ProcessedCount / (double)this.domain.TotalCount * IntConstants.GetLong(760));
            // Caps the computed value at a looked-up ceiling before it is shown.
            if (num > (uint)IntConstants.Get(768))
            {
                num = (uint)IntConstants.Get(772);
            }
            // The same percentage text is used in the status message and in the window title
            // below.
            string text = string.Concat(num, ResourceStrings.Get(3120), AppInfo.ResourceStrings.Translate(ResourceStrings.Get(3125)));
            this.patchMessage = string.Concat(AppInfo.ResourceStrings.Translate(ResourceStrings.Get(3162)), ResourceStrings.Get(3199), this.domain.CurrentStep, ResourceStrings.Get(3204), text);
            ((MainWindow2)Application.Current.MainWindow).Title = string.Concat(text, ResourceStrings.Get(3209), this.actualTitle);
            this.overallStatusTextBox.Text = this.domain.OverallStatus;
            // Each of the three bars follows one pattern: a connecting state resets its
            // indeterminate flag, and otherwise the bar takes its maximum and value from the
            // domain.
            if (this.OverallProgressBarConnecting)
            {
                ResetProgressBars((ProgressBars)IntConstants.Get(800), (ProgressbarConstants)IntConstants.Get(804));
            }
            else
            {
                ResetProgressBars((ProgressBars)IntConstants.Get(808), (ProgressbarConstants)IntConstants.Get(812));
                this.overallProgressBar.Maximum = (double)this.domain.TotalCount;
                this.overallProgressBar.Value = (double)this.domain.ProcessedCount;
            }
            this.fileStatusTextBox.Text = this.domain.Progress.FileText;
            if (this.FileProgressBarConnecting)
            {
                ResetProgressBars((ProgressBars)IntConstants.Get(816), (ProgressbarConstants)IntConstants.Get(820));
            }
            else
            {
                ResetProgressBars((ProgressBars)IntConstants.Get(824), (ProgressbarConstants)IntConstants.Get(828));
                this.fileProgressBar.Maximum = (double)this.domain.Progress.FileTotal;
                this.fileProgressBar.Value = (double)this.domain.Progress.FileCount;
            }
            this.folderNameTextBox.Text = this.domain.Progress.FolderText;
            if (this.FolderProgressBarConnecting)
            {
                ResetProgressBars((ProgressBars)IntConstants.Get(832), (ProgressbarConstants)IntConstants.Get(836));
            }
            else
            {
                ResetProgressBars((ProgressBars)IntConstants.Get(840), (ProgressbarConstants)IntConstants.Get(844));
                this.folderProgressBar.Maximum = (double)this.domain.Progress.FolderTotal;
                this.folderProgressBar.Value = (double)this.domain.Progress.FolderCount;
            }
            // The code below runs once, on the first tick after the domain stops running, because
            // the timer is stopped right away.
            if (this.domain.IsRunning)
            {
                return;
            }
            // Stopped before any dialog opens, because MessageBox.Show runs a nested dispatcher
            // loop in which a running timer would tick again.
            this.statusUpdateTimer.Stop();
            MainWindow2 window = (MainWindow2)Application.Current.MainWindow;
            window.Title = this.actualTitle;
            string textMessage = string.Empty;
            string captionMessage = string.Empty;
            MessageBoxImage icon = (MessageBoxImage)IntConstants.Get(848);
            MessageBoxButton button;
            // The report is shown only when its text is not empty. An exception is written to the
            // console, so the rest of the completion still runs.
            if (window.ReportText != string.Empty)
            {
                try
                {
                    Dialogs.ShowReport(IntConstants.Get(852) != 0, IntConstants.Get(856) != 0, IntConstants.Get(860) != 0, window.ReportText, this.actualTitle);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ResourceStrings.Get(3216) + ex.Message);
                }
            }
            // On failure, the message box text joins the translated failure text and the domain's
            // ErrorMessage on separate lines.
            if (!this.domain.Succeeded)
            {
                AppInfo.ExitCode = IntConstants.Get(864);
                this.patchMessage = AppInfo.ResourceStrings.Translate(ResourceStrings.Get(3269));
                textMessage = AppInfo.ResourceStrings.Translate(ResourceStrings.Get(3269)) + Environment.NewLine + this.domain.ErrorMessage;
                Dialogs.Log(new ErrorInfo(ResourceStrings.Get(3306), (ErrorInfo.Level)IntConstants.Get(868)));
                captionMessage = AppInfo.ResourceStrings.Translate(ResourceStrings.Get(3349));
                icon = (MessageBoxImage)IntConstants.Get(872);
                button = (MessageBoxButton)IntConstants.Get(876);
            }
            else
            {
                // On success, all three bars are forced to full, even if the last counts read from
                // the domain fell short.
                this.overallProgressBar.Value = this.overallProgressBar.Maximum;
                this.folderProgressBar.Value = this.folderProgressBar.Maximum;
                this.fileProgressBar.Value = this.fileProgressBar.Maximum;
                AppInfo.ExitCode = IntConstants.Get(880);
                this.patchMessage = (textMessage = AppInfo.ResourceStrings.Translate(ResourceStrings.Get(3386)));
                Dialogs.Log(new ErrorInfo(ResourceStrings.Get(3423), (ErrorInfo.Level)IntConstants.Get(884)));
                captionMessage = AppInfo.ResourceStrings.Translate(ResourceStrings.Get(3476));
                icon = (MessageBoxImage)IntConstants.Get(888);
                button = (MessageBoxButton)IntConstants.Get(892);
            }
            // Finish is called on both outcomes, before the window closes or the message box
            // opens.
            this.domain.Finish();
            // AutoClose closes the window whatever the outcome and shows no message box;
            // CloseOnSuccess does so only when the run succeeded.
            if (window.AutoClose)
            {
                window.Close();
            }
            else
            {
                if (this.domain.Succeeded)
                {
                    if (window.CloseOnSuccess)
                    {
                        window.Close();
                        return;
                    }
                }
                MessageBoxResult messageBoxResult = MessageBox.Show(Application.Current.MainWindow, textMessage, captionMessage, button, icon);
                // The button result decides between closing the window and moving to the next
                // view.
                if ((int)messageBoxResult == IntConstants.Get(896))
                {
                    window.Close();
                }
                else if (this.NextViewEvent != null)
                {
                    this.NextViewEvent();
                }
            }
        }

        /// <summary>
        /// Read by other code for the current human-readable status; it holds the last message set
        /// here.
        /// </summary>
        public string StatusMessage
        {
            get
            {
                return this.patchMessage;
            }
        }

        /// <summary>
        /// These three properties run their check again on each read, so each tick sees the current
        /// domain state.
        /// </summary>
        private bool OverallProgressBarConnecting
        {
            get
            {
                return IsOverallConnecting();
            }
        }

        private bool FileProgressBarConnecting
        {
            get
            {
                return IsFileConnecting();
            }
        }

        private bool FolderProgressBarConnecting
        {
            get
            {
                return IsFolderConnecting();
            }
        }

        /// <summary>
        /// Values are cast from looked-up ints in the tick handler; ResetProgressBars treats
        /// Connecting and Waiting alike.
        /// </summary>
        private enum ProgressbarConstants
        {
            Connecting = 0,
            Waiting = 1,
            Running = 2,
        }

        /// <summary>
        /// Cast to int in ResetProgressBars and compared against lookups, not against these names.
        /// </summary>
        private enum ProgressBars
        {
            OverallProgress = 0,
            FileProgress = 1,
            FolderProgress = 2,
        }
    }
}
