/*
 * Shows a drive's faults as a group tree and a sortable, filterable table, and runs fault loading
 * and clearing on a background worker thread. Commands, tree selection and clear confirmations
 * never call the drive for loads or clears. They only set m_waitingMessageCounter, which
 * UpdaterThreadAction polls and resets once it has done the step. After each load the worker
 * queues a refresh through createAndFillFaultTreeView, which builds a DataTable from the selected
 * group (createFaultListDatatable) and turns its columns into GridView columns
 * (seperateFaultListViewTable). Drive events replace the tree root or trigger the same refresh,
 * and the nested text wrappers give table cells a typed sort order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalbeVan;
using RendaNia;
using DCT.Settings.FaultDiagnosticOptions;

namespace App.Drives
{
    /// <summary>
    /// Interaction logic for FaultTreeWindow.xaml
    /// </summary>
    public partial class FaultTreeWindow : LiveUserControlBase
    {
        // Name of hidden column in element parameter tables
        private const string m_hiddenTooTipColName = "HiddenToolTipColumn";
        /// <summary>
        /// Smallest width a column may keep after a header drag; Thumb_DragDelta snaps any narrower
        /// column back to this.
        /// </summary>
        private const int COLUMN_MIN_WIDTH = 20;
        private const int COLUMN_MAX_WIDTH = 250;
        private ICommand _allFaultsCommand;
        /// <summary>
        /// Command to show all faults.
        /// </summary>
        public ICommand AllFaultsCommand
        {
            get
            {
                // Created on first read and cached, so every binding shares one instance;
                // executing it only sets the load mode and the worker step, while enablement comes
                // from canShowAllFaults.
                return _allFaultsCommand ??
                    (_allFaultsCommand = new RelayCommand(
                        param => showAllFaults(), param => canShowAllFaults()));
            }
        }
        private ICommand _activeFaultsCommand;
        /// <summary>
        /// Command to show active faults.
        /// </summary>
        public ICommand ActiveFaultsCommand
        {
            get
            {
                // Same lazy pattern; executing it switches the mode to active faults and queues
                // step 1 for the worker.
                return _activeFaultsCommand ??
                    (_activeFaultsCommand = new RelayCommand(
                        param => showActiveFaults(), param => canShowActiveFaults()));
            }
        }
        private ICommand _faultHistoryCommand;
        /// <summary>
        /// Command to show history faults.
        /// </summary>
        public ICommand FaultHistoryCommand
        {
            get
            {
                // Same lazy pattern; executing it switches the mode to fault history and queues
                // step 1 for the worker.
                return _faultHistoryCommand ??
                    (_faultHistoryCommand = new RelayCommand(
                        param => showFaultHistory(), param => canShowFaultHistory()));
            }
        }
        private ICommand _clearActiveFaultsCommand;
        /// <summary>
        /// Command to show clear active faults question window.
        /// </summary>
        public ICommand ClearActiveFaultsCommand
        {
            get
            {
                // Runs the confirmation flow only; the clear itself happens later on the updater
                // thread as step 3.
                return _clearActiveFaultsCommand ??
                    (_clearActiveFaultsCommand = new RelayCommand(
                        param => showClearActiveFaultsQuestion(),
                        param => canShowClearActiveFaultsQuestion()));
            }
        }
        private ICommand _clearFaultHistoryCommand;
        /// <summary>
        /// Command to show clear fault history question window.
        /// </summary>
        public ICommand ClearFaultHistoryCommand
        {
            get
            {
                // Runs the confirmation flow only; the updater thread performs the clear as step
                // 4.
                return _clearFaultHistoryCommand ??
                    (_clearFaultHistoryCommand = new RelayCommand(
                        param => showClearFaultHistoryQuestion(),
                        param => canShowClearFaultHistoryQuestion()));
            }
        }
        // Element Tooltip Column name
        private string m_elementTooltipColName;
        // Which faults are loaded and cleared by the updater thread.
        private GalbeVan.Drive.DriveState m_driveState;
        // Text to filter the fault list with.
        private string m_textFind;
        // The currently selected tree item.
        private FilterState m_selectedGroup;
        // Monitor message and active item data update thread.
        private Thread m_updaterThread;
        // The step the updater thread executes next.
        private int m_waitingMessageCounter;
        /// <summary>
        /// Set to true by the updater thread once the drive reports MONITOR mode, and nothing in
        /// this class sets it back; tree selection queues a group load only after that.
        /// </summary>
        bool m_checkMonitorScanStates;
        //check AutoLoad option in FaultDiagnosticOptions what should we do
        //auto load faults for active or fault history.
        private AutoLoad m_autoLoadOption;
        // Whether all faults are printed.
        private bool printAllFaults;
        // Whether clearing faults must be confirmed.
        bool m_Permission;
        /// <summary>
        /// Passed by ref into the drive's load calls, so the drive may change it between loads; it
        /// starts from the LoadWholeFaultTreeStructure option.
        /// </summary>
        bool m_updateFaultfTree;
        /// <summary>
        /// Message catalog for localized texts, used by the worker for busy messages and by the
        /// find box for its hint text.
        /// </summary>
        private LocalizationManager m_localizer;
        // False while a view refresh is queued on the dispatcher.
        private bool m_isRefreshAllowed;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="drive">Drive</param>
        /// <param name="settings">Offline monitor report</param>
        public FaultTreeWindow(
            GalbeVan.Drive drive, Stream settings = null) : base(drive)
        {
            // Placeholder until createFaultListDatatable replaces it with the localized fault-time
            // header; GetParameterTable removes whichever column this names.
            m_elementTooltipColName = "Common_strHiddenTooltipColName";
            m_textFind = string.Empty;
            m_updateFaultfTree = AppSettings.AppConfig.FaultOptions.LoadWholeFaultTreeStructure;
            // No refresh is queued yet, so the first createAndFillFaultTreeView call is allowed to
            // queue one.
            m_isRefreshAllowed = true;
            // The control is its own binding source, so the XAML can reach the command properties
            // above.
            this.DataContext = this;
            try
            {
                this.drive = drive;
                this.drive.FaultGroupReceived += new GalbeVan.Drive.DriveGroupsHandler(m_drive_FaultGroupReceived);
                // Creates the named controls; every step below touches them, so no control access
                // may move above this call.
                InitializeComponent();
                this.Name = "FaultDiagnosis";

                // Must be assigned before setToolTips and LoadPrintOption, which both look up the
                // find-box hint text through m_localizer.
                m_localizer = AppSettings.MessageCatalog;

                // set button images.
                setButtonImages();

                setToolTips();
                // Reads the print and fault options, which re-reads m_updateFaultfTree and sets
                // whether clears need confirmation.
                initPrintedColumns();

                if (this.drive != null)
                {
                    // Lets the drive ask for a refresh when a group inside the current fault tree
                    // changes.
                    this.drive.NecessaryGroupsForFvView += new GalbeVan.Drive.DriveFaultHandler(m_drive_NecessaryGroupsForFvView);
                }

                // The worker starts in step 0 and keeps polling until a command changes the step;
                // it starts before any offline data below is loaded.
                m_updaterThread = new Thread(UpdaterThreadAction);
                m_updaterThread.Start();
                // These handlers keep a hint text inside the find box while it is empty and
                // reapply the filter as the user types.
                findTextBox.GotMouseCapture += new MouseEventHandler(textFind_GotMouseCapture);
                findTextBox.GotFocus += new RoutedEventHandler(textFind_GotFocus);
                findTextBox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(textFind_GotKeyboardFocus);
                findTextBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(textFind_LostKeyboardFocus);
                findTextBox.KeyUp += new KeyEventHandler(textFind_KeyUp);

                //Load ConvPairTable data if it is offline monitor
                if (settings != null)
                {
                    // An offline report replaces the drive's fault group and conversion tables
                    // with data from the stream.
                    PopulateOfflineMonitorData(settings);
                }
            }
            catch (Exception ex)
            {
                // Any failure above ends construction here and is only logged; for example a
                // tooltip error skips the options, the event hookup and the worker start.
                ErrorLog.ReportError(new LogEntry(
                    TextHelper.PrefixText("FaultDiagnosisView error: ") + TextHelper.FormatMessage(ex.Message),
                    this.drive.DriveName, LogEntry.LogSeverity.Error));
            }
        }

        /// <summary>
        /// Thread Function to wait monitor message
        /// and update view data.
        /// </summary>
        private void UpdaterThreadAction()
        {
            // Runs until the thread is aborted; each pass performs at most one step and then
            // sleeps, so an idle loop polls about every 200 ms (100 ms in step 0 plus 100 ms
            // below).
            while (true)
            {
                if (drive.Mode == DriveCommunicationMode.MONITOR)
                    m_checkMonitorScanStates = true;

                // The step is written by the UI thread and read here; each working step sets it
                // back when done so the same load or clear is not repeated on the next pass.
                switch (m_waitingMessageCounter)
                {
                    case 0:
                        // Step 0 only reports the idle command to the drive, with no message text.
                        drive.StartFaultMonitor(GalbeVan.Drive.DriveCommand.Idle, null, false);
                        Thread.Sleep(100);
                        break;
                    case 1:
                        // Step 1 shows a busy message, loads the fault set chosen by m_driveState,
                        // queues a list refresh and returns to idle.
                        drive.StartFaultMonitor(GalbeVan.Drive.DriveCommand.Busy,
                            m_localizer.LookupText("FaultDiagnose_strMonitorStart"), true);
                        drive.LoadFaults(m_driveState, ref m_updateFaultfTree);
                        createAndFillFaultTreeView();
                        ErrorLog.Write(new LogEntry(
                            TextHelper.PrefixText("FaultDiagnosisView: Create drive fault group complete."),
                            drive.DriveName, LogEntry.LogSeverity.Info));
                        m_waitingMessageCounter = 0;
                        break;
                    case 2:
                        // Step 2 loads the tree below the root group selected in
                        // treeParam_SelectedItemChanged; the busy text joins the start text and
                        // group name with a backslash, so texts A and B give A\B.
                        drive.StartFaultMonitor(GalbeVan.Drive.DriveCommand.Busy,
                            String.Format(@"{0}\{1}", m_localizer.LookupText("FaultDiagnose_strMonitorStart"), m_selectedGroup.RootGroup.GroupName),
                            true);
                        drive.LoadFaultTree(m_selectedGroup.RootGroup, ref m_updateFaultfTree, true);
                        createAndFillFaultTreeView();
                        ErrorLog.Write(new LogEntry(
                            m_selectedGroup.RootGroup.GroupName + TextHelper.PrefixText(": fault tree loaded."),
                            drive.DriveName, LogEntry.LogSeverity.Info));
                        m_waitingMessageCounter = 0;
                        break;
                    case 3:
                        // Step 3 clears active faults, then empties the list columns on the UI
                        // thread through the dispatcher.
                        drive.StartFaultMonitor(GalbeVan.Drive.DriveCommand.Busy,
                            m_localizer.LookupText("FaultDiagnose_strMonitorStart"), true);
                        drive.ClearActiveFaults();
                        ErrorLog.Write(new LogEntry(
                            TextHelper.PrefixText("FaultDiagnosisView: Clear active faults complete."),
                            drive.DriveName, LogEntry.LogSeverity.Info));
                        groupTree.Dispatcher.BeginInvoke(new RefreshDelegate(clearListColumns));
                        // While fault history is shown, clearing active faults goes back to idle
                        // after a 1 s pause; in any other mode step 1 reloads the current fault
                        // set so the list is rebuilt.
                        if (m_driveState == GalbeVan.Drive.DriveState.FaultHistory)
                        {
                            m_waitingMessageCounter = 0;
                            Thread.Sleep(1000);
                        }
                        else
                        {
                            m_waitingMessageCounter = 1;
                        }
                        break;
                    case 4:
                        // Step 4 mirrors step 3 for the fault history.
                        drive.StartFaultMonitor(GalbeVan.Drive.DriveCommand.Busy,
                            m_localizer.LookupText("FaultDiagnose_strMonitorStart"), true);
                        drive.ClearFaultHistory();
                        ErrorLog.Write(new LogEntry(
                            TextHelper.PrefixText("FaultDiagnosisView: Clear fault history complete."),
                            drive.DriveName, LogEntry.LogSeverity.Info));
                        groupTree.Dispatcher.BeginInvoke(new RefreshDelegate(clearListColumns));
                        // Here active faults is the mode that needs no reload; any other mode is
                        // reloaded through step 1.
                        if (m_driveState == GalbeVan.Drive.DriveState.ActiveFaults)
                        {
                            m_waitingMessageCounter = 0;
                            Thread.Sleep(1000);
                        }
                        else
                        {
                            m_waitingMessageCounter = 1;
                        }
                        break;
                }
                // Thread Sleep 100msec to release main thread
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Stop update view thread.
        /// </summary>
        public void StopRefreshThread()
        {
            // Abort is the only way the worker loop ends; the null check covers a constructor that
            // failed before the thread was created.
            if (m_updaterThread != null)
                m_updaterThread.Abort();
        }

        /// <summary>
        /// Restart Monitoring thread.
        /// </summary>
        public void RestartRefreshThread()
        {
            // Reset before the new thread starts, so it begins idle instead of repeating a pending
            // load or clear.
            m_waitingMessageCounter = 0;
            m_updaterThread.Abort();
            m_updaterThread = new Thread(UpdaterThreadAction);
            m_updaterThread.Start();
        }

        /// <summary>
        /// Refresh the view if the changed group belongs to the fault tree.
        /// </summary>
        /// <param name="itemGroup">Changed group</param>
        void m_drive_NecessaryGroupsForFvView(ItemGroup itemGroup)
        {
            // Groups outside the current fault tree are ignored; matching ones go through the
            // coalescing refresh.
            if (drive.FaultGroup != null)
            {
                if (drive.FaultGroup.hasChild(itemGroup))
                {
                    createAndFillFaultTreeView();
                }
            }
        }

        /// <summary>
        /// Queue a refresh of the fault list unless one is already queued.
        /// </summary>
        private void createAndFillFaultTreeView()
        {
            // Coalesces refreshes: while one is queued, further calls do nothing. If the worker
            // and a drive event call three times before the dispatcher runs, one refresh happens,
            // and it reads the selected group when it runs.
            if (m_isRefreshAllowed)
            {
                m_isRefreshAllowed = false;
                // Callers include the worker thread and drive events, so the table rebuild is
                // marshalled onto the tree's UI thread.
                groupTree.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Reopened before the rebuild, so a request arriving during it queues another
                    // refresh instead of being dropped.
                    m_isRefreshAllowed = true;
                    if (m_selectedGroup != null)
                    {
                        updateViewForSelectedContent(m_selectedGroup);
                    }
                }));
            }
        }

        /// <summary>
        /// selected tree item changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeParam_SelectedItemChanged(Object sender,
            RoutedPropertyChangedEventArgs<object> e)
        {
            // Selection changes to anything that is not a FilterState, including a cleared
            // selection, leave the view unchanged.
            FilterState newGroup = e.NewValue as FilterState;
            if (newGroup == null)
            {
                return;
            }

            bool loadGroupOnSelect = true;
            m_selectedGroup = newGroup;
            if (!m_selectedGroup.RootGroup.GroupLoadedFromDrive)
            {
                if (loadGroupOnSelect)
                {
                    // A group not yet loaded is queued as step 2 only when the drive is online,
                    // monitor mode has been seen and the worker is idle, so a pending load or
                    // clear is never overwritten.
                    if (drive.IsOnline && m_checkMonitorScanStates && m_waitingMessageCounter == 0)
                    {
                        m_waitingMessageCounter = 2;
                    }
                }
            }

            // Create data table from FaultTreeGroup and fill data.
            updateViewForSelectedContent(newGroup);
        }

        /// <summary>
        /// Copy the rows shown in the fault list into a table without the hidden columns.
        /// </summary>
        /// <returns>DataTable</returns>
        public DataTable GetParameterTable()
        {
            // The schema comes from the table behind the first shown row, so an empty list yields
            // a table without columns.
            DataTable table = null;
            // Items reflects the list view's current order and filter, so the copy matches what is
            // on screen.
            foreach (DataRowView rowView in parameterList.Items)
            {
                if (table == null)
                {
                    // Copy followed by Clear keeps the columns and their types but drops every
                    // row, so only the shown rows get imported.
                    table = rowView.Row.Table.Copy();
                    table.Clear();
                }
                table.ImportRow(rowView.Row);
            }
            if (table == null)
            {
                table = new DataTable();
            }
            // Both hidden columns are dropped; once faults with a timestamp have been listed,
            // m_elementTooltipColName names the fault-time column, so that column is left out too.
            if (table.Columns.Contains(m_hiddenTooTipColName))
            {
                table.Columns.Remove(m_hiddenTooTipColName);
            }
            if (table.Columns.Contains(m_elementTooltipColName))
            {
                table.Columns.Remove(m_elementTooltipColName);
            }
            return table;
        }

        /// <summary>
        /// Loads Offline monitor parameters
        /// </summary>
        /// <param name="settings">Offline report stream</param>
        private void PopulateOfflineMonitorData(Stream settings)
        {
            // Reads the report stream into a fault group and conversion tables, then installs both
            // on the drive.
            try
            {
                //Convert Stream into DataTable
                ArchiveJob reportLoader = new ArchiveJob(
                    ArchiveJob.WriterMode.DCT,
                    drive.CommunicationSettings.CASCommDCT,
                    ArchiveJob.WriterTarget.Default, "");

                ItemGroup faultGroup = null;
                ConvPairTables convPairTable = null;

                // Both ref arguments start null and are filled by the loader; the drive takes
                // whatever comes back.
                reportLoader.ConverReportStreamToDataTable(settings, drive, ref faultGroup, ref convPairTable);

                drive.SetFaultGroup(faultGroup);
                drive.ConvPairTableStorage = convPairTable;
            }
            catch (Exception ex)
            {
                // Only the message survives the rethrow; the constructor's catch logs it.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// If any change in FaultTreeGroup of Drive, need to update TreeView
        /// </summary>
        /// <param name="group"></param>
        void m_drive_FaultGroupReceived(ItemGroup group)
        {
            // Drive events can arrive on any thread, so the tree rebuild is queued on the tree's
            // dispatcher.
            groupTree.Dispatcher.BeginInvoke(new Action(() => createAndFillFaultTreeView(group)));
        }

        /// <summary>
        /// update tree view
        /// </summary>
        /// <param name="group">Item for update</param>
        private void createAndFillFaultTreeView(ItemGroup group)
        {
            // The tree holds at most one root item; a null group leaves it empty.
            groupTree.Items.Clear();
            if (group != null)
            {
                // Add returns the new item's index, which is used to mark the new root as
                // selected.
                int newItem
                    = groupTree.Items.Add(new FilterState(group, logger, null));
                ((FilterState)groupTree.Items[newItem]).IsSelected = true;
            }
        }

        /// <summary>
        /// column header click to sort.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listParam_Click(object sender, RoutedEventArgs e)
        {
            // Clicks from inside a header arrive through OriginalSource; anything that is not a
            // header, or the filler header without a column, is ignored.
            GridViewColumnHeader columnHeader =
                e.OriginalSource as GridViewColumnHeader;

            if ((null == columnHeader) || (null == columnHeader.Column))
            {
                return;
            }

            // Sorting goes by header text, which equals the DataTable column name set in
            // seperateFaultListViewTable.
            ColumnSorter.SortParameterColum(parameterList, columnHeader.Column.Header.ToString());
        }

        /// <summary>
        /// Adjust parameter list column width for long name.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Thumb myThumb = e.OriginalSource as Thumb;

            GridViewColumnHeader myHeader =
                myThumb.TemplatedParent as GridViewColumnHeader;

            if (myHeader == null)
                return;

            // Only the minimum is enforced: a drag that leaves a column narrower than 20 sets it
            // back to 20.
            if (myHeader.Column.ActualWidth < COLUMN_MIN_WIDTH)
            {
                myHeader.Column.Width = COLUMN_MIN_WIDTH;
            }
        }

        /// <summary>
        /// fill list view for selected group
        /// </summary>
        /// <param name="tvItem">The group to be focused.</param>
        private void updateViewForSelectedContent(FilterState tvItem)
        {
            // The table is rebuilt from the group on every refresh, so it picks up new values and
            // the current find text; both the help column and the fault-time column are requested.
            this.seperateFaultListViewTable(
                createFaultListDatatable(
                    tvItem.RootGroup, true, true),
                parameterList);
        }

        /// <summary>
        /// Remove all columns of the fault list.
        /// </summary>
        private void clearListColumns()
        {
            ((GridView)parameterList.View).Columns.Clear();
        }

        /// <summary>
        /// set fault table view and column data.
        /// </summary>
        /// <param name="table">Data Table</param>
        /// <param name="listView">Listview to show</param>
        private void seperateFaultListViewTable(DataTable table, ListView listView)
        {
            // Any failure, such as the null table returned for a missing group, is swallowed and
            // leaves the list with its columns already cleared.
            try
            {
                // Initialize gridview coulmn group
                ((GridView)listView.View).Columns.Clear();

                // Column 0 is the hidden help column only under this settings value, the same
                // condition under which createFaultListDatatable adds it, so both checks must
                // change together.
                int pos = 0;
                // Skip the hidden tooltip column.
                if (drive.CommunicationSettings.CommSettingDataItemsAreAddedOrDeleted == ValueAddedOrDeleted.NOT_ADDED_OR_NOT_DELETED)
                {
                    pos = 1;
                }
                // Create gridview column for all data table columns.
                for (int i = pos; i < table.Columns.Count; i++)
                {
                    // get the column at index.
                    DataColumn column = table.Columns[i];

                    // make column information for gridview.
                    GridViewColumn gridColumn = new GridViewColumn();
                    // The header equals the column name, which sorting and GetParameterTable rely
                    // on.
                    gridColumn.Header = column.ColumnName;

                    // Binds through the DataRowView indexer; WPF path syntax needs ^ before ^, [,
                    // ] and commas, so a column named Speed[rpm] binds as [Speed^[rpm^]].
                    gridColumn.DisplayMemberBinding = new Binding("[" + column.ColumnName.Replace("^", "^^").Replace("[", "^[").Replace("]", "^]").Replace(",", "^,") + "]");

                    // column add to gridview.
                    ((GridView)listView.View).Columns.Add(gridColumn);
                }

                // The rows reach the list through its DataContext.
                parameterList.DataContext = table;
            }
            catch (Exception)
            {
                // nothing to do.
            }
        }

        /// <summary>
        /// Create Data table from FaultTreeGroup.
        /// </summary>
        /// <param name="faultGroup">Selected Item Group</param>
        /// <param name="showDescription">Add the hidden tooltip column</param>
        /// <param name="showFaultTime">Add the fault time column</param>
        /// <returns>DataTable</returns>
        private DataTable createFaultListDatatable(ItemGroup faultGroup, bool showDescription, bool showFaultTime)
        {
            // A missing group yields null, which seperateFaultListViewTable absorbs in its catch.
            if (faultGroup == null)
            {
                return null;
            }

            DataTable tempResult = new DataTable();

            // Stays 0 when the drive is offline or the read fails, and a 0 suppresses the
            // fault-time column entirely.
            long timesStamp = 0;

            if (drive.IsOnline)
            {
                try
                {
                    // Read once per rebuild as the reference value that each row's fault time is
                    // subtracted from.
                    SignalReference pMsgTimes = drive.DriveCommunication.GetMsg("F.Times", 0);

                    List<string> pMsgValue = new List<string>();

                    List<SignalReference> msgListForRead = new List<SignalReference> { pMsgTimes };

                    if (drive.DriveCommunication.ReadMessage(msgListForRead, ref pMsgValue))
                    {
                        // A reply that is not a number leaves timesStamp at 0.
                        long.TryParse(pMsgValue[0], out timesStamp);
                    }
                }
                catch
                {
                    // Implementation not necessary for this method.
                }
            }

            try
            {
                // Create group list for update.
                List<Element> groupForUpdate = new List<Element>();
                // Create Items filtered by selected group.
                List<Element> tempParameter = faultGroup.Children;
                // If the group has subgroups, each subgroup becomes a row candidate; otherwise the
                // group itself is the only candidate.
                if (tempParameter.FindAll(
                    p => p is ItemGroup).Count
                    > 0)
                    groupForUpdate = tempParameter.FindAll(
                        p => p is ItemGroup);
                else
                    groupForUpdate.Add(faultGroup);

                // Only groups already loaded from the drive are listed; others appear after step 2
                // loads them.
                foreach (ItemGroup group in groupForUpdate.FindAll(
                    p => ((ItemGroup)p).GroupLoadedFromDrive))
                {
                    // Groups without any visible item produce no row.
                    if (group.Children.FindAll(
                        p => p is GalbeVan.Item).FindAll(
                        p => ((GalbeVan.Item)p).Visible).Count > 0)
                    {
                        bool isAdded = false;
                        // Create New table row.
                        DataRow resultRow = tempResult.NewRow();

                        // Index of the next fixed leading column in the row; item values later go
                        // by column name instead.
                        int i = 0;

                        // The leading columns (hidden help, name, fault time) exist only under
                        // this settings value; otherwise rows hold item columns alone.
                        if (drive.CommunicationSettings.CommSettingDataItemsAreAddedOrDeleted == ValueAddedOrDeleted.NOT_ADDED_OR_NOT_DELETED)
                        {
                            // Added information column for tool tip because of the read performance.
                            if (showDescription)
                            {
                                // Columns are added once, by the first group that needs them, and
                                // are shared by every later row.
                                if (!tempResult.Columns.Contains(m_hiddenTooTipColName))
                                {
                                    tempResult.Columns.Add(m_hiddenTooTipColName,
                                        typeof(string));
                                }
                                resultRow[i++] = group.GroupHelp;
                            }

                            // The name header is localized, so its text depends on the message
                            // catalog.
                            if (!tempResult.Columns.Contains(m_localizer.LookupText("Common_strParamName")))
                            {
                                // Add tabel column.
                                tempResult.Columns.Add(m_localizer.LookupText("Common_strParamName"),
                                    typeof(string));
                            }
                            resultRow[i++] = group.GroupName;

                            // No fault-time column is created when the reference read gave 0.
                            if (timesStamp != 0)
                            {
                                if (showFaultTime)
                                {
                                    // This also redirects m_elementTooltipColName, so
                                    // GetParameterTable drops this column from exported tables.
                                    m_elementTooltipColName = m_localizer.LookupText("Common_strFaultTime");

                                    // Add tabel column.
                                    if (!tempResult.Columns.Contains(m_elementTooltipColName))
                                    {
                                        tempResult.Columns.Add(m_elementTooltipColName, typeof(string));
                                    }

                                    // The fault time comes from the parent of the element
                                    // GetItem(2, 0, 0) returns, and is used only when that parent
                                    // is an Item.
                                    Element faultTimeElement = group.GetItem(2, 0, 0);

                                    if (faultTimeElement.Parent != null && faultTimeElement.Parent is GalbeVan.Item)
                                    {
                                        GalbeVan.Item faultTime = faultTimeElement.Parent as GalbeVan.Item;

                                        long result = 0;

                                        // A plain number is subtracted from the reference:
                                        // reference 5000 and item value 1400 give 3600 seconds,
                                        // shown as 01:00:00.
                                        if (long.TryParse(faultTime.ItemValue, out result))
                                        {
                                            long resultTime = timesStamp - result;

                                            TimeSpan tSpan = TimeSpan.FromSeconds(resultTime);

                                            resultRow[i++] = tSpan.ToString();
                                        }
                                        else if (faultTime.IsSpecialType)
                                        {
                                            try
                                            {
                                                // Special-type values are converted to a number
                                                // through FaultTimeStamp; if that fails, the error
                                                // is logged and the cell stays empty.
                                                FaultTimeStamp iecHourMinute
                                                    = new FaultTimeStamp(faultTime.ItemValueAsArrayForSpecialType);
                                                long tempFaultTime = timesStamp - iecHourMinute.IecTimeValue;
                                                TimeSpan tSpan = TimeSpan.FromSeconds(tempFaultTime);
                                                resultRow[i++] = tSpan.ToString();
                                            }
                                            catch (Exception ex)
                                            {
                                                logger.Error("DTWResult", ex);
                                                resultRow[i++] = string.Empty;
                                            }
                                        }
                                        else
                                        {
                                            resultRow[i++] = string.Empty;
                                        }
                                    }
                                    else
                                    {
                                        resultRow[i++] = string.Empty;
                                    }
                                }
                            }
                        }
                        // Fill column from Element group.
                        foreach (GalbeVan.Item item in
                            group.Children.FindAll(
                                p => p is GalbeVan.Item).FindAll(
                                p => ((GalbeVan.Item)p).Visible))
                        {
                            // The unit is appended in brackets, so item Speed with unit rpm gives
                            // column Speed[rpm]; items with the same name and unit in different
                            // groups share one column.
                            string itemName = item.ItemName;
                            if (item.ItemUnit != string.Empty)
                            {
                                itemName += string.Format("[{0}]", item.ItemUnit);
                            }

                            DataColumn column = new DataColumn(itemName);
                            // The column type sets the sort order: IEC types 254 and 253 get the
                            // date and time-span wrappers, comparable numeric types get the number
                            // wrapper, and everything else stays text.
                            if (item.ItemIECType == 254)
                                column.DataType = typeof(DateTimeText);
                            else if (item.ItemIECType == 253)
                                column.DataType = typeof(TimeSpanText);
                            else
                            {
                                CommUtils.IECTypeConverter result = new CommUtils.IECTypeConverter();
                                if (result.isTableComparableFormat(item.ItemIECType))
                                {
                                    // Values that go through a conversion pair or are
                                    // special-typed stay text even when their IEC type is
                                    // comparable.
                                    if ((false == item.IsConvPairUsed) && (false == item.IsSpecialType))
                                    {
                                        column.DataType = typeof(NumberText);
                                    }
                                    else
                                    {
                                        column.DataType = typeof(string);
                                    }
                                }
                                else
                                {
                                    column.DataType = typeof(string);
                                }
                            }
                            // If an earlier group already created this column, its existing type
                            // wins over the one chosen here.
                            if (!tempResult.Columns.Contains(column.ColumnName))
                            {
                                tempResult.Columns.Add(column);
                            }

                            // Values are written by column name; the count check only requires
                            // that the table has more columns than the fixed ones this row filled.
                            if (resultRow.Table.Columns.Count > i)
                            {
                                // The wrapper is chosen from the table's column type, not the
                                // item's, so the stored value always matches the column's type.
                                if (resultRow.Table.Columns[itemName].DataType == typeof(DateTimeText))
                                {
                                    resultRow[itemName] = new DateTimeText(item.ItemFormattedValue);
                                }
                                else if (resultRow.Table.Columns[itemName].DataType == typeof(TimeSpanText))
                                {
                                    resultRow[itemName] = new TimeSpanText(item.ItemFormattedValue);
                                }
                                else if (resultRow.Table.Columns[itemName].DataType == typeof(NumberText))
                                {
                                    resultRow[itemName] = new NumberText(item.ItemFormattedValue);
                                }
                                else
                                {
                                    resultRow[itemName] = item.ItemFormattedValue;
                                }
                            }
                        }

                        // A row is kept when any cell contains the find text, compared in
                        // lowercase under en-US rules; with no find text, every row with at least
                        // one cell is kept.
                        object[] dataCol = resultRow.ItemArray;
                        foreach (var value in dataCol)
                        {
                            // Check whether input string exist or not.
                            if (m_textFind != "")
                            {
                                // Unset cells hold DBNull, whose text is empty, so they never
                                // match a non-empty find text.
                                if (!((value.ToString().ToLower(new CultureInfo("en-US", false))
                                    .Contains(m_textFind.ToLower(new CultureInfo("en-US", false))))))
                                {
                                    continue;
                                }
                            }
                            isAdded = true;
                        }
                        // Add New Row
                        if (isAdded)
                            tempResult.Rows.Add(resultRow);
                    }
                }
            }
            catch (Exception)
            {
            }
            // Any error while building rows is swallowed, and the rows built so far are returned.
            return tempResult;
        }

        /// <summary>
        /// Load all faults.
        /// </summary>
        private void showAllFaults()
        {
            // The mode is set before the step, so the worker already sees the new mode when it
            // runs step 1.
            m_driveState = GalbeVan.Drive.DriveState.AllFaults;
            m_waitingMessageCounter = 1;
        }

        /// <summary>
        /// Load active faults.
        /// </summary>
        private void showActiveFaults()
        {
            // Same pattern: mode first, then step 1 for the worker.
            m_driveState = GalbeVan.Drive.DriveState.ActiveFaults;
            m_waitingMessageCounter = 1;
        }

        /// <summary>
        /// Load fault history.
        /// </summary>
        private void showFaultHistory()
        {
            m_driveState = GalbeVan.Drive.DriveState.FaultHistory;
            m_waitingMessageCounter = 1;
        }

        /// <summary>
        /// Ask whether active faults shall be cleared and clear them.
        /// </summary>
        private void showClearActiveFaultsQuestion()
        {
            // Starts as Yes, so when confirmation is turned off the clear is queued without
            // asking.
            MessageBoxResult result = MessageBoxResult.Yes;
            if (m_Permission)
            {
                MainWindow3 mainWindow = Application.Current.MainWindow as MainWindow3;
                ConfirmDialog dialog = new ConfirmDialog(mainWindow,
                    AppSettings.MessageCatalog.LookupText("FaultDiagnose_strFaultView"),
                    AppSettings.MessageCatalog.LookupText("FaultDiagnose_strClearActiveFaultsQuestion"));
                result = dialog.ShowQuestion();
            }
            if (result == MessageBoxResult.Yes)
            {
                // Only queues step 3; the worker performs the clear and decides whether to reload.
                m_waitingMessageCounter = 3;
            }
        }

        /// <summary>
        /// Ask whether the fault history shall be cleared and clear it.
        /// </summary>
        private void showClearFaultHistoryQuestion()
        {
            MessageBoxResult result = MessageBoxResult.Yes;
            if (m_Permission)
            {
                MainWindow3 mainWindow = Application.Current.MainWindow as MainWindow3;
                ConfirmDialog dialog = new ConfirmDialog(mainWindow,
                    AppSettings.MessageCatalog.LookupText("FaultDiagnose_strFaultView"),
                    AppSettings.MessageCatalog.LookupText("FaultDiagnose_strClearFaultHistoryQuestion"));
                result = dialog.ShowQuestion();
            }
            if (result == MessageBoxResult.Yes)
            {
                // Queues step 4 for the worker, which applies the matching reload rule.
                m_waitingMessageCounter = 4;
            }
        }

        private void textFind_KeyUp(object sender, KeyEventArgs e)
        {
            // The filter is reapplied after every key release.
            applyFindFilter();
        }

        private void textFind_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Entering the box in any way empties it and removes the hint; the mouse-capture and
            // focus handlers below do the same.
            findTextBox.Text = string.Empty;
            e.Handled = true;
        }

        private void textFind_GotFocus(object sender, RoutedEventArgs e)
        {
            findTextBox.Text = string.Empty;
            e.Handled = true;
        }

        private void textFind_GotMouseCapture(object sender, MouseEventArgs e)
        {
            findTextBox.Text = string.Empty;
            e.Handled = true;
        }

        private void textFind_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Puts the hint back when the box is left empty; applyFindFilter treats the hint as no
            // filter.
            if (findTextBox.Text.Equals(string.Empty))
            {
                findTextBox.Text = m_localizer.LookupText("Common_strHiddenToolTip");
            }
        }

        /// <summary>
        /// Take the find text as filter and refresh the fault list.
        /// </summary>
        private void applyFindFilter()
        {
            string hintText = m_localizer.LookupText("Common_strHiddenToolTip");
            // The hint text or an empty box means no filter.
            if (parameterList != null && findTextBox.Text != hintText && findTextBox.Text != string.Empty)
            {
                m_textFind = findTextBox.Text;
                if (m_selectedGroup != null)
                {
                    // Only a non-empty filter rebuilds the list at once.
                    updateViewForSelectedContent(m_selectedGroup);
                }
            }
            else
            {
                // This only resets the filter value; the shown rows change at the next rebuild,
                // such as the next worker refresh.
                m_textFind = string.Empty;
            }
        }

        /// <summary>
        /// Whether all faults are printed.
        /// </summary>
        public bool PrintAll
        {
            // Read from the application options by LoadPrintOption.
            get { return this.printAllFaults; }
        }

        public override bool CanSaveDocument()
        {
            return true;
        }

        /// <summary>
        /// Stop the updater thread and release the drive events.
        /// </summary>
        public override void PrintContent()
        {
            // Stops the worker and unsubscribes both drive events; a new delegate with the same
            // target and method removes the earlier subscription.
            StopRefreshThread();
            if (drive != null)
            {
                drive.NecessaryGroupsForFvView -= new GalbeVan.Drive.DriveFaultHandler(m_drive_NecessaryGroupsForFvView);
                drive.FaultGroupReceived -= new GalbeVan.Drive.DriveGroupsHandler(m_drive_FaultGroupReceived);
            }
        }

        /// <summary>
        /// Open the help of the fault view.
        /// </summary>
        public override void RefreshView()
        {
            // Help opens only while the view is attached.
            if (IsAttached)
            {
                AppSettings.MessageBus.RequestHelp(HelpLauncher.HelpTopicId.Topic29, floatingWindow);
            }
        }

        /// <summary>
        /// Copy a screen capture of the view to the clipboard.
        /// </summary>
        public override void UpdateState()
        {
            // Captures the content grid at 96 DPI, its actual size truncated to whole pixels, then
            // puts the bitmap on the clipboard.
            RenderTargetBitmap rendBmp = new RenderTargetBitmap(
                (int)contentGrid.ActualWidth, (int)contentGrid.ActualHeight, 96, 96, PixelFormats.Default);
            rendBmp.Render(contentGrid);

            Clipboard.SetDataObject(new DataObject(DataFormats.Bitmap, rendBmp));
        }

        public override bool CanUndo()
        {
            return true;
        }

        /// <summary>
        /// If Parameters are empty, return false.
        /// </summary>
        public override bool CanBePrinted
        {
            get
            {
                // At least one shown row is needed.
                if (parameterList.Items.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Return true if the grid contains the given column.
        /// </summary>
        /// <param name="headerColumn">column to look for</param>
        /// <returns>the column's existence</returns>
        private bool isExistGridColumn(AutoResizeColumn headerColumn)
        {
            // Columns are matched with Equals; any error is rethrown with the method name as
            // prefix.
            try
            {
                foreach (AutoResizeColumn column in ((GridView)parameterList.View).Columns)
                {
                    if (column.Equals(headerColumn))
                        return true;
                }
                return false;
            }
            catch (Exception e)
            {
                throw new Exception("isExistGridColumn :" + e.Message);
            }
        }

        /// <summary>
        /// Setting icon images for buttons.
        /// </summary>
        /// <param name="button">Button to apply</param>
        /// <param name="imagePath">Image file path to apply</param>
        private void setImageToButton(ButtonBase button, string imagePath)
        {
            // When the loader returns null, the button content stays unchanged.
            Image myImage = ImageLoader.LoadSingleFromImage(imagePath);
            if (myImage != null)
            {
                myImage.Style = (Style)Application.Current.Resources["ButtonImageStyle"];
                // Change the Button Content
                button.Content = myImage;
            }
        }

        /// <summary>
        /// set button images.
        /// </summary>
        private void setButtonImages()
        {
            try
            {
                // Images are looked up in the application base directory; a loader exception is
                // rethrown as a button image error.
                string imageFolder = AppDomain.CurrentDomain.BaseDirectory;
                setImageToButton(iconToggle, Path.Combine(imageFolder, "faults_all.png"));
                setImageToButton(listToggle, Path.Combine(imageFolder, "faults_active.png"));
                setImageToButton(treeToggle, Path.Combine(imageFolder, "faults_history.png"));
                setImageToButton(detailToggle, Path.Combine(imageFolder, "faults_clearActive.png"));
                setImageToButton(groupToggle, Path.Combine(imageFolder, "faults_clearHistory.png"));
                setImageToButton(helpButton, Path.Combine(imageFolder, "menu_help.png"));
                setImageToButton(exportButton, Path.Combine(imageFolder, "menu_exportToCSV.png"));
                setImageToButton(printButton, Path.Combine(imageFolder, "menu_print.png"));
                setImageToButton(clearButton, Path.Combine(imageFolder, "menu_clear.png"));
                setImageToButton(findButton, Path.Combine(imageFolder, "menu_find.png"));
                logoImage.Source = ImageLoader.LoadBitmap(Path.Combine(imageFolder, "logo.png"));
            }
            catch (Exception ex)
            {
                throw new Exception("Button Image Setting error: " + ex.Message);
            }
        }

        /// <summary>
        /// Set Tool tip to UI Components.
        /// </summary>
        private void setToolTips()
        {
            try
            {
                // Tooltips bind by XPath into the main window's languageData XmlDataProvider, so
                // they follow that provider's document; a main window that is not MainWindow3
                // makes the lookup throw.
                MainWindow3 mainWindow = Application.Current.MainWindow as MainWindow3;
                XmlDataProvider provider =
                    (XmlDataProvider)mainWindow.FindResource("languageData");
                Binding menuBinding = new Binding();
                menuBinding.Source = provider;

                menuBinding.XPath = "//Control/Common_strHelpMenu";
                helpButton.SetBinding(Button.ToolTipProperty, menuBinding);
                // A fresh Binding is made for each control, because a Binding cannot be changed
                // once it is in use.
                menuBinding = new Binding();
                menuBinding.Source = provider;

                menuBinding.XPath = "//Control/FaultDiagnose_strAllFaults";
                iconToggle.SetBinding(ToggleButton.ToolTipProperty, menuBinding);
                menuBinding = new Binding();
                menuBinding.Source = provider;

                menuBinding.XPath = "//Control/FaultDiagnose_strActiveFaults";
                listToggle.SetBinding(ToggleButton.ToolTipProperty, menuBinding);
                menuBinding = new Binding();
                menuBinding.Source = provider;

                menuBinding.XPath = "//Control/FaultDiagnose_strFaultHistory";
                treeToggle.SetBinding(ToggleButton.ToolTipProperty, menuBinding);
                menuBinding = new Binding();
                menuBinding.Source = provider;

                menuBinding.XPath = "//Control/FaultDiagnose_strClearActiveFaults";
                detailToggle.SetBinding(ToggleButton.ToolTipProperty, menuBinding);
                menuBinding = new Binding();
                menuBinding.Source = provider;

                menuBinding.XPath = "//Control/FaultDiagnose_strClearFaultHistory";
                groupToggle.SetBinding(ToggleButton.ToolTipProperty, menuBinding);
                menuBinding = new Binding();
                menuBinding.Source = provider;

                menuBinding.XPath = "//Control/Common_strReport_Export_Csv";
                exportButton.SetBinding(Button.ToolTipProperty, menuBinding);
                menuBinding = new Binding();
                menuBinding.Source = provider;

                menuBinding.XPath = "//Control/Common_strPrintMenu";
                printButton.SetBinding(Button.ToolTipProperty, menuBinding);
                menuBinding = new Binding();
                menuBinding.Source = provider;

                menuBinding.XPath = "//Control/Common_strClearAllMenu";
                clearButton.SetBinding(Button.ToolTipProperty, menuBinding);
                menuBinding = new Binding();
                menuBinding.Source = provider;

                menuBinding.XPath = "//Control/Common_strFindMenu";
                findButton.SetBinding(Button.ToolTipProperty, menuBinding);
                menuBinding = new Binding();
                menuBinding.Source = provider;

                menuBinding.XPath = "//Control/Common_strHiddenToolTip";
                findTextBox.SetBinding(TextBox.ToolTipProperty, menuBinding);

                // The find box starts with the hint, which the focus handlers clear.
                findTextBox.Text = m_localizer.LookupText("Common_strHiddenToolTip");
            }
            catch (Exception ex)
            {
                throw new Exception("Tooltip Setting error: " + ex.Message);
            }
        }

        /// <summary>
        /// Initialize print and fault options.
        /// </summary>
        private void initPrintedColumns()
        {
            try
            {
                // Print options load first; a failure in either step is rethrown with an
                // initialization prefix.
                LoadPrintOption();
                LoadFaultOptions();
            }
            catch (Exception ex)
            {
                throw new Exception("Initialize settings: " + ex.Message);
            }
        }

        /// <summary>
        /// Restart the updater thread and reload the faults if active faults are shown.
        /// </summary>
        public void RestartIfLoading()
        {
            // Only while active faults are shown, the worker is restarted and step 1 reloads them;
            // the step is set after the restart because RestartRefreshThread resets it to 0.
            if (m_driveState == GalbeVan.Drive.DriveState.ActiveFaults)
            {
                RestartRefreshThread();
                m_waitingMessageCounter = 1;
            }
        }

        /// <summary>
        /// Select the first tree item.
        /// </summary>
        public void SelectFirstItem()
        {
            // Does nothing on an empty tree.
            if (groupTree.Items.Count > 0)
            {
                ((FilterState)groupTree.Items[0]).IsSelected = true;
            }
        }

        /// <summary>
        /// Read the print option and reset the find text.
        /// </summary>
        public void LoadPrintOption()
        {
            try
            {
                printAllFaults = AppSettings.AppConfig.AppOptions.PrintAll;
                // Also puts the hint text back into the find box.
                findTextBox.Text = m_localizer.LookupText("Common_strHiddenToolTip");
            }
            catch (Exception ex)
            {
                throw new Exception("Load print option: " + ex.Message);
            }
        }

        /// <summary>
        /// Read the fault diagnostic options.
        /// </summary>
        public void LoadFaultOptions()
        {
            try
            {
                // ConfirmClear decides whether the clear commands ask first; the whole-tree flag
                // overwrites any value the drive set through the load calls.
                m_Permission = AppSettings.AppConfig.FaultOptions.ConfirmClear;
                m_autoLoadOption = AppSettings.AppConfig.FaultOptions.DefaultLoadingAction;
                m_updateFaultfTree = AppSettings.AppConfig.FaultOptions.LoadWholeFaultTreeStructure;
            }
            catch (Exception ex)
            {
                throw new Exception("Load fault options: " + ex.Message);
            }
        }

        /// <summary>
        /// Parameter Column Comparing
        /// </summary>
        private class TimeSpanText : IComparable
        {
            /// <summary>
            /// String constructor
            /// </summary>
            /// <param name="str">input</param>
            public TimeSpanText(string str)
            {
                this.Text = str;
            }
            /// <summary>
            /// Text information
            /// </summary>
            private string Text { get; set; }
            /// <summary>
            /// Convert to string
            /// </summary>
            /// <returns>string value</returns>
            public override string ToString()
            {
                return this.Text;
            }
            /// <summary>
            /// WsDepth Property
            /// </summary>
            private TimeSpan wsDepth
            {
                get
                {
                    int hours = 0;
                    int minutes = 0;
                    int seconds = 0;
                    try
                    {
                        // Parses days, hours, minutes and seconds: "1d 2hd30*15" splits on 'd'
                        // into "1", " 2h" and "30*15", giving 24 + 2 = 26 hours, 30 minutes and 15
                        // seconds.
                        string[] result1 = Text.Split('d');
                        string resultDay = result1[0];
                        // Only '#' and 'a' are trimmed from the day part, so any other leftover
                        // character makes the conversion throw.
                        hours = Convert.ToInt32(resultDay.Trim(new char[] { '#', 'a' })) * 24;
                        int dayHours = hours;
                        string resultTime = result1[1];
                        hours = dayHours + Convert.ToInt32(resultTime.Trim(new char[] { 'h', ' ' }));
                        string[] result2 = result1[2].Split('*');
                        minutes = Convert.ToInt32(result2[0].Trim());
                        seconds = Convert.ToInt32(result2[1].Trim());
                    }
                    catch (Exception)
                    {
                        // On a parse failure the parts read so far are kept and the rest stay 0;
                        // for example "5" gives 120 hours, because the day part parses before the
                        // missing hour part fails.
                        if (hours < 0)
                            hours = 0;
                    }
                    return new TimeSpan(hours, minutes, seconds);
                }
            }
            /// <summary>
            /// Interface implements
            /// </summary>
            /// <param name="obj">target</param>
            /// <returns>comparing result integer</returns>
            public int CompareTo(Object obj)
            {
                // Anything other than another TimeSpanText, DBNull included, ranks below this
                // value.
                if (obj is TimeSpanText)
                {
                    return this.wsDepth.CompareTo(((TimeSpanText)obj).wsDepth);
                }
                return 1;
            }
        }

        /// <summary>
        /// Parameter Column Comparing
        /// </summary>
        private class DateTimeText : IComparable
        {
            /// <summary>
            /// Text information
            /// </summary>
            private string Text = string.Empty;
            /// <summary>
            /// String constructor
            /// </summary>
            /// <param name="str">input</param>
            public DateTimeText(string str)
            {
                this.Text = str;
            }
            /// <summary>
            /// Convert to string
            /// </summary>
            /// <returns>string value</returns>
            public override string ToString()
            {
                return this.Text;
            }
            /// <summary>
            /// WSDepth Property
            /// </summary>
            private DateTime wsDepth
            {
                get
                {
                    DateTime result;
                    // Tries day-first en-GB text as UTC, then month-first en-US text as local
                    // time, then the invariant culture, so text valid in both cultures is read
                    // day-first; text that never parses becomes MinValue and sorts first.
                    if (DateTime.TryParse(Text, CultureInfo.GetCultureInfo("en-GB"),
                        DateTimeStyles.AssumeUniversal, out result))
                    {
                        return result;
                    }
                    if (DateTime.TryParse(Text, CultureInfo.GetCultureInfo("en-US"),
                        DateTimeStyles.AssumeLocal, out result))
                    {
                        return result;
                    }
                    if (DateTime.TryParse(Text, CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal, out result))
                    {
                        return result;
                    }
                    result = DateTime.MinValue;
                    return result;
                }
            }
            /// <summary>
            /// Interface Compare method implements
            /// </summary>
            /// <param name="obj">comparing input</param>
            /// <returns>compared result -1, 0, 1</returns>
            public int CompareTo(Object obj)
            {
                if (obj is DateTimeText)
                {
                    // Other types rank below this value, as in TimeSpanText.
                    return this.wsDepth.CompareTo(((DateTimeText)obj).wsDepth);
                }
                return 1;
            }
        }

        /// <summary>
        /// Parameter Column Comparing
        /// </summary>
        private class NumberText : IComparable
        {
            /// <summary>
            /// Text information
            /// </summary>
            private string Text = string.Empty;
            /// <summary>
            /// String constructor
            /// </summary>
            /// <param name="str">input</param>
            public NumberText(string str)
            {
                this.Text = str;
            }
            /// <summary>
            /// Convert to string
            /// </summary>
            /// <returns>string value</returns>
            public override string ToString()
            {
                return this.Text;
            }
            /// <summary>
            /// WsDepth Property
            /// </summary>
            public double wsDepth
            {
                get
                {
                    // Parsed with the current culture each time it is compared; text that is not a
                    // number gives NaN, which sorts first.
                    double result;
                    return double.TryParse(Text, out result) ? result : double.NaN;
                }
            }
            /// <summary>
            /// Interface implements
            /// </summary>
            /// <param name="obj">target</param>
            /// <returns>comparing result integer</returns>
            public int CompareTo(Object obj)
            {
                // Other types rank below this value, as in the other two wrappers.
                if (obj is NumberText)
                {
                    return this.wsDepth.CompareTo(((NumberText)obj).wsDepth);
                }
                return 1;
            }
        }

        /// <summary>
        /// Used to queue clearListColumns on the dispatcher from the worker thread.
        /// </summary>
        private delegate void RefreshDelegate();

        private enum LoadStep
        {
            Idle = 0,
            LoadFaults = 1,
            LoadRootGroup = 2,
            RefreshGroups = 3,
            Done = 4,
        }
    }
}
