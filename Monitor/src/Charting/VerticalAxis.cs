/*
 * Draws a vertical value axis with tick marks and rotated labels running from Min at the bottom to
 * Max at the top, and lets the user change that range with the mouse. The wheel zooms about the
 * centre, a drag with no modifier keys zooms, and a drag with any modifier held pans. Range
 * changes only set a dirty flag. A 16 ms DispatcherTimer then repaints and raises
 * AxisValuesChanged with the new bounds, so several changes between ticks give one redraw and one
 * event. StopTimer ends that polling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Globalization;
using System.Windows.Input;
using Charting;

namespace Monitor
{
    public class VerticalAxis : FrameworkElement
    {

        Color fillColor = Colors.White;
        double minimum = 50;
        double maximum = 100;

        /// <summary>
        /// Set by every Min or Max assignment and cleared by timer_Tick after it repaints and
        /// notifies.
        /// </summary>
        bool isDirty;
        /// <summary>
        /// isDragging holds from mouse down until mouse up or loss of capture. lastPosition is the
        /// pointer position from the previous MouseMove, and each drag step compares against it.
        /// </summary>
        bool isDragging;
        Point lastPosition = new Point(300, 300);

        Pen tickPen = new Pen(Brushes.Black, 0.5f);
        Pen axisPen = new Pen(Brushes.Black, 3);
        SolidColorBrush labelBrush = new SolidColorBrush(Colors.White);
        Typeface typeface = new Typeface("Ariel");
        readonly DispatcherTimer timer;

        bool leftSide = false;

        public bool LeftSide
        {
            get { return leftSide; }
            set { leftSide = value; }
        }

        /// <summary>
        /// SetMinMax runs before the timer exists, and isDirty is set so that the first tick draws
        /// and reports the initial range.
        /// </summary>
        public VerticalAxis(bool leftSide, double minimum, double maximum)
        {
            this.LeftSide = leftSide;
            this.MinWidth = 40;

            SetMinMax(minimum, maximum);

            this.MouseWheel += VerticalAxis_MouseWheel;
            this.MouseMove += VerticalAxis_MouseMove;
            this.MouseDown += VerticalAxis_MouseDown;
            this.MouseUp += VerticalAxis_MouseUp;
            this.LostMouseCapture += VerticalAxis_LostMouseCapture;

            this.isDirty = true;
            this.timer = new DispatcherTimer();
            this.timer.Interval = System.TimeSpan.FromMilliseconds(16);
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            this.timer.Start();
        }

        public Color BackgroundColor
        {
            get { return fillColor; }
            set
            {
                fillColor = value;

                // Labels are drawn with this brush, so they take the background colour.
                // InvalidateVisual repaints at once instead of waiting for the timer.
                labelBrush = new SolidColorBrush(fillColor);

                InvalidateVisual();
            }
        }

        public double Min
        {
            get { return minimum; }
            set
            {
                minimum = value;
                isDirty = true;
            }
        }

        public double Max
        {
            get { return maximum; }
            set
            {
                maximum = value;
                isDirty = true;
            }
        }

        internal event AxisValuesChangedHandler AxisValuesChanged;

        /// <summary>
        /// Widens an empty range, so SetMinMax(5, 5) gives Min 4 and Max 6 rather than equal
        /// bounds.
        /// </summary>
        public void SetMinMax(double minimum, double maximum)
        {
            if (minimum == maximum)
            {
                minimum = minimum - 1;
                maximum = maximum + 1;
            }

            Min = minimum;
            Max = maximum;
        }

        /// <summary>
        /// After this, range changes no longer cause a repaint or an AxisValuesChanged event.
        /// </summary>
        public void StopTimer()
        {
            if (this.timer != null)
            {
                this.timer.Stop();
                this.timer.Tick -= new System.EventHandler(this.timer_Tick);
            }

        }

        /// <summary>
        /// The flag is cleared before the event is raised, so a handler that sets Min or Max marks
        /// the axis dirty again and is handled on the next tick.
        /// </summary>
        private void timer_Tick(object sender, System.EventArgs e)
        {
            if (this.isDirty)
            {
                this.InvalidateVisual();
                this.isDirty = false;

                if (this.AxisValuesChanged != null)
                    this.AxisValuesChanged(Min, Max);
            }
        }

        public void VerticalAxis_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Integer division by 120 counts whole wheel notches. A Delta of 60 gives zero steps
            // and leaves the range unchanged. Each notch multiplies the range by 1.005 when
            // scrolling forward and divides it by 1.005 when scrolling back.
            int notches = Math.Abs(e.Delta / 120);
            int steps = notches / 1;
            double factor = 1;
            double stepFactor = 1.005;

            int i = 0;
            while (i < steps)
            {
                if (e.Delta < 0)
                    factor /= stepFactor;
                else
                    factor *= stepFactor;

                i += 1;
            }

            var range = Max - Min;
            var scaledRange = range * factor;

            // Max has to be set first because it reads the old Min. This keeps the centre
            // fixed. For example, with range 50 and two notches forward, the factor is 1.010025,
            // so Max = Min + 50.250625 and then Min drops by 0.250625.
            Max = Min + (range + scaledRange) / 2;
            Min = Min + (range - scaledRange) / 2;
        }

        private void VerticalAxis_MouseMove(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Hand;

            var position = e.GetPosition(this);
            // lastPosition is updated on every move, even when no drag is in progress, so a drag's
            // first step measures from the last move before the button went down.
            if (this.isDragging)
            {
                if (Keyboard.Modifiers == ModifierKeys.None)
                    ZoomAroundPoint(position, this.lastPosition);
                else
                    PanVertically(position, this.lastPosition);
            }

            lastPosition = position;
        }

        internal void ZoomAroundPoint(Point current, Point previous)
        {
            // Only the direction of movement counts, not the distance. Each move event grows the
            // range by about 0.5 percent when the pointer moves down and shrinks it when the
            // pointer moves up. With range 50, a move down gives a delta of about 0.25, so Max
            // rises and Min falls by about 0.125.
            double factor = 0.005f;

            if (current.Y > previous.Y)
                factor = 0.005f;
            else
                factor = -0.005f;

            var range = Max - Min;
            var delta = range * factor;

            // As in the wheel handler, the centre stays fixed: each bound moves by half the change.
            Max = Max + delta / 2;
            Min = Min - delta / 2;
        }

        internal void PanVertically(Point current, Point previous)
        {
            // Both bounds shift by the same amount: the pointer movement as a fraction of the
            // control height, times the range. With height 200, range 50 and a 4 pixel move down,
            // both bounds rise by 1.
            double range = Max - Min;

            Max = Max + ((current.Y - previous.Y) / RenderSize.Height) * range;
            Min = Min + ((current.Y - previous.Y) / RenderSize.Height) * range;
        }

        /// <summary>
        /// Reports a hit for any tested point, so the axis gets mouse input over its whole area,
        /// not only where something is drawn.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var size = this.RenderSize;
            base.OnRender(drawingContext);
            // The clip keeps rotated labels from drawing outside the control. The matching Pop is
            // at the end of the method.
            drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, size.Width, size.Height)));

            //Background
            drawingContext.DrawRectangle(Brushes.White, null, new Rect(0, 0, size.Width, size.Height));

            //Vertical Line
            if (this.LeftSide)
                drawingContext.DrawLine(axisPen, new Point(size.Width - 2, 0), new Point(size.Width - 2, size.Height));
            else
                drawingContext.DrawLine(axisPen, new Point(0, 0), new Point(0, size.Height));

            //Calculation of vareables
            int tickCount = (int)(size.Height / ResourceReader.ReadDouble(3568));
            // Each margin is 1 percent of the height. With height 200 and tickCount 10, the
            // margins are 2 and the spacing is 19.6, so ticks fall from y 2 to y 198.
            double topMargin = Math.Abs(size.Height) * 0.01f;
            double bottomMargin = Math.Abs(size.Height) * 0.01f;
            double range = Math.Abs(Max - Min);
            var spacing = (size.Height - topMargin - bottomMargin) / tickCount;
            // A 90 degree rotation about the origin makes each label read along the axis.
            var rotation = new RotateTransform(90, 0, 0);

            //Horizontal axis lines
            for (var i = 0; i < tickCount + 1; i += 1)
            {
                // The top tick (i = 0) shows Max and the bottom tick (i = tickCount) shows
                // Min. The loop draws tickCount + 1 ticks.
                var value = range * ((tickCount - (float)i) / tickCount) + Min;
                var y = topMargin + spacing * i;

                //Vertical axis Labels
                var formattedText = new FormattedText(value.ToString("F1"), CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, 8, labelBrush);
                formattedText.TextAlignment = TextAlignment.Center;

                // After the rotation, the label's width runs vertically, so half the width is
                // subtracted to centre it on y. The tick runs from 10 pixels inside the right edge
                // to the edge, next to the axis line at Width - 2.
                if (this.LeftSide)
                {
                    var leftTransform = new TransformGroup();
                    leftTransform.Children.Add(rotation);
                    leftTransform.Children.Add(new TranslateTransform(0, y - formattedText.Width / 2));

                    drawingContext.PushTransform(leftTransform);
                    drawingContext.DrawText(formattedText, new Point(20, 10));
                    drawingContext.Pop();

                    //Horizontal axis Lines
                    drawingContext.DrawLine(tickPen, new Point(size.Width - 10, y), new Point(size.Width, y));
                }
                else
                {
                    // The label is offset by half its height, and the tick runs from x 4 to x 8,
                    // beside the axis line at x 0.
                    var rightTransform = new TransformGroup();
                    rightTransform.Children.Add(rotation);
                    rightTransform.Children.Add(new TranslateTransform(0, y - formattedText.Height / 2));

                    drawingContext.PushTransform(rightTransform);
                    drawingContext.DrawText(formattedText, new Point(9, 13));
                    drawingContext.Pop();

                    //Horizontal axis Lines
                    drawingContext.DrawLine(tickPen, new Point(4, y), new Point(8, y));
                }
            }

            drawingContext.Pop();
        }

        private void VerticalAxis_MouseDown(object s, MouseButtonEventArgs e)
        {
            this.isDragging = true;
            // Capture keeps move events coming to this axis while the pointer is outside it during
            // a drag.
            var captured = this.CaptureMouse();
        }

        private void VerticalAxis_MouseUp(object s, MouseButtonEventArgs e)
        {
            this.isDragging = false;
            this.ReleaseMouseCapture();
        }

        private void VerticalAxis_LostMouseCapture(object s, MouseEventArgs e)
        {
            // Clears dragging when capture is taken away without a mouse up, so later moves do not
            // keep zooming or panning.
            this.isDragging = false;
        }
    }
}
