using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using BrokerInterfaceIB;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using EvvoTia;
using Xunit;

namespace Tests.BrokersB
{
    /// <summary>
    /// The Interactive Brokers part (012) as the Robot loads it (GetBrokerExtensions) and listens
    /// to it, against the workstation that stubs/IBApi simulates in this process. The workstation
    /// is reached at the host and port of the ROBOT_IB settings, which point at this machine; the
    /// connection type and client id are the ones a former session saved.
    /// </summary>
    public class IBBrokerTests : IDisposable
    {
        /// <summary>
        /// Written into ROBOT_IB; the saved connection type decides which of the two ports the
        /// broker dials.
        /// </summary>
        private const int PaperPort = 7497;
        private const int LivePort = 7496;

        /// <summary>
        /// Read at construction so Dispose restores the process-wide config this class replaces for
        /// each test.
        /// </summary>
        private readonly List<XmlNode> _xmlConfig = GuiEnvironment.XmlConfig;
        /// <summary>
        /// Built without a user, unlike the hosts of the other broker tests.
        /// </summary>
        private readonly BrokerHost _host = new BrokerHost();

        public IBBrokerTests()
        {
            var document = new XmlDocument();
            // Only the host name and the two workstation ports are given; any other ROBOT_IB
            // attribute is absent.
            document.LoadXml($"<CONFIG><ROBOT_IB HOSTNAME=\"127.0.0.1\" TWS_PAPER_PORT=\"{PaperPort}\" TWS_LIVE_PORT=\"{LivePort}\" /></CONFIG>");
            GuiEnvironment.XmlConfig = new List<XmlNode> { document.DocumentElement };
        }

        public void Dispose()
        {
            _host.Dispose();
            // Restored after the host is disposed, so the broker's teardown still sees the test
            // config.
            GuiEnvironment.XmlConfig = _xmlConfig;
        }

        /// <summary>
        /// Loads the broker the way the Robot does and connects it with the saved connection
        /// type (the ConnectForm's choice of an earlier session).
        /// </summary>
        private IBroker Connect(TwsConnectionType connectionType, int clientId)
        {
            // The factory must yield exactly one broker. The settings are written before Connect
            // because Connect reads them: blank values instead bring up ConnectForm, as the dialog
            // test shows.
            var broker = (IBroker)Assert.Single(IBManager.GetBrokerExtensions(null));
            SaveSetting("ibLoginType", ((int)connectionType).ToString());
            SaveSetting("ibClientId", clientId.ToString());
            _host.Attach(broker);
            Assert.True(broker.Connect());
            // All three must hold: connected, a positions end seen, and at least one account
            // reported.
            Assert.True(BrokerHost.WaitFor(() => broker.IsConnected() && _host.PositionsEndCount > 0 && _host.Accounts.Count > 0, TimeSpan.FromSeconds(20)));
            return broker;
        }

        private static void SaveSetting(string name, string value)
        {
            // The settings class lives in the broker's own assembly, so it is reached by name; its
            // Default instance is the one the broker reads.
            var settings = typeof(IBManager).Assembly.GetType("BrokerInterfaceIB.Properties.Settings");
            var current = settings.GetProperty("Default").GetValue(null);
            // Only the in-memory value is set; nothing is saved, and each property here takes a
            // string.
            settings.GetProperty(name).SetValue(current, value);
        }

