using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>Pure reconciliation of the Brokerage+ tape. For each name the recorded
    /// minute series is used where it is usable; otherwise the curve is drawn from the
    /// name's fills.</summary>
    public static class CalrarelTapeRebuild
    {
        public sealed class Fill
        {
            public DateTime At;
            public string Symbol;
            public bool IsBuy;
            public double Shares;
            public double Price;
            public double Commission;
        }

        public sealed class Source
        {
            public List<KeyValuePair<DateTime, double>> Minutes = new List<KeyValuePair<DateTime, double>>();
            public List<Fill> Fills = new List<Fill>();
            public DateTime? ExitAt;
        }

        /// <summary>P&amp;L of one name from its fills (oldest first), net of commissions,
        /// one point per fill.</summary>
        public static List<KeyValuePair<DateTime, double>> FromFills(IEnumerable<Fill> fills)
        {
            var curve = new List<KeyValuePair<DateTime, double>>();
            double pos = 0, avg = 0, realized = 0, comm = 0;
            foreach (var f in (fills ?? Enumerable.Empty<Fill>()).Where(f => f != null && f.Shares > 0 && f.Price > 0)
                                                                 .OrderBy(f => f.At))
            {
                double sign = f.IsBuy ? f.Shares : -f.Shares;
                comm += f.Commission;
                if (0 == pos || Math.Sign(pos) == Math.Sign(sign))
                {
                    avg = (avg * Math.Abs(pos) + f.Price * f.Shares) / (Math.Abs(pos) + f.Shares);
                    pos += sign;
                }
                else
                {
                    // A closing fill realizes against the old position's direction;
                    // landing flat clears the cost basis and crossing through zero seeds a new one.
                    double closing = Math.Min(f.Shares, Math.Abs(pos));
                    realized += closing * (f.Price - avg) * Math.Sign(pos);
                    double opened = f.Shares - closing;
                    pos += sign;
                    // Below this size the position counts as flat, so a sell that exactly matches
                    // the holding does not leave a tiny leftover that would keep an old cost
                    // basis.
                    if (Math.Abs(pos) < 1e-9) { pos = 0; avg = 0; }
                    // A fill larger than the holding flips the side; the leftover shares were
                    // opened at this fill's price. Example: long 100 at 10, sell 150 at 12
                    // realizes 200 and leaves short 50 at 12.
                    if (opened > 1e-9) avg = f.Price;
                }
                // The value is realized gains plus the open position marked at this fill's price,
                // minus all commissions paid so far. So every point is valued at the latest traded
                // price.
                curve.Add(new KeyValuePair<DateTime, double>(f.At, realized + pos * (f.Price - avg) - comm));
            }
            return curve;
        }

        /// <summary>The curve of one name. The recorded minutes are used when there are at
        /// least two of them and they start no later than two minutes after the first fill
        /// (or there are no fills); otherwise the curve is drawn from the fills, which may
        /// leave it empty.</summary>
        public static List<KeyValuePair<DateTime, double>> CurveFor(Source source)
        {
            source = source ?? new Source();
            var minutes = (source.Minutes ?? new List<KeyValuePair<DateTime, double>>()).OrderBy(p => p.Key).ToList();
            var fills = (source.Fills ?? new List<Fill>()).Where(f => f != null).OrderBy(f => f.At).ToList();
            // If the minutes begin more than two minutes after the first fill, they miss the
            // opening trades, so the curve is built from the fills instead.
            if (minutes.Count >= 2 && (0 == fills.Count || minutes[0].Key <= fills[0].At.AddMinutes(2)))
                return minutes;
            var reconstructed = FromFills(fills);
            return reconstructed.Count > 0 ? reconstructed : new List<KeyValuePair<DateTime, double>>();
        }

        /// <summary>Portfolio curve over [start,end]. Each name's curve is slid to end on its
        /// recap figure; a name without a curve contributes a single point at its exit (when
        /// closed) or at the end (when open), clamped to the range. The point at the end is
        /// exactly the sum of the recap figures. At most 3000 samples are returned.</summary>
        public static List<CalrarelTape.Sample> Rebuild(DateTime start, DateTime end,
            IEnumerable<TimoRecap.Name> names, IDictionary<string, Source> sources)
        {
            if (end < start) end = start;
            var list = (names ?? Enumerable.Empty<TimoRecap.Name>()).Where(n => n != null && !string.IsNullOrEmpty(n.Symbol)).ToList();
            var curves = new Dictionary<string, List<KeyValuePair<DateTime, double>>>(StringComparer.OrdinalIgnoreCase);
            foreach (var n in list)
            {
                Source src = null;
                if (null != sources) sources.TryGetValue(n.Symbol, out src);
                var curve = CurveFor(src);
                if (0 == curve.Count)
                {
                    DateTime closedAt = !n.Open && null != src && src.ExitAt.HasValue ? src.ExitAt.Value : end;
                    // The single point is clamped into [start,end] so that it falls on the axis
                    // and is counted at the end.
                    curve.Add(new KeyValuePair<DateTime, double>(closedAt < start ? start : closedAt > end ? end : closedAt, n.Today));
                }
                curves[n.Symbol] = EndOn(curve, n.Today);
            }
            var axis = new List<DateTime> { start };
            // Only times strictly inside the range are added, because start and end are added
            // explicitly. Points outside the range still affect the value through At.
            axis.AddRange(curves.Values.SelectMany(c => c.Select(p => p.Key)).Where(t => t > start && t < end));
            axis.Add(end);
            axis = axis.Distinct().OrderBy(t => t).ToList();
            var tape = new List<CalrarelTape.Sample>();
            foreach (var t in axis)
            {
                var p = new CalrarelTape.Sample { At = t };
                foreach (var kv in curves)
                {
                    // At the end the value is the recap figure itself, not the curve. Two names
                    // with the same symbol in different case share one curve, and both of their
                    // figures are added here.
                    double v = t >= end
                        ? list.Where(n => string.Equals(n.Symbol, kv.Key, StringComparison.OrdinalIgnoreCase)).Sum(n => n.Today)
                        : At(kv.Value, t);
                    // Zero values are left out of BySymbol, so a symbol with no P&L at a time has
                    // no entry.
                    if (0 == v) continue;
                    p.BySymbol[kv.Key] = v;
                    p.Total += v;
                }
                // Rounding happens once, after the sum, so the end total matches the rounded sum
                // of the recap figures.
                p.Total = Math.Round(p.Total, 2);
                tape.Add(p);
            }
            return Thin(tape, 3000);
        }

        /// <summary>Slides a curve so that its last change lands on the target. Points
        /// before the first non-zero value keep their value; the shift then grows linearly
        /// in time up to the last change and is full from there on.</summary>
        public static List<KeyValuePair<DateTime, double>> EndOn(List<KeyValuePair<DateTime, double>> curve, double target)
        {
            if (null == curve || 0 == curve.Count) return new List<KeyValuePair<DateTime, double>>();
            var sorted = curve.OrderBy(p => p.Key).ToList();
            int last = 0;
            for (int i = 1; i < sorted.Count; i++)
                if (Math.Abs(sorted[i].Value - sorted[i - 1].Value) > 0.005) last = i;
            double gap = target - sorted[last].Value;
            if (Math.Abs(gap) < 0.005) return sorted;
            int from = 0;
            while (from < last && Math.Abs(sorted[from].Value) <= 0.005) from++;
            DateTime start = sorted[from].Key;
            double span = (sorted[last].Key - start).TotalSeconds;
            var slid = new List<KeyValuePair<DateTime, double>>();
            for (int i = 0; i < sorted.Count; i++)
            {
                // The share grows linearly with time. Example: with from at 10:00 and last at
                // 10:30, a point at 10:15 gets half the gap, and every point from last on gets all
                // of it.
                double share = i < from ? 0 : i >= last || span <= 0 ? 1 : Math.Max(0, (sorted[i].Key - start).TotalSeconds / span);
                slid.Add(new KeyValuePair<DateTime, double>(sorted[i].Key, sorted[i].Value + gap * share));
            }
            return slid;
        }

        private static double At(List<KeyValuePair<DateTime, double>> curve, DateTime t)
        {
            double v = 0;
            // This is a step lookup: it returns the last value at or before t, and 0 before the
            // first point. It depends on the curve being sorted by time, which EndOn guarantees.
            foreach (var p in curve) { if (p.Key > t) break; v = p.Value; }
            return v;
        }

        private static List<CalrarelTape.Sample> Thin(List<CalrarelTape.Sample> tape, int max)
        {
            if (tape.Count <= max || max < 2) return tape;
            var thinned = new List<CalrarelTape.Sample>();
            // The rounded indices run from 0 to Count-1, so the first and last samples are always
            // kept. Example: 6001 samples thinned to 3000 give a step of just over 2.
            double step = (double)(tape.Count - 1) / (max - 1);
            for (int i = 0; i < max; i++) thinned.Add(tape[(int)Math.Round(i * step)]);
            return thinned;
        }

        /// <summary>The chart window from the calls, fills and exits at or after from and not
        /// after now: one minute before the first of them to the last, or to now while still
        /// going.</summary>
        public static KeyValuePair<DateTime, DateTime> Window(IEnumerable<DateTime> calls,
            IDictionary<string, Source> sources, DateTime from, DateTime now, bool stillGoing)
        {
            // Calls before from are dropped here. Fills and exits are filtered the same way below,
            // and everything after now is dropped afterward.
            var ticks = (calls ?? Enumerable.Empty<DateTime>()).Where(t => t >= from).ToList();
            foreach (var src in (null == sources ? null : sources.Values) ?? Enumerable.Empty<Source>())
            {
                if (null == src) continue;
                ticks.AddRange((src.Fills ?? new List<Fill>()).Where(f => null != f && f.At >= from).Select(f => f.At));
                if (src.ExitAt.HasValue && src.ExitAt.Value >= from) ticks.Add(src.ExitAt.Value);
            }
            ticks = ticks.Where(t => t <= now).ToList();
            if (0 == ticks.Count)
                return new KeyValuePair<DateTime, DateTime>(from, stillGoing ? now : from);
            var first = ticks.Min();
            var last = stillGoing ? now : ticks.Max();
            // The window starts one minute before the first event, so the first trade does not sit
            // on the chart's left edge.
            return new KeyValuePair<DateTime, DateTime>(first.AddMinutes(-1), last);
        }
    }
}
