/*
 * Runs the paper broker inside a Robot fixture and checks what each broker call reports back, both
 * through the broker's events and in the Robot's accounts, executions and positions. Most tests
 * connect first and then wait for a positions listing, so the Robot holds the account before any
 * order goes out. OrderUpdated and PositionsEnd are hooked in the constructor, so every order
 * update and listing end is recorded in fields the helpers share. The helpers do not block on
 * events; they poll those records with RobotBrokerFixture.WaitFor. Tests that need other events
 * subscribe their own queues partway through, so those queues only see what happens after that
 * point.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using BrokerInterfacePaper;
using EvvoTia;
using Xunit;

namespace Tests.Brokers
{
    /// <summary>
    /// 009's paper broker, loaded and listened to by the Robot, against the stand-in's simulation
    /// (paper_command): the account and position download, orders placed, filled, changed and
    /// cancelled, each reported back into the Robot.
    /// </summary>
    public class PaperBrokerTests : IDisposable
    {
        /// <summary>
        /// The account name the Robot must hold after connecting; AccountsAreAddedAndRemoved also
        /// checks that it stays after another account is deleted.
        /// </summary>
        private const string ACCOUNT = "TI Paper Trading";

        /// <summary>
        /// xUnit builds a new instance of the class for each fact, so every test gets its own
        /// fixture, and Dispose tears it down.
        /// </summary>
        private readonly RobotBrokerFixture _fixture = new RobotBrokerFixture();
        private readonly PaperManager _paper;
        /// <summary>
        /// Every OrderUpdated event in the order it arrived; WaitForStatus reads the newest match,
        /// so a later status for the same order wins.
        /// </summary>
        private readonly ConcurrentQueue<TradeOrder> _updates = new ConcurrentQueue<TradeOrder>();
        /// <summary>
        /// Counts PositionsEnd events; Connect compares against the count taken before its call, so
        /// a reconnect waits for its own listing.
        /// </summary>
        private int _positionsEnds;

        public PaperBrokerTests()
        {
            // Subscribing here, before any Connect, means the listing from the first connect is
            // counted.
            _paper = _fixture.Broker<PaperManager>();
            _paper.OrderUpdated += (broker, order) => _updates.Enqueue(order);
            _paper.PositionsEnd += broker => _positionsEnds++;
        }

        public void Dispose()
        {
            _fixture.Dispose();
        }

        private Account Connect()
        {
            // Taken before connecting; if it were taken after, a listing that had already arrived
            // could satisfy the wait, or the wait could miss one.
            int ends = _positionsEnds;
            _paper.Connect();
            // WaitFor polls the condition and gives false if it never holds, which fails the test
            // with the message.
            Assert.True(RobotBrokerFixture.WaitFor(() => _positionsEnds > ends), "no positions listing arrived");
            Account account = _fixture.Robot.GetAccount(_paper, ACCOUNT);
            Assert.NotNull(account);
            return account;
        }

        /// <summary>The order of the local id once its status is the one asked for.</summary>
        private TradeOrder WaitForStatus(string localId, TradeOrderStatus status)
        {
            TradeOrder found = null;
            // The lambda assigns the match to found, so the order that ended the wait is the one
            // returned.
            Assert.True(RobotBrokerFixture.WaitFor(() => (found = _updates.LastOrDefault(o => o.LocalOrderId == localId && o.Status == status)) != null),
                "order " + localId + " never reached " + status);
            return found;
        }

        private TradeOrder SubmitLimit(Account account, decimal limit)
        {
            // A buy of 5 MSFT; at a limit of 1 it stays working. The first update after the count
            // was taken is taken to be this order.
            int before = _updates.Count;
            _paper.SubmitOrder(account, "MSFT", true, TradeType.Limit, 5, limit);
            Assert.True(RobotBrokerFixture.WaitFor(() => _updates.Count > before));
            TradeOrder order = _updates.Last();
            // The local id comes from that first update, and the helper then waits until the same
            // order reports Submitted.
            return WaitForStatus(order.LocalOrderId, TradeOrderStatus.Submitted);
        }

        [Fact]
        public void MarketOrderFillsAndTheRobotGetsTheAccountExecutionPositionAndOrder()
        {
            Account account = Connect();
            Assert.True(_paper.IsConnected());
            Assert.True(account.AccountValue > 0);
            Assert.Same(_paper, account.Broker);

            // A market buy of 10 with no price argument.
            _paper.SubmitOrder(account, "AAPL", true, TradeType.Market, 10);

            Assert.True(RobotBrokerFixture.WaitFor(() => _fixture.Robot.Executions.Any(e => e.Symbol == "AAPL")), "the Robot got no execution");
            TradeExecution execution = _fixture.Robot.Executions.First(e => e.Symbol == "AAPL");
            Assert.True(execution.IsBuy);
            Assert.Equal(10m, execution.Shares);
            Assert.True(execution.Price > 0);
            Assert.Same(account, execution.Account);
            // The execution's OrderId is matched against LocalOrderId here, so the fill is found
            // under the id the Robot assigned locally.
            TradeOrder order = WaitForStatus(execution.OrderId, TradeOrderStatus.Filled);
            // The fill price on the order must equal the execution's price once that price is cast
            // to decimal.
            Assert.Equal((decimal)execution.Price, order.FilledPrice);
            Assert.Equal(10m, order.FilledShares);
            // The Robot keys positions by symbol, broker, account and security type, here "STK".
            Assert.True(RobotBrokerFixture.WaitFor(() => _fixture.Robot.GetPosition("AAPL", _paper, account, "STK").Shares == 10m), "the Robot's position did not take the fill");
        }

        [Fact]
        public void StrategyEntryGoesOutWithExitsThatWaitForItAndCancelEachOther()
        {
            Account account = Connect();
            // A long strategy with a market entry; the row below gives the shares, the stop and
            // the target.
            TradingStrategy strategy = new TradingStrategy(_fixture.Robot.ConnectionMaster) { Name = "Bracket", Long = true, OutsideRth = true, TradeEntryType = TradeEntryType.Market };
            CyleNia.MiscSupport.RowData row = new CyleNia.MiscSupport.RowData();
            row.Data["SYMBOL"] = "XOM";
            row.Data["TotalShares"] = 10.0;
            // A stop at 1.0 sits far under the price, so it cannot trigger.
            row.Data["StopLossPrice"] = 1.0;
            // A sell limit this far below the price fills as soon as it may work.
            row.Data["ProfitTargetPrice"] = 1.0;
            ConcurrentQueue<TradeOrder> created = new ConcurrentQueue<TradeOrder>();
            // Subscribed after Connect, so only the orders from this submission are queued.
            _paper.OrderCreated += (broker, order) => created.Enqueue(order);

            _paper.SubmitOrders(account, new CyleNia.MiscSupport.Instrument("XOM", "STK"), row, strategy);

            // Checked with no wait, so SubmitOrders must raise OrderCreated for all three orders
            // before it returns.
            Assert.Equal(3, created.Count);
            TradeOrder entry = created.Single(o => o.IsEntryOrder == true);
            TradeOrder stop = created.Single(o => o.TradeType == TradeType.Stop);
            TradeOrder target = created.Single(o => o.TradeType == TradeType.Limit);
            // The stop names the entry as its parent, and the stop and target share one OCA group,
            // so when the target fills it cancels the stop.
            Assert.Equal(entry.LocalOrderId, stop.ParentId);
            Assert.Equal(stop.OcaGroup.Name, target.OcaGroup.Name);
            WaitForStatus(entry.LocalOrderId, TradeOrderStatus.Filled);
            WaitForStatus(target.LocalOrderId, TradeOrderStatus.Filled);
            WaitForStatus(stop.LocalOrderId, TradeOrderStatus.Cancelled);
            // Two executions, the entry buy and the target sell, leave the position flat.
            Assert.True(RobotBrokerFixture.WaitFor(() => _fixture.Robot.GetPosition("XOM", _paper, account, "STK").Shares == 0m
                && _fixture.Robot.Executions.Count(e => e.Symbol == "XOM") == 2), "the Robot did not see the position opened and closed");
            // The strategy counts one trade for the day.
            Assert.Equal(1, strategy.TradesSoFarToday);
        }

        [Fact]
        public void WorkingLimitOrderIsCancelled()
        {
            Account account = Connect();
            TradeOrder order = SubmitLimit(account, 1m);

            _paper.CancelOrder(order);

            WaitForStatus(order.LocalOrderId, TradeOrderStatus.Cancelled);
            // Cancelling the working order leaves no execution under its OrderId.
            Assert.Empty(_fixture.Robot.Executions.Where(e => e.OrderId == order.OrderId));
        }

        [Fact]
        public void ModifiedLimitIsResentUnderTheSameLocalIdAndFills()
        {
            Account account = Connect();
            TradeOrder order = SubmitLimit(account, 1m);

            // The change is sent as a new TradeOrder that carries only OrderId, price and shares;
            // a limit of 100000 lets the buy fill, and the fill arrives under the original local
            // id.
            _paper.ModifyOrder(new TradeOrder { OrderId = order.OrderId, LimitPrice = 100000m, Shares = 5 });

            WaitForStatus(order.LocalOrderId, TradeOrderStatus.Filled);
            Assert.True(RobotBrokerFixture.WaitFor(() => _fixture.Robot.Executions.Any(e => e.OrderId == order.OrderId)));
        }

        [Fact]
        public void ModifyingToNoSharesCancels()
        {
            Account account = Connect();
            TradeOrder order = SubmitLimit(account, 1m);

            // Modifying to zero shares is reported as a cancel, not as a change.
            _paper.ModifyOrder(new TradeOrder { OrderId = order.OrderId, Shares = 0 });

            WaitForStatus(order.LocalOrderId, TradeOrderStatus.Cancelled);
        }

        [Fact]
        public void OrderTheServerRefusesFails()
        {
            Account account = Connect();

            // The server refuses an unknown symbol, and the order ends Failed with a non-empty
            // ErrorReason.
            _paper.SubmitOrder(account, "NOSUCHSYMBOL", true, TradeType.Market, 10);

            Assert.True(RobotBrokerFixture.WaitFor(() => _updates.Any(o => o.Symbol == "NOSUCHSYMBOL")));
            // First gives the earliest update for the symbol, which is enough to learn its local
            // id.
            TradeOrder order = WaitForStatus(_updates.First(o => o.Symbol == "NOSUCHSYMBOL").LocalOrderId, TradeOrderStatus.Failed);
            Assert.NotEqual("", order.ErrorReason);
        }

        [Fact]
        public void PositionsAndWorkingOrdersAreDownloadedOnConnect()
        {
            Account account = Connect();
            TradeOrder working = SubmitLimit(account, 1m);
            // Average cost 200.0 and 30 shares are the two values the test checks, here and after
            // the reconnect.
            _paper.AddPosition(account, "TSLA", 200.0, DateTime.Now, 1, 30);
            Assert.True(RobotBrokerFixture.WaitFor(() => _fixture.Robot.GetPosition("TSLA", _paper, account, "STK").Shares == 30m), "the added position did not reach the Robot");
            // Disconnect before the new queues are hooked, so they capture only what the reconnect
            // downloads.
            _paper.Disconnect();
            ConcurrentQueue<Position> downloaded = new ConcurrentQueue<Position>();
            ConcurrentQueue<TradeOrder> created = new ConcurrentQueue<TradeOrder>();
            _paper.PositionUpdated += (broker, position) => downloaded.Enqueue(position);
            _paper.OrderCreated += (broker, order) => created.Enqueue(order);

            account = Connect();

            // Read with no wait, because Connect returns only after PositionsEnd and the positions
            // come before it; Single requires TSLA exactly once.
            Position tsla = downloaded.Single(p => p.Symbol == "TSLA");
            Assert.Equal(30m, tsla.Shares);
            Assert.Equal(200m, tsla.AverageCost);
            Assert.Same(account, tsla.Account);
            // The Robot stores the same Position object that the event carried.
            Assert.Same(tsla, _fixture.Robot.GetPosition("TSLA", _paper, account, "STK"));
            // Working orders are awaited separately, since the shown code does not require them to
            // come before the positions end.
            Assert.True(RobotBrokerFixture.WaitFor(() => created.Any(o => o.LocalOrderId == working.LocalOrderId)), "the working order was not listed");
            TradeOrder listed = created.First(o => o.LocalOrderId == working.LocalOrderId);
            Assert.Equal(TradeOrderStatus.Submitted, listed.Status);
            Assert.Equal(1m, listed.LimitPrice);
            Assert.Same(account, listed.Account);
        }

        [Fact]
        public void ListedOrderSellingAHeldPositionIsAnExitAndABuyWithNoPositionAnEntry()
        {
            Account account = Connect();
            TradeOrder buy = SubmitLimit(account, 1m);
            _paper.AddPosition(account, "TSLA", 200.0, DateTime.Now, 1, 30);
            Assert.True(RobotBrokerFixture.WaitFor(() => _fixture.Robot.GetPosition("TSLA", _paper, account, "STK").Shares == 30m), "the added position did not reach the Robot");
            int before = _updates.Count;
            // A sell limit this far above the price stays working.
            _paper.SubmitOrder(account, "TSLA", false, TradeType.Limit, 30, 100000m);
            Assert.True(RobotBrokerFixture.WaitFor(() => _updates.Count > before));
            TradeOrder sell = WaitForStatus(_updates.Last().LocalOrderId, TradeOrderStatus.Submitted);
            ConcurrentQueue<TradeOrder> listed = new ConcurrentQueue<TradeOrder>();
            _paper.OrderCreated += (broker, order) => listed.Enqueue(order);

            // RequestOrders relists the working orders: the sell against the held TSLA is marked
            // an exit, and the buy of MSFT with no position is marked an entry.
            _paper.RequestOrders();

            Assert.True(RobotBrokerFixture.WaitFor(() => listed.Any(o => o.LocalOrderId == sell.LocalOrderId) && listed.Any(o => o.LocalOrderId == buy.LocalOrderId)), "the working orders were not listed");
            Assert.False(listed.First(o => o.LocalOrderId == sell.LocalOrderId).IsEntryOrder);
            Assert.True(listed.First(o => o.LocalOrderId == buy.LocalOrderId).IsEntryOrder);
        }

        [Fact]
        public void AccountsAreAddedAndRemoved()
        {
            Connect();

            // The value given to the new account becomes its AccountValue, 50000.
            _paper.AddAccount("Second", 50000);
            Assert.True(RobotBrokerFixture.WaitFor(() => _fixture.Robot.GetAccount(_paper, "Second") != null), "the Robot did not get the new account");
            Account second = _fixture.Robot.GetAccount(_paper, "Second");
            Assert.Equal(50000.0, second.AccountValue);

            // Deleting by UserAccountId removes only that account from the Robot.
            _paper.DeleteAccount(second.UserAccountId);
            Assert.True(RobotBrokerFixture.WaitFor(() => _fixture.Robot.GetAccount(_paper, "Second") == null), "the Robot kept the removed account");
            Assert.NotNull(_fixture.Robot.GetAccount(_paper, ACCOUNT));
        }

        [Fact]
        public void MarketFeedTicksTheSymbolsLastPrice()
        {
            Connect();
            ConcurrentQueue<string> ticks = new ConcurrentQueue<string>();
            // Only positive ticks of the Last price type count.
            _paper.PriceTick += (price, type, symbol, secType) =>
            {
                if (type == EvvoTia.Robot.PriceType.Last && price > 0)
                    ticks.Enqueue(symbol);
            };

            _paper.StartMarketFeed(new CyleNia.MiscSupport.Instrument("NVDA", "STK"));

            Assert.True(RobotBrokerFixture.WaitFor(() => ticks.Contains("NVDA")));
        }

        [Fact]
        public void ASecondAccountKeepsItsPositionInASymbolAnotherAccountHolds()
        {
            // These accounts are built locally and never connected; asking first for the first
            // account's GOOG position must not replace the second account's.
            Account first = new Account { Name = "First" };
            Account second = new Account { Name = "Second" };
            _fixture.Robot.GetPosition("GOOG", _paper, first, "STK");
            Position kept = _fixture.Robot.GetPosition("GOOG", _paper, second, "STK");
            // Repeated lookups for the second account return the same object.
            Assert.Same(kept, _fixture.Robot.GetPosition("GOOG", _paper, second, "STK"));
        }
    }
}
