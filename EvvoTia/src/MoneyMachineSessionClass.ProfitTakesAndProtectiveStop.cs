using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MoneyMachine.Ports;
using DalneVia.Clients.MarketData;

namespace EvvoTia
{
    public partial class MoneyMachineSessionClass : TopListRequest.Listener
    {
        private void ProcessProfitTakes(string symbol)
        {
            // A symbol placed on a stop-only list takes no profit takes either: selling half into
            // a drift and then letting the rest run is not what "stop only" means.
            if (TimoStopOnly(symbol)) return;

            MoneyMachineSymbolPositionClass position = _moneyMachineSymbolPositions.Find(x => x != null && x.Symbol == symbol && x.Open);

            if (position == null) return;

            // A lane that takes its money in thirds is not stepped through by gain.
            if (BrokeragePlusV2.TimoPullback.Lane.Thirds == position.TimoLane) return;

            // Not a step while a step is still in the air.
            if (!SettleProfitTake(position)) return;

            // A profit take needs the real entry price, and we will not sell on a guess.
            if (!(position.EntryPriceUpdated && 0 != position.EntryPrice)) return;

            // Not while this symbol is halted - the order would bounce and just churn the session.
            if (_haltedSymbols.Contains(symbol)) return;

            // Not while an exit is already on its way for it.
            if (_exitingPositions.Find(x => x != null && x.Symbol == symbol) != null)
                return;

            // Take this open step only while the market is genuinely in its session.
            if (!GuiEnvironment.IsMarketOpenNow()) return;

            decimal[] gains = { position.ProfitTakeGainPercent1, position.ProfitTakeGainPercent2, position.ProfitTakeGainPercent3 };
            decimal[] sizes = { position.ProfitTakeSizePercent1, position.ProfitTakeSizePercent2, position.ProfitTakeSizePercent3 };

            // The next step still to be taken: the first one at or beyond the steps already done.
            int stepIndex = -1;
            // Starting at ProfitTakesTaken makes the steps one-way; Max guards against a negative
            // count indexing before the array.
            for (int i = System.Math.Max(0, position.ProfitTakesTaken); i < gains.Length; i++)
            {
                // A step needs both a gain and a size above zero; a step with either at zero is
                // skipped rather than ending the search.
                if (gains[i] > 0 && sizes[i] > 0) { stepIndex = i; break; }
            }

            if (stepIndex < 0) return;

            // No price on the list, no step.
            double? lastPrice = GetTopListServiceSymbolLastPrice(symbol);
            if (!lastPrice.HasValue) return;

            double currentPrice = lastPrice.Value;
            double gainPercent = position.ShortPosition
                ? (position.EntryPrice - currentPrice) / position.EntryPrice * 100.0
                : (currentPrice - position.EntryPrice) / position.EntryPrice * 100.0;
            // Percent gain is measured from entry in the position's direction. Example: long at
            // 20.00 with last 20.50 gives 2.5%. The threshold is the step's gain, scaled by the
            // symbol's volatility factor unless the position is measured in R.
            if (gainPercent < (double)gains[stepIndex] * (position.TimoInR ? 1.0 : TimoVolScaleOf(symbol))) return;

            if (position.TimoOpportunityCost && TimoStreaking(position)) return;

            // A step may also ask for a minimum gain per share in dollars.
            decimal[] dollars = { position.ProfitTakeMinimumGainDollars1, position.ProfitTakeMinimumGainDollars2, position.ProfitTakeMinimumGainDollars3 };
            if (dollars[stepIndex] > 0)
            {
                double gainDollars = position.ShortPosition ? position.EntryPrice - currentPrice : currentPrice - position.EntryPrice;
                if (gainDollars < (double)dollars[stepIndex]) return;
            }

            decimal shares = System.Math.Abs(position.Shares);
            if (shares < 2)
            {
                // One share cannot be taken in parts - stop checking and let the position run on its stops.
                position.ProfitTakesTaken = gains.Length;
                _journal.Write(_account, string.Format("{0} is too small to take profit in parts ({1} share(s)) - it runs on its stops.", symbol, shares));
                return;
            }

            // Step sizes are a percentage of the entry share count, not of what is still held, so
            // each step sells a fixed slice of the original position. Example: 300 entry shares at
            // a 25% step gives 75 shares, even if only 200 remain.
            decimal sellShares = Math.Round(position.EntryShares * sizes[stepIndex] / 100m, MidpointRounding.AwayFromZero);
            if (sellShares < 1) sellShares = 1;
            // Never take the whole position through the profit-take side - that is the trade being closed, and it must go through the exit path.
            if (sellShares > shares - 1) sellShares = shares - 1;

            // The stop passed to ExitMayGo sits at the step's gain level. Example: long entry
            // 20.00 with a 5% step gives 21.00; short gives 19.00.
            double newStop = position.ShortPosition
                ? position.EntryPrice * (double)((100m - gains[stepIndex]) / 100m)
                : position.EntryPrice * (double)((100m + gains[stepIndex]) / 100m);
            if (!ExitMayGo(position, OutageExitKind.ProfitTake, currentPrice, newStop, stepIndex)) return;

            // The exit mark goes in before the order so later passes in this session see the
            // symbol as busy and send nothing more; SettleProfitTake clears it.
            _exitingPositions.Add(new ExitingSymbolPosition()
            {
                Symbol = symbol,
                Time = DateTime.Now,
                TradeWave = false
            });

            // Expected is the share count the broker should show once this order fills;
            // SettleProfitTake compares against it to release the symbol.
            _profitTakesInFlight[symbol] = new ProfitTakeInFlight() { Sent = DateTime.Now, Expected = shares - sellShares };
            // The counter records the step just taken, not one past the last checked, so steps
            // with zero gain or size that were skipped over are never revisited.
            position.ProfitTakesTaken = stepIndex + 1;
            _profitTakesCount += 1;
            PlaceOrder(symbol, position.ShortPosition, sellShares);
            // Realized profit is signed for direction: a short gains when the price falls below
            // entry, so the difference is negated.
            position.TakenProfitDollars += (position.ShortPosition ? -1 : 1) * (currentPrice - position.EntryPrice) * (double)sellShares;
            TimoWriteLeg(position, (double)sellShares, currentPrice);

            _journal.Write(_account, string.Format("{0} up {1:0.##}% - profit take {2} of {3}: sold {4} of {5} share(s), {6} still running.", symbol, gainPercent, stepIndex + 1, gains.Length, sellShares, shares, shares - sellShares));
            // Breakeven: the remaining position never loses once a profit-take step is in. Written the
            // first time it is moved to breakeven; after that the stop is left as it is.
            if (!position.ForcedStopPriceUpdated)
            {
                position.ForcedStopPrice = position.EntryPrice;
                position.ForcedStopPriceUpdated = true;
                _journal.Write(_account, string.Format("{0} protective stop moved to breakeven at {1}.", symbol, position.EntryPrice));
            }
        }

