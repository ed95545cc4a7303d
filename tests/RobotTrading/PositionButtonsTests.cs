using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EvvoTia;
using Xunit;

namespace Tests.RobotTrading
{
    /// <summary>
    /// The positions grid's quick buttons and its Add Position item, on the paper broker. The grid
    /// is opened from the Robot, which handles its ModifyPosition, ModifyPositionQuickButton,
    /// LimitOut and PositionSubmited events; positions are added through the grid's menu item.
    /// The grid shows the quick buttons of the options (GuiEnvironment.BPlusActiveButtons) in place
    /// of its default ones, and enables their market orders only while the market is open, so the
    /// tests raise the grid's events with the values its default buttons pass (Flatten -100,
    /// 1/2 -50, Double 100, Reverse -200, Limit Out with the offset of its dialog).
    /// </summary>
    [Collection("DalneVia")]
    public class PositionButtonsTests : IDisposable
    {
        private readonly RobotSession _session = new RobotSession();
        private PositionsGrid _grid;

        public void Dispose()
        {
            _session.Dispose();
        }

        private void Grid(string handler, params object[] args)
        {
            typeof(Robot).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_session.Robot, args);
        }

        private Position Position(string symbol)
        {
            return _grid.Positions.FirstOrDefault(p => p.Symbol == symbol);
        }

        private void WaitForShares(string symbol, decimal shares)
        {
            RobotSession.WaitFor(() => Position(symbol) != null && Position(symbol).Shares == shares, symbol + " did not reach " + shares + " shares");
        }

        /// <summary>
        /// The grid's Add Position item: the dialog (the classic form here, as Add Position v2 is
        /// WPF), then the Robot adds the position to the paper account.
        /// </summary>
        private void AddPosition(string symbol, string shares, string price, bool isShort = false)
        {
            _session.WhenShown<AddPositionCreateForm>(form =>
            {
                if (isShort)
                    ControlTree.All(form).OfType<RadioButton>().Single(r => r.Text == "Short").Checked = true;
                TextBox[] boxes = ControlTree.All(form).OfType<TextBox>().ToArray();
                boxes[0].Text = symbol;
                boxes[1].Text = shares;
                boxes[2].Text = price;
                ControlTree.All(form).OfType<Button>().First(b => b.Text == "OK").PerformClick();
            });
            RobotSession.Field<ToolStripMenuItem>(_grid, "addPositiontoolStripMenuItem1").PerformClick();
        }

        private void Open()
        {
            _session.OpenRobot();
            _session.ConnectPaper();
            _grid = _session.OpenWidget<PositionsGrid>(BrokerManagerWidget.Positions);
        }

        /// <summary>Adds 100 AAPL at 188.50 and flattens it with the grid's Flatten button.</summary>
        private void AddAndFlattenAapl()
        {
            AddPosition("AAPL", "100", "188.50");
            WaitForShares("AAPL", 100);
            Assert.Equal(188.50m, Position("AAPL").AverageCost);

            Grid("positionsGrid_ModifyPosition", Position("AAPL"), -100d, CyleNia.TIProGUI.TradeOrderSource.ButtonFlatten);
            WaitForShares("AAPL", 0);
        }

        [Fact]
        public void AnAddedPositionIsFlattened()
        {
            Open();
            AddAndFlattenAapl();
        }

