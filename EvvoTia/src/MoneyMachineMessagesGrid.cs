/*
 * Lists Money Machine messages in a RobotListGrid whose title and default layout file are fixed in
 * the constructor.
 */
using System.ComponentModel;
using CyleNia.TIProData.Interfaces;

namespace EvvoTia
{
    /// <summary>
    /// The Money Machine's messages, newest first.
    /// </summary>
    public class MoneyMachineMessagesGrid : RobotListGrid<MoneyMachineMessage>
    {
        public MoneyMachineMessagesGrid(IConnectionMaster connectionMaster)
            : base(connectionMaster, "Money Machine Messages", Robot.DEFAULT_MONEY_MACHINE_MESSAGES_LAYOUT_FILE)
        {
        }

        /// <summary>
        /// Reads and writes the base class's Items, so setting it replaces the grid's item list.
        /// </summary>
        public BindingList<MoneyMachineMessage> Messages
        {
            get { return Items; }
            set { Items = value; }
        }

        public BindingList<Account> Accounts { get; set; }
    }
}
