using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.TIProData;
using CyleNia.TIProGUI;

namespace EvvoTia {
    public partial class MoneyMachineSessionClass : TopListRequest.Listener {
        /// <summary>Prices an entry limit: the extended-hours reach for symbols held after hours,
        /// the passive price outside market hours when that is asked for, and the spread-guarded
        /// price otherwise.</summary>
        private BrokeragePlusV2.SmartEntryPricing.Quote SmartQuote(string symbol, bool buy, decimal? bid, decimal? ask, decimal? last,
                                                                   decimal maxSpreadDollars, decimal maxSpreadPercent, decimal tick)
        {
            if (_timoExtended.Contains(symbol ?? ""))
                return BrokeragePlusV2.SmartEntryPricing.Reach(buy, bid, ask, last, tick, 1.0M);
            if (!_moneyMachineSettings.EntryPassiveOffHours || GuiEnvironment.IsMarketOpenNow())
                return BrokeragePlusV2.SmartEntryPricing.Price(buy, bid, ask, last, maxSpreadDollars, maxSpreadPercent, tick);
            return BrokeragePlusV2.SmartEntryPricing.Passive(buy, bid, ask, last, tick);
        }

        /// <summary>Move an entry limit with the touch: when the quote moves, the working order is
        /// cancelled and, once the cancel shows, a new limit is sent. An entry whose price has run
        /// too far from the signal price is given up and its symbol released.</summary>
        private void FollowSmartEntries()
        {
            if (!_moneyMachineSettings.SmartEntries || _window == null || _account == null || _orders == null)
                return;

            DateTime now = DateTime.Now;
            foreach (MoneyMachineSymbolPositionClass position in _moneyMachineSymbolPositions.ToList()) {
                if (position == null || !position.Open || position.EntryPriceUpdated || position.ReversalEntryPending
                    || position.SmartSignalPrice <= 0M) continue;

                string symbol = position.Symbol;
                bool buy = !position.ShortPosition;
                decimal shares = Math.Abs(position.Shares);
                if (shares <= 0M) continue;

                // A cancel was sent on an earlier scan. Nothing new is sent until the broker shows
                // the old limit gone, so two entry orders for one position are never working at
                // once.
                if (position.SmartCancelSent) {
                    bool entryStillOpen = _orders.HasOpenOrder(symbol, SessionAccount, buy, shares, TradeType.Limit);
                    bool filled = false;
                    // The fill check runs only once the order is no longer open. An order that has
                    // vanished with shares held at the broker counts as filled, not cancelled.
                    if (!entryStillOpen) {
                        Position p = _positions?.Find(symbol, SessionAccount);
                        filled = p != null && 0M != p.Shares;
                    }
                    switch (BrokeragePlusV2.SmartEntryPricing.AfterCancel(entryStillOpen, filled, position.SmartGivingUp)) {
                        case BrokeragePlusV2.SmartEntryPricing.AfterCancelStep.Wait:
                            continue;   // the cancel has not gone through - go on watching
                        case BrokeragePlusV2.SmartEntryPricing.AfterCancelStep.KeepTheFill:
                            position.SmartCancelSent = false;   // it filled - never buy a second lot
                            position.SmartGivingUp = false;
                            continue;
                        case BrokeragePlusV2.SmartEntryPricing.AfterCancelStep.Release:
                            // Give up on the entry and release the symbol.
                            position.SmartCancelSent = false;
                            ReleaseGivenUpSmartEntry(position, symbol);
                            continue;
                    }
                    // This is reached only when AfterCancel gives none of the three handled steps.
                    // The replacement limit is then placed at the current quote, or at the signal
                    // price when no quote is available.
                    position.SmartCancelSent = false;
                    decimal replacePrice = position.SmartSignalPrice;
                    if (_window.TryGetQuote(symbol, out decimal rBid, out decimal rAsk, out decimal rLast, out decimal rTick)) {
                        var replaceQuote = SmartQuote(symbol, buy, rBid, rAsk, rLast > 0M ? rLast : (decimal?)null, _moneyMachineSettings.EntryMaxSpreadDollars,
                            _moneyMachineSettings.EntryMaxSpreadPercent, rTick);
                        if (replaceQuote != null) replacePrice = replaceQuote.Price;
                    }
                    PlaceEntryOrder(symbol, buy, shares, (double)replacePrice, true);
                    continue;
                }

                // Rate limit: a position whose quote moved is re-priced at most once every two
                // seconds, so a fast-moving quote does not send a cancel on every scan.
                if ((now - position.SmartLastMove).TotalSeconds < 2)
                    continue;   // never re-price on every scan of every symbol

                // Symbols held after hours are priced by the reach in SmartQuote and are never
                // followed here.
                if (_timoExtended.Contains(symbol)) continue;
                if (!_window.TryGetQuote(symbol, out decimal bid, out decimal ask, out decimal last, out decimal tick))
                    continue;

                // A last price of zero or less is passed as null, so the pricer treats it as
                // missing rather than as a real price of zero.
                var quote = SmartQuote(symbol, buy, bid, ask, last > 0M ? last : (decimal?)null, _moneyMachineSettings.EntryMaxSpreadDollars,
                    _moneyMachineSettings.EntryMaxSpreadPercent, tick);
                if (quote == null) continue;

                // The limit has run too far from the signal price - give up on the entry.
                if (BrokeragePlusV2.SmartEntryPricing.ChasedTooFar(buy, position.SmartSignalPrice, quote.Price, _moneyMachineSettings.EntryMaxChasePercent))
                {
                    // Giving up runs in two stages. First the order is cancelled and SmartGivingUp
                    // is set. The symbol is released on a later scan, once AfterCancel sees the
                    // cancel has gone through.
                    _window.Cancel(symbol, _account, TradeType.Limit, buy, shares);
                    position.SmartCancelSent = true;
                    position.SmartGivingUp = true;
                    position.SmartLastMove = now;
                    _journal.Write(_account, string.Format("{0}: the {1} ran to {2:C}, more than ", symbol, buy ? "bid" : "ask", quote.Price) +
                        string.Format("{0:0.##}% past {1:C} - cancelling the entry.", _moneyMachineSettings.EntryMaxChasePercent, position.SmartSignalPrice));
                    continue;
                }

                // ShouldMove decides whether the quote has moved enough from the working price.
                // EntryFollowDown is also passed, which governs following a price that is moving
                // away from the fill.
                if (!BrokeragePlusV2.SmartEntryPricing.ShouldMove(buy, position.SmartWorkingPrice, quote.Price, tick,
                       _moneyMachineSettings.EntryFollowDown))
                    continue;

                _journal.Write(_account, string.Format("{0}: following the {1} {2:C} -> {3:C}",
                    symbol, buy ? "bid" : "ask", position.SmartWorkingPrice, quote.Price) +
                    (quote.Mode == BrokeragePlusV2.SmartEntryPricing.Mode.Cross
                        ? " (spread tightened - crossing)." : "."));

                // Cancel now; the re-price above fires again on the next scan once the order shows
                // closed, and that is when the new limit is sent.
                _window.Cancel(symbol, _account, TradeType.Limit, buy, shares);
                // The working price is not updated here. The replacement order is placed after the
                // cancel is confirmed, on a later scan.
                position.SmartCancelSent = true;
                position.SmartLastMove = now;
            }
        }

