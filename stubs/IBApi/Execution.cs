// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.

namespace IBApi
{
    /// <summary>
    /// One fill of an order.
    /// </summary>
    public class Execution
    {
        public int OrderId { get; set; }

        public string ExecId { get; set; }

        /// <summary>"yyyyMMdd HH:mm:ss UTC".</summary>
        public string Time { get; set; }

        public string AcctNumber { get; set; }

        /// <summary>"BOT" or "SLD".</summary>
        public string Side { get; set; }

        public decimal Shares { get; set; }

        public double Price { get; set; }

        public string OrderRef { get; set; }
    }
}
