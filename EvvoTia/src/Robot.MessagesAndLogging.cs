/*
 * Keeps the trading window's state and records in step with broker events, then logs them.
 * Executions update per-account share totals and the shared position map. Orders and fills are
 * reported to the server once per lifecycle event. Incoming alerts run on worker threads and may
 * wait for a price request to finish. Text messages go to a capped on-screen list and to a disk
 * queue, which one background loop drains into a daily log file.
 */
using CefSharp;
using CefSharp.WinForms;
using LumenWorks.Framework.IO.Csv;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Resources;
using System.Speech.Synthesis;
using System.Threading;
using System.Timers;
using System.Web.UI.WebControls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Xml;
using EvvoTia;
using CyleNia.Extensions;
using CyleNia.Logging;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.XML;
using WeifenLuo.WinFormsUI.Docking;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using Button = System.Windows.Forms.Button;
using ComboBox = System.Windows.Forms.ComboBox;
using DataGridView = System.Windows.Forms.DataGridView;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;
using ListBox = System.Windows.Forms.ListBox;
using MessageBox = System.Windows.Forms.MessageBox;
using TextBox = System.Windows.Forms.TextBox;
using Timer = System.Windows.Forms.Timer;

namespace EvvoTia
{
    public partial class Robot: Form, IMainProgram, ISaveLayout, ICultureListener, IFont, ISnapToGrid, IAccountStatusChanged, TopListRequest.Listener, IAcceptSymbolLinking, IHaveGrids, ICanRefreshNow, ISymbolLinkingChannel, IHandlesStrategies, ILoadedGlobalSettingsReceiver, ITradingHost
    {
        /// <summary>
        /// Notifies any open charts that they should refresh their trade data
        /// for this symbol.
        /// </summary>
        /// <param name="symbol"></param>
        private void RefreshChartsTradeData(string symbol)
        {
            // Logs the caller's stack before the work so slow refreshes can be traced to their
            // source.
            RobotPerfLog.Log(this, "Performance Fix 5 - RefreshChartsTradeData");
            RobotPerfLog.LogWithStackTrace(this, $"[RefreshChartsTradeData] symbol={symbol}", 1, 8);
            // Timing starts before the marshal to the UI thread, so the reported duration includes
            // any wait to get onto that thread.
            DateTime startTime = DateTime.Now;
            MiscHelper.InvokeIfRequired(this, new MethodInvoker(delegate ()
            {
                // Only charts whose Symbol exactly equals the argument are refreshed, so the
                // comparison is case-sensitive.
                foreach (var x in Charts.GetAllOpenCharts().Where(x => x.Symbol == symbol))
                {
                    // Each chart is refreshed in its own try, so one chart that throws does not
                    // stop the rest.
                    try { x.RefreshTradeData(); }
                    catch (Exception ex) { string st = ex.StackTrace; }
                }
                double durationMs = (DateTime.Now - startTime).TotalMilliseconds;
                RobotPerfLog.Log(this, $"[RefreshChartsTradeData] symbol={symbol} COMPLETED in {durationMs:F1}ms");
            }));
        }

        /// <summary>
        /// Stores the shares traded for the symbol.
        /// 
        /// Stores the shares traded for the symbol for a given account, allowing storage of the shares traded
        /// for the symbol from many different accounts.
        /// </summary>
        private void UpdateSharesTraded(TradeExecution execution)
        {
            // An execution with no account is ignored entirely, so neither the totals nor the
            // position are touched.
            IBroker broker = execution.Broker;
            Account account = execution.Account;
            if (account == null) { return; }
            // Creates the per-account symbol map the first time that account reports an execution.
            if (!_sharesTraded.ContainsKey(account)) { _sharesTraded.Add(account, new Dictionary<string, decimal>()); }
            Dictionary<string, decimal> accountSpecificData = _sharesTraded[account];
            // Buys and sells both add their absolute size. For example, buying 100 and then
            // selling 100 gives 200 shares traded, not 0.
            decimal shares = Math.Abs(execution.Shares);
            string symbol = execution.Symbol;
            if (!accountSpecificData.ContainsKey(symbol)) { accountSpecificData.Add(symbol, 0M); }
            accountSpecificData[symbol] += shares;
            // GetPosition creates the position if needed, so a position exists for every symbol
            // that has executed on a given account.
            Position pos = GetPosition(symbol, broker, execution.Account, execution.Instrument.SecType);
            // Recomputes the position's SharesTraded from the per-account totals just updated
            // above.
            UpdateSharesTraded(pos);
            UpdateExitPriceInfo(execution, pos);
        }

