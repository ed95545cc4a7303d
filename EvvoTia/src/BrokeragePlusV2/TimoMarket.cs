using System;
using System.Globalization;
using CyleNia.TIProGUI;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// When the market is open. US equities sessions, in Eastern ("market") time:
    /// pre-market 4:00-9:30, regular 9:30-16:00, post-market 16:00-20:00; weekends shut.
    /// </summary>
    public static class TimoMarket
    {
        public const double ExtendedSanitySpreadPercent = 5d;

        /// <summary>Which session a given clock time is in.</summary>
        public enum Phase
        {
            Open,        // regular session - 9:30 to 16:00 Eastern
            PreMarket,   // 4:00 to 9:30 Eastern
            PostMarket,  // 16:00 to 20:00 Eastern
            Closed       // weekend or overnight
        }

        /// <summary>True in the pre- and post-market sessions.</summary>
        public static bool Extended(Phase p)
        {
            return Phase.PreMarket == p || Phase.PostMarket == p;
        }

        /// <summary>The session <paramref name="marketTime"/> - an Eastern ("market") clock time - falls in; closedDay makes it Closed all day.</summary>
        public static Phase Of(DateTime marketTime, bool closedDay)
        {
            // The weekday test uses the market clock's date, not the local one.
            if (closedDay || marketTime.DayOfWeek == DayOfWeek.Saturday || marketTime.DayOfWeek == DayOfWeek.Sunday)
                return Phase.Closed;
            TimeSpan t = marketTime.TimeOfDay;
            // Each bound is inclusive at the start and exclusive at the end. So 9:30:00 is Open,
            // and 16:00:00 is PostMarket.
            if (t >= new TimeSpan(9, 30, 0) && t < new TimeSpan(16, 0, 0)) return Phase.Open;
            if (t >= new TimeSpan(4, 0, 0) && t < new TimeSpan(9, 30, 0)) return Phase.PreMarket;
            if (t >= new TimeSpan(16, 0, 0) && t < new TimeSpan(20, 0, 0)) return Phase.PostMarket;
            // This covers 20:00 to 4:00, the overnight gap on weekdays.
            return Phase.Closed;
        }

        /// <summary>Your clock minus the market's clock, snapped to a quarter hour.</summary>
        public static TimeSpan LocalOffset(DateTime localNow, DateTime marketNow)
        {
            // The snap absorbs clock drift and seconds between the two readings. For example, 179
            // min 40 s becomes 180 minutes.
            return TimeSpan.FromMinutes(Math.Round((localNow - marketNow).TotalMinutes / 15.0) * 15.0);
        }

        /// <summary>An Eastern ("market") clock time in your clock's own time, as a time of day - h:mm tt.</summary>
        public static string YourTime(int hour, int minute, TimeSpan localMinusMarket)
        {
            // Today's date is used only as a carrier for the time of day. An offset that crosses
            // midnight still prints a correct clock time.
            DateTime edge = DateTime.Today.AddHours(hour).AddMinutes(minute) + localMinusMarket;
            return edge.ToString("h:mm tt", CultureInfo.InvariantCulture);
        }

        /// <summary>A one-line description of the session.</summary>
        public static string Line(Phase p, DateTime marketNow, TimeSpan localMinusMarket)
        {
            switch (p)
            {
                case Phase.Open: return "The market is open.";
                case Phase.PreMarket:
                    // Pre-market always falls before 9:30, so this is normally positive. The
                    // fallback covers a marketNow whose time of day disagrees with the phase
                    // passed in.
                    TimeSpan toOpen = new DateTime(marketNow.Year, marketNow.Month, marketNow.Day, 9, 30, 0) - marketNow;
                    return toOpen > TimeSpan.Zero ? "The market opens in " + Span(toOpen) + "." : "The market opens soon.";
                case Phase.PostMarket:
                    return "The market closed at " + YourTime(16, 0, localMinusMarket) + ".";
                default:
                    return "The market is closed right now.";
            }
        }

        /// <summary>
        /// The greeting TIGmo opens a voice conversation with. It names what session it is
        /// and, in the extended sessions, explains the rules that apply there.
        /// </summary>
        public static string Greeting(Phase p, string person, DateTime localNow, TimeSpan localMinusMarket)
        {
            string at(int h, int m) { return YourTime(h, m, localMinusMarket); }   // the market's session edges, said in your clock's time

            string first = "This is TIGmo" + (string.IsNullOrEmpty(person) ? "" : ", " + person) + ". ";
            // The offset is snapped after `at` is declared. The local function captures the
            // variable, not its value, so calls below use the snapped offset.
            localMinusMarket = TimeSpan.FromMinutes(Math.Round(localMinusMarket.TotalMinutes / 15.0) * 15.0);   // quarter hours
            switch (p)
            {
                case Phase.PostMarket:
                    return first + "The market's closed for the day - the post-market runs until " + at(20, 0) + " your time. Want a replay of my last session, or the whole day? Or I can trade the post-market. It's a different game - thinner, wider spreads, and market orders won't fill - so I'd switch to limit orders.";
                case Phase.PreMarket:
                    return first + "The market opens at " + at(9, 30) + " your time - right now it's the pre-market. Want a replay of yesterday? I can trade the pre-market with limit orders - market orders won't fill yet - or wait and start at the open.";
                case Phase.Closed:
                    return first + "The market's closed. Want a replay of my last session, or the whole day? I'll be ready at the next open.";
                default:
                    return first + "The market's open.";
            }
        }

        /// <summary>The countdown to TIGmo's start at the open.</summary>
        public static string CountdownLine(TimeSpan left)
        {
            if (left <= TimeSpan.Zero) return "Starting now - here we go.";
            // TotalHours is truncated and not wrapped. A 25-hour wait prints "25:00:00".
            string when = left.TotalHours >= 1 ? ((int)left.TotalHours) + ":" + left.Minutes.ToString("00") + ":" + left.Seconds.ToString("00")
                                               : ((int)left.TotalMinutes) + ":" + left.Seconds.ToString("00");
            return "Ready for the open - I start in " + when + ".";
        }

        /// <summary>What TIGmo tells you when it starts trading in pre-/post-market.</summary>
        public static string ExtendedStart(Phase p)
        {
            return ((Phase.PostMarket == p ? "Post-market" : "Pre-market") + " is a different game - thinner and jumpier, and market orders won't fill - and the spreads are wide, so I've switched to limit orders and I never pay across the spread: I buy at the bid or a penny or two above it, short at the offer or just below it, and follow the price for up to 10 minutes. My stops go out as limits through the price so they still fill. Profit steps wait for regular hours.");
        }

        /// <summary>"40 min" / "1 h" / "2 h 30 min" - rounding up.</summary>
        public static string Span(TimeSpan t)
        {
            // Ceiling means 30 seconds reads "1 min" and never "0 min". 90.2 minutes gives "1 h 31
            // min".
            int minutes = (int)Math.Ceiling(t.TotalMinutes);
            if (minutes < 60) return minutes + " min";
            return (minutes / 60) + " h" + (minutes % 60 == 0 ? "" : " " + (minutes % 60) + " min");
        }

        public static TimeSpan LocalOffsetNow()
        {
            return LocalOffset(DateTime.Now, GuiEnvironment.GetNowInMarketTimeZone());
        }
    }
}
