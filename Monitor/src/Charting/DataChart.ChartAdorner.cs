using System;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;

namespace Charting
{
    internal class ChartAdorner : Adorner
    {
        /// <summary>
        /// Current mouse interaction
        /// </summary>
        private enum InteractionMode : int
        {
            None = 0,
            Pending = 1,
            Dragging = 2,
            Selecting = 3,
            Moving = 4,
        }

        private Monitor.Monitor m_Chart;
        private InteractionMode m_OperationType;
        private Pen m_GridLinePen = new Pen(Brushes.LightGray, ResourceReader.ReadDouble(560));
        private Pen m_GridSplitterPen = new Pen(Brushes.SandyBrown, ResourceReader.ReadDouble(568));
        private Pen m_VerticalRulerPen = new Pen(Brushes.SandyBrown, ResourceReader.ReadDouble(576));
        private SolidColorBrush m_TransparentBrush = new SolidColorBrush(Colors.Transparent);
        private Pen m_ZoomRectPen = new Pen(new SolidColorBrush(Colors.Black), ResourceReader.ReadDouble(584));
        private Pen m_RectangleRulerPen = new Pen(new SolidColorBrush(Colors.Gray), ResourceReader.ReadDouble(592));
        private Point _StartZoomPoint = default(Point);
        private Point _EndZoomPoint = default(Point);
        private Pen m_RulerPen = new Pen(new SolidColorBrush(Colors.Black), ResourceReader.ReadDouble(600));
        private Ruler m_CaptuterdRuler;