        /// <summary>
        /// Collects the position of every account for the stock instrument of this symbol. Other
        /// security types are not looked up.
        /// </summary>
        private List<Position> GetPositions(string symbol)
        {
            List<Position> pos = new List<Position>();
            Instrument instrument = GetInstrument(symbol, "STK");
            if (_positionsByInstrument.ContainsKey(instrument))
            {
                // Iterates a copy of the keys so the map can change during the loop, and rechecks
                // each key before reading it.
                foreach (Account account in _positionsByInstrument[instrument].Keys.ToList())
                {
                    if (_positionsByInstrument[instrument].ContainsKey(account))
                    {
                        Position position = _positionsByInstrument[instrument][account];
                        pos.Add(position);
                    }
                }
            }
            return pos;
        }

        /// <summary>
        /// Returns the single shared Position for this instrument and account, creating and storing
        /// it on first use. The Position built here is thrown away if one already exists.
        /// </summary>
        public Position GetPosition(string symbol, IBroker broker, Account account, string secType)
        {
            Instrument instrument = GetInstrument(symbol, secType);
            Position pos = new Position() { Instrument = instrument, Account = account };
            // If the instrument is already known but this account is not, the new Position is
            // stored under that instrument. An instrument seen for the first time gets its
            // map created with this account.
            if (_positionsByInstrument.ContainsKey(instrument)) { if (_positionsByInstrument[instrument].ContainsKey(account)) { pos = _positionsByInstrument[instrument][account]; } else { _positionsByInstrument[instrument].Add(account, pos); } }
            else
            {
                Dictionary<Account, Position> dictionaryDataByAccount = new Dictionary<Account, Position>() { { account, pos } };
                _positionsByInstrument.Add(pos.Instrument, dictionaryDataByAccount);
            }
            // Row data is filled lazily and only while it is still null. Once set, later calls
            // keep the first row found.
            if (pos.RowData == null) { pos.RowData = GetAlertRowData(instrument); }
            return pos;
        }

        #region PF17: Cache invalidation helper

        /// <summary>
        /// Fix 17 — Signal that the alert row data cache is stale.
        /// Requests arriving within 50 ms of the previous one are skipped.
        /// </summary>
        private void InvalidateAlertRowDataCache()
        {
            var now = DateTime.Now;
            // The interval is measured from the last request that was honored. With a 50 ms
            // window, requests at 0, 30 and 60 ms give: honored, skipped, honored.
            if ((now - _lastCacheInvalidateRequest).TotalMilliseconds < CACHE_INVALIDATE_DEBOUNCE_MS)
            {
                RobotPerfLog.Log(this, "Performance Fix 17 - InvalidateAlertRowDataCache DEBOUNCED (skipped)");
                return;
            }
            // Only honored requests move the timestamp, so a steady stream of skipped calls cannot
            // postpone invalidation forever.
            _lastCacheInvalidateRequest = now;
            RobotPerfLog.Log(this, "Performance Fix 17 - InvalidateAlertRowDataCache");
            // A collection Count is never -1, so the next GetAlertRowData call with executions
            // present is forced to rebuild.
            _alertRowDataOrdersVersion = -1;
        }

        #endregion

