/*
 * Names the five positions a ruler can take: the four edges and the center.
 */
using System.Windows;
using System.Windows.Controls;
using MultiMonitor.Overlay;

namespace MultiMonitor.Overlay
{
    public enum RulerType
    { Left, Right, Top, Bottom, Center }

}
