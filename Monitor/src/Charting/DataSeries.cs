/*
 * Collects the points of one chart line, tracks the smallest and largest X and Y seen since the
 * last reset, and, when Autoscale is on, widens the attached VerticalAxis so new Y values stay in
 * view. Producers call AddPoint or AddPoints, which append under a Monitor lock on the points
 * list. A consumer takes that same lock with LockPoints, reads the buffered points, then calls
 * UnlockAndClear to empty the buffer and release the lock. Refreshed tells listeners that new data
 * arrived, and RangeChanged passes on the axis's AxisChanged notifications with this series as
 * sender. Flags, scale factors and counter steps come from ResourceReader at fixed offsets.
 */
namespace Charting
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media;

    public class DataSeries
    {
        private VerticalAxis chart;
        private Color lineColor;
        private bool visible;
        /// <summary>
        /// Buffer of points not yet taken by the consumer, and also the lock object for every
        /// access to it.
        /// </summary>
        private List<Point> points;
        private bool redrawPending;
        /// <summary>
        /// Null until the first point after construction or ResetData; UpdateAxisRange does nothing
        /// while either bound is null.
        /// </summary>
        private double? maxY;
        private double? minY;
        /// <summary>
        /// Shared by all instances: each constructor takes the current value as its LineID and then
        /// advances it.
        /// </summary>
        private static int nextLineId;
        /// <summary>
        /// Threshold for SampleCounter, set only through SetSampleInterval.
        /// </summary>
        internal long sampleInterval;
        private long sampleCounter;
        private int lineId;
        private bool autoscale;
        private double smallestX;
        private double largestX;
        private string printSymbol;

        public DataSeries()
        {
            this.lineColor = Colors.Pink;
            this.visible = ResourceReader.ReadInt32(0x968) != 0;
            this.maxY = null;
            this.minY = null;
            this.SampleCounter = ResourceReader.ReadInt32(0x96c);
            // The ID is taken before the counter advances, so the first series gets the counter's
            // starting value.
            this.LineID = nextLineId;
            nextLineId += ResourceReader.ReadInt32(0x970);
            this.points = new List<Point>();
            this.Autoscale = ResourceReader.ReadInt32(0x974) != 0;
            this.SmallestX = ResourceReader.ReadDouble(0x978);
            this.LargestX = ResourceReader.ReadDouble(0x980);
        }

        internal event LineRangeChangedHandler RangeChanged;

        internal event RefreshHandler Refreshed;

        public int LineID
        {
            get
            {
                return this.lineId;
            }
            private set
            {
                this.lineId = value;
            }
        }

        public bool Autoscale
        {
            get
            {
                return this.autoscale;
            }
            set
            {
                this.autoscale = value;
            }
        }

        public double SmallestX
        {
            get
            {
                return this.smallestX;
            }
            private set
            {
                this.smallestX = value;
            }
        }

        public double LargestX
        {
            get
            {
                return this.largestX;
            }
            private set
            {
                this.largestX = value;
            }
        }

        public string PrintSymbol
        {
            get
            {
                return this.printSymbol;
            }
            set
            {
                this.printSymbol = value;
            }
        }

        public VerticalAxis Chart
        {
            get
            {
                return this.chart;
            }
            set
            {
                // Copies the current LineColor to the axis and subscribes to its AxisChanged. Each
                // assignment subscribes to the newly assigned axis.
                this.chart = value;
                this.chart.FillColor = this.LineColor;
                this.chart.AxisChanged += new RangeChangedHandler(this.OnAxisChanged);
            }
        }

        public Color LineColor
        {
            get
            {
                return this.lineColor;
            }
            set
            {
                this.lineColor = value;
                // Before an axis is attached, only the field changes; the Chart setter applies the
                // colour later.
                if (this.Chart != null)
                {
                    this.Chart.FillColor = value;
                }
            }
        }

        public bool Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                this.visible = value;
                if (this.Chart != null)
                {
                    if (this.visible)
                    {
                        this.Chart.Visibility = (Visibility) ResourceReader.ReadInt32(0x8e4);
                    }
                    else
                    {
                        this.Chart.Visibility = (Visibility) ResourceReader.ReadInt32(0x8e8);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the whole batch under one lock, so a consumer sees either all of the batch or none
        /// of it. Refreshed is raised once, after the lock is released, even for an empty batch.
        /// </summary>
        public void AddPoints(IList<Point> newPoints)
        {
            // The finally block releases the list lock even when an exception occurs inside the
            // loop, so the renderer is not blocked.
            Monitor.Enter(this.points);
            try
            {
            using (IEnumerator<Point> enumerator = newPoints.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Point point = enumerator.Current;
                    this.SampleCounter = this.SampleCounter + ResourceReader.ReadInt32(0x8ec);
                    this.points.Add(point);
                    if (this.Autoscale)
                    {
                        // The span is read before this point changes the axis. Example: with
                        // Minimum 0, Maximum 100 and Y 120, Maximum becomes 120 plus 100 times the
                        // payload factor.
                        double num = this.Chart.Maximum - this.Chart.Minimum;
                        if (point.Y > this.Chart.Maximum)
                        {
                            this.Chart.Maximum = point.Y + (num * ResourceReader.ReadDouble(0x8f0));
                        }
                        if (point.Y < this.Chart.Minimum)
                        {
                            this.Chart.Minimum = point.Y - (num * ResourceReader.ReadDouble(0x8f8));
                        }
                    }
                    if (!this.minY.HasValue || (point.Y < this.minY.Value))
                    {
                        this.minY = new double?(point.Y);
                    }
                    if (!this.maxY.HasValue || (point.Y > this.maxY.Value))
                    {
                        this.maxY = new double?(point.Y);
                    }
                    // If LargestX is NaN, every comparison with it is false, so the IsNaN test
                    // lets the first point replace it.
                    if (double.IsNaN(this.LargestX) || (this.LargestX < point.X))
                    {
                        this.LargestX = point.X;
                    }
                    if (double.IsNaN(this.SmallestX) || (this.SmallestX > point.X))
                    {
                        this.SmallestX = point.X;
                    }
                }
            }
            }
            finally
            {
                Monitor.Exit(this.points);
            }
            if (this.Refreshed != null)
            {
                this.Refreshed();
            }
        }

        /// <summary>
        /// Holds the lock only while appending. The statistics and the autoscale are updated
        /// outside it. Unlike AddPoints, it raises Refreshed only when the point extends LargestX.
        /// </summary>
        public void AddPoint(double x, double y)
        {
            this.SampleCounter = this.SampleCounter + ResourceReader.ReadInt32(0x900);
            Monitor.Enter(this.points);
            this.points.Add(new Point(x, y));
            Monitor.Exit(this.points);
            if (this.Autoscale)
            {
                double num = this.Chart.Maximum - this.Chart.Minimum;
                if (y > this.Chart.Maximum)
                {
                    this.Chart.Maximum = y + (num * ResourceReader.ReadDouble(0x904));
                }
                if (y < this.Chart.Minimum)
                {
                    this.Chart.Minimum = y - (num * ResourceReader.ReadDouble(0x90c));
                }
            }
            if (!this.minY.HasValue || (y < this.minY.Value))
            {
                this.minY = new double?(y);
            }
            if (!this.maxY.HasValue || (y > this.maxY.Value))
            {
                this.maxY = new double?(y);
            }
            if (double.IsNaN(this.LargestX) || (this.LargestX < x))
            {
                this.LargestX = x;
                if (this.Refreshed != null)
                {
                    this.Refreshed();
                }
            }
            if (double.IsNaN(this.SmallestX) || (this.SmallestX > x))
            {
                this.SmallestX = x;
            }
        }

        /// <summary>
        /// Resets the counter, the redraw flag and the extremes, but leaves the buffered points in
        /// place until UnlockAndClear removes them.
        /// </summary>
        public void ResetData()
        {
            this.SampleCounter = ResourceReader.ReadInt32(0x914);
            this.redrawPending = ResourceReader.ReadInt32(0x918) != 0;
            this.minY = null;
            this.maxY = null;
            this.SmallestX = ResourceReader.ReadDouble(0x91c);
            this.LargestX = ResourceReader.ReadDouble(0x924);
        }

        /// <summary>
        /// Fits the axis to the Y extremes plus a margin that scales with their span. Example: minY
        /// 10.2 and maxY 14.7 give 4.5, which Math.Round turns into 4 because it rounds halves to
        /// the even number.
        /// </summary>
        public void UpdateAxisRange()
        {
            if (this.minY.HasValue && this.maxY.HasValue)
            {
                double num = Math.Round((double) (this.maxY.Value - this.minY.Value));
                // For a flat series, maxY minus minY is 0, and the span is replaced whenever 0 is
                // below the threshold.
                if (num < ResourceReader.ReadDouble(0x92c))
                {
                    num = ResourceReader.ReadDouble(0x934);
                }
                this.Chart.Minimum = this.minY.Value - (num * ResourceReader.ReadDouble(0x93c));
                this.Chart.Maximum = this.maxY.Value + (num * ResourceReader.ReadDouble(0x944));
            }
        }

        internal bool HasPendingRedraw()
        {
            return this.redrawPending;
        }

        internal void SetRedrawPending()
        {
            this.redrawPending = ResourceReader.ReadInt32(0x94c) != 0;
        }

        /// <summary>
        /// Returns with the lock held by the calling thread. That same thread must call
        /// UnlockAndClear, because Monitor.Exit throws SynchronizationLockException on a thread
        /// that does not own the lock.
        /// </summary>
        internal List<Point> LockPoints()
        {
            Monitor.Enter(this.points);
            return this.points;
        }

        internal void UnlockAndClear()
        {
            // Clearing before the lock is released means no producer can add a point between the
            // consumer's read and the clear.
            this.points.Clear();
            Monitor.Exit(this.points);
        }

        /// <summary>
        /// Passes on the axis change with this series as sender, so listeners can tell which line's
        /// axis moved.
        /// </summary>
        private void OnAxisChanged(double minimum, double maximum)
        {
            if (this.RangeChanged != null)
            {
                this.RangeChanged(this, minimum, maximum);
            }
        }

        /// <summary>
        /// Integer division truncates, then the result is clamped and multiplied again, so the
        /// stored interval is a multiple of the payload multiplier.
        /// </summary>
        public void SetSampleInterval(long interval)
        {
            long num = interval / ResourceReader.ReadInt32(0x950);
            if (num < ResourceReader.ReadInt32(0x954))
            {
                num = ResourceReader.ReadInt32(0x958);
            }
            this.sampleInterval = num * ResourceReader.ReadInt32(0x95c);
        }

        public long SampleCounter
        {
            get
            {
                return this.sampleCounter;
            }
            set
            {
                this.sampleCounter = value;
                // The step is subtracted once per assignment, so an increment larger than the step
                // can leave the counter at or above the interval.
                if ((this.sampleCounter >= this.sampleInterval) && (this.sampleInterval > ResourceReader.ReadInt32(0x960)))
                {
                    this.sampleCounter -= ResourceReader.ReadInt32(0x964);
                }
            }
        }
    }
}
