using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// How far along the person is with TIGmo: the minutes it drove and the result of each day
    /// (kept by TimoProgressStore in progress.json), the day count and streak the welcome card
    /// shows, and what that unlocks - the opening-bell start after the first day, the momentum run
    /// after two.
    /// </summary>
    public sealed class TimoProgress
    {
        /// <summary>Days driven before the momentum run unlocks.</summary>
        public const int MomentumDays = 2;

        /// <summary>Days driven before the opening-bell start unlocks.</summary>
        public const int OpeningBellDays = 1;

        /// <summary>One day's driving.</summary>
        public sealed class Day
        {
            public double Minutes;
            public double? Result;
        }

        /// <summary>What the welcome card shows: a head, small tiles (number, label) and the next goal.</summary>
        public sealed class Welcome
        {
            public string Headline;
            public List<KeyValuePair<string, string>> Tiles = new List<KeyValuePair<string, string>>();
            public string Goal;
        }

        /// <summary>The days driven, keyed yyyy-MM-dd.</summary>
        public Dictionary<string, Day> Days { get; set; } = new Dictionary<string, Day>();

        private static string Key(DateTime day)
        {
            return day.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private Day For(DateTime day)
        {
            Day d;
            if (!Days.TryGetValue(Key(day), out d))
            {
                Days[Key(day)] = d = new Day();
            }
            return d;
        }

        public void AddMinutes(DateTime day, double minutes)
        {
            if (minutes > 0) For(day).Minutes += minutes;
        }

        public void SetResult(DateTime day, double profit)
        {
            For(day).Result = profit;
        }

        private List<DateTime> DrivenBefore(DateTime today)
        {
            var days = new List<DateTime>();
            foreach (var pair in Days)
            {
                DateTime day;
                if (pair.Value != null && pair.Value.Minutes > 0
                    && DateTime.TryParseExact(pair.Key, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day)
                    && day < today.Date)
                {
                    days.Add(day);
                }
            }
            days.Sort();
            return days;
        }

        /// <summary>How many days TIGmo drove before today; 0 on the first day.</summary>
        public int DayNumber(DateTime today)
        {
            return DrivenBefore(today).Count;
        }

        /// <summary>Driven days in a row, ending with the last trading day before today.</summary>
        public int LiveStreak(DateTime today)
        {
            var driven = new HashSet<DateTime>(DrivenBefore(today));
            int streak = 0;
            DateTime day = PreviousWeekday(today.Date);
            while (driven.Contains(day))
            {
                streak++;
                day = PreviousWeekday(day);
            }
            return streak;
        }

        private static DateTime PreviousWeekday(DateTime day)
        {
            day = day.AddDays(-1);
            while (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday) day = day.AddDays(-1);
            return day;
        }

        public int UnlockDaysDone(DateTime today)
        {
            return Math.Min(MomentumDays, DayNumber(today));
        }

        public bool MomentumUnlocked(DateTime today)
        {
            return DayNumber(today) >= MomentumDays;
        }

        public string MomentumLockText(DateTime today)
        {
            int done = UnlockDaysDone(today);
            return "The momentum run unlocks after " + MomentumDays + " days with TIGmo - " + done + " of " + MomentumDays + " done.";
        }

        public bool OpeningBellUnlocked(DateTime today)
        {
            return DayNumber(today) >= OpeningBellDays;
        }

        public string OpeningBellLockText(DateTime today)
        {
            return "Starting at the opening bell unlocks after your first day with TIGmo.";
        }

        /// <summary>The welcome-back card: the day number, the streak and the last day's result, and the next goal.</summary>
        public Welcome WelcomeBack(DateTime today, bool momentumLocked)
        {
            var before = DrivenBefore(today);
            var w = new Welcome { Headline = before.Count == 0 ? "Welcome to TIGmo" : "Welcome back to TIGmo" };
            w.Tiles.Add(new KeyValuePair<string, string>((before.Count + 1).ToString(CultureInfo.InvariantCulture), "day"));
            int streak = LiveStreak(today);
            if (streak > 1)
            {
                w.Tiles.Add(new KeyValuePair<string, string>(streak.ToString(CultureInfo.InvariantCulture), "in a row"));
            }
            if (before.Count > 0)
            {
                Day last = Days[Key(before[before.Count - 1])];
                if (last.Result.HasValue)
                {
                    w.Tiles.Add(new KeyValuePair<string, string>((last.Result.Value < 0 ? "-$" : "$")
                        + Math.Abs(last.Result.Value).ToString("0", CultureInfo.InvariantCulture), "last day"));
                }
            }
            w.Goal = momentumLocked ? MomentumLockText(today) : null;
            return w;
        }

        /// <summary>
        /// The day's verdict in words, on the scale of the size traded: a day up 2% of the size
        /// per trade or more is a great one, within half a percent either way about even.
        /// </summary>
        public static string Verdict(double total, double sizePerTrade)
        {
            double scale = sizePerTrade > 0 ? sizePerTrade : 1000;
            double share = total / scale;
            if (share >= 0.02) return "a great day";
            if (share >= 0.005) return "a good day";
            if (share > -0.005) return "about even";
            if (share > -0.02) return "a soft day";
            return "a rough day";
        }
    }
}