        /// <summary>
        /// Maps an instrument's symbol to the alert row of the newest order for that symbol.
        /// Results come from a dictionary that is rebuilt only when the order count changes.
        /// </summary>
        private RowData GetAlertRowData(Instrument instrument)
        {
            // A null instrument gives null instead of a lookup failure.
            if (instrument == null) { return null; }
            // Fix 9 / Fix 17 — fast path before any executions exist:
            // resolve the row directly from the lookup dictionary without rebuilding it.
            if (!_hasAnyExecutions)
            {
                // Before any executions, the dictionary is returned as is, even if it is stale or
                // empty.
                _alertRowDataBySymbol.TryGetValue(instrument.Symbol, out RowData simpleResult);
                return simpleResult;
            }
            // The order count acts as the cache version. Edits that leave the count unchanged
            // therefore do not trigger a rebuild unless an invalidation has been requested.
            int ordersVersion = _orders.Count;
            if (ordersVersion != _alertRowDataOrdersVersion)
            {
                RobotPerfLog.Log(this, $"Performance Fix 9 - GetAlertRowData CACHE REBUILD: orderCount={ordersVersion}");
                _alertRowDataBySymbol.Clear();
                var lastBySymbol = new Dictionary<string, TradeOrder>();
                // Works over a snapshot of the orders. Orders with no instrument or an empty
                // symbol are skipped.
                foreach (TradeOrder x in _orders.ToList())
                {
                    if (x.Instrument != null)
                    {
                        string symbol = x.Instrument.Symbol;
                        if (!string.IsNullOrEmpty(symbol))
                        {
                            // Keeps the order with the latest Created time per symbol. For
                            // example, orders created at 9:30, 9:35 and 9:31 leave the 9:35 one.
                            if (!lastBySymbol.ContainsKey(symbol) || x.Created > lastBySymbol[symbol].Created) { lastBySymbol[symbol] = x; }
                        }
                    }
                }
                foreach (KeyValuePair<string, TradeOrder> item in lastBySymbol)
                {
                    // If the newest order for a symbol has no row data, that symbol gets no entry,
                    // even when an older order has one.
                    if (item.Value != null && item.Value.RowData != null) { _alertRowDataBySymbol[item.Key] = item.Value.RowData; }
                }
                _alertRowDataOrdersVersion = ordersVersion;
            }
            // Symbols with no cached row give null.
            _alertRowDataBySymbol.TryGetValue(instrument.Symbol, out RowData result);
            return result;
        }

        /// <summary>
        /// Sets the position's SharesTraded to the total stored for its own account and symbol. A
        /// position with no account gets 0.
        /// </summary>
        private void UpdateSharesTraded(Position position)
        {
            if (position == null) { return; }
            decimal sharesTraded = 0M;
            // Loops over a copy of the account keys. Only the account equal to the position's
            // account adds to the sum.
            foreach (Account account in _sharesTraded.Keys.ToList())
            {
                if (_sharesTraded[account].ContainsKey(position.Symbol))
                {
                    if (position.Account != null && account.Equals(position.Account))
                    { sharesTraded += _sharesTraded[account][position.Symbol]; }
                }
            }
            position.SharesTraded = sharesTraded;
        }

        /// <summary>
        /// Reports an execution to the server. Executions are sent only when reporting is enabled
        /// and the broker has finished its initial execution download, so the historic fills
        /// received at connect are not re-sent.
        /// </summary>
        private void LogExecutionMessage(TradeExecution tradeExecution)
        {
            try
            {
                // Indexing the end-flag map throws for an unknown broker. The catch below turns
                // that into a logged message.
                if (_sendExecutionMessages && _receivedExecutionsEnd[tradeExecution.Broker])
                {
                    string action = "order_filled";

                    string dir = "n_a";

                    if (tradeExecution.TradeOrder != null)
                    {
                        // Direction comes from buy or sell and entry or exit. Buy with entry is
                        // buy_long, buy with exit is buy_to_cover, sell with entry is sell_short,
                        // and sell with exit is sell_long. With no order, or no branch matching,
                        // the direction stays n_a.
                        if (tradeExecution.TradeOrder.Buy && tradeExecution.TradeOrder.IsEntryOrder == true) { dir = "buy_long"; }
                        else if (tradeExecution.TradeOrder.Buy && tradeExecution.TradeOrder.IsEntryOrder == false) { dir = "buy_to_cover"; }
                        else if (!tradeExecution.TradeOrder.Buy && tradeExecution.TradeOrder.IsEntryOrder == true) { dir = "sell_short"; }
                        else if (!tradeExecution.TradeOrder.Buy && tradeExecution.TradeOrder.IsEntryOrder == false) { dir = "sell_long"; }
                    }

                    decimal shares = Math.Abs(tradeExecution.Shares);
                    // Source defaults to the zero value of the enum when the execution has no
                    // linked order.
                    TradeOrderSource source = 0;
                    if (tradeExecution.TradeOrder != null) { source = tradeExecution.TradeOrder.Source; }
                    string userName = GetLogAccountName(tradeExecution.Broker, tradeExecution.Account);
                    string orderId = tradeExecution.OrderId;

                    string programVersion = GuiEnvironment.GetProgramVersionId();

                    // is_long here comes from the execution's own side, not from the order.
                    string isLongStr = (tradeExecution.IsBuy ? "1" : "0");

                    // The file-only copy of the log names the action as order_filled, while the
                    // server message below sends action as exec.
                    AddMessage($"Logging execution: {tradeExecution.Symbol}, remote_user_name={userName}, action={action}, shares={shares}, direction={dir}, source={source}", "fileonly");
                    _sendManager.SendMessage(TalkWithServer.CreateMessage("command", "execution_message", "remote_user_name", userName, "action", "exec", "shares", shares, "direction", dir, "source", source, "symbol", tradeExecution.Symbol, "broker", tradeExecution.Broker.Name(), "exec_id", tradeExecution.ExecId, "fill_price", tradeExecution.Price, "is_long", isLongStr, "trade_id", tradeExecution.OrderReference, "order_id", orderId, "vendor_id", programVersion));
                }
            }
            catch (Exception ex)
            {
                AddMessage($"Exception in LogExecutionMessage from {ex.Message}, st={ex.StackTrace}", "N/A");
            }
        }

