/*
 * Three gauges each vote long, short or neither on the market's direction, and the votes feed a
 * rule for switching sides and the status text shown to the user. The market gauge uses new-high
 * breadth over the day and the last 15 and 5 minutes. The P/L gauge uses our recent P/L and how
 * many open positions are green. The closed-trades gauge uses how far recently closed stocks have
 * moved since their exit. A Reading carries all inputs, so one snapshot drives the vote, the flip
 * decision, the status line and the switch line alike.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    public static class TimoGauges
    {
        public enum Vote
        {
            None,
            Long,
            Short
        }

        /// <summary>
        /// Closed trades count only if exited within the last 30 minutes. At least two must
        /// qualify, and their average move must reach ±0.5% to cast a vote.
        /// </summary>
        public const double ClosedWindowMinutes = 30.0;
        public const int ClosedMinTrades = 2;
        public const double ClosedMovePercent = 0.5;

        public sealed class Closed
        {
            public bool Short;
            public double Exit;
            public double Last;
            public DateTime ExitedAt;
        }

        public sealed class Reading
        {
            public bool OnShort;
            public double? Day;
            public double? M15;
            public double? M5;
            public double? Pnl5;
            public double? Pnl15;
            public int Open;
            public int Green;
            public List<Closed> ClosedTrades = new List<Closed>();
        }

        /// <summary>What the whole market says about buying: Long says a long can work, Short says a long is
        /// fighting the market.</summary>
        public static Vote MarketVote(double? day, double? m15, double? m5 = null)
        {
            // TimoTide.StartShort is checked before the long tests, so when it holds the vote is
            // Short even if m15 would qualify as Long. Example: m15 = 52 and m5 = 75 gives Long
            // through the second test, while m15 = 52 with no m5 gives None.
            if (!m15.HasValue) return Vote.None;
            if (TimoTide.StartShort(day, m15, m5)) return Vote.Short;
            if (m15.Value > 55 || (m5.HasValue && m5.Value > 70 && m15.Value > 50)) return Vote.Long;
            return Vote.None;
        }

        /// <summary>What the money we are actually risking says about buying.</summary>
        public static Vote PnlVote(Reading r)
        {
            // Fewer than three open positions, or either P/L window missing, gives no vote, so one
            // or two positions can't swing it.
            if (r == null || !r.Pnl5.HasValue || !r.Pnl15.HasValue || r.Open < 3)
                return Vote.None;
            double fraction = (double)r.Green / r.Open;
            // On a short book, making money means the market is falling, so the winning direction
            // flips to Short and the losing one to Long.
            var bull = r.OnShort ? Vote.Short : Vote.Long;
            var bear = r.OnShort ? Vote.Long : Vote.Short;
            // Example: Open = 4 and Green = 1 gives a fraction of 0.25. With Pnl15 = -120 and Pnl5
            // = 0 that is the bear vote; Pnl5 must not be positive and Pnl15 must be strictly
            // negative.
            if (r.Pnl15.Value < 0 && r.Pnl5.Value <= 0 && fraction <= 0.3) return bear;
            if (r.Pnl15.Value > 0 && r.Pnl5.Value >= 0 && fraction >= 0.7) return bull;
            return Vote.None;
        }

        /// <summary>What the stocks we already closed have done since: positive means they kept rising after
        /// we got out, negative means they kept falling. Each one is measured from the price of that close to
        /// the price the quotes show now.</summary>
        public static double? AfterExitPercent(IEnumerable<Closed> closed, DateTime now)
        {
            // Exits timestamped after now are dropped, as are any without positive prices.
            // Example: an exit at 10.00 now at 10.10 gives +1.0%, and an exit at 20.00 now at
            // 19.90 gives -0.5%, averaging +0.25%.
            var differences = (closed ?? Enumerable.Empty<Closed>())
                .Where(c => c != null && c.Exit > 0 && c.Last > 0 &&
                    (now - c.ExitedAt).TotalMinutes <= ClosedWindowMinutes && c.ExitedAt <= now)
                .Select(c => (c.Last - c.Exit) / c.Exit * 100.0)
                .ToList();
            if (differences.Count < ClosedMinTrades) return null;
            return differences.Average();
        }

        public static Vote ClosedVote(IEnumerable<Closed> closed, DateTime now)
        {
            var move = AfterExitPercent(closed, now);
            if (!move.HasValue) return Vote.None;
            // With the +0.25% average above, neither threshold is reached, so the vote is None.
            if (move.Value >= ClosedMovePercent) return Vote.Long;
            if (move.Value <= -ClosedMovePercent) return Vote.Short;
            return Vote.None;
        }

        /// <summary>The flip rule: null unless two of the three gauges vote for the side opposite the one we
        /// are on; then true when that side is short.</summary>
        public static bool? TwoAgreeOnTheOtherSide(Reading r, DateTime now)
        {
            if (r == null) return null;
            // Only votes for the side opposite the current one count, so agreement with the side
            // we are on never triggers a flip.
            var other = r.OnShort ? Vote.Long : Vote.Short;
            var votes = new[]
            {
                MarketVote(r.Day, r.M15, r.M5),
                PnlVote(r),
                ClosedVote(r.ClosedTrades, now)
            };
            // Any two of the three gauges are enough. A None from the third neither helps nor
            // blocks.
            int means = votes.Count(v => v == other);
            if (means < 2) return null;
            // False means two gauges say flip to long; null means stay put.
            return Vote.Short == other;
        }

        public static string Line(Reading r, DateTime now)
        {
            if (r == null) return "";
            // The after-exit move is computed again here only to print it. The closed-trades word
            // still comes from ClosedVote, so a move under 0.5% shows as mixed alongside its
            // percentage.
            var move = AfterExitPercent(r.ClosedTrades, now);
            return "Gauges: market " + Word(MarketVote(r.Day, r.M15, r.M5)) + " · our P/L " +
                Word(PnlVote(r)) + (r.Pnl15.HasValue ? " (" + TimoCalls.Money(r.Pnl15.Value, true) + " in 15 min)" : "") +
                " · closed trades " + Word(ClosedVote(r.ClosedTrades, now)) +
                (move.HasValue ? " (" + Signed(move.Value) + " since I got out)" : "") + ".";
        }

        public static string SwitchLine(Reading r, bool toShort, DateTime now, string banked)
        {
            var side = toShort ? Vote.Short : Vote.Long;
            var parts = new List<string>();
            // Only gauges whose vote matches the target side are listed. When this is called after
            // TwoAgreeOnTheOtherSide, at least two parts are expected.
            if (MarketVote(r.Day, r.M15, r.M5) == side) parts.Add("the market has turned, with " +
                Pct(r.M15 ?? 0) + " of stocks making new highs in the last 15 minutes");
            if (PnlVote(r) == side)
            {
                double d = r.Pnl15 ?? 0;
                parts.Add("we're " + (d < 0 ? "down " : "up ") + TimoCalls.Money(Math.Abs(d), false) +
                    " over the last 15 minutes, with " + r.Green + " of " + r.Open + " positions green");
            }
            var move = AfterExitPercent(r.ClosedTrades, now);
            if (ClosedVote(r.ClosedTrades, now) == side && move.HasValue)
                parts.Add("the stocks I closed have kept " + (move.Value < 0 ? "falling" : "rising") +
                    " - " + (move.Value < 0 ? "down " : "up ") +
                    Math.Abs(move.Value).ToString("0.0", CultureInfo.InvariantCulture) + "% since I got out");
            // Parts are joined with ", and ", and the text from TimoTide.SwitchTo and the banked
            // text are appended unchanged.
            return "Two of my three gauges say it's time to switch: " + string.Join(", and ", parts) + ". " +
                TimoTide.SwitchTo(toShort) + banked;
        }

        private static string Word(Vote v)
        {
            return Vote.Long == v ? "says long" : (Vote.Short == v ? "says short" : "is mixed");
        }

        private static string Signed(double p)
        {
            // Example: 1.2 becomes "+1.2%" and -0.5 becomes "-0.5%"; the minus sign comes from the
            // number itself.
            return (p >= 0 ? "+" : "") + p.ToString("0.0", CultureInfo.InvariantCulture) + "%";
        }

        private static string Pct(double v)
        {
            return Math.Round(v).ToString("0", CultureInfo.InvariantCulture) + "%";
        }
    }
}
