/*
 * Collects the samples of one plotted series until the renderer takes them, and tracks the Y
 * extremes and X range of everything appended. Producers add points with AppendData or
 * AppendMultiplePoints under a lock on the sample buffer; the renderer takes the same lock with
 * GetBufferLocked, reads, then ReleaseBuffer empties the buffer and unlocks, so each point is
 * handed over once. With Autoscale on, a new point outside the axis limits widens them. ClearData
 * only raises a flag and resets the statistics, leaving the renderer to drop its copy and call
 * DataClearDone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Threading;

namespace Monitor
{
    public class Line
    {
        #region Public Properties

        /// <summary>
        /// Raised with this line whenever its axis reports new limits, through
        /// axis_AxisValuesChanged.
        /// </summary>
        internal event LineAxisValuesChangedHandler LineMinMaxLimitsChanged;

        internal event ScrollbarUpdateHandler ScrollbarUpdate;

        /// <summary>
        /// Taken from a static counter, so IDs start at 0 and grow with each Line created; the
        /// renderer uses them as keys.
        /// </summary>
        public int LineID { get; private set; }

        public bool Autoscale { get; set; }

        public double SmallestX { get; private set; }
        public double LargestX { get; private set; }

        public string PrintSymbol { get; set; }

        /// <summary>
        /// Assigning an axis colours it with this line's colour and subscribes to its limit
        /// changes; a null value throws when the colour is applied.
        /// </summary>
        public VerticalAxis Axis
        {
            get { return axis; }
            set
            {
                axis = value;
                axis.BackgroundColor = this.Color;
                axis.AxisValuesChanged += axis_AxisValuesChanged;
            }
        }

        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                if (Axis != null)
                {
                    Axis.BackgroundColor = value;
                }
            }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                if (Axis != null)
                {
                    if (visible)
                    {
                        Axis.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        Axis.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }
        }

        #endregion

        #region Private / Internal fields

        private VerticalAxis axis;
        private List<Point> samplebuffer;
        private Color color = Colors.Pink;
        private bool visible = true;
        private bool clearData = false;

        /// <summary>
        /// Null until the first point arrives and again after ClearData; ScaleToFit does nothing
        /// while either is null.
        /// </summary>
        private double? largestValue = null;
        private double? smallestValue = null;

        private static int lineid = 0;

        #endregion

        #region Public Methods

        public Line()
        {
            this.LineID = lineid;
            lineid++;

            samplebuffer = new List<Point>();

            this.Autoscale = false;
            this.SmallestX = double.NaN;
            this.LargestX = double.NaN;
        }

        /// <summary>
        /// Counts every appended point; ClearData does not reset it.
        /// </summary>
        int count = 0;

        internal long sampleInterval;

        public long SampleCounter
        {
            get { return count; }
        }

        internal void SetSampleInterval(long interval)
        {
            sampleInterval = interval;
        }

        public void AppendMultiplePoints(IList<Point> points)
        {
            // The whole batch is added and measured under one lock, and ScrollbarUpdate fires once
            // afterwards, outside the lock.
            System.Threading.Monitor.Enter(samplebuffer);
            try
            {
            double range;
            foreach (var point in points)
            {
                count += 1;

                samplebuffer.Add(point);

                //Update axis limits if autoscale is active
                if (this.Autoscale)
                {
                    // Autoscale requires Axis to be set. A value past a limit moves that limit 5
                    // percent of the current range beyond it: with limits 0 and 100, y = 120 sets
                    // Max to 125.
                    range = Axis.Max - Axis.Min;
                    if (point.Y > Axis.Max)
                    {
                        Axis.Max = point.Y + range * 0.05;
                    }
                    if (point.Y < Axis.Min)
                    {
                        Axis.Min = point.Y - range * 0.05;
                    }
                }
                if (smallestValue == null || point.Y < smallestValue.Value)
                {
                    smallestValue = point.Y;
                }

                if (largestValue == null || point.Y > largestValue.Value)
                {
                    largestValue = point.Y;
                }

                if (double.IsNaN(LargestX) || LargestX < point.X)
                {
                    LargestX = point.X;
                }

                if (double.IsNaN(SmallestX) || SmallestX > point.X)
                {
                    SmallestX = point.X;
                }
            }

            }
            finally
            {
                System.Threading.Monitor.Exit(samplebuffer);
            }
            if (ScrollbarUpdate != null)
            {
                ScrollbarUpdate();
            }
        }

        public void AppendData(double x, double y)
        {
            count += 1;
            // Only the Add is locked; the count before it and the statistics below are updated
            // outside the lock.
            System.Threading.Monitor.Enter(samplebuffer);
            samplebuffer.Add(new Point(x, y));
            System.Threading.Monitor.Exit(samplebuffer);

            //Update axis limits if autoscale is active
            if (this.Autoscale)
            {
                double range = Axis.Max - Axis.Min;
                if (y > Axis.Max)
                {
                    Axis.Max = y + range * 0.05;
                }
                if (y < Axis.Min)
                {
                    Axis.Min = y - range * 0.05;
                }
            }

            if (smallestValue == null || y < smallestValue.Value)
            {
                smallestValue = y;
            }

            if (largestValue == null || y > largestValue.Value)
            {
                largestValue = y;
            }

            // ScrollbarUpdate fires here only when a point extends the largest X, not for every
            // point.
            if (double.IsNaN(LargestX) || LargestX < x)
            {
                LargestX = x;

                if (ScrollbarUpdate != null)
                {
                    ScrollbarUpdate();
                }
            }

            if (double.IsNaN(SmallestX) || SmallestX > x)
            {
                SmallestX = x;
            }
        }

        public void ClearData()
        {
            // Nothing is removed here; the renderer sees the flag on its next update, clears its
            // own data and calls DataClearDone.
            clearData = true;
            smallestValue = null;
            largestValue = null;
            this.SmallestX = double.NaN;
            this.LargestX = double.NaN;
        }

        public void ScaleToFit()
        {
            if (smallestValue != null && largestValue != null)
            {
                // Ranges that round below 1 become 5 so a flat or nearly flat line still gets a
                // visible span: values 2.0 to 2.4 round to 0, so the axis becomes 1.75 to 2.65.
                double range = Math.Round(largestValue.Value - smallestValue.Value);

                if (range < 1)
                {
                    range = 5;
                }

                Axis.Min = smallestValue.Value - range * 0.05;
                Axis.Max = largestValue.Value + range * 0.05;
            }
        }

        #endregion

        #region Internal Methods

        internal bool IsDataClearRequested()
        {
            return clearData;
        }

        internal void DataClearDone()
        {
            clearData = false;
        }

        internal List<Point> GetBufferLocked()
        {
            // Returns with the lock held; the caller must call ReleaseBuffer on the same thread,
            // since Monitor.Exit throws on a thread that does not own the lock.
            System.Threading.Monitor.Enter(samplebuffer);
            return samplebuffer;
        }

        internal void ReleaseBuffer()
        {
            // Clearing before unlocking means points already read are not handed over again.
            samplebuffer.Clear();
            System.Threading.Monitor.Exit(samplebuffer);
        }

        #endregion

        #region Private Methods

        private void axis_AxisValuesChanged(double min, double max)
        {
            if (LineMinMaxLimitsChanged != null)
            {
                LineMinMaxLimitsChanged(this, min, max);
            }
        }

        #endregion
    }
}
