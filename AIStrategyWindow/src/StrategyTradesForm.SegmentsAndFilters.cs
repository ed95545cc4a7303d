/*
 * Turns the segment menu and the two checked lists (strategies and filters) into the set of trades
 * shown in the grid. A check change runs processCheckedStrategies or ProcessCheckedFilters. Each
 * rebuilds the list of trades for the checked strategy names and the list of selected filter
 * names. It then calls doRowHiding, which reloads _strategyTrades, applies the filters, rebuilds
 * the row data on the UI thread and re-sorts. A one-second timer repaints every row and the window
 * title. In history mode the timer also fills missing change-from-close values once
 * _historyElapsedTime reaches _historyUpdateInterval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.Surfer;
using CyleNia.XML;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI.AI;
using System.Globalization;
using System.Diagnostics;
using CyleNia.TIProData;
using static CyleNia.TIProGUI.AI.AiUtils;
using System.Runtime.CompilerServices;
using System.Drawing;
using Color = System.Drawing.Color;
using ComboBox = System.Windows.Forms.ComboBox;
namespace AIStrategyWindow
{
    public partial class StrategyTradesForm : Form, IAccountStatusChanged, ICultureListener, ISnapToGrid, ISaveLayout,
        IFont, IRowSelect, Surfable, IContextMenuStrip, IHaveGrids, ISymbolLinkingChannel
    {
        /// <summary>
        /// Rebuilds the Segments drop-down on the UI thread with BeginInvoke, so a caller on
        /// another thread does not wait. A fixed "All" entry with code "all" comes first, then one
        /// entry per item in _segments. Each item's Tag holds its AiSegment, which the click
        /// handler and both check helpers read back.
        /// </summary>
        private void BuildSegmentMenu()
        {
            MiscHelper.BeginInvokeIfRequired(this, () =>
            {
                // Clearing first keeps a repeated rebuild from adding duplicate entries.
                segmentsToolStripMenuItem.DropDownItems.Clear();


                AiSegment seg = new AiSegment("All", "all");

                ToolStripMenuItem segMenuItem = new ToolStripMenuItem(seg.Name);
                segMenuItem.Tag = seg;
                segMenuItem.Click += new EventHandler(MenuItem_Click);
                segmentsToolStripMenuItem.DropDownItems.Add(segMenuItem);

                foreach (AiSegment segment in _segments.ToList())
                {
                    ToolStripMenuItem menuItem = new ToolStripMenuItem(segment.Name);
                    menuItem.Tag = segment;
                    menuItem.Click += new EventHandler(MenuItem_Click);
                    segmentsToolStripMenuItem.DropDownItems.Add(menuItem);
                }

                // Marks the item for the current _segmentCode and takes its display name, so the
                // title shows the menu name even when only the code was set elsewhere.
                CheckSegmentMenuItems();
                SetSegmentName();

            });
        }

        /// <summary>
        /// Switches the active segment; a sender that is not a menu item with an AiSegment in its
        /// Tag is ignored.
        /// </summary>
        private void MenuItem_Click(Object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem menuItem)
            {
                if (menuItem.Tag is AiSegment segment)
                {
                    _segmentCode = segment.Code;
                    _segmentName = segment.Name;
                    GuiEnvironment.RecordUseCase("AITrades.Seg.Switch.Menu." + _segmentCode, _connectionMaster.SendManager);
                    RefreshAiData();
                    CheckSegmentMenuItems();
                    // This flag is set only after RefreshAiData; doRowHiding clears it once all
                    // required segment trades have arrived and at least one row is displayed.
                    _showBestRiskProfit = true;
                }
            }
        }

        /// <summary>
        /// Checks every item whose code equals _segmentCode (case-sensitive Equals) and unchecks
        /// the rest; the foreach casts each entry to ToolStripMenuItem, so the drop-down must hold
        /// only menu items.
        /// </summary>
        private void CheckSegmentMenuItems()
        {
            foreach (ToolStripMenuItem menuItem in segmentsToolStripMenuItem.DropDownItems)
            {
                if (menuItem.Tag is AiSegment segment)
                {
                    menuItem.Checked = (segment.Code.Equals(_segmentCode));
                }
            }
        }

        /// <summary>
        /// With no matching code _segmentName keeps its old value; if several items match, the last
        /// one wins.
        /// </summary>
        private void SetSegmentName()
        {
            foreach (ToolStripMenuItem menuItem in segmentsToolStripMenuItem.DropDownItems)
            {
                if (menuItem.Tag is AiSegment segment)
                {
                    if (segment.Code.Equals(_segmentCode))
                    {
                        _segmentName = segment.Name;
                    }
                }
            }
        }

        private void StartRefreshTimer()
        {
            // A WinForms Timer raises Tick on the UI thread, so the handler can touch the grid
            // directly.
            _refreshTimer = new Timer();
            _refreshTimer.Interval = 1000;
            _refreshTimer.Tick += _refreshTimer_Tick;
            _refreshTimer.Start();
        }

        /// <summary>
        /// In history mode each tick adds 1000 ms until _historyUpdateInterval is reached. With an
        /// interval of 5000, five ticks return early (0 to 5000); the sixth refreshes and resets to
        /// 0. Early ticks also skip the repaint and title update; outside history mode every tick
        /// reaches them.
        /// </summary>
        private void _refreshTimer_Tick(object sender, EventArgs e)
        {
            if (HistoryModeSelected)
            {
                if (_historyElapsedTime < _historyUpdateInterval)
                {
                    _historyElapsedTime += _refreshTimer.Interval;
                    return;
                }
                else
                {
                    RefreshHistoricalData();
                    _historyElapsedTime = 0;
                }
            }

            // Invalidating each row forces its cells to repaint, so values that change without a
            // data update are redrawn; the rows are copied to a list first.
            foreach (var row in dataGridView1.Rows.OfType<DataGridViewRow>().ToList())
            {
                dataGridView1.InvalidateRow(row.Index);
            }

            UpdateWindowTitle();
        }

        /// <summary>
        /// Fills ChangeFromTheClose and its percent from the quote feed's current values. A trade
        /// is skipped when it has no symbol, when the feed has no row for it, or when both values
        /// are already set, so each trade is filled only while a value is missing.
        /// </summary>
        private void RefreshHistoricalData()
        {
            bool needsSort = false;
            foreach (StrategyTrade thisTrade in _strategyTrades.ToList())
            {
                if (thisTrade != null && !string.IsNullOrEmpty(thisTrade.Symbol))
                {
                    RowData rowData = GuiEnvironment.QuoteFeedManager.GetCurrentValues(thisTrade.Symbol);
                    if (rowData != null)
                    {
                        if (thisTrade.ChangeFromTheClose.HasValue && thisTrade.ChangeFromTheClosePercent.HasValue)
                        {
                            continue;
                        }
                        thisTrade.ChangeFromTheClose = rowData.GetAsDouble("c_FCD", 0d);
                        thisTrade.ChangeFromTheClosePercent = rowData.GetAsDouble("c_FCP", 0d);
                        RefreshTradeRowData(thisTrade);
                        needsSort = true;
                    }
                }
            }

            // Re-sorts only when some trade was updated and the grid is sorted by one of the two
            // columns just written; any other sort order is unaffected.
            if (needsSort)
            {
                if (_sortByColumn.InternalCode == "ChangeFromTheClose"
                    || _sortByColumn.InternalCode == "ChangeFromTheClosePercent")
                {
                    DoSorting();
                }
            }
        }

        public void chooseRowSelect()
        {
            if (GuiEnvironment.HighlightGridRow)
            {
                this.dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            }
            else
            {
                this.dataGridView1.SelectionMode = DataGridViewSelectionMode.CellSelect;
            }
        }

        public bool CreatedFromContextMenu
        {
            get
            {
                return _createFromAIStrategy;
            }
            set
            {
                _createFromAIStrategy = value;
            }
        }
        public bool ShowingAllTrades
        {
            get
            {
                return _showingAllTrades;
            }
            set
            {
                _showingAllTrades = value;
            }
        }

        /// <summary>
        /// A strategy is checked only when not all trades are shown and its name matches the
        /// current Strategy; every other entry starts unchecked. The Contains test keeps only the
        /// first of any duplicate names.
        /// </summary>
        public void loadStrategyComboBox()
        {
            // The list is emptied and refilled in one step on the UI thread: the AI feed calls
            // this from its own thread, and a filter pass in between would find nothing checked.
            MiscHelper.InvokeIfRequired(this, () =>
            {
                _strategiesCheckedListBox.Items.Clear();
                foreach (AIStrategy aiStrategy in _strategies.ToList())
                {
                    if (!_strategiesCheckedListBox.Items.Contains(aiStrategy.Strategy))
                    {
                        if (!_showingAllTrades && Strategy != null && aiStrategy.Strategy == Strategy.Strategy)
                        {
                            _strategiesCheckedListBox.Items.Add(aiStrategy.Strategy, true);
                        }
                        else
                        {
                            _strategiesCheckedListBox.Items.Add(aiStrategy.Strategy, false);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Builds "&lt;window title&gt; (&lt;segment&gt;) - " and adds either the history mode
        /// label with the range, or the filter and strategy titles followed by today's short date.
        /// Each phrase falls back to "***" when missing.
        /// </summary>
        private void UpdateWindowTitle()
        {
            string windowTitle = XmlHelper.PropertyForCulture(
                XmlHelper.Node(_phrases, "WINDOW_TITLE"),
                "TEXT",
                "***"
                ) + " (" + _segmentName + ") - ";

            if (HistoryModeSelected)
            {
                string historyTitle = "";

                switch (_selectedHistoryMode)
                {
                    case HistoryMode.SignalsIn:
                        historyTitle = XmlHelper.PropertyForCulture(
                            XmlHelper.Node(_sharedPhrases, "HISTORY_AI_SINM"),
                            "TEXT",
                            "***"
                            );
                        break;
                    case HistoryMode.SignalsOut:
                        historyTitle = XmlHelper.PropertyForCulture(
                            XmlHelper.Node(_sharedPhrases, "HISTORY_AI_SOUTM"),
                            "TEXT",
                            "***"
                            );
                        break;
                    case HistoryMode.All:
                        historyTitle = XmlHelper.PropertyForCulture(
                            XmlHelper.Node(_sharedPhrases, "HISTORY_AI_ALL"),
                            "TEXT",
                            "***"
                            );
                        break;
                    case HistoryMode.None:
                        historyTitle = XmlHelper.PropertyForCulture(
                            XmlHelper.Node(_sharedPhrases, "HISTORY"),
                            "TEXT",
                            "***"
                            );
                        break;
                }

                this.Text = windowTitle + historyTitle + ": " + _historyRangeString;
            }
            else
            {
                string conjunction = " / ";

                // A " / " separator is used only when both titles are present. For example, filter
                // "Longs" and strategy "X" give "Longs / X".
                if (_selectedfilterTitle.Equals("") || _selectedStrategyTitle.Equals(""))
                {
                    conjunction = "";
                }

                //special case
                if (_selectedfilterTitle.Equals("") && _selectedStrategyTitle.Equals("All"))
                {
                    this.Text = windowTitle + _selectedStrategyTitle;
                }
                else if (!_selectedfilterTitle.Equals("") && _selectedStrategyTitle.Equals("All"))
                {
                    this.Text = windowTitle + _selectedfilterTitle;
                }
                else
                {
                    this.Text = windowTitle + _selectedfilterTitle + conjunction + _selectedStrategyTitle;
                }

                // When both titles are empty the text already ends with " - ", so the separator is
                // not doubled before the date.
                if (!this.Text.EndsWith(" - "))
                {
                    this.Text += " - ";
                }

                this.Text += ServerFormats.Now.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
            }
        }

        /// <summary>
        /// The order of these eight items is fixed because indices 0 to 7 are hard-coded in
        /// _filtersCheckedListBox_ItemCheck, ClearFiltersCheckedListBox and UpdateFiltersChecked,
        /// and in the INDEX values read by getCheckedFilterFromXML.
        /// </summary>
        private void loadFilterComboBox()
        {
            MiscHelper.InvokeIfRequired(this, () =>
            {
                _filtersCheckedListBox.Items.Clear();
                _filtersCheckedListBox.Items.Add(OPENS, false);
                _filtersCheckedListBox.Items.Add(CLOSES, false);
                _filtersCheckedListBox.Items.Add(LONGS, false);
                _filtersCheckedListBox.Items.Add(SHORTS, false);
                _filtersCheckedListBox.Items.Add(PROFITABLE, false);
                _filtersCheckedListBox.Items.Add(NON_PROFITABLE, false);
                _filtersCheckedListBox.Items.Add(ANY_PROFITABLE, false);
                _filtersCheckedListBox.Items.Add(ANY_NON_PROFITABLE, false);
            });
        }

        /// <summary>
        /// Runs once the new check state is in place, unlike ItemCheck, which fires before. The
        /// selection is cleared because doRowHiding rebuilds the rows, so old selected rows and
        /// cells no longer match.
        /// </summary>
        private void _strategiesCheckedListBox_AfterItemCheck(object sender, EventArgs e)
        {
            processCheckedStrategies();
            _selectedRowList.Clear();
            _selectedRowCellDictionary.Clear();
            dataGridView1.ClearSelection();
        }

        private void _filtersCheckedListBox_AfterItemCheck(object sender, EventArgs e)
        {
            ProcessCheckedFilters();
            _selectedRowList.Clear();
            _selectedRowCellDictionary.Clear();
            dataGridView1.ClearSelection();
        }

        /// <summary>
        /// Does nothing until the form has been shown. With exactly one strategy checked, Strategy
        /// comes from getStrategyObject, which is null if any filter is checked. Any other count
        /// clears Strategy and sets the show-all flag. The trades for every checked name are then
        /// gathered without duplicates.
        /// </summary>
        private void processCheckedStrategies()
        {
            if (!hasThisFormShownYet)
            {
                return;
            }

            _tradesFromSelectedStrategy.Clear();
            _selectedStrategyNamesList.Clear();

            try
            {
                if (_strategiesCheckedListBox.CheckedItems.Count == 1)
                {
                    Strategy = getStrategyObject();
                    _showingAllTrades = false;
                }
                else
                {
                    Strategy = null;
                    _showingAllTrades = true;
                }

                foreach (var s in _strategiesCheckedListBox.CheckedItems)
                {
                    string strategyName = s.ToString();
                    _selectedStrategyNamesList.Add(strategyName);
                    foreach (var trade in _strategyTrades.ToList())
                    {
                        if (trade.StrategyName == strategyName && !_tradesFromSelectedStrategy.Contains(trade))
                        {
                            _tradesFromSelectedStrategy.Add(trade);
                        }
                    }
                }

                doRowHiding();
                updateStrategyComboboxText();
                NotifySurfers();
            }
            catch (Exception exc)
            {
                exc.ToString();
            }
        }

        /// <summary>
        /// Restarts the filter and strategy lists from scratch. In history mode the strategy list
        /// stays empty, so only the filters shape the result in doRowHiding.
        /// </summary>
        private void ProcessCheckedFilters()
        {
            _filteredAllStrategyTradeList.Clear();
            _selectedFilterNamesList.Clear();
            _tradesFromSelectedStrategy.Clear();
            _selectedStrategyNamesList.Clear();

            try
            {
                // The cast to string holds because loadFilterComboBox adds only the string
                // constants.
                foreach (string filterStrategyName in _filtersCheckedListBox.CheckedItems)
                {
                    _selectedFilterNamesList.Add(filterStrategyName);
                }

                if (!HistoryModeSelected)
                {
                    foreach (var s in _strategiesCheckedListBox.CheckedItems)
                    {
                        string strategyName = s.ToString();
                        _selectedStrategyNamesList.Add(strategyName);
                        foreach (var trade in _strategyTrades.ToList())
                        {
                            if (trade.StrategyName == strategyName && !_tradesFromSelectedStrategy.Contains(trade))
                            {
                                _tradesFromSelectedStrategy.Add(trade);
                            }
                        }
                    }
                }

                doRowHiding();
                updateFilterComoboxText();
                NotifySurfers();
            }
            catch (Exception exc)
            {
                exc.ToString();
            }
        }

        /// <summary>
        /// ItemCheck fires before the state changes, so CurrentValue Unchecked means the item is
        /// being checked. Opens/Closes and Longs/Shorts exclude each other, and any one of items 4
        /// to 7 unchecks the other three. For example, checking Longs (2) unchecks Shorts. The
        /// nested ItemCheck raised by unchecking sees a Checked current value, so it skips the
        /// switch.
        /// </summary>
        private void _filtersCheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {

            CheckState prevValue = e.CurrentValue;
            int changedIndex = e.Index;

            if (prevValue == CheckState.Unchecked)
            {
                switch (changedIndex)
                {
                    case 0:
                        UncheckCollidingOption(new List<string>() { CLOSES }); // Opens
                        break;
                    case 1:
                        UncheckCollidingOption(new List<string>() { OPENS }); // Closes
                        break;
                    case 2:
                        UncheckCollidingOption(new List<string>() { SHORTS }); // Longs
                        break;
                    case 3:
                        UncheckCollidingOption(new List<string>() { LONGS }); // Shorts
                        break;
                    case 4:
                        UncheckCollidingOption(new List<string>() { NON_PROFITABLE, ANY_PROFITABLE, ANY_NON_PROFITABLE }); // Profitable
                        break;
                    case 5:
                        UncheckCollidingOption(new List<string>() { PROFITABLE, ANY_PROFITABLE, ANY_NON_PROFITABLE }); // Losing
                        break;
                    case 6:
                        UncheckCollidingOption(new List<string>() { PROFITABLE, NON_PROFITABLE, ANY_NON_PROFITABLE }); // Any Profitable
                        break;
                    case 7:
                        UncheckCollidingOption(new List<string>() { PROFITABLE, NON_PROFITABLE, ANY_PROFITABLE }); // Any Losing
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Acts only when all eight filters are present, so it does nothing before
        /// loadFilterComboBox has run.
        /// </summary>
        private void ClearFiltersCheckedListBox()
        {
            if (_filtersCheckedListBox.Items.Count == 8)
            {
                _filtersCheckedListBox.SetItemCheckState(0, CheckState.Unchecked);
                _filtersCheckedListBox.SetItemCheckState(1, CheckState.Unchecked);
                _filtersCheckedListBox.SetItemCheckState(2, CheckState.Unchecked);
                _filtersCheckedListBox.SetItemCheckState(3, CheckState.Unchecked);
                _filtersCheckedListBox.SetItemCheckState(4, CheckState.Unchecked);
                _filtersCheckedListBox.SetItemCheckState(5, CheckState.Unchecked);
                _filtersCheckedListBox.SetItemCheckState(6, CheckState.Unchecked);
                _filtersCheckedListBox.SetItemCheckState(7, CheckState.Unchecked);
            }
        }
        /// <summary>
        /// Turns a "/"-separated filter text back into check marks; null or empty text leaves the
        /// checks as they are. "Open / Long" becomes ["Open", "Long"] and checks indices 0 and 2.
        /// Parts must match exactly, except "Close", which matches any part containing it.
        /// </summary>
        private void UpdateFiltersChecked(string cboFilterText = "")
        {
            if (string.IsNullOrEmpty(cboFilterText))
            {
                return;
            }
            
            ClearFiltersCheckedListBox();
            List<string> cboFilterArr = cboFilterText.Split('/').Select(p => p.Trim()).ToList();
            if (_filtersCheckedListBox.Items.Count == 8 && cboFilterArr.Any())
            {
                if (cboFilterArr.Contains("Open"))
                    _filtersCheckedListBox.SetItemCheckState(0, CheckState.Checked);
                if (cboFilterArr.Any(p => p.Contains("Close")))
                    _filtersCheckedListBox.SetItemCheckState(1, CheckState.Checked);
                if (cboFilterArr.Contains("Long"))
                    _filtersCheckedListBox.SetItemCheckState(2, CheckState.Checked);
                if (cboFilterArr.Contains("Short"))
                    _filtersCheckedListBox.SetItemCheckState(3, CheckState.Checked);
                if (cboFilterArr.Contains("Profitable"))
                    _filtersCheckedListBox.SetItemCheckState(4, CheckState.Checked);
                if (cboFilterArr.Contains("Losing"))
                    _filtersCheckedListBox.SetItemCheckState(5, CheckState.Checked);
                if (cboFilterArr.Contains("Any Profitable"))
                    _filtersCheckedListBox.SetItemCheckState(6, CheckState.Checked);
                if (cboFilterArr.Contains("Any Losing"))
                    _filtersCheckedListBox.SetItemCheckState(7, CheckState.Checked);
            }
        }

        /// <summary>
        /// Finds options by their displayed text, gets each index with IndexOf (first match) and
        /// unchecks only those that are currently checked.
        /// </summary>
        private void UncheckCollidingOption(List<string> options)
        {
            List<int> listIndex = new List<int>();
            foreach (var item in _filtersCheckedListBox.Items)
            {
                if (options.Contains(item.ToString()))
                {
                    listIndex.Add(_filtersCheckedListBox.Items.IndexOf(item));
                }
            }

            foreach (var index in listIndex)
            {
                if (_filtersCheckedListBox.CheckedIndices.Contains(index))
                    _filtersCheckedListBox.SetItemCheckState(index, CheckState.Unchecked);
            }

        }

        /// <summary>
        /// A trade must pass every checked filter (logical AND), and an empty filter list returns
        /// every trade in a new list. Opens keeps trades with no ExitTime and Closes keeps those
        /// with one.
        /// </summary>
        private List<StrategyTrade> computeFilteredStrategyTrades(List<StrategyTrade> trades, List<string> filterNameList)
        {
            var pickedTrades = new List<StrategyTrade>();

            foreach (StrategyTrade trade in trades)
            {

                if (filterNameList.Count == 0)
                {
                    pickedTrades.Add(trade);
                }
                else
                {
                    bool pick = true;

                    if (filterNameList.Contains(LONGS) && (!trade.IsLong) && pick)
                        pick = false;
                    if (filterNameList.Contains(SHORTS) && (trade.IsLong) && pick)
                        pick = false;
                    if (filterNameList.Contains(OPENS) && (trade.ExitTime != null) && pick)
                        pick = false;
                    if (filterNameList.Contains(CLOSES) && (trade.ExitTime == null) && pick)
                        pick = false;
                    // If GetActiveProfit yields null, both the <= 0 and > 0 tests are false. Such
                    // a trade then passes both the Profitable and Losing filters but fails both
                    // Any filters.
                    if (filterNameList.Contains(PROFITABLE) && (GetActiveProfit(trade) <= 0) && pick)
                        pick = false;
                    if (filterNameList.Contains(NON_PROFITABLE) && (GetActiveProfit(trade) > 0) && pick)
                        pick = false;
                    if (filterNameList.Contains(ANY_PROFITABLE) && (!TradeIsAnyProfitable(trade)) && pick)
                        pick = false;
                    if (filterNameList.Contains(ANY_NON_PROFITABLE) && (!TradeIsAnyNonProfitable(trade)) && pick)
                        pick = false;

                    if (pick)
                        pickedTrades.Add(trade);
                }
            }

            return pickedTrades;
        }

        private bool TradeIsAnyProfitable(StrategyTrade trade)
        {
            return trade.FullRiskProfit > 0;
        }

        private bool TradeIsAnyNonProfitable(StrategyTrade trade)
        {
            return trade.FullRiskProfit <= 0;
        }

        /// <summary>
        /// Returns the same FullRiskProfit that the Any tests use, so Profitable and Any Profitable
        /// compare the same value.
        /// </summary>
        private double? GetActiveProfit(StrategyTrade trade)
        {
            return trade.FullRiskProfit;
        }

        /// <summary>
        /// Returns the AIStrategy only when exactly one strategy and no filter are checked. It is
        /// null otherwise, and also when no strategy has the checked name; the first match wins.
        /// </summary>
        private AIStrategy getStrategyObject()
        {
            AIStrategy strategy = null;
            if (_strategiesCheckedListBox.CheckedItems.Count == 1 && _filtersCheckedListBox.CheckedItems.Count == 0)
            {
                string strategyName = (string)_strategiesCheckedListBox.CheckedItems[0];

                foreach (AIStrategy s in _strategies.ToList())
                {
                    if (s.Strategy == strategyName)
                    {
                        strategy = s;
                        break;
                    }
                }
                return strategy;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Restores filter checks from the INDEX attributes under FILTERS, using the fixed item
        /// order; -1 is skipped. The list must already be loaded. Each check raises ItemCheck, so
        /// of two colliding saved indices the later one stays.
        /// </summary>
        private void getCheckedFilterFromXML(XmlNode description)
        {
            foreach (XmlElement element in XmlHelper.Enum(XmlHelper.Node(description, "FILTERS")))
            {
                int index = XmlHelper.Property(element, "INDEX", -1);
                if (index != -1)
                {
                    _filtersCheckedListBox.SetItemChecked(index, true);
                }
            }
        }

        /// <summary>
        /// Sets up a single-strategy view. _strategyTrades is rebuilt first, so the gathered trades
        /// come from the current source.
        /// </summary>
        private void gatherTradesFromViewStrategyTrades(string aiStrategyName)
        {
            //clear lists
            _tradesFromSelectedStrategy.Clear();
            _selectedStrategyNamesList.Clear();

            getUpdatedListOfStrategyTrades();

            foreach (var trade in _strategyTrades.ToList())
            {
                if (trade.StrategyName == aiStrategyName && !_tradesFromSelectedStrategy.Contains(trade))
                {
                    _tradesFromSelectedStrategy.Add(trade);
                }
            }
            _selectedStrategyNamesList.Add(aiStrategyName);
        }

        /// <summary>
        /// History mode reads only _historicalAiTrades; otherwise every strategy's StrategyTrades
        /// is passed in turn.
        /// </summary>
        private void getUpdatedListOfStrategyTrades()
        {
            _strategyTrades.Clear();

            if (HistoryModeSelected)
            {
                ToStrategyTradeListForIndividualStrategies(_historicalAiTrades.ToList());
            }
            else
            {
                foreach (AIStrategy aiStrategy in _strategies.ToList())
                {
                    ToStrategyTradeListForIndividualStrategies(aiStrategy.StrategyTrades);
                }
            }
        }

        /// <summary>
        /// Picks the trades to display from the checked strategies and filters. With neither
        /// selected it switches to show-all and returns. With only filters, it uses the filtered
        /// full list. With only strategies, it uses their trades unfiltered. With both, it uses the
        /// filtered strategy trades.
        /// </summary>
        private void doRowHiding()
        {
            // Quote feeds are requested for the trades in the list as it stands before the rebuild
            // below.
            foreach (StrategyTrade trade in _strategyTrades.ToList())
            {
                GuiEnvironment.QuoteFeedManager.AddQuoteFeed(trade.Symbol);
            }

            List<StrategyTrade> results = new List<StrategyTrade>();

            getUpdatedListOfStrategyTrades();
            _filteredUserStrategyTrades.Clear();
            _filteredAllStrategyTradeList = computeFilteredStrategyTrades(_strategyTrades.ToList(), _selectedFilterNamesList);
            _filteredUserStrategyTrades = computeFilteredStrategyTrades(_tradesFromSelectedStrategy, _selectedFilterNamesList);
            if (_selectedFilterNamesList.Count == 0 && _selectedStrategyNamesList.Count == 0)
            {
                _showingAllTrades = true;
                Strategy = null;
                showAllTrades();
                return;
            }

            if (_selectedStrategyNamesList.Count == 0 && _selectedFilterNamesList.Count != 0)
            {
                results = _filteredAllStrategyTradeList;
            }
            else if (_selectedStrategyNamesList.Count != 0 && _selectedFilterNamesList.Count == 0)
            {
                results = _tradesFromSelectedStrategy;
            }
            else
            {
                results = _filteredUserStrategyTrades;
            }

            // The row maps are cleared and refilled on the UI thread in result order. This happens
            // before SetProfitSummaryValues and DoSorting, which run on the same call.
            MiscHelper.BeginInvokeIfRequired(this, () =>
            {
                dataGridView1.SuspendLayout();

                _tradeToRowData.Clear();
                _displayedResults.Clear();
                _rowDatas.Clear();

                foreach (StrategyTrade trade in results)
                {
                    RowData rowData = trade.ToRowData();
                    _tradeToRowData.Add(trade, rowData);
                    _displayedResults.Add(trade);
                    _rowDatas.Add(rowData);
                }

                if (GlobalDataSettings.GetDataGridColumnSetting(FORM_TYPE, "Symbol").Format == "symbolplus")
                {
                    DataGridViewHelper.SetSymbolPlusLayout(dataGridView1, _symbolPlusLayout);
                }
                dataGridView1.ResumeLayout();

                if (_receivedAllRequiredSegmentTrades && _showBestRiskProfit && _displayedResults.ToList().Count > 0)
                {
                    _showBestRiskProfit = false;
                }

                SetProfitSummaryValues();
                DoSorting();
            });
        }
    }
}
