using System;

namespace Utils
{
    /// <summary>
    /// Unix time stamps in seconds, as the server sends them.
    /// </summary>
    public static class DateUtils
    {
        /// <summary>
        /// Seconds since 1970-01-01 UTC now.
        /// </summary>
        public static long GetCurTimeStamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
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
