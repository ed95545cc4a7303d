/*
 * Checks that a long chosen from a chart candle's menu ends as a paper order from the Robot's
 * strategy. The test writes three bars for the symbol under the session's data folder, opens the
 * Robot with the paper broker, and restores a long strategy bound to the simulated account. It
 * then opens a chart, picks the oldest candle with the right mouse button, and clicks the first
 * menu item. The Orders and Messages grids are opened before the click so that they already list
 * the alert and the order when they arrive.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProGUI;
using EvvoTia;
using Tests.RobotTrading;
using Xunit;

namespace Tests.RobotCore
{
    /// <summary>
    /// 002's candle trading helper as the program joins it: the Robot loads it from the
    /// CandleTrader.DLL beside the program, a chart window's candle menu offers its
    /// click-to-trade choices, and the choice reaches the Robot as an alert that its strategy
    /// trades on the paper broker.
    /// </summary>
    [Collection("DalneVia")]
    public class CandleTraderTests : IDisposable
    {
        private const string SYMBOL = "AAPL";

        private readonly RobotSession _session = new RobotSession();
        private Charts _chart;

        /// <summary>
        /// The chart is only set once the test reaches it, so it may still be null here; it is
        /// disposed before the session it was opened against.
        /// </summary>
        public void Dispose()
        {
            _chart?.Dispose();
            _session.Dispose();
        }

        [Fact]
        public void ALongChosenOnAChartCandleIsTradedByTheRobotsStrategy()
        {
            // The chart reads its bars from this folder, so the file must exist before the chart
            // opens.
            Directory.CreateDirectory(Path.Combine(_session.DataFolder, "Bars"));
            File.WriteAllLines(Path.Combine(_session.DataFolder, "Bars", SYMBOL + "_5.csv"), new[]
            {
                "1700000000,188.0,188.6,187.9,188.4,1000",
                "1700000300,188.4,189.1,188.3,189.0,2000",
                "1700000600,189.0,189.4,188.8,189.2,3000",
            });
            // This authorization is set before the Robot opens.
            GuiEnvironment.Authorizations["oddsmaker"] = true;
            Robot robot = _session.OpenRobot();
            _session.ConnectPaper();
            OrdersGrid orders = _session.OpenWidget<OrdersGrid>(BrokerManagerWidget.Orders);
            MessagesGrid messages = _session.OpenWidget<MessagesGrid>(BrokerManagerWidget.Messages);
            XmlDocument layout = new XmlDocument();
            // The strategy's account name is read from the live simulated account, so the restored
            // strategy is bound to the paper broker's account.
            layout.LoadXml("<TRADING_STRATEGY_GRID><TRADING_STRATEGIES><TRADING_STRATEGY NAME=\"Candles\" LONG=\"True\" ID=\"7\""
                + " ACCOUNT_NAME=\"" + robot.GetSimulatedAccount.Name + "\" TRADE_POSITION_SIZING=\"Share\" POSITION_SIZE_VALUE=\"100\""
                + " TRADE_ENTRY_TYPE=\"Market\" START_TIME_MINUTES_AFTER_OPEN=\"-569\" END_TIME_MINUTES_BEFORE_CLOSE=\"-479\" />"
                + "</TRADING_STRATEGIES><WIDGET_TABS /></TRADING_STRATEGY_GRID>");
            robot.Restore(layout.DocumentElement, true, false);
            StrategyGrid strategies = _session.OpenWidget<StrategyGrid>(BrokerManagerWidget.Strategies);
            // Entering row 0, the only strategy, picks the row that the grid's menu item acts on.
            RobotSession.Raise(RobotSession.Field<DataGridView>(strategies, "dataGridView1"), "OnCellMouseEnter", new DataGridViewCellEventArgs(0, 0));
            // This toggles the Candles strategy's enabled state; the test then expects the
            // strategy to trade the alert.
            RobotSession.Field<ToolStripMenuItem>(strategies, "toolStripMenuItemEnableDisableStrategy").PerformClick();

            _chart = new Charts(_session.Master, null, SYMBOL);
            _chart.Show();
            RobotSession.WaitFor(() => _chart.Candles.Count == 3, "the chart got no candles");
            // The right mouse button over the oldest candle opens its menu.
            CandlePlot plot = ControlTree.All(_chart).OfType<CandlePlot>().Single();
            // x = 1 sits at the plot's left edge, over the oldest of the three candles.
            Point oldest = new Point(1, plot.Height / 2);
            // The mouse-down records the candle under the pointer before the menu is shown at the
            // same point.
            RobotSession.Raise(plot, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, oldest.X, oldest.Y, 0));
            plot.ContextMenuStrip.Show(plot, oldest);
            Assert.Equal(new[] { "Go Long using this candle", "Go Short using this candle" }, plot.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
            plot.ContextMenuStrip.Items[0].PerformClick();
            plot.ContextMenuStrip.Close();

            // The alert's 188.4 is the fifth value of the first bar row, the oldest candle's
            // close.
            RobotSession.WaitFor(() => orders.Orders.Any(o => o.Symbol == SYMBOL), "no order from the candle");
            // The alert is the candle under the mouse: its close is the alert's price.
            Assert.Contains(messages.Messages.ToList(), m => m.Message.StartsWith("Received alert for " + SYMBOL + " from Candles")
                && m.Message.Contains("PRICE=188.4,"));
            TradeOrder order = orders.Orders.Single(o => o.Symbol == SYMBOL);
            Assert.True(order.Buy);
            Assert.Equal(100, order.Shares);
            Assert.Equal("Candles", order.TradingStrategy.Name);
        }
    }
}
