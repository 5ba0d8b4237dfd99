using System;
using System.Diagnostics;
using System.IO;

using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows;

using Microsoft.Win32;
using ToolUpdater;
using VFC.CommInterfaces;

using System.ComponentModel;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;

namespace App
{
    /// <summary>
    /// This is the main code behind the Main Form application.
    /// It connects the wizard pages and the actions done on the main form.
    /// </summary>
    public partial class MainWindow2 : System.Windows.Window, IMessageHandler, IStepHost
    {
        // Create Command references used to bind the toolbar and menu items together
        public static RoutedCommand RecentFilesMenuCmd = new RoutedCommand();
        public static RoutedCommand CheckForUpdatesMenuCmd = new RoutedCommand();
        public static RoutedCommand AboutMenuCmd = new RoutedCommand();
        public static RoutedCommand ExportEventsCmd = new RoutedCommand();

        private bool m_Shutdown;
        private string m_Outputfile;
        private string m_StatusMessage;
        private ProgramDomain m_Domain;
        private UIElement m_CurrentScreen;
        private DispatcherTimer m_Timer;
        private DataPanel m_DataScreen;
        private VcxPanel m_VCXScreen;
        private WarningView m_WarningScreen;
        private OptionsPanel m_OptionsScreen;
        private CompletePanel m_CompleteScreen;
        private string m_HelpFileName;
        private Hashtable m_Pages;
        private WizardStep m_CurrentTask;
        private bool m_Debug;
        private bool m_Interactive;
        private RecentItemsMenu m_Installer;
        private FilterListParser m_FilterListParser;

        /// <summary>
        /// This is the default constructor for the form...  It initializes the internal storage,
        /// the pages of the wizard and processes the command line.
        /// </summary>
        public MainWindow2()
        {
            // Set the output file to nothing
            Outputfile = String.Empty;

            // Set the status message
            StatusMessage = String.Empty;

            // Set the help file...
            m_HelpFileName = AppDomain.CurrentDomain.BaseDirectory + "SUT.chm";

            // Grab the debug flag...
            m_Debug = Text.Debug = AppInfo.Settings.DebugOptions.Enabled;

            // Start out in interactive mode...
            m_Interactive = true;

            // Create the filter list parser...
            m_FilterListParser = new FilterListParser(this);

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            InitializeComponent();

            // Wire up the error event handler
            Dialogs.ErrorLogged += new ErrorLogHandler(SUTDomain_ErrorLog);

            // Initialize the images for the menu items...
            InitializeImages();

            // Reset the pages...
            ResetPanels();

            // The domain is created after ResetPanels and InitializeImages but before
            // CreatePanels, because the data, options and complete panels take it in their
            // constructors; moving this line below CreatePanels would hand them a null domain.
            m_Domain = new ProgramDomain();

            // Apply the HMI settings that are set
            if (AppInfo.Settings.HMIOptions.Setting1 != 0u)
            {
                m_Domain.Options.Setting1 = AppInfo.Settings.HMIOptions.Setting1;
            }
            if (AppInfo.Settings.HMIOptions.Setting2 != 0u)
            {
                m_Domain.Options.Setting2 = AppInfo.Settings.HMIOptions.Setting2;
            }
            if (AppInfo.Settings.HMIOptions.Setting3 != 0u)
            {
                m_Domain.Options.Setting3 = AppInfo.Settings.HMIOptions.Setting3;
            }

            // Set up the recent file list...
            try
            {
                // The recent file list is stored under the current user's registry key named after
                // the company and product; if setup fails it is logged as information only and
                // m_Installer may remain unusable.
                m_Installer = new RecentItemsMenu();
                m_Installer.Initialize(
                  this,
                  settingsMenuItem,
                  null,
                  Registry.CurrentUser,
                  @"Software\" + AppInfo.GetCompanyName() + @"\" + AppInfo.GetProductName(),
                  RecentItemsMenu.MenuScope.Primary);

            }
            catch (Exception ex)
            {
                Dialogs.LogEvent(new ErrorInfo("authentication manager: " + Text.Sanitize(ex.Message), ErrorInfo.Level.Information));

            }

            // Create the screens...
            CreatePanels();

            // Get the pages registered...
            RegisterPages();

            // Make sure the buttons are updated...
            UpdateNavigationButtons();

            // Let the pages move the wizard forward...
            ConnectPanelEvents();

            // Create our dispatcher timer
            StartStatusTimer();

            StatusMessage = ResourceStrings.Get(6028);

            // Exit happens before the splash screen is closed and before any command line is
            // parsed.
            if (((AppInfo)System.Windows.Application.Current).ShouldExit)
            {
                Environment.Exit(IntConstants.Get(1416));
                return;
            }

            // Close the splash screen...
            ((AppInfo)System.Windows.Application.Current).Splash.Close(new TimeSpan(IntConstants.Get(1420)));

            // Arguments are parsed in the constructor, after the pages, timer and command wiring
            // exist, because a project argument advances the wizard at once.
            try
            {
                if (AppInfo.Arguments.Count > 0)
                {
                    ParseArguments(AppInfo.Arguments);
                }
            }
            catch (Exception ex)
            {
                Dialogs.LogEvent(new ErrorInfo("Error on the command line: " + ex.Message, ErrorInfo.Level.Error));

                // In interactive mode a bad command line is only logged and the window stays open;
                // unattended, the log is written to the output file when one is set and the
                // process exits.
                if (!m_Interactive)
                {
                    if (Outputfile != string.Empty)
                    {
                        // A failure writing the log is ignored so that the exit code below is
                        // still returned.
                        try
                        {
                            Dialogs.WriteLogFile(true, true, true, Outputfile, Title);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    Environment.Exit(IntConstants.Get(1444));
                }
            }

        } //end constructor


        /// <summary>
        /// Respond to the click event from the OPEN FILE menu item...
        /// </summary>
        private void OpenFileMenuCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            bool bCanExecute = false;

            if (m_CurrentScreen is VcxPanel)
                bCanExecute = true;

            e.CanExecute = bCanExecute;

        } //end OpenFileMenuCanExecute

        /// <summary>
        /// Respond to the click event from the recent file list menu...
        /// </summary>
        private void RecentFilesMenuExecute(object sender, ExecutedRoutedEventArgs e)
        {
        } //end RecentFilesMenuExecute


        /// <summary>
        /// Respond to the click event from the recent file list menu...
        /// </summary>
        private void RecentFilesMenuCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool bCanExecute = false;

            if (m_CurrentScreen is VcxPanel)
                bCanExecute = true;

            e.CanExecute = bCanExecute;

        } //end RecentFilesMenuCanExecute

