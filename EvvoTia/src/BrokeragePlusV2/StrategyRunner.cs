using System;
using System.Collections.Generic;
using System.Linq;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.XML;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Runs the strategies.  When a strategy's alert fires, this decides through <see cref="BrokerManager"/>
    /// whether to trade the symbol and sends the order to the strategy's own account through the
    /// <see cref="StrategyOrderGateway"/>.
    ///
    /// An alert that carries no price is priced from a fresh quote or from the server's latest candle.
    /// Filter values a strategy needs but the alert lacks are fetched with a single-symbol TopList request
    /// before the alert is taken.
    /// </summary>
    internal class StrategyRunner : TopListRequest.Listener
    {
        private readonly StrategyStore _store;
        private readonly StrategyOrderGateway _gateway;
        private readonly IConnectionMaster _connectionMaster;
        private readonly Func<List<Position>> _positions;
        private readonly Func<string, string, Instrument> _instrument;
        private readonly Action<Action> _onUiThread;
        private readonly Action<string> _log;

        private readonly HashSet<TradingStrategy> _listening = new HashSet<TradingStrategy>();

        /// <summary>Alerts waiting, per symbol, for a price the alert did not carry.</summary>
        private readonly Dictionary<string, List<KeyValuePair<RowData, TradingStrategy>>> _waitingForPrice =
            new Dictionary<string, List<KeyValuePair<RowData, TradingStrategy>>>();

        /// <summary>Something a strategy is showing has changed - the ON/OFF lights to refresh.</summary>
        public event Action StatusChanged;

        /// <param name="log">Writes a line to the log.</param>
        public StrategyRunner(StrategyStore store, StrategyOrderGateway gateway,
                              IConnectionMaster connectionMaster, Func<List<Position>> positions,
                              Func<string, string, Instrument> instrument,
                              Action<Action> onUiThread, Action<string> log)
        {
            _store = store;
            _gateway = gateway;
            _connectionMaster = connectionMaster;
            _positions = positions;
            _instrument = instrument;
            _onUiThread = onUiThread;
            // A null log becomes a no-op, so every later _log call can run without a null check.
            _log = log ?? (s => { });
        }

        /// <summary>Listens to every strategy, on or off, and to strategies added later.</summary>
        public void Start()
        {
            foreach (var s in _store.Strategies)
                Listen(s);
            // Subscribed after the existing strategies are listened to, so a strategy added in
            // between is still picked up by the handler's full pass.
            _store.Strategies.CollectionChanged += Strategies_CollectionChanged;
        }

        /// <summary>Switches everything off and stops listening.</summary>
        public void Stop()
        {
            _store.Strategies.CollectionChanged -= Strategies_CollectionChanged;
            // Iterates a copy because the set is cleared right after; each strategy is switched
            // off before being dropped so none keeps trading unheard.
            foreach (var s in _listening.ToList())
            {
                s.TradingEnabled = false;
                s.onNewAlertReceived -= Strategy_onNewAlertReceived;
            }
            _listening.Clear();
            // Held alerts are dropped too, so a price answer arriving after Stop finds no entry
            // and does nothing.
            _waitingForPrice.Clear();
        }

        private void Strategies_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A removed strategy is switched off and no longer listened to.
            foreach (var s in _listening.Where(s => !_store.Strategies.Contains(s)).ToList())
            {
                s.TradingEnabled = false;
                s.onNewAlertReceived -= Strategy_onNewAlertReceived;
                _listening.Remove(s);
            }
            // Listen ignores strategies already in the set, so calling it for every strategy on
            // each change adds no duplicate handler.
            foreach (var s in _store.Strategies)
                Listen(s);
            StatusChanged?.Invoke();
        }

        private void Listen(TradingStrategy strategy)
        {
            // HashSet.Add returns false for a strategy already held, which keeps one subscription
            // per strategy.
            if (_listening.Add(strategy))
                strategy.onNewAlertReceived += Strategy_onNewAlertReceived;
        }

        /// <summary>How many strategies are switched on right now.</summary>
        public int EnabledCount => _store.Strategies.Count(s => s.TradingEnabled);

        /// <summary>Null when the strategy may be switched on, otherwise why not.</summary>
        public string WhyCannotEnable(TradingStrategy strategy) => _gateway.WhyCannotTrade(strategy);

        /// <summary>Switches a strategy on.  Null when it is now on, otherwise why not.</summary>
        public string Enable(TradingStrategy strategy)
        {
            // The permission check runs before the already-on test, so a strategy that is on but
            // can no longer trade still reports why.
            var reason = _gateway.WhyCannotTrade(strategy);
            if (reason != null)
                return reason;
            if (strategy.TradingEnabled)
                return null;

            strategy.TradingEnabled = true;
            _log("Strategy '" + strategy.Name + "' ON - it will send orders to " +
                 strategy.Account.Name + " when its alerts fire.");
            StatusChanged?.Invoke();
            return null;
        }

        /// <summary>Switches a strategy off.</summary>
        public void Disable(TradingStrategy strategy)
        {
            if (!strategy.TradingEnabled)
                return;
            strategy.TradingEnabled = false;
            _log("Strategy '" + strategy.Name + "' off.");
            StatusChanged?.Invoke();
        }

        /// <summary>The Stop button: every strategy off, and any wait for a price dropped.</summary>
        public void StopAll()
        {
            var was = EnabledCount;
            foreach (var s in _store.Strategies)
                s.TradingEnabled = false;
            // Alerts held for a price would otherwise be taken when the answer arrives; Process
            // also rejects them once TradingEnabled is false.
            _waitingForPrice.Clear();
            if (was > 0)
                _log("All strategies off (" + was + " were on).");
            StatusChanged?.Invoke();
        }

        /// <summary>Starts a new trading day: every strategy is reset for the new day, and any wait for a price dropped.</summary>
        public void ResetForNewDay()
        {
            foreach (var s in _store.Strategies)
                s.ResetForNewDay();
            _waitingForPrice.Clear();
            StatusChanged?.Invoke();
        }

        /// <summary>Clears today's counts for the given strategies, so each can trade its daily maximum again.</summary>
        public void ResetToday(IEnumerable<TradingStrategy> strategies)
        {
            // Materialised once so a lazy sequence is not enumerated twice and the same strategies
            // are reset and logged.
            var reset = strategies.ToList();
            foreach (var s in reset)
            {
                s.ResetForNewDay();
                _log("Strategy '" + s.Name + "': today's counts reset - it can trade its daily maximum again.");
            }
            StatusChanged?.Invoke();
        }

        // ------------------------------------------------------------------ the alert

        private void Strategy_onNewAlertReceived(RowData rowData, TradingStrategy strategy)
        {
            // The alert can arrive off the UI thread; Process and all its state (_waitingForPrice,
            // the order sets) are only touched on the UI thread.
            _onUiThread(() => Process(rowData, strategy, null));
        }

        /// <summary>
        /// Takes one alert for one strategy, on the UI thread.  <paramref name="price"/> is the price fetched
        /// from the server for an alert that carried none.
        /// </summary>
        private void Process(RowData rowData, TradingStrategy strategy, decimal? price)
        {
            string symbol = "";
            try
            {
                // Process is re-entered after a price or filter fetch, so the on/listened checks
                // run again each time; a strategy switched off or removed meanwhile drops the
                // alert here.
                if (rowData == null || strategy == null || !strategy.TradingEnabled || !_listening.Contains(strategy))
                    return;
                symbol = CommonAlertFields.GetSymbol(rowData, "");
                if (string.IsNullOrEmpty(symbol))
                    return;

                // Checked on every pass, not just at Enable, because the login, subscription or
                // account can change while a strategy is on.
                string whyNot = _gateway.WhyCannotTrade(strategy);
                if (whyNot != null)
                {
                    _log(Prefix(strategy, symbol) + "not taken: " + whyNot);
                    return;
                }

                // A CFD only when both the strategy and the robot allow it.
                string secType = strategy.CfdEnabled && Robot.CfdsEnabled ? "CFD" : "STK";
                Instrument instrument = _instrument(symbol, secType);

                // A price of 0 means the alert carried none; the fetched or quoted price is
                // written into the alert so the later steps see it.
                if (CommonAlertFields.GetPrice(rowData, 0) == 0)
                {
                    // The alert supplied no price: use the one fetched from the server, else a quote younger
                    // than five seconds, else ask the server and take the alert again when it answers.
                    if (price != null)
                        rowData.Data[CommonAlertFields.PRICE] = price.Value;
                    else if (instrument.Last > 0 && (ServerFormats.Now - instrument.QuoteUpdated).TotalSeconds < 5)
                        rowData.Data[CommonAlertFields.PRICE] = instrument.Last;
                    else
                    {
                        // Returns without trading; the alert is taken again from LastPriceResponse
                        // with the fetched price.
                        WaitForPrice(symbol, rowData, strategy);
                        return;
                    }
                }

                // Fetch the filter values this strategy needs for this symbol; the alert is taken again
                // when they arrive (OnRowData).
                if (!strategy.RequiredFiltersAvailable(rowData))
                {
                    // The request's client info carries the alert and strategy so OnRowData can
                    // resume the same alert.
                    var request = new TopListRequest
                    {
                        SingleSymbol = symbol,
                        Streaming = false,
                        OutsideMarketHours = true,
                        UseDatabase = true,
                    };
                    foreach (string column in strategy.FilterValuesNeeded(rowData))
                        request.AddExtraColumn(column);
                    request.Send(_connectionMaster.SendManager, this,
                        new KeyValuePair<RowData, TradingStrategy>(rowData, strategy));
                    return;
                }

                // Historical alerts are never traded.
                bool historical = rowData.GetAsInt(CommonAlertFields.HISTORICAL, 0) == 2;
                // ShouldTakeTrade runs even for historical alerts, so any entry it may have added
                // to OrdersBeingSent is cleared below.
                var decision = BrokerManager.ShouldTakeTrade(rowData, strategy, _positions(), false);
                if (!decision.TakeTrade || historical)
                {
                    // Only a non-zero reason code clears OrdersBeingSent; a zero code leaves the
                    // entry as it is.
                    if (decision.ReasonCode != 0)
                        strategy.OrdersBeingSent.Remove(instrument);
                    _log(Prefix(strategy, symbol) + "not taken: " +
                         (historical ? "a historical alert." : decision.Reason));
                    return;
                }

                string preview = _gateway.Preview(rowData, strategy);
                if (preview == null)
                {
                    // Nothing is sent, so the instrument is released from both sets and does not
                    // count towards the daily maximum.
                    strategy.OrdersBeingSent.Remove(instrument);
                    strategy.OrdersSentTowardsMax.Remove(instrument);
                    _log(Prefix(strategy, symbol) + "not taken: the size works out to 0 shares.");
                    return;
                }
                string error;
                if (_gateway.Send(instrument, rowData, strategy, out error))
                    _log(Prefix(strategy, symbol) + "SENT to " + strategy.Account.Name + ": " + preview);
                else
                {
                    // A failed send must not use up one of the strategy's daily trades.
                    strategy.OrdersSentTowardsMax.Remove(instrument);
                    _log(Prefix(strategy, symbol) + "not sent: " + error);
                }
                // OrdersSentTowardsMax keeps the order - that is what the daily maximum counts.
                strategy.OrdersBeingSent.Remove(instrument);
                StatusChanged?.Invoke();
            }
            catch (Exception ex)
            {
                // Any failure only logs and drops this alert, so one bad alert never stops the
                // event handler.
                _log(Prefix(strategy, symbol) + "error - " + ex.Message);
            }
        }

        private static string Prefix(TradingStrategy strategy, string symbol)
        {
            return "Strategy '" + (strategy?.Name) + "'" + (string.IsNullOrEmpty(symbol) ? "" : ", " + symbol) + ": ";
        }

        // ------------------------------------------------------------------ waiting for a price

        private void WaitForPrice(string symbol, RowData rowData, TradingStrategy strategy)
        {
            // Only the first alert for a symbol sends a request; later ones join the list and are
            // answered by the same reply.
            if (!_waitingForPrice.TryGetValue(symbol, out var waiting))
            {
                _waitingForPrice[symbol] = waiting = new List<KeyValuePair<RowData, TradingStrategy>>();
                RequestLastPrice(symbol, true);
            }
            waiting.Add(new KeyValuePair<RowData, TradingStrategy>(rowData, strategy));
        }

        /// <summary>
        /// Asks the server, through a make_and_show command, for the symbol's latest candle.  When
        /// <paramref name="retry"/> is set, a missing answer is asked for once more.
        /// </summary>
        private void RequestLastPrice(string symbol, bool retry)
        {
            // The server command name can be overridden in the settings; "candles_command" is used
            // when none is set.
            var makeAndShow = XmlHelper.Node(CyleNia.TIProGUI.GuiEnvironment.GlobalSettings, "BROKERAGE_PLUS_SETTINGS");
            string command = XmlHelper.Property(makeAndShow, "MAKE_AND_SHOW_COMMAND", "candles_command");
            const string prototype =
                "intraday {{START {{current(\"start\")}}} {CLOSE {{}}}} " +
                "{row_count 1 pack 1 minutes_per_candle 60 start_offset 120 end_offset 120}";

            var request = TalkWithServer.CreateMessage(
                "command", command,
                "subcommand", "make_and_show",
                "prototype", prototype,
                "symbols", symbol,
                "show_errors", null);

            // The reply arrives off the UI thread and is passed back to it before _waitingForPrice
            // is read.
            _connectionMaster.SendManager.SendMessage(request, (body, clientId) =>
            {
                _onUiThread(() => LastPriceResponse(symbol, body, retry));
            }, false);
        }

        private void LastPriceResponse(string symbol, byte[] body, bool retry)
        {
            // No entry means the alerts were already answered, or dropped by Stop, StopAll or a
            // new day.
            if (!_waitingForPrice.TryGetValue(symbol, out var waiting))
                return;                                        // this symbol's answer already arrived

            if (body == null)
            {
                // A null body gets one more request; the retry is sent with retry false, so at
                // most two attempts are made.
                if (retry)
                    RequestLastPrice(symbol, false);
                else
                {
                    _waitingForPrice.Remove(symbol);
                    _log("Strategies, " + symbol + ": not taken: couldn't get its price from the server.");
                }
                return;
            }

            double close = 0;
            try
            {
                var node = XmlHelper.Node(XmlHelper.Get(body), 0);
                if (XmlHelper.Property(node, "type", "") == "result")
                {
                    using (var reader = new System.IO.StringReader(XmlHelper.Text(node, "")))
                    using (var csv = new LumenWorks.Framework.IO.Csv.CsvReader(reader, true))
                    {
                        while (csv.ReadNextRecord())
                        {
                            // Column 3 of each CSV row is read as the close; rows that do not
                            // parse or are not positive are skipped.
                            if (ServerFormats.TryParse(csv[3], out double c) && c > 0)
                                close = c;                     // the last positive close wins
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log("Strategies, " + symbol + ": couldn't read its price - " + ex.Message);
            }

            // Removed before the held alerts are processed, so one that again needs a price starts
            // a fresh request instead of joining this spent list.
            _waitingForPrice.Remove(symbol);
            if (close <= 0)
            {
                _log("Strategies, " + symbol + ": not taken: the server had no price for it.");
                return;
            }
            foreach (var held in waiting)
                Process(held.Key, held.Value, (decimal)close);
        }

        // ------------------------------------------------------------------ alert filters

        /// <summary>
        /// The server's answer to a strategy's single-symbol filter request (see Process).  The filter values
        /// the strategy needs are copied into the alert, which is then taken again; a missing value declines it.
        /// </summary>
        public void OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
        {
            // Tokens not carrying an alert/strategy pair are ignored.
            if (!(token.GetClientInfo() is KeyValuePair<RowData, TradingStrategy> signal) || signal.Value == null)
                return;
            _onUiThread(() =>
            {
                string symbol = CommonAlertFields.GetSymbol(signal.Key, "");
                if (rows == null || rows.Count == 0)
                {
                    _log(Prefix(signal.Value, symbol) + "not taken: couldn't get the filter values it needs.");
                    return;
                }
                foreach (string name in signal.Value.FilterValuesNeeded(signal.Key))
                {
                    var column = "c_" + name;
                    // A missing column reads as NaN, which tells it apart from a real value of 0.
                    double value = rows[0].GetAsDouble(column, double.NaN);
                    if (double.IsNaN(value))
                    {
                        // No value for a filter this strategy uses is a failed condition.
                        _log(Prefix(signal.Value, symbol) + "not taken: no value for filter " + name + ".");
                        return;
                    }
                    // Written under the same "c_" name that was read, so RequiredFiltersAvailable
                    // is satisfied and Process does not request them again.
                    signal.Key.Data["c_" + name] = value;
                }
                Process(signal.Key, signal.Value, null);
            });
        }

        public void OnMetaData(TopListRequest.Token token) { }

        public void OnDisconnect(TopListRequest.Token token) { }
    }
}
