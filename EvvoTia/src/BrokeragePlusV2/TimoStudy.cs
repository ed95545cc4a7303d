/*
 * Grades a finished trading day by rule, from journal text lines and closed trade rows, and turns
 * the result into findings, a spoken summary and rule-change proposals that wait for approval.
 * Study drops unusable trades, copies and sorts the rest, and sorts the journal by time. Refine
 * then corrects entry times and extended flags from fill and extended lines, and FlipChecks parses
 * the logged flip checks once for all the rules. Each rule method returns at most one Finding. The
 * findings are ranked by Dollars and capped, a whole-day summary is added when fewer than two
 * remain, and Speak assembles the spoken text. KeepsTheDay and Pick choose between two stored
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvvoTia.BrokeragePlusV2
{
    // A day's mistakes, called by the rules rather than by a model and taken to a number: every
    // flip check TImo logged graded against where the stock went (did the flip behind the move
    // work, was staying out right), every stop-out graded against where the stock was after TImo
    // left (noise that came back, or the stops that kept the day small). The findings that carry a
    // rule change say so as a proposal, spoken for the trader to say OK. Nothing here
    // places an order or holds one.
    public static class TimoStudy
    {
        /// <summary>
        /// Speak opens with this sentence only when there is at least one finding; the no-trades
        /// and no-findings paths return other text.
        /// </summary>
        public const string Opening = "I have studied today's trades and learned how to adjust for tomorrow.";

        // A loss that gets the flip / shakeout reading: out and stopped fast.
        public const double QuickStopMinutes = 3;
        // Side switches closer together than this are one change of mind handing it to its opposite.
        public const double WhipsawMinutes = 30;
        /// <summary>
        /// Every proposal needs at least this many qualifying cases: wrong flips, late checks,
        /// comebacks, quick stops or whipsawed switches, depending on the rule.
        /// </summary>
        public const int MinTradesForChange = 2;
        /// <summary>
        /// Caps the ranked findings. TheDay is appended only when fewer than two survive, so a
        /// result never holds more than this many.
        /// </summary>
        public const int MaxFindings = 4;

        // Whether a fresh study should replace the one already held: a live day wins over one
        // that isn't; on the same footing, the same account or at least as many trades keeps it.
        public static bool KeepsTheDay(Result dayStudy, Result result)
        {
            // With nothing held, the fresh study always replaces it.
            if (dayStudy == null) return true;
            // When exactly one of the two is live, the fresh one replaces the held one only if the
            // fresh one is the live one.
            if (result.Live != dayStudy.Live) return result.Live;
            // On equal live status, the same account (compared ignoring case, with null read as
            // empty) always replaces. A different account replaces only with at least as many
            // trades, so a tie goes to the fresh study.
            return String.Equals(dayStudy.Account ?? "", result.Account ?? "",
                StringComparison.OrdinalIgnoreCase) || result.TradeCount >= dayStudy.TradeCount;
        }

        /// <summary>
        /// Returns dayStudy only when it is live and own is not live. Otherwise own wins, and
        /// dayStudy is used only when own is null. Example: own not live and dayStudy live gives
        /// dayStudy; both live gives own.
        /// </summary>
        public static Result Pick(Result own, Result dayStudy)
        {
            return dayStudy != null && dayStudy.Live && !(own != null && own.Live) ? dayStudy : own ?? dayStudy;
        }


        /// <summary>
        /// Strips at most one speaker prefix. The match is ordinal and case-sensitive, which is why
        /// several capitalisations are listed, and the first prefix that matches in list order is
        /// removed. Null gives an empty string.
        /// </summary>
        static string Bare(string text)
        {
            var line = (text ?? "").Trim();
            foreach (var speaker in new[] { "TIGmo journal:", "TIGmo says:", "TIGMO journal:", "TIGMO says:",
                    "TImo journal:", "TImo says:" })
                if (line.StartsWith(speaker, StringComparison.Ordinal))
                    return line.Substring(speaker.Length).Trim();
            return line;
        }

        // TIGmo's journal lines for a day and an account ("HH:mm:ss.fff, source, account: text").
        // The files arrive already filtered by date; the account can't be, so it's matched here.
        public static List<Line> ReadJournal(IEnumerable<string> raw, DateTime day, string account)
        {
            // Lines that don't fit the log pattern, or whose account differs, are skipped
            // silently. A null account matches no line.
            var found = new List<Line>();
            foreach (var text in raw ?? Enumerable.Empty<string>())
            {
                // Group 5 is the account, read up to the first colon, and group 6 is the rest of
                // the line. The source field between the commas may not itself contain a comma.
                var m = LogLine.Match(text ?? "");
                if (!m.Success || !Same(m.Groups[5].Value.Trim(), account)) continue;
                // The line carries only a time of day, so its parts are added onto the study day's
                // midnight. Example: "09:31:05.250" on the given day becomes that day at
                // 09:31:05.250.
                DateTime at = day.Date
                    .AddHours(Int32.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture))
                    .AddMinutes(Int32.Parse(m.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture))
                    .AddSeconds(Int32.Parse(m.Groups[3].Value, System.Globalization.CultureInfo.InvariantCulture))
                    .AddMilliseconds(Int32.Parse(m.Groups[4].Value, System.Globalization.CultureInfo.InvariantCulture));
                found.Add(new Line { At = at, Text = m.Groups[6].Value });
            }
            return found;
        }

        // Every flip check TImo logged, read back into what it said and what the stock did after.
        public static List<FlipCheck> FlipChecks(IEnumerable<Line> journal)
        {
            // The journal order is kept, so the checks come out in the order of the lines given.
            var checks = new List<FlipCheck>();
            foreach (var logged in journal ?? Enumerable.Empty<Line>())
            {
                if (logged == null) continue;
                var line = Bare(logged.Text);
                // The flipped form is tried first, and the continue below stops a line from also
                // being read as a no-flip check.
                var flip = FlipChecked.Match(line);
                if (flip.Success)
                {
                    // Signed dollars for the flip: "behind $120" gives -120 and "ahead $45" gives
                    // 45. The "about even" form leaves group 4 unmatched, which gives 0.
                    double ahead = flip.Groups[4].Success
                        ? Num(flip.Groups[5].Value) * ("behind" == flip.Groups[4].Value ? -1 : 1) : 0;
                    checks.Add(new FlipCheck
                    {
                        At = logged.At, Symbol = flip.Groups[1].Value, Flipped = true,
                        Price = Num(flip.Groups[2].Value), Now = Num(flip.Groups[3].Value), Made = ahead,
                        Verdict = ahead >= 0.5 ? Verdict.Right : ahead <= -0.5 ? Verdict.Wrong : Verdict.Even
                    });
                    continue;
                }
                // A no-flip check keeps Made at 0. "back above" becomes Shakeout, "between"
                // becomes Unclear, and "below the flip price" falls through to Late.
                var plain = NoFlipChecked.Match(line);
                if (plain.Success)
                    checks.Add(new FlipCheck
                    {
                        At = logged.At, Symbol = plain.Groups[1].Value, Flipped = false,
                        Price = Num(plain.Groups[2].Value), Now = Num(plain.Groups[3].Value),
                        Verdict = "back above" == plain.Groups[4].Value ? Verdict.Shakeout
                            : "between" == plain.Groups[4].Value ? Verdict.Unclear : Verdict.Late
                    });
            }
            return checks;
        }

        // Side switches, from the narration, in time order, each with the side it switched to.
        public static List<Switch> Switches(IEnumerable<Line> journal)
        {
            return (journal ?? Enumerable.Empty<Line>())
                .Where(l => l != null && (Bare(l.Text).IndexOf("I'm switching sides", StringComparison.Ordinal) >= 0
                    || Bare(l.Text).IndexOf(TimoTide.SwitchTo(false), StringComparison.Ordinal) >= 0))
                .Select(l => new Switch
                {
                    At = l.At,
                    ToShort = Bare(l.Text).IndexOf(TimoTide.SwitchTo(true), StringComparison.Ordinal) >= 0
                        || Bare(l.Text).IndexOf("short the gainers", StringComparison.Ordinal) >= 0
                })
                .OrderBy(s => s.At).ToList();
        }

        // The whole day. Deterministic: same records, same day.
        public static Result Study(Inputs input)
        {
            // A null input becomes empty inputs, which takes the no-trades path below.
            input = input ?? new Inputs();
            // Time order matters downstream: Refine keeps the first fill line per trade, and the
            // switch windows depend on it.
            var journal = (input.Journal ?? new List<Line>()).Where(l => l != null).OrderBy(l => l.At).ToList();
            // Rows without a symbol, an exit time or a positive entry are dropped and not counted
            // anywhere. The survivors are copied so that Refine's edits to In and Extended never
            // reach the caller's rows.
            var trades = (input.Trades ?? new List<Trade>())
                .Where(t => t != null && !String.IsNullOrEmpty(t.Symbol) && t.Out.HasValue && t.Entry > 0)
                .Select(t => t.Copy()).OrderBy(t => t.In).ToList();
            // Must run before the rules, because QuickStops reads Extended and the refined In, and
            // the shakeout matching and switch windows use In.
            Refine(trades, journal);

            // Live is not set here and stays false; Net is rounded to cents over the kept trades
            // only.
            var result = new Result
            {
                Day = input.Day.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
                Account = input.Account, StudiedAt = input.End,
                TradeCount = trades.Count, Net = Math.Round(trades.Sum(t => t.Profit), 2)
            };
            // With no trades the findings list stays empty and only this fixed sentence is spoken.
            if (trades.Count == 0)
            {
                result.Spoken = "No trades today, so there was nothing to study. I'll be ready tomorrow.";
                return result;
            }

            // Parsed once and shared by Flips, Shakeouts, StopsThatSaved and QuickStops, the last
            // three through CameBack.
            var checks = FlipChecks(journal);
            var found = new List<Finding>();
            // Each rule returns null when it has nothing to say, and Add drops those nulls.
            Add(found, Flips(trades, checks));
            Add(found, Shakeouts(trades, checks, journal));
            Add(found, StopsThatSaved(trades, checks));
            Add(found, QuickStops(trades, checks));
            Add(found, SideSwitches(trades, Switches(journal), input.Tape, input.End));
            Add(found, NewRules(trades));

            // The sort is stable, so findings with equal Dollars keep the order the rules ran in.
            // Example: five findings worth 300, 120, 120, 80 and 10 keep the first four.
            result.Findings = found.OrderByDescending(f => f.Dollars).Take(MaxFindings).ToList();
            // TheDay is appended after the ranking, so it always comes last, whatever its Dollars.
            if (result.Findings.Count < 2) Add(result.Findings, TheDay(trades));
            result.Spoken = Speak(result);
            return result;
        }

        static void Add(List<Finding> found, Finding f) { if (f != null) found.Add(f); }

        // TIGmo's fill lines refine the trades a closing audit approximated - the fill time is
        // TImo's own, and an extended note TImo wrote carries its calls.
        static void Refine(List<Trade> trades, List<Line> journal)
        {
            // Tracks trades already refined, so only the earliest matching fill line moves a
            // trade's entry time.
            var refined = new HashSet<Trade>();
            foreach (var logged in journal)
            {
                var line = Bare(logged.Text);
                var fill = FilledLine.Match(line);
                if (fill.Success)
                {
                    // A fill matches a trade on symbol (ignoring case), on a line time inside the
                    // trade's [In, Out] window, and on side. The expression groups as ("Short" ==
                    // side) == x.Short. Trades are in entry order, so the earliest candidate wins.
                    var trade = trades.FirstOrDefault(x => Same(x.Symbol, fill.Groups[1].Value)
                        && logged.At >= x.In && logged.At <= x.Out.Value
                        && "Short" == fill.Groups[2].Value == x.Short);
                    // The entry moves forward to the logged fill time, which lies inside the
                    // original window.
                    if (trade != null && refined.Add(trade)) trade.In = logged.At;
                    continue;
                }
                // Every trade in the symbol whose entry falls from one minute before the call to
                // fifteen minutes after it is marked extended. Trades already marked are skipped.
                // Nothing here sets false, so unmarked trades stay null and QuickStops reads them
                // as not extended.
                var extended = ExtendedCall.Match(line);
                if (extended.Success)
                    foreach (var trade in trades.Where(x => !x.Extended.HasValue
                        && Same(x.Symbol, extended.Groups[1].Value)
                        && logged.At <= x.In.AddMinutes(1) && logged.At >= x.In.AddMinutes(-15)))
                        trade.Extended = true;
            }
        }

        // ---- the rules ----

        static bool Stopped(Trade t)
        {
            // A stop-out is a loss whose reason mentions "stop" in any case. A trade with exactly
            // zero profit is never a stop-out.
            return t.Profit < 0 && (t.Why ?? "").IndexOf("stop", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // Did the stock come back past entry right after TImo left? The stop-out's own check when
        // it made one, else the stock's own last word.
        static bool CameBack(Trade t, List<FlipCheck> checks)
        {
            // The first flip check on the same symbol at or after the exit, if any.
            var check = CheckFor(t, checks);
            // A no-flip check decides the question alone, and only its Shakeout verdict counts as
            // came back.
            if (check != null && !check.Flipped) return Verdict.Shakeout == check.Verdict;
            // Otherwise, including after a flipped check, the later price decides: a long came
            // back if Last is above entry, a short if below. Example: long entry 10.00 and Last
            // 10.20 gives true. A missing or non-positive Last gives false.
            return t.Last.HasValue && t.Last.Value > 0
                && (t.Short ? t.Last.Value < t.Entry : t.Last.Value > t.Entry);
        }

        static FlipCheck CheckFor(Trade t, List<FlipCheck> checks)
        {
            // Relies on Out being set, which Study's filter guarantees.
            return checks.Where(c => Same(c.Symbol, t.Symbol) && c.At >= t.Out.Value)
                .OrderBy(c => c.At).FirstOrDefault();
        }

        static Finding Flips(List<Trade> trades, List<FlipCheck> checks)
        {
            // With no logged checks there is no finding at all, even if trades were stopped.
            if (checks.Count == 0) return null;
            var made = checks.Where(c => c.Flipped).ToList();
            var right = made.Where(c => c.Verdict == Verdict.Right).ToList();
            var wrong = made.Where(c => Verdict.Wrong == c.Verdict).ToList();
            var shakenOut = checks.Where(c => Verdict.Shakeout == c.Verdict).ToList();
            var late = checks.Where(c => Verdict.Late == c.Verdict).ToList();
            // Net dollars across flipped checks only; right and wrong flips offset each other
            // here.
            double netMade = made.Sum(c => c.Made);

            // Late means it fell past the flip price without the new low - so what did staying
            // out give back? Half size of the long that was stopped, from the flip price down.
            double lost = 0;
            // Each late check is charged against the most recent long in that symbol that exited
            // at or before the check.
            foreach (var check in late)
            {
                // Only longs are considered, and short trades are ignored, for this estimate.
                var trade = trades.Where(x => Same(x.Symbol, check.Symbol) && !x.Short && x.Out <= check.At)
                    .OrderByDescending(x => x.Out).FirstOrDefault();
                // Half the shares, rounded down, times how far the price sat below
                // TimoTide.FlipPrice's value, never negative. Example: flip price 9.50, now 9.20
                // and 101 shares gives 50 × 0.30 = 15.
                if (trade != null && trade.Exit.HasValue)
                    lost += Math.Max(0, (TimoTide.FlipPrice(trade.Entry, trade.Exit.Value) - check.Now)
                        * Math.Floor(trade.Shares * 0.5));
            }

            // A large loss and a large gain rank alike, because the net is taken as an absolute
            // value. The trade labels list every check, not only the flips.
            var found = new Finding
            {
                Kind = "flips", Title = "Flip or not",
                Dollars = Math.Abs(netMade) + lost,
                Trades = checks.Select(c => c.Symbol + " " + Clock(c.At)).ToList()
            };
            var text = new List<string>();
            if (made.Count > 0)
                text.Add(Count(made.Count, "flip", null) + ": " + right.Count + " right, " + wrong.Count
                    + " wrong, " + Money(netMade, true) + " together (" + String.Join(", ",
                    made.Select(c => c.Symbol + " " + Money(c.Made, true))) + ").");
            if (shakenOut.Count > 0)
                text.Add("Not flipping was right on " + Names(shakenOut) + " - back past my entry.");
            if (late.Count > 0)
                text.Add(Names(late) + " fell past the flip price without the confirmed new low"
                    + (lost >= 1 ? " - about " + Money(lost) + " at half size" : "") + ".");
            int indecisive = checks.Count(c => Verdict.Unclear == c.Verdict || Verdict.Even == c.Verdict);
            if (indecisive > 0) text.Add(indecisive + " no clear call.");
            // Right calls are Right flips plus Shakeout non-flips. Example: 2 right, 1 shakeout
            // and 5 checks reads "3 of 5 calls right."
            int calls = right.Count + shakenOut.Count;
            text.Add(calls + " of " + checks.Count + " calls right.");
            found.Text = String.Join(" ", text);

            var spoken = new List<string>();
            if (right.Count > 0) spoken.Add("I flipped " + Names(right) + " short and "
                + (1 == right.Count ? "it" : "they") + " paid " + Money(right.Sum(c => c.Made)) + " - the right call");
            if (wrong.Count > 0) spoken.Add((right.Count > 0 ? "but " : "I flipped ") + Names(wrong)
                + " short and gave back " + Money(-wrong.Sum(c => c.Made)) + " - staying out would have been better");
            if (shakenOut.Count > 0) spoken.Add("I didn't flip " + Names(shakenOut) + ", and "
                + (1 == shakenOut.Count ? "it" : "they")
                + " came right back past my entry, so staying out was right");
            if (late.Count > 0) spoken.Add(Names(late) + " did fall past my flip price, but never gave me "
                + "the confirmed new low, so I stayed out");
            found.Spoken = spoken.Count > 0 ? "On the flips: " + String.Join("; ", spoken) + "."
                : "On the flips: no clear call either way today.";

            // The proposal: turn the flip off when the wrong flips lost money together, else
            // drop the new-low confirmation when the late ones outnumber the shakeouts.
            if (wrong.Count >= MinTradesForChange && netMade < 0)
                found.Change = new Change
                {
                    Rule = "The confirmed flip", From = "on", To = "off",
                    Dollars = Math.Round(-netMade, 2), Why = Names(wrong) + " were flipped and lost "
                        + Money(-netMade) + " together."
                };
            else if (late.Count >= MinTradesForChange && late.Count > shakenOut.Count && lost >= 1)
                found.Change = new Change
                {
                    Rule = "Flip confirmation", From = "a new low", To = "the flip price alone",
                    Dollars = Math.Round(lost, 2), Why = Names(late)
                        + " fell past the flip price without a new low; at half size that was about " + Money(lost) + "."
                };
            return found;
        }

        static Finding Shakeouts(List<Trade> trades, List<FlipCheck> checks, List<Line> journal)
        {
            // Every stop-out is collected here so the text can count those that kept going.
            var stopped = trades.Where(Stopped).ToList();
            var shaken = stopped.Where(t => CameBack(t, checks)).ToList();
            if (shaken.Count == 0) return null;

            // The stop losses, as a positive amount.
            double lost = -shaken.Sum(t => t.Profit);
            // Signed move from entry to the later price, times shares. Example: a long of 100
            // shares, entry 5.00 and Last 5.40 gives 40. It can come out negative when a Shakeout
            // check judged the trade, so Dollars uses only its positive part.
            double upside = shaken.Where(t => t.Last.HasValue && t.Last.Value > 0)
                .Sum(t => (t.Short ? t.Entry - t.Last.Value : t.Last.Value - t.Entry) * t.Shares);

            // When TImo went back in on the comeback - its own logged call, matched to the entry fill it names.
            var recommitted = new List<Trade>();
            // A re-entry is the earliest trade in the named symbol that entered from 5 seconds
            // before the call to 3 minutes after it. It need not be one of the shaken trades, and
            // each trade counts once.
            foreach (var logged in journal)
            {
                var m = ShakeoutCall.Match(Bare(logged.Text));
                if (!m.Success) continue;
                var trade = trades.Where(x => Same(x.Symbol, m.Groups[1].Value)
                    && x.In >= logged.At.AddSeconds(-5) && x.In <= logged.At.AddMinutes(3))
                    .OrderBy(x => x.In).FirstOrDefault();
                if (trade != null && !recommitted.Contains(trade)) recommitted.Add(trade);
            }
            double netBack = recommitted.Sum(t => t.Profit);

            var found = new Finding
            {
                Kind = "shakeouts", Title = "Shakeouts that came back", Dollars = lost + Math.Max(0, upside),
                Trades = shaken.Select(Label).Concat(recommitted.Select(t => Label(t) + " (back in)")).ToList()
            };
            // "other stops" is stop-outs that did not come back; the plural depends on that
            // difference.
            found.Text = Count(shaken.Count, "stop") + " shook me out and came back past the entry ("
                + String.Join(", ", shaken.Select(t => t.Symbol + " " + Money(t.Profit, true))) + "): "
                + Money(lost) + " lost on the stops"
                + (Math.Abs(upside) >= 1 ? "; holding would show " + Money(upside, true) + " now" : "") + "."
                + (recommitted.Count > 0 ? " Back in on " + Count(recommitted.Count, "comeback")
                    + ": " + Money(netBack, true) + "." : "")
                + " " + (stopped.Count - shaken.Count) + " other stop" + (1 == stopped.Count - shaken.Count ? "" : "s")
                + " kept going against me.";
            found.Spoken = "The stops were noise on " + NamesOf(shaken) + ": " + (1 == shaken.Count ? "it" : "they") + " took "
                + Money(lost) + " from me and then went right back past my entry"
                + (upside >= 1 ? " - holding would be up " + Money(upside) + " now" : "") + "."
                + (recommitted.Count > 0 ? " Going back in on the comeback " + (netBack >= 0.5
                    ? "made " + Money(netBack) : netBack <= -0.5 ? "lost " + Money(-netBack) : "came out about even") + "." : "");

            // Half size on names I've already been wrong on: the comebacks above, at full size.
            if (recommitted.Count >= MinTradesForChange && netBack >= 1)
                found.Change = new Change
                {
                    Rule = "Comeback after a shakeout", From = "half size", To = "full size",
                    Dollars = Math.Round(netBack, 2), Why = "The comebacks on " + NamesOf(recommitted)
                        + " made " + Money(netBack) + " at half size; full size doubles that."
                };
            return found;
        }

        static Finding StopsThatSaved(List<Trade> trades, List<FlipCheck> checks)
        {
            // Stop-outs that did not come back and have both an exit and a positive later price.
            // Saved is the further adverse move from exit to Last, times shares. Example: a long
            // of 200 shares exited at 8.00 with Last 7.50 saves 100. Moves under a dollar are
            // dropped.
            var kept = trades.Where(t => Stopped(t) && !CameBack(t, checks) && t.Exit.HasValue
                    && t.Last.HasValue && t.Last.Value > 0)
                .Select(t => new { Trade = t, Saved = (t.Short ? t.Last.Value - t.Exit.Value
                    : t.Exit.Value - t.Last.Value) * t.Shares })
                .Where(x => x.Saved >= 1).OrderByDescending(x => x.Saved).ToList();
            if (kept.Count == 0) return null;

            double saved = kept.Sum(x => x.Saved);
            var names = kept.Select(x => x.Trade).ToList();
            // All longs read "kept falling", all shorts "kept rising", and a mix uses the neutral
            // wording.
            string ran = names.All(t => !t.Short) ? "kept falling" : names.All(t => t.Short)
                ? "kept rising" : "kept going against me";
            return new Finding
            {
                Kind = "stops-saved", Title = "Stops that saved us", Dollars = saved,
                Trades = names.Select(Label).ToList(),
                Text = Count(kept.Count, "stop") + " got me out of a stock that " + ran + " ("
                    + String.Join(", ", kept.Select(x => x.Trade.Symbol + " " + Money(x.Saved) + " more")) + "): "
                    + Money(saved) + " saved by being out.",
                Spoken = "My stops earned their keep on " + NamesOf(names) + ": " + (1 == names.Count ? "it " : "they ")
                    + ran + " after I got out, and being out saved about " + Money(saved) + "."
            };
        }

        static Finding QuickStops(List<Trade> trades, List<FlipCheck> checks)
        {
            // Only trades Refine marked extended; null counts as not extended.
            var extended = trades.Where(t => t.Extended.GetValueOrDefault()).ToList();
            // Out minus the refined In, inclusive of QuickStopMinutes.
            var quick = extended.Where(t => Stopped(t) && (t.Out.Value - t.In).TotalMinutes <= QuickStopMinutes).ToList();
            if (quick.Count == 0) return null;

            double lost = -quick.Sum(t => t.Profit);
            var shaken = quick.Where(t => CameBack(t, checks)).ToList();
            // The net over every extended trade, including winners and slower stops, backs the
            // proposal.
            double net = extended.Sum(t => t.Profit);

            var found = new Finding
            {
                Kind = "quick-stops", Title = "Quick stops on extended names", Dollars = lost,
                Trades = quick.Select(Label).ToList()
            };
            found.Text = Count(quick.Count, "extended name") + " stopped me out within " + Whole(QuickStopMinutes)
                + " minutes of the fill (" + String.Join(", ", quick.Select(t => t.Symbol + " " + Money(t.Profit, true)
                + " in " + Minutes(t))) + "): " + Money(lost) + " lost; " + shaken.Count + " came back, "
                + (quick.Count - shaken.Count) + " kept going. All " + Count(extended.Count, "extended trade")
                + " today: " + Money(net, true) + ".";
            found.Spoken = NamesOf(quick) + (1 == quick.Count ? " was" : " were") + " extended, and the stop took me out within a couple of minutes"
                + (1 == quick.Count ? "" : " each") + " - " + Money(lost) + " gone before the trade had a chance"
                + (shaken.Count > 0 && shaken.Count < quick.Count ? "; " + NamesOf(shaken) + " came back, the rest didn't"
                    : shaken.Count == quick.Count && quick.Count > 1 ? ", and every one of them came back" : "") + ".";

            // Dollars is half the net loss, since quarter size halves it: an extended net of -300
            // proposes 150.
            if (quick.Count >= MinTradesForChange && net <= -1)
                found.Change = new Change
                {
                    Rule = "Size on extended names", From = "half size", To = "quarter size",
                    Dollars = Math.Round(-net / 2, 2),
                    Why = "Extended names lost " + Money(-net) + " today, winners included (" + NamesOf(extended)
                        + "); quarter size halves that."
                };
            return found;
        }

        static Finding SideSwitches(List<Trade> trades, List<Switch> switches, List<KeyValuePair<DateTime, double>> tape, DateTime end)
        {
            if (switches.Count == 0) return null;
            // Without a study end, the last exit among the trades closes the final window.
            if (end == default(DateTime)) end = trades.Max(t => t.Out.Value);
            // TapeChange searches by key, so the readings are sorted first.
            var curve = (tape ?? new List<KeyValuePair<DateTime, double>>()).OrderBy(s => s.Key).ToList();
            var lines = new List<string>();
            var labels = new List<string>();
            int worked = 0, didNot = 0;
            double costOfWhipsaw = 0;
            var whipsawed = new List<string>();
            double swung = 0;

            for (int i = 0; i < switches.Count; i++)
            {
                var switched = switches[i];
                // Each switch owns the time until the next switch, or until the end for the last
                // one.
                DateTime until = i + 1 < switches.Count ? switches[i + 1].At : end;
                // Trades are assigned by entry time, so a trade entered before a switch counts in
                // the earlier window even if it exits later.
                var made = trades.Where(t => t.In >= switched.At && t.In < until).ToList();
                // The equity curve's change is preferred, and the window's trade profits are used
                // only when the curve can't answer.
                double net = TapeChange(curve, switched.At, until) ?? made.Sum(t => t.Profit);
                // Dollars adds absolute window results, so a gain and a loss both raise the
                // finding's rank.
                swung += Math.Abs(net);
                string label = Clock(switched.At) + " to " + (switched.ToShort ? "short" : "long");
                labels.Add(label);
                lines.Add(label + ": " + Money(net, true)
                    + (made.Count > 0 ? " (" + String.Join(", ", made.OrderByDescending(t => Math.Abs(t.Profit))
                        .Take(3).Select(t => t.Symbol + " " + Money(t.Profit, true))) + ")" : ""));
                // Windows within a dollar of even count as neither worked nor failed.
                if (net >= 1) worked++; else if (net <= -1) didNot++;
                if (i > 0)
                {
                    // Example: switches at 10:00 and 10:20 with the 10:20 window losing 150 adds
                    // 150 to the whipsaw cost. A 10:40 switch after 10:00 would not count.
                    var gap = switched.At - switches[i - 1].At;
                    if (gap.TotalMinutes <= WhipsawMinutes && net <= -1)
                    {
                        costOfWhipsaw += -net;
                        whipsawed.Add(label);
                    }
                }
            }
            var found = new Finding
            {
                Kind = "switches", Title = "Side switches", Dollars = swung,
                Trades = labels,
                Text = Count(switches.Count, "side switch", "side switches") + ": " + worked + " worked, " + didNot
                    + " didn't. " + String.Join("; ", lines) + "."
            };
            if (1 == switches.Count)
                found.Spoken = "I switched " + (switches[0].ToShort ? "short" : "long") + " at " + Clock(switches[0].At)
                    + ", and " + (worked > 0 ? "it worked" : didNot > 0 ? "it didn't pay" : "it came out about even") + ".";
            else
                found.Spoken = "I switched sides " + switches.Count + " times; " + (worked > 0
                    ? worked + " of them worked" : "none of them paid") + (didNot > 0 && worked > 0 ? " and " + didNot + " didn't" : "") + ".";

            // Needs at least two whipsawed switches costing a dollar or more together.
            if (whipsawed.Count >= MinTradesForChange && costOfWhipsaw >= 1)
                found.Change = new Change
                {
                    Rule = "Time on a side before switching back", From = "no minimum",
                    To = Whole(WhipsawMinutes) + " minutes", Dollars = Math.Round(costOfWhipsaw, 2),
                    Why = "The switches within " + Whole(WhipsawMinutes) + " minutes of the one before ("
                        + String.Join(", ", whipsawed) + ") lost " + Money(costOfWhipsaw) + " while they lasted."
                };
            return found;
        }

        // What the studied day's equity did over a window: the curve's reading at or just
        // before the window's start, to the last at or before its end. A window the curve doesn't
        // cover gives no answer rather than a nought, and the caller falls back to the trades.
        static double? TapeChange(List<KeyValuePair<DateTime, double>> curve, DateTime from, DateTime to)
        {
            // Needs at least two readings, and a start inside the curve's span. A window ending
            // after the last reading still answers, using that last reading.
            if (curve.Count < 2 || curve[0].Key > from || curve[curve.Count - 1].Key < from) return null;
            // Example: readings 10:00 1000, 10:30 1100 and 11:00 1050, with a window from 10:10 to
            // 10:45, give 1100 - 1000 = 100.
            double at = curve.Last(s => s.Key <= from).Value;
            return curve.LastOrDefault(s => s.Key <= to).Value - at;
        }

        static Finding NewRules(List<Trade> trades)
        {
            // No finding when the replay is null, or when it reports nothing skipped and no switch
            // time. Its Dollars is the absolute gap between the replayed and actual results, and
            // its trade list stays empty.
            var replay = CalrarelNewRules.Run(trades);
            if (replay == null || replay.Skipped == 0 && !replay.SwitchAt.HasValue) return null;
            return new Finding
            {
                Kind = "newrules", Title = "Today, with the new rules",
                Dollars = Math.Abs(replay.WithRules - replay.Actual),
                Text = CalrarelNewRules.Text(replay), Spoken = CalrarelNewRules.Spoken(replay)
            };
        }

        static Finding TheDay(List<Trade> trades)
        {
            double net = trades.Sum(t => t.Profit);
            // On ties the earliest-entered trade wins, since the ordering is stable over trades
            // sorted by entry.
            var best = trades.OrderByDescending(t => t.Profit).First();
            var worst = trades.OrderBy(t => t.Profit).First();
            // Trades within a dollar of even are counted as neither won nor lost.
            int won = trades.Count(t => t.Profit >= 1), lost = trades.Count(t => t.Profit <= -1);
            var found = new Finding
            {
                Kind = "day", Title = "The day", Dollars = Math.Abs(net),
                Trades = new[] { best, worst }.Distinct().Select(Label).ToList(),
                Text = Count(trades.Count, "trade") + ": " + won + " won, " + lost + " lost, " + Money(net, true)
                    + ". Best " + best.Symbol + " " + Money(best.Profit, true)
                    + ((object)worst != best ? ", worst " + worst.Symbol + " " + Money(worst.Profit, true) : "") + "."
            };
            found.Spoken = "Overall, " + Count(trades.Count, "trade") + " and " + (net >= 1 ? "up " + Money(net) : net <= -1 ? "down " + Money(-net) : "about even")
                + (best.Profit >= 1 ? "; " + best.Symbol + " did the most for us" : "")
                + ((object)worst != best && worst.Profit <= -1 ? ", and " + worst.Symbol + " hurt the most" : "") + ".";
            return found;
        }

        // The spoken piece: the opening line, the findings, and the one ask.
        public static string Speak(Result r)
        {
            if (r == null) return null;
            // Without findings, the stored sentence is returned, or a fixed one when none was
            // stored.
            if (r.TradeCount == 0 || r.Findings == null || r.Findings.Count == 0)
                return r.Spoken ?? "No trades today, so there was nothing to study. I'll be ready tomorrow.";
            var speech = new System.Text.StringBuilder(Opening);
            // Example: four findings get First, Next, Then and And last; two get First and And
            // last; one gets First.
            string[] after = { "First. ", "Next. ", "Then. ", "And last. " };
            for (int i = 0; i < r.Findings.Count; i++)
            {
                // Falls back to the written text when a finding has no spoken line.
                string line = r.Findings[i].Spoken ?? r.Findings[i].Text;
                speech.Append(' ').Append(i == r.Findings.Count - 1 && i > 0 ? after[3] : after[Math.Min(i, 2)]).Append(line);
            }
            // Changes are voiced in finding order, joined by "; and".
            var changes = r.Findings.Where(f => f.Change != null).Select(f => f.Change).ToList();
            if (changes.Count == 0)
                speech.Append(" No rule changes from today - the numbers don't back one yet. I'll keep watching.");
            else
            {
                speech.Append(" So for tomorrow, I'd like to ");
                speech.Append(String.Join("; and ", changes.Select(c => "take " + c.Rule.ToLowerInvariant()
                    + " from " + c.From + " to " + c.To + " - on today's trades that's worth about " + Money(c.Dollars))));
                // Every proposal stays a request; nothing here applies it.
                speech.Append(". I won't change anything until you say OK.");
            }
            return speech.ToString();
        }

        /// <summary>
        /// Symbols and accounts are compared ordinally, ignoring case.
        /// </summary>
        static bool Same(string a, string b) { return String.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
        /// <summary>
        /// Commas are removed before parsing, so "1,234.50" gives 1234.5; anything unparsable gives
        /// 0.
        /// </summary>
        static double Num(string s)
        {
            double v;
            return Double.TryParse((s ?? "").Replace(",", ""), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out v) ? v : 0;
        }
        static string Label(Trade t) { return t.Symbol + " " + Clock(t.In); }
        /// <summary>
        /// Twelve-hour clock in invariant culture, for example "9:31 AM".
        /// </summary>
        static string Clock(DateTime t) { return t.ToString("h:mm tt", System.Globalization.CultureInfo.InvariantCulture); }
        /// <summary>
        /// Example: 2.4 minutes reads "2.4 min", 2.0 reads "2 min", and 0.6 reads "under a minute".
        /// </summary>
        static string Minutes(Trade t)
        {
            double m = (t.Out.Value - t.In).TotalMinutes;
            return m < 1 ? "under a minute" : m.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " min";
        }
        static string Whole(double v) { return v.ToString("0", System.Globalization.CultureInfo.InvariantCulture); }
        static string Money(double v, bool signed = false) { return TimoCalls.Money(v, signed); }
        /// <summary>
        /// Adds "s" unless a plural is given; zero also takes the plural, as in "0 stops".
        /// </summary>
        static string Count(int n, string one, string many = null) { return n + " " + (1 == n ? one : (many ?? one + "s")); }
        static string Names(IEnumerable<FlipCheck> checks)
        {
            // Symbols are de-duplicated ignoring case, keeping the first spelling.
            return Join(checks.Select(c => c.Symbol).Distinct(StringComparer.OrdinalIgnoreCase).ToList());
        }
        static string NamesOf(IEnumerable<Trade> trades)
        {
            return Join(trades.Select(t => t.Symbol).Distinct(StringComparer.OrdinalIgnoreCase).ToList());
        }
        static string Join(IList<string> items)
        {
            // Example: three names give "A, B and C", one gives "A", and none gives an empty
            // string.
            return items.Count > 1 ? String.Join(", ", items.Take(items.Count - 1)) + " and " + items[items.Count - 1] : String.Join("", items);
        }

        /// <summary>
        /// Groups: 1 symbol, 2 flip price, 3 current price, 4 "ahead" or "behind", 5 the amount.
        /// The "about even" form leaves 4 and 5 unmatched.
        /// </summary>
        static readonly Regex FlipChecked = new Regex(
            @"^Flip check: (\S+) short from \$([\d.,]+), now \$([\d.,]+) - (?:the flip is (ahead|behind) \$([\d.,]+)|about even)",
            RegexOptions.Compiled);
        /// <summary>
        /// Groups: 1 symbol, 2 stop price, 3 current price, 4 which of the three positions relative
        /// to the flip price.
        /// </summary>
        static readonly Regex NoFlipChecked = new Regex(
            @"^Flip check: (\S+) (?:didn't flip|hasn't flipped) \(stopped at \$([\d.,]+)\); now \$([\d.,]+), (back above|below the flip price|between)",
            RegexOptions.Compiled);
        /// <summary>
        /// Group 2 is the side used for matching; the price in group 3 is not read here.
        /// </summary>
        static readonly Regex FilledLine = new Regex(@"^(\S+) filled: (Long|Short) [\d,.]+ share\(s\) at ([\d.]+)",
            RegexOptions.Compiled);
        /// <summary>
        /// Only a whole-number percentage matches.
        /// </summary>
        static readonly Regex ExtendedCall = new Regex(@"^(\S+) is (?:up|down) \d+% today - extended",
            RegexOptions.Compiled);
        static readonly Regex ShakeoutCall = new Regex(@"^(\S+) shook me out and came right back",
            RegexOptions.Compiled);
        /// <summary>
        /// Groups 1 to 4 are the time parts, 5 the account (no colon allowed) and 6 the text. The
        /// source field may not contain a comma.
        /// </summary>
        static readonly Regex LogLine = new Regex(
            @"^(\d{2}):(\d{2}):(\d{2})\.(\d{3}), [^,]+, ([^:]+): (.*)$", RegexOptions.Compiled);

        /// <summary>
        /// One closed trade as the study sees it; Study works only on copies.
        /// </summary>
        public sealed class Trade
        {
            public string Symbol;
            public bool Short;
            public double Shares;
            public double Entry;
            public double? Exit;
            /// <summary>
            /// Refine may move In; Out must be set for a row to be studied.
            /// </summary>
            public DateTime In; public DateTime? Out;
            public double Profit;
            /// <summary>
            /// Free text, searched for "stop" to find stop-outs.
            /// </summary>
            public string Why;
            public bool? Extended;
            public double? RangePlace;
            /// <summary>
            /// A later price of the stock, read by CameBack, the shakeout upside and
            /// StopsThatSaved; zero or missing disables those checks.
            /// </summary>
            public double? Last;
            // A copy the study can refine - an audited ledger row must not change.
            internal Trade Copy() { return (Trade)MemberwiseClone(); }
        }
        public sealed class Line { public DateTime At; public string Text; }
        /// <summary>
        /// End is the study time and closes the last switch window; Tape holds equity readings
        /// keyed by time.
        /// </summary>
        public sealed class Inputs
        {
            public DateTime Day;
            public string Account;
            public DateTime End;
            public List<Trade> Trades = new List<Trade>();
            public List<Line> Journal = new List<Line>();
            public List<KeyValuePair<DateTime, double>> Tape = new List<KeyValuePair<DateTime, double>>();
        }
        /// <summary>
        /// A proposed rule change; Dollars is what today's trades say it is worth.
        /// </summary>
        public sealed class Change
        {
            public string Rule;
            public string From, To;
            public double Dollars;
            public string Why;
            public bool Applied;
            // Every change starts as a proposal, not applied until the trader says OK.
            public string Status = "Waiting for your OK - not applied.";
        }
        /// <summary>
        /// Dollars ranks findings against each other and is never shown in the text.
        /// </summary>
        public sealed class Finding
        {
            public string Kind;
            public string Title;
            public string Text;
            public string Spoken;
            public double Dollars;
            public Change Change;
            public List<string> Trades = new List<string>();
        }
        /// <summary>
        /// Day is formatted "yyyy-MM-dd"; Live and Account feed KeepsTheDay and Pick.
        /// </summary>
        public sealed class Result
        {
            public string Day;
            public string Account;
            public bool Live;
            public DateTime StudiedAt;
            public int TradeCount;
            public double Net;
            public string Spoken;
            public List<Finding> Findings = new List<Finding>();
        }
        /// <summary>
        /// Made is set only for flipped checks; Price is the flip or stop price read from the line.
        /// </summary>
        public sealed class FlipCheck
        {
            public DateTime At;
            public string Symbol;
            public bool Flipped;
            public double Price, Now, Made;
            public Verdict Verdict;
        }
        public sealed class Switch { public DateTime At; public bool ToShort; }
        /// <summary>
        /// Right, Wrong and Even grade flips; Shakeout, Late and Unclear grade checks where TImo
        /// stayed out.
        /// </summary>
        public enum Verdict
        {
            Right, Wrong, Even, Shakeout, Late, Unclear
        }
    }
}