        /// <summary>The Executions grid lists the fills with their symbol in its first column.</summary>
        [Fact]
        public void TheExecutionsGridShowsTheSymbolOfEachFill()
        {
            Open();
            ExecutionsGrid executions = _session.OpenWidget<ExecutionsGrid>(BrokerManagerWidget.Executions);
            AddAndFlattenAapl();

            DataGridView view = executions.getDataGridView();
            RobotSession.WaitFor(() => view.Rows.Count > 0, "no execution listed");
            DataGridViewColumn first = view.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).First();
            Assert.Equal("Symbol", first.HeaderText);
            Assert.Equal("AAPL", ((CyleNia.MiscSupport.RowData)((System.Collections.IList)view.DataSource)[0]).GetAsString(first.Name, ""));
        }

        /// <summary>
        /// The Trading Summary counts the shares bought and sold, as the positions' Shares Traded
        /// does, not the net shares of the day (none after a round trip).
        /// </summary>
        [Fact]
        public void TheTradingSummaryCountsARoundTripsSharesBothWays()
        {
            Open();
            TradingSummary summary = _session.OpenWidget<TradingSummary>(BrokerManagerWidget.Summary);
            AddAndFlattenAapl();

            var rows = RobotSession.Field<System.ComponentModel.BindingList<TradingSummary.AccountSummary>>(summary, "_summaries");
            RobotSession.WaitFor(() => rows.Count == 1 && rows[0].SharesTraded == Position("AAPL").SharesTraded && rows[0].SharesTraded > 0, "the summary did not count the traded shares");
        }

        [Fact]
        public void HalfDoubleAndReverseSendMarketOrdersSizedFromThePosition()
        {
            Open();
            OrdersGrid orders = _session.OpenWidget<OrdersGrid>(BrokerManagerWidget.Orders);
            AddPosition("MSFT", "200", "410.00");
            AddPosition("AMD", "300", "");
            AddPosition("TSLA", "100", "");
            WaitForShares("MSFT", 200);
            WaitForShares("AMD", 300);
            WaitForShares("TSLA", 100);

            Grid("positionsGrid_ModifyPosition", Position("MSFT"), -50d, CyleNia.TIProGUI.TradeOrderSource.ButtonHalf);
            Grid("positionsGrid_ModifyPosition", Position("AMD"), 100d, CyleNia.TIProGUI.TradeOrderSource.ButtonDouble);
            Grid("positionsGrid_ModifyPosition", Position("TSLA"), -200d, CyleNia.TIProGUI.TradeOrderSource.ButtonReverse);

            RobotSession.WaitFor(() => orders.Orders.Count(o => o.TradeType == TradeType.Market) == 3, "the three orders did not arrive");
            Assert.Equal("False 100", Describe(orders, "MSFT"));
            Assert.Equal("True 300", Describe(orders, "AMD"));
            Assert.Equal("False 200", Describe(orders, "TSLA"));
        }

        private static string Describe(OrdersGrid orders, string symbol)
        {
            TradeOrder order = orders.Orders.Single(o => o.Symbol == symbol);
            return order.Buy + " " + order.OriginalShares.ToString("0");
        }

        /// <summary>Closing a short with no stop orders (the advanced exit's CloseNow) buys back its shares.</summary>
        [Fact]
        public void CloseNowBuysBackAShortWithoutStopOrders()
        {
            Open();
            OrdersGrid orders = _session.OpenWidget<OrdersGrid>(BrokerManagerWidget.Orders);
            AddPosition("AMD", "100", "", true);
            WaitForShares("AMD", -100);

            typeof(Position).GetMethod("CloseNow", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Position("AMD"), new object[] { _session.Robot, CyleNia.TIProGUI.TradeOrderSource.ALERTS_TRADING });

            RobotSession.WaitFor(() => orders.Orders.Any(o => o.Symbol == "AMD" && o.Buy), "no closing order");
            Assert.Equal("True 100", Describe(orders, "AMD"));
            WaitForShares("AMD", 0);
        }

        [Fact]
        public void LimitOutSellsALongAtTheOffsetFromTheQuote()
        {
            Open();
            OrdersGrid orders = _session.OpenWidget<OrdersGrid>(BrokerManagerWidget.Orders);
            AddPosition("XOM", "50", "");
            WaitForShares("XOM", 50);
            Position xom = Position("XOM");
            RobotSession.WaitFor(() => xom.Instrument.Last > 0, "no quote for XOM");

            _session.WhenShown<LimitOutForm>(form =>
            {
                RobotSession.Field<TextBox>(form, "textBoxLimitOffset").Text = "0.25";
                RobotSession.Field<Button>(form, "buttonSubmit").PerformClick();
            });
            LimitOutForm dialog = new LimitOutForm(1);
            Assert.Equal(DialogResult.OK, dialog.ShowDialog());
            decimal quote = xom.Instrument.Ask != 0 ? xom.Instrument.Ask : xom.Instrument.Last;
            Grid("positionsGrid_LimitOut", xom, dialog.LimitOffset);

            RobotSession.WaitFor(() => orders.Orders.Any(o => o.Symbol == "XOM" && o.TradeType == TradeType.Limit), "no limit-out order");
            TradeOrder order = orders.Orders.Single(o => o.Symbol == "XOM" && o.TradeType == TradeType.Limit);
            Assert.False(order.Buy);
            Assert.Equal(50, order.Shares);
            Assert.Equal(quote + 0.25m, order.LimitPrice);
        }

        [Fact]
        public void AQuickButtonThatPromptsTakesItsPriceFromThePriceDialog()
        {
            Open();
            OrdersGrid orders = _session.OpenWidget<OrdersGrid>(BrokerManagerWidget.Orders);
            AddPosition("F", "400", "12.00");
            WaitForShares("F", 400);

            CyleNia.TIProGUI.QuickButtonSetup target = new CyleNia.TIProGUI.QuickButtonSetup
            {
                ButtonName = "Target",
                OrderSide = "Sell",
                OrderType = "Limit",
                OrderQuantity = 1,
                OrderQuantityUnits = "1/4 Pos.",
                OrderDefaultPrice = "Prompt",
            };
            AnswerPrice(13.40m);
            Grid("positionsGrid_ModifyPositionQuickButton", Position("F"), target, CyleNia.TIProGUI.TradeOrderSource.SOURCE_UNKNOWN);

            RobotSession.WaitFor(() => orders.Orders.Any(o => o.Symbol == "F" && o.TradeType == TradeType.Limit), "no quick button order");
            TradeOrder order = orders.Orders.Single(o => o.Symbol == "F" && o.TradeType == TradeType.Limit);
            Assert.False(order.Buy);
            Assert.Equal(100, order.Shares);
            Assert.Equal(13.40m, order.LimitPrice);
        }

        /// <summary>
        /// A stop-limit quick button sets its limit the offset past the stop on the side's less
        /// favourable price, where the triggered order can still fill: above the stop for a buy,
        /// below it for a sell. Both the new-position button and the position's button do so.
        /// </summary>
        [Fact]
        public void AStopLimitQuickButtonSetsItsLimitPastTheStopOnTheLessFavourableSide()
        {
            Open();
            OrdersGrid orders = _session.OpenWidget<OrdersGrid>(BrokerManagerWidget.Orders);
            AddPosition("F", "400", "12.00");
            WaitForShares("F", 400);

            CyleNia.TIProGUI.QuickButtonSetup buy = new CyleNia.TIProGUI.QuickButtonSetup
            {
                ButtonName = "Breakout",
                OrderSide = "Buy",
                OrderType = "Stop Limit",
                OrderQuantity = 100,
                OrderQuantityUnits = "Shares",
                OrderDefaultPrice = "Prompt",
                OrderLimitPriceOffset = 0.05m,
            };
            AnswerPrice(13.40m);
            Grid("positionsGrid_CreatePositionQuickButton", "GE", _session.Robot.GetSimulatedAccount, buy, CyleNia.TIProGUI.TradeOrderSource.SOURCE_UNKNOWN);
            CyleNia.TIProGUI.QuickButtonSetup sell = new CyleNia.TIProGUI.QuickButtonSetup
            {
                ButtonName = "Stop out",
                OrderSide = "Sell",
                OrderType = "Stop Limit",
                OrderQuantity = 1,
                OrderQuantityUnits = "Position",
                OrderDefaultPrice = "Prompt",
                OrderLimitPriceOffset = 0.05m,
            };
            AnswerPrice(11.50m);
            Grid("positionsGrid_ModifyPositionQuickButton", Position("F"), sell, CyleNia.TIProGUI.TradeOrderSource.SOURCE_UNKNOWN);

            RobotSession.WaitFor(() => orders.Orders.Count(o => o.TradeType == TradeType.StopLimit) == 2, "no stop-limit orders");
            TradeOrder ge = orders.Orders.Single(o => o.Symbol == "GE" && o.TradeType == TradeType.StopLimit);
            Assert.True(ge.Buy);
            Assert.Equal(13.40m, ge.StopPrice);
            Assert.Equal(13.45m, ge.LimitPrice);
            TradeOrder f = orders.Orders.Single(o => o.Symbol == "F" && o.TradeType == TradeType.StopLimit);
            Assert.False(f.Buy);
            Assert.Equal(11.50m, f.StopPrice);
            Assert.Equal(11.45m, f.LimitPrice);
        }

        private void AnswerPrice(decimal price)
        {
            _session.WhenShown<OrderPriceForm>(form =>
            {
                ControlTree.All(form).OfType<NumericUpDown>().Single().Value = price;
                ControlTree.All(form).OfType<Button>().First(b => b.Text == "OK").PerformClick();
            });
        }
    }
}
