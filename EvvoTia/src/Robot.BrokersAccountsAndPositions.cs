/*
 * Connects broker plugins to this trading window and keeps its account, position and instrument
 * lists in step with broker events. Broker plugins are loaded from DLLs and registered in several
 * per-broker dictionaries. Each broker then gets a menu entry and a panel row whose clicks connect
 * or disconnect it, through the BrokeragePlusV2 engine when one exists and otherwise through the
 * broker itself. Account updates add the account to `_accounts`, copy the new value onto it,
 * rebuild the chart-trade account list and send the value to the server at a throttled rate.
 * Position updates pick a strategy and register the instrument. They then look up a smart stop,
 * index the position by instrument and account, and either queue it while its broker is connecting
 * or insert it into `_positions` on the UI thread. Charts and exit-price fields are refreshed
 * afterwards.
 */
using CefSharp;
using LumenWorks.Framework.IO.Csv;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Resources;
using System.Security.Cryptography;
using System.Speech.Synthesis;
using System.Timers;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using EvvoTia.BrokeragePlusV2;
using EvvoTia.Properties;
using DalneVia;
using DalneVia.Clients;
using DalneVia.Clients.MarketData;
using DalneVia.Models;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.XML;
using static CyleNia.TIProGUI.GuiEnvironment;

