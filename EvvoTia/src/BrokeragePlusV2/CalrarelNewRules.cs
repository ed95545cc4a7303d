using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    // #144 — run the CURRENT rules over TODAY's actual trades (CalrarelStudy.Trade)
    // and score what the day would have been.
    //
    // Calrarel's brief: "see how my 20 trades would have gone if I used the new
    // rules". This is arithmetic over a trade list that already exists, never
    // a live process and never an order. The answer is two marked numbers and
    // it always says in the same breath what it does NOT include.
    //
    // What it models, and only these:
    //   1. the no-chase entry rule — a trade CalrarelNoChase.Chasing flags is
    //      skipped; its as-traded dollars are counted apart.
    //   2. the scorecard switch — from the moment CalrarelReverse.ScorecardSaysReverse
    //      reads the closed trades that way, later trades in that direction
    //      are taken the other way, until CalrarelReverse.CallOff ends it. A long
    //      under $5 is not shorted and counts for nothing.
    //
    // Deliberately NOT modelled: the #141 wider stop and the Flip Rule — both
    // need the minute bars AFTER each exit.
    public static class CalrarelNewRules
    {
        public sealed class Replay
        {
            public int Trades;
            public int Skipped;                 // trades the no-chase rule cancels
            public int Switched;                // later trades the other way
            public double Actual;               // dollars: what the day did
            public double WithRules;            // dollars: what the rules as they are would have done
            public double SkippedDollars;       // skipped trades, as traded
            public double SwitchedWas;          // switched trades, as traded
            public double SwitchedNow;          // switched trades, the other way
            public DateTime? SwitchAt;          // when the scorecard would have said so
            public bool SwitchedFromShorts;
        }

        public static Replay Run(IList<TimoStudy.Trade> trades)
        {
            var r = new Replay();
            // Open trades and those without an entry price are left out, and the rest are walked
            // in entry order.
            var days = (trades ?? new List<TimoStudy.Trade>())
                .Where(t => t != null && t.Out != null && t.Entry > 0)
                .OrderBy(t => t.In)
                .ToList();
            r.Trades = days.Count;
            // Actual includes the trades that the rules go on to skip.
            r.Actual = days.Sum(t => t.Profit);

            // 1. Walk the day once: score the trades with the cards the
            //    trader held AT THAT MOMENT (CalrarelOpposite.Score over what has
            //    closed before this trade started), and once the scorecard
            //    would have said the other way, keep taking it.
            bool? switched = null;                 // null until the switch fires
            bool follow = false;                   // set once the reversals are called off
            var done = new List<CalrarelTrade>();
            var reversed = new List<CalrarelTrade>();
            foreach (var t in days)
            {
                // The switch is tested before the chase check, so a skipped trade can still be the
                // one that marks SwitchAt. It fires at most once a day, and never after the
                // call-off.
                if (!follow && switched == null
                    && TimoReverse.ScorecardSaysReverse(TimoOpposite.Score(
                        done.Where(x => x.ExitedAt <= t.In && x.Short == t.Short))))
                {
                    switched = t.Short;
                    r.SwitchAt = t.In;
                    r.SwitchedFromShorts = t.Short;
                }
                // Skipped trades add nothing to WithRules and never feed the scorecard.
                if (TimoNoChase.Chasing(t.Short, t.RangePlace))
                {
                    r.Skipped++;
                    r.SkippedDollars += t.Profit;
                    continue;
                }
                if (!follow && switched.HasValue && t.Short == switched.Value)
                {
                    r.Switched++;
                    r.SwitchedWas += t.Profit;
                    // Such a long is still counted in Switched and SwitchedWas, yet adds nothing
                    // to SwitchedNow or WithRules.
                    if (!t.Short && t.Entry < 5.0)
                        continue;                  // a long under $5 is not shorted
                    // the same 2-cent commission either side; no borrow fee
                    double now = -t.Profit - 0.02 * t.Shares;
                    r.SwitchedNow += now;
                    r.WithRules += now;
                    reversed.Add(new CalrarelTrade { Symbol = t.Symbol, Short = !t.Short,
                        Shares = t.Shares, Entry = t.Entry, Profit = now,
                        EnteredAt = t.In, ExitedAt = t.Out, Reversed = true });
                    // #144b: the flip circuit breaker, ticked as it comes (the
                    // scorecard's own orders, never the trader's)
                    if (TimoReverse.CallOff(reversed.Where(x => x.ExitedAt <= t.Out)))
                        follow = true;             // the reverses hit the level: back to his trades
                    continue;
                }
                // Only trades taken as traded feed the scorecard through done; reversed trades
                // never do.
                r.WithRules += t.Profit;
                done.Add(new CalrarelTrade { Symbol = t.Symbol, Short = t.Short, Shares = t.Shares,
                    Entry = t.Entry, Profit = t.Profit, EnteredAt = t.In, ExitedAt = t.Out });
            }

            // Only the two headline sums are rounded; SkippedDollars, SwitchedWas and SwitchedNow
            // stay unrounded until Money prints them.
            r.Actual = Math.Round(r.Actual, 2);
            r.WithRules = Math.Round(r.WithRules, 2);
            return r;
        }

        static string Money(double v)
        {
            // Whole dollars, so a value between -0.50 and 0 prints as "-$0".
            return (v >= 0 ? "+$" : "-$") + Math.Abs(v).ToString("0", CultureInfo.InvariantCulture);
        }

        static string Clock(DateTime t)
        {
            return t.ToString("h:mm", CultureInfo.InvariantCulture);
        }

        // The row text — always including what is left out. Null when there
        // are no trades to run the rules over.
        public static string Text(Replay r)
        {
            if (r == null || r.Trades == 0) return null;
            var notes = new List<string>();
            if (r.Skipped > 0)
                notes.Add("no chasing skips " + r.Skipped + " bought at the top of their day ("
                    + Money(r.SkippedDollars) + " as traded)");
            if (r.SwitchAt.HasValue)
                notes.Add("the scorecard switches at " + Clock(r.SwitchAt.Value) + " and " + r.Switched + " later "
                    + (r.SwitchedFromShorts ? "shorts" : "longs") + " go the other way ("
                    + Money(r.SwitchedWas) + " as traded, " + Money(r.SwitchedNow) + " the other way)");
            return "Today's " + r.Trades + " trades, with the rules as they are now: "
                + Money(r.Actual) + " becomes " + Money(r.WithRules)
                + (notes.Count > 0 ? " - " + string.Join("; ", notes) : "")
                + ". Not in that number: the wider stops and the Flip Rule - they need the minute"
                + " bars after each exit.";
        }

        // The spoken reply when asked about the day.
        public static string Spoken(Replay r)
        {
            if (r == null || r.Trades == 0) return null;
            return "With the rules I have now, today's " + r.Trades + " trades would have been "
                + Money(r.WithRules).Replace("+", "up ").Replace("-", "down ")
                + " instead of " + Money(r.Actual).Replace("+", "up ").Replace("-", "down ")
                + (r.SwitchAt.HasValue ? " - my scorecard would have switched me at " + Clock(r.SwitchAt.Value) : "")
                + (r.Skipped > 0 ? (r.SwitchAt.HasValue ? ", and " : " - ") + "I'd have skipped "
                    + r.Skipped + " buys at the top of their day" : "")
                + ". The wider stops aren't counted in that yet.";
        }
    }
}
