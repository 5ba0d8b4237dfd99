/*
 * Moves items between this window and the drive. It gathers items from the list view, the current
 * selection or the drive's item tree, sends their attributes to the drive in batches, and writes
 * returned values back onto items. SyncStateForward and RestoreState work as a pair: the first
 * saves the current view mode in downloadTask and sets isDownloading, and the second acts only
 * while isDownloading is set and uses downloadTask to pick the mode to return to. Walks of the
 * drive tree hold a lock on RootGroup. List view items are copied on the UI thread through the
 * Dispatcher.
 */
using GalbeVan;
using RendaNia.UIComponents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static GalbeVan.Drive;

namespace App.Drives
{
    public partial class MainWindow4
    {
        /// <summary>
        /// Depth-first search over each top-level node of itemTree that returns the first node
        /// whose RootGroup matches group by ==. It returns null when nothing matches, including
        /// when the tree is empty.
        /// </summary>
        private FilterState FindTreeNodeForGroup(ItemGroup group)
        {
            foreach (FilterState t in this.itemTree.Items)
            {
                FilterState i = FindTreeNodeForGroup(t, group);
                if (i != null)
                {
                    return i;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks t before its children, so a parent holding the group is returned ahead of any
        /// descendant. Children are searched in order, and the first hit ends the walk.
        /// </summary>
        private FilterState FindTreeNodeForGroup(FilterState t, ItemGroup group)
        {
            if (t.RootGroup == group)
            {
                return t;
            }

            foreach (FilterState t2 in t.Items)
            {
                FilterState i = FindTreeNodeForGroup(t2, group);
                if (i != null)
                {
                    return i;
                }
            }
            return null;
        }

        private void SyncStateForward()
        {
            // Runs only when no download is recorded, so a second call before RestoreState cannot
            // overwrite the saved downloadTask.
            if (!isDownloading)
            {
                isDownloading = ConstantPool.ReadInt32(26599) != 0;
                downloadTask = currentViewMode;
                // Cases are offsets from a base read from ConstantPool. Offsets 0 to 5 set the
                // suspension flag, 8 sets isBusy, and any other offset only saves the state.
                switch ((int)currentViewMode - ConstantPool.ReadInt32(26603))
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                        drive.DriveCommunication.IsSuspended = ConstantPool.ReadInt32(26611) != 0;
                        break;
                    case 8:
                        isBusy = ConstantPool.ReadInt32(26607) != 0;
                        break;
                }
            }
        }

        private void RestoreState()
        {
            // Undoes SyncStateForward and does nothing unless a download was recorded. Its switch
            // uses its own ConstantPool base.
            if (isDownloading)
            {
                isDownloading = ConstantPool.ReadInt32(26615) != 0;
                switch ((int)downloadTask - ConstantPool.ReadInt32(26619))
                {
                    // These offsets go back to the saved mode, while 0 and 3 switch to a fixed
                    // pooled mode instead, and any other offset only restores the saved mode.
                    case 1:
                    case 2:
                    case 4:
                    case 5:
                        currentViewMode = downloadTask;
                        drive.DriveCommunication.IsSuspended = ConstantPool.ReadInt32(26623) != 0;
                        break;
                    case 0:
                    case 3:
                        drive.DriveCommunication.IsSuspended = ConstantPool.ReadInt32(26627) != 0;
                        currentViewMode = (ViewMode)ConstantPool.ReadInt32(26631);
                        break;
                    default:
                        currentViewMode = downloadTask;
                        break;
                }
            }
        }

        /// <summary>
        /// Aborts the worker thread only if one exists. Any exception is rethrown as a plain
        /// Exception carrying a pooled prefix and only the original message.
        /// </summary>
        public void StopWorker()
        {
            try
            {
                if (backgroundThread != null)
                {
                    backgroundThread.Abort();
                }

            }
            catch (System.Exception e)
            {
                throw new System.Exception(StringPool.ReadString(81381) + e.Message);
            }
        }

        /// <summary>
        /// The view mode is set before the new thread starts, so RunStateMachine begins in that
        /// mode. backgroundThread is used without a null check, so a null thread ends in the catch
        /// and is rethrown with the pooled prefix.
        /// </summary>
        public void RestartWorker()
        {
            try
            {
                currentViewMode = (ViewMode)ConstantPool.ReadInt32(26635);

                backgroundThread.Abort();
                backgroundThread = new Thread(RunStateMachine);
                backgroundThread.Start();
            }
            catch (System.Exception e)
            {
                throw new System.Exception(StringPool.ReadString(81442) + e.Message);
            }
        }

        /// <summary>
        /// Logs an entry naming the drive, then asks the drive to set up its online state. The
        /// returned flag is kept only in a local.
        /// </summary>
        private void ReportDriveStatus()
        {
            ErrorLog.AddEntry(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(81499)), drive.DriveName,
                (LogEntry.LogSeverity)ConstantPool.ReadInt32(26639)));
            bool onlineVerificationResult = drive.InitializeOnlineState();
        }

