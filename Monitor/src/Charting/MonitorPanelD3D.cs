using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Utils.Core.IO.Monitoring;
using Application = System.Windows.Application;

namespace Charting
{
    /// <summary>
    /// Monitor panel hosted on a D3D image surface render target.
    /// </summary>
    internal class MonitorPanelD3D : Panel, IChartView
    {
        #region Fields

        /// <summary>
        /// D3D image surface host used to initialize the host window.
        /// </summary>
        private static Monitor.ID3DImageSurface _d3DImageSurface;

        /// <summary>
        /// Local shared pool of monitor IDs.
        /// </summary>
        private static int _sharedMonitorPoolId = 0;

        /// <summary>
        /// Local copy of the shared monitor ID.
        /// </summary>
        private int _monitorId = 0;

        /// <summary>
        /// Brush used to paint the D3D image.
        /// </summary>
        private D3DImage _paintBrush;

        private Size _displayAreaSize = new Size();

        /// <summary>
        /// Timer used to update the monitor, click or scroll data.
        /// </summary>
        private DispatcherTimer _dataTimer;

        /// <summary>
        /// Timer used in debugging to render at least that many times per second.
        /// </summary>
        private DispatcherTimer _statsTimer;

        /// <summary>
        /// Pointer to the current entity being drawn.
        /// </summary>
        private Monitor.Monitor _monitorEntity;

        /// <summary>
        /// Renderer to draw overlay objects such as axes, labels, etc.
        /// </summary>
        private RulerCanvas _textRenderer;

        /// <summary>
        /// Time of the last rendering pass.
        /// </summary>
        private TimeSpan _lastRenderingTime = new TimeSpan(0);

        /// <summary>
        /// Current milliseconds of last render pass.
        /// </summary>
        private long _lastRenderTickCount = 0;

        private uint _bufferSize = 0;

        private System.Threading.Mutex _renderMutex;

        private Dictionary<int, DataSeries> _lineIDTable = null;
        private bool _refreshChart = false;

        private bool _statsLock;
        private Stopwatch _renderSW;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="monitorEntity">Root entity that contains this panel.</param>
        public MonitorPanelD3D(Monitor.Monitor monitorEntity)
        {
            _monitorId = _sharedMonitorPoolId++;
            _lastRenderTickCount = Environment.TickCount;
            _renderMutex = new System.Threading.Mutex();
            _renderSW = new Stopwatch();
#if DEBUG
            this.Focusable = true;
#else
            Focusable = false;
#endif
            _monitorEntity = monitorEntity;
            this.SizeChanged += new SizeChangedEventHandler(MonitorPanelD3D_SizeChanged);
            if (_d3DImageSurface == null)
            {
                _d3DImageSurface = SurfaceFactory.Create();
            }

            if (_d3DImageSurface == null)
                throw new FileNotFoundException();

            _paintBrush = new D3DImage();
            Background = new ImageBrush(_paintBrush);

            _lineIDTable = new Dictionary<int, DataSeries>();

            if (_d3DImageSurface.Initialize(_monitorId) == IntPtr.Zero)
            {
                MessageBoxResult res = MessageBox.Show(Application.Current.MainWindow, "Failed to initialize image surface." + Environment.NewLine + "Direct3D Graphics rendering will be disabled. No images will be shown.", Application.Current.MainWindow.Title, MessageBoxButton.OK);
                _d3DImageSurface = null;
                return;
            }

            CompositionTarget.Rendering += CompositionTarget_Rendering;
            _dataTimer = new DispatcherTimer((DispatcherPriority)ResourceReader.ReadInt32(1712));
            _dataTimer.Tick += new EventHandler(dataTimer_Tick);
            _dataTimer.Interval = new TimeSpan(0, 0, 0, 0, 30);
            _dataTimer.Start();
        }

        static MonitorPanelD3D()
        {
        }

        #region Events

        /// <summary>
        /// Detach event binding belonging to object being recycled.
        /// </summary>
        public void Detach()
        {
            //detach events
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            if (_dataTimer != null)
            {
                _dataTimer.Stop();
                _dataTimer.Tick -= new EventHandler(dataTimer_Tick);
            }
        }