        // Whether a trail hit on the list's price is borne out by the price the broker is showing.
        private bool CalrarelTrailConfirmed(MoneyMachineSymbolPositionClass position)
        {
            // With no trailing stop amount there is nothing to confirm, so the list's price is
            // accepted.
            if (position?.TrailingStopAmount == null) return true;

            Position brokerLine = GetPosition(position.Symbol, SessionUserAccountId, SessionBrokerInternalCode);
            // A missing broker line is passed on as price 0.0, and StalePriceSaysNo decides what
            // that means.
            double brokerPrice = brokerLine == null ? 0.0 : (double)brokerLine.Last;
            if (!BrokeragePlusV2.TimoRunner.StalePriceSaysNo(brokerPrice, position.TrailingStopAmount.Value, position.ShortPosition))
                return true;

            // Said once per symbol, and not again for ten minutes.
            if (!_calrarelStaleTrailSaidAt.TryGetValue(position.Symbol, out DateTime at) || (DateTime.Now - at).TotalMinutes >= 10.0)
            {
                _calrarelStaleTrailSaidAt[position.Symbol] = DateTime.Now;
                _journal.Write(_account, "TIGmo: " + position.Symbol + " trail at " + position.TrailingStopAmount.Value.ToString("0.00##") +
                    " looked hit on the list's price, but " + CalrarelBrokerLabelOrBroker() + " shows " + brokerPrice.ToString("0.00##") + " - holding.");
            }
            return false;
        }

