using System;

namespace CyleNia.TIProData
{
    /// <summary>
    /// One trade of an OddsMaker test, as a row of its CSV results gives it (OddsMakerResults.GetTradeFromCsvRecord).
    /// </summary>
    public class OddsMakerTradeRecord
    {
        /// <summary>
        /// The symbol traded.
        /// </summary>
        public string Symbol { get; set; } = "";

        /// <summary>
        /// True for a long trade, false for a short one.
        /// </summary>
        public bool Long { get; set; }

        /// <summary>
        /// When the trade was entered.
        /// </summary>
        public DateTime EntryTime { get; set; }

        /// <summary>
        /// When the trade was left.
        /// </summary>
        public DateTime ExitTime { get; set; }

        /// <summary>
        /// The price the trade was entered at.
        /// </summary>
        public double EntryPrice { get; set; }

        /// <summary>
        /// The price the trade was left at.
        /// </summary>
        public double ExitPrice { get; set; }

        /// <summary>
        /// The gain of one share in dollars; negative for a loss. A short trade gains when the price falls.
        /// </summary>
        public double ProfitDollars()
        {
            return Long ? ExitPrice - EntryPrice : EntryPrice - ExitPrice;
        }

        /// <summary>
        /// The gain in percent of the entry price; 0 when there is no entry price.
        /// </summary>
        public double ProfitPercent()
        {
            return EntryPrice == 0 ? 0 : ProfitDollars() / EntryPrice * 100;
        }
    }
}
