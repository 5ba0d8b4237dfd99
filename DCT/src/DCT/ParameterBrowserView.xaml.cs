/*
 * Shows one drive's parameter tree and item list, and moves values between the list and the drive.
 * Command handlers do not run long drive jobs themselves. They set m_workerState, and a background
 * thread started in the constructor loops over that field and runs the matching job: connecting,
 * tree or group loading, reading values (upload) or writing values (download). Most jobs fall back
 * to Idle unless the UI picked a new state in the meantime. Results reach the screen through
 * Dispatcher calls, the tree items' list views and a result dialog. A selection leaves the view as
 * a temporary parameter file for drag and drop, copy/paste and user sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CommUtils;
using DCT.Help;
using DCT.Settings;
using GalbeVan;
using RendaNia;
using RendaNia.EventReporting;
using RendaNia.UIComponents;
using Clipboard = System.Windows.Clipboard;
using Point = System.Windows.Point;
using CustomGridViewColumn = App.Drives.AutoResizeColumn;

namespace DCT
{
	public partial class ParameterBrowserView : LiveUserControlBase, ICopyPasteable
	{

		// Event: VALUES LOADED TO DRIVE EVENT
		public delegate void ValuesLoadedEventHandler(object sender, Drive drive);
		/// <summary>
		/// Raised on the worker thread, not the UI thread, after a DownloadAll or DownloadSelected
		/// job ends with no new state requested during it. Handlers that touch controls must
		/// marshal to the UI thread themselves.
		/// </summary>
		public event ValuesLoadedEventHandler ValuesLoadedToDrive;


		/// <summary>
		/// Toolbar routed commands, one per action. The logic of each lives in the tb...Execute and
		/// tb...CanExecute pair of the same name in the ToolbarButtonExecutes region.
		/// </summary>
		public static RoutedCommand tbUploadTreeCmd = new RoutedCommand("UploadTreeCmd", typeof(ParameterBrowserView));
		public static RoutedCommand tbReloadSelectedGroupCmd = new RoutedCommand("ReloadSelectedGroupCmd", typeof(ParameterBrowserView));
		public static RoutedCommand tbDownloadAllCmd = new RoutedCommand("DownloadAllCmd", typeof(ParameterBrowserView));
		public static RoutedCommand tbDownloadSelectedCmd = new RoutedCommand("DownloadSelectedCmd", typeof(ParameterBrowserView));
		public static RoutedCommand tbUploadAllCmd = new RoutedCommand("UploadAllCmd", typeof(ParameterBrowserView));
		public static RoutedCommand tbUploadSelectedCmd = new RoutedCommand("UploadSelectedCmd", typeof(ParameterBrowserView));
		public static RoutedCommand tbUploadValuesCmd = new RoutedCommand("UploadValuesCmd", typeof(ParameterBrowserView));
		public static RoutedCommand tbShowParamValueCmd = new RoutedCommand("ShowParamValueCmd", typeof(ParameterBrowserView));
		public static RoutedCommand tbShowParamCmd = new RoutedCommand("ShowParamCmd", typeof(ParameterBrowserView));
		public static RoutedCommand tbShowValueCmd = new RoutedCommand("ShowValueCmd", typeof(ParameterBrowserView));
		public static RoutedCommand tbGoOnlineCmd = new RoutedCommand("GoOnlineCmd", typeof(ParameterBrowserView));
		public static RoutedCommand tbGoOfflineCmd = new RoutedCommand("GoOfflineCmd", typeof(ParameterBrowserView));

		// File to open in the beginning
		private string m_sParameterFile = string.Empty;
		/// <summary>
		/// Folder for the drag-and-drop and copy/paste temporary files. GetItemsToTempFile appends
		/// the file name directly, which works because Path.GetTempPath ends with a directory
		/// separator.
		/// </summary>
		private string m_pathToTempFolder = Path.GetTempPath();

		// Parameter Value show options
		private bool m_showParams = true;
		/// <summary>
		/// Filter switches read by ListViewFilterPredicate. A parameter row is hidden when
		/// m_showParams is false, and a value row when m_showValues is false.
		/// </summary>
		private bool m_showValues = true;
		/// <summary>
		/// Passed by reference into the drive's loading methods, so the drive can change it during
		/// a load. UpdateApplicationSettings re-reads it from the options.
		/// </summary>
		private bool m_loadWholeTreeStructure = App.Options.ParameterAndValueOptions.LoadWholeParameterTreeStructure;

		/// <summary>
		/// Narrowest width, in device-independent pixels, that Thumb_DragDelta lets a column keep
		/// after a header drag.
		/// </summary>
		private const int COLUMN_MIN_WIDTH = 20;

		public ArrayList vdbCols = new ArrayList();
		public ArrayList viewCols = new ArrayList();

		/// <summary>
		/// Set only while the go-offline confirmation box is open. tbGoOfflineExecute returns at
		/// once while it is non-null.
		/// </summary>
		private RendaNia.UIComponents.ConfirmActionMessageBox m_cmb;
		private LanguageManager m_languageManager;

		private WindowType m_windowType;
		private Drive m_drive;
		/// <summary>
		/// Collects undo entries for value changes. MultiComponentCell_LoadValueEvent and
		/// LoadItemsToDrive add to it, and UndoExecute takes from it.
		/// </summary>
		private UndoManager m_undoManager;
		/// <summary>
		/// Time spent in ReConnect between connect attempts. Working counts it down by 100 in an
		/// unsigned local copy with 100 ms sleeps, so 5000 gives at most 50 sleeps. A value that is
		/// not a multiple of 100 would make the copy wrap past zero.
		/// </summary>
		private ushort m_reconnectWaitTimeInMs = 5000; // 5 seconds
		/// <summary>
		/// Compared with m_reconnectCount after each increment. With 6, the worker waits five
		/// times, 25 seconds at 5000 ms plus the connect attempts, and the sixth ReConnect pass
		/// takes the drive offline.
		/// </summary>
		private ushort m_maxReconnectCount = 6; // 30 seconds / 5 seconds == 6
		/// <summary>
		/// Number of timer ticks the Connect state waits for online mode. m_commTimeoutTimer adds
		/// one per second, so 30 means about 30 seconds.
		/// </summary>
		private int m_timeoutValue = 30; // One half a minute

		/// <summary>
		/// Tree item whose group the list shows. The UploadGroup and ReLoadGroup jobs read it on
		/// the worker thread, so it must be set before either state is requested.
		/// </summary>
		private CustomTreeViewItem m_LastSelectedCustomTreeViewItem;
		/// <summary>
		/// Counts consecutive selection events for the same group. From the third one on, the list
		/// is rebuilt only if the child count changed. Being a byte, it wraps from 255 back to 0.
		/// </summary>
		private byte m_LastSelectedTreeItemCircularCounter = 0;
		/// <summary>
		/// Descendant count of the group last shown. The next selection compares against it to
		/// force a rebuild when the group gained or lost children.
		/// </summary>
		private ushort m_LastSelectedGroupChildCount = 0;
		/// <summary>
		/// Snapshot of the selected items, taken on the UI thread for UploadSelected so the worker
		/// never reads listParam.SelectedItems itself.
		/// </summary>
		private List<Item> m_tempItemList;

		/// <summary>
		/// Set to true by the worker loop whenever the drive's mode is Online, and cleared when a
		/// connected drive loses that mode. Command handlers check it together with
		/// m_drive.IsOnline.
		/// </summary>
		private bool m_communicationOnline;
		private bool m_confirmOnlineOfflineSwitching = false;
		private bool m_confirmAutomaticUpload = false;
		private bool m_printAll = false;
		/// <summary>
		/// Set by the externally triggered download paths. A download job consumes it to read all
		/// values back after writing. UploadValues uses it to poll a single round only.
		/// </summary>
		private bool m_updateValuesOnce = false;
		/// <summary>
		/// Set only when the whole-tree option is switched on. The worker consumes it at the end of
		/// a pass by scheduling UploadMissingGroups.
		/// </summary>
		private bool m_loadWholeTreeStructureChanged = false;
		/// <summary>
		/// True from PauseWorkerAction until the next Idle pass, where RestoreWorkerAction resumes
		/// m_lastWorkerState.
		/// </summary>
		private bool m_workerActionPaused = false;
		private bool m_userIsEditingValue = false;
		/// <summary>
		/// Records that value polling stopped because the user began editing, so
		/// MultiComponentCell_FocusUIEvent can restart it.
		/// </summary>
		private bool m_updatingCancelled = false;

		private Thread m_workerThread;
		/// <summary>
		/// Shared job selector. UI handlers write it to request work, and the worker thread reads
		/// it every pass and writes it when a job ends. Most jobs return to Idle only if the field
		/// still holds their own state, so a request made during a job is kept.
		/// </summary>
		private WorkerState m_workerState = WorkerState.Idle;
		/// <summary>
		/// State saved by PauseWorkerAction and put back by RestoreWorkerAction.
		/// </summary>
		private WorkerState m_lastWorkerState = WorkerState.Idle;
		private ushort m_reconnectCount = 0;

		/// <summary>
		/// UI-thread timer whose only effect is advancing m_timeoutCounter once a second for the
		/// Connect timeout.
		/// </summary>
		private DispatcherTimer m_commTimeoutTimer;
		/// <summary>
		/// Incremented on the UI thread by the timer; reset and read by the worker thread during
		/// Connect.
		/// </summary>
		private int m_timeoutCounter = 0;

		#region Constructors

		// ParameterBrowserView constructor
		public ParameterBrowserView(Drive drive) : base(drive)
		{
			// Sets up the drive link, controls, settings and the worker thread. Any exception is
			// reported as an event instead of escaping, so a view can come back partly
			// initialised.
			try
			{
				// Initialize drive object
				m_drive = drive;
				// Whenever the drive replaces its root group, the tree is rebuilt on the UI thread
				// through m_drive_RootGroupChangedEvent.
				m_drive.RootGroupChangedEvent += new Drive.RootGroupChanged(m_drive_RootGroupChangedEvent);

				m_languageManager = App.Language;

				// An empty path means there is no parameter file. LoadParameterFile below runs
				// only when a path was copied here.
				if (!drive.DriveProperties.FilePath.Equals(string.Empty))
				{
					m_sParameterFile = drive.DriveProperties.FilePath;
				}

				// Component initialization
				InitializeComponent();

				// Initialize undo manager
				m_undoManager = new UndoManager();

				// Drag & Drop for userSet
				listParam.AllowDrop = true;
				// User-set drives get the UserSet window type and a drop handler, which list
				// reordering and AddItemsToUserSet depend on. Other drives keep ParameterBrowser,
				// the enum's first value.
				if (drive.DriveProperties.Type == DriveProperties.DriveType.USERSET)
				{
					// Initialize window type
					m_windowType = WindowType.UserSet;

					listParam.PreviewDrop += new DragEventHandler(listParam_PreviewDrop);
				}

				// Initialize main window object
				MainWindow mainWindow = Application.Current.MainWindow as MainWindow;

				// Settings are read before the worker starts, so m_loadWholeTreeStructure and the
				// filter switches already hold option values on its first pass.
				SetLanguageBindings();
				SelectDefaultSettings();
				SetToolbarIcons();

				// User may change listview widths while app started..
				CustomGridViewColumn.WidthChanged += new global::App.Drives.ColumnHandler(CustomGridViewColumn_UpdateWidthValueEvent);
				// Passing true for handled events lets the minimum-width clamp run even when the
				// column header has already handled the thumb drag.
				listParam.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta),true);

				// An empty menu; listParam_ContextMenuOpening refills it every time it opens.
				listParam.ContextMenu = new ContextMenu();

				// Initialize work thread
				m_workerThread = new System.Threading.Thread(Working);
				// The worker starts before any root group is loaded. It runs Idle passes until a
				// state is requested or the drive's online status changes.
				m_workerThread.Start();

				// Init
				if (drive.RootGroup != null)
				{
					// A root group the drive already holds is applied again. Otherwise the
					// parameter file, if there is one, is parsed into a new root.
					LoadParameterRootGroup();
				}
				else if (m_sParameterFile.Length > 0)
				{
					LoadParameterFile();
				}

				// These MultiComponentCell events are static, so every open view receives every
				// cell's event. The handlers compare the drive argument with m_drive to ignore the
				// rest.
				MultiComponentCell.FocusUIEvent += new FocusUIDelegate(MultiComponentCell_FocusUIEvent);
				MultiComponentCell.LoadValueEvent += new LoadValueDelegate(MultiComponentCell_LoadValueEvent);
				MultiComponentCell.GetColumnWidthEvent += new GetColumnWidthDelegate(MultiComponentCell_GetColumnWidthEvent);
				MultiComponentCell.UpdateColumnWidthEvent += new UpdateColumnWidthDelegate(MultiComponentCell_UpdateColumnWidthEvent);
				MultiComponentCell.UserEditingValueEvent += new UserEditingValueDelegate(MultiComponentCell_UserEditingValueEvent);
				textFind.GotMouseCapture += new MouseEventHandler(textFind_GotMouseCapture);
				textFind.GotFocus += new RoutedEventHandler(textFind_GotFocus);
				textFind.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(textFind_GotKeyboardFocus);
				textFind.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(textFind_LostKeyboardFocus);
				textFind.KeyUp += new KeyEventHandler(textFind_KeyUp);
				btnSearch.Click += new RoutedEventHandler(btnSearch_Click);

				// The timer starts once and only counts seconds. The Connect state resets the
				// counter before it uses it.
				m_commTimeoutTimer = new DispatcherTimer(); //create an instance
				m_commTimeoutTimer.Interval = new TimeSpan(0, 0, 1); // Call in every second
				m_commTimeoutTimer.Tick += new EventHandler(m_commTimeoutTimer_Tick);
				m_commTimeoutTimer.Start();

				/// Communication drive: bring communications ONLINE
				if (m_drive.DriveProperties.Type == DriveProperties.DriveType.COMMUNICATION)
				{
					// Communication drives request online mode immediately. tbGoOnlineExecute does
					// not use its args object, so passing null is accepted.
					tbGoOnlineExecute(this, null);
				}

				toolbarParameter.InvalidateMeasure();
			}
			catch (Exception ex)
			{
				// m_drive is assigned first in the try block, so it is null here only when the
				// drive argument itself was null. The drive name goes into the event when it is
				// available.
				if (m_drive != null)
				{
                    EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("PBV6") + EventDefinitionManager.FormatException(ex.Message), m_drive.DriveName, DCTEvent.EventType.ERROR));
				}
				else
				{
                    EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("PBV6") + EventDefinitionManager.FormatException(ex.Message), DCTEvent.EventType.ERROR));
				}
			}
		}


		#endregion


		#region DriveEvents

		/// <summary>
		/// The drive may raise this off the UI thread, so the tree update is queued on the tree's
		/// dispatcher.
		/// </summary>
		void m_drive_RootGroupChangedEvent(ItemGroup newRoot)
		{
			treeParam.Dispatcher.BeginInvoke(new Action(() => { UpdateTreeViewRootGroup(newRoot); }));
		}

		#endregion


		#region WorkerThread related

		/// <summary>
		/// Replaces the whole tree with one root item for the new group and selects it. Selecting
		/// it fires treeParam_SelectedItemChanged, which fills the list. A null group leaves the
		/// tree empty.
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

		/// <summary>
		/// Runs on the UI thread. The worker reaches it through the dispatcher after the
		/// ForceUploadMissingGroupsAndSave load.
		/// </summary>
		private void ExecuteSaveAs()
		{
			MainWindow mainWindow = (Application.Current.MainWindow as MainWindow);

			mainWindow.ExecuteSaveAs(this);
		}

		/// <summary>
		/// WorkerThread method
		/// </summary>
		private void Working()
		{
			// Endless loop that ends only when StopWorker or RestartWorker aborts the thread. Each
			// pass first syncs the online flags, then handles the current state once.
			while (true)
			{
				// The drive is connected but not in online mode, so any job is dropped and a fresh
				// Connect starts with the retry count cleared. This repeats on every pass until
				// the mode becomes Online.
				if (m_drive.Mode != (int)DriveMode.Online && m_drive.IsOnline)
				{
					m_communicationOnline = false;
					m_workerState = WorkerState.Connect;
					m_reconnectCount = 0;
				}
				if (m_drive.Mode == (int)DriveMode.Online)
				{
					m_communicationOnline = true;
				}

                // Each case does one job for the current state. Loading jobs set a localized
                // working status on the drive first, and clear AbortLoading when done so the next
                // job does not start aborted.
                switch (m_workerState)
                {
                    case WorkerState.ReConnect:
                        {
                            // Counts ReConnect passes; m_maxReconnectCount explains how many waits
                            // happen before giving up.
                            m_reconnectCount++;

                            if (m_reconnectCount == m_maxReconnectCount)
                            {
                                // Go Offline
                                m_reconnectCount = 0;
                                m_workerState = WorkerState.Idle;
                                // On the worker thread CheckAccess is false, so going offline is
                                // queued on the UI dispatcher and the worker does not wait for it.
                                if (this.Dispatcher.CheckAccess())
                                {
                                    TimedOutGoOffline();
                                }
                                else
                                {
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new GoOfflineDelegate(TimedOutGoOffline));
                                }
                                m_workerState = WorkerState.Idle;
                            }
                            else
                            {
                                // Try again wait a whilke

                                // Wait in ms
                                ushort msec = m_reconnectWaitTimeInMs;

                                // Sleeps in 100 ms slices so that a state change by the UI ends
                                // the wait early. Connect is set afterwards in either case.
                                while (msec > 0 && m_workerState == WorkerState.ReConnect)
                                {
                                    msec -= 100;
                                    Thread.Sleep(100);
                                }

                                m_workerState = WorkerState.Connect;
                            }

                            break;
                        }

                    case WorkerState.Connect:
                        {

                            // The UI timer advances m_timeoutCounter, so this loop measures
                            // wall-clock seconds while it spins with 1 ms sleeps.
                            m_timeoutCounter = 0;
                            while (m_timeoutCounter < m_timeoutValue)
                            {
                                // If the drive drops its connection while waiting, the attempt
                                // ends in Idle and no timeout message is logged.
                                if (m_drive.IsOnline)
                                {
                                    m_drive.SetWorkingStatus(Drive.WorkingStatusSource.TAB_WINDOW, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0014"), true);

                                    if (m_drive.Mode == (int)DriveMode.Online)
                                    {
                                        m_communicationOnline = true;

                                        // Same leads to loading missing groups when the whole tree
                                        // is wanted, or to Idle otherwise. Unknown, meaning no
                                        // usable target reply, leads to ReConnect. Different ends
                                        // in Idle because CheckTargetInfo has already taken the
                                        // drive offline and asked the user.
                                        TargetInfoCheck changed = CheckTargetInfo(m_drive.CheckDriveInformation());

                                        if (changed == TargetInfoCheck.Same)
                                        {
                                            if (m_loadWholeTreeStructure)
                                            {
                                                m_workerState = WorkerState.UploadMissingGroups;
                                            }
                                            else
                                            {
                                                m_workerState = WorkerState.Idle;
                                            }

                                        }
                                        else if (changed == TargetInfoCheck.Unknown)
                                        {
                                            m_workerState = WorkerState.ReConnect;
                                        }
                                        else
                                        {
                                            m_workerState = WorkerState.Idle;
                                        }

                                        // Break the for cycle
                                        break;
                                    }
                                    else
                                    {
                                        Thread.Sleep(1);
                                    }
                                }
                                else
                                {
                                    // Break the for cycle
                                    m_workerState = WorkerState.Idle;
                                    break;
                                }
                            }

                            // If we are still not online timeout
                            if (m_workerState == WorkerState.Connect)
                            {
                                // Go Offline
                                if (this.Dispatcher.CheckAccess())
                                {
                                    TimedOutGoOffline();
                                }
                                else
                                {
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new GoOfflineDelegate(TimedOutGoOffline));
                                }
                                // Reached only when the counter hit its limit before online mode
                                // arrived. The state is reset here because the queued offline call
                                // runs later.
                                m_workerState = WorkerState.Idle;
                            }

                            break;
                        }

                    case WorkerState.Idle:
                        {
                            // Idle is where a paused job resumes: RestoreWorkerAction may switch
                            // the state away from Idle during this pass. The status is then
                            // cleared, and the 1 ms sleep keeps idling from spinning at full
                            // speed.
                            RestoreWorkerAction();
                            m_drive.SetWorkingStatus(Drive.WorkingStatusSource.TAB_WINDOW, null, false);
                            Thread.Sleep(1);
                            break;
                        }

                    case WorkerState.UploadSelected:
                        {
                            m_drive.SetWorkingStatus(Drive.WorkingStatusSource.TAB_WINDOW, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0015"), true);
                            // Reads the selected items' values. If the UI chooses another state
                            // during the read, that state is kept.
                            UploadSelected();
                            if (m_workerState == WorkerState.UploadSelected)
                            {
                                m_workerState = WorkerState.Idle;
                            }
                            break;
                        }

                    case WorkerState.UploadTree:
                        {
                            m_drive.SetWorkingStatus(Drive.WorkingStatusSource.TAB_WINDOW, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0014"), true);

                            // Before reloading, the target is checked. Unknown restarts the
                            // connect sequence with a fresh retry count, and Different abandons
                            // the upload.
                            TargetInfoCheck changed = CheckTargetInfo(m_drive.CheckDriveInformation());
                            if (changed == TargetInfoCheck.Unknown)
                            {
                                m_workerState = WorkerState.Connect;
                                m_reconnectCount = 0;
                            }
                            else if (changed == TargetInfoCheck.Different)
                            {
                                m_workerState = WorkerState.Idle;
                            }
                            else
                            {
                                m_drive.SetWorkingStatus(Drive.WorkingStatusSource.TAB_WINDOW, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0016"), true);
                                // The two calls differ only in the last argument, which depends on
                                // whether the current root was already loaded through the drive
                                // UI.
                                if (m_drive.RootGroup != null && m_drive.RootGroup.GroupLoadedFromDriveUI)
                                {
                                    m_drive.UploadTreeFromDrive(ref m_loadWholeTreeStructure, false);
                                }
                                else
                                {
                                    m_drive.UploadTreeFromDrive(ref m_loadWholeTreeStructure, true);
                                }
                                // Cleared after every loading job, so an abort requested by the
                                // user or by PauseWorkerAction affects only the job it was aimed
                                // at.
                                m_drive.DriveCommunication.AbortLoading = false;
                                if (m_workerState == WorkerState.UploadTree)
                                {
                                    m_workerState = WorkerState.Idle; // Uploading completed, carry on
                                }
                            }
                            break;
                        }

                    case WorkerState.ForceUploadMissingGroupsAndSave:
                        {
                            m_drive.SetWorkingStatus(Drive.WorkingStatusSource.TAB_WINDOW, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0016"), true);

                            // A local flag set to true is passed by reference, so the drive cannot
                            // alter m_loadWholeTreeStructure through it.
                            bool allowAbort = true;
                            m_drive.LoadUnloadedGroupsFromDrive(ref allowAbort, true);

                            // Save As opens UI, so the worker hands it to the dispatcher without
                            // waiting. The save may still be pending when this job returns to
                            // Idle.
                            if (this.Dispatcher.CheckAccess())
                            {
                                ExecuteSaveAs();
                            }
                            else
                            {
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ExecuteSaveAsDelegate(ExecuteSaveAs));
                            }

                            m_drive.DriveCommunication.AbortLoading = false;
                            if (m_workerState == WorkerState.ForceUploadMissingGroupsAndSave)
                            {
                                m_workerState = WorkerState.Idle; // Uploading completed, carry on
                            }
                            break;
                        }

                    case WorkerState.UploadMissingGroups:
                        {
                            m_drive.SetWorkingStatus(Drive.WorkingStatusSource.TAB_WINDOW, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0016"), true);
                            // Load unloaded groups in the tree
                            m_drive.LoadUnloadedGroupsFromDrive(ref m_loadWholeTreeStructure, true);
                            m_drive.DriveCommunication.AbortLoading = false;
                            if (m_workerState == WorkerState.UploadMissingGroups)
                            {
                                m_workerState = WorkerState.Idle; // Uploading completed, carry on
                            }
                            break;
                        }

                    case WorkerState.ForceUploadMissingGroups:
                        {
                            m_drive.SetWorkingStatus(Drive.WorkingStatusSource.TAB_WINDOW, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0016"), true);
                            // Load unloaded groups in the tree
                            bool allowAbort = true;
                            // Same load as UploadMissingGroups but with a local true flag, so
                            // groups load even with the whole-tree option off. tbUploadTreeExecute
                            // picks this state in that case.
                            m_drive.LoadUnloadedGroupsFromDrive(ref allowAbort, true); 
                            m_drive.DriveCommunication.AbortLoading = false;
                            if (m_workerState == WorkerState.ForceUploadMissingGroups)
                            {
                                m_workerState = WorkerState.Idle; // Uploading completed, carry on
                            }
                            break;
                        }

                    case WorkerState.UploadGroup:   // GroupLoadedFromDrive was false, meaning GetChildrenFromDrive was not called.
                        {
                            // m_LastSelectedCustomTreeViewItem must already be set.
                            // treeParam_SelectedItemChanged sets it just before choosing
                            // UploadGroup.
                            m_drive.SetWorkingStatus(Drive.WorkingStatusSource.TAB_WINDOW, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0017") + " " + m_LastSelectedCustomTreeViewItem.RootGroup.GroupName, true);
                            ItemGroup group = m_LastSelectedCustomTreeViewItem.RootGroup;
                            bool allowAbort = false; // User clicked the button -> Don't abort and wait until finished
                            m_drive.LoadGroupFromDrive(group, ref allowAbort, true);
                            m_drive.DriveCommunication.AbortLoading = false;
                            if (m_workerState == WorkerState.UploadGroup)
                            {
                                m_workerState = WorkerState.Idle; // Uploading completed, carry on
                            }
                            break;
                        }

                    case WorkerState.ReLoadGroup:   // GroupLoadedFromDrive was true, clear ListView items and load group again.
                        {
                            CustomTreeViewItem item = m_LastSelectedCustomTreeViewItem;
                            m_drive.SetWorkingStatus(Drive.WorkingStatusSource.TAB_WINDOW, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0017") + " " + m_LastSelectedCustomTreeViewItem.RootGroup.GroupName, true);
                            if (item.RootGroup.HasTableListOrFlashHeaderBaseAddress)
                            {
                                // Here we have a table list inside!
                                // This means that the root group is the first table/row.
                                // When the first is loaded, the rest also will be loaded, since
                                // it is not possible to show just one with the separation.

                                // so, remove all items from the root group!
                                lock (item.Items)
                                {
                                    // Every child tree item is emptied and its list reset. Then
                                    // the drive's communication handler for the table list is
                                    // removed, and all unloaded groups under the root group are
                                    // loaded again.
                                    foreach (CustomTreeViewItem ctvi in item.Items)
                                    {
                                        ctvi.ClearChildren();
                                        ctvi.ResetListView();
                                    }
                                }

                                // Remove the rest of the items from Element tree
                                m_drive.DriveCommunication.RemoveCommunicationHandler(item.RootGroup.TableListBaseAddress, m_LastSelectedCustomTreeViewItem.RootGroup.FlashHeaderBaseAddress);

                                m_drive.LoadAllUnloadedGroups(item.RootGroup, ref m_loadWholeTreeStructure, false); // Untill user presses the button/wants to abort
                            }
                            else
                            {
                                // Remove items from the tree
                                item.ClearChildren();

                                // Remove items from the UI
                                item.ResetListView();

                                // Refresh group
                                m_drive.LoadGroupFromDrive(item.RootGroup, ref m_loadWholeTreeStructure, false); // Until user presses the button/wants to abort
                            }
                            m_drive.DriveCommunication.AbortLoading = false;
                            if (m_workerState == WorkerState.ReLoadGroup)
                            {
                                m_workerState = WorkerState.Idle; // Uploading completed, carry on
                            }

                            break;
                        }

                    case WorkerState.UploadValues:
                        {
                            m_drive.SetWorkingStatus(Drive.WorkingStatusSource.TAB_WINDOW, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0018"), true);
                            // Polls the visible values on every pass until the UI sets another
                            // state, or m_updateValuesOnce asks for a single round. The 10 ms
                            // sleep spaces out the rounds.
                            UpdateValues(m_updateValuesOnce);
                            Thread.Sleep(10);

                            if (m_updateValuesOnce)
                            {
                                m_updateValuesOnce = false;
                                m_workerState = WorkerState.Idle;
                            }
                            break;
                        }

                    case WorkerState.UploadAll:
                        {
                            m_drive.SetWorkingStatus(Drive.WorkingStatusSource.TAB_WINDOW, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0019"), true);
                            UploadAll();
                            if (m_workerState == WorkerState.UploadAll)
                            {
                                m_workerState = WorkerState.Idle;
                            }
                            break;
                        }

                    case WorkerState.DownloadSelected:
                        {
                            m_drive.SetWorkingStatus(Drive.WorkingStatusSource.TAB_WINDOW, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0020"), true);
                            // The download jobs consume m_updateValuesOnce and set Idle before
                            // writing. A UI request made during the write therefore replaces Idle
                            // and is kept, and it also suppresses the ValuesLoadedToDrive event
                            // below.
                            bool updateAfter = m_updateValuesOnce;
                            this.m_updateValuesOnce = false;
                            m_workerState = WorkerState.Idle;
                            DownloadList(); 
                            if (updateAfter)
                            {
                                m_drive.SetWorkingStatus(Drive.WorkingStatusSource.TAB_WINDOW, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0018"), true);
                                UpdateValues(true);
                            }
                            if (m_workerState == WorkerState.Idle && ValuesLoadedToDrive != null)
                            {
                                ValuesLoadedToDrive(this, m_drive);
                            }
                            break;
                        }

                    case WorkerState.DownloadAll:
                        {
                            m_drive.SetWorkingStatus(Drive.WorkingStatusSource.TAB_WINDOW, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0021"), true);
                            // Same sequence as DownloadSelected. Both write whatever the drive's
                            // DownloadItemsBuffer holds, so the items sent depend on the buffer,
                            // not on which state was chosen.
                            bool updateAfter = m_updateValuesOnce;
                            this.m_updateValuesOnce = false;
                            m_workerState = WorkerState.Idle;
                            DownloadList();
                            if (updateAfter)
                            {
                                m_drive.SetWorkingStatus(Drive.WorkingStatusSource.TAB_WINDOW, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0018"), true);
                                UpdateValues(true);
                            }
                            if (m_workerState == WorkerState.Idle && ValuesLoadedToDrive != null)
                            {
                                ValuesLoadedToDrive(this, m_drive);
                            }
                            break;
                        }

                    default:
                        // Every WorkerState value has its own case, so this runs only for a value
                        // outside the enum.
                        m_workerState = WorkerState.Idle;
                        break;
                }

				// If changed during background work, carry out...
				if (m_loadWholeTreeStructureChanged)
				{
					// The request waits until the drive has a communication object. Once applied,
					// it replaces whatever state this pass left behind.
					if (m_drive.DriveCommunication != null)
					{
						m_workerState = WorkerState.UploadMissingGroups;
						m_loadWholeTreeStructureChanged = false;
					}
				}
			}
		}

		/// <summary>
		/// Records the running state once; repeated calls before the next Idle pass are ignored.
		/// For tree or group loading states, it also asks the drive to abort the load, which frees
		/// the worker for the job requested next.
		/// </summary>
		private void PauseWorkerAction()
		{
			if (!m_workerActionPaused)
			{
				m_workerActionPaused = true;
				m_lastWorkerState = m_workerState;
				
				switch(m_workerState)
				{
					case WorkerState.UploadTree:
					case WorkerState.UploadGroup:
					case WorkerState.ReLoadGroup:
					case WorkerState.UploadMissingGroups: 
					case WorkerState.ForceUploadMissingGroups:
					case WorkerState.ForceUploadMissingGroupsAndSave:
					{
						// Set abort
						m_drive.DriveCommunication.AbortLoading = true;
					}
                    break;
                    default:
                        break;
				}
			}
		}

		/// <summary>
		/// Called on every Idle pass; when a pause is pending, it resumes the saved state.
		/// Interrupted group loads restart as they were, and an interrupted UploadTree or
		/// UploadMissingGroups resumes as UploadMissingGroups. Any other state, Idle included,
		/// comes back unchanged. Example: a download started during ReLoadGroup pauses it,
		/// DownloadSelected runs and falls to Idle, and this puts ReLoadGroup back.
		/// </summary>
		private void RestoreWorkerAction()
		{
			if (m_workerActionPaused)
			{
				m_workerActionPaused = false;
				switch(m_lastWorkerState)
				{
					case WorkerState.UploadGroup:
					case WorkerState.ReLoadGroup:
					case WorkerState.ForceUploadMissingGroups:
					case WorkerState.ForceUploadMissingGroupsAndSave:
					{
						m_workerState = m_lastWorkerState;
						m_drive.DriveCommunication.AbortLoading = false;
						break;
					}

					case WorkerState.UploadTree:
					case WorkerState.UploadMissingGroups:
                    {
                        m_drive.DriveCommunication.AbortLoading = false;
                        m_workerState = WorkerState.UploadMissingGroups;
                        break;
                    }

                    default:
                    {
                        m_workerState = m_lastWorkerState;
                        break;
                    }
				}
			}
		}

		/// <summary>
		/// Called from CloseView. Any failure is rethrown as a plain Exception carrying only the
		/// original message.
		/// </summary>
		public void StopWorker()
		{
			try
			{
				if (m_workerThread != null)
				{
					m_workerThread.Abort();
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to stop worker thread. " + ex.Message);
			}
		}

		/// <summary>
		/// Resets the state to Idle, aborts the running thread and starts a new one on Working.
		/// Fields such as the pause flag and m_lastWorkerState keep their values across the
		/// restart.
		/// </summary>
		public void RestartWorker()
		{
			try
			{
				// Restart working thread
				m_workerState = WorkerState.Idle;

                m_workerThread.Abort();
                m_workerThread = new Thread(Working);
                m_workerThread.Start();
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to set worker state. " + ex.Message);
			}
		}


		/// <summary>
		/// Runs on the UI thread after a Connect or ReConnect timeout. It logs the timeout event
		/// and takes the drive offline.
		/// </summary>
		private void TimedOutGoOffline()
		{
            EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("PBV10"), m_drive.DriveName, DCTEvent.EventType.ERROR));
			m_drive.GoOffline();
		}

		/// <summary>
		/// Used by CheckTargetInfo when the target does not match; unlike TimedOutGoOffline, it
		/// logs nothing.
		/// </summary>
		private void GoAutomaticallyOffline()
		{
			m_drive.GoOffline();
		}

		#endregion


		#region Parameter List related

		/// <summary>
		/// Creates temporary list from the selected items list. The selected items list gets
		/// allways empty while editing a value on the listview.
		/// </summary>
		private void CreateTempList()
		{
			// Makes a fresh list on each call, replacing the previous snapshot. It must run on the
			// UI thread because it reads listParam.
			m_tempItemList = new List<Item>();

			for (int i = 0; i < listParam.SelectedItems.Count; i++)
			{
				m_tempItemList.Add(((ItemListObject)listParam.SelectedItems[i]).Item);
			}
		}

		/// <summary>
		/// This method uploads values from the drive. Should be called only from the
		/// Working method.
		/// </summary>
		private void UpdateValues(bool UpdateAll)
		{
			// The visible items are read first even when UpdateAll replaces them with every item
			// in the tree. Each item is read from the drive with progress text, for example the
			// localized label followed by 3/40 for the third of forty. The loop ends early when
			// the UI sets Idle during a visible-only round, when DownloadAll is requested, or when
			// the visible row count changes.
			List<Item> lwitems = GetLWItems();
			if (UpdateAll)
			{
				lwitems = GetAllItems();
			}

			if (lwitems != null)
			{
				if (lwitems.Count > 0)
				{
					foreach (Item item in lwitems)
					{
						m_drive.SetWorkingStatus(Drive.WorkingStatusSource.TAB_WINDOW, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0018") + " " + (lwitems.IndexOf(item) + 1) + "/" + lwitems.Count, true);
						m_drive.ReadValue(item, true);

						// User chose not to update all items
						if (m_workerState == WorkerState.Idle && !UpdateAll)
						{
							return;
						}

						// Downloading was triggered while we updating values
						if (m_workerState == WorkerState.DownloadAll)
						{
							return;
						}

						// Check if the list is still the same (in case of expand / collapse of table groups)
						if (!UpdateAll && GetLWItems().Count != lwitems.Count)
						{
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// This method uploads all values from the drive. Should be called only from the
		/// Working method.
		/// </summary>
		private void UploadAll()
		{
			// Reads every visible item of the whole tree from the drive with no progress text and
			// no early exit, even if the UI changes the state meanwhile.
			List<Item> items = GetAllItems();

			if (items.Count > 0)
			{
				foreach (Item item in items)
				{
					m_drive.ReadValue(item, true);
				}
			}
		}

		/// <summary>
		/// This method uploads the selected values from the drive. Should be called only from the
		/// Working method.
		/// </summary>
		private void UploadSelected()
		{
			// Dispatcher.Invoke blocks the worker until the UI thread has taken the snapshot, so
			// m_tempItemList is complete before the loop starts.
			this.Dispatcher.Invoke(new Action(() => { CreateTempList(); }));

			if (m_tempItemList != null && m_tempItemList.Count > 0)
			{
				foreach (Item item in m_tempItemList)
				{
					m_drive.ReadValue(item, true);
				}
			}
		}

		/// <summary>
		/// Gets all Item objects from the drivegroup (also from inside childgroups)
		/// </summary>
		/// <returns></returns>
		public List<Item> GetAllItems()
		{
			// Walks the tree while holding a lock on the root group, which keeps it stable against
			// other code locking the same object. Returns an empty list when there is no root.
			List<Item> itemList = new List<Item>();
			if (m_drive.RootGroup != null)
			{
				lock (m_drive.RootGroup)
				{
					AddItemsToList(m_drive.RootGroup, ref itemList);
				}
			}
			return itemList;
		}

		private List<Item> GetAllParameters()
		{
			// Unlike GetAllItems, this returns null when there is no root group;
			// tbDownloadAllCanExecute treats null the same as an empty list.
			List<Item> parameterList = new List<Item>();
			if (m_drive.RootGroup == null)
            {
                return null;
            }
            lock (m_drive.RootGroup)
            {
                AddParametersToList(m_drive.RootGroup, ref parameterList);
            }
            return parameterList;
		}

		private List<Item> GetSelectedParameters()
		{
			// Builds a new list on each call from the selected rows whose item is a parameter, in
			// selection order. The list is empty when nothing is selected.
			List<Item> parameterList = new List<Item>();
			if (listParam != null && listParam.SelectedItems != null && listParam.SelectedItems.Count > 0)
			{
				for (int i = 0; i < listParam.SelectedItems.Count; i++)
				{
				    ItemListObject listItemObject = (ItemListObject)listParam.SelectedItems[i];
				    if (listItemObject.Item.IsParameter())
				    {
					    parameterList.Add(listItemObject.Item);
				    }
				}
			}
			return parameterList;
		}

		/// <summary>
		/// Gets all visible Value items from the Parameterlist
		/// </summary>
		/// <returns></returns>
		private List<Item> GetLWItems()
		{
			// Callable from any thread. The rows are read inside Dispatcher.Invoke, which blocks
			// the caller until the UI thread has copied each row's item in the view's filtered and
			// sorted order.
			List<Item> itemList = new List<Item>();
			if (listParam != null && listParam.Items != null)
			{
				this.Dispatcher.Invoke(new Action(delegate()
				{
					for (int i = 0; i < listParam.Items.Count; i++)
					{
						itemList.Add(((ItemListObject)listParam.Items[i]).Item);
					}
				}));				
			}
			return itemList;
		}

		/// <summary>
		/// Change value of item from source to destination object. If M T R equals from source item.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="destination"></param>
		private void ChangeValuesWithSameMTR(List<Item> source, ItemGroup destination)
		{
			// For each source item, Module, Table and Row are taken from its last child attribute
			// named "Var", or 0, 0, 0 when there is none. The item's current value is then passed
			// to ReplaceVars with that M/T/R: on the item's module root parent for every model but
			// one, and on the destination group for that one. Afterwards the columns are rebuilt
			// on the UI thread. Any exception, such as a child that is not an ItemAttribute, is
			// logged as a warning.
			try
			{
				foreach (Item item in source)
				{
					int m = 0;
					int t = 0;
					int r = 0;
					foreach (GalbeVan.Element child in item.Children)
					{
						if (((ItemAttribute)child).Name == "Var")
						{
							m = Convert.ToInt32(((ItemAttribute)child).Module);
							t = Convert.ToInt32(((ItemAttribute)child).Table);
							r = Convert.ToInt32(((ItemAttribute)child).Row);
						}
					}
					object value = null;
					// An item whose GetValue returns false is skipped. So is an item without a
					// module root parent, except for the model that uses the destination group.
					if (item.GetValue(ref value))
					{
                        if (m_drive.CommunicationSettings.Model != DriveModel.TTC500_IIA)
                        {
                            if (item.ModuleRootParent != null)
                            {
                                item.ModuleRootParent.ReplaceVars(m, t, r, value);
                            }
                        }
                        else
                        {
                            destination.ReplaceVars(m, t, r, value);
                        }
					}
				}
				if (this.Dispatcher.CheckAccess())
				{
					UpdateListViewColumns();
				}
				else
				{
					this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateListViewDelegate(UpdateListViewColumns));
				}
			}
			catch (Exception ex)
			{
                EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("PBV11") + EventDefinitionManager.FormatException(ex.Message), DCTEvent.EventType.WARN));
			}
		}

        /// <summary>
        /// Remembers a failed write together with the buffer list it came from and its by-ID flag.
        /// The retry then uses the same addressing and counts the failure on that list.
        /// </summary>
        private class DLItem
        {
            public DLItem(Item item, DLList list, bool DownloadByID)
            {
                this.Item = item;
                this.ItemsList = list;
                this.DLByID = DownloadByID;
            }

            public Item Item { get; set; }
            public DLList ItemsList { get; set; }
            public bool DLByID { get; set; }
        }

		/// <summary>
		/// Writes every item handed over through the drive's DownloadItemsBuffer, taking buffers
		/// until the property yields null, then retries each failed item once. First-pass failures
		/// are only logged. Result rows come from first-pass successes plus one row per retried
		/// item. Example: 10 items with 2 first-pass failures, one of which succeeds on retry, give
		/// 8 plus 2 rows, one marked failed.
		/// </summary>
		private void DownloadList()
		{
			// Create DL result view
			List<FailureRow> DLItemMessages = new List<FailureRow>();

			// Download items
            int valueCount = 0;
            bool showFailureMessage = false;
            List<DLItem> failedItems = new List<DLItem>();

            while (true)
            {
                // Get Download Buffer
                DLList DLItemsBuffer_temp = m_drive.DownloadItemsBuffer;

                // If no valid item list to download
                if (DLItemsBuffer_temp == null)
                {
                    break;
                }

                if (DLItemsBuffer_temp.ShowResultsDialog)
                {
                    showFailureMessage = true;
                }

                // A buffer not addressed by ID first spreads its values to variables with the same
                // M/T/R in the local tree, before anything is written.
                if (!DLItemsBuffer_temp.DLByID)
                {
                    ChangeValuesWithSameMTR(DLItemsBuffer_temp.Items, m_drive.RootGroup);
                }

                // The items are copied so the loop is unaffected if the buffer's list changes
                // during writing.
                List<Item> items_temp = new List<Item>(DLItemsBuffer_temp.Items);
                bool DLByID_temp = DLItemsBuffer_temp.DLByID;

				if (items_temp.Count > 0)
				{
                    // PreviouslyLoaded counts the items attempted from this buffer. valueCount
                    // sums all buffers and decides whether a result dialog can appear.
                    DLItemsBuffer_temp.PreviouslyLoaded += items_temp.Count;
                    valueCount += items_temp.Count;

					foreach (Item item in items_temp)
					{
						m_drive.SetWorkingStatus(Drive.WorkingStatusSource.TAB_WINDOW, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0020") + " " + (items_temp.IndexOf(item) + 1) + "/" + items_temp.Count, true);
						
						// If m_workerState == Idle then DownloadItemsBuffer is invalid!!!
						byte errorByte = 0;
						bool failed = false;
						string message = string.Empty;
						// The trailing true is passed only on the first attempt; the retry call
						// omits that argument.
						if (!m_drive.WriteValue(item, DLByID_temp, ref errorByte, true))
						{
							string failedDLMessageEnding = string.Empty;

							failed = true;
							switch (errorByte)
							{
								case 13: // Target rejected
									{
										// The chained assignment puts the same localized reason
										// into both strings. In this pass only
										// failedDLMessageEnding is used, appended to the log line.
										message += failedDLMessageEnding += m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0024");
										break;
									}

								case 75: // Target out of range
									{
										message += failedDLMessageEnding += m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0025");
										break;
									}

								default:
									{
										message += failedDLMessageEnding += EventDefinitionManager.GetDefinitionText("DRIVE7");
										
										break;
									}
							}
                            failedItems.Add(new DLItem(item,DLItemsBuffer_temp,DLByID_temp));
							EventStorage.AddEvent(new DCTEvent("Failed to load parameter " + item.ItemName + ", M " + item.Module + ", T " + item.Table + ", R " + item.Row + ", ID " + item.ItemID + ", value " + item.ItemFormattedValue + " to drive. " + failedDLMessageEnding, m_drive.DriveName, DCTEvent.EventType.MESSAGE));
						}
						else
						{
							message = EventDefinitionManager.GetDefinitionText("COMP8");
							EventStorage.AddEvent(new DCTEvent("Loaded parameter " + item.ItemName + ", M " + item.Module + ", T " + item.Table + ", R " + item.Row + ", ID " + item.ItemID + ", value " + item.ItemFormattedValue + " to drive.", m_drive.DriveName, DCTEvent.EventType.MESSAGE));
							DLItemMessages.Add(new FailureRow(item.ItemID.ToString(), item.ItemName, message, failed));
						}
					}
				}
			}

            // Retry downloading failed items
            foreach (DLItem failedItem in failedItems)
            {
                Item item = failedItem.Item;
                m_drive.SetWorkingStatus(Drive.WorkingStatusSource.TAB_WINDOW, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0020") + " " + (failedItems.IndexOf(failedItem) + 1) + "/" + failedItems.Count, true);

                // If m_workerState == Idle then DownloadItemsBuffer is invalid!!!
                byte errorByte = 0;
                bool failed = false;
                string message = string.Empty;
                if (!m_drive.WriteValue(item, failedItem.DLByID, ref errorByte))
                {
					// Only retry failures count against the source list and force the result
					// dialog.
					failedItem.ItemsList.PreviouslyFailed++;
                    showFailureMessage = true;

                    // If parameter download fails with the old communication, then try to undo the value.
                    if (m_drive.CommunicationSettings.Model != DriveModel.TTC500_IIA && errorByte != 0 && item.Drive == m_drive)
                    {
						item.UndoValueChange();
					}

					string failedDLMessageEnding = string.Empty;

					failed = true;
					switch (errorByte)
					{
						case 13: // Target rejected
							{
								message += failedDLMessageEnding += m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0024");
								break;
							}

						case 75: // Target out of range
							{
								message += failedDLMessageEnding += m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0025");
								break;
							}

						default:
							{
								message += failedDLMessageEnding += EventDefinitionManager.GetDefinitionText("DRIVE7");
								break;
							}
					}
                    EventStorage.AddEvent(new DCTEvent("Failed to load parameter " + item.ItemName + ", M " + item.Module + ", T " + item.Table + ", R " + item.Row + ", ID " + item.ItemID + ", value " + item.ItemFormattedValue + " to drive. " + failedDLMessageEnding, m_drive.DriveName, DCTEvent.EventType.MESSAGE));
                }
                else
                {
                    message = EventDefinitionManager.GetDefinitionText("COMP8");
                    EventStorage.AddEvent(new DCTEvent("Loaded parameter " + item.ItemName + ", M " + item.Module + ", T " + item.Table + ", R " + item.Row + ", ID " + item.ItemID + ", value " + item.ItemFormattedValue + " to drive.", m_drive.DriveName, DCTEvent.EventType.MESSAGE));
                }
                // Each retried item adds a row, success or failure, so any item that failed once
                // is always in the result data.
                DLItemMessages.Add(new FailureRow(item.ItemID.ToString(), item.ItemName, message, failed));
            }


			// Show result view
			if (valueCount > 1 && ShowResultDialog(showFailureMessage, DLItemMessages))
			{
                // Queued rather than invoked, so the worker does not wait for the dialog. With
                // only one value written, no dialog is shown at all.
                this.Dispatcher.BeginInvoke(new Action(() => { ShowFailedDLItemsMessage(DLItemMessages); }));

			}
		}

		/// <summary>
		/// No rows gives false, and any failed row gives true. Otherwise the result follows target,
		/// which is true when a buffer asked for results or a retry failed. Example: three
		/// successful rows with target false show no dialog.
		/// </summary>
		private bool ShowResultDialog(bool target, List<FailureRow> failedDLItemMessages)
		{
			// No list at all, no dialog..
			if (failedDLItemMessages.Count == 0)
			{
				return false;
			}

            // If at least one item failed, show failure view.
			if (IsThereFailedDLItemMessages(failedDLItemMessages))
			{
				return true;
            }

            // Show the dialog always if target is selected
            if (target)
            {
                return true;
            }
			
            return false;
		}

		/// <summary>
		/// True as soon as one row is marked failed; false for an empty list.
		/// </summary>
		private bool IsThereFailedDLItemMessages(List<FailureRow> failedDLItemMessages)
		{
			foreach (FailureRow row in failedDLItemMessages)
			{
				if (row.Failed)
				{
					return true;
				}
			}
			return false;
		}

		#endregion


		#region TreeView related

		/// <summary>
		/// Clears all treeviewitems from treeView
		/// </summary>
		private void ClearTreeViewItems()
		{
			// Only the tree control is emptied; the drive's root group is untouched.
			treeParam.Items.Clear();
		}

		/// <summary>
		/// Decides whether to rebuild the list for the newly selected tree item and whether to load
		/// its group from the drive. A load is requested only for a group not yet loaded from the
		/// drive, and only while online with the worker Idle or polling values.
		/// </summary>
		private void treeParam_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			CustomTreeViewItem item = e.NewValue as CustomTreeViewItem;
			e.Handled = true;
			
			if (item == null)
			{
				return;
			}

			bool doReload = true;
			if (m_LastSelectedCustomTreeViewItem != null )
			{
				if (m_LastSelectedCustomTreeViewItem.RootGroup == item.RootGroup)
				{
					// Trace for repeated selection of one group: with counter 0 it reloads, with 1
					// it reloads again, with 2 or more it does not, until the byte wraps to 0.
					if (m_LastSelectedTreeItemCircularCounter >= 2)
					{
						doReload = false;
					}
					m_LastSelectedTreeItemCircularCounter++;
				}
				else
				{
					m_LastSelectedTreeItemCircularCounter = 0;
				}
			}

			// Stored before the worker state is set, because the UploadGroup job reads this field.
			m_LastSelectedCustomTreeViewItem = item;

			// Count child amount
			ushort treeItemChildCount = 0;

			// The count is taken under the group's lock and includes nested groups and their
			// contents, not only direct items.
			lock (item.RootGroup)
            {
                CountChildren(item.RootGroup, ref treeItemChildCount);
            }

			if (!m_LastSelectedCustomTreeViewItem.RootGroup.GroupLoadedFromDrive)
			{
				if (doReload)
				{
					if (m_drive.IsOnline && m_communicationOnline)
					{
						if (m_workerState == WorkerState.Idle || m_workerState == WorkerState.UploadValues)
						{
                            // Value polling is replaced by the group load. If any other job is
                            // running, that job continues and the group is not loaded now.
                            m_workerState = WorkerState.UploadGroup;
						}
					}
				}
			}

			// Reload?
            if (doReload || treeItemChildCount != m_LastSelectedGroupChildCount)
 			{
				// A rebuild binds listParam to this tree item's ListView again and reapplies
				// filter, grouping and sort.
				CreateItemListView(item);
			}

			// Update child amount
			m_LastSelectedGroupChildCount = treeItemChildCount;
		}

		/// <summary>
		/// Counts every descendant depth-first: each child counts once, and groups add their own
		/// descendants too. A group with items A and B and a subgroup holding C gives 4. The
		/// counter is a ushort and wraps past 65535.
		/// </summary>
		private void CountChildren(ItemGroup group, ref ushort count)
		{
			foreach (GalbeVan.Element child in group.Children)
			{
				count++;
				if (child is ItemGroup)
				{
					CountChildren((ItemGroup)child, ref count);
				}
			}
		}

		#endregion


		#region ParameterBrowserView

		/// <summary>
		/// Parses m_sParameterFile into a root group and a conversion-pair table and hands both to
		/// the drive. User-set drives parse it as a user-set document and name the root after the
		/// drive; all others parse it as a parameter document. Failures are rethrown with only the
		/// original message for the constructor to report.
		/// </summary>
		private void LoadParameterFile()
		{
			try
			{
				ItemXMLParser parser = null;
				ItemGroup group = null;
				ConvPairTables table = null;
				string customDefaultName = string.Empty;

				if (m_drive.DriveProperties.Type == DriveProperties.DriveType.USERSET)
				{
					parser = new ItemXMLParser(ItemXMLParser.Mode.UploadFromDriveType, m_drive.CommunicationSettings.Info, ItemXMLParser.DocumentType.USER_SET, string.Empty);
					customDefaultName = m_drive.DriveName;
				}
				else
				{
					parser = new ItemXMLParser(ItemXMLParser.Mode.UploadFromDriveType, m_drive.CommunicationSettings.Info, ItemXMLParser.DocumentType.PARAM, string.Empty);
				}

				parser.OpenXML(m_sParameterFile, m_drive, ref group, ref table);

				if (customDefaultName != string.Empty)
				{
					group.DefaultName = customDefaultName;
				}

				// store conv pairs + set root group
				m_drive.ConvPairTableStorage = table;
				m_drive.SetRootGroup(group);
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}
		}

		/// <summary>
		/// Applies the drive's existing root group again through SetRootGroup, for a view opened on
		/// a drive that already has one.
		/// </summary>
		private void LoadParameterRootGroup()
		{
			try
			{
				m_drive.SetRootGroup(m_drive.RootGroup);
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to load parameter root group. " + ex.Message);
			}
		}

		#region GridView Events

		// Prevents column datacontext to shrink into zero width
		private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			// Registered on listParam for all thumb drags, handled ones included. Only a thumb
			// templated inside a column header qualifies, and its column is set back to
			// COLUMN_MIN_WIDTH when the drag left it narrower.
			Thumb senderThumb = e.OriginalSource as Thumb;
			GridViewColumnHeader gridViewColumnHeader = senderThumb.TemplatedParent as GridViewColumnHeader;

			if (gridViewColumnHeader == null)
			{
				return;
			}

			if (gridViewColumnHeader.Column.ActualWidth < COLUMN_MIN_WIDTH)
			{
				gridViewColumnHeader.Column.Width = COLUMN_MIN_WIDTH;
			}
		}

		/// <summary>
		/// Creates a listview from group
		/// </summary>
		/// <param name="group"></param>
		private void CreateItemListView(CustomTreeViewItem treeItem)
		{
			// Binds the list to the tree item's ListView collection and sets up its default view
			// once: the filter, and for drives other than user sets, grouping by
			// ParentSortingIndex then ParentName and sorting by SortingIndex. Each part is added
			// only when missing, so a view reused for the same collection keeps its first setup.
			this.Cursor = Cursors.Wait;
			listParam.ItemsSource = treeItem.ListView;

			System.ComponentModel.ICollectionView dataView = System.Windows.Data.CollectionViewSource.GetDefaultView(listParam.ItemsSource);

			if (dataView.Filter == null)
			{
				dataView.Filter += new Predicate<object>(ListViewFilterPredicate);
			}

			// Sorting & Grouping is not used for user sets
			if (DriveType != DriveProperties.DriveType.USERSET)
			{
				// Group by parameter idex hundreds
				if (dataView.GroupDescriptions.Count == 0)
				{
					dataView.GroupDescriptions.Add(new PropertyGroupDescription("ParentSortingIndex"));
					dataView.GroupDescriptions.Add(new PropertyGroupDescription("ParentName"));
				}

				if (dataView.SortDescriptions.Count == 0)
				{
					dataView.SortDescriptions.Add(new SortDescription("SortingIndex", ListSortDirection.Ascending));
				}
			}

			// Refresh reruns the filter, grouping and sort over the whole collection.
			dataView.Refresh();

			// Scroll to top
            if (listParam.Items.Count > 1)
            {
                listParam.ScrollIntoView(listParam.Items[0]);
            }
            this.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Reapplies ListViewFilterPredicate after a show switch or the search text changes.
		/// Nothing happens before a group has been shown.
		/// </summary>
		private void RefreshListViewFilter()
		{
			this.Cursor = Cursors.Wait;
		    if (listParam != null && listParam.ItemsSource != null)
		    {
		        System.Windows.Data.CollectionViewSource.GetDefaultView(listParam.ItemsSource).Refresh();
		    }
		    this.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Preview bindings for parameter items / value items .. and search related 'filter'..
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private bool ListViewFilterPredicate(object value)
		{
			// Decides whether one row is shown. Rows of a hidden kind are rejected first. When a
			// search word is typed, the row stays only if some searchable column contains the
			// word, ignoring case. A null row is rejected.
			if (value == null && !(value is ItemListObject))
			{
				return false;
			}

			ItemListObject lito = (ItemListObject)value;

			if (!m_showValues && lito.Item.IsValue())
			{
				return false;
			}

			if (!m_showParams && lito.Item.IsParameter())
			{
				return false;
			}

			bool matchFound = false;
			string searchWord = SearchFilter;

			if (searchWord == string.Empty)
			{
				return true; // No word typed to search from the items, all visible!
			}

			ColumnOption co = null;
			// NextColumn hands out the configured columns one at a time through the out parameter,
			// and the loop runs to the end without breaking. Both sides are lowered before
			// Contains, so searching "ab" matches a row named "LabelX".
			while (App.Options.ParameterAndValueOptions.NextColumn(out co))
			{
				if (co.Name == ColumnName.Index)
				{
					if (lito.Item.ItemIndex.ToLower().Contains(searchWord.ToLower()))
					{
						matchFound = true;
					}
				}
				else if (co.Name == ColumnName.VariableText)
				{
					if (lito.Item.ItemName.ToLower().Contains(searchWord.ToLower()))
					{
						matchFound = true;
					}
				}
				else if (co.Name == ColumnName.Value)
				{
					if (lito.Item.ItemFormattedValue.ToLower().Contains(searchWord.ToLower()))
					{
						matchFound = true;
					}
				}
				else if (co.Name == ColumnName.Min)
				{
					if (lito.Item.ItemMin.ToLower().Contains(searchWord.ToLower()))
					{
						matchFound = true;
					}
				}
				else if (co.Name == ColumnName.Max)
				{
					if (lito.Item.ItemMax.ToLower().Contains(searchWord.ToLower()))
					{
						matchFound = true;
					}
				}
				else if (co.Name == ColumnName.Unit)
				{
					if (lito.Item.ItemUnit.ToLower().Contains(searchWord.ToLower()))
					{
						matchFound = true;
					}
				}
				else if (co.Name == ColumnName.Default)
				{
					if (lito.Item.ItemFormattedDefault.ToLower().Contains(searchWord.ToLower()))
					{
						matchFound = true;
					}
				}
				else if(co.Name == ColumnName.ID)
				{
					if (lito.Item.ItemID.ToString().ToLower().Contains(searchWord.ToLower()))
					{
						matchFound = true;
					}
				}
			}

			if (matchFound)
			{
				return true;
			}
			
			return false;
		}

        /// <summary>
        /// Adds new GridViewColumns into ListView
        /// </summary>
        /// <param name="list"></param>
        private void AddVisibleColumns(ListView list)
        {
            // Rebuilds the grid's columns in the order NextVisibleColumn yields them, under a lock
            // on the GridView. Headers come from the language file for the eight known names and
            // fall back to the enum name. The Value column gets a MultiComponentCell whose width
            // follows the column's ActualWidth and which binds the row through This and
            // ComponentType. Other columns bind to the row property named after the column.
            lock (list.View as GridView)
            {
                (list.View as GridView).Columns.Clear();

                ColumnOption co = null;
                while (App.Options.ParameterAndValueOptions.NextVisibleColumn(out co))
                {
                    CustomGridViewColumn column = new CustomGridViewColumn();
                    column.Name = co.Name.ToString();

                    if (co.Name.ToString() == "Index")
                    {
                        // Index
                        column.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0006");
                    }
                    else if (co.Name.ToString() == "VariableText")
                    {
                        // Variable Text
                        column.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0007");
                    }
                    else if (co.Name.ToString() == "Value")
                    {
                        // Value
                        column.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0008");
                    }
                    else if (co.Name.ToString() == "Default")
                    {
                        // Default
                        column.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0009");
                    }
                    else if (co.Name.ToString() == "Unit")
                    {
                        // Unit
                        column.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0010");
                    }
                    else if (co.Name.ToString() == "Min")
                    {
                        // Min
                        column.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0011");
                    }
                    else if (co.Name.ToString() == "Max")
                    {
                        // Max
                        column.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0012");
                    }
                    else if (co.Name.ToString() == "ID")
                    {
                        // ID
                        column.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0013");
                    }
                    else
                    {
                        column.Header = co.Name;
                    }


                    // Width comes from the stored option, which
                    // CustomGridViewColumn_UpdateWidthValueEvent updates when a column of this
                    // list changes width.
                    column.Width = co.Width;

                    if (co.Name.ToString() == "Value")
                    {
                        FrameworkElementFactory editCellPanelFactory = new FrameworkElementFactory();

                        editCellPanelFactory.Type = typeof(MultiComponentCell);


                        Binding editCellWidthBind = new Binding("ActualWidth");
                        editCellWidthBind.Source = column;
                        editCellPanelFactory.SetBinding(MultiComponentCell.WidthProperty, editCellWidthBind);


                        //MCC items
                        editCellPanelFactory.SetBinding(MultiComponentCell.ItemListObjectProperty, new Binding("This"));

                        editCellPanelFactory.SetBinding(MultiComponentCell.ComponentTypeProperty, new Binding("ComponentType"));

                        DataTemplate editCellDataTemplate = new DataTemplate();
                        editCellDataTemplate.VisualTree = editCellPanelFactory;
                        column.CellTemplate = editCellDataTemplate;

                    }
                    else
                    {
                        column.DisplayMemberBinding = new Binding(co.Name.ToString());
                    }

                    (list.View as GridView).Columns.Add(column);
                }
            }
        }

		// Add all items to one list from a group and subgroups
		private void AddItemsToList(ItemGroup group, ref List<Item> itemList)
		{
			// Depth-first: a subgroup's items are placed at the subgroup's position, so [A, G{B},
			// C] gives A, B, C. Every subgroup is entered whatever its own Visible flag, and only
			// items with Visible set are added.
			foreach (GalbeVan.Element child in group.Children)
			{
				if (child is ItemGroup)
				{
					AddItemsToList((ItemGroup)child, ref itemList);
				}

				if (child is Item && child.Visible)
				{
					itemList.Add((Item)child);
				}
			}
		}

		// Add all parameters to one list from a group and subgroups
		private void AddParametersToList(ItemGroup group, ref List<Item> itemList)
		{
			// Same walk as AddItemsToList, but only visible items that are parameters are kept.
			foreach (GalbeVan.Element child in group.Children)
			{
				if (child is ItemGroup)
				{
					AddParametersToList((ItemGroup)child, ref itemList);
				}

				if (child is Item && ((Item)child).IsParameter() && child.Visible)
				{
					itemList.Add((Item)child);
				}
			}
		}

		#endregion

		#endregion


		#region PropertyChange eventhandlers

		// This event handler is executed after "Apply" -button click in ParameterAndValueOptionsView
		void CustomGridViewColumn_UpdateWidthValueEvent(CustomGridViewColumn customGridViewColumn)
		{
			// WidthChanged is static, so every open view hears every column change. Only a column
			// of this list's grid updates the stored option, matched by name.
			if (DoesColumnBelongToThisListView(customGridViewColumn))
			{
				foreach (ColumnOption co in App.Options.ParameterAndValueOptions.TableColumns)
				{
					if (co.Name.ToString() == customGridViewColumn.Name)
					{
						co.Width = customGridViewColumn.Width;
						break;
					}
				}
			}
		}

		#endregion



		#region Listview dragdrop (for userset actually)

		/// <summary>
		/// Armed by a left press on the list. Cleared on release, and by the finally block of every
		/// mouse move.
		/// </summary>
		private bool dragging = false;

		private void listParam_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Any left press arms dragging. With an Alt key held, the press is also marked
			// handled, so the list itself does not act on it.
			dragging = true;
			if ((Keyboard.GetKeyStates(Key.LeftAlt) & KeyStates.Down) > 0 || (Keyboard.GetKeyStates(Key.RightAlt) & KeyStates.Down) > 0)
			{
				e.Handled = true;
			}
		}

		private void listParam_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			dragging = false;
		}

		/// <summary>
		/// Called for receiving drop target inside this drive...
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void listParam_PreviewDrop(object sender, DragEventArgs e)
		{
			// Two kinds of data are accepted. A string is taken as a parameter file path and
			// merged into the user set. A list of ItemListObject rows reorders the root group's
			// children, but only when the first dragged row belongs to this list.
			string itemsToPaste = e.Data.GetData(typeof(string)) as string;
			if (itemsToPaste != null)
			{
				AddItemsToUserSet(itemsToPaste);
			}

			var selectedItems = e.Data.GetData(typeof(List<ItemListObject>)) as List<ItemListObject>;
			if (selectedItems != null)
			{
				// The drop position is the index of the row under the pointer. It is -1 when the
				// pointer is below or between rows, and then nothing moves.
				int selectedIndex = GetCurrentIndex(new GetPositionDelegate(e.GetPosition));
				if (selectedIndex == -1)	// Dragged item to listview rows are not under mouse...
				{
					return;
				}

				// Drop order changes
				if (listParam.Items.Contains(selectedItems[0]))
				{
					foreach (ItemListObject itemObject in selectedItems)
					{
						// Each dragged item is removed and reinserted at the drop index, which is
						// then advanced, so the items keep their dragged order. After the removal,
						// the index is clamped to the child count so insertion at the end stays
						// valid.
						m_drive.RootGroup.Children.Remove(itemObject.Item);

						// selectedIndex is the index of item where our selected items are dropped!
						if (selectedIndex > m_drive.RootGroup.Children.Count)
						{
							selectedIndex = m_drive.RootGroup.Children.Count;
						}
						m_drive.RootGroup.Children.Insert(selectedIndex++, itemObject.Item);
					}
				}
			
				// To make drop operation actually be visible in the UI...
				if (treeParam.Items.Count > 0)
				{
					((CustomTreeViewItem)treeParam.Items[0]).ResetListView();
				}

                // Workaround for setting mouse focus to the dropped item(s)
                foreach (ItemListObject ilo in this.listParam.Items)
			    {
			        // After the rebuild, the row holding the first dragged item is selected.
			        if (ilo.Item == selectedItems[0].Item)
			        {
                        listParam.SelectedItem = ilo;   // This does not set TEXTBOX focus immediately but works when user changes focus to the same TEXTBOX
			        }
                }
			}
			// Marking the event handled stops the list's own drop processing for every drop that
			// reaches here.
			e.Handled = true;
		}

		private void listParam_MouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				// The finally block clears dragging on every move, so a drag starts only if the
				// first move after the press is already over a selected row. Placeholder DummyILO
				// rows are left out. A user set drags the row objects for reordering. Any other
				// view writes the selection to a temporary parameter file and drags its path as a
				// string, which a user set's drop handler merges in.
				if (dragging)
                {
                    DragDropEffects allowedEffects = DragDropEffects.Copy | DragDropEffects.Move;

                    int selectedIndex = GetCurrentIndex(new GetPositionDelegate(e.GetPosition));
                    if(selectedIndex == -1)	// Not hover any item...
                    {
                        return;
                    }

                    if (listParam.SelectedItems.Count == 0)
                    {
                        return;
                    }


                    // Check for dummy-selections..
                    List<ItemListObject> realItemsList = new List<ItemListObject>();
                    foreach (ItemListObject selectedItem in listParam.SelectedItems)
                    {
                        if (!(selectedItem is DummyILO))
                        {
                            realItemsList.Add(selectedItem);
                        }
                    }
                    if (realItemsList.Count == 0)
                    {
                        return;
                    }


                    ItemListObject tempILO = listParam.Items[selectedIndex] as ItemListObject;
	                if (!realItemsList.Contains(tempILO))
	                {
	                    return;
	                }


                    if (m_windowType == WindowType.UserSet)
                    {
                        try
                        {
                            DragDrop.DoDragDrop(this, realItemsList, allowedEffects);        // Drag and drop for changing parameter order in UserSet
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            string filePath = GetItemsForDragDrop();
                            DragDrop.DoDragDrop(this, filePath, allowedEffects);     // Drag and drop for copy parameters to other drive
                        }
                        catch (Exception)
                        {
                        }
                    }

	                e.Handled = true;
					dragging = false;
				}
			}
			catch (Exception ex)
			{
                EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("PBV1") + EventDefinitionManager.FormatException(ex.Message), m_drive.DriveName, DCTEvent.EventType.ERROR));
			}
			finally
			{
				dragging = false;
			}
		}

		private void listParam_DragOver(object sender, DragEventArgs e)
		{
			try
			{
				// Row lists, used for reordering, show Link, and file paths show Copy. Anything
				// else gets None and stays unhandled.
				e.Effects = DragDropEffects.None;

				if (e.Data.GetDataPresent(typeof(List<ItemListObject>)))
				{
					e.Effects = DragDropEffects.Link;
					e.Handled = true;
				}
				else if (e.Data.GetDataPresent(typeof(string)))
				{
					e.Effects = DragDropEffects.Copy;
					e.Handled = true;
				}
			}
			catch(Exception)
			{
			}
		}
		#endregion


		#region ClockEventHandlers

		private void m_commTimeoutTimer_Tick(object sender, EventArgs e)
		{
			// Runs on the UI thread once a second from construction on. The worker reads the
			// counter only in the Connect state.
			m_timeoutCounter++;
		}

		#endregion


		#region Multicontrol cell events

		/// <summary>
		/// A cell finished editing. Focus returns to the list and the selected row's container, and
		/// value polling resumes if editing had stopped it.
		/// </summary>
		private void MultiComponentCell_FocusUIEvent(Drive parentDrive)
		{
			if (m_drive == parentDrive)
			{
				m_userIsEditingValue = false;
				listParam.Focus();
				ListViewItem item = listParam.ItemContainerGenerator.ContainerFromItem(listParam.SelectedItem) as ListViewItem;
				if (item != null)
				{
					item.Focus();
				}
				if (m_updatingCancelled)
				{
					m_updatingCancelled = false;
					m_workerState = WorkerState.UploadValues;
				}
			}
		}

		/// <summary>
		/// A cell committed a value. Only the first selected parameter's previous value becomes an
		/// undo entry, but all selected parameters go through ChangeValueAction. Focus then returns
		/// to this view's focus scope. Nothing happens unless a parameter is selected.
		/// </summary>
		private void MultiComponentCell_LoadValueEvent(Drive parentDrive)
		{
			if (parentDrive != m_drive)
			{
				return;
			}

			if (GetSelectedParameters().Count == 0)
			{
				return;
			}

			var mainWindow = Application.Current.MainWindow as MainWindow;

			// Create undoEvent
			if (GetSelectedParameters()[0].PreviousValue != null)
			{
				m_undoManager.AddUndoEvent(new UndoEvent(GetSelectedParameters()[0], GetSelectedParameters()[0].PreviousValue));
			}

			// Create 'change value action' for listed item
			ChangeValueAction(GetSelectedParameters());

			FocusManager.SetFocusedElement(this, this);
		}

		/// <summary>
		/// Reports the actual width of the column named Value, or NaN when the grid has no such
		/// column.
		/// </summary>
		private void MultiComponentCell_GetColumnWidthEvent(out double width)
		{
			width = Double.NaN;

			foreach (CustomGridViewColumn column in ((GridView)listParam.View).Columns)
			{
				if (column.Name.Equals("Value"))
				{
					width = column.ActualWidth;
					break;
				}
			}
		}

		/// <summary>
		/// Lets a cell widen the Value column but never narrow it. An auto-sized column, with NaN
		/// width, takes the requested width.
		/// </summary>
		private void MultiComponentCell_UpdateColumnWidthEvent(double width)
		{
			foreach (CustomGridViewColumn column in ((GridView)listParam.View).Columns)
			{
				if (column.Name.Equals("Value"))
				{
					if (width > column.Width || Double.IsNaN(column.Width))
					{
						column.Width = width;
					}
					break;
				}
			}
		}

		/// <summary>
		/// Editing turns value polling off and records that, so MultiComponentCell_FocusUIEvent can
		/// turn it back on. Other running jobs are left alone.
		/// </summary>
		private void MultiComponentCell_UserEditingValueEvent(Drive parentDrive)
		{
			if (m_drive == parentDrive)
			{
				if (m_workerState == WorkerState.UploadValues)
				{
					m_workerState = WorkerState.Idle;
					m_updatingCancelled = true;
				}
				m_userIsEditingValue = true;
			}
		}

		#endregion


		/// <summary>
		/// This method is for datagrid / "textbox cells" ..
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void listParam_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter or a digit, from the top row or the keypad, puts the selected row's
			// MultiComponentCell into edit mode and hands it the key event. Enter is marked
			// handled; a digit is not, so it keeps routing.
			if (e.Key == Key.Return || IsKeyNumber(e))
			{
				// Invoke edit mode on value column
				if (e.Key == Key.Return)
				{
					e.Handled = true;
				}
				ListViewItem selectedItem = listParam.ItemContainerGenerator.ContainerFromItem(listParam.SelectedItem) as ListViewItem;
				if (selectedItem != null)
				{
					MultiComponentCell child = WPFTools.FindVisualChild<MultiComponentCell>(selectedItem);
					if (child != null)
					{
						child.Edit(e);
					}
				}
			}
		}

		private bool IsKeyNumber(KeyEventArgs e)
		{
		    if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
		    {
		        return true;
		    }
		    return false;
		}

		/// <summary>
		/// Marked handled so the selection change does not bubble further up the element tree.
		/// </summary>
		private void listParam_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			e.Handled = true;
		}

		#region ContextMenu
		/// <summary>
		/// Only communication drives get the monitor submenu. It holds a new-monitor entry, a new
		/// multi-monitor entry and one entry per open monitor of this drive. Each entry gets a
		/// newly created RoutedCommand with a binding added to this view. Entries for existing
		/// monitors carry the monitor's name, which ctxToMonitoringExecute uses to find it again.
		/// </summary>
		private void AddMonitorToContextMenu(ContextMenu CM)
		{
			if(m_drive.DriveProperties.Type == DriveProperties.DriveType.COMMUNICATION)
			{
				MenuItem monitorItem = new MenuItem();
				monitorItem.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0001");

				if (listParam.SelectedItems.Count > 0)
				{
					monitorItem.IsEnabled = true;
				}
				else
				{
					monitorItem.IsEnabled = false;
				}

				RoutedCommand ctxNewMonitoringCmd = new RoutedCommand("newMonitorCmd", typeof(MonitorView));
				CommandBinding clb = new CommandBinding(ctxNewMonitoringCmd, ctxNewMonitoringExecute, ctxNewMonitoringCanExecute);
				this.CommandBindings.Add(clb);

				MenuItem newMonitorItem = new MenuItem();
				newMonitorItem.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0002");
				newMonitorItem.IsEnabled = true;
				newMonitorItem.Command = ctxNewMonitoringCmd;

				monitorItem.Items.Add(newMonitorItem);

				// New multi-monitoring of the selected items.
				RoutedCommand ctxNewMultiMonitoringCmd = new RoutedCommand("newMultiMonitorCmd", typeof(global::App.Drives.MultiMonitorPanel));
				// The multi-monitor command is handled inline. A panel is created in this drive's
				// window, and a signal is added for each real selected row; failures are reported.
				this.CommandBindings.Add(new CommandBinding(ctxNewMultiMonitoringCmd, delegate (object sender, ExecutedRoutedEventArgs e)
				{
					try
					{
						MainWindow window = Application.Current.MainWindow as MainWindow;
						global::App.Drives.MultiMonitorPanel panel = window.WindowManager.DriveWindows[m_drive].CreateMultiMonitorPanel();
						foreach (ItemListObject item in listParam.SelectedItems)
						{
							if (!(item is DummyILO))
								panel.CreateSignalFromItem(item.Item, m_drive);
						}
					}
					catch (Exception ex)
					{
						EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("MONITOR1") + EventDefinitionManager.FormatException(ex.Message), m_drive.DriveName, DCTEvent.EventType.ERROR));
					}
				}));
				monitorItem.Items.Add(new MenuItem { Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0057"), Command = ctxNewMultiMonitoringCmd });

				MainWindow mainWindow = Application.Current.MainWindow as MainWindow;

				// A separator is added only when this drive already has monitors to list below it.
				if(mainWindow.WindowManager.DriveWindows[m_drive].Monitors.Count > 0)
				{
					Separator monitorToolbarSeparator = new Separator();
					monitorItem.Items.Add(monitorToolbarSeparator);
				}

				foreach(MonitorView mv in mainWindow.WindowManager.DriveWindows[m_drive].Monitors)
				{
					RoutedCommand ctxToMonitoringCmd = new RoutedCommand(mv.MonitorName, typeof(MonitorView));
					CommandBinding clb2 = new CommandBinding(ctxToMonitoringCmd, ctxToMonitoringExecute, ctxToMonitoringCanExecute);
					this.CommandBindings.Add(clb2);

					MenuItem item = new MenuItem();
					item.Header = mv.MonitorName;
					item.IsEnabled = true;
					item.Command = ctxToMonitoringCmd;

					monitorItem.Items.Add(item);
				}

				CM.Items.Add(monitorItem);
			}

		}

        /// <summary>
        /// Communication drives get no remove entry. For other drives the entry is enabled when
        /// anything is selected, and ctxRemoveSelectedExecute removes the selected parameters from
        /// their groups.
        /// </summary>
        private void AddRemoveToContextMenu(ContextMenu CM)
        {
			// Remove parameters from parameterlist
			if(m_drive.DriveProperties.Type != DriveProperties.DriveType.COMMUNICATION)
			{
				MenuItem removeParamsItem = new MenuItem();

				// Enable only if parameters are selected
				if (listParam.SelectedItems.Count > 0)
				{
					removeParamsItem.IsEnabled = true;
				}
				else
				{
					removeParamsItem.IsEnabled = false;
				}

				RoutedCommand ctxRemoveSelectedCmd = new RoutedCommand("newRemoveSelectedCmd", typeof(ParameterBrowserView));
				CommandBinding clb4 = new CommandBinding(ctxRemoveSelectedCmd, ctxRemoveSelectedExecute, ctxRemoveSelectedCanExecute);
				this.CommandBindings.Add(clb4);

				removeParamsItem.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0003");
				removeParamsItem.Command = ctxRemoveSelectedCmd;

				CM.Items.Add(removeParamsItem);
			}
		}

		/// <summary>
		/// Builds the user-set submenu for every drive type. It holds a new-user-set entry, then
		/// one separator and one entry per drive that has a user-set window, named after that drive
		/// so ctxToUserSetExecute can match it. The first loop exists only so that the separator is
		/// added once, before the entries.
		/// </summary>
		private void AddUserSetToContextMenu(ContextMenu CM)
		{
			MenuItem userSetItem = new MenuItem();
				
			userSetItem.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0004");

			// Enable only if parameters are selected
			if (listParam.SelectedItems.Count > 0)
			{
				userSetItem.IsEnabled = true;
			}
			else
			{
				userSetItem.IsEnabled = false;
			}

			RoutedCommand ctxNewUserSetCmd = new RoutedCommand("newUserSetCmd", typeof(ParameterBrowserView));
			CommandBinding clb3 = new CommandBinding(ctxNewUserSetCmd, ctxNewUserSetExecute, ctxNewUserSetCanExecute);
			this.CommandBindings.Add(clb3);

			MenuItem newUserSetItem = new MenuItem();
			newUserSetItem.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0005");
			newUserSetItem.IsEnabled = true;
			newUserSetItem.Command = ctxNewUserSetCmd;
			userSetItem.Items.Add(newUserSetItem);

			MainWindow mainWindow = Application.Current.MainWindow as MainWindow;

			foreach (Drive drive in mainWindow.DriveManager.Drives)
			{
				if (mainWindow.WindowManager.DriveWindows[drive].UserSet != null)
				{
					Separator userSetSeparator = new Separator();
					userSetItem.Items.Add(userSetSeparator);
					break;
				}
			}

			foreach (Drive drive in mainWindow.DriveManager.Drives)
			{
				if (mainWindow.WindowManager.DriveWindows[drive].UserSet != null)
				{
					RoutedCommand ctxToUserSetCmd = new RoutedCommand(drive.DriveName, typeof(ParameterBrowserView));
					CommandBinding clb2 = new CommandBinding(ctxToUserSetCmd, ctxToUserSetExecute, ctxToUserSetCanExecute);
					this.CommandBindings.Add(clb2);

					MenuItem item = new MenuItem();
					item.Header = drive.DriveName;
					item.IsEnabled = true;
					item.Command = ctxToUserSetCmd;
					userSetItem.Items.Add(item);
				}
			}

			CM.Items.Add(userSetItem);
		}

		/// <summary>
		/// Rebuilt on each opening, so enabled states and the monitor and user-set lists match the
		/// current selection and windows.
		/// </summary>
		private void listParam_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			listParam.ContextMenu.Items.Clear();

			AddMonitorToContextMenu(listParam.ContextMenu);
			AddUserSetToContextMenu(listParam.ContextMenu);
			AddRemoveToContextMenu(listParam.ContextMenu);
		}

		#endregion

		#region ToolbarButtonExecutes

		/// <summary>
		/// When confirmation is on in the options, the user must press OK first; then the main
		/// window takes the drive online. The constructor calls this with null args, which are
		/// never read.
		/// </summary>
		private void tbGoOnlineExecute(object sender, ExecutedRoutedEventArgs e)
		{
			/// Confirm online switching if mode is enabled
			MessageBoxResult result = MessageBoxResult.OK;

			if (m_confirmOnlineOfflineSwitching)
			{
				MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
                ConfirmActionMessageBox cmb = new ConfirmActionMessageBox(mainWindow, App.Language.GetValueFromLanguageFileByID("lang_text_dct_0281"), App.Language.GetValueFromLanguageFileByID("lang_text_dct_parameter_0049"));
				result = cmb.Show();
			}

			/// User chose to go online
			if (result == MessageBoxResult.OK)
			{
				MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
				if (mainWindow != null)
				{
					mainWindow.EnterOnline(m_drive, sender);
				}
			}
		}

		/// <summary>
		/// Enabled only for communication drives that are not yet connected.
		/// </summary>
		private void tbGoOnlineCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			bool canExecute = false;

			if (m_drive != null)
			{
				// Only communication drives can be brought online
				if (m_drive.DriveProperties.Type == DriveProperties.DriveType.COMMUNICATION)
				{
					// Meaning -> already online so can not bring it online actually
					if (!m_drive.IsOnline)
					{
						canExecute = true;
					}
				}
				else
				{
					canExecute = false;
				}
			}

			e.CanExecute = canExecute;
		}
		
		/// <summary>
		/// Re-entry while the confirmation box is open returns at once. On OK, the drive goes
		/// offline when a main window exists, and the worker is set to Idle in either case, which
		/// drops any requested job.
		/// </summary>
		private void tbGoOfflineExecute(object sender, ExecutedRoutedEventArgs e)
		{
			if (m_cmb != null)
			{
				return;
			}

			/// Confirm online to Offline switching if mode is enabled
			MessageBoxResult result = MessageBoxResult.OK;

			if (m_confirmOnlineOfflineSwitching)
			{
				MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
				m_cmb = new ConfirmActionMessageBox(mainWindow, App.Language.GetValueFromLanguageFileByID("lang_text_dct_0281"), App.Language.GetValueFromLanguageFileByID("lang_text_dct_parameter_0050"));
				result = m_cmb.Show();
			}

			/// User chose to go Offline
			if (result == MessageBoxResult.OK)
			{
				MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
				if (mainWindow != null)
				{
					m_drive.GoOffline();
				}
				m_workerState = WorkerState.Idle;
			}

			// Cleared on every path past the guard, including cancel.
			m_cmb = null;
		}
		
		private void tbGoOfflineCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			bool canExecute = false;

			if (m_drive != null)
			{
				canExecute = m_drive.IsOnline;
			}

			e.CanExecute = canExecute;
		}

		/// <summary>
		/// Works as a toggle: while a tree load runs, it only asks the drive to abort. Otherwise, a
		/// root already loaded through the drive UI is cleared from the tree and reloaded with
		/// UploadTree. Without such a root, missing groups are loaded, using the forced variant
		/// when the whole-tree option is off.
		/// </summary>
		private void tbUploadTreeExecute(object sender, ExecutedRoutedEventArgs e)
		{
			if (!IsLoadingTree())
			{
				// Workaround
				if (m_drive.RootGroup != null && m_drive.RootGroup.GroupLoadedFromDriveUI)
				{
                    ClearTreeViewItems();
					m_workerState = WorkerState.UploadTree;
				}
				else 
				{
					if (m_loadWholeTreeStructure)
					{
						m_workerState = WorkerState.UploadMissingGroups;
					}
					else
					{
						m_workerState = WorkerState.ForceUploadMissingGroups;
					}
				}
			}
			else
			{
				// Stop loading
				m_drive.DriveCommunication.AbortLoading = true;
			}
		}

		private void tbUploadTreeCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CanUploadTreeExecute();
		}

		/// <summary>
		/// Besides answering CanExecute, it has side effects. The toggle button's IsChecked follows
		/// IsLoadingTree. When the drive is online and idle and the tree is empty, it starts
		/// UploadTree itself. Run as a CanExecute handler, which WPF queries repeatedly, this loads
		/// an empty tree without a click.
		/// </summary>
		private bool CanUploadTreeExecute()
		{
			bool canExecute = false;

			if (m_drive.IsOnline && m_communicationOnline)
			{
				// Allow execution if in normal state ( Work() cycle ) or if we are already loading...
				if (m_workerState == WorkerState.Idle || IsLoadingTree())
				{
					canExecute = true;

					if (treeParam.Items.Count == 0 && !IsLoadingTree())
					{
						ClearTreeViewItems();
						m_workerState = WorkerState.UploadTree;
					}
				}
			}

			if (IsLoadingTree())
			{
				btnUploadTree.IsChecked = true;
			}
			else
			{
				btnUploadTree.IsChecked = false;
			}

			return canExecute;
		}

		/// <summary>
		/// Also a toggle: while a group loads, it aborts. A selected group without a parent is the
		/// root, so the whole tree is uploaded; any other group is reloaded with ReLoadGroup. A
		/// tree item must already have been selected.
		/// </summary>
		private void tbReloadSelectedGroupExecute(object sender, ExecutedRoutedEventArgs e)
		{
			if (!IsLoadingGroup())
			{
				if (m_LastSelectedCustomTreeViewItem.RootGroup != null)
				{
					if (m_LastSelectedCustomTreeViewItem.RootGroup.Parent == null)
					{
						m_workerState = WorkerState.UploadTree;
					}
					else
					{
						m_workerState = WorkerState.ReLoadGroup;
					}
				}
			}
			else
			{
				// Stop loading
				m_drive.DriveCommunication.AbortLoading = true;
			}
		}

		private void tbReloadSelectedGroupCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CanReloadSelectedGroupeExecute();
		}

		/// <summary>
		/// Enabled when online and idle, or while a group loads so the load can be aborted. The
		/// toggle button mirrors IsLoadingGroup.
		/// </summary>
		private bool CanReloadSelectedGroupeExecute()
		{
			bool canExecute = false;

			if (m_drive.IsOnline && m_communicationOnline)
			{
				// Allow execution if in normal state ( Work() cycle ) or if we are already loading...
				if (m_workerState == WorkerState.Idle || IsLoadingGroup())
				{
					canExecute = true;
				}
			}

			if (IsLoadingGroup())
			{
				btnReloadSelectedGroup.IsChecked = true;
			}
			else
			{
				btnReloadSelectedGroup.IsChecked = false;
			}

			return canExecute;
		}

		/// <summary>
		/// States that count as group loading, used by the reload toggle.
		/// </summary>
		private bool IsLoadingGroup()
		{
			if (m_workerState == WorkerState.UploadGroup || m_workerState == WorkerState.ReLoadGroup)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// States that count as tree loading. PauseWorkerAction aborts exactly these four plus the
		/// two group-loading states.
		/// </summary>
		private bool IsLoadingTree()
		{
			if (m_workerState == WorkerState.UploadMissingGroups || m_workerState == WorkerState.UploadTree || m_workerState == WorkerState.ForceUploadMissingGroups || m_workerState == WorkerState.ForceUploadMissingGroupsAndSave)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// A non-null sender means a toolbar click. Online, all parameters go into the drive's
		/// DownloadItemsBuffer for the worker; offline, the user picks target drives and
		/// LoadingDrivesView writes to them. A null sender comes from ActiveDownloadAll. It sets no
		/// buffer and only switches an online drive to DownloadAll with a read-back, so the worker
		/// writes whatever the buffer already holds.
		/// </summary>
		private void tbDownloadAllExecute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
                if (e != null)
                {
                    e.Handled = true;
                }

                MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
                // Send parameter items to download if sent from here...
                if (sender != null)
                {
                    List<Item> items = GetAllParameters();
                    if (m_drive.IsOnline && m_communicationOnline)
                    {
                        m_drive.DownloadItemsBuffer = new DLList(items, false, false);
                        m_workerState = WorkerState.DownloadAll;
                    }
                    else
                    {
                        List<Drive> drives = SelectDrives();
                        int driveCount = drives.Count;
                        if (driveCount == 0)
                        {
                            return;
                        }

                        LoadingDrivesView LDV = new LoadingDrivesView(m_drive, drives, items);
                        LDV.Owner = this.ParentWindow;
                        LDV.ShowDialog();
                    }
                }
                else
                {
                    if (m_drive.IsOnline && m_communicationOnline)
                    {
                        m_updateValuesOnce = true;
                        m_workerState = WorkerState.DownloadAll;
                    }
                }
			}
			catch (Exception ex)
			{
                EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("PBV2") + EventDefinitionManager.FormatException(ex.Message), m_drive.DriveName, DCTEvent.EventType.ERROR));
			}
		}

		/// <summary>
		/// A connected communication drive disables the command and returns before the toggle state
		/// is updated. Offline communication drives, user sets and offline drives are enabled when
		/// they hold at least one parameter. Any other drive type stays disabled.
		/// </summary>
		private void tbDownloadAllCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			bool canExecute = false;

			switch (m_drive.DriveProperties.Type)
			{
				case DriveProperties.DriveType.COMMUNICATION:
					{
						if (m_drive.IsOnline && m_communicationOnline)
						{
							e.CanExecute = false;
							return;
						}
						else
						{
							canExecute = true;
						}
						break;
					}

				case DriveProperties.DriveType.USERSET:
					{
						canExecute = true;
						break;
					}

				case DriveProperties.DriveType.OFFLINE:
					{
						canExecute = true;
						break;
					}
			}

			List<Item> items = GetAllParameters();
            if (items != null)
            {
                if (items.Count == 0)
                {
                    canExecute = false;
                }
            }
            else
            {
                canExecute = false;
            }
			
			if (m_workerState == WorkerState.DownloadAll)
			{
				btnDownloadAll.IsChecked = true;
			}
			else
			{
				btnDownloadAll.IsChecked = false;
			}

			e.CanExecute = canExecute;
		}

		/// <summary>
		/// A click sends the selected parameters through DownloadItemsToDrive. The null-sender path
		/// from ActiveDownloadSelected only switches an online drive to DownloadSelected with a
		/// read-back afterwards.
		/// </summary>
		private void tbDownloadSelectedExecute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
                if (e != null)
                {
                    e.Handled = true;
                }

                MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
                // Send parameter items to download if sent from here...
                if (sender != null)
                {
                    // Check are both online and offline, move on to that function
                    DownloadItemsToDrive(GetSelectedParameters());
                }
                else
                {
                    if (m_drive.IsOnline && m_communicationOnline)
                    {
                        m_updateValuesOnce = true;
                        m_workerState = WorkerState.DownloadSelected;
                    }
                }
			}
			catch (Exception ex)
			{
                EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("PBV3") + EventDefinitionManager.FormatException(ex.Message), m_drive.DriveName, DCTEvent.EventType.ERROR));
			}
		}

		/// <summary>
		/// Online, the running job is paused, the items go into the drive's download buffer, and
		/// the worker writes them; the next Idle pass resumes the paused job through
		/// RestoreWorkerAction. Offline, the user picks target drives and a modal LoadingDrivesView
		/// writes the items; picking none cancels. Errors are logged, not thrown.
		/// </summary>
		private void DownloadItemsToDrive(List<Item> items)
		{
			try
			{
				MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
				
				/// Is this in online mode ??
				if (m_drive.IsOnline && m_communicationOnline)
				{
					PauseWorkerAction();
					m_drive.DownloadItemsBuffer = new DLList(items, false, false);
					m_workerState = WorkerState.DownloadSelected;
				}
				else
				{
					/// Select drives to download parameters
					List<Drive> drives = SelectDrives();


					/// User selected none of the taget drives, skip download
					int driveCount = drives.Count;
					if (driveCount == 0)
					{
						return;
					}


					/// Download value(s) to drive(s)
					LoadingDrivesView LDV = new LoadingDrivesView(m_drive, drives, items);
					LDV.Owner = this.ParentWindow;
					LDV.ShowDialog();
				}
			}
			catch (Exception ex)
			{
                EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("PBV4") + EventDefinitionManager.FormatException(ex.Message), m_drive.DriveName, DCTEvent.EventType.ERROR));
			}
		}

		/// <summary>
		/// Enabled when at least one selected row is a parameter and the drive is not a connected
		/// communication drive. Unlisted drive types stay disabled. The toggle button mirrors the
		/// DownloadSelected state.
		/// </summary>
		private void tbDownloadSelectedCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			bool canExecute = false;

			/// Download selected items is allowed if some parameter items are selected...
			List<Item> items = GetSelectedParameters();

			if (items != null)
			{
				if (items.Count > 0)
				{
					switch (m_drive.DriveProperties.Type)
					{
						case DriveProperties.DriveType.COMMUNICATION:
							{
								if (m_drive.IsOnline && m_communicationOnline)
								{
									canExecute = false;
									break;
								}
								else
								{
									canExecute = true;
									break;
								}
							}

						case DriveProperties.DriveType.USERSET:
							{
								canExecute = true;
								break;
							}

						case DriveProperties.DriveType.OFFLINE:
							{
								canExecute = true;
								break;
							}

						default:
							{
								break;
							}
					}
				}
			}

			if (m_workerState == WorkerState.DownloadSelected)
			{
				btnDownloadSelected.IsChecked = true;
			}
			else
			{
				btnDownloadSelected.IsChecked = false;
			}

			e.CanExecute = canExecute;
		}

		/// <summary>
		/// Reading starts on the worker's next pass. Executing again during UploadAll only sets the
		/// same state again.
		/// </summary>
		private void tbUploadAllExecute(object sender, ExecutedRoutedEventArgs e)
		{
			m_workerState = WorkerState.UploadAll;
		}
		
		/// <summary>
		/// Needs rows in the list and an online drive, and the worker must be idle or already
		/// reading everything.
		/// </summary>
		private void tbUploadAllCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			bool canExecute = false;

			if (listParam != null && listParam.Items.Count > 0 && m_drive.IsOnline && m_communicationOnline)
			{
				if (m_workerState == WorkerState.Idle || m_workerState == WorkerState.UploadAll)
				{
					canExecute = true;
				}
			}

			if (m_workerState == WorkerState.UploadAll)
			{
				btnUploadAll.IsChecked = true;
			}
			else
			{
				btnUploadAll.IsChecked = false;
			}

			e.CanExecute = canExecute;
		}
		
		private void tbUploadSelectedExecute(object sender, ExecutedRoutedEventArgs e)
		{
			m_workerState = WorkerState.UploadSelected;
		}
		
		/// <summary>
		/// Needs a selection and an online drive, and the worker must be idle or already reading
		/// the selection.
		/// </summary>
		private void tbUploadSelectedCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			bool canExecute = false;

			if (listParam != null && listParam.SelectedItems.Count > 0 && m_drive.IsOnline && m_communicationOnline)
			{
				if (m_workerState == WorkerState.Idle || m_workerState == WorkerState.UploadSelected)
				{
					canExecute = true;
				}
			}

			if (m_workerState == WorkerState.UploadSelected)
			{
				btnUploadSelected.IsChecked = true;
			}
			else
			{
				btnUploadSelected.IsChecked = false;
			}

			e.CanExecute = canExecute;
		}
		
		/// <summary>
		/// Toggles value polling. The button's check mark, kept in step by
		/// tbUploadValuesCanExecute, tells whether polling is on, so a click turns it off or starts
		/// it.
		/// </summary>
		private void tbUploadValuesExecute(object sender, ExecutedRoutedEventArgs e)
		{
			if (btnUploadValues.IsChecked == true)
			{
				m_workerState = WorkerState.Idle;
			}
			else
			{
				m_workerState = WorkerState.UploadValues;
			}
		}
		
		/// <summary>
		/// Enabled online while idle or polling. The check mark mirrors whether the state is
		/// UploadValues.
		/// </summary>
		private void tbUploadValuesCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			bool canExecute = false;

			if (m_drive.IsOnline)
			{
				if (m_drive.IsOnline && m_communicationOnline)
				{
					if (m_workerState == WorkerState.Idle || m_workerState == WorkerState.UploadValues)
					{
						canExecute = true;
					}
				}
			}
			else
			{
				canExecute = false;
			}

			if (m_workerState != WorkerState.UploadValues)
			{
				btnUploadValues.IsChecked = false;
			}
			else
			{
				btnUploadValues.IsChecked = true;
			}
			e.CanExecute = canExecute;
		}

		/// <summary>
		/// Shows both kinds of rows. The filter is refreshed only once a tree item has been shown.
		/// </summary>
		private void tbShowParamValueExecute(object sender, ExecutedRoutedEventArgs e)
		{
			m_showValues = true;
			m_showParams = true;

			if (m_LastSelectedCustomTreeViewItem != null)
			{
				RefreshListViewFilter();
			}
		}

		/// <summary>
		/// Enabled only when one kind is hidden and a root group exists.
		/// </summary>
		private void tbShowParamValueCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			bool canExecute = false;

			if (!m_showValues || !m_showParams)
			{
				canExecute = true;
			}
			else
			{
				canExecute = false;
			}

			if (m_drive.RootGroup == null)
			{
				canExecute = false;
			}

			e.CanExecute = canExecute;
		}
		
		private void tbShowParamExecute(object sender, ExecutedRoutedEventArgs e)
		{
			m_showValues = false;
			m_showParams = true;

			if (m_LastSelectedCustomTreeViewItem != null)
			{
				RefreshListViewFilter();
			}
		}
		
		/// <summary>
		/// Enabled while values are shown, that is, when switching to parameters only would change
		/// something. A root group is also required.
		/// </summary>
		private void tbShowParamCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			bool canExecute = false;

			if (!m_showValues)
			{
				canExecute = false;
			}
			else
			{
				canExecute = true;
			}

			if (m_drive.RootGroup == null)
			{
				canExecute = false;
			}

			e.CanExecute = canExecute;
		}
		
		private void tbShowValueExecute(object sender, ExecutedRoutedEventArgs e)
		{
			m_showValues = true;
			m_showParams = false;

			if (m_LastSelectedCustomTreeViewItem != null)
			{
				RefreshListViewFilter();
			}
		}

		/// <summary>
		/// Enabled while parameters are shown, mirroring tbShowParamCanExecute. A root group is
		/// also required.
		/// </summary>
		private void tbShowValueCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			bool canExecute = false;

			if (!m_showParams)
			{
				canExecute = false;
			}
			else
			{
				canExecute = true;
			}

			if (m_drive.RootGroup == null)
			{
				canExecute = false;
			}

			e.CanExecute = canExecute;
		}

		#endregion


		#region Listview contextMenu executed commands

		/// <summary>
		/// Removes each selected parameter from its own parent group; non-parameter rows stay. Then
		/// the file is marked modified and the shown list is rebuilt.
		/// </summary>
		private void ctxRemoveSelectedExecute(object sender, ExecutedRoutedEventArgs e)
		{
			List<Item> items = GetSelectedParameters();

			foreach (Item item in items)
			{
				item.Parent.Children.Remove(item);
			}

			m_drive.DriveProperties.FileModified = true;

			if (m_LastSelectedCustomTreeViewItem != null)
			{
				m_LastSelectedCustomTreeViewItem.ResetListView();
			}
		}

		private void ctxRemoveSelectedCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

        /// <summary>
        /// Lets the root tree item update its tree. Nothing happens when the tree is empty.
        /// </summary>
        private void UpdateTreeView()
        {
            if (treeParam.Items.Count != 0)
            {
                ((CustomTreeViewItem)treeParam.Items[0]).UpdateTree();
            }
        }

		/// <summary>
		/// Writes the selection to the drag-and-drop temporary file, creates a user-set drive with
		/// this drive's target info, adds it to the workspace, opens its browser view and merges
		/// the file into it. An empty path, meaning nothing was selected, leaves the new user set
		/// empty.
		/// </summary>
		private void ctxNewUserSetExecute(object sender, ExecutedRoutedEventArgs e)
		{
			string filePath = GetItemsForDragDrop();
			MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
			Drive newDrive = new Drive(DriveProperties.DriveType.USERSET);	// new userset drive

			newDrive.CommunicationSettings.Info = m_drive.CommunicationSettings.Info;
			mainWindow.AddDrive(newDrive);	// new userset to workspace
			ParameterBrowserView pbv = mainWindow.WindowManager.DriveWindows[newDrive].CreateParameterBrowserView();
			if (pbv != null && !filePath.Equals(string.Empty))
			{
				pbv.AddItemsToUserSet(filePath);
			}
		}

		private void ctxNewUserSetCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsAnyParameterSelected();
		}

		/// <summary>
		/// The clicked entry's command name is the target drive's name. The first drive that has a
		/// user set and a matching name receives the selection through a temporary file.
		/// </summary>
		private void ctxToUserSetExecute(object sender, ExecutedRoutedEventArgs e)
		{
			MainWindow mainWindow = Application.Current.MainWindow as MainWindow;

			foreach (Drive drive in mainWindow.DriveManager.Drives)
			{
				if (mainWindow.WindowManager.DriveWindows[drive].UserSet != null && ((RoutedCommand)e.Command).Name == drive.DriveName)
				{
					string filePath = GetItemsForDragDrop();
					if (filePath.Equals(string.Empty))
					{
						break;
					}
					mainWindow.WindowManager.DriveWindows[drive].UserSet.AddItemsToUserSet(filePath);
					break;
				}
			}
		}

		private void ctxToUserSetCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsAnyParameterSelected();
		}

		/// <summary>
		/// The selection is copied first. Placeholder rows are then dropped, and special-type items
		/// are logged as warnings and skipped. A monitor view is created only if something remains,
		/// and items are added until the monitor refuses one.
		/// </summary>
		private void ctxNewMonitoringExecute(object sender, ExecutedRoutedEventArgs e)
		{
			List<ItemListObject> liList = new List<ItemListObject>();
			foreach (ItemListObject item in listParam.SelectedItems)
			{
				liList.Add(item);
			}

			List<Item> items = new List<Item>();

			foreach (ItemListObject item in liList)
			{
				if (!(item is DummyILO))
				{
					if (item.Item.ISSpecialType)
					{
                        EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("PBV5") + item.Item.ItemName, m_drive.DriveName, DCTEvent.EventType.WARN));
					}
					else
					{
						items.Add(item.Item);
					}
				}
			}

			if (items.Count > 0)
			{
				MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
				MonitorView mv = mainWindow.WindowManager.DriveWindows[m_drive].CreateMonitorView(false);
				foreach (Item item in items)
				{
					if (!mv.AddParameterToMonitor(item))
					{
						break;
					}
				}
			}
		}

		private void ctxNewMonitoringCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// Finds the monitor whose name equals the clicked command's name. Each real, non-special
		/// selected item is added to it until the monitor refuses one.
		/// </summary>
		private void ctxToMonitoringExecute(object sender, ExecutedRoutedEventArgs e)
		{
			MainWindow mainWindow = Application.Current.MainWindow as MainWindow;

			foreach (MonitorView monitor in mainWindow.WindowManager.DriveWindows[m_drive].Monitors)
			{
				if (((RoutedCommand)e.Command).Name == monitor.MonitorName)
				{
					foreach (ItemListObject item in listParam.SelectedItems)
					{
                        if (!(item is DummyILO) && !item.Item.ISSpecialType)
                        {
                            if (!monitor.AddParameterToMonitor(item.Item))
                            {
                                break;
                            }
                        }
					}
					break;
				}
			}
		}

		private void ctxToMonitoringCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		#endregion

		#region Search

		/// <summary>
		/// The button searches only when the box holds real text rather than the localized
		/// placeholder.
		/// </summary>
		private void btnSearch_Click(object sender, RoutedEventArgs e)
		{
			if (!textFind.Text.Equals(string.Empty) && !textFind.Text.Equals(m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0020")))
			{
				Search();
			}
		}

		/// <summary>
		/// Every key release refreshes the filter, editing keys included, so the list narrows as
		/// the user types.
		/// </summary>
		private void textFind_KeyUp(object sender, KeyEventArgs e)
		{
			Search();
		}

		private void textFind_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Entering the box by keyboard focus, focus or mouse capture empties it. This removes
			// the placeholder, and also any earlier search word.
			textFind.Text = string.Empty;
			e.Handled = true;
		}

		private void textFind_GotFocus(object sender, RoutedEventArgs e)
		{
			textFind.Text = string.Empty;
			e.Handled = true;
		}

		private void textFind_GotMouseCapture(object sender, MouseEventArgs e)
		{
			textFind.Text = string.Empty;
			e.Handled = true;
		}

		/// <summary>
		/// When left empty, the box shows the localized placeholder again, and SearchFilter treats
		/// that text as no search.
		/// </summary>
		private void textFind_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (textFind.Text.Equals(string.Empty))
			{
				textFind.Text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0020");
			}
		}

		/// <summary>
		/// Returns the typed word, or an empty string when the box is empty or holds the
		/// placeholder. Text equal to the placeholder therefore never filters.
		/// </summary>
		private string SearchFilter
		{
			get
			{
				string defaultStr = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0020");
				if (listParam != null && textFind.Text != defaultStr && textFind.Text != string.Empty)
				{
					return textFind.Text;
				}

				return string.Empty;
			}
		}
		
		private void Search()
		{
			RefreshListViewFilter();
		}

		#endregion

		#region Compare View

		/// <summary>
		/// Builds the modal compare dialog with localized captions, owned by the main window and
		/// using its icon. It must run on the UI thread.
		/// </summary>
		private global::RendaNia.UIComponents.CompareView InitCompareView()
		{
			global::RendaNia.UIComponents.CompareView CV = new global::RendaNia.UIComponents.CompareView(
										m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0029"),		// Title
										m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0054"),		// Description
										string.Empty,																		// Description2
										m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0052"),		// Name
										m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0053"),		// Value
										m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_compare_0012"),		// FromFileName
										m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_compare_0013"),		// ToFileName
										m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_compare_0015"),		// Comparison
										m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0028"),		// Continue
										m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0146"),				// Yes
										m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0147")				// No
										);

			MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
			CV.Owner = mainWindow;
			CV.Icon = mainWindow.Icon;

			return CV;
		}

		/// <summary>
		/// Returns the dialog result, which is true when the user accepts. CheckTargetInfo
		/// continues only on true.
		/// </summary>
		private bool? ShowCompareView(List<CompareRow> rows)
		{
			global::RendaNia.UIComponents.CompareView compareView = InitCompareView();

			foreach (CompareRow row in rows)
			{
				compareView.CompareRowsData.Add(row);
			}

			return compareView.ShowDialog();
		}

		#endregion

		/// <summary>
		/// Outcome of CheckTargetInfo. Same lets the worker carry on; Different means the drive
		/// went offline after a mismatch; Unknown means no usable target information arrived.
		/// </summary>
		private enum TargetInfoCheck
		{
			Same,
			Different,
			Unknown
		}

		/// <summary>
		/// The constructor sets UserSet for user-set drives, and all other drives keep
		/// ParameterBrowser. ViewActivated and PasteCanExecute branch on it.
		/// </summary>
		public enum WindowType
		{
			ParameterBrowser,
			UserSet,
			Initialization
		}

		/// <summary>
		/// Worker jobs. Upload means reading from the drive into the tool, and Download means
		/// writing to the drive, as the ReadValue and WriteValue calls in the matching cases show.
		/// </summary>
		private enum WorkerState
		{
			Idle,
			Connect,
			ReConnect,
			UploadTree,
			UploadGroup,
			ReLoadGroup,
			UploadMissingGroups,
			ForceUploadMissingGroups,
			ForceUploadMissingGroupsAndSave,
			UploadSelected,
			UploadAll,
			UploadValues,
			DownloadAll,
			DownloadSelected
		}

		/// <summary>
		/// Check is target info changed
		/// </summary>
		/// <returns>Same if target info is unchanged</returns>
		private TargetInfoCheck CheckTargetInfo(TargetInfo newInfo)
		{ 
			// Compares the information just read from the target with what the drive holds. An
			// undefined model adopts the new info, and a zero model type gives Unknown. A
			// different model type, or differing comparable version entries, takes the drive
			// offline, shows the differences and returns Different; if the user accepts, the main
			// window creates a new drive and removes offline drives. Otherwise the new info is
			// stored and Same is returned.
			TargetInfo currentInfo = m_drive.CommunicationSettings.Info;

			if (m_drive.CommunicationSettings.Model == DriveModel.NOT_DEFINED)
			{
				m_drive.CommunicationSettings.Info = newInfo;
				return TargetInfoCheck.Same;
			}

			// Target Info timed out completely...
			if (newInfo.DriveModelType == 0)
			{
				return TargetInfoCheck.Unknown;
			}

			// Backwards compatibility check
			if (currentInfo.DriveModelType != newInfo.DriveModelType)
			{
				// Both sides start as the localized fallback text and are replaced by each info's
				// DriveType string when present.
				string newInfoTypeAndVersion = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0026");
				string oldInfoTypeAndVersion = newInfoTypeAndVersion;

				if (newInfo.DriveType != null)
				{
					newInfoTypeAndVersion = newInfo.DriveType;
				}

				if (currentInfo.DriveType != null)
				{
					oldInfoTypeAndVersion = currentInfo.DriveType;
				}
				
				if (this.Dispatcher.CheckAccess())
				{
					GoAutomaticallyOffline();
				}
				else
				{
					// Invoke waits, so the drive is already offline when the dialog appears.
					this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new GoOfflineDelegate(GoAutomaticallyOffline));
				}

				List<CompareRow> rows = new List<CompareRow>();
				rows.Add(new CompareRow(m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_compare_0016"), oldInfoTypeAndVersion, newInfoTypeAndVersion));

				bool? result = null;

				if (this.Dispatcher.CheckAccess())
				{
					result = ShowCompareView(rows);
				}
				else
				{
					result = (bool?) this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ShowCompareViewDelegate(ShowCompareView), rows);
				}

				if(result.HasValue && result.Value)
				{
					if (this.Dispatcher.CheckAccess())
					{
						EnterOnline();
						RemoveOfflineDrives();
					}
					else
					{
						// Queued in this order, so the new drive is created before offline drives
						// are removed.
						this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new EnterOnlineDelegate(EnterOnline));
						this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new RemoveOfflineDrivesDelegate(RemoveOfflineDrives));
					}
				}

				return TargetInfoCheck.Different;
			}

			// Version info check
			// ASSERT: model: mod1 == mod2
			if (currentInfo.VersionInfos != null && newInfo.VersionInfos != null && (!currentInfo.VersionInfos.Compare(newInfo.VersionInfos)))
			{
				// Rows are built from both key sets. One row is added for each key in both infos
				// with differing comparable values. Keys only in the current info are shown
				// against the localized missing text, and so are keys only in the new info.
				// Non-comparable entries never produce a row; for shared keys, the current side
				// decides.
				List<CompareRow> rows = new List<CompareRow>();

				// "Loop" both infos 1) - make rows that parameter id is found from old info..
                foreach (string key in currentInfo.VersionInfos.Infos.Keys)
				{
					// is parameter id found from new info
                    if (newInfo.VersionInfos.Infos.ContainsKey(key))
					{
						// is values different
						// don't compare textbox values..
                        if (currentInfo.VersionInfos.Infos[key] != newInfo.VersionInfos.Infos[key] && currentInfo.VersionInfos.Infos[key].Comparable)
						{
                            rows.Add(new CompareRow(App.Language.GetValueFromLanguageFileByID(currentInfo.VersionInfos.Infos[key].LanguageID), currentInfo.VersionInfos.Infos[key].Value, newInfo.VersionInfos.Infos[key].Value));
						}
					}
					else
					{
                        if (currentInfo.VersionInfos.Infos[key].Comparable)
                        {
                            rows.Add(new CompareRow(App.Language.GetValueFromLanguageFileByID(currentInfo.VersionInfos.Infos[key].LanguageID), currentInfo.VersionInfos.Infos[key].Value, App.Language.GetValueFromLanguageFileByID("lang_text_dct_0076")));
                        }
					}
				}


				// "Loop" both infos 2) - look at if new ids found that can't be found from old info..
                foreach (string key in newInfo.VersionInfos.Infos.Keys)
				{
                    if (!currentInfo.VersionInfos.Infos.ContainsKey(key))
					{
                        if (newInfo.VersionInfos.Infos[key].Comparable)
                        {
                            rows.Add(new CompareRow(App.Language.GetValueFromLanguageFileByID(newInfo.VersionInfos.Infos[key].LanguageID), App.Language.GetValueFromLanguageFileByID("lang_text_dct_0076"), newInfo.VersionInfos.Infos[key].Value));
                        }
					}
				}

				if (this.Dispatcher.CheckAccess())
				{
					GoAutomaticallyOffline();
				}
				else
				{
					// Queued ahead of the dialog call at the same priority, so going offline runs
					// before the dialog opens.
					this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new GoOfflineDelegate(GoAutomaticallyOffline));
				}

				

				bool? result = null;

				if (this.Dispatcher.CheckAccess())
				{
					result = ShowCompareView(rows);
				}
				else
				{
					result = (bool?)this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ShowCompareViewDelegate(ShowCompareView), rows);
				}

				if(result.HasValue && result.Value)
				{
					if (this.Dispatcher.CheckAccess())
					{
						EnterOnline();
						RemoveOfflineDrives();
					}
					else
					{
						this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new EnterOnlineDelegate(EnterOnline));
						this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new RemoveOfflineDrivesDelegate(RemoveOfflineDrives));
					}
				}

				return TargetInfoCheck.Different;
			}
			
			// Only a matching target gets its info stored; after a mismatch, the drive keeps the
			// old info.
			m_drive.CommunicationSettings.Info = newInfo;
			return TargetInfoCheck.Same;
		}

		/// <summary>
		/// Has the main window create a new drive; it runs on the UI thread.
		/// </summary>
		private void EnterOnline()
		{
			MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
			if(mainWindow != null)
			{
				mainWindow.CreateNewDrive();
			}		
		}

		/// <summary>
		/// Has the main window remove its offline drives.
		/// </summary>
		private void RemoveOfflineDrives()
		{
			MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
			if (mainWindow != null)
			{
				mainWindow.RemoveOfflineDrives();
			}		
		}

		#region public methods

		/// <summary>
		/// True when at least one selected row is a real item that is a parameter; this enables the
		/// user-set menu entries.
		/// </summary>
		private bool IsAnyParameterSelected()
		{
			foreach (ItemListObject selectedItem in listParam.SelectedItems)
			{
				if (!(selectedItem is DummyILO) && selectedItem.Item.IsParameter())
				{
					return true;
				}
			}

			return false;
		}

		private delegate void UpdateUI();

		private delegate void ClearListParametersDelegate();
		private delegate void ClearTreeViewDelegate();
		private delegate void EnterOnlineDelegate();
		private delegate void ExecuteSaveAsDelegate();
		private delegate void GoOfflineDelegate();
		private delegate void RemoveOfflineDrivesDelegate();
		private delegate void DownloadSelectedDelegate();
		private delegate void DownloadAllDelegate();
		private delegate void TraverseDelegate();
		private delegate void UpdateValuesDelegate();
		private delegate void UploadAllDelegate();
		private delegate void UploadSelectedDelegate();
		private delegate void UpdateListViewDelegate();
		
		/// <summary>
		/// Delegates returning bool? let Dispatcher.Invoke carry a dialog result back to the worker
		/// thread.
		/// </summary>
		private delegate bool? ShowCompareViewDelegate(List<CompareRow> rows);
		private delegate bool? ShowFailureViewDelegate(List<FailureRow> rows);

		/// <summary>
		/// Public entry for value changes made elsewhere. Each item with a previous value gets an
		/// undo entry, then the change takes the same path as a cell edit through
		/// ChangeValueAction.
		/// </summary>
		public void LoadItemsToDrive(List<Item> items)
		{
			var mainWindow = Application.Current.MainWindow as MainWindow;

			// Add undo events if any values are replaced
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].PreviousValue != null)
				{
					m_undoManager.AddUndoEvent(new UndoEvent(items[i], items[i].PreviousValue));
				}
			}

			ChangeValueAction(items);
		}

		/// <summary>
		/// Asks the worker to load every unloaded group regardless of the whole-tree option, and
		/// then to open Save As on the UI thread.
		/// </summary>
		public void ForceUploadMissingGroupsAndSave()
		{
			m_workerState = WorkerState.ForceUploadMissingGroupsAndSave;
		}

		/// <summary>
		/// Method for refreshing the tree view from outside of the class
		/// </summary>
		public void RefreshTree()
		{
			// Runs the upload-tree toggle only when the command would be enabled. Exceptions are
			// wrapped with a message.
			try
			{
				if (CanUploadTreeExecute())
				{
					tbUploadTreeExecute(this, null);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to refresh tree. " + ex.Message);
			}
		}

		/// <summary>
		/// Method to select parameter list root from the tree
		/// </summary>
		public void SelectRootFromTree()
		{
			// Selecting the root item fires treeParam_SelectedItemChanged. An empty tree throws,
			// and the exception is wrapped.
			try
			{
				((CustomTreeViewItem)treeParam.Items[0]).IsSelected = true;
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to select root from the tree. " + ex.Message);
			}
		}

		/// <summary>
		/// Adds items to userset
		/// </summary>
		/// <param name="filename">String containing path to the parfile</param>
		public void AddItemsToUserSet(string filename)
		{
			// Merges the parameters of a parameter file into this user set's root group. The file
			// is parsed with this drive's target info. If parsing changed an already defined
			// model, the old info is restored, a warning is reported and nothing is added. Only
			// direct item children of the parsed root are examined: non-parameters, items with ID
			// 0 and IDs already present are skipped with a warning, and the rest are added.
			// Afterwards conversion pairs are merged and the list is rebuilt.
			try
			{
				DriveModel model = m_drive.CommunicationSettings.Model;
				TargetInfo info = m_drive.CommunicationSettings.Info;

				ItemXMLParser xmlp = new ItemXMLParser(ItemXMLParser.Mode.UploadFromDriveType, m_drive.CommunicationSettings.Info, ItemXMLParser.DocumentType.PARAM, string.Empty);
				ItemGroup group = null;
				ConvPairTables table = null;
				xmlp.OpenXML(filename, m_drive, ref group, ref table);
				
				if (model != DriveModel.NOT_DEFINED && m_drive.CommunicationSettings.Model != model)
				{
                    EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("US7"), m_drive.DriveName, DCTEvent.EventType.WARN));
					m_drive.CommunicationSettings.Info = info;
					return;
				}

				m_drive.DriveProperties.FileModified = true;

				foreach (GalbeVan.Element child in group.Children)
				{
                    string eventStr = string.Empty;
					if (child is Item)
					{
						String logStr = string.Empty;
						logStr += EventDefinitionManager.GetDefinitionText("US1");
						logStr = logStr + " (M = " + ((Item)child).Module.ToString() + ", ";
						logStr = logStr + "T = " + ((Item)child).Table.ToString() + ", ";
						logStr = logStr + "R = " + ((Item)child).Row.ToString() + ", ";

						// If reading an item's ItemID throws, the item is logged as an error with
						// "?" for its ID and skipped.
						try
						{
							logStr = logStr + "ID = " + ((Item)child).ItemID.ToString();
						}
						catch (Exception ex)
						{
                            eventStr = logStr + "ID = ?) " + EventDefinitionManager.GetDefinitionText("US2") + EventDefinitionManager.FormatException(ex.Message);
                            EventStorage.AddEvent(new DCTEvent(eventStr, m_drive.DriveName, DCTEvent.EventType.ERROR));
							continue;
						}

						logStr += ") ";

						if (!((Item)child).IsParameter())
						{
							logStr += EventDefinitionManager.GetDefinitionText("US3");
                            EventStorage.AddEvent(new DCTEvent(logStr, m_drive.DriveName, DCTEvent.EventType.WARN));
						}
						else if (((Item)child).ItemID == 0)
						{
							logStr += EventDefinitionManager.GetDefinitionText("US4");
                            EventStorage.AddEvent(new DCTEvent(logStr, m_drive.DriveName, DCTEvent.EventType.WARN));
						}
						else if (DoesItemAlreadyExist((Item)child))
						{
							logStr += EventDefinitionManager.GetDefinitionText("US5");
                            EventStorage.AddEvent(new DCTEvent(logStr, m_drive.DriveName, DCTEvent.EventType.WARN));
						}
						else
						{
							// If item not already exist -> add to "current user set file"
							m_drive.RootGroup.AddElement(child);
						}
					}
				}

                // Every conversion-pair table in the file is added, including those belonging to
                // skipped items.
                foreach (ConvPairTable convPair in table.GetConvPairTables())
                {
                    m_drive.ConvPairTableStorage.AddConvPairTable(convPair);
                }

				// To make drop operation actually be visible in the UI...
				if (treeParam.Items.Count != 0)
				{
					((CustomTreeViewItem)treeParam.Items[0]).ResetListView();
				}
			}
			catch (Exception ex)
			{
                EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("US6") + EventDefinitionManager.FormatException(ex.Message), m_drive.DriveName, DCTEvent.EventType.ERROR));
			}
		}

        /// <summary>
        /// Checks only the root group's direct children and matches by ItemID.
        /// </summary>
        private bool DoesItemAlreadyExist(Item item)
        {
            try
            {
                foreach (GalbeVan.Element child in m_drive.RootGroup.Children)
                {
                    if (child is Item && ((Item) child).ItemID == item.ItemID)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to check Item existence. " + ex.Message);
            }
        }


        /// <summary>
        /// Makes download all execute by sendin the event from outside of the
        /// class. If not already active.
        /// </summary>
        public void ActiveDownloadAll()
        {
            PauseWorkerAction(); // Cancel the current operation before starting a new one
			// A null sender selects the external path of tbDownloadAllExecute.
			tbDownloadAllExecute(null, null);
        }

		/// <summary>
		/// Makes download selected execute by sendin the event from outside of the
		/// class. If not already active.
		/// </summary>
		public void ActiveDownloadSelected()
		{
            PauseWorkerAction(); // Cancel the current operation before starting a new one
			tbDownloadSelectedExecute(null, null);
		}


        public ParameterBrowserView.WindowType Type
        {
			get { return m_windowType; }
        }

        public string ParameterFile
        {
			get { return m_sParameterFile; }
        }

		public DriveProperties.DriveType DriveType
        {
			get
			{
				return m_drive.DriveProperties.Type;
			}
        }

		public bool PrintAll
		{
			get { return m_printAll; }
		}

        /// <summary>
        /// Copies the application options into fields. Switching the whole-tree option from off to
        /// on raises m_loadWholeTreeStructureChanged, which the worker turns into loading missing
        /// groups; switching it off only changes the field. The root's default name is reset from
        /// the group text definitions. For two specific models, the selected group's list is also
        /// rebuilt.
        /// </summary>
        public void UpdateApplicationSettings()
        {
            try
            {
                m_confirmOnlineOfflineSwitching = App.Options.AppOptions.OnlineOfflineSwitching;
                m_confirmAutomaticUpload = App.Options.AppOptions.ConfirmAutoUpload;
                m_printAll = App.Options.AppOptions.PrintAll;

                if (m_loadWholeTreeStructure != App.Options.ParameterAndValueOptions.LoadWholeParameterTreeStructure && App.Options.ParameterAndValueOptions.LoadWholeParameterTreeStructure)
                {
                    m_loadWholeTreeStructureChanged = true;
                }

                m_loadWholeTreeStructure = App.Options.ParameterAndValueOptions.LoadWholeParameterTreeStructure;

                if (m_drive != null && m_drive.RootGroup != null)
                {
                    m_drive.RootGroup.DefaultName = MicroDefinitionsManager.GetGroupText("0", "0");
                }

                if (m_drive != null)
                {
                    if (m_drive.CommunicationSettings.Model == DriveModel.TTC250 || m_drive.CommunicationSettings.Model == DriveModel.TTC500)
                    {
                        if (treeParam.SelectedItem != null)
                        {
                            ((CustomTreeViewItem)treeParam.SelectedItem).ResetListView();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to update Application settings. " + ex.Message);
            }
        }

		/// <summary>
		/// Reapplies the display options: which kinds show, the optional colour style separating
		/// parameters and values, columns and tree texts. It also resets the search box to the
		/// placeholder, so the next filter run ignores any earlier search word.
		/// </summary>
		public void UpdateParameterValueSettings()
		{
			try
			{
				SelectDefaultViewableItems();

				if (App.Options.ParameterAndValueOptions.SeparatePAndVWithColorsOption)
				{
					listParam.ItemContainerStyle = this.Resources["ListViewItemSeparateVandP"] as Style;
				}
				else
				{
					listParam.ItemContainerStyle = null;
				}

				UpdateListViewColumns();
				UpdateTreeView();
				textFind.Text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0020");
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to update Parameter / value settings. " + ex.Message);
			}
		}

		/// <summary>
		/// Called from the constructor. Application options come first, so m_loadWholeTreeStructure
		/// is set before columns and filters are built.
		/// </summary>
		private void SelectDefaultSettings()
		{
			try
			{
				UpdateApplicationSettings();
				UpdateParameterValueSettings();
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to select default settings. " + ex.Message);
			}
		}

		/// <summary>
		/// Any selection other than Parameters or Values shows both kinds.
		/// </summary>
		private void SelectDefaultViewableItems()
		{
			if (App.Options.ParameterAndValueOptions.ViewableItems == ParameterValueOptions.ViewableItemSelection.Parameters)
			{
				m_showParams = true;
				m_showValues = false;
			}
			else if (App.Options.ParameterAndValueOptions.ViewableItems == ParameterValueOptions.ViewableItemSelection.Values)
			{
				m_showParams = false;
				m_showValues = true;
			}
			else
			{
				m_showParams = true;
				m_showValues = true;
			}
		}

		private void UpdateListViewColumns()
		{
			AddVisibleColumns(listParam);
		}

		/// <summary>
		/// Shows the target-drive dialog for this drive's target info. Cancel (false) gives an
		/// empty list, OK (true) gives the chosen drives, and a null result throws.
		/// </summary>
		private List<Drive> SelectDrives()
		{
			bool OK = true;
			try
			{
				List<Drive> drives = new List<Drive>();
				SelectDrivesView SDV = new SelectDrivesView(m_drive.CommunicationSettings.Info);
				SDV.Owner = this.ParentWindow;
				bool? result = SDV.ShowDialog();
				if (result == false)
				{
					// Cancelled, no drives selected
				}
				else if (result == OK)
				{
					drives = SDV.SelectedDrives;
				}
				else
				{
					throw new Exception("Drive selection dialog returned unexpected value.");
				}

				return drives;
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}
		}

		#endregion

		#region View base and copy / paste

		/// <summary>
		/// Closing this view never needs confirmation.
		/// </summary>
		public override bool IsClosingViewOK()
		{
			return true;
		}

		/// <summary>
		/// Closing the view aborts the worker thread.
		/// </summary>
		public override void CloseView()
		{
			StopWorker();
		}

		public override void ViewActivated()
		{
			if (Type == WindowType.ParameterBrowser)
			{
				App.Help.UpdatePage(HelpManager.HelpPages.ParameterBrowser);
			}

			if (Type == WindowType.UserSet)
			{
				App.Help.UpdatePage(HelpManager.HelpPages.UserSet);
			}
		}

		/// <summary>
		/// Renders MainGrid at 96 dpi, with its size truncated to whole pixels (800.6 by 600.2
		/// becomes 800 by 600), and places the bitmap on the clipboard.
		/// </summary>
		public override void CopyViewToClipboard()
		{
			RenderTargetBitmap bitmap = new RenderTargetBitmap((int)MainGrid.ActualWidth, (int)MainGrid.ActualHeight, 96, 96, PixelFormats.Default);
			bitmap.Render(MainGrid);
			Clipboard.SetDataObject(new DataObject(DataFormats.Bitmap, bitmap));
		}

		public override bool CopyViewToClipboard_CanExecute()
		{
			return true;
		}

		/// <summary>
		/// Returns the path of a temporary parameter file holding the selection, or an empty string
		/// when nothing is selected.
		/// </summary>
		public string CopySelectedItems()
		{
			return GetItemsForCopyPaste();
		}

		/// <summary>
		/// Only a user set merges pasted files, but every view rebuilds its root list.
		/// </summary>
		public void PasteItems(string filePath)
		{
			if (Type == WindowType.UserSet)
			{
				AddItemsToUserSet(filePath);
			}

			if (treeParam.Items.Count > 0)
			{
				((CustomTreeViewItem)treeParam.Items[0]).ResetListView();
			}
		}

		public bool PasteCanExecute()
		{
			if (Type == WindowType.UserSet)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Takes the item of the latest undo event and sends it through ChangeValueAction like an
		/// edit, with UndoInProgress set during the change. The restored row is then selected if it
		/// is in the current list.
		/// </summary>
		public void UndoExecute()
		{
			m_undoManager.UndoInProgress = true;

			List<Item> items = new List<Item>();
			Item undoItem = m_undoManager.UndoEvent();
			items.Add(undoItem);
			ChangeValueAction(items);

			// Select the restored item
			foreach (ItemListObject ilo in listParam.Items)
			{
				if (ilo.Item == undoItem)
				{
					listParam.SelectedItem = ilo;
					break;
				}
			}

			m_undoManager.UndoInProgress = false;
		}

		/// <summary>
		/// Disabled while there is no undo manager; otherwise it follows CanUndoExecute.
		/// </summary>
		public bool UndoCanExecute()
		{
			bool canExecute = false;

			if (m_undoManager != null)
			{
				canExecute = m_undoManager.CanUndoExecute;
			}

			return canExecute;
		}

		#endregion

        /// <summary>
        /// #DRIVE# in the localized title is replaced with the drive name. Owner and icon come from
        /// the main window.
        /// </summary>
        private RendaNia.UIComponents.FailureView InitFailureView(string description)
        {
            FailureView compareView = new FailureView(
                                        m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0056").Replace("#DRIVE#", m_drive.DriveName) + " - " + m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_compare_0025"),		// Title
                                        description,																		// Description
                                        m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_compare_0019"),        // HeaderOld
                                        m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0119"),                // HeaderNew
                                        m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_compare_0022"),		// Closing text
                                        m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0146")				    // Button text
                                        );

            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            compareView.Owner = mainWindow;
            compareView.Icon = mainWindow.Icon;

            return compareView;
        }

        /// <summary>
        /// Counts the rows marked failed.
        /// </summary>
        private int GetFailureCount(List<FailureRow> rows)
        {
            int result = 0;
            foreach(FailureRow row in rows)
            {
                if(row.Failed)
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the description from up to two localized lines with #NUMBER#, and #DRIVE# where
        /// present, filled in, then shows all rows modally. Example: 5 rows with 2 failed give a
        /// success line with 3 and a failure line with 2; with no failures, only the first line
        /// appears.
        /// </summary>
        private bool? ShowFailureView(List<FailureRow> rows)
        {
            int FailureCount = GetFailureCount(rows);
            int SuccessCount = rows.Count - FailureCount;

            StringBuilder descriptionBuilder = new StringBuilder();

            if (SuccessCount > 0)
            {
                descriptionBuilder.AppendLine(m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0055").Replace("#NUMBER#", SuccessCount.ToString()));
            }

            if (FailureCount > 0)
            {
                descriptionBuilder.AppendLine(m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0022").Replace("#NUMBER#", FailureCount.ToString()).Replace("#DRIVE#", m_drive.DriveName));
            }




            FailureView failureView = InitFailureView(descriptionBuilder.ToString());

            foreach (FailureRow row in rows)
            {
                failureView.FailureRowsData.Add(row);
            }

            return failureView.ShowDialog();
        }

        /// <summary>
        /// Shows the dialog on the UI thread, through Invoke when called from another thread. A
        /// null or empty list shows nothing, and any error is swallowed.
        /// </summary>
        private void ShowFailedDLItemsMessage(List<FailureRow> failedDLItemMessages)
        {
            try
            {
                if(failedDLItemMessages == null || failedDLItemMessages.Count == 0)
                {
                    return;
                }

                bool? result = null;

                if (this.Dispatcher.CheckAccess())
                {
                    result = ShowFailureView(failedDLItemMessages);
                }
                else
                {
                    result = (bool?)this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ShowFailureViewDelegate(ShowFailureView), failedDLItemMessages);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Check, that column belongs to this listview..
        /// </summary>
        /// <param name="customGridViewColumn"></param>
        /// <returns></returns>
        private bool DoesColumnBelongToThisListView(CustomGridViewColumn customGridViewColumn)
        {
            // Compares against each column of the list's grid, all cast to CustomGridViewColumn as
            // AddVisibleColumns creates them.
            try
            {
                foreach (CustomGridViewColumn column in ((GridView)listParam.View).Columns)
                {
                    if (column.Equals(customGridViewColumn))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to check if the column belongs to this listview. " + ex.Message);
            }
        }

		/// <summary>
		/// Loads image from resources and modifies border style of image and button
		/// </summary>
		/// <param name="btn">Button</param>
		/// <param name="file">Full path to file</param>
		private void LoadAndStyleToolbarButton(ButtonBase btn, string file)
		{
			// A null image leaves the button's content unchanged.
			Image img = WPFTools.LoadImageFromFile(file);
			if (img != null)
			{
				img.Style = (Style)Application.Current.Resources["imgToolBarStyle"];
				btn.Content = img;
			}
		}

		/// <summary>
		/// Loads images from resources and applies styles to them for ParameterBrowserView toolbar buttons.
		/// </summary>
		private void SetToolbarIcons()
		{
			try
			{
				// Icons come from the Images folder under the application's base directory. The
				// first failure skips the rest and is wrapped.
				string path = AppDomain.CurrentDomain.BaseDirectory;

				LoadAndStyleToolbarButton(btnDetach, Path.Combine(path, "Images\\detach_attach.png"));
				LoadAndStyleToolbarButton(btnOnline, Path.Combine(path, "Images\\go_online.png"));
				LoadAndStyleToolbarButton(btnOffline, Path.Combine(path, "Images\\go_offline.png"));
				LoadAndStyleToolbarButton(btnUndo, Path.Combine(path, "Images\\undo.png"));
				LoadAndStyleToolbarButton(btnPrint, Path.Combine(path, "Images\\print_preview.png"));
				LoadAndStyleToolbarButton(btnUploadTree, Path.Combine(path, "Images\\upload_tree.png"));
				LoadAndStyleToolbarButton(btnReloadSelectedGroup, Path.Combine(path, "Images\\reload_tree.png"));
				LoadAndStyleToolbarButton(btnDownloadAll, Path.Combine(path, "Images\\download.png"));
				LoadAndStyleToolbarButton(btnDownloadSelected, Path.Combine(path, "Images\\download_selected.png"));
				LoadAndStyleToolbarButton(btnUploadAll, Path.Combine(path, "Images\\upload.png"));
				LoadAndStyleToolbarButton(btnUploadSelected, Path.Combine(path, "Images\\upload_selected.png"));
				LoadAndStyleToolbarButton(btnUploadValues, Path.Combine(path, "Images\\refresh.png"));
				LoadAndStyleToolbarButton(btnShowParamAndValues, Path.Combine(path, "Images\\show_parameters_and_values.png"));
				LoadAndStyleToolbarButton(btnShowParam, Path.Combine(path, "Images\\show_parameters.png"));
				LoadAndStyleToolbarButton(btnShowValues, Path.Combine(path, "Images\\show_values.png"));
				LoadAndStyleToolbarButton(btnCompare, Path.Combine(path, "Images\\compare_view.png"));
				LoadAndStyleToolbarButton(btnSave, Path.Combine(path, "Images\\save.png"));
				LoadAndStyleToolbarButton(btnOptions, Path.Combine(path, "Images\\options.png"));
				LoadAndStyleToolbarButton(btnHelp, Path.Combine(path, "Images\\help.png"));
				imageSearch.Source = WPFTools.LoadBitmapImageFromFile(Path.Combine(path, "Images\\search.png"));
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to set toolbar icons. " + ex.Message);
			}
		}

		/// <summary>
		/// Sets bindings between texts on UI and texts in language file. Uses xmldataprovider as binding source.
		/// </summary>
		private void SetLanguageBindings()
		{
			// Each tooltip is bound by XPath to an entry of the main window's Language
			// XmlDataProvider, so it follows that provider's document. The search box text is set
			// once and is not bound.
			try
			{
				MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
				Binding b = null;
				// Button Detach
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_0092']";
				btnDetach.SetBinding(Button.ToolTipProperty, b);

				// Button GO Online
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_parameter_0032']";
				btnOnline.SetBinding(Button.ToolTipProperty, b);

				// Button GO Offline
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_parameter_0033']";
				btnOffline.SetBinding(Button.ToolTipProperty, b);

				// Button Undo
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_parameter_0044']";
				btnUndo.SetBinding(Button.ToolTipProperty, b);

				// Button Print
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_parameter_0045']";
				btnPrint.SetBinding(Button.ToolTipProperty, b);

				// Button Upload Tree
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_parameter_0034']";
				btnUploadTree.SetBinding(Button.ToolTipProperty, b);

				// Button Reload Selected Group
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_parameter_0035']";
				btnReloadSelectedGroup.SetBinding(Button.ToolTipProperty, b);

				// Button Download All
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_parameter_0036']";
				btnDownloadAll.SetBinding(Button.ToolTipProperty, b);

				// Button Download Selected
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_parameter_0037']";
				btnDownloadSelected.SetBinding(Button.ToolTipProperty, b);

				// Button Upload All
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_parameter_0038']";
				btnUploadAll.SetBinding(Button.ToolTipProperty, b);

				// Button Upload Selected
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_parameter_0039']";
				btnUploadSelected.SetBinding(Button.ToolTipProperty, b);

				// Button Upload Values
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_parameter_0040']";
				btnUploadValues.SetBinding(Button.ToolTipProperty, b);

				// Button Parameters & Values
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_parameter_0041']";
				btnShowParamAndValues.SetBinding(Button.ToolTipProperty, b);

				// Button Parameters
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_parameter_0042']";
				btnShowParam.SetBinding(Button.ToolTipProperty, b);

				// Button Values
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_parameter_0043']";
				btnShowValues.SetBinding(Button.ToolTipProperty, b);

				// Button Save
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_parameter_0046']";
				btnSave.SetBinding(Button.ToolTipProperty, b);

				// Button Compare
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_0050']";
				btnCompare.SetBinding(Button.ToolTipProperty, b);

				// Options
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_parameter_0047']";
				btnOptions.SetBinding(Button.ToolTipProperty, b);

				// Button Help
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_0052']";
				btnHelp.SetBinding(Button.ToolTipProperty, b);

				// Text Find
				b = new Binding();
				b.Source = (XmlDataProvider)mainWindow.FindResource("Language");
				b.XPath = "Text[@ID='lang_text_dct_0020']";
				textFind.SetBinding(Button.ToolTipProperty, b);
				textFind.Text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0020");
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to set language bindings. " + ex.Message);
			}
		}

        /// <summary>
        /// A fixed file name, so each drag overwrites the previous drag file.
        /// </summary>
        private string GetItemsForDragDrop()
        {
            return GetItemsToTempFile("dragDropTemp.par");
        }

		/// <summary>
		/// A fixed file name, so each copy overwrites the previous copy file.
		/// </summary>
		private string GetItemsForCopyPaste()
		{
			return GetItemsToTempFile("copyPasteTemp.par");
		}

        /// <summary>
        /// Saves the selected real rows as a parameter file in the temp folder and returns its
        /// path, or returns an empty string when nothing is selected. The items go into a temporary
        /// root group built on this drive, together with the drive's conversion pairs and
        /// special-type formats.
        /// </summary>
        private string GetItemsToTempFile(string filename)
        {
            try
            {
                string filePath = string.Empty;

                if (listParam.SelectedItems.Count == 0)
                {
                    return filePath;
                }

                ItemGroup tempRootGroup = new ItemGroup(m_drive, 0, 0, 0);
                List<Item> newItemsReferencedItems = new List<Item>();
                ConvPairTables tempConvPairs = m_drive.ConvPairTableStorage;
                SpecialDataTypeFormatManager tempSDTFormatManager = m_drive.SDTFormatManager;

                foreach (ItemListObject item in listParam.SelectedItems)
                {
                    // Don't copy trailing dummy selection
                    if (!(item is DummyILO))
                    {
                        // Workaround
                        if (item.Item.DefaultIndex == string.Empty)
                        {
                            // An item without a default index gets its current index copied in for
                            // the save, and the loop after saving sets it back to empty.
                            item.Item.DefaultIndex = item.Item.ItemIndex;
                            newItemsReferencedItems.Add(item.Item);
                        }

                        tempRootGroup.AddDragDropItem(item.Item);
                    }
                }
                
                filePath = m_pathToTempFolder + filename;

                MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
                SaveAs sa = new SaveAs(null, SaveAs.Type.PARAM_DPD, m_drive.CommunicationSettings.Info, filePath, tempRootGroup, tempConvPairs, tempSDTFormatManager, mainWindow.Title);
                sa.Save();
                tempRootGroup = null;


                // Return table entries back to default (since are on another temp-file only)
                foreach (Item item in newItemsReferencedItems)
                {
                    item.DefaultIndex = string.Empty;
                }

                return filePath;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get items for user set. " + ex.Message);
            }
        }

		#region dragdrop utils

		/// <summary>
		/// Hit-tests the rows from the top and returns the first one whose bounds contain the
		/// pointer, or -1. Rows without a generated container are skipped.
		/// </summary>
		private int GetCurrentIndex(GetPositionDelegate getPosition)
		{
			int index = -1;
			for (int i = 0; i < listParam.Items.Count; i++)
			{
				ListViewItem item = this.GetListViewItem(i);
				if (item != null && this.IsMouseOverTarget(item, getPosition))
				{
					index = i;
					break;
				}
			}
			return index;
		}

		private ListViewItem GetListViewItem(int index)
		{
			// While the generator has not finished creating containers, no row can be hit-tested.
			if (listParam.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			{
				return null;
			}

			return listParam.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
		}

		/// <summary>
		/// The pointer position is taken relative to the row and tested against the row's
		/// descendant bounds in its own coordinates.
		/// </summary>
		private bool IsMouseOverTarget(Visual target, GetPositionDelegate getPosition)
		{
			Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
			Point mousePos = getPosition((IInputElement)target);
			return bounds.Contains(mousePos);
		}

		#endregion

		/// <summary>
		/// ChangeValueAction contains events which happen when client changes an parameter value from:
		/// 1) UI (directly)
		/// 2) Undo
		/// 3) PasteDDMenu (which happens when user drag&drops value items into the pcv unit
		/// </summary>
		/// <param name="itemlist"></param>
		private void ChangeValueAction(List<Item> itemlist)
		{
			// The file is marked modified, and the values spread to variables with the same M/T/R.
			// For communication drives the change is then written to the drive, after confirmation
			// if that option is on. Declining pauses the worker and reads the selected values back
			// from the drive instead.
			MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
			// set saveChangesNotification
			m_drive.DriveProperties.FileModified = true;

			// Change item value (also for the ones with same MTR)
			ChangeValuesWithSameMTR(itemlist, m_drive.RootGroup);

			// Other functionalities when in online mode -> "Multicloading each parameter"
			if (m_drive.DriveProperties.Type == DriveProperties.DriveType.COMMUNICATION)
			{
				MessageBoxResult result = MessageBoxResult.OK;

				if (m_confirmAutomaticUpload)
				{
					RendaNia.UIComponents.ConfirmActionMessageBox cmb = new RendaNia.UIComponents.ConfirmActionMessageBox(mainWindow, App.Language.GetValueFromLanguageFileByID("lang_text_dct_0281"), App.Language.GetValueFromLanguageFileByID("lang_text_dct_parameter_0048"));
					result = cmb.Show();
				}

				if (result == MessageBoxResult.OK)
				{
					DownloadItemsToDrive(itemlist);
				}
				else
				{
					PauseWorkerAction();
					tbUploadSelectedExecute(this,null);
				}
			}
		}
	}
}
