/*
 * Connects the DCT tool to a drive over Ethernet from command-line values and puts the result in
 * the main window. RunCommand checks the arguments, builds the drive and subscribes to its status
 * event before connecting. It then hands the drive to the main window. The first status change
 * then decides the rest: going online opens the service info dialog and then closes the main
 * window, and going offline closes the window and ends the process. Every step that touches the
 * window is posted through the dispatcher captured in RunCommand.
 */
using GalbeVan;
using System;
using System.Windows;
using System.Windows.Threading;

namespace App.Drives {
    public class ConnectDriveCommand : ExtendedCommandBase {

        /// <summary>
        /// These two flags record only whether the "adress" and "port" options carried a value; the
        /// values themselves are not kept here.
        /// </summary>
        bool addressOptionGiven;
        bool portOptionGiven;
        /// <summary>
        /// Captured at the start of RunCommand; both status handlers post their window work through
        /// it.
        /// </summary>
        Dispatcher dispatcher;

        public ConnectDriveCommand()
            : base("StartTools", "Starts the DCT_Tools.", "Provides the possibility to connect to a drive per commandline using tcp/ip. You can specify either ipAdresse und Port or the drive number.") { }

        protected override void FillOptionSet() {
            // Calls the base first so the options the base class defines are registered alongside
            // these two.
            base.FillOptionSet();
            this.AddOption("adress", "Ip Adress to connect to.", new Action<string>(OnAddressOption));
            this.AddOption("port", "Port used for connecting.", new Action<string>(OnPortOption));
        }

        protected override void RunCommand() {
            try {

                // At least one of Notes or Prefix must be set; with both empty the command throws
                // before a drive is created, and the finally block still writes the output.
                if (string.IsNullOrEmpty(Notes) && string.IsNullOrEmpty(Prefix)) {
                    throw new ArgumentException("Provide either blade number or ip adress for drive to connect to (/help for more options).");
                }

                // The command runs on the main window's thread; drive events are passed on to it.
                dispatcher = Dispatcher.CurrentDispatcher;

                // The timeout is read from AppSettings here, so a SetCommTimeout command must run
                // earlier for its value to apply to this drive.
                Drive drive = new Drive(DriveProperties.DriveType.Servo, AppSettings.CommunicationTimeout);
                this.Debug("Action=StartTools, DriveArchiveDirectory={0}", Filter);

                // Notes is checked first, so if both Notes and Prefix are set, this branch throws
                // and the IP in Prefix is never used.
                if (!string.IsNullOrEmpty(Notes)) {
                    this.Debug("Drive-Parameters: bN={0}, i={1}", Notes, Title);
                    // DCT reaches a drive by its IP address or serial port; it has no blade
                    // addressing.
                    throw new NotSupportedException("DCT has no blade addressing: give the drive's IP address (-m).");

                } else if (!string.IsNullOrEmpty(Prefix)) {
                    this.Debug("Drive-Parameters: ip={0}, p={1}", Prefix, Limit);
                    drive.CommunicationSettings.Media = CommunicationSettings.CommunicationType.Ethernet;
                    drive.CommunicationSettings.IP = Prefix;
                    drive.CommunicationSettings.Port = Limit.ToString();
                }

                // The first status change is the only one handled: the drive going online, or
                // going offline.
                drive.DriveStatusChanged += this.OnDriveStatusChanged;

                // The handler is attached before connecting so that a status change raised during
                // TryConnect still reaches it.
                if (drive.TryConnect()) {
                    ShowOnline(drive);
                } else {
                    throw new Exception("Failed to connect to drive.");
                }
            } finally {
                // Runs after success and after any of the exceptions above, so output is always
                // written.
                this.WriteOutput();
            }
        }

        /// <summary>
        /// Registers the drive with the main window and switches that window into its online view
        /// for it.
        /// </summary>
        private static void ShowOnline(Drive drive) {
            DCT.MainWindow mainWindow = Application.Current.MainWindow as DCT.MainWindow;
            mainWindow.AddDrive(drive);
            mainWindow.EnterOnline(drive, mainWindow);
        }

        private void OnDriveStatusChanged(Drive drive) {
            if (drive.IsOnline) {
                OnDriveConnected(drive);
            } else {
                OnOnlineStateChanged(drive);
            }
        }

        private void OnOnlineStateChanged(Drive drive) {
            if (!drive.IsOnline) {
                drive.DriveStatusChanged -= this.OnDriveStatusChanged;

                // Runs on the captured dispatcher; CloseAndExit closes the main window and then
                // ends the process with exit code 0.
                this.dispatcher.BeginInvoke(new Action(this.CloseAndExit), new object[] { });
            }
        }

        private void OnDriveConnected(Drive drive) {
            drive.DriveStatusChanged -= this.OnDriveStatusChanged;

            // The dialog is modal, so the main window is closed only after the user dismisses it.
            DispatcherOperation op = dispatcher.BeginInvoke(new Action(() => {

                DCT.ServiceInfoView dlg = new DCT.ServiceInfoView("Initiale Parameter", DCT.App.GetVersion(), drive);
                bool? result = dlg.ShowDialog();
                this.CloseMainWindow();
            }), new object[] { });
        }

        private void OnAddressOption(string value) {
            this.addressOptionGiven = value != null;
        }

        private void OnPortOption(string value) {
            this.portOptionGiven = value != null;
        }

        private void CloseAndExit() {
            this.CloseMainWindow();
            Environment.Exit(0);
        }
    }
}
