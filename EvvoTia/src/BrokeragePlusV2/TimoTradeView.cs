using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// TIGmo reviewing what it traded, as a dialog with itself.
    /// 
    /// The asker can say "show me the best one", answered on his own screen.
    /// "Total" is always the whole day.
    /// </summary>
    public static class TimoTradeView
    {
        public enum Kind { None, Back, Best, Worst, Symbol, Next, Previous }

        /// <summary>One name's day, flat trade or not. Profit is the day;
        /// Open a name left running.</summary>
        public sealed class Trade
        {
            public string Symbol;
            public double Profit;
            public bool Open;
            public DateTime? EnteredAt;
            public DateTime? ExitedAt;
        }

        public sealed class Request
        {
            public Kind Kind;
            public string Symbol;
        }

        /// <summary>One call TIGmo made on a name, as a mark on its chart.</summary>
        public sealed class Mark
        {
            public DateTime At;
            public string Letter;
            public string What;
        }

        // "back", "the total", "the whole day" - all back to the whole day.
        private static readonly Regex BackWords = new Regex(
            @"^\s*(?:(?:go |take me )?back(?: to (?:the )?(?:total|whole day|day|session))?|(?:the )?total|(?:the )?whole day|show (?:me )?(?:the )?(?:total|whole day))\s*[.!?]*\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // "next" walks him down the list, "previous" back up it, one at a
        // time, wrapping around at either end.
        private static readonly Regex NextWords = new Regex(
            @"^\s*(?:next|next (?:trade|one))\s*[.!?]*\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static readonly Regex PreviousWords = new Regex(
            @"^\s*(?:prev|previous|previous (?:trade|one)|last one|go back one)\s*[.!?]*\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // "what is my best trade today", "your play of the day", "show me
        // the winner".
        private static readonly Regex BestWords = new Regex(
            @"\b(?:best (?:trade|one|name|stock|winner|play)|biggest (?:winner|win|gain)|top (?:trade|winner)|play of the day)\b|^\s*(?:show (?:me )?(?:the )?)?(?:best|winner)\s*[.!?]*\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // "what is my worst trade today", "your worst trade of the day".
        private static readonly Regex WorstWords = new Regex(
            @"\b(?:worst (?:trade|one|name|stock|loser|play)|biggest (?:loser|loss)|toughest (?:trade|one|name))\b|^\s*(?:show (?:me )?(?:the )?)?(?:worst|loser)\s*[.!?]*\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // A name inside a sentence can only be asked for along with a command
        // to show it - so "I am worried about GAN on Monday" moves nothing.
        private static readonly Regex ShowWords = new Regex(
            @"\b(?:show|see|look at|pull up|chart|graph|open)\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static readonly Regex BoughtCall = new Regex(
            @"^(Bought|Shorted) ([\d,]+) (\S+) (at market|on a limit)",
            RegexOptions.Compiled);

        private static readonly Regex CashedCall = new Regex(
            @"^(\S+) is up ([\d.]+%) - cashing profit (\d) of (\d)",
            RegexOptions.Compiled);

        private static readonly Regex BreakevenCall = new Regex(
            @"^(\S+) stop moved to breakeven",
            RegexOptions.Compiled);

        private static readonly Regex StoppedCall = new Regex(
            @"^Stopped out of (\S+)\.",
            RegexOptions.Compiled);

        private static readonly Regex TrailedCall = new Regex(
            @"^Out of (\S+) on the trail",
            RegexOptions.Compiled);

        private static readonly Regex OutCall = new Regex(
            @"^Out of (\S+)(?: - | \()",
            RegexOptions.Compiled);

        private static readonly Regex LetGoCall = new Regex(
            @"^Let go of (\S+) - (?:(.+?), )?no new high",
            RegexOptions.Compiled);

        private static readonly Regex CameBackCall = new Regex(
            @"^(\S+) came back!",
            RegexOptions.Compiled);

        private static readonly Regex CopilotCall = new Regex(
            @"just initiated (\S+) - ",
            RegexOptions.Compiled);

        private static readonly Regex ManualCall = new Regex(
            @"^(\S+) manually exited",
            RegexOptions.Compiled);

        /// <summary>What the asker means, against the day he has.</summary>
        public static Request Parse(string text, IEnumerable<string> symbols)
        {
            // Null or blank input returns a request of Kind.None, which Pick answers with -1.
            string said = (text ?? "").Trim();
            Request request = new Request();
            if (said.Length == 0) return request;

            // The order of these checks matters. The command patterns are tried before any name,
            // so a symbol that spells a command word can never take over "next" or "back". Best
            // and Worst are not anchored and can match anywhere in a sentence, so they come after
            // the anchored one-word commands.
            if (BackWords.IsMatch(said)) { request.Kind = Kind.Back; return request; }
            if (NextWords.IsMatch(said)) { request.Kind = Kind.Next; return request; }
            if (PreviousWords.IsMatch(said)) { request.Kind = Kind.Previous; return request; }
            if (BestWords.IsMatch(said)) { request.Kind = Kind.Best; return request; }
            if (WorstWords.IsMatch(said)) { request.Kind = Kind.Worst; return request; }

            // A bare name is enough on its own; inside a sentence it needs a
            // word asking to show it.
            string bare = said.TrimEnd('.', '!', '?').Trim();
            // Tested against the whole sentence. "Show me GAN" qualifies, and so does "chart GAN".
            bool showing = ShowWords.IsMatch(said);

            // Longer names are tried first. When a sentence holds more than one known name, the
            // longer one wins. Blank names are skipped so they cannot match every input.
            foreach (string symbol in (symbols ?? Enumerable.Empty<string>())
                .Where(s => !string.IsNullOrEmpty(s))
                .OrderByDescending(s => s.Length))
            {
                // An exact match of the whole input, ignoring case and trailing punctuation, needs
                // no show word.
                if (String.Equals(bare, symbol, StringComparison.OrdinalIgnoreCase))
                {
                    request.Kind = Kind.Symbol; request.Symbol = symbol; return request;
                }
                // Only where the name stands on its own, and a name of two
                // letters or fewer must match its case, so ordinary short
                // words in a sentence do not count as it.
                RegexOptions options = symbol.Length <= 2
                    ? RegexOptions.None
                    : RegexOptions.IgnoreCase;
                // The name must not sit inside a longer word. It must also not follow a dot. For
                // example, "GAN" is not found in "GANX" or in "X.GAN".
                if (showing && Regex.IsMatch(said,
                    @"(?<![\w.])" + Regex.Escape(symbol) + @"(?![\w])", options))
                {
                    request.Kind = Kind.Symbol; request.Symbol = symbol; return request;
                }
            }
            return request;
        }

        /// <summary>Which trade the answer should be about - index into
        /// trades, from where he is now. -1 means none: nothing when there is
        /// no day at all, or when the name he asked for is not among the
        /// trades.</summary>
        public static int Pick(Request request, IList<Trade> trades, int current)
        {
            // -1 for any missing input, so callers must check before indexing.
            if (request == null || trades == null || trades.Count == 0) return -1;
            switch (request.Kind)
            {
                // The highest day - earlier in the list wins a tie.
                case Kind.Best: return IndexOf(trades, trades.OrderByDescending(t => t.Profit).First());
                // The lowest day, ties to the earlier like the best one.
                case Kind.Worst: return IndexOf(trades, trades.OrderBy(t => t.Profit).First());
                // The first trade whose symbol matches, ignoring case. A name not in the list
                // gives -1, not the current index.
                case Kind.Symbol:
                    for (int i = 0; i < trades.Count; i++)
                        if (String.Equals(trades[i].Symbol, request.Symbol, StringComparison.OrdinalIgnoreCase))
                            return i;
                    return -1;
                // Down the list from now. The last one wraps to the first,
                // and the first wraps to the last.
                case Kind.Next: return current < 0 ? 0 : (current + 1) % trades.Count;
                // Adding Count keeps the value non-negative before the modulo. With 3 trades,
                // current 0 gives (0-1+3)%3 = 2. From no pick, Previous starts at the last trade.
                case Kind.Previous: return current < 0 ? trades.Count - 1 : (current - 1 + trades.Count) % trades.Count;
                default: return -1;
            }
        }

        /// <summary>
        /// Compares by reference, so the exact trade chosen by the sort is found, even if another
        /// entry holds the same values.
        /// </summary>
        private static int IndexOf(IList<Trade> trades, Trade t)
        {
            for (int i = 0; i < trades.Count; i++) if (ReferenceEquals(trades[i], t)) return i;
            return -1;
        }

        /// <summary>What rank this name is, among the day's trades: "best",
        /// "worst", or null when it is neither. A trade within a dollar of even
        /// needs no name at all, and a lone trade is only named when it made
        /// money.</summary>
        public static string Rank(Trade trade, IList<Trade> all)
        {
            // The one-dollar band applies both ways. A trade between -$1 and +$1 is never ranked.
            if (trade == null || all == null || all.Count < 1) return null;
            // A lone trade is ranked only when it made at least $1. A lone loser of -$5 gets no
            // rank, because calling it "worst" of one says nothing.
            if (all.Count > 1 || trade.Profit >= 1.0)
            {
                // OrderBy is stable, so on a tie the earlier trade in the list is the best one. A
                // later trade with the same profit gets no rank.
                if (trade.Profit >= 1.0
                    && ReferenceEquals(all.OrderByDescending(t => t.Profit).First(), trade))
                    return "best trade";
                if (trade.Profit <= -1.0
                    && ReferenceEquals(all.OrderBy(t => t.Profit).First(), trade))
                    return "worst trade";
            }
            return null;
        }

        /// <summary>The title of his view on screen - "MBY - worst trade,
        /// -$1.72", the rank taken when the trade is one, "still open" when the
        /// day is not.</summary>
        public static string Headline(Trade trade, IList<Trade> all)
        {
            if (trade == null) return "";
            string rank = Rank(trade, all);
            // Falls back to "still open" or "trade" when there is no rank. For example, "GAN -
            // trade, +$0.40".
            return trade.Symbol + " - "
                + (rank ?? (trade.Open ? "still open" : "trade")) + ", "
                + TimoCalls.Money(trade.Profit, signed: true);
        }

        /// <summary>When he was in it and when he was out ("In 7:01 AM, out
        /// 7:03 AM") - or "still open" for one still running.</summary>
        public static string Times(Trade trade)
        {
            if (trade == null) return "";

            List<string> parts = new List<string>();
            // Either time may be missing, and then its part is left out. With neither time and a
            // closed trade, the result is "".
            if (trade.EnteredAt.HasValue) parts.Add("In " + Clock(trade.EnteredAt.Value));
            if (trade.Open) parts.Add("still open");
            else if (trade.ExitedAt.HasValue)
                parts.Add((parts.Count > 0 ? "out " : "Out ") + Clock(trade.ExitedAt.Value));
            return string.Join(", ", parts.ToArray());
        }

        private static string Clock(DateTime t)
        {
            // Uses the invariant culture so the AM/PM marker reads the same on any machine's
            // locale.
            return t.ToString("h:mm tt", CultureInfo.InvariantCulture);
        }

        /// <summary>Everything TIGmo called on this name - the buy or the
        /// short, the profit taken, the stop to breakeven, out - each at the
        /// moment he said it, one mark per call.</summary>
        public static List<Mark> Marks(IEnumerable<KeyValuePair<DateTime, string>> calls, string symbol)
        {
            List<Mark> marks = new List<Mark>();
            // With no symbol there is nothing to match, so no calls are read.
            if (string.IsNullOrEmpty(symbol)) return marks;

            // Calls are sorted by time, so marks come out in time order whatever order they arrive
            // in.
            foreach (KeyValuePair<DateTime, string> call in (calls ?? Enumerable.Empty<KeyValuePair<DateTime, string>>())
                .OrderBy(c => c.Key))
            {
                string said = (call.Value ?? "").Trim();

                Match m;
                // Only the first pattern that matches a call adds a mark, so each call gives at
                // most one mark. OutCall is tried last because it is the most general exit form.
                // Calls about other names, or that match no pattern, add nothing.
                if ((m = BoughtCall.Match(said)).Success && Is(m.Groups[3].Value, symbol))
                    marks.Add(new Mark { At = call.Key, Letter = "B",
                        What = (m.Groups[1].Value == "Bought" ? "bought " : "shorted ")
                            + m.Groups[2].Value + " " + m.Groups[4].Value });
                else if ((m = CopilotCall.Match(said)).Success && Is(m.Groups[1].Value, symbol))
                    marks.Add(new Mark { At = call.Key, Letter = "B",
                        What = "you opened it and TIGmo took over" });
                else if ((m = CameBackCall.Match(said)).Success && Is(m.Groups[1].Value, symbol))
                    marks.Add(new Mark { At = call.Key, Letter = "B", What = "back in on the breakout" });
                else if ((m = CashedCall.Match(said)).Success && Is(m.Groups[1].Value, symbol))
                    marks.Add(new Mark { At = call.Key, Letter = "$",
                        What = "cashed " + m.Groups[3].Value + " of " + m.Groups[4].Value
                            + " at +" + m.Groups[2].Value });
                else if ((m = BreakevenCall.Match(said)).Success && Is(m.Groups[1].Value, symbol))
                    marks.Add(new Mark { At = call.Key, Letter = "=", What = "stop to breakeven" });
                else if ((m = StoppedCall.Match(said)).Success && Is(m.Groups[1].Value, symbol))
                    marks.Add(new Mark { At = call.Key, Letter = "S", What = "stopped out" });
                else if ((m = TrailedCall.Match(said)).Success && Is(m.Groups[1].Value, symbol))
                    marks.Add(new Mark { At = call.Key, Letter = "S", What = "trailed out" });
                else if ((m = LetGoCall.Match(said)).Success && Is(m.Groups[1].Value, symbol))
                    marks.Add(new Mark { At = call.Key, Letter = "S",
                        What = "let go - " + (m.Groups[2].Success ? m.Groups[2].Value : "no new high") });
                else if ((m = ManualCall.Match(said)).Success && Is(m.Groups[1].Value, symbol))
                    marks.Add(new Mark { At = call.Key, Letter = "S", What = "closed by hand" });
                else if ((m = OutCall.Match(said)).Success && Is(m.Groups[1].Value, symbol))
                    marks.Add(new Mark { At = call.Key, Letter = "S", What = "out" });
            }
            // Letters used here are "B" for an entry, "$" for profit taken, "=" for a stop at
            // breakeven, and "S" for an exit.
            return marks;
        }

        // He names a symbol with a full stop after it now and then, the way any
        // written sentence ends ("Rolling out of GAN.").
        private static bool Is(string a, string b)
        {
            // A null capture compares as null and never equals a non-empty symbol.
            return string.Equals(a == null ? null : a.TrimEnd('.', ','),
                b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Why the day ended as it did, in his words - what was bought,
        /// what was cashed, where the stop went, and out - taken straight from
        /// the calls he made, in the order he made them, with repeats in a row
        /// said once.
        /// 
        /// Null when TIGmo has nothing to say about the name.</summary>
        public static string Why(IEnumerable<KeyValuePair<DateTime, string>> calls, string symbol)
        {
            List<string> steps = new List<string>();
            // Only consecutive repeats are dropped. For example, "stop to breakeven, stop to
            // breakeven, out" becomes "stop to breakeven, out". A repeat further apart is kept.
            foreach (Mark mark in Marks(calls, symbol))
                if (steps.Count == 0 || steps[steps.Count - 1] != mark.What)
                    steps.Add(mark.What);

            // Null, not "", so callers can tell that there was no call at all.
            if (steps.Count == 0) return null;

            string ended = string.Join(", ", steps.ToArray());
            // Steps is non-empty here and each step has text, so ended[0] exists.
            return char.ToUpperInvariant(ended[0]) + ended.Substring(1) + ".";
        }

        /// <summary>What to say about the trade he is looking at - its rank,
        /// how it went, and whether it is still on.</summary>
        public static string Spoken(Trade trade, IList<Trade> all)
        {
            if (trade == null) return "";
            string rank = Rank(trade, all);
            // Uses the same one-dollar band as Rank. A profit of -0.80 reads "about even".
            string outcome = trade.Profit >= 1.0
                ? "up " + TimoCalls.Money(trade.Profit, signed: false)
                : trade.Profit <= -1.0
                    ? "down " + TimoCalls.Money(-trade.Profit, signed: false)
                    : "about even";
            return "Here's " + trade.Symbol + (rank != null ? ", our " + rank : "")
                + " - " + outcome + (trade.Open ? " so far" : "")
                + ". Say 'back' for the whole day.";
        }

        /// <summary>TIGmo's recorded P&amp;L on this name over the day, from a
        /// minute before it was bought to a minute after it was out. Empty when
        /// the recording never had the name or leaves fewer than two points.</summary>
        public static List<KeyValuePair<DateTime, double>> Curve(Trade trade, IEnumerable<CalrarelTape.Sample> tape)
        {
            List<KeyValuePair<DateTime, double>> curve = new List<KeyValuePair<DateTime, double>>();
            if (trade == null || string.IsNullOrEmpty(trade.Symbol)) return curve;

            List<CalrarelTape.Sample> samples = (tape ?? Enumerable.Empty<CalrarelTape.Sample>())
                .Where(s => s != null)
                .OrderBy(s => s.At)
                .ToList();

            // If no sample ever carries the name, the result is empty rather than a flat line of
            // zeros.
            if (!samples.Any(s => s.BySymbol != null && s.BySymbol.ContainsKey(trade.Symbol))) return curve;

            // One minute of margin on each side shows the level just before entry and just after
            // exit. With no entry time, the curve starts at the first sample.
            DateTime from = trade.EnteredAt.HasValue ? trade.EnteredAt.Value.AddMinutes(-1) : DateTime.MinValue;
            // An open trade, or one with no exit time, runs to the last sample.
            DateTime to = trade.Open || trade.ExitedAt == null ? DateTime.MaxValue : trade.ExitedAt.Value.AddMinutes(1);

            foreach (CalrarelTape.Sample sample in samples)
            {
                if (sample.At < from || sample.At > to) continue;
                double value;
                // A sample in the window that lacks the name counts as 0.
                if (sample.BySymbol == null || !sample.BySymbol.TryGetValue(trade.Symbol, out value)) value = 0;
                curve.Add(new KeyValuePair<DateTime, double>(sample.At, value));
            }

            // Made to end on the trade's profit if the recording has missed
            // ticks in this window. Small differences are rounding.
            if (curve.Count > 0 && Math.Abs(curve[curve.Count - 1].Value - trade.Profit) >= 0.5)
                curve = CalrarelTapeRebuild.EndOn(curve, trade.Profit);

            // A single point cannot draw a line, so fewer than two points gives an empty list.
            return curve.Count < 2 ? new List<KeyValuePair<DateTime, double>>() : curve;
        }

        /// <summary>The bar chart's two favourites: the one that earned most
        /// and the one that cost most. When the day is one trade, they are the
        /// same trade and only one is given.</summary>
        public static List<KeyValuePair<string, Trade>> Extremes(IEnumerable<Trade> trades)
        {
            List<Trade> all = (trades ?? Enumerable.Empty<Trade>())
                .Where(t => t != null && !string.IsNullOrEmpty(t.Symbol))
                .ToList();

            List<KeyValuePair<string, Trade>> picks = new List<KeyValuePair<string, Trade>>();
            if (all.Count == 0) return picks;

            // Ties go to the symbol first in alphabetical order.
            Trade best = all.OrderByDescending(t => t.Profit).ThenBy(t => t.Symbol, StringComparer.OrdinalIgnoreCase).First();
            // With one trade, or with every profit equal, both sorts fall back to the same first
            // name alphabetically, so best and worst are the same object.
            Trade worst = all.OrderBy(t => t.Profit).ThenBy(t => t.Symbol, StringComparer.OrdinalIgnoreCase).First();

            if (ReferenceEquals(best, worst))
            {
                // A lone pick is labelled by its sign. A profit of 0 counts as "Best".
                picks.Add(new KeyValuePair<string, Trade>(best.Profit >= 0 ? "Best" : "Worst", best));
                return picks;
            }

            picks.Add(new KeyValuePair<string, Trade>("Best", best));
            picks.Add(new KeyValuePair<string, Trade>("Worst", worst));
            return picks;
        }

        /// <summary>The day TIGmo has written down, one entry per name, so a
        /// name that came in twice - a re-entry - reads here as one entry.
        /// 
        /// Only what was open or traded since the given time counts.</summary>
        public static List<Trade> FromRecords(IEnumerable<CalrarelTrade> records, DateTime from)
        {
            // A record counts if it is still open, or if it was entered or exited at or after the
            // given time.
            return (records ?? Enumerable.Empty<CalrarelTrade>())
                .Where(r => r != null && !string.IsNullOrEmpty(r.Symbol)
                    && (r.Open || r.EnteredAt >= from
                        || (r.ExitedAt.HasValue && r.ExitedAt.Value >= from)))
                .GroupBy(r => r.Symbol, StringComparer.OrdinalIgnoreCase)
                .Select(g => new Trade
                {
                    Symbol = g.First().Symbol,
                    Profit = Math.Round(g.Sum(r => r.Profit), 2),
                    Open = g.Any(r => r.Open),
                    EnteredAt = g.Min(r => r.EnteredAt),
                    ExitedAt = g.Any(r => r.Open) ? null : g.Max(r => r.ExitedAt)
                })
                .OrderBy(t => t.EnteredAt ?? DateTime.MaxValue)
                .ThenBy(t => t.Symbol, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>The day's trades, in the order they were bought, from
        /// TIGmo's own names and their times - everything the dialog with
        /// himself can answer back: the best one, the worst one, any one he
        /// was asked about.</summary>
        public static List<Trade> Day(IEnumerable<TimoRecap.Name> names,
            Func<string, KeyValuePair<DateTime?, DateTime?>> times)
        {
            List<Trade> trades = new List<Trade>();
            foreach (TimoRecap.Name name in (names ?? Enumerable.Empty<TimoRecap.Name>())
                .Where(n => n != null && !string.IsNullOrEmpty(n.Symbol)))
            {
                // A null lookup leaves both times null. The trade then sorts after those with an
                // entry time.
                KeyValuePair<DateTime?, DateTime?> time = times == null
                    ? new KeyValuePair<DateTime?, DateTime?>()
                    : times(name.Symbol);

                trades.Add(new Trade
                {
                    Symbol = name.Symbol,
                    Profit = name.Today,
                    Open = name.Open,
                    EnteredAt = time.Key,
                    ExitedAt = name.Open ? null : time.Value
                });
            }

            return trades
                .OrderBy(t => t.EnteredAt ?? DateTime.MaxValue)
                .ThenBy(t => t.Symbol, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }
}
