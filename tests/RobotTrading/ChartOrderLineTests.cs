using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows.Forms;
using CyleNia.TIProGUI;
using EvvoTia;
using Xunit;

namespace Tests.RobotTrading
{
    /// <summary>
    /// A paper limit order's line on a chart of its symbol, with the Robot window open as the
    /// program opens it: dragged with the mouse, the order moves to the new price at the paper
    /// broker; clicked, the order is cancelled there.
    /// </summary>
    [Collection("DalneVia")]
    public class ChartOrderLineTests : IDisposable
    {
        private readonly RobotSession _session = new RobotSession();
        private readonly ConcurrentQueue<TradeOrder> _updates = new ConcurrentQueue<TradeOrder>();
        private Charts _chart;
        private CandlePlot _plot;

        public void Dispose()
        {
            _chart?.Dispose();
            _session.Dispose();
        }

        /// <summary>
        /// Opens the Robot with the paper broker and an AAPL chart, places a buy limit below the
        /// market and waits for its line; the line's price.
        /// </summary>
        private TradeOrder PlaceOrderOnChart()
        {
            Robot robot = _session.OpenRobot();
            IBroker paper = _session.ConnectPaper();
            paper.OrderUpdated += (broker, order) => _updates.Enqueue(order);
            _chart = Charts.OpenNewCharts("AAPL", false, "", "");
            _plot = RobotSession.Field<CandlePlot>(_chart, "_plot");
            RobotSession.WaitFor(() => _chart.Candles.Count > 0, "the chart got no bars");

            paper.SubmitOrder(robot.GetSimulatedAccount, "AAPL", true, TradeType.Limit, 5, 186m);

            RobotSession.WaitFor(() => _updates.Any(o => o.Symbol == "AAPL" && o.Status == TradeOrderStatus.Submitted), "the order was not placed");
            RobotSession.WaitFor(() => _chart.PriceLines.Any(l => l.Text == "Buy 5" && l.Price == 186), "the chart drew no line for the order");
            return _updates.Last(o => o.Symbol == "AAPL");
        }

        private void Mouse(string method, MouseButtons button, int y)
        {
            RobotSession.Raise(_plot, method, new MouseEventArgs(button, 1, 100, y, 0));
        }

        [Fact]
        public void ADraggedOrderLineMovesTheOrderToItsNewPrice()
        {
            TradeOrder order = PlaceOrderOnChart();
            int from = (int)Math.Round(_plot.YOf(186));
            int to = from + 30;
            double dropped = _plot.PriceAt(to);
            Assert.True(dropped < 185.9);

            Mouse("OnMouseDown", MouseButtons.Left, from);
            Mouse("OnMouseMove", MouseButtons.Left, from + 10);
            Mouse("OnMouseMove", MouseButtons.Left, to);
            Mouse("OnMouseUp", MouseButtons.Left, to);

            // The price is taken to the cent.
            Func<TradeOrder, bool> moved = o => o.LocalOrderId == order.LocalOrderId && o.Status == TradeOrderStatus.Submitted
                && Math.Abs((double)o.LimitPrice.GetValueOrDefault() - dropped) < 0.01;
            RobotSession.WaitFor(() => _updates.Any(moved), "the paper broker did not move the order to " + dropped);
            double price = (double)_updates.Last(moved).LimitPrice.Value;
            RobotSession.WaitFor(() => _chart.PriceLines.Any(l => l.Text == "Buy 5" && l.Price == price)
                && !_chart.PriceLines.Any(l => l.Price == 186), "the chart did not move the line");
        }

        [Fact]
        public void AClickedOrderLineCancelsTheOrder()
        {
            TradeOrder order = PlaceOrderOnChart();
            int y = (int)Math.Round(_plot.YOf(186));

            Mouse("OnMouseDown", MouseButtons.Left, y + 1);
            Mouse("OnMouseUp", MouseButtons.Left, y + 1);

            RobotSession.WaitFor(() => _updates.Any(o => o.LocalOrderId == order.LocalOrderId && o.Status == TradeOrderStatus.Canceled),
                "the paper broker did not cancel the order");
            RobotSession.WaitFor(() => !_chart.PriceLines.Any(l => l.Text == "Buy 5"), "the cancelled order's line stayed");
        }
    }
}
