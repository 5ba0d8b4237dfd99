/*
 * Converts both ways between DateTime and uint seconds counted from midnight, 1 January 2000.
 */
using System;

namespace App.UnixTime;

public static class UnixTimeConverter
{
    public static DateTime ToDateTime(uint timeSinceEpoch)
    {
        DateTime dtDateTime = new DateTime(2000, 1, 1, 0, 0, 0);
        return dtDateTime.AddSeconds(timeSinceEpoch);
    }

    public static uint ToUnixSeconds(DateTime stamp)
    {
        DateTime epoch = new DateTime(2000, 1, 1, 0, 0, 0);
        // Fractional seconds round to nearest; stamps before 2000 or beyond uint range throw
        // OverflowException.
        return Convert.ToUInt32((stamp - epoch).TotalSeconds);
    }
}
