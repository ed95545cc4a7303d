using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    // The spike guard: a buy is held back while the recent bars show a
    // spike, while the price stands well above its recent low, or while it
    // stands well above its VWAP. No bars means no finding.
    //
    // SAFETY: nothing in this class places an order; it only reads bars
    // and answers.
    public static class CalrarelSpikeGuard
    {
        public const double UpFromLowPercent = 5;
        public const double OverVwapPercent = 5;
        public const int LowMinutes = 15;
        public const double RunPercent = 20;
        public const int RunMinutes = 15;
        public const int QuietMinutes = 30;
        public const double NoBarsSeconds = 90;

        // Whether buying now would chase: a spike in the bars first, then a
        // run up from the recent low, then a stretch over VWAP.
        public static CalrarelSpikeGuard.Chase Check(IList<TimoBar> bars, long nowT, double price)
        {
            // !(price > 0) also rejects NaN; with no bars or no price nothing is held back.
            if (bars == null || bars.Count == 0 || !(price > 0)) return CalrarelSpikeGuard.Chase.None;
            // Order matters: a spike outranks a run, and a run outranks a VWAP stretch, so only
            // the first finding is reported.
            if (null != CalrarelSpikeGuard.Find(bars, nowT, price)) return CalrarelSpikeGuard.Chase.Spike;
            var low = CalrarelSpikeGuard.RecentLow(bars, nowT);
            // Example: a low of 10.00 holds back buys at 10.50 and above.
            if (low.HasValue && price >= low.Value * (1 + UpFromLowPercent / 100.0)) return CalrarelSpikeGuard.Chase.Run;
            var vwap = CalrarelSpikeGuard.Vwap(bars, nowT);
            if (vwap.HasValue && price >= vwap.Value * (1 + OverVwapPercent / 100.0)) return CalrarelSpikeGuard.Chase.Vwap;
            return CalrarelSpikeGuard.Chase.None;
        }

        // A line for a skipped symbol, saying why it was left alone.
        public static string Line(string symbol, CalrarelSpikeGuard.Chase why, IList<TimoBar> bars, long nowT, double price, Func<long, DateTime> toLocal = null)
        {
            switch (why)
            {
                case CalrarelSpikeGuard.Chase.Spike:
                    var spike = CalrarelSpikeGuard.Find(bars, nowT, price);
                    // The resume time is left out when no converter is given or the spike is no
                    // longer found.
                    var until = spike == null || toLocal == null ? "" : " I'll look again after " + toLocal(spike.QuietUntilT).ToString("h:mm", System.Globalization.CultureInfo.InvariantCulture) + ".";
                    // Math.Max keeps a spike made within one bar from being spoken as "0 minutes".
                    return symbol + " just spiked " + (spike == null ? "" : Math.Round(spike.RunPercentUp).ToString("0", System.Globalization.CultureInfo.InvariantCulture) + "% in " + Math.Max(1, Math.Round(spike.Minutes)).ToString("0", System.Globalization.CultureInfo.InvariantCulture) + " minutes") + " - I let a spike settle before I buy." + until;
                case CalrarelSpikeGuard.Chase.Run:
                    var low = CalrarelSpikeGuard.RecentLow(bars, nowT);
                    return symbol + " is up " + (low.HasValue ? Math.Round((price / low.Value - 1) * 100).ToString("0", System.Globalization.CultureInfo.InvariantCulture) + "% " : "") + "in the last " + CalrarelSpikeGuard.LowMinutes + " minutes - I don't chase it; I buy when it comes back to me.";
                case CalrarelSpikeGuard.Chase.Vwap:
                    var vwap = CalrarelSpikeGuard.Vwap(bars, nowT);
                    return symbol + " is " + (vwap.HasValue ? Math.Round((price / vwap.Value - 1) * 100).ToString("0", System.Globalization.CultureInfo.InvariantCulture) + "% " : "") + "over its VWAP - stretched; I buy it closer to VWAP, not up here.";
                default:
                    return null;
            }
        }

        // The delay window: a symbol is held while bars are awaited, and
        // trades once NoBarsSeconds have passed since it was first asked.
        public static bool HoldsForBars(DateTime firstAsked, DateTime now)
        {
            // Example: first asked at 9:31:00, the symbol is held until 9:32:30.
            return (now - firstAsked).TotalSeconds < NoBarsSeconds;
        }

        // Whether the guard applies: only in the automatic session, never
        // for shorts, never while a person drives, and never for QQQ.
        public static bool Covers(bool tigmoSession, bool isShort, bool personNow, string symbol)
        {
            // Symbol comparison ignores case, so "qqq" is exempt too.
            return tigmoSession && !isShort && !personNow && !string.Equals(symbol, "QQQ", StringComparison.OrdinalIgnoreCase);
        }

        public sealed class Spike
        {
            public double Base, High;
            public long BaseT, HighT;
            /// <summary>
            /// A zero Base gives 0 rather than infinity.
            /// </summary>
            public double RunPercentUp { get { return Base > 0 ? (High / Base - 1) * 100.0 : 0; } }
            public double Minutes { get { return (HighT - BaseT) / 60.0; } }
            /// <summary>
            /// Times are in seconds; a high at T gives T + 1800.
            /// </summary>
            public long QuietUntilT { get { return HighT + QuietMinutes * 60L; } }
        }

        public enum Chase
        {
            None,
            Run,
            Vwap,
            Spike,
        }

        public static System.Nullable<double> Vwap(IList<TimoBar> bars, long nowT)
        {
            if (null == bars) return null;
            double pv = 0, vol = 0;
            foreach (var b in bars)
                if (b.T <= nowT && 0 < b.V) { pv += (b.H + b.L + b.C) / 3 * b.V; vol += b.V; }
            // Null when no qualifying volume exists, so Check skips the VWAP test.
            return 0 < vol ? (double?)(pv / vol) : null;
        }

        public static System.Nullable<double> RecentLow(IList<TimoBar> bars, long nowT)
        {
            if (null == bars) return null;
            double low = double.MaxValue;
            foreach (var b in bars)
                if (b.T >= nowT - CalrarelSpikeGuard.LowMinutes * 60L && nowT >= b.T && 0 < b.L) low = Math.Min(low, b.L);
            return double.MaxValue == low ? (double?)null : low;
        }

        // The highest high of the last thirty minutes (or the live `last`,
        // when it is higher) against the lowest low in the RunMinutes before
        // that high - null when the rise stays under `runPercent`.
        public static Spike Find(IList<TimoBar> bars, long nowT, double last = 0, double runPercent = RunPercent)
        {
            if (bars == null || bars.Count == 0)
                return null;
            // Sorting lets the base search stop at the high's index, so the base can never come
            // after the high.
            var sorted = bars.OrderBy(x => x.T).ToList();
            int top = -1;
            double high = 0;
            for (int i = 0; i < sorted.Count; i++)
                if (sorted[i].T >= nowT - 30 * 60L && sorted[i].T <= nowT && sorted[i].H > high) { high = sorted[i].H; top = i; }
            if (top < 0)
                return null;
            long highT = sorted[top].T;
            // A live price above the bar high becomes the high at nowT, but the base window stays
            // anchored to the bar high's time.
            if (last > high) { high = last; highT = nowT; }
            double baseLow = double.MaxValue;
            long baseT = 0;
            for (int i = 0; i <= top; i++)
                if (sorted[i].T >= sorted[top].T - RunMinutes * 60L && sorted[i].L > 0 && sorted[i].L < baseLow) { baseLow = sorted[i].L; baseT = sorted[i].T; }
            if (baseLow == double.MaxValue || baseLow <= 0 || high / baseLow - 1 < runPercent / 100.0)
                return null;
            return new Spike { Base = baseLow, High = high, BaseT = baseT, HighT = highT };
        }
    }
}
