/*
 * Fetches prior-day closing prices from the server, routes incoming alerts to a strategy and
 * broker and submits orders when the trade decision allows, and reacts to broker connect and
 * disconnect events. For yesterday-close data, RequestYesterdayCloseData(bool) drains
 * _yesterdayCloseRequestQueue under _requestLock and hands the symbols to the list overload. That
 * overload sends one candles request with GetYesterdayCloseResponse as the callback. A "done"
 * reply clears the in-progress flag and calls the bool overload again, so the next queued batch or
 * SubmitProfitBackfillRequests follows. Broker events flip buttons, labels and menu items through
 * InvokeIfRequired and clear per-broker collections, and everything is wiped once Connected
 * reports false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using LumenWorks.Framework.IO.Csv;
using Newtonsoft.Json.Linq;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.XML;
using TdAmeritradeAccount = CyleNia.TIProData.TiqCommunication.TDAmeritradeAccount;

namespace EvvoTia
{
    public partial class Robot : Form, IMainProgram, ISaveLayout, IFont, ISnapToGrid, ILoadedGlobalSettingsReceiver,
        ICultureListener, IAcceptSymbolLinking, ISymbolLinkingChannel, IHaveGrids, IHandlesStrategies,
        IAccountStatusChanged, CyleNia.TIProData.TopListRequest.Listener, ICanRefreshNow, ITradingHost
    {
        /// <summary>
        /// Entry point for the yesterday-close cycle. It sends at most one batch at a time, and is
        /// called again from the "done" branch of GetYesterdayCloseResponse with
        /// skipBackFillRequest taken from _skipBackFillRequest.
        /// </summary>
        private void RequestYesterdayCloseData(bool skipBackFillRequest = false)
        {
            // Returning here leaves the queue untouched, so queued symbols are picked up by a
            // later call once the broker is ready.
            if (!Connected || BrokerInitializing()) // Wait for the broker to initialize.
            {
                return;
            }
            // The lock makes the in-progress check and the queue drain one step, so two callers
            // cannot both start a batch from the same queue contents.
            lock (_requestLock)
            {
                // While a batch is in flight, newly queued symbols wait; the "done" response
                // re-enters this method and drains them then.
                if (!_yesterdayCloseRequestInProgress && _yesterdayCloseRequestQueue.Count > 0)
                {
                    List<string> symbols = new List<string>();
                    // Everything queued at this moment goes into a single request. For example,
                    // five queued symbols become one request for five symbols.
                    while (_yesterdayCloseRequestQueue.Count > 0)
                    {
                        var symbol = _yesterdayCloseRequestQueue.Dequeue();
                        // Null entries are dropped. If every entry was null, nothing is sent and
                        // the in-progress flag stays false.
                        if (symbol != null)
                        {
                            symbols.Add(symbol);
                        }
                    }
                    if (symbols.Count > 0)
                    {
                        RequestYesterdayCloseData(symbols);
                    }
                }
                else if (!_yesterdayCloseRequestInProgress)
                {
                    // If no symbols remain in queue then evaluate missing fields and re-request data if needed (skipping backfill request)
                    if (!skipBackFillRequest)
                    {
                        // Re-queue symbols
                        SubmitProfitBackfillRequests();
                    }
                }
            }
        }

        /// <summary>
        /// Sends one server request for all given symbols. It records each symbol in
        /// _requestedYesterdayClose and sets _yesterdayCloseRequestInProgress, which stays true
        /// until a "done" reply clears it.
        /// </summary>
        private void RequestYesterdayCloseData(List<string> symbols)
        {
            // The previous batch's token is cancelled even when the new list turns out to be
            // empty.
            if (_yesterdayCloseRequestCancelToken != null)
            {
                _sendManager.CancelMessage(_yesterdayCloseRequestCancelToken);
            }
            if (symbols.Count > 0)
            {
                foreach (var symbol in symbols)
                {
                    // The value is always true, so a symbol requested twice leaves one entry.
                    _requestedYesterdayClose.AddOrUpdate(symbol, true, (k, v) => true);
                }
                // The command name comes from the MAKE_AND_SHOW_COMMAND property of the
                // BROKERAGE_PLUS_SETTINGS node, with "candles_command" used when it is absent.
                string command = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.GlobalSettings, "BROKERAGE_PLUS_SETTINGS"), "MAKE_AND_SHOW_COMMAND", "candles_command");
                // The template asks for daily rows with START, CLOSE and adjCLOSE columns and a
                // row_count of 10. The response parser reads only START and CLOSE.
                string prototype = "daily {{START {{current(\"start\")}}} {CLOSE {{}}} {adjCLOSE {{if_empty(ref(0, \"CLOSE\"), ref(1, \"adjCLOSE\"))}}}} {row_count 10 pack 1}";
                var message = TalkWithServer.CreateMessage(
                    "command", command,
                    "subcommand", "make_and_show",
                    "prototype", prototype,
                    "symbols", string.Join(" ", symbols),
                    "show_errors", null);
                // A fresh token per batch is kept in a field so the "done" branch and the next
                // call to this method can cancel it.
                _yesterdayCloseRequestCancelToken = new TalkWithServer.CancelToken();
                _yesterdayCloseRequestInProgress = true;
                // The TiqRequest carries the symbol list and is passed as the client id, which
                // lets a failed (null-body) response resend exactly the same batch.
                var tiq = new TiqRequest("", message);
                tiq.Symbols = symbols;
                AddMessage(ServerFormats.Now.ToString("HH:mm:ss") + " Requested yesterday close data for " + symbols.Count + " symbols.", "fileonly", true);
                _sendManager.SendMessage(message, GetYesterdayCloseResponse, true, tiq, _yesterdayCloseRequestCancelToken);
            }
        }

        /// <summary>
        /// Callback for every reply to the batch request. A null body means the send failed;
        /// otherwise the first XML node has a type of "result" (CSV rows for one symbol) or "done"
        /// (end of batch). Errors are caught and logged, so nothing propagates to the send manager.
        /// </summary>
        private void GetYesterdayCloseResponse(byte[] body, object clientId)
        {
            string symbol = "";
            try
            {
                // On failure the same symbols are sent again through the list overload, which
                // cancels the old token and keeps the in-progress flag set.
                if (body == null)
                {
                    // Send another because first one failed.
                    var tiqRequest = clientId as TiqRequest;
                    if (tiqRequest != null)
                    {
                        RequestYesterdayCloseData(tiqRequest.Symbols);
                    }
                }
                else
                {
                    var node = XmlHelper.Node(XmlHelper.Get(body), 0);
                    symbol = XmlHelper.Property(node, "symbol", "");
                    string type = XmlHelper.Property(node, "type", "");
                    // Results with an empty symbol are ignored, and any type other than "result"
                    // or "done" falls through without effect.
                    if (type == "result" && symbol != "")
                    {
                        // Reset on each result, so the decision to skip backfill reflects the
                        // results processed after it.
                        _skipBackFillRequest = false;
                        String d = XmlHelper.Text(node, "");
                        var csvReader = new CsvReader(new System.IO.StringReader(d), true);
                        // Stays 0 unless some row has a positive START dated on a day other than
                        // today in server time. The last such row read wins: rows dated the 1st,
                        // 2nd and 3rd with today being the 3rd leave the 2nd's CLOSE.
                        decimal lastClose = 0;
                        while (csvReader.ReadNextRecord())
                        {
                            string start = csvReader["START"];
                            double startDbl = 0;
                            // An unparsable START leaves startDbl at 0, so that row is skipped.
                            ServerFormats.TryParse(start, out startDbl);
                            if (startDbl > 0)
                            {
                                DateTime? date = ServerFormats.FromTimeT((long)startDbl);
                                if (date.HasValue)
                                {
                                    // Dates are compared as yyyy-MM-dd strings, so only the
                                    // calendar day matters and today's partial candle is ignored.
                                    if (ServerFormats.Now.ToString("yyyy-MM-dd") != date.Value.ToString("yyyy-MM-dd"))
                                    {
                                        ServerFormats.TryParse(csvReader["CLOSE"], ref lastClose);
                                    }
                                }
                            }
                        }

                        // Instrument and position updates run on the UI thread, because the grids
                        // bound to them are WinForms controls.
                        this.InvokeIfRequired(() =>
                        {
                            var inst = this.GetInstrument(symbol);
                            // With no prior-day row (lastClose 0) or no known instrument, nothing
                            // is changed or logged for this symbol.
                            if (inst != null && lastClose > 0)
                            {
                                AddMessage(ServerFormats.Now.ToString("HH:mm:ss") + " Got yest close for " + symbol + " and set it to " + lastClose.ToString(), "fileonly", true);
                                inst.YesterdayClose = lastClose;
                                // Last is seeded from yesterday's close only when no last price
                                // exists yet; a live price is never overwritten here.
                                if (inst.Last == 0)
                                {
                                    inst.Last = lastClose;
                                }
                                UpdateInstrument(inst);

                                // Update any positions with this instrument, or otherwise, set _skipBackFillRequest = true.
                                var startedPositions = _positions.ToList().Where(x => x.Instrument.Symbol == inst.Symbol).ToList();
                                // The skip flag is set only when no position holds this symbol and
                                // history is complete for every broker. The "done" branch then
                                // passes it on, so the bool overload does not call
                                // SubmitProfitBackfillRequests.
                                if (startedPositions.Count == 0 && HistoryCompletedForAll())
                                {
                                    _skipBackFillRequest = true;
                                }
                                // Each matching position either gets the new prices copied onto
                                // its own instrument object or, if it has none, is given this
                                // instrument. MarkChanged then flags YesterdayClose as updated.
                                foreach (var pos in startedPositions)
                                {
                                    if (pos != null)
                                    {
                                        if (pos.Instrument != null)
                                        {
                                            pos.Instrument.YesterdayClose = inst.YesterdayClose;
                                            pos.Instrument.Last = inst.Last;
                                        }
                                        else
                                        {
                                            pos.Instrument = inst;
                                        }
                                        pos.MarkChanged("YesterdayClose");
                                    }
                                }
                            }
                        });
                    }
                    else if (type == "done")
                    {
                        // End of batch: the token is cancelled and the in-progress flag cleared
                        // before re-entering the bool overload, which would otherwise see a batch
                        // still running and send nothing.
                        _sendManager.CancelMessage(_yesterdayCloseRequestCancelToken);
                        _yesterdayCloseRequestInProgress = false;
                        RequestYesterdayCloseData(_skipBackFillRequest);
                        _skipBackFillRequest = false;
                        // Set after any completed batch, including one whose results carried no
                        // usable close.
                        ReceivedHistoricalData = true;
                    }
                }
            }
            catch (Exception ex)
            {
                AddMessage("Exception in GetYesterdayCloseResponse: " + ex.Message + ", st=" + ex.StackTrace, "N/A", true);
            }
        }

        /// <summary>
        /// Pass-through so other components can narrow the profit continuum to a filtered set of
        /// positions.
        /// </summary>
        public void ProfitContinuumApplyPositionsFilter(BindingList<Position> filteredPositions)
        {
            _profitContinuum.ApplyPositionsFilter(filteredPositions);
        }

        /// <summary>
        /// Undoes ProfitContinuumApplyPositionsFilter by delegating to the profit continuum.
        /// </summary>
        public void ProfitContinuumRemovePositionsFilter()
        {
            _profitContinuum.RemovePositionsFilter();
        }

        /// <summary>
        /// Processes a single alert to see if it meets all criteria based on the modeling criteria and
        /// therefore should be processed using the brokerage account API for automated trading.
        /// </summary>
        /// <param name="rowData">An alert from the TIPro alert table.</param>
        /// <param name="strategy">The trading strategy that the alert falls into.</param>
        public void ProcessAlertReceived(RowData rowData, TradingStrategy strategy = null, decimal? price = default)
        {
            // When no strategy is given, it is chosen in three steps: a StrategyName match, then
            // the first strategy with the same direction, then _strategies[0]. For example, a long
            // alert named "Gap" with no "Gap" strategy goes to the first long strategy.
            if (strategy == null)
            {
                // Look for the matching strategy.
                string strategyName = "";
                bool isLong = true;
                if (rowData != null)
                {
                    strategyName = rowData.GetAsString("StrategyName", "");
                    isLong = rowData.GetAsBool("IsLong").Value;
                }
                // The loop does not break, so if several strategies share the name, the last one
                // in the list is used.
                foreach (TradingStrategy ts in _strategies.ToList())
                {
                    if (strategyName == ts.Name)
                    {
                        strategy = ts;
                    }
                }
                // If there was no match, look for alerts that match the direction.
                if (strategy == null)
                {
                    // Without rowData, isLong stays true, so this step picks the first long
                    // strategy.
                    foreach (TradingStrategy ts in _strategies.ToList())
                    {
                        if (isLong == ts.Long)
                        {
                            strategy = ts;
                            break;
                        }
                    }
                }
                // If there was still no match, then use the first strategy that was added in the collection.
                if (strategy == null && _strategies.Count > 0)
                {
                    strategy = _strategies[0];
                }
            }

            // With no strategies configured, the alert is dropped without a message.
            if (strategy == null)
            {
                return;
            }

            // Account for various broker or account mappings.
            IBroker broker = null;
            // Broker resolution order: the strategy's broker, replaced by the account's broker
            // when the strategy has an account with one, then a lookup by AccountName if still
            // null.
            if (strategy != null && strategy.Broker != null)
            {
                broker = strategy.Broker;
            }
            Account acct = null;
            if (strategy.Account != null)
            {
                acct = strategy.Account;
                if (acct != null && acct.Broker != null)
                {
                    broker = acct.Broker;
                }
            }
            if (broker == null && acct != null && acct.Broker != null)
            {
                broker = acct.Broker;
            }
            if (broker == null && !String.IsNullOrEmpty(strategy.AccountName))
            {
                broker = GetBroker(strategy.AccountName);
            }
            // Whenever a broker and an AccountName are both present, the account is looked up
            // again by name, replacing any account taken from strategy.Account.
            if (broker != null && !string.IsNullOrEmpty(strategy.AccountName))
            {
                acct = GetAccount(broker, strategy.AccountName);
            }

            // Build a symbol from the alert.
            var symbol = CommonAlertFields.GetSymbol(rowData, "");
            // Alerts flagged IS_AI_TRADE = "1" are labelled "AI: " plus the strategy name instead
            // of the usual description.
            var strategy_name = GetStrategyDescription(strategy);
            if (rowData.GetAsString("IS_AI_TRADE", "") == "1")
            {
                strategy_name = "AI: " + strategy.Name;
            }

            AddMessage($"Received alert for {symbol} from {strategy.Name}, rowdata={rowData.ToString()}, strategy={strategy_name}", "Alert Received", true);

            // Build an instrument for the symbol.
            var type = "STK";
            // CFD instruments need both the strategy's CfdEnabled and the robot-wide CfdsEnabled;
            // otherwise the instrument is a stock.
            if (strategy.CfdEnabled && CfdsEnabled)
            {
                type = "CFD";
            }
            var instrument = new Instrument(symbol, type);
            AddInstrumentIfRequired(instrument);

            // See if the alert meets all the criteria. 
            // Require fields based on strategy
            if (broker != null && broker.IsConnected())
            {
                // A zero alert price is filled in this order: the explicit price argument, then
                // instrument.Last if quoted less than 5 seconds ago, otherwise the signal is
                // queued for a quote and processing stops. For example, Last 12.34 quoted 3 s ago
                // sets PRICE to 12.34; quoted 6 s ago, the alert is queued.
                if (CommonAlertFields.GetPrice(rowData) == 0)
                {
                    var timeSinceQuote = ServerFormats.Now - instrument.QuoteUpdated;
                    if (price.HasValue)
                    {
                        rowData.Data[CommonAlertFields.PRICE] = price.Value;
                    }
                    else if (instrument.Last > 0 && timeSinceQuote.TotalSeconds < 5)
                    {
                        rowData.Data[CommonAlertFields.PRICE] = instrument.Last;
                    }
                    else if (broker.IsConnected())
                    {
                        // Queue this order for manual retrieval.
                        QueueTradeSignalForQuote(rowData, strategy, broker);
                        return;
                    }
                }

                // If the strategy's filters need fields the alert lacks, a one-shot, non-streaming
                // top-list request is sent for this symbol with those fields as extra columns. It
                // also covers outside market hours and uses the database. The TradingSignal
                // travels with it as context, and this call ends without trading.
                if (!strategy.RequiredFiltersAvailable(rowData))
                {
                    var rf = strategy.FilterValuesNeeded(rowData);
                    var topListRequest = new CyleNia.TIProData.TopListRequest();
                    topListRequest.SingleSymbol = symbol;
                    topListRequest.Streaming = false;
                    topListRequest.OutsideMarketHours = true;
                    topListRequest.UseDatabase = true;
                    foreach (var field in rf)
                    {
                        topListRequest.AddExtraColumn(field);
                    }
                    var tradingSignal = new TradingSignal(strategy, symbol, rowData);
                    LogMessage(new RobotMessage("Queueing filter value request for symbol " + symbol + " for filters: " + String.Join(", ", rf.ToArray())));
                    topListRequest.Send(ConnectionMaster.SendManager, this, tradingSignal);
                    return;
                }
            }
            else
            {
                // A missing or disconnected broker means the alert is logged as not sent and
                // dropped.
                AddMessage($"Alert received for {symbol} from {strategy.Name} but broker not connected.", "Order Not Sent");
                return;
            }

            // Only a HISTORICAL value of exactly 2 counts as historical; any positive
            // MANUALLY_INITIATED marks a manual trigger.
            var isHistorical = rowData.GetAsInt(CommonAlertFields.HISTORICAL, 0) == 2;
            var manuallyInitiated = rowData.GetAsDouble("MANUALLY_INITIATED", 0D) > 0;
            // Decision and submission happen under _tradeLock against a position snapshot taken
            // inside the lock, so concurrent alerts are decided one at a time.
            lock (_tradeLock)
            {
                var decision = BrokerManager.ShouldTakeTrade(rowData, strategy, _positions.ToList());
                // The | binds tighter than &&, so this reads TakeTrade && (!isHistorical |
                // manuallyInitiated). A historical alert is sent only if manually initiated; a
                // live alert is sent whenever TakeTrade is true.
                if (decision.TakeTrade && !isHistorical | manuallyInitiated)
                {
                    // A positive CancelPrevious cancels this instrument's open entry orders before
                    // the new orders go out.
                    if (rowData.GetAsDouble("CancelPrevious", 0D) > 0)
                    {
                        CancelOpenEntryOrders(instrument);
                    }
                    AddMessage($"Sending trade for {symbol} from {strategy.Name}, rowdata={rowData.ToString()}", "Order Sent", true);
                    broker.SubmitOrders(acct, instrument, rowData, strategy);
                }
                else
                {
                    // The pending-send marker on the instrument is released unless the rejection
                    // was InProgress (the marker then belongs to the send already under way).
                    if (decision.ReasonCode != TradeDecision.TradeReason.InProgress && strategy.OrdersBeingSent.Contains(instrument))
                    {
                        strategy.OrdersBeingSent.Remove(instrument);
                    }
                    // For historical alerts the log gives that reason, not the decision's reason,
                    // even when the decision also rejected the trade.
                    if (isHistorical)
                    {
                        AddMessage($"Alert received for {symbol} from {strategy.Name} but not sending since was historical alert.", "Order Not Sent");
                    }
                    else
                    {
                        AddMessage($"Alert received for {symbol} from {strategy.Name} but not sending: {decision.Reason}", "Order Not Sent");
                    }
                }
            }
        }

        /// <summary>
        /// Handles one broker dropping: logs uptime and a per-session disconnect count, resets that
        /// broker's UI and collections, and clears history tracking if it held positions. Once
        /// Connected reports false, all shared trading state is wiped. Any exception is logged
        /// rather than thrown.
        /// </summary>
        private void _broker_onDisconnected(IBroker broker)
        {
            try
            {
                // Add detailed disconnect logging
                string connectInfo = _brokerConnectTime.TryGetValue(broker, out var ct)
                    ? $"{(DateTime.Now - ct).TotalSeconds:F0}s"
                    : "unknown";
                // The counter starts at 0 and rises once per disconnect. The connect handler reads
                // it as the reconnect number, so the second drop logs "disconnect #2".
                if (!_brokerReconnectCount.ContainsKey(broker)) _brokerReconnectCount[broker] = 0;
                _brokerReconnectCount[broker]++;
                _brokerDisconnectTime[broker] = DateTime.Now;
                AddMessage($"Broker disconnected: {broker.Name()}, was connected for {connectInfo}, disconnect #{_brokerReconnectCount[broker]} this session");
                RobotPerfLog.Log(this, $"Broker disconnected: {broker.Name()}, was connected for {connectInfo}, disconnect #{_brokerReconnectCount[broker]} this session");
                _brokerConnected[broker] = false;
                // Positions are captured before anything is cleared; the snapshot later decides
                // whether profit charts and history sets are reset.
                var posForBroker = _positions.ToList().Where(x => x.Broker == broker).ToList();
                this.InvokeIfRequired(() =>
                {
                    if (_connectButtons.ContainsKey(broker))
                    {
                        _connectButtons[broker].Enabled = true;
                    }
                    if (_disconnectButtons.ContainsKey(broker))
                    {
                        _disconnectButtons[broker].Enabled = false;
                    }
                    if (_brokerLabels.ContainsKey(broker))
                    {
                        // Pink marks a disconnected broker; the connect handler sets the same
                        // label back to light green.
                        _brokerLabels[broker].BackColor = Color.LightPink;
                    }

                    UpdateConnectionTitle();
                    UpdateWindowTitle();
                    
                    if (_brokerToolStripItems.ContainsKey(broker))
                    {
                        _brokerToolStripItems[broker].Text = broker.Name();
                        _brokerToolStripItems[broker].Checked = false;
                        _brokerToolStripItems[broker].ForeColor = Color.Black;

                        // The first dropdown item only gets its image and "Connect" text when the
                        // broker supplies an off image.
                        if (broker.ImageOff() != null)
                        {
                            _brokerToolStripItems[broker].DropDownItems[0].Image = broker.ImageOff();
                            _brokerToolStripItems[broker].DropDownItems[0].Text = "Connect";
                        }
                    }

                    UpdateConnectMenuText();
                    UpdateConnectedStatus();
                });

                // ResetBroker does its clearing on the UI thread, after the UI updates above have
                // been queued.
                ResetBroker(broker);
                // Both end markers go back to false, so they only become true again from the next
                // session's data.
                if (_receivedPositionsEnd.ContainsKey(broker))
                {
                    _receivedPositionsEnd[broker] = false;
                }
                if (_receivedExecutionsEnd.ContainsKey(broker))
                {
                    _receivedExecutionsEnd[broker] = false;
                }

                // Clear deprecated data.
                if (posForBroker.Count > 0)
                {
                    // Only brokers that held positions trigger chart clearing and the removal of
                    // their history-requested, history-completed and market-feed symbol sets.
                    ClearProfitCharts();
                    if (_historicalDataCompletedSymbols.ContainsKey(broker))
                    {
                        _historicalDataCompletedSymbols[broker].Clear();
                    }
                    if (_historicalDataRequestedSymbols.ContainsKey(broker))
                    {
                        _historicalDataRequestedSymbols[broker].Clear();
                    }
                    if (_startedMarketFeed.ContainsKey(broker))
                    {
                        _startedMarketFeed[broker].Clear();
                    }
                    // Linking stays paused while any broker still has incomplete history.
                    _symbolLinkingPaused = !HistoryCompletedForAll();
                }

                // Connected false means no broker remains, so accounts, positions, orders,
                // executions, shares traded and the profit continuum are all emptied and the
                // shared views refreshed.
                if (!Connected)
                {
                    CallAllToolConnectionClosed();
                    UpdateReceivedExecutionsEnd(false);
                    _requestedYesterdayClose.Clear(); // Make sure this is actually cleared out before re-connecting.
                    _accounts.Clear();
                    _positions.Clear();
                    _positionsByInstrument.Clear();
                    _orders.Clear();
                    _executions.Clear();
                    _profitContinuum.Reset();
                    _sharesTraded.Clear();
                    _symbolLinkingPaused = true;
                    UpdateSharedOrders();
                    UpdateSharedExecutions();
                    UpdateSharedPositions();

                    this.InvokeIfRequired(() =>
                    {
                        foreach (var chart in Charts.GetAllOpenCharts())
                        {
                            try
                            {
                                // A failure on one chart is ignored so the remaining charts are
                                // still cleared.
                                chart.ClearBrowserTradeDataOnBrokerDisconnected();
                            }
                            catch (Exception)
                            {
                                // Likely exception setting javascript.
                                continue;
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                AddMessage("Exception in disconnection from broker " + broker.Name() + ", " + ex.Message + ", st=" + ex.StackTrace, "N/A", true);
            }
        }

        /// <summary>
        /// Clears every per-broker order, position, execution and timeout collection for this
        /// broker, and resets its TdAmeritradeAccount entries so their requests start over. The
        /// work runs on the UI thread because these collections may be bound to grids.
        /// </summary>
        private void ResetBroker(IBroker broker)
        {
            // Ensure you will always close these items from within the form main or UI thread.
            this.InvokeIfRequired(() =>
            {
                // Remove timeout items for the broker.
                if (_executionTimeouts.ContainsKey(broker))
                {
                    _executionTimeouts[broker].Clear();
                }
                if (_globalizedOrders.ContainsKey(broker))
                {
                    _globalizedOrders[broker].Clear();
                }
                if (_globalizedExecutions.ContainsKey(broker))
                {
                    _globalizedExecutions[broker].Clear();
                }
                if (_globalizedPositions.ContainsKey(broker))
                {
                    _globalizedPositions[broker].Clear();
                }
                if (_currentOrders.ContainsKey(broker))
                {
                    _currentOrders[broker].Clear();
                }
                if (_currentPositions.ContainsKey(broker))
                {
                    _currentPositions[broker].Clear();
                }
                if (_historicalOrders.ContainsKey(broker))
                {
                    _historicalOrders[broker].Clear();
                }
                foreach (var account in _accounts.OfType<TdAmeritradeAccount>().ToList())
                {
                    if (account.Broker == broker)
                    {
                        account.Requesting = false;
                        // MinValue places the next request date before any real time.
                        account.NextRequestDate = DateTime.MinValue;
                    }
                }
            });
        }

        /// <summary>
        /// Handles a broker coming up: clears its connecting flag, pauses symbol linking, switches
        /// its UI to the connected look, merges queued GUI items and restores account metadata. It
        /// then records the connect time and logs whether this is an initial connect or a
        /// reconnect. Exceptions are logged, not thrown.
        /// </summary>
        private void _broker_onConnected(IBroker broker)
        {
            try
            {
                // The key is created if needed so the indexer assignment below cannot fail on a
                // first connect.
                if (!_brokerConnecting.ContainsKey(broker))
                {
                    _brokerConnecting.Add(broker, false);
                }
                _brokerConnecting[broker] = false;
                _symbolLinkingPaused = true;
                this.InvokeIfRequired(() =>
                {
                    if (_connectButtons.ContainsKey(broker))
                    {
                        _connectButtons[broker].Enabled = false;
                    }
                    if (_disconnectButtons.ContainsKey(broker))
                    {
                        _disconnectButtons[broker].Enabled = true;
                    }
                    if (_brokerLabels.ContainsKey(broker))
                    {
                        _brokerLabels[broker].BackColor = Color.LightGreen;
                    }

                    UpdateConnectionTitle();
                    UpdateWindowTitle();

                    if (_brokerToolStripItems.ContainsKey(broker))
                    {
                        _brokerToolStripItems[broker].Text = broker.Name() + " (Connected)";
                        _brokerToolStripItems[broker].Checked = true;
                        _brokerToolStripItems[broker].ForeColor = Color.Green;

                        if (broker.ImageOn() != null)
                        {
                            _brokerToolStripItems[broker].DropDownItems[0].Image = broker.ImageOn();
                            _brokerToolStripItems[broker].DropDownItems[0].Text = "Disconnect";
                        }
                    }

                    UpdateConnectMenuText();
                    UpdateConnectedStatus();
                    AttachItemsQueuedForGui(broker);
                    UpdateReceivedExecutionsEnd(false); // If this is done after the end is received, the orders will be cleared.

                    // Make sure that positions for reporting are reset once a broker is connected.
                    if (_profitContinuum != null)
                    {
                        // The continuum is pointed back at _positions, which the disconnect path
                        // may have emptied.
                        _profitContinuum.Positions = _positions;
                    }
                });

                // Metadata is thawed for each account already known for this broker, iterating
                // over a snapshot so the account list can change meanwhile.
                foreach (var acct in _accounts.ToList().Where(x => x.Broker == broker).ToList())
                {
                    ThawRobotMetadata(broker, acct);
                }

                _brokerConnected[broker] = true;
                // The connect time is what the disconnect handler subtracts to report how long the
                // broker stayed up.
                _brokerConnectTime[broker] = DateTime.Now;
                Connected = true;
                DateTime prevDisconnect;
                // The reconnect number is the count of earlier disconnects. After one drop 30
                // seconds ago the label reads " (reconnect #1, gap=30s)"; with none it reads "
                // (initial connect)".
                int reconnects = _brokerReconnectCount.ContainsKey(broker) ? _brokerReconnectCount[broker] : 0;
                string gapInfo = _brokerDisconnectTime.TryGetValue(broker, out prevDisconnect)
                    ? $", gap={(DateTime.Now - prevDisconnect).TotalSeconds:F0}s"
                    : "";
                string connectLabel = reconnects > 0 ? $" (reconnect #{reconnects}{gapInfo})" : " (initial connect)";
                AddMessage($"Broker connected: {broker.Name()}{connectLabel}");
                RobotPerfLog.Log(this, $"Broker connected: {broker.Name()}{connectLabel}");
                StartDailyResetTimer();

                // Log the broker into the Client Activity dashboard.
                LogConnection(broker);
            }
            catch (Exception ex)
            {
                AddMessage("Error on onConnected routine: " + ex.Message + ", st=" + ex.StackTrace, "N/A", true);
            }
        }

        /// <summary>
        /// Resets profit charts in both docked tab pages and standalone forms. PositionsGrid
        /// controls get ProfitChartClearRedraw(clear); Chromium P/L controls clear their summary or
        /// detail points and reload, but only once their initial chart has been shown. Nothing
        /// happens while the robot is closing.
        /// </summary>
        private void ClearProfitCharts()
        {
            if (_robotClosing)
            {
                return;
            }
            var tabPages = GuiEnvironment.GetAll(this, typeof(TITabPageWithSingleControl)).OfType<TITabPageWithSingleControl>();
            // clear is true only while positions remain.
            bool clear = false;
            if (_positions.Count > 0)
            {
                clear = true;
            }
            foreach (var tabPage in tabPages)
            {
                if (tabPage.TheControl is PositionsGrid positionsGrid)
                {
                    positionsGrid.ProfitChartClearRedraw(clear);
                }
                else if (tabPage.TheControl is ChromiumProfitLossControl chromiumProfitLossControl)
                {
                    if (chromiumProfitLossControl.ProfitLossTypeSetting == ChromiumProfitLossControl.ProfitLossType.SUMMARY && chromiumProfitLossControl.InitialProfitLossSummaryChartShown())
                    {
                        chromiumProfitLossControl.ClearProfitLossSummaryDataPoints();
                        chromiumProfitLossControl.LoadChartURL();
                    }
                    else if (chromiumProfitLossControl.ProfitLossTypeSetting == ChromiumProfitLossControl.ProfitLossType.DETAIL && chromiumProfitLossControl.InitialProfitLossDetailChartShown())
                    {
                        chromiumProfitLossControl.ClearProfitLossDetailDataPoints();
                        chromiumProfitLossControl.LoadChartURL();
                    }
                }
            }
            // Disposed forms are skipped so no cleared control belongs to a closed window.
            var forms = Application.OpenForms.OfType<FormWithSingleControl>().Where(x => !x.IsDisposed).ToList();
            foreach (FormWithSingleControl form in forms)
            {
                if (form.TheControl is PositionsGrid positionsGrid)
                {
                    positionsGrid.ProfitChartClearRedraw(clear);
                }
                else if (form.TheControl is ChromiumProfitLossControl chromiumProfitLossControl)
                {
                    if (chromiumProfitLossControl.ProfitLossTypeSetting == ChromiumProfitLossControl.ProfitLossType.SUMMARY && chromiumProfitLossControl.InitialProfitLossSummaryChartShown())
                    {
                        chromiumProfitLossControl.ClearProfitLossSummaryDataPoints();
                        chromiumProfitLossControl.LoadChartURL();
                    }
                    else if (chromiumProfitLossControl.ProfitLossTypeSetting == ChromiumProfitLossControl.ProfitLossType.DETAIL && chromiumProfitLossControl.InitialProfitLossDetailChartShown())
                    {
                        chromiumProfitLossControl.ClearProfitLossDetailDataPoints();
                        chromiumProfitLossControl.LoadChartURL();
                    }
                }
            }
        }

        /// <summary>
        /// Sends a log_in execution message with the program version id and the broker name as
        /// source. Any exception is swallowed so connection handling is never interrupted by this
        /// report.
        /// </summary>
        private void LogConnection(IBroker broker)
        {
            try
            {
                this._sendManager.SendMessage(TalkWithServer.CreateMessage("command", "execution_message", 
                    "action", "log_in", 
                    "vendor_id", GuiEnvironment.GetProgramVersionId(),
                    "source", broker.Name()));
            }
            catch { }
        }

        /// <summary>
        /// When the robot first connects to the broker, this method will make sure that any queued items for
        /// the BindingListWithRemoving remote collections that the robot maintains will be refreshed on the
        /// GUI when they are attached.
        /// </summary>
        /// <param name="broker"></param>
        private void AttachItemsQueuedForGui(IBroker broker)
        {
            if (_executionsQueuedForGui.ContainsKey(broker))
            {
                // Using a new collection and attaching at once has the potential to prevent problems
                // with iteration to set EqualityComparer properties later on. Add all the existing
                // executions and append all the queued ones until a BindingListWithRemoving method
                // can be created to replace based on comparison of value.
                BindingListWithRemoving<TradeExecution> newExecutions = new BindingListWithRemoving<TradeExecution>();
                // Existing executions come first and this broker's queued ones are appended, so
                // earlier entries keep their order.
                foreach (TradeExecution t in _executions.ToList())
                {
                    newExecutions.Add(t);
                }
                foreach (TradeExecution t in _executionsQueuedForGui[broker].ToList())
                {
                    newExecutions.Add(t);
                }
                // This clears only this broker's queue, like the messages and positions branches
                // below.
                _executionsQueuedForGui[broker].Clear();

                this.InvokeIfRequired(() =>
                {
                    // Clearing and refilling happens on the UI thread because _executions is bound
                    // to grids.
                    _executions.Clear();
                    foreach (TradeExecution t in newExecutions.ToList())
                    {
                        _executions.Add(t);
                    }
                });
            }
            // Orders, messages and positions follow the same pattern as executions: existing
            // items, then queued items, queue cleared, list rebuilt on the UI thread.
            if (_ordersQueuedForGui.ContainsKey(broker))
            {
                // Using a new collection and attaching at once has the potential to prevent problems
                // with iteration to set EqualityComparer properties later on. Add all the existing
                // orders and append all the queued ones until a BindingListWithRemoving method
                // can be created to replace based on comparison of value.
                BindingListWithRemoving<TradeOrder> newOrders = new BindingListWithRemoving<TradeOrder>();
                foreach (TradeOrder t in _orders)
                {
                    newOrders.Add(t);
                }
                foreach (TradeOrder t in _ordersQueuedForGui[broker].ToList())
                {
                    newOrders.Add(t);
                }
                _ordersQueuedForGui[broker].Clear();

                this.InvokeIfRequired(() =>
                {
                    _orders.Clear();
                    foreach (TradeOrder t in newOrders.ToList())
                    {
                        _orders.Add(t);
                    }
                });
            }
            if (_messagesQueuedForGui.ContainsKey(broker))
            {
                // Using a new collection and attaching at once has the potential to prevent problems
                // with iteration to set EqualityComparer properties later on. Add all the existing
                // messages and append all the queued ones until a BindingListWithRemoving method
                // can be created to replace based on comparison of value.
                BindingListWithRemoving<RobotMessage> newMessages = new BindingListWithRemoving<RobotMessage>();
                foreach (RobotMessage t in _messages)
                {
                    newMessages.Add(t);
                }
                foreach (RobotMessage t in _messagesQueuedForGui[broker].ToList())
                {
                    newMessages.Add(t);
                }
                _messagesQueuedForGui[broker].Clear();

                this.InvokeIfRequired(() =>
                {
                    _messages.Clear();
                    foreach (RobotMessage t in newMessages.ToList())
                    {
                        _messages.Add(t);
                    }
                });
            }
            if (_positionsQueuedForGui.ContainsKey(broker))
            {
                // Using a new collection and attaching at once has the potential to prevent problems
                // with iteration to set EqualityComparer properties later on. Add all the existing
                // positions and append all the queued ones until a BindingListWithRemoving method
                // can be created to replace based on comparison of value.
                BindingListWithRemoving<Position> newPositions = new BindingListWithRemoving<Position>();
                foreach (Position t in _positions)
                {
                    newPositions.Add(t);
                }
                foreach (Position t in _positionsQueuedForGui[broker].ToList())
                {
                    newPositions.Add(t);
                }
                _positionsQueuedForGui[broker].Clear();

                this.InvokeIfRequired(() =>
                {
                    _positions.Clear();
                    foreach (Position t in newPositions.ToList())
                    {
                        _positions.Add(t);
                    }
                });
            }
        }

        /// <summary>
        /// Adds the strategy to the end of _strategies and logs the change as "added". Being last,
        /// it is used for alerts only by a name match or when no earlier strategy matches the
        /// alert's direction.
        /// </summary>
        public void AddStrategy(TradingStrategy strategy)
        {
            _strategies.Add(strategy);
            LogStrategyChange(strategy, "added");
        }

        /// <summary>
        /// ISaveLayout's WindowIconCache is served by the class's own WindowIconCache member.
        /// </summary>
        WindowIconCache ISaveLayout.WindowIconCache => WindowIconCache;
    }
}
