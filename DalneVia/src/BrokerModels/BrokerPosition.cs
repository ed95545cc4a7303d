/*
 * Records one holding in an account: its shares, prices, cost, profit and loss split into current
 * and previous-day figures, and entry and exit times; it is a plain data holder.
 */
using System;

namespace DalneVia.BrokerModels
{
    public class BrokerPosition
    {
        /// <summary>
        /// Id is a long here, while BrokerOrder uses int for its Id.
        /// </summary>
        public long Id { get; set; }
        public int BrokerId { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string AccountId { get; set; }
        public string PositionId { get; set; }
        public string SecurityType { get; set; }
        /// <summary>
        /// ConversionRate, Shares and LastTradePrice are non-nullable decimals, so an unset value
        /// reads as 0, whereas the other amounts stay null when absent.
        /// </summary>
        public decimal ConversionRate { get; set; }
        public string Symbol { get; set; }
        public string Side { get; set; }
        public decimal Shares { get; set; }
        public decimal? SharesBought { get; set; }
        public decimal? SharesSold { get; set; }            
        public decimal? AverageOpenPrice { get; set; }
        public decimal? AverageClosePrice { get; set; }
        public decimal? CostBasis { get; set; }
        public decimal? MarketValue { get; set; }            
        public decimal? MarkToMarketPrice { get; set; }
        public decimal? UnrealizedProfitLoss { get; set; }
        public decimal? RealizedProfitLoss { get; set; }
        public decimal? TodaysProfitLoss { get; set; }
        public decimal? TodaysRealizedProfitLoss { get; set; }
        public decimal? PreviousDayUnrealizedProfitLoss { get; set; }
        public decimal? PreviousDayShares { get; set; }
        public decimal? PreviousDayAvgOpenPrice { get; set; }
        public decimal? PreviousDayClosePrice { get; set; }
        public string OpeningOrderId { get; set; }
        public decimal LastTradePrice { get; set; }
        public string EntryMethod { get; set; }
        /// <summary>
        /// EntryAt is always present; LastExitAt and FlattenedAt are nullable and stay null until
        /// set.
        /// </summary>
        public DateTime EntryAt { get; set; }
        public DateTime? LastExitAt { get; set; }
        public DateTime? FlattenedAt { get; set; }
    }
}
