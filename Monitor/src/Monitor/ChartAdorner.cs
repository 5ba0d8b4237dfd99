/*
 * Draws an overlay on top of a chart and turns left-button gestures into zooms and ruler drags.
 * The overlay shows dashed vertical grid lines, the lasso rectangle, ruler lines and splitter
 * lines. A mode field holds the gesture state: a press captures the mouse, moves update the lasso
 * corner or the dragged ruler, and a release applies any zoom, releases capture and returns to the
 * idle mode. Vertical rulers and splitters store X-axis values, and these are converted to pixels
 * on every render. Horizontal rulers store pixel Y values directly. Ruler hit tests in the mouse
 * handlers read the LinePosition written by the last OnRender, so they depend on a render having
 * run since the axis last changed.
 */
namespace Monitor
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Documents;
    using System.Windows.Input;

    /// <summary>
    /// Plain data holder; the constructor copies each argument into the matching property without
    /// checking any of them.
    /// </summary>
    public class AxisSplitter
    {
        public double Position { get; set; }
        public double Offset { get; set; }
        public DateTime Time { get; set; }
        public string Description { get; set; }

        public bool IsMarker { get; set; }

        public AxisSplitter(double pos, double offset, DateTime time, string description, bool onlyAMarker)
        {
            Position = pos;
            Offset = offset;
            Time = time;
            Description = description;
            IsMarker = onlyAMarker;
        }
    }

    /// <summary>
    /// Draws the grid, rulers and splitters, and handles lasso zoom and ruler dragging, for the
    /// chart it is attached to. It reads and writes axis limits and ruler positions on the shared
    /// Monitor object.
    /// </summary>
    internal class ChartAdorner : Adorner
    {
        #region Fields

        /// <summary>
        /// Only one mode is active at a time. LassoEnabled waits for a press, LassoDrawing lasts
        /// from press to release, and RulerMoving lasts while a ruler is dragged.
        /// </summary>
        private enum Modes { Nothing, LassoEnabled, LassoDrawing, RulerMoving, Panning };

        /// <summary>
        /// Minimum lasso size in pixels; both width and height must be strictly greater than this.
        /// For example, a 25x15 drag is rejected and drawn with the gray pen.
        /// </summary>
        private const int GoodLassoSize = 20;

        private Monitor monitor;

        private Pen gridLinePen = new Pen(Brushes.LightGray, 1.0);
        private Pen splitterPen = new Pen(Brushes.SandyBrown, 1.0);
        private Pen auxPen = new Pen(Brushes.SandyBrown, 1.0);

        // Lasso related
        private SolidColorBrush lassoBrush = new SolidColorBrush(Colors.Transparent);
        private Pen lassoPen = new Pen(new SolidColorBrush(Colors.Black), 1.5);
        private Pen lassoNotGoodPen = new Pen(new SolidColorBrush(Colors.Gray), 1.0);
        /// <summary>
        /// Press point and last seen mouse point; together they give the two opposite corners of
        /// the lasso rectangle.
        /// </summary>
        private Point lassoStart = new Point();
        private Point previousMousePos = new Point();
        private Pen rulerPen = new Pen(new SolidColorBrush(Colors.Black), 2.0);

        private Modes currentMode = ChartAdorner.Modes.Nothing;
        /// <summary>
        /// Non-null only while a ruler has been hit on press; it is cleared on release and on
        /// capture loss.
        /// </summary>
        private Ruler selectedRuler = null;

        #endregion

        #region Properties

        public bool EnableVerticalRulers { get; set; }

        public bool EnableHorizontalRulers { get; set; }

        #endregion

        #region Constructors

        public ChartAdorner(UIElement adornedElement, Monitor monitor)
            : base(adornedElement)
        {
            this.monitor = monitor;

            // Dash styles are set once here, and the same pens are reused on every render.
            lassoPen.DashStyle = DashStyles.DashDot;
            lassoNotGoodPen.DashStyle = DashStyles.DashDot;
            splitterPen.DashStyle = DashStyles.Dash;
            gridLinePen.DashStyle = DashStyles.Dash;
            auxPen.DashStyle = DashStyles.Dot;

            // Rulers start hidden, so neither hit tests nor ruler lines happen until a caller
            // turns them on.
            EnableVerticalRulers = false;
            EnableHorizontalRulers = false;

            this.MouseMove += new System.Windows.Input.MouseEventHandler(ChartAdorner_MouseMove);
            this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(ChartAdorner_MouseLeftButtonDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(ChartAdorner_MouseLeftButtonUp);
            this.MouseWheel += new MouseWheelEventHandler(ChartAdorner_MouseWheel);
            this.LostMouseCapture += new MouseEventHandler(ChartAdorner_LostMouseCapture);
        }
        #endregion



        #region Mouse Event Handlers
        /// <summary>
        /// Lassoing mode (on/off)
        /// </summary>
        internal void StartStopLassoZoom()
        {
            // If lasso action next then if operation is in progress abort otherwise start the lasso operation
            if (currentMode == ChartAdorner.Modes.LassoEnabled || currentMode == ChartAdorner.Modes.LassoDrawing)
            {
                // Calling this again while the lasso is armed or half drawn cancels it without
                // zooming.
                currentMode = ChartAdorner.Modes.Nothing;
            }
            else
            {
                currentMode = ChartAdorner.Modes.LassoEnabled;
            }

            ChangeModeCursor();

            this.InvalidateVisual();
        }

        private void ChangeModeCursor()
        {
            if (currentMode == ChartAdorner.Modes.LassoEnabled || currentMode == ChartAdorner.Modes.LassoDrawing)
            {
                this.Cursor = Cursors.Cross;
            }
            else
            {
                this.Cursor = Cursors.Arrow;
            }
        }


        /// <summary>
        /// Handles the MouseWheel event
        /// </summary>
        private void ChartAdorner_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void ChartAdorner_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Any loss of capture aborts a lasso or ruler drag without zooming. This also runs
            // when the release handler calls ReleaseMouseCapture, leaving the same idle state.
            currentMode = Modes.Nothing;
            selectedRuler = null;
            InvalidateVisual();
        }

        private void ChartAdorner_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // If lassoing then zoom to the selection
            if (currentMode == Modes.LassoDrawing)
            {
                // Create a rectangle from the mouse down and current mouse locations.
                Rect r = new Rect(Math.Min(lassoStart.X, previousMousePos.X), Math.Min(lassoStart.Y, previousMousePos.Y),
                    Math.Abs(lassoStart.X - previousMousePos.X), Math.Abs(lassoStart.Y - previousMousePos.Y));

                // If the lasso is too small then do not do anything
                if (r.Height > GoodLassoSize && r.Width > GoodLassoSize)
                {
                    // Called before any axis limit changes.
                    monitor.AboutToZoom();

                    // zoom on the horizontal
                    double hAxisXRange = monitor.XAxis.Max - monitor.XAxis.Min;
                    // Axis units per pixel. For example, an X range of 0..100 over 500 px gives
                    // 0.2.
                    double pxToValueWidth = hAxisXRange / this.RenderSize.Width;

                    double xZoomStart = r.Left * pxToValueWidth;
                    double xZoomRange = r.Width * pxToValueWidth;

                    monitor.XAxis.Min = monitor.XAxis.Min + xZoomStart;
                    // Min must be assigned first because Max is built from the new Min. With 0.2
                    // units/px, a lasso at x=100 and 50 px wide turns 0..100 into 20..30.
                    monitor.XAxis.Max = monitor.XAxis.Min + xZoomRange;

                    // zoom on the vertical
                    foreach (VerticalAxis vAxis in monitor.YAxises)
                    {
                        // Pixel Y grows downward, so the lasso top maps to the new Max and the
                        // bottom to the new Min, measured down from the old Max.
                        double vAxisXRange = vAxis.Max - vAxis.Min;

                        // new max
                        double percent = r.Top / this.RenderSize.Height;
                        double pos = vAxis.Max - (vAxisXRange * percent);

                        // new min
                        percent = r.Bottom / this.RenderSize.Height;

                        // Min is computed from the old Max, which is why the new Max waits in pos.
                        // For example, axis 0..10, height 200, top 50, bottom 150 gives Min 2.5
                        // and Max 7.5.
                        vAxis.Min = vAxis.Max - (vAxisXRange * percent);
                        vAxis.Max = pos;
                    }
                }
            }

            // This runs in every mode, so the lasso is one-shot. After a zoom, StartStopLassoZoom
            // must be called again to arm it.
            ReleaseMouseCapture();
            currentMode = ChartAdorner.Modes.Nothing;
            selectedRuler = null;
            ChangeModeCursor();
            InvalidateVisual();
        }

        private void ChartAdorner_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (currentMode == Modes.Nothing)
            {
                selectedRuler = null;

                // Each hit zone is 4 px wide and runs from 3 px before the drawn line to 1 px
                // after it. If zones overlap, the later check wins: right over left, bottom over
                // top, and horizontal over vertical.
                if (EnableVerticalRulers)
                {
                    Rect leftRuler = new Rect(monitor.Rulers[RulerType.Left].LinePosition - 3.0, 0, 4.0, this.RenderSize.Height);
                    if (leftRuler.Contains(e.GetPosition(this)))
                    {
                        selectedRuler = monitor.Rulers[RulerType.Left];
                    }

                    Rect rightRuler = new Rect(monitor.Rulers[RulerType.Right].LinePosition - 3.0, 0, 4.0, this.RenderSize.Height);
                    if (rightRuler.Contains(e.GetPosition(this)))
                    {
                        selectedRuler = monitor.Rulers[RulerType.Right];
                    }
                }

                if (EnableHorizontalRulers)
                {
                    Rect topRuler = new Rect(0, monitor.Rulers[RulerType.Top].LinePosition - 3.0, this.RenderSize.Width, 4.0);
                    if (topRuler.Contains(e.GetPosition(this)))
                    {
                        selectedRuler = monitor.Rulers[RulerType.Top];
                    }

                    Rect bottomRuler = new Rect(0, monitor.Rulers[RulerType.Bottom].LinePosition - 3.0, this.RenderSize.Width, 4.0);
                    if (bottomRuler.Contains(e.GetPosition(this)))
                    {
                        selectedRuler = monitor.Rulers[RulerType.Bottom];
                    }
                }

                if (selectedRuler != null)
                {
                    // Capture keeps move and release events coming even if the pointer leaves the
                    // adorner during the drag.
                    currentMode = Modes.RulerMoving;
                    CaptureMouse();
                    return;
                }
            }
            else if (currentMode == Modes.LassoEnabled)
            {
                currentMode = Modes.LassoDrawing;
            }

            // Both corners start at the press point, so the lasso grows from zero size as the
            // mouse moves.
            lassoStart = e.GetPosition(this);
            previousMousePos = e.GetPosition(this);

            CaptureMouse();
        }

        /// <summary>
        /// Handles the MouseMove event
        /// </summary>
        private void ChartAdorner_MouseMove(object sender, MouseEventArgs e)
        {
            // The cursor is reset from the mode first, so the resize cursors set below only stay
            // while the pointer is over a ruler zone.
            ChangeModeCursor();

            Point mousePos = e.GetPosition(this);

            // lassoing
            if (currentMode == ChartAdorner.Modes.LassoDrawing)
            {
                previousMousePos = mousePos;
                InvalidateVisual();
                return;
            }

            if (currentMode == ChartAdorner.Modes.RulerMoving)
            {
                if (selectedRuler != null)
                {
                    double hAxisXRange = monitor.XAxis.Max - monitor.XAxis.Min;
                    double pxToValueWidth = hAxisXRange / this.RenderSize.Width;

                    if (selectedRuler.IsHorizontal)
                    {
                        selectedRuler.Position = e.GetPosition(this).Y;
                    }
                    else
                    {
                        // Inverse of the conversion in OnRender: value = pixel * unitsPerPixel +
                        // Min. For example, 100 px at 0.2 units/px with Min 20 gives 40.
                        // Horizontal rulers keep the raw pixel Y instead.
                        selectedRuler.Position = e.GetPosition(this).X  * pxToValueWidth + monitor.XAxis.Min;
                    }

                    // The monitor is told after every drag step, not only on release.
                    monitor.RulerPositionUpdate(selectedRuler);
                    InvalidateVisual();
                }
            }

            if (EnableVerticalRulers)
            {
                Rect leftRuler = new Rect(monitor.Rulers[RulerType.Left].LinePosition - 3.0, 0, 4.0, this.RenderSize.Height);
                Rect rightRuler = new Rect(monitor.Rulers[RulerType.Right].LinePosition - 3.0, 0, 4.0, this.RenderSize.Height);

                if (leftRuler.Contains(mousePos) || rightRuler.Contains(mousePos))
                {
                    this.Cursor = Cursors.SizeWE;
                }
            }

            if (EnableHorizontalRulers)
            {
                Rect topRuler = new Rect(0, monitor.Rulers[RulerType.Top].LinePosition - 3.0, this.RenderSize.Width, 4.0);
                Rect bottomRuler = new Rect(0, monitor.Rulers[RulerType.Bottom].LinePosition - 3.0, this.RenderSize.Width, 4.0);

                if (topRuler.Contains(mousePos) || bottomRuler.Contains(mousePos))
                {
                    this.Cursor = Cursors.SizeNS;
                }
            }

            previousMousePos = mousePos;
        }
        #endregion

        #region Overridden rendering methods

        protected override Size MeasureOverride(Size constraint)
        {
            Size finalSize = base.MeasureOverride(constraint);

            // Repaints after each measure because every drawn position is derived from RenderSize.
            this.InvalidateVisual();

            return finalSize;
        }


        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Size changes alter the units-per-pixel ratio, so lines must be redrawn at their new
            // pixel positions.
            this.InvalidateVisual();
        }

        /// <summary>
        /// Renders grids, splitters, etc..
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            
            Size adornedElementRenderSize = this.RenderSize;

            // The clip keeps lines whose computed positions fall outside the bounds from painting
            // beyond the adorner. It is matched by the Pop at the end.
            drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, adornedElementRenderSize.Width, adornedElementRenderSize.Height)));

            // draw the vertical grid lines
            foreach (double gridLinePos in monitor.XAxis.GridLinePositions)
            {
                // Grid positions are drawn at the X coordinate given, with no axis-to-pixel
                // conversion, unlike rulers and splitters.
                float x = (float)gridLinePos;

                drawingContext.DrawLine(gridLinePen,
                                            new Point(x, 0),
                                            new Point(x, adornedElementRenderSize.Height));
            }

            // draw the lasso shape
            if (currentMode == ChartAdorner.Modes.LassoDrawing)
            {
                Rect r = new Rect(Math.Min(lassoStart.X, previousMousePos.X), Math.Min(lassoStart.Y, previousMousePos.Y),
                    Math.Abs(lassoStart.X - previousMousePos.X), Math.Abs(lassoStart.Y - previousMousePos.Y));

                // Uses the same threshold as the release handler, so the black dash-dot outline
                // means releasing will zoom.
                if (r.Height > GoodLassoSize && r.Width > GoodLassoSize)
                {
                    drawingContext.DrawRectangle(lassoBrush, lassoPen, r);
                }
                else
                {
                    drawingContext.DrawRectangle(lassoBrush, lassoNotGoodPen, r);
                }
            }

            // draw the rulers
            if (EnableVerticalRulers)
            {
                // compute ruler position on the screen
                double hAxisXRange = monitor.XAxis.Max - monitor.XAxis.Min;
                double pxToValueWidth = hAxisXRange / adornedElementRenderSize.Width;

                // Pixel = (value - Min) / unitsPerPixel. For example, Min 20, 0.02 units/px and
                // value 25 give 250 px. The result is stored on the ruler for later hit tests,
                // even when the ruler is off-screen.
                monitor.Rulers[RulerType.Left].LinePosition = (monitor.Rulers[RulerType.Left].Position - monitor.XAxis.Min) / pxToValueWidth;
                monitor.Rulers[RulerType.Right].LinePosition = (monitor.Rulers[RulerType.Right].Position - monitor.XAxis.Min) / pxToValueWidth;

                // draw the lines
                if (monitor.Rulers[RulerType.Left].Position >= monitor.XAxis.Min && monitor.Rulers[RulerType.Left].Position <= monitor.XAxis.Max)
                {
                    drawingContext.DrawLine(rulerPen,
                                            new Point(monitor.Rulers[RulerType.Left].LinePosition, 0),
                                            new Point(monitor.Rulers[RulerType.Left].LinePosition, adornedElementRenderSize.Height));
                }

                if (monitor.Rulers[RulerType.Right].Position >= monitor.XAxis.Min && monitor.Rulers[RulerType.Right].Position <= monitor.XAxis.Max)
                {
                    drawingContext.DrawLine(rulerPen,
                                            new Point(monitor.Rulers[RulerType.Right].LinePosition, 0),
                                            new Point(monitor.Rulers[RulerType.Right].LinePosition, adornedElementRenderSize.Height));
                }
            }

            if (EnableHorizontalRulers)
            {
                // compute ruler position on the screen
                monitor.Rulers[RulerType.Top].LinePosition = monitor.Rulers[RulerType.Top].Position;
                monitor.Rulers[RulerType.Bottom].LinePosition = monitor.Rulers[RulerType.Bottom].Position;

                // draw the lines
                drawingContext.DrawLine(rulerPen,
                                        new Point(0, monitor.Rulers[RulerType.Top].Position),
                                        new Point(adornedElementRenderSize.Width, monitor.Rulers[RulerType.Top].Position));

                drawingContext.DrawLine(rulerPen,
                                        new Point(0, monitor.Rulers[RulerType.Bottom].Position),
                                        new Point(adornedElementRenderSize.Width, monitor.Rulers[RulerType.Bottom].Position));
            }

            // draw the splitters
            for (int i = 0; i < monitor.XAxis.Splitters.Count; i++)
            {
                double hAxisXRange = monitor.XAxis.Max - monitor.XAxis.Min;
                double pxToValueWidth = hAxisXRange / adornedElementRenderSize.Width;
                // Same value-to-pixel conversion as the vertical rulers. A splitter outside the
                // axis range gets a pixel position outside the bounds and is hidden by the clip.
                double xPos = (monitor.XAxis.Splitters[i].Position - monitor.XAxis.Min) / pxToValueWidth;

                drawingContext.DrawLine(splitterPen,
                                            new Point(xPos, 0),
                                            new Point(xPos, adornedElementRenderSize.Height));
            }

            drawingContext.Pop();
        }

        /// <summary>
        /// Required so that the adorner's mouse events are detected.
        /// </summary>
        protected override System.Windows.Media.HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // Every point reports a hit, so the adorner gets mouse events over its whole area,
            // including where nothing is drawn.
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }
        #endregion

        #region Methods

        internal void StartRulerZoom()
        {
            monitor.AboutToZoom();

            // zoom on the horizontal
            double hAxisXRange = monitor.XAxis.Max - monitor.XAxis.Min;
            double pxToValueWidth = hAxisXRange / this.RenderSize.Width;

            // Only the X axis takes the span between the left and right ruler values; the vertical
            // axes keep their limits.
            monitor.XAxis.Min = monitor.Rulers[RulerType.Left].Position;
            monitor.XAxis.Max = monitor.Rulers[RulerType.Right].Position;

            this.InvalidateVisual();
        }

        internal void ResetRulers()
        {
            // Places each ruler 5% in from its edge. For example, X 0..100 gives left 5 and right
            // 95, and a height of 200 gives top 10 and bottom 190 in pixels.
            monitor.Rulers[RulerType.Left].Position = monitor.XAxis.Min + (monitor.XAxis.Max - monitor.XAxis.Min) * 0.05;
            monitor.Rulers[RulerType.Right].Position = monitor.XAxis.Max - (monitor.XAxis.Max - monitor.XAxis.Min) * 0.05;
            monitor.Rulers[RulerType.Top].Position = this.RenderSize.Height * 0.05;
            monitor.Rulers[RulerType.Bottom].Position = this.RenderSize.Height - (this.RenderSize.Height * 0.05);
            InvalidateVisual();
        }

        #endregion
    }
}
