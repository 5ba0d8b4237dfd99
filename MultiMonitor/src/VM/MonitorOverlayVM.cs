/*
 * Backs a chart overlay. It merges the signals of every data source in a PointDataSourceCollection
 * into one read-only list with each signal held once, and keeps four rulers: Left and Right in
 * x-axis units, Top and Bottom in pixels. It exposes WPF commands for lasso zoom, ruler zoom,
 * centering rulers, zoom undo, and deleting and stepping through breakpoints. The x window is read
 * and written directly on the shared ChartState, while y ranges are written into each SignalVM's
 * Min and Max; lasso and ruler zooms record a ZoomRequest in ZoomService so ZoomOutCommand can
 * restore the window, signal ranges and horizontal rulers. Handlers attached in the constructor
 * and for each data source, device and signal are detached by TearDown, and redraws go through the
 * view-supplied CommandInvalidateView.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Callbacks;
using MultiMonitor.Overlay;
using MultiMonitor.View;
using Utils.Core.GUI.Trending;
using Utils.Core.GUI.Trending.Data;
using Utils.GUI.Common.MVVM;

namespace MultiMonitor.VM
{
    public class MonitorOverlayVM : DispatcherViewModelBase
    {
        /// <summary>
        /// Zoom history. LassoZoomCommandHandle and RulerZoom add entries through SetRetunDelta,
        /// and WindowPan and RulerZoom take entries back with Prev.
        /// </summary>
        readonly ZoomService _zoomHistoryHandler;
        /// <summary>
        /// Backing list for Signals: the union of the SignalsVM lists of all attached data sources,
        /// each signal held once. Only the data-source handlers below add or remove items.
        /// </summary>
        readonly ObservableCollection<SignalVM> _draggingSignals;
        /// <summary>
        /// Holds the same collection as _collection; TearDown uses this one to detach handlers and
        /// skips that step when it is null.
        /// </summary>
        readonly PointDataSourceCollection _dataSourcesVmCollection;
        /// <summary>
        /// Target of RemoveBreakPoint in DeleteBreakPoint.
        /// </summary>
        readonly PointDataSourceCollection _collection;
        /// <summary>
        /// Queried for y values under the vertical rulers in Rebind, and the backing store of
        /// DrawStyle and DrawMode.
        /// </summary>
        readonly IRenderer _renderer;
        BreakPointVm _selectedBreakPoint;
        ReadOnlyObservableCollection<BreakPointVm> _breakPoints;
        bool _lassoZoom;
        bool _verticalRulers;
        bool _horizontalRuler;
        bool _bindVerticalRulers;
        DelegateCommand _lassoZoomCmd;
        DelegateCommand _windowPan;
        DelegateCommand _centerZoomCmd;
        DelegateCommand _rulerZoomCmd;
        DelegateCommand _deleteBreakPoint;
        DelegateCommand _nextBookmarkCmd;
        DelegateCommand _previousBookmarkCmd;
        DelegateCommand _rulersBindingCmd;
        /// <summary>
        /// Anchor for bookmark navigation: the breakpoint last jumped to. While it is null, a
        /// forward step picks the earliest breakpoint and a backward step finds nothing.
        /// </summary>
        BreakPointVm _lastbreakPointVmHandled;

        /// <summary>
        /// The signal list and its change handler are set up before the data sources are merged, so
        /// signals added by the loop below get their PropertyChanged handlers through
        /// _Signals_CollectionChanged.
        /// </summary>
        public MonitorOverlayVM(ChartState state, PointDataSourceCollection collection, IRenderer render, HORIZONTAL_AXIS_DISPLAY_UNIT unit)
        {
            //create ZoomService
            _zoomHistoryHandler = new ZoomService();
            // Lasso zoom starts enabled; the setter only stores and notifies because no command
            // exists yet.
            LassoZoomEnabled = true;

            Rulers = new Dictionary<RulerType, Ruler>();

            //subscribe to signal property changed 
            _draggingSignals=new ObservableCollection<SignalVM>();
            Signals=new ReadOnlyObservableCollection<SignalVM>(_draggingSignals);
            foreach (var signal in _draggingSignals)
                signal.PropertyChanged += _Signals_PropertyChanged;
            _draggingSignals.CollectionChanged += _Signals_CollectionChanged;

            _collection = collection;
            //initilize renderer object
            _renderer = render;
            State = state;
            XAxisUnit = unit;
            // With a null collection, no data sources, signals or breakpoints are attached, and
            // BreakPoints stays null.
            if (collection != null)
            {
                _dataSourcesVmCollection = collection;
                //set property changed event for all signal in each data source and for each device in each signal
                for (var i = 0; i < collection.DataSourcesVm.Count; i++)
                {
                    var dataSource = collection.DataSourcesVm[i];
                    // Runs the same path as a later DataSourceVmAdded event: merges the source's
                    // signals and attaches source and device handlers.
                    PointDataSourceVM_DataSourceVmAdded(dataSource);
                }
                collection.DataSourceVmAdded += Collection_DataSourceVmAdded;
                collection.DataSourceVmRemoved += Collection_DataSourceVmRemoved;
                NotifyPropertyChanged(() => Signals);
                // BreakPoints shares the collection's read-only list. Only its change notification
                // is observed here, to reset navigation and re-query the bookmark commands.
                BreakPoints = collection.BreakPointsVm;
                ((INotifyCollectionChanged)collection.BreakPointsVm).CollectionChanged += BreakPointsVmOnCollectionChanged;
            }

            //add pan and zoom event handler
            if (State != null)
                State.PropertyChanged += UpdateLinesProperty;
            //add rulers to collection and set thier default position
            Rulers.Add(RulerType.Right, new Ruler(RulerType.Right));
            // Left and Right are compared with the x view window and Top and Bottom with the view
            // height (see PublishVerticalGridLinePositions and PublishGridLinePositions); both
            // vertical rulers start at 100.
            Rulers[RulerType.Right].Position = 100;
            // The handler is attached after the first Position assignment, so construction does
            // not trigger Rebind. Only Left and Right are observed, because only they feed
            // per-signal values through the renderer.
            Rulers[RulerType.Right].PropertyChanged += RulersOnPropertyChanged;
            Rulers.Add(RulerType.Left, new Ruler(RulerType.Left));
            Rulers[RulerType.Left].Position = 100;
            Rulers[RulerType.Left].PropertyChanged += RulersOnPropertyChanged;
            Rulers.Add(RulerType.Top, new Ruler(RulerType.Top));
            // Top and Bottom get no handler; their per-signal values are computed on demand by
            // HorizontalRulerMoveCommand.
            Rulers[RulerType.Top].Position = 25;
            Rulers.Add(RulerType.Bottom, new Ruler(RulerType.Bottom));
            Rulers[RulerType.Bottom].Position = 75;

            // The ruler properties index into Rulers, so these notifications are raised only after
            // all four entries exist.
            NotifyPropertyChanged(() => Left);
            NotifyPropertyChanged(() => Top);
            NotifyPropertyChanged(() => Bottom);
            NotifyPropertyChanged(() => Right);
            //define List for gridlines
            GridLinePositions = new ObservableCollection<double>();
        }

        /// <summary>
        /// Events from any sender that is not a ReadOnlyObservableCollection&lt;BreakPointVm&gt;
        /// are ignored entirely, removals included.
        /// </summary>
        void BreakPointsVmOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var readOnlyCollection = sender as ReadOnlyObservableCollection<BreakPointVm>;
            if (readOnlyCollection == null)
                return;
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // If the breakpoint used as navigation anchor is removed, the anchor is cleared,
                // so the next forward step restarts from the earliest breakpoint rather than
                // measuring from a tick that is no longer listed.
                if (e.OldItems.Contains(_lastbreakPointVmHandled))
                    _lastbreakPointVmHandled = null;
            }
            // Without a running WPF Application there is no dispatcher to post to, so the
            // can-execute refresh is skipped.
            if (Application.Current == null)
                return;
            // Posted asynchronously rather than run inline. The commands are created lazily by
            // their getters and may still be null.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_nextBookmarkCmd != null)
                    _nextBookmarkCmd.RaiseCanExecuteChanged();
                if (_previousBookmarkCmd != null)
                    _previousBookmarkCmd.RaiseCanExecuteChanged();
            }));
        }

        /// <summary>
        /// Detaches the handlers attached to the collection, its data sources, the signal list,
        /// State and the rulers. MultiMonitorVM.TearDown calls this when the view is closed.
        /// </summary>
        public void TearDown()
        {
            // Mirrors the constructor: collection events first, then each data source through the
            // same removal path used for DataSourceVmRemoved, which also takes its signals out of
            // Signals and detaches device handlers.
            if (_dataSourcesVmCollection != null)
            {
                _dataSourcesVmCollection.DataSourceVmAdded -= Collection_DataSourceVmAdded;
                _dataSourcesVmCollection.DataSourceVmRemoved -= Collection_DataSourceVmRemoved;
                ((INotifyCollectionChanged)_dataSourcesVmCollection.BreakPointsVm).CollectionChanged -= BreakPointsVmOnCollectionChanged;
                if (_dataSourcesVmCollection.DataSources != null)
                    foreach (var dataSource in _dataSourcesVmCollection.DataSourcesVm)
                        PointDataSourceVM_DataSourceVmRemoved(dataSource);
            }
            // Signals still in the list lose their PropertyChanged handler here.
            if (_draggingSignals != null)
            {
                _draggingSignals.CollectionChanged -= _Signals_CollectionChanged;
                foreach (var signal in _draggingSignals)
                    signal.PropertyChanged -= _Signals_PropertyChanged;
            }
            if (State != null)
                State.PropertyChanged -= UpdateLinesProperty;
            // Only Left and Right carried RulersOnPropertyChanged, so Top and Bottom need nothing.
            if (Rulers.ContainsKey(RulerType.Left)) Rulers[RulerType.Left].PropertyChanged -= RulersOnPropertyChanged;
            if (Rulers.ContainsKey(RulerType.Right)) Rulers[RulerType.Right].PropertyChanged -= RulersOnPropertyChanged;
        }

        /// <summary>
        /// Existing signals are merged before subscribing to SignalsAdded. Existing devices are
        /// hooked after the DevicesVm subscription, so later devices arrive through
        /// DevicesVm_CollectionChanged.
        /// </summary>
        void PointDataSourceVM_DataSourceVmAdded(PointDataSourceVM dataSource)
        {
            PointDataSourceVM_SignalsChanged_Added(dataSource);
            dataSource.SignalsAdded += PointDataSourceVM_SignalsChanged_Added;
            dataSource.SignalsRemoved += PointDataSourceVM_SignalsChanged_Removed;
            // The source's PropertyChanged is acted on only for Offset, which triggers a redraw.
            dataSource.PropertyChanged += PointDataSourceVM_PropertyChanged;
            NotifyPropertyChanged(() => Signals);
            ((INotifyCollectionChanged)dataSource.DevicesVm).CollectionChanged += DevicesVm_CollectionChanged;
            for (int i = 0; i < dataSource.DevicesVm.Count; i++)
                DeviceVm_Added(dataSource.DevicesVm[i]);
        }

        /// <summary>
        /// Only Add and Remove actions are handled, and items that are not DeviceVm are skipped.
        /// </summary>
        void DevicesVm_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
                foreach (var o in e.NewItems)
                {
                    var deviceVm = o as DeviceVm;
                    if (deviceVm != null)
                        DeviceVm_Added(deviceVm);
                }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
                foreach (var o in e.OldItems)
                {
                    var deviceVm = o as DeviceVm;
                    if (deviceVm != null)
                        DeviceVm_Removed(deviceVm);
                }
        }

        void DeviceVm_Added(DeviceVm deviceVm)
        {
            deviceVm.PropertyChanged += deviceVm_PropertyChanged;
        }

        /// <summary>
        /// Reacts only to Offset. The work is posted on the view model's Dispatcher and re-queries
        /// both bookmark commands before asking for a redraw.
        /// </summary>
        void deviceVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var deviceVm = sender as DeviceVm;
            if (deviceVm == null)
                return;
            if (e.PropertyName == PropertyResolver.GetPropertyName(() => deviceVm.Offset))
                Dispatcher.BeginInvoke((Action)(() =>
                  {
                      if (_nextBookmarkCmd != null)
                          _nextBookmarkCmd.RaiseCanExecuteChanged();
                      if (_previousBookmarkCmd != null)
                          _previousBookmarkCmd.RaiseCanExecuteChanged();
                      InvalidateRender();
                  }));
        }

        void DeviceVm_Removed(DeviceVm deviceVm)
        {
            deviceVm.PropertyChanged -= deviceVm_PropertyChanged;

        }

        /// <summary>
        /// Inverse of PointDataSourceVM_DataSourceVmAdded, including detaching every current
        /// device.
        /// </summary>
        void PointDataSourceVM_DataSourceVmRemoved(PointDataSourceVM dataSource)
        {
            PointDataSourceVM_SignalsChanged_Removed(dataSource);
            dataSource.SignalsAdded -= PointDataSourceVM_SignalsChanged_Added;
            dataSource.SignalsRemoved -= PointDataSourceVM_SignalsChanged_Removed;
            dataSource.PropertyChanged -= PointDataSourceVM_PropertyChanged;
            NotifyPropertyChanged(() => Signals);
            ((INotifyCollectionChanged)dataSource.DevicesVm).CollectionChanged -= DevicesVm_CollectionChanged;
            for (int i = 0; i < dataSource.DevicesVm.Count; i++)
                DeviceVm_Removed(dataSource.DevicesVm[i]);
        }
        void Collection_DataSourceVmRemoved(PointDataSourceCollection sender, PointDataSourceVM dataSource)
        {
            PointDataSourceVM_DataSourceVmRemoved(dataSource);
        }
        void Collection_DataSourceVmAdded(PointDataSourceCollection sender, PointDataSourceVM dataSource)
        {
            PointDataSourceVM_DataSourceVmAdded(dataSource);
        }
        /// <summary>
        /// The event overloads ignore a null list; the per-source overloads pass SignalsVM straight
        /// through.
        /// </summary>
        void PointDataSourceVM_SignalsChanged_Removed(PointDataSourceVM sender, IList<SignalVM> signals)
        {
            if (signals == null) return;

            PointDataSourceVM_SignalsChanged_Removed(signals);
        }

        void PointDataSourceVM_SignalsChanged_Removed(PointDataSourceVM dataSource)
        {
            PointDataSourceVM_SignalsChanged_Removed(dataSource.SignalsVM);
        }

        /// <summary>
        /// Removes each listed signal that is present. Each Remove raises CollectionChanged, which
        /// detaches that signal's handler.
        /// </summary>
        void PointDataSourceVM_SignalsChanged_Removed(IList<SignalVM> signals)
        {
            for (var i = 0; i < signals.Count; i++)
            {
                var signal = signals[i];
                if (_draggingSignals.Contains(signal))
                    _draggingSignals.Remove(signal);
            }
        }

        void PointDataSourceVM_SignalsChanged_Added(PointDataSourceVM sender, IList<SignalVM> signals)
        {
            if (signals == null) return;

            PointDataSourceVM_SignalsChanged_Added(signals);
        }

        void PointDataSourceVM_SignalsChanged_Added(PointDataSourceVM dataSource)
        {
            PointDataSourceVM_SignalsChanged_Added(dataSource.SignalsVM);
        }

        /// <summary>
        /// Adds each signal not already present, so a signal reported twice or by two sources
        /// appears once. Each Add raises CollectionChanged, which attaches
        /// _Signals_PropertyChanged. Membership is a linear Contains, so merging n signals into a
        /// list of m costs about n·m comparisons.
        /// </summary>
        void PointDataSourceVM_SignalsChanged_Added(IList<SignalVM> signals)
        {
            for (var i = 0; i < signals.Count; i++)
            {
                var signal = signals[i];
                if (_draggingSignals.Contains(signal) == false)
                    _draggingSignals.Add(signal);
            }
        }

        /// <summary>
        /// Redraws are delegated to CommandInvalidateView with this instance as parameter. Nothing
        /// happens while the command is unset or cannot execute.
        /// </summary>
        void InvalidateRender()
        {
            if (CommandInvalidateView == null) return;

            if (CommandInvalidateView.CanExecute(this))
                CommandInvalidateView.Execute(this);
        }

        /// <summary>
        /// Any property change on Left or Right, not only Position, recomputes that ruler's
        /// per-signal values.
        /// </summary>
        void RulersOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (sender == Rulers[RulerType.Right] || sender == Rulers[RulerType.Left])
                Rebind(sender as Ruler);
        }

        void PointDataSourceVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //dragging
            var pointDataSource = sender as PointDataSourceVM;
            if (pointDataSource == null) return;
            if (e.PropertyName == PropertyResolver.GetPropertyName(() => pointDataSource.Offset))
                InvalidateRender();
        }

        /// <summary>
        /// Keeps one _Signals_PropertyChanged subscription per signal in the list, attached on add
        /// and detached on remove.
        /// </summary>
        void _Signals_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (SignalVM signal in e.NewItems)
                    signal.PropertyChanged += _Signals_PropertyChanged;
            if (e.OldItems != null)
                foreach (SignalVM signal in e.OldItems)
                    signal.PropertyChanged -= _Signals_PropertyChanged;
        }

        void _Signals_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var signal = sender as SignalVM;
            if (signal == null)
                return;
            if (e.PropertyName == PropertyResolver.GetPropertyName(() => signal.Min) ||
                e.PropertyName == PropertyResolver.GetPropertyName(() => signal.Max))
            {

            }
        }
        /// <summary>
        /// Translates ChartState's ViewAreaxMax and ViewAreaXmin notifications into XAxisMax and
        /// XAxisMin, since those properties are plain pass-throughs with no notification of their
        /// own.
        /// </summary>
        void UpdateLinesProperty(object sender, PropertyChangedEventArgs e)
        {
            if (sender is IChartState)
            {
                if (e.PropertyName == PropertyResolver.GetPropertyName(() => State.ViewAreaxMax))
                    NotifyPropertyChanged(() => XAxisMax);
                if (e.PropertyName == PropertyResolver.GetPropertyName(() => State.ViewAreaXmin))
                    NotifyPropertyChanged(() => XAxisMin);
            }
        }
        /// <summary>
        /// Keeps the horizontal rulers inside the view height. A ruler in range is re-assigned its
        /// own position; one out of range is reset 5% from its edge. With ViewRenderSize.Height
        /// 400, a Top at 0 or below goes to 20 and a Bottom at 400 or more goes to 380.
        /// </summary>
        void PublishGridLinePositions()
        {
            if (Rulers.ContainsKey(RulerType.Top) == false || Rulers.ContainsKey(RulerType.Bottom) == false)
                return;
            if (Top.Position > 0)
                Rulers[RulerType.Top].Position = Top.Position;
            else
                TopInitNegativVal();
            if (Bottom.Position < ViewRenderSize.Height)
                Rulers[RulerType.Bottom].Position = Bottom.Position;
            else
                BottomInitOutOfRangeVal();
        }
        /// <summary>
        /// Does the same for the vertical rulers in x units against State's view window, and each
        /// ruler refreshes its relative position from XAxisMin and XAxisMax. With a window of 0 to
        /// 200, a Left at or below 0 goes to 10 and a Right at or above 200 goes to 190.
        /// </summary>
        void PublishVerticalGridLinePositions()
        {
            if (!Rulers.ContainsKey(RulerType.Left) || !Rulers.ContainsKey(RulerType.Right) || State == null)
                return;

            if (Left.Position > State.ViewAreaXmin)
            {
                Rulers[RulerType.Left].Position = Left.Position;
                Rulers[RulerType.Left].UpdateRelativePosition(XAxisMin, XAxisMax);
            }
            else
                VerticalRulerLeftInitOutOfRangeNegativVal();
            if (Right.Position < State.ViewAreaxMax)
            {
                Rulers[RulerType.Right].Position = Right.Position;
                Rulers[RulerType.Right].UpdateRelativePosition(XAxisMin, XAxisMax);
            }
            else
                VerticalRulerLeftRightOutOfRangeVal();
        }
        /// <summary>
        /// Places Top 5% of the view height below the top edge; used by PublishGridLinePositions
        /// and CenterZoom.
        /// </summary>
        void TopInitNegativVal()
        {
            if (Rulers.ContainsKey(RulerType.Top))
                Rulers[RulerType.Top].Position = ViewRenderSize.Height * 0.05;
        }
        /// <summary>
        /// Places Bottom 5% of the view height above the bottom edge.
        /// </summary>
        void BottomInitOutOfRangeVal()
        {
            if (Rulers.ContainsKey(RulerType.Bottom))
                Rulers[RulerType.Bottom].Position = ViewRenderSize.Height - ViewRenderSize.Height * 0.05;
        }
        /// <summary>
        /// Places Left 5% of the window width to the right of ViewAreaXmin and does nothing without
        /// State. With a window of 100 to 300 it lands at 110.
        /// </summary>
        void VerticalRulerLeftInitOutOfRangeNegativVal()
        {
            if (Rulers.ContainsKey(RulerType.Left))
            {
                if (State != null)
                {
                    Rulers[RulerType.Left].Position = State.ViewAreaXmin + (State.ViewAreaxMax - State.ViewAreaXmin) * 0.05;
                    Rulers[RulerType.Left].UpdateRelativePosition(XAxisMin, XAxisMax);
                }
            }
        }
        /// <summary>
        /// Places Right 5% of the window width to the left of ViewAreaxMax; with a window of 100 to
        /// 300 it lands at 290.
        /// </summary>
        void VerticalRulerLeftRightOutOfRangeVal()
        {
            if (Rulers.ContainsKey(RulerType.Right))
            {
                if (State != null)
                {
                    Rulers[RulerType.Right].Position = State.ViewAreaxMax - (State.ViewAreaxMax - State.ViewAreaXmin) * 0.05;
                    Rulers[RulerType.Right].UpdateRelativePosition(XAxisMin, XAxisMax);
                }
            }
        }
        /// <summary>
        /// Asks the renderer for each signal's y value at the ruler's x position and stores it as
        /// RightRulerValue, or LeftRulerValue for any other ruler type. RulerZoomCommand is then
        /// re-queried, because its availability depends on the distance between the vertical
        /// rulers.
        /// </summary>
        void Rebind(Ruler ruler)
        {
            if (_renderer != null)
            {
                if (ruler != null)
                {
                    for (var i = 0; i < _draggingSignals.Count; i++)
                    {
                        // Signals is a read-only view over _draggingSignals, so the same index
                        // addresses the same signal.
                        var signal = Signals[i];
                        var val = _renderer.GetYvalue(ruler.Position, signal);
                        if (ruler.Type == RulerType.Right)
                            signal.RightRulerValue = val;
                        else
                            signal.LeftRulerValue = val;
                    }
                }
            }

            if (_rulerZoomCmd != null)
                _rulerZoomCmd.RaiseCanExecuteChanged();

        }

        /// <summary>
        /// Maps a pixel line to a value linearly: takes the fraction of the element height from the
        /// top and counts it down from Max. With Min 0, Max 100, height 200 and LinePosition 50,
        /// the fraction is 0.25 and the result is 75.
        /// </summary>
        double GetSignalValue(UIElement element, Ruler ruler, SignalContext signal)
        {
            var d = signal.Max - signal.Min;
            var rangPosition = ruler.LinePosition / element.RenderSize.Height;
            return signal.Max - (d * rangPosition);
        }
        /// <summary>
        /// Records one undo step: the two x deltas computed by the caller (old bound minus new
        /// bound, left one passed first to ZoomRequest), each signal's current Min and Max, and Top
        /// and Bottom as fractions of the view height so they can be rescaled later.
        /// </summary>
        void SetRetunDelta(double right, double left)
        {
            var delta = new ZoomRequest(left, right);

            foreach (var signal in Signals)
                if (delta.OldMinMax.ContainsKey(signal) == false)
                    delta.OldMinMax.Add(signal, new ValueRange(signal.Min, signal.Max));

            delta.BottomRuelrPos = Bottom.Position / ViewRenderSize.Height;
            delta.TopRulerPos = Top.Position / ViewRenderSize.Height;
            _zoomHistoryHandler.AddDeltaHistory(delta);
        }

        /// <summary>
        /// Undoes one zoom step taken from the history with Prev. It shifts both x bounds by the
        /// stored deltas, keeps the window inside the histogram tick range, then restores recorded
        /// signal ranges and horizontal rulers. Returns false when there is no history, and needs a
        /// non-null State.
        /// </summary>
        bool WindowPan()
        {
            ZoomRequest delta;
            if (!_zoomHistoryHandler.HasHistory())
                return false;
            delta = _zoomHistoryHandler.Prev();

            // The shifted bounds are written to State at once, and again after clamping.
            var newXmin = XAxisMin = XAxisMin + delta.DeltaMin;
            var newXmax = XAxisMax = XAxisMax + delta.DeltaMax;

            // Clamping shifts rather than trims, so the width is kept: with HistoGramMinTick 0, a
            // shifted window of -5 to 95 becomes 0 to 100. The low side is checked first, and only
            // one side is corrected.
            if (newXmin < State.HistoGramMinTick)
            {
                newXmax += (State.HistoGramMinTick - newXmin);
                newXmin = State.HistoGramMinTick;
            }
            else if (newXmax > State.HistoGramMaxTick)
            {
                var deltaXmin = newXmax - State.HistoGramMaxTick;
                newXmin -= deltaXmin;
                newXmax = State.HistoGramMaxTick;
            }
            XAxisMax = newXmax;
            XAxisMin = newXmin;

            // Signals added after the step was recorded have no entry and keep their current
            // range; Max is written before Min.
            foreach (SignalVM signal in Signals)
            {
                if (delta.OldMinMax.ContainsKey(signal))
                {
                    signal.Max = delta.OldMinMax[signal].Max;
                    signal.Min = delta.OldMinMax[signal].Min;
                }
            }
            // The stored fractions are scaled by the current ViewRenderSize.Height, so the rulers
            // return to the same relative place even after a resize.
            if (delta.BottomRuelrPos != null && delta.TopRulerPos != null)
            {
                Top.Position = delta.TopRulerPos.Value * ViewRenderSize.Height;
                Bottom.Position = delta.BottomRuelrPos.Value * ViewRenderSize.Height;
                InvalidateRender();
            }

            return true;
        }

        #region Properties

        public bool BindVerticalRulersToView
        {
            get { return _bindVerticalRulers; }
            set
            {
                _bindVerticalRulers = value;
                NotifyPropertyChanged(() => BindVerticalRulersToView);
            }
        }
        public bool LassoZoomEnabled
        {
            get { return _lassoZoom; }
            set
            {
                _lassoZoom = value;
                NotifyPropertyChanged(() => LassoZoomEnabled);
            }
        }
        /// <summary>
        /// Turning the vertical rulers on brings them back inside the view window. Both
        /// ruler-dependent commands are re-queried whichever way the flag changes.
        /// </summary>
        public bool VerticalRulersEnabled
        {
            get { return _verticalRulers; }
            set
            {
                _verticalRulers = value;
                NotifyPropertyChanged(() => VerticalRulersEnabled);
                if (_verticalRulers)
                    PublishVerticalGridLinePositions();
                if (_rulerZoomCmd != null)
                    _rulerZoomCmd.RaiseCanExecuteChanged();
                if (_centerZoomCmd != null)
                    _centerZoomCmd.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Same as VerticalRulersEnabled, for the horizontal rulers against the view height.
        /// </summary>
        public bool HorizontalRulersEnabled
        {
            get { return _horizontalRuler; }
            set
            {
                _horizontalRuler = value;
                NotifyPropertyChanged(() => HorizontalRulersEnabled);
                if (_horizontalRuler)
                    PublishGridLinePositions();
                if (_rulerZoomCmd != null)
                    _rulerZoomCmd.RaiseCanExecuteChanged();
                if (_centerZoomCmd != null)
                    _centerZoomCmd.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Read-only view of _draggingSignals, assigned in the constructor.
        /// </summary>
        public ReadOnlyObservableCollection<SignalVM> Signals { get; set; }
        /// <summary>
        /// Shared chart state holding the x view window and the tick ranges; XAxisMin and XAxisMax
        /// read and write it directly.
        /// </summary>
        public ChartState State { get; private set; }
        /// <summary>
        /// Holds all four RulerType entries after construction. The Left, Right, Top and Bottom
        /// properties index into it, and the dictionary indexer throws if an entry is missing.
        /// </summary>
        public Dictionary<RulerType, Ruler> Rulers { get; private set; }
        /// <summary>
        /// The setter replaces the dictionary entry only; the handler attached in the constructor
        /// stays on the replaced instance.
        /// </summary>
        public Ruler Left
        {
            get { return Rulers[RulerType.Left]; }
            set
            {
                Rulers[RulerType.Left] = value;
                NotifyPropertyChanged(() => Left);
            }
        }
        /// <summary>
        /// Same as Left: handlers stay on the replaced instance.
        /// </summary>
        public Ruler Right
        {
            get { return Rulers[RulerType.Right]; }
            set
            {
                Rulers[RulerType.Right] = value;
                NotifyPropertyChanged(() => Right);
            }
        }
        public Ruler Top
        {
            get { return Rulers[RulerType.Top]; }
            set
            {
                Rulers[RulerType.Top] = value;
                NotifyPropertyChanged(() => Top);
            }
        }
        public Ruler Bottom
        {
            get { return Rulers[RulerType.Bottom]; }
            set
            {
                Rulers[RulerType.Bottom] = value;
                NotifyPropertyChanged(() => Bottom);
            }
        }
        /// <summary>
        /// Raises no change notification. DeleteBreakPoint acts on it only while it is still listed
        /// in BreakPoints.
        /// </summary>
        public BreakPointVm SelectedBreakPoint
        {
            get { return _selectedBreakPoint; }
            set
            {
                _selectedBreakPoint = value;
            }
        }
        /// <summary>
        /// Pass-through to State.ViewAreaxMax with no notification of its own; listeners hear of
        /// changes through UpdateLinesProperty. State must not be null.
        /// </summary>
        public double XAxisMax
        {
            get { return State.ViewAreaxMax; }
            set
            {
                State.ViewAreaxMax = value;
            }
        }
        /// <summary>
        /// Pass-through to State.ViewAreaXmin, notified the same way as XAxisMax.
        /// </summary>
        public double XAxisMin
        {
            get { return State.ViewAreaXmin; }
            set
            {
                State.ViewAreaXmin = value;
            }
        }
        /// <summary>
        /// Forwarded to the renderer given to the constructor, with no change notification;
        /// DrawMode works the same way.
        /// </summary>
        public SignalDrawStyle DrawStyle
        {
            get { return _renderer.DrawStyle; }
            set { _renderer.DrawStyle = value; }
        }
        public SignalDrawMode DrawMode
        {
            get { return _renderer.DrawMode; }
            set { _renderer.DrawMode = value; }
        }
        public ContextMenu ContextMenu { get; set; }
        public HORIZONTAL_AXIS_DISPLAY_UNIT XAxisUnit { get; set; }
        public IList<SignalContext> YAxises { get; set; }

        /// <summary>
        /// Shares the collection's breakpoint list; it stays null when the view model is
        /// constructed without a collection.
        /// </summary>
        public ReadOnlyObservableCollection<BreakPointVm> BreakPoints
        {
            get => _breakPoints;
            set
            {
                _breakPoints = value;
                NotifyPropertyChanged(() => BreakPoints);
            }
        }
        public ObservableCollection<double> GridLinePositions { get; set; }
        /// <summary>
        /// Lasso rectangle in pixels of the element passed to LassoZoomCommand; Rect.Empty means no
        /// selection.
        /// </summary>
        public Rect LassoRect { get; set; }

        #region Command

        /// <summary>
        /// Commands are created on first access and cached, which is why every re-query checks the
        /// field for null.
        /// </summary>
        public ICommand PreviousBookmarkCommand
        {
            get
            {
                return _previousBookmarkCmd ?? (_previousBookmarkCmd = new DelegateCommand(HandleBackBookmarkCommand, CanHandleBackBookmarkCommand));
            }
        }

        public ICommand NextBookmarkCommand
        {
            get
            {
                return _nextBookmarkCmd ?? (_nextBookmarkCmd = new DelegateCommand(HandleForwardBookmarkCommand, CanHandleForwardBookmarkCommand));
            }
        }

        /// <summary>
        /// Without an anchor, returns the earliest breakpoint; otherwise the one with the smallest
        /// TickInSecondsWithOffset strictly after the anchor's, or null. With ticks 1, 3, 5 and the
        /// anchor at 3, it returns 5; a breakpoint sharing the anchor's tick is skipped.
        /// </summary>
        BreakPointVm findNextBookmark()
        {
            if (_lastbreakPointVmHandled == null)
                return BreakPoints.ToList().OrderBy(i => i.TickInSecondsWithOffset).FirstOrDefault();
            BreakPointVm tmpbookmark = null;

            for (var i = 0; i < BreakPoints.Count; i++)
            {
                if (BreakPoints[i].TickInSecondsWithOffset <= _lastbreakPointVmHandled.TickInSecondsWithOffset)
                    continue;
                if (tmpbookmark == null)
                    tmpbookmark = BreakPoints[i];
                else if (tmpbookmark.TickInSecondsWithOffset > BreakPoints[i].TickInSecondsWithOffset)
                    tmpbookmark = BreakPoints[i];

            }

            return tmpbookmark;
        }
        /// <summary>
        /// Returns null without an anchor; otherwise the breakpoint with the largest tick strictly
        /// before the anchor's. With ticks 1, 3, 5 and the anchor at 3, it returns 1.
        /// </summary>
        BreakPointVm findPreviousBookmark()
        {
            if (_lastbreakPointVmHandled == null)
                return null;
            BreakPointVm tmpbookmark = null;

            for (var i = 0; i < BreakPoints.Count; i++)
            {
                if (BreakPoints[i].TickInSecondsWithOffset >= _lastbreakPointVmHandled.TickInSecondsWithOffset)
                    continue;
                if (tmpbookmark == null)
                    tmpbookmark = BreakPoints[i];
                else if (tmpbookmark.TickInSecondsWithOffset < BreakPoints[i].TickInSecondsWithOffset)
                    tmpbookmark = BreakPoints[i];
            }

            return tmpbookmark;
        }
        /// <summary>
        /// Moves the anchor to the previous breakpoint and centers the view on it. If none exists,
        /// the anchor becomes null and the next forward step restarts from the earliest breakpoint.
        /// Both commands are re-queried because both depend on the anchor.
        /// </summary>
        void HandleBackBookmarkCommand(object obj)
        {
            _lastbreakPointVmHandled = findPreviousBookmark();
            SetBependThroughView(_lastbreakPointVmHandled);
            if (_previousBookmarkCmd != null)
                _previousBookmarkCmd.RaiseCanExecuteChanged();
            if (_nextBookmarkCmd != null)
                _nextBookmarkCmd.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Moves the anchor to the next breakpoint and centers the view on it. If none exists, the
        /// anchor becomes null and the view is left unchanged.
        /// </summary>
        void HandleForwardBookmarkCommand(object obj)
        {
            _lastbreakPointVmHandled = findNextBookmark();
            SetBependThroughView(_lastbreakPointVmHandled);
            if (_nextBookmarkCmd != null)
                _nextBookmarkCmd.RaiseCanExecuteChanged();
            if (_previousBookmarkCmd != null)
                _previousBookmarkCmd.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Centers the current window width on the breakpoint's tick, clamped to State.MinTick and
        /// State.MaxTick, and slides the histogram range when the window leaves it. Ticks outside
        /// MinTick..MaxTick are ignored. With ViewAreaWidth 20 and tick 50, the window becomes 40
        /// to 60; clamping can narrow it near the ends.
        /// </summary>
        void SetBependThroughView(BreakPointVm lastbreakPointVmHandled)
        {
            if (lastbreakPointVmHandled == null)
                return;
            var desiredWitdh = State.ViewAreaWidth / 2;
            var tick = lastbreakPointVmHandled.TickInSecondsWithOffset;
            if (tick < State.MinTick || tick > State.MaxTick)
                return;
            var min = tick - desiredWitdh;
            var max = tick + desiredWitdh;
            var histoMin = State.HistoGramMinTick;
            var histoMax = State.HistoGramMaxTick;
            if (min < State.MinTick)
                min = State.MinTick;
            if (max > State.MaxTick)
                max = State.MaxTick;
            // With ViewAreaXmin 100, HistoGramMinTick 90 and a new min of 50, the shift is 50 - 10
            // = 40, so the histogram range moves down by 40 and its low end lands at 50.
            if (min < State.HistoGramMinTick)
            {
                var shift = Math.Abs(State.ViewAreaXmin - min) - (State.ViewAreaXmin - State.HistoGramMinTick);
                histoMin -= shift;
                histoMax -= shift;
            }
            // Mirror case at the top: when max lies above ViewAreaxMax, the range moves up until
            // its high end meets the new max.
            if (max > State.HistoGramMaxTick)
            {
                var shift = Math.Abs(max - State.ViewAreaxMax) - (State.HistoGramMaxTick - State.ViewAreaxMax);
                histoMax += shift;
                histoMin += shift;
            }
            // The histogram range is written before the x-axis bounds.
            State.HistoGramMaxTick = histoMax;
            State.HistoGramMinTick = histoMin;
            XAxisMin = min;
            XAxisMax = max;
        }

        /// <summary>
        /// Enabled only when a next breakpoint exists and lies strictly before State.MaxTick; the
        /// back command likewise needs one strictly after State.MinTick. Each query runs a full
        /// search.
        /// </summary>
        bool CanHandleForwardBookmarkCommand(object obj)
        {
            var bookmark = findNextBookmark();
            return bookmark != null && bookmark.TickInSecondsWithOffset < State.MaxTick;
        }

        bool CanHandleBackBookmarkCommand(object obj)
        {
            var bookmark = findPreviousBookmark();
            return bookmark != null && bookmark.TickInSecondsWithOffset > State.MinTick;
        }

        public ICommand DeleteBreakPointCommand
        {
            get { return _deleteBreakPoint ?? (_deleteBreakPoint = new DelegateCommand(DeleteBreakPoint, DeleteBreakPointCanExecute)); }
        }

        /// <summary>
        /// Removes the selected breakpoint through the collection, but only while it is still
        /// listed. If the removal raises a Remove notification on BreakPointsVm,
        /// BreakPointsVmOnCollectionChanged clears the anchor when it was the removed breakpoint.
        /// </summary>
        void DeleteBreakPoint(object sender)
        {
            if (SelectedBreakPoint != null)
                if (BreakPoints.Contains(SelectedBreakPoint))
                {
                    var ret = _collection.RemoveBreakPoint(SelectedBreakPoint);
                    InvalidateRender();
                }
        }

        bool DeleteBreakPointCanExecute(object sender)
        {
            return SelectedBreakPoint != null;
        }

        public ICommand CommandInvalidateView { get; set; }
        /// <summary>
        /// Undoes a zoom step; availability depends only on whether ZoomService has history.
        /// </summary>
        public ICommand ZoomOutCommand
        {
            get { return _windowPan ?? (_windowPan = new DelegateCommand(HandleWindowPan, WindowPanCanExecute)); }
        }

        /// <summary>
        /// Re-queried after each undo because the history may now be empty.
        /// </summary>
        void HandleWindowPan(object c)
        {
            var result = WindowPan();
            if (_windowPan != null)
                _windowPan.RaiseCanExecuteChanged();
        }

        bool WindowPanCanExecute(object sender)
        {
            if (_zoomHistoryHandler != null)
                return _zoomHistoryHandler.HasHistory();
            return false;
        }

        public ICommand LassoZoomCommand
        {
            get { return _lassoZoomCmd ?? (_lassoZoomCmd = new DelegateCommand(LassoZoomCommandHandle, LassoZoomCommandCanExecute)); }
        }

        /// <summary>
        /// Zooms to the lasso: x bounds from its left and right edges, each signal's y range from
        /// its top and bottom edges. Pixels per x unit are the element width over the window width.
        /// With width 1000 and a window of 0 to 200 that is 5, so a lasso starting at pixel 100 and
        /// 250 wide gives 20 to 70. A non-UIElement parameter or an empty rectangle does nothing.
        /// </summary>
        void LassoZoomCommandHandle(object c)
        {
            var view = c as UIElement;
            if (view != null)
            {
                if (LassoRect != Rect.Empty)
                {
                    var timeWindowDelta = XAxisMax - XAxisMin;
                    var viewportMaximizer = view.RenderSize.Width / timeWindowDelta;
                    var lassRect = LassoRect;
                    var s = lassRect.Left / viewportMaximizer;
                    var lassoWidth = lassRect.Width / viewportMaximizer;

                    var min = XAxisMin + s;
                    var max = min + lassoWidth;
                    var delta = XAxisMin - min;
                    var delta2 = XAxisMax - max;

                    // The undo step is stored before any bound changes; in the example above the
                    // deltas are 0 - 20 = -20 and 200 - 70 = 130.
                    SetRetunDelta(delta2, delta);

                    XAxisMin = min;
                    XAxisMax = max;
                    for (var i = 0; i < Signals.Count; i++)
                    {
                        var signal = Signals[i];
                        // Both new bounds are computed from the old range before either is
                        // written. With Min 0, Max 100, height 400 and the lasso spanning pixels
                        // 100 to 300, the range becomes 25 to 75.
                        var y = signal.Max - signal.Min;
                        var tmpMax = signal.Max - (y * (LassoRect.Top / view.RenderSize.Height));
                        var val = LassoRect.Bottom / view.RenderSize.Height;
                        var tmpMix = signal.Max - (y * val);
                        signal.Min = tmpMix;
                        signal.Max = tmpMax;
                    }
                    if (_windowPan != null)
                        _windowPan.RaiseCanExecuteChanged();
                }
            }
        }

        bool LassoZoomCommandCanExecute(object sender)
        {
            return LassoZoomEnabled;
        }

        public ICommand CenterRulersCommand
        {
            get { return _centerZoomCmd ?? (_centerZoomCmd = new DelegateCommand(CenterZoom, CenterZoomCanExecute)); }
        }

        /// <summary>
        /// Available when at least one ruler pair is enabled.
        /// </summary>
        bool CenterZoomCanExecute(object sender)
        {
            if (HorizontalRulersEnabled == false)
                return VerticalRulersEnabled;
            return true;
        }

        /// <summary>
        /// Resets all four rulers 5% inside the view window and view height, whichever pairs are
        /// enabled; no undo step is recorded.
        /// </summary>
        void CenterZoom(object sender)
        {
            VerticalRulerLeftInitOutOfRangeNegativVal();
            TopInitNegativVal();
            VerticalRulerLeftRightOutOfRangeVal();
            BottomInitOutOfRangeVal();
            InvalidateRender();
        }
        public ICommand RulerZoomCommand
        {
            get { return _rulerZoomCmd ?? (_rulerZoomCmd = new DelegateCommand(RulerZoom, RulerZoomCanExecute)); }
        }

        /// <summary>
        /// With vertical rulers on, the zoom is allowed only if the padded ruler span exceeds
        /// State.MinViewAreaWidht: Left 10 and Right 20 give 9.5 to 20.5, a span of 11. With them
        /// off, the result equals HorizontalRulersEnabled.
        /// </summary>
        bool RulerZoomCanExecute(object sender)
        {
            if (VerticalRulersEnabled)
            {
                var xDelta = Right.Position - Left.Position;
                var min = Left.Position - (xDelta * 0.05);
                var max = Right.Position + (xDelta * 0.05);
                return Math.Abs(max - min) > State.MinViewAreaWidht;
            }
            else
            {
                if (HorizontalRulersEnabled == false)
                    return VerticalRulersEnabled;
            }
            return true;
        }

        /// <summary>
        /// Pixel size of the chart area, used for the horizontal rulers and the stored ruler
        /// fractions. It must be set before those operations give meaningful positions.
        /// </summary>
        public Size ViewRenderSize { get; set; }

        /// <summary>
        /// Zooms to the rulers with 5% padding on each side and does nothing while ViewRenderSize
        /// is Size.Empty. The x window is set first. The undo step is recorded afterwards, but from
        /// the precomputed deltas and before the signal ranges and horizontal rulers change.
        /// </summary>
        void RulerZoom(object sender)
        {
            if (ViewRenderSize != Size.Empty)
            {
                var isAnimating = false;
                var isSignalAnimating = false;
                var verticalAnimating = false;
                double delta = 0;
                double delta2 = 0;
                if (VerticalRulersEnabled)
                {
                    // Left 40 and Right 60 give a window of 39 to 61. verticalAnimating is set
                    // only when both bounds actually move.
                    var xDelta = Right.Position - Left.Position;
                    var min = Left.Position - (xDelta * 0.05);
                    var max = Right.Position + (xDelta * 0.05);
                    delta = XAxisMin - min;
                    delta2 = XAxisMax - max;
                    if (delta != 0)
                        if (delta2 != 0)
                            verticalAnimating = true;
                    XAxisMin = min;
                    XAxisMax = max;


                }
                if (HorizontalRulersEnabled || VerticalRulersEnabled)
                {
                    SetRetunDelta(delta2, delta);
                    isAnimating = true;
                    if (_windowPan != null)
                        _windowPan.RaiseCanExecuteChanged();
                }
                if (HorizontalRulersEnabled)
                {
                    // Fractions of the view height at which the Top and Bottom lines sit.
                    var topMaximizer = Top.LinePosition / ViewRenderSize.Height;
                    var bottomMaximizer = Bottom.LinePosition / ViewRenderSize.Height;
                    //change TimeSeries ystart  and ystop to reflect new setting
                    for (var i = 0; i < Signals.Count; i++)
                    {
                        var signal = Signals[i];
                        var y = signal.Max - signal.Min;
                        // The new range runs from the value under Top plus 5% of the old range
                        // down to the value under Bottom minus 5%. With Min 0, Max 100, height
                        // 400, Top at 100 and Bottom at 300, the fractions are 0.25 and 0.75 and
                        // the range becomes 20 to 80.
                        var tmpMax = signal.Max - (y * topMaximizer) + (y * 0.05);
                        var tmpMin = signal.Max - (y * bottomMaximizer) - (y * 0.05);
                        if (tmpMax != signal.Max && tmpMin != signal.Min)
                            isSignalAnimating = true;
                        signal.Min = tmpMin;
                        signal.Max = tmpMax;
                    }
                    // With height 400 and Position equal to LinePosition, Top at 100 moves to 20
                    // and Bottom at 300 moves to 380, the 5% and 95% lines.
                    Top.Position = Top.Position - (ViewRenderSize.Height * topMaximizer) + (ViewRenderSize.Height * 0.05);
                    Bottom.Position = Bottom.Position + (ViewRenderSize.Height - ViewRenderSize.Height * bottomMaximizer) - ViewRenderSize.Height * 0.05;

                }
                // If neither the x window nor any signal range changed at both ends, the step just
                // recorded is taken back out with Prev, so a zoom that changes nothing leaves no
                // undo step.
                if (isAnimating && !verticalAnimating && !isSignalAnimating)
                {
                    var deltaRes = _zoomHistoryHandler.Prev();
                    if (_windowPan != null)
                        _windowPan.RaiseCanExecuteChanged();
                }

                InvalidateRender();

            }

        }


        /// <summary>
        /// Recomputes each signal's Top and Bottom ruler values from the element passed as
        /// parameter, using GetSignalValue; always executable.
        /// </summary>
        public ICommand HorizontalRulerMoveCommand
        {
            get { return _rulersBindingCmd ?? (_rulersBindingCmd = new DelegateCommand(Move, MoveCanExecute)); }
        }

        bool MoveCanExecute(object sender)
        {
            return true;
        }

        void Move(object sender)
        {

            var view = sender as UIElement;
            if (view != null)
            {
                if (Rulers.ContainsKey(RulerType.Bottom))
                {
                    if (Rulers.ContainsKey(RulerType.Top))
                    {
                        var bottomRuler = Rulers[RulerType.Bottom];
                        var topRuler = Rulers[RulerType.Top];
                        for (var i = 0; i < Signals.Count; i++)
                        {
                            var val = GetSignalValue(view, bottomRuler, Signals[i]);
                            var val2 = GetSignalValue(view, topRuler, Signals[i]);
                            Signals[i].BottomRulerValue = val;
                            Signals[i].TopRulerValue = val2;
                        }
                    }
                }
            }
        }
        #endregion

        #endregion
    }
}
