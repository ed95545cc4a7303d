using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// TIGmo's wrap-up: a spoken recap of the day - what made the day, what bit us, and
    /// what it's taking home - built as plain text from the day's facts.
    /// </summary>
    public static class TimoHighlights
    {
        /// <summary>Everything the recap needs.</summary>
        public sealed class Facts
        {
            public string Person;
            public List<CalrarelTrade> Trades = new List<CalrarelTrade>();
            public double? MarketDay;                                  // % of stocks at new highs - the day's market "mood"
            public List<CalrarelTape.Sample> Tape = new List<CalrarelTape.Sample>();
            public Dictionary<string, double> SinceExit = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);   // Symbol -> money the price moved after we left
            public List<string> Overnight = new List<string>();        // Symbols still open
            public List<string> Lessons = new List<string>();
        }

        /// <summary>The recap, or null when there's nothing to recap.</summary>
        public static string Tell(Facts f)
        {
            if (f == null) return null;
            // A null trade list is treated as empty, so the no-trades message is returned rather
            // than null.
            List<CalrarelTrade> trades = f.Trades ?? new List<CalrarelTrade>();
            StringBuilder sb = new StringBuilder();
            string who = string.IsNullOrEmpty(f.Person) ? "" : f.Person + ", ";

            if (trades.Count == 0)
                return "That's the final whistle! " + who +
                    "TIGmo didn't take the field today - no trades, no score. Back tomorrow at the open.";

            // P&L by symbol (a symbol can trade twice - one win and one loss).
            List<KeyValuePair<string, double>> plays = trades.GroupBy(t => t.Symbol, StringComparer.OrdinalIgnoreCase)
                .Select(g => new KeyValuePair<string, double>(g.Key, g.Sum(t => t.Profit))).OrderByDescending(kv => kv.Value).ToList();
            // Total includes open trades at their current mark, unlike the closed-only stats
            // below.
            double total = trades.Sum(t => t.Profit);

            // Opener.
            sb.Append("That's the final whistle! ").Append(who).Append("TIGmo finishes the day ")
              .Append(total >= 1 ? "up " + TimoCalls.Money(total, false) : total <= -1 ? "down " + TimoCalls.Money(-total, false) : "dead even").Append(". ");

            // Most impactful play - a call-out, not a verb.
            KeyValuePair<string, double> best = plays.First();
            if (best.Value >= 5)
            {
                // The time quoted is the symbol's earliest entry, even when later trades on it
                // made the money.
                CalrarelTrade bestTrade = trades.Where(t => string.Equals(t.Symbol, best.Key, StringComparison.OrdinalIgnoreCase)).OrderBy(t => t.EnteredAt).First();
                sb.Append("Play of the day: ").Append(best.Key).Append(" - in at ").Append(Clock(bestTrade.EnteredAt))
                  .Append(", and it paid ").Append(TimoCalls.Money(best.Value, false)).Append(". ");
            }

            // Best defense: our exit saved us money.
            KeyValuePair<string, double> bestDef = (f.SinceExit ?? new Dictionary<string, double>()).OrderBy(kv => kv.Value).FirstOrDefault();     // most negative = worst outcome after we left
            if (bestDef.Key != null && bestDef.Value <= -5)
                sb.Append("Best defense: our exit on ").Append(bestDef.Key).Append(" saved us ")
                  .Append(TimoCalls.Money(-bestDef.Value, false)).Append(" - it kept falling after we left. ");

            // The turn - the day's biggest swing across the session.
            List<CalrarelTape.Sample> tape = f.Tape ?? new List<CalrarelTape.Sample>();
            if (tape.Count >= 2)
            {
                CalrarelTape.Sample peak = tape.Aggregate((a, c) => c.Total > a.Total ? c : a);
                CalrarelTape.Sample floor = tape.Aggregate((a, c) => c.Total < a.Total ? c : a);
                CalrarelTape.Sample last = tape[tape.Count - 1];
                // Peak and last can be the same sample only when the day ends at its high. The
                // drop must be at least 25 before a turning point is named. A comeback is only
                // considered when no turning point was told.
                if (peak.Total - last.Total >= 25 && peak != last)
                    sb.Append("The turning point: we were up ").Append(TimoCalls.Money(peak.Total, false)).Append(" at ").Append(Clock(peak.At))
                      .Append(", then gave back ").Append(TimoCalls.Money(peak.Total - last.Total, false)).Append(". ");
                else if (last.Total - floor.Total >= 25 && floor != last)
                    sb.Append("The comeback: we were down ").Append(TimoCalls.Money(-Math.Min(0, floor.Total), false)).Append(" at ").Append(Clock(floor.At))
                      .Append(" and fought back ").Append(TimoCalls.Money(last.Total - floor.Total, false)).Append(". ");
            }

            // Toughest one - our biggest loser (only one worth naming when it's real money).
            KeyValuePair<string, double> worst = plays.Last();
            // The key comparison keeps a one-symbol day from being both the play of the day and
            // the tough one.
            if (worst.Value <= -5 && worst.Key != best.Key)
            {
                // A symbol can have several trades. The reason given comes from its single worst
                // trade, even though the amount is the symbol's net loss.
                CalrarelTrade worstTrade = trades.Where(t => string.Equals(t.Symbol, worst.Key, StringComparison.OrdinalIgnoreCase)).OrderBy(t => t.Profit).First();
                sb.Append("The tough one: ").Append(worst.Key).Append(", down ").Append(TimoCalls.Money(-worst.Value, false))
                  .Append(worstTrade.Why != null ? " - " + worstTrade.Why : "").Append(". ");
            }

            // MVP - the symbol that paid our way.
            if (best.Value >= 5 && plays.Count > 1)
                sb.Append("MVP: ").Append(best.Key).Append(". ");

            // By the numbers - closed round trips only (an open trade is mark-to-market, not a result yet).
            List<CalrarelTrade> closed = trades.Where(t => !t.Open).ToList();
            // Trades between -1 and +1 count as neither winner nor loser. They are left out of the
            // win rate, though they still count as trades.
            int winners = closed.Count(t => t.Profit >= 1), losers = closed.Count(t => t.Profit <= -1);
            sb.Append("By the numbers: ").Append(Count(trades.Count, "trade"));
            // This guard prevents a divide by zero when every closed trade is a scratch or every
            // trade is still open.
            if (winners + losers > 0)
            {
                sb.Append(", ").Append(Count(winners, "winner")).Append(" and ").Append(Count(losers, "loser"))
                  .Append(" - ").Append((100.0 * winners / (winners + losers)).ToString("0", CultureInfo.InvariantCulture)).Append("% win rate");
                if (winners > 0) sb.Append(", average win ").Append(TimoCalls.Money(closed.Where(t => t.Profit >= 1).Average(t => t.Profit), false));
                if (losers > 0) sb.Append(", average loss ").Append(TimoCalls.Money(-closed.Where(t => t.Profit <= -1).Average(t => t.Profit), false));
            }
            sb.Append(". ");

            // Market day - the breadth read grounding the wrap.
            if (f.MarketDay.HasValue)
                sb.Append("The market: ").Append(f.MarketDay.Value.ToString("0", CultureInfo.InvariantCulture)).Append("% of stocks made new highs today - ")
                  .Append(f.MarketDay.Value >= 60 ? "a momentum day" : f.MarketDay.Value <= 40 ? "a tough tape for momentum" : "a mixed day").Append(". ");

            List<string> overnight = f.Overnight ?? new List<string>();
            sb.Append(overnight.Count > 0 ? "Holding overnight: " + Join(overnight) + " - I'll pick " + (1 == overnight.Count ? "it" : "them") + " up again at the open. " : "We're flat - nothing overnight. ");

            string lesson = (f.Lessons ?? new List<string>()).FirstOrDefault();
            sb.Append("TIGmo's take: ").Append(lesson != null ? lesson : total >= 1 ? "Good game - the winners ran and the stops did their job." : "The stops did their job - we live to trade tomorrow.");
            // A lesson may end without a period. This adds one so "Back tomorrow" starts a new
            // sentence.
            if (!sb.ToString().EndsWith(".")) sb.Append(".");
            sb.Append(" Back tomorrow at the open!");
            return sb.ToString();
        }

        /// <summary>A list as English - "A", "A and B", "A, B and C".</summary>
        private static string Join(IList<string> items)
        {
            // Two items give "A and B". With one item or none, the plain join returns it or an
            // empty string.
            return items.Count > 1 ? string.Join(", ", items.Take(items.Count - 1)) + " and " + items[items.Count - 1] : string.Join("", items);
        }

        private static string Count(int n, string what) { return n + " " + what + (1 == n ? "" : "s"); }
        private static string Clock(DateTime t) { return t.ToString("h:mm tt", CultureInfo.InvariantCulture); }
    }
}