        /// <summary>
        /// Reports at most one event per call, in priority order: first an unlogged fill, then
        /// creation, then cancel. The Logged flags make each event go out only once.
        /// </summary>
        private void LogOrder(TradeOrder order)
        {
            //process filled order first
            if (order.Status == TradeOrderStatus.PartiallyFilled || order.Status == TradeOrderStatus.Filled)
            {
                // A fill is logged only when shares have actually filled. A Filled status with
                // zero FilledShares falls through to the creation and cancel checks.
                if (order.LoggedFill == false && order.FilledShares > 0)
                {
                    string action = "order_filled";
                    string dir = "n_a";

                    if (order.Buy && order.IsEntryOrder == true) { dir = "buy_long"; }
                    else if (order.Buy && order.IsEntryOrder == false) { dir = "buy_to_cover"; }
                    else if (!order.Buy && order.IsEntryOrder == true) { dir = "sell_short"; }
                    else if (!order.Buy && order.IsEntryOrder == false) { dir = "sell_long"; }

                    decimal shares = Math.Abs(order.FilledShares);
                    TradeOrderSource source = 0;
                    if (order != null) { source = order.Source; }
                    string good_after_time = "";
                    // The good-after time is sent as a time_t of the local time, or as an empty
                    // string when there is none.
                    if (order.GoodAfterTime.HasValue) { good_after_time = ServerFormats.ToTimeT(order.GoodAfterTime.Value.ToLocalTime()).ToString(); }
                    string userName = GetLogAccountName(order.Broker, order.Account);

                    AddMessage($"Logging order order_filled: {order.Symbol}, remote_user_name={userName}, action={action}, direction={dir}, shares={shares}, filledshares={order.FilledShares}, filledprice={order.FilledPrice}, source={source}, status={order.Status}", "fileonly");
                    // The flag is set before sending, so a send that fails is not retried on the
                    // next call.
                    order.LoggedFill = true;
                    _sendManager.SendMessage(TalkWithServer.CreateMessage("command", "execution_message", "remote_user_name", userName, "action", action, "shares", shares, "direction", dir, "source", source, "symbol", order.Symbol, "is_long", (order.Buy ? "1" : "0"), "order_id", order.LocalOrderId, "trade_id", order.OrderReference, "fill_price", order.FilledPrice, "stop_price", order.StopPrice, "limit_price", order.LimitPrice, "good_after_time", good_after_time, "trade_id", order.OrderReference, "status", order.Status.ToString(), "broker", order.Broker.Name(), "vendor_id", GuiEnvironment.GetProgramVersionId()));
                    // Returning here means an order first seen already filled has its creation
                    // logged on a later call only, and only if one comes.
                    return;
                }
            }

            if (order.LoggedCreation == false)
            {
                // Action is chosen from the order type. A market order with a good-after time is
                // reported as time_stop. Types not listed stay other.
                string action = "other";    //market_order, limit_order, stop_order, stop_limit, time_stop

                if (order.TradeType == TradeType.Limit) { action = "limit_order"; }
                else if (order.TradeType == TradeType.Stop) { action = "stop_order"; }
                else if (order.TradeType == TradeType.Market && order.GoodAfterTime != null) { action = "time_stop"; }
                else if (order.TradeType == TradeType.Market && order.GoodAfterTime == null) { action = "market_order"; }
                else if (order.TradeType == TradeType.StopLimit) { action = "stop_limit"; }

                decimal shares = Math.Abs(order.OriginalShares);
                TradeOrderSource source = 0;
                if (order != null) { source = order.Source; }
                string good_after_time = "";

                if (order.GoodAfterTime.HasValue) { good_after_time = ServerFormats.ToTimeT(order.GoodAfterTime.Value.ToLocalTime()).ToString(); }
                string userName = GetLogAccountName(order.Broker, order.Account);
                string is_Long = order.Buy ? "1" : "0";

                AddMessage($"Logging order created: {order.Symbol}, remote_user_name={userName}, action={action}, shares={shares}, source={source}", "fileonly");
                // Marked as logged before sending, the same way as for fills.
                order.LoggedCreation = true;
                _sendManager.SendMessage(TalkWithServer.CreateMessage("command", "execution_message", "remote_user_name", userName, "action", action, "shares", shares, "source", source, "symbol", order.Symbol, "status", order.Status.ToString(), "stop_price", order.StopPrice, "limit_price", order.LimitPrice, "is_long", is_Long, "trade_id", order.OrderReference, "good_after_time", good_after_time, "order_id", order.LocalOrderId, "broker", order.Broker.Name(), "vendor_id", GuiEnvironment.GetProgramVersionId()));
                return;
            }
            {
                // A cancel is reported only after creation has been logged on an earlier call,
                // because the creation branch returns first.
                if (order.Status == TradeOrderStatus.Canceled && order.LoggedCancel == false)
                {
                    string action = "cancel";
                    TradeOrderSource source = 0;
                    if (order != null) { source = order.Source; }
                    string is_Long = order.Buy ? "1" : "0";
                    string userName = GetLogAccountName(order.Broker, order.Account);
                    decimal shares = Math.Abs(order.OriginalShares);
                    string good_after_time = "";

                    if (order.GoodAfterTime != null) { good_after_time = ServerFormats.ToTimeT(order.GoodAfterTime.Value.ToLocalTime()).ToString(); }

                    AddMessage($"Logging order cancel: {order.Symbol}, remote_user_name={userName}, action={action}, source={source}", "fileonly");
                    order.LoggedCancel = true;
                    _sendManager.SendMessage(TalkWithServer.CreateMessage("command", "execution_message", "remote_user_name", userName, "action", action, "shares", shares, "source", source, "symbol", order.Symbol, "status", order.Status.ToString(), "stop_price", order.StopPrice, "limit_price", order.LimitPrice, "is_long", is_Long, "trade_id", order.OrderReference, "good_after_time", good_after_time, "order_id", order.LocalOrderId, "broker", order.Broker.Name(), "vendor_id", GuiEnvironment.GetProgramVersionId()));
                }
            }
        }