        [Fact]
        public void MarketOrderIsFilledAndReportedBack()
        {
            var broker = Connect(TwsConnectionType.TwsPaperTrading, 11);
            var account = Assert.Single(_host.Accounts);
            Assert.StartsWith("DU", account.Name);
            Assert.Same(broker, account.Broker);
            // Waits for the net liquidation update before trading, so the account download is
            // complete.
            Assert.True(BrokerHost.WaitFor(() => _host.AccountUpdates.Any(u => u.Type == AccountUpdateType.NetLiquidation), TimeSpan.FromSeconds(5)));
            var held = _host.GetPosition("IBFILL", broker, account).Shares;

            broker.SubmitOrder(account, "IBFILL", true, TradeType.Market, 100, source: TradeOrderSource.button);

            // SubmitOrder records the created order before returning, since this Single is checked
            // before any wait.
            var created = Assert.Single(_host.CreatedOrders);
            // Waits both for an execution tied to this order and for a Filled status update.
            Assert.True(BrokerHost.WaitFor(() => _host.Executions.Any(e => e.Order == created) && _host.OrderUpdates.Any(u => u.Status == TradeOrderStatus.Filled), TimeSpan.FromSeconds(10)));
            var (execution, order) = _host.Executions.Single(e => e.Order == created);
            Assert.Same(created, order);
            Assert.True(execution.IsBuy);
            Assert.Equal(100m, execution.Shares);
            Assert.True(execution.Price > 0);
            Assert.Equal(account, execution.Account);
            // The filled price equals the execution's double price converted to decimal.
            Assert.Equal((decimal)execution.Price, order.FilledPrice);
            // Expected shares are relative to what the account held before: 0 held gives 100.
            Assert.Equal(held + 100, _host.GetPosition("IBFILL", broker, account).Shares);
        }

        [Fact]
        public void ReconnectDownloadsThePositionsHeld()
        {
            var first = Connect(TwsConnectionType.TwsPaperTrading, 12);
            var account = Assert.Single(_host.Accounts);
            // A 50-share market sell, so the account ends short.
            first.SubmitOrder(account, "IBHOLD", false, TradeType.Market, 50, source: TradeOrderSource.button);
            Assert.True(BrokerHost.WaitFor(() => _host.Executions.Any(e => e.Execution.Symbol == "IBHOLD"), TimeSpan.FromSeconds(10)));
            // Disconnect reports success and the broker reports itself disconnected.
            Assert.True(first.Disconnect());
            Assert.False(first.IsConnected());
            // Messages the first connection read before it closed still reach it, and would mark the
            // shared position as its own after the new connection's report: let them land first.
            System.Threading.Thread.Sleep(500);

            using (var host = new BrokerHost())
            {
                // A second, freshly loaded broker on its own host, so any position it reports is
                // from the new connection's download.
                var broker = (IBroker)Assert.Single(IBManager.GetBrokerExtensions(null));
                host.Attach(broker);
                // Reconnects from the saved settings without a dialog and reports that no new
                // sign-in is needed.
                Assert.True(((IReconnectsQuietly)broker).ReconnectQuietly(out var needsSignIn));
                Assert.False(needsSignIn);
                Assert.True(BrokerHost.WaitFor(() => host.PositionsEndCount > 0, TimeSpan.FromSeconds(20)));
                // The last update for the symbol, after any earlier ones in the download.
                var position = host.PositionUpdates.Last(p => p.Symbol == "IBHOLD");
                // At most −50 rather than equal, so the check holds whatever short the account
                // already had.
                Assert.True(position.Shares <= -50);
                // Compared by name because the new host builds its own Account objects.
                Assert.Equal(account.Name, position.Account.Name);
                Assert.Same(broker, position.Broker);
                broker.Disconnect();
            }
        }

        [Fact]
        public void WorkingOrderIsCancelled()
        {
            var broker = Connect(TwsConnectionType.TwsPaperTrading, 13);
            var account = Assert.Single(_host.Accounts);

            // A buy limit at a cent cannot fill at the simulated prices (10 dollars and up).
            broker.SubmitOrder(account, "IBCANCEL", true, TradeType.Limit, 10, limitPrice: 0.01m, source: TradeOrderSource.button);
            var order = Assert.Single(_host.CreatedOrders);
            // The workstation reports a working order as Placed; the cancel is sent only after
            // that.
            Assert.True(BrokerHost.WaitFor(() => _host.OrderUpdates.Any(u => u.Order == order && u.Status == TradeOrderStatus.Placed), TimeSpan.FromSeconds(10)));

            broker.CancelOrder(order, TradeOrderSource.button);

            Assert.True(BrokerHost.WaitFor(() => _host.OrderUpdates.Any(u => u.Order == order && u.Status == TradeOrderStatus.Cancelled), TimeSpan.FromSeconds(10)));
            // No execution for the symbol, so the order never filled.
            Assert.DoesNotContain(_host.Executions, e => e.Execution.Symbol == "IBCANCEL");
        }

