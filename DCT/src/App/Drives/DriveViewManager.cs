using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

using FileHandler;
using DCT;
using DCT.Monitoring;
using GalbeVan;
using RendaNia.DTCCommon;
using Application = System.Windows.Application;

namespace App.Drives
{
    public partial class DriveViewManager
    {
        #region Properties
        private List<Window> _tools = new List<Window>();
        private DriveKey _key;
        /// <summary>
        /// Contains the drive this view belongs to.
        /// </summary>
        private DriveKey Key 
        { 
            get { return _key; }
            set { _key = value; } 
        } 

        /// <summary>
        /// Contains the tab control which also contains all the views of this drive view.
        /// </summary>
        public TabControl DriveTabControl { get; private set; }

        /// <summary>
        /// Contains the dock panel which holds the drive operating bar.
        /// </summary>
        public DockPanel DriveDockPanel { get; private set; }
        /// <summary>
        /// Controls the switching between the different views.
        /// </summary>
        public TabItemWithClose SideTab { get; private set; }

        /// <summary>
        /// All additional added drive views for a specific drive.
        /// </summary>
        public List<LiveUserControlBase> DriveViews { get; private set; }

        /// <summary>
        /// Shows the Operationbar depending on function switches and opened views
        /// </summary>
        public IDockedView DriveOperatingBar { get; private set; }
        #endregion Properties

        #region Constructor

        /// <summary>
        /// Creates a new drive view object with an according drive.
        /// </summary>
        /// <param name="key">Drive.</param>
        /// <param name="driveTabControl">Contains all tabs of the drive view.</param>
        /// <param name="driveDockPanel">Holds the drive operating bar.</param>
        /// <param name="sideTab">Tab which is selected when a view gets activated.</param>
        public DriveViewManager(DriveKey key, TabControl driveTabControl, DockPanel driveDockPanel,
            TabItemWithClose sideTab)
        {
            
            Key = key;

            DriveTabControl = driveTabControl;
            DriveDockPanel = driveDockPanel;
            SideTab = sideTab;

            DriveTabControl.SelectionChanged += DriveTabControl_SelectionChanged;

            DriveViews = new List<LiveUserControlBase>();
        }

        #endregion Constructor 

        #region Methods
        /// <summary>
        /// Adds an archive view to the tabcontrol.
        /// </summary>
        /// <param name="drive">Drive to use it in the view.</param>
        public MainWindow4 AddArchiveView(Drive drive)
        {
            return AddArchiveView(drive, null);
        }

        /// <summary>
        /// Opens a parameter archive view for the drive, optionally loaded from a stream. Only one
        /// archive view whose DriveType is not Default may be open at a time: if one exists, the
        /// user is asked first, and Cancel returns null without adding anything.
        /// </summary>
        public MainWindow4 AddArchiveView(Drive drive, Stream stream)
        {
            #region ask before replacing an open archive view
            if (OtherArchiveView != null)
            {
                var message = AppSettings.MessageCatalog.GetText(Resource.CloseDriveParameterMapView);
                var title = AppSettings.MessageCatalog.GetText(Resource.CloseDriveParameterMapViewTitle);
                var result = MessageBoxService.Show(Application.Current.MainWindow, title, message, MessageBoxButton.OKCancel, MessageBoxImage.Question);

                if (result == MessageBoxResult.Cancel)
                {
                    return null;
                }
                else
                {
                    // The old view is removed before the new one is built, so OtherArchiveView
                    // finds at most one match afterwards.
                    RemoveView(OtherArchiveView);
                }
            }
            #endregion

            MainWindow4 archiveView;
            // A null stream selects the single-argument constructor, so AddArchiveView(drive) and
            // AddArchiveView(drive, null) behave the same.
            if (stream == null)
            {
                archiveView = new MainWindow4(drive);
            }
            else
            {
                archiveView = new MainWindow4(drive,stream);
            }

            AddDriveView(archiveView);
            return archiveView;
        }

        
        /// <summary>
        /// Adds a summary view to the tabcontrol.
        /// </summary>
        /// <param name="drive">Drive to use it in the view.</param>
        public ParameterCopyView AddSummaryView(Drive drive)
        {
            // At most one summary view per drive is kept: an existing one is replaced without
            // asking, unlike the archive view.
            if (FirstSummaryView != null)
            {
                RemoveView(FirstSummaryView);
            }
            ParameterCopyView summaryView = new ParameterCopyView(drive);

            AddDriveView(summaryView);
            return summaryView;
        }

