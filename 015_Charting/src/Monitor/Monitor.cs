using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using Charting;
using Utils.Core.IO.Monitoring;

namespace Monitor
{
    public class Monitor : UserControl
    {
        private Color backgroundColor;
        private Color gridLineColor;
        private Color separatorColor;
        private Int64 maxDataBuffer;
        internal Dictionary<DataSeries, List<Double>> lineSamples;
        private DockPanel mainPanel;
        private StackPanel leftAxisPanel;
        private StackPanel rightAxisPanel;
        private StackPanel bottomPanel;
        private GridSplitter leftAxisSplitter;
        private GridSplitter rightAxisSplitter;
        private ScrollBar scrollbar;
        private RulerCanvas rulerCanvas;
        private List<RulerSet> zoomHistory;
        private IChartView chartView;
        private Point menuPosition;
        private List<DataSeries> lines;
        private TimeAxisControl xAxis;
        private List<VerticalAxis> yAxises;
        private Dictionary<ScaleMode, Ruler> rulers;
        private List<Note> notes;
        private Boolean enableAutoscroll;
        private Boolean enableMeasurePoints;
        private RulerOrientation verticalRulerValueMode;

        public Monitor()
        {
            backgroundColor = Colors.White;
            gridLineColor = Colors.Gray;
            separatorColor = Colors.DarkGray;
            VerticalRulerValueMode = (RulerOrientation)ResourceReader.ReadInt32(3060);
            Lines = new List<DataSeries>();
            YAxises = new List<VerticalAxis>();
            zoomHistory = new List<RulerSet>();
            Rulers = new Dictionary<ScaleMode, Ruler>();
            Notes = new List<Note>();
            lineSamples = new Dictionary<DataSeries, List<Double>>();
            MaxDataBuffer = ResourceReader.ReadInt32(3064);
            this.ContextMenu = new ContextMenu();
            this.MouseDown += new MouseButtonEventHandler(Monitor_MouseDown);

            Rulers[ScaleMode.VerticalStart] = new Ruler(ScaleMode.VerticalStart);
            Rulers[ScaleMode.VerticalEnd] = new Ruler(ScaleMode.VerticalEnd);
            Rulers[ScaleMode.HorizontalStart] = new Ruler(ScaleMode.HorizontalStart);
            Rulers[ScaleMode.HorizontalEnd] = new Ruler(ScaleMode.HorizontalEnd);

            leftAxisPanel = new StackPanel();
            leftAxisPanel.Orientation = Orientation.Horizontal;
            leftAxisSplitter = new GridSplitter();
            leftAxisPanel.Background = new SolidColorBrush(Colors.LightGray);
            leftAxisSplitter.Width = ResourceReader.ReadDouble(3104);
            leftAxisPanel.Children.Add(leftAxisSplitter);
            DockPanel.SetDock(leftAxisPanel, Dock.Left);

            rightAxisPanel = new StackPanel();
            rightAxisPanel.Orientation = Orientation.Horizontal;
            rightAxisSplitter = new GridSplitter();
            rightAxisSplitter.Background = new SolidColorBrush(Colors.LightGray);
            rightAxisSplitter.Width = ResourceReader.ReadDouble(3120);
            rightAxisPanel.Children.Add(rightAxisSplitter);
            DockPanel.SetDock(rightAxisPanel, Dock.Right);

            chartView = new MonitorPanelD3D(this);
            rulerCanvas = new RulerCanvas(chartView, this);
            DockPanel.SetDock(chartView.AsElement(), (Dock)ResourceReader.ReadInt32(3132));

            StackPanel xAxisPanel = new StackPanel();
            XAxis = new TimeAxisControl(leftAxisPanel, rightAxisPanel);
            xAxisPanel.Children.Add(XAxis);

            scrollbar = new ScrollBar();
            scrollbar.Orientation = Orientation.Horizontal;
            scrollbar.MinHeight = ResourceReader.ReadDouble(3140);
            scrollbar.Maximum = 100;
            scrollbar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(scrollbar_ValueChanged);

            mainPanel = new DockPanel();
            mainPanel.LastChildFill = true;

            bottomPanel = new StackPanel();
            DockPanel.SetDock(bottomPanel, Dock.Bottom);
            bottomPanel.Orientation = Orientation.Vertical;
            bottomPanel.Children.Add(xAxisPanel);
            bottomPanel.Children.Add(scrollbar);

            mainPanel.Children.Add(bottomPanel);
            mainPanel.Children.Add(leftAxisPanel);
            mainPanel.Children.Add(rightAxisPanel);
            mainPanel.Children.Add(chartView.AsElement());

            leftAxisPanel.SizeChanged += new SizeChangedEventHandler(Panel_SizeChanged);
            rightAxisPanel.SizeChanged += new SizeChangedEventHandler(Panel_SizeChanged);
            leftAxisSplitter.DragDelta += new DragDeltaEventHandler(leftAxisSplitter_DragDelta);
            rightAxisSplitter.DragDelta += new DragDeltaEventHandler(rightAxisSplitter_DragDelta);
            XAxis.RangeChanged += new RangeChangedHandler(OnAxisRangeChanged);

            this.Content = mainPanel;
        }

