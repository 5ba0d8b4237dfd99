/*
 * Runs a drive's connect, read and write workflow as a polling state machine in one loop on the
 * calling thread, steered by the currentViewMode field. Each pass first checks drive.Mode and the
 * drive's online flag, which can reset autoLoadEnabled, currentViewMode and maxRetries. It then
 * runs the switch case for the current mode, which posts a status through drive.SetStatus,
 * performs a load, read or write on the drive, and picks the next mode from ConstantPool values.
 * Fields such as loadWholeTree, isOnline, isBusy, isUploading and currentSelection are shared with
 * the rest of the class, so a change made elsewhere steers the next pass. UI work is run directly
 * when the thread has Dispatcher access and queued with BeginInvoke when it does not.
 */
using System;

namespace App.Drives
{
    public partial class MainWindow4 : LiveUserControlBase, IStreamHolder
    {
        /// <summary>
        /// Loops until canReturn is true, running one switch case per pass. Most cases finish by
        /// assigning currentViewMode, and the next pass acts on that mode. Cases that leave the
        /// mode unchanged run again on the next pass.
        /// </summary>
        private void RunStateMachine()
        {
            // The while condition reads this local only at the top of each pass, so setting it
            // mid-pass still lets the rest of that pass run.
            bool canReturn = false;

            while (!canReturn)
            {
                // This check runs before the switch on every pass. While the drive's mode differs
                // from the pooled value and the drive is online, it overwrites autoLoadEnabled,
                // currentViewMode and maxRetries before any case runs.
                if (drive.Mode != ConstantPool.ReadInt32(26043))
                {
                    if (drive.IsOnline)
                    {
                        autoLoadEnabled = ConstantPool.ReadInt32(26047) != 0;
                        currentViewMode = (ViewMode)ConstantPool.ReadInt32(26051);
                        maxRetries = (ushort)ConstantPool.ReadInt32(26055);
                    }
                }

                if (drive.Mode == ConstantPool.ReadInt32(26059) &&
                   autoLoadEnabled == false)
                {
                    autoLoadEnabled = ConstantPool.ReadInt32(26063) != 0;
                    CompareResult state = LoadDriveInfo();

                    if ((int)state == 0)
                    {
                        if (loadWholeTree)
                        {
                            currentViewMode = 
                                (ViewMode)ConstantPool.ReadInt32(26067);
                        }
                        else
                        {
                            currentViewMode = 
                                (ViewMode)ConstantPool.ReadInt32(26071);
                        }
                    }
                    else if ((int)state ==
                                ConstantPool.ReadInt32(26075))
                    {
                        currentViewMode = 
                            (ViewMode)ConstantPool.ReadInt32(26079);
                    }
                    else
                    {
                        currentViewMode = 
                            (ViewMode)ConstantPool.ReadInt32(26083);
                    }
                }

                // Each case reads currentViewMode once, at the switch. A case that changes the
                // mode partway through still runs to its break, and the new mode takes effect on
                // the next pass.
                switch (currentViewMode)
                {
                    case ViewMode.Running:
                        // The sum is cast to ushort, so it wraps modulo 65536. The test that
                        // follows is for equality, so the counter must land exactly on retryCount
                        // for the retry branch to run.
                        maxRetries = (ushort)(maxRetries +
                            ConstantPool.ReadInt32(26087));

                        if (maxRetries == retryCount)
                        {
                            // Once the retry limit is reached, the counter is reset before the
                            // status report so that a later return to this case starts counting
                            // from the pooled start value.
                            maxRetries = 
                                (ushort)ConstantPool.ReadInt32(26091);

                            currentViewMode = 
                                (ViewMode)ConstantPool.ReadInt32(26095);

                            // CheckAccess is true only on the Dispatcher's own thread. The queued
                            // operation is not awaited, so the loop goes on at once and the status
                            // report runs later on the UI thread.
                            if (this.Dispatcher.CheckAccess())
                            {
                                // If current thread is allowed to manipulate control
                                // then use it directly
                                ReportDriveStatus();
                            }
                            else
                            {
                                // If current thread is not allowed to manipulate control,
                                // then use async invocation on dispatcher

                                System.Windows.Threading.DispatcherOperation op_StateOverview =
                                this.Dispatcher.BeginInvoke(
                                (System.Windows.Threading.DispatcherPriority)ConstantPool.ReadInt32(26099),
                                new DispatchAction(ReportDriveStatus));
                            }
        
                            // This second assignment is the mode the loop actually continues with
                            // after the retry limit is hit.
                            currentViewMode = 
                                (ViewMode)ConstantPool.ReadInt32(26103);
                            break;
                        }
                        else
                        {
                            // A local copy of timeoutSeconds is counted down, so the field keeps
                            // its value for the next time this case runs.
                            ushort remainingTime;
                            remainingTime = timeoutSeconds;

                            // The wait ends either when the countdown reaches the pooled floor or
                            // when currentViewMode stops matching the pooled value. Because
                            // currentViewMode is a field, another thread changing it cuts the wait
                            // short.
                            while (remainingTime > 
                                    ConstantPool.ReadInt32(26115)  && 
                                    (int)currentViewMode == 
                                    ConstantPool.ReadInt32(26119))
                            {
                                // Each step subtracts a pooled amount and then sleeps a pooled
                                // number of milliseconds. The total wait is therefore about
                                // timeoutSeconds divided by the step, times the sleep length.
                                remainingTime = (ushort)(remainingTime -
                                    ConstantPool.ReadInt32(26107));

                                System.Threading.Thread.Sleep(
                                        ConstantPool.ReadInt32(26111));
                            }

                            // This assignment is made however the wait loop ended, so a mode set
                            // by another thread during the wait is overwritten here.
                            currentViewMode = 
                                (ViewMode)ConstantPool.ReadInt32(26123);
                            break;
                        }

                    case ViewMode.Pending:

                        // The counter is reset on each entry to this case. The inner loop runs
                        // while it is below searchDelay and is left through one of the two breaks.
                        commTimeoutTicks = ConstantPool.ReadInt32(26127);

                        while (commTimeoutTicks <
                                searchDelay)
                        {
                            if (drive.IsOnline)
                            {
                                // The status text is passed through localizer.Translate before it
                                // reaches the drive, so the shown message follows the UI language.
                                drive.SetStatus(
                                    (GalbeVan.Drive.DriveCommand)
                                    ConstantPool.ReadInt32(26131),
                                    localizer.
                                    Translate(
                                     StringPool.ReadString(81036)),
                                    ConstantPool.ReadInt32(26135) != 0);
                                
                                // When the drive reports the matching mode, this case makes the
                                // same three-way choice on LoadDriveInfo's result as the check at
                                // the top of the loop.
                                if (drive.Mode == ConstantPool.ReadInt32(26139))
                                {
                                    autoLoadEnabled = ConstantPool.ReadInt32(26143) != 0;

                                    CompareResult result = LoadDriveInfo();

                                    if ((int)result == 0)
                                    {
                                        if (loadWholeTree)
                                        {
                                            currentViewMode = 
                                                (ViewMode)ConstantPool.ReadInt32(26147);
                                        }
                                        else
                                        {
                                            currentViewMode = 
                                                (ViewMode)ConstantPool.ReadInt32(26151);
                                        }
                                    }
                                    else if ((int)result == ConstantPool.ReadInt32(26155))
                                    {
                                        currentViewMode = 
                                            (ViewMode)ConstantPool.ReadInt32(26159);
                                    }
                                    else
                                    {
                                        currentViewMode = 
                                            (ViewMode)ConstantPool.ReadInt32(26163);
                                    }
                                    break;
                                }
                            }
                            else
                            {
                                // An offline drive ends the search at once with a pooled mode.
                                // This break also exits only the inner while loop.
                                currentViewMode = 
                                    (ViewMode)ConstantPool.ReadInt32(26167);
                                break;
                            }

                            // The pause between polls keeps the loop from re-sending the status to
                            // the drive without a delay.
                            System.Threading.Thread.Sleep(
                                ConstantPool.ReadInt32(26171));
                        }

                        // A status report and a further mode change happen only if the mode chosen
                        // inside the search loop equals this pooled value. Any other mode chosen
                        // there is kept as it is.
                        if ((int)currentViewMode == ConstantPool.ReadInt32(26175))
                        {
                            if (this.Dispatcher.CheckAccess())
                            {
                                // If current thread is allowed to manipulate control
                                // then use it directly
                                ReportDriveStatus();
                            }
                            else
                            {
                                // If current thread is not allowed to manipulate control,
                                // then use async invocation on dispatcher
                                System.Windows.Threading.DispatcherOperation op_ConnectStatus =
                                this.Dispatcher.BeginInvoke(
                                (System.Windows.Threading.DispatcherPriority)ConstantPool.ReadInt32(26179),
                                new DispatchAction(ReportDriveStatus));
                            }

                            // Assigned after the report is queued or run, so a queued
                            // ReportDriveStatus may already see this newer mode.
                            currentViewMode = 
                                (ViewMode)ConstantPool.ReadInt32(26183);
                        }
                        break;

                    case ViewMode.None:

                        RestoreState();

                        // A null message is passed here, unlike the other cases, which all pass
                        // translated text.
                        drive.SetStatus(
                            (GalbeVan.Drive.DriveCommand) 
                            ConstantPool.ReadInt32(26187),
                            null,
                            ConstantPool.ReadInt32(26191) != 0);

                        System.Threading.Thread.Sleep(
                            ConstantPool.ReadInt32(26195));
                        
                        break;

                    // The view is refreshed before the mode moves on, so RefreshView2 runs once
                    // for each entry into this case.
                    case ViewMode.Queued:

                        drive.SetStatus(
                            (GalbeVan.Drive.DriveCommand)
                            ConstantPool.ReadInt32(26199),
                                localizer.
                                Translate(
                                 StringPool.ReadString(81093)),
                            ConstantPool.ReadInt32(26203) != 0);

                        RefreshView2();
                        currentViewMode = 
                            (ViewMode)ConstantPool.ReadInt32(26207);
                        break;

                    // This case sets the status and then tries LoadDriveInfo again. It falls back
                    // to cached tables unless the result is one of the two pooled values.
                    case ViewMode.Paused:

                        drive.SetStatus(
                            (GalbeVan.Drive.DriveCommand)
                            ConstantPool.ReadInt32(26211),
                                localizer.
                                Translate(
                                 StringPool.ReadString(81036)),
                            ConstantPool.ReadInt32(26215) != 0);

                        // The three branches below compare the result as an int against pooled
                        // values. Unlike the other load checks, zero gets no branch of its own
                        // here.
                        CompareResult connectResult = 
                            LoadDriveInfo();

                        if ((int)connectResult == 
                            ConstantPool.ReadInt32(26219))
                        {
                            currentViewMode = 
                                (ViewMode)ConstantPool.ReadInt32(26223);
                            // Only this outcome also resets maxRetries, so a later Running pass
                            // counts retries from the pooled start again.
                            maxRetries =
                                (ushort)ConstantPool.ReadInt32(26227);
                        }
                        else if ((int)connectResult == ConstantPool.ReadInt32(26231))
                        {
                            currentViewMode = 
                                (ViewMode)ConstantPool.ReadInt32(26235);
                        }
                        else
                        {
                            drive.SetStatus(
                                (GalbeVan.Drive.DriveCommand)
                                ConstantPool.ReadInt32(26239),
                                localizer.
                                Translate(
                                StringPool.ReadString(81150)),
                            ConstantPool.ReadInt32(26243) != 0);

                            // Casting to object makes this a reference null check that bypasses
                            // any overloaded == operator. The null test comes first, so
                            // GroupLoadedFromDriveUI is never read on a null RootGroup.
                            if ((object)drive.RootGroup != null &&
                                drive.RootGroup.GroupLoadedFromDriveUI)
                            {
                                bool useCacheFilesForTables =
                                drive.LoadTablesFromCache(
                                ref loadWholeTree, ConstantPool.ReadInt32(26247) != 0);
                            }
                            else
                            {
                                bool useCacheFilesForTables =
                                    drive.LoadTablesFromCache(
                                    ref loadWholeTree, ConstantPool.ReadInt32(26251) != 0);
                            }
                           
                            // The communication busy flag is set after the cache load returns, so
                            // it covers the state once the transfer ends.
                            drive.DriveCommunication.IsBusy =
                                    ConstantPool.ReadInt32(26255) != 0;

                            // The mode is advanced only if it still equals the pooled value. A
                            // mode changed by another thread during the load is therefore kept.
                            // The same guard follows each read in the cases below.
                            if ((int)currentViewMode == 
                                ConstantPool.ReadInt32(26259))
                            {
                                currentViewMode = 
                                    (ViewMode)ConstantPool.ReadInt32(26263);
                            }
                        }

                        break;

                    // This case reads table data into a local flag, not into loadWholeTree, so the
                    // tree setting is left alone. It then tells the main window about the read.
                    case ViewMode.Cancelled:

                        drive.SetStatus(
                            (GalbeVan.Drive.DriveCommand)
                            ConstantPool.ReadInt32(26267),
                                localizer.
                                Translate(
                                 StringPool.ReadString(81150)),
                            ConstantPool.ReadInt32(26271) != 0);

                        bool trimTableAvailable = ConstantPool.ReadInt32(26275) != 0;

                        // trimTableAvailable starts from a pooled value and may be updated by
                        // ReadTableData through ref.
                        Boolean hr_cne_zv =
                        drive.ReadTableData(
                         ref trimTableAvailable, ConstantPool.ReadInt32(26279) != 0);
                        
                        // NotifyMainWindow goes through a DispatchCallback rather than the
                        // DispatchAction used for ReportDriveStatus, but the thread handling is
                        // the same.
                        if (this.Dispatcher.CheckAccess())
                        {
                            // If current thread is allowed to manipulate control
                            // then use it directly
                            NotifyMainWindow();
                        }
                        else
                        {
                            // If current thread is not allowed to manipulate control,
                            // then use async invocation on dispatcher
                            System.Windows.Threading.DispatcherOperation op_ReadTrimData =
                                this.Dispatcher.BeginInvoke(
                                (System.Windows.Threading.DispatcherPriority)ConstantPool.ReadInt32(26283),
                                new DispatchCallback(NotifyMainWindow));
                        }

                        // The busy flag is set only after NotifyMainWindow has run or been queued.
                        drive.DriveCommunication.IsBusy =
                            ConstantPool.ReadInt32(26287) != 0;

                        if ((int)currentViewMode ==
                            ConstantPool.ReadInt32(26291))
                        {
                            currentViewMode = 
                                (ViewMode)ConstantPool.ReadInt32(26295);
                        }

                        break;

                    case ViewMode.Skipped:

                        drive.SetStatus(
                            (GalbeVan.Drive.DriveCommand)
                            ConstantPool.ReadInt32(26299),
                                localizer.
                                Translate(
                                 StringPool.ReadString(81150)),
                            ConstantPool.ReadInt32(26303) != 0);

                        // Unlike the Cancelled case, this read passes loadWholeTree by ref, so the
                        // read can change how later loads pick their mode.
                        Boolean hr_cne_tt =
                        drive.ReadTableData(
                            ref loadWholeTree, ConstantPool.ReadInt32(26307) != 0);

                        drive.DriveCommunication.IsBusy =
                            ConstantPool.ReadInt32(26311) != 0;

                        if ((int)currentViewMode ==
                            ConstantPool.ReadInt32(26315))
                        {
                            currentViewMode = 
                                (ViewMode)ConstantPool.ReadInt32(26319);
                        }
                        break;

                    case ViewMode.Retry:

                        drive.SetStatus(
                            (GalbeVan.Drive.DriveCommand)
                            ConstantPool.ReadInt32(26323),
                                localizer.
                                Translate(
                                 StringPool.ReadString(81150)),
                            ConstantPool.ReadInt32(26327) != 0);

                        // The local is seeded from the pool and passed by ref. The assignment of
                        // the return value then replaces whatever the call wrote through the ref
                        // argument.
                        Boolean hr_cne_st = ConstantPool.ReadInt32(26331) != 0;

                        hr_cne_st =
                        drive.ReadTableData(
                         ref hr_cne_st, ConstantPool.ReadInt32(26335) != 0);

                        drive.DriveCommunication.IsBusy =
                            ConstantPool.ReadInt32(26339) != 0;

                        if ((int)currentViewMode == 
                            ConstantPool.ReadInt32(26343))
                        {
                            currentViewMode = 
                                (ViewMode)ConstantPool.ReadInt32(26347);
                        }
                        break;

                    // The status text joins the translated message, a pooled separator string and
                    // the group name. currentSelection and its RootGroup must be non-null here, or
                    // building the string throws before any read.
                    case ViewMode.Complete:

                        drive.SetStatus(
                            (GalbeVan.Drive.DriveCommand)
                            ConstantPool.ReadInt32(26351),
                            localizer.
                            Translate(
                                StringPool.ReadString(81207)) +
                            StringPool.ReadString(5255) +
                            currentSelection.RootGroup.GroupName,
                             ConstantPool.ReadInt32(26355) != 0);

                        // The root group is captured once, so the read uses the same group that
                        // was named in the status text.
                        GalbeVan.ItemGroup itemGroup = currentSelection.RootGroup;
                        Boolean hr_cne_map1 = ConstantPool.ReadInt32(26359) != 0;

                        Boolean hr_cne_4 =
                        drive.ReadGroupData(
                            itemGroup, ref hr_cne_map1, ConstantPool.ReadInt32(26363) != 0);

                        drive.DriveCommunication.IsBusy =
                            ConstantPool.ReadInt32(26367) != 0;

                        if ((int)currentViewMode == 
                            ConstantPool.ReadInt32(26371))
                        {
                            currentViewMode = 
                                (ViewMode)ConstantPool.ReadInt32(26375);
                        }
                        break;

                    case ViewMode.Failed:

                        FilterState driveReadParamJob = currentSelection;

                        drive.SetStatus(
                            (GalbeVan.Drive.DriveCommand)
                            ConstantPool.ReadInt32(26379),
                            localizer.
                            Translate(
                             StringPool.ReadString(81207)) +
                            StringPool.ReadString(5255) +
                            currentSelection.RootGroup.GroupName,
                            ConstantPool.ReadInt32(26383) != 0);

                        // The cast to GalbeVan.Element throws if RootGroup is not an Element. The
                        // flag decides whether the group is read through the table list or as a
                        // plain group read.
                        if (((GalbeVan.Element)driveReadParamJob.RootGroup).HasTableListOrFlashHeaderBaseAddress == true)
                        {
                            // The lock on Items makes the clearing wait for any other code that
                            // locks the same collection. Each item is cast to FilterState, so an
                            // item of another type throws an InvalidCastException.
                            lock (driveReadParamJob.Items)
                            {
                                foreach (object item in driveReadParamJob.Items)
                                {
                                    ((FilterState)item).ClearPreview();
                                    ((FilterState)item).ClearValues();
                                }
                            }
                            // The base addresses must be set before ReadGroupFromTableList runs,
                            // since that read follows them on the drive.
                            drive.DriveCommunication.SetBaseAddresses(
                                ((GalbeVan.Element)driveReadParamJob.RootGroup).TableListBaseAddress,
                                ((GalbeVan.Element)currentSelection.RootGroup).FlashHeaderBaseAddress);

                            Boolean hr_cne_map4 =
                            drive.ReadGroupFromTableList(
                            driveReadParamJob.RootGroup, ref loadWholeTree,
                            ConstantPool.ReadInt32(26387) != 0);
                        }
                        else
                        {
                            // Without a table list, only the selection itself is cleared. Its
                            // child items keep their values.
                            driveReadParamJob.ClearPreview();
                            driveReadParamJob.ClearValues();

                            Boolean hr_cne_map3 =
                            drive.ReadGroupData(
                             driveReadParamJob.RootGroup, ref loadWholeTree,
                             ConstantPool.ReadInt32(26391) != 0);
                        }

                        // The busy flag is set after either read path returns, so it is set the
                        // same way whichever branch ran.
                        drive.DriveCommunication.IsBusy =
                             ConstantPool.ReadInt32(26395) != 0;

                        if ((int)currentViewMode == 
                            ConstantPool.ReadInt32(26399))
                        {
                            currentViewMode = 
                                (ViewMode)ConstantPool.ReadInt32(26403);
                        }

                        break;

                    // This case processes the items and waits between rounds. It moves on only
                    // when isOnline was already set on entry. Otherwise it repeats on the next
                    // pass.
                    case ViewMode.TimedOut:

                        drive.SetStatus(
                            (GalbeVan.Drive.DriveCommand)
                            ConstantPool.ReadInt32(26407),
                                localizer.
                                Translate(
                                 StringPool.ReadString(67145)),
                            ConstantPool.ReadInt32(26411) != 0);

                        // isBusy is reset from the pool before each call and passed by ref, so
                        // ProcessItems starts from the same value every round.
                        isBusy = ConstantPool.ReadInt32(26415) != 0;

                        ProcessItems(isOnline, ConstantPool.ReadInt32(26419) != 0,
                                                    ref isBusy);

                        // The sleep length depends on the communication interface type, so one
                        // interface can be polled at a different rate from the others.
                        if ((int)drive.CommunicationSettings.Interface == 
                            ConstantPool.ReadInt32(26423))
                        {
                            System.Threading.Thread.Sleep(
                                ConstantPool.ReadInt32(26427));
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(
                                ConstantPool.ReadInt32(26431));
                        }

                        // isOnline is overwritten only when it was set on entry, and only then is
                        // the mode advanced.
                        if (isOnline)
                        {
                            isOnline = ConstantPool.ReadInt32(26435) != 0;
                            currentViewMode = 
                                (ViewMode)ConstantPool.ReadInt32(26439);
                        }
                        break;

                    case ViewMode.Deferred:

                        drive.SetStatus(
                            (GalbeVan.Drive.DriveCommand)
                            ConstantPool.ReadInt32(26443),
                                localizer.
                                Translate(
                                 StringPool.ReadString(76052)),
                            ConstantPool.ReadInt32(26447) != 0);

                        // The items are written to the drive synchronously, and the mode advances
                        // once ApplyItemsToDrive returns.
                        ApplyItemsToDrive();
                        currentViewMode = 
                            (ViewMode)ConstantPool.ReadInt32(26451);

                        break;

                    // The Reset and Aborted cases share one pattern: save isOnline, overwrite it,
                    // choose a mode, build the failure report, then process items once more only
                    // if the drive was online before.
                    case ViewMode.Reset:

                        drive.SetStatus(
                            (GalbeVan.Drive.DriveCommand)
                            ConstantPool.ReadInt32(26455),
                                localizer.
                                Translate(
                                 StringPool.ReadString(81264)),
                            ConstantPool.ReadInt32(26459) != 0);

                        // prevState keeps the value from before the overwrite on the next line,
                        // and that earlier value is what gates the final ProcessItems call.
                        Boolean prevState = isOnline;
                        isOnline = ConstantPool.ReadInt32(26463) != 0;

                        currentViewMode = 
                            (ViewMode)ConstantPool.ReadInt32(26467);

                        // rt is passed by ref to ProcessItems. It is declared here, and the
                        // Aborted case reuses it because all switch sections share one scope in
                        // C#.
                        Boolean rt = ConstantPool.ReadInt32(26471) != 0;
                        BuildFailureReport();

                        if (prevState)
                        {
                            drive.SetStatus(
                            (GalbeVan.Drive.DriveCommand)
                            ConstantPool.ReadInt32(26475),
                                localizer.
                                Translate(
                                 StringPool.ReadString(67145)),
                            ConstantPool.ReadInt32(26479) != 0);

                            ProcessItems(
                            ConstantPool.ReadInt32(26483) != 0, 
                            ConstantPool.ReadInt32(26487) != 0,
                            ref rt);
                        }

                        // The valuesLoaded event fires only when the mode ends this case as zero.
                        // The null check skips the call when no handler is attached.
                        if ((int)currentViewMode == 0)
                        {
                            if (valuesLoaded != null)
                            {
                                valuesLoaded(this, drive);
                            }
                        }
                        break;

                    case ViewMode.Aborted:

                         drive.SetStatus(
                            (GalbeVan.Drive.DriveCommand)
                            ConstantPool.ReadInt32(26491),
                                localizer.
                                Translate(
                                 StringPool.ReadString(76109)),
                            ConstantPool.ReadInt32(26495) != 0);

                        // prevState was declared in the Reset section. C# lets this section assign
                        // it again because all switch sections share one scope.
                        prevState = isOnline;
                        isOnline = ConstantPool.ReadInt32(26499) != 0;

                        currentViewMode = 
                            (ViewMode)ConstantPool.ReadInt32(26503);

                        rt = ConstantPool.ReadInt32(26507) != 0;
                        // The failure report is built before the optional ProcessItems call, so it
                        // reflects the state before that last round of processing.
                        BuildFailureReport();

                        if (prevState)
                        {
                            drive.SetStatus(
                            (GalbeVan.Drive.DriveCommand)
                            ConstantPool.ReadInt32(26511),
                                localizer.
                                Translate(
                                 StringPool.ReadString(67145)),
                            ConstantPool.ReadInt32(26515) != 0);

                             ProcessItems(
                            ConstantPool.ReadInt32(26519) != 0,
                            ConstantPool.ReadInt32(26523) != 0,
                            ref rt);
                        }

                        // As in the Reset case, the event fires only when the mode ends the case
                        // as zero.
                        if ((int)currentViewMode == 0)
                        {
                            if (valuesLoaded != null)
                            {
                                valuesLoaded(this, drive);
                            }
                        }
                        break;

                    // This case works on a single entry of itemTree.Items chosen by a pooled
                    // index. The entry is re-fetched and cast to FilterState at each use, so the
                    // index must be in range and the entry must be a FilterState.
                    case ViewMode.Closed:

                        drive.SetStatus(
                            (GalbeVan.Drive.DriveCommand)
                            ConstantPool.ReadInt32(26527),
                            localizer.
                            Translate(
                             StringPool.ReadString(81207)) +
                            StringPool.ReadString(5255) +
                            ((FilterState)itemTree.Items[ConstantPool.ReadInt32(26531)]).RootGroup.GroupName,
                            ConstantPool.ReadInt32(26535) != 0);

                        // The pause runs before the clear and the read, so the status message is
                        // shown before the transfer starts.
                        System.Threading.Thread.Sleep(
                            ConstantPool.ReadInt32(26539));

                        ((FilterState)itemTree.Items[ConstantPool.ReadInt32(26543)])
                            .ClearPreview();

                        ((FilterState)itemTree.Items[ConstantPool.ReadInt32(26547)])
                            .ClearValues();

                        // loadWholeTree is passed by ref, so this read can change the value used
                        // by later load checks.
                        Boolean hr_cne_tn =
                        drive.ReadGroupData(
                         ((FilterState)itemTree.Items[ConstantPool.ReadInt32(26551)]).RootGroup, 
                         ref loadWholeTree,
                         ConstantPool.ReadInt32(26555) != 0);

                        if (!hr_cne_tn)
                        {
                           ((FilterState)itemTree.Items[ConstantPool.ReadInt32(26559)])
                                .ClearPreview();

                            ((FilterState)itemTree.Items[ConstantPool.ReadInt32(26563)])
                                .ClearValues();

                            // The translated message has the pooled placeholder string replaced
                            // with the group's UIName. It is logged under the drive's name with a
                            // pooled severity.
                            ErrorLog.Write(
                                new LogEntry(
                                    localizer.Translate(
                                        StringPool.ReadString(81321))
                                            .Replace(
                                        StringPool.ReadString(81366),
                                        ((FilterState)itemTree.Items[ConstantPool.ReadInt32(26567)]).RootGroup.UIName),
                                drive.DriveName,
                                    (LogEntry.LogSeverity)
                                    ConstantPool.ReadInt32(26571)));

                            System.Threading.Thread.Sleep(
                                ConstantPool.ReadInt32(26575));
                        }
                        else
                        {
                            // Only a successful read moves the mode on from this case.
                            currentViewMode =
                                (ViewMode)ConstantPool.ReadInt32(26579);
                        }

                        // The busy flag is set whether the read failed or succeeded.
                        drive.DriveCommunication.IsBusy =
                            ConstantPool.ReadInt32(26583) != 0;

                        break;

                    default:
                        // Any mode without its own case is replaced by a pooled mode, so an
                        // unknown value lasts for only one pass.
                        currentViewMode =
                            (ViewMode)ConstantPool.ReadInt32(26587);
                        break;
                }

                // This check runs after the switch on every pass. When an upload is flagged and a
                // communication object exists, it overrides whatever mode the case chose and
                // resets isUploading.
                if (isUploading)
                {
                    if ((object)drive.DriveCommunication != null)
                    {
                        currentViewMode = 
                            (ViewMode)ConstantPool.ReadInt32(26591);
                        isUploading = ConstantPool.ReadInt32(26595) != 0;
                    }
                }
            }
        }
    }
}
