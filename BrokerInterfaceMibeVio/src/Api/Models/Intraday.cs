namespace BrokerInterfaceMibeVio.Api.Models
{
    /// <summary>
    /// The intraday part of a quote. Wire names and casing.
    /// </summary>
    public class Intraday
    {
        public decimal? lastTrade { get; set; }
        public decimal? bid { get; set; }
        public decimal? ask { get; set; }
        public decimal? high { get; set; }
        public decimal? low { get; set; }
        public decimal? changeClose { get; set; }
        public decimal? changeClosePercentage { get; set; }
        public long? totalVolume { get; set; }
    }
}
