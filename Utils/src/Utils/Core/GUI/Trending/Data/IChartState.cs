using System.ComponentModel;

namespace Utils.Core.GUI.Trending.Data
{
    /// <summary>
    /// The visible area and range of a chart, in seconds.
    /// </summary>
    public interface IChartState : INotifyPropertyChanged
    {
        double ViewAreaXmin { get; set; }
        double ViewAreaxMax { get; set; }
        double ViewAreaWidth { get; }
        double MinTick { get; }
        double MaxTick { get; }
        bool AutoScroll { get; set; }
    }
}
