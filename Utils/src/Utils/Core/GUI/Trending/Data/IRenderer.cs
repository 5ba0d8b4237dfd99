using Callbacks;

namespace Utils.Core.GUI.Trending.Data
{
    /// <summary>
    /// Draws the signals of a point source collection.
    /// </summary>
    public interface IRenderer
    {
        /// <summary>
        /// The points the renderer keeps of the sources.
        /// </summary>
        IDataSourceBuffer Buffer { get; }

        SignalDrawStyle DrawStyle { get; set; }

        SignalDrawMode DrawMode { get; set; }

        /// <summary>
        /// True when each signal's symbol is drawn along its curve.
        /// </summary>
        bool DisplaySymbolsForSignals { get; set; }

        bool ChangeDataSource(IPointDataSourceCollection collection);

        /// <summary>
        /// The signal's value at a vertical position of the view.
        /// </summary>
        double GetYvalue(double position, SignalContext signal);
    }
}
