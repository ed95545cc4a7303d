/*
 * Part of the main trading window, a docked WinForms form that holds the strategy, position,
 * order, execution, account and message grids and routes user actions to brokers. Positions with
 * an action in flight go into a pending set, and the rapid toolbar actions check that set before
 * they do anything. For manual sources, a rapid action first cancels the working orders for the
 * position's symbol and account, and only then changes the position through the positions grid
 * handler. The backing binding lists are exposed to helpers as they are, not as copies. Setting
 * the connection state also refreshes the prerequisite status.
 */
using Informacija;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using EvvoTia.BrokeragePlusV2;
using CyleNia.Extensions;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using static CyleNia.TIProData.TopListRequest;
using CyleNia.TIProGUI;
using WeifenLuo.WinFormsUI.Docking;
using WinFormsUI.ThemeVS2015;

namespace EvvoTia
{
    public partial class Robot : Form, ISaveLayout, IMainProgram, ICultureListener, IFont, ISnapToGrid,
        IAccountStatusChanged, TopListRequest.Listener, IAcceptSymbolLinking, IHaveGrids, ICanRefreshNow,
        ISymbolLinkingChannel, IHandlesStrategies, ILoadedGlobalSettingsReceiver,
        ITradingHost
    {
        #region Private variables

        private const string FORM_DISPLAY_NAME = "Brokerage Plus";
        private const string FORM_TYPE = "TRADING_STRATEGY_GRID";

        private bool _privacyMode;
        private XmlNode _waitingHollyAiTabDefinition;
        private System.Collections.Generic.List<Control> _childControls;
        private DeserializeDockContent _deserializeDockContent;
        private bool _robotClosing;
        private RobotSettings _robotSettings;
        private bool _connected;
        TradingStrategy _manualLongStrategy;
        TradingStrategy _manualShortStrategy;
        ProfitContinuum _profitContinuum = null;
        long _priceTick_MarkChangedLAST = 0;
        long _priceTick_ThrottleSkipped = 0;
        long _priceTick_ThrottlePassed = 0;
        CyleNia.TIProData.Interfaces.ISendManager _sendManager;
        public bool CLICKED_MAIN_FORM_MENU = false;
        private bool _hollyAIInstantiated = false;
        private int _idCount = 0;
        private bool _isHistoricalBarDataComplete = false;
        private MoneyMachineLaunchForm _moneyMachineLaunchForm = null;
        public bool ReceivedHistoricalData;
        private CyleNia.ServerConnection.TalkWithServer.CancelToken _profitBackfillCancellationToken;
        /// <summary>
        /// Marked volatile so that a write on one thread is seen by reads on other threads without
        /// a lock.
        /// </summary>
        private volatile bool _hasAnyExecutions = false;
        private const int CACHE_INVALIDATE_DEBOUNCE_MS = 50;
        private const int REFRESH_ORDERS_COALESCE_MS = 100;
        private int _totalSignals;
        private double _totalSignalDuration;

        public FormWithSingleControl WaitingHollyWindow { get; set; }

        #endregion

        private CyleNia.ServerConnection.TalkWithServer.CancelToken _yesterdayCloseRequestCancelToken;
        private bool _yesterdayCloseRequestInProgress = false;
        private bool _skipBackFillRequest = false;
        Robot.WindowStateList _windowStateList;
        private FormWindowState _lastWindowState = FormWindowState.Normal;
        private const int BrokerBackstopSlackSeconds = 30;

        #region Designer controls

        private System.ComponentModel.IContainer components;
        private TabControl tabControl1;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem connectToolStripMenuItem;
        private ToolStripMenuItem windowsToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem turnOnLighspeedDebuggingToolStripMenuItem;
        private ToolStripMenuItem turnOffDebuggingToolStripMenuItem;
        private ToolStripMenuItem newToolStripMenuItem;
        private ToolStripMenuItem strategiesGridToolStripMenuItem;
        private ToolStripMenuItem positionsGridToolStripMenuItem;
        private ToolStripMenuItem ordersGridToolStripMenuItem;
        private ToolStripMenuItem messagesToolStripMenuItem;
        private ToolStripMenuItem executionsGridToolStripMenuItem;
        private ToolStripMenuItem tabToolStripMenuItem;
        private ToolStripMenuItem strategiesGridToolStripMenuItem1;
        private ToolStripMenuItem positionsGridToolStripMenuItem1;
        private ToolStripMenuItem ordersGridToolStripMenuItem1;
        private ToolStripMenuItem messagesGridToolStripMenuItem;
        private ToolStripMenuItem executionsGridToolStripMenuItem1;
        private DBLayoutPanel tableLayoutPanel2;
        private ToolStripMenuItem accountsGridToolStripMenuItem;
        private ToolStripMenuItem accountsGridToolStripMenuItem1;
        private ToolStripMenuItem orderEntryNewToolStripMenuItem;
        private FormSnapper formSnapper1;
        private CustomPanel pnlMarketing;
        private Label lblMessage;
        private LinkLabel linkLabel;
        private CustomPanel customPanel1;
        private ToolStripMenuItem tradingSummaryTabToolStripMenuItem;
        private ToolStripMenuItem tradingSummaryTabToolStripMenuItem1;
        private ToolStripMenuItem hollyAITabToolStripMenuItem;
        private ToolStripMenuItem hollyAIToolStripMenuItem;
        private ToolStripMenuItem calendarToolStripMenuItem;
        private ToolStripMenuItem calendarToolStripMenuItem1;
        private ToolStripMenuItem performanceTabToolStripMenuItem;
        private ToolStripMenuItem performanceToolStripMenuItem;
        private DockPanel dockPanel;
        private SplitContainer splitContainer1;
        private ToolStripMenuItem dailyProfitLossSummaryChartTabToolStripMenuItem;
        private ToolStripMenuItem dailyProfitLossDetailChartTabToolStripMenuItem;
        private ToolStripMenuItem dailyProfitLossSummaryChartToolStripMenuItem;
        private ToolStripMenuItem dailyProfitLossDetailChartToolStripMenuItem;
        private ToolStripMenuItem moneyMachineMessagesTabToolStripMenuItem;
        private ToolStripMenuItem moneyMachineMessagesGridToolStripMenuItem;

        #endregion

        /// <summary>
        /// The Contains check keeps each position in the pending set at most once, so a single call
        /// to RemovePositionFromPendingActionsList clears it however many times it was added.
        /// </summary>
        public void AddPositionToPendingActionsList(Position position)
        {
            if (false == _actionPendingPositions.Contains(position))
            {
                _actionPendingPositions.Add(position);
            }
        }

        /// <summary>
        /// Removing a position that is not pending does nothing, so this can be called on every
        /// completion path without first checking.
        /// </summary>
        public void RemovePositionFromPendingActionsList(Position position)
        {
            if (_actionPendingPositions.Contains(position))
            {
                _actionPendingPositions.Remove(position);
            }
        }

        /// <summary>
        /// ApplyRapidPositionAction uses this as its guard, so a second rapid action on the same
        /// position is dropped until the first one clears its pending entry.
        /// </summary>
        public bool PendingActionForPosition(Position position)
        {
            return _actionPendingPositions.Contains(position);
        }

        #region Account / grid rapid-action helpers (day-trader toolbar)

        /// <summary>
        /// These properties return the live backing lists, not snapshots, so a change made through
        /// them shows up in any grid bound to the same list.
        /// </summary>
        internal BindingListWithRemoving<Account> AccountsList => _accounts;
        internal BindingListWithRemoving<Position> PositionsList => _positions;
        internal BindingListWithRemoving<TradeOrder> OrdersList => _orders;
        internal BindingListWithRemoving<TradeExecution> ExecutionsList => _executions;
        internal BindingListWithRemoving<RobotMessage> MessagesList => _messages;
        internal BindingListWithRemoving<TradingStrategy> StrategiesList => _strategies;
        /// <summary>
        /// Each broker appears once, because the brokers are the keys of the map from broker to its
        /// tool strip item.
        /// </summary>
        internal IEnumerable<IBroker> Brokers => _brokerToolStripItems.Keys;

        /// <summary>
        /// Cancels every working order for <paramref name="symbol"/> in
        /// <paramref name="account"/> through the order's broker, tagged with
        /// <paramref name="source"/>.
        /// </summary>
        internal void CancelOrdersForSymbol(string symbol, Account account, TradeOrderSource source)
        {
            // The orders are iterated through a ToList copy, so a cancel that adds, changes or
            // removes entries in _orders cannot break the enumeration.
            foreach (TradeOrder order in OrderCancelScope.WorkingOrdersFor(_orders.ToList(), symbol, account))
            {
                // Each cancel goes to the broker stored on that order, so one call can reach
                // several brokers if the matching orders belong to different ones.
                order.Broker.CancelOrder(order, source);
            }
        }

        /// <summary>
        /// Applies a rapid position action (+1/-1/Flatten) from the day-trader
        /// toolbar. Manual actions also cancel pending manual orders for the
        /// symbol first so a stop/limit can't double-fire after the fill.
        /// </summary>
        internal void ApplyRapidPositionAction(Position position, double percentage, TradeOrderSource source)
        {
            // A null position, or one that already has an action pending, makes the whole call a
            // silent no-op, and nothing is cancelled. For example, a second click on a button
            // while the first modification is still in flight does nothing.
            if (position == null || PendingActionForPosition(position))
            {
                return;
            }
            // Only the two manual sources cancel the symbol's working orders first. Any other
            // source skips the cancel and goes straight to the modification, so its existing
            // orders stay in place.
            if (source == TradeOrderSource.MANUAL_TIPRO || source == TradeOrderSource.MANUAL_BROKERAGE_PLUS_SHORTCUT)
            {
                // The cancel uses the same source tag as the action, so the cancelled orders and
                // the new order are attributed alike.
                CancelOrdersForSymbol(position.Symbol, position.Account, source);
            }
            // The percentage is passed on unchanged, and the grid handler decides how large the
            // order is and which way it goes.
            positionsGrid_ModifyPosition(position, percentage, source);
        }

        /// <summary>
        /// Posts a protective limit order for the position at the given offset.
        /// </summary>
        internal void LimitOutRapid(Position position, decimal offset)
        {
            // A thin wrapper that lets the toolbar reach the positions grid's limit-out handler,
            // with no pending check and no cancel step.
            positionsGrid_LimitOut(position, offset);
        }

        private void CloseMoneyMachineLaunchForm()
        {
            // Calling Close on a form that is already disposed would throw, so both the null case
            // and the disposed case are skipped.
            if (_moneyMachineLaunchForm != null && _moneyMachineLaunchForm.IsDisposed == false)
            {
                _moneyMachineLaunchForm.Close();
            }
        }

        #endregion

        public bool RobotClosing => _robotClosing;

        public bool Connected
        {
            get { return _connected; }
            // The private setter reruns UpdatePreRequirementsStatus on every assignment, even when
            // the value does not change.
            private set
            {
                _connected = value;
                UpdatePreRequirementsStatus();
            }
        }

        public List<TradingStrategy> UserStrategies
        {
            get
            {
                // A new list is built on each read, so callers may change the result without
                // touching _strategies.
                List<TradingStrategy> userStrategies = new List<TradingStrategy>();
                foreach (TradingStrategy strategy in _strategies.ToList())
                {
                    // The strategies with ids "-1" and "1" are left out and all others are kept.
                    // For example, ids "-1", "1" and "7" yield only the strategy with id "7". The
                    // comparison is an exact string match, so an id like "01" is kept.
                    if (strategy.Id != "-1" && strategy.Id != "1")
                    {
                        userStrategies.Add(strategy);
                    }
                }
                return userStrategies;
            }
        }

        public TradingStrategy HollyLongStrategy { get; set; }
        public TradingStrategy HollyShortStrategy { get; set; }
        public TradingStrategy HollyReenterLongStrategy { get; set; }
        public TradingStrategy HollyReenterShortStrategy { get; set; }

        public BindingList<TradeExecution> Executions => _executions;

        public CyleNia.TIProData.Interfaces.IConnectionMaster ConnectionMaster { get; set; }

        public ToolStripMenuItem AddToToolsMenu(string name, Action callback)
        {
            return new ToolStripMenuItem();
        }

        public ToolStripMenuItem AddToRealToolsMenu(string name, Action callback)
        {
            return new ToolStripMenuItem();
        }

        public string Username
        {
            get
            {
                string username = "";
                // If there is no connection master or no login manager, the getter returns an
                // empty string rather than failing on a null reference.
                if (ConnectionMaster != null && ConnectionMaster.LoginManager != null)
                {
                    username = ConnectionMaster.LoginManager.Username;
                }
                return username;
            }
        }

        public bool HollyAIInstantiated
        {
            get { return _hollyAIInstantiated; }
            set { _hollyAIInstantiated = value; }
        }

        /// <summary>
        /// Exposed read-only, so only this class can mark the historical bar data as complete.
        /// </summary>
        public bool IsHistoricalBarDataComplete => _isHistoricalBarDataComplete;

        public MoneyMachineLaunchForm MoneyMachineLaunchForm
        {
            get { return _moneyMachineLaunchForm; }
            set { _moneyMachineLaunchForm = value; }
        }

        /// <summary>
        /// Returns the grid list itself, so adding to or removing from it changes what this form
        /// tracks.
        /// </summary>
        public List<DataGridView> DataGrids => _dataGrids;

        private static BufferedDebugLogger RobotPerfLog => _robotPerfLogger.Value;
    }
}
