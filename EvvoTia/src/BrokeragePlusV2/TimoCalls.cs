/*
 * Turns single log lines from the auto trader into spoken sentences, or into null for silence, and
 * builds the score, paused check-in and trend sentences from profit figures and open positions.
 * Call first normalises the name casing, then drops journal lines, lines meant for the listener,
 * warnings and order steps, and then tries a fixed sequence of patterns; the first pattern that
 * matches decides the sentence. IsEvent and KindOf read the same kind of text from the other
 * direction: IsEvent decides whether a log line is worth reacting to, and KindOf finds which
 * action a spoken sentence describes. Variant wording is chosen in one of two ways. Pick hashes
 * the line, so one log line always gives the same sentence, while Say uses a turn counter supplied
 * by the caller. ScoreDue, NothingNew and CheckInKey hold the timing rules, and any state they
 * compare against is passed in by the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// What TIGmo says out loud: one log line from the auto trader becomes a
    /// plain sentence, or nothing at all, and the day's score is summed up in a
    /// few sentences of its own.
    /// </summary>
    public static class TimoCalls
    {
        // When the score gets said: at least every two minutes, and again early
        // once the score has moved this many dollars since the last time.
        public const int ScoreEveryMinutes = 2;
        /// <summary>The score has to have MOVED by this much to be worth another sentence.</summary>
        public const double ScoreSwingDollars = 15;
        /// <summary>The dollar move that makes a position worth naming when its size is unknown.</summary>
        public const double HurtingDollars = 55;
        /// <summary>The share of a position's cost that makes it worth naming.</summary>
        public const double HurtingShare = 0.055;
        /// <summary>Never say the score more often than this, swing or not - chat must not be flooded.</summary>
        public const int ScoreAtMostEverySeconds = 60;

        /// <summary>Minutes between check ins while the updates are paused.</summary>
        public const int PausedUpdateMinutes = 3;

        /// <summary>
        /// He will not repeat himself, but he will not go silent: after this many
        /// minutes with nothing changed, the same check in is said again.
        /// </summary>
        public const double QuietCheckInMinutes = 30;

        /// <summary>
        /// Translate ONE line from the plugin's log into something worth saying,
        /// or return null to say nothing.
        /// </summary>
        public static string Call(string line, DateTime? when = null)
        {
            // Blank input says nothing. Trimming matters because every pattern is anchored with ^,
            // and some are also anchored with $.
            if (string.IsNullOrWhiteSpace(line)) return null;
            var t = line.Trim();

            // TImo / TIGMO is one name, not a stray spelling. Only the casing moves.
            t = t.Replace("TImo", "TIGmo").Replace("TIGMO", "TIGmo");

            // His own journal lines are never read back to him.
            if (t.StartsWith("TIGmo journal:", StringComparison.Ordinal)) return null;

            // Lines addressed to the person watching belong in the updates box only.
            if (NotForTheListener(t)) return null;

            // The human keeps the wheel: a manual exit is his call, not Timo's.
            var manual = ManualExit.Match(t);
            // This is checked before the warning and order-step filters, so a manual exit is
            // always acknowledged and never handled as a trade of Timo's.
            if (manual.Success)
            {
                // Group 1 is the symbol, so "ABC manually exited." becomes "You took ABC off
                // yourself - ...".
                return "You took " + manual.Groups[1].Value + " off yourself - your call, so I'm leaving it alone.";
            }

            // The prefix check ignores case, so "warning:" is silenced as well.
            if (t.StartsWith("WARNING:", StringComparison.OrdinalIgnoreCase)) return null;

            // Entries being worked, created positions, holds, breakeven stop moves, unfilled
            // entries and order steps all stay silent. This must come before the "TIGmo says: "
            // pass-through further down; without it, OrderStep lines would be read aloud.
            if (GoingIn.IsMatch(t) || Created.IsMatch(t) || Holding.IsMatch(t)
                || Breakeven.IsMatch(t) || DidNotFill.IsMatch(t) || OrderStep(t)) return null;

            // Filled groups are 1 symbol, 2 side, 3 shares and 4 price. The price text is used as
            // written, so "XYZ filled: Long 100 share(s) at 12.50" is spoken as "$12.50".
            var match = Filled.Match(t);
            if (match.Success)
            {
                var symbol = match.Groups[1].Value;
                var amount = "$" + match.Groups[4].Value;
                // Fills that end with the bargain-hunting phrase are worded by
                // TimoDiscount.FilledLine, which gets true when the side is Short.
                if (t.EndsWith("Bargain hunting.", StringComparison.Ordinal))
                    return TimoDiscount.FilledLine(
                        symbol, match.Groups[2].Value == "Short", amount);

                // The whole line seeds Pick, so the same fill line repeated always gives the same
                // one of the three sentences. Any side other than "Long" takes the short wording.
                return Pick(t, match.Groups[2].Value == "Long"
                    ? new[]
                    {
                        "We're in " + symbol + " - bought at " + amount + ". Now we want it to climb.",
                        "And we're in! Long " + symbol + " from " + amount + ".",
                        symbol + " is ours now - I got it at " + amount + "."
                    }
                    : new[]
                    {
                        "We're short " + symbol + " from " + amount + " - now we want it to drop.",
                        "And we're in! Short " + symbol + " at " + amount + ".",
                        "I shorted " + symbol + " at " + amount + " - playing the down side."
                    });
            }

            // ProfitTake groups are 1 symbol, 2 percent up, 3 and 4 the take number out of the
            // total, 5 shares sold, and 6 shares still running.
            match = ProfitTake.Match(t);
            if (match.Success)
            {
                var symbol = match.Groups[1].Value;
                // Pct keeps at most one decimal, so "4.27" is said as "4.3%".
                var percent = Pct(match.Groups[2].Value);
                // Whole turns "0", "0.0" and "0.00" all into "0". A take that leaves nothing
                // running is therefore always said as the final sale, never as a partial one.
                if (Whole(match.Groups[6].Value) == "0") return symbol + " is up " + percent + " and I've sold the last of it. Nice trade - that one's in the bank!";
                return Pick(t, new[]
                {
                    symbol + " is up " + percent + ", so I'm banking some profit - the rest keeps riding!",
                    "Cha-ching! " + symbol + " is up " + percent + " and I just took some profit off the table. The rest stays in.",
                    "Paying ourselves on " + symbol + " - it's up " + percent + ", I sold a piece, and the rest is still working."
                });
            }

            // Group 3 is the exit reason. The three named reasons are tried first in the
            // alternation, and the lazy .+? catches any other reason up to " with <n> share".
            match = Exited.Match(t);
            if (match.Success) return Exit(match.Groups[1].Value, match.Groups[3].Value, t);

            match = Reversed.Match(t);
            // The reason is lowercased into the sentence, so "reversed on Trailing Stop with" is
            // spoken as "hit the trailing stop".
            if (match.Success) return "Reversal! " + match.Groups[1].Value + " hit the " + match.Groups[3].Value.ToLowerInvariant() + ", so I flipped it around the other way.";

            match = MaxLoss.Match(t);
            // Group 2 keeps any thousands separator, so "down $1,250" is spoken as "it lost
            // $1,250".
            if (match.Success) return "Out of " + match.Groups[1].Value + " - it lost $" + match.Groups[2].Value + ", and that's the most I ever let one trade lose.";

            // Sizing down to what one trade may lose stays in the feed, not the voice.
            if (SizedDown.IsMatch(t)) return null;

            // Copilot lines are spoken verbatim once the prefix is removed.
            if (t.StartsWith("TIGmo copilot: ")) return t.Substring("TIGmo copilot: ".Length);

            // The normalisation at the top means "TImo says: " lines also arrive here. Order steps
            // with this prefix were already silenced earlier, so only the rest pass through.
            if (t.StartsWith("TIGmo says: ")) return t.Substring("TIGmo says: ".Length);

            // LetGo groups are 1 symbol, 2 minutes without a new high, and 3 an optional reason
            // that stops before the "(best ..., now ...)" part.
            match = LetGo.Match(t);
            if (match.Success)
            {
                var symbol = match.Groups[1].Value;
                var minutes = match.Groups[2].Value;
                // When present, the reason is trimmed, capitalised and closed with a period, then
                // added after the chosen sentence; otherwise nothing is added.
                var why = match.Groups[3].Success ? " " + Cap(match.Groups[3].Value.Trim()) + "." : "";
                return Pick(t, new[]
                {
                    "Let go of " + symbol + " - no new high in " + minutes + " minutes, so that money goes to something that's actually moving." + why,
                    symbol + " just sat there for " + minutes + " minutes, so I let it go. Time to find something with some life." + why,
                    "Moving on from " + symbol + " - " + minutes + " minutes without a new high is too long to wait." + why
                });
            }

            // Only the symbol is taken from a came-back line; the rest after the colon is not
            // spoken.
            match = CameBack.Match(t);
            if (match.Success)
            {
                var symbol = match.Groups[1].Value;
                return Pick(t, new[]
                {
                    symbol + " came back! It ran past where I got out, so I'm back in.",
                    "Look who's back - " + symbol + " broke past where I sold it, and I'm in again.",
                    symbol + " isn't done yet! It went past my exit, so we're back on it."
                });
            }

            match = TooDear.Match(t);
            // Group 1 is the symbol; the stop size and the per-trade limit are matched but not
            // spoken.
            if (match.Success) return "Passing on " + match.Groups[1].Value + " - it swings too much for what I'm willing to risk on one trade.";

            // Every "new entries are paused" line gives the same fixed sentence, whatever the
            // symbol.
            if (PausedForLoss.IsMatch(t)) return "Taking a breather - we've hit the day's loss limit, so no new trades for now. I'm still watching what's open.";

            // Quiet is only reached after the spoken patterns above have failed, so its lines are
            // silenced only when nothing earlier claimed them.
            if (Quiet.IsMatch(t)) return null;

            match = Halted.Match(t);
            // The pattern needs the whole line to be exactly "<symbol> Halted".
            if (match.Success) return match.Groups[1].Value + " just got halted - trading in it is frozen, so we sit tight until it reopens.";

            // The stop line's wording is chosen by TimoVariety.Moment, which gets the line's time
            // and the key "off".
            if (t.StartsWith("Money Machine Auto Trading Stopped")) return TimoVariety.Moment(when, "off", new[]
            {
                "That's it from TIGmo for now - I'm off the field.",
                "TIGmo's stepping off the field for now.",
                "And that's me off the field for now - TIGmo out."
            });

            // Both spellings of the start line go to Greeting, which chooses between a first hello
            // and a "back" line from the time.
            if (t.StartsWith("Money Machine Auto Trading Started") || t.StartsWith("Money Machine Auto Trading has started")) return Greeting(when);

            // Everything below here is the plumbing talking to itself.
            return Bookkeeping(t) ? null : t;
        }

        /// <summary>
        /// Hello for the world, or a "back on the field" line when the market is
        /// already open.
        /// </summary>
        public static string Greeting(DateTime? at)
        {
            // The "back" wording needs both a known time and one inside market hours. A null time
            // always falls through to the hello variants.
            if (at != null && MidSession(at.Value))
                return TimoVariety.Moment(at, "back", new[]
                {
                    "TIGmo's back on the field - picking up right where I left off.",
                    "I'm back! Same game, same plan - let's keep it going.",
                    "TIGmo's back in. Let's see what the market did while I was out.",
                    "Back on the field. Let's pick it up from here."
                });
            return TimoVariety.Moment(at, "hello", new[]
            {
                "TIGmo takes the field! Let's see what the market gives us.",
                "Game on - TIGmo's in. Let's find out what this market wants to do.",
                "TIGmo here, warmed up and ready. Let's go see what's moving.",
                "Here we go! TIGmo's on the field and watching every tick.",
                "On the field and ready - let's see what today brings."
            });
        }

        /// <summary>
        /// Whether market hours are already underway. Weekday 9:35 - 16:00 Eastern.
        /// </summary>
        private static bool MidSession(DateTime at)
        {
            try
            {
                // The zone is looked up by its Windows id. Where that id is not found the lookup
                // throws, and the catch below returns false, which means a plain hello.
                var east = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
                // ConvertTime reads the value by its DateTimeKind, so an Unspecified time is taken
                // as local time.
                var et = TimeZoneInfo.ConvertTime(at, east);
                // The window runs from 9:35 inclusive to 16:00 exclusive on weekdays, and only the
                // weekday and clock time are checked. For example, 9:34 on a Monday is not
                // mid-session, but 9:35 is.
                return et.DayOfWeek != DayOfWeek.Saturday
                    && et.DayOfWeek != DayOfWeek.Sunday
                    && et.TimeOfDay >= new TimeSpan(9, 35, 0)
                    && et.TimeOfDay < new TimeSpan(16, 0, 0);
            }
            catch (Exception) { return false; } // no Eastern zone: scripted greeting, the safe side
        }

        /// <summary>
        /// The events that justify waking the model up: something happened, go tell the human about it.
        /// </summary>
        public static bool IsEvent(string line)
        {
            // This uses the same blank check, trim and name normalisation as Call, so both methods
            // read a line the same way.
            if (string.IsNullOrWhiteSpace(line)) return false;
            var t = line.Trim().Replace("TImo", "TIGmo").Replace("TIGMO", "TIGmo");
            // The event lines are fills, profit takes, exits, reversals, max-loss exits, let-gos,
            // returns, halts, manual exits and any line starting with the auto-trading prefix,
            // whether it starts or stops trading.
            return Filled.IsMatch(t) || ProfitTake.IsMatch(t) || Exited.IsMatch(t)
                || Reversed.IsMatch(t) || MaxLoss.IsMatch(t) || LetGo.IsMatch(t)
                || CameBack.IsMatch(t) || Halted.IsMatch(t) || ManualExit.IsMatch(t)
                || t.StartsWith("Money Machine Auto Trading", StringComparison.Ordinal);
        }

        /// <summary>
        /// Order steps - half size, a resting limit, a price that never came - are
        /// bookkeeping and belong to whoever is watching.
        /// </summary>
        private static bool OrderStep(string t)
        {
            // An order step needs the "TIGmo says: " prefix as well as one of the three phrases.
            // The same phrase without the prefix is not caught here.
            return t.StartsWith("TIGmo says: ", StringComparison.Ordinal)
                && (t.Contains(" - extended, so half size")
                    || t.Contains(" - resting a limit at ")
                    || t.Contains(" didn't come to me in "));
        }

        /// <summary>
        /// Position-created lines are matched only to be silenced in Call; the groups are not read.
        /// </summary>
        private static readonly Regex Created = new Regex(@"^(\S+) (Long|Short) (market|limit) position created with ([\d.]+) share", RegexOptions.Compiled);
        /// <summary>
        /// The price group takes plain digits with an optional decimal part. That group is the one
        /// spoken back.
        /// </summary>
        private static readonly Regex Filled = new Regex(@"^(\S+) filled: (Long|Short) ([\d.]+) share\(s\) at (\d+(?:\.\d+)?)", RegexOptions.Compiled);
        private static readonly Regex GoingIn = new Regex(@"^TIGmo: working in (\S+) - entry (\d+), position (\d+) of (\d+)\.", RegexOptions.Compiled);
        /// <summary>
        /// The lazy reason and the optional ", next chance ..." tail have to reach the final
        /// period, because the pattern ends with $.
        /// </summary>
        private static readonly Regex Holding = new Regex(@"^TIGmo: holding \S+ - (.+?)(, next chance (.+))?\.$", RegexOptions.Compiled);
        private static readonly Regex Quiet = new Regex(@"^TIGmo: (I haven't gotten into anything.+)$", RegexOptions.Compiled);
        /// <summary>
        /// The take counts in groups 3 and 4 are single digits.
        /// </summary>
        private static readonly Regex ProfitTake = new Regex(@"^(\S+) up ([\d.]+)% - profit take (\d) of (\d): sold ([\d.]+) of [\d.]+ share\(s\), ([\d.]+) still running\.", RegexOptions.Compiled);
        private static readonly Regex Breakeven = new Regex(@"^(\S+) protective stop moved to breakeven at ([\d.]+)\.", RegexOptions.Compiled);
        private static readonly Regex Exited = new Regex(@"^(\S+) (Long|Short) market position exited on (Protective Stop|Trailing Stop|Time Decay|.+?) with ([\d.]+) share", RegexOptions.Compiled);
        private static readonly Regex Reversed = new Regex(@"^(\S+) (Long|Short) market position reversed on (.+?) with", RegexOptions.Compiled);
        /// <summary>
        /// The dollar sign is optional and commas are allowed, so both "down 80" and "down $1,250"
        /// match.
        /// </summary>
        private static readonly Regex MaxLoss = new Regex(@"^(\S+) down \$?([\d,.]+), at the .+ one trade may lose - exiting\.", RegexOptions.Compiled);
        private static readonly Regex SizedDown = new Regex(@"^(\S+): a stop .+ (?:buying|the max loss buys) ([\d.]+) to keep the risk within \$?([\d,.]+)\.", RegexOptions.Compiled);
        private static readonly Regex TooDear = new Regex(@"^(\S+) not entered - its stop is \$?([\d,.]+) a share, more than the \$?([\d,.]+) one trade may lose\.", RegexOptions.Compiled);
        private static readonly Regex PausedForLoss = new Regex(@"^\S+ not entered - new entries are paused for the day's loss\.", RegexOptions.Compiled);
        private static readonly Regex DidNotFill = new Regex(@"^(\S+) entry did not fill (\d+) times - leaving it for (\d+) minutes\.", RegexOptions.Compiled);
        /// <summary>
        /// Group 3 uses [^(], so an optional reason can never swallow the "(best ..., now ...)"
        /// part that follows it.
        /// </summary>
        private static readonly Regex LetGo = new Regex(@"^(\S+) opportunity cost: no new high in (\d+) minutes(?:, ([^(]+?))? \(best (\S+), now (\S+)\)", RegexOptions.Compiled);
        private static readonly Regex CameBack = new Regex(@"^(\S+) came back: ", RegexOptions.Compiled);
        private static readonly Regex Halted = new Regex(@"^(\S+) Halted$", RegexOptions.Compiled);

        /// <summary>
        /// What happened in one of his spoken lines: the kind of action, with the
        /// symbol as group 1, or no kind for a line that is not him ACTING.
        /// </summary>
        private static readonly KeyValuePair<string, Regex>[] Kinds = new[]
        {
            #region trading board patterns
            Kind("buy", @"^(?:Bought|Shorted) [\d,.]+ (\S+) "),
            Kind("buy", @"^We're in (\S+) - bought at "),
            Kind("buy", @"^And we're in! (?:Long|Short) (\S+) "),
            Kind("buy", @"^(\S+) is ours now - "),
            Kind("buy", @"^We're short (\S+) from "),
            Kind("buy", @"^I(?:'ve)? shorted (\S+) at "),

            Kind("cash", @"^(\S+) is up [\d.]+% - cashing profit "),
            Kind("cash", @"^(\S+) is up [\d.]+%, so I'm banking "),
            Kind("cash", @"^Cha-ching! (\S+) is up "),
            Kind("cash", @"^Paying ourselves on (\S+) - "),
            Kind("cash", @"^(\S+) is up [\d.]+% and I've sold the last of it"),
            Kind("stop", @"^Stopped out of (\S+)\."),
            Kind("stop", @"^(\S+) didn't work out, so the stop "),
            Kind("stop", @"^We're out of (\S+) - the safety net "),
            Kind("trail", @"^Out of (\S+) on the trail"),
            Kind("trail", @"^That's a wrap on (\S+) - "),
            Kind("trail", @"^(\S+) finally turned, so the trailing stop "),
            Kind("letgo", @"^Let go of (\S+) - "),
            Kind("letgo", @"^(\S+) just sat there for "),
            Kind("letgo", @"^Moving on from (\S+) - "),
            #endregion

            #region retest verdicts
            Kind("back", @"^(\S+) came back!"),
            Kind("back", @"^Look who's back - (\S+) "),
            Kind("back", @"^(\S+) isn't done yet!"),
            #endregion
        };

        /// <summary>
        /// The whole line must be exactly "&lt;symbol&gt; manually exited.", including the final
        /// period.
        /// </summary>
        private static readonly Regex ManualExit = new Regex(@"^(\S+) manually exited\.$", RegexOptions.Compiled);

        /// <summary>Phrases that mark a line as meant for the updates box, not the voice.</summary>
        private static readonly string[] QuietMarks = new[]
        {
            "I'm waiting for the pullback",
            "Most breakouts fail - I'm waiting",
            "direction first, so I'm not buying",
            "a top, not a dip",
            "that is a stalled range",
            "I only buy the big pullbacks",
            "before I buy.",
            "for a second chance",
            "look like the runners",
            "watching for the turn",
            "watching for it to roll over",
            "not deep enough to buy yet",
            "so I'm not buying it",
            "Better to miss it than to lose",
            "is moving, but after 1:30 Eastern",
            "can't be shorted, so the other side",
            "its fill never reached me",
            "Broker audit:",
            "twice a minute to make sure what I show",
            "I'm skipping buying ",
            "I'm skipping shorting ",
            "I'm skipping ",
            "failed from its high",
            "didn't come to my price in time",
            "is at the top of its day (",
            "looked hit on the list's price",
            "'s while it holds it - ",
            "no SmartStopD value yet",
            "more room on the stop",
            "sits inside its normal wiggle",
            "so I'll bank ",
            "I went smaller than your",
            "Stops at SmartStopD",
            "Limits: at most",
            "was not a column in the config",
            " existing position to this session",
            "where I left off:"
        };

        /// <summary>
        /// Each pattern is compiled once, when the type is first used, and is stored with its kind
        /// as the key. KindOf relies on the array keeping the order it was written in.
        /// </summary>
        private static KeyValuePair<string, Regex> Kind(string kind, string pattern)
        {
            return new KeyValuePair<string, Regex>(kind, new Regex(pattern, RegexOptions.Compiled));
        }

        /// <summary>
        /// The kinds are tried in array order and the first match wins. Group 1 of that pattern
        /// becomes the symbol, so "Cha-ching! ABC is up 4.3% ..." gives "cash" with ABC.
        /// </summary>
        public static string KindOf(string call, out string symbol)
        {
            // The out value has to be set before the early return, so a null or empty call gives a
            // null kind and a null symbol.
            symbol = null;
            if (string.IsNullOrEmpty(call)) return null;
            // Each Kinds pattern mirrors a sentence that Call or Exit produces. If a sentence
            // there is reworded without a matching change here, KindOf returns null for it.
            foreach (var k in Kinds)
            {
                var m = k.Value.Match(call);
                if (m.Success) { symbol = m.Groups[1].Value; return k.Key; }
            }
            return null;
        }

        /// <summary>The kind of a spoken line, without the symbol.</summary>
        public static string KindOf(string call)
        {
            string symbol;
            // This overload discards the symbol and keeps only the kind.
            return KindOf(call, out symbol);
        }

        // --------------------------------------------------------------
        // THE SCORE  -  how today is going
        // --------------------------------------------------------------

        /// <summary>
        /// How far a position has to move before it is worth naming: a share of
        /// what it cost, or a flat amount when its size is unknown.
        /// </summary>
        public static double BigMove(TimoStatus.Rider r)
        {
            // Abs makes a short with negative shares count by its size. With a null rider or a
            // zero cost, the flat $55 applies. For example, 100 shares at $20 cost $2,000, so a
            // move of 2,000 × 0.055 = $110 is needed.
            var cost = r == null ? 0 : Math.Abs(r.Shares * r.Entry);
            return cost > 0 ? cost * HurtingShare : HurtingDollars;
        }

        /// <summary>
        /// One sentence about how the day has gone: the overall profit, then the best
        /// performer and the worst - but only when they carry a real share of the swing.
        /// </summary>
        public static string Score(double profit, IList<TimoStatus.Rider> riders, DateTime now, string person = null, int turn = 0)
        {
            // A null list counts as empty, and null riders are dropped before anything is counted
            // or ranked.
            var all = (riders ?? new List<TimoStatus.Rider>()).Where(r => r != null).ToList();
            // away is formatted from the negated profit, so a loss of $150 reads as "$150" after
            // "down".
            var money = Money(profit);
            var away = Money(-profit);

            // The profit bands are 200 or more, 1 or more, above -1, above -100, and everything
            // else. So -0.5 reads as even, -40 as a little behind and -150 as a tough stretch;
            // turn chooses the wording within a band.
            var sentences = new List<string>
            {
                Say(turn, profit >= 200
                    ? new[] { "We're up " + money + " today - TIGmo is cooking!", "Big day so far: we're up " + money + "!", "Up " + money + " on the day - this is a good one." }
                    : profit >= 1
                    ? new[] { "Quick check-in: we're up " + money + " so far.", "Here's where we stand - up " + money + " on the day.", "So far, so good: we're up " + money + "." }
                    : profit > -1
                    ? new[] { "Quick check-in: we're right about even.", "Here's where we stand - dead even so far.", "Flat so far: not up, not down." }
                    : profit > -100
                    ? new[] { "Quick check-in: we're down " + away + " so far.", "Here's where we stand - down " + away + ", nothing we can't win back.", "We're a little behind, down " + away + "." }
                    : new[] { "We're down " + away + " - a tough stretch.", "It's a tough stretch: down " + away + " on the day.", "We're down " + away + ". Rough patch, but I keep every loss small." })
            };

            // Who is carrying the day, and who is dragging it down - each only when
            // it clears its own floor.
            TimoStatus.Rider leader = all
                .OrderByDescending(r => r.Profit)
                .FirstOrDefault(r => r.Profit >= BigMove(r));
            // The list is sorted biggest loss first, and the first rider whose loss reaches its
            // own floor is taken. The leader is found the same way, so a smaller mover with a
            // small floor can be named. For example, if A is up $100 against a floor of $110 and B
            // is up $60 against a floor of $55, B leads.
            TimoStatus.Rider laggard = all
                .OrderBy(r => r.Profit)
                .FirstOrDefault(r => r.Profit <= -BigMove(r));

            // With no known entry time, the wording leaves out how long the position has been
            // held.
            if (leader != null)
            {
                var mostMoney = Money(leader.Profit);
                var since = For(leader, now);
                sentences.Add(Say(turn, since == null ? new[]
                {
                    leader.Symbol + " is carrying us, up " + mostMoney + ".",
                    "The star right now is " + leader.Symbol + ", up " + mostMoney + ".",
                    leader.Symbol + " is doing the heavy lifting, up " + mostMoney + "."
                }
                : new[]
                {
                    leader.Symbol + " is carrying us - up " + mostMoney + " after " + since + ".",
                    "The star right now is " + leader.Symbol + ", up " + mostMoney + " in " + since + ".",
                    leader.Symbol + " is doing the heavy lifting: up " + mostMoney + " over " + since + "."
                }));
            }

            if (laggard != null)
            {
                // The laggard's profit is negated so the amount reads as positive after "down".
                var mostMoney = Money(-laggard.Profit);
                var since = For(laggard, now);
                // When someone is carrying us the drag reads as the other side of that
                // sentence, and when nothing is carrying it reads on its own.
                var opener = leader != null ? "On the other side, " + laggard.Symbol : "The one hurting is " + laggard.Symbol;
                // opener appears only in the middle variant, so it is "On the other side, X"
                // beside a leader and "The one hurting is X" when there is none.
                sentences.Add(Say(turn, since == null ? new[]
                {
                    laggard.Symbol + " is the one hurting, down " + mostMoney + ".",
                    opener + " is down " + mostMoney + ".",
                    "The drag is " + laggard.Symbol + ", down " + mostMoney + "."
                }
                : new[]
                {
                    laggard.Symbol + " is the one hurting - down " + mostMoney + " after " + since + ".",
                    opener + " is down " + mostMoney + " in " + since + ".",
                    "The drag is " + laggard.Symbol + ": down " + mostMoney + " over " + since + "."
                }));
            }

            // Names whose positions they are: the person's picks are named, the rest are Timo's.
            var fromPeople = all.Where(r => r.FromPerson).ToList();
            // A rider that was not flagged FromPerson counts as one of Timo's picks.
            var fromTimo = all.Count - fromPeople.Count;
            // Whose positions they are is said only when at least one came from the person;
            // otherwise the sentences below just give the count.
            if (fromPeople.Count > 0)
            {
                // Without a name the comma is left out, so the sentence reads "it's yours: ABC"
                // rather than "yours, : ABC".
                var whose = string.IsNullOrWhiteSpace(person) ? "" : ", " + person.Trim();
                // At most the first five of the person's symbols are named, although the counts
                // still include every one.
                var names = List(fromPeople.Select(r => r.Symbol).Take(5).ToList());
                // When every open position came from the person, the wording names all of them as
                // theirs rather than splitting the count.
                if (fromTimo == 0)
                {
                    // A single position reads "Just the one position open, and it's yours", while
                    // more read "All 3 are yours".
                    sentences.Add(all.Count == 1
                        ? "Just the one position open, and it's yours" + whose + ": " + names + ". I'm minding the risk."
                        : "All " + all.Count + " are yours" + whose + ": " + names + ". I'm minding the risk.");
                }
                else
                {
                    // Mixed ownership gives Timo's count and the person's count, with the person's
                    // names at the end.
                    sentences.Add(Say(turn, new[]
                    {
                        "We've got " + all.Count + " going: " + fromTimo + " of my picks and " + fromPeople.Count + " of yours" + whose + " - " + names + ".",
                        "That's " + all.Count + " positions - I picked " + fromTimo + ", and you picked " + fromPeople.Count + whose + ": " + names + "."
                    }));
                }
            }
            else if (all.Count == 1)
            {
                // With no positions at all, none of these branches adds anything and the score
                // stays at the profit sentence plus any leader and laggard.
                sentences.Add("Just the one position open.");
            }
            else if (all.Count > 1)
            {
                sentences.Add(Say(turn, new[]
                {
                    "We've got " + all.Count + " positions going.",
                    all.Count + " positions still working."
                }));
            }

            // The sentences are joined with single spaces, always starting with the profit
            // sentence.
            return string.Join(" ", sentences);
        }

        /// <summary>How long a position has been held, or null when that is unknown.</summary>
        private static string For(TimoStatus.Rider r, DateTime now)
        {
            // An unknown entry time, or one after now, gives null, and the callers then use their
            // wording without a duration.
            if (r.EnteredAt == null || r.EnteredAt.Value > now) return null;
            // Minutes are rounded to the nearest whole minute, so 89.6 becomes 90 and reads "an
            // hour and 30 minutes".
            return Duration((int)Math.Round((now - r.EnteredAt.Value).TotalMinutes));
        }

        /// <summary>"15 minutes", "an hour and 5 minutes", never "1 minutes".</summary>
        public static string Duration(int minutes)
        {
            // The value is clamped to at least 1, so zero or negative minutes read "a minute".
            minutes = Math.Max(1, minutes);
            var rest = minutes % 60;
            // plural holds only the minutes left over after whole hours, so 61 gives "a minute"
            // here, which the hour branch then changes to "1 minute".
            var plural = rest == 1 ? "a minute" : rest + " minutes";
            // Under an hour, this gives "a minute" or "15 minutes".
            if (minutes < 60) return plural;
            var hours = minutes / 60;
            var hour = hours == 1 ? "an hour" : hours + " hours";
            // For example, 60 gives "an hour", 61 gives "an hour and 1 minute", 125 gives "2 hours
            // and 5 minutes" and 120 gives "2 hours".
            return rest == 0 ? hour : hour + " and " + (rest == 1 ? "1 minute" : plural);
        }

        private static string List(IList<string> items)
        {
            // ["A","B","C"] gives "A, B and C"; a single item is returned as it is, and an empty
            // list gives "".
            if (items.Count > 1) return string.Join(", ", items.Take(items.Count - 1)) + " and " + items[items.Count - 1];
            return string.Join("", items);
        }

        /// <summary>
        /// The check in while the updates are paused: the day's profit, the biggest
        /// open positions and the market's direction.
        /// </summary>
        public static string PausedUpdate(double profit, IList<TimoStatus.Rider> riders, double? market5m, int turn = 0)
        {
            // The opening wording alternates with turn. Profit within a dollar of zero either way
            // reads as even.
            var sentences = new List<string>
            {
                Say(turn, new[] { "I'm on pause, but here's what's going on.", "Still paused - here's the latest." }),
                profit >= 1 ? "We're up " + Money(profit) + " on the day." :
                profit <= -1 ? "We're down " + Money(-profit) + " on the day." :
                "We're about even on the day."
            };

            // Sorting by absolute profit puts the biggest winners and the biggest losers first
            // together.
            var all = (riders ?? new List<TimoStatus.Rider>()).Where(r => r != null).OrderByDescending(r => Math.Abs(r.Profit)).ToList();
            if (all.Count == 0)
            {
                sentences.Add("Nothing's open - I'm just watching.");
            }
            else
            {
                // Each of the top three positions is up, down or about even, using the same
                // one-dollar band as the day's profit.
                var named = all.Take(3).Select(r =>
                    r.Symbol + " is " + (r.Profit >= 1 ? "up " + Money(r.Profit) : r.Profit <= -1 ? "down " + Money(-r.Profit) : "about even"))
                    .ToList();
                // With five open, the last item reads "2 more still open", and List joins it with
                // "and".
                if (all.Count > 3) named.Add((all.Count - 3) + " more still open");
                sentences.Add(List(named) + ".");
            }

            // 60 or more reads as rising, 40 or less as falling, and anything between as mixed.
            // With no reading, no market sentence is added.
            if (market5m != null)
                sentences.Add(
                    market5m.Value >= 60 ? "The market's got the wind at its back right now." :
                    market5m.Value <= 40 ? "The market's heading down right now." :
                    "The market's mixed right now.");

            // The check-in always ends with the same prompt to resume.
            sentences.Add("Hit Resume whenever you want me back in the game.");
            return string.Join(" ", sentences);
        }

        // --------------------------------------------------------------
        // THE TREND  -  making progress in this session
        // --------------------------------------------------------------

        /// <summary>
        /// What changed since an earlier score, and mostly who - read back off the
        /// tape.
        /// </summary>
        public static string Trend(CalrarelTape.Sample then, CalrarelTape.Sample now, int turn = 0)
        {
            // Both samples are needed. Without either one there is no trend to say.
            if (then == null || now == null) return null;
            var change = now.Total - then.Total;
            // The earlier time is formatted culture-independently, so it reads like "2:05 PM".
            var when = then.At.ToString("h:mm tt", CultureInfo.InvariantCulture);

            // A change under $5 either way is reported as steady and skips the naming below.
            if (Math.Abs(change) < 5)
                return Say(turn, new[] { "About the same as at " + when + " - holding steady.", "Not much change since " + when + " - steady." });

            // The names that MOVED in the same direction as the total, biggest move first.
            var movers = (then.BySymbol.Keys.Union(now.BySymbol.Keys, StringComparer.OrdinalIgnoreCase)
                .Select(s => new KeyValuePair<string, double>(s, Get(now, s) - Get(then, s)))
                .Where(kv => Math.Sign(kv.Value) == Math.Sign(change) && Math.Abs(kv.Value) >= 2)
                .OrderByDescending(kv => Math.Abs(kv.Value))).ToList();

            // One name when it did most of the move, otherwise the top two.
            string lift = movers.Count > 0 ? string.Join(" and ", movers.Take(movers.Count == 1 || Math.Abs(movers[0].Value) >= Math.Abs(change) * 0.6 ? 1 : 2).Select(kv => kv.Key).ToArray()) : null;

            // movers are the symbols from either sample, matched without regard to case and
            // counted as 0 where missing. Each must have moved at least $2 in the same direction
            // as the total. If the biggest mover made 60% or more of the total, only it is named;
            // otherwise the top two are. For example, with a total of +50, A +35 and B +12, only A
            // is named; with A +20 and B +18, both are.
            var delta = Money(Math.Abs(change));
            // Gains mention the movers only when some exist. The losses below do the same, and the
            // second wording there changes with whether two names are given.
            if (change > 0)
                return lift != null
                    ? Say(turn, new[] { "And it's getting better - " + delta + " better than at " + when + ", mostly thanks to " + lift + ".", "We've picked up " + delta + " since " + when + ", and " + lift + " did most of it." })
                    : Say(turn, new[] { "And it's getting better - " + delta + " better than at " + when + ".", "We've picked up " + delta + " since " + when + "." });
            return lift != null
                ? Say(turn, new[] { "We've slipped " + delta + " since " + when + ", mostly on " + lift + ".", "Going the wrong way - " + delta + " worse than at " + when + ", and " + lift + (lift.Contains(" and ") ? " slipped the most." : " did most of the damage.") })
                : Say(turn, new[] { "We've slipped " + delta + " since " + when + ".", "Going the wrong way - " + delta + " worse than at " + when + "." });
        }

        /// <summary>
        /// The same read from a recorded score and time, with the day's high taking
        /// precedence when the score is at it.
        /// </summary>
        public static string Trend(double thenScore, DateTime? thenAt, double nowScore,
            double dayHigh, CalrarelTape.Sample thenSample, CalrarelTape.Sample nowSample, int turn = 0)
        {
            // With no recorded time there is nothing to compare against, even when the current
            // score is at the day's high.
            if (thenAt == null) return null;
            // Being at the day's high replaces the comparison completely, even after a large move.
            if (AtDayHigh(nowScore, dayHigh))
                return Say(turn, new[] { "That's the best we've been all day.", "We're at the high of the day." });

            // This uses the same $5 steady band as the sample-based overload, but measured between
            // the recorded scores.
            var change = nowScore - thenScore;
            var when = thenAt.Value.ToString("h:mm tt", CultureInfo.InvariantCulture);
            if (Math.Abs(change) < 5)
                return Say(turn, new[] { "About the same as at " + when + " - holding steady.", "Not much change since " + when + " - steady." });

            // Without both samples, no movers can be found, and the sentence gives only the amount
            // and the time.
            var movers = thenSample == null || nowSample == null
                ? new List<KeyValuePair<string, double>>()
                : (thenSample.BySymbol.Keys.Union(nowSample.BySymbol.Keys, StringComparer.OrdinalIgnoreCase)
                    .Select(s => new KeyValuePair<string, double>(s, Get(nowSample, s) - Get(thenSample, s)))
                    .Where(kv => Math.Sign(kv.Value) == Math.Sign(change) && Math.Abs(kv.Value) >= 2)
                    .OrderByDescending(kv => Math.Abs(kv.Value))).ToList();
            // This uses the same naming rule as the other overload: one name when it made 60% of
            // the move, otherwise the top two.
            string lift = movers.Count > 0 ? string.Join(" and ", movers.Take(movers.Count == 1 || Math.Abs(movers[0].Value) >= Math.Abs(change) * 0.6 ? 1 : 2).Select(kv => kv.Key).ToArray()) : null;

            var delta = Money(Math.Abs(change));
            if (change > 0)
                return lift != null
                    ? Say(turn, new[] { "And it's getting better - " + delta + " better than at " + when + ", mostly thanks to " + lift + ".", "We've picked up " + delta + " since " + when + ", and " + lift + " did most of it." })
                    : Say(turn, new[] { "And it's getting better - " + delta + " better than at " + when + ".", "We've picked up " + delta + " since " + when + "." });
            // Losses here say "given back" and "a little off", unlike the "slipped" wording in the
            // sample-based overload.
            return lift != null
                ? Say(turn, new[] { "We've given back " + delta + " since " + when + ", mostly on " + lift + ".", "A little off - " + delta + " under where we were at " + when + ", mostly " + lift + "." })
                : Say(turn, new[] { "We've given back " + delta + " since " + when + ".", "A little off - " + delta + " under where we were at " + when + "." });
        }

        /// <summary>At the best point so far today: "the best we've had all day" is all the content one line needs.</summary>
        public static bool AtDayHigh(double score, double dayHigh)
        {
            // The tolerance is $5 or 3% of the high, whichever is larger. A high of $400 counts
            // from $388 upward and a high of $100 from $95 upward; both values must be positive.
            return score > 0 && dayHigh > 0 && score >= dayHigh - Math.Max(5, dayHigh * 0.03);
        }

        private static double Get(CalrarelTape.Sample s, string symbol)
        {
            double value;
            // A null sample or a symbol missing from it counts as zero, so a symbol that appears
            // only in the later sample reads as its whole value.
            return s != null && s.BySymbol.TryGetValue(symbol, out value) ? value : 0;
        }

        /// <summary>
        /// Whether the score is due: only once anything traded, at least every two
        /// minutes, and early on a big enough swing - but never within a minute.
        /// </summary>
        public static bool ScoreDue(DateTime now, DateTime? lastAt, double lastProfit, double profit, bool anyTrades)
        {
            // Before any trade there is never a score. After that, the first score is always due.
            if (!anyTrades) return false;
            if (lastAt == null) return true;
            var seconds = (now - lastAt.Value).TotalSeconds;
            // After two minutes the score is due whatever the profit did.
            if (seconds >= ScoreEveryMinutes * 60) return true;
            // Between one and two minutes, the score is due only on a swing of $15 or more. For
            // example, from $100 at 10:00:00, $118 at 10:01:10 is due but $150 at 10:00:50 is not.
            return seconds >= ScoreAtMostEverySeconds && Math.Abs(profit - lastProfit) >= ScoreSwingDollars;
        }

        /// <summary>Nothing has changed since the last check in, and it was not long ago.</summary>
        public static bool NothingNew(string lastKey, DateTime? lastAt, string key, DateTime now)
        {
            // Only a matching key within 30 minutes counts as nothing new. A missing key or time,
            // a changed key, or a gap of 30 minutes or more lets the check-in be said.
            if (lastKey != null && lastAt != null && lastKey == key)
                return (now - lastAt.Value).TotalMinutes < QuietCheckInMinutes;
            return false;
        }

        /// <summary>What the check in is about: the held symbols, the entries and the profit to the nearest $10.</summary>
        public static string CheckInKey(IEnumerable<string> held, int entries, double profit)
        {
            // Symbols are upper-cased and sorted, so order and case do not change the key. Profit
            // is counted in tens with Math.Round, so 1234 gives 123 and 1236 gives 124, and a key
            // looks like "ABC,XYZ|3|123".
            return string.Join(",", (held ?? Enumerable.Empty<string>())
                    .Where(s => !string.IsNullOrEmpty(s))
                    .Select(s => s.ToUpperInvariant())
                    .OrderBy(s => s))
                + "|" + entries
                + "|" + Math.Round(profit / 10).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Whole dollars: "$1,234", "-$50", or "+$50" when signed.</summary>
        public static string Money(double dollars, bool signed = false)
        {
            // N0 rounds to whole dollars with separators, so 1234.6 gives "$1,235". Unsigned -50
            // gives "-$50", and signed 0 gives "+$0".
            return (signed ? (dollars >= 0 ? "+" : "-") : (dollars < 0 ? "-" : ""))
                + "$" + Math.Abs(dollars).ToString("N0", CultureInfo.InvariantCulture);
        }

        private static string Exit(string symbol, string why, string line)
        {
            // why is the reason text from Exited, compared with exact case.
            switch (why)
            {
                // The three variants here are also what the "stop" patterns in Kinds recognise.
                case "Protective Stop":
                    return Pick(line, new[]
                    {
                        "Stopped out of " + symbol + ". A small loss - that's the plan doing its job.",
                        symbol + " didn't work out, so the stop took us out. Small loss, and we move on.",
                        "We're out of " + symbol + " - the safety net caught it. A little scrape, nothing more."
                    });
                // The three variants here are also what the "trail" patterns in Kinds recognise.
                case "Trailing Stop":
                    return Pick(line, new[]
                    {
                        "Out of " + symbol + " on the trail - it turned, and the trailing stop locked in what it made.",
                        "That's a wrap on " + symbol + " - it ran, it turned, and the trailing stop walked us out.",
                        symbol + " finally turned, so the trailing stop sold it for us."
                    });
                case "Time Decay":
                    return Pick(line, new[]
                    {
                        "Out of " + symbol + " - it went nowhere, so I moved on.",
                        symbol + " was just sitting still, so I closed it and freed up the money."
                    });
                // Any other reason is lowercased into one fixed sentence, with no variants.
                default:
                    return "Out of " + symbol + " - " + why.ToLowerInvariant() + ".";
            }
        }

        /// <summary>The same line always picks the same variant.</summary>
        private static string Pick(string seed, string[] options)
        {
            // The 17 and 31 hash walks the characters, so the choice is fixed for a given text.
            // unchecked lets it wrap, and masking with int.MaxValue keeps the index non-negative.
            var hash = 17;
            var text = seed ?? "";
            foreach (var ch in text)
                hash = unchecked(hash * 31 + ch);
            return options[(hash & int.MaxValue) % options.Length];
        }

        /// <summary>Takes turns through the variants.</summary>
        private static string Say(int turn, string[] options)
        {
            // The mask lets a negative turn still choose a valid index. Turn 4 with three options
            // chooses index 1.
            return options[(turn & int.MaxValue) % options.Length];
        }

        private static string Cap(string s)
        {
            // Only the first character is upper-cased; the rest is left as it is.
            return string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        }

        /// <summary>Lines addressed to the person watching, which the voice leaves alone.</summary>
        public static bool NotForTheListener(string line)
        {
            // Each mark is checked as an ordinal substring, so case must match exactly. One hit
            // anywhere in the line is enough to keep it out of the voice.
            if (string.IsNullOrEmpty(line)) return false;
            foreach (var mark in QuietMarks)
            {
                if (line.IndexOf(mark, StringComparison.Ordinal) >= 0) return true;
            }
            return false;
        }

        private static bool Bookkeeping(string t)
        {
            // These lines fall through every pattern in Call; any line found here is silenced and
            // anything else is spoken verbatim. " = " catches settings dumps, and any line over
            // 160 characters is silenced whatever it says.
            return t.StartsWith("MoneyMachineChartPositionDataList")
                || t.Contains(" entry price updated to ")
                || t.Contains(" exit price updated to ")
                || t.Contains(" price updated to ")
                || t.Contains(" passed over - ")
                || t.EndsWith("Broker Disconnected.")
                || t.EndsWith("Broker Connected.")
                || t.Contains(" entry going out as ")
                || t.Contains(" trail measured from the stop")
                || t.Contains("SmartStopD stop ")
                || t.StartsWith("Skipping ")
                || t.Contains("Last Price is null")
                || t.Contains("Trailing Stop Percent")
                || t.Contains("Trailing Stop set to")
                || t.StartsWith("Started Processing ")
                || t.StartsWith("Finished Processing ")
                || t.StartsWith("Processing ")
                || t.StartsWith("Entry settings as stored")
                || t.Contains("Source:")
                || t.Contains("AccountName:")
                || t.Contains(" = ")
                || t.Length > 160;
        }

        private static string Whole(string number)
        {
            decimal value;
            // Unparsable text comes back as it is. Otherwise "2.500" becomes "2.5" and "0.00"
            // becomes "0".
            if (!decimal.TryParse(number, NumberStyles.Number, CultureInfo.InvariantCulture, out value)) return number;
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        private static string Pct(string number)
        {
            decimal value;
            // Unparsable text gets "%" added as it is. Otherwise one decimal is kept and trailing
            // zeros are dropped, so "5.0" becomes "5%".
            if (!decimal.TryParse(number, NumberStyles.Number, CultureInfo.InvariantCulture, out value)) return number + "%";
            return value.ToString("0.#", CultureInfo.InvariantCulture) + "%";
        }
    }
}