        private void CheckDriveReady()
        {
            bool onlineVerificationResult = drive.InitializeOnlineState();
        }

        /// <summary>
        /// Replaces items on every call, so an earlier capture is dropped. With no selection, items
        /// stays an empty list rather than null. RefreshView2 reads it later.
        /// </summary>
        private void CaptureSelectedItems()
        {
            items = new List<Item>();
            if (SelectedListViewItems == null)
            {
                return;
            }

            foreach (ParameterCell cell in SelectedListViewItems)
            {
                items.Add(cell.Item);
            }
        }

        /// <summary>
        /// Starts from the list view items. When isSendTabInfo is set, it uses every item under the
        /// drive's root group instead, collected according to isOnlineFunctionInvoked. Sending
        /// happens only when the count exceeds a pooled threshold, and isSendTabInfo is passed on
        /// as isWrite.
        /// </summary>
        private void ProcessItems(bool isSendTabInfo, bool isOnlineFunctionInvoked, ref bool isAbortedByUser)
        {
            List<Item> selectedItemList = CollectListItems();
            if (isSendTabInfo == true)
            {
                selectedItemList = GetRootItems(isOnlineFunctionInvoked);
            }

            if (selectedItemList != null)
            {
                if (selectedItemList.Count > ConstantPool.ReadInt32(26643))
                {
                    WriteItemsInBatches(selectedItemList, isSendTabInfo, ref isAbortedByUser);
                }
            }
        }

        /// <summary>
        /// Flattens the attributes of every item into one list and sends consecutive ranges of it.
        /// The batch size depends on the communication mode. For example, with 25 attributes, a
        /// batch size of 10 and a start of 0, the loop sends 0–9 and 10–19, then shrinks the size
        /// to 5 for 20–24.
        /// </summary>
        private void WriteItemsInBatches(List<Item> item, bool isWrite, ref bool isAbortedByUser)
        {
            List<ItemAttribute> serialBytes = new List<ItemAttribute>();
            foreach (Item value in item)
            {
                serialBytes.AddRange(value.GetAttributes());
            }

            int batchSize = ConstantPool.ReadInt32(26647);
            if ((int)drive.CommunicationSettings.CommunicationMode != ConstantPool.ReadInt32(26651))
            {
                batchSize = ConstantPool.ReadInt32(26655);
            }

            for (int i = ConstantPool.ReadInt32(26659); i < serialBytes.Count; /*increment is manual*/ )
            {
                // The loop never sets this flag itself. It is checked before each batch, so a
                // batch already sent is never repeated.
                if (isAbortedByUser)
                {
                    break;
                }

                // Trims the last batch so GetRange never reads past the end of the list.
                if (serialBytes.Count < (i + batchSize))
                {
                    batchSize = serialBytes.Count - i;
                }

                // Builds the status bar text from pooled labels, a position derived from i, and
                // the total attribute count.
                object[] statusParts = new object[ConstantPool.ReadInt32(26667)];
                statusParts[ConstantPool.ReadInt32(26671)] = localizer.LookupText(StringPool.ReadString(67145));
                statusParts[ConstantPool.ReadInt32(26675)] = StringPool.ReadString(5255);
                statusParts[ConstantPool.ReadInt32(26679)] = i + ConstantPool.ReadInt32(26683);
                statusParts[ConstantPool.ReadInt32(26687)] = StringPool.ReadString(27935);
                statusParts[ConstantPool.ReadInt32(26691)] = serialBytes.Count;
                drive.SetStatusBarText((DriveCommand)ConstantPool.ReadInt32(26663), string.Concat(statusParts)
                    , ConstantPool.ReadInt32(26695) != 0);

                // A failed send is only logged, and the loop goes on to the next batch.
                if (!drive.DriveCommunication.Send(serialBytes.GetRange(i, batchSize)))
                {
                    ErrorLog.AddEntry(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(44004)), drive.DriveName,
                        (LogEntry.LogSeverity)ConstantPool.ReadInt32(26699)));
                }

