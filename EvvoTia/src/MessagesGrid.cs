using System.ComponentModel;
using CyleNia.TIProData.Interfaces;

namespace EvvoTia
{
    /// <summary>
    /// The Robot's messages (broker, order and strategy events), newest first.
    /// </summary>
    public class MessagesGrid : RobotListGrid<RobotMessage>
    {
        public MessagesGrid(IConnectionMaster connectionMaster)
            : base(connectionMaster, "Messages", Robot.DEFAULT_MESSAGES_LAYOUT_FILE)
        {
        }

        public BindingList<RobotMessage> Messages
        {
            get { return Items; }
            set { Items = value; }
        }
    }
}
