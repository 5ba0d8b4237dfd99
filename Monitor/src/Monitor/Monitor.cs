/*
 * Hosts a scrolling line chart as a WPF control: a bottom strip holds the horizontal axis and a
 * scrollbar, side panels hold one vertical axis per line, and a renderer fills the centre with an
 * overlay that draws rulers and the lasso. Lines are added through AddLine, which alternates their
 * axes between the left and right panels and registers for range and refresh events. Scrollbar
 * moves, axis range changes and line range changes all end up invalidating the renderer and moving
 * or re-announcing the four rulers. Zoom snapshots pushed by AboutToZoom are popped by
 * UndoLastZoom. Context-menu actions use the mouse position captured when the menu was opened.
 */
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
    /// <summary>
    /// Owns the layout, the line and axis lists, the ruler dictionary and the zoom history, and
    /// routes user input from the menu, scrollbar and splitters into changes of axis ranges and
    /// ruler positions.
    /// </summary>
    public class Monitor : UserControl
    {
        /// <summary>
        /// Stored for the renderer to read; setting it through BackgroundColor does not invalidate
        /// the view, unlike the grid and separator colours.
        /// </summary>
        private Color backgroundColor;
        private Color gridLineColor;
        private Color separatorColor;
        /// <summary>
        /// Total sample budget for all lines together; ApplyMaxDataBuffer scales it and splits it
        /// evenly among the lines present at that moment.
        /// </summary>
        private Int64 maxDataBuffer;
        /// <summary>
        /// Extra values attached to each line through AttachAuxiliaryLine; RemoveAuxiliaryLines
        /// empties a line's list but leaves its key in place.
        /// </summary>
        internal Dictionary<Line, List<Double>> auxiliaryLines;
        private DockPanel mainPanel;
        private StackPanel leftAxisPanel;
        private StackPanel rightAxisPanel;
        private StackPanel bottomPanel;
        private GridSplitter leftAxisSplitter;
        private GridSplitter rightAxisSplitter;
        private ScrollBar scrollbar;
        private MonitorPanelOverlay rulerCanvas;
        /// <summary>
        /// Stack of axis-range snapshots: AboutToZoom pushes onto the end and UndoLastZoom pops
        /// from the end.
        /// </summary>
        private List<RulerSet> zoomHistory;
        private IRenderer chartView;
        /// <summary>
        /// Mouse position relative to the chart element, recorded when the menu opens, so a menu
        /// action works on the point that was right-clicked and not on where the menu item sits.
        /// </summary>
        private Point menuPosition;
        private List<Line> lines;
        private HorizontalAxis xAxis;
        private List<VerticalAxis> yAxises;
        private Dictionary<RulerType, Ruler> rulers;
        private List<Note> notes;
        /// <summary>
        /// Set by the scrollbar handler when the thumb reaches 100 and cleared when it moves back;
        /// OnSeriesRefreshed reads it to decide whether to follow new data.
        /// </summary>
        private Boolean enableAutoscroll;
        private Boolean enableMeasurePoints;
        private RulerOrientation verticalRulerValueMode;

        /// <summary>
        /// Builds the whole visual tree in code and wires up every handler; the order matters
        /// because later steps use objects created by earlier ones.
        /// </summary>
        public Monitor()
        {
            backgroundColor = Colors.White;
            gridLineColor = Colors.Gray;
            separatorColor = Colors.DarkGray;
            // Read from a resource and cast; OnAxisRangeChanged uses it to decide how vertical
            // rulers follow a change of the horizontal range.
            VerticalRulerValueMode = (RulerOrientation)ResourceReader.ReadInt32(3060);
            Lines = new List<Line>();
            YAxises = new List<VerticalAxis>();
            zoomHistory = new List<RulerSet>();
            Rulers = new Dictionary<RulerType, Ruler>();
            Notes = new List<Note>();
            auxiliaryLines = new Dictionary<Line, List<Double>>();
            // Lines must already exist here, because ApplyMaxDataBuffer reads Lines.Count; with no
            // lines yet it only stores the size and returns.
            MaxDataBufferSize(ResourceReader.ReadInt32(3064));
            this.ContextMenu = new ContextMenu();
            this.MouseDown += new MouseButtonEventHandler(Monitor_MouseDown);

            // All four rulers are created up front, so the property setters and menu handlers can
            // index Rulers by type without checking for missing keys.
            Rulers[RulerType.Left] = new Ruler(RulerType.Left);
            Rulers[RulerType.Right] = new Ruler(RulerType.Right);
            Rulers[RulerType.Top] = new Ruler(RulerType.Top);
            Rulers[RulerType.Bottom] = new Ruler(RulerType.Bottom);

            // The splitter is the panel's only child at first; AddLine inserts left axes before it
            // so it stays last, next to the chart.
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

            // The overlay needs the renderer, so the renderer is created first.
            chartView = new MonitorPanelD3D(this);
            rulerCanvas = new MonitorPanelOverlay(chartView, this);
            DockPanel.SetDock(chartView.GetFrameworkElement(), (Dock)ResourceReader.ReadInt32(3132));

            StackPanel xAxisPanel = new StackPanel();
            // The horizontal axis receives both side panels, presumably to line its scale up with
            // the plot between them.
            XAxis = new HorizontalAxis(leftAxisPanel, rightAxisPanel);
            xAxisPanel.Children.Add(XAxis);

            scrollbar = new ScrollBar();
            scrollbar.Orientation = Orientation.Horizontal;
            scrollbar.MinHeight = ResourceReader.ReadDouble(3140);
            // Scrollbar values run 0 to 100 and are read as a percentage of the scrollable data
            // span in scrollbar_ValueChanged.
            scrollbar.Maximum = 100;
            scrollbar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(scrollbar_ValueChanged);

            mainPanel = new DockPanel();
            // With LastChildFill set, the last child added, the chart element, takes all the space
            // the docked panels leave, whatever its own Dock value.
            mainPanel.LastChildFill = true;

            bottomPanel = new StackPanel();
            DockPanel.SetDock(bottomPanel, Dock.Bottom);
            bottomPanel.Orientation = Orientation.Vertical;
            bottomPanel.Children.Add(xAxisPanel);
            bottomPanel.Children.Add(scrollbar);

            // The bottom panel is added first, so it takes the full width and the side panels only
            // span the height above it.
            mainPanel.Children.Add(bottomPanel);
            mainPanel.Children.Add(leftAxisPanel);
            mainPanel.Children.Add(rightAxisPanel);
            mainPanel.Children.Add(chartView.GetFrameworkElement());

            leftAxisPanel.SizeChanged += new SizeChangedEventHandler(Panel_SizeChanged);
            rightAxisPanel.SizeChanged += new SizeChangedEventHandler(Panel_SizeChanged);
            leftAxisSplitter.DragDelta += new DragDeltaEventHandler(leftAxisSplitter_DragDelta);
            rightAxisSplitter.DragDelta += new DragDeltaEventHandler(rightAxisSplitter_DragDelta);
            // Every change of the horizontal range goes through OnAxisRangeChanged, which
            // repositions vertical rulers and redraws.
            XAxis.AxisValuesChanged += new AxisValuesChangedHandler(OnAxisRangeChanged);

            this.Content = mainPanel;
        }

        #region Events

        /// <summary>
        /// Raised whenever a ruler is placed from the menu, moved by OnAxisRangeChanged in value
        /// mode, re-announced after a line's range changes, or reported through
        /// RulerPositionUpdate.
        /// </summary>
        public event RulerPositionChangedHandler RulerPositionChanged;
        public event LineAxisValuesChangedHandler MinMaxLimitsChanged;
        /// <summary>
        /// Raised with the horizontal axis value under the right-click point when the bookmark menu
        /// item is chosen; the handler decides whether to call AddAxisSplitter.
        /// </summary>
        public event PositionChangedHandler AddingBookmark;
        /// <summary>
        /// Raised with the nearest marker splitter within tolerance of the right-click point; the
        /// handler decides whether to call RemoveSplitter.
        /// </summary>
        public event SplitterMovedHandler RemovingBookmark;

        #endregion Events

        #region Properties

        public List<Line> Lines
        {
            get { return lines; }
            private set { lines = value; }
        }

        public HorizontalAxis XAxis
        {
            get { return xAxis; }
            private set { xAxis = value; }
        }

        public List<VerticalAxis> YAxises
        {
            get { return yAxises; }
            private set { yAxises = value; }
        }

        public Dictionary<RulerType, Ruler> Rulers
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
                    chartView.Invalidate();
            }
        }

        public Color SeparatorColor
        {
            get { return separatorColor; }
            set
            {
                separatorColor = value;
                if (chartView != null)
                    chartView.Invalidate();
            }
        }

        /// <summary>
        /// Reads and writes the overlay's flag; on set, the horizontal rulers are reset only when
        /// both Top and Bottom still sit at position 0, so rulers the user has placed survive
        /// toggling.
        /// </summary>
        public Boolean EnableHorizontalRulers
        {
            get { return rulerCanvas.EnableHorizontalRulers; }
            set
            {
                if (Rulers[RulerType.Top].Position == 0)
                {
                    if (Rulers[RulerType.Bottom].Position == 0)
                        rulerCanvas.ResetHorizontalRulers();
                }

                rulerCanvas.EnableHorizontalRulers = value;
                if (chartView != null)
                    chartView.Invalidate();
            }
        }

        /// <summary>
        /// Same as EnableHorizontalRulers for Left and Right: they are reset only when both are
        /// still at 0, and placed rulers keep their positions.
        /// </summary>
        public Boolean EnableVerticalRulers
        {
            get { return rulerCanvas.EnableVerticalRulers; }
            set
            {
                if (Rulers[RulerType.Left].Position == 0)
                {
                    if (Rulers[RulerType.Right].Position == 0)
                        rulerCanvas.ResetVerticalRulers();
                }

                rulerCanvas.EnableVerticalRulers = value;
                if (chartView != null)
                    chartView.Invalidate();
            }
        }

        /// <summary>
        /// True while a lasso zoom is armed or being drawn on the overlay.
        /// </summary>
        public Boolean IsLassoZooming
        {
            get
            {
                if (rulerCanvas.CurrentMode == MonitorPanelOverlay.Modes.LassoEnabled ||
                    rulerCanvas.CurrentMode == MonitorPanelOverlay.Modes.LassoDrawing)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Needs more than one snapshot, while CanUndoZoom needs only one; a single zoom makes
        /// CanUndoZoom true and this false.
        /// </summary>
        public Boolean IsZoomingDone
        {
            get
            {
                if (zoomHistory.Count > 1)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Setting this re-divides the buffer across the current lines immediately. Lines added
        /// afterwards are not included until it is set again.
        /// </summary>
        public void MaxDataBufferSize(Int64 size)
        {
            // Lines added later keep whatever interval they have until this is called again.
            maxDataBuffer = size; ApplyMaxDataBuffer();
        }

        /// <summary>
        /// Fill level of the line buffers in percent, from the sum of all sample counters over the
        /// sum of all sample intervals. Example: counters 50 and 150 with intervals 200 and 200
        /// give 200 / 400 = 50.
        /// </summary>
        public Int64 CurrentBufferUsePercent
        {
            get
            {
                if (Lines.Count == 0)
                    return 0;

                Int64 usedItems = 0;
                Int64 maxItems = 0;
                foreach (Line line in Lines)
                {
                    usedItems += line.SampleCounter;
                    maxItems += line.sampleInterval;
                }

                // Guards the division when the intervals have not been set yet, and returns 0
                // directly when nothing has been sampled.
                if (maxItems == 0 || usedItems == 0)
                   return 0;

                // The ratio is computed in double and truncated toward zero, so 49.9 percent
                // reports as 49.
                return (Int32)((usedItems / ((Double)maxItems)) * 100);
            }
        }

        #endregion Properties

        #region Methods


        /// <summary>
        /// Removing the handler before adding it keeps a menu passed in twice from getting two
        /// subscriptions and running menu_MouseUp twice per click.
        /// </summary>
        public void SetContextMenu(ContextMenu contextMenu)
        {
            // event handler for menu item clicks
            contextMenu.MouseUp -= menu_MouseUp;
            contextMenu.MouseUp += menu_MouseUp;

            // set context menu
            this.ContextMenu = contextMenu;
        }

        /// <summary>
        /// Reopens the menu after a mouse-up on it; if a zoom can be undone and the lasso is armed
        /// but not drawing, the last zoom is undone at once.
        /// </summary>
        private void menu_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.ContextMenu != null)
            {
                this.ContextMenu.IsOpen = true;

                if (CanUndoZoom() && rulerCanvas != null)
                {
                    if (rulerCanvas.CurrentMode == MonitorPanelOverlay.Modes.LassoEnabled)
                        UndoLastZoom();
                }
            }
        }

        /// <summary>
        /// Only a right click opens the menu, and menu item states are refreshed first so they
        /// match the current rulers and bookmarks at the clicked point.
        /// </summary>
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
        /// Stop the axis timers.
        /// </summary>
        public void RefreshAxes()
        {
            // stop the axis timers
            if (YAxises != null)
            {
                // Stops the timer of each vertical axis; nothing else is refreshed here.
                for (Int32 index = 0; index < YAxises.Count; index++)
                {
                    VerticalAxis item = YAxises[index];
                    item.StopTimer();
                }
            }
        }

        /// <summary>
        /// Captures the click position and enables or disables menu items by Name; items with
        /// unknown names or that are not MenuItem are left unchanged.
        /// </summary>
        void UpdateContextMenu()
        {
            menuPosition = Mouse.GetPosition(chartView.GetFrameworkElement());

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
                        // Converts the click pixel to an axis value: the axis span divided into
                        // the plot width gives pixels per unit. Example: range 10 to 60 on a
                        // 500-pixel plot gives 10 per unit, so pixel 250 maps to 250 / 10 + 10 =
                        // 35.
                        double min = XAxis.Max - XAxis.Min;
                        double scale = chartView.GetFrameworkElement().RenderSize.Width / min;
                        double actualX = menuPosition.X / scale + XAxis.Min;

                        item.IsEnabled = true;
                        // Disabled only when the clicked value is at or left of the Top ruler's
                        // position and vertical rulers are on.
                        if (actualX <= Rulers[RulerType.Top].Position)
                            if (this.EnableVerticalRulers)
                                item.IsEnabled = false;
                    }
                    else if (item.Name == "AddPointVerticalItem")
                    {
                        double min = XAxis.Max - XAxis.Min;
                        double scale = chartView.GetFrameworkElement().RenderSize.Width / min;
                        double actualX = menuPosition.X / scale + XAxis.Min;

                        item.IsEnabled = true;
                        // Disabled only when the clicked value is at or right of the Bottom
                        // ruler's position and vertical rulers are on.
                        if (actualX >= Rulers[RulerType.Bottom].Position)
                            if (this.EnableVerticalRulers)
                                item.IsEnabled = false;
                    }
                    else if (item.Name == "AddVerticalStartRulerItem")
                    {
                        item.IsEnabled = true;
                        // These compare the raw Y pixel with the Left ruler's position, and only
                        // matter while horizontal rulers are on.
                        if (menuPosition.Y <= Rulers[RulerType.Left].Position)
                            if (this.EnableHorizontalRulers)
                                item.IsEnabled = false;
                    }
                    else if (item.Name == "AddVerticalEndRulerItem")
                    {
                        item.IsEnabled = true;
                        if (menuPosition.Y >= Rulers[RulerType.Right].Position)
                            if (this.EnableHorizontalRulers)
                                item.IsEnabled = false;
                    }
                    else if (item.Name == "AddVerticalRulersItem")
                        item.IsEnabled = true;
                    else if (item.Name == "RemoveBookmark")
                    {
                        // Same pixel-to-value conversion as above, used to look for a bookmark
                        // near the click.
                        double min = XAxis.Max - XAxis.Min;
                        double scale = chartView.GetFrameworkElement().RenderSize.Width / min;
                        double actualX = menuPosition.X / scale + XAxis.Min;

                        // Only splitters flagged as markers count as removable bookmarks.
                        AxisSplitter removeBookmark = null;
                        double distance = double.MaxValue;
                        foreach (AxisSplitter item2 in XAxis.Splitters)
                        {
                            if (item2.IsMarker)
                            {
                                Double diff = Math.Abs(item2.Position - actualX);
                                if (diff < distance)
                                {
                                    // Tolerance is 2% of the visible span. Example: a span of 50
                                    // accepts markers within 1.0 of the clicked value.
                                    if (diff < (min * 0.02))
                                        removeBookmark = item2;
                                }
                            }
                        }

                        // The item is enabled as soon as any marker lies within tolerance;
                        // HandleMenuItem then picks the nearest one.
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

        /// <summary>
        /// Handles right-button releases on items, and only acts for the right button.
        /// </summary>
        public void item_MouseUp(Object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                HandleMenuItem(sender);
            }
        }

        /// <summary>
        /// Handles normal clicks on items; both entry points share HandleMenuItem.
        /// </summary>
        public void contextMenuClick(Object sender, RoutedEventArgs e)
        {
            HandleMenuItem(sender);
        }

        /// <summary>
        /// Dispatches on the item Name: the first three cases act and return, the ruler cases
        /// choose a RulerType and fall through to the ruler loop below. Senders that are not
        /// MenuItem are ignored.
        /// </summary>
        void HandleMenuItem(Object sender)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                // Stays None for unknown names; the loop below then changes only a ruler whose
                // Type is None.
                RulerType rulerType = RulerType.None;

                switch (item.Name)
                {
                    // Undoes the last zoom even though the item is named for the lasso.
                    case "AddLassoItem":
                        UndoLastZoom();
                        return;
                    case "AddVerticalRulersItem":
                        {
                            // Converts menuPosition to an axis value as in UpdateContextMenu and
                            // hands it to subscribers; no splitter is added here.
                            Double min = XAxis.Max - XAxis.Min;
                            Double scale = chartView.GetFrameworkElement().RenderSize.Width / min;
                            Double actualX = menuPosition.X / scale + XAxis.Min;

                            if (this.AddingBookmark != null)
                                this.AddingBookmark(actualX);
                        }
                        return;
                    case "RemoveBookmark":
                        {
                            Double min = XAxis.Max - XAxis.Min;
                            Double scale = chartView.GetFrameworkElement().RenderSize.Width / min;
                            Double actualX = menuPosition.X / scale + XAxis.Min;

                            // Keeps the closest marker found so far; distance shrinks with each
                            // match, so a later marker replaces it only if it is nearer and still
                            // within 2% of the span.
                            AxisSplitter removeBookmark = null;
                            double distance = double.MaxValue;
                            foreach (AxisSplitter item2 in XAxis.Splitters)
                            {
                                if (item2.IsMarker)
                                {
                                    Double diff = Math.Abs(item2.Position - actualX);
                                    if (diff < distance)
                                    {
                                        if (diff < (min * 0.02))
                                        {
                                            removeBookmark = item2;
                                            distance = diff;
                                        }
                                    }
                                }
                            }

                            // Nothing is removed here; subscribers receive the splitter and can
                            // call RemoveSplitter.
                            if (removeBookmark != null
                                && RemovingBookmark != null)
                            {
                                RemovingBookmark(removeBookmark);
                            }
                        }
                        return;
                    // The Top and Bottom items set rulers handled in the non-horizontal branch
                    // below, the Left and Right items set those handled in the pixel branch.
                    case "AddPointHorizontalItem":
                        rulerType = RulerType.Top;
                        break;
                    case "AddPointVerticalItem":
                        rulerType = RulerType.Bottom;
                        break;
                    case "AddVerticalStartRulerItem":
                        rulerType = RulerType.Left;
                        break;
                    case "AddVerticalEndRulerItem":
                        rulerType = RulerType.Right;
                        break;
                }

                // Stops after the first ruler of the chosen type.
                foreach (Ruler ruler in Rulers.Values)
                {
                    if (ruler.Type == rulerType)
                    {
                        FrameworkElement plotPanel = chartView.GetFrameworkElement();

                        // find the value that equals this pixel
                        if (!ruler.IsHorizontal)
                        {
                            // A ruler with IsHorizontal false stores an axis value rather than a
                            // pixel: the click is converted with the same span and scale formula.
                            Double min = XAxis.Max - XAxis.Min;
                            Double scale = chartView.GetFrameworkElement().RenderSize.Width / min;
                            Double actual = menuPosition.X / scale + XAxis.Min;

                            // Clicks beyond either end are pulled back inside by one pen thickness
                            // in axis units. Example: scale 10 and thickness 2 give an offset of
                            // 0.2, so a click past Max lands at Max - 0.2.
                            if (actual > XAxis.Max)
                                actual = XAxis.Max - rulerCanvas.RulerPen.Thickness / scale;
                            else if (actual < XAxis.Min)
                                actual = XAxis.Min + rulerCanvas.RulerPen.Thickness / scale;

                            ruler.Position = actual;
                            // Called right after the position is set, with the current horizontal
                            // range.
                            ruler.XOffsetValues(XAxis.Min, XAxis.Max);

                            if (RulerPositionChanged != null)
                                RulerPositionChanged(ruler);
                        }
                        else
                        {
                            // Horizontal rulers keep raw Y pixels.
                            Double actual = menuPosition.Y;

                            // Positions too close to the bottom are clamped to one pen thickness
                            // above it; positions under a resource-based threshold near the top
                            // snap to one pen thickness.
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
                            chartView.Invalidate();
                        }

                        // Only one ruler is moved per menu action.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the visible window from the scrollbar percentage while keeping the current
        /// zoom width. Does nothing when there are no lines or when no line reports an X extent.
        /// </summary>
        void scrollbar_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (Lines.Count == 0)
                return;

            Double newMax = Double.NaN;
            Double newMin = Double.NaN;

            // Takes the smallest SmallestX and the largest LargestX over all lines, starting from
            // NaN so the first line always sets both.
            foreach (Line line in Lines)
            {
                if (Double.IsNaN(newMax) || newMax < line.LargestX)
                    newMax = line.LargestX;
                if (Double.IsNaN(newMin) || newMin > line.SmallestX)
                    newMin = line.SmallestX;
            }

            if (Double.IsNaN(newMin) || Double.IsNaN(newMax))
                return;

            // curZoom is the current visible width and totalChange the full data width.
            Double curZoom = XAxis.Max - XAxis.Min;
            Double totalChange = newMax - newMin;
            // Slides the window across the part of the data it does not cover. Example: data 0 to
            // 1000, width 200, value 25 gives (800) * 0.25 + 0 = 200, so the axis becomes 200 to
            // 400; value 100 gives 800 to 1000.
            Double newMinimum = (totalChange - curZoom) * (scrollbar.Value / 100) + newMin;
            XAxis.Min = newMinimum;
            XAxis.Max = newMinimum + curZoom;

            // Reaching the right end turns autoscroll on, any other position turns it off, so the
            // user stops following new data by dragging back.
            if (scrollbar.Value >= 100)
                EnableAutoscroll = true;
            else
                EnableAutoscroll = false;
        }

        public Line AddLine(Double minimum, Double maximum)
        {
            Line item = new Line();

            if (Lines.Count % 2 == 0)
            {
                item.Axis = new VerticalAxis(true, minimum, maximum);
                // Inserting before the last child keeps the left splitter last, right next to the
                // plot.
                this.leftAxisPanel.Children.Insert(
                    this.leftAxisPanel.Children.Count - 1,
                    item.Axis);
            }
            else
            {
                item.Axis = new VerticalAxis(false, minimum, maximum);
                // Right axes are inserted at index 0, ahead of earlier right axes and of the
                // splitter.
                this.rightAxisPanel.Children.Insert(0, item.Axis);
            }
            // Range changes feed OnLineRangeChanged and new-data notifications feed
            // OnSeriesRefreshed.
            item.LineMinMaxLimitsChanged += OnLineRangeChanged;
            item.ScrollbarUpdate += OnSeriesRefreshed;

            YAxises.Add(item.Axis);
            Lines.Add(item);

            // Tells the renderer the set of lines changed. The buffer split is not recomputed
            // here; MaxDataBufferSize must be called again for that.
            chartView.LinesChanged();

            return item;
        }

        /// <summary>
        /// May run on a non-UI thread, so the scrollbar write is marshalled to the dispatcher when
        /// needed. Setting the value to 100 goes through scrollbar_ValueChanged, which moves the
        /// window to the newest data.
        /// </summary>
        void OnSeriesRefreshed()
        {
            if (EnableAutoscroll)
            {
                if (this.Dispatcher.CheckAccess())
                {
                    this.scrollbar.Value = 100;
                }
                else
                {
                    // Queued asynchronously; the caller does not wait for the scroll to happen.
                    DispatcherOperation ignored = this.Dispatcher.BeginInvoke(
                        new Action(delegate
                        {
                            this.scrollbar.Value = 100;
                        }));
                }
            }
        }


        /// <summary>
        /// Detaches the line's axis from the panel it was placed in, clears its attached values,
        /// drops it from Lines and tells the renderer.
        /// </summary>
        public void RemoveLine(Line lineToRemove)
        {
            if (lineToRemove.Axis.LeftSide)
            {
                this.leftAxisPanel.Children.Remove(lineToRemove.Axis);
            }
            else
            {
                this.rightAxisPanel.Children.Remove(lineToRemove.Axis);
            }

            // remove the samples of this line
            RemoveAuxiliaryLines(lineToRemove);

            Boolean result = Lines.Remove(lineToRemove);
            chartView.LinesChanged();
        }

        /// <summary>
        /// Delegates to the overlay, which switches lasso mode on or off.
        /// </summary>
        public void StartStopLassoZoom()
        {
            rulerCanvas.StartStopLassoZoom();
        }

        /// <summary>
        /// Ignored unless at least one ruler pair is enabled.
        /// </summary>
        public void StartRulerZoom()
        {
            if (EnableHorizontalRulers ||
                EnableVerticalRulers)
                rulerCanvas.StartRulerZoom();
        }

        /// <summary>
        /// Ignored unless at least one ruler pair is enabled.
        /// </summary>
        public void ResetRulers()
        {
            if (EnableHorizontalRulers ||
                EnableVerticalRulers)
                rulerCanvas.ResetRulers();
        }

        /// <summary>
        /// True as soon as one snapshot exists.
        /// </summary>
        Boolean CanUndoZoom()
        {
            if (zoomHistory.Count == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Pops the newest snapshot and restores the ranges stored in it; with an empty history it
        /// does nothing.
        /// </summary>
        public void UndoLastZoom()
        {
            if (zoomHistory.Count == 0)
                return;

            RulerSet undoObject = zoomHistory[zoomHistory.Count - 1];
            Boolean result = zoomHistory.Remove(undoObject);

            // restore the axis ranges saved before the last zoom
            foreach (VerticalAxis axis in YAxises)
            {
                // Axes created after the snapshot have no entry and keep their current range.
                if (undoObject.Verticals.ContainsKey(axis))
                {
                    axis.Min = undoObject.Verticals[axis].Min;
                    axis.Max = undoObject.Verticals[axis].Max;
                }
            }

            // AboutToZoom always stores the horizontal axis, so this lookup has a key for
            // snapshots taken there. Setting Min and Max goes through the axis and then
            // OnAxisRangeChanged.
            XAxis.Min = undoObject.Horizontals[XAxis].Min;
            XAxis.Max = undoObject.Horizontals[XAxis].Max;
        }

        /// <summary>
        /// Adds a bookmark or marker to the horizontal axis and redraws; only splitters with
        /// isMarker set can later be found by the remove-bookmark menu item.
        /// </summary>
        public void AddAxisSplitter(Double position, DateTime time, String label, Boolean isMarker)
        {
            XAxis.AddBookMark(position, time, label, isMarker);

            // redraw the view with the new bookmark
            if (chartView != null)
                chartView.Invalidate();
        }

        /// <summary>
        /// Removes the given splitter from the horizontal axis and redraws.
        /// </summary>
        public void RemoveSplitter(AxisSplitter splitterToRemove)
        {
            XAxis.RemoveBookMark(splitterToRemove);

            // redraw the view without the removed bookmark
            if (chartView != null)
            {
                chartView.Invalidate();
            }
        }

        /// <summary>
        /// Forwards to the renderer, which maps a pixel to the line's value there.
        /// </summary>
        public Double GetValueAt(Line line, Double pixel)
        {
            return chartView.GetValueAt(line, pixel);
        }

        /// <summary>
        /// Left and Right are read through the renderer from the stored ruler position; Top and
        /// Bottom through the overlay for the given line. Any other type returns 0.
        /// </summary>
        public Double GetRulerValueAt(Line line, RulerType type)
        {
            if (type == RulerType.Left)
                return chartView.GetValueAt(line, Rulers[RulerType.Left].Position);
            else if (type == RulerType.Right)
                return chartView.GetValueAt(line, Rulers[RulerType.Right].Position);
            else if (type == RulerType.Top) // y
                return this.rulerCanvas.HorizontalRulerValue(Rulers[RulerType.Top], line);
            else if (type == RulerType.Bottom) // y
                return this.rulerCanvas.HorizontalRulerValue(Rulers[RulerType.Bottom], line);
            return 0;
        }

        /// <summary>
        /// Creates the list on first use; duplicate values are kept, so attaching the same value
        /// twice stores it twice.
        /// </summary>
        public void AttachAuxiliaryLine(Line line, Double value)
        {
            if (this.auxiliaryLines.ContainsKey(line) == false)
            {
                auxiliaryLines[line] = new List<Double>();
            }
            auxiliaryLines[line].Add(value);

            if (chartView != null)
            {
                // redraw the view
                chartView.Invalidate();
            }
        }

        /// <summary>
        /// Clears the values but keeps the key; a later AttachAuxiliaryLine reuses the empty list.
        /// </summary>
        public void RemoveAuxiliaryLines(Line line)
        {
            if (this.auxiliaryLines.ContainsKey(line))
                auxiliaryLines[line].Clear();

            if (chartView != null)
            {
                // redraw the view
                chartView.Invalidate();
            }
        }

        /// <summary>
        /// Captures the main panel as an image: it switches on line numbering and hides the
        /// scrollbar, lets the dispatcher render that state, draws the panel into a bitmap, then
        /// restores both and lets the dispatcher render again.
        /// </summary>
        public Image GetViewAsImage(Boolean withImageMagnify, Size size = default(Size), Boolean withResize = false)
        {
            Double height;
            Double width;
            height = mainPanel.ActualHeight;
            width = mainPanel.ActualWidth;
            // Line numbering is on only while capturing and is switched off again before
            // returning.
            this.rulerCanvas.EnabledLineNumbering = withImageMagnify;
            this.scrollbar.Visibility = Visibility.Hidden;

            // If the control has never been laid out, both sizes are 0, so measure and arrange it
            // at the requested size before capturing.
            if (withResize)
            {
                // The forced layout runs only if both width and height are 0, that is, when the
                // control was never laid out.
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

                // Redraws the chart so it matches the forced size.
                chartView.Invalidate();
            }

            // Pushes a nested dispatcher loop that ends when the Background-priority callback
            // runs; by then higher-priority layout and render work queued by the changes above has
            // been processed.
            FrameWaiter initContext = new FrameWaiter();
            initContext.frame = new DispatcherFrame();
            DispatcherOperation initProps = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(initContext.ContinueFrame), null);
            Dispatcher.PushFrame(initContext.frame);

            // Bitmap size is rounded up to whole pixels at 96 DPI. Example: an actual width of
            // 640.4 gives 641 pixels.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)Math.Ceiling((width) * 1), (int)Math.Ceiling((height) * 1), 96 * 1, 96 * 1, PixelFormats.Default);
            DrawingVisual dv = new DrawingVisual();

            using (DrawingContext dc = dv.RenderOpen())
            {
                // A VisualBrush over the main panel draws the live visual tree into the
                // DrawingVisual that is then rendered into the bitmap.
                VisualBrush vb = new VisualBrush(this.mainPanel);
                dc.DrawRectangle(vb, null, new Rect(0, 0, width, height));
            }

            bmp.Render(dv);

            Image bitmapImage = new Image();
            bitmapImage.Source = bmp;

            // Restores the interactive state before the second nested loop lets it be rendered
            // again.
            this.scrollbar.Visibility = Visibility.Visible;
            this.rulerCanvas.EnabledLineNumbering = false;

            // A fresh frame is used, since the first one already had Continue set to false.
            initContext.frame = new DispatcherFrame();
            DispatcherOperation resetProps = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(initContext.ResumeFrame), null);
            Dispatcher.PushFrame(initContext.frame);

            return bitmapImage;
        }

        /// <summary>
        /// Forwards to the renderer.
        /// </summary>
        public List<Point> GetLineData(Line line)
        {
            return chartView.GetLineData(line);
        }

        /// <summary>
        /// Appends the points to the line itself and does not ask the renderer to redraw.
        /// </summary>
        public void SetLineData(Line line, PointCollection newPoints)
        {
            line.AppendMultiplePoints(newPoints);
        }

        /// <summary>
        /// Clears the data of each line, removes every splitter and sets the horizontal range to 0
        /// to 0; lines, axes, rulers and zoom history are kept.
        /// </summary>
        public void Clear()
        {
            foreach (Line line in Lines)
            {
                line.ClearData();
            }

            XAxis.Splitters.Clear();

            XAxis.Min = 0;
            XAxis.Max = 0;
        }

        /// <summary>
        /// Saves the current range of every vertical axis and of the horizontal axis as one
        /// snapshot; it must run before a zoom changes the ranges so UndoLastZoom can go back.
        /// </summary>
        internal void AboutToZoom()
        {
            RulerSet addMeasurementPoint = new RulerSet();

            foreach (VerticalAxis axis in YAxises)
            {
                addMeasurementPoint.Verticals.Add(axis, new AxisRange(axis.Min, axis.Max));
            }

            addMeasurementPoint.Horizontals.Add(XAxis, new AxisRange(XAxis.Min, XAxis.Max));

            // Pushed on the end so UndoLastZoom reverts the most recent zoom first.
            this.zoomHistory.Add(addMeasurementPoint);
        }

        /// <summary>
        /// Runs when a line's value range changes: redraws plot and horizontal axis, forwards the
        /// range to subscribers, and re-announces Top and Bottom because their value for the line
        /// depends on that range.
        /// </summary>
        void OnLineRangeChanged(Line line, Double minimum, Double maximum)
        {
            // This updates the area that is drawn between the border.
            chartView.GetFrameworkElement().InvalidateVisual();

            // This renders the lines.
            if (chartView != null)
                chartView.Invalidate();

            // This redraws the x axis.
            XAxis.InvalidateVisual();

            // if the offset changes, raise an event to redraw this axis page
            if (this.MinMaxLimitsChanged != null)
                this.MinMaxLimitsChanged(line, minimum, maximum);

            // Only done while horizontal rulers are enabled.
            if (this.RulerPositionChanged != null && rulerCanvas != null)
            {
                if (rulerCanvas.EnableHorizontalRulers)
                {
                    this.RulerPositionChanged(Rulers[RulerType.Top]);
                    this.RulerPositionChanged(Rulers[RulerType.Bottom]);
                }
            }
        }

        /// <summary>
        /// In Value mode the left and right rulers get a new position computed from the new range
        /// and are announced; in Percent mode they are given the new range through XOffsetValues
        /// and not announced.
        /// </summary>
        void OnAxisRangeChanged(Double minimum, Double maximum)
        {
            if (chartView != null)
            {
                // update the position of the rules because the max and min of the plot has changed
                if (rulerCanvas.EnableVerticalRulers)
                {
                    if (this.VerticalRulerValueMode == RulerOrientation.Value)
                    {
                        Rulers[RulerType.Left].Position = Rulers[RulerType.Left].ReturnPositionFromValue(minimum, maximum);
                        Rulers[RulerType.Right].Position = Rulers[RulerType.Right].ReturnPositionFromValue(minimum, maximum);

                        if (this.RulerPositionChanged != null)
                        {
                            this.RulerPositionChanged(Rulers[RulerType.Left]);
                            this.RulerPositionChanged(Rulers[RulerType.Right]);
                        }
                    }
                    else if (this.VerticalRulerValueMode == RulerOrientation.Percent)
                    {
                        Rulers[RulerType.Left].XOffsetValues(minimum, maximum);
                        Rulers[RulerType.Right].XOffsetValues(minimum, maximum);
                    }
                }

                chartView.Invalidate();
            }

            // The chart element is invalidated after every range change.
            chartView.GetFrameworkElement().InvalidateVisual();
        }

        /// <summary>
        /// When a side panel resizes, the plot and the horizontal axis are redrawn so they follow
        /// the new width.
        /// </summary>
        void Panel_SizeChanged(Object sender, SizeChangedEventArgs e)
        {
            chartView.GetFrameworkElement().InvalidateVisual();
            XAxis.InvalidateVisual();
        }

        /// <summary>
        /// Dragging the right splitter rightwards by more than half the panel width collapses all
        /// right-side axes, and dragging it left by more than 2 pixels shows them again. Example: a
        /// 120-pixel panel collapses after a 61-pixel drag.
        /// </summary>
        void rightAxisSplitter_DragDelta(Object sender, DragDeltaEventArgs e)
        {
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

        /// <summary>
        /// Mirror of the right splitter: a drag left by more than half the panel width collapses
        /// the left-side axes, a drag right by more than 2 pixels shows them again.
        /// </summary>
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

        /// <summary>
        /// Lets other classes in this assembly raise RulerPositionChanged for a ruler they moved.
        /// </summary>
        internal void RulerPositionUpdate(Ruler ruler)
        {
            if (RulerPositionChanged != null)
                RulerPositionChanged(ruler);
        }

        /// <summary>
        /// Splits the scaled buffer evenly among the current lines using integer division. Example:
        /// if the scaled total is 1000 for 3 lines, each gets 333 and the remainder is dropped.
        /// </summary>
        internal void ApplyMaxDataBuffer()
        {
            if (Lines.Count == 0)
                return;

            // Multiplication comes before the divisions, so the ratio is applied to the full size
            // before truncation.
            Int64 maxItems = maxDataBuffer * ResourceReader.ReadInt32(3044) / ResourceReader.ReadInt32(3048) / Lines.Count;
            foreach (Line line in this.Lines)
            {
                line.SetSampleInterval(maxItems);
            }

            // The renderer receives the per-line value, not the total.
            if (this.chartView != null)
                this.chartView.SetBufferSize(maxItems);
        }

        /// <summary>
        /// Holds the frame of the current nested dispatcher loop so a queued callback can end it.
        /// </summary>
        private sealed class FrameWaiter
        {
            public DispatcherFrame frame;

            /// <summary>
            /// Setting Continue to false makes Dispatcher.PushFrame return once this callback has
            /// run.
            /// </summary>
            public object ContinueFrame(object state)
            {
                frame.Continue = false;
                return null;
            }

            /// <summary>
            /// Same effect as ContinueFrame; it is used for the second loop, after the capture.
            /// </summary>
            public object ResumeFrame(object state)
            {
                frame.Continue = false;
                return null;
            }
        }

        #endregion Methods
    }
}
