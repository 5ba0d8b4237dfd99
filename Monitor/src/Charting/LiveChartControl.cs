/*
 * Draws live data series as a WPF element by polling a monitor on a dispatcher timer. Each tick
 * copies new points from every monitor line into a per-series list, may scroll the monitor's X
 * axis to the newest point, and invalidates the visual. OnRender then draws the stored lists.
 * RequestClear makes the next tick sync the series map with the monitor's lines, and Detach and
 * Attach stop and restart polling.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Charting {
  class LiveChartControl : FrameworkElement, IChartView {
    DispatcherTimer dataTimer;
    Monitor.Monitor monitor;
    /// <summary>
    /// Per-series copies of received points. Lists only grow across ticks, and SyncLines removes
    /// them only as whole entries.
    /// </summary>
    Dictionary<DataSeries, List<Point>> linePoints;
    bool clearRequested;

    public LiveChartControl() {
      linePoints = new Dictionary<DataSeries, List<Point>>();
      // Runs at render priority every 1 ms and starts at once, so SetMonitor must be called before
      // the first tick, which reads monitor.Lines.
      dataTimer = new DispatcherTimer(DispatcherPriority.Render);
      dataTimer.Tick += dataTimer_Tick;
      dataTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 1);
      dataTimer.Start();
    }

    void dataTimer_Tick(object sender, System.EventArgs e) {
      // Lines are only synced with the monitor after RequestClear; a line added without one gets
      // its list when it is first read below.
      if (clearRequested) {
        SyncLines();
        clearRequested = false;
      }
      // Ends as the X of the last point copied across all lines. It stays 0 when no points arrive,
      // so autoscroll then moves only if RangeEnd is below zero.
      float x = 0f;
      foreach (var line in monitor.Lines) {
        List<System.Windows.Point> points = line.LockPoints();
        if (!linePoints.ContainsKey(line)) {
          linePoints.Add(line, new List<System.Windows.Point>());
        }
        // Copies only even-indexed points, so a buffer of 5 points contributes indices 0, 2 and 4.
        for (int i = 0; i < points.Count; i += 2) {
          var point = points[i];
          x = (float)point.X;
          linePoints[line].Add(new System.Windows.Point(x, points[i].Y));
        }
        line.UnlockAndClear();
      }
      // Update X axis
      if (monitor.EnableAutoscroll) {
        // Moves the window to end at x while keeping its width: a range of 0–10 with x = 12
        // becomes 2–12.
        if (x > monitor.XAxis.RangeEnd) {
          double size = monitor.XAxis.RangeEnd - monitor.XAxis.RangeStart;
          monitor.XAxis.RangeEnd = x;
          monitor.XAxis.RangeStart = monitor.XAxis.RangeEnd - size;
        }
      }
      InvalidateVisual();
    }

    void SyncLines() {
      foreach (var l in monitor.Lines) {
        if (!linePoints.ContainsKey(l)) {
          linePoints.Add(l, new List<System.Windows.Point>());
        }
      }
      // Removals are collected first because removing keys while enumerating the dictionary would
      // throw.
      List<DataSeries> removableLines = new List<DataSeries>();
      foreach (var l in linePoints.Keys) {
        if (!monitor.Lines.Contains(l)) {
          removableLines.Add(l);
        }
      }
      for (int i = 0; i < removableLines.Count; ++i) {
        linePoints.Remove(removableLines[i]);
      }
    }

    protected override void OnRender(DrawingContext drawingContext) {
      base.OnRender(drawingContext);
      foreach (var l in linePoints.Keys) {
        double xdelta = l.Chart.Maximum - l.Chart.Minimum;
        // Centre of the series' Minimum–Maximum span; for example, 0 and 100 give 50.
        double ypos = xdelta / 2 + l.Chart.Minimum;
        double xpos = (monitor.XAxis.RangeEnd - monitor.XAxis.RangeStart) / 2 + monitor.XAxis.RangeStart;

        TransformGroup tgroup = new TransformGroup();
        // Shifts each series right by the X range centre and up by its own value centre; the Pop
        // below undoes this before the next series.
        tgroup.Children.Add(new TranslateTransform(xpos, -ypos));
        drawingContext.PushTransform(tgroup);
        Pen p = new Pen(new SolidColorBrush(l.LineColor), 0.01);
        var points = linePoints[l];
        // Draws segments between points 0–1, 2–3 and so on; an unpaired last point is not drawn.
        for (int i = 0; i + 1 < points.Count; i += 2) {
          drawingContext.DrawLine(p, points[i], points[i + 1]);
        }
        drawingContext.Pop();
      }
    }

    public FrameworkElement AsElement() {
      return this;
    }

    public void SetMonitor(Monitor.Monitor monitor) {
      this.monitor = monitor;
    }

    public void RequestClear() {
      clearRequested = true;
    }

    public double GetValueAt(DataSeries line, double position) {
      return 0.0;
    }

    public void ApplySettings(RulerCanvas canvas) {
      throw new NotSupportedException();
    }

    public void ResetView() {
      throw new NotSupportedException();
    }

    public void SetTickInterval(long tickInterval) {
    }

    public List<System.Windows.Point> GetLinePoints(DataSeries line) {
      throw new NotSupportedException();
    }

    public void Detach() {
      dataTimer.Stop();
    }

    public void Attach() {
      dataTimer.Start();
    }

  }
}
