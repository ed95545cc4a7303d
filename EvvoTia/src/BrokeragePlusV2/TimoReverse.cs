/*
 * Decides when entries flip to the other side and keeps the record of those flipped trades. A flip
 * can start from the clock (Active, PivotMinutes after the open), from the Shadow scorecard that
 * TimoOpposite.Score builds, or from a run of recent losers (ResultsSayReverse). SideFor then
 * turns each wanted side into the side actually taken, and PickBackup supplies a large name that
 * is red on the day when the flipped short can't go on the stock itself. CallOff ends the flip
 * once trades since the pivot lose enough, DayWithPivot and PivotCheckLine replay the day against
 * other pivot times, and Book keeps open and closed flipped trades as text lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2 {
    public static class TimoReverse {

        /// <summary>
        /// Minutes after the 6:30 open, which California prints as 7:30. PivotCheckLine compares
        /// every candidate pivot against this value.
        /// </summary>
        public const double PivotMinutes = 60;
        /// <summary>
        /// CallOff needs at least BailTrades trades since the pivot that together lose BailDollars
        /// or more.
        /// </summary>
        public const double BailDollars = 25;
        public const int BailTrades = 4;
        /// <summary>
        /// Below this price a flipped short isn't opened: SideFor returns null, and DayWithPivot
        /// leaves such late longs out.
        /// </summary>
        public const double ShortMinPrice = 5;

        public const string SwitchLine =
            "I'm switching tactics because of performance - adjusting strategy.";

        /// <summary>
        /// ScorecardSaysReverse needs at least 3 scored trades, a real result of -$25 or worse, and
        /// a mirror of +$25 or better.
        /// </summary>
        public const int ScorecardTrades = 3;
        public const double ScorecardBehindDollars = 25;
        public const double ScorecardOppositeDollars = 25;
        /// <summary>
        /// ResultsSayReverse needs the day at least $10 below its best, at -$15 or worse inside the
        /// first hour, and below +$100.
        /// </summary>
        public const double ResultsOffBestDollars = 10;
        public const double ResultsFirstHourDayDollars = -15;
        public const double ResultsStayRegularDollars = 100;

        public const decimal ShortSizeFactor = 0.5m;

        /// <summary>
        /// The order matters: on equal replayed days, PivotCheckLine names the earliest listed
        /// pivot.
        /// </summary>
        public static readonly double[] TryPivots = { 30, 60, 90, 120 };

        /// <summary>
        /// The names are stored upper-case, which IsBackup relies on when it upper-cases its input.
        /// </summary>
        public static readonly string[] Backups = {
            "GE", "TSLA", "AAPL", "MSFT", "MU", "AMD", "AVGO", "AMAT",
            "QCOM", "MRVL", "ORCL", "INTC", "CSCO", "LRCX", "DELL", "SMCI"
        };

        /// <summary>
        /// On from 60 minutes after the open unless the reverse has been called off; a null time
        /// means off.
        /// </summary>
        public static bool Active(double? minutesSinceOpen, bool calledOff) {
            return !calledOff && minutesSinceOpen.HasValue && minutesSinceOpen.Value >= PivotMinutes;
        }

        // Which side an entry takes: null when the reversed side cannot be opened.
        public static bool? SideFor(bool wantShort, bool active, double last, bool halted,
            bool live = false, string symbol = null, double? dayMove = null) {
            // When the reverse is inactive, the wanted side passes through unchanged.
            if (!active) {
                return wantShort;
            }
            // A wanted short always flips to a long, with no price, halt or live check.
            if (wantShort) {
                return false;
            }
            // A flipped short needs a stock at $5 or more that is not halted; otherwise null drops
            // the entry.
            if (last < ShortMinPrice || halted) {
                return null;
            }
            // In live trading the short goes ahead only on a backup name that is red on the day. A
            // null dayMove compares false, so it also gives null.
            if (live && !(IsBackup(symbol) && dayMove < 0)) {
                return null;
            }
            return true;
        }

        // The weakest backup name that is red on the day and not already taken.
        public static string PickBackup(IDictionary<string, double?> changeFromOpen, ICollection<string> taken) {
            if (changeFromOpen == null) {
                return null;
            }
            // Skips taken names and names that are missing, null or not negative in the map. It
            // then sorts ascending, so the most negative change wins: -1.2% beats -0.4%. Null when
            // none qualify.
            return Backups
                .Where(b => (taken == null || !taken.Contains(b))
                    && changeFromOpen.TryGetValue(b, out double? change)
                    && change.HasValue && change.Value < 0)
                .OrderBy(b => changeFromOpen[b].Value)
                .FirstOrDefault();
        }

        public static bool IsBackup(string symbol) {
            // Trimming and upper-casing first lets padded or lower-case input still match.
            return !string.IsNullOrEmpty(symbol) && Backups.Contains(symbol.Trim().ToUpperInvariant());
        }

        public static string BackupLine(string symbol, string backup, decimal shares) {
            return symbol + " can't be shorted, so the other side goes on a backup: short " +
                shares.ToString("N0", CultureInfo.InvariantCulture) + " " + backup +
                ", the weakest of the big names right now.";
        }

        /// <summary>
        /// Nulls are dropped before counting. For example, four trades totaling -25 call it off,
        /// while three trades totaling -100 do not, because the count is checked first.
        /// </summary>
        public static bool CallOff(IEnumerable<CalrarelTrade> sincePivot) {
            List<CalrarelTrade> trades = (sincePivot ?? Enumerable.Empty<CalrarelTrade>())
                .Where(t => t != null).ToList();
            if (trades.Count < BailTrades) {
                return false;
            }
            return trades.Sum(t => t.Profit) <= -BailDollars;
        }

        private static string Money(double v) {
            return (v >= 0 ? "+$" : "-$") +
                Math.Abs(v).ToString("0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Each phrase set goes to TimoVariety.Daily with its own key and the day. The live branch
        /// adds the scorecard and backup wording; the SIM branch adds the results-based flip.
        /// </summary>
        public static string LessonsLine(bool live, DateTime? day = null) {
            return TimoVariety.Daily(day, "lessons", new string[] {
                    "I learned some important lessons from yesterday, and I'm applying them today.",
                    "Yesterday taught me a few things, and I'm putting them to work today.",
                    "I studied yesterday's trades overnight, and I'm trading smarter for it today.",
                    "New day - and I'm bringing yesterday's lessons with me."
                }) + " " +
                TimoVariety.Daily(day, "lessons-hour", new string[] {
                    "The first hour is where my buys work, so I trade it normally. ",
                    "My buys do their best work in the first hour, so I trade that hour normally. "
                }) +
                (live
                    ? "I score the opposite of every trade, and when my scorecard says the other side is paying, " +
                      "I switch - my results decide, not the clock or the meter. When a stock can't be shorted, " +
                      "I short a big name that's red on the day instead. "
                    : "When my results say the market's fading my buys, I flip to the other side. ") +
                "After that, I only buy real pullbacks, and a top I've called stays called.";
        }

        public static string StartLine(DateTime? day = null) {
            return TimoVariety.Daily(day, "start", new string[] {
                "I'll drive normally and score the opposite of every trade. When my results say the other " +
                    "side is paying, I take the other side of every entry - my scorecard decides, not the clock or the meter.",
                "Same plan as always: I trade my normal way and keep score on the opposite of every trade. " +
                    "If the other side starts paying, I switch - my results call it, not the clock.",
                "I trade normally and quietly keep score on the other side of every trade. When that side " +
                    "pays better, I switch over - the scorecard decides, not the meter."
            });
        }

        public static string PivotLine() {
            return SwitchLine + " My trades on this side aren't paying, so from here I take the " +
                "other side of every entry - short where I'd buy, half size.";
        }

        /// <summary>
        /// All three must hold. For example, 4 trades with a real -40 and a mirror of +32 say
        /// reverse, while a real -20 does not.
        /// </summary>
        public static bool ScorecardSaysReverse(TimoOpposite.Shadow regular) {
            return regular != null && regular.Trades >= ScorecardTrades
                && regular.Tigmo <= -ScorecardBehindDollars && regular.Mirror >= ScorecardOppositeDollars;
        }

        /// <summary>
        /// Needs at least one scored trade and a real result of zero or better. With no trades,
        /// neither this nor ScorecardSaysReverse is true.
        /// </summary>
        public static bool ScorecardSaysStay(TimoOpposite.Shadow regular) {
            return regular != null && regular.Trades >= 1 && regular.Tigmo >= 0;
        }

        public static string ScorecardLine(TimoOpposite.Shadow s) {
            return SwitchLine + " My scorecard decides, not the clock or the meter: on " + s.Trades +
                " trades I'm " + Money(s.Tigmo) + " and the exact opposite would be " + Money(s.Mirror) +
                ", so from here I take the other side of every entry - half size.";
        }

        public static string ClockHeldLine(bool winning) {
            return winning
                ? "7:30 has passed, when I used to switch sides, but my trades on this side are making money - " +
                  "my scorecard says stay, so I'm staying."
                : "7:30 has passed, when I used to switch sides, but my scorecard hasn't turned and the market " +
                  "is still with me, so I'm staying - I switch the moment my results say so.";
        }

        // Two closed losers in a row, the day off its best, and - inside the first
        // hour - the day already down enough.
        public static bool ResultsSayReverse(IEnumerable<CalrarelTrade> trades, double dayNow, double dayBest,
            double? minutesSinceOpen, bool? sideShort = null) {
            // Counts only closed trades that are neither reversed nor top calls and that have an
            // exit time, optionally on one side only. They are ordered by exit so the last two are
            // the most recent.
            List<CalrarelTrade> closed = (trades ?? Enumerable.Empty<CalrarelTrade>())
                .Where(t => t != null && !t.Open && !t.Reversed && !t.TopCall && t.ExitedAt.HasValue
                    && (!sideShort.HasValue || t.Short == sideShort.Value))
                .OrderBy(t => t.ExitedAt.Value)
                .ToList();
            // Needs two or more such trades, and both of the last two must lose outright; a
            // breakeven trade counts as not losing.
            if (closed.Count < 2 || closed.Skip(closed.Count - 2).Any(t => t.Profit >= 0)) {
                return false;
            }
            // For example, a best of +30 with the day now at -5 is $35 off; a day now at +25 is
            // only $5 off and returns false. Max covers a dayBest that lags dayNow.
            if (dayNow >= ResultsStayRegularDollars || Math.Max(dayBest, dayNow) - dayNow < ResultsOffBestDollars) {
                return false;
            }
            // Inside the first hour, or with no clock, the day must also be at -$15 or worse. At
            // 40 minutes a -$5 day returns false; the same day at 70 minutes returns true.
            if ((!minutesSinceOpen.HasValue || minutesSinceOpen.Value < PivotMinutes)
                && dayNow > ResultsFirstHourDayDollars) {
                return false;
            }
            return true;
        }

        public static bool ResultsReverseHolds(bool byResults, bool? lostShort, bool shortNow) {
            // A results flip holds while the losing side is unknown or matches the side being
            // traded now.
            return byResults && (!lostShort.HasValue || lostShort.Value == shortNow);
        }

        public static string ResultsStartLine() {
            return "In SIM I switch to reverse when my results say so - two losers in a row with the day " +
                "$10 off its best - to test that against live's 7:30 pivot.";
        }

        public static string ResultsLine(double dayNow, double dayBest) {
            // The gap is printed by Money with its plus sign removed, so a best of +30 and a day
            // of -5 reads "-$5, $35 off its best".
            return SwitchLine + " My last two trades lost and the day is " + Money(dayNow) + ", " +
                Money(dayBest - dayNow).TrimStart('+') + " off its best, so from here I take the other side of every entry.";
        }

        public static string CallOffLine(int trades, double profit) {
            return "Reverse isn't working today: " + Money(profit) + " over " + trades +
                " trades since the pivot. I'm back to driving normally for the rest of the day.";
        }

        // Completed trades that carry their own entry moment.
        public sealed class Entry {
            /// <summary>
            /// Minutes after the open at entry, compared with the candidate pivot.
            /// </summary>
            public double Minutes;
            public double Profit;
            public double Shares;
            public double Price;
            public bool Short;
        }

        // What a candidate pivot would have left today: early trades as they ran,
        // late trades flipped, less a cent each way per share.
        public static double DayWithPivot(IEnumerable<Entry> entries, double pivot) {
            // For example, with pivot 60: +10 at 20 minutes counts as it ran. A $12 long at 80
            // minutes with 50 shares and -8 becomes 8 - 1 = +7. A $3 long at 90 minutes is left
            // out. The day comes to +17.
            double day = 0;
            foreach (Entry e in entries ?? Enumerable.Empty<Entry>()) {
                if (e == null) {
                    continue;
                }
                if (e.Minutes < pivot) {
                    day += e.Profit;
                } else if (e.Short || !(e.Price < ShortMinPrice)) {
                    day += -e.Profit - 0.02 * e.Shares;
                }
            }
            return day;
        }

        public static string PivotCheckLine(IEnumerable<Entry> entries) {
            List<Entry> kept = (entries ?? Enumerable.Empty<Entry>())
                .Where(e => e != null).ToList();
            if (0 == kept.Count) {
                return null;
            }
            IEnumerable<string> days = TryPivots.Select(p =>
                California(p) + " " + Money(DayWithPivot(kept, p)));
            // DayWithPivot is replayed once per pivot for the sort. A tie keeps TryPivots order,
            // so an earlier pivot that merely equals 60 is still named as doing better.
            double best = TryPivots.OrderByDescending(p => DayWithPivot(kept, p)).First();
            return "Pivot check for today: " + string.Join(" · ", days) + ". " +
                (best == PivotMinutes
                    ? "7:30 held up."
                    : California(best) + " would have done better - if it keeps doing that, " +
                      "I'll suggest moving the pivot.");
        }

        // Clock time in California, counted from the 6:30 open.
        public static string California(double minutesAfterOpen) {
            // The date is arbitrary because only the time is printed, in 12-hour form without
            // am/pm: 90 gives 8:00 and 390 gives 1:00.
            DateTime at = new DateTime(2000, 1, 1, 6, 30, 0).AddMinutes(minutesAfterOpen);
            return at.ToString("h:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Open maps each symbol, ignoring case, to whether its flipped position is short. Closed
        /// keeps closed flipped trades under KeyOf keys.
        /// </summary>
        public sealed class Book {
            public bool Off;
            public readonly Dictionary<string, bool> Open =
                new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<string, CalrarelTrade> Closed =
                new Dictionary<string, CalrarelTrade>(StringComparer.Ordinal);

            public static string KeyOf(CalrarelTrade t) {
                // Combines the upper-cased symbol with the exit time (or the entry time when there
                // is no exit), to the second, in sortable form.
                return (t.Symbol ?? "").ToUpperInvariant() + "|" +
                    (t.ExitedAt ?? t.EnteredAt).ToString("s", CultureInfo.InvariantCulture);
            }

            public void Note(IEnumerable<CalrarelTrade> reversed) {
                // Open is rebuilt from each snapshot, while closed trades accumulate; a trade with
                // the same key replaces the earlier one.
                Open.Clear();
                foreach (CalrarelTrade t in reversed ?? Enumerable.Empty<CalrarelTrade>()) {
                    if (t == null || string.IsNullOrEmpty(t.Symbol)) {
                        continue;
                    }
                    if (t.Open) {
                        Open[t.Symbol] = t.Short;
                    } else {
                        Closed[KeyOf(t)] = t;
                    }
                }
            }

            /// <summary>
            /// Drops stored closed trades whose key also appears among the current closed trades,
            /// so nothing counts twice. Then it appends everything in the current list, open trades
            /// included.
            /// </summary>
            public List<CalrarelTrade> ForGuard(IEnumerable<CalrarelTrade> reversedNow) {
                List<CalrarelTrade> now = (reversedNow ?? Enumerable.Empty<CalrarelTrade>())
                    .Where(t => t != null).ToList();
                HashSet<string> seen = new HashSet<string>(
                    now.Where(t => !t.Open).Select(KeyOf), StringComparer.Ordinal);
                return Closed.Where(kv => !seen.Contains(kv.Key))
                    .Select(kv => kv.Value)
                    .Concat(now)
                    .ToList();
            }

            /// <summary>
            /// Profit is written with at most two decimals. FromLines parses exactly this layout.
            /// </summary>
            public IEnumerable<string> ToLines() {
                if (Off) {
                    yield return "off";
                }
                foreach (KeyValuePair<string, bool> kv in Open) {
                    yield return "open " + kv.Key + " " + (kv.Value ? "S" : "L");
                }
                foreach (KeyValuePair<string, CalrarelTrade> kv in Closed) {
                    CalrarelTrade t = kv.Value;
                    yield return "closed " + t.Symbol + " " +
                        (t.ExitedAt ?? t.EnteredAt).ToString("s", CultureInfo.InvariantCulture) + " " +
                        t.Profit.ToString("0.##", CultureInfo.InvariantCulture) + " " +
                        (t.Short ? "S" : "L");
                }
            }

            public static Book FromLines(IEnumerable<string> lines) {
                Book book = new Book();
                foreach (string line in lines ?? Enumerable.Empty<string>()) {
                    string[] parts = (line ?? "").Trim().Split(' ');
                    // Unknown or short lines are ignored, and a closed line is kept only when both
                    // its time and its profit parse.
                    if (parts.Length >= 1 && "off" == parts[0]) {
                        book.Off = true;
                    } else if (parts.Length >= 3 && "open" == parts[0]) {
                        book.Open[parts[1]] = "S" == parts[2];
                    } else if (parts.Length >= 5 && "closed" == parts[0]
                        && DateTime.TryParse(parts[2], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime at)
                        && double.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double profit)) {
                        // A restored trade uses the one saved time as both entry and exit and is
                        // marked Reversed; shares and price are not saved in the line.
                        CalrarelTrade t = new CalrarelTrade {
                            Symbol = parts[1],
                            EnteredAt = at,
                            ExitedAt = at,
                            Profit = profit,
                            Short = "S" == parts[4],
                            Reversed = true
                        };
                        book.Closed[KeyOf(t)] = t;
                    }
                }
                return book;
            }
        }
    }
}
