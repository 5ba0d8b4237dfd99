/*
 * Drains the drive's download buffers, writes each item to the drive, and builds a list of
 * per-item result rows that decides how the outcome is reported. Items whose first write returns
 * false are queued as pending. On TCIP they get a second write once the parameter-restore monitor
 * starts. If the monitor cannot start, pending items, and multi-item by-ID batches, are only
 * logged with a translated message. Each outcome is written to ErrorLog at ResultsOnly severity.
 * At the end the rows decide whether the drive is returned to Normal mode or a lone failed row is
 * logged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using App.Drives;
using GalbeVan;
using RendaNia.UIComponents;
using RendaNia.Driver;
using RendaNia.ErrorHandling;
using RendaNia.Trending;
using MultiMonitor;
using PrintUtils;
using RemoteHMI;
using FileHandler;
using System.Windows.Automation.Peers;
using System;
using RendaNia.Language;
using FileSystemDriverHandler;
using Remote_Stub_GUI;
using GalbeVan.LC;

namespace App.Drives
{
    public partial class MainWindow4 : LiveUserControlBase, IStreamHolder
    {
        #region ok b

        /// <summary>
        /// Runs in two passes: a first write of every buffered item, then a TCIP-only retry of the
        /// items whose first write returned false. Only the retry pass can mark a row as failed.
        /// </summary>
        private void BuildFailureReport()
        {
            // Each row holds the item ID as text, the name, the result text and a failed flag. The
            // list feeds CountFailures, ResolveFailureResult and the single-row check at the end.
            List<FailureRow> failureRows = new List<FailureRow>();

            // Total of items over all buffers. A nonzero value triggers the final report even when
            // no row counts as failed.
            int itemCount = 0;
            // Latches true once any buffer asks for the results dialog, and stays true for later
            // buffers that don't.
            bool showResults = false;
            // Each entry keeps the item, the buffer it came from and that buffer's by-ID flag. The
            // retry can then use the same write mode and advance ItemsDone on the right buffer.
            var pendingItems = new List<ItemState>();

            // The loop reads drive.DownloadItemsBuffer again on each iteration and stops when it
            // is null.
            while (drive.DownloadItemsBuffer != null)
            {
                var buffer = drive.DownloadItemsBuffer;

                if (buffer.ShowResultsDialog)
                {
                    showResults = true;
                }
                // Module attributes are applied against the root group only for buffers not
                // downloaded by ID, and before the items are copied below.
                if (!buffer.DLByID)
                {
                    ApplyModuleAttributes(buffer.Items, drive.RootGroup);
                }
                // The progress counter further down uses IndexOf on this local list.
                var items = new List<Item>(buffer.Items);
                var downloadById = buffer.DLByID;

                if (items.Count > 0)
                {
                    // ItemsTotal grows by the whole batch here. ItemsDone is advanced separately
                    // by whichever path finishes each item.
                    buffer.ItemsTotal += items.Count;
                    itemCount += items.Count;


                    #region TCIP DownLoadItems Action

                    // A by-ID batch of more than one item on TCIP needs the restore monitor. If it
                    // cannot start, no item of the batch is written. Each item is logged and gets
                    // a non-failed row, the whole batch is counted done, and the loop moves on to
                    // the next buffer.
                    if (downloadById)
                    {
                        if (items.Count > 1)
                        {
                            if (drive.CommunicationSettings.CommunicationMode == EnumDriveCommunicationMode.TCIP)
                            {
                                if (!StartParRestoreMonitor())
                                {
                                    foreach (var item in items)
                                    {
                                        var result = AppSettings.MessageCatalog.Translate("[");

                                        ErrorLog.Write(new LogEntry(
                                            "[" + item.ItemName + "] \t" +
                                            "[Modul/Tabl/Row: " + item.Module + "/" + item.Table + "/" + item.Row + "] \t" +
                                            "[ID: " + item.ItemID + "] \t" +
                                            item.ItemFormattedValue + "\t" + result, drive.DriveName, LogEntry.LogSeverity.ResultsOnly));

                                        failureRows.Add(new FailureRow(item.ItemID.ToString(),
                                            item.ItemName, result, false));
                                    }
                                    buffer.ItemsDone += items.Count;
                                    // This continue also skips the StopParRestoreMonitor call at
                                    // the end of the batch.
                                    continue;
                                }
                            }
                        }
                    }
                    #endregion

                    foreach (var item in items)
                    {
                        #region Info

                        // Shows the 1-based position, e.g. ": 3 / 10" for the third of ten items.
                        // IndexOf returns the first match, so a repeated item shows its earlier
                        // position.
                        drive.ReportStatus(DriveCommand.Info,
                            localizer.Translate(StringPool.ReadString(81264)) + ": " + (items.IndexOf(item) + 1) + " / " + items.Count);

                        #endregion

                        // Starts as Ok. WriteItem may overwrite it through the ref parameter, and
                        // the failure text below is chosen from it.
                        byte state = (byte) LC_Internal_States.Ok;


                        // Switches the view mode only for items flagged for a special function
                        // that changed value, and only outside by-ID downloads.
                        if (item.TriggerSpecialFunctionAfterValueChange)
                        {
                            if (!downloadById)
                            {
                                if (item.HasValueChanged)
                                {
                                    currentViewMode = ViewMode.AfterValueChange;
                                }
                            }
                        }

                        var failed = false;
                        var result = string.Empty;
                        // With safety active and a by-ID download, item 3181 with value "0" is
                        // passed over entirely: no write, no log, no row and no ItemsDone change.
                        if (!(drive.CommunicationSettings.Safety.IsActive() &&
                            downloadById && item.ItemID == 3181 && item.ItemValue == "0"))
                        {
                            // Items not saved over power-off, or access-restricted ones, are not
                            // written when they belong to another drive. Instead they are logged,
                            // given a non-failed row and counted done.
                            if (item.ParameterValueNotSavedOverPowerOff ||
                                item.IsAccessRestricted())
                            {
                                if (item.Drive != drive)
                                {
                                    result = AppSettings.MessageCatalog.Translate("[");
                                    ErrorLog.Write(new LogEntry(
                                        "[" + item.ItemName + "] \t" +
                                        "[Modul/Tabl/Row: " + item.Module + "/" + item.Table + "/" + item.Row + "] \t" +
                                        "[ID: " + item.ItemID + "] \t" +
                                        item.ItemFormattedValue + "\t" + result, drive.DriveName, LogEntry.LogSeverity.ResultsOnly));

                                    failureRows.Add(new FailureRow(item.ItemID.ToString(), item.ItemName, result, failed));
                                    buffer.ItemsDone += 1;
                                    continue;
                                }
                            }

                            // A false return leads to the failure text and the pending queue. A
                            // true return leads to the "[Value ignored]" row in the else branch.
                            if (!drive.WriteItem(item, downloadById, ref state, true))
                            {
                                #region TCIP/WriteUnSure

                                // The state-to-text mapping depends on the mode. TCIP checks
                                // Exception and ReadWriteInconsistency, other modes check
                                // ResponseTimeout and LoopCheckFailed. Because result is empty
                                // here, `result += result += X` leaves just X, and the default
                                // branch leaves just the prefixed pool text.
                                if (drive.CommunicationSettings.CommunicationMode == EnumDriveCommunicationMode.TCIP)
                                {
                                    switch (state)
                                    {
                                        case (byte) LC_Internal_States.Exception:
                                            result += result += localizer.Translate("N/A");
                                            break;
                                        case (byte) LC_Internal_States.ReadWriteInconsistency:
                                            result += result += localizer.Translate("ca5 ");
                                            break;
                                        default:
                                            result = result + result + TextHelper.PrefixText(StringPool.ReadString(81867));
                                            break;
                                    }
                                }
                                else
                                {
                                    switch (state)
                                    {
                                        case (byte) LC_Internal_States.ResponseTimeout:
                                            result += result += localizer.Translate("N/A");
                                            break;
                                        case (byte) LC_Internal_States.LoopCheckFailed:
                                            result += result += localizer.Translate("ca5 ");
                                            break;
                                        default:
                                            result = result + result + TextHelper.PrefixText(StringPool.ReadString(81867));
                                            break;
                                    }
                                }
                                #endregion

                                // Queued without a row and without advancing ItemsDone. Both
                                // happen later, in the retry pass or in the monitor-failure path.
                                pendingItems.Add(new ItemState(item, buffer, downloadById));
                                ErrorLog.Write(new LogEntry(
                                    "[" + item.ItemName + "] \t" +
                                    "[Modul/Tabl/Row: " + item.Module + "/" + item.Table + "/" + item.Row + "] \t" +
                                    "[ID: " + item.ItemID + "] \t" +
                                    item.ItemFormattedValue + "\t" + result + " u" + state, drive.DriveName, LogEntry.LogSeverity.ResultsOnly));

                            }
                            else
                            {
                                result = TextHelper.PrefixText("[Value ignored]");
                                ErrorLog.Write(new LogEntry(
                                    "[" + item.ItemName + "] \t" +
                                    "[Modul/Tabl/Row: " + item.Module + "/" + item.Table + "/" + item.Row + "] \t" +
                                    "[ID: " + item.ItemID + "] \t" +
                                    item.ItemFormattedValue + StringPool.ReadString(81934), drive.DriveName, LogEntry.LogSeverity.ResultsOnly));
                                // Added with failed still false, so first-pass rows never count as
                                // failed.
                                failureRows.Add(new FailureRow(item.ItemID.ToString(),
                                    item.ItemName, result, failed));
                            }
                        }
                    }

                    #region Transmit Block

                    // The monitor is stopped after every batch that reaches this point, including
                    // batches that never started it.
                    StopParRestoreMonitor();
                    
                    #endregion

                }
            }

            // Becomes true only on TCIP with a successful monitor start. In other modes pending
            // items get no second write and no row.
            var retryPending = false;

            if (pendingItems.Count > 0)
            {
                if (drive.CommunicationSettings.CommunicationMode == EnumDriveCommunicationMode.TCIP)
                {
                    if (!StartParRestoreMonitor())
                    {
                        // The monitor could not start, so each pending item is logged with the
                        // translated message. It gets a non-failed row and advances ItemsDone on
                        // its own buffer.
                        foreach (var pending in pendingItems)
                        {
                            #region TCIP DownloadItems Action

                            var result = AppSettings.MessageCatalog.Translate("[");
                            ErrorLog.Write(new LogEntry(
                                "[" + pending.Item.ItemName + "] \t" +
                                "[Modul/Tabl/Row: " + pending.Item.Module + "/" + pending.Item.Table + "/" + pending.Item.Row + "] \t" +
                                "[ID: " + pending.Item.ItemID + "] \t" +
                                pending.Item.ItemFormattedValue + "\t" + result, drive.DriveName, LogEntry.LogSeverity.ResultsOnly));

                            failureRows.Add(new FailureRow(pending.Item.ItemID.ToString(),
                                pending.Item.ItemName, result, false));
                            pending.ItemsList.ItemsDone += 1;
                            #endregion
                        }
                    }
                    else
                    {
                        retryPending = true;
                    }
                }
            }

            if (retryPending)
            {
                // The retry calls WriteItem without the trailing true argument used in the first
                // pass, and keeps the buffer's original by-ID flag.
                foreach (var pending in pendingItems)
                {
                    var item = pending.Item;

                    #region Info

                    // The progress here counts positions within the pending list, e.g. "1 / 2" for
                    // the first of two retried items.
                    drive.ReportStatus(DriveCommand.Info,
                        localizer.Translate(StringPool.ReadString(81264)) + ": " + (pendingItems.IndexOf(pending) + 1) + " / " + pendingItems.Count);

                    #endregion

                    byte state = (byte) LC_Internal_States.Ok;

                    var failed = false;
                    var result = string.Empty;
                    if (!drive.WriteItem(item, pending.DLByID, ref state))
                    {

                        // In this pass ItemsDone is advanced only when the write returns false. A
                        // true return leaves the counter unchanged.
                        pending.ItemsList.ItemsDone += 1;

                        // CommitValue runs only for items owned by this drive, even though the
                        // write returned false.
                        if (item.Drive == drive)
                            item.CommitValue();

                        // The only place a row is marked failed, so CountFailures and the
                        // single-row check depend on this path.
                        failed = true;


                        #region TCIP/WriteUnSure
                        if (drive.CommunicationSettings.CommunicationMode == EnumDriveCommunicationMode.TCIP)
                        {
                            switch (state)
                            {
                                case (byte) LC_Internal_States.Exception:
                                    result += result += localizer.Translate("N/A");
                                    break;
                                case (byte) LC_Internal_States.ReadWriteInconsistency:
                                    result += result += localizer.Translate("ca5 ");
                                    break;
                                default:
                                    result = result + result + TextHelper.PrefixText(StringPool.ReadString(81867));
                                    break;
                            }
                        }
                        else
                        {
                            switch (state)
                            {
                                case (byte) LC_Internal_States.ResponseTimeout:
                                    result += result += localizer.Translate("N/A");
                                    break;
                                case (byte) LC_Internal_States.LoopCheckFailed:
                                    result += result += localizer.Translate("ca5 ");
                                    break;
                                default:
                                    result = result + result + TextHelper.PrefixText(StringPool.ReadString(81867));
                                    break;
                            }
                        }
                        #endregion

                        ErrorLog.Write(new LogEntry(
                            "[" + item.ItemName + "] \t" +
                            "[Modul/Tabl/Row: " + item.Module + "/" + item.Table + "/" + item.Row + "] \t" +
                            "[ID: " + item.ItemID + "] \t" +
                            item.ItemFormattedValue + "\t" + result + " u" + state, drive.DriveName, LogEntry.LogSeverity.ResultsOnly));
                    }
                    else
                    {
                        result = TextHelper.PrefixText("[Value ignored]");
                        ErrorLog.Write(new LogEntry(
                            "[" + item.ItemName + "] \t" +
                            "[Modul/Tabl/Row: " + item.Module + "/" + item.Table + "/" + item.Row + "] \t" +
                            "[ID: " + item.ItemID + "] \t" +
                            item.ItemFormattedValue + StringPool.ReadString(81934), drive.DriveName, LogEntry.LogSeverity.ResultsOnly));
                    }
                    // Every retried item gets exactly one row, failed or not.
                    failureRows.Add(new FailureRow(item.ItemID.ToString(), item.ItemName, result, failed));
                }
                StopParRestoreMonitor();
            }

            // Reporting is skipped only when no item was buffered and no row counts as failed.
            if (itemCount > 0 || CountFailures(failureRows) != 0)
            {
                // A true result queues SetOperationMode(Normal) on the dispatcher. It runs
                // asynchronously on the UI thread rather than inside this method.
                if (ResolveFailureResult(showResults, failureRows))
                {
                    Dispatcher.BeginInvoke(new Action(() => drive.SetOperationMode(OperationMode.Normal, false)));
                }
                else if (failureRows.Count == 1)
                {
                    // Applies only when the whole run produced exactly one row. The "{0}"
                    // placeholder in the pool text is replaced with that row's ID, and the row's
                    // result text is appended after a colon.
                    if (failureRows[0].Failed)
                    {
                        // show error immediate when the download was for a single item only.
                        ErrorLog.Write(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(81955)).Replace("{0}", failureRows[0].ID.ToString()) + ": " + failureRows[0].Result, drive.DriveName, LogEntry.LogSeverity.ResultsOnly));
                    }
                }
            }
        }
        #endregion
    }
}
