using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using EvvoTia;
using Xunit;

namespace Tests.RobotTrading
{
    /// <summary>
    /// A strategy of the Robot trading on the paper broker: the strategy, loaded with the
    /// window's layout and enabled from the strategy list, gets the stand-in's alerts for its
    /// config and sends its entry order to the paper broker, which the Robot lists.
    /// </summary>
    [Collection("DalneVia")]
    public class PaperOrderTests : IDisposable
    {
        private readonly RobotSession _session = new RobotSession();

        public void Dispose()
        {
            _session.Dispose();
        }

        /// <summary>
        /// A saved Robot layout holding one strategy. Its trading hours run the whole day, so the
        /// test does not depend on the clock.
        /// </summary>
        private static XmlNode Layout(string account, string alerts, string extra = "")
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<TRADING_STRATEGY_GRID><TRADING_STRATEGIES><TRADING_STRATEGY NAME=\"New highs\" LONG=\"True\" ID=\"7\""
                + " MAIN_ALERTS=\"" + alerts + "\" ACCOUNT_NAME=\"" + account + "\" TRADE_POSITION_SIZING=\"Share\""
                + " POSITION_SIZE_VALUE=\"100\" TRADE_ENTRY_TYPE=\"Market\" START_TIME_MINUTES_AFTER_OPEN=\"-569\""
                + " END_TIME_MINUTES_BEFORE_CLOSE=\"-479\" " + extra + " /></TRADING_STRATEGIES><WIDGET_TABS /></TRADING_STRATEGY_GRID>");
            return document.DocumentElement;
        }

        private static void Enable(StrategyGrid grid)
        {
            DataGridView view = RobotSession.Field<DataGridView>(grid, "dataGridView1");
            RobotSession.Raise(view, "OnCellMouseEnter", new DataGridViewCellEventArgs(0, 0));
            RobotSession.Field<ToolStripMenuItem>(grid, "toolStripMenuItemEnableDisableStrategy").PerformClick();
        }

        [Fact]
        public void AnEnabledStrategySendsItsAlertsEntryToThePaperBroker()
        {
            GuiEnvironment.Authorizations["oddsmaker"] = true;
            Robot robot = _session.OpenRobot();
            IBroker paper = _session.ConnectPaper();
            OrdersGrid orders = _session.OpenWidget<OrdersGrid>(BrokerManagerWidget.Orders);
            MessagesGrid messages = _session.OpenWidget<MessagesGrid>(BrokerManagerWidget.Messages);

            robot.Restore(Layout(robot.GetSimulatedAccount.Name, "Sh_NHP=on"), true, false);
            StrategyGrid grid = _session.OpenWidget<StrategyGrid>(BrokerManagerWidget.Strategies);
            // NVDA is at the top of its range: its new-high alert comes with the first answer,
            // while the strategy is still disabled.
            RobotSession.WaitFor(() => messages.Messages.ToList().Any(m => m.Message.StartsWith("Alert received for NVDA from New highs but not sending")),
                "no alert while disabled");
            Enable(grid);

            // AMD reaches the top of its range: the new-high alert fires for it.
            _session.SetMarketValue("AMD", "RD", "100");
            RobotSession.WaitFor(() => orders.Orders.Any(o => o.Symbol == "AMD"), "no order from the strategy");
            TradeOrder order = orders.Orders.Single(o => o.Symbol == "AMD");
            Assert.True(order.Buy);
            Assert.Equal(100, order.Shares);
            Assert.Equal(TradeType.Market, order.TradeType);
            Assert.Same(paper, order.Broker);
            Assert.Equal("New highs", order.TradingStrategy.Name);
            Assert.DoesNotContain(orders.Orders, o => o.Symbol == "NVDA");
        }

        [Fact]
        public void AlertsAreNotTradedWhileTheStrategysBrokerIsDisconnected()
        {
            GuiEnvironment.Authorizations["oddsmaker"] = true;
            Robot robot = _session.OpenRobot();
            _session.ConnectPaper();
            string account = robot.GetSimulatedAccount.Name;
            OrdersGrid orders = _session.OpenWidget<OrdersGrid>(BrokerManagerWidget.Orders);
            MessagesGrid messages = _session.OpenWidget<MessagesGrid>(BrokerManagerWidget.Messages);
            Robot.BROKERS.Last(b => b.InternalCode() == "PAP").Disconnect();
            robot.Restore(Layout(account, "Sh_NHP=on"), true, false);
            Enable(_session.OpenWidget<StrategyGrid>(BrokerManagerWidget.Strategies));

            _session.SetMarketValue("AMD", "RD", "100");
            RobotSession.WaitFor(() => messages.Messages.ToList().Any(m => m.Message == "Alert received for AMD from New highs but broker not connected."),
                "the alert was not turned down");
            Assert.Empty(orders.Orders);
        }

        /// <summary>
        /// The Money Machine's cancel (by symbol, account, type, side and shares) cancels the like
        /// order still working when an earlier like order is already cancelled.
        /// </summary>
        [Fact]
        public void TheMoneyMachinesCancelReachesALikeOrderWorkingBehindACancelledOne()
        {
            Robot robot = _session.OpenRobot();
            IBroker paper = _session.ConnectPaper();
            OrdersGrid orders = _session.OpenWidget<OrdersGrid>(BrokerManagerWidget.Orders);
            Account account = robot.GetSimulatedAccount;
            // Two like buy limits far under the market stay working; the first is then cancelled.
            paper.SubmitOrder(account, "AAPL", true, TradeType.Limit, 100, 1.00m);
            RobotSession.WaitFor(() => orders.Orders.Count(o => o.Symbol == "AAPL") == 1, "no first order");
            TradeOrder first = orders.Orders.Single(o => o.Symbol == "AAPL");
            paper.SubmitOrder(account, "AAPL", true, TradeType.Limit, 100, 1.00m);
            RobotSession.WaitFor(() => orders.Orders.Count(o => o.Symbol == "AAPL") == 2, "no second order");
            TradeOrder second = orders.Orders.Single(o => o.Symbol == "AAPL" && o != first);
            paper.CancelOrder(first, TradeOrderSource.Robot);
            RobotSession.WaitFor(() => first.Status == TradeOrderStatus.Canceled, "the first order was not cancelled");
            Assert.NotEqual(TradeOrderStatus.Canceled, second.Status);

            robot.MoneyMachine_CancelOpenOrder("AAPL", account, TradeType.Limit, true, 100);

            RobotSession.WaitFor(() => second.Status == TradeOrderStatus.Canceled, "the working order was not cancelled");
        }
    }
}
