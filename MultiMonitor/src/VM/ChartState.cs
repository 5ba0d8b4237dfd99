/*
 * Keeps the state of a time chart: the data range (MinTick..MaxTick), the visible window
 * (ViewAreaXmin..ViewAreaxMax), an overview window capped at one day
 * (HistoGramMinTick..HistoGramMaxTick), the buffer's loaded bounds and a view-bound list of
 * breakpoint wrappers. Initialize attaches it once to a PointDataSourceCollection and an
 * IDataSourceBuffer. After that, the collection's MinTick and MaxTick changes drive the ranges:
 * auto-scroll slides Trend views to the newest data, and no view is left wider than 180 s. A
 * one-second timer compares the view with the range last passed to Buffer.InitFetch and requests a
 * new fetch when it moved, failed or sources were added. Commands move the overview by half its
 * width, clear the buffer and fetch on histogram mouse-up, and TearDown stops the timer and
 * detaches every handler Initialize attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Utils.Core.GUI.Trending;
using Utils.Core.GUI.Trending.Data;
using Logger = Utils.Core.IO.Monitoring.ILogger;
using Utils.GUI.Common.MVVM;
using Utils.Core.GUI.Trending.Utils;
using System.Collections.Specialized;
using System.Timers;
using Utils.Core.IO.Monitoring.Enums;
using Callbacks;

namespace MultiMonitor.VM
{
    public class ChartState : DispatcherViewModelBase, IChartState
    {
        /// <summary>
        /// Fraction of the overview width moved per left or right click: a 100 s overview moves by
        /// 50 s.
        /// </summary>
        private const double ScaleMoveCoef = 0.5;
        private const double SpanTolerance = 0.0;
        /// <summary>
        /// Width in seconds of the default data range and view set by PreInit, and the widest view
        /// DataSource_PropertyChanged leaves in place.
        /// </summary>
        private const double MaxInitSpanInSecond = 180.0;
        /// <summary>
        /// Count of the finest tick unit that sets MinViewAreaWidht.
        /// </summary>
        private const long MinWidthRelativeToRes = 100;
        /// <summary>
        /// Widest overview span in seconds (one day); reaching it makes IsSpanOverHistoGramLimit
        /// true and caps the overview.
        /// </summary>
        public const double HistoGramMaxWidhtTicks = 86400.0;

        /// <summary>
        /// View range, source count and success flag recorded by the last fetch request;
        /// RefreshTimer_Elapsed compares them with the current state to decide whether to fetch
        /// again.
        /// </summary>
        double myLastviewMin;
        double myLastviewMax;
        bool isInitFetched;
        int myLastDatasourceVmCount;
        /// <summary>
        /// Created stopped; Initialize and DataSource_DataSourceVmAdded start it only once sources
        /// exist, and DataSource_DataSourceVmRemoved stops it when none remain.
        /// </summary>
        private readonly System.Timers.Timer RefreshTimer;
        private readonly Logger logger;
        /// <summary>
        /// Backing list of the wrappers exposed by BreakPoints; it is changed only inside actions
        /// queued on the Dispatcher.
        /// </summary>
        private readonly ObservableCollection<HistoGramBreakPointVm> breakpoints;
        double minViewAreaWidth;

        public ChartState(Logger logger
            )
        {
            this.logger = logger;

            this.RefreshTimer = new System.Timers.Timer(1000.0);
            this.RefreshTimer.Elapsed += this.RefreshTimer_Elapsed;
            this.RefreshTimer.Interval = 1000.0;

            // Auto-scroll starts on; the left and right move commands turn it off.
            this.AutoScroll = true;

            // With no DataSource attached yet, this width is based on TickUnit.Day.
            this.MinViewAreaWidht = this.ComputeMinViewAreaWidth();
            this.breakpoints = new ObservableCollection<HistoGramBreakPointVm>();
            this.myBreakPoints = new ReadOnlyObservableCollection<HistoGramBreakPointVm>(breakpoints);

        }

        #region Data Source Set
        PointDataSourceCollection dataSource;
        public PointDataSourceCollection DataSource
        {
            get { return this.dataSource; }
            private set { this.dataSource = value; }
        }
        IDataSourceBuffer buffer;
        public IDataSourceBuffer Buffer
        {
            get { return this.buffer; }
            private set
            {
                this.buffer = value;
            }
        }

        /// <summary>
        /// Detaches the same handlers as TearDown except the breakpoint collection handler, and
        /// stops the timer.
        /// </summary>
        ~ChartState()
        {
            if (this.buffer != null)
            {
                this.buffer.lenghtOrPositionChanged -= this.Buffer_lenghtOrPositionChanged;
            }

            if (this.DataSource != null)
            {
                this.DataSource.PropertyChanged -= this.DataSource_PropertyChanged;
                this.DataSource.DataSourceVmAdded -= this.DataSource_DataSourceVmAdded;
                this.DataSource.DataSourceVmRemoved -= this.DataSource_DataSourceVmRemoved;
            }

            if (RefreshTimer != null)
            {
                this.RefreshTimer.Stop();
            }
        }
        /// <summary>
        /// Stops polling and detaches the event handlers.
        /// </summary>
        public void TearDown()
        {
            if (RefreshTimer != null)
            {
                this.RefreshTimer.Stop();
            }

            if (this.buffer != null)
            {
                this.buffer.lenghtOrPositionChanged -= this.Buffer_lenghtOrPositionChanged;
            }

            if (this.DataSource != null)
            {
                this.DataSource.PropertyChanged -= this.DataSource_PropertyChanged;
                this.DataSource.DataSourceVmAdded -= this.DataSource_DataSourceVmAdded;
                this.DataSource.DataSourceVmRemoved -= this.DataSource_DataSourceVmRemoved;
                this.DataSource.BreakPointsVm.CollectionChanged -= this.DataSource_BreakPointCollectionChanged;
            }
        }


        private Size breakPointCanvasSize;
        /// <summary>
        /// Write-only from outside; each new size is pushed to every breakpoint wrapper at once.
        /// </summary>
        public Size BreakPointCanvasSize
        {
            private get { return this.breakPointCanvasSize; }
            set
            {
                this.breakPointCanvasSize = value;
                this.UpdateBreakPoint();
            }
        }

        /// <summary>
        /// Passes the current canvas size to every wrapper; also run whenever MinTick or MaxTick is
        /// set.
        /// </summary>
        private void UpdateBreakPoint()
        {
            for (int i = 0; i < BreakPoints.Count; i++)
            {
                var one = BreakPoints[i];
                one.UpdateNewSize(this.BreakPointCanvasSize);
            }
        }

        #endregion


        #region Data Source Properties

        /// <summary>
        /// HistoGram BreakPoint Properties
        /// </summary>

        readonly ReadOnlyObservableCollection<HistoGramBreakPointVm> myBreakPoints;
        /// <summary>
        /// Read-only view of the wrapper list, so bindings see adds and removes but cannot change
        /// the list.
        /// </summary>
        public ReadOnlyObservableCollection<HistoGramBreakPointVm> BreakPoints
        {
            get { return this.myBreakPoints; }
        }

        #endregion
        /// <summary>
        /// Resets data range and view to 0..180 s; used for empty or short data and after a clear.
        /// Setting MinTick and MaxTick runs UpdateHistoGram, which reads DataSource.Type, so
        /// DataSource must already be set.
        /// </summary>
        private void PreInit()
        {
            this.MinTick = 0.0;
            this.MaxTick = MaxInitSpanInSecond;
            this.ViewAreaXmin = 0.0;
            this.ViewAreaxMax = MaxInitSpanInSecond;
        }

        public double MinViewAreaWidht
        {
            get { return this.minViewAreaWidth; }
            set
            {
                this.minViewAreaWidth = value;
                this.NotifyPropertyChanged(() => this.MinViewAreaWidht);
            }
        }

        /// <summary>
        /// Picks the finest PointTickUnit among the sources, starting from Day and treating a lower
        /// enum value as finer, then converts 100 of that unit to seconds with
        /// DataSourceUtils.FromTickToSeconds.
        /// </summary>
        double ComputeMinViewAreaWidth()
        {
            var SmallestTickUnit = TickUnit.Day;
            if (this.DataSource != null)
            {
                for (int i = 0; i < DataSource.DataSourcesVm.Count; i++)
                {
                    if (DataSource.DataSourcesVm[i].PointTickUnit < SmallestTickUnit)
                        SmallestTickUnit = DataSource.DataSourcesVm[i].PointTickUnit;
                }
            }
            return DataSourceUtils.FromTickToSeconds(SmallestTickUnit, MinWidthRelativeToRes);
        }


        /// <summary>
        /// IsViewInsideData is true only when a DataSource with at least one entry in DataSources
        /// exists and the whole view lies within its MinTick..MaxTick; data 0..250 with view
        /// 100..200 gives true, view 100..260 gives false.
        /// </summary>
        void ComputeislViewInsideDataSource()
        {
            if (this.DataSource != null)
            {
                if (this.DataSource.DataSources.Count > 0)
                {
                    if (this.ViewAreaXmin >= this.DataSource.MinTick)
                    {
                        if (this.ViewAreaxMax <= this.DataSource.MaxTick)
                        {
                            this.IsViewInsideData = true;
                            return;
                        }
                    }
                    this.IsViewInsideData = false;
                }
                else
                {
                    this.IsViewInsideData = false;
                }
            }
            else
            {
                this.IsViewInsideData = false;
            }
        }

        /// <summary>
        /// Trend collections count as empty or first time when they have no sources or a data span
        /// under 180 s, so short data keeps the 0..180 default; Alarm collections only when they
        /// have no sources. A null collection or any other type gives false. Trend data 0..120
        /// gives true, 0..250 gives false.
        /// </summary>
        private bool IsEmptyOrFirstTime()
        {
            
            if (this.dataSource != null)
            {
                if (dataSource.Type == PointDataSourceType.Trend)
                {
                    if (((dataSource.DataSourcesVm.Count > 0) && ((dataSource.MaxTick - dataSource.MinTick) < MaxInitSpanInSecond)) || (dataSource.DataSourcesVm.Count <= 0))                 
                       return true;
                }
                else if (dataSource.Type == PointDataSourceType.Alarm)
                {
                    if (dataSource.DataSourcesVm.Count <= 0) return true; 
                }
                
            }
            return false;           
        }


        
        /// <summary>
        /// Runs on each one-second tick. It requests a fetch when the view max moved (checked only
        /// with a Buffer), the view min moved, the last fetch did not succeed, or the view is
        /// unchanged but sources were added since. After a fetch of 100..200 with two sources,
        /// adding a third triggers a fetch on the next tick.
        /// </summary>
        private void RefreshTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if ((this.Buffer != null && this.myLastviewMax != this.ViewAreaxMax) ||
                (this.myLastviewMin != this.ViewAreaXmin
                || !this.isInitFetched
                || (this.myLastviewMax == this.ViewAreaxMax
                && this.myLastviewMin == this.ViewAreaXmin
                && this.DataSource.DataSourcesVm.Count > this.myLastDatasourceVmCount)))
            {
                this.HandlerOnHistogrammouseMouseUp(sender);
            }        
        }
        /// <summary>
        /// Reacts only to MinTick and MaxTick changes of the attached collection; anything else
        /// returns at once.
        /// </summary>
        private void DataSource_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if ((sender != this.DataSource) ||
                ((args.PropertyName != PropertyResolver.GetPropertyName<double>(() => this.DataSource.MaxTick))
                && (args.PropertyName != PropertyResolver.GetPropertyName<double>(() => this.DataSource.MinTick))))
                return;

            if (args.PropertyName == PropertyResolver.GetPropertyName<Double>(() => this.DataSource.MaxTick))
            {
                ComputeislViewInsideDataSource();

                // The chart's MaxTick follows the data only once past the empty-or-first-time
                // stage; before that it keeps the PreInit value.
                if (!IsEmptyOrFirstTime())
                    this.MaxTick = this.DataSource.MaxTick;

                // Auto-scroll keeps the view width and slides the view to the right edge: view
                // 100..200 with the data max rising to 250 gives 150..250.
                if ((this.DataSource.Type == PointDataSourceType.Trend)
                    && this.AutoScroll
                    && this.IsViewInsideData)
                {
                    // Read before ViewAreaxMax changes, since ViewAreaWidth is derived from both
                    // edges.
                    var ViewSpan = this.ViewAreaWidth;
                    if (IsEmptyOrFirstTime())
                        this.ViewAreaxMax = this.DataSource.MaxTick;
                    else
                        this.ViewAreaxMax = this.MaxTick;

                    this.ViewAreaXmin = this.ViewAreaxMax - ViewSpan;

                    // Over a day of data, the overview is pinned to the last 86400 s ending at the
                    // data max.
                    if (this.IsSpanOverHistoGramLimit)
                    {
                        this.HistoGramMaxTick = this.DataSource.MaxTick;
                        this.HistoGramMinTick = this.HistoGramMaxTick - ChartState.HistoGramMaxWidhtTicks;
                    }
                }
                else
                {
                    // Without auto-scroll, and with a buffer that disallows appending over the
                    // view, the right edge is set to MaxTick capped at 180; the left edge stays
                    // where it was.
                    if (!this.Buffer.AllowDataAppendOverVisibleArea && !IsEmptyOrFirstTime())
                    {
                        if (this.MaxTick > ChartState.MaxInitSpanInSecond)
                            this.ViewAreaxMax = ChartState.MaxInitSpanInSecond;
                        else
                            this.ViewAreaxMax = this.MaxTick;
                    }
                }

                // A collapsed view is widened back to the full chart range.
                if (this.ViewAreaXmin == this.ViewAreaxMax)
                {
                    this.ViewAreaXmin = this.MinTick;
                    this.ViewAreaxMax = this.MaxTick;
                }

            }
            else if (args.PropertyName == PropertyResolver.GetPropertyName<double>(() => this.DataSource.MinTick))
            {
                ComputeislViewInsideDataSource();

                if (!IsEmptyOrFirstTime())
                    this.MinTick = this.DataSource.MinTick;

                // With a single source, the view's left edge is pulled back to include earlier
                // data.
                if (this.DataSource.DataSourcesVm.Count == 1)
                {
                    if (this.MinTick < this.ViewAreaXmin)
                    {
                        this.ViewAreaXmin = this.MinTick;
                    }
                }
            }

            // Caps the view at 180 s by moving its left edge: view 0..300 becomes 120..300.
            if (this.ViewAreaxMax - this.ViewAreaXmin > ChartState.MaxInitSpanInSecond)
            {
                this.ViewAreaXmin = this.ViewAreaxMax - ChartState.MaxInitSpanInSecond;
            }

        }

        #region IChartState

        /// <summary>
        /// True when the chart's data range is at least 86400 s; read by DataSource_PropertyChanged
        /// and notified from UpdateHistoGram.
        /// </summary>
        public bool IsSpanOverHistoGramLimit
        {
            get
            {
                if (Math.Abs(MaxTick - MinTick) < SpanTolerance)
                    return false;

                if (TimeSpan.FromSeconds(MaxTick - MinTick) < TimeSpan.FromSeconds(ChartState.HistoGramMaxWidhtTicks))
                    return false;
                else
                    return true;
            }
        }
        /// <summary>
        /// For non-Trend data the overview follows MinTick and MaxTick, but its right edge is
        /// capped at one day (86400 s) past its left edge. Alarm data spanning 0..100000 gives an overview of
        /// 0..86400. For Trend data over a day the overview is left as the auto-scroll step set it.
        /// </summary>
        private void UpdateHistoGram()
        {
            if (Math.Abs(MaxTick - MinTick) < SpanTolerance)
                return;

            if (this.DataSource.Type != PointDataSourceType.Trend)
            {
                this.HistoGramMinTick = this.MinTick;
            }

            if (TimeSpan.FromSeconds(MaxTick - MinTick) < TimeSpan.FromSeconds(ChartState.HistoGramMaxWidhtTicks))
            {
                this.HistoGramMaxTick = this.MaxTick;
            }
            else
            {
                if (this.DataSource.Type != PointDataSourceType.Trend)
                {
                    this.HistoGramMaxTick = this.HistoGramMinTick + ChartState.HistoGramMaxWidhtTicks;
                }
            }
            // The flag has no backing field, so bindings are told to re-read it after the range
            // changes.
            this.NotifyPropertyChanged(() => this.IsSpanOverHistoGramLimit);
        }

        DelegateCommand moveRightButtonClickCommand;
        public ICommand MoveRightButtonClickCommand
        {
            get
            {
                return moveRightButtonClickCommand ??
                    (moveRightButtonClickCommand = new DelegateCommand(param => this.HandlerOnRightButtonClick(param),
                                    param => this.CommandCanExecuteHandlerOnRightButtonClick(param)));
            }
        }

        /// <summary>
        /// Enabled while the overview's right edge is short of MaxTick.
        /// </summary>
        private bool CommandCanExecuteHandlerOnRightButtonClick(object parameter)
        {
            return (this.HistoGramMaxTick < this.MaxTick);

        }
        /// <summary>
        /// Slides the overview right by half its width without passing MaxTick, and shifts the view
        /// by the same amount. Overview 0..100 with MaxTick 130: a step of 50 would reach 150, so
        /// it is cut to 30, giving overview 30..130 and the view moved right by 30.
        /// </summary>
        private void HandlerOnRightButtonClick(object parameter)
        {
            // Turned off so that arriving data does not pull the view back to the newest edge.
            this.AutoScroll = false;
            var currentspan = this.HistoGramMaxTick - this.HistoGramMinTick;
            var tempsize = currentspan * ScaleMoveCoef;
            var tempmax = this.HistoGramMaxTick + tempsize;
            if (tempmax > this.MaxTick)
            {
                tempsize = this.MaxTick - this.HistoGramMaxTick;
                tempmax = this.MaxTick;
            }
            this.HistoGramMinTick = tempmax - currentspan;
            this.HistoGramMaxTick = tempmax;

            this.ViewAreaXmin = this.ViewAreaXmin + tempsize;
            this.ViewAreaxMax = this.ViewAreaxMax + tempsize;
        }

        DelegateCommand moveLeftButtonClickCommand;
        public ICommand MoveLeftButtonClickCommand
        {
            get
            {
                return moveLeftButtonClickCommand ??
                    (moveLeftButtonClickCommand = new DelegateCommand(param => this.HandlerOnLeftButtonClick(param),
                                    param => this.CommandCanExecuteHandlerOnLeftButtonClick(param)));
            }
        }
        /// <summary>
        /// Enabled while the overview's left edge is past MinTick.
        /// </summary>
        private bool CommandCanExecuteHandlerOnLeftButtonClick(object parameter)
        {
            return (this.HistoGramMinTick > this.MinTick);
        }
        /// <summary>
        /// Mirror of the right move: overview 40..140 with MinTick 0 would step 50 to -10, so the
        /// step is cut to 40, giving overview 0..100 and the view moved left by 40.
        /// </summary>
        private void HandlerOnLeftButtonClick(object parameter)
        {
            this.AutoScroll = false;
            var currentspan = this.HistoGramMaxTick - this.HistoGramMinTick;
            var tempsize = currentspan * ScaleMoveCoef;
            var tempmin = this.HistoGramMinTick - tempsize;
            if (tempmin < this.MinTick)
            {
                tempsize = this.HistoGramMinTick - this.MinTick;
                tempmin = this.MinTick;
            }
            this.HistoGramMinTick = tempmin;
            this.HistoGramMaxTick = tempmin + currentspan;
            this.ViewAreaxMax = this.ViewAreaxMax - tempsize;
            this.ViewAreaXmin = this.ViewAreaXmin - tempsize;
        }
        DelegateCommand histogrammouseup;
        public DelegateCommand HistogramMouseUp
        {
            get
            {
                return histogrammouseup ??
                    (histogrammouseup = new DelegateCommand(param => this.HandlerOnHistogrammouseMouseUp(param),
                                    param => this.CommandCanExecuteHandlerOnHistogrammouseMouseUp(param)));
            }
        }
        /// <summary>
        /// Always enabled.
        /// </summary>
        private bool CommandCanExecuteHandlerOnHistogrammouseMouseUp(object parameter)
        {
            return true;

        }
        /// <summary>
        /// Fetches only for buffers that disallow appending over the visible area. The requested
        /// view is recorded before the call so RefreshTimer_Elapsed can compare against it. The
        /// source count is stored only when InitFetch succeeds; a false result leaves isInitFetched
        /// false, so the next timer tick retries.
        /// </summary>
        private void HandlerOnHistogrammouseMouseUp(object parameter)
        {
            if (!this.Buffer.AllowDataAppendOverVisibleArea)
            {
                this.myLastviewMin = this.ViewAreaXmin;
                this.myLastviewMax = this.ViewAreaxMax;

                this.isInitFetched = this.Buffer.InitFetch(this.ViewAreaXmin, this.ViewAreaxMax);
                if (this.isInitFetched)
                {
                    this.myLastDatasourceVmCount = this.DataSource.DataSourcesVm.Count;
                }
            }

        }

        DelegateCommand clearbuffercommand;
        public ICommand ClearCommand
        {
            get
            {
                return clearbuffercommand ??
                    (clearbuffercommand = new DelegateCommand(param => this.HandlerOnClearBufferClick(param),
                                    param => this.CommandCanExecuteHandlerOnClearBufferClick(param)));
            }
        }

        /// <summary>
        /// Enabled only when the buffer reports both a lower and an upper loaded bound;
        /// Buffer_lenghtOrPositionChanged makes the UI query this again.
        /// </summary>
        private bool CommandCanExecuteHandlerOnClearBufferClick(object parameter)
        {
            if (this.Buffer != null && this.Buffer.MaxTickBuffer != null && this.Buffer.MinTickBuffer != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Drops the buffered points and resets ranges and view to the 0..180 s default.
        /// </summary>
        private void HandlerOnClearBufferClick(object parameter)
        {
            this.Buffer.ClearSignalPointData();
            this.PreInit();
        }


        /// <summary>
        /// Binds only while DataSource and Buffer are both still null: it attaches the handlers,
        /// sets the initial ranges and returns true. Otherwise it changes nothing and returns
        /// false. DataSource is assigned before any tick property is set, because those setters
        /// reach UpdateHistoGram.
        /// </summary>
        public bool Initialize(PointDataSourceCollection datasource, IDataSourceBuffer buffer)
        {
            if (this.DataSource == null && this.Buffer == null)
            {
                this.DataSource = datasource;
                this.Buffer = buffer;

                if (this.DataSource != null)
                {
                    this.DataSource.PropertyChanged += this.DataSource_PropertyChanged;
                    datasource.DataSourceVmAdded += this.DataSource_DataSourceVmAdded;
                    datasource.DataSourceVmRemoved += this.DataSource_DataSourceVmRemoved;
                    datasource.BreakPointsVm.CollectionChanged += this.DataSource_BreakPointCollectionChanged;

                    this.MinViewAreaWidht = this.ComputeMinViewAreaWidth();
                    // Empty or short data gets the 0..180 default. Otherwise the view starts at 0
                    // and spans at most 180 s: data 0..500 gives view 0..180, and Alarm data 0..90
                    // gives 0..90.
                    if (this.IsEmptyOrFirstTime())
                    {
                        this.PreInit();
                    }
                    else
                    {
                        // Set before MinTick, so the view starts at 0 even when the data starts
                        // later.
                        this.ViewAreaXmin = 0.0;
                        this.MinTick = this.DataSource.MinTick;
                        this.MaxTick = this.DataSource.MaxTick;
                        if (this.MaxTick > ChartState.MaxInitSpanInSecond)
                            this.ViewAreaxMax = ChartState.MaxInitSpanInSecond;
                        else
                            this.ViewAreaxMax = this.MaxTick;
                    }


                    // The timer starts here only when sources already exist; otherwise
                    // DataSource_DataSourceVmAdded starts it.
                    if (this.DataSource.DataSourcesVm.Count > 0)
                    {
                        this.RefreshTimer.Start();
                    }
                }

                if (this.Buffer != null)
                {
                    this.Buffer.lenghtOrPositionChanged += this.Buffer_lenghtOrPositionChanged;
                }
                return true;
            }
            return false;

        }


        /// <summary>
        /// Adds and removes are queued on the dispatcher because the breakpoints collection is
        /// bound to the view. A Reset is queued the same way, so it runs after earlier queued changes.
        /// </summary>
        void DataSource_BreakPointCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Ignores events from any collection other than the one currently attached.
            if (sender != this.DataSource.BreakPointsVm)
                return;

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                System.Windows.Threading.DispatcherOperation dispatcherOperation = this.Dispatcher.BeginInvoke(
                    (Action)(() =>
                {
                    foreach (var item in e.NewItems)
                    {
                        // Items that are not BreakPointVm become null and are skipped by
                        // AddOneBreakPointToHistoGram.
                        this.AddOneBreakPointToHistoGram(item as BreakPointVm);
                    }

                }));
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                DataSource_RemoveBreakPoint(e);
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                DataSourceBreakPoints_Reset();
            }
        }
        /// <summary>
        /// Wraps a source breakpoint with the current canvas size and this ChartState.
        /// </summary>
        void AddOneBreakPointToHistoGram(BreakPointVm item)
        {
            if (item == null)
                return;

            this.breakpoints.Add(new HistoGramBreakPointVm(item, this.BreakPointCanvasSize, this));
        }
        /// <summary>
        /// Removes wrappers whose BreakPointVm equals the given item under ==.
        /// </summary>
        void RemoveOneBreakPointToHistoGram(BreakPointVm item)
        {
            if (item == null)
                return;

            for (int i = 0; i < breakpoints.Count; i++)
            {
                var curItem = this.breakpoints[i];
                if (curItem.BreakPointVm == item)
                    this.breakpoints.Remove(curItem);
            }
        }


        DelegateCommand commandInvalidateView;
        /// <summary>
        /// Assigned from outside; when set, it is run with this state as parameter after each
        /// source add or remove, if CanExecute allows.
        /// </summary>
        public DelegateCommand CommandInvalidateView
        {
            get { return this.commandInvalidateView; }
            set { this.commandInvalidateView = value; }
        }


        /// <summary>
        /// Resets to the default range when the remaining data is empty or short, and stops the
        /// timer when no sources remain. The fetch snapshot is re-based on the buffer's loaded
        /// bounds (0 when a bound is null) and the new source count, so the next tick compares
        /// against what the buffer holds. The finest tick unit may have changed, so the minimum
        /// width is recomputed.
        /// </summary>
        private void DataSource_DataSourceVmRemoved(PointDataSourceCollection sender, PointDataSourceVM item)
        {
            if (this.IsEmptyOrFirstTime())
            {
                this.PreInit();
            }

            if (this.commandInvalidateView != null)
            {
                if (this.commandInvalidateView.CanExecute(this))
                {
                    this.commandInvalidateView.Execute(this);
                }
            }

            if (this.DataSource != null)
            {
                if (this.DataSource.DataSourcesVm.Count <= 0)
                {
                    this.RefreshTimer.Stop();
                }
            }

            this.myLastviewMax = (this.Buffer.MaxTickBuffer == null) ? 0 : this.Buffer.MaxTickBuffer.Value;
            this.myLastviewMin = (this.Buffer.MinTickBuffer == null) ? 0 : this.Buffer.MinTickBuffer.Value;
            this.myLastDatasourceVmCount = sender.DataSourcesVm.Count;
            this.MinViewAreaWidht = this.ComputeMinViewAreaWidth();
        }

        /// <summary>
        /// Restarts the timer when a source arrives while it is stopped; the minimum width is
        /// recomputed only in that case.
        /// </summary>
        private void DataSource_DataSourceVmAdded(PointDataSourceCollection sender, PointDataSourceVM item)
        {
            if (this.commandInvalidateView != null)
            {
                if (this.commandInvalidateView.CanExecute(this))
                {
                    this.commandInvalidateView.Execute(this);
                }
            }


            if (this.DataSource != null)
            {
                if (this.DataSource.DataSourcesVm.Count > 0)
                {
                    if (!this.RefreshTimer.Enabled)
                    {
                        this.RefreshTimer.Start();
                        this.MinViewAreaWidht = this.ComputeMinViewAreaWidth();
                    }
                }
            }

        }


        bool autoscroll;
        public bool AutoScroll
        {
            get
            {
                return this.autoscroll;
            }
            set
            {
                this.autoscroll = value;
                this.NotifyPropertyChanged(() => this.AutoScroll);
            }
        }

        bool isviewinsidedata;
        public bool IsViewInsideData
        {
            get
            {
                return this.isviewinsidedata;
            }
            set
            {
                // Notifies only on a real change, since the flag is recomputed on every write to a
                // view edge.
                if (this.isviewinsidedata == value)
                    return;

                this.isviewinsidedata = value;
                this.NotifyPropertyChanged(() => this.IsViewInsideData);
            }
        }

        /// <summary>
        /// Called by the buffer with its loaded bounds; a null bound is shown as 0. The clear
        /// command's CanExecuteChanged is raised through the Dispatcher.
        /// </summary>
        private void Buffer_lenghtOrPositionChanged(double? min, double? max)
        {
            this.BufferMin = min ?? 0.0;
            this.BufferMax = max ?? 0.0;

            if (this.clearbuffercommand != null)
                this.Dispatcher.BeginInvoke(
               (Action)(() =>
               {
                   this.clearbuffercommand.RaiseCanExecuteChanged();
               }));
        }


        #endregion

        #region IChartView


        double bufferMin;
        public double BufferMin
        {
            get
            {
                return this.bufferMin;
            }
            set
            {
                this.bufferMin = value;
                this.NotifyChanged(PropertyResolver.GetPropertyName(() => this.BufferMin));
            }
        }
        double bufferMax;
        public double BufferMax
        {
            get
            {
                return this.bufferMax;
            }
            set
            {
                this.bufferMax = value;
                this.NotifyChanged(PropertyResolver.GetPropertyName(() => this.BufferMax));
            }
        }

        double viewAreaMax;
        public double ViewAreaxMax
        {
            get
            {
                return this.viewAreaMax;
            }
            // Every edge write also notifies ViewAreaWidth and recomputes IsViewInsideData, so
            // setting both edges in turn evaluates the flag once for the intermediate pair.
            set
            {
                this.viewAreaMax = value;
                this.NotifyChanged(PropertyResolver.GetPropertyName(() => this.ViewAreaxMax));
                this.NotifyChanged(PropertyResolver.GetPropertyName(() => this.ViewAreaWidth));
                this.ComputeislViewInsideDataSource();
            }
        }

        double viewAreamin;
        public double ViewAreaXmin
        {
            get
            {
                return this.viewAreamin;
            }
            set
            {
                this.viewAreamin = value;
                this.NotifyChanged(PropertyResolver.GetPropertyName(() => this.ViewAreaXmin));
                this.NotifyChanged(PropertyResolver.GetPropertyName(() => this.ViewAreaWidth));
                this.ComputeislViewInsideDataSource();
            }
        }




        /// <summary>
        /// A zero-width view reports 1, so the auto-scroll step never copies a zero span: view
        /// 50..50 gives 1.
        /// </summary>
        public double ViewAreaWidth
        {
            get
            {
                var toReturn = this.ViewAreaxMax - this.ViewAreaXmin;
                if (toReturn == 0)
                {
                    return 1;
                }
                else
                {
                    return toReturn;
                }
            }
        }

        double histotmin;
        public double HistoGramMinTick
        {
            get { return this.histotmin; }
            // Each overview edge change queues a fresh CanExecute query for the matching move
            // command on the Dispatcher.
            set
            {
                this.histotmin = value;
                this.NotifyPropertyChanged(() => this.HistoGramMinTick);
                if (moveLeftButtonClickCommand != null)
                    this.Dispatcher.BeginInvoke((Action)(() => { this.moveLeftButtonClickCommand.RaiseCanExecuteChanged(); }));
            }
        }

        double histotmax;
        public double HistoGramMaxTick
        {
            get { return this.histotmax; }
            set
            {
                this.histotmax = value;
                this.NotifyPropertyChanged(() => this.HistoGramMaxTick);
                if (this.moveRightButtonClickCommand != null)
                    this.Dispatcher.BeginInvoke((Action)(() => { this.moveRightButtonClickCommand.RaiseCanExecuteChanged(); }));
            }
        }

        double maxtick;
        public double MaxTick
        {
            get
            {
                return this.maxtick;
            }
            // Setting MaxTick refreshes breakpoint wrappers, recomputes the overview and
            // re-queries the right move command; MinTick does the same for the left one.
            set
            {
                this.maxtick = value;
                this.NotifyChanged(PropertyResolver.GetPropertyName(() => this.MaxTick));
                this.UpdateBreakPoint();
                this.UpdateHistoGram();

                if (this.moveRightButtonClickCommand != null)
                    this.Dispatcher.BeginInvoke((Action)(() => { this.moveRightButtonClickCommand.RaiseCanExecuteChanged(); }));
            }
        }

        double mintick;
        public double MinTick
        {
            get
            {
                return this.mintick;
            }
            set
            {
                this.mintick = value;
                this.NotifyChanged(PropertyResolver.GetPropertyName(() => this.MinTick));
                this.UpdateBreakPoint();
                this.UpdateHistoGram();

                if (this.moveLeftButtonClickCommand != null)
                    this.Dispatcher.BeginInvoke((Action)(() => { this.moveLeftButtonClickCommand.RaiseCanExecuteChanged(); }));
            }
        }



        #endregion

        void DataSourceBreakPoints_Reset()
        {
            this.Dispatcher.BeginInvoke((Action)(() => { this.breakpoints.Clear(); }));
        }

        /// <summary>
        /// Each old item is removed inside one action queued on the Dispatcher.
        /// </summary>
        void DataSource_RemoveBreakPoint(NotifyCollectionChangedEventArgs e)
        {
            System.Windows.Threading.DispatcherOperation dispatcherOperation =
                this.Dispatcher.BeginInvoke((Action)(() =>
            {
                foreach (var item in e.OldItems)
                {
                    this.RemoveOneBreakPointToHistoGram(item as BreakPointVm);
                }

            }));
        }

    }
}
