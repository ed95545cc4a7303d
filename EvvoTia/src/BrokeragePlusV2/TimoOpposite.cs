/*
 * Holds the afternoon and topped-stock rules for longs, the SIM-only short taken against a called
 * top, and an A/B score of what the opposite of each closed trade would have earned. Tops keeps
 * the first time each symbol was called topped, under a lock, and writes and reads it as text
 * lines of symbol plus sortable time. Score folds closed trades into a Shadow, which ShadowLine
 * and TimoReverse's scorecard checks read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2 {
    public static class TimoOpposite {

        // Minutes since the 6:30 a.m. California open; 240 minutes in is
        // 1:30 p.m. Eastern.
        public const double AfternoonGateMinutes = 240;

        // A cent each way for the spread.
        public const double SpreadEachWay = 0.01;

        /// <summary>
        /// True when the stock is topped, or when at least 240 minutes have passed and the day is
        /// up 3% or more. For example, 250 minutes at 3.5% is true, and 200 minutes at 5% is false
        /// unless topped. A null time or percent only rules out the second case.
        /// </summary>
        public static bool LongNeedsTurn(double? minutesSinceOpen, double? dayPct, bool topped) {
            return topped || (minutesSinceOpen.HasValue && minutesSinceOpen.Value >= AfternoonGateMinutes
                && dayPct.HasValue && dayPct.Value >= 3.0);
        }

        /// <summary>
        /// A null read or a state other than Go is false before TimoPlay.ClockAllows is reached;
        /// after that the Afternoon clock check decides.
        /// </summary>
        public static bool TurnIsEnough(TimoPullback.Read read, TimoPullback.Lane lane) {
            return read != null && TimoPullback.State.Go == read.State
                && TimoPlay.ClockAllows(TimoPlay.Clock.Afternoon, read, lane);
        }

        public static string AfternoonLine(string symbol) {
            return symbol + " is moving, but after 1:30 Eastern I only buy a real " +
                "pullback that turns - VWAP, the day's support or a higher low.";
        }

        /// <summary>
        /// Only outside live trading, and only on a stock at $5 or more that is not halted.
        /// </summary>
        public static bool TopShortAllowed(bool live, double last, bool halted) {
            return !live && last >= 5.0 && !halted;
        }

        /// <summary>
        /// Passes true with the 15- and 5-minute readings to TimoTide.HoldNewEntries, and allows
        /// the short only when that says not to hold.
        /// </summary>
        public static bool TopShortFitsMarket(double? m15, double? m5) {
            return !TimoTide.HoldNewEntries(true, m15, m5);
        }

        /// <summary>
        /// The percent is rounded to a whole number, so 62.6 prints as 63.
        /// </summary>
        public static string TopShortHeldLine(string symbol, double m15) {
            return symbol + " has topped, but the market is rising - " +
                Math.Round(m15).ToString("0", CultureInfo.InvariantCulture) +
                "% of stocks made new highs in the last 15 minutes. No short against that.";
        }

        public static string TopShortLine(string symbol, int minutesSinceHigh, decimal shares) {
            return symbol + " has topped - " +
                minutesSinceHigh.ToString(CultureInfo.InvariantCulture) +
                " minutes without a new high. In SIM I'm taking the other side: short " +
                shares.ToString("N0", CultureInfo.InvariantCulture) + ", half size, to see if the opposite pays.";
        }

        /// <summary>
        /// Keys ignore case, so a later call in another case is still a repeat and keeps the first
        /// time.
        /// </summary>
        public sealed class Tops {
            private readonly Dictionary<string, DateTime> _called =
                new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
            private readonly object _lock = new object();

            public bool Call(string symbol, DateTime at) {
                if (string.IsNullOrEmpty(symbol)) {
                    return false;
                }
                // The check and the insert share one lock, so two callers racing on the same
                // symbol can't both get true.
                lock (_lock) {
                    if (_called.ContainsKey(symbol)) {
                        return false;
                    }
                    _called[symbol] = at;
                    return true; // first call of the day
                }
            }

            public bool Topped(string symbol) {
                if (string.IsNullOrEmpty(symbol)) {
                    return false;
                }
                lock (_lock) {
                    return _called.ContainsKey(symbol);
                }
            }

            /// <summary>
            /// The lines are copied into a list before the lock is released. Each line is the
            /// symbol, a space, and the time in the sortable s format that FromLines reads back.
            /// </summary>
            public IEnumerable<string> ToLines() {
                lock (_lock) {
                    return _called.Select(kv => kv.Key + " " +
                        kv.Value.ToString("s", CultureInfo.InvariantCulture)).ToList();
                }
            }

            public static Tops FromLines(IEnumerable<string> lines) {
                Tops book = new Tops();
                foreach (string line in lines ?? Enumerable.Empty<string>()) {
                    string[] parts = (line ?? "").Trim().Split(' ');
                    if (parts.Length < 1 || string.IsNullOrEmpty(parts[0])) {
                        continue;
                    }
                    // A missing or unparseable time still records the symbol, stamped
                    // DateTime.MinValue, so the top stays called.
                    DateTime at =
                        parts.Length > 1 && DateTime.TryParse(parts[1],
                            CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsed)
                            ? parsed : DateTime.MinValue;
                    // Going through Call means a repeated symbol keeps the time from its first
                    // line.
                    book.Call(parts[0], at);
                }
                return book;
            }
        }

        // ---- A/B scoring: what would the opposite have earned? --------------------
        // The mirror of a closed trade is -Profit, minus a cent each way per share.
        // "Doable" is the subset the mirror could actually have opened: shorts, or
        // a $5+ stock at entry.
        public static Shadow Score(IEnumerable<CalrarelTrade> trades) {
            // For example, a closed long with Profit +30 on 100 shares mirrors to -30 - 2 = -32.
            // That adds 30 to Tigmo and -32 to Mirror, and adds -32 to Doable only if the entry
            // was $5 or more.
            Shadow score = new Shadow();
            foreach (CalrarelTrade t in trades ?? Enumerable.Empty<CalrarelTrade>()) {
                // Null trades, open trades and trades without a positive share count are left out
                // of every total, Trades included.
                if (t == null || t.Open || t.Shares <= 0) {
                    continue;
                }
                double mirror = -t.Profit - 0.02 * t.Shares;
                score.Trades++;
                score.Tigmo += t.Profit;
                score.Mirror += mirror;
                if (t.Short || t.Entry >= 5.0) {
                    score.Doable += mirror;
                    score.DoableTrades++;
                }
            }
            return score;
        }

        /// <summary>
        /// Gives whole dollars with the sign in front: 12.6 gives +$13 and -4.2 gives -$4.
        /// </summary>
        private static string Money(double v) {
            return (v >= 0 ? "+$" : "-$") +
                Math.Abs(v).ToString("0", CultureInfo.InvariantCulture);
        }

        public static string ShadowLine(Shadow s) {
            // Null rather than a line when nothing has been scored.
            if (s == null || s.Trades == 0) {
                return null;
            }
            return "The opposite, scored: on " + s.Trades + " closed trade" +
                (1 == s.Trades ? "" : "s") + " I'm " + Money(s.Tigmo) +
                "; the exact opposite would be " + Money(s.Mirror) +
                ", and only the ones I could short ($5+) " +
                Money(s.Doable) + " - a cent each way for the spread.";
        }

        public sealed class Shadow {
            public int Trades;
            public double Tigmo;
            public double Mirror;
            public double Doable;
            public int DoableTrades;
        }
    }
}
