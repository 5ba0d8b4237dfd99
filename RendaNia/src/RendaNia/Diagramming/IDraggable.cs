/*
 * Lets an implementer report whether it can be dragged, and have its position read and set as a
 * Point.
 */
namespace RendaNia.Diagramming
{
    using System.Windows;

    public interface IDraggable
    {
        bool CanDrag { get;}
        void SetPosition(Point value);
        Point GetPosition();

    }
}
