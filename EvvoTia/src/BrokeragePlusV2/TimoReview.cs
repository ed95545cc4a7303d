/*
 * Turns a day's exit audit into an end-of-day trade review. FoldLegs merges partial-sale JSON
 * lines into one line per position, and Trade.Parse and Trade.ToJson convert between those lines
 * and Trade objects. Review ranks the biggest winners and losers, then runs a fixed series of rule
 * checks: each tests one TimoTuning setting against the day's trades and proposes a new value,
 * along with the dollars it would have saved. Text and Spoken render the resulting Result for
 * screen and voice, and IsAsk recognises a request for the review. The tuning passed in is only
 * read; suggestions carry From and To values for the user to apply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// End of day review. Reads the exit audit the way you would: which wins paid and which
    /// losses cost, why each one ended, and the two or three rules worth changing tomorrow —
    /// as a review you get to Apply or Skip, never a silent change.
    /// </summary>
    public static class TimoReview
    {
        /// <summary>
        /// Splits the lines into full trades and partial-sale legs (flagged "leg"), then adds each
        /// leg to a matching trade line or to an "still open" placeholder; null entries are dropped
        /// and the returned list holds only non-leg lines.
        /// </summary>
        public static List<JObject> FoldLegs(IEnumerable<JObject> lines)
        {
            var all = (lines ?? Enumerable.Empty<JObject>()).Where(o => o != null).ToList();
            var main = new List<JObject>();
            var legs = new List<JObject>();
            // A missing or non-boolean "leg" counts as false, so such lines are treated as full
            // trades.
            foreach (var o in all) (((bool?)o["leg"] ?? false) ? legs : main).Add(o);
            // Two lines belong to the same position when account, symbol and side agree and their
            // entry stamps are at most one minute apart; a line whose "in" stamp is missing or
            // unparseable gets MinValue or MaxValue, so the gap is huge and it never matches.
            Func<JObject, JObject, bool> same = (a, b) =>
                string.Equals((string)a["account"] ?? "", (string)b["account"] ?? "", StringComparison.OrdinalIgnoreCase)
                && string.Equals((string)a["symbol"] ?? "", (string)b["symbol"] ?? "", StringComparison.OrdinalIgnoreCase)
                && ((bool?)a["short"] ?? false) == ((bool?)b["short"] ?? false)
                && Math.Abs((Stamp(a["in"]) ?? DateTime.MinValue).Subtract(Stamp(b["in"]) ?? DateTime.MaxValue).TotalMinutes) <= 1;
            foreach (var leg in legs)
            {
                var it = main.FirstOrDefault(t => same(t, leg));
                // A matched line that is not a placeholder already records the whole trade, so the
                // leg is skipped rather than counted twice.
                if (it != null && !((bool?)it["rest"] ?? false)) continue;
                if (it == null)
                {
                    // With no matching trade, the leg itself becomes the template for a
                    // placeholder: it keeps the leg's account, symbol, side and entry stamp, while
                    // its totals start at zero for the leg to be added below.
                    it = new JObject(leg);
                    it.Remove("leg");
                    it["why"] = "part sold - still open";
                    it["shares"] = 0.0;
                    it["profit"] = 0.0;
                    it["legs"] = 0;
                    it["rest"] = true;
                    // Adding the placeholder to main lets later legs of the same position find it
                    // and accumulate into it; legs are matched in input order.
                    main.Add(it);
                }
                // Totals accumulate per leg. Example: legs of 10 shares at +$5 and 5 shares at -$2
                // with no full line give one placeholder of 15 shares, +$3.00 and legs = 2.
                it["shares"] = ((double?)it["shares"] ?? 0) + ((double?)leg["shares"] ?? 0);
                it["profit"] = Math.Round(((double?)it["profit"] ?? 0) + ((double?)leg["profit"] ?? 0), 2);
                it["legs"] = ((int?)it["legs"] ?? 0) + 1;
            }
            return main;
        }

        /// <summary>
        /// Reads an ISO-style stamp with the invariant culture; empty or unparseable text gives
        /// null instead of throwing.
        /// </summary>
        private static DateTime? Stamp(JToken t)
        {
            var s = (string)t;
            DateTime d;
            return string.IsNullOrEmpty(s) || !DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out d) ? (DateTime?)null : d;
        }
        /// <summary>
        /// One closed (or partly sold) trade as stored in the audit, together with the market
        /// context captured when it was entered and the price excursions seen after entry.
        /// </summary>
        public sealed class Trade
        {
            public string Symbol;
            public bool Short;
            public double Shares;
            public double Entry;
            public double? Exit;
            public DateTime EnteredAt;
            public DateTime? ExitedAt;
            public double Profit;
            public string Why;
            /// <summary>The stock's change when you took it, %.</summary>
            public double? ChangePercent;
            /// <summary>The quote's bid-ask spread when you took it, % of price.</summary>
            public double? SpreadPercent;
            public string List;
            /// <summary>
            /// Kept as a percent level; Strengths treats above 50 as with longs and below 50 as
            /// with shorts.
            /// </summary>
            public double? Market15m;     // the Market Momentum meter (15m) when you took it
            public double? MarketDay;
            public bool Extended;
            public bool Reversed;
            /// <summary>Taken off the Top call's own badge, not merely because the name is on the list.</summary>
            public bool TopCall;
            /// <summary>A partial sale (legs live in the day's file; folded here).</summary>
            public bool Leg;
            /// <summary>Still open after a partial sale - the audit only "knows" what it sold.</summary>
            public bool Rest;
            /// <summary>Minutes after 9:30 when you bought.</summary>
            public double? MinutesSinceOpen;
            /// <summary>Best move seen after the entry, in your direction, % of entry.</summary>
            public double? MaxUpPercent;
            /// <summary>Worst move seen after the entry, against you, % — the closed-per-exit P&L doesn't show it.</summary>
            public double? MaxDownPercent;

            /// <summary>
            /// Profit as a percent of the dollars put in. Example: +$5 on 100 shares at $2.00 is 5
            /// / 200 × 100 = 2.5%. It is 0 whenever entry or shares is not positive, which includes
            /// placeholders whose share total is zero.
            /// </summary>
            public double ResultPercent
            {
                get { return Entry > 0 && Shares > 0 ? Profit / (Entry * Shares) * 100d : 0; }
            }

            /// <summary>
            /// Writes the compact audit form: core fields always, optional numbers rounded to three
            /// places and only when present, and flags only when true, so false flags take no
            /// space.
            /// </summary>
            public JObject ToJson()
            {
                var o = new JObject
                {
                    ["symbol"] = Symbol,
                    ["short"] = Short,
                    ["shares"] = Shares,
                    ["entry"] = Entry,
                    ["in"] = EnteredAt.ToString("o", CultureInfo.InvariantCulture),
                    ["profit"] = Math.Round(Profit, 2),
                    ["why"] = Why,
                    ["extended"] = Extended,
                };
                if (Exit.HasValue) o["exit"] = Exit.Value;
                if (ExitedAt.HasValue) o["out"] = ExitedAt.Value.ToString("o", CultureInfo.InvariantCulture);
                Put(o, "fcp", ChangePercent);
                Put(o, "spread", SpreadPercent);
                Put(o, "m15", Market15m);
                Put(o, "mday", MarketDay);
                Put(o, "minutes", MinutesSinceOpen);
                Put(o, "maxUp", MaxUpPercent); Put(o, "maxDown", MaxDownPercent);
                if (!string.IsNullOrEmpty(List)) o["list"] = List;
                if (Leg) o["leg"] = true;
                if (Rest) o["rest"] = true;
                if (Reversed) o["reversed"] = true;
                if (TopCall) o["topCall"] = true;
                return o;
            }

            /// <summary>
            /// Builds a Trade from an audit line, or returns null when the symbol is missing or
            /// empty. Absent numbers become 0 or null and a missing entry stamp becomes
            /// DateTime.MinValue, which Facts treats as "no time".
            /// </summary>
            public static Trade Parse(JObject o)
            {
                if (o == null || string.IsNullOrEmpty((string)o["symbol"])) return null;
                var t = new Trade
                {
                    Symbol = (string)o["symbol"],
                    Short = (bool?)o["short"] ?? false,
                    Shares = (double?)o["shares"] ?? 0,
                    Entry = (double?)o["entry"] ?? 0,
                    Exit = (double?)o["exit"],
                    Profit = (double?)o["profit"] ?? 0,
                    EnteredAt = When(o["in"]) ?? DateTime.MinValue,
                    ExitedAt = When(o["out"]),
                    Why = (string)o["why"],
                    Extended = (bool?)o["extended"] ?? false,
                    ChangePercent = (double?)o["fcp"],
                    SpreadPercent = (double?)o["spread"],
                    Market15m = (double?)o["m15"],
                    MarketDay = (double?)o["mday"],
                    MinutesSinceOpen = (double?)o["minutes"],
                    MaxUpPercent = (double?)o["maxUp"],
                    MaxDownPercent = (double?)o["maxDown"],
                    List = (string)o["list"],
                    Reversed = (bool?)o["reversed"] ?? false,
                    TopCall = (bool?)o["topCall"] ?? false,
                };
                return t;
            }

            /// <summary>
            /// Skips null values entirely, so a missing measurement stays missing instead of
            /// turning into 0.
            /// </summary>
            private static void Put(JObject o, string key, double? v) { if (v.HasValue) o[key] = Math.Round(v.Value, 3); }
            private static DateTime? When(JToken t)
            {
                var s = (string)t;
                DateTime d;
                return string.IsNullOrEmpty(s) || !DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out d) ? (DateTime?)null : d;
            }
        }

        /// <summary>
        /// A proposed change to a single TimoTuning field, with the reasoning and dollar figure
        /// that justify it; Review sorts suggestions by Dollars and files each under Lost or Won
        /// according to Side.
        /// </summary>
        public sealed class Suggestion
        {
            public string Key;           // the tuning field it changes
            public double From, To;
            public string Title;
            public string Why;
            /// <summary>The dollars the change would have saved (or made), over the whole day.</summary>
            public double Dollars;
            /// <summary>loser / winner — decides which part of the review lists it.</summary>
            public string Side;
        }

        /// <summary>
        /// Everything Review produces. Winners and Losers hold at most top trades each, and Lost
        /// and Won hold the sentences shown under the review's "why" headings.
        /// </summary>
        public sealed class Result
        {
            public int Count;
            public double Total;
            public List<Trade> Winners = new List<Trade>();
            public List<Trade> Losers = new List<Trade>();
            public string Headline;
            public List<string> Lost = new List<string>();
            public List<string> Won = new List<string>();
            public List<Suggestion> Suggestions = new List<Suggestion>();
        }

        // the rules it reasons in, so a suggestion is a number rather than a vibe
        public const int PatternMin = 2;          // the same mistake twice is a pattern, not a one-off
        /// <summary>
        /// Trades between -$1 and +$1 are scratches: Review counts them in totals but never lists
        /// them as winners or losers.
        /// </summary>
        public const double ScratchDollars = 1;   // "basically flat" - losers we scratch at are not losers
        /// <summary>
        /// BestFloor never proposes a price floor from entries at $20 or more, and Strengths uses
        /// the same 20 as its percent-change line for big movers.
        /// </summary>
        public const double MaxPriceRule = 20;
        /// <summary>
        /// Shorts entered fewer than this many minutes after the open count as early.
        /// </summary>
        public const double EarlyMinutes = 15;
        /// <summary>
        /// Upper and lower bounds for the breakeven-lock level that Lock may suggest.
        /// </summary>
        public const double MaxLockAtPercent = 4;
        public const double MinLockAtPercent = 0.75;
        /// <summary>
        /// NearlyExtended only considers moves of at least 15%, so its suggested line never drops
        /// below that.
        /// </summary>
        public const double MinExtendedPercent = 15;
        /// <summary>
        /// Lowest spread cap WideSpreads will suggest; losers at or under this spread never produce
        /// a candidate.
        /// </summary>
        public const double MinSpreadPercent = 0.2;

        /// <summary>
        /// Builds the whole review: filters out null or symbol-less trades, ranks winners and
        /// losers, runs each rule check, then fills Lost and Won. Null tuning falls back to
        /// TimoTuning.Defaults, and an empty day returns after the headline with no suggestions.
        /// </summary>
        public static Result Review(IEnumerable<Trade> trades, TimoTuning now = null, int top = 3)
        {
            now = now ?? TimoTuning.Defaults();
            var all = (trades ?? Enumerable.Empty<Trade>()).Where(t => t != null && !string.IsNullOrEmpty(t.Symbol)).ToList();
            var r = new Result { Count = all.Count, Total = all.Sum(t => t.Profit) };
            r.Winners = all.Where(t => t.Profit >= ScratchDollars).OrderByDescending(t => t.Profit).Take(top).ToList();
            r.Losers = all.Where(t => t.Profit <= -ScratchDollars).OrderBy(t => t.Profit).Take(top).ToList();
            r.Headline = Headline(r);
            // Rule checks need trades to reason about, so an empty day stops here.
            if (all.Count == 0) return r;

            var s = new List<Suggestion>();
            var cheap = CheapShorts(all, now); Add(s, cheap);
            // Early shorts are judged against the floor CheapShorts just proposed (or the current
            // one), so trades that floor would already block are not counted again as early-short
            // losses.
            var floor = cheap != null ? cheap.To : now.ShortMinPrice;
            Add(s, EarlyShorts(all.Where(t => !t.Short || t.Entry >= floor).ToList(), now));
            Add(s, CheapLongs(all, now));
            Add(s, AgainstTheMeter(all, now));
            Add(s, NearlyExtended(all, now));
            Add(s, WideSpreads(all, now));
            Add(s, Lock(all, now));
            // Add has already dropped nulls, no-op changes and repeated keys; the remaining
            // suggestions are listed by dollars saved, largest first.
            r.Suggestions = s.OrderByDescending(x => x.Dollars).ToList();

            // Only loser-side suggestion reasons go under Lost. When there were losers but no rule
            // fits them, a single sentence explains why nothing changes.
            r.Lost = r.Suggestions.Where(x => "loser" == x.Side).Select(x => x.Why).ToList();
            if (r.Lost.Count == 0 && all.Any(t => t.Profit <= -ScratchDollars))
                r.Lost.Add(GaveBack(all) ?? "The losers were one-offs - no pattern worth changing a rule for. The stops kept them small.");

            r.Won = Strengths(all, now);
            // Winner-side suggestions, such as giving winners more room, follow the strength
            // sentences.
            foreach (var s2 in r.Suggestions.Where(x => "winner" == x.Side)) r.Won.Add(s2.Why);
            return r;
        }

        // cheap shorts that got squeezed - raise the price floor over them
        private static Suggestion CheapShorts(List<Trade> all, TimoTuning now)
        {
            // Considers shorts only and proposes raising ShortMinPrice to the best floor BestFloor
            // finds above the current one.
            return BestFloor(all.Where(t => t.Short).ToList(), now.ShortMinPrice, (floor, hit) => new Suggestion
            {
                Key = "ShortMinPrice", From = now.ShortMinPrice, To = floor, Side = "loser",
                Title = "No shorts under " + Usd(floor),
                Why = "Cheap shorts squeezed: " + Pattern(hit, "short", "under " + Usd(floor)) + "."
            });
        }

        // early shorts that got squeezed - a price floor for the first minutes
        private static Suggestion EarlyShorts(List<Trade> all, TimoTuning now)
        {
            // If an early-short floor is already active for the full early window, there is
            // nothing to tighten.
            if (now.EarlyShortMinutes >= EarlyMinutes && now.EarlyShortMinPrice > 0) return null;
            var early = all.Where(t => t.Short && t.MinutesSinceOpen.HasValue && t.MinutesSinceOpen.Value < EarlyMinutes).ToList();
            // An early rule that covers less than the full window is treated as no floor, so
            // candidates start from $0.
            var current = now.EarlyShortMinutes >= EarlyMinutes ? now.EarlyShortMinPrice : 0;
            return BestFloor(early, current, (floor, hit) => new Suggestion
            {
                Key = "EarlyShortMinPrice", From = current, To = floor, Side = "loser",
                Title = "No shorts under " + Usd(floor) + " in the first " + TimoTuning.Num(EarlyMinutes) + " minutes",
                Why = "Early shorts got squeezed: " + Pattern(hit, "short", "under " + Usd(floor) + " in the first " + TimoTuning.Num(EarlyMinutes) + " minutes") + "."
            });
        }

        // cheap longs - the opposite: we cannot tell you a floor, only a number that halves the damage
        private static Suggestion CheapLongs(List<Trade> all, TimoTuning now)
        {
            // Judged like the short floors, but for longs the suggested action is half size rather
            // than a ban.
            var s = BestFloor(all.Where(t => !t.Short).ToList(), now.HalfSizeUnderPrice, (floor, hit) => new Suggestion
            {
                Key = "HalfSizeUnderPrice", From = now.HalfSizeUnderPrice, To = floor, Side = "loser",
                Title = "Half size under " + Usd(floor),
                Why = "Cheap longs hurt: " + Pattern(hit, "long", "under " + Usd(floor)) + ". Half size would have halved it."
            });
            // Half size would have cut those losses by half, so only half the dollars are claimed.
            if (s != null) s.Dollars /= 2;     // half of what those trades cost
            return s;
        }

        // the strongest floor whose losers add up. Each candidate floor sits just above a losing
        // entry (a loser at $0.40 gives a $1 floor), so the numbers come out even.
        private static Suggestion BestFloor(List<Trade> side, double current, Func<double, List<Trade>, Suggestion> make)
        {
            Suggestion best = null;
            // Candidates come only from real losers priced between the current floor and $20.
            // Example: losing entries at $2.10 and $3.50 give candidate floors $3 and $4.
            foreach (var floor in side.Where(t => t.Profit <= -ScratchDollars && t.Entry >= current && t.Entry < MaxPriceRule)
                                      .Select(t => Math.Floor(t.Entry) + 1).Distinct().OrderBy(f => f))
            {
                // Trades below the current floor are already blocked and are left out, so the
                // dollars reflect only the new reach of the floor.
                var hit = side.Where(t => t.Entry > 0 && t.Entry >= current && t.Entry < floor).ToList();
                if (!Losing(hit)) continue;
                var dollars = -hit.Sum(t => t.Profit);
                // A higher floor replaces the best only if it saves more than $0.50 extra.
                // Example, with a current floor of $2: $3 covers just the $2.10 loser, which is
                // not a pattern; $4 covers both losers (-$8 and -$6) and wins with $14.
                if (best == null || dollars > best.Dollars + 0.5)
                {
                    best = make(floor, hit);
                    best.Dollars = dollars;
                }
            }
            return best;
        }

        // fighting the meter and losing → half size against it.
        private static Suggestion AgainstTheMeter(List<Trade> all, TimoTuning now)
        {
            // Anything above 0 means half size against the meter is already on.
            if (now.HalfSizeAgainstTide > 0) return null;     // already half size against it - nothing to tighten
            // TimoTide.AgainstTide decides, from each trade's side and 15-minute meter reading,
            // whether the trade went against the market.
            var against = all.Where(t => TimoTide.AgainstTide(t.Short, t.Market15m)).ToList();
            if (!Losing(against)) return null;
            return new Suggestion
            {
                Key = "HalfSizeAgainstTide", From = 0, To = 1, Side = "loser",
                Dollars = -against.Sum(t => t.Profit) / 2,
                Title = "Half size when the Market Momentum meter disagrees",
                Why = "Fighting the meter lost: " + Pattern(against, "trade", "against the Market Momentum meter") + "."
            };
        }

        // the big movers, under the extended line but at or over 15%, that lost
        private static Suggestion NearlyExtended(List<Trade> all, TimoTuning now)
        {
            // Only moves between 15% and the current extended line count, because moves at or
            // above that line are already handled as extended.
            var big = all.Where(t => !t.Extended && t.ChangePercent.HasValue && Math.Abs(t.ChangePercent.Value) >= MinExtendedPercent && Math.Abs(t.ChangePercent.Value) < now.ExtendedPercent).ToList();
            var losers = big.Where(t => t.Profit <= -ScratchDollars).ToList();
            if (losers.Count < PatternMin) return null;
            // Rounds the smallest losing move down to a multiple of 5%, with 15% as the minimum.
            // Example: losers at 23% and 31% give floor(23 / 5) × 5 = 20%.
            var line = Math.Max(MinExtendedPercent, Math.Floor(losers.Min(t => Math.Abs(t.ChangePercent.Value)) / 5) * 5);
            var hit = big.Where(t => Math.Abs(t.ChangePercent.Value) >= line).ToList();
            // The lowered line must still form a losing pattern and must actually sit below the
            // current setting.
            if (!Losing(hit) || line >= now.ExtendedPercent) return null;
            return new Suggestion
            {
                Key = "ExtendedPercent", From = now.ExtendedPercent, To = line, Side = "loser",
                Dollars = -hit.Sum(t => t.Profit) / 2,
                Title = "Treat " + TimoTuning.Num(line) + "%+ movers as extended (half size, no chasing)",
                Why = "Big movers I chased lost: " + Pattern(hit, "trade", "up or down " + TimoTuning.Num(line) + "-" + TimoTuning.Num(now.ExtendedPercent) + "%") + "."
            };
        }

        // the wide spreads that cost - lower the cap to just under the losing spreads
        private static Suggestion WideSpreads(List<Trade> all, TimoTuning now)
        {
            // Only trades that recorded a spread are considered.
            var spread = all.Where(t => t.SpreadPercent.HasValue).ToList();
            Suggestion best = null;
            // Each candidate cap sits one tenth of a percent under a losing spread. Example: 0.45%
            // gives ceil(4.5 - 1) / 10 = 0.4%, and 0.50% also gives 0.4%. Caps are tried from
            // loosest to tightest.
            foreach (var cap in spread.Where(t => t.Profit <= -ScratchDollars && t.SpreadPercent.Value > MinSpreadPercent).Select(t => Math.Max(MinSpreadPercent, Math.Ceiling(t.SpreadPercent.Value * 10 - 1) / 10)).Distinct().OrderByDescending(c => c))
            {
                // The small tolerances keep floating-point values like 0.30000000000000004 from
                // being treated as different from 0.3.
                if (cap >= now.MaxSpreadPercent - 1e-9) continue;
                var hit = spread.Where(t => t.SpreadPercent.Value > cap + 1e-9).ToList();
                if (!Losing(hit)) continue;
                var dollars = -hit.Sum(t => t.Profit);
                // As in BestFloor, a tighter cap replaces the current best only when it saves more
                // than $0.50 extra.
                if (best == null || dollars > best.Dollars + 0.5)
                    best = new Suggestion
                    {
                        Key = "MaxSpreadPercent", From = now.MaxSpreadPercent, To = cap, Side = "loser", Dollars = dollars,
                        Title = "Cross spreads up to " + TimoTuning.Num(cap) + "% only",
                        Why = "Wide spreads cost: " + Pattern(hit, "trade", "with a spread over " + TimoTuning.Num(cap) + "%") + "."
                    };
            }
            return best;
        }

        // breakeven before the sell-rule trail - more room ONLY when a winner would have repaid it
        private static Suggestion Lock(List<Trade> all, TimoTuning now)
        {
            // Checks the breakeven lock in both directions and returns at most one LockAtPercent
            // suggestion, since Add keeps only one suggestion per key.
            var lockAt = now.LockAtPercent;
            Suggestion room = null, tight = null;
            // Pulled-back trades reached the lock level (scaled per trade by VolOf), then closed
            // within 0.3% of flat on a stop rather than a trail, meaning the breakeven stop took
            // them out.
            var pulledBack = all.Where(t => t.MaxUpPercent.HasValue && t.MaxUpPercent.Value >= lockAt * VolOf(t) && Math.Abs(t.ResultPercent) < 0.3 && t.Why != null && t.Why.Contains("stop") && !t.Why.Contains("trail")).ToList();
            var theWinner = all.OrderByDescending(t => t.Profit).FirstOrDefault();

            // More room is proposed only when at least two trades were cut at breakeven and the
            // day's best trade made at least three times the lock level, which shows the extra
            // room can pay.
            if (pulledBack.Count >= PatternMin && theWinner != null && theWinner.Profit >= ScratchDollars && theWinner.ResultPercent >= 3 * lockAt && lockAt < MaxLockAtPercent)
            {
                // Raises the level by half, rounded to the nearest 0.5% and capped at 4%. Example:
                // 1% gives 1.5%, and 1.5% gives 2.25, rounded away from zero to 2.5%.
                var step = Math.Min(MaxLockAtPercent, Math.Round(lockAt * 1.5 * 2, MidpointRounding.AwayFromZero) / 2);
                if (step > lockAt)
                    room = new Suggestion
                    {
                        Key = "LockAtPercent", From = lockAt, To = step, Side = "winner",
                        Dollars = pulledBack.Sum(t => t.MaxUpPercent.Value / 100 * t.Entry * t.Shares),
                        Title = "Give winners more room: lock at breakeven from +" + TimoTuning.Num(step) + "%",
                        Why = "Room paid: " + theWinner.Symbol + " made " + Pct(theWinner.ResultPercent) + " (" + TimoCalls.Money(theWinner.Profit, true) +
                              "), but " + pulledBack.Count + " others (" + Names(pulledBack) + ") were up " + TimoTuning.Num(lockAt) + "%+ and got stopped at breakeven."
                    };
            }

            // Losers that rose at least 1% but stayed below their own lock level, so breakeven
            // protection never engaged before they turned.
            var flew = all.Where(t => t.Profit <= -ScratchDollars && t.MaxUpPercent.HasValue && t.MaxUpPercent.Value >= 1 && t.MaxUpPercent.Value < lockAt * VolOf(t)).ToList();
            if (flew.Count >= PatternMin && lockAt > MinLockAtPercent)
            {
                // Uses the smallest such run-up, rounded down to a quarter percent with 0.75% as
                // the minimum. Example: 1.6% gives floor(6.4) / 4 = 1.5%.
                var floor = Math.Max(MinLockAtPercent, Math.Floor(flew.Min(t => t.MaxUpPercent.Value) * 4) / 4);
                if (floor < lockAt)
                    tight = new Suggestion
                    {
                        Key = "LockAtPercent", From = lockAt, To = floor, Side = "loser", Dollars = -flew.Sum(t => t.Profit),
                        Title = "Lock winners at breakeven sooner: from +" + TimoTuning.Num(floor) + "%",
                        Why = "Winners turned into losers: " + flew.Count + " trades (" + Names(flew) + ") were up " + TimoTuning.Num(floor) + "%+ first, then lost " + TimoCalls.Money(-flew.Sum(t => t.Profit), false) + "."
                    };
            }

            // When both directions apply, the tighter lock wins only if it claims more dollars;
            // ties go to more room.
            return room == null ? tight : (tight != null && tight.Dollars > room.Dollars ? tight : room);
        }

        /// <summary>
        /// Per-trade multiplier from TimoTide.VolScale, based on the trade's percent change, that
        /// scales the lock level in Lock.
        /// </summary>
        private static double VolOf(Trade t) { return TimoTide.VolScale(t.ChangePercent); }

        /// <summary>
        /// Used only when no loser-side rule fired: it names a lone loser that had been up at least
        /// 1%, and returns null for zero or several such trades.
        /// </summary>
        private static string GaveBack(List<Trade> all)
        {
            var one = all.Where(t => t.Profit <= -ScratchDollars && t.MaxUpPercent.HasValue && t.MaxUpPercent.Value >= 1).ToList();
            if (1 != one.Count) return null;
            return one[0].Symbol + " was up " + Pct(one[0].MaxUpPercent.Value) + " before it lost - a one-off, so no rule change. The rest were small stops.";
        }

        /// <summary>
        /// Finds up to two trade groups that clearly worked: at least two winners, a positive net,
        /// and winners making up more than half the group, ranked by net profit. A trade can belong
        /// to several groups at once.
        /// </summary>
        private static List<string> Strengths(List<Trade> all, TimoTuning now)
        {
            var groups = new List<KeyValuePair<string, List<Trade>>>
            {
                G("Going with the Market Momentum meter", all.Where(t => t.Market15m.HasValue && !TimoTide.AgainstTide(t.Short, t.Market15m) && (t.Short ? t.Market15m.Value < 50 : t.Market15m.Value > 50))),
                G("Staying in the big movers", all.Where(t => t.Extended || (t.ChangePercent.HasValue && Math.Abs(t.ChangePercent.Value) >= MaxPriceRule))),
                G("Letting winners run to the trail", all.Where(t => t.Why != null && t.Why.Contains("trail"))),
                G("Longs", all.Where(t => !t.Short)),
                G("Shorts", all.Where(t => t.Short)),
                G("Names $10 and up", all.Where(t => t.Entry >= 10)),
            };
            // Each distinct list name gets its own group, so a list that worked can be named.
            foreach (var g in all.Where(t => !string.IsNullOrEmpty(t.List)).GroupBy(t => t.List))
                groups.Add(G("The " + g.Key + " list", g));
            var won = new List<string>();
            foreach (var g in groups.Where(g => g.Value.Count(t => t.Profit >= ScratchDollars) >= PatternMin && g.Value.Sum(t => t.Profit) > 0 && g.Value.Count(t => t.Profit >= ScratchDollars) * 2 > g.Value.Count).OrderByDescending(g => g.Value.Sum(t => t.Profit)).Take(2))
            {
                var n = g.Value.Count(t => t.Profit >= ScratchDollars);
                won.Add(g.Key + ": " + n + " of " + g.Value.Count + " won, " + TimoCalls.Money(g.Value.Sum(t => t.Profit), true) + ".");
            }
            // With winners but no qualifying group, the single best trade is named instead.
            if (won.Count == 0 && all.Any(t => t.Profit >= ScratchDollars))
            {
                var one = all.OrderByDescending(t => t.Profit).First();
                won.Add(one.Symbol + " carried the day (" + TimoCalls.Money(one.Profit, true) + ") - one winner, not a pattern yet.");
            }
            return won;
        }

        /// <summary>
        /// Materialises the trades so each group can be counted and summed more than once.
        /// </summary>
        private static KeyValuePair<string, List<Trade>> G(string name, IEnumerable<Trade> trades) { return new KeyValuePair<string, List<Trade>>(name, trades.ToList()); }

        /// <summary>
        /// One-line summary of count and total, plus the best and worst trade when there are any;
        /// Winners and Losers are already sorted, so their first entries are the extremes.
        /// </summary>
        private static string Headline(Result r)
        {
            if (r.Count == 0) return "No closed trades to review.";
            var h = r.Count + (1 == r.Count ? " trade, " : " trades, ") + TimoCalls.Money(r.Total, true) + ".";
            if (r.Winners.Count > 0) h += " Best " + r.Winners[0].Symbol + " " + TimoCalls.Money(r.Winners[0].Profit, true) + ".";
            if (r.Losers.Count > 0) h += " Worst " + r.Losers[0].Symbol + " " + TimoCalls.Money(r.Losers[0].Profit, true) + ".";
            return h;
        }

        /// <summary>
        /// One line of facts per trade, joined with " · ": side and profit, entry price with its
        /// percent change, then spread, list, entry time, meter, exit reason and excursions, each
        /// only when known.
        /// </summary>
        public static string Facts(Trade t)
        {
            var f = new List<string> { t.Symbol + " " + (t.Short ? "short" : "long") + " " + TimoCalls.Money(t.Profit, true) };
            var d = Usd2(t.Entry);
            if (t.ChangePercent.HasValue) d += ", " + (t.ChangePercent.Value >= 0 ? "up " : "down ") + Math.Round(Math.Abs(t.ChangePercent.Value)).ToString("0", CultureInfo.InvariantCulture) + "%";
            if (t.Extended) d += " (extended)";
            f.Add(d);
            if (t.SpreadPercent.HasValue) f.Add("spread " + t.SpreadPercent.Value.ToString("0.0#", CultureInfo.InvariantCulture) + "%");
            if (!string.IsNullOrEmpty(t.List)) f.Add(t.List);
            // DateTime.MinValue marks a missing entry stamp (see Trade.Parse), so no time is shown
            // for it.
            if (t.EnteredAt > DateTime.MinValue) f.Add(t.EnteredAt.ToString("h:mm tt", CultureInfo.InvariantCulture));
            if (t.Market15m.HasValue) f.Add("meter " + Math.Round(t.Market15m.Value).ToString("0", CultureInfo.InvariantCulture) + "%");
            // Adds "out on" unless the reason already starts with "out", so the phrase never
            // doubles.
            if (!string.IsNullOrEmpty(t.Why)) f.Add(t.Why.StartsWith("out") ? t.Why : "out on " + t.Why);
            if (t.MaxUpPercent.HasValue || t.MaxDownPercent.HasValue)
                f.Add(string.Join(", ", new[] { t.MaxUpPercent.HasValue ? "best " + Pct(t.MaxUpPercent.Value) : null, t.MaxDownPercent.HasValue ? "worst " + Pct(Math.Min(0, t.MaxDownPercent.Value)) : null }.Where(x => x != null)));
            return string.Join(" · ", f);
        }

        /// <summary>
        /// Full written review: headline, winner and loser fact lines, at most three reasons under
        /// each "why" heading, and a closing line counting the suggestions.
        /// </summary>
        public static string Text(Result r)
        {
            var b = new StringBuilder(r.Headline);
            if (r.Count == 0) return b.ToString();
            if (r.Winners.Count > 0) { b.Append("\n\nBIGGEST WINNERS"); foreach (var t in r.Winners) b.Append("\n").Append(Facts(t)); }
            if (r.Losers.Count > 0) { b.Append("\n\nBIGGEST LOSERS"); foreach (var t in r.Losers) b.Append("\n").Append(Facts(t)); }
            if (r.Lost.Count > 0) { b.Append("\n\nWHY THE LOSERS LOST"); foreach (var l in r.Lost.Take(3)) b.Append("\n").Append(l); }
            if (r.Won.Count > 0) { b.Append("\n\nWHY THE WINNERS WON"); foreach (var w in r.Won.Take(3)) b.Append("\n").Append(w); }
            b.Append("\n\n").Append(r.Suggestions.Count == 0 ? "No rule changes today - the rules did their job." : (1 == r.Suggestions.Count ? "One change I'd make" : r.Suggestions.Count + " changes I'd make") + " - yours to Apply or Skip.");
            return b.ToString();
        }

        /// <summary>
        /// Short spoken form: headline, then only the first loser and first winner reason, then the
        /// suggestion count.
        /// </summary>
        public static string Spoken(Result r)
        {
            if (r.Count == 0) return "No closed trades to review today.";
            var b = new StringBuilder("Trade review. ").Append(r.Headline);
            if (r.Lost.Count > 0) b.Append(" ").Append(r.Lost[0]);
            if (r.Won.Count > 0) b.Append(" ").Append(r.Won[0]);
            if (r.Suggestions.Count > 0) b.Append(" I have ").Append(1 == r.Suggestions.Count ? "one change" : r.Suggestions.Count + " changes").Append(" for tomorrow - you decide.");
            return b.ToString();
        }

        /// <summary>
        /// Recognises a review request by case-insensitive phrase, after trimming; the bare word
        /// only counts when it is the whole question.
        /// </summary>
        public static bool IsAsk(string question)
        {
            var q = (question ?? "").Trim().ToLowerInvariant();
            return q.Contains("review my day") || q.Contains("trade review") || q.Contains("review the day") || q.Contains("review today") || q.Contains("review my trades") || q == "review" || q.Contains("day review");
        }

        /// <summary>
        /// A losing pattern needs at least PatternMin real losers and a negative net, so one big
        /// loss or a group that nets a profit never triggers a rule.
        /// </summary>
        private static bool Losing(List<Trade> hit) { return hit.Count(t => t.Profit <= -ScratchDollars) >= PatternMin && hit.Sum(t => t.Profit) < 0; }
        /// <summary>
        /// Drops null suggestions, suggestions that would not change the value, and any later
        /// suggestion for a key already present, so the earlier check wins.
        /// </summary>
        private static void Add(List<Suggestion> list, Suggestion s) { if (s != null && Math.Abs(s.To - s.From) > 1e-9 && !list.Any(x => x.Key == s.Key)) list.Add(s); }

        /// <summary>
        /// Builds the "x of n trades ... lost, $total (names)" phrase; the total is for the whole
        /// group, and losers are named worst first.
        /// </summary>
        private static string Pattern(List<Trade> hit, string noun, string what)
        {
            var losers = hit.Count(t => t.Profit <= -ScratchDollars);
            return losers + " of " + hit.Count + " " + noun + (hit.Count == 1 ? "" : "s") + " " + what + " lost, " + TimoCalls.Money(hit.Sum(t => t.Profit), true) + " (" + Names(hit.Where(t => t.Profit <= -ScratchDollars).OrderBy(t => t.Profit)) + ")";
        }

        /// <summary>
        /// Symbols appear once each, ignoring case; past three, the rest become a count. Example:
        /// five names give "A, B, C +2".
        /// </summary>
        private static string Names(IEnumerable<Trade> trades)
        {
            var all = trades.Select(t => t.Symbol).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            return all.Count > 3 ? string.Join(", ", all.Take(3)) + " +" + (all.Count - 3) : string.Join(", ", all);
        }

        private static string Usd(double v) { return TimoTuning.Dollars(v); }
        /// <summary>
        /// Entry prices under $1 show four decimals so sub-dollar prices keep their detail.
        /// </summary>
        private static string Usd2(double v) { return "$" + v.ToString(v >= 1 ? "0.00" : "0.0000", CultureInfo.InvariantCulture); }
        /// <summary>
        /// Always signed, with one decimal. Example: 2.46 gives "+2.5%" and -0.04 gives "-0.0%".
        /// </summary>
        private static string Pct(double v) { return (v >= 0 ? "+" : "-") + Math.Abs(v).ToString("0.0", CultureInfo.InvariantCulture) + "%"; }
    }
}
