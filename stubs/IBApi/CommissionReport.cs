// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.

namespace IBApi
{
    /// <summary>
    /// The commission charged for one execution, and the profit it realized.
    /// </summary>
    public class CommissionReport
    {
        public string ExecId { get; set; }

        public double Commission { get; set; }

        /// <summary>Profit closed by the fill, less its commission; 0 for a fill that only opens.</summary>
        public double RealizedPNL { get; set; }
    }
}
