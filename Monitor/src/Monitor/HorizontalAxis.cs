/*
 * Draws and controls the horizontal value axis of a chart. OnRender spreads evenly spaced labels
 * and tick marks between the left and right axis panels and records their positions in
 * GridLinePositions. Min and Max change through mouse wheel zoom, dragging (pan) and
 * shift-dragging (zoom). Their setters raise AxisValuesChanged and mark the limits dirty, and a
 * 250 ms timer turns that mark into a redraw. Splitters, kept sorted by position, cut the axis
 * into segments whose labels restart from each splitter's position and start time, found by
 * OffsetAt and DateTimeAt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Globalization;

namespace Monitor
{
    public class HorizontalAxis : FrameworkElement
    {
        #region Public Properties

        /// <summary>
        /// NOT_SET is the value the constructor assigns; while it holds, OnRender draws no unit
        /// label at the right edge.
        /// </summary>
        public enum HORIZONTAL_AXIS_DISPLAY_UNIT{
            MILLISECOND = 0,
            SECOND      = 1,
            NOT_SET     = 2
        }
        
        /// <summary>
        /// Maps a unit to its label text; NOT_SET and any other value fall to the default "s",
        /// though OnRender never asks for NOT_SET.
        /// </summary>
        public static string horiontalAxisDisplayUnitText(HORIZONTAL_AXIS_DISPLAY_UNIT eDisplayUnit)
        {

            switch (eDisplayUnit)
            {
                case HORIZONTAL_AXIS_DISPLAY_UNIT.MILLISECOND:
                    return "ms";

                case HORIZONTAL_AXIS_DISPLAY_UNIT.SECOND:
                    return "s";
                default:
                    return "s";
            }
        }

        /// <summary>
        /// Setting the unit redraws at once, unlike Min and Max, which wait for the timer.
        /// </summary>
        public HORIZONTAL_AXIS_DISPLAY_UNIT AxisUnit{
            set{
                axisUnit = value;
                InvalidateVisual();
            }
            get{
                return axisUnit;
            }        
        }
        

        /// <summary>
        /// Switching modes re-measures the sample label, because time labels and number labels
        /// differ in width and that width sets how many labels fit.
        /// </summary>
        public bool ShowTime
        {
            get { return showTime; }
            set
            {
                showTime = value;
                MeasureStrings();
                InvalidateVisual();
            }
        }

        /// <summary>
        /// The setter does not redraw; it sets limitsChanged, which timer_Tick acts on within 250
        /// ms, and notifies listeners with both current limits. Setting Min and Max one after the
        /// other raises the event twice, the first time with one old limit.
        /// </summary>
        public double Min
        {
            get { return min; }
            set
            {
                min = value;
                limitsChanged = true;

                if (AxisValuesChanged != null)
                {
                    AxisValuesChanged(Min, Max);
                }
            }
        }

        public double Max
        {
            get { return max; }
            set
            {
                max = value;
                limitsChanged = true;

                if (AxisValuesChanged != null)
                {
                    AxisValuesChanged(Min, Max);
                }
            }
        }

        /// <summary>
        /// Start time used for labels left of the first non-marker splitter, or when no such
        /// splitter exists; the constructor sets it to the construction time.
        /// </summary>
        public DateTime OriginTime { get; set; }

        /// <summary>
        /// Kept ordered by Position by AddBookMark and RemoveBookMark, which replace the list with
        /// a sorted copy.
        /// </summary>
        public List<AxisSplitter> Splitters { get; internal set; }

        internal event AxisValuesChangedHandler AxisValuesChanged;

        /// <summary>
        /// Label x positions measured from the left edge of the plot area (label position minus the
        /// left panel width), rebuilt on each render.
        /// </summary>
        internal List<double> GridLinePositions { get; private set; }

        #endregion

        #region Private Fields

        private HORIZONTAL_AXIS_DISPLAY_UNIT axisUnit;
        private bool showTime;
        private double min, max;
        /// <summary>
        /// Last mouse position seen by MouseMove, updated on every move whether or not a drag is
        /// active, so each drag step is the distance since the previous event.
        /// </summary>
        Point previousPos = new Point(0, 0);
        Pen tickPen = new Pen(System.Windows.Media.Brushes.Black, 1);
        /// <summary>
        /// limitsChanged is set by the Min and Max setters and cleared by timer_Tick after it
        /// requests a redraw.
        /// </summary>
        bool limitsChanged = false, mouseDragging = false;

        Panel leftAxisPanel, rightAxisPanel;

        /// <summary>
        /// Size of a sample label; its width plus 20 pixels is the space each label gets in
        /// OnRender.
        /// </summary>
        private Size stringSize;

        #endregion  

        #region Constructors

        public HorizontalAxis(Panel leftaxispanel, Panel rightaxispanel)
        {
            axisUnit = HORIZONTAL_AXIS_DISPLAY_UNIT.NOT_SET;
            leftAxisPanel = leftaxispanel;
            rightAxisPanel = rightaxispanel;
            GridLinePositions = new List<double>();
            Splitters = new List<AxisSplitter>();
            this.MinHeight = 25;
            // Max is set before Min; no AxisValuesChanged handler can be attached yet, so these
            // only set the fields and the dirty flag.
            this.Max = 100;
            this.Min = 0;
            this.ShowTime = false;
            this.OriginTime = DateTime.Now;
            this.MouseWheel += VerticalAxis_MouseWheel;
            this.MouseMove += VerticalAxis_MouseMove;
            // Capturing the mouse keeps MouseMove events coming while dragging outside the
            // control; losing capture ends the drag.
            this.MouseDown += (s, e) =>
            {
                mouseDragging = true;
                this.CaptureMouse();
            };
            this.MouseUp += (s, e) =>
            {
                mouseDragging = false;
                this.ReleaseMouseCapture();
            };
            this.LostMouseCapture += (s, e) =>
            {
                mouseDragging = false;
            };

            MeasureStrings();


            // Coalesces limit changes into at most one redraw per 250 ms tick.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(250);
            timer.Tick += timer_Tick;
            timer.Start();
        }

        #endregion

        #region Private Methods

        internal void AddBookMark(double position, DateTime time, string description, bool onlyAMarker)
        {
            // The offset is the negative position, so OffsetAt makes labels right of this splitter
            // count from zero at it: for a splitter at 30, the value 45 is labelled 15.00.
            Splitters.Add(new AxisSplitter(position, -position, time, description, onlyAMarker));
            Splitters = Splitters.OrderBy(x => x.Position).ToList();
            InvalidateVisual();
        }

        internal void RemoveBookMark(AxisSplitter splitter)
        {
            Splitters.Remove(splitter);
            // Re-sorting after removal keeps the ascending order that AddBookMark also keeps.
            Splitters = Splitters.OrderBy(x => x.Position).ToList();
            InvalidateVisual();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            if (limitsChanged)
            {
                this.InvalidateVisual();
                limitsChanged = false;
            }
        }

        /** Measures the strings needed for proper axis padding. */
        private void MeasureStrings()
        {
            FormattedText ft = null;

            // Time mode measures a fixed twelve-character pattern; number mode measures the
            // current Max with two decimals, such as "100.00" right after construction. Only the
            // constructor and ShowTime call this, so the width follows Max as it was at that
            // moment.
            if(ShowTime)
            {
                ft = new FormattedText("HH:mm:ss.fff", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new System.Windows.Media.Typeface("Courier"), 12, System.Windows.Media.Brushes.Black);
            }
            else
            {
                ft = new FormattedText(this.Max.ToString("0.00"), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new System.Windows.Media.Typeface("Courier"), 12, System.Windows.Media.Brushes.Black);
            }

            stringSize = new Size(ft.Width, ft.Height);            
        }      

        public void VerticalAxis_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A standard wheel notch of 120 gives 120 / 8 = 15, so one zoom step; deltas below 120
            // in magnitude give zero steps and leave the range unchanged.
            int absDelta = Math.Abs(e.Delta / 8);
            int zoomLevel = absDelta / 15;

            double offs = 1.0f; 
            double zoomFactor = 1.25;

            // Scrolling down (negative delta) divides offs by 1.25 per step, narrowing the range
            // (zoom in); scrolling up multiplies it, widening the range.
            for (int i = 0; i < zoomLevel; i++)
            {
                if (e.Delta < 0)
                {
                    offs /= zoomFactor;
                }
                else
                {
                    offs *= zoomFactor;
                }
            }
            
            // Scales the range about its centre: for Min 0 and Max 100 with one upward notch,
            // newRange is 125, Max becomes 0 + 225 / 2 = 112.5 and Min becomes -12.5. Max must be
            // computed first, since it uses the old Min.
            double range = this.Max - this.Min;
            double newRange = range * offs;
            Max = Min + (range + newRange) / 2.0;
            Min += (range - newRange) / 2.0;
            this.InvalidateVisual();
        }

        private void VerticalAxis_MouseMove(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;

            var pos = e.GetPosition(this);
            
	        if(mouseDragging)
	        {
		        // With Shift held, horizontal movement zooms instead of panning.
		        if(Keyboard.Modifiers == ModifierKeys.Shift)
		        {
			        ShiftDragging(pos, previousPos);
		        }
		        else
		        {
			        Dragging(pos, previousPos);
		        }
		        
		        InvalidateVisual();
	        }

	        previousPos = pos;
        }

        private void Dragging(Point pos, Point previousPos)
        {
            // Range is taken before Max changes, so both limits move by the same amount. The shift
            // is the drag distance as a share of the width times the range: on a 500 pixel axis
            // showing 0 to 100, dragging 50 pixels right gives -10 to 90.
            double range = this.Max - this.Min;
            Max = Max - (pos.X - previousPos.X) / this.RenderSize.Width * range;
            Min = Min - (pos.X - previousPos.X) / this.RenderSize.Width * range;
        }

        private void ShiftDragging(Point pos, Point previousPos)
        {
            // Each move event rescales by a fixed step whatever the distance: moving right shrinks
            // the range by 10 percent about its centre (zoom in), moving left or not at all widens
            // it by 10 percent.
            double factor = 1.0;
            if (pos.X > previousPos.X)
            {
                factor = 0.9;
            }
            else
            {
                factor = 1.1;
            }

            double range = this.Max - this.Min;
            double newRange = range * factor;
            Max = Min + (range + newRange) / 2.0;
            Min += (range - newRange) / 2.0;
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // Reporting a hit at every point lets the control receive mouse events anywhere in its
            // bounds.
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size area = this.RenderSize;

            base.OnRender(drawingContext);
            // Clipping to the control keeps the extra labels drawn beyond each end, and text near
            // the edges, inside its bounds.
            drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, area.Width, area.Height)));
            drawingContext.DrawRectangle(System.Windows.Media.Brushes.White, null, new Rect(0, 0, area.Width, area.Height));

            GridLinePositions.Clear();

            double rightAxisWidth = rightAxisPanel.RenderSize.Width;
            double leftAxisWidth = leftAxisPanel.RenderSize.Width;
            
            // Labels go only in the width between the two side panels; if the panels take all of
            // it, no labels are drawn.
            if (area.Width - rightAxisWidth - leftAxisWidth > 0)
            {
                area.Width -= rightAxisWidth;
                area.Width -= leftAxisWidth;

            }
            else
            {
                area.Width = 0;
            }
            // Each label gets its text width plus 20 pixels: 400 free pixels and a 60 pixel label
            // give 5 labels.
            int numberOfLabels = (int) (area.Width / (stringSize.Width + 20));
            if(numberOfLabels > 0)
            {
                if (rightAxisWidth < 1)
                {
                    rightAxisWidth = 10 + stringSize.Width / 2;
                }
                // A left panel without width is replaced by half a label plus 10 pixels, which
                // sets where the first label is centred.
                if (leftAxisWidth < 1)
                {
                    leftAxisWidth = 10 + stringSize.Width / 2;
                }
                double range = Math.Abs(this.Max - this.Min);
                double step = this.RoundOff(range / ((double)numberOfLabels));
                double space = area.Width / (numberOfLabels);
                // Runs from -1 to numberOfLabels inclusive, drawing numberOfLabels + 2 labels, one
                // beyond each end of the plot area; the clip trims what falls outside.
                for (int i = -1; i < (numberOfLabels + 1); i++)
                {
                    // Label i sits a fraction i / numberOfLabels across the range from Min: with
                    // Min 0, Max 100 and 5 labels, i = 2 is 40, drawn at leftAxisWidth + 2 *
                    // space.
                    double val = range * ((float)i / (float)numberOfLabels) + Min;
                    double pos = leftAxisWidth + space * ((double) i);
                    // The start time is looked up from the value before the offset is added, so
                    // both lookups pick the same splitter.
                    DateTime time = DateTimeAt(val);
                    val += OffsetAt(val);
                    FormattedText ft = null;
                    if (this.ShowTime)
                    {
                        try
                        {
                            
                            // In time mode the label is the segment's start time plus the
                            // segment-relative value in seconds; if AddSeconds throws because the
                            // result leaves the DateTime range, the number is shown instead.
                            time = time.AddSeconds(val);
                            ft = new FormattedText(time.ToString("HH:mm:ss.ff tt", System.Threading.Thread.CurrentThread.CurrentCulture), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                             new System.Windows.Media.Typeface("Courier"), 12, System.Windows.Media.Brushes.Black);
                        }
                        catch(Exception)
                        {
                            ft = new FormattedText(val.ToString("0.00"), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                             new System.Windows.Media.Typeface("Courier"), 12, System.Windows.Media.Brushes.Black);
                        }
                    }
                    else
                    {
                        ft = new FormattedText(val.ToString("0.00"), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        new System.Windows.Media.Typeface("Courier"), 12, System.Windows.Media.Brushes.Black);
                    }
                    ft.TextAlignment = TextAlignment.Center;
                    drawingContext.DrawText(ft, new Point(pos, 5));
                    drawingContext.DrawLine(tickPen, new Point(pos, 0), new Point(pos, 5));
                    GridLinePositions.Add(pos - leftAxisWidth);
                }
            }

            if (axisUnit != HORIZONTAL_AXIS_DISPLAY_UNIT.NOT_SET)
            {
                FormattedText ft = new FormattedText(
                    horiontalAxisDisplayUnitText(axisUnit),
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, 
                    new Typeface("Courier"),
                    12,
                    System.Windows.Media.Brushes.Black);
                ft.TextAlignment = TextAlignment.Right;
                // A white box covers the labels near the right edge so the unit text drawn over it
                // stays readable.
                drawingContext.DrawRectangle(Brushes.White, new Pen(Brushes.White, 1), new Rect(RenderSize.Width - 32, 0, 64, 64));
                drawingContext.DrawText(ft, new Point(RenderSize.Width - 2,5));
            }
            drawingContext.Pop();
        }

        private double RoundOff(double value)
        {
            // Rounds to the nearest multiple of 10: 37 gives 40, values below 5 give 0, and
            // midpoints round to even, so 25 gives 20.
            int val = (int) Math.Round(value / 10) * 10;

            return val;
        }

        /// <summary>
        /// Finds the non-marker splitter with the largest position not above pos and returns its
        /// offset, or 0 if none. Because dist starts at 0, splitters at negative positions are
        /// never chosen; among equal positions the later one wins.
        /// </summary>
        internal double OffsetAt(double pos)
        {
            double dist = 0;
            int index = -1;

            for (int i = 0; i < Splitters.Count; i++)
            {
                if (Splitters[i].Position <= pos && Splitters[i].Position >= dist && !Splitters[i].IsMarker)
                {
                    dist = Splitters[i].Position;
                    index = i;
                }
            }

            if (index > -1)
            {
                return Splitters[index].Offset;
            }

            return 0;
        }

        /// <summary>
        /// Same search as OffsetAt, returning the chosen splitter's time, or OriginTime when none
        /// applies.
        /// </summary>
        internal DateTime DateTimeAt(double pos)
        {
            double dist = 0;
            int index = -1;

            for (int i = 0; i < Splitters.Count; i++)
            {
                if (Splitters[i].Position <= pos && Splitters[i].Position >= dist && !Splitters[i].IsMarker)
                {
                    dist = Splitters[i].Position;
                    index = i;
                }
            }

            if (index > -1)
            {
                return Splitters[index].Time;
            }

            return this.OriginTime;
        }

        #endregion
    }
}
