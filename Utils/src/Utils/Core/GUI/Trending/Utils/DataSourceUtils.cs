using System;

namespace Utils.Core.GUI.Trending.Utils
{
    /// <summary>
    /// Converts between ticks of a point source and seconds.
    /// </summary>
    public static class DataSourceUtils
    {
        public static double SecondsPerTick(TickUnit unit)
        {
            switch (unit)
            {
                case TickUnit.Ticks:
                    return 1.0 / TimeSpan.TicksPerSecond;
                case TickUnit.Usec:
                    return 1e-6;
                case TickUnit.CYCLE:
                    return 1e-3;
                case TickUnit.HunderdSecond:
                    return 1e-2;
                case TickUnit.SECOND:
                    return 1.0;
                case TickUnit.Day:
                    return 86400.0;
                default:
                    throw new ArgumentOutOfRangeException("unit");
            }
        }

        public static double FromTickToSeconds(TickUnit unit, double tick)
        {
            return tick * SecondsPerTick(unit);
        }

        public static double FromSecondsToTick(TickUnit unit, double seconds)
        {
            return seconds / SecondsPerTick(unit);
        }
    }
}