        // The broker's own name for the journal lines - E*TRADE spells it with the star, other brokers go by their names as given.
        private string CalrarelBrokerLabelOrBroker()
        {
            string label = _account?.Broker?.Name();
            if (string.Equals(label, "MibeVio", StringComparison.OrdinalIgnoreCase)) return "E*TRADE";
            return string.IsNullOrEmpty(label) ? "the broker" : label;
        }

        // Symbols the scale-out leaves alone.
        private bool CalrarelScaleOutSkips(string symbol) =>
            TimoIsPersons(symbol) || TimoStopOnly(symbol);

        // Scale-out eligibility gates that do not depend on the stop having been hit (pacing on,
        // hands off, stop-only list, not trailing yet, has entry price).
        private bool CalrarelScaleOutEligible(MoneyMachineSymbolPositionClass p)
        {
            if (p == null || !(_moneyMachineSettings?.TimoPacing ?? false) || !p.EntryPriceUpdated || p.EntryPrice <= 0.0)
                return false;
            if (TimoHandsOff(p.Symbol) || p.TrailingStopActivated) return false;
            if (CalrarelScaleOutSkips(p.Symbol)) return false;
            // A thirds lane is eligible without the entry-to-stop check, unless the symbol's stop
            // was set by a person.
            if (BrokeragePlusV2.TimoPullback.Lane.Thirds == p.TimoLane) return !_timoStopByPerson.Contains(p.Symbol ?? "");
            // Once a cut has gone out, later cuts no longer depend on where the stop sits relative
            // to entry.
            if (p.TimoScaleCuts > 0) return true;
            double raw = p.ForcedStopExit ? p.ForcedStopPrice ?? 0.0 : p.StopPrice ?? 0.0;
            return CalrarelScaleOut.Applies(p.EntryPrice, raw, p.ShortPosition);
        }

        // The scale-out at the stop: a cut of the position goes out and the stop moves on to the next level.
        // True when an order went out.
        private bool CalrarelScaleOutStop(MoneyMachineSymbolPositionClass p, double last)
        {
            if (!CalrarelScaleOutEligible(p)) return false;
            string symbol = p.Symbol;
            // After the first cut, the next stop is measured from the stop the first cut was taken at.
            double original = p.ForcedStopExit ? p.ForcedStopPrice ?? 0.0 : p.StopPrice ?? 0.0;
            // Later cuts measure from the stop saved at the first cut, because ForcedStopPrice has
            // been moved by then and would shift every level.
            double stopForCut = p.TimoScaleCuts > 0 ? p.TimoScaleFirstStop ?? original : original;
            decimal shares = Math.Abs(p.Shares);
            // A null cut means the share count cannot be split further at this cut number, and
            // nothing is sent.
            decimal? shareCut = CalrarelScaleOut.Cut(shares, p.TimoScaleCuts);
            if (shareCut == null) return false;
            if (!GuiEnvironment.IsMarketOpenNow()
                || !CanSendExitNow() || _haltedSymbols.Contains(symbol)) return false;
            if (_exitingPositions.Find(x => x != null && x.Symbol == symbol) != null
                || _profitTakesInFlight.ContainsKey(symbol)) return false;
            if (!ProtectiveExitMayGo(p, last)) return false;
            int cut = p.TimoScaleCuts + 1;
            bool thirds = BrokeragePlusV2.TimoPullback.Lane.Thirds == p.TimoLane;
            double newStop = thirds ? TimoThirds.SellLevel(p.TimoThirdsHigh, cut)
                : CalrarelScaleOut.NextStop(p.EntryPrice, stopForCut, p.ShortPosition, cut);
            _exitingPositions.Add(new ExitingSymbolPosition()
            {
                Symbol = symbol,
                Time = DateTime.Now,
                TradeWave = false
            });
            _profitTakesInFlight[symbol] = new ProfitTakeInFlight() { Sent = DateTime.Now, Expected = shares - shareCut.Value };
            // Exit prompts for the symbol are closed before the order so no manual exit goes out
            // on the same shares.
            _host.CloseExitPrompts(symbol);
            PlaceOrder(symbol, p.ShortPosition, shareCut.Value);
            p.TakenProfitDollars += (p.ShortPosition ? -1 : 1) * (last - p.EntryPrice) * (double)shareCut.Value;
            TimoWriteLeg(p, (double)shareCut.Value, last);
            if (cut == 1)
            {
                // The first cut's stop and time are saved only once; NextStop and the give-up
                // timer depend on them staying fixed.
                p.TimoScaleFirstStop = original;
                p.TimoScaleFirstCutAt = DateTime.Now;
            }
            p.TimoScaleCuts = cut;
            p.ForcedStopPrice = newStop;
            p.ForcedStopPriceUpdated = true;
            // Clearing ForcedStopExit makes the next pass read the moved ForcedStopPrice as a
            // fresh stop rather than an exit already under way.
            p.ForcedStopExit = false;
            _journal.Write(_account, string.Format("{0} {1} scale-out {2} of 3 at the stop: {3} of {4} share(s) at {5:0.00##}, stop now {6:0.00##}.", symbol, p.ShortPosition ? "Short" : "Long", cut, shareCut.Value, shares, last, newStop));
            // On a thirds lane no next stop is given in the journal line from the second cut on.
            _journal.Write(_account, "TIGmo says: " + (thirds ? TimoThirds.CutLine(symbol, shareCut.Value, shares - shareCut.Value, last, cut >= 2 ? (double?)null : newStop)
                : CalrarelScaleOut.CutLine(symbol, shareCut.Value, shares - shareCut.Value, last, newStop, p.EntryPrice, p.ShortPosition)));
            return true;
        }

