using System.Collections.Generic;
using System.Windows;

namespace Monitor
{
    /// <summary>
    /// A view that draws the monitor's lines; the overlay draws rulers and the lasso on top of it.
    /// </summary>
    interface IRenderer
    {
        FrameworkElement GetFrameworkElement();
        void SetMonitor(Monitor monitor);
        void SetOverlay(MonitorPanelOverlay mpo);
        void LinesChanged();
        double GetValueAt(Line line, double position);
        void Invalidate();
        List<Point> GetLineData(Line line);
        void SetBufferSize(long points);
    }
}
