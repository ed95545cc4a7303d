/*
 * Drives the Robot's Order Entry ticket and Trade Entry window through their own controls, reached
 * by reflection on private field names, and checks the orders that the orders grid lists for the
 * paper broker. Tests that send orders first open the Robot, connect the paper broker and open the
 * orders grid, and only then fill in the form. Modal confirmations are answered by registering the
 * answer before the click that brings them up. The placeholder tests send no order; they only
 * raise the boxes' protected mouse and focus handlers in a fixed order and read back the text.
 * Both Trade Entry tests fill in and submit their window through SubmitTradeEntry.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.Surfer;
using EvvoTia;
using Xunit;

namespace Tests.RobotTrading
{
    /// <summary>
    /// The order-entry ticket, the trade entry window and the price and limit-out dialogs, as the
    /// Robot window opens them, with orders going to the paper broker.
    /// </summary>
    [Collection("DalneVia")]
    public class OrderEntryTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so every test gets its own
        /// session and data folder, and Dispose tears them down afterwards.
        /// </summary>
        private readonly RobotSession _session = new RobotSession();

        public void Dispose()
        {
            _session.Dispose();
        }

        /// <summary>
        /// Reads a named menu-item field of the open Robot window, so it is only valid after
        /// OpenRobot has set _session.Robot.
        /// </summary>
        private ToolStripMenuItem RobotMenuItem(string name)
        {
            return RobotSession.Field<ToolStripMenuItem>(_session.Robot, name);
        }

        [Fact]
        public void TheOrderEntryTicketSendsABuyToThePaperBroker()
        {
            Robot robot = _session.OpenRobot();
            IBroker paper = _session.ConnectPaper();
            OrdersGrid orders = _session.OpenWidget<OrdersGrid>(BrokerManagerWidget.Orders);

            OrderEntryControl ticket = _session.OpenOrderEntry();
            RobotSession.Field<SymbolLookupCombo>(ticket, "_symbolLookup").SetSymbol("F", true, false);
            RobotSession.Field<TextBox>(ticket, "txtQuantity").Text = "300";
            // The account is the paper broker's simulated one, so the order reaches the paper
            // broker; the Assert.Same check below relies on this.
            ticket.OrderAccount = robot.GetSimulatedAccount;
            RobotSession.Field<Button>(ticket, "btnBuy").PerformClick();
            // The ticket asks before it places an order.
            _session.Answer<YesNoForm>("Yes");
            // The confirmation handler was registered before this click, because the Yes/No form
            // is modal and must be answered from inside its own loop.
            RobotSession.Field<Button>(ticket, "btnSend").PerformClick();

            // WaitFor keeps pumping messages until the grid lists the order or 20 seconds pass,
            // and then fails with this text.
            RobotSession.WaitFor(() => orders.Orders.Any(o => o.Symbol == "F"), "no order from the ticket");
            // Single also fails if the ticket sent more than one F order.
            TradeOrder order = orders.Orders.Single(o => o.Symbol == "F");
            Assert.True(order.Buy);
            Assert.Equal(300, order.Shares);
            Assert.Same(paper, order.Broker);

            // The ticket sends the quantity rounded to the account's decimals (2 for paper), the one it validated.
            RobotSession.Field<SymbolLookupCombo>(ticket, "_symbolLookup").SetSymbol("XOM", true, false);
            // The account set earlier stays on the ticket, so only the symbol and quantity change.
            // 10.257 rounded to two decimals gives 10.26, the value checked below.
            RobotSession.Field<TextBox>(ticket, "txtQuantity").Text = "10.257";
            RobotSession.Field<Button>(ticket, "btnBuy").PerformClick();
            _session.Answer<YesNoForm>("Yes");
            RobotSession.Field<Button>(ticket, "btnSend").PerformClick();
            RobotSession.WaitFor(() => orders.Orders.Any(o => o.Symbol == "XOM"), "no second order from the ticket");
            Assert.Equal(10.26m, orders.Orders.Single(o => o.Symbol == "XOM").Shares);
        }

        /// <summary>
        /// An emptied quantity box shows its placeholder again when left, and is empty, not "0",
        /// when entered again after a quantity was typed and pointed at.
        /// </summary>
        [Fact]
        public void TheQuantityBoxEmptiedAndEnteredAgainIsNotSetToZero()
        {
            // No broker is connected, because this test only reads the box's text.
            _session.OpenRobot();
            OrderEntryControl ticket = _session.OpenOrderEntry();
            TextBox quantity = RobotSession.Field<TextBox>(ticket, "txtQuantity");

            quantity.Text = "40";
            // The order matters: a value is typed and the pointer enters, then the box is emptied
            // and left, which brings back the "Quantity" placeholder, and entering it again must
            // clear the placeholder to "" rather than fill in "0".
            RobotSession.Raise(quantity, "OnMouseEnter", EventArgs.Empty);
            quantity.Text = "";
            RobotSession.Raise(quantity, "OnLeave", EventArgs.Empty);
            Assert.Equal("Quantity", quantity.Text);
            RobotSession.Raise(quantity, "OnEnter", EventArgs.Empty);
            Assert.Equal("", quantity.Text);
        }

        /// <summary>A limit order's emptied price box shows its placeholder when left, not "0.00".</summary>
        [Fact]
        public void ThePriceBoxEmptiedAndLeftIsNotSetToZero()
        {
            _session.OpenRobot();
            OrderEntryControl ticket = _session.OpenOrderEntry();
            // The order type is chosen before the price box is touched, so the box's handlers run
            // with a limit order selected.
            RobotSession.Field<ComboBox>(ticket, "cboOrderType").SelectedItem = "Limit";
            TextBox price = RobotSession.Field<TextBox>(ticket, "txtPrice");

            price.Text = "25";
            RobotSession.Raise(price, "OnMouseEnter", EventArgs.Empty);
            price.Text = "";
            RobotSession.Raise(price, "OnLeave", EventArgs.Empty);
            Assert.Equal("Price", price.Text);
        }

        /// <summary>
        /// A stop-limit order's emptied stop and limit boxes keep their placeholders when pointed at
        /// again after a price was typed and pointed at.
        /// </summary>
        [Fact]
        public void TheStopAndLimitBoxesEmptiedAndPointedAtAgainAreNotSetToZero()
        {
            _session.OpenRobot();
            OrderEntryControl ticket = _session.OpenOrderEntry();
            RobotSession.Field<ComboBox>(ticket, "cboOrderType").SelectedItem = "Stp Lmt";

            // Each box's placeholder is its own name, and its field is that name with a "txt"
            // prefix, so one string drives both the lookup and the expected text.
            foreach (string name in new[] { "Stop", "Limit" })
            {
                TextBox box = RobotSession.Field<TextBox>(ticket, "txt" + name);
                box.Text = "30";
                RobotSession.Raise(box, "OnMouseEnter", EventArgs.Empty);
                box.Text = "";
                RobotSession.Raise(box, "OnLeave", EventArgs.Empty);
                // The second mouse-enter comes after the box was left empty, the point where the
                // placeholder must survive.
                RobotSession.Raise(box, "OnMouseEnter", EventArgs.Empty);
                Assert.Equal(name, box.Text);
            }
        }

        [Fact]
        public void AnOrderConfirmationAnsweredNoSendsNothing()
        {
            Robot robot = _session.OpenRobot();
            _session.ConnectPaper();
            OrdersGrid orders = _session.OpenWidget<OrdersGrid>(BrokerManagerWidget.Orders);
            OrderEntryControl ticket = _session.OpenOrderEntry();
            RobotSession.Field<SymbolLookupCombo>(ticket, "_symbolLookup").SetSymbol("F", true, false);
            ticket.OrderAccount = robot.GetSimulatedAccount;
            RobotSession.Field<Button>(ticket, "btnSell").PerformClick();

            // Answering "No" must be registered before the Send click that brings up the
            // confirmation.
            _session.Answer<YesNoForm>("No");
            RobotSession.Field<Button>(ticket, "btnSend").PerformClick();
            // A missing order cannot be waited for, so messages are pumped for a fixed 1.5 seconds
            // before the grid is checked for being empty.
            RobotSession.Pump(1500);
            Assert.Empty(orders.Orders);
        }

        /// <summary>Fills in the Trade Entry window and submits it; returns its order once the orders grid has it.</summary>
        private static TradeOrder SubmitTradeEntry(TradeEntry window, Robot robot, OrdersGrid orders, string symbol, string side, int shares)
        {
            // Each field is filled through its private name: the side goes in as combo text and
            // the account as the simulated account object.
            RobotSession.Field<TextBox>(window, "textBoxSymbol").Text = symbol;
            RobotSession.Field<ComboBox>(window, "comboBoxBuySell").Text = side;
            RobotSession.Field<NumericUpDown>(window, "numericUpDownShares").Value = shares;
            RobotSession.Field<ComboBox>(window, "comboBoxAccount").SelectedItem = robot.GetSimulatedAccount;
            RobotSession.Field<Button>(window, "buttonSubmit").PerformClick();
            // The symbol is the only key, so every caller must submit a symbol that the grid does
            // not already list; otherwise Single throws.
            RobotSession.WaitFor(() => orders.Orders.Any(o => o.Symbol == symbol), "no order from the trade entry window");
            return orders.Orders.Single(o => o.Symbol == symbol);
        }

        [Fact]
        public void TradeEntryOpensFromTheNewMenuAndSendsItsOrderToThePaperBroker()
        {
            Robot robot = _session.OpenRobot();
            IBroker paper = _session.ConnectPaper();
            OrdersGrid orders = _session.OpenWidget<OrdersGrid>(BrokerManagerWidget.Orders);

            ToolStripMenuItem newMenu = RobotMenuItem("newToolStripMenuItem");
            // Both Single calls fail if the menu has no "Trade Entry" item or if more than one
            // Trade Entry window is open.
            newMenu.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Trade Entry").PerformClick();
            TradeEntry window = Application.OpenForms.OfType<TradeEntry>().Single();

            TradeOrder order = SubmitTradeEntry(window, robot, orders, "AMD", "Buy", 25);
            Assert.True(order.Buy);
            Assert.Equal(25, order.OriginalShares);
            Assert.Same(paper, order.Broker);
        }

        [Fact]
        public void ARestoredTradeEntryWindowSendsItsOrderToThePaperBroker()
        {
            Robot robot = _session.OpenRobot();
            IBroker paper = _session.ConnectPaper();
            OrdersGrid orders = _session.OpenWidget<OrdersGrid>(BrokerManagerWidget.Orders);

            // The window comes back from a saved layout; its restore rule is the one
            // RobotInit.MainInit registers.
            TradeEntry.RegisterLayout();
            // A throwaway TradeEntry writes its state under a LAYOUT root and is disposed straight
            // away, so the only open TradeEntry afterwards is the one that Restore creates.
            XmlDocument layout = new XmlDocument();
            layout.AppendChild(layout.CreateElement("LAYOUT"));
            using (TradeEntry saved = new TradeEntry())
            {
                saved.SaveLayout(layout.DocumentElement);
            }
            LayoutManager.Instance().Restore(layout, false, false, false, "", "");
            TradeEntry window = Application.OpenForms.OfType<TradeEntry>().Single();

            TradeOrder order = SubmitTradeEntry(window, robot, orders, "XOM", "Sell", 60);
            Assert.False(order.Buy);
            Assert.Equal(60, order.OriginalShares);
            // The window was never given an order type, so this checks that the restored window
            // sends a market order.
            Assert.Equal(TradeType.Market, order.TradeType);
            Assert.Same(paper, order.Broker);
        }
    }
}
