using DCT.TabItemWithClose;
using GalbeVan;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace App.Drives
{
    public class DriveLoadCommand : ExtendedCommandBase
    {
        private bool Compare = false;
        private bool Headless = false;

        private string RENLATORFilePath = string.Empty;
        private Dispatcher Dispatcher;
        private Drive TempDrive;

        #region Constructor

        /// <summary>
        /// CTOR
        /// </summary>
        public DriveLoadCommand() :
        base(StringPool.ReadString(41934), StringPool.ReadString(41969), StringPool.ReadString(42042))
        {
        }

        #endregion

        #region ICLICommand

        /// <summary>
        /// Made protected to make it available in the derived classes
        /// </summary>
        protected override void FillOptionSet()
        {
            base.FillOptionSet();
            AddOption(StringPool.ReadString(40927), StringPool.ReadString(40936), m => RENLATORFilePath = m);
            AddOption(StringPool.ReadString(41106), StringPool.ReadString(41115), m => Compare = m != null);
            AddOption(StringPool.ReadString(41287), StringPool.ReadString(41300), m => Headless = m != null);
        }

        protected override void RunCommand()
        {
            MainWindow3 mw = Application.Current.MainWindow as MainWindow3;

            try
            {
                if (!String.IsNullOrEmpty(RENLATORFilePath))
                {
                    FilePaths.CLIVCGLocation = RENLATORFilePath;
                }

                // An IP address (Prefix) is needed only when no remote host name (Notes) is given;
                // the remote path takes precedence below.
                if (String.IsNullOrEmpty(Notes))
                {
                    if (String.IsNullOrEmpty(Prefix))
                    {
                        throw new ArgumentException("Ip must be specified");
                    }
                }

                if (String.IsNullOrEmpty(Filter))
                {
                    throw new ArgumentException("Cfg must be specified");
                }

                Dispatcher = mw.Dispatcher;

                //
                // create drive and load nickname file if any
                //
                Drive d = new Drive(DriveProperties.DriveKind.DriveGen4, AppSettings.CommunicationTimeout);

                if (Compare)
                {
                    Debug("Comparing to cfg file {0}", Filter);
                }
                else
                {
                    Debug("Just printing cfg file {0}", Filter);
                }

                //If driverName is not set, connect to drive
                if (String.IsNullOrEmpty(Notes))
                {
                    if (String.IsNullOrEmpty(Prefix))
                    {
                        throw new ArgumentException("Either DriveName or IP/BusName must be set");
                    }
                    else
                    {
                        //Connect to Local or EtherNet
                        Debug("Connect To Ip {0}/{1}", Prefix, Limit);
                        d.CommunicationSettings.ConnectionType = CommunicationModes.CommunicationMode.EtherNet;
                        d.CommunicationSettings.ConnectionMedium = d.CommunicationSettings.GetConnectionMedium(Prefix);
                        d.CommunicationSettings.DriveIPAddress = Prefix;
                        d.CommunicationSettings.DrivePort = Limit;
                    }
                }
                else
                {
                    //Connect to Remote
                    Debug("Connect To Remote Drive {0}", Notes, Title);
                    d.CommunicationSettings.ConnectionType = CommunicationModes.CommunicationMode.Remote;
                    d.CommunicationSettings.HostName = Notes;
                    d.CommunicationSettings.DriveBus = Title;
                }

                // Without the compare option the cfg file is the source and must already exist; it
                // is opened as its own drive window, kept in TempDrive, and later compared against
                // the connected drive.
                if (!Compare)
                {
                    if (!File.Exists(Filter))
                    {
                        throw new ArgumentException(string.Format(StringPool.ReadString(40243), Filter));
                    }

                    Debug("Loading Nicknames from file {0}", Filter);
                    TempDrive = mw.OpenDriveFile(Filter);
                }

                // The parameter tree is loaded at startup only in compare mode, where
                // PrintCompareCfgFile saves it from RootGroup; in load mode the values come from
                // the opened file instead.
                d.DontLoadTreeAtStartUp = !Compare;

                // Both handlers are attached before ConnectDeviceAsync so an early connect or
                // disconnect is not missed; each handler detaches both again so they run at most
                // once per drive.
                d.OnConnected += new Drive.ConnectedDelegate(HandleConnected);
                d.OnDisconnected += new Drive.DisconnectedDelegate(HandleDisconnected);

                //
                // Try to connect the drive
                //
                if (d.ConnectDeviceAsync())
                {
                    // The tab is added only after a connection attempt starts, and it gets NoClose
                    // so the user cannot remove the drive while the command runs.
                    mw.AddDriveTab(d);
                    mw.WindowManager.Windows[d].SideTab.TabMode = TabModeKind.NoClose;
                    MainWindow4 wav = mw.WindowManager.Windows[d].GetActiveWindowAndView(d);
                    mw.WindowManager.Windows[d].ActiveView.Activate();
                }
                else
                {
                    // The result is unused; the call is made for its effect on the drive's online
                    // state before the failure is reported.
                    bool dummy = d.InitializeOnlineState();
                    throw new Exception(StringPool.ReadString(41766));
                }
            }
            finally
            {
                // The window title is written out on success and on every thrown argument or
                // connection error.
                WriteOutput(mw.Title);
            }
        }

        private void HandleDisconnected(Drive sender)
        {
            // A disconnect that leaves the drive online is ignored; only a real loss of connection
            // ends the process.
            if (!sender.IsOnline)
            {
                sender.OnConnected -= new Drive.ConnectedDelegate(HandleConnected);
                sender.OnDisconnected -= new Drive.DisconnectedDelegate(HandleDisconnected);

                // Drive events may arrive off the UI thread, so closing the window and exiting the
                // process are queued on the main window's dispatcher.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    CloseMainWindow();
                    Environment.Exit(ConstantPool.ReadInt32(10192));
                }));
            }
        }

        private void HandleConnected(Drive sender)
        {
            sender.OnConnected -= new Drive.ConnectedDelegate(HandleConnected);
            sender.OnDisconnected -= new Drive.DisconnectedDelegate(HandleDisconnected);

            // Compare mode saves the drive's configuration into the cfg file, while the default
            // mode opens the comparison dialog with the values from the file.
            if (!Compare)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    LoadingCompleted(sender);
                }));
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    PrintCompareCfgFile(sender);
                }));
            }
        }

        private void tempDrive_ValuesLoadedToDrive(object sender, Drive e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                //
                // finalize
                //
                CloseMainWindow();
            }));
        }

        // Save the configuration of the connected drive "sender" to the cfg file
        // specified by the "cfg" option and close the main window.
        private void PrintCompareCfgFile(Drive sender)
        {
            MainWindow3 mw = Application.Current.MainWindow as MainWindow3;

            // With no parameter tree nothing is saved and the window stays open.
            if (sender.RootGroup != null)
            {
                Debug("Comparing output to cfg file {0}", Filter);

                DriveSaver saver = new DriveSaver(sender, mw, DriveSaver.SaveFileKind.Cfg, Filter, sender.RootGroup);
                saver.Save();
                CloseMainWindow();
            }
        }

        #endregion

        private void LoadingCompleted(Drive sender)
        {
            MainWindow3 mw = Application.Current.MainWindow as MainWindow3;

            // This is the view of the loaded file
            MainWindow4 TempView = mw.WindowManager.Windows[TempDrive].ActiveView;
            // A drive window without an active view falls back to its main view; the connected
            // drive has no such fallback.
            if (TempView == null)
            {
                TempView = mw.WindowManager.Windows[TempDrive].MainView;
            }

            // This is the view of the connected drive
            MainWindow4 DriveView = mw.WindowManager.Windows[sender].ActiveView;

            // Without both views there is nothing to compare, so the failure is logged and the
            // process exits with its own code.
            if (TempView == null || DriveView == null)
            {
                ErrorLog.LogEvent(new LogEntry(StringPool.ReadString(41837), LogEntry.LogSeverity.Critical));                      // A log needs to be written.
                CloseMainWindow();
                Environment.Exit(ConstantPool.ReadInt32(10156));
            }

            try
            {
                List<Item> TempItemList = TempView.GetAllItems();

                // Subscribed before the dialog opens so that writing values to the drive closes
                // the main window.
                DriveView.ValuesLoadedToDrive += new MainWindow4.DriveEventHandler(tempDrive_ValuesLoadedToDrive);

                DriveCompareWindow wain;
                wain = new DriveCompareWindow(TempDrive, new List<Drive> { sender }, TempItemList, false, Headless);
                wain.Owner = mw;
                // ShowDialog blocks until the dialog closes; Headless is passed on so the dialog
                // can run without user input.
                bool? result = wain.ShowDialog();     // no feedback needed
            }
            catch (Exception exp)
            {
                // Any failure while building or showing the dialog is logged and ends the process
                // with a code distinct from the missing-view case.
                ErrorLog.LogEvent(new LogEntry(exp.Message, LogEntry.LogSeverity.Critical));            // A log needs to be written.
                CloseMainWindow();
                Environment.Exit(ConstantPool.ReadInt32(10168));
            }
        }

    }
}
