/*
 * Supports the parameter list of a drive view. It uploads edited items to the drive, with an
 * optional confirmation dialog. It forwards key presses on the list to the DriveCommands control
 * inside the selected row. It rebuilds the list's context menu each time it opens. Each menu
 * builder reads the shared drive, SelectedListViewItems and localizer, creates RoutedCommands and
 * registers their handlers in this control's CommandBindings, so an item's command always has a
 * binding that resolves it.
 */
namespace App.Drives
{
    #region

    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using GalbeVan;

    #endregion

    /// <summary>
    /// Interaction logic for MainWindow4.xaml
    /// </summary>
    public partial class MainWindow4 : LiveUserControlBase, IStreamHolder
    {
        /// <summary>
        /// Marks the drive's file as modified from a pooled flag and applies the items' module
        /// attributes to the root group. Only then does it decide whether to upload. The upload
        /// path continues only when the drive type equals a pooled value and the drive is online.
        /// Otherwise it returns with the attributes applied.
        /// </summary>
        private void UploadSelectedItems(List<Item> items)
        {
            var mainWindow = Application.Current.MainWindow as MainWindow3;
            drive.DriveProperties.FileModified = ConstantPool.ReadInt32(27975) != 0;
            ApplyModuleAttributes(items, drive.RootGroup);
            if ((int)drive.DriveProperties.Type != ConstantPool.ReadInt32(27979) || !drive.IsOnline)
            {
                return;
            }

            // The default result comes from a pooled value and is replaced only when the
            // auto-upload confirmation option is on. With the option off, the pooled default alone
            // picks the branch below.
            var result = (MessageBoxResult)ConstantPool.ReadInt32(27983);
            if (AppSettings.AppConfig.AppOptions.ConfirmAutoUpload)
            {
                var dialog = new ConfirmDialog(
                    mainWindow,
                    AppSettings.MessageCatalog.LookupText(StringPool.ReadString(23096)),
                    AppSettings.MessageCatalog.LookupText(StringPool.ReadString(82135)));
                result = dialog.ShowDialogResult();
            }

            // A result equal to this pooled value opens the items dialog and stops there. Any
            // other result runs SyncStateForward and then SetStateNone. The state is forwarded
            // before it is cleared.
            if ((int)result == ConstantPool.ReadInt32(27987))
            {
                ShowItemsDialog(items);
                return;
            }

            SyncStateForward();
            SetStateNone();
        }

        private void listParam_KeyDown(object sender, KeyEventArgs e)
        {
            // Only a key equal to this pooled value, or one that IsDigitKey accepts, goes on.
            // Every other key returns without being marked handled.
            if ((int)e.Key != ConstantPool.ReadInt32(27991) && !IsDigitKey(e))
            {
                return;
            }

            // A second pooled key value sets Handled from a pooled flag before forwarding, so that
            // key's routing past the list depends on that flag.
            if ((int)e.Key == ConstantPool.ReadInt32(27995))
            {
                e.Handled = ConstantPool.ReadInt32(27999) != 0;
            }

            // ContainerFromItem yields null when nothing is selected or the row's container has
            // not been generated yet, for example when it is scrolled out of a virtualized list.
            // The key is then dropped.
            var listViewItem = ItemList.ItemContainerGenerator.ContainerFromItem(ItemList.SelectedItem) as ListViewItem;
            if (listViewItem == null)
            {
                return;
            }

            // The key goes to the first DriveCommands found in the row's visual tree. If the row
            // template has none, nothing happens.
            var commands = ImageLoader.FindVisualChild<DriveCommands>(listViewItem);
            if (commands != null)
            {
                commands.HandleKeyDown(e);
            }
        }

        private bool IsDigitKey(KeyEventArgs e)
        {
            // Because && binds tighter than ||, this is two separate inclusive ranges of Key
            // values. A key equal to either bound matches. The method returns one pooled flag
            // inside the ranges and another outside them.
            if ((int)e.Key >= ConstantPool.ReadInt32(28003) && (int)e.Key <= ConstantPool.ReadInt32(28007)
                || (int)e.Key >= ConstantPool.ReadInt32(28011) && (int)e.Key <= ConstantPool.ReadInt32(28015))
            {
                return ConstantPool.ReadInt32(28019) != 0;
            }

            return ConstantPool.ReadInt32(28023) != 0;
        }