        private void MonitorPanelD3D_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _lastRenderTickCount = Environment.TickCount;
        }

        /// <summary>
        /// Append new data points to the surface.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataTimer_Tick(object sender, EventArgs e)
        {
            if (_d3DImageSurface == null)
                return;

            bool renderBufferAvailable = _renderMutex.WaitOne();

            RefreshChart();
            float lastValue = ResourceReader.ReadSingle(1616);
            foreach (DataSeries chartWindow in _monitorEntity.Lines)
            {
                List<Point> points = chartWindow.LockPoints();
                for (int point = 0; point < points.Count; point += 1)
                {
                    lastValue = (float)points[point].X;
                    _d3DImageSurface.AppendPoint(_monitorId, (uint)chartWindow.LineID, lastValue, (float)points[point].Y);
                }
                chartWindow.UnlockAndClear();
            }

            if (_monitorEntity.EnableAutoscroll)
            {
                if (lastValue > _monitorEntity.XAxis.DisplayMaximum)
                {
                    double range = _monitorEntity.XAxis.DisplayMaximum - _monitorEntity.XAxis.DisplayMinimum;
                    _monitorEntity.XAxis.DisplayMaximum = lastValue;
                    _monitorEntity.XAxis.DisplayMinimum = _monitorEntity.XAxis.DisplayMaximum - range;
                }
            }
            _renderMutex.ReleaseMutex();
        }

        private void statsTimer_Tick(object sender, EventArgs e)
        {
            _statsLock = ResourceReader.ReadInt32(1628) != 0;
        }

        /// <summary>
        /// Update visuals, create bitmaps, and draw to the back buffer.
        /// </summary>
        public void Attach()
        {
            bool waiting = _renderMutex.WaitOne();
            _displayAreaSize = new Size(ActualWidth, ActualHeight);
            if (_paintBrush.IsFrontBufferAvailable)
            {
                RenderFrame();
            }
            _renderMutex.ReleaseMutex();
        }

        private void RenderFrame()
        {
            IntPtr pSurface = IntPtr.Zero;
            _d3DImageSurface.SetBackgroundColor(_monitorId, _monitorEntity.BackgroundColor.R, _monitorEntity.BackgroundColor.G, _monitorEntity.BackgroundColor.B);
            pSurface = _d3DImageSurface.GetBackBuffer(_monitorId, (int)_displayAreaSize.Width, (int)_displayAreaSize.Height);
            if (pSurface != IntPtr.Zero)
            {
                _paintBrush.Lock();
                try
                {
                    if (_refreshChart)
                    {
                       RefreshChart();
                        _refreshChart = false;
                    }
                    UpdateLineProperties();
                    _d3DImageSurface.SetMeasurePoints(_monitorId, _monitorEntity.EnableMeasurePoints);
                    _paintBrush.SetBackBuffer(D3DResourceType.IDirect3DSurface9, pSurface);
                    bool retVal = _d3DImageSurface.Render(_monitorId);
                    _paintBrush.AddDirtyRect(new Int32Rect(0, 0, _paintBrush.PixelWidth, _paintBrush.PixelHeight));
                }
                catch (ArgumentException)
                {
                    return;
                }
                finally
                {
                    _paintBrush.Unlock();
                }
            }
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            RenderingEventArgs args = (RenderingEventArgs)e;
            if (args.RenderingTime.TotalMilliseconds < _lastRenderingTime.TotalMilliseconds + ResourceReader.ReadDouble(1648))
                return;
            if (_d3DImageSurface == null)
                return;

            bool renderBufferAvailable = _renderMutex.WaitOne();

            if (_statsLock)
                _renderSW.Start();

            const int resizeDelayMS = 150;
            if (Environment.TickCount > (_lastRenderTickCount + resizeDelayMS))
            {
                _displayAreaSize = new Size(ActualWidth, ActualHeight);
            }

            if (_paintBrush.IsFrontBufferAvailable)
            {
                if (_lastRenderingTime != args.RenderingTime)
                {
                    RenderFrame();
                    _lastRenderingTime = args.RenderingTime;
                }
            }
            _renderMutex.ReleaseMutex();
        }
        #endregion

