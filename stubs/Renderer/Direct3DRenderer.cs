// Stand-in for the native Direct3D line renderer (the unmanaged Direct3DRenderer class that
// DxRenderer's D3DImageSurface drives through a pointer). It keeps each chart's lines and points in
// memory and answers value and data queries from them; it draws nothing, so GetBackBuffer gives no
// surface and the monitor panel shows no plot.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;

public unsafe struct Direct3DRenderer
{
    private sealed class LineState
    {
        public readonly List<Point> Points = new List<Point>();
        public bool Visible = true;
        public float Min;
        public float Max;
        public uint Color;
    }

    private sealed class ChartState
    {
        public readonly Dictionary<uint, LineState> Lines = new Dictionary<uint, LineState>();
        public uint BufferSize;
        public float XMin;
        public float XMax;
        public int LastDrawn;
    }

    private static readonly Dictionary<int, Dictionary<int, ChartState>> renderers = new Dictionary<int, Dictionary<int, ChartState>>();
    private static int nextHandle = 1;

    private int handle;

    public static Direct3DRenderer* Create()
    {
        Direct3DRenderer* renderer = (Direct3DRenderer*)Marshal.AllocHGlobal(sizeof(Direct3DRenderer));
        lock (renderers)
        {
            renderer->handle = nextHandle++;
            renderers[renderer->handle] = new Dictionary<int, ChartState>();
        }
        return renderer;
    }

    /// <summary>
    /// Frees the renderer; flags bit 0 also frees its memory.
    /// </summary>
    public void Destroy(uint flags)
    {
        lock (renderers)
            renderers.Remove(handle);
        if ((flags & 1) != 0)
        {
            fixed (Direct3DRenderer* self = &this)
                Marshal.FreeHGlobal((IntPtr)self);
        }
    }

    private Dictionary<int, ChartState> Charts
    {
        get { lock (renderers) return renderers[handle]; }
    }

    private ChartState Chart(int chartID)
    {
        ChartState chart;
        if (!Charts.TryGetValue(chartID, out chart))
            throw new InvalidOperationException("Chart " + chartID + " is not initialized.");
        return chart;
    }

    private LineState Line(int chartID, uint id)
    {
        LineState line;
        if (!Chart(chartID).Lines.TryGetValue(id, out line))
            throw new InvalidOperationException("Line " + id + " is not in chart " + chartID + ".");
        return line;
    }

    public IntPtr InitializeAll(int chartID)
    {
        Charts[chartID] = new ChartState();
        return new IntPtr(chartID + 1);
    }

    public IntPtr GetBackBuffer(int chartID, int windowx, int windowy)
    {
        Chart(chartID);
        return IntPtr.Zero;
    }

    public void Release()
    {
        Charts.Clear();
    }

    public bool Render(int chartID)
    {
        ChartState chart = Chart(chartID);
        int drawn = 0;
        foreach (LineState line in chart.Lines.Values)
        {
            if (!line.Visible)
                continue;
            foreach (Point p in line.Points)
            {
                if (p.X >= chart.XMin && p.X <= chart.XMax)
                    drawn++;
            }
        }
        chart.LastDrawn = drawn;
        return true;
    }

    public void AddLine(int chartID, uint id)
    {
        Chart(chartID).Lines[id] = new LineState();
    }

    public void RemoveLine(int chartID, uint id)
    {
        Chart(chartID).Lines.Remove(id);
    }

    /// <summary>
    /// With a buffer size set, the oldest points are dropped once a line holds that many.
    /// </summary>
    public void AppendPoint(int chartID, uint id, float x, float y)
    {
        ChartState chart = Chart(chartID);
        LineState line = Line(chartID, id);
        line.Points.Add(new Point(x, y));
        if (chart.BufferSize != 0 && line.Points.Count > chart.BufferSize)
            line.Points.RemoveRange(0, line.Points.Count - (int)chart.BufferSize);
    }

    public void SetLineProperties(int chartID, uint id, bool visible, float min, float max, uint color)
    {
        LineState line = Line(chartID, id);
        line.Visible = visible;
        line.Min = min;
        line.Max = max;
        line.Color = color;
    }

    public void SetChartProperties(int chartID, float xmin, float xmax)
    {
        ChartState chart = Chart(chartID);
        chart.XMin = xmin;
        chart.XMax = xmax;
    }

    public void GetStatistics(int chartID, ref int totalpoints, ref int lastdrawncount, ref int totalchunks, ref int lastchunkcount, ref int laststride)
    {
        ChartState chart = Chart(chartID);
        totalpoints = 0;
        foreach (LineState line in chart.Lines.Values)
            totalpoints += line.Points.Count;
        lastdrawncount = chart.LastDrawn;
        totalchunks = chart.Lines.Count;
        lastchunkcount = chart.Lines.Count;
        laststride = 1;
    }

    public void ClearData(int chartID, uint id)
    {
        Line(chartID, id).Points.Clear();
    }

    public void SetBufferSize(int chartID, uint buffersize)
    {
        Chart(chartID).BufferSize = buffersize;
    }

    /// <summary>
    /// The line's value at X = position, interpolated between the points around it; the first or
    /// last value outside the data, 0 for a line without points.
    /// </summary>
    public float GetValueAt(int chartID, uint id, float position)
    {
        List<Point> points = Line(chartID, id).Points;
        if (points.Count == 0)
            return 0f;
        if (position <= points[0].X)
            return (float)points[0].Y;
        for (int i = 1; i < points.Count; i++)
        {
            Point a = points[i - 1];
            Point b = points[i];
            if (position <= b.X)
            {
                if (b.X == a.X)
                    return (float)b.Y;
                return (float)(a.Y + (b.Y - a.Y) * (position - a.X) / (b.X - a.X));
            }
        }
        return (float)points[points.Count - 1].Y;
    }

    public void GetLineData(int chartID, uint id, ref List<Point> points)
    {
        points.AddRange(Line(chartID, id).Points);
    }

    public void SetBackgroundColor(int chartID, int r, int g, int b)
    {
        Chart(chartID);
    }

    public void SetMeasurePoints(int chartID, bool enable)
    {
        Chart(chartID);
    }
}
