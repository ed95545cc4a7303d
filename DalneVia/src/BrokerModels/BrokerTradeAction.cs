/*
 * Pairs a quantity with a trade action string; no logic.
 */
namespace DalneVia.BrokerModels
{
    public class BrokerTradeAction
    {
        public decimal Quantity { get; set; }
        public string TradeAction { get; set; }
    }
}
