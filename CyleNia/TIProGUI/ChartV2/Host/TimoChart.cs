using System;
using System.Windows.Forms;
using System.Windows.Media;

namespace CyleNia.TIProGUI.ChartV2.Host
{
    /// <summary>
    /// The TIGmo buttons of the charts ("+TIGmo", "+TIGmo RS", "Trade this"): the robot sets these
    /// hooks when it loads; a chart shows a button only while its hook is set.
    /// </summary>
    public static class TimoChart
    {
        /// <summary>Has TIGmo trade the symbol now (symbol, owner window).</summary>
        public static Action<string, IWin32Window> TradeThis;

        /// <summary>Adds the symbol to what TIGmo watches (symbol, owner window).</summary>
        public static Action<string, IWin32Window> AddToTimo;

        /// <summary>Has TIGmo trade the symbol's range (symbol, support, resistance, owner window).</summary>
        public static Action<string, double, double, IWin32Window> TradeRsWithTimo;

        /// <summary>TIGmo's mark, shown on the buttons.</summary>
        public static ImageSource Icon;
    }
}
