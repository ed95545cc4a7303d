/*
 * Records one order as known to the broker and to this program, from its identity and grouping
 * through prices, quantities, fees and timestamps; it is a plain data holder with no behavior.
 */
using System;

namespace DalneVia.BrokerModels
{
    public class BrokerOrder
    {
        public int Id { get; set; }
        public int BrokerId { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string AccountId { get; set; }
        public string SecurityType { get; set; }
        public string Currency { get; set; }
        public string OrderId { get; set; }
        public string OrderNumber { get; set; }
        public string ParentOrderId { get; set; }
        public string LocalOrderId { get; set; }
        public string TradeAction { get; set; }
        public string PositionAction { get; set; }
        public string Symbol { get; set; }
        public string TimeInForce { get; set; }
        public bool AllowOutsideRTH { get; set; }
        public string OrderType { get; set; }
        public string GroupType { get; set; }
        public string GroupName { get; set; }
        public string OcaGroupName { get; set; }
        public string Routing { get; set; }
        public string EntryMethod { get; set; }
        public string Status { get; set; }
        public string StatusDescription { get; set; }
        /// <summary>
        /// The three quantities are stored independently; nothing in this class derives the
        /// remaining amount from the ordered and executed ones, so whoever fills the object must
        /// keep them in step.
        /// </summary>
        public decimal QuantityOrdered { get; set; }
        public decimal QuantityExecuted { get; set; }
        public decimal QuantityRemaining { get; set; }            
        /// <summary>
        /// Nullable prices stay null when not supplied rather than reading as zero, while
        /// CommissionFee below is non-nullable and defaults to 0.
        /// </summary>
        public decimal? LimitPrice { get; set; }
        public decimal? StopPrice { get; set; }
        public string OffsetType { get; set; }
        public decimal? OffsetValue { get; set; }
        public decimal? TrailPrice { get; set; }
        public decimal? AverageExecutionPrice { get; set; }
        public decimal CommissionFee { get; set; }
        public decimal? RealizedProfitLoss { get; set; }
        public string ReferenceTag { get; set; }
        public string StrategyName { get; set; }
        public string Comments { get; set; }
        public string ErrorMessage { get; set; }
        public DateTime? GoodTillTime { get; set; }
        public DateTime? GoodAfterTime { get; set; }
        /// <summary>
        /// CreatedAt and UpdatedAt are always present, while the execution, cancel, good-till and
        /// good-after times are nullable and stay null until set.
        /// </summary>
        public DateTime CreatedAt { get; set; }
        public DateTime? ExecutedAt { get; set; }            
        public DateTime? CanceledAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
