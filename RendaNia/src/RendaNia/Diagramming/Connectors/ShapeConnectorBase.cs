namespace RendaNia.Diagramming.Connectors
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// Line between two shapes on the designer's canvas. It leaves the source on the side that
    /// faces the destination and reaches the destination on the opposite side; the line follows
    /// the shapes when they move or change size.
    /// </summary>
    public abstract class ShapeConnectorBase : Shape
    {
        private BasicShape m_source;
        private BasicShape m_destination;
        private Point m_start;
        private Point m_end;
        private bool m_horizontal;

        protected ShapeConnectorBase(BasicShape source, BasicShape destination)
        {
            m_source = source;
            m_destination = destination;
            Stroke = Brushes.Black;
            StrokeThickness = 1;
            IsHitTestVisible = false;

            m_source.LayoutUpdated += new EventHandler(Shape_LayoutUpdated);
            m_destination.LayoutUpdated += new EventHandler(Shape_LayoutUpdated);
            UpdateEnds();
        }

        public BasicShape Source
        {
            get { return m_source; }
        }

        public BasicShape Destination
        {
            get { return m_destination; }
        }

        /// <summary>
        /// Start of the line on the source's edge, in canvas coordinates.
        /// </summary>
        protected Point Start
        {
            get { return m_start; }
        }

        /// <summary>
        /// End of the line on the destination's edge, in canvas coordinates.
        /// </summary>
        protected Point End
        {
            get { return m_end; }
        }

        /// <summary>
        /// True when the shapes lie side by side, false when one is above the other.
        /// </summary>
        protected bool Horizontal
        {
            get { return m_horizontal; }
        }

        /// <summary>
        /// Line from Start to End.
        /// </summary>
        protected abstract Geometry CreateGeometry();

        protected override Geometry DefiningGeometry
        {
            get { return CreateGeometry(); }
        }

        private void Shape_LayoutUpdated(object sender, EventArgs e)
        {
            if (UpdateEnds())
            {
                InvalidateMeasure();
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Works out the ends from the shapes' places; returns true when they moved.
        /// </summary>
        private bool UpdateEnds()
        {
            Rect s = new Rect(m_source.GetPosition(), m_source.GetSize());
            Rect d = new Rect(m_destination.GetPosition(), m_destination.GetSize());
            Point start;
            Point end;
            bool horizontal = true;

            if (d.Left >= s.Right)
            {
                start = new Point(s.Right, s.Top + s.Height / 2);
                end = new Point(d.Left, d.Top + d.Height / 2);
            }
            else if (d.Right <= s.Left)
            {
                start = new Point(s.Left, s.Top + s.Height / 2);
                end = new Point(d.Right, d.Top + d.Height / 2);
            }
            else if (d.Top >= s.Bottom)
            {
                horizontal = false;
                start = new Point(s.Left + s.Width / 2, s.Bottom);
                end = new Point(d.Left + d.Width / 2, d.Top);
            }
            else
            {
                horizontal = false;
                start = new Point(s.Left + s.Width / 2, s.Top);
                end = new Point(d.Left + d.Width / 2, d.Bottom);
            }

            bool changed = start != m_start || end != m_end || horizontal != m_horizontal;
            m_start = start;
            m_end = end;
            m_horizontal = horizontal;
            return changed;
        }
    }
}
