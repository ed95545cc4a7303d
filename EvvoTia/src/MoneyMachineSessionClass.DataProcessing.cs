/*
 * Runs the automated trading pass for a session and its entry paths. ProcessDataForAutoTrades is
 * the periodic driver: behind a single-entry flag it runs housekeeping passes and syncs each
 * tracked position with the broker's share count. It then picks an entry source from the strategy
 * settings and walks the open positions through the exit checks for the configured exit style.
 * ProcessPriceAlerts, ProcessAlertRows and ProcessRaceData share one entry gate: room under
 * SessionMaxPositions, no position for the symbol under the same strategy name, re-entry rules
 * passed, a size above zero, no open order, not already entering, not halted and not backed off. A
 * symbol that passes is put in _enteringSymbolPositions before an asynchronous halt lookup, whose
 * callback either removes it again or calls EnterAfterHaltCheck.
 */
namespace EvvoTia
{
    using MoneyMachine;
    using MoneyMachine.Ports;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Xml;
    using DalneVia.Clients.MarketData;
    using CyleNia.Logging;
    using CyleNia.MiscSupport;
    using CyleNia.TIProData;
    using CyleNia.TIProGUI;
    using static CyleNia.TIProGUI.Charts;
    using EvvoTia.BrokeragePlusV2;

    public partial class MoneyMachineSessionClass : TopListRequest.Listener
    {
        /// <summary>
        /// Race form titles already reported as replaying. HashSet.Add returns true only for a new
        /// title, so the replay note is written once per title. The set is cleared as soon as a
        /// pass finds the form live again, so a later replay is reported anew.
        /// </summary>
        private readonly HashSet<string> _replayNoted = new HashSet<string>();

