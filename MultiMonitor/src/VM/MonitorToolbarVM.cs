using System;
using System.Linq;
using System.Windows.Input;
using Utils.Core.IO.Monitoring;
using MultiMonitor.VM.Core;
using Recording.Models;
using Utils.Core.GUI.Trending.Utils;
using Utils.GUI.Common.MVVM;
using Utils.GUI.Trending.AsyncWriter;

namespace MultiMonitor.VM
{
    /// <summary>
    /// The tool bar of the multi-monitoring view: starts and stops the live sources (and records
    /// them when a session is given), clears the chart, and offers opening and saving.
    /// </summary>
    public class MonitorToolbarVM : ViewModelBase
    {
        protected DelegateCommand _saveCommand;
        protected bool _isStarted;
        private DelegateCommand _recordingCommand;
        private DelegateCommand _clearCommand;
        private DelegateCommand _openCommand;
        private DelegateCommand _disabledCommand;
        protected PointSourceCollectionRecorder _recorder;
        private bool _isDynamic = true;

        public MonitorToolbarVM(MultiMonitorVM multiMonitorVm, PointDataSourceCollection collection, ILogger logger)
        {
            MultiMonitorVm = multiMonitorVm;
            Collection = collection;
            Logger = logger;
            _saveCommand = new DelegateCommand(o => Raise(SaveRequested), CanSaveFile);
        }

        /// <summary>
        /// Raised when the user asks to save the chart.
        /// </summary>
        public event EventHandler SaveRequested;

        /// <summary>
        /// Raised when the user asks to open a recording.
        /// </summary>
        public event EventHandler OpenRequested;

        public MultiMonitorVM MultiMonitorVm { get; private set; }

        public PointDataSourceCollection Collection { get; private set; }

        public ILogger Logger { get; private set; }

        public ulong MinSampleInterval { get; set; }

        public ulong MaxSampleInterval { get; set; }

        /// <summary>
        /// True while the chart shows live sources rather than an opened recording.
        /// </summary>
        public bool IsDynamic
        {
            get { return _isDynamic; }
            set
            {
                _isDynamic = value;
                NotifyPropertyChanged(() => IsDynamic);
            }
        }

        public virtual bool IsRecording
        {
            get { return _recorder != null && _recorder.IsRecording; }
            set { }
        }

        public bool VerticalRulersEnabled
        {
            get { return MultiMonitorVm.OverlayVm.VerticalRulersEnabled; }
            set
            {
                MultiMonitorVm.OverlayVm.VerticalRulersEnabled = value;
                NotifyPropertyChanged(() => VerticalRulersEnabled);
            }
        }

        public bool HorizontalRulersEnabled
        {
            get { return MultiMonitorVm.OverlayVm.HorizontalRulersEnabled; }
            set
            {
                MultiMonitorVm.OverlayVm.HorizontalRulersEnabled = value;
                NotifyPropertyChanged(() => HorizontalRulersEnabled);
            }
        }

        /// <summary>
        /// Starts the live sources, or stops them when they run.
        /// </summary>
        public ICommand RecordingCommand
        {
            get
            {
                return _recordingCommand ?? (_recordingCommand = new DelegateCommand(o =>
                {
                    if (_isStarted)
                        Stop(o);
                    else
                        Start(o);
                }, RecordingCanExecute));
            }
        }

        public ICommand ClearCommand
        {
            get { return _clearCommand ?? (_clearCommand = new DelegateCommand(Clear, o => !_isStarted)); }
        }

        public ICommand SaveCommand
        {
            get { return _saveCommand; }
        }

        public ICommand OpenCommand
        {
            get { return _openCommand ?? (_openCommand = new DelegateCommand(o => Raise(OpenRequested), CanOpenFile)); }
        }

        /// <summary>
        /// A command that can never run, for tool bar buttons without a function.
        /// </summary>
        public ICommand DisabledCommand
        {
            get { return _disabledCommand ?? (_disabledCommand = new DelegateCommand(o => { }, o => false)); }
        }

        public virtual bool CanOpenFile(object sender)
        {
            return !_isStarted;
        }

        public virtual bool CanSaveFile(object sender)
        {
            return Collection.DataSources.Any();
        }

        protected virtual bool RecordingCanExecute(object sender)
        {
            return IsDynamic && Collection.DataSources.Any();
        }

        /// <summary>
        /// The session a run is recorded into; none by default, so runs are only shown.
        /// </summary>
        protected virtual ISession CreateSession()
        {
            return null;
        }

        protected virtual void Start(object sender)
        {
            foreach (IControllableDataSource source in Collection.DataSources.OfType<IControllableDataSource>())
                source.Start();
            _isStarted = true;

            ISession session = Collection.DataSources.Any() ? CreateSession() : null;
            if (session != null)
            {
                TickUnit unit = Collection.DataSources.First().PointTickUnit;
                _recorder = new PointSourceCollectionRecorder(Collection, MultiMonitorVm.State, Logger, session, unit);
                _recorder.ContinuousMonitorErrorOccured += OnContinuousMonitorError;
                if (!_recorder.Initialize())
                    Logger.Error("Recording could not be started.");
            }
            RaiseStateChanged();
        }

        protected virtual void Stop(object sender)
        {
            foreach (IControllableDataSource source in Collection.DataSources.OfType<IControllableDataSource>())
                source.Stop();
            _isStarted = false;

            if (_recorder != null && _recorder.IsRecording)
                _recorder.Stop();
            RaiseStateChanged();
        }

        private void Clear(object sender)
        {
            foreach (IControllableDataSource source in Collection.DataSources.OfType<IControllableDataSource>())
                source.Reset();
            ICommand clearChart = MultiMonitorVm.State.ClearCommand;
            if (clearChart.CanExecute(sender))
                clearChart.Execute(sender);
        }

        /// <summary>
        /// Told of the recorder's write errors; nothing is done with them here.
        /// </summary>
        protected virtual void OnContinuousMonitorError(ContinuousMonitor.ContinuousMonitorError error)
        {
        }

        private void RaiseStateChanged()
        {
            NotifyPropertyChanged(() => IsRecording);
            if (_recordingCommand != null)
                _recordingCommand.RaiseCanExecuteChanged();
            if (_clearCommand != null)
                _clearCommand.RaiseCanExecuteChanged();
            if (_openCommand != null)
                _openCommand.RaiseCanExecuteChanged();
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
