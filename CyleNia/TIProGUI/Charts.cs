using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI.ChartV2;
using CyleNia.XML;
using Informacija;

namespace CyleNia.TIProGUI
{
    /// <summary>
    /// The classic chart window: the candles of one symbol (bars from the server, the last one
    /// following the live quotes) with the user's trading on top of them: the working orders of
    /// the symbol as lines at their prices (dragged to move the order, clicked to cancel it:
    /// GuiEnvironment.OrderChartMoved), the fills as marks, the position's cost as a line and its
    /// profit in the title (GuiEnvironment.CurrentOrders, CurrentExecutions and CurrentPositions,
    /// read again by RefreshOrders, RefreshTradeData and RefreshPositionPnL).
    /// Its strip holds the symbol, the bar size and the trade size with Buy and Sell, which hand
    /// the order to the trading window (GuiEnvironment.ChartManualTradeInitiated). A chart can also
    /// sit in a tile (TopLevel false) with PrimitiveChartSettings: a fixed view of a trade, with
    /// the AI trade of its row data marked. A right click on a candle offers the click-to-trade
    /// choices of CandleMenuItems for it. Windows follow symbol links, save their layout, and
    /// are limited in number (GuiEnvironment.MaxLimitCharts).
    /// </summary>
    public partial class Charts : Form, ISaveLayout, ISnapToGrid, IAcceptSymbolLinking
    {
        public const string FORM_TYPE = "CHART_WINDOW";

        private const int DEFAULT_BAR_COUNT = 200;

        private static readonly WindowIconCache _windowIconCache = new WindowIconCache(FORM_TYPE);
        private static readonly List<Charts> _openCharts = new List<Charts>();
        private static readonly int[] BAR_MINUTES = { 1, 2, 5, 15, 30, 60, 0 };
        private static XmlNode _defaultSettings;

        private readonly IConnectionMaster _connectionMaster;
        private readonly ServerChartDataSource _dataSource;
        private readonly CandlePlot _plot = new CandlePlot();
        private readonly ToolStrip _strip = new ToolStrip();
        private readonly ToolStripTextBox _symbolBox = new ToolStripTextBox();
        private readonly ToolStripComboBox _barSizeBox = new ToolStripComboBox();
        private readonly ToolStripTextBox _quantityBox = new ToolStripTextBox();
        private readonly ToolStripLabel _unitsLabel = new ToolStripLabel();
        private readonly FormSnapper _formSnapper = new FormSnapper();
        private readonly ContextMenuStrip _candleMenu = new ContextMenuStrip();
        private readonly Dictionary<DateTime, long> _volumes = new Dictionary<DateTime, long>();
        private Point _candleMenuPoint;
        private PrimitiveChartSettings _primitiveSettings;
        private IDisposable _quotes;
        private RowData _rowData;
        private string _symbol = "";
        private int _minutes = 5;
        private int _requestNumber;
        private double _last;

        /// <param name="connectionMaster">The connection the bars and quotes come through.</param>
        /// <param name="primitiveSettings">For a tile: how its fixed view is drawn; null for a chart window.</param>
        /// <param name="symbol">The symbol shown first; null or empty for none yet.</param>
        public Charts(IConnectionMaster connectionMaster, PrimitiveChartSettings primitiveSettings, string symbol)
        {
            _connectionMaster = connectionMaster;
            _primitiveSettings = primitiveSettings;
            _dataSource = new ServerChartDataSource(connectionMaster, this);
            LinkEnabled = true;
            LinkChannel = SymbolLinkChannels.DefaultLinkChannel;
            Text = "Chart";
            Size = new Size(600, 400);
            _windowIconCache.SetIcon(this);
            BuildChart();
            BuildStrip();
            _formSnapper.ContainerControl = this;
            _formSnapper.SnapDistance = 20;
            lock (_openCharts)
            {
                _openCharts.Add(this);
            }
            SyncDefaultTradeSizeWithOptions();
            UpdateBrowserChartStyles();
            if (!string.IsNullOrEmpty(symbol))
            {
                SetTheSymbol(symbol);
            }
        }

