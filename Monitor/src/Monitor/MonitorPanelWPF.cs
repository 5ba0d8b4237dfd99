/*
 * Canvas-based IRenderer that draws no chart data: each OnRender draws 50 red horizontal lines at
 * random heights from 0 to 399 across the full width, using a new Random each time, so positions
 * change on every redraw. Most IRenderer members throw NotImplementedException.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

using Monitor;

namespace Monitor
{
    class MonitorPanelWPF : Canvas, IRenderer
    {
        #region Protected Methods

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            Random rnd = new Random();
            Pen greenPen = new Pen(Brushes.Red, 1.0);

            for (int i = 0; i < 50; i++)
            {
                double y = rnd.Next(0, 400);
                dc.DrawLine(greenPen, new Point(0, y), new Point(this.ActualWidth, y));
            }
        }

        #endregion

        #region IRenderer methods
        public FrameworkElement GetFrameworkElement()
        {
            throw new NotImplementedException();
        }

        public void SetMonitor(Monitor monitor)
        {
            throw new NotImplementedException();
        }

        public void LinesChanged()
        {
            throw new NotImplementedException();
        }

        public double GetValueAt(Line line, double position)
        {
            throw new NotImplementedException();
        }

        public void SetOverlay(MonitorPanelOverlay mpo)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Callers get null here rather than an empty list.
        /// </summary>
        public List<Point> GetLineData(Line line)
        {
            return null;
        }

        /// <summary>
        /// Accepts any size and does nothing with it.
        /// </summary>
        public void SetBufferSize(long points)
        {
        }

        public void Invalidate()
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
