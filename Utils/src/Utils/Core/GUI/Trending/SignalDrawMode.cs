namespace Utils.Core.GUI.Trending
{
    /// <summary>
    /// How the points of a signal are joined.
    /// </summary>
    public enum SignalDrawMode
    {
        Automatic,
        Linear,
        Steps
    }
}
