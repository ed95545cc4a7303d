/*
 * Runs the TIGmo passes of the money machine session. They decide when the session switches to
 * trading against its usual direction and record that in a reverse book, write the day's entries
 * and shadow scores to the journal, arm open positions whose entry fill never arrived, reconcile
 * the day's names against broker positions, and close and reverse positions that aren't working.
 * The passes share session state: the position records, the _timoNotWorkingFlips queue that
 * TimoCloseAndReverse fills and TimoNotWorkingPass drains, the per-day _timoNotWorkingDone map,
 * and one-shot flags that keep each journal line from repeating. TimoFlipAll does the same closing
 * and reversing on demand and returns its summary line.
 */
namespace EvvoTia
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using EvvoTia.BrokeragePlusV2;
    using CyleNia.TIProData;
    using CyleNia.TIProGUI;

    public partial class MoneyMachineSessionClass : TopListRequest.Listener
    {

        // TIGmo Engine: decides whether the session trades against its usual direction, by the
        // regular's scorecard or by the day's own results. Does nothing while pacing is off or the
        // market is closed.
        private void TimoReversePass()
        {
            if (!(_moneyMachineSettings?.TimoPacing ?? false) || !GuiEnvironment.IsMarketOpenNow())
            {
                return;
            }

            // Backup moves run while the reverse isn't live, or at any time once 50 minutes have
            // passed since the open. Any exception is caught and dropped so the rest of the pass
            // still runs.
            if (!TimoReverseLive() || TimoMinutesSinceOpen() >= 50)
            {
                try { TimoBackupMoves(out _); }
                catch (Exception exception) { exception.ToString(); }
            }

            // wasReversed starts as the current reverse state and is set true by either trigger
            // below. Once the scorecard fires in this pass, the results check is skipped because
            // it also tests !wasReversed.
            var wasReversed = TimoReverseNow();
            var live = TimoReverseLive();
            TimoLessonsOnce(live);
            // The start line is written at most once, guarded by _timoReverseStartSaid. When the
            // reverse is live, it is written only while the minutes since the open are below
            // TimoCancelWaitSeconds; otherwise the results-based start line is used.
            if (!wasReversed && !_timoReverseOff && !_timoReverseStartSaid && (!live || TimoMinutesSinceOpen() < TimoCancelWaitSeconds))
            {
                _timoReverseStartSaid = true;
                _journal.Write(_account, "TIGmo says: " + (live ? TimoReverse.StartLine(DateTime.Today) : TimoReverse.ResultsStartLine()));
            }

            // The regular's own scorecard.
            if (!wasReversed && !_timoReverseOff)
            {
                var score = TimoRegularScore();
                if (TimoReverse.ScorecardSaysReverse(score))
                {
                    _timoReverseByScorecard = wasReversed = true;
                    // Keeps the value _createShortPositions had at the moment of the switch,
                    // alongside the flag that names the scorecard as the trigger.
                    _timoScorecardLost = _createShortPositions;
                    // The scorecard line stands in for the generic pivot line, so the pivot line
                    // further down is not written as well.
                    _timoReversePivotSaid = true;
                    _journal.Write(_account, "TIGmo says: " + TimoReverse.ScorecardLine(score));
                }
                else if (live && !_timoClockHeldSaid && !_createShortPositions && TimoMinutesSinceOpen() >= TimoCancelWaitSeconds)
                {
                    // The held-clock line is written at most once, only when the reverse is live,
                    // the session isn't creating shorts, and the wait has passed.
                    _timoClockHeldSaid = true;
                    _journal.Write(_account, "TIGmo says: " + TimoReverse.ClockHeldLine(TimoReverse.ScorecardSaysStay(score)));
                }
            }

            // Or the day's own results, when the reverse isn't live.
            if (!live && !wasReversed && !_timoReverseOff)
            {
                var priorValue = (double) SessionProfitToday;
                // _timoDayBest keeps the highest profit seen across passes. Example: profit 120 on
                // one pass and 80 on the next leaves best at 120, so ResultsSayReverse gets 80
                // against 120.
                _timoDayBest = Math.Max(_timoDayBest, priorValue);
                if (TimoReverse.ResultsSayReverse(TimoTrades(), priorValue, _timoDayBest, TimoMinutesSinceOpen(), _createShortPositions))
                {
                    _timoReverseByResults = wasReversed = true;
                    _timoResultsLost = _createShortPositions;
                    _timoReversePivotSaid = true;
                    _journal.Write(_account, "TIGmo says: " + TimoReverse.ResultsLine(priorValue, _timoDayBest));
                }
            }

            // Everything below runs only when the session was already reversed or one trigger
            // fired in this pass.
            if (!wasReversed)
            {
                return;
            }

            // Reached when the reverse came from TimoReverseNow rather than from either trigger,
            // so the pivot line still appears exactly once.
            if (!_timoReversePivotSaid)
            {
                _timoReversePivotSaid = true;
                _journal.Write(_account, "TIGmo says: " + TimoReverse.PivotLine());
            }

            // Only trades taken while reversed feed the book and the call-off check.
            var prior = TimoTrades().Where(t => t.Reversed).ToList();

            var book = TimoReverseBookNow();
            book.Note(prior);
            var tobeCalled = book.ForGuard(prior);
            // Calling off sets _timoReverseOff, which every trigger and start-line condition above
            // tests, so later passes stop re-triggering. The book's Off flag records the same
            // decision.
            if (TimoReverse.CallOff(tobeCalled))
            {
                _timoReverseOff = true;
                book.Off = true;
                _journal.Write(_account, "TIGmo says: " + TimoReverse.CallOffLine(tobeCalled.Count, tobeCalled.Sum(t => t.Profit)));
            }

            // The book is saved on every pass that gets this far, whether or not the reverse was
            // called off.
            TimoReverseBookSave();
        }

        // TIGmo Engine: writes the day's closed entries, timed from the open, to the journal. Does
        // nothing while pacing is off.
        private void TimoPivotCheck()
        {
            if (!(_moneyMachineSettings?.TimoPacing ?? false))
            {
                return;
            }

            // offset is the local clock minus market time. Adding it turns the market-date open
            // (9:30) into local time, so it can be compared with EnteredAt. Example: a machine one
            // hour behind the market gets an offset of -1h and an openLocal of 8:30.
            var offset = DateTime.Now - GuiEnvironment.GetNowInMarketTimeZone();
            var marketNow = GuiEnvironment.GetNowInMarketTimeZone();
            var openLocal = marketNow.Date.AddHours(9.5) + offset;
            // Only closed trades entered since the open are counted. A reversed trade is scored as
            // the opposite side: its profit is negated, 0.02 per share is taken off, and its side
            // is flipped. Example: +10 on 100 shares becomes -10 - 2 = -12. A null report writes
            // nothing.
            var report = TimoReverse.PivotCheckLine(TimoTrades().Where(t => !t.Open && t.EnteredAt >= openLocal).Select(t => new TimoReverse.Entry
            {
                Minutes = (t.EnteredAt - openLocal).TotalMinutes,
                Profit = t.Reversed ? -t.Profit - 0.02 * t.Shares : t.Profit,
                Short = t.Reversed ? !t.Short : t.Short,
                Shares = t.Shares,
                Price = t.Entry,
            }).ToList());
            if (report != null)
            {
                _journal.Write(_account, "TIGmo journal: " + report);
            }
        }

        // TIGmo Engine: the filled order an entry went in under, if it is still on record and is one
        // this session sent or one that says nothing.
        private TradeOrder TimoEntryOrderOf(MoneyMachineSymbolPositionClass rec)
        {
            if (rec == null || _orders == null)
            {
                return null;
            }

            try
            {
                // sent is the entry share count, falling back to the absolute position size. A
                // zero sent switches off share matching in the filter below.
                var sent = rec.EntryShares > 0 ? rec.EntryShares : Math.Abs(rec.Shares);
                // Candidates must be on the entry side (a buy for a long), filled at a positive
                // price, from this session or carrying no tag, and match sent by original or
                // filled shares. They must also be created no earlier than two minutes before the
                // entry time. The most recently updated one wins, and any exception yields null.
                return _orders.OrdersFor(rec.Symbol, SessionAccount)
                    .Where(o => o.Buy == !rec.ShortPosition && o.FilledShares > 0 && o.FilledPrice > 0 &&
                        (MoneyMachineOrders.IsMoneyMachineOrder(o) || MoneyMachineOrders.SaidNothing(o)) &&
                        (0 == sent || o.OriginalShares == sent || o.FilledShares == sent) &&
                        o.Created >= rec.EntryTime.AddMinutes(-2))
                    .OrderByDescending(o => o.Updated).FirstOrDefault();
            }
            catch (Exception exception) { exception.ToString(); return null; }
        }

        // TIGmo Engine: an open position whose entry fill never arrived gets its entry price from
        // its order's fill, else the broker's latest matching execution, else the broker's average cost.
        private void TimoArmFromBrokerPass()
        {
            if (!(_moneyMachineSettings?.TimoPacing ?? false) || _positions == null)
            {
                return;
            }

            var marketNow = GuiEnvironment.GetNowInMarketTimeZone();
            // Iterates over a snapshot of open records whose entry price has not been updated yet.
            foreach (var rec in _moneyMachineSymbolPositions.ToList().Where(x => x != null && x.Open && !x.EntryPriceUpdated && !string.IsNullOrEmpty(x.Symbol)))
            {
                // EntryTime is compared with market-time now, so a record is left alone for its
                // first three seconds.
                if ((marketNow - rec.EntryTime).TotalSeconds < 3)
                {
                    continue;
                }

                var position = _positions.Find(rec.Symbol, SessionAccount);
                // The broker must hold the symbol on the record's side with at least the record's
                // share count; otherwise the record is skipped on this pass.
                if (position == null || position.Shares == 0 || (position.Shares < 0) != rec.ShortPosition || Math.Abs(position.Shares) < Math.Abs(rec.Shares))
                {
                    continue;
                }

                // Takes the latest entry-side execution with a positive price, treating missing
                // executions as an empty list.
                var execution = (position.Executions ?? new BindingList<TradeExecution>()).ToList()
                    .Where(x => x != null && x.Price > 0 && x.IsBuy == !rec.ShortPosition)
                    .OrderByDescending(x => x.FillTime).FirstOrDefault();
                var order = TimoEntryOrderOf(rec);
                // Price precedence is the matched order's fill, then the latest execution, then
                // the broker's average cost. A zero price from all three writes nothing.
                var price = order != null ? (double)order.FilledPrice : execution != null ? execution.Price : (double)position.AverageCost;
                if (price > 0)
                {
                    _journal.Write(_account, rec.Symbol + ": the broker holds it but its fill never reached me - armed from " +
                        (order != null ? "its order" + (string.IsNullOrEmpty(order.BrokerOrderId) ? "" : " " + order.BrokerOrderId) + "'s fill at $" + price.ToString("0.00##") : "the broker's position") + ".");
                    UpdateOpenPositionEntryPrice(rec.Symbol, SessionUserAccountId, SessionBrokerInternalCode, (decimal)price);
                }
            }
        }

        // TIGmo Engine: compares the day's names against what the broker holds, logs the result, and
        // once after the close writes the end-of-day line to the journal.
        private void TimoDayReconcilePass()
        {
            if (!TimoOwnsThisSession || !TimoReverseLive() || _account == null)
            {
                return;
            }

            var now = DateTime.Now;
            // endOfDay is true once at least one post-market minute has passed and the end-of-day
            // line hasn't been written on this calendar date. The end-of-day run bypasses the
            // TimoCancelWaitSeconds throttle that spaces out ordinary runs.
            var endOfDay = GuiEnvironment.MinutesPostMarket() >= 1 && _timoEndOfDaySaid.Date != now.Date;
            if (!endOfDay && (now - _timoReconcileAt).TotalSeconds < TimoCancelWaitSeconds)
            {
                return;
            }

            _timoReconcileAt = now;
            var account = _account.Name;
            var names = BrokeragePlusV2View.DayNamesFor(account, DateTime.Today);
            // Keeps broker positions for this account name only; an absent engine gives an empty
            // list.
            var held = (BrokeragePlusV2Engine.Existing?.AllPositions() ?? new List<Position>())
                .Where(p => p != null && p.Account?.Name == account).ToList();
            // Builds one row per day name. A name the broker no longer holds gets zero shares,
            // cost and last.
            var rows = names.Select(n =>
            {
                var match = held.FirstOrDefault(x => string.Equals(x.Symbol, n.Symbol, StringComparison.OrdinalIgnoreCase));
                return new TimoDayReconcile.Row
                {
                    Symbol = n.Symbol,
                    Today = n.Today,
                    Realized = n.Realized,
                    Shares = (double)(match?.Shares ?? 0),
                    AvgCost = (double)(match?.AverageCost ?? 0),
                    Last = (double)(match?.Instrument?.Last ?? 0),
                };
            }).ToList();

            var broker = TimoBrokerSaid();
            // mibevio is true only when the broker string equals one specific name. Only then do
            // the account's own realized and unrealized figures serve as fallbacks.
            var mibevio = "E*TRADE" == broker;
            var open = rows.Where(x => x.Shares != 0).ToList();
            // brokerOpen is zero when no row has shares, the sum of each open row's BrokerOpen
            // when all of them have one, and otherwise the account's realized profit for that
            // broker or null.
            double? brokerOpen;
            if (open.Count == 0)
            {
                brokerOpen = 0;
            }
            else if (open.All(x => x.BrokerOpen.HasValue))
            {
                brokerOpen = open.Sum(x => x.BrokerOpen.Value);
            }
            else
            {
                brokerOpen = mibevio ? _account.RealizedProfit : (double?)null;
            }

            double? brokerUnrealized = mibevio ? _account.UnrealizedProfit : (double?)null;
            var result = TimoDayReconcile.For(rows, brokerOpen, brokerUnrealized);
            // A logging failure is dropped so the end-of-day step below still runs.
            try { _timoReconcileLog.Value.Log(this, TimoDayReconcile.Line(account, result, broker)); }
            catch (Exception exception) { exception.ToString(); }

            if (endOfDay)
            {
                // Stamping the date keeps the end-of-day line to once per day.
                _timoEndOfDaySaid = now;
                var line = TimoDayReconcile.EndOfDayLine(result, broker);
                try { _timoReconcileLog.Value.Log(this, account + ": " + line); }
                catch (Exception exception) { exception.ToString(); }
                _journal.Write(_account, "TIGmo journal: " + line);
            }
        }

        // TIGmo Engine: on a live account, writes the opposite-side shadow score whenever its trade
        // count changes.
        private void TimoShadowPass()
        {
            // Runs only for a TIGmo session whose broker code counts as live.
            if (!IsTimoSession || !MoneyMachineLossLimits.IsLive(_moneyMachineSettings?.BrokerInternalCode))
            {
                return;
            }

            if ((DateTime.Now - _timoShadowAt).TotalSeconds < TimoCancelWaitSeconds)
            {
                return;
            }

            // The throttle stamp moves before scoring, so a pass that finds no change still waits
            // a full interval.
            _timoShadowAt = DateTime.Now;
            var shadow = TimoOpposite.Score(TimoTrades());
            // _timoShadowTrades holds the trade count from the last scoring; a line is written
            // only when that count changes.
            if (shadow.Trades == _timoShadowTrades)
            {
                return;
            }

            _timoShadowTrades = shadow.Trades;
            var line = TimoOpposite.ShadowLine(shadow);
            if (line != null)
            {
                _journal.Write(_account, "TIGmo journal: " + line);
            }
        }

        // TIGmo Engine: re-enters flipped symbols on the other side, then closes and reverses open
        // positions that aren't working.
        private void TimoNotWorkingPass()
        {
            if (!_autoTradingRunning || !(_moneyMachineSettings?.TimoPacing ?? false) || !GuiEnvironment.IsMarketOpenNow())
            {
                return;
            }

            if (TimoPaused || TimoClosing || _timoGuardOnly)
            {
                return;
            }

            var marketNow = GuiEnvironment.GetNowInMarketTimeZone();
            // From 360 minutes after the open, every queued flip is dropped and no new position is
            // closed and reversed.
            var lateDay = TimoMinutesSinceOpen() >= 360;
            var benchmark = "QQQ";

            // Each queued value pairs the side to enter (true for short) with the market time it
            // was queued; entries older than five minutes expire.
            foreach (var flip in _timoNotWorkingFlips.ToList())
            {
                var symbol = flip.Key;
                var toShort = flip.Value.Key;
                if ((marketNow - flip.Value.Value).TotalMinutes > 5 || lateDay)
                {
                    _timoNotWorkingFlips.TryRemove(symbol, out _);
                    continue;
                }

                // A symbol still held in the records or at the broker, or still entering or
                // halted, stays queued and is retried on a later pass.
                if (_moneyMachineSymbolPositions.ToList().Any(x => x != null && x.Open && string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                var position = _positions?.Find(symbol, SessionAccount);
                if (position != null && position.Shares != 0)
                {
                    continue;
                }

                if (_enteringSymbolPositions.Contains(symbol) || _haltedSymbols.Contains(symbol))
                {
                    continue;
                }

                // The flip is removed before the remaining checks, so a no-short day, a full
                // position cap, a missing price or too few shares drops it for good.
                _timoNotWorkingFlips.TryRemove(symbol, out _);
                if (toShort && TimoNoShortToday(symbol))
                {
                    continue;
                }

                if (HeldPositionCount + WorkingEntryCount >= PositionCap)
                {
                    continue;
                }

                var last = GetTopListServiceSymbolLastPrice(symbol);
                if (!last.HasValue || last.Value <= 0)
                {
                    continue;
                }

                var settings = _moneyMachineSettings;
                // Re-entry uses half the configured position size. Example: size 10000 at a last
                // of 40 gives floor(10000 / 40 * 0.5) = 125 shares.
                var shares = Math.Floor((decimal)settings.PositionSize / (decimal)last.Value * 0.5m);
                if (shares < 1)
                {
                    continue;
                }

                // The re-entry is not sent directly but handed to TimoWatchBargain with the reach
                // from TimoDiscountReach, tagged not_working_flip.
                TimoWatchBargain(settings, symbol, toShort, last.Value, TimoDiscountReach(settings, symbol, last.Value), shares, null, 0, "not_working_flip");
            }

            if (lateDay)
            {
                return;
            }

            foreach (var p in _moneyMachineSymbolPositions.ToList())
            {
                if (p == null || !p.Open || !p.EntryPriceUpdated || p.EntryPrice <= 0)
                {
                    continue;
                }

                // Skips records without a fill time, the benchmark symbol, and the Thirds lane.
                if (!p.EntryFilledTime.HasValue || string.IsNullOrEmpty(p.Symbol) || string.Equals(p.Symbol, benchmark, StringComparison.OrdinalIgnoreCase) || p.TimoLane == TimoPullback.Lane.Thirds)
                {
                    continue;
                }

                // Each symbol is closed and reversed at most once per market date.
                if (_timoNotWorkingDone.TryGetValue(p.Symbol, out var doneOn) && doneOn == marketNow.Date)
                {
                    continue;
                }

                // Skips symbols with an exit, profit take or open market order already in flight,
                // so no second closing order is sent.
                if (_haltedSymbols.Contains(p.Symbol) || _exitingPositions.Find(x => x != null && x.Symbol == p.Symbol) != null ||
                    _profitTakesInFlight.ContainsKey(p.Symbol) ||
                    HasOpenOrder(p.Symbol, SessionUserAccountId, SessionBrokerInternalCode, p.ShortPosition, Math.Abs(p.Shares), TradeType.Market))
                {
                    continue;
                }

                // Falls back to the record's own last price when the top-list price is missing or
                // not positive.
                double? last = GetTopListServiceSymbolLastPrice(p.Symbol);
                if (!last.HasValue || last.Value <= 0)
                {
                    last = p.LastPrice > 0 ? p.LastPrice : (double?)null;
                }

                if (!last.HasValue)
                {
                    continue;
                }

                var minutes = (marketNow - p.EntryFilledTime.Value).TotalMinutes;
                if (TimoNotWorking.Check(p.ShortPosition, p.EntryPrice, last.Value, minutes, TimoBarsFor(p.Symbol), (double)p.ForcedPriceDropBufferPercent))
                {
                    // The symbol is marked done before closing, so later passes skip it even while
                    // the close is still in flight.
                    _timoNotWorkingDone[p.Symbol] = marketNow.Date;
                    _journal.Write(_account, "TIGmo says: " + TimoNotWorking.Line(p.Symbol, p.ShortPosition, minutes));
                    TimoCloseAndReverse(p, last.Value, marketNow);
                }
            }
        }

        // TIGmo Engine: closes the position at market and queues the opposite side for re-entry.
        private void TimoCloseAndReverse(MoneyMachineSymbolPositionClass p, double last, DateTime market)
        {
            // For a stop-only symbol nothing is closed and nothing is queued.
            if (TimoStopOnly(p.Symbol))
            {
                return;
            }

            PlaceOrder(p.Symbol, p.ShortPosition, Math.Abs(p.Shares));
            // The record is marked closed at the last price and market time as soon as the order
            // is sent, without waiting for its fill.
            p.ExitPrice = last;
            p.ExitTime = market;
            p.Open = false;
            p.TimoOpportunityExit = true;
            // Adds the trade's length. MinutesBetweenDates is multiplied by 60 to give the seconds
            // figure.
            _totalTradeDurationSeconds += GuiEnvironment.MinutesBetweenDates(p.EntryTime, p.ExitTime) * 60.0;
            // Queues the opposite side with the current market time; TimoNotWorkingPass picks it
            // up within five minutes, and this replaces any earlier flip queued for the symbol.
            _timoNotWorkingFlips[p.Symbol] = new KeyValuePair<bool, DateTime>(!p.ShortPosition, market);
        }

        // TIGmo Engine: flips every bargain watch to the other side and closes and reverses every
        // open position that is under water; returns the summary line.
        internal string TimoFlipAll()
        {
            if (!_autoTradingRunning || !GuiEnvironment.IsMarketOpenNow())
            {
                return "TIGmo isn't trading right now - nothing to flip.";
            }

            var marketNow = GuiEnvironment.GetNowInMarketTimeZone();
            var flippedWatches = 0;
            foreach (var pair in _timoBargains.ToList())
            {
                var watch = pair.Value;
                double? last = GetTopListServiceSymbolLastPrice(pair.Key);
                if (!last.HasValue || last.Value <= 0)
                {
                    // Without a top-list price, the close of the symbol's last bar is used
                    // instead.
                    var bars = TimoBarsFor(pair.Key);
                    if (bars != null && bars.Count > 0)
                    {
                        last = bars[bars.Count - 1].C;
                    }
                }

                if (!last.HasValue || last.Value <= 0)
                {
                    continue;
                }

                var toShort = !watch.Short;
                // A watch that would turn short on a no-short day is removed rather than flipped.
                if (toShort && TimoNoShortToday(pair.Key))
                {
                    _timoBargains.TryRemove(pair.Key, out _);
                    continue;
                }

                // The old target's distance from the last price, as a percent with a floor of 0.1,
                // becomes the new reach. Example: a last of 50 and a target of 49 give 2.
                var reach = (decimal)Math.Max(0.1, Math.Abs(last.Value - watch.Target) / last.Value * 100);
                watch.Short = toShort;
                watch.Target = TimoDiscount.Target(toShort, last.Value, reach);
                // Each flipped watch gets a fresh 300-second window from now.
                watch.Until = DateTime.Now.AddSeconds(300);
                flippedWatches++;
            }

            var flipped = new List<string>();
            var kept = new List<string>();
            foreach (var p in _moneyMachineSymbolPositions.ToList())
            {
                if (p == null || !p.Open || !p.EntryPriceUpdated || p.EntryPrice <= 0 || string.IsNullOrEmpty(p.Symbol) || string.Equals(p.Symbol, "QQQ", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Thirds-lane positions are always kept and never flipped.
                if (p.TimoLane == TimoPullback.Lane.Thirds)
                {
                    kept.Add(p.Symbol);
                    continue;
                }

                double? last = GetTopListServiceSymbolLastPrice(p.Symbol);
                if (!last.HasValue || last.Value <= 0)
                {
                    last = p.LastPrice > 0 ? p.LastPrice : (double?)null;
                }

                if (!last.HasValue)
                {
                    continue;
                }

                // A position at or beyond its entry in its favour is kept. A long below entry or a
                // short above entry is flipped, unless it is halted or already exiting; such
                // positions appear in neither list.
                if (!(p.ShortPosition ? last.Value > p.EntryPrice : last.Value < p.EntryPrice))
                {
                    kept.Add(p.Symbol);
                }
                else if (!_haltedSymbols.Contains(p.Symbol) && _exitingPositions.Find(x => x != null && x.Symbol == p.Symbol) == null)
                {
                    // Marks the symbol done for the day so TimoNotWorkingPass won't close and
                    // reverse it again.
                    _timoNotWorkingDone[p.Symbol] = marketNow.Date;
                    TimoCloseAndReverse(p, last.Value, marketNow);
                    flipped.Add(p.Symbol);
                }
            }

            var line = TimoNotWorking.FlipAllLine(flippedWatches, flipped, kept);
            _journal.Write(_account, "TIGmo says: " + line);
            return line;
        }
    }
}
