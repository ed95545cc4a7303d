using System;
using CyleNia.MiscSupport;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// Subscribes to an instrument and raises Updated when quotes arrive; Detach releases it again.
    /// </summary>
    internal class TicketQuoteObserver
    {
        private Instrument _instrument;
        public event Action Updated;

        /// <summary>Starts watching <paramref name="instrument"/>; the prior one is released.</summary>
        public void Attach(Instrument instrument)
        {
            // Released first, so the handler is never on two instruments at once; a null
            // instrument leaves it detached.
            Detach();
            _instrument = instrument;
            if (_instrument != null)
                _instrument.InstrumentDataReady += Instrument_DataReady;
        }

        public void Detach()
        {
            if (_instrument != null)
                _instrument.InstrumentDataReady -= Instrument_DataReady;
            _instrument = null;
        }

        private void Instrument_DataReady(Instrument instrument)
        {
            Updated?.Invoke();
        }

        /// <summary>
        /// Detached, every quote reads as 0, which cannot be told apart from a real zero quote.
        /// </summary>
        public decimal Bid  { get { return _instrument == null ? 0m : _instrument.Bid; } }
        public decimal Ask  { get { return _instrument == null ? 0m : _instrument.Ask; } }
        public decimal Last { get { return _instrument == null ? 0m : _instrument.Last; } }
        public int BidSize  { get { return _instrument == null ? 0 : _instrument.BidSize; } }
        public int AskSize  { get { return _instrument == null ? 0 : _instrument.AskSize; } }

        /// <summary>The share count for a dollar amount — the same arithmetic the order entry uses.</summary>
        public decimal? SharesFromDollars(int dollars)
        {
            // Null rather than 0 when detached, so no share count is made up without an
            // instrument.
            if (_instrument == null)
                return null;
            return OrderEntryControl.CalculateSharesFromQuantity(_instrument, dollars);
        }
    }
}
