using System;
using System.Collections.Generic;

namespace CyleNia.MiscSupport
{
    /// <summary>
    /// A tradable symbol of one security type ("STK" ...) with its latest quote. Setting the last,
    /// bid or ask price raises <see cref="InstrumentDataReady"/>, which windows that wait for a
    /// first quote or show a live one listen to.
    /// </summary>
    public class Instrument
    {
        private decimal _last;
        private decimal _bid;
        private decimal _ask;

        /// <summary>
        /// Raised after the last, bid or ask price has been set.
        /// </summary>
        public event Action<Instrument> InstrumentDataReady;

        public Instrument(string symbol, string secType)
        {
            Symbol = symbol;
            SecType = secType;
        }

        public string Symbol { get; set; }

        /// <summary>The security type as the brokers name it ("STK" for a stock).</summary>
        public string SecType { get; set; }

        /// <summary>The last trade price; 0 until a quote has arrived.</summary>
        public decimal Last
        {
            get { return _last; }
            set { _last = value; InstrumentDataReady?.Invoke(this); }
        }

        public decimal Bid
        {
            get { return _bid; }
            set { _bid = value; InstrumentDataReady?.Invoke(this); }
        }

        public decimal Ask
        {
            get { return _ask; }
            set { _ask = value; InstrumentDataReady?.Invoke(this); }
        }

        public int BidSize { get; set; }
        public int AskSize { get; set; }

        /// <summary>When the quote was last updated, on the server's clock.</summary>
        public DateTime QuoteUpdated { get; set; }

        public decimal YesterdayClose { get; set; }

        /// <summary>
        /// Today's close once the session has closed; <see cref="ServerFormats.UnknownOrNotApplicable"/>
        /// until then.
        /// </summary>
        public decimal TodaysClose { get; set; } = ServerFormats.UnknownOrNotApplicable;

        /// <summary>The price increment the broker accepts, when known.</summary>
        public double? MinMove { get; set; }

        /// <summary>The broker's market rule for the price increments, when known.</summary>
        public int? MarketRuleId { get; set; }

        /// <summary>The smart stop distance for the symbol, when known.</summary>
        public double? SmartStop { get; set; }

        /// <summary>
        /// The profit bars back-filled for the premarket of today's session (one flat bar a
        /// minute at the adjusted close); empty until they arrive.
        /// </summary>
        public List<Bar> ProfitBarsPremarket { get; set; } = new List<Bar>();
    }
}
