/*
 * Hosts a strategy grid for one market segment beside a profit chart, a profit total and two
 * pop-up checked lists that narrow which strategies the grid and the figures cover. The grid's
 * StrategiesLoaded event fills the strategy list. Its GridDataUpdated event, like each check
 * change, runs doRowHiding to rebuild the shared filtered lists before chart and totals are
 * recomputed through GetFilteredStrategies. Checked filters are kept by position, so the item
 * order set in loadFilterComboBox ties the exclusion handler, SaveLayout and Restore together. A
 * restore rule builds the form and then calls Restore, and a one-second timer refreshes the title
 * until the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.TIProGUI;
using CyleNia.XML;
using CyleNia.TIProGUI.AI;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;

using System.Windows.Forms.DataVisualization.Charting;

namespace AIStrategyWindow
{
    /// <summary>
    /// Most interface members delegate to _strategyGrid, which exists from the constructor until
    /// FormClosing sets it to null.
    /// </summary>
    public class AIStrategyForm : Form, ISaveLayout, ISnapToGrid, IAccountStatusChanged, IFont, IRowSelect, IContextMenuStrip, IHaveGrids, ISymbolLinkingChannel
    {
        /// <summary>
        /// Created in the constructor for the segment code it is given. It supplies the strategy
        /// list, column map, sort state and display flags, and its two events drive the filter and
        /// chart refreshes.
        /// </summary>
        private AIStrategyGrid _strategyGrid;
        /// <summary>
        /// Looked up by the empty connection name, as the grid's connection is. SetAuthorizedStatus
        /// reads its login status, so it must be set before that call.
        /// </summary>
        private IConnectionMaster _connectionMaster;
        /// <summary>
        /// Layout key shared by the restore rule, LayoutManager.SaveBase, the icon cache and the
        /// column state, so saved layouts are found again only while this value stays the same.
        /// </summary>
        private const string FORM_TYPE = "AI_FORM";
        /// <summary>
        /// Added to the font height when selectTheFont sizes the top bar row. For example, a font
        /// 13 pixels high gives a row 26 pixels high.
        /// </summary>
        private const float FLOW_LAYOUT_HEIGHT_OFFSET = 13f;
        /// <summary>
        /// Room for the check box glyph, added to a measured text width when a popup list is sized.
        /// </summary>
        private const int CHECKBOX_WIDTH_ADJUSTMENT = 40;

        /// <summary>
        /// Extra height of the drop-down strip over the list it hosts.
        /// </summary>
        private const int CHECKBOX_HEIGHT_ADJUSTMENT = 6;

        /// <summary>
        /// Static, so one cache keyed by FORM_TYPE serves every instance. It is exposed through the
        /// explicit ISaveLayout.WindowIconCache member.
        /// </summary>
        public static readonly WindowIconCache WindowIconCache = new WindowIconCache(FORM_TYPE);

        /// <summary>
        /// Strategy objects checked in the strategy popup, rebuilt in its AfterItemCheck handler.
        /// doRowHiding filters this list into _filteredUserStrategies.
        /// </summary>
        List<AIStrategy> _selectedStrategyList = new List<AIStrategy>();
        /// <summary>
        /// Names of the checked strategies in list order. The strategy combo text is built from its
        /// count and first entry, and getSelectedStrategyNameList hands out this same list.
        /// </summary>
        List<string> _selectedStrategyNameList = new List<string>();
        /// <summary>
        /// The checked filters applied to every strategy in the grid. GetFilteredStrategies returns
        /// it when filters are checked but no strategy is.
        /// </summary>
        List<AIStrategy> _filteredAllAIStrategyList = new List<AIStrategy>();
        /// <summary>
        /// The checked filters applied to the picked strategies. It is empty while no strategy is
        /// picked, which is why GetFilteredStrategies falls back to _filteredAllAIStrategyList
        /// then.
        /// </summary>
        List<AIStrategy> _filteredUserStrategies = new List<AIStrategy>();

        /// <summary>
        /// Text of the checked filter items. computeFilteredStrategies and updateFilterComoboxText
        /// match it against the constants below by exact string.
        /// </summary>
        List<string> _selectedFilterNamesList = new List<string>();

        /// <summary>
        /// These four strings serve both as the visible filter items and as the keys that
        /// computeFilteredStrategies tests, so one constant controls both uses.
        /// </summary>
        private const string LONGS = "All Long Strategies";
        private const string SHORTS = "All Short Strategies";
        private const string ACTIVE_STRAT = "Active Strategies";
        private const string INACTIVE_STRAT = "Inactive Strategies";
        /// <summary>
        /// These four appear only as the filter combo text when two filters are checked.
        /// </summary>
        private const string ACTIVE_LONGS = "Active Long Strategies";
        private const string ACTIVE_SHORTS = "Active Short Strategies";
        private const string INACTIVE_LONGS = "Inactive Long Strategies";
        private const string INACTIVE_SHORTS = "Inactive Short Strategies";

        /// <summary>
        /// Each list is built once and reused. The combo click handlers host it in a new
        /// ToolStripDropDown on each click, so check states carry over between popups.
        /// </summary>
        CustomCheckedListBox _strategiesCheckedListBox = new CustomCheckedListBox();
        CustomCheckedListBox _filtersCheckedListBox = new CustomCheckedListBox();

        /// <summary>
        /// The single link on linkLabel, added in the constructor. Its LinkData is rewritten before
        /// a click is followed.
        /// </summary>
        private LinkLabel.Link _link;

        /// <summary>
        /// Marketing text read from the configuration for the current culture, "***" when absent.
        /// SetAuthorizedStatus shows it again whenever it hides the grid for a missing
        /// authorization.
        /// </summary>
        private string message = XmlHelper.PropertyForCulture(XmlHelper.Node(GuiEnvironment.XmlConfig, "MARKETING_MESSAGE"), "TEXT", "***");
        /// <summary>
        /// One instance serves both SaveLayout and Restore. In Restore its _columnOrder count is
        /// compared with the grid's column count to decide whether saved visibility is applied.
        /// </summary>
        private ColumnListState _columnListState = new ColumnListState();

        /// <summary>
        /// Margin in pixels left between the form and the working area edge when the constructor
        /// narrows an oversized window.
        /// </summary>
        private const int SPACING = 10;

        /// <summary>
        /// Static reference set to the most recently constructed form.
        /// </summary>
        public static AIStrategyForm AI_STRAT_FORM;

        /// <summary>
        /// Prefix of the title that UpdateWindowTitle rebuilds each second.
        /// </summary>
        private string _windowTitle = "AI Strategies";

        /// <summary>
        /// Its ticks call UpdateWindowTitle. FormClosing stops it, detaches the tick handler and
        /// disposes it before the grid is released.
        /// </summary>
        private Timer _refreshTimer = new Timer();

        /// <summary>
        /// Starts true, so title mirroring to a parent form is on until Restore replaces it with
        /// its dockPanelMode argument, which defaults to false.
        /// </summary>
        private bool _dockPanelMode = true;

        /// <summary>
        /// Holds the single grid view added in the constructor, exposed through DataGrids.
        /// </summary>
        private List<DataGridView> _dataGrids = new List<DataGridView>();

        /// <summary>
        /// The three foreground colours for the profit total: neutral grey, green for a gain, red
        /// for a loss.
        /// </summary>
        private Color _defaultProfitColor = Color.FromArgb(217, 217, 217);
        private Color _greenProfitColor = Color.FromArgb(0, 255, 0);
        private Color _redProfitColor = Color.FromArgb(255, 0, 0);

        /// <summary>
        /// Container that owns formSnapper1 and toolTip1, disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private CustomPanel pnlMarketing;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.LinkLabel linkLabel;
        private Informacija.FormSnapper formSnapper1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.ComboBox cboStrategies;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cboFilters;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DataVisualization.Charting.Chart chartPandL;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelPandLChart;
        private System.Windows.Forms.Label labelTotalProfit;
        private System.Windows.Forms.Label labelTotalProfitValue;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelProfitHeader;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelTop;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelSummary;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOpenProfitHeader;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelClosedProfitHeader;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelModeRanker;
        private System.Windows.Forms.Panel panelRiskMode;
        private System.Windows.Forms.Label labelRiskOffValue;
        private System.Windows.Forms.Label labelRiskOffHeading;
        private System.Windows.Forms.Panel panelRiskOffValue;
        private System.Windows.Forms.Label labelProfitPercent;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelConservative;
        private System.Windows.Forms.Label labelIconConservative;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label3;

        /// <summary>
        /// Optional callbacks that let other code extend what SaveLayout writes.
        /// </summary>
        public Action<Form> PreSaveLayoutCode { get; set; }
        public Action<Form, XmlNode> SaveLayoutCode { get; set; }
        /// <summary>
        /// Set by the restore rule to the node this form was rebuilt from, after Restore has
        /// finished.
        /// </summary>
        public XmlNode RestoredLayout { get; set; }

        public enum AiRiskMode { RiskOff, RiskOn, FullRisk };

        /// <summary>
        /// Passed to AiUtils.DrawProfitChart with each redraw.
        /// </summary>
        readonly double MIN_PIXELS_PER_BAR = 5d;
        /// <summary>
        /// Returns the grid's own menu, so FormClosing detaches the layout manager's Opening
        /// handler through this property before the grid reference is dropped.
        /// </summary>
        public ContextMenuStrip MyContextMenuStrip
        {
            get { return _strategyGrid.contextMenuStrip; }
        }

        /// <summary>
        /// Backs IHaveGrids. The field's list is returned, not a copy.
        /// </summary>
        public List<DataGridView> DataGrids
        {
            get
            {
                return _dataGrids;
            }
        }

        /// <summary>
        /// The step order matters: the grid must exist before UpdateWindowTitle, selectTheFont and
        /// SetupProfitChart read it, _connectionMaster must be set before SetAuthorizedStatus uses
        /// it, and the filter items must be loaded before Restore checks them by index.
        /// </summary>
        public AIStrategyForm(string segmentCode)
        {
            InitializeComponent();

            // The grid uses the connection found under the empty name and is told which segment to
            // show. A restored form gets its segment code from the layout.
            _strategyGrid = new AIStrategyGrid(GuiEnvironment.FindConnectionMaster(""), segmentCode);
            // Both handlers are attached before LoadStrategies runs, so a StrategiesLoaded event
            // raised by that load reaches this form.
            _strategyGrid.GridDataUpdated += _strategyGrid_GridDataUpdated;
            _strategyGrid.StrategiesLoaded += _strategyGrid_StrategiesLoaded;
            // Teardown of the timer, chart, grid and popups happens in this handler.
            this.FormClosing += AIStrategyForm_FormClosing;
            _strategyGrid.Dock = DockStyle.Fill;
            // The grid goes into column 1, row 1. Column 0 of that row holds the chart panel.
            tableLayoutPanel1.Controls.Add(_strategyGrid, 1, 1);  //col=1, row=1
            _strategyGrid.Dock = DockStyle.Fill;
            // These fonts are provisional. selectTheFont replaces them with
            // GuiEnvironment.FontSettings later in the constructor.
            _strategiesCheckedListBox.Font = this.Font;
            _filtersCheckedListBox.Font = this.Font;
            // Registers the grid's DataGridView for the DataGrids property.
            _dataGrids.Add(_strategyGrid.getDataGridView());
            // Sets a title at once instead of waiting for the first timer tick.
            UpdateWindowTitle();
            // The text shown when SetAuthorizedStatus hides tableLayoutPanel1.
            lblMessage.Text = message;
            // The link text comes from a second configuration node with the same "***" fallback.
            linkLabel.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(GuiEnvironment.XmlConfig, "MARKETING_MESSAGE_LEARN"), "TEXT", "***");
            _link = new LinkLabel.Link();
            // The URL is the marketing link, then the user's marketing data, then a product
            // parameter, joined with no separator added.
            _link.LinkData = GuiEnvironment.MarketingLink + GuiEnvironment.UserMarketingData + "product=ai";
            linkLabel.Links.Clear();
            linkLabel.Links.Add(_link);
            // With no marketing link configured, the link label stays hidden.
            if (string.IsNullOrEmpty(GuiEnvironment.MarketingLink))
            {
                linkLabel.Visible = false;
            }

            // A second lookup by the same empty name used for the grid.
            _connectionMaster = GuiEnvironment.FindConnectionMaster("");
            SetAuthorizedStatus();
            // Manual placement lets Restore or SetWindowOpeningPosition decide where the window
            // opens.
            this.StartPosition = FormStartPosition.Manual;
            SetSnapToGrid(GuiEnvironment.SnapToGrid);
            _selectedStrategyList.Clear();
            // Asks the grid to load its strategies. The strategy popup is filled when the grid
            // raises StrategiesLoaded, not here.
            LoadStrategies();
            // Fills the filter popup with its four items. Restore runs after the constructor and
            // checks these items by index, so they must exist by then.
            loadFilterComboBox();
            // Shows the designer's single "None" item as the filter combo text.
            cboFilters.SelectedIndex = 0;
            // A drop-down height of 1 suppresses the native list. The click handler shows the
            // checked list popup in its place.
            cboFilters.DropDownHeight = 1;
            // Applies the configured font and resizes both combos. It reads Items[0] of each
            // combo, which the designer provides.
            selectTheFont();
            // Keeps the form no wider than the screen's working area, less a margin of SPACING.
            Rectangle workingArea = Screen.GetWorkingArea(this.Bounds);
            // Only an oversized width is corrected. Height and position stay as they are. Example:
            // with a 1920-pixel working area, a 2000-pixel form becomes 1910 wide.
            if (this.Width > workingArea.Width)
            {
                this.Width = workingArea.Width - SPACING;
            }

            // Styles the chart and shows or hides its column according to the grid's
            // ShowProfitChart flag.
            SetupProfitChart(chartPandL);

            _refreshTimer = new Timer();
            // Refreshes the title once a second so the clock and the trade count stay current.
            _refreshTimer.Interval = 1000;
            _refreshTimer.Tick += _refreshTimer_Tick;
            // From here the title refreshes until FormClosing stops the timer.
            _refreshTimer.Start();
            // The static field holds the most recently constructed instance.
            AI_STRAT_FORM = this;
        }

        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread.
        /// </summary>
        private void _refreshTimer_Tick(object sender, EventArgs e)
        {
            UpdateWindowTitle();
        }

        /// <summary>
        /// For a segment named Main with 12 trades today, the title ends in "(Main)  - 12 trades".
        /// There are two spaces after the parenthesis because both joined pieces carry one. Setting
        /// Text raises TextChanged, which can copy the title to a hosting parent.
        /// </summary>
        private void UpdateWindowTitle()
        {
            MiscHelper.InvokeIfRequired(this, new MethodInvoker(() =>
                {string segmentName = _strategyGrid.SegmentName;
                    // The trade count is the sum of TradesToday over the filtered strategies.
                    this.Text = _windowTitle + " - " + ServerFormats.Now.ToString(GuiEnvironment.AlertDateTimeShortFormat) + " (" + segmentName + ") " + " - " + GetCurrentTradeCount().ToString() + " trades";
                })
            );
        }

        /// <summary>
        /// Runs when the grid finishes loading. The strategy popup is rebuilt from the grid's
        /// current list with each item unchecked, and the combo is reset to show item 0.
        /// </summary>
        private void _strategyGrid_StrategiesLoaded(AIStrategyGrid grid)
        {
            MiscHelper.InvokeIfRequired(this, new MethodInvoker(() =>

            {
                loadStrategyComboBox();
                // Item 0 is the only combo item. It is rewritten to summarise the current
                // selection.
                cboStrategies.SelectedIndex = 0;
                // Suppresses the native list so cboStrategies_Click can show the checked popup in
                // its place, as the constructor does for the filter combo.
                cboStrategies.DropDownHeight = 1;
            }));
        }

        /// <summary>
        /// Handles each data update from the grid. Filters are recomputed from the new TradesToday
        /// values, the grid refreshes its active and open-trade views, and the chart and totals are
        /// redrawn.
        /// </summary>
        private void _strategyGrid_GridDataUpdated(AIStrategyGrid grid)
        {
            try
            {

                // Runs first so that the filtered lists used by the chart and the totals are up to
                // date.
                doRowHiding();
                // These grid refreshes run after doRowHiding has passed the new filtered lists to
                // the grid.
                _strategyGrid.updateActiveStrategies();
                _strategyGrid.updateOpenTradeFormPositions();
                UpdateProfitAndLossChart();
            }
            catch (Exception x)
            {
                // Exceptions from the refresh are swallowed, so a failed update leaves the
                // previous display in place.
                x.ToString();
            }
        }

        /// <summary>
        /// Redraws the chart and the summary from the current filtered strategies. The samples are
        /// gathered before any UI call is made.
        /// </summary>
        private void UpdateProfitAndLossChart()
        {
            // A null result means no filtered strategy has any trade, and the chart is cleared
            // instead of drawn.
            DateTime? firstTradeTime = GetFirstTrade();
            // Non-null means at least one filtered strategy has a trade, so the minute loop has a
            // start time.
            if (firstTradeTime != null)
            {
                // One entry per sampled minute, in time order, passed to AiUtils.DrawProfitChart.
                List<double> profits = new List<double>();

                // Sampling starts at the earliest entry among the filtered strategies, not at the
                // market open.
                DateTime tradeTimePointer = firstTradeTime.Value;
                DateTime tradingMinute = ServerFormats.Now;
                // Market close for the current date in local time. No sample is taken past it,
                // even while the window stays open after the close.
                DateTime marketClose = GuiEnvironment.GetMarketCloseLocalTime(tradingMinute);

                // The cast truncates, so 4.5 minutes becomes 4. With a single trade entered less
                // than two minutes ago the loop never runs, and an empty list is drawn.
                int minuteCounter = (int)(tradingMinute - tradeTimePointer).TotalMinutes;
                // Builds one sample per minute, starting at the earliest entry across the filtered
                // strategies. Sampling stops at market close, or once fewer than two whole minutes
                // remain before now, so the minute in progress is never sampled. For example, a
                // first trade at 9:31 with now at 9:35:30 gives three samples, for 9:31, 9:32 and
                // 9:33. At 9:34 the counter drops to 1 and the loop stops.
                while (tradeTimePointer >= firstTradeTime.Value && tradeTimePointer <= marketClose && tradeTimePointer < tradingMinute && minuteCounter > 1)
                {
                    // Sum of the filtered strategies' full-risk thermograph values at this minute.
                    double profit = GetTotalProfit(tradeTimePointer);
                    profits.Add(profit);
                    // Advancing the pointer also moves the loop's exit test, because minuteCounter
                    // is recomputed from it on the next line.
                    tradeTimePointer = tradeTimePointer.AddMinutes(1);
                    minuteCounter = (int)(tradingMinute - tradeTimePointer).TotalMinutes;
                }

                // The samples are computed on the calling thread, and only the drawing is sent to
                // the UI thread.
                MiscHelper.InvokeIfRequired(this, new MethodInvoker(() =>
                {
                    // AiUtils draws the collected samples, given MIN_PIXELS_PER_BAR.
                    AiUtils.DrawProfitChart(chartPandL, profits, MIN_PIXELS_PER_BAR);
                    // The total and its colour are refreshed in the same UI call as the chart, so
                    // they read the same filtered lists.
                    SetProfitSummaryValues();
                    SetProfitPercentLabel();
                }));
            }
            else
            {
                MiscHelper.InvokeIfRequired(this, new MethodInvoker(() =>
                {
                    // With no trades the chart is cleared, but the total and the sizing text are
                    // still refreshed, so an empty selection shows $0.00 in grey.
                    AiUtils.ClearProfitChart(chartPandL);
                    SetProfitSummaryValues();
                    SetProfitPercentLabel();
                }));
            }
        }

        /// <summary>
        /// Sets the line under the chart that states the position sizing behind the profit figures.
        /// </summary>
        private void SetProfitPercentLabel()
        {
            // A new bold Font is built from the label's current font on each call.
            labelProfitPercent.Font = new Font(labelProfitPercent.Font, FontStyle.Bold);
            labelProfitPercent.ForeColor = Color.White;
            // A zero height with a fixed width makes the auto-sized label wrap at the chart
            // panel's width.
            labelProfitPercent.MaximumSize = new Size(tableLayoutPanelPandLChart.Width, 0);
            labelProfitPercent.AutoSize = true;

            // Stays empty for a sizing type that matches none of the three cases below.
            string text = "";

            // Example: with ByShares and 100 shares per trade the label reads "On 100 shares per
            // trade".
            if (GuiEnvironment.AiPositionSizingType == GuiEnvironment.AiPositionSizing.ByShares)
            {
                text = "On " + GuiEnvironment.AiSharesPerTrade.ToString() + " shares per trade";
            }
            else if (GuiEnvironment.AiPositionSizingType == GuiEnvironment.AiPositionSizing.ByDollars)
            {
                // With ByDollars and 5000 dollars the text is "On $5000 per trade". The value is
                // written without group separators, unlike the profit total.
                text = "On $" + GuiEnvironment.AiDollarsPerTrade.ToString() + " per trade";
            }
            else if (GuiEnvironment.AiPositionSizingType == GuiEnvironment.AiPositionSizing.RiskDollars)
            {
                text = "On $" + GuiEnvironment.AiRiskDollars.ToString() + " risk based on stop loss per trade";
            }

            if (!string.IsNullOrEmpty(text))
            {
                // The leading newline puts a blank line under the chart. When the sizing type
                // matches none of the three cases, the previous text is kept.
                labelProfitPercent.Text = Environment.NewLine + text;
            }
        }

        /// <summary>
        /// Marshals to the UI thread, then sets the formatted total and its colour.
        /// </summary>
        private void SetProfitSummaryValues()
        {
            MiscHelper.InvokeIfRequired(this, new MethodInvoker(() =>
                {
                    labelTotalProfitValue.Text = GetCurrentProfitDisplay();

                    SetProfitSummaryColors();
                }));
        }

        /// <summary>
        /// Recomputes the sum instead of parsing the label, so the text and the colour come from
        /// two separate sums over the same filtered list.
        /// </summary>
        private void SetProfitSummaryColors()
        {
            // The colour follows the sign of the summed FullRiskProfit over the filtered
            // strategies: green above zero, red below, grey at exactly zero.
            double profit = GetCurrentProfitFullRiskDollars();

            if (profit > 0)
            {
                labelTotalProfitValue.ForeColor = _greenProfitColor;
            }
            else if (profit < 0)
            {
                labelTotalProfitValue.ForeColor = _redProfitColor;
            }
            else
            {
                labelTotalProfitValue.ForeColor = _defaultProfitColor;
            }
        }

        private void SetProfitSummaryLabels()
        {
            MiscHelper.InvokeIfRequired(this, new MethodInvoker(() =>
                {
                    labelTotalProfit.Text = "Profit";
                }));
        }

        /// <summary>
        /// A loss keeps the minus after the dollar sign, so -250 shows as $-250.00.
        /// </summary>
        private string GetCurrentProfitDisplay()
        {
            // N2 gives two decimals with group separators, so 1234.5 shows as $1,234.50 under a
            // culture that uses commas.
            return "$" + GetCurrentProfitFullRiskDollars().ToString("N2");
        }

        /// <summary>
        /// An empty filtered list gives 0, which SetProfitSummaryColors shows in grey.
        /// </summary>
        private double GetCurrentProfitFullRiskDollars()
        {
            double fullDollars = 0;
            // Uses the same filter choice as every other figure on the form.
            List<AIStrategy> runStrategies = GetFilteredStrategies();

            foreach (AIStrategy strategy in runStrategies)
            {
                fullDollars = fullDollars + strategy.FullRiskProfit;
            }

            return fullDollars;
        }

        /// <summary>
        /// Returns a percentage from 0 to 100.
        /// </summary>
        private double GetCurrentWinProfitFullRiskPercent()
        {
            int winCount = 0;
            double winPercent = 0;
            int tradeCount = 0;
            List<AIStrategy> runStrategies = GetFilteredStrategies();

            foreach (AIStrategy strategy in runStrategies)
            {
                // Every trade is counted. A trade counts as a win when its strategy's
                // FullRiskProfit is positive, whatever that trade's own result is. For example,
                // strategy A with 3 trades and positive profit and strategy B with 1 trade and a
                // loss give 3 wins out of 4, which is 75.
                foreach (StrategyTrade trade in strategy.StrategyTrades.ToList())
                {
                    tradeCount++;

                    if (strategy.FullRiskProfit > 0)
                    {
                        winCount++;
                    }
                }
            }

            // With no trades the percentage stays at 0 instead of dividing by zero.
            if (tradeCount > 0)
            {
                // Example: 3 wins out of 4 trades gives 0.75 times 100, which is 75.
                winPercent = ((double)winCount / (double)tradeCount) * 100.0;
            }

            return winPercent;
        }

        /// <summary>
        /// Feeds the trade count in the title. Example: two filtered strategies with 4 and 7 trades
        /// today give 11.
        /// </summary>
        private int GetCurrentTradeCount()
        {
            int tradeCount = 0;
            List<AIStrategy> runStrategies = GetFilteredStrategies();

            foreach (AIStrategy strategy in runStrategies)
            {
                tradeCount = tradeCount + strategy.TradesToday;
            }

            return tradeCount;
        }

        /// <summary>
        /// Public reset that ignores the filters. The next GridDataUpdated or check change redraws
        /// from the filtered lists.
        /// </summary>
        public void ClearPLChartRisk()
        {
            AiUtils.ClearProfitChart(chartPandL);
            // Resets the displayed total to plain "0", without the dollar format used by
            // GetCurrentProfitDisplay.
            labelTotalProfitValue.Text = "0";
            labelTotalProfitValue.ForeColor = _defaultProfitColor;
            SetProfitPercentLabel();
        }

        /// <summary>
        /// Decides, inside GetFilteredStrategies, whether the unfiltered grid list applies.
        /// </summary>
        private bool NoFiltering()
        {
            // True only when neither the strategy box nor the filter box has anything checked.
            return _strategiesCheckedListBox.CheckedItems.Count == 0 && _filtersCheckedListBox.CheckedItems.Count == 0;
        }
        /// <summary>
        /// Returns the full grid list only when nothing is checked in either box. With filters
        /// checked but no strategies picked, it returns the filter applied to all strategies.
        /// Otherwise it returns the filter applied to the picked strategies. Every profit, count
        /// and chart figure on this form goes through this choice.
        /// </summary>
        private List<AIStrategy> GetFilteredStrategies()
        {
            // Example: with the short filter checked and no strategy picked, the result is every
            // short strategy in the grid.
            if (NoFiltering())
            {
                // The grid's own list is returned, not a filtered copy.
                return _strategyGrid.getAIStrategies();
            }

            // Filters are checked, but no strategy is picked.
            if (_strategiesCheckedListBox.CheckedItems.Count == 0)
            {
                return _filteredAllAIStrategyList;
            }

            return _filteredUserStrategies;
        }

        /// <summary>
        /// Gives the combined full-risk profit of the filtered strategies at one minute.
        /// UpdateProfitAndLossChart calls it once per sampled minute, and each strategy contributes
        /// its thermograph value for that minute.
        /// </summary>
        private double GetTotalProfit(DateTime tradingMinute)
        {
            List<double> profits = new List<double>();
            double basisTotal = 0;

            List<AIStrategy> runStrategies = GetFilteredStrategies();

            foreach (AIStrategy strategy in runStrategies)
            {
                // Strategies without trades are skipped, since Min over an empty trade list
                // throws.
                if (strategy.StrategyTrades.Count > 0)
                {
                    // Each strategy's thermograph is indexed by minutes since that strategy's own
                    // first entry, not since the global first trade. For example, a first entry at
                    // 9:40 sampled at 9:45 reads Values[5], and it needs at least 6 values.
                    DateTime firstEntryTradeTime = strategy.StrategyTrades.Min(x => x.EntryTime);
                    // Example: an entry at 9:40 and a tradingMinute of 9:45:30 give 5.5 minutes,
                    // which the cast truncates to 5.
                    TimeSpan tsMinutesFromEnteredTrade = tradingMinute - firstEntryTradeTime;
                    int minutesFromEnteredTrade = (int)tsMinutesFromEnteredTrade.TotalMinutes;
                    Thermograph t = strategy.TodayPerformanceFullRisk;
                    // Strategies that had not entered yet at this minute, or whose thermograph is
                    // too short, add nothing to the sum for this minute.
                    if (minutesFromEnteredTrade >= 0 && t != null && t.Values.Count >= minutesFromEnteredTrade + 1)
                    {
                        double strategyTodaysProfitFullRisk = t.Values[minutesFromEnteredTrade];
                        profits.Add(strategyTodaysProfitFullRisk);
                    }

                    foreach (StrategyTrade trade in strategy.StrategyTrades)
                    {
                        basisTotal += trade.EntryPrice;
                    }
                }
            }

            double totalStrategyProfits = 0;

            if (profits.Count > 0)
            {
                totalStrategyProfits = profits.Sum();
            }

            // Returns 0 when no strategy contributed a value at this minute.
            return totalStrategyProfits;
        }

        /// <summary>
        /// Returns the earliest EntryTime across the filtered strategies that have trades, or null
        /// when none has any. Example: first entries at 9:40 and 9:33 return 9:33.
        /// </summary>
        private DateTime? GetFirstTrade()
        {
            DateTime? firstEntryTradeTime = null;

            List<AIStrategy> runStrategies = GetFilteredStrategies();

            foreach (AIStrategy strategy in runStrategies)
            {
                // Empty trade lists are skipped because Min on them throws.
                if (strategy.StrategyTrades.Count > 0)
                {
                    // The first strategy with trades sets the starting value. Later ones replace
                    // it only with an earlier time.
                    if (firstEntryTradeTime == null)
                    {
                        firstEntryTradeTime = strategy.StrategyTrades.Min(x => x.EntryTime);
                    }
                    else
                    {
                        if (strategy.StrategyTrades.Min(x => x.EntryTime) < firstEntryTradeTime)
                        {
                            firstEntryTradeTime = strategy.StrategyTrades.Min(x => x.EntryTime);
                        }
                    }
                }
            }

            return firstEntryTradeTime;
        }

        /// <summary>
        /// The rule runs for each saved node of type FORM_TYPE that the layout manager restores,
        /// building a new form from it.
        /// </summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE,
                delegate (XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
                {
                    // No form is created when the saved connection cannot be found.
                    IConnectionMaster connectionMaster = GuiEnvironment.FindConnectionMaster(XmlHelper.Property(description, "CONNECTION", ""));
                    if (null != connectionMaster)
                    {
                        string segmentCode = XmlHelper.Property(description, "SEGMENT_NAME", "");
                        // SEGMENT_NAME takes priority. SEGMENT_CODE is read only when the name is
                        // empty, and it falls back to "all".
                        if (segmentCode == "")
                        {
                            segmentCode = XmlHelper.Property(description, "SEGMENT_CODE", "all");
                        }
                        try
                        {
                            // The constructor starts the grid load and the title timer before
                            // Restore applies the saved settings.
                            AIStrategyForm form = new AIStrategyForm(segmentCode);
                            // Restore runs after the constructor, so saved filters and column
                            // state override the defaults set there.
                            form.Restore(description, ignorePosition, cascadePosition, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
                            form.RestoredLayout = description;
                        }
                        catch (Exception x)
                        {
                            // Failures in construction or Restore stop here, so the restore rule
                            // returns normally.
                            string y = x.StackTrace;
                        }
                    }
                }
            );
        }

        /// <summary>
        /// SaveLayout uses this to find each column's InternalCode.
        /// </summary>
        private ColumnInfo GetKeyFromValue(DataGridViewColumn col)
        {
            // Reverse lookup by value over the column map. The first matching key wins, and null
            // is returned when the column is not in the map.
            var pairs = _strategyGrid.getDataGridViewColumnMap().Where(x => x.Value == col).Select(pair => pair.Key);
            var array = pairs.ToArray();

            return array.Length > 0 ? array[0] : null;
        }

        /// <summary>
        /// Writes the layout node: base window data, grid flags, column state, sort settings,
        /// per-column visibility with header text and internal code, and the checked filter
        /// indices. Restore reads the same names.
        /// </summary>
        public void SaveLayout(XmlNode parent)
        {
            // PreSaveLayoutCode runs before the base node exists. SaveLayoutCode runs after it, so
            // it can write into the child node.
            if (PreSaveLayoutCode != null) PreSaveLayoutCode(this);
            XmlNode child = LayoutManager.SaveBase(parent, this, FORM_TYPE, null);
            // Created before SaveLayoutCode runs, and filled with one VISIBILITY node per column
            // at the end.
            XmlNode columns = XmlHelper.NewNode(child, "COL_HEADERS");
            if (SaveLayoutCode != null) SaveLayoutCode(this, child);
            // Grid display flags. Restore reads them back with a default of false.
            XmlHelper.SetProperty(child, "PINNED", _strategyGrid.Pinned);
            XmlHelper.SetProperty(child, "SHOW_TOOL_STRIP", _strategyGrid.ShowToolStrip);
            XmlHelper.SetProperty(child, "SHOW_PROFIT_CHART", _strategyGrid.ShowProfitChart);
            // Read back by the restore rule, not by Restore, and only when SEGMENT_NAME is empty.
            XmlHelper.SetProperty(child, "SEGMENT_CODE", _strategyGrid.SegmentCode);
            // Captures the grid's current column layout into the shared state before writing it.
            _columnListState.LoadFrom(_strategyGrid.getDataGridView());
            _columnListState.SaveTo(XmlHelper.NewNode(child, "COLUMNS"));
            // LOCALSORTENABLED and LOCALSORTTYPE are written unconditionally. Restore parses them
            // with bool.Parse and Enum.Parse.
            XmlHelper.SetProperty(child, "LOCALSORTENABLED", _strategyGrid.LocalSortEnabled);
            // LOCALSORTCODE is written only when a sort column is set. Restore skips the sort step
            // when it is absent or empty.
            if (null != _strategyGrid.getSortByColumn())
            {
                // The value written is ImportSortBy, which Restore compares with each column's
                // InternalCode.
                XmlHelper.SetProperty(child, "LOCALSORTCODE", _strategyGrid.ImportSortBy);
            }
            XmlHelper.SetProperty(child, "LOCALSORTTYPE", _strategyGrid.LocalSortType);

            foreach (DataGridViewColumn column in _strategyGrid.getDataGridView().Columns)
            {
                XmlElement colHeader = XmlHelper.NewNode(columns, "VISIBILITY");
                // Restore matches columns by this header text, so the saved headers act as
                // dictionary keys there.
                XmlHelper.SetProperty(colHeader, "HEADER_NAME", column.HeaderText);
                XmlHelper.SetProperty(colHeader, "IS_VISIBLE", column.Visible);
                var key = GetKeyFromValue(column);
                string keyCode = "";   //For all custom columns such as Custom 1, 2 & 3, there is no key
                if (key != null)
                {
                    keyCode = key.InternalCode;
                }

                // An empty INTERNAL_CODE marks a column that has no entry in the grid's column
                // map.
                XmlHelper.SetProperty(colHeader, "INTERNAL_CODE", keyCode);
            }
            // One FILTER node per checked index, in index order.
            XmlNode filters = XmlHelper.NewNode(child, "FILTERS");
            // Filters are saved by position, so restoring depends on the item order in
            // loadFilterComboBox.
            foreach (int filterIndex in _filtersCheckedListBox.CheckedIndices)
            {
                XmlNode filterElement = XmlHelper.NewNode(filters, "FILTER");
                // Each index is the item's position in the filter list, 0 to 3.
                XmlHelper.SetProperty(filterElement, "INDEX", filterIndex);
            }
        }

        /// <summary>
        /// Applies a saved node in this order: window placement, grid flags, chart visibility,
        /// column state, sort, column visibility and finally the filters, whose processing
        /// recomputes the lists and redraws the chart.
        /// </summary>
        public void Restore(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode = false, string mainDockPanelName = "", string mainDockPanelTitle = "", string dockPanelID = "")
        {
            // Restores the shared window settings, passing the dock panel arguments through.
            LayoutManager.RestoreBase(description, this, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
            // Governs whether later title changes are copied to a parent form.
            _dockPanelMode = dockPanelMode;
            // Missing flags default to false, so a layout without them hides the tool strip and
            // the profit chart.
            _strategyGrid.Pinned = XmlHelper.Property(description, "PINNED", false);
            _strategyGrid.ShowToolStrip = XmlHelper.Property(description, "SHOW_TOOL_STRIP", false);
            _strategyGrid.ShowProfitChart = XmlHelper.Property(description, "SHOW_PROFIT_CHART", false);
            // Applied here because the constructor showed or hid the chart by the grid's defaults.
            showHidePandLGraph(_strategyGrid.ShowProfitChart);
            // Replaces the designer's label text with plain "Profit".
            SetProfitSummaryLabels();
            SetYAxisFormatting(chartPandL);
            _columnListState.LoadFrom(XmlHelper.Node(description, "COLUMNS"));
            // Applies the loaded column state to the grid under FORM_TYPE.
            _columnListState.SaveTo(_strategyGrid.getDataGridView(), FORM_TYPE);

            if (XmlHelper.Property(description, "LOCALSORTENABLED", "") != null)
            {
                // bool.Parse and Enum.Parse throw on malformed values. The exception propagates to
                // the restore rule, which catches it.
                bool result = bool.Parse(XmlHelper.Property(description, "LOCALSORTENABLED", "False"));
                // A missing LOCALSORTENABLED parses the "False" default.
                _strategyGrid.LocalSortEnabled = result;
            }
            if (XmlHelper.Property(description, "LOCALSORTTYPE", "") != null)
            {
                // A missing LOCALSORTTYPE parses the "Descending" default.
                SortType restoreSortType = (SortType)Enum.Parse(typeof(SortType), XmlHelper.Property(description, "LOCALSORTTYPE", "Descending"));
                _strategyGrid.LocalSortType = restoreSortType;
            }

            // Both tests skip a missing or empty sort code.
            if (XmlHelper.Property(description, "LOCALSORTCODE", "") != null && XmlHelper.Property(description, "LOCALSORTCODE", "") != string.Empty)
            {
                string originalSortColumnHeader = XmlHelper.Property(description, "LOCALSORTCODE", "");
                // ImportSortBy holds the saved InternalCode until a matching column is found
                // below.
                _strategyGrid.ImportSortBy = originalSortColumnHeader;
                _strategyGrid.NeedToRestoreSortBy = true;
            }
            // The sort column is looked up by InternalCode. If no column matches, the sort column
            // stays unchanged and no sorting is done.
            if (_strategyGrid.NeedToRestoreSortBy)
            {
                // The grid's column list is searched for the first InternalCode equal to
                // ImportSortBy.
                List<ColumnInfo> columnList = _strategyGrid.getColumnInfoList();

                ColumnInfo restoreColumnInfo = null;
                foreach (ColumnInfo columnInfo in columnList)
                {
                    if (columnInfo.InternalCode == _strategyGrid.ImportSortBy)
                    {
                        restoreColumnInfo = columnInfo;
                        _strategyGrid.SortByColumn = columnInfo;
                        break;
                    }
                }
                if (restoreColumnInfo != null)
                {
                    var grid = _strategyGrid.getDataGridView();
                    // Assumes the grid is bound to a BindingList of RowData. The cast throws for
                    // any other data source.
                    var data = (BindingList<RowData>)grid.DataSource;

                    // Sorts the bound rows by the restored column and direction, then updates the
                    // headers for that column.
                    RowDataHelper.DoSorting(grid, data, restoreColumnInfo, _strategyGrid.LocalSortType);
                    RowDataHelper.FixCellHeaders(grid, columnList, restoreColumnInfo);
                }
            }

            //If the grid now has new columns like AI Path in it, then the cached
            //settings won't include the visibility settings, so skip this step.
            if (_columnListState._columnOrder.Count <= _strategyGrid.getDataGridView().Columns.Count)
            {
                XmlElement columnParent = XmlHelper.Node(description, "COL_HEADERS");
                // Maps saved header text to saved visibility.
                Dictionary<string, bool> columnHeaderToVisibility = new Dictionary<string, bool>();
                foreach (XmlNode columnParentChildNode in XmlHelper.Enum(columnParent))
                {
                    bool isVisible;
                    bool.TryParse(XmlHelper.Property(columnParentChildNode, "IS_VISIBLE", ""), out isVisible);
                    // Dictionary.Add throws if two saved headers share a HEADER_NAME. A missing or
                    // unparsable IS_VISIBLE is read as false.
                    columnHeaderToVisibility.Add(XmlHelper.Property(columnParentChildNode, "HEADER_NAME", ""), isVisible);
                }
                DataGridViewColumnCollection columnCollection = _strategyGrid.getDataGridView().Columns;

                // For layouts saved by the GWT platform, a column is shown exactly when its header
                // appears in the saved list, whatever IS_VISIBLE says.
                if (XmlHelper.Property(description, "PLATFORM", "") == "GWT")
                {
                    // Every column is hidden first, and the saved ones are shown in the next loop.
                    foreach (var column in columnCollection)
                    {
                        ((DataGridViewColumn)column).Visible = false;
                    }

                    foreach (DataGridViewColumn column in columnCollection)
                    {
                        string columnHeader = column.HeaderText;
                        // Example: with headers A and B saved and a grid holding A, B and C, A and
                        // B are shown and C stays hidden.
                        if (columnHeaderToVisibility.ContainsKey(columnHeader))
                        {
                            column.Visible = true;
                        }
                    }
                }
                else
                {
                    // Columns whose header is missing from the saved list keep their current
                    // visibility.
                    foreach (DataGridViewColumn column in columnCollection)
                    {
                        string columnHeader = column.HeaderText;
                        if (columnHeaderToVisibility.ContainsKey(columnHeader))
                        {
                            column.Visible = columnHeaderToVisibility[columnHeader];
                        }
                    }
                }
            }
            // Each restored index is checked and processed in turn. An index outside the four
            // items makes SetItemChecked throw. The ItemCheck exclusion handler is attached only
            // in cboFilters_Click, so it does not run during a restore.
            foreach (XmlElement filterElement in XmlHelper.Enum(XmlHelper.Node(description, "FILTERS")))
            {
                // An element without INDEX reads -1 and is skipped.
                int filterIndex = XmlHelper.Property(filterElement, "INDEX", -1);
                if (filterIndex != -1)
                {
                    _filtersCheckedListBox.SetItemChecked(filterIndex, true);
                    // Runs once per restored index. With two saved filters the lists are rebuilt
                    // twice, and the second pass sees both checks.
                    processCheckedFilter();
                }
            }
        }

        /// <summary>
        /// Shared by the filter AfterItemCheck handler and Restore. It rebuilds the filter names
        /// from the checked items, then refilters, updates the combo text and redraws.
        /// </summary>
        private void processCheckedFilter()
        {
            _selectedFilterNamesList.Clear();
            // Cleared here and then replaced with a new list inside doRowHiding.
            _filteredAllAIStrategyList.Clear();
            try
            {
                // CheckedItems already includes the new state, because this runs from
                // AfterItemCheck or after SetItemChecked.
                foreach (string aCheckedItem in _filtersCheckedListBox.CheckedItems)
                {
                    _selectedFilterNamesList.Add(aCheckedItem);
                }

                doRowHiding();
                // The combo summary follows the new filter names.
                updateFilterComoboxText();

                UpdateProfitAndLossChart();

            }
            catch (Exception x)
            {
                // Errors are swallowed, keeping whatever lists and labels had already been
                // updated.
                x.ToString();
            }
        }

        /// <summary>
        /// Explicit member that returns the static cache.
        /// </summary>
        WindowIconCache ISaveLayout.WindowIconCache
        {
            get
            {
                return WindowIconCache;
            }
        }

        /// <summary>
        /// The pinned state lives on the grid. SaveLayout writes it and Restore reads it back.
        /// </summary>
        public bool Pinned
        {
            get
            {
                return _strategyGrid.Pinned;
            }
            set
            {
                _strategyGrid.Pinned = value;
            }
        }

        /// <summary>
        /// The timer is stopped and unhooked before the grid is closed, so a tick cannot touch a
        /// grid that has been set to null.
        /// </summary>
        private void AIStrategyForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Teardown order: the timer stops first, then the chart is emptied, the grid is closed
            // and unhooked, and the popups are cleared. An exception ends the sequence at the
            // failing step and is swallowed.
            try
            {
                if (_refreshTimer != null)
                {
                    _refreshTimer.Stop();
                    _refreshTimer.Tick -= new System.EventHandler(this._refreshTimer_Tick);
                }
                _refreshTimer.Dispose();
                chartPandL.ChartAreas.Clear();
                chartPandL.Series.Clear();
                // The grid is closed while its events are still attached, and the handlers are
                // removed right after.
                _strategyGrid.Close();
                _strategyGrid.GridDataUpdated -= _strategyGrid_GridDataUpdated;
                _strategyGrid.StrategiesLoaded -= _strategyGrid_StrategiesLoaded;
                // Detached through MyContextMenuStrip while the grid still exists.
                MyContextMenuStrip.Opening -= LayoutManager.Instance().contextMenuStrip_Opening;
                // After this point _strategyGrid is null, and members that use it without a check
                // throw.
                _strategyGrid = null;
                // The popup handlers are removed after the grid is released, and their items are
                // cleared.
                _filtersCheckedListBox.AfterItemCheck -= _filtersCheckedListBox_AfterItemCheck;
                _filtersCheckedListBox.ItemCheck -= _filtersCheckedListBox_ItemCheck;
                _filtersCheckedListBox.Items.Clear();
                _strategiesCheckedListBox.AfterItemCheck -= _strategiesCheckedListBox_AfterItemCheck;
                _strategiesCheckedListBox.Items.Clear();
            }
            catch (Exception x)
            {
                x.ToString();
            }
        }

        /// <summary>
        /// Thin wrapper over the grid's load.
        /// </summary>
        private void LoadStrategies()
        {
            _strategyGrid.LoadStrategies();
        }

        /// <summary>
        /// Each item is the AIStrategy object itself, so the popup shows its ToString text and the
        /// check handler can cast items back.
        /// </summary>
        private void loadStrategyComboBox()
        {
            MiscHelper.InvokeIfRequired(this, new MethodInvoker(() =>
            {
                try
                {
                    var t = _strategyGrid.getAIStrategies();
                    // Clearing also drops any existing check marks.
                    _strategiesCheckedListBox.Items.Clear();
                    foreach (AIStrategy aStrategy in t)
                    {
                        _strategiesCheckedListBox.Items.Add(aStrategy, false);
                    }
                }
                catch (Exception x)
                {
                    // A failure leaves the list partly filled.
                    var b = x.StackTrace;
                }
            }));

        }

        /// <summary>
        /// The four items start unchecked. Restore checks them afterwards by saved index.
        /// </summary>
        private void loadFilterComboBox()
        {
            MiscHelper.InvokeIfRequired(this, new MethodInvoker(() =>
            {
                _filtersCheckedListBox.Items.Clear();
                _filtersCheckedListBox.Items.Add(ACTIVE_STRAT, false);
                _filtersCheckedListBox.Items.Add(INACTIVE_STRAT, false);
                _filtersCheckedListBox.Items.Add(LONGS, false);
                _filtersCheckedListBox.Items.Add(SHORTS, false);
            }));
        }

        /// <summary>
        /// Runs after a strategy check changes. Example: checking A and B gives the names A and B,
        /// the combo shows "2 Strategies", and the chart covers the filtered A and B.
        /// </summary>
        private void _strategiesCheckedListBox_AfterItemCheck(object sender, EventArgs e)
        {
            // Both lists are rebuilt from the checked items each time. Contains prevents the same
            // strategy object from being added twice.
            _selectedStrategyList.Clear();
            _selectedStrategyNameList.Clear();
            try
            {
                // CheckedItems is in list order, not click order, which sets the order of the name
                // list.
                foreach (var checkedItem in _strategiesCheckedListBox.CheckedItems)
                {

                    // Items that are not AIStrategy objects are ignored.
                    AIStrategy strat = checkedItem as AIStrategy;
                    if (strat != null)
                    {

                        _selectedStrategyNameList.Add(strat.Strategy);
                        if (!_selectedStrategyList.Contains(strat))
                        {
                            _selectedStrategyList.Add(strat);
                        }
                    }
                }

                doRowHiding();
                updateStrategyComboboxText();

                UpdateProfitAndLossChart();
            }
            catch (Exception x)
            {
                x.ToString();
            }

        }

        /// <summary>
        /// Example: with one strategy checked the combo shows its name, and with none it shows "All
        /// Strategies".
        /// </summary>
        private void updateStrategyComboboxText()
        {
            MiscHelper.InvokeIfRequired(this, new MethodInvoker(() =>
            {
                // Only Items[0] is rewritten, so the selected index stays 0.
                if (_selectedStrategyNameList.Count == 0)
                {
                    // Only the single item's text changes. The combo is then resized to fit that
                    // text plus the scroll bar width.
                    cboStrategies.Items[0] = "All Strategies";
                }
                else if (_selectedStrategyNameList.Count == 1)
                {
                    cboStrategies.Items[0] = _selectedStrategyNameList[0];
                }
                else
                {
                    // Example: five checked strategies give "5 Strategies".
                    cboStrategies.Items[0] = _selectedStrategyNameList.Count.ToString() + " Strategies";
                }
                // Sized to the new text plus the scroll bar width.
                cboStrategies.Width = TextRenderer.MeasureText(cboStrategies.Items[0].ToString(), cboStrategies.Font).Width + SystemInformation.VerticalScrollBarWidth;

            }));
        }

        /// <summary>
        /// Recomputes both filtered lists from the current selection and filters, then tells the
        /// grid which rows to show.
        /// </summary>
        private void doRowHiding()
        {
            _filteredUserStrategies.Clear();

            _filteredUserStrategies = computeFilteredStrategies(_selectedStrategyList, _selectedFilterNamesList);
            // Both lists are rebuilt on every call, so they reflect current TradesToday values.
            // GetFilteredStrategies reads them, so this must run before any profit or chart
            // update.
            _filteredAllAIStrategyList = computeFilteredStrategies(_strategyGrid.getAIStrategies(), _selectedFilterNamesList);

            // The grid receives both filtered lists and both name lists, and it chooses the rows
            // to show from them.
            _strategyGrid.showTheFilteredStrategies(_filteredUserStrategies, _filteredAllAIStrategyList, _selectedFilterNamesList, _selectedStrategyNameList);
        }

        /// <summary>
        /// Fires after the click has changed the check state.
        /// </summary>
        private void _filtersCheckedListBox_AfterItemCheck(object sender, EventArgs e)
        {
            processCheckedFilter();
        }

        /// <summary>
        /// ItemCheck fires before the new state is applied, so a CurrentValue of Unchecked means
        /// the clicked item is about to become checked.
        /// </summary>
        private void _filtersCheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Indices 0 to 3 follow the order of the items added in loadFilterComboBox: Active,
            // Inactive, Long, Short. Reordering those items breaks this pairing.
            var currentValue = e.CurrentValue;
            // Index of the clicked item, 0 to 3.
            int indexClicked = e.Index;

            // If the Active Strategies option is being checked while the Inactive Strategies option
            // is checked, make sure the Inactive Strategies option is cleared
            if (indexClicked == 0 && currentValue == CheckState.Unchecked && _filtersCheckedListBox.CheckedIndices.Contains(1))
            {
                // Unchecking the partner raises ItemCheck again for that index with CurrentValue
                // Checked, which matches no branch, so the handler does not loop.
                _filtersCheckedListBox.SetItemCheckState(1, CheckState.Unchecked);
                return;
            }
            //Same here for the vice versa.
            if (indexClicked == 1 && currentValue == CheckState.Unchecked && _filtersCheckedListBox.CheckedIndices.Contains(0))
            {
                _filtersCheckedListBox.SetItemCheckState(0, CheckState.Unchecked);
                return;
            }

            //These also apply for the Long and Short Setting options
            if (indexClicked == 2 && currentValue == CheckState.Unchecked && _filtersCheckedListBox.CheckedIndices.Contains(3))
            {
                // Example: with Long checked, the user checks Short. Index 3 arrives Unchecked
                // while index 2 is checked, so Long is cleared and Short becomes checked.
                _filtersCheckedListBox.SetItemCheckState(3, CheckState.Unchecked);
                return;
            }
            if (indexClicked == 3 && currentValue == CheckState.Unchecked && _filtersCheckedListBox.CheckedIndices.Contains(2))
            {
                _filtersCheckedListBox.SetItemCheckState(2, CheckState.Unchecked);
                return;
            }

        }

        /// <summary>
        /// Example: Active alone shows "Active Strategies", and Active with Short shows "Active
        /// Short Strategies".
        /// </summary>
        private void updateFilterComoboxText()
        {

            MiscHelper.InvokeIfRequired(this, new MethodInvoker(() =>
            {
                if (_selectedFilterNamesList.Count == 0)
                {
                    cboFilters.Items[0] = "None";
                }
                else if (_selectedFilterNamesList.Count == 1)
                {
                    cboFilters.Items[0] = _selectedFilterNamesList[0];
                }
                else
                {
                    // The ItemCheck handler keeps Active and Inactive exclusive, and Long and
                    // Short exclusive. When the list was built that way, two names always form one
                    // of these four pairs.
                    if (_selectedFilterNamesList.Contains(ACTIVE_STRAT) && _selectedFilterNamesList.Contains(LONGS))
                    {
                        cboFilters.Items[0] = ACTIVE_LONGS;
                    }
                    else if (_selectedFilterNamesList.Contains(INACTIVE_STRAT) && _selectedFilterNamesList.Contains(LONGS))
                    {
                        cboFilters.Items[0] = INACTIVE_LONGS;
                    }
                    else if (_selectedFilterNamesList.Contains(ACTIVE_STRAT) && _selectedFilterNamesList.Contains(SHORTS))
                    {
                        cboFilters.Items[0] = ACTIVE_SHORTS;
                    }
                    else if (_selectedFilterNamesList.Contains(INACTIVE_STRAT) && _selectedFilterNamesList.Contains(SHORTS))
                    {
                        cboFilters.Items[0] = INACTIVE_SHORTS;
                    }
                }
                // Resized to the new text plus the scroll bar width.
                cboFilters.Width = TextRenderer.MeasureText(cboFilters.Items[0].ToString(), cboFilters.Font).Width + SystemInformation.VerticalScrollBarWidth;
            }));
        }
        /// <summary>
        /// Returns the live list, so callers see later changes, and any change they make alters the
        /// form's selection names.
        /// </summary>
        public List<string> getSelectedStrategyNameList()
        {
            return _selectedStrategyNameList;
        }

        /// <summary>
        /// Handles a click on the marketing link.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // LinkData is rebuilt on each click so current marketing data is used.
            _link.LinkData = GuiEnvironment.MarketingLink + GuiEnvironment.UserMarketingData + "product=ai";

            // Reads the link passed in the event, which is _link, since the constructor leaves it
            // as the label's single link.
            string target = e.Link.LinkData as string;

            // A LinkData that is not a string leaves target null, and nothing starts.
            if (null != target)
            {
                // Starts the target string as a process.
                Process.Start(target);
            }
        }

        /// <summary>
        /// The combined filters are tested before the single ones, so a list holding both a side
        /// and an activity filter applies both. Only one branch applies per strategy. A non-empty
        /// list whose names match no branch yields an empty result.
        /// </summary>
        private List<AIStrategy> computeFilteredStrategies(List<AIStrategy> chosenStrategies, List<string> filterNameList)
        {
            // Example: with the short filter alone and strategies A long and B short, the result
            // holds only B. With an empty filter list, each chosen strategy is copied into the new
            // list.
            List<AIStrategy> filteredList = new List<AIStrategy>();
            foreach (AIStrategy strat in chosenStrategies)
            {
                // The branch taken depends only on filterNameList, so the same branch applies to
                // each strategy in the loop.
                if (filterNameList.Contains(LONGS) && filterNameList.Contains(ACTIVE_STRAT))
                {
                    // In the combined branches "active" means TradesToday is nonzero. The
                    // Active-only branch below uses TradesToday > 0.
                    if (strat.IsLong && strat.TradesToday != 0)
                    {
                        filteredList.Add(strat);
                    }
                }
                else if (filterNameList.Contains(LONGS) && filterNameList.Contains(INACTIVE_STRAT))
                {
                    if (strat.IsLong && strat.TradesToday == 0)
                    {
                        filteredList.Add(strat);
                    }
                }
                else if (filterNameList.Contains(SHORTS) && filterNameList.Contains(ACTIVE_STRAT))
                {
                    if (!strat.IsLong && strat.TradesToday != 0)
                    {
                        filteredList.Add(strat);
                    }
                }
                else if (filterNameList.Contains(SHORTS) && filterNameList.Contains(INACTIVE_STRAT))
                {
                    if (!strat.IsLong && strat.TradesToday == 0)
                    {
                        filteredList.Add(strat);
                    }
                }
                else if (filterNameList.Contains(SHORTS))
                {
                    if (!strat.IsLong)
                    {
                        filteredList.Add(strat);
                    }
                }
                else if (filterNameList.Contains(LONGS))
                {
                    if (strat.IsLong)
                    {
                        filteredList.Add(strat);
                    }
                }
                else if (filterNameList.Contains(ACTIVE_STRAT))
                {
                    if (strat.TradesToday > 0)
                    {
                        filteredList.Add(strat);
                    }
                }
                else if (filterNameList.Contains(INACTIVE_STRAT))
                {
                    if (strat.TradesToday == 0)
                    {
                        filteredList.Add(strat);
                    }
                }
                else if (filterNameList.Count == 0)
                {
                    // With no filters, each chosen strategy passes.
                    filteredList.Add(strat);
                }
            }
            return filteredList;
        }

        /// <summary>
        /// Called on account status changes. It reruns the choice between the grid and the message.
        /// </summary>
        public void onAccountStatusChanged()
        {
            SetAuthorizedStatus();
        }

        /// <summary>
        /// Chooses between the grid panel and the marketing message from the login status and the
        /// authorizations.
        /// </summary>
        private void SetAuthorizedStatus()
        {
            // For an authorized account, the grid is shown only when the "ai" authorization is
            // present and true. Otherwise the marketing message and link show through.
            if (_connectionMaster.LoginManager.AccountStatus == AccountStatus.Authorized)
            {
                // Example: when Authorizations maps "ai" to false, the grid is hidden and the
                // marketing message is shown.
                if (GuiEnvironment.Authorizations.Count != 0 && GuiEnvironment.Authorizations.ContainsKey("ai") && GuiEnvironment.Authorizations["ai"])
                {
                    tableLayoutPanel1.Visible = true;
                }
                else
                {
                    tableLayoutPanel1.Visible = false;
                    lblMessage.Text = message;
                    if (string.IsNullOrEmpty(GuiEnvironment.MarketingLink))
                    {
                        linkLabel.Visible = false;
                    }
                    else
                    {
                        linkLabel.Visible = true;
                    }
                }
            }
            else
            {
                // When the account is not authorized, the message reads "No Connection" and the
                // link is hidden.
                tableLayoutPanel1.Visible = false;
                // Any status other than Authorized gives this text.
                lblMessage.Text = "No Connection";
                linkLabel.Visible = false;
            }
        }

        /// <summary>
        /// The snapper starts disabled in the designer. This turns it on or off.
        /// </summary>
        public void SetSnapToGrid(bool enabled)
        {
            formSnapper1.Enabled = enabled;
            // The Windows 10 size adjustments are applied only when snapping is enabled.
            if (GuiEnvironment.RunningWin10 & enabled)
            {
                // Copies the environment's size adjustments into the snapper.
                formSnapper1.Win10HeightAdjustment = GuiEnvironment.HEIGHT_INCREASE;
                formSnapper1.Win10WidthAdjustment = GuiEnvironment.WIDTH_INCREASE;
            }
        }
        /// <summary>
        /// Hides or shows the top bar with the profit total and the two combos.
        /// </summary>
        public void showHideStrategyMenu(bool isChecked)
        {
            this.tableLayoutPanelTop.Visible = isChecked;
        }

        /// <summary>
        /// Applies GuiEnvironment.FontSettings to the form, the grid, both popups, the context menu
        /// and the labels, then resizes the top row and both combos.
        /// </summary>
        public void selectTheFont()
        {
            this.Font = GuiEnvironment.FontSettings;
            _strategyGrid.getDataGridView().DefaultCellStyle.Font = GuiEnvironment.FontSettings;
            _strategiesCheckedListBox.Font = GuiEnvironment.FontSettings;
            _filtersCheckedListBox.Font = GuiEnvironment.FontSettings;
            _strategyGrid.setContextMenuFont(GuiEnvironment.FontSettings);
            _strategyGrid.RefreshColumns();  //Forces a refresh on custom columns that may have changed
            // A row height of 0 means the top bar is collapsed. It is left collapsed instead of
            // being resized to the font.
            if (tableLayoutPanel1.RowStyles[0].Height != 0f)
                tableLayoutPanel1.RowStyles[0].Height = this.Font.GetHeight() + FLOW_LAYOUT_HEIGHT_OFFSET;
            tableLayoutPanelTop.Font = GuiEnvironment.FontSettings;
            label3.Font = GuiEnvironment.FontSettings;
            tableLayoutPanelProfitHeader.Font = GuiEnvironment.FontSettings;
            tableLayoutPanelOpenProfitHeader.Font = GuiEnvironment.FontSettings;
            tableLayoutPanelClosedProfitHeader.Font = GuiEnvironment.FontSettings;
            flowLayoutPanelSummary.Font = GuiEnvironment.FontSettings;
            flowLayoutPanel1.Font = GuiEnvironment.FontSettings;
            cboStrategies.Font = GuiEnvironment.FontSettings;
            cboFilters.Font = GuiEnvironment.FontSettings;
            label1.Font = GuiEnvironment.FontSettings;
            label2.Font = GuiEnvironment.FontSettings;
            labelTotalProfitValue.Font = GuiEnvironment.FontSettings;
            // Resizes the combos because their text width depends on the new font.
            cboStrategies.Width = TextRenderer.MeasureText(cboStrategies.Items[0].ToString(), cboStrategies.Font).Width + SystemInformation.VerticalScrollBarWidth;
            cboFilters.Width = TextRenderer.MeasureText(cboFilters.Items[0].ToString(), cboFilters.Font).Width + SystemInformation.VerticalScrollBarWidth;
        }

        /// <summary>
        /// Rebuilds the size of the strategy popup and shows it under the combo on each click.
        /// Nothing happens until the list holds at least one strategy.
        /// </summary>
        private void cboStrategies_Click(object sender, EventArgs e)
        {
            if (_strategiesCheckedListBox.Items.Count > 0)
            {
                _strategiesCheckedListBox.BorderStyle = BorderStyle.None;
                // Widths are measured against the grid's current strategy list.
                List<AIStrategy> aDataSource = _strategyGrid.getAIStrategies();
                // Removing before adding keeps exactly one subscription, however often the combo
                // is clicked.
                _strategiesCheckedListBox.AfterItemCheck -= _strategiesCheckedListBox_AfterItemCheck;
                _strategiesCheckedListBox.AfterItemCheck += _strategiesCheckedListBox_AfterItemCheck;
                // A single click toggles an item's check.
                _strategiesCheckedListBox.CheckOnClick = true;
                _strategiesCheckedListBox.Visible = true;
                _strategiesCheckedListBox.Location = new Point(cboStrategies.Left, cboStrategies.Bottom);
                // The width of "All Strategies" is the starting popup width.
                Size fontSize = TextRenderer.MeasureText("All Strategies", _strategiesCheckedListBox.Font);
                int maxEleWidth = fontSize.Width;
                foreach (AIStrategy item in aDataSource)
                {
                    // Example: with a starting width of 80 and items 70 and 120 wide, the popup
                    // becomes 160 wide after the allowance of 40.
                    Size size = TextRenderer.MeasureText(item.ToString(), _strategiesCheckedListBox.Font);
                    // The checkbox allowance is added only when an item is wider than "All
                    // Strategies". If none is wider, the popup is just the header text width.
                    if (size.Width > maxEleWidth)
                        maxEleWidth = size.Width + CHECKBOX_WIDTH_ADJUSTMENT;
                }

                _strategiesCheckedListBox.Width = maxEleWidth;
                // Height is one item row times the item count. GetItemRectangle(0) needs at least
                // one item, which the Count check above ensures.
                _strategiesCheckedListBox.ClientSize = new Size(_strategiesCheckedListBox.ClientSize.Width, _strategiesCheckedListBox.GetItemRectangle(0).Height * _strategiesCheckedListBox.Items.Count);

                // A ToolStripDropDown hosts the checked list so it pops up and closes like a
                // native drop-down.
                ToolStripDropDown strip = new ToolStripDropDown()
                {
                    AutoSize = false,
                    Margin = new Padding(0, 0, 0, 3),
                    Padding = Padding.Empty,
                    Size = new Size(_strategiesCheckedListBox.Width, _strategiesCheckedListBox.Height + CHECKBOX_HEIGHT_ADJUSTMENT)
                };

                // The host is sized to the list, so the strip shows the whole list.
                ToolStripControlHost host = new ToolStripControlHost(_strategiesCheckedListBox)
                {
                    Margin = new Padding(5, 3, 0, 0),
                    AutoSize = false,
                    Size = new Size(_strategiesCheckedListBox.Width, _strategiesCheckedListBox.Height)
                };

                strip.Items.Add(host);
                // Shown just below the combo, aligned with its left edge.
                strip.Show(cboStrategies, 0, cboStrategies.Height);
                strip.Focus();
            }
        }

        /// <summary>
        /// Same popup pattern as the strategy combo, except that it also attaches the ItemCheck
        /// handler that keeps paired filters exclusive.
        /// </summary>
        private void cboFilters_Click(object sender, EventArgs e)
        {
            if (_filtersCheckedListBox.Items.Count > 0)
            {
                _filtersCheckedListBox.BorderStyle = BorderStyle.None;
                _filtersCheckedListBox.AfterItemCheck -= _filtersCheckedListBox_AfterItemCheck;
                _filtersCheckedListBox.AfterItemCheck += _filtersCheckedListBox_AfterItemCheck;
                _filtersCheckedListBox.ItemCheck -= _filtersCheckedListBox_ItemCheck;
                _filtersCheckedListBox.ItemCheck += _filtersCheckedListBox_ItemCheck;
                _filtersCheckedListBox.CheckOnClick = true;
                _filtersCheckedListBox.Visible = true;
                _filtersCheckedListBox.Location = new Point(cboFilters.Left, cboFilters.Bottom);
                // "All Short Strategies" is measured as the widest of the four filter labels.
                Size fontSize = TextRenderer.MeasureText(SHORTS, _filtersCheckedListBox.Font);
                // Example: if "All Short Strategies" measures 110 pixels, the popup is 150 wide.
                int maxEleWidth = fontSize.Width + CHECKBOX_WIDTH_ADJUSTMENT;

                _filtersCheckedListBox.Width = maxEleWidth;
                // Tall enough to show all four items.
                _filtersCheckedListBox.ClientSize = new Size(_filtersCheckedListBox.ClientSize.Width, _filtersCheckedListBox.GetItemRectangle(0).Height * _filtersCheckedListBox.Items.Count);

                ToolStripDropDown strip = new ToolStripDropDown()
                {
                    AutoSize = false,
                    Margin = new Padding(0, 0, 0, 3),
                    Padding = Padding.Empty,
                    Size = new Size(_filtersCheckedListBox.Width, _filtersCheckedListBox.Height + CHECKBOX_HEIGHT_ADJUSTMENT)
                };

                ToolStripControlHost host = new ToolStripControlHost(_filtersCheckedListBox)
                {
                    Margin = new Padding(5, 3, 0, 0),
                    AutoSize = false,
                    Size = new Size(_filtersCheckedListBox.Width, _filtersCheckedListBox.Height)
                };

                strip.Items.Add(host);
                strip.Show(cboFilters, 0, cboFilters.Height);
                strip.Focus();
            }
        }

        /// <summary>
        /// Gives the chart a black background with dark grey borders and grid lines, hides the X
        /// labels and sets the series to time values.
        /// </summary>
        private void SetupProfitChart(Chart chart)
        {
            chart.ChartAreas[0].AxisX.LabelStyle.Enabled = false;
            chart.Series[0].XValueType = ChartValueType.Time;
            chart.BackColor = Color.Black;
            chart.BorderColor = Color.FromArgb(100, 100, 100);
            chart.ChartAreas[0].BackColor = Color.Black;
            chart.ChartAreas[0].BorderColor = Color.FromArgb(55, 55, 55);
            chart.ChartAreas[0].AxisY.LabelStyle.ForeColor = Color.FromArgb(55, 55, 55);
            chart.ChartAreas[0].AxisY.MajorGrid.LineColor = Color.FromArgb(55, 55, 55);
            chart.ChartAreas[0].AxisY.MinorGrid.LineColor = Color.FromArgb(55, 55, 55);
            SetYAxisFormatting(chart);

            // Reads the grid's flag, so the constructor calls this after creating the grid.
            showHidePandLGraph(_strategyGrid.ShowProfitChart);
        }

        /// <summary>
        /// Restore calls this again after loading a layout.
        /// </summary>
        private void SetYAxisFormatting(Chart chart)
        {
            chart.ChartAreas[0].AxisY.LabelStyle.Format = "0.00";
        }

        /// <summary>
        /// Shows or hides the chart panel and resizes column 0 of tableLayoutPanel1 to match.
        /// </summary>
        internal void showHidePandLGraph(bool show)
        {
            tableLayoutPanelPandLChart.Visible = show;

            if (show)
            {
                // Column 0 holds the chart. With AutoSize it fits the chart, and with an absolute
                // width of 0 the column takes no space.
                tableLayoutPanel1.ColumnStyles[0].SizeType = SizeType.AutoSize;
                tableLayoutPanel1.ColumnStyles[0].Width = 0f;
            }
            else
            {
                tableLayoutPanel1.ColumnStyles[0].SizeType = SizeType.Absolute;
                tableLayoutPanel1.ColumnStyles[0].Width = 0f;
            }
        }

        private void AIStrategyForm_Resize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Skips the call once FormClosing has set the grid to null.
        /// </summary>
        public void chooseRowSelect()
        {
            if (_strategyGrid != null)
            {
                _strategyGrid.chooseRowSelect();
            }
        }
        /// <summary>
        /// Applies the opening position only when the window appears after a main menu click.
        /// </summary>
        private void AIStrategyForm_VisibleChanged(object sender, EventArgs e)
        {
            // The flag is cleared on first show, so the opening position is applied only once per
            // menu click.
            if (Visible && GuiEnvironment.CLICKED_MAIN_FORM_MENU)
            {
                // Cleared so that a later show does not move the window again.
                GuiEnvironment.CLICKED_MAIN_FORM_MENU = false;
                GuiEnvironment.SetWindowOpeningPosition(this);
            }
        }
        /// <summary>
        /// Keeps a hosting parent form's title equal to this form's title.
        /// </summary>
        private void AIStrategyForm_TextChanged(object sender, EventArgs e)
        {
            if (_dockPanelMode)
            {
                // In dock panel mode, the window title is mirrored to the hosting parent form.
                Form parent = (Form)this.Parent;
                // Null while the form is not hosted.
                if (parent != null)
                {
                    parent.Text = this.Text;
                }
            }
        }

        /// <summary>
        /// The link channel is kept on the grid.
        /// </summary>
        void ISymbolLinkingChannel.SetLinkChannel(string linkChannel)
        {
            _strategyGrid.SetLinkChannel(linkChannel);
        }

        /// <summary>
        /// Marks the window icon for the channel, with the "AI" prefix.
        /// </summary>
        public void SetLinkChannelIcon(string linkChannel)
        {
            SymbolLinkingChannelsHelper.SetFormIcon(this, "AI", linkChannel);
        }

        string ISymbolLinkingChannel.GetLinkChannel()
        {
            return _strategyGrid.GetLinkChannel();
        }

        /// <summary>
        /// Disposes the designer's components, then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout. pnlMarketing holds tableLayoutPanel1 and the message and
        /// link labels. tableLayoutPanel1 puts the top bar across both columns in row 0 and the
        /// chart panel in row 1, column 0, and the constructor adds the grid to row 1, column 1.
        /// Each combo starts with one item, the risk mode panel starts hidden, and the snapper
        /// starts disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AIStrategyForm));
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            this.pnlMarketing = new CustomPanel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelPandLChart = new System.Windows.Forms.TableLayoutPanel();
            this.chartPandL = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.panelRiskMode = new System.Windows.Forms.Panel();
            this.tableLayoutPanelModeRanker = new System.Windows.Forms.TableLayoutPanel();
            this.panelRiskOffValue = new System.Windows.Forms.Panel();
            this.labelRiskOffValue = new System.Windows.Forms.Label();
            this.flowLayoutPanelConservative = new System.Windows.Forms.FlowLayoutPanel();
            this.labelIconConservative = new System.Windows.Forms.Label();
            this.labelRiskOffHeading = new System.Windows.Forms.Label();
            this.labelProfitPercent = new System.Windows.Forms.Label();
            this.tableLayoutPanelTop = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.cboStrategies = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cboFilters = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.flowLayoutPanelSummary = new System.Windows.Forms.FlowLayoutPanel();
            this.tableLayoutPanelProfitHeader = new System.Windows.Forms.TableLayoutPanel();
            this.labelTotalProfit = new System.Windows.Forms.Label();
            this.labelTotalProfitValue = new System.Windows.Forms.Label();
            this.tableLayoutPanelOpenProfitHeader = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelClosedProfitHeader = new System.Windows.Forms.TableLayoutPanel();
            this.label3 = new System.Windows.Forms.Label();
            this.linkLabel = new System.Windows.Forms.LinkLabel();
            this.lblMessage = new System.Windows.Forms.Label();
            this.formSnapper1 = new Informacija.FormSnapper(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.pnlMarketing.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanelPandLChart.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartPandL)).BeginInit();
            this.panelRiskMode.SuspendLayout();
            this.tableLayoutPanelModeRanker.SuspendLayout();
            this.panelRiskOffValue.SuspendLayout();
            this.flowLayoutPanelConservative.SuspendLayout();
            this.tableLayoutPanelTop.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanelSummary.SuspendLayout();
            this.tableLayoutPanelProfitHeader.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMarketing
            // 
            this.pnlMarketing.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlMarketing.BackgroundImage")));
            this.pnlMarketing.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlMarketing.Controls.Add(this.tableLayoutPanel1);
            this.pnlMarketing.Controls.Add(this.linkLabel);
            this.pnlMarketing.Controls.Add(this.lblMessage);
            this.pnlMarketing.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMarketing.Location = new System.Drawing.Point(0, 0);
            this.pnlMarketing.Name = "pnlMarketing";
            this.pnlMarketing.Size = new System.Drawing.Size(1357, 368);
            this.pnlMarketing.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.FromArgb(1, 53, 79);
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanelPandLChart, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanelTop, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1357, 368);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // tableLayoutPanelPandLChart
            // 
            this.tableLayoutPanelPandLChart.AutoSize = true;
            this.tableLayoutPanelPandLChart.ColumnCount = 1;
            this.tableLayoutPanelPandLChart.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelPandLChart.Controls.Add(this.chartPandL, 0, 0);
            this.tableLayoutPanelPandLChart.Controls.Add(this.panelRiskMode, 0, 1);
            this.tableLayoutPanelPandLChart.Controls.Add(this.labelProfitPercent, 0, 2);
            this.tableLayoutPanelPandLChart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelPandLChart.Location = new System.Drawing.Point(0, 28);
            this.tableLayoutPanelPandLChart.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanelPandLChart.Name = "tableLayoutPanelPandLChart";
            this.tableLayoutPanelPandLChart.Padding = new System.Windows.Forms.Padding(4, 0, 4, 4);
            this.tableLayoutPanelPandLChart.RowCount = 3;
            this.tableLayoutPanelPandLChart.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelPandLChart.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelPandLChart.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelPandLChart.Size = new System.Drawing.Size(189, 340);
            this.tableLayoutPanelPandLChart.TabIndex = 2;
            // 
            // chartPandL
            // 
            this.chartPandL.BackColor = System.Drawing.Color.LightGray;
            this.chartPandL.BorderlineColor = System.Drawing.Color.FromArgb(100, 100, 100);
            this.chartPandL.BorderlineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea1.AxisX.LabelStyle.Enabled = false;
            chartArea1.Name = "ChartArea1";
            this.chartPandL.ChartAreas.Add(chartArea1);
            this.chartPandL.Location = new System.Drawing.Point(4, 0);
            this.chartPandL.Margin = new System.Windows.Forms.Padding(0);
            this.chartPandL.MinimumSize = new System.Drawing.Size(181, 10);
            this.chartPandL.Name = "chartPandL";
            series1.ChartArea = "ChartArea1";
            series1.Name = "Series1";
            this.chartPandL.Series.Add(series1);
            this.chartPandL.Size = new System.Drawing.Size(181, 161);
            this.chartPandL.TabIndex = 1;
            this.chartPandL.Text = "chart1";
            // 
            // panelRiskMode
            // 
            this.panelRiskMode.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelRiskMode.Controls.Add(this.tableLayoutPanelModeRanker);
            this.panelRiskMode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelRiskMode.Location = new System.Drawing.Point(4, 165);
            this.panelRiskMode.Margin = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.panelRiskMode.Name = "panelRiskMode";
            this.panelRiskMode.Size = new System.Drawing.Size(181, 63);
            this.panelRiskMode.TabIndex = 5;
            this.panelRiskMode.Visible = false;
            // 
            // tableLayoutPanelModeRanker
            // 
            this.tableLayoutPanelModeRanker.ColumnCount = 3;
            this.tableLayoutPanelModeRanker.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelModeRanker.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelModeRanker.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelModeRanker.Controls.Add(this.panelRiskOffValue, 1, 0);
            this.tableLayoutPanelModeRanker.Controls.Add(this.flowLayoutPanelConservative, 0, 0);
            this.tableLayoutPanelModeRanker.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelModeRanker.Margin = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.tableLayoutPanelModeRanker.Name = "tableLayoutPanelModeRanker";
            this.tableLayoutPanelModeRanker.RowCount = 1;
            this.tableLayoutPanelModeRanker.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelModeRanker.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanelModeRanker.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanelModeRanker.Size = new System.Drawing.Size(181, 64);
            this.tableLayoutPanelModeRanker.TabIndex = 4;
            // 
            // panelRiskOffValue
            // 
            this.panelRiskOffValue.Controls.Add(this.labelRiskOffValue);
            this.panelRiskOffValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelRiskOffValue.Location = new System.Drawing.Point(55, 3);
            this.panelRiskOffValue.Name = "panelRiskOffValue";
            this.panelRiskOffValue.Size = new System.Drawing.Size(123, 58);
            this.panelRiskOffValue.TabIndex = 6;
            // 
            // labelRiskOffValue
            // 
            this.labelRiskOffValue.BackColor = System.Drawing.Color.FromArgb(0, 192, 0);
            this.labelRiskOffValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelRiskOffValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelRiskOffValue.ForeColor = System.Drawing.Color.FromArgb(217, 217, 217);
            this.labelRiskOffValue.Location = new System.Drawing.Point(0, 0);
            this.labelRiskOffValue.Margin = new System.Windows.Forms.Padding(0);
            this.labelRiskOffValue.Name = "labelRiskOffValue";
            this.labelRiskOffValue.Size = new System.Drawing.Size(95, 20);
            this.labelRiskOffValue.TabIndex = 5;
            this.labelRiskOffValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // flowLayoutPanelConservative
            // 
            this.flowLayoutPanelConservative.AutoSize = true;
            this.flowLayoutPanelConservative.Controls.Add(this.labelIconConservative);
            this.flowLayoutPanelConservative.Controls.Add(this.labelRiskOffHeading);
            this.flowLayoutPanelConservative.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelConservative.Location = new System.Drawing.Point(0, 3);
            this.flowLayoutPanelConservative.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.flowLayoutPanelConservative.Name = "flowLayoutPanelConservative";
            this.flowLayoutPanelConservative.Size = new System.Drawing.Size(52, 58);
            this.flowLayoutPanelConservative.TabIndex = 11;
            // 
            // labelIconConservative
            // 
            this.labelIconConservative.AutoSize = true;
            this.labelIconConservative.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelIconConservative.ForeColor = System.Drawing.Color.Green;
            this.labelIconConservative.Location = new System.Drawing.Point(3, 0);
            this.labelIconConservative.Name = "labelIconConservative";
            this.labelIconConservative.Size = new System.Drawing.Size(17, 13);
            this.labelIconConservative.TabIndex = 5;
            this.labelIconConservative.Text = "⬤";
            this.toolTip1.SetToolTip(this.labelIconConservative, "AI Risk Mode: Conservative (formerly Risk Off)");
            // 
            // labelRiskOffHeading
            // 
            this.labelRiskOffHeading.AutoSize = true;
            this.labelRiskOffHeading.BackColor = System.Drawing.Color.FromArgb(1, 53, 79);
            this.labelRiskOffHeading.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelRiskOffHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelRiskOffHeading.ForeColor = System.Drawing.Color.FromArgb(105, 132, 147);
            this.labelRiskOffHeading.Location = new System.Drawing.Point(0, 13);
            this.labelRiskOffHeading.Margin = new System.Windows.Forms.Padding(0);
            this.labelRiskOffHeading.Name = "labelRiskOffHeading";
            this.labelRiskOffHeading.Size = new System.Drawing.Size(52, 13);
            this.labelRiskOffHeading.TabIndex = 4;
            this.labelRiskOffHeading.Text = "CONSRV";
            this.labelRiskOffHeading.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolTip1.SetToolTip(this.labelRiskOffHeading, "AI Risk Mode: Conservative (formerly Risk Off)");
            // 
            // labelProfitPercent
            // 
            this.labelProfitPercent.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelProfitPercent.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelProfitPercent.ForeColor = System.Drawing.Color.White;
            this.labelProfitPercent.Location = new System.Drawing.Point(7, 228);
            this.labelProfitPercent.Name = "labelProfitPercent";
            this.labelProfitPercent.Size = new System.Drawing.Size(175, 12);
            this.labelProfitPercent.TabIndex = 6;
            // 
            // tableLayoutPanelTop
            // 
            this.tableLayoutPanelTop.AutoSize = true;
            this.tableLayoutPanelTop.ColumnCount = 3;
            this.tableLayoutPanel1.SetColumnSpan(this.tableLayoutPanelTop, 2);
            this.tableLayoutPanelTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 0F));
            this.tableLayoutPanelTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelTop.Controls.Add(this.flowLayoutPanel1, 2, 0);
            this.tableLayoutPanelTop.Controls.Add(this.flowLayoutPanelSummary, 1, 0);
            this.tableLayoutPanelTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelTop.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelTop.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanelTop.Name = "tableLayoutPanelTop";
            this.tableLayoutPanelTop.RowCount = 1;
            this.tableLayoutPanelTop.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelTop.Size = new System.Drawing.Size(1357, 28);
            this.tableLayoutPanelTop.TabIndex = 3;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.BackColor = System.Drawing.Color.FromArgb(1, 53, 79);
            this.flowLayoutPanel1.Controls.Add(this.cboStrategies);
            this.flowLayoutPanel1.Controls.Add(this.label1);
            this.flowLayoutPanel1.Controls.Add(this.cboFilters);
            this.flowLayoutPanel1.Controls.Add(this.label2);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(83, 0);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(1274, 28);
            this.flowLayoutPanel1.TabIndex = 0;
            this.flowLayoutPanel1.WrapContents = false;
            // 
            // cboStrategies
            // 
            this.cboStrategies.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboStrategies.FormattingEnabled = true;
            this.cboStrategies.Items.AddRange(new object[] {
            "All Strategies"});
            this.cboStrategies.Location = new System.Drawing.Point(1186, 3);
            this.cboStrategies.Name = "cboStrategies";
            this.cboStrategies.Size = new System.Drawing.Size(85, 21);
            this.cboStrategies.TabIndex = 2;
            this.cboStrategies.Click += new System.EventHandler(this.cboStrategies_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(1134, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 27);
            this.label1.TabIndex = 1;
            this.label1.Text = "Strategy";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cboFilters
            // 
            this.cboFilters.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFilters.FormattingEnabled = true;
            this.cboFilters.Items.AddRange(new object[] {
            "None"});
            this.cboFilters.Location = new System.Drawing.Point(1078, 3);
            this.cboFilters.Name = "cboFilters";
            this.cboFilters.Size = new System.Drawing.Size(50, 21);
            this.cboFilters.TabIndex = 0;
            this.cboFilters.Click += new System.EventHandler(this.cboFilters_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(1043, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 27);
            this.label2.TabIndex = 3;
            this.label2.Text = "Filter";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // flowLayoutPanelSummary
            // 
            this.flowLayoutPanelSummary.AutoSize = true;
            this.flowLayoutPanelSummary.Controls.Add(this.tableLayoutPanelProfitHeader);
            this.flowLayoutPanelSummary.Controls.Add(this.tableLayoutPanelOpenProfitHeader);
            this.flowLayoutPanelSummary.Controls.Add(this.tableLayoutPanelClosedProfitHeader);
            this.flowLayoutPanelSummary.Controls.Add(this.label3);
            this.flowLayoutPanelSummary.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelSummary.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanelSummary.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanelSummary.Name = "flowLayoutPanelSummary";
            this.flowLayoutPanelSummary.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
            this.flowLayoutPanelSummary.Size = new System.Drawing.Size(83, 28);
            this.flowLayoutPanelSummary.TabIndex = 1;
            this.flowLayoutPanelSummary.WrapContents = false;
            // 
            // tableLayoutPanelProfitHeader
            // 
            this.tableLayoutPanelProfitHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.tableLayoutPanelProfitHeader.AutoSize = true;
            this.tableLayoutPanelProfitHeader.ColumnCount = 2;
            this.tableLayoutPanelProfitHeader.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelProfitHeader.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelProfitHeader.Controls.Add(this.labelTotalProfit, 0, 0);
            this.tableLayoutPanelProfitHeader.Controls.Add(this.labelTotalProfitValue, 1, 0);
            this.tableLayoutPanelProfitHeader.Location = new System.Drawing.Point(4, 0);
            this.tableLayoutPanelProfitHeader.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanelProfitHeader.Name = "tableLayoutPanelProfitHeader";
            this.tableLayoutPanelProfitHeader.RowCount = 1;
            this.tableLayoutPanelProfitHeader.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelProfitHeader.Size = new System.Drawing.Size(66, 28);
            this.tableLayoutPanelProfitHeader.TabIndex = 3;
            // 
            // labelTotalProfit
            // 
            this.labelTotalProfit.AutoSize = true;
            this.labelTotalProfit.BackColor = System.Drawing.Color.FromArgb(233, 233, 233);
            this.labelTotalProfit.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelTotalProfit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelTotalProfit.ForeColor = System.Drawing.Color.Black;
            this.labelTotalProfit.Location = new System.Drawing.Point(0, 0);
            this.labelTotalProfit.Margin = new System.Windows.Forms.Padding(0);
            this.labelTotalProfit.Name = "labelTotalProfit";
            this.labelTotalProfit.Size = new System.Drawing.Size(45, 28);
            this.labelTotalProfit.TabIndex = 2;
            this.labelTotalProfit.Text = "▾ Profit";
            this.labelTotalProfit.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelTotalProfitValue
            // 
            this.labelTotalProfitValue.AutoSize = true;
            this.labelTotalProfitValue.BackColor = System.Drawing.Color.Black;
            this.labelTotalProfitValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelTotalProfitValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelTotalProfitValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTotalProfitValue.ForeColor = System.Drawing.Color.FromArgb(217, 217, 217);
            this.labelTotalProfitValue.Location = new System.Drawing.Point(45, 0);
            this.labelTotalProfitValue.Margin = new System.Windows.Forms.Padding(0);
            this.labelTotalProfitValue.Name = "labelTotalProfitValue";
            this.labelTotalProfitValue.Padding = new System.Windows.Forms.Padding(1, 0, 4, 0);
            this.labelTotalProfitValue.Size = new System.Drawing.Size(21, 28);
            this.labelTotalProfitValue.TabIndex = 3;
            this.labelTotalProfitValue.Text = "0";
            this.labelTotalProfitValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tableLayoutPanelOpenProfitHeader
            // 
            this.tableLayoutPanelOpenProfitHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.tableLayoutPanelOpenProfitHeader.AutoSize = true;
            this.tableLayoutPanelOpenProfitHeader.ColumnCount = 2;
            this.tableLayoutPanelOpenProfitHeader.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelOpenProfitHeader.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelOpenProfitHeader.Location = new System.Drawing.Point(74, 0);
            this.tableLayoutPanelOpenProfitHeader.Margin = new System.Windows.Forms.Padding(4, 0, 0, 0);
            this.tableLayoutPanelOpenProfitHeader.Name = "tableLayoutPanelOpenProfitHeader";
            this.tableLayoutPanelOpenProfitHeader.RowCount = 1;
            this.tableLayoutPanelOpenProfitHeader.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelOpenProfitHeader.Size = new System.Drawing.Size(0, 28);
            this.tableLayoutPanelOpenProfitHeader.TabIndex = 4;
            // 
            // tableLayoutPanelClosedProfitHeader
            // 
            this.tableLayoutPanelClosedProfitHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.tableLayoutPanelClosedProfitHeader.AutoSize = true;
            this.tableLayoutPanelClosedProfitHeader.ColumnCount = 2;
            this.tableLayoutPanelClosedProfitHeader.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelClosedProfitHeader.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelClosedProfitHeader.Location = new System.Drawing.Point(78, 0);
            this.tableLayoutPanelClosedProfitHeader.Margin = new System.Windows.Forms.Padding(4, 0, 0, 0);
            this.tableLayoutPanelClosedProfitHeader.Name = "tableLayoutPanelClosedProfitHeader";
            this.tableLayoutPanelClosedProfitHeader.RowCount = 1;
            this.tableLayoutPanelClosedProfitHeader.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelClosedProfitHeader.Size = new System.Drawing.Size(0, 28);
            this.tableLayoutPanelClosedProfitHeader.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(78, 0);
            this.label3.Margin = new System.Windows.Forms.Padding(0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(5, 28);
            this.label3.TabIndex = 6;
            // 
            // linkLabel
            // 
            this.linkLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.linkLabel.AutoSize = true;
            this.linkLabel.BackColor = System.Drawing.Color.Transparent;
            this.linkLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkLabel.Location = new System.Drawing.Point(672, 202);
            this.linkLabel.Name = "linkLabel";
            this.linkLabel.Size = new System.Drawing.Size(110, 25);
            this.linkLabel.TabIndex = 1;
            this.linkLabel.TabStop = true;
            this.linkLabel.Text = "linkLabel1";
            this.linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // lblMessage
            // 
            this.lblMessage.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblMessage.AutoSize = true;
            this.lblMessage.BackColor = System.Drawing.Color.Transparent;
            this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.ForeColor = System.Drawing.Color.White;
            this.lblMessage.Location = new System.Drawing.Point(542, 138);
            this.lblMessage.MaximumSize = new System.Drawing.Size(350, 0);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(70, 25);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "label1";
            // 
            // formSnapper1
            // 
            this.formSnapper1.ContainerControl = this;
            this.formSnapper1.Enabled = false;
            this.formSnapper1.FamilyName = "";
            this.formSnapper1.SnapDistance = 20;
            this.formSnapper1.Win10HeightAdjustment = 0;
            this.formSnapper1.Win10WidthAdjustment = 0;
            // 
            // AIStrategyForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(1357, 368);
            this.Controls.Add(this.pnlMarketing);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AIStrategyForm";
            this.Text = "AIStrategyForm";
            this.TextChanged += new System.EventHandler(this.AIStrategyForm_TextChanged);
            this.VisibleChanged += new System.EventHandler(this.AIStrategyForm_VisibleChanged);
            this.Resize += new System.EventHandler(this.AIStrategyForm_Resize);
            this.pnlMarketing.ResumeLayout(false);
            this.pnlMarketing.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanelPandLChart.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chartPandL)).EndInit();
            this.panelRiskMode.ResumeLayout(false);
            this.tableLayoutPanelModeRanker.ResumeLayout(false);
            this.tableLayoutPanelModeRanker.PerformLayout();
            this.panelRiskOffValue.ResumeLayout(false);
            this.flowLayoutPanelConservative.ResumeLayout(false);
            this.flowLayoutPanelConservative.PerformLayout();
            this.tableLayoutPanelTop.ResumeLayout(false);
            this.tableLayoutPanelTop.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.flowLayoutPanelSummary.ResumeLayout(false);
            this.flowLayoutPanelSummary.PerformLayout();
            this.tableLayoutPanelProfitHeader.ResumeLayout(false);
            this.tableLayoutPanelProfitHeader.PerformLayout();
            this.ResumeLayout(false);

        }

    }
}