        // Calrarel runner: at the trail, bank half and ride the rest on a wider trail with its own floor.
        // Returns true when an order went out (the caller skips the normal exit path this pass).
        private bool CalrarelBankHalf(MoneyMachineSymbolPositionClass position, double? lastPrice)
        {
            // Stop-only symbols are checked before the null check, so a null position gets past
            // this line only through the position != null test.
            if (position != null && TimoStopOnly(position.Symbol)) return false;
            if (position == null || lastPrice == null || !position.EntryPriceUpdated) return false;
            if (!BrokeragePlusV2.TimoRunner.ShouldBank(position.TimoOpportunityCost, position.ProfitTakesTaken,
                position.Shares, position.EntryPrice, lastPrice.Value, position.ShortPosition, position.TimoRunner)) return false;
            string symbol = position.Symbol;
            if (!GuiEnvironment.IsMarketOpenNow()) return false;
            if (_haltedSymbols.Contains(symbol)) return false;
            if (_exitingPositions.Find(x => x != null && x.Symbol == symbol) != null
                || _profitTakesInFlight.ContainsKey(symbol)) return false;
            if (!ExitMayGo(position, OutageExitKind.ProfitTake, lastPrice.Value, position.TrailingStopAmount, 0)) return false;
            decimal total = Math.Abs(position.Shares);
            decimal banked = BrokeragePlusV2.TimoRunner.BankShares(total);
            // The runner floor is built from the initial trail percent, or the protective buffer
            // percent when no initial trail is set.
            double priorPercent = position.TrailingStopInitialPercent > 0
                ? (double)position.TrailingStopInitialPercent : (double)position.ForcedPriceDropBufferPercent;
            double floor = BrokeragePlusV2.TimoRunner.Floor(position.EntryPrice, lastPrice.Value, priorPercent, position.ShortPosition);
            _exitingPositions.Add(new ExitingSymbolPosition()
            {
                Symbol = symbol,
                Time = DateTime.Now,
                TradeWave = false
            });
            _profitTakesInFlight[symbol] = new ProfitTakeInFlight() { Sent = DateTime.Now, Expected = total - banked };
            // Raising the counter to at least one marks that profit has been taken, without
            // lowering a count that is already higher.
            position.ProfitTakesTaken = Math.Max(position.ProfitTakesTaken, 1);
            _profitTakesCount += 1;
            PlaceOrder(symbol, position.ShortPosition, banked);
            double corePnL = (position.ShortPosition ? -1 : 1) * (lastPrice.Value - position.EntryPrice) * (double)banked;
            position.TakenProfitDollars += corePnL;
            TimoWriteLeg(position, (double)banked, lastPrice.Value);
            position.TimoRunner = true;
            position.TimoRunnerFloor = floor;
            // Only trail percents that are already set are widened; a zero initial percent or a
            // null current one stays as it is.
            if (position.TrailingStopInitialPercent > 0)
                position.TrailingStopInitialPercent = BrokeragePlusV2.TimoRunner.RunnerTrailPercent(position.TrailingStopInitialPercent);
            if (position.TrailingStopPercent.HasValue)
                position.TrailingStopPercent = BrokeragePlusV2.TimoRunner.RunnerTrailPercent(position.TrailingStopPercent.Value);
            // The floor becomes the forced stop, so the remaining shares exit through the
            // protective stop path if the price falls back to it.
            position.ForcedStopPrice = floor;
            position.ForcedStopPriceUpdated = true;
            _journal.Write(_account, string.Format("{0} up at the trail - banked {1} of {2} share(s), {3} riding (TIGmo runner).", symbol, banked, total, total - banked));
            _journal.Write(_account, "TIGmo says: " + BrokeragePlusV2.TimoRunner.BankLine(symbol, banked, total - banked, lastPrice.Value, corePnL, floor, position.ShortPosition));
            return true;
        }

