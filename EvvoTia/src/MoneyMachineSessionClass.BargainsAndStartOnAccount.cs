/*
 * Keeps bargain watches keyed by symbol and starts auto trading on the session's account. A
 * bargain is armed with a target price, a share count and a time window. The Limit Order Matrix
 * can list, move, send or cancel it. A periodic pass either drops each watch or, once the last
 * price reaches the target or send-now is set, turns it into a symbol position. Starting auto
 * trading finds the account, resets per-session state, journals the limits and picks one entry
 * path: price alerts, configured alerts, a race form, manual positions only, or a top list.
 * One-second timers drive manual-position and race processing, and each handler pauses its own
 * timer while it works.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.RealTimeStockRace;
using DalneVia.Clients.MarketData;
using EvvoTia.MoneyMachine;

namespace EvvoTia
{
    public partial class MoneyMachineSessionClass : CyleNia.TIProData.TopListRequest.Listener
    {
        /// <summary>
        /// Builds one matrix mark per watched bargain. Buy or sell is the opposite of the watch's
        /// Short flag. Dollars are shares times target, so 100 shares at 12.50 gives 1250. Both
        /// times are shifted by localToMatrix. The key joins account name and symbol, so the same
        /// symbol under two accounts yields distinct keys.
        /// </summary>
        internal List<BrokeragePlusV2.MatrixMark> TimoBargainMarks(object account, string accountName, TimeSpan localToMatrix)
        {
            var marks = new List<BrokeragePlusV2.MatrixMark>();
            // Enumerates a snapshot, because the watch pass and the cancel call remove entries
            // while this runs.
            foreach (var pair in _timoBargains.ToList())
            {
                var b = pair.Value;
                marks.Add(new BrokeragePlusV2.MatrixMark
                {
                    Key = "timo-bargain:" + accountName + ":" + pair.Key,
                    Kind = BrokeragePlusV2.MatrixMark.MarkKind.Bargain,
                    Symbol = pair.Key,
                    Account = account,
                    AccountName = accountName,
                    IsBuy = !b.Short,
                    Price = (decimal)b.Target,
                    Shares = b.Shares,
                    Dollars = b.Shares * (decimal)b.Target,
                    Placed = b.SetAt + localToMatrix,
                    Until = b.Until + localToMatrix,
                    Strategy = b.Strategy?.RuleName
                });
            }
            return marks;
        }

        // The Limit Order Matrix moved a bargain's working price to its own.
        internal string TimoBargainMove(string symbol, decimal price)
        {
            CalrarelBargainWatch b;
            // A blank symbol, a zero or negative price, or a watch the pass already consumed all
            // give the same reply, and nothing changes.
            if (string.IsNullOrEmpty(symbol) || price <= 0m || !_timoBargains.TryGetValue(symbol, out b))
                return "That bargain is gone.";
            // The matrix sends a decimal price, but the watch stores its target as a double, which
            // TimoDiscount.Hit compares against the last print.
            b.Target = (double)price;
            // Moving the price restarts the window at 300 seconds from now, whatever rest length
            // the bargain was armed with.
            b.Until = DateTime.Now.AddSeconds(300);
            // The "0.00##" format shows two to four decimals, so 12.5 prints as 12.50 and 3.14159
            // as 3.1416.
            _journal.Write(_account, symbol + ": bargain price moved to " + price.ToString("0.00##") + " from the Limit Order Matrix.");
            return "Watching " + symbol + " for " + price.ToString("0.00##") + " - nothing is at the broker until it gets there.";
        }

        // Send the bargain now. The pass checks this flag before price, so
        // the next pass enters it without waiting for the working price.
        internal string TimoBargainSendNow(string symbol)
        {
            CalrarelBargainWatch b;
            if (string.IsNullOrEmpty(symbol) || !_timoBargains.TryGetValue(symbol, out b))
                return "That bargain is gone.";
            // The pass still applies its drop conditions before this flag. A bargain that expired,
            // or whose session paused or is closing, is removed rather than sent.
            b.SendNow = true;
            _journal.Write(_account, symbol + ": bargain sent now from the Limit Order Matrix.");
            return "Sending " + symbol + " now.";
        }

        internal string TimoBargainCancel(string symbol)
        {
            CalrarelBargainWatch b;
            // TryRemove tests and removes in one step, so a watch the pass has just consumed
            // reports as gone instead of being canceled twice.
            if (string.IsNullOrEmpty(symbol) || !_timoBargains.TryRemove(symbol, out b))
                return "That bargain is gone.";
            _journal.Write(_account, symbol + ": bargain canceled from the Limit Order Matrix.");
            return "Canceled - TIGmo stopped watching " + symbol + ".";
        }

        // Arm a bargain for a symbol that may have no open position at all.
        // `sayAtHit` is what the window says when the bargain
        // order is actually entered, not when it is armed.
        private void TimoWatchBargain(MoneyMachineSettingsClass strategy, string symbol, bool isShort,
                                      double last, decimal reachPercent, decimal shares, string sayAtHit,
                                      int restSeconds = 0, string rule = null)
        {
            // The first bargain armed for a symbol wins. While a watch exists, later calls do not
            // replace its target or window. Fewer than one share, a blank symbol or no positive
            // last price arms nothing.
            if (string.IsNullOrEmpty(symbol) || last <= 0 || shares < 1m || _timoBargains.ContainsKey(symbol))
                return;
            _timoBargains[symbol] = new CalrarelBargainWatch
            {
                Short = isShort,
                Target = BrokeragePlusV2.TimoDiscount.Target(isShort, last, reachPercent),
                Shares = shares,
                Strategy = strategy ?? _moneyMachineSettings,
                Until = DateTime.Now.AddSeconds(restSeconds > 0 ? restSeconds : 300),
                SayAtHit = sayAtHit,
                Rule = rule ?? TimoListRule(strategy ?? _moneyMachineSettings, isShort)
            };
            // A failing price feed is swallowed so the watch stays armed. The pass can still fall
            // back to bar closes for its price.
            try { EnsurePriceFeed(symbol, last); } catch (Exception ex) { ex.ToString(); }
            // Short symbols are queued with a leading "-" for TimoDiscountSay. The lock is the
            // same one that method takes when it drains the queue.
            lock (_timoDiscountPass) _timoDiscountPass.Add((isShort ? "-" : "") + symbol);
        }

        // One look at the bargain watches: nothing rests once the session
        // stopped, the session is closing, the window elapsed, or it was
        // paused; when the price reaches the planned price the remembered
        // order is entered and the speech fires exactly once.
        private void TimoBargainWatchPass()
        {
            // With no watches there is nothing to check.
            if (_timoBargains.IsEmpty)
                return;
            // Watches only survive while auto trading runs and the market is open.
            bool startDue = _autoTradingRunning && GuiEnvironment.IsMarketOpenNow();
            // Once 360 minutes have passed since the open, every remaining watch is dropped.
            bool sessionEnded = TimoMinutesSinceOpen() >= 360;
            // Works on a snapshot, since watches are removed during the loop and by the matrix
            // calls.
            foreach (var pair in _timoBargains.ToList())
            {
                string symbol = pair.Key;
                CalrarelBargainWatch b = pair.Value;
                // Any one of these conditions removes the watch without sending anything.
                if (!startDue || sessionEnded || TimoPaused || TimoClosing || _timoGuardOnly || DateTime.Now > b.Until)
                {
                    _timoBargains.TryRemove(symbol, out CalrarelBargainWatch ignored);
                    // Only an expiry while trading is active is journaled and counted as a miss.
                    // Drops caused by stopping, pausing or closing are silent.
                    if (startDue && DateTime.Now > b.Until)
                    {
                        _journal.Write(_account, symbol + " didn't come to my price in time - nothing was ever sent; I'll watch again while it stays strong.");
                        // The first miss for a symbol stores 1, and each later miss adds 1.
                        _timoWatchMissed.AddOrUpdate(symbol, 1, (k, n) => n + 1);
                    }
                    continue;
                }
                // Prefers the top-list service's last price and falls back to the close of the
                // newest bar.
                double? last = GetTopListServiceSymbolLastPrice(symbol);
                if (!last.HasValue || last <= 0)
                {
                    var bars = TimoBarsFor(symbol);
                    if (bars != null && bars.Count > 0) last = bars[bars.Count - 1].C;
                }
                // With no usable price the watch is kept and checked again on the next pass.
                if (!last.HasValue || last <= 0) continue;
                // Only the last print decides - never an intraday low or
                // high.
                if (b.SendNow || EvvoTia.BrokeragePlusV2.TimoDiscount.Hit(b.Short, last.Value, b.Target))
                {
                    // The watch is removed before the checks below. A hit that one of those checks
                    // blocks is discarded, not retried.
                    _timoBargains.TryRemove(symbol, out CalrarelBargainWatch ignored);
                    // Skips a symbol that already has an open session position (matched
                    // case-insensitively), is being entered, is halted, or has entries paused for
                    // loss.
                    if (Enumerable.Any(Enumerable.ToList(_moneyMachineSymbolPositions),
                            x => x != null && x.Open && string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase))
                        || _enteringSymbolPositions.Contains(symbol) || _haltedSymbols.Contains(symbol)
                        || EntriesPausedForLoss(symbol))
                        continue;
                    // A short bargain is dropped when shorting is ruled out for that symbol today.
                    if (b.Short && TimoNoShortToday(symbol)) continue;
                    // The order waits for the committed count.
                    if (CommittedPositionCount >= SessionMaxPositions) continue;
                    // Records that this symbol's entry came from a bargain hit.
                    _timoBargainHit[symbol] = true;
                    TimoKeepEntryFacts(symbol, b.Rule, b.Strategy?.RuleName, last.Value);
                    // The saved speech fires here, once, because the watch is already gone and
                    // cannot hit again.
                    if (!string.IsNullOrEmpty(b.SayAtHit)) _journal.Write(_account, "TIGmo says: " + b.SayAtHit);
                    decimal rest;
                    // Clears the symbol's rest amount and its extended and wide-bid marks before
                    // entering.
                    _timoDiscountRest.TryRemove(symbol, out rest);
                    _timoExtended.Remove(symbol);
                    _timoWideBid.Remove(symbol);
                    // The symbol is marked as entering before the position is created, so the
                    // check above blocks a second entry from another path.
                    _enteringSymbolPositions.Add(symbol);
                    TakeClaim(b.Strategy, symbol);
                    CreateSymbolPosition(symbol, 0, b.Shares, last.Value, false, b.Strategy, b.Short, false);
                }
            }
        }

        /// <summary>
        /// Computes the reach percent from the price and, when the strategy has custom stop filter
        /// code that yields a stop, that stop. Any failure leaves the stop null, and the percent is
        /// computed without it.
        /// </summary>
        private decimal TimoDiscountReach(MoneyMachineSettingsClass strategy, string symbol, double price)
        {
            double? stop = null;
            try
            {
                double stopPrice;
                if (!string.IsNullOrWhiteSpace(strategy?.CustomStopFilterCode)
                    && TryCustomStop(strategy.CustomStopFilterCode, symbol, out stopPrice))
                    stop = stopPrice;
            }
            catch (Exception ex) { ex.ToString(); }
            return BrokeragePlusV2.TimoDiscount.ReachPercent(price, stop);
        }

        /// <summary>
        /// Journals at most one discount line per ten minutes, covering every symbol queued since
        /// the last line.
        /// </summary>
        private void TimoDiscountSay()
        {
            List<string> symbols;
            lock (_timoDiscountPass)
            {
                // If the queue is empty or ten minutes have not yet passed, the queued symbols are
                // kept for a later call.
                if (_timoDiscountPass.Count == 0 || (DateTime.Now - _timoDiscountSaidAt).TotalMinutes < 10)
                    return;
                // The symbols are copied and the queue cleared under the lock, so arms that happen
                // meanwhile land in the next batch.
                symbols = _timoDiscountPass.ToList();
                _timoDiscountPass.Clear();
            }
            // The ten-minute clock restarts even if Line returns null and nothing is written.
            _timoDiscountSaidAt = DateTime.Now;
            string line = BrokeragePlusV2.TimoDiscount.Line(symbols);
            if (line != null) _journal.Write(_account, "TIGmo says: " + line);
        }

        // A session has been clicked and is waiting for its start time.
        internal bool PendingStart
        {
            // True only while the start timer is enabled and trading has not begun.
            get { return _startAutoTradingTimer != null && _startAutoTradingTimer.Enabled && !_autoTradingRunning; }
        }

        internal DateTime? PendingStartAt
        {
            // This is the session settings' start time, or null when there are no settings.
            get { return _moneyMachineSettings?.StartTime; }
        }

        /// <summary>
        /// Disables the start timer and detaches its handler, so a later start must attach it
        /// again.
        /// </summary>
        public void StopAutoTradingTimer()
        {
            _startAutoTradingTimer.Enabled = false;
            _startAutoTradingTimer.Elapsed -= _startAutoTradingTimer_Elapsed;
            // Stopping a session before it has begun abandons the wait.
            if (!_autoTradingRunning)
                TimoForgetLiveStart();

            // Re-enables the race form's launch button when that form still exists.
            if (_realTimeStockRaceForm != null && !_realTimeStockRaceForm.IsDisposed)
                _realTimeStockRaceForm.EnableDisableLaunchMoneyMachineButton(true);
        }

        /// <summary>
        /// Returns "started" once the account is found with a connected broker. Otherwise it
        /// returns "accountnotfound", which includes an account that exists but is disconnected.
        /// </summary>
        private string StartAutoTradingOnAccount(IMoneyMachineRace realTimeStockRaceForm = null)
        {
            string result = "notstarted";
            _account = _accounts.Find(this.SessionAccount);
            if (_account != null && _account.Broker.IsConnected())
            {
                // Subscribes to broker disconnects for the rest of the session.
                _account.Broker.Disconnected += Broker_onDisconnected;
                // Clears positions and per-session announcements left from any earlier run of this
                // session.
                _moneyMachineSymbolPositions.Clear();
                _declineSaid.Clear();
                _saidNoFreeSlot = false;
                _journal.Write(_account, "Money Machine Auto Trading Started.");
                _journal.Write(_account, "Stops at " + StopInWords() + ".");
                // Uses "position" for a limit of 1, otherwise "positions". The unfilled-cancel
                // timeout is added only for limit entries.
                _journal.Write(_account, "Limits: at most " + _moneyMachineSettings.MaxSymbolPositions.ToString()
                    + (1 == _moneyMachineSettings.MaxSymbolPositions ? " position" : " positions")
                    + " at a time, position size " + _moneyMachineSettings.PositionSize.ToString()
                    + " (" + _moneyMachineSettings.PositionSizingMode.ToString() + ")"
                    + ", " + EntryTradeType?.ToString() + " entries"
                    + (TradeType.Limit == EntryTradeType
                        ? ", cancelled unfilled after " + _moneyMachineSettings.EntryLimitActiveSeconds.ToString() + "s" : "")
                    + ".");

                WarnIfEntriesCannotFill();
                CyleNia.Logging.TILogger.Information("Money Machine Auto Trading Started.", "MoneyMachineSessionClass.StartAutoTrading", _account.Broker.Name(), _moneyMachineSettings);
                // The live-start setting is one-shot: it is turned into TimoLiveByChoice and
                // cleared, so it applies to this start only.
                if (_moneyMachineSettings.TimoLiveStart)
                {
                    TimoLiveByChoice = true;
                    _moneyMachineSettings.TimoLiveStart = false;
                }

                if (TimoLiveGuard)
                    TimoSaySavedDayNotApplied();

                // Trading is marked as running before any entry path is chosen. The replay refusal
                // below returns with the session still running.
                _autoTradingRunning = true;
                TimoWatchdogStart();
                _autoTradingStartTime = DateTime.Now;
                result = "started";
                // Reuses a live treemap control and renames it to the account. Otherwise it looks
                // one up, and shows a new treemap if none exists.
                if (_showChart)
                {
                    if (_chromiumTreemapControl != null && !_chromiumTreemapControl.IsDisposed)
                    {
                        _chromiumTreemapControl.AccountName = _account.PrivacyName;
                    }
                    else
                    {
                        _chromiumTreemapControl = _window.GetTreemap(_account.PrivacyName);
                        if (_chromiumTreemapControl == null)
                        {
                            _window.ShowTreemap(_account.PrivacyName);
                            _chromiumTreemapControl = _window.GetTreemap(_account.PrivacyName);
                        }
                    }
                    BringTreemapToFront();
                    _treemapTimer.Enabled = true;
                }

                // The host is brought forward again after the messages window opens.
                BringHostToFront();
                _window.ShowMessages();
                BringHostToFront();
                ((BindingList<MoneyMachineChartPositionData>)GuiEnvironment.MoneyMachineChartPositionDataList).ListChanged += MoneyMachineChartPositionData_ListChanged;
                // Hooks list changes and removals on the shared chart position data.
                GuiEnvironment.MoneyMachineChartPositionDataList.BeforeRemove += MoneyMachineChartPositionData_BeforeRemove;
                CreateZeroSymbolPositionsList();
                // Registers trade-quote and connection-failure callbacks with the market data
                // client.
                MarketDataClient.Instance.AddCallbacks(OnTradeQuote, OnConnectionFailed);
                FixStartAndCutOffDate();

                // The entry path is chosen in a fixed order, and the first match wins: price
                // alerts, configured alerts, race, then manual-only when there is no config, else
                // a top list.
                if (_moneyMachineSettings.UsePriceAlertsForEntry)
                {
                    SetTradeDirection();
                    GuiEnvironment.LimitAlertsMessageManager.MessageProcessed += ProcessPriceAlerts;
                }
                else if (_moneyMachineSettings.UseAlertsForEntry)
                {
                    SetTradeDirection();
                    // An alert source that already exists is reused. One is built from the config
                    // only when none is set.
                    if (AlertSource == null)
                        AlertSource = new ConfigAlertSource(_connectionMaster, _moneyMachineSettings.Config);
                    // Head alert set first, anything armed alongside it
                    // behind an alias, then the session walks the choice
                    // before anything arms: a set that refuses names
                    // itself instead of arming and then refusing every
                    // add quietly.
                    _armed.Clear();
                    // The head strategy is always at index 0, ahead of every extra armed strategy.
                    _armed.Add(new ArmedStrategy(_moneyMachineSettings, AlertSource));
                    NameArm(_armed[0]);
                    var topLists = new List<MoneyMachineSettingsClass>();
                    // A null AlsoArmed list counts as empty, and null entries in it are skipped.
                    foreach (var alertClass in (AlsoArmed ?? new List<MoneyMachineSettingsClass>()))
                    {
                        if (alertClass == null)
                            continue;
                        string refusal;
                        // A refused strategy is journaled with its reason and armed no further.
                        // Top lists are set aside to be armed after the alert sources start.
                        if (ArmRefused(alertClass, out refusal))
                            _journal.Write(_account, "Not armed: " + StrategyName(alertClass) + " " + refusal + ".");
                        else if (IsTopList(alertClass))
                            topLists.Add(alertClass);
                        else
                        {
                            var armed = new ArmedStrategy(alertClass, new ConfigAlertSource(_connectionMaster, alertClass.Config));
                            _armed.Add(armed);
                            NameArm(armed);
                        }
                    }

                    // Each source gets a callback bound to its own armed strategy, so the rows it
                    // delivers are processed under that strategy. Names are shown only when more
                    // than one is armed.
                    foreach (var armed in _armed)
                    {
                        _journal.Write(_account, "Alerts from " + armed.Source.Description
                            + (_armed.Count > 1 ? " as " + armed.Name : "")
                            + (armed.Source is WindowAlertSource ? " - the window's own stream." : " - built from its configuration."));
                        armed.Source.Start(rows => ProcessAlertRows(armed, rows));
                        // A strategy past its entry cut-off is still started, but the journal
                        // warns that it will not enter.
                        if (PastCutoff(armed.Settings))
                            _journal.Write(_account, WhoIsPast(armed) + " will not enter anything: its cut-off of "
                                + armed.Settings.EntryCutoffTime.Value.ToString("HH:mm") + " has passed.");
                    }
                    // Top lists armed beside it follow their list.
                    foreach (var topList in topLists)
                        ArmTopList(new ArmedStrategy(topList, null));
                }
                else if (_moneyMachineSettings.UseRaceForEntry)
                {
                    SetTradeDirection();
                    // A race form that is already attached is reused without starting its race.
                    if (CheckForAttachedRaceForm())
                    {
                        AskRaceForStopColumn();
                        AssignCheckRacePosition();
                        StartProcessRaceDataTimer();
                    }
                    else if (realTimeStockRaceForm != null)
                    {
                        // A race replaying a finished day feeds prices from
                        // that day into a session that trades now. Orders
                        // would enter at numbers from before the open.
                        if (realTimeStockRaceForm.Replaying)
                        {
                            // The journal explains the refusal, and the race form is left
                            // unattached.
                            _journal.Write(_account, realTimeStockRaceForm.Text
                                + " is replaying a day that has already happened. A session reading it"
                                + " would place live orders against old prices, so it has not been"
                                + " attached. Stop the replay, start the race live, and start the"
                                + " session again.");
                            // Nothing is attached in this case. The session stays running
                            // without a race, as when no race form can be found.
                            return result;
                        }
                        // Marks the given race form as attachable and attached to this session
                        // before reading its stop column.
                        _realTimeStockRaceForm = realTimeStockRaceForm;
                        _realTimeStockRaceForm.CanAttachToMoneyMachine = true;
                        _realTimeStockRaceForm.AttachedToMoneyMachine = true;
                        AskRaceForStopColumn();
                        _journal.Write(_account, "Attached to " + _realTimeStockRaceForm.Text + " Race form.");
                        // Starts the race if it is not running yet, so race data begins to flow.
                        if (!_realTimeStockRaceForm.RaceRunning)
                        {
                            _realTimeStockRaceForm.StartStopRaceClick();
                        }
                        AssignCheckRacePosition();
                        StartProcessRaceDataTimer();
                    }
                    else if (AttachToRaceForm(false))
                    {
                        if (!_realTimeStockRaceForm.RaceRunning)
                        {
                            _realTimeStockRaceForm.StartStopRaceClick();
                        }
                        AssignCheckRacePosition();
                        StartProcessRaceDataTimer();
                    }
                    else
                    {
                        //In this case we couldn't find a Race form to attach.
                        _journal.Write(_account, "Unable to find a Race form to attach.");
                        // When the race cloud link opens, a timer tries every second to attach to
                        // a form. The timer's SynchronizingObject runs each tick on the GUI
                        // threading control.
                        if (OpenRaceCloudLink())
                        {
                            _attachToRaceTimer = new System.Timers.Timer(1000);
                            _attachToRaceTimer.SynchronizingObject = CyleNia.TIProGUI.GuiEnvironment.ThreadingControl;
                            _attachToRaceTimer.Elapsed += _attachToRaceTimer_Elapsed; ;
                            _attachToRaceTimer.AutoReset = true;
                            _attachToRaceTimer.Enabled = true;
                        }

                    }

                }
                else if (string.IsNullOrEmpty(_moneyMachineSettings.Config))
                {
                    // With no config, only manually added positions are processed, and only when
                    // auto-add is on.
                    if (_moneyMachineSettings.AutoAddManualPositions)
                    {
                        //This session is only going to process the manual entries.
                        CreateAdditionalColumns(null);
                        if (_sortColumnInfo == null)
                        {
                            // The sort column is looked up by the filter code only when none is
                            // set yet.
                            _sortColumnInfo = _additionalColumns.Find(x => x.InternalCode == _moneyMachineSettings.FilterCode);
                        }
                        StartProcessManualPositionsTimer();
                    }
                }
                else
                {
                    // The top-list path can start the pacing pickup timer.
                    StartTopList();                 // The usual path for a config based top list.
                    if (_moneyMachineSettings?.TimoPacing ?? false) StartTimoPickupTimer();
                    _armed.Clear();
                    // Only top lists can be armed beside a top-list session. Any other strategy is
                    // journaled as not armed, with the default reason when there is no specific
                    // refusal.
                    foreach (var alertClass in (AlsoArmed ?? new List<MoneyMachineSettingsClass>()))
                    {
                        if (alertClass == null)
                            continue;
                        string refused = null;
                        if (!IsTopList(alertClass) || ArmRefused(alertClass, out refused))
                            _journal.Write(_account, "Not armed: " + StrategyName(alertClass) + " " + (refused ?? "is not a top list, and this session follows one") + ".");
                        else
                            ArmTopList(new ArmedStrategy(alertClass, null));
                    }
                }
            }
            else
            {
                result = "accountnotfound";
            }

            return result;
        }

        #region Private Methods
        /// <summary>
        /// Stops any earlier pickup timer first, so only one runs. The new one processes
        /// non-managed positions every three seconds and swallows their exceptions.
        /// </summary>
        private void StartTimoPickupTimer()
        {
            StopTimoPickupTimer();
            _timoPickupTimer = new System.Timers.Timer(3000) { AutoReset = true };
            _timoPickupTimer.Elapsed += (s, e) => { try { ProcessNonManagedPositions(); } catch (Exception ex) { ex.ToString(); } };
            _timoPickupTimer.Enabled = true;
        }

        private void StopTimoPickupTimer()
        {
            // The field is cleared before the old timer is disabled and disposed.
            var t = _timoPickupTimer;
            _timoPickupTimer = null;
            if (t == null) return;
            t.Enabled = false;
            t.Dispose();
        }


        /// <summary>
        /// Checks manual positions once a second.
        /// </summary>
        private void StartProcessManualPositionsTimer()
        {
            _processManualPositionsTimer = new System.Timers.Timer(1000);
            _processManualPositionsTimer.Elapsed += _processManualPositionsTimer_Elapsed;
            _processManualPositionsTimer.AutoReset = true;
            _processManualPositionsTimer.Enabled = true;
        }

        private void _processManualPositionsTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is paused while the positions are processed, so ticks cannot overlap.
            _processManualPositionsTimer.Enabled = false;
            ProcessNonManagedPositions();
            _processManualPositionsTimer.Enabled = true;

        }
        /// <summary>
        /// Disables the timer and detaches its handler.
        /// </summary>
        private void StopProcessManualPositionsTimer()
        {
            _processManualPositionsTimer.Enabled = false;
            _processManualPositionsTimer.Elapsed -= _processManualPositionsTimer_Elapsed;
        }

        /// <summary>
        /// Processes race data once a second.
        /// </summary>
        private void StartProcessRaceDataTimer()
        {
            _processRaceDataTimer = new System.Timers.Timer(1000);
            _processRaceDataTimer.Elapsed += _processRaceDataTimer_Elapsed;
            _processRaceDataTimer.AutoReset = true;
            _processRaceDataTimer.Enabled = true;
        }

        private void _processRaceDataTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // As with the manual timer, the race timer is paused during processing so ticks do not
            // overlap.
            _processRaceDataTimer.Enabled = false;
            ProcessRaceData(null);
            _processRaceDataTimer.Enabled = true;
        }

        /// <summary>
        /// Disables the timer and detaches its handler.
        /// </summary>
        private void StopProcessRaceDataTimer()
        {
            _processRaceDataTimer.Enabled = false;
            _processRaceDataTimer.Elapsed -= _processRaceDataTimer_Elapsed;
        }


        /// <summary>
        /// Gives the race form a check that is true for a symbol only when it has an open session
        /// position and a broker position with nonzero shares. The race-entry and attachment
        /// conditions are checked again on every call.
        /// </summary>
        private void AssignCheckRacePosition()
        {
            Func<string, bool> CheckRacePositionFunction = symbol =>
            {
                bool result = false;
                if (_moneyMachineSettings.UseRaceForEntry &&
                    CheckForAttachedRaceForm() &&
                    _moneyMachineSymbolPositions.Find(x => x != null && x.Symbol == symbol && x.Open) != null)
                {
                    Position position = GetPosition(symbol, SessionUserAccountId, SessionBrokerInternalCode);
                    result = position != null && position.Shares != 0;
                }

                return result;
            };
            if (_moneyMachineSettings.UseRaceForEntry && CheckForAttachedRaceForm())
                _realTimeStockRaceForm.CheckRacePositionFunction = CheckRacePositionFunction;
        }

        /// <summary>
        /// Keeps retrying every second until a race form attaches. Once one does, the race position
        /// check and the data timer are set up and the timer stays off.
        /// </summary>
        private void _attachToRaceTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _attachToRaceTimer.Enabled = false;
            if (AttachToRaceForm(true))
            {
                AssignCheckRacePosition();
                StartProcessRaceDataTimer();
            }
            else
                _attachToRaceTimer.Enabled = true;
        }
        #endregion

    }
}
