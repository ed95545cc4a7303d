// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.

namespace IBApi
{
    /// <summary>
    /// A position of the simulated workstation: shares held (negative when short) at an average cost.
    /// </summary>
    internal class HeldPosition
    {
        public string Account { get; set; }

        /// <summary>The instrument, with the listing exchange as its exchange.</summary>
        public Contract Contract { get; set; }

        public decimal Quantity { get; set; }

        public double AverageCost { get; set; }

        public double Realized { get; set; }
    }
}
