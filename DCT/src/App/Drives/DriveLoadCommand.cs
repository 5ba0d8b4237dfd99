using GalbeVan;
using RendaNia.EventReporting;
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
            DCT.MainWindow mw = Application.Current.MainWindow as DCT.MainWindow;

            try
            {
                if (!String.IsNullOrEmpty(RENLATORFilePath))
                {
                    GalbeVan.VCX_RENLATOR.PackageManager.CLIVCGLocation = RENLATORFilePath;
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
                Drive d = new Drive(DriveProperties.DriveType.Servo, AppSettings.CommunicationTimeout);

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
                        d.CommunicationSettings.Media = CommunicationSettings.CommunicationType.Ethernet;
                        d.CommunicationSettings.IP = Prefix;
                        d.CommunicationSettings.Port = Limit.ToString();
                    }
                }
                else
                {
                    //Connect to Remote
                    Debug("Connect To Remote Drive {0}", Notes, Title);
                    // DCT reaches a drive by its IP address or serial port; it has no remote
                    // drives by host name and bus.
                    throw new NotSupportedException("DCT has no remote drives: give the drive's IP address (-m).");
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
                    TempDrive = DCT.DriveFileOpener.Open(Filter);
                    mw.AddDrive(TempDrive);
                    mw.WindowManager.DriveWindows[TempDrive].CreateParameterBrowserView();
                }

                // The handler is attached before connecting so the connect or disconnect is not
                // missed; it detaches itself so it runs at most once per drive.
                d.DriveStatusChanged += HandleDriveStatusChanged;

                //
                // Try to connect the drive
                //
                if (d.TryConnect())
                {
                    // The drive's tab and its parameter browser, in which the tree is loaded.
                    mw.AddDrive(d);
                    mw.EnterOnline(d, mw);
                }
                else
                {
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

        private void HandleDriveStatusChanged(Drive sender)
        {
            if (sender.IsOnline)
            {
                HandleConnected(sender);
            }
            else
            {
                HandleDisconnected(sender);
            }
        }

        private void HandleDisconnected(Drive sender)
        {
            // A disconnect that leaves the drive online is ignored; only a real loss of connection
            // ends the process.
            if (!sender.IsOnline)
            {
                sender.DriveStatusChanged -= HandleDriveStatusChanged;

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
            sender.DriveStatusChanged -= HandleDriveStatusChanged;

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
            DCT.MainWindow mw = Application.Current.MainWindow as DCT.MainWindow;

            // With no parameter tree nothing is saved and the window stays open.
            if (sender.RootGroup != null)
            {
                Debug("Comparing output to cfg file {0}", Filter);

                DCT.SaveAs saver = new DCT.SaveAs(mw, DCT.SaveAs.Type.PARAM_DPD, sender.CommunicationSettings.Info, Filter, sender.RootGroup,
                    sender.ConvPairTableStorage, sender.SDTFormatManager, DCT.App.GetVersion());
                saver.Save();
                CloseMainWindow();
            }
        }

        #endregion

        private void LoadingCompleted(Drive sender)
        {
            DCT.MainWindow mw = Application.Current.MainWindow as DCT.MainWindow;

            // This is the view of the loaded file
            DCT.ParameterBrowserView TempView = mw.WindowManager.DriveWindows[TempDrive].ParameterBrowser;

            // This is the view of the connected drive
            DCT.ParameterBrowserView DriveView = mw.WindowManager.DriveWindows[sender].ParameterBrowser;

            // Without both views there is nothing to compare, so the failure is logged and the
            // process exits with its own code.
            if (TempView == null || DriveView == null)
            {
                EventStorage.LogEvent(new DCTEvent(StringPool.ReadString(41837), DCTEvent.EventType.Error));                      // A log needs to be written.
                CloseMainWindow();
                Environment.Exit(ConstantPool.ReadInt32(10156));
            }

            try
            {
                List<Item> TempItemList = TempView.GetAllItems();

                // Subscribed before the dialog opens so that writing values to the drive closes
                // the main window.
                DriveView.ValuesLoadedToDrive += new DCT.ParameterBrowserView.ValuesLoadedEventHandler(tempDrive_ValuesLoadedToDrive);

                DCT.LoadingDrivesView wain;
                wain = new DCT.LoadingDrivesView(TempDrive, new List<Drive> { sender }, TempItemList);
                wain.Owner = mw;
                // ShowDialog blocks until the dialog closes. LoadingDrivesView always shows its
                // progress: the Headless option has no counterpart there.
                bool? result = wain.ShowDialog();     // no feedback needed
            }
            catch (Exception exp)
            {
                // Any failure while building or showing the dialog is logged and ends the process
                // with a code distinct from the missing-view case.
                EventStorage.LogEvent(new DCTEvent(exp.Message, DCTEvent.EventType.Error));            // A log needs to be written.
                CloseMainWindow();
                Environment.Exit(ConstantPool.ReadInt32(10168));
            }
        }

    }
}
