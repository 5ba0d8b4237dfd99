namespace Utils.Core.GUI.Trending
{
    /// <summary>
    /// Kind of data a point source delivers.
    /// </summary>
    public enum PointDataSourceType
    {
        Trend,
        Alarm,
        Realtime,
        Digital,
        Distance,
        DCT
    }
}
