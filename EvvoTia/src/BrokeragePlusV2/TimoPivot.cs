/*
 * Looks for a long entry on a pop-flush-turn pattern in minute bars: the price makes a high, falls
 * at least 6% within 30 bars of that high, then turns up off a higher low within 15 bars of the
 * flush bottom. The scan walks the closed bars once, first tracking the running high until the
 * flush starts and then tracking the low until the turn. It returns Go only when the turn
 * completes on the newest closed bar and the stop distance is between 0.5% and 5% of the last
 * price.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    public static class TimoPivot
    {
        public const double FlushPercent = 6.0;
        public const int FlushMinutes = 30;
        public const int TurnMinutes = 15;
        public const int LastEntryMinutes = 2 * 60 + 30;
        public const double HigherLowShare = 0.002;
        public const double StopUnderShare = 0.001;
        public const double MinRiskPercent = 0.5;
        public const double MaxRiskPercent = 5.0;

        public static TimoPullback.Read Read(string symbol, IList<TimoBar> bars, double last, long nowSec)
        {
            var none = new TimoPullback.Read { State = TimoPullback.State.None };
            if (bars == null || bars.Count < 5 || last <= 0) return none;

            // A bar counts only once its full minute has passed, so the bar still forming never
            // triggers a turn.
            var closed = bars.Where(x => x.T + 60 <= nowSec).ToList();
            if (closed.Count < 5) return none;
            var ackSec = closed[0].T;
            // Measured from the first closed bar to the newest one. After 150 minutes of data, no
            // new entry is taken.
            long ageMin = (closed[closed.Count - 1].T - ackSec) / 60;
            if (ageMin > LastEntryMinutes) return none;

            double topSection = closed[0].H;
            double lowSection = 0;
            int bottomAt = 0;
            int topAt = 0;
            bool inFall = false;

            for (int i = 1; i < closed.Count; i++)
            {
                var bar = closed[i];
                if (!inFall)
                {
                    if (bar.H > topSection) { topSection = bar.H; topAt = i; }
                    // Example: a top of 10.00 and a bar low of 9.40 is a 6% drop, which starts the
                    // fall if that bar is no more than 30 bars past the top.
                    if ((topSection - bar.L) / topSection * 100.0 >= FlushPercent && i - topAt <= FlushMinutes)
                    {
                        inFall = true;
                        lowSection = bar.L;
                        bottomAt = i;
                    }
                    continue;
                }

                // Each new low extends the flush and restarts the 15-bar turn clock.
                if (bar.L < lowSection)
                {
                    lowSection = bar.L;
                    bottomAt = i;
                    continue;
                }

                // More than 15 bars without a new low and without a turn abandons the setup
                // entirely.
                if (i - bottomAt > TurnMinutes) return none;

                var last1 = closed[i - 1];
                // Both of the last two bars must hold 0.2% above the flush low. With a low of
                // 9.40, both lows must be above 9.4188.
                bool higherLow = Math.Min(last1.L, bar.L) > lowSection * (1 + HigherLowShare);
                bool turned = bar.C > last1.H;
                if (i - bottomAt >= 2 && higherLow && turned)
                {
                    // A turn that completed on an earlier bar is stale and yields no entry.
                    if (i != closed.Count - 1) return none;
                    double stop = lowSection * (1 - StopUnderShare);
                    // Example: a stop of 9.40 × 0.999 = 9.3906 with last = 9.60 is a risk of about
                    // 2.18%, inside the allowed band.
                    double riskPct = (last - stop) / last * 100.0;
                    if (riskPct < MinRiskPercent || riskPct > MaxRiskPercent) return none;

                    // Continuing the example, a top of 10.00 gives a target of 9.60 + (10.00 -
                    // 9.3906) × 0.5 ≈ 9.9047.
                    double target = last + (topSection - stop) * 0.5;
                    return new TimoPullback.Read
                    {
                        State = TimoPullback.State.Go,
                        Short = false,
                        Extreme = topSection,
                        Pullback = lowSection,
                        Stop = stop,
                        Target = target,
                        Words = Line(symbol, topSection, lowSection, stop, target)
                    };
                }
            }
            return none;
        }

        public static string Line(string symbol, double high, double low, double stop, double target)
        {
            return symbol + " popped to " + P(high) + ", flushed to " + P(low) +
                   " and just turned up off a higher low - buying the bottom pivot. My stop is under the flush low at " +
                   P(stop) + ", and I take it at " + P(target) + ", half the flush back.";
        }

        private static string P(double v)
        {
            // Prices under $1 get four decimals, all others two.
            return "$" + v.ToString(v < 1 ? "0.0000" : "0.00", CultureInfo.InvariantCulture);
        }
    }
}
