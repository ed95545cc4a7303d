using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using EvvoTia;
namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2Engine : IMainProgram, ITradingHost
    {
        public Instrument GetInstrument(string symbol, string secType = "STK")
        {
            // The instrument list is copied before it is searched. The check-then-add is not
            // locked, so two threads can each add the same symbol and type.
            var existing = _instruments.ToList().FirstOrDefault(x => x.Symbol == symbol && x.SecType == secType);
            if (existing != null)
                return existing;
            var inst = new Instrument(symbol, secType);
            _instruments.Add(inst);
            return inst;
        }

        public void BeginInvokeIfRequired(Action action)
        {
            // This runs at once on the dispatcher thread; otherwise it is queued and the method
            // returns without waiting.
            if (_dispatcher.CheckAccess())
                action.Invoke();
            else
                _dispatcher.BeginInvoke(action);
        }

        public void InvokeIfRequired(Action action)
        {
            // Unlike BeginInvokeIfRequired, this blocks the caller until the action has finished
            // on the dispatcher thread.
            if (_dispatcher.CheckAccess())
                action.Invoke();
            else
                _dispatcher.Invoke(action);
        }

        /// <summary>True if the user has already asked this broker to disconnect, so a reconnect retry that fires before the broker has finished disconnecting does not count as the user's choice to switch it off again.</summary>
        internal bool UserDisconnected(IBroker broker)
        {
            var code = broker?.InternalCode();
            if (string.IsNullOrEmpty(code))
                return false;
            lock (_connectingLock)
                return _userDisconnected.Contains(code);
        }

        internal void DisconnectByUser(IBroker broker)
        {
            if (broker == null)
                return;
            var code = broker.InternalCode();
            // The simulator is not a live connection. It must stay available
            // for trial and practice, so the user gets an explicit explanation
            // rather than a silently failing Disconnect command.
            if (SimAlwaysOn.IsSim(code))
            {
                AddMessage("SIM is always connected.");
                return;
            }
            // A broker with no code cannot be recorded as offline; it is still told to disconnect.
            if (!string.IsNullOrEmpty(code))
            {
                lock (_connectingLock)
                    _userDisconnected.Add(code);
            }
            AddMessage("Disconnecting " + broker.Name() + " - its positions, orders and executions will stop being shown until it is connected again.");
            try
            {
                broker.Disconnect();
            }
            catch (Exception ex)
            {
                AddMessage("Could not disconnect " + broker.Name() + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Sign out of one broker, unless BrokerSignOut refuses it (for example while
        /// the broker is still connecting).
        /// </summary>
        internal void SignOutByUser(IBroker broker)
        {
            // Not offered where the broker has nothing to sign out of.
            if (!BrokerSignOut.Offered(broker))
                return;

            var refusal = BrokerSignOut.Refusal(broker.Name(), IsConnecting(broker));
            if (refusal != null)
            {
                AddMessage(refusal);
                return;
            }
            var wasConnected = false;
            try
            {
                wasConnected = broker.IsConnected();
            }
            catch (Exception ex)
            {
                // If the connection state cannot be read, the broker is treated as not connected,
                // so OnBrokerConnectionChanged is raised below.
                ex.ToString();
            }
            // The offline layer keeps it offline.
            var code = broker.InternalCode();
            // The broker is marked offline before sign-out runs, so a reconnect attempted during
            // sign-out sees the user's choice.
            if (!string.IsNullOrEmpty(code))
            {
                lock (_connectingLock)
                    _userDisconnected.Add(code);
            }
            var leftAlive = BrokerSignOut.Run(broker, DisconnectByUser);
            // A broker that was not connected raises no disconnect event of its own, so the UI is
            // told here.
            if (!wasConnected)
                OnBrokerConnectionChanged(broker);
            AddMessage(BrokerSignOut.Done(broker.Name(), leftAlive));
        }

        /// <summary>
        /// Everything a sign-out would leave running on this broker: open positions, working
        /// orders and running Money Machine sessions. Reported so the confirmation can name
        /// what is being walked away from before someone signs out in error.
        /// </summary>
        internal void SignOutHolds(IBroker broker, out int positions, out int openOrders, out int moneyMachineSessions)
        {
            positions = _positions.ToList().Count(p => p?.Broker == broker && decimal.Zero != p.Shares);
            openOrders = OpenOrders().Count(o => o?.Broker == broker);
            var managed = 0;
            try
            {
                managed = MoneyMachineEngineClass.Existing?.Sessions?.Count(s => s?.AutoTradingRunning == true && s.Account?.Broker == broker) ?? 0;
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            moneyMachineSessions = managed;
        }

        internal bool IsConnecting(IBroker broker)
        {
            var code = broker?.InternalCode();
            if (string.IsNullOrEmpty(code))
                return false;
            lock (_connectingLock)
                return _connecting.Contains(code);
        }

        /// <summary>Begin connecting a broker on a background thread. Returns immediately so the toolbar button can disable itself; every caller updates the button from OnBrokerConnectionChanged, which IBroker.Connect raises after the connection is made. A broker's Connect() can be slow, so this must never block the UI thread.</summary>
        internal void BeginConnect(IBroker broker)
        {
            if (broker == null)
                return;
            var code = broker.InternalCode();
            if (string.IsNullOrEmpty(code))
                return;
            lock (_connectingLock)
            {
                // The connected test and the claim on _connecting happen under one lock, so two
                // quick clicks start only one Connect.
                if (broker.IsConnected())
                    return;
                if (!_connecting.Add(code))
                    return; // already connecting
                // A manual connect ends any idle-disconnect offline state, so the idle
                // mechanism can resume managing this broker once it connects.
                _userDisconnected.Remove(code);
            }
            AddMessage("Connecting to " + broker.Name() + "…");
            Task.Run(() =>
            {
                try
                {
                    broker.Connect();
                }
                catch (Exception ex)
                {
                    AddMessage("Could not connect " + broker.Name() + ": " + ex.Message);
                }
                finally
                {
                    // The code is released before the UI is told, so a retry triggered from the UI
                    // can claim it again.
                    lock (_connectingLock) _connecting.Remove(code);
                    BeginInvokeIfRequired(() =>
                    {
                        bool nowConnected = false;
                        try { nowConnected = broker.IsConnected(); } catch (Exception ex) { ex.ToString(); }
                        if (!nowConnected)
                            AddMessage(broker.Name() + " did not connect.");
                        // Tell the UI regardless of the outcome, so the button stops showing "Connecting…" and re-enables. Connect()'s own event is not always the last one raised and cannot be relied on to do this alone.
                        OnBrokerConnectionChanged(broker);
                        if (!nowConnected)
                            ReconnectFailed(code);
                    });
                }
            });
        }

        /// <summary>
        /// PendingCancel counts as no longer open, so an order already being cancelled is not
        /// offered for another cancel.
        /// </summary>
        internal List<TradeOrder> OpenOrders(string symbol = null)
        {
            return _orders.ToList().Where(o =>
                (symbol == null || o.Instrument?.Symbol == symbol) &&
                o.Status != TradeOrderStatus.Canceled &&
                o.Status != TradeOrderStatus.Filled &&
                o.Status != TradeOrderStatus.Rejected &&
                o.Status != TradeOrderStatus.PendingCancel).ToList();
        }

        /// <summary>
        /// The order itself plus its OCA siblings on the same account - so if a bracket
        /// component goes, its partners go too.
        /// </summary>
        internal List<TradeOrder> WithBracketOrders(TradeOrder order)
        {
            var siblings = new List<TradeOrder> { order };
            var group = order?.OcaGroup?.Name;
            // Only siblings that are still open and belong to the same account are added. The
            // order itself is always first, even when it is null.
            if (!string.IsNullOrEmpty(group))
                siblings.AddRange(OpenOrders().Where(o => o != order && o.OcaGroup?.Name == group && OrderCancelScope.SameAccount(o.Account, order.Account)));
            return siblings;
        }

        /// <summary>Per-position trail key: account + symbol. Good enough because one tool manages the stop.</summary>
        private static string TrailKey(Position p) { return p?.Account?.Name + "|" + p?.Symbol; }

        /// <summary>Start trailing a position: once it moves activatePercent in our favour, the stop follows the high water mark by trailPercent. If gains/sizes are supplied they also drive profit takes (first take = stop to breakeven).</summary>
        internal void StartTrailing(Position position, decimal activatePercent, decimal trailPercent, decimal[] gains = null, decimal[] sizes = null)
        {
            if (position == null || decimal.Zero == position.Shares)
                return;
            if (trailPercent <= decimal.Zero && (gains == null || sizes == null))
                return; // nothing to manage
            decimal entry = position.AverageCost;
            // When there is no average cost, the last price stands in as the entry. If both are
            // zero, nothing is trailed, because gain percentages divide by the entry.
            if (entry <= decimal.Zero)
                entry = position.Last;
            if (entry <= decimal.Zero)
                return;
            // The high-water mark starts at the last price when there is one, so a gain made
            // before trailing began counts toward arming.
            decimal height = position.Last > decimal.Zero ? position.Last : entry;
            // This replaces any earlier trail for the same account and symbol, resetting
            // TakesTaken and Armed.
            _trails[TrailKey(position)] = new ManagedTrail
            {
                Entry = entry,
                HighWater = height,
                IsLong = position.Shares > decimal.Zero,
                ActivatePercent = activatePercent,
                TrailPercent = trailPercent,
                StartShares = Math.Abs(position.Shares),
                Gains = gains ?? new decimal[0],
                Sizes = sizes ?? new decimal[0]
            };
        }

        /// <summary>Submit a market order to exit shares of a position (a TP-style take of part of it).</summary>
        private void MarketExitShares(Position position, decimal shares, TradeOrderSource source)
        {
            if (position == null || shares <= decimal.Zero || decimal.Zero == position.Shares)
                return;
            // Only one exit per position is in flight at a time. A second request is reported
            // instead of doubling the sell.
            if (ExitPending(position))
            {
                SayExitAlreadyPending(position);
                return;
            }

            bool closingIsBuy = position.Shares < decimal.Zero;
            // When the instrument is unknown, the value checked is zero, so only the share maximum
            // applies.
            if (!Robot.ValidateOrderMaximums(position.Instrument != null ? shares * position.Instrument.Last : decimal.Zero, shares, out var orderMaximumMessage))
            {
                AddMessage("Not sending order: " + position.Symbol + "; " + orderMaximumMessage);
                return;
            }
            if (position.Broker == null && position.Account != null)
                position.Broker = position.Account.Broker;
            // Trading halted: the exit goes out now and sits until the market reopens - this
            // says so, because that wait is the whole of the hazard.
            if (HaltWatch.Halted(position.Symbol) == true)
                AddMessage(HaltWatch.ExitWaitsLine(position.Symbol));
            if (RefuseIfDown(position.Broker, "Exit for " + position.Symbol))
                return;
            string secType = position.Instrument != null ? position.Instrument.SecType : "STK";
            // The exit is marked pending before it is submitted, so a pass that runs during
            // submission cannot send it twice.
            MarkExitPending(position, source, closingIsBuy, shares);
            AddMessage("Exit sent: " + (closingIsBuy ? "Buy " : "Sell ") + shares.ToString("0.##") + " " + position.Symbol + " market [" + source.ToString() + "]");
            // A GTC market order with no prices. The side is a buy only when the position is
            // short.
            position.Broker?.SubmitOrder(position.Account, position.Symbol, closingIsBuy, TradeType.Market, shares, null, null, null, null, null, null, null, null, source, secType, "GTC");
        }

        /// <summary>If a take-profit level is reached, sell that slice at market and advance. Only ever sells what this position holds, using shares held times this level's share of the ORIGINAL lot - so a sell can never exceed the position (no going short).</summary>
        private bool TakeProfitIfDue(Position position, ManagedTrail trail, decimal price)
        {
            if (trail.Gains == null || trail.TakesTaken >= trail.Gains.Length)
                return false;

            // A take-profit fires a live market sell, so it waits for the market to be
            // open: until then the slice stays queued.
            if (!GuiEnvironment.IsMarketOpenNow())
            {
                return false;
            }

            // find the next configured take level (skip separators / zeroed levels)
            int idx = -1;
            // The search starts at TakesTaken, which always points past the last level that sold.
            // Sizes is indexed alongside Gains, so it must be at least as long as Gains.
            for (int i = Math.Max(0, trail.TakesTaken); i < trail.Gains.Length; i++)
                if (MoneyMachineTakeLevels.IsConfigured(trail.Gains[i], trail.Sizes[i])) { idx = i; break; }
            if (idx < 0)
                return false;
            decimal gain = MoneyMachineTakeLevels.GainPercentAt(trail.Entry, price, trail.IsLong);
            if (gain < trail.Gains[idx])
                return false;

            decimal curAbs = Math.Abs(position.Shares);
            // Can't take a slice off a position of 1 share - it would just sit.
            // And if it can't take the FIRST slice, it can never take one: the
            // counter is moved past every level so no later level sells the
            // whole position as "partial".
            if (curAbs < 2)
            {
                trail.TakesTaken = trail.Gains.Length;
                AddMessage(position.Symbol + " is too small to take profit in parts (" + curAbs.ToString("0.##") + " share(s)) - it runs on its stop.");
                return false;
            }
            // The slice is the level's share of StartShares, capped by SharesToSell at the current
            // holding curAbs. TakesTaken moves past idx before the order goes out, so a level
            // sells at most once even if the order is refused.
            decimal sell = MoneyMachineTakeLevels.SharesToSell(trail.StartShares, trail.Sizes[idx], curAbs);
            trail.TakesTaken = idx + 1;
            // Toward flat, capped at what is actually held - so the take can NEVER reverse
            // the position: a long is only ever sold DOWN, never up into a short.
            MarketExitShares(position, sell, TradeOrderSource.UmmTakeProfit);
            AddMessage(position.Symbol + " up " + gain.ToString("0.##") + "% - profit take " + (idx + 1) + " of " + trail.Gains.Length + ": selling " + sell.ToString("0.##") + " of " + curAbs.ToString("0.##") + " share(s), " + (curAbs - sell).ToString("0.##") + " still running.");

            // A take banks a profit, so it is the strongest proof that the position has
            // moved our way: the high-water mark is set so the trailing stop sits at least
            // at breakeven, and the trail is armed so the stop follows the price from here.
            trail.HighWater = trail.IsLong ? Math.Max(trail.HighWater, trail.Entry / (decimal.One - trail.TrailPercent / new decimal(100))) : Math.Min(trail.HighWater, trail.Entry / (decimal.One + trail.TrailPercent / new decimal(100)));
            trail.Armed = true;
            return true;
        }

        /// <summary>
        /// If the stop's size no longer matches the position's (after a partial fill or
        /// a profit take), resize the stop to the position.
        /// </summary>
        private void ResizeStopToPosition(Position position, TradeOrder stop)
        {
            if (position == null || stop == null)
                return;
            decimal curAbs = Math.Abs(position.Shares);
            if (curAbs <= decimal.Zero || stop.Shares == curAbs)
                return;
            // Only the size changes. The price, type and time in force are passed through as the
            // stop already has them.
            ModifyStop(stop, position, stop.TradeType, stop.StopPrice ?? decimal.Zero, stop.LimitPrice, curAbs, stop.TimeInForce ?? "DAY");
            AddMessage(position.Symbol + ": stop resized to " + curAbs.ToString("0.##") + " share(s) to match the position.");
        }

        /// <summary>Called each interval. Raise the stop as the high-water mark makes new highs for each trailed position.</summary>
        internal void RunTrailingStops()
        {
            if (_trails.Count == 0)
                return;
            foreach (var entry in _trails.ToList())
            {
                var trail = entry.Value;
                // A trail is matched by account plus symbol. When the position goes flat or
                // disappears, the trail is removed below.
                var position = _positions.ToList().FirstOrDefault(p => p != null && TrailKey(p) == entry.Key && decimal.Zero != p.Shares);
                if (position == null)
                {
                    _trails.Remove(entry.Key);
                    continue;
                }
                var price = position.Last;
                if (price <= decimal.Zero)
                    continue;
                // highest (longs) / lowest (shorts) price since entry
                if (trail.IsLong ? price > trail.HighWater : price < trail.HighWater)
                    trail.HighWater = price;

                // the take-profit levels are checked on every pass, armed or not
                TakeProfitIfDue(position, trail, price);

                // gain % from entry to the high-water mark in the position's direction
                decimal gainPct = trail.IsLong
                    ? (trail.HighWater - trail.Entry) / trail.Entry * new decimal(100)
                    : (trail.Entry - trail.HighWater) / trail.Entry * new decimal(100);

                if (!trail.Armed)
                {
                    if (gainPct < trail.ActivatePercent)
                        continue;
                    trail.Armed = true;
                    AddMessage(position.Symbol + ": trailing armed - " + gainPct.ToString("0.##") + "% ahead, stop will follow " + trail.TrailPercent.ToString("0.##") + "% behind.");
                }

                // For example, a long with a high-water mark of 50 and a 3% trail gives a stop of
                // 48.50. A short with a low-water mark of 50 gives 51.50.
                decimal newStop = trail.IsLong
                    ? trail.HighWater * (decimal.One - trail.TrailPercent / new decimal(100))
                    : trail.HighWater * (decimal.One + trail.TrailPercent / new decimal(100));
                newStop = TickRound(newStop);
                if (newStop <= decimal.Zero)
                    continue;

                var stops = WorkingStops(position);
                // Once a trail has no resting stop to follow, it is dropped. It does not place a
                // new stop.
                if (stops.Count == 0)
                {
                    _trails.Remove(entry.Key);
                    AddMessage(position.Symbol + ": no stop at the broker any more - no longer trailing it.");
                    continue;
                }
                // WorkingStops is sorted newest first, so only the most recently created stop is
                // trailed. Any older stops are left as they are.
                var stop = stops[0];
                trail.StopLocalOrderId = stop.LocalOrderId;
                decimal currentStop = stop.StopPrice ?? decimal.Zero;
                // the stop follows the position, ALWAYS - a partial fill or a part taken as
                // profit must not leave it out of step with what is actually held
                ResizeStopToPosition(position, stop);
                bool improved = trail.IsLong ? newStop > currentStop : newStop < currentStop;
                // The new stop must improve on the current one by at least 0.01, written as new
                // decimal(1,0,0,false,2). Smaller moves are skipped so the stop is not modified on
                // every tick.
                if (!improved || Math.Abs(newStop - currentStop) < new decimal(1, 0, 0, false, 2))
                    continue; // only ever move the stop in the trade's favour

                ModifyStop(stop, position, stop.TradeType, newStop, stop.LimitPrice, Math.Abs(position.Shares), stop.TimeInForce ?? "DAY");
                AddMessage(position.Symbol + ": trailing stop moved to " + newStop.ToString("0.00##") + " (high " + trail.HighWater.ToString("0.00##") + ").");
            }
        }
        /// <summary>Every live position, for the Money Machine's position reconcile.</summary>
        internal List<Position> AllPositions()
        {
            return _positions.ToList().Where(p => p != null).ToList();
        }

        /// <summary>The positions the Money Machine is trailing.</summary>
        internal List<Position> TrailedPositions()
        {
            return _positions.ToList().Where(p => p != null && _trails.ContainsKey(TrailKey(p))).ToList();
        }

        /// <summary>
        /// Stop managing a position from here. The stop already resting at the broker
        /// stays exactly where it is - this only stops the software moving it, or taking
        /// profit out of the position behind the operator's back.
        /// </summary>
        internal void StopTrailing(IEnumerable<Position> positions)
        {
            if (positions == null)
                return;
            int released = 0;
            foreach (var position in positions.ToList())
            {
                if (position != null && _trails.Remove(TrailKey(position)))
                    released++;
            }
            if (released > 0)
                AddMessage("[Money Machine] No longer trailing " + released + " position" + (1 == released ? "" : "s") + " - the stops already at the broker stay where they are.");
        }
        /// <summary>Round to a valid IBKR tick; above $1 that is 0.01, below it 0.0001.</summary>
        internal static decimal TickRound(decimal price)
        {
            if (price <= decimal.Zero)
                return price;
            // Midpoints round away from zero. For example, 12.345 becomes 12.35 and 0.12345
            // becomes 0.1235.
            return price >= decimal.One ? Math.Round(price, 2, MidpointRounding.AwayFromZero) : Math.Round(price, 4, MidpointRounding.AwayFromZero);
        }

        /// <summary>Open stop/stop-limit orders that would close this position (opposite side, same account) - how to recover a stop after a restart.</summary>
        internal List<TradeOrder> WorkingStops(Position position)
        {
            if (position == null || position.Shares == decimal.Zero)
                return new List<TradeOrder>();
            bool closingIsBuy = position.Shares < decimal.Zero;
            return OpenOrders(position.Symbol).Where(o =>
                o.Account == position.Account && o.Buy == closingIsBuy &&
                (o.TradeType == TradeType.Stop || o.TradeType == TradeType.StopLimit))
                .OrderByDescending(o => o.Created).ToList();
        }

        internal void PlaceStop(Position position, TradeType type, decimal stopPrice, decimal? limitPrice, decimal shares, string timeInForce)
        {
            var account = position?.Account;
            if (account?.Broker == null || shares <= decimal.Zero)
                return;
            if (RefuseIfDown(account.Broker, "Stop for " + position.Symbol))
                return;
            stopPrice = TickRound(stopPrice);
            if (limitPrice.HasValue)
                limitPrice = TickRound(limitPrice.Value);
            MoneyMachineSessionClass session = null;
            try
            {
                session = MoneyMachineEngineClass.Existing?.GetSessionByUserAccountID(account.UserAccountId, account.Broker.InternalCode());
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            // When CyleNia holds stops for this session, a stop request is recorded there and
            // nothing is sent to the broker.
            if (session != null && session.TimoHoldsPersonStops)
            {
                if (type == TradeType.Stop || type == TradeType.StopLimit)
                {
                    var holdError = session.TimoHoldPersonStop(position.Symbol, (double)stopPrice);
                    AddMessage(holdError == null
                        ? $"Stop held by CyleNia: {position.Symbol} at {stopPrice} - nothing rests at the broker; it sells at market if it's hit."
                        : "Stop not set for " + position.Symbol + ": " + holdError);
                    return;
                }
            }
            // The stop closes the position, so it buys for a short and sells for a long. The limit
            // price is passed only for a stop-limit.
            account.Broker.SubmitOrder(account, position.Symbol, position.Shares < decimal.Zero, type, shares,
                type == TradeType.StopLimit ? limitPrice : null, stopPrice, null, null, null, null, null, null,
                TradeOrderSource.UmmStop, position.Instrument?.SecType ?? "STK", timeInForce);
            AddMessage("Stop sent: " + (position.Shares < decimal.Zero ? "Buy" : "Sell") + $" {shares:N0} {position.Symbol} stop {stopPrice}" + (type == TradeType.StopLimit ? $" limit {limitPrice}" : ""));
        }

        internal void ModifyStop(TradeOrder stop, Position position, TradeType type, decimal stopPrice, decimal? limitPrice, decimal shares, string timeInForce)
        {
            if (stop?.Broker == null)
                return;
            if (RefuseIfDown(stop.Broker, "Stop change for " + stop.Symbol))
                return;
            stopPrice = TickRound(stopPrice);
            if (limitPrice.HasValue)
                limitPrice = TickRound(limitPrice.Value);
            // If Timo holds stops for this session's broker, a stop change is a
            // held-stop update, not a broker modify.
            MoneyMachineSessionClass session = null;
            try
            {
                session = position?.Account?.Broker == null ? null : MoneyMachineEngineClass.Existing?.GetSessionByUserAccountID(position.Account.UserAccountId, position.Account.Broker.InternalCode());
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            if (session != null && session.TimoHoldsPersonStops)
            {
                if (type == TradeType.Stop || type == TradeType.StopLimit)
                {
                    var holdError = session.TimoHoldPersonStop(position.Symbol, (double)stopPrice);
                    if (holdError == null)
                    {
                        // once Timo holds the stop, the stop order that used to rest at the broker must come OFF - else the protection is in two places
                        SendCancel(stop, TradeOrderSource.UmmStop);
                        AddMessage($"Stop moved off the broker: {position.Symbol} now held by CyleNia at {stopPrice}; the broker stop is cancelled.");
                    }
                    else
                        AddMessage("Stop not moved for " + position.Symbol + ": " + holdError);
                    return;
                }
            }
            // The time-in-force comparison ignores case and treats null as empty.
            if (stop.TradeType != type || !string.Equals(stop.TimeInForce ?? "", timeInForce ?? "", StringComparison.OrdinalIgnoreCase))
            {
                // a change of stop TYPE or WINDOW cannot be modified in place: cancel and re-place,
                // but a cancel the broker failed to take leaves the old stop working, so none is re-placed
                if (!SendCancel(stop, TradeOrderSource.UmmStop) && OrderCancelScope.WhyNotHandedOver(stop, WhyCannotSend) == null)
                    return;
                PlaceStop(position, type, stopPrice, limitPrice, shares, timeInForce);
                return;
            }
            // This is a copy of the resting order, changed only in stop price and size, and sent
            // as a modify.
            var modified = new TradeOrder(stop) { StopPrice = stopPrice, Shares = shares };
            if (type == TradeType.StopLimit)
                modified.LimitPrice = limitPrice;
            stop.Broker.ModifyOrder(modified);
            AddMessage($"Stop updated: {stop.Symbol} stop {stopPrice}" + (type == TradeType.StopLimit ? $" limit {limitPrice}" : "") + $", {shares:N0} shares");
        }

        /// <summary>
        /// Move one order's limit price to <paramref name="newLimit"/>, modified IN PLACE.
        /// The price is ticked, and a move to a higher price is re-tested against the
        /// Order Maximum. Returns a short text saying what happened, for the caller to show.
        /// </summary>
        internal string MoveLimitPrice(TradeOrder order, decimal newLimit, string why = "from the Limit Order Matrix")
        {
            if (order == null)
                return "No order";
            var what = order.Symbol + " " + (order.Buy ? "buy" : "sell") + " limit";
            // An order the operator never saw CONFIRM is not resting as far as this
            // client knows - the broker may have REFUSED it, and there is then nothing
            // to move.
            if (TradeOrder.IsListOnlyId(order.LocalOrderId))
            {
                AddMessage("Move " + what + " NOT sent: the entry was never confirmed, so it may or may not be working at the broker. Check the broker's own orders, and cancel it there if it is working.");
                return "NOT sent - never confirmed: check the broker's own orders";
            }
            if (!order.IsLive || order.TradeType != TradeType.Limit)
            {
                AddMessage("Move " + what + " IGNORED: the order is no longer a working limit");
                return "It is no longer working";
            }
            if (order.Broker == null || !order.Broker.IsConnected())
            {
                AddMessage("Move " + what + " IGNORED: " + (order.Broker == null ? "no broker" : order.Broker.Name() + " is not connected"));
                return "Its broker is not connected";
            }
            decimal limit = TickRound(newLimit);
            // After ticking, a price equal to the current one, or a price of zero or below, sends
            // nothing.
            if (limit <= decimal.Zero || limit == order.LimitPrice)
                return "Same price - nothing sent";

            decimal? oldLimit = order.LimitPrice;

            // A move to a higher price raises the order's value, so it is re-tested
            // against the Order Maximum; a move to a lower price never is.
            if (limit > oldLimit && !Robot.ValidateOrderMaximums(limit * order.Shares, order.Shares, out var overMax))
            {
                AddMessage("Move " + what + " NOT sent: " + overMax);
                return "NOT sent - over the Order Maximum";
            }

            var modified = new TradeOrder(order) { LimitPrice = limit };
            // IN PLACE - never cancel-and-replace.
            order.Broker.ModifyOrder(modified);
            AddMessage("Limit moved: " + what + " " + oldLimit + " -> " + limit + " (" + why + ")");
            QueueChartOrdersRefresh(order.Symbol);
            return "Sent: " + LimitOrderMatrixMath.PriceText(limit);
        }

        /// <summary>
        /// Send a cancel for one working order. Refused, with a message, when
        /// OrderCancelScope says it cannot be handed to the broker; otherwise sent and,
        /// for most sources, watched until the broker CONFIRMS.
        /// </summary>
        /// <param name="order">The order to cancel.</param>
        /// <param name="source">Standard source recorded against the cancel; typically TraderCancel.</param>
        /// <returns>True if a cancel request was actually sent to the broker.</returns>
        internal bool SendCancel(TradeOrder order, TradeOrderSource source)
        {
            if (order == null)
                return false;
            var what = order.Symbol + " " + order.TradeType?.ToString() + " order " + (string.IsNullOrEmpty(order.OrderId) ? "(no id)" : order.OrderId) + " [" + source.ToString() + "]";
            var fault = OrderCancelScope.WhyNotHandedOver(order, WhyCannotSend);
            if (fault != null)
            {
                AddMessage(order.Broker == null ? "Cancel NOT sent: " + what + " - " + fault : "Cancel of " + what + " NOT sent: " + fault + ".");
                return false;
            }
            try
            {
                order.Broker.CancelOrder(order, source);
            }
            catch (Exception ex)
            {
                AddMessage("Cancel FAILED to send: " + what + " - " + ex.Message);
                // The failure is reported and false is returned, so a caller such as CancelOrders
                // goes on with the rest of the batch.
                return false;
            }
            AddMessage("Cancel sent: " + what);
            // These sources are not watched one by one.
            switch (source)
            {
                case TradeOrderSource.ForceToClose:
                case TradeOrderSource.UmmCancelAllOrders:
                    break;
                default:
                    // Anything else is watched: a cancel that does not take effect
                    // must never go unannounced.
                    WatchCancel(order, what);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Tell the operator - loudly - when a cancel they asked for has NOT taken effect
        /// within CancelConfirmSeconds.
        /// </summary>
        /// <remarks>
        /// A broker's own order-cancel answer does not land at a fixed beat after it is
        /// asked: a cancel aimed at the exchange outlasts the round trip to the broker,
        /// and an order already chosen for a fill is mid-fill and refuses the cancel
        /// outright. This window is the tail of all of those together, not the
        /// acknowledgement time.
        /// </remarks>
        private void WatchCancel(TradeOrder order, string what)
        {
            if (order == null)
                return;
            // One timer per ORDER, replacing any pending one: a re-cancel of the same
            // order must push the check out, not stack a second watch that could fire twice.
            Timer timer = null;
            // The timer fires once, CancelConfirmSeconds * 1000 ms after creation; for example, 5
            // seconds becomes 5000. Timeout.Infinite means it never repeats, and the callback runs
            // on a thread-pool thread.
            timer = new Timer(_ =>
            {
                try
                {
                    var status = order.Status;
                    // Canceled, Filled or Rejected all mean the order is no longer working, so
                    // none of them is reported. Any other status, PendingCancel included, is
                    // reported as unconfirmed.
                    if (status != TradeOrderStatus.Canceled && status != TradeOrderStatus.Filled && status != TradeOrderStatus.Rejected)
                        AddMessage("NOT CONFIRMED: the broker hasn't confirmed the cancel of " + what + " after " + CancelConfirmSeconds + " seconds (it still says " + status + ") - check the order at the broker.");
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }
                finally
                {
                    // The timer removes its own slot when it fires. If a later re-cancel has
                    // already replaced this timer, that newer pending timer is disposed instead,
                    // so at most one report is made per order.
                    if (_cancelWatches.TryRemove(order, out var pending))
                        pending.Dispose();
                }
            }, null, CancelConfirmSeconds * 1000, Timeout.Infinite);
            // A watch already pending on this order? (grab it BEFORE seizing the slot -
            // TryRemove reads the current occupant, so removing after the swap would
            // read our own, not-yet-running timer)
            if (_cancelWatches.TryRemove(order, out var earlier))
                earlier.Dispose();
            _cancelWatches[order] = timer;
        }

        /// <summary>Cancel a batch of orders, reporting each one as it is requested.</summary>
        /// <param name="orders">The orders to cancel.</param>
        /// <param name="source">Standard source recorded against each cancel.</param>
        internal void CancelOrders(IEnumerable<TradeOrder> orders, TradeOrderSource source)
        {
            // The list is copied first, so sending cancels that change the order set cannot break
            // the loop.
            foreach (var order in orders.ToList())
                SendCancel(order, source);
        }

        /// <summary>
        /// Cancel the working orders on one symbol - or on every symbol - of one account,
        /// through OrderCancelScope.Sweep. Each cancel goes out through SendCancel, so it
        /// is refused when it cannot be handed over and watched to CONFIRMATION - the same
        /// standard as the client's other cancels.
        /// </summary>
        /// <param name="symbol">The ticker to sweep, e.g. VSME.</param>
        /// <param name="account">The exact account whose orders to cancel (pass the selected account).</param>
        /// <param name="source">Standard source recorded against each cancel.</param>
        /// <param name="requestsSent">Outputs the number of cancel requests successfully submitted.</param>
        /// <param name="cancelsFailed">Outputs the number of order-level cancel attempts that failed.</param>
        /// <returns>The result of OrderCancelScope.Sweep.</returns>
        internal bool CancelOrdersForSymbol(string symbol, Account account, TradeOrderSource source, out int requestsSent, out int cancelsFailed)
        {
            // OrderCancelScope holds the account rule in one place.
            return OrderCancelScope.Sweep(_orders.ToList(), symbol, account, source, order => SendCancel(order, source), msg => AddMessage(msg), out requestsSent, out cancelsFailed, WhyThisCancelWillNotGo);
        }

        /// <summary>Why a cancel of this order would not be handed to the broker, or null.</summary>
        private string WhyThisCancelWillNotGo(TradeOrder order)
        {
            return OrderCancelScope.WhyNotHandedOver(order, WhyCannotSend);
        }
    }
}
