using System;
using System.Globalization;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MarketMomentumV2
{
    /// <summary>
    /// The Market Momentum window's strings and tips, held apart from the window so the wording is
    /// checkable without a display.
    /// </summary>
    public static class MomentumText
    {
        /// <summary>The window's name: its title bar and its view-menu item.</summary>
        public const string WindowTitle = "Market Momentum";

        /// <summary>The headline's stand-in while there is no figure.</summary>
        public const string None = "--";

        /// <summary>The chart's captions, scoreboard order: all day, fifteen minutes, five minutes.</summary>
        public static readonly string[] Captions = new string[] { "All day", "15 min", "5 min" };

        /// <summary>The captions in short form, one each.</summary>
        public static readonly string[] ShortCaptions = new string[] { "Day", "15m", "5m" };

        /// <summary>
        /// Indexed with Captions by BarTip, so the two arrays must stay the same length and order.
        /// </summary>
        private static readonly string[] Spans = new string[]
        {
            "the whole regular session",
            "the last fifteen minutes",
            "the last five minutes",
        };

        /// <summary>A share the way the window writes one: a rounded number and a "%".</summary>
        public static string Percent(double value)
        {
            // The figure is rounded and written invariantly, so it never carries a locale's
            // decimal mark; 7.5 gives "8%".
            return Math.Round(value).ToString("0", CultureInfo.InvariantCulture) + "%";
        }

        /// <summary>
        /// A window's gain half: "12 highs", or null when the window holds no counts.
        /// </summary>
        public static string HighsText(MomentumWindow window, CultureInfo culture)
        {
            if (window == null || !window.HasCounts)
                return null;
            // The singular is used only for exactly one; 0 reads "0 highs".
            return window.NewHighs.ToString("N0", culture) + (1 == window.NewHighs ? " high" : " highs");
        }

        /// <summary>A window's loss half: "33 lows", or null as <see cref="HighsText"/>.</summary>
        public static string LowsText(MomentumWindow window, CultureInfo culture)
        {
            if (window == null || !window.HasCounts)
                return null;
            return window.NewLows.ToString("N0", culture) + (1 == window.NewLows ? " low" : " lows");
        }

        /// <summary>
        /// The server's market state as a word - "open", "open, half day", "pre-market",
        /// "after hours", "closed" - folding the feed's replies ("regular", "premarket",
        /// "regularHalfDay", "postmarket") into the same words; anything else is shown lower-cased.
        /// </summary>
        public static string MarketWord(string state)
        {
            if (string.IsNullOrWhiteSpace(state))
                return "";

            // Matching is on the trimmed lower-cased word, so "PreMarket" and " premarket " both
            // read "pre-market".
            string key = state.Trim().ToLowerInvariant();
            switch (key)
            {
                case "regular":
                case "open":
                    return "open";
                case "regularhalfday":
                    return "open, half day";
                case "premarket":
                case "pre-market":
                    return "pre-market";
                case "postmarket":
                case "post-market":
                    return "after hours";
                case "closed":
                    return "closed";
                // Unknown states fall through lower-cased and trimmed, not blank.
                default:
                    return key;
            }
        }

        /// <summary>A span for the footer: seconds below ninety, minutes below two hours, then hours and minutes.</summary>
        public static string Age(TimeSpan span)
        {
            // A negative span, when Received lies after now, reads as "0 s".
            if (span < TimeSpan.Zero)
                span = TimeSpan.Zero;

            // 89.6 seconds rounds to "90 s"; from 90 minutes apply, so 119.6 minutes shows "120
            // min".
            if (span.TotalSeconds < 90)
                return Math.Round(span.TotalSeconds).ToString("0", CultureInfo.InvariantCulture) + " s";
            if (span.TotalMinutes < 120)
                return Math.Round(span.TotalMinutes).ToString("0", CultureInfo.InvariantCulture) + " min";

            // From two hours on, the minutes are truncated: 2 h 5 min 50 s reads "2 h 5 min", and
            // an exact hour drops the minutes part.
            int hours = (int)span.TotalHours;
            int minutes = span.Minutes;
            return hours.ToString(CultureInfo.InvariantCulture) + " h" + (minutes > 0 ? " " + minutes.ToString(CultureInfo.InvariantCulture) + " min" : "");
        }

        /// <summary>The footer's line for the market's own clock: the time, its date appended once it stops being today's.</summary>
        public static string When(DateTime time, DateTime now)
        {
            string clock = time.ToString("HH:mm", CultureInfo.InvariantCulture);
            if (time.Date == now.Date)
                return clock;
            // Yesterday by name; older days by their month and day.
            if (time.Date == now.Date.AddDays(-1))
                return "yesterday " + clock;
            return time.ToString("MMM d", CultureInfo.InvariantCulture) + " " + clock;
        }

        /// <summary>The caption strip's little note: a state with nothing of its own to show, or empty.</summary>
        public static string CaptionNote(MomentumState state, MarketMomentum reading = null, DateTime? now = null)
        {
            // Now is read only when given none; it is used only for the Stale and Resuming notes.
            DateTime when = now ?? DateTime.Now;
            switch (state)
            {
                case MomentumState.Waiting:
                    return "Waiting for the first reading";
                case MomentumState.Empty:
                    return "No bars yet";
                case MomentumState.Sample:
                    return "Sample figures";
                case MomentumState.Stale:
                case MomentumState.Resuming:
                    return reading != null ? "Last reading " + When(reading.AsOf, when) : "No new reading";
                default:
                    return "";
            }
        }

        /// <summary>
        /// The footer's line for the state on screen - empty when there is no reading to describe.
        /// </summary>
        public static string Footer(MomentumState state, MarketMomentum reading, DateTime now, double? feedSilentSeconds = null)
        {
            switch (state)
            {
                case MomentumState.Waiting:
                    return "Waiting for the first reading";
                case MomentumState.Empty:
                    return "No bars yet · normal outside the session";
                case MomentumState.Sample:
                    return "Sample figures · not the market";
                case MomentumState.Stale:
                {
                    if (reading == null)
                        return "No new reading";
                    string left = When(reading.AsOf, now);
                    // A feed-silence figure, when known, names the feed itself; otherwise the age
                    // runs from when the reading was received, not its AsOf.
                    return feedSilentSeconds.HasValue
                        ? "Nothing from the feed for " + Age(TimeSpan.FromSeconds(feedSilentSeconds.Value)) + " · last reading " + left
                        : "No new reading for " + Age(now - reading.Received) + " · last at " + left;
                }
                case MomentumState.Resuming:
                {
                    string since = reading != null ? " · last known as of " + When(reading.AsOf, now) : "";
                    return "Waiting for a new reading" + since;
                }
                case MomentumState.Quiet:
                {
                    if (reading == null)
                        return "";
                    string word = MarketWord(reading.MarketState);
                    return (word.Length > 0 ? "Market " + word + " · " : "")
                        + "as of " + When(reading.AsOf, now)
                        + " · no new bar for " + Age(now - reading.Received);
                }
                default:
                {
                    if (reading == null)
                        return "";
                    string word = MarketWord(reading.MarketState);
                    return (word.Length > 0 ? "Market " + word + " · " : "") + "as of " + When(reading.AsOf, now);
                }
            }
        }

        /// <summary>A bar's tooltip: the window and its share of the market, counts appended when the window carries them.</summary>
        public static string BarTip(int index, MomentumWindow window, MomentumState state, CultureInfo culture)
        {
            // index must be 0 to 2, the bounds of Captions and Spans.
            string heading = Captions[index] + " (" + Spans[index] + ")";
            string nature = MomentumState.Sample == state ? "SAMPLE FIGURES - not the market. " : "";
            if (window == null)
                return nature + heading + ": no figure yet. A window with no bars is an absence, not a zero.";

            string tip = nature + heading + ": " + Percent(window.BullishPercent) + " of the market is making new highs against " + Percent(window.BearishPercent) + " making new lows."
                + (window.HasCounts ? " " + HighsText(window, culture) + ", " + LowsText(window, culture) + "." : "");
            return tip;
        }

        /// <summary>The window's own tooltip: the market's breadth, or a note on the state on screen.</summary>
        public static string WindowTip(MomentumState state, MarketMomentum reading)
        {
            if (MomentumState.Sample == state)
                return "SAMPLE FIGURES - not the market. There is no connection to the server yet, so these are placeholders for laying the window out.";
            if (MomentumState.Resuming == state)
                return "The figures on screen are the last known: they were read before this connection started, and nothing new has arrived on it yet. A new subscription is answered at once, so this is normally a second or less - but while the market is closed there are no bars to send, and it lasts until the market produces them. It is a fault only if the feed itself says nothing for three minutes, and the window will say so.";
            if (MomentumState.Quiet == state)
                return "No bar has closed since the reading on screen"
                    + (reading == null ? "" : " (" + reading.AsOf.ToString("HH:mm", CultureInfo.InvariantCulture) + ")")
                    + ". The feed is delivering - a quiet minute sends only a keepalive - so these are the last figures"
                    + " the market gave. That is normal in a slow premarket, and it is not a fault.";
            if (MomentumState.Empty == state)
                return "The server answered with no new highs or lows in any window. That is normal outside the session"
                    + " - after midnight Eastern the day's windows are empty until the market produces bars again - and it is not a fault.";
            // The raw market state is shown here, not the MarketWord form the footer uses.
            return "What share of the market is making new highs against new lows, over the whole regular session, the last fifteen minutes and the last five. Right-click the window to dock it."
                + (reading != null
                    ? " Read at " + reading.AsOf.ToString("HH:mm", CultureInfo.InvariantCulture)
                        + ", market " + (string.IsNullOrEmpty(reading.MarketState) ? "unknown" : reading.MarketState) + "."
                    : "");
        }
    }
}
