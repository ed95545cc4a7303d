/*
 * Holds the mutable state of one trading signal for a symbol: last, bid and ask prices, requested
 * and filled share counts, the identifiers of its entry, stop, target, time-stop and trailing-stop
 * orders, an OcaGroup string, a status and a RowData reference. Every property is a plain get/set
 * over its backing field with no validation or change notification. Spread is the only derived
 * value, so callers own all consistency between fields.
 */
using CyleNia.MiscSupport;

namespace EvvoTia
{
    public class Signal
    {
        /// <summary>
        /// Starts as an empty string so Symbol reads as "" rather than null before a caller assigns
        /// it; every other reference field here starts null.
        /// </summary>
        private string _symbol = "";
        private TradingStrategy _strategy;
        /// <summary>
        /// False until a caller sets it; assigning an order id does not touch it, so this flag and
        /// the order id fields can disagree.
        /// </summary>
        private bool _orderSent;
        private SignalStatus _status;
        private decimal _last;
        private decimal _bid;
        private decimal _ask;
        private int _shares;
        private string _entryOrderId;
        private string _stopOrderId;
        private string _targetOrderId;
        private string _timeStopOrderId;
        private string _trailingStopOrderId;
        private string _ocaGroup;
        /// <summary>
        /// Kept apart from _shares with no check between them, so FilledShares can be above or
        /// below Shares as callers assign it.
        /// </summary>
        private int _filledShares;
        private RowData _rowData;

        public string Symbol
        {
            get { return _symbol; }
            set { _symbol = value; }
        }

        public TradingStrategy Strategy
        {
            get { return _strategy; }
            set { _strategy = value; }
        }

        public bool OrderSent
        {
            get { return _orderSent; }
            set { _orderSent = value; }
        }

        public SignalStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public decimal Last
        {
            get { return _last; }
            set { _last = value; }
        }

        public decimal Bid
        {
            get { return _bid; }
            set { _bid = value; }
        }

        public decimal Ask
        {
            get { return _ask; }
            set { _ask = value; }
        }

        public decimal Spread
        {
            // Ask minus bid, so the result is zero or positive whenever bid is at or below ask;
            // with bid 10.00 and ask 10.05 this returns 0.05.
            get { return _ask - _bid; }
        }

        public int Shares
        {
            get { return _shares; }
            set { _shares = value; }
        }

        public string EntryOrderId
        {
            get { return _entryOrderId; }
            set { _entryOrderId = value; }
        }

        public string StopOrderId
        {
            get { return _stopOrderId; }
            set { _stopOrderId = value; }
        }

        public string TargetOrderId
        {
            get { return _targetOrderId; }
            set { _targetOrderId = value; }
        }

        public string TimeStopOrderId
        {
            get { return _timeStopOrderId; }
            set { _timeStopOrderId = value; }
        }

        public string TrailingStopOrderId
        {
            get { return _trailingStopOrderId; }
            set { _trailingStopOrderId = value; }
        }

        public string OcaGroup
        {
            get { return _ocaGroup; }
            set { _ocaGroup = value; }
        }

        public int FilledShares
        {
            get { return _filledShares; }
            set { _filledShares = value; }
        }

        public RowData RowData
        {
            get { return _rowData; }
            set { _rowData = value; }
        }
    }
}
