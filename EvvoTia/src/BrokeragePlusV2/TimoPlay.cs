/*
 * Turns the time of day and a symbol's recent tape into trading rules and spoken lines, using only
 * static methods and no shared state. ClockAt buckets minutes since the open into a Clock, and
 * ClockAllows uses that Clock with a TimoPullback read's lane and level to admit or refuse a
 * pullback buy. Read folds a timestamped tape into minutes spent up, down and flat and labels it
 * with a FlowKind. SplitFor turns that label into trim percentages, and PlanLine puts them into a
 * sentence with targets from GainsFor. FloorStopPercent widens a stop to a dollar minimum, and
 * Starter looks for a quarter-size morning breakout from a tight base.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    public static class TimoPlay
    {
        
        /// <summary>
        /// Minutes since the open below this are Morning, and from here up to AfternoonFromMinutes
        /// they are Midday.
        /// </summary>
        public const double MorningMinutes = 90.0;
        
        public const double AfternoonFromMinutes = 270.0;
        
        /// <summary>
        /// Below this many counted minutes, Read always returns Mixed and FlowWords reports an
        /// early session.
        /// </summary>
        public const double FlowNeedsMinutes = 10.0;
        
        /// <summary>
        /// Caps the weight of one tape point, so a 20-minute gap between two points counts as only
        /// 5 minutes.
        /// </summary>
        private const double MaxStepMinutes = 5.0;
        
        /// <summary>
        /// An unknown time counts as Morning; for example, 60 gives Morning, 120 gives Midday and
        /// 300 gives Afternoon.
        /// </summary>
        public static TimoPlay.Clock ClockAt(double? minutesSinceOpen)
        {
            if (!minutesSinceOpen.HasValue || minutesSinceOpen.Value < MorningMinutes)
                return TimoPlay.Clock.Morning;
            return minutesSinceOpen.Value < AfternoonFromMinutes ? TimoPlay.Clock.Midday : TimoPlay.Clock.Afternoon;
        }
        
        /// <summary>
        /// Rules are checked in order, so the first match wins: a null read or Morning allows the
        /// buy, HigherLow and Premium lanes always allow it, and Breakout is refused after the
        /// morning. After that, VWAP or support levels allow it, and the afternoon refuses anything
        /// else.
        /// </summary>
        public static bool ClockAllows(TimoPlay.Clock clock, TimoPullback.Read read, TimoPullback.Lane lane)
        {
            if (read == null || clock == TimoPlay.Clock.Morning)
                return true;
            if (lane == TimoPullback.Lane.HigherLow || lane == TimoPullback.Lane.Premium)
                return true;
            if (lane == TimoPullback.Lane.Breakout)
                return false;
            if (read.Level == TimoPullback.Level.Vwap || read.Level == TimoPullback.Level.Support)
                return true;
            if (clock == TimoPlay.Clock.Afternoon)
                return false;
            // At midday, outside the VWAP and support levels, a pullback must retrace at least half the move.
            // A missing retrace counts as 0 and fails.
            return read.Retrace.GetValueOrDefault() >= 0.5;
        }
        
        /// <summary>
        /// Every clock other than Afternoon gets the midday wording, Morning included.
        /// </summary>
        public static string ClockWaitLine(string symbol, TimoPlay.Clock clock)
        {
            if (clock == TimoPlay.Clock.Afternoon)
                return symbol + " pulled back, but it's the afternoon - I only buy the big pullbacks now: VWAP, the day's support, or a higher low.";
            return symbol + " pulled back, but this far from the open I want it to give back half the move, or reach VWAP, before I buy.";
        }
        
        /// <summary>
        /// A negative noise is raised to 0, so any nonzero value then counts as up or down.
        /// </summary>
        public static TimoPlay.Flow Read(System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<DateTime, double>> tape, double noise, DateTime now)
        {
            List<KeyValuePair<DateTime, double>> points = (tape ?? Enumerable.Empty<KeyValuePair<DateTime, double>>())
                .OrderBy(x => x.Key)
                .ToList();
            TimoPlay.Flow flow = new TimoPlay.Flow();
            noise = Math.Max(0.0, noise);

            for (int i = 0; i < points.Count; i++)
            {
                DateTime next = i + 1 < points.Count ? points[i + 1].Key : now;
                // Each point is weighted by the time until the next point, or until now for the
                // newest one, clamped to 0..5 minutes. For example, points at 9:30 and 9:32 with
                // now at 9:45 give 2 and 5 minutes.
                double step = Math.Min(MaxStepMinutes, Math.Max(0.0, (next - points[i].Key).TotalMinutes));
                if (points[i].Value > noise)
                    flow.MinutesUp += step;
                else if (points[i].Value < -noise)
                    flow.MinutesDown += step;
                else
                    flow.MinutesFlat += step;
            }

            // Walks back through the trailing run of points above noise and ends with the minutes
            // from the oldest point of that run to now, with no cap. GreenNow stays 0 if the
            // newest point is not above noise.
            for (int i = points.Count - 1; i >= 0 && points[i].Value > noise; i--)
                flow.GreenNow = (now - points[i].Key).TotalMinutes;

            // Example: 8 minutes up, 2 flat and 3 down make 13 minutes with a 0.615 share up, so
            // the tape is Strong if currently green. With 8 down, 2 up and 3 flat, the down share
            // is 0.615, which makes it Weak.
            if (flow.Minutes < FlowNeedsMinutes)
                flow.Kind = TimoPlay.FlowKind.Mixed;
            else if (flow.ShareUp >= 0.6 && flow.GreenNow > 0.0)
                flow.Kind = TimoPlay.FlowKind.Strong;
            else if (flow.Minutes > 0.0 && flow.MinutesDown / flow.Minutes >= 0.6)
                flow.Kind = TimoPlay.FlowKind.Weak;
            else
                flow.Kind = TimoPlay.FlowKind.Mixed;
            return flow;
        }
        
        // The trim split a symbol's own recent behaviour earns it - see Flow.
        public static TimoPlay.Split SplitFor(TimoPlay.FlowKind flow)
        {
            // Runner is the remainder, so Strong leaves 50%, Weak 25% and Mixed 34%.
            if (flow == TimoPlay.FlowKind.Strong)
                return new TimoPlay.Split { Sell1 = 25m, Sell2 = 25m };
            if (flow == TimoPlay.FlowKind.Weak)
                return new TimoPlay.Split { Sell1 = 50m, Sell2 = 25m };
            return new TimoPlay.Split { Sell1 = 33m, Sell2 = 33m };
        }
        
        // A stop that's never tighter than this many dollars under an entry.
        public const double MinStopDollars = 0.06;
        
        /// <summary>
        /// The floor is 0.06 dollars expressed as a percent of price, so at $2.00 a 1.5% stop rises
        /// to 3%. A positive max caps the result but never below the caller's own stop: with a max
        /// of 2.5 that becomes min(3, max(1.5, 2.5)) = 2.5. A non-positive price returns the stop
        /// unchanged, and a non-positive max means no cap.
        /// </summary>
        public static decimal FloorStopPercent(decimal stopPercent, double price, decimal maxStopPercent)
        {
            if (!(price > 0.0))
                return stopPercent;
            decimal floor = (decimal)(MinStopDollars / price * 100.0);
            decimal floored = Math.Max(stopPercent, floor);
            if (!(maxStopPercent > 0m))
                return floored;
            return Math.Min(floored, Math.Max(stopPercent, maxStopPercent));
        }
        
        /// <summary>
        /// GainsFor states targets as multiples of the stop percent: Leg1R for the first trim and
        /// Leg2R for the second.
        /// </summary>
        public const decimal Leg1R = 1m;
        
        public const decimal Leg2R = 2.5m;
        
        public const decimal TrailArmR = 2.5m;
        
        public const decimal TrailR = 2m;
        
        /// <summary>
        /// For example, a 3.2% stop gives [3.2, 8.0, 0]; the third slot is always 0, and a
        /// non-positive stop gives all zeros.
        /// </summary>
        public static decimal[] GainsFor(decimal stopPercent)
        {
            if (!(stopPercent > 0m))
                return new decimal[3];
            return new decimal[] { Math.Round(stopPercent * Leg1R, 2), Math.Round(stopPercent * Leg2R, 2), 0m };
        }
        
        private static string Pct(decimal v)
        {
            return v.ToString("0", CultureInfo.InvariantCulture) + "%";
        }
        
        /// <summary>
        /// ShareUp is rounded to a whole percent, and GreenNow to whole minutes.
        /// </summary>
        public static string FlowWords(TimoPlay.Flow f)
        {
            if (f == null || f.Minutes < FlowNeedsMinutes)
                return "it's early in the session";
            string share = Math.Round(f.ShareUp * 100.0).ToString("0", CultureInfo.InvariantCulture) + "% of the session";
            if (f.Kind == TimoPlay.FlowKind.Strong)
                return "we've been green " + share + " and for " + Math.Round(f.GreenNow).ToString("0", CultureInfo.InvariantCulture) + " minutes now";
            if (f.Kind == TimoPlay.FlowKind.Weak)
                return "we've been red most of the session (green only " + share + ")";
            return "it's been back and forth (green " + share + ")";
        }
        
        /// <summary>
        /// FlowWords never returns an empty string, so words[0] always exists. The gains print with
        /// at most one decimal.
        /// </summary>
        public static string PlanLine(string symbol, TimoPlay.Split split, TimoPlay.Flow flow, decimal stopPercent)
        {
            decimal[] gains = GainsFor(stopPercent);
            string words = FlowWords(flow);
            return symbol + ": " + char.ToUpperInvariant(words[0]).ToString() + words.Substring(1)
                + ", so I'll bank " + Pct(split.Sell1) + " at +" + gains[0].ToString("0.#", CultureInfo.InvariantCulture) + "% (one swing), "
                + Pct(split.Sell2) + " at +" + gains[1].ToString("0.#", CultureInfo.InvariantCulture) + "%, and let "
                + Pct(split.Runner) + " ride for the big move.";
        }
        
        public const decimal StarterSize = 0.25m;
        
        /// <summary>
        /// Starter needs StarterBaseBars plus StarterBreakBars, which is 18 closed bars.
        /// </summary>
        public const int StarterBaseBars = 15;
        
        public const int StarterBreakBars = 3;
        
        public const double StarterBaseMaxPct = 4.0;
        
        public const double StarterVolumeSurge = 2.0;
        
        // A quarter-size entry on a fresh 1-minute break out of a tight base.
        //
        //   THE VOLUME MATCH. The break bars carry at least 2x the base's average.
        public static TimoPullback.Read Starter(string symbol, IEnumerable<TimoBar> bars, double last, long nowSec, TimoPlay.Clock clock, TimoPlay.FlowKind flow)
        {
            TimoPullback.Read none = new TimoPullback.Read { State = TimoPullback.State.None, Words = "" };
            // Only in the Morning, never on Weak flow, and only with a positive last price.
            if (clock != TimoPlay.Clock.Morning || flow == TimoPlay.FlowKind.Weak || !(last > 0.0))
                return none;

            // The checks below all work on the list TimoPullback.Closed gives for nowSec.
            List<TimoBar> closed = TimoPullback.Closed(bars, nowSec);
            if (closed.Count < StarterBaseBars + StarterBreakBars)
                return none;

            // With 20 closed bars, indexes 17 to 19 are the break bars and 2 to 16 are the base.
            List<TimoBar> breakBars = closed.Skip(closed.Count - StarterBreakBars).ToList();
            List<TimoBar> baseBars = closed.Skip(closed.Count - StarterBreakBars - StarterBaseBars).Take(StarterBaseBars).ToList();
            double baseHigh = baseBars.Max(x => x.H);
            double baseLow = baseBars.Min(x => x.L);
            // This high covers every closed bar before the break bars, not just the base, so last
            // must clear all of them.
            double priorHigh = closed.Take(closed.Count - StarterBreakBars).Max(x => x.H);
            if (!(last > priorHigh) || !(last > baseHigh))
                return none;
            // The base range is measured against its own high: a high of 10.00 with a low of 9.70
            // gives 3% and passes, while a low of 9.50 gives 5% and fails.
            if ((baseHigh - baseLow) / baseHigh * 100.0 > StarterBaseMaxPct)
                return none;

            double baseVolume = baseBars.Average(x => x.V);
            double breakVolume = breakBars.Average(x => x.V);
            if (!(baseVolume > 0.0) || breakVolume < baseVolume * StarterVolumeSurge)
                return none;

            // The stop is the higher of the base low and 1% under the base high, less the larger
            // of a cent or 0.1% of the high. For example, a high of 10.00 and a low of 9.70 give
            // 9.90 - 0.01 = 9.89.
            double stop = Math.Max(baseLow, baseHigh * 0.99) - Math.Max(0.01, baseHigh * 0.001);
            return new TimoPullback.Read
            {
                State = TimoPullback.State.Go,
                Level = TimoPullback.Level.Support,
                Stop = stop,
                Extreme = last,
                Pullback = baseHigh,
                Words = symbol + " is breaking out of a tight base on "
                    + Math.Round(breakVolume / baseVolume, 1).ToString("0.#", CultureInfo.InvariantCulture)
                    + "x the volume. Most breakouts fail, so this is a quarter-size starter with a tight stop under $"
                    + stop.ToString(stop < 1.0 ? "0.0000" : "0.00", CultureInfo.InvariantCulture)
                    + ". If it's one of the real runners, I'm in."
            };
        }
        
        /// <summary>
        /// Read fills this in; a new Flow has Kind Mixed, the enum's zero value.
        /// </summary>
        public sealed class Flow
        {
            
            public double MinutesUp;
            
            public double MinutesDown;
            
            public double MinutesFlat;
            
            public double GreenNow;
            
            public TimoPlay.FlowKind Kind;
            
            public double Minutes
            {
                get
                {
                    return MinutesUp + MinutesDown + MinutesFlat;
                }
            }
            
            /// <summary>
            /// Returns 0 when no minutes were counted, so an empty tape never divides by zero.
            /// </summary>
            public double ShareUp
            {
                get
                {
                    if (!(Minutes > 0.0))
                        return 0.0;
                    return MinutesUp / Minutes;
                }
            }
        }

        /// <summary>
        /// Both fields are percentages of the position, and Runner is whatever is left of 100.
        /// </summary>
        public sealed class Split
        {
            
            public decimal Sell1;
            
            public decimal Sell2;
            
            public decimal Runner
            {
                get
                {
                    return 100m - Sell1 - Sell2;
                }
            }
        }

        public enum FlowKind
        {
            
            Mixed = 0,
            
            Strong = 1,
            
            Weak = 2,
        }
        
        public enum Clock
        {
            
            Morning = 0,
            
            Midday = 1,
            
            Afternoon = 2,
        }
    }
}
