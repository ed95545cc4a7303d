/*
 * Shows the Robot's order list in the shared list grid, with its own caption and default layout
 * file. It hides orders whose broker differs from Broker when Broker is set.
 */
using System.ComponentModel;
using CyleNia.TIProData.Interfaces;

namespace EvvoTia
{
    /// <summary>
    /// The Robot's orders, newest first. With a broker set, only that broker's orders are shown.
    /// </summary>
    public class OrdersGrid : RobotListGrid<TradeOrder>
    {
        private IBroker _broker;

        public OrdersGrid(IConnectionMaster connectionMaster)
            : base(connectionMaster, "Orders", Robot.DEFAULT_ORDERS_LAYOUT_FILE)
        {
        }

        public BindingList<TradeOrder> Orders
        {
            get { return Items; }
            set { Items = value; }
        }

        public IBroker Broker
        {
            get { return _broker; }
            set
            {
                // Rebinds right away so the grid shows the new broker's orders.
                _broker = value;
                DoDataBinding();
            }
        }

        public BindingList<Account> Accounts { get; set; }

        public BindingList<TradingStrategy> Strategies { get; set; }

        protected override bool Show(TradeOrder order)
        {
            // Brokers are compared by reference, and a null Broker shows every order.
            return _broker == null || order.Broker == _broker;
        }
    }
}
