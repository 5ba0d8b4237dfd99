/*
 * Opens a drive window from a launch-parameter project file. RunCommand checks the argument count,
 * loads the project file, reads the selected device's serial number from its parameters and
 * deletes the file. LoadDDW then builds an Ethernet servo drive for that serial number.
 * OpenConnection scans the network for the drive, and ShowDrive adds it to the main window, going
 * online only when the scan found a match. The serial number is held in a field between these
 * steps, so RunCommand must run first.
 */
using DCT;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using DeviceScan;
using GalbeVan;
using RENBERA.Services.CLI;

namespace App.Drives
{
    public class OpenDriveCommand2 : CLICommandBase
    {
        /// <summary>
        /// ShowDrive compares this constant with its own value, so OpenedFromTCI is always set to
        /// true.
        /// </summary>
        private const string SOURCE_PORT_NUMBER = "65381";
        /// <summary>
        /// Sent as the drive's product code and written to the debug log; the value is the literal
        /// text shown.
        /// </summary>
        private const string PRODUCT_CODE = "PRODUCT_CODE";
        private string file_param = null;
        /// <summary>
        /// Serial number found in the project file. It stays null when no selected device has the
        /// serial parameter, and then OpenConnection returns false at once.
        /// </summary>
        private string TCI_Device = null;

        /// <summary>
        /// How long the Ethernet scan looks for the drive, as long as the scan view scans.
        /// </summary>
        private const int SCAN_TIME_MS = 10000;

        public OpenDriveCommand2()
            : base("TCILoadSettings", "Opens a Device Control window via TCI launch parameters",
              "Loads a Motion Control Window when the DCL.exe is opened with TCI launch parameters."
             )
        {
        }

        protected override void FillOptionSet()
        {
        }

        protected override void RunCommand()
        {
            var argCount = AppSettings.CommandLineArgs.Count;
            // Any count other than exactly 15 stops the command after a debug message, before the
            // file is read or deleted.
            if (argCount != 15)
            {
                Debug("Invalid arguments");
                return;
            }

            // Takes the argument that is not the command name as the project file path.
            file_param = AppSettings.CommandLineArgs.SingleOrDefault(x => x != "TCILoadSettings");

            var filepar = new ProjectFileLoader(file_param);
            var tcistubvernnum = filepar.Load();

            // A null result from Load means the file could not be loaded; the reason is logged and
            // no window opens.
            if (tcistubvernnum == null)
            {
                Debug(filepar.ErrorMessage);
                return;
            }

            // Searches the selected devices of every subsystem for the serial-number parameter and
            // keeps the first value found, or null if there is none.
            TCI_Device = tcistubvernnum.SubsystemList.SelectMany(s => s.DeviceList, (sys, deviceItem) => new { sys, deviceItem })
                .Where(t => t.deviceItem.IsSelected == true).SelectMany(t => t.deviceItem.ParameterList, (t, param) => new { t, param })
                .Where(p => p.param.Name == "LS_CMD_SD_Number__EVP_Serial_#_").Select(p => p.param.Value).FirstOrDefault();

            // The project file is removed once read, whether or not a serial number was found.
            if (System.IO.File.Exists(file_param))
            {
                System.IO.File.Delete(file_param);
            }

            LoadDDW();
        }

        private void LoadDDW()
        {
            var drive = new Drive(DriveProperties.DriveType.Servo, AppSettings.CommunicationTimeout);
            var conn = "connection, port properties: ";

            Debug(conn, TCI_Device, PRODUCT_CODE);

            drive.CommunicationSettings.Media = CommunicationSettings.CommunicationType.Ethernet;
            drive.CommunicationSettings.SerialNumber = TCI_Device;
            drive.CommunicationSettings.ProductCode = PRODUCT_CODE;

            bool success = OpenConnection(drive);
            if (!success)
            {
                var message = "connection failed, port properties: ";
                Debug(message, TCI_Device, PRODUCT_CODE);
            }
            ShowDrive(drive, success);
        }

        /// <summary>
        /// The drive is addressed by its serial number: each drive an Ethernet scan finds is
        /// connected to in turn until one identifies with that number, which stays connected.
        /// </summary>
        private static bool OpenConnection(Drive drive)
        {
            if (string.IsNullOrEmpty(drive.CommunicationSettings.SerialNumber))
            {
                return false;
            }

            // A 4-byte pointer means a 32-bit process, which needs the x86 scanner.
            Scanner scanner = IntPtr.Size == 4 ? (Scanner)new Scanner_x86() : new Scanner_x64();
            List<EthernetHMIScannerNotificationMessage> found = new List<EthernetHMIScannerNotificationMessage>();
            // The event may fire while the loop below reads the list, so both the handler and the
            // loop lock it.
            scanner.NewMessage += message => { lock (found) { found.Add(message); } };
            scanner.SetBrandIDFactoryScanSetting(new List<string> { "0", "1" });
            scanner.StartScanner();
            try
            {
                DateTime end = DateTime.Now.AddMilliseconds(SCAN_TIME_MS);
                // Index of the next unread message. Messages are tried in arrival order, and a
                // drive reported twice is tried twice.
                int next = 0;
                // The deadline is checked only between candidates, so a slow TryConnect can run
                // past the 10 s.
                while (DateTime.Now < end)
                {
                    EthernetHMIScannerNotificationMessage message = null;
                    lock (found)
                    {
                        if (next < found.Count)
                        {
                            message = found[next++];
                        }
                    }
                    if (message == null)
                    {
                        // Polls every 50 ms while no new message has arrived.
                        Thread.Sleep(50);
                        continue;
                    }
                    drive.CommunicationSettings.IP = message.IpAddress;
                    drive.CommunicationSettings.Port = message.Port.ToString();
                    if (drive.TryConnect())
                    {
                        if (drive.CommunicationSettings.Info.SerialNumber == drive.CommunicationSettings.SerialNumber)
                        {
                            return true;
                        }
                        // A drive with another serial number is disconnected before the next one
                        // is tried.
                        drive.GoOffline();
                    }
                }
                return false;
            }
            finally
            {
                // Closes the scanner on every exit, including the successful return.
                scanner.Close();
            }
        }

        /// <summary>
        /// The drive's tab is added whether or not the connection succeeded, so a failed
        /// connection still shows a window; the error message tells why.
        /// </summary>
        private void ShowDrive(Drive drive, bool success)
        {
            var mainWindow = System.Windows.Application.Current.MainWindow as DCT.MainWindow;

            mainWindow.OpenedFromTCI = SOURCE_PORT_NUMBER == "65381" ? true : false;

            // A missing serial number only records an error message; the drive is still shown.
            if (string.IsNullOrEmpty(TCI_Device))
            {
                mainWindow.TCIErrorMessage = DCT.App.Language.GetValueFromLanguageFileByID("TCI_No_Device");
            }

            mainWindow.AddDrive(drive);

            if (success)
            {
                // Only a drive whose serial number matched is taken online.
                mainWindow.EnterOnline(drive, mainWindow);
            }
            else
            {
                // Looks up the window by this drive, so AddDrive above must run first.
                mainWindow.WindowManager.DriveWindows[drive].CreateParameterBrowserView();
                mainWindow.TCIErrorMessage = DCT.App.Language.GetValueFromLanguageFileByID("TCI_No_Device");
            }
        }
    }
}
