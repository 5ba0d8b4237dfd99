namespace RendaNia.Diagramming
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using RendaNia.Diagramming.Connectors;

    /// <summary>
    /// Lays shapes and the connectors between them out on a canvas.
    /// </summary>
    public class DiagramDesigner
    {
        private Canvas m_diagramSurface;

        public DiagramDesigner(Canvas diagramSurface)
        {
            m_diagramSurface = diagramSurface;
        }

        public Canvas DiagramSurface
        {
            get { return m_diagramSurface; }
        }

        public void AddShape(BasicShape shape)
        {
            if (!m_diagramSurface.Children.Contains(shape))
            {
                m_diagramSurface.Children.Add(shape);
            }
        }

        /// <summary>
        /// Connector with right angles from source to destination; see OrthogonalConnector for
        /// the offsets. A null destination offset counts as 0.
        /// </summary>
        public ShapeConnectorBase CreateConnection(BasicShape source, BasicShape destination, double sourceOffset, double? destinationOffset)
        {
            return new OrthogonalConnector(source, destination, sourceOffset, destinationOffset ?? 0);
        }

        /// <summary>
        /// Straight connector for a route from source to destination.
        /// </summary>
        public ShapeConnectorBase CreateConnection(BasicShape source, BasicShape destination, bool dashed)
        {
            return new RouteConnector(source, destination, dashed);
        }

        /// <summary>
        /// Shows the connector; adding it again does nothing.
        /// </summary>
        public void AddConnection(ShapeConnectorBase connection)
        {
            if (connection != null && !m_diagramSurface.Children.Contains(connection))
            {
                m_diagramSurface.Children.Add(connection);
            }
        }

        /// <summary>
        /// Hides the connector; a connector not shown, or null, is ignored.
        /// </summary>
        public void RemoveConnection(ShapeConnectorBase connection)
        {
            if (connection != null)
            {
                m_diagramSurface.Children.Remove(connection);
            }
        }

        /// <summary>
        /// While one shape is edited (enable false) the other shapes are disabled; enable true
        /// makes them all usable again.
        /// </summary>
        public void Editing(BasicShape shape, bool enable)
        {
            foreach (UIElement element in m_diagramSurface.Children)
            {
                BasicShape other = element as BasicShape;
                if (other != null && other != shape)
                {
                    other.IsEnabled = enable;
                }
            }
        }

        /// <summary>
        /// Renders the canvas and cuts it into pieces of sectionSize (the whole canvas when that is
        /// empty), each scaled down to fit maxSize, in reading order.
        /// </summary>
        public List<Image> GetCanvasAsImages(Size sectionSize, Size maxSize)
        {
            List<Image> images = new List<Image>();

            double width = double.IsNaN(m_diagramSurface.Width) ? m_diagramSurface.ActualWidth : m_diagramSurface.Width;
            double height = double.IsNaN(m_diagramSurface.Height) ? m_diagramSurface.ActualHeight : m_diagramSurface.Height;
            if (width < 1 || height < 1)
            {
                return images;
            }

            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(m_diagramSurface);

            double sectionWidth = (sectionSize.Width >= 1) ? sectionSize.Width : width;
            double sectionHeight = (sectionSize.Height >= 1) ? sectionSize.Height : height;

            for (double y = 0; y < bitmap.PixelHeight; y += sectionHeight)
            {
                for (double x = 0; x < bitmap.PixelWidth; x += sectionWidth)
                {
                    int w = (int)Math.Min(Math.Ceiling(sectionWidth), bitmap.PixelWidth - (int)x);
                    int h = (int)Math.Min(Math.Ceiling(sectionHeight), bitmap.PixelHeight - (int)y);
                    if (w < 1 || h < 1)
                    {
                        continue;
                    }

                    CroppedBitmap piece = new CroppedBitmap(bitmap, new Int32Rect((int)x, (int)y, w, h));
                    double scale = 1;
                    if (maxSize.Width > 0 && maxSize.Height > 0)
                    {
                        scale = Math.Min(1, Math.Min(maxSize.Width / w, maxSize.Height / h));
                    }

                    Image image = new Image();
                    image.Source = piece;
                    image.Stretch = Stretch.Uniform;
                    image.Width = w * scale;
                    image.Height = h * scale;
                    images.Add(image);
                }
            }

            return images;
        }
    }
}
