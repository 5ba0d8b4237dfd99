/*
 * Shows a drive's information as a tree in a window. The constructor stores the drive and adds one
 * DriveInfoTreeItem for the drive info root, having DriveInfoBuilder create that root first if it
 * is missing. On load, drives of one pooled type get a background thread that refreshes the drive
 * through DriveInfoBuilder in an endless loop with a pooled sleep. The tree is not touched
 * directly; items update through their nodes' PropertyChanged events. Closing the window aborts
 * the thread, and the copy button puts a text form of the drive info on the clipboard.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading;

namespace App.Drives
{
    /// <summary>
    /// Interaction logic for DriveInfoWindow.xaml
    /// </summary>
    public partial class DriveInfoWindow : Window
    {
        /// <summary>
        /// Stays null unless StartMonitorIfNeeded matched the drive type.
        /// </summary>
        Thread monitorThread;
        GalbeVan.Drive drive;
        #region Constructor
      
        public DriveInfoWindow(GalbeVan.Drive selectedDrive)
        {
            // Returning here skips InitializeComponent, leaving drive null and no controls
            // created.
            if (selectedDrive == null)
            {
                return;
            }

            drive = selectedDrive;

            InitializeComponent();

            InitializeContent();

        }

        private void InitializeContent()
        {
            Icon = ImageLoader.LoadImage(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringPool.ReadString(2341)));
            logoImage.Source = ImageLoader.LoadImage(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringPool.ReadString(2341)));
            Title = titleTextBlock.Text = AppSettings.MessageCatalog.Translate(StringPool.ReadString(43930));
            closeButton.Content = AppSettings.MessageCatalog.Translate(StringPool.ReadString(5750));
            copyButton.Content = AppSettings.MessageCatalog.Translate(StringPool.ReadString(58377));
            // The root is built once on demand and reused when the window is opened again.
            if (drive.CommunicationSettings.CommunicationDriveInfos.Root == null)
            {
                DriveInfoBuilder.UpdateDriveInfo(drive);
            }

            // The item's constructor builds the whole subtree under the root.
            int index = driveTree.Items.Add(new DriveInfoTreeItem(drive.CommunicationSettings.CommunicationDriveInfos.Root));
        }

        #endregion
        #region Workers

        /// <summary>
        /// Runs on monitorThread and does work only if the drive is online when it starts. If the
        /// mode matches a pooled value it does one refresh with its own pooled flag, then loops
        /// until the thread is aborted.
        /// </summary>
        private void MonitorDriveInfo()
        {
            if (drive != null)
            {
                if (drive.IsOnline)
                {
                    if (drive.Mode == ConstantPool.ReadInt32(15492))
                    {
                        ApplyDriveState(drive, ConstantPool.ReadInt32(15496) != 0);
                    }

                    while (true)
                    {
                        ApplyDriveState(drive, ConstantPool.ReadInt32(15500) != 0);
                        Thread.Sleep(ConstantPool.ReadInt32(15504));
                    }
                    
                }
            }
        }

        #region Utils

        /// <summary>
        /// Depth-first search of all top-level items; returns the first item whose node is the same
        /// instance as groupNode, or null.
        /// </summary>
        private DriveInfoTreeItem FindTreeItem(GroupNode2 groupNode)
        {
            for (int i = ConstantPool.ReadInt32(15508); i < driveTree.Items.Count; i += ConstantPool.ReadInt32(15512))
            {
                DriveInfoTreeItem found = FindTreeItem(driveTree.Items[i] as DriveInfoTreeItem, groupNode);

                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Matching uses reference equality, not Equals. Children that are not DriveInfoTreeItem
        /// become null through the as cast and are skipped.
        /// </summary>
        private DriveInfoTreeItem FindTreeItem(DriveInfoTreeItem treeItem, GroupNode2 groupNode)
        {
            if (treeItem != null)
            {
                if (object.ReferenceEquals(treeItem.Node, groupNode))
                {
                    return treeItem;
                }
                else
                {
                    for (int i = ConstantPool.ReadInt32(15516); i < treeItem.Items.Count; i += ConstantPool.ReadInt32(15520))
                    {
                        DriveInfoTreeItem found = FindTreeItem(treeItem.Items[i] as DriveInfoTreeItem, groupNode);

                        if (found != null)
                        {
                            return found;
                        }
                    }
                }

            }
            return null;
        }
    
        #endregion

        #endregion

        #region Getter

        /// <summary>
        /// Passes the refresh flag straight to DriveInfoBuilder; the UI updates only through the
        /// node events that call raises.
        /// </summary>
        public void ApplyDriveState(GalbeVan.Drive targetDrive, bool refresh)
        {
            DriveInfoBuilder.RefreshDrive(targetDrive, refresh);
        }

        #endregion

        public void StartMonitorIfNeeded()
        {
            // The drive type enum is compared as an int against a pooled value.
            if ((int)drive.DriveProperties.Type == ConstantPool.ReadInt32(15524))
            {
                monitorThread = new Thread(MonitorDriveInfo);
                monitorThread.Start();

            }                            
        }

        public void StopMonitor()
        {
            // The lock only serializes StopMonitor calls on this window; StartMonitorIfNeeded does
            // not take it.
            lock (this)
            {
                if (monitorThread != null)
                {
                    // Abort raises ThreadAbortException inside the loop, also interrupting
                    // Thread.Sleep.
                    monitorThread.Abort();
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StartMonitorIfNeeded();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            StopMonitor();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            // Clone returns a string here, so its text form is what reaches the clipboard.
            string driveInfoText = drive.CommunicationSettings.CommunicationDriveInfos.Clone();

            Clipboard.SetText(driveInfoText);
        }

        public bool DriveInfoReady
        {
            get
            {
                return drive.CommunicationSettings.CommunicationDriveInfos.Ready;
            }
        }

        private delegate void PollHandler();
    }
}
