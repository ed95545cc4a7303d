namespace BrokerInterfaceMibeVio.Api.Models
{
    /// <summary>
    /// One symbol's quote (/v1/market/quote/..?detailFlag=INTRADAY), or a streamed trade put in
    /// the same shape. Wire names and casing.
    /// </summary>
    public class QuoteData
    {
        public Product Product { get; set; }
        public Intraday Intraday { get; set; }
        public string quoteStatus { get; set; }
        public long dateTimeUTC { get; set; }
    }
}
