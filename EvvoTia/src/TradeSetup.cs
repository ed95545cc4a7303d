/*
 * Holds the parameters of one candidate trade: symbol, direction, entry, stop and target prices,
 * share count and validity window. GetTargetPrice derives a target from the attached strategy's
 * target type and offset, or reads it from a field of the row data. The strategy, and for filter
 * targets the row data, must be set before GetTargetPrice is called.
 */
using System;
using CyleNia.MiscSupport;
using CyleNia.TIProGUI;
using CyleNia.XML;

namespace EvvoTia
{
    public class TradeSetup
    {
        private string _symbol;
        private bool _long;
        private TradingStrategy _strategy;
        private RowData _rowData;
        private string _reason;
        private int _shares;
        private decimal _entrystop;
        private decimal _stoploss;
        private decimal _targetprice;
        private bool _valid;
        private DateTime _gooduntil;
        private Instrument _instrument;
        private string _tags;
        private bool? _transmit;
        private TradeSource _tradeSource;
        /// <summary>
        /// Stamped from ServerFormats.Now when the instance is constructed; the Created setter can
        /// overwrite it.
        /// </summary>
        private DateTime _created = ServerFormats.Now;
        private int _sizeAdjustment = 100;

        public string Symbol { get => _symbol; set => _symbol = value; }
        public bool Long { get => _long; set => _long = value; }
        public TradingStrategy TradingStrategy { get => _strategy; set => _strategy = value; }
        public RowData RowData { get => _rowData; set => _rowData = value; }
        public int Shares { get => _shares; set => _shares = value; }
        public int SizeAdjustment { get => _sizeAdjustment; set => _sizeAdjustment = value; }
        public string Tags { get => _tags; set => _tags = value; }
        public string Reason { get => _reason; set => _reason = value; }
        /// <summary>
        /// Rounding happens only on read, so the stored value keeps full precision. Math.Round on
        /// decimal rounds midpoints to even, so 10.005 reads as 10.00. GetTargetPrice works from
        /// the unrounded field.
        /// </summary>
        public decimal EntryStop { get { return Math.Round(_entrystop, 2); } set => _entrystop = value; }
        public decimal TargetPrice { get { return Math.Round(_targetprice, 2); } set => _targetprice = value; }
        public decimal StopLoss { get { return Math.Round(_stoploss, 2); } set => _stoploss = value; }
        public DateTime GoodUntil { get => _gooduntil; set => _gooduntil = value; }
        public bool Valid { get => _valid; set => _valid = value; }
        public Instrument Instrument { get => _instrument; set => _instrument = value; }
        public DateTime Created { get => _created; set => _created = value; }
        public bool? Transmit { get => _transmit; set => _transmit = value; }
        public TradeSource TradeSource { get => _tradeSource; set => _tradeSource = value; }

        /// <summary>
        /// Direction comes from _strategy.Long, not this setup's own Long flag. Returns null for
        /// any other target type, and for a filter value that is missing, unparsable or zero.
        /// </summary>
        public decimal? GetTargetPrice()
        {
            if (_strategy.TargetType == TradeStopLossType.ticks)
            {
                if (_strategy.Long)
                {
                    // The offset is added as a raw price amount: entry 50 with offset 1.5 gives
                    // 51.5.
                    return _entrystop + _strategy.TargetOffset;
                }
                else if (!_strategy.Long)
                {
                    return _entrystop - _strategy.TargetOffset;
                }
            }
            else if (_strategy.TargetType == TradeStopLossType.percent)
            {

                if (_strategy.Long)
                {
                    // Entry 20 with offset 5 gives 20 × 1.05 = 21 long, or 20 × 0.95 = 19 short.
                    return _entrystop * (1 + (_strategy.TargetOffset / 100));
                }
                else if (!_strategy.Long)
                {
                    return _entrystop * (1 - (_strategy.TargetOffset / 100));
                }
            }
            else if (_strategy.TargetType == TradeStopLossType.filter)
            {
                var key = _strategy.TargetFilter;
                double target = 0f;
                // When the key is absent or parsing fails, target stays 0 and the method falls
                // through to null.
                if (_rowData.Data.ContainsKey(key))
                {
                    double.TryParse((string)_rowData.Data[key], out target);
                }

                // A parsed zero is treated the same as no value.
                if (target != 0f)
                {
                    return (decimal)target;
                }
            }
            return null;
        }

    }
}