        /// <summary>
        /// This frees the slot so the symbol can be entered again. Open is set to false and the
        /// symbol is removed from both entering lists. SmartGivingUp is cleared so a later cancel
        /// for this position is not taken as another give-up.
        /// </summary>
        private void ReleaseGivenUpSmartEntry(MoneyMachineSymbolPositionClass position, string symbol)
        {
            position.SmartGivingUp = false;
            position.Open = false;
            position.ExitTime = GuiEnvironment.GetNowInMarketTimeZone();
            _enteringSymbolPositions.RemoveAll(x => x == symbol);
            _enteringTradeWavePositions.RemoveAll(x => x != null && x.Symbol == symbol);
            _journal.Write(_account, symbol + ": entry cancelled, symbol released.");
        }

        private void ClearChartStopsOnStop()
        {
            try {
                if (_account == null) return;
                // The work is done on a copy, so the shared list is not enumerated while items are
                // being removed from it. Only stop lines saved by this account are removed.
                var mine = GuiEnvironment.MoneyMachineChartPositionDataList.ToList()
                    .FindAll(x => null != x && x.AccountName == _account.Name
                                  && x.Source == MoneyMachineChartPositionSource.SavedStopOrder);
                foreach (var x in mine)
                    GuiEnvironment.MoneyMachineChartPositionDataList.Remove(x);
                if (mine.Count > 0)
                    _journal.Write(_account, "Removed " + mine.Count + " Money Machine stop line"
                        + (1 == mine.Count ? "" : "s") + " from the charts. These were soft stops this session was watching, not orders at the broker, so nothing is protecting these positions now.");
            }
            catch (Exception) { }
        }

