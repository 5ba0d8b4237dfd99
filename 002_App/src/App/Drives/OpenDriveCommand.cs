using System;
using RENBERA.Services.CLI;

namespace App.Drives
{
    public class OpenDriveCommand : DriveCommandBase
    {
        public OpenDriveCommand()
            : base(Messages.DRIVE_INFO, Messages.DRIVE_INFO_DESCRIPTION, Messages.DRIVE_INFO_USAGE)
        {
        }

        /// <summary>
        /// Profile mode wins: when ProfileName is set, Address and Port are ignored.
        /// </summary>
        protected override void RunCommand()
        {
            MainWindow3 mainWindow;

            // Null if the main window is not a MainWindow3; the later AddDriveTab call would then
            // throw.
            mainWindow = System.Windows.Application.Current.MainWindow as MainWindow3;

            GalbeVan.Drive drive = new GalbeVan.Drive(GalbeVan.DriveProperties.DriveKind.ServiceReference, AppSettings.CommunicationTimeout);

            bool connected;
            if (string.IsNullOrEmpty(ProfileName))
            {
                if (string.IsNullOrEmpty(Address))
                {
                    // Without a profile, an address is the only way to reach the drive, so the
                    // command stops here.
                    throw new ArgumentException(Messages.ADDRESS_MISSING);
                }

                Debug(Messages.CONNECT_ADDRESS, Address, Port);

                drive.CommunicationSettings.CommunicationMode = CommunicationModes.CommunicationMode.Ethernet;
                drive.CommunicationSettings.IPAddress = drive.CommunicationSettings.ParseIPAddress(Address);
                // The raw text is kept next to the parsed address.
                drive.CommunicationSettings.IPAddressText = Address;
                drive.CommunicationSettings.Port = Port;
            }
            else
            {
                Debug(Messages.CONNECT_PROFILE, ProfileName, Host);

                drive.CommunicationSettings.CommunicationMode = CommunicationModes.CommunicationMode.Profile;
                drive.CommunicationSettings.ProfileName = ProfileName;
                drive.CommunicationSettings.Host = Host;
            }

            // The tab is added whether or not the connection succeeded, so the user sees the drive
            // either way.
            connected = drive.Connect();

            mainWindow.AddDriveTab(drive);
            // AddDriveTab must run first so that the window lookup by DriveKey finds an entry.
            mainWindow.WindowManager.Windows[(DriveKey)drive].SideTab.TabMode = DCT.TabItemWithClose.TabModeKind.Online;
            mainWindow.WindowManager.Windows[(DriveKey)drive].OpenDriveWindow(drive);

            if (connected)
            {
                // Live updates start only on a successful connection.
                mainWindow.WindowManager.Windows[(DriveKey)drive].LiveControl.StartLiveUpdate();
                return;
            }

            // On failure the drive is left in its initial online state instead of polling.
            drive.InitializeOnlineState();
        }

    }



    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
