using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CyleNia.TIProData.Configuration;
using CyleNia.TIProGUI;

namespace EvvoTia
{
    public partial class Robot
    {
        /// <summary>
        /// The kind of price a broker reports in a price tick. Trade is the name some brokers use
        /// for the last trade price.
        /// </summary>
        public enum PriceType
        {
            Last = 0,
            Bid = 1,
            Ask = 2,
            Trade = Last,
        }

        /// <summary>
        /// One window's handle and state, recorded before the robot minimizes its windows so that
        /// "Show" can put the maximized ones back. A struct, so each entry added to the list is a
        /// copy.
        /// </summary>
        public struct WindowStateList
        {
            public IntPtr handle;
            public FormWindowState windowState;
        }

        /// <summary>
        /// A candle request to the server (last price of a symbol, yesterday's close of some
        /// symbols), passed as the client id so its answer can be matched to its symbols and sent
        /// again.
        /// </summary>
        private class TiqRequest
        {
            public TiqRequest(string symbol, Dictionary<string, byte[]> message)
            {
                Symbol = symbol;
                Message = message;
            }

            public string Symbol { get; }

            public Dictionary<string, byte[]> Message { get; }

            public List<string> Symbols { get; set; } = new List<string>();
        }

        #region Layout files

        /// <summary>
        /// "Save as Default" writes the whole window here, in the layout directory; RobotInit
        /// looks for it there (and in the shared defaults) when it opens the window.
        /// </summary>
        public const string DEFAULT_FILENAME = "DEFAULT_BROKERAGE_PLUS.WTI";
        public const string DEFAULT_STRATEGIES_LAYOUT_FILE = "DEFAULT_BPLUS_STRATEGIES.WTI";
        public const string DEFAULT_POSITIONS_LAYOUT_FILE = "DEFAULT_BPLUS_POSITIONS.WTI";
        public const string DEFAULT_ORDERS_LAYOUT_FILE = "DEFAULT_BPLUS_ORDERS.WTI";
        public const string DEFAULT_EXECUTIONS_LAYOUT_FILE = "DEFAULT_BPLUS_EXECUTIONS.WTI";
        public const string DEFAULT_MESSAGES_LAYOUT_FILE = "DEFAULT_BPLUS_MESSAGES.WTI";
        public const string DEFAULT_MONEY_MACHINE_MESSAGES_LAYOUT_FILE = "DEFAULT_BPLUS_MONEY_MACHINE_MESSAGES.WTI";
        public const string DEFAULT_ACCOUNTS_LAYOUT_FILE = "DEFAULT_BPLUS_ACCOUNTS.WTI";
        public const string DEFAULT_SUMMARY_LAYOUT_FILE = "DEFAULT_BPLUS_SUMMARY.WTI";
        public const string DEFAULT_HOLLY_LAYOUT_FILE = "DEFAULT_BPLUS_HOLLY.WTI";
        public const string DEFAULT_CALENDAR_LAYOUT_FILE = "DEFAULT_BPLUS_CALENDAR.WTI";
        public const string DEFAULT_PERFORMANCE_LAYOUT_FILE = "DEFAULT_BPLUS_PERFORMANCE.WTI";

        #endregion

        #region Shared state

        /// <summary>
        /// Icon of the Brokerage Plus window, also used for its menu entry.
        /// </summary>
        public static readonly WindowIconCache WindowIconCache = new WindowIconCache(FORM_TYPE);

        /// <summary>
        /// Every broker interface that loaded, in load order.
        /// </summary>
        public static readonly List<IBroker> BROKERS = new List<IBroker>();

        /// <summary>
        /// The allocation profiles each broker reported, replaced on each report.
        /// </summary>
        public static readonly Dictionary<IBroker, List<string>> ALLOCATION_PROFILES = new Dictionary<IBroker, List<string>>();

        /// <summary>
        /// The filters that a formula (stop, target, limit, trailing stop) may name: those in
        /// dollars, percent or without units. Empty until the configuration has loaded.
        /// </summary>
        public static List<Filter> FORMULA_FILTERS = new List<Filter>();

        /// <summary>
        /// The product flag, as the environment holds it.
        /// </summary>
        public static bool OPTIMA => GuiEnvironment.OPTIMA;

        /// <summary>
        /// Whether strategies may trade CFDs instead of stock. Off unless the program turns it on.
        /// </summary>
        public static bool CfdsEnabled { get; set; }

        private static readonly Lazy<BufferedDebugLogger> _robotPerfLogger =
            new Lazy<BufferedDebugLogger>(() => new BufferedDebugLogger("RobotPerf_", 1000, false));

        #endregion

        /// <summary>
        /// The click-to-trade handlers that the robot helpers (*CandleTrader.DLL) supply for
        /// candle charts.
        /// </summary>
        public List<ICandleDataHandler> CandleDataHandlers { get; } = new List<ICandleDataHandler>();

        private readonly List<IRobotHelper> _robotHelpers = new List<IRobotHelper>();

        /// <summary>
        /// Held while a trade decision is made and its orders are sent, so two signals cannot both
        /// pass the checks on the same positions.
        /// </summary>
        private readonly object _tradeLock = new object();

        // Per-broker caches that ResetBroker clears when a broker reconnects.
        private readonly Dictionary<IBroker, Dictionary<string, DateTime>> _executionTimeouts = new Dictionary<IBroker, Dictionary<string, DateTime>>();
        private readonly Dictionary<IBroker, List<TradeOrder>> _globalizedOrders = new Dictionary<IBroker, List<TradeOrder>>();
        private readonly Dictionary<IBroker, List<TradeExecution>> _globalizedExecutions = new Dictionary<IBroker, List<TradeExecution>>();
        private readonly Dictionary<IBroker, List<Position>> _globalizedPositions = new Dictionary<IBroker, List<Position>>();
        private readonly Dictionary<IBroker, List<TradeOrder>> _currentOrders = new Dictionary<IBroker, List<TradeOrder>>();
        private readonly Dictionary<IBroker, List<Position>> _currentPositions = new Dictionary<IBroker, List<Position>>();
        private readonly Dictionary<IBroker, List<TradeOrder>> _historicalOrders = new Dictionary<IBroker, List<TradeOrder>>();
    }
}
