/*
 * Holds the state of the PositionsGrid user control and builds it: the lists behind positions,
 * accounts, orders, strategies and grid rows, the column maps, the filter drop-downs, the
 * thermographs and the colour gradients. The constructor takes the connection master and
 * subscribes to quote feed updates. It chooses between a browser-hosted positions view and summary
 * chart or the plain chart, binds the DataGridView to _rowDatas, starts a one-second refresh
 * timer, and builds the columns and the order entry. The Accounts, Orders and Strategies setters
 * replace their list and re-attach a ListChanged handler, so later edits rebind the filters or
 * update Money Machine sessions. Quote updates may arrive off the UI thread and are marshalled
 * onto it before rows are touched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.TIProData;
using CyleNia.Logging;

using DalneVia;

namespace EvvoTia
{
    using System.Collections.Concurrent;
    using System.Data;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using System.Windows.Forms.DataVisualization.Charting;
    using Newtonsoft.Json;
    using DalneVia;
    using CyleNia.Logging;
    using CyleNia.MiscSupport;
    using CyleNia.TIProData;
    using CyleNia.TIProData.Interfaces;
    using CyleNia.TIProGUI;
    using CyleNia.TIProGUI.AI;
    using CyleNia.XML;


    public partial class PositionsGrid : UserControl, IRobotSaveable, IFont, ICleanup, IConnectionClosed
    {
        /// <summary>
        /// Gets or sets the positions that shows up in the grid.
        /// </summary>
        private CyleNia.TIProGUI.BindingListWithRemoving<Position> _positions = new CyleNia.TIProGUI.BindingListWithRemoving<Position>();

        /// <summary>
        /// Gets or sets instruments used in the order entry control.
        /// </summary>
        private BindingList<Instrument> _instruments = new BindingList<Instrument>();

        /// <summary>
        /// Gets positions after they have been filtered.
        /// </summary>
        private BindingList<Position> _filteredPositions = new BindingList<Position>();

        /// <summary>
        /// Positions that have been filtered by common filters like strategies, accounts and position types
        /// </summary>
        private HashSet<Position> _filteredPositionsSet = new HashSet<Position>();

        private BindingList<Position> _displayedPositions = new BindingList<Position>();
        /// <summary>
        /// Rows bound to dataGridView1 in the constructor; the grid's columns read from each
        /// RowData's Data dictionary, and the context menu reads the Position back from
        /// Data["object"].
        /// </summary>
        private BindingList<RowData> _rowDatas = new BindingList<RowData>();
        /// <summary>
        /// Column definitions read from the Position class for the given key; InstallColumns turns
        /// each into one DataGridViewColumn. As a field initializer it runs before the constructor
        /// body.
        /// </summary>
        private List<ColumnInfo> _columns = RowDataHelper.GetColumnInfoFromClass(typeof(Position), "TRADING_STRATEGY_POSITIONS_GRID");
        /// <summary>
        /// Filled by InstallColumns with the same ColumnInfo-to-column pairs as
        /// _dataGridViewColumnsNames and _columnInfosMap. Dictionary.Add throws on a repeated key,
        /// and InstallColumns clears only _columnInfosMap, so InstallColumns can run once per
        /// instance.
        /// </summary>
        private Dictionary<ColumnInfo, DataGridViewColumn> _dataGridViewColumns = new Dictionary<ColumnInfo, DataGridViewColumn>();
        /// <summary>
        /// The main grid's columns.
        /// </summary>
        private Dictionary<ColumnInfo, DataGridViewColumn> _dataGridViewColumnsNames = new Dictionary<ColumnInfo, DataGridViewColumn>();
        /// <summary>
        /// ControlsColumnVisibility is switched on in the constructor.
        /// </summary>
        private ColumnListState _columnListState = new ColumnListState();

        /// <summary>
        /// Rapid lookup of the row wrapper for each position.
        /// </summary>
        private Dictionary<Position, RowData> _positionToRowData = new Dictionary<Position, RowData>();

        private List<RowData> _selectedRowList = new List<RowData>();
        /// <summary>
        /// Which cells are selected on each row?
        /// </summary>
        private Dictionary<RowData, List<int>> _selectedRowCellDictionary = new Dictionary<RowData, List<int>>();

        /// <summary>
        /// Thermographs for open profit, open long and open short; the constructor gives each an
        /// empty value list, a range of -1 to 1 and a black midpoint at 0.
        /// </summary>
        private Thermograph _openProfitThermograph = new Thermograph();
        private Thermograph _openLongThermograph = new Thermograph();
        private Thermograph _openShortThermograph = new Thermograph();

        /// <summary>
        /// Colour scales for the statistics columns; the constructor adds their stop points, e.g.
        /// profit factor is red at 0.5, white at 1 and green at 5.
        /// </summary>
        private GradientInfo _gradientInfoPf = new GradientInfo();
        private GradientInfo _gradientInfoWinrate = new GradientInfo();
        private GradientInfo _gradientInfoAverageWinLoss = new GradientInfo();
        private GradientInfo _gradientInfoExposure = new GradientInfo();

        /// <summary>
        /// When the positions were last given to us.
        /// Should only be used for display purposes.
        /// </summary>
        private DateTime _positionsLastUpdated = ServerFormats.Now;

        private string _orderEntrySymbol = "";

        private MoneyMachineSettingsClass _moneyMachineSettings = new MoneyMachineSettingsClass();

        /// <summary>
        /// The link channel for this PositionsGrid.
        /// </summary>
        private string _linkChannel = "1";
        /// <summary>
        /// Being HashSets, these store a row or position once even when it is queued several times.
        /// </summary>
        private HashSet<RowData> _rowDatasChangedQueue = new HashSet<RowData>();
        private HashSet<Position> _dirtyPositions = new HashSet<Position>();
        private DateTime _lastPosGridPerfStatsLog = DateTime.MinValue;
        
        /// <summary>
        /// All the accounts.
        /// </summary>
        private BindingList<Account> _accounts = new BindingList<Account>();
        /// <summary>
        /// Will not set IPC
        /// </summary>
        public BindingList<Account> Accounts
        {
            get
            {
                return _accounts;
            }
            set
            {
                // Replacing the list rebinds the account filter at once; the handler is removed
                // before it is added, so assigning the same list again attaches it only once.
                _accounts = value;
                DataBindAccounts();
                _accounts.ListChanged -= _accounts_ListChanged;
                _accounts.ListChanged += _accounts_ListChanged;
                // Forces the grid to repaint with the new accounts.
                dataGridView1.Invalidate();
            }
        }

        BindingList<TradeOrder> _orders = new BindingList<TradeOrder>();
        public BindingList<TradeOrder> Orders
        {
            get
            {
                return _orders;
            }
            set
            {
                // Unlike Accounts, assigning orders triggers no rebinding; it only attaches the
                // handler, once, through the remove-then-add pair.
                _orders = value;
                _orders.ListChanged -= _orders_ListChanged;
                _orders.ListChanged += _orders_ListChanged;
            }
        }

        /// <summary>
        /// Runs on the UI thread via InvokeIfRequired. When the order at e.NewIndex is added or
        /// changed and is a filled Money Machine entry, the session for its account and broker code
        /// gets the fill price as the entry price of its open position. Any exception is caught
        /// inside the delegate.
        /// </summary>
        private void _orders_ListChanged(object sender, ListChangedEventArgs e)
        {
            MiscHelper.InvokeIfRequired(this, delegate
            {
                try
                {
                    if ((e.ListChangedType == ListChangedType.ItemChanged) || (e.ListChangedType == ListChangedType.ItemAdded))
                    {
                        // Together these bounds keep the indexer within the list, so an event
                        // whose NewIndex is negative or past the end is ignored.
                        if ((_orders.Count > 0) && (_orders.Count > e.NewIndex) && (e.NewIndex >= 0))
                        {
                            TradeOrder order = _orders[e.NewIndex];
                            // Only fills whose EntryMethod is exactly "Money Machine" reach the
                            // engine; other fills and orders in any other status are ignored.
                            if ((order.Status == TradeOrderStatus.Filled) && (order.EntryMethod == "Money Machine"))
                            {
                                MoneyMachineSessionClass session = _moneyMachineEngine.GetSessionByUserAccountID(order.Account.UserAccountId, order.Broker.InternalCode());
                                // A null session means the engine has none for that account and
                                // broker code, and the fill is not applied.
                                if (session != null)
                                {
                                    session.UpdateOpenPositionEntryPrice(order.Symbol, order.Account.UserAccountId, order.Broker.InternalCode(), order.FilledPrice);
                                }
                            }
                        }
                    }
                }
                catch(Exception ex) { ex.ToString(); }

            });
        }

        /// <summary>
        /// Rebinds the account filter on any change except one whose property is AccountValue, so
        /// value updates do not rebuild it. Adds, deletes and resets carry a null
        /// PropertyDescriptor and so always rebind.
        /// </summary>
        private void _accounts_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.PropertyDescriptor == null || e.PropertyDescriptor.DisplayName != nameof(Account.AccountValue))
            {
                DataBindAccounts();
            }
        }

        BindingList<TradingStrategy> _strategies = new BindingList<TradingStrategy>();
        /// <summary>
        /// Will not set IPC
        /// </summary>
        public BindingList<TradingStrategy> Strategies
        {
            get
            {
                return _strategies;
            }
            set
            {
                // Same pattern as Accounts: rebind now, then attach the ListChanged handler once.
                _strategies = value;
                DataBindStrategies();
                _strategies.ListChanged -= _strategies_ListChanged;
                _strategies.ListChanged += _strategies_ListChanged;
            }

        }

        /// <summary>
        /// Every change to the strategies list rebinds, including edits to a single strategy's
        /// properties.
        /// </summary>
        private void _strategies_ListChanged(object sender, ListChangedEventArgs e)
        {
            DataBindStrategies();
        }



        List<string> _ai_strategies = new List<string>();
        /// <summary>
        /// Will not set IPC
        /// </summary>
        public List<string> AIStrategies
        {
            get
            {
                return _ai_strategies;
            }
            set
            {
                // This list raises no change event; only assignment rebinds, so items added to it
                // in place show only at the next DataBindStrategies call.
                _ai_strategies = value;
                DataBindStrategies();
            }
        }

        /// <summary>
        /// Read once when the field is initialized; AddOrderEntry uses it to pick OrderEntryControl
        /// or OrderEntry.
        /// </summary>
        private bool _showNewOrderEntryControl = GlobalDataSettings.ShowNewOrderEntryControl;

        /// <summary>
        /// Set to false in the constructor when the Chromium control reports no valid browser;
        /// while true, a browser control takes chartTotalProfit's place in the chart panel.
        /// </summary>
        private bool _useBrowserProfitLossSummaryChart = true;

        private int _lastProfitLossDetailChartIndex = -1;

        private Timer _refreshTimer = new Timer();
        /// <summary>
        /// Default chart size in pixels. The browser summary chart uses this width and 1.25 times
        /// the height: 166 × 1.25 = 207.5, which Convert.ToInt32 rounds to the even 208.
        /// </summary>
        private int _chartDefaultWidth = 181;
        private int _chartDefaultHeight = 166;
        private Dictionary<ColumnInfo, DataGridViewColumn> _columnInfosMap = new Dictionary<ColumnInfo, DataGridViewColumn>();
        private readonly object _updateQueueLock = new object();
        private List<RowData> _selectedItems = new List<RowData>();
        private DateTime _chartTodaysProfitLastPointApplied = DateTime.MinValue;
        private readonly int CUSTOM_LABEL_OFFSET = 30;
        private Dictionary<string, string> _accountPrivacyNameDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Each filter is a Panel with a CustomCheckedListBox and a set of the chosen entries; the
        /// constructor sets each combo box's DropDownHeight to 1 so its own list barely opens.
        /// </summary>
        private Panel _strategyDropDownPanel = new Panel();
        private CustomCheckedListBox _strategyCheckedListBox = new CustomCheckedListBox();
        private HashSet<string> _selectedStrategyNames = new HashSet<string>();
        private Panel _positionTypeDropDownPanel = new Panel();
        private CustomCheckedListBox _positionTypeCheckedListBox = new CustomCheckedListBox();
        private HashSet<PositionTypeFilter> _selectedPositionTypes = new HashSet<PositionTypeFilter>();
        private Dictionary<Button, Color> _originalBackgroundColor = new Dictionary<Button, Color>();
        private Panel _accountsDropDownPanel = new Panel();
        private CustomCheckedListBox _accountCheckedListBox = new CustomCheckedListBox();
        private HashSet<string> _selectedAccountNames = new HashSet<string>();
        private List<string> _savedSelectedAccountsFilters = new List<string>();
        private List<string> _savedSelectedStrategiesIdFilter = new List<string>();

        public PositionsGrid(IConnectionMaster connectionMaster)
        {
            // Must run first: every later step uses controls created by the designer.
            InitializeComponent();

            // Handled in QuoteFeedManager_QuoteFeedDataReceived, which queues the row refresh onto
            // the UI thread.
            GuiEnvironment.QuoteFeedManager.QuoteFeedDataReceived += QuoteFeedManager_QuoteFeedDataReceived;

            selectTheFont();
            Text = "Positions";

            // _moneyMachineManager and _sendManager both come from this connection master.
            _connectionMaster = connectionMaster;
            _moneyMachineManager = connectionMaster.MoneyMachineManager;
            GetMoneyMachineProfiles();

            _sendManager = _connectionMaster.SendManager;

            _columnListState.ControlsColumnVisibility = true;

            // Created hidden and docked to fill; it is added to the grid panel only when
            // IsValidWebBrowser is true, and otherwise the browser summary chart is turned off as
            // well.
            _chromiumPositionsControl = new ChromiumPositionsControl(this)
            {
                Location = new Point(0, 0),
                Dock = DockStyle.Fill,
                Visible = false
            };

            if (_chromiumPositionsControl.IsValidWebBrowser())
            {
                splitContainerDataGrid.Panel1.Controls.Add(_chromiumPositionsControl);
            }
            else
            {
                _useBrowserProfitLossSummaryChart = false;
            }

            if (_useBrowserProfitLossSummaryChart)
            {
                // Swaps chartTotalProfit for a browser summary control at the same location, then
                // sets its child index to 1 so it keeps its place in the flow panel's order.
                flowLayoutPanelCharts.Controls.Remove(chartTotalProfit);
                _chromiumProfitLossSummaryControl = new ChromiumProfitLossControl(ChromiumProfitLossControl.ProfitLossType.SUMMARY, false)
                {
                    Location = chartTotalProfit.Location,
                    Size = new Size(_chartDefaultWidth, Convert.ToInt32(_chartDefaultHeight * 1.25))
                };
                flowLayoutPanelCharts.Controls.Add(_chromiumProfitLossSummaryControl);
                flowLayoutPanelCharts.Controls.SetChildIndex(_chromiumProfitLossSummaryControl, 1); // make sure it is just above profit.
            }

            if (GuiEnvironment.autosizeColumns)
                dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

            dataGridView1.DoubleBufferedDatagrid(true);
            // The grid binds to _rowDatas, and InstallColumns adds its columns by hand instead of
            // generating them from RowData.
            dataGridView1.DataSource = _rowDatas;
            dataGridView1.AutoGenerateColumns = false;
            dataGridView1.AllowUserToOrderColumns = true;

            RobotUtils.SetDoubleBuffered(this);
            RobotUtils.SetDoubleBuffered(dataGridView1);

            tableLayoutPanelTodayPLChartHeader.BorderStyle = BorderStyle.FixedSingle;

            // A Windows Forms timer, so refreshTimer_Tick runs on the UI thread once every 1000
            // ms.
            _refreshTimer = new Timer();
            _refreshTimer.Interval = 1000; // MS
            _refreshTimer.Tick += refreshTimer_Tick;
            _refreshTimer.Start();

            dataGridView1.ContextMenuStrip = contextMenuStrip1;

            // The graph, filters, order buttons and order entry all start visible.
            _profitGraphVisible = true;
            _filtersVisible = true;
            _orderButtonsVisible = true;
            _orderEntryVisible = true;
            SetupPositionTypeFilter();

            // Each filter combo shows its "All" label, is sized to that text plus 20 pixels, and
            // gets DropDownHeight 1 so its own list barely opens.
            comboBoxAccounts.Text = "All Accounts";
            comboBoxAccounts.Width = TextRenderer.MeasureText("All Accounts", comboBoxAccounts.Font).Width + 20;
            comboBoxAccounts.DropDownHeight = 1;


            comboBoxStrategies.Text = "All Strategies";
            comboBoxStrategies.Width = TextRenderer.MeasureText("All Strategies", comboBoxStrategies.Font).Width + 20;
            comboBoxStrategies.DropDownHeight = 1;

            comboBoxPositionType.Text = "All Types";
            // The position type combo copies the strategy combo's width instead of measuring its
            // own text.
            comboBoxPositionType.Width = comboBoxStrategies.Width;
            comboBoxPositionType.DropDownHeight = 1;

            // SetTradeButtonsDisabledColors runs after SetButtonColors, so flatten, half, double
            // and reverse start dark gray.
            InstallColumns();
            SetButtonColors();
            SetTradeButtonsDisabledColors();
            LoadCustomQuickButtons();

            AiUtils.SetupProfitChart(chartTotalProfit, true);

            AddOrderEntry();
            ApplyMouseEvents();

            _openProfitThermograph.Values = new List<Double>();
            _openProfitThermograph.Max = 1.0;
            _openProfitThermograph.Mid = 0.0;
            _openProfitThermograph.MidColor = Color.Black;
            _openProfitThermograph.Min = -1.0;

            _openLongThermograph.Values = new List<Double>();
            _openLongThermograph.Max = 1.0;
            _openLongThermograph.Mid = 0.0;
            _openLongThermograph.MidColor = Color.Black;
            _openLongThermograph.Min = -1.0;

            _openShortThermograph.Values = new List<Double>();
            _openShortThermograph.Max = 1.0;
            _openShortThermograph.Mid = 0.0;
            _openShortThermograph.MidColor = Color.Black;
            _openShortThermograph.Min = -1.0;

            // set up the pf gradiants

            _gradientInfoPf.Add(5, Color.Green);
            _gradientInfoPf.Add(1, Color.White);
            _gradientInfoPf.Add(.5, Color.Red);

            // exposure

            _gradientInfoExposure.Add(1.5, Color.Green);
            // With white at both 0.75 and -0.75, exposure between them stays white, turning green
            // toward 1.5 and red toward -1.5.
            _gradientInfoExposure.Add(.75, Color.White);
            _gradientInfoExposure.Add(-.75, Color.White);
            _gradientInfoExposure.Add(-1.5, Color.Red);

            // average win loss

            _gradientInfoAverageWinLoss.Add(3, Color.Green);
            _gradientInfoAverageWinLoss.Add(1.1, Color.White);
            _gradientInfoAverageWinLoss.Add(.5, Color.Red);

            // win rate

            _gradientInfoWinrate.Add(80, Color.Green);
            // Win rate stops are whole numbers (30, 50, 80), unlike the ratio scales above.
            _gradientInfoWinrate.Add(50, Color.White);
            _gradientInfoWinrate.Add(30, Color.Red);

            this.VisibleChanged += PositionsGrid_VisibleChanged;

            // The options are added before setSymbolPlusOption applies _symbolPlusLayout.
            AddSymbolPlusOptions();
            setSymbolPlusOption(_symbolPlusLayout);

            _moneyMachineHost = new EvvoTia.MoneyMachine.Adapters.PositionsGridHost(this);
            // The engine instance comes from MoneyMachineEngineClass.Shared with this grid's
            // connection master.
            _moneyMachineEngine = MoneyMachineEngineClass.Shared(_connectionMaster);

            labelMoneyMachineStrategy.Text = "";

            EnableShowAddTemporaryStopLossStripMenuItem();

            // Sets the Money Machine buttons and status label from the user's authorizations.
            EnableDisableMoneyMachine();

            EnableAdvancedOEPButton();

            // A System.Timers.Timer with a one-second interval; its Elapsed handler runs on a
            // thread-pool thread, and the timer is created here but not started.
            _timerMoneyMachineExitCountdown = new System.Timers.Timer();
            _timerMoneyMachineExitCountdown.Interval = 1000; // one second
            _timerMoneyMachineExitCountdown.Elapsed += timerMoneyMachineExitCountdown_Tick;

            try
            {
                // In development mode only, adds a context menu item that opens profit bars for
                // the selected position; errors while building or clicking it are logged instead
                // of escaping.
                if (GuiEnvironment.DevelopmentMode)
                {
                    ToolStripMenuItem showProfitBarsStripMenuItem = new ToolStripMenuItem()
                    {
                        Name = "showProfitBarsMenuItem",
                        Text = "Show Profit Bars"
                    };

                    showProfitBarsStripMenuItem.Click += delegate(object sender, EventArgs e)
                    {
                        try
                        {

                            // Uses SelectedRows[0]. With no selected row, or a row whose object is
                            // not a Position, the call throws and the catch below logs it.
                            Position position = (dataGridView1.SelectedRows[0].DataBoundItem as RowData).Data["object"] as Position;

                            PositionProfitBars positionProfitBars = new PositionProfitBars();

                            positionProfitBars.DisplayProfitBars(position.Account.Name, position.Symbol);

                            positionProfitBars.Show();
                        }
                        catch (Exception ex)
                        {
                            TILogger.Error(ex.Message, ex);
                        }

                    };

                    contextMenuStrip1.Items.Add(showProfitBarsStripMenuItem);
                }
            }
            catch (Exception ex)
            {
                TILogger.Error(ex.Message, ex);
            }

        }

        /// <summary>
        /// Enables the Money Machine buttons and shows READY in red when either of two
        /// authorization keys is present and true. Every other case, including an empty
        /// authorization map, disables them, shows UPGRADE in blue and makes the label open the
        /// pricing link.
        /// </summary>
        private void EnableDisableMoneyMachine()
        {
            if (GuiEnvironment.Authorizations.Count > 0)
            {
                // ContainsKey is checked before each indexer, so a missing key counts as not
                // authorized instead of throwing.
                if ((GuiEnvironment.Authorizations.ContainsKey("bplusholly") && GuiEnvironment.Authorizations["bplusholly"]) ||
                     (GuiEnvironment.Authorizations.ContainsKey("ai") && GuiEnvironment.Authorizations["ai"]))
                {
                    // we are authorized - enable the controls
                    buttonMoneyMachineSettings.Enabled = true;
                    buttonStartStopMoneyMachine.Enabled = true;
                    labelMoneyMachineStatus.Text = "READY";
                    labelMoneyMachineStatus.ForeColor = Color.Red;
                    // While authorized, the click handler is removed so the label does nothing.
                    labelMoneyMachineStatus.Click -= LabelMoneyMachineStatus_Click;

                    return;
                }
            }

            // we are not authorized

            buttonMoneyMachineSettings.Enabled = false;
            buttonStartStopMoneyMachine.Enabled = false;
            labelMoneyMachineStatus.Text = "UPGRADE";
            labelMoneyMachineStatus.ForeColor = Color.Blue;
            labelMoneyMachineStatus.Click += LabelMoneyMachineStatus_Click;
        }

        /// <summary>
        /// Shows the advanced order entry button only when the VALUE of the
        /// BROKERAGE_PLUS_ADVANCED_OEP_ENABLED node in global settings reads as true; true is
        /// passed as the third argument.
        /// </summary>
        private void EnableAdvancedOEPButton()
        {
            if (XmlHelper.Property(XmlHelper.Node(GuiEnvironment.GlobalSettings, "BROKERAGE_PLUS_ADVANCED_OEP_ENABLED"), "VALUE", true))
            {
                buttonAdvancedOEP.Visible = true;
            
            }
            else
            {
                buttonAdvancedOEP.Visible = false;
            }
        }

        private void LabelMoneyMachineStatus_Click(object sender, EventArgs e)
        {
            Process.Start(GuiEnvironment.PricingLink);
        }

        /// <summary>
        /// Copies change-from-close values from the quote feed into every row whose symbol column
        /// equals the symbol; ToList takes a snapshot of the matches first. A null quote snapshot
        /// leaves the rows unchanged, and a missing field is written as 0 by GetAsDouble.
        /// </summary>
        private void RefreshDataRow(string symbol)
        {
            foreach (var rd in _rowDatas.Where(r => (string)r.Data[_positionSymbolColumn] == symbol).ToList())
            {
                if (rd != null)
                {
                    var val = GuiEnvironment.QuoteFeedManager.GetCurrentValues(symbol);

                    if (val != null)
                    {
                        // Change from the close
                        rd.Data["ChangeFromTheClose"] = val.GetAsDouble("c_FCD", 0);
                        rd.Data["ChangeFromTheClosePercent"] = val.GetAsDouble("c_FCP", 0);
                    }
                }
            }
         }

        private void QuoteFeedManager_QuoteFeedDataReceived(string symbol, RowData data)
        {
            // BeginInvoke queues the refresh on the UI thread without waiting; the refresh reads
            // current values again by symbol.
            MiscHelper.BeginInvokeIfRequired(this, delegate
            {
                RefreshDataRow(symbol);
            });

        }

        private void PositionsGrid_VisibleChanged(object sender, EventArgs e)
        {
            // The parent title is updated whenever the control is shown or hidden.
            UpdateParentTitle();
        }

        /// <summary>
        /// Set up the position type filter list box with all the types
        /// </summary>
        private void SetupPositionTypeFilter()
        {
            // Clearing first keeps a second call from listing the types twice; each
            // PositionTypeFilter value is added unchecked, in the order Enum.GetValues returns
            // them.
            _positionTypeCheckedListBox.Items.Clear();

            foreach (PositionTypeFilter i in Enum.GetValues(typeof(PositionTypeFilter)))
            {
                _positionTypeCheckedListBox.Items.Add(i, false);
            }
        }

        /// <summary>
        /// Builds one of two order entry controls depending on _showNewOrderEntryControl, adds it
        /// to the order entry panel, sizes the panel to its height and hands it this grid's
        /// instruments, positions and accounts lists. Only OrderEntry gets the ShowStatusChanged
        /// handler that resizes the panel.
        /// </summary>
        private void AddOrderEntry()
        {
            if (_showNewOrderEntryControl)
            {
                OrderEntryControl = new OrderEntryControl();
                splitContainetPanelOrderEntry.Panel1.Controls.Add(OrderEntryControl);
                splitContainetPanelOrderEntry.Height = OrderEntryControl.Height;

                OrderEntryControl.Instruments = _instruments;
                OrderEntryControl.Positions = _positions;

                OrderEntryControl.Accounts = _accounts;

            }
            else
            {
                // OrderEntry starts at 533 by 115 pixels, and the panel takes that height.
                OrderEntry = new OrderEntry();
                // set initial size to a reasonable aspect ratio
                OrderEntry.Size = new Size(533, 115);
                splitContainetPanelOrderEntry.Panel1.Controls.Add(OrderEntry);
                splitContainetPanelOrderEntry.Height = OrderEntry.Height;


                OrderEntry.Instruments = _instruments;
                OrderEntry.Positions = _positions;

                OrderEntry.Accounts = _accounts;
                OrderEntry.ShowStatusChanged -= orderEntry_ShowStatusChanged;
                OrderEntry.ShowStatusChanged += orderEntry_ShowStatusChanged;

            }
        }

        private void orderEntry_ShowStatusChanged(OrderEntry orderEntry, Boolean showStatus)
        {
            // Events from any OrderEntry other than this grid's own are ignored.
            if (orderEntry != OrderEntry)
                return;

            // Showing the status adds 20 pixels and hiding it removes 20, so the height stays
            // balanced only while show and hide events alternate.
            if (showStatus)
                splitContainetPanelOrderEntry.Height += 20;
            else
                splitContainetPanelOrderEntry.Height -= 20;

        }

        /// <summary>
        /// Resets the order entry panel's scroll to the top-left, then applies
        /// GuiEnvironment.FontSettings to the control, panels, filter lists, combos, menu, grid
        /// defaults and each existing row. It then resizes the combos and row height for the new
        /// font and moves the order entry splitter. In the constructor it runs before
        /// AddOrderEntry, so OrderEntryControl is still null there and is skipped.
        /// </summary>
        public void selectTheFont()
        {
            splitContainetPanelOrderEntry.Panel1.AutoScroll = true;
            splitContainetPanelOrderEntry.Panel1.AutoScrollPosition = new Point(splitContainetPanelOrderEntry.Panel1.AutoScrollPosition.X, 0);
            splitContainetPanelOrderEntry.Panel1.VerticalScroll.Value = 0;
            splitContainetPanelOrderEntry.Panel1.HorizontalScroll.Value = 0;

            int minPanel1 = splitContainetPanelOrderEntry.Panel1MinSize;
            int panel2Size = splitContainetPanelOrderEntry.Width;

            Font = GuiEnvironment.FontSettings;
            flowLayoutPanelButtons.Font = Font;
            flowLayoutPanelCharts.Font = Font;
            flowLayoutPanelFilters.Font = Font;

            _strategyCheckedListBox.Font = Font;
            _accountCheckedListBox.Font = Font;
            _positionTypeCheckedListBox.Font = Font;

            comboBoxStrategies.Font = Font;
            comboBoxPositionType.Font = Font;
            contextMenuStrip1.Font = Font;

            // To avoid showing ... when we are on larger monitors
            comboBoxStrategies.Width = TextRenderer.MeasureText("All Strategies", comboBoxStrategies.Font).Width + 20;
            
            comboBoxAccounts.Font = Font;
            /* To avoid showing ... when we are on larger monitors but keeping the value of the control unchanged
               These has to be set each time the font is set  */
            comboBoxAccounts.Width = TextRenderer.MeasureText("All Accounts", comboBoxAccounts.Font).Width + 20;

            // Account dropdown
            if (_selectedAccountNames.Count == 0)
                comboBoxAccounts.Width = TextRenderer.MeasureText("All Accounts", comboBoxAccounts.Font).Width + 20;
            else if (_selectedAccountNames.Count == 1)
                comboBoxAccounts.Width = TextRenderer.MeasureText(_selectedAccountNames.First().ToString(), comboBoxAccounts.Font).Width + 20;

            dataGridView1.DefaultCellStyle.Font = Font;
            dataGridView1.RowTemplate.DefaultCellStyle.Font = Font;
            // Existing rows keep their own style font, so each one is updated; ToList iterates
            // over a copy of the row collection.
            foreach (DataGridViewRow row in dataGridView1.Rows.OfType<DataGridViewRow>().ToList())
            {
                row.DefaultCellStyle.Font = Font;
            }

            DataGridViewHelper.SetRowHeight(dataGridView1, _symbolPlusLayout);

            if (OrderEntryControl != null)
            {
                OrderEntryControl.Font = this.Font;
            }

            // Position the splitter so it is close to but not touching the paired symbols combo boxes.
            /* When user uses the docking layouts to resize the UI and if we the splitter was earlier
               at Y buttons could be cut. Hence, we check for the min and max constraints */
            int minDistance = splitContainetPanelOrderEntry.Panel1MinSize;
            // Example: an inner table 1000 pixels wide gives yButtons = 890, and the splitter
            // moves to 890 only when Panel1MinSize < 890 < Width - Panel2MinSize; otherwise it
            // stays where it is.
            panel2Size = splitContainetPanelOrderEntry.Width - splitContainetPanelOrderEntry.Panel2MinSize;
            int yButtons = (int)(tableLayoutPanelInner.Width * 0.89);
            if (minDistance < yButtons && yButtons < panel2Size)
                splitContainetPanelOrderEntry.SplitterDistance = (int)(tableLayoutPanelInner.Width * 0.89);
        }

        /// <summary>
        /// Fixed RGB colours per button; the first four match SetTradeButtonsEnabledColors, so
        /// switching back from the disabled gray restores the same shades.
        /// </summary>
        private void SetButtonColors()
        {
            buttonFlatten.BackColor = Color.FromArgb(246, 186, 142);
            buttonHalf.BackColor = Color.FromArgb(245, 239, 151);
            buttonDouble.BackColor = Color.FromArgb(173, 206, 171);
            buttonReverse.BackColor = Color.FromArgb(222, 169, 215);
            buttonLimitOut.BackColor = Color.FromArgb(210, 231, 245);
            buttonSelectAll.BackColor = Color.FromArgb(239, 239, 239);
            buttonSelectLong.BackColor = Color.FromArgb(180, 208, 183);
            buttonSelectShort.BackColor = Color.FromArgb(238, 201, 204);
            buttonAdvancedOEP.BackColor = Color.FromArgb(239, 239, 239);
        }

        private void SetTradeButtonsDisabledColors()
        {
            // Dark gray covers only the four trade buttons; the select buttons and buttonLimitOut
            // keep their colours.
            buttonFlatten.BackColor = Color.DarkGray;
            buttonHalf.BackColor = Color.DarkGray;
            buttonDouble.BackColor = Color.DarkGray;
            buttonReverse.BackColor = Color.DarkGray;
        }

        private void SetTradeButtonsEnabledColors()
        {
            buttonFlatten.BackColor = Color.FromArgb(246, 186, 142);
            buttonHalf.BackColor = Color.FromArgb(245, 239, 151);
            buttonDouble.BackColor = Color.FromArgb(173, 206, 171);
            buttonReverse.BackColor = Color.FromArgb(222, 169, 215);
        }

        /// <summary>
        /// For each ColumnInfo, builds a DataGridViewColumn via DataCell.GetColumn with this
        /// control's font and a new Graphics object, styles its header, and wraps text only in the
        /// Strategy column. It then records the column in three maps keyed by the ColumnInfo and
        /// adds it to the grid. ToList iterates over a copy of _columns.
        /// </summary>
        private void InstallColumns()
        {
            RowDataHelper.SetGridDefaults(dataGridView1);
            dataGridView1.MultiSelect = true;

            _columnInfosMap.Clear();

            foreach (ColumnInfo columnInfo in _columns.ToList())
            {
                // UseEmptyColor is turned off on each ColumnInfo before its column is built.
                columnInfo.UseEmptyColor = false;
                DataGridViewColumn column = DataCell.GetColumn(columnInfo, _connectionMaster, this, null, false, this.CreateGraphics(), this.Font);
                RowDataHelper.SetHeaderCellDefaults(column.HeaderCell);

                if (columnInfo.InternalCode == "Strategy")
                {
                    column.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                }
                else
                {
                    column.DefaultCellStyle.WrapMode = DataGridViewTriState.False;
                }

                _dataGridViewColumns.Add(columnInfo, column);
                _dataGridViewColumnsNames.Add(columnInfo, column);
                dataGridView1.Columns.Add(column);

                _columnInfosMap.Add(columnInfo, column);
            }

        }
    
  }
}
