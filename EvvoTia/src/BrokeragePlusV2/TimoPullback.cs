using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    // What Timo is reading off the tape.
    //
    // A stock that ran makes a high, falls back, and is going to do one of two things: roll
    // over (the top) or turn and climb (the pullback). The two look the same for a few bars,
    // so they are told apart by how deep the pullback has come back, where it held and whether
    // the volume dried up. Buy the discount, not the high.
    //
    // isShort mirrors the bars about VWAP, so the same rules dip-buy on the way up and sell the
    // bounce (the premium) on the way down. Bars are oldest-to-newest.
    public static class TimoPullback
    {
        public enum Lane { None, Pullback, Discount, Premium, HigherLow, Breakout, Pivot, Thirds }
        public enum Level { None, Vwap, Retrace, Support }
        public enum State { None, Watching, Go }

        public sealed class PullbackParams
        {
            public double MinDayPct = 3;
            public double MinLegPct = 2;
            public double RetraceMin = 0.38;
            public double RetraceMax = 0.62;
            public double AboveVwapPct = 1;
            public double VwapTouchPct = 0.5;
            public double DryUp = 0.8;
            public int MinBars = 15;
            public int FreshBars = 8;
        }

        public sealed class PremiumParams
        {
            public double MinDayPct = 30;
            public double MinDropPct = 3;
            public double BounceMin = 0.38;
            public double BounceMax = 0.9;
            public double VwapTouchPct = 0.7;
            public int MinBars = 15;
            public int FreshBars = 8;
        }

        public static readonly PullbackParams DefaultPullback = new PullbackParams();
        public static readonly PremiumParams DefaultPremium = new PremiumParams();

        public sealed class Read
        {
            public State State;
            public string Words;
            public bool Short;
            public double? Extreme;
            public double? Vwap;
            public double? Pullback;
            public double? Retrace;
            public Level Level;
            public double? Stop;
            public double? Target;
        }

        public const double NearHighDayPercent = 3;
        public const double BaseMinOffHighPercent = 10;

        // All money is shown as a price.
        static string P(double n)
        {
            return "$" + n.ToString(n < 1 ? "0.0000" : "0.00", CultureInfo.InvariantCulture);
        }

        static string Pct(double share)
        {
            return Math.Round(share * 100).ToString("0", CultureInfo.InvariantCulture);
        }

        static Read NoneRead(bool isShort, string words)
        {
            return new Read { State = State.None, Words = words, Short = isShort };
        }

        public static List<TimoBar> Closed(IEnumerable<TimoBar> bars, long nowSec)
        {
            return (bars ?? Enumerable.Empty<TimoBar>()).Where(b => b.T + 60 <= nowSec).ToList();
        }

        // VWAP so far today, the line a rested buyer defends.
        public static double? VwapOf(IEnumerable<TimoBar> bars)
        {
            double pv = 0, vol = 0;
            foreach (var b in bars ?? Enumerable.Empty<TimoBar>())
            {
                pv += (b.H + b.L + b.C) / 3 * b.V;
                vol += b.V;
            }
            return vol > 0 ? pv / vol : (double?)null;
        }

        // Price reflected about the centre line `v`: a down day and a rise are the same
        // pattern on opposite sides, so one read serves both.
        // Volume is unchanged.
        static List<TimoBar> Mirror(List<TimoBar> bars, double v)
        {
            return bars.Select(b => new TimoBar(b.T, 2 * v - b.O, 2 * v - b.L, 2 * v - b.H, 2 * v - b.C, b.V)).ToList();
        }

        // Index of the highest / lowest value between `from` and `to`. On a tie the last one
        // wins, so the turn is read off the latest bar that matched the extreme.
        static int LastIndexOfMax(IList<TimoBar> bars, Func<TimoBar, double> f, int from = 0, int to = -1)
        {
            if (to < 0) to = bars.Count - 1;
            int idx = from;
            for (int i = from; i <= to; i++)
                if (f(bars[i]) >= f(bars[idx])) idx = i;
            return idx;
        }

        static int LastIndexOfMin(IList<TimoBar> bars, Func<TimoBar, double> f, int from = 0, int to = -1)
        {
            if (to < 0) to = bars.Count - 1;
            int idx = from;
            for (int i = from; i <= to; i++)
                if (f(bars[i]) <= f(bars[idx])) idx = i;
            return idx;
        }

        /// <summary>
        /// Where Timo sits in the pullback after a run, read off today's closed bars. On the
        /// short side the bars are mirrored about VWAP, so the same rules read the bounce.
        /// Only the chart is needed, no level two.
        /// </summary>
        public static Read PullbackRead(string symbol, IEnumerable<TimoBar> barsIn, double last,
            double? dayPct, long nowSec, bool isShort = false, PullbackParams prm = null)
        {
            prm = prm ?? DefaultPullback;

            // Indexed by oldest-first over a mirrored copy, so the read on a rise is turned to a
            // fall without writing it twice; on a long call the mirror is the identity.
            var closed = Closed(barsIn, nowSec);
            if (closed.Count < prm.MinBars || last <= 0)
                return NoneRead(isShort, symbol + ": not enough of today's bars to read a pullback yet.");
            var tv = VwapOf(closed);
            if (tv == null)
                return NoneRead(isShort, symbol + " has no volume yet, so there is no VWAP to play a pullback against.");
            double vwap = tv.Value;

            // Mirroring about VWAP leaves VWAP where it is, so `vwap` holds for both sides; `last`
            // is reflected the same way so it can be compared with the mirrored bars.
            var bars = isShort ? Mirror(closed, vwap) : closed;
            double end = isShort ? 2 * vwap - last : last;

            // A down day shows a negative change, so on the short side its sign is flipped and one
            // threshold check covers both directions.
            double? day = dayPct.HasValue ? (isShort ? -dayPct.Value : dayPct.Value) : (double?)null;
            // Converts a mirrored price back to a real one; reflecting twice returns the original,
            // e.g. vwap 10 and mirrored 8 give 12.
            Func<double, double> real = n => isShort ? 2 * vwap - n : n;
            string upDown = isShort ? "down" : "up";

            if (day == null || day.Value < prm.MinDayPct)
                return NoneRead(isShort, symbol + " isn't " + upDown + " enough on the day for a pullback play.");

            int himax = LastIndexOfMax(bars, b => b.H);
            // The live price counts toward the high, so a print above every closed bar lifts the
            // extreme before the closed bars show it.
            double high = Math.Max(bars[himax].H, end);
            if (high < vwap * (1 + prm.AboveVwapPct / 100))
                return NoneRead(isShort, symbol + " wasn't well " + (isShort ? "under" : "above") + " VWAP at its " + (isShort ? "low" : "high") + ".");

            // The leg's start is looked for in at most the 90 bars up to the high, about an hour
            // and a half of one-minute bars, so an early-morning low does not stretch the leg.
            int looklo = Math.Max(0, himax - 90);
            int lomin = LastIndexOfMin(bars, b => b.L, looklo, himax);
            Func<List<TimoBar>, double> avgV = bs => bs.Count == 0 ? 0 : bs.Average(b => b.V);
            double before = bars[lomin].L;
            // The leg is never negative because the search range includes the high bar itself; the
            // MinLegPct check below rejects a flat leg before anything divides by it.
            double leg = high - before;

            if (leg / high < prm.MinLegPct / 100)
                return NoneRead(isShort, symbol + " has no leg " + upDown + " to pull back from yet.");

            // Closed bars after the high.
            var since = bars.Skip(himax + 1).ToList();
            if (since.Count < 2)
                return NoneRead(isShort, symbol + " is still at its " + (isShort ? "low" : "high") + ": nothing to buy yet.");

            int lo2 = 0;
            for (int i = 0; i < since.Count; i++) if (since[i].L < since[lo2].L) lo2 = i;
            // Taking `end` into account means a live drop below the closed lows deepens the
            // pullback right away.
            double pullLow = Math.Min(since[lo2].L, end);
            // Share of the leg given back; e.g. high 11, start 9, pull low 10.2 gives 0.8 / 2 =
            // 0.40, inside the default 0.38 to 0.62 band.
            double retrace = (high - pullLow) / leg;

            // Where it holds: back at VWAP, inside the retrace band, or back at the leg's start as a base.
            bool atVwap = pullLow <= vwap * (1 + prm.VwapTouchPct / 100)
                         && pullLow >= vwap * (1 - prm.VwapTouchPct / 100);
            bool healthy = retrace >= prm.RetraceMin && retrace <= prm.RetraceMax;
            // A base needs at least 10 bars after the high and a low within 0.7% of the leg's
            // start, e.g. start 10.00 allows 9.93 to 10.07.
            bool basing = since.Count >= 10 && Math.Abs(pullLow - before) / before <= 0.007;

            string what = isShort ? "bounce" : "pullback";
            if (!healthy && !atVwap && !basing)
            {
                // Too shallow is only a wait, but too deep (past RetraceMax with no VWAP or base
                // hold) ends the read.
                if (retrace < prm.RetraceMin)
                    return Result(State.Watching, symbol + " ran to " + P(real(high)) + " and is " + (isShort ? "bouncing" : "pulling back") + ": " + Pct(retrace) + "% of the leg so far, not deep enough to buy yet.");
                return Result(State.None, symbol + " gave back " + Pct(retrace) + "% of its leg: more than a " + what + ", so I'm not " + (isShort ? "shorting" : "buying") + " it.");
            }

            // VWAP outranks the retrace band, which outranks the base, when more than one holds at
            // once.
            Level level = atVwap ? Level.Vwap : healthy ? Level.Retrace : Level.Support;

            // It has to leave the volume the move came in on behind. A pullback that still
            // has heavy volume is not over yet.
            var legBars = bars.Skip(lomin).Take(himax - lomin + 1).ToList();
            // A base at the leg's start skips the volume test, and so does a leg under 3 bars,
            // whose average is too thin to compare.
            bool dried = level == Level.Support || legBars.Count < 3
                || avgV(since) <= prm.DryUp * avgV(legBars);
            if (!dried)
                return Result(State.Watching, symbol + "'s " + what + " still has heavy volume: I'm waiting for the " + (isShort ? "buying" : "selling") + " to dry up.", level);

            // TRIGGER. A green bar that held the pullback low, with price pushing over its high,
            // inside `FreshBars` bars of the pullback bottom.
            var last_bar = bars[bars.Count - 1];
            // The pullback low's index in `bars` is himax + 1 + lo2, since `since` starts one bar
            // after the high; e.g. 40 bars, high at 20, lo2 = 3 gives 39 - 24 = 15 bars since the
            // low.
            int barsSinceLow = bars.Count - 1 - (himax + lo2 + 1);
            // Go needs all four: a green last bar, its low not under the pullback low, the live
            // price over its high, and the low still fresh.
            bool go = last_bar.C > last_bar.O && last_bar.L >= pullLow
                && end > last_bar.H && barsSinceLow <= prm.FreshBars;

            // The stop sits at least one cent, or 0.1% of price if larger, under the pullback low;
            // e.g. a 20.00 low gives 19.98.
            double stop = pullLow - Math.Max(0.01, pullLow * 0.001);
            string tagged = level == Level.Vwap ? (isShort ? "bounced" : "pulled back") + " to VWAP at " + P(vwap)
                : level == Level.Support ? "came back to test " + P(real(before)) + " again and held"
                : (isShort ? "bounced " : "pulled back ") + Pct(retrace) + "% of the way";
            return go ? Result(State.Go, symbol + " ran " + (isShort ? "down to " : "to ") + P(real(high)) + ", " + tagged + " and just turned " + (isShort ? "down" : "up") + ". I'm " + (isShort ? "selling the bounce, not chasing the low" : "buying the dip, not chasing the high") + ". Stop " + (isShort ? "over " + P(real(stop)) : "under " + P(stop)) + ".", level, stop)
                : Result(State.Watching, symbol + " ran to " + P(real(high)) + ", " + tagged + ". I'm watching for the turn.", level, stop);

            // Every number is turned back to real prices on the way out.
            Read Result(State s, string w, Level lv = Level.None, double? stopAt = null)
            {
                return new Read
                {
                    State = s,
                    Words = w,
                    Short = isShort,
                    Extreme = real(high),
                    Vwap = vwap,
                    Pullback = real(pullLow),
                    Retrace = retrace,
                    Level = lv,
                    Stop = stopAt == null ? (double?)null : real(stopAt.Value),
                    Target = s == State.Go ? (double?)real(high) : null
                };
            }
        }

        /// <summary>Its mirror: a big gainer that failed from its high, sold on the way back up.</summary>
        public static Read PremiumRead(string symbol, IEnumerable<TimoBar> barsIn, double last,
            double? dayPct, long nowSec, PremiumParams prm = null)
        {
            prm = prm ?? DefaultPremium;
            var bars = Closed(barsIn, nowSec);
            if (bars.Count < prm.MinBars || last <= 0)
                return NoneRead(true, symbol + ": not enough of today's bars to read a bounce yet.");
            if (dayPct == null || dayPct.Value < prm.MinDayPct)
                return NoneRead(true, symbol + " isn't up enough on the day for a premium short.");
            var tv = VwapOf(bars);
            if (tv == null)
                return NoneRead(true, symbol + " has no VWAP yet.");
            double vwap = tv.Value;

            // The fall from the day's high to the low after it, and the way it has come back.
            int peakIdx = LastIndexOfMax(bars, b => b.H);
            double peak = bars[peakIdx].H;
            // The live price at or over the closed high means no lower high yet, so nothing is
            // shorted.
            if (last >= peak)
                return NoneRead(true, symbol + " is still making new highs: I don't short that.");

            var afterPeak = bars.Skip(peakIdx + 1).ToList();
            if (afterPeak.Count < 3)
                return NoneRead(true, symbol + " is still at its high: nothing to short yet.");
            int troughIdx = LastIndexOfMin(afterPeak, b => b.L);
            double trough = afterPeak[troughIdx].L;
            double fall = peak - trough;
            if (fall / peak < prm.MinDropPct / 100)
                return NoneRead(true, symbol + " hasn't fallen far enough from its high to call it failing.");

            var afterTrough = afterPeak.Skip(troughIdx + 1).ToList();
            // With no bars after the trough the live price alone is the bounce high; the 0
            // placeholder only loses to a positive `last`.
            double bounceHigh = Math.Max(afterTrough.Count > 0 ? afterTrough.Max(b => b.H) : 0, last);
            if (bounceHigh >= peak)
                return NoneRead(true, symbol + " bounced all the way back to its high: not a lower high, so I don't short it.");
            double bounce = (bounceHigh - trough) / fall;

            // Where the bounce stopped: back at VWAP counts whatever share of the fall it won back.
            bool atVwap = Math.Abs(bounceHigh - vwap) / vwap <= prm.VwapTouchPct / 100;
            // No bars after the trough yet means the low has only just printed, so it stays a
            // watch.
            if (afterTrough.Count == 0 || (bounce < prm.BounceMin && !atVwap))
                return Result(State.Watching, symbol + " fell from " + P(peak) + " and is only starting to bounce: " + Pct(bounce) + "% of the fall so far.", Level.None, null);
            if (bounce > prm.BounceMax && !atVwap)
                return Result(State.None, symbol + " won back most of its fall: I'm not selling that bounce.", Level.None, null);

            Level level = atVwap ? Level.Vwap : Level.Retrace;

            // TRIGGER: the last closed bar is red, stayed under the bounce high, and price has broken
            // its low, inside `FreshBars` bars of the bounce high.
            var last2 = bars[bars.Count - 1];
            int bhMax = afterTrough.Count > 0 ? LastIndexOfMax(afterTrough, b => b.H) : 0;
            // `afterPeak` starts at peakIdx + 1 and `afterTrough` at troughIdx + 1 inside it, so
            // the bounce high sits at peakIdx + 1 + troughIdx + 1 + bhMax in `bars`.
            int barsSinceHigh = bars.Count - 1 - (peakIdx + 1 + troughIdx + 1 + bhMax);
            bool go = last2.C < last2.O && last2.H <= bounceHigh && last < last2.L
                && barsSinceHigh <= prm.FreshBars;

            // The short stop sits at least one cent, or 0.1% if larger, over the bounce high,
            // mirroring the long stop.
            double stop = bounceHigh + Math.Max(0.01, bounceHigh * 0.001);
            string tagged = level == Level.Vwap ? "bounced back to VWAP at " + P(vwap) : "bounced " + Pct(bounce) + "% of the way back";
            return go ? Result(State.Go, symbol + " ran " + Math.Round(dayPct.Value).ToString("0", CultureInfo.InvariantCulture) + "% and just made a lower high. It " + tagged + " and is rolling over. I'm shorting the bounce, selling at a premium instead of chasing it down. Stop above " + P(stop) + ".", level, stop)
                : Result(State.Watching, symbol + " ran " + Math.Round(dayPct.Value).ToString("0", CultureInfo.InvariantCulture) + "% and just made a lower high. It " + tagged + ". I'm watching for it to roll over.", level, stop);

            Read Result(State s, string w, Level lv, double? stopAt)
            {
                return new Read
                {
                    State = s,
                    Words = w,
                    Short = true,
                    Extreme = peak,
                    Vwap = vwap,
                    Pullback = bounceHigh,
                    Retrace = bounce,
                    Level = lv,
                    Stop = stopAt,
                    Target = s == State.Go ? (double?)trough : null
                };
            }
        }

        /// <summary>
        /// A stock up on the day that pulled back well off its high and is building a base of
        /// higher lows above the pullback low. A break over the last two bars' high is where a
        /// position is opened. No level two: this is what the chart can tell you when there is none.
        /// </summary>
        public static Read BaseTurnRead(string symbol, IEnumerable<TimoBar> barsIn, double last,
            double? dayPct, long nowSec)
        {
            var bars = Closed(barsIn, nowSec);
            // These reads leave Short unset, so it stays false: this lane is long only.
            Func<string, Read> none = w => new Read { State = State.None, Words = w };
            // How this does not fire ----------------------------------------------------------
            if (bars.Count < 20 || last <= 0)
                return none(symbol + ": not enough of today's bars to read a base yet.");
            if (dayPct == null || dayPct.Value < NearHighDayPercent)
                return none(symbol + " isn't up enough on the day for a base buy.");
            int hi = LastIndexOfMax(bars, b => b.H);
            double high = bars[hi].H;
            // The high has to be at least five closed bars old before a base can form under it.
            if (hi >= bars.Count - 5)
                return none(symbol + " is still near its high: no pullback to build a base from.");
            // The pull low is searched only after the high, so a pre-high low never counts as the
            // base floor.
            int lowIdx = LastIndexOfMin(bars, b => b.L, hi + 1);
            double pullLow = bars[lowIdx].L;
            // Needs at least a 5% drop from high to pull low, and below it must stay more than 10%
            // off the high.
            if ((high - pullLow) / high < 0.05)
                return none(symbol + " hasn't pulled back far enough for a base buy.");
            if (last > high * 0.9)
                return none(symbol + " is still near its high: that's a range, not a deep pullback.");
            var since = bars.Skip(lowIdx + 1).ToList();

            // How this does not fire ----------------------------------------------------------
            if (since.Count < 4)
                return none(symbol + " only just made its pullback low: no base yet.");
            if (since.Count > 30)
                return none(symbol + "'s base is too old to call a turn.");
            double baseLow = Math.Min(since.Min(b => b.L), last);
            // Allows a 0.3% wick under the pullback low before calling it broken, e.g. a 10.00 low
            // tolerates 9.97.
            if (baseLow < pullLow * 0.997)
                return none(symbol + " broke its pullback low: no base.");
            // Some bar after the low must have reached 1.5% over it, so a flat line on the low is
            // not a base.
            if (since.Max(b => b.H) < pullLow * 1.015)
                return none(symbol + " hasn't bounced off its pullback low yet.");
            // A base sitting on the pullback low that has tested it more than once is not yet
            // a higher low.
            bool belowBase = baseLow > pullLow * 1.003;
            int lowTests = since.Count(b => b.L <= pullLow * 1.003);
            if (!belowBase && lowTests > 1)
                return none(symbol + " is testing its low again: I wait for a higher low.");
            // The last three closed bars may not make falling lows, each under the one before.
            var recent = bars.Skip(bars.Count - Math.Min(3, bars.Count)).ToList();
            if (recent.Zip(recent.Skip(1), (a, b) => b.L < a.L).All(x => x)) return none(symbol + "'s lows aren't rising yet.");
            double lastHigh = bars.Skip(bars.Count - Math.Min(2, bars.Count)).Max(b => b.H);
            var vwap = VwapOf(bars);
            double stop = pullLow - Math.Max(0.01, pullLow * 0.001);
            var result = new Read
            {
                State = State.Watching,
                Extreme = high,
                Pullback = pullLow,
                Vwap = vwap,
                Stop = stop,
                Level = Level.Support,
                Retrace = (high - pullLow) / high
            };
            if (last <= lastHigh)
            {
                result.Words = symbol + " pulled back to " + P(pullLow) + " and is building a base of higher lows. I'm watching for it to break up.";
                return result;
            }
            result.State = State.Go;
            // VWAP is the target only when it is at least 2% above the entry price; otherwise
            // there is no target.
            result.Target = vwap != null && vwap.Value >= last * 1.02 ? vwap : (double?)null;
            result.Words = symbol + " ran to " + P(high) + ", pulled back to " + P(pullLow) + ", built a base of higher lows and just broke up. I'm buying the turn off the base - a discount, not a chase. Stop under " + P(pullLow)
                + (result.Target != null ? ", VWAP at " + P(result.Target.Value) + " is the target" : "") + ".";
            return result;
        }

        /// <summary>
        /// The stock is up on the day, it has flushed to a low, bounced off it, and come back down
        /// to hold near that low a second time without taking it out. A push over the last bar's
        /// high is the buy.
        /// </summary>
        public static Read HigherLowRead(string symbol, IEnumerable<TimoBar> barsIn, double last,
            double? dayPct, long nowSec)
        {
            var bars = Closed(barsIn, nowSec);
            if (bars.Count < 20 || last <= 0)
                return NoneRead(false, symbol + ": not enough of today's bars to read a higher low yet.");
            if (dayPct == null || dayPct.Value < NearHighDayPercent)
                return NoneRead(false, symbol + " isn't up enough on the day for a higher-low buy.");

            var tv = VwapOf(bars);
            // The day's low is the latest bar at the lowest low, and it must leave at least 10
            // closed bars after it.
            int lo = LastIndexOfMin(bars, b => b.L);
            double low = bars[lo].L;
            double dayHigh = bars.Max(b => b.H);
            // With `bars.Count` of 20 the low may be at index 9 at the latest, leaving bars 10 to
            // 19 to bounce and retest.
            if (lo > bars.Count - 11)
                return NoneRead(false, symbol + " only just made its low: nothing to retest yet.");
            if ((dayHigh - low) / dayHigh < 0.05)
                return NoneRead(false, symbol + " hasn't flushed far enough from its high for a higher-low buy.");

            var afterLow = bars.Skip(lo + 1).ToList();
            // A low 10 bars back guarantees `afterLow` is not empty here.
            int hi = LastIndexOfMax(afterLow, b => b.H);
            double bounceHigh = afterLow[hi].H;
            // It must have bounced first. A stock still on the low is falling, not turning.
            if (bounceHigh < low * 1.015)
                return NoneRead(false, symbol + " hasn't bounced off its low yet.");

            var afterBounce = afterLow.Skip(hi + 1).ToList();
            if (afterBounce.Count < 2)
                return new Read { State = State.None, Words = symbol + " is still bouncing: I wait for the retest.", Extreme = bounceHigh };

            // Back NEAR the low, not through it. A retest that takes the low out is not a
            // higher low, it is a lower one.
            int retestIdx = LastIndexOfMin(afterBounce, b => b.L);

            // And it must actually have come back down near the low.
            double higherLow = Math.Min(afterBounce[retestIdx].L, last);
            // The retest may go at most 0.3% under the first low and at most 3% over it.
            if (higherLow < low * 0.997)
                return new Read { State = State.None, Words = symbol + " broke its low on the retest: no higher low.", Extreme = bounceHigh };
            if (higherLow > low * 1.03)
                return new Read { State = State.None, Words = symbol + " is not back near its low: that is not a retest.", Extreme = bounceHigh };

            double stop = low - Math.Max(0.01, low * 0.001);
            double? vwapTarget = tv != null && tv.Value >= last * 1.02 ? tv : null;
            var lastBar = bars[bars.Count - 1];
            // The retest bar's index in `bars` is lo + 1 + hi + 1 + retestIdx, because `afterLow`
            // starts one bar after the low and `afterBounce` one bar after the bounce high.
            int barsSinceRetest = bars.Count - 1 - (lo + 1 + hi + 1 + retestIdx);
            bool go = lastBar.C > lastBar.O && lastBar.L >= higherLow && last > lastBar.H && barsSinceRetest <= 8;
            // Within 0.3% of the first low it reads as a double bottom, above that as a true
            // higher low.
            string held = higherLow > low * 1.003 ? "held a higher low" : "held its low a second time";
            var result = new Read
            {
                Extreme = dayHigh,
                Pullback = higherLow,
                Vwap = tv,
                Stop = stop,
                Level = Level.Support
            };
            if (!go)
            {
                result.State = State.Watching;
                result.Words = symbol + " flushed to " + P(low) + ", bounced, and " + held + " at " + P(higherLow) + ". I'm watching for the turn up.";
                return result;
            }
            result.State = State.Go;
            // VWAP 2% or more above is preferred; failing that the bounce high if it is at least
            // 1% away, else no target.
            result.Target = vwapTarget ?? (bounceHigh >= last * 1.01 ? (double?)bounceHigh : null);
            result.Words = symbol + " flushed to " + P(low) + ", bounced, " + held + " at " + P(higherLow) + " and just turned up. I'm buying the retest, not chasing. Stop under " + P(stop)
                + (vwapTarget != null ? ", VWAP at " + P(vwapTarget.Value) + " is the target" : "") + ".";
            return result;
        }

        /// <summary>
        /// Whether the last price is within `pct` percent of the day's high.
        /// </summary>
        public static bool NearHighOfDay(IEnumerable<TimoBar> barsIn, double last, long nowSec, double pct = 1)
        {
            var bars = Closed(barsIn, nowSec);
            if (bars.Count == 0 || last <= 0) return false;
            double high = Math.Max(bars.Max(b => b.H), last);
            return last >= high * (1 - pct / 100);
        }

        /// <summary>
        /// It spiked and came all the way back down: under its own volume-weighted average price
        /// AND well off its high. Reaching the VWAP alone is the thing that happens on every clean,
        /// unbuyable move - price pulls toward the line - so the high has to have been given up too.
        /// </summary>
        public static bool FailedBelowVwap(IEnumerable<TimoBar> barsIn, double last, long nowSec)
        {
            var bars = Closed(barsIn, nowSec);
            var v = VwapOf(bars);
            if (bars.Count == 0 || v == null || last <= 0) return false;
            return last < v.Value && last < bars.Max(b => b.H) * (1 - 5.0 / 100);
        }

        /// <summary>
        /// The day's high is at least `minutes` old and nothing since has come back within 0.3%
        /// of it. `minutesSinceHigh` is how long ago the high printed.
        /// </summary>
        public static bool StalledTop(IEnumerable<TimoBar> barsIn, double last, long nowSec, out int minutesSinceHigh, int minutes = 30)
        {
            minutesSinceHigh = 0;
            var bars = Closed(barsIn, nowSec);
            if (bars.Count == 0 || last <= 0) return false;
            int hiIdx = LastIndexOfMax(bars, b => b.H);
            double hi = bars[hiIdx].H;
            // Minutes are counted from the high bar's open, so a high in the bar that just closed
            // already reads about one minute.
            double since = Math.Max(0, (nowSec - bars[hiIdx].T) / 60.0);
            // The bars after the high, and the live price, must all stay 0.3% under it; e.g. a
            // 10.00 high needs them under 9.97.
            double tail = Math.Max(bars.Skip(hiIdx + 1).Select(b => (double?)b.H).DefaultIfEmpty(0).Max() ?? 0.0, last);
            minutesSinceHigh = (int)Math.Round(since);
            return since >= minutes && tail < hi * (1 - 0.3 / 100.0);
        }

        /// <summary>
        /// One place that makes the pullback, higher-low and base-turn reads and keeps the first
        /// GO. `Turn` returns the winning lane through `lane`.
        /// </summary>
        public static Read Turn(string symbol, IEnumerable<TimoBar> bars, double last, double? dayPct, long nowSec, bool isShort, out Lane lane)
        {
            // A List is passed through as it is, so the three reads below don't each enumerate the
            // input again.
            var list = bars as List<TimoBar> ?? (bars ?? Enumerable.Empty<TimoBar>()).ToList();
            lane = Lane.Pullback;
            var read = PullbackRead(symbol, list, last, dayPct, nowSec, isShort);
            // Lanes are tried in order and the first Go wins; the higher-low and base lanes run
            // only on the long side.
            if (!isShort && read.State != State.Go)
            {
                var region = HigherLowRead(symbol, list, last, dayPct, nowSec);
                if (region.State == State.Go) { read = region; lane = Lane.HigherLow; }
            }
            if (!isShort && read.State != State.Go)
            {
                var basing = BaseTurnRead(symbol, list, last, dayPct, nowSec);
                // A base turn is reported under the HigherLow lane, so target and booking text
                // treat it like a retest.
                if (basing.State == State.Go) { read = basing; lane = Lane.HigherLow; }
            }
            // A long GO that is not off a support level is dropped when the high has stalled:
            // that is a range, not a dip.
            if (!isShort && read.State == State.Go && read.Level != Level.Support
                && StalledTop(list, last, nowSec, out _))
                read = new Read { State = State.None, Words = symbol + " has gone too long without a new high: that is a stalled range, not a dip.", Short = false };
            return read;
        }

        public sealed class Decision
        {
            public Verdict Verdict;
            public Read Read;
            public Lane Lane;
            public int MinutesSinceHigh;
            public string Words;
        }

        public enum Verdict { Usual, Go, AtHigh, BelowVwap, Stalled }

        /// <summary>
        /// The ordered decision a long entry runs through: the turn (pullback, higher low, base),
        /// then at the high, then below VWAP, then stalled.
        /// </summary>
        public static Decision JudgeLong(string symbol, IEnumerable<TimoBar> bars, double last, double? dayPct, long nowSec, bool bothSides)
        {
            var result = new Decision { Verdict = Verdict.Usual };
            // Null bars, no day change, or a gain under NearHighDayPercent leaves the verdict
            // Usual with no read.
            if (bars == null || dayPct == null || dayPct.Value < NearHighDayPercent) return result;
            var list = bars as List<TimoBar> ?? bars.ToList();
            Lane lane;
            var read = Turn(symbol, list, last, dayPct, nowSec, false, out lane);
            if (read.State == State.Go) { result.Verdict = Verdict.Go; result.Read = read; result.Lane = lane; result.Words = read.Words; return result; }
            // The checks run in order and the first that matches sets the verdict, so a stock at
            // its high is never also called stalled.
            if (NearHighOfDay(list, last, nowSec))
            {
                result.Verdict = Verdict.AtHigh;
                result.Words = symbol + " is up " + Math.Round(dayPct.Value).ToString("0", CultureInfo.InvariantCulture) + "% and right at its high. Most breakouts fail - I'm waiting for the pullback instead of buying the high.";
                return result;
            }
            if (FailedBelowVwap(list, last, nowSec))
            {
                result.Verdict = Verdict.BelowVwap;
                result.Words = symbol + " failed from its high and is under VWAP: direction first, so I'm not buying the bounce at market. I wait for a higher low to turn up.";
                return result;
            }
            int stallMins;
            if (StalledTop(list, last, nowSec, out stallMins))
            {
                result.Verdict = Verdict.Stalled;
                result.MinutesSinceHigh = stallMins;
                result.Words = symbol + " has gone " + stallMins.ToString(CultureInfo.InvariantCulture) + " minutes without a new high, with lower highs since: that's a top, not a dip. I don't buy it" + (bothSides ? " - the bounce is for selling." : ".");
            }
            return result;
        }

        /// <summary>
        /// Scales the share count down when the lane's stop is wider than the usual one, so the
        /// trade risks about the same. Never below one share.
        /// </summary>
        public static decimal SharesForStop(decimal shares, double usualStopPercent, double laneStopPercent)
        {
            // Shares are left as they are unless the lane stop is wider than a positive usual
            // stop, which also screens out NaN.
            if (shares <= 0 || !(usualStopPercent > 0) || !(laneStopPercent > usualStopPercent)) return shares;
            // Risk is kept about equal: 100 shares, usual 2% and lane 5% give floor(40) = 40; the
            // floor can't fall under one share.
            return Math.Max(1m, Math.Floor(shares * (decimal)(usualStopPercent / laneStopPercent)));
        }

        /// <summary>
        /// The stop distance in percent: the lane's stop when it is wider than the usual one,
        /// capped at `maxStopPercent` when that is set.
        /// </summary>
        public static double StopPercentFor(double entry, double laneStop, double usualStopPercent, double maxStopPercent)
        {
            // A missing or non-positive entry or stop falls back to the usual percent.
            if (!(entry > 0) || !(laneStop > 0)) return usualStopPercent;
            // The distance is absolute, so one formula serves a stop under a long and over a
            // short; e.g. entry 10, stop 9.5 gives 5%.
            double lanePercent = Math.Abs(entry - laneStop) / entry * 100;
            double wider = Math.Max(usualStopPercent, lanePercent);
            // A max of zero or less means no cap.
            return maxStopPercent > 0 ? Math.Min(wider, maxStopPercent) : wider;
        }

        /// <summary>
        /// The share of the way to the target the trade must have gone before the lock may move.
        /// </summary>
        const double TargetReachMinShare = 0.5;

        /// <summary>
        /// A target is reached when the last trade is at or past it: at or above a long target,
        /// at or below a short one.
        /// </summary>
        public static bool TargetReached(double? target, double last, bool isShort)
        {
            // A missing or non-positive target, or a non-positive last price, never counts as
            // reached.
            if (target == null || target.Value <= 0 || last <= 0) return false;
            return isShort ? last <= target.Value : last >= target.Value;
        }

        /// <summary>
        /// Whether the lock may move: always without a usable target, otherwise once the trade
        /// has gone at least half the way from entry to the target.
        /// </summary>
        public static bool LockMayMove(double? target, double entry, double last, bool isShort)
        {
            if (target == null || entry <= 0) return true;
            // A target on the wrong side of the entry gives a size of zero or less, and the lock
            // may then move freely.
            double size = isShort ? entry - target.Value : target.Value - entry;
            if (size <= 0) return true;
            double gain = isShort ? entry - last : last - entry;
            // E.g. a long from 10 with target 12 may move the lock once last reaches 11.
            return gain >= size * TargetReachMinShare;
        }

        /// <summary>
        /// The message a reached target is booked with, naming what the lane's target was.
        /// </summary>
        public static string TargetLine(string symbol, Lane lane, double target, double gainDollars)
        {
            // Any lane other than Pivot, HigherLow or Premium is booked with the pullback wording.
            string why = lane == Lane.Pivot ? "half the flush back - the bottom pivot paid"
                : lane == Lane.HigherLow ? "VWAP, the target I set buying the retest"
                : lane == Lane.Premium ? "the low it bounced off - the premium short paid"
                : "the high it pulled back from - the discount paid";
            return symbol + " reached " + P(target) + ", " + why + ". Taking it" + (gainDollars > 0 ? ", +$" + gainDollars.ToString("0.00", CultureInfo.InvariantCulture) : "") + ".";
        }

        public static string SecondChanceLine(string symbol, bool isShort, double level, double? vwap)
        {
            string anchor = vwap != null ? "VWAP near " + P(vwap.Value) : "a level";
            return isShort
                ? "I'm watching " + symbol + " for a second chance: back in on a breakdown below " + P(level) + ", or at a premium if it bounces to " + anchor + " and rolls over. Selling the bounce beats chasing it down."
                : "I'm watching " + symbol + " for a second chance: back in on a breakout above " + P(level) + ", or at a discount if it pulls back to " + anchor + " and turns up. Discount shopping beats chasing.";
        }
    }
}