        private void AddMonitoringMenu(ContextMenu contextMenu)
        {
            // The monitoring submenus are built only for a drive whose type equals this pooled
            // value.
            if ((int)drive.DriveProperties.Type != ConstantPool.ReadInt32(28027))
            {
                return;
            }

            // Enabled when the selection count exceeds a pooled threshold. When there is no
            // selection collection, a pooled flag decides instead.
            var monitoringMenu = new MenuItem
            {
                Header = localizer.LookupText(StringPool.ReadString(82192)),
                IsEnabled = SelectedListViewItems == null
                    ? ConstantPool.ReadInt32(28035) != 0
                    : SelectedListViewItems.Count > ConstantPool.ReadInt32(28031)
            };
            var newMonitoringCommand = new RoutedCommand(StringPool.ReadString(82249), typeof(MonitorView));
            CommandBindings.Add(new CommandBinding(newMonitoringCommand, ctxNewMonitoringExecute, ctxNewMonitoringCanExecute));
            monitoringMenu.Items.Add(new MenuItem
            {
                Header = localizer.LookupText(StringPool.ReadString(82276)),
                IsEnabled = ConstantPool.ReadInt32(28039) != 0,
                Command = newMonitoringCommand
            });

            var mainWindow = Application.Current.MainWindow as MainWindow3;
            if (mainWindow == null)
            {
                return;
            }

            // The separator is added only when the existing monitor views for this drive outnumber
            // a pooled threshold. It divides the "new" entry from the list that follows.
            if (mainWindow.WindowManager.Windows[(DriveKey)drive].MonitorViews.Count > ConstantPool.ReadInt32(28043))
            {
                monitoringMenu.Items.Add(new Separator());
            }

            // Adds one entry per monitor view of this drive, each with its own command named after
            // the view's MonitorName. All of them share the same execute and can-execute handlers.
            foreach (var monitorView in mainWindow.WindowManager.Windows[(DriveKey)drive].MonitorViews)
            {
                var toMonitoringCommand = new RoutedCommand(monitorView.MonitorName, typeof(MonitorView));
                CommandBindings.Add(new CommandBinding(toMonitoringCommand, ctxToMonitoringExecute, ctxToMonitoringCanExecute));
                monitoringMenu.Items.Add(new MenuItem
                {
                    Header = monitorView.MonitorName,
                    IsEnabled = ConstantPool.ReadInt32(28047) != 0,
                    Command = toMonitoringCommand
                });
            }

            contextMenu.Items.Add(monitoringMenu);
            // The multi-monitor submenu is added only when the setting enables it. It follows the
            // same pattern as the monitoring submenu, using the window manager's multi-monitor
            // panels and their ViewName.
            if (!AppSettings.MultiMonitorEnabled)
            {
                return;
            }

            var multiMonitoringMenu = new MenuItem
            {
                Header = AppSettings.MessageCatalog.LookupText(StringPool.ReadString(82333)),
                IsEnabled = SelectedListViewItems == null
                    ? ConstantPool.ReadInt32(28055) != 0
                    : SelectedListViewItems.Count > ConstantPool.ReadInt32(28051)
            };
            var newMultiMonitoringCommand = new RoutedCommand(StringPool.ReadString(82382), typeof(MonitorView));
            CommandBindings.Add(new CommandBinding(newMultiMonitoringCommand, ctxNewMultiMonitoringExecute, ctxNewMultiMonitoringCanExecute));
            multiMonitoringMenu.Items.Add(new MenuItem
            {
                Header = AppSettings.MessageCatalog.LookupText(StringPool.ReadString(82419)),
                IsEnabled = ConstantPool.ReadInt32(28059) != 0,
                Command = newMultiMonitoringCommand
            });

            if (mainWindow.WindowManager.MultiMonitorPanels.Count > ConstantPool.ReadInt32(28063))
            {
                multiMonitoringMenu.Items.Add(new Separator());
            }

            foreach (var panel in mainWindow.WindowManager.MultiMonitorPanels)
            {
                var toMultiMonitoringCommand = new RoutedCommand(panel.ViewName, typeof(MonitorView));
                CommandBindings.Add(new CommandBinding(toMultiMonitoringCommand, ctxToMultiMonitoringExecute, ctxToMultiMonitoringCanExecute));
                multiMonitoringMenu.Items.Add(new MenuItem
                {
                    Header = panel.ViewName,
                    IsEnabled = ConstantPool.ReadInt32(28067) != 0,
                    Command = toMultiMonitoringCommand
                });
            }

            contextMenu.Items.Add(multiMonitoringMenu);
        }