                // After each batch, a read stops if the view mode has fallen back to default,
                // while a write keeps going in that mode. Any transfer stops in the pooled mode
                // checked below.
                if ((currentViewMode == default(ViewMode)) && (!isWrite))
                {
                    return;
                }

                if ((int)currentViewMode == ConstantPool.ReadInt32(26703))
                {
                    return;
                }

                // For reads, the list view is collected again after each batch, and a change in
                // its item count ends the transfer.
                if (!isWrite)
                {
                    List<Item> ewmItem = CollectListItems();
                    if (ewmItem.Count != item.Count)
                    {
                        break;
                    }
                }

                // Advancing by the possibly trimmed batchSize makes i equal serialBytes.Count
                // after the last batch, which ends the loop.
                i += batchSize;
            }
        }

        /// <summary>
        /// Pushes every root item through drive.UpdateBinding with a pooled flag, but only when the
        /// count exceeds a pooled threshold. The per-item results are not checked.
        /// </summary>
        private void ApplyItemsToDrive()
        {
            List<Item> item = GetRootItems(ConstantPool.ReadInt32(26707) != 0);
            if (item.Count > ConstantPool.ReadInt32(26711))
            {
                foreach (Item Item in item)
                {
                    bool isUpdated = drive.UpdateBinding(Item, ConstantPool.ReadInt32(26715) != 0);
                }
            }
        }

        /// <summary>
        /// Runs RefreshSelection synchronously on the UI thread, then updates the binding of the
        /// items saved by CaptureSelectedItems. Nothing is updated if items was never captured.
        /// </summary>
        private void RefreshView2()
        {
            object result = this.Dispatcher.Invoke(new Action(RefreshSelection), new object[ConstantPool.ReadInt32(26719)]);
            if (items != null)
            {
                if (items.Count > ConstantPool.ReadInt32(26723))
                {
                    foreach (Item Item in items)
                    {
                        bool isUpdated = drive.UpdateBinding(Item, ConstantPool.ReadInt32(26727) != 0);
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty list, not null, when the drive has no root group. The lock keeps other
        /// code that locks the same group from working on it during the walk.
        /// </summary>
        private List<Item> GetRootItems(bool isOnlineFunctionInvoked)
        {
            List<Item> itemList = new List<Item>();
            if (drive.RootGroup != null)
            {
                ItemGroup rootGroup = drive.RootGroup;
                lock (rootGroup)
                {
                    CollectItems(drive.RootGroup, ref itemList, isOnlineFunctionInvoked);
                }
            }

            return itemList;
        }

        /// <summary>
        /// Unlike GetRootItems, returns null when there is no root group, so callers must check for
        /// it. It collects through CollectVisibleItems and applies no online filter.
        /// </summary>
        public List<Item> GetAllItems()
        {
            List<Item> itemList = new List<Item>();
            if (drive.RootGroup == null)
            {
                return null;
            }

            ItemGroup rootGroup = drive.RootGroup;
            lock (rootGroup)
            {
                CollectVisibleItems(drive.RootGroup, ref itemList);
            }

            return itemList;
        }

        /// <summary>
        /// Returns an empty list when there is no selection or the count is not above a pooled
        /// threshold. Otherwise it keeps the cells that pass HasSelectedItem, in selection order,
        /// mapped through ExtractItem.
        /// </summary>
        private List<Item> GetSelectedItems()
        {
            List<Item> selectedlistviewitems = new List<Item>();
            IList<ParameterCell> selectedCells = SelectedListViewItems;
            if (selectedCells == null || selectedCells.Count <= ConstantPool.ReadInt32(26731))
            {
                return selectedlistviewitems;
            }

            selectedlistviewitems.AddRange(selectedCells.Where
                (item => HasSelectedItem(item)).Select(item => ExtractItem(item)));

            return selectedlistviewitems;
        }

        /// <summary>
        /// ListViewItems is read on the calling thread, but AddItems copies it on the UI thread.
        /// Dispatcher.Invoke blocks until that copy finishes, so context.items is filled by the
        /// time it is returned.
        /// </summary>
        private List<Item> CollectListItems()
        {
            ItemSelectionContext context = new ItemSelectionContext();
            context.items = new List<Item>();
            context.sourceItems = ListViewItems;
            if (context.sourceItems == null)
            {
                return context.items;
            }

            object result = this.Dispatcher.Invoke(new Action(context.AddItems), new object[ConstantPool.ReadInt32(26735)]);
            return context.items;
        }

        /// <summary>
        /// Module, table and row start from pooled defaults. The last child attribute whose name
        /// matches a pooled string overwrites them, and items with no such child keep the defaults.
        /// A value is applied only when GetElementValueInBytes succeeds. An exception stops the
        /// remaining items and is logged, not rethrown.
        /// </summary>
        private void ApplyModuleAttributes(List<Item> itemList, ItemGroup group)
        {
            try
            {
                foreach (Item ewmItem in itemList)
                {
                    int module = ConstantPool.ReadInt32(26739);
                    int table = ConstantPool.ReadInt32(26743);
                    int row = ConstantPool.ReadInt32(26747);
                    foreach (Element element in ewmItem.Children)
                    {
                        if (((ItemAttribute)element).Name == StringPool.ReadString(81510))
                        {
                            module = Convert.ToInt32(element.Module);
                            table = Convert.ToInt32(element.Table);
                            row = Convert.ToInt32(element.Row);
                        }
                    }

                    object value = null;
                    if (ewmItem.GetElementValueInBytes(ref value))
                    {
                        // The communication mode picks the target: outside the pooled mode it is
                        // the item's own ModuleRootParent, skipped if null, and in that mode it is
                        // the group passed in.
                        if ((int)drive.CommunicationSettings.CommunicationMode != ConstantPool.ReadInt32(26751))
                        {
                            ItemGroup moduleRootItem = ewmItem.ModuleRootParent;
                            if (moduleRootItem != null)
                            {
                                moduleRootItem.UpdateParameterInterface(module, table, row, value);
                            }
                        }
                        else
                        {
                            group.UpdateParameterInterface(module, table, row, value);
                        }
                    }
                }
            }

            catch (System.Exception ex)
            {
                ErrorLog.AddEntry(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(81517)) + TextHelper.FormatMessage(ex.Message),
                    (LogEntry.LogSeverity)ConstantPool.ReadInt32(26755)));
            }
        }

        /// <summary>
        /// Depth-first search that checks children in order and descends into each subgroup as it
        /// is reached, so the first match in tree order wins. Elements that are neither items nor
        /// groups are skipped, and null means no match.
        /// </summary>
        private Item FindItemById(ItemGroup group, int id)
        {
            foreach (Element element in group.Children)
            {

                if (element is Item ewmItem)
                {

                    if (ewmItem.ItemID == id)
                    {
                        return ewmItem;
                    }
                }
                else
                {
                    if (element is ItemGroup ewmItemGroup)
                    {

                        Item item2 = FindItemById(ewmItemGroup, id);
                        if (item2 != null)
                        {
                            return item2;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Every received item adds exactly one row. An unknown ValueID adds a row with an empty
        /// name and localized text, and a found item gets its new value, then a row with its name.
        /// ResolveFailureResult decides from the pooled flag and the rows whether ShowFailureReport
        /// is called.
        /// </summary>
        public void ApplyValueUpdates(ParameterPayload payload)
        {
            List<FailureRow> rowList = new List<FailureRow>();

            foreach (ParameterItem item in payload.GetReceivedItems())
            {
                Item ewmItem = FindItemById(drive.RootGroup, item.ValueID);
                if (ewmItem == null)
                {
                    rowList.Add(new FailureRow(item.ValueID.ToString(), string.Empty, localizer.LookupText(StringPool.ReadString(6997)), ConstantPool.ReadInt32(26759) != 0));
                    continue;
                }

                ewmItem.ItemValue = item.NewValue;

                rowList.Add(new FailureRow(item.ValueID.ToString(), ewmItem.ItemName, TextHelper.PrefixText(StringPool.ReadString(7114)), ConstantPool.ReadInt32(26763) != 0));
            }

            bool cb = ResolveFailureResult(ConstantPool.ReadInt32(26767) != 0, rowList);
            if (cb)
            {
                ShowFailureReport(rowList);
            }
        }
    }
}
