using System;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Unix time stamps in seconds, as the server sends them.
    /// </summary>
    public static class DateUtils
    {
        private static readonly long _startStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - (long)Time.realtimeSinceStartup;

        /// <summary>
        /// Seconds since 1970-01-01 UTC now: the clock read at start plus the time the app has run,
        /// so a clock changed by the player while playing does not move the countdowns.
        /// </summary>
        public static long GetCurTimeStamp()
        {
            return _startStamp + (long)Time.realtimeSinceStartup;
        }

        /// <summary>
        /// The local date and time of a stamp in seconds: 0 is 1970-01-01 08:00 in China.
        /// </summary>
        public static DateTime GetDateTimeByTimeStamp(this long timeStamp)
        {
            return DateTimeOffset.FromUnixTimeSeconds(timeStamp).LocalDateTime;
        }
    }
}
