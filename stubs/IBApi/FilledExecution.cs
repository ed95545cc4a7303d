// Stand-in for the broker workstation's client API (IBApi), written from the calls of BrokerInterfaceIB.

namespace IBApi
{
    /// <summary>
    /// An execution the simulated workstation keeps for later execution requests.
    /// </summary>
    internal class FilledExecution
    {
        public Contract Contract { get; set; }

        public Execution Execution { get; set; }

        public CommissionReport Commission { get; set; }
    }
}
