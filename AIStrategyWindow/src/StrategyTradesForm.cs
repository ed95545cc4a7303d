/*
 * Shows live and historical AI strategy trades in a grid, fed by a central AI data manager. The
 * constructor builds the controls, binds the grid to a row list and asks the "main" data source
 * for the list of segments. When segments arrive, the form hooks each chosen segment's data source
 * and stores its parsed strategies under codes that join list position and segment name. CSV
 * updates are matched to those strategies by the same code, and then the filters, profit summary
 * and scroll position are reapplied on the UI thread. A refresh from the server clears everything
 * and runs the segment request again, and also the history request when history mode is on.
 */
using Informacija;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using FontStyle = System.Drawing.FontStyle;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using CyleNia.XML;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.TIProData;
using System.IO.Compression;
using LumenWorks.Framework.IO.Csv;
using CyleNia.TIProGUI.AI;
using System.Collections.Concurrent;
using System.Reflection.Emit;
using System.Threading;
using static CyleNia.XML.XmlHelper;
using static CyleNia.TIProGUI.DataCell;
using CyleNia.ServerConnection;
using CyleNia.TIProData.Interfaces;



namespace AIStrategyWindow
{
    public partial class StrategyTradesForm : Form, IAccountStatusChanged, ICultureListener,
        ISnapToGrid, ISaveLayout, IFont, IRowSelect, CyleNia.TIProGUI.Surfer.Surfable,
        IContextMenuStrip, IHaveGrids, ISymbolLinkingChannel
    {
        BindingList<StrategyTrade> _strategyTrades = new BindingList<StrategyTrade>();
        List<XmlNode> _phrases;
        List<XmlNode> _sharedPhrases;
        ColumnInfo _sortByColumn;
        bool _localSortEnabled;
        string _importSortBy;
        bool _showingToolStrip;
        bool _showingAllTrades;
        CustomCheckedListBox _strategiesCheckedListBox = new CustomCheckedListBox();
        CustomCheckedListBox _filtersCheckedListBox = new CustomCheckedListBox();
        List<StrategyTrade> _filteredAllStrategyTradeList = new List<StrategyTrade>();
        List<StrategyTrade> _tradesFromSelectedStrategy = new List<StrategyTrade>();
        List<StrategyTrade> _filteredUserStrategyTrades = new List<StrategyTrade>();
        List<string> _selectedStrategyNamesList = new List<string>();
        List<string> _selectedFilterNamesList = new List<string>();
        List<AIStrategy> _totalAIStrategies = new List<AIStrategy>();
        /// <summary>
        /// The grid's DataSource (set in the constructor), so rows added to or removed from this
        /// list appear in dataGridView1.
        /// </summary>
        BindingList<RowData> _rowDatas = new BindingList<RowData>();
        Dictionary<StrategyTrade, RowData> _tradeToRowData = new Dictionary<StrategyTrade, RowData>();
        Dictionary<ColumnInfo, DataGridViewColumn> _dataGridViewColumns = new Dictionary<ColumnInfo, DataGridViewColumn>();
        Dictionary<ColumnInfo, DataGridViewColumn> _dataGridViewColumnsNames = new Dictionary<ColumnInfo, DataGridViewColumn>();
        Dictionary<string, DataGridViewColumn> _gwtColumnDictionary = new Dictionary<string, DataGridViewColumn>();
        /// <summary>
        /// Built when the field is initialized, from StrategyTrade's properties and this form's
        /// FORM_TYPE; this works because FORM_TYPE is a constant.
        /// </summary>
        List<ColumnInfo> _columns = RowDataHelper.GetColumnInfoFromClass(typeof(StrategyTrade), StrategyTradesForm.FORM_TYPE);
        List<RowData> _selectedRowList = new List<RowData>();
        Dictionary<RowData, List<int>> _selectedRowCellDictionary = new Dictionary<RowData, List<int>>();
        /// <summary>
        /// Looked up with an empty name; used to request symbol details for incoming trades and
        /// handed to the history form.
        /// </summary>
        IConnectionMaster _connectionMaster = GuiEnvironment.FindConnectionMaster("");
        LayoutManager _layoutManager = LayoutManager.Instance();
        SortType _sortType = SortType.DescendingOrder;
        string _selectedfilterTitle = "";
        private const string FORM_TYPE = "STRATEGY_TRADES_FORM"; // for col visibility etc
        private const string _defaultFileName = "DEFAULT_STRATEGY_TRADES.WTI";
        string _selectedStrategyTitle = "";
        LinkLabel.Link _link = new LinkLabel.Link();
        List<StrategyTrade> _displayedResults = new List<StrategyTrade>();
        /// <summary>
        /// Culture-specific marketing text, or "***" when the config has none; the constructor
        /// copies it into lblMessage.
        /// </summary>
        string message = XmlHelper.PropertyForCulture(XmlHelper.Node(GuiEnvironment.XmlConfig, "MARKETING_MESSAGE"), "TEXT", "***");
        HistoryMode _selectedHistoryMode = HistoryMode.None;
        ColumnListState _columnListState = new ColumnListState();
        List<RowData> _selectedRowsList = new List<RowData>();
        private const float FLOW_LAYOUT_HEIGHT_OFFSET = 13;
        private const int CHECKBOX_WIDTH_ADJUSTMENT = 40;
        private const int CHECKBOX_HEIGHT_ADJUSTMENT = 6;
        private const string PROFITABLE = "Profitable Trades";
        private const string NON_PROFITABLE = "Losing Trades";
        private const string LONGS = "All Long Strategies";
        private const string SHORTS = "All Short Strategies";
        private const string OPENS = "Open Positions";
        private const string CLOSES = "Closed Positions";
        private const string ANY_PROFITABLE = "Any Profitable Trades";
        private const string ANY_NON_PROFITABLE = "Any Losing Trades";
        private bool _pinned = false;
        private string _historyRangeString = "";
        public Actions _actions;
        bool _surfingPermitted = true;
        string _cboLiveFiltersSelection = "None";
        System.Windows.Forms.Timer _refreshTimer;
        makeSendToContextMenu _sendToContextMenu;
        /// <summary>
        /// Holds every segment data source this window has subscribed to. ClearAiConnections walks
        /// it to unsubscribe and detach handlers, so a source that is hooked but missing from this
        /// map is never unhooked there.
        /// </summary>
        Dictionary<AiSegment, IAiData> _aiSegmentData = new Dictionary<AiSegment, IAiData>();
        StrategyTrade _lastStrategyTrade;
        StrategyTrade _currentlyDisplayedStrategyTrade;
        AIHistoryForm _historyForm;
        List<ColumnInfo> _savedVisibiltyColumns = new List<ColumnInfo>();
        bool hasThisFormShownYet = false;
        XmlNode _descriptionNode;
        public AIStrategy Strategy { get; set; }
        bool _dockPanelMode = true;
        bool _createFromAIStrategy;
        bool _currentlyDuplicating;
        private const int SPACING = 10;
        DateTime _oldestTradeDate;
        List<DataGridView> _dataGrids = new List<DataGridView>();
        string _linkChannel = SymbolLinkChannels.DefaultLinkChannel;
        public List<DataGridView> DataGrids => _dataGrids;
        Dictionary<string, int> _realTimeVisibleColumns = new Dictionary<string, int>();
        List<string> _historyModeVisibleColumns = new List<string>()
        {
            "EntryTime",
            "IsLong",
            "Symbol",
            "Shares",
            "EntryPrice",
            "LastPrice",
            "ChangeFromEntry",
            "ChangeFromTheClose",
            "ChangeFromTheClosePercent",
            "FullRiskProfit",
            "FullRiskProfitPercent"
        };
        public Action<Form> PreSaveLayoutCode { get; set; }
        public Action<Form, XmlNode> SaveLayoutCode { get; set; }
        public XmlNode RestoredLayout { get; set; }
        /// <summary>
        /// Keys have the form "&lt;position&gt;-&lt;segment&gt;", such as "0-main". AddStrategy
        /// fills it and GetStrategyTrade reads it. The segments handler does not clear it, so an
        /// old code stays until a new strategy with the same code replaces it.
        /// </summary>
        Dictionary<string, AIStrategy> _strategyCodes = new Dictionary<string, AIStrategy>();
        /// <summary>
        /// Flat list of strategies from every hooked segment; it is emptied each time a new segment
        /// list arrives.
        /// </summary>
        List<AIStrategy> _strategies = new List<AIStrategy>();
        private CyleNia.TIProData.AiDataManager _aiDataManager;
        private CyleNia.TIProData.IAiData _aiDataMain;
        private bool _showBestRiskProfit;
        /// <summary>
        /// "all" accepts every segment. Any other value limits subscriptions and updates to the
        /// segment with that exact code.
        /// </summary>
        private string _segmentCode = "all";
        private string _segmentName = "All";
        private List<AiSegment> _segments = new List<AiSegment>();
        /// <summary>
        /// Set by the update handler. In "all" mode it needs the main, aws1 and test flags below.
        /// In single-segment mode one update from that segment is enough.
        /// </summary>
        private bool _receivedAllRequiredSegmentTrades;
        LongTermStrategyTradesControl _longTermStrategyTradesControl;
        private SymbolPlusLayoutType _symbolPlusLayout;
        private bool _showSymbolPlus;
        /// <summary>
        /// Together with the next two flags, records which of the segments "main", "aws1" and
        /// "test" has sent an update since the flags were last reset.
        /// </summary>
        private bool _receivedFirstSegment;
        private bool _receivedSecondSegment;
        private bool _receivedThirdSegment;
        private int _historyUpdateInterval = 3000;
        private int _historyElapsedTime = 0;
        private bool _hoveringOnHeader;
        private List<Action<CyleNia.TIProGUI.Surfer.Surfable>> _dataRefreshCallbacks = new List<Action<CyleNia.TIProGUI.Surfer.Surfable>>();
        public ContextMenuStrip MyContextMenuStrip => dataGridView1.ContextMenuStrip;
        private string _tradeDateFormat = "yyyy-MM-dd";
        private StrategyTrade _currentStrategyTrade;
        private string _toDateString;
        private string _fromDateString;
        private Dictionary<string, byte[]> _historicalAiRequest;
        private TalkWithServer.CancelToken _historicalAiRequestCancelToken;
        private List<StrategyTrade> _historicalAiTrades = new List<StrategyTrade>();
        private bool _historicalMode = false;
        private Dictionary<string, byte[]> _oldestAiTradesDateRequest;
        private TalkWithServer.CancelToken _oldestAiTradesDateRequestCancelToken;
        private AiUtils.AiRiskMode _profitRiskMode;
        private bool _enableAggressiveTotalProfit;

        private CustomPanel pnlMarketing;
        private System.Windows.Forms.Label lblMessage;
        private LinkLabel linkLabel;
        private FormSnapper formSnapper1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem pinnedToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem saveAsDefaultToolStripMenuItem;
        private ToolStripMenuItem showStrategyToolStripMenuItem;
        private DoubleBufferTableLayoutPanel tableLayoutPanel1;
        private ToolStripMenuItem columnsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem actionsToolStripMenuItem;
        private ToolStripMenuItem duplicateToolStripMenuItem;
        private ToolStripMenuItem sendSymbolToToolStripMenuItem;
        private ToolStripMenuItem dummyToolStripMenuItem;
        private DataGridView dataGridView1;
        private ToolStripMenuItem historySInMToolStripMenuItem;
        private ToolStripMenuItem liveToolStripMenuItem;
        private ToolStripMenuItem yesterdayToolStripMenuItem;
        private ToolStripMenuItem timeFrameToolStripMenuItem;
        private ToolStripMenuItem todayToolStripMenuItem;
        private ToolStripMenuItem segmentsToolStripMenuItem;
        private DoubleBufferTableLayoutPanel tableLayoutPanel2;
        private FlowLayoutPanel flowLayoutPanel1;
        private ComboBox cboStrategies;
        private System.Windows.Forms.Label label1;
        private ComboBox cboFilters;
        private System.Windows.Forms.Label label2;
        private TableLayoutPanel tableLayoutPanelProfitHeader;
        private System.Windows.Forms.Label labelTotalProfit;
        private System.Windows.Forms.Label labelTotalProfitValue;
        private ToolStripMenuItem symbolLinkingToolStripMenuItem;
        private SplitContainer splitContainer1;
        private ToolStripMenuItem showLongTermTradesToolStripMenuItem;
        private ToolStripMenuItem lastWeekToolStripMenuItem;
        private ToolStripMenuItem last30DaysToolStripMenuItem;
        private ToolStripMenuItem last60DaysToolStripMenuItem;
        private ToolStripMenuItem symbolPlusToolStripMenuItem;
        private ToolStripMenuItem historySOutMToolStripMenuItem;
        private ToolStripMenuItem historyAllToolStripMenuItem;
        private ToolStripMenuItem historySOutMLiveToolStripMenuItem1;
        private ToolStripMenuItem historySOutMTodayToolStripMenuItem1;
        private ToolStripMenuItem historySOutMYesterdayToolStripMenuItem1;
        private ToolStripMenuItem historySOutMLastWeekToolStripMenuItem1;
        private ToolStripMenuItem historySOutMLast30DaysToolStripMenuItem1;
        private ToolStripMenuItem historySOutMLast60DaysToolStripMenuItem1;
        private ToolStripMenuItem historySOutMTimeFrameToolStripMenuItem1;
        private ToolStripMenuItem historyAllLiveToolStripMenuItem1;
        private ToolStripMenuItem historyAllTodayToolStripMenuItem1;
        private ToolStripMenuItem historyAllYesterdayToolStripMenuItem1;
        private ToolStripMenuItem historyAllLastWeekToolStripMenuItem1;
        private ToolStripMenuItem historyAllLast30DaysToolStripMenuItem1;
        private ToolStripMenuItem historyAllLast60DaysToolStripMenuItem1;
        private ToolStripMenuItem historyAllTimeFrameToolStripMenuItem1;

        /// <summary>
        /// Static, so every instance of this form shares one icon cache keyed by FORM_TYPE.
        /// </summary>
        public static readonly WindowIconCache WindowIconCache = new WindowIconCache(FORM_TYPE);

        /// <summary>
        /// A window of every segment's trades, as the tools menu opens it.
        /// </summary>
        public StrategyTradesForm()
            : this("")
        {
        }

        /// <summary>
        /// Builds the controls and binds the grid before any requests start, so replies that arrive
        /// later find the grid, combo boxes and long-term control already in place.
        /// </summary>
        public StrategyTradesForm(string segmentCode)
        {
            // An empty code keeps the default "all"; the parameterless constructor always passes
            // "".
            if (segmentCode != "")
            {
                _segmentCode = segmentCode;
            }

            GuiEnvironment.QuoteFeedManager.QuoteFeedDataReceived += QuoteFeedManager_QuoteFeedDataReceived;

            // Creates the designer controls; every later line that touches a control depends on
            // this call having run.
            InitializeComponent();

            // Exposed through DataGrids, so grid-level services reach this grid.
            _dataGrids.Add(this.dataGridView1);
            _actions = new Actions(this);
            lblMessage.Text = message;

            // Checking for blank text -- Marketing link is still visible
            // if there's link text, but there's no marketing link data.
            linkLabel.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(GuiEnvironment.XmlConfig, "MARKETING_MESSAGE_LEARN"), "TEXT", "***");
            _link = new LinkLabel.Link();
            // The link is still added below when the base link is empty; only its visibility
            // changes.
            _link.LinkData = GuiEnvironment.MarketingLink + GuiEnvironment.UserMarketingData + "product=ai";

            if (string.IsNullOrEmpty(GuiEnvironment.MarketingLink))
            {
                linkLabel.Visible = false;
            }

            linkLabel.Links.Add(_link);

            WindowIconCache.SetIcon(this, false);
            SetSnapToGrid(GuiEnvironment.SnapToGrid);

            // Form-specific phrases, plus the alert window's phrases as a shared set.
            _phrases = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.XmlConfig, "AI_STRATEGY_TRADE_WINDOW"), "PHRASES");
            _sharedPhrases = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.XmlConfig, "ALERT_WINDOW"), "PHRASES");

            // Collapses the first row of the outer layout to zero height when the window opens.
            tableLayoutPanel1.RowStyles[0].SizeType = SizeType.Absolute;
            tableLayoutPanel1.RowStyles[0].Height = 0;

            _strategiesCheckedListBox.Font = this.Font;
            _filtersCheckedListBox.Font = this.Font;

            InstallColumns();
            CultureChanged();

            if (GuiEnvironment.autosizeColumns)
            {
                dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            }

            dataGridView1.DoubleBuffered(true);
            dataGridView1.DataSource = _rowDatas;
            this.DoubleBuffered = true;
            SetAuthorizedStatus();
            _longTermStrategyTradesControl = new LongTermStrategyTradesControl();
            _longTermStrategyTradesControl.Dock = DockStyle.Fill;
            _longTermStrategyTradesControl.GridPanelCollapsed = true;
            splitContainer1.Panel2.Controls.Add(_longTermStrategyTradesControl);

            selectTheFont();
            // Clamps the width to the working area of the screen the form is on, minus SPACING.
            // For example, a 2000-pixel form on a 1920-pixel work area becomes 1910 pixels wide.
            Rectangle rectangle = Screen.GetWorkingArea(this.Bounds);
            if (this.Width > rectangle.Width)
            {
                this.Width = rectangle.Width - StrategyTradesForm.SPACING;
            }

            UpdateWindowTitle();

            // Both combo boxes start on their first entry, and a drop-down height of 1 keeps their
            // own list from showing any items.
            cboStrategies.SelectedIndex = 0;
            cboStrategies.DropDownHeight = 1;
            cboFilters.SelectedIndex = 0;
            cboFilters.DropDownHeight = 1;

            // Turns on the segment-arrival tracking in the update handler. While this is false,
            // that handler resets the arrival flags on every update instead.
            _showBestRiskProfit = true;

            // Each of the remaining steps starts something that runs later: the refresh timer, the
            // surf notification, the oldest-trade-date request, the history window, the segment
            // request, the long-term update subscription and the Symbol Plus menu setup.
            StartRefreshTimer();
            CyleNia.TIProGUI.Surfer.SurfManager.Instance().DataRefreshed(this);
            RequestOldestAiTradesDate();
            _historyForm = new AIHistoryForm(_connectionMaster, this);
            RetrieveAiSegments();
            _longTermStrategyTradesControl.SubscribeAiLtUpdates();
            addSymbolPlusOptions();
            setSymbolPlusCurrentOption();
            updateSymbolPlusMenuItem();
        }

        /// <summary>
        /// Removing the handler before adding it keeps repeated calls from RefreshAiData from
        /// attaching it twice to the "main" source.
        /// </summary>
        private void RetrieveAiSegments()
	    {
		    _aiDataManager = AiDataManager.Instance();
		    _aiDataMain = _aiDataManager.GetAiData("main");
		    _aiDataMain.AiSegmentsReceived -= AiData_AiSegmentsReceived;
		    _aiDataMain.AiSegmentsReceived += AiData_AiSegmentsReceived;
		    _aiDataMain.RequestSegments();
	    }

	    /// <summary>
	    /// Replaces all current subscriptions with new ones for the segments this window accepts.
	    /// For example, with _segmentCode "aws1" and segments main and aws1, only aws1 is hooked.
	    /// </summary>
	    private void AiData_AiSegmentsReceived(List<AiSegment> segments)
	    {
            // Unsubscribes the previous sources before their map entries are dropped; clearing the
            // map first would lose the references needed to detach them.
            ClearAiConnections();
            _aiSegmentData.Clear();
            _strategies.Clear();
		    foreach (AiSegment segment in segments)
		    {
                if (_segmentCode == "all" || segment.Code == _segmentCode)
                {
                    // Every handler is removed before it is added, so a data source returned again
                    // for the same code ends up with exactly one copy of each handler.
                    IAiData aiData = _aiDataManager.GetAiData(segment.Code);
                    aiData.AiStrategiesReceived -= _aiData_AiStrategiesReceived;
                    aiData.AiStrategiesReceived += _aiData_AiStrategiesReceived;
                    aiData.RequestStrategies(segment.Code);
                    aiData.AiUpdateReceived -= _aiData_AiUpdateReceived;
                    aiData.AiUpdateReceived += _aiData_AiUpdateReceived;
                    aiData.AiRefreshReceived -= _aiData_AiRefreshReceived; 
                    aiData.AiRefreshReceived += _aiData_AiRefreshReceived;
                    aiData.AiUpdateIfHistoric -= _aiData_AiUpdateIfHistorical;
                    aiData.AiUpdateIfHistoric += _aiData_AiUpdateIfHistorical;

                    aiData.SubscribeToUpdates(segment.Code);
                    // Dictionary.Add throws on a key that is already present; the map was emptied
                    // above, so only a segment that appears twice in one list could trigger it.
                    _aiSegmentData.Add(segment, aiData);
                }
            }
            // The menu is built from the full segment list, including segments that this window
            // filtered out above.
            _segments = segments;
            BuildSegmentMenu();
        }

        private void _aiData_AiRefreshReceived()
        {
            GuiEnvironment.LogMessage("[StrategyTradesForm AiRefreshReceived] Calling RefreshAiData after receiving refresh code from the server. Title=" + this.Text);
            RefreshAiData();
        }

        /// <summary>
        /// Drops the shown data and runs the whole segment and strategy handshake again. In history
        /// mode it also requests historical trades again, using the saved date strings. Exceptions
        /// are logged, not rethrown.
        /// </summary>
        private void RefreshAiData()
        {
            try
            {
                ClearAllData();
                RetrieveAiSegments();
                if (HistoryModeSelected)
                {
                    RequestHistoricalAiTrades(_fromDateString, _toDateString);
                }
            }
            catch (Exception e)
            {
                GuiEnvironment.LogMessage("[StrategyTradesForm RefreshAiData] Got exception in window " + this.Text + ": " + e.Message + ", st=" + e.StackTrace);
            }
        }

        /// <summary>
        /// For each hooked source, stops its updates and detaches the handlers this form attached.
        /// When the map is empty, nothing is done.
        /// </summary>
        private void ClearAiConnections()
        {
            if (_aiSegmentData.Keys.Count > 0)
            {
                foreach (AiSegment segment in _aiSegmentData.Keys)
                {
                    var aiData = _aiSegmentData[segment];
                    aiData.UnsubscribeToUpdates();
                    aiData.AiSegmentsReceived -= AiData_AiSegmentsReceived;
                    aiData.AiStrategiesReceived -= _aiData_AiStrategiesReceived;
                    aiData.AiUpdateReceived -= _aiData_AiUpdateReceived;
                    aiData.AiRefreshReceived -= _aiData_AiRefreshReceived;
                    aiData.AiUpdateIfHistoric -= _aiData_AiUpdateIfHistorical;
                }
                _aiSegmentData.Clear();
            }
        }

        /// <summary>
        /// Server notices of a historical change only matter while history mode is selected; in
        /// live mode they are ignored.
        /// </summary>
        private void _aiData_AiUpdateIfHistorical()
        {
            if (HistoryModeSelected)
                RefreshAiData();
        }

        /// <summary>
        /// Parses one CSV batch of live trade updates, refreshes the matching strategy trades, and
        /// then reapplies filters and totals on the UI thread.
        /// </summary>
        private void _aiData_AiUpdateReceived(IAiData sender, string csv, int epoch, string segment, string windowId)
        {

            // An empty segment is accepted by every window. For example, an "aws1" window returns
            // early on an update from "main", and an "all" window accepts it.
            if (!(segment == "" || segment == _segmentCode || _segmentCode == "all"))
            {
                return;
            }
            // Live updates are dropped while history mode is shown, so live trades do not mix into
            // historical results.
            if (HistoryModeSelected)
            {
                return;
            }
            // The true argument reads the first line as headers, so fields can be fetched by name,
            // such as "ID2". ReplaceByEmpty turns short rows into empty strings instead of errors.
            CsvReader csvReader = new CsvReader(new StringReader(csv), true);
            csvReader.MissingFieldAction = MissingFieldAction.ReplaceByEmpty;
            List<RowData> rowDatas = new List<RowData>();
            while (csvReader.ReadNextRecord())
            {
                var strategyTrade = GetStrategyTrade(csvReader["ID2"], csvReader, segment);
                if (strategyTrade != null)
                {
                    var row = strategyTrade.ToRowData();
                    rowDatas.Add(row);

                    // Symbol details are requested for each trade that matches, before its
                    // strategy copies in the new row values.
                    _connectionMaster.SymbolDetailsCacheManager.Request(strategyTrade.Symbol);
                    var strategy = strategyTrade.Strategy;
                    if (strategy != null)
                    {
                        strategy.RefreshStrategyTrade(strategyTrade, AiUtils.GetRowData(csvReader), csvReader);
                    }
                }
            }
            if (_showBestRiskProfit)
            {
                // In "all" mode the total counts as complete only after main, aws1 and test have
                // each sent an update. For example, if main and aws1 have arrived but test has
                // not, the result stays false.
                if (_segmentCode == "all")
                {
                    if (segment == "main")
                        _receivedFirstSegment = true;
                    else if (segment == "aws1")
                        _receivedSecondSegment = true;
                    else if (segment == "test")
                        _receivedThirdSegment = true;

                    _receivedAllRequiredSegmentTrades = _receivedFirstSegment && _receivedSecondSegment && _receivedThirdSegment;
                }
                else if (segment == _segmentCode)
                {
                    _receivedAllRequiredSegmentTrades = true;
                }
            }
            else
            {
                _receivedFirstSegment = false;
                _receivedSecondSegment = false;
                _receivedThirdSegment = false;
                _receivedAllRequiredSegmentTrades = false;
            }

            // The grid is read and rebuilt on the UI thread. The scroll offset is captured before
            // the filters rebuild the rows, so checkPositions can restore it afterwards.
            // Exceptions inside this block are caught and not shown.
            this.BeginInvokeIfRequired(new MethodInvoker(() =>
            {
                try
                {
                    int verticalOffset = dataGridView1.FirstDisplayedScrollingRowIndex;
                    ProcessCheckedFilters();
                    processCheckedStrategies();
                    SetProfitSummaryValues();
                    checkPositions(verticalOffset);
                }
                catch (Exception e)
                {
                    string stackTrace = e.StackTrace;
                }
            }));

            // Runs on the handler's own thread, outside the UI-thread block above.
            RefreshRows();
        }

        // we want to find the strategytrade for the csv data
        private StrategyTrade GetStrategyTrade(string tradeId, CsvReader csvReader, string segment)
        {
            var localStrategyId = AiUtils.GetStrategyId(tradeId);
            if (localStrategyId != null)
            {
                try {
                // Builds the same key the strategies handler assigns. For example, local id "3"
                // from segment "main" becomes "3-main", so the lookup succeeds only when the
                // parsed id equals the strategy's position in that segment's strategy response.
                string fullStrategyId = localStrategyId + "-" + segment;
                    if (_strategyCodes.ContainsKey(fullStrategyId))
                    {
                        var strategy = _strategyCodes[fullStrategyId];
                        var retval = strategy.StrategyTrades
                            .Where(x => x.ID == tradeId);
                        // Reuses the trade already held by the strategy when one has the same ID;
                        // otherwise a new trade is built from the current CSV record.
                        if (retval.Count() > 0)
                        {
                            return retval.First();
                        }
                        else
                        {
                            return AiUtils.CreateStrategyTrade(csvReader, strategy);
                        }
                    }
                    else
                    {
                        // the strategy is not loaded, maybe it's a new segment
                        GuiEnvironment.LogMessage("[GetStrategyTrade] Can't find strategy from id " + localStrategyId + ", strategy count=" + _strategies.Count);
                    }
                }
                catch (Exception e)
                {
                    var stack = e.StackTrace;
                }
            }
            return null;
        }

        /// <summary>
        /// Parses the strategy XML for one segment and stores each strategy under its
        /// position-based code. For example, three strategies from "main" become "0-main", "1-main"
        /// and "2-main". The strategy combo box is then reloaded.
        /// </summary>
        private void _aiData_AiStrategiesReceived(IAiData sender, string xml, string segment, string windowId)
        {
            var strategies = AiUtils.GetStrategiesFromResponse(xml, segment, _segments);
            int localCode = 0;
            foreach (AIStrategy aiStrategy in strategies)
            {
                // deal with the fact that multiple segments of strategies
                // return the same code
                string code = localCode + "-" + segment;
                AddStrategy(aiStrategy, code);
                localCode++;
            }
            loadStrategyComboBox();

        }

        /// <summary>
        /// The indexer replaces any strategy already stored under the same code, while the list
        /// always appends. A repeated response for the same segment therefore adds extra list
        /// entries until the next segment list clears the list.
        /// </summary>
        private void AddStrategy(AIStrategy strategy, string strategyCode)
        {

            _strategyCodes[strategyCode] = strategy;
		    _strategies.Add(strategy);
            
        }
    }
}
