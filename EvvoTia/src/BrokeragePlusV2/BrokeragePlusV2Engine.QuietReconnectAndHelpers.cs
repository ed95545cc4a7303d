/*
 * Reconnects a dropped broker in the background without prompting, and holds shared state and
 * small data types for the engine. BeginQuietReconnect uses _connectingLock and the _connecting
 * set so each broker code has at most one attempt in flight. It runs the blocking reconnect on a
 * pool thread. It then goes back through BeginInvokeIfRequired to report the connection state and
 * update that broker's drop record in _liveDrops: the failure count, last attempt time and sign-in
 * flag. The rest are lazily created loggers, caches keyed by symbol or position, and plain holder
 * classes.
 */
using CefSharp;
using LumenWorks.Framework.IO.Csv;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.ConstrainedExecution;
using System.Threading.Tasks;
using System.Web.UI;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.Properties;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.ChartV2;
using WeifenLuo.WinFormsUI.Docking;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2Engine : IMainProgram, ITradingHost
    {
        internal void BeginQuietReconnect(IBroker broker)
        {
            // Brokers without IReconnectsQuietly, or with an empty internal code, are left alone
            // and produce no message.
            var quiet = broker as IReconnectsQuietly;
            if (quiet == null) return;
            var code = broker.InternalCode();
            if (String.IsNullOrEmpty(code)) return;
            // The connected check and the Add share one lock, so two callers cannot both start an
            // attempt for the same code. A second caller gets false from Add and leaves.
            lock (_connectingLock)
            {
                if (broker.IsConnected()) return;
                if (!_connecting.Add(code)) return; // one at a time per broker
            }
            // drop is null when the broker has no drop record, and then the message leaves out the
            // try count. For example, FailedAttempts 2 shows "(try 3)".
            var drop = _liveDrops.Get(code);
            if (drop != null)
                drop.LastAttemptUtc = System.DateTime.UtcNow;
            AddMessage("Asking " + broker.Name() + " back"
                + (drop == null ? "" : " (try " + (drop.FailedAttempts + 1) + ")") + "…");
            // The task is not awaited. Exceptions from ReconnectQuietly are caught inside it, and
            // the outcome is handled in the finally block.
            System.Threading.Tasks.Task.Run(() =>
            {
                bool needsSignIn = false;
                bool started = false;
                try
                {
                    // Blocking, so kept off the UI thread.
                    started = quiet.ReconnectQuietly(out needsSignIn);
                }
                catch (Exception ex)
                {
                    AddMessage("Could not reconnect " + broker.Name() + ": " + ex.Message);
                    started = false;
                }
                finally
                {
                    // The code is removed in finally, so it is freed even when the reconnect
                    // throws. Otherwise every later call for this broker would stop at the Add
                    // check.
                    lock (_connectingLock) { _connecting.Remove(code); }
                    BeginInvokeIfRequired(() =>
                    {
                        bool alive = false;
                        // If the connection check throws, the broker is treated as still down.
                        try { alive = broker.IsConnected(); }
                        catch (Exception ex) { ex.ToString(); }
                        // This runs whether or not the broker came back, so listeners see the
                        // state after the attempt.
                        OnBrokerConnectionChanged(broker);
                        if (alive) return;
                        // Still down. Schedule the next attempt rather than
                        // leaving it there until someone notices.
                        var current = _liveDrops.Get(code);
                        if (current == null) return;
                        current.FailedAttempts++;
                        current.LastAttemptUtc = System.DateTime.UtcNow;

                        // ReconnectFailed is called only when ReconnectQuietly returned false or
                        // threw. An attempt that started but has not connected yet only adds to
                        // the failure count.
                        if (!started)
                            ReconnectFailed(code);
                        if (needsSignIn)
                        {
                            // The sign-in message appears only when the flag first turns on, so
                            // repeated attempts do not repeat it.
                            if (!current.NeedsSignIn)
                            {
                                current.NeedsSignIn = true;
                                AddMessage(broker.Name()
                                    + " needs you to sign in again. It will not be opened by"
                                    + " itself - use Sign in in Brokerage Plus when you are"
                                    + " ready.");
                            }
                        }
                        else
                        {
                            // The wait comes from the already incremented failure count and is
                            // shown as whole seconds.
                            AddMessage(broker.Name() + " is not back yet - trying again in "
                                + LiveConnections.RetryDelaySeconds(current.FailedAttempts).ToString("0")
                                + " s.");
                        }
                    });
                }
            });
        }

        private static readonly object _sharedLock = new object();
        /// <summary>
        /// Lazy creates the logger on first use only.
        /// </summary>
        private static readonly Lazy<BufferedDebugLogger> _positionLogger =
            new Lazy<BufferedDebugLogger>(() => new BufferedDebugLogger(
                directory: "BPlusPositions_",
                writeFrequency: 1000,
                writeOnUpdate: true));
        // Per symbol: the session date and the close that belongs to it.
        private static readonly Dictionary<string, (DateTime date, decimal close)> _sessionClose =
            new Dictionary<string, (DateTime date, decimal close)>();

        private static readonly TimeSpan ExitPendingGrace = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Lookups ignore case, so "etr" matches "ETR".
        /// </summary>
        private static readonly HashSet<string> RegularUnlessToldBrokers =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "ETR", "ETRS", "AP", "TS" };

        /// <summary>
        /// Positions we have already reckoned today's profit for, and the answer.
        /// </summary>
        private static readonly Dictionary<Position, (DateTime SessionDate, decimal Value)>
            _todayProfitCache = new Dictionary<Position, (DateTime, decimal)>();

        /// <summary>
        /// Builds one diagnostic line from the position and its instrument. Null-conditional access
        /// prints missing parts as empty, or "?" for the symbol. Any exception is swallowed, so
        /// logging cannot interrupt the caller. When capped is true, a note is appended.
        /// </summary>
        private void LogProfitJump(Position position, double before, double after, bool capped)
        {
            try
            {
                var instrument = position?.Instrument;
                AddMessage("[P&L jump] " + (instrument?.Symbol ?? "?")
                    + " " + before.ToString("N2") + " -> " + after.ToString("N2")
                    + " | shares=" + position?.Shares
                    + " avg=" + position?.AverageCost
                    + " last=" + instrument?.Last
                    + " bid=" + instrument?.Bid + " ask=" + instrument?.Ask
                    + " prevClose=" + instrument?.YesterdayClose
                    + " unrealized=" + position?.UnrealizedProfit
                    + " prevDay=" + position?.PreviousDayUnrealizedProfit
                    + " realizedToday=" + position?.TodayRealizedProfit
                    + " fills=" + position?.Executions?.Count
                    + " broker=" + position?.Broker?.InternalCode()
                    + (capped ? "  (further jumps this minute not logged)" : ""));
            }
            catch { }
        }

        /// <summary>
        /// Requests a backfill for each instrument whose yesterday close was requested but whose
        /// backfill was not. It marks the symbol's close resolved first, and iterates over a copy
        /// of _instruments.
        /// </summary>
        private void RequestBackfillForRequestedCloses()
        {
            foreach (var instrument in _instruments.ToList())
            {
                if (_requestedYesterdayClose.Contains(instrument.Symbol) &&
                    !_requestedProfitBackfill.Contains(instrument.Symbol))
                {
                    _yesterdayCloseResolved.Add(instrument.Symbol);
                    RequestProfitBackfill(instrument.Symbol);
                }
            }
        }

        private static readonly Lazy<BufferedDebugLogger> _journalLogger =
            new Lazy<BufferedDebugLogger>(() => new BufferedDebugLogger(
                directory: "BPlusV2Journal_",
                writeFrequency: 1000,
                writeOnUpdate: true));

        /// <summary>
        /// Stores the caller's list itself, not a copy, so later changes to that list show through
        /// Symbols.
        /// </summary>
        private class TiqRequest
        {
            public List<string> Symbols { get; }
            public TiqRequest(List<string> symbols) { Symbols = symbols; }
        }

        /// <summary>
        /// Mutable per-trail state: entry and high-water prices, direction, activation and trail
        /// percentages, whether the trail is armed, starting shares, a count of takes with Gains
        /// and Sizes arrays, and a local stop order id.
        /// </summary>
        private class ManagedTrail
        {
            public decimal Entry, HighWater;
            public bool IsLong;
            public decimal ActivatePercent, TrailPercent;
            public bool Armed;
            public decimal StartShares;
            public int TakesTaken;
            public decimal[] Gains;
            public decimal[] Sizes;
            public string StopLocalOrderId;
        }

        /// <summary>
        /// Per account and plan: the buy and short orders with their cancel-sent flags, card notes,
        /// footer, protection flags and a Version counter.
        /// </summary>
        private sealed class RsPair
        {
            public Account Account;
            public CyleNia.TIProGUI.ChartV2.RsTradePlan Plan;
            public MoneyMachineSettingsClass Settings;
            public string Group = "", Symbol = "";
            public TradeOrder BuyOrder, ShortOrder;
            public bool BuyCancelSent, ShortCancelSent;       // we asked once
            public string BuyNote = "", ShortNote = "";       // what the card says now
            public string Footer = "";                        // outcome
            public bool BuyProtected, ShortProtected;
            public bool BothFilledSaid;

            public int Version;
        }
    }
}
