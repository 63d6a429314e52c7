namespace System
{
    /// <summary>
    /// Conversions between DateTime and the servers' Unix time stamps.
    /// </summary>
    public static class DateTimeExtensions
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The UTC time of a time stamp in milliseconds since 1970-01-01 (0 gives the epoch).
        /// </summary>
        public static DateTime CreateDateTimeFromUnixTimeStampMilliSeconds(long milliSeconds)
        {
            return UnixEpoch.AddMilliseconds(milliSeconds);
        }

        /// <summary>
        /// Whether the time is the Unix epoch or earlier (also the unset DateTime), i.e. no real
        /// time stamp.
        /// </summary>
        public static bool IsUnixZeroOrLess(this DateTime time)
        {
            return time.Ticks <= UnixEpoch.Ticks;
        }
    }
}
