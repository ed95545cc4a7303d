using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.ServerConnection;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using DataServer;
using EvvoTia;
using EvvoTia.MoneyMachine.Ports;

namespace Tests.MoneyMachine
{
    /// <summary>
    /// The Robot as the program opens it (a signed-in connection to the data-server stand-in, the
    /// paper broker connected, the DalneVia stand-in of the "DalneVia" collection answering the halt checks), with a test symbol
    /// whose price the test sets in its own copy of the stand-in's market file, and Money Machine
    /// sessions started through MoneyMachineEngineClass as the positions grid starts them.
    /// </summary>
    public sealed class MoneyMachineDesk : IDisposable
    {
        // One that the DalneVia market lists and the shipped market file does not, so that the
        // DalneVia quotes walk from the price the test sets, not from the shipped file's.
        public const string SYMBOL = "QQQ";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "mm-desk-" + Guid.NewGuid().ToString("N"));
        private readonly Server _server;
        private readonly Tests.DalneVia.DalneViaStandIn _dalneVia;
        private readonly long _journalMark = MoneyMachineJournalLog.Latest;
        private readonly List<XmlNode> _globalSettings = GuiEnvironment.GlobalSettings;
        private readonly string _brokerCode;
        private readonly IBroker _broker;
        /// <summary>
        /// The program's one connection: ConnectionMaster.First, which the Money Machine's symbol
        /// feeds send through (made here when no test has made one yet).
        /// </summary>
        public readonly ConnectionMaster Master = ConnectionMaster.First ?? new ConnectionMaster();
        public readonly Robot Robot;
        public readonly Account Account;
        public readonly List<LossCheckRequest> LossChecks = new List<LossCheckRequest>();
        public readonly List<ExitPromptRequest> ExitPrompts = new List<ExitPromptRequest>();

        /// <summary>The window's alert stream the session is armed on.</summary>
        private sealed class AlertStream : IMoneyMachineAlertSource
        {
            public Action<List<RowData>> Rows;
            public string Description => "the test's alert window";
            public void Start(Action<List<RowData>> onRows) { Rows = onRows; }
            public void Stop() { Rows = null; }
        }

        /// <summary>The host window: runs calls at once and keeps the prompts it is asked to show.</summary>
        private sealed class Host : IMoneyMachineHost
        {
            private readonly MoneyMachineDesk _desk;
            public Host(MoneyMachineDesk desk) { _desk = desk; }
            public bool IsAlive => true;
            public void Invoke(Action action) { action(); }
            public void BeginInvoke(Action action) { action(); }
            public void Activate() { }
            public void SessionStarted() { }
            public void SetRunning(bool running) { }
            public void PendingStatusChanged() { }
            public void StartCountdown() { }
            public bool RaceLoadAborted => false;
            public void CloseExitPrompts(string symbol) { }
            public void ShowExitPrompt(ExitPromptRequest request) { lock (_desk.ExitPrompts) _desk.ExitPrompts.Add(request); }
            public void ShowLossCheckPrompt(LossCheckRequest request) { lock (_desk.LossChecks) _desk.LossChecks.Add(request); }
        }

        private readonly AlertStream _alerts = new AlertStream();