        public bool EnableVerticalRulers { get; set; }
        public bool EnableHorizontalRulers { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartAdorner" /> class.
        /// </summary>
        /// <param name="adornedElement">The adorned element.</param>
        /// <param name="chart">The chart.</param>
        public ChartAdorner(UIElement adornedElement, Monitor.Monitor chart)
            : base(adornedElement)
        {
            m_Chart = chart;
            m_ZoomRectPen.DashStyle = DashStyles.DashDot;
            m_RectangleRulerPen.DashStyle = DashStyles.DashDot;
            m_GridSplitterPen.DashStyle = DashStyles.Dash;
            m_GridLinePen.DashStyle = DashStyles.Dash;

            m_VerticalRulerPen.DashStyle = DashStyles.Dot;

            this.EnableVerticalRulers = true;
            this.EnableHorizontalRulers = true;

            this.MouseMove += ChartAdorner_MouseMove;
            this.MouseLeftButtonDown += ChartAdorner_MouseLeftButtonDown;
            this.MouseLeftButtonUp += ChartAdorner_MouseLeftButtonUp;

            this.MouseWheel += ChartAdorner_MouseWheel;

            this.LostMouseCapture += ChartAdorner_LostMouseCapture;
        }

        /// <summary>
        /// Switches the cursor.
        /// </summary>
        internal void ToggleMode()
        {
            if (m_OperationType == InteractionMode.Moving ||
                            m_OperationType == InteractionMode.None)
            {
                m_OperationType = InteractionMode.Pending;
            }
            else
            {
                m_OperationType = InteractionMode.Moving;
            }
            ApplyCursor();
            this.InvalidateVisual();
        }

        /// <summary>
        /// Applies the cursor.
        /// </summary>
        private void ApplyCursor()
        {
            if (m_OperationType == InteractionMode.Selecting ||
                            m_OperationType == InteractionMode.Pending)
            {
                this.Cursor = Cursors.Cross;
            }
            else
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Handles the MouseWheel event of the ChartAdorner control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseWheelEventArgs"/> instance containing the event data.</param>
        private void ChartAdorner_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Handles the LostMouseCapture event of the ChartAdorner control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void ChartAdorner_LostMouseCapture(object sender, MouseEventArgs e)
        {
            m_OperationType = InteractionMode.None;
            m_CaptuterdRuler = null;
            this.InvalidateVisual();
        }

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the ChartAdorner control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void ChartAdorner_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_OperationType == InteractionMode.Selecting)
            {
                var zoomCoordinates = new Rect(Math.Min(_StartZoomPoint.X, _EndZoomPoint.X),
                                                Math.Min(_StartZoomPoint.Y, _EndZoomPoint.Y),
                                                Math.Abs(_StartZoomPoint.X - _EndZoomPoint.X),
                                                Math.Abs(_StartZoomPoint.Y - _EndZoomPoint.Y));
                // Zoom applies only when the dragged box is over 10 px tall and over 20 px wide; a
                // smaller box just ends the selection, so a click or tiny drag never changes the
                // axes.
                if (zoomCoordinates.Height > 10)
                {
                    if (zoomCoordinates.Width > 20)
                    {
                        // The snapshot is taken before any axis changes, so the state it records
                        // is the view before this zoom.
                        m_Chart.TakeSnapshot();
                        var originalRange = m_Chart.XAxis.Maximum - m_Chart.XAxis.Minimum;
                        // Pixels per X data unit. Example: 800 px showing a range of 200 gives 4
                        // px per unit; a box from 100 px to 300 px maps to offsets 25 and 50, so
                        // Minimum grows by 25 and Maximum becomes Minimum + 50.
                        var uiPerDataPoint = this.RenderSize.Width / originalRange;
                        var zoomLeft = zoomCoordinates.Left / uiPerDataPoint;
                        var zoomWidth = zoomCoordinates.Width / uiPerDataPoint;
                        m_Chart.XAxis.Minimum += zoomLeft;
                        // Maximum is computed from the Minimum that was just shifted, so these two
                        // assignments must stay in this order.
                        m_Chart.XAxis.Maximum = m_Chart.XAxis.Minimum + zoomWidth;

                        foreach (var yAxis in m_Chart.YAxises)
                        {
                            // Screen Y grows downward while data values grow upward, so the box
                            // top sets the new Maximum and the box bottom sets the new Minimum,
                            // each measured down from the old Maximum.
                            var yOriginalRange = yAxis.Maximum - yAxis.Minimum;
                            var zoomTop = zoomCoordinates.Top / this.RenderSize.Height;
                            // newMax is held aside because Minimum is computed from the old
                            // Maximum; assigning Maximum first would shift the new Minimum.
                            var newMax = yAxis.Maximum - yOriginalRange * zoomTop;

                            var zoomBottom = zoomCoordinates.Bottom / this.RenderSize.Height;
                            // Example: range 0..100 on a 400 px height, box from 100 px to 200 px:
                            // fractions 0.25 and 0.5 give Minimum 50 and Maximum 75.
                            yAxis.Minimum = yAxis.Maximum - yOriginalRange * zoomBottom;
                            yAxis.Maximum = newMax;
                        }
                    }
                }
            }
            // Releasing capture raises LostMouseCapture, which also resets the mode and the
            // captured ruler; the reset below covers the case where capture was not held.
            this.ReleaseMouseCapture();
            m_OperationType = InteractionMode.None;
            m_CaptuterdRuler = null;

            ApplyCursor();
            this.InvalidateVisual();
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the ChartAdorner control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void ChartAdorner_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Ruler grabbing is tried only in None mode. In Pending mode, a press starts a zoom
            // selection instead.
            if (m_OperationType == InteractionMode.None)
            {
                m_CaptuterdRuler = null;
                if (this.EnableVerticalRulers)
                {
                    // Each hit band is 7 px wide, from 3 px before to 3 px after the drawn line.
                    // The checks run one after another, so where bands overlap the later ruler
                    // wins: Right over Left, and a horizontal ruler over both vertical ones.
                    var verticalRect1 = new Rect(m_Chart.Rulers[ScaleMode.Left].LinePosition - 3, 0, 7, this.RenderSize.Height);
                    if (verticalRect1.Contains(e.GetPosition(this)))
                    {
                        m_CaptuterdRuler = m_Chart.Rulers[ScaleMode.Left];
                    }

                    var verticalRect2 = new Rect(m_Chart.Rulers[ScaleMode.Right].LinePosition - 3, 0, 7, this.RenderSize.Height);
                    if (verticalRect2.Contains(e.GetPosition(this)))
                    {
                        m_CaptuterdRuler = m_Chart.Rulers[ScaleMode.Right];
                    }
                }
                if (this.EnableHorizontalRulers)
                {

                    var horizontalRect1 = new Rect(0, m_Chart.Rulers[ScaleMode.Top].LinePosition - 3, this.RenderSize.Width, 7);
                    if (horizontalRect1.Contains(e.GetPosition(this)))
                    {
                        m_CaptuterdRuler = m_Chart.Rulers[ScaleMode.Top];
                    }

                    var horizontalRect2 = new Rect(0, m_Chart.Rulers[ScaleMode.Bottom].LinePosition - 3, this.RenderSize.Width, 7);
                    if (horizontalRect2.Contains(e.GetPosition(this)))
                    {
                        m_CaptuterdRuler = m_Chart.Rulers[ScaleMode.Bottom];
                    }
                }
                // A grabbed ruler enters Moving and returns early, so the zoom points are not
                // reset for a ruler drag.
                if (m_CaptuterdRuler != null)
                {
                    m_OperationType = InteractionMode.Moving;
                    var succes = this.CaptureMouse();
                    return;
                }
            }
            else if (m_OperationType == InteractionMode.Pending)
            {
                m_OperationType = InteractionMode.Selecting;
            }
            // A press that falls through here (mode still None, or Selecting) only records the
            // points and captures the mouse; the mode is not changed.
            _StartZoomPoint = e.GetPosition(this);
            _EndZoomPoint = e.GetPosition(this);
            var res = this.CaptureMouse();
        }

