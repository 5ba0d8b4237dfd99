using DCT;
using System.Linq;
using System.IO;
using GalbeVan;
using RENBERA.Services.CLI;

namespace App.Drives
{
    public class OpenDriveCommand2 : CLICommandBase
    {
        private const string SOURCE_PORT_NUMBER = "65381";
        private const string PRODUCT_CODE = "PRODUCT_CODE";
        private string file_param = null;
        private string TCI_Device = null;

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
            // Exactly 15 launch arguments are required; any other count logs and returns without
            // opening a window.
            if (argCount != 15)
            {
                Debug("Invalid arguments");
                return;
            }

            // SingleOrDefault throws if more than one argument differs from the command name, and
            // yields null if none does; with 15 arguments required, duplicates of the command name
            // are expected.
            file_param = AppSettings.CommandLineArgs.SingleOrDefault(x => x != "TCILoadSettings");

            var filepar = new ProjectFileLoader(file_param);
            var tcistubvernnum = filepar.Load();

            if (tcistubvernnum == null)
            {
                Debug(filepar.ErrorMessage);
                return;
            }

            var mainWindow = System.Windows.Application.Current.MainWindow as MainWindow3;

            mainWindow.OpenedFromTCI = SOURCE_PORT_NUMBER == "65381" ? true : false;


            // Takes the serial-number parameter value from the first selected device across all
            // subsystems; null when no selected device carries that parameter.
            TCI_Device = tcistubvernnum.SubsystemList.SelectMany(s => s.DeviceList, (sys, deviceItem) => new { sys, deviceItem })
                .Where(t => t.deviceItem.IsSelected == true).SelectMany(t => t.deviceItem.ParameterList, (t, param) => new { t, param })
                .Where(p => p.param.Name == "LS_CMD_SD_Number__EVP_Serial_#_").Select(p => p.param.Value).FirstOrDefault();

            // A missing serial number only records an error message; execution still continues to
            // delete the file and attempt the connection.
            if (string.IsNullOrEmpty(TCI_Device))
            {
                mainWindow.TCIErrorMessage = AppSettings.MessageCatalog.Get("TCI_No_Device");
            }

            // The settings file is deleted once read, so the same launch parameters cannot be
            // replayed.
            if (System.IO.File.Exists(file_param))
            {
                System.IO.File.Delete(file_param);
            }

            LoadDDW(mainWindow);
        }

        private void LoadDDW(MainWindow3 mainWindow)
        {
            var drive = new Drive(DriveProperties.DriveKind.Drive, AppSettings.CommunicationTimeout);
            var conn = "connection, port properties: ";

            Debug(conn, TCI_Device, PRODUCT_CODE);

            drive.CommunicationSettings.ConnectionType = CommunicationModes.CommunicationMode.Ethernet;
            drive.CommunicationSettings.SerialNumber = TCI_Device;
            drive.CommunicationSettings.ProductCode = PRODUCT_CODE;

            bool success = drive.OpenConnection();
            // The tab and dialog are added whether or not the connection succeeded, so a failed
            // connection still shows a window.
            mainWindow.AddDriveTab(drive);
            // TabModeKind.None is set on the side tab of this drive's window.
            mainWindow.WindowManager.Windows[drive].SideTab.TabMode = TabItemWithClose.TabModeKind.None;

            MainWindow4 dialog = mainWindow.WindowManager.Windows[drive].AddDialog(drive);

            if (success)
            {
                mainWindow.WindowManager.Windows[drive].TabManager.ActivateDefaultTab();
            }
            else
            {
                var ok = drive.InitializeOnlineState();
                var message = "connection failed, port properties: ";
                Debug(message, TCI_Device, PRODUCT_CODE);
                mainWindow.TCIErrorMessage = AppSettings.MessageCatalog.Get("TCI_No_Device");
            }
        }
    }
}