namespace EvvoTia {
    public partial class Robot : Form, ISaveLayout, CyleNia.Extensions.IMainProgram, ICultureListener, IFont, ISnapToGrid, IAccountStatusChanged, TopListRequest.Listener, IAcceptSymbolLinking, IHaveGrids, ICanRefreshNow, ISymbolLinkingChannel, IHandlesStrategies, ILoadedGlobalSettingsReceiver, ITradingHost {
        /// <summary>
        /// For the given widget type, casts the control to the matching grid. If the cast succeeds
        /// and the grid is attached, it swaps the grid's bound lists for new ones and clears
        /// `AttachedToRobot`. A control of another type, or one already detached, is left as it is.
        /// Most branches hand over empty lists; the Strategies and Holly branches assign this
        /// form's own lists instead.
        /// </summary>
        private void UnattachListFromControl(Control control, BrokerManagerWidget widgetType) {
            if (widgetType == BrokerManagerWidget.Accounts) {
                AccountsGrid accountsGrid = control as AccountsGrid;
                if (accountsGrid != null && accountsGrid.AttachedToRobot) {
                    accountsGrid.Accounts = new BindingList<Account>();
                    accountsGrid.AttachedToRobot = false;
                }
            }
            else if (widgetType == BrokerManagerWidget.Executions) {
                ExecutionsGrid executionsGrid = control as ExecutionsGrid;
                if (executionsGrid != null && executionsGrid.AttachedToRobot) {
                    executionsGrid.Executions = new BindingListWithRemoving<TradeExecution>();
                    executionsGrid.Accounts = new BindingList<Account>();
                    executionsGrid.Strategies = new BindingListWithRemoving<TradingStrategy>();
                    executionsGrid.AttachedToRobot = false;
                }
            }
            else if (widgetType == BrokerManagerWidget.Messages) {
                MessagesGrid messagesGrid = control as MessagesGrid;
                if (messagesGrid != null && messagesGrid.AttachedToRobot) {
                    messagesGrid.Messages = new BindingList<RobotMessage>();
                    messagesGrid.AttachedToRobot = false;
                }
            }
            else if (widgetType == BrokerManagerWidget.MoneyMachineMessages) {
                MoneyMachineMessagesGrid moneyMachineMessagesGrid = control as MoneyMachineMessagesGrid;
                if (moneyMachineMessagesGrid != null && moneyMachineMessagesGrid.AttachedToRobot) {
                    moneyMachineMessagesGrid.Messages = new BindingList<MoneyMachineMessage>();
                    moneyMachineMessagesGrid.Accounts = new BindingList<Account>();
                    moneyMachineMessagesGrid.AttachedToRobot = false;
                }
            }
            else if (widgetType == BrokerManagerWidget.Orders) {
                OrdersGrid ordersGrid = control as OrdersGrid;
                if (ordersGrid != null && ordersGrid.AttachedToRobot) {
                    ordersGrid.Orders = new BindingListWithRemoving<TradeOrder>();
                    // The orders grid also loses its broker reference, not just its lists.
                    ordersGrid.Broker = null;
                    ordersGrid.Accounts = new BindingListWithRemoving<Account>();
                    ordersGrid.Strategies = new BindingListWithRemoving<TradingStrategy>();
                    ordersGrid.AttachedToRobot = false;
                }
            }
            else if (widgetType == BrokerManagerWidget.Summary) {
                TradingSummary tradingSummary = control as TradingSummary;
                if (tradingSummary != null && tradingSummary.AttachedToRobot) {
                    tradingSummary.Positions = new BindingListWithRemoving<Position>();
                    tradingSummary.Accounts = new BindingList<Account>();
                    tradingSummary.AttachedToRobot = false;
                }
            }
            else if (widgetType == BrokerManagerWidget.Positions) {
                PositionsGrid positionsGrid = control as PositionsGrid;
                if (positionsGrid != null && positionsGrid.AttachedToRobot) {
                    positionsGrid.Positions = new BindingListWithRemoving<Position>();
                    positionsGrid.Instruments = new BindingList<Instrument>();
                    positionsGrid.Executions = new BindingList<TradeExecution>();
                    positionsGrid.Accounts = new BindingList<Account>();
                    positionsGrid.Orders = new BindingList<TradeOrder>();
                    positionsGrid.Strategies = new BindingList<TradingStrategy>();
                    positionsGrid.AttachedToRobot = false;
                }
            }
            else if (widgetType == BrokerManagerWidget.Strategies) {
                StrategyGrid strategyGrid = control as StrategyGrid;
                if (strategyGrid != null && strategyGrid.AttachedToRobot) {
                    // This branch gives the grid the robot's live `_strategies`, `_positions` and
                    // `_accounts` rather than new empty lists.
                    strategyGrid.Strategies = _strategies;
                    strategyGrid.Positions = _positions;
                    strategyGrid.Accounts = _accounts;
                    strategyGrid.AttachedToRobot = false;
                }
            }
            else if (widgetType == BrokerManagerWidget.Holly) {
                HollyGrid hollyGrid = control as HollyGrid;
                if (hollyGrid != null && hollyGrid.AttachedToRobot) {
                    hollyGrid.Accounts = _accounts;
                    hollyGrid.AttachedToRobot = false;
                    // The long and short strategies chosen in the Holly grid are copied back onto
                    // the robot before it is detached.
                    HollyLongStrategy = hollyGrid.LongStrategy;
                    HollyShortStrategy = hollyGrid.ShortStrategy;
                }
                // Sits outside the inner check, so the flag is cleared on every Holly call, even
                // when the control is not an attached `HollyGrid`.
                HollyAIInstantiated = false;
            }
        }
        /// <summary>
        /// Each call adds another subscription, so calling it twice would wire every new strategy's
        /// alert event twice.
        /// </summary>
        public void SetupStrategyWatching() {
            _strategies.ListChanged += _strategies_ListChanged;
        }
        /// <summary>
        /// Only `ItemAdded` is handled. Strategies already in the list when watching starts, or
        /// items replaced in place, do not get `Robot_onNewAlertReceived`, and removed items are
        /// not unhooked.
        /// </summary>
        private void _strategies_ListChanged(object sender, ListChangedEventArgs e) {
            if (e.ListChangedType == ListChangedType.ItemAdded) {
                _strategies[e.NewIndex].onNewAlertReceived += Robot_onNewAlertReceived;
            }
        }
        /// <summary>
        /// Maps the display names shown to the user onto widget types and start types.
        /// `_widgetNames` is rebuilt on each call, but `_widgetStartTypes` is not. A second call
        /// would therefore throw from `Dictionary.Add` on the duplicate "New Window" key, so this
        /// runs once.
        /// </summary>
        private void SetupNewWidgetSection() {
            _widgetNames = new Dictionary<string, BrokerManagerWidget>();
            _widgetNames.Add("Strategies", BrokerManagerWidget.Strategies);
            _widgetNames.Add("Positions", BrokerManagerWidget.Positions);
            _widgetNames.Add("Trading Summary", BrokerManagerWidget.Summary);
            _widgetNames.Add("Orders", BrokerManagerWidget.Orders);
            _widgetNames.Add("Executions", BrokerManagerWidget.Executions);
            _widgetNames.Add("Accounts", BrokerManagerWidget.Accounts);
            _widgetNames.Add("Messages", BrokerManagerWidget.Messages);

            _widgetStartTypes.Add("New Window", BrokerManagerWidgetStartType.Window);
            _widgetStartTypes.Add("New Tab", BrokerManagerWidgetStartType.Tab);
        }
        /// <summary>
        /// Delegates to `AddAccountIfRequired`, so an account reported more than once is added only
        /// once.
        /// </summary>
        public void _broker_AccountReceived(IBroker broker, Account account) {
            AddAccountIfRequired(account);
        }