        /// <summary>
        /// Builds the account label sent to the server as the broker code plus :: plus the account
        /// name, for example XX::U123. Either part missing is handled: no broker gives n_a::U123,
        /// and no account gives just the broker code.
        /// </summary>
        private string GetLogAccountName(IBroker broker, Account account)
        {
            string internalCode = "n_a";
            if (broker != null) { internalCode = broker.InternalCode(); }
            if (account != null) { internalCode += "::" + account.Name; }
            return internalCode;
        }

        private void _broker_onMessageSent(IBroker broker, string message, string source, bool recordUseCase)
        {
            // Broker messages flagged as use-case records are not added to the message log.
            if (!recordUseCase) { AddMessage(broker, message, source); }
        }

        /// <summary>
        /// Adds a new message to the message list.
        /// </summary>
        /// <param name="text"></param>
        public void AddMessage(string text, string source = "N/A", bool logToCloud = true)
        {
            // Marshals to the UI thread before logging. The source fileonly keeps the text out of
            // the on-screen list, but it is still written to disk with fileonly as its source
            // column.
            MiscHelper.InvokeIfRequired(this, new MethodInvoker(delegate ()
            {
                RobotMessage message = new RobotMessage() { Source = source, Message = text, LogToCloud = logToCloud };
                LogMessage(message, source == "fileonly");
            }));
        }

        /// <summary>
        /// Adds a new message to the message list.
        /// </summary>
        /// <param name="text"></param>
        public void AddMessage(IBroker broker, string text, string source = "N/A")
        {
            RobotMessage message = new RobotMessage() { Broker = broker, Source = source, Message = text };
            // While a broker is still connecting, its messages are written to disk at once and
            // buffered per broker instead of shown. Messages whose source is the socket client are
            // excluded from this and take the normal path.
            if (_brokerConnecting.ContainsKey(broker) && _brokerConnecting[broker] == true && message.Source != "Lightspeed Socket Client")
            {
                QueueMessageForDisk(message);

                // The per-broker buffer is created on first use. Errors while adding are
                // swallowed, so a failed add only drops the message from the buffer.
                if (!_messagesQueuedForGui.ContainsKey(broker)) { _messagesQueuedForGui.Add(broker, new List<RobotMessage>()); }
                try
                {
                    _messagesQueuedForGui[broker].Add(message);
                }
                catch { }
            }
            else
            {
                LogMessage(message, source == "fileonly");
            }
        }

