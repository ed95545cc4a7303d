/*
 * Handles the robot form's backfill, account lookup and timer work. Intraday backfill replies
 * arrive as XML whose CSV text becomes price bars for matching positions, and a "done" reply marks
 * history as complete. The requested and completed symbol lists, kept per broker, decide whether
 * symbol linking stays paused. Broker events for positions, accounts, allocation profiles and OCA
 * groups update shared collections. Timers drive a midnight reset that clears position state and
 * rearms itself, and a one-second refresh of the window title, which combines the connection part
 * set by UpdateConnectionTitle with the market status.
 */
#region Using Directives
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Speech.Synthesis;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml;

using CefSharp;
using CefSharp.WinForms;
using LumenWorks.Framework.IO.Csv;
using Newtonsoft.Json.Linq;
using DalneVia;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using WeifenLuo.WinFormsUI.Docking;
using static CyleNia.TIProData.TopListRequest;
using EvvoTia.Properties;
using Label = System.Windows.Forms.Label;
using LinkLabel = System.Windows.Forms.LinkLabel;
using MenuStrip = System.Windows.Forms.MenuStrip;
using TableLayoutPanel = System.Windows.Forms.TableLayoutPanel;
using Timer = System.Windows.Forms.Timer;
using CyleNia.XML;
using System.Runtime.CompilerServices;
#endregion Using Directives