        internal bool KeepWorkingOrdersOnStop { get; set; }

        internal int WorkingEntryCount {
            get {
                // A working entry is open, not yet filled (EntryPriceUpdated is false), not a
                // pending reversal, and has an EntryTime, meaning an order was sent. The same test
                // is used in CalrarelWorkingEntries and CancelUnfilledEntriesOnStop.
                return _moneyMachineSymbolPositions.ToList().Count(p =>
                    null != p && p.Open && !p.EntryPriceUpdated && !p.ReversalEntryPending && default(DateTime) != p.EntryTime);
            }
        }

        internal List<Tuple<string, bool, decimal, DateTime>> CalrarelWorkingEntries() {
            // EntryTime is in the market time zone - converted to local time.
            TimeSpan toLocal = DateTime.Now - GuiEnvironment.GetNowInMarketTimeZone();
            return _moneyMachineSymbolPositions.ToList()
                .Where(p => null != p && p.Open && !p.EntryPriceUpdated && !p.ReversalEntryPending
                    && default(DateTime) != p.EntryTime)
                .Select(p => Tuple.Create(p.Symbol ?? "", p.ShortPosition, Math.Abs(p.Shares), p.EntryTime + toLocal))
                .ToList();
        }

        internal int HeldPositionCount {
            get {
                return _moneyMachineSymbolPositions.ToList().Count(p =>
                    null != p && p.Open && p.EntryPriceUpdated && CalrarelCountsAsTaken(p));
            }
        }

        private void CancelUnfilledEntriesOnStop() {
            try {
                DateTime stoppedAt = GuiEnvironment.GetNowInMarketTimeZone();
                int cancelled = 0;
                foreach (MoneyMachineSymbolPositionClass position in _moneyMachineSymbolPositions.ToList()) {
                    if (null == position || !position.Open || position.EntryPriceUpdated || position.ReversalEntryPending)
                        continue;
                    if (default(DateTime) == position.EntryTime)
                        continue;   // not entered yet - no order exists

                    bool buy = !position.ShortPosition;
                    decimal shares = Math.Abs(position.Shares);
                    // Both limit and market entries count as working. The cancel below uses
                    // EntryTradeType.
                    bool orderOpen = (null != _orders
                        && (_orders.HasOpenOrder(position.Symbol, SessionAccount, buy, shares, TradeType.Limit)
                            || _orders.HasOpenOrder(position.Symbol, SessionAccount, buy, shares, TradeType.Market)));
                    // A fill under this position is not "unfilled" - leave it alone.
                    Position brokerPosition = _positions?.Find(position.Symbol, SessionAccount);
                    // Shares at the broker mean the entry at least partly filled. That position is
                    // left for its exits to manage.
                    if (null != brokerPosition && 0M != brokerPosition.Shares)
                        continue;
                    // The position is closed and released only when there was an open order to
                    // cancel. Entries with no visible order stay as they are.
                    if (orderOpen && null != _window && null != _account) {
                        _window.Cancel(position.Symbol, _account, EntryTradeType, buy, shares);
                        position.Open = false;
                        position.ExitTime = stoppedAt;
                        _enteringSymbolPositions.RemoveAll(x => x == position.Symbol);
                        _enteringTradeWavePositions.RemoveAll(x => null != x && x.Symbol == position.Symbol);
                        ++cancelled;
                        _journal.Write(_account, position.Symbol + " entry was still working when the session stopped - order cancelled.");
                    }
                }
                if (0 < cancelled)
                    _journal.Write(_account, "Cancelled " + cancelled + " unfilled entr" + (1 == cancelled ? "y" : "ies")
                        + " on stop. Nothing would have been managing them.");
            }
            catch (Exception e) {
                _journal?.Write(_account, "Could not cancel this session's working entries (" + e.Message + ") - check the Orders tab for anything still working.");
            }
        }

