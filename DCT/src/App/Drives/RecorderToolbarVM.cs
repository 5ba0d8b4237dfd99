/*
 * Backs a recorder toolbar on top of the monitor toolbar base. Recording, clearing, opening and
 * saving are each allowed or blocked by the dynamic mode and the recording state. Start and Stop
 * switch the drive signal store's permission to retrieve recordings, and each recording is written
 * to a new SQLite session file. Snapshots are taken either through the target source, followed by
 * a trend data export of the visible range, or by rendering the clicked UI element. The snapshot
 * folder, name and format are read from and written to the shared AppHost.Options.MonitorOptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DCT.Settings;
using GalbeVan;
using DeviceScan;
using MultiMonitor.VM;
using MultiMonitor.VM.Core;
using Utils.Core.GUI.Trending.Data;
using Utils.Core.IO.Monitoring.Enums;
using Utils.GUI.Common.MVVM;
using Utils.GUI.Trending.AsyncWriter;
using ContinuousMonitorError = Utils.GUI.Trending.AsyncWriter.ContinuousMonitor.ContinuousMonitorError;
using Utils.Core.IO.Monitoring;
using Utils.Core.GUI.Trending.Utils;
using Recording.Models;
using Utils.Adapter.IO.Monitoring.SQLite;
using Signal = Callbacks.SignalContext;
using StatusMessage = RendaNia.EventReporting.DCTEvent;
using Logger2 = RendaNia.EventReporting.EventStorage;

namespace App.Drives
{
    public class RecorderToolbarVM : MonitorToolbarVM
    {
        /// <summary>
        /// The provider's Store can be null, so every use below checks it first.
        /// </summary>
        private readonly DriveSignalProvider _signalProvider;
        private DelegateCommand _clearCommand;
        private DelegateCommand _snapClickedCommand;
        private DelegateCommand _clickCommand;
        private readonly ICommand _detachCommand;
        private readonly ICommand _detachFullScreenCommand;
        private readonly ITargetSource _targetSource;
        private readonly IList<IBaseValueConverter<double, Signal>> BaseFreqValueConverterCollection;
        private bool _isSnapshotPopupOpen;
        private string _snapshotPopupText;

        /// <summary>
        /// Both the added and the removed events of the collection go to one handler, so any change
        /// in data sources re-queries whether the click command can run.
        /// </summary>
        public RecorderToolbarVM(MultiMonitorVM multiMonitorVm, ITargetSource targetSource, DriveSignalProvider signalProvider, PointDataSourceCollection collection, ICommand detachCommand, ICommand detachFullScreenCommand, IList<IBaseValueConverter<double, Signal>> collection1, ILogger logger) :
            base(multiMonitorVm, collection, logger)
        {
            _targetSource = targetSource;
            BaseFreqValueConverterCollection = collection1;
            _signalProvider = signalProvider;
            _detachCommand = detachCommand;
            _detachFullScreenCommand = detachFullScreenCommand;
            MinSampleInterval = (ulong)ConstantPool.ReadInt32(2644);
            MaxSampleInterval = (ulong)ConstantPool.ReadInt32(2648);
            Collection.DataSourceAdded += Collection_DataSourceAdded;
            Collection.DataSourceRemoved += Collection_DataSourceAdded;
        }

        /// <summary>
        /// Does nothing until _clickCommand has been created.
        /// </summary>
        void Collection_DataSourceAdded(IPointDataSourceCollection sender, IPointDataSource pointDataSource)
        {
            if (_clickCommand != null)
                _clickCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Computed from _recorder and false while no recorder exists; the setter discards the
        /// value, so only the recorder decides this state.
        /// </summary>
        public override bool IsRecording
        {
            get
            {
                if (_recorder != null)
                    return _recorder.IsRecording;
                else return false;
            }
            set { }
        }

        /// <summary>
        /// The setter is empty, so the command set at construction is the one that is always
        /// returned.
        /// </summary>
        public ICommand DetachFullScreenCommand
        {
            get { return _detachFullScreenCommand; }
            set { }
        }

        /// <summary>
        /// As with the full-screen command, the setter ignores the value.
        /// </summary>
        public ICommand DetachCommand
        {
            get { return _detachCommand; }
            set { }
        }

        /// <summary>
        /// Recording can only start in dynamic mode.
        /// </summary>
        protected override bool RecordingCanExecute(object sender)
        {
            return IsDynamic;
        }
        /// <summary>
        /// Each error is turned into a translated event log entry. Timeout and WritingFailed only
        /// log, a lost connection also stops the recording, and any other value does nothing.
        /// </summary>
        protected override void OnContinuousMonitorError(ContinuousMonitorError error)
        {
            switch (error)
            {
                case ContinuousMonitorError.Timeout:
                    Logger2.AddEvent(new StatusMessage(AppHost.Localizer.Translate(StringPool.ReadString(11230)), (StatusMessage.EventType)ConstantPool.ReadInt32(2336)));
                    break;
                case ContinuousMonitorError.Connection_TemporaryLost:
                    Logger2.AddEvent(new StatusMessage(AppHost.Localizer.Translate(StringPool.ReadString(11283)), (StatusMessage.EventType)ConstantPool.ReadInt32(2340)));

                    // A lost write connection stops the recording, but it is queued on the UI
                    // dispatcher because this handler may run off the UI thread and the stop
                    // updates bound command state. The return skips nothing further, since this
                    // case ends the switch.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(OnBackgroundDataLoaded), new object[0]);
                    return;
                case ContinuousMonitorError.WritingFailed:
                    Logger2.AddEvent(new StatusMessage(AppHost.Localizer.Translate(StringPool.ReadString(11336)), (StatusMessage.EventType)ConstantPool.ReadInt32(2348)));
                    break;
            }
        }

        /// <summary>
        /// The base stops first, and only then is retrieving recordings turned back on. The save
        /// command is re-queried because CanSaveFile reads _isStarted.
        /// </summary>
        protected override void Stop(object sender)
        {
            base.Stop(sender);
            
            if (_signalProvider.Store != null)
                _signalProvider.Store.AllowRetrieveRecordings = true;
            _saveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Retrieval is switched off before base.Start, so it is already off by the time recording
        /// begins.
        /// </summary>
        protected override void Start(object sender)
        {
            if (_signalProvider.Store != null)
                _signalProvider.Store.AllowRetrieveRecordings = false;
            base.Start(sender);
            _saveCommand.RaiseCanExecuteChanged();
        }


        /// <summary>
        /// The command is built on first read. Later reads return at the first check, so the
        /// forwarding handler on the base command is attached only once.
        /// </summary>
        public ICommand ClearCommand
        {
           get 
            { 
               if (_clearCommand != null)
                   return _clearCommand;

               _clearCommand = new DelegateCommand(ClearExecute, ClearCanExecute);

               // hook up events to forward the can execute changed events provided by the base class to this DelegateCommand
               base.ClearCommand.CanExecuteChanged += ClearCommandOnCanExecuteChanged;

            return _clearCommand;
            }
        }

        /// <summary>
        /// In dynamic mode, clearing needs both no recording in progress and the base clear command
        /// to allow it; outside dynamic mode it is always allowed.
        /// </summary>
        private bool ClearCanExecute(object sender)
        {
            if (IsDynamic)
                return !IsRecording && base.ClearCommand.CanExecute(sender);
            else return true;
        }

        /// <summary>
        /// The order is store first, then each DriveTrendDataSource reset, and then the base clear,
        /// so the data these views hold is emptied before the base clear command runs.
        /// </summary>
        private void ClearExecute(object sender)
        {
            if (_signalProvider.Store != null)
                _signalProvider.Store.Clear();

            var chunkDataLogger = Collection.DataSourcesVm.Where(o => o.DataSource is DriveTrendDataSource).Select(o => o.DataSource as DriveTrendDataSource);

            foreach (var dataSourceVm in chunkDataLogger)
            {
                dataSourceVm.Reset();
            }

            base.ClearCommand.Execute(sender);
        }

        /// <summary>
        /// Opening a file is allowed only in dynamic mode.
        /// </summary>
        public override bool CanOpenFile(object sender)
        {
            return IsDynamic ? true : false;
        }

        /// <summary>
        /// Before a start, saving needs at least one data source, so an empty collection gives
        /// false; once started it is always true.
        /// </summary>
        public override bool CanSaveFile(object obj)
        {
            if (_isStarted == false)
                return Collection.DataSources.Any();
            else return true;
        }

        /// <summary>
        /// This is always the base DisabledCommand.
        /// </summary>
        public  ICommand SettingsCommand
        {
            get { return DisabledCommand;}
        }

        public ICommand SnapShotCommand
        {
             // Created on first access and reused afterwards.
             get { return _snapClickedCommand ?? (_snapClickedCommand = new DelegateCommand(DoSnapClick, CanDoSnapClick)); }
        }

        /// <summary>
        /// The file path is resolved first and is shared by both format branches. Any failure sets
        /// failed and reports it, and only a run without a failure shows the success popup with the
        /// path.
        /// </summary>
        private void DoSnapClick(object sender)
        {
            var failed = false;
            // A blank configured folder falls back to the process's current directory.
            var filepath = string.IsNullOrWhiteSpace(SnapFilePath) ? Environment.CurrentDirectory : SnapFilePath;
            var fName = string.IsNullOrWhiteSpace(SnapFileName) ? StringPool.ReadString(11893) : SnapFileName;
            // The extension defaults to the name of an enum member and is replaced by a fixed
            // string for one format value.
            var extension = ((MonitoringOptions.SnapShotFormats)ConstantPool.ReadInt32(2512)).ToString();
            if (SnapShotFormat == ConstantPool.ReadInt32(2516))
                extension = StringPool.ReadString(11902);
            // The same snapFile is used for writing and in the success message, so the popup shows
            // the path that was actually chosen.
            var snapFile = ReportExporter.NextAvailablePath(filepath, fName, extension);

            if (SnapShotFormat == ConstantPool.ReadInt32(2520))
            {
                try
                {
                    SnapshotSource snapshotSource;
                    // The out snapshotSource is only meaningful when snapped is true, and it is
                    // then used to rebuild the overlay options for the export.
                    var snapped = _targetSource.SnapToFile(snapFile, StringPool.ReadString(11909), out snapshotSource,
                        ConstantPool.ReadInt32(2524) != 0);

                    if (snapped)
                    {
                        var overlayOptions = _targetSource.ConvertOverlayOptionsDataBack(snapshotSource, ConstantPool.ReadInt32(2528) != 0);
                        var collector = new TrendDataCollector(Collection, MultiMonitorVm.OverlayVm.State, Logger,
                            overlayOptions, (TickUnit)ConstantPool.ReadInt32(2532));
                        var state = MultiMonitorVm.OverlayVm.State;

                        // Exports the x range currently in view, taken from the overlay state; a
                        // false result counts as a failure even though the snapshot file was
                        // written.
                        if (!collector.ExportRange(state.ViewAreaXmin, state.ViewAreaxMax))
                        {
                            failed = true;
                            Logger2.AddAndReport(new StatusMessage(AppHost.Localizer.Translate(StringPool.ReadString(11836)),
                                (StatusMessage.EventType)ConstantPool.ReadInt32(2540)));
                        }
                    }
                    else
                    {
                        // A false return from SnapToFile is reported with the same translated
                        // message as an export failure.
                        failed = true;
                        Logger2.AddAndReport(new StatusMessage(AppHost.Localizer.Translate(StringPool.ReadString(11836)),
                            (StatusMessage.EventType)ConstantPool.ReadInt32(2548)));
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are reported to the event store and also written to Logger with
                    // the file path and the exception message.
                    failed = true;
                    Logger2.AddAndReport(new StatusMessage(AppHost.Localizer.Translate(StringPool.ReadString(11836)),
                        (StatusMessage.EventType)ConstantPool.ReadInt32(2556)));
                    Logger.Error(AppHost.Localizer.Translate(StringPool.ReadString(11836)) + StringPool.ReadString(11881)
                                 + snapFile + StringPool.ReadString(11886) + e.Message);
                }
            }
            else if (SnapShotFormat == 0)
            {
                // If the sender is not a UIElement, the method returns early and shows no popup
                // and no error.
                var snapShotVisual = sender as UIElement;
                if (snapShotVisual == null)
                    return;

                try
                {
                    // Renders the sender element to snapFile.
                    ReportExporter.SaveVisualToPng(snapShotVisual, snapFile);
                }
                catch (Exception ex)
                {
                    failed = true;
                    Logger2.AddAndReport(new StatusMessage(AppHost.Localizer.Translate(StringPool.ReadString(11836)),
                        (StatusMessage.EventType)ConstantPool.ReadInt32(2588)));
                    Logger.Error(AppHost.Localizer.Translate(StringPool.ReadString(11836)) + StringPool.ReadString(11881)
                                 + snapFile + StringPool.ReadString(11886) + ex.Message);
                }
            }

            // Reached for a format that matches neither branch too, since failed only changes
            // inside them.
            if (failed == false)
            {
                SnapshotPopupText = AppHost.Localizer.Translate(StringPool.ReadString(11974)) + StringPool.ReadString(12027) + snapFile;
                IsSnapshotPopupOpen = true;
            }
        }

        private bool CanDoSnapClick(object sender)
        {
            // Directory.Exists returns false for a null, empty or missing path, so a blank
            // configured folder disables the command.
            return Directory.Exists(AppHost.Options.MonitorOptions.SnapFilePath);
        }

        /// <summary>
        /// These three properties write straight through to the shared options and raise no
        /// property change notification.
        /// </summary>
        public string SnapFilePath
        {
            get { return AppHost.Options.MonitorOptions.SnapFilePath; }
            set
            {
                AppHost.Options.MonitorOptions.SnapFilePath = value;
            }
        }

        public string SnapFileName
        {
            get { return AppHost.Options.MonitorOptions.SnapName; }
            set
            {
                AppHost.Options.MonitorOptions.SnapName = value;
            }
        }

        public int SnapShotFormat
        {
            get { return AppHost.Options.MonitorOptions.SnapShotFormat; }
            set
            {
                AppHost.Options.MonitorOptions.SnapShotFormat = value;
            }
        }

        /// <summary>
        /// Notifies only when the value actually changes.
        /// </summary>
        public bool IsSnapshotPopupOpen
        {
            get { return _isSnapshotPopupOpen; }
            set
            {

                if (_isSnapshotPopupOpen == value)
                    return;
                _isSnapshotPopupOpen = value;

                NotifyPropertyChanged(() => IsSnapshotPopupOpen);
            }
        }

        public string SnapshotPopupText
        {
            get { return _snapshotPopupText; }
            set
            {

                // Unlike IsSnapshotPopupOpen, this raises a notification on every set, even for
                // the same text.
                _snapshotPopupText = value;
                NotifyPropertyChanged(() => SnapshotPopupText);
            }
        }

        /// <summary>
        /// A run is recorded into a new trend database in the recording folder of the options.
        /// </summary>
        protected override ISession CreateSession()
        {
            // DefaultFileName is read here, so the file name comes from the time the session is
            // created.
            return new MonitorSQLiteSession(Logger, Path.Combine(AppHost.Options.MonitorOptions.RecordingFilePath, DefaultFileName));
        }

        private string DefaultFileName
        {
            get
            {
                // DateTime.Now is read once, so the date and time parts of the name come from the
                // same instant.
                var now = DateTime.Now;
                return StringPool.ReadString(12032) + now.ToString(StringPool.ReadString(12065)) + StringPool.ReadString(6180) + now.ToString(StringPool.ReadString(12082));
            }
        }

        /// <summary>
        /// Called through the dispatcher after a lost connection. IsRecording is derived from
        /// _recorder, so it has to be notified by hand after the stop.
        /// </summary>
        private void OnBackgroundDataLoaded()
        {
           _recorder.Stop();
            NotifyPropertyChanged(() => IsRecording);
            _clearCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Forwards the base clear command's change events so the wrapping command re-queries
        /// ClearCanExecute.
        /// </summary>
        private void ClearCommandOnCanExecuteChanged(object sender, EventArgs eventArgs)
        {
            _clearCommand.RaiseCanExecuteChanged();
        }
    }
}