        /// <summary>
        /// Handles the MouseMove event of the ChartAdorner control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void ChartAdorner_MouseMove(object sender, MouseEventArgs e)
        {
            // The cursor is reset first and then may be overridden below when the pointer is over
            // a ruler band. This runs on every move, so the hover cursor stays current.
            ApplyCursor();
            var position = e.GetPosition(this);
            // While selecting, this returns early: ruler hover cursors are skipped and only the
            // end point follows the mouse.
            if (m_OperationType == InteractionMode.Selecting)
            {
                _EndZoomPoint = position;
                this.InvalidateVisual();
                return;
            }
            else if (m_OperationType == InteractionMode.Moving && m_CaptuterdRuler != null)
            {
                var originalRange = m_Chart.XAxis.Maximum - m_Chart.XAxis.Minimum;
                var uiPerDataPoint = this.RenderSize.Width / originalRange;
                // A horizontal ruler stores its Position in pixels. A vertical ruler stores its
                // Position in X data units, converted through the current axis range, so it stays
                // on the same data value when the chart pans or zooms.
                if (m_CaptuterdRuler.IsHorizontal)
                {
                    m_CaptuterdRuler.Position = e.GetPosition(this).Y;
                }
                else
                {
                    // This divides by pixels per unit, so a zero-width X range produces a
                    // non-finite Position.
                    m_CaptuterdRuler.Position = e.GetPosition(this).X / uiPerDataPoint + m_Chart.XAxis.Minimum;
                }
                m_Chart.RaiseRulerPositionChanged(m_CaptuterdRuler);
                this.InvalidateVisual();
            }

            if (this.EnableVerticalRulers)
            {
                var verticalRect1 = new Rect(m_Chart.Rulers[ScaleMode.Left].LinePosition - 3, 0, 7, this.RenderSize.Height);
                var verticalRect2 = new Rect(m_Chart.Rulers[ScaleMode.Right].LinePosition - 3, 0, 7, this.RenderSize.Height);
                if (verticalRect1.Contains(position) || verticalRect2.Contains(position))
                {
                    this.Cursor = Cursors.SizeWE;
                }
            }
            if (this.EnableHorizontalRulers)
            {
                var horizontalRect1 = new Rect(0, m_Chart.Rulers[ScaleMode.Top].LinePosition - 3, this.RenderSize.Width, 7);
                var horizontalRect2 = new Rect(0, m_Chart.Rulers[ScaleMode.Bottom].LinePosition - 3, this.RenderSize.Width, 7);
                if (horizontalRect1.Contains(position) || horizontalRect2.Contains(position))
                {
                    this.Cursor = Cursors.SizeNS;
                }
            }
            // The end point is also updated while not selecting. A press in Pending mode resets
            // both points anyway.
            _EndZoomPoint = position;
        }

        /// <summary>
        /// When overridden in a derived class, returns <see cref="T:System.Windows.Size" />, a computed size that is based on the passed-in constraint and accounts for any adorner content.
        /// </summary>
        /// <param name="constraint">A <see cref="T:System.Windows.Size" /> that represents the upper limit of the
        /// <see cref="T:System.Windows.Size" />  to compute and return. This is the input parameter.</param>
        /// <returns>
        /// The computed <see cref="T:System.Windows.Size" /> after accounting for any content
        /// of the adorner.
        /// </returns>
        protected override Size MeasureOverride(Size constraint)
        {
            var result = base.MeasureOverride(constraint);

            // A redraw is requested after each measure pass, because the drawn overlay depends on
            // the current size.
            this.InvalidateVisual();
            return result;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.UIElement.RenderSizeChanged" /> event, using the specified information as part of the eventual event data.
        /// </summary>
        /// <param name="sizeInfo">Details of the old and new size involved in the change.</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            this.InvalidateVisual();
        }