        /// <summary>
        /// Adds a signal view to the tabcontrol.
        /// </summary>
        /// <param name="drive">Drive to use it in the view.</param>
        public MonitorView AddSignalView(Drive drive, bool isViewerMode)
        {
            MonitorView monitorView = new MonitorView(drive, isViewerMode);

            AddDriveView(monitorView);
            return monitorView;
        }

        /// <summary>
        /// Adds a monitor view to the tabcontrol.
        /// </summary>
        /// <param name="key">Drive to use it in the view.</param>
        public MultiMonitorPanel AddMonitorView(DriveKey key, bool isViewerMode)
        {
            // Every monitor panel gets the application-wide monitor options from AppSettings.
            MultiMonitorPanel monitorPanel = new MultiMonitorPanel(key, AppSettings.AppConfig.MonitorOptions, isViewerMode);

            AddDriveView(monitorPanel);
            return monitorPanel;
        }

        public MonitorView AddSignalView(Drive drive, MonitorSignalGroup importdata)
        {
            MonitorView monitorView = new MonitorView(drive, importdata);

            AddDriveView(monitorView);
            return monitorView;
        }

        /// <summary>
        /// The view is added and selected before its settings load, so if loading throws, the tab
        /// stays open with default settings.
        /// </summary>
        public void AddSignalFile(Drive drive, string contextFilePath)
        {
            MonitorView monitorView = AddSignalView(drive, false);
            monitorView.LoadSettingsFromSource(contextFilePath, DocumentStore.DataSource.ContextFilePath);
        }

        public void AddSignalStream(Drive drive, Stream contextFileStream)
        {
            MonitorView monitorView = AddSignalView(drive, false);
            monitorView.LoadSettingsFromStream(contextFileStream);
            
        }
        
        public void AddSignalArchive(Drive drive, DCTArchiveFile.DCTFileVersion0 contextFile)
        {
            MonitorView monitorView = AddSignalView(drive, false);
            monitorView.LoadSettingsFromArchive(contextFile);
        }
         
        /// <summary>
        /// A MonitorWindow is in viewer mode exactly when an archive session is given; without one
        /// it opens empty and editable.
        /// </summary>
        public void AddViewer(Drive drive, ArchiveSession archiveSession)
        {
            try
            {
                Drive viewerDrive = drive;
                var viewer = new MonitorWindow(viewerDrive, archiveSession != null);
                if (archiveSession != null)
                {
                    viewer.LoadDatalog(archiveSession);
                }

                AddDriveView(viewer);
            }
            catch (Exception ex)
            {
                // Any failure while building or loading the viewer is only written to the console
                // and the view is not added, so the caller gets no signal that it failed.
                Console.WriteLine("Exception in AddDataLoggerView:" + ex.Message);
            }
        }

        public void AddViewerFile(Drive drive, string fileName)
        {
            var viewer = new MonitorWindow(drive, false);
            viewer.LoadSettingsFromString(File.ReadAllText(fileName));
            AddDriveView(viewer);
            
        }

        /// <summary>
        /// Adds a stream view to the tabcontrol.
        /// </summary>
        /// <param name="drive">Drive to use it in the view.</param>
        public FaultTreeWindow AddStreamView(Drive drive)
        {
            return AddStreamView(drive, null);
        }

        /// <summary>
        /// Only one stream view per drive is kept: an existing FaultTreeWindow is removed without
        /// asking before the new one is added.
        /// </summary>
        public FaultTreeWindow AddStreamView(Drive drive, Stream stream)
        {
            if (FirstStreamView != null)
            {
                RemoveView(FirstStreamView);
            }

            FaultTreeWindow streamView;
            if (stream == null)
            {
                streamView = new FaultTreeWindow(drive, null);
            }
            else
            {
                streamView = new FaultTreeWindow(drive,stream);
            }

            AddDriveView(streamView);
            return streamView;
        }

