using System;

namespace EvvoTia.BrokeragePlusV2
{
    // #141: walking a trade out in pieces when its stop gets hit (Calrarel).
    // A normal trade is one stop: out at the stop or out at breakeven. The
    // alternative is to cut part of the position when the stop is hit and
    // keep the rest on a further stop - "more opportunity to make back money
    // then". This file is the whole idea as arithmetic, and nothing else:
    // where the later stops sit, how much is cut, when the rest goes anyway,
    // and whether the trade's own "max loss" setting, stretched, is reached.
    public static class CalrarelScaleOut
    {
        // Below this the stop is too close to the entry for a scale-out.
        public const double MinStopPercent = 5.0;

        // How far past the first stop the later stops sit, in units of the
        // first stop's risk: half a risk before the second cut, a full risk
        // after it.
        public const double SecondStep = 0.5;
        public const double LastStep = 1.0;

        // How long the rest is held after the first cut before it goes
        // anyway - long enough for the stock to come back if it means to.
        public const double GiveUpMinutes = 30.0;

        // "You can walk 50% further on the losses, not more than that" -
        // a single switch, so this is not a sliding scale.
        public const double MaxLossStretch = 1.5;

        // Does a scale-out apply to this entry at all: a stop too close to
        // the entry is a normal one-stop trade.
        public static bool Applies(double entry, double stop, bool isShort)
        {
            // A zero or negative price can't give a percentage distance, so the trade stays a
            // normal one-stop trade.
            if (entry <= 0 || stop <= 0) return false;
            // A stop on the wrong side of the entry gives a negative distance, and that is refused
            // on the next line.
            double distance = isShort ? stop - entry : entry - stop;
            // For example, an entry of 10.00 with a stop at 9.50 is exactly 5%, which qualifies; a
            // stop at 9.60 is 4% and does not.
            return distance > 0 && distance / entry * 100 >= MinStopPercent;
        }

        // How much comes off when the stop is hit: a third of what is held
        // on the first cut, half of what is held on the second.
        // Null once the second cut is done, or when the position is too small
        // to split (fewer than three shares for the first cut, two for the second).
        public static decimal? Cut(decimal held, int cutsDone)
        {
            // Short positions arrive as negative share counts, so the sign is dropped before the
            // sizes are compared.
            held = Math.Abs(held);
            if (cutsDone >= 2) return null;
            decimal denominator = cutsDone == 0 ? 3m : 2m;
            // A first cut needs at least three shares and a second cut at least two.
            if (held < denominator) return null;
            // For example, 10 held on the first cut gives 3.33, which rounds to 3, leaving 7; on
            // the second cut 7 gives 3.5, which rounds to 4, leaving 3.
            decimal cut = Math.Round(held / denominator, MidpointRounding.AwayFromZero);
            // Always keep at least one share - the whole point is that the
            // trade survives.
            return Math.Max(1m, Math.Min(cut, held - 1m));
        }

        // Where the next stop sits: SecondStep of the first stop's risk
        // beyond the first stop while fewer than two cuts are done, LastStep
        // beyond it after that.
        public static double NextStop(double entry, double firstStop, bool isShort, int cutsDone)
        {
            // The distance is always measured from the first stop, not from the last one hit. With
            // entry 10.00 and first stop 9.50 (risk 0.50), the next stop is 9.25 before the second
            // cut and 9.00 after it.
            double risk = Math.Abs(entry - firstStop) * (cutsDone >= 2 ? LastStep : SecondStep);
            return isShort ? firstStop + risk : firstStop - risk;
        }

        // Did the stock come back to our entry itself - out even on the rest.
        public static bool BackToEntry(double entry, double last, bool isShort)
        {
            return isShort ? last <= entry : last >= entry;
        }

        // Give up on the rest: held GiveUpMinutes or longer since its first cut.
        public static bool GiveUp(DateTime firstCut, DateTime now)
        {
            return (now - firstCut).TotalMinutes >= GiveUpMinutes;
        }

        // Per-trade "max loss" applied to a scale-out (Calrarel: 50% further
        // stretch): true once the open loss on the shares still held, plus
        // any loss already taken, reaches MaxLossStretch times the per-trade
        // max. Zero or negative disables the check.
        public static bool StretchedMaxLossReached(double entry, double last,
            decimal shares, bool isShort, decimal maxLoss, double takenSoFar)
        {
            // Without a positive entry and price there is no per-share loss to measure.
            if (maxLoss <= 0 || entry <= 0 || last <= 0) return false;
            double perShare = isShort ? last - entry : entry - last;
            // A price on the profitable side counts as zero open loss, and earlier gains never
            // offset the current loss.
            double loss = Math.Max(0.0, perShare * (double)Math.Abs(shares))
                        + Math.Max(0.0, -takenSoFar);
            // With a max loss of 100, the check trips at an open plus taken loss of 149.995 or
            // more.
            return loss >= (double)maxLoss * MaxLossStretch - 0.005; // 1c slack
        }

        // #141b: the alert line when a stop is hit - what was taken, what is
        // still on, and what happens next.
        public static string CutLine(string symbol, decimal cut, decimal left,
            double last, double nextStop, double entry, bool isShort)
        {
            return symbol + " hit its stop at " + P(last)
                + ". I took " + cut.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)
                + " off and kept " + left.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)
                + " - less risk, but still a chance. If it " + (isShort ? "runs" : "drops")
                + " to " + P(nextStop) + " the next part goes; if it comes back to " + P(entry)
                + ", I'm out even on the rest.";
        }

        public static string BackLine(string symbol, double entry)
        {
            return symbol + " came back to my entry at " + P(entry)
                + " - that stop was the turn. Out even on the rest.";
        }

        public static string GiveUpLine(string symbol)
        {
            return symbol + " has gone " + 30.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + " minutes since its stop without coming back - out of the rest.";
        }

        private static string P(double v)
        {
            // Prices under a dollar get four decimals, so sub-penny stocks don't all print as
            // $0.xx.
            return "$" + v.ToString(v < 1 ? "0.0000" : "0.00", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
