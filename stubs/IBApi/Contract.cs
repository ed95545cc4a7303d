// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.

namespace IBApi
{
    /// <summary>
    /// The instrument an order, a quote or a position is about.
    /// </summary>
    public class Contract
    {
        /// <summary>The workstation's own number for the instrument, set in its answers.</summary>
        public int ConId { get; set; }

        public string Symbol { get; set; }

        /// <summary>"STK", "CFD" ...</summary>
        public string SecType { get; set; }

        public string Currency { get; set; }

        /// <summary>Where orders are routed ("SMART"); in position reports, the listing exchange.</summary>
        public string Exchange { get; set; }

        /// <summary>The exchange the instrument is listed on.</summary>
        public string PrimaryExch { get; set; }

        internal Contract Copy()
        {
            return (Contract)MemberwiseClone();
        }

        public override string ToString()
        {
            return $"{SecType} {Symbol} {Currency} {Exchange}";
        }
    }
}