        /// <summary>
        /// Implement this method to supply drawing instruction for the adorner. Inheritors who define their own rendering behavior should not call
        /// base.OnRender() unless they wish to inherit the default rendering of their base class.
        /// The base Control class will provide the control border, background and padding brushes.
        /// </summary>
        /// <param name="drawingContext">The drawing context that will be used to render the control.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            var size = this.RenderSize;

            // Clipping keeps grid lines, rulers and splitters whose data lie outside the visible
            // range from drawing past the overlay bounds. It is removed by the Pop at the end.
            drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, size.Width, size.Height)));
            // Grid line positions are used directly as pixel X coordinates, unlike rulers and
            // splitters, which are converted from data units.
            foreach (float linePosition in m_Chart.XAxis.GridLinePositions)
            {
                drawingContext.DrawLine(m_GridLinePen, new Point(linePosition, 0), new Point(linePosition, size.Height));
            }
            if (m_OperationType == InteractionMode.Selecting)
            {
                var zoomCoordinates = new Rect(Math.Min(_StartZoomPoint.X, _EndZoomPoint.X),
                                                Math.Min(_StartZoomPoint.Y, _EndZoomPoint.Y),
                                                Math.Abs(_StartZoomPoint.X - _EndZoomPoint.X),
                                                Math.Abs(_StartZoomPoint.Y - _EndZoomPoint.Y));
                // The box is drawn with the zoom pen only when a release would actually zoom,
                // using the same 10 px by 20 px thresholds as MouseLeftButtonUp. Otherwise the
                // ruler pen shows a box that would not apply.
                if (zoomCoordinates.Height > 10)
                {
                    if (zoomCoordinates.Width > 20)
                    {
                        drawingContext.DrawRectangle(m_TransparentBrush, m_ZoomRectPen, zoomCoordinates);
                    }
                    else
                    {
                        drawingContext.DrawRectangle(m_TransparentBrush, m_RectangleRulerPen, zoomCoordinates);
                    }
                }
                else
                {
                    drawingContext.DrawRectangle(m_TransparentBrush, m_RectangleRulerPen, zoomCoordinates);
                }
            }

            if (this.EnableVerticalRulers)
            {
                // xStep is data units per pixel, the inverse of uiPerDataPoint in the mouse
                // handlers. Example: range 200 over 800 px gives 0.25, so a ruler at Minimum + 50
                // sits at 200 px.
                var originalRange = m_Chart.XAxis.Maximum - m_Chart.XAxis.Minimum;
                var xStep = originalRange / size.Width;
                // LinePosition is refreshed here on every render; the mouse handlers read it for
                // hit testing, so rulers can only be grabbed where they were last drawn.
                m_Chart.Rulers[ScaleMode.Left].LinePosition = (m_Chart.Rulers[ScaleMode.Left].Position - m_Chart.XAxis.Minimum) / xStep;
                m_Chart.Rulers[ScaleMode.Right].LinePosition = (m_Chart.Rulers[ScaleMode.Right].Position - m_Chart.XAxis.Minimum) / xStep;

                // A vertical ruler is drawn only while its data Position lies within the X axis
                // range. Its LinePosition is still updated when it is outside that range.
                if (m_Chart.Rulers[ScaleMode.Left].Position >= m_Chart.XAxis.Minimum)
                {
                    if (m_Chart.Rulers[ScaleMode.Left].Position <= m_Chart.XAxis.Maximum)
                    {
                        drawingContext.DrawLine(m_RulerPen,
                                new Point(m_Chart.Rulers[ScaleMode.Left].LinePosition, 0),
                                new Point(m_Chart.Rulers[ScaleMode.Left].LinePosition, size.Height));
                    }
                }
                if (m_Chart.Rulers[ScaleMode.Right].Position >= m_Chart.XAxis.Minimum)
                {
                    if (m_Chart.Rulers[ScaleMode.Right].Position <= m_Chart.XAxis.Maximum)
                    {
                        drawingContext.DrawLine(m_RulerPen,
                               new Point(m_Chart.Rulers[ScaleMode.Right].LinePosition, 0),
                               new Point(m_Chart.Rulers[ScaleMode.Right].LinePosition, size.Height));
                    }
                }
            }
            if (this.EnableHorizontalRulers)
            {
                // Horizontal rulers are already in pixels, so LinePosition equals Position with no
                // conversion, and they are drawn without a range check.
                m_Chart.Rulers[ScaleMode.Top].LinePosition = m_Chart.Rulers[ScaleMode.Top].Position;
                m_Chart.Rulers[ScaleMode.Bottom].LinePosition = m_Chart.Rulers[ScaleMode.Bottom].Position;
                drawingContext.DrawLine(m_RulerPen,
                           new Point(0, m_Chart.Rulers[ScaleMode.Top].Position),
                           new Point(size.Width, m_Chart.Rulers[ScaleMode.Top].Position));
                drawingContext.DrawLine(m_RulerPen,
                           new Point(0, m_Chart.Rulers[ScaleMode.Bottom].Position),
                           new Point(size.Width, m_Chart.Rulers[ScaleMode.Bottom].Position));
            }
            // Only every fifth splitter is drawn, starting at index 2 (indices 2, 7, 12 and so
            // on). A list with fewer than 3 splitters draws none.
            for (int i = 2; i < m_Chart.XAxis.Splitters.Count; i += 5)
            {
                var originalRange = m_Chart.XAxis.Maximum - m_Chart.XAxis.Minimum;
                var xStep = originalRange / size.Width;
                var Position = (m_Chart.XAxis.Splitters[i].Position - m_Chart.XAxis.Minimum) / xStep;
                drawingContext.DrawLine(m_GridSplitterPen, new Point(Position, 0), new Point(Position, size.Height));
            }

            drawingContext.Pop();
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call
        /// <see cref="M:System.Windows.Media.Visual.HitTest(System.Windows.Point)" />. In simplest terms, this means the method is
        /// called when there is a request to determine the visual object that a specified point is within. This method is provided so
        /// that classes can perform more general hit test logic than the two provided methods offer. If a point is within the bounds of a
        /// visual object, this method returns <see cref="F:System.Windows.Media.HitTestResultBehavior.Continue" />, which tells
        /// <see cref="M:System.Windows.Media.Visual.HitTest(System.Windows.Point)" /> to continue visiting the descendants of the parent visual.
        /// Implementations of this method can also return <see cref="F:System.Windows.Media.HitTestResultBehavior.Stop" />, which immediately returns to
        /// <see cref="M:System.Windows.Media.Visual.HitTest(System.Windows.Point)" /> to stop visiting the visual tree.
        /// </summary>
        /// <param name="hitTestParameters">The parameters for hit testing within a visual object.</param>
        /// <returns>
        /// Information about a point that was captured during a hit test, as it relates to a
        /// <see cref="T:System.Windows.Media.PointHitTestParameters" />.
        /// </returns>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // Every point inside the hit test counts as a hit, including transparent areas, so the
            // overlay receives mouse input over the whole chart instead of only where it has
            // drawn.
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }

        /// <summary>
        /// Fits the view.
        /// </summary>
        internal void ApplyRulerZoom()
        {
            // The snapshot is taken before the axis changes. The new range is set straight from
            // the rulers, so a Left ruler to the right of the Right ruler gives a Minimum above
            // the Maximum.
            m_Chart.TakeSnapshot();
            m_Chart.XAxis.Minimum = m_Chart.Rulers[ScaleMode.Left].Position;
            m_Chart.XAxis.Maximum = m_Chart.Rulers[ScaleMode.Right].Position;
            this.InvalidateVisual();
        }

        /// <summary>
        /// Initializes the ruler.
        /// </summary>
        internal void SyncRulersToAxis()
        {
            // The vertical rulers are placed 2/5 of the range in from each end. Example: an axis
            // 0..100 gives 40 and 60.
            m_Chart.Rulers[ScaleMode.Left].Position = m_Chart.XAxis.Minimum + (m_Chart.XAxis.Maximum - m_Chart.XAxis.Minimum) * 2 / 5;
            m_Chart.Rulers[ScaleMode.Right].Position = m_Chart.XAxis.Maximum - (m_Chart.XAxis.Maximum - m_Chart.XAxis.Minimum) * 2 / 5;

            // The horizontal rulers are placed in pixels at 2/5 and 3/5 of the current height.
            // With a height of 0 (before layout) both end up at 0.
            m_Chart.Rulers[ScaleMode.Top].Position = this.RenderSize.Height * 2 / 5;
            m_Chart.Rulers[ScaleMode.Bottom].Position = this.RenderSize.Height - this.RenderSize.Height * 2 / 5;

            this.InvalidateVisual();
        }
    }
}
