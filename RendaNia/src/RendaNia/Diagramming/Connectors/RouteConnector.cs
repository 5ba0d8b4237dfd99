namespace RendaNia.Diagramming.Connectors
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Straight connector for a route that the user draws from one shape to another; it is
    /// dashed when asked to, so it stands out from the fixed lines of the diagram.
    /// </summary>
    public class RouteConnector : ShapeConnectorBase
    {
        public RouteConnector(BasicShape source, BasicShape destination, bool dashed)
            : base(source, destination)
        {
            if (dashed)
            {
                StrokeDashArray = new DoubleCollection(new double[] { 4, 2 });
            }
        }

        protected override Geometry CreateGeometry()
        {
            LineGeometry geometry = new LineGeometry(Start, End);
            geometry.Freeze();
            return geometry;
        }
    }
}
