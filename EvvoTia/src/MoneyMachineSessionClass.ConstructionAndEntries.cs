using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyleNia.Logging;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProData.TradeWaveClient.Models;
using CyleNia.TIProGUI;
using DalneVia.Clients.MarketData;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.MoneyMachine.Adapters;
using EvvoTia.MoneyMachine.Ports;

namespace EvvoTia
{
    /// <summary>
    /// The session's construction, its account and capacity, entry orders and their failures,
    /// the halt checks in front of exits, and the chart's stop lines.
    /// </summary>
    public partial class MoneyMachineSessionClass
    {
        /// <summary>
        /// A session for the account of the settings. The environment joins it to the window it
        /// trades through (Brokerage Plus v2, an alert or race window); without a complete one the
        /// session works through the classic Robot window (AdoptEnvironment).
        /// </summary>
        public MoneyMachineSessionClass(IConnectionMaster connectionMaster, IMoneyMachineHost host,
            MoneyMachineSettingsClass moneyMachineSettings, MoneyMachineEnvironment environment)
        {
            _connectionMaster = connectionMaster;
            _sendManager = connectionMaster?.SendManager;
            _host = host;
            _moneyMachineSettings = moneyMachineSettings;
            // Refreshes the treemap while it is shown; StartAutoTradingOnAccount turns it on.
            _treemapTimer = new System.Timers.Timer(5000) { AutoReset = true };
            _treemapTimer.Elapsed += _treemapTimer_Elapsed;
            AdoptEnvironment(environment);
        }

        #region Account and capacity

        private int SessionUserAccountId => _moneyMachineSettings?.UserAccountId ?? 0;

        private string SessionBrokerInternalCode => _moneyMachineSettings?.BrokerInternalCode;

        /// <summary>The most positions the session holds at once.</summary>
        private int SessionMaxPositions => _moneyMachineSettings?.MaxSymbolPositions ?? 0;

        /// <summary>
        /// Seats taken: the open positions, plus the symbols whose entry is on its way and has no
        /// open position yet.
        /// </summary>
        private int CommittedPositionCount
        {
            get
            {
                var open = new HashSet<string>(_moneyMachineSymbolPositions.ToList()
                    .Where(p => p != null && p.Open).Select(p => p.Symbol ?? ""), StringComparer.OrdinalIgnoreCase);
                int entering = _enteringSymbolPositions.ToList().Count(s => !open.Contains(s ?? ""));
                return open.Count + entering;
            }
        }

        /// <summary>How many names on the last list pass were not held; the status board shows it.</summary>
        internal int TimoNewNamesOnList { get; private set; }