        private void backgroundLogger_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs for the life of the worker. Each signal drains everything queued so far into
            // the day's log file.
            while (true)
            {
                _logToDiskQueueSignal.WaitOne();
                {
                    // The lock is held through the whole drain, including file I/O, so
                    // QueueMessageForDisk callers block until the batch is written.
                    lock (_logToDiskQueueLock)
                    {
                        try
                        {
                            string directory = GuiEnvironment.DataDirectory + "\\robotlogs";
                            if (!Directory.Exists(directory)) { Directory.CreateDirectory(directory); }
                            // The file name uses the current server date, so a new file starts
                            // each day. The file is appended to and opened with no sharing.
                            using (FileStream fs = new FileStream(directory + @"\log." + ServerFormats.Now.ToString("yyyyMMdd") + ".txt", FileMode.Append, FileAccess.Write, FileShare.None))
                            using (StreamWriter streamWriter = new StreamWriter(fs))
                            {
                                while (_logToDiskQueue.Count > 0)
                                {
                                    // Messages are read with Peek and dequeued after they are
                                    // written. A message that fails to write is dequeued without
                                    // being written.
                                    RobotMessage message = _logToDiskQueue.Peek();
                                    try
                                    {
                                        // Cloud logging happens before the file write. If it
                                        // throws, the line is not written to the file, but the
                                        // message is still dequeued.
                                        if (message.LogToCloud)
                                        {
                                            TILogger.Information(message.Message, message.Source, message.Broker?.Name());
                                        }

                                        // Each line has the form timestamp, tab, source, tab,
                                        // message.
                                        streamWriter.WriteLine(ServerFormats.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff") + "\t" + message.Source + "\t" + message.Message);
                                        _logToDiskQueue.Dequeue();
                                    }
                                    catch
                                    { _logToDiskQueue.Dequeue(); }
                                }

                                // Money-machine messages are written after the robot messages in
                                // the same batch, with a fixed source label, and are never sent to
                                // the cloud logger.
                                while (_logMoneyMachineToDiskQueue.Count > 0)
                                {
                                    MoneyMachineMessage message = _logMoneyMachineToDiskQueue.Peek();
                                    try
                                    {
                                        streamWriter.WriteLine(ServerFormats.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff") + "\t" + "Money Machine Auto Trading" + "\t" + message.Message);
                                        _logMoneyMachineToDiskQueue.Dequeue();
                                    }
                                    catch
                                    { _logMoneyMachineToDiskQueue.Dequeue(); }
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Causes a message to be logged to disk in a queue.
        /// </summary>
        /// <param name="message"></param>
        private void QueueMessageForDisk(RobotMessage message)
        {
            // Enqueues under the lock, then signals after releasing it, so the writer can take the
            // lock straight away.
            lock (_logToDiskQueueLock) { _logToDiskQueue.Enqueue(message); }
            _logToDiskQueueSignal.Set();
        }

        /// <summary>
        /// Logs a message in the robot.
        /// </summary>
        /// <param name="message"></param>
        private void LogMessage(RobotMessage message, bool onlyFileLog = false)
        {
            try
            {
                if (message != null)
                {
                    if (!onlyFileLog)
                    {
                        // The on-screen list is changed only on the UI thread.
                        MiscHelper.InvokeIfRequired(this, new MethodInvoker(delegate ()
                        {
                            // Newest messages go to index 0. The list is capped at 20 by removing
                            // from the end, so adding a 21st message drops the oldest.
                            _messages.Insert(0, message);
                            while (_messages.Count > 20) { _messages.RemoveAt(_messages.Count - 1); }
                        }));
                    }

                    // Every non-null message is queued for disk, whether or not it is shown.
                    QueueMessageForDisk(message);
                }
            }
            catch (Exception ex)
            {
                string m = ex.Message;
            }
        }

        /// <summary>
        /// Builds the money-machine message on the UI thread and sends it to both the on-screen
        /// list and the disk queue.
        /// </summary>
        public void AddMoneyMachineMessage(Account account, string text)
        {
            MiscHelper.InvokeIfRequired(this, new MethodInvoker(delegate ()
            {
                MoneyMachineMessage message = new MoneyMachineMessage() { Account = account, Message = text };

                LogMoneyMachineMessage(message);
            }));
        }

        private void QueueMoneyMachineMessageForDisk(MoneyMachineMessage message)
        {
            lock (_logToDiskQueueLock) { _logMoneyMachineToDiskQueue.Enqueue(message); }
            _logToDiskQueueSignal.Set();
        }

        /// <summary>
        /// Logs a message in the robot.
        /// </summary>
        /// <param name="message"></param>
        private void LogMoneyMachineMessage(MoneyMachineMessage message, bool onlyFileLog = false)
        {
            try
            {
                if (message != null)
                {
                    if (!onlyFileLog)
                    {
                        MiscHelper.InvokeIfRequired(this, new MethodInvoker(delegate ()
                        {
                            _moneyMachineMessages.Insert(0, message);
                            // The money-machine list keeps the newest 500 messages, newest first.
                            while (_moneyMachineMessages.Count > 500) { _moneyMachineMessages.RemoveAt(_moneyMachineMessages.Count - 1); }
                        }));
                    }

                    QueueMoneyMachineMessageForDisk(message);
                }
            }
            catch (Exception ex)
            {
                string m = ex.Message;
            }
        }

        /// <summary>
        /// Builds an Account object for each reported account name and passes it to
        /// AddAccountIfRequired.
        /// </summary>
        private void _ibManager_onManagedAccounts(IBroker broker, string[] managedAccounts)
        {
            foreach (string accountName in managedAccounts)
            {
                Account account = new Account();
                account.Name = accountName;
                AddAccountIfRequired(account);
            }
        }

        private void Robot_onNewAlertReceived(CyleNia.MiscSupport.RowData rowData, TradingStrategy strategy)
        {
            // The receipt time is taken here, before the worker starts, so the measured latency
            // includes worker start-up.
            DateTime now = ServerFormats.Now;

            var bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bg_DoWork);
            // The argument order here must match the casts in bg_DoWork: row data, strategy, then
            // time.
            object[] arguments = new object[] { rowData, strategy, now };
            bw.RunWorkerAsync(arguments);
        }

        /// <summary>
        /// Processes one alert off the event thread and keeps a running average of latency from
        /// receipt to completion. For example, three signals taking 10, 20 and 30 ms give 60 / 3 =
        /// 20 ms.
        /// </summary>
        private void bg_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                object[] arguments = (object[])e.Argument;
                RowData rowData = arguments[0] as RowData;
                TradingStrategy strategy = arguments[1] as TradingStrategy;
                DateTime receivedTime = (DateTime)arguments[2];
                DateTime transactionTime = ServerFormats.Now;

                ProcessAlertReceived(rowData, strategy);

                DateTime dateTime = ServerFormats.Now;
                TimeSpan ts = dateTime - receivedTime;
                TimeSpan ts2 = dateTime - transactionTime;

                // These totals are updated from several BackgroundWorker threads without a lock.
                _totalSignals++;
                _totalSignalDuration += ts.TotalMilliseconds;

                double temp = _totalSignalDuration / _totalSignals;
            }
            catch (Exception ex) { string st = ex.StackTrace; }
        }

        /// <summary>
        /// Parks an alert until a fresh price arrives for its symbol, then requests that price.
        /// Several alerts for one symbol collect in the same list, and each one sends a request.
        /// </summary>
        private void QueueTradeSignalForQuote(RowData rowData, TradingStrategy strategy, IBroker broker)
        {
            string symbol = CommonAlertFields.GetSymbol(rowData);
            // A new Instrument is built here, while GetDataResponse looks the key up through
            // GetInstrument. The two must compare equal for queued signals to be found.
            Instrument instrument = new Instrument(symbol, "STK");
            if (!_queuedForQuote.ContainsKey(instrument)) { _queuedForQuote.Add(instrument, new List<KeyValuePair<RowData, TradingStrategy>>()); }
            _queuedForQuote[instrument].Add(new KeyValuePair<RowData, TradingStrategy>(rowData, strategy));
            AddMessage($"Queueing trade signal for {instrument.Symbol} for strategy: {strategy.Name}", "fileonly");
            RequestMostRecentPrice(symbol);
        }

        private void RequestMostRecentPrice(string symbol)
        {
            RequestMostRecentPriceTiq(symbol);
        }

        private void RequestMostRecentPriceTiq(string symbol)
        {
            // The command name is read from the global settings, with candles_command as the
            // default when it is not set.
            string tiqCommand = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.GlobalSettings, "BROKERAGE_PLUS_SETTINGS"), "MAKE_AND_SHOW_COMMAND", "candles_command");

            string prototype = @"intraday {{START {{current(""start"")}}} {CLOSE {{}}}} {row_count 1 pack 1 minutes_per_candle 60 start_offset 120 end_offset 120}";

            var body = TalkWithServer.CreateMessage("command", tiqCommand, "subcommand", "make_and_show", "prototype", prototype, "symbols", symbol, "show_errors", null);
            // The request object travels as the client id, so the response handler can recover the
            // symbol.
            TiqRequest request = new TiqRequest(symbol, body);

            _sendManager.SendMessage(body, GetDataResponse, false, request);
        }

        /// <summary>
        /// Handles the price reply. It sets the instrument's last price and replays any alerts that
        /// were waiting on it.
        /// </summary>
        private void GetDataResponse(byte[] body, object clientId)
        {
            try
            {
                TiqRequest request = clientId as TiqRequest;
                string symbol = "";

                if (request != null) { symbol = request.Symbol; }

                if (body != null)
                {
                    if (symbol != "")
                    {
                        Instrument instrument = GetInstrument(symbol, "STK");

                        XmlNode tiqResponse = XmlHelper.Node(XmlHelper.Get(body), 0);

                        if (XmlHelper.Property(tiqResponse, "type") == "result")
                        {
                            // The CSV has a header row. Column index 3 is read as the price, and
                            // every positive value updates Last on the UI thread.
                            CsvReader reader = new CsvReader(new StringReader(XmlHelper.Text(tiqResponse)), true);
                            bool foundClosePrice = false;
                            double price = 0;
                            while (reader.ReadNextRecord())
                            {
                                ServerFormats.TryParse(reader[3], out price);
                                if (price > 0)
                                {
                                    foundClosePrice = true;
                                    MiscHelper.InvokeIfRequired(this, new MethodInvoker(delegate ()
                                    {
                                        instrument.Last = (decimal)price;
                                    }));
                                }
                            }

                            // A reply with no positive price leaves Last unchanged and logs a
                            // message.
                            if (!foundClosePrice) { AddMessage($"Received result record from TIQ but didn't find a close price in {instrument.Symbol}", "N/A"); }

                            // The check uses price from the last record read, so replay happens
                            // only when that final record had a positive price.
                            if (_queuedForQuote.ContainsKey(instrument) && price > 0)
                            {
                                AddMessage($"Found signal queued for quote in {instrument.Symbol}", "fileonly");
                                List<KeyValuePair<RowData, TradingStrategy>> data = _queuedForQuote[instrument].ToList();
                                // The queue entry is removed before replay, so alerts are
                                // processed once, even if more price replies arrive.
                                _queuedForQuote.Remove(instrument);
                                foreach (KeyValuePair<RowData, TradingStrategy> x in data) { ProcessAlertReceived(x.Key, x.Value, instrument.Last); }
                            }
                        }
                    }
                }
                else if (request != null) { RequestMostRecentPriceTiq(request.Symbol); }
            }
            catch (Exception ex)
            {
                AddMessage($"Exception in GetDataResponse: {ex.Message}, st={ex.StackTrace}", "N/A");
            }
        }

        private List<string> GetSymbols()
        {
            // Returns one symbol per position, so a symbol held in several accounts appears more
            // than once.
            return _positions.ToList().Select(x => x.Symbol).ToList();
        }

        private void RequestYesterdayCloseData(string symbol)
        {
            // A symbol already waiting in the queue is not added again. The overload taking a bool
            // is then called with false.
            if (!_yesterdayCloseRequestQueue.Contains(symbol))
            {
                _yesterdayCloseRequestQueue.Enqueue(symbol);
                RequestYesterdayCloseData(false);
            }
        }

        /// <summary>
        /// Returns true if the broker is either not connected or if there are pending requests for positions and executions.
        /// </summary>
        /// <returns></returns>
        public bool BrokerInitializing()
        {
            // Brokers that are not connected are skipped. The result is true only if a connected
            // broker has not yet received both its position end and its execution end. With no
            // brokers, the result is false.
            foreach (IBroker broker in _brokerInterfaces.Values.ToList())
            {
                if (_brokerConnected[broker])
                {
                    if (!_receivedPositionsEnd[broker] || !_receivedExecutionsEnd[broker])
                    { return true; }
                }
            }
            return false;
        }
    }
}
