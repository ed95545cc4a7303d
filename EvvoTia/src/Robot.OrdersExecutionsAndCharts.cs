/*
 * Handles broker order and execution callbacks for the Robot form. It keeps the _orders,
 * _executions and _positions lists and the shared GuiEnvironment snapshots in step, and pushes
 * refreshes to open charts and positions and order entry panels. Order updates from a connected
 * broker are linked to a position and a strategy, logged and mirrored to
 * GuiEnvironment.CurrentOrders with a version bump; while the broker is not connected they are
 * queued per broker. Executions find or add a position and count shares traded; once the broker's
 * positions end has arrived they also feed helpers, shared executions and charts. Chart order
 * refreshes are throttled per symbol to one per 100ms, with a 150ms timer follow-up, and chart
 * drags become cancel or modify requests.
 */
using CefSharp;
using LumenWorks.Framework.IO.Csv;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Security.Principal;
using System.Speech.Synthesis;
using System.Threading;
using System.Timers;
using System.Web;
using System.Web.UI;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Xml.Serialization;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using WeifenLuo.WinFormsUI.Docking;
using Application = System.Windows.Forms.Application;
using Button = System.Windows.Forms.Button;
using Control = System.Windows.Forms.Control;
using Image = System.Drawing.Image;
using ListBox = System.Windows.Forms.ListBox;
using MessageBox = System.Windows.Forms.MessageBox;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using Panel = System.Windows.Forms.Panel;
using Point = System.Drawing.Point;
using ProgressBar = System.Windows.Forms.ProgressBar;
using Size = System.Drawing.Size;
using Timer = System.Windows.Forms.Timer;
using UserControl = System.Windows.Forms.UserControl;
using Window = System.Windows.Window;


namespace EvvoTia
{
    public partial class Robot : System.Windows.Forms.Form, ISaveLayout, IMainProgram, ICultureListener, IFont, ISnapToGrid, IAccountStatusChanged, TopListRequest.Listener, IAcceptSymbolLinking, IHaveGrids, ICanRefreshNow, ISymbolLinkingChannel, IHandlesStrategies, ILoadedGlobalSettingsReceiver, ITradingHost
    {
        /// <summary>
        /// Takes one order update from a broker. If _brokerConnected says the broker is connected,
        /// the order is added to _orders when new, given a position and a strategy where missing,
        /// logged, copied into the shared orders and pushed to charts and panels. Otherwise it is
        /// only parked in _ordersQueuedForGui for that broker. A file-only message is written in
        /// both cases.
        /// </summary>
        private void _broker_onOrderUpdated(IBroker broker, TradeOrder tradeOrder)
        {
            // Runs on every update, whether or not the broker is connected, before any list is
            // touched.
            InvalidateAlertRowDataCache();
            if (_brokerConnected[broker])
            {
                if (!_orders.Contains(tradeOrder))
                {
                    // The add goes through MiscHelper.InvokeIfRequired, like every other change to
                    // _orders in this file. Contains keeps an order already loaded or created
                    // earlier from being listed twice.
                    MiscHelper.InvokeIfRequired(this, () => { _orders.Add(tradeOrder); });
                }

                if (tradeOrder.Position == null)
                {
                    // Takes a ToList copy of _positions before filtering. Matching uses only
                    // symbol and broker, not account, so when several accounts hold the symbol the
                    // first one in the list wins.
                    var positionsForOrder = _positions.ToList().Where(x => x.Symbol == tradeOrder.Symbol && x.Broker == broker).ToList();
                    if (positionsForOrder.Count > 0)
                    {
                        tradeOrder.Position = positionsForOrder.First();
                    }
                }

                if (tradeOrder.TradingStrategy == null)
                {
                    // The order reference is compared with strategy names; the result stays null
                    // when no strategy name matches.
                    tradeOrder.TradingStrategy = this.GetStrategyFromOrderRef(tradeOrder.OrderReference);
                }

                // Fallback for orders with no matching strategy: the sign of the linked position's
                // shares picks the manual strategy. For example, 100 shares gives manual long and
                // -50 gives manual short; 0 shares, or no position, leaves the strategy null.
                if (tradeOrder.TradingStrategy == null && tradeOrder.Position != null)
                {
                    if (tradeOrder.Position.Shares > 0)
                    {
                        tradeOrder.TradingStrategy = this._manualLongStrategy;
                        this.AddMessage("Assigning manual long strategy to order: " + tradeOrder.ToString(), "N/A", logToCloud: true);
                    }
                    else if (tradeOrder.Position.Shares < 0)
                    {
                        tradeOrder.TradingStrategy = this._manualShortStrategy;
                        this.AddMessage("Assigning manual short strategy to order: " + tradeOrder.ToString(), "N/A", logToCloud: true);
                    }
                }

                // A cancel changes what the position has working, so the position is flagged with
                // the "order" reason.
                if (tradeOrder.Status == TradeOrderStatus.Canceled && tradeOrder.Position != null)
                {
                    tradeOrder.Position.MarkChanged("order");
                }

                LogOrder(tradeOrder);

                // The shared snapshot is rebuilt before the chart refresh below, so the refresh
                // reads the list that already contains this update.
                UpdateSharedOrders();
                // Cancels skip the 100ms throttle and bump the orders version, so a canceled order
                // leaves the chart at once. Every other status goes through the throttled path.
                if (tradeOrder.Status == TradeOrderStatus.Canceled)
                {
                    RefreshChartsOrdersImmediate(tradeOrder.Symbol);
                }
                else
                {
                    RefreshChartsOrders(tradeOrder.Symbol);
                }

                ReportTradeOrderReceivedToOpenOrderPanels(tradeOrder);
            }
            else
            {
                // The per-broker queue is created on first use. Contains keeps a repeated update
                // for the same order from being queued twice.
                if (!_ordersQueuedForGui.ContainsKey(broker))
                {
                    _ordersQueuedForGui.Add(broker, new BindingListWithRemoving<TradeOrder>());
                }
                if (!_ordersQueuedForGui[broker].Contains(tradeOrder))
                {
                    _ordersQueuedForGui[broker].Add(tradeOrder);
                }
            }
            AddMessage(broker, "Got OrderUpdated message from broker " + broker.ToString() + " for order: " + tradeOrder.ToString(), "fileonly");
        }

