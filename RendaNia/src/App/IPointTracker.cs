/*
 * Declares a contract to set and read a WPF anchor Point, plus an anchored flag.
 */
namespace App
{
    using System.Windows;

    public interface IPointTracker
    {
        bool IsAnchored { get; }

        void SetAnchor(Point point);

        Point GetAnchor();
    }
}
