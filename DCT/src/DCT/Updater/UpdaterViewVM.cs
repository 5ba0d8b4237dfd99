/*
 * Drives an update dialog for the application. CheckForUpdates sends the application identity,
 * language and the local .renlator drive files to UpdateChecker, and PopulateUpdates groups the
 * packages it returns into at most two checkable UpdateObject entries. ExecuteCommand calls
 * StartDownload, which runs DownloadPackages on a BackgroundWorker. That method streams each
 * checked package to disk and reports through Progress and StatusTxt. When the worker completes,
 * the list is rebuilt by another CheckForUpdates call. Updates, SelectionEnabled and _bgWorker
 * form the state shared between the UI command and the worker.
 */
using App.Drives;
using DCT.UpdateService;
using FileHandler;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.IO;
using DCT.Updater;
using Utils.Core.IO.Monitoring;
using GalbeVan.VCX_RENLATOR;

namespace DCT.Updater
{
    [Serializable()]
    public class UpdaterViewVM : ObservableBase
    {
        #region Members
        private UpdateChecker _updater;
        private ILogger _logger;
        private string _statusTxt;
        private double _progress;
        private Boolean _selectionEnabled;
        /// <summary>
        /// Stays null until the first StartDownload and is replaced on each new run. IsWorking
        /// reads it to block overlapping downloads.
        /// </summary>
        private BackgroundWorker _bgWorker;
        private ICommand _executeCommand;
        #endregion Members

        #region Public properties
        /// <summary>
        /// Holds default texts unless the three-argument constructor replaces them.
        /// </summary>
        public UpdateDialogTexts Strings { get; private set; }
        public ObservableCollection<UpdateObject> Updates { get; set; }

        public Window ParentView { get; set; }
        public Boolean SelectionEnabled
        {
            set { _selectionEnabled = value; RaisePropertyChangedFor(() => SelectionEnabled); }
            get { return _selectionEnabled; }
        }
        public string StatusTxt
        {
            set { _statusTxt = value; RaisePropertyChangedFor(() => StatusTxt); }
            get { return _statusTxt; }
        }
        public double Progress
        {
            set { _progress = value; RaisePropertyChangedFor(() => Progress); }
            get { return _progress; }
        }
        public ICommand ExecuteCommand
        {
            get
            {
                // The command is built once and then cached. It is enabled only while no download
                // is running, and the completion handler calls InvalidateRequerySuggested so that
                // WPF rechecks this.
                return (_executeCommand = _executeCommand ?? new RelayCommand(param => StartDownload(), param => this.ExecuteCanExecute));
            }
        }
        #endregion Public Properties

        #region Init
        /// <summary>
        /// Runs the two-argument constructor first, which sets default Strings, and only then
        /// overrides them with the localized set.
        /// </summary>
        public UpdaterViewVM(string[] startupArgs, ILogger logger, UpdateDialogTexts localizedStrings)
            : this(startupArgs, logger)
        {
            Strings = localizedStrings;
        }

        public UpdaterViewVM(string[] startupArgs, ILogger logger)
        {
            Strings = new UpdateDialogTexts();
            Updates = new ObservableCollection<UpdateObject>();
            _updater = new UpdateChecker(startupArgs, logger);
            _logger = logger;
        }
        #endregion

        #region Protected methods
        private bool IsWorking
        {
            get
            {
                if (_bgWorker != null)
                {
                    return _bgWorker.IsBusy;
                }

                return false;
            }
        }
        #endregion Protected methods

        #region Public methods

        public void StartDownload()
        {

            // Selection comes from each entry's Checked flag. One checked entry may carry several
            // packages.
            List<UpdateObject> selectedObjects = this.Updates.ToList().FindAll(c => c.Checked == true);
            // With nothing checked and a ParentView set, the dialog closes and no download starts.
            // Without a ParentView the method carries on, and DownloadPackages then loops over an
            // empty selection.
            if (selectedObjects.Count == 0)
            {
                if (ParentView != null)
                {
                    ParentView.Close();
                    return;
                }
            }

            // If a previous download is still busy, the call does nothing at all.
            if (!IsWorking)
            {
                _bgWorker = new BackgroundWorker();
                _bgWorker.DoWork += new DoWorkEventHandler(delegate(object sender, DoWorkEventArgs e)
                {
                    // The first folder receives packages of kind File, and the second receives
                    // only LanguageFile packages.
                    DownloadPackages(PackageManager.RENLATORLocation, App.Options.ParameterAndValueOptions.VCXFolderPath);
                });
                _bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(delegate(object sender, RunWorkerCompletedEventArgs e)
                {
                    // Rebuilds Updates from a fresh server check, which also resets Progress to 0.
                    Boolean b = CheckForUpdates();
                    CommandManager.InvalidateRequerySuggested();
                });

                _bgWorker.RunWorkerAsync(this);
            }
        }