        [Fact]
        public void PriceOffTheTickIsRejected()
        {
            var broker = Connect(TwsConnectionType.TwsPaperTrading, 14);
            var account = Assert.Single(_host.Accounts);

            // A limit of 12.345 has three decimal places.
            broker.SubmitOrder(account, "IBTICK", true, TradeType.Limit, 10, limitPrice: 12.345m, source: TradeOrderSource.button);

            var order = Assert.Single(_host.CreatedOrders);
            // The rejection shows on the order's own status.
            Assert.True(BrokerHost.WaitFor(() => order.Status == TradeOrderStatus.Rejected, TimeSpan.FromSeconds(10)));
            Assert.Contains("minimum price variation", order.ErrorReason);
        }

        [Fact]
        public void MarketFeedTicksTheRobot()
        {
            var broker = Connect(TwsConnectionType.TwsPaperTrading, 15);

            broker.StartMarketFeed(_host.GetInstrument("IBFEED"));

            // Waits for at least six ticks of the symbol so that both a bid and an ask have
            // arrived.
            Assert.True(BrokerHost.WaitFor(() => _host.Ticks.Count(t => t.Symbol == "IBFEED") >= 6, TimeSpan.FromSeconds(10)));
            var ticks = _host.Ticks.Where(t => t.Symbol == "IBFEED").ToList();
            var bid = ticks.First(t => t.Type == Robot.PriceType.Bid).Price;
            var ask = ticks.First(t => t.Type == Robot.PriceType.Ask).Price;
            // Only the first bid and the first ask are compared.
            Assert.True(bid < ask);
        }

        /// <summary>
        /// The stand-ins price a symbol alike: a market buy fills a cent above the data-server
        /// stand-in's price of the moment (MarketData.PriceAt, which the ticket quotes), and the
        /// DalneVia stand-in's market (Alpaca's quotes and fills) stands at that price too.
        /// </summary>
        [Fact]
        public void FillsAtTheDataServersPriceAsDalneViaQuotesIt()
        {
            var broker = Connect(TwsConnectionType.TwsPaperTrading, 17);
            var account = Assert.Single(_host.Accounts);
            // The data server's market file is read from the output folder to get the price the
            // fill is checked against.
            var market = new DataServer.MarketData(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataServerData", "MarketData.xml"));
            // The DalneVia market book is loaded from the CSV beside the tests and disposed when
            // the check ends.
            using (var dalneVia = DalneViaServer.MarketBook.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "market-data.csv")))
            {
                broker.SubmitOrder(account, "AAPL", true, TradeType.Market, 7, source: TradeOrderSource.button);

                Assert.True(BrokerHost.WaitFor(() => _host.Executions.Any(e => e.Execution.Symbol == "AAPL"), TimeSpan.FromSeconds(10)));
                // The data server's price is read after the fill, at the current time.
                var price = market.PriceAt("AAPL", DateTime.UtcNow).Value;
                // Allows from a cent below to two cents above: a price of 150.00 accepts fills
                // from 149.99 to 150.02.
                Assert.InRange(_host.Executions.Single(e => e.Execution.Symbol == "AAPL").Execution.Price, price - 0.01, price + 0.02);
                // DalneVia's last price must sit within a cent of the same data-server price.
                Assert.InRange((double)dalneVia.Find("AAPL").Last, price - 0.01, price + 0.01);
            }
        }

