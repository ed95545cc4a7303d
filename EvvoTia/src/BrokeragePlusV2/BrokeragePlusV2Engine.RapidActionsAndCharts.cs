using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Threading;
using Action = System.Action;
using TIProGUI = CyleNia.TIProGUI;
using RowData = CyleNia.MiscSupport.RowData;

namespace EvvoTia.BrokeragePlusV2
{
    public partial class BrokeragePlusV2Engine : CyleNia.Extensions.IMainProgram, ITradingHost
    {
        internal RapidActionReport ApplyRapidPositionAction(Position position, double percentage,
            CyleNia.TIProGUI.TradeOrderSource source)
        {
            int cancelRequestsSent = 0;
            int cancelsStillWorking = 0;
            // A null position is a no-op report, not a refusal, so nothing is written to the
            // journal.
            if (position == null)
            {
                return RapidActionReport.Nothing();
            }
            // A second press while an exit is still pending is reported but never sent, so the
            // same exit cannot go out twice.
            if (ExitPending(position))
            {
                return new RapidActionReport(RapidActionOutcome.AlreadyPending, SayExitAlreadyPending(position),
                    position.Symbol, EngineTradingBackend.KeyOf(position.Account) ?? "", source);
            }
            if (!OrderCancelScope.CanIdentify(position.Account))
            {
                AddMessage("Not sending order: " + position.Symbol + "; this position has no account we can identify" +
                           ", so there is nothing to send the order on. Reconnect the broker and try again.");
                return RefusedNow(position, source, position.Symbol + ": this position has no account we can" +
                    " identify, so nothing was sent. Reconnect the broker and try again.", cancelRequestsSent);
            }
            // True when the percentage and the position have the same sign, for example Shares 100
            // with percentage 50, or Shares -100 with percentage -50. The same flag is passed as
            // the buy side of the market order below, so it decides both the wording and the
            // direction.
            bool actionIsAdd = percentage < 0 && position.Shares < 0 || percentage > 0 && 0 < position.Shares;
            // Robot works out the share count from the position and the percentage. Zero is
            // refused just below.
            decimal shares = Robot.GetShares(position, percentage);
            if (shares == 0)
            {
                AddMessage("Not sending order: " + position.Symbol + "; for 0 Shares");
                return RefusedNow(position, source, position.Symbol + ": that works out at 0 shares, so nothing" +
                    " was sent.", cancelRequestsSent);
            }
            // Notional of the intended order: used only for the dollar ceiling. 
            decimal notional = position.Instrument != null ? shares * position.Instrument.Last : 0m;
            // The fractional minimum applies only when the account has fractional trading enabled.
            if (position.Account.FractionalTrading.Enabled && shares < position.Account.FractionalTrading.MinimumShares)
            {
                AddMessage("Not sending order: " + position.Symbol + "; Fraction Share Quantity is Less Than the Minimum");
                return RefusedNow(position, source, position.Symbol + ": below this account's minimum fractional" +
                    " share quantity, so nothing was sent.", cancelRequestsSent);
            }
            if (!Robot.ValidateOrderMaximums(notional, shares, out string maximumsProblem))
            {
                AddMessage("Not sending order: " + position.Symbol + "; " + maximumsProblem);
                return RefusedNow(position, source, position.Symbol + ": " +
                    (maximumsProblem ?? "").TrimEnd('.', ' ') + ", so nothing was sent.", cancelRequestsSent);
            }
            // Filled in before the broker-down checks and the send, which both read
            // position.Broker.
            if (position.Broker == null && position.Account != null)
            {
                // A position without a broker takes its account's broker.
                position.Broker = position.Account.Broker;
            }
            // With no instrument the order is sent as a stock.
            string secType = position.Instrument != null ? position.Instrument.SecType : "STK";
            // This is true when the order goes against the position's sign. With Shares -100 and a
            // buy it is an exit; with Shares 100 and a sell it is an exit. A flat position is
            // never an exit.
            bool exitForHaltResolution = decimal.Zero != position.Shares
                                         && actionIsAdd == position.Shares < decimal.Zero;
            if (HaltWatch.Halted(position.Symbol) == true)
            {
                // The key is account, symbol and source, so adds on a halted symbol are gated
                // separately for each button on each account.
                string intentKey = position.Account.Name + "|" + position.Symbol + "|" + source;
                // Only adds are gated during a halt. An exit always goes on and only gets a line
                // in the journal.
                if (!exitForHaltResolution
                    && !HaltWatch.AddMayGo(intentKey, DateTime.Now))
                {
                    AddMessage(HaltWatch.HeldBackLine(position.Symbol));
                    return RefusedNow(position, source, HaltWatch.HeldBackLine(position.Symbol), cancelRequestsSent);
                }
                if (exitForHaltResolution)
                {
                    AddMessage(HaltWatch.ExitWaitsLine(position.Symbol));
                }
            }
            if (RefuseIfDown(position.Broker, (exitForHaltResolution ? "Exit for " : "Add to ") + position.Symbol,
                out string quietReason))
            {
                return RefusedNow(position, source, quietReason, cancelRequestsSent);
            }
            // Only the close and after-market buttons cancel the symbol's working orders first.
            // Other sources send the market order beside whatever is already working.
            if (source is CyleNia.TIProGUI.TradeOrderSource.CloseButton
                || source is CyleNia.TIProGUI.TradeOrderSource.OnAfterMarketButton)
            {
                if (!CancelOrdersForSymbol(position.Symbol, position.Account, source,
                        out cancelRequestsSent, out cancelsStillWorking))
                {
                    // A protective order could not be canceled, and the journal has already said which one.
                    // Sending the market order now would put a second order in behind it, so it is held back.
                    return RefusedNow(position, source, position.Symbol + ": a working order could not be" +
                        " canceled, so the " + (exitForHaltResolution ? "exit" : "order") +
                        " was NOT sent. The journal says which order.", cancelRequestsSent);
                }
            }
            // Checked again: if the broker stopped while the cancels were going out, the market
            // order is not sent. The cancels themselves remain.
            if (RefuseIfDown(position.Broker, (exitForHaltResolution ? "Exit for " : "Add to ") + position.Symbol,
                out quietReason))
            {
                // The refusal comes after cancels have gone out, so the journal is told that
                // protection may already be gone.
                if (0 < cancelRequestsSent)
                {
                    AddMessage(position.Symbol + ": " + cancelRequestsSent.ToString() + " cancel request" +
                        (1 == cancelRequestsSent ? " had" : "s had") +
                        " already gone out before that, so this position may no longer have a protective order" +
                        " - check the Orders tab.");
                }
                return RefusedNow(position, source, quietReason, cancelRequestsSent);
            }
            // From here the order is leaving, so it is marked pending now. The roll-back covers the
            // case where the broker refused to accept the order.
            MarkExitPending(position, source, actionIsAdd, shares);
            string sent = (exitForHaltResolution ? "Exit sent: " : "Add sent: ") + (actionIsAdd ? "Buy " : "Sell ") +
                   shares.ToString("0.##") + " " + position.Symbol + " market [" + source + "]";
            try
            {
                // If Broker is still null the call is skipped without an exception, yet the order
                // is still logged as sent.
                position.Broker?.SubmitOrder(position.Account, position.Symbol, actionIsAdd, TradeType.Market,
                    shares, null, null, null, null, null, null, null, null, source, secType, "GTC");
            }
            catch (Exception exception)
            {
                // Nothing was handed over, so drop the claim - otherwise the indicator would keep
                // saying "Sell" for a sale that is never coming. The journal says what went wrong.
                ClearExitPending(position, "send failed");
                string action = exitForHaltResolution ? "Exit" : "Order";
                AddMessage(action + " FAILED to send: " + position.Symbol + " - " + exception.Message);
                return RefusedNow(position, source, position.Symbol + ": the " + action.ToLowerInvariant() +
                    " FAILED to send; the journal has the adapter's own message.", cancelRequestsSent);
            }
            AddMessage(sent);
            // cancelsStillWorking stays 0 unless the cancel step ran and reported orders it could
            // not cancel.
            if (cancelsStillWorking == 0)
            {
                return new RapidActionReport(RapidActionOutcome.Sent, sent, position.Symbol,
                    EngineTradingBackend.KeyOf(position.Account) ?? "", source);
            }
            // The exit WAS handed to the broker, but a different order in this position may still be working.
            return new RapidActionReport(RapidActionOutcome.SentWithOrdersStillWorking,
                position.Symbol + ": exit sent, but " + cancelsStillWorking.ToString() + " working order" +
                (1 == cancelsStillWorking ? "" : "s") + " could NOT be canceled." +
                (CyleNia.TIProGUI.TradeOrderSource.OnAfterMarketButton == source
                    ? " If one of them is a stop it will ADD to your new, opposite position when it triggers" +
                      " - check the Orders tab."
                    : " If one of them is a stop, triggering it will open a NEW position on the other side" +
                      " - check the Orders tab."),
                position.Symbol, EngineTradingBackend.KeyOf(position.Account) ?? "", source);
        }

