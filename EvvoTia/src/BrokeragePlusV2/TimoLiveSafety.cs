using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// What changes when I trade a live account: I only manage what I opened myself, I save my day, I stop
    /// taking new entries half an hour before the close, and I'm flat by the close.
    /// </summary>
    public static class TimoLiveSafety
    {
        public const double FillWaitMinutes = 3;

        public const string CloseLine = "On a live account I'm flat by the close: everything I hold goes out by 3:55, and nothing rides overnight.";

        public static bool Guards(bool liveByChoice, string brokerInternalCode)
        {
            // Both must hold: the player chose live and the broker code reads as live.
            return liveByChoice && MoneyMachineLossLimits.IsLive(brokerInternalCode);
        }

        public static bool SavesItsDay(bool pacedSession, bool liveByChoice, string brokerInternalCode)
        {
            return pacedSession || Guards(liveByChoice, brokerInternalCode);
        }

        public static TimeSpan LateFlushAfterStop
        {
            get { return TimeSpan.FromMinutes(4); }
        }

        /// <summary>What today's saved trades came to before this start, and where that sits against the limits - said only, never counted.</summary>
        public static string SavedDayNotAppliedLine(IEnumerable<MoneyMachineLossLimits.SavedTrade> saved, decimal checkAtDollars, decimal hardStopDollars)
        {
            var inv = CultureInfo.InvariantCulture;
            var trades = (saved ?? Enumerable.Empty<MoneyMachineLossLimits.SavedTrade>()).ToList();
            int count = MoneyMachineLossLimits.DistinctTrades(trades).Count;
            double banked = Math.Round(MoneyMachineLossLimits.BankedBefore(trades, null), 2);
            // Rounding a tiny loss can leave -0.0, which would print as "-0.00"; assigning 0
            // clears the sign.
            if (banked == 0) banked = 0; // no negative zero in the line
            string limits = "this session has no daily loss limit set";
            if (checkAtDollars > 0 || hardStopDollars > 0)
            {
                // The verdict is only worded here; nothing in this method applies it to the
                // session.
                var verdict = MoneyMachineLossLimits.JudgeDay((decimal)banked, checkAtDollars, hardStopDollars);
                limits = "against this session's limits that is "
                    + (verdict == MoneyMachineLossLimits.DailyVerdict.HardStop ? "at or past the $" + hardStopDollars.ToString("0.##", inv) + " hard stop"
                    : verdict == MoneyMachineLossLimits.DailyVerdict.Ask ? "at or past the $" + checkAtDollars.ToString("0.##", inv) + " check"
                    : "inside the limits");
            }
            return "TIGmo journal (not applied): today's saved trades before this start made " + banked.ToString("0.00", inv) + " over " + count
                + (count == 1 ? " trade" : " trades") + "; " + limits + ". Nothing was counted and nothing changed.";
        }

        /// <summary>No new entries while paused, closing, with the market shut, or in the last half hour of the session.</summary>
        public static bool EntryBlocked(bool paused, bool closing, bool marketOpen, double minutesSinceOpen, double sessionMinutes = 390)
        {
            // With the default 390-minute session, entries stop from minute 360 on.
            return paused || closing || !marketOpen || minutesSinceOpen >= sessionMinutes - 30;
        }

        /// <summary>Whether the shares the broker shows are the player's rather than mine - the other side, more than I had, or still there after my exit filled.</summary>
        public static bool PersonsShares(bool exitFilled, bool lastShort, decimal lastShares, decimal heldShares)
        {
            return (heldShares > 0) == lastShort
                || Math.Abs(heldShares) > Math.Abs(lastShares)
                || exitFilled && Math.Abs(heldShares) >= Math.Abs(lastShares);
        }

        public static string SavedDiffersLine(string symbol, decimal savedShares, decimal heldShares)
        {
            var inv = CultureInfo.InvariantCulture;
            return "I saved stops for " + Math.Abs(savedShares).ToString("0", inv) + " " + symbol + " and the broker shows " + Math.Abs(heldShares).ToString("0", inv)
                + ", so I can't tell it's mine. I've left it alone, with no stop from me - please look at this one.";
        }

        /// <summary>The names to keep managing - none when the live guard is on.</summary>
        public static List<string> Kept(bool guards, IEnumerable<string> keep)
        {
            return guards ? new List<string>() : (keep ?? Enumerable.Empty<string>()).ToList();
        }

        public static string NotTakenLine(string symbol)
        {
            return symbol + " stays yours - on a live account I only manage what I opened myself.";
        }

        public static bool Drives(MoneyMachineSessionClass session)
        {
            return session != null && ((session.MoneyMachineSettings?.TimoPacing ?? false) || session.TimoLiveGuard);
        }

        /// <summary>The running sessions I drive, saved on close so they can be offered back next time.</summary>
        public static List<Saved> SavedOnClose(IEnumerable<MoneyMachineSessionClass> sessions)
        {
            return (sessions ?? Enumerable.Empty<MoneyMachineSessionClass>())
                .Where(x => x != null && x.AutoTradingRunning && !x.TimoGuardOnly && Drives(x) && !string.IsNullOrEmpty(x.Account?.Name))
                .Select(x => new Saved
                {
                    Account = x.Account.Name,
                    Size = x.MoneyMachineSettings?.PositionSize ?? 0,
                    Live = MoneyMachineLossLimits.IsLive(x.MoneyMachineSettings?.BrokerInternalCode)
                }).ToList();
        }

        /// <summary>"account:size" per session, with ":L" on a live one, joined by ";".</summary>
        public static string SavedLine(IEnumerable<Saved> saved)
        {
            // Size is written with the current culture's int format; ReadSaved parses it back with
            // int.TryParse.
            return string.Join(";", (saved ?? Enumerable.Empty<Saved>()).Select(s => s.Account + ":" + s.Size + (s.Live ? ":L" : "")));
        }

        public static List<Saved> ReadSaved(string line, int fallbackSize)
        {
            // Empty segments are skipped and entries with a blank account are dropped.
            return (line ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(one => one.Split(':'))
                .Where(parts => parts[0].Trim().Length > 0)
                .Select(parts =>
                {
                    int size;
                    return new Saved
                    {
                        Account = parts[0].Trim(),
                        Size = parts.Length > 1 && int.TryParse(parts[1], out size) && size > 0 ? size : fallbackSize,
                        Live = parts.Length > 2 && parts[2].Trim() == "L"
                    };
                }).ToList();
        }

        /// <summary>The live sessions when there are any, otherwise all of them.</summary>
        public static List<Saved> OfferedBack(IList<Saved> saved)
        {
            var all = (saved ?? new List<Saved>()).Where(s => s != null).ToList();
            // Any live session wins: with one live among five, only that one is offered.
            return all.Any(s => s.Live) ? all.Where(s => s.Live).ToList() : all;
        }

        /// <summary>The open positions that are mine - guarded, kept, or matching what I saved for them.</summary>
        public static List<CalrarelExitRules.Open> Mine(IEnumerable<CalrarelExitRules.Open> open, IDictionary<string, TimoExitState.Record> saved, IEnumerable<string> kept)
        {
            var keep = (kept ?? Enumerable.Empty<string>()).ToList();
            return (open ?? Enumerable.Empty<CalrarelExitRules.Open>()).Where(o =>
            {
                TimoExitState.Record record;
                return o != null && !string.IsNullOrEmpty(o.Symbol)
                    && (o.Guarded
                        || keep.Contains(o.Symbol, StringComparer.OrdinalIgnoreCase)
                        || saved != null && saved.TryGetValue(o.Symbol, out record) && TimoExitState.Matches(record, o.Symbol, o.Shares));
            }).ToList();
        }

        public static string LastLive(bool live, string account)
        {
            // Only a live account is remembered; otherwise the value is empty.
            return live ? account ?? "" : "";
        }

        public static bool IsLastLive(string accountName, string lastLive)
        {
            // An empty account name never matches, even against an empty lastLive.
            return !string.IsNullOrEmpty(accountName) && string.Equals(accountName, lastLive, StringComparison.OrdinalIgnoreCase);
        }

        public sealed class Saved
        {
            public string Account;
            public int Size;
            public bool Live;
        }
    }
}
