/*
 * Shows a chart drawn by a native Direct3D renderer through a D3DImage used as the panel
 * background, with an overlay drawn on top in OnRender. One renderer object is loaded once and
 * shared by all panels, each addressing its own chart by chartID. A 75 ms data timer moves new
 * points from each Line's buffer into the renderer and autoscrolls the X axis. The Rendering
 * handler, throttled to about every 75 ms, syncs the line list, pushes colours, visibility and
 * axis limits, and renders into the back buffer; both run while holding lineDataMutex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Diagnostics;
using Microsoft.Win32;
using System.Threading;

namespace Monitor
{
    class MonitorPanelD3D : Panel, IRenderer
    {
        /// <summary>
        /// Turns a failing HRESULT into the matching .NET exception.
        /// </summary>
        public static class HRESULT
        {
            [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
            public static void Check(int hr)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }

        #region Private Fields
        /// <summary>
        /// Shared by every panel; loaded by the first constructor and reset to null if
        /// initialisation fails, after which every method that checks it returns early.
        /// </summary>
        private static ID3DImageSurface dxRenderer = null;

        private static int chartCount = 0;

        private D3DImage d3dImage;

        /// <summary>
        /// The field initialiser gives each panel a distinct ID, starting at 0.
        /// </summary>
        private int chartID = chartCount++;

        private Size canvasSize;

        private DispatcherTimer dataTimer;

        private DispatcherTimer statsTimer;

        private Monitor monitor;

        private MonitorPanelOverlay overlay;

        private TimeSpan lastRender = new TimeSpan();

        /// <summary>
        /// Zero means no size has been set; otherwise it is reapplied to each line registered
        /// later.
        /// </summary>
        private uint pointBufferSize = 0;

        /// <summary>
        /// Lines already registered with the renderer, keyed by LineID, compared against
        /// monitor.Lines to find additions and removals.
        /// </summary>
        private Dictionary<int, Line> currentLines;

        private bool linesChanged = false;

        private bool printStats = false;

        private long lastResize = Environment.TickCount;

        Mutex lineDataMutex = new Mutex();

        Stopwatch sw = new Stopwatch();
        #endregion

        #region Public Methods

        public MonitorPanelD3D(Monitor monitor)
        {
            this.Focusable = true;
            this.monitor = monitor;
            this.SizeChanged += MonitorPanelD3D_SizeChanged;

            if(dxRenderer == null)
            {
                dxRenderer = RendererDLLLoader.LoadDll();
            }

            if (dxRenderer == null)
            {
                throw new FileNotFoundException();
            }

            d3dImage = new D3DImage();
            this.Background = new ImageBrush(d3dImage);

            currentLines = new Dictionary<int, Line>();

            // Initialize returning zero means the renderer could not start; the shared renderer is
            // dropped and this panel attaches neither the render handler nor the data timer.
            if (dxRenderer.Initialize(chartID) == IntPtr.Zero)
            {
                MessageBox.Show(Application.Current.MainWindow, "Failed to initialize monitoring control." +
                    Environment.NewLine + "Monitoring requires Direct3D acceleration.",
                    Application.Current.MainWindow.Title,
                    MessageBoxButton.OK);

                dxRenderer = null;
                return;
            }
            CompositionTarget.Rendering += CompositionTarget_Rendering;

            dataTimer = new DispatcherTimer(DispatcherPriority.Render);
            dataTimer.Tick += dataTimer_Tick;
            // Data is pulled from the lines every 75 ms at render priority.
            dataTimer.Interval = new TimeSpan(0, 0, 0, 0, 75);
            dataTimer.Start();
        }

        private void MonitorPanelD3D_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            lastResize = Environment.TickCount;
        }


        #endregion

        #region Timer Delegates     
        void dataTimer_Tick(object sender, EventArgs e)
        {
            if (dxRenderer == null)
                return;

            lineDataMutex.WaitOne();
            // Syncing the line list first registers new lines with the renderer before their
            // points are appended.
            UpdateLineChanges();

            // Ends up holding the X of the last point appended from any line, or 0 if no points
            // arrived.
            float point = 0;
            //Add new data
            foreach (Line l in monitor.Lines)
            {
                // Each buffer is locked, copied point by point into the renderer, then emptied and
                // unlocked by ReleaseBuffer.
                List<Point> data = l.GetBufferLocked();
                for (int i = 0; i < data.Count; i++)
                {
                    Point p = data[i];
                    point = (float)p.X;
                    dxRenderer.AppendPoint(chartID, (uint)l.LineID, point, (float)data[i].Y);
                }
                l.ReleaseBuffer();
            }

            //Autoscrolling
            if (monitor.EnableAutoscroll && point > monitor.XAxis.Max)
            {
                // When the newest X passes the right limit, the window slides to end at it with
                // unchanged width: 0 to 100 with a point at 130 becomes 30 to 130.
                double range = monitor.XAxis.Max - monitor.XAxis.Min;
                monitor.XAxis.Max = point;
                monitor.XAxis.Min = monitor.XAxis.Max - range;
            }

            lineDataMutex.ReleaseMutex();
        }

        void statsTimer_Tick(object sender, EventArgs e)
        {
            printStats = true;
        }

        void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            RenderingEventArgs renderingArgs = (RenderingEventArgs)e;

            double ms = renderingArgs.RenderingTime.TotalMilliseconds;
            double lastRenderMS = lastRender.TotalMilliseconds;

            // Skips frames until at least 75 ms of rendering time have passed since the last drawn
            // frame.
            if (ms < lastRenderMS + 75)
            {
                return;
            }
            if (dxRenderer == null)
                return;
            lineDataMutex.WaitOne();

            if (printStats)
            {
                sw.Start();
            }

            // The canvas size follows the panel only once 500 ms have passed since the last
            // resize, so a resize in progress keeps the previous back buffer size.
            if (Environment.TickCount > lastResize + 500)
            {
                canvasSize = new Size(this.ActualWidth, this.ActualHeight);
            }

            if (d3dImage.IsFrontBufferAvailable && lastRender != renderingArgs.RenderingTime)
            {
                IntPtr backBuffer = IntPtr.Zero;

                dxRenderer.SetBackgroundColor(chartID, monitor.BackgroundColor.R, monitor.BackgroundColor.G, monitor.BackgroundColor.B);

                // The renderer returns the surface for this chart at the requested size; zero
                // means none, and the frame is skipped without updating lastRender.
                backBuffer = dxRenderer.GetBackBuffer(chartID, (int)canvasSize.Width, (int)canvasSize.Height);


                if (backBuffer != IntPtr.Zero)
                {
                    // Lock is held while the line list and data are updated and the frame renders.
                    // If SetBackBuffer throws, the Unlock below still runs.
                    d3dImage.Lock();

                    // Update line changes if lines were added or removed
                    if (linesChanged)
                    {
                        UpdateLineChanges();
                        linesChanged = false;
                    }

                    // Line properties and X limits are pushed every frame, so colour, visibility
                    // and limit changes show on the next render.
                    UpdateLineData();

                    dxRenderer.SetMeasurePoints(chartID, monitor.EnableMeasurePoints);

                    try
                    {
                        d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, backBuffer);
                        dxRenderer.Render(chartID);
                        // Marks the whole image dirty so WPF recomposes it.
                        d3dImage.AddDirtyRect(new Int32Rect(0, 0, d3dImage.PixelWidth, d3dImage.PixelHeight));
                    }
                    catch (ArgumentException)
                    {
                        //Bad window size i.e. 0
                    }
                    finally
                    {
                        d3dImage.Unlock();
                    }
                    // lastRender advances only when a back buffer was obtained.
                    lastRender = renderingArgs.RenderingTime;
                }
            }
            lineDataMutex.ReleaseMutex();
        }
        #endregion

        #region Protected Methods

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }

        /// <summary>
        /// Expects SetOverlay to have been called before the first render, since the overlay is
        /// drawn unconditionally.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            overlay.Draw(dc);
        }

        #endregion

        #region Private Methods

        void UpdateLineChanges()
        {
            if (dxRenderer == null)
                return;

            //Add lines that have been added
            foreach (Line l in monitor.Lines)
            {
                if (!currentLines.ContainsKey(l.LineID))
                {
                    dxRenderer.AddLine(chartID, (uint)l.LineID);
                    currentLines.Add(l.LineID, l);
                    if (pointBufferSize != 0)
                        dxRenderer.SetBufferSize(chartID, pointBufferSize);
                }
            }

            //Remove lines that do no longer exist
            List<int> removed = new List<int>();
            foreach (Line l in currentLines.Values)
            {
                if (!monitor.Lines.Contains(l))
                {
                    dxRenderer.RemoveLine(chartID, (uint)l.LineID);
                    removed.Add(l.LineID);
                }
            }

            // Removal waits until after the loop because changing the dictionary while enumerating
            // its values would throw.
            for (int i = 0; i < removed.Count; i++)
                currentLines.Remove(removed[i]);
        }

        void UpdateLineData()
        {
            if (dxRenderer == null)
                return;


            foreach (Line l in monitor.Lines)
            {
                if (l.IsDataClearRequested())
                {
                    dxRenderer.ClearData(chartID, (uint)l.LineID);
                    l.DataClearDone();
                }
                Color ac = l.Color;
                // Each axis is padded by 2 percent of its range on both sides: limits 0 and 100
                // are sent as -2 and 102. The colour is packed as 0xAARRGGBB with alpha in the top
                // byte.
                double axisBorderSpacing = Math.Abs(l.Axis.Max - l.Axis.Min) * 0.02;
                dxRenderer.SetLineProperties(chartID, (uint)l.LineID, l.Visible, (float)l.Axis.Min - (float)axisBorderSpacing,
                    (float)l.Axis.Max + (float)axisBorderSpacing, (uint)(((uint)ac.A << 24) | ((uint)ac.R << 16) | ((uint)ac.G << 8) | (uint)ac.B));
            }

            dxRenderer.SetChartProperties(chartID, (float)monitor.XAxis.Min, (float)monitor.XAxis.Max);
        }

        #endregion

        #region IRenderer methods

        public FrameworkElement GetFrameworkElement()
        {
            return this;
        }

        public void SetMonitor(Monitor monitor)
        {
            this.monitor = monitor;
        }

        public void SetOverlay(MonitorPanelOverlay mpo)
        {
            this.overlay = mpo;
        }

        public void LinesChanged()
        {
            linesChanged = true;
        }

        public double GetValueAt(Line line, double position)
        {
            // -1.0 is returned when no renderer is loaded.
            if (dxRenderer == null)
                return -1.0;

            return dxRenderer.GetValueAt(chartID, (uint)line.LineID, (float)position);
        }

        public void Invalidate()
        {
            this.InvalidateVisual();
        }

        public List<Point> GetLineData(Line line)
        {
            if (dxRenderer == null)
                return new List<Point>();

            List<Point> points = new List<Point>();
            // The renderer fills the list passed by reference with the line's stored points.
            dxRenderer.GetLineData(chartID, (uint)line.LineID, ref points);
            return points;
        }

        public void SetBufferSize(long points)
        {
            if (dxRenderer == null)
                return;

            // Stored so lines registered later get the same size; the long is narrowed to uint.
            pointBufferSize = (uint)points;
            dxRenderer.SetBufferSize(chartID, (uint)points);
        }

        #endregion
    }
}
