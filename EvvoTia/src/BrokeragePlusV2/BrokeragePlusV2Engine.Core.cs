/*
 * Keeps a single shared trading engine, made on first use by Shared under a lock and released by
 * Shutdown, so that the next Shared call builds a fresh one. The constructor builds the helpers,
 * then loads the broker extensions and subscribes to their events. After that it starts the
 * strategies, the watches and the chart bridge, and it connects brokers last. The broker event
 * handlers send their work through InvokeIfRequired. In that work they fill the binding lists and
 * lookup maps the view reads, and they push the positions and accounts out to GuiEnvironment for
 * the charts. LiveFillCount tallies each broker's fills from connect until its executions list
 * ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using DalneVia.Clients.MarketData;
using DalneVia.Models;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// The engine's own state and its start: one engine per program (Shared), which loads the
    /// broker extensions, takes their accounts, positions, orders and executions into the lists
    /// the Brokerage+ view binds to, and starts the strategies, the watches and the chart bridge.
    /// </summary>
    public partial class BrokeragePlusV2Engine
    {
        /// <summary>Seconds a cancel may go unconfirmed before the messages say so.</summary>
        private const int CancelConfirmSeconds = 20;

        /// <summary>
        /// The one engine; read and written only under _sharedLock, and cleared by Shutdown only
        /// while it still points at the engine shutting down.
        /// </summary>
        private static BrokeragePlusV2Engine _existing;

        /// <summary>
        /// Captured in the constructor as the dispatcher of the thread that builds the engine.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Keyed by broker.Name(); a second broker with the same name makes Add throw, and the load
        /// loop then reports it and leaves it unsubscribed.
        /// </summary>
        private readonly Dictionary<string, IBroker> _brokerInterfaces = new Dictionary<string, IBroker>();
        /// <summary>
        /// Holds one delegate instance, so every position is handed the same gate object on each
        /// update.
        /// </summary>
        private readonly Func<Position, bool> _profitBarGate;

        // What the view shows.
        private readonly BindingList<Account> _accounts = new BindingList<Account>();
        private readonly BindingList<Position> _positions = new BindingList<Position>();
        private readonly BindingList<TradeOrder> _orders = new BindingList<TradeOrder>();
        private readonly BindingList<TradeExecution> _executions = new BindingList<TradeExecution>();
        private readonly BindingList<RobotMessage> _messages = new BindingList<RobotMessage>();
        private readonly List<Instrument> _instruments = new List<Instrument>();
        /// <summary>
        /// The latest position per account for each instrument; a position with no account is
        /// listed but not indexed here.
        /// </summary>
        private readonly Dictionary<Instrument, Dictionary<Account, Position>> _positionsByInstrument = new Dictionary<Instrument, Dictionary<Account, Position>>();

        // Exits in flight, trails and paired trades.
        private readonly object _exitLockGate = new object();
        private readonly Dictionary<Position, ExitLock.SentOrder> _actionPendingPositions = new Dictionary<Position, ExitLock.SentOrder>();
        private readonly Dictionary<string, ManagedTrail> _trails = new Dictionary<string, ManagedTrail>();
        private readonly Dictionary<string, RsPair> _rsPairs = new Dictionary<string, RsPair>();
        private readonly ConcurrentDictionary<TradeOrder, Timer> _cancelWatches = new ConcurrentDictionary<TradeOrder, Timer>();
        private readonly Dictionary<string, (decimal entryPrice, decimal realizedAtOpen, decimal largestShares)> _openStrategyTrades =
            new Dictionary<string, (decimal, decimal, decimal)>();

        // Quotes and market data.
        private readonly ConcurrentDictionary<string, TradeQuote> _latestQuotes = new ConcurrentDictionary<string, TradeQuote>();
        /// <summary>
        /// One set per loaded broker, created empty when the broker is registered, keyed by the
        /// broker object rather than its name.
        /// </summary>
        private readonly Dictionary<IBroker, HashSet<string>> _startedMarketFeed = new Dictionary<IBroker, HashSet<string>>();

        // Yesterday's closes and the profit backfill.
        private readonly object _yesterdayCloseLock = new object();
        private readonly Queue<string> _yesterdayCloseRequestQueue = new Queue<string>();
        private readonly HashSet<string> _requestedYesterdayClose = new HashSet<string>();
        private readonly HashSet<string> _yesterdayCloseResolved = new HashSet<string>();
        private bool _yesterdayCloseRequestInProgress;
        private TalkWithServer.CancelToken _yesterdayCloseRequestCancelToken;
        private readonly object _profitBackfillLock = new object();
        private readonly Queue<string> _profitBackfillQueue = new Queue<string>();
        private readonly HashSet<string> _requestedProfitBackfill = new HashSet<string>();
        private bool _profitBackfillInProgress;
        private TalkWithServer.CancelToken _profitBackfillCancelToken;

        // Broker links.
        private readonly object _connectingLock = new object();
        private readonly HashSet<string> _connecting = new HashSet<string>();
        private readonly HashSet<string> _userDisconnected = new HashSet<string>();
        private readonly HashSet<string> _liveExpected = new HashSet<string>();
        private readonly HashSet<string> _liveSeenUp = new HashSet<string>();
        private readonly HashSet<string> _rollingOver = new HashSet<string>();
        private readonly LiveDropBook _liveDrops = new LiveDropBook();
        private readonly LiveFillCount _liveFills;
        private bool _shuttingDown;

        // Timers and the trading day.
        private DispatcherTimer _chartRefreshTimer;
        private DispatcherTimer _haltTimer;
        private DispatcherTimer _sessionTimer;
        private DispatcherTimer _simTimer;
        private DispatcherTimer _liveTimer;
        private DateTime _sessionPremarketStart;
        private DateTime _closePricesRequestedFor;
        /// <summary>
        /// Starts at the server-clock time when the engine is built.
        /// </summary>
        private DateTime _liveBarsSince = ServerFormats.Now;
        /// <summary>
        /// Static, so this snapshot and its session date outlive Shutdown and carry over to the
        /// next engine Shared creates.
        /// </summary>
        private static Dictionary<string, decimal> _snapshot;
        private static DateTime _snapshotSessionDate;
        private Dictionary<string, SortedDictionary<DateTime, double>> _savedBars;
        private DateTime _savedBarsSessionDate;
        private Task<Dictionary<string, SortedDictionary<DateTime, double>>> _savedBarsPreload;
        private DateTime _savedBarsPreloadDate;
        private readonly HashSet<Position> _barsRestored = new HashSet<Position>();
        private bool _warnedNoCandleVolume;
        private readonly HashSet<TradeOrder> _haltCancelled = new HashSet<TradeOrder>();
        private int _simFailedAttempts;
        /// <summary>
        /// Starts at construction time in UTC, not server time.
        /// </summary>
        private DateTime _simLastAttempt = DateTime.UtcNow;

        // What the charts were last told.
        private Account _chartTradeAccount;
        private readonly HashSet<string> _chartTradeSymbols = new HashSet<string>();
        private readonly HashSet<string> _chartOrderSymbols = new HashSet<string>();
        private string _nameOverrideSignature;
        private string _chartHiddenSignature;
        private string _targetSignature;

        /// <summary>
        /// The order matters. Strategies must exist before StrategyRunner is built on it, and it
        /// must load before the runner starts. The broker events are subscribed in
        /// LoadBrokerInterfaces before ConnectAtStartup begins any connection, so the first
        /// account, position and order callbacks are not missed.
        /// </summary>
        private BrokeragePlusV2Engine(IConnectionMaster connectionMaster)
        {
            ConnectionMaster = connectionMaster;
            _dispatcher = Dispatcher.CurrentDispatcher;
            // The method-group conversion makes a delegate; storing it here avoids a new one per
            // position update.
            _profitBarGate = RecordsProfitBar;
            _liveFills = new LiveFillCount(AddMessage);
            Fills = new FillHistory(AddMessage);
            StrategyTrades = new StrategyHistory(AddMessage);
            Strategies = new StrategyStore(connectionMaster, AddMessage, GetAccount);
            StrategyRunner = new StrategyRunner(Strategies, new StrategyOrderGateway(connectionMaster), connectionMaster,
                AllPositions, (symbol, secType) => GetInstrument(symbol, secType), BeginInvokeIfRequired, AddMessage);
            SymbolColumns = new SymbolColumnFeed(connectionMaster, AddMessage);

            LoadBrokerInterfaces();
            // Registers this engine only if no other holder is set; Shutdown clears it only when
            // it is still this engine.
            if (RobotUtils.Current == null)
                RobotUtils.Current = this;
            // The engine never creates the market data client; callbacks are added only if it
            // already exists, and Shutdown removes the same pair.
            if (MarketDataClient.Created)
                MarketDataClient.Instance.AddCallbacks(OnTradeQuote, OnMarketDataConnection);

            LoadFormulaFilters();
            Strategies.Load();
            StrategyRunner.Start();
            StartSavedBarsPreload();
            StartSessionWatch();
            StartSimWatch();
            StartLiveWatch();
            StartChartBridge();
            // Last, so the watches and handlers are all running when the first connections start.
            ConnectAtStartup();
        }

        /// <summary>The engine, made on first use; every window and hook shares it.</summary>
        public static BrokeragePlusV2Engine Shared(IConnectionMaster connectionMaster)
        {
            // The lock plus ?? builds the engine at most once; a later call's connectionMaster
            // argument is ignored while an engine exists.
            lock (_sharedLock)
                return _existing ?? (_existing = new BrokeragePlusV2Engine(connectionMaster));
        }

        /// <summary>
        /// Lets go of everything: on program exit, or when the classic Brokerage Plus takes over
        /// while this engine holds nothing. The watches stop, the charts are unhooked, the brokers
        /// are no longer listened to, and the next Shared call makes a new engine.
        /// </summary>
        internal void Shutdown()
        {
            _shuttingDown = true;
            // Timers are made only when their watch starts, so any still null are skipped by the
            // null-conditional Stop.
            foreach (DispatcherTimer timer in new[] { _chartRefreshTimer, _haltTimer, _sessionTimer, _simTimer, _liveTimer })
                timer?.Stop();
            StopChartBridge();
            if (MarketDataClient.Created)
                MarketDataClient.Instance.RemoveCallbacks(OnTradeQuote, OnMarketDataConnection);
            // Iterates a copy and removes exactly the thirteen handlers LoadBrokerInterfaces adds;
            // the brokers themselves stay in _brokerInterfaces.
            foreach (IBroker broker in _brokerInterfaces.Values.ToList())
            {
                broker.Connected -= OnBrokerConnectionChanged;
                broker.Disconnected -= OnBrokerConnectionChanged;
                broker.AccountReceived -= OnAccountReceived;
                // AccountDownload shares OnAccountReceived with AccountReceived, so both
                // subscriptions must be removed.
                broker.AccountDownload -= OnAccountReceived;
                broker.AccountsComplete -= OnAccountsComplete;
                broker.AccountUpdated -= OnAccountUpdated;
                broker.MessageSent -= OnMessageSent;
                broker.OrderCreated -= OnOrderCreated;
                broker.OrderUpdated -= OnOrderUpdated;
                broker.ExecutionReported -= OnExecutionReported;
                broker.ExecutionsEnd -= OnExecutionsEnd;
                broker.PositionUpdated -= OnPositionUpdated;
                broker.PositionsEnd -= OnPositionsEnd;
            }
            SymbolColumns.Dispose();
            if (ReferenceEquals(RobotUtils.Current, this))
                RobotUtils.Current = null;
            // Clears the shared slot only if it still holds this engine, so an engine already
            // replaced cannot null out its successor.
            lock (_sharedLock)
                if (ReferenceEquals(_existing, this))
                    _existing = null;
        }

        /// <summary>The engine when one has been made, else null (nothing is started by asking).</summary>
        public static BrokeragePlusV2Engine Existing
        {
            // Takes the same lock as Shared but never creates an engine.
            get { lock (_sharedLock) return _existing; }
        }

        public BindingList<Account> AccountsList { get { return _accounts; } }
        public BindingList<Position> PositionsList { get { return _positions; } }
        public BindingList<TradeOrder> OrdersList { get { return _orders; } }
        public BindingList<TradeExecution> ExecutionsList { get { return _executions; } }
        public BindingList<RobotMessage> MessagesList { get { return _messages; } }
        /// <summary>
        /// Returns a copy, so a caller enumerating it is unaffected by later changes to the
        /// dictionary.
        /// </summary>
        public IEnumerable<IBroker> Brokers { get { return _brokerInterfaces.Values.ToList(); } }

        /// <summary>The alert strategies, their runner and the record of their closed trades.</summary>
        internal StrategyStore Strategies { get; }
        internal StrategyRunner StrategyRunner { get; }
        internal StrategyHistory StrategyTrades { get; }

        /// <summary>Every fill seen, kept across reconnects.</summary>
        internal FillHistory Fills { get; }

        /// <summary>The extra per-symbol columns (relative volume, moves) of the positions grids.</summary>
        internal SymbolColumnFeed SymbolColumns { get; }

        /// <summary>The quantity the chart's ladder buttons trade.</summary>
        internal decimal ChartTradeQuantity { get; set; } = 100;

        /// <summary>
        /// Loads the *BrokerInterface extensions and listens to each broker; a broker that throws
        /// while loading is left out and the rest still load.
        /// </summary>
        private void LoadBrokerInterfaces()
        {
            IList<IBroker> brokers;
            try
            {
                // A failure of the whole extension load leaves the engine with no brokers; the
                // constructor carries on, and ConnectAtStartup then finds no broker for any code.
                brokers = new ExtensionHelper(this, "*BrokerInterface.DLL", "GetBrokerExtensions").GetExtensions<IBroker>();
            }
            catch (Exception ex)
            {
                AddMessage("Couldn't load the broker extensions: " + ex.Message);
                return;
            }
            foreach (IBroker broker in brokers)
            {
                try
                {
                    // BrokerInit runs before registration; if it throws, the broker is neither
                    // stored nor subscribed and the loop moves to the next one.
                    broker.BrokerInit();
                    _brokerInterfaces.Add(broker.Name(), broker);
                    _startedMarketFeed[broker] = new HashSet<string>();
                    broker.Connected += OnBrokerConnectionChanged;
                    broker.Disconnected += OnBrokerConnectionChanged;
                    broker.AccountReceived += OnAccountReceived;
                    // Both account events feed one handler; repeats are harmless because
                    // AddAccountIfRequired skips accounts already listed.
                    broker.AccountDownload += OnAccountReceived;
                    broker.AccountsComplete += OnAccountsComplete;
                    broker.AccountUpdated += OnAccountUpdated;
                    broker.MessageSent += OnMessageSent;
                    broker.OrderCreated += OnOrderCreated;
                    broker.OrderUpdated += OnOrderUpdated;
                    broker.ExecutionReported += OnExecutionReported;
                    broker.ExecutionsEnd += OnExecutionsEnd;
                    broker.PositionUpdated += OnPositionUpdated;
                    broker.PositionsEnd += OnPositionsEnd;
                }
                catch (Exception ex)
                {
                    AddMessage("Broker " + SafeName(broker) + " failed to load: " + ex.Message);
                }
            }
            // A second pass, so BrokerLoaded runs only after every broker is registered and
            // subscribed; a broker that throws here stays registered.
            foreach (IBroker broker in _brokerInterfaces.Values.ToList())
            {
                try { broker.BrokerLoaded(); }
                catch (Exception ex) { AddMessage("Broker " + SafeName(broker) + " failed to start: " + ex.Message); }
            }
        }

        /// <summary>
        /// Used wherever a broker is named in a message; a null broker or a null name gives
        /// "&lt;null&gt;", and a Name() that throws gives "&lt;unnamed&gt;".
        /// </summary>
        private static string SafeName(IBroker broker)
        {
            try { return broker?.Name() ?? "<null>"; }
            catch (Exception) { return "<unnamed>"; }
        }

        /// <summary>Connects the paper broker, and the brokers saved as connected when auto-reconnect is on.</summary>
        private void ConnectAtStartup()
        {
            // The saved list of brokers that were connected, read from the "Robot" settings.
            string saved = new RobotSettings("Robot").ConnectedBrokers;
            List<string> codes = SimAlwaysOn.ToConnectAtStartup(_brokerInterfaces.Values.Select(b => b.InternalCode()),
                saved, GuiEnvironment.AutoReconnectBrokers, SimAlwaysOn.SimCodes);
            foreach (string code in codes)
            {
                IBroker broker = BrokerByCode(code);
                // Codes with no loaded broker, and brokers already connected, are skipped.
                if (broker != null && !broker.IsConnected())
                {
                    // ExpectLive is called before BeginConnect, and only for codes that are not
                    // sim codes.
                    if (!SimAlwaysOn.IsSim(code))
                        ExpectLive(code);
                    BeginConnect(broker);
                }
            }
        }

        /// <summary>
        /// Null accounts are ignored. The Contains check keeps the list free of duplicates, and the
        /// chart account list and shared overrides are rebuilt only when an account is really
        /// added.
        /// </summary>
        private void AddAccountIfRequired(Account account)
        {
            if (account == null)
                return;
            InvokeIfRequired(() =>
            {
                if (_accounts.Contains(account))
                    return;
                _accounts.Add(account);
                SetAccountsForChartTrade();
                UpdateSharedAccountNameOverrides();
                UpdateSharedChartHiddenAccounts();
            });
        }

        private void OnAccountReceived(IBroker broker, Account account)
        {
            AddAccountIfRequired(account);
        }

        /// <summary>
        /// Runs once a broker's account list is finished: strategies are linked to accounts, then
        /// the chart's tradable accounts are rebuilt.
        /// </summary>
        private void OnAccountsComplete(IBroker broker)
        {
            InvokeIfRequired(() =>
            {
                Strategies.LinkAccounts();
                SetAccountsForChartTrade();
                UpdateChartTradeRequirements();
            });
        }

        /// <summary>
        /// The account is listed first, then the value is set, both through InvokeIfRequired in
        /// that order. Only unrealized profit also calls MarkChanged, and update types not in the
        /// switch are ignored.
        /// </summary>
        private void OnAccountUpdated(IBroker broker, Account account, AccountUpdateType accountUpdateType, double value)
        {
            if (account == null)
                return;
            AddAccountIfRequired(account);
            InvokeIfRequired(() =>
            {
                switch (accountUpdateType)
                {
                    case AccountUpdateType.AccountValue: account.AccountValue = value; break;
                    case AccountUpdateType.BuyingPower: account.BuyingPower = value; break;
                    case AccountUpdateType.RealizedProfit: account.RealizedProfit = value; break;
                    case AccountUpdateType.UnrealizedProfit:
                        account.UnrealizedProfit = value;
                        account.MarkChanged("UnrealizedProfit");
                        break;
                    case AccountUpdateType.AvailableFunds: account.AvailableFunds = value; break;
                }
            });
        }

        /// <summary>
        /// A position from a broker: kept under its instrument and account, tagged with the
        /// strategy that opened it, fed with quotes and listed (new positions first).
        /// </summary>
        private void OnPositionUpdated(IBroker broker, Position position)
        {
            // Positions with no instrument are dropped whole; the checks below run on the
            // InvokeIfRequired path.
            if (position?.Instrument == null)
                return;
            InvokeIfRequired(() =>
            {
                AddAccountIfRequired(position.Account);
                if (!_instruments.Contains(position.Instrument))
                    _instruments.Add(position.Instrument);
                if (position.Account != null)
                {
                    if (!_positionsByInstrument.TryGetValue(position.Instrument, out Dictionary<Account, Position> byAccount))
                        _positionsByInstrument[position.Instrument] = byAccount = new Dictionary<Account, Position>();
                    byAccount[position.Account] = position;
                }
                position.SetProfitBarGate(_profitBarGate);
                // Strategy tagging happens only while the position has none, so an existing tag is
                // never overwritten.
                if (position.Strategy == null)
                    TagWithStrategy(position);
                // A new position object goes to the top of the list, and its saved bars and
                // yesterday's close are requested once. Later updates to the same object skip that
                // and only refresh the trade record, feed, columns and shared rows.
                if (!_positions.Contains(position))
                {
                    _positions.Insert(0, position);
                    RestoreSavedBars(position);
                    RequestYesterdayCloseData(position.Symbol);
                }
                RecordStrategyTrade(position);
                SubscribeMarketFeedIfRequired(broker, position.Instrument);
                UpdateSymbolColumnSubscriptions();
                UpdateSharedPositions();
            });
        }

        private void OnPositionsEnd(IBroker broker)
        {
            InvokeIfRequired(() =>
            {
                // The profit backfill is requested after the broker has sent its full positions
                // list.
                RequestProfitBackfill();
                UpdateSharedPositions();
            });
        }

        /// <summary>Tells the charts and the rest of the program the positions as they are now.</summary>
        private void UpdateSharedPositions()
        {
            // Works from a copy of the list; GuiEnvironment.CurrentPositions is replaced with a
            // new list each time, never edited in place.
            var rows = new List<RowData>();
            foreach (Position position in _positions.ToList())
            {
                RowData row = position.ToRowData();
                AddTrailFields(row, position);
                rows.Add(row);
            }
            GuiEnvironment.CurrentPositions = rows;
            UpdateSharedAccountNameOverrides();
            UpdateSharedChartHiddenAccounts();
            UpdateSharedMoneyMachineTargets();
            RefreshChartsPositionPnL();
        }

        /// <summary>The accounts a chart can trade, rebuilt from the accounts that have a broker.</summary>
        private void SetAccountsForChartTrade()
        {
            // Cleared and rebuilt in full; accounts with no broker are left out. The values are
            // copied as they are now, so a later account update reaches the chart entries only
            // when this runs again.
            GuiEnvironment.ChartTradeAccounts.Clear();
            foreach (Account account in _accounts.ToList().Where(a => a?.Broker != null))
            {
                GuiEnvironment.ChartTradeAccounts.Add(new ChartTradeAccount
                {
                    UserAccountId = account.UserAccountId,
                    DisplayName = account.DisplayName,
                    Name = account.Name,
                    RealizedProfit = account.RealizedProfit,
                    EnablePrivacy = account.EnablePrivacy,
                    PrivateName = account.PrivateName,
                    PrivacyName = account.PrivacyName,
                });
            }
            UpdateChartTradeRequirements();
        }

        /// <summary>
        /// Counts the fills each broker reports between connecting and the end of its executions
        /// list, and says how many were read back once the list has ended.
        /// </summary>
        private sealed class LiveFillCount
        {
            /// <summary>
            /// Only brokers between connecting and the end of their executions list have an entry;
            /// a missing entry means fills are not being counted.
            /// </summary>
            private readonly Action<string> _say;
            private readonly Dictionary<IBroker, int> _since = new Dictionary<IBroker, int>();

            public LiveFillCount(Action<string> say)
            {
                _say = say;
            }

            /// <summary>
            /// Connecting starts the count at zero, also for a reconnect; disconnecting drops the
            /// entry.
            /// </summary>
            public void ConnectionChanged(IBroker broker, bool connected)
            {
                if (broker == null)
                    return;
                if (connected)
                    _since[broker] = 0;
                else
                    _since.Remove(broker);
            }

            /// <summary>
            /// Fills from a broker with no entry, for example after its list ended, are not
            /// counted.
            /// </summary>
            public void FillReported(IBroker broker)
            {
                if (broker != null && _since.TryGetValue(broker, out int count))
                    _since[broker] = count + 1;
            }

            /// <summary>A new trading day: the counts of the old one are dropped.</summary>
            public void NewDay()
            {
                // Keeps every broker being counted but sets each count back to zero.
                foreach (IBroker broker in _since.Keys.ToList())
                    _since[broker] = 0;
            }

            /// <summary>
            /// Reports once and removes the entry, so a repeated list end with no reconnect says
            /// nothing. For example, three fills give "Name: 3 fills read back from the broker."
            /// and one gives "1 fill".
            /// </summary>
            public void ListEnded(IBroker broker)
            {
                if (broker == null || !_since.TryGetValue(broker, out int count))
                    return;
                _since.Remove(broker);
                _say?.Invoke(SafeName(broker) + ": " + count + (count == 1 ? " fill" : " fills") + " read back from the broker.");
            }
        }
    }
}
