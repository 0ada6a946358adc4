/*
 * Extension converting a DateTime to milliseconds since the Unix epoch in UTC.
 */
using System;

public static class DateTimeJavaScript
{
    private static readonly long UnixEpochTicks = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;

    public static long ToJavaScriptMilliseconds(this DateTime dt)
    {
        // Local times are shifted to UTC first; 10,000 ticks make a millisecond, so one second
        // after the epoch (10,000,000 ticks) gives 1000, and integer division drops leftover
        // ticks.
        return (dt.ToUniversalTime().Ticks - UnixEpochTicks) / 10000L;
    }
}
