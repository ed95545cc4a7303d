/*
 * Holds one fill reported against an order: its ids, symbol, price, shares, side, time and
 * commission, plus the account, broker, strategy and order it belongs to. ColumnInfo attributes
 * give grid column names, formats and widths, while Browsable(false) marks the object references
 * and raw values that are shown through text properties such as Direction, StrategyName and
 * AccountName. ToRowData turns the whole object into a row through RowDataHelper. Equality pairs
 * ExecId with the account, while hashing uses ExecId alone.
 */
using System;
using System.ComponentModel;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace EvvoTia
{
    public class TradeExecution : IRowDataCapable, INotifyPropertyChanged
    {
        /// <summary>
        /// Ids and symbol start as empty strings rather than null, so GetHashCode on a new fill
        /// hashes an empty ExecId instead of failing.
        /// </summary>
        private string _execId = "";
        private string _orderId = "";
        private string _symbol = "";
        private double _commission;
        /// <summary>
        /// Null means no realized profit has been reported for this fill yet.
        /// </summary>
        private double? _realizedPnl = null;
        private bool _isBuy = true;
        /// <summary>
        /// Captured from ServerFormats.Now when the object is built, so a fill whose time is never
        /// set shows its creation time.
        /// </summary>
        private DateTime _fillTime = ServerFormats.Now;
        /// <summary>
        /// -1 marks a stop price that was never supplied.
        /// </summary>
        private double _stopPrice = -1;
        /// <summary>
        /// Starts at -1, the same unset marker used for _stopPrice.
        /// </summary>
        private double _signalPrice = -1;
        private Instrument _instrument;
        private TradingStrategy _strategy;
        private double _price;
        private decimal _shares;
        private Account _account;
        private IBroker _broker;

        public string ExecId { get => _execId; set => _execId = value; }
        public string OrderId { get => _orderId; set => _orderId = value; }
        [ColumnInfo(DisplayName = "Symbol", SizeHint = "SymbolXX")]
        public string Symbol { get => _symbol; set => _symbol = value; }
        /// <summary>
        /// Backing store for EntryMethod, declared as a private auto-property rather than a plain
        /// field.
        /// </summary>
        private string _entryMethod { get; set; }
        /// <summary>
        /// The only setter in this class that raises PropertyChanged, and it fires on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        [ColumnInfo(DisplayName = "Entry Method", SizeHint = "XXXXXXXXXXX", DefaultVisible = false)]
        public string EntryMethod { get => _entryMethod; set { _entryMethod = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EntryMethod")); } }

        [ColumnInfo(Format = "2", SizeHint = "XXXXX.XX", DisplayName = "Commission")]
        public double Commission { get => _commission; set => _commission = value; }
        [ColumnInfo(Format = "profit", SizeHint = "XXXXX.XX", DisplayName = "Realized P&L", DefaultVisible = false)]
        public double? RealizedPnl { get => _realizedPnl; set => _realizedPnl = value; }
        [Browsable(false)]
        public Instrument Instrument { get => _instrument; set => _instrument = value; }
        [Browsable(false)]
        public TradingStrategy Strategy { get => _strategy; set => _strategy = value; }
        /// <summary>
        /// Read from the attached strategy on each access, so it follows the strategy's current
        /// Name; empty when no strategy is set.
        /// </summary>
        [ColumnInfo(DisplayName = "Strategy")]
        public string StrategyName { get { if (_strategy != null) { return _strategy.Name; } return ""; } }
        [ColumnInfo(Format = "4")]
        public double Price
        {
            get => _price;
            set
            {
                _price = value;
            }
        }
        [ColumnInfo(Format = "N1")]
        public decimal Shares
        {
            get => _shares;
            set
            {
                _shares = value;
            }
        }
        [Browsable(false)]
        public bool IsBuy { get => _isBuy; set => _isBuy = value; }
        /// <summary>
        /// Derived from IsBuy on each read: true shows Buy, false shows Sell.
        /// </summary>
        [ColumnInfo]
        public string Direction { get { if (_isBuy) { return "Buy"; } else { return "Sell"; } } }
        [ColumnInfo(SizeHint = "XX:XX XX", Format = "t", DisplayName = "Fill Time")]
        public DateTime FillTime { get => _fillTime; set => _fillTime = value; }
        public string OrderReference { get; set; }
        [Browsable(false)]
        public Account Account
        {
            get => _account;
            set
            {
                _account = value;

            }
        }
        [Browsable(false)]
        public double StopPrice { get => _stopPrice; set => _stopPrice = value; }
        [Browsable(false)]
        public double SignalPrice { get => _signalPrice; set => _signalPrice = value; }
        [Browsable(false)]
        public string Tags { get; set; }
        [ColumnInfo(DisplayName = "Account")]
        public string AccountName { get { if (_account != null) { return _account.DisplayName; } return ""; } }
        public event PropertyChangedEventHandler PropertyChanged;
        [Browsable(false)]
        public IBroker Broker { get => _broker; set => _broker = value; }

        [Browsable(false)]
        public TradeOrder TradeOrder { get; set; }

        public TradeExecution()
        {
        }

        /// <summary>
        /// Passes the whole object to RowDataHelper with no overrides, unlike TradeOrder.ToRowData;
        /// account text is exposed through AccountName instead.
        /// </summary>
        public RowData ToRowData()
        {
            return RowDataHelper.GetRowDataFromObject(this);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            TradeExecution c = obj as TradeExecution;

            if (c == null)
            {
                return false;
            }

            // Two fills are equal only when both ExecId and Account match; Account must be
            // non-null on this side or the comparison throws.
            return ExecId == c.ExecId && Account.Equals(c.Account);
        }

        /// <summary>
        /// Applies the same ExecId-and-Account rule as Equals(object), so both overloads agree; a
        /// null argument returns false.
        /// </summary>
        public bool Equals(TradeExecution c)
        {
            if (c == null)
            {
                return false;
            }

            return ExecId == c.ExecId && Account.Equals(c.Account);
        }

        /// <summary>
        /// Hashes on ExecId alone so that equal fills, which share an ExecId, always land in the
        /// same bucket; fills differing only by account collide but still compare unequal.
        /// </summary>
        public override int GetHashCode()
        {
            return ExecId.GetHashCode();
        }
    }

}