        /// <summary>the report that ends the rapid action with its ladder - cancels may already have
        /// gone out even here</summary>
        private static RapidActionReport RefusedNow(Position position, CyleNia.TIProGUI.TradeOrderSource source,
            string headline, int requestsSent)
        {
            string symbol = position?.Symbol ?? "";
            string accountKey = EngineTradingBackend.KeyOf(position?.Account) ?? "";
            // With no cancel request sent, the refusal left the broker untouched. Otherwise the
            // headline gets the warning added, for example "2 cancel requests had already gone
            // out".
            if (requestsSent <= 0)
            {
                return new RapidActionReport(RapidActionOutcome.Refused, headline, symbol, accountKey, source);
            }
            return new RapidActionReport(RapidActionOutcome.RefusedAfterCancels,
                headline + " " + requestsSent.ToString() + " cancel request" + (1 == requestsSent ? " had" : "s had") +
                " already gone out, so this position may no longer have a protective order - check the Orders tab.",
                symbol, accountKey, source);
        }

        /// <summary>Rapid path to a DAY limit order for the whole position. The limit is the
        /// reference price - bid/last/ask - moved by the offset.</summary>
        internal void LimitOutRapid(Position position, decimal offset, string reference = "Bid")
        {
            if (position.Shares == 0m)
            {
                AddMessage("Not sending limit out: " + position?.Symbol + "; the position is flat.");
                return;
            }
            var instrument = position.Instrument;
            if (instrument is null)
            {
                AddMessage("Not sending limit out: " + position.Symbol + "; no instrument, so"
                    + " there is no quote to price it from.");
                return;
            }

            // A short position is exited with a buy, a long one with a sell.
            bool isBuy = position.Shares < 0;   // short - the exit is a buy
            decimal shares = Math.Abs(position.Shares);
            // Any reference other than "Ask" or "Last" falls back to the bid.
            decimal reference0 = "Ask" == reference ? instrument.Ask : "Last" == reference ? instrument.Last : instrument.Bid;
            // A zero quote falls back first to the last price and then to the side's own quote:
            // ask for a buy, bid for a sell. If all are zero, nothing is sent.
            if (0m == reference0)
            {
                reference0 = instrument.Last;
            }
            if (0m == reference0)
            {
                reference0 = isBuy ? instrument.Ask : instrument.Bid;
            }
            if (0m == reference0)
            {
                AddMessage("Not sending limit out: " + position.Symbol + "; no price to work from.");
                return;
            }
            // A buy is priced below the reference and a sell above it. For example, a sell with
            // bid 10.00 and offset 0.05 gives 10.05 before tick rounding. A negative offset
            // reverses this.
            decimal limit = TickRound(isBuy ? reference0 - offset : reference0 + offset);
            // A large buy offset can push the limit to zero or below, so it is refused rather than
            // sent.
            if (limit <= 0m)
            {
                AddMessage("Not sending limit out: " + position.Symbol + "; that offset puts the limit at or below zero.");
                return;
            }
            if (!Robot.ValidateOrderMaximums(Convert.ToDecimal(shares) * limit, shares, out string maxProblem))
            {
                AddMessage("Not sending order: " + instrument.Symbol + "; " + maxProblem);
                return;
            }
            if (RefuseIfDown(position.Broker, "Limit out for " + position.Symbol))
            {
                return;
            }
            // The group is named after the symbol, so this exit is not tied to the bracket groups
            // keyed by order id.
            OcaGroup oca = new OcaGroup(instrument.Symbol + "-limitout"); // the exit is its own order
            // The order is marked as outside regular hours whenever the market is not open at this
            // moment. The check is made once, at send time.
            bool offRegularHours = !CyleNia.TIProGUI.GuiEnvironment.IsMarketOpenNow();
            // Outside regular hours the order is marked to work pre/post-market.
            TradingStrategy strategy = new TradingStrategy(ConnectionMaster)
            {
                Long = !isBuy,
                Name = "Limit Out", Id = "0",
                OutsideRth = offRegularHours, TimeInForce = "DAY",
            };
            position.Broker.SubmitOrder(position.Account, position.Symbol, isBuy,
                TradeType.Limit, shares, limit, null, strategy, null, null, oca,
                null, null, CyleNia.TIProGUI.TradeOrderSource.None, instrument.SecType ?? "STK",
                strategy.TimeInForce);
            AddMessage("Limit out sent: " + (isBuy ? "Buy " : "Sell ") + shares.ToString("N0") + " " + position.Symbol
                + " limit " + limit.ToString() + " (" + reference + " " + (offset < 0m ? "-" : "+") + Math.Abs(offset).ToString() + "), DAY"
                + (offRegularHours ? ", pre/post" : "") + " on " + (position.Account?.Name ?? "?") + ".");
        }
        internal void orderEntry_TradeSubmitted2(OrderEntryModel model)
        {
            // A null or zero share count leaves quietly, with no journal line.
            if (model.Shares is null || model.Shares == 0) return;

            Account account = model.OrderAccount;
            if (account?.Broker == null)
            {
                return;
            }
            if (RefuseIfDown(account.Broker, (model.Buy ? "Buy " : "Sell ") + model.Symbol))
            {
                return;
            }
            // Set by the pre/post check box.
            var brokerCode = account.Broker.InternalCode();
            var tradingStrategy = PrePostCarrier(model, brokerCode, ConnectionMaster);

            account.Broker.SubmitOrder(account, model.Symbol, model.Buy, model.TradeType,
                model.Shares.Value,
                model.TradeType == TradeType.Limit
                    || model.TradeType == TradeType.StopLimit ? model.Price : null,
                model.TradeType == TradeType.Stop
                    || model.TradeType == TradeType.StopLimit ? model.StopPrice : null,
                tradingStrategy, null, null, model.OcaGroup, model.GoodUntilTime, null,
                model.TradeOrderSource.GetValueOrDefault(),
                "STK", tradingStrategy != null ? tradingStrategy.TimeInForce : model.TimeInForce ?? "GTC");
        }
    
