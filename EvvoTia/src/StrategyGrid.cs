/*
 * Shows a list of trading strategies in a read-only grid and keeps one RowData per strategy in
 * _rowDatas, linked back through _strategyToRowData. Setting Strategies rebuilds every row through
 * DoDataBinding, which also hooks the list's ListChanged and BeforeRemove events so later adds,
 * edits and removals update single rows. A one-second timer totals open and closed profit per
 * strategy from Positions, rewrites the rows, re-sorts when needed and writes the totals into the
 * parent's caption. Mouse handlers record the strategy under the pointer, and the context-menu
 * handlers act on that strategy, while the bottom buttons act on the selected rows. The control
 * also imports strategies from cloud layouts, runs queued OddsMaker jobs one after another on a
 * background worker, saves column, sort and pin state to XML, and publishes chart-default strategy
 * status to GuiEnvironment.TradeRequirements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using System.Xml;
using System.Xml.Linq;
using CyleNia.XML;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;
using System.ComponentModel;
using System.Threading;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyleNia.TIProGUI.OddsMakerConfiguration;
using static CyleNia.TIProData.OddsMaker;

namespace EvvoTia
{
    public partial class StrategyGrid : UserControl, IRobotSaveable, IFont
    {
        /// <summary>
        /// Source list of strategies. The Strategies setter replaces it as a whole, and its
        /// ListChanged and BeforeRemove events drive the row updates.
        /// </summary>
        BindingListWithRemoving<TradingStrategy> _strategies = new BindingListWithRemoving<TradingStrategy>();
        /// <summary>
        /// Rebuilt only by FilterOrders, from the strategies that pass StrategyMatchesFilter.
        /// </summary>
        BindingListWithRemoving<TradingStrategy> _filteredStrategies = new BindingListWithRemoving<TradingStrategy>();
        /// <summary>
        /// The list bound as the grid's DataSource, with one row per strategy. Sorting reorders it
        /// in place, so a grid row index is also an index into this list.
        /// </summary>
        BindingList<RowData> _rowDatas = new BindingList<RowData>();
        /// <summary>
        /// Grid row index last entered or pressed with the mouse. It is -1 when there is none and
        /// is reset to -1 after a delete. The context menu uses it to narrow a multi-row selection
        /// to this one row.
        /// </summary>
        private int _mostRecentRowIndex = -1;
        /// <summary>
        /// Column definitions built from TradingStrategy for the grid key. InstallColumns makes one
        /// grid column per entry, and Restore and header double-clicks look up the sort column here
        /// by InternalCode.
        /// </summary>
        List<ColumnInfo> _columns = RowDataHelper.GetColumnInfoFromClass(typeof(TradingStrategy), "TRADING_STRATEGY_GRID");
        /// <summary>
        /// Maps each column definition to its grid column. The column picker reads its visible and
        /// full column lists from this map.
        /// </summary>
        Dictionary<ColumnInfo, DataGridViewColumn> _dataGridViewColumns = new Dictionary<ColumnInfo, DataGridViewColumn>();
        /// <summary>
        /// Holds the same pairs as _dataGridViewColumns and is the map handed to
        /// ApplyVisibleColumns when the picker closes.
        /// </summary>
        Dictionary<ColumnInfo, DataGridViewColumn> _dataGridViewColumnsNames = new Dictionary<ColumnInfo, DataGridViewColumn>();
        /// <summary>
        /// Column layout state. Save loads it from the grid and then writes XML, while Restore
        /// loads it from XML and then applies it to the grid.
        /// </summary>
        ColumnListState _columnListState = new ColumnListState();
        /// <summary>
        /// Maps each strategy to its row. DoDataBinding rebuilds it and the list event handlers
        /// keep it in step. Mouse handlers search it by value to find the strategy behind a grid
        /// row.
        /// </summary>
        Dictionary<TradingStrategy, RowData> _strategyToRowData = new Dictionary<TradingStrategy, RowData>();
        /// <summary>
        /// Rows selected at the last cell click. When GuiEnvironment.HighlightGridRow is on,
        /// setSelectedRows selects again every row that matches one of these.
        /// </summary>
        List<RowData> _selectedRowList = new List<RowData>();
        /// <summary>
        /// For each row, the column indexes of its selected cells. It is captured before rebinding
        /// or header sorting and applied again by setSelectedRows when row highlighting is off.
        /// </summary>
        Dictionary<RowData, List<int>> _selectedRowCellDictionary = new Dictionary<RowData, List<int>>();
        BindingList<Account> _accounts = new BindingList<Account>();
        /// <summary>
        /// Link channel sent along with a strategy's symbol when a row is double-clicked.
        /// </summary>
        string _linkChannel = "1";
        public event RobotMessageSentHandler MessageSent;
        public event TradingStrategyUserChangedHandler TradingStrategyUserChanged;
        /// <summary>
        /// File name, inside the layout manager's directory, of the saved strategy that new
        /// strategies start from.
        /// </summary>
        private string _defaultFileName = "DEFAULT_BPLUS_STRATEGY.tistrat";

        public void SetLinkChannel(string linkChannel)
        {
            _linkChannel = linkChannel;
        }

        /// <summary>
        /// Read on every timer tick. While it is null, UpdateRealTimeProfit throws inside its try
        /// block and reports the exception through MessageSent.
        /// </summary>
        public BindingList<Position> Positions { get; set; }

        /// <summary>
        /// The form that new alert windows are placed relative to.
        /// </summary>
        public void SetParentForm(Form p)
        {
            _parentForm = p;
        }

        /// <summary>
        /// Shows or hides the Pinned item together with its separator. Both start hidden in the
        /// designer.
        /// </summary>
        public bool UsingPinnedMenuItem
        {
            get
            {
                return _usingPinnedMenuItem;
            }
            set
            {
                _usingPinnedMenuItem = value;
                if (_usingPinnedMenuItem)
                {
                    pinnedToolStripMenuItem.Visible = true;
                    toolStripSeparator1.Visible = true;
                }
                else
                {
                    pinnedToolStripMenuItem.Visible = false;
                    toolStripSeparator1.Visible = false;
                }
            }
        }

        /// <summary>
        /// Setting this replaces the list, rebuilds all rows from it and hooks the list events on
        /// the new list.
        /// </summary>
        public BindingListWithRemoving<TradingStrategy> Strategies
        {
            get => _strategies;
            set
            {
                _strategies = value;
                DoDataBinding();
            }
        }

        public bool AttachedToRobot
        {
            get => _attachedToRobot;
            set
            {
                _attachedToRobot = value;
            }
        }

        public DataGridView getDataGridView()
        {
            return dataGridView1;
        }

        /// <summary>
        /// The setter invalidates the grid so that cells repaint against the new account list.
        /// </summary>
        public BindingList<Account> Accounts
        {
            get => _accounts;
            set
            {
                _accounts = value;
                dataGridView1.Invalidate();
            }
        }

        /// <summary>
        /// Filled by InstallColumns together with the other two column maps; only this map is
        /// cleared at the start of each install.
        /// </summary>
        Dictionary<ColumnInfo, DataGridViewColumn> _columnInfosMap = new Dictionary<ColumnInfo, DataGridViewColumn>();

        /// <summary>
        /// The construction order matters here. InitializeComponent creates the controls that the
        /// other steps touch, binding runs while there are still no columns, and InstallColumns
        /// adds the columns last.
        /// </summary>
        public StrategyGrid(IConnectionMaster connectionMaster)
        {
            InitializeComponent();
            _columnListState.ControlsColumnVisibility = true;
            // Columns come only from InstallColumns; without this line, binding _rowDatas would
            // let the grid generate columns from RowData's own public properties.
            dataGridView1.AutoGenerateColumns = false;
            _connectionMaster = connectionMaster;
            _sendManager = _connectionMaster.SendManager;
            _layoutManager = LayoutManager.Instance();
            if (GuiEnvironment.autosizeColumns)
                dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridView1.DoubleBufferedDatagrid(true);
            this.Text = "Strategies";
            DoDataBinding();
            // This local variable and its Tick handler are the only references to the timer. It
            // ticks every 1000 ms on the UI thread.
            System.Windows.Forms.Timer refreshTimer = new System.Windows.Forms.Timer();
            refreshTimer.Interval = 1000;
            refreshTimer.Tick += new EventHandler(refreshTimer_Tick);
            refreshTimer.Start();
            selectTheFont();
            InstallColumns();
        }

        /// <summary>
        /// Builds one grid column per ColumnInfo through DataCell.GetColumn and registers it in the
        /// grid and in the three maps. The try wraps the whole loop, so an exception stops all
        /// remaining columns from being installed. Two of the maps are not cleared here and
        /// Dictionary.Add throws on a repeated key, so the method relies on being called once, from
        /// the constructor.
        /// </summary>
        private void InstallColumns()
        {
            try
            {
                dataGridView1.SetGridDefaults();
                dataGridView1.MultiSelect = true;
                _columnInfosMap.Clear();
                foreach (ColumnInfo ci in _columns.ToList())
                {
                    ci.UseEmptyColor = false;
                    DataGridViewColumn dgvc = DataCell.GetColumn(ci, _connectionMaster, this, null, false, CreateGraphics(), Font, DataCell.SymbolPlusLayoutType.OnTwoPhysicalRows);
                    RowDataHelper.SetHeaderCellDefaults(dgvc.HeaderCell);
                    if (ci.InternalCode == "Strategy")  // special case so this column will wrap and grow to the max size
                        dgvc.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                    else
                        dgvc.DefaultCellStyle.WrapMode = DataGridViewTriState.False;

                    _dataGridViewColumns.Add(ci, dgvc);
                    _dataGridViewColumnsNames.Add(ci, dgvc);
                    dataGridView1.Columns.Add(dgvc);
                    _columnInfosMap.Add(ci, dgvc);
                }
            }
            catch(Exception ex)
            {
                string test = ex.Message;
                test = test;
            }
        }

        /// <summary>
        /// Ticks still arrive while the modal cloud dialogs pump messages. The flag skips profit
        /// updates until loadFromCloudToolStripMenuItem_Click has finished adding and removing
        /// strategies.
        /// </summary>
        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            if (!_loadingFromCloud)
            {
                UpdateRealTimeProfit();
            }
        }

        /// <summary>
        /// Recomputes each strategy's profit, copies fresh row data into that strategy's existing
        /// row and then sorts again. Strategies that have no row are skipped. The work runs on the
        /// UI thread through InvokeIfRequired.
        /// </summary>
        private void RefreshGrid()
        {
            this.InvokeIfRequired(() =>
            {
                // Iterates a snapshot so that a change to the list during the loop cannot break
                // the enumeration.
                foreach (TradingStrategy strategy in _strategies.ToList())
                {
                    strategy.UpdateProfit();
                    if (_strategyToRowData.ContainsKey(strategy))
                    {
                        _strategyToRowData[strategy].Data = strategy.ToRowData().Data;
                    }
                }
                RowDataHelper.DoSorting(dataGridView1, _rowDatas, _sortByColumn, _sortType, "", true);
            });
        }

        /// <summary>
        /// Sums unrealized and realized profit per strategy over all positions, stores the sums on
        /// each strategy and repaints its row. For example, two positions of strategy A with
        /// unrealized 50 and null and realized 10 and 20 give A an open profit of 50 and a closed
        /// profit of 30. A strategy with no positions gets 0 and 0.
        /// </summary>
        private void UpdateRealTimeProfit()
        {
            this.InvokeIfRequired(() =>
            {
                try
                {
                    decimal openProfit = 0;
                    decimal closedProfit = 0;
                    Dictionary<TradingStrategy, decimal> strategyToOpenProfit = new Dictionary<TradingStrategy, decimal>();
                    Dictionary<TradingStrategy, decimal> strategyToClosedProfit = new Dictionary<TradingStrategy, decimal>();
                    // Positions without a Strategy count toward no total.
                    foreach (Position pos in Positions.ToList())
                    {
                        if (pos.Strategy != null)
                        {
                            if (!strategyToOpenProfit.ContainsKey(pos.Strategy))
                            {
                                strategyToOpenProfit.Add(pos.Strategy, 0);
                            }

                            if (!strategyToClosedProfit.ContainsKey(pos.Strategy))
                            {
                                strategyToClosedProfit.Add(pos.Strategy, 0);
                            }

                            // A null unrealized value adds nothing to open profit, but that
                            // position's realized profit still counts toward closed profit.
                            if (pos.UnrealizedProfit != null)
                            {
                                strategyToOpenProfit[pos.Strategy] += pos.UnrealizedProfit.Value;
                            }

                            strategyToClosedProfit[pos.Strategy] += pos.RealizedProfit;
                        }
                    }

                    // Both values are reset first, so a strategy whose positions are gone shows 0
                    // rather than its last total.
                    foreach (TradingStrategy strategy in _strategies.ToList())
                    {
                        strategy.OpenProfit = 0;
                        strategy.ClosedProfit = 0;
                        if (strategyToOpenProfit.ContainsKey(strategy))
                        {
                            strategy.OpenProfit = strategyToOpenProfit[strategy];
                        }
                        if (strategyToClosedProfit.ContainsKey(strategy))
                        {
                            strategy.ClosedProfit = strategyToClosedProfit[strategy];
                        }
                        openProfit += strategy.OpenProfit;
                        closedProfit += strategy.ClosedProfit;

                        // Only strategies that have a row are redrawn. InvalidateRow repaints the
                        // row without rebinding the grid.
                        if (_strategyToRowData.ContainsKey(strategy))
                        {
                            RowData row = _strategyToRowData[strategy];
                            row.Data = strategy.ToRowData().Data;
                            int index = _rowDatas.IndexOf(row);
                            if (index != -1)
                            {
                                dataGridView1.InvalidateRow(index);
                            }
                        }
                    }

                    // Sorts only when the new values have broken the current order, so the rows
                    // are not reordered on every tick.
                    if (RowDataHelper.OutOfSortOrder(_rowDatas.ToList(), _sortByColumn, _sortType))
                    {
                        RowDataHelper.DoSorting(dataGridView1, _rowDatas, _sortByColumn, _sortType, "", true);
                    }
                    // Math.Round uses round-half-to-even here. For example, open 2.5 and closed
                    // 3.5 give Total 6, Open 2 and Closed 4.
                    this.Parent.Text = "Strategies - Total P&L: " + Math.Round(openProfit + closedProfit, 0).ToString() + ", Open: " + Math.Round(openProfit, 0).ToString() + ", Closed: " + Math.Round(closedProfit, 0).ToString();
                }
                catch (Exception ex)
                {
                    SendMessage("Got exception in UpdateRealTimeProfit() function: " + ex.Source + ", message=" + ex.Message + ", stacktrace=" + ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Rebuilds every row from _strategies, in this order: capture the selected cells, clear
        /// the old rows and mapping, bind, hook the list events, sort, and select the captured
        /// cells again. Layout is suspended so that the rebuild causes one relayout.
        /// </summary>
        private void DoDataBinding()
        {
            this.InvokeIfRequired(() =>
            {
                // Must run before ClearSelection; otherwise the captured selection would always be
                // empty.
                updateSelectedCellDictionary();
                this.SuspendLayout();
                dataGridView1.ClearSelection();
                _rowDatas.Clear();
                _strategyToRowData.Clear();
                foreach (TradingStrategy strategy in _strategies.ToList())
                {
                    // A strategy that appears twice in the list still gets only one row.
                    if (!_strategyToRowData.ContainsKey(strategy))
                    {
                        RowData rd = strategy.ToRowData();
                        _rowDatas.Add(rd);
                        _strategyToRowData.Add(strategy, rd);
                    }
                }

                // Setting DataSource raises DataBindingComplete, which clears the selection;
                // setSelectedRows restores it after the sort.
                dataGridView1.DataSource = _rowDatas;
                // Removing each handler before adding it keeps exactly one subscription, however
                // often DoDataBinding runs.
                _strategies.ListChanged -= _strategies_ListChanged;
                _strategies.ListChanged += _strategies_ListChanged;
                _strategies.BeforeRemove -= _strategies_BeforeRemove;
                _strategies.BeforeRemove += _strategies_BeforeRemove;
                RowDataHelper.DoSorting(dataGridView1, _rowDatas, _sortByColumn, _sortType, "", true);
                setSelectedRows();
                this.ResumeLayout();
            });
        }

        /// <summary>
        /// Runs while the item at e.NewIndex is still in the list, so the strategy can be read
        /// there and its row and mapping removed. An index outside the list is ignored.
        /// </summary>
        private void _strategies_BeforeRemove(object sender, ListChangedEventArgs e)
        {
            if (_strategies.ToList().Count > 0 && _strategies.ToList().Count > e.NewIndex && e.NewIndex >= 0)
            {
                TradingStrategy strategy = _strategies[e.NewIndex];
                if (_strategyToRowData.ContainsKey(strategy))
                {
                    RowData row = _strategyToRowData[strategy];
                    _strategyToRowData.Remove(strategy);
                    if (_rowDatas.Contains(row))
                    {
                        _rowDatas.Remove(row);
                    }
                }
            }
        }

        /// <summary>
        /// For ItemAdded, a new row is inserted at its sorted position; if the strategy already has
        /// a row, as when the same object is added twice, only that row's data is refreshed. For
        /// ItemChanged, the row whose "object" entry is the strategy at e.NewIndex gets fresh data.
        /// Removals are handled in _strategies_BeforeRemove, and other change types are ignored
        /// here.
        /// </summary>
        private void _strategies_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                if (_strategies.ToList().Count > 0 && _strategies.ToList().Count > e.NewIndex && e.NewIndex >= 0)
                {
                    TradingStrategy strategy = _strategies[e.NewIndex];
                    if (StrategyMatchesFilter(strategy))
                    {
                        RowData rd = strategy.ToRowData();
                        if (_strategyToRowData.ContainsKey(strategy))
                        {
                            _strategyToRowData[strategy].Data = rd.Data;
                        }
                        else
                        {
                            _strategyToRowData.Add(strategy, rd);
                            RowDataHelper.AddRowData(_rowDatas, rd, _sorting, _sortByColumn, _sortType);
                        }
                    }
                }
            }
            else if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                if (_strategies.ToList().Count > 0 && _strategies.ToList().Count > e.NewIndex && e.NewIndex >= 0)
                {
                    TradingStrategy strategy = _strategies[e.NewIndex];
                    // The row is found through its "object" entry, not through _strategyToRowData.
                    // When the item at this index was replaced by a different strategy object, no
                    // row refers to it yet and nothing is updated.
                    var rowsCurrentlyReferencingStrategy = _rowDatas.ToList().Where(x => x.Data.ContainsKey("object") && x.Data["object"] == strategy);
                    if (rowsCurrentlyReferencingStrategy.Count() > 0)
                    {
                        RowData rd = rowsCurrentlyReferencingStrategy.First();
                        int index = _rowDatas.IndexOf(rd);
                        _rowDatas[index].Data = strategy.ToRowData().Data;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds _filteredStrategies as a new list of the strategies that pass
        /// StrategyMatchesFilter.
        /// </summary>
        private void FilterOrders()
        {
            _filteredStrategies = new BindingListWithRemoving<TradingStrategy>();
            foreach (var strategy in _strategies.ToList())
            {
                if (StrategyMatchesFilter(strategy))
                {
                    _filteredStrategies.Add(strategy);
                }
            }
        }

        /// <summary>
        /// Accepts every strategy, so an added strategy always gets or refreshes a row.
        /// </summary>
        private bool StrategyMatchesFilter(TradingStrategy strategy)
        {
            return true;
        }

        /// <summary>
        /// Opens the strategy form prefilled from the saved template, or with null when no template
        /// could be read. On OK it gives the result a fresh Id and appends it, which adds its row
        /// through ListChanged, then raises TradingStrategyUserChanged with "new strategy".
        /// </summary>
        private void newTradingStrategyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Robot.Main.StrategyGrid.NewStrategy", _sendManager);
            TradingStrategy defaultTradingStrategy = GetDefaultTradingStrategy();
            TradingStrategyForm form = new TradingStrategyForm(_connectionMaster, _accounts.ToList(), defaultTradingStrategy);
            form.StartPosition = FormStartPosition.CenterParent;
            form.ShowDialog();
            if (form.DialogResult == DialogResult.OK)
            {
                form.TradingStrategy.Id = TradingStrategy.GenerateId();
                _strategies.Add(form.TradingStrategy);
                if (TradingStrategyUserChanged != null)
                    TradingStrategyUserChanged(form.TradingStrategy, "new strategy");
            }
        }

        /// <summary>
        /// Reads the template file written by saveStrategyAsDefaultToolStripMenuItem_Click. It
        /// returns null when the file is missing or when reading or parsing fails, because the
        /// exception is swallowed.
        /// </summary>
        private TradingStrategy GetDefaultTradingStrategy()
        {
            TradingStrategy tradingStrategy = null;
            try
            {
                string layoutFileName = _layoutManager.Directory + @"\" + _defaultFileName;
                if (File.Exists(layoutFileName))
                {
                    XmlDocument document = new XmlDocument();
                    string xml = System.IO.File.ReadAllText(layoutFileName);
                    document.LoadXml(xml);
                    tradingStrategy = new TradingStrategy(_connectionMaster, XmlHelper.Node(XmlHelper.Node(document, "STRATEGY_DEFINITION"), "TRADING_STRATEGY"));
                }
            }
            catch (Exception ex)
            {
                string debug = ex.ToString();
            }
            return tradingStrategy;
        }
        /// <summary>
        /// Strategy under the mouse pointer, set on cell enter or press and cleared when the
        /// pointer leaves a cell.
        /// </summary>
        TradingStrategy _currentTradingStrategy;
        /// <summary>
        /// Last strategy entered or pressed. Unlike _currentTradingStrategy, it survives the
        /// pointer leaving, and the menu handlers act on it.
        /// </summary>
        TradingStrategy _mostRecentTradingStrategy;
        /// <summary>
        /// Row -1 is the header row and only sets the header flag. Row lookups are skipped while
        /// the context menu is visible, so moving over rows with the menu open does not change its
        /// target. A row with no mapping gives a null strategy through FirstOrDefault's default
        /// key.
        /// </summary>
        private void dataGridView1_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            int iRowIndex = e.RowIndex;
            if (iRowIndex != -1)
            {
                if (!contextMenuStrip1.Visible)
                {
                    _hoveringOnHeader = false;
                    RowData rowData = dataGridView1.Rows[iRowIndex].DataBoundItem as RowData;
                    _currentTradingStrategy = _strategyToRowData.FirstOrDefault(x => x.Value == rowData).Key;
                    _mostRecentTradingStrategy = _currentTradingStrategy;
                    _mostRecentRowIndex = iRowIndex;
                }
            }
            else
            {
                _hoveringOnHeader = true;
            }
        }

        /// <summary>
        /// Clearing the current strategy here makes the next menu open over empty space hide the
        /// strategy items.
        /// </summary>
        private void dataGridView1_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            _currentTradingStrategy = null;
            _hoveringOnHeader = false;
        }

        /// <summary>
        /// Over the header, all item-specific entries and New and Load are hidden. Elsewhere, New
        /// and Load are shown, and when the pointer is over a strategy a multi-row selection
        /// collapses to that row before the strategy items are shown. Over empty rows the strategy
        /// items stay hidden.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            if (_hoveringOnHeader)
            {
                newTradingStrategyToolStripMenuItem.Visible = false;
                editTradingStrategyToolStripMenuItem.Visible = false;
                deleteTradingStrategyToolStripMenuItem.Visible = false;
                saveStrategyAsDefaultToolStripMenuItem.Visible = false;
                toolStripMenuItemEnableDisableStrategy.Visible = false;
                goToAlertWindowToolStripMenuItem.Visible = false;
                loadFromCloudToolStripMenuItem.Visible = false;
            }
            else
            {
                newTradingStrategyToolStripMenuItem.Visible = true;
                loadFromCloudToolStripMenuItem.Visible = true;

                if (_currentTradingStrategy != null)
                {
                    if (_mostRecentRowIndex != -1)
                    {
                        if (dataGridView1.SelectedRows.Count > 1)
                        {
                            dataGridView1.ClearSelection();
                            dataGridView1.Rows[_mostRecentRowIndex].Selected = true;
                        }
                    }

                    ShowStrategySpecificMenuItems();
                }
                else
                {
                    HideStrategySpecificMenuItems();
                }
            }
        }

        /// <summary>
        /// Hides the strategy items on every close, so each open decides them again.
        /// </summary>
        private void contextMenuStrip1_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            HideStrategySpecificMenuItems();
        }

        /// <summary>
        /// Makes the strategy items visible and sets their text and state from
        /// _currentTradingStrategy. Exactly one of the four text cases matches; for example, Long
        /// with ChartLongStrategy false gives "Set as Default Chart Long Strategy". The item is
        /// checked when either chart flag is set.
        /// </summary>
        private void ShowStrategySpecificMenuItems()
        {
            editTradingStrategyToolStripMenuItem.Visible = true;
            
            setStrategyAsChartDefaultToolStripMenuItem.Visible = true;
            setStrategyAsChartDefaultToolStripMenuItem.Checked = _currentTradingStrategy.ChartLongStrategy || _currentTradingStrategy.ChartShortStrategy;
            if (_currentTradingStrategy.Long && !_currentTradingStrategy.ChartLongStrategy)
            {
                setStrategyAsChartDefaultToolStripMenuItem.Text = "Set as Default Chart Long Strategy";
            }
            if (_currentTradingStrategy.Long && _currentTradingStrategy.ChartLongStrategy)
            {
                setStrategyAsChartDefaultToolStripMenuItem.Text = "Default Chart Long Strategy";
            }
            if (!_currentTradingStrategy.Long && !_currentTradingStrategy.ChartShortStrategy)
            {
                setStrategyAsChartDefaultToolStripMenuItem.Text = "Set as Default Chart Short Strategy";
            }
            if (!_currentTradingStrategy.Long && _currentTradingStrategy.ChartShortStrategy)
            {
                setStrategyAsChartDefaultToolStripMenuItem.Text = "Default Chart Short Strategy";
            }

            deleteTradingStrategyToolStripMenuItem.Visible = true;
            saveStrategyAsDefaultToolStripMenuItem.Visible = true;
            toolStripMenuItemEnableDisableStrategy.Visible = true;
            goToAlertWindowToolStripMenuItem.Visible = true;
            if (_currentTradingStrategy.TradingEnabled)
            {
                toolStripMenuItemEnableDisableStrategy.Text = "Strategy Enabled - Click to Disable";
                toolStripMenuItemEnableDisableStrategy.Checked = true;
            }
            else
            {
                toolStripMenuItemEnableDisableStrategy.Text = "Strategy Disabled - Click to Enable";
                toolStripMenuItemEnableDisableStrategy.Checked = false;
            }
            // The items that change or remove a strategy are disabled for Id "1" and "-1". Go To
            // Alert Window needs main alerts.
            editTradingStrategyToolStripMenuItem.Enabled = _currentTradingStrategy.Id != "1" && _currentTradingStrategy.Id != "-1";
            deleteTradingStrategyToolStripMenuItem.Enabled = _currentTradingStrategy.Id != "1" && _currentTradingStrategy.Id != "-1";
            toolStripMenuItemEnableDisableStrategy.Enabled = _currentTradingStrategy.Id != "1" && _currentTradingStrategy.Id != "-1";
            setStrategyAsChartDefaultToolStripMenuItem.Enabled = _currentTradingStrategy.Id != "1" && _currentTradingStrategy.Id != "-1";
            saveStrategyAsDefaultToolStripMenuItem.Enabled = _currentTradingStrategy.Id != "1" && _currentTradingStrategy.Id != "-1";
            goToAlertWindowToolStripMenuItem.Enabled = _currentTradingStrategy.MainAlerts != null;
        }

        /// <summary>
        /// Also hides the advanced exits item, which ShowStrategySpecificMenuItems does not make
        /// visible.
        /// </summary>
        private void HideStrategySpecificMenuItems()
        {
            setStrategyAsChartDefaultToolStripMenuItem.Visible = false;
            editTradingStrategyToolStripMenuItem.Visible = false;
            deleteTradingStrategyToolStripMenuItem.Visible = false;
            saveStrategyAsDefaultToolStripMenuItem.Visible = false;
            goToAlertWindowToolStripMenuItem.Visible = false;
            toolStripMenuItemEnableDisableStrategy.Visible = false;
            advancedExitsToolStripMenuItem.Visible = false;
        }

        /// <summary>
        /// Stops the strategy's main alerts for the length of the edit and records their config. On
        /// OK, while the strategy is still in the list, the list entry is replaced (raising
        /// ItemChanged) and alerts are requested again only when the config text changed. On
        /// cancel, or when the strategy is gone from the list, the old alerts are stopped and
        /// started again. Either way the grid is refreshed and the chart-default status is
        /// published.
        /// </summary>
        private void editTradingStrategyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_mostRecentTradingStrategy != null)
            {
                int index = _strategies.IndexOf(_mostRecentTradingStrategy);
                string oldConfig = "";
                if (_mostRecentTradingStrategy.MainAlerts != null)
                {
                    oldConfig = _mostRecentTradingStrategy.MainAlerts.Config;
                    _mostRecentTradingStrategy.MainAlerts.Stop();
                }

                // The logged index is -1 when the strategy is no longer in _strategies.
                SendMessage("Going to edit strategy: (" + index.ToString() + ") " + _mostRecentTradingStrategy.Name + ", config=" + oldConfig, "fileonly");

                GuiEnvironment.RecordUseCase("Robot.Main.StrategyGrid.EditStrategy", _sendManager);
                TradingStrategyForm form = new TradingStrategyForm(_connectionMaster, _accounts.ToList(), _mostRecentTradingStrategy);
                form.StartPosition = FormStartPosition.CenterParent;
                form.ShowDialog();
                if (form.DialogResult == DialogResult.OK && index != -1)
                {
                    _strategies[index] = form.TradingStrategy;

                    string newConfig = "";
                    if (form.TradingStrategy.MainAlerts != null)
                    {
                        newConfig = form.TradingStrategy.MainAlerts.Config;
                    }
                    // For example, when the form leaves the config unchanged, the alerts object
                    // the form returned is kept as it is.
                    if (_strategies[index].MainAlerts != null && !oldConfig.Equals(newConfig))
                    {
                        _strategies[index].MainAlerts.Stop();
                        _strategies[index].MainAlerts = _connectionMaster.StreamingAlertsManager.GetAlerts(newConfig);
                    }

                    if (TradingStrategyUserChanged != null)
                    {
                        TradingStrategyUserChanged(_strategies[index], "Saved Edits");
                    }
                }
                else if (_mostRecentTradingStrategy != null && _mostRecentTradingStrategy.MainAlerts != null)
                {
                    _mostRecentTradingStrategy.MainAlerts.Stop();
                    _mostRecentTradingStrategy.MainAlerts.Start();
                }
                dataGridView1.Refresh();
                UpdateStrategiesStatus();
            }
            else
            {
                SendMessage("Edit strategy clicked but most recent strategy is null.", "fileonly");
            }
        }

        /// <summary>
        /// Same edit flow for a strategy supplied by a caller, such as a chart default, with a null
        /// argument ignored. On cancel it only starts the old alerts. After a config change, the
        /// new alerts are requested with the edited strategy's own config.
        /// </summary>
        public void EditChartTradingStrategy(TradingStrategy tradingStrategy)
        {
            if (tradingStrategy == null)
            {
                return;
            }

            string oldConfig = "";
            int index = _strategies.IndexOf(tradingStrategy);
            if (tradingStrategy.MainAlerts != null)
            {
                oldConfig = tradingStrategy.MainAlerts.Config;
                tradingStrategy.MainAlerts.Stop();
            }

            string longOrShort = tradingStrategy.Long ? "long" : "short";
            SendMessage("Going to edit default chart " + longOrShort + " strategy: " + tradingStrategy.Name + ", config=" + oldConfig, "fileonly");

            GuiEnvironment.RecordUseCase("Robot.Main.StrategyGrid.EditChartStrategy", _sendManager);
            TradingStrategyForm form = new TradingStrategyForm(_connectionMaster, _accounts.ToList(), tradingStrategy);
            form.StartPosition = FormStartPosition.CenterParent;
            form.ShowDialog();
            if (form.DialogResult == DialogResult.OK && index != -1)
            {
                _strategies[index] = form.TradingStrategy;

                string newConfig = "";
                if (_strategies[index].MainAlerts != null)
                {
                    newConfig = _strategies[index].MainAlerts.Config;
                }
                if (_strategies[index].MainAlerts != null && !oldConfig.Equals(newConfig))
                {
                    _strategies[index].MainAlerts = _connectionMaster.StreamingAlertsManager.GetAlerts(_strategies[index].MainAlerts.Config);
                }

                if (TradingStrategyUserChanged != null)
                {
                    TradingStrategyUserChanged(_strategies[index], "Saved Edits");
                }
            }
            else if (tradingStrategy != null && tradingStrategy.MainAlerts != null)
            {
                tradingStrategy.MainAlerts.Start();
            }
            dataGridView1.Refresh();
            UpdateStrategiesStatus();
        }

        /// <summary>
        /// Acts only on strategies whose Id is neither "1" nor "-1", and only after a Yes
        /// confirmation. Alerts are stopped before removal. Remove raises BeforeRemove, which drops
        /// the row. The tracking fields are cleared so that later menu actions cannot target the
        /// removed strategy.
        /// </summary>
        private void deleteTradingStrategyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_mostRecentTradingStrategy != null)
            {
                if (_mostRecentTradingStrategy.Id != "1" && _mostRecentTradingStrategy.Id != "-1")
                {
                    if (MessageBox.Show("Really delete selected strategy: " + _mostRecentTradingStrategy.Name + "?", "Delete Strategy Confirmation", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        if (_mostRecentTradingStrategy.MainAlerts != null)
                        {
                            // The number logged is the grid row index, not the list index.
                            SendMessage("Deleting strategy: (" + _mostRecentRowIndex.ToString() + ") " + _mostRecentTradingStrategy.Name + ", config=" + _mostRecentTradingStrategy.MainAlerts.Config);
                            _mostRecentTradingStrategy.MainAlerts.Stop();
                        }
                        else
                        {
                            SendMessage("Deleting strategy: (" + _mostRecentRowIndex.ToString() + ") " + _mostRecentTradingStrategy.Name + ", config=NONE");
                        }

                        _strategies.Remove(_mostRecentTradingStrategy);
                        _currentTradingStrategy = null;
                        _mostRecentTradingStrategy = null;
                        _mostRecentRowIndex = -1;

                        GuiEnvironment.RecordUseCase("Robot.Main.StrategyGrid.StrategyDeleted", _sendManager);
                    }
                }
            }
            else
            {
                SendMessage("Delete strategy clicked but most recent strategy is null.");
            }
        }

        /// <summary>
        /// A right press makes the pressed cell current and selects its row, so the context menu
        /// acts on what was clicked. Any button updates the tracking fields from the pressed row.
        /// </summary>
        private void dataGridView1_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            int iRowIndex = e.RowIndex;
            if (iRowIndex != -1)
            {
                if (e.Button == MouseButtons.Right)
                {
                    dataGridView1.CurrentCell = dataGridView1[e.ColumnIndex, e.RowIndex];
                    dataGridView1.Rows[iRowIndex].Selected = true;
                }

                RowData rowData = dataGridView1.Rows[iRowIndex].DataBoundItem as RowData;
                _currentTradingStrategy = _strategyToRowData.FirstOrDefault(x => x.Value == rowData).Key;
                _mostRecentTradingStrategy = _currentTradingStrategy;
                _mostRecentRowIndex = iRowIndex;
            }
        }
        
        /// <summary>
        /// Applies the saved column layout, then hides the AdvancedExitsEnabled column unless in
        /// development mode. It then reads PINNED, SORTING and, when sorting is on, SORTTYPE
        /// (default Descending) and SORTINGBY. The SORTINGBY value is matched against each column's
        /// InternalCode, and a non-empty value sorts the rows and marks the headers.
        /// </summary>
        public void Restore(XmlNode description)
        {
            if (XmlHelper.Node(description, "COLUMNS") != null)
            {
                _columnListState.LoadFrom(XmlHelper.Node(description, "COLUMNS"));
                _columnListState.isNewer = true;
                _columnListState.SaveTo(dataGridView1, "TRADING_STRATEGY_GRID");
            }

            if (!GuiEnvironment.DevelopmentMode)
            {
                foreach (CyleNia.TIProGUI.Column col in dataGridView1.Columns.OfType<CyleNia.TIProGUI.Column>().ToList())
                {
                    if (col.ColumnInfo.WireName.Equals("AdvancedExitsEnabled"))
                    {
                        col.Visible = false;
                    }
                }
            }

            Pinned = XmlHelper.Property(description, "PINNED", false);
            _sorting = XmlHelper.Property(description, "SORTING", false);
            if (_sorting)
            {
                _sortType = XmlHelper.PropertyEnum<SortType>(description, "SORTTYPE", SortType.Descending);
                string wireName = XmlHelper.Property(description, "SORTINGBY", "");

                if (wireName != "")
                {
                    foreach (ColumnInfo ci in _columns.ToList())
                    {
                        if (ci.InternalCode == wireName)
                            _sortByColumn = ci;
                    }

                    if (wireName != "")
                    {
                        RowDataHelper.DoSorting(dataGridView1, _rowDatas, _sortByColumn, _sortType, "", true);
                        RowDataHelper.FixCellHeaders(dataGridView1, _columns, _sortByColumn);
                    }
                    else
                    {
                        _sorting = false; // didn't find this column
                    }
                }
                else
                {
                    // An empty SORTINGBY turns sorting off.
                    _sorting = false; // Sorting with no column is pointless
                }
            }
        }

        /// <summary>
        /// Writes the keys that Restore reads. SORTINGBY is written only once a sort column has
        /// been chosen; SORTTYPE is always written.
        /// </summary>
        public void Save(XmlNode parent)
        {
            _columnListState.LoadFrom(dataGridView1);
            _columnListState.SaveTo(XmlHelper.NewNode(parent, "COLUMNS"));
            XmlHelper.SetProperty(parent, "SORTING", _sorting.ToString());
            XmlHelper.SetProperty(parent, "PINNED", Pinned);
            if (null != _sortByColumn)
            {
                XmlHelper.SetProperty(parent, "SORTINGBY", _sortByColumn.InternalCode);
            }
            XmlHelper.SetProperty(parent, "SORTTYPE", _sortType.ToString());
        }

        private void closeTabToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TabPageWithSingleControl.RemoveTabFromParent(this.Parent);
        }

        /// <summary>
        /// Flips TradingEnabled on the last targeted strategy, records the matching use case and
        /// raises TradingStrategyUserChanged with "Enabled" or "Disabled". RefreshGrid then
        /// rewrites the row data and sorts again.
        /// </summary>
        private void toolStripMenuItemEnableDisableStrategy_Click(object sender, EventArgs e)
        {
            if (_mostRecentTradingStrategy != null)
            {
                _mostRecentTradingStrategy.TradingEnabled = !_mostRecentTradingStrategy.TradingEnabled;

                string strategyStatus = "Enabled";
                if (!_mostRecentTradingStrategy.TradingEnabled)
                {
                    strategyStatus = "Disabled";
                }

                if (_mostRecentTradingStrategy.TradingEnabled)
                {
                    GuiEnvironment.RecordUseCase("Robot.Main.StrategyGrid.StrategyEnabled", _sendManager);
                }
                else
                {
                    GuiEnvironment.RecordUseCase("Robot.Main.StrategyGrid.StrategyDisabled", _sendManager);
                }

                if (TradingStrategyUserChanged != null)
                {
                    TradingStrategyUserChanged(_mostRecentTradingStrategy, strategyStatus);
                }

                RefreshGrid();
            }
        }
        
        /// <summary>
        /// Reuses an open, undisposed AlertForm whose config string equals the strategy's main
        /// config, restoring and raising it; otherwise it opens a new one, placed relative to
        /// _parentForm when that is set. In both cases the form receives OddsMaker settings derived
        /// from the strategy.
        /// </summary>
        private void goToAlertWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Robot.Main.StrategyGrid.GoToAlertWindow", _sendManager);
            if (_mostRecentTradingStrategy != null && _mostRecentTradingStrategy.MainAlerts != null)
            {
                var existingAlertsForms = Application.OpenForms.OfType<AlertForm>().ToList().Where(x => !x.IsDisposed && x.GetConfigString() == _mostRecentTradingStrategy.MainAlerts.Config).ToList();
                if (existingAlertsForms.Count > 0)
                {
                    AlertForm form = existingAlertsForms.First();
                    form.WindowState = FormWindowState.Normal;
                    form.BringToFront();
                    var settings = GetOddsMakerSettings(_mostRecentTradingStrategy);
                    form.SetOddsMakerSettings(settings);
                }
                else
                {
                    AlertForm form = new AlertForm(_connectionMaster, _mostRecentTradingStrategy.MainAlerts.Config);
                    var settings = GetOddsMakerSettings(_mostRecentTradingStrategy);
                    form.SetOddsMakerSettings(settings);
                    form.Show();
                    if (_parentForm != null)
                    {
                        GuiEnvironment.SetWindowOpeningPosition(form, _parentForm);
                    }
                }
            }
        }



        /// <summary>
        /// Translates the strategy's entry window, stops and time stop into OddsMaker dialog
        /// settings. Entry start is the minutes from market open to StartTime, and entry end the
        /// minutes from EndTime to market close; both are truncated toward zero, so 14.9 becomes
        /// 14. UseDollars is set when either the stop or the target is in dollars, and percent is
        /// used otherwise.
        /// </summary>
        private OddsMakerConfigMemento GetOddsMakerSettings(TradingStrategy strategy)
        {
            OddsMakerConfigMemento omcm = new OddsMakerConfigMemento();
            omcm.Long = strategy.Long;
            omcm.EntryMinutesStart = (int)(strategy.StartTime - GuiEnvironment.GetMarketOpenLocalTime()).TotalMinutes;
            omcm.EntryMinutesEnd = (int)(GuiEnvironment.GetMarketCloseLocalTime() - strategy.EndTime).TotalMinutes;
            omcm.cboLocation = 0;
            omcm.UseProfitTarget = strategy.TargetType == TradeStopLossType.StopLossPercent || strategy.TargetType == TradeStopLossType.StopLossDollars;
            omcm.ProfitTarget = (double)strategy.TargetOffset;
            omcm.UseStopLoss = strategy.StopLossType == TradeStopLossType.StopLossDollars || strategy.StopLossType == TradeStopLossType.StopLossPercent;
            omcm.StopLoss = (double)strategy.StopLossOffset;
            omcm.UseDollars = strategy.StopLossType == TradeStopLossType.StopLossDollars || strategy.TargetType == TradeStopLossType.StopLossDollars;
            omcm.UsePercent = !omcm.UseDollars;
            // Time of day is split three ways. Minute 0 with days > 0 exits at a future open. Days
            // > 0 with minute ≥ 385 exits at a future close. Anything else exits a number of
            // minutes before the close; for example, 370 minutes after the open gives 20 minutes
            // before.
            if (strategy.TimeStopType == TradeTimeStopType.TimeAfterSignal)
            {
                omcm.UseExitTimeMinutesAfter = true;
                omcm.ExitTimeMinutesAfter = strategy.TimeStopDuration;
            }
            else if (strategy.TimeStopType == TradeTimeStopType.TimeOfDay)
            {
                if (strategy.TimeStopMinutesAfterOpen == 0 && strategy.TimeStopDays > 0)
                {
                    omcm.UseExitTimeFutureOpen = true;
                    omcm.ExitTimeOpenDays = strategy.TimeStopDays;
                    omcm.ExitTimeCloseDays = omcm.ExitTimeOpenDays;
                }
                else if (strategy.TimeStopDays > 0 && strategy.TimeStopMinutesAfterOpen >= 390 - 5)
                {
                    omcm.UseExitTimeFutureClose = true;
                    omcm.ExitTimeCloseDays = strategy.TimeStopDays;
                    omcm.ExitTimeOpenDays = omcm.ExitTimeCloseDays;
                }
                else
                {
                    omcm.UseExitAtTimeOfDay = true;
                    omcm.ExitTimeMinutesBefore = 390 - strategy.TimeStopMinutesAfterOpen;
                }
            }

            if (strategy.ExitAlerts != null)
            {
                omcm.ExitCondition = strategy.ExitAlerts.Config;
                omcm.UseExitCondAnotherAlert = true;
            }

            return omcm;
        }

        /// <summary>
        /// Captures the selected cells and clears the selection, then handles the click and selects
        /// the captured cells again. On the header, the double-clicked column becomes the sort
        /// column and _sortType flips: Descending becomes None and any other value becomes
        /// Descending. On a row, the strategy's last symbol is sent to the external connector on
        /// _linkChannel, with the exchange from the symbol cache or "" when that is null.
        /// </summary>
        private void dataGridView1_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            updateSelectedCellDictionary();
            dataGridView1.ClearSelection();
            if (e.RowIndex == -1)
            {
                CyleNia.TIProGUI.Column column = (CyleNia.TIProGUI.Column)dataGridView1.Columns[e.ColumnIndex];
                if ((null != column) && (null != column.ColumnInfo))
                {
                    GuiEnvironment.RecordUseCase("Robot.Main.StrategyGrid.Sort." + column.ColumnInfo.InternalCode, _sendManager);
                    _sortByColumn = column.ColumnInfo;
                    _sorting = true;
                    if (!_sorting)
                    {
                        _sortType = SortType.None;
                    }
                    else if (_sortType == SortType.Descending)
                    {
                        _sortType = SortType.None;
                    }
                    else
                    {
                        _sortType = SortType.Descending;
                    }

                    RowDataHelper.DoSorting(dataGridView1, _rowDatas, _sortByColumn, _sortType, "", true);
                    RowDataHelper.FixCellHeaders(dataGridView1, _columns, _sortByColumn);
                }
            }
            else
            {
                int index = e.RowIndex;
                // The grid is bound to _rowDatas, so the grid row index indexes this list
                // directly.
                RowData rowData = _rowDatas[index];
                if (rowData != null && rowData.Data.ContainsKey("object"))
                {
                    TradingStrategy strategy = rowData.Data["object"] as TradingStrategy;
                    if (strategy != null)
                    {
                        string symbol = strategy.LastSymbol;
                        // A strategy that has no last symbol sends nothing.
                        if (symbol != "")
                        {
                            string exchange = _connectionMaster.SymbolDetailsCacheManager.Request(symbol).Exchange ?? "";
                            GuiEnvironment.sendSymbolToExternalConnector(symbol, exchange, "", null, rowData, false, "", false, _linkChannel, GuiEnvironment.GetDockWindowID(ParentForm));
                        }
                    }
                }
            }

            setSelectedRows();
        }

        /// <summary>
        /// Posts the same send as the row double-click to the UI thread, without waiting for it.
        /// </summary>
        private void ExchangeCallback(string symbol, string exchange, RowData rowData)
        {
            this.BeginInvokeIfRequired(new MethodInvoker(() =>
            {
                GuiEnvironment.sendSymbolToExternalConnector(symbol, exchange, "", null, rowData, false, "", false, _linkChannel, GuiEnvironment.GetDockWindowID(ParentForm));
            }));
        }

        /// <summary>
        /// Does nothing when MessageSent has no subscribers.
        /// </summary>
        private void SendMessage(string message, string source = "StrategyGrid")
        {
            MessageSent?.Invoke(message, source);
        }

        /// <summary>
        /// True for the whole run of the cloud load handler; refreshTimer_Tick checks it.
        /// </summary>
        bool _loadingFromCloud = false;
        /// <summary>
        /// After the cloud dialog returns an item definition, each child of LAYOUT is read. A
        /// MULTI_STRATEGY_WINDOW converts every child of its STRATEGIES node, and an ALERT_WINDOW
        /// converts itself. Conversions that give null are dropped, and empty Ids are filled with
        /// generated ones. With no existing strategies, all new ones are added; otherwise a confirm
        /// dialog chooses Add, Replace or ReplaceByName. The full list is logged before and after
        /// the load.
        /// </summary>
        private void loadFromCloudToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _loadingFromCloud = true;
            LoadFromCloud form = new LoadFromCloud(_sendManager, false, false, null);
            form.CreateLayoutOnLoad = false;
            form.StartPosition = FormStartPosition.CenterParent;
            form.ShowDialog();
            if (form.DialogResult == DialogResult.OK && form.ItemDefinition != null)
            {
                int count = 1;
                foreach (TradingStrategy strategy in _strategies.ToList())
                {
                    SendMessage("[StrategyGrid Add] Before load to cloud strategy " + count + ". " + strategy.Name + ", long=" + strategy.Long + ", id=" + strategy.Id, "StrategyGrid");
                    count++;
                }

                List<TradingStrategy> newStrategies = new List<TradingStrategy>();
                XmlNode layout = XmlHelper.Node(form.ItemDefinition, "LAYOUT");
                foreach (XmlNode child in layout.ChildNodes)
                {
                    if (XmlHelper.Property(child, "FORM_TYPE", "") == "MULTI_STRATEGY_WINDOW")
                    {
                        XmlNode strategies = XmlHelper.Node(child, "STRATEGIES");
                        foreach (XmlNode strategy in strategies.ChildNodes)
                        {
                            TradingStrategy tradingStrategy = ConvertAlertsToTradingStrategy(strategy);
                            if (tradingStrategy != null)
                            {
                                newStrategies.Add(tradingStrategy);
                            }
                        }
                    }
                    else if (XmlHelper.Property(child, "FORM_TYPE", "") == "ALERT_WINDOW")
                    {
                        TradingStrategy tradingStrategy = ConvertAlertsToTradingStrategy(child);
                        if (tradingStrategy != null)
                        {
                            newStrategies.Add(tradingStrategy);
                        }
                    }
                }

                count = 1;
                foreach (TradingStrategy strategy in newStrategies)
                {
                    if (strategy.Id == "")
                    {
                        strategy.Id = TradingStrategy.GenerateId();
                    }
                    SendMessage("[StrategyGrid Add] Found strategy from load to cloud " + count + ". " + strategy.Name + ", long=" + strategy.Long + ", id=" + strategy.Id, "StrategyGrid");
                    count++;
                }

                if (newStrategies.Count > 0)
                {
                    if (_strategies.ToList().Count > 0)
                    {
                        // Counts new strategies whose name matches at least one existing name. For
                        // example, new A, B and C against existing A, A and D gives 1.
                        int numSimilarStrategies = 0;
                        foreach (TradingStrategy strategy in newStrategies)
                        {
                            int similar = _strategies.ToList().Where(x => x.Name == strategy.Name).Count();
                            if (similar > 0)
                            {
                                numSimilarStrategies++;
                            }
                        }
                        LoadStrategiesFromCloudConfirm form2 = new LoadStrategiesFromCloudConfirm(newStrategies.Count, _strategies.ToList().Count, numSimilarStrategies);
                        form2.StartPosition = FormStartPosition.CenterParent;
                        if (form2.ShowDialog() == DialogResult.OK)
                        {
                            if (form2.LoadStrategyType == LoadStrategyFromCloudType.Add)
                            {
                                foreach (TradingStrategy strategy in newStrategies)
                                {
                                    SendMessage("[StrategyGrid Add] Adding strategy " + strategy.Name + ", long=" + strategy.Long + ", id=" + strategy.Id, "StrategyGrid");
                                    _strategies.Add(strategy);
                                }
                            }
                            else if (form2.LoadStrategyType == LoadStrategyFromCloudType.Replace)
                            {
                                // Replace keeps strategies with Id "1" or "-1" and removes every
                                // other strategy, after stopping its alerts, before adding the new
                                // set.
                                foreach (TradingStrategy strategy in _strategies.ToList())
                                {
                                    if (strategy.Id != "1" && strategy.Id != "-1")
                                    {
                                        if (strategy.MainAlerts != null)
                                        {
                                            strategy.MainAlerts.Stop();
                                        }
                                        SendMessage("[StrategyGrid Replace] Removing strategy " + strategy.Name + ", long=" + strategy.Long + ", id=" + strategy.Id, "StrategyGrid");
                                        _strategies.Remove(strategy);
                                    }
                                }
                                foreach (TradingStrategy strategy in newStrategies)
                                {
                                    SendMessage("[StrategyGrid Replace] Adding strategy " + strategy.Name + ", long=" + strategy.Long + ", id=" + strategy.Id, "StrategyGrid");
                                    _strategies.Add(strategy);
                                }
                            }
                            else if (form2.LoadStrategyType == LoadStrategyFromCloudType.ReplaceByName)
                            {
                                // ReplaceByName merges each new strategy into the first existing
                                // strategy with the same name and then stops the new strategy's
                                // alerts, because only their config was copied. New strategies
                                // without a matching name are not added.
                                foreach (TradingStrategy strategy in newStrategies)
                                {
                                    if (_strategies.ToList().Where(x => x.Name == strategy.Name).Count() > 0)
                                    {
                                        TradingStrategy oldStrategy = _strategies.ToList().Where(x => x.Name == strategy.Name).First();
                                        SendMessage("[StrategyGrid Merge] Merging strategy " + strategy.Name + ", long=" + strategy.Long + ", id=" + strategy.Id + " with strategy " + oldStrategy.Name + ", long=" + oldStrategy.Long + ", id=" + oldStrategy.Id, "StrategyGrid");
                                        MergeStrategy(oldStrategy, strategy);
                                        if (strategy.MainAlerts != null)
                                        {
                                            strategy.MainAlerts.Stop();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (TradingStrategy strategy in newStrategies)
                        {
                            SendMessage("[StrategyGrid Add] No strategies found so adding strategy " + strategy.Name + ", long=" + strategy.Long + ", id=" + strategy.Id, "StrategyGrid");
                            _strategies.Add(strategy);
                        }
                    }
                }

                count = 1;
                foreach (TradingStrategy strategy in _strategies.ToList())
                {
                    SendMessage("[StrategyGrid Add] After load to cloud strategy " + count + ". " + strategy.Name + ", long=" + strategy.Long + ", id=" + strategy.Id, "StrategyGrid");
                    count++;
                }
            }
            _loadingFromCloud = false;
        }

        /// <summary>
        /// Copies direction, entry times, time stop, stop loss, target and trailing stop onto the
        /// existing strategy, so its identity, name and list position stay as they were. Main and
        /// exit alerts are replaced by stopping the old ones and requesting new ones for the new
        /// config. When the new strategy has no alerts of a kind, the original keeps its stopped
        /// alerts of that kind.
        /// </summary>
        private void MergeStrategy(TradingStrategy originalStrategy, TradingStrategy newStrategy)
        {
            originalStrategy.Long = newStrategy.Long;

            if (originalStrategy.MainAlerts != null)
            {
                originalStrategy.MainAlerts.Stop();
            }
            if (newStrategy.MainAlerts != null)
            {
                originalStrategy.MainAlerts = _connectionMaster.StreamingAlertsManager.GetAlerts(newStrategy.MainAlerts.Config);
            } 
            
            originalStrategy.StartTime = newStrategy.StartTime;
            originalStrategy.EndTime = newStrategy.EndTime;

            originalStrategy.TimeStopMinutesAfterOpen = newStrategy.TimeStopMinutesAfterOpen;
            originalStrategy.TimeStopType = newStrategy.TimeStopType;
            originalStrategy.TimeStopDays = newStrategy.TimeStopDays;
            originalStrategy.TimeStopDuration = newStrategy.TimeStopDuration;

            originalStrategy.StopLossType = newStrategy.StopLossType;
            originalStrategy.StopLossOffset = newStrategy.StopLossOffset;
            originalStrategy.StopLossFilter = newStrategy.StopLossFilter;

            originalStrategy.TargetType = newStrategy.TargetType;
            originalStrategy.TargetOffset = newStrategy.TargetOffset;
            originalStrategy.TargetFilter = newStrategy.TargetFilter;

            originalStrategy.TrailingStopType = newStrategy.TrailingStopType;
            originalStrategy.TrailingStopOffset = newStrategy.TrailingStopOffset;

            if (originalStrategy.ExitAlerts != null)
            {
                originalStrategy.ExitAlerts.Stop();
            }
            if (newStrategy.ExitAlerts != null)
            {
                originalStrategy.ExitAlerts = _connectionMaster.StreamingAlertsManager.GetAlerts(newStrategy.ExitAlerts.Config);
            }
        }

        /// <summary>
        /// Builds a strategy from a saved alert window node. It returns null unless the node has a
        /// non-empty CONFIG and an ODDSMAKER child. The config is edited through
        /// MakeConfigStringEdits before alerts are requested, and the window name derived from it
        /// becomes the strategy name.
        /// </summary>
        private TradingStrategy ConvertAlertsToTradingStrategy(XmlNode xml)
        {
            TradingStrategy strategy = new TradingStrategy(_connectionMaster);
            if (XmlHelper.Property(xml, "CONFIG", "") != "")
            {
                string config = XmlHelper.Property(xml, "CONFIG", "");
                config = TradingStrategy.MakeConfigStringEdits(config);
                strategy.MainAlerts = _connectionMaster.StreamingAlertsManager.GetAlerts(config);
                strategy.Name = GuiEnvironment.GetWindowName(config);
            }
            else
            {
                return null;
            }

            XmlNode oddsmaker = XmlHelper.Node(xml, "ODDSMAKER");
            if (oddsmaker == null)
            {
                return null;
            }

            strategy.Long = XmlHelper.Property(oddsmaker, "LONG", true);

            // Minute and hour fields are added together, with the hour field converted to
            // minutes.
            strategy.StartTimeMinutesFromOpen = XmlHelper.Property(oddsmaker, "TXT_ENTRY_MINUTES_START", 0) + XmlHelper.Property(oddsmaker, "TXT_ENTRY_HOURS_START", 0) * 60;
            // For example, TXT_ENTRY_MINUTES_END 15 with TXT_ENTRY_HOURS_END 1 gives 75.
            strategy.EndTimeMinutesFromClose = XmlHelper.Property(oddsmaker, "TXT_ENTRY_MINUTES_END", 0) + XmlHelper.Property(oddsmaker, "TXT_ENTRY_HOURS_END", 0) * 60;

            // The exit-time options are tested in this order, and the first flag found set wins.
            // With no flag set, the exit is a number of minutes after the signal.
            if (XmlHelper.Property(oddsmaker, "RDO_EXIT_TIME_FUTURE_CLOSE", false))
            {
                strategy.TimeStopMinutesAfterOpen = 390 - 5;
                strategy.TimeStopType = TradeTimeStopType.AtCloseDays;
                // The stored day count is one more than the saved one; for example,
                // EXIT_TIME_CLOSE_DAYS 2 gives 3.
                strategy.TimeStopDays = XmlHelper.Property(oddsmaker, "EXIT_TIME_CLOSE_DAYS", 0) + 1;
            }
            else if (XmlHelper.Property(oddsmaker, "RDO_EXIT_TIME_AT_THE_OPEN", false))
            {
                strategy.TimeStopMinutesAfterOpen = 0;
                strategy.TimeStopType = TradeTimeStopType.AtOpenDays;
                strategy.TimeStopDays = XmlHelper.Property(oddsmaker, "EXIT_TIME_OPEN_DAYS", 0) + 1;
            }
            else if (XmlHelper.Property(oddsmaker, "RDO_EXIT_AT_THE_CLOSE", false))
            {
                strategy.TimeStopType = TradeTimeStopType.TimeOfDay;
                // For example, EXIT_TIME_MINUTES_BEFORE 10 gives minute 380, which is lowered to
                // 390 minus MIN_MINUTES_FROM_CLOSE_FOR_TIME_STOP when it reaches that value.
                strategy.TimeStopMinutesAfterOpen = 390 - XmlHelper.Property(oddsmaker, "EXIT_TIME_MINUTES_BEFORE", 0);
                if (strategy.TimeStopMinutesAfterOpen >= 390 - TradingStrategy.MIN_MINUTES_FROM_CLOSE_FOR_TIME_STOP)
                {
                    strategy.TimeStopMinutesAfterOpen = 390 - TradingStrategy.MIN_MINUTES_FROM_CLOSE_FOR_TIME_STOP;
                }
            }
            else
            {
                strategy.TimeStopType = TradeTimeStopType.TimeAfterSignal;
                strategy.TimeStopDuration = XmlHelper.Property(oddsmaker, "EXIT_TIME_MINUTES_AFTER", 0);
            }

            // One percent flag governs both the stop loss and the profit target. A filter, when
            // enabled, takes priority over both percent and dollars.
            bool useStopPercent = XmlHelper.Property(oddsmaker, "RDO_BY_AT_LEAST_PERCENT", false);
            if (XmlHelper.Property(oddsmaker, "CHK_STOP_LOSS", false))
            {
                bool useFilterStop = XmlHelper.Property(oddsmaker, "USE_STOP_LOSS_FILTER", false);
                string filterStop = XmlHelper.Property(oddsmaker, "STOP_LOSS_FILTER", "SmartStopD");
                if (useFilterStop)
                {
                    strategy.StopLossType = TradeStopLossType.StopLossFilter;
                    strategy.StopLossFilter = filterStop;
                }
                else if (useStopPercent)
                {
                    strategy.StopLossType = TradeStopLossType.StopLossPercent;
                }
                else
                {
                    strategy.StopLossType = TradeStopLossType.StopLossDollars;
                }
                // The offset is read even when a filter type was chosen.
                strategy.StopLossOffset = (decimal)XmlHelper.Property(oddsmaker, "TXT_STOP_LOSS", 0.0);
            }
            else
            {
                strategy.StopLossType = TradeStopLossType.None;
            }

            if (XmlHelper.Property(oddsmaker, "CHK_PROFIT_TARGET", false))
            {
                bool useFilterTarget = XmlHelper.Property(oddsmaker, "USE_PROFIT_TARGET_FILTER", false);
                string filterTarget = XmlHelper.Property(oddsmaker, "PROFIT_TARGET_FILTER", "SmartStopD");
                if (useFilterTarget)
                {
                    strategy.TargetType = TradeStopLossType.StopLossFilter;
                    strategy.TargetFilter = filterTarget;
                }
                else if (useStopPercent)
                {
                    strategy.TargetType = TradeStopLossType.StopLossPercent;
                }
                else
                {
                    strategy.TargetType = TradeStopLossType.StopLossDollars;
                }
                strategy.TargetOffset = (decimal)XmlHelper.Property(oddsmaker, "TXT_PROFIT_TARGET", 0.0);
            }
            else
            {
                strategy.TargetType = TradeStopLossType.None;
            }

            // An exit on another alert and a percent trailing exit exclude each other; when
            // neither flag is set, no exit condition is set.
            if (XmlHelper.Property(oddsmaker, "RDO_EXIT_COND_ANOTHER_ALERT", false))
            {
                strategy.ExitAlerts = _connectionMaster.StreamingAlertsManager.GetAlerts(XmlHelper.Property(oddsmaker, "EXIT_CONDITION", ""));
            }
            else if (XmlHelper.Property(oddsmaker, "RDO_EXIT_COND_PERCENT", false))
            {
                strategy.TrailingStopType = TradeStopLossType.StopLossPercent;
                strategy.TrailingStopOffset = (decimal)XmlHelper.Property(oddsmaker, "TXT_EXIT_COND_PERCENT", 0.0);
            }

            return strategy;
        }

        private void buttonSelectAll_Click(object sender, EventArgs e)
        {
            dataGridView1.SelectAll();
        }

        /// <summary>
        /// Sets every row's selection from its direction, so short rows are deselected. Rows
        /// without a strategy keep their state.
        /// </summary>
        private void buttonSelectLong_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dataGridView1.Rows.OfType<DataGridViewRow>().ToList())
            {
                RowData rowData = row.DataBoundItem as RowData;
                if (rowData != null && rowData.Data.ContainsKey("object"))
                {
                    TradingStrategy strategy = rowData.Data["object"] as TradingStrategy;
                    if (strategy != null)
                    {
                        row.Selected = strategy.Long;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of the Long button: long rows are deselected.
        /// </summary>
        private void buttonSelectShort_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dataGridView1.Rows.OfType<DataGridViewRow>().ToList())
            {
                RowData rowData = row.DataBoundItem as RowData;
                if (rowData != null && rowData.Data.ContainsKey("object"))
                {
                    TradingStrategy strategy = rowData.Data["object"] as TradingStrategy;
                    if (strategy != null)
                    {
                        row.Selected = !strategy.Long;
                    }
                }
            }
        }

        /// <summary>
        /// Enables every selected strategy, including Id "1" and "-1", without raising
        /// TradingStrategyUserChanged. The timer's row rewrite shows the change within a second.
        /// </summary>
        private void buttonEnableSelected_Click(object sender, EventArgs e)
        {
            foreach (var selectedRow in dataGridView1.SelectedRows)
            {
                RowData rowData = ((DataGridViewRow)selectedRow).DataBoundItem as RowData;
                if (rowData != null && rowData.Data.ContainsKey("object"))
                {
                    TradingStrategy tradingStrategy = rowData.Data["object"] as TradingStrategy;
                    if (tradingStrategy != null)
                    {
                        tradingStrategy.TradingEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Same as buttonEnableSelected_Click, but sets TradingEnabled to false.
        /// </summary>
        private void buttonDisableSelected_Click(object sender, EventArgs e)
        {
            foreach (var selectedRow in dataGridView1.SelectedRows)
            {
                RowData rowData = ((DataGridViewRow)selectedRow).DataBoundItem as RowData;
                if (rowData != null && rowData.Data.ContainsKey("object"))
                {
                    TradingStrategy tradingStrategy = rowData.Data["object"] as TradingStrategy;
                    if (tradingStrategy != null)
                    {
                        tradingStrategy.TradingEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Selected strategies, excluding rows without a strategy and strategies whose Id is "1" or
        /// "-1".
        /// </summary>
        private List<TradingStrategy> GetSelectedStrategies()
        {
            List<TradingStrategy> selectedStrategies = new List<TradingStrategy>();
            foreach (var selectedRow in dataGridView1.SelectedRows)
            {
                RowData rowData = ((DataGridViewRow)selectedRow).DataBoundItem as RowData;
                if (rowData != null && rowData.Data.ContainsKey("object"))
                {
                    TradingStrategy tradingStrategy = rowData.Data["object"] as TradingStrategy;
                    if (tradingStrategy != null && tradingStrategy.Id != "1" && tradingStrategy.Id != "-1")
                    {
                        selectedStrategies.Add(tradingStrategy);
                    }
                }
            }
            return selectedStrategies;
        }

        /// <summary>
        /// Deletes the eligible selected strategies after one confirmation. Each strategy's alerts
        /// are stopped first, and each removal drops its row through BeforeRemove. When nothing
        /// eligible is selected, no dialog appears.
        /// </summary>
        private void buttonDeleteSelected_Click(object sender, EventArgs e)
        {
            List<TradingStrategy> tradingStrategies = GetSelectedStrategies();
            int numStrategies = tradingStrategies.Count;

            if (numStrategies > 0)
            {
                if (MessageBox.Show("Really delete " + numStrategies.ToString() + " strategies?", "Delete Strategies", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    foreach (TradingStrategy strategy in tradingStrategies)
                    {
                        if (strategy.MainAlerts != null)
                        {
                            strategy.MainAlerts.Stop();
                        }
                        _strategies.Remove(strategy);
                    }
                }
            }
        }
        
        /// <summary>
        /// Queues only a strategy that has main alerts and an Id other than "1" and "-1".
        /// </summary>
        private void runOddsMakerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_mostRecentTradingStrategy != null && _mostRecentTradingStrategy.MainAlerts != null && _mostRecentTradingStrategy.Id != "1" && _mostRecentTradingStrategy.Id != "-1")
            {
                PopulateOddsMaker(_mostRecentTradingStrategy);
            }
        }

        /// <summary>
        /// Collects the strategies that are queued, not running and have main alerts, then runs
        /// them on a BackgroundWorker, passing the list inside an object array. _oddsMakerRunning
        /// stays true until the worker completes. The completion handler calls this method again,
        /// so strategies queued meanwhile run in the next batch, and the chain stops when none are
        /// left queued.
        /// </summary>
        private void PopulateOddsMaker()
        {
            List<TradingStrategy> tradingStrategies = new List<TradingStrategy>();
            foreach (TradingStrategy strategy in _strategies.ToList())
            {
                if (strategy.Id != "1" && strategy.Id != "-1" && strategy.OddsMakerIsQueued && !strategy.OddsMakerIsRunning && strategy.MainAlerts != null)
                {
                    tradingStrategies.Add(strategy);
                }
            }

            if (tradingStrategies.Count > 0)
            {
                BackgroundWorker bgw = new BackgroundWorker();
                bgw.DoWork += new DoWorkEventHandler(bgw_DoWork);
                bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
                object[] o = { tradingStrategies };
                _oddsMakerRunning = true;
                bgw.RunWorkerAsync(o);
            }
        }

        /// <summary>
        /// True while a worker batch runs. QueueStrategyForOddsMaker starts a batch only while this
        /// is false.
        /// </summary>
        private bool _oddsMakerRunning = false;

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, so the next batch starts
        /// from there.
        /// </summary>
        private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _oddsMakerRunning = false;
            PopulateOddsMaker();
        }

        /// <summary>
        /// Runs on a pool thread and handles the strategies one at a time. Each has its queued flag
        /// cleared and its run started, and the loop then polls every second until
        /// OddsMakerIsRunning turns false before moving on. Three strategies therefore run one
        /// after another, never at the same time.
        /// </summary>
        private void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] o = e.Argument as object[];
            var tradingStrategies = o[0] as List<TradingStrategy>;
            if (tradingStrategies != null)
            {
                foreach (var strategy in tradingStrategies)
                {
                    strategy.OddsMakerIsQueued = false;
                    strategy.RunOddsMaker();
                    while (strategy.OddsMakerIsRunning)
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
        }

        /// <summary>
        /// Queues the single strategy; a batch starts only when none is running.
        /// </summary>
        private void PopulateOddsMaker(TradingStrategy strategy)
        {
            QueueStrategyForOddsMaker(strategy);
        }

        /// <summary>
        /// Builds an OddsMaker request from the strategy, or returns null without main alerts. A
        /// fixed-offset target or stop sets its value; a filter type sets the filter only when its
        /// name is non-empty. Percent success is used when either the stop or the target is a
        /// percent. The time-of-day split matches GetOddsMakerSettings.
        /// </summary>
        private OddsMakerRequest GetOddsMakerRequest(TradingStrategy strategy)
        {
            if (strategy != null && strategy.MainAlerts != null)
            {
                OddsMakerRequest omr = new OddsMakerRequest();
                omr.SuccessDirectionUp = strategy.Long;
                omr.EntryCondition = strategy.MainAlerts.Config;
                omr.EntryTimeStart = (int)(strategy.StartTime - GuiEnvironment.GetMarketOpenLocalTime()).TotalMinutes;
                omr.EntryTimeEnd = (int)(GuiEnvironment.GetMarketCloseLocalTime() - strategy.EndTime).TotalMinutes;
                omr.Location = SelectedLocation.AfterEntry;
                if (strategy.TargetType == TradeStopLossType.StopLossPercent || strategy.TargetType == TradeStopLossType.StopLossDollars)
                {
                    omr.ProfitTarget = (double)strategy.TargetOffset;
                }
                else if (strategy.TargetType == TradeStopLossType.StopLossFilter && strategy.TargetFilter != "")
                {
                    omr.UseTargetFilter = true;
                    omr.TargetFilter = strategy.TargetFilter;
                }
                if (strategy.StopLossType == TradeStopLossType.StopLossDollars || strategy.StopLossType == TradeStopLossType.StopLossPercent)
                {
                    omr.StopLoss = (double)strategy.StopLossOffset;
                }
                else if (strategy.StopLossType == TradeStopLossType.StopLossFilter && strategy.StopLossFilter != "")
                {
                    omr.UseStopFilter = true;
                    omr.StopFilter = strategy.StopLossFilter;
                }
                omr.SuccessTypePercent = strategy.StopLossType == TradeStopLossType.StopLossPercent || strategy.TargetType == TradeStopLossType.StopLossPercent;
                if (strategy.TimeStopType == TradeTimeStopType.TimeAfterSignal)
                {
                    omr.TimeoutMinutes = strategy.TimeStopDuration;
                }
                else if (strategy.TimeStopType == TradeTimeStopType.TimeOfDay)
                {
                    if (strategy.TimeStopMinutesAfterOpen == 0 && strategy.TimeStopDays > 0)
                    {
                        omr.AtOpenDays = strategy.TimeStopDays;
                    }
                    else if (strategy.TimeStopDays > 0 && strategy.TimeStopMinutesAfterOpen >= 390 - 5)
                    {
                        omr.AtCloseDays = strategy.TimeStopDays;
                    }
                    else
                    {
                        omr.BeforeCloseMinutes = 390 - strategy.TimeStopMinutesAfterOpen;
                    }
                }

                if (strategy.ExitAlerts != null)
                {
                    omr.ExitConditionAlert = strategy.ExitAlerts.Config;
                    omr.ExitConditionType = ExitConditionType.Alert;
                }
                return omr;
            }
            return null;
        }

        /// <summary>
        /// Opens saved results only when the strategy has a CSV. A config window is built with a
        /// new AlertForm and marked OK without being shown, because the results window takes it
        /// together with the request and settings. The CSV is loaded after Show.
        /// </summary>
        private void showOddsMakerResultsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_mostRecentTradingStrategy != null && _mostRecentTradingStrategy.MainAlerts != null)
            {
                if (_mostRecentTradingStrategy.OddsMakerCsv != "")
                {
                    OddsMakerConfigMemento omcm = GetOddsMakerSettings(_mostRecentTradingStrategy);
                    OddsMakerRequest omr = GetOddsMakerRequest(_mostRecentTradingStrategy);
                    OddsMakerConfigWindow omc = new OddsMakerConfigWindow(_mostRecentTradingStrategy.MainAlerts.Config, _connectionMaster, _mostRecentTradingStrategy.Name, new AlertForm(_connectionMaster, _mostRecentTradingStrategy.MainAlerts.Config), omcm);
                    omc.DialogResult = DialogResult.OK;
                    OddsMakerResults form = new OddsMakerResults(omr, _connectionMaster, omc, _mostRecentTradingStrategy.Name, omcm);
                    form.Show();
                    form.SetCSV(_mostRecentTradingStrategy.OddsMakerCsv);
                }
            }
        }

        /// <summary>
        /// Queues each eligible selected strategy, then updates the button so that it disables once
        /// no selected strategy is left to queue.
        /// </summary>
        private void buttonRunOddsMaker_Click(object sender, EventArgs e)
        {
            List<TradingStrategy> selectedStrategies = GetSelectedStrategies();
            if (selectedStrategies.Count > 0)
            {
                foreach (TradingStrategy strategy in selectedStrategies)
                {
                    QueueStrategyForOddsMaker(strategy);
                }
            }
            UpdateRunOddsMakerButtonStatus();
        }

        /// <summary>
        /// An eligible strategy is marked queued and loses its previous win rate, trade count and
        /// profit factor. A batch is then started when none is running, even if this strategy was
        /// not eligible, so other queued strategies still run.
        /// </summary>
        private void QueueStrategyForOddsMaker(TradingStrategy strategy)
        {
            if (strategy != null && strategy.MainAlerts != null && !strategy.OddsMakerIsQueued && !strategy.OddsMakerIsRunning && strategy.Id != "1" && strategy.Id != "-1")
            {
                strategy.OddsMakerIsQueued = true;
                strategy.WinRate = null;
                strategy.OmTrades = null;
                strategy.ProfitFactor = null;
            }
            if (!_oddsMakerRunning)
            {
                PopulateOddsMaker();
            }
        }

        /// <summary>
        /// Enabled when at least one selected row has a strategy with main alerts, an Id other than
        /// "1" and "-1", and neither queued nor running.
        /// </summary>
        private void UpdateRunOddsMakerButtonStatus()
        {
            if (dataGridView1.SelectedRows.Count > 0)
            {
                List<TradingStrategy> notQueuedAndHasAlerts = new List<TradingStrategy>();
                foreach (var selectedRow in dataGridView1.SelectedRows)
                {
                    RowData rowData = ((DataGridViewRow)selectedRow).DataBoundItem as RowData;
                    if (rowData != null && rowData.Data.ContainsKey("object"))
                    {
                        TradingStrategy tradingStrategy = rowData.Data["object"] as TradingStrategy;
                        if (tradingStrategy != null && !tradingStrategy.OddsMakerIsQueued && !tradingStrategy.OddsMakerIsRunning && tradingStrategy.Id != "-1" && tradingStrategy.Id != "1" && tradingStrategy.MainAlerts != null)
                        {
                            notQueuedAndHasAlerts.Add(tradingStrategy);
                        }
                    }
                }
                buttonRunOddsMaker.Enabled = notQueuedAndHasAlerts.Count > 0;
            }
            else
            {
                buttonRunOddsMaker.Enabled = false;
            }
        }

        private void dataGridView1_SelectionChanged(object sender, EventArgs e)
        {
            UpdateRunOddsMakerButtonStatus();
        }

        /// <summary>
        /// A click that lands on neither a row nor the header clears the selection.
        /// </summary>
        private void dataGridView1_Click(object sender, EventArgs e)
        {
            if (_currentTradingStrategy == null && !_hoveringOnHeader)
            {
                dataGridView1.ClearSelection();
            }
        }

        /// <summary>
        /// Set when the pointer enters the header row; it decides which menu items the next open
        /// shows.
        /// </summary>
        bool _hoveringOnHeader = false;
        /// <summary>
        /// Whether a sort column is in effect; restored from and saved to XML.
        /// </summary>
        bool _sorting = false;
        /// <summary>
        /// Current sort direction. A header double-click switches it between Descending and None.
        /// </summary>
        SortType _sortType = SortType.Descending;
        /// <summary>
        /// Null until Restore or a header double-click sets it.
        /// </summary>
        ColumnInfo _sortByColumn;
        /// <summary>
        /// Setting true also checks the menu item. Setting false leaves the item's check state as
        /// it is.
        /// </summary>
        public bool Pinned
        {
            get => _pinned;
            set
            {
                _pinned = value;
                if (_pinned)
                {
                    pinnedToolStripMenuItem.Checked = true;
                }
            }
        }

        /// <summary>
        /// CheckOnClick has already flipped Checked before Click runs, so it holds the new state.
        /// The state is pushed to the parent when the parent is a FormWithSingleControl.
        /// </summary>
        private void pinnedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _pinned = pinnedToolStripMenuItem.Checked;
            if (this.Parent is FormWithSingleControl)
            {
                FormWithSingleControl fwsc = (FormWithSingleControl)this.Parent;
                if (_pinned)
                {
                    fwsc.Pinned = true;
                }
                else
                {
                    fwsc.Pinned = false;
                }
            }
        }

        /// <summary>
        /// Applies the global font to the control, the menu, the default cell style and each
        /// existing row's style.
        /// </summary>
        public void selectTheFont()
        {
            Font = GuiEnvironment.FontSettings;
            contextMenuStrip1.Font = Font;
            dataGridView1.DefaultCellStyle.Font = Font;
            foreach (DataGridViewRow row in dataGridView1.Rows.OfType<DataGridViewRow>().ToList())
            {
                row.DefaultCellStyle.Font = Font;
            }
        }

        bool _usingPinnedMenuItem;
        bool _pinned;
        /// <summary>
        /// Writes the last targeted strategy under a STRATEGY_DEFINITION root to the template file,
        /// skipping Id "1" and "-1". GetDefaultTradingStrategy reads the TRADING_STRATEGY child of
        /// that root, so the two must stay in step. Errors are swallowed.
        /// </summary>
        private void saveStrategyAsDefaultToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_mostRecentTradingStrategy != null)
            {
                if (_mostRecentTradingStrategy.Id != "1" && _mostRecentTradingStrategy.Id != "-1")
                {
                    try
                    {
                        GuiEnvironment.RecordUseCase("Robot.Main.StrategyGrid.SaveDefault", _sendManager);
                        string layoutFileName = _layoutManager.Directory + @"\" + _defaultFileName;
                        XmlDocument document = new XmlDocument();
                        XmlNode definition = document.CreateElement("STRATEGY_DEFINITION");
                        document.AppendChild(definition);
                        _mostRecentTradingStrategy.Save(definition);
                        File.WriteAllText(layoutFileName, document.OuterXml);
                    }
                    catch (Exception ex)
                    {
                        string debug = ex.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Saves this whole tool's layout, not one strategy, to the default strategies layout file.
        /// </summary>
        private void saveAsDefaultToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Robot.SaveToolLayoutToFile(this, Robot.DEFAULT_STRATEGIES_LAYOUT_FILE);
        }

        /// <summary>
        /// Opens the column picker with the current visible and full column lists. Unless the
        /// picker was cancelled, the chosen columns are applied, with the six listed names passed
        /// as the ones to keep.
        /// </summary>
        private void columnsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ConfigWindowWrapper cww = new TraditionalConfigWindowWrapper(CyleNia.TIProData.Configuration.ConfigurationType.CustomColumn, _connectionMaster);
            cww.VisibleCustomColumns = RowDataHelper.GetVisibleColumns(_dataGridViewColumns);
            cww.AllCustomColumns = RowDataHelper.GetAllColumns(_dataGridViewColumns);
            cww.ShowIt();
            string[] columnNamesToKeep = new string[] { "Strategy", "Profit", "L/S", "Last Symbol", "Last Signal Time", "Time Stop" };
            if (!cww.CanceledAIColumnConfig)
            {
                RowDataHelper.ApplyVisibleColumns(columnNamesToKeep, _columns, cww.VisibleCustomColumns, _dataGridViewColumnsNames);
            }
        }

        /// <summary>
        /// Toggles the chart-default flag for the last targeted strategy's direction and clears
        /// that flag on every other strategy of the same direction, matched by Id, so at most one
        /// long and one short default remain. For a long strategy, the short flag is then set to
        /// false. The status is then published.
        /// </summary>
        private void SetStrategyAsChartDefaultToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_mostRecentTradingStrategy.Long)
            {
                foreach (TradingStrategy strategy in _strategies.ToList().Where(x => x.Long).ToList())
                {
                    if (_mostRecentTradingStrategy.Id == strategy.Id)
                    {
                        _mostRecentTradingStrategy.ChartLongStrategy = !strategy.ChartLongStrategy;
                    }
                    else
                    {
                        strategy.ChartLongStrategy = false;
                    }
                }
                _mostRecentTradingStrategy.ChartShortStrategy = !_mostRecentTradingStrategy.Long;
            }
            else
            {
                foreach (TradingStrategy strategy in _strategies.ToList().Where(x => !x.Long).ToList())
                {
                    if (_mostRecentTradingStrategy.Id == strategy.Id)
                    {
                        _mostRecentTradingStrategy.ChartShortStrategy = !strategy.ChartShortStrategy;
                    }
                    else
                    {
                        strategy.ChartShortStrategy = false;
                    }
                }
                _mostRecentTradingStrategy.ChartLongStrategy = _mostRecentTradingStrategy.Long;
            }
            UpdateStrategiesStatus();
        }

        /// <summary>
        /// Publishes the first long chart default and the first short chart default. An account
        /// counts as configured when its name is neither empty nor "None", and only then is the
        /// name passed on. Listeners are notified last.
        /// </summary>
        private void UpdateStrategiesStatus()
        {
            TradingStrategy chartLong = _strategies.ToList().Where(x => x.Long && x.ChartLongStrategy).FirstOrDefault();
            TradingStrategy chartShort = _strategies.ToList().Where(x => !x.Long && x.ChartShortStrategy).FirstOrDefault();
            GuiEnvironment.TradeRequirements.ChartLongStrategyConfigured = chartLong != null;
            GuiEnvironment.TradeRequirements.ChartShortStrategyConfigured = chartShort != null;
            GuiEnvironment.TradeRequirements.IsAccountLongConfigured = !String.IsNullOrEmpty(chartLong?.AccountName) && chartLong?.AccountName != "None";
            GuiEnvironment.TradeRequirements.IsAccountShortConfigured = !String.IsNullOrEmpty(chartShort?.AccountName) && chartShort?.AccountName != "None";
            GuiEnvironment.TradeRequirements.LongAccountName = GuiEnvironment.TradeRequirements.IsAccountLongConfigured ? chartLong.AccountName : String.Empty;
            GuiEnvironment.TradeRequirements.ShortAccountName = GuiEnvironment.TradeRequirements.IsAccountShortConfigured ? chartShort.AccountName : String.Empty;
            GuiEnvironment.ChartTradeRequirementsUpdated?.Invoke();
        }
        Form _parentForm;
        bool _attachedToRobot;
        IConnectionMaster _connectionMaster;
        ISendManager _sendManager;
        LayoutManager _layoutManager;

        /// <summary>
        /// Selects again what was selected before a rebind or sort. With row highlighting on, whole
        /// rows matching _selectedRowList are selected. Otherwise, the saved column indexes are
        /// selected in each row whose name and strategy match a key of _selectedRowCellDictionary.
        /// </summary>
        private void setSelectedRows()
        {
            int rowCounter = 0;
            
            if(GuiEnvironment.HighlightGridRow){
                foreach (DataGridViewRow row in dataGridView1.Rows.OfType<DataGridViewRow>().ToList())
                {
                    RowData temp = (RowData)row.DataBoundItem; 
                    
                    if (isRowInRowDataList(temp, _selectedRowList))
                    {
                        row.Selected = true;
                    }
                    rowCounter++;
                }
            } else{
                foreach (DataGridViewRow row in dataGridView1.Rows.OfType<DataGridViewRow>().ToList())
                {
                    RowData temp = (RowData)row.DataBoundItem;
                    TradingStrategy strategy = (TradingStrategy)temp.GetAsObject("object"); 
                    string name = temp.GetAsString("Name", "");
                    if (isRowInRowDataList(temp, _rowDatas.ToList()))
                    {
                        foreach( KeyValuePair<RowData, List<int>> pair in _selectedRowCellDictionary.ToList())
                        {
                            TradingStrategy cDictStrategy = (TradingStrategy)pair.Key.GetAsObject("object"); 
                       
                            if(pair.Key.GetAsString("Name", "") == name && cDictStrategy == strategy)
                            {
                                foreach(int i in pair.Value)
                                {
                                    row.Cells[i].Selected = true;
                                }
                            }
                        }
                    } 
                    rowCounter++;
                }
            }
        }

        /// <summary>
        /// Rows match when their "Name" strings are equal and they hold the same strategy. The scan
        /// is linear and returns at the first match.
        /// </summary>
        private Boolean isRowInRowDataList(RowData row, List<RowData> listInQuestion)
        {
            string comparisionName = row.GetAsString("Name", "");
            TradingStrategy comparisonObject = (TradingStrategy)row.GetAsObject("object");

            foreach (RowData temp in listInQuestion)
            { 
                TradingStrategy tempObject = (TradingStrategy)temp.GetAsObject("object"); 
                if(temp.GetAsString("Name", "") == comparisionName && tempObject == comparisonObject)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces the row snapshot with the rows selected right now.
        /// </summary>
        private void updateSelectedRowList(DataGridViewCellEventArgs e)
        {
            _selectedRowList.Clear();
            var data = _rowDatas[e.RowIndex];
            foreach (var selectedRow in dataGridView1.SelectedRows)
            {
                RowData temp = (RowData)((DataGridViewRow)selectedRow).DataBoundItem;
                _selectedRowList.Add(temp);
            }
        }

        /// <summary>
        /// Groups the selected cells' column indexes by row. For example, cells (A, 0), (A, 2) and
        /// (B, 1) give A → [0, 2] and B → [1].
        /// </summary>
        private void updateSelectedCellDictionary()
        {
            _selectedRowCellDictionary.Clear();
            foreach (DataGridViewCell cell in dataGridView1.SelectedCells)
            {
                RowData temp = (RowData)cell.OwningRow.DataBoundItem;
                if (_selectedRowCellDictionary.ContainsKey(temp))
                {
                    _selectedRowCellDictionary[temp].Add(cell.ColumnIndex);
                }
                else
                {
                    List<int> tempList = new List<int>();
                    tempList.Add(cell.ColumnIndex);
                    _selectedRowCellDictionary.Add(temp, tempList);
                }
            }
        }

        /// <summary>
        /// Every rebind leaves nothing selected. DoDataBinding selects the saved rows again after
        /// its sort.
        /// </summary>
        private void dataGridView1_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            dataGridView1.ClearSelection();
        }

        /// <summary>
        /// Saves both selection snapshots at each row click, for the next rebind or header sort.
        /// </summary>
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // does not catch clicks on datagridview headers
            if (e.RowIndex != -1)
            {
                updateSelectedRowList(e);
                updateSelectedCellDictionary();
            } 
        }
    }
}
