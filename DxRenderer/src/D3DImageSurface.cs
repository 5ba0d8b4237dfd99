/*
 * Wraps a native Direct3D renderer, which the constructor creates and stores as a raw pointer, and
 * exposes it through an interface that managed code can call. Each public method forwards its
 * arguments unchanged to the renderer, and nearly all of them take a chart ID that selects which
 * chart the call acts on. Callers set up charts and lines, feed points, render into a back buffer
 * and read statistics or line data back. Disposing destroys the renderer once and clears the
 * pointer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Runtime.InteropServices;
using Monitor;

namespace DxRenderer
{
  public unsafe class D3DImageSurface : ID3DImageSurface, IDisposable
  {
    /// <summary>
    /// The native renderer this instance owns; the constructor sets it, and DestroyRenderer nulls
    /// it, so a non-null value means it has not been destroyed yet.
    /// </summary>
    private Direct3DRenderer* m_Renderer;

    public D3DImageSurface()
    {
      this.m_Renderer = Direct3DRenderer.Create();
    }

    /// <summary>
    /// Destroys the renderer at most once, because the null check and the nulling of the field make
    /// a second call, such as a repeated Dispose, do nothing.
    /// </summary>
    private void DestroyRenderer()
    {
      Direct3DRenderer* direct3DRenderer = this.m_Renderer;
      if (direct3DRenderer != null)
      {
        direct3DRenderer->Destroy(1u);
        this.m_Renderer = null;
      }
    }

    public virtual IntPtr Initialize(int ChartID)
    {
      return this.m_Renderer->InitializeAll(ChartID);
    }

    public virtual IntPtr GetBackBuffer(int ChartID, int windowx, int windowy)
    {
      return this.m_Renderer->GetBackBuffer(ChartID, windowx, windowy);
    }

    public virtual void Release()
    {
      this.m_Renderer->Release();
    }

    /// <summary>
    /// The result is marshalled as a one-byte boolean and is whatever the renderer reports for that
    /// chart.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool Render(int ChartID)
    {
      return this.m_Renderer->Render(ChartID);
    }

    public virtual void AddLine(int ChartID, uint id)
    {
      this.m_Renderer->AddLine(ChartID, id);
    }

    public virtual void RemoveLine(int ChartID, uint id)
    {
      this.m_Renderer->RemoveLine(ChartID, id);
    }

    public virtual void AppendPoint(int ChartID, uint id, float x, float y)
    {
      this.m_Renderer->AppendPoint(ChartID, id, x, y);
    }

    public virtual void SetLineProperties(int ChartID, uint id, [MarshalAs(UnmanagedType.U1)] bool visible, float min, float max, uint color)
    {
      this.m_Renderer->SetLineProperties(ChartID, id, visible, min, max, color);
    }

    public virtual void SetChartProperties(int ChartID, float xmin, float xmax)
    {
      this.m_Renderer->SetChartProperties(ChartID, xmin, xmax);
    }

    /// <summary>
    /// The five counters are passed by reference, so anything the renderer writes lands directly in
    /// the caller's variables.
    /// </summary>
    public virtual void GetStatistics(int ChartID, ref int totalpoints, ref int lastdrawncount, ref int totalchunks, ref int lastchunkcount, ref int laststride)
    {
      this.m_Renderer->GetStatistics(ChartID, ref totalpoints, ref lastdrawncount, ref totalchunks, ref lastchunkcount, ref laststride);
    }

    public virtual void GetLineData(int chartID, uint p, ref List<Point> points)
    {
      this.m_Renderer->GetLineData(chartID, p, ref points);
    }

    public virtual void ClearData(int ChartID, uint id)
    {
      this.m_Renderer->ClearData(ChartID, id);
    }

    public virtual void SetBufferSize(int ChartID, uint buffersize)
    {
      this.m_Renderer->SetBufferSize(ChartID, buffersize);
    }

    public virtual float GetValueAt(int ChartID, uint id, float position)
    {
      return this.m_Renderer->GetValueAt(ChartID, id, position);
    }

    public virtual void SetBackgroundColor(int chartID, int r, int g, int b)
    {
      this.m_Renderer->SetBackgroundColor(chartID, r, g, b);
    }

    public virtual void SetMeasurePoints(int chartID, [MarshalAs(UnmanagedType.U1)] bool enable)
    {
      this.m_Renderer->SetMeasurePoints(chartID, enable);
    }

    /// <summary>
    /// Only the disposing path frees the renderer; a call with false leaves it alive.
    /// </summary>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
        this.DestroyRenderer();
    }

    public void Dispose()
    {
      // Runs the disposing path and then suppresses finalization, leaving the renderer destroyed
      // and m_Renderer null.
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