        /// <summary>
        /// Passing no strategy falls back to the session's own settings. That strategy decides the
        /// cutoff, the entry source and the exit style for this pass. Armed top lists use their own
        /// settings further down.
        /// </summary>
        public void ProcessDataForAutoTrades(MoneyMachineSettingsClass strategy = null)
        {
            strategy = strategy ?? _moneyMachineSettings;

            try
            {
                // Runs before the running check, so the exit-time check happens even while auto
                // trading is stopped.
                CheckForSymbolPositionsExitTime();

                if (_autoTradingRunning == false) return;

                // With no primary sort column and no armed top lists, the pass returns before
                // taking the processing flag. None of the housekeeping, sync or exit steps below
                // run in that case.
                if (_sortColumnInfo == null && TopListArmCount == 0)
                {
                    // Nothing is watching a top list, so there is no data to process
                    return;
                }

                // Only one pass runs at a time. A call that arrives while _processingData is 1
                // sees CompareExchange return 1 and skips all the work, without waiting or
                // queueing. The finally block puts the flag back to 0 even when a step throws, so
                // a failure does not block later passes.
                if (Interlocked.CompareExchange(ref _processingData, 1, 0) == 0)
                {
                    try
                    {

                        // These passes run in this fixed order on every pass, before positions are
                        // synced. The positions they leave behind are what the loop below reads.
                        CheckDailyLoss();
                        CheckTimoGuardDone();
                        CancelStaleEntries();
                        FollowSmartEntries();
                        PlacePendingReversals();
                        ReleaseOrphanedEntries();
                        SweepOutageExits();
                        RecoverAbandonedExits();

                        TimoBrokerAuditPass();
                        // Cutoff times are compared in the local time zone. A null EntryCutoffTime
                        // means there is no cutoff, so non-managed positions are processed on
                        // every pass.
                        if (strategy.EntryCutoffTime == null || GuiEnvironment.GetNowInLocalTimeZone() <= strategy.EntryCutoffTime)
                        {
                            ProcessNonManagedPositions();
                        }

                        // Brings each tracked position up to date with the broker's position for
                        // the same symbol, account and broker code. A symbol the broker has no
                        // position object for is left unchanged.
                        foreach (var moneyMachineSymbolPosition in _moneyMachineSymbolPositions)
                        {
                            if (moneyMachineSymbolPosition == null) continue;

                            var position = GetPosition(moneyMachineSymbolPosition.Symbol, SessionUserAccountId, SessionBrokerInternalCode);
                            if (position == null)
                            {
                                continue;
                            }

                            // A symbol stays in _zeroSymbolPositions until the broker reports a
                            // nonzero share count for it. It is then removed and synced on this
                            // same pass.
                            if (position.Shares != 0 && _zeroSymbolPositions.Contains(moneyMachineSymbolPosition.Symbol))
                            {
                                _zeroSymbolPositions.Remove(moneyMachineSymbolPosition.Symbol);
                            }

                            var zeroPosition = !moneyMachineSymbolPosition.Open && 0 == position.Shares;
                            // A Timo entry that has not filled yet still reads 0 shares at the broker.
                            var timoEntryAwaitingFill =
                                IsTimoSession &&
                                moneyMachineSymbolPosition.Open &&
                                !moneyMachineSymbolPosition.EntryPriceUpdated &&
                                0 == position.Shares;
                            // Any one of three cases skips the sync for this position: the symbol
                            // is still listed as zero, the position is closed locally and flat at
                            // the broker, or a Timo entry has not filled yet. Skipping keeps a 0
                            // read from the broker from turning into a manual exit.
                            var underlyingSymbolHasZeroPosition = _zeroSymbolPositions.Contains(moneyMachineSymbolPosition.Symbol) || zeroPosition || timoEntryAwaitingFill;

                            if (!underlyingSymbolHasZeroPosition)
                            {
                                // Timo may confirm an entry fill, update the app's local position,
                                // then have the separate position query momentarily return 0.
                                // That must not overwrite the local share count and side.
                                var timoTargetPendingZero =
                                    IsTimoSession &&
                                    0 == position.Shares &&
                                    moneyMachineSymbolPosition.Open &&
                                    moneyMachineSymbolPosition.EntryPriceUpdated;
                                // For a Thirds lane position, a broker holding more shares than
                                // the local count, at a known average cost, means extra shares
                                // were added. The entry price and size are rebuilt from the
                                // broker. Example: local 100 shares, broker 150 at 10.25 average
                                // gives EntryPrice 10.25 and EntryShares 150 before TimoThirdsKeep
                                // runs.
                                if (!timoTargetPendingZero && moneyMachineSymbolPosition.TimoLane == BrokeragePlusV2.TimoPullback.Lane.Thirds &&
                                    moneyMachineSymbolPosition.Open && moneyMachineSymbolPosition.EntryPriceUpdated &&
                                    Math.Abs(position.Shares) > Math.Abs(moneyMachineSymbolPosition.Shares) && position.AverageCost > 0)
                                {
                                    moneyMachineSymbolPosition.EntryPrice = (double)position.AverageCost;
                                    moneyMachineSymbolPosition.EntryShares = Math.Abs(position.Shares);
                                    TimoThirdsKeep(moneyMachineSymbolPosition);
                                }
                                // The local share count takes the broker's value, except in the
                                // Timo pending-zero case. There the local count and side stay as
                                // they were.
                                if (!timoTargetPendingZero) moneyMachineSymbolPosition.Shares = position.Shares;
                                // Side and open state are only taken from the broker once the
                                // entry price is confirmed. A position still waiting on its entry
                                // keeps its open state.
                                if (moneyMachineSymbolPosition.Open && moneyMachineSymbolPosition.EntryPriceUpdated)
                                {
                                    // The sign of the share count gives the side: -200 shares sets
                                    // ShortPosition, 200 clears it.
                                    if (!timoTargetPendingZero) moneyMachineSymbolPosition.ShortPosition = moneyMachineSymbolPosition.Shares < 0;
                                    if (!timoTargetPendingZero) moneyMachineSymbolPosition.Open = 0 != position.Shares;
                                    // A confirmed open position that the broker now shows flat
                                    // counts as a manual exit. In the Timo pending-zero case Open
                                    // stays true, so ManualExit stays false.
                                    moneyMachineSymbolPosition.ManualExit = !moneyMachineSymbolPosition.Open;

                                    if (moneyMachineSymbolPosition.ManualExit)
                                    {
                                        // On a manual exit, any exit prompts for the symbol are
                                        // closed and the exit is journaled. A trade-wave position
                                        // is also removed from the list of trade-wave entries in
                                        // progress.
                                        _host.CloseExitPrompts(moneyMachineSymbolPosition.Symbol);
                                        _journal.Write(_account, moneyMachineSymbolPosition.Symbol + " manually exited.");
                                        if (moneyMachineSymbolPosition.UseTradeWave)
                                        {
                                            _enteringTradeWavePositions.RemoveAll(x => x != null && x.Symbol == moneyMachineSymbolPosition.Symbol);
                                        }
                                    }

                                    // When the position was closed outside this app's own rules
                                    // and no exit was recorded yet, record the last price and time
                                    // as its exit.
                                    if (moneyMachineSymbolPosition.ManualExit && moneyMachineSymbolPosition.ExitTime == null)
                                    {
                                        // ExitTime is set only while it is still null, so later
                                        // passes keep the first recorded exit. Unlike the cutoff
                                        // checks, this time is taken in the market time zone.
                                        moneyMachineSymbolPosition.ExitPrice = (double?)position.Last;
                                        moneyMachineSymbolPosition.ExitTime = GuiEnvironment.GetNowInMarketTimeZone();
                                    }
                                    else if (!moneyMachineSymbolPosition.ManualExit)
                                    {
                                        // While the broker still shows shares, any exit price and
                                        // time left on the position are cleared.
                                        moneyMachineSymbolPosition.ExitPrice = null;
                                        moneyMachineSymbolPosition.ExitTime = null;
                                    }

                                }
                            }
                        }

                        // Entry runs only up to the cutoff. Price alerts take precedence. A
                        // strategy that enters from alerts does nothing here, because its alerts
                        // are handled by ProcessAlertRows as they arrive. Otherwise the strategy
                        // enters from race data or from the primary top list.
                        if (strategy.EntryCutoffTime == null || GuiEnvironment.GetNowInLocalTimeZone() <= strategy.EntryCutoffTime)
                        {
                            if (strategy.UsePriceAlertsForEntry)
                            {
                                ProcessPriceAlerts("", null);
                            }
                            else if (!strategy.UseAlertsForEntry)
                            {
                                if (strategy.UseRaceForEntry)
                                {
                                    ProcessRaceData(strategy);
                                }
                                else
                                {
                                    // The primary top list is entered only once both its rows and
                                    // its sort column have been received.
                                    if (_mainRows != null && null != _sortColumnInfo)
                                    {
                                        EnterFromTopList(strategy, _mainRows, _sortColumnInfo, _config, PrimaryArm);
                                    }
                                }
                            }
                        }

                        // One pass for every replaceable list a strategy span was
                        // stacked onto.
                        foreach (var arm in TopListArmsNow())
                        {
                            // Each armed top list is entered under its own settings and cut-off.
                            // An arm with no armed strategy, or one past its own cut-off, is
                            // skipped. Other arms are still entered.
                            if (arm?.Armed == null || PastCutoff(arm.Armed.Settings)) continue;

                            EnterFromTopList(arm.Armed.Settings, arm.Rows, arm.SortColumn, arm.Config, arm.Armed);
                        }

                        // Exit handling depends on the session strategy. FindAll builds a new list
                        // each time, so each stage works on the positions still marked open after
                        // the stage before it. A position closed by a trade-wave exit does not
                        // also get a protective-stop check.
                        if (strategy.UseTradeWave)
                        {
                            // Stale exiting positions are cleared with forceAll set to true before
                            // the trade-wave exits, and with it false again after them.
                            ClearStaleExitingPositions(forceAll: true);

                            var positions = _moneyMachineSymbolPositions.FindAll(x => x != null && x.Open);
                            _journal.Write(_account, string.Format("Processing {0} Open Positions for {1} stops.", positions.Count, GlobalDataSettings.TradeWaveLabel));
                            foreach (var moneyMachineSymbolPosition in positions)
                            {
                                ProcessTradeWaveExit(moneyMachineSymbolPosition.Symbol);
                            }

                            ClearStaleExitingPositions(forceAll: false);

                            positions = _moneyMachineSymbolPositions.FindAll(x => x != null && x.Open);
                            foreach (var moneyMachineSymbolPosition in positions)
                            {
                                ProcessProtectiveStop(moneyMachineSymbolPosition.Symbol);
                            }
                        }
                        else
                        {
                            // Race exits are used only when the strategy both enters and exits by
                            // race and the race form is still attached. Otherwise the profit-take,
                            // stop and time-based exits below run.
                            if (strategy.UseRaceForEntry && strategy.UseRaceForExit && CheckForAttachedRaceForm())
                            {
                                var positions = _moneyMachineSymbolPositions.FindAll(x => x != null && x.Open);
                                _journal.Write(_account, string.Format("Processing {0} Open Positions for Race Exits.", positions.Count));
                                foreach (var moneyMachineSymbolPosition in positions)
                                {
                                    ProcessRaceExit(moneyMachineSymbolPosition.Symbol);
                                }
                            }
                            else
                            {
                                var positions = _moneyMachineSymbolPositions.FindAll(x => x != null && x.Open);

                                foreach (var moneyMachineSymbolPosition in positions)
                                {
                                    ProcessProfitTakes(moneyMachineSymbolPosition.Symbol);
                                }

                                positions = _moneyMachineSymbolPositions.FindAll(x => x != null && x.Open);

                                _journal.Write(_account, string.Format("Processing {0} Open Positions for Protective stops.", positions.Count()));
                                foreach (var moneyMachineSymbolPosition in positions)
                                {
                                    ProcessProtectiveStop(moneyMachineSymbolPosition.Symbol);
                                }

                                positions = _moneyMachineSymbolPositions.FindAll(x => x != null && x.Open);
                                _journal.Write(_account, string.Format("Processing {0} Open Positions for Trailing stops.", positions.Count()));

                                foreach (var moneyMachineSymbolPosition in positions)
                                {
                                    ProcessTrailingStop(moneyMachineSymbolPosition.Symbol);
                                }

                                // Timo passes run after the standard stops. An exception from the
                                // exit-state pass is caught here, so the time-decay and tested
                                // exits below still run.
                                TimoOpportunityPass();

                                try { TimoExitStatePass(); } catch (Exception ex) { ex.ToString(); }

                                // Time-decay exits need a minute limit above zero and at least one
                                // required gain, either in percent or in dollars, above zero.
                                if (strategy.TimeDecayExitAfterMinutes > 0)
                                {
                                    if (strategy.TimeDecayExitRequiredGainPercent > 0 || strategy.TimeDecayExitRequiredGainDollars > 0)
                                    {
                                        positions = _moneyMachineSymbolPositions.FindAll(x => x != null && x.Open);
                                        _journal.Write(_account, string.Format("Processing {0} Open Positions for Time Decay exits.", positions.Count()));

                                        if (strategy.TimeDecayExitPromptTimeoutSeconds > 0)
                                        {
                                            // With a prompt timeout set, at most one time-decay
                                            // prompt is shown every 10 seconds. Each position is
                                            // first checked with false, which returns its percent
                                            // gain or loss. Only the worst performer then gets the
                                            // call with true. Example: A at -2.5% and B at 1.0%
                                            // gives A.
                                            if (_lastTimeDecayExitPromptShown == null || (DateTime.Now - _lastTimeDecayExitPromptShown.Value).TotalSeconds >= 10)
                                            {
                                                var symbolPostionProfitLossList = new List<SymbolPostionProfitLoss>();
                                                foreach (var moneyMachineSymbolPosition in positions)
                                                {
                                                    var percentGainLoss = ProcessTimeDecayExit(moneyMachineSymbolPosition.Symbol, false);
                                                    if (percentGainLoss != null)
                                                    {
                                                        symbolPostionProfitLossList.Add(new SymbolPostionProfitLoss() { Symbol = moneyMachineSymbolPosition.Symbol, PercentGainLoss = percentGainLoss.Value });
                                                    }
                                                }

                                                if (symbolPostionProfitLossList.Count > 0)
                                                {
                                                    // The 10-second timer restarts only when a prompt is
                                                    // actually shown. If no position qualifies, the next
                                                    // pass checks again.
                                                    _lastTimeDecayExitPromptShown = DateTime.Now;
                                                    symbolPostionProfitLossList = symbolPostionProfitLossList.OrderBy(x => x.PercentGainLoss).ToList();
                                                    var selectedSymbol = symbolPostionProfitLossList[0].Symbol;
                                                    ProcessTimeDecayExit(selectedSymbol, true);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With no prompt timeout, every open position is
                                            // checked with true on each pass.
                                            foreach (var moneyMachineSymbolPosition in positions)
                                            {
                                                ProcessTimeDecayExit(moneyMachineSymbolPosition.Symbol, true);
                                            }
                                        }
                                    }
                                }

                                // Tested exits apply only to positions with at least one tested
                                // setting above zero: minutes held, minutes before close, or gain
                                // percent.
                                positions = _moneyMachineSymbolPositions.FindAll(x => x != null && x.Open && (x.TestedExitAfterMinutes > 0 || x.TestedExitMinutesBeforeClose > 0 || x.TestedExitAtGainPercent > 0));
                                foreach (var moneyMachineSymbolPosition in positions)
                                {
                                    ProcessTestedExit(moneyMachineSymbolPosition);
                                }

                            }
                        }

                        // Chart data, published stop prices and the last Timo passes run after all
                        // entries and exits in this pass, while the processing flag is still held.
                        UpdateChartPositionData();
                        PublishStopLossPrices();

                        TimoCloseBackstop();
                        TimoGuardPass();
                    }
                    finally
                    {
                        Interlocked.Exchange(ref _processingData, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged with the session's settings, not the strategy passed in. The
                // full exception text goes to the journal only in development mode.
                TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.ProcessDataForAutoTrades", _account.Broker.Name(), _moneyMachineSettings);
                if (GuiEnvironment.DevelopmentMode)
                {
                    _journal.Write(_account, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Enters from triggered price alerts under the session's own settings. It returns early
        /// when auto trading is stopped or the cut-off has passed.
        /// </summary>
        private void ProcessPriceAlerts(string type, XmlNode message)
        {
            try
            {
                CheckForSymbolPositionsExitTime();

                if (_autoTradingRunning == false) return;

                if (_moneyMachineSettings.EntryCutoffTime != null && GuiEnvironment.GetNowInLocalTimeZone() > _moneyMachineSettings.EntryCutoffTime)
                {
                    return;
                }

                ProcessNonManagedPositions();

                // Alerts are copied into a list and ordered by trigger time, oldest first. When
                // room runs out, the earliest triggers get the free slots.
                var items = GuiEnvironment.LimitAlerts.ToList().OrderBy(x => x.Triggered).ToList();


                // Shared across all alerts in this call. SkipThisExistingPosition receives it by
                // reference and may change it from one alert to the next.
                int idx = 0;


                foreach (var limitAlert in items)
                {

                    if (limitAlert.Status == "TRIGGERED")
                    {
                        // The alert has to target this session. ONLY_SHORT matches a session that
                        // creates short positions, ONLY_LONG matches one that does not, and any
                        // other value has to equal this strategy's rule name.
                        if ((limitAlert.MoneyMachineStrategy == "ONLY_SHORT" && _createShortPositions == true) ||
                            (limitAlert.MoneyMachineStrategy == "ONLY_LONG" && _createShortPositions == false) ||
                            (limitAlert.MoneyMachineStrategy == _moneyMachineSettings.RuleName))
                        {
                            // Only alerts with a price and a trigger time qualify, triggered no
                            // earlier than auto trading started. The alert also must not already
                            // be recorded as used for these same settings.
                            if (limitAlert.CurrentPrice != null && limitAlert.Triggered != null && _autoTradingStartTime != null && limitAlert.Triggered >= _autoTradingStartTime &&
                                _alertsUsedForMoneyMachinePositions.Find(x => x != null && x.LimitAlert == limitAlert && x.Position == _moneyMachineSettings) == null)
                            {
                                var moneyMachineSymbolPosition = _moneyMachineSymbolPositions.Find(x => x != null && x.Symbol == limitAlert.Symbol && x.StrategyName == ArmName(_moneyMachineSettings));
                                if (_moneyMachineSettings.UsePriceAlertsForEntry
                               && CommittedPositionCount < SessionMaxPositions && moneyMachineSymbolPosition == null
                               && !SkipThisExistingPosition(limitAlert.Symbol, ref idx))
                                {
                                    var allowReEntryExceedingMax = false;
                                    // allowReEntryExceedingMax is set through ref by
                                    // AllowPositionReEntry. It lets this symbol be entered even
                                    // when the session has no free slot.
                                    var allowPositionReEntry = AllowPositionReEntry(limitAlert.Symbol, (double)limitAlert.CurrentPrice.Value, ref allowReEntryExceedingMax, null);
                                    if ((_moneyMachineSettings.UsePriceAlertsForEntry && CommittedPositionCount < SessionMaxPositions) || allowReEntryExceedingMax)
                                    {
                                        // The share count is sized from the alert's current price.
                                        // A size of 0 or less stops the entry.
                                        var shares = EntryShares(_moneyMachineSettings, (decimal)limitAlert.CurrentPrice.Value, limitAlert.Symbol);
                                        if (shares > 0 && allowPositionReEntry && !HasOpenOrder(limitAlert.Symbol, SessionUserAccountId, SessionBrokerInternalCode, shares, EntryTradeType)
                                            && !_enteringSymbolPositions.Contains(limitAlert.Symbol) && !_haltedSymbols.Contains(limitAlert.Symbol)
                                            && !EntryBackedOff(limitAlert.Symbol))
                                        {
                                            // The symbol is marked as entering before the
                                            // asynchronous halt lookup. An alert for it that
                                            // arrives before the lookup returns then fails the
                                            // _enteringSymbolPositions check.
                                            _enteringSymbolPositions.Add(limitAlert.Symbol);
                                            MarketDataClient.Instance.GetHaltsResumes(limitAlert.Symbol, true, haltsResumes =>
                                                {
                                                    if (haltsResumes != null)
                                                    {
                                                        // The halted list is rebuilt from the reply. It
                                                        // holds only entries for this symbol whose type is
                                                        // Halted, and the test just below reads that list.
                                                        _haltedSymbols = haltsResumes
                                                            .Where(x => x.Symbol == limitAlert.Symbol && x.Type == "Halted")
                                                            .Select(x => x.Symbol)
                                                            .ToList();
                                                    }

                                                    if (_haltedSymbols.Contains(limitAlert.Symbol))
                                                    {
                                                        _enteringSymbolPositions.RemoveAll(x => x != null && x.Equals(limitAlert.Symbol));
                                                    }
                                                    else
                                                    {
                                                        // Price-alert entries carry rank 0 and the source
                                                        // label "Price Alert".
                                                        EnterAfterHaltCheck(limitAlert.Symbol, 0, shares, (double)limitAlert.CurrentPrice.Value, _moneyMachineSettings, allowReEntryExceedingMax, "Price Alert");
                                                    }
                                                });
                                        }
                                        else if (_haltedSymbols.Contains(limitAlert.Symbol))
                                        {
                                            // When the gate fails on a halted symbol, any entering
                                            // mark left for it is removed.
                                            _enteringSymbolPositions.RemoveAll(x => x != null && x.Equals(limitAlert.Symbol));
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.ProcessPriceAlerts", _account.Broker.Name(), _moneyMachineSettings);
                if (GuiEnvironment.DevelopmentMode)
                {
                    _journal.Write(_account, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Alert rows from one armed Alerts window. Each row is checked against the
        /// strategy's entry rules, and every alert that is not entered says why.
        /// </summary>
        private void ProcessAlertRows(ArmedStrategy armed, List<RowData> rows)
        {
            // Each armed Alerts window brings its own settings. All cut-off, start and sizing
            // checks below use them.
            var strategy = armed.Settings;

            try
            {
                CheckForSymbolPositionsExitTime();

                // The cut-off note is written only when Add reports the key as new, so it appears
                // once per CutoffKey, not once per alert batch.
                if (_autoTradingRunning && PastCutoff(strategy) && _cutoffNoted.Add(CutoffKey(armed)))
                {
                    _journal.Write(_account, WhoIsPast(armed) + " is past its cut-off of " +
                                             strategy.EntryCutoffTime.Value.ToString("HH:mm") +
                                             " - alerts are arriving and being ignored. Clear or move Stop entering at to take them.");
                }

                if (_autoTradingRunning == false) return;

                if (strategy.EntryCutoffTime != null && GuiEnvironment.GetNowInLocalTimeZone() > strategy.EntryCutoffTime)
                {
                    return;
                }

                // Alerts that arrive before the strategy's entry start are dropped without any
                // note.
                if (BeforeEntryStart(strategy))
                {
                    return;
                }

                ProcessNonManagedPositions();
                // Custom stops are noted from the rows before any entry is attempted.
                NoteCustomStops(rows);

                var idx = 0;

                foreach (var row in rows)
                {
                    var alertSymbol = CommonAlertFields.GetSymbol(row);
                    var alertPrice = CommonAlertFields.GetPrice(row);

                    _journal.Write(_account, string.Format("Alert {0} received for {1} at {2}",
                        CommonAlertFields.GetAlertType(row), alertSymbol, alertPrice));

                    // Two armed strategies watching the same symbol do not both spend
                    // it - whichever got there first has it, and this one says so.
                    if (ClaimRefused(armed, alertSymbol))
                    {
                        Declined(alertSymbol, "another armed strategy claimed it first");
                        continue;
                    }

                    var moneyMachineSymbolPosition = _moneyMachineSymbolPositions.Find(x =>
                        x != null && x.Symbol == alertSymbol && x.StrategyName == ArmName(strategy));

                    // Once there is room again, the "no free slot" note may be written
                    // again the next time the session fills up.
                    if (CommittedPositionCount < SessionMaxPositions)
                    {
                        // Clearing this flag lets the "no free slot" note be written again the
                        // next time the session fills up.
                        _saidNoFreeSlot = false;
                    }

                    // An armed strategy that does not enter from alerts only watches
                    // them; say why nothing is entered.
                    if (!strategy.UseAlertsForEntry)
                    {
                        // This chain only reports why an alert is not entered. The entry test
                        // below repeats the same conditions, so a change to one needs the same
                        // change in the other.
                        DeclinedByStrategy(strategy,
                            "does not enter from alerts, so the alerts it is armed to are only watched");
                    }
                    else if (CommittedPositionCount >= SessionMaxPositions)
                    {
                        DeclinedNoFreeSlot();
                    }
                    else if (moneyMachineSymbolPosition != null)
                    {
                        Declined(alertSymbol, "it already has an open Money Machine position");
                    }

                    if (strategy.UseAlertsForEntry
                        && CommittedPositionCount < SessionMaxPositions && moneyMachineSymbolPosition == null)
                    {
                        // Called only for alerts that passed the slot and position checks. idx is
                        // shared across the rows of this batch.
                        var skipExisting = SkipThisExistingPosition(alertSymbol, ref idx);
                        if (skipExisting)
                        {
                            Declined(alertSymbol, "an existing position in it is being skipped");
                        }

                        if (!skipExisting)
                        {
                            var allowReEntryExceedingMax = false;
                            var allowPositionReEntry = AllowPositionReEntry(alertSymbol, alertPrice, ref allowReEntryExceedingMax, null);
                            // && binds tighter than ||. Entry goes ahead when alerts are used and
                            // there is room, or when the re-entry rules allow going past the
                            // maximum.
                            if (strategy.UseAlertsForEntry
                                && CommittedPositionCount < SessionMaxPositions || allowReEntryExceedingMax)
                            {
                                var shares = EntryShares(strategy, (decimal)alertPrice, alertSymbol);
                                // These reasons are checked in the same order as the conditions of
                                // the entry test below. Only the first failing reason is
                                // journaled.
                                if (!(shares > 0))
                                {
                                    Declined(alertSymbol, "the position size works out to 0 shares", "at " + alertPrice);
                                }
                                else if (!allowPositionReEntry)
                                {
                                    Declined(alertSymbol, "the re-entry rules refused it");
                                }
                                else if (HasOpenOrder(alertSymbol, SessionUserAccountId, SessionBrokerInternalCode, shares, EntryTradeType))
                                {
                                    Declined(alertSymbol, "an order for it is already out");
                                }
                                else if (_enteringSymbolPositions.Contains(alertSymbol))
                                {
                                    Declined(alertSymbol, "it is already being entered");
                                }
                                else if (_haltedSymbols.Contains(alertSymbol))
                                {
                                    Declined(alertSymbol, "it is halted");
                                }
                                else if (EntryBackedOff(alertSymbol))
                                {
                                    Declined(alertSymbol, "its entries are backed off after repeated unfilled attempts");
                                }

                                if (shares > 0 && allowPositionReEntry && !HasOpenOrder(alertSymbol, SessionUserAccountId, SessionBrokerInternalCode, shares, EntryTradeType)
                                    && !_enteringSymbolPositions.Contains(alertSymbol) && !_haltedSymbols.Contains(alertSymbol)
                                    && !EntryBackedOff(alertSymbol))
                                {
                                    // The symbol is marked as entering and claimed for this
                                    // strategy before the halt lookup. Another armed strategy that
                                    // gets an alert for it in the meantime is then refused by
                                    // ClaimRefused.
                                    _enteringSymbolPositions.Add(alertSymbol);
                                    TakeClaim(strategy, alertSymbol);
                                    MarketDataClient.Instance.GetHaltsResumes(alertSymbol, true, haltsResumes =>
                                        {
                                            if (haltsResumes != null)
                                            {
                                                _haltedSymbols = haltsResumes
                                                    .Where(x => x.Symbol == alertSymbol && x.Type == "Halted")
                                                    .Select(x => x.Symbol)
                                                    .ToList();
                                            }

                                            if (_haltedSymbols.Contains(alertSymbol))
                                            {
                                                _enteringSymbolPositions.RemoveAll(x => x != null && x.Equals(alertSymbol));
                                            }
                                            else
                                            {
                                                // Alert entries carry rank 0 and the source label
                                                // "Alert", under this arm's settings.
                                                EnterAfterHaltCheck(alertSymbol, 0, shares, alertPrice, strategy, allowReEntryExceedingMax, "Alert");
                                            }
                                        });
                                }
                                else if (_haltedSymbols.Contains(alertSymbol))
                                {
                                    _enteringSymbolPositions.RemoveAll(x => x != null && x.Equals(alertSymbol));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.ProcessAlertRows", _account.Broker.Name(), strategy);
                if (GuiEnvironment.DevelopmentMode)
                {
                    _journal.Write(_account, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Enters from the attached race form's sorted rows, going down the ranking. Only the first
        /// EntrySymbolPositions ranks are eligible for entry.
        /// </summary>
        private void ProcessRaceData(MoneyMachineSettingsClass strategy = null)
        {
            strategy = strategy ?? _moneyMachineSettings;
            try
            {
                CheckForSymbolPositionsExitTime();

                if (_autoTradingRunning == false) return;

                if (strategy.EntryCutoffTime != null && GuiEnvironment.GetNowInLocalTimeZone() > strategy.EntryCutoffTime)
                {
                    return;
                }

                if (BeforeEntryStart(strategy))
                {
                    return;
                }

                if (CheckForAttachedRaceForm())
                {
                    // While the form is replaying, nothing is entered and non-managed positions
                    // are not processed. Open positions are still handled by the exit steps of the
                    // main pass.
                    if (_realTimeStockRaceForm.Replaying)
                    {
                        if (_replayNoted.Add(_realTimeStockRaceForm.Text))
                        {
                            _journal.Write(_account, _realTimeStockRaceForm.Text + " is replaying. Nothing will be entered from it while it is - a recording is not the market. Open positions are still managed.");
                        }
                        return;
                    }
                    _replayNoted.Clear();

                    ProcessNonManagedPositions();

                    var sortedRaceData = _realTimeStockRaceForm.GetSortedRaceData();
                    NoteCustomStops(sortedRaceData);
                    // j is the counter given to SkipThisExistingPosition. jCounted is j's value at
                    // the end of the last row, so the growth of j in each row can be measured.
                    var j = 0;
                    var jCounted = 0;

                    // idx is the rank slot of the current row. A row counts against
                    // EntrySymbolPositions unless its existing position is skipped. Example: with
                    // a limit of 3, only rows at idx 0, 1 and 2 can enter.
                    int idx = 0;

                    foreach (var raceRow in sortedRaceData)
                    {
                        var symbol = CommonAlertFields.GetSymbol(raceRow);
                        var lastPrice = CommonAlertFields.GetPrice(raceRow);
                        var moneyMachineSymbolPosition = _moneyMachineSymbolPositions.Find(x =>
                            x != null && x.Symbol == symbol && x.StrategyName == ArmName(strategy));
                        if (strategy.UseRaceForEntry && idx < strategy.EntrySymbolPositions &&
                            moneyMachineSymbolPosition == null)
                        {
                            // A symbol waiting for a stop still uses up its rank slot. idx moves
                            // forward and the row is not entered.
                            if (WaitingForStop(symbol, strategy))
                            {
                                idx++;
                                continue;
                            }

                            if (!SkipThisExistingPosition(symbol, ref j))
                            {
                                var allowReEntryExceedingMax = false;
                                var allowPositionReEntry =
                                    AllowPositionReEntry(symbol, lastPrice, ref allowReEntryExceedingMax, strategy);
                                // Same precedence as in the alert path. Race entry with room, or
                                // re-entry allowed past the maximum, lets the row go ahead.
                                if (strategy.UseRaceForEntry &&
                                    CommittedPositionCount < SessionMaxPositions || allowReEntryExceedingMax)
                                {
                                    var shares = EntryShares(strategy, (decimal)lastPrice, symbol);
                                    if (!(shares > 0))
                                    {
                                        // A row sized to 0 shares moves on without the rank update
                                        // at the bottom. idx does not advance for it.
                                        continue;
                                    }

                                    if (shares > 0 && allowPositionReEntry && !HasOpenOrder(symbol, SessionUserAccountId, SessionBrokerInternalCode, shares, EntryTradeType)
                                        && !_enteringSymbolPositions.Contains(symbol) && !_haltedSymbols.Contains(symbol)
                                        && !EntryBackedOff(symbol))
                                    {
                                        _enteringSymbolPositions.Add(symbol);
                                        // The rank is one-based and copied into a per-row local
                                        // before the asynchronous call. The callback therefore
                                        // gets this row's rank even though idx keeps changing.
                                        // Example: the row at idx 0 enters with rank 1.
                                        int raceRank = idx + 1;
                                        MarketDataClient.Instance.GetHaltsResumes(symbol, true, haltsResumes =>
                                            {
                                                if (haltsResumes != null)
                                                {
                                                    _haltedSymbols = haltsResumes
                                                        .Where(x => x.Symbol == symbol && x.Type == "Halted")
                                                        .Select(x => x.Symbol)
                                                        .ToList();
                                                }

                                                if (_haltedSymbols.Contains(symbol))
                                                {
                                                    _enteringSymbolPositions.RemoveAll(x => x != null && x.Equals(symbol));
                                                }
                                                else
                                                {
                                                    // Race entries carry their rank and the source label
                                                    // "Race".
                                                    EnterAfterHaltCheck(symbol, raceRank, shares, lastPrice, strategy, allowReEntryExceedingMax, "Race");
                                                }
                                            });
                                    }
                                    else if (_haltedSymbols.Contains(symbol))
                                    {
                                        _enteringSymbolPositions.RemoveAll(x => x != null && x.Equals(symbol));
                                    }
                                }
                            }
                        }

                        idx++;
                        // Whatever SkipThisExistingPosition added to j during this row is taken
                        // back off idx, so skipped rows do not use up a rank. Example: j going
                        // from 2 to 3 raises idx by 1 and lowers it by 1, so idx stays put.
                        idx -= j - jCounted;
                        jCounted = j;
                    }
                }
                else
                {
                    // Written on every pass while the race form is detached. No entries are made
                    // in that state.
                    _journal.Write(_account, "Race form no longer Attached.");
                }
            }
            catch (Exception ex)
            {
                TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.ProcessRaceData", _account.Broker.Name(), _moneyMachineSettings);
                if (GuiEnvironment.DevelopmentMode)
                {
                    _journal.Write(_account, ex.ToString());
                }
            }
        }
    }
}