        /// <summary>
        /// Adds a comparison view to the tabcontrol.
        /// </summary>
        /// <param name="drive">Drive to use it in the view.</param>
        public DriveComparisonView AddComparisonView(Drive drive)
        {
            return AddComparisonView(drive, null);
        }

        /// <summary>
        /// otherDrive may be null; AddComparisonView(drive) passes null here.
        /// </summary>
        public DriveComparisonView AddComparisonView(Drive drive, Drive otherDrive)
        {
            DriveComparisonView comparisonView = new DriveComparisonView(drive, otherDrive);

            AddDriveView(comparisonView);
            return comparisonView;
        }

        /// <summary>
        /// Adds a diagnostics view to the tabcontrol.
        /// </summary>
        /// <param name="drive">Drive to use it in the view.</param>
        public LlpMonitorView AddDiagnosticsView(Drive drive)
        {
            try
            {
                // Construction failures are written to the error log under the drive's name and
                // give null instead of an exception, so callers must check for null.
                LlpMonitorView diagnosticsView = new LlpMonitorView(drive);

                AddDriveView(diagnosticsView);
                return diagnosticsView;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportError(
                    new LogEntry(AppSettings.MessageCatalog.GetText(Resource.ProgrammingDeviceXmlLoadExceptionText)
                                         + TextHelper.FormatMessage(ex.Message), drive.DriveName,
                        LogSeverity.Error));
                return null;
            }
        }

        /// <summary>
        /// Shows the drive operating bar if it is not shown yet, otherwise removes it.
        /// </summary>
        /// <param name="drive">Drive to use it in the operating bar.</param>
        public void ToggleOperatingBar(Drive drive)
        {
            // The first call creates the bar and inserts it at index 0 so it docks above the other
            // children of the panel; the next call tears it down.
            if (DriveOperatingBar == null)
            {
                DriveOperatingBar = new IDockedView(drive);
                DriveOperatingBar.HorizontalAlignment = HorizontalAlignment.Stretch;
                DockPanel.SetDock(DriveOperatingBar, Dock.Top);
                DriveDockPanel.Children.Insert(0, DriveOperatingBar);
                return;
            }

            // A detached bar lives in its own floating window, which is closed before the bar is
            // removed from the panel.
            if (!DriveOperatingBar.IsAttached)
                DriveOperatingBar.CloseFloatingWindow();

            DriveDockPanel.Children.Remove(DriveOperatingBar);
            DriveOperatingBar.Destroy();
            DriveOperatingBar = null;
        }

        /// <summary>
        /// Removes a view from tabcontrol.
        /// </summary>
        /// <param name="driveView">Active tool window.</param>
        public void RemoveView(LiveUserControlBase driveView)
        {
            // PrintContent runs before any removal, while the view is still listed and still in
            // its tab.
            driveView.PrintContent();
            // The view leaves DriveViews first, so the First... and ...Views lookups no longer
            // return it, even if no tab below holds it.
            DriveViews.Remove(driveView);

            if (driveView.IsAttached == false)
                driveView.CloseFloatingWindow();

            // The loop stops at the first match, which is safe because the collection is changed
            // only just before break.
            foreach (TabItemWithClose tabItem in DriveTabControl.Items)
            {
                if (tabItem.Content == driveView)
                {
                    DriveTabControl.Items.Remove(tabItem);
                    break;
                }
            }
        }

        /// <summary>
        /// Closes all views and tool windows, also removes all references to the current drive.
        /// </summary>
        /// <param name="key">Current drive.</param>
        public void CloseAllViews(DriveKey key)
        {
            // RemoveView always shrinks DriveViews by one, so taking index 0 each time empties the
            // list without changing it while it is enumerated.
            while (DriveViews.Count > 0)
            {
                RemoveView(DriveViews[0]);
            }
            
            // The references are only released when the key is itself a Drive; with any other
            // DriveKey this step is skipped.
            Drive drive = key as Drive;
            if (drive != null)
            {
                drive.CloseAllReferences();
            }

            // The toggle with a bar present always removes it; drive may be null here, which is
            // unused in that branch.
            if (DriveOperatingBar != null)
            {
                // removes the operating bar
                ToggleOperatingBar(drive);
            }


            // Each tracked window is closed and then dropped from the list, emptying the list by
            // index instead of enumerating it.
            while (_tools.Count > 0)
            {
                _tools[0].Close();
                _tools.RemoveAt(0);
            }
        }