        // That will make sure the opened Positions tab have an updated grid
        private void ReportTradeOrderReceivedToOpenOrderPanels(TradeOrder tradeOrder)
        {
            // Everything runs inside one InvokeIfRequired call. Each positions grid, whether in a
            // workspace tab or in a floating form, and each OrderEntryForm gets the order.
            // ShowNewOrderEntryControl decides whether OrderEntryControl or OrderEntry receives
            // it.
            MiscHelper.InvokeIfRequired(this, () =>
            {
                // Report it to new secondary windows
                // Workspace tab pages
                foreach (TITabPageWithSingleControl tabPage in _childControls)
                {
                    // Null entries and tabs holding any other widget type are skipped. A Positions
                    // tab whose control is not a PositionsGrid is skipped by the cast check below.
                    if (tabPage != null && tabPage.WidgetType == BrokerManagerWidget.Positions)
                    {
                        var positionsGrid = tabPage.TheControl as PositionsGrid;
                        if (positionsGrid != null)
                        {
                            if (positionsGrid.ShowNewOrderEntryControl)
                            {
                                positionsGrid.OrderEntryControl.UpdatedTradeOrder(tradeOrder);
                            }
                            else
                            {
                                positionsGrid.OrderEntry.UpdatedTradeOrder(tradeOrder);
                            }
                        }
                    }
                }

                // Floating containers
                foreach (var form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
                {
                    // OpenForms is copied with ToList and filtered to forms that are not disposed
                    // before the loop, so the loop walks a fixed list.
                    if (form is FormWithSingleControl f && f.WidgetType == BrokerManagerWidget.Positions)
                    {
                        var positionsGrid = f.TheControl as PositionsGrid;
                        if (positionsGrid != null)
                        {
                            if (positionsGrid.ShowNewOrderEntryControl)
                            {
                                positionsGrid.OrderEntryControl.UpdatedTradeOrder(tradeOrder);
                            }
                            else
                            {
                                positionsGrid.OrderEntry.UpdatedTradeOrder(tradeOrder);
                            }
                        }
                    }
                }

                // Report it to OrderEntryForm docs
                foreach (var form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
                {
                    if (form is OrderEntryForm f)
                    {
                        if (f.ShowNewOrderEntryControl)
                        {
                            // The null-conditional calls mean a form with no control of the chosen
                            // kind is passed over instead of throwing.
                            f.OrderEntryControl?.UpdatedTradeOrder(tradeOrder);
                        }
                        else
                        {
                            f.OrderEntry?.UpdatedTradeOrder(tradeOrder);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Returns the first strategy, in list order, whose Name equals orderRef exactly and
        /// case-sensitively, or null when none does. It filters a ToList copy of _strategies.
        /// </summary>
        private TradingStrategy GetStrategyFromOrderRef(string orderRef)
        {
            var strategies = _strategies.ToList().Where(x => x.Name == orderRef).ToList();
            if (strategies.Count > 0)
            {
                return strategies[0];
            }

            return null;
        }

        /// <summary>
        /// Same match rule as GetStrategyFromOrderRef, but FirstOrDefault reads _strategies
        /// directly instead of a copy.
        /// </summary>
        public TradingStrategy GetStrategyByName(string strategName)
        {
            return this._strategies.FirstOrDefault(s => s.Name == strategName);
        }

        // Raw order updates, order status not checked yet - could be anything
        private void _broker_onOrderCreated(IBroker broker, TradeOrder tradeOrder)
        {
            // Unlike _broker_onOrderUpdated, this adds the order without checking whether the
            // broker is connected.
            InvalidateAlertRowDataCache();

            // Since the orders list is inserted to reverse-chronological order, need to check
            // if a similar order was not loaded in the list that includes orders loaded before connecting
            if (!_orders.Contains(tradeOrder))
            {
                // Inserting at index 0 keeps _orders newest first.
                MiscHelper.InvokeIfRequired(this, () => { _orders.Insert(0, tradeOrder); });
            }
            LogMessage(new RobotMessage("Got OrderCreated message from broker " + broker.ToString() + " for order: " + tradeOrder.ToString()), true);

            // The shared snapshot is rebuilt first, then the throttled chart refresh runs for the
            // order's symbol.
            UpdateSharedOrders();
            RefreshChartsOrders(tradeOrder.Symbol);
        }

        /// <summary>
        /// Builds a new RowData list from every order in _orders on each call and replaces
        /// GuiEnvironment.CurrentOrders with it. The new list is assigned before the version
        /// counter is bumped, so the version only changes once the new list is in place. Readers
        /// that compare CurrentOrdersVersion can use the bump to tell that the list changed.
        /// </summary>
        private void UpdateSharedOrders()
        {
            List<RowData> orders = new List<RowData>();
            foreach (TradeOrder tOrder in _orders)
            {
                RowData orderRow = tOrder.ToRowData();
                orders.Add(orderRow);
            }

            GuiEnvironment.CurrentOrders = orders;

            Interlocked.Increment(ref GuiEnvironment.CurrentOrdersVersion);
        }

        /// <summary>
        /// Acts on a chart gesture for an order row. The row's "object" entry must hold a
        /// TradeOrder, or nothing happens. A NaN newPrice means a click and sends a cancel. Any
        /// other price is rounded and applied to the first matching field, then the listed order is
        /// replaced and charts refreshed.
        /// </summary>
        private void OrderChartMoved(RowData chartData, double newPrice, double lastPrice)
        {
            if (chartData.GetAsObject("object") is TradeOrder order)
            {
                // Orders with a list-only local id get a message and no broker request, for both
                // cancel and move.
                if (TradeOrder.IsListOnlyId(order.LocalOrderId))
                {
                    AddMessage((double.IsNaN(newPrice) ? "Cancel" : "Move") + " for " + order.Symbol
                        + " NOT sent: the entry was never confirmed, so it may or may not be working at the broker. "
                        + "Check the broker's own orders, and cancel it there if it is working.", "N/A", logToCloud: true);
                    return;
                }
                // Nothing is sent when the broker is missing from _brokerConnected or is marked
                // not connected.
                if (!_brokerConnected.TryGetValue(order.Broker, out var res) || !res) return;
                if (double.IsNaN(newPrice))
                {
                    // nothing happened, order chart was clicked
                    order.Broker.CancelOrder(order, TradeOrderSource.Chart);
                }
                else
                {
                    Instrument instrument = order.Instrument;
                    // The modify request carries this copy, and the original order object keeps
                    // its old prices.
                    TradeOrder newOrder = new TradeOrder(order);
                    // The rounding step is the instrument's MinMove, or 0.01 when MinMove is null.
                    decimal roundedPrice = BrokerManager.RoundToNearest((decimal)newPrice, instrument.MinMove ?? 0.01);
                    // For a StopLimit the limit price is checked first, and the stop branch is
                    // only reached when the rounded price equals the current limit. For example,
                    // with limit 10.00 and stop 9.90, a drag to 9.95 moves the limit to 9.95 and
                    // leaves the stop at 9.90.
                    if ((order.TradeType == TradeType.Limit || order.TradeType == TradeType.StopLimit) &&
                        roundedPrice != order.LimitPrice)
                    {
                        newOrder.LimitPrice = roundedPrice;
                        order.Broker.ModifyOrder(newOrder);
                    }
                    else if ((order.TradeType == TradeType.Stop || order.TradeType == TradeType.StopLimit) &&
                             roundedPrice != order.StopPrice)
                    {
                        newOrder.StopPrice = roundedPrice;
                        order.Broker.ModifyOrder(newOrder);
                    }
                    else if (order.TradeType == TradeType.TrailingStop)
                    {
                        // The trailing distance is the gap between the rounded price and the last
                        // price. For example, rounded 9.80 with last 10.00 gives 0.20, and no
                        // request is sent if that equals the current distance.
                        decimal newDist = Math.Abs(roundedPrice - (decimal)lastPrice);
                        if (newDist != order.TrailingStopDistance)
                        {
                            newOrder.TrailingStopDistance = newDist;
                            order.Broker.ModifyOrder(newOrder);
                        }
                    }

                    // Matching is by OrderId. The listed entry is replaced with the original order
                    // object, not newOrder. The shared orders and charts are refreshed even when
                    // no modify was sent.
                    var currentOrderInList = _orders.ToList().FirstOrDefault(o => o.OrderId == order.OrderId);
                    if (currentOrderInList != null)
                    {
                        _orders[_orders.IndexOf(currentOrderInList)] = order;
                        UpdateSharedOrders();
                        RefreshChartsOrders(order.Symbol);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds GuiEnvironment.CurrentExecutions from _executions every time, but bumps
        /// CurrentExecutionsVersion only when the row count differs. For example, going from 3 to 4
        /// rows bumps the version, while rows that change with the count staying at 3 do not.
        /// </summary>
        private void UpdateSharedExecutions()
        {
            List<RowData> execs = new List<RowData>();
            foreach (TradeExecution tExec in _executions)
            {
                RowData exec = tExec.ToRowData();
                execs.Add(exec);
            }

            // A null previous list counts as 0 rows, so the first non-empty build counts as a
            // change.
            int oldCount = GuiEnvironment.CurrentExecutions?.Count ?? 0;
            bool countChanged = (execs.Count != oldCount);

            GuiEnvironment.CurrentExecutions = execs;

            if (countChanged)
            {
                // The flag is set once, on the first build with at least one execution, and is
                // never cleared here.
                if (execs.Count > 0 && !_hasAnyExecutions)
                {
                    _hasAnyExecutions = true;
                    RobotPerfLog?.Log(this, "Performance Fix 16 - first execution arrived, cache rebuilds now enabled");
                }
                int oldVersion = GuiEnvironment.CurrentExecutionsVersion;
                Interlocked.Increment(ref GuiEnvironment.CurrentExecutionsVersion);
                RobotPerfLog?.Log(this, $"Performance Fix 4 - UpdateSharedExecutions: count changed {oldCount} -> {execs.Count}, version={oldVersion} -> {GuiEnvironment.CurrentExecutionsVersion}");
            }
            else
            {
                RobotPerfLog?.Log(this, $"Performance Fix 4 - UpdateSharedExecutions: count unchanged ({execs.Count}), version={GuiEnvironment.CurrentExecutionsVersion} (no bump)");
            }
        }

        /// <summary>
        /// Builds a new position RowData list from _positions. Unlike orders and executions, no
        /// version counter is bumped.
        /// </summary>
        private void UpdateSharedPositions()
        {
            List<RowData> positions = new List<RowData>();
            foreach (Position pos in _positions)
            {
                RowData position = pos.ToRowData();
                positions.Add(position);
            }

            GuiEnvironment.CurrentPositions = positions;
        }

        /// <summary>
        /// Price-tick variant of UpdateSharedPositions. Patches only the dynamic PnL columns
        /// in CurrentPositions rows for changed symbols instead of rebuilding every row.
        /// </summary>
        private void UpdateSharedPositionsPriceTick(HashSet<string> changedSymbols)
        {
            // Patches the rows already in CurrentPositions in place rather than building a new
            // list. A null or empty list falls back to the full build. No version counter is
            // bumped.
            var currentList = GuiEnvironment.CurrentPositions;
            if (currentList == null || currentList.Count == 0)
            {
                // No existing list - fall back to full build
                UpdateSharedPositions();
                return;
            }

            // In-place patch: iterate the list by index and patch only dynamic PnL column
            // values for rows whose symbol is in the changed set.
            // Columns updated: UnrealizedProfit, MarketValue, Last (RowData fields).
            for (int i = 0; i < currentList.Count; i++)
            {
                // Rows are matched to a Position by symbol and by the account display name stored
                // in the row, with "" used when either row field is absent.
                var sym = currentList[i].GetAsString("Symbol", "");
                if (!changedSymbols.Contains(sym)) continue;

                // Find the matching Position to get fresh values
                var pos = _positions.FirstOrDefault(p => p.Symbol == sym &&
                    p.Account?.DisplayName == currentList[i].GetAsString("Account", ""));
                // A row whose position can no longer be found keeps its old values.
                if (pos == null) continue;

                var rd = currentList[i];
                rd.Data["UnrealizedProfit"] = pos.UnrealizedProfit;
                rd.Data["MarketValue"] = pos.MarketValue;
                // Last falls back to 0 when the position has no instrument or the instrument's
                // Last is null.
                rd.Data["Last"] = pos.Instrument?.Last ?? 0m;
            }
        }

        // And another update for executions
        private void _broker_onExecutionReceived(IBroker broker, TradeExecution tradeExecution, TradeOrder tradeOrder)
        {
            // The whole handler runs in one try, so any failure becomes a logged message instead
            // of escaping to the broker callback.
            try
            {
                string side = tradeExecution.IsBuy ? "buy" : "sell";
                string strategyName = "";
                if (tradeExecution.Strategy != null)
                {
                    strategyName = tradeExecution.Strategy.Name;
                }
                // Builds a comma-joined summary of the execution for the log, for example
                // "XYZ,100,buy,12.5,acct,MyStrategy,id1". Order id fields are appended when the
                // execution has an order.
                string request = tradeExecution.Symbol + "," + tradeExecution.Shares.ToString() + "," + side + "," + tradeExecution.Price.ToString() + "," + tradeExecution.Account?.ToString() + "," + strategyName
                                    + "," + tradeExecution.ExecId;

                if (tradeExecution.TradeOrder != null)
                {
                    request += "," + tradeExecution.TradeOrder.LocalOrderId + "," + tradeExecution.TradeOrder.TradeType?.ToString() + "," + tradeExecution.TradeOrder.BrokerOrderId;
                }
                
                AddMessage(broker, "Got execution: " + request, "Execution Received");

                // The position is looked up by symbol, broker, account and security type. It is
                // added to _positions below if it is not already there.
                var position = GetPosition(
                    tradeExecution.Symbol, tradeExecution.Broker,
                    tradeExecution.Account, tradeExecution.Instrument.SecType);

                if (!_positions.Contains(position))
                {
                    MiscHelper.InvokeIfRequired(this, () =>
                    {
                        _positions.Add(position);
                    });

                    // The holdings symbol list is only reset once this broker's positions end has
                    // been received.
                    if (_receivedPositionsEnd[broker])
                    {
                        SetHoldingsSymbolList();
                    }
                }

                // Shares traded are counted only for executions not already in the list or in
                // the broker's queue of executions received while disconnected.
                if (!_executions.Contains(tradeExecution)
                    && !(_executionsQueuedForGui.ContainsKey(broker) && _executionsQueuedForGui[broker].Contains(tradeExecution)))
                {
                    // Runs before the connected check, so shares count once per execution whether
                    // it ends up in _executions or in the queue.
                    UpdateSharesTraded(tradeExecution);
                }

                // While connected, new executions go to the front of _executions and are logged.
                // While not connected they wait in _executionsQueuedForGui for that broker,
                // without duplicates.
                if (_brokerConnected[broker])
                {
                    if (!_executions.Contains(tradeExecution))
                    {
                        MiscHelper.InvokeIfRequired(this, () =>
                        {
                            _executions.Insert(0, tradeExecution); //We want the most recent executions first, doing the opposite ends up being confusing
                        });

                        LogExecutionMessage(tradeExecution);
                    }
                }
                else
                {
                    if (!_executionsQueuedForGui.ContainsKey(broker))
                    {
                        _executionsQueuedForGui.Add(broker, new BindingListWithRemoving<TradeExecution>());
                    }
                    if (!_executionsQueuedForGui[broker].Contains(tradeExecution))
                    {
                        _executionsQueuedForGui[broker].Add(tradeExecution);
                    }
                }

                // This ensures the grid for holdings isn't overwritten by start of the day executions and ordering for the grid is correct
                if (_receivedPositionsEnd[broker])
                {
                    // Each helper gets the execution. A helper's exception is caught, so the
                    // remaining helpers and the later steps still run.
                    foreach (IRobotHelper helper in _robotHelpers.ToList())
                    {
                        try
                        {
                            helper.HandleExecution(tradeExecution, tradeOrder);
                        }
                        catch (Exception e)
                        {
                            string st = e.StackTrace;
                        }
                    }
                    // Shared executions, the received-executions state, chart trade data and open
                    // panels are updated in that order, only after this broker's positions end has
                    // arrived.
                    UpdateSharedExecutions();
                    UpdateReceivedExecutionsEnd(true);
                    RefreshChartsTradeData(tradeExecution.Symbol);
                    ReportTradeExecutionReceivedToOpenOrderPanels(tradeExecution);
                }

                // Do not double add the execution to position
                if (!position.Executions.Contains(tradeExecution))
                {
                    position.Executions.Add(tradeExecution);
                }
            }
            catch (Exception e)
            {
                AddMessage("Exception in onExecutionReceived from " + e.Message + ", st=" + e.StackTrace, "N/A", true);
            }
        }

        // That will make sure the opened Positions tab have an updated grid
        private void ReportTradeExecutionReceivedToOpenOrderPanels(TradeExecution tradeExecution)
        {
            // Same fan-out as ReportTradeOrderReceivedToOpenOrderPanels, but calls
            // UpdatedExecution on the same positions grids and order entry forms.
            MiscHelper.InvokeIfRequired(this, () =>
            {
                // Report it to new secondary windows
                // Workspace tab pages
                foreach (TITabPageWithSingleControl tabPage in _childControls)
                {
                    if (tabPage != null && tabPage.WidgetType == BrokerManagerWidget.Positions)
                    {
                        var positionsGrid = tabPage.TheControl as PositionsGrid;
                        if (positionsGrid != null)
                        {
                            if (positionsGrid.ShowNewOrderEntryControl)
                            {
                                positionsGrid.OrderEntryControl.UpdatedExecution(tradeExecution);
                            }
                            else
                            {
                                positionsGrid.OrderEntry.UpdatedExecution(tradeExecution);
                            }
                        }
                    }
                }

                // Floating containers
                foreach (var form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
                {
                    if (form is FormWithSingleControl f && f.WidgetType == BrokerManagerWidget.Positions)
                    {
                        var positionsGrid = f.TheControl as PositionsGrid;
                        if (positionsGrid != null)
                        {
                            if (positionsGrid.ShowNewOrderEntryControl)
                            {
                                positionsGrid.OrderEntryControl.UpdatedExecution(tradeExecution);
                            }
                            else
                            {
                                positionsGrid.OrderEntry.UpdatedExecution(tradeExecution);
                            }
                        }
                    }
                }

                // Report it to OrderEntryForm docs
                foreach (var form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
                {
                    if (form is OrderEntryForm f)
                    {
                        if (f.ShowNewOrderEntryControl)
                        {
                            f.OrderEntryControl?.UpdatedExecution(tradeExecution);
                        }
                        else
                        {
                            f.OrderEntry?.UpdatedExecution(tradeExecution);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Fully refreshes every open chart showing the symbol.
        /// </summary>
        private void RefreshCharts(string symbol)
        {
            // Logs the caller's stack before the refresh. The timer starts before
            // InvokeIfRequired, so the logged time includes any wait to reach the form's thread.
            RobotPerfLog.LogWithStackTrace(this, "[RefreshCharts FULL] symbol=" + symbol, 1, 8);
            var refreshStart = DateTime.Now;
            MiscHelper.InvokeIfRequired(this, () =>
            {
                var charts = Charts.GetAllOpenCharts().Where(x => x.Symbol == symbol);
                if (charts.Any())
                {
                    foreach (Charts chart in charts)
                    {
                        try
                        {
                            // One chart failing is caught, so the other charts for the symbol
                            // still refresh.
                            chart.RefreshChart();
                        }
                        catch (Exception e)
                        {
                            string st = e.StackTrace;
                        }
                    }
                    var elapsed = (DateTime.Now - refreshStart).TotalMilliseconds;
                    RobotPerfLog.Log(this, $"[RefreshCharts FULL] symbol={symbol} COMPLETED in {elapsed:F1}ms");
                    // The completion logs are only written when at least one chart shows the
                    // symbol.
                    DebugTextLogger.Log(this, "Charts: RefreshCharts Done, order length = " + _orders.Count);
                }
            });
        }

        /// <summary>
        /// PnL-only chart refresh for every open chart showing the symbol.
        /// </summary>
        private void RefreshChartsPositionPnL(string symbol)
        {
            // Calls only RefreshPositionPnL on each chart showing the symbol. Exceptions are
            // caught per chart.
            MiscHelper.InvokeIfRequired(this, () =>
            {
                var charts = Charts.GetAllOpenCharts().Where(x => x.Symbol == symbol).ToList();
                if (charts.Count > 0)
                {
                    foreach (Charts chart in charts)
                    {
                        try
                        {
                            chart.RefreshPositionPnL();
                        }
                        catch (Exception e)
                        {
                            string st = e.StackTrace;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Batch PnL-only chart refresh for the open charts of the given symbols.
        /// </summary>
        private void RefreshChartsPositionPnLForSymbols(HashSet<string> symbols)
        {
            RobotPerfLog.Log(this, $"Performance Fix 21 - RefreshChartsPositionPnLForSymbols symbolCount={symbols.Count}");
            // One pass over all open charts for the whole symbol set, instead of one pass per
            // symbol. The debug log lists every symbol in the set.
            MiscHelper.InvokeIfRequired(this, () =>
            {
                var allCharts = Charts.GetAllOpenCharts();
                var charts = allCharts.Where(x => symbols.Contains(x.Symbol)).ToList();
                RobotPerfLog.Log(this, $"Performance Fix 21 - chartsFound={charts.Count} (of {allCharts.Count} total open charts) for {symbols.Count} symbols [{string.Join(",", symbols)}]");
                if (charts.Count > 0)
                {
                    foreach (Charts chart in charts)
                    {
                        try
                        {
                            chart.RefreshPositionPnL();
                        }
                        catch (Exception e)
                        {
                            string st = e.StackTrace;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Refreshes the orders of every open chart showing the symbol. Calls arriving within
        /// 100ms of the previous one are coalesced into a single follow-up refresh.
        /// </summary>
        private void RefreshChartsOrders(string symbol)
        {
            // Per-symbol throttle based on _lastRefreshOrdersTime. A call within 100ms of the last
            // call that passed schedules a follow-up and returns without updating the stamp. For
            // example, calls at 0, 40, 90 and 120ms: 0 passes, 40 and 90 push the follow-up to
            // 240ms, 120 passes because 120ms have gone by since 0, and the follow-up still fires
            // at 240.
            var now = DateTime.Now;
            if (_lastRefreshOrdersTime.TryGetValue(symbol, out DateTime lastTime))
            {
                if ((now - lastTime).TotalMilliseconds < 100)
                {
                    RobotPerfLog.Log(this, $"Performance Fix 19 - RefreshChartsOrders COALESCED symbol={symbol}");
                    ScheduleRefreshOrdersFollowUp(symbol);
                    return;
                }
            }
            // The stamp is taken before the refresh runs, so the next window starts when this call
            // passes, not when it finishes.
            _lastRefreshOrdersTime[symbol] = now;
            RobotPerfLog.Log(this, $"Performance Fix 19 - RefreshChartsOrders PASSED symbol={symbol}");
            RobotPerfLog.LogWithStackTrace(this, "[RefreshChartsOrders] symbol=" + symbol, 1, 8);
            var refreshStart = DateTime.Now;
            MiscHelper.InvokeIfRequired(this, () =>
            {
                var charts = Charts.GetAllOpenCharts().Where(x => x.Symbol == symbol);
                foreach (Charts chart in charts)
                {
                    try
                    {
                        chart.RefreshOrders();
                    }
                    catch (Exception e)
                    {
                        string st = e.StackTrace;
                    }
                }
                var elapsed = (DateTime.Now - refreshStart).TotalMilliseconds;
                RobotPerfLog.Log(this, $"[RefreshChartsOrders] symbol={symbol} COMPLETED in {elapsed:F1}ms");
            });
        }

        // Ensures charts see updated CurrentOrders immediately by bumping the version token
        private void RefreshChartsOrdersImmediate(string symbol)
        {
            // Skips the throttle and leaves _lastRefreshOrdersTime untouched. The version bump
            // happens inside the invoke, before the charts refresh.
            MiscHelper.InvokeIfRequired(this, () =>
            {
                Interlocked.Increment(ref GuiEnvironment.CurrentOrdersVersion);
                var charts = Charts.GetAllOpenCharts().Where(x => x.Symbol == symbol);
                foreach (Charts chart in charts)
                {
                    try
                    {
                        chart.RefreshOrders();
                    }
                    catch (Exception e)
                    {
                        string st = e.StackTrace;
                    }
                }
            });
        }
        // Fix 19 follow-up: schedules one RefreshOrders call 150ms after the coalesced
        // window closes, ensuring the final order state always paints on chart.
        private void ScheduleRefreshOrdersFollowUp(string symbol)
        {
            // One timer per symbol, created stopped with an infinite due time and period, and
            // reused on later calls.
            var timer = _refreshFollowUpTimers.GetOrAdd(symbol, _ =>
            {
                // Timer created per-symbol, shared across calls
                return new System.Threading.Timer(state => ExecuteRefreshOrdersFollowUp(symbol),
                    null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            });
            // Change restarts the countdown as a one-shot 150ms timer, so a burst of coalesced
            // calls ends in a single firing 150ms after the last one.
            timer.Change(150, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Runs as the timer callback, so it starts on a thread-pool thread and reaches the charts
        /// through InvokeIfRequired.
        /// </summary>
        private void ExecuteRefreshOrdersFollowUp(string symbol)
        {
            RobotPerfLog.Log(this, $"[RefreshChartsOrders] FOLLOW-UP symbol={symbol}");
            // The timer outlives a closed window, which can no longer be invoked on.
            if (IsDisposed) return;
            MiscHelper.InvokeIfRequired(this, () =>
            {
                var charts = Charts.GetAllOpenCharts().Where(x => x.Symbol == symbol);
                foreach (Charts chart in charts)
                {
                    // Each chart's failure is caught so the rest still get their final order
                    // state.
                    try { chart.RefreshOrders(); } catch (Exception e) { string st = e.StackTrace; }
                }
            });
        }
    }
}
