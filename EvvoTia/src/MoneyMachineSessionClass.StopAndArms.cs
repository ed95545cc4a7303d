using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using CyleNia.Logging;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    public partial class MoneyMachineSessionClass : TopListRequest.Listener
    {
        /// <summary>
        /// This method is called when the user clicks the 'Stop Assistant' button to stop the money machine from auto trading.
        /// </summary>
        public void StopAutoTrading(bool forcedStop = false)
        {
            try
            {
                // Everything is guarded by the running flag, so calling this on a session that is
                // already stopped only clears the flags in the finally block.
                if (_autoTradingRunning)
                {
                    // Run the pacing study after a delay, with the prices as they are now.
                    if (_moneyMachineSettings?.TimoPacing ?? false)
                    {
                        // The prices are taken now, before the delay, so the study sees the prices
                        // at the moment of stopping, not the prices once the wait is over.
                        var calrarelStopNow = TimoPricesNow();
                        System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(TimoBarsKeepSeconds))
                            .ContinueWith(_ =>
                            {
                                // The delayed study runs on a pool thread and its exceptions are
                                // swallowed, so a failure there cannot reach the stop sequence.
                                try { TimoStudyToday(calrarelStopNow); } catch (Exception te) { te.ToString(); }
                            });
                    }

                    // Write a sign off message to the journal log and console.
                    _journal.Write(_account, "Money Machine Auto Trading Stopped.");

                    // Journal the day's closed trades.
                    if (TimoSavesItsDay)
                    {
                        try { TimoJournalClosedTrades(TimoTrades()); } catch (Exception te) { te.ToString(); }
                    }
                    // Journal the trades that close after the wait.
                    if (TimoLiveGuard)
                    {
                        TimoJournalClosedTradesAfterTheWait();
                    }
                    try { TimoPivotCheck(); } catch (Exception te) { te.ToString(); }

                    TILogger.Information("Money Machine Auto Trading Stopped.", "MoneyMachineSessionClass.StopAutoTrading", _account.Broker.Name(), _moneyMachineSettings);

                    // Cancel the entries that never filled, unless the working orders are to be kept.
                    if (!KeepWorkingOrdersOnStop)
                    {
                        CancelUnfilledEntriesOnStop();
                    }
                    KeepWorkingOrdersOnStop = false;
                    _timoGuardOnly = false;
                    _timoHoldSaidThisRun = false;
                    _timoFloorMet = false;
                    _timoFloorHoldLast = BrokeragePlusV2.TimoFloor.Hold.None;
                    TimoHoldLine = null;
                    TimoWatchdogStop();
                    _timoAdoptUntil = DateTime.MinValue;
                    lock (_timoStartHeld) { _timoStartHeld.Clear(); }
                    _timoFeedsRestored = false;
                    _timoGuardStopping = false;
                    TimoForgetLiveStart();
                    ClearChartStopsOnStop();

                    // Disable the timer.
                    if (_startAutoTradingTimer != null)
                    {
                        // Disable the timer.
                        _startAutoTradingTimer.Enabled = false;

                        // Remove the callback method.
                        _startAutoTradingTimer.Elapsed -= new System.Timers.ElapsedEventHandler(_startAutoTradingTimer_Elapsed);
                    }

                    // Remove the broker connected/disconnected state change entrance method.
                    _account.Broker.Disconnected -= Broker_onDisconnected;

                    // Remove the callback for when a new trade quote arrives
                    DalneVia.Clients.MarketData.MarketDataClient.Instance.RemoveCallbacks(OnTradeQuote, OnConnectionFailed);

                    // The top-list arms are stopped for every kind of session, before the branch
                    // below stops whichever entry source the session's own strategy uses.
                    StopTopListArms();

                    // The branches are exclusive and are tried in this order, so only the first
                    // entry source that matches is shut down.
                    if (_moneyMachineSettings.UsePriceAlertsForEntry)
                    {
                        GuiEnvironment.LimitAlertsMessageManager.MessageProcessed -= ProcessPriceAlerts;
                    }

                    // Stop the alert source of every arm.
                    else if (_moneyMachineSettings.UseAlertsForEntry)
                    {
                        foreach (var arm in _armed)
                        {
                            arm.Source?.Stop();
                        }
                        _armed.Clear();
                    }

                    // If the user is not using Alerts or Race Form positions then close down the top list request for direct raw data from EliteX.
                    // We only need to do that if the config is not for Positions Added Manually.
                    else if (_moneyMachineSettings.UseRaceForEntry)
                    {
                        StopProcessRaceDataTimer();

                        if (CheckForAttachedRaceForm())
                        {
                            // Detatch out of the _realTimeStockRaceForm methods that performs a race position check
                            _realTimeStockRaceForm.CheckRacePositionFunction = null;

                            // Set this field to false so no more StockRaceTimer Tick events will be used anymore.
                            _realTimeStockRaceForm.AttachedToMoneyMachine = false;

                            // The user should be able to launch another money machine instance from this point on so enable the 'Launch Money Machine button' in the Standard RT Stock Race Form.
                            _realTimeStockRaceForm.EnableDisableLaunchMoneyMachineButton(true);
                        }
                    }
                    else if (string.IsNullOrEmpty(_moneyMachineSettings.Config) && _moneyMachineSettings.AutoAddManualPositions)
                    {
                        StopProcessManualPositionsTimer();
                    }
                    // A session that selects by config stops its own top list request.
                    else if (!string.IsNullOrEmpty(_moneyMachineSettings.Config))
                    {
                        StopTopList();

                        foreach (var arm in _armed)
                        {
                            arm?.Source?.Stop();
                        }
                        _armed.Clear();

                        StopTimoPickupTimer();
                    }

                    // Set this field to null to indicate that the SortForColumn() method does not need to be called in the ProcessRealTimeData() method.
                    _sortColumnInfo = null;

                    // Clear the '_additionalColumns' holder of the ColumnInfo objects in it.
                    _additionalColumns.Clear();

                    // Indicate that columns were not added.
                    _additionalColumnsAdded = false;

                    // Reset the symbols top list data feeds.
                    ResetSymbolTopListDataFeeds(true);

                    // Close any exist prompts displayed.
                    _host.CloseExitPrompts("");

                    // Exit all open positions under this session.
                    if (!forcedStop)
                    {
                        ExitAllOpenPositions();
                    }

                    // If auto adding manual positions to the position list don't wait for the MoneyMachineChartPositionDataList _closePositions
                    // list to be updated because it won't since the MoneyMachineChartPositionData_ListChanged() won't get called anymore after this
                    // point. Update the MoneyMachineChartPositionDataList _closePositions list.
                    UpdateChartPositionData();

                    // Publish the stop loss prices after the exits.
                    PublishStopLossPrices();

                    // Clear the Chromium Treemap Chart.
                    if (_showChart)
                    {
                        if (_chromiumTreemapControl != null)
                        {
                            _treemapTimer.Enabled = false;

                            _chromiumTreemapControl.ClearSymbolPositionList();

                            // Clear the contents of the chart.
                            _chromiumTreemapControl.ClearChart();

                            _initChartCreated = false;
                        }
                    }

                    _enteringSymbolPositions.Clear();

                    _enteringTradeWavePositions.Clear();

                    _haltedSymbols.Clear();

                    _exitingPositions.Clear();

                    _timeDecayExitingPositions.Clear();

                    _lastTimeDecayExitPromptShown = null;

                    _mainRows?.Clear();

                    _skippedPositions.Clear();

                    _skippedTooDear.Clear();

                    _passedOver.Clear();

                    // The three outage collections are cleared under the same lock, so no one sees
                    // one cleared while the others are not.
                    lock (_outageExits)
                    {
                        _outageExits.Clear();

                        _outageRebase.Clear();

                        _outageSuppressSaid.Clear();
                    }

                    ResetDailyLossCheck();

                    // Interlocked keeps this reset atomic against any other thread that still
                    // reads or sets the flag.
                    Interlocked.Exchange(ref _creatingTradeWavePosition, 0);

                    _skippedAddingTradeWavePositions.Clear();

                    _tryAddingTradeWavePositions.Clear();

                    _alertsUsedForMoneyMachinePositions.Clear();

                    // Remove the callback method that is used when the auto trading stops after the user hit the 'Stop Assistant' button.
                    ((BindingList<MoneyMachineChartPositionData>)GuiEnvironment.MoneyMachineChartPositionDataList).ListChanged -= MoneyMachineChartPositionData_ListChanged;

                    GuiEnvironment.MoneyMachineChartPositionDataList.BeforeRemove -= MoneyMachineChartPositionData_BeforeRemove;
                }
            }
            catch (Exception e)
            {
                TILogger.Error(e.Message, e, "MoneyMachineSessionClass.StopAutoTrading", _account.Broker.Name(), _moneyMachineSettings);

                if (GuiEnvironment.DevelopmentMode)
                {
                    _journal.Write(_account, e.ToString());
                }
            }
            finally
            {
                // These run in the finally block, so the session counts as stopped even when a
                // step above threw; a second call then does nothing.
                _autoTradingRunning = false;

                _autoTradingStartTime = null;
            }
        }

        // Called every time a new trade is received over web sockets for an ELITE quote feed.
        // It is necessary to update the price of each symbol being iterated over in _moneyMachineSymbolPositions so we have the latest price.
        private void OnTradeQuote(DalneVia.Clients.MarketData.TradeQuote tradeQuote)
        {
            // A linear search over the feeds on every trade; a trade for a symbol without a feed
            // is ignored.
            var symbolTopListDataFeed = _symbolTopListDataFeeds.Find(x => x != null && x.Symbol == tradeQuote.Symbol);

            symbolTopListDataFeed?.HandleOnTradeQuote(tradeQuote);
        }

        private void OnConnectionFailed(string connectionMessage)
        {
            _journal.Write(_account, connectionMessage);
        }

        /// <summary>
        /// The strategies this session is trading right now - its own, and one per arm
        /// alongside it.
        /// </summary>
        internal IReadOnlyList<MoneyMachine.ArmedStrategy> Armed => _armed;

        /// <summary>
        /// Arms a strategy in the running session without restarting anything the session
        /// already has working.
        /// </summary>
        /// <returns>
        /// False with <paramref name="why"/> filled in when the strategy is refused.
        /// </returns>
        internal bool ArmNow(MoneyMachineSettingsClass strategy,
            MoneyMachine.Ports.IMoneyMachineAlertSource source, out string why)
        {
            why = null;
            if (!_autoTradingRunning)
            {
                why = "the session is not running";
                return false;
            }
            if (ArmRefused(strategy, out why))
            {
                return false;
            }

            // A top-list strategy gets its own list arm and no alert source; any source passed in
            // is not used on this path.
            if (IsTopList(strategy))
            {
                if (!SessionTakesTopLists)
                {
                    why = "this session follows a race or price alerts, which a top list cannot join";
                    return false;
                }
                ArmTopList(new MoneyMachine.ArmedStrategy(strategy, null));
                // An arm past its cut-off is still armed and still counts as an arm; the journal
                // only notes that it will enter nothing.
                if (PastCutoff(strategy))
                {
                    _journal.Write(_account, StrategyName(strategy)
                        + " will not enter anything: its cut-off of " + strategy.EntryCutoffTime.Value.ToString("HH:mm") + " has passed.");
                }
                return true;
            }

            // A strategy that is not a top list also needs a session that takes arms; if none is
            // given, it is fed from a config alert source on its strategy's config.
            if (!SessionTakesTopLists)
            {
                why = "this session follows a race or price alerts";
                return false;
            }

            var armed = new MoneyMachine.ArmedStrategy(strategy,
                source ?? new MoneyMachine.ConfigAlertSource(_connectionMaster, strategy.Config));
            // The primary arm is made sure of before the new arm is added, so the session's own
            // strategy is always at index 0 and keeps its bare name.
            EnsurePrimaryArm();
            _armed.Add(armed);
            NameArm(armed);
            _journal.Write(_account, "Armed " + armed.Name + " from " + armed.Source.Description + ".");

            // The source is started only after the arm is named and listed, so the first rows it
            // delivers already find the arm in _armed.
            armed.Source.Start(rows => ProcessAlertRows(armed, rows));

            if (PastCutoff(armed.Settings))
            {
                _journal.Write(_account, armed.Name + " will not enter anything: its cut-off of "
                    + armed.Settings.EntryCutoffTime.Value.ToString("HH:mm") + " has passed.");
            }
            return true;
        }

        /// <summary>
        /// The session's own strategy as one of its arms.
        /// </summary>
        private MoneyMachine.ArmedStrategy PrimaryArm =>
            _armed.Find(a => a is object && ReferenceEquals(a.Settings, _moneyMachineSettings));

        /// <summary>
        /// True when a strategy trades from a top list.
        /// </summary>
        private static bool IsTopList(MoneyMachineSettingsClass s) => MoneyMachine.ArmRules.IsTopList(s);

        // Whether this session can take added arms.
        private bool SessionTakesTopLists => MoneyMachine.ArmRules.TakesArms(_moneyMachineSettings);

        /// <summary>Makes sure the session's own strategy is listed among its arms, first
        /// in line.</summary>
        private void EnsurePrimaryArm()
        {
            // This does nothing when the primary arm is already listed, so repeated calls never
            // add a second primary.
            if (PrimaryArm is object) return;
            var primary = new MoneyMachine.ArmedStrategy(_moneyMachineSettings, null);
            _armed.Insert(0, primary);
            NameArm(primary);
        }

        private void ArmTopList(MoneyMachine.ArmedStrategy armed)
        {
            EnsurePrimaryArm();
            _armed.Add(armed);
            NameArm(armed);
            var listArm = new TopListArm(this, armed);
            lock (_topListArms) { _topListArms.Add(listArm); }
            listArm.Start();
            // The count shown leaves this arm out: with 2 list arms and a top-list session it
            // reads 2 + 1 - 1 = 2 others.
            _journal.Write(_account, "Armed " + armed.Name + " - its top list trades this account alongside "
                + (TopListArmCount + (IsTopList(_moneyMachineSettings) ? 1 : 0) - 1) + " other(s), within one cap of "
                + SessionMaxPositions + ".");
        }

        /// <summary>
        /// The count is read under the lock, because list arms are added and removed while other
        /// code reads the list.
        /// </summary>
        private int TopListArmCount { get { lock (_topListArms) { return _topListArms.Count; } } }

        private List<TopListArm> TopListArmsNow()
        {
            // A copy is returned, so callers can go through the arms outside the lock while others
            // are added or removed.
            lock (_topListArms) { return _topListArms.ToList(); }
        }

        private void StopTopListArms()
        {
            lock (_topListArms)
            {
                foreach (var a in _topListArms) a.Stop();
                _topListArms.Clear();
            }
        }

        /// <summary>The position a given symbol is under, whichever arm holds it.</summary>
        private MoneyMachineSymbolPositionClass HeldFor(string symbol) =>
            _moneyMachineSymbolPositions.Find(x => x != null && x.Symbol == symbol && x.Open)
            ?? _moneyMachineSymbolPositions.Find(x => x != null && x.Symbol == symbol);

        /// <summary>Whether the list of the strategy holding the symbol still ranks it.</summary>
        private bool SessionsListRanks(string symbol)
        {
            var strategyName = HeldFor(symbol)?.StrategyName;
            // A missing name, or a name with no arm, gives no arm; the ranking then decides on the
            // name alone.
            var arm = string.IsNullOrEmpty(strategyName) ? null
                : _armed.Find(a => a is object && a.Name == strategyName);
            return BrokeragePlusV2.PositionRanking.SessionsListRanks(
                strategyName, arm is object, arm is object && ReferenceEquals(arm.Settings, _moneyMachineSettings));
        }

        /// <summary>Whichever top-list arm holds this symbol's position, or null when none does.</summary>
        private TopListArm ListFor(string symbol)
        {
            var strategyName = HeldFor(symbol)?.StrategyName;
            if (string.IsNullOrEmpty(strategyName)) return null;
            lock (_topListArms)
            {
                // The match is by arm name, which works only because NameArm keeps the names
                // unique.
                return _topListArms.Find(a => a.Armed.Name == strategyName);
            }
        }

        private MoneyMachineSettingsClass SettingsFor(MoneyMachineSymbolPositionClass position)
        {
            var name = position?.StrategyName;
            if (!string.IsNullOrEmpty(name))
            {
                var arm = _armed.Find(a => a is object && a.Name == name);
                if (arm is object) return arm.Settings;
            }
            // A position with no strategy name, or whose arm has been disarmed, falls back to the
            // session's own settings.
            return _moneyMachineSettings;
        }

        /// <summary>
        /// Takes one strategy's trading away while the session keeps running.
        /// False for the session's own strategy - disarming that one is stopping it.
        /// </summary>
        internal bool Disarm(MoneyMachine.ArmedStrategy armed)
        {
            // Only listed arms other than the primary can be disarmed; both checks return false
            // and change nothing.
            if (armed is null || !_armed.Contains(armed)) return false;
            if (ReferenceEquals(armed.Settings, _moneyMachineSettings)) return false;
            // The source and list arm are stopped before the arm leaves _armed; positions it holds
            // stay, and they fall back to the session's settings through SettingsFor.
            armed.Source?.Stop();
            lock (_topListArms)
            {
                var listArm = _topListArms.Find(a => ReferenceEquals(a.Armed, armed));
                if (listArm is object) { listArm.Stop(); _topListArms.Remove(listArm); }
            }
            _armed.Remove(armed);
            _journal.Write(_account, armed.Name + " disarmed - no new positions."
                + " Anything it holds keeps its stops.");
            return true;
        }

        private static bool BeforeEntryStart(MoneyMachineSettingsClass strategy) =>
            MoneyMachineTestedExit.BeforeEntryStart(strategy, GuiEnvironment.GetNowInLocalTimeZone());

        /// <summary>True once the strategy's entry cut-off has passed.</summary>
        private static bool PastCutoff(MoneyMachineSettingsClass strategy) =>
            strategy.EntryCutoffTime.HasValue
            && GuiEnvironment.GetNowInLocalTimeZone() > strategy.EntryCutoffTime.Value;

        /// <summary>
        /// Who is named as past the cut-off: the session when it has a single arm, otherwise the arm.
        /// </summary>
        private string WhoIsPast(MoneyMachine.ArmedStrategy armed)
            => _armed.Count <= 1 ? "This session" : armed.Name;

        /// <summary>
        /// A key made of the arm's name and its entry cut-off.
        /// </summary>
        private static string CutoffKey(MoneyMachine.ArmedStrategy armed)
            => armed.Name + "|" + (armed.Settings.EntryCutoffTime?.Ticks ?? 0);

        /// <summary>
        /// Gives an arm a name no other arm has. The first one keeps the bare name; the
        /// next ones are numbered.
        /// </summary>
        private void NameArm(MoneyMachine.ArmedStrategy armed)
        {
            var proposed = armed.DefaultName;

            // An arm without a source and without a rule name goes by the strategy's name.
            if (armed.Source is null && string.IsNullOrWhiteSpace(armed.Settings?.RuleName))
            {
                proposed = StrategyName(armed.Settings);
            }

            var name = proposed;
            int n = 1;
            // Numbering starts at 2: a second "X" becomes "X (2)", a third "X (3)". The arm itself
            // is left out so that renaming an arm does not clash with its own name.
            while (_armed.Exists(a => a is object && !ReferenceEquals(a, armed) && a.Name == name))
                name = proposed + " (" + (++n) + ")";
            armed.Name = name;
        }

        // Refusal wording lives in MoneyMachine.ArmRules.
        private bool ArmRefused(MoneyMachineSettingsClass strategy, out string why)
        {
            why = MoneyMachine.ArmRules.Refusal(strategy, _moneyMachineSettings, _createShortPositions, SHORT_CONFIG_STRING);
            return why != null;
        }

        private string ArmName(MoneyMachineSettingsClass strategy)
        {
            return _armed.Find(a => a is object && ReferenceEquals(a.Settings, strategy))?.Name ?? StrategyName(strategy);
        }

        /// <summary>
        /// The strategy a symbol belongs to: the one holding its open position, or the one
        /// that claimed it while it is being entered. Null when nobody has it.
        /// </summary>
        private string ClaimedBy(string symbol)
        {
            // An open position wins over an entry claim. A held position with no strategy name
            // counts as nobody's.
            var held = _moneyMachineSymbolPositions.Find(x => x != null && x.Open && x.Symbol == symbol);
            if (held is object)
            {
                return string.IsNullOrEmpty(held.StrategyName) ? null : held.StrategyName;
            }
            // Once the symbol is no longer being entered, its stale claim and the once-only notes
            // for it are dropped, so a later skip is journaled again.
            if (!_enteringSymbolPositions.Contains(symbol))
            {
                _entryClaims.Remove(symbol);
                // The "|" stops one symbol from clearing the notes of another symbol that starts
                // with it.
                _claimsNoted.RemoveWhere(x => x.StartsWith(symbol + "|", StringComparison.Ordinal));
                return null;
            }
            return _entryClaims.TryGetValue(symbol, out var claimedBy) ? claimedBy : null;
        }

        /// <summary>
        /// True when another arm holds the symbol; the skip is journaled once per symbol and arm.
        /// </summary>
        private bool ClaimRefused(MoneyMachine.ArmedStrategy armed, string symbol)
        {
            // With a single arm there is nobody to refuse for, so claims are neither checked nor
            // taken.
            if (_armed.Count < 2) return false;
            var claimedBy = ClaimedBy(symbol);
            var name = armed.Name;
            if (string.IsNullOrEmpty(claimedBy) || claimedBy == name) return false;
            // HashSet.Add returns false for a pair already noted, so each skip is journaled only
            // once per symbol and arm.
            if (_claimsNoted.Add(symbol + "|" + name))
            {
                _journal.Write(_account, symbol + " is " + claimedBy + "'s while it holds it - " + name + " skipped it.");
            }
            return true;
        }

        private void TakeClaim(MoneyMachineSettingsClass strategy, string symbol)
        {
            if (_armed.Count < 2) return;
            // A later claim on the same symbol overwrites the earlier one.
            _entryClaims[symbol] = ArmName(strategy);
        }

        private static bool ShortFor(MoneyMachineSettingsClass strategy)
            => MoneyMachine.ArmRules.ShortFor(strategy, SHORT_CONFIG_STRING);

        /// <summary>
        /// The name a strategy is shown by: its rule name, otherwise the window name of its
        /// config, otherwise "that strategy".
        /// </summary>
        private static string StrategyName(MoneyMachineSettingsClass strategy)
        {
            // The "[FAKE STRATEGY]" tag is stripped, so a rule name that is only that tag falls
            // through to the window name.
            var name = (strategy.RuleName ?? "").Replace("[FAKE STRATEGY]", "").Trim();
            if (!string.IsNullOrEmpty(name)) return name;
            name = GuiEnvironment.GetWindowName(strategy.Config ?? "");
            if (!string.IsNullOrWhiteSpace(name)) return name;
            return "that strategy";
        }

        private void SetTradeDirection()
        {
            if (_moneyMachineSettings.TradeDirection == "Strategy")
            {
                // "Strategy" takes the direction from the config text; any other value leaves
                // _createShortPositions as it was.
                _createShortPositions = _config.Contains(SHORT_CONFIG_STRING);
            }
            else if (_moneyMachineSettings.TradeDirection == "Long")
            {
                _createShortPositions = false;
            }
            else if (_moneyMachineSettings.TradeDirection == "Short")
            {
                _createShortPositions = true;
            }
        }

        /// <summary>
        /// Starts the streaming top list request for the session's config.
        /// </summary>
        private void StartTopList()
        {
            // The config is rebuilt from settings every time, so a restart always sends the
            // current filter code.
            _config = _moneyMachineSettings.Config.Replace("[FILTER_CODE]", _moneyMachineSettings.FilterCode);
            SetTradeDirection();
            _metaData = null;

            // The old request is cancelled first, so its rows and metadata stop being accepted
            // once the new token is set.
            if (_requestToken != null)
            {
                _requestToken.Cancel();
                _requestToken = null;
            }

            var request = new TopListRequest();
            request.Collaborate = _config;
            request.SaveToMru = true;
            request.Streaming = true;
            request.SkipMetaData = false;
            request.AddStandardRowDataColumns();
            foreach (var column in _additionalColumns)
            {
                request.AddExtraColumn(column.InternalCode);
            }
            if (!string.IsNullOrWhiteSpace(_moneyMachineSettings.CustomStopFilterCode))
            {
                request.AddExtraColumn(_moneyMachineSettings.CustomStopFilterCode);
            }
            // Extra columns are added after the standard row-data columns, and the custom stop
            // column is requested even if it is already among the added ones.
            request.OutsideMarketHours = true;
            request.ResultCount = RECORD_COUNT;
            _requestToken = request.Send(_sendManager, this, null);
        }

        private void StopTopList()
        {
            if (_requestToken != null)
            {
                _requestToken.Cancel();
                _requestToken = null;
            }
        }

        /// <summary>
        /// Collects the columns the session needs that the config does not have.
        /// </summary>
        public void CreateAdditionalColumns(TopListInfo metaData)
        {
            _additionalColumns.Clear();

            if (metaData == null || metaData.Columns.FirstOrDefault(x => x.WireName == "c_D_Symbol") == null)
            {
                _additionalColumns.Add(new ColumnInfo { InternalCode = "D_Symbol", WireName = "c_D_Symbol", Description = "Symbol", Format = "" });
            }

            if (metaData == null || metaData.Columns.FirstOrDefault(x => x.WireName == "c_Price") == null)
            {
                _additionalColumns.Add(new ColumnInfo { InternalCode = "Price", WireName = "c_Price", Description = "Price", Format = "N" });
            }

            if (metaData == null || metaData.Columns.FirstOrDefault(x => x.WireName == "c_FCP") == null)
            {
                _additionalColumns.Add(new ColumnInfo { InternalCode = "FCP", WireName = "c_FCP", Description = "Change from the Close", Format = "N" });
            }

            if (metaData == null || metaData.Columns.FirstOrDefault(x => x.WireName == "c_FCD") == null)
            {
                _additionalColumns.Add(new ColumnInfo { InternalCode = "FCD", WireName = "c_FCD", Description = "Change from the Close", Format = "N" });
            }

            if (metaData == null || metaData.Columns.FirstOrDefault(x => x.InternalCode == _moneyMachineSettings.FilterCode) == null)
            {
                // The filter code is not added a second time when it is already one of the
                // standard columns added above.
                if (_additionalColumns.Find(x => x.InternalCode == _moneyMachineSettings.FilterCode) == null)
                {
                    _additionalColumns.Add(new ColumnInfo
                    {
                        InternalCode = _moneyMachineSettings.FilterCode,
                        WireName = "c_" + _moneyMachineSettings.FilterCode,
                        Description = _moneyMachineSettings.FilterCode,
                        Format = "N"
                    });

                    if (GuiEnvironment.DevelopmentMode)
                    {
                        _journal.Write(_account, _moneyMachineSettings.FilterCode + " is not a column in the config, so it was added.");
                    }
                }
            }

            // The stop columns of the session and of every arm.
            var stopColumns = new List<string> { _moneyMachineSettings.CustomStopFilterCode };
            // A copy of _armed is gone through, so arms being added meanwhile do not break the
            // loop; null arms and null settings give null columns, which are skipped below.
            foreach (var arm in _armed.ToList())
            {
                stopColumns.Add(arm?.Settings?.CustomStopFilterCode);
            }

            foreach (var stopColumn in stopColumns)
            {
                if (string.IsNullOrWhiteSpace(stopColumn)) continue;
                if (metaData != null && metaData.Columns.FirstOrDefault(x => x.InternalCode == stopColumn) != null) continue;
                if (_additionalColumns.Find(x => x.InternalCode == stopColumn) != null) continue;

                _additionalColumns.Add(new ColumnInfo { InternalCode = stopColumn, WireName = "c_" + stopColumn, Description = stopColumn, Format = "N" });
                _journal.Write(_account, stopColumn + " is a stop, and was not a column in the config, so it was added.");
            }
        }

        void TopListRequest.Listener.OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token requestToken)
        {
            // Only the current token is answered; rows still arriving for a request that
            // StartTopList or StopTopList has cancelled are dropped here.
            if (ReferenceEquals(requestToken, _requestToken))
            {
                OnRowData(rows, start, end);
                requestToken.GetRequest().LastUpdate = DateTime.Now;
            }
        }

        private void OnRowData(List<RowData> rows, DateTime? start, DateTime? end)
        {
            try
            {
                // The order matters: the merged rows are stored before the stops are noted and the
                // trades processed, and the data feeds are reset before they are rebuilt for the
                // new rows.
                _mainRows = MergeAddedSymbolPositionRows(rows);
                NoteCustomStops(_mainRows);
                ProcessDataForAutoTrades(null);
                ResetSymbolTopListDataFeeds(false);
                CreateSymbolTopListDataFeeds();
            }
            catch (Exception e)
            {
                TILogger.Error(e.Message, e, "MoneyMachineSessionClass.OnRowData", _account.Broker.Name(), _moneyMachineSettings);

                if (GuiEnvironment.DevelopmentMode)
                {
                    _journal.Write(_account, e.ToString());
                }
            }
        }

        void TopListRequest.Listener.OnMetaData(TopListRequest.Token requestToken)
        {
            // Metadata from a cancelled request is ignored, so it cannot set the sort column or
            // restart the request.
            if (ReferenceEquals(requestToken, _requestToken))
            {
                OnMetaData(requestToken.GetMetaData());
                if (_config != null)
                {
                    requestToken.GetRequest().Collaborate = _config;
                }
            }
        }

        private void OnMetaData(TopListInfo metaData)
        {
            try
            {
                _metaData = metaData;
                if (_metaData == null) return;

                // The sort column is taken from the config's own columns first, then from the
                // added ones; it stays null when neither has the filter code.
                _sortColumnInfo = _metaData.Columns.FirstOrDefault(x => x.InternalCode == _moneyMachineSettings.FilterCode);
                if (_sortColumnInfo == null)
                {
                    _sortColumnInfo = _additionalColumns.Find(x => x.InternalCode == _moneyMachineSettings.FilterCode);
                }

                CreateAdditionalColumns(metaData);

                // Restart the request once with the added columns.
                if (_additionalColumns.Count > 0 && !_additionalColumnsAdded)
                {
                    _additionalColumnsAdded = true;
                    StartTopList();
                }
            }
            catch (Exception e)
            {
                TILogger.Error(e.Message, e, "MoneyMachineSessionClass.OnMetaData", _account.Broker.Name(), _moneyMachineSettings);

                if (GuiEnvironment.DevelopmentMode)
                {
                    _journal.Write(_account, e.ToString());
                }
            }
        }
    }
}
