using System;
using System.Windows;
using System.Windows.Threading;
using RENBERA.Services.CLI;
using RendaNia.EventReporting;

namespace App.Drives
{
    /// <summary>
    /// timeout CommandLine Command
    /// </summary>
    public abstract class TimedCommandBase : CLICommandBase
    {
        /// <summary>
        /// Created and started in FillOptionSet, so SetTimeoutOption and OnTimerTick depend on
        /// FillOptionSet having run first.
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// Log file to store the logs in when the tool closes due to a timeout.
        /// </summary>
        protected string OutputPath;

        /// <summary>
        /// Indicates the basic timeout command has been processed.
        /// </summary>
        static private bool timeoutCommandLaunched;

        /// <summary>
        /// Standby timeout
        /// </summary>
        protected int TimeoutSeconds = 9996;

        public TimedCommandBase(string name, string description, string help)
            : base(name, description, help)
        { }
        static public bool TimeoutCommandLaunched
        {
            get => timeoutCommandLaunched;
            set => timeoutCommandLaunched = value;
        }


        /// <summary>
        /// Fills the option set.
        /// </summary>
        protected override void FillOptionSet()
        {
            // The default shown in this help text is read when the option set is filled, so a
            // later -t value does not change it.
            base.AddOption("-t", $"-t: Optional, will set DCT standby time out in seconds. Default {TimeoutSeconds}", SetTimeoutOption);

            // These will add an optional function to store the logs when the tool closes (due to a timeout). Will only save logs if a file is given, so it's not required.
            base.AddOption("-timeoutlogfile", "-timeoutlogfile:  Optional, Store the EDCL (and EventViewer on the Actual Terminal Service computer) logs, when closed due to a timeout.\n" +
                                              "    This option requires the path and filename to the EDCL logfile as argument, where all events are appended, with file-extension '.txt'. \n" +
                                              "    Example for logging: -timeoutlogfile C:\\Logbooks\\RemotehmiDcLogs.txt ", setLogFileOption);

            // The timer starts as soon as the options are registered, before any option is parsed,
            // and runs on the dispatcher of the calling thread.
            timer = new DispatcherTimer();
            timer.Tick += OnTimerTick;
            timer.Interval = new TimeSpan(0, 0, 0, TimeoutSeconds, 0);
            timer.Start();
        }
        private void OnTimerTick(object sender, EventArgs e)
        {
            // Stopped before OnTimeout so a slow shutdown cannot raise a second tick.
            timer.Stop();
            OnTimeout();
        }
        protected void CloseMainWindow()
        {
            DCT.MainWindow mainWindow = Application.Current.MainWindow as DCT.MainWindow;

            if (mainWindow != null)
            {
                WriteOutput(mainWindow.Title);

                mainWindow.Close();
            }
        }
        protected void WriteOutput(string title)
        {
            // Logs are saved only when -timeoutlogfile gave a path; otherwise closing writes
            // nothing.
            if (!string.IsNullOrEmpty(OutputPath))
            {
                this.Debug("Attempt to save EDCL and EventViewer logs to file: " + OutputPath);
                EventStorage.WriteLogFile(true, true, true, OutputPath, title);
            }
        }

        /// <summary>
        /// WriteOutput under the main window's title, which is asked for only when a log file was
        /// given.
        /// </summary>
        protected void WriteOutput()
        {
            if (!string.IsNullOrEmpty(OutputPath))
            {
                WriteOutput(MainWindowTitle());
            }
        }

        private static string MainWindowTitle()
        {
            return Application.Current.MainWindow.Title;
        }

        private void OnTimeout()
        {
            EventStorage.AddAndReport(new DCTEvent("A startup timeout occured.", DCTEvent.EventType.Error));
            CloseMainWindow();
            // Exits with code 0 even though the timeout is logged as an error.
            System.Environment.Exit(0);
        }

        private void SetTimeoutOption(string value)
        {
            // Convert the given Option (string) to an Int
            var parsed = int.TryParse(value, out var seconds);
            if (!parsed || seconds < 0)
            {
                return;
            }
            TimeoutSeconds = seconds;
            // The interval is reset while the timer is stopped, so the countdown restarts from the
            // new value, not from when the options were filled.
            timer.Stop();
            timer.Interval = new TimeSpan(0, 0, 0, TimeoutSeconds, 0);
            // A value of 0 clears this flag, yet
            // the timer is still restarted with a zero interval.
            TimeoutCommandLaunched = TimeoutSeconds != 0 ? true : false;
            timer.Start();
        }

        private void setLogFileOption(string value)
        {
            OutputPath = value;
        }
    }
}
