/*
 * Decides whether each drive command (synchronize, download, delete, copy, list and selection
 * actions, rename) is enabled, and switches the view mode when a command runs. All of it works on
 * shared fields: `drive`, `autoLoadEnabled`, `currentSelection` and especially `currentViewMode`,
 * which `IsBusyState` and `IsTransferState` test and many methods overwrite. Most
 * `Evaluate…`/`Compute…` methods also set the `IsChecked` of one toggle button from the current
 * mode, so calling them has side effects. Running a command fills `drive.DownloadItemsBuffer` and
 * changes the mode when the drive is online with auto-load enabled; otherwise it opens a
 * `DriveCompareWindow` for the matching drives.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using GalbeVan;

namespace App.Drives
{
  public partial class MainWindow4 : LiveUserControlBase, IStreamHolder
  {

    #region Online mode

    /// <summary>
    ///   Asks for confirmation, if configured, and refreshes the drive state in the main window.
    /// </summary>
    private void ConfirmOnlineSwitch()
    {
      // This pooled result is used as is when online/offline switching is off, so whether the
      // drive state refreshes without a dialog depends only on this value matching the constant at
      // the check below.
      MessageBoxResult result = (MessageBoxResult)ConstantPool.ReadInt32(28147);
      if (AppSettings.AppConfig.AppOptions.OnlineOfflineSwitching)
      {
        // `as` gives null when the application's main window is not a `MainWindow3`, and the
        // dialog is then built with a null owner.
        MainWindow3 mainWindow = Application.Current.MainWindow as MainWindow3;
        ConfirmDialog dialog = new ConfirmDialog(mainWindow,
                                                 AppSettings.MessageCatalog.Translate(StringPool.ReadString(23096)),
                                                 AppSettings.MessageCatalog.Translate(StringPool.ReadString(75938)));
        result = dialog.ShowConfirmation();
      }
      if ((int)result == ConstantPool.ReadInt32(28151))
      {
        MainWindow3 mainWindow = Application.Current.MainWindow as MainWindow3;
        if (mainWindow != null)
        {
          mainWindow.RefreshDriveState(drive);
        }
      }
    }

    /// <summary>
    /// Starts from a pooled default that stays in place when `drive` is null. For the one drive
    /// kind matched by the pooled constant, only an offline drive changes the value; every other
    /// kind gets a different pooled value whether online or not.
    /// </summary>
    private bool IsDriveAvailable()
    {
      bool available = ConstantPool.ReadInt32(28155) != 0;
      if (drive != null)
      {
        if ((int)drive.DriveProperties.Type == ConstantPool.ReadInt32(28159))
        {
          if (!drive.IsOnline)
          {
            available = ConstantPool.ReadInt32(28163) != 0;
          }
        }
        else
        {
          available = ConstantPool.ReadInt32(28167) != 0;
        }
      }
      return available;
    }

    private void OnWindowLoaded()
    {
      InitializeOnlineState();
    }

    /// <summary>
    ///   Asks for confirmation, if configured, and brings the drive online.
    /// </summary>
    public void InitializeOnlineState()
    {
      // `settings` holds the open confirmation dialog and acts as a re-entry guard: while it is
      // non-null, a second call returns at once instead of stacking another dialog. It is cleared
      // at the end so a later call can ask again.
      if (settings != null)
      {
        return;
      }
      MessageBoxResult result = (MessageBoxResult)ConstantPool.ReadInt32(28171);
      if (AppSettings.AppConfig.AppOptions.OnlineOfflineSwitching)
      {
        MainWindow3 mainWindow = Application.Current.MainWindow as MainWindow3;
        settings = new ConfirmDialog(mainWindow,
                                     AppSettings.MessageCatalog.Translate(StringPool.ReadString(23096)),
                                     AppSettings.MessageCatalog.Translate(StringPool.ReadString(75995)));
        result = settings.ShowConfirmation();
      }
      if ((int)result == ConstantPool.ReadInt32(28175))
      {
        drive.InitializeOnlineState();
        // The drive is brought online and the view mode is switched only when the result matches
        // the pooled confirmation value.
        currentViewMode = (ViewMode)ConstantPool.ReadInt32(28179);
      }
      settings = null;
    }

    private bool IsDriveOnline()
    {
      if (drive != null)
      {
        return drive.IsOnline;
      }
      return ConstantPool.ReadInt32(28183) != 0;
    }

    /// <summary>
    /// When the view is not in a busy mode, one of three view modes is chosen. A root group loaded
    /// from the drive UI also clears the tree, `loadWholeTree` selects the second mode, and
    /// otherwise the third applies. In a busy mode only the drive communication's
    /// change-in-progress flag is written and the view mode stays as it is.
    /// </summary>
    private void UpdateStateFromRoot()
    {
      if (!IsBusyState())
      {
        if (drive.RootGroup != null)
        {
          if (drive.RootGroup.GroupLoadedFromDriveUI)
          {
            ClearTreeItems();
            currentViewMode = (ViewMode)ConstantPool.ReadInt32(28187);
            return;
          }
        }
        if (loadWholeTree)
        {
          currentViewMode = (ViewMode)ConstantPool.ReadInt32(28191);
          return;
        }
        currentViewMode = (ViewMode)ConstantPool.ReadInt32(28195);
        return;
      }
      drive.DriveCommunication.OnlineModeChangeInProgress = ConstantPool.ReadInt32(28199) != 0;
    }

    #endregion

    #region Synchronization

    private bool CanSynchronize()
    {
      return ComputeSyncEnabled();
    }

    /// <summary>
    /// The result differs from the pooled default only when the drive is online, auto-load is
    /// enabled and the mode is either the enum's zero value or busy. In that case an empty tree
    /// outside a busy mode also clears the tree and resets the mode, so this check can change
    /// state.
    /// </summary>
    private bool ComputeSyncEnabled()
    {
      bool evaluation = ConstantPool.ReadInt32(28203) != 0;
      if (drive.IsOnline)
      {
        if (autoLoadEnabled)
        {
          if (currentViewMode == default(ViewMode) || IsBusyState())
          {
            evaluation = ConstantPool.ReadInt32(28207) != 0;
            if (itemTree.Items.Count == 0)
            {
              if (!IsBusyState())
              {
                ClearTreeItems();
                currentViewMode = (ViewMode)ConstantPool.ReadInt32(28211);
              }
            }
          }
        }
      }
      // `IsBusyState` is evaluated again here rather than reused, so the toggle reflects any mode
      // change made just above.
      if (IsBusyState())
      {
        ShowParametersToggle.IsChecked = ConstantPool.ReadInt32(28215) != 0;
      }
      else
      {
        ShowParametersToggle.IsChecked = ConstantPool.ReadInt32(28219) != 0;
      }
      return evaluation;
    }

    /// <summary>
    /// Outside a transfer mode the mode is chosen only when the selection has a root group: a root
    /// with no parent gets one mode, a nested root gets another, and a missing root changes
    /// nothing. In a transfer mode only the communication flag is set.
    /// </summary>
    private void ApplyCommunicationState()
    {
      if (!IsTransferState())
      {
        if (currentSelection.RootGroup != null)
        {
          if (((Element)currentSelection.RootGroup).Parent == null)
          {
            currentViewMode = (ViewMode)ConstantPool.ReadInt32(28223);
            return;
          }
          currentViewMode = (ViewMode)ConstantPool.ReadInt32(28227);
          return;
        }
      }
      else
      {
        drive.DriveCommunication.OnlineModeChangeInProgress = ConstantPool.ReadInt32(28231) != 0;
      }
    }

    #endregion

    #region Download mode

    private bool CanDownload()
    {
      return ComputeDownloadEnabled();
    }

    /// <summary>
    /// Follows the same gating as `ComputeSyncEnabled`, but tests the transfer modes instead of the
    /// busy ones and never clears the tree.
    /// </summary>
    private bool ComputeDownloadEnabled()
    {
      bool evaluation = ConstantPool.ReadInt32(28235) != 0;
      if (drive.IsOnline)
      {
        if (autoLoadEnabled)
        {
          if (currentViewMode == default(ViewMode) || IsTransferState())
          {
            evaluation = ConstantPool.ReadInt32(28239) != 0;
          }
        }
      }
      if (IsTransferState())
      {
        ShowValuesToggle.IsChecked = ConstantPool.ReadInt32(28243) != 0;
      }
      else
      {
        ShowValuesToggle.IsChecked = ConstantPool.ReadInt32(28247) != 0;
      }
      return evaluation;
    }

    /// <summary>
    /// True or false comes from pooled values, depending on whether the current mode equals one of
    /// the two pooled transfer modes.
    /// </summary>
    private bool IsTransferState()
    {
      if ((int)currentViewMode == ConstantPool.ReadInt32(28251)
          || (int)currentViewMode == ConstantPool.ReadInt32(28255))
      {
        return ConstantPool.ReadInt32(28259) != 0;
      }
      return ConstantPool.ReadInt32(28263) != 0;
    }

    /// <summary>
    /// Same membership test as `IsTransferState`, over four pooled modes instead of two.
    /// </summary>
    private bool IsBusyState()
    {
      if ((int)currentViewMode == ConstantPool.ReadInt32(28267)
          || (int)currentViewMode == ConstantPool.ReadInt32(28271)
          || (int)currentViewMode == ConstantPool.ReadInt32(28275)
          || (int)currentViewMode == ConstantPool.ReadInt32(28279))
      {
        return ConstantPool.ReadInt32(28283) != 0;
      }
      return ConstantPool.ReadInt32(28287) != 0;
    }

    /// <summary>
    ///   Buffers all items for download while online, otherwise shows the drive comparison dialog.
    /// </summary>
    private void ShowDownloadDialog()
    {
      try
      {
        // The item list is fetched before branching, so both the buffered download and the
        // comparison window get the same items.
        List<Item> itemsForDownload = GetAllItems();
        if (drive.IsOnline)
        {
          if (autoLoadEnabled)
          {
            drive.DownloadItemsBuffer = new DownloadBuffer(itemsForDownload,
                                                           ConstantPool.ReadInt32(28291) != 0,
                                                           ConstantPool.ReadInt32(28295) != 0);
            currentViewMode = (ViewMode)ConstantPool.ReadInt32(28299);
            return;
          }
        }
        List<Drive> matchingDrives = SelectDrives();
        // When the matching-drive count equals the pooled constant, no window opens.
        if (matchingDrives.Count == ConstantPool.ReadInt32(28303))
        {
          return;
        }
        DriveCompareWindow compareWindow = new DriveCompareWindow(drive, matchingDrives, itemsForDownload);
        compareWindow.Owner = ParentWindow;
        compareWindow.ShowDialog();
      }
      catch (Exception ex)
      {
        // The failure is logged with the drive name and a pooled severity and is not rethrown, so
        // a failed download attempt leaves the UI running.
        ErrorLog.Report(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(82593))
                                     + TextHelper.FormatMessage(ex.Message),
                                     drive.DriveName,
                                     (LogEntry.LogSeverity)ConstantPool.ReadInt32(28307)));
      }
    }

    private bool EvaluateDeleteEnabled()
    {
      bool evaluation = ConstantPool.ReadInt32(28311) != 0;
      DriveProperties.DriveKind kind = drive.DriveProperties.Type;
      // Switches on the drive kind's offset from a pooled base kind. If the kind's value is the
      // base plus 2, case 2 applies, and kinds outside offsets 0 to 2 keep the default. Case 0 on
      // an online, auto-loading drive returns right away, which skips the item checks and leaves
      // `FilterToggle` unchanged.
      switch ((int)kind - ConstantPool.ReadInt32(28315))
      {
        case 0:
          if (drive.IsOnline && autoLoadEnabled)
          {
            return ConstantPool.ReadInt32(28319) != 0;
          }
          evaluation = ConstantPool.ReadInt32(28323) != 0;
          break;
        case 2:
          evaluation = ConstantPool.ReadInt32(28327) != 0;
          break;
        case 1:
          evaluation = ConstantPool.ReadInt32(28331) != 0;
          break;
      }
      // A null or empty item list overrides the kind-based result.
      List<Item> items = GetAllItems();
      if (items != null)
      {
        if (items.Count == 0)
        {
          evaluation = ConstantPool.ReadInt32(28335) != 0;
        }
      }
      else
      {
        evaluation = ConstantPool.ReadInt32(28339) != 0;
      }
      if ((int)currentViewMode == ConstantPool.ReadInt32(28343))
      {
        FilterToggle.IsChecked = ConstantPool.ReadInt32(28347) != 0;
      }
      else
      {
        FilterToggle.IsChecked = ConstantPool.ReadInt32(28351) != 0;
      }
      return evaluation;
    }

    /// <summary>
    /// `ShowItemsDialog` catches its own exceptions, so this handler mainly covers failures while
    /// collecting the selected items.
    /// </summary>
    private void LoadItemsSafely()
    {
      try
      {
        ShowItemsDialog(GetSelectedItems());
      }
      catch (Exception ex)
      {
        ErrorLog.Report(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(82602))
                                     + TextHelper.FormatMessage(ex.Message),
                                     drive.DriveName,
                                     (LogEntry.LogSeverity)ConstantPool.ReadInt32(28355)));
      }
    }

    /// <summary>
    ///   Buffers the given items for download while online, otherwise shows the drive comparison dialog.
    /// </summary>
    private void ShowItemsDialog(List<Item> items)
    {
      try
      {
        if (drive.IsOnline)
        {
          if (autoLoadEnabled)
          {
            // Unlike `ShowDownloadDialog`, the state is pushed forward before the selected items
            // are buffered.
            SyncStateForward();
            drive.DownloadItemsBuffer = new DownloadBuffer(items,
                                                           ConstantPool.ReadInt32(28359) != 0,
                                                           ConstantPool.ReadInt32(28363) != 0);
            currentViewMode = (ViewMode)ConstantPool.ReadInt32(28367);
            return;
          }
        }
        List<Drive> matchingDrives = SelectDrives();
        if (matchingDrives.Count == ConstantPool.ReadInt32(28371))
        {
          return;
        }
        DriveCompareWindow compareWindow = new DriveCompareWindow(drive, matchingDrives, items);
        compareWindow.Owner = ParentWindow;
        compareWindow.ShowDialog();
      }
      catch (Exception ex)
      {
        ErrorLog.Report(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(82611))
                                     + TextHelper.FormatMessage(ex.Message),
                                     drive.DriveName,
                                     (LogEntry.LogSeverity)ConstantPool.ReadInt32(28375)));
      }
    }

    #endregion

    #region Selection

    /// <summary>
    /// The kind switch runs only when more items are selected than the pooled threshold. Unlike
    /// `EvaluateDeleteEnabled`, case 0 does not return early, so `GroupToggle` is updated on every
    /// call.
    /// </summary>
    private bool EvaluateCopyEnabled()
    {
      bool evaluation = ConstantPool.ReadInt32(28379) != 0;
      List<Item> items = GetSelectedItems();
      if (items != null)
      {
        if (items.Count > ConstantPool.ReadInt32(28383))
        {
          DriveProperties.DriveKind kind = drive.DriveProperties.Type;
          switch ((int)kind - ConstantPool.ReadInt32(28387))
          {
            case 0:
              if (drive.IsOnline && autoLoadEnabled)
              {
                evaluation = ConstantPool.ReadInt32(28391) != 0;
              }
              else
              {
                evaluation = ConstantPool.ReadInt32(28395) != 0;
              }
              break;
            case 2:
              evaluation = ConstantPool.ReadInt32(28399) != 0;
              break;
            case 1:
              evaluation = ConstantPool.ReadInt32(28403) != 0;
              break;
          }
        }
      }
      if ((int)currentViewMode == ConstantPool.ReadInt32(28407))
      {
        GroupToggle.IsChecked = ConstantPool.ReadInt32(28411) != 0;
      }
      else
      {
        GroupToggle.IsChecked = ConstantPool.ReadInt32(28415) != 0;
      }
      return evaluation;
    }

    private void ResetState()
    {
      currentViewMode = (ViewMode)ConstantPool.ReadInt32(28419);
    }

    /// <summary>
    /// Enabled only when the list has more items than the pooled threshold, the drive is online
    /// with auto-load enabled, and the mode is the zero value or one pooled mode. `SortToggle` is
    /// set directly from whether the mode equals its pooled value.
    /// </summary>
    private bool EvaluateListSelection()
    {
      bool evaluation = ConstantPool.ReadInt32(28423) != 0;
      if (ListViewItems != null)
      {
        if (ListViewItems.Count > ConstantPool.ReadInt32(28427))
        {
          if (drive.IsOnline && autoLoadEnabled)
          {
            if (currentViewMode == default(ViewMode)
                || (int)currentViewMode == ConstantPool.ReadInt32(28431))
            {
              evaluation = ConstantPool.ReadInt32(28435) != 0;
            }
          }
        }
      }
      SortToggle.IsChecked = (int)currentViewMode == ConstantPool.ReadInt32(28439);
      return evaluation;
    }

    private void SetStateNone()
    {
      currentViewMode = (ViewMode)ConstantPool.ReadInt32(28443);
    }

    /// <summary>
    /// Same rule as `EvaluateListSelection`, applied to the selected list items and driving
    /// `ExpandToggle`.
    /// </summary>
    private bool EvaluateSelectionEnabled()
    {
      bool evaluation = ConstantPool.ReadInt32(28447) != 0;
      if (SelectedListViewItems != null)
      {
        if (SelectedListViewItems.Count > ConstantPool.ReadInt32(28451))
        {
          if (drive.IsOnline && autoLoadEnabled)
          {
            if (currentViewMode == default(ViewMode)
                || (int)currentViewMode == ConstantPool.ReadInt32(28455))
            {
              evaluation = ConstantPool.ReadInt32(28459) != 0;
            }
          }
        }
      }
      ExpandToggle.IsChecked = (int)currentViewMode == ConstantPool.ReadInt32(28463);
      return evaluation;
    }

    /// <summary>
    /// Depends only on the drive being online, auto-load and the view mode, not on any item count.
    /// `CollapseToggle` is set from a not-equal test against its pooled mode.
    /// </summary>
    private bool EvaluateRenameEnabled()
    {
      bool evaluation = ConstantPool.ReadInt32(28479) != 0;
      if (drive.IsOnline)
      {
        if (drive.IsOnline && autoLoadEnabled)
        {
          if (currentViewMode == default(ViewMode)
              || (int)currentViewMode == ConstantPool.ReadInt32(28483))
          {
            evaluation = ConstantPool.ReadInt32(28487) != 0;
          }
        }
      }
      if ((int)currentViewMode != ConstantPool.ReadInt32(28491))
      {
        CollapseToggle.IsChecked = ConstantPool.ReadInt32(28495) != 0;
      }
      else
      {
        CollapseToggle.IsChecked = ConstantPool.ReadInt32(28499) != 0;
      }
      return evaluation;
    }

    #endregion

    /// <summary>
    /// The parameters come in the order parameters, then values, the reverse of the assignments
    /// below. The view is redrawn only when there is a current selection, so otherwise the new
    /// options just wait for the next refresh.
    /// </summary>
    private void ApplyDisplayOptions(bool showParameters_, bool showValues_)
    {
      displayOptions.ShowValues = showValues_;
      displayOptions.ShowParameters = showParameters_;
      if (currentSelection != null)
      {
        RefreshItemsView();
      }
    }
  }
}
