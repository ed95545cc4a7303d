using System;
using System.Collections.Generic;
using System.Globalization;

namespace EvvoTia.BrokeragePlusV2
{
    // The market weather - the "Sky" on the window and the index gauges
    // above it, read from SPY's move for the day, since the open and over
    // the last RecentMinutes.
    //
    // SAFETY: nothing in this class can reach an order path. It is a pure
    // reading - numbers in, description strings out.
    public static class CalrarelWeather
    {
        // SPY's move since the open that counts as the day's loss.
        public const double FromOpenDown = -0.3;

        // SPY's move against the previous close that counts as a bad day.
        public const double DayDown = -0.5;

        // Recent confirmation that the day is still running down.
        public const double RecentDown = -0.15;

        // How many bars back the recent check looks - minutes while the
        // series is one bar a minute.
        public const int RecentMinutes = 15;

        // How much a small dip may give before it counts as rain.
        public const double RainGive = 0.1;

        public sealed class Reading
        {
            public double? Day;        // % vs the previous close
            public double? FromOpen;   // % vs the open
            public double? Recent;     // % vs RecentMinutes bars ago
        }

        // The intraday line, from SPY's `closes` (oldest first) and the
        // `open`. The current price is the series' last close. Without an
        // open or closes the reading stays empty.
        public static Reading Intraday(double open, IList<double> closes)
        {
            var r = new Reading();
            // !(open > 0) also catches NaN, so a bad open leaves every field null rather than
            // dividing by it.
            if (closes == null || closes.Count == 0 || !(open > 0))
                return r;
            // Day is never set here; it stays null and Why leaves out the "today" part.
            var last = closes[closes.Count - 1];
            r.FromOpen = ChangePercent(last, open);
            // With RecentMinutes or fewer closes the recent move falls back to the open, so early
            // in the session Recent equals FromOpen. With 20 closes the reference is closes[4],
            // fifteen bars before the last.
            r.Recent = ChangePercent(last, closes.Count > RecentMinutes ? closes[closes.Count - 1 - RecentMinutes] : open);
            return r;
        }

        // The raw reading for the line under the sky - signed, two
        // decimals, each piece only when it is known.
        public static string Why(Reading spy)
        {
            var parts = new List<string>();
            if (spy != null && spy.Day.HasValue) parts.Add(Signed(spy.Day.Value) + " today");
            if (spy != null && spy.FromOpen.HasValue) parts.Add(Signed(spy.FromOpen.Value) + " since the open");
            if (spy != null && spy.Recent.HasValue) parts.Add(Signed(spy.Recent.Value) + " in the last " + RecentMinutes + " minutes");
            // Null rather than "SPY" alone when nothing is known, so callers can hide the line.
            return 0 < parts.Count ? "SPY " + string.Join(", ", parts) : null;
        }

        // The % change from a reference price: null without a price or a
        // reference, never a divide by zero.
        public static double? ChangePercent(double last, double previousClose)
        {
            // Written as !(x > 0) so NaN, zero and negatives all give null.
            if (!(last > 0) || !(previousClose > 0))
                return null;
            // Example: last 99.5 against 100 gives -0.5.
            return (last - previousClose) / previousClose * 100.0;
        }

        // The line under a gauge - label and signed percent, two decimals.
        public static string GaugeText(string label, double percent)
        {
            return label + " " + Signed(percent);
        }

        private static string Signed(double percent)
        {
            // Rounding first lets a tiny negative such as -0.004 show as "0.00%" and not "-0.00%".
            var rounded = Math.Round(percent, 2);
            // The 0 == rounded test turns -0.0 into 0, because formatting negative zero would
            // print a minus sign.
            return (rounded > 0 ? "+" : "") + (0 == rounded ? 0 : rounded).ToString("0.00", CultureInfo.InvariantCulture) + "%";
        }

        // The gauge order, in one place.
        public static readonly CalrarelWeather.Gauge[] Gauges = new CalrarelWeather.Gauge[]
        {
            new CalrarelWeather.Gauge { Label = "SPY", Symbol = "SPY", Name = "S&P 500 (shown with SPY)" },
            new CalrarelWeather.Gauge { Label = "Dow", Symbol = "DIA", Name = "Dow Jones Industrial Average (shown with DIA)" },
            new CalrarelWeather.Gauge { Label = "QQQ", Symbol = "QQQ", Name = "Nasdaq 100 (shown with QQQ)" }
        };

        public sealed class Gauge
        {
            public string Label;
            public string Symbol;
            public string Name;
        }

        public enum Sky
        {
            Sunrise,
            Clear,
            Rain,
            Night,
        }

        // The line under the sky - what the engine is doing right now: the
        // run state first, then the phase's way of trading it. It describes
        // the engine; it never decides anything.
        public static string Line(TimoMarket.Phase phase, bool hedgeOn, bool running, bool paused)
        {
            // Paused only has a meaning while running; a stopped engine falls through to the
            // parked lines.
            if (running && paused)
                return "Paused. Watching, not trading.";
            if (!running)
                return TimoMarket.Phase.Open == phase ? "Parked. Press TIGmo Full Auto to drive." : TimoMarket.Phase.PreMarket == phase ? "Parked. Warming up for the open." : "Parked for the night.";
            if (TimoMarket.Phase.Open == phase)
                return hedgeOn ? "Playing both sides with the hedge." : "Driving the momentum names.";
            if (TimoMarket.Phase.PreMarket == phase)
                return "Warming up the lineup for the open.";
            // Reached for any phase other than Open or PreMarket while running, after hours
            // included.
            return "Passive limits, never crossing the spread.";
        }

        // The phase's everyday name for the interface.
        public static string PhaseName(TimoMarket.Phase phase)
        {
            switch (phase)
            {
                case TimoMarket.Phase.PreMarket: return "Pre-market";
                case TimoMarket.Phase.Open: return "Market open";
                case TimoMarket.Phase.PostMarket: return "After hours";
                // Every other phase, including any added later, reads as closed.
                default: return "Market closed";
            }
        }

        // The Sky's own name on the window.
        public static string SkyName(CalrarelWeather.Sky sky)
        {
            switch (sky)
            {
                case CalrarelWeather.Sky.Sunrise: return "Sunrise";
                case CalrarelWeather.Sky.Rain: return "Rain";
                case CalrarelWeather.Sky.Night: return "Night";
                // Clear is also the fallback for any value not listed.
                default: return "Clear";
            }
        }

        // How the book is set up, spoken - 'Nobody in the car', '2 long · 1
        // hedge'.
        public static string Seats(int longs, int shorts, int hedges)
        {
            var parts = new List<string>();
            if (0 < longs) parts.Add(longs + " long");
            if (0 < shorts) parts.Add(shorts + " short");
            if (0 < hedges) parts.Add(hedges + " hedge");
            // The middle dot is the separator spoken and shown between seat counts.
            return 0 < parts.Count ? string.Join(" · ", parts) : "Nobody in the car";
        }
    }
}
