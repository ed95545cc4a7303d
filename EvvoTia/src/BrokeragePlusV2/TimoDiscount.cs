using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Bargain hunting: rather than going in at the market, I wait for a name to dip to my price (or, for a short,
    /// to bounce up to it), and no order goes out until it gets there. How far I wait is the day's swing as a
    /// percent of the price, held between half a percent and four.
    /// </summary>
    public static class TimoDiscount
    {
        /// <summary>The reach when there's no price or swing to read.</summary>
        public const decimal DefaultPercent = 1.5m;
        public const decimal MinPercent = 0.5m;
        public const decimal MaxPercent = 4m;

        public const decimal BigNamePercent = 0.3m;

        public const int RestSeconds = 5 * 60;

        public const string FillMark = "Bargain hunting.";

        /// <summary>
        /// "Bought PDD in bargain hunting mode at $143.15." - I bought a name I wasn't looking to buy at a price
        /// I wasn't aiming for, so I say where the shares came from rather than leave a fill that doesn't match
        /// anything I told them about.
        /// </summary>
        public static string FilledLine(string symbol, bool isShort, string at)
        {
            return (isShort ? "Shorted " : "Bought ") + symbol + " in bargain hunting mode at " + at + ".";
        }

        /// <summary>
        /// How far from the last price I wait - the day's swing in dollars as a percent of the price, rounded to
        /// two places and held between MinPercent and MaxPercent. No price or no swing reads as DefaultPercent.
        /// </summary>
        public static decimal ReachPercent(double price, double? swingDollars)
        {
            // A zero or negative price, or a missing or non-positive swing, gives DefaultPercent,
            // which also keeps the division below off zero.
            if (price <= 0 || swingDollars == null || swingDollars.Value <= 0) return DefaultPercent;
            // Example: a $2.00 swing on a $100 price reads 2%; a $6 swing reads 6% and is held
            // down to 4.
            decimal percent = (decimal)(swingDollars.Value / price * 100.0);
            // The clamp comes before rounding, so the result always lies between 0.5 and 4 with
            // two places.
            return Math.Round(Math.Max(MinPercent, Math.Min(MaxPercent, percent)), 2);
        }

        /// <summary>The price I wait for - below the last for a buy, above it for a short; names under a dollar keep four places.</summary>
        public static double Target(bool isShort, double last, decimal reachPercent)
        {
            // The percent goes to a fraction here: 1.5 becomes 0.015.
            double r = (double)reachPercent / 100.0;
            // Example: a buy at 100 with 1.5% waits for 98.50, a short for 101.50; at 0.80 a buy
            // waits for 0.788 with four places kept.
            return Math.Round(isShort ? last * (1 + r) : last * (1 - r), last < 1 ? 4 : 2);
        }

        /// <summary>Whether the last price has come to my target.</summary>
        public static bool Hit(bool isShort, double last, double target)
        {
            // A zero or negative price on either side never counts as a hit, so a target from a
            // missing quote can't trigger an order.
            if (last <= 0 || target <= 0) return false;
            // The 1e-9 slack lets a price that equals the rounded target count as reached despite
            // floating-point error.
            return isShort ? last >= target - 1e-9 : last <= target + 1e-9;
        }

        /// <summary>What I say about the names I'm waiting on - a leading "-" marks a short. Null when there are none.</summary>
        public static string Line(IList<string> names)
        {
            // Blanks are dropped and duplicates removed ignoring case, so "aapl" and "AAPL" are
            // named once; a null list reads as empty.
            var all = (names ?? new List<string>()).Where(s => !string.IsNullOrEmpty(s)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            var longs = all.Where(s => !s.StartsWith("-")).ToList();
            // The leading "-" is stripped so shorts are named plainly in their own clause.
            var shorts = all.Where(s => s.StartsWith("-")).Select(s => s.Substring(1)).ToList();
            var parts = new List<string>();
            if (longs.Count > 0) parts.Add("watching " + List(longs) + " for a dip to my price - whatever comes to me, we're in");
            if (shorts.Count > 0) parts.Add("watching " + List(shorts) + " for a bounce to my price - whatever comes to me, we're short");
            // Null when both lists are empty, so the caller can skip saying anything.
            return parts.Count == 0 ? null : "Bargain hunting: " + string.Join("; ", parts) + ". No order goes out until it gets there.";
        }

        private static string List(List<string> n)
        {
            if (n.Count == 1) return n[0];
            // More than three names shows the first three and a count: five names read "A, B, C
            // and 2 more".
            if (n.Count > 3) return string.Join(", ", n.Take(3)) + " and " + (n.Count - 3) + " more";
            // Two or three names join the last with "and"; this branch assumes at least one name,
            // which the callers guarantee.
            return string.Join(", ", n.Take(n.Count - 1)) + " and " + n[n.Count - 1];
        }
    }

    /// <summary>
    /// Spots a position that has turned against me - held long enough, red enough, and going the other way -
    /// so it can be flipped at half size.
    /// </summary>
    public static class TimoNotWorking
    {
        /// <summary>The least a position has to be held before it can be judged - a name in its first minutes is still on its own picture.</summary>
        public const double MinMinutes = 15;

        /// <summary>
        /// Not read by the check below.
        /// </summary>
        public const double ReverseWithinMinutes = 5;

        /// <summary>The share of the stop a position has to be showing red before it can be judged.</summary>
        public const double RedShareOfStop = 0.75;

        /// <summary>
        /// Whether a position has stopped working: held at least fifteen minutes, red, at least three-quarters of
        /// the way to a stop when one is set, and going the other way.
        /// </summary>
        public static bool Check(bool isShort, double entry, double last, double minutesHeld, IList<TimoBar> bars, double stopPercent = 0)
        {
            // A position under fifteen minutes old, or with no entry or last price, is never
            // judged.
            if (minutesHeld < MinMinutes || entry <= 0 || last <= 0) return false;
            // Loss is a percent of entry, positive when red: a long entered at 100 and now at 97
            // shows 3.
            var loss = (isShort ? last - entry : entry - last) / entry * 100.0;
            // With a 4% stop the position must be at least 3% red; with no stop set, any red at
            // all is enough.
            if (loss <= 0 || loss < stopPercent * RedShareOfStop) return false;
            return GoingTheOtherWay(isShort, last, bars);
        }

        /// <summary>
        /// Long: the last five bars topped out under the ten before them and the price is back below the close
        /// sixteen bars ago. A short mirrors it on the lows. Needs at least sixteen bars.
        /// </summary>
        public static bool GoingTheOtherWay(bool isShort, double last, IList<TimoBar> bars)
        {
            // Sixteen bars are the least needed: five recent, the ten before them, and one more
            // for the starting close.
            if (bars == null || bars.Count < 16) return false;
            int n = bars.Count;
            var recent = bars.Skip(n - 5).ToList();
            // The ten bars just before the last five, leaving bars[n-16] as the reference close.
            var before = bars.Skip(n - 15).Take(10).ToList();
            double start = bars[n - 16].C;
            // A non-positive close would make the price comparison meaningless, so it counts as
            // not turned.
            if (start <= 0) return false;
            return isShort
                ? recent.Min(b => b.L) > before.Min(b => b.L) && last > start
                : recent.Max(b => b.H) < before.Max(b => b.H) && last < start;
        }

        /// <summary>
        /// What I say after flipping everything at once: the watched orders switched, the losers closed and
        /// flipped at half size, and the winners kept.
        /// </summary>
        public static string FlipAllLine(int ordersSwitched, IList<string> losersFlipped, IList<string> winnersKept)
        {
            var parts = new List<string>();
            parts.Add(ordersSwitched == 0 ? "no watched orders to switch"
                : ordersSwitched + (ordersSwitched == 1 ? " watched order switched sides" : " watched orders switched sides"));
            // Null lists count as zero so the joins below are never reached with null.
            int flipped = losersFlipped == null ? 0 : losersFlipped.Count, kept = winnersKept == null ? 0 : winnersKept.Count;
            if (flipped > 0) parts.Add("closing " + string.Join(", ", losersFlipped) + " and flipping " + (flipped == 1 ? "it" : "them") + " at half size on a bargain");
            if (kept > 0) parts.Add("keeping the winner" + (kept == 1 ? " " : "s ") + string.Join(", ", winnersKept));
            // Only when nothing was flipped or kept does it say no positions are open.
            if (flipped == 0 && kept == 0) parts.Add("no positions open");
            return "Flipped: " + string.Join("; ", parts) + ". No ego here - changing my mind is free.";
        }

        /// <summary>What I say when one position has turned against me and I'm flipping it.</summary>
        public static string Line(string symbol, bool wasShort, double minutesHeld)
        {
            return symbol + (wasShort ? " isn't falling anymore" : " isn't climbing anymore") + " - it's gone the other way for "
                + (int)Math.Round(minutesHeld) + " minutes. I'm " + (wasShort ? "covering and flipping long on the next dip" : "selling and flipping short on the next bounce")
                + ", bargain hunting, half size. No ego here - changing my mind is free.";
        }

        /// <summary>The size a flip goes out at, as a share of the position.</summary>
        public const decimal SizeFactor = 0.5m;
    }

    /// <summary>
    /// Says when the data feed or the broker goes quiet, and when it's back - I don't trade blind, and my stops
    /// are held here, not at the broker.
    /// </summary>
    public static class TimoWatchdog
    {
        /// <summary>How long the list can go without an update before I call the feed lost.</summary>
        public const double ListSilentSeconds = 90;

        /// <summary>How long one name can go without a price.</summary>
        public const double PriceMissingSeconds = 30;

        /// <summary>Checks in a row the broker can miss before I call it quiet.</summary>
        public const int BrokerQuietChecks = 2;

        /// <summary>How often I say it again while it's still on.</summary>
        public const int AlarmRepeatSeconds = 60;

        /// <summary>The money alarm's heading and words when I can't see prices - naming what hasn't happened and what's riding on it.</summary>
        public static string BlindLine(int heldCount, bool listSilent, IList<string> blindNames)
        {
            string whose = listSilent
                ? "I've lost my market data - I may have been logged off"
                : "I've lost prices on " + string.Join(", ", blindNames ?? new List<string>());
            string cost = heldCount > 0
                ? " I'm holding " + heldCount + (heldCount == 1 ? " position" : " positions") + " and can't watch the stops - nothing is at the broker."
                : "";
            return whose + ", so I'm not trading." + cost + " I'm asking for the prices again every minute.";
        }

        /// <summary>Said when prices come back.</summary>
        public static string BackLine(TimeSpan blindFor, int heldCount)
        {
            return "I'm back - prices are flowing again after " + Span(blindFor) + "."
                + (heldCount > 0 ? " Checking every stop now." : "");
        }

        /// <summary>
        /// The broker's been quiet too many times running - starting anything new risks an order nobody sees.
        /// </summary>
        public static string BrokerQuietLine(string broker, int heldCount)
        {
            return (string.IsNullOrEmpty(broker) ? "The broker" : broker) + " has stopped answering me, so I'm not starting anything new until it does."
                + (heldCount > 0 ? " I'm still watching my " + heldCount + (heldCount == 1 ? " position" : " positions") + " on the market's prices." : "");
        }

        public static string BrokerBackLine(string broker, TimeSpan quietFor)
        {
            return (string.IsNullOrEmpty(broker) ? "The broker" : broker) + " is answering again after " + Span(quietFor) + " - back to work.";
        }

        /// <summary>
        /// The money alarm - heading, body, and whether it's good news. A subscriber shows it; with none, the
        /// line already said in the log is all there is.
        /// </summary>
        public static event System.Action<string, string, bool> Alarm;

        public static void RaiseAlarm(string heading, string body, bool good)
        {
            // A failing subscriber is swallowed so the alarm never breaks the loop that raised it.
            try { Alarm?.Invoke(heading, body, good); } catch (Exception e) { e.ToString(); }
        }

        /// <summary>True when the alarm hasn't been raised yet, or was last raised a minute or more ago.</summary>
        public static bool AlarmDue(DateTime? last, DateTime now)
        {
            // A null last time means never raised, so the first alarm always goes out.
            return !last.HasValue || (now - last.Value).TotalSeconds >= AlarmRepeatSeconds;
        }

        /// <summary>How long a feed's been blind - shown so a player who's seen it before can tell a blip from a drop.</summary>
        public static string BlindAlarmHeading(TimeSpan blindFor)
        {
            // Under a minute the heading leaves the time off, so a short blip stays brief.
            return "TIGmo CAN'T SEE PRICES" + (blindFor.TotalSeconds >= 60 ? " - " + Span(blindFor) : "");
        }

        public static string BlindAlarmBody(IList<string> heldNames)
        {
            return "Your stops are held at CyleNia, so right now nothing is protecting " + Names(heldNames)
                + ". Check your data connection or log back in, or manage these yourself at the broker.";
        }

        public static string BrokerAlarmHeading(string broker, TimeSpan quietFor)
        {
            return (string.IsNullOrEmpty(broker) ? "THE BROKER" : broker.ToUpperInvariant()) + " ISN'T ANSWERING"
                + (quietFor.TotalSeconds >= 60 ? " - " + Span(quietFor) : "");
        }

        public static string BrokerAlarmBody(IList<string> heldNames)
        {
            return "TIGmo can't send orders, so a stop that hits on " + Names(heldNames) + " can't go out. Check the broker connection, or manage these yourself.";
        }

        public static string BackAlarmHeading
        {
            get { return "TIGmo is back"; }
        }

        private static string Names(IList<string> names)
        {
            var distinct = (names ?? new List<string>()).Where(n => !string.IsNullOrEmpty(n)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            // Blank and case-duplicate names are dropped; with none left it falls back to "your
            // positions".
            return distinct.Count == 0 ? "your positions" : (distinct.Count == 1 ? "your position in " : "your positions in ") + string.Join(", ", distinct);
        }

        private static string Span(TimeSpan t)
        {
            // Whole minutes from one up, rounded (90 s reads "2 minutes"); under a minute it shows
            // seconds, at least 1.
            return t.TotalMinutes >= 1
                ? ((int)Math.Round(t.TotalMinutes)) + " minute" + ((int)Math.Round(t.TotalMinutes) == 1 ? "" : "s")
                : ((int)Math.Max(1, t.TotalSeconds)) + " seconds";
        }
    }

}
