/*
 * A WinForms tile for one traded symbol that holds its trade figures and shows a header label, a
 * chart panel and a close button. The Symbol and Company setters rebuild the header text.
 * GetCompanyName opens a streaming single-symbol top list request, and the first non-empty name
 * that comes back for the current symbol becomes Company and closes the request. The close button,
 * header clicks and tile-onto-tile drops are passed to the owning LongTermStrategyTradesControl.
 * The tile itself never removes, links or reorders tiles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProData.Interfaces;
using CyleNia.TIProGUI;

namespace AIStrategyWindow
{
    public class LongTermStrategyTradeTileControl : UserControl
    {
        #region Properties

        /// <summary>
        /// Owning control that receives every close, link and move request from this tile; it is
        /// expected to be non-null before any of those handlers run.
        /// </summary>
        private LongTermStrategyTradesControl _longTermStrategyTradesControl;

        public Panel ChartPanel { get => pnlChart; set => pnlChart = value; }

        public RowData RowData { get => _rowData; set => _rowData = value; }
        private RowData _rowData;

        /// <summary>
        /// Setting Symbol rebuilds the header with whatever company is stored at that moment. The
        /// constructor sets Symbol before Company, so for "ABC" the label reads "ABC - " until
        /// Company is assigned.
        /// </summary>
        public string Symbol { get => _symbol;
            set
            {
                _symbol = value;
                DisplaySymbolCompany();
                DisplaySymbolDetails();
            }
        }
        private string _symbol;

        /// <summary>
        /// Needs Symbol and _connectionMaster to be set, so it only works after the constructor
        /// finishes. Each call cancels any request still open before sending a new one.
        /// </summary>
        public void GetCompanyName()
        {
            StartTopListDataFeed();
        }

        public string Company {
            get {
                return _companyName;
            }
            set
            {
                _companyName = value;
                DisplaySymbolCompany();
            }
        }
        private string _companyName;

        /// <summary>
        /// Assigned last in the constructor; none of the property setters use it, only
        /// StartTopListDataFeed does.
        /// </summary>
        private readonly IConnectionMaster _connectionMaster;

        public string TradeType { get => _tradeType; set => _tradeType = value; }
        private string _tradeType;

        public DateTime? TradeDate { get => _tradeDate; set => _tradeDate = value; }
        private DateTime? _tradeDate;

        public decimal High { get => _high; set => _high = value; }
        private decimal _high;

        public decimal Low { get => _low; set => _low = value; }
        private decimal _low;

        public decimal PrevHigh { get => _prevHigh; set => _prevHigh = value; }
        private decimal _prevHigh;

        public decimal PrevLow { get => _prevLow; set => _prevLow = value; }
        private decimal _prevLow;

        public DateTime? PrevHighDate { get => _prevHighDate; set => _prevHighDate = value; }
        private DateTime? _prevHighDate;

        public DateTime? PrevLowDate { get => _prevLowDate; set => _prevLowDate = value; }
        private DateTime? _prevLowDate;

        public DateTime? EntryDate { get => _entryDate; set => _entryDate = value; }
        private DateTime? _entryDate;

        public decimal Price { get => _price;
            set {
                _price = value;
                DisplaySymbolDetails();
            }
        }
        private decimal _price;

        public decimal Last { get => _last; 
            set {
                _last = value;
                DisplaySymbolDetails();
            }
        }
        private decimal _last;

        public int DaysProfitable { get => _daysProfitable;
            set { 
                _daysProfitable = value; 
                DisplaySymbolDetails();
            }
        }
        private int _daysProfitable;

        public int TotalDays { get => _totalDays; 
            set { _totalDays = value; 
                DisplaySymbolDetails();
            }
        }
        private int _totalDays;

        public decimal TotalChange { get => _totalChange;
            set { _totalChange = value; 
                DisplaySymbolDetails();
            }
        }
        private decimal _totalChange;

        public decimal TotalChangePercent { get => _totalChangePercent; 
            set { _totalChangePercent = value; 
                DisplaySymbolDetails();
            }
        }
        private decimal _totalChangePercent;

        public bool Long { get => _long; 
            set { _long = value; 
                DisplaySymbolDetails(); 
            }
        }
        private bool _long;

        private Color _darkRed = Color.FromArgb(168, 31, 31);
        private Color _darkGreen = Color.FromArgb(0, 107, 23);
        private Color _lightRed = Color.FromArgb(246, 170, 148);
        private Color _lightGreen = Color.FromArgb(97, 152, 104);

        /// <summary>
        /// String concatenation turns a null company into an empty string, so an unnamed symbol
        /// shows as "ABC - ".
        /// </summary>
        private void DisplaySymbolCompany()
        {
            lblSymbolCompany.Text = _symbol + " - " + _companyName;
        }

        private void DisplaySymbolDetails()
        {        
        }

        #endregion Properties

        #region TopList_Feed

        /// <summary>
        /// The request token and its listener are set and cleared together; both are null whenever
        /// no company-name request is open.
        /// </summary>
        private TopListRequest.Token _companyNameRequestToken;
        private CompanyNameRequest _companyNameListener;

        /// <summary>
        /// start and end are passed through unchanged from the row callback; the tile's handler
        /// ignores them.
        /// </summary>
        private delegate void CompanyNameReceivedHandler(string symbol, string companyName, DateTime? start, DateTime? end);

        /// <summary>
        /// Listener bound to the symbol it was created for, so each reply carries that symbol and
        /// can be checked against the tile's current Symbol.
        /// </summary>
        private class CompanyNameRequest : TopListRequest.Listener
        {
            public event CompanyNameReceivedHandler CompanyNameReceived;
            public string Symbol { get; set; }
            public CompanyNameRequest(String symbol)
            {
                Symbol = symbol;
            }

            public void OnDisconnect(TopListRequest.Token token)
            {
            }

            public void OnMetaData(TopListRequest.Token token)
            {
            }

            /// <summary>
            /// Only the first row is read. An empty row list, or a row whose name comes back null
            /// or empty, raises nothing and leaves the request open for later rows.
            /// </summary>
            public void OnRowData(List<RowData> rows, DateTime? start, DateTime? end, TopListRequest.Token token)
            {
                if (rows.Count > 0)
                {
                    string companyName = CommonAlertFields.GetCompanyName(rows[0], "");
                    if (!string.IsNullOrEmpty(companyName) && CompanyNameReceived != null)
                    {
                        CompanyNameReceived(Symbol, companyName, start, end);
                    }
                }
            }
        }

        /// <summary>
        /// Tears down any earlier request and subscription first, so at most one listener is ever
        /// hooked to this tile. The new request is streaming and includes outside-hours data, so it
        /// stays open until the handler cancels it.
        /// </summary>
        private void StartTopListDataFeed()
        {
            if (_companyNameRequestToken != null)
            {
                _companyNameRequestToken.Cancel();
                _companyNameRequestToken = null;
            }
            if (_companyNameListener != null)
            {
                _companyNameListener.CompanyNameReceived -= Listener_CompanyNameReceived;
                _companyNameListener = null;
            }

            // Captures Symbol as it is now; if Symbol changes later, replies from this listener
            // fail the check in Listener_CompanyNameReceived.
            _companyNameListener = new CompanyNameRequest(Symbol);
            _companyNameListener.CompanyNameReceived += Listener_CompanyNameReceived;
            TopListRequest topListRequest = new TopListRequest();
            topListRequest.SingleSymbol = Symbol;
            topListRequest.Streaming = true;
            topListRequest.OutsideMarketHours = true;
            // Adds the D_Name column to the request's columns.
            topListRequest.AddExtraColumn("D_Name");
            // The token is kept so the open stream can be cancelled once a name arrives or a new
            // request replaces it.
            _companyNameRequestToken = topListRequest.Send(_connectionMaster.SendManager, _companyNameListener, Symbol);
        }

        /// <summary>
        /// Same teardown as the start of StartTopListDataFeed; does nothing when no request is
        /// open.
        /// </summary>
        private void StopTopListDataFeed()
        {
            if (_companyNameRequestToken != null)
            {
                _companyNameRequestToken.Cancel();
                _companyNameRequestToken = null;
            }
            if (_companyNameListener != null)
            {
                _companyNameListener.CompanyNameReceived -= Listener_CompanyNameReceived;
                _companyNameListener = null;
            }
        }

        /// <summary>
        /// Runs on whatever thread delivers the feed's rows. The symbol check drops names that
        /// belong to a symbol the tile no longer shows.
        /// </summary>
        private void Listener_CompanyNameReceived(string symbol, string companyName, DateTime? start, DateTime? end)
        {
            if (symbol == Symbol)
            {
                // Setting Company writes to a label, so the update is handed to the control's UI
                // thread. Stopping inside the same block means the first accepted name ends the
                // stream.
                MiscHelper.InvokeIfRequired(this, delegate
                {
                    Company = companyName;
                    StopTopListDataFeed();                    
                });
            }
        }

        #endregion TopList_Feed

        #region Constructors

        public LongTermStrategyTradeTileControl(
            LongTermStrategyTradesControl longTermStrategyTradesControl,
            IConnectionMaster connectionMaster,
            RowData rowData,
            string symbol,
            string companyName,
            string tradeType,
            DateTime? tradeDate,
            decimal high,
            decimal low,
            decimal prevHigh,
            decimal prevLow,
            DateTime? prevHighDate,
            DateTime? prevLowDate,
            DateTime? entryDate,
            decimal price,
            decimal last,
            int daysProfitable,
            int totalDays,
            decimal totalChange,
            decimal totalChangePercent,
            bool isLong)
        {
            // Must come first: the Symbol, Company and other setters below write to
            // lblSymbolCompany, which exists only after this call.
            InitializeComponent();

            _longTermStrategyTradesControl = longTermStrategyTradesControl;

            RowData = rowData;
            Symbol = symbol;
            Company = companyName;
            TradeType = tradeType;
            TradeDate = tradeDate;
            High = high;
            Low = low;
            PrevHigh = prevHigh;
            PrevLow = prevLow;
            PrevHighDate = prevHighDate;
            PrevLowDate = prevLowDate;
            EntryDate = entryDate;
            Price = price;
            Last = last;
            DaysProfitable = daysProfitable;
            TotalDays = totalDays;
            TotalChange = totalChange;
            TotalChangePercent = totalChangePercent;
            Long = isLong;

            _connectionMaster = connectionMaster;
        }

        #endregion Constructors

        #region Mouse_And_Drag_and_Drop

        /// <summary>
        /// Removal is keyed by symbol, so the owner decides which tile goes away.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            _longTermStrategyTradesControl.RemoveSymbol(_symbol);
        }

        /// <summary>
        /// Symbol linking happens on mouse-down, before any drag starts. The tile object itself is
        /// the drag payload, and DoDragDrop does not return until the drag ends.
        /// </summary>
        private void lblSymbolCompany_MouseDown(object sender, MouseEventArgs e)
        {
            _longTermStrategyTradesControl.DoSymbolLinking(_rowData);
            DoDragDrop(this, DragDropEffects.Move);
        }

        // Drag and drop events for when a tile is dragged over another tile
        private void LongTermStrategyTradeTileControl_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(LongTermStrategyTradeTileControl)))
            {
                // The payload is read through its first listed format and cast back to a tile; any
                // other object becomes null.
                LongTermStrategyTradeTileControl tile = e.Data.GetData(e.Data.GetFormats()[0]) as LongTermStrategyTradeTileControl;
                // Dragging a tile onto itself, or onto a tile with the same symbol, gets no Move
                // effect, so no drop follows.
                if (tile != null && tile.Symbol != _symbol)
                {
                    e.Effect = DragDropEffects.Move; // Change the cursor to indicate dragging
                }
                else
                {
                    e.Effect = DragDropEffects.None; // No drag effect
                }
            }
            else
            {
                e.Effect = DragDropEffects.None; // No drag effect
            }
        }

        /// <summary>
        /// The null and same-symbol test runs again on the dropped data; only a different tile's
        /// symbol is passed on.
        /// </summary>
        private void LongTermStrategyTradeTileControl_DragDrop(object sender, DragEventArgs e)
        {
            LongTermStrategyTradeTileControl tile = e.Data.GetData(e.Data.GetFormats()[0]) as LongTermStrategyTradeTileControl;
            if (tile != null && tile.Symbol != _symbol)
            {
                // The first argument is the dragged tile's symbol and the second is this tile's
                // symbol, the drop target.
                _longTermStrategyTradesControl.MoveSymbol(tile.Symbol, _symbol);
            }
        }

        #endregion Mouse_and_Drag_and_Drop       

        #region Designer

        private IContainer components = null;
        private Panel pnlChart;
        private Label lblSymbolCompany;
        private Button btnClose;
        private OpenFileDialog openFileDialog1;

        /// <summary>
        /// components is never given a container in InitializeComponent, so this normally reaches
        /// only base.Dispose, which also disposes the child controls.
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
        /// Lays out a 376×400 bordered tile: header label and close button across the top, and a
        /// 376×356 chart panel starting at y=45. AllowDrop is what lets the DragEnter and DragDrop
        /// handlers receive drops.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlChart = new Panel();
            this.lblSymbolCompany = new Label();
            this.btnClose = new Button();
            this.openFileDialog1 = new OpenFileDialog();
            this.SuspendLayout();
            // 
            // pnlChart
            // 
            this.pnlChart.Location = new Point(0, 45);
            this.pnlChart.Margin = new Padding(4, 5, 4, 5);
            this.pnlChart.Name = "pnlChart";
            this.pnlChart.Size = new Size(376, 356);
            this.pnlChart.TabIndex = 0;
            // 
            // lblSymbolCompany
            // 
            this.lblSymbolCompany.Location = new Point(12, 12);
            this.lblSymbolCompany.Margin = new Padding(4, 0, 4, 0);
            this.lblSymbolCompany.Name = "lblSymbolCompany";
            this.lblSymbolCompany.Size = new Size(312, 20);
            this.lblSymbolCompany.TabIndex = 1;
            this.lblSymbolCompany.Text = "Symbol - Company Name";
            this.lblSymbolCompany.MouseDown += new MouseEventHandler(this.lblSymbolCompany_MouseDown);
            // 
            // btnClose
            // 
            this.btnClose.BackColor = Color.Firebrick;
            this.btnClose.FlatStyle = FlatStyle.Flat;
            this.btnClose.ForeColor = Color.White;
            this.btnClose.Location = new Point(333, 5);
            this.btnClose.Margin = new Padding(4, 5, 4, 5);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(39, 35);
            this.btnClose.TabIndex = 2;
            this.btnClose.Text = "X";
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // LongTermStrategyTradeTileControl
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new SizeF(9F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.lblSymbolCompany);
            this.Controls.Add(this.pnlChart);
            this.DoubleBuffered = true;
            this.Margin = new Padding(0);
            this.Name = "LongTermStrategyTradeTileControl";
            this.Size = new Size(376, 400);
            this.DragDrop += new DragEventHandler(this.LongTermStrategyTradeTileControl_DragDrop);
            this.DragEnter += new DragEventHandler(this.LongTermStrategyTradeTileControl_DragEnter);
            this.ResumeLayout(false);
        }

        #endregion Designer
    }
}
