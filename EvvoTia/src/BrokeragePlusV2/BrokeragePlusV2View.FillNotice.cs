using System;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>A new fill, told in the ticket's status line.</summary>
    public partial class BrokeragePlusV2View
    {
        /// <summary>
        /// Tells the fill the engine just added at <paramref name="index"/> of its executions:
        /// side, shares, symbol and price. An index that no longer holds a fill says nothing.
        /// </summary>
        private void AnnounceNewFill(int index)
        {
            TradeExecution fill;
            try
            {
                var executions = _robot?.ExecutionsList;
                if (executions == null || index < 0 || index >= executions.Count) return;
                fill = executions[index];
            }
            catch (Exception) { return; }
            if (fill == null || string.IsNullOrEmpty(fill.Symbol)) return;
            TicketStatus = "FILLED  " + (fill.IsBuy ? "Buy " : "Sell ") + Math.Abs(fill.Shares).ToString("N0") + " "
                + fill.Symbol + " @ " + fill.Price.ToString(fill.Price > 0 && fill.Price <= 5 ? "0.00##" : "0.00");
        }
    }
}