        /// <summary>
        /// Builds only the header row (row 0, columns 0 to 2) of the connection panel. Each
        /// broker's row is appended later by `AddBrokerToPanel`.
        /// </summary>
        private void AddBrokerPanel() {
            _brokerPanel.Padding = new Padding(0);
            _brokerPanel.AutoSize = true;
            _brokerPanel.Width = 400;
            _brokerPanel.RowCount = 1;
            _brokerPanel.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;

            Label broker = new Label();
            broker.Text = "Broker";
            broker.TextAlign = ContentAlignment.MiddleLeft;
            // One `Font` object is shared by all three header labels.
            Font labelFont = new Font(_brokerPanel.Font, FontStyle.Bold);
            broker.Font = labelFont;
            _brokerPanel.Controls.Add(broker, 0, 0);

            Label connect = new Label();
            connect.Text = "Connect";
            connect.TextAlign = ContentAlignment.MiddleLeft;
            connect.Font = labelFont;
            _brokerPanel.Controls.Add(connect, 1, 0);

            Label disconnect = new Label();
            disconnect.Text = "Disconnect";
            disconnect.TextAlign = ContentAlignment.MiddleLeft;
            disconnect.Font = labelFont;
            _brokerPanel.Controls.Add(disconnect, 2, 0);

            // Label.Font does not copy the font, so labelFont is disposed only when the panel
            // holding the three labels is disposed.
            _brokerPanel.Disposed += (s, e) => labelFont.Dispose();
        }
        /// <summary>
        /// Adds one top-level menu entry per broker under the connect menu. The entry always gets a
        /// Connect child, plus Settings and Reporting children only when the broker supports them.
        /// Every child is a `BrokerToolStripItem` that carries its broker, so the click handlers
        /// recover the broker by casting the sender.
        /// </summary>
        private void AddBrokerToMenu(IBroker broker) {
            BrokerToolStripItem toolStripBroker = new BrokerToolStripItem(broker);
            toolStripBroker.Text = broker.Name();
            toolStripBroker.Image = broker.Image();
            toolStripBroker.TextImageRelation = TextImageRelation.Overlay;
            toolStripBroker.ImageScaling = ToolStripItemImageScaling.None;
            connectToolStripMenuItem.DropDownItems.Add(toolStripBroker);

            // The Connect child starts with the broker's "off" image; `toolStripItem_Click`
            // decides at click time whether to connect or disconnect.
            ToolStripMenuItem connection = new BrokerToolStripItem(broker);
            connection.Name = "Connection";
            connection.Text = "Connect";
            connection.Image = broker.ImageOff();
            connection.ImageScaling = ToolStripItemImageScaling.None;
            connection.Click += toolStripItem_Click;
            toolStripBroker.DropDownItems.Add(connection);

            if (broker.HasSettings()) {
                ToolStripMenuItem toolStripBrokerSettings = new BrokerToolStripItem(broker);
                toolStripBrokerSettings.Text = "Settings";
                toolStripBrokerSettings.Image = broker.ImageSettings();
                toolStripBrokerSettings.ImageScaling = ToolStripItemImageScaling.None;
                toolStripBrokerSettings.Click += (s, e) => { ((BrokerToolStripItem)s).Broker.ShowSettings(); };
                toolStripBroker.DropDownItems.Add(toolStripBrokerSettings);
            }

            if (broker.HasReporting()) {
                ToolStripMenuItem reporting = new BrokerToolStripItem(broker);
                reporting.Text = "Reporting";
                reporting.Image = broker.ImageReporting();
                reporting.ImageScaling = ToolStripItemImageScaling.None;
                reporting.Click += (s, e) => { ((BrokerToolStripItem)s).Broker.ShowReporting(); };
                toolStripBroker.DropDownItems.Add(reporting);
            }
            // `Dictionary.Add` throws if the same broker is added twice. This sits outside the try
            // block below, so that exception reaches the caller after the menu item has already
            // been added.
            _brokerToolStripItems.Add(broker, toolStripBroker);

            // Failures while refreshing the menu text or connected flag are swallowed; the broker
            // stays in the menu either way.
            try {
                UpdateConnectMenuText();
                UpdateConnectedStatus();
            }
            catch (Exception ex) { string e = ex.StackTrace; }
        }
        /// <summary>
        /// `Connected` becomes true if any broker keyed in `_brokerConnected` reports a connection,
        /// and false when there are none. The keys are copied to a list first, so a change to the
        /// dictionary does not break the loop.
        /// </summary>
        private void UpdateConnectedStatus() {
            bool isConnected = false;
            foreach (IBroker broker in _brokerConnected.Keys.ToList()) {
                if (broker.IsConnected()) {
                    isConnected = true;
                }
            }
            Connected = isConnected;
        }
        /// <summary>
        /// Sets the menu caption and menu-strip background from broker state. With no brokers, only
        /// the text is set and the background is untouched. With one broker, the text is always
        /// "Brokers" and the image follows that broker's state. With several brokers and two of
        /// three connected, the text becomes "Brokers (2 of 3)" with the connected image.
        /// </summary>
        private void UpdateConnectMenuText() {
            if (connectToolStripMenuItem.DropDownItems.Count == 0) {
                connectToolStripMenuItem.Text = "Brokers";
            }
            else if (connectToolStripMenuItem.DropDownItems.Count == 1) {
                BrokerToolStripItem item = connectToolStripMenuItem.DropDownItems[0] as BrokerToolStripItem;
                if (item != null && item.Broker != null && item.Broker.IsConnected()) {
                    connectToolStripMenuItem.Text = "Brokers";
                    menuStrip1.BackgroundImage = Resources.connected3;
                }
                else if (item != null && item.Broker != null && !item.Broker.IsConnected()) {
                    connectToolStripMenuItem.Text = "Brokers";
                    menuStrip1.BackgroundImage = Resources.disconnected3;
                }
                else {
                    connectToolStripMenuItem.Text = "Brokers";
                    menuStrip1.BackgroundImage = Resources.disconnected3;
                }
            }
            else {
                // Only items that carry a broker are counted, so `numTotal` can be smaller than
                // the drop-down item count.
                int numConnected = 0;
                int numTotal = 0;
                foreach (ToolStripMenuItem menuBroker in connectToolStripMenuItem.DropDownItems) {
                    BrokerToolStripItem item = ((ToolStripMenuItem)menuBroker) as BrokerToolStripItem;
                    if (item != null && item.Broker != null) {
                        numTotal++;
                        if (item.Broker.IsConnected()) {
                            numConnected++;
                        }
                    }
                }
                if (numConnected > 0) {
                    connectToolStripMenuItem.Text = "Brokers (" + numConnected.ToString() + " of " + numTotal.ToString() + ")";
                    menuStrip1.BackgroundImage = Resources.connected3;
                }
                else {
                    connectToolStripMenuItem.Text = "Brokers";
                    menuStrip1.BackgroundImage = Resources.disconnected3;
                }
            }
        }
        /// <summary>
        /// Toggles the broker behind the clicked menu item. A connected broker is disconnected and
        /// the method returns without logging a message. Otherwise the broker is flagged as
        /// connecting in `_brokerConnecting` before the connect starts. While that flag is set,
        /// `_broker_onPositionUpdated` queues this broker's new positions in
        /// `_positionsQueuedForGui` instead of showing them.
        /// </summary>
        private void toolStripItem_Click(object sender, EventArgs e) {
            BrokerToolStripItem item = sender as BrokerToolStripItem;

            if (item != null && item.Broker != null) {
                if (item.Broker.IsConnected()) {
                    var engine_local = BrokeragePlusV2Engine.Existing;
                    if (engine_local != null) {
                        engine_local.DisconnectByUser(item.Broker);
                    }
                    else {
                        item.Broker.Disconnect();
                    }
                    return;
                }
                else {
                    // The `ContainsKey`/`Add` pair followed by the indexer leaves the flag true
                    // whether or not the key already existed.
                    if (!_brokerConnecting.ContainsKey(item.Broker)) {
                        _brokerConnecting.Add(item.Broker, true);
                    }
                    _brokerConnecting[item.Broker] = true;
                    var engine = BrokeragePlusV2Engine.Existing;
                    if (engine != null) {
                        engine.BeginConnect(item.Broker);
                    }
                    else {
                        item.Broker.Connect();
                    }
                    AddMessage("Attempted to connect to " + item.Broker.Name(), "N/A", true);
                }
            }
        }
        /// <summary>
        /// Appends one row of controls for a broker: a name label, an enabled Connect button and a
        /// disabled Disconnect button. `RowCount` is raised before use, so after the header
        /// (`RowCount` 1) the first broker's controls are placed at row index 2. The label and both
        /// buttons are stored in per-broker dictionaries, and `Add` throws for a broker added
        /// twice.
        /// </summary>
        private void AddBrokerToPanel(IBroker broker) {
            _brokerPanel.RowCount = _brokerPanel.RowCount + 1;

            Label name = new Label();
            name.Text = broker.Name();
            name.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            name.TextAlign = ContentAlignment.MiddleLeft;
            name.Margin = new Padding(0, 0, 0, 0);
            name.Padding = new Padding(0, 0, 0, 0);
            name.BackColor = Color.LightPink;
            name.Dock = DockStyle.Fill;
            _brokerLabels.Add(broker, name);
            _brokerPanel.Controls.Add(name, 0, _brokerPanel.RowCount);

            BrokerConnectionButton connect = new BrokerConnectionButton(broker);
            connect.IsConnect = true;
            connect.Enabled = true;
            connect.Text = "Connect";
            connect.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            connect.Click += connectionButton_Click;
            _connectButtons.Add(broker, connect);
            _brokerPanel.Controls.Add(connect, 1, _brokerPanel.RowCount);

            BrokerConnectionButton disconnect = new BrokerConnectionButton(broker);
            disconnect.IsConnect = false;
            disconnect.Enabled = false;
            disconnect.Text = "Disconnect";
            disconnect.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            disconnect.Click += connectionButton_Click;
            _disconnectButtons.Add(broker, disconnect);
            _brokerPanel.Controls.Add(disconnect, 2, _brokerPanel.RowCount);
        }
        /// <summary>
        /// Both panel buttons share this handler, and `IsConnect` tells them apart. Unlike the menu
        /// handler, the connect path here calls `UnattachListsFromControls` first and does not set
        /// `_brokerConnecting`.
        /// </summary>
        private void connectionButton_Click(object sender, EventArgs e) {
            BrokerConnectionButton item = sender as BrokerConnectionButton;
            if (item != null) {
                if (item.IsConnect) {
                    AddMessage("Connect button clicked for " + item.Broker.Name(), "N/A", true);
                    UnattachListsFromControls();

                    var engine = BrokeragePlusV2Engine.Existing;
                    if (engine != null) {
                        engine.BeginConnect(item.Broker);
                    }
                    else {
                        item.Broker.Connect();
                    }
                }
                else {
                    AddMessage("Disconnect button clicked for " + item.Broker.Name(), "N/A", true);
                    var engine = BrokeragePlusV2Engine.Existing;
                    if (engine != null) {
                        engine.DisconnectByUser(item.Broker);
                    }
                    else {
                        item.Broker.Disconnect();
                    }
                }
            }
        }
        /// <summary>
        /// Adds the account if it is new, then copies the value onto the property named by the
        /// update type. A type not listed changes nothing but is still logged. Any exception,
        /// including one from logging, is swallowed.
        /// </summary>
        private void _broker_onAccountUpdated(IBroker broker, Account account, AccountUpdateType accountUpdateType, double value) {
            try {
                AddAccountIfRequired(account);
                if (accountUpdateType == AccountUpdateType.AccountValue) {
                    account.AccountValue = value;
                }
                else if (accountUpdateType == AccountUpdateType.BuyingPower) {
                    account.BuyingPower = value;
                }
                else if (accountUpdateType == AccountUpdateType.RealizedProfit) {
                    account.RealizedProfit = value;
                }
                else if (accountUpdateType == AccountUpdateType.UnrealizedProfit) {
                    account.UnrealizedProfit = value;
                    // Only this property is explicitly marked as changed after being set.
                    account.MarkChanged("UnrealizedProfit");
                }
                else if (accountUpdateType == AccountUpdateType.AvailableFunds) {
                    account.AvailableFunds = value;
                }

                LogAccountValue(broker, account, accountUpdateType, value);
            }
            catch (Exception ex) {
                string e = ex.StackTrace;
            }
        }
		/// <summary>
		/// Two independent outputs. A local log entry is written only when the XML config node
		/// `LOG_BPLUS_ACCOUNT_UPDATES` has `ENABLED="YES"` (default "NO"). A message is sent to the
		/// server at most once per window for each update type.
		/// </summary>
		private void LogAccountValue(IBroker broker, Account account, AccountUpdateType accountUpdateType, double value) {
            if(XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "LOG_BPLUS_ACCOUNT_UPDATES"), "ENABLED", "NO") == "YES") {
                string logMessage = "AccountUpdate: " + account.Name + " " + accountUpdateType.ToString() + "=" + value.ToString();
                LogMessage(new RobotMessage(logMessage) { LogToCloud = false }, true);
            }

