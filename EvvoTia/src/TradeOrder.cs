/*
 * Represents one order through its life: what to trade, the local and broker ids, fill progress,
 * status, and the account, position, strategy and OCA group it belongs to. Many setters raise
 * PropertyChanged, the share counts only on a real change, and limit, stop and good-after-time
 * changes also call MarkChanged on the attached Position. ToRowData builds a grid row shaped by
 * the ColumnInfo attributes. Save writes a fixed subset of fields to an XML node and Restore reads
 * that subset back; the copy constructor clones the definition for a new order. Equality and
 * hashing rest on LocalOrderId alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using CyleNia.MiscSupport;
using CyleNia.TIProData;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace EvvoTia
{
    public class TradeOrder : IRowDataCapable, INotifyPropertyChanged
    {
        /// <summary>
        /// Both stamps are taken from ServerFormats.Now at construction; nothing in this class
        /// assigns Updated afterwards.
        /// </summary>
        [ColumnInfo(DisplayName = "Time", SizeHint = "XX:XX XX", Format = "t")]
        public DateTime Created { get; set; } = ServerFormats.Now;
        [ColumnInfo(DisplayName = "Updated", SizeHint = "XX:XX XX", Format = "t")]
        public DateTime Updated { get; set; } = ServerFormats.Now;
        [ColumnInfo(DisplayName = "Symbol", SizeHint = "SymbolXX")]
        public string Symbol { get; set; } = "";
        /// <summary>
        /// Defaults to a buy; the column renders it with the buysell format.
        /// </summary>
        [ColumnInfo(DisplayName = "Side", Format = "buysell", SizeHint = "XXXXX")]
        public bool Buy { get; set; } = true;
        private Instrument _instrument;
        private string _strategyId = "";
        private decimal _shares;
        private decimal _newShares;
        private decimal _filledShares;
        /// <summary>
        /// Only SharesVersusFilled reads this; neither the copy constructor nor Restore sets it, so
        /// it stays zero on such orders unless assigned.
        /// </summary>
        private decimal _originalShares;
        private decimal _filledPrice;
        private decimal? _limitPrice;
        private decimal? _stopPrice;
        private decimal? _trailingStopDistance;
        private OcaGroup _ocaGroup;
        private TradingStrategy _tradingStrategy;
        private TradeOrderStatus _status;
        private int _resultCode;
        private string _orderId = "";
        /// <summary>
        /// _localOrderId is the identity used by Equals and GetHashCode.
        /// </summary>
        private string _localOrderId = "";
        private string _brokerOrderId = "";
        /// <summary>
        /// Text that IsListOnlyId checks for at the start of a local id.
        /// </summary>
        public const string ListOnlyIdPrefix = "UNCONFIRMED-";
        private string _parentId = "";

        /// <summary>
        /// Defaults to GTD; Save and Restore never touch it, so a new order restored from XML
        /// reports GTD whatever the saved order held.
        /// </summary>
        private string _timeInForce = "GTD";
        private DateTime? _goodAfterTime;


        private DateTime? _goodUntilTime;
        private DateTime? _cancelTime;
        private Position _position;
        /// <summary>
        /// _locallyCreated, _source and the three logged flags carry no logic here; they start at
        /// false or the type default and are not copied, saved or restored.
        /// </summary>
        private bool _locallyCreated;
        private TradeOrderSource _source;
        private bool _loggedFill;
        private bool _loggedCreation;
        private bool _loggedCancel;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Plain value with no logic here; it is not copied, saved or restored.
        /// </summary>
        public int ExecutionId { get; set; }
        [Browsable(false)]
        public bool CreatedPriorToConnection { get ; set; }

        [ColumnInfo(DisplayName = "Entry Method", SizeHint = "XXXXXXXXX", DefaultVisible = false)]
        public string EntryMethod { get; set; }

        [Browsable(false)]
        public Instrument Instrument { get => _instrument; set { _instrument = value; Symbol = _instrument.Symbol; } }
        [ColumnInfo(Format = "N1", DisplayName = "Quantity", SizeHint = "QuantityXX")]
        public decimal Shares { get => _shares; set { var prev = _shares; _shares = value; if (_shares != prev) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Shares")); } } }

        [ColumnInfo(DisplayName = "Filled / Shares", Format = "textaligncenter", SizeHint = "XXXX / XXXX")]
        public string SharesVersusFilled { get { return _filledShares.ToString() + "/" + _originalShares.ToString(); } }
        [Browsable(false)]
        public decimal NewShares { get => _newShares; set { var prev = _newShares; _newShares = value; if (prev != _newShares) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NewShares")); } } }
        [ColumnInfo(Format = "N1", DisplayName = "Filled Shares", SizeHint = "FilledXX")]
        public decimal FilledShares { get => _filledShares; set { var prev = _filledShares; _filledShares = value; if (prev != _filledShares) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FilledShares")); } } }
        [Browsable(false)]
        public decimal OriginalShares { get => _originalShares; set { var prev = _originalShares; _originalShares = value; if (prev != _originalShares) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OriginalShares")); } } }
        [ColumnInfo(DisplayName = "Filled Price", Format = "4", SizeHint = "XXXX.XXX")]
        public decimal FilledPrice { get => _filledPrice; set { var prev = _filledPrice; _filledPrice = value; if (prev != _filledPrice) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FilledPrice")); } } }

        [Browsable(false)]
        public bool? IsEntryOrder { get; set; }

        [ColumnInfo(Format = "2", DisplayName = "Limit Price", SizeHint = "XXXX.XX")]
        public decimal? LimitPrice { get => _limitPrice; set { _limitPrice = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LimitPrice")); MarkPositionChanged("LimitPrice"); } }
        [ColumnInfo(Format = "2", DisplayName = "Stop Price", SizeHint = "XXXX.XX")]
        public decimal? StopPrice { get => _stopPrice; set { _stopPrice = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StopPrice")); MarkPositionChanged("StopPrice"); } }
        [ColumnInfo(Format = "2", DisplayName = "Trailing Stop Amount", SizeHint = "XXXX.XX")]
        public decimal? TrailingStopDistance { get => _trailingStopDistance; set { _trailingStopDistance = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TrailingStopDistance")); } }
        [ColumnInfo(DisplayName = "OCA Group", SizeHint = "XXXXXXX", DefaultVisible = false)]
        public OcaGroup OcaGroup { get => _ocaGroup; set => _ocaGroup = value; }
        [ColumnInfo(DisplayName = "Strategy Name", SizeHint = "Strategy NameXX")]
        public TradingStrategy TradingStrategy {
            get => _tradingStrategy;
            // The event fires only if someone is listening and the strategy id differs from the
            // cached one; the cache is then updated so a later StrategyId read matches. A null
            // strategy is stored but leaves the cached id as it was.
            set {
                _tradingStrategy = value;
                if (_tradingStrategy != null) {
                    if (PropertyChanged != null) {
                        if (_strategyId != _tradingStrategy.Id) {
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TradingStrategy"));
                        }
                    }
                    _strategyId = _tradingStrategy.Id;
                }
            }
        }
        [Browsable(false)]
        public string StrategyId {
            get => _strategyId;
            set => _strategyId = value;
        }
        [ColumnInfo(DisplayName = "Status", SizeHint = "XXXXXXXX")]
        public TradeOrderStatus Status { get => _status; set { _status = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Status")); } }
        /// <summary>
        /// True for PartiallyFilled, Queued, Submitted, New, Held, Unknown and Accepted; any other
        /// status counts as not live, so an order in Unknown status is counted as live.
        /// </summary>
        [Browsable(false)]
        public bool IsLive { get => _status == TradeOrderStatus.PartiallyFilled || _status == TradeOrderStatus.Queued || _status == TradeOrderStatus.Submitted || _status == TradeOrderStatus.New || _status == TradeOrderStatus.Held || _status == TradeOrderStatus.Unknown || _status == TradeOrderStatus.Accepted; }
        [ColumnInfo(DisplayName = "Error Code", SizeHint = "XXXXXX", DefaultVisible = false)]
        public int ResultCode { get => _resultCode; set => _resultCode = value; }

        [ColumnInfo(DisplayName = "Error Reason", SizeHint = "XXXXXX", DefaultVisible = false)]
        public string ErrorReason { get; set; }

        [ColumnInfo(DisplayName = "Order Id", SizeHint = "XXXXXX", DefaultVisible = false)]
        public string OrderId { get => _orderId; set { _orderId = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OrderId")); } }
        [Browsable(false)]
        public string LocalOrderId { get => _localOrderId; set => _localOrderId = value; }

        public static bool IsListOnlyId(string localOrderId)
        {
            // An id is list-only when it begins with ListOnlyIdPrefix, compared ordinally so
            // culture settings cannot change the result; a null id is never list-only.
            return localOrderId != null && localOrderId.StartsWith(ListOnlyIdPrefix, StringComparison.Ordinal);
        }

        [ColumnInfo(DisplayName = "Reference Id", SizeHint = "Reference")]
        public string BrokerOrderId { get => _brokerOrderId; set => _brokerOrderId = value; }

        [ColumnInfo(DisplayName = "Parent Id", SizeHint = "XXXXXX")]
        public string ParentId { get => _parentId; set => _parentId = value; }


        [ColumnInfo(SizeHint = "GTDXX", DisplayName = "Time In Force")]
        public string TimeInForce { get => _timeInForce; set => _timeInForce = value; }
      
        [ColumnInfo(SizeHint = "XX:XX XX", Format = "t", DisplayName = "Good After Time")]
        public DateTime? GoodAfterTime { get => _goodAfterTime; set { _goodAfterTime = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GoodAfterTime")); MarkPositionChanged("GAT"); } }
        [ColumnInfo(SizeHint = "XX:XX XX", Format = "t", DisplayName = "Good Until Time")]
        public DateTime? GoodUntilTime { get => _goodUntilTime; set { _goodUntilTime = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GoodUntilTime")); } }
        [ColumnInfo(SizeHint = "XX:XX XX", Format = "t", DisplayName = "Cancel Time")]
        public DateTime? CancelTime { get => _cancelTime; set => _cancelTime = value; }
        [Browsable(false)]
        public IBroker Broker { get; set; }
        [ColumnInfo(SizeHint = "AccountXX", DisplayName = "Account")]
        public Account Account { get; set; }
        [Browsable(false)]
        public Position Position { get => _position; set => _position = value; }
        [Browsable(false)]
        public bool LocallyCreated { get => _locallyCreated; set => _locallyCreated = value; }

        [Browsable(false)]
        public string OrderReference { get; set; }
        [Browsable(false)]
        public TradeOrderSource Source { get => _source; set => _source = value; }
        [Browsable(false)]
        public bool LoggedFill { get => _loggedFill; set => _loggedFill = value; }
        [Browsable(false)]
        public bool LoggedCreation { get => _loggedCreation; set => _loggedCreation = value; }
        [Browsable(false)]
        public bool LoggedCancel { get => _loggedCancel; set => _loggedCancel = value; }
        [ColumnInfo(Format = "textalignright", SizeHint = "MarketXX", DisplayName = "Type")]
        public TradeType TradeType { get; set; } = TradeType.Market;
        /// <summary>
        /// Stored as given; ToRowData builds a new row and does not read or set this property.
        /// </summary>
        [Browsable(false)]
        public RowData RowData { get; set; }

        /// <summary>
        /// Forwards to the attached position and does nothing when Position is null, so prices can
        /// be set before a position exists.
        /// </summary>
        private void MarkPositionChanged(string changeType)
        {
            Position?.MarkChanged(changeType);
        }

        public TradeOrder()
        {

        }

        /// <summary>
        /// Copies the order's definition and ids but not its status, fill figures, broker order id,
        /// parent id or time-in-force, which keep their defaults. Position and strategy are shared
        /// references, not copies.
        /// </summary>
        public TradeOrder(TradeOrder order)
        {
            // Fields are assigned directly rather than through setters, so no PropertyChanged or
            // MarkChanged fires, and Symbol is copied as stored rather than re-read from the
            // instrument.
            Symbol = order.Symbol;
            _instrument = order.Instrument;
            Buy = order.Buy;
            _shares = order.Shares;
            TradeType = order.TradeType;
            _limitPrice = order.LimitPrice;
            _stopPrice = order.StopPrice;
            _ocaGroup = order.OcaGroup;
            _tradingStrategy = order.TradingStrategy;
            Broker = order.Broker;
            Account = order.Account;
            _goodAfterTime = order.GoodAfterTime;
            _goodUntilTime = order.GoodUntilTime;
            this._position = order._position;
            // Copying both ids makes the copy equal to the source under Equals and share its hash
            // until LocalOrderId is changed.
            _orderId = order._orderId;
            OrderReference = order.OrderReference;
            IsEntryOrder = order.IsEntryOrder;
            _localOrderId = order._localOrderId;
        }

        public RowData ToRowData()
        {
            // Overrides are keyed by property name; with no account the Account entry is left out
            // entirely.
            Dictionary<string, object> overrides = new Dictionary<string, object>();
            if (Account != null)
            {
                overrides.Add("Account", Account.DisplayName);
            }
            // Account is replaced by its display name so the row shows text rather than the
            // object.
            return RowDataHelper.GetRowDataFromObjectPrivately(this, null, overrides);
        }

        /// <summary>
        /// Orders are identified by LocalOrderId alone.
        /// </summary>
        public override bool Equals(object obj)
        {
            // A null or non-TradeOrder argument gives false; two orders with null ids, or with the
            // same id but different symbols or accounts, compare equal.
            TradeOrder c = obj as TradeOrder;
 
            if (c == null)
            {
                return false;
            }

            return LocalOrderId == c.LocalOrderId;
        }

        /// <summary>
        /// Typed overload with the same LocalOrderId rule, so both overloads agree.
        /// </summary>
        public bool Equals(TradeOrder c)
        {
            if (c == null)
            {
                return false;
            }

            return LocalOrderId == c.LocalOrderId;
        }

        /// <summary>
        /// Hashes on LocalOrderId, matching equality; a null id hashes like an empty one.
        /// </summary>
        public override int GetHashCode()
        {
            return (LocalOrderId ?? "").GetHashCode();
        }

        public override string ToString()
        {
            // String concatenation turns null parts into empty text, so a null GoodUntilTime
            // prints as gtd= followed by nothing; OCA group, position and strategy are appended
            // only when set.
            var details = "symbol=" + Symbol + ", orderid=" + _orderId + ", localorderid=" + _localOrderId + ", status=" + _status + ", shares=" + _shares + ", buy=" + Buy + ", brokerorderid=" + _brokerOrderId + ", type=" + TradeType + ", gtd= " +
                _goodUntilTime + ", stop=" + _stopPrice + ", lmt=" + _limitPrice;
            if (_ocaGroup != null)
            {
                details = details + ", ocagroup=" + _ocaGroup.Name;
            }
            if (_position != null)
            {
                details = details + ", position=" + _position.Shares;
            }
            if (_tradingStrategy != null)
            {
                details = details + ", strategy=" + _tradingStrategy.Name;
            }
            return details;
        }

        /// <summary>
        /// Reads exactly the attributes Save writes and assigns them through the public setters, so
        /// change events may fire and Symbol comes from the new instrument; limit and stop prices,
        /// status and LocalOrderId keep whatever the object already holds.
        /// </summary>
        public void Restore(XmlNode description)
        {
            // Restored instruments are always created as stock, whatever type was saved.
            Instrument = new Instrument(XmlHelper.Property(description, "SYMBOL", ""), "STK");
            // Missing SHARES or FILLEDSHARES restore as zero, and a missing BUY restores a buy.
            Shares = XmlHelper.Property(description, "SHARES", decimal.Zero);
            FilledShares = XmlHelper.Property(description, "FILLEDSHARES", decimal.Zero);
            Buy = XmlHelper.Property(description, "BUY", true);
            // Left null when the attribute is absent, so "unknown" survives a save and restore
            // round trip instead of becoming false.
            if (XmlHelper.Property(description, "ISENTRYORDER", "") != "")
            {
                // Read a second time as a bool, now that the attribute is known to be present.
                IsEntryOrder = XmlHelper.Property(description, "ISENTRYORDER", false);
            }
            if (XmlHelper.Property(description, "GOODAFTERTIME", "") != "")
            {
                DateTime parsed;
                // An unparsable value leaves parsed at DateTime.MinValue, which is still assigned.
                DateTime.TryParse(XmlHelper.Property(description, "GOODAFTERTIME", ""), out parsed);
                GoodAfterTime = parsed;
            }

            // TRADETYPE is read back as written by Save; a missing or unreadable value restores a
            // market order.
            string savedType = XmlHelper.Property(description, "TRADETYPE", "");
            // Market is left out of the candidates because it is the fallback; e.g. a value equal
            // to TradeType.Stop.Value selects Stop, while an empty string matches none and gives
            // Market.
            TradeType = new[] { TradeType.Limit, TradeType.Stop, TradeType.StopLimit, TradeType.TrailingStop, TradeType.Unknown }.FirstOrDefault(t => t.Value == savedType) ?? TradeType.Market;
            // A restored account carries only its name; other account details must be resolved
            // elsewhere.
            if (XmlHelper.Property(description, "ACCOUNT", "") != "")
            {
                // Rebuilt whenever ACCOUNT is present, replacing any account already attached.
                Account = new Account();
                Account.Name = XmlHelper.Property(description, "ACCOUNT", "");
            }
            // Only the strategy id is restored; the TradingStrategy object itself is left unset.
            StrategyId = XmlHelper.Property(description, "STRATEGYID", "");
            // OrderId goes through its setter and raises PropertyChanged; BrokerOrderId does not.
            OrderId = XmlHelper.Property(description, "ORDERID", "");
            BrokerOrderId = XmlHelper.Property(description, "BROKERORDERID", "");
        }

        /// <summary>
        /// Writes the attributes Restore reads onto the given node; optional values are written
        /// only when set, so Restore can tell absent from default.
        /// </summary>
        public void Save(XmlNode parent)
        {
            // Instrument must be set before saving or this throws.
            XmlHelper.SetProperty(parent, "SYMBOL", Instrument.Symbol);
            XmlHelper.SetProperty(parent, "SHARES", Shares);
            XmlHelper.SetProperty(parent, "FILLEDSHARES", FilledShares);
            XmlHelper.SetProperty(parent, "BUY", Buy);
            if (GoodAfterTime != null)
            {
                // Written from the nullable value; Restore reads it back with DateTime.TryParse,
                // so the written text must parse.
                XmlHelper.SetProperty(parent, "GOODAFTERTIME", GoodAfterTime);
            }
            if (Account != null)
            {
                XmlHelper.SetProperty(parent, "ACCOUNT", Account.Name);
            }
            // The written form of TradeType must equal one of the Value strings Restore compares
            // against, or the order comes back as a market order.
            XmlHelper.SetProperty(parent, "TRADETYPE", TradeType);
            if (IsEntryOrder != null)
            {
                XmlHelper.SetProperty(parent, "ISENTRYORDER", IsEntryOrder);
            }
            XmlHelper.SetProperty(parent, "ORDERID", OrderId);
            XmlHelper.SetProperty(parent, "BROKERORDERID", BrokerOrderId);
            // With no strategy attached, STRATEGYID is omitted and Restore reads it back as an
            // empty string.
            if (TradingStrategy != null)
            {
                XmlHelper.SetProperty(parent, "STRATEGYID", TradingStrategy.Id);
            }
        }


    }

}