        [Fact]
        public void BracketEntryKeepsItsOwnIdAndIsReportedFilled()
        {
            var broker = Connect(TwsConnectionType.TwsPaperTrading, 18);
            var account = Assert.Single(_host.Accounts);
            // A sell stop at a dollar waits under the filled buy (simulated prices are 10 dollars and up).
            var stop = new TradeOrder { Account = account, Instrument = _host.GetInstrument("IBBRACKET"), Buy = false, TradeType = TradeType.Stop, StopPrice = 1m, Shares = 20 };

            // The stop goes in as an exit of the 20-share market buy.
            broker.SubmitOrder(account, "IBBRACKET", true, TradeType.Market, 20, exitOrders: new List<TradeOrder> { stop }, source: TradeOrderSource.button);

            // The stop may itself appear in the created orders, so the entry is the single created
            // order that is not the stop.
            var entry = Assert.Single(_host.CreatedOrders, o => o != stop);
            Assert.NotNull(stop.OrderId);
            // Submitting gives the stop an id of its own, different from the entry's.
            Assert.NotEqual(stop.OrderId, entry.OrderId);
            Assert.True(BrokerHost.WaitFor(() => _host.OrderUpdates.Any(u => u.Order == entry && u.Status == TradeOrderStatus.Filled), TimeSpan.FromSeconds(10)));
            Assert.True(entry.Buy);
        }

        /// <summary>
        /// The strategy trades the "Default" account while no default account was set, so the
        /// entry cannot be built once the workstation has told the tick size.
        /// </summary>
        [Fact]
        public void EntryThatCannotBeBuiltSendsNothingAndFreesTheSymbol()
        {
            var broker = Connect(TwsConnectionType.TwsPaperTrading, 19);
            var account = Assert.Single(_host.Accounts);
            // A strategy with no connection master, trading an account named "Default".
            var strategy = new TradingStrategy((CyleNia.TIProData.Interfaces.IConnectionMaster)null) { Name = "IBNoDefault", Long = true, TradeEntryType = TradeEntryType.Market, Account = new Account { Name = "Default" } };
            var instrument = new Instrument("IBNOACCT", "STK");
            // Marks the symbol as being sent, as happens before SubmitOrders; the test passes only
            // once the broker removes the mark.
            strategy.OrdersBeingSent.Add(instrument);
            var row = new RowData();
            row.Data["SYMBOL"] = "IBNOACCT";
            row.Data["Price"] = 20.0;
            // SubmitOrders reads the symbol, price and share count from the row: 10 shares at 20.
            row.Data["TotalShares"] = 10.0;

            broker.SubmitOrders(account, instrument, row, strategy);

            // The mark is removed even though no entry could be built, so the symbol is not left
            // blocked.
            Assert.True(BrokerHost.WaitFor(() => !strategy.OrdersBeingSent.Contains(instrument), TimeSpan.FromSeconds(10)));
            Assert.Empty(_host.CreatedOrders);
            Assert.Equal(0, strategy.TradesSoFarToday);
            // No order was created, no trade was counted, and no message tells of an exception in
            // the error event.
            Assert.DoesNotContain(_host.Messages, m => m.StartsWith("error event exception"));
        }

        [Fact]
        public void OrderStatusWithoutAHostPositionIsStillReported()
        {
            var broker = (IBroker)Assert.Single(IBManager.GetBrokerExtensions(null));
            // The broker is attached but never connected; the workstation messages below are fed
            // to it by hand.
            _host.Attach(broker);
            // The trading host has closed, so no position can be found for the order.
            RobotUtils.Current = null;
            // The broker itself implements the workstation callbacks, so the test calls them as
            // the workstation would.
            var wrapper = (IBApi.EWrapper)broker;
            var order = new IBApi.Order { OrderId = 7, Action = "BUY", OrderType = "LMT", LmtPrice = 10, TotalQuantity = 5, Account = "DU1", Tif = "GTC" };

            // openOrder introduces order 7 as Submitted; orderStatus then reports it Filled, 5
            // filled and none remaining at 10.
            wrapper.openOrder(7, new IBApi.Contract { Symbol = "IBNOPOS", SecType = "STK" }, order, new IBApi.OrderState { Status = "Submitted" });
            wrapper.orderStatus(7, "Filled", 5, 0, 10, 1, 0, 10, 0, "", 0);

            // The Filled update reaches the host although no position exists for the order.
            Assert.Contains(_host.OrderUpdates, u => u.Order.Symbol == "IBNOPOS" && u.Status == TradeOrderStatus.Filled);
        }