        /// <summary>
        /// The one decision behind the order panel's <b>Outside regular hours</b> box: for a limit
        /// order that is DAY or GTC, on a broker that reads OutsideRth off the order's strategy, a
        /// ticked box turns only this order into a pre/post-market DAY limit. Null in every other case.
        /// </summary>
        public static TradingStrategy PrePostCarrier(OrderEntryModel model, string brokerCode,
            CyleNia.TIProData.Interfaces.IConnectionMaster connectionMaster)
        {
            if (model is null || !model.FillPrePostMarket
                || model.TradeType != TradeType.Limit)
            {
                return null;
            }
            // The time-in-force comparison ignores case. A null TimeInForce fails both tests and
            // gets null back.
            if (!string.Equals(model.TimeInForce, "DAY", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(model.TimeInForce, "GTC", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            // Only brokers in RegularUnlessToldBrokers get the strategy. An unknown or empty code
            // means the box has no effect.
            if (string.IsNullOrEmpty(brokerCode)
                || !RegularUnlessToldBrokers.Contains(brokerCode))
            {
                return null;
            }
            return new TradingStrategy(connectionMaster)
            {
                Name = null, OutsideRth = true, TimeInForce = "DAY",
            };
        }

        // ------------------------------------------------------------------
        // Chart trading: order lines on the charts move or cancel this engine's orders, and the
        // shared trade requirements block tells the charts' trade buttons when they may enable
        // themselves. This engine's orders and executions feed them.
        // ------------------------------------------------------------------

        /// <summary>The account a chart sends its ladder buttons' orders on: the chosen one while its
        /// broker is still connected, else the first account with a connected broker.</summary>
        internal Account ChartTradeAccount
        {
            get
            {
                // A chosen account whose broker has dropped is passed over without being cleared,
                // so it comes back once that broker reconnects.
                if (_chartTradeAccount?.Broker != null && _chartTradeAccount.Broker.IsConnected())
                {
                    return _chartTradeAccount;
                }
                // The list is copied before it is searched. The result is null when no broker is
                // connected.
                return _accounts.ToList().FirstOrDefault(a => a.Broker != null && a.Broker.IsConnected());
            }
            set
            {
                // Setting the same account again does not rebuild the requirements or fire the
                // update event.
                if (ReferenceEquals(_chartTradeAccount, value))
                {
                    return;
                }
                _chartTradeAccount = value;
                UpdateChartTradeRequirements();
            }
        }

        /// <summary>The chart ladder buttons' share-count box: false = shares, true = dollars.</summary>
        internal bool ChartTradeQuantityIsDollars
        {
            get;
            set;
        }

        private void StartChartBridge()
        {
            TIProGUI.GuiEnvironment.OrderChartMoved = OrderChartMoved;
            StartRsTradeBridge();
            UpdateSharedOrders();
            UpdateSharedExecutions(force: true);
            UpdateChartTradeRequirements();
        }

        private void StopChartBridge()
        {
            _chartRefreshTimer?.Stop();
            // Delegate equality compares target and method, so the handler is cleared only while
            // it is still this engine's. A handler set by someone else stays.
            if (TIProGUI.GuiEnvironment.OrderChartMoved == new Action<RowData, double, double>(OrderChartMoved))
            {
                TIProGUI.GuiEnvironment.OrderChartMoved = null;
            }
            StopRsTradeBridge();
            // The charts get empty lists, never null, and the version bumps tell them to reload.
            TIProGUI.GuiEnvironment.CurrentOrders = new List<RowData>();
            System.Threading.Interlocked.Increment(ref TIProGUI.GuiEnvironment.CurrentOrdersVersion);
            TIProGUI.GuiEnvironment.CurrentExecutions = new List<RowData>();
            System.Threading.Interlocked.Increment(ref TIProGUI.GuiEnvironment.CurrentExecutionsVersion);
            TIProGUI.GuiEnvironment.TradeRequirements.SetAllFalse();
            TIProGUI.GuiEnvironment.ChartTradeRequirementsUpdated?.Invoke();
            ForEachChart(null, c => c.ClearBrowserTradeDataOnBrokerDisconnected());
        }

        /// <summary>Wholly rebuilds the requirements block: one connected broker, two configured
        /// chart strategies, two accounts.</summary>
        internal void UpdateChartTradeRequirements()
        {
            // Rebuilt from scratch every time. The long and short sides always share one account,
            // and the strategies are always reported as configured.
            bool connected = _brokerInterfaces.Values.Any(b => b.IsConnected());
            Account account = connected ? ChartTradeAccount : null;
            var r = TIProGUI.GuiEnvironment.TradeRequirements;
            r.IsBPWindowPresent = true;
            r.IsBrokerConnected = connected;
            r.ChartLongStrategyConfigured = true;
            r.ChartShortStrategyConfigured = true;
            r.IsAccountLongConfigured = account != null;
            r.IsAccountShortConfigured = account != null;
            r.LongAccountName = account?.Name ?? string.Empty;
            r.ShortAccountName = account?.Name ?? string.Empty;
            TIProGUI.GuiEnvironment.ChartTradeRequirementsUpdated?.Invoke();
        }

        /// <summary>Takes a snapshot of this program's open orders for the charts to read - never
        /// the live rows themselves - and bumps the version the charts watch.</summary>
        private void UpdateSharedOrders()
        {
            // The order list is copied before it is projected, so the charts never hold the live
            // rows. A new list replaces the old one instead of changing it.
            TIProGUI.GuiEnvironment.CurrentOrders = _orders.ToList().Select(o => o.ToRowData()).ToList();
            System.Threading.Interlocked.Increment(ref TIProGUI.GuiEnvironment.CurrentOrdersVersion);
        }

        /// <summary>The execution snapshot; its version is bumped when forced or when the number of
        /// rows changed.</summary>
        private void UpdateSharedExecutions(bool force = false)
        {
            List<RowData> snapshot = _executions.ToList().Select(x => x.ToRowData()).ToList();
            int oldCount = TIProGUI.GuiEnvironment.CurrentExecutions?.Count ?? 0;
            TIProGUI.GuiEnvironment.CurrentExecutions = snapshot;
            // Without force, the version moves only when the row count changes. An update to an
            // existing execution with the same count does not bump it.
            if (force || snapshot.Count != oldCount)
            {
                System.Threading.Interlocked.Increment(ref TIProGUI.GuiEnvironment.CurrentExecutionsVersion);
            }
        }

        /// <summary>Trailing-edge coalescing: order traffic comes in bursts that would otherwise
        /// rebuild every chart's tables per message, so the refresh waits 150 milliseconds. A
        /// symbol-less change is ignored.</summary>
        private void QueueChartOrdersRefresh(string symbol)
        {
            // A change with no symbol would match no chart, so it is dropped.
            if (string.IsNullOrEmpty(symbol)) return;
            _chartOrderSymbols.Add(symbol);
            StartChartRefreshTimer();
        }

        private void QueueChartTradeRefresh(string symbol)
        {
            if (string.IsNullOrEmpty(symbol)) return;
            _chartTradeSymbols.Add(symbol);
            StartChartRefreshTimer();
        }

        private void StartChartRefreshTimer()
        {
            if (_chartRefreshTimer is null)
            {
                // The timer is created lazily on the dispatcher at background priority, so ticks
                // run on that thread after the work with higher priority.
                _chartRefreshTimer = new DispatcherTimer(DispatcherPriority.Background, _dispatcher)
                {
                    Interval = TimeSpan.FromMilliseconds(150),
                };
                _chartRefreshTimer.Tick += (_, __) => FlushChartRefresh();
            }
            // A running timer is not restarted. The flush therefore comes about 150 ms after the
            // first queued change, however long the burst lasts.
            if (!_chartRefreshTimer.IsEnabled) _chartRefreshTimer.Start();
        }

        private void FlushChartRefresh()
        {
            // Stopped first, so each queued batch gets exactly one flush.
            _chartRefreshTimer.Stop();
            if (_chartOrderSymbols.Count > 0)
            {
                UpdateSharedOrders();
                // The symbols are copied before the set is cleared. Symbols queued during the
                // chart calls wait for the next tick.
                var symbols = new HashSet<string>(_chartOrderSymbols);
                _chartOrderSymbols.Clear();
                ForEachChart(symbols, c => c.RefreshOrders());
            }
            if (_chartTradeSymbols.Count > 0)
            {
                UpdateSharedExecutions();
                var symbols = new HashSet<string>(_chartTradeSymbols);
                _chartTradeSymbols.Clear();
                ForEachChart(symbols, c => c.RefreshTradeData());
            }
        }

        /// <summary>Refreshes the position P&amp;L on the charts of every symbol with an open position.</summary>
        private void RefreshChartsPositionPnL()
        {
            // Flat positions are skipped. A symbol held on two accounts appears once.
            var symbols = new HashSet<string>(_positions.ToList().Where(p => p.Shares != 0).Select(p => p.Symbol));
            if (symbols.Count > 0) ForEachChart(symbols, c => c.RefreshPositionPnL());
        }

        private void ForEachChart(HashSet<string> symbols, Action<TIProGUI.Charts> action)
        {
            List<TIProGUI.Charts> charts;
            // If the chart list cannot be read, the whole pass is skipped.
            try { charts = TIProGUI.Charts.GetAllOpenCharts(); } catch { return; }
            foreach (var chart in charts)
            {
                // A null symbol set means every open chart.
                if (symbols != null && !symbols.Contains(chart.Symbol)) continue;
                // One chart failing does not stop the others from being refreshed.
                try { action(chart); } catch (Exception ex) { ex.ToString(); }
            }
        }

        /// <summary>A chart line's move, as a new price, or NaN for "cancel". Every line maps to
        /// exactly one send: a whole-order cancel, or a price modify (limit, stop, or trailing-stop
        /// distance).</summary>
        private void OrderChartMoved(RowData chartData, double newPrice, double lastPrice)
        {
            // Chart callbacks can come from another thread, so all the work happens on the
            // engine's thread.
            InvokeIfRequired(() =>
            {
                string act = double.IsNaN(newPrice) ? "Cancel" : "Move";
                var order = chartData?.GetAsObject("object") as TradeOrder;
                if (order is null)
                {
                    AddMessage(act + " from the chart IGNORED: the chart line carried no order"
                               + (chartData is null ? " (no row data at all)" : " in its \"object\" slot"));
                    return;
                }
                // The entry was never confirmed, so there may be no broker order to act on: say that
                // instead, and leave the broker untouched.
                if (TradeOrder.IsListOnlyId(order.LocalOrderId))
                {
                    AddMessage(act + " from the chart NOT sent: " + order.Symbol + " - the entry was never"
                               + " confirmed, so it may or may not be working at the broker. Check the broker's"
                               + " own orders, and cancel it there if it is working.");
                    return;
                }
                if (order.Broker is null)
                {
                    AddMessage(act + " from the chart IGNORED: " + order.Symbol + " " + order.TradeType + " order "
                               + (string.IsNullOrEmpty(order.OrderId) ? "(no id)" : order.OrderId)
                               + " has no broker - it is probably not this host's order");
                    return;
                }
                if (!order.Broker.IsConnected())
                {
                    AddMessage(act + " from the chart IGNORED: " + order.Symbol + " " + order.TradeType + " order "
                               + (string.IsNullOrEmpty(order.OrderId) ? "(no id)" : order.OrderId)
                               + " - its broker is not connected");
                    return;
                }
                // NaN is the chart asking to CANCEL the order the line represents.
                if (double.IsNaN(newPrice))
                {
                    SendCancel(order, (CyleNia.TIProGUI.TradeOrderSource)5);
                    return;
                }
                TradeOrder edit = new TradeOrder(order);
                decimal p = (decimal)newPrice;
                // Rounded to the instrument's minimum move, or to 0.01 when there is no
                // instrument.
                decimal price = BrokerManager.RoundToNearest(p, order.Instrument?.MinMove ?? 0.01);
                // A stop-limit move changes the limit if it differs. The stop is changed only when
                // the limit already matches the price, so each move sends at most one modify.
                if ((order.TradeType == TradeType.Limit || order.TradeType == TradeType.StopLimit)
                    && price != order.LimitPrice)
                {
                    edit.LimitPrice = price;
                    order.Broker.ModifyOrder(edit);
                }
                else if ((order.TradeType == TradeType.Stop || order.TradeType == TradeType.StopLimit)
                    && price != order.StopPrice)
                {
                    edit.StopPrice = price;
                    order.Broker.ModifyOrder(edit);
                }
                else if (order.TradeType == TradeType.TrailingStop)
                {
                    // A trailing stop is a distance from the last price, so moving its line edits
                    // the distance.
                    decimal distance = Math.Abs(price - (decimal)lastPrice);
                    if (distance != order.TrailingStopDistance)
                    {
                        edit.TrailingStopDistance = distance;
                        order.Broker.ModifyOrder(edit);
                    }
                }
                // The charts are refreshed even when no modify was sent, which puts a line dragged
                // to the same price back in place.
                QueueChartOrdersRefresh(order.Symbol);
            });
        }

        /// <summary>Bracket orders for a chart entry: a limit target and a stop loss on the other
        /// side of the entry, sharing one OCA group, DAY.</summary>
        internal void AddBracketOrdersToTrade(string localOrderId, double? targetPrice, double? stopLossPrice,
            string ocaGroupKey = null)
        {
            if (string.IsNullOrEmpty(localOrderId) || (!targetPrice.HasValue && !stopLossPrice.HasValue))
            {
                return;
            }
            // An unknown id leaves the entry null, and the check below returns quietly.
            TradeOrder entry = _orders.ToList().FirstOrDefault(o => o.LocalOrderId == localOrderId);
            if (entry != null && TradeOrder.IsListOnlyId(entry.LocalOrderId))
            {
                AddMessage("Bracket for " + entry.Symbol + " NOT sent: the entry was never confirmed, so it"
                           + " may or may not be working at the broker. Check the broker's own orders first.");
                return;
            }
            // A missing broker, a missing account or a share count of zero or less sends nothing
            // and writes nothing to the journal.
            if (entry?.Broker is null || entry.Account is null || entry.Shares <= 0)
            {
                return;
            }
            // A bracket is TWO more orders, so a down broker refuses it as a whole.
            if (RefuseIfDown(entry.Broker, "Bracket for " + entry.Symbol))
            {
                return;
            }
            // The brackets take the side opposite to the entry: a buy entry gets sell target and
            // stop orders.
            bool closesPosition = !entry.Buy;
            // The tick comes from the stock instrument, or is 0.01 when there is none.
            double minMove = GetInstrument(entry.Symbol, "STK")?.MinMove ?? .01;
            // Without a key the group is the entry's local id, so a filled target or stop cancels
            // the other.
            var group = new OcaGroup(string.IsNullOrEmpty(ocaGroupKey) ? localOrderId : ocaGroupKey);
            // Each leg is checked on its own. A price of zero or less drops that leg, and the
            // other is still sent.
            if (targetPrice.HasValue && targetPrice.Value > 0)
            {
                entry.Broker.SubmitOrder(entry.Account, entry.Symbol, closesPosition, TradeType.Limit,
                    entry.Shares, BrokerManager.RoundToNearest((decimal)targetPrice.Value, minMove), null, null, null, null,
                    group, null, null, TIProGUI.TradeOrderSource.OrderChart, "STK", "DAY");
            }
            if (stopLossPrice.HasValue && stopLossPrice.Value > 0)
            {
                entry.Broker.SubmitOrder(entry.Account, entry.Symbol, closesPosition, TradeType.Stop,
                    entry.Shares, null, BrokerManager.RoundToNearest((decimal)stopLossPrice.Value, minMove), null, null, null,
                    group, null, null, TIProGUI.TradeOrderSource.OrderChart, "STK", "DAY");
            }
        }

        /// <summary>Save the connected brokers' internal codes to the robot settings. Called on
        /// broker connect and disconnect.</summary>
        private void SaveConnectedBrokers()
        {
            // A clean shutdown must not look like every broker logging out.
            if (_shuttingDown) return;
            try
            {
                // The sim goes on the list only when simulated trading is connected.
                var codes = _brokerInterfaces.Values.Where(b => b.IsConnected() && b.InternalCode() != "PAP")
                    .Select(b => b.InternalCode()).ToList();
                if (SimulatedTradingConnected)
                {
                    codes.Add("PAP");
                }
                // The list saved is the connected codes merged with the live-drop codes, so a
                // broker that dropped can be reconnected next time.
                new RobotSettings("Robot") { ConnectedBrokers = LiveConnections.ReconnectList(codes, _liveDrops.Codes) }.Save();
            }
            catch (Exception ex)
            {
                ex.ToString(); // swallow - a failed save must not break a connect/disconnect
            }
        }

        internal List<IBroker> AllBrokers => _brokerInterfaces.Values.ToList();
        internal List<IBroker> ConnectedBrokers =>
            _brokerInterfaces.Values.Where(b => b.IsConnected()).ToList();

        /// <summary>The state summary: which brokers are connected, how many Money Machine sessions
        /// are running and how many panels are open. Null when there is nothing to report.</summary>
        internal string Holding
        {
            get
            {
                var parts = new List<string>();
                // The simulator does not count as a connected broker in the summary.
                var brokers = ConnectedBrokers.Where(b => !SimAlwaysOn.IsSim(b.InternalCode())).ToList();
                if (brokers.Count > 0)
                {
                    parts.Add(brokers.Count == 1
                        ? brokers[0].Name() + " is connected"
                        : brokers.Count.ToString() + " brokers are connected");
                }
                // A missing engine or session list counts as zero sessions running.
                int runningSessions = MoneyMachineEngineClass.Existing?.Sessions?.Count(s => s?.AutoTradingRunning is true) ?? 0;
                if (runningSessions > 0)
                {
                    parts.Add(runningSessions == 1
                        ? "a Money Machine session is running"
                        : runningSessions.ToString() + " Money Machine sessions are running");
                }
                int panels = BrokeragePlusV2PanelWindow.OpenCount;
                if (panels > 0)
                {
                    parts.Add(panels == 1 ? "a Brokerage Plus panel is open" : panels.ToString() + " Brokerage Plus panels are open");
                }
                // Null rather than an empty string when nothing is connected, running or open.
                return parts.Count == 0 ? null : string.Join(", ", parts);
            }
        }

        private void OnBrokerConnectionChanged(IBroker broker)
        {
            bool nowConnected = false;
            // A broker that throws while being asked counts as disconnected.
            try { nowConnected = broker?.IsConnected() == true; } catch (Exception ex) { ex.ToString(); }
            PositionLog.Log(this, (nowConnected ? "CONNECTED    " : "disconnected ") + (broker?.InternalCode() ?? "<null>")
                + " held=" + _positions.Count.ToString()
                + " accounts=" + _accounts.Count.ToString());
            // Saved at once on the calling thread, then saved again on the engine's thread if
            // noting the live connection changed the drop list.
            SaveConnectedBrokers();
            InvokeIfRequired(() =>
            {
                _liveFills.ConnectionChanged(broker, nowConnected);
                if (NoteLiveConnection(broker, nowConnected))
                {
                    SaveConnectedBrokers();
                }
                // A broker is forgotten only on disconnect, before the requirements are rebuilt so
                // that its accounts no longer qualify.
                if (!nowConnected) ForgetBroker(broker);
                UpdateChartTradeRequirements();
                // Only when no broker at all is left connected are the shared snapshots reset and
                // the charts' trade data cleared.
                if (!_brokerInterfaces.Values.Any(b => b.IsConnected()))
                {
                    UpdateSharedOrders();
                    UpdateSharedExecutions(force: true);
                    ForEachChart(null, c => c.ClearBrowserTradeDataOnBrokerDisconnected());
                }
            });
        }
    }

    }
