/*
 * Describes an order to send to a broker, including time in force, advanced options and follow-on
 * order groups; OSOs holds its own list of BrokerOrderRequest, so requests can nest to any depth.
 */
using System;
using System.Collections.Generic;

namespace DalneVia.BrokerModels
{
    public class BrokerOrderRequest
    {
        public string OrderID { get; set; }
        public string AccountID { get; set; }
        public string Symbol { get; set; }
        /// <summary>
        /// Quantity here is an int, while BrokerOrder records quantities as decimal.
        /// </summary>
        public int Quantity { get; set; }
        public string OrderType { get; set; }
        public string TradeAction { get; set; }
        public decimal? LimitPrice { get; set; }
        public decimal? StopPrice { get; set; }
        public string Route { get; set; }
        public TimeInForce TimeInForce { get; set; }
        public List<OSOs> OSOs { get; set; }
        public AdvancedOptions AdvancedOptions { get; set; }
    }

    public class OSOs
    {
        public string Type { get; set; }
        public List<BrokerOrderRequest> Orders { get; set; }
    }

    public class AdvancedOptions
    {
        public List<TimeActivationRule> TimeActivationRules { get; set; }
        public TrailingStop TrailingStop { get; set; }
    }
     
    public class TimeActivationRule
    {
        public DateTime TimeUtc { get; set; }
    }

    public class TrailingStop
    {
        public decimal? Amount { get; set; }
        public decimal? Percent { get; set; }
    }

    /// <summary>
    /// This TimeInForce class is the type of BrokerOrderRequest.TimeInForce; BrokerOrder has a
    /// string property of the same name instead.
    /// </summary>
    public class TimeInForce
    {
        public string Duration { get; set; }
        public DateTime? Expiration { get; set; }
    }
}
