// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.

namespace IBApi
{
    /// <summary>
    /// What the workstation knows about an instrument.
    /// </summary>
    public class ContractDetails
    {
        public Contract Contract { get; set; }

        public string MarketName { get; set; }

        /// <summary>The smallest price increment of any band of the instrument's market rule.</summary>
        public double MinTick { get; set; }

        /// <summary>Comma list of the exchanges the instrument trades on.</summary>
        public string ValidExchanges { get; set; }

        /// <summary>Comma list parallel to <see cref="ValidExchanges"/>: the market rule of each exchange.</summary>
        public string MarketRuleIds { get; set; }
    }
}
