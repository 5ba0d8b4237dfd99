/*
 * Declares calls into a native chart surface, addressed by an integer chart ID and, for per-line
 * calls, an unsigned line ID. A caller initializes a chart, gets a back-buffer pointer for a
 * window size, adds lines, appends points, sets line and chart properties, and renders.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Monitor {
  public interface ID3DImageSurface {
    IntPtr Initialize(int ChartID);
    IntPtr GetBackBuffer(int ChartID, int windowx, int windowy);
    void Release();
    bool Render(int ChartID);
    void AddLine(int ChartID, uint id);
    void RemoveLine(int ChartID, uint id);
    void AppendPoint(int ChartID, uint id, float x, float y);
    void SetLineProperties(int ChartID, uint id, bool visible, float min, float max, uint color);
    void SetChartProperties(int ChartID, float xmin, float xmax);
    /// <summary>
    /// Returns its counts through the ref parameters rather than a return value.
    /// </summary>
    void GetStatistics(int ChartID, ref int totalpoints, ref
                       int lastdrawncount, ref int totalchunks, ref int lastchunkcount, ref int laststride);
    void ClearData(int ChartID, uint id);
    void SetBufferSize(int ChartID, uint buffersize);
    float GetValueAt(int ChartID, uint id, float position);
    void GetLineData(int chartID, uint p, ref List<Point> points);
    void SetBackgroundColor(int chartID, int r, int g, int b);
    void SetMeasurePoints(int chartID, bool enable);
  }
}
