/*
 * Turns a Facts bag into spoken English for a trading assistant: a short opener for when the app
 * comes up, and a longer recap of a session or of the whole day. Callers fill Facts, usually
 * bumping its exit counters through CountCalls, which classifies engine call strings with
 * TimoCalls.KindOf, and then call Tell. Tell falls back to Opener on a live restart. Each name's
 * Today figure drives the winner and loser counts, the best and worst names and the day total.
 * Market percentages pick one of three phrase banks, rotated by Turn.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace EvvoTia.BrokeragePlusV2
{
    public static class TimoRecap
    {
        public sealed class Name { public string Symbol; public bool Open; public double Today; public double? Realized; public bool HeldOvernight; public double Shares; }
        /// <summary>
        /// Mutable input. CountCalls adds to the counters rather than setting them, so reusing one
        /// Facts for a second recap carries the old counts forward.
        /// </summary>
        public sealed class Facts
        {
            public List<Name> Names = new List<Name>();
            public string Account;
            public DateTime? FreshAt;     // started from a clean slate - "We started fresh at..."
            public bool Replay;           // past tense, no carry-over sentences
            public bool FullDay;          // the story of the whole day, not just the last session
            public string Person;         // the owner's first name, if we know it
            public DateTime Now;          // for "you last closed TIGmo 20 minutes ago"
            public DateTime? FirstCall;   // the first trade the engine sent - "I took the field at 7:00 PM"
            public DateTime? RestartedAt; // picked up where you left off
            public int Buys;
            public int Stops;
            public int Trails;
            public int LetGo;             // stalled cuts - neither "trailing" nor a "stop-out"
            public int ProfitTakes;       // realized-win exits called by the engine - often neither stop nor trail
            public int Comebacks;
            public double? MarketDay;
            public double? Market5m;
            public int Turn;
            public DateTime? LastClosedAt;
            public bool? ShortSide;
        }

        /// <summary>The opener - the moment the app comes up, before there's anything else to say.</summary>
        public static string Opener(Facts f)
        {
            if (f == null) return null;
            var s = new StringBuilder("TIGmo is live");

            if (f.LastClosedAt != null)
            {
                // Whole minutes, clamped to at least 1. A close 20 seconds ago rounds to 0 and is
                // shown as "1 minute ago", and a LastClosedAt later than Now also ends up as 1.
                var away = (int)Math.Max(1, Math.Round((f.Now - f.LastClosedAt.Value).TotalMinutes));
                s.Append(" - you last closed TIGmo ").Append(away).Append(away == 1 ? " minute ago" : " minutes ago");
            }
            s.Append(". ");

            if (f.Market5m != null)
            {
                var m = f.Market5m.Value;
                // The "0" format gives a whole percent, so 61.7 prints as "62".
                var pct = m.ToString("0", CultureInfo.InvariantCulture) + "%";
                // 60 and above reads as strong, 40 and below as weak, and anything in between as
                // mixed. Exactly 60 is strong and exactly 40 is weak.
                s.Append(m >= 60 ? "Right now the market is strong - " + pct + " of stocks making new highs in the last five minutes. "
                       : m <= 40 ? "Right now the market is weak - only " + pct + " of stocks making new highs in the last five minutes. "
                                 : "Right now the market is mixed - " + pct + " of stocks making new highs in the last five minutes. ");
            }

            var open = (f.Names ?? new List<Name>()).Where(n => n.Open).ToList();
            // The leading space follows the ". " already written, which leaves a double space that
            // the final Replace collapses.
            if (open.Count > 0) s.Append(" Still holding ").Append(Join(open.Select(n => n.Symbol).ToList())).Append(".");

            // Trim drops the trailing space left by ". " when nothing follows the live sentence.
            return s.ToString().Replace("  ", " ").Trim();
        }

        // The whole market line, in plain spoken English - the recap gives it as its
        // last paragraph.
        private static readonly string[] Strong = {
            "The market: {0}% of stocks making new highs today, {1}% in the last five minutes - the tide is in.",
            "Buyers are in charge right now - {1}% of stocks making new highs in the last five minutes, {0}% on the day.",
            "It's a strong tape: {1}% of the market is pushing to new highs over the last five minutes.",
            "The wind's at our back - {1}% of stocks hitting new highs in the last five minutes.",
            "Plenty of stocks are working: {1}% making new highs in the last five minutes, {0}% today."
        };
        /// <summary>
        /// In both banks {0} is the day percentage and {1} the five-minute percentage; a line may
        /// use only one of them.
        /// </summary>
        private static readonly string[] Weak = {
            "The market: {0}% of stocks making new highs today, {1}% in the last five minutes - the tide is going out, so I'll be choosy.",
            "Sellers have the upper hand - only {1}% of stocks making new highs in the last five minutes, so I'm picking my spots.",
            "It's a soft tape right now: {1}% new highs in the last five minutes. I'll be selective.",
            "The market's leaning down - {1}% of stocks at new highs lately, {0}% on the day - so I'm only taking the best setups.",
            "Not a lot of stocks working right now, {1}% at new highs in the last five minutes - I'll be choosy."
        };
        private static readonly string[] Mixed = {
            "The market: {0}% of stocks making new highs today, {1}% in the last five minutes - it's a mixed tape.",
            "The market can't make up its mind: {1}% of stocks making new highs in the last five minutes.",
            "It's a stock picker's market right now - {1}% at new highs lately, {0}% on the day.",
            "Buyers and sellers are trading punches - {1}% of stocks making new highs in the last five minutes.",
            "A choppy market: {1}% at new highs in the last five minutes, so I'm going stock by stock."
        };

        /// <summary>One reading of the market, spoken. Rotated by <paramref name="turn"/> so it doesn't
        /// read the same way all session.</summary>
        public static string MarketLine(double day, double last5m, int turn)
        {
            // The bank depends only on the five-minute reading, with the same 60/40 cut-offs as
            // Opener.
            var bank = last5m >= 60 ? Strong : last5m <= 40 ? Weak : Mixed;
            // The double modulo keeps the index non-negative: turn -1 with 5 lines gives (-1 % 5 +
            // 5) % 5 = 4.
            var pick = bank[(turn % bank.Length + bank.Length) % bank.Length];
            return string.Format(CultureInfo.InvariantCulture, pick,
                day.ToString("0", CultureInfo.InvariantCulture),
                last5m.ToString("0", CultureInfo.InvariantCulture));
        }

        public static string Tell(Facts f)
        {
            if (f == null) return null;
            // A live restart gets only the short opener. The full recap below runs only for
            // replays, full-day requests or sessions without a restart.
            if (f.RestartedAt != null && !f.Replay && !f.FullDay) return Opener(f);

            var names = f.Names ?? new List<Name>();
            // Sorted best first, so open[0] is the strongest open position checked for "leading
            // the way".
            var open = names.Where(n => n.Open).OrderByDescending(n => n.Today).ToList();

            // A blank Person yields "OK, TIGmo here."
            var s = new StringBuilder("OK" + (string.IsNullOrEmpty(f.Person) ? "" : " " + f.Person) + ", TIGmo here. ");
            
            // The branches are checked in order: Replay first, then restart, then a fresh start,
            // then the plain story.
            if (f.Replay)
            {
                // A replay is not a live summary. No "picking up from", no "in your last
                // session", no "holding" - everything is said the way it went.
                s.Append(f.FullDay ? "Here's the replay of the whole day. " : "Here's the replay of my last session. ");
                if (f.FirstCall != null) s.Append("I took the field at ").Append(Clock(f.FirstCall.Value)).Append(string.IsNullOrEmpty(f.Account) ? ". " : " in " + f.Account + ". ");
            }
            else if (f.RestartedAt != null)
            {
                // Because of the early return above, this branch only runs when FullDay is set and
                // Replay is not.
                s.Append("Here's where we are now that I've taken over again. ");
                if (open.Count > 0) s.Append("We were in ").Append(Join(open.Select(n => n.Symbol).ToList())).Append(": ").Append(Join(open.Select(n => n.Symbol + " " + Doing(n.Today)).ToList())).Append(". ");
                else                s.Append("We weren't holding anything when TI Pro closed. ");
            }
            else if (f.FreshAt != null) s.Append("We started fresh at ").Append(Clock(f.FreshAt.Value)).Append(" - a clean slate, nothing carried over. ");
            else
            {
                s.Append(f.FullDay ? "Here's the full story of the day. " : "Here's the story so far. ");
                if (f.FirstCall != null) s.Append("I took the field at ").Append(Clock(f.FirstCall.Value)).Append(string.IsNullOrEmpty(f.Account) ? ". " : " in " + f.Account + ". ");
            }

            // Names between -1 and +1 are neither winners nor losers; a name at +0.5 counts toward
            // names but toward neither tally.
            var winners = names.Count(n => n.Today >=  1);
            var losers  = names.Count(n => n.Today <= -1);
            // With no names but Buys above zero, only the trade count is reported.
            if (names.Count == 0) s.Append(f.Buys > 0 ? "I made " + Count(f.Buys, "trade") + ". " : f.Replay ? "No trades in that session. " : "No trades yet today - I'm still waiting for the right setups. ");
            else
            {
                s.Append("We've played ").Append(Count(names.Count, "name")).Append(" today");
                // Both counts are spoken once either is nonzero, giving sentences such as "0
                // winners and 2 losers".
                if (winners + losers > 0) s.Append(": ").Append(Count(winners, "winner")).Append(" and ").Append(Count(losers, "loser"));
                s.Append(". ");

                // First() is safe because names is non-empty here. On ties the stable sort keeps
                // the earliest name in the list.
                var best = names.OrderByDescending(n => n.Today).First();
                var worst = names.OrderBy(n => n.Today).First();
                if (best.Today >= 5) s.Append("Play of the day: ").Append(best.Symbol).Append(", up ").Append(TimoCalls.Money(best.Today)).Append(". ");
                // With a single name, best and worst are the same object, so a lone -7 loser is
                // never called "Toughest".
                if (worst.Today <= -5 && worst != best) s.Append("Toughest: ").Append(worst.Symbol).Append(", down ").Append(TimoCalls.Money(-worst.Today)).Append(". ");
            }

            var mix = new List<string>();
            if (f.ProfitTakes > 0) mix.Add(Count(f.ProfitTakes, "profit take"));
            if (f.Trails      > 0) mix.Add(Count(f.Trails, "trailing-stop exit"));
            if (f.Stops       > 0) mix.Add(Count(f.Stops, "stop-out"));
            // This entry is not pluralised through Count, so one cut reads "1 let go for going
            // nowhere".
            if (f.LetGo       > 0) mix.Add(f.LetGo + " let go for going nowhere");
            if (f.Comebacks   > 0) mix.Add(Count(f.Comebacks, "comeback"));
            if (mix.Count > 0) s.Append("Along the way: ").Append(Join(mix)).Append(". ");

            // The total includes open and closed names alike.
            var day = names.Sum(n => n.Today);
            if (names.Count > 0)
            {
                // A total strictly between -1 and +1 is spoken as "even".
                s.Append(f.Replay ? "We finished " : "Right now we're ").Append(day >= 1 ? "up " + TimoCalls.Money(day) : day <= -1 ? "down " + TimoCalls.Money(-day) : "even").Append(" on the day");
                // After a restart the open names were already listed in the opening, so they are
                // not repeated here.
                if (open.Count > 0 && f.RestartedAt == null) s.Append(", with ").Append(Count(open.Count, "position")).Append(" riding: ").Append(Join(open.Select(n => n.Symbol).ToList()));
                // The lead needs the best open name to be up at least 5.
                if (open.Count > 0 && open[0].Today >= 5) s.Append(", and ").Append(open[0].Symbol).Append(" is leading the way");
                s.Append(". ");
            }

            // the market in one breath
            if (f.MarketDay != null && f.Market5m != null) s.Append(MarketLine(f.MarketDay.Value, f.Market5m.Value, f.Turn)).Append(" ");

            s.Append(f.Replay ? "That's the replay."
                              : "As soon as I do something, I'll tell you.");
            return s.ToString();
        }

        /// <summary>
        /// Uses the same ±1 band as the day total, so +0.4 reads "about even".
        /// </summary>
        private static string Doing(double today) => today >= 1 ? "up " + TimoCalls.Money(today) : today <= -1 ? "down " + TimoCalls.Money(-today) : "about even";

        /// <summary>
        /// Takes the part before '@' and then before the first '.' or '_', so "trader.one" becomes
        /// "Trader". A leading '@', '.' or '_' is not cut, which makes the letters-only check fail.
        /// </summary>
        public static string FirstName(string login)
        {
            if (string.IsNullOrWhiteSpace(login)) return null;
            var s = login.Trim();
            var at = s.IndexOf('@');
            if (at > 0) s = s.Substring(0, at);
            var cut = s.IndexOfAny(new[] { '.', '_' });
            if (cut > 0) s = s.Substring(0, cut);
            // Rejects results shorter than 2 or longer than 12 letters, or containing any
            // non-letter, so "bob42" returns null.
            if (s.Length < 2 || s.Length > 12 || !s.All(char.IsLetter)) return null;
            return char.ToUpperInvariant(s[0]) + s.Substring(1).ToLowerInvariant();
        }

        /// <summary>
        /// A null sequence counts nothing, and kinds outside the six cases are ignored. f itself
        /// must not be null.
        /// </summary>
        public static void CountCalls(Facts f, IEnumerable<string> calls)
        {
            foreach (var c in calls ?? new List<string>())
                switch (TimoCalls.KindOf(c))
                {
                    case "buy": f.Buys++; break;
                    case "stop": f.Stops++; break;
                    case "trail": f.Trails++; break;
                    case "letgo": f.LetGo++; break;
                    case "cash": f.ProfitTakes++; break;
                    case "back": f.Comebacks++; break;
                }
        }

        /// <summary>
        /// ["A","B","C"] gives "A, B and C", a single item gives just that item, and an empty list
        /// gives "".
        /// </summary>
        private static string Join(IList<string> items)
            => items.Count > 1 ? string.Join(", ", items.Take(items.Count - 1)) + " and " + items[items.Count - 1] : string.Join("", items);
        /// <summary>
        /// Naive plural: 0 and 2 both add "s", so 0 gives "0 names".
        /// </summary>
        private static string Count(int n, string what) => n + " " + what + (n == 1 ? "" : "s");
        /// <summary>
        /// Invariant 12-hour clock: 19:00 prints as "7:00 PM".
        /// </summary>
        private static string Clock(DateTime t) => t.ToString("h:mm tt", CultureInfo.InvariantCulture);
    }
}