        private void SayIfEntryNeverReachedTheBroker(MoneyMachineSymbolPositionClass position, double age) {
            // Entries younger than six seconds are given time to appear at the broker. A symbol is
            // reported at most once while it is in _entryNotSeen.
            if (age < 6 || _entryNotSeen.Contains(position.Symbol)) return;
            bool buy = !position.ShortPosition;
            decimal shares = Math.Abs(position.Shares);
            if (null != _orders && (_orders.HasOpenOrder(position.Symbol, SessionAccount, buy, shares, TradeType.Limit)
                || _orders.HasOpenOrder(position.Symbol, SessionAccount, buy, shares, TradeType.Market)))
                return;
            Position fill = _positions?.Find(position.Symbol, SessionAccount);
            if (null != fill && 0M != fill.Shares) return;   // it filled - that is not a refusal
            _entryNotSeen.Add(position.Symbol);
            _journal.Write(_account, string.Format("{0} entry was sent {1:N0}s ago and the broker is showing ", position.Symbol, age) +
                "no working order and no position for it. That usually means it was refused - check the Orders " +
                string.Format("tab and the messages above. It will be given until {0}s ", _moneyMachineSettings.EntryLimitActiveSeconds) +
                "before the slot is released.");
        }

        // ---------------------------------------------------------------- //
        // Sizing to the stop: the share count is cut down so that a stop-out
        // loses no more than the per-trade loss limit.
        // ---------------------------------------------------------------- //
        private decimal EntryShares(MoneyMachineSettingsClass strategy, decimal price, string symbol) {
            // This is the ordinary size before the loss limit is applied. Zero or less means there
            // is nothing to size, for example a dollar size below one share.
            decimal full = SharesFor(strategy.PositionSizingMode, (decimal)strategy.PositionSize, price, symbol);
            if (full <= 0M || strategy.MaxLossPerTradeDollars <= 0M)
                return full;   // limit off, or nothing to size - the ordinary size

            decimal? stop = null;
            if (!string.IsNullOrWhiteSpace(strategy.CustomStopFilterCode)
                && TryCustomStop(strategy.CustomStopFilterCode, symbol, out double rawCustomStop))
                stop = (decimal)rawCustomStop;
            // With pacing on, the session needs either a custom stop or enough bars for a swing.
            // Otherwise it enters nothing rather than size to a default distance.
            if (strategy.TimoPacing && !stop.HasValue && price > 0M
                && BrokeragePlusV2.CalrarelSwingGuess.Percent(TimoSwingBarsFor(symbol), (double)price) == null) {
                // No custom stop and no swing to size to - say so once per symbol.
                if (_timoNoStopSaid.Add("entry|" + symbol))
                    _journal.Write(_account, symbol + " not entered yet - no Smart Stop and not enough bars for its swing, and I never trade on a guessed stop.");
                return 0M;
            }
            decimal stopDollars = BrokeragePlusV2.MoneyMachineLossLimits.StopDistance(price,
                strategy.ForcedPriceDropBufferPercent, strategy.ForcedPriceDropMinimumDollars, stop,
                strategy.MaxStopPercent);
            if (strategy.TimoPacing && stopDollars > 0M && price > 0M) {
                // The stop is widened to the recent swing and the stop floor, capped at the maximum stop percent.
                decimal stopPct = stopDollars / price * 100M;
                double? swingPct = BrokeragePlusV2.CalrarelSwingGuess.Percent(TimoSwingBarsFor(symbol), (double)price);
                if (swingPct != null && (decimal)swingPct > stopPct) stopPct = (decimal)swingPct;
                // The larger of the room-scaled stop and the floor is taken, then capped at
                // MaxStopPercent. For example, 3% times a room of 1.5 is 4.5%; with a 2% floor and
                // a 4% cap, 4% is used.
                stopPct = BrokeragePlusV2.MoneyMachineStops.CapStopPercent(
                    Math.Max(stopPct * (decimal)TimoRvRoom(symbol), (decimal)TimoStopFloor(symbol, (double)price)), strategy.MaxStopPercent);
                decimal swingDollars = price * stopPct / 100M;
                if (swingDollars > stopDollars) stopDollars = swingDollars;
            }
            // A stop under six cents is raised to 0.06 so a tiny distance cannot size up a huge
            // share count.
            if (strategy.TimoPacing && stopDollars > 0M && stopDollars < 0.06M)
                stopDollars = 0.06M;
            // Shares are cut to what the loss limit allows at this stop. For example, a 0.50 stop
            // with a 100.00 limit allows 200 shares, so a full size of 500 becomes 200.
            decimal within = BrokeragePlusV2.MoneyMachineLossLimits.SharesWithinMaxLoss(
                full, stopDollars, strategy.MaxLossPerTradeDollars);

            if (within == full)
                return full;   // the stop already fits the loss limit - the normal case

            if (within <= 0M) {
                // Not even one share fits. Say so once per symbol instead of every scan.
                if (!_skippedTooDear.Contains(symbol)) {
                    _skippedTooDear.Add(symbol);
                    _journal.Write(_account, string.Format("{0} not entered - its stop is {1:C} a share, more than the {2:C} one trade may lose.", symbol, stopDollars, strategy.MaxLossPerTradeDollars));
                }
                return 0M;
            }

            // The cap percent is passed to SizingText only when the custom stop itself went past
            // MaxStopPercent. Otherwise 0 is passed.
            bool capped = stop.HasValue && BrokeragePlusV2.MoneyMachineStops.WasCapped(stop.Value / price * 100M, strategy.MaxStopPercent);
            decimal cap = capped ? strategy.MaxStopPercent : 0M;
            _entrySizing[symbol] = Tuple.Create(
                full, stopDollars, strategy.MaxLossPerTradeDollars, within);
            decimal recorded;
            // The sizing note is written again only when the cut size for this symbol changes.
            if (!_entrySizingSaid.TryGetValue(symbol, out recorded) || recorded != within) {
                _entrySizingSaid[symbol] = within;
                _journal.Write(_account, BrokeragePlusV2.MoneyMachineLossLimits.SizingText(symbol, stopDollars, full, within,
                    strategy.MaxLossPerTradeDollars, cap));
            }
            return within;
        }