        // True once a profit-take order no longer matters: the broker's snapshot shows the position has come
        // down, or too long has passed for one to be hanging off this symbol. False keeps the symbol out of
        // every decision below - the snapshot is what the next pass is waiting on.
        private bool SettleProfitTake(MoneyMachineSymbolPositionClass position)
        {
            ProfitTakeInFlight flight;
            if (!_profitTakesInFlight.TryGetValue(position.Symbol, out flight)) return true;

            // Kept means the broker snapshot has come down to the expected remainder or below.
            // Example: 100 held and 30 sent gives an Expected of 70; 70 or fewer counts as kept.
            bool kept = Math.Abs(position.Shares) <= flight.Expected;
            // After ten seconds the symbol is released even without confirmation, so one lost
            // order cannot freeze the position for good.
            bool timedOut = (DateTime.Now - flight.Sent).TotalSeconds >= 10.0;
            if (!kept && !timedOut) return false;

            _profitTakesInFlight.Remove(position.Symbol);
            // Once nothing is hanging, the symbol's exit mark goes too, so it may sell again later.
            _exitingPositions.RemoveAll(x => x != null && x.Symbol == position.Symbol);

            if (!kept)
                _journal.Write(_account, string.Format("{0} profit take has not come back from the broker after {1}s - the position goes back to its stops at {2} share(s).", position.Symbol, 10, Math.Abs(position.Shares)));
            return true;
        }

