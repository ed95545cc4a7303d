/*
 * Port types through which the money-machine engine reaches the window, the books and the journal.
 * They include the account key struct, an entry-options bag, request objects for the loss-check
 * and exit dialogs, and a process-wide journal log. The log is the only shared state: a static
 * list guarded by one lock, whose sequence numbers rise by one per line starting from 1. Readers
 * remember the last number they saw and pass it to Since to fetch newer lines.
 */
using System;
using System.Collections.Generic;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine.Ports
{
    /// <summary>The broker identifies an account by (UserAccountId, Broker.InternalCode()).
    /// Equals and GetHashCode are written out here rather than relying on
    /// the broker's own Equals override, so the key means what the engine meant.</summary>
    public struct AccountKey : IEquatable<AccountKey>
    {
        public int UserAccountId { get; }
        public string BrokerInternalCode { get; }

        public AccountKey(int userAccountId, string brokerInternalCode)
        {
            UserAccountId = userAccountId;
            // A null code is stored as "", so keys built from null and from "" are equal.
            // default(AccountKey), however, holds a null code and does not equal new AccountKey(0,
            // "").
            BrokerInternalCode = brokerInternalCode ?? "";
        }

        public static AccountKey Of(Account account)
        {
            // A null account, or one with no broker, maps to default(AccountKey).
            return account == null || account.Broker == null
                ? default(AccountKey)
                : new AccountKey(account.UserAccountId, account.Broker.InternalCode());
        }

        public bool Matches(Account account)
        {
            // Because a null account maps to the default key, a default key matches any null or
            // broker-less account.
            return Equals(Of(account));
        }

        public bool Equals(AccountKey other)
        {
            return UserAccountId == other.UserAccountId &&
                string.Equals(BrokerInternalCode, other.BrokerInternalCode, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is AccountKey && Equals((AccountKey)obj);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than ^. The null guard covers default(AccountKey),
            // whose code is null.
            return UserAccountId * 397 ^ (BrokerInternalCode ?? "").GetHashCode();
        }

        public override string ToString()
        {
            // For example, a code of "XX" with id 42 prints "XX:42".
            return BrokerInternalCode + ":" + UserAccountId;
        }
    }

    public class MoneyMachineEntryOptions
    {
        public bool Limit { get; set; }
        public decimal Offset { get; set; }
        public bool OffsetIsPercent { get; set; }
        public int ActiveSeconds { get; set; }
        public bool OutsideRth { get; set; }
        public bool Smart { get; set; }

        public bool Passive { get; set; }
        public decimal ReachPercent { get; set; }
        public bool HeldToTheTouch { get; set; }
        public decimal MaxSpreadDollars { get; set; }
        public decimal MaxSpreadPercent { get; set; }
        public decimal LastPrice { get; set; }
    }

    public static class MoneyMachineJournalLog
    {
        /// <summary>
        /// Up to Keep + TrimChunk lines are held. On passing 22000, the oldest lines are removed to
        /// leave the newest 20000; for example, 22001 lines lose their oldest 2001.
        /// </summary>
        const int Keep = 20000;

        public sealed class Line { public long Sequence; public DateTime At; public string Account; public string Text; public bool Routine; }

        static readonly object Gate = new object();
        static readonly List<Line> Lines = new List<Line>();
        /// <summary>
        /// The last sequence issued. It is 0 before any line is added.
        /// </summary>
        static long _next;
        // Trimmed in chunks so the copy happens once in a long while.
        const int TrimChunk = 2000;

        public static long Latest
        {
            get { lock (Gate) { return _next; } }
        }

        /// <summary>
        /// All three patterns are ordinal and case-sensitive. The third needs " Open Positions for
        /// " somewhere after the "Processing " prefix.
        /// </summary>
        public static bool IsRoutine(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            return text.StartsWith("Started Processing ", StringComparison.Ordinal) ||
                text.StartsWith("Finished Processing ", StringComparison.Ordinal) ||
                (text.StartsWith("Processing ", StringComparison.Ordinal) && text.IndexOf(" Open Positions for ", StringComparison.Ordinal) > 0);
        }

        public static void Add(Account account, string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }
            // The timestamp is taken before the lock, and the play log below reuses the same
            // value.
            DateTime at = DateTime.Now;
            bool routine = IsRoutine(message);
            lock (Gate)
            {
                // The sequence is incremented inside the lock, so numbers have no gaps and follow
                // list order, which Since relies on.
                Lines.Add(new Line { Sequence = ++_next, At = at, Account = account == null ? "" : account.Name ?? "", Text = message, Routine = routine });
                if (Lines.Count > Keep + TrimChunk)
                {
                    Lines.RemoveRange(0, Lines.Count - Keep);
                }
            }
            // Non-routine lines on a paper account also go to the play log.
            if (!routine && TimoFullAuto.IsPaper(account?.Broker?.InternalCode()))
            {
                TimoPlayLog.Record(at, account == null ? "" : account.Name ?? "", message);
            }
        }

        /// <summary>Every line after the sequence number the caller already holds.</summary>
        public static List<Line> Since(long after)
        {
            lock (Gate)
            {
                if (Lines.Count == 0) { return new List<Line>(); }
                long first = Lines[0].Sequence;
                // With consecutive sequences, the index is after - first + 1. For example, first
                // 101 and after 105 gives skip 5, so lines start at 106. An "after" below first
                // gives 0 and returns every line still held; lines already trimmed are gone. An
                // "after" at Latest or beyond returns an empty list.
                long skip = Math.Max(0, after - first + 1);
                if (skip >= Lines.Count) { return new List<Line>(); }
                // GetRange copies the list, but the Line objects themselves are shared with the
                // log.
                return Lines.GetRange((int)skip, Lines.Count - (int)skip);
            }
        }
    }


    public sealed class MoneyMachineEnvironment
    {
        public IMoneyMachineWindow Window { get; set; }

        public IPositionBook Positions { get; set; }

        public IOrderBook Orders { get; set; }

        public IAccountBook Accounts { get; set; }

        public IMoneyMachineJournal Journal { get; set; }

        /// <summary>
        /// True only when all five ports are set.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                return Window != null && Positions != null && Orders != null && Accounts != null && Journal != null;
            }
        }
    }

    /// <summary>
    /// When no grid is alive, PositionsGridHost.ShowLossCheckPrompt invokes only StopNewTrades.
    /// </summary>
    public sealed class LossCheckRequest
    {
        public string AccountName;
        public bool IsLive;
        public decimal LossToday;
        public decimal CheckAt;
        public int OpenPositions;
        public decimal OpenProfit;
        public decimal NextCheckAt;
        public string ReverseTo;
        public int SecondsToRespond;
        public Action KeepGoing;
        public Action StopNewTrades;
        public Action StopAndCloseAll;
        public Action Reverse;
    }

    /// <summary>
    /// PositionsGridHost.ShowExitPrompt passes every field positionally to the grid's exit form.
    /// </summary>
    public sealed class ExitPromptRequest
    {
        public string Symbol;
        public bool IsLong;
        public decimal Shares;
        public int MinutesInPosition;
        public decimal PercentGainLoss;
        public decimal UnrealizedProfit;
        public int SecondsToRespond;
        public bool ForcedStopPriceUpdated;
        public Action ExitPosition;
        public Action StayInPosition;
        public Action TightenStop;
    }
}
