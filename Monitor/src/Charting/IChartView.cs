/*
 * Declares what a chart renderer provides: its WPF element, binding to a monitor and overlay,
 * change notification, line values and line data.
 */
using System.Collections.Generic;
using System.Windows;

namespace Monitor {
  interface IRenderer {
    FrameworkElement GetFrameworkElement();
    void SetMonitor(Monitor monitor);
    void SetOverlay(MonitorPanelOverlay mpo);
    void LinesChanged();
    double GetValueAt(Line line, double position);
    void Invalidate();
    List<System.Windows.Point> GetLineData(Line line);
    void SetBufferSize(long points);
  }
}