        /// <summary>
        /// Respond to the click event from the EXIT menu item...
        /// </summary>
        private void ExitMenuExecute(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        } //end ExitMenuExecute

        /// <summary>
        /// Respond to the click event from the EXIT menu item...
        /// </summary>
        private void ExitMenuCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        } //end ExitMenuCanExecute

        /// <summary>
        /// Respond to the click event from the OPTIONS menu item...
        /// </summary>
        private void OptionsMenuCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;

        } //end OptionsMenuCanExecute

        /// <summary>
        /// Respond to the click event from the HELP menu item...
        /// </summary>
        private void ContentsMenuExecute(object sender, ExecutedRoutedEventArgs e)
        {
            System.Windows.Forms.Help.ShowHelp(new System.Windows.Forms.Control(), m_HelpFileName);
        } //end ContentsMenuExecute

        /// <summary>
        /// Respond to the click event from the HELP menu item...
        /// </summary>
        private void ContentsMenuCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = File.Exists(m_HelpFileName);
        } //end ContentsMenuCanExecute

        /// <summary>
        /// executes the updater when the check for updates menu item is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckForUpdatesMenuExecute(object sender, ExecutedRoutedEventArgs e)
        {
            CheckForUpdates(false);
        } //end CheckForUpdatesMenuExecute

        /// <summary>
        /// enables the updater menu item while nothing is being processed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckForUpdatesMenuCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !m_Domain.IsBusy;
        } //end CheckForUpdatesMenuCanExecute
        
        /// <summary>
        /// Respond to the click event from the ABOUT menu...
        /// </summary>
        private void AboutMenuExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AboutBox aboutBox = new AboutBox();
            aboutBox.Owner = this;
            bool? groupResult = aboutBox.ShowDialog();
        } //end AboutMenuExecute

        private void ExportEventsMenuExecute(object sender, ExecutedRoutedEventArgs e)
        {
            MainWindow3 exportBox = new MainWindow3();
            exportBox.Owner = this;
            bool? groupResult = exportBox.ShowDialog();

        } //end ExportEventsMenuExecute

        /// <summary>
        /// Respond to the click event from the ABOUT item...
        /// </summary>
        private void AboutMenuCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;

        } //end AboutMenuCanExecute


        /// <summary>
        /// If we crash, make sure we inform the user...
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            string msg = e.ExceptionObject.ToString();
            string title = "Fatal SUT Error";
            // The crash is logged and a temporary backup taken before the message box, so they
            // happen even if the box is never dismissed.
            Dialogs.LogEvent(new ErrorInfo(title + ResourceStrings.Get(3763) + msg, ErrorInfo.Level.Information));
            BackupHelper.RunTempBackup();
            MessageBoxResult result = System.Windows.MessageBox.Show(msg, title);
        }

        #region Event Handlers for the Popup Status Informational Panel

        /// <summary>
        /// Handles the drag over event in the entire window.
        /// Only accepts a vcx file while nothing is being processed.
        /// </summary>
        private void Window_PreviewDragOver(object sender, System.Windows.DragEventArgs e)
        {
            if (m_Domain.IsBusy)
            {
                e.Effects = DragDropEffects.None;
            }
            else if (dragFileName(e) != null && dragFileName(e).ToLower().Contains(".vcx"))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                //Not allowed to place this file here
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        } //end Window_PreviewDragOver

        /// <summary>
        /// Handles the drag file event on vcx...  this is the main detector for a vcx file drag event...
        /// </summary>
        private void Window_PreviewDrop(object sender, System.Windows.DragEventArgs e)
        {
            e.Handled = true;

            string sFileName = dragFileName(e);
            // dragFileName returns null when the drop is not exactly one existing file, so this
            // line depends on PreviewDragOver having refused such drops.
            if (sFileName.ToLower().Contains(".vcx"))
            {
                // Walks back one step at a time until the first page; from Finish a single step
                // resets the domain and lands on Start, and reaching Start also resets the
                // scanner, so the dropped file always opens on a fresh wizard.
                while (m_CurrentTask != WizardStep.Start)
                {
                    BackButton_Click(this, null);
                }

                m_Installer.AddPrimaryItem(sFileName);
                VCXFileName = sFileName;

            }
        } //end Window_PreviewDrop

        /// <summary>
        /// Show a logged event to the user...
        /// </summary>
        void SUTDomain_ErrorLog(ErrorInfo NewLog)
        {
            MessageBoxImage msgBoxImage = MessageBoxImage.None;

            // Map the severity
            switch (NewLog.Severity)
            {
                case ErrorInfo.Level.Error:
                    msgBoxImage = MessageBoxImage.Error;
                    break;
                case ErrorInfo.Level.Warning:
                    msgBoxImage = MessageBoxImage.Exclamation;
                    break;
                case ErrorInfo.Level.Information:
                    msgBoxImage = MessageBoxImage.Information;
                    break;
            }
            
            MessageBoxResult reult = System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, NewLog.Message, ResourceStrings.Get(3878), MessageBoxButton.OK, msgBoxImage);

        } //end SUTDomain_ErrorLog
        #endregion

        #region Toolbar Handlers

        /// <summary>
        /// Handles the clicking event from the log...
        /// </summary>
        private void clickEventReport(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Make sure we actually do have events to report...
            if (Dialogs.Events.Count > 0)
            {
                // Set the wait cursor...
                Cursor = Cursors.Wait;

                // Create the dialog window...
                Window dialog = new EventReportWindow(
                    this.Style,
                    null,
                    (XmlDataProvider)this.FindResource("BuildInfo"),
                    EventReportWindow.ReportType.Errors,
                    this.Title);

                Cursor = Cursors.Arrow;

                dialog.Owner = this;
                bool? result = dialog.ShowDialog();

            } //end if we have events

        } //end clickEventReport

        void statusUpdateTimer_Tick(object sender, EventArgs e)
        {
            updateStatusBar();
            updateStatusIconAndTextCount();
        } //end statusUpdateTimer_Tick
        #endregion

        /// <summary>
        /// Fill out the key parameters in the window and check for updates if wanted.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Dialogs.Caption = this.Title;

            // Show or hide the update menu item...
            DisableTaskPages();

            // First see if the automatic update check is enabled.
            if (AppInfo.Settings.GeneralOptions.AutoCheckForUpdates)
            {
                // If so, kick it off...
                CheckForUpdates(true);
            }

            Activate();
        } //end Window_Loaded

        /// <summary>
        /// Makes sure we Validate before we exit the main window...
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // See if we should warn the user...
            if (m_Domain.IsBusy)
            {
                // Ask the user if they are sure...                
                MessageBoxResult result = AskUser();

                // Check the answer..
                if (result == MessageBoxResult.No)
                {
                    // Just abort the attempt to close...
                    e.Cancel = true;
                }
                else
                {
                    // User wants to close
                    AppInfo.ExitCode = IntConstants.Get(1040);
                    Cleanup();
                }
            }
            else
            {
                Cleanup();
            }

        } //end Window_Closing

        #region General Menu and Toolbar Handlers
        /// <summary>
        /// Respond to the navigation forward menu click...
        /// </summary>
        private void NextButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            TaskPageNavigation();
        } //end NextButton_Click

        /// <summary>
        /// Respond to the navigation back menu click...
        /// </summary>
        private void BackButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // From the last page we start all over again...
            if (m_CurrentTask == WizardStep.Finish)
            {
                m_Domain.Reset();
                m_CurrentTask = WizardStep.Start;
            }
            else
            {
                // Go to the previous page...
                m_CurrentTask = m_CurrentTask - 1;
            }

            // Verify we haven't hit floor...
            if (m_CurrentTask == WizardStep.Start)
            {
                m_Domain.ResetScanner();
            }

            // Change the visible page...
            UpdateVisibleTask((UIElement)m_Pages[m_CurrentTask]);

            // Make sure the buttons are updated...
            UpdateNavigationButtons();
        } //end BackButton_Click

        /// <summary>
        /// Respond to the click event...
        /// </summary>
        private void HelpButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }//end HelpButton_Click 

        #endregion

        /// <summary>
        /// This function shows or hides the check for updates menu item
        /// </summary>
        private void DisableTaskPages()
        {
            checkUpdatesMenuItem.Visibility = AppInfo.Settings.GeneralOptions.CheckForUpdatesVisibility;
        } //end DisableTaskPages

        private void CheckForUpdates(bool automatic)
        {
            try
            {
                //Run the software updater...
                // Create the settings
                Settings settings = new Settings();

                // Fill them with the necessary data..
                settings.ProcessID = System.Diagnostics.Process.GetCurrentProcess().Id;
                settings.Name = (string)System.Windows.Application.Current.Resources["AppNameRsrc"];
                settings.Vendor = (string)System.Windows.Application.Current.Resources["VendorRsrc"];
                settings.BrandID = (string)System.Windows.Application.Current.Resources["BrandPkgRsrc"];
                settings.Version = (string)System.Windows.Application.Current.Resources["VersionRsrc"]; 
                settings.URL = (string)System.Windows.Application.Current.Resources["UpdaterURLRsrc"];
                // CodeBase is a file URI, so LocalPath turns it into a normal file system path.
                Uri codeBase = new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
                settings.Path = codeBase.LocalPath;
                // Automatic checks at startup run the updater silently; the menu command runs it
                // in normal mode.
                settings.silent = automatic;

                // Save the settings to our temporary file
                string TempPath = System.IO.Path.GetTempFileName();
                // Keep track of them...
                AppInfo.TempFiles.Add(TempPath);
                settings.Save(TempPath);

                // Now create the process...
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.Arguments = @" -f" + "\"" + TempPath + "\"" + @" " + AppInfo.Settings.GeneralOptions.UpdaterDebug.ToString();
                // Start our the downloader....
                process.StartInfo.FileName = Path.GetDirectoryName(settings.Path) + @"\UpdaterSUT.exe";
                process.Start();
            }
            catch (Exception ex)
            {
                Dialogs.LogEvent(new ErrorInfo(Text.Translate("Update Error: ") + Text.Sanitize(ex.Message), ErrorInfo.Level.Error));
            }

        }

        #region VCX Screen Handlers
        /// <summary>
        /// This function sets the VCX file to the parameter path
        /// </summary>
        /// <param name="fileName">This is the filename</param>
        /// <param name="autoProgress">If this variable set to true it will auto cycle to the next task</param>
        private void changeVCXFormQuery(String fileName, bool autoProgress)
        {
            m_Installer.AddPrimaryItem(fileName);
            VCXFileName = fileName;

            if (autoProgress)
            {
                TaskPageNavigation();
            }
        }//end changeVCXFormQuery
        #endregion

        /// <summary>
        /// Reloads the texts and resets all the pages...
        /// </summary>
        public void ResetPanels()
        {
            try
            {
                AppInfo.ResourceStrings.Load();

                // Pages are reset only once all four exist; the first call in the constructor
                // comes before CreatePanels and only reloads the texts.
                if (m_VCXScreen != null && m_DataScreen != null && m_OptionsScreen != null && m_CompleteScreen != null)
                {
                    m_VCXScreen.Reset();
                    m_DataScreen.Reset();
                    m_OptionsScreen.Reset();
                    m_CompleteScreen.Reset();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ResourceStrings.Get(4009) + ex.Message);
            }
        } //end ResetPanels

        /// <summary>
        /// Initalizes the images for the menu items and the status bar...
        /// </summary>
        void InitializeImages()
        {
            // First see if we can find the images...
            string pathToExe = AppDomain.CurrentDomain.BaseDirectory;

            // Load up the window icon...
            this.Icon = IconLoader.LoadIcon(Path.Combine(pathToExe, "SUTIcon.ico"));

            // Merge the images into the menu items...
            LoadMenuIcon(openMenuItem, Path.Combine(pathToExe, ResourceStrings.Get(4072)));
            LoadMenuIcon(newMenuItem, Path.Combine(pathToExe, ResourceStrings.Get(4107)));
            LoadMenuIcon(exportMenuItem, Path.Combine(pathToExe, ResourceStrings.Get(4142)));
            LoadMenuIcon(helpMenuItem, Path.Combine(pathToExe, ResourceStrings.Get(4179)));

            // Merge the images into the views they need to be in...
            logoImage.Source = IconLoader.LoadImage(Path.Combine(pathToExe, ResourceStrings.Get(4210)));
            errorImage.Source = IconLoader.LoadImage(Path.Combine(pathToExe, ResourceStrings.Get(4251)));
            warningImage.Source = IconLoader.LoadImage(Path.Combine(pathToExe, ResourceStrings.Get(4292)));
            infoImage.Source = IconLoader.LoadImage(Path.Combine(pathToExe, ResourceStrings.Get(4337)));

        }//end initalizeImages

        void LoadMenuIcon(MenuItem Menu, string ImagePath)
        {
            try
            {
                Menu.Icon = new Image();
                ((Image)Menu.Icon).Source = IconLoader.LoadImage(ImagePath);
                ((Image)Menu.Icon).Height = 20;
                ((Image)Menu.Icon).Width = 20;
                ((Image)Menu.Icon).Style = (Style)System.Windows.Application.Current.Resources["MenuIconStyle"];
            }
            catch (Exception ex)
            {
                throw new Exception("Problem loading menu icon: " + ex.Message);
            }
        }

        #region Final Handlers
        /// <summary>
        /// Responding to dragging in a vcx file
        /// </summary>
        /// <param name="e">This is the drag event object</param>
        private string dragFileName(System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop, true))
            {
                string[] files = e.Data.GetData(System.Windows.DataFormats.FileDrop, true) as string[];

                // Only a single dropped file that exists is accepted; several files or a missing
                // one give null.
                if (files.Length == 1)
                {
                    if (File.Exists(files[0]))
                    {
                        return files[0];
                    }
                }
            }

            return null;
        } //end dragFileName

        /// <summary>
        /// Parses the command line arguments, opens the given files and
        /// runs the processing when started in batch mode.
        /// </summary>
        /// <param name="args"></param>
        private void ParseArguments(List<string> args)
        {
            bool batchMode = false;
            bool fileSwitch = false;
            bool scanMode = false;
            string dataFile = string.Empty;

            foreach (string argument in args)
            {
                string option = argument.ToLower();

                if (option == ResourceStrings.Get(4476))
                {
                    continue;
                }
                if (option == ResourceStrings.Get(4493))
                {
                    batchMode = true;
                    m_Interactive = false;
                    continue;
                }
                if (option == ResourceStrings.Get(4502))
                {
                    fileSwitch = true;
                    continue;
                }
                // This switch is only accepted after the file switch; given first it throws, so
                // argument order on the command line matters.
                if (option == ResourceStrings.Get(4515))
                {
                    if (fileSwitch)
                    {
                        scanMode = true;
                        m_Interactive = false;
                        continue;
                    }
                    throw new Exception(ResourceStrings.Get(4533));
                }
                if (option == ResourceStrings.Get(4522))
                {
                    m_Debug = Text.Debug = true;
                    continue;
                }

                switch (GetFileKind(argument))
                {
                    // FileKind.None and FileKind.DataFile are both taken as the data file; a later
                    // data argument replaces an earlier one.
                    case FileKind.None:
                        dataFile = GetFullPath(argument);
                        break;
                    case FileKind.DataFile:
                        dataFile = GetFullPath(argument);
                        break;
                    // A project file is opened and the wizard advanced right away while parsing,
                    // so it is validated before the remaining arguments are read.
                    case FileKind.ProjectFile:
                        changeVCXFormQuery(GetFullPath(argument), true);
                        break;
                    // Unsupported files always throw; only the message differs depending on
                    // whether scan mode was set by an earlier argument.
                    case FileKind.Unsupported:
                        if (scanMode)
                        {
                            throw new Exception(ResourceStrings.Get(4616));
                        }
                        throw new Exception(ResourceStrings.Get(4683));
                }
            }

            // Unattended runs skip the wizard pages: the filter list is loaded, the domain runs,
            // and on a loaded project the rules are applied and the Finish page is shown directly.
            if (scanMode || batchMode)
            {
                // No message boxes while running unattended...
                Dialogs.ErrorLogged -= new ErrorLogHandler(SUTDomain_ErrorLog);

                // A data file is required for unattended runs; with none given, this throws to the
                // constructor, which logs it and exits with an error code when not interactive.
                if (dataFile.Equals(string.Empty))
                {
                    throw new Exception(ResourceStrings.Get(4764));
                }

                m_FilterListParser.LoadFilterList(dataFile);
                m_Domain.Run(m_Debug, m_Interactive);

                if (m_Domain.Project != null)
                {
                    ApplyFilterRules();
                    GoToStep(WizardStep.Finish);
                }
            }
        } //end ParseArguments

        /// <summary>
        /// Puts the current directory in front of a file name without a path
        /// </summary>
        private string GetFullPath(string fileName)
        {
            // Any backslash counts as a path, so a relative path like sub\file.dat is passed
            // through unchanged; only a bare name such as file.dat becomes the current directory
            // plus "\file.dat".
            int index = fileName.IndexOf(@"\");
            if (index == -1)
            {
                string directory = Environment.CurrentDirectory;
                fileName = directory + @"\" + fileName;
                return fileName;
            }
            return fileName;
        } //end GetFullPath

        /// <summary>
        /// Finds out what kind of file was passed in on the command line
        /// </summary>
        private FileKind GetFileKind(string fileName)
        {
            FileKind kind = FileKind.Unsupported;

            // The extension is taken after the last dot, so a file name without any dot throws
            // instead of being reported as unsupported.
            int index = fileName.LastIndexOf(".");
            if (index == -1)
            {
                throw new Exception(ResourceStrings.Get(4834));
            }

            string extension = fileName.Substring(index + 1);
            if (extension.ToLower().Equals(ResourceStrings.Get(4885)))
            {
                kind = FileKind.ProjectFile;
            }
            else if (extension.ToLower().Equals(ResourceStrings.Get(4892)))
            {
                kind = FileKind.DataFile;
            }
            else if (extension.ToLower().Equals(ResourceStrings.Get(4899)))
            {
                kind = FileKind.None;
            }
            else
            {
                // Unsupported extensions return before the existence check, so only recognized
                // kinds must point to an existing file.
                return kind;
            }

            if (!File.Exists(fileName))
            {
                throw new Exception(ResourceStrings.Get(4906));
            }
            return kind;
        } //end GetFileKind

        /// <summary>
        /// Loads the filter rules for the project and applies them...
        /// </summary>
        private void ApplyFilterRules()
        {
            List<ItemNode> nodes = new List<ItemNode>();

            // When the rules can't be loaded, the log goes to the output file if one is set, the
            // exit code is set, and the window closes only when AutoClose is on; the project is
            // left unfiltered.
            if (!m_FilterListParser.TryLoadRules(m_Domain.Project))
            {
                if (Outputfile != string.Empty)
                {
                    try
                    {
                        Dialogs.WriteLogFile(true, true, true, Outputfile, Title);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ResourceStrings.Get(3216) + ex.Message);
                    }
                }

                AppInfo.ExitCode = IntConstants.Get(1180);
                if (AutoClose)
                {
                    Close();
                }
                return;
            }

            // Rules are applied to the project root node only, as a one-element list.
            nodes.Add(m_Domain.Project.RootNode);
            m_Domain.ApplyRules(nodes);
        } //end ApplyFilterRules

        /// <summary>
        /// Jumps straight to the given page...
        /// </summary>
        private void GoToStep(WizardStep step)
        {
            m_CurrentTask = step;
            UpdateVisibleTask((UIElement)m_Pages[m_CurrentTask]);
            UpdateNavigationButtons();
        } //end GoToStep

        /// <summary>
        /// Asks the user whether to close while the processing is running
        /// </summary>
        private MessageBoxResult AskUser()
        {
            string message = ResourceStrings.Get(4985);
            string caption = ResourceStrings.Get(5108);
            MessageBoxButton buttons = MessageBoxButton.YesNo;
            MessageBoxImage icon = MessageBoxImage.Question;
            MessageBoxResult defaultResult = MessageBoxResult.No;

            return System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, message, caption, buttons, icon, defaultResult);
        } //end AskUser

        /// <summary>
        /// Saves the recent files and closes the domain...
        /// </summary>
        private void Cleanup()
        {
            try
            {
                // Recent files are saved before the domain is closed; a failure in either is
                // logged and does not stop the window from closing.
                m_Installer.Close();
                m_Domain.Close();
            }
            catch (Exception ex)
            {
                Dialogs.LogEvent(new ErrorInfo(Text.Translate(ResourceStrings.Get(5133)) + Text.Sanitize(ex.Message), ErrorInfo.Level.Error));
            }
        } //end Cleanup

        /// <summary>
        /// Validates the current page and moves on to the next one...
        /// </summary>
        private void TaskPageNavigation()
        {
            if (ValidateCurrentStep())
            {
                AdvanceStep();
                UpdateVisibleTask((UIElement)m_Pages[m_CurrentTask]);
                UpdateNavigationButtons();
            }
        } //end TaskPageNavigation

        private void AdvanceStep()
        {
            switch (m_CurrentTask)
            {
                case WizardStep.Start:
                    m_CurrentTask = WizardStep.Configure;
                    return;
                case WizardStep.Configure:
                    m_CurrentTask = WizardStep.Options;
                    return;
                case WizardStep.Options:
                    if (AppInfo.Settings.GeneralOptions.ShowReviewPage)
                    {
                        m_CurrentTask = WizardStep.Review;
                        return;
                    }
                    m_CurrentTask = WizardStep.Finish;
                    return;
                case WizardStep.Review:
                    m_CurrentTask = WizardStep.Finish;
                    return;
                // Moving forward from Finish starts over, the same as going back from Finish.
                case WizardStep.Finish:
                    m_Domain.Reset();
                    m_CurrentTask = WizardStep.Start;
                    return;
                default:
                    throw new Exception(ResourceStrings.Get(5152));
            }
        } //end AdvanceStep

        /// <summary>
        /// Each step's check runs before the step changes, so the work for a page (loading the
        /// file, running the domain, applying rules) happens when leaving it.
        /// </summary>
        private bool ValidateCurrentStep()
        {
            switch (m_CurrentTask)
            {
                case WizardStep.Start:
                    return m_Domain.LoadFile(m_VCXScreen.VCXFile);
                case WizardStep.Configure:
                    m_Domain.Options.SelectedName = m_DataScreen.SelectedName;
                    m_Domain.Options.SelectedIndex = m_DataScreen.SelectedIndex;
                    m_Domain.Options.SelectedMode = m_DataScreen.SelectedMode;
                    // Processing always starts at a fixed start index, whatever the data page
                    // shows.
                    m_Domain.Options.StartIndex = IntConstants.Get(1224);
                    return m_Domain.Run(m_Debug, m_Interactive);
                case WizardStep.Options:
                    return ValidateOptions(m_CurrentTask);
                case WizardStep.Review:
                    return ValidateOptions(m_CurrentTask);
                case WizardStep.Finish:
                    m_VCXScreen.FileTextBox.Text = m_Domain.CurrentFile;
                    return true;
                default:
                    throw new Exception(ResourceStrings.Get(5207));
            }
        } //end ValidateCurrentStep

        private bool ValidateOptions(WizardStep step)
        {
            // Rules are applied on the last page before Finish only: the Review page when it is
            // shown, otherwise the Options page. When the review page is on, leaving Options just
            // returns true so the rules are not applied twice.
            if (step == WizardStep.Review || !AppInfo.Settings.GeneralOptions.ShowReviewPage && step == WizardStep.Options)
            {
                // A null rule selection logs an error and keeps the wizard on the current page.
                if (m_OptionsScreen.SelectedRules != null)
                {
                    m_Domain.ApplyRules(m_OptionsScreen.SelectedRules);
                    return true;
                }

                Dialogs.LogEvent(new ErrorInfo(Text.Translate(ResourceStrings.Get(5310)), ErrorInfo.Level.Error));
                return false;
            }
            return true;
        } //end ValidateOptions

        /// <summary>
        /// Registers the page of every step...
        /// </summary>
        private void RegisterPages()
        {
            m_Pages = new Hashtable();
            m_Pages.Add(WizardStep.Start, m_VCXScreen);
            m_Pages.Add(WizardStep.Configure, m_DataScreen);
            m_Pages.Add(WizardStep.Options, m_OptionsScreen);
            m_Pages.Add(WizardStep.Review, m_WarningScreen);
            m_Pages.Add(WizardStep.Finish, m_CompleteScreen);
        } //end RegisterPages

        /// <summary>
        /// Enables the back and next buttons for the current page...
        /// </summary>
        public void UpdateNavigationButtons()
        {
            switch (m_CurrentTask)
            {
                case WizardStep.Start:
                    // Guards the call made from the constructor before the pages exist; Back is
                    // always off on the first page.
                    if (m_VCXScreen != null)
                    {
                        nextButton.IsEnabled = m_VCXScreen.IsFileValid;
                        if (nextButton.IsEnabled)
                        {
                            nextButton.Focus();
                        }
                    }
                    else
                    {
                        nextButton.IsEnabled = false;
                    }
                    backButton.IsEnabled = false;
                    return;
                case WizardStep.Configure:
                    // With the custom mode selected, Next is enabled only when the data page
                    // reports valid input; other modes always allow Next.
                    if (m_DataScreen.ModeComboBox.SelectedItem.Equals(m_DataScreen.CustomItem))
                    {
                        if (m_DataScreen.HasValidInput)
                        {
                            nextButton.IsEnabled = true;
                        }
                        else
                        {
                            nextButton.IsEnabled = false;
                        }
                    }
                    else
                    {
                        nextButton.IsEnabled = true;
                    }
                    backButton.IsEnabled = true;
                    return;
                case WizardStep.Options:
                    nextButton.IsEnabled = true;
                    backButton.IsEnabled = true;
                    return;
                case WizardStep.Finish:
                    nextButton.IsEnabled = true;
                    backButton.IsEnabled = true;
                    return;
                case WizardStep.Review:
                    nextButton.IsEnabled = true;
                    backButton.IsEnabled = true;
                    return;
                default:
                    throw new Exception(ResourceStrings.Get(5329));
            }
        } //end UpdateNavigationButtons

        private void StartStatusTimer()
        {
            m_Timer = new DispatcherTimer();
            // The status text and event counts are refreshed once a second rather than on each
            // logged event.
            m_Timer.Interval = new TimeSpan(0, 0, 0, 1, 0);
            m_Timer.Tick += new EventHandler(statusUpdateTimer_Tick);
            m_Timer.Start();
        } //end StartStatusTimer

        /// <summary>
        /// Creates the pages of the wizard...
        /// </summary>
        private void CreatePanels()
        {
            // Create the warning screen
            m_WarningScreen = new WarningView();
            m_WarningScreen.Visibility = Visibility.Hidden;
            int nIndex = pageHost.Children.Add(m_WarningScreen);

            // Create the vcx screen
            m_VCXScreen = new VcxPanel();
            m_VCXScreen.Visibility = Visibility.Hidden;
            nIndex = pageHost.Children.Add(m_VCXScreen);
            m_CurrentScreen = m_VCXScreen;

            // Create the data screen...
            m_DataScreen = new DataPanel(m_Domain);
            m_DataScreen.Visibility = Visibility.Hidden;
            nIndex = pageHost.Children.Add(m_DataScreen);

            // Create the options screen...
            m_OptionsScreen = new OptionsPanel(m_Domain);
            m_OptionsScreen.Visibility = Visibility.Hidden;
            nIndex = pageHost.Children.Add(m_OptionsScreen);

            // Create the complete screen...
            m_CompleteScreen = new CompletePanel(m_Domain);
            m_CompleteScreen.Visibility = Visibility.Hidden;
            nIndex = pageHost.Children.Add(m_CompleteScreen);
        } //end CreatePanels

        /// <summary>
        /// Shows the given page and hides all others...
        /// </summary>
        private void UpdateVisibleTask(UIElement screen)
        {
            // All pages stay in pageHost; switching hides every child and then shows only the one
            // registered for the step.
            m_CurrentScreen = screen;

            foreach (UIElement child in pageHost.Children)
            {
                child.Visibility = Visibility.Hidden;
            }

            foreach (UIElement child in pageHost.Children)
            {
                if (child.Equals(screen))
                {
                    child.Visibility = Visibility.Visible;

                    if (child is VcxPanel)
                    {
                        m_StatusMessage = ((VcxPanel)child).StatusText;
                    }
                    if (child is OptionsPanel)
                    {
                        m_StatusMessage = ((OptionsPanel)child).StatusText;
                    }
                    if (child is DataPanel)
                    {
                        m_StatusMessage = ((DataPanel)child).StatusText;
                    }
                    if (child is CompletePanel)
                    {
                        m_StatusMessage = ((CompletePanel)child).StatusMessage;
                    }
                }
            }
        } //end UpdateVisibleTask

        private void ConnectPanelEvents()
        {
            m_CompleteScreen.NextViewEvent += new NextViewEventHandler(TaskPageNavigation);
            m_DataScreen.NextCallback = new PageCompletedHandler(TaskPageNavigation);
        } //end ConnectPanelEvents

        private void updateStatusBar()
        {
            foreach (UIElement child in pageHost.Children)
            {
                if (child.Equals(m_CurrentScreen))
                {
                    if (child is VcxPanel)
                    {
                        m_StatusMessage = ((VcxPanel)child).StatusText;
                    }
                    if (child is OptionsPanel)
                    {
                        m_StatusMessage = ((OptionsPanel)child).StatusText;
                    }
                    if (child is DataPanel)
                    {
                        m_StatusMessage = ((DataPanel)child).StatusText;
                    }
                    if (child is CompletePanel)
                    {
                        m_StatusMessage = ((CompletePanel)child).StatusMessage;
                    }
                    // The warning page has no status text, so the status bar is cleared while it
                    // is shown.
                    if (child is WarningView)
                    {
                        m_StatusMessage = string.Empty;
                    }
                }
            }

            statusText.Text = m_StatusMessage;
        } //end updateStatusBar

        private void updateStatusIconAndTextCount()
        {
            errorCountText.Text = Dialogs.ErrorCount.ToString();
            warningCountText.Text = Dialogs.WarningCount.ToString();
            infoCountText.Text = Dialogs.InfoCount.ToString();
        } //end updateStatusIconAndTextCount

        /// <summary>
        /// Opens the given vcx file and moves on to the next page
        /// </summary>
        public void OpenFile(string fileName)
        {
            try
            {
                changeVCXFormQuery(fileName, true);
            }
            catch (Exception ex)
            {
                throw new Exception(ResourceStrings.Get(5418) + ex.Message);
            }
        } //end OpenFile

        private static string Localized(int id)
        {
            return AppInfo.ResourceStrings.GetString(ResourceStrings.Get(id));
        }

        public ProgramDomain Domain
        {
            get { return m_Domain; }
        }

        public string StatusMessage
        {
            set { m_StatusMessage = value; }
        }

        public bool Shutdown
        {
            get { return m_Shutdown; }
            set { m_Shutdown = value; }
        }

        public string Outputfile
        {
            get { return m_Outputfile; }
            set { m_Outputfile = value; }
        }

        public bool Debug
        {
            get { return m_Debug; }
        }

        public bool AutoScan
        {
            get
            {
                // Automatic scanning is turned off when running from the command line, whatever
                // the setting says.
                if (!m_Interactive)
                {
                    return false;
                }
                return AppInfo.Settings.GeneralOptions.AutoScan;
            }
        }

        public bool AutoClose
        {
            get { return AppInfo.Settings.GeneralOptions.AutoClose; }
        }

        public string VCXFileName
        {
            set
            {
                m_VCXScreen.VCXFile = value;
                // An empty or null file clears the path text; otherwise the path is shown with its
                // label.
                if (string.IsNullOrEmpty(m_VCXScreen.VCXFile))
                {
                    vcxPathText.Text = string.Empty;
                    return;
                }
                vcxPathText.Text = Localized(5526) + ResourceStrings.Get(3763) + m_VCXScreen.VCXFile;
            }
        }

        public TargetInfo Target
        {
            set
            {
                if (string.IsNullOrEmpty(m_VCXScreen.VCXFile))
                {
                    vcxPathText.Text = string.Empty;
                }
                else
                {
                    vcxPathText.Text = Localized(5526) + ResourceStrings.Get(3763) + m_VCXScreen.VCXFile + Environment.NewLine;
                }

                // A null target leaves only the file path line; the details are added only for a
                // known target.
                if (value != null)
                {
                    vcxPathText.Text += Localized(5563);
                    vcxPathText.Text += Environment.NewLine;
                    vcxPathText.Text += Localized(5600) + ResourceStrings.Get(3763) + value.Name;
                    vcxPathText.Text += ResourceStrings.Get(5637);
                    vcxPathText.Text += Localized(5642) + ResourceStrings.Get(3763) + value.Identifier;
                    vcxPathText.Text += ResourceStrings.Get(5637);
                    vcxPathText.Text += Localized(5679) + ResourceStrings.Get(3763) + value.Version;
                    vcxPathText.Text += ResourceStrings.Get(5637);
                    vcxPathText.Text += Localized(5716) + ResourceStrings.Get(3763) + value.Connection.Kind.ToString();

                    // Address and parameter lines are added only for Ethernet and Serial
                    // connections.
                    if (value.Connection.Kind != ConnectionInfo.InterfaceKind.None)
                    {
                        vcxPathText.Text += ResourceStrings.Get(5637);

                        switch (value.Connection.Kind)
                        {
                            case ConnectionInfo.InterfaceKind.Ethernet:
                                vcxPathText.Text += Localized(1323) + ResourceStrings.Get(3763) + value.Connection.Address;
                                vcxPathText.Text += ResourceStrings.Get(5637);
                                vcxPathText.Text += Localized(5753) + ResourceStrings.Get(3763) + value.Connection.Parameter;
                                break;
                            case ConnectionInfo.InterfaceKind.Serial:
                                vcxPathText.Text += Localized(5790) + ResourceStrings.Get(3763) + value.Connection.Address;
                                vcxPathText.Text += ResourceStrings.Get(5637);
                                vcxPathText.Text += Localized(5827) + ResourceStrings.Get(3763) + value.Connection.Parameter;
                                break;
                        }
                    }

                    vcxPathText.Visibility = Visibility.Visible;
                }
            }
        }

        private enum FileKind
        {
            None,
            ProjectFile,
            DataFile,
            Unsupported,
        }

        private delegate void RunAction();

        /// <summary>
        /// Step order matters: going back subtracts one from the current step, so Review must stay
        /// between Options and Finish.
        /// </summary>
        private enum WizardStep
        {
            Start,
            Configure,
            Options,
            Review,
            Finish,
        }

        private delegate void CleanupAction();
        #endregion
    }
}
