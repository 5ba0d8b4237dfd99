/*
 * Draws an interactive layer over a chart and turns left-button mouse gestures into zooms and
 * ruler moves on a shared Monitor. The constructor takes the drawing element from an IRenderer,
 * registers itself with that renderer and subscribes to the element's mouse events. The handlers
 * drive a small state machine in CurrentMode (idle, lasso armed, lasso drawing, ruler moving) and
 * capture the mouse while a gesture runs. Draw converts axis values to pixels from the current
 * axis ranges and render size, and writes each ruler's LinePosition, which the hit tests,
 * HorizontalRulerValue and StartRulerZoom later read. Vertical rulers keep Position in X-axis
 * units, horizontal rulers in pixels.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Monitor
{
    /// <summary>
    /// Holds no chart data of its own: every axis, ruler, note and line it draws or changes belongs
    /// to the Monitor passed in, and every size it uses is the parent element's current RenderSize,
    /// so results follow whatever size the element was last laid out at.
    /// </summary>
    internal class MonitorPanelOverlay
    {
        /// <summary>
        /// Defines various modes for the Chart Adorner.
        /// </summary>
        internal enum Modes : int
        {
            /// <summary>
            /// there is no active mode
            /// </summary>
            Nothing = 0,
            /// <summary>
            /// the Lasso mode is implemented but the left mouse button has not pressed yet
            /// </summary>
            LassoEnabled = 1,
            /// <summary>
            /// the user is drawing his/her lasso
            /// </summary>
            LassoDrawing = 2,
            /// <summary>
            /// the user is moving a ruler
            /// </summary>
            RulerMoving = 3,
            /// <summary>
            /// the user is panning
            /// </summary>
            Panning = 4
        };

        #region Fields & Properties
        /// <summary>
        /// Minimum lasso width and height in pixels; both must be exceeded for a release to zoom,
        /// and Draw uses the same test to choose the solid or the gray pen so the user sees
        /// beforehand whether the zoom will apply.
        /// </summary>
        private const int GoodLassoSize = 20;
        private Monitor monitor;
        Pen gridLinePen = new Pen(Brushes.LightGray, 1.0);
        Pen splitterPen = new Pen(Brushes.SandyBrown, 1.0);
        private SolidColorBrush lassoBrush = new SolidColorBrush(Colors.Transparent);
        private Pen lassoPen = new Pen(new SolidColorBrush(Colors.Black), 1.5);
        private Pen lassoNotGoodPen = new Pen(new SolidColorBrush(Colors.Gray), 1.0);
        /// <summary>
        /// Pixel point where the left button went down; together with previousMousePos it spans the
        /// lasso rectangle in both the mouse handlers and Draw.
        /// </summary>
        private Point lassoStart = new Point();
        /// <summary>
        /// Last pointer position seen by the move handler; while a lasso is drawn it is the corner
        /// opposite lassoStart.
        /// </summary>
        private Point previousMousePos = new Point();
        private Typeface font = new Typeface("Courier");
        /// <summary>
        /// Ruler hit on button down; non-null only during a ruler drag and cleared whenever a
        /// gesture ends or capture is lost.
        /// </summary>
        private Ruler selectedRuler;
        /// <summary>
        /// Element supplied by the renderer; it is the source of all mouse events, the target of
        /// capture and cursor changes, and its RenderSize is the pixel extent for every conversion.
        /// </summary>
        private FrameworkElement parent;
        private Pen rulerPen = new Pen(new SolidColorBrush(Colors.Black), 2);

        internal Pen RulerPen
        {
            get { return rulerPen; }
        }

        /// <summary>
        /// gets or sets if the chart has vertical rulers or not
        /// </summary>
        public bool EnableVerticalRulers { get; set; }

        /// <summary>
        /// gets or sets if the chart has horizontal rulers or not
        /// </summary>
        public bool EnableHorizontalRulers { get; set; }

        /// <summary>
        /// gets the current mode that the chart is in
        /// </summary>
        internal Modes CurrentMode { get; private set; }

        /// <summary>
        /// gets or sets whether to enable line numbering (symbols list)
        /// </summary>
        internal bool EnabledLineNumbering { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="renderer">the renderer that provides the element to draw on</param>
        /// <param name="mtor">the monitor whose axes, rulers and lines are shown</param>
        public MonitorPanelOverlay(IRenderer renderer, Monitor mtor)
        {
            // The element must exist before the handlers below are attached, since all of them are
            // registered on it.
            parent = renderer.GetFrameworkElement();
            renderer.SetOverlay(this);

            this.monitor = mtor;
            // Starting in Nothing means the first left click only tries to grab a ruler; lasso
            // zooming needs StartStopLassoZoom first.
            this.CurrentMode = Modes.Nothing;

            // Lasso and splitter pens get their dash style once here, while Draw replaces the grid
            // and splitter brushes on every pass.
            lassoPen.DashStyle = DashStyles.DashDot;
            lassoNotGoodPen.DashStyle = DashStyles.DashDot;
            splitterPen.DashStyle = DashStyles.Dash;
            gridLinePen.DashStyle = DashStyles.Dash;

            // Rulers start hidden and not hit-testable; both the mouse handlers and Draw skip
            // ruler work while these flags are false.
            this.EnableVerticalRulers = false;
            this.EnableHorizontalRulers = false;

            this.parent.MouseMove +=
                new MouseEventHandler(ChartAdorner_MouseMove);
            this.parent.MouseLeftButtonDown +=
                new MouseButtonEventHandler(ChartAdorner_MouseLeftButtonDown);
            this.parent.MouseLeftButtonUp +=
                new MouseButtonEventHandler(ChartAdorner_MouseLeftButtonUp);
            this.parent.MouseWheel +=
                new MouseWheelEventHandler(ChartAdorner_MouseWheel);
            this.parent.LostMouseCapture +=
                new MouseEventHandler(ChartAdorner_LostMouseCapture);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// starts the lasso zooming
        /// </summary>
        internal void StartStopLassoZoom()
        {
            // Acts as a toggle: a second call while armed or even mid-drag drops back to Nothing,
            // which also hides the lasso on the next render.
            if (this.CurrentMode == Modes.LassoEnabled ||
                this.CurrentMode == Modes.LassoDrawing)
            {
                this.CurrentMode = Modes.Nothing;
            }
            else
            {
                this.CurrentMode = Modes.LassoEnabled;
            }
            this.ChangeModeCursor();
            // Redraw is requested because leaving LassoDrawing must remove a lasso rectangle
            // already on screen.
            this.parent.InvalidateVisual();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Shows or hides a cross cursor based on the current mode that the Chart Adorner is in.
        /// </summary>
        private void ChangeModeCursor()
        {
            // Only the lasso modes get a cross; MouseMove calls this first and may then override
            // the cursor with a resize arrow when hovering a ruler.
            if (this.CurrentMode == Modes.LassoEnabled ||
                this.CurrentMode == Modes.LassoDrawing)
            {
                this.parent.Cursor = System.Windows.Input.Cursors.Cross;
            }
            else
            {
                this.parent.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// This event handler is called whenever MouseWheel happens in the chart adorner.
        /// </summary>
        private void ChartAdorner_MouseWheel(Object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// This event handler is called whenever the mouse capture
        /// is lost from the chart adorner.
        /// </summary>
        private void ChartAdorner_LostMouseCapture(Object sender, MouseEventArgs e)
        {
            // Resets state when capture goes away for any reason, so a drag interrupted outside
            // the app does not leave the overlay stuck in a drag mode.
            CurrentMode = Modes.Nothing;
            this.selectedRuler = null;
            this.parent.InvalidateVisual();
        }
        /// <summary>
        /// This event handler is called whenever user releases the left mouse
        /// button in the chart adorner. It will realse the mouse capture and
        /// depending on the current mode of the Adorner, it will zoom the chart.
        /// </summary>
        private void ChartAdorner_MouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            // The mode must be tested before ReleaseMouseCapture below, because releasing capture
            // raises LostMouseCapture, which sets the mode back to Nothing.
            if (this.CurrentMode == Modes.LassoDrawing)
            {
                // Normalizes the two corners so dragging in any direction gives a positive width
                // and height, e.g. start (300,50) and end (100,150) give x 100, y 50, width 200,
                // height 100.
                Rect lassoRect = new Rect(
                        Math.Min(lassoStart.X, previousMousePos.X),
                        Math.Min(lassoStart.Y, previousMousePos.Y),
                        Math.Abs(lassoStart.X - previousMousePos.X),
                        Math.Abs(lassoStart.Y - previousMousePos.Y)
                    );

                // Lassos of 20 pixels or less in either direction end the gesture with no zoom.
                if (lassoRect.Height > GoodLassoSize && lassoRect.Width > GoodLassoSize)
                {
                    // Monitor is told before any axis range changes.
                    monitor.AboutToZoom();
                    // scaleFactor here is pixels per X unit, e.g. X 0..100 on a 500 px width gives
                    // 5; a lasso at left 100, width 200 then gives offset 20 and width 40, so the
                    // new range is 20..60.
                    double oldValue = monitor.XAxis.Max - monitor.XAxis.Min;
                    double scaleFactor = parent.RenderSize.Width / oldValue;
                    double offset = lassoRect.Left / scaleFactor;
                    double newWidth = lassoRect.Width / scaleFactor;

                    monitor.XAxis.Min += offset;
                    // Max is computed from the already shifted Min, so these two assignments must
                    // stay in this order.
                    monitor.XAxis.Max = monitor.XAxis.Min + newWidth;

                    foreach (VerticalAxis axis in monitor.YAxises)
                    {
                        // Pixel rows grow downward, so the lasso top maps to the new Max; e.g.
                        // axis 0..10, height 200, lasso top 50 and bottom 150 give Max 10 -
                        // 10*0.25 = 7.5 and Min 10 - 10*0.75 = 2.5.
                        double oldMinMaxR = axis.Max - axis.Min;
                        double minMaxPerc = lassoRect.Top / parent.RenderSize.Height;
                        double newMax = axis.Max - oldMinMaxR * minMaxPerc;
                        minMaxPerc = lassoRect.Bottom / parent.RenderSize.Height;
                        // Min is computed from the old Max, which is why Max is only overwritten
                        // on the next line.
                        axis.Min = axis.Max - oldMinMaxR * minMaxPerc;
                        axis.Max = newMax;
                    }
                }
            }
            // Runs for every release, zoom or not, ending any ruler drag or lasso and restoring
            // the arrow cursor.
            parent.ReleaseMouseCapture();
            CurrentMode = Modes.Nothing;
            this.selectedRuler = null;
            this.ChangeModeCursor();
            this.parent.InvalidateVisual();
        }

        /// <summary>
        /// This event handler is called whenever user presses the left mouse
        /// button on the chart adorner. It will capture the mouse pointer
        /// and enables the ChartAdorner to start drawing/moving.
        /// </summary>
        private void ChartAdorner_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // Ruler grabbing only happens when idle, so an armed lasso takes priority over rulers
            // lying under the pointer.
            if (this.CurrentMode == Modes.Nothing)
            {
                this.selectedRuler = null;
                if (EnableVerticalRulers)
                {
                    /* check vertical rulers */
                    Rect rectLeft = new Rect(monitor.Rulers[RulerType.Left].LinePosition - 3, 0, 4, parent.RenderSize.Height);
                    if (rectLeft.Contains(e.GetPosition(this.parent)))
                    {
                        this.selectedRuler = monitor.Rulers[RulerType.Left];
                    }
                    // Tested after the left ruler, so where both zones overlap the right ruler
                    // wins; likewise Bottom wins over Top below.
                    Rect rectRight = new Rect(monitor.Rulers[RulerType.Right].LinePosition - 3, 0, 4, parent.RenderSize.Height);
                    if (rectRight.Contains(e.GetPosition(this.parent)))
                    {
                        this.selectedRuler = monitor.Rulers[RulerType.Right];
                    }
                }
                if (EnableHorizontalRulers)
                {
                    /* check horizontal rulers */
                    Rect rectTop = new Rect(0, monitor.Rulers[RulerType.Top].LinePosition - 3, parent.RenderSize.Width, 4);
                    if (rectTop.Contains(e.GetPosition(this.parent)))
                    {
                        this.selectedRuler = monitor.Rulers[RulerType.Top];
                    }
                    Rect rectBottom = new Rect(0, monitor.Rulers[RulerType.Bottom].LinePosition - 3, parent.RenderSize.Width, 4);
                    if (rectBottom.Contains(e.GetPosition(this.parent)))
                    {
                        this.selectedRuler = monitor.Rulers[RulerType.Bottom];
                    }
                }
                /* If a ruler was hit, start moving it */
                if (this.selectedRuler != null)
                {
                    // The early return skips setting lassoStart, so a ruler drag does not touch
                    // the lasso corners.
                    this.CurrentMode = Modes.RulerMoving;
                    parent.CaptureMouse();
                    return;
                }
            }
            else if (this.CurrentMode == Modes.LassoEnabled)
            {
                // Arming the lasso turns this press into the lasso start; the shared code below
                // records its corner and captures the mouse.
                this.CurrentMode = Modes.LassoDrawing;
            }

            // Also reached when idle with no ruler hit, so the mouse is captured and the mode
            // stays Nothing until release.
            this.lassoStart = e.GetPosition(this.parent);
            this.previousMousePos = e.GetPosition(this.parent);
            parent.CaptureMouse();
        }

        /// <summary>
        /// This event handler is called whenever user moves the mouse on top of
        /// the chart adorner. It will change the shape of the cursor
        /// depending on the mode of the Adorner.
        /// It will also move the selected ruler.
        /// </summary>
        private void ChartAdorner_MouseMove(Object sender, MouseEventArgs e)
        {
            // Resets the cursor to the mode default first, so the hover checks at the end can
            // override it for this move only.
            this.ChangeModeCursor();

            Point currentPosition = e.GetPosition(this.parent);
            if (this.CurrentMode == Modes.LassoDrawing)
            {
                // Updating the far corner and redrawing is all a lasso drag needs; the return
                // skips the ruler hover checks so the cross cursor stays.
                this.previousMousePos = currentPosition;
                parent.InvalidateVisual();
                return;
            }
            else if (this.CurrentMode == Modes.RulerMoving && this.selectedRuler != null)
            {
                // scaleFactor here is X units per pixel, the inverse of the lasso zoom, e.g. X
                // 0..100 on a 500 px width gives 0.2.
                double oldValue = monitor.XAxis.Max - monitor.XAxis.Min;
                double scaleFactor = oldValue / parent.RenderSize.Width;
                if (selectedRuler.IsHorizontal)
                {
                    // Horizontal rulers store the raw pixel row, so they stay at the same height
                    // on screen when the Y axes are zoomed.
                    selectedRuler.Position = e.GetPosition(this.parent).Y;
                    if (selectedRuler.Type == RulerType.Top)
                    {
                        // Keeps Top at or above Bottom on screen by pushing Bottom along when Top
                        // is dragged below it; the else branch pushes Top the same way.
                        if (selectedRuler.Position > monitor.Rulers[RulerType.Bottom].Position)
                        {
                            monitor.Rulers[RulerType.Bottom].Position = selectedRuler.Position;
                        }
                    }
                    else
                    {
                        if (selectedRuler.Position < monitor.Rulers[RulerType.Top].Position)
                        {
                            monitor.Rulers[RulerType.Top].Position = selectedRuler.Position;
                        }
                    }
                }
                else
                {
                    // Converts the pointer X to X-axis units, e.g. x 250 with X 0..100 on 500 px
                    // gives 250 * 0.2 + 0 = 50.
                    selectedRuler.Position = (e.GetPosition(this.parent).X) * scaleFactor + monitor.XAxis.Min;
                    if (selectedRuler.Type == RulerType.Left)
                    {
                        // Keeps Left at or before Right by pushing Right along when Left passes
                        // it; the else branch pushes Left the same way.
                        if (selectedRuler.Position > monitor.Rulers[RulerType.Right].Position)
                        {
                            monitor.Rulers[RulerType.Right].Position = selectedRuler.Position;
                        }
                    }
                    else
                    {
                        if (selectedRuler.Position < monitor.Rulers[RulerType.Left].Position)
                        {
                            monitor.Rulers[RulerType.Left].Position = selectedRuler.Position;
                        }
                    }
                }
                // Only the dragged ruler is reported, even when the other ruler of the pair was
                // pushed along above.
                monitor.RulerPositionUpdate(selectedRuler);

                parent.InvalidateVisual();
            }
            // Hover test uses the same 4-pixel zones as the button-down test, so the resize cursor
            // appears exactly where a press would grab a ruler.
            if(EnableVerticalRulers)
            {
                Rect rectLeft = new Rect(monitor.Rulers[RulerType.Left].LinePosition - 3, 0, 4, parent.RenderSize.Height);
                Rect rectRight = new Rect(monitor.Rulers[RulerType.Right].LinePosition - 3, 0, 4, parent.RenderSize.Height);
                if (rectLeft.Contains(currentPosition) || rectRight.Contains(currentPosition))
                {
                    parent.Cursor = System.Windows.Input.Cursors.SizeWE;
                }
            }
            if(EnableHorizontalRulers)
            {
                Rect rectTop = new Rect(0, monitor.Rulers[RulerType.Top].LinePosition - 3, parent.RenderSize.Width, 4);
                Rect rectBottom = new Rect(0, monitor.Rulers[RulerType.Bottom].LinePosition - 3, parent.RenderSize.Width, 4);
                if (rectTop.Contains(currentPosition) || rectBottom.Contains(currentPosition))
                {
                    parent.Cursor = System.Windows.Input.Cursors.SizeNS;
                }
            }

            // Runs for ruler drags and idle moves as well, so previousMousePos always holds the
            // latest pointer position.
            this.previousMousePos = currentPosition;
        }


        /* At the end of this method, don't forget to add this line (drawingContext.Pop();) BECAUSE WE CLIPED BEFORE (drawingContext.PushClip(someClipingGeome);) */
        public void Draw(DrawingContext drawingContext)
        {
            // Brushes are rebuilt each pass so color changes on the monitor show on the next
            // render without further calls.
            gridLinePen.Brush = new SolidColorBrush(monitor.GridLineColor);
            splitterPen.Brush = new SolidColorBrush(monitor.SeparatorColor);
            Size chartAdornerSize = parent.RenderSize;

            /* This block is for clipping the graph to our defined size */
            drawingContext.PushClip(
                new RectangleGeometry(
                    new Rect(
                        0,
                        0,
                        chartAdornerSize.Width,
                        chartAdornerSize.Height
                    )
                 )
            );

            /* Draw grid lines */
            foreach (double gridLinePosition in monitor.XAxis.GridLinePositions)
            {
                // Each grid line position is drawn directly as an X pixel coordinate, with no
                // scaling by the X axis range here.
                float gridLineX = (float)gridLinePosition;

                drawingContext.DrawLine(
                    gridLinePen,
                    new Point(gridLineX, 0),
                    new Point(gridLineX, chartAdornerSize.Height));
            }

            /* Draw additional horizontal auxiliary lines */
            foreach (KeyValuePair<Line, List<double>> line_and_ValuesList in monitor.auxiliaryLines)
            {
                for (int i = 0; i < line_and_ValuesList.Value.Count; i++)
                {
                    double val = line_and_ValuesList.Value[i];

                    // A new dotted pen is built for every value, taking the color of the line that
                    // owns the value list.
                    Pen linePen = new Pen(
                        new SolidColorBrush(line_and_ValuesList.Key.Color),
                        1.0);
                    linePen.DashStyle = DashStyles.Dot;

                    // Maps a value on the line's own axis to a pixel row, flipped so larger values
                    // are higher; e.g. axis 0..10 on 200 px: value 2.5 gives scaledValue 50 and
                    // row 150.
                    double axesRange = line_and_ValuesList.Key.Axis.Max - line_and_ValuesList.Key.Axis.Min;
                    double scaleValue = axesRange / chartAdornerSize.Height;
                    double scaledValue = (val - line_and_ValuesList.Key.Axis.Min) / scaleValue;

                    drawingContext.DrawLine(
                        linePen,
                        new Point(0, chartAdornerSize.Height - scaledValue),
                        new Point(chartAdornerSize.Width, chartAdornerSize.Height - scaledValue));
                }
            }

            /* Draw the Lasso */
            if (this.CurrentMode == Modes.LassoDrawing)
            {
                // Same normalization as on button release, so what is drawn matches what a release
                // would zoom to.
                Rect lassoRect = new Rect(
                        Math.Min(lassoStart.X, previousMousePos.X),
                        Math.Min(lassoStart.Y, previousMousePos.Y),
                        Math.Abs(lassoStart.X - previousMousePos.X),
                        Math.Abs(lassoStart.Y - previousMousePos.Y)
                    );

                // Solid pen when the release would zoom, gray pen when the lasso is still too
                // small.
                if (lassoRect.Height > MonitorPanelOverlay.GoodLassoSize &&
                    lassoRect.Width > MonitorPanelOverlay.GoodLassoSize)
                {
                    drawingContext.DrawRectangle(
                        this.lassoBrush,
                        this.lassoPen,
                        lassoRect);
                }
                else
                {
                    drawingContext.DrawRectangle(
                        this.lassoBrush,
                        this.lassoNotGoodPen,
                        lassoRect);
                }
            }

            /* Draw the rulers */
            if (EnableVerticalRulers)
            {
                // X units per pixel for the rulers; LinePosition is the inverse mapping, e.g.
                // Position 50 with X 0..100 on 500 px gives pixel 250.
                double oldValue = monitor.XAxis.Max - monitor.XAxis.Min;
                double scaleFactor = oldValue / chartAdornerSize.Width;

                monitor.Rulers[RulerType.Left].LinePosition = (monitor.Rulers[RulerType.Left].Position - monitor.XAxis.Min) / scaleFactor;
                monitor.Rulers[RulerType.Right].LinePosition = (monitor.Rulers[RulerType.Right].Position - monitor.XAxis.Min) / scaleFactor;
                // When the two rulers sit at positions with different X-axis offsets, the period
                // and frequency readout is omitted from the right label.
                bool rulersOnDifferentXElements = false;
                if (monitor.XAxis.OffsetAt(monitor.Rulers[RulerType.Left].Position) != monitor.XAxis.OffsetAt(monitor.Rulers[RulerType.Right].Position))
                    rulersOnDifferentXElements = true;
                // LinePosition is still updated above for an off-screen ruler, so its hit zone
                // follows it outside the visible area.
                if (monitor.Rulers[RulerType.Left].Position >= monitor.XAxis.Min && monitor.Rulers[RulerType.Left].Position <= monitor.XAxis.Max)
                {   /* Show left ruler only when it is in visible area */
                    drawingContext.DrawLine(
                        this.rulerPen,
                        new Point(monitor.Rulers[RulerType.Left].LinePosition, 0),
                        new Point(monitor.Rulers[RulerType.Left].LinePosition, chartAdornerSize.Height));

                    string text;
                    // In time mode the label is a clock time built from DateTimeAt plus the
                    // position and its offset in seconds; otherwise it is the raw position to
                    // three decimals.
                    if (monitor.XAxis.ShowTime)
                    {
                        text = monitor.XAxis.DateTimeAt(monitor.Rulers[RulerType.Left].Position).
                            AddSeconds(monitor.Rulers[RulerType.Left].Position + monitor.XAxis.OffsetAt(monitor.Rulers[RulerType.Left].Position)).ToLongTimeString();
                    }
                    else
                    {
                        text = monitor.Rulers[RulerType.Left].Position.ToString("0.000");
                    }
                    FormattedText ftext = new FormattedText(
                        text,
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        font,
                        10,
                        Brushes.Black);
                    // Right alignment with the anchor 2 px left of the line keeps the left label
                    // on the left side of its ruler.
                    ftext.TextAlignment = System.Windows.TextAlignment.Right;
                    drawingContext.DrawText(ftext, new Point(monitor.Rulers[RulerType.Left].LinePosition - 2, 5));
                }
                if (monitor.Rulers[RulerType.Right].Position >= monitor.XAxis.Min && monitor.Rulers[RulerType.Right].Position <= monitor.XAxis.Max)
                {   /* Show right ruler only when it is in visible area */
                    drawingContext.DrawLine(
                        this.rulerPen,
                        new Point(monitor.Rulers[RulerType.Right].LinePosition, 0),
                        new Point(monitor.Rulers[RulerType.Right].LinePosition, chartAdornerSize.Height));

                    string text;
                    if (monitor.XAxis.ShowTime)
                    {
                        text = monitor.XAxis.DateTimeAt(monitor.Rulers[RulerType.Right].Position).
                            AddSeconds(monitor.Rulers[RulerType.Right].Position + monitor.XAxis.OffsetAt(monitor.Rulers[RulerType.Right].Position)).ToLongTimeString();
                    }
                    else
                    {
                        text = monitor.Rulers[RulerType.Right].Position.ToString("0.000");
                    }

                    if (!rulersOnDifferentXElements)
                    {
                        HorizontalAxis.HORIZONTAL_AXIS_DISPLAY_UNIT axisUnit = monitor.XAxis.AxisUnit; // S or ms
                        if (axisUnit == HorizontalAxis.HORIZONTAL_AXIS_DISPLAY_UNIT.NOT_SET)
                            axisUnit = HorizontalAxis.HORIZONTAL_AXIS_DISPLAY_UNIT.SECOND;
                        // NOT_SET is treated as SECOND; in that unit the ruler distance is divided
                        // by 1000 before the frequency is taken, e.g. distance 500 gives 0.5 and
                        // 2.000 Hz.
                        double tPeriod = monitor.Rulers[RulerType.Right].Position - monitor.Rulers[RulerType.Left].Position;
                        if (axisUnit == HorizontalAxis.HORIZONTAL_AXIS_DISPLAY_UNIT.SECOND) tPeriod = tPeriod / 1000;
                        double freq = 0;
                        string axisUnittext = "s";
                        // When the rulers coincide the frequency stays 0 and the period is shown
                        // in s; a period below 1 is shown multiplied by 1000 in ms, e.g. 0.5 shows
                        // as 500.000 ms.
                        if (tPeriod > 0)
                        {
                            freq = 1.0 / tPeriod;
                            if (tPeriod < 1)
                            {
                                tPeriod = tPeriod * 1000;
                                axisUnittext = "ms";
                            }
                        }
                        // Adds a frequency line in Hz and a period line under the right ruler's
                        // value, each with its own prefix.
                        text += "\n1/" + Convert.ToChar(0x0394).ToString() + "t " + freq.ToString("0.000") + " Hz\n" + Convert.ToChar(0x0394).ToString() + "t " + tPeriod.ToString("0.000 " + axisUnittext);
                    }
                    FormattedText ftext = new FormattedText(
                        text,
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        font,
                        10,
                        Brushes.Black);
                    // Left aligned 2 px right of the line, mirroring the left label.
                    ftext.TextAlignment = System.Windows.TextAlignment.Left;
                    drawingContext.DrawText(ftext, new Point(monitor.Rulers[RulerType.Right].LinePosition + 2, 5));
                }
            }
            if (EnableHorizontalRulers)
            {
                // Horizontal ruler positions are already pixels, so LinePosition is a plain copy
                // and both lines are drawn without a visibility check.
                monitor.Rulers[RulerType.Top].LinePosition = monitor.Rulers[RulerType.Top].Position;
                monitor.Rulers[RulerType.Bottom].LinePosition = monitor.Rulers[RulerType.Bottom].Position;
                drawingContext.DrawLine(
                        this.rulerPen,
                        new Point(0, monitor.Rulers[RulerType.Top].Position),
                        new Point(chartAdornerSize.Width, monitor.Rulers[RulerType.Top].Position));
                drawingContext.DrawLine(
                        this.rulerPen,
                        new Point(0, monitor.Rulers[RulerType.Bottom].Position),
                        new Point(chartAdornerSize.Width, monitor.Rulers[RulerType.Bottom].Position));
            }

            /* Draw Splitters and their names */
            for (int i = 0; i < monitor.XAxis.Splitters.Count; i++)
            {
                double oldValue = monitor.XAxis.Max - monitor.XAxis.Min;
                double scaleFactor = oldValue / chartAdornerSize.Width;

                // Splitter position in X units mapped to pixels the same way as the vertical
                // rulers.
                double scaledPosition = (monitor.XAxis.Splitters[i].Position - monitor.XAxis.Min) / scaleFactor;

                FormattedText ftext = new FormattedText(
                    monitor.XAxis.Splitters[i].Description,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    font,
                    10,
                    Brushes.Black);
                ftext.TextAlignment = System.Windows.TextAlignment.Right;
                // Rotating by -90 about the origin and then translating to the splitter's X places
                // the description vertically along the line, 5 px from the top.
                RotateTransform transform = new RotateTransform(-90, 0, 0);

                drawingContext.DrawLine(
                    splitterPen,
                    new Point(scaledPosition, 0),
                    new Point(scaledPosition, chartAdornerSize.Height));

                TransformGroup transformGroup = new TransformGroup();
                transformGroup.Children.Add(transform);
                transformGroup.Children.Add(new TranslateTransform(scaledPosition, 5));

                drawingContext.PushTransform(transformGroup);
                drawingContext.DrawText(ftext, new Point(0, 0));
                // Each PushTransform is popped within the same iteration, so the clip pushed at
                // the start stays the only open push when the loop ends.
                drawingContext.Pop();
            }

            /* Draw Notes */
            foreach (Note n in monitor.Notes)
            {
                FormattedText ftext = new FormattedText(
                    n.NoteText,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    font,
                    12,
                    Brushes.Black);
                ftext.TextAlignment = System.Windows.TextAlignment.Center;
                double oldValue = monitor.XAxis.Max - monitor.XAxis.Min;
                double scaleFactor = oldValue / chartAdornerSize.Width;

                // X comes from the X axis, while Y always uses the first Y axis, so notes assume
                // YAxises has an element at index 0.
                double scaledPositionX = (n.Position.X - monitor.XAxis.Min) / scaleFactor;
                double oldVVValue = monitor.YAxises[0].Max - monitor.YAxises[0].Min;
                double scaleFactorVv = oldVVValue / chartAdornerSize.Height;
                double scaledPositionVvY = (n.Position.Y - monitor.YAxises[0].Min) / scaleFactorVv;

                // Leader line runs 40 px up and left from the note's point, and the text sits
                // another 10 px above its upper end.
                drawingContext.DrawLine(
                    new Pen(Brushes.Black, 1.0),
                     new Point(scaledPositionX - 40, chartAdornerSize.Height - scaledPositionVvY - 40),
                     new Point(scaledPositionX, chartAdornerSize.Height - scaledPositionVvY));
                drawingContext.DrawText(ftext, new Point(scaledPositionX - 40, chartAdornerSize.Height - scaledPositionVvY - 50));

            }
			
			/* Draw number on points */
            if (EnabledLineNumbering)
            {
                for (int i = 0; i < monitor.Lines.Count; i++)
                {
                    Line currentLine = monitor.Lines[i];
                    if (!currentLine.Visible)
                        continue;

                    // Shifts each line's labels right by 5 px per line index, e.g. 5 px for the
                    // first line and 15 px for the third, so labels of different lines at one X do
                    // not overlap.
                    double number_shifting_X = (i + 1) * 5;  /* 0 means the sign comes just in the middle of point, > 0 means sign comes right of the point */ 

                    double xDifference = monitor.XAxis.Max - monitor.XAxis.Min;
                    // Ten sample positions at tenths of the X range from Min, e.g. X 0..100 gives
                    // 0, 10, ..., 90; Max itself is never labeled.
                    double scaleDifference = xDifference / 10;

                    string number = (i + 1).ToString();
                    // A non-empty PrintSymbol replaces the default 1-based line number as the
                    // label.
                    if (currentLine.PrintSymbol.Length > 0)
                        number = currentLine.PrintSymbol;

                    FormattedText ftext = new FormattedText(
                        number,
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        font,
                        10,
                        Brushes.Black);
                    ftext.TextAlignment = System.Windows.TextAlignment.Center;

                    for (int j = 0; j < 10; j++)
                    {
                        double newXCoordinate = monitor.XAxis.Min + j * scaleDifference;
                        double point = currentLine.SmallestX; 
                        // Double.Equals treats NaN as equal to NaN, unlike ==, so this skips the
                        // sample only when both SmallestX and LargestX are NaN.
                        if (point.Equals(Double.NaN))
                        {
                            point = currentLine.LargestX;
                            if (point.Equals(Double.NaN))
                                continue;
                        }

                        // Samples outside the line's X extent, or taken while either extent still
                        // holds its extreme sentinel value, are skipped.
                        if (newXCoordinate < currentLine.SmallestX || newXCoordinate > currentLine.LargestX ||
                            currentLine.LargestX == Double.MinValue || currentLine.SmallestX == Double.MaxValue)
                            continue;

                        // The label sits at the line's value at that X, mapped with the line's own
                        // vertical axis rather than the first Y axis.
                        double actualValue = monitor.GetValueAt(currentLine, newXCoordinate);

                        double oldValue = monitor.XAxis.Max - monitor.XAxis.Min;
                        double scaleFactor = oldValue / chartAdornerSize.Width;
                        double scaledX = (newXCoordinate - monitor.XAxis.Min) / scaleFactor;

                        double oldVValue = currentLine.Axis.Max - currentLine.Axis.Min;
                        double scaleFactorV = oldVValue / chartAdornerSize.Height;
                        double scaledY = (actualValue - currentLine.Axis.Min) / scaleFactorV;

                        drawingContext.DrawText(ftext, new Point(scaledX + number_shifting_X, chartAdornerSize.Height - scaledY));
                    }
                }
            }

            // Pops the clip pushed at the start of Draw; every other push in this method is
            // already popped.
            drawingContext.Pop();
        }

        internal void StartRulerZoom()
        {
            // Monitor is told before any axis range changes, as in the lasso zoom.
            monitor.AboutToZoom();
            if(EnableVerticalRulers)
            {
                /* Zoom in Horizontal axis */

                double oldMinMaxH = monitor.Rulers[RulerType.Right].Position - monitor.Rulers[RulerType.Left].Position;

                // The new X range spans the two vertical rulers plus 5% of their distance on each
                // side, e.g. Left 20 and Right 60 give 18..62; the rulers keep their X values and
                // so stay visible.
                monitor.XAxis.Min = monitor.Rulers[RulerType.Left].Position - oldMinMaxH * 0.05;
                monitor.XAxis.Max = monitor.Rulers[RulerType.Right].Position + oldMinMaxH * 0.05;
            }
            if(EnableHorizontalRulers)
            {
                /* Zoom in Vertical axis */
                foreach (VerticalAxis axis in monitor.YAxises)
                {
                    double oldMinMaxV = axis.Max - axis.Min;
                    // Top and Bottom pixel rows from the last Draw become the new Max and Min, as
                    // in the lasso zoom; Min is computed from the old Max before Max is replaced.
                    double minMaxPercTop = monitor.Rulers[RulerType.Top].LinePosition / parent.RenderSize.Height;
                    double oldMaxValue = axis.Max - oldMinMaxV * minMaxPercTop;
                    double minMaxPercBottom = monitor.Rulers[RulerType.Bottom].LinePosition / parent.RenderSize.Height;

                    axis.Min = axis.Max - oldMinMaxV * minMaxPercBottom;
                    axis.Max = oldMaxValue;
                }
            }

            // Horizontal rulers keep their pixel rows, so after this redraw they mark different
            // values than before the zoom.
            parent.InvalidateVisual();
        }

        /// <summary>
        /// calculates the Y value in a hypothetical ruler position in corrspondence with a line
        /// </summary>
        /// <param name="ruler">the Ruler</param>
        /// <param name="line">the line</param>
        /// <returns>value</returns>
        internal double HorizontalRulerValue(Ruler ruler, Line line)
        {
            // Maps the ruler's pixel row to a value on the line's axis, e.g. axis 0..10, height
            // 200, LinePosition 50 gives 10 - 10*0.25 = 7.5; LinePosition is only current after a
            // Draw.
            double oldValue = line.Axis.Max - line.Axis.Min;
            double scalePercent = ruler.LinePosition / parent.RenderSize.Height;

            return line.Axis.Max - (oldValue * scalePercent);
        }

        /// <summary>
        /// Resets the rulers at default spots
        /// </summary>
        internal void ResetRulers()
        {
            // Places each ruler 5% inside its edge, e.g. X 0..100 gives Left 5 and Right 95, and a
            // 200 px height gives Top 10 and Bottom 190; vertical values are X units, horizontal
            // ones pixels.
            monitor.Rulers[RulerType.Left].Position = monitor.XAxis.Min + (monitor.XAxis.Max - monitor.XAxis.Min) * 0.05;
            monitor.Rulers[RulerType.Right].Position = monitor.XAxis.Max - (monitor.XAxis.Max - monitor.XAxis.Min) * 0.05;
            monitor.Rulers[RulerType.Top].Position = parent.RenderSize.Height * 0.05;
            monitor.Rulers[RulerType.Bottom].Position = parent.RenderSize.Height - parent.RenderSize.Height * 0.05;

            parent.InvalidateVisual();
        }

        /// <summary>
        /// Resets only the Left and Right rulers, as ResetRulers places them
        /// </summary>
        internal void ResetVerticalRulers()
        {
            // Same X-unit placement as ResetRulers, leaving the horizontal rulers where they are.
            monitor.Rulers[RulerType.Left].Position = monitor.XAxis.Min + (monitor.XAxis.Max - monitor.XAxis.Min) * 0.05;
            monitor.Rulers[RulerType.Right].Position = monitor.XAxis.Max - (monitor.XAxis.Max - monitor.XAxis.Min) * 0.05;

            parent.InvalidateVisual();
        }

        /// <summary>
        /// Resets only the Top and Bottom rulers, as ResetRulers places them
        /// </summary>
        internal void ResetHorizontalRulers()
        {
            // Same pixel placement as ResetRulers, leaving the vertical rulers where they are.
            monitor.Rulers[RulerType.Top].Position = parent.RenderSize.Height * 0.05;
            monitor.Rulers[RulerType.Bottom].Position = parent.RenderSize.Height - parent.RenderSize.Height * 0.05;

            parent.InvalidateVisual();
        }
        #endregion
    }
}