        #region Events

        public event RulerChangedHandler RulerPositionChanged;
        public event LineRangeChangedHandler MinMaxLimitsChanged;
        public event PositionChangedHandler AddingBookmark;
        public event SplitterMovedHandler RemovingBookmark;

        #endregion Events

        #region Properties

        public List<DataSeries> Lines
        {
            get { return lines; }
            private set { lines = value; }
        }

        public TimeAxisControl XAxis
        {
            get { return xAxis; }
            private set { xAxis = value; }
        }

        public List<VerticalAxis> YAxises
        {
            get { return yAxises; }
            private set { yAxises = value; }
        }

        public Dictionary<ScaleMode, Ruler> Rulers
        {
            get { return rulers; }
            private set { rulers = value; }
        }

        public List<Note> Notes
        {
            get { return notes; }
            private set { notes = value; }
        }

        public Boolean EnableAutoscroll
        {
            get { return enableAutoscroll; }
            set { enableAutoscroll = value; }
        }

        public Boolean EnableMeasurePoints
        {
            get { return enableMeasurePoints; }
            set { enableMeasurePoints = value; }
        }

        public RulerOrientation VerticalRulerValueMode
        {
            get { return verticalRulerValueMode; }
            set { verticalRulerValueMode = value; }
        }

        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; }
        }

        public Color GridLineColor
        {
            get { return gridLineColor; }
            set
            {
                gridLineColor = value;
                if (chartView != null)
                    chartView.ResetView();
            }
        }

        public Color SeparatorColor
        {
            get { return separatorColor; }
            set
            {
                separatorColor = value;
                if (chartView != null)
                    chartView.ResetView();
            }
        }

        public Boolean EnableHorizontalRulers
        {
            get { return rulerCanvas.EnableHorizontalRulers; }
            set
            {
                // If both rulers of a pair are still at 0, they have never been placed, so they
                // are reset to defaults before being shown.
                if (Rulers[ScaleMode.HorizontalStart].Position == 0)
                {
                    if (Rulers[ScaleMode.HorizontalEnd].Position == 0)
                        rulerCanvas.ResetHorizontalRulers();
                }

                rulerCanvas.EnableHorizontalRulers = value;
                if (chartView != null)
                    chartView.ResetView();
            }
        }

        public Boolean EnableVerticalRulers
        {
            get { return rulerCanvas.EnableVerticalRulers; }
            set
            {
                if (Rulers[ScaleMode.VerticalStart].Position == 0)
                {
                    if (Rulers[ScaleMode.VerticalEnd].Position == 0)
                        rulerCanvas.ResetVerticalRulers();
                }

                rulerCanvas.EnableVerticalRulers = value;
                if (chartView != null)
                    chartView.ResetView();
            }
        }

        public Boolean IsLassoZooming
        {
            get
            {
                if (rulerCanvas.CurrentMode == CursorMode.DefineFirstArea ||
                    rulerCanvas.CurrentMode == CursorMode.DefineSecondArea)
                {
                    return true;
                }
                return false;
            }
        }

        public Boolean IsZoomingDone
        {
            get
            {
                // The first snapshot holds the unzoomed state, so zooming counts as done only once
                // there is more than one entry.
                if (zoomHistory.Count > 1)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Setting this re-divides the buffer across the current lines immediately. Lines added
        /// afterwards are not included until the property is set again.
        /// </summary>
        public Int64 MaxDataBuffer
        {
            get { return maxDataBuffer; }
            set { maxDataBuffer = value; ApplyMaxDataBuffer(); }
        }

        public Int64 CurrentBufferUsePercent
        {
            get
            {
                if (Lines.Count == 0)
                    return 0;

                Int64 usedItems = 0;
                Int64 maxItems = 0;
                foreach (DataSeries line in Lines)
                {
                    usedItems += line.SampleCounter;
                    maxItems += line.sampleInterval;
                }

                if (maxItems == 0 || usedItems == 0)
                   return 0;

                // This adds up the counters and intervals across all lines. Example: 150 used out
                // of 600 gives 25. Zero on either side gives 0 rather than dividing.
                return (Int32)((usedItems / ((Double)maxItems)) * 100);
            }
        }

        public String LocalizedDayAbr
        {
            set { if (XAxis != null) { XAxis.Label = value; } }
        }

        #endregion Properties

        #region Methods


        public void SetContextMenu(ContextMenu contextMenu)
        {
            // event handler for menu item clicks
            contextMenu.MouseUp -= menu_MouseUp;
            contextMenu.MouseUp += menu_MouseUp;

            // set context menu
            this.ContextMenu = contextMenu;
        }

        private void menu_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.ContextMenu != null)
            {
                this.ContextMenu.IsOpen = true;

                // While the lasso tool is active, releasing the mouse on the menu undoes one zoom
                // step.
                if (CanUndoZoom() && rulerCanvas != null)
                {
                    if (rulerCanvas.IsLassoToolEnable)
                        UndoZoom();
                }
            }
        }

        void Monitor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right &&
                this.ContextMenu != null)
            {
                UpdateContextMenu();
                this.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Detach the view and stop the axis timers. RenderImage re-attaches the view when it
        /// resizes.
        /// </summary>
        public void RefreshAxes()
        {
            if (chartView != null)
                chartView.Detach();

            // stop the axis timers
            if (XAxis != null)
                XAxis.StopTimer();

            if (YAxises != null)
            {
                for (Int32 index = 0; index < YAxises.Count; index++)
                {
                    VerticalAxis item = YAxises[index];
                    item.StopTimer();
                }
            }
        }

        void UpdateContextMenu()
        {
            // Store the click position relative to the plot. HandleMenuItem later uses this stored
            // point, not the position at the time of the item click.
            menuPosition = Mouse.GetPosition(chartView.AsElement());

            foreach (Object menuItem in this.ContextMenu.Items)
            {
                if (menuItem is MenuItem)
                {
                    MenuItem item = menuItem as MenuItem;

                    if (item.Name == "AddLassoItem")
                    {
                        item.IsEnabled = CanUndoZoom();
                    }
                    else if (item.Name == "AddPointHorizontalItem")
                    {
                        // Convert the right-click pixel X into an axis value. Example: a range of
                        // 100..300 shown over 400 px gives a scale of 2 px per unit, so a click at
                        // x = 100 maps to 100 / 2 + 100 = 150. A zero-width range makes the scale
                        // infinite.
                        double min = XAxis.RangeEnd - XAxis.RangeStart;
                        double scale = chartView.AsElement().RenderSize.Width / min;
                        double actualX = menuPosition.X / scale + XAxis.RangeStart;

                        item.IsEnabled = true;
                        // Block placing the start ruler at or left of the current start-ruler
                        // position while vertical rulers are shown. The check compares an axis
                        // value with the stored ruler position.
                        if (actualX <= Rulers[ScaleMode.HorizontalStart].Position)
                            if (this.EnableVerticalRulers)
                                item.IsEnabled = false;
                    }
                    else if (item.Name == "AddPointVerticalItem")
                    {
                        double min = XAxis.RangeEnd - XAxis.RangeStart;
                        double scale = chartView.AsElement().RenderSize.Width / min;
                        double actualX = menuPosition.X / scale + XAxis.RangeStart;

                        item.IsEnabled = true;
                        if (actualX >= Rulers[ScaleMode.HorizontalEnd].Position)
                            if (this.EnableVerticalRulers)
                                item.IsEnabled = false;
                    }
                    else if (item.Name == "AddVerticalStartRulerItem")
                    {
                        item.IsEnabled = true;
                        // Horizontal-ruler positions are stored in pixels from the top of the
                        // plot, so the raw menu Y is compared directly here, with no value
                        // conversion.
                        if (menuPosition.Y <= Rulers[ScaleMode.VerticalStart].Position)
                            if (this.EnableHorizontalRulers)
                                item.IsEnabled = false;
                    }
                    else if (item.Name == "AddVerticalEndRulerItem")
                    {
                        item.IsEnabled = true;
                        if (menuPosition.Y >= Rulers[ScaleMode.VerticalEnd].Position)
                            if (this.EnableHorizontalRulers)
                                item.IsEnabled = false;
                    }
                    else if (item.Name == "AddVerticalRulersItem")
                        item.IsEnabled = true;
                    else if (item.Name == "RemoveBookmark")
                    {
                        double min = XAxis.RangeEnd - XAxis.RangeStart;
                        double scale = chartView.AsElement().RenderSize.Width / min;
                        double actualX = menuPosition.X / scale + XAxis.RangeStart;

                        ChartMarker removeBookmark = null;
                        double distance = double.MaxValue;
                        foreach (ChartMarker item2 in XAxis.Splitters)
                        {
                            if (item2.IsMarker)
                            {
                                Double diff = Math.Abs(item2.Position - actualX);
                                if (diff < distance)
                                {
                                    // A bookmark only counts as hit when it lies within 2% of the
                                    // visible span of the click. Example: a span of 500 allows up
                                    // to 10 units. Here distance is never lowered, so the last
                                    // marker in range wins rather than the nearest one.
                                    if (diff < (min * 0.02))
                                        removeBookmark = item2;
                                }
                            }
                        }

                        if (removeBookmark != null)
                        {
                            item.IsEnabled = true;
                        }
                        else
                        {
                            item.IsEnabled = false;
                        }

                    }
                }
            }
        }

        public void item_MouseUp(Object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                HandleMenuItem(sender);
            }
        }

        public void contextMenuClick(Object sender, RoutedEventArgs e)
        {
            HandleMenuItem(sender);
        }

        void HandleMenuItem(Object sender)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                ScaleMode rulerType = ScaleMode.None;

                switch (item.Name)
                {
                    case "AddLassoItem":
                        UndoZoom();
                        return;
                    case "AddVerticalRulersItem":
                        {
                            Double min = XAxis.RangeEnd - XAxis.RangeStart;
                            Double scale = chartView.AsElement().RenderSize.Width / min;
                            Double actualX = menuPosition.X / scale + XAxis.RangeStart;

                            if (this.AddingBookmark != null)
                                this.AddingBookmark(actualX);
                        }
                        return;
                    case "RemoveBookmark":
                        {
                            Double min = XAxis.RangeEnd - XAxis.RangeStart;
                            Double scale = chartView.AsElement().RenderSize.Width / min;
                            Double actualX = menuPosition.X / scale + XAxis.RangeStart;

                            ChartMarker removeBookmark = null;
                            double distance = double.MaxValue;
                            foreach (ChartMarker item2 in XAxis.Splitters)
                            {
                                if (item2.IsMarker)
                                {
                                    Double diff = Math.Abs(item2.Position - actualX);
                                    if (diff < distance)
                                    {
                                        // Keep the nearest marker inside the 2% window by
                                        // shrinking distance with each match. This mirrors the
                                        // check that enables the menu item, so the item is only
                                        // enabled when a removal can happen.
                                        if (diff < (min * 0.02))
                                        {
                                            removeBookmark = item2;
                                            distance = diff;
                                        }
                                    }
                                }
                            }

                            if (removeBookmark != null
                                && RemovingBookmark != null)
                            {
                                RemovingBookmark(removeBookmark);
                            }
                        }
                        return;
                    case "AddPointHorizontalItem":
                        rulerType = ScaleMode.HorizontalStart;
                        break;
                    case "AddPointVerticalItem":
                        rulerType = ScaleMode.HorizontalEnd;
                        break;
                    case "AddVerticalStartRulerItem":
                        rulerType = ScaleMode.VerticalStart;
                        break;
                    case "AddVerticalEndRulerItem":
                        rulerType = ScaleMode.VerticalEnd;
                        break;
                }

                foreach (Ruler ruler in Rulers.Values)
                {
                    if (ruler.Type == rulerType)
                    {
                        FrameworkElement plotPanel = chartView.AsElement();

                        // find the value that equals this pixel
                        if (!ruler.IsHorizontal)
                        {
                            Double min = XAxis.RangeEnd - XAxis.RangeStart;
                            Double scale = chartView.AsElement().RenderSize.Width / min;
                            Double actual = menuPosition.X / scale + XAxis.RangeStart;

                            // Clamp a click outside the visible range to just inside its edge,
                            // offset by one pen thickness converted to axis units, so the ruler
                            // stays drawable.
                            if (actual > XAxis.RangeEnd)
                                actual = XAxis.RangeEnd - rulerCanvas.RulerPen.Thickness / scale;
                            else if (actual < XAxis.RangeStart)
                                actual = XAxis.RangeStart + rulerCanvas.RulerPen.Thickness / scale;

                            ruler.Position = actual;
                            // Record the ruler's offset relative to the current range so Percent
                            // mode can reposition it when the range changes.
                            ruler.XOffsetValues(XAxis.RangeStart, XAxis.RangeEnd);

                            if (RulerPositionChanged != null)
                                RulerPositionChanged(ruler);
                        }
                        else
                        {
                            Double actual = menuPosition.Y;

                            // Keep a horizontal ruler at least one pen thickness away from the
                            // bottom edge. Near the top, a click below the configured margin snaps
                            // to one pen thickness.
                            if (actual > plotPanel.RenderSize.Height - rulerCanvas.RulerPen.Thickness)
                                actual = plotPanel.RenderSize.Height - rulerCanvas.RulerPen.Thickness;
                            else if (actual < ResourceReader.ReadDouble(2716) + ResourceReader.ReadDouble(2724) * rulerCanvas.RulerPen.Thickness)
                                actual = rulerCanvas.RulerPen.Thickness;

                            ruler.Position = actual;

                            if (RulerPositionChanged != null)
                                RulerPositionChanged(ruler);
                        }

                        if (chartView != null)
                        {
                            // redraw the view
                            chartView.ResetView();
                        }

                        break;
                    }
                }
            }
        }

        void scrollbar_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (Lines.Count == 0)
                return;

            Double newMax = Double.NaN;
            Double newMin = Double.NaN;

            // Collect the union of the X extents of all lines. NaN marks "not set yet", so the
            // first line always seeds both ends.
            foreach (DataSeries line in Lines)
            {
                if (Double.IsNaN(newMax) || newMax < line.LargestX)
                    newMax = line.LargestX;
                if (Double.IsNaN(newMin) || newMin > line.SmallestX)
                    newMin = line.SmallestX;
            }

            if (Double.IsNaN(newMin) || Double.IsNaN(newMax))
                return;

            Double curZoom = XAxis.RangeEnd - XAxis.RangeStart;
            Double totalChange = newMax - newMin;
            // Map the scrollbar's 0..100 value onto the span the window can travel. Example: data
            // spans 0..1000 and the window shows 200; at a value of 25 the start becomes (1000 -
            // 200) * 0.25 + 0 = 200, so the range is 200..400. At 100 the window's right edge sits
            // on the largest X of all lines.
            Double newMinimum = (totalChange - curZoom) * (scrollbar.Value / 100) + newMin;
            XAxis.RangeStart = newMinimum;
            XAxis.RangeEnd = newMinimum + curZoom;

            // Dragging the scrollbar to its right end turns autoscroll on, and any other position
            // turns it off. This is how the user opts in and out of following new data.
            if (scrollbar.Value >= 100)
                EnableAutoscroll = true;
            else
                EnableAutoscroll = false;
        }

        public DataSeries AddLine(Double minimum, Double maximum)
        {
            DataSeries item = new DataSeries();

            // Axes alternate sides: even-indexed lines go left and odd-indexed lines go right. On
            // the left, each new axis is inserted before the last child so the splitter stays at
            // the inner edge. On the right, it is inserted at index 0 so the splitter stays first.
            if (Lines.Count % 2 == 0)
            {
                item.Chart = new VerticalAxis(true, minimum, maximum);
                this.leftAxisPanel.Children.Insert(
                    this.leftAxisPanel.Children.Count - 1,
                    item.Chart);
            }
            else
            {
                item.Chart = new VerticalAxis(false, minimum, maximum);
                this.rightAxisPanel.Children.Insert(0, item.Chart);
            }
            item.RangeChanged += OnLineRangeChanged;
            item.Refreshed += OnSeriesRefreshed;

            YAxises.Add(item.Chart);
            Lines.Add(item);

            chartView.RequestClear();

            return item;
        }

        void OnSeriesRefreshed()
        {
            if (EnableAutoscroll)
            {
                // Refreshed may be raised from a non-UI thread, and the scrollbar may only be
                // touched on its dispatcher thread, so the update is marshalled there when needed.
                if (this.Dispatcher.CheckAccess())
                {
                    this.scrollbar.Value = 100;
                }
                else
                {
                    DispatcherOperation ignored = this.Dispatcher.BeginInvoke(
                        new Action(delegate
                        {
                            this.scrollbar.Value = 100;
                        }));
                }
            }
        }


        /// <summary>
        /// Remove the axis from the panel it was placed in, then drop the line's samples and the
        /// line itself. The axis stays in YAxises.
        /// </summary>
        public void RemoveLine(DataSeries lineToRemove)
        {
            if (lineToRemove.Chart.LeftSide)
            {
                this.leftAxisPanel.Children.Remove(lineToRemove.Chart);
            }
            else
            {
                this.rightAxisPanel.Children.Remove(lineToRemove.Chart);
            }

            // remove the samples of this line
            ClearLineSamples(lineToRemove);

            Boolean result = Lines.Remove(lineToRemove);
            chartView.RequestClear();
        }

        public void SetRulerVisibility(Boolean visible)
        {
            rulerCanvas.SetLassoEnabled(visible);
        }

        public void ShiftRulersLeft()
        {
            if (EnableHorizontalRulers ||
                EnableVerticalRulers)
                rulerCanvas.FitAxesToRulers();
        }

        public void ShiftRulersRight()
        {
            if (EnableHorizontalRulers ||
                EnableVerticalRulers)
                rulerCanvas.ResetRulers();
        }

        Boolean CanUndoZoom()
        {
            if (zoomHistory.Count == 0)
                return false;
            return true;
        }

        public void UndoZoom()
        {
            if (zoomHistory.Count == 0)
                return;

            // Pop the latest snapshot and restore the axis ranges it holds. Axes added after the
            // snapshot was taken have no entry and keep their range.
            RulerSet undoObject = zoomHistory[zoomHistory.Count - 1];
            Boolean result = zoomHistory.Remove(undoObject);

            // restore the axis ranges saved before the last zoom
            foreach (VerticalAxis axis in YAxises)
            {
                if (undoObject.Verticals.ContainsKey(axis))
                {
                    axis.Minimum = undoObject.Verticals[axis].Min;
                    axis.Maximum = undoObject.Verticals[axis].Max;
                }
            }

            // Every snapshot stores the X range, so this lookup cannot fail for snapshots made by
            // TakeSnapshot.
            XAxis.RangeStart = undoObject.Horizontals[XAxis].Min;
            XAxis.RangeEnd = undoObject.Horizontals[XAxis].Max;
        }

        public ChartMarker AddSplitter(Double position, DateTime time, String label, Boolean isMarker)
        {
            ChartMarker newSplitter = XAxis.AddSplitter(position, time, label, isMarker);

            // redraw the view with the new bookmark
            if (chartView != null)
                chartView.ResetView();

            return newSplitter;
        }

        public void RemoveSplitter(ChartMarker splitterToRemove)
        {
            XAxis.RemoveSplitter(splitterToRemove);

            // redraw the view without the removed bookmark
            if (chartView != null)
            {
                chartView.ResetView();
            }
        }

        public Double GetLinePixel(DataSeries line, Double pixel)
        {
            return chartView.GetValueAt(line, pixel);
        }

        /// <summary>
        /// Vertical rulers hold X positions, which the view converts to the line's value.
        /// Horizontal rulers are resolved by the ruler canvas against the line's axis. Any other
        /// type gives 0.
        /// </summary>
        public Double GetRulerPixel(DataSeries line, ScaleMode type)
        {
            if (type == ScaleMode.VerticalStart)
                return chartView.GetValueAt(line, Rulers[ScaleMode.VerticalStart].Position);
            else if (type == ScaleMode.VerticalEnd)
                return chartView.GetValueAt(line, Rulers[ScaleMode.VerticalEnd].Position);
            else if (type == ScaleMode.HorizontalStart) // y
                return this.rulerCanvas.ComputeRulerValue(Rulers[ScaleMode.HorizontalStart], line);
            else if (type == ScaleMode.HorizontalEnd) // y
                return this.rulerCanvas.ComputeRulerValue(Rulers[ScaleMode.HorizontalEnd], line);
            return 0;
        }

        /// <summary>
        /// Samples are kept per line, and the list is created on the first sample. Every added
        /// sample triggers a full view reset.
        /// </summary>
        public void AddLineSample(DataSeries line, Double value)
        {
            if (this.lineSamples.ContainsKey(line) == false)
            {
                lineSamples[line] = new List<Double>();
            }
            lineSamples[line].Add(value);

            if (chartView != null)
            {
                // redraw the view
                chartView.ResetView();
            }
        }

        public void ClearLineSamples(DataSeries line)
        {
            if (this.lineSamples.ContainsKey(line))
                lineSamples[line].Clear();

            if (chartView != null)
            {
                // redraw the view
                chartView.ResetView();
            }
        }

        public Image RenderImage(Boolean withImageMagnify, Size size, Boolean withResize)
        {
            Double height;
            Double width;
            height = mainPanel.ActualHeight;
            width = mainPanel.ActualWidth;
            this.rulerCanvas.EnabledLineNumbering = withImageMagnify;
            this.scrollbar.Visibility = Visibility.Hidden;

            // If the control has never been laid out, both sizes are 0, so measure and arrange it
            // at the requested size before capturing. The view is re-attached because RefreshAxes
            // may have detached it.
            if (withResize)
            {
                if (width == 0)
                {
                    if (height == 0)
                    {
                        this.Measure(size);
                        this.Arrange(new Rect(size));

                        width = size.Width;
                        height = size.Height;
                    }
                }

                chartView.Attach();
                chartView.ResetView();
            }

            FrameWaiter initContext = new FrameWaiter();
            initContext.frame = new DispatcherFrame();
            // Pump the dispatcher until Background-priority work has run. This lets the hidden
            // scrollbar and the line-numbering change render before the visual is captured.
            DispatcherOperation initProps = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(initContext.ContinueFrame), null);
            Dispatcher.PushFrame(initContext.frame);

            // The bitmap is at 96 DPI, so one pixel equals one device-independent unit of the
            // panel size. A panel of zero size yields a zero-sized bitmap.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)Math.Ceiling((width) * 1), (int)Math.Ceiling((height) * 1), 96 * 1, 96 * 1, PixelFormats.Default);
            DrawingVisual dv = new DrawingVisual();

            using (DrawingContext dc = dv.RenderOpen())
            {
                VisualBrush vb = new VisualBrush(this.mainPanel);
                dc.DrawRectangle(vb, null, new Rect(0, 0, width, height));
            }

            bmp.Render(dv);

            Image bitmapImage = new Image();
            bitmapImage.Source = bmp;

            this.scrollbar.Visibility = Visibility.Visible;
            this.rulerCanvas.EnabledLineNumbering = false;

            // Pump again so the restored scrollbar and numbering are laid out before returning.
            initContext.frame = new DispatcherFrame();
            DispatcherOperation resetProps = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(initContext.ResumeFrame), null);
            Dispatcher.PushFrame(initContext.frame);

            return bitmapImage;
        }

        public List<Point> GetLinePoints(DataSeries line)
        {
            return chartView.GetLinePoints(line);
        }

        public void SetLinePoints(DataSeries line, PointCollection newPoints)
        {
            line.AddPoints(newPoints);
        }

        /// <summary>
        /// Clears the data of every line and all bookmarks and rulers on the time axis, and
        /// collapses the range to 0..0. The zoom history is kept.
        /// </summary>
        public void ResetView()
        {
            foreach (DataSeries line in Lines)
            {
                line.ResetData();
            }

            XAxis.Splitters.Clear();

            XAxis.RangeStart = 0;
            XAxis.RangeEnd = 0;
        }

        /// <summary>
        /// Push the current Y and X ranges onto the zoom history so that UndoZoom can restore them
        /// later.
        /// </summary>
        internal void TakeSnapshot()
        {
            RulerSet addMeasurementPoint = new RulerSet();

            foreach (VerticalAxis axis in YAxises)
            {
                addMeasurementPoint.Verticals.Add(axis, new AxisRange(axis.Minimum, axis.Maximum));
            }

            addMeasurementPoint.Horizontals.Add(XAxis, new AxisRange(XAxis.RangeStart, XAxis.RangeEnd));

            this.zoomHistory.Add(addMeasurementPoint);
        }

        void OnLineRangeChanged(DataSeries line, Double minimum, Double maximum)
        {
            // This updates the area that is drawn between the border.
            chartView.AsElement().InvalidateVisual();

            // This renders the lines.
            if (chartView != null)
                chartView.ResetView();

            // This redraws the x axis.
            XAxis.InvalidateVisual();

            // if the offset changes, raise an event to redraw this axis page
            if (this.MinMaxLimitsChanged != null)
                this.MinMaxLimitsChanged(line, minimum, maximum);

            // Horizontal-ruler readouts depend on a line's value range, so they are reported again
            // whenever a line's range changes.
            if (this.RulerPositionChanged != null && rulerCanvas != null)
            {
                if (rulerCanvas.EnableHorizontalRulers)
                {
                    this.RulerPositionChanged(Rulers[ScaleMode.HorizontalStart]);
                    this.RulerPositionChanged(Rulers[ScaleMode.HorizontalEnd]);
                }
            }
        }

        void OnAxisRangeChanged(Double minimum, Double maximum)
        {
            if (chartView != null)
            {
                // update the position of the rules because the max and min of the plot has changed
                if (rulerCanvas.EnableVerticalRulers)
                {
                    // In Value mode, rulers keep their axis value and their pixel position is
                    // recomputed for the new range. In Percent mode, they keep their relative
                    // offset within the range instead.
                    if (this.VerticalRulerValueMode == RulerOrientation.Value)
                    {
                        Rulers[ScaleMode.VerticalStart].Position = Rulers[ScaleMode.VerticalStart].ReturnPositionFromValue(minimum, maximum);
                        Rulers[ScaleMode.VerticalEnd].Position = Rulers[ScaleMode.VerticalEnd].ReturnPositionFromValue(minimum, maximum);

                        if (this.RulerPositionChanged != null)
                        {
                            this.RulerPositionChanged(Rulers[ScaleMode.VerticalStart]);
                            this.RulerPositionChanged(Rulers[ScaleMode.VerticalEnd]);
                        }
                    }
                    else if (this.VerticalRulerValueMode == RulerOrientation.Percent)
                    {
                        Rulers[ScaleMode.VerticalStart].XOffsetValues(minimum, maximum);
                        Rulers[ScaleMode.VerticalEnd].XOffsetValues(minimum, maximum);
                    }
                }

                chartView.ResetView();
            }

            // This runs even when chartView is null, which would throw. It is always assigned in
            // the constructor.
            chartView.AsElement().InvalidateVisual();
        }

        void Panel_SizeChanged(Object sender, SizeChangedEventArgs e)
        {
            chartView.AsElement().InvalidateVisual();
            XAxis.InvalidateVisual();
        }

        void rightAxisSplitter_DragDelta(Object sender, DragDeltaEventArgs e)
        {
            // Dragging the right splitter more than half the panel width outward collapses the
            // right-side axes. Dragging back more than 2 px shows them again. The left splitter
            // does the same with the signs reversed.
            if (e.HorizontalChange > rightAxisPanel.ActualWidth / 2.0)
            {
                foreach (VerticalAxis axis in YAxises)
                {
                    if (axis.LeftSide == false)
                        axis.Visibility = Visibility.Collapsed;
                }
            }
            else if (e.HorizontalChange < -2)
            {
                foreach (VerticalAxis axis in YAxises)
                {
                    if (axis.LeftSide == false)
                        axis.Visibility = Visibility.Visible;
                }
            }
        }

        void leftAxisSplitter_DragDelta(Object sender, DragDeltaEventArgs e)
        {
            if (e.HorizontalChange < -leftAxisPanel.ActualWidth / 2.0)
            {
                foreach (VerticalAxis axis in YAxises)
                {
                    if (axis.LeftSide == true)
                        axis.Visibility = Visibility.Collapsed;
                }
            }
            else if (e.HorizontalChange > 2)
            {
                foreach (VerticalAxis axis in YAxises)
                {
                    if (axis.LeftSide == true)
                        axis.Visibility = Visibility.Visible;
                }
            }
        }

        internal void RaiseRulerPositionChanged(Ruler ruler)
        {
            if (RulerPositionChanged != null)
                RulerPositionChanged(ruler);
        }

        internal void ApplyMaxDataBuffer()
        {
            if (Lines.Count == 0)
                return;

            // Split the total buffer evenly across the lines, after scaling it by a configured
            // ratio. The division is integer-based, so remainders are dropped. With no lines
            // nothing is applied, which avoids a division by zero.
            Int64 maxItems = maxDataBuffer * ResourceReader.ReadInt32(3044) / ResourceReader.ReadInt32(3048) / Lines.Count;
            foreach (DataSeries line in this.Lines)
            {
                line.SetSampleInterval(maxItems);
            }

            if (this.chartView != null)
                this.chartView.SetTickInterval(maxItems);
        }

        /// <summary>
        /// Holds the frame being pumped. Each callback ends its nested PushFrame loop by clearing
        /// Continue.
        /// </summary>
        private sealed class FrameWaiter
        {
            public DispatcherFrame frame;

            public object ContinueFrame(object state)
            {
                frame.Continue = false;
                return null;
            }

            public object ResumeFrame(object state)
            {
                frame.Continue = false;
                return null;
            }
        }

        #endregion Methods
    }
}
