using System.Collections.Generic;
using System.Windows;

namespace Charting {
  /// <summary>
  /// Common surface for chart views, so a host can swap implementations and reach each one as a WPF
  /// element.
  /// </summary>
  interface IChartView {
    FrameworkElement AsElement();
    void SetMonitor(Monitor.Monitor monitor);
    void ApplySettings(RulerCanvas canvas);
    void RequestClear();
    double GetValueAt(DataSeries line, double position);
    void ResetView();
    void Attach();
    List<System.Windows.Point> GetLinePoints(DataSeries line);
    void SetTickInterval(long tickInterval);
    void Detach();
  }
}
