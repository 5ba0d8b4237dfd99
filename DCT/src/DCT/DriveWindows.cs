/*
 * Holds everything shown for one drive: its views as closable tabs in a TabControl, an optional
 * operating bar in a DockPanel, and the print preview windows opened for it. Each Create method
 * builds a view and passes it to AddNewView, which records it in DriveViews, subscribes to its
 * activation, wraps it in a new TabItemWithClose and selects that tab. The lookup properties scan
 * DriveViews by type and return the first match. RemoveView and CleanUp take views back out, so
 * DriveViews and the tab items stay in step as long as views come and go only through AddNewView
 * and RemoveView.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Printing;
using System.Xml.Linq;
using GalbeVan;
using RendaNia;
using RendaNia.EventReporting;
using DataLogger;

namespace DCT
{
    public class DriveWindows
    {
        public Drive TheDrive { get; private set; }
        public TabControl DriveTabControl { get; private set; }
        public DockPanel DriveDockPanel { get; private set; }
        /// <summary>
        /// This tab sits in another TabControl and stands for the whole drive; SelectDriveTab
        /// brings it forward when one of this drive's views is activated.
        /// </summary>
        public TabItemWithClose DriveTab { get; private set; }

        /// <summary>
        /// Kept in insertion order, so when several views of one type exist, the single-view lookup
        /// properties return the oldest.
        /// </summary>
        public List<LiveUserControlBase> DriveViews { get; private set; }
        public OperatingBar DriveOperatingBar { get; private set; }
        /// <summary>
        /// Print preview windows registered here are closed by CleanUp.
        /// </summary>
        private List<Window> m_printPreviewWindows;

        #region Constructors

        public DriveWindows(Drive drive, TabControl driveTabs, DockPanel driveDockPanel, TabItemWithClose leftSideTab)
        {
            TheDrive = drive;
            DriveTabControl = driveTabs;
            DriveDockPanel = driveDockPanel;
            DriveTab = leftSideTab;

            // SelectionChanged is a routed event that bubbles, so marking it handled keeps tab
            // changes in this control from reaching handlers on enclosing controls.
            DriveTabControl.SelectionChanged += new SelectionChangedEventHandler(DriveTabControl_SelectionChanged);

            DriveViews = new List<LiveUserControlBase>();
            m_printPreviewWindows = new List<Window>();
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Only one non-AFE parameter browser is kept per drive. If one exists the user is asked
        /// first: No returns null and keeps the old view, while Yes removes it before the new one
        /// is added. AFE browsers do not match ParameterBrowser, so they never trigger the
        /// question.
        /// </summary>
        public ParameterBrowserView CreateParameterBrowserView()
        {
            if (ParameterBrowser != null)
            {
                string title = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0287");
                string text = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0288");

                MessageBoxResult result = RendaNia.UIComponents.CustomMessageBox.Show(Application.Current.MainWindow, text, title, MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.No)
                {
                    return null;
                }
                else
                {
                    RemoveView(ParameterBrowser);
                }
            }

            ParameterBrowserView pbView = new ParameterBrowserView(TheDrive);
            AddNewView(pbView);

            return pbView;
        }

        /// <summary>
        /// Monitor views are not limited to one, so each call adds another tab.
        /// </summary>
        public MonitorView CreateMonitorView(bool restoreDefaults)
        {
            MonitorView monitor = new MonitorView(TheDrive,restoreDefaults);
            AddNewView(monitor);

            return monitor;
        }

        public MonitorView CreateMonitorView(Monitoring.MonitorSignalGroup signals)
        {
            MonitorView monitor = new MonitorView(TheDrive, signals);
            AddNewView(monitor);

            return monitor;
        }

        /// <summary>
        /// A multi-monitoring view of the drives, opened for this drive with DCT's monitor options.
        /// </summary>
        public global::App.Drives.MultiMonitorPanel CreateMultiMonitorPanel()
        {
            global::App.Drives.MultiMonitorPanel panel = new global::App.Drives.MultiMonitorPanel(TheDrive, App.Options.MonitorOptions, false);
            AddNewView(panel);

            return panel;
        }

        /// <summary>
        /// A null session builds the view with false as its second argument and loads nothing. Any
        /// exception is reported with the drive name and not rethrown. Since AddNewView comes after
        /// loading, no tab is added when construction or loading fails.
        /// </summary>
        public void CreateDataloggerView(DataLogger.DLSession session)
        {
            try
            {
                DataloggerView view = new DataloggerView(TheDrive, session != null);
                if(session!=null)
                    view.LoadSession(session);
                AddNewView(view);
            }
            catch (Exception ex)
            {
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("DATALOGGER1") + EventDefinitionManager.FormatException(ex.Message), TheDrive.DriveName, DCTEvent.EventType.Error));
            }
        }

        /// <summary>
        /// Unlike CreateDataloggerView, this has no try block, so load failures reach the caller;
        /// the view is added only after the file has loaded.
        /// </summary>
        public void CreateDataloggerViewFromFile(string sessionfile)
        {
            DataloggerView view = new DataloggerView(TheDrive, true);            
            view.LoadSessionFromFile(sessionfile);
            AddNewView(view);
        }

        public void CreateMonitorView(string sFilename)
        {
            Window mainWin = Application.Current.MainWindow;

            // The view is already added and selected in its tab before the file is opened.
            // Initializing stays true only while OpenDMDFile runs.
            MonitorView monitor = CreateMonitorView(false);
            monitor.Initializing = true;
            monitor.OpenDMDFile(sFilename);
            monitor.Initializing = false;
        }

        /// <summary>
        /// An existing fault diagnostics view is replaced without asking the user, unlike the
        /// parameter browser.
        /// </summary>
        public FaultDiagnosticsView CreateFaultDiagnosticsView()
        {
            if (FaultDiagnostics != null)
            {
                RemoveView(FaultDiagnostics);
            }

            FaultDiagnosticsView fdw = new FaultDiagnosticsView(TheDrive);
            AddNewView(fdw);
            return fdw;
        }

        public global::App.Drives.DriveComparisonView CreateParameterCompareView()
        {
            return CreateParameterCompareView(null);
        }

        /// <summary>
        /// A null compareTo is passed through to the comparison view unchanged.
        /// </summary>
        public global::App.Drives.DriveComparisonView CreateParameterCompareView(Drive compareTo)
        {
            global::App.Drives.DriveComparisonView compView = new global::App.Drives.DriveComparisonView(TheDrive, compareTo);
            AddNewView(compView);

            return compView;
        }

        /// <summary>
        /// The view is built from TheDrive. On failure the error is reported with the drive name
        /// and null is returned, so callers need to check the result.
        /// </summary>
        public DCT.LLP.LLPView CreateLLPView(Drive drv)
        {
            try
            {
                DCT.LLP.LLPView view = new DCT.LLP.LLPView(TheDrive);
                AddNewView(view);
                return view;
            }
            catch (Exception ex)
            {
                string message = App.Language.GetValueFromLanguageFileByID("lang_text_dct_llp_0006") + EventDefinitionManager.FormatException(ex.Message);
                EventStorage.AddAndReport(new DCTEvent(message, TheDrive.DriveName, DCTEvent.EventType.Error));
            }

            return null;
        }

        /// <summary>
        /// Each call flips the bar between present and absent, and CleanUp relies on this to remove
        /// it.
        /// </summary>
        public void ToggleOperatingBar()
        {
            // If the operating bar doesn't exist, create it
            if (DriveOperatingBar == null)
            {
                DriveOperatingBar = new OperatingBar(TheDrive);
                DriveOperatingBar.HorizontalAlignment = HorizontalAlignment.Left;
                DockPanel.SetDock(DriveOperatingBar, Dock.Bottom);
                // A DockPanel lays out its children in order, so inserting the bar first lets it
                // take the bottom edge at full width before the other children claim space.
                DriveDockPanel.Children.Insert(0, DriveOperatingBar);
            }
            else
            {
                // Remove the operating bar
                if (DriveOperatingBar.IsAttached == false)
                {
                    // A floating bar has its floater closed before the bar is taken out of the
                    // panel.
                    DriveOperatingBar.CloseFloater();
                }

                DriveDockPanel.Children.Remove(DriveOperatingBar);
                DriveOperatingBar = null;
            }
        }

        /// <summary>
        /// Returns null when no tab is selected or when the selected content is not a
        /// LiveUserControlBase.
        /// </summary>
        public LiveUserControlBase GetSelectedView()
        {
            if (DriveTabControl.SelectedContent is LiveUserControlBase)
            {
                return (DriveTabControl.SelectedContent as LiveUserControlBase);
            }

            return null;
        }

        /// <summary>
        /// Collapses the view and its tab but keeps both in DriveViews and in the tab items, so
        /// lookups such as ParameterBrowser still find the hidden view.
        /// </summary>
        public void HideView(LiveUserControlBase lucb)
        {
            foreach (TabItemWithClose tiwc in DriveTabControl.Items)
            {
                if (tiwc.Content == lucb)
                {
                    lucb.Visibility = Visibility.Collapsed;
                    tiwc.Visibility = Visibility.Collapsed;
                    break;
                }
            }
        }

        /// <summary>
        /// The view is closed first, then dropped from DriveViews, taken out of any floater, and
        /// finally its tab is removed.
        /// </summary>
        public void RemoveView(LiveUserControlBase lucb)
        {
            // Closes the view
            lucb.CloseView();

            DriveViews.Remove(lucb);

            // Remove the view from the floater if it is floating. WThick de-references the view and the floater
            // and does not clean it up properly. If not done this way, the view can get lost if the floater
            // is displaying.
            if (lucb.IsAttached == false)
            {
                lucb.CloseFloater();
            }

            // The break is needed because removing from Items while a foreach walks it would make
            // the enumerator throw; only the first tab holding the view is removed.
            foreach (TabItemWithClose tiwc in DriveTabControl.Items)
            {
                if (tiwc.Content == lucb)
                {
                    DriveTabControl.Items.Remove(tiwc);

                    break;
                }
            }
        }

        public bool CleanUp()
        {
            bool result = true;

            // RemoveView always removes the element at index 0 from DriveViews, so this loop
            // shrinks the list until it is empty.
            while (DriveViews.Count > 0)
            {
                RemoveView(DriveViews[0]);
            }

            if (DriveOperatingBar != null)
            {
                ToggleOperatingBar();
            }

            // Each preview window is closed and then dropped from the front of the list until none
            // are left.
            while (m_printPreviewWindows.Count > 0)
            {
                m_printPreviewWindows[0].Close();
                m_printPreviewWindows.RemoveAt(0);
            }

            return result;
        }

        public void AddPrintPreviewWindow(Window window)
        {
            try
            {
                m_printPreviewWindows.Add(window);
            }
            catch (Exception ex)
            {
                // Only the message of the original exception is carried into the new one.
                throw new Exception("Failed to add print preview window. " + ex.Message);
            }
        }

        public void RemovePrintPreviewWindow(Window window)
        {
            if (m_printPreviewWindows != null)
            {
                if (m_printPreviewWindows.Contains(window))
                {
                    m_printPreviewWindows.Remove(window);
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Builds a new list on every call, so changes to the returned list do not affect
        /// DriveViews.
        /// </summary>
        public List<MonitorView> Monitors
        {
            get
            {
                List<MonitorView> monitors = new List<MonitorView>();

                foreach (LiveUserControlBase view in DriveViews)
                {
                    if (view is MonitorView)
                    {
                        monitors.Add((MonitorView)view);
                    }
                }

                return monitors;
            }
        }

        /// <summary>
        /// The first ParameterBrowserView whose DriveType is not AFE. UserSet returns the AFE
        /// counterpart, so the two properties split parameter browsers by drive type.
        /// </summary>
        public ParameterBrowserView ParameterBrowser
        {
            get
            {
                foreach (LiveUserControlBase view in DriveViews)
                {
                    if ((view is ParameterBrowserView) && (((ParameterBrowserView)view).DriveType != DriveProperties.DriveType.AFE))
                    {
                        return (view as ParameterBrowserView);
                    }
                }

                return null;
            }
        }

        public DCT.LLP.LLPView LLPView
        {
            get
            {
                foreach (LiveUserControlBase view in DriveViews)
                {
                    if (view is DCT.LLP.LLPView) 
                    {
                        return (view as DCT.LLP.LLPView);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// The first data logger view that is not in viewer mode; viewer-mode loggers are skipped.
        /// </summary>
        public DataloggerView DataloggerLive
        {
            get
            {
                foreach (LiveUserControlBase view in DriveViews)
                {
                    if ((view is DataloggerView) && !((DataloggerView)view).IsInViewerMode)
                    {
                        return (view as DataloggerView);
                    }
                }
                return null;
            }
        }

        public ParameterBrowserView UserSet
        {
            get
            {
                foreach (LiveUserControlBase view in DriveViews)
                {
                    if ((view is ParameterBrowserView) && (((ParameterBrowserView)view).DriveType == DriveProperties.DriveType.AFE))
                    {
                        return (view as ParameterBrowserView);
                    }
                }

                return null;
            }
        }

        public FaultDiagnosticsView FaultDiagnostics
        {
            get
            {
                foreach (LiveUserControlBase view in DriveViews)
                {
                    if (view is FaultDiagnosticsView)
                    {
                        return (view as FaultDiagnosticsView);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Like Monitors, this returns a fresh list filtered from DriveViews on each call.
        /// </summary>
        public List<global::App.Drives.DriveComparisonView> CompareViews
        {
            get
            {
                List<global::App.Drives.DriveComparisonView> comparers = new List<global::App.Drives.DriveComparisonView>();

                foreach (LiveUserControlBase view in DriveViews)
                {
                    if (view is global::App.Drives.DriveComparisonView)
                    {
                        comparers.Add((global::App.Drives.DriveComparisonView)view);
                    }
                }

                return comparers;
            }
        }
        #endregion

        private void AddNewView(LiveUserControlBase lucb)
        {
            DriveViews.Add(lucb);

            // Activating a view raises this event, which selects this drive's tab in the outer
            // control.
            lucb.ActivatedEvent +=new LiveUserControlBaseActivated(LiveUserControlBase_ActivatedEvent);

            // Add a new tab for the view
            TabItemWithClose tiwc = new TabItemWithClose();
            // Closing a tab is routed through EventTabitemClosing, which decides whether to hide
            // the view, remove it or keep it.
            tiwc.CloseRequested += new global::App.Drives.TabItemCloseHandler(EventTabitemClosing);
            tiwc.Content = lucb;

            // Monitor, data logger and multi-monitor views get a fixed header string when they are
            // added. Every other view gets a binding into the Language resource, with the entry
            // chosen in GetBinding.
            if (lucb is MonitorView)
            {
                tiwc.Header = ((MonitorView)(lucb)).GetMonitoringName();
            }
            else if (lucb is DataloggerView)
            {
                tiwc.Header = ((DataloggerView)lucb).GetLoggerName();
            }
            else if (lucb is global::App.Drives.MultiMonitorPanel)
            {
                tiwc.Header = ((global::App.Drives.MultiMonitorPanel)lucb).ViewName;
            }
            else
            {
                // Set up the bindings
                tiwc.SetBinding(HeaderedContentControl.HeaderProperty, GetBinding(lucb));
            }

            DriveTabControl.Items.Add(tiwc);
            // Selecting the new tab at once shows the view that was just added.
            DriveTabControl.SelectedItem = tiwc;            
        }

        private void LiveUserControlBase_ActivatedEvent(object source)
        {
            SelectDriveTab();
        }

        public void SelectDriveTab()
        {
            // Select the TabItem of this DriveWindows for drive
            TabControl ctrl = DriveTab.Parent as TabControl;
            // If DriveTab is not hosted directly in a TabControl, nothing is selected.
            if (ctrl != null)
            {
                ctrl.SelectedItem = DriveTab;
            }
        }

        private void EventTabitemClosing(TabItemWithClose tabItem)
        {
            LiveUserControlBase lucb = tabItem.Content as LiveUserControlBase;

            // Parameter browsers are hidden rather than removed, and the last tab in the control
            // is then selected.
            if (lucb is ParameterBrowserView)
            {
                HideView(lucb);

                if (DriveTabControl.Items.Count > 0)
                {
                    ((TabItemWithClose)DriveTabControl.Items[DriveTabControl.Items.Count - 1]).IsSelected = true;
                }
            }
            else if (lucb.IsClosingViewOK())
            {
                RemoveView(lucb);
            }
        }

        private void DriveTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true; // Don't propagate the SelectionChanged event
        }

        /// <summary>
        /// Points the binding at the Language resource of the main window, with an XPath that picks
        /// a Text element by its ID according to the view type. A view type matching none of the
        /// branches gets a binding with no XPath. Any exception, such as FindResource throwing when
        /// the key is missing, is rethrown with only its message kept after the prefix.
        /// </summary>
        private Binding GetBinding(LiveUserControlBase lucb)
        {
            try
            {
                Binding binding = new Binding();

                MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
                binding.Source = mainWindow.FindResource("Language");

                // Parameter browsers get their header from their WindowType, Initialization or
                // UserSet, not from their DriveType.
                if ((lucb is ParameterBrowserView) && (((ParameterBrowserView)lucb).Type == ParameterBrowserView.WindowType.Initialization))
                {
                    binding.XPath = "Text[@ID='lang_text_dct_0059']";
                }
                else if ((lucb is ParameterBrowserView) && (((ParameterBrowserView)lucb).Type == ParameterBrowserView.WindowType.UserSet))
                {
                    binding.XPath = "Text[@ID='lang_text_dct_0063']";
                }
                else if (lucb is FaultDiagnosticsView)
                {
                    binding.XPath = "Text[@ID='lang_text_dct_0061']";
                }
                else if (lucb is MonitorView)
                {
                    binding.XPath = "Text[@ID='lang_text_dct_0060']";
                }
                else if (lucb is global::App.Drives.DriveComparisonView)
                {
                    binding.XPath = "Text[@ID='lang_text_dct_0064']";
                }
                else if (lucb is DataloggerView)
                {
                    binding.XPath = "Text[@ID='lang_text_dct_0073']";
                }
                else if (lucb is DCT.LLP.LLPView)                
                {
                    binding.XPath = "Text[@ID='lang_text_dct_llp_0001']";
                }

                return binding;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get binding. " + ex.Message);
            }
        }
    }
}