        #region The program's charts

        public static WindowIconCache WindowIconCache
        {
            get { return _windowIconCache; }
        }

        WindowIconCache ISaveLayout.WindowIconCache
        {
            get { return _windowIconCache; }
        }

        /// <summary>
        /// The user is signed in with the demo account; charts say so in their title.
        /// </summary>
        public static bool InDemoMode { get; set; }

        /// <summary>
        /// The click-to-trade choices for a candle, set by the Robot from its candle handlers:
        /// given the candle under the mouse and all the chart's candles (oldest first), the items
        /// of the candle's menu. Without any, candles have no menu.
        /// </summary>
        public static Func<TIDataPoint, List<TIDataPoint>, IEnumerable<ToolStripItem>> CandleMenuItems { get; set; }

        /// <summary>
        /// Every chart open now, windows and tiles.
        /// </summary>
        public static List<Charts> GetAllOpenCharts()
        {
            lock (_openCharts)
            {
                return _openCharts.Where(chart => !chart.IsDisposed).ToList();
            }
        }

        /// <summary>
        /// Makes chart windows come back from layouts.
        /// </summary>
        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule(FORM_TYPE, RestoreLayout);
        }

        /// <summary>
        /// The settings new charts start from: the chart window of a layout (the user's default
        /// chart file).
        /// </summary>
        public static void SetDefaultChartSettings(XmlNode layout)
        {
            XmlNode window = layout == null ? null : (XmlHelper.Node(layout, "WINDOW") ?? layout);
            _defaultSettings = window?.CloneNode(true);
        }

        /// <summary>
        /// A copy of the settings new charts start from; null when none were set.
        /// </summary>
        public static XmlNode GetPrimitiveSettingsXml()
        {
            return _defaultSettings?.CloneNode(true);
        }

        /// <summary>
        /// Closes the newest chart windows beyond the number the account may have open.
        /// </summary>
        public static void VerifyOpenCharts()
        {
            List<Charts> windows = GetAllOpenCharts().Where(chart => chart.TopLevel).ToList();
            foreach (Charts extra in windows.Skip(Math.Max(0, GuiEnvironment.MaxLimitCharts)).ToList())
            {
                extra.Close();
            }
        }

        /// <summary>
        /// Opens a chart window with the default settings (docked in dock panel mode); null, with
        /// a message, when the account has as many chart windows open as it may.
        /// </summary>
        public static Charts OpenNewCharts(string symbol, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle)
        {
            if (GetAllOpenCharts().Count(chart => chart.TopLevel) >= GuiEnvironment.MaxLimitCharts)
            {
                new OkForm("Charts", "You can have at most " + GuiEnvironment.MaxLimitCharts + " chart windows open.").ShowDialog();
                return null;
            }
            Charts chart = new Charts(GuiEnvironment.FindConnectionMaster(""), null, null);
            if (_defaultSettings != null)
            {
                chart.ReadSettings(_defaultSettings);
            }
            if (dockPanelMode)
            {
                LayoutManager.AddFormToDockPanelForm(chart, chart.Text, mainDockPanelName, mainDockPanelTitle);
            }
            else
            {
                GuiEnvironment.SetWindowOpeningPosition(chart);
                chart.Show();
            }
            if (!string.IsNullOrEmpty(symbol))
            {
                chart.SetTheSymbol(symbol);
            }
            return chart;
        }

        /// <summary>
        /// Opens a chart of a symbol beside a trading window, to trade it from the chart.
        /// </summary>
        public static Charts OpenAdvancedOEPCharts(string symbol, Form parentForm)
        {
            Charts chart = OpenNewCharts(null, false, "", "");
            if (chart == null)
            {
                return null;
            }
            if (parentForm != null)
            {
                GuiEnvironment.SetWindowOpeningPosition(chart, parentForm);
            }
            chart.SetTheSymbol(symbol ?? "");
            return chart;
        }

