namespace RendaNia.Diagramming.Connectors
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Connector drawn with right angles. SourceOffset moves the middle segment away from the
    /// half-way point, so that lines from one shape do not overlap; DestinationOffset moves the
    /// end along the destination's edge.
    /// </summary>
    public class OrthogonalConnector : ShapeConnectorBase
    {
        private double m_sourceOffset;
        private double m_destinationOffset;

        public OrthogonalConnector(BasicShape source, BasicShape destination, double sourceOffset, double destinationOffset)
            : base(source, destination)
        {
            m_sourceOffset = sourceOffset;
            m_destinationOffset = destinationOffset;
        }

        protected override Geometry CreateGeometry()
        {
            Point start = Start;
            Point end = End;
            Point first;
            Point second;

            if (Horizontal)
            {
                end.Y += m_destinationOffset;
                double middle = (start.X + end.X) / 2 + m_sourceOffset;
                first = new Point(middle, start.Y);
                second = new Point(middle, end.Y);
            }
            else
            {
                end.X += m_destinationOffset;
                double middle = (start.Y + end.Y) / 2 + m_sourceOffset;
                first = new Point(start.X, middle);
                second = new Point(end.X, middle);
            }

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(start, false, false);
                context.PolyLineTo(new Point[] { first, second, end }, true, false);
            }
            geometry.Freeze();
            return geometry;
        }
    }
}
