using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using DalneVia.Clients.MarketData;
using DalneVia.Models;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2Engine : IMainProgram, ITradingHost
    {
        /// <summary>
        /// Rebuilds the map from each hidden account's raw name and display name to its masked
        /// name, and publishes it for the GUI. The map is replaced on every call, but the shared
        /// version counter moves only when the contents change, so readers can skip redrawing while
        /// the version stays the same.
        /// </summary>
        private void UpdateSharedAccountNameOverrides()
        {
            var overrides = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Sorting by the privacy key fixes the write order. When two hidden accounts share a
            // name, the one that sorts last always wins, and the signature stays stable from one
            // call to the next.
            var hidden = _accounts.ToList().Where(a => a != null && Privacy.IsNameHidden(a)).OrderBy(Privacy.Key, StringComparer.OrdinalIgnoreCase).ToList();
            for (int i = 0; i < hidden.Count; i++)
            {
                string masked = Privacy.ShownName(hidden[i]);
                var account = hidden[i];
                if (!string.IsNullOrEmpty(account.Name))
                {
                    overrides[account.Name] = masked;
                }

                string displayName = account.DisplayName;
                if (!string.IsNullOrEmpty(displayName))
                {
                    overrides[displayName] = masked;
                }
            }

            // Sorting by key makes the signature independent of dictionary enumeration order. For
            // example, hidden names "B" and "a" always produce "a=…\nB=…".
            string signature = string.Join("\n", overrides.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase).Select(p => p.Key + "=" + p.Value));
            GuiEnvironment.AccountNameOverrides = overrides;
            if (signature != _nameOverrideSignature)
            {
                _nameOverrideSignature = signature;
                Interlocked.Increment(ref GuiEnvironment.AccountNameOverridesVersion);
            }
        }

        /// <summary>
        /// Publishes the names and display names of accounts hidden from charts, with the same
        /// version rule as the name overrides. The duplicate check uses List.Contains, which
        /// compares case-sensitively.
        /// </summary>
        private void UpdateSharedChartHiddenAccounts()
        {
            var hidden = new List<string>();
            foreach (var account in _accounts.ToList())
            {
                if (account == null || !Privacy.IsChartHidden(account)) continue;
                if (!string.IsNullOrEmpty(account.Name) && !hidden.Contains(account.Name)) hidden.Add(account.Name);
                string displayName = account.DisplayName;
                if (!string.IsNullOrEmpty(displayName) && !hidden.Contains(displayName)) hidden.Add(displayName);
            }
            // The signature follows _accounts order, so reordering the same hidden accounts still
            // bumps the version.
            string signature = string.Join("\n", hidden);
            GuiEnvironment.ChartHiddenAccounts = hidden;
            if (signature != _chartHiddenSignature)
            {
                _chartHiddenSignature = signature;
                Interlocked.Increment(ref GuiEnvironment.ChartHiddenAccountsVersion);
            }
        }

        /// <summary>
        /// Serves as the chart's action callback (installed in UpdateSharedMoneyMachineTargets). It
        /// returns a message for the first running session that matches the account and holds an
        /// open position in the symbol, or null when nothing was changed. An action other than the
        /// three known ones matches no case, so the loop moves on and the method ends with null.
        /// </summary>
        internal static string ChartAction(string symbol, string account, string action)
        {
            if (string.IsNullOrEmpty(symbol)) return null;
            // An empty account matches the first running session that holds the symbol.
            foreach (var engine in new[] { MoneyMachineEngineClass.Existing })
            {
                // A null engine or a null session list gives an empty loop and therefore a null
                // result.
                foreach (var session in engine?.Sessions ?? new List<MoneyMachineSessionClass>())
                {
                    if (session == null || !session.AutoTradingRunning) continue;
                    string name = session.Account?.Name ?? "";
                    if (!(string.IsNullOrEmpty(account) || string.Equals(name, account, StringComparison.OrdinalIgnoreCase))) continue;
                    // The rows are copied before searching. If the copy throws
                    // InvalidOperationException, the session is treated as not holding the symbol
                    // for this call.
                    bool open; try { open = session.MoneyMachineSymbolPositions?.ToList().Any(p => p != null && p.Open && string.Equals(p.Symbol, symbol, StringComparison.OrdinalIgnoreCase)) == true; } catch (InvalidOperationException) { open = false; }
                    if (!open) continue;
                    switch (action)
                    {
                        case "plan-off":  session.TimoSetHand(symbol, MoneyMachineSessionClass.TimoHand.StopOnly); return "Plan off " + symbol + " - TIGmo keeps only the stop.";
                        case "plan-on":   session.TimoSetHand(symbol, MoneyMachineSessionClass.TimoHand.Full);     return "Plan back on " + symbol + ".";
                        case "stop-off":  session.TimoSetHand(symbol, MoneyMachineSessionClass.TimoHand.Off);      return "TIGmo's stop is off " + symbol + " - it's your trade.";
                    }
                }
            }
            return null;
        }

        private void UpdateSharedMoneyMachineTargets()
        {
            // Installs ChartAction only when no callback is set yet, so a callback that is already
            // assigned stays in place.
            if (GuiEnvironment.MoneyMachineChartAction == null) GuiEnvironment.MoneyMachineChartAction = ChartAction;
            var targets = new List<MoneyMachineChartTarget>();
            foreach (var entry in _trails.ToList())
            {
                var trail = entry.Value;
                // Trails without level arrays or without a positive entry price publish no
                // targets.
                if (trail == null || trail.Gains == null || trail.Sizes == null || trail.Entry <= 0) continue;
                // A trail produces targets only while a position with the same trail key still has
                // shares. Once the position goes flat, its targets disappear from the chart.
                var position = _positions.ToList().FirstOrDefault(p => p != null && TrailKey(p) == entry.Key && p.Shares != 0);
                if (position == null) continue;
                // Only levels present in both arrays count. For example, 3 gains and 2 sizes give
                // 2 levels.
                int levels = Math.Min(trail.Gains.Length, trail.Sizes.Length);
                for (int index = 0; index < levels; index++)
                {
                    if (!MoneyMachineTakeLevels.IsConfigured(trail.Gains[index], trail.Sizes[index])) continue;
                    decimal price = MoneyMachineTakeLevels.LevelPrice(trail.Entry, trail.Gains[index], trail.IsLong);
                    decimal share = MoneyMachineTakeLevels.PlannedShares(trail.StartShares, trail.Sizes[index]);
                    // Index is 1-based for display. Price is rounded to the tick before
                    // conversion, so the signature compares the same values the chart draws.
                    targets.Add(new MoneyMachineChartTarget { Symbol = position.Symbol ?? "", AccountName = position.Account?.Name ?? "", Price = (double)TickRound(price), Shares = share, Taken = MoneyMachineTakeLevels.IsTaken(index, trail.TakesTaken), Index = index + 1 });
                }
            }
            // Session targets are added after trail targets, so the served-symbol set built there
            // sees every trail target.
            AddSessionMoneyMachineTargets(targets);
            // The signature covers every drawn field. "o" is appended only for targets that are
            // off, so toggling a plan changes the signature and bumps the version.
            string signature = string.Join(";", targets.Select(t => t.Symbol + "|" + t.AccountName + "|" + t.Index + "|" + t.Price + "|" + t.Shares + "|" + (t.Taken ? "1" : "0") + (t.Off ? "o" : "")));
            GuiEnvironment.MoneyMachineChartTargets = targets;
            if (signature != _targetSignature)
            {
                _targetSignature = signature;
                Interlocked.Increment(ref GuiEnvironment.MoneyMachineChartTargetsVersion);
            }
        }

        // Symbols already served by a managed trail keep those targets; session targets fill in the rest.
        private void AddSessionMoneyMachineTargets(List<MoneyMachineChartTarget> targets)
        {
            var sessions = MoneyMachineEngineClass.Existing?.Sessions;
            if (sessions == null) return;
            // The set is built once, from the targets present on entry, and keys on symbol plus
            // account. A trail in one account does not suppress session targets for the same
            // symbol in another account.
            var servedSymbols = new HashSet<string>(targets.Select(t => t.Symbol + "|" + t.AccountName), StringComparer.OrdinalIgnoreCase);
            foreach (var session in sessions)
            {
                string accountName = session?.Account?.Name;
                if (session == null || string.IsNullOrEmpty(accountName) || !session.AutoTradingRunning) continue;
                List<MoneyMachineSymbolPositionClass> rows;
                // If copying the rows throws InvalidOperationException, the whole session is
                // skipped for this pass. It is picked up again on the next publish.
                try { rows = session.MoneyMachineSymbolPositions?.ToList(); } catch (InvalidOperationException) { continue; }
                if (rows == null) continue;
                foreach (var position in rows)
                {
                    // Only open rows with a confirmed, positive entry price and a symbol get
                    // targets.
                    if (position == null || !position.Open || !position.EntryPriceUpdated || position.EntryPrice <= 0 || string.IsNullOrEmpty(position.Symbol)) continue;
                    if (servedSymbols.Contains(position.Symbol + "|" + accountName)) continue;
                    decimal[] gains = { position.ProfitTakeGainPercent1, position.ProfitTakeGainPercent2, position.ProfitTakeGainPercent3 };
                    decimal[] sizes = { position.ProfitTakeSizePercent1, position.ProfitTakeSizePercent2, position.ProfitTakeSizePercent3 };
                    // Planned sizes come from the entry share count. When that count is not
                    // positive, they fall back to the current size; for example, EntryShares 0 and
                    // Shares -300 give 300.
                    decimal startShares = position.EntryShares > 0 ? position.EntryShares : Math.Abs(position.Shares);
                    for (int index = 0; index < gains.Length; index++)
                    {
                        if (!MoneyMachineTakeLevels.IsConfigured(gains[index], sizes[index])) continue;
                        // The level direction follows the row: long unless ShortPosition is set.
                        decimal price = MoneyMachineTakeLevels.LevelPrice((decimal)position.EntryPrice, gains[index], !position.ShortPosition);
                        // A level counts as taken when its index is below the row's take count;
                        // ProfitTakesTaken 2 marks levels 1 and 2. Off is true while the session's
                        // hand for the symbol is StopOnly, which is what "plan-off" in ChartAction
                        // sets.
                        targets.Add(new MoneyMachineChartTarget { Symbol = position.Symbol, AccountName = accountName, Price = (double)TickRound(price), Shares = MoneyMachineTakeLevels.PlannedShares(startShares, sizes[index]), Taken = index < position.ProfitTakesTaken, Off = MoneyMachineSessionClass.TimoHand.StopOnly == session.TimoHandOf(position.Symbol), Index = index + 1, Source = MoneyMachineChartTargetSource.Session });
                    }
                }
            }
        }

        /// <summary>
        /// Writes the trail columns for one position row. Without a trail, every key is still
        /// written with a zero, false or empty value, so the row always has the same columns.
        /// </summary>
        private void AddTrailFields(RowData row, Position position)
        {
            if (row == null || position == null) return;
            ManagedTrail trail; _trails.TryGetValue(TrailKey(position), out trail);
            row.Data["TrailActive"] = trail != null;
            row.Data["TrailArmed"] = trail != null && trail.Armed;
            row.Data["TrailPercent"] = trail == null ? 0.0 : (double)trail.TrailPercent;
            row.Data["TrailHighWater"] = trail == null ? 0.0 : (double)trail.HighWater;
            // The floor's distance below the high.
            row.Data["TrailDistance"] = trail == null || trail.HighWater <= 0 ? 0.0 : (double)TickRound(trail.HighWater * trail.TrailPercent / 100m);
            row.Data["TrailText"] = trail == null ? "" : trail.TrailPercent.ToString("0.##") + "%";
            // The trail's own stop order id, otherwise the first working stop the position holds.
            row.Data["TrailStopOrderId"] = trail != null
                ? (string.IsNullOrEmpty(trail.StopLocalOrderId) ? (WorkingStops(position).FirstOrDefault()?.LocalOrderId ?? "") : trail.StopLocalOrderId)
                : "";
        }

        /// <summary>Publish the executions; the version moves only when the row count changes.</summary>
        private void UpdateSharedExecutions()
        {
            // Every execution is converted again on each call. The version counter still ignores
            // content changes that leave the count the same.
            var rows = _executions.ToList().Select(e => e.ToRowData()).ToList();
            // A missing published list counts as zero rows, so the first publish of any executions
            // bumps the version.
            bool countChanged = rows.Count != (GuiEnvironment.CurrentExecutions?.Count ?? 0);
            GuiEnvironment.CurrentExecutions = rows;
            if (countChanged) Interlocked.Increment(ref GuiEnvironment.CurrentExecutionsVersion);
        }

        private void OnOrderCreated(IBroker broker, TradeOrder tradeOrder)
        {
            // Strategy tagging happens before the order is stored, so the stored order and the
            // chart refresh already carry the strategy.
            InvokeIfRequired(() =>
            {
                TagWithStrategy(tradeOrder);
                if (!_orders.Contains(tradeOrder))
                {
                    // Orders first seen as created go to the front of the list, newest first.
                    // Orders first seen through an update are appended at the end instead.
                    _orders.Insert(0, tradeOrder);
                }

                QueueChartOrdersRefresh(tradeOrder.Symbol);
                RsOrderSeen(tradeOrder);
            });
        }

        private void OnOrderUpdated(IBroker broker, TradeOrder tradeOrder)
        {
            InvokeIfRequired(() =>
            {
                TagWithStrategy(tradeOrder);
                if (!_orders.Contains(tradeOrder))
                {
                    _orders.Add(tradeOrder);
                }

                QueueChartOrdersRefresh(tradeOrder.Symbol);
                // Runs after the order is stored and refreshed, so any exit claim is released
                // using the order's latest status.
                ReleaseExitLockOnTerminalStatus(tradeOrder);
                RsOrderSeen(tradeOrder);
            });
        }

        /// <summary>Release the tracked-exit claim when an order reaches a terminal status, sweeping every position aiming it.</summary>
        private void ReleaseExitLockOnTerminalStatus(TradeOrder tradeOrder)
        {
            if (tradeOrder == null || !ExitLock.IsTerminal(tradeOrder.Status)) return;
            List<Position> claimants;
            List<ExitLock.SentOrder> recorded;
            // Keys and values are copied together under the gate, so the two lists line up by
            // index. ClearExitPending then runs outside the lock and never touches the live
            // collection while it is being enumerated.
            lock (_exitLockGate)
            {
                claimants = _actionPendingPositions.Keys.ToList();
                recorded = _actionPendingPositions.Values.ToList();
            }
            for (int i = 0; i < claimants.Count; i++)
                if (ExitLock.ReleasedBy(tradeOrder, recorded[i]))
                    ClearExitPending(claimants[i], tradeOrder.Status.ToString());
        }

        private void TagWithStrategy(TradeOrder tradeOrder)
        {
            // Only untagged orders that carry a reference are matched. An order with no match
            // stays untagged and is tried again on its next update.
            if (tradeOrder == null ||
                tradeOrder.TradingStrategy != null ||
                string.IsNullOrEmpty(tradeOrder.OrderReference))
            {
                return;
            }

            // The match is an exact, case-sensitive name comparison against the order reference.
            tradeOrder.TradingStrategy = Strategies?.Strategies.FirstOrDefault(s =>
                s.Name == tradeOrder.OrderReference);
        }

        /// <summary>
        /// Tracks one open trade per snapshot key as entry price, realized profit at open and the
        /// largest signed size seen. When the position goes flat, it records the finished trade
        /// with the realized profit gained while it was open.
        /// </summary>
        private void RecordStrategyTrade(Position position)
        {
            if (position == null || position.Strategy == null || StrategyTrades == null) return;
            string key = SnapshotKey(position);
            if (position.Shares != 0)
            {
                // The first non-zero size opens the record. Later calls only refresh it, so the
                // starting realized profit stays fixed.
                if (!_openStrategyTrades.ContainsKey(key))
                    _openStrategyTrades[key] = (position.AverageCost, position.RealizedProfit, position.Shares);
                else
                {
                    var (entry, realizedStart, largest) = _openStrategyTrades[key];
                    // A zero average cost keeps the earlier entry. The size kept is the one with
                    // the larger absolute value, with its sign; for example, -200 replaces -150.
                    _openStrategyTrades[key] = (position.AverageCost != 0 ? position.AverageCost : entry,
                        realizedStart, Math.Abs(position.Shares) > Math.Abs(largest) ? position.Shares : largest);
                }
            }
            else if (_openStrategyTrades.TryGetValue(key, out var open))
            {
                _openStrategyTrades.Remove(key);
                // The profit is realized-at-close minus realized-at-open; for example, 250 - 100 =
                // 150. A missing exit price is recorded as 0. A flat position with no open record
                // records nothing.
                StrategyTrades.Add(position.Strategy, position.Account?.Name, position.Symbol,
                    open.largestShares, open.entryPrice, position.LastExitPrice ?? 0,
                    position.RealizedProfit - open.realizedAtOpen);
            }
        }

        private void TagWithStrategy(Position position)
        {
            if (position == null ||
                position.Strategy != null ||
                Strategies == null)
            {
                return;
            }

            // The strategy must have signaled the symbol today, share the position's direction,
            // and hold the same account instance, since ReferenceEquals compares references, not
            // names.
            position.Strategy = Strategies.Strategies.FirstOrDefault(s =>
                s.SignaledToday(position.Symbol) &&
                position.IsLong == s.Long &&
                ReferenceEquals(position.Account, s.Account));
        }

        /// <summary>Mirror open position symbols into SymbolColumns.</summary>
        internal void UpdateSymbolColumnSubscriptions()
        {
            if (SymbolColumns == null || !SymbolColumns.Enabled) return;
            // Only non-zero positions are mirrored. A symbol held in several accounts is passed
            // once per position.
            SymbolColumns.SetSymbols(_positions.ToList().Where(p => p.Shares != 0).Select(p => p.Symbol));
        }

        private void OnExecutionsEnd(IBroker broker)
        {
            // Tells the live-fill tracker that this broker's execution list has finished.
            InvokeIfRequired(() => { _liveFills.ListEnded(broker); });
        }

        /// <summary>
        /// The first execution a position sees sets its entry price when none is known yet.
        /// </summary>
        internal static void EntryFromFirstFill(Position position, TradeExecution fill)
        {
            // The check on Executions.Count means this must run before the fill is added to the
            // position. OnExecutionReported calls it before adding the execution, so the first
            // fill can still set the price.
            if (position.AverageCost <= 0 && position.Executions.Count == 0 && fill.Price > 0)
            {
                position.AverageCost = (decimal)fill.Price;
            }
        }

        private void OnExecutionReported(IBroker broker, TradeExecution tradeExecution, TradeOrder tradeOrder)
        {
            // Null reports are dropped before any work is scheduled.
            if (tradeExecution == null) return;
            InvokeIfRequired(() =>
            {
                // Finds or creates the position for the fill. A missing security type defaults to
                // "STK".
                var position = GetPositionCore(tradeExecution.Symbol, tradeExecution.Broker, tradeExecution.Account, tradeExecution.Instrument?.SecType ?? "STK");
                if (!_positions.Contains(position))
                {
                    _positions.Add(position);
                }
                EntryFromFirstFill(position, tradeExecution);
                if (!_executions.Contains(tradeExecution))
                {
                    // Executions are kept newest first and published only when they are new, so a
                    // repeated report does not touch the shared list.
                    _executions.Insert(0, tradeExecution);
                    UpdateSharedExecutions();
                }

                // When the execution carries no broker, the reporting broker is credited.
                _liveFills.FillReported(tradeExecution.Broker ?? broker);
                // Fills.Add is called on every report, including repeats of an execution already
                // known.
                Fills.Add(tradeExecution);
                if (!position.Executions.Contains(tradeExecution)) { position.Executions.Add(tradeExecution); }

                // An execution inherits its order's strategy only when it has none yet and has a
                // positive price. Zero-price reports are never credited to a strategy.
                if (tradeExecution.Strategy == null)
                {
                    if (tradeOrder?.TradingStrategy != null &&
                        tradeExecution.Price > 0)
                    {
                        tradeExecution.Strategy = tradeOrder.TradingStrategy;
                        tradeOrder.TradingStrategy.AddExecution(tradeExecution);
                    }
                }

                // Exit detection reads position.Shares as it stands at this moment.
                UpdateExitPriceInfo(tradeExecution, position);
                QueueChartTradeRefresh(tradeExecution.Symbol);
                QueueChartOrdersRefresh(tradeExecution.Symbol);
                if (tradeOrder != null) RsOrderSeen(tradeOrder);
                RsTryProtect();
            });
        }

        /// <summary>
        /// Remember the exit price and time when this fill is an exit; otherwise clear them.
        /// </summary>
        private static void UpdateExitPriceInfo(
            TradeExecution execution,
            Position position)
        {
            if (execution == null || position == null)
            {
                return;
            }

            // Both values are cleared first, so a fill that opens or adds to a position leaves no
            // stale exit behind.
            position.LastExitPrice = null;
            position.LastExitTime = null;

            // A buy counts as an exit while the position is flat or short, and a sell while it is
            // flat or long. For example, Sell with Shares 100 records an exit, and Buy with Shares
            // 100 clears it. Any direction other than the exact strings "Buy" and "Sell" leaves
            // the values cleared.
            if ((execution.Direction == "Buy" &&
                position.Shares <= 0) ||
                (execution.Direction == "Sell" &&
                position.Shares >= 0))
            {
                position.LastExitPrice = (decimal)execution.Price;
                position.LastExitTime = execution.FillTime;
            }
        }

        private void OnMessageSent(IBroker broker, string message, string source, bool recordUseCase)
        {
            // Messages flagged for use-case recording are not shown or logged here at all.
            if (recordUseCase) return;
            string logged = (broker != null ? broker.Name() + ": " : "") + message;
            if ("fileonly" == source)
            {
                // Journal failures are caught, so logging cannot throw back into the caller.
                try { _journalLogger.Value.Log("BPlusV2", logged); }
                catch (Exception ex) { ex.ToString(); }
            }
            else
            {
                AddMessage(logged);
            }
        }

        private void AddInstrumentIfRequired(Instrument instrument)
        {
            if (instrument == null)
            {
                return;
            }

            if (!_instruments.Contains(instrument))
            {
                _instruments.Add(instrument);
            }

            // The first sighting of a symbol requests its close. Later sightings request the
            // profit backfill instead, once the close is resolved and no backfill was requested
            // yet.
            if (!_requestedYesterdayClose.Contains(instrument.Symbol))
            {
                RequestYesterdayCloseData(instrument.Symbol);
            }
            else if (_yesterdayCloseResolved.Contains(instrument.Symbol) &&
                     !_requestedProfitBackfill.Contains(instrument.Symbol))
            {
                // A symbol whose close is already resolved still needs its profit backfill requested.
                RequestProfitBackfill(instrument.Symbol);
            }
        }

        private void SubscribeMarketFeedIfRequired(IBroker broker, Instrument instrument)
        {
            // Nothing is recorded when the market data client does not exist yet, so a later call
            // after it is created still subscribes.
            if (broker == null || instrument == null || !MarketDataClient.Created) return;
            HashSet<string> started;
            if (!_startedMarketFeed.TryGetValue(broker, out started)) { started = new HashSet<string>(); _startedMarketFeed[broker] = started; }
            // HashSet.Add returns false for a symbol already started, so each broker subscribes to
            // each symbol once. Comparison is case-sensitive.
            if (started.Add(instrument.Symbol)) MarketDataClient.Instance.SubscribeTradeQuote(broker.Name(), instrument.Symbol, MarketDataType.Trades);
        }

        internal TradeQuote LatestQuote(string symbol)
        {
            if (string.IsNullOrEmpty(symbol)) return null;
            // Returns null for an empty symbol or a symbol with no cached quote.
            TradeQuote quote; _latestQuotes.TryGetValue(symbol, out quote); return quote;
        }

        private void OnTradeQuote(TradeQuote tradeQuote)
        {
            InvokeIfRequired(() =>
            {
                // The quote is cached before the instrument lookup, so LatestQuote also serves
                // symbols that have no instrument.
                if (!string.IsNullOrEmpty(tradeQuote.Symbol)) _latestQuotes[tradeQuote.Symbol] = tradeQuote;
                // Only the first instrument with an exact symbol match is updated.
                var instrument = _instruments.ToList().FirstOrDefault(i => i.Symbol == tradeQuote.Symbol);
                if (instrument == null) return;
                instrument.Bid = tradeQuote.Bid;
                instrument.Ask = tradeQuote.Ask;
                instrument.BidSize = tradeQuote.BidSize;
                instrument.AskSize = tradeQuote.AskSize;
                instrument.Last = tradeQuote.TradePrice;
            });
        }

        /// <summary>Reprice open positions from their quotes, or from the session close when close pricing applies, and publish the result.</summary>
        internal void RecomputeUnrealizedFromQuotes()
        {
            DateTime markNow = ServerFormats.Now;
            // The weekend rule applies only when the market is closed and the day is a weekend.
            bool weekendNow = GuiEnvironment.IsMarketClosed(markNow) && GuiEnvironment.IsWeekend(markNow);
            foreach (var position in _positions.ToList())
            {
                Instrument instrument = position.Instrument;
                if (instrument == null || position.Shares == 0) continue;
                // Longs are marked at the bid and shorts at the ask, falling back to SaneLast when
                // that side is zero. The later overrides win in order: the last price, then the
                // weekend close, then the pinned session close.
                decimal mark = position.Shares > 0
                    ? (instrument.Bid != 0 ? instrument.Bid : SaneLast(instrument))
                    : (instrument.Ask != 0 ? instrument.Ask : SaneLast(instrument));
                if (GuiEnvironment.UseLastForPlCalculation) mark = SaneLast(instrument);
                if (weekendNow && instrument.YesterdayClose > 0) mark = instrument.YesterdayClose;
                decimal? pinned = ClosePricingNow(markNow) ? SessionClosePrice(instrument.Symbol) : null;
                if (pinned != null) mark = pinned.Value;
                // With no usable mark, the position keeps its previous values.
                if (mark == 0) continue;
                position.MarketValue = position.Shares * mark;
                // For example, short -100 at an average of 20 marked at 19 gives a market value of
                // -1900 and an unrealized profit of -1900 - (-2000) = 100.
                position.UnrealizedProfit = position.MarketValue - position.AverageCost * position.Shares;
            }
            UpdateSharedPositions();
            RefreshChartsPositionPnL();
        }

        /// <summary>Use this instead of raw Last, which can print a stale off-hours or wide-market value.</summary>
        internal static decimal SaneLast(Instrument instrument)
        {
            decimal last = instrument.Last, bid = instrument.Bid, ask = instrument.Ask;
            // The midpoint is used only with a valid quote (positive bid and ask at or above bid)
            // when last is non-positive or outside 95% of bid to 105% of ask. For example, bid 10,
            // ask 10.2 and last 12 (above 10.71) give 10.10. Without a valid quote, last is
            // returned as is, even when it is 0.
            if (bid > 0 && ask >= bid && (last <= 0 || last < bid * 0.95m || last > ask * 1.05m))
                return (bid + ask) / 2;
            return last;
        }

        /// <summary>The user's mark choice, read live from the after-hours pricing setting.</summary>
        internal static bool MarkToClose { get { return BrokeragePlusV2Settings.Instance.AfterHoursPricing == "Close"; } }

        private static bool ClosePricingNow(DateTime now)
        {
            // Close pricing applies from the current session's close onward, and only when the
            // setting is exactly "Close".
            return MarkToClose && now >= TradingSession.Current(now).Close;
        }

        internal static decimal? SessionClosePrice(string symbol)
        {
            DateTime sessionOpen = TradingSession.Current(ServerFormats.Now).Open.Date;
            (DateTime sessionOpen, decimal close) cached;
            // A cached close counts only when it was stored for the current session's open date
            // and is positive. Otherwise the caller keeps its own mark.
            return symbol != null && _sessionClose.TryGetValue(symbol, out cached) && cached.sessionOpen == sessionOpen && cached.close > 0
                ? (decimal?)cached.close : null;
        }

        /// <summary>Once per session, two minutes after the close, queue every instrument for a fresh close price.</summary>
        private void RequestSessionClosePrices(TradingSession.Session session, DateTime now)
        {
            // The session's open date marks the request as done, so later calls in the same
            // session return early.
            if (now < session.Close.AddMinutes(2) || _closePricesRequestedFor == session.Open.Date) return;
            _closePricesRequestedFor = session.Open.Date;
            // Symbols are queued under the close lock, and symbols already queued are skipped.
            lock (_yesterdayCloseLock)
            {
                foreach (var instrument in _instruments.ToList())
                {
                    if (!_yesterdayCloseRequestQueue.Contains(instrument.Symbol))
                    {
                        _yesterdayCloseRequestQueue.Enqueue(instrument.Symbol);
                    }
                }
            }

            // The queue is processed after the lock is released.
            RequestYesterdayCloseData();
        }

        internal static void InvalidateTodayProfitCache() { _todayProfitCache.Clear(); }

        private void OnMarketDataConnection(string status)
        {
        }

        /// <summary>Queue a symbol for the close-price request.</summary>
        private void RequestYesterdayCloseData(string symbol)
        {
            // A symbol that is already queued neither queues again nor starts another request
            // pass.
            if (!_yesterdayCloseRequestQueue.Contains(symbol))
            {
                _yesterdayCloseRequestQueue.Enqueue(symbol);
                RequestYesterdayCloseData();
            }
        }
    }
}