        /// <summary>
        /// Registers a window so that CloseAllViews closes it together with the drive's views.
        /// </summary>
        public void TrackWindow(Window tool)
        {
            try
            {
                _tools.Add(tool);
            }
            catch (Exception ex)
            {
                throw new Exception("Error in RegisterToolWindow: " + ex.Message);
            }

        }

        /// <summary>
        /// Removing a window that was never tracked does nothing.
        /// </summary>
        public void UntrackWindow(Window tool)
        {
            if (_tools != null)
            {
                if (_tools.Contains(tool))
                {
                    _tools.Remove(tool);
                }
            }
        }

        /// <summary>
        /// Contains references to all signal views
        /// </summary>
        public List<MonitorView> SignalViews
        {
            get
            {
                List<MonitorView> monitorViews = new List<MonitorView>();
                foreach (var view in DriveViews)
                {
                    if (view is MonitorView)
                    {
                        monitorViews.Add((MonitorView)view);
                    }
                }
                return monitorViews;
            }
        }

        /// <summary>
        /// Contains reference to the first monitor view
        /// </summary>
        public MultiMonitorPanel FirstMonitorView => DriveViews.OfType<MultiMonitorPanel>().Select(view => view).FirstOrDefault();

        /// <summary>
        /// Contains references to all viewers
        /// </summary>
        public List<MonitorWindow> ViewerViews => DriveViews.Where(view => view is MonitorWindow).Cast<MonitorWindow>().ToList();

        /// <summary>
        /// Contains reference to an archive view which is not of the default drive type.
        /// </summary>
        public MainWindow4 OtherArchiveView
        {
            // Gives the first archive view whose DriveType is not Default, in the order the views
            // were added, or null.
            get
            {
                foreach (var view in DriveViews)
                {
                    if (view is MainWindow4)
                    {
                        if (((MainWindow4)view).DriveType != DriveType.Default)
                        {
                            return view as MainWindow4;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Contains reference to the summary view.
        /// </summary>
        public ParameterCopyView FirstSummaryView
        {
            get
            {
                foreach (var view in DriveViews)
                {
                    if (view is ParameterCopyView)
                    {
                        return view as ParameterCopyView;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Contains reference to the diagnostics view.
        /// </summary>
        public LlpMonitorView FirstDiagnosticsView
        {
            get
            {
                foreach(var view in DriveViews)
                {
                    if (view is LlpMonitorView)
                        return view as LlpMonitorView;
                }
                return null;
            }
        }

        /// <summary>
        /// Contains reference to the first viewer which is not in viewer mode.
        /// </summary>
        public MonitorWindow FirstEditableView
        {
            // Skips MonitorWindow views in viewer mode and gives the first editable one, or null.
            get
            {
                foreach (var view in DriveViews)
                {
                    if (view is MonitorWindow)
                    {
                        if (!((MonitorWindow)view).IsInViewerMode)
                        {
                            return view as MonitorWindow;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Contains reference to the archive view of the default drive type.
        /// </summary>
        public MainWindow4 DefaultArchiveView
        {
            // Counterpart of OtherArchiveView: the first archive view whose DriveType is Default,
            // or null.
            get
            {
                foreach (var view in DriveViews)
                {
                    if (view is MainWindow4)
                    {
                        if (((MainWindow4)view).DriveType == DriveType.Default)
                        {
                            return view as MainWindow4;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Contains reference to the stream view.
        /// </summary>
        public FaultTreeWindow FirstStreamView
        {
            get
            {
                foreach (var view in DriveViews)
                {
                    if (view is FaultTreeWindow)
                    {
                        return (FaultTreeWindow)view;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Contains references to all comparison views
        /// </summary>
        public List<DriveComparisonView> ComparisonViews
        {
            get
            {
                var views = new List<DriveComparisonView>();
                foreach (var view in DriveViews )
                {
                    if (view is DriveComparisonView)
                    {
                        views.Add((DriveComparisonView)view);
                    }
                }
                return views;
            }
        }
        #endregion Methods
    }
}
