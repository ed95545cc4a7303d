/*
 * Shows AI trading strategies in a data-bound grid, one row per strategy, and keeps the rows live
 * from server messages. On construction it asks the main AI data source for segments; for each
 * segment matching the grid's segment code (or every segment under "all") it requests strategy XML
 * and subscribes to CSV updates, and each XML reply replaces that segment's strategies and rows.
 * CSV updates are matched to strategy trades and merged, while a one-second timer copies every
 * strategy's current state into its row, repaints real-time columns and re-sorts. Row visibility
 * is kept on each RowData and mirrored onto grid rows, and the context menu opens trade lists,
 * switches segment or link channel, and drives the parent form, which must sit three controls
 * above the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AI;
using CyleNia.MiscSupport;
using System.Xml;
using System.IO;
using CyleNia.TIProData;
using LumenWorks.Framework.IO.Csv;
using CyleNia.XML;
using CyleNia.TIProData.Interfaces;
using System.Drawing.Drawing2D;
using CyleNia.TIProData.Configuration;

namespace AIStrategyWindow {
    /// <summary>
    /// Raised through GridDataUpdated after each processed CSV update, with the grid that processed
    /// it.
    /// </summary>
    public delegate void GridDataUpdatedHandler(AIStrategyGrid grid);
    /// <summary>
    /// Raised through StrategiesLoaded when every segment requested in the last segment reply has
    /// delivered its strategy XML.
    /// </summary>
    public delegate void StrategiesLoadedHandler(AIStrategyGrid sender);
    /**
     * This class builds a UserControl that essentially is datagridview customized to perform all logic
     * required by the StrategyGrid.
     * 
     * It also is responsible for the right click context menu and its actions.
     */
    public partial class AIStrategyGrid : UserControl {
        public event GridDataUpdatedHandler GridDataUpdated;
        public event StrategiesLoadedHandler StrategiesLoaded;

        /// <summary>
        /// Display name of the selected segment; BuildSegmentMenu and MenuItem_Click overwrite it
        /// from the segment list, so a value set here lasts only until then.
        /// </summary>
        public string SegmentName{
            get {
                return _segmentName;
            }
            set {
                _segmentName = value;
            }
        }
        /// <summary>
        /// Selects which segments are loaded: one segment's code, or "all" for every segment. A
        /// change takes effect on the next segment reply or reload, since subscriptions are built
        /// in _aiManager_AiSegmentsReceived.
        /// </summary>
        public string SegmentCode{
            get {
                return _segmentCode;
            }
            set {
                _segmentCode = value;
            }
        }

        /// <summary>
        /// Exposes the grid's own context menu so a host can read or extend it.
        /// </summary>
        public ContextMenuStrip contextMenuStrip{
            get{
                return dataGridView1.ContextMenuStrip;
            }
        }

        /// <summary>
        /// Strategy of the row last pressed with the mouse; the View Trades for This Strategy item
        /// acts on it.
        /// </summary>
        private AIStrategy _lastStrategy;
        /// <summary>
        /// Every loaded strategy in load order, across segments in "all" mode; GetStrategyTrade
        /// relies on that order to resolve strategy ids. _aiStrats is added to and removed from
        /// alongside it and is what getAIStrategies hands out.
        /// </summary>
        private List<AIStrategy> _strategies = new List<AIStrategy>();
        private List<AIStrategy> _aiStrats = new List<AIStrategy>();
        /// <summary>
        /// Strategies seen with trades today while the Active Strategies filter was selected; only
        /// updateActiveStrategies adds to it.
        /// </summary>
        private List<AIStrategy> _activeStrategies = new List<AIStrategy>();
        /// <summary>
        /// List bound to the grid; each RowData carries its strategy under the "object" key, a
        /// visible mark and a sequential id.
        /// </summary>
        private BindingList<RowData> _rowDatas = new BindingList<RowData>();
        /// <summary>
        /// Maps each strategy to its row so updates find the row without searching.
        /// </summary>
        private Dictionary<AIStrategy, RowData> _strategyToRowData = new Dictionary<AIStrategy, RowData>();
        private Dictionary<RowData, DateTime> _rowDatasUpdated = new Dictionary<RowData, DateTime>();
        /// <summary>
        /// Column definitions read from the AIStrategy class for the AI_FORM context;
        /// ModifyStrategyColumns drops TradingEnabled before any column is installed.
        /// </summary>
        private List<ColumnInfo> _columns = RowDataHelper.GetColumnInfoFromClass(typeof(AIStrategy), "AI_FORM");
        /// <summary>
        /// Both maps receive the same pairs in InstallColumns: the first feeds the Columns dialog
        /// and the second ApplyVisibleColumns.
        /// </summary>
        private Dictionary< ColumnInfo, DataGridViewColumn> _dataGridViewColumns = new Dictionary<ColumnInfo, DataGridViewColumn>();
        private Dictionary<ColumnInfo, DataGridViewColumn> _dataGridViewColumnsNames = new Dictionary<ColumnInfo, DataGridViewColumn>();
        /// <summary>
        /// Names of entries in the parent form's filter and strategy selection lists that this grid
        /// tests for.
        /// </summary>
        const string ACTIVE_STRAT = "Active Strategies";
        const string INACTIVE_STRAT = "Inactive Strategies";
        const string LONGS = "All Long Strategies";
        const string SHORTS = "All Short Strategies";
	    /// <summary>
	    /// Currency manager of the bound list, used to suspend binding while hiding rows and to
	    /// move the current position off a row about to be hidden.
	    /// </summary>
	    private CurrencyManager _currencyManager1;
        private string _segmentName = "Main";
        private string _segmentCode = "main";
        /// <summary>
        /// Next id given to a row in AddStrategy; ReloadStrategies resets it to 0 so ids restart
        /// with each reload.
        /// </summary>
        private int _id;
        private LayoutManager _layoutManager = LayoutManager.Instance();

        /// <summary>
        /// Sort state: the column to sort on, whether the user has sorted locally, the direction,
        /// and a saved column code with a flag used when a layout is restored.
        /// </summary>
        ColumnInfo _sortByColumn = null;
        bool _localSortEnabled = false;
        SortType _sortType;
        bool _needToRestoreSortBy = false;
        string _importSortBy;
        Timer _refreshTimer = new Timer();
        IConnectionMaster _connectionMaster;
        /// <summary>
        /// Random per-instance id written into log lines to tell grids apart.
        /// </summary>
        private string _formId = Guid.NewGuid().ToString();

        /// <summary>
        /// The order matters: the segment code and column filter are set before InstallColumns,
        /// InitializeComponent must create dataGridView1 before any grid setup, and segments are
        /// requested only after the list is bound and the timer started, so replies have a grid to
        /// fill.
        /// </summary>
        public AIStrategyGrid(IConnectionMaster connectionMaster, string segmentCode) {
            _segmentCode = segmentCode;
            ModifyStrategyColumns();
            _connectionMaster = connectionMaster;
            _aiDataManager = AiDataManager.Instance();
            // Segment lists always come from the "main" data source; per-segment sources are
            // fetched from the manager when segments arrive.
            _aiDataMain = _aiDataManager.GetAiData("main");
            InitializeComponent();
            if (GuiEnvironment.autosizeColumns) {
                dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            }

            InstallColumns();

            // Not all of GUI seems to have this setting enabled.
            // Also the scroll bars weren't working for this window, and setting this fixed that.
            ExtensionMethods.DoubleBuffered(dataGridView1, true);

            dataGridView1.DataSource = _rowDatas;
	        // Looks up the currency manager for the bound list in the control's binding context.
	        _currencyManager1 = (CurrencyManager)BindingContext[dataGridView1.DataSource];
	        _currencyManager1.Position = 10000;

            // A Windows Forms timer, so each tick runs on the UI thread, once a second.
            _refreshTimer = new Timer();
            _refreshTimer.Interval = 1000;
            _refreshTimer.Tick += new EventHandler(_refreshTimer_Tick);
            _refreshTimer.Start();
            DoubleBuffered = true;
            chooseRowSelect();

            RequestAiSegments();
        }

        /// <summary>
        /// Drops all segment subscriptions and loaded data, then asks the main source for the
        /// segment list, whose reply arrives in _aiManager_AiSegmentsReceived. Removing the handler
        /// before adding it keeps repeated requests from stacking duplicate subscriptions.
        /// </summary>
        private void RequestAiSegments() {
            ClearAiConnections();
            ClearAllData();
            _aiDataMain.AiSegmentsReceived -= _aiManager_AiSegmentsReceived;
            _aiDataMain.AiSegmentsReceived += _aiManager_AiSegmentsReceived;
            _aiDataMain.RequestSegments();
        }

        /// <summary>
        /// Function to modify the strategies rows/columns
        /// </summary>
        private void ModifyStrategyColumns(){
            // Filters TradingEnabled out of the definitions so it never becomes a grid column.
            _columns = _columns.Where(x => x.InternalCode != "TradingEnabled").ToList();
        }

        /// <summary>
        /// Rebuilds all per-segment connections from a fresh segment list. Each segment whose code
        /// matches _segmentCode, or every one when it is "all", gets an entry marked false in
        /// _receivedStrategies, its strategies requested, update and refresh handlers attached
        /// (removed first to avoid doubles) and its update subscription started. Clearing the
        /// strategies is queued to the UI thread with BeginInvoke, while the rest runs on the
        /// calling thread.
        /// </summary>
        private void _aiManager_AiSegmentsReceived(List<AiSegment> segments) {
            ClearAiConnections();
            MiscHelper.BeginInvokeIfRequired(this, delegate {
                ClearStrategies();
            });
            _receivedStrategies.Clear();
            foreach (AiSegment segment in segments) {
                if (_segmentCode == "all" || segment.Code == _segmentCode) {
                    IAiData aiData = _aiDataManager.GetAiData(segment.Code);
                    aiData.AiStrategiesReceived -= _aiManager_AiStrategiesReceived;
                    aiData.AiStrategiesReceived += _aiManager_AiStrategiesReceived;
                    _receivedStrategies[segment] = false;
                    aiData.RequestStrategies(segment.Code);
                    aiData.AiUpdateReceived -= _aiManager_AiUpdateReceived;
                    aiData.AiUpdateReceived += _aiManager_AiUpdateReceived;
                    aiData.AiRefreshReceived -= _aiManager_AiRefreshReceived;
                    aiData.AiRefreshReceived += _aiManager_AiRefreshReceived;
                    aiData.SubscribeToUpdates(segment.Code);
                    _aiSegmentData.Add(segment, aiData);
                }
            }
            // The full list, not only the matched segments, is kept for the menu and for parsing
            // strategy XML.
            _availableSegments = segments;
            BuildSegmentMenu();
        }

        /// <summary>
        /// Rebuilds the Segments submenu on the UI thread: a made-up "All" entry with code "all"
        /// first, then one entry per available segment, each carrying its AiSegment in Tag. The
        /// entry matching _segmentCode is then checked and its name copied into _segmentName.
        /// </summary>
        private void BuildSegmentMenu() {
            MiscHelper.BeginInvokeIfRequired(this, delegate {
                segmentsToolStripMenuItem.DropDownItems.Clear();

                AiSegment fakeSegmentForAllTrades = new AiSegment("All", "all");
                ToolStripMenuItem allTradesStrip = new ToolStripMenuItem(fakeSegmentForAllTrades.Name);
                allTradesStrip.Tag = fakeSegmentForAllTrades;
                allTradesStrip.Click += MenuItem_Click;
                segmentsToolStripMenuItem.DropDownItems.Add(allTradesStrip);
                
                foreach (AiSegment segment in _availableSegments.ToList()) {
                    ToolStripMenuItem item = new ToolStripMenuItem(segment.Name);
                    item.Tag = segment;
                    item.Click += MenuItem_Click;
                    segmentsToolStripMenuItem.DropDownItems.Add(item);
                }
                CheckSegmentMenuItems();
                SetSegmentName();
            });
        }

        /// <summary>
        /// Switches segment: stores the chosen code and name, records the use case, reloads with
        /// the chart cleared and moves the check mark. Items without an AiSegment tag are ignored.
        /// </summary>
        private void MenuItem_Click(object sender, EventArgs e){
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item != null){
                AiSegment segment = item.Tag as AiSegment;
                if (segment != null) {
                    _segmentCode = segment.Code;
                    _segmentName = segment.Name;
                    GuiEnvironment.RecordUseCase("AI.Seg.Switch.Menu." + _segmentCode, _connectionMaster.SendManager);
                    GuiEnvironment.LogMessage("[AIStrategyGrid SegmentMenuItemClicked] Calling ReloadStrategies after selecting menu item.");
                    ReloadStrategies(true);
                    CheckSegmentMenuItems();
                }
            }
        }

        /// <summary>
        /// Checks exactly the entries whose code equals _segmentCode; the comparison is
        /// case-sensitive.
        /// </summary>
        private void CheckSegmentMenuItems() {
            foreach (ToolStripMenuItem item in segmentsToolStripMenuItem.DropDownItems) {
                AiSegment segment = item.Tag as AiSegment;
                if (segment != null) {
                    item.Checked = segment.Code.Equals(_segmentCode);
                }
            }
        }

        /// <summary>
        /// If several entries share the code, the last one's name wins; with no match _segmentName
        /// is left unchanged.
        /// </summary>
        private void SetSegmentName() {
            foreach (object item in segmentsToolStripMenuItem.DropDownItems) {
                AiSegment segment = (item as ToolStripMenuItem).Tag as AiSegment;
                if (segment != null && segment.Code.Equals(_segmentCode)) {
                    _segmentName = segment.Name;
                }
            }
        }



        /// <summary>
        /// Applies the global highlight setting: whole-row selection when on, single-cell selection
        /// otherwise.
        /// </summary>
        public void chooseRowSelect(){
            if (GuiEnvironment.HighlightGridRow) {
                dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            } else {
                dataGridView1.SelectionMode = DataGridViewSelectionMode.CellSelect;
            }
        }

        /// <summary>
        /// Full reload: resets row ids, clears trades and strategies, optionally clears the
        /// parent's profit and loss chart, then re-requests segments, which in turn requests
        /// strategies and subscribes. A CSV message queued by a newer epoch is then processed once
        /// and the queue emptied. Exceptions are logged, not rethrown.
        /// </summary>
        public void ReloadStrategies(bool clearChart = false) {
            try {
                _id = 0;
                GuiEnvironment.LogMessage("[AIStrategyGrid ReloadStrategies] Received alert now clearing " + _strategies.Count + " strategies and reloading (form=" + _formId + ").");
                ClearAllData();
                if (clearChart) {
                    ClearChart();
                }
                // Note this sets the strategies and subscribes.
                RequestAiSegments();
                if (_queuedMessage != "") {
                    ProcessCsvUpdate(_queuedMessage, _segmentCode, _lastWindowId, _lastReceivedEpoch);
                    _queuedMessage = "";
                }
            } catch (Exception ex) {
                GuiEnvironment.LogMessage("[AIStrategyGrid ReloadStrategies] Got exception: " + ex.Message + ", st=" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on the UI thread and reaches the parent form three levels up; if that chain is
        /// incomplete the exception is swallowed and the chart stays as it is.
        /// </summary>
        private void ClearChart() {
            MiscHelper.InvokeIfRequired(this, delegate {
                try{
                    Control p = (Parent.Parent.Parent as Control);
                    if(p is AIStrategyForm){
                        ((AIStrategyForm)p).ClearPLChartRisk();
                    }
                }catch(Exception ex) { ex.StackTrace.ToString(); }
            });
        }

        /// <summary>
        /// Unsubscribes every per-segment data source from updates and from all four handlers, then
        /// forgets them. The main source's segment handler is left attached here, since the main
        /// source isn't stored in _aiSegmentData.
        /// </summary>
        private void ClearAiConnections() {
            if (_aiSegmentData.Keys.Count > 0) {
                foreach (AiSegment segment in _aiSegmentData.Keys) {
                    IAiData aiData = _aiSegmentData[segment];
                    aiData.UnsubscribeToUpdates();
                    aiData.AiSegmentsReceived -= _aiManager_AiSegmentsReceived;
                    aiData.AiStrategiesReceived -= _aiManager_AiStrategiesReceived;
                    aiData.AiUpdateReceived -= _aiManager_AiUpdateReceived;
                    aiData.AiRefreshReceived -= _aiManager_AiRefreshReceived;
                }
                _aiSegmentData.Clear();
            }
        }

        /// <summary>
        /// Clears the shared AI trade store, then on the UI thread this grid's strategies and rows.
        /// </summary>
        public void ClearAllData() {
            AiUtils.ClearAiTrades();
            MiscHelper.InvokeIfRequired(this, delegate {
                ClearStrategies();
            });
        }

        /// <summary>
        /// A server refresh discards any queued CSV so the reload doesn't replay it.
        /// </summary>
        private void _aiManager_AiRefreshReceived() {
            GuiEnvironment.LogMessage("[AIStrategyGrid AiRefreshReceived] Received refresh command from the server.");
            _queuedMessage = "";
            ReloadStrategies(false);
        }

        /// <summary>
        /// Routes a CSV update by epoch. An epoch above any seen means server state moved on: the
        /// epoch is recorded, the CSV queued and a full reload run, which processes the queued CSV
        /// afterwards. Otherwise the CSV is applied directly if it names no segment, the grid shows
        /// all segments, or it matches the grid's segment. Example: with last epoch 5, epoch 6
        /// triggers a reload; a later epoch 6 or 4 for the same segment is applied in place.
        /// </summary>
        private void _aiManager_AiUpdateReceived(IAiData sender, string csv, int epoch, string segment, string windowId) {
            // The window id is kept even when an update is not applied, and replayed or debug
            // messages reuse it.
            _lastWindowId = windowId;
            if (epoch > _lastReceivedEpoch) {
                GuiEnvironment.LogMessage("[AIStrategyGrid AiUpdateReceived] Calling ReloadStrategies after an epoch more recent than last received. segment=" + segment + ", window_id="+ windowId + ", last_epoch="+ _lastReceivedEpoch + ", epoch="+epoch);
                _lastReceivedEpoch = epoch;
                _queuedMessage = csv;
                ClearAllData();
                ReloadStrategies(false);
            } else {
                try {
                    if (segment == "" || _segmentCode == "all" || _segmentCode == segment) {
                        ProcessCsvUpdate(csv, segment, windowId, epoch);
                    }
                } catch (Exception ex) {
                    ex.StackTrace.ToString();
                }
            }            
        }

        /// <summary>
        /// Applies one CSV update on the UI thread. The CSV's first line is read as headers and
        /// short records get empty fields. Each record is matched to a strategy trade by its ID2
        /// column, turned into a RowData for the shared merge, its symbol details requested and its
        /// strategy refreshed; unmatched records are logged and skipped. After the loop the trades
        /// are merged and published, timestamps, gradients and today's performance updated, and
        /// GridDataUpdated raised.
        /// </summary>
        private void ProcessCsvUpdate(string message, string segment, string windowId, int epoch) {
            MiscHelper.InvokeIfRequired(this, delegate {
                try {
                    string[] lines = message.Split('\n');
                    int linesLength = lines.Length;
                    string caption = "";
                    if (Parent != null) {
                        caption = Parent.Parent.Parent.Text;
                    }
                    dataGridView1.SuspendLayout();
                    // Saved before the grid changes so the user's scroll position survives the
                    // update.
                    int x = dataGridView1.FirstDisplayedScrollingColumnIndex;
                    int y = dataGridView1.FirstDisplayedScrollingRowIndex;
                    CsvReader csvReader = new CsvReader(new StringReader(message), true);
                    csvReader.MissingFieldAction = MissingFieldAction.ReplaceByEmpty;
                    List<RowData> rowDatas = new List<RowData>();
                    while (csvReader.ReadNextRecord()) {
                        StrategyTrade trade = GetStrategyTrade(csvReader["ID2"], csvReader, segment);
                        if (trade != null) {
                            RowData row = trade.ToRowData();
                            rowDatas.Add(row);
                            _connectionMaster.SymbolDetailsCacheManager.Request(trade.Symbol);
                            AIStrategy strategy1 = trade.Strategy;
                            if (strategy1 != null) {
                                strategy1.RefreshStrategyTrade(trade, AiUtils.GetRowData(csvReader), csvReader);
                            }
                        } else {
                            GuiEnvironment.LogMessage("[AIStrategies ProcessCsvUpdate] ProcessCsvUpdate GetStrategyTrade returns null.  message=" + message + ".");
                        }
                    }
                    // All rows of this message go into the shared trade store together, after
                    // every strategy has been refreshed.
                    AiUtils.MergeAiTrades(rowDatas);
                    NotifyAIDataConsumers();
                    TouchLastUpdated();
                    UpdateLocalColors();
                    UpdateTodayPerformance();
                    if (GridDataUpdated != null) GridDataUpdated(this);
                    try {
                        if (x > -1) dataGridView1.FirstDisplayedScrollingColumnIndex = x;
                        // The saved row is restored only if it still exists and is visible.
                        if (y < dataGridView1.RowCount && y >= 0 && dataGridView1.Rows[y].Visible) dataGridView1.FirstDisplayedScrollingRowIndex = y;
                        dataGridView1.ResumeLayout();
                    } catch (Exception ex1) {
                        ex1.StackTrace.ToString();
                    }
                    // Archiving stays off unless the app config sets
                    // GUI_LIB/AI_STRATEGIES/ARCHIVE_MESSAGES ENABLED to YES.
                    if (XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.AppConfig, "GUI_LIB"), "AI_STRATEGIES"), "ARCHIVE_MESSAGES"), "ENABLED", "NO") == "YES") {
                        ArchiveAiUpdate(message);
                    }
                } catch (Exception ex) {
                    ex.StackTrace.ToString();
                }
            });
        }

        /// <summary>
        /// Tells every open, undisposed form that implements IHandlesAIData that new AI data is
        /// ready, iterating a snapshot so forms opened or closed by a handler don't disturb the
        /// loop.
        /// </summary>
        private void NotifyAIDataConsumers() {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList()) {
                IHandlesAIData aiDataHandler = form as IHandlesAIData;
                if (aiDataHandler != null) {
                    aiDataHandler.AIDataReady();
                }
            }
        }

        /// <summary>
        /// Writes the raw message into an aiarchive folder under the data directory, in a file
        /// named by the UTC date; WriteAllText replaces the file, so it holds the latest message of
        /// that day. Failures are swallowed.
        /// </summary>
        private void ArchiveAiUpdate(string message) {
            try {
                string dir = GuiEnvironment.DataDirectory + "\\aiarchive";
                if (!File.Exists(dir)) {
                    Directory.CreateDirectory(dir);
                }
                string date = DateTime.UtcNow.ToString("yyyyMMdd");
                File.WriteAllText(dir + "\\aiupdate." + date + ".txt", message);
                
            } catch (Exception ex) {
                ex.StackTrace.ToString();
            }
        }

        /// <summary>
        /// Hidden debug item: reads a stored CSV message from a fixed local file and pushes it
        /// through ProcessCsvUpdate with the current segment, window id and epoch.
        /// </summary>
        private void debugToolStripMenuItem_Click(object sender, EventArgs e){
            string tempMessage = System.IO.File.ReadAllText(@"c:\Users\devuser\Desktop\junk\Bugs\AICsvUpdateTest_inactives.txt");
            ProcessCsvUpdate(tempMessage, _segmentCode, _lastWindowId, _lastReceivedEpoch);
        }

        /// <summary>
        /// Hidden debug item replaying another stored message through the same update path.
        /// </summary>
        private void debugMightMouseOpenToolStripMenuItem_Click(object sender, EventArgs e){
            string tempMessage = System.IO.File.ReadAllText(@"c:\Users\devuser\Desktop\junk\Bugs\mighty_mouse_open.txt");
            ProcessCsvUpdate(tempMessage, _segmentCode, _lastWindowId, _lastReceivedEpoch);
        }

        /// <summary>
        /// Hidden debug item replaying a third stored message through the same update path.
        /// </summary>
        private void mightyMouseToolStripItem_Click(object sender, EventArgs e){
            string tempMessage = System.IO.File.ReadAllText(@"c:\Users\devuser\Desktop\junk\Bugs\mighty_mouse1.txt");
            ProcessCsvUpdate(tempMessage, _segmentCode, _lastWindowId, _lastReceivedEpoch);
        }

        /// <summary>
        /// Same replay path as the debug items above, for another stored message.
        /// </summary>
        private void bigBlockStripMenuItem_Click(object sender, EventArgs e){
            string tempMessage = System.IO.File.ReadAllText(@"c:\Users\devuser\Desktop\junk\Bugs\big_block.txt");
            ProcessCsvUpdate(tempMessage, _segmentCode, _lastWindowId, _lastReceivedEpoch);
        }

        /// <summary>
        /// Same replay path, for another stored message.
        /// </summary>
        private void bigBlockClosedToolStripMenuItem_Click(object sender, EventArgs e){
            string tempMessage = System.IO.File.ReadAllText(@"c:\Users\devuser\Desktop\junk\Bugs\big_block_closed.txt");
            ProcessCsvUpdate(tempMessage, _segmentCode, _lastWindowId, _lastReceivedEpoch);
        }

        /// <summary>
        /// Asks each loaded strategy to recompute today's figures; runs after every CSV update.
        /// </summary>
        private void UpdateTodayPerformance() {
            foreach (AIStrategy strategy in _aiStrats.ToList()) {
                strategy.ComputeTodayPerformance();
            }
        }

        /// <summary>
        /// Stamps each strategy with the server clock's current time.
        /// </summary>
        private void TouchLastUpdated() {
            foreach (AIStrategy strategy in _aiStrats.ToList()) {
                strategy.DataLastUpdated = ServerFormats.Now;
            }
        }

        /// <summary>
        /// Recomputes the colour scale of the five profit columns from the current row values.
        /// </summary>
        private void UpdateLocalColors() {
            UpdatePandLGradient("Profit");
            UpdatePandLGradient("NonExitProfit");
            UpdatePandLGradient("FullRiskProfit");
            UpdatePandLGradient("OpenProfit");
            UpdatePandLGradient("ClosedProfit");
        }

        /// <summary>
        /// Builds a green-black-red gradient for one profit column, if the grid has a column with
        /// that wire name. The scale's end is the larger of the average positive value and the
        /// absolute average negative value, mirrored for losses. Example: values 30, 10, -5 and -15
        /// give averages 20 and 10, so 20 maps to green, 0 to black and -20 to red. If every value
        /// is 0, the previous gradient is kept.
        /// </summary>
        private void UpdatePandLGradient(string columnCode) {
            ColumnInfo columnInfo = null;
            foreach (Column column in dataGridView1.Columns.OfType<CyleNia.TIProGUI.Column>().ToList()) {
                if (null != column.ColumnInfo && column.ColumnInfo.WireName == columnCode) {
                    columnInfo = column.ColumnInfo; 
                    break;
                }
            }

            if (null != columnInfo) {
                double topValue = 0;
                List<RowData> rowDatas = _rowDatas.ToList();
                // Values that can't be read count as 0 and so are neither positive nor negative.
                IEnumerable<RowData> positiveProfit = rowDatas.Where(x => x.GetAsDouble(columnCode, 0) > 0);
                if (positiveProfit.Count() > 0) {
                    topValue = positiveProfit.Average(x => x.GetAsDouble(columnCode, 0));
                }
                double bottomValue = 0;
                IEnumerable<RowData> negativeProfit = rowDatas.Where(x => x.GetAsDouble(columnCode, 0) < 0);
                if (negativeProfit.Count() > 0) {
                    bottomValue = Math.Abs(negativeProfit.Average(x => x.GetAsDouble(columnCode, 0)));
                }
                

                double maxValue = Math.Max(topValue, bottomValue);
                if (maxValue > 0) {
                    columnInfo.GradientInfo = new GradientInfo();
                    columnInfo.GradientInfo.Add(maxValue, Color.Green);
                    columnInfo.GradientInfo.Add(0, Color.Black);
                    columnInfo.GradientInfo.Add(-maxValue, Color.Red);
                }
            }
        }

        /// <summary>
        /// This function handles returning what strategy trade should be updated when we receive an
        /// update.
        /// </summary>
        private StrategyTrade GetStrategyTrade(string tradeId, CsvReader csvReader, string segment) {
            // Resolves the strategy by position: the id taken from the trade id is an index into
            // this segment's strategies in load order. Example: id 2 needs at least three
            // strategies overall and at least three in the segment, and picks the segment's third.
            // The trade with a matching ID is returned if the strategy has one, otherwise a new
            // trade is created from the current CSV record. Null means no id, too few strategies
            // or an exception.
            int? strategyId = AiUtils.GetStrategyId(tradeId);
            if (strategyId != null) {
                try {
                    if (_strategies.Count >= strategyId.Value + 1) {
                        List<AIStrategy> myStrategies = _strategies.Where(x => x.SegmentCode == segment).ToList();
                        if (myStrategies.Count >= strategyId.Value + 1) {
                            AIStrategy myStrategy = myStrategies[strategyId.Value];
                            var trades = myStrategy.StrategyTrades.Where(x => x.ID == tradeId);
                            if (trades.Count() > 0) return trades.First();
                            return AiUtils.CreateStrategyTrade(csvReader, myStrategy);
                        }
                    } else {
                        GuiEnvironment.LogMessage("[GetStrategyTrade] Can't find strategy from id " + strategyId.Value + ", strategy count=" + _strategies.Count + " form="+_formId);
                    }
                } catch (Exception ex) {
                    ex.StackTrace.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers see later loads and clears.
        /// </summary>
        public List<AIStrategy> getAIStrategies() {
            return _aiStrats;
        }

        /// <summary>
        /// Tears the grid down: stops the refresh timer, drops every data subscription including
        /// the main segment handler, clears trades, strategies and column maps, and abandons any
        /// configuration window manager. The grid shows nothing afterwards.
        /// </summary>
        public void Close() {
            if (_refreshTimer != null) {
                _refreshTimer.Stop();
                _refreshTimer.Tick -= _refreshTimer_Tick;
            }
            ClearAiConnections();
            if (_aiDataMain != null)
                _aiDataMain.AiSegmentsReceived -= _aiManager_AiSegmentsReceived;
            ClearAllData();
            _dataGridViewColumns.Clear();
            _dataGridViewColumnsNames.Clear();
            _columnInfosMap.Clear();
            dataGridView1.Columns.Clear();
            if (_configWindowManager != null) {
                _configWindowManager.Abandon();
                _configWindowManager = null;
            }
            GuiEnvironment.LogMessage("[AIStrategiesGrid Close] Closed ai strategies window form=" + _formId + ".");
        }

        /// <summary>
        /// Detaches this grid's handlers from each strategy before disposing it, so the grid
        /// receives no further callbacks from it, then empties the strategy lists, rows and map.
        /// </summary>
        private void ClearStrategies() {
            string title = GetWindowTitle();
            GuiEnvironment.LogMessage("[AIStrategyGrid ClearStrategies] Clearing strategies: " + _strategies.Count + ", title="+title);
            foreach (AIStrategy strategy in _strategies.ToList()) {
                strategy.onNewStrategyTradeReceived -= strategy_onNewStrategyTradeReceived;
                strategy.HistoryCompleted -= strategy_HistoryCompleted;
                strategy.onCloudLinkLoaded -= strategy_onCloudLinkLoaded;
                strategy.Dispose();
            }
            _strategies.Clear();
            _rowDatas.Clear();
            _strategyToRowData.Clear();
            _aiStrats.Clear();
        }

        public void setContextMenuFont(Font font){
            contextMenuStrip1.Font = font;
        }

        /// <summary>
        /// Each second: copies every strategy into its row, repaints only the cells of real-time
        /// columns, then re-sorts. Exceptions are swallowed.
        /// </summary>
        void _refreshTimer_Tick(object sender, EventArgs e) {
            try {
                RefreshStrategies();
                foreach (Tuple<int, int> cell in GetCellsToRefresh()) {
                    dataGridView1.InvalidateCell(cell.Item1, cell.Item2);
                }
                // Sorting is done with row index references so changing them without sorting afterwards is an issue.
                RowDataHelper.DoSorting(dataGridView1, _rowDatas, _sortByColumn, _sortType, "", true);
            } catch (Exception ex) {
                ex.StackTrace.ToString();
            }
        }

        /**
         * Return tuple of columns to update and the index of the row that holds them. This should be much
         * smaller than the update rate of the entire grid. It is done to save resources.
         */
        private List<Tuple<int, int>> GetCellsToRefresh() {
            // Pairs each real-time column index with each row index, column first as
            // InvalidateCell expects. Example: three rows and two real-time columns give six
            // pairs.
            List<Tuple<int, int>> cells = new List<Tuple<int, int>>();
            List<int> updateColumns = GetUpdateColumns();
            foreach (RowData row in _rowDatas.ToList()) {
                int rowIndex = _rowDatas.IndexOf(row);
                foreach (int columnIndex in updateColumns) {
                    cells.Add(Tuple.Create(columnIndex, rowIndex));
                }
            }
            return cells;
        }

        /// <summary>
        /// Collects grid indexes of columns flagged for real-time updates that were installed in
        /// the grid.
        /// </summary>
        private List<int> GetUpdateColumns() {
            List<int> columns = new List<int>();
            foreach (ColumnInfo column in _columns.ToList()) {
                if (column.RealTimeUpdates && _columnInfosMap.ContainsKey(column)) {
                    DataGridViewColumn dataGridViewColumn = _columnInfosMap[column];
                    columns.Add(dataGridViewColumn.Index);
                }
            }
            return columns;
        }

        /// <summary>
        /// With single-click integration on, a click on a data row sends its strategy's last symbol
        /// out; header clicks are ignored.
        /// </summary>
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e) {
            if (e.RowIndex != -1 && GuiEnvironment.IntegrationSupportSingleClick) {
                    SendToExternalLinking(e.RowIndex);
            }
        }

        /**
         * This function sends the strategy's last symbol out through external linking.
         */
        private void SendToExternalLinking(int index) {
            // Builds a link record with the last signal's time, symbol and whichever entry, stop
            // and target prices exist, but only when the strategy has a last symbol. That record
            // goes to the use-case log; the connector receives the grid row itself, the exchange
            // from the symbol details cache (empty when unknown), this grid's link channel and the
            // parent's dock window id.
            RowData rowData = _rowDatas[index];
            if (rowData != null && rowData.Data.ContainsKey("object")) {
                AIStrategy strategy = rowData.Data["object"] as AIStrategy;
                if (strategy != null) {
                    string symbol = strategy.LastSymbol;
                    if (symbol != "") {
                        RowData linkRowData = new RowData();
                        linkRowData.Data.Add("TIME", ServerFormats.ToTimeT(strategy.LastSignalTime));
                        linkRowData.Data.Add("SYMBOL", symbol);
                        if (strategy.LastSignalPrice.HasValue) linkRowData.Data.Add("ENTRY_PRICE", strategy.LastSignalPrice.Value);
                        if (strategy.LastStopPrice.HasValue) linkRowData.Data.Add("STOP_PRICE", strategy.LastStopPrice.Value);
                        if (strategy.LastTargetPrice.HasValue) linkRowData.Data.Add("TARGET_PRICE", strategy.LastTargetPrice.Value);

                        if (symbol != "") {
                            RecordExternalLinkUseCase(linkRowData);
                            GuiEnvironment.LogMessage("[AIStrategyGrid] Clicked on " + symbol + ", calling getExchangeFromSymbol");

                            string sendTo = _connectionMaster.SymbolDetailsCacheManager.Request(symbol).Exchange ?? "";

                            GuiEnvironment.sendSymbolToExternalConnector(symbol, sendTo, "", null, rowData, false, "", false, _linkChannel, GuiEnvironment.GetDockWindowID(this.ParentForm));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Double-clicking a column header sorts by it. A different column starts in the
        /// ClickChange direction; double-clicking the same column again flips between ClickChange
        /// and ClickChangeReverse. The column code is saved in _importSortBy and header marks are
        /// refreshed. A data row links on double-click only when single-click integration is off,
        /// so a row never links twice.
        /// </summary>
        private void dataGridView1_CellDoubleClick(object sender, DataGridViewCellEventArgs e) {
            if (e.RowIndex == -1) {
                CyleNia.TIProGUI.Column column = (CyleNia.TIProGUI.Column)dataGridView1.Columns[e.ColumnIndex];
                if (null != column && null != column.ColumnInfo) {
                    GuiEnvironment.RecordUseCase("AI.StrategyGrid.Sort." + column.ColumnInfo.InternalCode, _connectionMaster.SendManager);
                    if (_sortByColumn == null || _sortByColumn != column.ColumnInfo) _localSortEnabled = false;
                    _sortByColumn = column.ColumnInfo;
                    _importSortBy = _sortByColumn.InternalCode;
                    // set the sort type
                    if (!_localSortEnabled) {
                        _sortType = SortType.ClickChange;
                    } else {
                        if (_sortType == SortType.ClickChangeReverse) {
                            _sortType = SortType.ClickChange;
                        } else {
                            _sortType = SortType.ClickChangeReverse;
                        }
                    }
                    _localSortEnabled = true;
                    RowDataHelper.DoSorting(dataGridView1, _rowDatas, _sortByColumn, _sortType, "", true);
                    RowDataHelper.FixCellHeaders(dataGridView1, _columns, _sortByColumn);
                }
            } else {
                if(!GuiEnvironment.IntegrationSupportSingleClick) SendToExternalLinking(e.RowIndex);
            }
        }
        /// <summary>
        /// Same value as SortByColumn.
        /// </summary>
        public ColumnInfo getSortByColumn() {
            return _sortByColumn;
        }
        public ColumnInfo SortByColumn {
            get {
                return _sortByColumn;
            }
            set {
                _sortByColumn = value;
            }
        }
        public bool LocalSortEnabled {
            get {
                return _localSortEnabled;
            }
            set {
                _localSortEnabled = value;
            }
        }
        public SortType LocalSortType {
            get {
                return _sortType;
            }
            set {
                _sortType = value;
            }
        }

        /// <summary>
        /// Flag and column code used when a layout is restored; this class writes _importSortBy
        /// itself only when the user sorts.
        /// </summary>
        public bool NeedToRestoreSortBy {
            get {
                return _needToRestoreSortBy;
            }
            set {
                _needToRestoreSortBy = value;
            }
        }
        public string ImportSortBy {
            get {
                return _importSortBy;
            }
            set {
                _importSortBy = value;
            }
        }

        private void RecordExternalLinkUseCase(RowData rowData) {
            GuiEnvironment.RecordExternalLinkingUseCase(rowData, "AI", _connectionMaster.SendManager);
        }

        /// <summary>
        /// Null until a configuration request answers; LoadReceivedStrategies resets it to null
        /// when strategies arrive.
        /// </summary>
        public ConfigurationWindowManager ConfigurationWindowManager {
            get {
                return _configWindowManager;
            }
        }

        /// <summary>
        /// Called either by the client or by the server when trying to reload the AI Strategies.
        /// </summary>
        internal void LoadStrategies() {
            // Same path as a reload without clearing: segments first, then strategies per segment.
            RequestAiSegments();
        }

        /// <summary>
        /// Moves the XML reply onto the UI thread, keeps the latest XML and loads it for the
        /// replying segment.
        /// </summary>
        private void _aiManager_AiStrategiesReceived(IAiData sender, string xml, string segment, string windowId) {
            MiscHelper.InvokeIfRequired(this, delegate {
                string caption = "";
                if (Parent != null) {
                    caption = Parent.Parent.Parent.Text;
                }
                _strategyXml = xml;
                LoadReceivedStrategies(xml, segment);
            });
        }

        private void LoadReceivedStrategies(string xml, string segment) {
            try {
                // Set again by OnConfigLoaded once the server answers a configuration request.
                _configWindowManager = null;
                bool needConfig = false;
                // Removes only this segment's strategies and their rows, so in "all" mode the other
                // segments keep their rows while this one is reloaded.
                foreach (AIStrategy thisStrategy in _strategies.ToList().Where(x => x.SegmentCode == segment)) {
                    _strategies.Remove(thisStrategy);
                    RowData oldRow;
                    if (_strategyToRowData.TryGetValue(thisStrategy, out oldRow)) {
                        _rowDatas.Remove(oldRow);
                        _strategyToRowData.Remove(thisStrategy);
                    }
                    _aiStrats.Remove(thisStrategy);
                }
                foreach (AIStrategy strategy in AiUtils.GetStrategiesFromResponse(xml, segment, _availableSegments)) {
                    strategy.onNewStrategyTradeReceived += strategy_onNewStrategyTradeReceived;
                    strategy.HistoryCompleted += strategy_HistoryCompleted;
                    strategy.onCloudLinkLoaded += strategy_onCloudLinkLoaded;
                    // needConfig stays false, so a configuration request goes out for each
                    // strategy's config.
                    if (!needConfig) {
                        RequestWindowManager(strategy.Config);
                    }
                    AddStrategy(strategy);
                }
                // Marks this segment as delivered and raises StrategiesLoaded when no tracked
                // segment is still waiting. Example: in "all" mode with segments a and b, a's
                // reply leaves b false and raises nothing; b's reply raises the event. A repeated
                // reply raises it again.
                List<AiSegment> receivedSegments = _receivedStrategies.Keys.Where(x => x.Code == segment).ToList();
                if (receivedSegments.Count > 0) {
                    _receivedStrategies[receivedSegments.First()] = true;
                }
                if (_receivedStrategies.Values.ToList().Where(x => x == false).Count() == 0) {
                    if (StrategiesLoaded != null) StrategiesLoaded(this);
                }
            } catch (Exception ex) {
                ex.StackTrace.ToString();
                GuiEnvironment.LogMessage("Exception in AIStrategyGrid LoadStrategies: " + ex.Message + ", st=" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Asks the server for an alerts configuration built from the strategy's config string; the
        /// result arrives in OnConfigLoaded.
        /// </summary>
        private void RequestWindowManager(string config) {
            ConfigurationWindowManager configurationWindowManager = new ConfigurationWindowManager();
            configurationWindowManager.LoadFromServer(
                _connectionMaster,
                ConfigurationType.Alerts,
                OnConfigLoaded,
                config,
                null,
                false
                );
        }

        private void OnConfigLoaded(ConfigurationWindowManager configurationWindowManager){
            _configWindowManager = configurationWindowManager;
        }

        /**
         * If AI.STRATEGIES.TRADE_CLIENT.VALUE is 1, then we are running the GUI on trade
         * client, which means we are mirroring the server's Go Live action. Normally
         * we need to respond to strategy updates from the server, but if we are on trade
         * client we can ignore those updates in order to reduce network traffic.
         */
        private bool IsOperatingAsTradeClient() {
            return XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.AppConfig, "GUI_LIB"), "AI_STRATEGIES"), "TRADE_CLIENT"), "VALUE", 0) == 1;
        }

        /// <summary>
        /// Subscribes every segment for updates once all strategies report their cloud link loaded,
        /// and not when running as a trade client.
        /// </summary>
        private void strategy_onCloudLinkLoaded(AIStrategy strategy) {
            int waiting = _strategies.ToList().Where(x => x.CloudLinkLoaded == false).Count();
            GuiEnvironment.LogMessage("CloudLinkLoaded: strategies=" + _strategies.Count + ", this=" + strategy.Strategy + ", waiting=" + waiting);
            if (_strategies.ToList().Where(x => x.CloudLinkLoaded == false).Count() == 0) {
                if (!IsOperatingAsTradeClient()) {
                    SubscribeToUpdates();
                }
            }
        }

        /// <summary>
        /// Subscribes once no loaded strategy still has history pending; with no strategies nothing
        /// happens.
        /// </summary>
        private void strategy_HistoryCompleted(AIStrategy strategy) {
            if (_strategies.Count > 0) {
                if (_strategies.ToList().Where(x => x.HistoryComplete == false).Count() == 0) {
                    SubscribeToUpdates();
                }
            }
        }

        /// <summary>
        /// Renews the update subscription on each segment data source with its segment code.
        /// </summary>
        private void SubscribeToUpdates() {
            foreach (AiSegment segment in _aiSegmentData.Keys) {
                _aiSegmentData[segment].SubscribeToUpdates(segment.Code);
            }
        }

        /// <summary>
        /// Called via timer, refreshes the strategies by triggering updates to the rowData.
        /// </summary>
        private void RefreshStrategies() {
            foreach (AIStrategy strategy in _strategies.ToList()) {
                RefreshStrategyRowData(strategy);
            }
        }

        /// <summary>
        /// Replaces the row's data dictionary with a fresh snapshot of the strategy and repaints
        /// that row on the UI thread. The row object stays the same, so the bound list and the
        /// strategy map keep pointing to it.
        /// </summary>
        private void RefreshStrategyRowData(AIStrategy strategy) {
            if (_strategyToRowData.ContainsKey(strategy)){
                RowData row = _strategyToRowData[strategy];
                row.Data = strategy.ToRowData().Data;
                int rowIndex = _rowDatas.IndexOf(row);
                MiscHelper.InvokeIfRequired(this, delegate {
                    dataGridView1.InvalidateRow(rowIndex);
                });
            }
        }

        /// <summary>
        /// Applies the parent form's Active/Inactive selection, touching only strategies with
        /// trades today: with Active selected they are shown and remembered in _activeStrategies,
        /// otherwise with Inactive selected they are hidden, with binding suspended around the
        /// hide. Strategies with no trades today keep their visibility.
        /// </summary>
        public void updateActiveStrategies(){
            MiscHelper.InvokeIfRequired(this, delegate {
                Control p = (Parent.Parent.Parent as Control);
                if(p is AIStrategyForm){
                    List<string> selectStrategyList = ((AIStrategyForm)p).getSelectedStrategyNameList();
                    foreach (AIStrategy strategy in _strategies.ToList()) {
                        if (_strategyToRowData.ContainsKey(strategy)) {
                            RowData row = _strategyToRowData[strategy];
                            int rowIndex = _rowDatas.IndexOf(row);
                            if (selectStrategyList.Contains(ACTIVE_STRAT) &&(strategy.TradesToday != 0)) {      
                                row.setVisible(true);
                                dataGridView1.Rows[rowIndex].Visible = true;
                                if (!_activeStrategies.Contains(strategy)) _activeStrategies.Add(strategy);
                            }else if(selectStrategyList.Contains(INACTIVE_STRAT) &&(strategy.TradesToday != 0)){
                                row.setVisible(false);
                                _currencyManager1.SuspendBinding();
                                dataGridView1.Rows[rowIndex].Visible = false;
                                _currencyManager1.ResumeBinding();
                            }
                        }
                    }
                }
            }); 
        }

        public List<AIStrategy> getActiveStrategies(){
            return _activeStrategies;
        }

        public void updateOpenTradeFormPositions(){
        }

        /// <summary>
        /// Logs the new trade and refreshes the strategy's row; errors are swallowed.
        /// </summary>
        void strategy_onNewStrategyTradeReceived(StrategyTrade trade, AIStrategy strategy) {
            try {
                GuiEnvironment.LogMessage("[onNewStrategyTradeReceived] Received strategy trade " + trade.Symbol + " at " + trade.EntryPrice + " from strategy " + strategy.Strategy + ", config=" + strategy.Config);
                RefreshStrategyRowData(strategy);
            } catch (Exception ex) {
                ex.StackTrace.ToString();
            }
        }

        /// <summary>
        /// Caption of the form three levels up, or empty when the grid has no parent.
        /// </summary>
        private string GetWindowTitle() {
            string caption = "";
            if (Parent != null) {
                caption = Parent.Parent.Parent.Text;
            }
            return caption;
        }

        /// <summary>
        /// Registers a strategy on the UI thread: adds it to both strategy lists, creates its row
        /// marked visible with the next id, maps it, and appends the row to the bound list last,
        /// after the map holds it. Adding the same strategy twice throws in the map Add, which is
        /// swallowed.
        /// </summary>
        private void AddStrategy(AIStrategy strategy) {
            try {
                int count = _strategies.Count;
                MiscHelper.InvokeIfRequired(this, delegate {
                    _strategies.Add(strategy);
                    RowData rowData = strategy.ToRowData();
                    rowData.setVisible(true);
                    rowData.setId(_id);
                    _strategyToRowData.Add(strategy, rowData);
                    _aiStrats.Add(strategy);
                    _rowDatas.Add(rowData);
                    _id++;
                });
            } catch (Exception debug) {
                String.Concat(debug.Message, debug.StackTrace);
            }
        }


        /// <summary>
        /// Picks which strategies to show from the parent's filter state. All four inputs empty
        /// shows every row. No baseline and no strategy names, with All Short or All Long
        /// Strategies selected, hides every row. No user selection, a baseline and no strategy
        /// names shows the baseline; any user selection shows that selection. Any other combination
        /// leaves the result empty, so every row is marked hidden.
        /// </summary>
        public void showTheFilteredStrategies(List<AIStrategy> alreadyFilteredUserSelectedStrategies, List<AIStrategy> baselineFilterStrategies, List<string> selectedFilterNameList, List<string> selectedStrategyNameList) {
            List<AIStrategy> results = new List<AIStrategy>();
            if (alreadyFilteredUserSelectedStrategies.Count == 0 &&
                baselineFilterStrategies.Count == 0 &&
                selectedFilterNameList.Count == 0 &&
                selectedStrategyNameList.Count == 0) {
                 makeAllRowsVisible();
                return;
            } else if (baselineFilterStrategies.Count == 0 &&
                selectedFilterNameList.Contains(SHORTS) &&
                selectedStrategyNameList.Count == 0) {
                makeAllRowsInvisible();
                return;
            } else if (baselineFilterStrategies.Count == 0 &&
                selectedFilterNameList.Contains(LONGS) &&
                selectedStrategyNameList.Count == 0) {
                makeAllRowsInvisible();
                return;
            } else if (alreadyFilteredUserSelectedStrategies.Count == 0 &&
                baselineFilterStrategies.Count != 0 &&
                selectedStrategyNameList.Count == 0) {
                results = baselineFilterStrategies;
            } else if (alreadyFilteredUserSelectedStrategies.Count > 0) {
                results = alreadyFilteredUserSelectedStrategies;
            }
            MiscHelper.InvokeIfRequired(this, delegate {
                // Marks every row hidden first and then only the results shown, matching grid
                // rows to strategies by RowData id rather than by index, because indexes shift
                // with sorting; the rows then follow their marks.
                for(int i = 0; i < dataGridView1.Rows.Count; i++){
                    if(dataGridView1.Rows[i].DataBoundItem is RowData){
                        ((RowData)dataGridView1.Rows[i].DataBoundItem).setVisible(false); 
                    }
                }

                foreach(AIStrategy strategyTemp in results){
                    if(_strategyToRowData.ContainsKey(strategyTemp)){
                        RowData row = _strategyToRowData[strategyTemp];
                        foreach(DataGridViewRow grid in dataGridView1.Rows){
                            RowData displayedRow = (RowData)grid.DataBoundItem;
                            if(displayedRow.getId() == row.getId()){
                                displayedRow.setVisible(true);
                            }
                        }
                    }    
                }
                ShowMarkedRows();
            });
        }

        /// <summary>
        /// Shows the rows whose RowData is marked visible and hides the others. The grid refuses
        /// to hide the row at the currency manager's position (under Mono even while binding is
        /// suspended), so that row is hidden last, once the position has moved to a row that
        /// stays; with no row left to show, it stays.
        /// </summary>
        private void ShowMarkedRows(){
            int position = _currencyManager1.Position;
            for(int i = 0; i < dataGridView1.Rows.Count; i++){
                if(i != position){
                    dataGridView1.Rows[i].Visible = ((RowData)dataGridView1.Rows[i].DataBoundItem).IsVisible();
                }
            }
            if(position < 0 || position >= dataGridView1.Rows.Count){
                return;
            }
            if(((RowData)dataGridView1.Rows[position].DataBoundItem).IsVisible()){
                dataGridView1.Rows[position].Visible = true;
                return;
            }
            // Chosen among rows the loop above has already made visible.
            DataGridViewRow shown = dataGridView1.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => r.Visible && r.Index != position);
            if(shown != null){
                _currencyManager1.Position = shown.Index;
                dataGridView1.Rows[position].Visible = false;
            }
        }

        /// <summary>
        /// Marks every row hidden and lets ShowMarkedRows apply it, which keeps the current row
        /// when no other stays visible.
        /// </summary>
        private void makeAllRowsInvisible(){
            MiscHelper.InvokeIfRequired(this, delegate {
                for(int i = 0; i < dataGridView1.Rows.Count; i++){
                    if(dataGridView1.Rows[i].DataBoundItem is RowData){
                        ((RowData)dataGridView1.Rows[i].DataBoundItem).setVisible(false); 
                    }
                }
                ShowMarkedRows();
            });
        }

        /// <summary>
        /// Sets both the mark and the grid row visible directly; showing rows needs no position
        /// handling.
        /// </summary>
        private void makeAllRowsVisible(){
            MiscHelper.InvokeIfRequired(this, delegate {
                foreach(DataGridViewRow grid in dataGridView1.Rows){
                    ((RowData)grid.DataBoundItem).setVisible(true);
                    grid.Visible = true;
                }
            });
        }

        /// <summary>
        /// Reads and sets the menu check only; the parent's graph is toggled by the menu click
        /// handler.
        /// </summary>
        public bool ShowProfitChart {
            get {
                return showPLGraphToolStripMenuItem.Checked;
            }
            set {
                showPLGraphToolStripMenuItem.Checked = value;
            }
        }

        /**
         * Installs the columns for the grid.
         */
        private void InstallColumns() {
            // Creates one grid column per definition except TradingEnabled, hidden until
            // ApplyVisibleColumns shows the chosen ones. The Strategy column wraps text and all
            // others stay on one line. Each column is registered in three maps keyed by its
            // ColumnInfo, so a definition appearing twice would throw in Add.
            RowDataHelper.SetGridDefaults(dataGridView1);
            _columnInfosMap.Clear();
            foreach (ColumnInfo columnInfo in _columns.ToList()) {
                if(columnInfo.InternalCode != "TradingEnabled"){
                    columnInfo.UseEmptyColor = false;
                    DataGridViewColumn column = DataCell.GetColumn(
                                        columnInfo,
                                        _connectionMaster, 
                                        this, 
                                        null, 
                                        false,
                                        CreateGraphics(), 
                                        Font,
                                        DataCell.SymbolPlusLayoutType.FontDefinedByColumnInfo);
                    RowDataHelper.SetHeaderCellDefaults(column.HeaderCell);
                    if(columnInfo.InternalCode == "Strategy"){
                        column.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                    } else {
                        column.DefaultCellStyle.WrapMode = DataGridViewTriState.False;
                    }

                    column.Visible = false;
                    _dataGridViewColumns.Add(columnInfo, column);
                    _dataGridViewColumnsNames.Add(columnInfo, column);
                    dataGridView1.Columns.Add(column);
                    _columnInfosMap.Add(columnInfo, column);
                }
            }
        }

        /// <summary>
        /// Returns the live definition list, which lacks TradingEnabled.
        /// </summary>
        public List<ColumnInfo> getColumnInfoList(){
            return _columns;
        }

        /// <summary>
        /// Sets the Profit column to bold in the global font. Header texts must be unique and one
        /// must be Profit, or Add or the indexer throws.
        /// </summary>
        public void RefreshColumns() {
            Dictionary<string, DataGridViewColumn> columnNames = new Dictionary<string, DataGridViewColumn>();
            foreach (DataGridViewColumn column in dataGridView1.Columns) {
                columnNames.Add(column.HeaderText, column);
            }
            columnNames["Profit"].DefaultCellStyle.Font = new Font(GuiEnvironment.FontSettings, FontStyle.Bold);

        }

        /*
         * View trades for selected strategy
         */
        private void viewStrategyTradesToolStripMenuItem_Click(object sender, System.EventArgs e) {
            // Opens a trades window for the last pressed strategy only; with none recorded the
            // item does nothing. The default show-all layout is restored first, if there is one,
            // before trades are added and sorted.
            if (_lastStrategy != null) {

                GuiEnvironment.CLICKED_VIEW_STRATEGY_TRADES = true;
                StrategyTradesForm stf = new StrategyTradesForm(_segmentCode);
                XmlNode layout = AiUtils.GetStrategyTradesFormDefaultLayout(AiUtils.Filter.SHOW_ALL);
                if (null != layout){
                    XmlNode child = layout.FirstChild;
                    stf.Restore(child, false, false, false, "", "", "");
                    stf.RestoredLayout = child;
                }  
                stf.ShowingAllTrades = false;
                stf.CreatedFromContextMenu = true;
                stf.AddStrategyTrades(_lastStrategy.StrategyTrades);
                stf.Strategy = _lastStrategy;
                stf.DoSorting();
                stf.Show();
            }
        }

        /*
         * View all trades for all available strategies
         */
        private void viewAllTradesToolStripMenuItem_Click(object sender, EventArgs e) {
            // Opens a trades window over every loaded strategy's trades, laid out with the default
            // show-all layout.
            GuiEnvironment.CLICKED_VIEW_ALL_TRADES = true;
            StrategyTradesForm stf = new StrategyTradesForm(_segmentCode);
            XmlNode layout = AiUtils.GetStrategyTradesFormDefaultLayout(AiUtils.Filter.SHOW_ALL);
            if (null != layout){
                XmlNode child = layout.FirstChild;
                stf.Restore(child, false, false, false, "", "", "");
                stf.RestoredLayout = child;
            }  
            stf.ShowingAllTrades = true;
            stf.CreatedFromContextMenu = true; 
            foreach (AIStrategy strategy in _strategies.ToList()) {
                stf.AddStrategyTrades(strategy.StrategyTrades);
            }
            stf.Text = "Strategy Trades - All";
            stf.DoSorting();
            stf.Show();
        }

        /// <summary>
        /// Like View All but with the show-open default layout, its own title and ShowingAllTrades
        /// off; every strategy's trades are still added.
        /// </summary>
        private void viewOpenTradesToolStripMenuItem_Click(object sender, EventArgs e) {
            GuiEnvironment.CLICKED_VIEW_STRATEGY_TRADES = true;
            StrategyTradesForm stf = new StrategyTradesForm(_segmentCode);
            XmlNode layout = AiUtils.GetStrategyTradesFormDefaultLayout(AiUtils.Filter.SHOW_OPEN);
            if (null != layout){
                XmlNode child = layout.FirstChild;
                stf.Restore(child, false, false, false, "", "", "");
                stf.RestoredLayout = child;
            }  
            stf.ShowingAllTrades = false;
            stf.CreatedFromContextMenu = true; 
            foreach (AIStrategy strategy in _strategies.ToList()) {
                stf.AddStrategyTrades(strategy.StrategyTrades);
            }
            stf.Text = "Strategy Trades - Open";
            stf.DoSorting();
            stf.Show();
        }

        /// <summary>
        /// Closed-trades counterpart, using the show-closed default layout.
        /// </summary>
        private void viewClosedTradesToolStripMenuItem_Click(object sender, EventArgs e) {
            GuiEnvironment.CLICKED_VIEW_STRATEGY_TRADES = true;
            StrategyTradesForm stf = new StrategyTradesForm(_segmentCode);
            XmlNode layout = AiUtils.GetStrategyTradesFormDefaultLayout(AiUtils.Filter.SHOW_CLOSED);
            if (null != layout){
                XmlNode child = layout.FirstChild;
                stf.Restore(child, false, false, false, "", "", "");
                stf.RestoredLayout = child;
            }  
            stf.ShowingAllTrades = false;
            stf.CreatedFromContextMenu = true; 
            foreach (AIStrategy strategy in _strategies.ToList()) {
                stf.AddStrategyTrades(strategy.StrategyTrades);
            }
            stf.Text = "Strategy Trades - Closed";
            stf.DoSorting();
            stf.Show();
        }

        public Dictionary<ColumnInfo, DataGridViewColumn> getDataGridViewColumnMap() {
            return _dataGridViewColumns;
        }

        /**
         * Set the last clicked strategy upon right click, to be used for the context menu actions.
         */
        private void SetLastStrategy(int rowIndex) {
            // Takes the strategy stored in the row's "object" entry; the cast throws if the entry
            // holds another type.
            AIStrategy strategy = (AIStrategy)_rowDatas[rowIndex].GetAsObject("object");
            _lastStrategy = strategy;
        }

        /// <summary>
        /// Any mouse button on a data cell selects it and records its strategy, so a right click
        /// sets the strategy the context menu acts on. Header presses change nothing.
        /// </summary>
        private void dataGridView1_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e) {
            int rowIndex = e.RowIndex;
            int colIndex = e.ColumnIndex;
            if (e.RowIndex != -1) {
                dataGridView1.Rows[rowIndex].Cells[colIndex].Selected = true;
                SetLastStrategy(rowIndex);
            }
        }

        /// <summary>
        /// On right release, the per-strategy item is shown with the strategy's name only over a
        /// data cell with a strategy recorded; elsewhere it is hidden.
        /// </summary>
        private void dataGridView1_MouseUp(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Right) {
                DataGridView.HitTestInfo hti = dataGridView1.HitTest(e.X, e.Y);
                if (hti.Type == DataGridViewHitTestType.Cell && hti.RowIndex >= 0 && _lastStrategy != null) {
                    viewStrategyTradesToolStripMenuItem.Visible = true;
                    viewStrategyTradesToolStripMenuItem.Text = "View Trades for: " + _lastStrategy.Strategy;
                } else {
                    viewStrategyTradesToolStripMenuItem.Visible = false;
                }
            }
        }

        public DataGridView getDataGridView() {
            return dataGridView1;
        }

        /// <summary>
        /// Setting true checks the menu item; setting false leaves the check as it is.
        /// </summary>
        public bool Pinned {
            get {
                return _pinned;
            }
            set {
                _pinned = value;
                if (_pinned) {
                    pinnedToolStripMenuItem.Checked = true;
                }
            }
        }

        /// <summary>
        /// Setting true checks the menu item and asks the parent form to show its strategy menu;
        /// Parent is dereferenced then, so the grid must be placed. Setting false changes only the
        /// field.
        /// </summary>
        public bool ShowToolStrip {
            get {
                return _showingToolStrip;
            }
            set {
                _showingToolStrip = value;
                if (_showingToolStrip) {
                    showStrategyToolStripMenuItem.Checked = true;
                    Control p = (Parent.Parent.Parent as Control);
                    if(p is AIStrategyForm){
                        ((AIStrategyForm)p).showHideStrategyMenu(showStrategyToolStripMenuItem.Checked);
                    }
                }
            }
        }

        /// <summary>
        /// CheckOnClick has already toggled the item, so its state is the new value.
        /// </summary>
        private void pinnedToolStripMenuItem_Click(object sender, EventArgs e) {
            _pinned = pinnedToolStripMenuItem.Checked;
        }

        /// <summary>
        /// Saves the parent form's layout as DEFAULT_AIGRID.WTI in the layout directory.
        /// </summary>
        private void saveAsDefaultToolStripMenuItem_Click(object sender, EventArgs e){
            Control p = (Parent.Parent.Parent as Control);
            if (p is AIStrategyForm) {
                AIStrategyForm aiForm = (AIStrategyForm)p;
                string defaultLocation = _layoutManager.Directory + @"\" + _defaultFileName;
                _layoutManager.SaveOne(aiForm, defaultLocation);
            }
        }

        private const string _defaultFileName = "DEFAULT_AIGRID.WTI";
        bool _pinned = false;
        bool _showingToolStrip = false;
        bool _showingPandLGraph = false;
        AiDataManager _aiDataManager;
        IAiData _aiDataMain;
        /// <summary>
        /// Per-segment data sources this grid is subscribed to, keyed by segment and rebuilt on
        /// each segment reply.
        /// </summary>
        Dictionary<AiSegment, IAiData> _aiSegmentData = new Dictionary<AiSegment, IAiData>();
        string _linkChannel = SymbolLinkChannels.DefaultLinkChannel;
        List<AiSegment> _availableSegments = new List<AiSegment>();
        /// <summary>
        /// For each requested segment, whether its strategy XML has arrived; drives
        /// StrategiesLoaded.
        /// </summary>
        Dictionary<AiSegment, bool> _receivedStrategies = new Dictionary<AiSegment, bool>();
        /// <summary>
        /// Highest update epoch seen; a higher one forces a full reload.
        /// </summary>
        private int _lastReceivedEpoch = 0;
        string _lastWindowId = "";
        /// <summary>
        /// CSV held back by a newer epoch until the reload that follows it has run.
        /// </summary>
        string _queuedMessage = "";
        string _strategyXml = "";
        /// <summary>
        /// Grid column for each installed definition, used to find real-time columns by index.
        /// </summary>
        Dictionary<ColumnInfo, DataGridViewColumn> _columnInfosMap = new Dictionary<ColumnInfo, DataGridViewColumn>();
        ConfigurationWindowManager _configWindowManager;
        /// <summary>
        /// Strategy under the mouse and whether the mouse is over a header, kept by the enter and
        /// leave handlers for the click handler.
        /// </summary>
        private AIStrategy _currentAIStrategy;
        private bool _hoveringOnHeader = false;

        /// <summary>
        /// Stores the toggled state and shows or hides the parent's strategy menu; without an
        /// AIStrategyForm parent nothing changes, not even the field.
        /// </summary>
        private void showStrategyToolStripMenuItem_Click(object sender, EventArgs e){
            Control p = (Parent.Parent.Parent as Control);
            if(p is AIStrategyForm){
                AIStrategyForm aiForm = (AIStrategyForm)p;
                _showingToolStrip = showStrategyToolStripMenuItem.Checked;
                aiForm.showHideStrategyMenu(showStrategyToolStripMenuItem.Checked);
            }
        }

        /// <summary>
        /// Opens the column chooser with the current visible and all columns. Unless canceled, the
        /// chosen columns are applied with six always kept visible.
        /// </summary>
        private void columnsStripMenuItem_Click(object sender, EventArgs e){
            TraditionalConfigWindowWrapper tw = new TraditionalConfigWindowWrapper(ConfigurationType.AiGrid, _connectionMaster);
            tw.VisibleCustomColumns = RowDataHelper.GetVisibleColumns(_dataGridViewColumns);
            tw.AllCustomColumns = RowDataHelper.GetAllColumns(_dataGridViewColumns);
            tw.ShowIt();
            string[] mustBeVisible = new string[6] { "Strategy", "Profit", "L/S", "Last Symbol", "Last Signal Time", "Time Stop" };
            if (!tw.CanceledAIColumnConfig)
            {
                RowDataHelper.ApplyVisibleColumns(mustBeVisible, _columns, tw.VisibleCustomColumns, _dataGridViewColumnsNames);
            }
        }

        /// <summary>
        /// After each binding pass, copies every row's mark onto its grid row; hides are wrapped in
        /// suspended binding, as in updateActiveStrategies.
        /// </summary>
        private void dataGridView1_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e){
            foreach(DataGridViewRow row in dataGridView1.Rows){
                RowData data = (RowData)row.DataBoundItem;
                if(!data.IsVisible()){
                    _currencyManager1.SuspendBinding();
                    row.Visible = data.IsVisible();
                    _currencyManager1.ResumeBinding();
                }else{
                    row.Visible = data.IsVisible();
                }
            }
        }

        /// <summary>
        /// Stores the toggled state and shows or hides the parent's profit and loss graph.
        /// </summary>
        private void showPLGraphToolStripMenuItem_Click(object sender, EventArgs e){
            Control p = (Parent.Parent.Parent as Control);
            if(p is AIStrategyForm){
                AIStrategyForm aiForm = (AIStrategyForm)p;
                _showingPandLGraph = showPLGraphToolStripMenuItem.Checked;
                aiForm.showHidePandLGraph(showPLGraphToolStripMenuItem.Checked);
            }
        }

        /// <summary>
        /// Tracks whether the pointer is on a header and which strategy is under it; a row without
        /// an "object" entry throws, which is swallowed.
        /// </summary>
        private void dataGridView1_CellMouseEnter(object sender, DataGridViewCellEventArgs e){
            _hoveringOnHeader = e.RowIndex == -1;
            if(e.RowIndex != -1){
                try{
                    RowData d = dataGridView1.Rows[e.RowIndex].DataBoundItem as RowData;
                    if (d != null) { 
                        AIStrategy currStrat = d.Data["object"] as AIStrategy;
                        if(currStrat != null){
                            _currentAIStrategy = currStrat;
                        }
                    }
                }catch(Exception ex) { ex.ToString(); }
            }
        }

        private void dataGridView1_CellMouseLeave(object sender, DataGridViewCellEventArgs e){
            _hoveringOnHeader = false;
            _currentAIStrategy = null;
        }

        /// <summary>
        /// A click landing neither on a header nor on a strategy row clears the selection.
        /// </summary>
        private void dataGridView1_Click(object sender, EventArgs e){
            if (!_hoveringOnHeader && _currentAIStrategy == null) {
                dataGridView1.ClearSelection();
            }
        }

        /// <summary>
        /// Asks the layout manager to duplicate the parent form.
        /// </summary>
        private void duplicateToolStripMenuItem_Click(object sender, EventArgs e){
            Control p = (Parent.Parent.Parent as Control);
            if (p is AIStrategyForm) {
                AIStrategyForm grid = (AIStrategyForm)p;
                LayoutManager.Instance().Duplicate(grid);
            }
        }

        /// <summary>
        /// Rebuilds the link channel submenu on each opening so the check follows _linkChannel.
        /// Each item takes the channel's colour as background and a contrasting text colour from
        /// GradientInfo.AltColor. The dock-window channel is left out when the parent form has no
        /// dock window id.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e) {
            symbolLinkingToolStripMenuItem.DropDown.Items.Clear();
            bool isDockable = string.IsNullOrEmpty(GuiEnvironment.GetDockWindowID(this.ParentForm));
            foreach (var channel in SymbolLinkChannels.Channels) {
                if (channel.Key == SymbolLinkChannels.DockWindowChannel && isDockable)
                    continue;
                // Since C# 5 each foreach iteration gets its own loop variable, so each item sets
                // its own channel.
                var channelItem = new ToolStripMenuItem(channel.Key, null, (object s, EventArgs ev) => SetLinkChannel(channel.Key));
                channelItem.BackColor = channel.Value;
                Color altColor = GradientInfo.AltColor(channel.Value);
                channelItem.ForeColor = altColor;
                channelItem.Checked = _linkChannel == channel.Key;
                symbolLinkingToolStripMenuItem.DropDown.Items.Add(channelItem);
            }
        }

        /// <summary>
        /// Stores the channel used for outgoing links and updates the icon on the form reached
        /// through TableLayoutPanel, CustomPanel and AIStrategyForm parents; with another parent
        /// chain only the field changes.
        /// </summary>
        public void SetLinkChannel(string linkChannel) {
            _linkChannel = linkChannel;
            var tlpLayout = this.Parent as TableLayoutPanel;
            if (tlpLayout != null) {
                var customPanel = tlpLayout.Parent as CustomPanel;
                if (customPanel != null) {
                    var control = customPanel.Parent as AIStrategyForm;
                    if (control != null)
                        control.SetLinkChannelIcon(linkChannel);
                }
            }
        }

        public string GetLinkChannel() {
            return _linkChannel;
        }
    }
}
