using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalbeVan;

namespace DCT
{
    /// <summary>
    /// The views of the drives: WindowManager holds the DriveWindows of each drive, and the
    /// drive commands of the main window open their views through it.
    /// </summary>
    public class WindowManager
    {
        public WindowManager()
        {
            DriveWindows = new Dictionary<Drive, DriveWindows>();
        }

        public Dictionary<Drive, DriveWindows> DriveWindows { get; private set; }
    }

    public partial class MainWindow
    {
        private WindowManager m_windowManager = new WindowManager();

        public WindowManager WindowManager
        {
            get { return m_windowManager; }
        }

        private DriveWindows CurrentDriveWindows
        {
            get
            {
                Drive drive = GetCurrentDrive();
                DriveWindows windows = null;
                if (drive != null)
                {
                    m_windowManager.DriveWindows.TryGetValue(drive, out windows);
                }
                return windows;
            }
        }

        partial void InitializeViews()
        {
            CommandBindings.Add(new CommandBinding(NewDriveCmd, (s, e) => CreateNewDrive()));
            CommandBindings.Add(new CommandBinding(CommunicationSettingsCmd, (s, e) => CreateCommunication(GetCurrentDrive(), false, this), HasDrive));
            CommandBindings.Add(new CommandBinding(ParameterBrowserCmd, (s, e) => CurrentDriveWindows.CreateParameterBrowserView(), HasDrive));
            CommandBindings.Add(new CommandBinding(MonitorCmd, (s, e) => CurrentDriveWindows.CreateMonitorView(false), HasDrive));
            CommandBindings.Add(new CommandBinding(FaultDiagnosticsCmd, (s, e) => CurrentDriveWindows.CreateFaultDiagnosticsView(), HasDrive));
            CommandBindings.Add(new CommandBinding(DataloggerCmd, (s, e) => CurrentDriveWindows.CreateDataloggerView(null), HasDrive));
            CommandBindings.Add(new CommandBinding(LLPCmd, (s, e) => CurrentDriveWindows.CreateLLPView(GetCurrentDrive()), HasDrive));
            CommandBindings.Add(new CommandBinding(CompareCmd, (s, e) => CurrentDriveWindows.CreateParameterCompareView(), HasDrive));
            CommandBindings.Add(new CommandBinding(OperatingBarCmd, (s, e) => CurrentDriveWindows.ToggleOperatingBar(), HasDrive));
            CommandBindings.Add(new CommandBinding(DriveInfoCmd, (s, e) => ShowDriveInfo(), HasDrive));
            CommandBindings.Add(new CommandBinding(ServiceInfoCmd, (s, e) => ShowServiceInfo(), HasDrive));
        }

        private void HasDrive(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CurrentDriveWindows != null;
        }

        partial void NewDriveTab(ref TabItem tab)
        {
            tab = new TabItemWithClose();
        }

        partial void CreateDriveWindows(Drive drive, TabItem sideTab)
        {
            TabControl driveTabs = (TabControl)sideTab.Content;
            m_windowManager.DriveWindows[drive] = new DriveWindows(drive, driveTabs, DriveArea, (TabItemWithClose)sideTab);
        }

        partial void RemoveDriveWindows(Drive drive)
        {
            DriveWindows windows;
            if (m_windowManager.DriveWindows.TryGetValue(drive, out windows))
            {
                windows.CleanUp();
                m_windowManager.DriveWindows.Remove(drive);
            }
        }

        partial void GetDriveOnline(Drive drive, ref bool online)
        {
            online = drive.IsOnline;
        }

        /// <summary>
        /// A parameter or user set file opens in the parameter browser, a fault file in fault
        /// diagnostics.
        /// </summary>
        partial void ShowOpenedFile(Drive drive, string extension)
        {
            DriveWindows windows = m_windowManager.DriveWindows[drive];
            if (extension == ".dfd")
            {
                windows.CreateFaultDiagnosticsView();
            }
            else
            {
                windows.CreateParameterBrowserView();
            }
        }

        /// <summary>
        /// A monitor file (.dmd) opens in a monitor view of the selected drive.
        /// </summary>
        partial void OpenViewFile(string path, ref bool handled)
        {
            if (Path.GetExtension(path).ToLowerInvariant() == ".dmd" && CurrentDriveWindows != null)
            {
                CurrentDriveWindows.CreateMonitorView(path);
                handled = true;
            }
        }

        partial void StartOnline()
        {
            CreateNewDrive();
        }

        #region Drives

        /// <summary>
        /// A new drive: its communication settings are asked for, then it goes online.
        /// </summary>
        public void CreateNewDrive()
        {
            CreateCommunication(new Drive(DriveProperties.DriveType.Normal), true, this);
        }

        /// <summary>
        /// Shows the communication settings of a drive; a new drive (and the drives chosen with it)
        /// is added to the workspace and goes online.
        /// </summary>
        public void CreateCommunication(Drive drive, bool createNewDrive, Window owner)
        {
            CommunicationSettingsDialog dialog = new CommunicationSettingsDialog(drive, createNewDrive);
            dialog.Owner = owner;
            if (dialog.ShowDialog() == true)
            {
                Drive selected = dialog.GetSelectedDrive();
                if (dialog.IsNewDrive())
                {
                    AddDrive(selected);
                }
                EnterOnline(selected, owner);
                foreach (Drive additional in dialog.GetAdditionalDrives())
                {
                    AddDrive(additional);
                    EnterOnline(additional, owner);
                }
            }
        }

        /// <summary>
        /// Connects a drive and opens its parameter browser.
        /// </summary>
        public void EnterOnline(Drive drive, object sender)
        {
            drive.Connect();
            DriveWindows windows;
            if (drive.IsOnline && m_windowManager.DriveWindows.TryGetValue(drive, out windows) && windows.ParameterBrowser == null)
            {
                windows.CreateParameterBrowserView();
            }
        }

        private void ShowDriveInfo()
        {
            InfoBox box = new InfoBox(GetCurrentDrive());
            box.Owner = this;
            box.ShowDialog();
        }

        private void ShowServiceInfo()
        {
            ServiceInfoView view = new ServiceInfoView(string.Empty, App.GetVersion(), GetCurrentDrive());
            view.Owner = this;
            view.ShowDialog();
        }

        #endregion

    }
}
