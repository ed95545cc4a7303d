/*
 * Turns an entry signal for one symbol into an open position record and an entry order, or drops
 * the signal when a gate refuses it. CreateSymbolPosition first settles the side, which is either
 * given, picked for the strategy or flipped by the reversal step, and then runs the closing-time,
 * loss-pause, short-ban, broker and chase checks. Each of those refusals removes the symbol from
 * the two pending-entry lists before returning. A closed record for the symbol is banked and reset
 * in place; otherwise CreateMoneyMachineSymbolPosition builds a new one that is appended to
 * _moneyMachineSymbolPositions. The set _timoReversingNow carries a reversal mark from the side
 * decision to the record, where removing the mark sets TimoReversed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using EvvoTia;
using EvvoTia.MoneyMachine;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MoneyMachine.Ports;

namespace EvvoTia {
    public partial class MoneyMachineSessionClass : TopListRequest.Listener {
        /// <summary>
        /// Entry point for one symbol's new position. shares is a size that is signed below from
        /// the chosen side. A given shortSide forces the side and also skips the reversal step.
        /// strategy falls back to the session settings, and topCall is stored on the record.
        /// </summary>
        private void CreateSymbolPosition(string symbol, int rank, decimal shares, double lastPrice, bool useTradeWave, MoneyMachineSettingsClass strategy = null, bool? shortSide = null, bool topCall = false) {
            strategy = (strategy ?? _moneyMachineSettings);
            bool bargainHit = false;
            string closedKey;
            HashSet<string> lockedSet;
            // Once TimoFloor says entries are closed for the day, the signal is dropped. The
            // symbol leaves both pending-entry lists, and the journal note is written at most once
            // per symbol per local day.
            if (TimoFloor.EntriesClosed(IsTimoSession, TimoClosing, CyleNia.TIProGUI.GuiEnvironment.IsMarketOpenNow(), TimoMinutesSinceOpen())) {
                _enteringSymbolPositions.RemoveAll((string x) => {
                    return (x == symbol);
                });
                _enteringTradeWavePositions.RemoveAll((TradeWaveSymbolPosition x) => {
                    return ((x != null) && (x.Symbol == symbol));
                });
                DateTime today = DateTime.Today;
                // The key is today's local date as yyyy-MM-dd, a '|' and the symbol. A repeat
                // signal on the same day finds the key already present, so Add returns false and
                // nothing is written, while the next day gets a fresh note.
                closedKey = (today.ToString("yyyy-MM-dd") + ("|" + symbol));
                lockedSet = _timoClosedEntrySaid;
                bool lockTaken = false;
                try {
                    // Monitor.Enter with the lockTaken flag is the expanded form of a lock block:
                    // Exit in finally runs only if the lock was really acquired.
                    System.Threading.Monitor.Enter(lockedSet, ref lockTaken);
                    if (_timoClosedEntrySaid.Add(closedKey)) {
                        _journal.Write(_account, (symbol + " not entered - TIGmo is closing for the day."));
                    }
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(lockedSet);
                    }
                }
                return;
            }
            // With no forced side, TimoAddSide picks one for this strategy and symbol. It may
            // still return null, and then the session default _createShortPositions applies below.
            if (!shortSide.HasValue) {
                shortSide = TimoAddSide(strategy, symbol);
            }
            // TimoAddNow is read before TimoAddUsed is called, and its result is only passed on to
            // TimoChaseHolds.
            bool reverse = TimoAddNow(strategy, symbol);
            TimoAddUsed(strategy, symbol);
            // A forced or picked side wins; with neither, the session default decides.
            bool createShortPositions = shortSide ?? _createShortPositions;
            // This runs only when no side was forced or picked. It clears any stale reversal mark
            // for the symbol first, so a mark reaches the record only if the reversal step below
            // sets it again.
            if (!shortSide.HasValue) {
                HashSet<string> reversingNow = _timoReversingNow;
                bool lockTaken2 = false;
                try {
                    System.Threading.Monitor.Enter(reversingNow, ref lockTaken2);
                    _timoReversingNow.Remove(symbol);
                }
                finally {
                    if (lockTaken2) {
                        System.Threading.Monitor.Exit(reversingNow);
                    }
                }
            }
            bool flag2;
            // The reversal step runs only for an unforced side, with auto trading on, strategy
            // pacing enabled and TimoReverseNow true. It never runs for rules whose name starts
            // with the 'TIGmo shorts:' prefix, compared ordinally.
            if ((!shortSide.HasValue) && (_autoTradingRunning && strategy?.TimoPacing == true) && TimoReverseNow()) {
                if (!((strategy?.RuleName ?? "").StartsWith("TIGmo shorts:", StringComparison.Ordinal))) {
                    flag2 = TimoReverseLive();
                    bool createShortPositions2 = createShortPositions;
                    bool newIsLong = true;
                    double newPrice = lastPrice;
                    bool halted = TimoHaltedToday(symbol);
                    bool reverseLive = flag2;
                    string symbol2 = symbol;
                    double? dayMove;
                    // The move from the open is only looked up when the reverse is live; otherwise
                    // SideFor gets null for it.
                    if (!flag2) {
                        dayMove = null;
                    }
                    else {
                        dayMove = TimoDayMoveFromOpen(symbol, lastPrice);
                    }
                    // SideFor returns the side to enter, where true means short, or null to skip
                    // this entry. It is given the default side, a long new entry at the last
                    // price, whether the symbol halted today, the live flag and the day move.
                    bool? reverseShort = TimoReverse.SideFor(createShortPositions2, newIsLong, newPrice, halted, reverseLive, symbol2, dayMove);
                    // A null answer clears the symbol from the pending lists and hands it to
                    // TimoReverseOnBackup, and no position is made here.
                    if (!reverseShort.HasValue) {
                        _enteringSymbolPositions.RemoveAll((string x) => {
                            return (x == symbol);
                        });
                        _enteringTradeWavePositions.RemoveAll((TradeWaveSymbolPosition x) => {
                            return ((x != null) && (x.Symbol == symbol));
                        });
                        TimoReverseOnBackup(symbol, strategy);
                        return;
                    }
                    // Turning a long default into a short halves the size and rounds down. For
                    // example, 7 shares become 3, and 1 share becomes 0, which drops the entry.
                    if (reverseShort.Value && !createShortPositions) {
                        shares = Math.Floor(shares * 0.5m);
                        if (shares < 1m) {
                            _enteringSymbolPositions.RemoveAll((string x) => {
                                return (x == symbol);
                            });
                            _enteringTradeWavePositions.RemoveAll((TradeWaveSymbolPosition x) => {
                                return ((x != null) && (x.Symbol == symbol));
                            });
                            return;
                        }
                    }
                    // The chosen side replaces the default. The symbol leaves _timoExtended, so
                    // that set no longer makes the journal line below call this entry 'limit'. The
                    // symbol is then marked in _timoReversingNow for the record setup to consume.
                    createShortPositions = reverseShort.Value;
                    _timoExtended.Remove(symbol);
                    lockedSet = _timoReversingNow;
                    bool lockTaken3 = false;
                    try {
                        System.Threading.Monitor.Enter(lockedSet, ref lockTaken3);
                        _timoReversingNow.Add(symbol);
                    }
                    finally {
                        if (lockTaken3) {
                            System.Threading.Monitor.Exit(lockedSet);
                        }
                    }
                }
            }
            // Guard-only mode, a loss pause for the symbol, a short on a symbol barred from shorts
            // today, or a blocked live entry each drop the signal. flag2 is reused here, so the
            // loss check runs only when guard-only mode is off.
            if (_autoTradingRunning) {
                flag2 = _timoGuardOnly;
                if (!flag2) {
                    flag2 = EntriesPausedForLoss(symbol);
                }
                if (flag2 || ((createShortPositions && TimoNoShortToday(symbol)) || TimoLiveEntryBlocked)) {
                    _enteringSymbolPositions.RemoveAll((string x) => {
                        return (x == symbol);
                    });
                    _enteringTradeWavePositions.RemoveAll((TradeWaveSymbolPosition x) => {
                        return ((x != null) && (x.Symbol == symbol));
                    });
                    return;
                }
            }
            // Record setup and the entry order happen only while auto trading runs; otherwise the
            // call ends without a position.
            if (_autoTradingRunning) {
                // With the broker reported down for this symbol, the entry is dropped before any
                // record is touched.
                if (BrokerDownForEntry(symbol)) {
                    _enteringSymbolPositions.RemoveAll((string x) => {
                        return (x == symbol);
                    });
                    _enteringTradeWavePositions.RemoveAll((TradeWaveSymbolPosition x) => {
                        return ((x != null) && (x.Symbol == symbol));
                    });
                    return;
                }
                // When TimoChaseHolds says to hold off, the symbol's bargain-hit entry is removed
                // along with its pending entries, so a later attempt starts without it.
                if (TimoChaseHolds(strategy, symbol, lastPrice, createShortPositions, reverse)) {
                    _timoBargainHit.TryRemove(symbol, out bargainHit);
                    _enteringSymbolPositions.RemoveAll((string x) => {
                        return (x == symbol);
                    });
                    _enteringTradeWavePositions.RemoveAll((TradeWaveSymbolPosition x) => {
                        return ((x != null) && (x.Symbol == symbol));
                    });
                    return;
                }
                // A closed record for the same symbol is reused in place rather than adding
                // another record to the list.
                MoneyMachineSymbolPositionClass moneyMachineSymbolPositionClass = _moneyMachineSymbolPositions.Find((MoneyMachineSymbolPositionClass x) => {
                    return ((x != null) && ((x.Symbol == symbol) && (x.Open == false)));
                });
                if (moneyMachineSymbolPositionClass != null) {
                    // What RecordProfit returns for the old record is added to
                    // _realizedFromReusedRecords before its fields are overwritten below.
                    _realizedFromReusedRecords += RecordProfit(moneyMachineSymbolPositionClass);
                    // A record that was filled is also banked as a trade, under the list's own
                    // lock; one that never filled adds no trade.
                    if (!TimoNeverFilled(moneyMachineSymbolPositionClass)) {
                        List<CalrarelTrade> timoBankedTrades = _timoBankedTrades;
                        bool lockTaken4 = false;
                        try {
                            System.Threading.Monitor.Enter(timoBankedTrades, ref lockTaken4);
                            _timoBankedTrades.Add(TimoTradeOf(moneyMachineSymbolPositionClass));
                        }
                        finally {
                            if (lockTaken4) {
                                System.Threading.Monitor.Exit(timoBankedTrades);
                            }
                        }
                    }
                    // A record that left through an opportunity exit at a known price counts as a
                    // comeback. A missing count starts at 0, so the first such re-entry stores 1.
                    if (moneyMachineSymbolPositionClass.TimoOpportunityExit) {
                        double? exitPrice = moneyMachineSymbolPositionClass.ExitPrice;
                        if (exitPrice.HasValue) {
                            Dictionary<string, int> timoComebacks = _timoComebacks;
                            bool lockTaken5 = false;
                            try {
                                System.Threading.Monitor.Enter(timoComebacks, ref lockTaken5);
                                int v;
                                _timoComebacks[symbol] = ((_timoComebacks.TryGetValue(symbol, out v) ? v : 0) + 1);
                            }
                            finally {
                                if (lockTaken5) {
                                    System.Threading.Monitor.Exit(timoComebacks);
                                }
                            }
                            // The back-in-line note, built from the old exit price and the new
                            // last price, is journaled only when the strategy does not use pacing.
                            if (!((strategy?.TimoPacing == true))) {
                                IMoneyMachineJournal journal = _journal;
                                Account account = _account;
                                string item1 = symbol;
                                exitPrice = moneyMachineSymbolPositionClass.ExitPrice;
                                journal.Write(account, TimoOpportunity.BackInLine(item1, exitPrice.Value, lastPrice));
                            }
                        }
                    }
                    // Besides the fields the factory also sets, the reset clears fields that only
                    // a used record carries, such as TakenProfitDollars,
                    // AwaitingExitFillBeforeEntry and ReversalExitOrderKey. Settings are copied
                    // again from strategy, so a reused record follows the strategy of this entry.
                    moneyMachineSymbolPositionClass.TakenProfitDollars = 0.0;
                    moneyMachineSymbolPositionClass.Rank = rank;
                    // Shares carries the side in its sign and EntryShares carries the size. For
                    // example, 100 shares short gives Shares -100 and EntryShares 100.
                    moneyMachineSymbolPositionClass.Shares = shares * (createShortPositions ? -1 : 1);
                    moneyMachineSymbolPositionClass.EntryShares = Math.Abs(shares);
                    moneyMachineSymbolPositionClass.ProfitTakesTaken = 0;
                    moneyMachineSymbolPositionClass.TimoScaleCuts = 0;
                    moneyMachineSymbolPositionClass.TimoThirdsRunning = false;
                    moneyMachineSymbolPositionClass.TimoScaleFirstStop = null;
                    moneyMachineSymbolPositionClass.TimoScaleFirstCutAt = null;
                    // Each of the three profit-take tiers copies a gain percent, a size percent
                    // and a minimum dollar gain from the strategy.
                    moneyMachineSymbolPositionClass.ProfitTakeGainPercent1 = strategy.ProfitTakeGainPercent1;
                    moneyMachineSymbolPositionClass.ProfitTakeSizePercent1 = strategy.ProfitTakeSizePercent1;
                    moneyMachineSymbolPositionClass.ProfitTakeGainPercent2 = strategy.ProfitTakeGainPercent2;
                    moneyMachineSymbolPositionClass.ProfitTakeSizePercent2 = strategy.ProfitTakeSizePercent2;
                    moneyMachineSymbolPositionClass.ProfitTakeGainPercent3 = strategy.ProfitTakeGainPercent3;
                    moneyMachineSymbolPositionClass.ProfitTakeSizePercent3 = strategy.ProfitTakeSizePercent3;
                    moneyMachineSymbolPositionClass.ProfitTakeMinimumGainDollars1 = strategy.ProfitTakeMinimumGainDollars1;
                    moneyMachineSymbolPositionClass.ProfitTakeMinimumGainDollars2 = strategy.ProfitTakeMinimumGainDollars2;
                    moneyMachineSymbolPositionClass.ProfitTakeMinimumGainDollars3 = strategy.ProfitTakeMinimumGainDollars3;
                    moneyMachineSymbolPositionClass.LastPrice = lastPrice;
                    moneyMachineSymbolPositionClass.EntryPrice = lastPrice;
                    moneyMachineSymbolPositionClass.ShortPosition = createShortPositions;
                    // Only the extreme that matters for the side is seeded with the entry price. A
                    // long starts its high at lastPrice with no low, and a short does the reverse.
                    if (createShortPositions) {
                        moneyMachineSymbolPositionClass.CurrentHigh = null;
                        moneyMachineSymbolPositionClass.CurrentLow = lastPrice;
                        moneyMachineSymbolPositionClass.PreviousHigh = null;
                        moneyMachineSymbolPositionClass.PreviousLow = lastPrice;
                    }
                    else {
                        moneyMachineSymbolPositionClass.CurrentHigh = lastPrice;
                        moneyMachineSymbolPositionClass.CurrentLow = null;
                        moneyMachineSymbolPositionClass.PreviousHigh = lastPrice;
                        moneyMachineSymbolPositionClass.PreviousLow = null;
                    }
                    // Entry time is taken in the market time zone, the same clock the factory
                    // uses.
                    moneyMachineSymbolPositionClass.EntryTime = CyleNia.TIProGUI.GuiEnvironment.GetNowInMarketTimeZone();
                    moneyMachineSymbolPositionClass.EntryPriceUpdated = false;
                    moneyMachineSymbolPositionClass.AwaitingExitFillBeforeEntry = false;
                    moneyMachineSymbolPositionClass.ReversalExitOrderKey = null;
                    moneyMachineSymbolPositionClass.StopPrice = null;
                    moneyMachineSymbolPositionClass.ForcedStopPrice = null;
                    moneyMachineSymbolPositionClass.ForcedStopPriceUpdated = false;
                    moneyMachineSymbolPositionClass.ForcedStopExit = false;
                    moneyMachineSymbolPositionClass.NeverReverse = false;
                    moneyMachineSymbolPositionClass.ProtectiveStopExit = false;
                    moneyMachineSymbolPositionClass.ProtectiveStopReversedCount = 0;
                    // Removing the symbol from _timoReversingNow both reads and consumes the
                    // reversal mark. TimoReversed is true only if the symbol was marked, and the
                    // mark cannot carry over to a later entry.
                    lockedSet = _timoReversingNow;
                    bool lockTaken6 = false;
                    try {
                        System.Threading.Monitor.Enter(lockedSet, ref lockTaken6);
                        moneyMachineSymbolPositionClass.TimoReversed = _timoReversingNow.Remove(symbol);
                    }
                    finally {
                        if (lockTaken6) {
                            System.Threading.Monitor.Exit(lockedSet);
                        }
                    }
                    moneyMachineSymbolPositionClass.TimoTopCall = topCall;
                    // Exit and trailing-stop state from the previous trade is cleared so the new
                    // entry begins with no exit, no active trail and zero reversal counts.
                    moneyMachineSymbolPositionClass.ExitPrice = null;
                    moneyMachineSymbolPositionClass.ExitTime = null;
                    moneyMachineSymbolPositionClass.ExitPriceUpdated = false;
                    moneyMachineSymbolPositionClass.TrailingStopActivationAmount = null;
                    moneyMachineSymbolPositionClass.TrailingStopActivated = false;
                    moneyMachineSymbolPositionClass.TrailingStopPercent = null;
                    moneyMachineSymbolPositionClass.TrailingStopPercentRecalculated = false;
                    moneyMachineSymbolPositionClass.TrailingStopAmount = null;
                    moneyMachineSymbolPositionClass.TrailingStopAmountUpdated = false;
                    moneyMachineSymbolPositionClass.TrailingStopExit = false;
                    moneyMachineSymbolPositionClass.ReEntryBlocked = false;
                    moneyMachineSymbolPositionClass.TrailingStopReversedCount = 0;
                    moneyMachineSymbolPositionClass.ManualExit = false;
                    // Re-entry timeouts and the TradeWave band settings come straight from
                    // strategy, while the TradeWave stop price and its updated flag are cleared.
                    moneyMachineSymbolPositionClass.ManualExitReentryTimeoutMinutes = strategy.ManualExitReentryTimeoutMinutes;
                    moneyMachineSymbolPositionClass.UseTradeWave = strategy.UseTradeWave;
                    moneyMachineSymbolPositionClass.TradeWaveTimeFrame = strategy.TradeWaveTimeFrame;
                    moneyMachineSymbolPositionClass.TradeWaveCloudNumber = strategy.TradeWaveCloudNumber;
                    moneyMachineSymbolPositionClass.TradeWaveCloseAboveTop = strategy.TradeWaveCloseAboveTop;
                    moneyMachineSymbolPositionClass.TradeWaveCloseAboveBottom = strategy.TradeWaveCloseAboveBottom;
                    moneyMachineSymbolPositionClass.TradeWaveExcludeDistanceAboveTopPercent = strategy.TradeWaveExcludeDistanceAboveTopPercent;
                    moneyMachineSymbolPositionClass.TradeWaveExcludeDistanceBetweenBands = strategy.TradeWaveExcludeDistanceBetweenBands;
                    moneyMachineSymbolPositionClass.TradeWaveCloseBelowTop = strategy.TradeWaveCloseBelowTop;
                    moneyMachineSymbolPositionClass.TradeWaveCloseBelowBottom = strategy.TradeWaveCloseBelowBottom;
                    moneyMachineSymbolPositionClass.TradeWaveReentryTimeoutMinutes = strategy.TradeWaveReentryTimeoutMinutes;
                    moneyMachineSymbolPositionClass.TradeWavePreMarket = strategy.TradeWavePreMarket;
                    moneyMachineSymbolPositionClass.TradeWavePostMarket = strategy.TradeWavePostMarket;
                    moneyMachineSymbolPositionClass.TradeWaveStopPrice = null;
                    moneyMachineSymbolPositionClass.TradeWaveStopPriceUpdated = false;
                    moneyMachineSymbolPositionClass.PriceDropBufferPercent = strategy.PriceDropBufferPercent;
                    moneyMachineSymbolPositionClass.PriceDropMinimumDollars = strategy.PriceDropMinimumDollars;
                    moneyMachineSymbolPositionClass.ForcedPriceDropBufferPercent = strategy.ForcedPriceDropBufferPercent;
                    moneyMachineSymbolPositionClass.MaxLossPerTradeDollars = strategy.MaxLossPerTradeDollars;
                    moneyMachineSymbolPositionClass.ForcedPriceDropMinimumDollars = strategy.ForcedPriceDropMinimumDollars;
                    moneyMachineSymbolPositionClass.ForcedExitReentryTimeoutMinutes = strategy.ForcedExitReentryTimeoutMinutes;
                    moneyMachineSymbolPositionClass.RankAdjustmentMinutes = strategy.RankAdjustmentMinutes;
                    moneyMachineSymbolPositionClass.RankAdjustmentPositions = strategy.RankAdjustmentPositions;
                    moneyMachineSymbolPositionClass.ProtectiveStopReverse = strategy.ProtectiveStopReverse;
                    moneyMachineSymbolPositionClass.ProtectiveStopReverseTimes = strategy.ProtectiveStopReverseTimes;
                    moneyMachineSymbolPositionClass.UseTrailingStop = strategy.UseTrailingStop;
                    moneyMachineSymbolPositionClass.TrailingStopPriceIncreaseActivationPercent = strategy.TrailingStopPriceIncreaseActivationPercent;
                    moneyMachineSymbolPositionClass.TrailingStopInitialPercent = strategy.TrailingStopInitialPercent;
                    moneyMachineSymbolPositionClass.TrailingStopPriceIncreaseAdjustPercent = strategy.TrailingStopPriceIncreaseAdjustPercent;
                    moneyMachineSymbolPositionClass.TrailingStopTightenPercent = strategy.TrailingStopTightenPercent;
                    moneyMachineSymbolPositionClass.TrailingStopMinimumPercent = strategy.TrailingStopMinimumPercent;
                    moneyMachineSymbolPositionClass.TrailingStopReverse = strategy.TrailingStopReverse;
                    moneyMachineSymbolPositionClass.TrailingStopReverseTimes = strategy.TrailingStopReverseTimes;
                    moneyMachineSymbolPositionClass.TrailingStopSymbolPositions = strategy.TrailingStopSymbolPositions;
                    moneyMachineSymbolPositionClass.TrailingStopPullbackPercent = strategy.TrailingStopPullbackPercent;
                    // The custom stop, lane, smart trail and play helpers get the record after its
                    // stop and trailing fields are copied from strategy. They run before the
                    // re-entry, time-decay and opportunity fields below are set.
                    ApplyCustomStop(moneyMachineSymbolPositionClass, strategy, lastPrice);
                    TimoApplyLane(moneyMachineSymbolPositionClass, strategy, lastPrice);
                    ApplySmartTrail(moneyMachineSymbolPositionClass, strategy);
                    TimoApplyPlay(moneyMachineSymbolPositionClass, strategy, lastPrice);
                    moneyMachineSymbolPositionClass.ReEntryAboveExitPricePercent = strategy.ReEntryAboveExitPricePercent;
                    moneyMachineSymbolPositionClass.ReEntryExceedsMaxPositions = strategy.ReEntryExceedsMaxPositions;
                    moneyMachineSymbolPositionClass.ExitPositionOnStop = strategy.ExitPositionsOnStop;
                    moneyMachineSymbolPositionClass.UsePriceAlertForEntry = strategy.UsePriceAlertsForEntry;
                    moneyMachineSymbolPositionClass.UseAlertForEntry = strategy.UseAlertsForEntry;
                    moneyMachineSymbolPositionClass.UseRaceForEntry = strategy.UseRaceForEntry;
                    moneyMachineSymbolPositionClass.UseRaceForExit = strategy.UseRaceForExit;
                    moneyMachineSymbolPositionClass.TimeDecayExitAfterMinutes = strategy.TimeDecayExitAfterMinutes;
                    moneyMachineSymbolPositionClass.TimeDecayExitRequiredGainPercent = strategy.TimeDecayExitRequiredGainPercent;
                    moneyMachineSymbolPositionClass.TimeDecayExitRequiredGainDollars = strategy.TimeDecayExitRequiredGainDollars;
                    moneyMachineSymbolPositionClass.TimeDecayExitReentryTimeoutMinutes = strategy.TimeDecayExitReentryTimeoutMinutes;
                    moneyMachineSymbolPositionClass.TestedExitAfterMinutes = strategy.TestedExitAfterMinutes;
                    moneyMachineSymbolPositionClass.TestedExitMinutesBeforeClose = strategy.TestedExitMinutesBeforeClose;
                    moneyMachineSymbolPositionClass.TestedExitAtGainPercent = strategy.TestedExitAtGainPercent;
                    // Time-decay exit state is cleared, including any earlier stay-in-position
                    // response time.
                    moneyMachineSymbolPositionClass.TimeDecayExit = false;
                    moneyMachineSymbolPositionClass.TimeDecayExitStayInPositionRespondedTime = null;
                    moneyMachineSymbolPositionClass.TimoOpportunityCost = strategy.TimoOpportunityCost;
                    moneyMachineSymbolPositionClass.TimoStallMinutes = strategy.TimoStallMinutes;
                    moneyMachineSymbolPositionClass.TimoComebackPercent = strategy.TimoComebackPercent;
                    // A new TimoOpportunity.Mark replaces the old one, and the opportunity-exit
                    // and runner flags are reset, so opportunity tracking for the re-entry starts
                    // fresh.
                    moneyMachineSymbolPositionClass.TimoMark = new TimoOpportunity.Mark();
                    moneyMachineSymbolPositionClass.TimoOpportunityExit = false;
                    moneyMachineSymbolPositionClass.TimoRunner = false;
                    moneyMachineSymbolPositionClass.TimoRunnerFloor = null;
                    moneyMachineSymbolPositionClass.StrategyName = ArmName(strategy);
                    // Open is set last, once every field reflects the new entry.
                    moneyMachineSymbolPositionClass.Open = true;
                }
                else {
                    // The factory signs Shares and seeds the high and low from the session-wide
                    // _createShortPositions, not from the side passed in. When this entry's side
                    // differs, the lines below re-sign the size and reseed the extremes. For
                    // example, with a long default and a short entry of 100 shares, Shares goes
                    // from 100 to -100, CurrentHigh to null and CurrentLow to lastPrice.
                    MoneyMachineSymbolPositionClass moneyMachineSymbolPositionClass2 = CreateMoneyMachineSymbolPosition(symbol, rank, shares, lastPrice, false, createShortPositions, strategy);
                    moneyMachineSymbolPositionClass2.TimoTopCall = topCall;
                    if (createShortPositions != _createShortPositions) {
                        moneyMachineSymbolPositionClass2.Shares = Math.Abs(shares) * (createShortPositions ? -1 : 1);
                        moneyMachineSymbolPositionClass2.CurrentHigh = (createShortPositions ? null : (double?)lastPrice);
                        moneyMachineSymbolPositionClass2.PreviousHigh = moneyMachineSymbolPositionClass2.CurrentHigh;
                        moneyMachineSymbolPositionClass2.CurrentLow = (createShortPositions ? lastPrice : default(double?));
                        moneyMachineSymbolPositionClass2.PreviousLow = moneyMachineSymbolPositionClass2.CurrentLow;
                    }
                    // A new record is appended only after its side is settled.
                    _moneyMachineSymbolPositions.Add(moneyMachineSymbolPositionClass2);
                }
                // The journal calls the entry 'limit' only when CalrarelLiveMarketOnly is off and
                // one of three things holds: the strategy uses limit entries, the symbol is in
                // _timoExtended, or passive off-hours entry applies while the market is closed.
                // Otherwise it says 'market'. The share count printed is the size after any
                // halving.
                _journal.Write(_account, string.Format("{0} {1} {2} position created with {3} share(s).", symbol, (!createShortPositions) ? "Long" : "Short", (!CalrarelLiveMarketOnly && (strategy.UseLimitEntries || _timoExtended.Contains(symbol) || _moneyMachineSettings.EntryPassiveOffHours && !CyleNia.TIProGUI.GuiEnvironment.IsMarketOpenNow())) ? "limit" : "market", shares));
                // The sizing explanation is checked only when the session settings turn on pacing
                // or tide side, and only for ABS position sizing.
                if (((_moneyMachineSettings?.TimoPacing ?? false) || ((_moneyMachineSettings?.TimoTideSide ?? false)))) {
                    if (strategy.PositionSizingMode == GuiEnvironment.MMPositionSizing.ABS) {
                        Tuple<decimal, decimal, decimal, decimal> s;
                        // A symbol with no _entrySizing entry leaves s null, so every sizing value
                        // reaches WhySmaller as null. The tuple's items are passed in the order 1,
                        // 4, 2, 3, and a missing day move also goes as null.
                        _entrySizing.TryGetValue(symbol, out s);
                        string whySmaller = TimoTide.WhySmaller(symbol, (decimal)strategy.PositionSize, s?.Item1, s?.Item4, s?.Item2, s?.Item3, _timoDayMove.TryGetValue(symbol, out var v) ? ((double?)v) : null, shares, lastPrice);
                        // A null reason writes nothing to the journal.
                        if (whySmaller != null) {
                            _journal.Write(_account, ("TIGmo says: " + whySmaller));
                        }
                    }
                }
                // One-stock strategies get an extra journal line before the order goes out.
                if (MmOneStock.IsOneStock(strategy)) {
                    _journal.Write(_account, ("TIGmo journal: " + symbol + " from the Auto Chart Trade - order going out."));
                }
                // The order takes a long flag, the inverse of the short choice, and the unsigned
                // size, so the side travels in the flag rather than the sign.
                PlaceEntryOrder(symbol, !createShortPositions, Math.Abs(shares), lastPrice, false);
            }
        }

        /// <summary>
        /// Builds a fresh, open record for symbol from strategy, or from the session settings when
        /// strategy is null. shortPosition only sets ShortPosition; the sign of Shares and the
        /// seeded high or low follow _createShortPositions. A caller entering against that default
        /// must therefore correct them, as CreateSymbolPosition does. The record is returned
        /// without being added to any list.
        /// </summary>
        public MoneyMachineSymbolPositionClass CreateMoneyMachineSymbolPosition(string symbol, int rank, decimal shares, double lastPrice, bool entryPriceUpdated, bool shortPosition, MoneyMachineSettingsClass strategy = null) {
            strategy = (strategy ?? _moneyMachineSettings);
            MoneyMachineSymbolPositionClass position = new MoneyMachineSymbolPositionClass
            {
                Symbol = symbol,
                StrategyName = ArmName(strategy),
                Rank = rank,
                Open = true,
                Shares = (shares * (_createShortPositions ? -1 : 1)),
                EntryShares = Math.Abs(shares),
                ProfitTakesTaken = 0,
                TimoScaleCuts = 0,
                TimoThirdsRunning = false,
                TimoScaleFirstStop = null,
                TimoScaleFirstCutAt = null,
                ProfitTakeGainPercent1 = strategy.ProfitTakeGainPercent1,
                ProfitTakeSizePercent1 = strategy.ProfitTakeSizePercent1,
                ProfitTakeGainPercent2 = strategy.ProfitTakeGainPercent2,
                ProfitTakeSizePercent2 = strategy.ProfitTakeSizePercent2,
                ProfitTakeMinimumGainDollars1 = strategy.ProfitTakeMinimumGainDollars1,
                ProfitTakeMinimumGainDollars2 = strategy.ProfitTakeMinimumGainDollars2,
                ProfitTakeMinimumGainDollars3 = strategy.ProfitTakeMinimumGainDollars3,
                ProfitTakeGainPercent3 = strategy.ProfitTakeGainPercent3,
                ProfitTakeSizePercent3 = strategy.ProfitTakeSizePercent3,
                LastPrice = lastPrice,
                EntryPrice = lastPrice,
                ShortPosition = shortPosition,
                CurrentHigh = ((!_createShortPositions) ? lastPrice : default(double?)),
                CurrentLow = (_createShortPositions ? lastPrice : default(double?)),
                PreviousHigh = ((!_createShortPositions) ? lastPrice : default(double?)),
                PreviousLow = (_createShortPositions ? lastPrice : default(double?)),
                EntryTime = GuiEnvironment.GetNowInMarketTimeZone(),
                EntryPriceUpdated = entryPriceUpdated,
                StopPrice = null,
                ForcedStopPrice = null,
                ForcedStopPriceUpdated = false,
                ForcedStopExit = false,
                NeverReverse = false,
                ProtectiveStopExit = false,
                ProtectiveStopReversedCount = 0,
                ExitPrice = null,
                ExitTime = null,
                ExitPriceUpdated = false,
                TrailingStopActivationAmount = null,
                TrailingStopActivated = false,
                TrailingStopPercent = null,
                TrailingStopPercentRecalculated = false,
                TrailingStopAmount = null,
                TrailingStopAmountUpdated = false,
                TrailingStopExit = false,
                ReEntryBlocked = false,
                TrailingStopReversedCount = 0,
                ManualExit = false,
                ManualExitReentryTimeoutMinutes = strategy.ManualExitReentryTimeoutMinutes,
                UseTradeWave = strategy.UseTradeWave,
                TradeWaveTimeFrame = strategy.TradeWaveTimeFrame,
                TradeWaveCloudNumber = strategy.TradeWaveCloudNumber,
                TradeWaveCloseAboveTop = strategy.TradeWaveCloseAboveTop,
                TradeWaveCloseAboveBottom = strategy.TradeWaveCloseAboveBottom,
                TradeWaveExcludeDistanceAboveTopPercent = strategy.TradeWaveExcludeDistanceAboveTopPercent,
                TradeWaveExcludeDistanceBetweenBands = strategy.TradeWaveExcludeDistanceBetweenBands,
                TradeWaveCloseBelowTop = strategy.TradeWaveCloseBelowTop,
                TradeWaveCloseBelowBottom = strategy.TradeWaveCloseBelowBottom,
                TradeWaveReentryTimeoutMinutes = strategy.TradeWaveReentryTimeoutMinutes,
                TradeWavePreMarket = strategy.TradeWavePreMarket,
                TradeWavePostMarket = strategy.TradeWavePostMarket,
                TradeWaveStopPrice = null,
                TradeWaveStopPriceUpdated = false,
                PriceDropBufferPercent = strategy.PriceDropBufferPercent,
                PriceDropMinimumDollars = strategy.PriceDropMinimumDollars,
                ForcedPriceDropBufferPercent = strategy.ForcedPriceDropBufferPercent,
                MaxLossPerTradeDollars = strategy.MaxLossPerTradeDollars,
                ForcedPriceDropMinimumDollars = strategy.ForcedPriceDropMinimumDollars,
                ForcedExitReentryTimeoutMinutes = strategy.ForcedExitReentryTimeoutMinutes,
                RankAdjustmentMinutes = strategy.RankAdjustmentMinutes,
                RankAdjustmentPositions = strategy.RankAdjustmentPositions,
                ProtectiveStopReverse = strategy.ProtectiveStopReverse,
                ProtectiveStopReverseTimes = strategy.ProtectiveStopReverseTimes,
                TrailingStopPriceIncreaseActivationPercent = strategy.TrailingStopPriceIncreaseActivationPercent,
                TrailingStopInitialPercent = strategy.TrailingStopInitialPercent,
                UseTrailingStop = strategy.UseTrailingStop,
                TrailingStopPriceIncreaseAdjustPercent = strategy.TrailingStopPriceIncreaseAdjustPercent,
                TrailingStopTightenPercent = strategy.TrailingStopTightenPercent,
                TrailingStopMinimumPercent = strategy.TrailingStopMinimumPercent,
                TrailingStopReverse = strategy.TrailingStopReverse,
                TrailingStopReverseTimes = strategy.TrailingStopReverseTimes,
                TrailingStopSymbolPositions = strategy.TrailingStopSymbolPositions,
                TrailingStopPullbackPercent = strategy.TrailingStopPullbackPercent,
                ReEntryAboveExitPricePercent = strategy.ReEntryAboveExitPricePercent,
                ReEntryExceedsMaxPositions = strategy.ReEntryExceedsMaxPositions,
                ExitPositionOnStop = strategy.ExitPositionsOnStop,
                UsePriceAlertForEntry = strategy.UsePriceAlertsForEntry,
                UseAlertForEntry = strategy.UseAlertsForEntry,
                UseRaceForEntry = strategy.UseRaceForEntry,
                UseRaceForExit = strategy.UseRaceForExit,
                TimeDecayExitAfterMinutes = strategy.TimeDecayExitAfterMinutes,
                TimeDecayExitRequiredGainPercent = strategy.TimeDecayExitRequiredGainPercent,
                TimeDecayExitRequiredGainDollars = strategy.TimeDecayExitRequiredGainDollars,
                TimeDecayExitReentryTimeoutMinutes = strategy.TimeDecayExitReentryTimeoutMinutes,
                TestedExitAfterMinutes = strategy.TestedExitAfterMinutes,
                TestedExitMinutesBeforeClose = strategy.TestedExitMinutesBeforeClose,
                TestedExitAtGainPercent = strategy.TestedExitAtGainPercent,
                TimeDecayExit = false,
                TimeDecayExitStayInPositionRespondedTime = null,
                TimoOpportunityCost = strategy.TimoOpportunityCost,
                TimoStallMinutes = strategy.TimoStallMinutes,
                TimoComebackPercent = strategy.TimoComebackPercent
            };
            // As in the in-place reset, taking the symbol out of _timoReversingNow under its lock
            // both reports and consumes a pending reversal mark. A null symbol is looked up as an
            // empty string.
            lock (_timoReversingNow) {
                position.TimoReversed = _timoReversingNow.Remove(symbol ?? "");
            }
            // The helpers run last, on a record whose strategy settings are all copied, just
            // before it is returned.
            ApplyCustomStop(position, strategy, lastPrice);
            TimoApplyLane(position, strategy, lastPrice);
            ApplySmartTrail(position, strategy);
            TimoApplyPlay(position, strategy, lastPrice);
            return position;
        }
    }
}