        #endregion

        #region Layout

        private static void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            Charts chart = new Charts(GuiEnvironment.FindConnectionMaster(XmlHelper.Property(description, "CONNECTION", "")), null, null);
            chart.ReadSettings(description);
            LayoutManager.RestoreBase(description, chart, ignorePosition, cascadePosition, null, false, dockPanelMode, mainDockPanelName, mainDockPanelTitle, dockPanelID);
            chart.SetTheSymbol(XmlHelper.Property(description, "SYMBOL", ""));
        }

        /// <summary>
        /// Takes the settings of a saved chart (bar size, link channel ...); a chart window also
        /// takes its bounds and is shown.
        /// </summary>
        public void Restore(XmlNode description, bool ignorePosition, bool cascadePosition)
        {
            if (description == null)
            {
                return;
            }
            ReadSettings(description);
            if (TopLevel)
            {
                LayoutManager.RestoreBase(description, this, ignorePosition, cascadePosition);
            }
        }

        private void ReadSettings(XmlNode description)
        {
            _minutes = XmlHelper.Property(description, "MINUTES", _minutes);
            _barSizeBox.SelectedIndex = Math.Max(0, Array.IndexOf(BAR_MINUTES, _minutes));
            Pinned = XmlHelper.Property(description, "PINNED", Pinned);
            LinkChannel = XmlHelper.Property(description, "LINK_CHANNEL", LinkChannel);
            LinkEnabled = XmlHelper.Property(description, "LINK_ENABLED", LinkEnabled);
        }

        public void SaveLayout(XmlNode parent)
        {
            XmlNode description = LayoutManager.SaveBase(parent, this, FORM_TYPE);
            XmlHelper.SetProperty(description, "SYMBOL", _symbol);
            XmlHelper.SetProperty(description, "MINUTES", _minutes);
            XmlHelper.SetProperty(description, "PINNED", Pinned);
            XmlHelper.SetProperty(description, "LINK_CHANNEL", LinkChannel);
            XmlHelper.SetProperty(description, "LINK_ENABLED", LinkEnabled);
        }

        public bool Pinned { get; set; }

        public void SetSnapToGrid(bool enabled)
        {
            _formSnapper.Enabled = enabled;
            if (GuiEnvironment.RunningWin10 && enabled)
            {
                _formSnapper.Win10HeightAdjustment = GuiEnvironment.HEIGHT_INCREASE;
                _formSnapper.Win10WidthAdjustment = GuiEnvironment.WIDTH_INCREASE;
            }
        }

        #endregion

        #region Symbol

        /// <summary>
        /// The symbol shown; empty for none.
        /// </summary>
        public string Symbol
        {
            get { return _symbol; }
        }

        public string LinkChannel { get; set; }

        /// <summary>
        /// The chart follows symbol links (a tile does not).
        /// </summary>
        public bool LinkEnabled { get; set; }

        public string CurrentSymbol()
        {
            return _symbol;
        }

        public void ChangeSymbol(string symbol, RowData rowData, string sourceWindow)
        {
            if (LinkEnabled)
            {
                SetTheSymbol(symbol, rowData);
            }
        }

        /// <summary>
        /// Shows a symbol: its bars are loaded and, unless the chart is a snapshot, its quotes
        /// followed. The row data it came with (an AI trade, for instance) is kept for
        /// PopulateAiDataToChart.
        /// </summary>
        public void SetTheSymbol(string symbol, RowData rowData = null)
        {
            _symbol = (symbol ?? "").Trim().ToUpperInvariant();
            _rowData = rowData;
            _symbolBox.Text = _symbol;
            _quotes?.Dispose();
            _quotes = null;
            _last = 0;
            ShowTitle();
            RefreshChart();
            if (_symbol != "" && (_primitiveSettings == null || !_primitiveSettings.SnapshotMode))
            {
                _quotes = _dataSource.SubscribeQuotes(_symbol, quote => OnUiThread(() => QuoteReceived(quote)));
            }
        }

        /// <summary>
        /// Sets the time a tile's view ends at (PrimitiveChartSettings.ZoomChartTime).
        /// </summary>
        public void SetSetPrimitiveModeZoomToDate(DateTime? date)
        {
            if (_primitiveSettings == null)
            {
                _primitiveSettings = new PrimitiveChartSettings { SnapshotMode = true };
            }
            _primitiveSettings.ZoomChartTime = date;
        }

        private void ShowTitle()
        {
            string title = _symbol == "" ? "Chart" : _symbol;
            RowData position = PositionOf(_symbol);
            if (position != null)
            {
                decimal shares = Convert.ToDecimal(position.GetAsObject("Shares") ?? 0m);
                object profit = position.GetAsObject("UnrealizedProfit");
                if (shares != 0)
                {
                    title += "  " + shares.ToString("N0") + " sh" + (profit == null ? "" : ", P&L " + Convert.ToDecimal(profit).ToString("N2"));
                }
            }
            if (InDemoMode)
            {
                title += " (demo)";
            }
            Text = title;
        }

        #endregion

        #region Bars

        /// <summary>
        /// Loads the bars of the symbol again.
        /// </summary>
        public void RefreshChart()
        {
            int request = ++_requestNumber;
            if (_symbol == "")
            {
                _plot.Candles.Clear();
                _plot.Invalidate();
                return;
            }
            int count = _primitiveSettings != null ? Math.Max(1, _primitiveSettings.TotalBarCount) : DEFAULT_BAR_COUNT;
            long? before = null;
            if (_primitiveSettings?.ZoomChartTime != null)
            {
                before = ServerFormats.ToTimeT(_primitiveSettings.ZoomChartTime.Value) + Math.Max(60, _minutes * 60);
            }
            _dataSource.RequestBars(new BarsRequest { Symbol = _symbol, Minutes = _minutes, RowCount = count, BeforeTimeT = before },
                result => OnUiThread(() =>
                {
                    if (request == _requestNumber)
                    {
                        ShowBars(result);
                    }
                }));
        }

        private void ShowBars(BarsResult result)
        {
            _plot.Candles.Clear();
            _volumes.Clear();
            if (result != null && !result.Failed)
            {
                foreach (ChartBar bar in result.Bars)
                {
                    DateTime? time = ServerFormats.FromTimeT(bar.TimeT);
                    if (time.HasValue)
                    {
                        _plot.Candles.Add(new CandlePlot.Candle { Time = time.Value, Open = bar.Open, High = bar.High, Low = bar.Low, Close = bar.Close });
                        _volumes[time.Value] = bar.Volume;
                    }
                }
            }
            _plot.TimeFormat = _minutes == 0 ? "d" : "g";
            _plot.PaddingPart = _primitiveSettings == null ? 0 : _primitiveSettings.PaddingBarPercent;
            RefreshOrders();
            RefreshTradeData();
            RefreshPositionPnL();
            if (_primitiveSettings != null && _primitiveSettings.IsAIDataEnabled)
            {
                PopulateAiDataToChart();
            }
            _plot.Invalidate();
        }

        /// <summary>
        /// The candles shown, oldest first.
        /// </summary>
        public IList<CandlePlot.Candle> Candles
        {
            get { return _plot.Candles.AsReadOnly(); }
        }

        /// <summary>
        /// The lines across the chart: the working orders and the position's cost.
        /// </summary>
        public IList<CandlePlot.PriceLine> PriceLines
        {
            get { return _plot.PriceLines.AsReadOnly(); }
        }

        private void QuoteReceived(ChartQuote quote)
        {
            if (quote == null || quote.Symbol != _symbol || quote.Last <= 0)
            {
                return;
            }
            _last = quote.Last;
            if (_plot.Candles.Count == 0)
            {
                return;
            }
            // The live price moves the close of the newest candle, and stretches its range.
            CandlePlot.Candle newest = _plot.Candles[_plot.Candles.Count - 1];
            newest.High = Math.Max(newest.High, _last);
            newest.Low = Math.Min(newest.Low, _last);
            newest.Close = _last;
            _plot.Invalidate();
        }

        /// <summary>
        /// Fills the candle menu with the click-to-trade choices (CandleMenuItems) for the candle
        /// where the mouse was pressed; false when there are none.
        /// </summary>
        private bool FillCandleMenu()
        {
            _candleMenu.Items.Clear();
            int index = _plot.CandleAt(_candleMenuPoint.X);
            if (CandleMenuItems == null || index < 0)
            {
                return false;
            }
            List<TIDataPoint> candles = _plot.Candles.Select(candle => new TIDataPoint
            {
                Symbol = _symbol, Time = candle.Time, Open = candle.Open, High = candle.High, Low = candle.Low, Close = candle.Close,
                Volume = _volumes.ContainsKey(candle.Time) ? _volumes[candle.Time] : 0,
            }).ToList();
            _candleMenu.Items.AddRange(CandleMenuItems(candles[index], candles).ToArray());
            return _candleMenu.Items.Count > 0;
        }

        #endregion

        #region Trading on the chart

        private static bool IsWorking(RowData order)
        {
            string status = Convert.ToString(order.GetAsObject("Status")) ?? "";
            return status != "Filled" && status != "Canceled" && status != "Rejected" && status != "PendingCancel";
        }

        private static RowData PositionOf(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return null;
            }
            return (GuiEnvironment.CurrentPositions ?? new List<RowData>()).FirstOrDefault(row => row.GetSymbol("") == symbol);
        }

        private void ReplaceLines(string name, IEnumerable<CandlePlot.PriceLine> lines)
        {
            _plot.PriceLines.RemoveAll(line => line.Group == name);
            foreach (CandlePlot.PriceLine line in lines)
            {
                line.Group = name;
                _plot.PriceLines.Add(line);
            }
            _plot.Invalidate();
        }

        /// <summary>
        /// Draws the working orders of the symbol again (GuiEnvironment.CurrentOrders): a line
        /// at each limit and stop price, green to buy and red to sell, which the user may drag to
        /// another price or click (OrderLineMoved).
        /// </summary>
        public void RefreshOrders()
        {
            List<CandlePlot.PriceLine> lines = new List<CandlePlot.PriceLine>();
            foreach (RowData order in (GuiEnvironment.CurrentOrders ?? new List<RowData>()).ToList())
            {
                if (order.GetSymbol("") != _symbol || !IsWorking(order))
                {
                    continue;
                }
                bool buy = Equals(order.GetAsObject("Buy"), true);
                Color color = buy ? Color.Green : Color.Red;
                string shares = Convert.ToString(order.GetAsObject("Shares"));
                foreach (string key in new[] { "LimitPrice", "StopPrice" })
                {
                    object price = order.GetAsObject(key);
                    if (price != null && Convert.ToDouble(price) > 0)
                    {
                        lines.Add(new CandlePlot.PriceLine
                        {
                            Price = Convert.ToDouble(price), Color = color, Order = order,
                            Text = (buy ? "Buy " : "Sell ") + shares + (key == "StopPrice" ? " stop" : ""),
                        });
                    }
                }
            }
            ReplaceLines("ORDERS", lines);
        }

        /// <summary>
        /// Draws the fills of the symbol again (GuiEnvironment.CurrentExecutions): a mark at
        /// each fill's time and price.
        /// </summary>
        public void RefreshTradeData()
        {
            _plot.Marks.Clear();
            foreach (RowData fill in (GuiEnvironment.CurrentExecutions ?? new List<RowData>()).ToList())
            {
                object time = fill.GetAsObject("FillTime");
                object price = fill.GetAsObject("Price");
                if (fill.GetSymbol("") != _symbol || !(time is DateTime) || price == null)
                {
                    continue;
                }
                bool buy = Equals(fill.GetAsObject("IsBuy"), true);
                _plot.Marks.Add(new CandlePlot.Mark { Time = (DateTime)time, Price = Convert.ToDouble(price), Color = buy ? Color.Green : Color.Red });
            }
            _plot.Invalidate();
        }

        /// <summary>
        /// Draws the position in the symbol again (GuiEnvironment.CurrentPositions): its cost as
        /// a line, its size and profit in the title.
        /// </summary>
        public void RefreshPositionPnL()
        {
            List<CandlePlot.PriceLine> lines = new List<CandlePlot.PriceLine>();
            RowData position = PositionOf(_symbol);
            if (position != null)
            {
                decimal shares = Convert.ToDecimal(position.GetAsObject("Shares") ?? 0m);
                object cost = position.GetAsObject("AverageCost");
                if (shares != 0 && cost != null && Convert.ToDouble(cost) > 0)
                {
                    lines.Add(new CandlePlot.PriceLine { Price = Convert.ToDouble(cost), Color = Color.RoyalBlue, Text = "Position " + shares.ToString("N0") });
                }
            }
            ReplaceLines("POSITION", lines);
            ShowTitle();
        }

        /// <summary>
        /// Takes the broker's orders, fills and position off the chart (the broker went away).
        /// </summary>
        public void ClearBrowserTradeDataOnBrokerDisconnected()
        {
            ReplaceLines("ORDERS", Enumerable.Empty<CandlePlot.PriceLine>());
            ReplaceLines("POSITION", Enumerable.Empty<CandlePlot.PriceLine>());
            _plot.Marks.Clear();
            _plot.Invalidate();
            ShowTitle();
        }

        /// <summary>
        /// Marks the AI trade of the chart's row data (IS_AI_TRADE, EntryTime, IsLong): a line at
        /// the entry time, green for a long and red for a short.
        /// </summary>
        public void PopulateAiDataToChart()
        {
            _plot.TimeLines.Clear();
            object entry = _rowData?.GetAsObject("EntryTime");
            if (_rowData != null && _rowData.GetAsObject("IS_AI_TRADE") != null && entry is DateTime)
            {
                bool isLong = Equals(_rowData.GetAsObject("IsLong"), true);
                _plot.TimeLines.Add(new CandlePlot.TimeLine { Time = (DateTime)entry, Color = isLong ? Color.Green : Color.Red, Text = isLong ? "Long" : "Short" });
            }
            _plot.Invalidate();
        }

        /// <summary>
        /// Takes the trade size of the options (GuiEnvironment.OEPDefaultOrderQuantity and its
        /// units) into the chart's strip.
        /// </summary>
        public void SyncDefaultTradeSizeWithOptions()
        {
            _quantityBox.Text = GuiEnvironment.OEPDefaultOrderQuantity.ToString("0.##");
            _unitsLabel.Text = GuiEnvironment.OEPDefaultOrderQuantityUnits;
        }

        /// <summary>
        /// Takes the look of the options (the font) again.
        /// </summary>
        public void UpdateBrowserChartStyles()
        {
            Font font = GuiEnvironment.FontSettings ?? Font;
            Font = font;
            _strip.Font = font;
            _plot.Font = font;
            _plot.Invalidate();
        }

        private void QuantityChanged()
        {
            decimal quantity;
            if (!decimal.TryParse(_quantityBox.Text, out quantity) || quantity <= 0)
            {
                return;
            }
            GuiEnvironment.OEPDefaultOrderQuantity = quantity;
            GuiEnvironment.OnDefaultTradeSizeUpdated?.Invoke(quantity, GuiEnvironment.OEPDefaultOrderQuantityUnits, "Charts");
        }

        private void Trade(bool buy)
        {
            decimal quantity;
            if (_symbol == "" || !decimal.TryParse(_quantityBox.Text, out quantity) || quantity <= 0)
            {
                return;
            }
            if (GuiEnvironment.ChartManualTradeInitiated == null)
            {
                new OkForm("Charts", "Open a trading window to trade from the chart.").ShowDialog(this);
                return;
            }
            GuiEnvironment.ChartManualTradeInitiated(_symbol, buy, _last, (double)quantity, "Market", "", GuiEnvironment.OEPDefaultOrderQuantityUnits, _last, GuiEnvironment.OEPDefaultTIFSetting, null, TradeOrderSource.Chart);
        }

        #endregion

        #region Window

        private void BuildChart()
        {
            _plot.Dock = DockStyle.Fill;
            _plot.MouseDown += (sender, e) => _candleMenuPoint = e.Location;
            _candleMenu.Opening += (sender, e) => e.Cancel = !FillCandleMenu();
            _plot.ContextMenuStrip = _candleMenu;
            _plot.LineMoved += OrderLineMoved;
            Controls.Add(_plot);
        }

        /// <summary>
        /// Hands an order line's drag (the new price) or click (NaN: cancel) to the trading window
        /// (GuiEnvironment.OrderChartMoved), with the order's row and the last price (the newest
        /// close until a quote comes).
        /// </summary>
        private void OrderLineMoved(CandlePlot.PriceLine line, double newPrice)
        {
            double last = _last > 0 || _plot.Candles.Count == 0 ? _last : _plot.Candles[_plot.Candles.Count - 1].Close;
            GuiEnvironment.OrderChartMoved?.Invoke(line.Order, newPrice, last);
        }

        private void BuildStrip()
        {
            _strip.Dock = DockStyle.Top;
            _symbolBox.Width = 70;
            // Mono lays a tool strip text box out at its text's width (none while empty): keep the widths.
            _symbolBox.TextBox.MinimumSize = new Size(70, 0);
            _symbolBox.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    e.SuppressKeyPress = true;
                    SetTheSymbol(_symbolBox.Text);
                }
            };
            _barSizeBox.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (int minutes in BAR_MINUTES)
            {
                _barSizeBox.Items.Add(minutes == 0 ? "Daily" : minutes + " min");
            }
            _barSizeBox.SelectedIndex = Array.IndexOf(BAR_MINUTES, _minutes);
            _barSizeBox.SelectedIndexChanged += (sender, e) =>
            {
                int minutes = BAR_MINUTES[Math.Max(0, _barSizeBox.SelectedIndex)];
                if (minutes != _minutes)
                {
                    _minutes = minutes;
                    RefreshChart();
                }
            };
            _quantityBox.Width = 60;
            _quantityBox.TextBox.MinimumSize = new Size(60, 0);
            _quantityBox.Leave += (sender, e) => QuantityChanged();
            ToolStripButton buy = new ToolStripButton("Buy") { ForeColor = Color.Green };
            buy.Click += (sender, e) => Trade(true);
            ToolStripButton sell = new ToolStripButton("Sell") { ForeColor = Color.Red };
            sell.Click += (sender, e) => Trade(false);
            _strip.Items.AddRange(new ToolStripItem[]
            {
                new ToolStripLabel("Symbol:"), _symbolBox, _barSizeBox, new ToolStripSeparator(),
                _quantityBox, _unitsLabel, buy, sell,
            });
            Controls.Add(_strip);
        }

        private void OnUiThread(MethodInvoker code)
        {
            if (IsDisposed || Disposing)
            {
                return;
            }
            if (IsHandleCreated)
            {
                this.BeginInvokeIfRequired(code);
            }
            else
            {
                code();
            }
        }

        /// <summary>
        /// A chart put in a tile (TopLevel false) shows with the tile.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (!TopLevel && Parent != null)
            {
                Visible = true;
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _quotes?.Dispose();
            _quotes = null;
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_openCharts)
                {
                    _openCharts.Remove(this);
                }
                _quotes?.Dispose();
                _quotes = null;
                _dataSource.Dispose();
                _formSnapper.Dispose();
                _candleMenu.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