        [Fact]
        public void AnOrdersTimesInANamedZoneAreReadInThatZone()
        {
            var broker = (IBroker)Assert.Single(IBManager.GetBrokerExtensions(null));
            _host.Attach(broker);
            // A GTD order whose GoodTillDate text ends in a named time zone; no connection is
            // needed for openOrder.
            var order = new IBApi.Order { OrderId = 8, Action = "BUY", OrderType = "LMT", LmtPrice = 10, TotalQuantity = 5, Account = "DU1", Tif = "GTD", GoodTillDate = "20261218 15:00:00 America/Chicago" };

            ((IBApi.EWrapper)broker).openOrder(8, new IBApi.Contract { Symbol = "IBZONE", SecType = "STK" }, order, new IBApi.OrderState { Status = "Submitted" });

            // Three in the afternoon in Chicago is four in New York, the server's zone.
            Assert.Equal(new DateTime(2026, 12, 18, 16, 0, 0), _host.OrderUpdates.Last(u => u.Order.Symbol == "IBZONE").Order.GoodUntilTime);
        }

        [Fact]
        public void AConnectWithUnusableSavedSettingsConnectsAsTheDialogIsFilled()
        {
            var broker = (IBroker)Assert.Single(IBManager.GetBrokerExtensions(null));
            // Blank saved values cannot be read as a connection type or client id, so Connect has
            // to ask through ConnectForm.
            SaveSetting("ibLoginType", "");
            SaveSetting("ibClientId", "");
            _host.Attach(broker);
            // A Windows Forms timer ticks on this thread, so its ticks run while Connect shows the
            // dialog and pumps messages.
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // Ticks do nothing until a ConnectForm is open and visible.
                    var form = Application.OpenForms.OfType<ConnectForm>().FirstOrDefault(f => f.Visible);
                    if (form == null)
                        return;
                    // Stopped first so the dialog is filled and clicked only once.
                    timer.Stop();
                    ControlTree.All(form).OfType<RadioButton>().Single(r => r.Text == "Trader Workstation - paper trading").Checked = true;
                    ControlTree.All(form).OfType<NumericUpDown>().Single().Value = 22;
                    // Picks paper trading and client id 22, then clicks Connect, as a user would.
                    ControlTree.All(form).OfType<Button>().Single(b => b.Text == "Connect").PerformClick();
                };
                timer.Start();

                Assert.True(broker.Connect());
            }
            // Connect returned true and the broker goes on to connect and report an account.
            Assert.True(BrokerHost.WaitFor(() => broker.IsConnected() && _host.Accounts.Count > 0, TimeSpan.FromSeconds(20)));
        }

        [Fact]
        public void LiveAccountOrdersAreRefusedInATestBuild()
        {
            // A production connection with client id 16.
            var broker = Connect(TwsConnectionType.TwsProduction, 16);
            var account = Assert.Single(_host.Accounts);
            // The account the workstation reports here is one TestBuildGuard does not take for a
            // paper account.
            Assert.False(TestBuildGuard.IsIbPaperAccount(account.Name));

            broker.SubmitOrder(account, "IBLIVE", true, TradeType.Market, 10, source: TradeOrderSource.button);

            Assert.Contains(TestBuildGuard.RefusalLine, _host.Messages);
            // The refusal line reaches the host's messages and no order is created.
            Assert.Empty(_host.CreatedOrders);
        }
    }
}
