/*
 * Tests AlpacaManager's brokers end to end. The constructor points the
 * BROKER_SERVICES/SERVICE_ENDPOINT global setting at the DalneViaStandIn endpoint, waits for the
 * market-data client to connect, then loads the brokers and attaches two of them to a BrokerHost
 * that records what they report. Each test connects the APS broker through ConnectPaper, drives it
 * with SubmitOrder, CancelOrder, Disconnect or Connect, and polls the host's recorded lists with
 * BrokerHost.WaitFor. The server keeps orders and executions for the whole session, so tests count
 * the host's lists before acting and look only at entries added after that count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using BrokerInterfaceAlpaca;
using CyleNia.TIProGUI;
using EvvoTia;
using Tests.DalneVia;
using Xunit;

namespace Tests.BrokersB
{
    /// <summary>
    /// The Alpaca part (015) as the Robot loads it and listens to it, going through DalneVia's
    /// BrokerClient to the services stand-in (stubs/DalneViaServer) that the
    /// BROKER_SERVICES/SERVICE_ENDPOINT setting names, signed in with the market-data token.
    /// </summary>
    [Collection("DalneVia")]
    public class AlpacaBrokerTests : IDisposable
    {
        /// <summary>
        /// Read when the instance is built so Dispose can put back the process-wide settings the
        /// constructor replaces; xUnit builds a new instance for each test, so each test restores
        /// them.
        /// </summary>
        private readonly List<XmlNode> _globalSettings = GuiEnvironment.GlobalSettings;
        private readonly BrokerHost _host = new BrokerHost(DalneViaStandIn.USER);
        private readonly IBroker _paper;
        private readonly IBroker _live;

        /// <summary>
        /// The DalneViaStandIn fixture comes from the "DalneVia" collection, so it is shared by
        /// every test class in that collection.
        /// </summary>
        public AlpacaBrokerTests(DalneViaStandIn standIn)
        {
            var document = new XmlDocument();
            // The replacement settings hold only the endpoint, so any other global setting the
            // brokers read is absent while these tests run.
            document.LoadXml("<GLOBAL_SETTINGS><BROKER_SERVICES><SERVICE_ENDPOINT>" + standIn.Endpoint + "</SERVICE_ENDPOINT></BROKER_SERVICES></GLOBAL_SETTINGS>");
            GuiEnvironment.GlobalSettings = new List<XmlNode> { document.DocumentElement };
            // The brokers are loaded only after the market-data client reports connected; the
            // constructor fails if that takes more than 20 seconds.
            Assert.True(DalneViaStandIn.WaitFor(() => global::DalneVia.Clients.MarketData.MarketDataClient.Instance.Connected, TimeSpan.FromSeconds(20)));

            // Single throws when no broker or more than one broker carries the code, so each of
            // the two codes must match exactly one loaded broker.
            var brokers = AlpacaManager.GetBrokerExtensions(null).Cast<IBroker>().ToList();
            _paper = brokers.Single(b => b.InternalCode() == "APS");
            _live = brokers.Single(b => b.InternalCode() == "APL");
            _host.Attach(_paper);
            _host.Attach(_live);
        }

        /// <summary>
        /// Disposes the host first, then restores the global settings.
        /// </summary>
        public void Dispose()
        {
            _host.Dispose();
            GuiEnvironment.GlobalSettings = _globalSettings;
        }

        /// <summary>
        /// Connects APS and waits until it is connected and the host has seen a positions end, then
        /// requires exactly one accounts-complete report and one account, owned by APS, which it
        /// returns.
        /// </summary>
        private Account ConnectPaper()
        {
            _paper.Connect();
            Assert.True(BrokerHost.WaitFor(() => _paper.IsConnected() && _host.PositionsEndCount > 0, TimeSpan.FromSeconds(20)));
            Assert.Equal(1, _host.AccountsCompleteCount);
            var account = Assert.Single(_host.Accounts);
            Assert.Same(_paper, account.Broker);
            return account;
        }

        [Fact]
        public void MarketOrderIsFilledAndReportedBack()
        {
            var account = ConnectPaper();
            // Shares held before the order, so the final check works whatever the session already
            // holds: 30 held gives 40 expected after the 10-share buy.
            var held = _host.GetPosition("MSFT", _paper, account).Shares;
            // The stand-in keeps the account's orders for the session: those loaded at connect
            // are not this test's.
            var loaded = _host.CreatedOrders.Count;
            // Executions recorded so far, including any replayed at connect; this order's fill is
            // the first entry past this count.
            var replayed = _host.Executions.Count;

            _paper.SubmitOrder(account, "MSFT", true, TradeType.Market, 10, source: TradeOrderSource.button);

            Assert.True(BrokerHost.WaitFor(() => _host.Executions.Count > replayed, TimeSpan.FromSeconds(10)));
            // Skip drops what connect loaded; Single fails if this one order produced more than
            // one created order or execution.
            var order = Assert.Single(_host.CreatedOrders.Skip(loaded));
            var (execution, filled) = Assert.Single(_host.Executions.Skip(replayed));
            Assert.Same(order, filled);
            Assert.Equal(TradeOrderStatus.Filled, order.Status);
            Assert.True(execution.IsBuy);
            Assert.Equal(10m, execution.Shares);
            Assert.True(execution.Price > 0);
            // The order's filled price equals the execution's double price converted to decimal.
            Assert.Equal((decimal)execution.Price, order.FilledPrice);
            Assert.Equal(held + 10, _host.GetPosition("MSFT", _paper, account).Shares);
            // The funds update may arrive after the fill, hence its own wait.
            Assert.True(BrokerHost.WaitFor(() => _host.AccountUpdates.Any(u => u.Type == AccountUpdateType.AvailableFunds), TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void ARoundTripLeavesItsRealizedProfitAndSoldShares()
        {
            var account = ConnectPaper();
            var replayed = _host.Executions.Count;

            _paper.SubmitOrder(account, "IBM", true, TradeType.Market, 10, source: TradeOrderSource.button);
            Assert.True(BrokerHost.WaitFor(() => _host.Executions.Count > replayed, TimeSpan.FromSeconds(10)));
            _paper.SubmitOrder(account, "IBM", false, TradeType.Market, 10, source: TradeOrderSource.button);
            Assert.True(BrokerHost.WaitFor(() => _host.Executions.Count > replayed + 1, TimeSpan.FromSeconds(10)));

            // The buy is the first execution past the count and the sell the second, taken in the
            // order they were recorded.
            var (buy, sell) = (_host.Executions.ElementAt(replayed).Execution, _host.Executions.ElementAt(replayed + 1).Execution);
            var position = _host.GetPosition("IBM", _paper, account);
            // Realized profit is (sell price − buy price) × 10 shares: a buy at 100.00 and a sell
            // at 99.50 give −5.00.
            var realized = ((decimal)sell.Price - (decimal)buy.Price) * 10;
            // The flat position's realized profit comes with the account message after the fill.
            Assert.True(BrokerHost.WaitFor(() => position.RealizedProfit == realized, TimeSpan.FromSeconds(5)), position.RealizedProfit + " <> " + realized);
            Assert.Equal(0m, position.Shares);
            // SharesSold counts the sell side only, so the flat position still shows 10 sold.
            Assert.Equal(10m, position.SharesSold);
        }

        [Fact]
        public void WorkingOrderIsCancelled()
        {
            var account = ConnectPaper();
            var loaded = _host.CreatedOrders.Count;
            var replayed = _host.Executions.Count;

            // A buy limit at a dollar does not fill at the stand-in's prices.
            _paper.SubmitOrder(account, "SPY", true, TradeType.Limit, 5, limitPrice: 1m, source: TradeOrderSource.button);
            Assert.True(BrokerHost.WaitFor(() => _host.CreatedOrders.Count > loaded, TimeSpan.FromSeconds(10)));
            var order = Assert.Single(_host.CreatedOrders.Skip(loaded));
            // The cancel is sent only once the order is reported Submitted, so it goes to a
            // working order.
            Assert.True(BrokerHost.WaitFor(() => _host.OrderUpdates.Any(u => u.Order == order && u.Status == TradeOrderStatus.Submitted), TimeSpan.FromSeconds(10)));
            Assert.Equal(1m, order.LimitPrice);

            _paper.CancelOrder(order, TradeOrderSource.button);

            Assert.True(BrokerHost.WaitFor(() => _host.OrderUpdates.Any(u => u.Order == order && u.Status == TradeOrderStatus.Cancelled), TimeSpan.FromSeconds(10)));
            // No execution was added, so the limit order never filled.
            Assert.Equal(replayed, _host.Executions.Count);
        }

        [Fact]
        public void ADisconnectedBrokerHearsNoMoreOrders()
        {
            ConnectPaper();
            _paper.Disconnect();
            Assert.False(_paper.IsConnected());
            Assert.True(BrokerHost.WaitFor(() => _host.DisconnectedCount > 0, TimeSpan.FromSeconds(5)));
            // Order updates the first host heard up to its disconnect; the count must not change
            // while a second broker trades.
            var heard = _host.OrderUpdates.Count;

            using (var host = new BrokerHost(DalneViaStandIn.USER))
            {
                // A freshly loaded APS broker on its own host does the trading, leaving _paper
                // disconnected.
                var paper = AlpacaManager.GetBrokerExtensions(null).Cast<IBroker>().First(b => b.InternalCode() == "APS");
                host.Attach(paper);
                paper.Connect();
                Assert.True(BrokerHost.WaitFor(() => paper.IsConnected() && host.PositionsEndCount > 0, TimeSpan.FromSeconds(20)));
                var loaded = host.CreatedOrders.Count;
                paper.SubmitOrder(host.Accounts.Single(), "QQQ", true, TradeType.Market, 1, source: TradeOrderSource.button);
                // Waits for a QQQ execution tied to the first order the new host saw created after
                // its connect.
                Assert.True(BrokerHost.WaitFor(() => host.Executions.Any(e => e.Execution.Symbol == "QQQ" && e.Order == host.CreatedOrders.Skip(loaded).FirstOrDefault()), TimeSpan.FromSeconds(10)));
            }

            Assert.Equal(heard, _host.OrderUpdates.Count);
        }

        [Fact]
        public void AReconnectLeavesTheHeldPositionAsTheBrokerHasIt()
        {
            var account = ConnectPaper();
            var replayed = _host.Executions.Count;
            _paper.SubmitOrder(account, "MSFT", true, TradeType.Market, 10, source: TradeOrderSource.button);
            Assert.True(BrokerHost.WaitFor(() => _host.Executions.Count > replayed, TimeSpan.FromSeconds(10)));
            var position = _host.GetPosition("MSFT", _paper, account);
            // Shares and realized profit after the buy, compared against what the reconnect
            // reports.
            var (shares, realized) = (position.Shares, position.RealizedProfit);

            // The host keeps its position objects over the reconnect, as the Robot does while
            // another broker stays connected.
            _paper.Disconnect();
            _paper.Connect();
            // A positions end count above 1 means a second positions download has arrived since
            // the reconnect.
            Assert.True(BrokerHost.WaitFor(() => _paper.IsConnected() && _host.PositionsEndCount > 1, TimeSpan.FromSeconds(20)));

            // The host hands back the same position object, so the reconnect updated it in place.
            Assert.Same(position, _host.GetPosition("MSFT", _paper, account));
            Assert.Equal(shares, position.Shares);
            Assert.Equal(realized, position.RealizedProfit);
        }

        [Fact]
        public void AConnectWhoseStreamingFailedCanBeTriedAgain()
        {
            // With a path in the endpoint the sign-in still reaches the service (REST calls go
            // from its root) but the streaming socket's address keeps the path, which the
            // service does not serve, so streaming fails to open.
            var endpoint = GuiEnvironment.GlobalSettings[0].SelectSingleNode("BROKER_SERVICES/SERVICE_ENDPOINT");
            var served = endpoint.InnerText;
            // The altered endpoint lasts only for the first Connect.
            endpoint.InnerText = served + "/elsewhere";
            // The result is not checked; this call only leaves the broker in the state a failed
            // streaming open produces.
            _paper.Connect();

            endpoint.InnerText = served;
            // Connect runs inside the polled condition, so it is retried on every poll until the
            // broker is connected and positions have ended, or 20 seconds pass.
            Assert.True(BrokerHost.WaitFor(() => { _paper.Connect(); return _paper.IsConnected() && _host.PositionsEndCount > 0; }, TimeSpan.FromSeconds(20)));
        }

        [Fact]
        public void LiveOrdersAreRefusedInATestBuild()
        {
            // The account is built here rather than downloaded, and _live is never connected.
            _live.SubmitOrder(new Account { Name = "live", Broker = _live }, "MSFT", true, TradeType.Market, 10, source: TradeOrderSource.button);

            // The refusal line reaches the host's messages and no order is created.
            Assert.Contains(TestBuildGuard.RefusalLine, _host.Messages);
            Assert.Empty(_host.CreatedOrders);
        }
    }
}
