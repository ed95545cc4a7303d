/*
 * Runs the QuadaRo broker inside a Robot fixture and checks the orders, fills, positions and
 * messages it reports back into the Robot. The fixture holds more than one QuadaRoManager, so each
 * one is picked by its Name(). The constructor hooks order updates, positions-end signals and
 * messages into shared fields. Orders are followed by symbol rather than by local id, through
 * WaitForStatus over the update queue. Most tests connect first and wait for the portfolio. Only
 * OrderBeforeConnectingIsRefused and LiveOrdersAreRefusedInATestBuild send an order with no
 * connection and check the refusal message.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using BrokerInterfaceQuadaRo;
using CyleNia.TIProGUI;
using EvvoTia;
using Xunit;

namespace Tests.Brokers
{
    /// <summary>
    /// 003's QuadaRo broker (the Paper manager), loaded and listened to by the Robot, against the
    /// stand-in's quadaro_command: connect and the portfolio download, orders placed, filled,
    /// changed and cancelled, each reported back into the Robot.
    /// </summary>
    public class QuadaRoBrokerTests : IDisposable
    {
        /// <summary>
        /// The account name the portfolio download must register in the Robot.
        /// </summary>
        private const string ACCOUNT = "QRS-TRADER";

        private readonly RobotBrokerFixture _fixture = new RobotBrokerFixture();
        private readonly QuadaRoManager _quadaRo;
        private readonly ConcurrentQueue<TradeOrder> _updates = new ConcurrentQueue<TradeOrder>();
        private readonly ConcurrentQueue<string> _messages = new ConcurrentQueue<string>();
        private int _positionsEnds;

        public QuadaRoBrokerTests()
        {
            // The Paper entry is chosen by name; LiveOrdersAreRefusedInATestBuild picks the Live
            // entry the same way.
            _quadaRo = _fixture.Broker<QuadaRoManager>(b => b.Name() == "QuadaRo Paper");
            _quadaRo.OrderUpdated += (broker, order) => _updates.Enqueue(order);
            _quadaRo.PositionsEnd += broker => _positionsEnds++;
            // Messages are queued so a refusal can be matched by its text.
            _quadaRo.MessageSent += (broker, message, source, useCase) => _messages.Enqueue(message);
        }

        public void Dispose()
        {
            _fixture.Dispose();
        }

        private Account Connect()
        {
            int ends = _positionsEnds;
            _quadaRo.Connect();
            // The count is taken before connecting, so the wait is for this connection's portfolio
            // and not an earlier one.
            Assert.True(RobotBrokerFixture.WaitFor(() => _positionsEnds > ends), "no portfolio arrived");
            Account account = _fixture.Robot.GetAccount(_quadaRo, ACCOUNT);
            Assert.NotNull(account);
            return account;
        }

        /// <summary>The order of the symbol once its status is the one asked for.</summary>
        private TradeOrder WaitForStatus(string symbol, TradeOrderStatus status)
        {
            TradeOrder found = null;
            // On failure the message lists each type and status seen for the symbol; Distinct
            // drops repeats of the same order object.
            Assert.True(RobotBrokerFixture.WaitFor(() => (found = _updates.LastOrDefault(o => o.Symbol == symbol && o.Status == status)) != null),
                symbol + " order never reached " + status + "; its orders: " + string.Join(", ", _updates.Where(o => o.Symbol == symbol).Distinct().Select(o => o.TradeType + " " + o.Status)));
            return found;
        }

        [Fact]
        public void MarketOrderFillsAndTheRobotGetsTheAccountExecutionPositionAndOrder()
        {
            Account account = Connect();
            Assert.True(_quadaRo.IsConnected());
            Assert.True(account.AccountValue > 0);

            _quadaRo.SubmitOrder(account, "AAPL", true, TradeType.Market, 10);

            Assert.True(RobotBrokerFixture.WaitFor(() => _fixture.Robot.Executions.Any(e => e.Symbol == "AAPL")), "the Robot got no execution");
            TradeExecution execution = _fixture.Robot.Executions.First(e => e.Symbol == "AAPL");
            Assert.True(execution.IsBuy);
            Assert.Equal(10m, execution.Shares);
            Assert.True(execution.Price > 0);
            Assert.Same(account, execution.Account);
            TradeOrder order = WaitForStatus("AAPL", TradeOrderStatus.Filled);
            // The fill price on the order must equal the execution's price once cast to decimal.
            Assert.Equal((decimal)execution.Price, order.FilledPrice);
            Assert.True(RobotBrokerFixture.WaitFor(() => _fixture.Robot.GetPosition("AAPL", _quadaRo, account, "STK").Shares == 10m), "the Robot's position did not take the fill");
        }

        [Fact]
        public void PortfolioIsDownloadedOnConnect()
        {
            Account account = Connect();
            // A market AAPL buy fills, and an MSFT buy limited at 1 stays Open, so the portfolio
            // holds one of each.
            _quadaRo.SubmitOrder(account, "AAPL", true, TradeType.Market, 10);
            _quadaRo.SubmitOrder(account, "MSFT", true, TradeType.Limit, 5, 1m);
            WaitForStatus("MSFT", TradeOrderStatus.Open);
            Assert.True(RobotBrokerFixture.WaitFor(() => _fixture.Robot.GetPosition("AAPL", _quadaRo, account, "STK").Shares == 10m));
            // Disconnect before the new queues are hooked, so they capture only the reconnect's
            // download.
            _quadaRo.Disconnect();
            ConcurrentQueue<Position> positions = new ConcurrentQueue<Position>();
            ConcurrentQueue<TradeOrder> created = new ConcurrentQueue<TradeOrder>();
            _quadaRo.PositionUpdated += (broker, position) => positions.Enqueue(position);
            _quadaRo.OrderCreated += (broker, order) => created.Enqueue(order);

            account = Connect();

            // Read with no wait, since Connect returns only after the positions end.
            Position aapl = positions.Single(p => p.Symbol == "AAPL");
            Assert.Equal(10m, aapl.Shares);
            Assert.True(aapl.AverageCost > 0);
            Assert.Same(account, aapl.Account);
            // The download lists both the open MSFT order and the filled AAPL order, each exactly
            // once.
            Assert.Equal(TradeOrderStatus.Open, created.Single(o => o.Symbol == "MSFT").Status);
            Assert.Equal(TradeOrderStatus.Filled, created.Single(o => o.Symbol == "AAPL").Status);
        }

        [Fact]
        public void AuditAnswersTheBrokersShareCountsAndACorrectionChangesOnlyOurs()
        {
            Account account = Connect();
            _quadaRo.SubmitOrder(account, "AAPL", true, TradeType.Market, 10);
            Position position = null;
            Assert.True(RobotBrokerFixture.WaitFor(() => (position = _fixture.Robot.GetPosition("AAPL", _quadaRo, account, "STK")).Shares == 10m));

            // The correction changes the Robot's own Position object at once; the assertion that
            // follows has no wait.
            _quadaRo.CorrectPosition(account, "AAPL", 7);

            Assert.Equal(7m, position.Shares);
            List<AuditedHolding> holdings = null;
            bool answered = false;
            // The audit answers through a callback, and the flag set inside it is what the wait
            // polls.
            _quadaRo.AuditPositions(found => { holdings = found; answered = true; });
            Assert.True(RobotBrokerFixture.WaitFor(() => answered), "the audit was not answered");
            AuditedHolding holding = Assert.Single(holdings);
            Assert.Equal(ACCOUNT, holding.Account);
            Assert.Equal("AAPL", holding.Symbol);
            // The broker still reports 10 shares, so the correction to 7 changed only the local
            // count.
            Assert.Equal(10, holding.Shares);
        }

        [Fact]
        public void StrategyEntryGoesOutWithABracketThatWaitsForItAndCancelsItself()
        {
            Account account = Connect();
            // Unlike the paper test, OutsideRth is not set here.
            TradingStrategy strategy = new TradingStrategy(_fixture.Robot.ConnectionMaster) { Name = "Bracket", Long = true, TradeEntryType = TradeEntryType.Market };
            CyleNia.MiscSupport.RowData row = new CyleNia.MiscSupport.RowData();
            row.Data["SYMBOL"] = "XOM";
            row.Data["TotalShares"] = 10.0;
            row.Data["StopLossPrice"] = 1.0;
            // A sell limit this far below the price fills as soon as it may work.
            row.Data["ProfitTargetPrice"] = 1.0;

            _quadaRo.SubmitOrders(account, new CyleNia.MiscSupport.Instrument("XOM", "STK"), row, strategy);

            // The canceled XOM order must be the stop: the target's fill cancels it.
            TradeOrder stop = WaitForStatus("XOM", TradeOrderStatus.Canceled);
            Assert.Equal(TradeType.Stop, stop.TradeType);
            Assert.NotEqual("", stop.ParentId);
            // Two executions, the entry and the target, leave the position flat.
            Assert.True(RobotBrokerFixture.WaitFor(() => _fixture.Robot.GetPosition("XOM", _quadaRo, account, "STK").Shares == 0m
                && _fixture.Robot.Executions.Count(e => e.Symbol == "XOM") == 2), "the Robot did not see the position opened and closed");
            // The entry is found through the stop's ParentId matched against BrokerOrderId.
            TradeOrder entry = _updates.First(o => o.Symbol == "XOM" && o.BrokerOrderId == stop.ParentId);
            Assert.Equal(TradeOrderStatus.Filled, entry.Status);
            Assert.Equal(1, strategy.TradesSoFarToday);
        }

        [Fact]
        public void WorkingLimitOrderIsCancelled()
        {
            Account account = Connect();
            _quadaRo.SubmitOrder(account, "MSFT", true, TradeType.Limit, 5, 1m);
            TradeOrder order = WaitForStatus("MSFT", TradeOrderStatus.Open);

            // A cancel from an unknown source is sent; StrategyCancelsAreNotSent shows the
            // Strategy source is not.
            _quadaRo.CancelOrder(order, TradeOrderSource.SOURCE_UNKNOWN);

            WaitForStatus("MSFT", TradeOrderStatus.Canceled);
            Assert.Empty(_fixture.Robot.Executions.Where(e => e.Symbol == "MSFT"));
        }

        [Fact]
        public void ModifiedLimitFills()
        {
            Account account = Connect();
            _quadaRo.SubmitOrder(account, "MSFT", true, TradeType.Limit, 5, 1m);
            TradeOrder order = WaitForStatus("MSFT", TradeOrderStatus.Open);

            // The order received in the update is changed in place and passed back; a limit of
            // 100000 lets the buy fill.
            order.LimitPrice = 100000m;
            _quadaRo.ModifyOrder(order);

            WaitForStatus("MSFT", TradeOrderStatus.Filled);
            Assert.True(RobotBrokerFixture.WaitFor(() => _fixture.Robot.Executions.Any(e => e.Symbol == "MSFT")));
        }

        [Fact]
        public void ReversalClosesThenOpensTheOtherSide()
        {
            Account account = Connect();
            _quadaRo.SubmitOrder(account, "AMD", true, TradeType.Market, 10);
            Assert.True(RobotBrokerFixture.WaitFor(() => _fixture.Robot.GetPosition("AMD", _quadaRo, account, "STK").Shares == 10m));

            // Selling 25 against a long of 10 closes 10 and opens 15 short, ending at -15.
            _quadaRo.SubmitOrder(account, "AMD", false, TradeType.Market, 25);

            Assert.True(RobotBrokerFixture.WaitFor(() => _fixture.Robot.GetPosition("AMD", _quadaRo, account, "STK").Shares == -15m), "the reversal did not end short 15");
            // Sorted, the executions are the first buy of 10, the close of 10 and the short entry
            // of 15.
            Assert.Equal(new[] { 10m, 10m, 15m }, _fixture.Robot.Executions.Where(e => e.Symbol == "AMD").Select(e => e.Shares).OrderBy(s => s));
        }

        [Fact]
        public void AReversalsEntryExpiresWhenItsCloseDoes()
        {
            Account account = Connect();
            _quadaRo.SubmitOrder(account, "AMD", true, TradeType.Market, 10);
            Assert.True(RobotBrokerFixture.WaitFor(() => _fixture.Robot.GetPosition("AMD", _quadaRo, account, "STK").Shares == 10m));
            // 16:00 on the day after the server's current date.
            DateTime goodUntil = CyleNia.MiscSupport.ServerFormats.Now.Date.AddDays(1).AddHours(16);

            // A sell limit this far above the price stays open, and the entry waits under it.
            _quadaRo.SubmitOrder(account, "AMD", false, TradeType.Limit, 25, 100000m, goodUntilTime: goodUntil);

            TradeOrder close = WaitForStatus("AMD", TradeOrderStatus.Open);
            TradeOrder entry = null;
            Assert.True(RobotBrokerFixture.WaitFor(() => (entry = _updates.LastOrDefault(o => o.Symbol == "AMD" && o.ParentId == close.BrokerOrderId)) != null), "no entry under the close");
            // The good-until time is carried by both the close and its entry.
            Assert.Equal(goodUntil, close.GoodUntilTime);
            Assert.Equal(goodUntil, entry.GoodUntilTime);
        }

        [Fact]
        public void StrategyCancelsAreNotSent()
        {
            Account account = Connect();
            _quadaRo.SubmitOrder(account, "MSFT", true, TradeType.Limit, 5, 1m);
            TradeOrder order = WaitForStatus("MSFT", TradeOrderStatus.Open);
            // Updates before the cancel are skipped, so only responses to it count.
            int updates = _updates.Count;

            _quadaRo.CancelOrder(order, TradeOrderSource.Strategy);

            // The second argument gives a shorter wait, and the test passes only if that wait runs
            // out with no Canceled update.
            Assert.False(RobotBrokerFixture.WaitFor(() => _updates.Skip(updates).Any(o => o.Status == TradeOrderStatus.Canceled), 2000));
        }

        [Fact]
        public void LiveOrdersAreRefusedInATestBuild()
        {
            // The Live broker is never connected; its refusal mentions the test build.
            QuadaRoManager live = _fixture.Broker<QuadaRoManager>(b => b.Name() == "QuadaRo Live");
            ConcurrentQueue<string> said = new ConcurrentQueue<string>();
            live.MessageSent += (broker, message, source, useCase) => said.Enqueue(message);

            live.SubmitOrder(new Account { Broker = live, Name = "QRL-TRADER" }, "AAPL", true, TradeType.Market, 10);

            Assert.Contains(said, m => m.Contains("test build"));
        }

        [Fact]
        public void OrderBeforeConnectingIsRefused()
        {
            // With no Connect, the order is refused with a message saying the broker must be
            // connected.
            _quadaRo.SubmitOrder(new Account { Broker = _quadaRo, Name = ACCOUNT }, "AAPL", true, TradeType.Market, 10);

            Assert.Contains(_messages, m => m.Contains("must be connected"));
        }
    }
}
