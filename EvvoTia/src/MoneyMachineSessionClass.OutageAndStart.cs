/*
 * Handles starting and arming one money machine session, keeps its open positions in step with
 * stop lines on the shared chart data list, and decides whether fired exits may go out while the
 * broker is disconnected. StartAutoTrading either starts at once or arms a five-second timer that
 * starts the session when StartTime arrives. ExitMayGo asks the shared outage book for a verdict
 * on each exit, and SweepOutageExits later clears what that book holds, reopening rebased
 * positions from the broker with the max loss they have left. The _outageExits object is also the
 * lock for _outageRebase and _outageSuppressSaid. Race forms are found among open forms or loaded
 * from a cloud link whose reply is restored as a layout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using EvvoTia.MoneyMachine.Ports;
using CyleNia.TIProData;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    public partial class MoneyMachineSessionClass : TopListRequest.Listener
    {
        /// <summary>
        /// Keeps each stored time of day but moves its date to today's local date, leaving null
        /// values alone. For example, a StartTime of 09:35 on an earlier day becomes 09:35 today.
        /// StartAutoTrading and its timer compare the current time against StartTime, so a stale
        /// past date would make that comparison true at any hour.
        /// </summary>
        private void FixStartAndCutOffDate()
        {
            //ensure start and cut-off datetimes are set to today
            if (_moneyMachineSettings.StartTime != null && _moneyMachineSettings.StartTime.Value.Date != GuiEnvironment.GetNowInLocalTimeZone().Date)
            {
                _moneyMachineSettings.StartTime = GuiEnvironment.GetNowInLocalTimeZone().Date.Add(_moneyMachineSettings.StartTime.Value.TimeOfDay);
            }

            if (_moneyMachineSettings.EntryCutoffTime != null && _moneyMachineSettings.EntryCutoffTime.Value.Date != GuiEnvironment.GetNowInLocalTimeZone().Date)
            {
                _moneyMachineSettings.EntryCutoffTime = GuiEnvironment.GetNowInLocalTimeZone().Date.Add(_moneyMachineSettings.EntryCutoffTime.Value.TimeOfDay);
            }
        }

        /// <summary>
        /// Refreshes the treemap on each tick, but only while the chart is shown and auto trading
        /// is running.
        /// </summary>
        private void _treemapTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_showChart == true && _autoTradingRunning == true)
            {
                UpdateTreeMap();
            }
        }

        public List<ColumnInfo> AdditionalColumns => _additionalColumns;

        public bool AdditionalColumnsAdded { get => _additionalColumnsAdded; set => _additionalColumnsAdded = value; }
        public ColumnInfo SortColumnInfo { get => _sortColumnInfo; set => _sortColumnInfo = value; }

        /// <summary>
        /// Reacts to the shared chart stop list. Added items are only journaled in development
        /// mode. Changed items are journaled in development mode and, when they belong to this
        /// session, pushed into the matching open position.
        /// </summary>
        private void MoneyMachineChartPositionData_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                if (GuiEnvironment.MoneyMachineChartPositionDataList.ToList().Count > 0)
                {
                    // The index must fall inside the current list. A negative or stale NewIndex is
                    // ignored instead of throwing.
                    if (GuiEnvironment.MoneyMachineChartPositionDataList.ToList().Count > e.NewIndex && e.NewIndex >= 0)
                    {
                        var moneyMachineChartPositionData = GuiEnvironment.MoneyMachineChartPositionDataList[e.NewIndex];
                        if (GuiEnvironment.DevelopmentMode)
                        {
                            _journal.Write(_account, string.Format("MoneyMachineChartPositionDataList-ADDED Symbol: {0}, AccountName: {1}, StopPrice: {2}, MinMaxStopPrice: {3}, StopType: {4}, Source: {5}"
                               , moneyMachineChartPositionData.Symbol
                               , moneyMachineChartPositionData.AccountName
                               , moneyMachineChartPositionData.StopPrice
                               , moneyMachineChartPositionData.MinMaxStopPrice
                               , moneyMachineChartPositionData.StopType
                               , moneyMachineChartPositionData.Source
                               ));
                            return;
                        }
                    }
                }
            }
            else if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                if (GuiEnvironment.MoneyMachineChartPositionDataList.ToList().Count > 0)
                {
                    if (GuiEnvironment.MoneyMachineChartPositionDataList.ToList().Count > e.NewIndex && e.NewIndex >= 0)
                    {
                        var moneyMachineChartPositionData = GuiEnvironment.MoneyMachineChartPositionDataList[e.NewIndex];
                        if (GuiEnvironment.DevelopmentMode)
                        {
                            DebugTextLogger.Log(this, string.Format("{0:HH:mm:ss.fff} {1} {2} SL Updated at {3}, Source: {4}", DateTime.Now, moneyMachineChartPositionData.Symbol, moneyMachineChartPositionData.StopType?.ToString(), moneyMachineChartPositionData.StopPrice, moneyMachineChartPositionData.Source.ToString()));

                            _journal.Write(_account, string.Format("MoneyMachineChartPositionDataList-CHANGED Symbol: {0}, AccountName: {1}, StopPrice: {2}, MinMaxStopPrice: {3}, StopType: {4}, Source: {5}"
                                , moneyMachineChartPositionData.Symbol
                                , moneyMachineChartPositionData.AccountName
                                , moneyMachineChartPositionData.StopPrice
                                , moneyMachineChartPositionData.MinMaxStopPrice
                                , moneyMachineChartPositionData.StopType
                                , moneyMachineChartPositionData.Source
                                ));
                        }

                        // Only stop lines this money machine created for its own account move the
                        // session's stop. Lines from other sources or other accounts are left to
                        // their owners.
                        if (moneyMachineChartPositionData.Source == MoneyMachineChartPositionSource.MoneyMachine && moneyMachineChartPositionData.AccountName == _account.Name)
                        {
                            UpdateMoneyMachineOpenSymbolPositionStopPrice(moneyMachineChartPositionData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs for a stop line that is leaving the list and may close the position behind it. The
        /// entry is looked up at e.NewIndex, so it must still be in the list when this runs.
        /// </summary>
        private void MoneyMachineChartPositionData_BeforeRemove(object sender, ListChangedEventArgs e)
        {
            if (GuiEnvironment.MoneyMachineChartPositionDataList.ToList().Count > 0)
            {
                if (GuiEnvironment.MoneyMachineChartPositionDataList.ToList().Count > e.NewIndex && e.NewIndex >= 0)
                {
                    var moneyMachineChartPositionData = GuiEnvironment.MoneyMachineChartPositionDataList[e.NewIndex];

                    if (GuiEnvironment.DevelopmentMode)
                    {
                        DebugTextLogger.Log(this, string.Format("{0:HH:mm:ss.fff} {1} {2} SL Removed at {3}, Source: {4}", DateTime.Now, moneyMachineChartPositionData.Symbol, moneyMachineChartPositionData.StopType?.ToString(), moneyMachineChartPositionData.StopPrice, moneyMachineChartPositionData.Source.ToString()));

                        _journal.Write(_account, string.Format("MoneyMachineChartPositionDataList-REMOVED Symbol: {0}, AccountName: {1}, StopPrice: {2}, MinMaxStopPrice: {3}, StopType: {4}, Source: {5}"
                            , moneyMachineChartPositionData.Symbol
                            , moneyMachineChartPositionData.AccountName
                            , moneyMachineChartPositionData.StopPrice
                            , moneyMachineChartPositionData.MinMaxStopPrice
                            , moneyMachineChartPositionData.StopType
                            , moneyMachineChartPositionData.Source
                            ));
                    }

                    if (moneyMachineChartPositionData.Source == MoneyMachineChartPositionSource.MoneyMachine && moneyMachineChartPositionData.AccountName == _account.Name)
                    {
                        // The position is closed only when no PendingOrdersPanel line for the same
                        // symbol and account remains. While that panel still holds a stop for the
                        // symbol, removing the money machine's own line leaves the position open.
                        if (GuiEnvironment.MoneyMachineChartPositionDataList.ToList().Find(x => x != null && x.Symbol == moneyMachineChartPositionData.Symbol && x.AccountName == _account.Name && x.Source == MoneyMachineChartPositionSource.PendingOrdersPanel) == null)
                        {
                            CloseMoneyMachineSymbolPosition(moneyMachineChartPositionData);
                        }
                    }
                }
            }
        }

        public Account Account
        {
            get
            {
                return _account;
            }
        }

        public TopListInfo MetaData { get => _metaData; set => _metaData = value; }
        public List<CyleNia.MiscSupport.RowData> MainRows { get => _mainRows; set => _mainRows = value; }

        public IMoneyMachineAlertSource AlertSource { get; set; }
        public List<MoneyMachineSettingsClass> AlsoArmed { get; set; }

        /// <summary>
        /// A null assignment is ignored, so _host keeps its last value for the calls that use it
        /// without a null check, such as BringHostToFront and the start timer.
        /// </summary>
        public IMoneyMachineHost Host
        {
            get { return _host; }
            set { if (value != null) _host = value; }
        }

        public MoneyMachineSettingsClass MoneyMachineSettings { get => _moneyMachineSettings; set => _moneyMachineSettings = value; }
        public List<MoneyMachineSymbolPositionClass> MoneyMachineSymbolPositions { get => _moneyMachineSymbolPositions; set => _moneyMachineSymbolPositions = value; }
        public bool AutoTradingRunning
        {
            get
            {
                return _autoTradingRunning;
            }
        }

        private void Broker_onDisconnected(IBroker broker)
        {
            _journal.Write(_account, "Account Broker Disconnected.");
            if (_autoTradingRunning)
            {
                // While trading is running, the disconnect is passed on to the host as
                // SetRunning(true).
                _host.SetRunning(true);
            }
        }

        /// <summary>
        /// True while the session's broker is not connected, so that entries wait for it.
        /// Writes a note to the journal at most once per TimoCancelWaitSeconds.
        /// </summary>
        private bool BrokerDownForEntry(string symbol)
        {
            IBroker broker = _account?.Broker;
            // With no broker on the account, entries are never held back here.
            if (broker == null)
                return false;

            if (SessionBrokerUp())
                return false;

            // Throttles the journal note so that a long outage does not write a line for every
            // refused entry. A new note goes out only once TimoCancelWaitSeconds have passed since
            // the last one, and writing it restarts that wait.
            if ((DateTime.UtcNow - _lastBrokerDownNote).TotalSeconds >= TimoCancelWaitSeconds)
            {
                _lastBrokerDownNote = DateTime.UtcNow;
                _journal?.Write(_account, "Not entering " + symbol + " or anything else - " + broker.Name() + " is not connected. Entries resume when it is back.");
            }
            return true;
        }

        private bool SessionBrokerUp()
        {
            IBroker broker = _account?.Broker;
            // A missing broker counts as up, which matches BrokerDownForEntry letting entries
            // through in that case.
            if (broker == null)
                return true;

            // If asking for the connection state throws, the broker counts as down, so entries
            // wait and exits go through the outage book.
            try
            {
                return broker.IsConnected();
            }
            catch (Exception ex)
            {
                ex.ToString(); // not much we can do with this exception besides stay in the safe state
                return false;
            }
        }

        /// <summary>
        /// The one question a fired exit gets asked: send it now, or hold it across the down
        /// time.
        /// </summary>
        private bool ExitMayGo(MoneyMachineSymbolPositionClass position, BrokeragePlusV2.OutageExitKind kind, double lastPrice, double? level, int profitTakeLevel = -1)
        {
            // The time is taken once and handed to Fired. The Hold case compares FirstRefusedUtc
            // with this same value to tell whether this very call recorded the first refusal.
            DateTime now = DateTime.UtcNow;

            bool up = SessionBrokerUp();
            // The max-loss test is worked out before taking the lock. The book uses it to decide
            // whether a held exit must go out regardless of the outage.
            bool maxLoss = BrokeragePlusV2.MoneyMachineLossLimits.MaxLossReached(position.EntryPrice, lastPrice, position.Shares, position.ShortPosition, position.MaxLossPerTradeDollars);

            BrokeragePlusV2.RefusedExit first;
            BrokeragePlusV2.OutageExitVerdict verdict;

            BrokeragePlusV2.OutageExitBook book = _outageExits;
            // The book object is the lock shared with _outageRebase and _outageSuppressSaid, both
            // here and in SweepOutageExits.
            lock (book)
            {
                verdict = _outageExits.Fired(position.Symbol, kind, up, now, lastPrice, level, out first, maxLoss);
            }

            switch (verdict)
            {
                case BrokeragePlusV2.OutageExitVerdict.Send:
                    return true;

                case BrokeragePlusV2.OutageExitVerdict.Hold:
                    // A held exit must not leave forced-exit flags behind. Only SendPastMaxLoss
                    // sets them.
                    position.ForcedStopExit = false;
                    position.NeverReverse = false;
                    // FirstRefusedUtc equals now only on the call that first refused this exit.
                    // Later refusals of the same exit stay silent.
                    if (first.FirstRefusedUtc == now)
                    {
                        //one journal line per held exit
                        _journal?.Write(_account, BrokeragePlusV2.OutageExitBook.HeldText(first, _account.Broker.Name()));
                    }
                    return false;

                // The exit goes out now that it is allowed, but a note records that it had been
                // held.
                case BrokeragePlusV2.OutageExitVerdict.SendLate:
                    _journal?.Write(_account, BrokeragePlusV2.OutageExitBook.SendLateText(first, lastPrice));
                    return true;

                case BrokeragePlusV2.OutageExitVerdict.SendPastMaxLoss:
                    // Once max loss is passed, the exit is forced and the position must not
                    // reverse into a new trade.
                    position.ForcedStopExit = true;
                    position.NeverReverse = true;
                    _journal?.Write(_account, BrokeragePlusV2.OutageExitBook.MaxLossLateText(first, _account.Broker.Name(), position.MaxLossPerTradeDollars, BrokeragePlusV2.MoneyMachineLossLimits.OpenLoss(position.EntryPrice, lastPrice, position.Shares, position.ShortPosition), now));
                    return true;

                case BrokeragePlusV2.OutageExitVerdict.RebaseStop:
                    _journal?.Write(_account, BrokeragePlusV2.OutageExitBook.RebaseText(first, lastPrice));
                    // Marks the position closed locally and sends no order. The remaining max-loss
                    // allowance is parked in _outageRebase, and SweepOutageExits later reopens the
                    // symbol from the broker's position with that allowance.
                    position.Open = false;
                    position.ExitTime = GuiEnvironment.GetNowInMarketTimeZone();
                    decimal maxLossLeft = BrokeragePlusV2.OutageExitBook.MaxLossLeft(position.MaxLossPerTradeDollars, BrokeragePlusV2.MoneyMachineLossLimits.OpenLoss(position.EntryPrice, lastPrice, position.Shares, position.ShortPosition));
                    lock (book)
                    {
                        _outageRebase[position.Symbol] = maxLossLeft;
                    }
                    return false;

                case BrokeragePlusV2.OutageExitVerdict.SkipLevel:
                    _journal?.Write(_account, BrokeragePlusV2.OutageExitBook.SkipLevelText(first));
                    // profitTakeLevel stays at its default of -1 for exits that are not profit
                    // takes. For a skipped level 2, ProfitTakesTaken becomes 3, so that level is
                    // not tried again.
                    if (profitTakeLevel >= 0)
                        position.ProfitTakesTaken = profitTakeLevel + 1;
                    return false;

                case BrokeragePlusV2.OutageExitVerdict.Suppress:
                    bool said;
                    lock (book)
                    {
                        // Add returns true only the first time a refused exit is seen, so each
                        // suppressed exit is journaled once. SweepOutageExits removes dropped
                        // exits from this set.
                        said = _outageSuppressSaid.Add(first);
                    }
                    if (said)
                        _journal?.Write(_account, BrokeragePlusV2.OutageExitBook.SuppressText(first));
                    return false;

                default:
                    // Any other verdict holds the exit.
                    return false;
            }
        }

        /// <summary>
        /// Asks ExitMayGo about a protective stop exit, at the level the price crossed.
        /// </summary>
        private bool ProtectiveExitMayGo(MoneyMachineSymbolPositionClass position, double lastPrice)
        {
            double? level;
            // ProtectiveExit picks the exit kind and the crossed level from the side, the last
            // price, the stop and the forced stop.
            BrokeragePlusV2.OutageExitKind kind = BrokeragePlusV2.OutageExitBook.ProtectiveExit(position.ShortPosition, lastPrice, position.StopPrice, position.ForcedStopPrice, out level);
            return ExitMayGo(position, kind, lastPrice, level);
        }

        /// <summary>
        /// Sweeps the held exits, puts rebased positions back on the books with the max loss
        /// they have left, and journals the exits that were dropped.
        /// </summary>
        private void SweepOutageExits()
        {
            // The rebase list is copied and cleared under the lock, so a RebaseStop that lands
            // during the broker calls below waits for the next sweep instead of being lost.
            var rebase = new List<KeyValuePair<string, decimal>>();
            List<KeyValuePair<BrokeragePlusV2.RefusedExit, BrokeragePlusV2.OutageExitDropped>> dropped;

            bool up = SessionBrokerUp();
            lock (_outageExits)
            {
                rebase.AddRange(_outageRebase);
                _outageRebase.Clear();

                // The book is told whether the broker is up, the time, and how to check whether a
                // symbol still has an open position here. It returns the held exits it drops,
                // together with the reason for each.
                dropped = _outageExits.Sweep(up, DateTime.UtcNow,
                    symbol => _moneyMachineSymbolPositions.Any(x => x != null && x.Open && x.Symbol == symbol));

                // Forgetting dropped exits here lets a later suppression of the same exit be
                // journaled again.
                foreach (var kvp in dropped)
                    _outageSuppressSaid.Remove(kvp.Key);
            }

            foreach (var taken in rebase)
            {
                // This runs outside the lock. A symbol with no broker position, or with zero
                // shares, has nothing left to manage and is skipped.
                var brokerPosition = GetPosition(taken.Key, SessionUserAccountId, SessionBrokerInternalCode);
                if (null == brokerPosition || decimal.Zero == brokerPosition.Shares)
                    continue;

                AddNonManagedPosition(brokerPosition);

                var symbolPosition = _moneyMachineSymbolPositions.Find(x => x != null && x.Open && x.Symbol == taken.Key);
                // The reopened position keeps only the allowance that was left at rebase time, not
                // the full max loss per trade.
                if (null != symbolPosition)
                    symbolPosition.MaxLossPerTradeDollars = taken.Value;
            }

            foreach (var kvp in dropped)
            {
                string text = BrokeragePlusV2.OutageExitBook.DroppedText(kvp.Key, kvp.Value);
                // A null text means the drop needs no journal line.
                if (null != text)
                    _journal?.Write(_account, text);
            }
        }

        private void BringTreemapToFront()
        {
            // Activation only applies while the treemap control is alive and hosted in a
            // WindowDocumentDock.
            if (_chromiumTreemapControl != null && _chromiumTreemapControl.IsDisposed == false && _chromiumTreemapControl.ParentForm is WindowDocumentDock)
            {
                ((WindowDocumentDock)(_chromiumTreemapControl.ParentForm)).Activate();
            }
        }

        private void BringHostToFront()
        {
            if (_host.IsAlive == true)
            {
                // BeginInvoke moves the activation onto the host's thread without waiting for it
                // to finish.
                _host.BeginInvoke(new Action(() =>
                {
                    _host.Activate();
                }));
            }
        }

        public CyleNia.TIProGUI.RealTimeStockRace.IMoneyMachineRace RealTimeStockRaceForm { get => _realTimeStockRaceForm; set => _realTimeStockRaceForm = value; }

        /// <summary>
        /// Attaches to an open race form that can take a money machine and is not attached
        /// yet - only to a running one when raceMustBeRunning is set.
        /// </summary>
        private bool AttachToRaceForm(bool raceMustBeRunning)
        {
            //ToList() so that the race sitting down while we iterate cannot break the loop
            foreach (var openForm in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
            {
                // A form is a candidate only if it is a money machine race that is not replaying,
                // can attach, and is not attached to another session.
                if (openForm is CyleNia.TIProGUI.RealTimeStockRace.IMoneyMachineRace &&
                    !((CyleNia.TIProGUI.RealTimeStockRace.IMoneyMachineRace)openForm).Replaying &&
                    ((CyleNia.TIProGUI.RealTimeStockRace.IMoneyMachineRace)openForm).CanAttachToMoneyMachine &&
                    !((CyleNia.TIProGUI.RealTimeStockRace.IMoneyMachineRace)openForm).AttachedToMoneyMachine)
                {
                    // The first form that qualifies wins. With raceMustBeRunning set, forms whose
                    // race has not started are passed over.
                    if (!raceMustBeRunning || (raceMustBeRunning && ((CyleNia.TIProGUI.RealTimeStockRace.IMoneyMachineRace)openForm).RaceRunning))
                    {
                        _realTimeStockRaceForm = openForm as CyleNia.TIProGUI.RealTimeStockRace.IMoneyMachineRace; //there may be more than one race form open, "raceMustBeRunning" should be used when multiple race forms are open
                        // The stop column is requested before the form is marked as attached.
                        AskRaceForStopColumn();
                        _journal.Write(_account, "Attached to " + _realTimeStockRaceForm.Text + " Race form.");
                        _realTimeStockRaceForm.AttachedToMoneyMachine = true;
                        break;
                    }
                }
            }

            // The result reflects _realTimeStockRaceForm rather than the loop, so an earlier
            // attachment that is still alive also returns true.
            return _realTimeStockRaceForm != null && !_realTimeStockRaceForm.IsDisposed && _realTimeStockRaceForm.AttachedToMoneyMachine;
        }

        /// <summary>
        /// Asks the attached race to also fetch the column of the custom stop filter.
        /// </summary>
        private void AskRaceForStopColumn()
        {
            // Nothing is requested when there is no race form or when the custom stop filter code
            // is blank.
            string filterCode = _moneyMachineSettings?.CustomStopFilterCode;
            if (_realTimeStockRaceForm == null || string.IsNullOrWhiteSpace(filterCode))
                return;
            _realTimeStockRaceForm.AlsoFetch(filterCode);
        }

        private bool CheckForAttachedRaceForm()
        {
            // This is the same test AttachToRaceForm uses for its result, without searching for a
            // form.
            return _realTimeStockRaceForm != null && !_realTimeStockRaceForm.IsDisposed && _realTimeStockRaceForm.AttachedToMoneyMachine;
        }

        private bool OpenRaceCloudLink()
        {
            // True means the import request was sent, not that the race form loaded. The form is
            // built later in RaceLoadImportCommandResponse.
            if (!string.IsNullOrEmpty(_moneyMachineSettings.CloudLink))
            {
                _journal.Write(_account, string.Format("Launching Race form."));
                string cloudLink = CyleNia.TIProGUI.LoadFromCloud.ScrubCloudLink(_moneyMachineSettings.CloudLink);
                var d = CyleNia.ServerConnection.TalkWithServer.CreateMessage("command", "cloud_import", "code", cloudLink);
                RaceSendLoadImportCommand(d);
                return true;

            }
            return false;
        }

        private void RaceSendLoadImportCommand(object command)
        {
            // The command is also passed as the client id, so that a null reply can resend the
            // same message.
            _sendManager.SendMessage((Dictionary<string, byte[]>)command, RaceLoadImportCommandResponse, false, command);
        }

        private void RaceLoadImportCommandResponse(byte[] body, object clientId)
        {
            // Once the host aborts the race load, replies are dropped and no resend happens.
            if (_host.RaceLoadAborted)
                return;

            if (null == body)
            {
                // A null body resends the request. This repeats until a body arrives or the load
                // is aborted.
                RaceSendLoadImportCommand(clientId);
            }
            else
            {
                // The layout is built on the host's thread, since it creates and shows forms.
                _host.BeginInvoke((Action)delegate () { RaceLoadImportCommandResponse(body); });
            }
        }

        private void RaceLoadImportCommandResponse(byte[] body)
        {
            // The LAYOUT node sits under the reply's first child. Its inner text is itself an XML
            // document and is parsed again below.
            var layoutNode = CyleNia.XML.XmlHelper.Node(CyleNia.XML.XmlHelper.Node(CyleNia.XML.XmlHelper.Get(body), 0), "LAYOUT");
            bool clearPrevious = CyleNia.XML.XmlHelper.Property(layoutNode, "CLEAR_PREVIOUS", false);
            bool fillScreen = CyleNia.XML.XmlHelper.Property(layoutNode, "FILL_SCREEN", false);

            var doc = CyleNia.XML.XmlHelper.Get(Encoding.UTF8.GetBytes(CyleNia.XML.XmlHelper.Text(layoutNode, "")));
            if (doc == null)
            {
                StringBuilder message = new StringBuilder("Unable to load this item.");
                // An empty layout text is reported as not found; any other text that failed to
                // parse is reported as corrupted.
                if (CyleNia.XML.XmlHelper.Text(layoutNode, "") == "")
                    message.Append(" (Not found.)");
                else
                    message.Append(" (Corrupted.)");

                CyleNia.TIProGUI.OkForm form = new CyleNia.TIProGUI.OkForm("Race Load from Cloud Failure", message.ToString());
                form.ShowDialog();
            }
            else
            {
                var mainNode = doc.DocumentElement;
                bool fromLayout = false;
                fromLayout = CyleNia.TIProGUI.LayoutManager.Instance().ContainsDockPanelForm(mainNode);
                // A layout holding dock panel forms first clears the focused dock panel form
                // before it is restored.
                if (fromLayout)
                {
                    CyleNia.TIProGUI.LayoutManager.Instance().DockPanelFormFocused = null;
                }
                CyleNia.TIProGUI.LayoutManager.Instance().Restore(mainNode, clearPrevious, fillScreen, fromLayout, "", "", -100, false);
            }
        }

        /// <summary>
        /// Returns a status string: "notstarted" when already running, when the market is closed
        /// today, while the broker initializes or when an error is thrown; "savesettings" with no
        /// filter code; "noconfig" with no config and no other entry source; "pendingstart" when
        /// the timer is armed; and otherwise whatever StartAutoTradingOnAccount returns.
        /// </summary>
        public string StartAutoTrading(CyleNia.TIProGUI.RealTimeStockRace.IMoneyMachineRace realTimeStockRaceForm = null)
        {
            string result = "notstarted";

            try
            {
                if (!_autoTradingRunning && GuiEnvironment.IsMarketOpenToday())
                {
                    if (_moneyMachineSettings.FilterCode == null)
                        result = "savesettings";
                    else if (string.IsNullOrEmpty(_moneyMachineSettings.Config) && _moneyMachineSettings.UsePriceAlertsForEntry == false && _moneyMachineSettings.UseRaceForEntry == false && _moneyMachineSettings.AutoAddManualPositions == false)
                    {
                        result = "noconfig";
                    }
                    else if (!_window.BrokerInitializing())
                    {
                        // Starts at once when the market is open and no start time is set, or when
                        // the start time has been reached. With StartTime at 09:45 and the time
                        // now 09:40, the timer branch is taken instead. With no start time and the
                        // market not yet open, the result stays "notstarted".
                        if ((GuiEnvironment.IsMarketOpenNow() && _moneyMachineSettings.StartTime == null) || (_moneyMachineSettings.StartTime != null && GuiEnvironment.GetNowInLocalTimeZone() >= _moneyMachineSettings.StartTime))
                        {
                            result = StartAutoTradingOnAccount(realTimeStockRaceForm);
                        }
                        else
                        {
                            //Deal with pending start property
                            if (GuiEnvironment.IsMarketOpenToday() && _moneyMachineSettings.StartTime != null)
                            {
                                if (realTimeStockRaceForm != null)
                                {
                                    _realTimeStockRaceForm = realTimeStockRaceForm; //we may want to start the session from the setup form - keep the race link for later
                                }

                                // The timer re-checks every five seconds until the start time is
                                // reached.
                                _startAutoTradingTimer = new System.Timers.Timer(5 * 1000);//5 seconds
                                _startAutoTradingTimer.Elapsed += _startAutoTradingTimer_Elapsed;
                                _startAutoTradingTimer.AutoReset = true;
                                _startAutoTradingTimer.Enabled = true;

                                result = "pendingstart";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged, and the result keeps the value it had when the exception
                // was thrown.
                CyleNia.Logging.TILogger.Error(ex.Message, ex, "MoneyMachineSessionClass.StartAutoTrading", _account.Broker.Name(), _moneyMachineSettings);
                if (GuiEnvironment.DevelopmentMode)
                {
                    _journal.Write(_account, ex.ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// Runs on a timer thread. Once the start time is reached, the start itself runs
        /// synchronously on the host's thread. On days the market is closed, a tick does nothing.
        /// </summary>
        private void _startAutoTradingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (GuiEnvironment.IsMarketOpenToday())
            {
                if (_moneyMachineSettings.StartTime != null && GuiEnvironment.GetNowInLocalTimeZone() >= _moneyMachineSettings.StartTime)
                {
                    _host.Invoke(new Action(() =>
                    {
                        // The timer is stopped before starting, so later ticks cannot start the
                        // session a second time.
                        _startAutoTradingTimer.Enabled = false;

                        string result = StartAutoTradingOnAccount();

                        if (_autoTradingRunning == false)
                            TimoForgetLiveStart();

                        if (result == "started")
                        {
                            _host.SessionStarted();
                        }
                        else if (result == "accountnotfound")
                        {
                            MessageBox.Show("Selected Money Machine account not found or not connected.", "CyleNia");
                        }
                        else if (result == "notstarted")
                        {
                            MessageBox.Show("Money Machine not started.", "CyleNia");
                        }
                    }));
                }
                else
                {
                    // Until the start time arrives, each tick tells the host the pending status
                    // may have changed.
                    _host.PendingStatusChanged();
                }
            }
        }

        private bool TimoNoShortToday(string symbol)
        {
            DateTime day;
            // True only when the symbol was recorded with today's market-time date. Entries from
            // earlier days count as false without being removed, and an empty or null symbol is
            // always false.
            return !string.IsNullOrEmpty(symbol) && _timoNoShortToday.TryGetValue(symbol, out day) && day == GuiEnvironment.GetNowInMarketTimeZone().Date;
        }

    }
}
