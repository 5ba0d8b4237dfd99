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
        /// GetTempFileName returns a name ending in .tmp, which is replaced below so OpenDriveFile
        /// sees a drive file extension.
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
        /// The command name is "timeout", and the base class supplies the startup timer and the log
        /// file option.
        /// </summary>
        public OpenFileCommand() : base("timeout", "Execute the related DCT command within the given startup timeout", "Required: The given startup timeout, trigger the toolmanager-response.\n" +
                        "Ex:\n timeout NameOfDrive.par 15")
        { }

        #endregion
        protected override void FillOptionSet()
        {
            base.FillOptionSet();

            // Registers -f again after base.FillOptionSet; this class only accepts the options it
            // registers itself.
            base.AddOption("-f", "-f: Required, drive file with .par, .zip, .dpd or .dfd extension", SetFileOption);

            // Despite the help text, -p sets the folder the exported files are written to.
            base.AddOption("-p", "-p: Optional, port number. Default 9997.", SetOutputFolderOption);
        }

        protected override void RunCommand()
        {
            // The cast gives null when the main window is not a MainWindow3, and then the
            // Dispatcher access and the Title read in finally both throw.
            MainWindow3 mainWindow = Application.Current.MainWindow as MainWindow3;
            try
            {
                dispatcher = mainWindow.Dispatcher;
                this.Debug("RunCommand", this.filePath);
                if (!File.Exists(this.filePath))
                {
                    throw new ArgumentException(string.Format("The given file does not exists. File: ({0})", this.filePath));
                }
                else
                {
                    // An output folder is required; one that does not exist yet is created,
                    // together with any missing parent folders.
                    if (string.IsNullOrEmpty(this.outputFolder))
                    {
                        throw new ArgumentException("The given criteria are not valid, local path could not be detected.");
                    }
                    else if (!Directory.Exists(this.outputFolder))
                    {
                        DirectoryInfo directoryInfo = Directory.CreateDirectory(this.outputFolder);
                    }
                    // Matched case-insensitively, and only against the extension constants; a .par
                    // file falls through to the default case and is rejected.
                    switch (System.IO.Path.GetExtension(filePath).ToLower())
                    {
                        case ParametersExtension:
                            {
                                drive = mainWindow.OpenDriveFile(this.filePath);
                                SaveDrive(drive, OpenTarget.Parameters);
                                CloseMainWindow();
                                break;
                            }
                        case FaultValuesExtension:
                            {
                                drive = mainWindow.OpenDriveFile(this.filePath);
                                SaveDrive(drive, OpenTarget.Faults);
                                CloseMainWindow();
                                break;
                            }
                        // Fault files are saved only after their fault tree window has loaded, so
                        // the window is closed in OnDriveLoaded instead of here.
                        case FaultsExtension:
                            {
                                drive = mainWindow.OpenDriveFile(this.filePath);
                                FaultTreeWindow faultTree = mainWindow.WindowManager.Windows[(DriveKey)drive].FaultTree;
                                faultTree.Loaded += OnFaultTreeLoaded;
                                break;
                            }
                        case ZipExtension:
                            {
                                // Load the drive from zip.
                                FileHandler.Zip zip;
                                zip = new FileHandler.Zip();
                                string parametersFile = System.IO.Path.GetTempFileName();
                                // Replace acts on the whole path, so a folder name that contains
                                // ".tmp" is changed too; the path is then rebuilt the same way so
                                // both lines name the same file.
                                File.Move(parametersFile, parametersFile.Replace(TempExtension, ParametersExtension));
                                parametersFile = parametersFile.Replace(TempExtension, ParametersExtension);
                                string faultsFile = System.IO.Path.GetTempFileName();
                                File.Move(faultsFile, faultsFile.Replace(TempExtension, FaultsExtension));
                                faultsFile = faultsFile.Replace(TempExtension, FaultsExtension);
                                try
                                {
                                    byte[] parametersContent;
                                    // Both entries must be present in the zip under these fixed
                                    // names; the parameters are exported before the faults entry
                                    // is read.
                                    zip.GetFileFromZip(filePath, ParametersFileName, out parametersContent);
                                    FileContentReader.WriteAllBytes(parametersFile, parametersContent);
                                    GalbeVan.Drive parametersDrive;
                                    parametersDrive = mainWindow.OpenDriveFile(parametersFile);
                                    SaveDrive(parametersDrive, OpenTarget.Parameters);
                                    byte[] faultsContent;
                                    zip.GetFileFromZip(filePath, FaultsFileName, out faultsContent);
                                    FileContentReader.WriteAllBytes(faultsFile, faultsContent);
                                    drive = mainWindow.OpenDriveFile(faultsFile);
                                    // The indexer throws when OpenDriveFile did not register a
                                    // window for this drive.
                                    FaultTreeWindow faultTree = mainWindow.WindowManager.Windows[(DriveKey)drive].FaultTree;
                                    faultTree.Loaded += OnFaultTreeLoaded;
                                }
                                finally
                                {
                                    // Deleted as soon as this block ends, so OpenDriveFile must
                                    // already have read both temp files before the fault tree
                                    // finishes loading.
                                    File.Delete(faultsFile);
                                    File.Delete(parametersFile);
                                }
                                break;
                            }
                        default:
                            {
                                throw new ArgumentException("Wrong file extension found!");
                            }
                    }
                }
            }
            finally
            {
                // Runs on success and on failure, so the logs are saved even when an exception
                // escapes RunCommand.
                WriteOutput(mainWindow.Title);
            }
        }
        /// <summary>
        /// Stores the requested content of the drive.
        /// </summary>
        /// <param name="drive">DriveDomain</param>
        /// <param name="target">OpenTarget</param>
        private void SaveDrive(GalbeVan.Drive drive, OpenFileCommand.OpenTarget target)
        {
            MainWindow3 mainWindow = Application.Current.MainWindow as MainWindow3;
            switch (target)
            {
                case OpenTarget.Parameters:
                    // Output name = input base name plus the extension of the target; for example
                    // "Motor.dpd" gives "Motor.generic" in the output folder.
                    string outputFile = System.IO.Path.Combine(this.outputFolder, string.Concat(Path.GetFileNameWithoutExtension(filePath), ".generic"));
                    this.Debug($"Pass back: {outputFile}");
                    DriveSaver parametersSaver = new DriveSaver(drive, mainWindow,
                                                                    DriveSaver.SaveFileKind.DCPfile, outputFile, drive.RootGroup);
                    parametersSaver.Save();
                    break;
                case OpenTarget.Faults:
                    outputFile = System.IO.Path.Combine(this.outputFolder, string.Concat(Path.GetFileNameWithoutExtension(filePath), ".VZFagr"));
                    this.Debug($"Pass back: {outputFile}");
                    DriveSaver faultsSaver = new DriveSaver(drive, mainWindow,
                                                            DriveSaver.SaveFileKind.DFVfile, outputFile, drive.RootGroup);
                    faultsSaver.Save();
                    break;

                // Needs the fault tree window of this drive, so it is used only after that window
                // has loaded.
                case OpenTarget.Values:
                    outputFile = System.IO.Path.Combine(this.outputFolder, string.Concat(Path.GetFileNameWithoutExtension(filePath), ".DFDmsg"));
                    this.Debug($"Pass back: {outputFile}");
                    FaultTreeWindow faultTree = mainWindow.WindowManager.Windows[(DriveKey)drive].FaultTree;
                    DriveSaver valuesSaver = new DriveSaver(faultTree.GetParameterTable(), drive, mainWindow,
                                                            DriveSaver.SaveFileKind.DFDfile, outputFile);
                    valuesSaver.Save();
                    break;
                default:
                    // Other is never passed in, so nothing is written for it.
                    return;
            }
        }

        private void OnFaultTreeLoaded(object sender, RoutedEventArgs e)
        {
            // Queued on the dispatcher so saving runs after the Loaded handlers finish, not from
            // inside the event.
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

        private void OnDriveLoaded()
        {
            SaveDrive(this.drive, OpenTarget.Values);
            // Closing the main window ends the fault file and zip exports; the startup timeout
            // still applies if Loaded is never raised.
            CloseMainWindow();
        }

        /// <summary>
        /// The content which is stored.
        /// </summary>
        private enum OpenTarget
        {
            Parameters = 0,
            Faults = 1,
            Values = 2,
            Other = 3
        }


    }

}
