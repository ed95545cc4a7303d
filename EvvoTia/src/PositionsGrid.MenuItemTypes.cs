/*
 * Declares menu items that carry trading data, plus a small stop-loss price and account model used
 * with the positions grid. It also holds a performance logger for the grid. Each menu item
 * subclass keeps the values that belong to it in its own properties, so those values travel with
 * the item. The only logic is in the strategy item's caption.
 */
using System;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.TIProData;
using CyleNia.ServerConnection;

namespace EvvoTia
{
    public partial class PositionsGrid : System.Windows.Forms.UserControl, IRobotSaveable, IFont, ICleanup, IConnectionClosed
    {
        /// <summary>
        /// Static and lazy: every grid instance shares one logger, and it is built only on the
        /// first read of Value.
        /// </summary>
        private static readonly Lazy<BufferedDebugLogger> _posGridPerfLogger = new Lazy<BufferedDebugLogger>(() => new BufferedDebugLogger("PosGridPerf_", 1000, false));
    }

    public class TradingStrategyMenuItem : ToolStripMenuItem { 

        public TradingStrategy Strategy { get; private set; }

        public TradingStrategyMenuItem(TradingStrategy strategy)
        {
            Strategy = strategy;
            Text = strategy.Name;
            // The suffix follows the Long flag alone. For example, a strategy named Breakout with
            // Long false is labelled "Breakout (Short)".
            if (strategy.Long)
            {
                Text += " (Long)";
            } else
            {
                Text += " (Short)";
            }
        }
    }

    public class OrderPriceMenuItem : ToolStripMenuItem
    {
        public Position Position { get; set; }
        public bool IsStop { get; set; }
        public decimal Price { get; set; }
        public bool IsAdjustmentPercent { get; set; }
        public decimal? Adjustment { get; set; }
    }
    public class TimeStopMenuItem : ToolStripMenuItem
    {
        private bool _isCancel = false;
        public Position Position { get; set; }
        public DateTime? TimeStopValue { get; set; }
        public bool IsAdjustmentPercent { get; set; }
        public decimal? Adjustment { get; set; }

        /// <summary>
        /// Backed by a field that starts false, so a new item is not a cancel item until this is
        /// set.
        /// </summary>
        public bool IsCancel { get => _isCancel; set => _isCancel = value; }
    }
    public class TemporaryStopLossModel
    {
        public decimal Price { get; set; }
        /// <summary>
        /// Starts as an empty string, so a new model never has a null account name unless one is
        /// assigned.
        /// </summary>
        public string AccountName { get; set; } = string.Empty;
    }
}
