using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Printing;
using System.Threading;
using GalbeVan;
using PrintUtils;
using RendaNia.EventReporting;
using EventDefinitionManager = RendaNia.EventDefinitionManager;

namespace DCT
{
    /// <summary>
    /// The views of the drives: WindowManager holds the DriveWindows of each drive, and the
    /// drive commands of the main window open their views through it.
    /// </summary>
    public class WindowManager
    {
        public WindowManager()
        {
            DriveWindows = new Dictionary<Drive, DriveWindows>();
        }

        public Dictionary<Drive, DriveWindows> DriveWindows { get; private set; }
    }

    public partial class MainWindow
    {
        private WindowManager m_windowManager = new WindowManager();

        public WindowManager WindowManager
        {
            get { return m_windowManager; }
        }

        private DriveWindows CurrentDriveWindows
        {
            get
            {
                Drive drive = GetCurrentDrive();
                DriveWindows windows = null;
                if (drive != null)
                {
                    m_windowManager.DriveWindows.TryGetValue(drive, out windows);
                }
                return windows;
            }
        }

        private DriveStatusTimer m_driveStatusTimer;
        private StatusBar m_statusBar;

        partial void InitializeViews()
        {
            m_statusBar = new StatusBar();
            StatusBarPlace.Content = m_statusBar;

            // The motor status of the online drives is polled for as long as the window is open.
            m_driveStatusTimer = new DriveStatusTimer(DriveManager);
            m_driveStatusTimer.Start(this);
            Closed += delegate (object sender, EventArgs e) { m_driveStatusTimer.Stop(); };

            CommandBindings.Add(new CommandBinding(NewDriveCmd, (s, e) => CreateNewDrive()));
            CommandBindings.Add(new CommandBinding(CommunicationSettingsCmd, (s, e) => CreateCommunication(GetCurrentDrive(), false, this), HasDrive));
            CommandBindings.Add(new CommandBinding(ParameterBrowserCmd, (s, e) => OpenView("PBV6", () => CurrentDriveWindows.CreateParameterBrowserView()), HasDrive));
            CommandBindings.Add(new CommandBinding(UserSetCmd, (s, e) => OpenView("PBV6", CreateUserSet), HasDrive));
            CommandBindings.Add(new CommandBinding(MonitorCmd, (s, e) => OpenView("MONITOR1", () => CurrentDriveWindows.CreateMonitorView(false)), HasDrive));
            CommandBindings.Add(new CommandBinding(FaultDiagnosticsCmd, (s, e) => OpenView("FDV2", () => CurrentDriveWindows.CreateFaultDiagnosticsView()), HasDrive));
            CommandBindings.Add(new CommandBinding(DataloggerCmd, (s, e) => CurrentDriveWindows.CreateDataloggerView(null), HasDrive));
            CommandBindings.Add(new CommandBinding(LLPCmd, (s, e) => CurrentDriveWindows.CreateLLPView(GetCurrentDrive()), HasDrive));
            CommandBindings.Add(new CommandBinding(CompareCmd, (s, e) => OpenView("COMP1", () => CurrentDriveWindows.CreateParameterCompareView()), HasDrive));
            CommandBindings.Add(new CommandBinding(OperatingBarCmd, (s, e) => CurrentDriveWindows.ToggleOperatingBar(), HasDrive));
            CommandBindings.Add(new CommandBinding(DriveInfoCmd, (s, e) => ShowDriveInfo(), HasDrive));
            CommandBindings.Add(new CommandBinding(ServiceInfoCmd, (s, e) => ShowServiceInfo(), HasDrive));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, CopyCmd_Executed, CopyCmd_CanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, PasteCmd_Executed, PasteCmd_CanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, UndoCmd_Executed, UndoCmd_CanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Find, FindCmd_Executed, FindCmd_CanExecute));
            // Each view is its own focus scope, so the menu and the tool bar reach the views' save
            // and print through these bindings, for the view on the selected drive's tab.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, SaveCmd_Executed, SaveCmd_CanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, SaveAsCmd_Executed, SaveCmd_CanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, PrintCmd_Executed, PrintCmd_CanExecute));

