/*
 * Defines a WinForms button and a menu item, each holding an IBroker and an IsConnect flag; the
 * menu item also takes its control Name from the broker's Name().
 */
using System.Windows.Forms;

namespace EvvoTia
{
    public class BrokerConnectionButton : Button
    {
        public BrokerConnectionButton(IBroker broker)
        {
            Broker = broker;
        }

        public IBroker Broker { get; set; }
        public bool IsConnect { get; set; }
    }
    public class BrokerToolStripItem : ToolStripMenuItem
    {
        public BrokerToolStripItem(IBroker broker)
        {
            Broker = broker;
            Name = broker.Name();
        }

        public IBroker Broker { get; set; }
        public bool IsConnect { get; set; }
    }
}