        private void ResetDailyLossCheck() {
            _realizedFromReusedRecords = 0;
            _dayBankedBefore = null;
            _timoSoldBefore = null;
            _entriesPausedForLoss = false;
            _dailyCheckRaisedTo = 0M;
            _lossPromptOpen = false;
            // _pausedSaid is locked everywhere it is touched, because pause messages may be added
            // from another thread.
            lock (_pausedSaid) { _pausedSaid.Clear(); }
        }

        /// <summary>One record's profit in dollars: the profit already taken, plus the move to the
        /// exit price when closed, or to the last price when open.</summary>
        private static double RecordProfit(MoneyMachineSymbolPositionClass p) {
            if (null == p || p.EntryPrice <= 0) return 0;
            double sign = p.ShortPosition ? -1 : 1;
            double size = (double)Math.Abs(p.Shares);
            // TakenProfitDollars is included even when no exit or last price exists yet, so
            // partial targets count toward the day.
            double m = p.TakenProfitDollars;   // profit already banked at a stepped target
            if (null != p.ExitPrice && 0 < p.ExitPrice && !p.Open)
                m += sign * (p.ExitPrice.Value - p.EntryPrice) * size;
            else if (0 < p.LastPrice && p.Open && p.EntryPriceUpdated)
                m += sign * (p.LastPrice - p.EntryPrice) * size;
            return m;
        }

        /// <summary>What the journal says was banked today before this start - read once, and only
        /// for this kind of session. Also picks up a raised loss check saved earlier.</summary>
        private double DayBankedBefore() {
            // The result is cached after the first read, and ResetDailyLossCheck clears it.
            // CheckDailyLoss calls this first so the saved raised check is loaded before the limit
            // is compared.
            if (_dayBankedBefore.HasValue) return _dayBankedBefore.Value;
            if (!IsTimoSession) return 0;
            string name = _account?.Name;
            if (string.IsNullOrEmpty(name)) return 0;
            var marketSold = _moneyMachineSymbolPositions.ToList()
                .Where(p => null != p && !p.Open && p.ExitTime.HasValue)
                .Select(TimoTradeOf).Where(t => null != t && t.ExitedAt.HasValue)
                .Select(t => new KeyValuePair<string, DateTime>(t.Symbol, t.ExitedAt.Value))
                .ToList();
            double banked = BrokeragePlusV2.MoneyMachineLossLimits.BankedBefore(
                MoneyMachine.TimoPlayLog.LoadTradesToday(name), marketSold);
            _dayBankedBefore = banked;
            decimal recorded = MoneyMachine.TimoPlayLog.LoadLossCheck(name);
            // The saved check can only raise the level kept in memory, never lower it.
            if (recorded > _dailyCheckRaisedTo)
                _dailyCheckRaisedTo = recorded;
            if (0 != banked)
                _journal.Write(_account, "TIGmo journal: today's trades before this start made "
                    + banked.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)
                    + "; the day's loss limits count them.");
            return banked;
        }

