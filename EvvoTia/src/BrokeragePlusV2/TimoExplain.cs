using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace EvvoTia.BrokeragePlusV2
{
    // TIGmo understands the customer. When they ask why we're down - or why we
    // went up and came back - TIGmo works it out from the numbers it kept all
    // day, explains it as a play in plain words, and suggests lessons for tomorrow.
    //
    // The explanation is its own code, not a call to the language model. It
    // reads the real P/L curve, finds when we gave the gains back and which
    // trades cost us that. No network, no hallucinated trades, and it
    // still works when the connection is down. TIGmo's model gets the same
    // numbers plus the question, and is told to answer like a sports announcer
    // explaining a play.
    public static class TimoExplain
    {
        public sealed class Explanation
        {
            public string Headline;                  // the one-line answer to "why"
            public List<string> Lines = new List<string>();    // supporting evidence
            public List<string> Lessons = new List<string>();  // what to do tomorrow

            /// <summary>
            /// Headline first, then each evidence line as a bullet. The "What we learn" block
            /// appears only when there are lessons.
            /// </summary>
            public string Text()
            {
                var sb = new StringBuilder(Headline);
                foreach (var cl in Lines) sb.Append("\n  •  ").Append(cl);
                if (Lessons.Count > 0)
                {
                    sb.Append("\nWhat we learn:");
                    foreach (string l in Lessons) sb.Append("\n  •  ").Append(l);
                }
                return sb.ToString();
            }
        }

        // "We're down $142 since we were up $88 at 10:40, because ..."
        public static Explanation WhatHappened(IList<CalrarelTape.Sample> tape, IList<CalrarelTrade> trades, DateTime now)
        {
            var e = new Explanation();
            trades = trades ?? new List<CalrarelTrade>();
            // Empty or null input on either side ends here with a flat $0 headline and no lessons.
            if (tape == null || tape.Count == 0 || trades.Count == 0)
            {
                e.Headline = "I haven't made a trade yet today, so there's nothing to explain - P/L is $0.";
                return e;
            }

            CalrarelTape.Sample last  = tape[tape.Count - 1];
            // Ties keep the earlier sample because only a strictly higher total replaces it, so
            // the peak is the first time the best total was reached. The low on the next line
            // works the same way.
            CalrarelTape.Sample peak  = tape.Aggregate((a, b) => b.Total > a.Total ? b : a);
            CalrarelTape.Sample low   = tape.Aggregate((a, b) => b.Total < a.Total ? b : a);
            double fromPeak = peak.Total - last.Total;          // how much we gave back
            double fromLow  = last.Total - low.Total;           // how much we came back

            // The give-back story is checked first, so a day with both a qualifying drop and a
            // qualifying recovery is explained as the drop. `peak != last` compares references: if
            // the last sample is itself the peak, there is nothing given back to explain.
            if (fromPeak >= Quiet && peak != last)
            {
                e.Headline = "We were up to " + TimoCalls.Money(peak.Total, true) + " at " + Clock(peak.At) +
                             ". Since then we've lost " + TimoCalls.Money(fromPeak, false) + ", and we're " + Where(last.Total) + " now.";
                Attribute(e, peak, last, trades, "Where it went:");
            }
            else if (fromLow >= Quiet && low != last)
            {
                e.Headline = "We were down to " + TimoCalls.Money(low.Total, true) + " at " + Clock(low.At) +
                             ". Since then we've come back " + TimoCalls.Money(fromLow, false) + ", and we're " + Where(last.Total) + " now.";
                Attribute(e, low, last, trades, "What brought it back:");
            }
            else
            {
                e.Headline = "We're " + Where(last.Total) + " - right around our best of the day so far (" + TimoCalls.Money(peak.Total, true) + ").";
            }

            Learn(e, tape, peak, last, trades, fromPeak);
            return e;
        }
        /// <summary>
        /// This threshold is applied both to the give-back from the peak and to the recovery from
        /// the low.
        /// </summary>
        public const double Quiet = 5.0;   // moves smaller than this aren't a story

        // Which names swung between the two points, and what each trade cost us.
        private static void Attribute(Explanation e, CalrarelTape.Sample from, CalrarelTape.Sample to,
                                      IList<CalrarelTrade> trades, string caption)
        {
            // Symbols are merged case-insensitively, and a symbol missing at one end counts as 0
            // there. Moves under $1 either way are dropped. Sorting ascending puts the biggest
            // losers first, and only six are listed.
            var moves = from.BySymbol.Keys.Union(to.BySymbol.Keys, StringComparer.OrdinalIgnoreCase)
                .Select(s => new KeyValuePair<string, double>(s, Get(to, s) - Get(from, s)))
                .Where(kv => Math.Abs(kv.Value) >= 1.0).OrderBy(kv => kv.Value).ToList();
            if (moves.Count == 0) return;

            e.Lines.Add(caption);
            foreach (var kv in moves.Take(6))
                e.Lines.Add(kv.Key + " " + TimoCalls.Money(kv.Value, true) + " - " + Fate(kv.Key, trades, from.At));
        }

        // What happened to this symbol's TIGmo trade after `since`.
        private static string Fate(string symbol, IList<CalrarelTrade> trades, DateTime since)
        {
            var mine = trades.Where(t => string.Equals(t.Symbol, symbol, StringComparison.OrdinalIgnoreCase)).ToList();
            var open = mine.FirstOrDefault(t => t.Open);
            // `ExitedAt >= since` is false when ExitedAt is null, so closed trades without an exit
            // time never appear. That is what lets the next line read `.Value`.
            var closed = mine.Where(t => !t.Open && t.ExitedAt >= since).OrderBy(t => t.ExitedAt).ToList();
            var how = closed.Select(t => (t.Why ?? "out") + " at " + Clock(t.ExitedAt.Value)).ToList();
            if (open != null) how.Add("still open" + (open.EnteredAt >= since ? ", bought at " + Clock(open.EnteredAt) : ""));
            return how.Count > 0 ? string.Join(", then ", how) : "moved while we held it";
        }

        // The lessons, so this doesn't happen the same way twice. Written in
        // the language of the strategy, because that's what it can act on.
        private static void Learn(Explanation e, IList<CalrarelTape.Sample> tape, CalrarelTape.Sample peak,
                                  CalrarelTape.Sample last, IList<CalrarelTrade> trades, double drop)
        {
            // Only losses of at least $1 that closed at or after the peak count. A null exit time
            // excludes a trade here too.
            var losers = trades.Where(t => !t.Open && t.Profit <= -1.0 && t.ExitedAt >= peak.At)
                               .OrderBy(t => t.ExitedAt).ToList();

            // A run of stops inside 15 minutes is a choppy tape, not a bad setup.
            for (int i = 0; i + 2 < losers.Count; i++)
            {
                if ((losers[i + 2].ExitedAt.Value - losers[i].ExitedAt.Value).TotalMinutes <= 15)
                {
                    // The count covers every loss in the 15 minutes from the run's start, so it
                    // can be more than three.
                    int n = losers.Count(t => t.ExitedAt >= losers[i].ExitedAt
                                           && t.ExitedAt <= losers[i].ExitedAt.Value.AddMinutes(15));
                    e.Lessons.Add(n + " trades lost within 15 minutes (from " + Clock(losers[i].ExitedAt.Value) +
                        "). When the momentum names turn together, it's the market pulling back, not one bad pick - " +
                        "next time I should pause new entries after 2 quick stops.");
                    break;
                }
            }

            // The tide going out, or coming in - the Wave.
            if (drop >= Quiet && peak != last)
            {
                // This takes the weakest 5-minute market reading at or after the peak.
                var thenWave = tape.Where(s => s.At >= peak.At && s.Market5m.HasValue)
                                   .OrderBy(s => s.Market5m.Value).FirstOrDefault();
                // If the peak sample has no market reading, the latest reading at or before the
                // peak stands in for it.
                var lastWave = peak.Market5m ?? tape.Where(s => s.At <= peak.At && s.Market5m.HasValue)
                                                    .Select(s => s.Market5m).LastOrDefault();
                // The lesson needs the reading to end at 45% or lower and to have fallen at least
                // 15 points. For example, 62% at the high down to 44% qualifies, but 55% down to
                // 44% does not.
                if (thenWave != null && lastWave.HasValue && thenWave.Market5m.Value <= 45 && lastWave.Value - thenWave.Market5m.Value >= 15)
                    e.Lessons.Add("The tide went out: at our high " + lastWave.Value.ToString("0") + "% of the market was making new highs (last 5 min); by " +
                        Clock(thenWave.At) + " it was " + thenWave.Market5m.Value.ToString("0") + "%. " +
                        "Momentum names fall together when that bar turns red - that's the moment to stop buying and tighten up.");
            }

            // Giving a winner back.
            foreach (string sym in last.BySymbol.Keys)
            {
                // Samples without this symbol count as 0, so `best` is never below 0.
                double best = tape.Max(s => Get(s, sym));
                double now  = Get(last, sym);
                // For example, best $24 and now $11 qualifies, because 11 ≤ 12. A best of $9 never
                // counts.
                if (best >= 10 && now <= best / 2)
                {
                    e.Lessons.Add(sym + " was up " + TimoCalls.Money(best, false) + " and gave " +
                        (now <= 0 ? "it all" : "most of it") + " back (now " + TimoCalls.Money(now, true) + "). " +
                        "A tighter trail, or breakeven sooner, would have kept more.");
                    // The cap counts every lesson so far, including the choppy-tape and tide
                    // lessons. The check runs only after an add, so a list already at three can
                    // still gain one here.
                    if (e.Lessons.Count >= 3) break;
                }
            }

            // Disproportion - one trade that cost more than everything else put together.
            if (drop >= Quiet && peak != last)
            {
                // Each symbol's change runs from the peak to the last sample, and the most
                // negative comes first. Only symbols present in the last sample are considered.
                var who = last.BySymbol.Keys.Select(s => new KeyValuePair<string, double>(s, Get(last, s) - Get(peak, s)))
                              .OrderBy(kv => kv.Value).FirstOrDefault();
                // An empty list gives a default pair with a null key, which is skipped. For
                // example, with a $40 drop, a symbol down $22 qualifies because 22 ≥ 20.
                if (who.Key != null && -who.Value >= drop * 0.5)
                    e.Lessons.Add(who.Key + " alone was " + TimoCalls.Money(who.Value, true) + " of the " + TimoCalls.Money(-drop, true) +
                        " drop. One trade shouldn't cost that much - its stop or its size was too big for this tape.");
            }

            // Chasing after the top.
            if (drop >= Quiet && peak != last)
            {
                // Open trades count too, judged by their current Profit.
                var after = trades.Where(t => t.EnteredAt >= peak.At).ToList();
                int losing = after.Count(t => t.Profit <= -1.0);
                // This needs at least three entries since the high and a strict majority of them
                // losing, so 3 of 5 qualifies and 2 of 4 does not.
                if (after.Count >= 3 && losing * 2 > after.Count)
                    e.Lessons.Add(losing + " of the " + after.Count + " trades I started after our high lost. " +
                        "I kept buying while the P/L was fading - I should slow down when we fall from the high.");
            }
        }

        // ---------------------------------------------------------------
        // The same facts, handed to TIGmo's model. It writes the announcer's
        // version; the numbers stay ours.
        // ---------------------------------------------------------------
        public static string Context(Explanation e, IList<CalrarelTape.Sample> tape, IList<CalrarelTrade> trades, IEnumerable<string> plays)
        {
            var sb = new StringBuilder();
            sb.AppendLine("WHAT HAPPENED (worked out from the numbers):").AppendLine(e.Text()).AppendLine();

            sb.AppendLine("TRADES TODAY (symbol, side, shares, entry -> exit, times, P/L, how it ended):");
            // Trades are listed in entry order, capped at 40.
            foreach (var t in (trades ?? new List<CalrarelTrade>()).OrderBy(t => t.EnteredAt).Take(40))
                sb.AppendLine(t.Symbol + " " + (t.Short ? "short" : "long") + " " + t.Shares.ToString("0", CultureInfo.InvariantCulture) +
                    " @ " + t.Entry.ToString("0.00##", CultureInfo.InvariantCulture) +
                    (t.Exit != null ? " -> " + t.Exit.Value.ToString("0.00##", CultureInfo.InvariantCulture) : " (open)") +
                    ", " + Clock(t.EnteredAt) + (t.ExitedAt != null ? "-" + Clock(t.ExitedAt.Value) : "") +
                    ", " + TimoCalls.Money(t.Profit, true) + (t.Why != null ? ", " + t.Why : ""));

            if (tape != null && tape.Count > 0)
            {
                sb.AppendLine().AppendLine("P/L THROUGH THE DAY (and Market Momentum: % of the market making new highs, last 5 min / 15 min / all day):");
                DateTime lastSampled = DateTime.MinValue;
                foreach (var s in tape)
                {
                    // Thin the curve in long conversations - every few minutes is enough.
                    if (s.At < lastSampled && s != tape[tape.Count - 1]) continue;
                    sb.AppendLine(Clock(s.At) + " " + TimoCalls.Money(s.Total, true) +
                        (s.Market5m.HasValue ? "   market " + s.Market5m.Value.ToString("0") + "% / " + (s.Market15m?.ToString("0") ?? "-") + "% / " + (s.MarketDay?.ToString("0") ?? "-") + "%" : ""));
                    // The next sample must be at least this late to be printed.
                    lastSampled = s.At.AddMinutes(5);
                }
            }

            var p = (plays ?? Enumerable.Empty<string>()).ToList();
            if (p.Count > 0)
            {
                sb.AppendLine().AppendLine("PLAY-BY-PLAY (newest last):");
                // Only the newest 25 plays are kept. Skip never goes below 0 for shorter lists.
                foreach (string l in p.Skip(Math.Max(0, p.Count - 25))) sb.AppendLine(l);
            }
            return sb.ToString();
        }

        // The question, wrapped so the business rules over there apply.
        public static string Prompt(string question, string context)
        {
            // The question is inserted as given, ahead of the context.
            return "You are TIGmo (Tallyfern Great - market operator), Tallyfern's self-driving SIM trader, " +
                "answering your customer in the TIGmo window. Answer like a friendly sports " +
                "announcer explaining a play: plain words a 12-year-old can follow, " +
                "under 130 words, honest. Use ONLY the numbers below - never invent trades or " +
                "prices. Say what happened, why, and one thing we'll do better. Do not give " +
                "investment advice; this is a SIM account. Answer ONLY about TIGmo's own trades, positions, P/L and rules " +
                "shown below. Never build, suggest, link or configure a scan, alert window, " +
                "top list or strategy, and never talk about the wider market's gainers or losers " +
                "as if they were ours. If the facts below don't answer it, say what TIGmo does " +
                "know instead.\n\n" +
                "The customer asks: " + question + "\n\n" + context;
        }

        private static double Get(CalrarelTape.Sample s, string symbol)
        {
            double v;
            // A null sample or a missing symbol both read as 0.
            return s != null && s.BySymbol.TryGetValue(symbol, out v) ? v : 0;
        }
        /// <summary>
        /// Anything within $1 of zero is "even". Amounts are passed as positive with the sign put
        /// into words.
        /// </summary>
        private static string Where(double total) { return total >= 1.0 ? "up " + TimoCalls.Money(total, false) : total <= -1.0 ? "down " + TimoCalls.Money(-total, false) : "even"; }
        /// <summary>
        /// The invariant culture keeps AM/PM in English whatever the machine's culture is.
        /// </summary>
        private static string Clock(DateTime t) { return t.ToString("h:mm tt", CultureInfo.InvariantCulture); }
    }
}
