/*
 * Private helpers of a live drive view. They start and stop a restore timer through the drive's
 * communication object, and refresh the selection while the drive is online. They put an item
 * group into the tree view, either directly or queued on the tree's dispatcher through an
 * AddItemState that carries the group and this control. One helper also passes this control to the
 * application's main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace App.Drives
{
    public partial class MainWindow4 : LiveUserControlBase, IStreamHolder
    {
        #region private methods

        /// <summary>
        /// Starts a restore timer if the ParameterAndValue items are restored on.
        /// </summary>
        private bool StartParRestoreMonitor()
        {
            // When the version settings name no restore module, nothing is started and a pooled
            // constant gives the result.
            if (drive.CommunicationSettings.VersionSettings.MondeoVersionInfos.ParRestoreOn != null)
            {
                // The timer starts only if this read call reports success; otherwise it stays
                // stopped and a different pooled constant decides the result.
                if (drive.DriveCommunication.ReadRestoreOnFrameworkModules(drive.CommunicationSettings.VersionSettings.MondeoVersionInfos.ParRestoreOn, StringPool.ReadString(1226)))
                {
                    parRestoreTimer.Start();
                    return ConstantPool.ReadInt32(26015) != 0;
                }
                else
                {
                    return ConstantPool.ReadInt32(26019) != 0;
                }
            }
            return ConstantPool.ReadInt32(26023) != 0;
        }

        /// <summary>
        /// Stops the timer.
        /// </summary>
        private void StopParRestoreMonitor()
        {
            if (drive.CommunicationSettings.VersionSettings.MondeoVersionInfos.ParRestoreOn != null)
            {
                // Checking IsEnabled means the closing read is sent only when the timer is
                // running, not when it was never started or is already stopped.
                if (parRestoreTimer.IsEnabled)
                {
                    parRestoreTimer.Stop();

                    drive.DriveCommunication.ReadRestoreOnFrameworkModules(
                        drive.CommunicationSettings.VersionSettings.MondeoVersionInfos.ParRestoreOn,
                        StringPool.ReadString(1223));
                }
            }
        }

        private void RefreshCurrentSelection()
        {
            // only when online
            if (drive.IsOnline)
            {
                // SyncStateForward runs only while the drive is online and auto-load is on; the
                // view mode is set only after it.
                if (autoLoadEnabled)
                {
                    SyncStateForward();

                    currentViewMode = (ViewMode)ConstantPool.ReadInt32(26027);
                }
            }
        }

        /// <summary>
        /// Sets the given item group to display the ParameterAndValue data
        /// </summary>
        private void QueueAddItemGroup(GalbeVan.ItemGroup group)
        {
            AddItemState state = new AddItemState();
            state.group = group;
            state.owner = this;

            // BeginInvoke returns at once, so the group is applied later on the tree's UI thread
            // rather than on the caller's thread.
            DispatcherOperation updateGroupDispatcher = itemTree.Dispatcher.BeginInvoke
            (
                new Action(state.ApplyGroup), new object[ConstantPool.ReadInt32(26031)]
            );
        }
        
        /// <summary>
        /// Puts the given group into the tree view.
        /// </summary>
        private void ShowItemGroup(GalbeVan.ItemGroup group)
        {
            // clear the tree view
            itemTree.Items.Clear();

            // A null group leaves the tree empty after the clear.
            if (group != null)
            {
                GroupTreeItem tv = new GroupTreeItem(group, logger, displayOptions);
                int i = itemTree.Items.Add(tv);
                tv.IsSelected = ConstantPool.ReadInt32(26035) != 0;
                bool focus = tv.Focus();
                // The expand flag is true when the collapse setting, as 1 or 0, equals the pooled
                // constant.
                tv.ExpandLeafGroup(
                (AppSettings.AppConfig.ParameterAndValueOptions.CollapseTWItemsByDefault ? 1 : 0) == ConstantPool.ReadInt32(26039));
            }
        }

        private void NotifyMainWindow()
        {
            // Passes this control to the main window as the selected group.
            var mainWindow = Application.Current.MainWindow as MainWindow3;
            bool found = mainWindow.SetSelectedGroup(this);
        }

        #endregion
    }
}