        #region Rendering
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            _textRenderer.Render(dc);
        }

        private void RefreshChart()
        {
            if (_d3DImageSurface == null)
                return;

            foreach (DataSeries chartWindow in _monitorEntity.Lines)
            {
                if (!_lineIDTable.ContainsKey(chartWindow.LineID))
                {
                    _d3DImageSurface.AddLine(_monitorId, (uint)chartWindow.LineID);
                    _lineIDTable.Add(chartWindow.LineID, chartWindow);
                    if (_bufferSize != 0)
                    {
                        _d3DImageSurface.SetBufferSize(_monitorId, _bufferSize);
                    }
                }
            }
            //update list of data sets
            List<int> removeList = new List<int>();
            foreach (DataSeries chartWindow in _lineIDTable.Values)
            {
                if (!_monitorEntity.Lines.Contains(chartWindow))
                {
                    _d3DImageSurface.RemoveLine(_monitorId, (uint)chartWindow.LineID);
                    removeList.Add(chartWindow.LineID);
                }
            }
            for (int rem = 0; rem < removeList.Count; rem += 1)
            {
                _lineIDTable.Remove(removeList[rem]);
            }
            _monitorEntity.ApplyMaxDataBuffer();
        }

        private void UpdateLineProperties()
        {
            if (_d3DImageSurface == null)
                return;

            foreach (DataSeries cw in _monitorEntity.Lines)
            {
                if (cw.HasPendingRedraw())
                {
                    _d3DImageSurface.ClearData(_monitorId, (uint)cw.LineID);
                    cw.SetRedrawPending();
                }

                Color col = cw.LineColor;
                double padding = Math.Abs(cw.Chart.DisplayMaximum - cw.Chart.DisplayMinimum) * ResourceReader.ReadDouble(1668);
                _d3DImageSurface.SetLineProperties(_monitorId, (uint)cw.LineID, cw.Visible, (float)cw.Chart.DisplayMinimum - (float)padding, (float)cw.Chart.DisplayMaximum + (float)padding, (((((uint)col.A << 24) | ((uint)col.R << 16)) | ((uint)col.G << 8)) | ((uint)col.B)));
            }
            _d3DImageSurface.SetChartProperties(_monitorId, (float)_monitorEntity.XAxis.DisplayMinimum, (float)_monitorEntity.XAxis.DisplayMaximum);
        }

        public static class ComErrorHelper
        {
            [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
            public static void ThrowIfFailed(int hr)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
        #endregion

        #region IChartView Members

        public FrameworkElement AsElement()
        {
            return this;
        }

        public void SetMonitor(Monitor.Monitor monitor)
        {
            _monitorEntity = monitor;
        }

        public void ApplySettings(RulerCanvas rulerCanvas)
        {
            _textRenderer = rulerCanvas;
        }

        public void RequestClear()
        {
            _refreshChart = true;
        }

        public double GetValueAt(DataSeries chartwindow, double xValue)
        {
            if (_d3DImageSurface == null)
                return Double.NaN;
            return (double)_d3DImageSurface.GetValueAt(_monitorId, (uint)chartwindow.LineID, (float)xValue);
        }

        public void ResetView()
        {
            this.InvalidateVisual();
        }

        public List<Point> GetLinePoints(DataSeries chartwindow)
        {
            if (_d3DImageSurface == null)
                return new List<Point>();

            List<Point> ret = new List<Point>();
            _d3DImageSurface.GetLineData(_monitorId, (uint)chartwindow.LineID, ref ret);
            return ret;
        }

        public void SetTickInterval(long bufferSize)
        {
            if (_d3DImageSurface == null)
                return;

            _bufferSize = (uint)bufferSize;
            _d3DImageSurface.SetBufferSize(_monitorId, (uint)bufferSize);
        }

        #endregion
    }
}
