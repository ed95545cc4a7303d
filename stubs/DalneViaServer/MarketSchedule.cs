using System;
using System.Collections.Generic;
using DalneVia.Models;

namespace DalneViaServer
{
    /// <summary>
    /// The market-schedule answer for US equities, worked out from the clock in New York: regular
    /// hours 9:30 to 16:00 on weekdays (390 minutes, 210 on a half day), pre-market from 4:00 and
    /// post-market to 20:00. Holidays are not known to the stand-in.
    /// </summary>
    public static class MarketSchedule
    {
        private static readonly TimeSpan OPEN = new TimeSpan(9, 30, 0);
        private static readonly TimeSpan CLOSE = new TimeSpan(16, 0, 0);

        public static List<MarketScheduleModel> For(string markets, DateTime utcNow)
        {
            var list = new List<MarketScheduleModel>();
            foreach (var market in (markets ?? "").Split(','))
            {
                if (!market.Trim().Equals("us_equities", StringComparison.OrdinalIgnoreCase))
                    continue;
                list.Add(new MarketScheduleModel
                {
                    Market = "us_equities",
                    MinutesUntilOpen = MinutesUntilOpen(TimeZoneInfo.ConvertTimeFromUtc(utcNow, NewYork())),
                    FullDayOpenMinutes = 390,
                    HalfDayOpenMinutes = 210,
                    PreMarketMinutes = 330,
                    PostMarketMinutes = 240
                });
            }
            return list;
        }

        /// <summary>
        /// Zero while the market is open; otherwise the whole minutes to the next weekday's open.
        /// </summary>
        public static int MinutesUntilOpen(DateTime newYorkNow)
        {
            if (IsWeekday(newYorkNow) && newYorkNow.TimeOfDay >= OPEN && newYorkNow.TimeOfDay < CLOSE)
                return 0;
            var open = newYorkNow.Date + OPEN;
            while (open <= newYorkNow || !IsWeekday(open))
                open = open.AddDays(1);
            return (int)(open - newYorkNow).TotalMinutes;
        }

        private static bool IsWeekday(DateTime time)
        {
            return time.DayOfWeek != DayOfWeek.Saturday && time.DayOfWeek != DayOfWeek.Sunday;
        }

        private static TimeZoneInfo NewYork()
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById("America/New_York");
            }
            catch (TimeZoneNotFoundException)
            {
                return TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
            }
        }
    }
}
