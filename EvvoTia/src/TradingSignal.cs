using CyleNia.MiscSupport;

namespace EvvoTia
{
    /// <summary>
    /// An alert held back for a strategy while the filter values it needs are fetched; it rides
    /// along as the top-list request's context and is processed when the values arrive.
    /// </summary>
    public class TradingSignal
    {
        public TradingSignal(TradingStrategy strategy, string symbol, RowData rowData)
        {
            Strategy = strategy;
            Symbol = symbol;
            RowData = rowData;
        }

        public TradingStrategy Strategy { get; }

        public string Symbol { get; }

        public RowData RowData { get; }
    }
}
