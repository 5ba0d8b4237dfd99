/*
 * Runs a five-step export as soon as the window loads and shows each step's progress in a bound
 * list. A background STA thread backs up data, copies the export files into a fresh temporary
 * folder and has the package built on the UI thread through the Dispatcher. It then validates the
 * package against that folder and deletes the folder. Every step moves from InProgress to
 * Completed or Failed through SetStepState, which also re-fits the list columns on the UI thread.
 * The worker thread and the UI share packagePath, tempCreationPath and currentStep. FilesExported
 * is true only when no step failed, and the email and folder buttons act only once packagePath
 * names an existing file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace App
{
    /// <summary>
    /// Interaction logic for MainWindow3.xaml
    /// </summary>
    public partial class MainWindow3 : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// All five steps are added before the window becomes its own binding source, so the Steps
        /// list has every row the first time it binds.
        /// </summary>
        public MainWindow3()
        {
            InitializeComponent();
            InitializeSteps();
            DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The order of adding sets the display order, and FindStep expects each StepId to be
        /// present here.
        /// </summary>
        private void InitializeSteps()
        {
            steps.Add(new ExportStep(StepId.Backup));
            steps.Add(new ExportStep(StepId.CollectFiles));
            steps.Add(new ExportStep(StepId.CreatePackage));
            steps.Add(new ExportStep(StepId.ValidatePackage));
            steps.Add(new ExportStep(StepId.Cleanup));
        }

        /// <summary>
        /// The export starts once the window has loaded, on its own thread set to single-threaded
        /// apartment, so the window stays responsive while the steps run.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            createPackageThread = new Thread(new ThreadStart(CreatePackageThreadProc));
            createPackageThread.SetApartmentState(ApartmentState.STA);
            createPackageThread.Start();
        }

        /// <summary>
        /// Abort raises ThreadAbortException in the worker, which CreatePackageThreadProc catches
        /// without action. Join then waits for the thread to end before the window closes.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (createPackageThread != null)
            {
                createPackageThread.Abort();
                createPackageThread.Join();
            }
        }

        /// <summary>
        /// Acts only when the package file exists. The second argument joins product name, a
        /// resource text, version, another resource text and the package file name. Any exception
        /// is shown as an error dialog instead of leaving the handler.
        /// </summary>
        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists(packagePath))
                {
                    string _bodyCreate = "";
                    MailComposer.OpenMailToApplication(_bodyCreate, AppInfo.GetProductName() + ResourceStrings.MailSubject + AppInfo.GetVersion() + ResourceStrings.MailBody + Path.GetFileName(packagePath), ResourceStrings.EMailSubject, packagePath);
                }
            }
            catch (Exception ex)
            {
                Dialogs.Show(new ErrorInfo(ex.Message, ErrorInfo.Level.Error));
            }

        }

        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(packagePath))
            {
                // Explorer's /select switch opens the containing folder with the file highlighted.
                // The quotes keep a path such as C:\My Files\a.zip as one argument.
                string argument = "/select, \"" + packagePath + "\"";
                System.Diagnostics.Process.Start("explorer.exe", argument);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Both image properties load the same icon file from the application's base directory each
        /// time they are read.
        /// </summary>
        public System.Windows.Media.ImageSource WindowIcon
        {
            get { return IconLoader.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ResourceStrings.IconFileName)); }
        }

        public System.Windows.Media.Imaging.BitmapFrame BorderImageLogo
        {
            get { return IconLoader.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ResourceStrings.IconFileName)); }
        }

        public ObservableCollection<ExportStep> Steps
        {
            get { return this.steps; }
        }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value does not
        /// change. It is assigned from the worker thread.
        /// </summary>
        public bool FilesExported
        {
            get { return filesExported; }
            set
            {
                filesExported = value;
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("FilesExported"));
                }
            }
        }

        /// <summary>
        /// Each caption is read from the resource strings whenever the binding asks for it.
        /// </summary>
        public string StepTXT
        {
            get { return AppInfo.ResourceStrings.GetString("Step"); }
        }

        public string StateTXT
        {
            get { return AppInfo.ResourceStrings.GetString("State"); }
        }

        public string TitleTXT
        {
            get { return AppInfo.ResourceStrings.GetString("Title"); }
        }

        public string EMailTXT
        {
            get { return AppInfo.ResourceStrings.GetString("EMail"); }
        }

        public string OpenFolderTXT
        {
            get { return AppInfo.ResourceStrings.GetString("OpenFolder"); }
        }

        public string CloseTXT
        {
            get { return AppInfo.ResourceStrings.GetString("Close"); }
        }


        #region Methods

        /// <summary>
        /// Runs the export steps one after another.
        /// </summary>
        private void CreatePackageThreadProc()
        {
            // Later steps test whether tempCreationPath and packagePath are empty, so one failure
            // carries forward. If no files are collected, CreatePackage, ValidatePackage and
            // Cleanup are all marked Failed without running.
            try
            {
                // Clearing both paths first keeps an earlier value from passing the emptiness
                // checks below.
                packagePath           = string.Empty;
                this.tempCreationPath = string.Empty;

                this.currentStep = FindStep(StepId.Backup);
                SetStepState(this.currentStep, StepState.InProgress);
                BackupHelper.RunTempBackup();
                BackupHelper.ArchiveLogFile();
                SetStepState(this.currentStep, StepState.Completed);

                this.currentStep = FindStep(StepId.CollectFiles);
                SetStepState(this.currentStep, StepState.InProgress);
                // This leaves tempCreationPath empty when no files were found, and that empty
                // value is the failure signal for this step.
                CreateTemporaryExportDirectory();
                if (this.tempCreationPath != string.Empty)
                {
                    SetStepState(this.currentStep, StepState.Completed);
                }
                else
                {
                    SetStepState(this.currentStep, StepState.Failed);
                }

                this.currentStep = FindStep(StepId.CreatePackage);
                SetStepState(this.currentStep, StepState.InProgress);
                if (this.tempCreationPath != string.Empty)
                {
                    // Invoke blocks this thread until CreatePackage has finished on the UI thread.
                    // The step counts as done only if packagePath is non-empty afterwards.
                    Dispatcher.Invoke(new InvokeHandler(CreatePackage), new object[0]);
                    if (packagePath != string.Empty)
                    {
                        SetStepState(this.currentStep, StepState.Completed);
                    }
                    else
                    {
                        SetStepState(this.currentStep, StepState.Failed);
                    }
                }
                else
                {
                    SetStepState(this.currentStep, StepState.Failed);
                }

                this.currentStep = FindStep(StepId.ValidatePackage);
                SetStepState(this.currentStep, StepState.InProgress);
                PathValidator validator;
                // Validation needs both the package and the collected folder, and the step is
                // marked Failed if either is missing.
                if (packagePath != string.Empty && this.tempCreationPath != string.Empty)
                {
                    validator = new ZipPathValidator();
                    if (validator.Validate(packagePath, this.tempCreationPath))
                    {
                        SetStepState(this.currentStep, StepState.Completed);
                    }
                    else
                    {
                        SetStepState(this.currentStep, StepState.Failed);
                    }
                }
                else
                {
                    SetStepState(this.currentStep, StepState.Failed);
                }

                // Clean up
                this.currentStep = FindStep(StepId.Cleanup);
                SetStepState(this.currentStep, StepState.InProgress);
                if (this.tempCreationPath != string.Empty)
                {
                    // The recursive delete removes the copied files together with the folder.
                    Directory.Delete(this.tempCreationPath, true);
                    SetStepState(this.currentStep, StepState.Completed);
                }
                else
                {
                    SetStepState(this.currentStep, StepState.Failed);
                }

                // Starts true and drops to false at the first Failed step. If only validation
                // failed, the loop reaches that step, sets false and stops.
                this.FilesExported = true;

                foreach (ExportStep step in this.steps)
                {
                    if (step.State != StepState.Failed)
                        continue;

                    this.FilesExported = false;
                    break;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (IOException ex)
            {
                // Only the step that was running is marked Failed, and later steps keep their
                // earlier state. The inner catch ignores a second IOException during cleanup so
                // the original error is still shown.
                if (this.currentStep != null)
                {
                    SetStepState(this.currentStep, StepState.Failed);
                }
                try
                {
                    if (this.tempCreationPath != string.Empty && Directory.Exists(this.tempCreationPath))
                    {
                        Directory.Delete(this.tempCreationPath, true);
                    }
                }
                catch (IOException)
                {
                }
                Dialogs.Show(new ErrorInfo(ex.Message, ErrorInfo.Level.Error));
            }
        }


        /// <summary>
        /// A column with NaN width does not re-measure by itself. Setting it to its actual width
        /// and then back to NaN makes it fit its current content. Every column ends with NaN width,
        /// including any that had a fixed width.
        /// </summary>
        private void ResizeColumns(GridView view)
        {
            foreach (GridViewColumn column in view.Columns)
            {
                if (double.IsNaN(column.Width))
                {
                    column.Width = column.ActualWidth;
                }
                column.Width = double.NaN;
            }
        }

        /// <summary>
        /// The state is written on the calling thread, but column resizing must run on the UI
        /// thread. It runs directly there, or is queued with BeginInvoke without waiting.
        /// </summary>
        private void SetStepState(ExportStep step, StepState state)
        {
            step.State = state;
            if (this.Dispatcher.CheckAccess())
            {
                ResizeColumns(this.stepsGridView);
                return;
            }
            this.Dispatcher.BeginInvoke(new ResizeColumnsHandler(ResizeColumns), new object[] { this.stepsGridView });
        }

        /// <summary>
        /// Returns the first step whose Id matches and throws ArgumentException when none does.
        /// </summary>
        private ExportStep FindStep(StepId stepId)
        {
            foreach (ExportStep step in steps)
            {
                if (step.Id == stepId)
                {
                    return step;
                }
            }
            throw new System.ArgumentException(ResourceStrings.StepNotFound);
        }

        private void CreateTemporaryExportDirectory()
        {
            this.tempCreationPath = String.Empty;
            // A new GUID gives a fresh folder under the system temp path, and an existing folder
            // of that name is deleted first.
            this.tempCreationPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            if (Directory.Exists(this.tempCreationPath))
            {
                Directory.Delete(this.tempCreationPath, true);
            }

            DirectoryInfo dir = Directory.CreateDirectory(this.tempCreationPath);
            List<FileInfo> foundFiles = ExportFiles.Files;
            foreach (FileInfo current in foundFiles)
            {
                // Files are copied flat by name without overwrite. Two found files with the same
                // name in different folders make File.Copy throw IOException, which the worker's
                // handler reports.
                File.Copy(current.FullName, Path.Combine(this.tempCreationPath, current.Name));
            }

            // With no files, the user is warned with the folder path, the empty folder is removed
            // and the path is cleared so the later steps fail.
            if (foundFiles.Count == 0)
            {
                Dialogs.Show(new ErrorInfo(ResourceStrings.NoFilesFound + this.tempCreationPath, ErrorInfo.Level.Warning));
                Directory.Delete(this.tempCreationPath, true);
                this.tempCreationPath = string.Empty;
            }
        }

        #endregion


        #region Fields

        /// <summary>
        /// The export steps shown in the list.
        /// </summary>
        private ObservableCollection<ExportStep> steps = new ObservableCollection<ExportStep>();

        /// <summary>
        /// Indicates if the files have been exported to disk.
        /// </summary>
        private bool filesExported;

        /// <summary>
        /// Kept in a field so the IOException handler knows which step to mark Failed.
        /// </summary>
        private ExportStep currentStep;

        /// <summary>
        /// The thread where package creation is performed.
        /// </summary>
        private Thread createPackageThread;

        /// <summary>
        /// Stays empty unless a package was produced. Validation and both buttons depend on it.
        /// </summary>
        private string packagePath = string.Empty;

        /// <summary>
        /// The temporary directory the files are collected in.
        /// </summary>
        private string tempCreationPath = string.Empty;

        #region Delegates

        /// <summary>
        /// These delegates carry calls to the UI thread through the Dispatcher.
        /// </summary>
        private delegate void InvokeHandler();

        private delegate void ResizeColumnsHandler(GridView view);

        #endregion


        #endregion
    }
}
