using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using WeifenLuo.WinFormsUI.Docking;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// Symbol linking, and the hooks and shared trading state through which the Robot (010)
    /// serves the windows of other parts: the Robot sets the delegates when it starts, the
    /// charts, grids and extensions call them (a null hook means the Robot is not there), and
    /// the Robot publishes its orders, executions and positions here for the charts to draw.
    /// The *Version counters go up when a list changes, so that readers notice a new list.
    /// </summary>
    public static partial class GuiEnvironment
    {
        #region Symbol linking

        /// <summary>
        /// Raised for every symbol sent with sendSymbolToExternalConnector that may go on to the
        /// external connectors (symbol, exchange, sendTo).
        /// </summary>
        public static event Action<string, string, string> SymbolSentToExternalConnector;

        /// <summary>
        /// Sends a symbol from one window to the others: every open IAcceptSymbolLinking window
        /// whose linking is on and whose channel is windowId follows it (the dock window channel
        /// only within the dock window dockWindowId); IFollowEverySymbolLink windows follow every
        /// channel. The sender itself is skipped. Unless fromExternalLinking, the symbol then goes
        /// to the external connectors.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <param name="exchange">Its exchange, "" when unknown.</param>
        /// <param name="sendTo">The external connector to use, "" for all.</param>
        /// <param name="sender">The sending window, which does not follow its own symbol.</param>
        /// <param name="rowData">The row the symbol was picked from, or null.</param>
        /// <param name="fromExternalLinking">The symbol came from an external connector.</param>
        /// <param name="sourceWindow">The name of the sending window, handed to ChangeSymbol.</param>
        /// <param name="internalOnly">Only the program's own windows follow.</param>
        /// <param name="windowId">The link channel, the default channel when null or empty.</param>
        /// <param name="dockWindowId">The dock window of the sender (GetDockWindowID).</param>
        public static void sendSymbolToExternalConnector(string symbol, string exchange = "", string sendTo = "", object sender = null, RowData rowData = null, bool fromExternalLinking = false, string sourceWindow = "", bool internalOnly = false, string windowId = null, string dockWindowId = null)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return;
            }
            string channel = string.IsNullOrEmpty(windowId) ? SymbolLinkChannels.DefaultLinkChannel : windowId;
            foreach (Form form in OpenForms())
            {
                IAcceptSymbolLinking receiver = form as IAcceptSymbolLinking;
                if (receiver == null || form.IsDisposed || ReferenceEquals(form, sender) || !receiver.LinkEnabled)
                {
                    continue;
                }
                bool follows = form is IFollowEverySymbolLink || receiver.LinkChannel == channel;
                if (follows && channel == SymbolLinkChannels.DockWindowChannel && !(form is IFollowEverySymbolLink))
                {
                    follows = !string.IsNullOrEmpty(dockWindowId) && GetDockWindowID(form) == dockWindowId;
                }
                if (follows)
                {
                    receiver.ChangeSymbol(symbol, rowData, sourceWindow);
                }
            }
            if (!fromExternalLinking && !internalOnly)
            {
                SymbolSentToExternalConnector?.Invoke(symbol, exchange ?? "", sendTo ?? "");
            }
        }

        /// <summary>
        /// The id of the dock window that holds form (a window in a WindowDocumentDock tab, or a
        /// tab itself); null when the form is not docked.
        /// </summary>
        public static string GetDockWindowID(Control form)
        {
            DockContent content = form as DockContent ?? (form == null ? null : ((form as Form)?.ParentForm ?? form.FindForm()?.ParentForm) as DockContent);
            if (content == null || content.IsDisposed || content.DockPanel == null)
            {
                return null;
            }
            Form host = content.DockPanel.FindForm();
            MainDockForm dock = host as MainDockForm;
            return dock != null ? dock.DockID : host == null ? null : host.Name;
        }

        /// <summary>
        /// Records that a symbol was sent from a window of the given kind ("AI", "SS" ...).
        /// </summary>
        public static void RecordExternalLinkingUseCase(RowData rowData, string windowKind, ISendManager sendManager)
        {
            RecordExternalLinkingUseCase(rowData == null ? "" : rowData.GetSymbol(""), windowKind, sendManager);
        }

        public static void RecordExternalLinkingUseCase(string symbol, string windowKind, ISendManager sendManager)
        {
            RecordUseCase("ExternalLinking." + windowKind + "." + symbol, sendManager);
        }

        #endregion

        #region Row data extensions

        /// <summary>
        /// The add-ons that see the rows of the top list and alert windows (loaded by the main
        /// program from the extensions).
        /// </summary>
        public static readonly List<IRowDataExtension> RowDataExtensions = new List<IRowDataExtension>();

        #endregion

        #region Robot hooks

        /// <summary>
        /// Calls of ChartManualTradeInitiated.
        /// </summary>
        public delegate void ChartManualTradeHandler(string symbol, bool isBuy, double price, double quoteQuantity, string orderType, string accountName, string quoteType, double lastPrice, string tif, string ocaGroup = null, TradeOrderSource? source = null, bool? autoSend = null, Action OnCanceledExecuteTradeImmediately = null);

        /// <summary>
        /// Adds the Robot's strategy items for a symbol to a context menu (menu, symbol, source
        /// window kind, row).
        /// </summary>
        public static Action<ContextMenuStrip, string, string, RowData> RobotStrategyMenuCode;

        /// <summary>
        /// Adds the chart strategy edit items to a menu (menu, isLong, clearMenuItems).
        /// </summary>
        public static Action<ContextMenuStrip, bool, bool> RobotStrategyEditMenu;

        /// <summary>
        /// A chart asks for a trade (symbol, orderPrice, lastPrice, isBuy, quoteType,
        /// accountName, quoteQuantity).
        /// </summary>
        public static Action<string, double, double, bool, string, string, double?> ChartTradeInitiated;

        /// <summary>
        /// A chart sends an order the user placed on it.
        /// </summary>
        public static ChartManualTradeHandler ChartManualTradeInitiated;

        /// <summary>
        /// A chart sends an order with its bracket.
        /// </summary>
        public static Action<ChartBracketOrderEntryModel> ChartBracketOrderTradeInitiated;

        /// <summary>
        /// A chart adds a bracket to an order (orderId, targetPrice, stopLossPrice, ocaGroup).
        /// </summary>
        public static Action<string, double?, double?, string> ChartAddBracketToTrade;

        /// <summary>
        /// An order's line on a chart was dragged (the order's row, the new price, the last price)
        /// or clicked (the new price is NaN: cancel the order).
        /// </summary>
        public static Action<RowData, double, double> OrderChartMoved;

        public static Action ChartOpenStrategyTab;
        public static Action ChartOpenRobotInstance;

        /// <summary>
        /// Opens the default chart strategy of one side (isBuy) for editing.
        /// </summary>
        public static Action<bool> ChartEditDefaultStrategy;

        /// <summary>
        /// Raised when something in TradeRequirements changed.
        /// </summary>
        public static Action ChartTradeRequirementsUpdated;

        public static readonly ChartTradeRequirements TradeRequirements = new ChartTradeRequirements();

        /// <summary>
        /// The accounts a chart may trade in.
        /// </summary>
        public static readonly List<ChartTradeAccount> ChartTradeAccounts = new List<ChartTradeAccount>();

        public static Func<bool> BrokeragePlusV2Running;
        public static Func<bool?> BrokeragePlusV2TicketShowing;
        public static Func<Rectangle> BrokeragePlusV2TicketTab;
        public static Action ShowBrokeragePlusV2;
        public static Action ShowMoneyMachineSettings;

        /// <summary>
        /// Starts a Money Machine on the symbols of a race window.
        /// </summary>
        public static Action<RealTimeStockRace.IMoneyMachineRace> LaunchMoneyMachineFromRace;

        /// <summary>
        /// Toggles the Money Machine strip of a window.
        /// </summary>
        public static Action<Form> ToggleMoneyMachineStrip;

        /// <summary>
        /// The OddsMaker's launches into Brokerage Plus: listing the simulated-trading and the
        /// Money Machine accounts (the answer comes to the callback), starting a strategy there,
        /// and saving the Money Machine defaults (the answer is a message for the user, null when
        /// saved). Null where the build offers no such launch.
        /// </summary>
        public static Action<Action<OddsMakerV2.OmSimAccounts>> ListSimAccounts;
        public static Action<OddsMakerV2.OmSimLaunch> StartSimStrategy;
        public static Action<Action<OddsMakerV2.OmMmAccounts>> ListMoneyMachineAccounts;
        public static Action<OddsMakerV2.OmMmLaunch> StartMoneyMachineStrategy;
        public static Func<OddsMakerV2.OmMmDefaults, string> SaveMoneyMachineDefaults;

        /// <summary>
        /// Whether a window shows its Money Machine strip; writing and reading the strip's
        /// settings in the window's layout node.
        /// </summary>
        public static Func<Form, bool> HasMoneyMachineStrip;
        public static Action<Form, System.Xml.XmlNode> SaveMoneyMachineStrip;
        public static Action<Form, System.Xml.XmlNode> RestoreMoneyMachineStrip;

        /// <summary>
        /// Performs a Money Machine action from a chart (symbol, account, action) and returns
        /// a message for the user, null when there is none.
        /// </summary>
        public static Func<string, string, string, string> MoneyMachineChartAction;

        #endregion

        #region Shared trading state

        /// <summary>
        /// The current quotes of the symbols the windows follow.
        /// </summary>
        public static QuoteFeedManager QuoteFeedManager { get; set; } = new QuoteFeedManager();

        public static List<RowData> CurrentOrders = new List<RowData>();
        public static int CurrentOrdersVersion;

        public static List<RowData> CurrentExecutions = new List<RowData>();
        public static int CurrentExecutionsVersion;

        public static List<RowData> CurrentPositions = new List<RowData>();

        public static List<RowData> CurrentAiTrades = new List<RowData>();

        /// <summary>
        /// Names to show in place of account names (broker name to shown name).
        /// </summary>
        public static Dictionary<string, string> AccountNameOverrides = new Dictionary<string, string>();
        public static int AccountNameOverridesVersion;

        /// <summary>
        /// The accounts whose trades charts do not show.
        /// </summary>
        public static List<string> ChartHiddenAccounts = new List<string>();
        public static int ChartHiddenAccountsVersion;

        public static List<MoneyMachineChartTarget> MoneyMachineChartTargets = new List<MoneyMachineChartTarget>();
        public static int MoneyMachineChartTargetsVersion;

        /// <summary>
        /// Click handlers of the pages in the positions and profit/loss browser controls.
        /// </summary>
        public static readonly List<WebBodyClickAction> PositionsWebBodyMouseClickActions = new List<WebBodyClickAction>();
        public static readonly List<WebBodyClickAction> ProfitLossWebBodyMouseClickActions = new List<WebBodyClickAction>();

        public static void DeletePositionsWebBodyClickAction(IntPtr handle)
        {
            PositionsWebBodyMouseClickActions.RemoveAll(action => action.Handle == handle);
        }

        public static void DeleteProfitLossWebBodyClickAction(IntPtr handle)
        {
            ProfitLossWebBodyMouseClickActions.RemoveAll(action => action.Handle == handle);
        }

        #endregion
    }
}
