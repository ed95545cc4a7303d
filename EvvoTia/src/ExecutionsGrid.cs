using System.ComponentModel;
using CyleNia.TIProData.Interfaces;

namespace EvvoTia
{
    /// <summary>
    /// The Robot's executions (fills), newest first.
    /// </summary>
    public class ExecutionsGrid : RobotListGrid<TradeExecution>
    {
        public ExecutionsGrid(IConnectionMaster connectionMaster)
            : base(connectionMaster, "Executions", Robot.DEFAULT_EXECUTIONS_LAYOUT_FILE)
        {
        }

        public BindingList<TradeExecution> Executions
        {
            get { return Items; }
            set { Items = value; }
        }

        public BindingList<Account> Accounts { get; set; }

        public BindingList<TradingStrategy> Strategies { get; set; }

        /// <summary>
        /// Set once every connected broker has sent its executions of the day.
        /// </summary>
        public bool ReceivedExecutionsEnd { get; set; }
    }
}
