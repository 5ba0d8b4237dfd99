/*
 * Builds the main window of the drives application. It exposes its menu and toolbar actions as
 * lazily created RelayCommand instances, and publishes every one of them except
 * ViewOperatingToolbarCommand through a matching static property. The constructor makes the window
 * its own DataContext and fills those static properties before InitializeComponent loads the
 * markup. It then runs a fixed sequence inside one try block: logging, diagnostics options, the
 * recent-file list, drive and tab objects, the unhandled-exception hook, command preview routing
 * and saved window geometry. In offline mode the same setup runs but skips the help request and
 * ends the process instead of closing the splash screen.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;
using System.IO;
using DCT.Settings;
using GalbeVan;
using Microsoft.Win32;

namespace App.Drives
{
    public partial class MainWindow3 : Window, IDriveFileOpener, IDriveReportSource, IDriveMenuHost
    {
        /// <summary>
        /// Static, so it is shared by every MainWindow3 instance; it starts as an empty string.
        /// </summary>
        private static string m_lastCommad = string.Empty;
        private Microsoft.Win32.SaveFileDialog saveDialog;
        /// <summary>
        /// Static and seeded once, when the type is initialized, from the constant pool, so all
        /// windows share one counter.
        /// </summary>
        private static int _multimonitorCounter = ConstantPool.ReadInt32(7964);
        private TabManager driveWindows;
        private DriveCollection drives;
        private IRecentFileList recentFileManager;
        private DocumentModel.DocumentKind documentKind;
        private Button reloadButton;
        private List<ItemGroup> itemGroups = new List<ItemGroup>();
        private bool isClosing;
        private bool isBusy;
        private List<string> recentFiles = new List<string>();
        private bool confirmDriveClose;
        private Stream copyPasteTempStream;
        private ActivityLogger archiveSource;
        private bool isSaving;
        private bool isPrinting;
        private bool isMultiMonitor;
        private string currentFilePath;

        /// <summary>
        /// Element fields used by the constructor and handlers; statusBarState and openMenuItem are
        /// read only after InitializeComponent has run.
        /// </summary>
        internal DockPanel mainDockPanel;
        internal DriveStatusPanel statusBarState;
        internal Grid mainGrid;
        internal ToolBarTray toolBarTray;
        internal System.Windows.Controls.ToolBar mainToolBar;
        internal Menu mainMenu;
        internal MenuItem fileMenuItem;
        internal MenuItem editMenuItem;
        internal MenuItem viewMenuItem;
        internal MenuItem driveMenuItem;
        internal MenuItem helpMenuItem;
        internal MenuItem saveMenuItem;
        internal MenuItem openMenuItem;
        internal MenuItem printMenuItem;
        internal MenuItem closeMenuItem;
        internal MenuItem undoMenuItem;
        internal MenuItem copyMenuItem;
        internal MenuItem pasteMenuItem;
        internal MenuItem findMenuItem;
        internal MenuItem propertiesMenuItem;
        internal MenuItem helpTopicMenuItem;
        internal MenuItem aboutMenuItem;
        internal MenuItem checkUpdatesMenuItem;
        internal MenuItem parameterBrowserMenuItem;
        internal MenuItem monitoringMenuItem;
        internal MenuItem multiMonitoringMenuItem;
        internal MenuItem faultDiagnosticsMenuItem;
        internal MenuItem dataloggerMenuItem;
        internal MenuItem driveCustomizerMenuItem;
        internal MenuItem userSetMenuItem;
        internal MenuItem compareMenuItem;
        internal MenuItem operatingToolbarMenuItem;
        internal MenuItem newDriveMenuItem;
        internal MenuItem driveSettingsMenuItem;
        internal MenuItem driveDiagnosticsMenuItem;
        internal MenuItem driveInformationMenuItem;
        internal MenuItem driveServiceInfoMenuItem;
        internal MenuItem launchLoadingToolMenuItem;
        internal MenuItem reloadBrandMenuItem;
        internal MenuItem openBrandMenuItem;
        internal MenuItem printAllMenuItem;
        internal MenuItem copyImageMenuItem;
        internal MenuItem helpCheckForUpdatesMenuItem;
        internal MenuItem saveAsMenuItem;
        internal MenuItem exitMenuItem;
        internal System.Windows.Controls.ToolBar ToolBar;
        internal Border statusBorder;
        internal Image logoImage;
        internal Grid ContentGrid;
        internal TabControl SideTabs;

        /// <summary>
        /// Static mirrors of the instance commands, assigned in the constructor. Each new
        /// MainWindow3 overwrites them, so they always refer to the commands of the most recently
        /// constructed window.
        /// </summary>
        public static ICommand ApplicationSaveCommandStatic { get; private set; }
        public static ICommand ApplicationSaveAsCommandStatic { get; private set; }
        public static ICommand ApplicationOpenCommandStatic { get; private set; }
        public static ICommand ApplicationPrintCommandStatic { get; private set; }
        public static ICommand ApplicationCloseCommandStatic { get; private set; }
        public static ICommand ApplicationUndoCommandStatic { get; private set; }
        public static ICommand ApplicationCopyCommandStatic { get; private set; }
        public static ICommand ApplicationPasteCommandStatic { get; private set; }
        public static ICommand ApplicationFindCommandStatic { get; private set; }
        public static ICommand ApplicationPropertiesCommandStatic { get; private set; }
        public static ICommand ApplicationHelpCommandStatic { get; private set; }
        public ICommand ApplicationSaveCommand
        {
            get
            {
                // Created on first read and cached by the null-coalescing assignment. The
                // parameter is cast with 'as', so SaveFile receives null when the parameter is not
                // a LiveUserControlBase. Enabling reuses CanApplicationSaveAs, the same check the
                // Save As command uses.
                return _applicationSaveCommand ?? (_applicationSaveCommand = new RelayCommand(param => this.SaveFile(param as LiveUserControlBase), param => this.CanApplicationSaveAs(param)));
            }
        }
        private ICommand _applicationSaveCommand;

        public ICommand ApplicationSaveAsCommand
        {
            get
            {
                // Shares CanApplicationSaveAs with the Save command, so both are enabled or
                // disabled under the same condition. The raw parameter is passed on without a
                // cast.
                return _applicationSaveAsCommand ?? (_applicationSaveAsCommand = new RelayCommand(param => this.ApplicationSaveAsMethod(param), param => this.CanApplicationSaveAs(param)));
            }
        }
        private ICommand _applicationSaveAsCommand;

        public ICommand ApplicationOpenCommand
        {
            // Only an action is supplied here, with no enabling delegate, unlike most commands in
            // this window.
            get { return _applicationOpenCommand ?? (_applicationOpenCommand = new RelayCommand(param => this.ApplicationOpenMethod(param))); }
        }
        private ICommand _applicationOpenCommand;

        public ICommand ApplicationPrintCommand
        {
            get
            {
                // Print is routed through SelectDriveContent, and its enabling is decided by
                // CanSelectContent; both receive the command parameter unchanged.
                return _applicationPrintCommand ?? (_applicationPrintCommand = new RelayCommand(param => this.SelectDriveContent(param), param => this.CanSelectContent(param)));
            }
        }
        private ICommand _applicationPrintCommand;

        public ICommand ApplicationCloseCommand
        {
            get { return _applicationCloseCommand ?? (_applicationCloseCommand = new RelayCommand(param => this.ApplicationCloseMethod(param))); }
        }
        private ICommand _applicationCloseCommand;


        public ICommand ApplicationUndoCommand
        {
            // Undo goes through the general ExecuteEditCommand and CanExecuteEditCommand pair,
            // which receive the command parameter as given.
            get { return _applicationUndoCommand ?? (_applicationUndoCommand = new RelayCommand(param => this.ExecuteEditCommand(param), param => this.CanExecuteEditCommand(param))); }
        }
        private ICommand _applicationUndoCommand;


        public ICommand ApplicationCopyCommand
        {
            get { return _applicationCopyCommand ?? (_applicationCopyCommand = new RelayCommand(param => this.ApplicationCopyMethod(param), param => this.CanApplicationCopy(param))); }
        }
        private ICommand _applicationCopyCommand;


        public ICommand ApplicationPasteCommand
        {
            get { return _applicationPasteCommand ?? (_applicationPasteCommand = new RelayCommand(param => this.ApplicationPasteMethod(param), param => CanApplicationPasteMethod(param))); }
        }
        private ICommand _applicationPasteCommand;


        public ICommand ApplicationFindCommand
        {
            get { return _applicationFindCommand ?? (_applicationFindCommand = new RelayCommand(param => this.ApplicationFindMethod(param), param => this.CanApplicationFind(param))); }
        }
        private ICommand _applicationFindCommand;


        public ICommand ApplicationPropertiesCommand
        {
            // Like Open and Close, Properties is built with an action only.
            get { return _applicationPropertiesCommand ?? (_applicationPropertiesCommand = new RelayCommand(param => ApplicationPropertiesMethod(param))); }
        }
        private ICommand _applicationPropertiesCommand;


        public ICommand ApplicationHelpCommand
        {
            get { return _applicationHelpCommand ?? (_applicationHelpCommand = new RelayCommand(param => this.ApplicationHelpMethod(param), param => this.CanApplicationHelp(param))); }
        }
        private ICommand _applicationHelpCommand;

        public static ICommand ViewParameterBrowserCommandStatic { get; private set; }
        public static ICommand ViewMonitoringCommandStatic { get; private set; }
        public static ICommand ViewMultiMonitoringCommandStatic { get; private set; }
        public static ICommand ViewDataloggerCommandStatic { get; private set; }
        public static ICommand ViewDriveCustomizerCommandStatic { get; private set; }
        public static ICommand ViewFaultDiagnosticsCommandStatic { get; private set; }
        public static ICommand ViewUserSetCommandStatic { get; private set; }
        public static ICommand ViewCompareCommandStatic { get; private set; }
        public static ICommand EditCopyImageCommandStatic { get; private set; }

        public ICommand EditCopyImageCommand
        {
            get
            {
                // Same lazy pattern: the command is built on the first get and the cached instance
                // is returned on later reads.
                return _editCopyImageCommand ?? (_editCopyImageCommand = new RelayCommand(
                            param => this.ViewcopyImage(param),
                            param => this.CanViewcopyImage(param)));
            }
        }
        private ICommand _editCopyImageCommand;


        public ICommand ViewParameterBrowserCommand
        {
            get
            {
                return _viewParameterBrowserCommand ?? (_viewParameterBrowserCommand = new RelayCommand(
                            param => this.viewParameterBrowserMethod(param),
                            param => this.CanviewParameterBrowser(param)));
            }
        }
        private ICommand _viewParameterBrowserCommand;


        public ICommand ViewMultiMonitoringCommand
        {
            get
            {
                return _viewMultiMonitoringCommand ?? (_viewMultiMonitoringCommand = new RelayCommand(
                            param => this.viewMultiMonitoringMethod(param),
                            param => this.CanviewMultiMonitoring(param)));
            }
        }
        private ICommand _viewMultiMonitoringCommand;


        public ICommand ViewMonitoringCommand
        {
            get
            {
                return _viewMonitoringCommand ?? (_viewMonitoringCommand = new RelayCommand(
                            param => this.ViewMonitoringMethod(param),
                            param => this.CanViewMonitoring(param)));
            }
        }
        private ICommand _viewMonitoringCommand;


        public ICommand ViewFaultDiagnosticsCommand
        {
            get
            {
                return _viewFaultDiagnosticsCommand ?? (_viewFaultDiagnosticsCommand = new RelayCommand(
                            param => this.ViewFaultDiagnosticsMethod(param),
                            param => this.CanViewFaultDiagnostics(param)));
            }
        }
        private ICommand _viewFaultDiagnosticsCommand;


        public ICommand ViewDataloggerCommand
        {
            get
            {
                return _viewDataloggerCommand ?? (_viewDataloggerCommand = new RelayCommand(
                            param => this.ViewDataloggerMethod(param),
                            param => this.CanViewDatalogger(param)));
            }
        }
        private ICommand _viewDataloggerCommand;


        public ICommand ViewDriveCustomizerCommand
        {
            get
            {
                return _viewDriveCustomizerCommand ?? (_viewDriveCustomizerCommand = new RelayCommand(
                            param => this.ViewDriveCustomizerMethod(param),
                            param => this.CanViewDriveCustomizer(param)));
            }
        }
        private ICommand _viewDriveCustomizerCommand;


        public ICommand ViewUserSetCommand
        {
            get
            {
                return _viewUserSetCommand ?? (_viewUserSetCommand = new RelayCommand(
                            param => this.ViewUserSetMethod(param),
                            param => this.CanViewUserSet(param)));
            }
        }
        private ICommand _viewUserSetCommand;


        public ICommand ViewCompareCommand
        {
            get
            {
                return _viewCompareCommand ?? (_viewCompareCommand = new RelayCommand(
                            param => this.ViewCompareMethod(param),
                            param => this.CanViewCompare(param)));
            }
        }
        private ICommand _viewCompareCommand;


        public ICommand ViewOperatingToolbarCommand
        {
            get
            {
                // This is the only command with no static mirror; the constructor never reads it,
                // so it is first created whenever something else asks for it.
                return _viewOperatingToolbarCommand ?? (_viewOperatingToolbarCommand = new RelayCommand(
                            param => this.ViewOperatingToolbarMethod(param),
                            param => this.CanViewOperatingToolbar(param)));
            }
        }
        private ICommand _viewOperatingToolbarCommand;

        private ICommand _driveNewDriveCommand;
        private ICommand _driveSettingsCommand;
        private ICommand _driveDiagnosticsCommand;
        private ICommand _driveInformationCommand;
        private ICommand _driveServiceInfoCommand;
        private ICommand _toolsLaunchLoadingToolCommand;
        private ICommand _helpAboutCommand;
        private ICommand _helpCheckForUpdatesCommand;
        private ICommand _reloadBrandCommand;
        private ICommand _openBrandCommand;
        private ICommand _printAllCommand;


        public MainWindow3()
        {
            // Set before InitializeComponent, so bindings in the markup that have no explicit
            // source resolve against this window's properties, such as the commands.
            DataContext = this;

            // Reading each instance property here triggers its lazy creation, so all of these
            // commands exist before the markup is loaded.
            ApplicationSaveCommandStatic = ApplicationSaveCommand;
            ApplicationSaveAsCommandStatic = ApplicationSaveAsCommand;
            ApplicationOpenCommandStatic = ApplicationOpenCommand;
            ApplicationCloseCommandStatic = ApplicationCloseCommand;
            ApplicationPrintCommandStatic = ApplicationPrintCommand;
            ApplicationUndoCommandStatic = ApplicationUndoCommand;
            ApplicationCopyCommandStatic = ApplicationCopyCommand;
            ApplicationPasteCommandStatic = ApplicationPasteCommand;
            ApplicationFindCommandStatic = ApplicationFindCommand;
            ApplicationPropertiesCommandStatic = ApplicationPropertiesCommand;
            ApplicationHelpCommandStatic = ApplicationHelpCommand;
            ViewParameterBrowserCommandStatic = ViewParameterBrowserCommand;
            ViewMonitoringCommandStatic = ViewMonitoringCommand;
            ViewMultiMonitoringCommandStatic = ViewMultiMonitoringCommand;
            ViewFaultDiagnosticsCommandStatic = ViewFaultDiagnosticsCommand;
            ViewUserSetCommandStatic = ViewUserSetCommand;
            ViewDataloggerCommandStatic = ViewDataloggerCommand;
            ViewDriveCustomizerCommandStatic = ViewDriveCustomizerCommand;
            ViewCompareCommandStatic = ViewCompareCommand;
            EditCopyImageCommandStatic = EditCopyImageCommand;
            try
            {
                // The field is typed ActivityLogger but holds a MessageLogger instance.
                archiveSource = new MessageLogger();
                // Debug flags are copied from the running application. The cast to AppHost throws
                // if the application object is of another type, and that exception lands in the
                // outer catch.
                TextHelper.Debug = ((AppHost)System.Windows.Application.Current).Debug;
                Diagnostics2.Debug = ((AppHost)System.Windows.Application.Current).Debug;
                Diagnostics2.HMIDebug = ((AppHost)System.Windows.Application.Current).HMIDebug;
                // The HMI timing options take their arguments in this order: message send delay in
                // milliseconds, acknowledgement timeout in milliseconds, then the retry count.
                Diagnostics2.HmiOptions = new Diagnostics2.CommTimingOptions(
                                AppHost.Options.CommOptions.HMIoptions.MessageSendDelayMs,
                                AppHost.Options.CommOptions.HMIoptions.AckTimeoutMs,
                                AppHost.Options.CommOptions.HMIoptions.Retries);

                InitializeComponent();
                // Runs after InitializeComponent, so the element fields are already available when
                // it executes.
                setupStartupParams();

                // This inner try isolates the recent-file setup. A failure here is logged, and
                // construction continues. If the IRecentFileList constructor throws,
                // recentFileManager stays null; if Attach throws, the manager exists but was never
                // attached.
                try
                {
                    recentFileManager = new IRecentFileList();
                    // Attaches the list to this window and the Open menu item, with no second menu
                    // item. Entries are stored under HKEY_CURRENT_USER, at a key path built from
                    // four parts: a pooled string, the user registry location, another pooled
                    // string and the registry key name.
                    recentFileManager.Attach((Window)this, openMenuItem, (MenuItem)null, Registry.CurrentUser, string.Concat(StringPool.ReadString(31282), AppHost.GetCurrentUserRegistryLocation(), StringPool.ReadString(31301), AppHost.GetRegistryKeyName()), (IRecentFileList.RecentFileEntryKind)ConstantPool.ReadInt32(7928));
                    
                }
                catch (Exception e)
                {
                    // The message joins the translated prefix with the formatted exception text,
                    // and it is written with a severity taken from the constant pool.
                    Logger2.Write(new StatusMessage(string.Concat(AppHost.Localizer.Translate(StringPool.ReadString(37757)), TextHelper.FormatMessage(e.Message)), (StatusMessage.ErrorSeverity)ConstantPool.ReadInt32(7932)));
                }

                SaveRenlatorLocationToRegistry();

                // Fresh drive and tab containers are created before InitializeTabs and
                // RefreshWorkspace are called.
                drives = new DriveCollection();

                driveWindows = new TabManager();

                InitializeTabs();

                RefreshWorkspace();

                // The status display is first updated with null.
                statusBarState.UpdateStatusDisplay(null);

                // Each constructed window adds its own handler to this process-wide event.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                // Help is requested only when the application is not in offline mode.
                if (!((AppHost)System.Windows.Application.Current).GoOffline)
                {
                    AppHost.MessageBus.RequestHelp((HelpLauncher.HelpTopicId)ConstantPool.ReadInt32(7936), this);
                }

                // The handler is attached through CommandManager. Because PreviewExecuted tunnels
                // down the element tree, CmdExecuted sees each routed command executed within this
                // window before the target's own Executed handlers run.
                System.Windows.Input.CommandManager.AddPreviewExecutedHandler(this, this.CmdExecuted);
                
                // Any nonzero pooled value makes the window appear in the taskbar.
                ShowInTaskbar = ConstantPool.ReadInt32(7940) != 0;

                // Holds the saved window geometry that the following steps read.
                var winResize = new MainWindowResize();

                // A NaN height means no geometry was saved. Otherwise height, width, top and left
                // are restored together, so a partial restore cannot occur.
                if (!double.IsNaN(winResize.WindowHeight))
                {
                    this.Height = winResize.WindowHeight;
                    this.Width = winResize.WindowWidth;
                    this.Top = winResize.WindowTop;
                    this.Left = winResize.WindowLeft;

                    // The saved state is applied only when its integer value differs from the
                    // pooled one. When they match, the window keeps its default WindowState.
                    if ((int)winResize.WindowState != ConstantPool.ReadInt32(7944))
                    {
                        this.WindowState = winResize.WindowState;
                    }
                }
                else
                {
                    // With no saved geometry, the startup location comes from the constant pool
                    // instead.
                    this.WindowStartupLocation = (WindowStartupLocation)ConstantPool.ReadInt32(7948);
                }
                // GoOffline is read again after all setup. Environment.Exit then ends the process
                // with a pooled exit code, so the constructor does not return and the window is
                // never shown.
                if (((AppHost)System.Windows.Application.Current).GoOffline)
                {
                    System.Environment.Exit(ConstantPool.ReadInt32(7952));
                }
                else
                {
                    ((AppHost)System.Windows.Application.Current).Splash.Close(new TimeSpan((long)ConstantPool.ReadInt32(7956)));
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown in the setup above, including one from InitializeComponent,
                // is logged as an error and the constructor still returns normally. Steps after
                // the failure point are skipped, and fields they would assign keep their defaults.
                Logger2.WriteError(new StatusMessage(string.Concat(TextHelper.PrefixText(StringPool.ReadString(37794)), TextHelper.FormatMessage(ex.Message)), (StatusMessage.ErrorSeverity)ConstantPool.ReadInt32(7960)));
            }
        }
    }
}
