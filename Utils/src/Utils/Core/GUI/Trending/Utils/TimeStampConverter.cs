using System;

namespace Utils.Core.GUI.Trending.Utils
{
    /// <summary>
    /// Wall-clock time as whole seconds since 1970-01-01 UTC, the form stored with a recording.
    /// </summary>
    public static class TimeStampConverter
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static uint ToTimeStamp(DateTime time)
        {
            return Convert.ToUInt32(Math.Floor((time.ToUniversalTime() - Epoch).TotalSeconds));
        }

        public static DateTime FromTimeStamp(uint timeStamp)
        {
            return Epoch.AddSeconds(timeStamp).ToLocalTime();
        }
    }
}
