/*
 * Shows one drive's faults as a tree of fault groups beside a list of their items, and lets the
 * user upload all faults, active faults or the fault history, or clear the active faults or the
 * history. Command handlers and tree selection never call the drive directly: they set
 * m_treeFaults and m_workerState, and a thread started in the constructor polls that state, makes
 * the blocking drive call, and resets to Idle. A clear can instead chain into a tree upload.
 * Results reach the UI through Dispatcher.BeginInvoke, which rebuilds the list for the last
 * selected tree item or replaces the tree root when the drive reports a new fault group.
 * CreateFaultDataTable turns each loaded group into one row, filtered by the find box text, and
 * BindTableToListView builds one list column per table column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Threading;
using System.Windows.Controls.Primitives;
using RendaNia;
using RendaNia.Search;
using GalbeVan;
using RendaNia.VirtualKeyboard;
using System.IO;
using RendaNia.EventReporting;
using DCT.Settings;
using RendaNia.UIComponents;
using CustomGridViewColumn = App.Drives.AutoResizeColumn;

namespace DCT
{
    public partial class FaultDiagnosticsView : LiveUserControlBase
    {
        /// <summary>
        /// Command for uploading the whole fault set. The Execute and CanExecute handlers further
        /// down for this command and the four others follow the same scheme of queuing work for the
        /// worker thread.
        /// </summary>
        public static RoutedCommand tbAllFaultsCmd = new RoutedCommand("GetAllFaults", typeof(FaultDiagnosticsView));
        public static RoutedCommand tbActiveFaultsCmd = new RoutedCommand("GetActiveFaults", typeof(FaultDiagnosticsView));
        public static RoutedCommand tbFaultHistoryCmd = new RoutedCommand("GetFaultHistory", typeof(FaultDiagnosticsView));
        public static RoutedCommand tbClearActiveFaultsCmd = new RoutedCommand("ClearActiveFaults", typeof(FaultDiagnosticsView));
        public static RoutedCommand tbClearFaultHistoryCmd = new RoutedCommand("ClearFaultHistory", typeof(FaultDiagnosticsView));

        /// <summary>
        /// Lower bound that Thumb_DragDelta forces on a column after the user drags it narrower.
        /// </summary>
        private const int COLUMN_MIN_WIDTH = 20;
        private const int COLUMN_MAX_WIDTH = 250;

        #region Constructor

        /// <summary>
        /// Substring filter that CreateFaultDataTable applies without regard to case. An empty
        /// string lets every row through. Search sets it from the find box.
        /// </summary>
        private string m_listFilter = string.Empty;
        /// <summary>
        /// Fault set that the UploadTree state asks the drive for. After a clear, the worker also
        /// checks it to decide whether the shown data must be reloaded.
        /// </summary>
        private Drive.FaultType m_treeFaults;
        private Drive m_drive;
        /// <summary>
        /// Fault file path taken from the drive properties. The constructor parses the file only
        /// when this path is non-empty.
        /// </summary>
        private string m_sFaultFile;
        /// <summary>
        /// Tree item selected last, or null before the first selection. The UploadGroup state and
        /// every list rebuild read it, so it decides which group the list shows.
        /// </summary>
        private CustomTreeViewItem m_LastSelectedParameterTreeItem;
        private Thread m_workerThread;
        /// <summary>
        /// Holds a WorkerState value as an int. UI-thread handlers write it to queue work; the
        /// worker thread reads it and sets it back to Idle or to a follow-up state.
        /// </summary>
        private int m_workerState;
        /// <summary>
        /// Latched to true by the worker once the drive mode reads Online. Nothing in this class
        /// sets it back to false. Every command's CanExecute requires it together with
        /// m_drive.IsOnline.
        /// </summary>
        private bool m_communicationOnline;
        /// <summary>
        /// One-shot auto-load choice. The matching CanExecute handler consumes it the first time
        /// its command becomes enabled, then sets it to None.
        /// </summary>
        private FaultDiagnosticOptions.AutoLoad m_autoLoad;
        /// <summary>
        /// Snapshot of the application's print-all option. GetDataForPrint reads it through
        /// PrintAll.
        /// </summary>
        private bool m_printAll;
        private bool m_confirmFaultReset;
        /// <summary>
        /// Passed by ref to the drive's upload calls, so the drive can change it between uploads.
        /// UpdateFaultDiagnosticsSettings reloads it from the options.
        /// </summary>
        private bool m_loadWholeTreeStructure = App.Options.FaultOptions.LoadWholeFaultTreeStructure;

        LanguageManager m_languageManager;
        #region Thread Control

        /// <summary>
        /// Kinds of work the worker thread runs. Idle is 0, so a freshly constructed view starts
        /// idle.
        /// </summary>
        private enum WorkerState : int
        {
            Idle = 0,
            UploadTree,
            UploadGroup,
            ClearActiveFaults,
            ClearFaultHistory

        };

        #endregion
        /// <summary>
        /// The whole body runs inside a try. Any failure, including exceptions that LoadFaultFile
        /// and the setup helpers rethrow, is reported to EventStorage with the drive name and not
        /// thrown, so the view is still created.
        /// </summary>
        public FaultDiagnosticsView(Drive drive)
            : base(drive)
        {
            try
            {
                this.m_drive = drive;
                // Subscribed before LoadFaultFile runs, so a root group change raised while the
                // file is loading can reach the tree.
                this.m_drive.FaultGroupChangedEvent += new Drive.RootGroupChanged(m_drive_FaultGroupChangedEvent);
                this.m_sFaultFile = drive.DriveProperties.FilePath;

                // Must come before the toolbar, language and settings helpers, which all access
                // named XAML controls.
                InitializeComponent();
                // Assigned before SetLanguageBindings and SelectDefaultSettings because both read
                // m_languageManager to set the find box placeholder.
                m_languageManager = App.Language;
                SetToolbarIcons();
                SetLanguageBindings();
                SelectDefaultSettings();
              

                if (this.m_drive != null)
                {
                    // Any group the drive reports as ready triggers a rebuild of the list for the
                    // current selection.
                    this.m_drive.GroupReadyEvent += new Drive.GroupReadyEventDelegate(UpdateTreeView);
                }

                //Thread
                this.m_workerThread = new Thread(Working);
                // The thread runs Working for the life of the view until StopWorker or
                // RestartWorker aborts it.
                this.m_workerThread.Start();

                // The three focus-type handlers empty the find box, losing keyboard focus puts the
                // placeholder back when the box is empty, and each key release reruns the filter.
                textFind.GotMouseCapture += new System.Windows.Input.MouseEventHandler(textFind_GotMouseCapture);
                textFind.GotFocus += new RoutedEventHandler(textFind_GotFocus);
                textFind.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(textFind_GotKeyboardFocus);
                textFind.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(textFind_LostKeyboardFocus);
                textFind.KeyUp += new KeyEventHandler(textFind_KeyUp);

                // A parse failure in LoadFaultFile is rethrown and lands in the catch below.
                if (m_sFaultFile.Length > 0)
                {
                    LoadFaultFile();
                }
            }
            catch (Exception ex)
            {
               // The report text is the FDV2 definition text followed by the formatted exception
               // message.
               EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("FDV2") + EventDefinitionManager.FormatException(ex.Message), this.m_drive.DriveName, DCTEvent.EventType.Unknown));
            }
        }
        #endregion

        /// <summary>
        /// Endless polling loop. Each pass first latches the online flag and then acts on
        /// m_workerState. The busy states set a localized working status, make a blocking drive
        /// call, log an event, and then either return to Idle or chain to UploadTree. The loop
        /// never exits on its own.
        /// </summary>
        private void Working()
        {
            while (true)
            {
                // Mode is an int, so the enum is cast for the comparison. Only the change to true
                // is recorded here.
                if (m_drive.Mode == (int)DriveMode.Online)
                {
                    m_communicationOnline = true;
                }

                switch (m_workerState)
                {
                    case (int)WorkerState.Idle:
                        //Clear the working status.
                        m_drive.SetWorkingStatus(Drive.WorkingStatusSource.Drive, null, false);
                        Thread.Sleep(1);
                        break;
                    case (int)WorkerState.UploadTree:
                        m_drive.SetWorkingStatus(Drive.WorkingStatusSource.Drive,
                            m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_fault_0005"), true);
                        // The drive fetches the fault set chosen in m_treeFaults. UpdateTreeViewUI
                        // then posts a rebuild of the list for whatever item is selected when the
                        // post runs.
                        m_drive.UploadFaultsFromDrive(m_treeFaults, ref m_loadWholeTreeStructure);
                        UpdateTreeViewUI();
                        //Log event
                        EventStorage.AddEvent(new DCTEvent((EventDefinitionManager.GetDefinitionText("FDV1")),
                        this.m_drive.DriveName, DCTEvent.EventType.Information));
                        m_workerState = (int)WorkerState.Idle;
                        break;
                    // Queued by treeParam_SelectedItemChanged. The selected item is read when this
                    // case runs, so a newer selection made in between is the group that gets
                    // loaded and named in the status text.
                    case (int)WorkerState.UploadGroup:
                        m_drive.SetWorkingStatus(Drive.WorkingStatusSource.Drive,
                            m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_fault_0006")
                            + " " + m_LastSelectedParameterTreeItem.RootGroup.GroupName, true);
                        m_drive.LoadGroupFromDrive(m_LastSelectedParameterTreeItem.RootGroup, ref m_loadWholeTreeStructure, true);
                        UpdateTreeViewUI();
                        //Log event
                        EventStorage.AddEvent(new DCTEvent((m_LastSelectedParameterTreeItem.RootGroup.GroupName + EventDefinitionManager.GetDefinitionText("FDV3")),
                        this.m_drive.DriveName, DCTEvent.EventType.Information));
                        m_workerState = (int)WorkerState.Idle;
                        break;
                    // Clears the active faults on the drive, then empties the list columns on the
                    // UI thread.
                    case (int)WorkerState.ClearActiveFaults:
                        m_drive.SetWorkingStatus(Drive.WorkingStatusSource.Drive,
                            m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_fault_0007"), true);
                        m_drive.ClearActiveFaultsFromDrive();
                        //Log event
                        EventStorage.AddEvent(new DCTEvent((EventDefinitionManager.GetDefinitionText("FDV4")),
                        this.m_drive.DriveName, DCTEvent.EventType.Information));
                        treeParam.Dispatcher.BeginInvoke(new ClearLWDelegate(ClearLW));
                        // Active faults appear in both the AllFaults and ActiveFaults views, so
                        // those views are refreshed by switching to UploadTree after a 200 ms
                        // pause. A history view is not affected, so the worker goes idle.
                        if (m_treeFaults != Drive.FaultType.FaultHistory)
                        {
                            m_workerState = (int)WorkerState.UploadTree;
                            Thread.Sleep(200);
                        }
                        else
                        {
                            m_workerState = (int)WorkerState.Idle;
                        }
                        break;
                    // Mirrors the active-fault clear, but with the fault history.
                    case (int)WorkerState.ClearFaultHistory:
                        m_drive.SetWorkingStatus(Drive.WorkingStatusSource.Drive,
                            m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_fault_0007"), true);
                        m_drive.ClearFaultHistoryFromDrive();
                        //Log event
                        EventStorage.AddEvent(new DCTEvent((EventDefinitionManager.GetDefinitionText("FDV5")),
                        this.m_drive.DriveName, DCTEvent.EventType.Information));
                        treeParam.Dispatcher.BeginInvoke(new ClearLWDelegate(ClearLW));
                        // Here only an ActiveFaults view is left as it is; AllFaults and
                        // FaultHistory views get reloaded.
                        if (m_treeFaults != Drive.FaultType.ActiveFaults)
                        {
                            m_workerState = (int)WorkerState.UploadTree;
                            Thread.Sleep(200);
                        }
                        else
                        {
                            m_workerState = (int)WorkerState.Idle;
                        }
                        break;
                    default:
                        break;
                }
                Thread.Sleep(1);
            }
        }
        #region Public methods

        /// <summary>
        /// Called from CloseView. The thread reference is kept, so a later RestartWorker can
        /// replace the thread.
        /// </summary>
        public void StopWorker()
        {
            if (m_workerThread != null)
            {
                m_workerThread.Abort();
            }
        }

        /// <summary>
        /// State is set to Idle before the new thread starts, so any job that was pending is
        /// dropped and not run again.
        /// </summary>
        public void RestartWorker()
        {
            m_workerState = (int)WorkerState.Idle;
            m_workerThread.Abort();
            m_workerThread = new Thread(Working);
            m_workerThread.Start();
        }

        #endregion
        #region Tree

        /// <summary>
        /// Handler for the drive's GroupReadyEvent. It ignores which group became ready and
        /// rebuilds the list for the current selection.
        /// </summary>
        private void UpdateTreeView(ItemGroup groupName)
        {
            UpdateTreeViewUI();
        }

        /// <summary>
        /// Can be called from any thread because the work is posted to the tree's dispatcher. The
        /// null check runs on the UI thread when the post executes.
        /// </summary>
        private void UpdateTreeViewUI()
        {
            treeParam.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (m_LastSelectedParameterTreeItem != null)
                {
                    CreateItemListView(m_LastSelectedParameterTreeItem);
                }
            }));
        }
        /// <summary>
        /// Records the new selection and shows its list at once with whatever data is already
        /// loaded. When the group has not been loaded from the drive yet, it queues an UploadGroup,
        /// and the worker rebuilds the list once the load finishes.
        /// </summary>
        private void treeParam_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            CustomTreeViewItem item = e.NewValue as CustomTreeViewItem;
            if (item == null)
            {
                return;
            }
            bool loadGroup = true;
            m_LastSelectedParameterTreeItem = item;

            if (!m_LastSelectedParameterTreeItem.RootGroup.GroupLoadedFromDrive)
            {
                // The upload is only queued when the drive is online and the worker is idle. If
                // the worker is busy, the request is dropped, not queued, and the group stays
                // unloaded until it is selected again.
                if (loadGroup && m_drive.IsOnline && m_communicationOnline && m_workerState == (int)WorkerState.Idle)
                {
                    m_workerState = (int)WorkerState.UploadGroup;
                }
            }

            CreateItemListView(item);
        }

        /// <summary>
        /// Requires a selected tree item when PrintAll is false. Returns null when the chosen group
        /// is null.
        /// </summary>
        public DataTable GetDataForPrint()
        {
            if (PrintAll)
            {
                return CreateFaultDataTable(m_drive.FaultGroup);
            }
            else
            {
                return CreateFaultDataTable(m_LastSelectedParameterTreeItem.RootGroup);
            }
        }

        /// <summary>
        /// Parses the fault file in READ mode as a FAULT document. The parser fills the root group
        /// and the conversion tables through ref; the root is then handed to the drive and the
        /// tables are stored on it.
        /// </summary>
        private void LoadFaultFile()
        {
            try
            {
                ItemXMLParser itemXMLParser = new ItemXMLParser(GalbeVan.ItemXMLParser.Mode.READ, m_drive.CommunicationSettings.Info,
                    GalbeVan.ItemXMLParser.DocumentType.FAULT, "");

                ItemGroup newRoot = null;
                ConvPairTables convPairTables = null;
                itemXMLParser.OpenXML(this.m_sFaultFile, this.m_drive, ref newRoot, ref convPairTables);

                m_drive.LoadFaultFile(newRoot);
                m_drive.ConvPairTableStorage = convPairTables;
            }
            catch (Exception ex)
            {
                // Only the message survives the rethrow. The constructor reports it.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Handler for the drive's fault group change, which may arrive on any thread, so the tree
        /// update is marshalled to the UI thread.
        /// </summary>
        private void m_drive_FaultGroupChangedEvent(ItemGroup newRoot)
        {
            treeParam.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                UpdateTreeViewRootGroup(newRoot);
            }));
        }

        /// <summary>
        /// Replaces the tree with a single item for the new root and selects it. A null root leaves
        /// the tree empty.
        /// </summary>
        private void UpdateTreeViewRootGroup(ItemGroup newRoot)
        {
            treeParam.Items.Clear();
            if (newRoot != null)
            {
                treeParam.Items.Add(new CustomTreeViewItem(newRoot));
                ((CustomTreeViewItem)treeParam.Items[0]).IsSelected = true;   
            }
        }

        #endregion


        /// <summary>
        /// Sorts by the header text of the clicked column. A click on the padding header, which has
        /// no Column, is ignored.
        /// </summary>
        private void listParam_Click(Object sender, System.Windows.RoutedEventArgs e)
        {
            /* Check if they clicked on a column header (i.e., other than the white space) */
            GridViewColumnHeader columnHeader = e.OriginalSource as GridViewColumnHeader;
            if (columnHeader == null || columnHeader.Column == null)
            {
                return;
            }
            RendaNia.ListViewSorter.SortListView(listParam, columnHeader.Column.Header.ToString());
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            /* Ensure that the columns are not too narrow */
            Thumb columnThumb = e.OriginalSource as Thumb;
            GridViewColumnHeader columnHeader = columnThumb.TemplatedParent as GridViewColumnHeader;

            if (columnHeader == null)
            {
                return;
            }
            // The width is only corrected after it has dropped below the minimum. For example, a
            // drag to 12 px is put back to 20 px.
            if (columnHeader.Column.ActualWidth < COLUMN_MIN_WIDTH)
            {
                columnHeader.Column.Width = COLUMN_MIN_WIDTH;
            }
        }


        private void CreateItemListView(CustomTreeViewItem treeItem)
        {
            // When the item has no RootGroup, CreateFaultDataTable returns null. The column loop
            // then throws inside BindTableToListView's try, and the list is left with no columns.
            BindTableToListView(CreateFaultDataTable(treeItem.RootGroup), listParam);
        }

        private delegate void ClearLWDelegate();

        /// <summary>
        /// Removes only the columns; the DataContext still refers to the old table.
        /// </summary>
        private void ClearLW()
        {
            ((GridView)listParam.View).Columns.Clear();
        }

        /// <summary>
        /// Rebuilds the columns: one GridViewColumn per DataColumn, headed and bound by the column
        /// name, and then the table becomes the DataContext. Any exception is caught with no
        /// further action.
        /// </summary>
        private void BindTableToListView(System.Data.DataTable table, ListView view)
        {
            try
            {
                ((GridView)view.View).Columns.Clear();
                foreach (DataColumn column in table.Columns)
                {
                    GridViewColumn col = new GridViewColumn();
                    col.Header = column.ColumnName;
                    col.DisplayMemberBinding = new Binding(column.ColumnName);
                    ((GridView)view.View).Columns.Add(col);
                }
                listParam.DataContext = table;
            }
            catch (Exception ex)
            { 
            }
        }

        //Datatype DateandTime
        class DateAndTimeWrapper : IComparable
        {
            
            /// <summary>
            /// A TIME_OF_DAY cell holds this wrapper instead of a string. The list shows and
            /// filters on the original text, while sorting compares the parsed times.
            /// </summary>
            private string m_text = string.Empty;
            public DateAndTimeWrapper(string text)
            {
                m_text = text;
            }

            public override string ToString()
            {
                return m_text;
            }

            public DateTime TimeStamp
            {
                // The text is parsed on every access using the current culture. Text that
                // DateTime.Parse cannot read throws a FormatException.
                get { return DateTime.Parse(m_text); }
            }

            /// <summary>
            /// Comparing against anything that is not a wrapper returns 0, so such values count as
            /// equal.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (obj is DateAndTimeWrapper)
                    return this.TimeStamp.CompareTo(((DateAndTimeWrapper)obj).TimeStamp);
                else
                    return 0;
            }

        }

        /// <summary>
        /// Builds the list table for a group. If the group has child groups, each child is a
        /// candidate row; otherwise the group itself is the only candidate. Only groups loaded from
        /// the drive that have at least one visible Item child produce a row. Columns are added the
        /// first time a name is seen and are shared by all rows.
        /// </summary>
        private DataTable CreateFaultDataTable(ItemGroup rootGroup)
        {
            if (rootGroup == null)
            {
                return null;
            }

            DataTable table = new DataTable();
        
            List<Element> rootGroups = new List<Element>();

            // Example: a root whose children are three groups yields up to three rows. A leaf
            // group with only items yields at most one row, for itself.
            if (rootGroup.Children.FindAll(e => e is ItemGroup).Count > 0)
            {
                rootGroups = rootGroup.Children.FindAll(e => e is ItemGroup);
            }
            else
            {
                rootGroups.Add(rootGroup);
            }

            foreach (ItemGroup fault in rootGroups.FindAll(fault => ((ItemGroup)fault).GroupLoadedFromDrive))
            {
                if (fault.Children.FindAll(e => e is Item).FindAll(faultAttrib => faultAttrib.Visible).Count > 0)
                {
                    bool found = false;

                    DataRow dataRow = table.NewRow();
                    int actCol = 0;

                    // The group-name column is the first column ever added, so it is at index 0,
                    // which matches the first write below.
                    if (!table.Columns.Contains(m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_fault_0002")))
                    {
                        table.Columns.Add(m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_fault_0002"), typeof(string));
                    }

                    // actCol counts positions. Each visible item writes to the next index in item
                    // order, so values are matched to columns by position and not by header.
                    dataRow[actCol++] = fault.GroupName;

                    foreach (Item faultAttrib in fault.Children.FindAll(e => e is Item).FindAll(faultAttrib => faultAttrib.Visible))
                    {
                        string colHeader = faultAttrib.ItemName;
                        // Example: an item named "Speed" with unit "rpm" gets the header "Speed
                        // (rpm)". An empty unit leaves just the name.
                        if (faultAttrib.ItemUnit != string.Empty)
                        {
                            colHeader += " (" + faultAttrib.ItemUnit + ")";
                        }

                        DataColumn col = new DataColumn(colHeader);

                        // The DataType property can be used to sort the column items in the
                        // correct way although the values are strings.
                        // Time values are special cases.
                        if (faultAttrib.ItemIECType == (int)CommUtils.IECDataTypes.TIME_OF_DAY)
                        {
                            col.DataType = typeof(DateAndTimeWrapper);
                        }
                        else
                        {
                            col.DataType = typeof(string);
                        }

                        // Columns are added before the filter check, so a row that the filter
                        // drops can still leave its headers in the table.
                        if (!table.Columns.Contains(col.ColumnName))
                            table.Columns.Add(col);

                        // Writes only when a column exists at index actCol, so the indexer never
                        // goes out of range.
                        if( dataRow.Table.Columns.Count > actCol )
                        {
                            // Time values are special cases.
                            if (faultAttrib.ItemIECType == (int)CommUtils.IECDataTypes.TIME_OF_DAY)
                            {
                                dataRow[actCol++] = new DateAndTimeWrapper(faultAttrib.ItemFormattedValue);
                            }
                            else
                            {
                                dataRow[actCol++] = faultAttrib.ItemFormattedValue;
                            }
                        }
                    }

                    // The row is kept when the filter is empty or when any cell's text contains
                    // the filter, ignoring case. Cells left unset are DBNull, whose ToString is
                    // empty, so they never match a non-empty filter. Example: the filter "temp"
                    // matches a cell reading "Temperature".
                    foreach(Object item in dataRow.ItemArray)
                    {
                        if(m_listFilter == "" || item.ToString().ToLower().Contains(m_listFilter.ToLower()))
                        {
                            found = true;
                        }
                    }
                        
                    if (found)
                    {
                        table.Rows.Add(dataRow);
                    }
                }
            }
            return table;
        }

        private void MultiComponentCell_FocusUIEvent(Drive parentDrive)
        {
            // Focuses the list only when the event is for this view's drive.
            if (m_drive == parentDrive)
                listParam.Focus();
        }

        #region Commands

        /// <summary>
        /// Only queues the work. The worker thread makes the drive call on its next pass.
        /// </summary>
        private void tbAllFaultsExecute(object sender, ExecutedRoutedEventArgs e)
        {
            m_treeFaults = Drive.FaultType.AllFaults;
            m_workerState = (int)WorkerState.UploadTree;
        }

        /// <summary>
        /// WPF calls this repeatedly, so it also sets the toggle state: the button is checked only
        /// while its own upload is queued or running. It is enabled when the drive is online and
        /// communication has been latched. While the worker is busy it stays enabled only if this
        /// button is the checked one, because !IsChecked == true holds exactly when IsChecked is
        /// false.
        /// </summary>
        private void tbAllFaultsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool enabled = false;
            if (m_treeFaults == Drive.FaultType.AllFaults && m_workerState == (int)WorkerState.UploadTree)
            {
                this.btnAllFaults.IsChecked = true;    
            }
            else
            {
                this.btnAllFaults.IsChecked = false;
            }

            if (m_drive.IsOnline && m_communicationOnline)
            {
                enabled = true;
            }
            if (m_workerState != (int)WorkerState.Idle)
            {
                if (!this.btnAllFaults.IsChecked == true)
                    enabled = false;
            }
            e.CanExecute = enabled;

            // Auto-load runs once. For example, with the All option, the first query after the
            // drive comes online resets m_autoLoad to None and queues the upload, so later queries
            // do not retrigger it.
            if (e.CanExecute && m_autoLoad == FaultDiagnosticOptions.AutoLoad.All)
            {
                m_autoLoad = FaultDiagnosticOptions.AutoLoad.None;
                tbAllFaultsExecute(this, null);
            }
        }

        /// <summary>
        /// Same scheme as the all-faults command, but for the active fault set.
        /// </summary>
        private void tbActiveFaultsExecute(object sender, ExecutedRoutedEventArgs e)
        {
             m_treeFaults = Drive.FaultType.ActiveFaults;
             m_workerState = (int)WorkerState.UploadTree;
        }

        /// <summary>
        /// Same checked, enabled and auto-load logic as tbAllFaultsCanExecute, tied to ActiveFaults
        /// and the Active option.
        /// </summary>
        private void tbActiveFaultsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool enabled = false;
            if (m_treeFaults == Drive.FaultType.ActiveFaults && m_workerState == (int)WorkerState.UploadTree)
            {
                this.btnActiveFaults.IsChecked = true;
            }
            else
            {
                this.btnActiveFaults.IsChecked = false;
            }

            if (m_drive.IsOnline && m_communicationOnline)
            {
                enabled = true;
            }
            if (m_workerState != (int)WorkerState.Idle)
            {
                if (!this.btnActiveFaults.IsChecked == true)
                    enabled = false;
            }
            e.CanExecute = enabled;

            if (e.CanExecute && m_autoLoad == FaultDiagnosticOptions.AutoLoad.Active)
            {
                m_autoLoad = FaultDiagnosticOptions.AutoLoad.None;
                tbActiveFaultsExecute(this, null);
            }
        }

        /// <summary>
        /// Same scheme as the all-faults command, but for the fault history.
        /// </summary>
        private void tbFaultHistoryExecute(object sender, ExecutedRoutedEventArgs e)
        {
            m_treeFaults = Drive.FaultType.FaultHistory;
            m_workerState = (int)WorkerState.UploadTree;
        }

        /// <summary>
        /// Same logic as tbAllFaultsCanExecute, tied to FaultHistory and the History option.
        /// </summary>
        private void tbFaultHistoryCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool enabled = false;
            if (m_treeFaults == Drive.FaultType.FaultHistory && m_workerState == (int)WorkerState.UploadTree)
            {
                this.btnFaultHistory.IsChecked = true;
            }
            else
            {
                this.btnFaultHistory.IsChecked = false;
            }

            if (m_drive.IsOnline && m_communicationOnline)
            {
                enabled = true;
            }
            if (m_workerState != (int)WorkerState.Idle)
            {
                if (!this.btnFaultHistory.IsChecked == true)
                    enabled = false;
            }
            e.CanExecute = enabled;

            if (e.CanExecute && m_autoLoad == FaultDiagnosticOptions.AutoLoad.History)
            {
                m_autoLoad = FaultDiagnosticOptions.AutoLoad.None;
                tbFaultHistoryExecute(this, null);
            }
        }

        private void tbClearActiveFaultsExecute(object sender, ExecutedRoutedEventArgs e)
        {
            {
                // The result starts as OK, so when confirmation is turned off the clear is queued
                // without asking.
                System.Windows.MessageBoxResult result = MessageBoxResult.OK;

                if (m_confirmFaultReset)
                {
                    ConfirmActionMessageBox confirmMsg = new ConfirmActionMessageBox(Application.Current.MainWindow as MainWindow,
                        App.Language.GetValueFromLanguageFileByID("lang_text_dct_0281"),
                        App.Language.GetValueFromLanguageFileByID("lang_text_dct_fault_0017"));
                    // Only OK queues the clear; any other answer leaves the state unchanged.
                    result = confirmMsg.Show();
                }
                if (result == MessageBoxResult.OK)
                {
                    m_workerState = (int)WorkerState.ClearActiveFaults;
                }
            }
        }

        private void tbClearActiveFaultsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool enabled = false;
            // The button is checked only while the clear itself is pending. The follow-up tree
            // upload does not count.
            if (m_workerState == (int)WorkerState.ClearActiveFaults)
            {
                this.btnClearActiveFaults.IsChecked = true;
            }
            else
            {
                this.btnClearActiveFaults.IsChecked = false;
            }

            if (m_drive.IsOnline && m_communicationOnline)
            {
                enabled = true;
            }
            if (m_workerState != (int)WorkerState.Idle)
            {
                if (!this.btnClearActiveFaults.IsChecked == true)
                    enabled = false;
            }
            e.CanExecute = enabled;
        }

        private void tbClearFaultHistoryExecute(object sender, ExecutedRoutedEventArgs e)
        {
            {
                // Same confirmation flow as the active-fault clear, using the history message
                // text.
                System.Windows.MessageBoxResult result = MessageBoxResult.OK;

                if (m_confirmFaultReset)
                {
                    ConfirmActionMessageBox confirmMsg = new ConfirmActionMessageBox(Application.Current.MainWindow as MainWindow,
                        App.Language.GetValueFromLanguageFileByID("lang_text_dct_0281"),
                        App.Language.GetValueFromLanguageFileByID("lang_text_dct_fault_0018"));
                    result = confirmMsg.Show();
                }
                if (result == MessageBoxResult.OK)
                {
                    m_workerState = (int)WorkerState.ClearFaultHistory;
                }
            }
        }

        private void tbClearFaultHistoryCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool enabled = false;
            // Same rules as tbClearActiveFaultsCanExecute, tied to the ClearFaultHistory state.
            if (m_workerState == (int)WorkerState.ClearFaultHistory)
            {
                this.btnClearFaultHistory.IsChecked = true;
            }
            else
            {
                this.btnClearFaultHistory.IsChecked = false;
            }

            if (m_drive.IsOnline && m_communicationOnline)
            {
                enabled = true;
            }
            if (m_workerState != (int)WorkerState.Idle)
            {
                if (!this.btnClearFaultHistory.IsChecked == true)
                    enabled = false;
            }
            e.CanExecute = enabled;
        }

        #endregion
        #region FindMethods
        private void textFind_KeyUp(object sender, KeyEventArgs e)
        {
            // Every key release rebuilds the whole table with the current text.
            Search();  
        }

        private void textFind_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Any keyboard focus empties the box, including a search term typed earlier.
            // m_listFilter keeps its old value until the next key release reruns Search.
            textFind.Text = string.Empty;
            e.Handled = true;
        }

        private void textFind_GotFocus(object sender, RoutedEventArgs e)
        {
            // Same clearing as on keyboard focus.
            textFind.Text = string.Empty;
            e.Handled = true;
        }

        private void textFind_GotMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Same clearing, triggered by mouse capture.
            textFind.Text = string.Empty;
            e.Handled = true;
        }

        private void textFind_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Puts the localized placeholder back only when the box was left empty.
            if (textFind.Text.Equals(string.Empty)) textFind.Text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0020");
        }

        private void Search()
        {
            // The placeholder is compared as text, so typing exactly the placeholder string also
            // counts as no filter.
            String searchText = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0020");

            // For placeholder or empty text the filter is reset and the table rebuilt, so rows
            // filtered out before show again.
            if (listParam != null && textFind.Text != searchText && textFind.Text != string.Empty)
            {
                // Stored before the rebuild because CreateFaultDataTable reads the field and not
                // the text box.
                m_listFilter = textFind.Text;
                if (m_LastSelectedParameterTreeItem != null)
                {
                    CreateItemListView(m_LastSelectedParameterTreeItem);
                }
            }
            else
            {
                m_listFilter = string.Empty;
                if (m_LastSelectedParameterTreeItem != null)
                {
                    CreateItemListView(m_LastSelectedParameterTreeItem);
                }
            }
        }

        #endregion

        #region Properties

        public string ParameterFile
        {
            // Path of the fault file given by the drive properties when the view was created.
            get { return m_sFaultFile; }
        }

        public bool PrintAll
        {
            // Reflects the option as it was at the last UpdateApplicationSettings.
            get { return m_printAll; }
        }

        #endregion

        #region LiveUserControlBase Methods

        public override bool IsClosingViewOK()
        {
            // The view never blocks its own closing.
            return true;
        }

        public override void CloseView()
        {
            // Closing only stops the worker. The drive event subscriptions made in the constructor
            // are left as they are.
            StopWorker();
        }

        public override void ViewActivated()
        {
            // The help page is only switched while the view is attached.
            if (IsAttached)
            {
                App.Help.UpdatePage(DCT.Help.HelpManager.HelpPages.FaultDiagnostics);
            }
        }

        public override void CopyViewToClipboard()
        {
            RenderTargetBitmap renderTarget =
            new RenderTargetBitmap((int)MainGrid.ActualWidth, (int)MainGrid.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Default);
            renderTarget.Render(MainGrid);

            Clipboard.SetDataObject(new DataObject(DataFormats.Bitmap, renderTarget));
        }

        public override bool CopyViewToClipboard_CanExecute()
        {
            return true;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Returns true at the first column equal to the given one, and false when none match or
        /// there are no columns. Any exception from the enumeration is rethrown with a prefixed
        /// message.
        /// </summary>
        private bool DoesColumnBelongToThisListView(CustomGridViewColumn customGridViewColumn)
        {
            try
            {
                foreach (CustomGridViewColumn col in ((GridView)listParam.View).Columns)
                {
                    if (col.Equals(customGridViewColumn))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception exception)
            {
                throw new Exception("Failed to check if the column belongs to this listview. " + exception.Message);
            }
        }

        #endregion


        #region Private Methods

        private void LoadAndStyleToolbarButton(ButtonBase btn, string file)
        {
            // If the image cannot be loaded, the button keeps its existing content.
            Image newImage = WPFTools.LoadImageFromFile(file);
            if (newImage != null)
            {
                newImage.Style = (Style)Application.Current.Resources["imgToolBarStyle"];
                btn.Content = newImage;
            }
        }

        private void SetToolbarIcons()
        {
            try
            {
                // Icon paths are relative to the application base directory. Any failure is
                // rethrown with a prefix and ends up in the constructor's event report.
                string @baseDir = AppDomain.CurrentDomain.BaseDirectory;

                LoadAndStyleToolbarButton(btnAllFaults, Path.Combine(@baseDir, "Images\\all_faults.png"));
                LoadAndStyleToolbarButton(btnActiveFaults, Path.Combine(@baseDir, "Images\\active_faults.png"));
                LoadAndStyleToolbarButton(btnFaultHistory, Path.Combine(@baseDir, "Images\\fault_history.png"));

                LoadAndStyleToolbarButton(btnClearActiveFaults, Path.Combine(@baseDir, "Images\\clear.png"));
                LoadAndStyleToolbarButton(btnClearFaultHistory, Path.Combine(@baseDir, "Images\\clear_history.png"));
                
                LoadAndStyleToolbarButton(btnDetach, Path.Combine(@baseDir, "Images\\detach_attach.png"));
                LoadAndStyleToolbarButton(btnPrint,  Path.Combine(@baseDir, "Images\\print_preview.png"));
                LoadAndStyleToolbarButton(btnSave, Path.Combine(@baseDir, "Images\\save.png"));
                LoadAndStyleToolbarButton(btnOptions, Path.Combine(@baseDir, "Images\\options.png"));
                LoadAndStyleToolbarButton(btnHelp, Path.Combine(@baseDir, "Images\\help.png"));


                imageSearch.Source = WPFTools.LoadBitmapImageFromFile(Path.Combine(@baseDir, "Images\\search.png"));
            }
            catch (Exception e)
            {
                throw new Exception("Failed to set toolbar icons. " + e.Message);
            }
        }

        private void SetLanguageBindings()
        {
            try
            {
                // Each tooltip is bound by XPath into the main window's Language data provider, so
                // the tooltips follow that provider. If the main window is not a MainWindow, the
                // FindResource calls throw.
                MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
                Binding b = null;
                b = new Binding();
                b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
                b.XPath = "Text[@ID='lang_text_dct_0092']";
                btnDetach.SetBinding(ToolTipProperty, b);
                b = new Binding();
                b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
                b.XPath = "Text[@ID='lang_text_dct_fault_0008']";
                btnAllFaults.SetBinding(ToolTipProperty, b);
                b = new Binding();
                b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
                b.XPath = "Text[@ID='lang_text_dct_fault_0009']";
                btnActiveFaults.SetBinding(ToolTipProperty, b);
                b = new Binding();
                b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
                b.XPath = "Text[@ID='lang_text_dct_fault_0010']";
                btnFaultHistory.SetBinding(ToolTipProperty, b);
                b = new Binding();
                b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
                b.XPath = "Text[@ID='lang_text_dct_fault_0011']";
                btnClearActiveFaults.SetBinding(ToolTipProperty, b);
                b = new Binding();
                b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
                b.XPath = "Text[@ID='lang_text_dct_fault_0012']";
                btnClearFaultHistory.SetBinding(ToolTipProperty, b);
                b = new Binding();
                b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
                b.XPath = "Text[@ID='lang_text_dct_fault_0014']";
                btnPrint.SetBinding(ToolTipProperty, b);
                b = new Binding();
                b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
                b.XPath = "Text[@ID='lang_text_dct_fault_0015']";
                btnSave.SetBinding(ToolTipProperty, b);
                b = new Binding();
                b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
                b.XPath = "Text[@ID='lang_text_dct_fault_0016']";
                btnOptions.SetBinding(ToolTipProperty, b);
                b = new Binding();
                b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
                b.XPath = "Text[@ID='lang_text_dct_0052']";
                btnHelp.SetBinding(ToolTipProperty, b);
                b = new Binding();
                b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
                b.XPath = "Text[@ID='lang_text_dct_0020']";
                textFind.SetBinding(ToolTipProperty, b);

                // Sets the placeholder that Search and textFind_LostKeyboardFocus compare against.
                this.textFind.Text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0020");
            }
            catch (Exception e)
            {
                throw new Exception("Failed to set language bindings. " + e.Message);
            }
        }

        /* Settings *************************************************/
        private void SelectDefaultSettings()
        {
            // Application settings are applied before fault settings. Any failure is rethrown with
            // a prefix.
            try
            {
                UpdateApplicationSettings();
                UpdateFaultDiagnosticsSettings();
            }
            catch (System.Exception e)
            {
                throw new System.Exception("Failed to select default settings. " + e.Message);
            }
        }

        public void SelectRootFromTree()
        {
            // Selecting the root lets the list follow it. An empty tree is left as it is.
            if (treeParam.Items.Count > 0)
            {
                ((CustomTreeViewItem)treeParam.Items[0]).IsSelected = true;
            }
        }
        /// <summary>
        /// Applies the current application settings to this view.
        /// </summary>
        public void UpdateApplicationSettings()
        {
            try
            {
                // Resets the find box to the placeholder but leaves m_listFilter as it was.
                m_printAll = App.Options.AppOptions.PrintAll;
                this.textFind.Text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0020");
            }
            catch (System.Exception e)
            {
                throw new Exception("Failed to update Application settings. " + e.Message);
            }
        }
        /// <summary>
        /// Applies the current fault diagnostics settings to this view.
        /// </summary>
        public void UpdateFaultDiagnosticsSettings()
        {
            try
            {
                m_confirmFaultReset = App.Options.FaultOptions.ConfirmClear;
                // Reloading this re-arms auto-load. A value other than None queues an upload at
                // the next CanExecute query when the drive is online.
                m_autoLoad = App.Options.FaultOptions.DefaultLoadingAction;
                // Discards any change the drive made to this flag through the ref parameters.
                this.m_loadWholeTreeStructure = App.Options.FaultOptions.LoadWholeFaultTreeStructure;
            }
            catch (System.Exception e)
            {
                throw new Exception("Failed to update Fault diagnostics settings. " + e.Message);
            }
        }
        #endregion
    }
}