        /// <summary>
        /// Downloads the files and saves them to a selected local directory
        /// </summary>
        /// <param name="SaveToLibraryPath">Local directory path</param>
        /// <param name="SaveToRENLATORPath">Local directory path</param>
        public void DownloadPackages(String SaveToLibraryPath, String SaveToRENLATORPath)
        {
            // Locks selection while downloading. The catch below swallows every failure, so the
            // unlock at the end runs in both the success and the error case.
            SelectionEnabled = false;
            List<UpdateObject> selectedUpdates = this.Updates.ToList().FindAll(c => c.Checked == true);
            // Progress is a percentage of the combined size of all selected entries. For example,
            // with entries of 3000 and 1000 bytes, after 2048 bytes have arrived Progress is 2048
            // / 4000 * 100 = 51.2.
            long totalBytes = selectedUpdates.Sum(x => x.SizeInbytes);
            long downloadedBytes = 0;

            StatusTxt = Strings.Status4;

            _logger.Debug("UpdaterVM > ExecuteUpdateThreadHandler: Download files");

            try
            {
                foreach (UpdateObject updateObject in selectedUpdates)
                {
                    foreach (UpdatePackage update in updateObject.Packages)
                    {
                        // Each package gets its own request, and the file name at the end of its
                        // URL becomes the local file name.
                        WebRequest webRequest = WebRequest.Create(update.UpdatePackageURL);
                        WebResponse resp = webRequest.GetResponse();
                        Stream responseStream = resp.GetResponseStream();

                        // Opens a local file stream for writing
                        string savePath = Path.Combine(SaveToLibraryPath, Path.GetFileName(update.UpdatePackageURL));

                        if (update.Type == UpdatePackage.UpdateKind.LanguageFile)
                        {
                            savePath = Path.Combine(SaveToRENLATORPath, Path.GetFileName(update.UpdatePackageURL));
                        }

                        // Create a new file, or overwrite an existing file. 
                        FileStream fileStream = new FileStream(savePath, FileMode.Create);

                        // Data is copied in chunks of up to 1024 bytes. The loop ends when Read
                        // returns 0, and the last write of 0 bytes adds nothing.
                        int bufferSize = 1024;
                        byte[] bytes = new byte[bufferSize];
                        int readCount = 0;

                        do
                        {
                            // Reads the data sent from the external resource
                            readCount = (responseStream.Read(bytes, 0, bufferSize));
                            // Writes the bytes to the local file.
                            fileStream.Write(bytes, 0, readCount);

                            downloadedBytes += readCount;
                            Progress = ((double)downloadedBytes / totalBytes) * 100.0;

                        } while (readCount != 0);

                        responseStream.Close();
                        fileStream.Close();
                    }
                }
                _logger.Debug("UpdaterVM > ExecuteUpdateThreadHandler: Download files OK");
                StatusTxt = Strings.Status2;
            }
            catch (Exception ex)
            {
                // Any failure stops the remaining packages, while files already written stay on
                // disk. StatusTxt then shows the error text instead of Status2.
                _logger.Error("UpdaterVM> OnExecute: Error: ", ex);
                StatusTxt = Strings.Status3;
            }

            SelectionEnabled = true;
        }

        public Boolean ExecuteCanExecute
        {
            get
            {
                // The command can run whenever no background download is busy, including before
                // the first download.
                return !IsWorking;
            }
        }

        public Boolean CheckForUpdates()
        {
            // Any "Bin\" segment is stripped from the language option before the value is sent,
            // and the last argument is passed as null.
            List<UpdatePackage> packages = _updater.CheckForUpdates(App.GetCompanyName(), App.GetProductName(), App.GetVersion(),
                App.Options.AppOptions.Language.Replace(@"Bin\", ""), GetLocalDriveFiles(), null);

            return PopulateUpdates(packages);
        }

        /// <summary>
        /// Clears the list and resets progress before validating its input, so a null or empty list
        /// leaves Updates empty, disables selection and returns false.
        /// </summary>
        public Boolean PopulateUpdates(List<UpdatePackage> normalUpdates)
        {
            Progress = 0;
            Updates.Clear();

            if (normalUpdates == null)
            {
                SelectionEnabled = false;
                return false;
            }
            if (normalUpdates.Count <= 0)
            {
                SelectionEnabled = false;
                return false;
            }

            SelectionEnabled = true;
            StatusTxt = Strings.Status1;

            // Packages of any kind other than LanguageFile or File are dropped here. For example,
            // 3 language packages and 2 file packages become two entries, with the language entry
            // added first.
            List<UpdatePackage> langUpdates = normalUpdates.FindAll(c => c.Type == UpdatePackage.UpdateKind.LanguageFile);
            List<UpdatePackage> supportUpdates = normalUpdates.FindAll(c => c.Type == UpdatePackage.UpdateKind.File);

            if (langUpdates.Count > 0)
            {
                Updates.Add(new UpdateObject(Strings.LangUpdateTxt, langUpdates));
            }

            if (supportUpdates.Count > 0)
            {
                Updates.Add(new UpdateObject(Strings.SupportUpdateTxt, supportUpdates));
            }
            return true;
        }

        /// <summary>
        /// The drive description files in the RENLATOR folder, which the server's files are
        /// compared with.
        /// </summary>
        private static List<DriveFileInfo> GetLocalDriveFiles()
        {
            // Returns an empty list when the location is null or the directory does not exist.
            // Otherwise each *.renlator file is parsed by the RENLATOR constructor and paired with
            // its path and last write time.
            List<DriveFileInfo> infos = new List<DriveFileInfo>();
            if (PackageManager.RENLATORLocation != null && Directory.Exists(PackageManager.RENLATORLocation))
            {
                foreach (string path in Directory.GetFiles(PackageManager.RENLATORLocation, "*.renlator"))
                {
                    infos.Add(new DriveFileInfo(new RENLATOR(path), path, File.GetLastWriteTime(path)));
                }
            }
            return infos;
        }
        #endregion Public methods
    }
    

}
