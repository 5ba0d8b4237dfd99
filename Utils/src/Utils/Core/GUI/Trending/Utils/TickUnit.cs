namespace Utils.Core.GUI.Trending.Utils
{
    /// <summary>
    /// Length of one tick of a point source. Callers compare the values, so the members run from the
    /// shortest unit to the longest.
    /// </summary>
    public enum TickUnit
    {
        /// <summary>100 ns, as DateTime ticks.</summary>
        Ticks,
        /// <summary>1 microsecond.</summary>
        Usec,
        /// <summary>1 millisecond, one drive cycle.</summary>
        CYCLE,
        /// <summary>10 milliseconds.</summary>
        HunderdSecond,
        SECOND,
        Day
    }
}