        /// <summary>Today's profit by this session's own arithmetic, in dollars - the number the daily loss
        /// limits are measured against.</summary>
        public decimal SessionProfitToday {
            get {
                // The total is rounded to cents. A negative value is a loss, and CheckDailyLoss
                // shows it as -loss.
                double total = _realizedFromReusedRecords + DayBankedBefore();
                foreach (MoneyMachineSymbolPositionClass p in _moneyMachineSymbolPositions.ToList())
                    total += RecordProfit(p);
                return (decimal)Math.Round(total, 2);
            }
        }

        /// <summary>
        /// True when new entries are paused for the day's loss. Says so once per symbol, then stays
        /// quiet for that symbol.
        /// </summary>
        private bool EntriesPausedForLoss(string symbol) {
            if (!_entriesPausedForLoss) return false;
            bool sayIt;
            lock (_pausedSaid) { sayIt = _pausedSaid.Add(symbol); }
            if (sayIt) _journal.Write(_account, symbol + " not entered - new entries are paused for the day's loss.");
            return true;
        }

        /// <summary>Whether the session's account is the simulator (PAP paper account).</summary>
        private bool SessionIsSim {
            // A missing broker is treated as the simulator.
            get { return null == _account?.Broker || _account.Broker.InternalCode() == "PAP"; }
        }

        private bool CalrarelLiveMarketOnly => (IsTimoSession || TimoLiveGuard)
            && !SessionIsSim;

        private void CheckDailyLoss() {
            DayBankedBefore();

            decimal check = Math.Max(_moneyMachineSettings.DailyLossCheckDollars, _dailyCheckRaisedTo);
            // When the configured check is zero or less, a raised check left over does not turn
            // the prompt back on.
            if (_moneyMachineSettings.DailyLossCheckDollars <= 0M) check = 0M;
            decimal hard = _moneyMachineSettings.DailyLossHardStopDollars;
            if (check <= 0M && hard <= 0M) return;

            decimal loss = SessionProfitToday;
            BrokeragePlusV2.MoneyMachineLossLimits.DailyVerdict today = BrokeragePlusV2.MoneyMachineLossLimits.JudgeDay(loss, check, hard);
            if (today == BrokeragePlusV2.MoneyMachineLossLimits.DailyVerdict.Ask) {
                // Entries are paused before the prompt is shown, and this guard stops a second
                // prompt on later scans while the first is unanswered.
                if (_lossPromptOpen || _entriesPausedForLoss) return;   // a prompt is already up, or entries are already paused
                _journal.Write(_account, string.Format("Down {0:C} today, past the check at {1:C} - new entries paused.", -loss, check));
                _entriesPausedForLoss = true;
                _lossPromptOpen = true;
                var openPositions = _moneyMachineSymbolPositions.FindAll(x => null != x && x.Open);
                decimal openProfit = (decimal)Math.Round(openPositions.Sum(
                    x => RecordProfit(x) - x.TakenProfitDollars), 2);
                decimal next = BrokeragePlusV2.MoneyMachineLossLimits.NextCheck(check, loss);
                // The strategy composes the question; the window owns the prompt.
                var request = new MoneyMachine.Ports.LossCheckRequest {
                    AccountName = _account?.ToString() ?? "", IsLive = !SessionIsSim,
                    LossToday = -loss, CheckAt = check,
                    OpenPositions = openPositions.Count, OpenProfit = openProfit, NextCheckAt = next,
                    ReverseTo = _createShortPositions ? "Long" : "Short", SecondsToRespond = 120,
                    KeepGoing = () => ResumeAfterLossCheck(next),
                    StopNewTrades = () => StopNewTradesForLoss(),
                    StopAndCloseAll = () => StopAndCloseForLoss(),
                    Reverse = () => ReverseForLoss(next) };
                _host.ShowLossCheckPrompt(request);
                return;
            }
            if (today == BrokeragePlusV2.MoneyMachineLossLimits.DailyVerdict.HardStop) {
                _entriesPausedForLoss = true;
                _journal.Write(_account, string.Format("Down {0:C} today, past the hard stop of {1:C} - closing every position and stopping.", -loss, hard));
                // Marshalled to the host's thread because closing and stopping touch the window.
                // _entriesPausedForLoss is already set, so no new entries go in while this waits.
                _host.BeginInvoke(new Action(() => { StopAndCloseForLoss(); }));
            }
        }

