namespace Utils.Core.GUI.Trending.Data
{
    /// <summary>
    /// Raised with the tick range the buffer holds now (seconds), null when it is empty.
    /// </summary>
    public delegate void BufferRangeChangedEvent(double? min, double? max);

    /// <summary>
    /// The points a renderer keeps of a collection's sources.
    /// </summary>
    public interface IDataSourceBuffer
    {
        event BufferRangeChangedEvent lenghtOrPositionChanged;

        /// <summary>
        /// True when the buffer keeps appending points beyond the visible area.
        /// </summary>
        bool AllowDataAppendOverVisibleArea { get; }
        double? MinTickBuffer { get; }
        double? MaxTickBuffer { get; }

        /// <summary>
        /// Fetches the points between two times (seconds); false when nothing could be fetched.
        /// </summary>
        bool InitFetch(double from, double to);

        void ClearSignalPointData();
    }
}
