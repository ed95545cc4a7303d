/*
 * Holds the fields and constructor of the trading form, and the first handlers for broker and
 * server replies. The constructor starts two background workers for disk logging and alert
 * processing. It builds the docking UI and asks the server for configuration. It then loads the
 * broker interfaces and hooks every broker event, seeding the per-broker dictionaries so later
 * lookups find a key. Commission and executions-end callbacks update the shared execution list and
 * grids. Token requests send the broker as client id so the reply can be handed back to it. The
 * profit backfill asks the server for one-minute candles for held symbols whose history is not yet
 * complete, and notifies the positions grids once the data is ready.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using CyleNia.XML;
using WeifenLuo.WinFormsUI.Docking;
using WinFormsUI.ThemeVS2015;

namespace EvvoTia
{
    public partial class Robot : Form, ISaveLayout, IMainProgram, ICultureListener, IFont, ISnapToGrid, IAccountStatusChanged, TopListRequest.Listener, IAcceptSymbolLinking, IHaveGrids, ICanRefreshNow, ISymbolLinkingChannel, IHandlesStrategies, ILoadedGlobalSettingsReceiver, ITradingHost
    {

        /// <summary>
        /// Read once per form from the culture-specific TEXT of the MARKETING_MESSAGE node, falling
        /// back to "***" when it is missing; the constructor copies it into lblMessage.
        /// </summary>
        private string _marketingMessage = XmlHelper.PropertyForCulture(XmlHelper.Node(GuiEnvironment.XmlConfig, "MARKETING_MESSAGE"), "TEXT", "***");

        // Synchronized list for databinding
        private BindingListWithRemoving<Account> _accounts = new BindingListWithRemoving<Account>();
        /// <summary>
        /// Binding lists notify bound grids of adds and removes, so shared collections here are the
        /// data behind the widgets.
        /// </summary>
        private BindingListWithRemoving<Instrument> _instruments = new BindingListWithRemoving<Instrument>();

        /// <summary>
        /// Robot messages and money-machine messages are kept apart so each can feed its own grid
        /// and its own disk queue.
        /// </summary>
        private BindingListWithRemoving<RobotMessage> _messages = new BindingListWithRemoving<RobotMessage>();
        private BindingListWithRemoving<MoneyMachineMessage> _moneyMachineMessages = new BindingListWithRemoving<MoneyMachineMessage>();

        /// <summary>
        /// Orders, executions, positions, strategies and OCA groups from all brokers share these
        /// lists; Broker_CommissionReported searches _executions by ExecId.
        /// </summary>
        private BindingListWithRemoving<TradeOrder> _orders = new BindingListWithRemoving<TradeOrder>();
        private BindingListWithRemoving<TradeExecution> _executions = new BindingListWithRemoving<TradeExecution>();
        private BindingListWithRemoving<Position> _positions = new BindingListWithRemoving<Position>();
        private BindingListWithRemoving<TradingStrategy> _strategies = new BindingListWithRemoving<TradingStrategy>();
        private BindingListWithRemoving<OcaGroup> _ocaGroups = new BindingListWithRemoving<OcaGroup>();
        
        /// <summary>
        /// Nested by instrument then account, so one instrument can carry a separate position in
        /// each account.
        /// </summary>
        private Dictionary<Instrument, Dictionary<Account, Position>> _positionsByInstrument = new Dictionary<Instrument, Dictionary<Account, Position>>();
        /// <summary>
        /// Share counts are kept per broker within each instrument, bought and sold in separate
        /// maps.
        /// </summary>
        private Dictionary<Instrument, Dictionary<IBroker, int>> _sharesBoughtByInstrument = new Dictionary<Instrument, Dictionary<IBroker, int>>();
        private Dictionary<Instrument, Dictionary<IBroker, int>> _sharesSoldByInstrument = new Dictionary<Instrument, Dictionary<IBroker, int>>();

        /// <summary>
        /// Every broker interface is keyed by a string; the constructor walks a snapshot of the
        /// values to hook events and seed the per-broker maps.
        /// </summary>
        private Dictionary<string, IBroker> _brokerInterfaces = new Dictionary<string, IBroker>();

        // Connection form items
        private DBLayoutPanel _brokerPanel = new DBLayoutPanel();
        /// <summary>
        /// Each broker gets its own label and connect and disconnect buttons in the connection
        /// panel.
        /// </summary>
        private Dictionary<IBroker, Label> _brokerLabels = new Dictionary<IBroker, Label>();
        private Dictionary<IBroker, BrokerConnectionButton> _connectButtons = new Dictionary<IBroker, BrokerConnectionButton>();
        private Dictionary<IBroker, BrokerConnectionButton> _disconnectButtons = new Dictionary<IBroker, BrokerConnectionButton>();
        /// <summary>
        /// Widget names and start types are both keyed by a string name.
        /// </summary>
        private Dictionary<String, BrokerManagerWidget> _widgetNames = new Dictionary<string, BrokerManagerWidget>();
        private Dictionary<String, BrokerManagerWidgetStartType> _widgetStartTypes = new Dictionary<string, BrokerManagerWidgetStartType>();
        /// <summary>
        /// The constructor gives each broker an empty instrument list, so code reading this map can
        /// index it without a missing key.
        /// </summary>
        private Dictionary<IBroker, List<Instrument>> _startedMarketFeed = new Dictionary<IBroker, List<Instrument>>();
        /// <summary>
        /// Seeded false for each broker in the constructor before any connection is made.
        /// </summary>
        private Dictionary<IBroker, bool> _brokerConnected = new Dictionary<IBroker, bool>();
        private bool _showProfitContinuum = true;

        // Historical Bar Data completed symbols
        private Dictionary<IBroker, List<string>> _historicalDataCompletedSymbols = new Dictionary<IBroker, List<string>>();
        /// <summary>
        /// The constructor seeds both lists with an empty list per broker;
        /// SubmitProfitBackfillRequests skips symbols already in the completed list.
        /// </summary>
        private Dictionary<IBroker, List<string>> _historicalDataRequestedSymbols = new Dictionary<IBroker, List<string>>();

        // Actions in progress
        private HashSet<Position> _actionPendingPositions = new HashSet<Position>();

        private VS2015BlueTheme _theme = new VS2015BlueTheme();

        /// <summary>
        /// Data grids registered with the form, the kind of set IHaveGrids exposes.
        /// </summary>
        private List<DataGridView> _dataGrids = new List<DataGridView>();
        private string _appInternalName = "Robot";
        /// <summary>
        /// Symbol linking starts paused.
        /// </summary>
        private bool _symbolLinkingPaused = true;

        private Dictionary<IBroker, bool> _brokerConnecting = new Dictionary<IBroker, bool>();

        private LinkLabel.Link _link = new LinkLabel.Link();
        private BrokerManager _brokerManager = new BrokerManager();
        private DateTime _lastRobotPerfStatsLog = DateTime.MinValue;
        /// <summary>
        /// The logging queue is paired with its AutoResetEvent, which starts unsignalled;
        /// backgroundLogger_DoWork is the worker the constructor starts for it.
        /// </summary>
        private Queue<RobotMessage> _logToDiskQueue = new Queue<RobotMessage>();
        private AutoResetEvent _logToDiskQueueSignal = new AutoResetEvent(false);
        /// <summary>
        /// Trading signals are queued for backgroundAlertProcessor_DoWork, with their own
        /// AutoResetEvent that also starts unsignalled.
        /// </summary>
        private Queue<TradingSignal> _alertQueue = new Queue<TradingSignal>();
        private AutoResetEvent _alertQueueSignal = new AutoResetEvent(false);

        private Queue<MoneyMachineMessage> _logMoneyMachineToDiskQueue = new Queue<MoneyMachineMessage>();
        private TITabControl _tabControl = new TITabControl();
        /// <summary>
        /// Windows Forms timers raise Tick on the UI thread; StartExitTimer is called at the end of
        /// the constructor.
        /// </summary>
        private System.Windows.Forms.Timer _advancedExitTimer = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer _dailyResetTimer = new System.Windows.Forms.Timer();

        private bool _dockPanelMode = true;

        // Titles
        private string _connectionTitlePart = "";

        /// <summary>
        /// Broker_ExecutionsEnd writes through the indexer, which adds the broker key if it is not
        /// present yet.
        /// </summary>
        private Dictionary<IBroker, bool> _receivedPositionsEnd = new Dictionary<IBroker, bool>();
        private Dictionary<IBroker, bool> _receivedExecutionsEnd = new Dictionary<IBroker, bool>();
        /// <summary>
        /// Read-only identity of the holdings symbol list, fixed at construction.
        /// </summary>
        private readonly int _holdingsSymbolListId = -2;
        private readonly string _holdingsSymbolListName = "My Holdings";

        private DateTime _lastChartRefreshFromPriceTick = DateTime.MinValue;
        /// <summary>
        /// The lock and changed-symbol set go with _lastChartRefreshFromPriceTick to limit how
        /// often price ticks refresh charts.
        /// </summary>
        private readonly object _chartRefreshThrottleLock = new object();
        private HashSet<string> _priceTickChangedSymbols = new HashSet<string>();
        /// <summary>
        /// Connect and disconnect times and the reconnect count are kept per broker.
        /// </summary>
        private Dictionary<IBroker, DateTime> _brokerConnectTime = new Dictionary<IBroker, DateTime>();
        private Dictionary<IBroker, DateTime> _brokerDisconnectTime = new Dictionary<IBroker, DateTime>();
        private Dictionary<IBroker, int> _brokerReconnectCount = new Dictionary<IBroker, int>();
        private Dictionary<string, bool> _advancedExitsProcessed = new Dictionary<string, bool>();
        private Dictionary<IBroker, BrokerToolStripItem> _brokerToolStripItems = new Dictionary<IBroker, BrokerToolStripItem>();
        private Dictionary<AccountUpdateType, DateTime> _lastAccountValueLogged = new Dictionary<AccountUpdateType, DateTime>();
        /// <summary>
        /// Paired with _lastAccountValueLogged, this sets at least 60 minutes between logged
        /// account values of the same update type.
        /// </summary>
        private readonly int MIN_MINUTES_BETWEEN_ACCOUNT_LOGGING = 60;
        private readonly object _lockInstrument = new object();
        /// <summary>
        /// Concurrent, so symbols can be marked as requested from more than one thread;
        /// _yesterdayCloseRequestQueue and _requestLock go with it.
        /// </summary>
        private ConcurrentDictionary<string, bool> _requestedYesterdayClose = new ConcurrentDictionary<string, bool>();
        private readonly object _lockStrategies = new object();
        /// <summary>
        /// Positions, orders, executions and messages can be held per broker here before they are
        /// shown in the GUI.
        /// </summary>
        private Dictionary<IBroker, List<Position>> _positionsQueuedForGui = new Dictionary<IBroker, List<Position>>();
        private Dictionary<IBroker, BindingListWithRemoving<TradeOrder>> _ordersQueuedForGui = new Dictionary<IBroker, BindingListWithRemoving<TradeOrder>>();
        private readonly Dictionary<IBroker, BindingListWithRemoving<TradeExecution>> _executionsQueuedForGui = new Dictionary<IBroker, BindingListWithRemoving<TradeExecution>>();
        /// <summary>
        /// Shares traded per account and per symbol, kept as decimal.
        /// </summary>
        private readonly Dictionary<Account, Dictionary<string, decimal>> _sharesTraded = new Dictionary<Account, Dictionary<string, decimal>>();
        /// <summary>
        /// Alert row data is cached per symbol; the orders version starts at -1, before any real
        /// version.
        /// </summary>
        private ConcurrentDictionary<string, RowData> _alertRowDataBySymbol = new ConcurrentDictionary<string, RowData>();
        private int _alertRowDataOrdersVersion = -1;
        private DateTime _lastCacheInvalidateRequest = DateTime.MinValue;
        /// <summary>
        /// The last orders refresh time and any follow-up thread timer are keyed per string in
        /// concurrent maps.
        /// </summary>
        private ConcurrentDictionary<string, DateTime> _lastRefreshOrdersTime = new ConcurrentDictionary<string, DateTime>();
        private ConcurrentDictionary<string, System.Threading.Timer> _refreshFollowUpTimers = new ConcurrentDictionary<string, System.Threading.Timer>();
        private bool _sendExecutionMessages = true;
        private Dictionary<IBroker, List<RobotMessage>> _messagesQueuedForGui = new Dictionary<IBroker, List<RobotMessage>>();
        private readonly object _logToDiskQueueLock = new object();
        /// <summary>
        /// Row data and strategy pairs wait here per instrument until a quote arrives.
        /// </summary>
        private Dictionary<Instrument, List<KeyValuePair<RowData, TradingStrategy>>> _queuedForQuote = new Dictionary<Instrument, List<KeyValuePair<RowData, TradingStrategy>>>();

        private Queue<string> _yesterdayCloseRequestQueue = new Queue<string>();
        private readonly object _requestLock = new object();
        private bool _pinned = true;
        /// <summary>
        /// Starts on the default symbol linking channel.
        /// </summary>
        private string _linkChannel = SymbolLinkChannels.DefaultLinkChannel; // symbol linking channel

        private List<WindowStateList> _handleWindowStateList = new List<WindowStateList>();

        /// <summary>
        /// Needs a connection master whose SendManager is stored for all later server requests. It
        /// also registers this form as the current Robot unless a non-Robot already holds that
        /// slot.
        /// </summary>
        public Robot(IConnectionMaster connectionMaster)
        {

            // Prevent the empty grid showing when docking window
            DoubleBuffered = true;
            // Redraws the whole form on resize instead of only the newly exposed area.
            ResizeRedraw = true;

            // Both workers start before InitializeComponent, so logging and alert processing run
            // on pool threads from the first moment of construction.
            BackgroundWorker backgroundLogger = new BackgroundWorker();
            backgroundLogger.DoWork += backgroundLogger_DoWork;
            backgroundLogger.RunWorkerAsync();

            BackgroundWorker backgroundAlertProcessor = new BackgroundWorker();
            backgroundAlertProcessor.DoWork += backgroundAlertProcessor_DoWork;
            backgroundAlertProcessor.RunWorkerAsync();

            ConnectionMaster = connectionMaster;
            // Kept for the authentication token calls and the profit backfill, which all send
            // through it.
            _sendManager = connectionMaster.SendManager;

            // Manual start position makes the form use its Location property rather than a
            // system-chosen place.
            StartPosition = FormStartPosition.Manual;
            InitializeComponent();

            // Only takes over when nothing is registered or a Robot is; any other current host
            // keeps the brokers, and this form just notes that on the existing ver2 engine.
            if (RobotUtils.Current == null || RobotUtils.Current is Robot)
            {
                RobotUtils.Current = this;
            }
            else
            {
                EvvoTia.BrokeragePlusV2.BrokeragePlusV2Engine.Existing?.Note(
                    "[Host] a classic Robot was constructed while ver2 holds the brokers - it has NOT taken them over. " +
                    "Classic's own windows may show nothing until ver2 is closed.");
            }

            // Theme is set on the dock panel before any content is restored into it.
            dockPanel.Theme = _theme;

            // Maps persisted layout strings back to dock content when a saved layout is loaded.
            _deserializeDockContent = new DeserializeDockContent(GetContentFromPersistString);

            _childControls = new List<Control>();
            // Settings are created under the internal name "Robot".
            _robotSettings = new RobotSettings(_appInternalName);

            // In OPTIMA mode the calendar and performance menu items are hidden.
            if (OPTIMA)
            {
                calendarToolStripMenuItem.Visible = false;
                calendarToolStripMenuItem1.Visible = false;
                performanceTabToolStripMenuItem.Visible = false;
                performanceToolStripMenuItem.Visible = false;
            }

            ConfigurationWindowManager configurationWindowManager = new ConfigurationWindowManager();
            // Passes OnConfigLoaded as the callback that receives the loaded manager, which fills
            // FORMULA_FILTERS.
            configurationWindowManager.LoadFromServer(GuiEnvironment.FindConnectionMaster(""), ConfigurationType.Configuration, OnConfigLoaded, null, null, false);

            lblMessage.Text = _marketingMessage;
            linkLabel.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(GuiEnvironment.XmlConfig, "MARKETING_MESSAGE_LEARN"), "TEXT", "***");
            _link = new LinkLabel.Link();
            // The link target is the marketing link followed by the user's marketing data and
            // "product=bp".
            _link.LinkData = $"{GuiEnvironment.MarketingLink}{GuiEnvironment.UserMarketingData}product=bp";
            linkLabel.Links.Add(_link);

            SetupStrategyWatching();
            SetupDiscretionaryStrategies();
            SetupNewWidgetSection();

            // Setup Brokers
            LoadBrokerInterfaces();

            // Connection panel
            AddBrokerPanel();

            // get ready for the account values once connected
            try
            {
                // Iterates a copy of the values, so the dictionary itself is not being enumerated
                // while each broker is set up.
                foreach (IBroker broker in _brokerInterfaces.Values.ToList())
                {
                    // Every broker gets the same handlers, so each callback receives the broker
                    // that raised it.
                    broker.Connected += _broker_onConnected;
                    broker.Disconnected += _broker_onDisconnected;
                    broker.AccountReceived += _broker_AccountReceived;
                    broker.AccountsComplete += Broker_AccountsComplete;
                    broker.MessageSent += _broker_onMessageSent;
                    broker.ExecutionReported += _broker_onExecutionReceived;
                    broker.CommissionReported += Broker_CommissionReported;
                    broker.AccountDownload += Broker_AccountDownload;
                    broker.OrderCreated += _broker_onOrderCreated;
                    broker.OrderUpdated += _broker_onOrderUpdated;
                    broker.PositionUpdated += _broker_onPositionUpdated;
                    broker.AccountUpdated += _broker_onAccountUpdated;
                    broker.PositionsEnd += Broker_PositionsEnd;
                    broker.ExecutionsEnd += Broker_ExecutionsEnd;
                    broker.OcaGroupReceived += broker_OcaGroupReceived;
                    broker.AllocationProfilesReceived += Broker_AllocationProfilesReceived;

                    // Each add is guarded by ContainsKey, because Dictionary.Add throws on a
                    // duplicate key.
                    if (!_brokerConnected.ContainsKey(broker))
                    {
                        _brokerConnected.Add(broker, false);
                    }

                    if (!_historicalDataCompletedSymbols.ContainsKey(broker))
                    {
                        _historicalDataCompletedSymbols.Add(broker, new List<string>());
                    }

                    if (!_historicalDataRequestedSymbols.ContainsKey(broker))
                    {
                        _historicalDataRequestedSymbols.Add(broker, new List<string>());
                    }

                    if (!_startedMarketFeed.ContainsKey(broker))
                    {
                        _startedMarketFeed.Add(broker, new List<Instrument>());
                    }

                    AddBrokerToMenu(broker);
                }
            }
            catch (Exception ex)
            {
                // One try covers the whole loop, so an exception stops setup of the brokers that
                // follow; the message is logged with its stack trace under "N/A".
                AddMessage("Got exception in Robot constructor initializing brokers: " + ex.Message + ", st=" + ex.StackTrace, "N/A", true);
            }

            // Titles are refreshed after the brokers are loaded.
            UpdateConnectionTitle();


            UpdateWindowTitle();

            // Subscribes to the layout manager's restore-complete event.
            LayoutManager.Instance().LayoutRestoreComplete += Robot_LayoutRestoreComplete;
            WindowIconCache.SetIcon(this, false);

            selectTheFont();


            // Keeps list-changed events on, so grids bound to _positions refresh as positions
            // change.
            _positions.RaiseListChangedEvents = true;

            AddProfitLossSummary();


            RobotUtils.SetDoubleBuffered(tabControl1);

            // tabControl1 is taken out and dockPanel is placed in column 0, row 2 of
            // tableLayoutPanel2.
            tableLayoutPanel2.Controls.Remove(tabControl1);
            _tabControl.Dock = DockStyle.Fill;
            // Selected tabs are drawn as white text on RGB (1, 53, 79).
            _tabControl.SelectedTabColor = Color.FromArgb(1, 53, 79);
            _tabControl.SelectedTabFontColor = Color.White;
            tableLayoutPanel2.Controls.Add(dockPanel, 0, 2);

            SetSnapToGrid(GuiEnvironment.SnapToGrid);
            // Runs once now, then is registered as the authorization callback under both the
            // "robot" and "bplusholly" keys.
            SetAuthorizedStatus();
            GuiEnvironment.AuthorizationsCode["robot"] = SetAuthorizedStatus;
            GuiEnvironment.AuthorizationsCode["bplusholly"] = SetAuthorizedStatus;
            GuiEnvironment.OrderChartMoved = OrderChartMoved;

            StartExitTimer();
            String version = GuiEnvironment.GetProgramVersionId();
            String username = connectionMaster.LoginManager.Username;

            // Writes a startup line with the program version and login user name.
            LogMessage(new RobotMessage("[Bplus Startup] Starting up with version: " + version + ", username=" + username), false);

            // Flags to the shared trade requirements that this window exists.
            GuiEnvironment.TradeRequirements.IsBPWindowPresent = true;

        }

        ~Robot()
        {
        }



        /// <summary>
        /// Orders all filters by LongDescription, then keeps only those whose units are "$", "%" or
        /// empty, and stores them in the static FORMULA_FILTERS. For example, a filter in shares is
        /// dropped while one in percent stays, in alphabetical place.
        /// </summary>
        private void OnConfigLoaded(ConfigurationWindowManager configurationWindowManager)
        {
            Robot.FORMULA_FILTERS = configurationWindowManager.FiltersInOrder.OrderBy(x => x.LongDescription).ToList().Where(x => x.Units == "$" || x.Units == "%" || x.Units == "").ToList();
            // We don't set the filters here - we'll wait until they click on the formula button on BOX OUTs
        }

        private void Broker_AccountDownload(IBroker broker, Account account)
        {
        }

        /// <summary>
        /// Searches a snapshot of _executions for the given ExecId and updates only the first
        /// match; a commission for an unknown execution is ignored.
        /// </summary>
        private void Broker_CommissionReported(IBroker broker, string execId, double commission, double realizedPnl)
        {
            List<TradeExecution> tradeExecutionList = _executions.ToList().Where(x => x.ExecId == execId).ToList();
            if (tradeExecutionList.Count > 0)
            {
                TradeExecution tradeExecution = tradeExecutionList.First();
                tradeExecution.Commission = commission;
                tradeExecution.RealizedPnl = realizedPnl;
            }
        }

        /// <summary>
        /// Records this broker's end flag before UpdateSharedExecutions runs, then tells every
        /// executions grid that the end has arrived.
        /// </summary>
        private void Broker_ExecutionsEnd(IBroker broker)
        {
            _receivedExecutionsEnd[broker] = true;

            UpdateSharedExecutions();

            UpdateReceivedExecutionsEnd(true);

        }
        /// <summary>
        /// Updates both docked tab pages and floating windows, since an executions grid can live in
        /// either. The foreach casts each child control, so every entry in _childControls has to be
        /// a TITabPageWithSingleControl.
        /// </summary>
        private void UpdateReceivedExecutionsEnd(bool value)
        {
            foreach (TITabPageWithSingleControl tabPage in _childControls)
            {
                if (tabPage != null && tabPage.WidgetType == BrokerManagerWidget.Executions)
                {
                    ExecutionsGrid theControl = tabPage.TheControl as ExecutionsGrid;
                    if (theControl != null)
                    {
                        theControl.ReceivedExecutionsEnd = value;
                    }
                }
            }

            // Takes a list of the open forms that are not disposed, so the loop does not enumerate
            // Application.OpenForms itself.
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
            {
                FormWithSingleControl window = form as FormWithSingleControl;
                if (window != null && window.WidgetType == BrokerManagerWidget.Executions)
                {
                    ExecutionsGrid theControl = window.TheControl as ExecutionsGrid;
                    if (theControl != null)
                    {
                        theControl.ReceivedExecutionsEnd = value;
                    }
                }
            }

        }

        /// <summary>
        /// Asks the server for the stored refresh token of this broker's provider code; the broker
        /// is passed as client id so the reply can be routed back to it.
        /// </summary>
        public void GetAuthenticationToken(IBroker broker)
        {
            Dictionary<string, byte[]> dictionary = TalkWithServer.CreateMessage("command", "auth_token_command", "subcommand", "get_refresh_token", "request", "provider " + broker.InternalCode(), "show_errors", 0);
            _sendManager.SendMessage(dictionary, GetAuthenticationTokenResponse, false, broker, null);
        }

        /// <summary>
        /// A null body or a non-broker client id is ignored; otherwise the token attribute of the
        /// first XML node, or "" when absent, is handed to the broker.
        /// </summary>
        private void GetAuthenticationTokenResponse(byte[] body, object clientId)
        {
            if (body != null && clientId is IBroker)
            {
                IBroker broker = (IBroker)clientId;
                string respond = Encoding.UTF8.GetString(body);
                XmlDocument value = XmlHelper.Get(body);
                XmlNode tag = XmlHelper.Node(value, 0);
                string token = XmlHelper.Property(tag, "token", "");

                broker.AuthenticationToken(token);
            }
        }

        /// <summary>
        /// The provider code is lower-cased here, unlike the get request, and the token is put into
        /// the request string after it.
        /// </summary>
        public void SetAuthenticationToken(IBroker broker, string token)
        {
            Dictionary<string, byte[]> dictionary = TalkWithServer.CreateMessage("command", "auth_token_command", "subcommand", "add_token", "request", "provider " + broker.InternalCode().ToLower() + " token " + token, "show_errors", 0);
            _sendManager.SendMessage(dictionary, SetAuthenticationTokenResponse, false, broker, null);
        }

        /// <summary>
        /// Reads the status attribute of the first node and passes true to the broker only when it
        /// is exactly "success"; a missing status gives false.
        /// </summary>
        private void SetAuthenticationTokenResponse(byte[] body, object clientId)
        {
            if (body != null && clientId is IBroker)
            {
                IBroker broker = (IBroker)clientId;
                string respond = Encoding.UTF8.GetString(body);
                XmlDocument value = XmlHelper.Get(body);
                XmlNode tag = XmlHelper.Node(value, 0);
                string status = XmlHelper.Property(tag, "status", "");

                broker.SetAuthenticationTokenResponse(status == "success");
            }
        }

        /// <summary>
        /// The existing comment above states the goal.
        /// </summary>
        private void SubmitProfitBackfillRequests()
        {
            // this is an attempt to always show values on profit continuum charts at far left.

            ReceivedHistoricalData = false;
            // Cancels any backfill still outstanding so only the newest request stays active.
            if (_profitBackfillCancellationToken != null)
            {
                _sendManager.CancelMessage(_profitBackfillCancellationToken);
            }

            // Minutes since market open, truncated to int and capped at a full session plus
            // post-market. Example: 90 minutes after the open gives 90 when the cap is larger.
            // Before the open the difference is negative, so the pre-market length is used
            // instead.
            int difference = (int)(ServerFormats.Now - GuiEnvironment.GetMarketOpenLocalTime()).TotalMinutes;
            int chartMinutesPerDayGoal =
                MarketHoursSettingsModel.MARKET_OPEN_MINUTES_FULL_DAY + MarketHoursSettingsModel.POST_MARKET_MINUTES;
            int chartMinutesPerDay = Math.Min(difference, chartMinutesPerDayGoal);

            if (chartMinutesPerDay <= 0)
            {
                chartMinutesPerDay = MarketHoursSettingsModel.PRE_MARKET_MINUTES;
            }


            // Only positions whose broker has a completed-symbols entry and whose symbol is not in
            // it are requested; null positions and brokers without an entry are skipped.
            if (_positions.Count > 0 && chartMinutesPerDay > 0)
            {
                StringBuilder symbolList = new StringBuilder();

                foreach (Position position in _positions.ToList())
                {
                    if (position != null)
                    {
                        // Only subscribe for symbols if we're not subscribed already.
                        if (position.Broker != null && _historicalDataCompletedSymbols.ContainsKey(position.Broker) && !_historicalDataCompletedSymbols[position.Broker].Contains(position.Symbol))
                        {
                            // Symbols are gathered as a Tcl-style list for the "symbols"
                            // parameter.
                            TclList.LAppend(symbolList, position.Symbol);
                        }
                    }
                }

                // Returns without sending anything and marks the data as received, because every
                // symbol is already complete.
                if (symbolList.Length == 0)
                {
                    ReceivedHistoricalData = true;
                    HistoricalBarDataComplete();
                    UpdatePositionsProfitCharts();
                    return;
                }

                // The command name comes from BROKERAGE_PLUS_SETTINGS in the global settings,
                // defaulting to "candles_command".
                string tableName = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.GlobalSettings, "BROKERAGE_PLUS_SETTINGS"), "MAKE_AND_SHOW_COMMAND", "candles_command");

                // Asks for row_count one-minute candles with pre- and post-market offsets; with 90
                // minutes this sends "row_count 90 ... minutes_per_candle 1". The braces are plain
                // concatenated text, not format placeholders, so they are sent as written.
                string protoTypeStatement =
 "intraday {{START {{current(\"start\")}}} {CLOSE {{}}} {adjCLOSE {{if_empty(ref(0, \"CLOSE\"), ref(1, \"adjCLOSE\"))}}}} " +
 "{row_count " + chartMinutesPerDay.ToString() +
 " pack 0 minutes_per_candle 1 start_offset " + GetPreMarketMinutes().ToString() +
 " end_offset " + GetPostMarketMinutes().ToString() + "}";
                object[] parameters =
                {
                    "command", tableName,
                    "subcommand", "make_and_show",
                    "prototype", protoTypeStatement,
                    "symbols", symbolList.ToString(),
                    "show_errors", "1"
                };

                // The new token is stored so that the next call can cancel this request.
                _profitBackfillCancellationToken = new TalkWithServer.CancelToken();
                Dictionary<string, byte[]> h = TalkWithServer.CreateMessage(parameters);
                // IntradayBackfillResponse receives the candle data.
                _sendManager.SendMessage(h, IntradayBackfillResponse, true, null, _profitBackfillCancellationToken);
            }
            else
            {
                // With no positions there is nothing to fetch, so the data is marked received and
                // the charts are told at once.
                ReceivedHistoricalData = true;
                HistoricalBarDataComplete();
                UpdatePositionsProfitCharts();
            }
        }

        /// <summary>
        /// Sets the completion flag, then notifies every positions grid, docked or floating, on the
        /// UI thread.
        /// </summary>
        private void UpdatePositionsProfitCharts()
        {
            _isHistoricalBarDataComplete = true;

            // InvokeIfRequired moves the grid updates onto the form's thread when the call comes
            // from a server response thread.
            MiscHelper.InvokeIfRequired(this, delegate
            {
                foreach (TITabPageWithSingleControl tabPage in _childControls)
                {
                    if (tabPage != null && tabPage.WidgetType == BrokerManagerWidget.Positions)
                    {
                        PositionsGrid theControl = tabPage.TheControl as PositionsGrid;
                        if (theControl != null)
                        {
                            theControl.HistoricalBarDataComplete();
                        }
                    }
                }

                foreach (Form form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
                {
                    FormWithSingleControl window = form as FormWithSingleControl;
                    if (window != null && window.WidgetType == BrokerManagerWidget.Positions)
                    {
                        PositionsGrid theControl = window.TheControl as PositionsGrid;
                        if (theControl != null)
                        {
                            theControl.HistoricalBarDataComplete();
                        }
                    }
                }
            });
        }
    }
}
