/*
 * Draws a horizontal chart axis: evenly spaced gridlines with labels for the numeric range
 * RangeStart..RangeEnd, with pan by dragging and zoom by the mouse wheel or by dragging with a
 * keyboard modifier held. The range setters raise RangeChanged and set a dirty flag, and a 50 ms
 * dispatcher timer polls that flag to invalidate the visual, so many range changes between ticks
 * lead to one redraw. OnRender places gridlines between the widths of the two side panels and
 * records their x positions in GridLinePositions. It turns each gridline value into a time label
 * through the Splitters list: GetTime gives the base time and GetOffset the offset of the
 * non-marker splitter that covers the value. AddSplitter and RemoveSplitter keep Splitters sorted
 * by Position, which those lookups depend on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Threading;
using System.Globalization;

namespace Charting
{
    public class TimeAxisControl : FrameworkElement
    {
        public enum TickUnit
        {
            Numeric,
            Time,
            Date
        }

        private TickUnit labelType = TickUnit.Numeric;
        private bool showLabels = true;
        private double maximum;
        private double minimum;
        internal event RangeChangedHandler RangeChanged;
        /// <summary>
        /// Set by both range setters and cleared by timer_Tick once it has asked for a redraw.
        /// </summary>
        private Boolean isUpdating = false;
        private Boolean mouseCaptured = false;
        /// <summary>
        /// Last pointer position in this element's coordinates, updated on every move even when no
        /// drag is active, so a drag's first delta is measured from where the pointer was before
        /// the button went down.
        /// </summary>
        private Point mousePos = new System.Windows.Point(0, 0);
        private Pen pen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 1);
        private Panel leftPanel;
        private Panel rightPanel;
        /// <summary>
        /// Measured size of one sample label, which OnRender uses to decide how many gridlines fit
        /// across the usable width.
        /// </summary>
        private Size textSize = new System.Windows.Size(0.0, 0.0);
        private string _majorUnitSymbol = StringTable.ReadString(327);
        /// <summary>
        /// Guards only reads and writes of the Label text.
        /// </summary>
        private readonly object gridlineLock = new object();
        private readonly System.Windows.Threading.DispatcherTimer timer;
        /// <summary>
        /// Widths of the two panels are subtracted from this element's width at render time to get
        /// the plotting area. RangeEnd is set before RangeStart, so RangeChanged handlers attached
        /// at that time would first see (0, 9) and then (-4, 9).
        /// </summary>
        public TimeAxisControl(Panel leftPanel, Panel rightPanel)
        {
            this.leftPanel = leftPanel;
            this.rightPanel = rightPanel;
            GridLinePositions = new List<double>();
            Splitters = new List<ChartMarker>();
            this.MinHeight = 0;
            this.MouseWheel += new MouseWheelEventHandler(VerticalAxis_MouseWheel);
            this.MouseMove += new MouseEventHandler(VerticalAxis_MouseMove);
            this.MouseDown += (s, e) => { mouseCaptured = true; bool captured = this.CaptureMouse(); };
            this.MouseUp += (s, e) => { mouseCaptured = false; this.ReleaseMouseCapture(); };
            // Clears the drag flag when capture is taken away without a MouseUp, so later moves do
            // not keep panning.
            this.LostMouseCapture += (s, e) => { mouseCaptured = false; };

            RangeEnd = 9;
            RangeStart = -4;
            ShowLabels = ResourceReader.ReadInt32(2264) != 0;
            OriginTime = DateTime.Now;
            updateTextSize();
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(50);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }
        public DateTime OriginTime { get; set; }
        public List<ChartMarker> Splitters { get; internal set; }
        internal List<double> GridLinePositions { get; private set; }



        /// <summary>
        /// Returns one of two table strings, depending only on whether the unit's integer value
        /// equals a stored integer.
        /// </summary>
        public static string GetModeLabel(TickUnit unit) 
        {
            TickUnit cName = unit;
            if ((int)cName == ResourceReader.ReadInt32(1736))
            {
                return StringTable.ReadString(15);
            }
            return StringTable.ReadString(12); 
        }


        public TickUnit LabelMode
        {
            get { return labelType; }
            set { labelType = value; InvalidateVisual(); }
        }
        public bool ShowLabels
        {
            get { return showLabels; }
            // Re-measures the sample label, because its text differs between the labelled and
            // numeric modes.
            set { showLabels = value; updateTextSize(); InvalidateVisual(); }
        }

        /// <summary>
        /// The setter does not redraw directly: it flags isUpdating for the timer and raises
        /// RangeChanged with both current bounds. When both bounds change one after the other,
        /// handlers first see a mixed pair of the new start and old end.
        /// </summary>
        public double RangeStart
        {
            get { return minimum; }
            set
            {
                minimum = value;
                isUpdating = true;
                if (RangeChanged != null)
                {
                    RangeChanged(RangeStart, RangeEnd);
                }
            }
        }

        public double RangeEnd
        {
            get { return maximum; }
            set
            {
                maximum = value;
                isUpdating = true;
                if (RangeChanged != null)
                {
                    RangeChanged(RangeStart, RangeEnd);
                }
            }
        }

        /// <summary>
        /// Text appended to the sample label in updateTextSize and to the day-count suffix of time
        /// labels in OnRender.
        /// </summary>
        public string Label
        {
            get
            {
                lock (gridlineLock)
                {
                    return _majorUnitSymbol;
                }
            }
            set
            {
                lock (gridlineLock)
                {
                    _majorUnitSymbol = value;
                }
            }
        }


        /// <summary>
        /// Passes the negated position as the second ChartMarker argument. The sort then replaces
        /// Splitters with a new list, so a reference kept to the old list misses later additions.
        /// </summary>
        internal ChartMarker AddSplitter(double position, DateTime time, string label, bool isMarker)
        {
            ChartMarker splitter = new ChartMarker(position, -position, time, label, isMarker);
            Splitters.Add(splitter);
            Splitters = Splitters.OrderBy(s => s.Position).ToList();

            InvalidateVisual();
            return splitter;
        }
        /// <summary>
        /// Removal uses the list's equality lookup; a marker that is not present leaves the list
        /// unchanged, but the re-sort and redraw still happen.
        /// </summary>
        internal void RemoveSplitter(ChartMarker nextSplitter)
        {
            Splitters.Remove(nextSplitter);
            Splitters = Splitters.OrderBy(s => s.Position).ToList();
            InvalidateVisual();
        }
        /// <summary>
        /// Stops the polling timer and detaches its handler; after this, range changes no longer
        /// trigger redraws on their own.
        /// </summary>
        public void StopTimer()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Tick -= new EventHandler(timer_Tick);
            }
        }
        /// <summary>
        /// Collapses any number of range changes since the last tick into a single InvalidateVisual
        /// call.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (isUpdating == true)
            {
                InvalidateVisual();
                isUpdating = false;
            }
        }


        /// <summary>
        /// Measures a sample label: a table prefix plus Label when labels are shown, otherwise
        /// RangeEnd formatted with the numeric format. It runs only from the constructor and the
        /// ShowLabels setter, so the numeric width reflects RangeEnd at that moment, not after
        /// later pans or zooms.
        /// </summary>
        private void updateTextSize()
        {
            FormattedText text = null;
            if (ShowLabels)
            {
                text = new FormattedText(StringTable.ReadString(235) + Label, System.Globalization.CultureInfo.CurrentCulture,
                    (FlowDirection)ResourceReader.ReadInt32(1752), new Typeface(StringTable.ReadString(54)), ResourceReader.ReadDouble(1756), System.Windows.Media.Brushes.Black);
            }
            else
            {
                double max = RangeEnd;
                text = new FormattedText(max.ToString(StringTable.ReadString(268)), System.Globalization.CultureInfo.CurrentCulture,
                    (FlowDirection)ResourceReader.ReadInt32(1764), new Typeface(StringTable.ReadString(54)), ResourceReader.ReadDouble(1768), System.Windows.Media.Brushes.Black);
            }
            textSize = new Size(text.Width, text.Height);
        }




        /// <summary>
        /// The wheel delta is divided by a stored unit and then by a second stored divisor, both
        /// with integer division, to get a step count. Each step divides or multiplies the zoom
        /// factor, depending on the sign of Delta. With both final divisors equal to d, the new
        /// span is 2·w·m/d around the midpoint RangeStart + w/d, where w is the old span and m the
        /// factor; for d of 2 the centre stays put and the span is scaled by m. RangeEnd is
        /// assigned first, and both lines use the old RangeStart.
        /// </summary>
        public void VerticalAxis_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            int times = Math.Abs(e.Delta / ResourceReader.ReadInt32(1776));
            int average = times / ResourceReader.ReadInt32(1780);
            double zoomMultiple = ResourceReader.ReadDouble(1784);
            double zoom = ResourceReader.ReadDouble(1792);
            for (int i = ResourceReader.ReadInt32(1800); i < average; i += ResourceReader.ReadInt32(1808))
            {
                if (e.Delta < ResourceReader.ReadInt32(1804))
                {
                    zoomMultiple /= zoom;
                }
                else
                {
                    zoomMultiple *= zoom;
                }
            }
            double averageValue = (RangeEnd - RangeStart);
            double diffValue = averageValue * zoomMultiple;
            RangeEnd = RangeStart + (averageValue + diffValue) / ResourceReader.ReadDouble(1812);
            RangeStart = RangeStart + (averageValue - diffValue) / ResourceReader.ReadDouble(1820);
            InvalidateVisual();
        }
        /// <summary>
        /// The cursor becomes a hand on every move. Only while the button is captured does the move
        /// change the range, zooming when the modifier state equals a stored value and panning
        /// otherwise.
        /// </summary>
        private void VerticalAxis_MouseMove(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
            Point newMousePos = e.GetPosition(this);
            if (mouseCaptured)
            {
                if ((int)Keyboard.Modifiers == ResourceReader.ReadInt32(1828))
                {
                    ZoomHorizontal(newMousePos, mousePos);
                }
                else
                {
                    MoveHorizontal(newMousePos, mousePos);
                }
                InvalidateVisual();
            }
            mousePos = newMousePos;
        }
        /// <summary>
        /// Shifts both bounds by the pixel delta as a fraction of the full RenderSize width, side
        /// panels included. For example, a 500 px width, range -4..9 (span 13) and a 50 px drag to
        /// the right shift by 1.3, giving -5.3..7.7; dragging right moves toward smaller values.
        /// </summary>
        private void MoveHorizontal(Point newMousePos, Point mousePos)
        {
            Double oldThreshold = RangeEnd - RangeStart;
            RangeEnd = RangeEnd - (newMousePos.X - mousePos.X) / RenderSize.Width * oldThreshold;
            RangeStart = RangeStart - (newMousePos.X - mousePos.X) / RenderSize.Width * oldThreshold;
        }
        /// <summary>
        /// Only horizontal movement matters: a rightward move takes one stored factor and any other
        /// move, including none, takes the other. The span is then rebuilt around RangeStart as in
        /// the wheel handler.
        /// </summary>
        private void ZoomHorizontal(Point newMousePos, Point mousePos)
        {

            Double zoomMultiple = ResourceReader.ReadDouble(1832);
            if (newMousePos.X > mousePos.X)
            {
                zoomMultiple = ResourceReader.ReadDouble(1840);
            }
            else
            {
                zoomMultiple = ResourceReader.ReadDouble(1848);
            }
            double averageValue = (RangeEnd - RangeStart);
            double diffValue = averageValue * zoomMultiple;
            RangeEnd = RangeStart + (averageValue + diffValue) / ResourceReader.ReadDouble(1856);
            RangeStart = RangeStart + (averageValue - diffValue) / ResourceReader.ReadDouble(1864);
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // Always returns a hit result for our element.
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }


        /// <summary>
        /// Clips to the element's bounds and fills it white, then draws gridlines and labels, then
        /// the optional mode label. Pop at the end balances the PushClip.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {

            Size renderSize = this.RenderSize;

            base.OnRender(drawingContext);
            drawingContext.PushClip(new RectangleGeometry(new Rect(ResourceReader.ReadDouble(1872), ResourceReader.ReadDouble(1880), renderSize.Width, renderSize.Height)));
            drawingContext.DrawRectangle(Brushes.White, null, new Rect(ResourceReader.ReadDouble(1888), ResourceReader.ReadDouble(1896), renderSize.Width, renderSize.Height));
            // Cleared on every pass so the list holds only this render's gridlines.
            GridLinePositions.Clear();
            double leftSize = leftPanel.RenderSize.Width;
            double rightSize = rightPanel.RenderSize.Width;
            // The usable width is what remains after the side panels, or a stored fallback width
            // when too little remains.
            if (renderSize.Width - leftSize - rightSize > ResourceReader.ReadDouble(1904))
            {
                renderSize.Width = renderSize.Width - leftSize;
                renderSize.Width = renderSize.Width - rightSize;
            }
            else
            {
                renderSize.Width = ResourceReader.ReadDouble(1912);
            }

            // Number of gridlines that fit, from the sample label width plus padding; zero when
            // the sample is wider than the usable width.
            int count = (int)(renderSize.Width / (textSize.Width + ResourceReader.ReadDouble(1920)));
            if (count > ResourceReader.ReadInt32(1928))
            {
                // Side offsets that are too small are replaced by a stored minimum plus a share of
                // the label width, so the first and last labels are not cut off.
                if (leftSize < ResourceReader.ReadDouble(1956))
                {
                    leftSize = ResourceReader.ReadDouble(1964) + textSize.Width / ResourceReader.ReadDouble(1972);
                }
                if (rightSize < ResourceReader.ReadDouble(1932))
                {
                    rightSize = ResourceReader.ReadDouble(1940) + textSize.Width / ResourceReader.ReadDouble(1948);
                }

                double screenRange = Math.Abs(RangeEnd - RangeStart);
                double roundedValue = roundValueToMajorUnit(screenRange / count);


                double widthStep = renderSize.Width / count;

                for (int i = ResourceReader.ReadInt32(1980); i < count + ResourceReader.ReadInt32(2052); i += ResourceReader.ReadInt32(2048))
                {
                    // Linear interpolation across the range; for range -4..9 with count 13, i = 3
                    // gives 13·3/13 − 4 = -1.
                    double currentGridlineValue = screenRange * ((float)i / (float)count) + RangeStart;
                    double x = leftSize + widthStep * i;

                    // The base time is looked up with the raw value, before the splitter offset is
                    // added on the next line.
                    DateTime timeValue = GetTime(currentGridlineValue);
                    currentGridlineValue += GetOffset(currentGridlineValue);
                    FormattedText text = null;
                    if (ShowLabels)
                    {
                        try
                        {
                            // The offset value is taken as seconds after the base time. A suffix
                            // with the day count relative to OriginTime is added only when that
                            // count is nonzero.
                            timeValue = timeValue.AddSeconds(currentGridlineValue);
                            int daysSinceStart = (timeValue - OriginTime).Days;
                            string dateString = string.Empty;
                            if (daysSinceStart != 0)
                            {
                                dateString = StringTable.ReadString(277) + daysSinceStart.ToString(StringTable.ReadString(280)) + Label + StringTable.ReadString(295);
                            }

                            text = new FormattedText(
                                        timeValue.ToString(StringTable.ReadString(298), Thread.CurrentThread.CurrentCulture)
                                            + dateString,
                                        System.Globalization.CultureInfo.CurrentCulture,
                                        (FlowDirection)ResourceReader.ReadInt32(1984), new Typeface(StringTable.ReadString(54)), ResourceReader.ReadDouble(1988), System.Windows.Media.Brushes.Black);
                        }
                        catch (Exception)
                        {
                            text = new FormattedText(
                                        currentGridlineValue.ToString(StringTable.ReadString(268)),
                                        System.Globalization.CultureInfo.CurrentCulture,
                                        (FlowDirection)ResourceReader.ReadInt32(1996), new Typeface(StringTable.ReadString(54)), ResourceReader.ReadDouble(2000), System.Windows.Media.Brushes.Black);
                        }
                    }
                    else
                    {
                        text = new FormattedText(
                                        currentGridlineValue.ToString(StringTable.ReadString(268)),
                                        System.Globalization.CultureInfo.CurrentCulture,
                                        (FlowDirection)ResourceReader.ReadInt32(2008), new Typeface(StringTable.ReadString(54)), ResourceReader.ReadDouble(2012), System.Windows.Media.Brushes.Black);
                    }

                    text.TextAlignment = (TextAlignment)ResourceReader.ReadInt32(2020);
                    drawingContext.DrawText(text, new Point(x, ResourceReader.ReadDouble(2024)));
                    drawingContext.DrawLine(pen, new Point(x, ResourceReader.ReadDouble(2032)), new Point(x, ResourceReader.ReadDouble(2040)));
                    // Positions are stored relative to the left edge of the plotting area, not of
                    // this element.
                    GridLinePositions.Add(x - leftSize);
                }

            }

            // The mode label is placed from the right edge of the full element width, not the
            // reduced plotting width, over a white box that hides gridlines beneath it.
            if ((int)labelType != ResourceReader.ReadInt32(2056))
            {
                FormattedText labelText = new FormattedText(GetModeLabel(labelType),
                                    System.Globalization.CultureInfo.CurrentCulture,
                                    (FlowDirection)ResourceReader.ReadInt32(2060), new Typeface(StringTable.ReadString(54)), ResourceReader.ReadDouble(2064), System.Windows.Media.Brushes.Black);
                labelText.TextAlignment = (TextAlignment)ResourceReader.ReadInt32(2072);

                drawingContext.DrawRectangle(Brushes.White, new Pen(Brushes.White, ResourceReader.ReadDouble(2076)), new System.Windows.Rect(this.RenderSize.Width - ResourceReader.ReadDouble(2084), ResourceReader.ReadDouble(2092), ResourceReader.ReadDouble(2100), ResourceReader.ReadDouble(2108)));
                drawingContext.DrawText(labelText, new Point(this.RenderSize.Width - ResourceReader.ReadDouble(2116), ResourceReader.ReadDouble(2124)));
            }
            drawingContext.Pop();
        }
        /// <summary>
        /// The quotient is rounded and cast to int before it is multiplied, so the result is always
        /// a whole multiple of the stored integer.
        /// </summary>
        private double roundValueToMajorUnit(double index)
        {
            return (int)Math.Round(index / ResourceReader.ReadDouble(2132)) * ResourceReader.ReadInt32(2140);
        }
        /// <summary>
        /// Since Splitters is sorted ascending, the last match wins: the non-marker splitter with
        /// the largest Position not above the value and not below the starting bound. When none
        /// matches, the index keeps its initial value and a stored default offset is returned.
        /// </summary>
        internal Double GetOffset(Double screenPosition)
        {
            Double splitterPosition = ResourceReader.ReadDouble(2144);
            int splitterIndex = ResourceReader.ReadInt32(2152);
            for (int i = ResourceReader.ReadInt32(2156); i < Splitters.Count; i += ResourceReader.ReadInt32(2160))
            {
                if (Splitters[i].Position <= screenPosition && Splitters[i].Position >= splitterPosition && !Splitters[i].IsMarker)
                {
                    splitterPosition = Splitters[i].Position;
                    splitterIndex = i;
                }
            }

            if (splitterIndex > ResourceReader.ReadInt32(2164))
            {
                return Splitters[splitterIndex].Offset;
            }
            else
            {
                return ResourceReader.ReadDouble(2168);
            }
        }
        /// <summary>
        /// Uses the same selection as GetOffset, so both return data from the same splitter for a
        /// given value; when none matches, OriginTime is the base time.
        /// </summary>
        internal DateTime GetTime(double screenPosition)
        {
            Double time = ResourceReader.ReadDouble(2176);
            int splitterIndex = ResourceReader.ReadInt32(2184);
            for (int i = ResourceReader.ReadInt32(2188); i < Splitters.Count; i += ResourceReader.ReadInt32(2192))
            {
                if (Splitters[i].Position <= screenPosition && Splitters[i].Position >= time && !Splitters[i].IsMarker)
                {
                    time = Splitters[i].Position;
                    splitterIndex = i;
                }
            }
            if (splitterIndex > ResourceReader.ReadInt32(2196))
            {
                return Splitters[splitterIndex].Time;
            }
            else
            {
                return OriginTime;
            }

        }
    }
}
