using System;
using System.Collections.Generic;

namespace BrokerInterfaceMibeVio.Api.Models
{
    /// <summary>
    /// One position of an account's portfolio. Wire names and casing, except the members the
    /// client fills in itself: PositionLot (from /portfolio/{positionId}), entryTime (from the
    /// opening order) and RealizedProfitLoss (from the fills it has seen).
    /// </summary>
    public class ePosition
    {
        public long positionId { get; set; }
        public Product Product { get; set; }
        public string symbolDescription { get; set; }
        public string positionType { get; set; }
        public decimal quantity { get; set; }
        public decimal costPerShare { get; set; }
        public decimal pricePaid { get; set; }
        public decimal marketValue { get; set; }
        public decimal totalGain { get; set; }
        public decimal daysGain { get; set; }
        public long dateAcquired { get; set; }
        public List<PositionLot> PositionLot { get; set; }
        public DateTime entryTime { get; set; }
        public decimal RealizedProfitLoss { get; set; }
    }
}
