namespace BrokerInterfaceMibeVio.Api.Models
{
    /// <summary>
    /// One lot of a position (/v1/accounts/{key}/portfolio/{positionId}); orderNo is the order
    /// that opened it. Wire names and casing.
    /// </summary>
    public class PositionLot
    {
        public long positionId { get; set; }
        public long positionLotId { get; set; }
        public long orderNo { get; set; }
        public decimal price { get; set; }
        public decimal remainingQty { get; set; }
        public decimal originalQty { get; set; }
        public long acquiredDate { get; set; }
    }
}
