/*
 * Opens the drive file named by -f and writes what it holds into the folder named by the -p value,
 * choosing the work by the file's extension. A .dpd file is saved as parameters and a .dfv file as
 * a user set, and then the main window closes. A .dfd file is added to the main window and shown
 * in a fault diagnostics view; only once that view raises Loaded is its fault table saved and the
 * window closed, through a call queued on the dispatcher captured in RunCommand. A .zip file goes
 * through both paths: its parameters entry is saved at once, and its faults entry goes through the
 * fault tree. The drive field carries the fault file's drive across that delay, so it must be set
 * before ShowFaultTree runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace App.Drives
{
    /// <summary>
    /// Loads the given drive file and stores its contents in the given folder.
    /// </summary>
    public class OpenFileCommand : TimedCommandBase
    {
        #region Properties and Constants

        /// <summary>
        /// GetTempFileName returns a name ending in .tmp, which is replaced below so the file is
        /// opened by its drive file extension.
        /// </summary>
        private const string TempExtension = ".tmp";
        private const string ParametersExtension = ".dpd";
        private const string FaultValuesExtension = ".dfv";
        private const string FaultsExtension = ".dfd";
        private const string ZipExtension = ".zip";
        private const string ParametersFileName = "parameters_and_values.dpd";
        private const string FaultsFileName = "faults.dfd";

        /// <summary>
        /// Dispatcher of main window
        /// </summary>
        private Dispatcher dispatcher;

        /// <summary>
        /// Drive
        /// </summary>
        private GalbeVan.Drive drive;

        /// <summary>
        /// Input for file to open
        /// </summary>
        private string filePath = string.Empty;

        /// <summary>
        /// Drive folder
        /// </summary>
        private string outputFolder = string.Empty;

        #endregion

        #region Constructors

        /// <summary>
        /// Registers the command under the name "timeout"; the options below are read into fields
        /// before RunCommand runs.
        /// </summary>
        public OpenFileCommand() : base("timeout", "Execute the related DCT command within the given startup timeout", "Required: The given startup timeout, trigger the toolmanager-response.\n" +
                        "Ex:\n timeout NameOfDrive.par 15")
        { }

        #endregion
        protected override void FillOptionSet()
        {
            // The base call comes first; it adds -t and -timeoutlogfile and starts the standby
            // timer.
            base.FillOptionSet();

            base.AddOption("-f", "-f: Required, drive file with .par, .zip, .dpd or .dfd extension", SetFileOption);

            // The -p value is stored as the output folder, the folder every output file is written
            // to.
            base.AddOption("-p", "-p: Optional, port number. Default 9997.", SetOutputFolderOption);
        }

        protected override void RunCommand()
        {
            try
            {
                // The command runs on the main window's thread.
                dispatcher = Dispatcher.CurrentDispatcher;
                this.Debug("RunCommand", this.filePath);
                // Every exception thrown here still passes through the outer finally, so the log
                // is written on failure too.
                if (!File.Exists(this.filePath))
                {
                    throw new ArgumentException(string.Format("The given file does not exists. File: ({0})", this.filePath));
                }
                else
                {
                    // An empty output folder is rejected; a folder that doesn't exist yet is
                    // created so that SaveDrive can write into it.
                    if (string.IsNullOrEmpty(this.outputFolder))
                    {
                        throw new ArgumentException("The given criteria are not valid, local path could not be detected.");
                    }
                    else if (!Directory.Exists(this.outputFolder))
                    {
                        DirectoryInfo directoryInfo = Directory.CreateDirectory(this.outputFolder);
                    }
                    // The extension is lowercased first, so "Unit.DPD" matches ".dpd".
                    switch (System.IO.Path.GetExtension(filePath).ToLower())
                    {
                        case ParametersExtension:
                            {
                                drive = DCT.DriveFileOpener.Open(this.filePath);
                                SaveDrive(drive, OpenTarget.Parameters);
                                CloseMainWindow();
                                break;
                            }
                        case FaultValuesExtension:
                            {
                                drive = DCT.DriveFileOpener.Open(this.filePath);
                                SaveDrive(drive, OpenTarget.Faults);
                                CloseMainWindow();
                                break;
                            }
                        case FaultsExtension:
                            {
                                drive = DCT.DriveFileOpener.Open(this.filePath);
                                // No save or close here: both happen later, in OnDriveLoaded, once
                                // the view has loaded.
                                ShowFaultTree(drive);
                                break;
                            }
                        case ZipExtension:
                            {
                                // Load the drive from zip.
                                FileHandler.Zip zip;
                                zip = new FileHandler.Zip();
                                string parametersFile = System.IO.Path.GetTempFileName();
                                // GetTempFileName has already created an empty file, so it is
                                // renamed rather than made anew. For example, "tmpA1B2.tmp"
                                // becomes "tmpA1B2.dpd", which the opener reads as a parameters
                                // file.
                                File.Move(parametersFile, parametersFile.Replace(TempExtension, ParametersExtension));
                                // Points the variable at the renamed file, since the move leaves
                                // the old name gone.
                                parametersFile = parametersFile.Replace(TempExtension, ParametersExtension);
                                string faultsFile = System.IO.Path.GetTempFileName();
                                File.Move(faultsFile, faultsFile.Replace(TempExtension, FaultsExtension));
                                faultsFile = faultsFile.Replace(TempExtension, FaultsExtension);
                                try
                                {
                                    byte[] parametersContent;
                                    // Reads the named entry of the archive into memory; it is then
                                    // written to the temp file, because the opener takes a path.
                                    zip.GetFileFromZip(filePath, ParametersFileName, out parametersContent);
                                    File.WriteAllBytes(parametersFile, parametersContent);
                                    GalbeVan.Drive parametersDrive;
                                    parametersDrive = DCT.DriveFileOpener.Open(parametersFile);
                                    // Output names come from filePath, so archive "Unit1.zip"
                                    // gives "Unit1.generic", not the temp file's name.
                                    SaveDrive(parametersDrive, OpenTarget.Parameters);
                                    byte[] faultsContent;
                                    zip.GetFileFromZip(filePath, FaultsFileName, out faultsContent);
                                    File.WriteAllBytes(faultsFile, faultsContent);
                                    // Stored in the field, not a local, so OnDriveLoaded can save
                                    // this drive's fault group later.
                                    drive = DCT.DriveFileOpener.Open(faultsFile);
                                    ShowFaultTree(drive);
                                }
                                finally
                                {
                                    // Deleted as soon as this block ends, so both temp files
                                    // must already have been read before the fault tree finishes
                                    // loading.
                                    File.Delete(faultsFile);
                                    File.Delete(parametersFile);
                                }
                                break;
                            }
                        default:
                            {
                                // Any other extension, such as .par, ends here without opening
                                // anything.
                                throw new ArgumentException("Wrong file extension found!");
                            }
                    }
                }
            }
            finally
            {
                // Runs on success and on exception alike; it writes only when -timeoutlogfile gave
                // a path.
                WriteOutput();
            }
        }

        /// <summary>
        /// Shows the fault file's drive in fault diagnostics, which loads its faults; they are
        /// saved once the view has loaded.
        /// </summary>
        private void ShowFaultTree(GalbeVan.Drive drive)
        {
            DCT.MainWindow mainWindow = Application.Current.MainWindow as DCT.MainWindow;
            mainWindow.AddDrive(drive);
            // Looks up the window that AddDrive made for this drive, which is keyed by the drive
            // object itself.
            DCT.FaultDiagnosticsView faultTree = mainWindow.WindowManager.DriveWindows[drive].CreateFaultDiagnosticsView();
            // The fault save waits for Loaded, because the view loads the drive's faults.
            faultTree.Loaded += OnFaultTreeLoaded;
        }
        /// <summary>
        /// Stores the requested content of the drive.
        /// </summary>
        /// <param name="drive">DriveDomain</param>
        /// <param name="target">OpenTarget</param>
        private void SaveDrive(GalbeVan.Drive drive, OpenFileCommand.OpenTarget target)
        {
            DCT.MainWindow mainWindow = Application.Current.MainWindow as DCT.MainWindow;
            switch (target)
            {
                case OpenTarget.Parameters:
                    // For example, filePath "C:\in\Unit1.dpd" and folder "C:\out" give
                    // "C:\out\Unit1.generic".
                    string outputFile = System.IO.Path.Combine(this.outputFolder, string.Concat(Path.GetFileNameWithoutExtension(filePath), ".generic"));
                    this.Debug($"Pass back: {outputFile}");
                    DCT.SaveAs parametersSaver = new DCT.SaveAs(mainWindow, DCT.SaveAs.Type.PARAM_DPD, drive.CommunicationSettings.Info, outputFile,
                                                                drive.RootGroup, drive.ConvPairTableStorage, drive.SDTFormatManager, DCT.App.GetVersion());
                    parametersSaver.Save();
                    break;
                case OpenTarget.Faults:
                    outputFile = System.IO.Path.Combine(this.outputFolder, string.Concat(Path.GetFileNameWithoutExtension(filePath), ".VZFagr"));
                    this.Debug($"Pass back: {outputFile}");
                    // A .dfv file holds a user set.
                    DCT.SaveAs faultsSaver = new DCT.SaveAs(mainWindow, DCT.SaveAs.Type.USER_SET_PAR, drive.CommunicationSettings.Info, outputFile,
                                                            drive.RootGroup, drive.ConvPairTableStorage, drive.SDTFormatManager, DCT.App.GetVersion());
                    faultsSaver.Save();
                    break;

                // Only the drive's FaultGroup is passed here; the other cases also pass the root
                // group, conversion tables and format manager.
                case OpenTarget.Values:
                    outputFile = System.IO.Path.Combine(this.outputFolder, string.Concat(Path.GetFileNameWithoutExtension(filePath), ".DFDmsg"));
                    this.Debug($"Pass back: {outputFile}");
                    // The fault table of the view (GetDataForPrint) is built from the fault tree
                    // it loaded; SaveAs writes that tree as the table's rows (CSV).
                    DCT.SaveAs valuesSaver = new DCT.SaveAs(mainWindow, DCT.SaveAs.Type.FAULT_CSV, drive.CommunicationSettings.Info, outputFile,
                                                            drive.FaultGroup);
                    valuesSaver.Save();
                    break;
                default:
                    // Other, and any value with no case, returns without writing anything.
                    return;
            }
        }

        private void OnFaultTreeLoaded(object sender, RoutedEventArgs e)
        {
            // Queues OnDriveLoaded instead of calling it, so it runs after this Loaded handler has
            // returned, on the captured dispatcher.
            DispatcherOperation operation = dispatcher.BeginInvoke(new Action(OnDriveLoaded));
        }

        /// <summary>
        /// Sets the file option.
        /// </summary>
        /// <param name="value">The file.</param>  
        private void SetFileOption(string value)
        {
            filePath = value;
        }

        private void SetOutputFolderOption(string value)
        {
            outputFolder = value;
        }

        /// <summary>
        /// CloseMainWindow writes the log under the window title before it closes the window.
        /// </summary>
        private void OnDriveLoaded()
        {
            SaveDrive(this.drive, OpenTarget.Values);
            CloseMainWindow();
        }

        /// <summary>
        /// The content which is stored.
        /// </summary>
        private enum OpenTarget
        {
            /// <summary>
            /// The numbers are not used by this code; SaveDrive switches on the names.
            /// </summary>
            Parameters = 0,
            Faults = 1,
            Values = 2,
            Other = 3
        }


    }

}