        /// <summary>
        /// A desk on the paper broker (PAP), or on another broker's paper account by its internal
        /// code (APS: Alpaca Paper, through the DalneVia stand-in that the global settings name).
        /// </summary>
        public MoneyMachineDesk(Tests.DalneVia.DalneViaStandIn dalneVia, double price, string brokerCode = "PAP")
        {
            _brokerCode = brokerCode;
            ServerFolder.CopyTo(_folder);
            _dalneVia = dalneVia;
            SetPrice(price);
            _server = new Server(new ServerData(_folder), 0);
            _server.Start();
            // Pointed at this desk's server and signed in there, as after a connection change.
            bool signedIn = false;
            Master.LoginManager.AccountStatusUpdate += (source, args) => signedIn |= args.accountStatus == AccountStatus.GoodAccount;
            Master.LoginManager.VendorId = "CyleNia";
            Master.ConnectionBase.ConnectionFactory = new TcpIpConnectionFactory("127.0.0.1", _server.Port);
            Master.LoginManager.Username = "trader";
            Master.LoginManager.Password = "trader";
            Master.LoginManager.HardReset();
            GuiEnvironment.Add("", Master);
            Wait(() => signedIn, 15000);
            GuiEnvironment.Authorizations["robot"] = true;
            // Restored from a layout as the program restores it, with a Messages tab.
            XmlDocument layout = new XmlDocument();
            layout.LoadXml("<WINDOW><TRADING_STRATEGIES /><WIDGET_TABS><TAB WIDGET_TYPE=\"Messages\" /></WIDGET_TABS></WINDOW>");
            Robot = new Robot(Master);
            Robot.Restore(layout.DocumentElement, true, false);
            Robot.Show();
            if (brokerCode != "PAP")
            {
                XmlDocument settings = new XmlDocument();
                settings.LoadXml("<GLOBAL_SETTINGS><BROKER_SERVICES><SERVICE_ENDPOINT>" + dalneVia.Endpoint + "</SERVICE_ENDPOINT></BROKER_SERVICES></GLOBAL_SETTINGS>");
                GuiEnvironment.GlobalSettings = new List<XmlNode> { settings.DocumentElement };
            }
            IBroker paper = Private<Dictionary<string, IBroker>>(Robot, "_brokerInterfaces").Values.First(b => b.InternalCode() == brokerCode);
            paper.Connect();
            _broker = paper;
            // A session starts only once the broker's positions and executions are in.
            Wait(() => Accounts.Any(a => a.Broker == paper) && !Robot.BrokerInitializing(), 15000);
            Account = Accounts.First(a => a.Broker == paper);
            // The positions grid tells the session of its fills (PositionsGrid._orders_ListChanged);
            // the grid holds a Chart, which Mono cannot build, so the desk passes them on as it does.
            System.ComponentModel.IBindingList orders = Private<System.ComponentModel.IBindingList>(Robot, "OrdersList");
            orders.ListChanged += (sender, e) =>
            {
                if (e.NewIndex < 0 || e.NewIndex >= orders.Count) return;
                TradeOrder order = (TradeOrder)orders[e.NewIndex];
                if (order.Status == TradeOrderStatus.Filled && order.EntryMethod == "Money Machine")
                    MoneyMachineEngineClass.Existing?.GetSessionByUserAccountID(order.Account.UserAccountId, order.Broker.InternalCode())
                        ?.UpdateOpenPositionEntryPrice(order.Symbol, order.Account.UserAccountId, order.Broker.InternalCode(), order.FilledPrice);
            };
        }

        private IEnumerable<Account> Accounts => Private<IEnumerable<Account>>(Robot, "AccountsList");

        /// <summary>The shares the paper broker holds in the test symbol.</summary>
        public decimal PaperShares => Private<IEnumerable<Position>>(Robot, "PositionsList")
            .Where(p => p.Symbol == SYMBOL && p.Account == Account).Sum(p => p.Shares);

        /// <summary>Settings for an alert-driven long session on the paper account, before any exit rule.</summary>
        public MoneyMachineSettingsClass Settings()
        {
            return new MoneyMachineSettingsClass
            {
                UserAccountId = Account.UserAccountId,
                BrokerInternalCode = _brokerCode,
                RuleName = "Test alerts",
                FilterCode = "Price",
                Config = "O=1",
                UseAlertsForEntry = true,
                MaxSymbolPositions = 1,
                EntrySymbolPositions = 1,
                PositionSize = 100,
                PositionSizingMode = GuiEnvironment.MMPositionSizing.WholeShares,
                TradeDirection = "Long",
                // Limit orders that may fill outside regular hours, so that entries and exits go
                // out whatever the time of the test run.
                UseLimitEntries = true,
                FillPrePostMarket = true,
                EntryLimitActiveSeconds = 120,
                // 4% through the last price (exits take the offset below it): an exit that a price
                // drop sets off fills even when the session's last price is still the one before it.
                EntryLimitOffset = -4,
                EntryLimitOffsetIsPercent = true
            };
        }