            // The fault diagnostics option counts from the start, not only after Apply.
            ApplyFaultDiagnosticsSettings();
        }

        /// <summary>
        /// The view on the selected tab of the selected drive.
        /// </summary>
        private LiveUserControlBase CurrentView
        {
            get
            {
                DriveWindows windows = CurrentDriveWindows;
                return windows != null ? windows.GetSelectedView() : null;
            }
        }

        /// <summary>
        /// The file of the items copied last; paste hands it to the view pasted into.
        /// </summary>
        private string m_copiedItemsFile = string.Empty;

        private void CopyCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            m_copiedItemsFile = ((ICopyPasteable)CurrentView).CopySelectedItems();
        }

        private void CopyCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CurrentView is ICopyPasteable;
        }

        private void PasteCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((ICopyPasteable)CurrentView).PasteItems(m_copiedItemsFile);
        }

        private void PasteCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ICopyPasteable view = CurrentView as ICopyPasteable;
            e.CanExecute = view != null && !string.IsNullOrEmpty(m_copiedItemsFile) && view.PasteCanExecute();
        }

        private void UndoCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((ICopyPasteable)CurrentView).UndoExecute();
        }

        private void UndoCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ICopyPasteable view = CurrentView as ICopyPasteable;
            e.CanExecute = view != null && view.UndoCanExecute();
        }

        /// <summary>
        /// Find moves the focus to the search box of the parameter browser or fault diagnostics.
        /// </summary>
        private void FindCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (CurrentView is ParameterBrowserView)
            {
                ((ParameterBrowserView)CurrentView).textFind.Focus();
            }
            else if (CurrentView is FaultDiagnosticsView)
            {
                ((FaultDiagnosticsView)CurrentView).textFind.Focus();
            }
        }

        private void FindCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CurrentView is ParameterBrowserView || CurrentView is FaultDiagnosticsView;
        }

        private void SaveCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExecuteSave(CurrentView);
        }

        private void SaveAsCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExecuteSaveAs(CurrentView);
        }

        private void SaveCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanSaveAsExecute(CurrentView);
        }

        private void PrintCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExecutePrint(CurrentView);
        }

        private void PrintCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanPrintExecute(CurrentView);
        }

        /// <summary>
        /// Opens a view of the selected drive; a view that can't be made (a hidden value it lacks)
        /// is reported as the event the definition names, and the other views stay open.
        /// </summary>
        private void OpenView(string definitionId, Action open)
        {
            try
            {
                open();
            }
            catch (Exception err)
            {
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText(definitionId) + EventDefinitionManager.FormatException(err.Message), GetCurrentDrive().DriveName, DCTEvent.EventType.ERROR));
            }
        }

        private void HasDrive(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CurrentDriveWindows != null;
        }

        partial void CreateDriveWindows(Drive drive, TabItem sideTab)
        {
            DockPanel driveDockPanel = (DockPanel)sideTab.Content;
            TabControl driveTabs = (TabControl)driveDockPanel.Children[0];
            m_windowManager.DriveWindows[drive] = new DriveWindows(drive, driveTabs, driveDockPanel, (TabItemWithClose)sideTab);
        }

        partial void RemoveDriveWindows(Drive drive)
        {
            DriveWindows windows;
            if (m_windowManager.DriveWindows.TryGetValue(drive, out windows))
            {
                windows.CleanUp();
                m_windowManager.DriveWindows.Remove(drive);
            }
        }

        partial void GetDriveOnline(Drive drive, ref bool online)
        {
            online = drive.IsOnline;
        }

        /// <summary>
        /// A parameter or user set file opens in the parameter browser, a fault file in fault
        /// diagnostics.
        /// </summary>
        partial void ShowOpenedFile(Drive drive, string extension)
        {
            DriveWindows windows = m_windowManager.DriveWindows[drive];
            if (extension == ".dfd")
            {
                windows.CreateFaultDiagnosticsView();
            }
            else
            {
                windows.CreateParameterBrowserView();
            }
        }

        /// <summary>
        /// A monitor file (.dmd) opens in a monitor view of the selected drive, a data logger file
        /// (.vdl) in the data logger file viewer of a drive of its own. The files of a .dct or
        /// .dsd archive open each as its kind does; a drive read from one is saved to a file of
        /// its own.
        /// </summary>
        partial void OpenViewFile(string path, ref bool handled)
        {
            string extension = Path.GetExtension(path).ToLowerInvariant();
            if (extension == ".dmd" && CurrentDriveWindows != null)
            {
                CurrentDriveWindows.CreateMonitorView(path);
                handled = true;
            }
            else if (extension == ".vdl")
            {
                Drive drive = new Drive(DriveProperties.DriveType.File);
                drive.DriveName = Path.GetFileNameWithoutExtension(path);
                drive.DriveProperties.FilePath = path;
                AddDrive(drive);
                m_windowManager.DriveWindows[drive].CreateDataloggerViewFromFile(path);
                handled = true;
            }
            else if (DriveFileOpener.IsArchive(path))
            {
                foreach (string file in DriveFileOpener.ExtractArchive(path))
                {
                    if (DriveFileOpener.IsDriveFile(file))
                    {
                        Drive drive = DriveFileOpener.Open(file);
                        drive.DriveProperties.FilePath = null;
                        AddDrive(drive);
                        ShowOpenedFile(drive, Path.GetExtension(file).ToLowerInvariant());
                    }
                    else
                    {
                        bool opened = false;
                        OpenViewFile(file, ref opened);
                    }
                }
                handled = true;
            }
        }

        /// <summary>
        /// Each unsaved drive is saved through its view; a drive leaves UnsavedItems as its save
        /// starts, and the save that finishes last closes the window.
        /// </summary>
        partial void SaveUnsavedItems()
        {
            foreach (DriveWindows windows in new List<DriveWindows>(m_windowManager.DriveWindows.Values))
            {
                if (!windows.TheDrive.DriveProperties.FileModified)
                {
                    continue;
                }
                LiveUserControlBase view = (LiveUserControlBase)windows.ParameterBrowser ?? (LiveUserControlBase)windows.UserSet ?? windows.FaultDiagnostics;
                if (view == null && windows.Monitors.Count > 0)
                {
                    view = windows.Monitors[0];
                }
                if (view != null)
                {
                    ExecuteSave(view);
                }
            }
        }

        /// <summary>
        /// The options just applied in DCTSettingsDialog reach every open view.
        /// </summary>
        partial void ApplySettingsToViews()
        {
            foreach (DriveWindows windows in m_windowManager.DriveWindows.Values)
            {
                foreach (LiveUserControlBase view in windows.DriveViews)
                {
                    if (view is ParameterBrowserView)
                    {
                        ((ParameterBrowserView)view).UpdateApplicationSettings();
                        ((ParameterBrowserView)view).UpdateParameterValueSettings();
                    }
                    else if (view is FaultDiagnosticsView)
                    {
                        ((FaultDiagnosticsView)view).UpdateApplicationSettings();
                    }
                    else if (view is MonitorView)
                    {
                        ((MonitorView)view).ApplyMonitorSettings();
                    }
                    else if (view is global::App.Drives.MultiMonitorPanel)
                    {
                        ((global::App.Drives.MultiMonitorPanel)view).ApplyRendererOptions();
                    }
                }
            }
            ApplyFaultDiagnosticsSettings();
        }

        partial void CurrentDriveChanged(Drive drive)
        {
            m_statusBar.StatusDrive = drive;
        }

        partial void StartOnline()
        {
            CreateNewDrive();
        }

        #region Drives

        /// <summary>
        /// A new drive: its communication settings are asked for, then it goes online.
        /// </summary>
        public void CreateNewDrive()
        {
            CreateCommunication(new Drive(DriveProperties.DriveType.Normal, global::App.Drives.AppSettings.CommunicationTimeout), true, this);
        }

        /// <summary>
        /// Shows the communication settings of a drive; a new drive (and the drives chosen with it)
        /// is added to the workspace and goes online.
        /// </summary>
        public void CreateCommunication(Drive drive, bool createNewDrive, Window owner)
        {
            CommunicationSettingsDialog dialog = new CommunicationSettingsDialog(drive, createNewDrive);
            dialog.Owner = owner;
            if (dialog.ShowDialog() == true)
            {
                Drive selected = dialog.GetSelectedDrive();
                if (dialog.IsNewDrive())
                {
                    AddDrive(selected);
                }
                EnterOnline(selected, owner);
                foreach (Drive additional in dialog.GetAdditionalDrives())
                {
                    AddDrive(additional);
                    EnterOnline(additional, owner);
                }
            }
        }

        /// <summary>
        /// Connects a drive and opens its parameter browser.
        /// </summary>
        public void EnterOnline(Drive drive, object sender)
        {
            // TryConnect closes what it opened and stores why the drive could not be reached.
            if (!drive.TryConnect())
            {
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("COMM1"), drive.DriveName, DCTEvent.EventType.ERROR));
                return;
            }
            DriveWindows windows;
            if (drive.IsOnline && m_windowManager.DriveWindows.TryGetValue(drive, out windows) && windows.ParameterBrowser == null)
            {
                windows.CreateParameterBrowserView();
            }
        }

        /// <summary>
        /// A new, empty user set for the target of the selected drive, shown in its own parameter
        /// browser.
        /// </summary>
        private void CreateUserSet()
        {
            Drive userSet = new Drive(DriveProperties.DriveType.USERSET);
            userSet.CommunicationSettings.Info = GetCurrentDrive().CommunicationSettings.Info;
            AddDrive(userSet);
            m_windowManager.DriveWindows[userSet].CreateParameterBrowserView();
        }

        private void ShowDriveInfo()
        {
            try
            {
                InfoBox box = new InfoBox(GetCurrentDrive());
                box.Owner = this;
                box.ShowDialog();
            }
            catch (Exception err)
            {
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("INFO1") + EventDefinitionManager.FormatException(err.Message), DCTEvent.EventType.ERROR));
            }
        }

        private void ShowServiceInfo()
        {
            try
            {
                ServiceInfoView view = new ServiceInfoView(string.Empty, App.GetVersion(), GetCurrentDrive());
                view.Owner = this;
                view.ShowDialog();
            }
            catch (Exception err)
            {
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("SERVICEINFO1") + EventDefinitionManager.FormatException(err.Message), DCTEvent.EventType.ERROR));
            }
        }

        #endregion


        #region Commands of the views

        /// <summary>
        /// Set from the fault diagnostics option: the status bar opens fault diagnostics when a
        /// fault comes.
        /// </summary>
        public bool ShowFaultDiagnosticsWindow { get; private set; }

        public void ApplyFaultDiagnosticsSettings()
        {
            ShowFaultDiagnosticsWindow = App.Options.FaultOptions.OpenAutomatically;
            foreach (DriveWindows windows in m_windowManager.DriveWindows.Values)
            {
                if (windows.FaultDiagnostics != null)
                {
                    windows.FaultDiagnostics.UpdateFaultDiagnosticsSettings();
                }
            }
        }

        /// <summary>
        /// Parameter browsers, user sets, fault diagnostics and stopped monitors can be saved.
        /// </summary>
        public bool CanSaveAsExecute(LiveUserControlBase view)
        {
            if (view is ParameterBrowserView || view is FaultDiagnosticsView)
            {
                return true;
            }
            if (view is MonitorView)
            {
                return ((MonitorView)view).SaveDMDCanExecute();
            }
            return false;
        }

        /// <summary>
        /// Saves to the file the drive came from; a drive without one is saved as.
        /// </summary>
        public void ExecuteSave(LiveUserControlBase view)
        {
            try
            {
                Drive drive = GetViewDrive(view);
                string path = drive.DriveProperties.FilePath;
                SaveAs.Type type = SaveAs.Type.UNDEFINED;
                if (!string.IsNullOrEmpty(path))
                {
                    type = GetSaveType(view, Path.GetExtension(path));
                }
                if (type == SaveAs.Type.UNDEFINED || drive.DriveProperties.ReadOnly)
                {
                    ExecuteSaveAs(view);
                    return;
                }
                SaveView(view, drive, type, path);
            }
            catch (Exception err)
            {
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("MAIN10") + EventDefinitionManager.FormatException(err.Message), DCTEvent.EventType.ERROR));
            }
        }

        /// <summary>
        /// Asks for a file; its extension picks the kind: the view's own format or CSV.
        /// </summary>
        public void ExecuteSaveAs(LiveUserControlBase view)
        {
            Drive drive = GetViewDrive(view);
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            if (view is MonitorView)
            {
                dlg.Filter = "Monitor file (.dmd)|*.dmd|CSV (.csv)|*.csv";
            }
            else if (view is FaultDiagnosticsView)
            {
                dlg.Filter = "Fault file (.dfd)|*.dfd|CSV (.csv)|*.csv";
            }
            else if (view is ParameterBrowserView && ((ParameterBrowserView)view).Type == ParameterBrowserView.WindowType.UserSet)
            {
                dlg.Filter = "User set (.par)|*.par|CSV (.csv)|*.csv";
            }
            else
            {
                dlg.Filter = "Parameter file (.dpd)|*.dpd|CSV (.csv)|*.csv";
            }
            dlg.FileName = drive.DriveName;
            if (dlg.ShowDialog(this) != true)
            {
                return;
            }
            try
            {
                SaveView(view, drive, GetSaveType(view, Path.GetExtension(dlg.FileName)), dlg.FileName);
            }
            catch (Exception err)
            {
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("MAIN10") + EventDefinitionManager.FormatException(err.Message), DCTEvent.EventType.ERROR));
            }
        }

        private static Drive GetViewDrive(LiveUserControlBase view)
        {
            MainWindow main = (MainWindow)Application.Current.MainWindow;
            foreach (DriveWindows windows in main.WindowManager.DriveWindows.Values)
            {
                if (windows.DriveViews.Contains(view))
                {
                    return windows.TheDrive;
                }
            }
            return main.GetCurrentDrive();
        }

        private static SaveAs.Type GetSaveType(LiveUserControlBase view, string extension)
        {
            bool csv = extension.ToLowerInvariant() == ".csv";
            if (view is MonitorView)
            {
                return csv ? SaveAs.Type.MONITOR_CSV : SaveAs.Type.MONITOR_DMD;
            }
            if (view is FaultDiagnosticsView)
            {
                return csv ? SaveAs.Type.FAULT_CSV : SaveAs.Type.FAULT_DFD;
            }
            if (view is ParameterBrowserView && ((ParameterBrowserView)view).Type == ParameterBrowserView.WindowType.UserSet)
            {
                return csv ? SaveAs.Type.USER_SET_CSV : SaveAs.Type.USER_SET_PAR;
            }
            if (view is ParameterBrowserView)
            {
                return csv ? SaveAs.Type.PARAM_CSV : SaveAs.Type.PARAM_DPD;
            }
            return SaveAs.Type.UNDEFINED;
        }

        /// <summary>
        /// A monitor writes its own file; the other views write the drive's tree (the fault tree
        /// for fault files) through SaveAs, on a thread of its own. The drive leaves UnsavedItems
        /// as its save starts, so while the window closes the last save to finish (SaveAs) closes
        /// it. When the file is written the drive is no longer modified; after a failure, which
        /// SaveAs reports, the drive stays modified.
        /// </summary>
        private void SaveView(LiveUserControlBase view, Drive drive, SaveAs.Type type, string path)
        {
            UnsavedItems.Remove(drive.DriveName);

            if (view is MonitorView)
            {
                ((MonitorView)view).SaveMonitorFilePath = path;
                ((MonitorView)view).SaveMonitorFile(type);
                SaveDone(drive, path, true);
                if (MainIsClosing && UnsavedItems.Count == 0)
                {
                    UnsavedItemsHandled = true;
                    Close();
                }
                return;
            }

            ItemGroup root = (type == SaveAs.Type.FAULT_DFD || type == SaveAs.Type.FAULT_CSV) ? drive.FaultGroup : drive.RootGroup;
            SaveAs saveAs = new SaveAs(this, type, drive.CommunicationSettings.Info, path, root,
                drive.ConvPairTableStorage, drive.SDTFormatManager, App.GetVersion());
            Thread saveThread = new Thread(new ThreadStart(saveAs.Save));
            saveAs.SaveReadyEvent += delegate ()
            {
                Dispatcher.BeginInvoke(new Action(delegate () { SaveDone(drive, path, saveAs.Saved); }));
            };
            Cursor = Cursors.Wait;
            saveThread.IsBackground = false;
            saveThread.Start();
        }

        private void SaveDone(Drive drive, string path, bool saved)
        {
            Cursor = Cursors.Arrow;
            if (saved)
            {
                drive.DriveProperties.FilePath = path;
                drive.DriveProperties.FileModified = false;
            }
        }

        /// <summary>
        /// Monitors, multi-monitoring, LLP views, parameter browsers and fault diagnostics can be printed.
        /// </summary>
        public bool CanPrintExecute(LiveUserControlBase view)
        {
            return view is MonitorView || view is global::App.Drives.MultiMonitorPanel || view is DCT.LLP.LLPView || view is ParameterBrowserView || view is FaultDiagnosticsView;
        }

        /// <summary>
        /// Asks for a comment and a printer, lets the view fill the pages of its template into an
        /// XPS document and shows it in the print preview.
        /// </summary>
        public void ExecutePrint(LiveUserControlBase view)
        {
            try
            {
                Drive drive = GetViewDrive(view);
                CommentView commentView = new CommentView(App.Language.GetValueFromLanguageFileByID("lang_text_dct_monitor_0069"),
                    App.Language.GetValueFromLanguageFileByID("lang_text_dct_0312"), string.Empty,
                    App.Language.GetValueFromLanguageFileByID("lang_text_dct_0146"), App.Language.GetValueFromLanguageFileByID("lang_text_dct_0276"),
                    App.Language.GetValueFromLanguageFileByID("lang_text_dct_0147"));
                commentView.Owner = this;
                commentView.ShowDialog();
                if (commentView.Result == CommentView.CommentResult.UNDEFINED)
                {
                    return;
                }
                string comment = commentView.Result == CommentView.CommentResult.COMMENT ? commentView.Comment : string.Empty;

                PrintDialog printDialog = new PrintDialog();
                if (printDialog.ShowDialog() != true)
                {
                    return;
                }
                PrintQueue printQueue = printDialog.PrintQueue;
                printQueue.UserPrintTicket = printDialog.PrintTicket;

                Cursor = Cursors.Wait;
                XPS xps = new XPS(printQueue);
                string viewName = view.GetType().Name;
                string filePath = drive.DriveProperties.FilePath ?? string.Empty;

                if (view is MonitorView)
                {
                    DocumentTemplate template = new MonitorTemplate(1, 1, comment, drive.DriveName, filePath, viewName);
                    ((MonitorView)view).FillPrintData(ref printQueue, ref template, ref xps, 1, 1, comment, drive.DriveName, filePath, viewName);
                }
                else if (view is global::App.Drives.MultiMonitorPanel)
                {
                    // The panel's chart goes on a monitor page, as a monitor's diagram does.
                    DocumentTemplate template = new MonitorTemplate(1, 1, comment, drive.DriveName, filePath, viewName);
                    template.AddDiagram(((global::App.Drives.MultiMonitorPanel)view).RenderPrintImage(view.RenderSize));
                    template.FixCanvasColumns();
                    xps.AddPage(printQueue, template.PageContent);
                }
                else if (view is DCT.LLP.LLPView)
                {
                    ((DCT.LLP.LLPView)view).FillPrintData(ref printQueue, ref xps, comment, drive.DriveName, filePath, viewName);
                }
                else
                {
                    DocumentTemplate template = NewItemTemplate(view, 1, comment, drive.DriveName, filePath, viewName);
                    ItemGroup root = view is FaultDiagnosticsView ? drive.FaultGroup : drive.RootGroup;
                    PrintItems(root, ref printQueue, ref template, ref xps, view, comment, drive.DriveName, filePath, viewName);
                }

                xps.DocumentIsReady();
                XPSPreview preview = new XPSPreview(printQueue, App.Language.GetValueFromLanguageFileByID("lang_text_dct_monitor_0069"), xps.FilePath, drive.DriveName);
                preview.Owner = this;
                DriveWindows windows;
                if (m_windowManager.DriveWindows.TryGetValue(drive, out windows))
                {
                    windows.AddPrintPreviewWindow(preview);
                    preview.Closed += delegate (object sender, EventArgs e) { windows.RemovePrintPreviewWindow(preview); };
                }
                preview.Show();
            }
            catch (Exception err)
            {
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("MAIN9") + EventDefinitionManager.FormatException(err.Message), DCTEvent.EventType.ERROR));
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        private static DocumentTemplate NewItemTemplate(LiveUserControlBase view, int pageNumber, string comment, string driveName, string filePath, string viewName)
        {
            if (view is FaultDiagnosticsView)
            {
                return new FaultTemplate(pageNumber, 0, comment, driveName, filePath, viewName);
            }
            List<RendaNia.ColumnName> columns = new List<RendaNia.ColumnName>();
            foreach (Settings.ColumnOption column in App.Options.ParameterAndValueOptions.TableColumns)
            {
                if (column.Active)
                {
                    columns.Add(column.Name);
                }
            }
            return new ParameterTemplate(columns, pageNumber, 0, comment, driveName, filePath, viewName);
        }

        /// <summary>
        /// Each item of the tree goes on the page under its groups; a full page is added to the
        /// document and the item goes on a new one.
        /// </summary>
        private void PrintItems(ItemGroup root, ref PrintQueue printQueue, ref DocumentTemplate template, ref XPS xps,
            LiveUserControlBase view, string comment, string driveName, string filePath, string viewName)
        {
            List<ItemGroup> printedGroups = new List<ItemGroup>();
            List<Item> items = new List<Item>();
            CollectItems(root, items);
            int pageNumber = 1;
            foreach (Item item in items)
            {
                ItemGroup group = item.Parent as ItemGroup;
                if (!template.AddGroupLine(group, printedGroups) || !template.AddLine(item))
                {
                    template.FixCanvasColumns();
                    xps.AddPage(printQueue, template.PageContent);
                    pageNumber++;
                    template = NewItemTemplate(view, pageNumber, comment, driveName, filePath, viewName);
                    printedGroups.Clear();
                    template.AddGroupLine(group, printedGroups);
                    template.AddLine(item);
                }
            }
            template.FixCanvasColumns();
            xps.AddPage(printQueue, template.PageContent);
        }

        private static void CollectItems(ItemGroup group, List<Item> items)
        {
            if (group == null)
            {
                return;
            }
            foreach (Element child in group.Children)
            {
                if (child is Item)
                {
                    items.Add((Item)child);
                }
                else if (child is ItemGroup)
                {
                    CollectItems((ItemGroup)child, items);
                }
            }
        }

        /// <summary>
        /// A monitor continues on a new page of the same template kind.
        /// </summary>
        public void ResetTemplate(ref DocumentTemplate template, int currentPageNumber, int totalPages, string comment,
            string driveName, string filePath, string viewName)
        {
            if (template is MonitorTemplate)
            {
                template = new MonitorTemplate(currentPageNumber, totalPages, comment, driveName, filePath, viewName);
            }
            else if (template is FaultTemplate)
            {
                template = new FaultTemplate(currentPageNumber, totalPages, comment, driveName, filePath, viewName);
            }
        }

        /// <summary>
        /// The help page of a view (or of a floating window showing one).
        /// </summary>
        public Help.HelpManager.HelpPages GetHelpPage(object content, object focused)
        {
            if (content is ParameterBrowserView)
            {
                return ((ParameterBrowserView)content).Type == ParameterBrowserView.WindowType.UserSet
                    ? Help.HelpManager.HelpPages.UserSet : Help.HelpManager.HelpPages.ParameterBrowser;
            }
            if (content is FaultDiagnosticsView)
            {
                return Help.HelpManager.HelpPages.FaultDiagnostics;
            }
            if (content is MonitorView)
            {
                return Help.HelpManager.HelpPages.Monitoring;
            }
            if (content is global::App.Drives.DriveComparisonView)
            {
                return Help.HelpManager.HelpPages.Compare;
            }
            if (content is DCT.LLP.LLPView)
            {
                return Help.HelpManager.HelpPages.LLP;
            }
            return Help.HelpManager.HelpPages.MainWindow;
        }

        public void ExecuteHelp(LiveUserControlBase view)
        {
            App.Help.OpenPage(GetHelpPage(view, null));
        }

        #endregion
    }

    /// <summary>
    /// A start by a tool calling interface (the TCILoadSettings command).
    /// </summary>
    public partial class MainWindow
    {
        private string m_tciErrorMessage;

        /// <summary>
        /// Set when DCT was started with a TCI settings file.
        /// </summary>
        public bool OpenedFromTCI { get; set; }

        /// <summary>
        /// Why the TCI start could not open its drive; started from TCI, a new message is shown as
        /// the other failures are.
        /// </summary>
        public string TCIErrorMessage
        {
            get { return m_tciErrorMessage; }
            set
            {
                if (OpenedFromTCI && !string.IsNullOrEmpty(value) && value != m_tciErrorMessage)
                {
                    EventStorage.AddAndReport(new DCTEvent(value, DCTEvent.EventType.Error));
                }
                m_tciErrorMessage = value;
            }
        }
    }
}
