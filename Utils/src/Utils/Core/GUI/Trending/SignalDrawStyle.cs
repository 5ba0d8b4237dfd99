namespace Utils.Core.GUI.Trending
{
    /// <summary>
    /// Marks drawn on a signal's line.
    /// </summary>
    public enum SignalDrawStyle
    {
        None,
        MeasurementPoints
    }
}
