/*
 * Adopts positions already open in the session's account that the session does not track, and
 * decides whether a symbol may be entered again. A sweep walks the open positions, drops untracked
 * symbols that fail the Timo pacing, live-guard or hands-off checks, and adopts the rest through
 * AddNonManagedPosition, either at once or after an asynchronous TradeWave request.
 * AllowPositionReEntry and SkipThisExistingPosition judge entries from the records in
 * _moneyMachineSymbolPositions, the same list that ResetSymbolTopListDataFeeds uses to choose
 * which per-symbol data feeds to stop.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.TIProData;
using CyleNia.Logging;
using Newtonsoft.Json;
using CyleNia.TIProData.TradeWaveClient.Models;
using System.Threading;
using System.Collections.Concurrent;
using System.Speech.Synthesis;
using EvvoTia.MoneyMachine.Ports;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia
{
    public partial class MoneyMachineSessionClass : TopListRequest.Listener
    {
        /// <summary>
        /// Stops the feed of every symbol with no open tracked record, or every feed when stopAll
        /// is set, then drops each feed whose SymbolRequestToken is null, whether or not it was
        /// stopped in this pass.
        /// </summary>
        void ResetSymbolTopListDataFeeds(bool stopAll)
        {
            foreach (SymbolTopListDataFeed symbolTopListDataFeed in _symbolTopListDataFeeds)
            {
                if ((_moneyMachineSymbolPositions.Find(x => x != null && x.Symbol == symbolTopListDataFeed.Symbol && x.Open) == null) || stopAll)
                {
                    symbolTopListDataFeed.StopTopListDataFeed();
                }
            }
            _symbolTopListDataFeeds.RemoveAll(x => x.SymbolRequestToken == null);
        }
        void CheckForSymbolPositionsExitTime()
        {
            // Fires only while MinutesPostMarket is negative and at most 6 in magnitude: -4 starts
            // the countdown, while -7 and 0 do not.
            if (_autoTradingRunning && GuiEnvironment.IsMarketOpenNow() && GuiEnvironment.MinutesPostMarket() < 0 && Math.Abs(GuiEnvironment.MinutesPostMarket()) <= 6)
            {
                _host.StartCountdown();
            }
        }

        /// <summary>
        /// TryEnter does not wait, so an overlapping call returns at once instead of queueing, and
        /// the finally block releases the gate even when the sweep throws.
        /// </summary>
        void ProcessNonManagedPositions()
        {
            if (!Monitor.TryEnter(_nonManagedGate)) return;   // a sweep is already running for this session
            try { ProcessNonManagedPositionsOnce(); } finally { Monitor.Exit(_nonManagedGate); }
        }
        void ProcessNonManagedPositionsOnce()
        {
            if (!_autoTradingRunning) { return; }
            // Adoption runs only if at least one of auto-add, Timo pacing or the live guard is on.
            if (!(_moneyMachineSettings.AutoAddManualPositions || (_moneyMachineSettings?.TimoPacing ?? false) || TimoLiveGuard)) { return; }

            foreach (Position position in _positions.Open(SessionAccount))
            {
                // Checked again on each position so that stopping auto trading ends the sweep
                // partway through.
                if (!_autoTradingRunning) break;

                var mmsPosition = _moneyMachineSymbolPositions.Find(x => x != null && x.Symbol == position.Symbol);   // a tracked symbol is never adopted a second time
                // TimoPersonsNewTrade returns false on every path, so with pacing on and auto-add
                // off every untracked position is skipped here, after the call has done its own
                // marking and journaling.
                if (mmsPosition == null && (_moneyMachineSettings?.TimoPacing ?? false) && !TimoPersonsNewTrade(position) && !_moneyMachineSettings.AutoAddManualPositions) continue;   // Timo decides which positions are his
                if (mmsPosition == null && TimoLiveGuard && !TimoSavedExitFits(position)) continue;
                if (mmsPosition == null && (_moneyMachineSettings?.TimoPacing ?? false) && TimoHandsOff(position.Symbol)) continue;   // hands off this symbol

                if (mmsPosition == null)
                {
                    if (_moneyMachineSettings.UseTradeWave)
                    {
                        // _tryAddingTradeWavePositions holds symbols with a request in flight, so
                        // each symbol has at most one pending TradeWave request across sweeps.
                        if (!_tryAddingTradeWavePositions.Contains(position.Symbol))
                        {
                            _tryAddingTradeWavePositions.Add(position.Symbol);
                            // The continuation runs when the request finishes, which can be after
                            // this sweep has left the gate, so the add inside it repeats its own
                            // running check.
                            GetTradeWaveData(position.Symbol, _createShortPositions ? TradeWaveDirection.Sell : TradeWaveDirection.Buy).ContinueWith(task =>
                            {
                                if (task.Status == TaskStatus.RanToCompletion)
                                {
                                    try
                                    {
                                        // A position that the exit signal would close at once is
                                        // not adopted, and _skippedAddingTradeWavePositions makes
                                        // the journal line appear only once per symbol until the
                                        // symbol is adopted.
                                        if (task.Result.CanExit)
                                        {
                                            if (!_skippedAddingTradeWavePositions.Contains(position.Symbol))
                                            {
                                                _journal.Write(_account, $"Skipping adding {position.Symbol} existing position to this session because it would exit immediately on {GlobalDataSettings.TradeWaveLabel} exit signal.");
                                                _skippedAddingTradeWavePositions.Add(position.Symbol);
                                            }
                                        }
                                        else
                                        {
                                            AddNonManagedPosition(position);
                                            if (_skippedAddingTradeWavePositions.Contains(position.Symbol))
                                            {
                                                _skippedAddingTradeWavePositions.Remove(position.Symbol);
                                            }
                                        }
                                        // The pending mark is cleared here and again after every
                                        // outcome, so a faulted or cancelled request lets the
                                        // symbol be tried again on a later sweep.
                                        if (_tryAddingTradeWavePositions.Contains(position.Symbol))
                                        {
                                            _tryAddingTradeWavePositions.Remove(position.Symbol);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        TILogger.Error(ex.Message, ex, nameof(MoneyMachineSessionClass) + "." + nameof(ProcessNonManagedPositions), _account.Broker.Name(), _moneyMachineSettings);
                                        if (GuiEnvironment.DevelopmentMode)
                                        {
                                            _journal.Write(_account, ex.ToString());
                                        }
                                    }
                                }
                                else if (task.IsFaulted)
                                {
                                    // A cancelled request falls past both branches and only clears
                                    // the pending mark below.
                                    _journal.Write(_account, $"Get{GlobalDataSettings.TradeWaveLabel}: Error: {task.Exception?.GetBaseException().Message}");
                                }
                                _tryAddingTradeWavePositions.Remove(position.Symbol);
                            });
                        }
                    }
                    else
                    {
                        AddNonManagedPosition(position);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false on every path, so callers see no adoption from it; its effect is to mark
        /// untracked symbols as the person's own through TimoSayPersonsTrade.
        /// </summary>
        bool TimoPersonsNewTrade(Position position)
        {
            if (!(_moneyMachineSettings?.TimoPacing ?? false) || position?.Symbol == null) return false;
            if (TimoHandsOff(position.Symbol)) return false;                                  // Timo said so; leave it be
            if (TimoAddWatch.IsNow(position.Symbol) || TimoAddWatch.Waiting(_account?.Name, position.Symbol)) return false;
            var now = DateTime.Now;
            // The first call sets a three-minute window and loads the symbols that have saved exit
            // states, compared case-insensitively; a failed load is swallowed and leaves
            // _timoStartKnown as it was.
            if (DateTime.MinValue == _timoAdoptUntil)   // the first look after this session woke up
            {
                _timoAdoptUntil = now.AddMinutes(3);
                try { _timoStartKnown = new HashSet<string>(TimoExitStates().Keys, StringComparer.OrdinalIgnoreCase); } catch (Exception fileError) { fileError.ToString(); }
            }
            lock (_timoStartHeld)
            {
                // Inside the window a symbol without a saved exit state is the person's, and a
                // known one is held; for example, a session waking at 9:30 holds a saved symbol
                // seen at 9:31, then marks a new symbol seen at 9:40 because the window has ended
                // and it was never held.
                if (now <= _timoAdoptUntil && _timoStartKnown != null && !_timoStartKnown.Contains(position.Symbol))
                {
                    TimoSayPersonsTrade(position);
                    return false;
                }
                // When _timoStartKnown is null the first test fails, so every symbol seen inside
                // the window is held.
                if (now <= _timoAdoptUntil) { _timoStartHeld.Add(position.Symbol); return false; }
                if (_timoStartHeld.Contains(position.Symbol)) return false;
            }
            TimoSayPersonsTrade(position);
            return false;
        }

        void TimoSayPersonsTrade(Position position)
        {
            if (position?.Symbol == null) return;
            TimoPersonMark(position.Symbol);
            TimoHandsLoad();
            // A symbol whose hand is still the default value is set to Off and saved, which makes
            // the hands-off checks in the sweep and in AddNonManagedPosition skip it from then on.
            if (TimoHandOf(position.Symbol) == default(TimoHand)) { _timoHands[position.Symbol] = TimoHand.Off; TimoHandsSave(); }
            var today = GuiEnvironment.GetNowInMarketTimeZone().Date;
            // The date is taken in the market time zone, so the journal line repeats at most once
            // per symbol per market day.
            if (_timoPersonOwned.TryGetValue(position.Symbol, out var had) && had == today) return;   // said once today is enough
            _timoPersonOwned[position.Symbol] = today;
            _journal.Write(_account, "TIGmo says: " + TimoAddWatch.PersonsOwnLine(position.Symbol, position.Shares, (double)position.AverageCost));
        }

        void AddNonManagedPosition(Position position)
        {
            // Hands-off is checked again because a TradeWave continuation can reach here well
            // after the sweep's own check.
            if (position != null && TimoHandsOff(position.Symbol)) return;   // last look before the symbol is taken on
            if (_autoTradingRunning)
            {
                var symbolIndex = GetTopListRowDataSymbolIndex(position.Symbol);
                // The record's short flag comes from the sign of the share count, so -100 shares
                // gives a short record.
                var mmsPosition = CreateMoneyMachineSymbolPosition(position.Symbol, symbolIndex + 1, position.Shares, (double)position.Last, true, position.Shares < 0);
                string timoNote = null;
                // a symbol already in the list but out of its position: retire the old records
                foreach (var old in _moneyMachineSymbolPositions.Where(x => x != null && x.Symbol == position.Symbol && !x.Open && x.ExitPriceUpdated).ToList())
                {
                    _realizedFromReusedRecords += RecordProfit(old);
                    lock (_timoBankedTrades) _timoBankedTrades.Add(TimoTradeOf(old));
                }
                _moneyMachineSymbolPositions.RemoveAll(x => x != null && x.Symbol == position.Symbol);
                timoNote = TimoRestoreExitState(mmsPosition, position.Shares);
                // With pacing on, the record is marked reversed when the reverse book lists the
                // symbol as open on the same side; any error here is swallowed and leaves the flag
                // unset.
                try { if (_moneyMachineSettings?.TimoPacing == true && TimoReverseBookNow().Open.TryGetValue(position.Symbol ?? "", out var bookSaidShort) && bookSaidShort == mmsPosition.ShortPosition) mmsPosition.TimoReversed = true; } catch (Exception reverseError) { reverseError.ToString(); }
                _moneyMachineSymbolPositions.Add(mmsPosition);
                // The feed is started after the record is added, which keeps it clear of
                // ResetSymbolTopListDataFeeds, since that stops feeds whose symbol has no open
                // record.
                CreateSymbolTopListDataFeed(mmsPosition.Symbol, mmsPosition.LastPrice);
                _journal.Write(_account, $"Adding {position.Symbol} existing position to this session.");
                if (timoNote != null) _journal.Write(_account, timoNote);
            }
        }

        /// <summary>
        /// Skips an entry while the account holds nonzero shares, counting each skip through the
        /// ref argument; the journal line repeats only after a flat position clears the mark, and a
        /// missing position leaves the mark alone.
        /// </summary>
        bool SkipThisExistingPosition(string symbol, ref int skippedExistingPositions)
        {
            var skip = false;
            var position = GetPosition(symbol, SessionUserAccountId, SessionBrokerInternalCode);
            if (position != null)
            {
                if (position.Shares != 0)
                {
                    skip = true;
                    skippedExistingPositions++;
                    if (!_skippedPositions.Contains(symbol))
                    {
                        _journal.Write(_account, $"Skipping {symbol} entry because it's already in a position.");
                        _skippedPositions.Add(symbol);
                    }
                }
                else
                {
                    if (_skippedPositions.Contains(symbol))
                    {
                        _skippedPositions.Remove(symbol);
                    }
                }
            }
            return skip;
        }

        /// <summary>
        /// The checks run in a fixed order and each later match overwrites allow, so the last
        /// matching record decides: a timed-out forced exit sets true, but a manual exit still
        /// inside its timeout then sets false again; only the early returns stop the chain.
        /// </summary>
        bool AllowPositionReEntry(
            string symbol,
            double lastPrice,
            ref bool allowReEntryExceedingMax,
            MoneyMachineSettingsClass strategy = null)
        {
            strategy = strategy ?? _moneyMachineSettings;
            var allow = true;

            // a symbol not tracked by this session but already sold earlier today stays out unless it is back at a discount
            if (strategy?.TimoPacing == true && !TimoAddNow(strategy, symbol) && !_moneyMachineSymbolPositions.ToList().Any(x => x != null && string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase)))
            {
                var sold = TimoSoldEarlier(symbol);
                // A symbol sold earlier today on the same side stays out unless TimoDiscountBack
                // reports it back at a discount.
                if (sold != null && sold.Short == _createShortPositions && !TimoDiscountBack(strategy, symbol, lastPrice)) { return false; }
            }

            var activeSymbolPosition = _moneyMachineSymbolPositions.Find(x => x != null && x.Symbol == symbol && EvvoTia.BrokeragePlusV2.ReversalReset.HoldsTheSymbol(x, true));
            if (activeSymbolPosition != null)
            {
                // Long re-entry needs a new high or the exit price plus the percent: exit 50 at 2
                // percent gives 51, so 51.2 passes and 50.5 fails unless it tops PreviousHigh;
                // shorts mirror this at 50 × 98/100 = 49.
                if (((_createShortPositions && (lastPrice < activeSymbolPosition.PreviousLow || lastPrice <= activeSymbolPosition.ExitPrice * ((100 - (double)strategy.ReEntryAboveExitPricePercent) / 100)))
                    || (!_createShortPositions && (lastPrice > activeSymbolPosition.PreviousHigh || lastPrice >= activeSymbolPosition.ExitPrice * ((100 + (double)strategy.ReEntryAboveExitPricePercent) / 100)))))
                {
                    allow = true;
                    activeSymbolPosition.ReEntryBlocked = false;
                    // The permission to exceed the position limit is copied only when this check
                    // allows re-entry and is otherwise left as the caller passed it.
                    allowReEntryExceedingMax = strategy.ReEntryExceedsMaxPositions;
                }
                else
                {
                    allow = false;
                    activeSymbolPosition.ReEntryBlocked = true;
                }
            }

            var forcedExitPosition = _moneyMachineSymbolPositions.Find(x => x != null && x.Symbol == symbol && EvvoTia.BrokeragePlusV2.ReversalReset.HoldsTheSymbol(x, false));
            if (forcedExitPosition != null)
            {
                // A timeout of 0 keeps the symbol blocked; for example, exit at 10:00 and timeout
                // 15 allow re-entry at 10:20, since 20 is at least 15.
                if (forcedExitPosition.ExitTime.HasValue && strategy.ForcedExitReentryTimeoutMinutes != 0 && GuiEnvironment.MinutesBetweenDates(forcedExitPosition.ExitTime, GuiEnvironment.GetNowInMarketTimeZone()) >= strategy.ForcedExitReentryTimeoutMinutes)
                {
                    allow = true;
                    forcedExitPosition.ReEntryBlocked = false;
                }
                else
                {
                    allow = false;
                    forcedExitPosition.ReEntryBlocked = true;
                }
            }

            var manualExitPosition = _moneyMachineSymbolPositions.Find(x => x != null && x.Symbol == symbol && !x.Open && x.ManualExit && x.ExitPrice.HasValue);
            if (manualExitPosition != null)
            {
                if (manualExitPosition.ExitTime.HasValue && strategy.ManualExitReentryTimeoutMinutes != 0 && GuiEnvironment.MinutesBetweenDates(manualExitPosition.ExitTime, GuiEnvironment.GetNowInMarketTimeZone()) >= strategy.ManualExitReentryTimeoutMinutes)
                {
                    allow = true;
                    manualExitPosition.ReEntryBlocked = false;
                }
                else
                {
                    allow = false;
                    manualExitPosition.ReEntryBlocked = true;
                }
            }

            var tradeWaveExitPosition = _moneyMachineSymbolPositions.Find(x => x != null && x.Symbol == symbol && !x.Open && x.UseTradeWave && x.ExitPrice.HasValue);
            if (tradeWaveExitPosition != null)
            {
                // Unlike the other exits, a TradeWave timeout of zero or less allows re-entry at
                // once, but it still needs an exit time.
                if (tradeWaveExitPosition.ExitTime.HasValue && (strategy.TradeWaveReentryTimeoutMinutes <= 0 || GuiEnvironment.MinutesBetweenDates(tradeWaveExitPosition.ExitTime, GuiEnvironment.GetNowInMarketTimeZone()) >= strategy.TradeWaveReentryTimeoutMinutes))
                {
                    allow = true;
                    tradeWaveExitPosition.ReEntryBlocked = false;
                }
                else
                {
                    allow = false;
                    tradeWaveExitPosition.ReEntryBlocked = true;
                }
            }

            var timoExitPosition = _moneyMachineSymbolPositions.Find(x => x != null && x.Symbol == symbol && !x.Open && x.TimoOpportunityExit && x.ExitPrice.HasValue);
            if (timoExitPosition != null)
            {
                var last = GetTopListServiceSymbolLastPrice(symbol);
                int comebacks; lock (_timoComebacks) _timoComebacks.TryGetValue(symbol, out comebacks);
                // The price comeback counts only with pacing off, a known last price and fewer
                // than two comebacks so far; a discount back can also allow it.
                var cameBack = !(strategy?.TimoPacing == true) && last.HasValue && comebacks < 2 && TimoOpportunity.ComeBack(!timoExitPosition.ShortPosition, timoExitPosition.ExitPrice.Value, last.Value, timoExitPosition.TimoComebackPercent, timoExitPosition.TimoMark?.BestPrice);   // two comebacks a day at most
                cameBack = cameBack || TimoDiscountBack(strategy, symbol, lastPrice);
                allow = cameBack;
                timoExitPosition.ReEntryBlocked = !cameBack;
                // This early return means a Timo opportunity exit that has not come back cannot be
                // rescued by the shakeout check below.
                if (!cameBack) return false;
            }

            var timeDecayPosition = _moneyMachineSymbolPositions.Find(x => x != null && x.Symbol == symbol && !x.Open && x.TimeDecayExit && x.ExitPrice.HasValue);
            if (timeDecayPosition != null)
            {
                // Follows the forced-exit rule: a timeout of 0 blocks, and otherwise re-entry
                // waits until that many minutes have passed since the exit.
                if (timeDecayPosition.ExitTime.HasValue && strategy.TimeDecayExitReentryTimeoutMinutes != 0 && GuiEnvironment.MinutesBetweenDates(timeDecayPosition.ExitTime, GuiEnvironment.GetNowInMarketTimeZone()) >= strategy.TimeDecayExitReentryTimeoutMinutes)
                {
                    allow = true;
                    timeDecayPosition.ReEntryBlocked = false;
                }
                else
                {
                    allow = false;
                    timeDecayPosition.ReEntryBlocked = true;
                }
            }

            // a shakeout out of an earlier entry may be taken again
            if (!allow && strategy.TimoPacing)
            {
                var shakenEntry = TimoShakenOut(symbol, lastPrice);
                if (shakenEntry != null)
                {
                    allow = true;
                    if (_timoShakeoutSaid.Add(symbol)) _journal.Write(_account, "TIGmo journal: " + TimoTide.ShakeoutLine(symbol, shakenEntry.EntryPrice, lastPrice));
                }
                else if (TimoDiscountBack(strategy, symbol, lastPrice))
                {
                    allow = true;
                }
            }
            return allow;
        }

    }
}
