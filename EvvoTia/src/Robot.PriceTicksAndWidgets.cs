/*
 * Processes broker price ticks and connects the robot's shared data lists to its widget controls
 * and windows. A tick updates the instrument's quote and revalues each account's position in that
 * instrument. It records the changed symbol in a set guarded by `_chartRefreshThrottleLock`, and
 * may cancel live entry orders whose alert InvalidPrice has been crossed. When the throttle
 * allows, it posts one batched chart and grid refresh to the form's thread. Attachment walks tab
 * pages and open forms, handing each grid references to the robot's accounts, orders, positions,
 * strategies and related lists, and re-subscribing grid events with a remove-then-add pair so a
 * handler is never subscribed twice. Other handlers turn grid events into limit-out orders, order
 * cancels, strategy-change log entries and alert processing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CyleNia.Extensions;
using CyleNia.Logging;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;

namespace EvvoTia;

public partial class Robot : Form, ISaveLayout, IMainProgram, ICultureListener, IFont, ISnapToGrid, IAccountStatusChanged, TopListRequest.Listener, IAcceptSymbolLinking, IHaveGrids, ICanRefreshNow, ISymbolLinkingChannel, IHandlesStrategies, ILoadedGlobalSettingsReceiver, ITradingHost
{
    /// <summary>
    /// Flow of one tick: apply the quote, revalue positions, apply the connection gate, check
    /// InvalidPrice on entry orders, then throttle the refresh and log stats. Long 100 shares, bid
    /// 10.05, last 10.00, average cost 9.50: newPrice is 10.05, MarketValue is 1005 and
    /// UnrealizedProfit is 1005 - 950 = 55. Short -100 with ask 0 and last 10.00: newPrice falls
    /// back to 10.00, MarketValue is -1000 and UnrealizedProfit is -1000 - (9.50 * -100) = -50.
    /// </summary>
    private void broker_PriceTick_New(string symbol, decimal? last, decimal? bid, decimal? ask, decimal? previousClose, string secType = "STK")
    {
        try
        {
            // Get the instrument with security type preserved
            Instrument tmpInstrument = GetInstrument(symbol, secType);
            AddInstrumentIfRequired(tmpInstrument);
            // Bid and ask are applied before the null-last check below, so a quote without a last
            // price still updates the instrument.
            ApplyQuoteToInstrumentNew(tmpInstrument, last, bid, ask);

            // Without a last price there is nothing more to process for this tick.
            if (!last.HasValue)
            {
                // An early return here also skips the order checks, the chart refresh and the
                // stats log for this tick.
                return;
            }

            // Get positions for this symbol - PnL recalculation is deferred to throttled GUI refresh
            // CACHE OPTIMIZATION: Use cached positions data instead of creating copies + LINQ queries
            if (_positionsByInstrument.ContainsKey(tmpInstrument))
            {
                // Copying the keys lets the loop continue if the live dictionary changes
                // meanwhile, since enumerating it directly would throw on modification; the check
                // below skips accounts removed in between.
                var accounts = _positionsByInstrument[tmpInstrument].Keys.ToList(); // single copy of keys only
                foreach (var account in accounts)
                {
                    // Defensive check: position might be removed during iteration
                    if (!_positionsByInstrument[tmpInstrument].ContainsKey(account))
                    {
                        continue;
                    }

                    var position = _positionsByInstrument[tmpInstrument][account];

                    // YesterdayClose is filled only while it is still zero, so the first tick
                    // carrying a previous close sets it and later ticks leave it alone.
                    if (position.Instrument.YesterdayClose == 0.0M && previousClose.HasValue)
                    {
                        position.Instrument.YesterdayClose = previousClose.Value;
                    }

                    // PORTED FROM OLD FILE PARITY:
                    // use Bid for longs, ask for shorts, last fallback
                    decimal newPrice = position.Shares > 0
                        ? (bid.GetValueOrDefault() != 0M ? bid!.Value : last.GetValueOrDefault())
                        : (ask.GetValueOrDefault() != 0M ? ask!.Value : last.GetValueOrDefault());

                    // This setting overrides the bid/ask choice above for every position.
                    if (GuiEnvironment.UseLastForPlCalculation)
                    {
                        newPrice = last.GetValueOrDefault(); // Always use last if using netliq calc style.
                    }

                    // Both conditions must hold; when they do, the previous close wins even over
                    // the last-price setting. A flat position (Shares 0) takes the ask branch but
                    // ends with MarketValue 0.
                    if (GuiEnvironment.IsMarketClosed(ServerFormats.Now) && GuiEnvironment.IsWeekend(ServerFormats.Now) && previousClose.HasValue)
                    {
                        newPrice = previousClose.Value; // Use previous close if market close.
                    }

                    position.MarketValue = position.Shares * newPrice;
                    position.UnrealizedProfit = position.MarketValue - (position.AverageCost * position.Shares);

                    // MARK FIELD CHANGED FOR LAST AFTER INSTRUMENT UPDATE (Essential for AutoRefresh + old parity).
                    // FIX: Use property update + targeted notification instead of MarkChanged("LAST")
                    // since wholesale RowData replacement no longer triggers PropertyChanged on Instrument.
                    position.Instrument.Last = last!.Value;
                    position.MarkChanged("LAST"); // Still call MarkChanged for backward compatibility with RowData path
                    // This counter is cumulative and appears in the once-a-minute stats line
                    // below.
                    Interlocked.Increment(ref _priceTick_MarkChangedLAST);

                    // CHART-SYNC FIX: Ensure position has RowData for chart P&L calculations
                    if (position.RowData == null)
                    {
                        // RowData is fetched only when it is missing, so an existing alert row on
                        // the position is kept.
                        position.RowData = GetAlertRowData(tmpInstrument); // Pre-fetch alert data
                    }

                    // Track symbol for throttled chart refresh
                    lock (_chartRefreshThrottleLock)
                    {
                        // The same set is snapshotted and cleared under this lock in the throttled
                        // branch, so symbols added by concurrent ticks are neither lost nor
                        // processed twice.
                        _priceTickChangedSymbols.Add(position.Symbol);
                    }
                }
            }

            // CONNECTION GATE: Skip order processing during connection grace period
            // to prevent TWS snapshot orders from being wrongly cancelled with source=0
            if (_brokerConnected.Any(b => b.Key.IsConnected() && !_receivedPositionsEnd[b.Key] && _brokerConnectTime.TryGetValue(b.Key, out var ct) && (DateTime.Now - ct).TotalSeconds < 10))
            {
                // This returns when any connected broker has not yet received its positions-end
                // and connected less than 10 seconds ago. Position revaluation above has already
                // happened; only order checks, refresh and stats are skipped.
                return;
            }

            // Old order logic with Instrument comparison - send cancel request if InvalidPrice is exceeded.
            var filteredItems = _orders.ToList().Where(x => x.Instrument.Symbol == tmpInstrument.Symbol && x.IsEntryOrder == true && x.IsLive).ToList();
            // The filter matches on symbol string and keeps only live entry orders; it runs over a
            // copy of `_orders`, so cancels issued below do not disturb an enumeration in
            // progress.
            if (filteredItems.Count > 0)
            {
                // Thread-safe access to alert data for InvalidPrice logic
                var alertRowData = GetAlertRowData(tmpInstrument); // Thread-safe
                if (alertRowData != null)
                {
                    // A missing field yields -1, and only a positive value enables the check, so
                    // an InvalidPrice of 0 disables cancellation.
                    var invalidPrice = (decimal)alertRowData!.GetAsDouble("InvalidPrice", -1); // Price can be 0.
                    // With InvalidPrice 9.80, a buy entry is cancelled when last is 9.75 and a
                    // sell entry when last is 9.85. A last of exactly 9.80 cancels neither.
                    if (invalidPrice > 0 && filteredItems.Count > 0)
                    {
                        foreach (var order in filteredItems)
                        {
                            // Created new method below so we can mark-down in the order message itself the reason for the cancel.
                            if (last.Value < invalidPrice && order.Buy == true)
                            {
                                order.Broker.CancelOrder(order, TradeOrderSource.ProgramInvalidPriceBreach);
                                LogMessage(new RobotMessage("Cancelling entry order for " + tmpInstrument.Symbol + " since invalid price breached (" + invalidPrice.ToString() + " < " + last.Value.ToString() + ") order id=" + order.OrderId));
                            }

                            if (last.Value > invalidPrice && order.Buy == false)
                            {
                                order.Broker.CancelOrder(order, TradeOrderSource.ProgramInvalidPriceBreach);
                                LogMessage(new RobotMessage("Cancelling entry order for " + tmpInstrument.Symbol + " since invalid price breached (" + invalidPrice.ToString() + " > " + last.Value.ToString() + ") order id=" + order.OrderId));
                            }
                        }
                    }
                }
            }

            // THROTTLE CHECK FIRST: Decide if we need timestamp
            if (ShouldRefreshChartsFromPriceTick() == true)
            {
                // Only the tick that passes the throttle drains the pending symbols; skipped ticks
                // leave them in the set for a later pass.
                Interlocked.Increment(ref _priceTick_ThrottlePassed);

                // Collect symbols under lock and clear for next batch
                HashSet<string> symbolsSnapshot;
                lock (_chartRefreshThrottleLock)
                {
                    // The copy gives the posted closure its own set, so ticks that arrive before
                    // it runs add to a fresh batch instead of the one being refreshed.
                    symbolsSnapshot = new HashSet<string>(_priceTickChangedSymbols);
                    _priceTickChangedSymbols.Clear();
                }

                // Post refresh logic to main thread
                MiscHelper.BeginInvokeIfRequired(this, new MethodInvoker(() =>
                {
                    // When no positions changed since the last flush, nothing is refreshed.
                    if (symbolsSnapshot.Count > 0)
                    {
                        // Order on the UI thread: shared position prices first, then chart P&L for
                        // just these symbols, then each PositionsGrid tab flushes its dirty rows.
                        UpdateSharedPositionsPriceTick(symbolsSnapshot);

                        // CHART-SYNC FIX: Surgical chart P&L refresh for changed symbols only
                        RefreshChartsPositionPnLForSymbols(symbolsSnapshot);

                        // Throttled grid refresh - flush dirty positions to PositionsGrid widgets
                        foreach (var tabPage in GuiEnvironment.GetAll(this, typeof(TITabPageWithSingleControl)).OfType<TITabPageWithSingleControl>())
                        {
                            if (tabPage.TheControl is PositionsGrid positionsGrid)
                            {
                                positionsGrid.FlushDirtyPositions();
                            }
                        }
                    }
                }));
            }
            else
            {
                Interlocked.Increment(ref _priceTick_ThrottleSkipped);

                // Skip refresh entirely - don't touch MarkChanged
            }

            // Check if we should log stats (once per minute)
            var currentTime = DateTime.Now;
            // The counters are never reset, so each stats line reports totals since start-up
            // rather than per-minute values.
            if ((currentTime - _lastRobotPerfStatsLog).TotalSeconds > 60)
            {
                RobotPerfLog.Log(this, $"PriceTick Stats - MarkChanged(LAST): {_priceTick_MarkChangedLAST}, ThrottleSkipped: {_priceTick_ThrottleSkipped}, ThrottlePassed: {_priceTick_ThrottlePassed}");
                _lastRobotPerfStatsLog = currentTime;
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged and reported, not rethrown, so a failure partway through the
            // position loop leaves the remaining positions and later steps unprocessed for this
            // tick.
            TILogger.Error($"{ex.Message}", ex);
            AddMessage($"Got exception in broker_PriceTick_New: {ex.Message}, st={ex.StackTrace}");
        }
    }

    /// <summary>
    /// Attaches every non-null child tab page's control according to the widget type recorded on
    /// the page.
    /// </summary>
    private void AttachToRobotTabWidgets()
    {
        foreach (TITabPageWithSingleControl control in _childControls)
        {
            if (control != null)
            {
                AttachListToControl(control.TheControl, control.WidgetType);
            }
        }
    }

    /// <summary>
    /// Same as the method above, limited to tab pages of one widget type.
    /// </summary>
    private void AttachToRobotTabWidget(BrokerManagerWidget widgetType)
    {
        foreach (TITabPageWithSingleControl control in _childControls)
        {
            if (control != null && control.WidgetType == widgetType)
            {
                AttachListToControl(control.TheControl, control.WidgetType);
            }
        }
    }

    /// <summary>
    /// Runs synchronously on the form's thread. Widgets are attached before brokers are told they
    /// are loaded, so grids already hold the lists when broker data starts arriving. Auto-reconnect
    /// runs last and only when a stored broker list exists.
    /// </summary>
    private void Robot_LayoutRestoreComplete(bool replacedWindows)
    {
        MiscHelper.InvokeIfRequired(this, new MethodInvoker(() =>
        {
            AttachToRobotTabWidgets(); // Child widgets
            FindAndAttachToRobotWidgetWindows(); // Child windows

            // Set positions for profit continuum before loading data (to display data when trying to load).
            _profitContinuum!.Positions = _positions;

            // Iterates a copy of the broker values, so the dictionary may change during
            // BrokerLoaded calls.
            foreach (var broker in _brokerInterfaces.Values.ToList())
            {
                broker.BrokerLoaded();
            }

            // Load connected brokers.
            if (GuiEnvironment.AutoReconnectBrokers && !string.IsNullOrEmpty(_robotSettings.ConnectedBrokers))
            {
                ConnectToBrokers(_robotSettings.ConnectedBrokers);
            }
        }));
    }

    /// <summary>
    /// Dispatches on widgetType, and the control's runtime type must also match or nothing is
    /// attached. Layout is suspended for the whole assignment. Most grids are reassigned on every
    /// call; the Accounts grid is attached only while its AttachedToRobot flag is false.
    /// </summary>
    private void AttachListToControl(System.Windows.Forms.Control control, BrokerManagerWidget widgetType)
    {
        if (control == null)
        {
            return;
        }

        control.SuspendLayout();

        if (widgetType == BrokerManagerWidget.Accounts)
        {
            if (control is AccountsGrid grid && grid.AttachedToRobot == false)
            {
                grid.Accounts = _accounts;
                grid.AttachedToRobot = true;
            }
        }
        else if (widgetType == BrokerManagerWidget.Executions)
        {
            if (control is ExecutionsGrid grid)
            {
                grid.Executions = _executions;
                grid.Accounts = _accounts;
                grid.Strategies = _strategies; // For consistency.
                grid.AttachedToRobot = true;
                grid.SetParentForm(this);
            }
        }
        else if (widgetType == BrokerManagerWidget.Messages)
        {
            if (control is MessagesGrid grid)
            {
                grid.Messages = _messages;
                grid.AttachedToRobot = true;
            }
        }
        else if (widgetType == BrokerManagerWidget.MoneyMachineMessages)
        {
            if (control is MoneyMachineMessagesGrid grid)
            {
                grid.Messages = _moneyMachineMessages;
                grid.Accounts = _accounts;
                grid.AttachedToRobot = true;
            }
        }
        else if (widgetType == BrokerManagerWidget.Orders)
        {
            if (control is OrdersGrid grid)
            {
                grid.Orders = _orders;
                // The broker is cleared here and not set again in this method.
                grid.Broker = null; // Clear first.
                grid.Accounts = _accounts;
                grid.Strategies = _strategies; // For consistency.
                grid.AttachedToRobot = true;
            }
        }
        else if (widgetType == BrokerManagerWidget.Summary)
        {
            if (control is TradingSummary grid)
            {
                grid.Positions = _positions;
                grid.Accounts = _accounts;
                grid.AttachedToRobot = true;
            }
        }
        else if (widgetType == BrokerManagerWidget.Positions)
        {
            if (control is PositionsGrid grid)
            {
                grid.Positions = _positions;
                grid.Instruments = _instruments;
                grid.Executions = _executions;
                grid.Accounts = _accounts;
                grid.Orders = _orders;
                grid.Strategies = _strategies; // For consistency.

                // Removing before adding means repeated attachment leaves exactly one subscription
                // of each handler on this grid; the same pattern is used for every event below.
                grid.ModifyPosition -= new ModifyPositionHandler(positionsGrid_ModifyPosition);
                grid.ModifyPosition += new ModifyPositionHandler(positionsGrid_ModifyPosition);

                grid.ModifyPositionQuickButton -= new ModifyPositionQuickButtonHandler(positionsGrid_ModifyPositionQuickButton);
                grid.ModifyPositionQuickButton += new ModifyPositionQuickButtonHandler(positionsGrid_ModifyPositionQuickButton);

                grid.CreatePositionQuickButton -= new CreatePositionQuickButtonHandler(positionsGrid_CreatePositionQuickButton);
                grid.CreatePositionQuickButton += new CreatePositionQuickButtonHandler(positionsGrid_CreatePositionQuickButton);

                grid.CancelOrders -= new CancelOrdersHandler(positionsGrid_CancelOrders);
                grid.CancelOrders += new CancelOrdersHandler(positionsGrid_CancelOrders);

                grid.MessageSent -= new RobotMessageSentHandler(positionsGrid_MessageSent);
                grid.MessageSent += new RobotMessageSentHandler(positionsGrid_MessageSent);

                grid.LimitOut -= new LimitOutHandler(positionsGrid_LimitOut);
                grid.LimitOut += new LimitOutHandler(positionsGrid_LimitOut);

                grid.PositionSubmited -= new AddPositionHandler(positionGrid_AddPosition);
                grid.PositionSubmited += new AddPositionHandler(positionGrid_AddPosition);

                // Only the order entry control the grid is currently showing gets linked.
                if (grid.ShowNewOrderEntryControl)
                {
                    LinkToOrderEntry2(grid.OrderEntryControl);
                }
                else
                {
                    LinkToOrderEntry(grid.OrderEntry);
                }

                grid.AttachedToRobot = true;
            }
        }
        else if (widgetType == BrokerManagerWidget.Strategies)
        {
            if (control is StrategyGrid grid)
            {
                grid.Strategies = _strategies;
                grid.Positions = _positions;
                grid.Accounts = _accounts;

                grid.MessageSent -= new RobotMessageSentHandler(strategyGrid_MessageSent);
                grid.MessageSent += new RobotMessageSentHandler(strategyGrid_MessageSent);

                grid.TradingStrategyUserChanged -= new TradingStrategyUserChangedHandler(StrategyGrid_TradingStrategyUserChanged);
                grid.TradingStrategyUserChanged += new TradingStrategyUserChangedHandler(StrategyGrid_TradingStrategyUserChanged);

                grid.AttachedToRobot = true;
            }
        }
        else if (widgetType == BrokerManagerWidget.Holly)
        {
            HollyGrid? grid = control as HollyGrid;
            // Since && binds tighter than ||, the body runs when a Holly grid arrives before
            // HollyAIInstantiated is set, or when this grid is already attached; a different,
            // unattached grid after instantiation is skipped.
            if (grid != null && HollyAIInstantiated == false || grid!.AttachedToRobot)
            {
                grid.Accounts = _accounts;

                grid.MessageSent -= new RobotMessageSentHandler(HollyGrid_MessageSent);
                grid.MessageSent += new RobotMessageSentHandler(HollyGrid_MessageSent);

                grid.OnNewAlertReceived -= new NewAlertHandler(HollyGrid_OnNewAlertReceived);
                grid.OnNewAlertReceived += new NewAlertHandler(HollyGrid_OnNewAlertReceived);

                grid.AdvancedExitTriggered -= new AdvancedExitTriggeredHandler(HollyGrid_AdvancedExitTriggered);
                grid.AdvancedExitTriggered += new AdvancedExitTriggeredHandler(HollyGrid_AdvancedExitTriggered);

                // The robot's Holly long and short strategies are taken from whichever grid passes
                // the check above.
                HollyLongStrategy = grid.LongStrategy;
                HollyShortStrategy = grid.ShortStrategy;

                grid.AttachedToRobot = true;
                HollyAIInstantiated = true;
            }
        }
        else if (widgetType == BrokerManagerWidget.DailyProfitLossSummaryChart || widgetType == BrokerManagerWidget.DailyProfitLossDetailChart)
        {
            // Handle chart controls receiving data from Robot
            if (control is ChromiumProfitLossControl chartControl)
            {
                // Chart controls get the lists but are not flagged AttachedToRobot, unlike the
                // grids.
                chartControl.Positions = _positions;
                chartControl.Accounts = _accounts;
                chartControl.Strategies = _strategies;
            }
        }

        control.ResumeLayout();
    }

    private void StrategyGrid_TradingStrategyUserChanged(TradingStrategy strategy, string changeType)
    {
        LogStrategyChange(strategy, changeType);
    }

    /// <summary>
    /// Writes the change type, enabled state and the strategy's saved XML to the message log with
    /// the source string "fileonly".
    /// </summary>
    private void LogStrategyChange(TradingStrategy strategy, string changeType)
    {
        var active = strategy.TradingEnabled ? "Enabled" : "Disabled";
        var stratDescription = GetStrategyDescription(strategy);

        AddMessage($"[Strategy User Changed] Type: {changeType}, status={active} for strategy: {strategy.Name}. Description:\n{stratDescription}", "fileonly");
    }

    /// <summary>
    /// Builds an XML document with a STRATEGIES root and lets the strategy save itself under it. It
    /// returns the root's OuterXml, so the text includes the STRATEGIES wrapper element; a null
    /// strategy returns an empty string.
    /// </summary>
    public static string GetStrategyDescription(TradingStrategy strategy)
    {
        string description = "";
        var strategyDocument = new XmlDocument();
        var strategyParent = strategyDocument.CreateElement("STRATEGIES");
        strategyDocument.AppendChild(strategyParent);

        if (strategy != null)
        {
            strategy.Save(strategyParent);
            description = strategyParent.OuterXml;
        }

        return description;
    }

    /// <summary>
    /// Handles an advanced-exit alert, keyed by the alert's ID field. Only positions in the symbol
    /// whose RowData marks IS_RISK_OFF as "1" and whose shares are non-zero are closed; other
    /// positions just get a message.
    /// </summary>
    private void HollyGrid_AdvancedExitTriggered(RowData rowData)
    {
        var symbol = CommonAlertFields.GetSymbol(rowData);
        var id = rowData.GetAsString("ID");

        var positions = GetPositions(symbol);

        AddMessage($"[Advanced Exit] Received advanced exit for symbol {symbol} with trade id {id} and found {positions.Count} positions", "Advanced Exit");

        // The received-count message above is logged even for duplicates. The ID is recorded
        // before any position is examined, so a repeat with the same ID is ignored even if the
        // first pass found no positions.
        if (_advancedExitsProcessed.ContainsKey(id))
        {
            AddMessage($"[Advanced Exit] Not processing advanced exit since already processed one for trade id: {id}");
            return;
        }

        _advancedExitsProcessed[id] = true;

        foreach (var position in positions)
        {
            if (position.RowData != null && position.RowData.GetAsString("IS_RISK_OFF", "") == "1")
            {
                if (position.Shares != 0)
                {
                    AddMessage($"[Advanced Exit] Found position in symbol {symbol}: {position.Shares} and closing since marked as RiskOff.", "Advanced Exit");
                    position.CloseNow(this, TradeOrderSource.ALERTS_TRADING);
                }
                else
                {
                    AddMessage($"[Advanced Exit] Found position in symbol {symbol} but shares was zero.", "Advanced Exit");
                }
            }
            else
            {
                AddMessage($"[Advanced Exit] Found position in symbol {symbol}, but position wasn't marked as RiskOff.", "Advanced Exit");
            }
        }
    }

    /// <summary>
    /// Null strategies are ignored. An alert is processed when "bplusholly" is authorized, or when
    /// "ai" is authorized and simulated trading is connected; the alert's ID is copied into
    /// ORDER_REFERENCE first.
    /// </summary>
    private void HollyGrid_OnNewAlertReceived(RowData rowData, TradingStrategy strategy)
    {
        if (strategy == null)
        {
            return;
        }

        if ((GuiEnvironment.Authorizations.ContainsKey("bplusholly") && GuiEnvironment.Authorizations["bplusholly"]) || ((GuiEnvironment.Authorizations.Count != 0) && GuiEnvironment.Authorizations.ContainsKey("ai") && GuiEnvironment.Authorizations["ai"] && SimulatedTradingConnected))
        {
            rowData.Data["ORDER_REFERENCE"] = rowData.GetAsString("ID");
            ProcessAlertReceived(rowData, strategy);
        }
    }

    private void HollyGrid_MessageSent(string message, string source)
    {
        AddMessage(message, source);
    }

    /// <summary>
    /// Opens the font selection on controls that implement IFont; any other control is left
    /// unchanged.
    /// </summary>
    private void SelectTheFontTabControl(System.Windows.Forms.Control control, BrokerManagerWidget widgetType)
    {
        if (control is IFont fontControl)
        {
            fontControl.selectTheFont();
        }
    }

    private void strategyGrid_MessageSent(string message, string source)
    {
        AddMessage(message, source);
    }

    /// <summary>
    /// Builds a limit order that flattens the position, offset from the touch. A long position
    /// sells at Ask + offset, or Last + offset when Ask is 0; a short position buys at Bid -
    /// offset, or Last - offset. Long 200 with Ask 10.10 and offset 0.05 gives a sell of 200 at
    /// 10.15, total 2030.
    /// </summary>
    private void positionsGrid_LimitOut(Position position, decimal offset)
    {
        if (position.Shares == 0)
        {
            return;
        }

        Instrument instrument = position.Instrument;

        TradeOrder order = new TradeOrder();

        if (position.Shares > 0.0m)
        {
            // Long position: closing means selling, so order.Buy = false
            order.Buy = false;
        }
        else if (position.Shares < 0.0m)
        {
            // Going short, buy mean buying to cover, so setting as true.
            order.Buy = true;
        }

        order.Shares = Math.Abs(position.Shares);

        order.TradeType = TradeType.Limit;

        // Use Bid/Ask if available else last
        if (order.Buy)
        {
            if (instrument.Bid != 0.0M)
            {
                order.LimitPrice = instrument.Bid - offset;
            }
            else
            {
                order.LimitPrice = instrument.Last - offset;
            }
        }
        else
        {
            if (instrument.Ask != 0.0M)
            {
                order.LimitPrice = instrument.Ask + offset;
            }
            else
            {
                order.LimitPrice = instrument.Last + offset;
            }
        }

        // Apply OCA group from positions stoploss, target, or time stop.
        var ocaGroup = GetCurrentOcaGroup(position);

        if (ocaGroup == null)
        {
            ocaGroup = new OcaGroup(instrument.Symbol! + "-limitout");
        }

        decimal totalCost = 0.0m;

        if (order.LimitPrice != null)
        {
            // This total is what ValidateOrderMaximums checks; on failure a message is shown and
            // nothing is submitted.
            totalCost = Convert.ToDecimal(order.Shares) * (order.LimitPrice ?? 0.0m);
        }

        var message = "";

        if (!ValidateOrderMaximums(totalCost, order.Shares, out message))
        {
            AddMessage($"Not sending order: {instrument.Symbol}; {message}", "Quick Button");
        }
        else
        {
            // Submitted through the position's own broker, account and strategy, with the OCA
            // group chosen above.
            position.Broker.SubmitOrder(position.Account, position.Symbol, order.Buy, order.TradeType, order.Shares, order.LimitPrice, null, position.Strategy, null, null, ocaGroup, null, null);
        }
    }

    /// <summary>
    /// Checks stop loss, target, time stop and trailing stop in that order, looking only at the
    /// first order in each list. The first live one is chosen; if it has no OcaGroup the result is
    /// null even when a lower-priority order has one.
    /// </summary>
    private OcaGroup? GetCurrentOcaGroup(Position position)
    {
        TradeOrder? order = null;

        // The active order might not be linked since it's attached on the back-end as an OCA group.
        if (position.StopLossOrder.Count > 0 && position.StopLossOrder.First().IsLive)
        {
            order = position.StopLossOrder.First();
        }
        else if (position.TargetOrder.Count > 0 && position.TargetOrder.First().IsLive)
        {
            order = position.TargetOrder.First();
        }
        else if (position.TimeStopOrder.Count > 0 && position.TimeStopOrder.First().IsLive)
        {
            order = position.TimeStopOrder.First();
        }
        else if (position.TrailingStopOrder.Count > 0 && position.TrailingStopOrder.First().IsLive)
        {
            order = position.TrailingStopOrder.First();
        }

        if (order != null && order.OcaGroup != null)
        {
            return order.OcaGroup;
        }

        return null;
    }

    private void positionsGrid_MessageSent(string message, string source)
    {
        AddMessage(message, source);
    }

    /// <summary>
    /// Cancels every order in the symbol whose status is neither Canceled nor Filled, whatever its
    /// entry flag or live state. The source is passed through unchanged to each broker cancel.
    /// </summary>
    private void positionsGrid_CancelOrders(Instrument instrument, TradeOrderSource source)
    {
        LogMessage(new RobotMessage("[positionsGrid_CancelOrders] symbol=" + instrument.Symbol));

        // Works on a copy of `_orders`, so cancels that change the collection do not break this
        // query.
        var orders = _orders.ToList().Where(x => (x.Instrument.Symbol == instrument.Symbol) && (x.Status != TradeOrderStatus.Canceled) && (x.Status != TradeOrderStatus.Filled)).ToList();

        if (orders.Count() > 0)
        {
            LogMessage(new RobotMessage("Found orders to cancel for " + instrument.Symbol + "," + orders.Count()));

            foreach (var order in orders)
            {
                LogMessage(new RobotMessage("Canceling order for " + instrument.Symbol + ", order=" + order.ToRowData().ToString()));

                order.Broker.CancelOrder(order, source);
            }
        }
    }

    /// <summary>
    /// Scans the non-disposed open forms. Widget windows go through AttachListToControl; TradeEntry
    /// forms get the lists plus a re-subscribed signal handler. OrderEntryForm gets accounts, and
    /// positions and instruments go to whichever entry control it shows.
    /// </summary>
    private void FindAndAttachToRobotWidgetWindows()
    {
        var forms = Application.OpenForms.Cast<Form>().Where(x => x.IsDisposed == false).ToList();

        foreach (var form in forms)
        {
            if (form is FormWithSingleControl widget)
            {
                var widgetType = widget.WidgetType;
                AttachListToControl(widget.TheControl, widgetType);
            }
            else if (form is TradeEntry tradeEntry)
            {
                tradeEntry.Accounts = _accounts;
                tradeEntry.Strategies = _strategies;
                tradeEntry.OcaGroups = _ocaGroups;
                tradeEntry.Instruments = _instruments;
                tradeEntry.Positions = _positions;

                tradeEntry.TradeStrategySignalInitiated -= new TradeStrategySignalInitiatedHandler(entryForm_TradeSignalInitiated);
                tradeEntry.TradeStrategySignalInitiated += new TradeStrategySignalInitiatedHandler(entryForm_TradeSignalInitiated);
            }
            else if (form is OrderEntryForm orderEntryForm)
            {
                orderEntryForm.Accounts = _accounts;

                if (orderEntryForm.ShowNewOrderEntryControl)
                {
                    orderEntryForm.OrderEntryControl.Positions = _positions;
                    orderEntryForm.OrderEntryControl.Instruments = _instruments;
                    LinkToOrderEntry2(orderEntryForm.OrderEntryControl);
                }
                else
                {
                    orderEntryForm.OrderEntry.Positions = _positions;
                    orderEntryForm.OrderEntry.Instruments = _instruments;
                    LinkToOrderEntry(orderEntryForm.OrderEntry);
                }
            }
        }
    }

    /// <summary>
    /// Same scan as above, attaching only widget windows of the given type.
    /// </summary>
    private void FindAndAttachToRobotWidgetWindow(BrokerManagerWidget widgetType)
    {
        var forms = Application.OpenForms.Cast<Form>().Where(x => x.IsDisposed == false).ToList();

        foreach (var form in forms)
        {
            if ((form is FormWithSingleControl widget) && widget.WidgetType == widgetType)
            {
                AttachListToControl(widget.TheControl, widgetType);
            }
        }
    }

    /// <summary>
    /// Manually initiated signals are logged and then go through the same ProcessAlertReceived path
    /// as Holly alerts.
    /// </summary>
    private void entryForm_TradeSignalInitiated(RowData rowData, TradingStrategy strategy)
    {
        AddMessage("Trade signal manually initiated for " + CommonAlertFields.GetSymbol(rowData) + " for strategy: " + strategy.Name, "Signal Manually Generated");

        ProcessAlertReceived(rowData, strategy);
    }

    /// <summary>
    /// Widget windows are detached by type. TradeEntry forms are not detached; they are given the
    /// robot's current accounts, strategies and OCA groups lists.
    /// </summary>
    private void UnattachListsFromControls()
    {
        var forms = Application.OpenForms.Cast<Form>().Where(x => x.IsDisposed == false).ToList();

        foreach (var form in forms)
        {
            if (form is FormWithSingleControl widget)
            {
                var widgetType = widget.WidgetType;
                UnattachListFromControl(widget.TheControl, widgetType);
            }
            else if (form is TradeEntry entryForm)
            {
                entryForm.Accounts = _accounts;
                entryForm.Strategies = _strategies;
                entryForm.OcaGroups = _ocaGroups;
            }
        }
    }
}
