using System;
using System.Collections.Generic;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Pretends the whole plan ran on real bars, and reports what it would have done.
    ///
    /// On every bar the rules are walked in this order:
    ///   1. the stop (or the trailing stop, once it is tighter) - it exits the whole position;
    ///   2. the profit legs, in order; the first one moves the stop to the entry price;
    ///   3. the trailing stop, once the price has run past the arming line - and it only ever tightens;
    ///   4. the "give up" timer, for a trade that has not made enough and has not cashed in any winnings.
    ///
    /// The stop is checked against the bar's worst price for the trade and the legs against its best one.
    ///
    /// Pure: no screen and nothing from the app - the caller hands in the candles, where on them the trade
    /// was taken, and the minutes one of them is worth.
    /// </summary>
    public static class MmRiskReplay
    {
        public enum EventKind
        {
            Sold,             // a profit leg filled
            Stopped,          // the first stop
            BreakevenStopped, // the stop has moved to where it got in, and it was reached
            Trailed,          // the trailing stop - which is still a way of selling, not always a loss
            GaveUp,           // the time limit ran out on a trade that had not made enough
            StillOpen         // the picture ends with shares still on it
        }

        public sealed class Event
        {
            public int Bar;             // index into the replayed candles
            public decimal Price;
            public EventKind Kind;
            public decimal Shares;      // the shares that changed hands here
            public decimal Profit;      // what they earned or lost against the entry, in total
            public string Label;
        }

        public sealed class Result
        {
            public readonly List<Event> Events = new List<Event>();
            public int ExitBar = -1;        // -1 when the picture ends with the trade still open
            public decimal TotalProfit;     // realised, plus what the shares left at the end are worth

            public bool StillOpen => ExitBar < 0;
            public Event Last => Events.Count > 0 ? Events[Events.Count - 1] : null;
        }

        /// <summary>
        /// Replays the plan from the bar after entryBar and returns what happened. Shares still open when the
        /// candles run out are valued at the last close.
        /// </summary>
        /// <param name="barMinutes">How long one candle is.</param>
        public static Result Run(IList<double> high, IList<double> low, IList<double> close,
            int entryBar, MmRiskPlan plan, int barMinutes, decimal requiredGainPercent = 0m)
        {
            var res = new Result();
            if (plan == null || high == null || low == null || close == null || plan.Entry <= 0m)
                return res;
            // With no shares, start is a single share, so Profit and TotalProfit read as dollars
            // per share.
            var start = plan.Shares > 0m ? plan.Shares : 1m; // with no share count, every figure is per share
            // Only the bars that all three series have are replayed; a longer series is cut to the
            // shortest one.
            int n = Math.Min(high.Count, Math.Min(low.Count, close.Count));
            if (entryBar < 0 || entryBar >= n)
                return res;

            int sign = plan.IsLong ? 1 : -1;
            decimal entry = plan.Entry, left = start;
            // A leg's quantity comes from the whole position, not from the shares left.
            decimal LegShares(int k) => plan.Shares > 0m ? plan.Legs[k].SharesSold : start * plan.Legs[k].SellPercent / 100m;
            // sign*(p - level) >= 0, in the trade's own terms, so one comparison serves a long and a short alike.
            bool Beyond(decimal price, decimal level) => sign * (price - level) >= 0m;
            void Close(int bar, decimal price, decimal shares, EventKind kind, string label)
            {
                if (shares <= 0m)
                    return;
                // The sign flips a short's gain, so a price falling below the entry earns a
                // positive profit.
                var profit = sign * (price - entry) * shares;
                res.Events.Add(new Event { Bar = bar, Price = price, Kind = kind, Shares = shares, Profit = profit, Label = label });
                res.TotalProfit += profit;
                // Every exit goes through here, so left is the only count of shares still held and
                // it ends the loop at zero.
                left -= shares;
            }

            // Zero stands for "no stop"; every check below treats a zero line as absent.
            decimal stop = plan.HasStop ? plan.StopPrice : 0m;
            bool atEntry = false;
            bool trailingStop = false;
            decimal extreme = entry;   // best price seen for the whole trade (highest high, for a long)
            decimal trail = 0m;        // current trailing-stop line - only ever moves in favour of the trade
            var done = new bool[plan.Legs.Count];

            // The entry bar itself is never checked; the trade is assumed to start at its close.
            for (int i = entryBar + 1; i < n && left > 0m; i++)
            {
                decimal hi = (decimal)high[i], lo = (decimal)low[i], c = (decimal)close[i];
                // The bar's worst price for the trade is checked against the stop, its best one against the legs.
                decimal first = plan.IsLong ? lo : hi, second = plan.IsLong ? hi : lo;

                // 1. the stop - the first stop or the place it moved to, or the trailing stop if it is tighter
                decimal line = stop;
                var lineKind = atEntry ? EventKind.BreakevenStopped : EventKind.Stopped;
                // The trail replaces the fixed stop only once it is at or beyond it in the trade's
                // favour. A trail still behind a breakeven stop leaves the stop in charge.
                if (trailingStop && (line == 0m || Beyond(trail, line)))
                {
                    line = trail;
                    lineKind = EventKind.Trailed;
                }
                // A fill is taken at the line price itself, not at the worse bar price, so a gap
                // through the stop is not charged extra.
                if (line > 0m && sign * (first - line) <= 0m)
                {
                    var label = lineKind == EventKind.Trailed ? "Trailing stop"
                        : lineKind == EventKind.BreakevenStopped ? "Out at entry" : "Stopped out";
                    // The stop is checked before the legs, so a bar that touches both is booked as
                    // a stop, not a sale.
                    Close(i, line, left, lineKind, label);
                    res.ExitBar = i;
                    break; // the stop always has the whole position, so nothing after it is alive
                }

                // 2. the profit legs, in order
                for (int k = 0; k < plan.Legs.Count && left > 0m; k++)
                {
                    if (done[k] || !Beyond(second, plan.Legs[k].Price))
                        continue;
                    done[k] = true;
                    // The Min keeps the last leg from selling more than is left once earlier legs
                    // or rounding have used up shares.
                    var sold = Math.Min(left, LegShares(k));
                    Close(i, plan.Legs[k].Price, sold, EventKind.Sold, "Sold " + plan.Legs[k].SellPercent.ToString("0.##") + "%");
                    // Only the first leg moves the stop; later legs leave it at the entry.
                    if (k == 0) // the trade is out at its cost from here, whatever the rest of the run up does to it
                    {
                        stop = entry;
                        atEntry = true;
                    }
                }
                if (left <= 0m)
                {
                    res.ExitBar = i;
                    break;
                }

                // 3. the trailing stop - armed once, by the better of anything reached so far and this bar
                if (plan.Trails)
                {
                    // The best price is updated after this bar's stop check, so a new high can
                    // only tighten the trail from the next bar on.
                    if (Beyond(second, extreme))
                        extreme = second;
                    if (!trailingStop && Beyond(extreme, plan.TrailArmPrice))
                        trailingStop = true;
                    if (trailingStop)
                    {
                        // Example: a long whose best high is 12.00 with a 0.50 distance trails at
                        // 11.50; for a short the line sits above its lowest low.
                        var t = extreme - sign * plan.TrailDistanceDollars;
                        if (trail == 0m || Beyond(t, trail))
                            trail = t; // never the other way
                    }
                }

                // 4. the patience timer - on the close of the bar
                if (plan.TimeDecayMinutes > 0 && (i - entryBar) * barMinutes >= plan.TimeDecayMinutes
                    && sign * (c - entry) / entry * 100m <= Math.Max(0m, requiredGainPercent)
                    // a trade that has already cashed in some winnings does not give up
                    && !res.Events.Exists(e => e.Kind == EventKind.Sold))
                {
                    // The timer exits at the bar's close, unlike the stop and the legs, which exit
                    // at their own line prices.
                    Close(i, c, left, EventKind.GaveUp, "Gave up");
                    res.ExitBar = i;
                    break;
                }
            }

            if (left > 0m)
            {
                // The picture ran out with shares open; they are valued at the last close.
                decimal last = (decimal)close[n - 1];
                var profit = sign * (last - entry) * left;
                res.Events.Add(new Event { Bar = n - 1, Price = last, Kind = EventKind.StillOpen, Shares = left, Profit = profit, Label = "Still open" });
                res.TotalProfit += profit;
                // A trade still open at the end has no exit bar, even though Events ends with a
                // StillOpen entry.
                res.ExitBar = -1;
            }
            return res;
        }

        /// <summary>
        /// The first bar after the signal, within waitBars of it (at least one), whose range reaches the
        /// limit price; -1 if there is none.
        /// </summary>
        public static int FillBar(IList<double> high, IList<double> low, int signalBar, decimal limit, bool isLong, int waitBars)
        {
            if (high == null || low == null || signalBar < 0)
                return -1;
            int n = Math.Min(high.Count, low.Count);
            // Waiting is at least one bar even if waitBars is zero or negative. A long fills once
            // the low reaches the limit, a short once the high does.
            for (int i = signalBar + 1; i < n && i <= signalBar + Math.Max(1, waitBars); i++)
                if (isLong ? (decimal)low[i] <= limit : (decimal)high[i] >= limit)
                    return i;
            return -1;
        }

        /// <summary>
        /// The nearest bar to the one asked for that fills - searching forward from it first, then back.
        /// </summary>
        public static int NearestFilling(int from, int count, Func<int, bool> fills)
        {
            if (fills == null || count < 3)
                return -1;
            // Example: with count 10 the search covers bars 0 to 7, and a from of 9 is pulled back
            // to 7 before searching.
            int last = count - 3; // the last two bars are never considered
            from = Math.Max(0, Math.Min(last, from));
            for (int i = from; i <= last; i++)
                if (fills(i))
                    return i;
            for (int i = from - 1; i >= 0; i--)
                if (fills(i))
                    return i;
            return -1;
        }
    }
}
