using System;
using System.Globalization;
using TimeZoneConverter;

namespace CyleNia.MiscSupport
{
    /// <summary>
    /// The formats the data server speaks: times are time_t seconds and the server's clock is US
    /// Eastern time (the market's), numbers use the invariant culture. A DateTime whose Kind is
    /// Unspecified is taken to be in the server's time zone; Utc and Local values are taken as what
    /// they say.
    /// </summary>
    public static class ServerFormats
    {
        /// <summary>
        /// The value a price has while it is not known (or does not apply), e.g. a close before
        /// the session has closed.
        /// </summary>
        public const decimal UnknownOrNotApplicable = decimal.MinValue;

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static readonly TimeZoneInfo ServerTimeZone = TZConvert.GetTimeZoneInfo("America/New_York");

        /// <summary>
        /// The server's time zone, US Eastern.
        /// </summary>
        public static TimeZoneInfo CurrentTimeZone
        {
            get { return ServerTimeZone; }
        }

        /// <summary>
        /// The current time on the server's clock.
        /// </summary>
        public static DateTime Now
        {
            get { return FromUtc(DateTime.UtcNow); }
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static long ToTimeT(DateTime time)
        {
            return (long)Math.Floor((ToUtc(time) - Epoch).TotalSeconds);
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC, or null for null.
        /// </summary>
        public static long? ToTimeT(DateTime? time)
        {
            return time.HasValue ? ToTimeT(time.Value) : (long?)null;
        }

        /// <summary>
        /// A time_t as a time on the server's clock. Callers treat zero and negative values as
        /// "no time" themselves.
        /// </summary>
        public static DateTime? FromTimeT(long timeT)
        {
            return FromUtc(Epoch.AddSeconds(timeT));
        }

        /// <summary>
        /// A UTC time on the server's clock.
        /// </summary>
        public static DateTime FromUtc(this DateTime utc)
        {
            if (utc.Kind == DateTimeKind.Local)
                utc = utc.ToUniversalTime();
            return DateTime.SpecifyKind(
                TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), ServerTimeZone),
                DateTimeKind.Unspecified);
        }

        /// <summary>
        /// A UTC time on the server's clock, or null for null.
        /// </summary>
        public static DateTime? FromUtc(this DateTime? utc)
        {
            return utc.HasValue ? FromUtc(utc.Value) : (DateTime?)null;
        }

        /// <summary>
        /// A time on the server's clock (or a Local or Utc time) as UTC. A clock time skipped by
        /// the change to daylight saving time is read as the hour after it.
        /// </summary>
        public static DateTime ToUtc(this DateTime time)
        {
            switch (time.Kind)
            {
                case DateTimeKind.Utc:
                    return time;
                case DateTimeKind.Local:
                    return time.ToUniversalTime();
                default:
                    if (ServerTimeZone.IsInvalidTime(time))
                        time = time.AddHours(1);
                    return TimeZoneInfo.ConvertTimeToUtc(time, ServerTimeZone);
            }
        }

        /// <summary>
        /// The UTC form of a server time, or null for null.
        /// </summary>
        public static DateTime? ToUtc(this DateTime? time)
        {
            return time.HasValue ? ToUtc(time.Value) : (DateTime?)null;
        }

        /// <summary>
        /// A wall-clock time in the named IANA zone ("UTC", "US/Eastern", "Europe/London" ...)
        /// as a time on the server's clock.
        /// </summary>
        public static DateTime FromIANA(DateTime time, string ianaZone)
        {
            TimeZoneInfo zone = TZConvert.GetTimeZoneInfo(ianaZone);
            DateTime wallClock = DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
            if (zone.IsInvalidTime(wallClock))
                wallClock = wallClock.AddHours(1);
            return FromUtc(TimeZoneInfo.ConvertTimeToUtc(wallClock, zone));
        }

        /// <summary>
        /// A time as a JavaScript time value: milliseconds since 1970-01-01 UTC.
        /// </summary>
        public static long ToJavascriptMs(DateTime time)
        {
            return (long)Math.Floor((ToUtc(time) - Epoch).TotalMilliseconds);
        }

        /// <summary>
        /// A number as a JavaScript literal (a dot for the decimals, whatever the user's culture).
        /// </summary>
        public static string ToJavascriptString(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a number the server sent. False (and 0) when the text is not a number.
        /// </summary>
        public static bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Reads a number the server sent into <paramref name="value"/>. When the text is not a
        /// number, value keeps what it had and the result is false.
        /// </summary>
        public static bool TryParse(string text, ref decimal value)
        {
            decimal parsed;
            if (!decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                return false;
            value = parsed;
            return true;
        }
    }
}
