/*
 * Handles the session's order lifecycle around entries and exits: it times out unfilled entries,
 * sends and cancels orders, exits or releases positions when the session stops, and places
 * reversing entries once an exit has settled. It also records fill prices, adds closed results to
 * the profit totals, and prepares the rows shown in the tree map. Every order goes through _window
 * with _account, and broker state is read through _orders and _positions. The per-symbol state in
 * the position list, the _timo* collections and the entering lists is shared by these methods. For
 * example, CancelStaleEntries and PlacePendingReversals both read the EntryTime and
 * ReversalEntryPending flags that the reversal path sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MoneyMachine;
using EvvoTia.MoneyMachine.Ports;
using CyleNia.Logging;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.TIProData;
using DalneVia.Clients.MarketData;

namespace EvvoTia
{
    #region MoneyMachineSessionClass

    public partial class MoneyMachineSessionClass : TopListRequest.Listener
    {
        // Cancel entry orders that did not fill within their time window and release the symbol.
        private void CancelStaleEntries()
        {
            // Nothing can time out when there is no default window and no symbol is in any of the
            // relief collections, so the scan is skipped.
            if (_moneyMachineSettings.EntryLimitActiveSeconds <= 0 && _timoExtended.Count == 0
                && _timoWideBid.Count == 0 && _timoDiscountRest.IsEmpty)
            {
                return;
            }
            // One clock reading in market time is used for every position in this pass, so the
            // elapsed times and the exit stamps all agree.
            System.DateTime now = CyleNia.TIProGUI.GuiEnvironment.GetNowInMarketTimeZone();
            // The loop runs over a snapshot of the list taken here, so the release steps below
            // never touch the collection being enumerated.
            foreach (MoneyMachineSymbolPositionClass position
                in _moneyMachineSymbolPositions.ToList())
            {
                // The three relief kinds are checked in priority order, extended first, then wide
                // bid, then resting bid, so each position falls into at most one. A null symbol is
                // looked up as "" and simply matches none of them.
                bool extended = position != null && _timoExtended.Contains(position.Symbol ?? "");
                bool wideBid = position != null && !extended && _timoWideBid.Contains(position.Symbol ?? "");
                bool restingBid = position != null && !extended && !wideBid
                    && _timoDiscountRest.ContainsKey(position.Symbol ?? "");
                bool reliefOrder = extended || wideBid || restingBid;
                // Limit-only symbols use ReversalEntryWaitSeconds ahead of any relief window.
                // Otherwise the windows are wide bid 180s, resting bid 300s and extended 600s,
                // with the settings value for all other entries.
                int limit = position != null && TimoLimitOnly(position.Symbol) ? ReversalEntryWaitSeconds
                    : wideBid ? 180
                    : restingBid ? 300 : extended ? 600 : _moneyMachineSettings.EntryLimitActiveSeconds;
                // A limit of zero or less turns the timeout off. Positions that are closed,
                // already filled (EntryPriceUpdated), or waiting on a reversal are not entries
                // that can go stale.
                if (limit <= 0 || position == null || !position.Open
                    || position.EntryPriceUpdated || position.ReversalEntryPending)
                {
                    continue;
                }
                // Without a recorded entry time there is nothing to measure elapsed time from.
                if (position.EntryTime == default(System.DateTime))
                {
                    continue;
                }
                // Worked example: a resting bid entered at 10:00:00 and checked at 10:05:10 gives
                // 310s, which is at least 300, so it is canceled.
                double elapsedSeconds = (now - position.EntryTime).TotalSeconds;
                if (elapsedSeconds < limit)
                {
                    // While the entry is still inside its window, the only check is whether the
                    // broker ever saw the order.
                    SayIfEntryNeverReachedTheBroker(position, elapsedSeconds);
                    continue;
                }

                bool buy = !position.ShortPosition;
                decimal shares = System.Math.Abs(position.Shares);
                // A working order counts only if its side and size match the entry, as either a
                // limit or a market order.
                bool orderOpen = _orders != null
                    && (_orders.HasOpenOrder(position.Symbol, SessionAccount, buy, shares, TradeType.Limit)
                        || _orders.HasOpenOrder(position.Symbol, SessionAccount, buy, shares, TradeType.Market));
                bool cancelUnanswered = false;
                System.DateTime sentAt;
                // When no order is working and the broker holds no shares, control falls through
                // to release the symbol without sending a cancel.
                if (!orderOpen)
                {
                    // No working order, but the broker holds shares: the entry filled after all.
                    Position brokerPosition = _positions?.Find(position.Symbol, SessionAccount);
                    if (brokerPosition != null && brokerPosition.Shares != decimal.Zero)
                    {
                        // The entry did fill. Any cancel timestamp is dropped so a later entry on
                        // this symbol does not mistake it for its own.
                        _timoCancelSentAt.TryRemove(position.Symbol, out sentAt);
                        continue;
                    }
                }
                else if (_window != null && _account != null)
                {
                    bool partFilled = _orders.HasPartFilledOrder(position.Symbol, SessionAccount, buy);
                    // When the order is part filled, or pacing is on, the symbol is released only
                    // after the broker has answered the cancel, instead of right after sending it.
                    bool waitForAnswer = partFilled || (_moneyMachineSettings?.TimoPacing ?? false);
                    // A new cancel is sent when there is no need to wait, when no cancel has been
                    // recorded, or when the recorded one predates this entry and so belongs to an
                    // earlier one.
                    if (!waitForAnswer || !_timoCancelSentAt.TryGetValue(position.Symbol, out sentAt)
                        || sentAt < position.EntryTime)
                    {
                        // Relief orders are canceled as limit orders, and every other entry as the
                        // configured entry order type.
                        _window.Cancel(position.Symbol, _account, reliefOrder ? TradeType.Limit : EntryTradeType, buy, shares);
                        if (waitForAnswer)
                        {
                            // The send time is stored, and the position is left open until a later
                            // pass sees the order gone or the wait run out.
                            _timoCancelSentAt[position.Symbol] = now;
                            continue;
                        }
                    }
                    else
                    {
                        // A part-filled order is never given up on here. The loop keeps waiting
                        // for the broker to finish the cancel.
                        if (partFilled)
                        {
                            continue;
                        }
                        // The wait for an answer lasts TimoCancelWaitSeconds, measured from the
                        // recorded send time.
                        if ((now - sentAt).TotalSeconds < TimoCancelWaitSeconds)
                        {
                            continue;
                        }
                        // The wait has run out, so the seat is released anyway and the journal
                        // warns that the order may still be live.
                        cancelUnanswered = true;
                    }
                }

                // Release: the cancel bookkeeping is cleared, the position is closed with the exit
                // time set to now, and the symbol is taken off every entering list.
                _timoCancelSentAt.TryRemove(position.Symbol, out sentAt);
                position.Open = false;
                position.ExitTime = now;

                _enteringSymbolPositions.RemoveAll(x => x == position.Symbol);
                _enteringTradeWavePositions.RemoveAll(x => x != null && x.Symbol == position.Symbol);
                _entryNotSeen.Remove(position.Symbol);
                // The resting bid price is dropped only for resting-bid entries, which lets a new
                // bargain bid be set for the symbol.
                if (restingBid)
                {
                    decimal _bid;
                    _timoDiscountRest.TryRemove(position.Symbol, out _bid);
                }
                // The journal message depends on why the entry was released. The minute figure is
                // limit / 60 in integer math, so 300 gives 5.
                if (cancelUnanswered)
                {
                    _journal.Write(_account, string.Format("{0}: no answer to my cancel in {1}s - letting the seat go. Check {2} at the broker: the order may still be working.", position.Symbol, TimoCancelWaitSeconds, position.Symbol));
                }
                else if (restingBid)
                {
                    _journal.Write(_account, string.Format("{0} didn't dip to my bargain bid in {1} minutes - bid canceled; I'll set another while it stays strong.", position.Symbol, limit / 60));
                }
                else if (reliefOrder)
                {
                    _journal.Write(_account, string.Format("TIGmo says: {0} didn't come to me in {1} minutes - order canceled. If it's still on my list I'll rest another one the same way.", position.Symbol, limit / 60));
                }
                else
                {
                    _journal.Write(_account, string.Format("{0} entry did not fill within {1}s - order cancelled, symbol released.", position.Symbol, _moneyMachineSettings.EntryLimitActiveSeconds));
                }
                // Only ordinary entries count as failed entries. Relief orders are expected to be
                // reset again and are not penalised, and only ordinary short entries are reported
                // as unfilled shorts.
                if (!reliefOrder)
                {
                    RecordFailedEntry(position.Symbol);
                }
                if (!reliefOrder && position.ShortPosition)
                {
                    TimoShortDidNotFill(position.Symbol, false, false);
                }
            }
        }

        // An exit can be sent during market hours, or outside them only as a limit order allowed outside regular hours.
        private bool CanSendExitNow()
        {
            // Inside market hours any exit order can fill. Outside them, only a limit order
            // flagged for outside regular hours can.
            if (CyleNia.TIProGUI.GuiEnvironment.IsMarketOpenNow())
            {
                return true;
            }
            MoneyMachineEntryOptions options = EntryOptions();
            // Null entry options mean the exit has to wait for the open.
            return options != null && options.Limit && options.OutsideRth;
        }

        // Tell the user once per symbol that an exit has to wait for the open.
        private void NoteExitWaitsForOpen(MoneyMachineSymbolPositionClass position, string exitName)
        {
            // The set is also cleared in PlaceOrder, so access is locked. Add returns false when
            // the symbol is already noted, which limits the message to once per symbol until an
            // order is placed.
            lock (_exitWaitingForOpen)
            {
                if (!_exitWaitingForOpen.Add(position.Symbol))
                {
                    return;
                }
            }
            _journal.Write(_account, position.Symbol + ": " + exitName + " exit signalled outside market hours, where a market order cannot fill. The position stays open and managed, and exits at the open. Turn on limit entries and pre/post market to exit in extended hours.");
        }

        private void PlaceOrder(string symbol, bool buy, decimal shares)
        {
            // Sending an order clears the wait note, so a later exit that has to wait for the open
            // is journaled again.
            lock (_exitWaitingForOpen) { _exitWaitingForOpen.Remove(symbol); }
            if (_window != null && _account != null)
            {
                // The guard for this symbol and side is turned off before the order goes out.
                TimoGuardOffFor(symbol, buy);
                MoneyMachineEntryOptions orderOptions = EntryOptions();
                if (orderOptions != null)
                {
                    // A discount offset is a distance below the last price, so it is always made negative here.
                    orderOptions.Offset = -System.Math.Abs(orderOptions.Offset);
                    orderOptions.ActiveSeconds = 0;
                    // Smart options become a plain market order (null options) during market
                    // hours. Outside them they become a limit 1 percent below the price.
                    if (orderOptions.Smart)
                    {
                        orderOptions.Smart = false;
                        if (CyleNia.TIProGUI.GuiEnvironment.IsMarketOpenNow())
                        {
                            orderOptions = null;
                        }
                        else
                        {
                            orderOptions.OffsetIsPercent = true;
                            orderOptions.Offset = -1m;
                        }
                    }
                    MoneyMachineSymbolPositionClass tempPos =
                        _moneyMachineSymbolPositions.Find(x => x != null && x.Symbol == symbol);
                    // The limit is priced from the symbol's last known price, and only when that
                    // price is positive.
                    if (orderOptions != null && tempPos != null && tempPos.LastPrice > 0)
                    {
                        orderOptions.LastPrice = (decimal)tempPos.LastPrice;
                    }
                }
                double quotePrice = _moneyMachineSymbolPositions.Find(x => x != null && x.Symbol == symbol)?.LastPrice ?? 0;
                if (CalrarelLiveMarketOnly)
                {
                    // In this mode, quotes between 0 and 1, or symbols already marked limit-only,
                    // get a fresh limit with a -5 percent offset. These options replace any built
                    // above.
                    if ((quotePrice > 0d && quotePrice < 1d) || TimoLimitOnly(symbol))
                    {
                        orderOptions = new MoneyMachineEntryOptions
                        {
                            Limit = true,
                            Smart = false,
                            OffsetIsPercent = true,
                            Offset = -5m,
                            ActiveSeconds = 0,
                            OutsideRth = _moneyMachineSettings?.FillPrePostMarket ?? false,
                            LastPrice = quotePrice > 0d ? (decimal)quotePrice : 0m
                        };
                        // Marking the symbol limit-only makes CancelStaleEntries time its entries
                        // with ReversalEntryWaitSeconds.
                        lock (_timoLimitOnly) { _timoLimitOnly.Add(symbol); }
                    }
                }
                // The type passed is always Market. Any limit behaviour comes only from
                // orderOptions.
                _window.Submit(symbol, _account, TradeType.Market, buy, shares, orderOptions);
            }
        }

        // Cancel a matching open order at the broker.
        private void CancelOpenOrder(string symbol, bool buy, decimal shares)
        {
            if (_window != null && _account != null)
            {
                // The cancel is matched on symbol, account, side, size and the market order type.
                _window.Cancel(symbol, _account, TradeType.Market, buy, shares);
            }
        }

        // Collect the symbols whose broker position is flat.
        private void CreateZeroSymbolPositionsList()
        {
            // The list is rebuilt from scratch on each call, so symbols that are no longer flat
            // drop out. _positions must be set before this runs.
            _zeroSymbolPositions.Clear();
            foreach (Position p
                in _positions.Flat(SessionAccount))
            {
                _zeroSymbolPositions.Add(p.Symbol);
            }
        }

        private Position GetPosition(string symbol, int userAccountId, string brokerInternalCode)
        {
            // The user account id and the broker code are combined into the AccountKey the
            // position store is keyed by.
            return _positions.Find(symbol, new AccountKey(userAccountId, brokerInternalCode));
        }

        private bool HasOpenOrder(string symbol, int userAccountId, string brokerInternalCode, decimal shares, TradeType tradeType)
        {
            // This overload matches without regard to side.
            return _orders.HasOpenOrder(symbol, new AccountKey(userAccountId, brokerInternalCode), shares, tradeType);
        }

        private bool HasOpenOrder(string symbol, int userAccountId, string brokerInternalCode, bool buy, decimal shares, TradeType tradeType)
        {
            // This overload also requires the order side to match.
            return _orders.HasOpenOrder(symbol, new AccountKey(userAccountId, brokerInternalCode), buy, shares, tradeType);
        }

        // Add the manually added rows and the rows of open positions that are missing from the list.
        private List<CyleNia.MiscSupport.RowData> MergeAddedSymbolPositionRows(List<CyleNia.MiscSupport.RowData> rows)
        {
            // Make sure we update the right symbols if the tree map gets its data from the sorted rows.
            List<CyleNia.MiscSupport.RowData> newRows = rows;

            if (_mainRows != null)
            {
                // All rows that are manually added from the main subwindow.
                foreach (CyleNia.MiscSupport.RowData row in _mainRows)
                {
                    // A row counts as manually added only when its "added_extra" value prints as
                    // "true". It is added as a clone, and only if no row with the same symbol is
                    // already there.
                    if (row.Data.ContainsKey("added_extra") && row.Data["added_extra"].ToString() == "true")
                    {
                        if (newRows.Find(x => CyleNia.TIProData.CommonAlertFields.GetSymbol(x, "") == CyleNia.TIProData.CommonAlertFields.GetSymbol(row, "")) == null)
                        {
                            newRows.Add(row.Clone());
                        }
                    }
                }

                // All symbols with an open position or is bought during trading.
                foreach (MoneyMachineSymbolPositionClass openSymbolPosition in _moneyMachineSymbolPositions.FindAll(x => x != null && x.Open))
                {
                    // Don't add it if we already added the rows from the manually added rows.
                    if (newRows.Find(x => CyleNia.TIProData.CommonAlertFields.GetSymbol(x, "") == openSymbolPosition.Symbol) == null)
                    {
                        // Add the symbol if it isn't in the rows.
                        CyleNia.MiscSupport.RowData tempRow = _mainRows.Find(x => CyleNia.TIProData.CommonAlertFields.GetSymbol(x, "") == openSymbolPosition.Symbol);
                        if (tempRow != null)
                        {
                            newRows.Add(tempRow.Clone());
                        }
                    }
                }
            }

            return newRows;
        }

        // Sort all rows the same way as mCells.
        private List<CyleNia.MiscSupport.RowData> SortRows(List<CyleNia.MiscSupport.RowData> rows, CyleNia.TIProData.ColumnInfo sortColumnInfo, bool descending)
        {
            // !!!! The int values received from the CyleNia Pro window show a string so we need to sort that way instead.
            if (sortColumnInfo.Format == "" || sortColumnInfo.Format == "symbolplus")
            {
                // Text columns are compared as strings. In descending order a missing column
                // becomes "", the smallest string, so those rows go to the end.
                if (descending == true)
                {
                    return rows.OrderByDescending(x => x.Data.ContainsKey(sortColumnInfo.WireName) ? x.GetAsString(sortColumnInfo.WireName, "") : "").ToList();
                }
                else
                {
                    // In ascending order a missing column gets LAST_STRING in place of "".
                    return rows.OrderBy(x => x.Data.ContainsKey(sortColumnInfo.WireName) ? x.GetAsString(sortColumnInfo.WireName, "") : LAST_STRING).ToList();
                }
            }
            else
            {
                if (descending == true)
                {
                    // Numeric columns that are missing or cannot be parsed get -infinity when
                    // descending and +infinity when ascending, so in both directions they sort
                    // last. Example, ascending "3", "x", "1" sorts as 1, 3, x.
                    return rows.OrderByDescending(x => x.Data.ContainsKey(sortColumnInfo.WireName) ? ParseRowElementValue(x.Data[sortColumnInfo.WireName].ToString(), Double.NegativeInfinity) : Double.NegativeInfinity).ToList();
                }
                else
                {
                    return rows.OrderBy(x => x.Data.ContainsKey(sortColumnInfo.WireName) ? ParseRowElementValue(x.Data[sortColumnInfo.WireName].ToString(), Double.PositiveInfinity) : Double.PositiveInfinity).ToList();
                }
            }
        }

        // Try to parse the float value from the TI window list
        private double ParseRowElementValue(string source, double def)
        {
            double result;
            // The server number format parser is used. When it fails, the caller's fallback is
            // returned.
            if (CyleNia.MiscSupport.ServerFormats.TryParse(source, out result))
            {
                return result;
            }
            else
            {
                return def;
            }
        }

        // Exit filled positions and cancel unfilled entries that are marked to exit when the session stops.
        private void ExitAllOpenPositions()
        {
            // Nothing is exited or closed unless auto trading is running and the market is open.
            // Outside these conditions this call leaves every position as it is.
            if (_autoTradingRunning && CyleNia.TIProGUI.GuiEnvironment.IsMarketOpenNow())
            {
                List<MoneyMachineSymbolPositionClass> openPositions = _moneyMachineSymbolPositions.FindAll(x => x != null && x.Open);
                // With the broker down, the orders sent below cannot be relied on, so filled
                // positions marked to exit are listed in the journal for manual handling.
                if (!SessionBrokerUp())
                {
                    List<string> notExited = openPositions
                        .Where(x => x.ExitPositionOnStop && x.EntryPriceUpdated)
                        .Select(x => x.Symbol)
                        .ToList();
                    if (notExited.Count > 0)
                    {
                        _journal.Write(_account, "Session stopped while " + _account.Broker.Name() + " is not connected - NOT exited: " + string.Join(", ", notExited) + ". Nothing is managing these now; exit them by hand when it is back.");
                    }
                }
                foreach (MoneyMachineSymbolPositionClass position in openPositions)
                {
                    if (position.ExitPositionOnStop)
                    {
                        // A filled position is closed with an opposite order. ShortPosition is
                        // passed as the buy flag, so shorts are bought back and longs are sold.
                        if (position.EntryPriceUpdated)
                        {
                            _journal.Write(_account, String.Format("{0} {1} market position exited with {2} share(s).", position.Symbol, !position.ShortPosition ? "Long" : "Short", position.Shares));
                            PlaceOrder(position.Symbol, position.ShortPosition, System.Math.Abs(position.Shares));
                        }
                        else
                        {
                            // An unfilled entry is canceled on its own entry side instead of being
                            // offset.
                            CancelOpenOrder(position.Symbol, !position.ShortPosition, System.Math.Abs(position.Shares));
                            if (position.ProtectiveStopReversedCount > 0 || position.TrailingStopReversedCount > 0)
                            {
                                CancelOpenOrder(position.Symbol, !position.ShortPosition, System.Math.Abs(position.Shares));
                            }
                        }
                    }
                    // Every open position is marked closed, whether or not it was marked to exit
                    // on stop.
                    position.Open = false;
                }
            }
        }

        // Forget a trading halt once the symbol resumes.
        private void OnHaltResume(HaltStatusUpdate haltStatusUpdate)
        {
            // Only the exact status string "Resume" clears the halt.
            if (haltStatusUpdate.HaltStatus == "Resume")
            {
                _haltedSymbols.Remove(haltStatusUpdate.Symbol);
            }
        }

        // Place the reversing entry for each open position waiting on a reversal, once its exit has settled.
        private void PlacePendingReversals()
        {
            foreach (MoneyMachineSymbolPositionClass position in _moneyMachineSymbolPositions.ToList())
            {
                if (position == null || !position.Open || !position.ReversalEntryPending)
                {
                    continue;
                }
                // The shares the broker still holds, with zero when it has no position, are what
                // show whether the exit has settled.
                Position p = GetPosition(position.Symbol, SessionUserAccountId, SessionBrokerInternalCode);
                decimal shares = p == null ? decimal.Zero : p.Shares;
                double waited = (CyleNia.TIProGUI.GuiEnvironment.GetNowInMarketTimeZone() - position.ReversalEntryPendingSince).TotalSeconds;
                // The decision comes from the held shares, the seconds since the reversal was
                // requested, market hours, the wait limit and broker status. Each give-up case
                // clears the pending flag, records the give-up and closes the position.
                switch (MoneyMachineOrders.JudgePendingReversal(shares, waited,
                    CyleNia.TIProGUI.GuiEnvironment.IsMarketOpenNow(), ReversalEntryWaitSeconds,
                    SessionBrokerUp()))
                {
                    case MoneyMachineOrders.PendingReversal.Wait:
                        continue; // exit not booked to the broker yet; keep waiting
                    case MoneyMachineOrders.PendingReversal.GiveUpMarketClosed:
                        position.ReversalEntryPending = false;
                        ReversalReset.MarkGiveUp(position);
                        position.Open = false;
                        _journal.Write(_account, position.Symbol + " not reversed: the market closed before the exit settled.");
                        continue;
                    case MoneyMachineOrders.PendingReversal.GiveUpNotSettled:
                        position.ReversalEntryPending = false;
                        ReversalReset.MarkGiveUp(position);
                        position.Open = false;
                        _journal.Write(_account, position.Symbol + " not reversed: the exit had not settled after " + string.Format("{0}s ({1} share(s) still held), so it is left as an ordinary stop.", ReversalEntryWaitSeconds, shares) + (SessionBrokerUp() ? "" : " The broker was down."));
                        continue;
                    case MoneyMachineOrders.PendingReversal.GiveUpTooLate:
                        position.ReversalEntryPending = false;
                        ReversalReset.MarkGiveUp(position);
                        position.Open = false;
                        _journal.Write(_account, string.Format("{0} not reversed: the exit settled, but {1:0}s after the ", position.Symbol, waited) + "stop - too late to enter at a price anyone chose." + (SessionBrokerUp() ? "" : " The broker was down."));
                        continue;
                }
                // Reaching here means the judgement allows the reversal. The order side follows
                // the position's ShortPosition flag: it buys when the position is not short.
                position.ReversalEntryPending = false;
                // Restarting EntryTime makes CancelStaleEntries time this order as a fresh entry.
                position.EntryTime = CyleNia.TIProGUI.GuiEnvironment.GetNowInMarketTimeZone(); // entry timer measures from the reversing entry, not from the old open
                _journal.Write(_account, position.Symbol + " exit settled - reversing now with " + String.Format("{0} share(s).", System.Math.Abs(position.Shares)));
                PlaceOrder(position.Symbol, !position.ShortPosition, System.Math.Abs(position.Shares));
            }
        }

        // Record the fill price of an open entry for this session's account.
        public void UpdateOpenPositionEntryPrice(string symbol, int userAccountId, string brokerInternalCode, decimal lastPrice)
        {
            // Fills for any other account or broker are ignored.
            if (userAccountId == SessionUserAccountId && brokerInternalCode == SessionBrokerInternalCode)
            {
                // Only an open position still waiting for its entry price takes the fill, so a
                // second fill report for the same symbol finds nothing.
                MoneyMachineSymbolPositionClass position = _moneyMachineSymbolPositions.Find(x => x != null && x.Symbol == symbol && x.Open && !x.EntryPriceUpdated);
                if (position != null)
                {
                    position.EntryPrice = (double)lastPrice;
                    position.EntryPriceUpdated = true;
                    position.EntryFilledTime = CyleNia.TIProGUI.GuiEnvironment.GetNowInMarketTimeZone();
                    TimoRecordFill(position);
                    ClearFailedEntries(symbol);
                    _journal.Write(_account, string.Format("{0} entry price updated to {1}", symbol, lastPrice));
                    bool bargainHit;
                    decimal restingBid;
                    // The non-short-circuit | makes both removals run, so the bargain flag and the
                    // resting bid are both cleared even when the first succeeds.
                    bool bargainHunting = _timoBargainHit.TryRemove(symbol, out bargainHit) | _timoDiscountRest.TryRemove(symbol, out restingBid);
                    _journal.Write(_account, symbol + " filled: " + (position.ShortPosition ? "Short" : "Long") + " " + string.Format("{0:0} share(s) at {1:0.00##}.", System.Math.Abs(position.Shares), lastPrice) + (bargainHunting ? " Bargain hunting." : ""));
                    // Positions from a strategy named with the "One stock: " prefix return after
                    // their own message, so the feed message below is skipped for them.
                    if ((position.StrategyName ?? "").StartsWith("One stock: ", StringComparison.OrdinalIgnoreCase))
                    {
                        _journal.Write(_account, "TIGmo says: " + (TimoPerson.Name ?? "OK") + ", we're now in " + symbol + " from your Auto Chart Trade - I'm now in control of the risk.");
                        return;
                    }
                    if (TimoFeed.IsFed(position.StrategyName))
                    {
                        _journal.Write(_account, "TIGmo says: " + TimoFeed.FromLine(symbol, TimoFeed.TitleOf(position.StrategyName)));
                    }
                }
            }
        }

        // Record the exit price of the most recently closed position and add its result to the profit totals.
        public void UpdateClosedPositionExitPrice(string symbol, int userAccountId, string brokerInternalCode, decimal lastPrice)
        {
            if (userAccountId == SessionUserAccountId && brokerInternalCode == SessionBrokerInternalCode)
            {
                // The most recently closed, filled position without an exit price takes this fill.
                // A null ExitTime sorts as the earliest, so it is chosen last.
                MoneyMachineSymbolPositionClass position = _moneyMachineSymbolPositions.ToList()
                    .Where(x => x != null && x.Symbol == symbol && !x.Open && !x.ExitPriceUpdated && x.EntryPriceUpdated)
                    .OrderByDescending(x => x.ExitTime ?? System.DateTime.MinValue)
                    .FirstOrDefault();
                if (position != null)
                {
                    double fillPrice = (double)lastPrice;
                    // When ExitPrice already holds a level, exitMove is the difference between the
                    // fill and that level. For example, a level of 10.00 and a fill of 9.95 give
                    // -0.05.
                    double exitMove = position.ExitPrice.HasValue ? fillPrice - position.ExitPrice.Value : fillPrice;
                    position.ExitPrice = fillPrice;
                    position.ExitPriceUpdated = true;
                    _journal.Write(_account, string.Format("{0} exit price updated to {1}", symbol, lastPrice));
                    if (position.ShortPosition)
                    {
                        if (position.UseTradeWave)
                        {
                            // Trade wave profit is worked from entry and exit. For a short, entry
                            // 10, exit 9.5 and 100 shares give +50.
                            _tradeWaveExitsProfit += (position.EntryPrice - position.ExitPrice.Value) * (double)position.Shares;
                        }
                        else if (position.ProtectiveStopExit)
                        {
                            // For shorts the stop adjustments are subtracted, since a higher fill
                            // costs a short money. With 100 shares and exitMove -0.05 this adds 5.
                            _protectiveStopsProfit -= exitMove * (double)position.Shares;
                        }
                        else if (position.TrailingStopExit)
                        {
                            _trailingStopsProfit -= exitMove * (double)position.Shares;
                        }
                    }
                    else
                    {
                        if (position.UseTradeWave)
                        {
                            // Long example: entry 10, exit 10.5 and 100 shares add 50.
                            _tradeWaveExitsProfit += (position.ExitPrice.Value - position.EntryPrice) * (double)position.Shares;
                        }
                        else if (position.ProtectiveStopExit)
                        {
                            _protectiveStopsProfit += exitMove * (double)position.Shares;
                        }
                        else if (position.TrailingStopExit)
                        {
                            _trailingStopsProfit += exitMove * (double)position.Shares;
                        }
                    }
                }
            }
        }

        // Mark every open position to exit (or not) when the session stops.
        public void SetAllOpenPositionsToExit(bool exit)
        {
            // Outside a running session in market hours the flags are left unchanged.
            if (_autoTradingRunning && CyleNia.TIProGUI.GuiEnvironment.IsMarketOpenNow())
            {
                foreach (MoneyMachineSymbolPositionClass position in _moneyMachineSymbolPositions.FindAll(x => x != null && x.Open))
                {
                    position.ExitPositionOnStop = exit;
                }
            }
        }

        // Create the tree map on first use, then keep its positions and rows up to date.
        private void UpdateTreeMap()
        {
            try
            {
                // The tree map is only touched while it is visible, not disposed and the main rows
                // exist.
                if (_chromiumTreemapControl != null && _chromiumTreemapControl.Visible && !_chromiumTreemapControl.IsDisposed && _mainRows != null)
                {
                    // After the first chart has been created, later calls push each position's
                    // shares and open state and then the latest rows.
                    if (_initChartCreated)
                    {
                        foreach (MoneyMachineSymbolPositionClass position in _moneyMachineSymbolPositions)
                        {
                            if (position != null)
                            {
                                _chromiumTreemapControl.AddEditSymbolPosition(position.Symbol, (double)position.Shares, position.Open);
                            }
                        }
                        _chromiumTreemapControl.UpdateChart(_mainRows);
                    }
                    else
                    {
                        // The filter code is given the "c_" prefix when it lacks it, so "abc"
                        // becomes "c_abc".
                        _chromiumTreemapControl.FilterCode = _moneyMachineSettings.FilterCode.StartsWith("c_") ? _moneyMachineSettings.FilterCode : "c_" + _moneyMachineSettings.FilterCode;
                        // NewChart's result is stored, so a failed creation is simply tried again
                        // on the next call.
                        _initChartCreated = _chromiumTreemapControl.NewChart(_mainRows);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and do not stop the caller. In development mode the full
                // exception is also written to the journal.
                TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.UpdateTreeMap", _account.Broker.Name(), _moneyMachineSettings);
                if (CyleNia.TIProGUI.GuiEnvironment.DevelopmentMode)
                {
                    _journal.Write(_account, ex.ToString());
                }
            }
        }

        /// <summary>
        /// The logger is static, so every session shares it. It is created on the first access to
        /// Value.
        /// </summary>
        private static readonly Lazy<BufferedDebugLogger> _timoReconcileLog =
            new Lazy<BufferedDebugLogger>(() => new BufferedDebugLogger("DayReconcile_", 1000, true));

        private sealed partial class ArmList : IReadOnlyList<ArmedStrategy>
        {
            /// <summary>
            /// The list reads straight from _items: Count is the array length, and an index outside
            /// it throws as array access does.
            /// </summary>
            public int Count
            {
                get { return _items.Length; }
            }

            public ArmedStrategy this[int index]
            {
                get { return _items[index]; }
            }

            public IEnumerator<ArmedStrategy> GetEnumerator()
            {
                // The cast makes the array hand out the typed enumerator of ArmedStrategy.
                return ((IEnumerable<ArmedStrategy>)_items).GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                // The non-generic enumerator comes straight from the array.
                return _items.GetEnumerator();
            }
        }
    }
    #endregion
}