        private void AddRemoveMenu(ContextMenu contextMenu)
        {
            // The Remove entry is skipped for a drive whose type equals this pooled value.
            if ((int)drive.DriveProperties.Type == ConstantPool.ReadInt32(28071))
            {
                return;
            }

            var removeMenu = new MenuItem
            {
                IsEnabled = SelectedListViewItems.Count > ConstantPool.ReadInt32(28075)
            };
            var removeCommand = new RoutedCommand(StringPool.ReadString(82468), typeof(MainWindow4));
            CommandBindings.Add(new CommandBinding(removeCommand, ctxRemoveSelectedExecute, ctxRemoveSelectedCanExecute));
            removeMenu.Header = localizer.LookupText(StringPool.ReadString(82509));
            removeMenu.Command = removeCommand;
            contextMenu.Items.Add(removeMenu);
        }

        private void AddViewValueMenu(ContextMenu contextMenu)
        {
            var selectedItems = SelectedListViewItems;
            // With no selection the menu is not offered at all.
            if (selectedItems == null || selectedItems.Count == 0)
            {
                return;
            }

            var converter = new CommUtils.IECTypeConverter();
            // Any null cell, null item, or item whose IEC type is neither numeric nor one of three
            // pooled type codes stops the method. The submenu therefore appears only when every
            // selected item qualifies.
            foreach (var cell in selectedItems)
            {
                if (cell == null || cell.Item == null)
                {
                    return;
                }

                if (!(converter.IsNumericType(cell.Item.ItemIECType)
                      || cell.Item.ItemIECType == ConstantPool.ReadInt32(28079)
                      || cell.Item.ItemIECType == ConstantPool.ReadInt32(28083)
                      || cell.Item.ItemIECType == ConstantPool.ReadInt32(28087)))
                {
                    return;
                }
            }

            var viewValueMenu = new MenuItem
            {
                Header = localizer.LookupText(StringPool.ReadString(56642)),
                IsEnabled = ConstantPool.ReadInt32(28091) != 0
            };

            var firstModeItem = new MenuItem
            {
                Header = localizer.LookupText(StringPool.ReadString(56695)),
                IsEnabled = ConstantPool.ReadInt32(28095) != 0
            };
            // The three modes share the same execute and can-execute handlers. Only the command
            // name tells them apart, so these pooled names must stay identical to the ones
            // compared in ctxViewValueAsExecute.
            var firstModeCommand = new RoutedCommand(StringPool.ReadString(56748), typeof(MonitorView));
            firstModeItem.Command = firstModeCommand;
            CommandBindings.Add(new CommandBinding(firstModeCommand, ctxViewValueAsExecute, ctxViewValueAsCanExecute));

            var secondModeItem = new MenuItem
            {
                Header = localizer.LookupText(StringPool.ReadString(56771)),
                IsEnabled = ConstantPool.ReadInt32(28099) != 0
            };
            var secondModeCommand = new RoutedCommand(StringPool.ReadString(56824), typeof(MonitorView));
            secondModeItem.Command = secondModeCommand;
            CommandBindings.Add(new CommandBinding(secondModeCommand, ctxViewValueAsExecute, ctxViewValueAsCanExecute));

            var thirdModeItem = new MenuItem
            {
                Header = localizer.LookupText(StringPool.ReadString(56855)),
                IsEnabled = ConstantPool.ReadInt32(28103) != 0
            };
            var thirdModeCommand = new RoutedCommand(StringPool.ReadString(56908), typeof(MonitorView));
            thirdModeItem.Command = thirdModeCommand;
            CommandBindings.Add(new CommandBinding(thirdModeCommand, ctxViewValueAsExecute, ctxViewValueAsCanExecute));

            viewValueMenu.Items.Add(firstModeItem);
            viewValueMenu.Items.Add(secondModeItem);
            viewValueMenu.Items.Add(thirdModeItem);
            contextMenu.Items.Add(viewValueMenu);
        }

