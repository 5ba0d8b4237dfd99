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
            GalbeVan.Drive drive = new GalbeVan.Drive(GalbeVan.DriveProperties.DriveType.Servo, AppSettings.CommunicationTimeout);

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

                drive.CommunicationSettings.Media = GalbeVan.CommunicationSettings.CommunicationType.Ethernet;
                drive.CommunicationSettings.IP = Address;
                drive.CommunicationSettings.Port = Port.ToString();
            }
            else
            {
                Debug(Messages.CONNECT_PROFILE, ProfileName, Host);

                // DCT reaches a drive by its address only; it keeps no connection profiles.
                throw new NotSupportedException("DCT has no connection profiles: give the drive's address (-host).");
            }

            connected = drive.TryConnect();

            ShowDrive(drive, connected);
        }

        /// <summary>
        /// The tab is added whether or not the connection succeeded, so the user sees the drive
        /// either way; an online drive goes on in its parameter browser.
        /// </summary>
        private static void ShowDrive(GalbeVan.Drive drive, bool connected)
        {
            DCT.MainWindow mainWindow = System.Windows.Application.Current.MainWindow as DCT.MainWindow;

            mainWindow.AddDrive(drive);
            if (connected)
            {
                mainWindow.EnterOnline(drive, mainWindow);
                return;
            }
            mainWindow.WindowManager.DriveWindows[drive].CreateParameterBrowserView();
        }

    }



    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
