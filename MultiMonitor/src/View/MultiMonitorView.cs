using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MultiMonitor
{
    /// <summary>
    /// The chart of a multi-monitoring view (DataContext: MultiMonitorVM): the renderer's surface
    /// (its Image) over the whole area.
    /// </summary>
    public class MultiMonitorView : UserControl
    {
        public MultiMonitorView()
        {
            Image surface = new Image { Stretch = System.Windows.Media.Stretch.Fill };
            surface.SetBinding(Image.SourceProperty, new Binding("Renderer.Image"));
            Content = new Border { Child = surface, Background = System.Windows.Media.Brushes.White };
        }
    }
}
