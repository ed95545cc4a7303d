/*
 * Extends a WinForms menu item to carry a TradeOrder, set through the constructor or the property.
 */
using System.Windows.Forms;

namespace EvvoTia
{
    public class TradeOrderMenuItem : ToolStripMenuItem
    {
        public TradeOrder TradeOrder { get; set; }

        /// <summary>
        /// Leaves TradeOrder null until it is assigned.
        /// </summary>
        public TradeOrderMenuItem()
        {
        }

        public TradeOrderMenuItem(TradeOrder order)
        {
            TradeOrder = order;
        }
    }
}
