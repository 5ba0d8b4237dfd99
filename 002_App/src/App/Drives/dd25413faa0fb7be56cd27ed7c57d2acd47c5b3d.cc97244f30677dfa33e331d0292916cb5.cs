using GalbeVan;
using System;
using System.Windows;
using System.Windows.Threading;
using GalbeVan.DriveProperties;

namespace App.Drives {
    public class ConnectDriveCommand : ExtendedCommandBase {

        bool addressOptionGiven;
        bool portOptionGiven;
        ILogger logger;
        Dispatcher dispatcher;

        public ConnectDriveCommand()
            : base("StartTools", "Starts the DCT_Tools.", "Provides the possibility to connect to a drive per commandline using tcp/ip. You can specify either ipAdresse und Port or the drive number.") { }

        protected override void FillOptionSet() {
            base.FillOptionSet();
            this.AddOption("adress", "Ip Adress to connect to.", new Action<string>(OnAddressOption));
            this.AddOption("port", "Port used for connecting.", new Action<string>(OnPortOption));
        }

        protected override void RunCommand() {
            MainWindow3 mainWindow = Application.Current.MainWindow as MainWindow3;
            this.logger = mainWindow.Logger;

            try {

                // Notes holds the blade number and Prefix the network address. At least one must
                // be given, and the blade number is used first when both are.
                if (string.IsNullOrEmpty(Notes) && string.IsNullOrEmpty(Prefix)) {
                    throw new ArgumentException("Provide either blade number or ip adress for drive to connect to (/help for more options).");
                }

                dispatcher = mainWindow.Dispatcher;

                // The timeout is read here, so SetCommTimeout only takes effect if its option is
                // processed before this command runs.
                Drive drive = new Drive(DriveKind.SM3400, AppSettings.CommunicationTimeout);
                this.Debug("Action=StartTools, DriveArchiveDirectory={0}", Filter);

                if (!string.IsNullOrEmpty(Notes)) {
                    this.Debug("Drive-Parameters: bN={0}, i={1}", Notes, Title);
                    drive.CommunicationSettings.Type = CommunicationModes.CommunicationMode.Blade;
                    drive.CommunicationSettings.BladeNumber = Notes;
                    drive.CommunicationSettings.DriveNumber = Title;

                } else if (!string.IsNullOrEmpty(Prefix)) {
                    this.Debug("Drive-Parameters: ip={0}, p={1}", Prefix, Limit);
                    drive.CommunicationSettings.Type = CommunicationModes.CommunicationMode.TcpIp;
                    drive.CommunicationSettings.Address = drive.CommunicationSettings.ParseAddress(Prefix);
                    drive.CommunicationSettings.TCPIPAddressString = Prefix;
                    drive.CommunicationSettings.TCPPort = Limit;
                }

                // Both handlers remove both subscriptions, so whichever event fires first is the
                // only one handled.
                drive.Connected += this.OnDriveConnected;
                drive.OnlineStateChanged += this.OnOnlineStateChanged;

                if (drive.Connect()) {
                    mainWindow.AddDriveTab(drive);
                    mainWindow.WindowManager.Windows[drive].SideTab.TabMode = DCT.TabItemWithClose.TabModeKind.Pinned;

                    MainWindow4 liveWindow = mainWindow.WindowManager.Windows[drive].OpenLiveView(drive);
                    mainWindow.WindowManager.Windows[drive].StatusBarItems.Refresh();

                } else {
                    // The result of InitializeOnlineState is ignored, and the exception is thrown
                    // either way.
                    bool initialized = drive.InitializeOnlineState();
                    throw new Exception("Failed to connect to drive.");
                }
            } finally {
                // The window title is written out on success and on failure alike.
                this.WriteOutput(mainWindow.Title);
            }
        }

        private void OnOnlineStateChanged(Drive drive) {
            if (!drive.IsOnline) {
                drive.Connected -= this.OnDriveConnected;
                drive.OnlineStateChanged -= this.OnOnlineStateChanged;

                // The close runs through the dispatcher because the event may fire off the UI
                // thread. Environment.Exit then quits the process after the window closes.
                this.dispatcher.BeginInvoke(new Action(this.CloseAndExit), new object[] { });
            }
        }

        private void OnDriveConnected(Drive drive) {
            drive.Connected -= this.OnDriveConnected;
            drive.OnlineStateChanged -= this.OnOnlineStateChanged;

            // The dialog is created on the UI thread, and the main window closes once the dialog
            // returns, whatever the result.
            DispatcherOperation op = dispatcher.BeginInvoke(new Action(() => {

                ExportWindow dlg = new ExportWindow("Initiale Parameter", Application.Current.MainWindow.Title, drive, ConstantPool.ReadInt32(31271) != 0, this.Filter, addressOptionGiven, ConstantPool.ReadInt32(31275) != 0, portOptionGiven, logger);
                bool? result = dlg.ShowDialog();
                this.CloseMainWindow();
            }), new object[] { });
        }

        private void OnAddressOption(string value) {
            // These flags record only that the option was present, not its value.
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
