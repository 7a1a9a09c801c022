using System;

namespace U2
{
    /// <summary>
    /// Time helpers of the U2 library. Timestamps are milliseconds since the Unix epoch; days
    /// start at local midnight.
    /// </summary>
    public static class TimeUtils
    {
        const long DayMillis = 24L * 60 * 60 * 1000;

        /// <summary>
        /// The timestamp of now.
        /// </summary>
        public static long GetTimeStamp()
        {
            return GetUtcTimeStamp(DateTime.UtcNow);
        }

        /// <summary>
        /// The timestamp of a time.
        /// </summary>
        public static long GetUtcTimeStamp(DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// The time from now until the timestamp; negative once it has passed.
        /// </summary>
        public static TimeSpan GetTimeSpan(long timeStamp)
        {
            return TimeSpan.FromMilliseconds(timeStamp - GetTimeStamp());
        }

        /// <summary>
        /// The timestamp of the start of today.
        /// </summary>
        public static long GetDawnTimeLong()
        {
            return GetUtcTimeStamp(DateTime.Today);
        }

        /// <summary>
        /// The timestamp one day after the given one.
        /// </summary>
        public static long GetNextDay(long timeStamp)
        {
            return timeStamp + DayMillis;
        }

        /// <summary>
        /// Milliseconds from now until the timestamp; negative once it has passed.
        /// </summary>
        public static long GetTimeLeft(long timeStamp)
        {
            return timeStamp - GetTimeStamp();
        }

        /// <summary>
        /// Milliseconds from the start of today to the timestamp: negative for a time before today.
        /// </summary>
        public static long IsToday(long timeStamp)
        {
            return timeStamp - GetDawnTimeLong();
        }

        /// <summary>
        /// The timestamp as local time, "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public static string GetFormatTime(long timeStamp)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(timeStamp).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