        /// <summary>
        /// Starts the session as the positions grid does, armed on the test's alert window (set as
        /// the session's alert source, as the Money Machine strip does). The engine starts a
        /// session with no start time only while the market is open; at other times the test
        /// passes that one gate by the session's own start step.
        /// </summary>
        public MoneyMachineSessionClass Start(MoneyMachineSettingsClass settings)
        {
            MoneyMachineEngineClass engine = MoneyMachineEngineClass.Shared(Master);
            MoneyMachineSessionClass session = engine.GetSessionByUserAccountID(Account.UserAccountId, _brokerCode);
            if (session == null)
            {
                // Settings with no rank column are refused before anything starts, which leaves
                // the account's session registered with the engine.
                engine.StartMoneyMachineSession(new MoneyMachineSettingsClass { UserAccountId = Account.UserAccountId, BrokerInternalCode = _brokerCode }, new Host(this));
                session = engine.GetSessionByUserAccountID(Account.UserAccountId, _brokerCode);
            }
            session.AlertSource = _alerts;
            string result = engine.StartMoneyMachineSession(settings, new Host(this), null, null, null);
            if (!session.AutoTradingRunning && result == "notstarted" && !GuiEnvironment.IsMarketOpenNow())
            {
                result = (string)typeof(MoneyMachineSessionClass).GetMethod("StartAutoTradingOnAccount", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(session, new object[] { null });
            }
            if (!session.AutoTradingRunning)
                throw new InvalidOperationException("the session did not start: " + result);
            return session;
        }

        /// <summary>Starts the session, sends one alert at 50 and waits for the paper fill and its report.</summary>
        public MoneyMachineSessionClass Enter(MoneyMachineSettingsClass settings)
        {
            MoneyMachineSessionClass session = Start(settings);
            Alert(50.0);
            string journal() => string.Join("\n", Journal);
            Xunit.Assert.True(Wait(() => PaperShares == 100, 20000), "no fill: " + journal());
            Xunit.Assert.True(JournalHas(SYMBOL + " filled: Long 100 share(s) at 50.00."), journal());
            return session;
        }

        /// <summary>An alert row of the window the session is armed on.</summary>
        public void Alert(double price)
        {
            RowData row = new RowData();
            row.Data["SYMBOL"] = SYMBOL;
            row.Data["PRICE"] = price;
            row.Data["TYPE"] = "NHP";
            _alerts.Rows(new List<RowData> { row });
        }

        /// <summary>
        /// The test symbol's price: in the data server's market (where it does not swing; the top
        /// lists and the paper fills read it) and, half a per cent under it, as the last trade of
        /// the DalneVia market (whose trade quotes walk on from there and price the Robot's limit
        /// exits, so that a sell at the last fills at the paper's price).
        /// </summary>
        public void SetPrice(double price)
        {
            lock (_dalneVia.Market.Lock)
                _dalneVia.Market.Find(SYMBOL).Trade(Math.Round((decimal)price * 0.995m, 2), 100, 100, 100);
            string path = Path.Combine(_folder, "MarketData.xml");
            XmlDocument document = new XmlDocument();
            document.Load(path);
            XmlElement symbol = (XmlElement)document.SelectSingleNode("//SYMBOLS/SYMBOL[@D_Symbol='" + SYMBOL + "']");
            if (symbol == null)
            {
                symbol = (XmlElement)document.SelectSingleNode("//SYMBOLS/SYMBOL").CloneNode(false);
                symbol.SetAttribute("D_Symbol", SYMBOL);
                document.SelectSingleNode("//SYMBOLS").AppendChild(symbol);
            }
            symbol.SetAttribute("PUp15", "0");
            symbol.SetAttribute("FCD", "0");
            symbol.SetAttribute("Price", price.ToString(System.Globalization.CultureInfo.InvariantCulture));
            document.Save(path);
            // The stand-in reloads the file when its time changes.
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddSeconds(_saves++));
        }
        private int _saves = 1;

        /// <summary>
        /// One more value of the test symbol in the data server's market (its alerts fire on
        /// these: RD 100 is a new high).
        /// </summary>
        public void SetValue(string code, string value)
        {
            string path = Path.Combine(_folder, "MarketData.xml");
            XmlDocument document = new XmlDocument();
            document.Load(path);
            ((XmlElement)document.SelectSingleNode("//SYMBOLS/SYMBOL[@D_Symbol='" + SYMBOL + "']")).SetAttribute(code, value);
            document.Save(path);
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddSeconds(_saves++));
        }

        /// <summary>The session's journal lines since the desk opened.</summary>
        public List<string> Journal => MoneyMachineJournalLog.Since(_journalMark).Select(l => l.Text).ToList();

        public bool JournalHas(string text, int ms = 20000) => Wait(() => Journal.Any(l => l.Contains(text)), ms);

        public static bool Wait(Func<bool> condition, int ms)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return condition();
        }

        private static T Private<T>(object o, string name)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            FieldInfo field = o.GetType().GetField(name, flags);
            return (T)(field != null ? field.GetValue(o) : o.GetType().GetProperty(name, flags).GetValue(o));
        }

        public void Dispose()
        {
            MoneyMachineEngineClass.Existing?.StopMoneyMachineSessions(null, true);
            // The Robot's order refresh follow-up (150 ms) must run before the window closes: it
            // invokes on the window from a timer thread.
            Wait(() => false, 500);
            if (_brokerCode != "PAP")
            {
                // The Robot subscribed the quotes of this broker's positions: a later desk's Robot
                // would price its entries from them.
                _broker.Disconnect();
                global::DalneVia.Clients.MarketData.MarketDataClient.Instance.UnSubscribeTradeQuote(_broker.Name(), new List<string> { SYMBOL });
            }
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Close();
            GuiEnvironment.Authorizations.Remove("robot");
            GuiEnvironment.GlobalSettings = _globalSettings;
            Master.ConnectionBase.Reset();
            _server.Stop();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }
}
