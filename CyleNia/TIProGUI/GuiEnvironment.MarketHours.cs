using System;
using System.Text;
using TimeZoneConverter;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Market hours: the sessions of a trading day, in the market's time zone (US Eastern) and on
    /// the user's clock (TimeZoneInfo.Local). A day is a trading day unless it is a weekend or a
    /// holiday (HolidayManager). The session lengths come from MarketHoursSettingsModel.
    /// </summary>
    public static partial class GuiEnvironment
    {
        private static readonly TimeZoneInfo _marketTimeZone = TZConvert.GetTimeZoneInfo("America/New_York");

        /// <summary>
        /// The time zone of the market (US Eastern).
        /// </summary>
        public static TimeZoneInfo GetMarketTimeZone()
        {
            return _marketTimeZone;
        }

        /// <summary>
        /// Now on the market's clock.
        /// </summary>
        public static DateTime GetNowInMarketTimeZone()
        {
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, _marketTimeZone);
        }

        /// <summary>
        /// Now on the user's clock.
        /// </summary>
        public static DateTime GetNowInLocalTimeZone()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Converts time from one zone to another. TimeZoneInfo.ConvertTime refuses a time whose
        /// Kind names another zone than the source; here a Utc time is converted from UTC, and a
        /// Local time given with another source zone is taken as a time in that zone.
        /// </summary>
        public static DateTime ConvertTimeCheckingKindProperty(DateTime time, TimeZoneInfo source, TimeZoneInfo destination)
        {
            if (time.Kind == DateTimeKind.Utc)
            {
                return TimeZoneInfo.ConvertTimeFromUtc(time, destination);
            }
            if (time.Kind == DateTimeKind.Local && source != TimeZoneInfo.Local)
            {
                time = DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
            }
            DateTime result = TimeZoneInfo.ConvertTime(time, source, destination);
            return destination == TimeZoneInfo.Local ? result : DateTime.SpecifyKind(result, DateTimeKind.Unspecified);
        }

        /// <summary>
        /// A time on the user's clock (or a UTC time) on the market's clock.
        /// </summary>
        public static DateTime ToMarketTimeZone(DateTime time)
        {
            return ConvertTimeCheckingKindProperty(time, TimeZoneInfo.Local, _marketTimeZone);
        }

        private static DateTime ToLocalTimeZone(DateTime marketTime)
        {
            return ConvertTimeCheckingKindProperty(marketTime, _marketTimeZone, TimeZoneInfo.Local);
        }

        #region Sessions in the market's time zone

        /// <summary>
        /// The open of the regular session on the day of marketTime (today when null), on the
        /// market's clock.
        /// </summary>
        public static DateTime GetMarketOpenInMarketTimeZone(DateTime? marketTime = null)
        {
            DateTime day = (marketTime ?? GetNowInMarketTimeZone()).Date;
            return day + MarketHoursSettingsModel.MarketOpenTimeOfDay;
        }

        /// <summary>
        /// The close of the regular session on the day of marketTime (today when null), on the
        /// market's clock.
        /// </summary>
        public static DateTime GetMarketCloseInMarketTimeZone(DateTime? marketTime = null)
        {
            return GetMarketOpenInMarketTimeZone(marketTime).AddMinutes(MarketHoursSettingsModel.MARKET_OPEN_MINUTES_FULL_DAY);
        }

        #endregion

        #region Sessions on the user's clock

        /// <summary>
        /// The open of the regular session on the market's day of localTime (today when null),
        /// on the user's clock.
        /// </summary>
        public static DateTime GetMarketOpenLocalTime(DateTime? localTime = null)
        {
            DateTime marketTime = localTime.HasValue ? ToMarketTimeZone(localTime.Value) : GetNowInMarketTimeZone();
            return ToLocalTimeZone(GetMarketOpenInMarketTimeZone(marketTime));
        }

        /// <summary>
        /// The close of the regular session on the market's day of localTime (today when null),
        /// on the user's clock.
        /// </summary>
        public static DateTime GetMarketCloseLocalTime(DateTime? localTime = null)
        {
            DateTime marketTime = localTime.HasValue ? ToMarketTimeZone(localTime.Value) : GetNowInMarketTimeZone();
            return ToLocalTimeZone(GetMarketCloseInMarketTimeZone(marketTime));
        }

        /// <summary>
        /// The start of the pre-market session on the market's day of localTime, on the user's
        /// clock.
        /// </summary>
        public static DateTime GetPreMarketStartLocalTime(DateTime localTime)
        {
            DateTime open = GetMarketOpenInMarketTimeZone(ToMarketTimeZone(localTime));
            return ToLocalTimeZone(open.AddMinutes(-MarketHoursSettingsModel.PRE_MARKET_MINUTES));
        }

        #endregion

        #region Trading days

        /// <summary>
        /// True on Saturdays and Sundays.
        /// </summary>
        public static bool IsWeekend(DateTime date)
        {
            return date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
        }

        /// <summary>
        /// True when the market does not open at all on the calendar day of date (a weekend or a
        /// holiday).
        /// </summary>
        public static bool IsMarketClosed(DateTime date)
        {
            return HolidayManager.Instance().IsMarketClosed(date);
        }

        /// <summary>
        /// True when today is a trading day in the market's time zone.
        /// </summary>
        public static bool IsMarketOpenToday()
        {
            return !IsMarketClosed(GetNowInMarketTimeZone());
        }

        /// <summary>
        /// True while the regular session of a trading day runs.
        /// </summary>
        public static bool IsMarketOpenNow()
        {
            DateTime now = GetNowInMarketTimeZone();
            return !IsMarketClosed(now) && now >= GetMarketOpenInMarketTimeZone(now) && now < GetMarketCloseInMarketTimeZone(now);
        }

        /// <summary>
        /// True when marketTime (on the market's clock) lies before the regular open of its day.
        /// </summary>
        public static bool IsPreMarket(DateTime marketTime)
        {
            return marketTime < GetMarketOpenInMarketTimeZone(marketTime);
        }

        /// <summary>
        /// True when marketTime (on the market's clock) lies at or after the regular close of its
        /// day.
        /// </summary>
        public static bool IsPostMarket(DateTime marketTime)
        {
            return marketTime >= GetMarketCloseInMarketTimeZone(marketTime);
        }

        /// <summary>
        /// Minutes since today's close: negative before the close (-5 five minutes before it),
        /// positive after it.
        /// </summary>
        public static int MinutesPostMarket()
        {
            DateTime now = GetNowInMarketTimeZone();
            return (int)Math.Floor((now - GetMarketCloseInMarketTimeZone(now)).TotalMinutes);
        }

        /// <summary>
        /// The minutes from start to end, 0 when either is missing.
        /// </summary>
        public static double MinutesBetweenDates(DateTime? start, DateTime? end)
        {
            if (!start.HasValue || !end.HasValue)
            {
                return 0;
            }
            return (end.Value - start.Value).TotalMinutes;
        }

        /// <summary>
        /// The same time of day, days weekdays later (earlier for a negative count). Weekends are
        /// skipped; holidays are not (callers check HolidayManager).
        /// </summary>
        public static DateTime AddBusinessDays(DateTime date, int days)
        {
            int step = days < 0 ? -1 : 1;
            int left = Math.Abs(days);
            DateTime result = date;
            while (left > 0)
            {
                result = result.AddDays(step);
                if (!IsWeekend(result))
                {
                    left--;
                }
            }
            return result;
        }

        /// <summary>
        /// Whole seconds until the next midnight on the user's clock, at least 1.
        /// </summary>
        public static int GetSecondsUntilMidnight()
        {
            DateTime now = DateTime.Now;
            return Math.Max(1, (int)(now.Date.AddDays(1) - now).TotalSeconds);
        }

        /// <summary>
        /// The state of the market as a line for window titles: "Market opens in 2 hours and 5
        /// minutes", "Market closes in an hour", or "Market closed" outside the regular session
        /// of a trading day.
        /// </summary>
        public static string GetMarketStatus()
        {
            return GetMarketStatus(GetNowInMarketTimeZone());
        }

        internal static string GetMarketStatus(DateTime marketNow)
        {
            if (IsMarketClosed(marketNow))
            {
                return "Market closed";
            }
            DateTime open = GetMarketOpenInMarketTimeZone(marketNow);
            DateTime close = GetMarketCloseInMarketTimeZone(marketNow);
            if (marketNow < open)
            {
                return "Market opens in " + FriendlyDuration(open - marketNow);
            }
            if (marketNow < close)
            {
                return "Market closes in " + FriendlyDuration(close - marketNow);
            }
            return "Market closed";
        }

        /// <summary>
        /// "2 hours and 5 minutes", "an hour", "a minute", "less than a minute".
        /// </summary>
        private static string FriendlyDuration(TimeSpan span)
        {
            int hours = (int)span.TotalHours;
            int minutes = span.Minutes;
            if (hours == 0 && minutes == 0)
            {
                return "less than a minute";
            }
            StringBuilder text = new StringBuilder();
            if (hours > 0)
            {
                text.Append(hours == 1 ? "an hour" : hours + " hours");
            }
            if (minutes > 0)
            {
                if (text.Length > 0)
                {
                    text.Append(" and ");
                }
                text.Append(minutes == 1 ? "a minute" : minutes + " minutes");
            }
            return text.ToString();
        }

        #endregion
    }
}