        private void ctxViewValueAsExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Handled is set from a pooled flag before the null check, so it applies even when the
            // command is not a RoutedCommand.
            e.Handled = ConstantPool.ReadInt32(28107) != 0;
            var command = e.Command as RoutedCommand;
            if (command == null)
            {
                return;
            }

            // Only cells that pass IsItemMissing are changed. A command name that matches none of
            // the three pooled names leaves a cell's ShowValueAs untouched.
            foreach (var cell in SelectedListViewItems.Where(IsItemMissing))
            {
                var name = command.Name;
                if (name == null)
                {
                    continue;
                }

                if (name == StringPool.ReadString(56748))
                {
                    cell.ShowValueAs = (ValueDisplayMode)ConstantPool.ReadInt32(28111);
                }
                else if (name == StringPool.ReadString(56824))
                {
                    cell.ShowValueAs = (ValueDisplayMode)ConstantPool.ReadInt32(28115);
                }
                else if (name == StringPool.ReadString(56908))
                {
                    cell.ShowValueAs = (ValueDisplayMode)ConstantPool.ReadInt32(28119);
                }
            }
        }

        private void ctxViewValueAsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Both results come from pooled flags, so availability of these commands does not
            // depend on the selection.
            e.CanExecute = ConstantPool.ReadInt32(28123) != 0;
            e.Handled = ConstantPool.ReadInt32(28127) != 0;
        }

        private void AddUserSetMenu(ContextMenu contextMenu)
        {
            // The context object carries the main window into IsWindowClosed, which serves as the
            // Any predicate below.
            var context = new DriveWindowContext();
            var userSetMenu = new MenuItem
            {
                Header = localizer.LookupText(StringPool.ReadString(49483))
            };
            // Enabled when the selection count exceeds a pooled threshold, or from a pooled flag
            // when there is no selection collection.
            userSetMenu.IsEnabled = SelectedListViewItems != null
                ? SelectedListViewItems.Count > ConstantPool.ReadInt32(28131)
                : ConstantPool.ReadInt32(28135) != 0;

            var newUserSetCommand = new RoutedCommand(StringPool.ReadString(82566), typeof(MainWindow4));
            CommandBindings.Add(new CommandBinding(newUserSetCommand, ctxNewUserSetExecute, ctxNewUserSetCanExecute));
            userSetMenu.Items.Add(new MenuItem
            {
                Header = localizer.LookupText(StringPool.ReadString(49540)),
                IsEnabled = ConstantPool.ReadInt32(28139) != 0,
                Command = newUserSetCommand
            });

            context.host = Application.Current.MainWindow as MainWindow3;
            // The separator depends on IsWindowClosed holding for at least one drive. It is
            // skipped when the main window is not a MainWindow3.
            if (context.host != null && context.host.DriveManager.Drives.Any(context.IsWindowClosed))
            {
                userSetMenu.Items.Add(new Separator());
            }

            if (context.host != null)
            {
                // Lists only drives whose window has a non-null Open. Each entry's command is
                // named after the drive name, and all entries share one pair of handlers.
                foreach (Drive targetDrive in context.host.DriveManager.Drives)
                {
                    if (context.host.WindowManager.Windows[(DriveKey)targetDrive].Open == null)
                    {
                        continue;
                    }

                    var toUserSetCommand = new RoutedCommand(targetDrive.DriveName, typeof(MainWindow4));
                    CommandBindings.Add(new CommandBinding(toUserSetCommand, ctxToUserSetExecute, ctxToUserSetCanExecute));
                    userSetMenu.Items.Add(new MenuItem
                    {
                        Header = targetDrive.DriveName,
                        IsEnabled = ConstantPool.ReadInt32(28143) != 0,
                        Command = toUserSetCommand
                    });
                }
            }

            contextMenu.Items.Add(userSetMenu);
        }

        private void listParam_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Clearing first keeps items from piling up across openings, and rebuilding here makes
            // every entry reflect the selection at the moment of opening. The builders run in a
            // fixed order that sets the menu order: monitoring, user set, remove, view value. Each
            // builder can leave its entry out.
            ItemList.ContextMenu.Items.Clear();
            AddMonitoringMenu(ItemList.ContextMenu);
            AddUserSetMenu(ItemList.ContextMenu);
            AddRemoveMenu(ItemList.ContextMenu);
            AddViewValueMenu(ItemList.ContextMenu);
        }
    }
}