        /// <summary>True while the session holds an open position in the symbol.</summary>
        internal bool HoldsOpen(string symbol)
        {
            return _moneyMachineSymbolPositions.ToList().Any(x => x != null && x.Open
                && string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A held position takes a TIGmo seat unless it is the person's own trade.</summary>
        private bool CalrarelCountsAsTaken(MoneyMachineSymbolPositionClass p)
        {
            return p != null && !TimoIsPersons(p.Symbol ?? "");
        }

        /// <summary>Runs the action on the host's thread, or here when there is no host.</summary>
        private void BeginInvoke(Action action)
        {
            if (_host != null)
            {
                _host.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        #endregion

        #region Entries

        /// <summary>
        /// The order type entries go out as: limit when the strategy uses limit or smart entries
        /// (never in live-market-only mode), market otherwise.
        /// </summary>
        private TradeType EntryTradeType
        {
            get
            {
                var s = _moneyMachineSettings;
                return s != null && (s.UseLimitEntries || s.SmartEntries) && !CalrarelLiveMarketOnly ? TradeType.Limit : TradeType.Market;
            }
        }

        /// <summary>
        /// The entry order options from the strategy: null for market entries; for limit entries
        /// the offset, how long the order may stand, extended hours and the smart pricing.
        /// </summary>
        private MoneyMachineEntryOptions EntryOptions()
        {
            var s = _moneyMachineSettings;
            if (s == null || !(s.UseLimitEntries || s.SmartEntries))
            {
                return null;
            }
            return new MoneyMachineEntryOptions
            {
                Limit = true,
                Smart = s.SmartEntries,
                Passive = s.EntryPassiveOffHours && !GuiEnvironment.IsMarketOpenNow(),
                Offset = s.EntryLimitOffset,
                OffsetIsPercent = s.EntryLimitOffsetIsPercent,
                ActiveSeconds = s.EntryLimitActiveSeconds,
                OutsideRth = s.FillPrePostMarket,
                MaxSpreadDollars = s.EntryMaxSpreadDollars,
                MaxSpreadPercent = s.EntryMaxSpreadPercent
            };
        }

        /// <summary>
        /// Sends an entry order. Extended names and passive off-hours entries go out as passive
        /// limits; with <paramref name="atPrice"/> the limit is placed at the given price (a smart
        /// entry put back at its signal price).
        /// </summary>
        private void PlaceEntryOrder(string symbol, bool buy, decimal shares, double price, bool atPrice)
        {
            if (_window == null || _account == null || string.IsNullOrEmpty(symbol) || shares <= 0)
            {
                return;
            }
            lock (_exitWaitingForOpen) { _exitWaitingForOpen.Remove(symbol); }
            bool liveMarketOnly = CalrarelLiveMarketOnly;
            MoneyMachineEntryOptions options = liveMarketOnly ? null : EntryOptions();
            bool offHours = !GuiEnvironment.IsMarketOpenNow();
            if (options == null && !liveMarketOnly
                && (_timoExtended.Contains(symbol) || ((_moneyMachineSettings?.EntryPassiveOffHours ?? false) && offHours)))
            {
                options = new MoneyMachineEntryOptions
                {
                    Limit = true,
                    Smart = true,
                    Passive = true,
                    ActiveSeconds = _moneyMachineSettings?.EntryLimitActiveSeconds ?? 0,
                    OutsideRth = _moneyMachineSettings?.FillPrePostMarket ?? false
                };
            }
            if (options != null)
            {
                options.LastPrice = price > 0 ? (decimal)price : 0m;
                if (atPrice && price > 0)
                {
                    // The limit is priced from the last trade: an offset of last - price puts a
                    // buy at the price (and price - last a sell).
                    decimal bid, ask, last, tick;
                    options.Smart = false;
                    options.OffsetIsPercent = false;
                    options.Offset = _window.TryGetQuote(symbol, out bid, out ask, out last, out tick) && last > 0
                        ? (buy ? last - (decimal)price : (decimal)price - last)
                        : 0m;
                }
            }
            _window.Submit(symbol, _account, options != null && options.Limit ? TradeType.Limit : TradeType.Market, buy, shares, options);
        }

        /// <summary>
        /// The entry once the halt check found the symbol trading: with a seat free (the symbol's
        /// own entering mark takes none), or a re-entry allowed past the maximum, the position is
        /// created and its price feed started; otherwise it is declined. Either way the symbol no
        /// longer counts as entering.
        /// </summary>
        private void EnterAfterHaltCheck(string symbol, int rank, decimal shares, double price, MoneyMachineSettingsClass strategy,
            bool allowReEntryExceedingMax, string from)
        {
            try
            {
                int taken = CommittedPositionCount - (HoldsOpen(symbol) ? 0 : 1);
                if (taken < SessionMaxPositions || allowReEntryExceedingMax)
                {
                    _journal?.Write(_account, "Entering " + symbol + " from " + from + (_armed.Count > 1 ? " for " + ArmName(strategy) : "") + ".");
                    CreateSymbolPosition(symbol, rank, shares, price, strategy.UseTradeWave, strategy);
                    CreateSymbolTopListDataFeed(symbol, price);
                }
                else
                {
                    DeclinedNoFreeSlot();
                }
            }
            catch (Exception ex)
            {
                TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.EnterAfterHaltCheck", _account?.Broker?.Name(), strategy);
            }
            finally
            {
                _enteringSymbolPositions.RemoveAll(x => x == symbol);
            }
        }

        /// <summary>
        /// Counts an entry that did not fill. After EntryFailuresBeforeBackoff in a row the symbol
        /// is backed off for EntryBackoffMinutes.
        /// </summary>
        private void RecordFailedEntry(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return;
            }
            int failures;
            lock (_entryBackoff)
            {
                _entryFailures.TryGetValue(symbol, out failures);
                failures++;
                if (failures < EntryFailuresBeforeBackoff)
                {
                    _entryFailures[symbol] = failures;
                    return;
                }
                _entryFailures.Remove(symbol);
                _entryBackoff[symbol] = GuiEnvironment.GetNowInMarketTimeZone().AddMinutes(EntryBackoffMinutes);
            }
            _journal?.Write(_account, string.Format("{0}: {1} entries in a row did not fill - not trying it again for {2} minutes.",
                symbol, failures, EntryBackoffMinutes));
        }

        /// <summary>A filled entry clears the symbol's failures and back-off.</summary>
        private void ClearFailedEntries(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return;
            }
            lock (_entryBackoff)
            {
                _entryFailures.Remove(symbol);
                _entryBackoff.Remove(symbol);
            }
        }

        /// <summary>True while the symbol's back-off runs.</summary>
        private bool EntryBackedOff(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return false;
            }
            lock (_entryBackoff)
            {
                DateTime until;
                return _entryBackoff.TryGetValue(symbol, out until) && GuiEnvironment.GetNowInMarketTimeZone() < until;
            }
        }

        /// <summary>Journals, once per symbol and reason in a run, why an alert was not entered.</summary>
        private void Declined(string symbol, string why, string detail = null)
        {
            if (!_declineSaid.Add(symbol + "|" + why))
            {
                return;
            }
            _journal?.Write(_account, symbol + " not entered: " + why + (string.IsNullOrEmpty(detail) ? "" : " (" + detail + ")") + ".");
        }

        /// <summary>Journals once, until a seat frees, that every seat is taken.</summary>
        private void DeclinedNoFreeSlot()
        {
            if (_saidNoFreeSlot)
            {
                return;
            }
            _saidNoFreeSlot = true;
            _journal?.Write(_account, string.Format("All {0} positions are taken - new alerts are passed over until one closes.", SessionMaxPositions));
        }

        /// <summary>Journals once per run what an armed strategy does with its alerts.</summary>
        private void DeclinedByStrategy(MoneyMachineSettingsClass strategy, string what)
        {
            string name = ArmName(strategy);
            if (_declineSaid.Add("strategy|" + name + "|" + what))
            {
                _journal?.Write(_account, name + " " + what + ".");
            }
        }

        /// <summary>
        /// Journals when entries cannot fill now: outside market hours a market entry waits for
        /// the open, as does a limit entry not allowed outside regular hours.
        /// </summary>
        private void WarnIfEntriesCannotFill()
        {
            if (_moneyMachineSettings == null || GuiEnvironment.IsMarketOpenNow())
            {
                return;
            }
            MoneyMachineEntryOptions options = EntryOptions();
            if (options == null)
            {
                _journal?.Write(_account, "The market is closed: market entries cannot fill until the open. Turn on limit entries and pre/post market to enter in extended hours.");
            }
            else if (!options.OutsideRth)
            {
                _journal?.Write(_account, "The market is closed and pre/post market is off: limit entries will not fill until the open.");
            }
        }

        #endregion

        #region Halts and exits

        /// <summary>
        /// The halt check in front of a trailing stop, race ranking or trend exit: a halted symbol
        /// is marked and kept; otherwise its open position is exited at market.
        /// </summary>
        private void GetHaltResumeCompleted(IEnumerable<HaltResume> haltsResumes)
        {
            List<HaltResume> halts = haltsResumes?.ToList() ?? new List<HaltResume>();
            if (halts.Count == 0)
            {
                _journal?.Write(_account, "Get halts/resumes not found in data array");
                return;
            }
            ExitAfterHaltCheck(halts[0].Symbol, null, halts, false);
        }

        /// <summary>
        /// Clears the trend exits in flight: all of them before a trend pass (so every open
        /// position may exit), only the stale ones after it.
        /// </summary>
        private void ClearStaleExitingPositions(bool forceAll, bool tradeWave = true)
        {
            if (forceAll)
            {
                _exitingPositions.RemoveAll(x => null != x && x.TradeWave == tradeWave);
            }
            else
            {
                ClearStaleExitingPositions(tradeWave: tradeWave);
            }
        }

        /// <summary>The halt check in front of a protective stop exit, run on the host's thread.</summary>
        private void HandleGetHaltsResumesResponse(string symbol, string protectiveExitName, IEnumerable<HaltResume> haltsResumes)
        {
            List<HaltResume> halts = haltsResumes?.ToList() ?? new List<HaltResume>();
            if (halts.Count == 0)
            {
                _journal?.Write(_account, "Get halts/resumes not found in data array");
                return;
            }
            ExitAfterHaltCheck(symbol, protectiveExitName, halts, true);
        }

        private void ExitAfterHaltCheck(string symbol, string exitName, List<HaltResume> halts, bool protective)
        {
            try
            {
                if (halts[0].Type == "Halted")
                {
                    if (!_haltedSymbols.Contains(symbol))
                    {
                        _journal?.Write(_account, halts[0].Symbol + " " + halts[0].Type);
                        _haltedSymbols.Add(symbol);
                    }
                    return;
                }
                var position = _moneyMachineSymbolPositions.Find(x => x != null && x.Open && x.Symbol == symbol);
                if (position == null)
                {
                    return;
                }
                exitName = exitName ?? (position.TrailingStopActivated ? "Trailing Stop" : "Race Ranking");
                if (!CanSendExitNow())
                {
                    NoteExitWaitsForOpen(position, exitName);
                    return;
                }
                _journal?.Write(_account, string.Format("{0} {1} market position exited on {2} with {3} share(s).",
                    symbol, position.ShortPosition ? "Short" : "Long", exitName, position.Shares));
                _host?.CloseExitPrompts(symbol);
                PlaceOrder(symbol, position.ShortPosition, Math.Abs(position.Shares));
                double last = GetTopListServiceSymbolLastPrice(symbol) ?? position.LastPrice;
                double profit = (position.ShortPosition ? position.EntryPrice - last : last - position.EntryPrice) * (double)Math.Abs(position.Shares);
                if (protective)
                {
                    position.ProtectiveStopExit = true;
                    _protectiveStopsCount++;
                    _protectiveStopsProfit += profit;
                }
                else if (position.TrailingStopActivated)
                {
                    position.TrailingStopExit = true;
                    _trailingStopsCount++;
                    _trailingStopsProfit += profit;
                }
                position.ExitPrice = last;
                position.ExitTime = GuiEnvironment.GetNowInMarketTimeZone();
                _totalTradeDurationSeconds += GuiEnvironment.MinutesBetweenDates(position.EntryTime, position.ExitTime) * 60.0;
                position.Open = false;
            }
            catch (Exception ex)
            {
                TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.ExitAfterHaltCheck", _account?.Broker?.Name(), _moneyMachineSettings);
            }
            finally
            {
                _exitingPositions.RemoveAll(x => x != null && x.Symbol == symbol);
            }
        }

        /// <summary>
        /// The time decay exit: when the symbol is not halted, prompts the user (or, with no
        /// prompt time set, exits at once).
        /// </summary>
        private void ExitPrompt(string symbol, bool shortPosition, decimal shares, double lastPrice, decimal? percentGainLoss,
            double entryPrice, DateTime entryTime, OutageExitKind exitKind, bool exitPrompt, IEnumerable<HaltResume> haltResumes)
        {
            var decay = new TimeDecayContext
            {
                symbol = symbol,
                session = this,
                openSymbolPosition = _moneyMachineSymbolPositions.Find(x => x != null && x.Open && x.Symbol == symbol),
                exitPrompt = exitPrompt,
                percentGainLoss = percentGainLoss
            };
            if (decay.openSymbolPosition == null)
            {
                return;
            }
            var halts = new TimeDecayHaltsContext
            {
                lastPrice = lastPrice,
                totalMinutesInPosition = GuiEnvironment.MinutesBetweenDates(entryTime, GuiEnvironment.GetNowInMarketTimeZone()),
                decayContext = decay
            };
            halts.OnHaltsResumes(haltResumes ?? new List<HaltResume>());
        }

        /// <summary>
        /// The trend service's answer for a symbol: asked of the server, answered on the task.
        /// A missing answer faults the task, which the callers journal.
        /// </summary>
        private Task<TradeWaveResponseModel> GetTradeWaveData(string symbol, TradeWaveDirection direction, string timeFrame = null)
        {
            var answer = new TaskCompletionSource<TradeWaveResponseModel>();
            if (_sendManager == null)
            {
                answer.SetException(new InvalidOperationException("no server connection"));
                return answer.Task;
            }
            var message = CyleNia.ServerConnection.TalkWithServer.CreateMessage("command", "trade_wave",
                "symbol", symbol, "direction", direction.ToString(),
                "time_frame", timeFrame ?? _moneyMachineSettings?.TradeWaveTimeFrame ?? "");
            _sendManager.SendMessage(message, (body, clientId) =>
            {
                try
                {
                    var node = CyleNia.XML.XmlHelper.Node(CyleNia.XML.XmlHelper.Node(CyleNia.XML.XmlHelper.Get(body), 0), "TRADE_WAVE");
                    if (body == null || node == null)
                    {
                        answer.TrySetException(new InvalidOperationException("no " + GlobalDataSettings.TradeWaveLabel + " data for " + symbol));
                        return;
                    }
                    double fast, slow;
                    bool fastKnown = double.TryParse(CyleNia.XML.XmlHelper.Property(node, "FAST", ""), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fast);
                    bool slowKnown = double.TryParse(CyleNia.XML.XmlHelper.Property(node, "SLOW", ""), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out slow);
                    answer.TrySetResult(new TradeWaveResponseModel
                    {
                        Symbol = symbol,
                        CanExit = "1" == CyleNia.XML.XmlHelper.Property(node, "CAN_EXIT", "0"),
                        ExitReason = CyleNia.XML.XmlHelper.Property(node, "REASON", ""),
                        FastValue = fastKnown ? fast : (double?)null,
                        SlowValue = slowKnown ? slow : (double?)null
                    });
                }
                catch (Exception ex)
                {
                    answer.TrySetException(ex);
                }
            });
            return answer.Task;
        }

        #endregion

        #region Chart stop lines

        /// <summary>
        /// Keeps one Money Machine stop line on the charts for each open position with a stop,
        /// and takes away the lines of positions that are no longer open.
        /// </summary>
        private void UpdateChartPositionData()
        {
            if (_account == null)
            {
                return;
            }
            try
            {
                var open = _moneyMachineSymbolPositions.ToList().Where(p => p != null && p.Open).ToList();
                var lines = GuiEnvironment.MoneyMachineChartPositionDataList.ToList()
                    .FindAll(x => x != null && x.AccountName == _account.Name && x.Source == MoneyMachineChartPositionSource.MoneyMachine);
                foreach (var line in lines)
                {
                    if (!open.Any(p => p.Symbol == line.Symbol && ChartStopOf(p).HasValue))
                    {
                        GuiEnvironment.MoneyMachineChartPositionDataList.Remove(line);
                    }
                }
                foreach (var p in open)
                {
                    double? stop = ChartStopOf(p);
                    if (stop.HasValue && !lines.Any(x => x.Symbol == p.Symbol))
                    {
                        GuiEnvironment.MoneyMachineChartPositionDataList.Add(new MoneyMachineChartPositionData
                        {
                            Symbol = p.Symbol,
                            AccountName = _account.Name,
                            StopPrice = stop.Value,
                            StopType = TradeStopLossType.Dollars,
                            Source = MoneyMachineChartPositionSource.MoneyMachine
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.UpdateChartPositionData", _account?.Broker?.Name(), _moneyMachineSettings);
            }
        }

        /// <summary>Moves each of the session's stop lines to its position's current stop.</summary>
        private void PublishStopLossPrices()
        {
            if (_account == null)
            {
                return;
            }
            var list = GuiEnvironment.MoneyMachineChartPositionDataList;
            for (int i = 0; i < list.Count; i++)
            {
                var line = list[i];
                if (line == null || line.AccountName != _account.Name || line.Source != MoneyMachineChartPositionSource.MoneyMachine)
                {
                    continue;
                }
                var p = _moneyMachineSymbolPositions.Find(x => x != null && x.Open && x.Symbol == line.Symbol);
                double? stop = p == null ? null : ChartStopOf(p);
                if (stop.HasValue && Math.Abs(stop.Value - line.StopPrice) > 0.00001)
                {
                    line.StopPrice = stop.Value;
                    list.ResetItem(i);
                }
            }
        }

        /// <summary>The trend stop's line follows the new stop.</summary>
        private void UpdateChartPositionTradeWaveStopPrice(MoneyMachineSymbolPositionClass position, double? stopPrice, bool publish)
        {
            if (position == null || !stopPrice.HasValue)
            {
                return;
            }
            position.TradeWaveStopPrice = stopPrice;
            UpdateChartPositionData();
            if (publish)
            {
                PublishStopLossPrices();
            }
        }

        /// <summary>The stop a position's chart line shows: the forced stop, else the trend stop, else the stop.</summary>
        private static double? ChartStopOf(MoneyMachineSymbolPositionClass p)
        {
            return p.ForcedStopPrice ?? (p.TradeWaveStopPriceUpdated ? p.TradeWaveStopPrice : null) ?? p.StopPrice;
        }

        /// <summary>
        /// The stop line was moved on the chart: the position's stop follows it, and TIGmo leaves
        /// the person's stop in place.
        /// </summary>
        private void UpdateMoneyMachineOpenSymbolPositionStopPrice(MoneyMachineChartPositionData data)
        {
            var p = _moneyMachineSymbolPositions.Find(x => x != null && x.Open && x.Symbol == data.Symbol);
            if (p == null)
            {
                return;
            }
            double? current = ChartStopOf(p);
            if (current.HasValue && Math.Abs(current.Value - data.StopPrice) <= 0.00001)
            {
                return;
            }
            p.ForcedStopPrice = data.StopPrice;
            p.ForcedStopPriceUpdated = true;
            _timoStopByPerson.Add(p.Symbol ?? "");
            _journal?.Write(_account, string.Format("{0} stop moved on the chart to {1:0.00##}.", p.Symbol, data.StopPrice));
        }

        /// <summary>
        /// The stop line was taken off the chart: the position is exited at market.
        /// </summary>
        private void CloseMoneyMachineSymbolPosition(MoneyMachineChartPositionData data)
        {
            var p = _moneyMachineSymbolPositions.Find(x => x != null && x.Open && x.Symbol == data.Symbol);
            if (p == null || _exitingPositions.Find(x => x != null && x.Symbol == p.Symbol) != null)
            {
                return;
            }
            _journal?.Write(_account, p.Symbol + " stop line removed from the chart - exiting the position.");
            if (p.EntryPriceUpdated)
            {
                PlaceOrder(p.Symbol, p.ShortPosition, Math.Abs(p.Shares));
            }
            else
            {
                CancelOpenOrder(p.Symbol, !p.ShortPosition, Math.Abs(p.Shares));
            }
            p.ExitPrice = GetTopListServiceSymbolLastPrice(p.Symbol) ?? p.LastPrice;
            p.ExitTime = GuiEnvironment.GetNowInMarketTimeZone();
            _totalTradeDurationSeconds += GuiEnvironment.MinutesBetweenDates(p.EntryTime, p.ExitTime) * 60.0;
            p.Open = false;
        }

        #endregion
    }
}
