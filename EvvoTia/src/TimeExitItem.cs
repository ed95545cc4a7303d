/*
 * Adds two settable properties to a menu item: a text box and a DateTime.
 */
using System;
using System.Windows.Forms;

namespace EvvoTia
{

    public class TimeExitItem : ToolStripMenuItem
    {
        public TextBox TextBox { get; set; }
        public DateTime TimeStopMinutesAfterOpen { get; set; }
    }


}