            // Starting at the limit lets the first update of each type through.
            int numMinutesSinceLastLog = MIN_MINUTES_BETWEEN_ACCOUNT_LOGGING;
            if (_lastAccountValueLogged.ContainsKey(accountUpdateType)) {
                // The elapsed time is truncated to whole minutes; 9.9 minutes counts as 9. If the
                // limit were 10, updates at 9:00, 9:05 and 9:12 would send at 9:00 and 9:12 only.
                numMinutesSinceLastLog = (int)(ServerFormats.Now - _lastAccountValueLogged[accountUpdateType]).TotalMinutes;   
            }
            // The throttle is keyed by update type alone. An `AccountValue` update for a second
            // account or broker inside the window is therefore dropped too.
            if (numMinutesSinceLastLog < MIN_MINUTES_BETWEEN_ACCOUNT_LOGGING) {
                return;
            }
            // The time is recorded before sending, so the window applies even if the send fails.
            _lastAccountValueLogged[accountUpdateType] = ServerFormats.Now;

            // log useracocuntId so I can see if two instances of a user are running the same strategies.
            string logAccountName = GetLogAccountName(broker, account);

            // log version so I know what version people are using. Also, sort of makes everything unique.
            string versionId = GuiEnvironment.GetProgramVersionId();

            // The numeric value travels in the `fill_price` field, and the update type travels in
            // `source`.
            _sendManager.SendMessage(
                TalkWithServer.CreateMessage(
                new object[] {
                    "command", "execution_message",
                    "remote_user_name", logAccountName,
                    "action", "account",
                    "source", accountUpdateType,
                    "broker", broker.Name(),
                    "fill_price", value,
                    "vendor_id", versionId
                }));
        }
        /// <summary>
        /// The `Contains` check runs on the calling thread, while the add runs on the UI thread
        /// through `InvokeIfRequired`. Privacy is applied from the current `_privacyMode` before
        /// the add, so a new account matches the others. Exceptions are swallowed.
        /// </summary>
        private void AddAccountIfRequired(Account account) {
            try {
                if (!_accounts.Contains(account)) {
                    MiscHelper.InvokeIfRequired(this, delegate () {
                        account.EnablePrivacy = _privacyMode;
                        _accounts.Add(account);
                        SetAccountsForChartTrade();
                    });
                }
            }
            catch (Exception ex) {
                string e = ex.StackTrace;
            }
        }
        /// <summary>
        /// Drops every account whose `Broker` is this exact broker instance, then rebuilds the
        /// chart-trade list so charts stop offering them. Exceptions are swallowed.
        /// </summary>
        private void RemoveAccount(IBroker broker) {
            try {
                List<Account> accountsToRemove = new List<Account>();
                foreach (Account account in _accounts.ToList()) {
                    if (broker == account.Broker) {
                        accountsToRemove.Add(account);
                    }
                }
                foreach (Account account in accountsToRemove) {
                    _accounts.Remove(account);
                }
                SetAccountsForChartTrade();
            }
            catch (Exception ex) {
                string e = ex.StackTrace;
            }
        }
        /// <summary>
        /// Rebuilds `GuiEnvironment.ChartTradeAccounts` from scratch, skipping accounts with no
        /// broker. Each entry copies values such as `RealizedProfit` at rebuild time, so later
        /// changes to an `Account` appear only after the next rebuild.
        /// </summary>
        private void SetAccountsForChartTrade() {
            GuiEnvironment.ChartTradeAccounts.Clear();
            foreach (Account account in _accounts.ToList()) {
                if (account.Broker != null) {
                    GuiEnvironment.ChartTradeAccounts.Add(new CyleNia.TIProGUI.ChartTradeAccount() { UserAccountId = account.UserAccountId, DisplayName = account.DisplayName, Name = account.Name, RealizedProfit = account.RealizedProfit, EnablePrivacy = account.EnablePrivacy, PrivateName = account.PrivateName, PrivacyName = account.PrivacyName });
                }
            }
        }
        /// <summary>
        /// Removes only the account that `GetAccount` returns for this broker and id, and nothing
        /// happens when none is found. Unlike the broker overload, this does not rebuild the
        /// chart-trade accounts.
        /// </summary>
        public void RemoveAccount(IBroker broker, int accountId) {
            Account account = GetAccount(broker, accountId);
            if (account != null) {
                _accounts.Remove(account);
            }
        }
        /// <summary>
        /// Sets the flag on every account and then rebuilds the chart-trade list, which copies
        /// `EnablePrivacy`.
        /// </summary>
        private void UpdateAccountPrivacy(bool enablePrivacy) {
            foreach (Account account in _accounts.ToList()) {
                account.EnablePrivacy = enablePrivacy;
            }
            SetAccountsForChartTrade();
        }
        /// <summary>
        /// Runs two plugin scans. For broker DLLs, each broker is initialised and then registered
        /// by name, with its connected and end-of-positions/executions flags set to false. A broker
        /// whose init throws, or whose name duplicates an earlier one, is skipped. Helper DLLs then
        /// contribute candle handlers and a `TradeSignal` subscription. A failure outside the
        /// per-plugin catches ends the scan, which also skips setting `Charts.CandleMenuItems`.
        /// </summary>
        private void LoadBrokerInterfaces() {
            try {
                ExtensionHelper extensionManager = new ExtensionHelper(this, "*BrokerInterface.DLL", "GetBrokerExtensions");
                IList<IBroker> brokers = extensionManager.GetExtensions<IBroker>();
                foreach (IBroker broker in brokers) {
                    try {
                        broker.BrokerInit();
                        _brokerInterfaces.Add(broker.Name(), broker);
                        _brokerConnected[broker] = false;
                        _receivedPositionsEnd[broker] = false;
                        _receivedExecutionsEnd[broker] = false;
                        BROKERS.Add(broker);
                    }
                    catch (Exception ex) {
                        string s = ex.ToString();
                    }
                }
                ExtensionHelper robotHelperManager = new ExtensionHelper(this, "*CandleTrader.DLL", "GetBrokerExtensions");
                IList<IRobotHelper> robotHelpers = robotHelperManager.GetExtensions<IRobotHelper>();
                foreach (IRobotHelper ext in robotHelpers) {
                    try {
                        // Handlers added before an exception in this loop stay in
                        // `CandleDataHandlers` even though the helper itself is then not kept or
                        // wired.
                        foreach (ICandleDataHandler h in ext.CandleDataHandlers()) {
                            CandleDataHandlers.Add(h);
                        }
                        _robotHelpers.Add(ext);
                        ext.TradeSignal += Extension_TradeSignal;
                    }
                    catch (Exception ex) {
                        string s = ex.ToString();
                    }
                }
                // Chart candles offer the handlers' click-to-trade choices.
                Charts.CandleMenuItems = CandleMenuItems;
            }
            catch (Exception ex) {
                string s = ex.ToString();
            }
        }
        /// <summary>
        /// The click-to-trade choices of the candle handlers for a candle of a chart: an item a
        /// handler, which hands it the candle and the chart's candles when chosen. None once
        /// this window is gone, or while it holds no strategy to trade the signal with.
        /// </summary>
        private IEnumerable<ToolStripItem> CandleMenuItems(Charts.TIDataPoint point, List<Charts.TIDataPoint> candles) {
            if (IsDisposed || _strategies.Count == 0) {
                return new ToolStripItem[0];
            }
            // Builds new menu items on every call, with captions from
            // `GetHandlerDescription(point, true)`; `ToList` creates them right away.
            return CandleDataHandlers.Select(h => {
                ToolStripMenuItem item = new ToolStripMenuItem(h.GetHandlerDescription(point, true));
                item.Click += (sender, e) => h.HandleCandleData(point, candles);
                return item;
            }).ToList();
        }
        /// <summary>
        /// A helper's trade signal goes through the same alert path as other alerts, with no second
        /// argument.
        /// </summary>
        private void Extension_TradeSignal(RowData rowData) {
            ProcessAlertReceived(rowData, null);
        }
        /// <summary>
        /// Null is ignored. The membership check runs outside `_lockInstrument` and only the add is
        /// locked. Yesterday's close is requested whenever `_requestedYesterdayClose` has no entry
        /// for the symbol.
        /// </summary>
        public void AddInstrumentIfRequired(Instrument instrument) {
            if (instrument != null) {
                if (!_instruments.Contains(instrument)) {
                    lock (_lockInstrument) {
                        _instruments.Add(instrument);
                    }
                }
                if (!_requestedYesterdayClose.ContainsKey(instrument.Symbol)) {
                    RequestYesterdayCloseData(instrument.Symbol);
                }
            }
        }
        /// <summary>
        /// Adds the position's strategy if the list does not have it yet. A non-blank
        /// "StrategyName" in the position's alert row renames the strategy first, so it is listed
        /// under that name.
        /// </summary>
        private void AddStrategyIfRequired(Position position) {
            TradingStrategy strategy = position.Strategy;
            string strategyName = "";
            if (position.RowData != null) {
                strategyName = position.RowData.GetAsString("StrategyName", "");
            }
            if (strategy != null && !_strategies.Contains(strategy)) {
                lock (_lockStrategies) {
                    if (!string.IsNullOrWhiteSpace(strategyName)) {
                        strategy.Name = strategyName;
                    }
                    AddStrategy(strategy);
                }
            }
        }
        /// <summary>
        /// Fills `SmartStop` in order of preference: an existing value is kept; otherwise a
        /// positive "c_SmartStopD" from the position's row is used (the default -1, zero and
        /// negatives count as missing); otherwise a one-time, non-streaming single-symbol request
        /// for "SmartStopD" is sent. That request passes this form as listener and the instrument
        /// as context. Each call made before a value arrives sends another request.
        /// </summary>
        private void GetSmartStop(Position position, Instrument instrument) {
            if (instrument.SmartStop.HasValue) {
                return;
            }
            if (position.RowData != null) {
                double smartStop = position.RowData.GetAsDouble("c_SmartStopD", -1);
                if (smartStop > 0) {
                    instrument.SmartStop = smartStop;
                    return;
                }
            }
            TopListRequest topListRequest = new TopListRequest()
                {
                    SingleSymbol = instrument.Symbol,
                    Streaming = false
                };
            topListRequest.AddExtraColumn("SmartStopD");
            topListRequest.Send(_sendManager, this, instrument);
        }
        /// <summary>
        /// Main handler for broker position updates. Exceptions are reported as a robot message
        /// with the stack trace rather than thrown.
        /// </summary>
        private void _broker_onPositionUpdated(IBroker broker, Position position) {
            try {
                Account account = position.Account;
                string name = "";
                if (position.Strategy != null) {
                    name = position.Strategy.Name;
                }
                else {
                    // Only runs when the position has no strategy yet.
                    AssignStrategyToPosition(position, account);
                }
                AddInstrumentIfRequired(position.Instrument);
                if (!position.Instrument.SmartStop.HasValue) {
                    GetSmartStop(position, position.Instrument);
                }
                RowData alert = GetAlertRowData(position.Instrument);
                // The instrument's alert row is attached only when the position has none of its
                // own.
                if (position.RowData == null && alert != null) {
                    position.RowData = alert;
                }

                // Two-level index: instrument, then account. A later update for the same pair
                // replaces the earlier position object.
                if (_positionsByInstrument.ContainsKey(position.Instrument)) {
                    _positionsByInstrument[position.Instrument][account] = position;
                }
                else {
                    Dictionary<Account, Position> accountPositions = new Dictionary<Account, Position>();
                    accountPositions.Add(account, position);
                    _positionsByInstrument.Add(position.Instrument, accountPositions);
                }

                // A position counts as new when no listed position has the same symbol and
                // account.
                if (_positions.ToList().Where(x => (x.Symbol == position.Symbol && x.Account == position.Account)).Count() == 0) {
                    if (position.Strategy != null) {
                        // Only strategies with id "1" or "-1" have their daily trade count raised
                        // here, once for each new position.
                        if (position.Strategy.Id == "1" || position.Strategy.Id == "-1") {
                            position.Strategy.TradesSoFarToday++;
                        }
                    }
                    // While the broker's connecting flag is set, new positions are held per broker
                    // instead of being inserted into the displayed list.
                    if (_brokerConnecting.ContainsKey(broker) && _brokerConnecting[broker]) {
                        if (!_positionsQueuedForGui.ContainsKey(broker)) {
                            _positionsQueuedForGui.Add(broker, new List<Position>());
                        }
                        _positionsQueuedForGui[broker].Add(position);
                    }
                    else {
                        MiscHelper.InvokeIfRequired(this, delegate () {
                            // New positions go to the top of the list.
                            _positions.Insert(0, position);
                        });
                        // The holdings symbol list is rebuilt only after the broker's
                        // end-of-positions flag is set.
                        if (_receivedPositionsEnd.ContainsKey(broker) && _receivedPositionsEnd[broker]) {
                            SetHoldingsSymbolList();
                        }
                    }


                }
                else {
                    MiscHelper.InvokeIfRequired(this, delegate () {
                        // Existing positions are found with `IndexOf`, which uses `Position`
                        // equality rather than the symbol/account test above. The old object's
                        // `Executions` carry over to the new one. If `IndexOf` finds nothing, the
                        // list is left unchanged.
                        int index = _positions.IndexOf(position);
                        if (index >= 0) {
                            Position positionFound = _positions[index] as Position;
                            position.Executions = positionFound.Executions;
                            _positions[index] = position;
                        }
                    });
                }
                // These refreshes run for every update, whether the position was queued, inserted
                // or replaced.
                MiscHelper.InvokeIfRequired(this, delegate () {
                    UpdateSharesTraded(position);
                    UpdateSharedPositions();
                    UpdateExitPriceInfo(position);
                    RefreshChartsPositionPnL(position.Symbol);
                    RefreshChartsOrders(position.Symbol);
                });

                // Market data is subscribed at most once per broker and instrument, and only for
                // brokers that have an entry in `_startedMarketFeed`. The instrument is recorded
                // even when no market-data client exists.
                if (_startedMarketFeed.ContainsKey(broker) && !_startedMarketFeed[broker].Contains(position.Instrument)) {
                    if (MarketDataClient.Created) {
                        MarketDataClient.Instance.SubscribeTradeQuote(
                            broker.Name(),
                            position.Instrument.Symbol,
                            MarketDataType.TradeQuotes);
                    }
                    _startedMarketFeed[broker].Add(position.Instrument);
                }
            }
            catch (Exception ex) {
                AddMessage("Got exception in _broker_onPositionUpdated: " + ex.Message + ", st=" + ex.StackTrace, "N/A", true);
            }
        }
        /// <summary>
        /// Takes the latest execution by fill time for the symbol across all accounts, since
        /// `GetExecutions` filters by symbol only. With no executions, the position's exit fields
        /// are left untouched.
        /// </summary>
        private void UpdateExitPriceInfo(Position position) {
            if (position == null) {
                return;
            }
            List<TradeExecution> closingExecutions = GetExecutions(position.Symbol);
            if (closingExecutions.Count > 0) {
                TradeExecution lastExecution = closingExecutions.Last() as TradeExecution;
                UpdateExitPriceInfo(lastExecution, position);
            }
        }
        /// <summary>
        /// Both fields are cleared first, so they end up null unless the execution closes the
        /// position. For example, selling 100 shares of a 100-share long leaves `Shares` at 0. The
        /// last execution is "Sell" with `Shares &gt;= 0`, so its price and time are stored. If the
        /// last execution was a "Buy" that left 100 shares, both fields stay null.
        /// </summary>
        private void UpdateExitPriceInfo(TradeExecution execution, Position position) {
            position.LastExitPrice = null;
            position.LastExitTime = null;
            if (ExecutionIsClosing(execution, position)) {
                position.LastExitPrice = (decimal)execution.Price;
                position.LastExitTime = execution.FillTime;
            }
        }
        /// <summary>
        /// A flat position (`Shares` 0) makes either direction count as closing. Directions other
        /// than exactly "Buy" or "Sell" always return false.
        /// </summary>
        private bool ExecutionIsClosing(TradeExecution execution, Position position) {
            if (execution.Direction == "Buy" && position.Shares <= 0) {
                return true;
            }
            if (execution.Direction == "Sell" && position.Shares >= 0) {
                return true;
            }
            return false;
        }
        private List<TradeExecution> GetExecutions(string symbol) {
            RobotPerfLog.Log(this,"Performance Fix 12 - GetExecutions");
            // Filters a snapshot of `_executions` and sorts by ascending fill time. `OrderBy` is
            // stable, so executions with equal times keep their list order and `Last()` picks the
            // later-listed one.
            return _executions.ToList().Where(x => x.Symbol == symbol).OrderBy(y => y.FillTime).ToList();
        }
        /// <summary>
        /// The first strategy in `_strategies` order wins. To match, it must have signaled the
        /// symbol today, be on the same long/short side, and the account must match. Without a
        /// match the strategy stays null.
        /// </summary>
        private void AssignStrategyToPosition(Position position, Account account) {
            foreach (TradingStrategy strategy in _strategies.ToList()) {
                if (strategy.SignaledToday(position.Symbol) && position.IsLong == strategy.Long && position.Account == account) {
                    position.Strategy = strategy;
                    break;
                }
            }
        }
    }
}