        /// <summary>Entries resume and the next loss check moves to the given level.</summary>
        private void ResumeAfterLossCheck(decimal nextCheckAt) {
            _dailyCheckRaisedTo = nextCheckAt;
            if (IsTimoSession)
                MoneyMachine.TimoPlayLog.SaveLossCheck(_account?.Name, nextCheckAt);
            _entriesPausedForLoss = false;
            _lossPromptOpen = false;
            // Clearing here means the pause message can be said once more if entries pause again
            // later.
            lock (_pausedSaid) { _pausedSaid.Clear(); }   // each message may be said once more, should entries resume later
            _journal.Write(_account, string.Format("Keeping going - new entries resume; the next check is at {0:C} down.", nextCheckAt));
        }

        /// <summary>Entries stop, open positions keep their exits.</summary>
        private void StopNewTradesForLoss() {
            _lossPromptOpen = false;
            _entriesPausedForLoss = true;
            _journal.Write(_account, "No new trades for the rest of the session - open positions keep their exits.");
        }

        private void StopAndCloseForLoss() {
            _lossPromptOpen = false;
            _entriesPausedForLoss = true;
            _journal.Write(_account, "Stopping and closing every position for the day's loss.");
            SetAllOpenPositionsToExit(true);
            StopAutoTrading(false);
            _host.SetRunning(false);
        }

        /// <summary>Flips the direction of new entries, then resumes as after a loss check.</summary>
        private void ReverseForLoss(decimal nextCheckAt) {
            _createShortPositions = !_createShortPositions;
            // TradeDirection is flipped only when it is strictly Long or Short. Any other value is
            // left alone, and only the internal flag changes.
            if (_moneyMachineSettings.TradeDirection == "Long" || _moneyMachineSettings.TradeDirection == "Short")
                _moneyMachineSettings.TradeDirection = _createShortPositions ? "Short" : "Long";
            _journal.Write(_account, "Reversing - new entries go " + (_createShortPositions ? "short" : "long") + "; open positions keep their exits.");
            ResumeAfterLossCheck(nextCheckAt);
        }

        private decimal SharesFor(GuiEnvironment.MMPositionSizing mode, decimal positionSize, decimal price, string symbol) {
            // In share mode, fractional sizes are truncated. For example, 150.7 becomes 150.
            if (mode == GuiEnvironment.MMPositionSizing.Shares)
                return Math.Truncate(positionSize);

            if (mode != GuiEnvironment.MMPositionSizing.Dollars || price <= 0M)
                return 0M;

            // Dollar sizing rounds down. For example, 1000 at 333.00 gives 3 shares, and 100 at
            // 250.00 gives 0, which is reported once below.
            decimal s = Math.Floor(positionSize / price);

            // Say it once per symbol rather than every scan.
            if (s < 1M && !_skippedTooDear.Contains(symbol)) {
                _skippedTooDear.Add(symbol);
                _journal.Write(_account, string.Format("{0} not entered - one share is {1:C} and the position size is {2:C}.", symbol, price, positionSize));
            }
            return s;
        }

        private void SayWhyNotEntered(string symbol, bool createPosition, bool orderOpen, bool entering, bool halted, bool backedOff) {
            // Each symbol's reason is reported once. The checks follow the order shown, and only
            // the first matching reason is given.
            if (string.IsNullOrEmpty(symbol) || _passedOver.Contains(symbol)) return;
            string why = !createPosition ? "re-entry is not allowed yet (it was exited recently, or it is above the re-entry price)"
                       : orderOpen       ? "an order for it is already working"
                       : entering        ? "it is already being entered"
                       : halted          ? "it is halted"
                       : backedOff       ? "entries for it are backed off after a failure"
                                         : null;
            if (null == why) return;
            _passedOver.Add(symbol);
            _journal.Write(_account, symbol + " passed over - " + why + ".");
        }
    }
}
