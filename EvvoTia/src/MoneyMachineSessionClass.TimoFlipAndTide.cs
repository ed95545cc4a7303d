/*
 * Steers automatic trading on three fronts: switching the session between long and short entries,
 * watching closed long trades for a chance to re-enter in the opposite direction, and sizing how
 * many symbols may be held. Once TimoTidePass gets past its gates, it first tallies the open book
 * (TimoBookPass) and adjusts seats (TimoSeatsPass). It then builds a gauge reading from tape
 * samples and recent exits, and may switch sides, closing old-side positions that qualify. State
 * shared across passes includes _createShortPositions, _timoBook, _timoTideFlippedAt, the
 * _timoFlips watch table and the one-time flags that keep journal lines from repeating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    /// <summary>
    /// Runs a MoneyMachine session and trades automatically.
    /// </summary>
    public partial class MoneyMachineSessionClass : TopListRequest.Listener
    {
        /// <summary>
        /// Runs in two stages: it first registers stop-outs worth watching in _timoFlips, then
        /// walks every watch against the latest price to write one-time check lines or open a
        /// half-size position.
        /// </summary>
        private void TimoFlipPass()
        {
            if (!_autoTradingRunning)
            {
                return;
            }
            // Needs the TimoPacing setting on and an open market; a null settings object counts as
            // off.
            if (!(_moneyMachineSettings?.TimoPacing ?? false) || !GuiEnvironment.IsMarketOpenNow())
            {
                return;
            }
            DateTime nowFlip = GuiEnvironment.GetNowInMarketTimeZone();
            const string hedge = "QQQ";
            // Walks a copy of the list so the collection can change elsewhere during the pass. A
            // closed long qualifies only when a protective or trailing stop closed it at a loss of
            // at least half its buffer: entry 10 and exit 9.8 is a 2% loss, which passes with a 3%
            // buffer (threshold 1.5%).
            foreach (MoneyMachineSymbolPositionClass position in _moneyMachineSymbolPositions.ToList())
            {
                if (position != null && !position.Open && !position.ShortPosition
                    && position.ExitPrice != null && position.ExitTime != null
                    && !string.IsNullOrEmpty(position.Symbol) && (position.ProtectiveStopExit || position.TrailingStopExit)
                    && position.ExitPrice < position.EntryPrice && position.EntryPrice > 0 && !TimoIsPersons(position.Symbol)
                    && (position.EntryPrice - (double)position.ExitPrice) / position.EntryPrice * 100 >= 0.5 * (double)position.ForcedPriceDropBufferPercent
                    && !string.Equals(position.Symbol, hedge, StringComparison.OrdinalIgnoreCase))
                {
                    CalrarelFlipWatch watch;
                    // An existing watch for the symbol is kept when it has already flipped, or
                    // when it covers this exit or a later one. Otherwise a newer stop-out replaces
                    // it, restarting the low at the new exit price.
                    if (_timoFlips.TryGetValue(position.Symbol, out watch))
                    {
                        if (watch.Flipped)
                        {
                            continue;
                        }

                        if (watch.ExitAt >= position.ExitTime.Value)
                        {
                            continue;
                        }
                    }

                    _timoFlips[position.Symbol] = new CalrarelFlipWatch
                    {
                        Entry = position.EntryPrice,
                        Exit = (double)position.ExitPrice,
                        ExitAt = position.ExitTime.Value,
                        Low = (double)position.ExitPrice,
                    };
                    _journal.Write(_account, "TIGmo journal: "
                        + BrokeragePlusV2.TimoTide.FlipWatchLine(position.Symbol, position.EntryPrice, (double)position.ExitPrice));
                }
            }

            // Iterates a snapshot of the table; watches are never removed here, so a flipped watch
            // stays and blocks new watches for that symbol.
            foreach (KeyValuePair<string, CalrarelFlipWatch> pair in _timoFlips.ToList())
            {
                CalrarelFlipWatch watch = pair.Value;
                string symbol = pair.Key;
                double? price = GetTopListServiceSymbolLastPrice(symbol);
                if (price == null || price <= 0)
                {
                    continue;
                }

                // A flipped watch only ever gets a single follow-up line, once the minutes since
                // the flip reach TimoBarsKeepSeconds; it is never flipped again.
                if (watch.Flipped)
                {
                    if (!watch.Checked && (nowFlip - watch.FlippedTime).TotalMinutes >= TimoBarsKeepSeconds)
                    {
                        watch.Checked = true;
                        _journal.Write(_account, "TIGmo journal: "
                            + BrokeragePlusV2.TimoTide.FlipCheckLine(symbol, watch.FlippedAt, price.Value, watch.Shares));
                    }

                    continue;
                }

                // The no-flip check line is likewise written once, timed from the stop-out rather
                // than from any flip.
                if (!watch.Checked && (nowFlip - watch.ExitAt).TotalMinutes >= TimoBarsKeepSeconds)
                {
                    watch.Checked = true;
                    _journal.Write(_account, "TIGmo journal: "
                        + BrokeragePlusV2.TimoTide.NoFlipCheckLine(symbol, watch.Entry, watch.Exit, price.Value));
                }
                // FlipNow is judged against the low seen on earlier passes; the current price is
                // folded into Low only afterwards, so it cannot count as its own new low.
                bool flipNow = BrokeragePlusV2.TimoTide.FlipNow(watch.Entry, watch.Exit, price.Value, watch.Low);
                watch.Low = Math.Min(watch.Low, price.Value);
                if (flipNow)
                {
                    // With TimoTideSide off, no entry is made and the first signal is journaled
                    // once through LongsOnlyNoted. Because Flipped stays false, the watch keeps
                    // being evaluated on later passes.
                    if (!(_moneyMachineSettings?.TimoTideSide ?? false))
                    {
                        if (!watch.LongsOnlyNoted)
                        {
                            watch.LongsOnlyNoted = true;
                            _journal.Write(_account, "TIGmo journal: "
                                + BrokeragePlusV2.TimoTide.FlipOffLine(symbol, watch.Exit, price.Value));
                        }
                    }
                    else if (!TimoPaused
                        && !TimoClosing && !_haltedSymbols.Contains(symbol)
                        && !_enteringSymbolPositions.Contains(symbol)
                        && !_moneyMachineSymbolPositions.ToList().Any(x => x != null && x.Open && string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase))
                        && HeldPositionCount + WorkingEntryCount < PositionCap)
                    {
                        MoneyMachineSettingsClass go = _moneyMachineSettings;
                        if (!TimoSwingTooWide(go, symbol, price.Value))
                        {
                            // Takes half a normal position, rounded down: PositionSize 10000 at
                            // price 40 gives 10000 / 40 * 0.5 = 125 shares.
                            decimal shares = Math.Floor((decimal)go.PositionSize / (decimal)price.Value * 0.5m);
                            if (go.MaxLossPerTradeDollars > 0)
                            {
                                // When a per-trade loss limit is set, the share count is capped
                                // using the original entry-to-exit drop as the per-share risk.
                                shares = Math.Min(shares, BrokeragePlusV2.MoneyMachineLossLimits.SharesWithinMaxLoss(shares, (decimal)(watch.Entry - watch.Exit), go.MaxLossPerTradeDollars));
                            }

                            // Fewer than one share leaves the watch unflipped, so the same signal
                            // is retried on the next pass.
                            if (shares >= 1)
                            {
                                // Checked is cleared so the flip's own follow-up line can be
                                // written later, even if the no-flip line was already written.
                                watch.Flipped = true;
                                watch.Checked = false;
                                watch.FlippedAt = price.Value;
                                watch.FlippedTime = nowFlip;
                                watch.Shares = shares;
                                TimoKeepEntryFacts(symbol, "flip_short", go.RuleName, price.Value);
                                _timoExtended.Remove(symbol);
                                _journal.Write(_account, "TIGmo says: "
                                    + BrokeragePlusV2.TimoTide.FlipLine(symbol, watch.Entry, watch.Exit, price.Value, shares));
                                // The symbol is added to the entering set before
                                // CreateSymbolPosition, so the gate above blocks a second entry
                                // for it until that set is cleared.
                                _enteringSymbolPositions.Add(symbol);
                                TakeClaim(go, symbol);
                                CreateSymbolPosition(symbol, 0, shares, price.Value, false, go, true, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps a TimoSeats counter in step with the MaxSymbolPositions setting and writes its
        /// decision back into that setting.
        /// </summary>
        private void TimoSeatsPass(DateTime now)
        {
            if (_moneyMachineSettings == null)
            {
                return;
            }

            int open = _moneyMachineSettings.MaxSymbolPositions;
            // Created lazily from the current setting. If the setting changed outside this pass,
            // the counter is shifted by the difference: 5 seats with a setting of 7 shifts by +2.
            if (_timoSeats == null)
            {
                _timoSeats = new BrokeragePlusV2.TimoSeats(open);
            }
            else if (open != _timoSeats.Seats)
            {
                _timoSeats.Shift(open - _timoSeats.Seats);
            }

            double profitToday = (double)SessionProfitToday;
            int heldSymbols = HeldPositionCount;
            // Update returns the signed change in seats. Zero means no change, and nothing is
            // written or journaled.
            int change = _timoSeats.Update(profitToday, heldSymbols, now);
            if (change == 0)
            {
                return;
            }

            // Writing the seat count back keeps the setting equal to Seats, so the next pass sees
            // no outside difference to shift.
            _moneyMachineSettings.MaxSymbolPositions = _timoSeats.Seats;
            _journal.Write(_account, "TIGmo says: " + (change > 0
                ? BrokeragePlusV2.TimoSeats.EarnedLine(_timoSeats.Seats, profitToday)
                : BrokeragePlusV2.TimoSeats.GaveBackLine(_timoSeats.Seats, profitToday, heldSymbols)));
        }

        /// <summary>
        /// Tallies open positions and how many are in profit, feeds the totals to _timoBook, and
        /// journals only when the new-entry hold turns on or off.
        /// </summary>
        private void TimoBookPass(DateTime now)
        {
            const string hedge = "QQQ";
            int open = 0;
            int green = 0;
            double bookP = 0;
            foreach (MoneyMachineSymbolPositionClass position in _moneyMachineSymbolPositions.ToList())
            {
                // Skips positions without a confirmed entry price, the QQQ hedge, and positions
                // marked TimoTopCall.
                if (position == null || !position.Open || !position.EntryPriceUpdated
                    || position.EntryPrice <= 0
                    || string.Equals(position.Symbol, hedge, StringComparison.OrdinalIgnoreCase)
                    || position.TimoTopCall)
                {
                    continue;
                }

                double? price = GetTopListServiceSymbolLastPrice(position.Symbol);
                // Falls back to the position's own last price when the top-list price is missing
                // or not positive; with neither, the position is left out of the tally.
                if (price == null || price <= 0)
                {
                    price = position.LastPrice > 0 ? (double?)position.LastPrice : null;
                }

                if (price == null)
                {
                    continue;
                }

                // Combines already-taken profit with the signed open move. A short entered at 50,
                // now at 48, with 100 shares and 20 taken, gives 20 + (-1)(48 - 50)(100) = 220, so
                // it counts as in profit.
                double p = position.TakenProfitDollars + (position.ShortPosition ? -1 : 1) * (price.Value - position.EntryPrice) * (double)Math.Abs(position.Shares);
                if (p > 0)
                {
                    green++;
                }
                open++;
                bookP += p;
            }

            _timoBook.Update(open, green, bookP, now);
            // The hold applies only when side switching is off; in side mode a non-working book
            // leads to a side switch in TimoTidePass instead.
            bool hold = !(_moneyMachineSettings?.TimoTideSide ?? false) && _timoBook.NotWorking(now);
            if (hold && !_timoBookHold)
            {
                _journal.Write(_account, "TIGmo says: " + BrokeragePlusV2.TimoBook.HoldLine(_timoBook.Open, _timoBook.Green, _timoBook.Minutes(now)));
            }
            else if (!hold && _timoBookHold)
            {
                _journal.Write(_account, "TIGmo says: Our positions have come back to life, so I'm adding new ones again.");
            }

            _timoBookHold = hold;
        }

        /// <summary>
        /// Builds the gauge reading that TimoTidePass uses for its gauge check and its journal
        /// lines. Momentum percentages are filled only when the tide is live and are null
        /// otherwise.
        /// </summary>
        private BrokeragePlusV2.TimoGauges.Reading TimoGaugeReading(BrokeragePlusV2.MarketMomentum tide, bool live, DateTime now)
        {
            BrokeragePlusV2.TimoGauges.Reading read = new BrokeragePlusV2.TimoGauges.Reading
            {
                OnShort = _createShortPositions,
                Day = live ? tide?.Session?.BullishPercent : null,
                M15 = live ? tide?.Last15m?.BullishPercent : null,
                M5 = live ? tide?.Last5m?.BullishPercent : null,
                Open = _timoBook.Open,
                Green = _timoBook.Green,
            };
            try
            {
                List<BrokeragePlusV2.CalrarelTape.Sample> tape = _timoTape.Samples();
                BrokeragePlusV2.CalrarelTape.Sample newest = tape.LastOrDefault();
                // Picks the newest samples that are at least 5 and 15 minutes old. Each P&L change
                // is the newest total minus that older total and stays unset when the tape is too
                // short.
                BrokeragePlusV2.CalrarelTape.Sample five = tape.LastOrDefault(s => s.At <= now.AddMinutes(-5));
                BrokeragePlusV2.CalrarelTape.Sample fifteen = tape.LastOrDefault(s => s.At <= now.AddMinutes(-15));
                if (five != null)
                {
                    read.Pnl5 = newest.Total - five.Total;
                }

                if (fifteen != null)
                {
                    read.Pnl15 = newest.Total - fifteen.Total;
                }

                foreach (BrokeragePlusV2.CalrarelTrade trade in TimoTrades())
                {
                    // Keeps only trades that have closed with a recorded exit, whose minutes since
                    // exit do not exceed TimoGuardQuietSeconds, and that are not the QQQ hedge.
                    if (trade.Open || trade.Exit == null || trade.ExitedAt == null
                        || (now - trade.ExitedAt.Value).TotalMinutes > TimoGuardQuietSeconds
                        || string.Equals(trade.Symbol, "QQQ", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    double? price = GetTopListServiceSymbolLastPrice(trade.Symbol);
                    if (price == null || price <= 0)
                    {
                        continue;
                    }

                    read.ClosedTrades.Add(new BrokeragePlusV2.TimoGauges.Closed
                    {
                        Short = trade.Short,
                        Exit = trade.Exit.Value,
                        Last = price.Value,
                        ExitedAt = trade.ExitedAt.Value,
                    });
                }
            }
            catch (Exception caught)
            {
                caught.ToString();
            }

            return read;
        }

        /// <summary>
        /// Each pass refreshes the book and seats, manages the new-entry hold, and announces the
        /// start once. In side mode it may switch direction and close old-side positions that
        /// qualify.
        /// </summary>
        private void TimoTidePass(BrokeragePlusV2.MarketMomentum tide)
        {
            // Runs when either TimoPacing or TimoTideSide is on.
            if (!(_moneyMachineSettings?.TimoPacing ?? false) && !(_moneyMachineSettings?.TimoTideSide ?? false))
            {
                return;
            }

            if (TimoPaused || TimoClosing || !GuiEnvironment.IsMarketOpenNow())
            {
                return;
            }

            DateTime nowBook = DateTime.Now;
            TimoBookPass(nowBook);
            TimoSeatsPass(nowBook);

            // A tide counts as live only when it is present, is not a sample, and arrived within
            // the last five minutes by local clock.
            bool live = tide != null && !tide.Sample && DateTime.Now - tide.Received < TimeSpan.FromMinutes(5);
            bool sideMode = _moneyMachineSettings?.TimoTideSide ?? false;
            if (DateTime.MinValue == _timoStartFirstLook)
            {
                _timoStartFirstLook = nowBook;
            }

            // The start line waits for a live tide, or for TimoCancelWaitSeconds after the first
            // pass, whichever comes first.
            bool cancelNow = live || (nowBook - _timoStartFirstLook).TotalSeconds >= TimoCancelWaitSeconds;
            // Hold checks use the opposite side while TimoReverseNow is true; the actual trade
            // direction is unchanged.
            bool onShort = TimoReverseNow() ? !_createShortPositions : _createShortPositions;
            bool hold = live && BrokeragePlusV2.TimoTide.HoldNewEntries(onShort, tide.Last15m?.BullishPercent, tide.Last5m?.BullishPercent);
            // A hold recorded for the other direction is dropped, so after a side change the hold
            // is judged and journaled afresh.
            if (_timoMeterHold && _timoMeterHoldShort != _createShortPositions)
            {
                _timoMeterHold = false;
                _timoMeterHoldShort = _createShortPositions;
            }

            // In side mode a hold is lifted when Decide would switch sides anyway, leaving the
            // switch logic below to act.
            if (hold && sideMode)
            {
                bool? would = BrokeragePlusV2.TimoTide.Decide(_createShortPositions, tide.Session?.BullishPercent, tide.Last15m?.BullishPercent, nowBook, _timoTideFlippedAt, tide.Last5m?.BullishPercent);
                if (would != null && would != _createShortPositions)
                {
                    hold = false;
                }
            }

            // Hold lines are written only on transitions. Releasing the hold journals a reason
            // only when live 15-minute data exists.
            if (hold != _timoMeterHold)
            {
                _timoMeterHold = hold;
                _timoMeterHoldShort = _createShortPositions;
                if (hold)
                {
                    _journal.Write(_account, "TIGmo says: " + BrokeragePlusV2.TimoTide.HoldLine(onShort, tide.Last15m.BullishPercent, tide.Last5m?.BullishPercent));
                }
                else if (live && tide.Last15m?.BullishPercent is double last15m)
                {
                    // Levels from before the session are not a call on this
                    // session - no hold-over reason is better than a wrong one.
                    _journal.Write(_account, "TIGmo says: " + BrokeragePlusV2.TimoTide.HoldOverLine(onShort, last15m));
                }
            }

            TimoFloorOtherSidePass(onShort, live ? tide.Last5m?.BullishPercent : null);

            // Without side mode the pass only announces the start once and never changes
            // direction.
            if (!sideMode)
            {
                if (!_timoStartSaid && cancelNow)
                {
                    _timoStartSaid = true;
                    _timoModeSayPending = true;
                    _journal.Write(_account,
                        BrokeragePlusV2.TimoTide.StartLine(live, tide?.Session?.BullishPercent, tide?.Last15m?.BullishPercent, tide?.Last5m?.BullishPercent, _moneyMachineSettings?.TimoTideSide ?? false, _createShortPositions));
                }
                return;
            }

            DateTime? restoredFlip = null;
            // Once per session, a side already recorded today for this account is restored along
            // with its flip time, so a restart does not re-decide the side.
            if (!_timoTideRestored)
            {
                _timoTideRestored = true;
                KeyValuePair<bool, DateTime>? already = MoneyMachine.TimoPlayLog.SideToday(_account?.Name);
                if (already != null)
                {
                    _createShortPositions = already.Value.Key;
                    _moneyMachineSettings.TradeDirection = already.Value.Key ? "Short" : "Long";
                    _timoTideFlippedAt = already.Value.Value;
                    restoredFlip = already.Value.Value;
                }
            }

            if (!_timoStartSaid && cancelNow)
            {
                _timoStartSaid = true;
                // The starting side comes from the restored record if there is one; otherwise from
                // StartShort on live data, and long when not live. Only a change from the current
                // side is recorded.
                bool startShort = restoredFlip != null ? _createShortPositions
                    : live && BrokeragePlusV2.TimoTide.StartShort(tide.Session?.BullishPercent, tide.Last15m?.BullishPercent, tide.Last5m?.BullishPercent);
                if (restoredFlip == null && startShort != _createShortPositions)
                {
                    _createShortPositions = startShort;
                    _moneyMachineSettings.TradeDirection = startShort ? "Short" : "Long";
                    _timoTideFlippedAt = nowBook;
                    MoneyMachine.TimoPlayLog.RecordSide(_account?.Name, startShort, nowBook);
                }

                _timoModeSayPending = true;
                _journal.Write(_account,
                    BrokeragePlusV2.TimoTide.StartLine(live, tide?.Session?.BullishPercent, tide?.Last15m?.BullishPercent, tide?.Last5m?.BullishPercent, sideMode, startShort, restoredFlip));
            }
            BrokeragePlusV2.TimoGauges.Reading reading = TimoGaugeReading(tide, live, nowBook);
            // The combined check line is written at most every five minutes.
            if ((nowBook - _timoTideNotedAt).TotalMinutes >= 5)
            {
                _timoTideNotedAt = nowBook;
                _journal.Write(_account, BrokeragePlusV2.TimoTide.CheckLine(live, tide?.Last15m?.BullishPercent, tide?.Session?.BullishPercent, _createShortPositions, tide != null ? (double?)(nowBook - tide.Received).TotalMinutes : null)
                    + " " + _timoBook.Line(nowBook) + " " + BrokeragePlusV2.TimoGauges.Line(reading, nowBook));
            }

            // Gauge and book checks wait until the minutes since the last flip reach
            // TimoGuardAckSeconds.
            bool readyForBook = (nowBook - _timoTideFlippedAt).TotalMinutes >= TimoGuardAckSeconds;
            bool? side = live ? BrokeragePlusV2.TimoTide.Decide(_createShortPositions, tide.Session?.BullishPercent, tide.Last15m?.BullishPercent, nowBook, _timoTideFlippedAt, tide.Last5m?.BullishPercent) : null;
            bool flipBooked = false;
            bool flipGauges = false;
            // When the tide gives no switch, two gauges agreeing on the other side come first. A
            // non-working book is the fallback and always picks the opposite side.
            if ((side == null || side == _createShortPositions) && readyForBook)
            {
                bool? callIt = BrokeragePlusV2.TimoGauges.TwoAgreeOnTheOtherSide(reading, nowBook);
                if (callIt != null && callIt != _createShortPositions)
                {
                    side = callIt;
                    flipGauges = true;
                }
                else if (_timoBook.NotWorking(nowBook))
                {
                    side = !_createShortPositions;
                    flipBooked = true;
                }
            }

            if (side == null || side == _createShortPositions)
            {
                return;
            }

            // Tide- and gauge-driven switches also need the reversal scorecard to agree; a
            // book-driven switch skips that check.
            if (!flipBooked && !BrokeragePlusV2.TimoReverse.ScorecardSaysReverse(TimoRegularScore()))
            {
                return;
            }

            // Book figures are captured before Reset clears them, because the book switch line
            // reports the figures from before the reset.
            int swingOpen = _timoBook.Open;
            int swingGreen = _timoBook.Green;
            double swingMinutes = _timoBook.Minutes(nowBook);
            _timoBook.Reset(nowBook);
            _timoTideFlippedAt = nowBook;
            _createShortPositions = side.Value;
            _moneyMachineSettings.TradeDirection = side.Value ? "Short" : "Long";
            MoneyMachine.TimoPlayLog.RecordSide(_account?.Name, side.Value, nowBook);
            // Switching to short clears the short-miss counter; switching to long calls
            // TimoBigCapShortsOff.
            if (side.Value)
            {
                _timoShortMisses = 0;
            }
            else
            {
                TimoBigCapShortsOff();
            }
            const string hedge = "QQQ";
            // Candidates are open positions with a confirmed entry price on the side being left,
            // excluding the QQQ hedge.
            List<MoneyMachineSymbolPositionClass> left = _moneyMachineSymbolPositions.ToList()
                .Where(p => p != null && p.Open && p.EntryPriceUpdated && p.ShortPosition != side.Value
                    && !string.Equals(p.Symbol, hedge, StringComparison.OrdinalIgnoreCase)).ToList();
            List<MoneyMachineSymbolPositionClass> sellNow = new List<MoneyMachineSymbolPositionClass>();
            DateTime sellNowMoment = GuiEnvironment.GetNowInMarketTimeZone();
            int sellingProfit = 0;
            int sellingLoss = 0;
            double sellingProfitUsd = 0;
            double sellingLossUsd = 0;
            foreach (MoneyMachineSymbolPositionClass posit in left)
            {
                // Positions tied to TimoIsPersons or TimoStopOnly and positions in the Thirds
                // pullback lane are kept through the switch.
                if (posit == null || TimoIsPersons(posit.Symbol) || TimoStopOnly(posit.Symbol)
                    || BrokeragePlusV2.TimoPullback.Lane.Thirds == posit.TimoLane)
                {
                    continue;
                }

                double? price = GetTopListServiceSymbolLastPrice(posit.Symbol);
                if (price == null || price <= 0)
                {
                    price = posit.LastPrice > 0 ? (double?)posit.LastPrice : null;
                }

                // Skips positions with no usable price, halted symbols, and positions already
                // exiting, taking profit, or with a matching open market order.
                if (price == null || posit.EntryPrice <= 0 || _haltedSymbols.Contains(posit.Symbol)
                    || _exitingPositions.Find(x => x != null && x.Symbol == posit.Symbol) != null
                    || _profitTakesInFlight.ContainsKey(posit.Symbol)
                    || HasOpenOrder(posit.Symbol, SessionUserAccountId, SessionBrokerInternalCode, posit.ShortPosition, Math.Abs(posit.Shares), TradeType.Market))
                {
                    continue;
                }

                double swingP = (posit.ShortPosition ? -1 : 1) * (price.Value - posit.EntryPrice) * (double)Math.Abs(posit.Shares);
                // LosingForSwitch receives the adverse move in percent, with the sign flipped for
                // shorts: a long entered at 20 and now at 19 passes 5. Positions it selects are
                // tallied as profit or loss by their dollar result.
                if (BrokeragePlusV2.TimoTide.LosingForSwitch(
                    (posit.ShortPosition ? -1 : 1) * (posit.EntryPrice - price.Value) / posit.EntryPrice * 100, (double)posit.ForcedPriceDropBufferPercent))
                {
                    if (swingP >= 0)
                    {
                        sellingProfit++;
                        sellingProfitUsd += swingP;
                    }
                    else
                    {
                        sellingLoss++;
                        sellingLossUsd += swingP;
                    }

                    posit.ExitPrice = price;
                    sellNow.Add(posit);
                }
            }

            // The journal line names the reason in priority order: gauges, then book, then tide.
            // It is written before any order is placed.
            string made = BrokeragePlusV2.TimoTide.Banked(sellingProfit, sellingProfitUsd, sellingLoss, sellingLossUsd);
            _journal.Write(_account, "TIGmo says: " + (flipGauges ? BrokeragePlusV2.TimoGauges.SwitchLine(reading, side.Value, nowBook, made)
                : flipBooked ? BrokeragePlusV2.TimoBook.SwitchLine(side.Value, swingOpen, swingGreen, swingMinutes, made)
                : (side.Value ? BrokeragePlusV2.TimoTide.ShortLine(tide.Session?.BullishPercent, tide.Last15m.BullishPercent, made, tide.Last5m?.BullishPercent)
                    : BrokeragePlusV2.TimoTide.LongLine(tide.Last15m.BullishPercent, made))));
            // Each chosen position gets an order for its full share count and is then marked
            // closed at the market-time moment taken before the loop, with its held time added to
            // the session total.
            foreach (MoneyMachineSymbolPositionClass positionSell in sellNow)
            {
                if (TimoStopOnly(positionSell.Symbol))
                {
                    continue;
                }

                PlaceOrder(positionSell.Symbol, positionSell.ShortPosition, Math.Abs(positionSell.Shares));
                positionSell.ExitTime = sellNowMoment;
                positionSell.Open = false;
                positionSell.TimoOpportunityExit = true;
                _totalTradeDurationSeconds += GuiEnvironment.MinutesBetweenDates(positionSell.EntryTime, positionSell.ExitTime) * 60.0;
            }
        }

        /// <summary>
        /// Returns false whenever side mode is on and the session is short. Otherwise a null config
        /// follows the current direction, and a config containing SHORT_CONFIG_STRING gives false.
        /// </summary>
        private bool WorkDescending(string config)
        {
            return (_moneyMachineSettings?.TimoTideSide ?? false) && _createShortPositions
                ? false
                : (config == null ? !_createShortPositions : !config.Contains(SHORT_CONFIG_STRING));
        }
    }
}