namespace EvvoTia
{
    public partial class Robot : Form, ISaveLayout, IMainProgram, ICultureListener, IFont, ISnapToGrid, IAccountStatusChanged,
        Listener, IAcceptSymbolLinking, IHaveGrids, ICanRefreshNow, ISymbolLinkingChannel, IHandlesStrategies, ILoadedGlobalSettingsReceiver, ITradingHost
    {
        // Robot extensions functions

        private void IntradayBackfillResponse(byte[] body, object clientId)
        {
            // A null body is ignored. Only two reply kinds are acted on: a "result" with a
            // non-empty symbol carries CSV text for that symbol, and a "done" is handled only
            // while the backfill cancellation token is set.
            if (body != null)
            {
                string responseContent = Encoding.UTF8.GetString(body);
                XmlNode rootDoc = CyleNia.XML.XmlHelper.Get(body);
                XmlNode node = CyleNia.XML.XmlHelper.Node(rootDoc);
                string type = CyleNia.XML.XmlHelper.Property(node, "type", "");
                string symbol = CyleNia.XML.XmlHelper.Property(node, "symbol", "");

                if (type == "result" && symbol != "")
                {
                    string csv = CyleNia.XML.XmlHelper.Text(node);
                    ProcessBackfillCsv(symbol, csv);
                }
                else if (type == "done" && _profitBackfillCancellationToken != null)
                {
                    // Cancels the outstanding backfill request first, then records completion and
                    // redraws the profit charts, so the charts see ReceivedHistoricalData already
                    // true.
                    _sendManager.CancelMessage(_profitBackfillCancellationToken);
                    HistoricalBarDataComplete();
                    ReceivedHistoricalData = true;
                    UpdatePositionsProfitCharts();
                }
            }
        }

        private void ProcessBackfillCsv(string symbol, string csv)
        {

           
            List<Bar> bars = new List<Bar>();
            // Use CsvReader to parse the csv string
            using (TextReader reader = new StringReader(csv))
            {
                // The second argument tells CsvReader that the first row holds headers, so fields
                // can be read by column name below.
                using (CsvReader csvReader = new CsvReader(reader, true))
                {
                    string[] headers = csvReader.GetFieldHeaders();

                    while (csvReader.ReadNextRecord())
                    {
                        var myValues = new RowData();
                        // You can now access values by header name or index
                        for (int i = 0; i < headers.Length; i++)
                        {
                            // Copies every column of the row into a RowData keyed by header, so
                            // the typed getters below can read values by name with a default.
                            myValues.Data.Add(headers[i].ToString(), csvReader[headers[i]]);
                        }

                        // A missing or unparsable column falls back to 0, and the checks below
                        // then drop the row. For example, a row with START 0 or adjCLOSE 0 adds no
                        // bar.
                        double adjCLOSE = myValues.GetAsDouble("adjCLOSE", 0);
                        double start = myValues.GetAsDouble("START", 0);
                        DateTime? instant = null;
                        if (start > 0)
                        {
                            // START is read as seconds since the Unix epoch and truncated to a
                            // whole number before conversion.
                            instant = ServerFormats.FromTimeT((long)start);
                        }
                        if (instant != null && adjCLOSE > 0)
                        {
                            // Each bar uses the adjusted close for all four price arguments and 0
                            // for the last, so it carries a single price point per interval.
                            bars.Add(new Bar(instant.Value, adjCLOSE, adjCLOSE, adjCLOSE, adjCLOSE, 0));
                        }
                    }
                }
            }

            // Pass the received data to positions that use this symbol
            if (bars.Count > 0)
            {
                // Bars are added only when at least one row was valid, and the same list is handed
                // to every position with this symbol.
                foreach (var position in GetPositions(symbol))
                {
                    position.AddHistoricalBars(bars);
                }
            }
        }

        // This handles what happens when we receieve historical bar data
        private void HistoricalBarDataComplete()
        {
            // Iterates over a snapshot of the positions so the loop is not disturbed if the
            // collection changes meanwhile.
            var copyOfPositions = _positions.ToList();
            foreach (var position in copyOfPositions)
            {
                if (position != null && position.Broker != null)
                {
                    IBroker theBroker = position.Broker;
                    // A symbol is marked complete only for a broker that already has an entry in
                    // the completed map, and only once.
                    if (_historicalDataCompletedSymbols.ContainsKey(theBroker) && !_historicalDataCompletedSymbols[theBroker].Contains(position.Symbol))
                    {
                        _historicalDataCompletedSymbols[theBroker].Add(position.Symbol);
                    }
                }
            }
            // Linking stays paused until every requested symbol has completed. For example, with
            // requested {A,B} and completed {A}, linking stays paused.
            _symbolLinkingPaused = !HistoryCompletedForAll();
        }

        private bool HistoryCompletedForAll()
        {
            // Stays false when no broker is connected. Otherwise it is reassigned for each
            // connected broker in key order, so the value returned is the one computed for the
            // last connected broker.
            bool output = false;
            var copyOfBrokerConnected = _brokerConnected.Keys.ToList();
            foreach (var theBroker in copyOfBrokerConnected)
            {
                if (theBroker.IsConnected())
                {
                    // Both maps are indexed directly, so every connected broker must have an entry
                    // in each; a missing key throws.
                    List<string> symbolsRequested = _historicalDataRequestedSymbols[theBroker];
                    List<string> symbolsCompleted = _historicalDataCompletedSymbols[theBroker];
                    // True only when both lists hold the same symbols in equal numbers. For
                    // example, requested {A,B} and completed {B,A} give true, while completed {A}
                    // gives false.
                    output = symbolsRequested.All(symbolsCompleted.Contains) && symbolsRequested.Count == symbolsCompleted.Count;
                    // When more symbols completed than were requested, the extras are added to the
                    // requested list and the test is repeated. For example, requested {A} and
                    // completed {A,C} become requested {A,C}, which gives true.
                    if (symbolsCompleted.Count > symbolsRequested.Count)
                    {
                        foreach (var symbol in symbolsCompleted)
                        {
                            if (!symbolsRequested.Contains(symbol))
                                _historicalDataRequestedSymbols[theBroker].Add(symbol);
                        }
                        symbolsRequested = _historicalDataRequestedSymbols[theBroker];
                        output = symbolsRequested.All(symbolsCompleted.Contains) && symbolsRequested.Count == symbolsCompleted.Count;
                    }
                }
            }
            return output;
        }

        public bool IsInstrumentInMarketFeed(Instrument instrument)
        {
            bool output = false;
            var copyOfBrokerConnected = _brokerConnected.Keys.ToList();
            foreach (var theBroker in copyOfBrokerConnected)
            {
                // The instrument counts as in the feed only if a connected broker has started a
                // market feed that contains it; brokers without a feed entry are skipped.
                if (theBroker.IsConnected() && _startedMarketFeed.ContainsKey(theBroker) && _startedMarketFeed[theBroker].Contains(instrument))
                {
                    output = true;
                    break;
                }
            }
            return output;
        }
        int GetPostMarketMinutes()
        {
            return MarketHoursSettingsModel.POST_MARKET_MINUTES;
        }
        int GetPreMarketMinutes()
        {
            DateTime now = ServerFormats.Now;
            DateTime localOpen = GuiEnvironment.GetMarketOpenLocalTime(now);
            // Pre-market minutes apply only up to and including the local market open; after it, 0
            // is returned.
            if (now <= localOpen)
                return MarketHoursSettingsModel.PRE_MARKET_MINUTES;
            else
                return 0;
        }

        private void UpdateWindowTitle()
        {
            // The title is set on the UI thread, so this can be called from broker or timer
            // threads.
            MiscHelper.BeginInvokeIfRequired(this, delegate ()
            {
                string marketStatus = GuiEnvironment.GetMarketStatus();
                string privacyPart = "";
                if (_privacyMode)
                    privacyPart = " *PRIVACY ENABLED*";
                // For example, in privacy mode while connected this gives the display name, then "
                // *PRIVACY ENABLED*", then ": Connected - " and the market status.
                this.Text = $"{FORM_DISPLAY_NAME}{privacyPart}{_connectionTitlePart} - {marketStatus}";
                if (_dockPanelMode)
                {
                    // In dock panel mode the hosting form shows the same title as this form.
                    Form parentDockPane = (Form)this.Parent;
                    if (parentDockPane != null)
                        parentDockPane.Text = this.Text;
                }
            });

        }

        /// <summary>
        /// Only sets the connection part of the title; it appears the next time UpdateWindowTitle
        /// runs, which the one-second exit timer does.
        /// </summary>
        private void UpdateConnectionTitle()
        {
            List<string> connectedBrokers = new List<string>();
            var copyOfBrokerConnected = _brokerConnected.Keys.ToList();
            foreach (var broker in copyOfBrokerConnected)
            {
                if (broker.IsConnected())
                {
                    connectedBrokers.Add(broker.Name());
                }
            }
            // One connected broker is enough for ": Connected"; the broker names gathered above
            // are only counted.
            if (connectedBrokers.Count > 0)
            {
                _connectionTitlePart = ": Connected";
            }
            else
            {
                _connectionTitlePart = ": Disconnected";
            }
        }
        private void Broker_AllocationProfilesReceived(IBroker broker, List<string> profiles)
        {
            // A later profile list for the same broker replaces the earlier one rather than being
            // merged.
            if (ALLOCATION_PROFILES.ContainsKey(broker))
            {
                ALLOCATION_PROFILES[broker] = profiles;
            }
            else
            {
                ALLOCATION_PROFILES.Add(broker, profiles);
            }
        }

        private void UpdateInstrument(Instrument instrument)
        {
            var copyOfBrokerConnected = _brokerConnected.Keys.ToList();
            foreach (var tempBroker in copyOfBrokerConnected)
            {
                // The instrument is passed to every broker in the map, whether or not it is
                // connected.
                tempBroker.InstrumentUpdate(instrument);
            }
        }

        // Gets called when we have received end message for positions from broker
        private void Broker_PositionsEnd(IBroker broker)
        {
            // Records that this broker's positions have all arrived before any history bookkeeping
            // is done.
            _receivedPositionsEnd[broker] = true;
            List<string> symbols = new List<string>();

            // Only positions belonging to this broker are considered; symbols are gathered once
            // each for the chart refresh at the end.
            List<Position> positionsForThisBroker = _positions.ToList().Where(x => x.Broker == broker).ToList();
            foreach (var position in positionsForThisBroker)
            {
                if (!symbols.Contains(position.Symbol))
                {
                    symbols.Add(position.Symbol);
                }

                // A symbol is added to the requested list only when this broker already has one,
                // and never twice.
                if (_historicalDataRequestedSymbols.ContainsKey(broker) && !_historicalDataRequestedSymbols[broker].Contains(position.Symbol))
                {
                    _historicalDataRequestedSymbols[broker].Add(position.Symbol);
                }
            }
            // With no positions there is no history to wait for, so linking is resumed straight
            // away and the history counts as complete (the daily profit charts wait for it; a
            // position opened later by a fill builds its profit bars as it goes).
            if (positionsForThisBroker.Count > 0)
            {
                RequestYesterdayCloseData(false);
                SetHoldingsSymbolList();
                SetOriginalPositionMetadata();
                UpdateSharedPositions();
                UpdateSharedOrders();
            }
            else
            {
                _symbolLinkingPaused = false;
                ReceivedHistoricalData = true;
                UpdatePositionsProfitCharts();
            }
            foreach (string symbol in symbols)
            {
                // Each chart is redrawn once per distinct symbol, whichever branch ran above.
                RefreshCharts(symbol);
            }
        }

        /// <summary>
        /// For each position, finds executions for its symbol across all brokers and takes the one
        /// with the latest fill time; positions with no execution are left unchanged.
        /// </summary>
        private void SetOriginalPositionMetadata()
        {
            foreach (var position in _positions.ToList())
            {
                List<TradeExecution> positionStartExecutions = _executions.ToList().Where(x => x.Symbol == position.Symbol).OrderByDescending(x => x.FillTime).ToList();
                if (positionStartExecutions.Count > 0)
                {
                    TradeExecution startExecution = positionStartExecutions[0];
                    // The chosen fill time becomes the position's creation time.
                    position.Created = startExecution.FillTime;
                    // Only a flat position gets MostRecentShares, taken from the fill's shares
                    // with the sign set by its buy flag.
                    if (position.Shares == 0)
                    {
                        position.MostRecentShares = (startExecution.IsBuy) ? startExecution.Shares * -1 : startExecution.Shares;
                    }
                    string originalOrderId = startExecution.OrderReference;
                    // The fill's order reference is matched against the "ID" column of the current
                    // AI trades, and the first match becomes the position's row data.
                    List<RowData> matchingTrades = GuiEnvironment.CurrentAiTrades.ToList().Where(x => x.GetAsString("ID", "") == originalOrderId).ToList();
                    if (matchingTrades.Count > 0)
                    {
                        position.RowData = matchingTrades[0];
                    }
                }
            }
        }

        private void SetHoldingsSymbolList()
        {
            // The list is expected to exist; its result is used without a null check.
            ListManager.List list = ConnectionMaster.ListManager.Find(_holdingsSymbolListId);
            list.Name = _holdingsSymbolListName;
            HashSet<string> symbols = new HashSet<string>();
            // Replaces the list contents with an empty set first, so symbols of positions that are
            // gone do not remain.
            list.SetAllSymbols(symbols);
            foreach (var position in _positions.ToList())
            {
                list.AddSymbol(position.Symbol);
            }
        }

        private void SetAuthorizedStatus()
        {
            // Every open, undisposed single-control form and every child tab control that
            // implements IAccountStatusChanged is told about the new status before the strategy
            // alerts are adjusted.
            var forms = Application.OpenForms.OfType<FormWithSingleControl>().Where(x => !x.IsDisposed).ToList();
            foreach (var form in forms)
            {
                if (form is IAccountStatusChanged)
                    ((IAccountStatusChanged)form).onAccountStatusChanged();
            }

            foreach (TITabPageWithSingleControl childControl in this._childControls)
            {
                if (childControl != null)
                {
                    if (childControl.TheControl is IAccountStatusChanged)
                        ((IAccountStatusChanged)childControl.TheControl).onAccountStatusChanged();

                }
            }

            // An empty authorization set leaves the strategies as they are, since it gives no
            // verdict either way.
            if ((GuiEnvironment.Authorizations.Count == 0))
            {
                // Do nothing
            }
            else if ((GuiEnvironment.Authorizations.ContainsKey("oddsmaker") && GuiEnvironment.Authorizations["oddsmaker"]))
            {
                // With the "oddsmaker" authorization granted, each non-null alert is assigned back
                // through its property setter with its current value.
                var allStrategies = _strategies.ToList();
                foreach (var strategy in allStrategies)
                {
                    if ((strategy.MainAlerts != null))
                    {
                        strategy.MainAlerts = strategy.MainAlerts;
                    }
                    if ((strategy.ExitAlerts != null))
                    {
                        strategy.ExitAlerts = strategy.ExitAlerts;
                    }
                }
            }
            else if (GuiEnvironment.Authorizations.Count != 0)
            {
                // Any other non-empty authorization set stops and drops the main and exit alerts
                // of every strategy.
                var allStrategies = _strategies.ToList();
                foreach (var strategy in allStrategies)
                {
                    if ((strategy.MainAlerts != null))
                    {
                        strategy.MainAlerts.Stop();
                        strategy.MainAlerts = null;
                    }
                    if ((strategy.ExitAlerts != null))
                    {
                        strategy.ExitAlerts.Stop();
                        strategy.ExitAlerts = null;
                    }
                }
            }

            // The controls are changed synchronously on the UI thread, because they belong to this
            // form.
            MiscHelper.InvokeIfRequired(this, delegate
            {
                if (ConnectionMaster.LoginManager.AccountStatus == AccountStatus.Connected)
                {
                    this.lblMessage.Text = _marketingMessage;
                    // Full access needs a non-demo login and a true "robot" authorization; demo
                    // logins and other subscriptions get the marketing panel instead, with the
                    // link shown only for the latter.
                    if (!ConnectionMaster.LoginManager.IsDemo && GuiEnvironment.Authorizations.ContainsKey("robot") && GuiEnvironment.Authorizations["robot"])
                    {
                        this.pnlMarketing.SendToBack();
                        this.linkLabel.Visible = false;
                        this.menuStrip1.Visible = true;
                    }
                    else if (ConnectionMaster.LoginManager.IsDemo)
                    {
                        this.pnlMarketing.BringToFront();
                        this.menuStrip1.Visible = false;
                        this.lblMessage.Text = "This feature is not available with Demo accounts.";
                        this.linkLabel.Visible = false;
                    }
                    else
                    {
                        this.pnlMarketing.BringToFront();
                        this.menuStrip1.Visible = false;
                        this.lblMessage.Text = "This feature is not available with your subscription.";
                        this.linkLabel.Visible = true;
                    }
                }
                else
                {
                    // When not connected the menu is left as it was; only the panel, message and
                    // link change.
                    this.pnlMarketing.BringToFront();
                    this.lblMessage.Text = "No Connection";
                    this.linkLabel.Visible = false;
                }
            });
        }

        private void Broker_AccountsComplete(IBroker broker)
        {
            AddMessage("Received accounts complete event.", "fileonly");
            // This sometimes responds to the accounts that were received not the event broker has having been received
            LinkStrategiesWithAccounts();
        }

        private void LinkStrategiesWithAccounts()
        {
            // Only strategies that name an account but have none linked are filled in; a name that
            // still matches nothing leaves the account null until the next accounts-complete
            // event.
            var strategies = _strategies.ToList();
            foreach (var tempStrategy in strategies)
            {
                if (!string.IsNullOrEmpty(tempStrategy.AccountName) && tempStrategy.Account == null)
                {
                    tempStrategy.Account = GetAccount(tempStrategy.AccountName);
                }
            }
        }

        public Account GetAccount(string accountName)
        {
            var accounts = _accounts.ToList();
            foreach (var account in accounts)
            {
                // Returns the first account in list order that matches by name or privacy name,
                // or, for the two simulated account names, the account named "SIM MAIN". For
                // example, asking for "TI Paper Trading" returns "SIM MAIN" unless an earlier
                // account carries that exact name.
                if ((account.Name == accountName) || (account.PrivacyName == accountName))
                {
                    return account;
                }
                if ((accountName == "Simulated Trading Default") || (accountName == "TI Paper Trading"))
                {
                    if (account.Name == "SIM MAIN")
                    {
                        return account;
                    }
                }
            }
            return null;
        }

        public Account GetAccount(IBroker broker, int id)
        {
            var accounts = _accounts.ToList();
            foreach (var account in accounts)
            {
                // Both the user account id and the broker must match; null if none does.
                if ((account.UserAccountId == id) && (account.Broker == broker))
                {
                    return account;
                }
            }
            return null;
        }

        public Account GetAccount(IBroker broker, string accountName)
        {
            var accounts = _accounts.ToList();
            foreach (var account in accounts)
            {
                // Name or privacy name is matched only among this broker's accounts, so the same
                // name under another broker is not returned.
                if (account.Broker == broker)
                {
                    if ((account.Name == accountName) || account.PrivacyName == accountName)
                    {
                        return account;
                    }
                }
            }
            return null;
        }

        public IBroker GetBroker(string accountName)
        {
            IBroker broker = null;
            // Returns null when no account matches the name or the matching account has no broker.
            Account account = GetAccount(accountName);
            if (account != null)
            {
                if (account.Broker != null)
                {
                    broker = account.Broker;
                }
            }
            return broker;
        }

        public IBroker GetBroker(Account account)
        {
            IBroker broker = null;
            // A null account or an account without a broker both give null.
            if (account != null && account.Broker != null)
            {
                broker = account.Broker;
            }
            return broker;
        }

        #region Refreshing

        /// <summary>
        /// Interval between full chart refreshes triggered by market data ticks. From ChartGlobalSettings.Charts.
        /// </summary>
        private int CHART_REFRESH_THROTTLE_MS =>
            ChartGlobalSettings.Charts.CHART_PNL_REFRESH_THROTTLE_MS > 0
                ? ChartGlobalSettings.Charts.CHART_PNL_REFRESH_THROTTLE_MS
                : 1000;

        /// <summary>
        /// Returns true only if enough wall-clock time has passed since the last tick-driven refresh.
        /// Does NOT affect filled/cancelled order events which call RefreshCharts() directly.
        /// </summary>
        private bool ShouldRefreshChartsFromPriceTick()
        {
            RobotPerfLog.Log(this, "Performance Fix 2 - ShouldRefreshChartsFromPriceTick");
            // The lock makes the check and the time-stamp update one step, so two ticks arriving
            // together cannot both pass.
            lock (_chartRefreshThrottleLock)
            {
                DateTime now = DateTime.Now;
                // For example, with a 1000 ms throttle a tick 400 ms after the last refresh
                // returns false and leaves the stamp unchanged; a tick 1000 ms after returns true
                // and moves the stamp to now.
                if ((now - _lastChartRefreshFromPriceTick).TotalMilliseconds < CHART_REFRESH_THROTTLE_MS)
                    return false;
                _lastChartRefreshFromPriceTick = now;
                return true;
            }
        }

        #endregion Refreshing

        #region Alert Handling

        private void StartDailyResetTimer()
        {
            try
            {
                // Any earlier timer is stopped, unhooked and disposed first, so only one reset is
                // ever scheduled.
                if (_dailyResetTimer != null)
                {
                    _dailyResetTimer.Stop();
                    _dailyResetTimer.Tick -= _dailyResetTimer_Tick;
                    _dailyResetTimer.Dispose();
                    _dailyResetTimer = null;
                }
                _dailyResetTimer = new Timer();
                // The interval is in milliseconds. For example, 3600 seconds to midnight gives
                // 3,601,000: the seconds are truncated, so one is added and the reset runs after
                // midnight, not before.
                _dailyResetTimer.Interval = (GuiEnvironment.GetSecondsUntilMidnight() + 1) * 1000;
                LogMessage(new RobotMessage("StartDailyResetTimer called. Seconds until midnight: " + (_dailyResetTimer.Interval / 1000)), false);
                _dailyResetTimer.Tick += _dailyResetTimer_Tick;
                _dailyResetTimer.Enabled = true;
                _dailyResetTimer.Start();
            }
            catch (Exception ex)
            {
                // A failure is logged and leaves no timer running, so the daily reset stops until
                // this method runs again.
                AddMessage("Error on StartDailyResetTimer routine: " + ex.Message + ", st=" + ex.StackTrace, "N/A", true);
            }
        }

        private void _dailyResetTimer_Tick(object sender, EventArgs e)
        {
            LogMessage(new RobotMessage("Daily Reset - " + _positions.Count + " positions before reset."), false);
            // The reset runs before the timer is rearmed, so the next interval is measured from
            // just after midnight.
            DailyReset();
            StartDailyResetTimer();
            LogMessage(new RobotMessage("Daily Reset Complete - " + _positions.Count + " positions after reset."), false);
        }

        // Clears the position collection and settings that pertain to positions. Is called on the daily reset
        private void DailyReset()
        {
            // The clearing runs on the UI thread, the same thread that handles UI events which
            // read these collections.
            MiscHelper.BeginInvokeIfRequired(this, delegate ()
            {
                try
                {
                    // Positions, executions, orders, yesterday-close requests, the profit summary,
                    // the instrument map and share totals are all emptied so the new day starts
                    // with no carried-over state.
                    _positions.Clear();
                    _executions.Clear();
                    _orders.Clear();
                    _requestedYesterdayClose.Clear();
                    _profitContinuum.Reset();
                    _positionsByInstrument.Clear();
                    _sharesTraded.Clear();
                    // Return to initial state
                    var copyOfBrokerConnected = _brokerConnected.Keys.ToList();
                    foreach (var tempBroker in copyOfBrokerConnected)
                    {
                        // Only connected brokers are reset, but every broker's end flags and
                        // symbol lists go back to their initial state, which makes history and
                        // positions get requested afresh.
                        if (tempBroker.IsConnected())
                            tempBroker.ResetConnection();
                        _receivedPositionsEnd[tempBroker] = false;
                        _receivedExecutionsEnd[tempBroker] = false;
                        if (_historicalDataCompletedSymbols.ContainsKey(tempBroker))
                            _historicalDataCompletedSymbols[tempBroker].Clear();
                        if (_historicalDataRequestedSymbols.ContainsKey(tempBroker))
                            _historicalDataRequestedSymbols[tempBroker].Clear();
                        // Only if the property exists should we clear it
                        if (_startedMarketFeed.ContainsKey(tempBroker))
                            _startedMarketFeed[tempBroker].Clear();
                    }
                    // Applies the cleared executions-end state, as the per-broker flags above were
                    // all reset to false.
                    UpdateReceivedExecutionsEnd(false);
                }
                catch (Exception ex)
                {
                    AddMessage("Error on DailyReset routine: " + ex.Message + ", st=" + ex.StackTrace, "N/A", true);
                }
            });

        }

        #endregion Alert Handling

        #region Advanced Exit

        private void StartExitTimer()
        {
            // A new timer is created on each call; its only job is to refresh the window title
            // each second.
            _advancedExitTimer = new Timer();
            _advancedExitTimer.Interval = 1000;
            _advancedExitTimer.Tick += _advancedExitTimer_Tick;
            _advancedExitTimer.Enabled = true;
            _advancedExitTimer.Start();
        }

        private void _advancedExitTimer_Tick(object sender, EventArgs e)
        {
            UpdateWindowTitle();
        }

        /// <summary>
        /// These IMainProgram members are implemented explicitly and return empty strings, false or
        /// null, so callers through the interface get no app name, dock panel or layout manager.
        /// </summary>
        string IMainProgram.AppNameInternal => "";

        bool IMainProgram.DockPanelMode => false;

        string IMainProgram.MainDockPanelName => "";

        string IMainProgram.MainDockPanelTitle => "";

        LayoutManager IMainProgram.LayoutManager => null;

        /// <summary>
        /// Controls passed in are ignored.
        /// </summary>
        void IMainProgram.AddMonitorControl(Control control)
        {
        }

        private void backgroundAlertProcessor_DoWork(object sender, DoWorkEventArgs e)
        {
            // Blocks the background worker thread indefinitely until the alert queue signal is
            // set, then returns, which ends the worker's run.
            _alertQueueSignal.WaitOne(-1);
        }

        #endregion Advanced Exit

        private void AddProfitLossSummary()
        {
            // The summary is given the robot's position collection and placed in column 0, row 1
            // of the layout, with visibility taken from the saved setting.
            _profitContinuum = new ProfitContinuum();
            _profitContinuum.Positions = _positions;
            _profitContinuum.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            this.tableLayoutPanel2.Controls.Add(_profitContinuum, 0, 1);
            _profitContinuum.Visible = _showProfitContinuum;
        }

        private void SetupDiscretionaryStrategies()
        {
            // The long and short discretionary strategies differ only in direction, id ("1" and
            // "-1") and name, and both raise alerts through the same handler.
            _manualLongStrategy = new TradingStrategy(this.ConnectionMaster);
            _manualLongStrategy.Long = true;
            _manualLongStrategy.Name = "Discretionary Long";
            _manualLongStrategy.Id = "1";
            _manualLongStrategy.onNewAlertReceived += Robot_onNewAlertReceived;
            _manualShortStrategy = new TradingStrategy(this.ConnectionMaster);
            _manualShortStrategy.Long = false;
            _manualShortStrategy.Id = "-1";
            _manualShortStrategy.Name = "Discretionary Short";
            _manualShortStrategy.onNewAlertReceived += Robot_onNewAlertReceived;
        }

        private void OnApplicationExit(object sender, EventArgs e)
        {
            // Runs the same cleanup as closing the form when the application itself exits.
            PreCloseCleanup();
        }

        private void broker_OcaGroupReceived(IBroker broker, OcaGroup ocaGroup)
        {
            // The OCA list is changed on the UI thread, and a group already present is not added
            // again, though the receipt is still logged.
            MiscHelper.InvokeIfRequired(this, delegate ()
            {
                if (!_ocaGroups.Contains(ocaGroup))
                {
                    _ocaGroups.Add(ocaGroup);
                }
                LogMessage(new RobotMessage("Received ocaGroup from broker " + broker.ToString() + ": " + ocaGroup.Name), true);
            });
        }

        public void CultureChanged()
        {
        }

        public void selectTheFont()
        {
            // The global font is applied to the form and menu, then passed on to each child tab
            // control with its widget type.
            this.Font = GuiEnvironment.FontSettings;
            this.menuStrip1.Font = this.Font;

            foreach (TITabPageWithSingleControl childControl in this._childControls)
            {
                if (childControl != null)
                {
                    SelectTheFontTabControl(childControl.TheControl, childControl.WidgetType);
                }
            }
            // When docked, the form is resized to its host's bounds less one pixel in each
            // direction.
            if ((this.Parent != null) && this.Parent is DockContent)
            {
                this.Height = this.Parent.Bottom - this.Parent.Top - 1;
                this.Width = this.Parent.Right - this.Parent.Left - 1;
            }
        }

        private void ApplyQuoteToInstrument(Instrument instrument, decimal price, PriceType priceType)
        {
            try
            {
                // Quotes are applied to the tracked stock instrument for the symbol, not to the
                // incoming object; if no tracked instrument comes back, the resulting exception is
                // logged.
                Instrument trackedInstrument = GetInstrument(instrument.Symbol, "STK");
                // Only the price named by priceType is updated; other price types leave every
                // price untouched.
                switch (priceType)
                {
                    case PriceType.Last:
                        trackedInstrument.Last = price;
                        break;

                    case PriceType.Ask:
                        trackedInstrument.Ask = price;
                        break;

                    case PriceType.Bid:
                        trackedInstrument.Bid = price;
                        break;
                }

                // Sizes and the quote time are always copied from the incoming instrument,
                // whatever price type arrived.
                trackedInstrument.AskSize = instrument.AskSize;
                trackedInstrument.BidSize = instrument.BidSize;
                trackedInstrument.QuoteUpdated = instrument.QuoteUpdated;
            }
            catch (Exception ex)
            {
                AddMessage("Got exception in ApplyQuoteToInstrument: " + ex.Message + ", st=" + ex.StackTrace, "N/A", true);
            }
        }

        private void ApplyQuoteToInstrumentNew(Instrument instrument, decimal? last, decimal? bid, decimal? ask)
        {
            try
            {
                Instrument trackedInstrument = GetInstrument(instrument.Symbol, "STK");
                // Each non-null price is applied. A missing bid or ask falls back to the last
                // price. For example, last 10.5, bid null and ask 10.6 give Bid 10.5 and Ask 10.6.
                if (last != null)
                {
                    trackedInstrument.Last = last.Value;
                }
                if (bid != null)
                {
                    trackedInstrument.Bid = bid.Value;
                }
                else if (last != null)
                {
                    trackedInstrument.Bid = last.Value;
                }
                if (ask != null)
                {
                    trackedInstrument.Ask = ask.Value;
                }
                else if (last != null)
                {
                    trackedInstrument.Ask = last.Value;
                }
                // With all three prices null, only the sizes and quote time change.
                trackedInstrument.AskSize = instrument.AskSize;
                trackedInstrument.BidSize = instrument.BidSize;
                trackedInstrument.QuoteUpdated = instrument.QuoteUpdated;
            }
            catch (Exception ex)
            {
                AddMessage("Got exception in ApplyQuoteToInstrument: " + ex.Message + ", st=" + ex.StackTrace, "N/A", true);
            }
        }

        private void CancelOpenEntryOrders(Instrument instrument)
        {
            // Takes every order in the snapshot whose instrument equals the argument and cancels
            // each through the broker that owns that order, marking the cancel as automatic.
            var instOrders = _orders.ToList().Where(x => x.Instrument == instrument).ToList();
            foreach (TradeOrder tempOrder in instOrders)
            {
                tempOrder.Broker.CancelOrder(tempOrder, TradeOrderSource.Auto);
                LogMessage(new RobotMessage("Cancelling entry order for " + instrument.Symbol +
                    " CancelPrevious variable was 1 order id=" + tempOrder.OrderId), false);
            }
        }
    }
}