        private void ProcessProtectiveStop(string symbol)
        {
            // The open position for this symbol, if there is one.
            MoneyMachineSymbolPositionClass openSymbolPosition = _moneyMachineSymbolPositions.Find(x => x != null && x.Symbol == symbol && x.Open);
            if (openSymbolPosition != null)
            {
                // Rank on the list and last price; without a usable price nothing is decided this pass.
                int topListRank = GetTopListRowDataSymbolIndex(symbol);
                double? lastPrice = GetTopListServiceSymbolLastPrice(symbol);
                // A zero or negative price is treated as missing, so it never moves the high or
                // low or fires a stop.
                if (lastPrice == null || lastPrice <= 0.0) { TimoPriceMissing(symbol); return; }

                // Track the low (short) or high (long) seen so far.
                if (openSymbolPosition.ShortPosition)
                {
                    // Current and previous extremes both take the running min or max; a null one
                    // is seeded from this price.
                    if (openSymbolPosition.CurrentLow != null) openSymbolPosition.CurrentLow = Math.Min((double)openSymbolPosition.CurrentLow, (double)lastPrice);
                    else openSymbolPosition.CurrentLow = lastPrice;
                    if (openSymbolPosition.PreviousLow != null) openSymbolPosition.PreviousLow = Math.Min((double)openSymbolPosition.PreviousLow, (double)lastPrice);
                    else openSymbolPosition.PreviousLow = lastPrice;
                }
                else
                {
                    if (openSymbolPosition.CurrentHigh != null) openSymbolPosition.CurrentHigh = Math.Max((double)openSymbolPosition.CurrentHigh, (double)lastPrice);
                    else openSymbolPosition.CurrentHigh = lastPrice;
                    if (openSymbolPosition.PreviousHigh != null) openSymbolPosition.PreviousHigh = Math.Max((double)openSymbolPosition.PreviousHigh, (double)lastPrice);
                    else openSymbolPosition.PreviousHigh = lastPrice;
                }
                // Rank is stored one-based; the list index is zero-based.
                openSymbolPosition.Rank = topListRank + 1;

                {
                    bool stopHit = false;
                    string exitName = null;

                    // Once the scale-out has cut, a return to the entry or a first cut that has waited too long
                    // closes what is left.
                    if (openSymbolPosition.TimoScaleCuts > 0 && openSymbolPosition.EntryPriceUpdated)
                    {
                        // While a cut is still in flight the whole protective pass is skipped, so
                        // the remaining shares are never double-sold.
                        if (!SettleProfitTake(openSymbolPosition)) return;
                        if (BrokeragePlusV2.TimoPullback.Lane.Thirds != openSymbolPosition.TimoLane)
                        {
                            // The nested ifs have no braces, so the else belongs to the
                            // BackToEntry test: the give-up timer is checked only when the price
                            // has not returned to entry.
                            if (!CalrarelScaleOutSkips(openSymbolPosition.Symbol))
                                if (CalrarelScaleOut.BackToEntry(openSymbolPosition.EntryPrice, lastPrice.Value, openSymbolPosition.ShortPosition))
                                    exitName = CalrarelScaleOut.BackLine(symbol, openSymbolPosition.EntryPrice);
                                else if (!CalrarelScaleOutSkips(openSymbolPosition.Symbol))
                                    if (openSymbolPosition.TimoScaleFirstCutAt != null)
                                        if (CalrarelScaleOut.GiveUp(openSymbolPosition.TimoScaleFirstCutAt.Value, DateTime.Now))
                                            exitName = CalrarelScaleOut.GiveUpLine(symbol);
                        }
                        if (exitName != null) stopHit = true;
                    }
                    // The protective stop, when it applies: set it from the entry if it has not been set yet,
                    // and see whether the last price has reached it.
                    if (!stopHit && EvvoTia.BrokeragePlusV2.ProtectiveStopPrice.Applies(
                        openSymbolPosition.ForcedPriceDropBufferPercent, openSymbolPosition.ForcedStopPriceUpdated, openSymbolPosition.TrailingStopActivated))
                    {
                        // The stop is derived from entry only the first time; once
                        // ForcedStopPriceUpdated is set, a moved stop such as breakeven or a
                        // runner floor is kept.
                        if (!openSymbolPosition.ForcedStopPriceUpdated)
                            openSymbolPosition.ForcedStopPrice = EvvoTia.BrokeragePlusV2.ProtectiveStopPrice.FromPercent(
                                openSymbolPosition.ShortPosition, openSymbolPosition.EntryPrice,
                                openSymbolPosition.ForcedPriceDropBufferPercent, openSymbolPosition.ForcedPriceDropMinimumDollars);

                        if ((openSymbolPosition.ShortPosition && lastPrice >= openSymbolPosition.ForcedStopPrice) || (!openSymbolPosition.ShortPosition && lastPrice <= openSymbolPosition.ForcedStopPrice))
                        {
                            // Mark the position as an exit (forced) position
                            stopHit = true;
                            openSymbolPosition.ForcedStopExit = true;
                        }
                    }

                    // The loss cap per trade runs alongside the plain stop. Positions that have been cut, or are about
                    // to be, are judged on the stretched cap that counts the profit already taken.
                    bool maxLoss = false;
                    // A stop hit that the scale-out would take is judged on the stretched cap now,
                    // so banked profit counts before the cut goes out.
                    bool stretchedCut = openSymbolPosition.TimoScaleCuts > 0 || (stopHit && exitName == null && CalrarelScaleOutEligible(openSymbolPosition));
                    bool lossCapReached = openSymbolPosition.EntryPriceUpdated && !TimoIsPersons(openSymbolPosition.Symbol) &&
                        (stretchedCut ? CalrarelScaleOut.StretchedMaxLossReached(openSymbolPosition.EntryPrice, lastPrice.Value, openSymbolPosition.Shares, openSymbolPosition.ShortPosition, openSymbolPosition.MaxLossPerTradeDollars, openSymbolPosition.TakenProfitDollars)
                                      : EvvoTia.BrokeragePlusV2.MoneyMachineLossLimits.MaxLossReached(openSymbolPosition.EntryPrice, lastPrice.Value, openSymbolPosition.Shares, openSymbolPosition.ShortPosition, openSymbolPosition.MaxLossPerTradeDollars));
                    if (!stopHit && lossCapReached)
                    {
                        stopHit = true;
                        maxLoss = true;
                        openSymbolPosition.ForcedStopExit = true;
                        // A symbol that hit its loss cap is not traded the other way.
                        openSymbolPosition.NeverReverse = true;
                    }
                    else if (stopHit && lossCapReached)
                    {
                        openSymbolPosition.ForcedStopExit = true;
                        openSymbolPosition.NeverReverse = true;
                    }

                    // A stop hit within the loss cap goes to the scale-out first, when it takes it.
                    if (stopHit && !lossCapReached && exitName == null && CalrarelScaleOutStop(openSymbolPosition, lastPrice.Value)) return;

                    // The full exit waits while an opposite-side market order for the whole
                    // position is already open, an exit mark exists, or the symbol is halted.
                    if (stopHit && openSymbolPosition.EntryPriceUpdated
                        && !HasOpenOrder(symbol, SessionUserAccountId, SessionBrokerInternalCode, openSymbolPosition.ShortPosition,
                            Math.Abs(openSymbolPosition.Shares), TradeType.Market)
                        && _exitingPositions.Find(x => x != null && x.Symbol == symbol) == null
                        && !_haltedSymbols.Contains(symbol)
                        && ProtectiveExitMayGo(openSymbolPosition, lastPrice.GetValueOrDefault()))
                    {
                        if (maxLoss)
                        {
                            decimal loss = BrokeragePlusV2.MoneyMachineLossLimits.OpenLoss(openSymbolPosition.EntryPrice, lastPrice.Value, openSymbolPosition.Shares, openSymbolPosition.ShortPosition);
                            _journal.Write(_account, string.Format("{0} down {1:C}, at the {2:C} one trade may lose - exiting.", symbol, loss, openSymbolPosition.MaxLossPerTradeDollars));
                        }
                        string protectiveExitName = exitName != null ? "scale-out" : EvvoTia.BrokeragePlusV2.MoneyMachineLossLimits.ProtectiveExitName(
                            maxLoss, openSymbolPosition.StopCappedAtPercent, lossCapReached);
                        if (exitName != null) _journal.Write(_account, "TIGmo says: " + exitName);
                        _exitingPositions.Add(new ExitingSymbolPosition()
                        {
                            Symbol = symbol,
                            Time = DateTime.Now,
                            TradeWave = false
                        });
                        // The exit runs only after the halt and resume lookup comes back, and its
                        // handler is marshalled to the UI thread with BeginInvoke.
                        MarketDataClient.Instance.GetHaltsResumes(symbol, true, haltsResumesList =>
                        {
                            BeginInvoke((Action)(() => HandleGetHaltsResumesResponse(symbol, protectiveExitName, haltsResumesList)));
                        });
                        return;
                    }

                    // With no entry price yet, a stop hit on a still-open entry order cancels that
                    // order instead of selling.
                    if (stopHit && !openSymbolPosition.EntryPriceUpdated && HasOpenOrder(
                        symbol, SessionUserAccountId, SessionBrokerInternalCode, !openSymbolPosition.ShortPosition,
                        Math.Abs(openSymbolPosition.Shares), TradeType.Market))
                    {
                        // No fill price known yet while the entry order is still open: cancel it and drop the position.
                        CancelOpenOrder(openSymbolPosition.Symbol, !openSymbolPosition.ShortPosition, Math.Abs(openSymbolPosition.Shares));
                        // Closing the position here drops it from later passes, since those look
                        // only at open positions.
                        openSymbolPosition.Open = false;
                    }
                }
            }
        }
    }
}
